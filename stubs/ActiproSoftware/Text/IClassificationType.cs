// Stand-in for the editor framework's classification types (namespace ActiproSoftware.Text): named
// kinds of text that a lexer state or pattern is tagged with.
using System.Collections.Generic;

namespace ActiproSoftware.Text
{
	public interface IClassificationType
	{
		string Key { get; }
		string Description { get; }
	}

	public interface IClassificationTypeRegistry : IEnumerable<IClassificationType>
	{
	}
}
