/*
 * Defines the node types of a parsed template's syntax tree. Each node's Accept first hands the
 * node to the visitor's matching Visit overload and then defers to the base class. TemplateNode
 * also holds a table of LineInfo entries, filled by PopulateExtraInfoVisitor. The table maps
 * character offsets to line and column positions and lets callers fetch the nodes that touch a
 * span of lines.
 */
namespace CodeSmith.Engine.Parser.Ast
{
	using System;
	using System.Collections.Generic;
	using System.IO;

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
				// With no file path the result is empty. Otherwise a backslash is appended to the
				// directory, so C:\t\a.cst gives C:\t\ and a bare file name gives just a
				// backslash.
				if (string.IsNullOrEmpty(FilePath))
					return string.Empty;

				return Path.GetDirectoryName(FilePath) + "\\";
			}
		}

		public List<LineInfo> Lines { get; private set; }

		public List<ITemplateAstNode> GetLineNodes(Int32 startline, Int32 endline)
		{
			if (Lines.Count <= startline)
				return null;

			if (Lines.Count <= endline)
				endline = Lines.Count - 1;

			if (startline > endline)
			{
				var x = startline;
				startline = endline;
				endline = x;
			}

			var nodes = new List<ITemplateAstNode>();
			for (var i = startline; i <= endline; i++)
			{
				nodes.AddRange(Lines[i].Nodes);
			}

			return nodes;
		}

		public List<ITemplateAstNode> GetLineNodes(Int32 line)
		{
			return GetLineNodes(line, line);
		}

		/// <summary>
		/// Lines are scanned from the top, and the first line whose range contains the offset wins.
		/// The column is the offset minus that line's start offset. TextPosition.Empty is returned
		/// when no line matches, which includes the case where Lines has not been filled yet.
		/// </summary>
		public ActiproSoftware.Text.TextPosition GetPosition(Int32 offset)
		{
			for (var i = 0; i < Lines.Count; i++)
			{
				if (!Lines[i].Range.Contains(offset))
					continue;

				return new ActiproSoftware.Text.TextPosition(i, offset - Lines[i].Range.StartOffset);
			}

			return ActiproSoftware.Text.TextPosition.Empty;
		}

		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}

	public class AttributeNode : AstNodeBase, ITemplateAstNode, ICollapsibleNode
	{
		public String Name { get; set; }

		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}

		public override string Value
		{
			
			get
			{
				return base.Value;
			}
			// Doubled quotes in the stored value collapse to one, so a""b is stored as a"b. Null
			// and empty values are stored unchanged.
			set
			{
				base.Value = !String.IsNullOrEmpty(value) ? value.Replace("\"\"", "\"") : value;
			}
		}
	}

	public class CodeBlockNode : AstNodeBase, ITemplateAstNode, ICollapsibleNode
	{
		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
	public class CommentNode : AstNodeBase, ITemplateAstNode, ICollapsibleNode
	{
		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}

		public override string Value
		{
			// The text is rebuilt on every read by joining the children's values in order. The
			// foreach casts each child, so every child must be a CommentContentNode.
			get
			{
				var sb = new System.Text.StringBuilder();

				foreach (CommentContentNode child in Children)
				{
					sb.Append(child.Value);
				}

				return sb.ToString();
			}
		}
	}
	public class CompilationUnitNode : AstNodeBase, ITemplateAstNode, ICollapsibleNode
	{
		public TemplateNode Template { get; set; }

		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}

		/// <summary>
		/// Enumerating a compilation unit yields only its Template, or nothing when Template is
		/// null.
		/// </summary>
		public override IEnumerator<ITemplateAstNode> GetEnumerator()
		{
			if (Template != null)
				yield return Template;
		}
	}
	public class ContentNode : AstNodeBase
	{
		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
	public class DirectiveNode : AstNodeBase, ITemplateAstNode, ICollapsibleNode
	{
		public DirectiveNode()
		{
			Attributes = new List<AttributeNode>();
		}

		public List<AttributeNode> Attributes { get; set; }

		/// <summary>
		/// Keys are trimmed names compared without regard to case. Null attributes and blank names
		/// are skipped. For duplicate names the first wins, so Language="C#" followed by
		/// language="VB" gives a single entry holding C#.
		/// </summary>
		public Dictionary<string, string> GetAttributesAsDictionary()
		{
			var dict = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var attribute in Attributes)
			{
				if (attribute == null || string.IsNullOrWhiteSpace(attribute.Name))
					continue;

				var key = attribute.Name.Trim();
				
				if (dict.ContainsKey(key))
					continue;

				dict.Add(key, attribute.Value);
			}
			return dict;
		}

		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}

		/// <summary>
		/// Enumerating a directive yields its Attributes in list order.
		/// </summary>
		public override IEnumerator<ITemplateAstNode> GetEnumerator()
		{
			foreach (var item in Attributes)
			{
				yield return item;
			}
		}
	}
	public class ExpressionNode : AstNodeBase
	{
		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
	public class IncludeNode : AstNodeBase, ITemplateAstNode, ICollapsibleNode
	{
		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
    public class LineTerminatorNode : AstNodeBase
    {
        public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
        {
            visitor.Visit(this);

            base.Accept(visitor);
        }
    }
    public class MethodBlockContentNode : AstNodeBase, ITemplateAstNode, ICollapsibleNode
	{
		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
	public class MethodBlockNode : AstNodeBase, ITemplateAstNode, ICollapsibleNode
	{
		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
	public class WhitespaceNode : AstNodeBase
	{
		public override void Accept(CodeSmith.Engine.Parser.Visitors.ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);

			base.Accept(visitor);
		}
	}
}
