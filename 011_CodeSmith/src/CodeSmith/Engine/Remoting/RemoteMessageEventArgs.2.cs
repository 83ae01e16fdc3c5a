/*
 * Serializable event argument that wraps one RemoteMessage so message events can carry it over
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
            this.RemoteMessage = remoteMessage;
        }

        public RemoteMessage RemoteMessage { get; set; }
    }
}
