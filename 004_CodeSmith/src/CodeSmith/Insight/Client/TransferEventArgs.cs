/*
 * Event data carrying two sizes for a transfer as longs, fixed at construction because both
 * setters are private.
 */
using System;

namespace CodeSmith.Insight.Client
{
	[Serializable]
	public class TransferEventArgs : EventArgs
	{
		public TransferEventArgs(long transferSize, long totalSize)
		{
			TransferSize = transferSize;
			TotalSize = totalSize;
		}

		public long TransferSize { get; private set; }
		public long TotalSize { get; private set; }
	}
}
