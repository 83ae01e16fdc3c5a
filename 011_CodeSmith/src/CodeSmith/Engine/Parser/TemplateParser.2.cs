/*
 * Runs the template grammar's LL parser, then hands the resulting TemplateNode tree and the
 * request's text reader to PopulateExtraInfoVisitor. It returns the same parse data object, so
 * anything that visitor adds must live in the tree itself. Tokens come from a TemplateTokenReader
 * over a TemplateLexer.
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
		public TemplateParser()
			: base(new TemplateGrammar()) { }

		public override IParseData Parse(IParseRequest request)
		{
			var parseData = base.Parse(request);
			
			// lets extract the template and method block values from the file
			var llParserData = parseData as LLParseData;
			// Parse data of another type, or a root that is not a TemplateNode, is returned
			// untouched without the extra pass.
			if (llParserData == null)
				return parseData;

			var astRoot = llParserData.Ast as TemplateNode;
			if (astRoot == null)
				return parseData;

			PopulateExtraInfoVisitor.Accept(request.TextBufferReader, astRoot);

			return parseData;
		}

		public override ITokenReader CreateTokenReader(ActiproSoftware.Text.ITextBufferReader reader)
		{
			return new TemplateTokenReader(reader, new TemplateLexer());
		}
	}
}
