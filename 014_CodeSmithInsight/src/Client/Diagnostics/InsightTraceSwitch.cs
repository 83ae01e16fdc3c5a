using System.Diagnostics;

namespace CodeSmith.Insight.Client.Diagnostics
{
	/// <summary>
	/// The "InsightTraceSwitch" of the application's config (system.diagnostics/switches), off by
	/// default.
	/// </summary>
	public static class InsightTraceSwitch
	{
		private static readonly TraceSwitch _switch = new TraceSwitch("InsightTraceSwitch", "CodeSmith Insight client");

		public static void TraceError(string message)
		{
			Trace.WriteLineIf(_switch.TraceError, message, "Insight");
		}
	}
}
