/*
 * Declares the handler signature for events carrying GenerateStartEventArgs.
 */
namespace CodeSmith.Engine
{
    public delegate void GenerateStartEventHandler(object sender, GenerateStartEventArgs e);
}
