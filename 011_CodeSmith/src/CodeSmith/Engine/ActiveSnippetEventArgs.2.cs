/*
 * Serializable event data for an active snippet: its line number and length, source text, target
 * extension and usage flag, plus, on completion, success and output text.
 */
using System;

namespace CodeSmith.Engine
{
	[Serializable]
	public class ActiveSnippetEventArgs : EventArgs
	{
		public int LineNumber { get; set; }
		public int LineLength { get; set; }
		public string SourceText { get; set; }
		public string TargetExtension { get; set; }
		public bool ShowUsage { get; set; }
	}

	[Serializable]
	public class ActiveSnippetCompleteEventArgs : ActiveSnippetEventArgs
	{
		public bool Successful { get; set; }
		public string OutputText { get; set; }
	}
}
