/*
 * Syntax-tree node for a template comment whose Value is rebuilt on every read by joining its
 * children's values in order.
 */
using System.Text;
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser.Ast
{
	public class CommentNode : AstNodeBase, ICollapsibleNode
	{
		#region Public Methods

		public override void Accept(ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);
			base.Accept(visitor);
		}

		public override string Value
		{
			get
			{
				var sb = new StringBuilder();
				// Every child must be a CommentContentNode, or the cast throws
				// InvalidCastException; with no children the result is an empty string.
				foreach (var child in Children)
					sb.Append(((CommentContentNode) child).Value);

				return sb.ToString();
			}
		}

		#endregion
	}
}
