/*
 * Receives remote messages, sends three message types to project generation, quick-start
 * generation and snippet generation, and streams generator events back as BSON-encoded
 * RemoteMessages. A static map that ignores case picks the handler for each message. Each handler
 * runs asynchronously and reuses one lazily created generator, whose events are wired to the
 * forwarding methods when that generator is first built. Project and quick-start runs take the
 * same steps and differ only in the completion message type they report. Snippet runs send their
 * own completion message directly.
 */
using System;
using System.Collections.Generic;

using CodeSmith.Core.Component;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Remoting
{
	public class ProjectHostProcess : HostedProcessBase<ProjectHostProcess>
	{
		/// <summary>
		/// Built on first use by CreateMessageMap. Because it is static, the handlers it holds are
		/// bound to Current, not to whichever instance receives the message.
		/// </summary>
		private static readonly Lazy<IDictionary<string, Action<RemoteMessage>>> _messageMap = new Lazy<IDictionary<string, Action<RemoteMessage>>>(CreateMessageMap);
		public override void OnMessageReceived(RemoteMessage remoteMessage)
		{
			base.OnMessageReceived(remoteMessage);

			IDictionary<string, Action<RemoteMessage>> map = _messageMap.Value;
			Action<RemoteMessage> action;

			// Types not in the map are ignored after the base class has handled the message.
			// BeginInvoke queues the handler so this method returns without waiting for it, and no
			// EndInvoke is called.
			if (map.TryGetValue(remoteMessage.Type, out action))
			{
				action.BeginInvoke(remoteMessage, null, null);
			}
		}

		private static IDictionary<string, Action<RemoteMessage>> CreateMessageMap()
		{
			// Keys are compared without regard to case, so "project.generate" selects the same
			// handler as "Project.Generate".
			return new Dictionary<string, Action<RemoteMessage>>(StringComparer.OrdinalIgnoreCase)
			{
					{ "Project.Generate", Current.GenerateProject },
				    // used for remote snippet processing
					{ "Template.Snippet", Current.GenerateActiveSnippet },
					{ "Project.QuickStart", Current.GenerateQuickStart },
				};
		}

		/// <summary>
		/// One generator per instance is created on the first project request and reused for every
		/// later one, so each call overwrites its settings and context data.
		/// </summary>
		private readonly Lazy<ProjectCodeGenerator> _projectGenerator = new Lazy<ProjectCodeGenerator>(CreateProjectGenerator);

		private void GenerateProject(RemoteMessage message)
		{
			GenerateEventArgs args = null;
			// When Data is empty or deserializes to null, the message text alone is taken as the
			// project file path, and the other GenerateEventArgs values keep their defaults.
			if (message.Data != null && message.Data.Length > 0)
				args = JsonSerializer.FromBson<GenerateEventArgs>(message.Data);

			if (args == null)
			{
				args = new GenerateEventArgs { FilePath = message.Message };
			}

			ProjectCodeGenerator projectGenerator = _projectGenerator.Value;
			projectGenerator.Debug = args.Debug;
			// Debug also sets KeepTempFiles, so a debug run leaves its temporary files in place.
			projectGenerator.KeepTempFiles = args.Debug;
			projectGenerator.Verbose = args.Verbose;

			// Cleared first because the generator is shared; without this, context entries from an
			// earlier request would still be present. If args holds duplicate names, the last
			// value wins.
			projectGenerator.ContextData.Clear();
			foreach (ContextItem item in args.ContextData)
			{
				projectGenerator.ContextData[item.Name] = item.Value;
			}

			// Not awaited. Progress, errors and completion reach the caller only through the event
			// handlers wired in CreateProjectGenerator.
			projectGenerator.GenerateCodeAsync(args.FilePath);
		}

		/// <summary>
		/// Kept separate from _projectGenerator so quick-start runs report completion as
		/// "generator.quick.start.complete" and not as "generator.complete".
		/// </summary>
		private readonly Lazy<ProjectCodeGenerator> _quickStartGenerator = new Lazy<ProjectCodeGenerator>(CreateQuickStartGenerator);
		private void GenerateQuickStart(RemoteMessage message)
		{
			GenerateEventArgs args = null;
			if (message.Data != null && message.Data.Length > 0)
				args = JsonSerializer.FromBson<GenerateEventArgs>(message.Data);

			if (args == null)
			{
				args = new GenerateEventArgs { FilePath = message.Message };
			}

			ProjectCodeGenerator projectGenerator = _quickStartGenerator.Value;
			projectGenerator.Debug = args.Debug;
			projectGenerator.KeepTempFiles = args.Debug;
			projectGenerator.Verbose = args.Verbose;

			projectGenerator.ContextData.Clear();
			foreach (ContextItem item in args.ContextData)
			{
				projectGenerator.ContextData[item.Name] = item.Value;
			}

			projectGenerator.GenerateCodeAsync(args.FilePath);
		}

		private readonly Lazy<ActiveSnippetGenerator> _activeSinppetGenerator = new Lazy<ActiveSnippetGenerator>(CreateActiveSnippetGenerator);

		private void GenerateActiveSnippet(RemoteMessage message)
		{
			ActiveSnippetEventArgs args = JsonSerializer.FromBson<ActiveSnippetEventArgs>(message.Data);

			//  used to send back to plugin
			var completeArgs = new ActiveSnippetCompleteEventArgs
			{
				LineLength = args.LineLength,
				LineNumber = args.LineNumber,
				SourceText = args.SourceText,
				TargetExtension = args.TargetExtension,
				ShowUsage = args.ShowUsage
			};

			// One shared snippet generator, created on first use with its events already wired to
			// the forwarders below.
			ActiveSnippetGenerator activeSnippetGenerator = _activeSinppetGenerator.Value;
			string snippetText;

			// In usage mode nothing is generated: the usage text goes to the output window,
			// Successful is set to true and OutputText is left unset.
			if (args.ShowUsage)
			{
				//  shows usage in output window only
				activeSnippetGenerator.OutputUsage(args.SourceText, args.TargetExtension);
				completeArgs.Successful = true;
			}
			else
			{
				//  generates source text
				completeArgs.Successful = activeSnippetGenerator.GenerateSnippet(args.SourceText, args.TargetExtension, out snippetText);
				// GenerateSnippet returns success as its return value and the generated text
				// through the out parameter, and both go back in the reply.
				completeArgs.OutputText = snippetText;
			}

			var remoteMessage = new RemoteMessage();
			remoteMessage.Type = "generator.snippet.complete";
			remoteMessage.Data = JsonSerializer.ToBson(completeArgs);
			// The reply is sent from here because the snippet generator has no GeneratorComplete
			// subscription.
			SendMessageAsync(remoteMessage);
		}

		/// <summary>
		/// Each On* forwarder wraps the event args as BSON in a RemoteMessage whose Type names the
		/// event, then sends it without waiting.
		/// </summary>
		private void OnStatusChanged(object sender, MessageEventArgs e)
		{
			var message = new RemoteMessage
			{
				Type = "generator.status",
				Data = JsonSerializer.ToBson(e)
			};
			SendMessageAsync(message);
		}

		private void OnProgress(object sender, GeneratorProgressEventArgs e)
		{
			var message = new RemoteMessage
			{
				Type = "generator.progress",
				Data = JsonSerializer.ToBson(e)
			};
			SendMessageAsync(message);
		}

		private void OnOutputString(object sender, MessageEventArgs e)
		{
			var message = new RemoteMessage
			{
				Type = "generator.output",
				Data = JsonSerializer.ToBson(e)
			};
			SendMessageAsync(message);
		}

		private void OnGeneratorError(object sender, GeneratorErrorEventArgs e)
		{
			var message = new RemoteMessage
			{
				Type = "generator.error",
				Data = JsonSerializer.ToBson(e)
			};
			SendMessageAsync(message);
		}

		private void OnGeneratorComplete(object sender, GeneratorCompleteEventArgs e)
		{
			string error = e.Error;
			var message = new RemoteMessage
			{
				Type = "generator.complete",
				Data = JsonSerializer.ToBson(e)
			};
			SendMessageAsync(message);
		}

		private void OnQuickStartComplete(object sender, GeneratorCompleteEventArgs e)
		{
			string error = e.Error;
			var message = new RemoteMessage
			{
				Type = "generator.quick.start.complete",
				Data = JsonSerializer.ToBson(e)
			};
			SendMessageAsync(message);
		}

		#region Generator Helpers

		/// <summary>
		/// Wires the same forwarding handlers as CreateProjectGenerator, except that completion
		/// goes to OnQuickStartComplete.
		/// </summary>
		private static ProjectCodeGenerator CreateQuickStartGenerator()
		{
			var projectGenerator = new ProjectCodeGenerator();

			projectGenerator.GeneratorComplete += Current.OnQuickStartComplete;
			projectGenerator.GeneratorError += Current.OnGeneratorError;
			projectGenerator.OutputString += Current.OnOutputString;
			projectGenerator.Progress += Current.OnProgress;
			projectGenerator.StatusChanged += Current.OnStatusChanged;

			return projectGenerator;
		}

		private static ProjectCodeGenerator CreateProjectGenerator()
		{
			var projectGenerator = new ProjectCodeGenerator();

			projectGenerator.GeneratorComplete += Current.OnGeneratorComplete;
			projectGenerator.GeneratorError += Current.OnGeneratorError;
			projectGenerator.OutputString += Current.OnOutputString;
			projectGenerator.Progress += Current.OnProgress;
			projectGenerator.StatusChanged += Current.OnStatusChanged;

			return projectGenerator;
		}

		/// <summary>
		/// No GeneratorComplete subscription here, because GenerateActiveSnippet sends its own
		/// completion message.
		/// </summary>
		private static ActiveSnippetGenerator CreateActiveSnippetGenerator()
		{
			var activeSinppetGenerator = new ActiveSnippetGenerator();

			activeSinppetGenerator.GeneratorError += Current.OnGeneratorError;
			activeSinppetGenerator.OutputString += Current.OnOutputString;
			activeSinppetGenerator.Progress += Current.OnProgress;
			activeSinppetGenerator.StatusChanged += Current.OnStatusChanged;

			return activeSinppetGenerator;
		}

		#endregion
	}
}
