using System.Text;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser.Visitors
{
	/// <summary>
	/// Builds a sample of the template output
	/// </summary>
	public class TemplateOutputSampleVisitor : TemplateAstVisitorBase
	{
		private readonly StringBuilder _builder = new StringBuilder();

		public override void VisitContentNode(ITemplateAstNode node)
		{
			_builder.Append(node.Value);
		}

		/// <summary>
		/// Writes Environment.NewLine whatever terminator the template used.
		/// </summary>
		public override void Visit(LineTerminatorNode node)
		{
			_builder.AppendLine();
		}

		/// <summary>
		/// Expression results are unknown here, so each one shows as the placeholder {expr}.
		/// </summary>
		public override void Visit(ExpressionNode node)
		{
			_builder.Append("{expr}");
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
			var visitor = new TemplateOutputSampleVisitor();
			node.Accept(visitor);
			return visitor.ToString();
		}
	}
}
