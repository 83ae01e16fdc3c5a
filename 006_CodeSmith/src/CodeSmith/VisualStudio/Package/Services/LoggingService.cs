/*
 * Sends package messages to the trace and to a dedicated output window pane. Every WriteError
 * overload ends in one method, which writes the message and the exception text. Unless reporting
 * is off or the exception is a license one, that method then sends a crash report tagged
 * "Package". The pane is looked up or created once through a fixed GUID and then cached; until a
 * service provider exists, messages reach only the trace.
 */
namespace CodeSmith.VisualStudio.Package.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using CodeSmith.Engine;
    using CodeSmith.Engine.Utility;

    using Microsoft.VisualStudio.Shell.Interop;

    /// <summary>
    /// Writes the package's messages and errors to its own pane of Visual Studio's output window
    /// (and to the trace). An error that is not the licence's is also sent as a crash report,
    /// unless the caller says not to.
    /// </summary>
    public class LoggingService
    {
        /// <summary>
        /// Fixed, so every lookup finds the same pane; the interop calls take it by ref, which a
        /// readonly field would not allow.
        /// </summary>
        private static Guid _paneGuid = new Guid("70564c2e-4509-46c0-a993-f389ca82e8a8");
        private IVsOutputWindowPane _pane;

        private IVsOutputWindowPane Pane
        {
            get
            {
                // Until the package is sited there is no output window: the message goes to the
                // trace only.
                if (_pane != null || ServiceFactory.ServiceProvider == null)
                    return _pane;

                var outputWindow = ServiceFactory.ServiceProvider.GetService(typeof(SVsOutputWindow)) as IVsOutputWindow;
                // A null result is not cached, so a later call tries again.
                if (outputWindow == null)
                    return null;

                // A non-zero HRESULT or a null pane means the pane does not exist yet; it is
                // created visible and cleared with the solution, then fetched again.
                if (outputWindow.GetPane(ref _paneGuid, out _pane) != 0 || _pane == null)
                {
                    outputWindow.CreatePane(ref _paneGuid, "CodeSmith Generator", 1, 1);
                    outputWindow.GetPane(ref _paneGuid, out _pane);
                }

                return _pane;
            }
        }

        public void Clear()
        {
            if (Pane != null)
                Pane.Clear();
        }

        public void WriteOutputLine(string message)
        {
            Trace.WriteLine(message);
            if (Pane != null)
                Pane.OutputString(message + Environment.NewLine);
        }

        public void ShowCodeSmithOutputWindow()
        {
            if (Pane != null)
                Pane.Activate();
        }

        /// <summary>
        /// Formats and writes only; no report is sent.
        /// </summary>
        public void WriteError(string format, params object[] args)
        {
            WriteOutputLine(string.Format(format, args));
        }

        /// <summary>
        /// Reporting is on by default in every overload except those that take sendReport.
        /// </summary>
        public void WriteError(Exception ex)
        {
            WriteError(ex, null, true);
        }

        public void WriteError(Exception ex, bool sendReport)
        {
            WriteError(ex, null, sendReport);
        }

        public void WriteError(Exception ex, string message)
        {
            WriteError(ex, message, true);
        }

        public void WriteError(Exception ex, List<string> tags)
        {
            WriteError(ex, null, true, tags);
        }

        public void WriteError(Exception ex, string message, bool sendReport)
        {
            WriteError(ex, message, sendReport, new List<string>());
        }

        private void WriteError(Exception ex, string message, bool sendReport, List<string> tags)
        {
            if (!string.IsNullOrEmpty(message))
                WriteOutputLine(message);
            WriteOutputLine(ex.Message);

            if (!sendReport || ExceptionHelper.IsLicenseException(ex))
                return;

            try
            {
                // The caller's tag list is changed in place by adding "Package".
                tags.Add("Package");
                Insight.SendCrashReport(ex, message, tags);
            }
            catch (Exception reportError)
            {
                // A failed report is only traced, so sending the report never makes logging an
                // error throw.
                Trace.WriteLine(reportError.Message);
            }
        }
    }
}
