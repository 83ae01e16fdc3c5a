namespace CodeSmith.TemplateRunner
{
	using System.Threading;
	using CodeSmith.Core.CommandLine;
	using CodeSmith.Engine.Remoting;

	/// <summary>
	/// The child process of remote generation. RemoteProcessBase starts it with
	/// "-type:&lt;Project|Template&gt; -ipc:&lt;host channel URI&gt;"; it connects to the host's channel,
	/// hands back its own client channel and answers the host's messages through the project or
	/// template host process until the host shuts it down (or exits).
	/// </summary>
	internal static class Program
	{
		private enum ProcessType { Project, Template }

		private class Arguments
		{
			[Argument(ArgumentType.Required)]
			public ProcessType Type;

			[Argument(ArgumentType.Required)]
			public string Ipc;
		}

		private static readonly ManualResetEvent _shutdown = new ManualResetEvent(false);

		private static int Main(string[] args)
		{
			var arguments = new Arguments();
			if (!Parser.ParseArguments(args, arguments))
				return 1;

			if (arguments.Type == ProcessType.Project)
				Host(ProjectHostProcess.Current, arguments.Ipc);
			else
			{
				// The runner answers the template host's messages from its creation on.
				TemplateRunner runner = TemplateRunner.Current;
				Host(TemplateHostProcess.Current, arguments.Ipc);
			}

			_shutdown.WaitOne();
			return 0;
		}

		private static void Host<T>(HostedProcessBase<T> process, string ipc) where T : class
		{
			process.Initialize(ipc);
			process.CreateClient(() => new ClientChannel(process.OnMessageReceived, () =>
			{
				process.SignalShutdown();
				_shutdown.Set();
			}));
		}
	}
}
