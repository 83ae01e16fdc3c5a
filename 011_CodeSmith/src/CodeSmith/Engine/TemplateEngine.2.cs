/*
 * Parses template files into syntax trees, follows sub-template references recursively, and
 * gathers every nested template's errors, references and source files into the root result. A
 * successful parse is turned into a CodeDOM compile unit and handed to a caching compiler. Compile
 * runs a license check, then looks for a valid on-disk cache entry keyed by the template's full
 * path. Only on a miss, or when caching is off, does it call Parse, BuildCompileUnit and
 * CreateCompileRequest in that order. Parse and ParseInfo clear _parsedTemplates before and after
 * each run, so that map only links revisits within one parse. The static helpers build a throwaway
 * engine rooted at the file's directory, and the Async variants run the synchronous calls on the
 * default task factory.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Linq;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using CodeSmith.Core.Component;
using CodeSmith.Core.Helpers;
using CodeSmith.Engine.Compiler;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Parser.Visitors;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.Implementation;
using ActiproSoftware.Text.Implementation;
using System.Text;

namespace CodeSmith.Engine
{
    public class TemplateEngine
    {
        /// <summary>
        /// One parser instance is shared by every engine in the process.
        /// </summary>
        private static readonly TemplateParser _parser = new TemplateParser();
        /// <summary>
        /// Maps a template's full path to a weak reference to its finished parse result. Entries
        /// are stored only once a template and its sub-templates have been fully parsed, so a
        /// template still in progress is not found here.
        /// </summary>
        private readonly Dictionary<string, WeakReference<TemplateParseResult>> _parsedTemplates = new Dictionary<string, WeakReference<TemplateParseResult>>();

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateEngine"/> class.
        /// </summary>
        /// <param name="rootDirectory">The root directory.</param>
        public TemplateEngine(string rootDirectory)
            : this(new DefaultEngineHost(rootDirectory))
        {
        }

        /// <summary>
        /// The host resolves paths, supplies file content and default assembly references, and
        /// post-processes each top-level parse result.
        /// </summary>
        public TemplateEngine(IEngineHost host)
        {
            Host = host;
        }

        public IEngineHost Host { get; set; }

        /// <summary>
        /// Compiles the template from the specified path.  This utilizes a cache and will only recompile if it is out of date.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>Returns <see cref="CompileTemplateResult"/>.</returns>
        public CompileTemplateResult Compile(string path)
        {
            return Compile(path, true);
        }

        public CompileTemplateResult Compile(string path, bool useCache)
        {
            // The publisher and edition checks run only when the SDK feature flag is off; either
            // failure throws before any parsing or cache work.
            if(!CodeSmithLicense.AllowSDKFeature)
            {
                if(!CodeSmithLicense.ValidatePublisher(this))
                    throw new InvalidPublisherException();

                if(!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.All))
                    throw new FeatureNotAllowedException("Template Compiler", "Standard");
            }

            // Started before the cache lookup, so the elapsed time is reported even on a cache
            // hit.
            Stopwatch timer = Stopwatch.StartNew();
            if(useCache)
            {
                // The lookup key is the host-resolved full path, the same value
                // CreateCompileRequest uses as CacheKey. A valid entry returns here without
                // parsing at all.
                CacheManager cacheManager = CacheManager.GetManager(Configuration.Instance.TemplateCacheDirectory);
                CacheEntry cacheEntry = cacheManager.Get(Host.GetFullPath(path));
                if(cacheEntry != null && cacheEntry.IsValid())
                {
                    Logger.Log.Debug(String.Format("Using cached compile entry for {0}", path));
                    return new CompileTemplateResult(cacheEntry, timer.Elapsed);
                }
            }

            // Parse also walks every sub-template, so errors from nested templates show up in this
            // one result.
            TemplateParseResult parseResult = Parse(path);

            // On parse failure no code is generated; the result carries the parse errors instead
            // of a compile result.
            if(!parseResult.Success)
                return new CompileTemplateResult(parseResult, timer.Elapsed);

            CodeCompileUnit unit = BuildCompileUnit(parseResult);
            CompileRequest request = CreateCompileRequest(parseResult, unit);
            request.KeepTempFiles = true;

            // With caching off, both the early cache lookup and the compiler's own cache are
            // bypassed.
            if(!useCache)
                request.ForceRecompile = true;

            CachedCompiler compiler = new CachedCompiler();
            CompileResult result = compiler.Compile(request);

            return new CompileTemplateResult(result, timer.Elapsed);
        }

        /// <summary>
        /// Gets the compile template unit.
        /// </summary>
        /// <param name="parseResult">The parse result.</param>
        private CodeCompileUnit BuildCompileUnit(TemplateParseResult parseResult)
        {
            CodeGenContext context = new CodeGenContext(parseResult, Host);
            // The visitor walks the template node and fills context.CompileUnit, which is
            // returned.
            GenerateCompileUnitVisitor.Accept(context, parseResult.CompilationUnit.Template);

            return context.CompileUnit;
        }

        /// <summary>
        /// Produces the generated source as text without compiling it. Unlike CreateCompileRequest,
        /// it passes parseResult.Language straight to the provider with no fallback to C#.
        /// </summary>
        public string GenerateTemplateSource(TemplateParseResult parseResult)
        {
            CodeCompileUnit compileUnit = BuildCompileUnit(parseResult);
            CodeDomProvider provider = GetProvider(parseResult);
            StringBuilder writer = new StringBuilder();
            using (var textWriter = new StringWriter(writer))
            {
                ICodeGenerator codeGenerator = provider.CreateGenerator();
                CodeGeneratorOptions options = new CodeGeneratorOptions();
                
                codeGenerator.GenerateCodeFromCompileUnit(compileUnit, textWriter, options);
            }

            return writer.ToString();
        }

        private CodeDomProvider GetProvider(TemplateParseResult parseResult)
        {
            // A null provider is turned into an InvalidOperationException that names the requested
            // language.
            CodeDomProvider provider = CodeDomProvider.CreateProvider(parseResult.Language);

            if(provider == null)
                throw new InvalidOperationException(string.Format("Invalid compiler language ({0}) specified.", parseResult.Language));

            return provider;
        }

        public Task<CompileTemplateResult> CompileAsync(string path, bool useCache, CancellationToken cancellationToken)
        {
            // The token only stops the task from starting if it is already cancelled; Compile
            // itself never observes it.
            return Task.Factory.StartNew(() => Compile(path, useCache), cancellationToken);
        }

        /// <summary>
        /// Creates the code compile request.
        /// </summary>
        /// <param name="result">The result.</param>
        /// <param name="compileUnit">The compile unit.</param>
        private CompileRequest CreateCompileRequest(TemplateParseResult result, CodeCompileUnit compileUnit)
        {
            // With UseSimpleCacheKey set and CacheKey set to the full path, the compiled output is
            // cached per template path. This matches the lookup Compile performs.
            CompileRequest request = new CompileRequest
                                    {
                                        UseSimpleCacheKey = true,
                                        Language = !string.IsNullOrWhiteSpace(result.Language) ? result.Language : "C#",
                                        CacheDirectory = Configuration.Instance.TemplateCacheDirectory,
                                        CacheKey = result.FullPath,
                                        Debug = result.Debug,
                                        ShadowCopy = true
                                    };

            // Template references are added first, then the host's defaults.
            foreach(AssemblyReference reference in result.AssemblyReferences)
            {
                request.AssemblyReferences.Add(reference);
            }

            foreach(AssemblyReference reference in Host.DefaultReferences)
            {
                request.AssemblyReferences.Add(reference);
            }

            foreach(string file in result.SourceFiles)
            {
                request.SourceFiles.Add(file);
            }

            request.CodeCompileUnit = compileUnit;

            // NoWarn is a comma list with empty items dropped but no trimming. For example,
            // "168,,219" yields "168" and "219", while "168, 219" keeps the leading space on "
            // 219".
            foreach(string warning in result.NoWarn.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                request.DisabledWarnings.Add(warning);
            }

            foreach(string dep in result.GetFileDependencies())
            {
                request.FileDependencies.Add(dep);
            }

            foreach(string directive in Configuration.Instance.ConditionalCompilation)
            {
                request.ConditionalCompilationDirectives.Add(directive);
            }

            // These three version symbols are always defined, so template code can test them with
            // conditional directives.
            request.ConditionalCompilationDirectives.Add("CodeSmith40");
            request.ConditionalCompilationDirectives.Add("CodeSmith50");
            request.ConditionalCompilationDirectives.Add("CodeSmith60");

            // The language is trimmed and lower-cased before comparing, so " C# " also matches.
            // For C#, warning 1591 (missing XML comment on a public member) is suppressed.
            if(request.Language.Trim().ToLower() == "c#")
                request.DisabledWarnings.Add("1591");

            request.ConditionalCompilationDirectives.Add("TRACE");

            // The Language entry records the raw template value, not the C# fallback chosen above,
            // so it can be blank.
            request.Metadata.Add("FullPath", result.FullPath);
            request.Metadata.Add("Language", result.Language);
            request.Metadata.Add("CodeBehind", result.CodeBehind);
            request.Metadata.Add("TargetLanguage", result.TargetLanguage);
            request.Metadata.Add("TemplateEncoding", result.Encoding);
            request.Metadata.Add("Description", result.Description);
            request.Metadata.Add("OutputType", result.OutputType.ToString());
            // Joined with a dot. Namespace "Gen" and class "MyTemplate" give "Gen.MyTemplate".
            request.Metadata.Add("FullTypeName", string.Format("{0}.{1}", result.Namespace, result.ClassName));

            return request;
        }

        /// <summary>
        /// Parses the specified path.  This will also determine all the sub templates and figure out where build break errors in templates.
        /// </summary>
        /// <param name="path">The path.</param>
        /// <returns>TemplateParseResult</returns>
        public TemplateParseResult Parse(string path)
        {
            // Clearing before the run keeps results from an earlier parse on this engine from
            // being reused. Clearing after it drops the references once the call returns.
            _parsedTemplates.Clear();

            Stopwatch timer = Stopwatch.StartNew();
            Logger.Log.Debug(String.Format("Parse started for {0}", path));
            TemplateParseResult parseResult = ParseCore(path, null);
            Logger.Log.Debug(String.Format("Parse finished for {0}", path));
            if(parseResult != null)
            {
                // Post-processing runs before Duration is set, so the recorded time includes it. A
                // null result skips both steps.
                Host.PostProcessParseResult(parseResult);
                parseResult.Duration = timer.Elapsed;
            }
            _parsedTemplates.Clear();
            return parseResult;
        }

        public TemplateParseResult ParseInfo(string path)
        {
            _parsedTemplates.Clear();

            Stopwatch timer = Stopwatch.StartNew();
            Logger.Log.Debug(String.Format("Info Parse started for {0}", path));
            // The info-only pass reads directives into the result but does not follow
            // sub-templates or merge references and source files.
            TemplateParseResult parseResult = ParseCore(path, null, true);
            Logger.Log.Debug(String.Format("Info Parse finished for {0}", path));
            if (parseResult != null)
            {
                Host.PostProcessParseResult(parseResult);
                parseResult.Duration = timer.Elapsed;
            }
            _parsedTemplates.Clear();
            return parseResult;
        }

        public Task<TemplateParseResult> ParseAsync(string path, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => Parse(path), cancellationToken);
        }

        /// <summary>
        /// Parses the core.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="rootTemplateResult">The template parse root result.</param>
        /// <returns>TemplateParseResult</returns>
        private TemplateParseResult ParseCore(string path, TemplateParseResult rootTemplateResult)
        {
            return ParseCore(path, rootTemplateResult, false);
        }

        /// <summary>
        /// Parses the core.
        /// </summary>
        /// <param name="path">Path.</param>
        /// <param name="rootTemplateResult">The template parse root result.</param>
        /// <param name="infoOnly">only parse the directives</param>
        /// <returns>TemplateParseResult</returns>
        private TemplateParseResult ParseCore(string path, TemplateParseResult rootTemplateResult, bool infoOnly)
        {
            string fullPath = Host.GetFullPath(path);

            //check if an instance of this template file was already parsed
            //if so, return that one to prevent infinite loops!
            TemplateParseResult cachedResult;
            // A finished result for the same full path is reused instead of being parsed again.
            // Whitespace paths are never looked up.
            if(!string.IsNullOrWhiteSpace(fullPath) && _parsedTemplates.ContainsKey(fullPath) && _parsedTemplates[fullPath].TryGetTarget(out cachedResult))
            {
                return cachedResult;
            }

            TemplateParseResult result = new TemplateParseResult();
            // The root template acts as its own aggregate, so every later error, reference and
            // sub-template is collected on it.
            bool isRootTemplate = rootTemplateResult == null;
            result.FullPath = fullPath;
            if(isRootTemplate)
                rootTemplateResult = result;    //we will need to add all the errors to this.

            string content = Host.GetFileContent(path);
            // A missing file becomes an error on the root. An empty result is returned and is not
            // recorded in _parsedTemplates.
            if(content == null)
            {
                string errorMessage = string.Format("Unable to find file \"{0}\".", fullPath);

                rootTemplateResult.Errors.Add(new CompilerError(fullPath, 0, 0, null, errorMessage));
                return result;
            }

            // Line endings are normalized to "\n". CRLF is replaced first so that "a\r\nb\rc"
            // becomes "a\nb\nc"; replacing lone CR first would turn CRLF into two line breaks.
            StringTextBufferReader reader = new StringTextBufferReader(content.Replace("\r\n", "\n").Replace('\r', '\n'));
            LLParseData data = _parser.Parse(new ParseRequest(fullPath, reader, _parser, new EmptyParseTarget())) as LLParseData;
            TemplateNode astNode = data.Ast as TemplateNode;
            // The path is set on the node's own property and also applied through SetFilePath.
            astNode.FilePath = fullPath;
            astNode.SetFilePath(fullPath);
            result.CompilationUnit.Template = astNode;

            ParseTemplateContext context = new ParseTemplateContext(result, Host);
            // The visitor fills the result from the syntax tree, including its references, source
            // files, sub-templates and errors.
            PopulateParseResultVisitor.Accept(context, astNode);

            // Syntax errors go straight to the root. For the root template itself, result and root
            // are the same object, so they are recorded only once.
            foreach(IParseError error in data.Errors)
            {
                rootTemplateResult.Errors.Add(GetCompilerError(path, error));
            }

            // Errors the visitor added to a nested result are copied up to the root. The root
            // skips this step because its errors are already in place.
            if(!isRootTemplate)
                rootTemplateResult.Errors.AddRange(result.Errors);

            // An info-only parse returns before merging and recursion, and is not recorded in
            // _parsedTemplates.
            if(infoOnly)
                return result;

            // References and source files are copied up into the root so the compile request sees
            // those of every nested template.
            foreach(var item in result.AssemblyReferences)
            {
                rootTemplateResult.AssemblyReferences.Add(item);
            }

            foreach(string item in result.SourceFiles)
            {
                rootTemplateResult.SourceFiles.Add(item);
            }

            //we need to make a copy because we would be iterating and modifying at the same time
            var subTemplates = result.SubTemplates.Keys.ToArray();
            foreach(string subTemplate in subTemplates)
            {
                // Sub-template names are resolved relative to the including template's path. If
                // the host returns null, the raw name is used as the key.
                string subTemplateFullPath = Host.GetFullPath(path, subTemplate);

                string fullPathToUse = subTemplateFullPath ?? subTemplate;
                // For nested templates, the root's SubTemplates map is reserved with a null
                // placeholder before recursing, which ends include cycles. Trace A→B→A: parsing B
                // reserves A; re-parsing A finds B already in the root map and continues, so the
                // recursion stops.
                if(!isRootTemplate)
                {
                    if(rootTemplateResult.SubTemplates.ContainsKey(fullPathToUse))
                        continue;
                    rootTemplateResult.SubTemplates.Add(fullPathToUse, null);
                }

                // Once the root has 25 real errors, no more sub-templates are parsed. Entries
                // already reserved keep their null value.
                if(rootTemplateResult.Errors.Count(e => e.IsError) < 25)
                {
                    TemplateParseResult r = ParseCore(fullPathToUse, rootTemplateResult);
                    // The child result is recorded both on the root's flat map and on the
                    // including template's own map.
                    rootTemplateResult.SubTemplates[fullPathToUse] = r;
                    result.SubTemplates[fullPathToUse] = r;
                }
            }

            // The result is stored only after all of its sub-templates have finished.
            _parsedTemplates[fullPath] = new WeakReference<TemplateParseResult>(result);

            return result;
        }

        /// <summary>
        /// Converts a Parser Error to a CompilerError.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="parseError">The parse error.</param>
        /// <returns>CompilerError</returns>
        private CompilerError GetCompilerError(string path, IParseError parseError)
        {
            // The file name is resolved through the host again. The line comes from the display
            // line and the column from the character offset, and every parse error is reported as
            // an error rather than a warning.
            return new CompilerError
            {
                FileName = Host.GetFullPath(path),
                Line = parseError.PositionRange.StartPosition.DisplayLine,
                Column = parseError.PositionRange.StartPosition.Character,
                IsWarning = false,
                ErrorText = parseError.Description
            };
        }

        /// <summary>
        /// The directory becomes the host root and only the file name is passed, so the host
        /// resolves the template relative to that directory.
        /// </summary>
        public static TemplateParseResult ParseFile(string filePath)
        {
            var engine = new TemplateEngine(new DefaultEngineHost(Path.GetDirectoryName(filePath)));
            return engine.Parse(Path.GetFileName(filePath));
        }

        public static TemplateParseResult ParseFile(string filePath, string content)
        {
            DefaultEngineHost host = new DefaultEngineHost(Path.GetDirectoryName(filePath));
            // Content registered under the file name is served by the host in place of the file on
            // disk.
            host.RegisterInMemoryContent(Path.GetFileName(filePath), content);

            TemplateEngine engine = new TemplateEngine(host);
            return engine.Parse(Path.GetFileName(filePath));
        }

        public static Task<TemplateParseResult> ParseFileAsync(string filePath)
        {
            return ParseFileAsync(filePath, CancellationToken.None);
        }

        public static Task<TemplateParseResult> ParseFileAsync(string filePath, CancellationToken cancellationToken)
        {
            // As with the instance async methods, the token only prevents the task from starting.
            return Task.Factory.StartNew(() => ParseFile(filePath), cancellationToken);
        }

        public static Task<TemplateParseResult> ParseFileAsync(string filePath, string content, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => ParseFile(filePath, content), cancellationToken);
        }

        public static TemplateParseResult ParseFileInfo(string filePath)
        {
            var engine = new TemplateEngine(new DefaultEngineHost(Path.GetDirectoryName(filePath)));
            return engine.ParseInfo(Path.GetFileName(filePath));
        }

        public static TemplateParseResult ParseFileInfo(string filePath, string content)
        {
            DefaultEngineHost host = new DefaultEngineHost(Path.GetDirectoryName(filePath));
            host.RegisterInMemoryContent(Path.GetFileName(filePath), content);

            TemplateEngine engine = new TemplateEngine(host);
            return engine.ParseInfo(Path.GetFileName(filePath));
        }

        public static Task<TemplateParseResult> ParseFileInfoAsync(string filePath, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => ParseFileInfo(filePath), cancellationToken);
        }

        public static Task<TemplateParseResult> ParseFileInfoAsync(string filePath, string content, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => ParseFileInfo(filePath, content), cancellationToken);
        }

        public static CompileTemplateResult CompileFile(string filePath)
        {
            var engine = new TemplateEngine(new DefaultEngineHost(Path.GetDirectoryName(filePath)));
            return engine.Compile(Path.GetFileName(filePath));
        }

        public static CompileTemplateResult CompileFile(string filePath, bool useCache)
        {
            var engine = new TemplateEngine(new DefaultEngineHost(Path.GetDirectoryName(filePath)));
            return engine.Compile(Path.GetFileName(filePath), useCache);
        }

        /// <summary>
        /// Compile uses the cache here too, so a valid entry for this path is returned without
        /// parsing the supplied content.
        /// </summary>
        public static CompileTemplateResult CompileFile(string filePath, string content)
        {
            DefaultEngineHost host = new DefaultEngineHost(Path.GetDirectoryName(filePath));
            host.RegisterInMemoryContent(Path.GetFileName(filePath), content);

            TemplateEngine engine = new TemplateEngine(host);
            return engine.Compile(Path.GetFileName(filePath));
        }

        /// <summary>
        /// Passing useCache false forces both a fresh parse of the supplied content and a
        /// recompile.
        /// </summary>
        public static CompileTemplateResult CompileFile(string filePath, string content, bool useCache)
        {
            DefaultEngineHost host = new DefaultEngineHost(Path.GetDirectoryName(filePath));
            host.RegisterInMemoryContent(Path.GetFileName(filePath), content);

            TemplateEngine engine = new TemplateEngine(host);
            return engine.Compile(Path.GetFileName(filePath), useCache);
        }

        public static Task<CompileTemplateResult> CompileFileAsync(string filePath)
        {
            return CompileFileAsync(filePath, CancellationToken.None);
        }

        public static Task<CompileTemplateResult> CompileFileAsync(string filePath, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => CompileFile(filePath), cancellationToken);
        }

        public static Task<CompileTemplateResult> CompileFileAsync(string filePath, string content, CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() => CompileFile(filePath, content), cancellationToken);
        }
    }
}
