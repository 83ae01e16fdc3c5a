/*
 * Collects resolved assembly references as a set with no duplicates. Adding a name or path sends
 * it through AssemblyResolver.Current, and only references that resolve are stored. Equality is
 * the full path compared case-insensitively, so "C:\Lib\Foo.dll" and "c:\lib\foo.dll" count as one
 * entry. ShadowCopy then returns the paths to compile against.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EqualityComparer = System.Collections.Generic.EqualityComparer<CodeSmith.Engine.Compiler.AssemblyReference>;

namespace CodeSmith.Engine.Compiler
{
	public class AssemblyReferenceSet : HashSet<AssemblyReference>
	{
		public AssemblyReferenceSet()
			: base(new AssemblyReferenceComparer()) {}

		/// <summary>
		/// Shadow-copies each non-null member into the directory and returns its ShadowPath. That
		/// is the copied file for copy-local references and the original path otherwise.
		/// </summary>
		public IEnumerable<string> ShadowCopy(string directory)
		{
			var paths = new List<string>();
			foreach (var assemblyReference in this.Where(reference => reference != null))
			{
				assemblyReference.ShadowCopy(directory);
				paths.Add(assemblyReference.ShadowPath);
			}
			return paths;
		}

		public bool Add(string assembly)
		{
			return Add(assembly, null, null, true);
		}

		public bool Add(string assembly, string baseDirectory)
		{
			return Add(assembly, null, new[] { baseDirectory }, true);
		}

		public bool Add(string assembly, IEnumerable<string> baseDirectories, bool useCache)
		{
			return Add(assembly, null, baseDirectories, useCache);
		}

		/// <summary>
		/// Whitespace-only names throw just like null. The return value reports whether the name
		/// resolved, not whether it was new. Adding an already present path still returns true, and
		/// the set keeps its first instance.
		/// </summary>
		public bool Add(string assembly, IEnumerable<string> candidates, IEnumerable<string> baseDirectories, bool useCache)
		{
			if (string.IsNullOrWhiteSpace(assembly))
				throw new ArgumentNullException(nameof(assembly));

			var resolveAssembly = AssemblyResolver.Current.ResolveAssemblyPath(assembly, candidates, baseDirectories, useCache);
			if (resolveAssembly != null)
				base.Add(resolveAssembly);
			return resolveAssembly != null;
		}

		public IEnumerable<AssemblyReference> Add(IEnumerable<string> assemblyNames)
		{
			return Add(assemblyNames, null, null, true);
		}

		public IEnumerable<AssemblyReference> Add(IEnumerable<string> assemblyNames, string baseDirectory)
		{
			return Add(assemblyNames, null, new[] { baseDirectory }, true);
		}

		public IEnumerable<AssemblyReference> Add(IEnumerable<string> assemblyNames, IEnumerable<string> baseDirectories, bool useCache)
		{
			return Add(assemblyNames, null, baseDirectories, useCache);
		}

		/// <summary>
		/// Returns every reference the resolver produced, including ones already in the set. Names
		/// that fail to resolve are simply absent, so the result can be shorter than the input.
		/// </summary>
		public IEnumerable<AssemblyReference> Add(IEnumerable<string> assemblyNames, IEnumerable<string> candidates, IEnumerable<string> baseDirectories, bool useCache)
		{
			if (assemblyNames == null)
			{
				throw new ArgumentNullException(nameof(assemblyNames));
			}

			var assemblies = AssemblyResolver.Current.ResolveAssemblyPath(assemblyNames, candidates, baseDirectories, useCache);

			foreach (var assemblyReference in assemblies)
				if (assemblyReference != null)
					base.Add(assemblyReference);

			return assemblies;
		}

		/// <summary>
		/// Compares lower-cased full paths. A null is never equal to anything, even another null,
		/// and it hashes to 0.
		/// </summary>
		private class AssemblyReferenceComparer : EqualityComparer
		{
			public override bool Equals(AssemblyReference x, AssemblyReference y)
			{
				return x != null && y != null && x.FullPath.ToLowerInvariant().Equals(y.FullPath.ToLowerInvariant());
			}

			public override int GetHashCode(AssemblyReference obj)
			{
				if (obj == null)
					return 0;
				return obj.FullPath.ToLowerInvariant().GetHashCode();
			}
		}
	}
}
