// Stand-in for the editor framework's LL parser base (namespace
// ActiproSoftware.Text.Parsing.LLParser.Implementation): runs a grammar over the tokens of a token
// reader and returns the tree the root production built with the errors met on the way.
using System;
using System.Collections.Generic;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing.Implementation;

namespace ActiproSoftware.Text.Parsing.LLParser.Implementation
{
	public abstract class LLParserBase : IParser
	{
		protected LLParserBase(Grammar grammar)
		{
			Grammar = grammar;
		}

		public Grammar Grammar { get; }

		public abstract ITokenReader CreateTokenReader(ITextBufferReader reader);

		public virtual IParseData Parse(IParseRequest request)
		{
			var state = new ParserState(Grammar, CreateTokenReader(request.TextBufferReader));
			try
			{
				EbnfTerm.MatchRequired(Grammar.Root, state);
				if (state.Token != null)
					throw state.Fail("Unexpected '" + (state.Token as DynamicToken)?.Text + "'.");
			}
			catch (ParseFailure)
			{
				// Reported already; the tree is what the root production built, if it finished.
			}
			return new LLParseData(state.RootNode, state.Errors);
		}
	}

	public class LLParseData : IParseData
	{
		public LLParseData(IAstNode ast, IEnumerable<IParseError> errors)
		{
			Ast = ast;
			Errors = errors;
		}

		public IAstNode Ast { get; }
		public IEnumerable<IParseError> Errors { get; }
	}

	internal sealed class ParseFailure : Exception { }

	internal sealed class ParserState : IParserState, IAstNodeBuilder
	{
		private readonly Grammar _grammar;
		private readonly List<IParseError> _errors = new List<IParseError>();

		public ParserState(Grammar grammar, ITokenReader tokenReader)
		{
			_grammar = grammar;
			TokenReader = tokenReader;
		}

		public ITokenReader TokenReader { get; }
		public IAstNodeBuilder AstNodeBuilder => this;
		public IAstNode RootNode { get; set; }
		public IEnumerable<IParseError> Errors => _errors;

		public Stack<Dictionary<string, object>> Labels { get; } = new Stack<Dictionary<string, object>>();
		public int Consumed { get; private set; }
		public IToken LastToken { get; private set; }

		/// <summary>The end of the last token seen, where the text ends for errors at its end.</summary>
		public int EndOffset { get; private set; }

		public IToken Token
		{
			get
			{
				IToken token = TokenReader.LookAheadToken;
				if (token != null)
					EndOffset = Math.Max(EndOffset, token.EndOffset);
				return token;
			}
		}

		public bool IsRoot(Production production) => _grammar.Root.Production == production;

		public IToken Consume()
		{
			Consumed++;
			return LastToken = TokenReader.Read();
		}

		public void ReportError(IParseError error) => _errors.Add(error);

		/// <summary>Reports an error at the look-ahead token and returns the exception to throw.</summary>
		public Exception Fail(string description)
		{
			IToken token = Token;
			int start = token?.StartOffset ?? EndOffset;
			int end = token?.EndOffset ?? EndOffset;
			ReportError(new ParseError(ParseErrorLevel.Error, description,
				new TextPositionRange(TokenReader.OffsetToPosition(start), TokenReader.OffsetToPosition(end))));
			return new ParseFailure();
		}
	}
}
