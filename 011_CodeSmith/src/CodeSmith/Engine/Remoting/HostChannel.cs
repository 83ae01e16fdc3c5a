/*
 * Host end of a remoting link between processes. It passes each message and client-ready notice
 * arriving from the client to the callbacks given at construction, and reports the host's process
 * id.
 */
using System;
using System.Diagnostics;

namespace CodeSmith.Engine.Remoting
{
    public class HostChannel : MarshalByRefObject, IHostChannel
    {
        private readonly Action<RemoteMessage> _receivedMessage;
        private readonly Action<IClientChannel> _clientReady;

        public HostChannel(Action<IClientChannel> clientReady, Action<RemoteMessage> receivedMessage)
        {
            _clientReady = clientReady;
            _receivedMessage = receivedMessage;
        }

        public void SendMessage(RemoteMessage message)
        {
            _receivedMessage.Invoke(message);
        }

        /// <summary>
        /// The process id is read once, on first access, and then cached.
        /// </summary>
        private readonly Lazy<int> _lazyHostProcess = new Lazy<int>(() => Process.GetCurrentProcess().Id);
        public int HostProcess => _lazyHostProcess.Value;

        public void ClientReady(IClientChannel clientChannel)
        {
            _clientReady.Invoke(clientChannel);
        }

        /// <summary>
        /// Returning null gives this object an unlimited remoting lease, so the proxy held by the
        /// client process does not expire while it is idle.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            return null;
        }
    }
}
