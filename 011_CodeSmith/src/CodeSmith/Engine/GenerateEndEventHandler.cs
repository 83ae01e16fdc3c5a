/*
 * Declares the handler signature for events carrying GenerateEndEventArgs.
 */
namespace CodeSmith.Engine
{
    public delegate void GenerateEndEventHandler(object sender, GenerateEndEventArgs e);
}
