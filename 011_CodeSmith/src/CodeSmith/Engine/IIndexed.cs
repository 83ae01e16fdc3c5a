/*
 * Gives an object a settable integer Index.
 */
namespace CodeSmith.Engine
{
	public interface IIndexed
	{
		int Index { get; set; }
	}
}
