namespace CodeSmith.Engine
{
    /// <summary>
    /// Represents metadata about a code template.
    /// </summary>
    public class InMemoryCodeTemplateInfo : CodeTemplateInfo
    {
        private string _content;

        /// <summary>
		/// Initializes a new instance of the <see cref="InMemoryCodeTemplateInfo"/> class.
		/// </summary>
		/// <param name="content">The content of the template.</param>
		/// <param name="fullPath">The full path to the template file.</param>
        public InMemoryCodeTemplateInfo(string content, string fullPath)
        {
            // The content must be stored before Refresh runs, because Refresh may read it through
            // GetContent.
            _content = content;
            _fullPath = fullPath;
            // Marks this template as having no backing file, even though fullPath is set.
            _inMemory = true;

            // Refresh runs last so that it sees the content, path and in-memory flag already set.
            Refresh();
        }

        public override string GetContent()
        {
            // Returns the text held in memory, never reading from fullPath.
            return _content;
        }
    }
}
