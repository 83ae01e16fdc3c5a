/*
 * Strips whitespace and line-terminator nodes around directives and around lines that hold only
 * collapsible nodes, and can merge runs of adjacent content nodes into one ContentNode. During the
 * walk the visit methods only queue nodes: single nodes in NodesToRemove and content runs in
 * NodesToCombine. ApplyChanges then removes every queued node before it merges any run, so the
 * tree is not changed while it is being walked.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser.Visitors
{
	/// <summary>
	/// Handles collapsing whitespace in a template
	/// </summary>
	/// <remarks>
	/// directives collapse whitespace and everything between script and content collapses whitespace
	/// </remarks>
	internal class CollapseWhitespaceVisitor : TemplateAstVisitorBase
	{
		public CollapseWhitespaceVisitor()
		{
			// Work found during the visit is held here until ApplyChanges runs.
			this.NodesToRemove = new Queue<ITemplateAstNode>();
			this.NodesToCombine = new Queue<List<ITemplateAstNode>>();
		}

		/// <summary>
		/// Gets or sets a value indicating whether combine adjacent content nodes less directives.
		/// </summary>
		/// <value>
		/// <c>true</c> if [combine adjacent content nodes]; otherwise, <c>false</c>.
		/// </value>
		public bool CombineAdjacentContentNodes { get; set; }

		/// <summary>
		/// Gets or sets the nodes to remove.
		/// </summary>
		/// <value>
		/// The nodes to remove.
		/// </value>
		public Queue<ITemplateAstNode> NodesToRemove { get; private set; }

		public Queue<List<ITemplateAstNode>> NodesToCombine { get; private set; }

		public override void Visit(TemplateNode node)
		{
			// The last directive marks the end of the header area; a template with no directive is
			// left alone.
			int index = node.Children.FindLastIndex(x => x is DirectiveNode);

			if (index < 0)
				return;

			// Every whitespace and line terminator from the last directive back to the first child
			// is dropped, so the lines around the directives produce no output.
			for (int i = index; i >= 0; i--)
			{
				if (node.Children[i] is WhitespaceNode || node.Children[i] is LineTerminatorNode)
				{
					NodesToRemove.Enqueue(node.Children[i]);
				}
			}

			// The line just after the last directive is also collapsed, but only if it holds
			// nothing except collapsible nodes and whitespace.
			var lineNodes = node.GetLineNodes(node.Children[index].EndPosition.Line + 1);

			CollapseLineNodes(lineNodes);

			// A final line break is dropped when only collapsible nodes follow it. If it is the
			// very last child, it is kept.
			int lastLineTerminatorIndex = node.Children.FindLastIndex(x => x is LineTerminatorNode);

			if (lastLineTerminatorIndex < 0 || lastLineTerminatorIndex == node.Children.Count - 1)
				return;

			for (int i = lastLineTerminatorIndex + 1; i < node.Children.Count; i++)
			{
				if (!(node.Children[i] is ICollapsibleNode))
					return;
			}

			NodesToRemove.Enqueue(node.Children[lastLineTerminatorIndex]);
		}

		public override void VisitCollapsibleNode(ITemplateAstNode node)
		{
			// A node that is not inside a template has no lines to collapse.
			TemplateNode tn = node.GetTemplateNode();

			if (tn == null)
				return;

			// Uses every line the node spans, so a multi-line block collapses each of its lines.
			List<ITemplateAstNode> lineNodes = tn.GetLineNodes(node.StartPosition.Line, node.EndPosition.Line);

			CollapseLineNodes(lineNodes);
		}

		private void CollapseLineNodes(List<ITemplateAstNode> lineNodes)
		{
			if (lineNodes == null)
				return;

			// One content or other non-collapsible node keeps the whole span, whitespace included.
			if (!lineNodes.All(x => x is ICollapsibleNode || x is WhitespaceNode || x is LineTerminatorNode))
				return;

			foreach (ITemplateAstNode lineNode in lineNodes.FindAll(x => x is WhitespaceNode || x is LineTerminatorNode))
			{
				NodesToRemove.Enqueue(lineNode);
			}
		}

		/// <summary>
		/// Holds the current run of consecutive content nodes. It stays null between runs.
		/// </summary>
		private List<ITemplateAstNode> _textNodes;

		public override void VisitContentNode(ITemplateAstNode node)
		{
			if (!CombineAdjacentContentNodes)
				return;

			if (_textNodes == null)
				_textNodes = new List<ITemplateAstNode>();

			_textNodes.Add(node);
		}

		public override void VisitNonContentNode(ITemplateAstNode node)
		{
			if (!CombineAdjacentContentNodes)
				return;

			if (_textNodes == null) return;

			// A line break closes the run. Its newline is added to the last content node, and the
			// terminator joins the run. Example: content a, content b, then a break gives a run of
			// three, and b gains '\n'.
			if (node is LineTerminatorNode)
			{
				var lastNode = _textNodes.LastOrDefault();
				if (lastNode != null)
					lastNode.Value = lastNode.Value += '\n';

				_textNodes.Add(node);
			}

			// A run of one node needs no merging.
			if (_textNodes.Count > 1)
				NodesToCombine.Enqueue(_textNodes);

			_textNodes = null;
		}

		public void ApplyChanges()
		{
			// Flushes a run that was still open when the walk ended.
			if (_textNodes != null && _textNodes.Count > 1)
				NodesToCombine.Enqueue(_textNodes);

			ITemplateAstNode node = NodesToRemove.Count > 0 ? NodesToRemove.Dequeue() : null;
			while (node != null)
			{
				node.Remove();

				node = NodesToRemove.Count > 0 ? NodesToRemove.Dequeue() : null;
			}

			List<ITemplateAstNode> nodes = NodesToCombine.Count > 0 ? NodesToCombine.Dequeue() : null;

			while (nodes != null)
			{
				// Skips the group if its first node is no longer among its parent's children.
				int index = nodes[0].Parent.Children.IndexOf(nodes[0]);

				if (index >= 0)
				{
					var newNode = new ContentNode();
					// The new node takes the first node's place. Its offsets span from the first
					// node's start to the last node's end, and its value joins all the values in
					// order.
					nodes[0].Parent.Children.Insert(index, newNode);

					for (int i = 0; i < nodes.Count; i++)
					{
						if (i == 0)
							newNode.StartOffset = nodes[i].StartOffset;

						if (i == nodes.Count - 1)
							newNode.EndOffset = nodes[i].EndOffset;

						newNode.Value += nodes[i].Value;

						nodes[i].Remove();
					}
				}

				nodes = NodesToCombine.Count > 0 ? NodesToCombine.Dequeue() : null;
			}
		}

		public static void Accept(ITemplateAstNode rootNode, bool combineAdjacentContent = false)
		{
			var visitor = new CollapseWhitespaceVisitor { CombineAdjacentContentNodes = combineAdjacentContent };

			rootNode.Accept(visitor);

			visitor.ApplyChanges();
		}
	}
}
