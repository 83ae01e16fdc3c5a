// Stand-in for the editor framework's parse errors (namespace ActiproSoftware.Text.Parsing).
namespace ActiproSoftware.Text.Parsing
{
	public enum ParseErrorLevel
	{
		Information,
		Warning,
		Error
	}

	public interface IParseError
	{
		IClassificationType ClassificationType { get; }
		string Description { get; }
		ParseErrorLevel Level { get; }
		TextPositionRange PositionRange { get; }
	}
}
