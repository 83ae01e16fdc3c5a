/*
 * Parser-side callbacks for the template grammar. Two error-recovery handlers skip tokens until a
 * safe resume point, then let parsing continue. A completion check reports content, code,
 * expressions and method blocks that appear before the last directive, with each error spanning
 * the text range of the offending node.
 */
using System;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.Implementation;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser
{
	public class TemplateGrammar : Grammar
	{
		#region Parsing Methods

		/// <summary>
		/// Inside a directive, skips to the next attribute Name or to the directive's closing
		/// delimiter.
		/// </summary>
		private IParserErrorResult AdvanceToNextAttribute(IParserState state)
		{
			state.TokenReader.AdvanceTo((Int32)(TemplateToken.Name), (Int32)(TemplateToken.DirectiveCloseDelimiter));
			return ParserErrorResults.Continue;
		}
		/// <summary>
		/// Outside directives, resumes at the next content text or at the next comment, code or
		/// expression opening delimiter.
		/// </summary>
		private IParserErrorResult AdvanceToDefaultState(IParserState state)
		{
			state.TokenReader.AdvanceTo((Int32)(TemplateToken.ContentText), (Int32)(TemplateToken.CommentOpenDelimiter), (Int32)(TemplateToken.CodeOpenDelimiter), (Int32)(TemplateToken.ExpressionOpenDelimiter));
			return ParserErrorResults.Continue;
		}

		private void ParseComplete(IParserState state)
		{
			// The root must be a TemplateNode; any other type makes node null, and the next line
			// throws.
			var node = state.AstNodeBuilder.RootNode as TemplateNode;
			// With no directive FindLastIndex returns -1, so the loop does not run and nothing is
			// reported.
			var lastFound = node.Children.FindLastIndex(n => n is DirectiveNode);
			// Example: children [Content, Directive, Code, Directive] give lastFound = 3, so the
			// scan reports the Content at 0 and the Code at 2. Whitespace, line terminators,
			// comments and includes are never reported.
			for (var i = lastFound; i >= 0; i--)
			{
				if (node.Children[i] is ContentNode)
					state.ReportError(GetError(node.Children[i], state.TokenReader, "Template content can't appear before template directives."));

				if (node.Children[i] is CodeBlockNode)
					state.ReportError(GetError(node.Children[i], state.TokenReader, "Template code can't appear before template directives."));

				if (node.Children[i] is ExpressionNode)
					state.ReportError(GetError(node.Children[i], state.TokenReader, "Template expressions can't appear before template directives."));

				if (node.Children[i] is MethodBlockNode)
					state.ReportError(GetError(node.Children[i], state.TokenReader, "Template code can't appear before template directives."));
			}
		}

		private ParseError GetError(ITemplateAstNode node, ITokenReader reader, string description)
		{
			// The node must have both StartOffset and EndOffset set, or .Value throws; the reader
			// converts both offsets into line and character positions.
			return new ParseError(ParseErrorLevel.Error, description, new TextPositionRange(reader.OffsetToPosition(node.StartOffset.Value), reader.OffsetToPosition(node.EndOffset.Value)));
		}
		#endregion
	}
}
