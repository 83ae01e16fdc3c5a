/*
 * Runs as a singleton child process that exchanges messages with a host process over .NET Remoting
 * IPC. Initialize resolves the host channel from a URI or takes it directly, registers this
 * process's own IPC server channel under a random name, and may tie this process's lifetime to the
 * host. ClientReady or CreateClient passes a client channel to the host, and only works after
 * Initialize. Outgoing messages go into a concurrent queue that background tasks empty, raising
 * MessageSent for each one. Incoming messages come in through OnMessageReceived and are raised
 * again as MessageReceived.
 */
using System;
using System.Collections.Concurrent;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading.Tasks;
using CodeSmith.Core.Component;

namespace CodeSmith.Engine.Remoting
{
	public abstract class HostedProcessBase<T> : SingletonBase<T> where T : class
	{
		/// <summary>
		/// Holds outgoing messages until a task started by SendMessageAsync sends them.
		/// </summary>
		private readonly ConcurrentQueue<RemoteMessage> queue;
		private ProcessWatch _processWatch;
		private IHostChannel _hostChannel;
		private IClientChannel _clientChannel;
		private IpcServerChannel _ipcServerChannel;
		private string _channelName;

		protected HostedProcessBase()
		{
			queue = new ConcurrentQueue<RemoteMessage>();
		}

		public IHostChannel HostChannel => _hostChannel;

		public virtual void OnMessageReceived(RemoteMessage remoteMessage)
		{
			RaiseMessageReceived(remoteMessage);
		}

		public event EventHandler<RemoteMessageEventArgs> MessageReceived;
		protected void RaiseMessageReceived(RemoteMessage remoteMessage)
		{
			MessageReceived?.Invoke(this, new RemoteMessageEventArgs(remoteMessage));
		}

		public event EventHandler<RemoteMessageEventArgs> MessageSent;
		protected void RaiseMessageSent(RemoteMessage remoteMessage)
		{
			MessageSent?.Invoke(this, new RemoteMessageEventArgs(remoteMessage));
		}

		public event EventHandler<ErrorEventArgs> MessageError;
		protected void RaiseMessageError(Exception error)
		{
			MessageError?.Invoke(this, new ErrorEventArgs(error));
		}

		public virtual void Initialize(string hostIpcUri)
		{
			if (hostIpcUri == null)
				throw new ArgumentNullException(nameof(hostIpcUri));

			if (_hostChannel != null)
				return;

			// Activator.GetObject returns a remoting proxy for the URI; the type test rejects null
			// or any object that is not an IHostChannel.
			if (!(Activator.GetObject(typeof(IHostChannel), hostIpcUri) is IHostChannel channel))
				throw new ArgumentException("Could not find host remoting channel at " + hostIpcUri, nameof(hostIpcUri));

			Initialize(channel);
		}

		public virtual void Initialize(IHostChannel hostChannel)
		{
			if (hostChannel == null)
				throw new ArgumentNullException(nameof(hostChannel));

			_hostChannel = hostChannel;

			// The hash of a new GUID, written in lowercase hex, gives a short channel name; for
			// example, a hash of 255 becomes "ff".
			_channelName = Guid.NewGuid().GetHashCode().ToString("x");
			_ipcServerChannel = RemotingHelper.RegisterIpcChannel(_channelName);

			int hostProcessId = _hostChannel.HostProcess;
			// A zero or negative id skips the process watch, so this process is then not tied to
			// the host's lifetime.
			if (hostProcessId <= 0)
				return;

			_processWatch = new ProcessWatch(hostProcessId);
			_processWatch.ExitWithParent();
		}

		public virtual void ClientReady(IClientChannel clientChannel)
		{
			if (_hostChannel == null)
				throw new InvalidOperationException("The host process remoting channel could not be found. Make sure to call Initialize before calling ClientReady.");

			_clientChannel = clientChannel;

			if (_clientChannel == null)
				throw new InvalidOperationException("The client remoting channel could not be found.");

			this.HostChannel.ClientReady(clientChannel);
		}

		public void CreateClient(Func<IClientChannel> valueFactory)
		{
			IClientChannel channel = valueFactory();
			ClientReady(channel);
		}

		public virtual void SendMessageAsync(RemoteMessage message)
		{
			queue.Enqueue(message);

			// The host-channel check runs inside the task, so a missing Initialize faults the task
			// instead of throwing to the caller. Each task sends everything queued so far, which
			// can include messages from other calls.
			Task.Factory.StartNew(() =>
			{
				if (_hostChannel == null)
					throw new InvalidOperationException("The host process remoting channel could not be found. Make sure to call Initialize before calling SendMessage.");

				while (queue.TryDequeue(out RemoteMessage queued)) {
 // While we've got stuff in the queue
					_hostChannel.SendMessage(queued);
					RaiseMessageSent(queued);
				}
			});
		}

		public virtual void SignalShutdown()
		{
			if (_processWatch == null)
				return;

			_processWatch.WasShutdown = true;
		}
	}
}
