/*
 * Hosts a child process and talks to it over .NET Remoting IPC. StartProcess works under a lock:
 * it publishes a HostChannel under a fresh object URI on a lazily registered IPC server channel,
 * passes that URI to the child in an -ipc argument, and starts the child. The child calls back
 * through the host, and OnClientReady stores its client channel and signals readiness.
 * SendMessageAsync queues a message, and a worker task starts the child if needed, waits up to 30
 * seconds for readiness, then drains the queue. ResetProcess clears host, process and client
 * together, so the next send starts a fresh child.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Threading.Tasks;
using CodeSmith.Core.Threading;
using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine.Remoting
{
	public abstract class RemoteProcessBase : ObservableBase
	{
		/// <summary>
		/// Manual-reset, so once the client is ready every waiting sender passes through.
		/// StartProcess resets it for each new child.
		/// </summary>
		private readonly ManualResetEvent _processAvailable;
		/// <summary>
		/// Shared by all send tasks. Any task that finds the client ready drains everything queued
		/// so far, so a message is sent by whichever task dequeues it, not always by the task that
		/// queued it.
		/// </summary>
		private readonly ConcurrentQueue<RemoteMessage> _messageQueue;
		/// <summary>
		/// Lazy, so the server channel is registered on the first StartProcess only and then reused
		/// for every restarted child.
		/// </summary>
		private readonly Lazy<IpcServerChannel> _ipcChannel;
		/// <summary>
		/// The port name is a GUID hash formatted as hex; for example, a hash of 305419896 gives
		/// "12345678".
		/// </summary>
		private readonly string _channelName = Guid.NewGuid().GetHashCode().ToString("x");
		/// <summary>
		/// Serializes StartProcess, ResetProcess and the heartbeat check, so a child is not started
		/// twice or reset halfway through a start.
		/// </summary>
		private readonly object _processLock;
		/// <summary>
		/// Created stopped. StartProcess sets it to fire every second, and ResetProcess and
		/// OnProcessExited stop it.
		/// </summary>
		private readonly Timer _heartBeat;
		private Process _remoteProcess;
		private HostChannel _hostChannel;
		private IClientChannel _clientChannel;
		private string _channelHost;

		protected RemoteProcessBase()
		{
			this._processLock = new object();
			this._processAvailable = new ManualResetEvent(false);
			this._messageQueue = new ConcurrentQueue<RemoteMessage>();
			this._ipcChannel = new Lazy<IpcServerChannel>(() => RemotingHelper.RegisterIpcChannel(this._channelName));
			this._heartBeat = new Timer(this.HeartBeat, null, Timeout.Infinite, Timeout.Infinite);
		}

		public abstract string ExecutablePath { get; }
		public abstract string ExecutableArguments { get; }

		/// <summary>
		/// Called through the host channel when the child connects. The client is stored before
		/// Set, because SendMessages reads _clientChannel right after its wait ends.
		/// </summary>
		protected virtual void OnClientReady(IClientChannel clientChannel)
		{
			this._clientChannel = clientChannel;
			this._processAvailable.Set();

			this.RaiseProcessAvailable();
		}

		protected virtual void OnMessageReceived(RemoteMessage remoteMessage)
		{
			this.RaiseMessageReceived(remoteMessage);
		}

		public event EventHandler ProcessAvailable;

		/// <summary>
		/// Each subscriber is handed to SafeDelegate.InvokeAsync separately instead of invoking the
		/// multicast delegate. The other Raise methods in this class follow the same pattern.
		/// </summary>
		protected void RaiseProcessAvailable()
		{
			EventHandler handler = this.ProcessAvailable;
			if (handler == null) return;

			var invokes = handler.GetInvocationList();

			foreach (var invoke in invokes)
			{
				SafeDelegate.InvokeAsync(invoke, this, EventArgs.Empty);
			}
		}

		public event EventHandler ProcessStarting;

		protected void RaiseProcessStarting()
		{
			EventHandler handler = this.ProcessStarting;
			if (handler == null) return;

			var invokes = handler.GetInvocationList();

			foreach (var invoke in invokes)
			{
				SafeDelegate.InvokeAsync(invoke, this, EventArgs.Empty);
			}
		}

		public event EventHandler ProcessExit;

		protected void RaiseProcessExit()
		{
			EventHandler handler = this.ProcessExit;
			if (handler == null) return;

			var invokes = handler.GetInvocationList();

			foreach (var invoke in invokes)
			{
				SafeDelegate.InvokeAsync(invoke, this, EventArgs.Empty);
			}
		}

		public event EventHandler<ErrorEventArgs> ProcessError;

		protected void RaiseProcessError(Exception error)
		{
			EventHandler<ErrorEventArgs> handler = this.ProcessError;
			if (handler == null) return;

			var e = new ErrorEventArgs(error);

			var invokes = handler.GetInvocationList();

			foreach (var invoke in invokes)
			{
				SafeDelegate.InvokeAsync(invoke, this, e);
			}
		}

		public event EventHandler<RemoteMessageEventArgs> MessageReceived;

		protected void RaiseMessageReceived(RemoteMessage remoteMessage)
		{
			EventHandler<RemoteMessageEventArgs> handler = this.MessageReceived;
			if (handler == null) return;

			var e = new RemoteMessageEventArgs(remoteMessage);

			var invokes = handler.GetInvocationList();

			foreach (var invoke in invokes)
			{
				SafeDelegate.InvokeAsync(invoke, this, e);
			}
		}

		/// <summary>
		/// StartProcess calls this for every new child; override it to supply a different host.
		/// </summary>
		protected virtual HostChannel CreateHost()
		{
			return new HostChannel(this.OnClientReady, this.OnMessageReceived);
		}

		/// <summary>
		/// Returns at once. A failure to start, to connect or to send surfaces only through the
		/// ProcessError event.
		/// </summary>
		public void SendMessageAsync(RemoteMessage message)
		{
			this._messageQueue.Enqueue(message);

			Task.Factory.StartNew(() => this.SendMessages());
		}

		/// <summary>
		/// Only launches the child on a worker task; callers learn it is ready from
		/// ProcessAvailable.
		/// </summary>
		public virtual void Start()
		{
			Task.Factory.StartNew(() => this.StartProcess());
		}

		public void Shutdown()
		{
			this.Shutdown(true);
		}

		/// <summary>
		/// The client shutdown and the forced kill both run on background tasks, while ResetProcess
		/// runs immediately. Local state is therefore cleared before those tasks finish.
		/// </summary>
		public void Shutdown(bool force)
		{
			if (this._clientChannel != null)
			{
				Task.Factory.StartNew(() => this._clientChannel.ShutDown());
			}

			if (force && this._remoteProcess != null)
			{
				// Captured now, because ResetProcess below disposes and nulls _remoteProcess
				// before the task runs.
				int id = this._remoteProcess.Id;

				Task.Factory.StartNew(() =>
				{
					this.ForceShutdown(id);
				});
			}

			this.ResetProcess();
		}

		private void ForceShutdown(int id)
		{
			try
			{
				// Every failure, such as GetProcessById throwing for a process that is already
				// gone, ends in the catch and is ignored.
				if (id == 0) return;
				var process = Process.GetProcessById(id);
				if (process.HasExited) return;

				// wait 10 seconds for exit
				if (!process.WaitForExit(10000))
				{
					// if it did not exit, kill it
					process.Kill();
				}
			}
			catch (Exception)
			{
				return;
			}
		}

		private void SendMessages()
		{
			try
			{
				// Does nothing if a live child already exists.
				this.StartProcess();

				// Blocks this worker until OnClientReady sets the event, giving up after 30
				// seconds.
				bool available = this._processAvailable.WaitOne(TimeSpan.FromSeconds(30));

				if (!available)
					throw new TimeoutException("Time occurred waited for client process to become available.");

				if (this._clientChannel == null)
					throw new InvalidOperationException("The client process channel could not be found.");

				RemoteMessage message;
				// Drains every queued message, including those queued by other calls whose tasks
				// have not run yet.
				while (this._messageQueue.TryDequeue(out message))
				{
					this._clientChannel.SendMessage(message);
				}
			}
			catch (Exception ex)
			{
				// Runs on a worker task, so errors are reported through the event rather than
				// rethrown.
				this.RaiseProcessError(ex);
			}
		}

		protected void StartProcess()
		{
			lock (this._processLock)
			{
				// A child that has exited is cleared, so the code below starts a new one.
				if (this._remoteProcess != null && this._remoteProcess.HasExited)
				{
					this.ResetProcess();
				}

				if (this._remoteProcess != null) return;
				
				this._hostChannel = this.CreateHost();

				this._channelHost = Guid.NewGuid().GetHashCode().ToString("x");
				string channelUri = this._ipcChannel.Value.GetChannelUri() + "/" + this._channelHost;

				string args = this.ExecutableArguments;
				args += string.Format(" -ipc:\"{0}\"", channelUri);

				// Published before the child starts, so the host object already exists when the
				// child connects.
				RemotingServices.Marshal(this._hostChannel, _channelHost);

				this.RaiseProcessStarting();

				var startInfo = new ProcessStartInfo(this.ExecutablePath, args);

				this._remoteProcess = Process.Start(startInfo);
				// Exited fires only when EnableRaisingEvents is true.
				this._remoteProcess.EnableRaisingEvents = true;
				this._remoteProcess.Exited += this.OnProcessExited;
				
				this._heartBeat.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));

				// Clears readiness left over from a previous child, so senders wait for this one
				// to call back.
				this._processAvailable.Reset();
			}
		}

		/// <summary>
		/// Every step checks for null, so repeated calls are harmless, and all three fields always
		/// end up null.
		/// </summary>
		protected virtual void ResetProcess()
		{
			lock (this._processLock)
			{
				this._heartBeat.Change(Timeout.Infinite, Timeout.Infinite);

				if (this._hostChannel != null)
				{
					RemotingServices.Disconnect(this._hostChannel);
				}

				if (this._remoteProcess != null)
				{
					this._remoteProcess.Exited -= this.OnProcessExited;
					this._remoteProcess.Dispose();
				}

				this._remoteProcess = null;
				this._hostChannel = null;
				this._clientChannel = null;
			}
		}

		/// <summary>
		/// Stops the heartbeat and raises ProcessExit only. The dead process is cleared by the next
		/// StartProcess.
		/// </summary>
		private void OnProcessExited(object sender, EventArgs e)
		{
			this._heartBeat.Change(Timeout.Infinite, Timeout.Infinite);

			this.RaiseProcessExit();
		}

		/// <summary>
		/// The check outside the lock skips locking when there is no child; the check inside
		/// repeats it because ResetProcess may null the field in between.
		/// </summary>
		private void HeartBeat(object state)
		{
			if (this._remoteProcess == null)
				return;

			lock (this._processLock)
			{
				if (this._remoteProcess == null)
					return;

				// forces update of the process state
				if (this._remoteProcess.HasExited)
					return;
			}
		}
	}
}
