using System;
using System.Linq;
using System.Text;
using CodeSmith.Insight.Client;
using CodeSmith.Insight.Model;

namespace CodeSmith.Gui
{
	/// <summary>
	/// A bug report as SubmitBugReport fills it in: sent as a case to the bug-report server through
	/// the Insight client (the server of the program's codesmith.insight configuration).
	/// </summary>
	public class BugReport
	{
		private Exception _exception;

		public string Project { get; set; }
		public string Area { get; set; }
		public string Email { get; set; }
		public string Description { get; set; }
		public string ExtraInformation { get; set; }

		/// <summary>
		/// One line: the exception's type and message, then the extra text.
		/// </summary>
		public static string GetExceptionDescription(Exception exception, string extraInformation)
		{
			return string.Format("{0}: {1} ({2})", exception.GetType().Name, exception.Message, extraInformation);
		}

		public static string GetExceptionDetails(Exception exception, bool includeSystemInformation, string extraInformation)
		{
			return exception + Environment.NewLine + Environment.NewLine + GetExtraInformation(includeSystemInformation, extraInformation);
		}

		public static string GetExtraInformation(bool includeSystemInformation, string extraInformation)
		{
			var text = new StringBuilder(extraInformation);
			if (includeSystemInformation)
			{
				text.AppendLine();
				text.AppendFormat("OS: {0}", Environment.OSVersion).AppendLine();
				text.AppendFormat("CLR: {0}", Environment.Version);
			}

			return text.ToString();
		}

		public void SetException(Exception exception, bool includeSystemInformation, string extraInformation)
		{
			_exception = exception;
			ExtraInformation += Environment.NewLine + GetExceptionDetails(exception, includeSystemInformation, extraInformation);
		}

		public void AppendExtraInformation(bool includeSystemInformation, string extraInformation)
		{
			ExtraInformation += Environment.NewLine + GetExtraInformation(includeSystemInformation, extraInformation);
		}

		/// <summary>
		/// Sends the report; one the server can't take now stays in the client's queue and is
		/// reported as not submitted.
		/// </summary>
		public string Submit()
		{
			InsightManager manager = InsightManager.Current;
			Case report = _exception != null ? manager.CreateCase(_exception, true) : manager.CreateCase();
			report.CaseType = _exception != null ? CaseType.CrashReport : CaseType.DefectReport;
			report.Title = Description;
			report.Description = ExtraInformation;
			report.EmailAddress = Email;
			report.Tags.Add(Project);
			report.Tags.Add(Area);

			manager.SubmitCase(report);

			if (manager.Queue.GetManifests().Any(m => m.Identifier == report.MessageIdentifier))
				throw new BugReportSubmitException("The bug report could not be sent; it is kept and sent again at the next start.");

			return "Thank you. Your bug report was submitted.";
		}
	}
}
