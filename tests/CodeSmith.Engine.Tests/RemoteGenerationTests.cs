using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using CodeSmith.Engine.Remoting;
using CodeSmith.Engine.Utility;
using NUnit.Framework;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// Remote generation: RemoteProjectProcess starts CodeSmith.TemplateRunner.exe beside the engine,
	/// which connects back over IPC and answers. The licence check stays in force in the child, so
	/// what the child compiles or generates there is refused; the project host's handling of the
	/// requests behind the check is run in this process, on the host channel the child is handed.
	/// </summary>
	[TestFixture, NonParallelizable]
	public class RemoteGenerationTests
	{
		private sealed class TemplateProcess : RemoteProcessBase
		{
			public override string ExecutablePath => RemoteProjectProcess.Current.ExecutablePath;
			public override string ExecutableArguments => "-type:Template";
		}

		private static bool WaitFor(Func<bool> condition)
		{
			for (var watch = Stopwatch.StartNew(); watch.Elapsed < TimeSpan.FromSeconds(60); Thread.Sleep(100))
				if (condition())
					return true;
			return false;
		}

		[Test]
		public void TheProjectProcessStartsTheChildWhichConnectsBackAndStopsOnShutdown()
		{
			RemoteProjectProcess remote = RemoteProjectProcess.Current;
			Assert.AreEqual(Path.Combine(Configuration.Instance.ApplicationDirectory, "CodeSmith.TemplateRunner.exe"), remote.ExecutablePath);
			Assert.IsTrue(File.Exists(remote.ExecutablePath), "the child program lands beside the engine");
			var available = new ManualResetEvent(false);
			remote.ProcessAvailable += (s, e) => available.Set();

			remote.GenerateAsync(new GenerateEventArgs { FilePath = "Missing.csp" });

			Assert.IsTrue(available.WaitOne(TimeSpan.FromSeconds(60)), "the child hands back its client channel");
			int id = ((Process)typeof(RemoteProcessBase).GetField("_process", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(remote)).Id;
			remote.Shutdown();
			Assert.IsTrue(WaitFor(() => Process.GetProcesses().All(p => p.Id != id)), "the child ends on the host's shutdown");
		}

		[Test]
		public void TheTemplateChildAnswersARequestWithItsResultOrError()
		{
			using (var folder = new TemplateFolder())
			{
				string template = folder.Write("Hello.cst", "<%@ Template Language=\"C#\" %>", "Hello");
				var process = new TemplateProcess();
				var replies = new BlockingCollection<RemoteMessage>();
				process.MessageReceived += (s, e) => replies.Add(e.RemoteMessage);
				try
				{
					process.SendMessageAsync(new RemoteMessage { Type = "Template.Compile", FilePath = template });

					Assert.IsTrue(replies.TryTake(out RemoteMessage reply, TimeSpan.FromSeconds(60)));
					Assert.AreEqual("Template.Compile.Complete", reply.Type);
					Assert.AreEqual(template, reply.FilePath);
					Assert.IsFalse(reply.IsCancelled);
					Assert.IsNull(reply.Data);
					Assert.IsInstanceOf<NoLicenseException>(reply.Error.InnerException, "the compile stays behind the licence in the child");
				}
				finally
				{
					process.Shutdown();
				}
			}
		}

		[Test]
		public void TheProjectHostRelaysItsGeneratorsEventsToTheRemoteProcess()
		{
			RemoteProjectProcess remote = RemoteProjectProcess.Current;
			var received = new ConcurrentQueue<string>();
			remote.GeneratorError += (s, e) => received.Enqueue("error " + e.Message);
			remote.OutputString += (s, e) => received.Enqueue("output " + e.Message);
			remote.GenerateComplete += (s, e) => received.Enqueue("complete " + e.Result + " " + e.ProjectFile);
			remote.QuickStartComplete += (s, e) => received.Enqueue("quick start " + e.Result + " " + e.ProjectFile);
			remote.ActiveSnippetComplete += (s, e) => received.Enqueue("snippet " + e.Successful + " " + e.SourceText + " " + e.TargetExtension + " " + e.OutputText);

			ProjectHostProcess child = ProjectHostProcess.Current;
			child.Initialize((HostChannel)typeof(RemoteProcessBase).GetMethod("CreateHost", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(remote, null));
			Join(child, "_lazyGenerator", ProjectGenerator(), "OnGeneratorComplete");
			Join(child, "_lazyQuickStartGenerator", ProjectGenerator(), "OnQuickStartGeneratorComplete");
			Join(child, "_lazySnippetGenerator", (ActiveSnippetGenerator)FormatterServices.GetUninitializedObject(typeof(ActiveSnippetGenerator)), null);
			string missing = Path.Combine(Path.GetTempPath(), "Missing.csp"), other = Path.Combine(Path.GetTempPath(), "Other.csp");

			child.OnMessageReceived(new RemoteMessage { Type = "Project.Generate", Data = JsonSerializer.ToBson(new GenerateEventArgs { FilePath = missing }) });
			Assert.IsTrue(WaitFor(() => received.Contains("complete False " + missing)));
			Assert.IsTrue(WaitFor(() => received.Any(m => m.StartsWith("error Could not find file") && m.Contains("Missing.csp"))));

			// Without data the message names the project file; the quick start's completion has its own type.
			child.OnMessageReceived(new RemoteMessage { Type = "project.quickstart", Message = other });
			Assert.IsTrue(WaitFor(() => received.Contains("quick start False " + other)));
			Assert.IsFalse(received.Contains("complete False " + other));

			child.OnMessageReceived(new RemoteMessage { Type = "Template.Snippet", Data = JsonSerializer.ToBson(new ActiveSnippetEventArgs { SourceText = "  zz 1", TargetExtension = ".cs" }) });
			Assert.IsTrue(WaitFor(() => received.Contains("snippet False   zz 1 .cs ")));
			Assert.IsTrue(WaitFor(() => received.Contains("output Error: ActiveSnippet not found for alias 'zz'.")));

			child.OnMessageReceived(new RemoteMessage { Type = "Template.Snippet", Data = JsonSerializer.ToBson(new ActiveSnippetEventArgs { SourceText = "zz", TargetExtension = ".cs", ShowUsage = true }) });
			Assert.IsTrue(WaitFor(() => received.Contains("snippet True zz .cs ")), "showing the usage counts as done");
		}

		/// <summary>A project generator behind its licence check (its constructor refuses).</summary>
		private static ProjectCodeGenerator ProjectGenerator()
		{
			var generator = (ProjectCodeGenerator)FormatterServices.GetUninitializedObject(typeof(ProjectCodeGenerator));
			var outputs = new List<OutputFile>();
			var references = new List<string>();
			foreach (var (field, value) in new (string, object)[] { ("_innerRegisteredOutputs", outputs), ("_registeredOutputs", outputs.AsReadOnly()), ("_innerRegisteredReferences", references), ("_registeredReferences", references.AsReadOnly()) })
				typeof(ProjectCodeGenerator).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(generator, value);
			generator.ContextData = new NameValueCollection();
			return generator;
		}

		/// <summary>Hands the generator to the host process as its own factory does, joined to its relays.</summary>
		private static void Join<T>(ProjectHostProcess child, string field, T generator, string complete)
		{
			foreach (var (name, handler) in new[] { ("GeneratorError", "OnGeneratorError"), ("OutputString", "OnOutputString"), ("GeneratorComplete", complete) })
			{
				if (handler == null)
					continue;
				EventInfo e = typeof(T).GetEvent(name);
				e.AddEventHandler(generator, Delegate.CreateDelegate(e.EventHandlerType, child, handler));
			}
			typeof(ProjectHostProcess).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(child, new Lazy<T>(() => generator));
		}
	}
}
