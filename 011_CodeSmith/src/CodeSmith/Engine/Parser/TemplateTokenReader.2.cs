/*
 * Wraps the mergable token reader so the parser does not receive the five token kinds listed in
 * GetNextToken; those are read and dropped until some other kind appears.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;

namespace CodeSmith.Engine.Parser
{
	public class TemplateTokenReader : MergableTokenReader
	{
		public TemplateTokenReader(ITextBufferReader reader, IMergableLexer rootLexer)
			: base(reader, rootLexer) { }

		protected override IToken GetNextToken()
		{
			var result = base.GetNextToken();

			while (!IsAtEnd)
			{
				switch (result.Id)
				{
					// These kinds are swallowed: a TemplateWhitespace token followed by a
					// TemplateAttributeName token yields only the latter. When input ends the loop
					// stops, so the last token can still be one of these kinds.
					case TemplateTokenId.TemplateDirectiveAt:
					case TemplateTokenId.TemplateExpressionEquals:
					case TemplateTokenId.TemplateCommentDashes:
					case TemplateTokenId.TemplateIncludeDashes:
					case TemplateTokenId.TemplateWhitespace:
						result = base.GetNextToken();
						break;
					default:
						return result;
				}
			}
			return result;
		}
	}
}
