/*
 * Template syntax-tree node built on Actipro's IAstNode. It links to its parent and children and
 * carries its file path, start and end positions, and text range. It supports range-intersection
 * queries, descendant enumeration, visitor dispatch through Accept, and removal.
 * ExtendedProperties holds extra per-node data keyed by name.
 */
using System.Collections.Generic;

using ActiproSoftware.Text.Parsing;

using CodeSmith.Engine.Parser.Visitors;
using ActiproSoftware.Text;

namespace CodeSmith.Engine.Parser.Ast
{
    public interface ITemplateAstNode : IAstNode, IEnumerable<ITemplateAstNode>
    {
        string FilePath { get; set; }
        ITemplateAstNode Parent { get; set; }

        TextPosition StartPosition { get; set; }
        TextPosition EndPosition { get; set; }

        List<ITemplateAstNode> Children { get; }

        TextRange Range { get; set; }

        TemplateNode GetTemplateNode();

        bool IntersectsWith(TextRange range);

        Dictionary<string, object> ExtendedProperties { get; }

        IEnumerable<ITemplateAstNode> DescendantsAndSelf();

        IEnumerable<ITemplateAstNode> Descendants();

        List<ITemplateAstNode> FindIntersectingNodes(TextRange range);

        void Accept(ITemplateAstVisitor visitor);

        void Remove();
    }
}
