/*
 * Collects what parsing one template produces: the syntax tree, reported errors and warnings, and
 * directive-driven settings such as language, class name, namespace and encoding. It also holds
 * the source files, include files, sub-templates and assembly references the template depends on.
 * The constructor gives every string an empty value and every collection an empty instance.
 * Success and LanguageKind are derived from the stored errors and from Language.
 * GetFileDependencies flattens the dependency sets into a single sequence of paths.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.CodeDom;

using ActiproSoftware.Text;

using CodeSmith.Core.Extensions;
using CodeSmith.Engine.Compiler;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine
{
    public class TemplateParseResult
    {
        public TemplateParseResult()
        {
            this.Errors = new TemplateErrorCollection();
            this.CompilationUnit = new CompilationUnitNode();
            this.TargetLanguage = string.Empty;
            this.ClassName = string.Empty;
            this.Namespace = string.Empty;
            this.Inherits = string.Empty;
            this.Debug = false;
            this.LinePragmas = true;
            this.Description = string.Empty;
            this.NoWarn = string.Empty;
            this.Encoding = string.Empty;
            this.CompilerVersion = string.Empty;
            // The path sets and the sub-template map compare keys ignoring case, so two paths that
            // differ only in letter case count as one entry. The sub-template map is a concurrent
            // dictionary.
            this.SourceFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            this.IncludeFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            this.SubTemplates = new ConcurrentDictionary<string, TemplateParseResult>(StringComparer.InvariantCultureIgnoreCase);
            this.AssemblyReferences = new AssemblyReferenceSet();
            this.OutputType = CodeTemplateOutputType.Normal;
            this.CodeBehind = string.Empty;
            this.FullPath = string.Empty;
            this.Duration = TimeSpan.Zero;
        }

        public bool Success
        {
            // Counts only entries flagged IsError, so a result that holds only warnings still
            // succeeds.
            get { return Errors.Count(e => e.IsError) == 0; }
        }

        private string _language = string.Empty;
        public string Language
        {
            get { return _language; }
            set
            {
                _language = value;
                // Maps the trimmed, lower-cased name to a LanguageKind while keeping the raw
                // value. For example, " VB.NET " becomes "vb.net" and yields VisualBasic. An empty
                // name yields CSharp, and any unlisted name yields Other.
                switch (_language.Trim().ToLower())
                {
                    case "":
                    case "cs":
                    case "csharp":
                    case "c#":
                        LanguageKind = LanguageKind.CSharp;
                        break;
                    case "vb":
                    case "vb.net":
                    case "visual basic":
                    case "visualbasic":
                        LanguageKind = LanguageKind.VisualBasic;
                        break;
                    case "js":
                    case "jscript":
                    case "javascript":
                        LanguageKind = LanguageKind.JavaScript;
                        break;
                    default:
                        LanguageKind = LanguageKind.Other;
                        break;
                }
            }
        }

        public TemplateErrorCollection Errors { get; protected set; }

        public CompilationUnitNode CompilationUnit { get; set; }

        /// <summary>
        /// Assigned by the Language setter, and otherwise only by this class or its subclasses.
        /// </summary>
        public LanguageKind LanguageKind { get; protected set; }

        public string TargetLanguage { get; set; }

        public string ClassName { get; set; }

        public string Namespace { get; set; }

        public string Inherits { get; set; }

        public bool Debug { get; set; }

        public bool LinePragmas { get; set; }

        public string Description { get; set; }

        public string NoWarn { get; set; }

        public string Encoding { get; set; }

        public string CompilerVersion { get; set; }

        public ISet<string> SourceFiles { get; protected set; }

        public ISet<string> IncludeFiles { get; protected set; }

        public IDictionary<string, TemplateParseResult> SubTemplates { get; protected set; }

        public AssemblyReferenceSet AssemblyReferences { get; protected set; }

        public CodeTemplateOutputType OutputType { get; set; }

        public string CodeBehind { get; set; }

        public string FullPath { get; set; }

        public TimeSpan Duration { get; set; }

        public ITextSnapshot Snapshot { get; set; }

        /// <summary>
        /// Yields paths lazily in a fixed order: the template's own FullPath even when it is empty,
        /// then source files, include files and sub-templates, and last the assemblies that are not
        /// in the global assembly cache.
        /// </summary>
        public IEnumerable<string> GetFileDependencies()
        {
            // make sure to add the root file whether its name is blank or not..
            yield return FullPath;

            foreach (string file in SourceFiles)
                yield return file;

            // Includes that are also sub-template keys are skipped here, because the sub-template
            // loop below yields them.
            foreach (string include in IncludeFiles.Where(i => !SubTemplates.ContainsKey(i)))
                yield return include;

            foreach (string subTemplate in SubTemplates.Keys)
                yield return subTemplate;

            // only track dependencies for dynamic assemblies
            foreach (AssemblyReference reference in AssemblyReferences)
                if (!reference.GlobalAssemblyCache)
                    yield return reference.FullPath;
        }
    }
}
