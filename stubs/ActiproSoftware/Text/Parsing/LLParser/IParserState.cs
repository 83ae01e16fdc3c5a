// Stand-in for the editor framework's LL parser contracts (namespace
// ActiproSoftware.Text.Parsing.LLParser): the token stream a grammar reads, the state handed to its
// error and completion callbacks, and what an error callback tells the parser to do.
using ActiproSoftware.Text.Lexing;

namespace ActiproSoftware.Text.Parsing.LLParser
{
	public interface ITokenReader
	{
		/// <summary>The next token to be read; null at the end.</summary>
		IToken LookAheadToken { get; }

		/// <summary>Reads the look-ahead token and returns it.</summary>
		IToken Read();

		/// <summary>Skips tokens until the look-ahead token has one of the ids, or to the end.</summary>
		void AdvanceTo(params int[] tokenIds);

		TextPosition OffsetToPosition(int offset);
	}

	public interface IAstNodeBuilder
	{
		/// <summary>The node built by the grammar's root production, once built.</summary>
		IAstNode RootNode { get; }
	}

	public interface IParserState
	{
		ITokenReader TokenReader { get; }
		IAstNodeBuilder AstNodeBuilder { get; }
		void ReportError(IParseError error);
	}

	public interface IParserErrorResult
	{
	}

	public static class ParserErrorResults
	{
		/// <summary>The error is handled: the failed term counts as matched, without a value.</summary>
		public static readonly IParserErrorResult Continue = new Result();

		private sealed class Result : IParserErrorResult { }
	}
}
