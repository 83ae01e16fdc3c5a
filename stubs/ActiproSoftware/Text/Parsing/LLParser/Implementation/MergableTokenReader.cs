// Stand-in for the editor framework's MergableTokenReader (namespace
// ActiproSoftware.Text.Parsing.LLParser.Implementation): lexes the reader's whole text with the root
// lexer and hands the tokens to the parser one by one. Lines are separated by '\n'.
using System;
using System.Collections.Generic;
using System.Text;
using ActiproSoftware.Text.Lexing;

namespace ActiproSoftware.Text.Parsing.LLParser.Implementation
{
	public class MergableTokenReader : ITokenReader
	{
		private readonly IList<IToken> _tokens;
		private readonly List<int> _lineStarts = new List<int> { 0 };
		private int _next;
		private bool _started;
		private IToken _lookAhead;

		public MergableTokenReader(ITextBufferReader reader, IMergableLexer rootLexer)
		{
			var text = new StringBuilder();
			reader.Push();
			reader.Offset = 0;
			while (!reader.IsAtEnd)
			{
				char c = reader.Read();
				text.Append(c);
				if (c == '\n')
					_lineStarts.Add(text.Length);
			}
			reader.Pop();
			_tokens = rootLexer.GetTokens(text.ToString());
		}

		/// <summary>True once the lexer's last token has been taken by GetNextToken.</summary>
		public bool IsAtEnd => _next >= _tokens.Count;

		public IToken LookAheadToken
		{
			get
			{
				if (!_started)
				{
					_started = true;
					_lookAhead = GetNextToken();
				}
				return _lookAhead;
			}
		}

		/// <summary>The lexer's next token, or null after the last one.</summary>
		protected virtual IToken GetNextToken()
		{
			return IsAtEnd ? null : _tokens[_next++];
		}

		public IToken Read()
		{
			IToken token = LookAheadToken;
			if (token != null)
				_lookAhead = GetNextToken();
			return token;
		}

		public void AdvanceTo(params int[] tokenIds)
		{
			while (LookAheadToken != null && Array.IndexOf(tokenIds, LookAheadToken.Id) < 0)
				Read();
		}

		public TextPosition OffsetToPosition(int offset)
		{
			int line = _lineStarts.BinarySearch(offset);
			if (line < 0)
				line = ~line - 1;
			return new TextPosition(line, offset - _lineStarts[line]);
		}
	}
}
