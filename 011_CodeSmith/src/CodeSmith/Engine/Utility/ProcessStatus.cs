/*
 * Five process states with fixed numeric values 0 through 4, with Ready as the zero default.
 */
namespace CodeSmith.Engine.Utility
{
    public enum ProcessStatus
    {
        Ready = 0,
        Running = 1,
        Complete = 2,
        Error = 3,
        TimedOut = 4
    }
}
