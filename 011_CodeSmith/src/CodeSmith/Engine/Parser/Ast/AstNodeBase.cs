/*
 * Base class for every node in the template syntax tree. It holds the child list, the parent link,
 * the source offsets and the range and length derived from them. Offset lookups, intersection
 * queries and descendant walks all run through the child lists, while Remove and GetTemplateNode
 * follow Parent links upward. Parent links are not set while children are added, so SetParents has
 * to run on a built tree before upward navigation works. Accept drives visitors through the tree
 * in pre-order.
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
	public abstract class AstNodeBase : IEnumerable<ITemplateAstNode>, IAstNode, ITemplateAstNode
	{
		private ITemplateAstNode _parent;
		private int _id;
		/// <summary>
		/// Null until the Children getter is first read. HasChildren and FindChildNode read the
		/// field directly so they never allocate a list.
		/// </summary>
		protected List<ITemplateAstNode> _children;
		private int? _startOffset;
		private int? _endOffset;
		private TextRange _range;
		private int _length;
		private TextPosition _startPosition;
		private TextPosition _endPosition;

		public string FilePath { get; set; }

		public ITemplateAstNode Parent
		{
			get => _parent;
			set => _parent = value;
		}

		IAstNode IAstNode.Parent {
			get => Parent;
			set => Parent = value as ITemplateAstNode;
		}

		public int Id
		{
			get => _id;
			set => _id = value;
		}
		
		public void Remove()
		{
			// Requires Parent to be set, for example by SetParents; a node without a parent cannot
			// remove itself.
			Parent.Children.Remove(this);
		}

		/// <summary>
		/// Builds a new list on each call, so adding to or removing from it leaves the node's own
		/// children unchanged.
		/// </summary>
		IList<IAstNode> IAstNode.Children => Children.Cast<IAstNode>().ToList();

		public List<ITemplateAstNode> Children
		{
			get
			{
				if (_children == null)
				{
					_children = new List<ITemplateAstNode>();
				}

				return _children;
			}
		}

		/// <summary>
		/// Descends one level at a time through the first child containing the offset and returns
		/// the deepest such node. It returns null if no direct child contains the offset. A leaf
		/// returns null from its own lookup, so the ?? falls back to that leaf.
		/// </summary>
		public IAstNode FindDescendantNode(int offset)
		{
			var node = FindChildNode(offset);
			return node?.FindDescendantNode(offset) ?? node;
		}

		public bool HasChildren => _children != null && _children.Count > 0;

		public int? StartOffset
		{
			get => _startOffset;
			set
			{
				_startOffset = value;
				UpdateRange();
			}
		}

		public int? EndOffset
		{
			get => _endOffset;
			set
			{
				_endOffset = value;
				UpdateRange();
			}
		}

		public TextRange Range
		{
			get => _range; 
			set => _range = value;
		}

		public int Length
		{
			get => _length;
			set => _length = value;
		}

		public TextPosition StartPosition
		{
			get => _startPosition;
			set => _startPosition = value;
		}

		public TextPosition EndPosition
		{
			get => _endPosition;
			set => _endPosition = value;
		}

		/// <summary>
		/// Runs on every offset assignment. If either offset is missing, the range becomes Deleted
		/// and the length 0. With start 5 and end 12, the length is 7.
		/// </summary>
		private void UpdateRange()
		{
			if (StartOffset.HasValue && EndOffset.HasValue)
			{
				Range = new TextRange(StartOffset.Value, EndOffset.Value);
				Length = EndOffset.Value - StartOffset.Value;
				return;
			}

			Range = TextRange.Deleted;
			Length = 0;
		}

		IAstNode IAstNode.FindChildNode(int offset) => FindChildNode(offset);

		/// <summary>
		/// Children are tested in list order, so when ranges overlap the earliest child wins.
		/// </summary>
		public ITemplateAstNode FindChildNode(int offset)
		{
			if (_children != null)
			{
				foreach (var node in Children)
				{
					if (node.Contains(offset))
					{
						return node;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Returns this node if it is a TemplateNode, otherwise the nearest TemplateNode ancestor,
		/// or null. It relies on Parent links.
		/// </summary>
		public TemplateNode GetTemplateNode()
		{
			if (this is TemplateNode)
			{
				return this as TemplateNode;
			}

			ITemplateAstNode node = this;

			for (; node.Parent != null; node = node.Parent)
			{
				if (node.Parent is TemplateNode)
				{
					return node.Parent as TemplateNode;
				}
			}

			return null;
		}

		public IEnumerable<ITemplateAstNode> Descendants()
		{
			foreach (var node in Descendants(this))
			{
				yield return node;
			}
		}

		/// <summary>
		/// Yields in pre-order and leaves out the starting node itself. It recurses through
		/// DescendantsAndSelf for each child.
		/// </summary>
		private IEnumerable<ITemplateAstNode> Descendants(ITemplateAstNode node)
		{
			if (node.Children != null)
			{
				foreach (var item in node.Children)
				{
					foreach (var subItem in DescendantsAndSelf(item))
					{
						yield return subItem;
					}
				}
			}
		}

		public IEnumerable<ITemplateAstNode> DescendantsAndSelf()
		{
			foreach (var node in DescendantsAndSelf(this))
			{
				yield return node;
			}
		}

		private IEnumerable<ITemplateAstNode> DescendantsAndSelf(ITemplateAstNode node)
		{
			yield return node;
			foreach (var item in Descendants(node))
			{
				yield return item;
			}
		}

		/// <summary>
		/// Only direct children are tested; deeper nodes are not searched.
		/// </summary>
		public List<ITemplateAstNode> FindIntersectingNodes(TextRange range)
		{
			var intersectedNodes = new List<ITemplateAstNode>();
			for (int i = 0; i < Children.Count; i++)
			{
				if (Children[i].IntersectsWith(range))
				{
					intersectedNodes.Add(Children[i]);
				}
			}
			return intersectedNodes;
		}

		/// <summary>
		/// The interval is half-open: start is inclusive, end is exclusive, and a missing end means
		/// open-ended. With 10 to 20, offset 19 matches and offset 20 does not. With no start,
		/// nothing matches.
		/// </summary>
		public bool Contains(int offset)
		{
			if (StartOffset.HasValue 
			    && offset >= StartOffset.Value 
			    && (!EndOffset.HasValue || offset < EndOffset.Value))
			{
				return true;
			}

			return false;
		}

		public virtual IEnumerator<ITemplateAstNode> GetEnumerator()
		{
			if (Children != null)
			{
				foreach (var node in Children)
				{
					yield return node;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

		/// <summary>
		/// Uses Range, which stays Deleted until both offsets are set, unless Range is assigned
		/// directly.
		/// </summary>
		public bool IntersectsWith(TextRange range)
		{
			return Range.IntersectsWith(range);
		}

		public Dictionary<string, object> ExtendedProperties { get; private set; } = new Dictionary<string, object>();

		public override string ToString()
		{
			var output = new StringBuilder();
			output.Append(GetType().Name);

			if (HasChildren)
			{
				output.Append(" [");
				var count = _children != null ? _children.Count : 0;
				output.Append(count);
				output.Append(count == 1 ? " child" : " children");
				output.Append("]");
			}

			if (StartOffset.HasValue)
			{
				output.Append(" (");
				output.Append(StartOffset.Value);
				if (EndOffset.HasValue)
				{
					output.Append("-");
					output.Append(EndOffset.Value);
				}
				output.Append(")");
			}

			output.AppendLine();

			if (!string.IsNullOrEmpty(Value))
			{
				output.Append("  ");
				output.AppendLine(Value);
			}

			return output.ToString();
		}

		/// <summary>
		/// Prints tab indentation, then Value, then the children nested inside brackets. A leaf
		/// prints as Value followed by "[]".
		/// </summary>
		public virtual string ToTreeString(int indentLevel)
		{
			var output = new StringBuilder();
			output.Append(new String('\t', indentLevel));
			output.Append(Value);

			if (HasChildren)
			{
				output.AppendLine("[");
				foreach (var node in Children)
				{
					if (node != null)
					{
						output.Append(node.ToTreeString(indentLevel + 1));
					}
				}

				output.Append(new String('\t', indentLevel));
			}
			else
			{
				output.Append("[");
			}
			output.Append("]");
			output.AppendLine();

			return output.ToString();
		}

		public virtual string Value { get; set; }

		/// <summary>
		/// Calls run in a fixed order: Visit, then VisitCollapsibleNode, then either the content or
		/// the non-content callback, then each non-null child recursively.
		/// </summary>
		public virtual void Accept(ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			if (this is ICollapsibleNode)
			{
				visitor.VisitCollapsibleNode(this);
			}

			if (!(this is ContentNode || this is WhitespaceNode))
			{
				visitor.VisitNonContentNode(this);
			}
			else
			{
				visitor.VisitContentNode(this);
			}

			foreach (var node in this)
			{
				if (node != null)
				{
					node.Accept(visitor);
				}
			}
		}

		public void SetParents()
		{
			SetParents(this);
		}

		/// <summary>
		/// Sets Parent on every node below the given one, recursively. Call it after the tree is
		/// built.
		/// </summary>
		public static void SetParents(ITemplateAstNode node)
		{
			foreach (var child in node.Children)
			{
				child.Parent = node;
				SetParents(child);
			}
		}

		public void SetFilePath(string filePath)
		{
			SetFilePath(this, filePath);
		}

		/// <summary>
		/// Assigns the path to the node and to its whole subtree.
		/// </summary>
		public static void SetFilePath(ITemplateAstNode node, string filePath)
		{
			node.FilePath = filePath;
			foreach (var child in node.Children)
			{
				child.FilePath = filePath;
				SetFilePath(child, filePath);
			}
		}
	}
}
