using System;
using System.Diagnostics.CodeAnalysis;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using ActiproSoftware.Text;

using CodeSmith.Engine.Compiler;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Holds the directives, settings and dependent files collected while parsing one template,
    /// plus the results for its sub-templates.
    /// </summary>
    public class TemplateParseResult
    {
        public TemplateParseResult()
        {
            Errors = new TemplateErrorCollection();
            CompilationUnit = new CompilationUnitNode();
            TargetLanguage = string.Empty;
            ClassName = string.Empty;
            Namespace = string.Empty;
            Inherits = string.Empty;
            Debug = false;
            LinePragmas = true;
            Description = string.Empty;
            NoWarn = string.Empty;
            Encoding = string.Empty;
            CompilerVersion = string.Empty;
            // All path sets use a case-insensitive comparer, so paths that differ only in case are
            // stored once.
            SourceXSDFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            SourceFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            IncludeFiles = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
            // Uses the same comparer as IncludeFiles, which SubtemplateNotContained relies on to
            // spot include files that are also sub-templates.
            SubTemplates = new ConcurrentDictionary<string, TemplateParseResult>(StringComparer.InvariantCultureIgnoreCase);
            AssemblyReferences = new AssemblyReferenceSet();
            OutputType = CodeTemplateOutputType.Normal;
            CodeBehind = string.Empty;
            FullPath = string.Empty;
            Duration = TimeSpan.Zero;
            ParseStack = new Stack<string>();
        }

        internal Stack<string> ParseStack { get; private set; }

        /// <summary>
        /// Warnings do not affect the outcome. A result with no entries counts as successful.
        /// </summary>
        public bool Success
        {
            // Same check as Errors.HasErrors.
            get { return Errors.Count(templateError => templateError.IsError) == 0; }
        }

        private string language = string.Empty;
        /// <summary>
        /// Setting this also updates LanguageKind. The value must not be null, because Trim is
        /// called on it. Matching ignores case and surrounding spaces, so " C# " becomes "c#" and
        /// maps to CSharp. An empty or blank value also maps to CSharp, and any unrecognised name
        /// maps to Other.
        /// </summary>
        public string Language
        {
            get { return language; }
            set
            {
                language = value;
                switch (language.Trim().ToLower())
                {
                    case "csharp" :
                    case "c#" :
                    case "cs" :
                    case "" :
                        LanguageKind = LanguageKind.CSharp;
                        break;
                    case "visualbasic":
                    case "visual basic" :
                    case "vb.net" :
                    case "vb" :
                        LanguageKind = LanguageKind.VisualBasic;
                        break;
                    case "javascript" :
                    case "js" :
                    case "jscript" :
                        LanguageKind = LanguageKind.JavaScript;
                        break;
                    default:
                        LanguageKind = LanguageKind.Other;
                        break;
                }
            }
        }

        #region Public Properties

        /// <summary>
        /// The parse errors
        /// </summary>
        public TemplateErrorCollection Errors { get; protected set; }

        /// <summary>
        /// The compilation unit
        /// </summary>
        public CompilationUnitNode CompilationUnit { get; set; }

        /// <summary>
        /// The language kind
        /// </summary>
        public LanguageKind LanguageKind { get; protected set; }

        /// <summary>
        /// The target codebehind language. Defaults to C# if not specified
        /// </summary>
        public string TargetLanguage { get; set; }

        /// <summary>
        /// Defines the class name for the first template in the inheritance chain
        /// where a code-behind class is not specified. 
        /// The class name will also be set to that of the output file name.
        /// </summary>
        public string ClassName { get; set; }

        /// <summary>
        /// Defines the class namespace for the first template in the inheritance 
        /// chain where a code-behind class is not specified. 
        /// </summary>
        public string Namespace { get; set; }

        /// <summary>
        /// Defines the type Inherited by the template
        /// </summary>
        public string Inherits { get; set; }

        /// <summary>
        /// Defines if debug information is included in the compilation 
        /// results. If true the generated assembly can be debugged using Visual Studio.
        /// </summary>
        public bool Debug { get; set; }

        /// <summary>
        /// Defines if #line pragma information is included in the generated source. 
        /// </summary>
        public bool LinePragmas { get; set; }

        /// <summary>
        /// Provides a description for the template, to be displayed in the Template Control
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Defines the warning level for all compilations of a template (CodeSmith, XML Serializers, and Dom Serializers).
        /// Templates generate an extremely large number of warnings, so it is recommended to shutoff warning messages.
        /// </summary>
        public string NoWarn { get; set; }

        /// <summary>
        /// Specifies the page encoding of hte template. 
        /// If not specified, encoding will default to the system encoding (typically UTF-8).
        /// </summary>
        public string Encoding { get; set; }

        /// <summary>
        /// Specifies the version of the codebehind language: for C#: "1.1" and "2.0".
        /// </summary>
        public string CompilerVersion { get; set; }

        /// <summary>
        /// The source path of the XSD schema files
        /// </summary>
        public ISet<string> SourceXSDFiles { get; protected set; }

        /// <summary>
        /// The source path of the DLL files
        /// </summary>
        public ISet<string> SourceFiles { get; protected set; }

        /// <summary>
        /// The source path of the included files
        /// </summary>
        public ISet<string> IncludeFiles { get; protected set; }

        /// <summary>
        /// Keyed by path, case-insensitively. The keys are listed as dependencies.
        /// </summary>
        public IDictionary<string, TemplateParseResult> SubTemplates { get; protected set; }

        /// <summary>
        /// The assembly references (source, hash, imports, compiler directives, etc)
        /// </summary>
        public AssemblyReferenceSet AssemblyReferences { get; protected set; }

        /// <summary>
        /// The output type of the template
        /// </summary>
        public CodeTemplateOutputType OutputType { get; set; }

        /// <summary>
        /// The Code Behind reference for the template
        /// </summary>
        public string CodeBehind { get; set; }

        /// <summary>
        /// The FullPath of the template file
        /// </summary>
        public string FullPath { get; set; }

        public TimeSpan Duration { get; set; }

        /// <summary>
        /// Gets/Sets the snapshot used to parse the template.
        /// </summary>
        public ITextSnapshot Snapshot { get; set; }

        /// <summary>
        /// Returns the full paths of all the files that the template depends on.
        /// This is useful for getting the full list of files to watch for changes.
        /// </summary>
        public IEnumerable<string> GetFileDependencies()
        {
            // Evaluated lazily, so each call reflects the sets as they are during enumeration.
            // FullPath always comes first, even when it is still the empty default. Paths are not
            // deduplicated across groups. A file in both SourceFiles and SourceXSDFiles appears
            // twice.
            yield return FullPath;

            foreach (string file in SourceFiles)
            {
                yield return file;
            }
            
            // Include files that are also sub-templates are skipped here, so they appear only
            // once, under SubTemplates.Keys.
            foreach (string file in IncludeFiles.Where(SubtemplateNotContained))
            {
                yield return file;
            }

            foreach (string file in SubTemplates.Keys)
            {
                yield return file;
            }

            foreach (string file in SourceXSDFiles)
            {
                yield return file;
            }

            foreach (AssemblyReference s in AssemblyReferences)
            {
                // Global assembly cache references are not files next to the template, so they are
                // left out of the list.
                if (s.GlobalAssemblyCache)
                    continue;

                yield return s.FullPath;
            }
        }

        /// <summary>
        /// Method-group predicate for the IncludeFiles filter. It uses the dictionary's
        /// case-insensitive comparer.
        /// </summary>
        private bool SubtemplateNotContained(string file)
        {
            return !SubTemplates.ContainsKey(file);
        }

        #endregion
    }
}
