/*
 * Keeps one template session per template path and serves the template requests that arrive
 * through TemplateHostProcess. The constructor subscribes to the host's MessageReceived event, and
 * each message type maps to a handler. Each handler opens or reuses the session for the message's
 * FilePath, starts the matching session operation and attaches a continuation. When the task ends,
 * the continuation sends a "...Complete" message with the path, any error, the cancellation flag
 * and, where the operation returns one, its result. Handlers only start the work, so message
 * handling returns before the operation finishes.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

using CodeSmith.Core.Component;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Remoting
{
	public class TemplateRunner : SingletonBase<TemplateRunner>
	{
		/// <summary>
		/// ctor
		/// </summary>
		internal TemplateRunner()
		{
			_messageMap = new Lazy<IDictionary<string, Action<RemoteMessage>>>(CreateMessageMap);
			// From here on, every message the host process receives passes through
			// OnMessageReceived.
			TemplateHostProcess.Current.MessageReceived += OnMessageReceived;
		}

		/// <summary>
		/// Keys are the paths as passed to OpenSession, compared without regard to case, so
		/// "C:\T\a.cst" and "c:\t\A.cst" share one session.
		/// </summary>
		private readonly ConcurrentDictionary<string, TemplateSession> _sessions = new ConcurrentDictionary<string, TemplateSession>(StringComparer.OrdinalIgnoreCase);
		private readonly Lazy<IDictionary<string, Action<RemoteMessage>>> _messageMap;

		/// <summary>
		/// Beings a template session.
		/// </summary>
		/// <param name="templatePath"></param>
		/// <returns></returns>
		public ITemplateSession OpenSession(string templatePath)
		{
			// Opens the session without the property-set cache.
			return OpenSession(templatePath, false);
		}

		/// <summary>
		/// Beings a template session.
		/// </summary>
		/// <param name="templatePath"></param>
		/// <param name="usePropertySetCache"></param>
		/// <returns></returns>
		public ITemplateSession OpenSession(string templatePath, bool usePropertySetCache)
		{
			Logger.Log.Debug($"Open Template Session from: {templatePath}");

			// GetOrAdd returns any session already stored under this path, so usePropertySetCache
			// only takes effect on the call that creates the session.
			return _sessions.GetOrAdd(templatePath, k => new TemplateSession(k, usePropertySetCache));
		}

		public bool CloseSession(ITemplateSession session)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			Logger.Log.Debug($"Close Template Session from: {session.TemplatePath}");

			TemplateSession value;
			// Looks the session up by session.TemplatePath and returns false when nothing is
			// stored under that key. Only a session that was actually removed is disposed.
			if (_sessions.TryRemove(session.TemplatePath, out value))
			{
				value.Dispose();
				return true;
			}
			return false;
		}

		private void OnMessageReceived(object sender, RemoteMessageEventArgs e)
		{
			try
			{
				RemoteMessage remoteMessage = e.RemoteMessage;
				IDictionary<string, Action<RemoteMessage>> map = _messageMap.Value;

				Logger.Log.Debug("Remoting Message Received: " + remoteMessage.Type);

				Action<RemoteMessage> action;
				// Unknown message types are dropped after their type has been logged.
				if (!map.TryGetValue(remoteMessage.Type, out action))
					return;

				// Handlers run on the caller's thread, but each one only starts a task and
				// attaches a continuation, so this returns quickly. Exceptions thrown while
				// starting are logged and not rethrown.
				action.Invoke(remoteMessage);
			}
			catch(Exception ex)
			{
				Logger.Log.Error(ex, "Error Handling Remote Message");
			}
		}

		private void ResetProperties(RemoteMessage remoteMessage)
		{
			string templatePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(templatePath);

			// ContinueWith is given no options, so the reply is sent whether the reset succeeded,
			// failed or was cancelled. Error holds the task's AggregateException, or null.
			session.ResetProperties()
				.ContinueWith(t =>
					{
						// signal back to the host load is complete
						var message = new RemoteMessage
						              {
							              Type = "Template.ResetProperties.Complete"
						              };

						try
						{
							message.FilePath = templatePath;
							message.Error = t.Exception;
							message.IsCancelled = t.IsCanceled;
						}
						catch (Exception ex)
						{
							message.Error = ex;
						}

						TemplateHostProcess.Current.SendMessageAsync(message);
					});
		}

		/// <summary>
		/// Uses the same reply pattern as ResetProperties. Both the request type and the reply type
		/// start with a lowercase "template", and the case-insensitive map still matches the
		/// request.
		/// </summary>
		private void RefreshProperties(RemoteMessage remoteMessage)
		{
			string templatePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(templatePath);

			session.RefreshProperties()
				.ContinueWith(t =>
				              {
					              // signal back to the host load is complete
					              var message = new RemoteMessage
					                            {
						                            Type = "template.RefreshProperties.Complete"
					                            };

					              try
					              {
						              message.FilePath = templatePath;
						              message.Error = t.Exception;
						              message.IsCancelled = t.IsCanceled;
					              }
					              catch (Exception ex)
					              {
						              message.Error = ex;
					              }

					              TemplateHostProcess.Current.SendMessageAsync(message);
				              });
		}

		private void LoadPropertySet(RemoteMessage remoteMessage)
		{
			string path = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(path);

			// The message text is the property-set content to load. The session treats blank
			// content, or the lack of a template instance, as a no-op.
			session.LoadPropertySet(remoteMessage.Message)
                .ContinueWith(t =>
				{
					// signal back to the host load is complete
					var message = new RemoteMessage
					{
						Type = "Template.LoadPropertySet.Complete"
					};

					try
					{
						message.FilePath = path;
						message.Error = t.Exception;
						message.IsCancelled = t.IsCanceled;
					}
					catch (Exception ex)
					{
						message.Error = ex;
					}

					TemplateHostProcess.Current.SendMessageAsync(message);
				});
		}

		private void SavePropertySet(RemoteMessage remoteMessage)
		{
			string templatePath = remoteMessage.FilePath;
			ITemplateSession template = OpenSession(templatePath);

			template.SavePropertySet()
				.ContinueWith(t =>
				              {
					              // signal back to the host load is complete
					              var message = new RemoteMessage
					                            {
						                            Type = "Template.SavePropertySet.Complete"
					                            };

					              try
					              {
						              message.FilePath = templatePath;
						              message.Error = t.Exception;
						              message.IsCancelled = t.IsCanceled;
						              // Reading Result from a faulted or cancelled task throws an
						              // AggregateException. The catch then replaces Error with
						              // that exception, so the reply carries the error and no
						              // Message.
						              message.Message = t.Result;
					              }
					              catch (Exception ex)
					              {
						              message.Error = ex;
					              }

					              TemplateHostProcess.Current.SendMessageAsync(message);
				              });
		}

		private void Generate(RemoteMessage remoteMessage)
		{
			string templatePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(templatePath);

			session.Generate()
				.ContinueWith(t =>
				              {
					              // signal back to the host load is complete
					              var message = new RemoteMessage
					                            {
						                            Type = "Template.Generate.Complete"
					                            };

					              try
					              {
						              message.FilePath = templatePath;
						              message.Error = t.Exception;
						              message.IsCancelled = t.IsCanceled;

						              // Result is null when the template did not compile, and Data
						              // is then left unset. Otherwise the GenerateTemplateResult
						              // is sent as BSON.
						              if (t.Result != null)
							              message.Data = JsonSerializer.ToBson(t.Result);
					              }
					              catch (Exception ex)
					              {
						              message.Error = ex;
					              }

					              TemplateHostProcess.Current.SendMessageAsync(message);
				              });
		}

		private void Compile(RemoteMessage remoteMessage)
		{
			string templatePath = remoteMessage.FilePath;

			ITemplateSession session = OpenSession(templatePath);

			// Called with the default forceRecompile value of false.
			session.Compile()
				.ContinueWith(t =>
				              {
					              // signal back to the host load is complete
					              var message = new RemoteMessage
					                            {
						                            Type = "Template.Compile.Complete"
					                            };

					              try
					              {
						              message.FilePath = templatePath;
						              message.Error = t.Exception;
						              message.IsCancelled = t.IsCanceled;

						              if (t.Result != null) message.Data = JsonSerializer.ToBson(t.Result);
					              }
					              catch (Exception ex)
					              {
						              message.Error = ex;
					              }

					              TemplateHostProcess.Current.SendMessageAsync(message);
				              });
		}

		private IDictionary<string, Action<RemoteMessage>> CreateMessageMap()
		{
			// Keys ignore case, so requests sent with any casing of these names still match.
			return new Dictionary<string, Action<RemoteMessage>>(StringComparer.OrdinalIgnoreCase)
			       {
				       { "Template.Compile", Compile },
				       { "Template.Generate", Generate },
				       { "Template.SavePropertySet", SavePropertySet },
				       { "Template.LoadPropertySet", LoadPropertySet },
				       { "template.RefreshProperties", RefreshProperties },
				       { "Template.ResetProperties", ResetProperties }
			       };
		}
	}
}
