// Stand-in for the editor framework's ParseError (namespace ActiproSoftware.Text.Parsing.Implementation).
namespace ActiproSoftware.Text.Parsing.Implementation
{
	/// <summary>
	/// Keeps the given values; ClassificationType always gives null.
	/// </summary>
	public class ParseError : IParseError
	{
		public ParseError(ParseErrorLevel level, string description, TextPositionRange positionRange)
		{
			Level = level;
			Description = description;
			PositionRange = positionRange;
		}

		public IClassificationType ClassificationType => null;
		public string Description { get; }
		public ParseErrorLevel Level { get; }
		public TextPositionRange PositionRange { get; }
	}
}
