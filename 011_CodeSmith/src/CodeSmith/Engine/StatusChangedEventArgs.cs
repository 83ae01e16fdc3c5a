/*
 * Carries a status string that is fixed at construction. The parameterless constructor leaves
 * Status null.
 */
using System;

namespace CodeSmith.Engine
{
    public class StatusChangedEventArgs : EventArgs
    {
        public StatusChangedEventArgs()
        {}

        public StatusChangedEventArgs(string status)
        {
            Status = status;
        }

        public string Status { get; private set; }
    }
}
