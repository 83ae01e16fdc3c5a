/*
 * Defines an LL grammar for template text on the Actipro LLParser base class. The constructor
 * declares terminals keyed by numeric token ids, declares the nonterminals, and then gives each
 * nonterminal a production that builds a node type from CodeSmith.Engine.Parser.Ast. The root
 * production repeats a choice of template items and collects every resulting node, in source
 * order, into TemplateNode.Children. The two error handlers skip tokens so that a bad item or
 * attribute does not stop the whole parse. When parsing finishes, OnTemplateComplete walks the
 * collected children and reports content, code, expressions or script blocks that appear before
 * the last directive.
 */
namespace CodeSmith.Engine.Parser
{
	public class TemplateGrammar : ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar
	{
		public TemplateGrammar()
			: base("Template")
		{
			// Each terminal pairs a numeric token id with a key. OnAttributeError and
			// OnTemplateItemError refer to these terminals only by their bare ids (1, 2, 3, 4, 5
			// and 31), so renumbering a terminal here also means updating the id lists in those
			// handlers.
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal lineTerminator = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(1, "TemplateContentLineTerminator");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal contentWhitespace = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(2, "TemplateContentWhitespace");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal content = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(3, "TemplateContent");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal attributeNameText = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(28, "TemplateAttributeNameText");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal templateName = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(29, "TemplateName");
			// ErrorAlias sets the text used instead of the key when this terminal is named in a
			// parse error, so a missing token reads as "</script>" rather than
			// "TemplateScriptEndTag".
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal scriptEndTag = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(30, "TemplateScriptEndTag") { ErrorAlias = "</script>" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal attributeName = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(31, "TemplateAttributeName");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal attributeValueText = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(32, "TemplateAttributeValueText");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal attributeValueStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(33, "TemplateAttributeValueStart") { ErrorAlias = "=" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal attributeValueEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(34, "TemplateAttributeValueEnd") { ErrorAlias = "Value" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal attributeQuotedValueStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(35, "TemplateAttributeQuotedValueStart") { ErrorAlias = "=\"" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal attributeQuotedValueEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(36, "TemplateAttributeQuotedValueEnd") { ErrorAlias = "\"" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal scriptText = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(17, "TemplateScriptText");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal scriptContentStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(18, "TemplateScriptContentStart");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal scriptContentEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(19, "TemplateScriptContentEnd") { ErrorAlias = "</script" };
			// Directives, expressions, code blocks and comments all use "<%" as their error alias,
			// yet each has its own token id (4, 11, 8, 21). The parser can therefore pick the
			// right alternative from the first token alone.
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal directiveStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(4, "TemplateDirectiveStart") { ErrorAlias = "<%" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal directiveEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(5, "TemplateDirectiveEnd") { ErrorAlias = "%>" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal expressionText = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(10, "TemplateExpressionText");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal expressionStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(11, "TemplateExpressionStart") { ErrorAlias = "<%" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal expressionEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(12, "TemplateExpressionEnd") { ErrorAlias = "%>" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal codeText = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(7, "TemplateCodeText");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal codeStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(8, "TemplateCodeStart") { ErrorAlias = "<%" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal codeEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(9, "TemplateCodeEnd") { ErrorAlias = "%>" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal scriptStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(14, "TemplateScriptStart") { ErrorAlias = "<" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal scriptEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(15, "TemplateScriptEnd") { ErrorAlias = ">" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal commentText = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(20, "TemplateCommentText");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal commentStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(21, "TemplateCommentStart") { ErrorAlias = "<%" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal commentEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(22, "TemplateCommentEnd") { ErrorAlias = "--%>" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal includeStart = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(24, "TemplateIncludeStart") { ErrorAlias = "<!--" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal includeEnd = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(25, "TemplateIncludeEnd") { ErrorAlias = "-->" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal includePound = new ActiproSoftware.Text.Parsing.LLParser.Implementation.Terminal(27, "TemplateIncludePound") { ErrorAlias = "#" };
			// The root nonterminal carries the same name as the grammar. Its production, assigned
			// below, yields the TemplateNode that OnTemplateComplete reads back through
			// AstNodeBuilder.RootNode.
			base.Root = new ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal("Template");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal directiveDeclaration = new ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal("DirectiveDeclaration");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal codeBlock = new ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal("CodeBlock");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal codeExpression = new ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal("CodeExpression");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal codeComment = new ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal("CodeComment");
            // The ErrorAlias makes a failed attribute appear in error text as "Attribute".
            ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal attribute = new ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal("Attribute") { ErrorAlias = "Attribute" };
			ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal scriptBlock = new ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal("ScriptBlock");
			ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal include = new ActiproSoftware.Text.Parsing.LLParser.Implementation.NonTerminal("Include");
			// The root is zero or more items. Each structured item (comment, directive,
			// expression, code block, script block, include) passes its own node up through
			// AstFrom. If one of them fails, OnTemplateItemError resynchronizes and the repetition
			// goes on. Plain content, whitespace and line terminators become leaf nodes that hold
			// their token text; a LineTerminatorNode keeps no text. Every item is added to
			// TemplateNode.Children through the outer "d" label. Empty input still produces a
			// TemplateNode, with no children. OnComplete runs the directive-order check once the
			// repetition ends.
			base.Root.Production = ((codeComment["c"].OnError(OnTemplateItemError) > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("c")
					| directiveDeclaration["d"].OnError(OnTemplateItemError) > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("d")
					| codeExpression["e"].OnError(OnTemplateItemError) > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("e")
					| codeBlock["b"].OnError(OnTemplateItemError) > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("b")
					| scriptBlock["s"].OnError(OnTemplateItemError) > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("s")
					| include["i"].OnError(OnTemplateItemError) > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("i")
					| content["content"] > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.ContentNode>().SetProperty((CodeSmith.Engine.Parser.Ast.ContentNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("content"))
					| contentWhitespace["whitespace"] > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.WhitespaceNode>().SetProperty((CodeSmith.Engine.Parser.Ast.WhitespaceNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("whitespace"))
					| lineTerminator > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.LineTerminatorNode>())
				.ZeroOrMore().SetLabel("d") > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.TemplateNode>().AddToCollectionProperty((CodeSmith.Engine.Parser.Ast.TemplateNode n) => n.Children, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstChildrenFrom("d")))
				.OnComplete(OnTemplateComplete);
			// An attribute is a name followed by one of two forms. The quoted form is "=\"", then
			// zero or more value text tokens, then a closing quote. The unquoted form is "=", then
			// zero or more value text tokens, then the value-end token. Both branches put their
			// value tokens under "values", and the AttributeNode's Value receives those children.
			// A quoted empty value therefore gives an attribute with no value children instead of
			// failing.
			attribute.Production = attributeName["name"] + (attributeQuotedValueStart + (attributeValueText["value"] > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("value")).ZeroOrMore().SetLabel("values") + attributeQuotedValueEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("values") | attributeValueStart + (attributeValueText["value"] > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("value")).ZeroOrMore().SetLabel("values") + attributeValueEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("values")).SetLabel("values") > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.AttributeNode>().SetProperty((CodeSmith.Engine.Parser.Ast.AttributeNode n) => n.Name, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("name")).SetProperty((CodeSmith.Engine.Parser.Ast.AttributeNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstChildrenFrom("values"));
			// A directive is "<%", a template name, any number of attributes, then "%>". Each
			// attribute has its own error handler, so a malformed attribute is skipped without
			// losing the directive. The same attribute nodes are added to both Attributes and
			// Children. Name sets the directive's Value.
			directiveDeclaration.Production = (directiveStart + templateName["name"] + attribute.OnError(OnAttributeError).ZeroOrMore().SetLabel("attrs") + directiveEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.DirectiveNode>().SetProperty((CodeSmith.Engine.Parser.Ast.DirectiveNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("name")).AddToCollectionProperty((CodeSmith.Engine.Parser.Ast.DirectiveNode n) => n.Attributes, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstChildrenFrom("attrs")).AddToCollectionProperty((CodeSmith.Engine.Parser.Ast.DirectiveNode n) => n.Children, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstChildrenFrom("attrs")));
			// A code block needs exactly one code text token between its delimiters. If that token
			// is missing, this production fails and the root's OnTemplateItemError takes over.
			codeBlock.Production = (codeStart + codeText["code"] + codeEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.CodeBlockNode>().SetProperty((CodeSmith.Engine.Parser.Ast.CodeBlockNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("code")));
			// Like code blocks, an expression requires exactly one expression text token between
			// its start and end tokens. The token's text becomes ExpressionNode.Value.
			codeExpression.Production = (expressionStart + expressionText["expr"] + expressionEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.ExpressionNode>().SetProperty((CodeSmith.Engine.Parser.Ast.ExpressionNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("expr")));
			// A comment requires one or more comment text tokens. Each one becomes a
			// CommentContentNode child, so a comment with no text tokens between "<%" and "--%>"
			// does not match.
			codeComment.Production = (commentStart + (commentText["c"] > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.CommentContentNode>().SetProperty((CodeSmith.Engine.Parser.Ast.CommentContentNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("c"))).OneOrMore().SetLabel("comment") + commentEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.CommentNode>().AddToCollectionProperty((CodeSmith.Engine.Parser.Ast.CommentNode n) => n.Children, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstChildrenFrom("comment")));
			// An include is "<!--", "#", a template name, an attribute name and a value, then
			// "-->". Only the value is kept on the IncludeNode; the template name and attribute
			// name are matched but not stored. In the quoted form the value text is optional,
			// while the unquoted form requires it.
			include.Production = (includeStart + includePound + templateName + attributeName + (attributeQuotedValueStart + attributeValueText["value"].Optional() + attributeQuotedValueEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("value") | attributeValueStart + attributeValueText["value"] + attributeValueEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("value")).SetLabel("value") + includeEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.IncludeNode>().SetProperty((CodeSmith.Engine.Parser.Ast.IncludeNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("value")));
			// A script block takes exactly one attribute after its name, unlike a directive's
			// repeated list, and that attribute has no error handler of its own. The body needs at
			// least one item. Script text becomes a MethodBlockContentNode, and nested includes
			// are added as IncludeNode children in the same collection, in source order. The block
			// closes with three tokens in a fixed order: content end, end tag, then script end.
			scriptBlock.Production = (scriptStart + templateName + attribute + scriptContentStart + (scriptText["s"] > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.MethodBlockContentNode>().SetProperty((CodeSmith.Engine.Parser.Ast.MethodBlockContentNode n) => n.Value, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("s")) | include["i"] > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstFrom("i")).OneOrMore().SetLabel("script") + scriptContentEnd + scriptEndTag + scriptEnd > ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.Ast<CodeSmith.Engine.Parser.Ast.MethodBlockNode>().AddToCollectionProperty((CodeSmith.Engine.Parser.Ast.MethodBlockNode n) => n.Children, ActiproSoftware.Text.Parsing.LLParser.Implementation.Grammar.AstChildrenFrom("script")));
		}

		/// <summary>
		/// Recovers from a bad attribute inside a directive. It moves the token reader to the next
		/// token with id 31 (attribute name) or 5 (directive end), then tells the parser to
		/// continue. Parsing then resumes at the next attribute or at the directive's closing
		/// "%&gt;".
		/// </summary>
		private ActiproSoftware.Text.Parsing.LLParser.IParserErrorResult OnAttributeError(ActiproSoftware.Text.Parsing.LLParser.IParserState state)
		{
			state.TokenReader.AdvanceTo(31, 5);
			return ActiproSoftware.Text.Parsing.LLParser.ParserErrorResults.Continue;
		}

		/// <summary>
		/// Recovers from a failed template item. It skips ahead to the next content (3), whitespace
		/// (2), line terminator (1) or directive start (4) token, then continues the root
		/// repetition. Anything skipped before that point produces no node.
		/// </summary>
		private ActiproSoftware.Text.Parsing.LLParser.IParserErrorResult OnTemplateItemError(ActiproSoftware.Text.Parsing.LLParser.IParserState state)
		{
			state.TokenReader.AdvanceTo(3, 2, 1, 4);
			return ActiproSoftware.Text.Parsing.LLParser.ParserErrorResults.Continue;
		}

		/// <summary>
		/// Enforces that directives come first. It only reports errors and does not remove or
		/// reorder any children of the finished tree.
		/// </summary>
		private void OnTemplateComplete(ActiproSoftware.Text.Parsing.LLParser.IParserState state)
		{
			// The root production always yields a TemplateNode, so this cast matches what the
			// grammar builds.
			CodeSmith.Engine.Parser.Ast.TemplateNode templateNode = state.AstNodeBuilder.RootNode as CodeSmith.Engine.Parser.Ast.TemplateNode;
			// FindLastIndex returns -1 when no child is a DirectiveNode, and the loop below then
			// does not run at all. For example, children [Content, Directive, Code, Directive,
			// Content] give index 3. The scan covers indices 3 down to 0 and reports the Content
			// at 0 and the Code at 2, but not the trailing Content at 4.
			int lastDirectiveIndex = templateNode.Children.FindLastIndex((CodeSmith.Engine.Parser.Ast.ITemplateAstNode child) => child is CodeSmith.Engine.Parser.Ast.DirectiveNode);
			// The scan starts at the directive itself, which matches none of the checks.
			// Whitespace, line terminators, comments, includes and earlier directives before it
			// are allowed and report nothing.
			for (int i = lastDirectiveIndex; i >= 0; i--)
			{
				if (templateNode.Children[i] is CodeSmith.Engine.Parser.Ast.ContentNode)
				{
					state.ReportError(CreateParseError(templateNode.Children[i], state.TokenReader, "Template content can't appear before template directives."));
				}
				if (templateNode.Children[i] is CodeSmith.Engine.Parser.Ast.CodeBlockNode)
				{
					state.ReportError(CreateParseError(templateNode.Children[i], state.TokenReader, "Template code can't appear before template directives."));
				}
				if (templateNode.Children[i] is CodeSmith.Engine.Parser.Ast.ExpressionNode)
				{
					state.ReportError(CreateParseError(templateNode.Children[i], state.TokenReader, "Template expressions can't appear before template directives."));
				}
				// Script blocks (MethodBlockNode) are reported with the same message as code
				// blocks.
				if (templateNode.Children[i] is CodeSmith.Engine.Parser.Ast.MethodBlockNode)
				{
					state.ReportError(CreateParseError(templateNode.Children[i], state.TokenReader, "Template code can't appear before template directives."));
				}
			}
		}

		/// <summary>
		/// Builds an error-level ParseError spanning the node's source text. The node's start and
		/// end offsets are converted to line and column positions through the token reader. The
		/// offsets are nullable and are read with .Value, so the node must have both offsets set.
		/// </summary>
		private ActiproSoftware.Text.Parsing.Implementation.ParseError CreateParseError(CodeSmith.Engine.Parser.Ast.ITemplateAstNode node, ActiproSoftware.Text.Parsing.LLParser.ITokenReader tokenReader, string message)
		{
			return new ActiproSoftware.Text.Parsing.Implementation.ParseError(ActiproSoftware.Text.Parsing.ParseErrorLevel.Error, message, new ActiproSoftware.Text.TextPositionRange(tokenReader.OffsetToPosition(node.StartOffset.Value), tokenReader.OffsetToPosition(node.EndOffset.Value)));
		}
	}
}
