using System.Collections.Generic;
using System.Linq;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser.Visitors
{
	/// <summary>
	/// Collects whitespace to drop around directives and collapsible nodes and runs of adjacent
	/// content to merge, then applies both in ProcessChanges.
	/// </summary>
	internal class CollapseWhitespaceVisitor : TemplateAstVisitorBase
	{
		public CollapseWhitespaceVisitor()
		{
			NodesToRemove = new Queue<ITemplateAstNode>();
			NodesToCombine = new Queue<List<ITemplateAstNode>>();
		}

		public Queue<ITemplateAstNode> NodesToRemove { get; private set; }

		public Queue<List<ITemplateAstNode>> NodesToCombine { get; private set; }

		public override void Visit(TemplateNode node)
		{
			// Only the last directive is used; everything from it back to the first child is
			// scanned.
			int directiveIndex = node.Children.FindLastIndex(child => child is DirectiveNode);
			
			// no directives, return
			if (directiveIndex < 0)
				return;
			
			// remove any whitespace that begins an empty line up to the directive node
			for (int i = directiveIndex ; i >= 0; i--)
			{
				// Every whitespace and line terminator before the last directive is queued, not
				// only those on its lines.
				if (node.Children[i] is WhitespaceNode || node.Children[i] is LineTerminatorNode)
					NodesToRemove.Enqueue(node.Children[i]);
			}

			// remove any ending whitespace after the directives last line
			CollapseLine(node.GetLineNodes(node.Children[directiveIndex].EndPosition.Line + 1));
		}

		/// <summary>
		/// Removes line whitespace only when the lines the node spans hold nothing but collapsible
		/// nodes and whitespace.
		/// </summary>
		public override void VisitCollapsibleNode(ITemplateAstNode node)
		{
			TemplateNode root = node.GetTemplateNode();
			if (root == null)
				return;

			CollapseLine(root.GetLineNodes(node.StartPosition.Line, node.EndPosition.Line));
		}

		private void CollapseLine(List<ITemplateAstNode> lineNodes)
		{
			if (lineNodes == null)
				return;

			// check to ensure this line only has collapsible nodes in it before remove whitespace and line terminators
			bool hasOnlyCollapsableNodes = lineNodes.All(n => n is ICollapsibleNode || n is WhitespaceNode || n is LineTerminatorNode);

			// A line with any real content keeps all its whitespace, so surrounding output is left
			// unchanged.
			if (!hasOnlyCollapsableNodes)
				return;

			// remove whitespace and line terminators
			foreach (var node in lineNodes.FindAll(n => n is WhitespaceNode || n is LineTerminatorNode))
			{
				NodesToRemove.Enqueue(node);
			}
		}

		/// <summary>
		/// Run of consecutive content nodes since the last non-content node; null when no run is
		/// open.
		/// </summary>
		private List<ITemplateAstNode> _lastContentNodes;

		public override void VisitContentNode(ITemplateAstNode node)
		{
			if (_lastContentNodes == null)
				_lastContentNodes = new List<ITemplateAstNode>();
			
			_lastContentNodes.Add(node);
		}

		public override void VisitNonContentNode(ITemplateAstNode node)
		{
			if (_lastContentNodes == null)
				return;
			
			// Single-node runs are not queued, as there is nothing to merge.
			if (_lastContentNodes.Count > 1)
				NodesToCombine.Enqueue(_lastContentNodes);

			_lastContentNodes = null;
		}

		/// <summary>
		/// Changes are held back until the walk ends so the child lists are not altered while being
		/// visited.
		/// </summary>
		public void ProcessChanges()
		{
			// remove nodes
			for(var node = NodesToRemove.Count > 0 ? NodesToRemove.Dequeue() : null; node != null; node = NodesToRemove.Count > 0 ? NodesToRemove.Dequeue() : null)
			{
				// Removal runs before merging, so a group may hold nodes already removed; the
				// IndexOf check below skips such groups.
				node.Remove();
			}

			// combine nodes
			for (var nodeGroup = NodesToCombine.Count > 0 ? NodesToCombine.Dequeue() : null; nodeGroup != null; nodeGroup = NodesToCombine.Count > 0 ? NodesToCombine.Dequeue() : null)
			{
				int firstIndex = nodeGroup[0].Parent.Children.IndexOf(nodeGroup[0]);
				// The group's first node is no longer in its parent, so the group is dropped.
				if (firstIndex < 0)
					continue;

				// For example, contents at offsets 0-3 and 3-7 with values "ab" and "cd" merge
				// into one node spanning 0-7 with value "abcd".
				var node = new ContentNode();
				
				// add node to the ast
				nodeGroup[0].Parent.Children.Insert(firstIndex, node);

				// update node with group information
				for (int i = 0; i < nodeGroup.Count; i++)
				{
					if (i == 0)
						node.StartOffset = nodeGroup[i].StartOffset;

					if (i == nodeGroup.Count - 1)
						node.EndOffset = nodeGroup[i].EndOffset;

					node.Value += nodeGroup[i].Value;

					// remove group node from ast
					nodeGroup[i].Remove();
				}
			}
		}

		public static void Accept(ITemplateAstNode node)
		{
			var visitor = new CollapseWhitespaceVisitor();
			node.Accept(visitor);
			// Visits first, then applies the queued changes in one pass.
			visitor.ProcessChanges();
		}
	}
}
