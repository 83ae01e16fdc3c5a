// Stand-in for the editor framework's lexer contracts (namespace ActiproSoftware.Text.Lexing): a
// token is an id over a span of the text; a mergable lexer turns a whole text into tokens.
using System.Collections.Generic;

namespace ActiproSoftware.Text.Lexing
{
	public interface IToken
	{
		int Id { get; }
		int StartOffset { get; }
		int EndOffset { get; }
	}

	public interface IMergableLexer
	{
		IList<IToken> GetTokens(string text);
	}
}
