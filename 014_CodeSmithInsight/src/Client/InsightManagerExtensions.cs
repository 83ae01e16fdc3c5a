/*
 * Routes unhandled Windows Forms and AppDomain exceptions into a crash-reporting flow. Register
 * prepares the InsightManager and subscribes two static handlers, which forward to one shared
 * WindowsErrorHandler; ErrorDialog uses the same handler for exceptions the caller has caught.
 * HandleError filters the exception, builds a Case through InsightManager.Current, lets
 * subscribers cancel, then shows a modal report form.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using CodeSmith.Insight.Client.Diagnostics;
using CodeSmith.Insight.Client.Dialogs;
using CodeSmith.Insight.Model;
using CodeSmith.Insight.Signature;

namespace CodeSmith.Insight.Client
{
    public static class InsightManagerExtensions
    {
        /// <summary>
        /// Shared by all registrations and by ErrorDialog, so every path uses this one handler
        /// instance.
        /// </summary>
        private static readonly WindowsErrorHandler _errorHandler = new WindowsErrorHandler();
        /// <summary>
        /// Set by the first Register so the start count rises once per process, even if Register
        /// runs again.
        /// </summary>
        private static bool _registerCalled;

        private static void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            // If ExceptionObject is not an Exception, the cast gives null, which HandleError logs
            // and rejects.
            _errorHandler.HandleError(e.ExceptionObject as Exception);
        }

        private static void OnApplicationThreadException(object sender, ThreadExceptionEventArgs e)
        {
            _errorHandler.HandleError(e.Exception);
        }

        public static void Register(InsightManager insightManager)
        {
            insightManager.UpdateConfiguration();
            insightManager.ProcessQueue();

            // A limit of 0 or below adds no trace listener.
            if (insightManager.Configuration.RecentHistoryLogLimit > 0)
                System.Diagnostics.Trace.Listeners.Add(new InsightTraceListener());

            Application.ThreadException += OnApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;

            if (_registerCalled) 
                return;
            
            insightManager.LocalStorage.StartCount++;
            insightManager.LocalStorage.Save();
            _registerCalled = true;
        }

        public static void Register(this InsightManager insightManager, AppDomain appDomain)
        {
            appDomain.UnhandledException += OnAppDomainUnhandledException;
        }

        /// <summary>
        /// Removes only the two handlers; the trace listener and the saved start count stay as they
        /// are.
        /// </summary>
        public static void Unregister(InsightManager insightManager)
        {
            Application.ThreadException -= OnApplicationThreadException;
            AppDomain.CurrentDomain.UnhandledException -= OnAppDomainUnhandledException;
        }

        public static void Unregister(this InsightManager insightManager, AppDomain appDomain)
        {
            appDomain.UnhandledException -= OnAppDomainUnhandledException;
        }

        public static bool ErrorDialog(this InsightManager insightManager, Exception error)
        {
            return _errorHandler.HandleError(error);
        }
    }

    public class WindowsErrorHandler : ErrorHandlerBase
    {
        public override bool ShowDialog(Case report)
        {
            var form = new CrashReportForm(report);
            // Blocks until the form closes; its result is ignored and true is returned.
            form.ShowDialog();

            return true;
        }
    }

    public abstract class ErrorHandlerBase
    {
        public abstract bool ShowDialog(Case report);

        public virtual bool HandleError(Exception ex)
        {
            if (ex == null)
            {
                Logger.Warn(this, "HandleError: Exception is null");
                return false;
            }

            Logger.Info(this, "HandleError: {0}", ex.Message);

            // The filter defaults to on but only takes effect when user namespaces are configured;
            // with zero namespaces every non-null exception becomes a case.
            bool filtered = InsightManager.Current.Configuration.GetBoolean("EnableNamespaceFilter", true);
            bool namespaceFilter = InsightManager.Current.Configuration.UserNamespaces.Count > 0 && filtered;

            ExceptionSignature signature = ex.GetSignature();

            if (!signature.IsUser && namespaceFilter)
            {
                Logger.Info(this, "HandleError: Skipping non-user exception. {0}", ex.Message);
                return false;
            }

            Case report = InsightManager.Current.CreateCase(ex, true);

            var args = new UnhandledExceptionReportingEventArgs(ex, report);
            // Subscribers see the built Case and can set Cancel, which skips the dialog and
            // returns false.
            InsightManager.Current.OnUnhandledExceptionReporting(args);
            if (args.Cancel)
                return false;

            return ShowDialog(report);
        }
    }
}
