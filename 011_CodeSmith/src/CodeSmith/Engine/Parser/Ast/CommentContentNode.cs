/*
 * An AST node for comment content; on Accept it visits itself first, then defers to the base node.
 */
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser.Ast
{
	public class CommentContentNode : AstNodeBase
	{
		public override void Accept(ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
}
