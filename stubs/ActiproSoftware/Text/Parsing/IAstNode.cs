// Stand-in for the editor framework's syntax tree node contract (namespace
// ActiproSoftware.Text.Parsing). Offsets are those of the parsed text; the end offset is exclusive.
using System.Collections.Generic;

namespace ActiproSoftware.Text.Parsing
{
	public interface IAstNode
	{
		int Id { get; }
		IAstNode Parent { get; set; }
		IList<IAstNode> Children { get; }
		int? StartOffset { get; set; }
		int? EndOffset { get; set; }
		string Value { get; set; }
		bool Contains(int offset);
		IAstNode FindChildNode(int offset);
		IAstNode FindDescendantNode(int offset);
		string ToTreeString(int indentLevel);
	}
}
