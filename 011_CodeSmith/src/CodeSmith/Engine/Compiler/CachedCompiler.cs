using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using CodeSmith.CustomProperties;
using CodeSmith.Core.IO;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Compiler
{
	/// <summary>
	/// Compiles a request into a DLL on disk. When the cache is used, it returns an earlier build
	/// whose entry is still valid instead.
	/// </summary>
	public class CachedCompiler
	{
		/// <summary>
		/// Per-call state passed between the compile steps. The steps fill it in order.
		/// </summary>
		protected class CompileContext
		{
			public CompileContext()
			{
				SourceFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			}

			public CodeDomProvider Provider { get; set; }
			public ICodeCompiler Compiler { get; set; }
			public CompilerParameters Parameters { get; set; }
			public CompileRequest Request { get; set; }
			public CacheManager CacheManager { get; set; }
			public TempFileCollection TempFiles { get; set; }
			public ISet<string> SourceFiles { get; set; }
			public string OutputDirectory { get; set; }
			public string AssemblyName { get; set; }
			public string CacheKey { get; set; }
		}

		public CompileResult Compile(CompileRequest request)
		{
			if (request == null)
				throw new ArgumentNullException("request");

			if (String.IsNullOrEmpty(request.CacheKey))
				throw new ArgumentException("CacheKey must be specified.", "request");

			if (String.IsNullOrEmpty(request.Language))
				throw new ArgumentException("Language must be specified.", "request");

			Stopwatch sw = Stopwatch.StartNew();

			var context = new CompileContext();
			context.Request = request;
			// With no cache directory, entries go under the system temp path.
			context.CacheManager = CacheManager.GetManager(String.IsNullOrEmpty(request.CacheDirectory) ? Path.GetTempPath() : request.CacheDirectory);
			// The key includes the compile options unless UseSimpleCacheKey is set.
			context.CacheKey = GetCacheKey(context);
			context.OutputDirectory = request.OutputDirectory;

			// We're going to use a caching API. If nothing in the cache is stale
			// we should be able to simply return the cached result and avoid spending
			// time recompiling something we don't have to.

			// Perform this test regardless of whether or not the caching API is used.
			// At the moment there is no use case where we should disallow use of the
			// caching API (if specified) just because of the output directory.  However,
			// the use of the output directory provides us the means to lock down the caching
			// API against some hostile edit scenarios that can occur, such as a file
			// being removed from the filesystem after it has been cached -- we can handle
			// such recompile situations if using the output directory.  This is not the
			// case if using the caching API.
			bool useCacheAPI = request.UseCache && String.IsNullOrEmpty(request.OutputDirectory);
			// The cache is consulted only when UseCache is on, no OutputDirectory is set and
			// ForceRecompile is off. A stale or missing entry falls through to a full compile.
			if (!request.ForceRecompile && useCacheAPI)
			{
				CacheEntry cacheEntry = context.CacheManager.Get(context.CacheKey);
				if (cacheEntry != null)
				{
					if (cacheEntry.IsValid())
						return new CompileResult(cacheEntry, sw.Elapsed);
				}
			}

			// Ok, we need to recompile the specified files.  See if we can simply do so
			// right into the same directory as the cache entry we created during the
			// initial compile (if none exists we'll make one).  If this is a precompiled
			// scenario, the CacheDirectory will equal the OutputDirectory, and we'll
			// avoid spewing numerous temp directories all over the filesystem that won't
			// be cleaned up later.  This recompile scenario can occur, for example, if
			// a source file used to compile an assembly is deleted from the filesystem
			// and we're using the OutputDirectory as the CacheDirectory.
			if (useCacheAPI || String.IsNullOrEmpty(context.OutputDirectory))
				context.OutputDirectory = context.CacheManager.GetCacheEntryDataDirectory(context.CacheKey);

			// by default, don't keep the temp files
			bool keepTempFiles = context.Request.KeepTempFiles.HasValue ? context.Request.KeepTempFiles.Value : (bool)context.Request.Debug;
			// Temp files live in the output directory. When KeepTempFiles is unset, they are kept
			// only for debug builds.
			context.TempFiles = new TempFileCollection(context.OutputDirectory, keepTempFiles);

			DirectoryLock cacheLock = null;
			try
			{
				// The entry directory stays locked through compiling and caching. The finally
				// block releases it even when a step throws.
				if (useCacheAPI)
					cacheLock = DirectoryLock.Acquire(context.CacheManager.GetCacheEntryDirectory(request.CacheKey));

				// Must run first, because later steps need the provider's file extension and
				// generator.
				CreateProvider(context);

				GenerateAssemblyName(context);

				// Runs after GenerateAssemblyName, because the CodeDOM source file is named after
				// the assembly.
				GenerateCodeDomSource(context);

				GenerateSourceFilesFromSourceContent(context);

				// Needs OutputDirectory and AssemblyName, so it runs after both are set.
				GetCompilerParameters(context);

				// Request files and generated files are merged ignoring case, so a path listed
				// twice is compiled once.
				CompilerResults compilerResults = context.Compiler.CompileAssemblyFromFileBatch(context.Parameters, context.Request.SourceFiles.Union(context.SourceFiles, StringComparer.OrdinalIgnoreCase).ToArray());

				// We should cache the compiled assembly if the caching API was used and
				// no errors occurred

				if (useCacheAPI && !compilerResults.Errors.HasErrors)
					CacheAssembly(context, compilerResults);
				// FileDependencies and Metadata are passed on from the request as they are, not
				// copied.
				return new CompileResult(compilerResults, request.FileDependencies, request.Metadata, sw.Elapsed);
			}
			finally
			{
				cacheLock?.ReleaseLock();
			}
		}

		/// <summary>
		/// Without a requested name, a random name is used with its extension dropped. For example,
		/// "k3x9q2ab.t1z" becomes "k3x9q2ab".
		/// </summary>
		private void GenerateAssemblyName(CompileContext compileContext)
		{
			compileContext.AssemblyName = String.IsNullOrEmpty(compileContext.Request.AssemblyName)
			                              	? Path.GetFileNameWithoutExtension(Path.GetRandomFileName())
			                              	: compileContext.Request.AssemblyName;
		}

		/// <summary>
		/// Each source string gets its own randomly named file, using the provider's extension, in
		/// the temp directory.
		/// </summary>
		private void GenerateSourceFilesFromSourceContent(CompileContext compileContext)
		{
			foreach (string sourceStr in compileContext.Request.SourceContent)
			{
				string source = Path.Combine(compileContext.TempFiles.TempDir, String.Format("{0}.{1}", Path.GetFileNameWithoutExtension(Path.GetRandomFileName()), compileContext.Provider.FileExtension));
				File.WriteAllText(source, sourceStr);
				// Registered with TempFiles so the file is deleted with the others unless temp
				// files are kept.
				compileContext.TempFiles.AddFile(source, compileContext.TempFiles.KeepFiles);
				compileContext.SourceFiles.Add(source);
			}
		}

		private void CacheAssembly(CompileContext compileContext, CompilerResults compilerResults)
		{
			var cacheEntry = new CacheEntry();
			cacheEntry.CacheKey = compileContext.CacheKey;
			// Never expires by date. Only a version change, a missing assembly or a changed
			// dependency hash invalidates it.
			cacheEntry.ExpirationDate = DateTime.MinValue;
			cacheEntry.PathToAssembly = compilerResults.PathToAssembly;
			cacheEntry.FileDependencies = compileContext.Request.FileDependencies;
			// Snapshot of the dependency files at compile time. IsValid compares against it later.
			cacheEntry.HashCode = Util.GetFilesHashCode(compileContext.Request.FileDependencies);
			foreach (string key in compileContext.Request.Metadata.Keys)
				cacheEntry.Metadata.Add(key, compileContext.Request.Metadata[key]);

			compileContext.CacheManager.Add(cacheEntry);
		}

		protected virtual string GetCacheKey(CompileContext context)
		{
			// With a simple key, builds with different options share one entry, and the later
			// build overwrites the earlier one.
			if (context.Request.UseSimpleCacheKey)
				return context.Request.CacheKey;

			// For example, key "T", Debug true, GenerateDocXml false, KeepTempFiles unset,
			// Language "C#", ShadowCopy false and directive "X" give "T|True|False||C#|False|X". A
			// null KeepTempFiles appends nothing.
			var sb = new StringBuilder();
			sb.Append(context.Request.CacheKey);
			sb.Append("|");
			sb.Append(context.Request.Debug);
			sb.Append("|");
			sb.Append(context.Request.GenerateDocXml);
			sb.Append("|");
			sb.Append(context.Request.KeepTempFiles);
			sb.Append("|");
			sb.Append(context.Request.Language);
			sb.Append("|");
			sb.Append(context.Request.ShadowCopy);
			foreach (string directive in context.Request.ConditionalCompilationDirectives)
			{
				sb.Append("|");
				sb.Append(directive);
			}

			return sb.ToString();
		}

		protected virtual void GenerateCodeDomSource(CompileContext context)
		{
			// Nothing to write when no CodeDOM unit was given.
			if (context.Request.CodeCompileUnit == null)
				return;

			string source = Path.Combine(context.TempFiles.TempDir, String.Format("{0}.{1}", context.AssemblyName, context.Provider.FileExtension));

			// The writer is closed before compiling, so the generated text is fully written to
			// disk.
			using (var stream = new StreamWriter(source))
			{
				ICodeGenerator generator = context.Provider.CreateGenerator();
				var generatorOptions = new CodeGeneratorOptions();
				generator.GenerateCodeFromCompileUnit(context.Request.CodeCompileUnit, stream, generatorOptions);
			}

			context.SourceFiles.Add(source);
			context.TempFiles.AddFile(source, context.TempFiles.KeepFiles);
		}

		protected virtual void GetCompilerParameters(CompileContext context)
		{
			var parameters = new CompilerParameters
			                 	{
			                 		GenerateExecutable = false,
			                 		GenerateInMemory = false,
			                 		TempFiles = context.TempFiles,
			                 		IncludeDebugInformation = context.Request.Debug,
			                 		OutputAssembly = Path.Combine(context.OutputDirectory, String.Format("{0}.dll", context.AssemblyName))
			                 	};

			// Applies the same keep rule as Compile to the collection attached to the parameters.
			parameters.TempFiles.KeepFiles = context.Request.KeepTempFiles.HasValue ? context.Request.KeepTempFiles.Value : (bool)context.Request.Debug;

			// Unset options leave the CompilerParameters defaults in place.
			if (context.Request.TreatWarningsAsErrors.HasValue)
				parameters.TreatWarningsAsErrors = context.Request.TreatWarningsAsErrors.Value;

			if (context.Request.WarningLevel.HasValue)
				parameters.WarningLevel = context.Request.WarningLevel.Value;

			// reference the files we included, just in case they're not in the same directory as the assemblies
			foreach (string assembly in context.Request.AssemblyReferences.ShadowCopy(context.OutputDirectory))
			{
				parameters.ReferencedAssemblies.Add(assembly);
			}

			context.Parameters = parameters;

			// Must come after Parameters is assigned, because the options are written onto it.
			GetCompilerOptions(context);
		}

		protected virtual void GetCompilerOptions(CompileContext context)
		{
			var compilerParamsStr = new StringBuilder();

			// /doc, /nowarn and /optimize+ are added only for the VB and C# providers. Other
			// providers get only the /define switches.
			if (context.Provider is Microsoft.VisualBasic.VBCodeProvider || context.Provider is Microsoft.CSharp.CSharpCodeProvider)
			{
				string xmlCommentFile = null;
				if (context.Request.GenerateDocXml)
					xmlCommentFile = Path.Combine(context.OutputDirectory, String.Format("{0}.xml", context.AssemblyName));

				// Generate xml documentation file
				if (!String.IsNullOrEmpty(xmlCommentFile))
					compilerParamsStr.AppendFormat("/doc:\"{0}\" ", xmlCommentFile);

				// Disable Specified Warnings
				if (context.Request.DisabledWarnings.Count > 0)
					compilerParamsStr.AppendFormat("/nowarn:{0} ", String.Join(",", context.Request.DisabledWarnings));

				// no debug
				if (!context.Request.Debug)
					compilerParamsStr.AppendFormat("/optimize+ ");
			}

			if (context.Provider is Microsoft.VisualBasic.VBCodeProvider)
				compilerParamsStr.AppendFormat("/define:_MYTYPE=\\\"Empty\\\" ");

			// Each directive becomes its own /define switch for every provider.
			foreach (string directive in context.Request.ConditionalCompilationDirectives)
			{
				compilerParamsStr.AppendFormat("/define:{0} ", directive);
			}

			// Each switch ends with a space. The string is empty when no option applies.
			context.Parameters.CompilerOptions = compilerParamsStr.ToString();
		}

		protected virtual void CreateProvider(CompileContext context)
		{
			// An unrecognised language yields null and stops the compile here.
			CodeDomProvider provider = CodeDom.CreateProvider(context.Request.Language);

			if (provider == null)
				throw new InvalidOperationException(String.Format("Invalid compiler language ({0}) specified.", context.Request.Language));

			context.Provider = provider;
			context.Compiler = provider.CreateCompiler();
		}
	}
}
