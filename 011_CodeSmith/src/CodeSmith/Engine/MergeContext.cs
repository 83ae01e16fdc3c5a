/*
 * An immutable bundle, set once in the constructor, of a template, its output file, and the source
 * and output content strings, handed together to merge code.
 */
namespace CodeSmith.Engine
{
	public class MergeContext
	{
		public MergeContext(CodeTemplate template, OutputFile outputFile, string sourceContent, string outputContent)
		{
			Template = template;
			OutputFile = outputFile;
			SourceContent = sourceContent;
			OutputContent = outputContent;
		}

		public CodeTemplate Template { get; private set; }

		public OutputFile OutputFile { get; private set; }

		public string OutputContent { get; private set; }

		public string SourceContent { get; private set; }
	}
}
