/*
 * Builds a lexer definition for template text on the Actipro dynamic lexer. Plain content lives in
 * the default state, with nested states for `<%-- --%>` comments, `<%@ %>` directives, `<!--
 * #include -->` includes, `<%= %>` expressions, `<% %>` code blocks and `<script
 * runat="template">` blocks. Each state comes from a static factory that first returns any state
 * already registered under its key in the lexer's LexicalStates. Otherwise the factory creates the
 * state, registers it at once, and then wires in its child states. Registering before building
 * children lets the mutually recursive factories (attribute name → script content → include →
 * attribute name) finish while sharing one instance per key.
 */
using System;
using System.Linq;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Lexing;
using ActiproSoftware.Text.Lexing.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.LLParser;
using ActiproSoftware.Text.Utility;

using CodeSmith.Core.Component;

namespace CodeSmith.Engine.Parser
{
	/// <summary>
	/// A dynamic lexer whose whole state graph is assembled in the constructor. The static
	/// factories also accept any IDynamicLexer, so the same states can be added to another dynamic
	/// lexer.
	/// </summary>
	public class TemplateLexer : DynamicLexer
	{
		/// <summary>
		/// Sets up the default (content) state and hangs the six block states off it as children.
		/// Inside the default state, text is split into three token kinds: line terminators,
		/// whitespace runs, and other text. Line breaks and whitespace therefore come out as
		/// separate tokens from the words around them.
		/// </summary>
		public TemplateLexer()
		{
			// Initialization
			this.Key = @"Template";
			
			// Create states
			this.DefaultLexicalState.Id = (int)TemplateLexicalTokenTypes.Content;
			
			// Create patterns
			DynamicLexicalPatternGroup templateContentLineTerminatorPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateContentLineTerminator", null);
			// Line terminators get their own token id so that content tokens never span a line
			// break.
			templateContentLineTerminatorPatternGroup.TokenId = (int)TemplateLexicalTokenTypes.ContentLineTerminator;
			templateContentLineTerminatorPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"{LineTerminator}"));
			this.DefaultLexicalState.LexicalPatternGroups.Add(templateContentLineTerminatorPatternGroup);
			
			DynamicLexicalPatternGroup templateContentWhitespacePatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateContentWhitespace", null);
			templateContentWhitespacePatternGroup.TokenId = (int)TemplateLexicalTokenTypes.ContentWhitespace;
			// One or more whitespace characters become a single ContentWhitespace token; for
			// example, three spaces between two words give one token.
			templateContentWhitespacePatternGroup.Patterns.Add(new DynamicLexicalPattern(@"{Whitespace}+"));
			this.DefaultLexicalState.LexicalPatternGroups.Add(templateContentWhitespacePatternGroup);
			
			// Three alternatives all yield a Text token: a run of ordinary characters, the `<%%`
			// sequence, and a lone `<` not followed by `%`.
			DynamicLexicalPatternGroup templateContentPatternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateContent", null);
			templateContentPatternGroup.TokenId = (int)TemplateLexicalTokenTypes.Text;
			// Matches any run that contains no whitespace, line-break or `<` characters, so a run
			// stops just before every `<`. For example, `abc<%= x %>` yields `abc` here, and the
			// `<%` is left to a child state.
			templateContentPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"[^\f\n\r\t\v\x85\p{Z}\<]+"));
			// `<%%` is taken as literal text. The code state's start requires a non-`%` after
			// `<%`, so this sequence never opens a code block.
			templateContentPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"\<%%"));
			// A `<` that does not begin `<%` is ordinary text, for example the `<` in `a < b`.
			templateContentPatternGroup.Patterns.Add(new DynamicLexicalPattern(@"\<(?!%)"));
			this.DefaultLexicalState.LexicalPatternGroups.Add(templateContentPatternGroup);
			
			// Create child states
			this.DefaultLexicalState.ChildLexicalStates.Add(CreateCommentState(this));
			// The code state's start only looks for `<%` followed by any character other than `%`.
			// That also accepts `<%@`, `<%=` and `<%-`, so the directive, expression and comment
			// states, which look for those more specific openings, are listed ahead of it.
			this.DefaultLexicalState.ChildLexicalStates.Add(CreateDirectiveState(this));
			this.DefaultLexicalState.ChildLexicalStates.Add(CreateIncludeState(this));
			this.DefaultLexicalState.ChildLexicalStates.Add(CreateExpressionState(this));
			this.DefaultLexicalState.ChildLexicalStates.Add(CreateCodeState(this));
			this.DefaultLexicalState.ChildLexicalStates.Add(CreateScriptState(this));
		}
		
		/// <summary>
		/// Builds the `&lt;%-- ... --%&gt;` comment state. The delimiters are split into separate
		/// tokens: `&lt;%` (CommentStart), `--` (CommentDash), the body, `--` (CommentDash) and
		/// `%&gt;` (CommentEnd). For example, `&lt;%-- hi --%&gt;` lexes as `&lt;%`, `--`, ` hi `,
		/// `--`, `%&gt;`. Body text that no pattern claims falls back to the CommentText token and
		/// the TemplateComment classification.
		/// </summary>
		public static DynamicLexicalState CreateCommentState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateComment"))
				return lexer.LexicalStates[@"TemplateComment"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.Comment, @"TemplateComment");
			// The state is registered before it is filled in, matching the other factories, so a
			// lookup by key during construction finds this instance instead of making a second
			// one.
			lexer.LexicalStates.Add(state);
			state.DefaultClassificationType = SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateComment;
			state.DefaultTokenId = (int)TemplateLexicalTokenTypes.CommentText;
			state.DefaultTokenKey = @"TemplateCommentText";
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			// With ancestor end checks off, end patterns of enclosing scopes are not tested inside
			// a comment. Commented-out template markup therefore cannot close anything outside the
			// comment.
			scope.IsAncestorEndScopeCheckEnabled = false;
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateCommentStart", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateCode);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.CommentStart;
			// The `<%` is treated as a comment opener only when `--` follows it. The dashes are
			// not consumed here; the CommentDash group below matches them.
			patternGroup.LookAheadPattern = @"--";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"<%"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateCommentEnd", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateCode);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.CommentEnd;
			// A `%>` closes the comment only when it comes right after `--`. A bare `%>` inside a
			// comment therefore does not end it.
			patternGroup.LookBehindPattern = @"--";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"%>"));
			scope.EndLexicalPatternGroup = patternGroup;
			
			// The dashes that follow the opening `<%`.
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateCommentDashes", null);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.CommentDash;
			patternGroup.LookBehindPattern = @"<%";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"--"));
			state.LexicalPatternGroups.Add(patternGroup);

			// The dashes that sit just before the closing `%>`.
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateCommentDashes", null);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.CommentDash;
			patternGroup.LookAheadPattern = @"%>";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"--"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, null, null);
			// Consumes comment body text in one token. It takes runs without `%` or `-`, any `-`
			// not followed by `-%>`, and any `%` not followed by `>`. It stops at the first dash
			// of a closing `--%>`, which leaves that sequence to the dash and end groups above.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"([^%\-]+|\-(?!\-%\>)|%(?!\>))+"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			return state;
		}
		
		/// <summary>
		/// Builds the `&lt;%@ ... %&gt;` directive state. It emits `&lt;%`, then the `@` marker,
		/// then hands names and values to the shared attribute-name state until `%&gt;`.
		/// </summary>
		public static DynamicLexicalState CreateDirectiveState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateDirective"))
				return lexer.LexicalStates[@"TemplateDirective"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.Directive, @"TemplateDirective");
			lexer.LexicalStates.Add(state);
			// The attribute-name state, with its value and script-content children, is shared by
			// the directive, include and script states through the key cache.
			DynamicLexicalState attributeNameState = CreateAttributeNameState(lexer);
			state.ChildLexicalStates.Add(attributeNameState);
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateDirectiveStart", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateCode);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.DirectiveStart;
			patternGroup.LookAheadPattern = @"@";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"<%"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateDirectiveEnd", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateCode);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.DirectiveEnd;
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"%>"));
			scope.EndLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateDirectiveAt", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.DirectiveAt;
			// The `@` is a separate DirectiveAt token only directly after the opening `<%`.
			patternGroup.LookBehindPattern = @"<%";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"@"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateWhitespace", null);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.Whitespace;
			// Whitespace and line breaks between directive attributes become Whitespace tokens.
			// The pattern allows zero characters.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"{LineTerminatorWhitespace}*"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			return state;
		}
		
		/// <summary>
		/// Builds the `&lt;!-- #include ... --&gt;` state. It emits `&lt;!--`, then `#` (with any
		/// leading whitespace) as IncludePound, then the `include` keyword and its attributes
		/// through the attribute-name state, and finally the closing `--&gt;`.
		/// </summary>
		public static DynamicLexicalState CreateIncludeState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateInclude"))
				return lexer.LexicalStates[@"TemplateInclude"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.Include, @"TemplateInclude");
			lexer.LexicalStates.Add(state);
			DynamicLexicalState attributeNameState = CreateAttributeNameState(lexer);
			state.ChildLexicalStates.Add(attributeNameState);
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateIncludeStart", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.IncludeStart;
			// An HTML-style comment opener starts this state only when optional whitespace and
			// `#include` follow it. Other `<!--` text stays as plain content.
			patternGroup.LookAheadPattern = @"{Whitespace}* #include";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"<!--"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateIncludeEnd", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.IncludeEnd;
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"-->"));
			scope.EndLexicalPatternGroup = patternGroup;
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateIncludeDashes", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.IncludeDash;
			// Dashes directly after `<!`.
			patternGroup.LookBehindPattern = @"<!";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"--"));
			state.LexicalPatternGroups.Add(patternGroup);

			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateIncludeDashes", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.IncludeDash;
			// Dashes directly before `>`.
			patternGroup.LookAheadPattern = @">";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"--"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			// The `#` is classified as a template name together with any whitespace before it. The
			// word after it then opens the attribute-name scope as an identifier.
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateIncludePound", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateName);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.IncludePound;
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"{Whitespace}* #"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			return state;
		}
		
		/// <summary>
		/// Builds the `&lt;%= ... %&gt;` expression state. The tokens are `&lt;%`
		/// (ExpressionStart), the `=` (ExpressionEquals, with any whitespace before it), the
		/// expression text, and `%&gt;` (ExpressionEnd).
		/// </summary>
		public static DynamicLexicalState CreateExpressionState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateExpression"))
				return lexer.LexicalStates[@"TemplateExpression"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.Expression, @"TemplateExpression");
			lexer.LexicalStates.Add(state);
			state.DefaultTokenId = (int)TemplateLexicalTokenTypes.ExpressionText;
			state.DefaultTokenKey = @"TemplateExpressionText";
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateExpressionStart", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateCode);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ExpressionStart;
			// This is what tells an expression apart from a code block: after `<%` there must be
			// optional whitespace and then `=`.
			patternGroup.LookAheadPattern = @"{Whitespace}*=";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"<%"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateExpressionEnd", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateCode);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ExpressionEnd;
			// `%>` ends the expression only when the character before it is not `%`, so `%%>` does
			// not close it.
			patternGroup.LookBehindPattern = @"[^%]";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"%>"));
			scope.EndLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateExpressionEquals", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ExpressionEquals;
			patternGroup.LookBehindPattern = @"<%";
			// Matches the `=` along with any whitespace between it and the `<%`, for example ` =`
			// in `<% = Name %>`.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"{Whitespace}*="));
			state.LexicalPatternGroups.Add(patternGroup);
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, null, null);
			// Expression text consists of runs without `%`, joined by any `%` that is not followed
			// by `>`. Text such as `a % b` stays in one token, and the match stops before the
			// closing `%>`.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"[^%]+(%(?!>) [^%]+)*"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			return state;
		}
		
		/// <summary>
		/// Builds the generic `&lt;% ... %&gt;` code-block state. Its start accepts any `&lt;%` not
		/// followed by `%`, and its text pattern is the same as the expression's. An include can be
		/// nested inside a code block as a child state.
		/// </summary>
		public static DynamicLexicalState CreateCodeState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateCode"))
				return lexer.LexicalStates[@"TemplateCode"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.Code, @"TemplateCode");
			lexer.LexicalStates.Add(state);
			
			// Create child states
            DynamicLexicalState includeState = CreateIncludeState(lexer);
			
			// Text that no pattern claims inside the block is reported as CodeText.
			state.DefaultTokenId = (int)TemplateLexicalTokenTypes.CodeText;
			state.DefaultTokenKey = @"TemplateCodeText";
			state.ChildLexicalStates.Add(includeState);
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateCodeStart", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateCode);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.CodeStart;
			// Requiring a non-`%` character after `<%` keeps `<%%` from opening a block. That
			// sequence is matched as literal text by the content state.
			patternGroup.LookAheadPattern = @"[^%]";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"<%"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateCodeEnd", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateCode);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.CodeEnd;
			// Like the expression end, `%>` closes the block only when the character before it is
			// not `%`.
			patternGroup.LookBehindPattern = @"[^%]";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"%>"));
			scope.EndLexicalPatternGroup = patternGroup;
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, null, null);
			// Consumes code between the delimiters. It crosses any `%` that is not followed by `>`
			// and stops at the closing `%>`.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"[^%]+(%(?!>) [^%]+)*"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			return state;
		}
		
		/// <summary>
		/// Builds the `&lt;script runat="template"&gt; ... &lt;/script&gt;` state. The opening
		/// `&lt;` and final `&gt;` are delimiter tokens, and the tag name and `runat` attribute go
		/// through the attribute-name state. Script content is reached through that state, as a
		/// child of attribute-name.
		/// </summary>
		public static DynamicLexicalState CreateScriptState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateScript"))
				return lexer.LexicalStates[@"TemplateScript"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.Script, @"TemplateScript");
			lexer.LexicalStates.Add(state);
			
			// Create child states
			DynamicLexicalState attributeNameState = CreateAttributeNameState(lexer);

			// Text inside the tag that no pattern claims is classified as a template name.
			state.DefaultClassificationType = SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateName;
			state.ChildLexicalStates.Add(attributeNameState);
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateScriptStart", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ScriptStart;
            // A `<` opens this state only when `script runat="template"` follows it, with optional
            // whitespace or line breaks around `=` and inside the quotes. Any other `<script` tag
            // remains ordinary content.
            patternGroup.LookAheadPattern = @"script {LineTerminatorWhitespace}* runat {LineTerminatorWhitespace}* = {LineTerminatorWhitespace}* \"" {LineTerminatorWhitespace}* template {LineTerminatorWhitespace}* \""";
            patternGroup.Patterns.Add(new DynamicLexicalPattern(@"<"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateScriptEnd", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ScriptEnd;
			// The end scope is the final `>` of `</script>`. It is recognised by looking back at
			// `</script`.
			patternGroup.LookBehindPattern = "</script";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@">"));
			scope.EndLexicalPatternGroup = patternGroup;
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateScriptStartEndDelimiter", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ScriptStartEndDelimiter;
			// Any other `>` inside the tag is marked as a delimiter token.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@">"));
			state.LexicalPatternGroups.Add(patternGroup);

			return state;
        }

        /// <summary>
        /// Builds the state for the body of a template script block. It opens at the `&gt;` that
        /// closes the `&lt;script ... "template"&gt;` tag and closes at the `&lt;/` of the end tag.
        /// An `&lt;!-- #include --&gt;` can appear inside the body as a child state.
        /// </summary>
        static DynamicLexicalState CreateScriptContentState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateScriptContent"))
				return lexer.LexicalStates[@"TemplateScriptContent"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.ScriptContent, @"TemplateScriptContent");
			lexer.LexicalStates.Add(state);
			// Fetching the include state here closes the recursive cycle. The include factory
			// calls back into the attribute-name factory, which finds its own state already
			// registered and returns it.
			DynamicLexicalState includeState = CreateIncludeState(lexer);
			state.DefaultTokenId = (int)TemplateLexicalTokenTypes.ScriptText;
			state.DefaultTokenKey = @"TemplateScriptText";
			state.ChildLexicalStates.Add(includeState);
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateScriptContentStart", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
            patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ScriptContentStart;
            // A `>` starts the body only when it follows `template"`, with optional whitespace or
            // line breaks in between. A `>` after any other attribute value does not open script
            // content.
            patternGroup.LookBehindPattern = @"template {LineTerminatorWhitespace}* \"" {LineTerminatorWhitespace}*";
            patternGroup.Patterns.Add(new DynamicLexicalPattern(@">"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateScriptContentEnd", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateDelimiter);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ScriptContentEnd;
			// `</` ends the body only when `script` follows. The `script` word is then matched by
			// the ScriptEndTag group in the attribute-name state.
			patternGroup.LookAheadPattern = "script";
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"</"));
			scope.EndLexicalPatternGroup = patternGroup;
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, null, null);
			// Takes the whole body in as few tokens as possible. It stops only at a `<` that
			// begins `!--` plus `#include`, or at `/script`, so that an include or the closing tag
			// can take over.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"([^<]+|\<(?!(!-- {Whitespace}* #include|/script)))+"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			return state;
		}
		
		/// <summary>
		/// Builds the shared state for tag and directive attributes. Its scope opens on an
		/// identifier, such as `script` after `&lt;` or the first name in a directive. Inside it,
		/// further identifiers become attribute names, and `=` opens one of the two value states.
		/// </summary>
		static DynamicLexicalState CreateAttributeNameState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateAttributeName"))
				return lexer.LexicalStates[@"TemplateAttributeName"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.AttributeName, @"TemplateAttributeName");
			lexer.LexicalStates.Add(state);

            // Create child states
            DynamicLexicalState scriptContentState = CreateScriptContentState(lexer);
			// These two value factories do not call back into this one, so they can be built in
			// either order.
			DynamicLexicalState attributeValueState = CreateAttributeValueState(lexer);
			DynamicLexicalState attributeDoubleQuotedValueState = CreateAttributeDoubleQuotedValueState(lexer);
			// The two value states both start with `=` and optional whitespace, and the quoted one
			// also needs a `"`. The quoted state is listed before the unquoted one so that `="x"`
			// is tried as a quoted value first.
			state.ChildLexicalStates.Add(scriptContentState);
			state.ChildLexicalStates.Add(attributeDoubleQuotedValueState);
			state.ChildLexicalStates.Add(attributeValueState);
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateName", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateName);
			// The identifier that opens this scope is tagged ScriptTagIdentifier. It starts with
			// letters and may continue with letters, digits, underscores or hyphens.
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ScriptTagIdentifier;
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"{Alpha}+ [a-zA-Z_0-9\-]*"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, @"TemplateScriptEndTag", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateName);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.ScriptEndTag;
			patternGroup.LookBehindPattern = @"</";
			// Matches the word `script` right after `</`, so the end tag's name gets its own
			// ScriptEndTag token.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"script"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateAttributeName", SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateAttributeName);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.AttributeNameIdentifier;
			// Names after the opening identifier, for example `runat` or `Language`, become
			// AttributeNameIdentifier tokens with the attribute-name classification.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"{Alpha}+ [a-zA-Z_0-9\-]*"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateWhitespace", null);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.Whitespace;
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"{LineTerminatorWhitespace}*"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			return state;
		}
		
		/// <summary>
		/// Builds the unquoted attribute value state. It runs from `=` to the next whitespace, for
		/// example `Debug=true ` gives `=` as AttributeValueStart, `true` as value text and the
		/// space as AttributeValueEnd.
		/// </summary>
		static DynamicLexicalState CreateAttributeValueState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateAttributeValue"))
				return lexer.LexicalStates[@"TemplateAttributeValue"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.AttributeValue, @"TemplateAttributeValue");
			lexer.LexicalStates.Add(state);
			state.DefaultClassificationType = SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateAttributeValue;
			state.DefaultTokenId = (int)TemplateLexicalTokenTypes.AttributeValueText;
			state.DefaultTokenKey = @"TemplateAttributeValueText";
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateAttributeValueStart", null);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.AttributeValueStart;
			// The opening token includes the `=` and any whitespace after it, so `= true` starts
			// the value at `t`.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"= {LineTerminatorWhitespace}*"));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateAttributeValueEnd", null);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.AttributeValueEnd;
			// The value ends at the first whitespace or line break, which is consumed as the
			// AttributeValueEnd token.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"{LineTerminatorWhitespace}+"));
			scope.EndLexicalPatternGroup = patternGroup;
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, null, null);
			// Unquoted values may contain only letters, digits, underscore, hyphen and dot. Other
			// characters fall back to the default AttributeValueText token.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"[a-zA-Z_0-9\-\.]+"));
			state.LexicalPatternGroups.Add(patternGroup);
			
			return state;
		}
		
		/// <summary>
		/// Builds the double-quoted attribute value state. It runs from `="` (whitespace allowed
		/// between them) to the next `"`, with everything in between taken as value text.
		/// </summary>
		static DynamicLexicalState CreateAttributeDoubleQuotedValueState(IDynamicLexer lexer)
		{
			// Early-out if a cached instance is available
			if (lexer.LexicalStates.Contains(@"TemplateAttributeDoubleQuotedValue"))
				return lexer.LexicalStates[@"TemplateAttributeDoubleQuotedValue"];
			
			DynamicLexicalState state = new DynamicLexicalState((int)TemplateLexicalTokenTypes.AttributeDoubleQuotedValue, @"TemplateAttributeDoubleQuotedValue");
			lexer.LexicalStates.Add(state);
			state.DefaultClassificationType = SingletonBase<TemplateClassificationTypeProvider>.Current.TemplateAttributeValue;
			state.DefaultTokenId = (int)TemplateLexicalTokenTypes.AttributeValueText;
			state.DefaultTokenKey = @"TemplateAttributeValueText";
			DynamicLexicalScope scope;
			DynamicLexicalPatternGroup patternGroup;
			scope = new DynamicLexicalScope();
			state.LexicalScopes.Add(scope);
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateAttributeQuotedValueStart", null);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.AttributeQuote;
			// The opening token covers `=`, any whitespace or line breaks, and the opening quote,
			// for example `= "` in `runat = "template"`.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"= {LineTerminatorWhitespace}* \"""));
			scope.StartLexicalPatternGroup = patternGroup;
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, @"TemplateAttributeQuotedValueEnd", null);
			patternGroup.TokenId = (int)TemplateLexicalTokenTypes.AttributeQuoteEnd;
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"\"""));
			scope.EndLexicalPatternGroup = patternGroup;
			
			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Regex, null, null);
			// Value text is any run without a double quote. There is no escape for a quote inside
			// a value, so the first `"` always closes it.
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"[^""]+"));
			state.LexicalPatternGroups.Add(patternGroup);

			patternGroup = new DynamicLexicalPatternGroup(DynamicLexicalPatternType.Explicit, null, null);
			patternGroup.Patterns.Add(new DynamicLexicalPattern(@"""""")); // 'empty' attribute's value
			state.LexicalPatternGroups.Add(patternGroup);

			return state;
		}
	}
}
