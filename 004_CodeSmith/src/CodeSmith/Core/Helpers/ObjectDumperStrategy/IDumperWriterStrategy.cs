/*
 * Strategy interface with one method, Write, that accepts any object.
 */
namespace CodeSmith.Core.Helpers.ObjectDumperStrategy
{
	internal interface IDumperWriterStrategy
	{
		void Write(object o);
	}
}
