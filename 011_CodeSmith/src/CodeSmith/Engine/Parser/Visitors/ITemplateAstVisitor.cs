/*
 * Visitor over the template syntax tree. It has one Visit overload per concrete node class, a
 * fallback Visit that takes ITemplateAstNode, and three methods for nodes grouped as collapsible,
 * content or non-content. ITemplateAstNode.Accept is the member that hands a node to a visitor.
 */
namespace CodeSmith.Engine.Parser.Visitors
{
    public interface ITemplateAstVisitor
    {
        void Visit(CodeSmith.Engine.Parser.Ast.CodeBlockNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.CommentNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.TemplateNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.CompilationUnitNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.ContentNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.DirectiveNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.AttributeNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.ExpressionNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.IncludeNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.LineTerminatorNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.MethodBlockNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.MethodBlockContentNode node);
        void Visit(CodeSmith.Engine.Parser.Ast.WhitespaceNode node);
        /// <summary>
        /// Overload resolution picks this one only when the argument's static type is the interface
        /// rather than a concrete node class.
        /// </summary>
        void Visit(CodeSmith.Engine.Parser.Ast.ITemplateAstNode node);

        /// <summary>
        /// These take the interface type, so one implementation can handle a whole group of nodes
        /// whatever their concrete class.
        /// </summary>
        void VisitCollapsibleNode(CodeSmith.Engine.Parser.Ast.ITemplateAstNode node);
        void VisitContentNode(CodeSmith.Engine.Parser.Ast.ITemplateAstNode node);
        void VisitNonContentNode(CodeSmith.Engine.Parser.Ast.ITemplateAstNode node);
    }
}
