/*
 * Completion event data that hands the error, the cancel flag and the user state straight to
 * AsyncCompletedEventArgs.
 */
using System;
using System.ComponentModel;

namespace CodeSmith.Insight.Client
{
	[Serializable]
	public class TransferCompletedEventArgs : AsyncCompletedEventArgs
	{
		public TransferCompletedEventArgs(Exception e, bool canceled, object state)
			: base(e, canceled, state)
		{
		}
	}
}
