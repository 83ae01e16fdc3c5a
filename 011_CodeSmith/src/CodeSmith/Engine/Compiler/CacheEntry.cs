/*
 * Describes a cached compiled assembly and checks whether it is still reusable. IsValid rejects
 * the entry if it has expired, the assembly file is missing, the compiler version differs, or the
 * dependency files' hash has changed.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace CodeSmith.Engine.Compiler
{
	public class CacheEntry
	{
		public CacheEntry()
		{
			Metadata = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			FileDependencies = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		}

		public string CacheKey { get; set; }

		public string PathToAssembly { get; set; }

		public Dictionary<string, string> Metadata { get; private set; }

		public ISet<string> FileDependencies { get; set; }

		public int HashCode { get; set; }

		public string CompilerVersion { get; set; }

		public DateTime ExpirationDate { get; set; }

		public bool IsValid()
		{
			// A MinValue expiration date means the entry never expires.
			if (ExpirationDate != DateTime.MinValue && ExpirationDate <= DateTime.UtcNow)
				return false;

			if (String.IsNullOrEmpty(PathToAssembly) ||
				!File.Exists(PathToAssembly))
			{
				return false;
			}

			if (String.CompareOrdinal(CompilerVersion, VersionCheck.GetShortVersion()) != 0)
				return false;

			// The hash is recomputed from disk on every call, so editing any dependency file
			// invalidates the entry.
			int fileHashCode = Util.GetFilesHashCode(FileDependencies);
			return HashCode == fileHashCode;
		}
	}
}
