/*
 * Syntax-tree node for the body of a method block; Accept visits this node, then passes the
 * visitor to the base.
 */
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser.Ast
{
	public class MethodBlockContentNode : AstNodeBase, ICollapsibleNode
	{
		#region Public Methods

		public override void Accept(ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);
			base.Accept(visitor);
		}

		#endregion
	}
}
