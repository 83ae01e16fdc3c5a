// Stand-in for the editor framework's code document and its snapshots (namespace
// ActiproSoftware.Text.Implementation): holds a text, hands out readers over its current snapshot,
// and is the target a parse request names.
using System;
using ActiproSoftware.Text.Parsing;

namespace ActiproSoftware.Text.Implementation
{
	public class CodeDocument : IParseTarget
	{
		public CodeDocument()
		{
			UniqueId = Guid.NewGuid();
			SetText(string.Empty);
		}

		public TextSnapshot CurrentSnapshot { get; private set; }

		public Guid UniqueId { get; }

		public void SetText(string text)
		{
			CurrentSnapshot = new TextSnapshot(text ?? string.Empty);
		}

		/// <summary>The document keeps no parse results; callers take them from Parse.</summary>
		public void NotifyParseComplete(IParseRequest request, IParseData result) { }
	}

	public class TextSnapshot : ITextSnapshot
	{
		internal TextSnapshot(string text)
		{
			Text = text;
		}

		public string Text { get; }

		public TextSnapshotReader GetReader(int offset)
		{
			return new TextSnapshotReader(new StringTextBufferReader(Text) { Offset = offset });
		}
	}

	public class TextSnapshotReader
	{
		internal TextSnapshotReader(ITextBufferReader bufferReader)
		{
			BufferReader = bufferReader;
		}

		public ITextBufferReader BufferReader { get; }
	}
}
