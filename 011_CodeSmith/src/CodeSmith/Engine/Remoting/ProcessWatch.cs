/*
 * Ends the current process when a watched process exits. ExitWithParent starts a background thread
 * that waits on the process id. Unless WasShutdown has been set by then, the thread exits the
 * process with code 2. Cancel aborts that thread.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace CodeSmith.Engine.Remoting
{
    public class ProcessWatch
    {
        private Thread _thread;

        public ProcessWatch(int processId)
        {
            ProcessId = processId;
        }

        public int ProcessId { get; private set; }
        public bool WasShutdown { get; set; }

        public void ExitWithParent()
        {
            // A background thread, so the watcher alone never keeps the process alive.
            _thread = new Thread(WatchProcess)
            {
                IsBackground = true
            };

            _thread.Start();
        }

        private void WatchProcess()
        {
            try
            {
                // GetProcessById throws ArgumentException when no process has that id, for example
                // because it already exited; that case counts as ended and falls through to the
                // exit check.
                var process = Process.GetProcessById(ProcessId);
                process.WaitForExit();
                // Under Mono the untimed wait returns at once for a process that is not its child.
                while (!process.HasExited) Thread.Sleep(500);
            }
            catch (ArgumentException)
            {
                //ignore
            }

            if (WasShutdown) return;

            Environment.Exit(2);
        }

        public void Cancel()
        {
            _thread.Abort();
        }
    }
}
