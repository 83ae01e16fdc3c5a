/*
 * Declares the handler signature for events carrying GeneratorErrorEventArgs.
 */
namespace CodeSmith.Engine
{
    public delegate void GeneratorErrorEventHandler(object sender, GeneratorErrorEventArgs e);
}
