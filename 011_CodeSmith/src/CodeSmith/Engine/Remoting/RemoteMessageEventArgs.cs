/*
 * Wraps a RemoteMessage for standard event handlers; serializable so it can be passed across
 * remoting.
 */
using System;

namespace CodeSmith.Engine.Remoting
{
    [Serializable]
    public class RemoteMessageEventArgs : EventArgs
    {
        public RemoteMessageEventArgs(RemoteMessage remoteMessage)
        {
            RemoteMessage = remoteMessage;
        }

        public RemoteMessage RemoteMessage { get; set; }
    }
}
