/*
 * Turns remote template requests into template-session operations and reports each outcome back to
 * the host. The constructor subscribes to TemplateHostProcess's MessageReceived. OnMessageReceived
 * picks a handler by message type without regard to case. Each handler opens a session for the
 * message's FilePath, starts the operation, and when it finishes sends a completion message
 * through SendMessageAsync. Sessions for template files that exist are cached by resolved path and
 * shared until CloseSession removes and disposes them.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using CodeSmith.Core.Component;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Remoting
{
	public class TemplateRunner : SingletonBase<TemplateRunner>
	{
		/// <summary>
		/// Cached sessions keyed by resolved template path and compared without regard to case, so
		/// "A.cst" and "a.cst" share one session.
		/// </summary>
		private readonly ConcurrentDictionary<string, ITemplateSession> _sessions;
		private readonly Lazy<IDictionary<string, Action<RemoteMessage>>> _messageHandlerLookup;

		internal TemplateRunner()
		{
			_sessions = new ConcurrentDictionary<string, ITemplateSession>(StringComparer.OrdinalIgnoreCase);

			// Matching ignores case, so a type of "Template.RefreshProperties" also finds the
			// "template.RefreshProperties" entry; the table is built when the first message
			// arrives.
			_messageHandlerLookup = new Lazy<IDictionary<string, Action<RemoteMessage>>>(() => new Dictionary<string, Action<RemoteMessage>>(StringComparer.OrdinalIgnoreCase)
			{
				{ "Template.Compile", Compile },
				{ "Template.Generate", Generate },
				{ "Template.SavePropertySet", SavePropertySet },
				{ "Template.LoadPropertySet", LoadPropertySet },
				{ "template.RefreshProperties", RefreshProperties },
				{ "Template.ResetProperties", ResetProperties },
			});

			// From here on, every message the host process raises through MessageReceived reaches
			// this runner.
			TemplateHostProcess.Current.MessageReceived += OnMessageReceived;
		}

		/// <summary>
		/// Creates a Template Session from a CodeSmith Template Engine
		/// </summary>
		public ITemplateSession OpenSession(string templatePath)
		{
			return OpenSession(templatePath, false);
		}

		/// <summary>
		/// Creates a Template Session from a CodeSmith Template Engine with Cache Settings
		/// </summary>
		public ITemplateSession OpenSession(string templatePath, bool usePropertySetCache)
		{
			var cacheKey = TemplateSession.ResolveTemplatePath(templatePath);
			Logger.Log.Debug(string.Format("Open Template Session from: {0} using Key: {1}", templatePath, cacheKey));

			// Only templates found on disk are cached; GetOrAdd returns a cached session
			// unchanged, so usePropertySetCache only affects the session first created for that
			// path.
			if (File.Exists(cacheKey))
				return _sessions.GetOrAdd(cacheKey, s => new TemplateSession(s, usePropertySetCache));

			// A path that does not resolve to a file on disk gets a new, uncached session on every
			// call.
			var session = new TemplateSession(templatePath, usePropertySetCache);
			return session;
		}

		/// <summary>
		/// Closes an open Template Session and disposes of all resources
		/// </summary>
		public bool CloseSession(ITemplateSession session)
		{
			if (session == null)
				throw new ArgumentNullException(nameof(session));

			Logger.Log.Debug(string.Format("Close Template Session from: {0}", session.TemplatePath));

			if (_sessions.TryRemove(session.Key, out ITemplateSession existingSession))
			{
				existingSession.Dispose();
				return true;
			}

			// A session whose key is not a file on disk was never cached, so the caller's own
			// instance is disposed here.
			if (!File.Exists(session.Key))
			{
				session.Dispose();
				return true;
			}

			// Reached when the file exists but nothing is cached under its key, for example after
			// the session was already closed.
			return false;
		}

		private void OnMessageReceived(object sender, RemoteMessageEventArgs e)
		{
			try
			{
				RemoteMessage remoteMessage = e.RemoteMessage;
				IDictionary<string, Action<RemoteMessage>> handlers = _messageHandlerLookup.Value;

				Logger.Log.Debug("Remoting Message Received: " + remoteMessage.Type);

				if (!handlers.TryGetValue(remoteMessage.Type, out Action<RemoteMessage> action))
					return;

				action(remoteMessage);
			}
			catch (Exception ex)
			{
				// Exceptions thrown while dispatching, including those from OpenSession, are
				// logged and go no further; failures inside the continuations are reported in the
				// reply message instead.
				Logger.Log.Error(ex, "Error Handling Remote Message");
			}
		}

		/// <summary>
		/// Each handler below opens a session with the cache flag off, starts one operation, and
		/// when its task ends sends a completion message with FilePath, Error (task.Exception, null
		/// on success) and IsCancelled.
		/// </summary>
		private void ResetProperties(RemoteMessage remoteMessage)
		{
			string filePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(filePath);
			session.ResetProperties().ContinueWith(task => {
				RemoteMessage message = new RemoteMessage
				{
					Type = "Template.ResetProperties.Complete"
				};

				try
				{
					message.FilePath = filePath;
					message.Error = task.Exception;
					message.IsCancelled = task.IsCanceled;
				}
				catch (Exception ex)
				{
					message.Error = ex;
				}
 // if this throws, then we are completely hosed

				TemplateHostProcess.Current.SendMessageAsync(message);
			});
		}

		private void RefreshProperties(RemoteMessage remoteMessage)
		{
			string filePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(filePath);
			session.RefreshProperties().ContinueWith(task => {
				RemoteMessage message = new RemoteMessage
				{
					Type = "template.RefreshProperties.Complete"
				};

				try
				{
					message.FilePath = filePath;
					message.Error = task.Exception;
					message.IsCancelled = task.IsCanceled;
				}
				catch (Exception ex)
				{
					message.Error = ex;
				}
 // if this throws, then we are completely hosed

				TemplateHostProcess.Current.SendMessageAsync(message);
			});
		}

		private void LoadPropertySet(RemoteMessage remoteMessage)
		{
			string filePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(filePath);
			// The incoming Message text is passed to the session's LoadPropertySet; the reply
			// carries only status, with no data.
			session.LoadPropertySet(remoteMessage.Message).ContinueWith(task => {
				RemoteMessage message = new RemoteMessage
				{
					Type = "Template.LoadPropertySet.Complete"
				};

				try
				{
					message.FilePath = filePath;
					message.Error = task.Exception;
					message.IsCancelled = task.IsCanceled;
				}
				catch (Exception ex)
				{
					message.Error = ex;
				}
 // if this throws, then we are completely hosed

				TemplateHostProcess.Current.SendMessageAsync(message);
			});
		}

		private void SavePropertySet(RemoteMessage remoteMessage)
		{
			string filePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(filePath);
			session.SavePropertySet().ContinueWith(task => {
				RemoteMessage message = new RemoteMessage
				{
					Type = "Template.SavePropertySet.Complete"
				};

				try
				{
					message.FilePath = filePath;
					message.Error = task.Exception;
					message.IsCancelled = task.IsCanceled;
					// Reading Result on a faulted or cancelled task throws an AggregateException,
					// which the catch stores in Error; IsCancelled is already set by then.
					message.Message = task.Result;
				}
				catch (Exception ex)
				{
					message.Error = ex;
				}
 // if this throws, then we are completely hosed

				TemplateHostProcess.Current.SendMessageAsync(message);
			});
		}

		private void Generate(RemoteMessage remoteMessage)
		{
			string filePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(filePath);
			session.Generate().ContinueWith(task =>
			{
				RemoteMessage message = new RemoteMessage
				{
					Type = "Template.Generate.Complete"
				};

				try
				{
					message.FilePath = filePath;
					message.Error = task.Exception;
					message.IsCancelled = task.IsCanceled;

					// Result is read only after the status fields are set. A non-null result is
					// sent as BSON in Data, while on a faulted task Result throws and the catch
					// records that exception.
					if (task.Result != null)
						message.Data = JsonSerializer.ToBson(task.Result);
				}
				catch (Exception ex)
				{
					message.Error = ex;
				}
 // if this throws, then we are completely hosed

				TemplateHostProcess.Current.SendMessageAsync(message);
			});
		}

		private void Compile(RemoteMessage remoteMessage)
		{
			string filePath = remoteMessage.FilePath;
			ITemplateSession session = OpenSession(filePath);
			session.Compile(false).ContinueWith(task =>
			{
				RemoteMessage message = new RemoteMessage
				{
					Type = "Template.Compile.Complete"
				};

				try
				{
					message.FilePath = filePath;
					message.Error = task.Exception;
					message.IsCancelled = task.IsCanceled;

					if (task.Result != null)
						message.Data = JsonSerializer.ToBson(task.Result);
				}
				catch (Exception ex)
				{
					message.Error = ex;
				}
 // if this throws, then we are completely hosed

				TemplateHostProcess.Current.SendMessageAsync(message);
			});
		}
	}
}
