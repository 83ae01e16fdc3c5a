/*
 * Holds the outcome of a template compilation, built either from fresh compiler results or from a
 * cache entry. Either way, the assembly is loaded lazily from PathToAssembly if it is not already
 * held, and CreateInstance reflects over it to build the template type.
 */
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.IO;
using System.Reflection;

namespace CodeSmith.Engine.Compiler
{
	public class CompileResult
	{
		private Assembly _assembly;

		public CompileResult(CompilerResults results, ISet<string> fileDependencies, Dictionary<string, string> metadata, TimeSpan duration)
		{
			// The assembly is held only when compilation had no errors.
			if (!results.Errors.HasErrors)
				_assembly = results.CompiledAssembly;

			Errors = results.Errors;
			PathToAssembly = results.PathToAssembly;
			Metadata = metadata;
			OutputDirectory = Path.GetDirectoryName(results.PathToAssembly);
			CompilerVersion = VersionCheck.GetShortVersion();
			FileDependencies = fileDependencies;
			Duration = duration;
		}

		public CompileResult(CacheEntry cacheEntry, TimeSpan duration)
		{
			// A cache hit carries no diagnostics, so Success is true and the assembly is loaded on
			// first use.
			Errors = new CompilerErrorCollection();
			PathToAssembly = cacheEntry.PathToAssembly;
			Metadata = cacheEntry.Metadata;
			OutputDirectory = Path.GetDirectoryName(cacheEntry.PathToAssembly);
			IsFromCache = true;
			CompilerVersion = cacheEntry.CompilerVersion;
			FileDependencies = cacheEntry.FileDependencies;
			Duration = duration;
		}

		public bool Success { get { return !Errors.HasErrors; } }
		public CompilerErrorCollection Errors { get; private set; }
		public string PathToAssembly { get; private set; }
		public Dictionary<string, string> Metadata { get; private set; }
		public string OutputDirectory { get; private set; }
		public bool IsFromCache { get; private set; }
		public ISet<string> FileDependencies { get; private set; }
		public string CompilerVersion { get; private set; }
		public TimeSpan Duration { get; private set; }

		public Assembly CompiledAssembly
		{
			get
			{
				if (_assembly == null && !Errors.HasErrors)
				{
					_assembly = Assembly.LoadFrom(PathToAssembly);
				}

				return _assembly;
			}
		}

		public object CreateInstance(string typeName)
		{
			// Errors.Count includes warnings, so any warning also blocks creation even though
			// Success stays true.
			if(Errors.Count > 0)
				throw new InvalidOperationException("Compile failed, can't create instance.");

			// The lookup is case-insensitive and returns null rather than throwing for an unknown
			// name. Activator then needs a public parameterless constructor.
			var type = CompiledAssembly.GetType(typeName, false, true);
			return type != null ? Activator.CreateInstance(type) : null;
		}
	}
}
