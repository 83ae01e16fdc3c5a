/*
 * Walks a template tree and writes a plain-text listing of its nodes. Each node gets a header with
 * its kind, display lines and offsets, and where it has a value, an indented line with that value
 * flattened and shortened.
 */
using System.Text;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser.Visitors
{
	public class VisualizeTemplateVisitor : TemplateAstVisitorBase
	{
		private readonly StringBuilder _builder = new StringBuilder();

		private string Format(string input)
		{
			// Null or empty values print as nothing.
			if (string.IsNullOrEmpty(input))
				return string.Empty;

			// The two-character \r\n pair is replaced before lone \r and \n, so a Windows line
			// break becomes one space, not two.
			input = input.Trim().Replace("\r\n", " ").Replace('\r', ' ').Replace('\n', ' ').Replace('\t', ' ');
			
			// Longer values are cut: a 60-character value prints its first 50 characters plus
			// "...", 53 in all.
			return input.Length > 50 ? input.Substring(0, 50) + "..." : input;
		}

		private string GetPositionInfo(ITemplateAstNode node)
		{
			return string.Format("(L:{0}-{1} O:{2}-{3})",
			                     node.StartPosition.DisplayLine, node.EndPosition.DisplayLine,
			                     node.StartOffset, node.EndOffset);
		}

		public override void Visit(CodeBlockNode node)
		{
			_builder.Append("CodeBlock ");
			_builder.AppendLine(GetPositionInfo(node));
			_builder.Append("  ");
			_builder.AppendLine(Format(node.Value));
		}

		public override void Visit(CommentNode node)
		{
			_builder.Append("Comment ");
			_builder.AppendLine(GetPositionInfo(node));
			_builder.Append("  ");
			_builder.AppendLine(Format(node.Value));
		}

		public override void Visit(ContentNode node)
		{
			_builder.Append("Content ");
			_builder.AppendLine(GetPositionInfo(node));
			_builder.Append("  ");
			_builder.AppendLine(Format(node.Value));
		}

		public override void Visit(DirectiveNode node)
		{
			_builder.Append("Directive ");
			// Directive values are trimmed but not flattened or shortened, and they go before the
			// position info on the header line.
			_builder.Append(node.Value.Trim());
			_builder.Append(" ");
			_builder.AppendLine(GetPositionInfo(node));
		}

		public override void Visit(AttributeNode node)
		{
			// An attribute prints on one indented line, with its name trimmed and its value passed
			// through Format.
			_builder.Append("  ");
			_builder.Append(GetPositionInfo(node));
			_builder.Append(": ");
			_builder.Append(node.Name.Trim());
			_builder.Append("=");
			_builder.AppendLine(Format(node.Value));
		}

		public override void Visit(ExpressionNode node)
		{
			_builder.Append("Expression ");
			_builder.AppendLine(GetPositionInfo(node));
			_builder.Append("  ");
			_builder.AppendLine(Format(node.Value));
		}

		public override void Visit(IncludeNode node)
		{
			_builder.Append("Include ");
			_builder.AppendLine(GetPositionInfo(node));
			_builder.Append("  ");
			_builder.AppendLine(Format(node.Value));
		}

		public override void Visit(LineTerminatorNode node)
		{
			_builder.Append("LineTerminator ");
			_builder.AppendLine(GetPositionInfo(node));
		}

		public override void Visit(MethodBlockNode node)
		{
			_builder.Append("MethodBlock ");
			// Only the header is written; no value is printed for the block itself.
			_builder.AppendLine(GetPositionInfo(node));
		}

		public override void Visit(MethodBlockContentNode node)
		{
			// Content that is empty or only whitespace writes nothing, not even its position.
			if (node.Value.Trim().Length > 0)
			{
				_builder.Append("  ");
				_builder.Append(GetPositionInfo(node));
				_builder.Append(": ");
				_builder.AppendLine(Format(node.Value));
			}
		}

		public override void Visit(WhitespaceNode node)
		{
			_builder.Append("Whitespace ");
			_builder.AppendLine(GetPositionInfo(node));
		}

		public override string ToString()
		{
			return _builder.ToString();
		}

		/// <summary>
		/// Each call uses a new visitor, so the returned text holds only this tree's listing.
		/// </summary>
		public static string Accept(ITemplateAstNode node)
		{
			var visitor = new VisualizeTemplateVisitor();
			node.Accept(visitor);
			return visitor.ToString();
		}
	}
}
