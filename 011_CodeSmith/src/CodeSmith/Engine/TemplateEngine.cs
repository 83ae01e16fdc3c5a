/*
 * Turns template files into parse results and compiled assemblies through a host that resolves
 * paths and supplies file content. Parse and ParseInfo clear a per-engine weak-reference cache and
 * call ParseCore, which recurses into sub-templates while sharing the root result's parse stack,
 * error list and reference sets. Compile passes license checks, may return a still-valid compile
 * cache entry, and otherwise parses, builds a CodeDom compile unit with the code-generation
 * visitor, wraps it in a CompileRequest and hands it to CachedCompiler. The static ParseFile and
 * CompileFile helpers build a throwaway engine rooted at the file's directory, and the Async
 * variants run the same calls on a task.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ActiproSoftware.Text.Parsing.LLParser.Implementation;
using CodeSmith.Core.Extensions;
using CodeSmith.Core.Helpers;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Compiler;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Parser.Visitors;
using CodeSmith.Engine.Utility;
using Generation;

namespace CodeSmith.Engine
{
	public class TemplateEngine
	{
		private IEngineHost _host;

		/// <summary>
		/// Static, so one parser instance is shared by every engine.
		/// </summary>
		private static readonly TemplateParser templateParser = new TemplateParser();

		/// <summary>
		/// Keyed by full path; Parse and ParseInfo clear it before and after each call, so entries
		/// never outlive a single parse.
		/// </summary>
		private readonly Dictionary<string, WeakReference<TemplateParseResult>> _parseTreeCache =
			new Dictionary<string, WeakReference<TemplateParseResult>>();

		public TemplateEngine(string rootDirectory)
		{
			Host = new DefaultEngineHost(rootDirectory);
		}

		/// <summary>
		/// The host is stored without a null check and is dereferenced by every parse and compile,
		/// so it must not be null.
		/// </summary>
		public TemplateEngine(IEngineHost host)
		{
			Host = host;
		}

		public IEngineHost Host
		{
			get
			{
				return this._host;
			}
			set
			{
				this._host = value;
			}
		}

		/// <summary>
		/// Parses and compiles the given template file.
		/// </summary>
		public CompileTemplateResult Compile(string path)
		{
			// Cache use is on, so a valid cached entry is returned whenever caching is licensed.
			return Compile(path, true);
		}

		/// <summary>
		/// Parses and compiles the given template file.
		/// </summary>
		public CompileTemplateResult Compile(string path, bool useCache)
		{
			// Without the SDK feature the publisher must validate and some edition must be
			// licensed, or an exception stops the compile before any work.
			if (!CodeSmithLicense.AllowSDKFeature)
			{
				if (!CodeSmithLicense.ValidatePublisher(this))
					throw new InvalidPublisherException();

				if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.All))
					throw new FeatureNotAllowedException("Template Compiler", "Standard");
			}

			//we'll time just for our sake, to benchmark the compiler/process code
			//as a whole. 
			var stopWatch = Stopwatch.StartNew();

			// Caching needs both the SDK and the server feature; stable keeps that decision for
			// request.UseCache further down.
			var useCaching = CodeSmithLicense.AllowSDKFeature && CodeSmithLicense.AllowServerFeature;
			var stable = useCaching;

			if (useCaching)
			{
				// Built like CacheKey in GetCompileRequest: the full path, plus the
				// registered-content hash when the host holds non-original text, so edited
				// in-memory content does not match an entry keyed by the file alone.
				var key = this.Host.GetFullPath(path);

				if (this.Host.RegisteredContent.Count > 0 && !this.Host.RegisteredContent.IsOriginalContent())
					key += this.Host.RegisteredContent.GetHashCode();

				var cacheEntry =
					CacheManager.GetManager(Configuration.Instance.TemplateCacheDirectory)
								.Get(key);

				// A valid entry is returned when useCache is true; with useCache false it is
				// deleted so a fresh build replaces it, and an invalid entry is left as it is.
				if (cacheEntry != null && cacheEntry.IsValid())
				{
					if (useCache)
					{
						Logger.Log.Debug(
							string.Format(
								"TemplateEngine.Compile({0}, {1}): Using cached compile entry.",
								Path.GetFileName(path),
								true
							));

						return new CompileTemplateResult(cacheEntry, stopWatch.Elapsed);
					}

					CacheManager.GetManager(Configuration.Instance.TemplateCacheDirectory).Delete(cacheEntry);
				}

				Logger.Log.Debug(
					string.Format(
						"TemplateEngine.Compile({0}, {1}): CacheEntry not found.",
						Path.GetFileName(path),
						true
					));
			}

			var templateParseResult = Parse(path);

			if (!templateParseResult.Success)
				return new CompileTemplateResult(templateParseResult, stopWatch.Elapsed);

			var compileUnit = GenerateCompileUnit(templateParseResult);

			// Success is checked again because code generation receives the same parse result.
			if (!templateParseResult.Success)
				return new CompileTemplateResult(templateParseResult, stopWatch.Elapsed);

			var request = GetCompileRequest(templateParseResult, compileUnit);
			// UseCache follows the license decision rather than the useCache argument, which
			// instead maps to ForceRecompile below.
			request.UseCache = stable;
			request.KeepTempFiles = true;

			if (!useCache)
				request.ForceRecompile = true;

			// Create a compiler object to perform the compilation.
			var compiler = new CachedCompiler();

			// Perform the actual compilation.
			var result =
				compiler.Compile(request);

			// The elapsed time covers the cache lookup, parse, code generation and compile.
			return new CompileTemplateResult(result, stopWatch.Elapsed);
		}

		private CodeCompileUnit GenerateCompileUnit(TemplateParseResult templateParseResult)
		{
			// The visitor walks the root template node and fills the context's CompileUnit.
			var context = new CodeGenContext(templateParseResult, this.Host);
			TemplateCodeGenVisitor.Accept(context, templateParseResult.CompilationUnit.Template);
			return context.CompileUnit;
		}

		public string GenerateTemplateSource(TemplateParseResult parseResult)
		{
			// Regenerates the compile unit from the parse result and prints it through the
			// template language's CodeDom generator with default options, producing source text
			// without compiling.
			var compileUnit = GenerateCompileUnit(parseResult);
			var provider = GetCompileProvider(parseResult);
			var sb = new StringBuilder();

			using (var sw = new StringWriter(sb))
			{
				var generator = provider.CreateGenerator();
				var options = new CodeGeneratorOptions();
				generator.GenerateCodeFromCompileUnit(compileUnit, sw, options);
			}

			return sb.ToString();
		}

		private CodeDomProvider GetCompileProvider(TemplateParseResult templateParseResult)
		{
			CodeDomProvider provider = CodeDom.CreateProvider(templateParseResult.Language);

			// An unknown language yields no provider and becomes an InvalidOperationException
			// naming that language.
			if (provider == null)
				throw new InvalidOperationException(
					string.Format(
						"Invalid compiler language ({0}) specified.",
						templateParseResult.Language
					));

			return provider;
		}

		/// <summary>
		/// Compiles the template async.
		/// </summary>
		/// <param name="path">The path.</param>
		/// <param name="useCache">if set to <c>true</c> [use cache].</param>
		/// <param name="cancellationToken">The cancellation token.</param>
		public Task<CompileTemplateResult> CompileAsync(
			string path,
			bool useCache,
			CancellationToken cancellationToken
		)
		{
			// The token only keeps the task from starting if it is already cancelled; Compile
			// itself never observes it.
			return Task.Factory.StartNew(() => this.Compile(path, useCache), cancellationToken);
		}

		private CompileRequest GetCompileRequest(TemplateParseResult templateParseResult, CodeCompileUnit codeCompileUnit)
		{
			var request = new CompileRequest { UseSimpleCacheKey = true };
			// A null, empty or whitespace language falls back to C#.
			request.Language = !string.IsNullOrWhiteSpace(templateParseResult.Language) ? templateParseResult.Language : "C#";
			request.CacheDirectory = Configuration.Instance.TemplateCacheDirectory;
			request.CacheKey = templateParseResult.FullPath;

			if (this.Host.RegisteredContent.Count > 0 && !this.Host.RegisteredContent.IsOriginalContent())
				request.CacheKey += this.Host.RegisteredContent.GetHashCode();

			request.Debug = templateParseResult.Debug;
			request.ShadowCopy = true;

			// Template references come first, then the host's default references.
			foreach (var assemblyReference in templateParseResult.AssemblyReferences)
			{
				request.AssemblyReferences.Add(assemblyReference);
			}

			foreach (var defaultReference in this.Host.DefaultReferences)
			{
				request.AssemblyReferences.Add(defaultReference);
			}

			foreach (var support in templateParseResult.SourceFiles)
				request.SourceFiles.Add(support);

			request.CodeCompileUnit = codeCompileUnit;
			// NoWarn is split on commas with empty entries dropped, so "168,,219" gives 168 and
			// 219; spaces are not trimmed, so " 219" keeps its space.
			foreach (string warning in templateParseResult.NoWarn.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
				request.DisabledWarnings.Add(warning);

			var dependencies = templateParseResult.GetFileDependencies();

			foreach (var dependency in dependencies)
			{
				request.FileDependencies.Add(dependency);
			}

			// Configured symbols are added first, then three fixed version symbols and TRACE.
			foreach (var condition in Configuration.Instance.ConditionalCompilation)
				request.ConditionalCompilationDirectives.Add(condition);

			request.ConditionalCompilationDirectives.Add("CodeSmith40");
			request.ConditionalCompilationDirectives.Add("CodeSmith50");
			request.ConditionalCompilationDirectives.Add("CodeSmith60");

			// Compared after trimming and lower-casing, so " C# " matches while other languages
			// skip this warning.
			if (request.Language.Trim().ToLower() == "c#")
				// temp fix (this should really go in template.cst once there is compiler support all the way)
				request.DisabledWarnings.Add("1591");

			request.ConditionalCompilationDirectives.Add("TRACE");

			request.Metadata.Add("FullPath", templateParseResult.FullPath);
			request.Metadata.Add("Language", templateParseResult.Language);
			request.Metadata.Add("CodeBehind", templateParseResult.CodeBehind);
			request.Metadata.Add("TargetLanguage", templateParseResult.TargetLanguage);
			request.Metadata.Add("TemplateEncoding", templateParseResult.Encoding);
			request.Metadata.Add("Description", templateParseResult.Description);
			request.Metadata.Add("OutputType", templateParseResult.OutputType.ToString());
			// Namespace and class name join with a dot, e.g. "Gen" and "Report" give "Gen.Report".
			request.Metadata.Add("FullTypeName", string.Format("{0}.{1}", templateParseResult.Namespace, templateParseResult.ClassName));

			return request;
		}

		public TemplateParseResult Parse(string path)
		{
			this._parseTreeCache.Clear();
			var stopWatch = Stopwatch.StartNew();
			Logger.Log.Debug(string.Format("Parse started for {0}", path));
			// A null parent makes this call the root of the parse tree.
			var result = ParseCore(path, null);
			Logger.Log.Debug(string.Format("Parse finished for {0}", path));

			if (result != null)
			{
				// Host post-processing runs before Duration is set, so its time is included.
				this.Host.PostProcessParseResult(result);
				result.Duration = stopWatch.Elapsed;
			}

			this._parseTreeCache.Clear();

			return result;
		}

		public TemplateParseResult ParseInfo(string path)
		{
			this._parseTreeCache.Clear();
			var stopWatch = Stopwatch.StartNew();
			Logger.Log.Debug(string.Format("Info Parse started for {0}", path));
			// A structure parse reads only the root file's own directives and errors, with no
			// merging of references or source files and no recursion into sub-templates.
			var result = ParseCore(path, null, true);
			Logger.Log.Debug(string.Format("Info Parse finished for {0}", path));

			if (result != null)
			{
				this.Host.PostProcessParseResult(result);
				result.Duration = stopWatch.Elapsed;
			}

			this._parseTreeCache.Clear();

			return result;
		}

		public Task<TemplateParseResult> ParseAsync(string path, CancellationToken cancellationToken)
		{
			// As with CompileAsync, the token only prevents a task that has not started yet.
			return Task.Factory.StartNew(() => this.Parse(path), cancellationToken);
		}

		private TemplateParseResult ParseCore(string filePath, TemplateParseResult parent)
		{
			return ParseCore(filePath, parent, false);
		}

		private TemplateParseResult ParseCore(string filePath, TemplateParseResult parent, bool isStructureParse)
		{
			var fullPath = this.Host.GetFullPath(filePath);
			var result = new TemplateParseResult();
			// The root owns the shared state: its ParseStack, Errors and reference collections
			// collect results from every nested call.
			var isOwner = parent == null;

			result.FullPath = fullPath;

			if (isOwner)
				parent = result;

			// Cycle check, case-insensitive: if A includes B and B includes A, the stack holds A
			// and B when A comes again, so an error is added and an empty result returns without a
			// push.
			if (parent.ParseStack.Contains(fullPath, StringComparer.OrdinalIgnoreCase))
			{
				var message = string.Format("Recursive reference detected in \"{0}\".", fullPath);
				parent.Errors.Add(new CompilerError(fullPath, 0, 0, null, message));

				return result;
			}

			// Popped on a cache hit, on missing content and after the sub-template loop.
			parent.ParseStack.Push(fullPath);

			// A live cached result is shared by every template that includes the same file; a
			// collected target falls through to a fresh parse.
			if (!string.IsNullOrWhiteSpace(fullPath) &&
				this._parseTreeCache.TryGetValue(fullPath, out WeakReference<TemplateParseResult> item))
			{
				if (item.TryGetTarget(out TemplateParseResult cacheResult))
				{
					parent.ParseStack.Pop();
					return cacheResult;
				}
			}

			Logger.Log.Debug(string.Format("TemplateEngine.ParseCore({0}, {1}): Parsing file.", Path.GetFileName(filePath), isStructureParse));

			var content = this.Host.GetContent(filePath, true);

			// Missing content records an error on the root, restores the stack and returns a
			// result with no template.
			if (content == null)
			{
				var message = string.Format("Unable to find file \"{0}\".", fullPath);
				parent.Errors.Add(new CompilerError(fullPath, 0, 0, null, message));
				parent.ParseStack.Pop();

				return result;
			}

			var parseData = templateParser.Parse(content, fullPath) as LLParseData;
			var templateNode = parseData.Ast as TemplateNode;
			result.CompilationUnit.Template = templateNode;

			// The visitor fills the result's directives, sub-template names and references from
			// the syntax tree.
			var context = new ParseTemplateContext(result, this.Host);
			PopulateParseResultVisitor.Accept(context, templateNode);

			// Syntax errors are labelled with the full path unless it is empty or not a file on
			// disk, as with registered in-memory content, in which case the path as given is used.
			if (parseData.Errors != null && parseData.Errors.Any())
				parent.Errors.AddRange(parseData.Errors, string.IsNullOrEmpty(fullPath) || !File.Exists(fullPath) ? filePath : fullPath);

			// A nested result's own errors are copied into the root; the root's errors are already
			// in place.
			if (!isOwner && result.Errors != null && result.Errors.Count > 0)
				parent.Errors.AddRange(result.Errors);

			if (isStructureParse)
				return result;

			// References and source files roll up into the root; when this call is the root, they
			// add to its own collections.
			foreach (var assemblyReference in result.AssemblyReferences)
			{
				parent.AssemblyReferences.Add(assemblyReference);
			}

			foreach (var support in result.SourceFiles)
				parent.SourceFiles.Add(support);

			foreach (var support in result.SourceXSDFiles)
				parent.SourceXSDFiles.Add(support);

			if (this._parseTreeCache.ContainsKey(fullPath))
				this._parseTreeCache[fullPath].SetTarget(result);

			// ToArray takes a snapshot because the loop writes new keys into result.SubTemplates
			// while iterating.
			foreach (var subTemplate in result.SubTemplates.Keys.ToArray())
			{
				// The name is resolved relative to the current file, and the raw name is kept if
				// the host returns null.
				var subTemplateKey = this.Host.GetFullPath(filePath, subTemplate) ?? subTemplate;

				// Nested calls skip sub-templates the root already holds, and reserve a null entry
				// first so a later repeat is skipped too.
				if (!isOwner)
				{
					if (parent.SubTemplates.ContainsKey(subTemplateKey))
						continue;

					parent.SubTemplates.Add(subTemplateKey, null);
				}

				// Recursion stops once the root holds 25 real errors (IsError); from then on
				// reserved entries stay null.
				if (parent.Errors.Count(templateError => templateError.IsError) < 25)
				{
					// The recursion passes the root as parent, and the result is stored under the
					// resolved key in both the root and the current result.
					var parseResult = ParseCore(subTemplate, parent);
					parent.SubTemplates[subTemplateKey] = parseResult;
					result.SubTemplates[subTemplateKey] = parseResult;
				}
			}

			parent.ParseStack.Pop();

			return result;
		}

		public static TemplateParseResult ParseFile(string filePath)
		{
			// The host is rooted from the file's location and only the bare file name is parsed,
			// so the host resolves it against that root.
			var engine = new TemplateEngine(new DefaultEngineHost(DefaultEngineHost.GetDirectoryOrTempPath(filePath)));
			return engine.Parse(Path.GetFileName(filePath));
		}

		public static TemplateParseResult ParseFile(string filePath, string content)
		{
			var host = new DefaultEngineHost(DefaultEngineHost.GetDirectoryOrTempPath(filePath));
			// The text is registered under the bare file name so the host supplies it instead of
			// reading the file.
			host.RegisteredContent[Path.GetFileName(filePath)] = content;
			var engine = new TemplateEngine(host);
			return engine.Parse(Path.GetFileName(filePath));
		}

		public static Task<TemplateParseResult> ParseFileAsync(string filePath)
		{
			// No cancellation is possible through this overload.
			return ParseFileAsync(filePath, CancellationToken.None);
		}

		public static Task<TemplateParseResult> ParseFileAsync(string filePath, CancellationToken cancellationToken)
		{
			return Task.Factory.StartNew(() => ParseFile(filePath), cancellationToken);
		}

		public static Task<TemplateParseResult> ParseFileAsync(string filePath, string content, CancellationToken cancellationToken)
		{
			return Task.Factory.StartNew(() => ParseFile(filePath, content), cancellationToken);
		}

		public static TemplateParseResult ParseFileInfo(string filePath)
		{
			// Same as ParseFile but with the structure-only parse of ParseInfo.
			var engine = new TemplateEngine(new DefaultEngineHost(DefaultEngineHost.GetDirectoryOrTempPath(filePath)));
			return engine.ParseInfo(Path.GetFileName(filePath));
		}

		public static TemplateParseResult ParseFileInfo(string filePath, string content)
		{
			var host = new DefaultEngineHost(DefaultEngineHost.GetDirectoryOrTempPath(filePath));
			// Registered text takes the place of the file's content for this structure-only parse.
			host.RegisteredContent[Path.GetFileName(filePath)] = content;
			var engine = new TemplateEngine(host);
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

		// compile a template file
		public static CompileTemplateResult CompileFile(string filePath)
		{
			var engine = new TemplateEngine(new DefaultEngineHost(DefaultEngineHost.GetDirectoryOrTempPath(filePath)));
			// Compiles with caching on; the one-argument Compile passes useCache as true.
			return engine.Compile(Path.GetFileName(filePath));
		}

		public static CompileTemplateResult CompileFile(string filePath, bool useCache)
		{
			var engine = new TemplateEngine(new DefaultEngineHost(DefaultEngineHost.GetDirectoryOrTempPath(filePath)));
			return engine.Compile(Path.GetFileName(filePath), useCache);
		}

		// compile a template file
		public static CompileTemplateResult CompileFile(string filePath, string content)
		{
			var host = new DefaultEngineHost(DefaultEngineHost.GetDirectoryOrTempPath(filePath));
			// Registered text that differs from the original content also changes the compile
			// cache key in Compile.
			host.RegisteredContent[Path.GetFileName(filePath)] = content;
			var engine = new TemplateEngine(host);
			return engine.Compile(Path.GetFileName(filePath));
		}

		public static CompileTemplateResult CompileFile(string filePath, string content, bool useCache)
		{
			var host = new DefaultEngineHost(DefaultEngineHost.GetDirectoryOrTempPath(filePath));
			host.RegisteredContent[Path.GetFileName(filePath)] = content;
			var engine = new TemplateEngine(host);
			return engine.Compile(Path.GetFileName(filePath), useCache);
		}

		public static Task<CompileTemplateResult> CompileFileAsync(string filePath)
		{
			return CompileFileAsync(filePath, CancellationToken.None);
		}

		public static Task<CompileTemplateResult> CompileFileAsync(string filePath, CancellationToken cancellationToken)
		{
			// The token only keeps the task from starting; CompileFile itself never checks it.
			return Task.Factory.StartNew(() => CompileFile(filePath), cancellationToken);
		}

		public static Task<CompileTemplateResult> CompileFileAsync(string filePath, string content, CancellationToken cancellationToken)
		{
			return Task.Factory.StartNew(() => CompileFile(filePath, content), cancellationToken);
		}
	}
}
