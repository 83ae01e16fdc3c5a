namespace CodeSmith.Engine.Parser.Ast
{
	/// <summary>
	/// Marks the nodes (directives, code, comments, script blocks, includes) whose lines add no
	/// whitespace to the output when nothing else stands on them.
	/// </summary>
	public interface ICollapsibleNode
	{
	}
}
