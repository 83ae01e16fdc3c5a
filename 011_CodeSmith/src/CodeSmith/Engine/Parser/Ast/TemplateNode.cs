/*
 * Represents a whole parsed template and maps between line indexes, character offsets and the AST
 * nodes on each line. Lines is indexed by zero-based line, and each entry holds that line's text
 * range and nodes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ActiproSoftware.Text;
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser.Ast
{
	public class TemplateNode : AstNodeBase
	{
		public TemplateNode()
		{
			Lines = new List<LineInfo>();
		}

		public string DirectoryName
		{
			get
			{
				if (String.IsNullOrEmpty(FilePath))
					return String.Empty;

				// The trailing backslash stops Path.HasExtension in GetFullPath from reading a
				// dotted directory name as a file name when this value is passed as a base path.
				return Path.GetDirectoryName(FilePath) + "\\";
			}
		}

		public List<LineInfo> Lines
		{
			get;
			private set;
		}

		public List<ITemplateAstNode> GetLineNodes(int startline, int endline)
		{
			if (Lines.Count <= startline)
				return null;

			if (Lines.Count <= endline)
				endline = Lines.Count - 1;

			if (startline > endline)
			{
				int temp = startline;
				startline = endline;
				endline = temp;
			}

			List<ITemplateAstNode> nodes = new List<ITemplateAstNode>();
			for (int i = startline; i <= endline; i++)
				nodes.AddRange(Lines[i].Nodes);

			return nodes;
		}

		public List<ITemplateAstNode> GetLineNodes(int line)
		{
			return GetLineNodes(line, line);
		}

		/// <summary>
		/// Scans the lines in order and returns the first whose range contains the offset, with the
		/// column measured from that line's start offset; returns TextPosition.Empty when no line
		/// matches.
		/// </summary>
		public TextPosition GetPosition(int offset)
		{
			for (int i = 0; i < Lines.Count; i++)
			{
				TextRange range = Lines[i].Range;
				if (range.Contains(offset))
					return new TextPosition(i, offset - Lines[i].Range.StartOffset);
			}

			return TextPosition.Empty;
		}

		public override void Accept(ITemplateAstVisitor visitor)
		{
			// The visitor sees this node before base.Accept runs.
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
}
