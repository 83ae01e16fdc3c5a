/*
 * Supplies an empty virtual body for every visitor method, so a concrete visitor overrides only
 * the node kinds it cares about and silently ignores the rest. MergePropertiesVisitor, for
 * example, overrides just the DirectiveNode and MethodBlockNode overloads. No method here walks
 * into child nodes; any traversal must come from the nodes' Accept or from an overriding visitor.
 */
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser.Visitors
{
    public abstract class TemplateAstVisitorBase : ITemplateAstVisitor
    {
        public virtual void Visit(CodeBlockNode node)
        {
        }

        public virtual void Visit(CommentNode node)
        {
        }

        public virtual void Visit(CompilationUnitNode node)
        {
        }

        public virtual void Visit(TemplateNode node)
        {
        }

        public virtual void Visit(ContentNode node)
        {
        }

        public virtual void Visit(DirectiveNode node)
        {
        }

        public virtual void Visit(AttributeNode node)
        {
        }

        public virtual void Visit(ExpressionNode node)
        {
        }

        public virtual void Visit(IncludeNode node)
        {
        }

        public virtual void Visit(LineTerminatorNode node)
        {
        }

        public virtual void Visit(MethodBlockNode node)
        {
        }

        public virtual void Visit(MethodBlockContentNode node)
        {
        }

        public virtual void Visit(WhitespaceNode node)
        {
        }

        /// <summary>
        /// Catch-all overload. C# picks overloads at compile time from the argument's static type,
        /// so this runs only when a caller holds the node as ITemplateAstNode.
        /// </summary>
        public virtual void Visit(ITemplateAstNode node)
        {
        }

        /// <summary>
        /// The three category hooks below share the same no-op default. A subclass overrides
        /// whichever grouping it needs.
        /// </summary>
        public virtual void VisitCollapsibleNode(ITemplateAstNode node)
        {
        }

        public virtual void VisitContentNode(ITemplateAstNode node)
        {
        }

        public virtual void VisitNonContentNode(ITemplateAstNode node)
        {
        }
    }
}
