/*
 * Contract through which the engine reaches its host. It covers defaults for generated classes
 * (base class, namespace, imports, references) and hooks that receive parse and compile results
 * for post-processing. It also covers path and content lookup, where the basePath overloads take a
 * base to resolve a path against.
 */
using System.Collections.Generic;
using CodeSmith.Engine.Compiler;

namespace CodeSmith.Engine {
    public interface IEngineHost {
        string DefaultBaseClass { get; set; }
        string DefaultNamespace { get; set; }
        ISet<string> DefaultImports { get; set; }
        ISet<AssemblyReference> DefaultReferences { get; set; }
        void PostProcessParseResult(TemplateParseResult templateResult);
        void PostProcessCompileResult(CompileTemplateResult templateResult);
        string GetFileContent(string path);
        string GetFileContent(string basePath, string path);
        string GetFullPath(string path);
        string GetFullPath(string basePath, string path);
        /// <summary>
        /// Text registered in place of files; GetContent serves it before the disk, and
        /// ContentExists finds it.
        /// </summary>
        RegisteredContent RegisteredContent { get; }
        string GetContent(string path, bool useRegisteredContent = true);
        bool ContentExists(string path);
    }
}
