/*
 * Carries an exception to event handlers; serializable so it can cross remoting boundaries.
 */
using System;

namespace CodeSmith.Engine.Remoting
{
    [Serializable]
    public class ErrorEventArgs : EventArgs
    {
        public ErrorEventArgs(Exception error)
        {
            Error = error;
        }

        public Exception Error { get; set; }
    }
}
