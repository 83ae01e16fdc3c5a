/*
 * Writes log messages to System.Diagnostics.Trace, but only if the "CodeSmithSwitch" trace switch
 * is at Info or higher when the logger is constructed. The public level methods go through
 * WriteToLog, which merges the exception and message into one string and sends it to a virtual
 * per-level writer that subclasses can override.
 */
using CodeSmith.Core.Extensions;

namespace CodeSmith.Engine
{
	public class DefaultLogger : ILogger
	{
		public DefaultLogger()
		{
			// Read once per instance, so later changes to the switch do not affect loggers that
			// already exist.
			EnableTraceMessages = _traceSwitch != null && _traceSwitch.TraceInfo;
		}

		public void Info(string message)
		{
			WriteToLog(LogLevel.Info, message);
		}

		public void Info(System.Exception exception)
		{
			Info(exception, string.Empty);
		}

		public void Info(System.Exception exception, string message)
		{
			WriteToLog(LogLevel.Info, exception, message);
		}

		public void Debug(string message)
		{
			WriteToLog(LogLevel.Debug, message);
		}

		public void Debug(System.Exception exception)
		{
			Debug(exception, string.Empty);
		}

		public void Debug(System.Exception exception, string message)
		{
			WriteToLog(LogLevel.Debug, exception, message);
		}

		public void Warn(string message)
		{
			WriteToLog(LogLevel.Warn, message);
		}

		public void Warn(System.Exception exception)
		{
			Warn(exception, string.Empty);
		}

		public void Warn(System.Exception exception, string message)
		{
			WriteToLog(LogLevel.Warn, exception, message);
		}

		public void Error(string message)
		{
			WriteToLog(LogLevel.Error, message);
		}

		public void Error(System.Exception exception)
		{
			Error(exception, string.Empty);
		}

		public void Error(System.Exception exception, string message)
		{
			WriteToLog(LogLevel.Error, exception, message);
		}

		/// <summary>
		/// Level values other than the four handled cases are dropped silently.
		/// </summary>
		private void WriteToLog(LogLevel level, string message)
		{
			switch (level)
			{
				case LogLevel.Info:
					WriteInfoLog(message);
					break;

				case LogLevel.Debug:
					WriteDebugLog(message);
					break;

				case LogLevel.Warn:
					WriteWarningLog(message);
					break;

				case LogLevel.Error:
					WriteErrorLog(message);
					break;
			}
		}

		private void WriteToLog(LogLevel level, System.Exception exception, string message)
		{
			WriteToLog(level, GetMessage(level, exception, message));
		}

		/// <summary>
		/// Info and Debug both use TraceInformation, so trace output does not tell them apart.
		/// </summary>
		protected virtual void WriteInfoLog(string message)
		{
			if (EnableTraceMessages)
				System.Diagnostics.Trace.TraceInformation(message);
		}

		protected virtual void WriteDebugLog(string message)
		{
			if (EnableTraceMessages)
				System.Diagnostics.Trace.TraceInformation(message);
		}

		protected virtual void WriteWarningLog(string message)
		{
			if (EnableTraceMessages)
				System.Diagnostics.Trace.TraceWarning(message);
		}

		protected virtual void WriteErrorLog(string message)
		{
			if (EnableTraceMessages)
				System.Diagnostics.Trace.TraceError(message);
		}

		private static string GetMessage(LogLevel level, System.Exception exception, string message)
		{
			// An AggregateException is unwrapped with GetInnerException before formatting.
			if (exception is System.AggregateException)
				exception = ((System.AggregateException)exception).GetInnerException();

			var sb = new System.Text.StringBuilder();

			// When the message equals the exception's message ignoring case, the else-if branch
			// drops the exception. For example, ex.Message "Timeout" with message "timeout" gives
			// "Error: timeout". An empty message with a null exception gives "".
			if (!string.IsNullOrEmpty(message) && exception != null && !message.Equals(exception.Message, System.StringComparison.InvariantCultureIgnoreCase))
			{
				sb.AppendFormat(
					"{0}: {1} - {2}",
					System.Enum.GetName(typeof(LogLevel), level),
					message,
					exception.GetAllMessages(true));
			}
			else if (!string.IsNullOrEmpty(message))
			{
				sb.AppendFormat(
					"{0}: {1}",
					System.Enum.GetName(typeof(LogLevel), level),
					message);
			}
			else if (exception != null)
			{
				sb.AppendFormat(
					"{0}: {1}",
					System.Enum.GetName(typeof(LogLevel), level),
					exception.GetAllMessages(true));
			}

			return sb.ToString();
		}

		private bool EnableTraceMessages { get; set; }

		/// <summary>
		/// Static, so every logger instance reads the same switch.
		/// </summary>
		private static readonly System.Diagnostics.TraceSwitch _traceSwitch = new System.Diagnostics.TraceSwitch("CodeSmithSwitch", "A trace switch to enable tracing in CodeSmith.");
	}
}
