/*
 * Event data pairing an unhandled exception with its Case report, both fixed at construction.
 */
using System;

using CodeSmith.Insight.Common;
using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client
{
	[Serializable]
	public class UnhandledExceptionReportingEventArgs : EventArgs
	{
		public UnhandledExceptionReportingEventArgs(Exception exception, Case caseReport)
		{
			Exception = exception;
			Case = caseReport;
		}

		public Case Case { get; private set; }
		public Exception Exception { get; private set; }
		/// <summary>
		/// The only writable property: a handler can set it, and the code that raised the event can
		/// read it back afterwards.
		/// </summary>
		public bool Cancel { get; set; }
	}
}
