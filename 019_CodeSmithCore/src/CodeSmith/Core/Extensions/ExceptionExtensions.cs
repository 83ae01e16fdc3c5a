using System;
using System.Text;

namespace CodeSmith.Core.Extensions
{
	public static class ExceptionExtensions
	{
		/// <summary>
		/// The message of the exception and of each inner exception, one a line, outermost first;
		/// with includeStackTrace, each message is followed by its stack trace.
		/// </summary>
		public static string GetAllMessages(this Exception exception, bool includeStackTrace = false)
		{
			var messages = new StringBuilder();
			for (Exception current = exception; current != null; current = current.InnerException)
			{
				if (messages.Length > 0)
					messages.AppendLine();

				messages.Append(current.Message);
				if (includeStackTrace && !string.IsNullOrEmpty(current.StackTrace))
					messages.AppendLine().Append(current.StackTrace);
			}

			return messages.ToString();
		}

		/// <summary>
		/// The first exception that the aggregate wraps, looking through nested aggregates; the
		/// aggregate itself when it wraps none.
		/// </summary>
		public static Exception GetInnerException(this AggregateException exception)
		{
			Exception inner = exception;
			while (inner is AggregateException && inner.InnerException != null)
				inner = inner.InnerException;

			return inner;
		}
	}
}
