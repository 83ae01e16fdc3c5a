// Stand-in for the editor framework's text buffer reader over a string (namespace
// ActiproSoftware.Text.Implementation).
using System;
using System.Collections.Generic;

namespace ActiproSoftware.Text.Implementation
{
	/// <summary>
	/// Walks a string by a clamped offset: past either end, reads give '\0' without moving, and
	/// Push and Pop stack offsets.
	/// </summary>
	public class StringTextBufferReader : ITextBufferReader
	{
		private readonly string _text;
		private readonly Stack<int> _saved = new Stack<int>();
		private int _offset;

		public StringTextBufferReader(string text)
		{
			_text = text ?? string.Empty;
		}

		public int Offset
		{
			get => _offset;
			set => _offset = Math.Max(0, Math.Min(value, _text.Length));
		}

		public bool IsAtStart => _offset == 0;
		public bool IsAtEnd => _offset >= _text.Length;

		public char Read() => IsAtEnd ? '\0' : _text[_offset++];
		public char ReadReverse() => IsAtStart ? '\0' : _text[--_offset];

		public void ReadThrough(char c)
		{
			while (!IsAtEnd && Read() != c) { }
		}

		public void ReadReverseThrough(char c)
		{
			while (!IsAtStart && ReadReverse() != c) { }
		}

		public void Push() => _saved.Push(_offset);
		public void Pop() => _offset = _saved.Pop();
		public string GetSubstring(int offset, int length) => _text.Substring(offset, length);
	}
}
