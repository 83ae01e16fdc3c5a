/*
 * Records a line's text range, its content and the syntax nodes on it.
 */
using System.Collections.Generic;
using ActiproSoftware.Text;

namespace CodeSmith.Engine.Parser.Ast
{
	public class LineInfo
	{
		public LineInfo(int startOffset, int endOffset)
		{
			// The end is stored one less than given, so (10, 20) becomes 10 to 19.
			Range = new TextRange(startOffset, endOffset - 1);
			Nodes = new List<ITemplateAstNode>();
		}

		public TextRange Range { get; set; }
		public List<ITemplateAstNode> Nodes { get; set; }
		public string Content { get; set; }
	}
}
