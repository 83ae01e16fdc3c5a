/*
 * Holds the file extensions the engine uses for map, template and project files.
 */
namespace CodeSmith.Engine
{
    public static class EngineConstants
    {
        public const string MapFileExtension = ".csmap";
        public const string TemplateFileExtension = ".cst";
        public const string ProjectFileExtension = ".csp";
    }
}
