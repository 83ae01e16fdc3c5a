/*
 * Singleton that runs the template runner executable from the application directory in project
 * mode and translates between typed events and RemoteMessage. Outgoing requests serialize their
 * arguments to BSON in Data and go through SendMessageAsync. Incoming messages first raise the
 * base MessageReceived event, then are dispatched by Type through a case-insensitive table to
 * handlers that deserialize Data and raise the matching typed event.
 */
using System;
using System.Collections.Generic;
using System.IO;

using CodeSmith.Core.Component;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Remoting
{
  public class RemoteProjectProcess : RemoteProcessBase
  {
    /// <summary>
    /// OrdinalIgnoreCase lets "Generator.Complete" match "generator.complete". Every handler is
    /// bound to the singleton Current, whichever instance received the message; the table is built
    /// lazily on the first dispatch.
    /// </summary>
    private static readonly Lazy<IDictionary<string, Action<RemoteMessage>>> _messageCallbacks = new Lazy<IDictionary<string, Action<RemoteMessage>>>(
      () => new Dictionary<string, Action<RemoteMessage>>(StringComparer.OrdinalIgnoreCase)
              {
                {"generator.complete", Current.OnGeneratorComplete},
                {"generator.error", Current.OnGeneratorError},
                {"generator.output", Current.OnGeneratorOutput},
                {"generator.progress", Current.OnGeneratorProgress},
                {"generator.status",  Current.OnGeneratorStatus},
                {"generator.snippet.complete",  Current.OnActiveSnippetComplete},
                {"generator.quick.start.complete",  Current.OnQuickStartComplete},
              });

    /// <summary>
    /// Lazy in its default thread-safe mode, so concurrent first calls to Current produce a single
    /// instance.
    /// </summary>
    private static readonly Lazy<RemoteProjectProcess> _instance = new Lazy<RemoteProjectProcess>(() => new RemoteProjectProcess());

    private string _executablePath;

    protected RemoteProjectProcess()
    {
      // The path is fixed at construction and reported by ExecutablePath for every launch.
      _executablePath = Path.Combine(Configuration.Instance.ApplicationDirectory, @"CodeSmith.TemplateRunner.exe");
    }

    public static RemoteProjectProcess Current => _instance.Value;

    public event GeneratorCompleteEventHandler GenerateComplete;
    /// <summary>
    /// Unlike the base events, these Raise methods call the handlers synchronously on the
    /// dispatching thread, so a handler exception propagates back into OnMessageReceived.
    /// </summary>
    public void RaiseGenerateComplete(GeneratorCompleteEventArgs e)
    {
      GeneratorCompleteEventHandler handler = this.GenerateComplete;
      if (handler != null)
        handler(this, e);
    }

    public event GeneratorErrorEventHandler GeneratorError;
    public void RaiseGeneratorError(GeneratorErrorEventArgs e)
    {
      GeneratorErrorEventHandler handler = this.GeneratorError;
      if (handler != null)
        handler(this, e);
    }

    public event MessageEventHandler OutputString;
    public void RaiseOutputString(MessageEventArgs e)
    {
      MessageEventHandler handler = this.OutputString;
      if (handler != null)
        handler(this, e);
    }

    public event GeneratorProgressEventHandler Progress;
    public void RaiseProgress(GeneratorProgressEventArgs e)
    {
      GeneratorProgressEventHandler handler = this.Progress;
      if (handler != null)
        handler(this, e);
    }

    public event MessageEventHandler StatusChanged;
    public void RaiseStatusChanged(MessageEventArgs e)
    {
    	var handler = this.StatusChanged;
      if (handler != null)
        handler(this, e);
    }

    public event EventHandler<ActiveSnippetCompleteEventArgs> ActiveSnippetComplete;
    public void RaiseActiveSnippetComplete(ActiveSnippetCompleteEventArgs e)
    {
      var handler = this.ActiveSnippetComplete;
      if (handler != null)
        handler(this, e);
    }

    public event GeneratorCompleteEventHandler QuickStartComplete;
    public void RaiseQuickStartComplete(GeneratorCompleteEventArgs e)
    {
      GeneratorCompleteEventHandler handler = this.QuickStartComplete;
      if (handler != null)
        handler(this, e);
    }


    public override string ExecutablePath => _executablePath;
    /// <summary>
    /// The base class appends the -ipc channel argument to this value.
    /// </summary>
    public override string ExecutableArguments => "-type:Project";

    protected override void OnMessageReceived(RemoteMessage remoteMessage)
    {
      // The base call comes first, so MessageReceived sees every message, including types without
      // a table entry, which are otherwise ignored; a null Type makes TryGetValue throw
      // ArgumentNullException.
      base.OnMessageReceived(remoteMessage);

      IDictionary<string, Action<RemoteMessage>> callbacks = _messageCallbacks.Value;
      Action<RemoteMessage> callback;
      if (callbacks.TryGetValue(remoteMessage.Type, out callback))
        callback(remoteMessage);
    }

    /// <summary>
    /// Only Type and Data are set; Message stays unset for snippet requests.
    /// </summary>
    public void ActiveSnippetAsync(ActiveSnippetEventArgs activeSnippet)
    {
      RemoteMessage message = new RemoteMessage();
      message.Type = @"Template.Snippet";
      message.Data = JsonSerializer.ToBson(activeSnippet);

      SendMessageAsync(message);
    }

    /// <summary>
    /// GetFullPath resolves a relative path against this process's current directory at call time,
    /// so the child receives an absolute path whatever its own working directory.
    /// </summary>
    public void GenerateAsync(GenerateEventArgs generate)
    {
      RemoteMessage message = new RemoteMessage
          {
            Type = @"Project.Generate",
            Message = Path.GetFullPath(generate.FilePath),
            Data = JsonSerializer.ToBson(generate)
          };

      SendMessageAsync(message);
    }

    /// <summary>
    /// Same payload as GenerateAsync under a different type; its completion comes back as
    /// generator.quick.start.complete and raises QuickStartComplete.
    /// </summary>
    public void QuickStartAsync(GenerateEventArgs generate)
    {
      RemoteMessage message = new RemoteMessage
      {
        Type = @"Project.QuickStart",
        Message = Path.GetFullPath(generate.FilePath),
        Data = JsonSerializer.ToBson(generate)
      };

      SendMessageAsync(message);
    }

    #region Message Handlers
		
    /// <summary>
    /// Each handler deserializes Data into the argument type of the event it raises; the status
    /// handler shares MessageEventArgs with the output handler but raises StatusChanged.
    /// </summary>
    private void OnGeneratorComplete(RemoteMessage remoteMessage)
    {
      GeneratorCompleteEventArgs e = JsonSerializer.FromBson<GeneratorCompleteEventArgs>(remoteMessage.Data);
      RaiseGenerateComplete(e);
    }

    private void OnGeneratorError(RemoteMessage remoteMessage)
    {
      GeneratorErrorEventArgs e = JsonSerializer.FromBson<GeneratorErrorEventArgs>(remoteMessage.Data);
      RaiseGeneratorError(e);
    }

    private void OnGeneratorOutput(RemoteMessage remoteMessage)
    {
      MessageEventArgs e = JsonSerializer.FromBson<MessageEventArgs>(remoteMessage.Data);
      RaiseOutputString(e);
    }

    private void OnGeneratorProgress(RemoteMessage remoteMessage)
    {
      GeneratorProgressEventArgs e = JsonSerializer.FromBson<GeneratorProgressEventArgs>(remoteMessage.Data);
      RaiseProgress(e);
    }

    private void OnGeneratorStatus(RemoteMessage remoteMessage)
    {
      MessageEventArgs e = JsonSerializer.FromBson<MessageEventArgs>(remoteMessage.Data);
      RaiseStatusChanged(e);
    }

    private void OnActiveSnippetComplete(RemoteMessage remoteMessage)
    {
      ActiveSnippetCompleteEventArgs e = JsonSerializer.FromBson<ActiveSnippetCompleteEventArgs>(remoteMessage.Data);
      RaiseActiveSnippetComplete(e);
    }

    private void OnQuickStartComplete(RemoteMessage remoteMessage)
    {
      GeneratorCompleteEventArgs e = JsonSerializer.FromBson<GeneratorCompleteEventArgs>(remoteMessage.Data);
      RaiseQuickStartComplete(e);
    }

    #endregion
	}
}
