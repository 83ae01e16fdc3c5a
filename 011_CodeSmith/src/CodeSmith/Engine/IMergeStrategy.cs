namespace CodeSmith.Engine
{
	/// <summary>
	/// Merges a template's new output into the existing content of its output file. Created by
	/// the generators from a merge type (Util.GetMergeType), set up with the merge's init string,
	/// and handed to CodeTemplate.RenderToFile.
	/// </summary>
	public interface IMergeStrategy
	{
		void Init(string initString);

		/// <summary>The content to write to the output file.</summary>
		string Merge(MergeContext context);
	}
}
