/*
 * Writes text and a progress bar to the Visual Studio status bar, fetching the bar from the
 * package's service provider on each call. Both methods do nothing when the status bar service is
 * unavailable. The cookie field ties successive progress calls to one bar.
 */
namespace CodeSmith.VisualStudio.Package.Services
{
    using Microsoft.VisualStudio.Shell.Interop;

    public class StatusService
    {
        private uint _statusBarCookie;

        public void UpdateText(string text)
        {
            var statusBar = ServiceFactory.ServiceProvider.GetService(typeof(SVsStatusbar)) as IVsStatusbar;
            if (statusBar == null)
                return;

            statusBar.SetText(text);
        }

        public void UpdateProgress(bool showProgress, string text, uint complete, uint total)
        {
            var statusBar = ServiceFactory.ServiceProvider.GetService(typeof(SVsStatusbar)) as IVsStatusbar;
            if (statusBar == null)
                return;

            statusBar.Progress(ref _statusBarCookie, showProgress ? 1 : 0, text, complete, total);
            // Resetting the cookie once the bar is hidden makes the next progress call start a new
            // bar.
            if (!showProgress)
                _statusBarCookie = 0;
        }
    }
}
