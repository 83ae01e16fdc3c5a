/*
 * Declares the handler signature for events carrying OutputCancelEventArgs, with the parameter
 * named args.
 */
namespace CodeSmith.Engine {
    public delegate void OutputCancelEventHandler(object sender, OutputCancelEventArgs args);
}
