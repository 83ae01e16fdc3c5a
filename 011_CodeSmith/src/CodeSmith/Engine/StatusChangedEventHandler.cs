/*
 * Handler signature for StatusChangedEventArgs; ITemplateSession declares OnStatusChanged with it.
 */
namespace CodeSmith.Engine
{
    public delegate void StatusChangedEventHandler(object sender, StatusChangedEventArgs e);
}
