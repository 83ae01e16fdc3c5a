/*
 * Declares the handler signature for events carrying OutputRegisteredEventArgs.
 */
namespace CodeSmith.Engine
{
    public delegate void OutputRegisteredEventHandler(object sender, OutputRegisteredEventArgs args);
}
