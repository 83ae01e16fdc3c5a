/*
 * Serves template content from a string held in memory rather than from disk, setting the path and
 * in-memory flag before the base Refresh runs.
 */
namespace CodeSmith.Engine
{
    public class InMemoryCodeTemplateInfo : CodeTemplateInfo
    {
        private readonly string _content;

        public InMemoryCodeTemplateInfo(string content, string fullPath)
        {
            _content = content;
            _fullPath = fullPath;
            _inMemory = true;

            Refresh();
        }

        public override string GetContent()
        {
            return _content;
        }
    }
}
