/*
 * Event argument that carries an exception and is serializable for remoting.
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
