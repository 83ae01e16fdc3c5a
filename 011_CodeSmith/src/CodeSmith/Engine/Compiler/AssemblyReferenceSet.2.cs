/*
 * Holds resolved assembly references, deduplicated by case-insensitive FullPath, and fills itself
 * from names through the shared AssemblyResolver. Every shorter Add overload forwards to a
 * four-argument form. The two-, three- and four-argument forms pass a null candidate list, and the
 * one-argument forms also pass null base directories. The single-name form of the three-argument
 * overload passes useCache through unchanged. The full forms resolve names against optional
 * candidates and base directories and add only references that resolve. ShadowCopy then converts
 * the set into the paths a compile should reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace CodeSmith.Engine.Compiler
{
	public class AssemblyReferenceSet : HashSet<AssemblyReference>
	{
		public AssemblyReferenceSet()
			: base(new AssemblyReferenceEqualityComparer())
		{
		}

		/// <summary>
		/// Returns each non-null member's ShadowPath in set enumeration order, after CopyLocal
		/// files have been copied into directory.
		/// </summary>
		public IEnumerable<string> ShadowCopy(string directory)
		{
			var references = new List<string>();

			foreach (AssemblyReference reference in this.Where(reference => reference != null))
			{
				reference.ShadowCopy(directory);
				references.Add(reference.ShadowPath);
			}

			return references;
		}

		public bool Add(string assembly)
		{
			return Add(assembly, (IEnumerable<string>)null, (IEnumerable<string>)null, true);
		}

		public bool Add(string assembly, string baseDirectory)
		{
			return Add(assembly, (IEnumerable<string>)null, new [] { baseDirectory }, true);
		}

		public bool Add(string assembly, IEnumerable<string> baseDirectories, bool useCache)
		{
			return Add(assembly, (IEnumerable<string>)null, baseDirectories, useCache);
		}

		/// <summary>
		/// Blank names throw. An unresolved name returns false and leaves the set unchanged. A path
		/// already in the set still returns true, although the set's own Add does not insert it
		/// again.
		/// </summary>
		public bool Add(string assembly, IEnumerable<string> candidates, IEnumerable<string> baseDirectories, bool useCache)
		{
			if (string.IsNullOrWhiteSpace(assembly))
				throw new System.ArgumentNullException("assembly");

			AssemblyReference reference = AssemblyResolver.Current.ResolveAssemblyPath(assembly, candidates, baseDirectories, useCache);
			if (reference != null)
				Add(reference);

			return reference != null;
		}

		public IEnumerable<AssemblyReference> Add(IEnumerable<string> assemblyNames)
		{
			return Add(assemblyNames, (IEnumerable<string>)null, (IEnumerable<string>)null, true);
		}

		public IEnumerable<AssemblyReference> Add(IEnumerable<string> assemblyNames, string baseDirectory)
		{
			return Add(assemblyNames, (IEnumerable<string>)null, new [] { baseDirectory }, true);
		}

		public IEnumerable<AssemblyReference> Add(IEnumerable<string> assemblyNames, IEnumerable<string> baseDirectories, bool useCache)
		{
			return Add(assemblyNames, (IEnumerable<string>)null, baseDirectories, useCache);
		}

		/// <summary>
		/// Returns the resolver's sequence unfiltered, so any null entries the loop skipped also
		/// reach the caller.
		/// </summary>
		public IEnumerable<AssemblyReference> Add(IEnumerable<string> assemblyNames, IEnumerable<string> candidates, IEnumerable<string> baseDirectories, bool useCache)
		{
			if (assemblyNames == null)
				throw new ArgumentNullException("assemblyNames");

			IEnumerable<AssemblyReference> references = AssemblyResolver.Current.ResolveAssemblyPath(assemblyNames, candidates, baseDirectories, useCache);
			foreach (AssemblyReference reference in references)
			{
				if (reference != null)
					Add(reference);
			}

			return references;
		}

		#region AssemblyReferenceEqualityComparer

		/// <summary>
		/// Null never equals anything, not even another null, and it hashes to 0. Otherwise
		/// FullPath is compared lower-cased, so "C:\A.dll" and "c:\a.dll" count as one entry.
		/// </summary>
		private class AssemblyReferenceEqualityComparer : EqualityComparer<AssemblyReference>
		{
			public override bool Equals(AssemblyReference x, AssemblyReference y)
			{
				if (x == null || y == null)
					return false;

				return x.FullPath.ToLowerInvariant().Equals(y.FullPath.ToLowerInvariant());
			}

			public override int GetHashCode(AssemblyReference obj)
			{
				if (obj == null)
					return 0;

				return obj.FullPath.ToLowerInvariant().GetHashCode();
			}
		}

		#endregion
	}
}
