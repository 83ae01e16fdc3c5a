using System;
using System.CodeDom;
using System.Collections.Generic;

namespace CodeSmith.Engine.Compiler
{
	/// <summary>
	/// A request to compile code.  See <see cref="CachedCompiler.Compile"/> for details.
	/// </summary>
	public class CompileRequest
	{
		/// <summary>
		/// All sets and the metadata compare ignoring case. UseCache starts on, and Compile rejects
		/// any request without a CacheKey or Language.
		/// </summary>
		public CompileRequest()
		{
			SourceFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			AssemblyReferences = new AssemblyReferenceSet();
			DisabledWarnings = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			ConditionalCompilationDirectives = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			FileDependencies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
			Metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			SourceContent = new List<string>();
			UseCache = true;
		}

		/// <summary>
		/// Required. It selects the CodeDOM provider, and an unknown value throws.
		/// </summary>
		public string Language { get; set; }

		public ISet<string> SourceFiles { get; private set; }

		/// <summary>
		/// Each string is written to its own temp file before compiling.
		/// </summary>
		public IList<string> SourceContent { get; private set; }
		/// <summary>
		/// Written to a single file named after the assembly. Null means no CodeDOM source.
		/// </summary>
		public CodeCompileUnit CodeCompileUnit { get; set; }

		public AssemblyReferenceSet AssemblyReferences { get; private set; }

		/// <summary>
		/// Adds debug info and drops /optimize+. It also keeps temp files unless KeepTempFiles says
		/// otherwise.
		/// </summary>
		public bool Debug { get; set; }

		/// <summary>
		/// Null or empty means the system temp path.
		/// </summary>
		public string CacheDirectory { get; set; }

		/// <summary>
		/// When set, the cache is neither read nor written, and the assembly is built here.
		/// </summary>
		public string OutputDirectory { get; set; }

		/// <summary>
		/// Null or empty gives a random name on each compile.
		/// </summary>
		public string AssemblyName { get; set; }

		public bool? TreatWarningsAsErrors { get; set; }

		public int? WarningLevel { get; set; }

		public bool GenerateDocXml { get; set; }

		/// <summary>
		/// Null follows Debug.
		/// </summary>
		public bool? KeepTempFiles { get; set; }

		public bool ShadowCopy { get; set; }

		/// <summary>
		/// Joined into one /nowarn switch, used only for VB and C#.
		/// </summary>
		public ISet<string> DisabledWarnings { get; private set; }

		public ISet<string> ConditionalCompilationDirectives { get; private set; }

		/// <summary>
		/// Gets or sets the key to use to cache the output assembly.
		/// </summary>
		/// <value>The cache key.</value>
		/// <remarks>
		/// This is a property that the user of the API is responsible for setting in such a way
		/// as to avoid collisions. A good way to do this would be to use <see cref="CacheManager.GenerateCacheKeyFromPath"/>
		/// on the item you're compiling.  If <see cref="OutputDirectory"/> is not set, the
		/// <see cref="CachedCompiler"/> implementation will check to see if an existing assembly
		/// compiled with CacheKey and an equal file set continues to exist and be valid.  If so,
		/// it will return a <see cref="CompileResult"/> instance that points to that existing
		/// assembly instead of recompiling.  If no suitable assembly can be found (or the cache
		/// is stale), the file set will be recompiled and stored in a subdirectory of the current
		/// temp directory.  If <see cref="OutputDirectory"/> _is_ set CacheKey is effectively
		/// ignored and you have complete responsibility for determining when and what to recompile.
		/// </remarks>
		public string CacheKey { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to use simple cache key.
		/// </summary>
		/// <value>
		///   <c>true</c> if [use simple cache key]; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// The default behavior of the cached compiled is to create a cache key that contains
		/// all compile options.  So, if you compile with debug = true and debug = false the first
		/// time will create a cache item and the second time overwrite it with the new compile.
		/// If you set <see cref="UseSimpleCacheKey"/> to true it uses only your created key and
		/// defers to your caching to not overwrite the compiled dll in this situation.
		/// </remarks>
		public bool UseSimpleCacheKey { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to use cache.
		/// If True the <see cref="CacheKey"/> MUST be set.
		/// </summary>
		/// <value>
		///   <c>true</c> if [use cache]; otherwise, <c>false</c>.
		/// </value>
		public bool UseCache { get; set; }

		/// <summary>
		/// Gets or sets a value indicating whether to force recompile.
		/// </summary>
		/// <value>
		///   <c>true</c> if [force recompile]; otherwise, <c>false</c>.
		/// </value>
		public bool ForceRecompile { get; set; }

		/// <summary>
		/// Copied into the cache entry and returned with the result. It is not part of the cache
		/// key.
		/// </summary>
		public Dictionary<string,string> Metadata { get; private set; }
		/// <summary>
		/// Hashed at compile time. A change to any listed file invalidates the cached assembly.
		/// </summary>
		public ISet<string> FileDependencies { get; private set; }
	}
}
