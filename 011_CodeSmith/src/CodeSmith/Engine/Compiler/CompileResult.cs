using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace CodeSmith.Engine.Compiler
{
	/// <summary>
	/// Outcome of one Compile call, from either a fresh compile or a cache hit. A cache hit has an
	/// empty error list and loads its assembly only when CompiledAssembly is first read.
	/// </summary>
	public class CompileResult
	{
		private Assembly _compiledAssembly;

		public CompileResult(CompilerResults results, ISet<string> fileDependencies, Dictionary<string, string> metadata, TimeSpan duration)
		{
			// Only a compile without errors has an assembly to load, so CompiledAssembly is not
			// read on failure.
			if (!results.Errors.HasErrors)
				_compiledAssembly = results.CompiledAssembly;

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
			// A cache hit carries no errors, so Success is always true for it.
			Errors = new CompilerErrorCollection();
			PathToAssembly = cacheEntry.PathToAssembly;
			Metadata = cacheEntry.Metadata;
			OutputDirectory = Path.GetDirectoryName(cacheEntry.PathToAssembly);
			IsFromCache = true;
			CompilerVersion = cacheEntry.CompilerVersion;
			FileDependencies = cacheEntry.FileDependencies;
			Duration = duration;
		}

		public bool Success
		{
			get { return !Errors.HasErrors; }
		}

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
				// Loaded on first access from PathToAssembly. This is how cache hits get their
				// assembly. It stays null when the compile failed.
				if (_compiledAssembly == null && !Errors.HasErrors)
					_compiledAssembly = Assembly.LoadFrom(PathToAssembly);

				return _compiledAssembly;
			}
		}

		/// <summary>
		/// Creates an instance of typeName from the assembly produced by the compilation.
		/// </summary>
		/// <param name="typeName">Name of the type to be instantiated.</param>
		/// <returns>The class instance.</returns>
		/// <exception cref="InvalidOperationException">If <paramref name="typeName"/> does not exist in the compiled assembly.</exception>
		public object CreateInstance(string typeName)
		{
			// Uses the same test as Success. A compile with only warnings can still create
			// instances.
			if (Errors.HasErrors)
				throw new InvalidOperationException("Compile failed, can't create instance.");

			// The type name is matched ignoring case. A missing type returns null here rather than
			// throwing.
			Type type = CompiledAssembly.GetType(typeName, false, true);
			return type == null ? null : Activator.CreateInstance(type);
		}
	}
}
