/*
 * Serializable event payloads for snippet expansion; the completion variant adds a success flag
 * and output text to the line, source and extension data of the base.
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
