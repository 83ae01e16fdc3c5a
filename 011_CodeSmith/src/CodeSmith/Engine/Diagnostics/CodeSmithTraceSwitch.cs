using System.Diagnostics;

namespace CodeSmith.Engine.Diagnostics
{
	/// <summary>
	/// The "CodeSmithSwitch" trace switch of the application's config (system.diagnostics/switches),
	/// the one DefaultLogger reads; off unless the config sets its level.
	/// </summary>
	public class CodeSmithTraceSwitch : TraceSwitch
	{
		public static readonly CodeSmithTraceSwitch Current = new CodeSmithTraceSwitch();

		private CodeSmithTraceSwitch() : base("CodeSmithSwitch", "A trace switch to enable tracing in CodeSmith.") { }
	}
}
