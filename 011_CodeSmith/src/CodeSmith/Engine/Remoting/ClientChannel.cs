/*
 * Client end of a remoting channel that passes each incoming RemoteMessage and each shutdown
 * request to callbacks given by its creator; deriving from MarshalByRefObject lets a remote side
 * call this instance by reference.
 */
using System;

namespace CodeSmith.Engine.Remoting
{
    public class ClientChannel : MarshalByRefObject, IRemoteChannel, IClientChannel
    {
        private readonly Action<RemoteMessage> _receivedMessage;
        private readonly Action _shutdown;

        public ClientChannel(Action<RemoteMessage> receivedMessage, Action shutdown)
        {
            _receivedMessage = receivedMessage;
            _shutdown = shutdown;
        }

        public void SendMessage(RemoteMessage message)
        {
            _receivedMessage(message);
        }

        public long WindowHandle => 0;

        public void OnAttached()
        {
        }

        public void ShutDown()
        {
            _shutdown();
        }
    }
}
