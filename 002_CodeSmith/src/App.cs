/*
 * A WPF application whose startup calls Exceptionless.MonitorUnhandledExceptions with "Explorer"
 * before the base startup runs.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using CodeSmith.Engine;
using CodeSmith.Gui;

namespace CodeSmith
{
	public class App : Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			Exceptionless.MonitorUnhandledExceptions("Explorer", true);

			base.OnStartup(e);
		}
	}
}
