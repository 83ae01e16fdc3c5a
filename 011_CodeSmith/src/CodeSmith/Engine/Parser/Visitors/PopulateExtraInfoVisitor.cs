/*
 * Adds position information after parsing. For a template node it links parents, stamps the file
 * path, splits the buffer into lines, then maps each node's offsets onto those lines. Each
 * LineInfo collects the nodes that overlap it, and each node gets its start and end as a line
 * index and column. Nodes are processed in parallel, so additions to the shared line node lists
 * are made under a lock.
 */
using System;
using System.Threading.Tasks;

using ActiproSoftware.Text;

using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Parser.Visitors
{
	public class PopulateExtraInfoVisitor : TemplateAstVisitorBase
	{
		public PopulateExtraInfoVisitor(ITextBufferReader reader)
		{
			Reader = reader;
		}

		public PopulateExtraInfoVisitor(ITextBufferReader reader, string filePath) : this(reader)
		{
			FilePath = filePath;
		}

		public ITextBufferReader Reader { get; private set; }

		public string FilePath { get; private set; }

		private readonly object _lockObject = new object();

		public override void Visit(TemplateNode node)
		{
			node.SetParents();

			node.SetFilePath(FilePath);

			PopulateLineNodes(node);
		}

		public void PopulateLineNodes(TemplateNode node)
		{
			node.Lines.Clear();

			int offset = 0;
			Reader.Push();
			Reader.Offset = 0;
			while (!Reader.IsAtEnd)
			{
				Reader.ReadThrough('\n');

				// Each line starts where the previous one ended, so the lines are contiguous and
				// together cover the whole buffer.
				var line = new LineInfo(offset, Reader.Offset);
				line.Content = Reader.GetSubstring(line.Range.StartOffset, Reader.Offset - line.Range.StartOffset);
				node.Lines.Add(line);

				offset = Reader.Offset;
			}
			Reader.Pop();

			Parallel.ForEach(node.Children, childNode =>
			{
				PopulateNodeExtraInfo(childNode, node);
			});
		}

		private void PopulateNodeExtraInfo(ITemplateAstNode node, TemplateNode templateNode)
		{
			if (!node.StartOffset.HasValue || !node.EndOffset.HasValue)
			{
				return;
			}

			TextRange range = node.Range;
			if (range.StartOffset < 0)
			{
				return;
			}

			for (int i = 0; i < templateNode.Lines.Count; i++)
			{
				var line = templateNode.Lines[i];
				// EndOffset is treated as exclusive, so the inclusive range stops one character
				// before it.
				var textRange = new TextRange(node.StartOffset.Value, node.EndOffset.Value - 1);
				if (line.Range.IntersectsWith(textRange))
				{
					lock (_lockObject)
					{
						line.Nodes.Add(node);
					}

					if (textRange.StartOffset >= line.Range.StartOffset && textRange.StartOffset <= line.Range.EndOffset)
						node.StartPosition = new TextPosition(i, node.StartOffset.Value - line.Range.StartOffset);

					// The scan stops at the line holding the end, so later lines are not checked;
					// nodes with no offsets, or a negative start, are skipped and keep their
					// existing positions.
					if (textRange.EndOffset >= line.Range.StartOffset && textRange.EndOffset <= line.Range.EndOffset)
					{
						node.EndPosition = new TextPosition(i, node.EndOffset.Value - line.Range.StartOffset);
						break;
					}
				}
			}

			Parallel.ForEach(node.Children, childNode =>
			{
				PopulateNodeExtraInfo(childNode, templateNode);
			});
		}

		public static void Accept(ITextBufferReader reader, ITemplateAstNode node)
		{
			var visitor = new PopulateExtraInfoVisitor(reader);
			node.Accept(visitor);
		}

		public static void Accept(ITextBufferReader reader, ITemplateAstNode node, string filePath)
		{
			var visitor = new PopulateExtraInfoVisitor(reader, filePath);
			node.Accept(visitor);
		}
	}
}
