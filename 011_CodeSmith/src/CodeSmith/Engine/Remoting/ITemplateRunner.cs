/*
 * Opens and closes template sessions by template path and exposes the active one.
 */
namespace CodeSmith.Engine.Remoting
{
    public interface ITemplateRunner
    {
        ITemplateSession ActiveSession { get; }

        ITemplateSession OpenSession(string templatePath);
        bool CloseSession(ITemplateSession session);
    }
}
