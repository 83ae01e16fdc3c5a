using System;
using System.Collections.Generic;
using CodeSmith.Insight.Client;
using CodeSmith.Insight.Model;

namespace CodeSmith.Engine
{
	/// <summary>
	/// The programs' way to the bug-report client (CodeSmith.Insight.Client): reporting the
	/// unhandled exceptions of a program, and sending the report of a handled one.
	/// </summary>
	public static class Insight
	{
		/// <param name="name">The program's name, a tag of each of its reports.</param>
		/// <param name="showDialog">Whether the crash report form asks first (a window program);
		/// without it a report is sent at once (a console program).</param>
		public static void MonitorUnhandledExceptions(string name, bool showDialog)
		{
			InsightManager manager = InsightManager.Current;
			manager.Tags.Add(name);

			if (showDialog)
				manager.Register();
			else
				manager.Startup();
		}

		/// <summary>
		/// Sends the report of a handled exception, with the message as its description.
		/// </summary>
		public static void SendCrashReport(Exception exception, string message, List<string> tags)
		{
			Case report = InsightManager.Current.CreateCase(exception, true);
			report.Description = message;
			foreach (string tag in tags)
				report.Tags.Add(tag);

			InsightManager.Current.SubmitCase(report);
		}
	}

	/// <summary>
	/// The same as Insight.MonitorUnhandledExceptions, under the name the Explorer calls.
	/// </summary>
	public static class Exceptionless
	{
		public static void MonitorUnhandledExceptions(string name, bool showDialog)
		{
			Insight.MonitorUnhandledExceptions(name, showDialog);
		}
	}
}
