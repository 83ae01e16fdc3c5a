/*
 * Base for every template syntax tree node: it holds the child list, parent link, source offsets
 * and a bag of extra properties, and supplies search, traversal and debug printing. Setting
 * StartOffset or EndOffset recomputes Range and Length, which Contains, FindChildNode and
 * IntersectsWith then rely on. Accept walks a visitor over the node and then over its children
 * through the node's own enumerator, so subclasses can reorder or filter traversal by overriding
 * GetEnumerator. SetParents and SetFilePath push parent links and the file path down the whole
 * subtree recursively.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser.Ast
{
    public abstract class AstNodeBase : ITemplateAstNode
    {
        /// <summary>
        /// Created on first access to Children. HasChildren reads the field directly, so checking
        /// it never allocates.
        /// </summary>
        protected List<ITemplateAstNode> _children;

        private int? _startOffset;
        private int? _endOffset;

        protected AstNodeBase()
        {
            ExtendedProperties = new Dictionary<string, object>();
        }

        public string FilePath { get; set; }
        public ITemplateAstNode Parent { get; set; }

        IAstNode IAstNode.Parent
        {
            get { return Parent; }
            // A parent that is not an ITemplateAstNode is stored as null.
            set { Parent = value as ITemplateAstNode; }
        }

        public int Id { get; set; }

        public void Remove()
        {
            // Needs a parent; on a root node this throws.
            Parent.Children.Remove(this);
        }

        IList<IAstNode> IAstNode.Children
        {
            // Returns a fresh copy, so adding to or removing from it does not change the node.
            get { return Children.Cast<IAstNode>().ToList(); }
        }

        public List<ITemplateAstNode> Children
        {
            get
            {
                if (_children == null)
                    _children = new List<ITemplateAstNode>();

                return _children;
            }
        }

        public IAstNode FindDescendantNode(int offset)
        {
            // Descends through the first child that contains the offset at each level and returns
            // the deepest match, or null when no direct child contains it.
            ITemplateAstNode node = FindChildNode(offset);

            if (node != null)
            {
                IAstNode descendant = node.FindDescendantNode(offset);
                return descendant ?? node;
            }

            return null;
        }

        public bool HasChildren
        {
            get { return _children != null && _children.Count > 0; }
        }

        public int? StartOffset
        {
            get { return _startOffset; }
            set
            {
                _startOffset = value;
                UpdateOffsets();
            }
        }

        public int? EndOffset
        {
            get { return _endOffset; }
            set
            {
                _endOffset = value;
                UpdateOffsets();
            }
        }

        public TextRange Range { get; set; }
        public int Length { get; set; }
        public TextPosition StartPosition { get; set; }
        public TextPosition EndPosition { get; set; }

        private void UpdateOffsets()
        {
            // If either end is missing, the node counts as having no range. For example, start 10
            // and end 25 give a range of length 15.
            if (StartOffset == null || EndOffset == null)
            {
                Range = TextRange.Deleted;
                Length = 0;
            }
            else
            {
                Range = new TextRange(StartOffset.Value, EndOffset.Value);
                Length = EndOffset.Value - StartOffset.Value;
            }
        }

        IAstNode IAstNode.FindChildNode(int offset)
        {
            return FindChildNode(offset);
        }

        public ITemplateAstNode FindChildNode(int offset)
        {
            if (_children != null)
            {
                foreach (var node in Children)
                {
                    if (node.Contains(offset))
                        return node;
                }
            }

            return null;
        }

        public TemplateNode GetTemplateNode()
        {
            if (this is TemplateNode)
                return this as TemplateNode;

            // Walks up the parent links and returns the nearest TemplateNode ancestor, or null for
            // a detached node.
            for (ITemplateAstNode node = this; node.Parent != null; node = node.Parent)
            {
                if (node.Parent is TemplateNode)
                    return node.Parent as TemplateNode;
            }

            return null;
        }

        public IEnumerable<ITemplateAstNode> Descendants()
        {
            foreach(var node in Descendants(this))
                yield return node;
        }

        /// <summary>
        /// Leaves out the node itself. DescendantsAndSelf yields in pre-order, each parent before
        /// its children.
        /// </summary>
        private IEnumerable<ITemplateAstNode> Descendants(ITemplateAstNode node)
        {
            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    foreach (var n in this.DescendantsAndSelf(child))
                        yield return n;
                }
            }
        }

        public IEnumerable<ITemplateAstNode> DescendantsAndSelf()
        {
            foreach(var node in DescendantsAndSelf(this))
                yield return node;
        }

        private IEnumerable<ITemplateAstNode> DescendantsAndSelf(ITemplateAstNode node)
        {
            yield return node;

            if (node.Children != null)
            {
                foreach (var child in node.Children)
                {
                    foreach (var d in this.DescendantsAndSelf(child))
                        yield return d;
                }
            }
        }

        public List<ITemplateAstNode> FindIntersectingNodes(TextRange range)
        {
            // Only direct children are tested, not deeper descendants.
            var result = new List<ITemplateAstNode>();

            for (var i = 0; i < Children.Count; i++)
            {
                if (Children[i].IntersectsWith(range))
                    result.Add(Children[i]);
            }

            return result;
        }

        public bool Contains(int offset)
        {
            // The range is half-open: a node spanning 10 to 25 contains 10 through 24. With no end
            // it contains everything from its start, and with no start it contains nothing.
            if (StartOffset != null && offset >= StartOffset.Value && (EndOffset == null || offset < EndOffset.Value))
                return true;

            return false;
        }

        /// <summary>
        /// Accept enumerates through this method, so an override here changes which children a
        /// visitor reaches and in what order.
        /// </summary>
        public virtual IEnumerator<ITemplateAstNode> GetEnumerator()
        {
            IEnumerator<ITemplateAstNode> childEnumerator = Children.GetEnumerator();

            if (childEnumerator != null)
            {
                while (childEnumerator.MoveNext())
                    yield return childEnumerator.Current;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        public bool IntersectsWith(TextRange range)
        {
            return Range.IntersectsWith(range);
        }

        public Dictionary<string, object> ExtendedProperties { get; private set; }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // For example, a node with two children at 10 to 25 prints "TypeName [2 children]
            // (10-25)", then its value on its own indented line if the value is not empty.
            builder.Append(GetType().Name);

            if (HasChildren)
            {
                builder.Append(" [");
                var length = _children != null ? _children.Count : 0;
                builder.Append(length);

                builder.Append(length == 1 ? " child" : " children");
                builder.Append("]");
            }

            if (StartOffset != null)
            {
                builder.Append(" (");
                builder.Append(StartOffset.Value);

                if (EndOffset != null)
                {
                    builder.Append("-");
                    builder.Append(EndOffset.Value);
                }

                builder.Append(")");
            }

            builder.AppendLine();

            if (!string.IsNullOrEmpty(Value))
            {
                builder.Append("  ");
                builder.AppendLine(Value);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Prints the value, then its children one tab deeper inside brackets. A leaf at level 1
        /// becomes a tab, its value and "[]".
        /// </summary>
        public virtual string ToTreeString(int indentLevel)
        {
            var builder = new StringBuilder();
            builder.Append(new string('\t', indentLevel));

            builder.Append(Value);

            if (HasChildren)
            {
                builder.AppendLine("[");
                foreach (var childNode in Children)
                {
                    if (childNode != null)
                        builder.Append(childNode.ToTreeString(indentLevel + 1));
                }

                builder.Append(new string('\t', indentLevel));
            }
            else
            {
                builder.Append("[");
            }

            builder.Append("]");
            builder.AppendLine();

            return builder.ToString();
        }

        public virtual string Value { get; set; }

        public virtual void Accept(ITemplateAstVisitor visitor)
        {
            // Each node is handled in this order: the general Visit, then the collapsible hook,
            // then either the content or the non-content hook, then its children depth-first. Null
            // children are skipped.
            visitor.Visit(this);

            if (this is ICollapsibleNode) visitor.VisitCollapsibleNode(this);
            if (this is ContentNode || this is WhitespaceNode) visitor.VisitContentNode(this);
            else visitor.VisitNonContentNode(this);

            // recursively visit
            foreach (var childNode in this)
            {
                if (childNode != null)
                    childNode.Accept(visitor);
            }
        }

        public void SetParents()
        {
            SetParents(this);
        }

        /// <summary>
        /// Overwrites the parent of every descendant, so it can be run again after the tree
        /// changes.
        /// </summary>
        public static void SetParents(ITemplateAstNode node)
        {
            foreach (var childNode in node.Children)
            {
                childNode.Parent = node;
                SetParents(childNode);
            }
        }

        public void SetFilePath(string filePath)
        {
            SetFilePath(this, filePath);
        }

        /// <summary>
        /// Each child gets the path both here and in its own recursive call, and every node ends up
        /// with the same path.
        /// </summary>
        public static void SetFilePath(ITemplateAstNode node, string filePath)
        {
            node.FilePath = filePath;
            foreach (ITemplateAstNode childNode in node.Children)
            {
                childNode.FilePath = filePath;
                SetFilePath(childNode, filePath);
            }
        }
    }
}
