/*
 * Handles generation requests sent to a hosted process and relays generator events back as typed
 * remote messages with BSON payloads. An incoming message is matched by its type to a handler,
 * which runs on a thread-pool thread. Project and quick-start requests share one flow: decode the
 * arguments, fall back to using the message text as the file path, copy the debug and verbose
 * flags, replace the context data, then start generation. Snippet requests run to the end inside
 * the handler and answer with a single completion message. The three generators are created lazily
 * and reused for later requests.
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
		/// Each generator is built on first use by a static factory that wires its events to the
		/// handlers of Current, not of this instance.
		/// </summary>
		private readonly Lazy<ProjectCodeGenerator> _lazyGenerator = new Lazy<ProjectCodeGenerator>(CreateGeneratorForProject);
		private readonly Lazy<ActiveSnippetGenerator> _lazySnippetGenerator = new Lazy<ActiveSnippetGenerator>(CreateGeneratorForSnippet);
		private readonly Lazy<ProjectCodeGenerator> _lazyQuickStartGenerator = new Lazy<ProjectCodeGenerator>(CreateGeneratorForQuickStart);

		/// <summary>
		/// The base handler runs first. Types missing from the table are ignored without any reply.
		/// </summary>
		public override void OnMessageReceived(RemoteMessage remoteMessage)
		{
			base.OnMessageReceived(remoteMessage);

			// We're going to handle this message
			var messageDispatcher = _lazyMessageDispatchers.Value;
			Action<RemoteMessage> handleMessage;
			if (messageDispatcher.TryGetValue(remoteMessage.Type, out handleMessage))
				handleMessage.BeginInvoke(remoteMessage, null, null);
		}

		/// <summary>
		/// The static table is built on the first dispatch and binds to Current's handlers. Keys
		/// match regardless of case, so "project.generate" also reaches the generate handler.
		/// </summary>
		private static readonly Lazy<IDictionary<string, Action<RemoteMessage>>> _lazyMessageDispatchers = new Lazy<IDictionary<string, Action<RemoteMessage>>>(() =>
			new Dictionary<string, Action<RemoteMessage>>(StringComparer.OrdinalIgnoreCase)
			{
				{ "Project.Generate", Current.HandleGenerateMessage },
				{ "Template.Snippet", Current.HandleTemplateSnippetMessage },
				{ "Project.QuickStart", Current.HandleProjectQuickStartMessage },
			}
		);

		private void HandleGenerateMessage(RemoteMessage remoteMessage)
		{
			GenerateEventArgs args = null;
			// A null or empty payload skips decoding and falls back to the message text below.
			if (remoteMessage.Data != null && remoteMessage.Data.Length != 0)
			{
				args = JsonSerializer.FromBson<GenerateEventArgs>(remoteMessage.Data);
			}

			// This check also covers a payload that decodes to null, so a bare file path in
			// Message is enough to start a run.
			if (args == null)
			{
				args = new GenerateEventArgs { FilePath = remoteMessage.Message };
			}

			var generator = _lazyGenerator.Value;
			generator.Debug = args.Debug;
			// Temporary files are kept exactly when debugging is on.
			generator.KeepTempFiles = args.Debug;
			generator.Verbose = args.Verbose;

			// The generator is shared across requests, so context from the previous request is
			// cleared before the new entries are copied in.
			generator.ContextData.Clear();
			foreach (var item in args.ContextData)
			{
				generator.ContextData[item.Name] = item.Value;
			}

			// The call is not awaited. Progress, output, errors and completion reach the host
			// through the event handlers wired at creation.
			generator.GenerateCodeAsync(args.FilePath);
		}

		/// <summary>
		/// Follows the same flow as the generate handler, but uses the quick-start generator, whose
		/// completion goes out as "generator.quick.start.complete".
		/// </summary>
		private void HandleProjectQuickStartMessage(RemoteMessage remoteMessage)
		{
			GenerateEventArgs args = null;
			if (remoteMessage.Data != null && remoteMessage.Data.Length != 0)
			{
			    args = JsonSerializer.FromBson<GenerateEventArgs>(remoteMessage.Data);
			}

			if (args == null)
			{
				args = new GenerateEventArgs { FilePath = remoteMessage.Message };
			}

			var generator = _lazyQuickStartGenerator.Value;
			generator.Debug = args.Debug;
			generator.KeepTempFiles = args.Debug;
			generator.Verbose = args.Verbose;

			generator.ContextData.Clear();
			foreach (var item in args.ContextData)
			{
				generator.ContextData[item.Name] = item.Value;
			}

			generator.GenerateCodeAsync(args.FilePath);
		}

		private void HandleTemplateSnippetMessage(RemoteMessage remoteMessage)
		{
			// Unlike the other handlers, this one decodes Data without checking it for null or
			// empty and has no fallback.
			var args = JsonSerializer.FromBson<ActiveSnippetEventArgs>(remoteMessage.Data);
			// The request's line, text and extension are echoed in the reply so the host can match
			// the result to its request.
			var completedArgs = new ActiveSnippetCompleteEventArgs
			{
				LineLength = args.LineLength,
				LineNumber = args.LineNumber,
				SourceText = args.SourceText,
				TargetExtension = args.TargetExtension,
				ShowUsage = args.ShowUsage
			};

			var generator = _lazySnippetGenerator.Value;

			// A usage request generates nothing. It is always reported as successful and leaves
			// OutputText unset.
			if (args.ShowUsage)
			{
				generator.OutputUsage(args.SourceText, args.TargetExtension);
				completedArgs.Successful = true;
			}
			else
			{
				string output;
				completedArgs.Successful = generator.GenerateSnippet(args.SourceText, args.TargetExtension, out output);
				completedArgs.OutputText = output;
			}

			var responseMessage = new RemoteMessage
			{
				Type = "generator.snippet.complete",
				Data = JsonSerializer.ToBson(completedArgs)
			};

			// A snippet reply is sent only from here, because the snippet generator has no
			// completion event wired.
			SendMessageAsync(responseMessage);
		}

		private static ProjectCodeGenerator CreateGeneratorForProject()
		{
			var generator = new ProjectCodeGenerator();
			generator.GeneratorComplete += Current.OnGeneratorComplete;
			generator.GeneratorError += Current.OnGeneratorError;
			generator.OutputString += Current.OnOutputString;
			generator.Progress += Current.OnProgress;
			generator.StatusChanged += Current.OnStatusChanged;
			return generator;
		}

		/// <summary>
		/// Identical to the project factory except for the completion handler, which gives
		/// quick-start runs their own reply type.
		/// </summary>
		private static ProjectCodeGenerator CreateGeneratorForQuickStart()
		{
			var generator = new ProjectCodeGenerator();
			generator.GeneratorComplete += Current.OnQuickStartGeneratorComplete;
			generator.GeneratorError += Current.OnGeneratorError;
			generator.OutputString += Current.OnOutputString;
			generator.Progress += Current.OnProgress;
			generator.StatusChanged += Current.OnStatusChanged;
			return generator;
		}

		/// <summary>
		/// GeneratorComplete is not subscribed here. The snippet handler sends its own completion
		/// message.
		/// </summary>
		private static ActiveSnippetGenerator CreateGeneratorForSnippet()
		{
			var generator = new ActiveSnippetGenerator();
			generator.GeneratorError += Current.OnGeneratorError;
			generator.OutputString += Current.OnOutputString;
			generator.Progress += Current.OnProgress;
			generator.StatusChanged += Current.OnStatusChanged;
			return generator;
		}

		/// <summary>
		/// Each relay handler encodes the event arguments as BSON under a fixed type name that the
		/// host switches on.
		/// </summary>
		private void OnStatusChanged(object sender, MessageEventArgs e)
		{
			var message = new RemoteMessage { Type = "generator.status", Data = JsonSerializer.ToBson(e) };
			SendMessageAsync(message);
		}

		private void OnProgress(object sender, GeneratorProgressEventArgs e)
		{
			var message = new RemoteMessage { Type = "generator.progress", Data = JsonSerializer.ToBson(e) };
			SendMessageAsync(message);
		}

		private void OnOutputString(object sender, MessageEventArgs e)
		{
			var message = new RemoteMessage { Type = "generator.output", Data = JsonSerializer.ToBson(e) };
			SendMessageAsync(message);
		}

		private void OnGeneratorError(object sender, GeneratorErrorEventArgs e)
		{
			var message = new RemoteMessage { Type = "generator.error", Data = JsonSerializer.ToBson(e) };
			SendMessageAsync(message);
		}

		private void OnGeneratorComplete(object sender, GeneratorCompleteEventArgs e)
		{
			var message = new RemoteMessage { Type = "generator.complete", Data = JsonSerializer.ToBson(e) };
			SendMessageAsync(message);
		}

		private void OnQuickStartGeneratorComplete(object sender, GeneratorCompleteEventArgs e)
		{
			var message = new RemoteMessage { Type = "generator.quick.start.complete", Data = JsonSerializer.ToBson(e) };
			SendMessageAsync(message);
		}
	}
}
