/*
 * Exposes a template file's path parts, declared languages, encoding and description, its
 * timestamps, output type, and assembly and file dependencies. It also declares GetContent for the
 * file's text and Refresh.
 */
using System;

namespace CodeSmith.Engine
{
    public interface ICodeTemplateInfo
    {
        string FullPath { get; }

        string FileName { get; }

        string DirectoryName { get; }

        string Language { get; }

        string CodeBehind { get; }

        string TargetLanguage { get; }

        string TemplateEncoding { get; }

        string Description { get; }
        string GetContent();
        
        void Refresh();
        
        DateTime DateCreated { get; }
        DateTime DateModified { get; }
        string CodeSmithVersion { get; }
        CodeTemplateOutputType OutputType { get; }
        string[] AssemblyDependencies { get; }
        string[] FileDependencies { get; }
    }
}
