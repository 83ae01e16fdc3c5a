/*
 * Declares delegate signatures for message output and error reporting (file, warning flag, level,
 * message, line, column), plus three classes with nothing but a public parameterless constructor.
 */
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.IO;

namespace CodeSmith.Engine
{
	public delegate void OutputStringEventHandler(string message);
	public delegate void ErrorEventHandler(string file, bool warning, int level, string message, int line, int column);

	public class MapEntryCollection
	{
		public MapEntryCollection() {}
	}

	public class MapEntry
	{
		public MapEntry() {}
	}
	public class MapUtility
	{
		public MapUtility() {}
	}
}
