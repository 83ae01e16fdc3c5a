/*
 * Parses template text with the LL grammar, then runs a visitor over the resulting template AST.
 * The visitor fills in extra information from the text buffer and the source key. Tokens come from
 * a TemplateTokenReader that drops some lexer tokens before the grammar sees them.
 */
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;

using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser
{
	public class TemplateParser : LLParserBase
	{
		public TemplateParser() : base(new TemplateGrammar()) { }

		public override IParseData Parse(IParseRequest request)
		{
			IParseData parseData = base.Parse(request);
			// Non-LL results, and ASTs whose root is not a TemplateNode, are returned unchanged
			// and skip the extra pass.
			if (!(parseData is LLParseData data))
				return parseData;

			var template = data.Ast as TemplateNode;
			if (template == null)
				return parseData;

			PopulateExtraInfoVisitor.Accept(request.TextBufferReader, template, request.SourceKey);

			return parseData;
		}

		public override ITokenReader CreateTokenReader(ActiproSoftware.Text.ITextBufferReader reader)
		{
			return new TemplateTokenReader(reader, new TemplateLexer());
		}
	}
}
