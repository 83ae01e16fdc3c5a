/*
 * Comment content node that sends visitors to its own Visit overload before the shared traversal.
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
