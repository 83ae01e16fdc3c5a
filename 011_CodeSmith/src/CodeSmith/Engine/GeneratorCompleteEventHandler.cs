/*
 * Declares the handler signature for events carrying GeneratorCompleteEventArgs.
 */
namespace CodeSmith.Engine
{
    public delegate void GeneratorCompleteEventHandler(object sender, GeneratorCompleteEventArgs e);
}
