/*
 * Wraps the mergable token reader so the parser never receives certain delimiter and whitespace
 * tokens.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;

namespace CodeSmith.Engine.Parser
{
	public class TemplateTokenReader : MergableTokenReader
	{
		public TemplateTokenReader(ITextBufferReader reader, IMergableLexer rootLexer) : base(reader, rootLexer) { }

		protected override IToken GetNextToken()
		{
			IToken token = base.GetNextToken();
			// Reading continues past each skipped kind. Once IsAtEnd is true, the last token read
			// is returned as is, even if it is a skipped kind.
			while (!IsAtEnd)
			{
				switch (token.Id)
				{
					case TemplateTokenId.TemplateDirectiveAt:
					case TemplateTokenId.TemplateExpressionEquals:
					case TemplateTokenId.TemplateCommentDashes:
					case TemplateTokenId.TemplateIncludeDashes:
					case TemplateTokenId.TemplateWhitespace:
						{
							token = base.GetNextToken();
							continue;
						}
				}

				return token;
			}

			return token;
		}
	}
}
