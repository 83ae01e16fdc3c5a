/*
 * Builds a plain-text outline of a template tree for inspection. Each node kind writes one labeled
 * line with its line range and offset range, and most kinds also write an indented line with a
 * shortened value. Attribute and method-block content entries are written as indented lines.
 * Accept runs one visitor over a tree and returns the text it built.
 */
using System;
using System.Text;

using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser.Visitors
{
	/// <summary>
	/// Builds a readable outline of the template nodes
	/// </summary>
	public class VisualizeTemplateVisitor : TemplateAstVisitorBase
	{
		/// <summary>
		/// Text builds up across every visit and is read back by ToString.
		/// </summary>
		private readonly StringBuilder _builder = new StringBuilder();

		private string GetValue(string value)
		{
			if (String.IsNullOrEmpty(value))
				return string.Empty;

			// Flattens the value onto one line so that each entry stays on a single row. CRLF is
			// replaced first, so it becomes one space and not two.
			string strippedValue = value.Trim().Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');

			// Example: a 60-character value keeps its first 50 characters plus "...", which gives
			// 53 characters.
			if (strippedValue.Length > 50)
			{
				strippedValue = strippedValue.Substring(0, 50) + "...";
			}

			return strippedValue;
		}

		private string GetLCOutput(ITemplateAstNode node)
		{
			// Writes display lines with raw offsets, for example "(L:3-4 O:10-25)".
			return String.Format("(L:{0}-{1} O:{2}-{3})", node.StartPosition.DisplayLine, node.EndPosition.DisplayLine, node.StartOffset, node.EndOffset);
		}

		public override void Visit(CodeBlockNode node)
		{
			_builder.Append("CodeBlock ");
			_builder.AppendLine(GetLCOutput(node));
			_builder.Append("  ");
			_builder.AppendLine(GetValue(node.Value));
		}

		public override void Visit(CommentNode node)
		{
			_builder.Append("Comment ");
			_builder.AppendLine(GetLCOutput(node));
			_builder.Append("  ");
			_builder.AppendLine(GetValue(node.Value));
		}

		public override void Visit(ContentNode node)
		{
			_builder.Append("Content ");
			_builder.AppendLine(GetLCOutput(node));
			_builder.Append("  ");
			_builder.AppendLine(GetValue(node.Value));
		}

		public override void Visit(DirectiveNode node)
		{
			_builder.Append("Directive ");
			// The directive text is trimmed and written on the same line, without the shortening
			// that GetValue applies.
			_builder.Append(node.Value.Trim());
			_builder.Append(" ");
			_builder.AppendLine(GetLCOutput(node));
		}

		public override void Visit(AttributeNode node)
		{
			// The leading indent sets attributes apart from the entries for the other node kinds.
			_builder.Append("  ");
			_builder.Append(GetLCOutput(node));
			_builder.Append(": ");
			_builder.Append(node.Name.Trim());
			_builder.Append("=");
			_builder.AppendLine(GetValue(node.Value));
		}

		public override void Visit(ExpressionNode node)
		{
			_builder.Append("Expression ");
			_builder.AppendLine(GetLCOutput(node));
			_builder.Append("  ");
			_builder.AppendLine(GetValue(node.Value));
		}

		public override void Visit(IncludeNode node)
		{
			_builder.Append("Include ");
			_builder.AppendLine(GetLCOutput(node));
			_builder.Append("  ");
			_builder.AppendLine(GetValue(node.Value));
		}

		public override void Visit(LineTerminatorNode node)
		{
			_builder.Append("LineTerminator ");
			_builder.AppendLine(GetLCOutput(node));
		}

		public override void Visit(MethodBlockNode node)
		{
			_builder.Append("MethodBlock ");
			_builder.AppendLine(GetLCOutput(node));
		}

		public override void Visit(MethodBlockContentNode node)
		{
			// Whitespace-only method content writes no line.
			if (node.Value.Trim().Length > 0)
			{
				_builder.Append("  ");
				_builder.Append(GetLCOutput(node));
				_builder.Append(": ");
				_builder.AppendLine(GetValue(node.Value));
			}
		}

		public override void Visit(WhitespaceNode node)
		{
			_builder.Append("Whitespace ");
			_builder.AppendLine(GetLCOutput(node));
		}

		public override string ToString()
		{
			return _builder.ToString();
		}

		/// <summary>
		/// Accepts the specified node.
		/// </summary>
		/// <param name="node">The node.</param>
		public static string Accept(ITemplateAstNode node)
		{
			// A new visitor is made for each call, so outlines from separate calls never mix.
			var visitor = new VisualizeTemplateVisitor();
			node.Accept(visitor);
			return visitor.ToString();
		}
	}
}
