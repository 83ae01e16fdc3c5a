/*
 * Builds a rough preview of template output. Content text is copied as is, each line terminator
 * becomes a newline, and each expression becomes the literal {expr}.
 */
using System.Text;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser.Visitors
{
	public class TemplateOutputSampleVisitor : TemplateAstVisitorBase
	{
		private readonly StringBuilder _builder = new StringBuilder();

		public override void VisitContentNode(ITemplateAstNode node)
		{
			_builder.Append(node.Value);
		}

		public override void Visit(LineTerminatorNode node)
		{
			_builder.AppendLine();
		}

		public override void Visit(ExpressionNode node)
		{
			_builder.Append("{expr}");
		}

		public override string ToString()
		{
			return _builder.ToString();
		}

		/// <summary>
		/// Each call uses a new visitor, so previews from separate calls never mix.
		/// </summary>
		public static string Accept(ITemplateAstNode node)
		{
			var visitor = new TemplateOutputSampleVisitor();
			node.Accept(visitor);
			return visitor.ToString();
		}
	}
}
