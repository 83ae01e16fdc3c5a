/*
 * Reports generator progress as Complete out of Total.
 */
using System;

namespace CodeSmith.Engine
{
	[Serializable]
	public class GeneratorProgressEventArgs : System.EventArgs
	{
		/// <summary>
		/// Uses a total of 100 so Complete reads as a percentage; 40 means 40 of 100.
		/// </summary>
		public GeneratorProgressEventArgs(int progressPercentage)
			: this(progressPercentage, 100) {}

		public GeneratorProgressEventArgs(int progressPercentage, int total)
		{
			Complete = progressPercentage;
			Total = total;
		}

		public int Complete { get; set; }
		public int Total { get; set; }
	}
}
