/*
 * Declares the handler signature for events carrying GeneratorProgressEventArgs.
 */
namespace CodeSmith.Engine
{
    public delegate void GeneratorProgressEventHandler(object sender, GeneratorProgressEventArgs e);
}
