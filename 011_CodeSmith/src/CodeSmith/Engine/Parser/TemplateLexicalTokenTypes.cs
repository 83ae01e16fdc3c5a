namespace CodeSmith.Engine.Parser
{
	/// <summary>
	/// Ids the TemplateLexer gives its lexical states and tokens. The state ids are those of
	/// TemplateLexicalStateId and the token ids those of TemplateTokenId, which the grammar's
	/// terminals and TemplateTokenReader use.
	/// </summary>
	public enum TemplateLexicalTokenTypes
	{
		// Lexical states
		Content = TemplateLexicalStateId.Default,
		Directive = TemplateLexicalStateId.TemplateDirective,
		Code = TemplateLexicalStateId.TemplateCode,
		Expression = TemplateLexicalStateId.TemplateExpression,
		Script = TemplateLexicalStateId.TemplateScript,
		ScriptContent = TemplateLexicalStateId.TemplateScriptContent,
		Comment = TemplateLexicalStateId.TemplateComment,
		Include = TemplateLexicalStateId.TemplateInclude,
		AttributeName = TemplateLexicalStateId.TemplateAttributeName,
		AttributeValue = TemplateLexicalStateId.TemplateAttributeValue,
		AttributeDoubleQuotedValue = TemplateLexicalStateId.TemplateAttributeDoubleQuotedValue,

		// Tokens
		ContentLineTerminator = TemplateTokenId.TemplateContentLineTerminator,
		ContentWhitespace = TemplateTokenId.TemplateContentWhitespace,
		Text = TemplateTokenId.TemplateContent,
		DirectiveStart = TemplateTokenId.TemplateDirectiveStart,
		DirectiveEnd = TemplateTokenId.TemplateDirectiveEnd,
		DirectiveAt = TemplateTokenId.TemplateDirectiveAt,
		CodeText = TemplateTokenId.TemplateCodeText,
		CodeStart = TemplateTokenId.TemplateCodeStart,
		CodeEnd = TemplateTokenId.TemplateCodeEnd,
		ExpressionText = TemplateTokenId.TemplateExpressionText,
		ExpressionStart = TemplateTokenId.TemplateExpressionStart,
		ExpressionEnd = TemplateTokenId.TemplateExpressionEnd,
		ExpressionEquals = TemplateTokenId.TemplateExpressionEquals,
		ScriptStart = TemplateTokenId.TemplateScriptStart,
		ScriptEnd = TemplateTokenId.TemplateScriptEnd,
		ScriptStartEndDelimiter = TemplateTokenId.TemplateScriptStartEndDelimiter,
		ScriptText = TemplateTokenId.TemplateScriptText,
		ScriptContentStart = TemplateTokenId.TemplateScriptContentStart,
		ScriptContentEnd = TemplateTokenId.TemplateScriptContentEnd,
		CommentText = TemplateTokenId.TemplateCommentText,
		CommentStart = TemplateTokenId.TemplateCommentStart,
		CommentEnd = TemplateTokenId.TemplateCommentEnd,
		CommentDash = TemplateTokenId.TemplateCommentDashes,
		IncludeStart = TemplateTokenId.TemplateIncludeStart,
		IncludeEnd = TemplateTokenId.TemplateIncludeEnd,
		IncludeDash = TemplateTokenId.TemplateIncludeDashes,
		IncludePound = TemplateTokenId.TemplateIncludePound,
		ScriptTagIdentifier = TemplateTokenId.TemplateName,
		ScriptEndTag = TemplateTokenId.TemplateScriptEndTag,
		AttributeNameIdentifier = TemplateTokenId.TemplateAttributeName,
		AttributeValueText = TemplateTokenId.TemplateAttributeValueText,
		AttributeValueStart = TemplateTokenId.TemplateAttributeValueStart,
		AttributeValueEnd = TemplateTokenId.TemplateAttributeValueEnd,
		AttributeQuote = TemplateTokenId.TemplateAttributeQuotedValueStart,
		AttributeQuoteEnd = TemplateTokenId.TemplateAttributeQuotedValueEnd,
		Whitespace = TemplateTokenId.TemplateWhitespace,
	}
}
