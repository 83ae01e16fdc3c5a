/*
 * Remoting endpoint that passes incoming messages and shutdown requests to the two delegates given
 * at construction. Because it derives from MarshalByRefObject, other application domains can call
 * it by reference.
 */
using System;

namespace CodeSmith.Engine.Remoting
{
    public class ClientChannel : MarshalByRefObject, IClientChannel
    {
        private readonly Action<RemoteMessage> _receivedMessageHandle;
        private readonly Action _shutdownHandle;

        public ClientChannel(Action<RemoteMessage> receivedMessage, Action shutdown)
        {
            _receivedMessageHandle = receivedMessage;
            _shutdownHandle = shutdown;
        }

        public void SendMessage(RemoteMessage message)
        {
            _receivedMessageHandle(message);
        }

        public long WindowHandle
        {
            get { return 0; }
        }

        public void OnAttached()
        {
        }

        public void ShutDown()
        {
            _shutdownHandle();
        }
    }
}
