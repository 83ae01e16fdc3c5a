/*
 * Ends the current process when another process, identified by its ID, exits. It does this by
 * blocking a background thread until that process terminates.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace CodeSmith.Engine.Remoting
{
    public class ProcessWatch
    {
        private Thread _watchThread;

        public ProcessWatch(int processId)
        {
            ProcessId = processId;
        }
        
        public int ProcessId { get; private set; }

        public bool WasShutdown { get; set; }

        /// <summary>
        /// Shuts down container application when the host application exits.
        /// </summary>
        public void ExitWithParent()
        {
            _watchThread = new Thread(WatchProcess);
            // The thread is a background thread, so waiting never keeps this process alive by
            // itself.
            _watchThread.IsBackground = true;
            _watchThread.Start();
        }

        private void WatchProcess()
        {
            try
            {
                Process parentProcess = Process.GetProcessById(ProcessId);
                // GetProcessById throws ArgumentException when no process with that ID is running,
                // so a parent that is already gone leads straight to the exit.
                parentProcess.WaitForExit();
            }
            catch (ArgumentException)
            {
            }


            // if the panel host application shutsdown
            // our application should also shutdown
            if (WasShutdown) return;

            // Setting WasShutdown beforehand stops this exit; otherwise the process ends with exit
            // code 2.
            Environment.Exit(2);
        }

        public void Cancel()
        {
            // Call this only after ExitWithParent, which creates the thread.
            _watchThread.Abort();
        }
    }
}
