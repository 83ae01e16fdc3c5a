/*
 * Syntax-tree node for a directive attribute, carrying its name; Accept visits this node first,
 * then passes the visitor to the base implementation.
 */
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser.Ast
{
	public class AttributeNode : AstNodeBase, ICollapsibleNode
	{
		#region Public Properties

		public string Name { get; set; }

		#endregion

		#region Public Methods

		public override void Accept(ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);
			base.Accept(visitor);
		}

		#endregion
	}
}
