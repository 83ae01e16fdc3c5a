/*
 * Launches an external executable as a child process, exposes a host object to it over a .NET
 * Remoting IPC channel, and exchanges RemoteMessage objects with it. StartProcess marshals a fresh
 * host under a random URI, passes the channel URI to the child in an -ipc argument, and starts it;
 * when the child calls back through the host, OnClientReady stores its client channel and signals
 * the wait handle. SendMessageAsync queues a message and, on a worker task, starts the process if
 * needed, waits for that signal and drains the queue to the client. StartProcess, ResetProcess and
 * ProcessStatus share one lock over the process, host and client fields.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Ipc;
using System.Threading;
using System.Threading.Tasks;

using CodeSmith.Core.Component;
using CodeSmith.Core.Threading;
using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine.Remoting
{
	public abstract class RemoteProcessBase : ObservableBase
	{
    /// <summary>
    /// One port name per instance, used only when the lazy channel is first created.
    /// </summary>
    private readonly string _portName = Guid.NewGuid().GetHashCode().ToString("x");
    /// <summary>
    /// Set by OnClientReady and cleared by StartProcess after each launch; SendMessage blocks on
    /// it.
    /// </summary>
    private readonly ManualResetEvent _wait;
    /// <summary>
    /// Pending outgoing messages; any running send task drains whatever it finds, so one task may
    /// send messages queued by another.
    /// </summary>
    private readonly ConcurrentQueue<RemoteMessage> _queue;
    /// <summary>
    /// Lazy, so the channel is registered on the first launch and then reused for every relaunch.
    /// </summary>
    private readonly Lazy<IpcServerChannel> _chanel;
    private readonly object _lock;
    /// <summary>
    /// Created disabled (due time and period of -1); StartProcess runs it every second,
    /// ResetProcess and the Exited handler stop it.
    /// </summary>
    private readonly System.Threading.Timer _timer;

    private Process _process;
    private HostChannel _host;
    private IClientChannel _client;
    private string _uri;

    protected RemoteProcessBase()
    {
      _lock = new object();
      _wait = new ManualResetEvent(false);
      _queue = new ConcurrentQueue<RemoteMessage>();
      _chanel = new Lazy<IpcServerChannel>(() => RemotingHelper.RegisterIpcChannel(_portName));
      _timer = new Timer(ProcessStatus, null, -1, -1);
    }

    #region Properties

    public abstract string ExecutablePath { get; }
    public abstract string ExecutableArguments { get; }

    #endregion

    #region Events

    /// <summary>
    /// The client is stored before the handle is set, so a SendMessage released by the signal finds
    /// it non-null.
    /// </summary>
    protected virtual void OnClientReady(IClientChannel clientChannel)
    {
      _client = clientChannel;
      _wait.Set();

      RaiseProcessAvailable();
    }

    protected virtual void OnMessageReceived(RemoteMessage remoteMessage)
    {
      RaiseMessageReceived(remoteMessage);
    }

    public event EventHandler ProcessAvailable;
    /// <summary>
    /// Each subscriber in the invocation list is handed to InvokeAsync on its own instead of
    /// invoking the multicast delegate once; the other Raise methods follow the same pattern.
    /// </summary>
    protected void RaiseProcessAvailable()
    {
      EventHandler handler = this.ProcessAvailable;
      if (handler != null)
      {
        foreach (EventHandler h in handler.GetInvocationList())
          h.InvokeAsync(this, EventArgs.Empty);
      }
    }

    public event EventHandler ProcessStarting;
    protected void RaiseProcessStarting()
    {
      EventHandler handler = this.ProcessStarting;
      if (handler != null)
      {
        foreach (EventHandler h in handler.GetInvocationList())
          h.InvokeAsync(this, EventArgs.Empty);
      }
    }

    public event EventHandler ProcessExit;
    protected void RaiseProcessExit()
    {
      EventHandler handler = this.ProcessExit;
      if (handler != null)
      {
        foreach (EventHandler h in handler.GetInvocationList())
          h.InvokeAsync(this, EventArgs.Empty);
      }
    }

    public event EventHandler<ErrorEventArgs> ProcessError;
    protected void RaiseProcessError(Exception error)
    {
      EventHandler<ErrorEventArgs> handler = this.ProcessError;
      if (handler != null)
      {
        // One ErrorEventArgs instance is shared by all subscribers.
        ErrorEventArgs e = new ErrorEventArgs(error);
        foreach (EventHandler<ErrorEventArgs> h in handler.GetInvocationList())
          h.InvokeAsync(this, e);
      }
    }

    public event EventHandler<RemoteMessageEventArgs> MessageReceived;
    protected void RaiseMessageReceived(RemoteMessage remoteMessage)
    {
      EventHandler<RemoteMessageEventArgs> handler = this.MessageReceived;
      if (handler != null)
      {
        RemoteMessageEventArgs e = new RemoteMessageEventArgs(remoteMessage);
        foreach (EventHandler<RemoteMessageEventArgs> h in handler.GetInvocationList())
          h.InvokeAsync(this, e);
      }
    }

    #endregion

    /// <summary>
    /// Called on every launch, so each child gets a new host wired to OnClientReady and
    /// OnMessageReceived.
    /// </summary>
    protected virtual HostChannel CreateHost() => new HostChannel(OnClientReady, OnMessageReceived);

    /// <summary>
    /// The message is queued before the task starts, so the task always has it to drain; a timeout,
    /// a missing client or a send failure surfaces through ProcessError with the base exception
    /// rather than reaching the caller.
    /// </summary>
    public void SendMessageAsync(RemoteMessage message)
    {
      _queue.Enqueue(message);
      Task.Factory.StartNew(SendMessage).ContinueWith(t => RaiseProcessError(t.Exception.GetBaseException()), TaskContinuationOptions.OnlyOnFaulted);
    }

    public virtual void Start()
    {
      Task.Factory.StartNew(StartProcess);
    }

    public void Shutdown() => Shutdown(true);

    /// <summary>
    /// The process ID is captured before ResetProcess disposes and clears _process; the client
    /// shutdown and the kill run on tasks that ResetProcess does not wait for.
    /// </summary>
    public void Shutdown(bool force)
    {
      if (_client != null)
        Task.Factory.StartNew(_client.ShutDown);

      if (force && _process != null)
      {
        int processID = _process.Id;
        Task.Factory.StartNew(() => KillApplication(processID));
      }

      ResetProcess();
    }

    /// <summary>
    /// An ID of zero or an exited process returns at once; otherwise the process gets 10 seconds to
    /// exit before Kill, and any exception is ignored.
    /// </summary>
    private void KillApplication(int processID)
    {
      try
      {
        if (processID == 0)
          return;

        Process process = Process.GetProcessById(processID);
        if (process.HasExited)
          return;

        if (!process.WaitForExit(10000))
          process.Kill();
      }
      catch (Exception)
      {
      }
    }

    /// <summary>
    /// If the child is already running and ready, StartProcess returns and the handle is still set,
    /// so no wait occurs; exceptions propagate to the continuation in SendMessageAsync.
    /// </summary>
    private void SendMessage()
    {
      StartProcess();

      if (!_wait.WaitOne(TimeSpan.FromSeconds(30)))
        throw new TimeoutException(@"Time occurred waited for client process to become available.");

      if (_client == null)
        throw new InvalidOperationException(@"The client process channel could not be found.");

      RemoteMessage message;
      while (_queue.TryDequeue(out message))
        _client.SendMessage(message);
    }

    protected void StartProcess()
    {
      // A child that has exited is reset first, so the check below relaunches it instead of
      // treating it as running.
      lock (_lock)
      {
        // if process has exited shutdown
        if (_process != null && _process.HasExited)
          ResetProcess();

        // if process is running then do nothing
        if (_process != null)
          return;

        _host = CreateHost();
        // A new URI per launch keeps the new host apart from the one disconnected by ResetProcess.
        _uri = Guid.NewGuid().GetHashCode().ToString("x");

        string channelUri = _chanel.Value.GetChannelUri() + "/" + _uri;

        string args = ExecutableArguments;
        // With arguments "-type:Project" this yields -type:Project -ipc:"<channel uri>/<uri>",
        // which the child uses to reach the marshaled host.
        args += string.Format(@" -ipc:""{0}""", channelUri);

        // The host is published before the child starts, so it exists when the child connects.
        RemotingServices.Marshal(_host, _uri);

        RaiseProcessStarting();

        ProcessStartInfo startInfo = new ProcessStartInfo(ExecutablePath, args);

        _process = Process.Start(startInfo);
        _process.EnableRaisingEvents = true;
        _process.Exited += process_Exited;

        _timer.Change(TimeSpan.FromSeconds(1), TimeSpan.FromSeconds(1));
        // Clearing the handle makes senders wait until the new child reports ready through
        // OnClientReady.
        _wait.Reset();
      }
    }

    /// <summary>
    /// Disconnecting the host cuts off the old child's reference to it; Exited is unhooked before
    /// disposing so a disposed process raises no further exit events.
    /// </summary>
    protected virtual void ResetProcess()
    {
      lock (_lock)
      {
        _timer.Change(-1, -1);

        if (_host != null)
          RemotingServices.Disconnect(_host);

        if (_process != null)
        {
          _process.Exited -= process_Exited;
          _process.Dispose();
        }

        _process = null;
        _host = null;
        _client = null;
      }
    }

    /// <summary>
    /// Fields are not cleared here; the next StartProcess sees HasExited and resets them.
    /// </summary>
    private void process_Exited(object sender, EventArgs e)
    {
      _timer.Change(-1, -1);
      RaiseProcessExit();
    }

    /// <summary>
    /// _process is tested again inside the lock because ResetProcess may clear it between the two
    /// checks.
    /// </summary>
    private void ProcessStatus(object state)
    {
      if (_process == null)
        return;

      lock (_lock)
      {
        if (_process == null)
          return;

        bool exited = _process.HasExited;
      }
    }
	}
}
