/*
 * Provides a single shared client for a project-generation child process. Generate, quick-start
 * and snippet requests are serialized to BSON inside a RemoteMessage tagged with a type string,
 * then queued with SendMessageAsync. Each incoming message first raises the base MessageReceived
 * event. It is then looked up by type, case-insensitively, in a static map whose handlers
 * deserialize the payload and raise the matching typed event. The map is bound to Current's
 * methods, so replies always reach the shared instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security;

using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Remoting
{
	public class RemoteProjectProcess : RemoteProcessBase
	{
		/// <summary>
		/// Set once at construction from the configured application directory.
		/// </summary>
		private string _executablePath;
		
		/// <summary>
		/// Protected, so callers obtain the instance through Current.
		/// </summary>
		protected RemoteProjectProcess()
		{
			this._executablePath = Path.Combine(Configuration.Instance.ApplicationDirectory, "CodeSmith.TemplateRunner.exe");
		}

		/// <summary>
		/// Lazy&lt;T&gt; with the default thread-safety mode creates exactly one instance, even on
		/// concurrent first access.
		/// </summary>
		public static RemoteProjectProcess Current
		{
			get
			{
				return _current.Value;
			}
		}

		public event GeneratorCompleteEventHandler GenerateComplete;

		/// <summary>
		/// These Raise methods call handlers synchronously on the thread delivering the message,
		/// unlike the base class. An exception thrown by a handler propagates out of
		/// OnMessageReceived.
		/// </summary>
		public void RaiseGenerateComplete(GeneratorCompleteEventArgs e)
		{
			GeneratorCompleteEventHandler handler = this.GenerateComplete;
			if (handler != null) handler(this, e);
		}

		public event GeneratorErrorEventHandler GeneratorError;

		public void RaiseGeneratorError(GeneratorErrorEventArgs e)
		{
			GeneratorErrorEventHandler handler = this.GeneratorError;
			if (handler != null) handler(this, e);
		}

		public event MessageEventHandler OutputString;

		public void RaiseOutputString(MessageEventArgs e)
		{
			MessageEventHandler handler = this.OutputString;
			if (handler != null) handler(this, e);
		}

		public event GeneratorProgressEventHandler Progress;

		public void RaiseProgress(GeneratorProgressEventArgs e)
		{
			GeneratorProgressEventHandler handler = this.Progress;
			if (handler != null) handler(this, e);
		}

		public event MessageEventHandler StatusChanged;

		public void RaiseStatusChanged(MessageEventArgs e)
		{
			MessageEventHandler handler = this.StatusChanged;
			if (handler != null) handler(this, e);
		}

		public event EventHandler<ActiveSnippetCompleteEventArgs> ActiveSnippetComplete;

		public void RaiseActiveSnippetComplete(ActiveSnippetCompleteEventArgs e)
		{
			var handler = this.ActiveSnippetComplete;
			if (handler != null) handler(this, e);
		}

		public event GeneratorCompleteEventHandler QuickStartComplete;

		public void RaiseQuickStartComplete(GeneratorCompleteEventArgs e)
		{
			GeneratorCompleteEventHandler handler = this.QuickStartComplete;
			if (handler != null) handler(this, e);
		}

		public override string ExecutablePath
		{
			get { return this._executablePath; }
		}

		public override string ExecutableArguments
		{
			get { return "-type:Project"; }
		}

		/// <summary>
		/// Message types that are not in the map are ignored once the base event has been raised.
		/// </summary>
		protected override void OnMessageReceived(RemoteMessage remoteMessage)
		{
			base.OnMessageReceived(remoteMessage);

			IDictionary<string, Action<RemoteMessage>> messageMap = _messageMap.Value;

			Action<RemoteMessage> action;
			if (messageMap.TryGetValue(remoteMessage.Type, out action))
			{
				action(remoteMessage);
			}
		}

		public void ActiveSnippetAsync(ActiveSnippetEventArgs activeSnippet)
		{
			var message = new RemoteMessage();
			message.Type = "Template.Snippet";
			// A snippet request carries only Data and leaves Message unset.
			message.Data = JsonSerializer.ToBson(activeSnippet);

			this.SendMessageAsync(message);
		}

		/// <summary>
		/// FilePath is made absolute against this process's current directory, so the child
		/// receives a full path.
		/// </summary>
		public void GenerateAsync(GenerateEventArgs generate)
		{
			var message = new RemoteMessage
			{
				Type = "Project.Generate",
				Message = Path.GetFullPath(generate.FilePath),
				Data = JsonSerializer.ToBson(generate)
			};

			this.SendMessageAsync(message);
		}

		public void QuickStartAsync(GenerateEventArgs generate)
		{
			var message = new RemoteMessage
			{
				Type = "Project.QuickStart",
				Message = Path.GetFullPath(generate.FilePath),
				Data = JsonSerializer.ToBson(generate)
			};

			this.SendMessageAsync(message);
		}
		
		/// <summary>
		/// Every handler below deserializes Data into the event-args type its event expects, then
		/// raises that event.
		/// </summary>
		private void OnGeneratorComplete(RemoteMessage remoteMessage)
		{
			var eventArgs = JsonSerializer.FromBson<GeneratorCompleteEventArgs>(remoteMessage.Data);

			RaiseGenerateComplete(eventArgs);
		}

		private void OnGeneratorError(RemoteMessage remoteMessage)
		{
			var eventArgs = JsonSerializer.FromBson<GeneratorErrorEventArgs>(remoteMessage.Data);

			RaiseGeneratorError(eventArgs);
		}

		private void OnGeneratorOutput(RemoteMessage remoteMessage)
		{
			var eventArgs = JsonSerializer.FromBson<MessageEventArgs>(remoteMessage.Data);

			RaiseOutputString(eventArgs);
		}

		private void OnGeneratorProgress(RemoteMessage remoteMessage)
		{
			var eventArgs = JsonSerializer.FromBson<GeneratorProgressEventArgs>(remoteMessage.Data);

			RaiseProgress(eventArgs);
		}

		private void OnGeneratorStatus(RemoteMessage remoteMessage)
		{
			var eventArgs = JsonSerializer.FromBson<MessageEventArgs>(remoteMessage.Data);

			RaiseStatusChanged(eventArgs);
		}

		private void OnActiveSnippetComplete(RemoteMessage remoteMessage)
		{
			var eventArgs = JsonSerializer.FromBson<ActiveSnippetCompleteEventArgs>(remoteMessage.Data);

			RaiseActiveSnippetComplete(eventArgs);
		}

		private void OnQuickStartComplete(RemoteMessage remoteMessage)
		{
			var eventArgs = JsonSerializer.FromBson<GeneratorCompleteEventArgs>(remoteMessage.Data);
			
			RaiseQuickStartComplete(eventArgs);
		}

		/// <summary>
		/// Built on the first incoming message, when Current's value is first read.
		/// </summary>
		private static readonly Lazy<IDictionary<string, Action<RemoteMessage>>> _messageMap = new Lazy<IDictionary<string, Action<RemoteMessage>>>(CreateMessageMap);

		private static IDictionary<string, Action<RemoteMessage>> CreateMessageMap()
		{
			// Matching ignores case, so "Generator.Complete" finds the first entry.
			return new Dictionary<string, Action<RemoteMessage>>(StringComparer.OrdinalIgnoreCase)
				{
					{ "generator.complete", Current.OnGeneratorComplete },
					{ "generator.error", Current.OnGeneratorError },
					{ "generator.output", Current.OnGeneratorOutput },
					{ "generator.progress", Current.OnGeneratorProgress },
					{ "generator.status", Current.OnGeneratorStatus },
					{ "generator.snippet.complete", Current.OnActiveSnippetComplete },
					{ "generator.quick.start.complete", Current.OnQuickStartComplete }
				};
		}

		private static readonly Lazy<RemoteProjectProcess> _current = new Lazy<RemoteProjectProcess>(() => new RemoteProjectProcess());
	}
}
