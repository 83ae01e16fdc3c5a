// Stand-in for the editor framework's ParseRequest (namespace ActiproSoftware.Text.Parsing.Implementation):
// what to parse (a reader over the text) under which key (usually the file path). The language or
// parser and the target only say who asks; the caller runs the parser itself.
using ActiproSoftware.Text.Implementation;

namespace ActiproSoftware.Text.Parsing.Implementation
{
	public class ParseRequest : IParseRequest
	{
		public ParseRequest(string sourceKey, ITextBufferReader textBufferReader, ISyntaxLanguage language, IParseTarget parseTarget)
		{
			SourceKey = sourceKey;
			TextBufferReader = textBufferReader;
		}

		public ParseRequest(string sourceKey, ITextBufferReader textBufferReader, IParser parser, IParseTarget parseTarget)
		{
			SourceKey = sourceKey;
			TextBufferReader = textBufferReader;
		}

		public string SourceKey { get; }
		public ITextBufferReader TextBufferReader { get; }
		public TextSnapshot Snapshot { get; set; }
	}
}
