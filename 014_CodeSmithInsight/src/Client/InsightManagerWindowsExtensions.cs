/*
 * Routes Windows Forms UI-thread exceptions into InsightManager's unhandled-exception path and
 * answers each reporting event with a modal crash-report dialog. Register starts the manager and
 * attaches both handlers, and Unregister shuts it down and detaches them.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CodeSmith.Insight.Client.Dialogs;

namespace CodeSmith.Insight.Client
{
	public static class InsightManagerWindowsExtensions
	{
		public static void Register(this InsightManager insightManager)
		{
			insightManager.Startup();
			// Detaching first stops repeated Register calls from attaching the handler twice,
			// which would show the dialog twice for one crash.
			insightManager.UnhandledExceptionReporting -= CurrentUnhandledExceptionReporting;
			insightManager.UnhandledExceptionReporting += CurrentUnhandledExceptionReporting;
			Application.ThreadException -= OnApplicationThreadException;
			Application.ThreadException += OnApplicationThreadException;
		}

		public static void Unregister(this InsightManager insightManager)
		{
			insightManager.Shutdown();
			insightManager.UnhandledExceptionReporting -= CurrentUnhandledExceptionReporting;
			Application.ThreadException -= OnApplicationThreadException;
		}

		private static void OnApplicationThreadException(object sender, ThreadExceptionEventArgs e)
		{
			// This goes to InsightManager.Current, not to the instance that was passed to
			// Register.
			InsightManager.Current.ProcessUnhandledException(e.Exception);
		}

		private static void CurrentUnhandledExceptionReporting(object sender, UnhandledExceptionReportingEventArgs e)
		{
			var form = new CrashReportForm(e.Case);

			DialogResult result = form.ShowDialog();

			e.Cancel = (result == DialogResult.Cancel);
		}
	}
}
