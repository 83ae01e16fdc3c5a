/*
 * Two visitors fill in data on a parsed template tree. PopulateExtraInfoVisitor acts on the
 * TemplateNode. It sets parent links and file paths, splits the text buffer into lines, and gives
 * each node that has offsets a start and end position, adding it to every line it spans.
 * PopulateParseResultVisitor records in a ParseTemplateContext what the template declares. It
 * hands each directive to a processor chosen by the directive's value, and it resolves and checks
 * includes. Its include handling relies on the parent links and file paths that the first visitor
 * sets.
 */
namespace CodeSmith.Engine.Parser.Visitors
{
	using System;

	using ActiproSoftware.Text;
	using ActiproSoftware.Text.Parsing;

	using CodeSmith.Engine.Parser.Ast;
	using CodeSmith.Engine.Processors;

	public class PopulateExtraInfoVisitor : TemplateAstVisitorBase
	{
		public PopulateExtraInfoVisitor(ITextBufferReader reader, String filePath)
		{
			Reader = reader;
			FilePath = filePath;
		}

		public override void Visit(TemplateNode node)
		{
			node.SetParents();

			node.SetFilePath(FilePath);

			PopulateLineNodes(node);
		}

		public static void Accept(ITextBufferReader reader, ITemplateAstNode node, string filePath)
		{
			var visitor = new PopulateExtraInfoVisitor(reader, filePath);
			node.Accept(visitor);
		}

		public void PopulateLineNodes(TemplateNode node)
		{
			node.Lines.Clear();

			var start = 0;

			// Push and Pop save and restore the reader's position around the scan. Each line runs
			// from the previous line's end through its '\n', so "ab\ncd" gives the lines (0,3) and
			// (3,5). An empty buffer gives no lines.
			Reader.Push();
			Reader.Offset = 0;
			while (!Reader.IsAtEnd)
			{
				Reader.ReadThrough('\n');
				var lineinfo = new LineInfo(start, Reader.Offset);
				node.Lines.Add(lineinfo);
				start = Reader.Offset;
			}
			Reader.Pop();

			// Only top-level children are passed in here, and PopulatePosition recurses into the
			// rest.
			foreach (var item in node.Children)
			{
				PopulatePosition(item, node);
			}
		}

		private void PopulatePosition(ITemplateAstNode node, TemplateNode parent)
		{
			if (!node.StartOffset.HasValue || !node.EndOffset.HasValue)
				return;

			if (node.Range.StartOffset < 0)
				return;

			for (int i = _lastIndex; i < parent.Lines.Count; i++)
			{
				LineInfo line = parent.Lines[i];
				TextRange nodeRange = new TextRange(node.StartOffset.Value, node.EndOffset.Value - 1);

				if (!line.Range.IntersectsWith(nodeRange))
					continue;

				line.Nodes.Add(node);

				if (nodeRange.StartOffset >= line.Range.StartOffset && nodeRange.StartOffset <= line.Range.EndOffset)
					node.StartPosition = new TextPosition(i, node.StartOffset.Value - line.Range.StartOffset);

				// The scan stops at the line that holds the node's end. Earlier lines are passed
				// over by the intersection test.
				if (nodeRange.EndOffset >= line.Range.StartOffset && nodeRange.EndOffset <= line.Range.EndOffset)
				{
					node.EndPosition = new TextPosition(i, node.EndOffset.Value - line.Range.StartOffset);
					break;
				}
			}

			foreach (var item in node.Children)
			{
				PopulatePosition(item, parent);
			}

			// The children may have moved _lastIndex forward. It is then set back to this node's
			// end line, so the next sibling's scan starts from there.
			_lastIndex = node.EndPosition.Line;
		}

		public ITextBufferReader Reader { get; private set; }

		public String FilePath { get; private set; }

		private int _lastIndex;
	}

	public class PopulateParseResultVisitor : TemplateAstVisitorBase
	{
		public PopulateParseResultVisitor(ParseTemplateContext context)
		{
			Context = context;
		}

		public ParseTemplateContext Context { get; private set; }

		public override void Visit(DirectiveNode node)
		{
			// A directive whose value has no matching processor is ignored without any report.
			var directiveProcessor = DirectiveProcessorFactory.GetDirectiveProcessor(node.Value);
			if (directiveProcessor != null)
				directiveProcessor.PopulateParseResult(node, Context);
		}

		public override void Visit(IncludeNode node)
		{
			// The include is resolved relative to the directory of the template that contains it.
			var path = node.GetTemplateNode().DirectoryName;

			var fullPath = Context.Host.GetFullPath(path, node.Value);

			// A missing file or an include of the template itself is reported as an error and not
			// recorded.
			if (String.IsNullOrWhiteSpace(fullPath) || !Context.Host.ContentExists(fullPath))
			{
				Context.ReportError(node, String.Format("The specified include can't be found \"{0}\".", fullPath));
				return;
			}

			if (fullPath.Equals(node.FilePath, StringComparison.OrdinalIgnoreCase))
			{
				Context.ReportError(node, String.Format("Template can not include itself \"{0}\".", fullPath));
				return;
			}

			Context.Result.IncludeFiles.Add(fullPath);

			// Every include that is found goes into IncludeFiles. Only includes outside a method
			// block are also added to SubTemplates, as a null placeholder, and each path is added
			// only once.
			if (node.Parent is MethodBlockNode)
				return;

			if (!Context.Result.SubTemplates.ContainsKey(fullPath))
				Context.Result.SubTemplates.Add(fullPath, null);
		}

		public override void Visit(MethodBlockNode node)
		{
			// Each direct child of a non-empty method block is passed to Visit in turn.
			if (!node.HasChildren)
                return;

			foreach (var item in node.Children)
			{
				Visit(item);
			}
		}

		public static void Accept(ParseTemplateContext context, ITemplateAstNode node)
		{
			var visitor = new PopulateParseResultVisitor(context);
			node.Accept(visitor);
		}
	}
}
