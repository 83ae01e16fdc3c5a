/*
 * Resolves assembly names or paths to files by running MSBuild's ResolveAssemblyReference task in
 * process, with a custom search-path list. A single shared instance, Current, keeps a
 * case-insensitive cache keyed by the requested name, the file name and the full assembly name.
 * Later lookups can then skip running the task. Every overload funnels into the batch method,
 * which serves cached names first and sends only the rest to one task run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Microsoft.Build.Framework;
using Microsoft.Build.Tasks;
using Microsoft.Build.Utilities;

namespace CodeSmith.Engine.Compiler
{
	public class AssemblyResolver : Core.Component.DisposableBase
	{
		/// <summary>
		/// Built-in search-location tokens understood by ResolveAssemblyReference, placed in
		/// SearchPaths. GacToken is also matched against a resolved item's ResolvedFrom metadata.
		/// </summary>
		internal const string AssemblyFoldersToken = "{assemblyfolders}";
		internal const string CandidateAssemblyFilesToken = "{candidateassemblyfiles}";
		internal const string TargetFrameworkDirectoryToken = "{targetframeworkdirectory}";
		internal const string GacToken = "{gac}";
		internal const string HintPathFromItemToken = "{hintpathfromitem}";
		internal const string RawFileNameToken = "{rawfilename}";

		private static readonly Lazy<AssemblyResolver> _current = new Lazy<AssemblyResolver>(() => new AssemblyResolver());
		/// <summary>
		/// Registry-based AssemblyFoldersEx search locations. Only the v4.0 key is put into the
		/// search paths.
		/// </summary>
		private const string RegistryIdentifier35 = @"{Registry:Software\Microsoft\.NetFramework,v2.0,AssemblyFoldersEx}";
		private const string RegistryIdentifier40 = @"{Registry:Software\Microsoft\.NetFramework,v4.0,AssemblyFoldersEx}";

		/// <summary>
		/// Maps a requested name, short name or full assembly name to its reference, ignoring case,
		/// so "system" and "System" share an entry.
		/// </summary>
		private readonly ConcurrentDictionary<string, AssemblyReference> _cache =
				new ConcurrentDictionary<string, AssemblyReference>(StringComparer.OrdinalIgnoreCase);

		internal AssemblyResolver() { }

		public static AssemblyResolver Current => _current.Value;

		public AssemblyReference ResolveAssemblyPath(string assembly)
		{
			return ResolveAssemblyPath(assembly, null, null, true);
		}

		public AssemblyReference ResolveAssemblyPath(string assembly, string baseDirectory)
		{
			return ResolveAssemblyPath(assembly, null, new[] { baseDirectory }, true);
		}

		public AssemblyReference ResolveAssemblyPath(string assembly, IEnumerable<string> baseDirectories, bool useCache)
		{
			return ResolveAssemblyPath(assembly, null, baseDirectories, useCache);
		}

		public AssemblyReference ResolveAssemblyPath(string assembly, IEnumerable<string> candidates, IEnumerable<string> baseDirectories, bool useCache)
		{
			if (assembly == null)
			{
				throw new ArgumentNullException(nameof(assembly));
			}

			// Delegates to the batch method and returns null when the name did not resolve.
			var assemblies = ResolveAssemblyPath(new[] { assembly }, candidates, baseDirectories, useCache);
			return assemblies.FirstOrDefault();
		}

		public IEnumerable<AssemblyReference> ResolveAssemblyPath(IEnumerable<string> assemblyNames)
		{
			return ResolveAssemblyPath(assemblyNames, null, null, true);
		}

		public IEnumerable<AssemblyReference> ResolveAssemblyPath(IEnumerable<string> assemblyNames, string baseDirectory)
		{
			return ResolveAssemblyPath(assemblyNames, null, new[] { baseDirectory }, true);
		}

		public IEnumerable<AssemblyReference> ResolveAssemblyPath(IEnumerable<string> assemblyNames, IEnumerable<string> baseDirectories, bool useCache)
		{
			return ResolveAssemblyPath(assemblyNames, null, baseDirectories, useCache);
		}

		/// <summary>
		/// With useCache, names already in the cache are answered without MSBuild. For input
		/// ["System", "Foo"] with only System cached, the task runs for Foo alone. The result lists
		/// System first, so the order follows cache hits, then resolved files, not the input. If
		/// every name hits the cache, the task never runs. Unresolved names produce no entry.
		/// </summary>
		public IEnumerable<AssemblyReference> ResolveAssemblyPath(IEnumerable<string> assemblyNames, IEnumerable<string> candidates, IEnumerable<string> baseDirectories, bool useCache)
		{
			if (assemblyNames == null)
			{
				throw new ArgumentNullException(nameof(assemblyNames));
			}

			var result = new List<AssemblyReference>();
			var references = new List<string>();

			foreach (var q in assemblyNames)
				if (useCache && _cache.TryGetValue(q, out var assemblyReference))
					result.Add(assemblyReference);
				else
					references.Add(q);

			if (references.Count < 1)
				return result;
			
			var resolve = GetResolveAssemblyReference(references, candidates, baseDirectories);
			resolve.Execute();

			foreach (ITaskItem item in resolve.ResolvedFiles)
			{
				var r = new AssemblyReference(item);
				result.Add(r);
				// Copy-local references are returned but never cached, so each request resolves
				// them again.
				if (r.CopyLocal)
					continue;

				// Caches under the original request, and also under the file name and full name
				// when those differ. TryAdd keeps whichever reference was stored first for a key.
				_cache.TryAdd(r.Original, r);
				if (!string.Equals(r.Original, r.Name, System.StringComparison.OrdinalIgnoreCase))
					_cache.TryAdd(r.Name, r);
				if (!string.Equals(r.Original, r.FullName, System.StringComparison.OrdinalIgnoreCase))
					_cache.TryAdd(r.FullName, r);
			}

			return result;
		}

		/// <summary>
		/// Builds the task for the given names. Dependencies, satellites, serialization assemblies
		/// and related files are switched off, so only the named assemblies come back. It targets
		/// the current process architecture and the .NET Framework 4.0 directory.
		/// </summary>
		private static ResolveAssemblyReference GetResolveAssemblyReference(IEnumerable<string> assemblyNames, IEnumerable<string> candidates, IEnumerable<string> baseDirectories)
		{
			var resolve = new ResolveAssemblyReference
			              {
				              BuildEngine = new LoggingBuildEngine(),
				              TargetProcessorArchitecture = ProcessorArchitecture.CurrentProcessArchitecture,
				              FindDependencies = false,
				              FindSatellites = false,
				              FindSerializationAssemblies = false,
				              FindRelatedFiles = false
			              };

			const string frameworkRegistryKey = RegistryIdentifier40;
			string frameworkTargetDirectory = ToolLocationHelper.GetPathToDotNetFramework(TargetDotNetFrameworkVersion.Version40);
			resolve.TargetFrameworkDirectories = new[] { frameworkTargetDirectory };

			// The task searches these locations in list order and takes the first match. Caller
			// base directories, each followed by its "bin" folder when present, therefore win over
			// the application's own folders. Those in turn win over the MSBuild tokens. Missing or
			// empty base directories are skipped.
			var searchPaths = new List<string>();

			if (baseDirectories != null)
			{
				foreach (var directory in baseDirectories)
				{
					if (string.IsNullOrEmpty(directory) || !System.IO.Directory.Exists(directory))
						continue;

					searchPaths.Add(directory);
					var binPath = System.IO.Path.Combine(directory, "bin");
					if (System.IO.Directory.Exists(binPath))
						searchPaths.Add(binPath);
				}
			}

			searchPaths.Add(Configuration.Instance.ApplicationDirectory);

			var path = System.IO.Path.Combine(Configuration.Instance.ApplicationDirectory, "bin");
			if (System.IO.Directory.Exists(path))
				searchPaths.Add(path);

			path = System.IO.Path.Combine(Configuration.Instance.ApplicationDirectory, "AddIns");
			if (System.IO.Directory.Exists(path))
				searchPaths.Add(path);

			path = System.IO.Path.Combine(Configuration.Instance.ApplicationDirectory, "SchemaProviders");
			if (System.IO.Directory.Exists(path))
				searchPaths.Add(path);

			// After the explicit folders, resolution falls back to candidate files, hint paths,
			// the framework directory, the registry folders, the GAC and finally the name taken as
			// a raw file path.
			searchPaths.AddRange(new[]
			                     {
				                     CandidateAssemblyFilesToken,
				                     HintPathFromItemToken,
				                     TargetFrameworkDirectoryToken,
				                     frameworkRegistryKey,
				                     AssemblyFoldersToken,
				                     GacToken,
				                     RawFileNameToken
			                     });

			resolve.SearchPaths = searchPaths.ToArray();
			resolve.Assemblies = assemblyNames.Select(s => new TaskItem(s)).Cast<ITaskItem>().ToArray();

			// Explicit candidate files are used only through the CandidateAssemblyFilesToken
			// search path above.
			if (candidates != null)
			{
				var fileNames = new List<string>(candidates);
				resolve.CandidateAssemblyFiles = fileNames.ToArray();
			}

			return resolve;
		}

		/// <summary>
		/// Minimal in-process build engine that gives the task somewhere to log. Each event
		/// category is appended as a line to its own buffer and counted. Nested project builds
		/// always report failure.
		/// </summary>
		private class LoggingBuildEngine : IBuildEngine
		{
			private int customCount;
			private int errorCount;
			private readonly StringBuilder errors = new StringBuilder();
			private readonly StringBuilder custom = new StringBuilder();
			private int messageCount;
			private readonly StringBuilder messages = new StringBuilder();
			private readonly StringBuilder warnings = new StringBuilder();
			private int warningCount;

			public LoggingBuildEngine()
			{
				errorCount = 0;
				warningCount = 0;
				messageCount = 0;
				customCount = 0;
			}

			public string ErrorLog => errors.ToString();
			public string WarningLog => warnings.ToString();
			public string MessageLog => messages.ToString();
			public string CustomLog => custom.ToString();

			public int ErrorCount => errorCount;
			public int WarningCount => warningCount;
			public int MessageCount => messageCount;
			public int CustomCount => customCount;
			public int LogCount => errorCount + warningCount + messageCount + customCount;

			bool IBuildEngine.BuildProjectFile(string projectFileName, string[] targetNames, System.Collections.IDictionary globalProperties,
			                                   System.Collections.IDictionary targetOutputs)
			{
				return false;
			}

			/// <summary>
			/// Fixed position values, because the task does not come from a real project file.
			/// </summary>
			int IBuildEngine.ColumnNumberOfTaskNode => 1;
			bool IBuildEngine.ContinueOnError => false;
			int IBuildEngine.LineNumberOfTaskNode => 1;

			void IBuildEngine.LogCustomEvent(CustomBuildEventArgs e)
			{
				customCount++;
				custom.AppendLine(e.Message);
			}

			void IBuildEngine.LogErrorEvent(BuildErrorEventArgs e)
			{
				errorCount++;
				errors.AppendLine(e.Message);
			}

			void IBuildEngine.LogMessageEvent(BuildMessageEventArgs e)
			{
				messageCount++;
				messages.AppendLine(e.Message);
			}

			void IBuildEngine.LogWarningEvent(BuildWarningEventArgs e)
			{
				warningCount++;
				warnings.AppendLine(e.Message);
			}

			string IBuildEngine.ProjectFileOfTaskNode => string.Empty;
		}
	}
}
