/*
 * Reports generation progress as Complete out of Total.
 */
using System;

namespace CodeSmith.Engine
{
    [Serializable]
    public class GeneratorProgressEventArgs : EventArgs
    {
        /// <summary>
        /// With no total given, Total is 100, so Complete reads directly as a percentage.
        /// </summary>
        public GeneratorProgressEventArgs(int progressPercentage)
            : this(progressPercentage, 100) { }

        public GeneratorProgressEventArgs(int progressPercentage, int total)
        {
            Complete=progressPercentage;
            Total = total;
        }

        public int Complete { get; set; }

        public int Total { get; set; }
    }
}
