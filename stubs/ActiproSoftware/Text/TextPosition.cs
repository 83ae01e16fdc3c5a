// Stand-in for the editor framework's TextPosition and TextPositionRange (namespace
// ActiproSoftware.Text): zero-based line and character, shown one-based.
using System;

namespace ActiproSoftware.Text
{
	/// <summary>
	/// Positions are equal when line and character match, and ranges when both ends match; Empty
	/// uses -1 for each field, so its display values are 0.
	/// </summary>
	[Serializable]
	public struct TextPosition : IEquatable<TextPosition>
	{
		public static readonly TextPosition Empty = new TextPosition(-1, -1);

		public TextPosition(int line, int character)
		{
			Line = line;
			Character = character;
		}

		public int Line { get; }
		public int Character { get; }
		public int DisplayLine => Line + 1;
		public int DisplayCharacter => Character + 1;

		public bool Equals(TextPosition other) => Line == other.Line && Character == other.Character;
		public override bool Equals(object obj) => obj is TextPosition other && Equals(other);
		public override int GetHashCode() => (Line << 16) ^ Character;
		public static bool operator ==(TextPosition a, TextPosition b) => a.Equals(b);
		public static bool operator !=(TextPosition a, TextPosition b) => !a.Equals(b);
	}

	[Serializable]
	public struct TextPositionRange : IEquatable<TextPositionRange>
	{
		public static readonly TextPositionRange Empty = new TextPositionRange(TextPosition.Empty, TextPosition.Empty);

		public TextPositionRange(TextPosition startPosition, TextPosition endPosition)
		{
			StartPosition = startPosition;
			EndPosition = endPosition;
		}

		public TextPositionRange(int startLine, int startCharacter, int endLine, int endCharacter)
			: this(new TextPosition(startLine, startCharacter), new TextPosition(endLine, endCharacter)) { }

		public TextPosition StartPosition { get; }
		public TextPosition EndPosition { get; }

		public bool Equals(TextPositionRange other) => StartPosition == other.StartPosition && EndPosition == other.EndPosition;
		public override bool Equals(object obj) => obj is TextPositionRange other && Equals(other);
		public override int GetHashCode() => StartPosition.GetHashCode() * 31 ^ EndPosition.GetHashCode();
		public static bool operator ==(TextPositionRange a, TextPositionRange b) => a.Equals(b);
		public static bool operator !=(TextPositionRange a, TextPositionRange b) => !a.Equals(b);
	}
}
