// Stand-in for the editor framework's TextRange (namespace ActiproSoftware.Text): a span of offsets.
// The callers build ranges whose end offset is the last character inside them, so both ends count.
using System;

namespace ActiproSoftware.Text
{
	[Serializable]
	public struct TextRange
	{
		public static readonly TextRange Deleted = new TextRange(-1, -1);

		public TextRange(int startOffset, int endOffset)
		{
			StartOffset = startOffset;
			EndOffset = endOffset;
		}

		public int StartOffset { get; }
		public int EndOffset { get; }

		public bool Contains(int offset)
		{
			return offset >= StartOffset && offset <= EndOffset;
		}

		public bool IntersectsWith(TextRange range)
		{
			return StartOffset <= range.EndOffset && range.StartOffset <= EndOffset;
		}
	}
}
