/*
 * Static helpers for the engine. They read a property without throwing, find an assembly file by
 * name across directories, and map merge-strategy and language names through Configuration to a
 * type or a region regex. They also resolve an encoding with a fallback, hash a set of files, read
 * embedded resources and write text files. Assembly lookup searches the caller's directories
 * first, then a lazily built set of application directories taken from Configuration's probing
 * path. Failed lookups give null, an empty string or the supplied default instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using CodeSmith.Core;
using CodeSmith.Core.Helpers;
using CodeSmith.Core.IO;

namespace CodeSmith.Engine
{
	public class Util
	{
		/// <summary>
		/// The private constructor prevents instances, since every member is static.
		/// </summary>
		private Util() { }

		/// <summary>
		/// Any exception from the getter is logged and turned into null, so a caller cannot tell a
		/// failed read from a property whose value is null.
		/// </summary>
		public static object TryGetValue(PropertyInfo property, object value, object[] index)
		{
			try
			{
				return property.GetValue(value, index);
			}
			catch (Exception ex)
			{
				Logger.Log.Error(ex);
			}

			return null;
		}

		public static string ResolveAssemblyPath(string assemblyName, IEnumerable<string> probingDirectories)
		{
			if (string.IsNullOrEmpty(assemblyName) || probingDirectories == null)
				return string.Empty;

			var split = assemblyName.Split(',');

			if (split.Length == 0)
				return string.Empty;

			var name = split[0];

			foreach (var probingDirectory in probingDirectories)
			{
				// Relative probing directories are resolved against the process's current
				// directory.
				var directory = Path.GetFullPath(probingDirectory);

				var fileName = Path.Combine(directory, name + ".dll");
				if (File.Exists(fileName))
					return fileName;

				fileName = Path.Combine(directory, name + ".exe");
				if (File.Exists(fileName))
					return fileName;
			}

			// The first access here builds the cached directory set from Configuration, and later
			// calls reuse it.
			foreach (var directory in _applicationDirectories.Value)
			{
				var fileName = Path.Combine(directory, name + ".dll");
				if (File.Exists(fileName))
					return fileName;

				fileName = Path.Combine(directory, name + ".exe");
				if (File.Exists(fileName))
					return fileName;
			}

			return string.Empty;
		}

		public static Type GetMergeType(string mergeTypeName)
		{
			if (mergeTypeName.Length > 0)
			{
				var aliases = Configuration.Instance.MergeStrategyAliases;
				for (var i = 0; i < aliases.Count; i++)
				{
					// Alias names are trimmed and compared case-insensitively, and the first match
					// wins. Without a match, the name goes to Type.GetType unchanged.
					if (string.Compare(aliases[i].Name.Trim(), mergeTypeName.Trim(), true) == 0)
					{
						mergeTypeName = aliases[i].TypeName;
						break;
					}
				}

				try
				{
					// This overload returns null for an unknown type, while the catch covers names
					// that make it throw.
					Type type = Type.GetType(mergeTypeName);

					return type;
				}
				catch
				{ } // We do nothing, this method can return null if it fails to resolve the type.         
			}

			return null;
		}

		public static Regex GetLangaugeRegionRegex(string language, string defaultLanguage)
		{
			// A blank or whitespace-only language falls back to the default before the search.
			if (language.Trim().Length == 0)
				language = defaultLanguage;

			IList<LanguageRegionDefinition> regionDefinitions = Configuration.Instance.LanguageRegionDefinitions;
			for (var i = 0; i < regionDefinitions.Count; i++)
			{
				LanguageRegionDefinition definition = regionDefinitions[i];
				DelimitedStringCollection languageKeys = definition.LanguageKeys;
				if (languageKeys.Any(t => string.Compare(t, language, true) == 0))
				{
					// The named groups "region" and "endregion" let callers tell which delimiter
					// matched. A new compiled Regex is built on every call.
					var regex = string.Format(@"(?:(?<endregion>{0})|(?<region>{1}))", definition.RegionEndRegex, definition.RegionStartRegex);
					return new Regex(regex, RegexOptions.Multiline | RegexOptions.Compiled);
				}
			}

			return null;
		}

		public static Encoding GetEncoding(string encoding, Encoding defaultEncoding)
		{
			try
			{
				// An unrecognised encoding name makes Encoding.GetEncoding throw, which falls
				// through to the default.
				return !string.IsNullOrEmpty(encoding) ? Encoding.GetEncoding(encoding) : defaultEncoding;
			}
			catch
			{
				return defaultEncoding;
			}
		}

		public static int GetFilesHashCode(IEnumerable<string> fileDependencies)
		{
			var hashCodeCombiner = new HashCodeCombiner();

			// Sort the filenames to make sure we always
			// add the domain assemblies in the same order to
			// the hashCombiner. Items in _fileDependencies should be unique
			// so we can always use an Ordinal comparer.

			var sorted = fileDependencies.ToList();
			// The input is copied to a list first, so the caller's sequence is not reordered.
			sorted.Sort(StringComparer.OrdinalIgnoreCase);

			foreach (var item in sorted)
				hashCodeCombiner.AddFile(item);

			return hashCodeCombiner.CombinedHash32;
		}

		public static string GetResourceStreamText(string name)
		{
			var assembly = System.Reflection.Assembly.GetAssembly(typeof(Util));
			var names = assembly.GetManifestResourceNames();

			// The name must match exactly and case-sensitively, and a missing resource yields an
			// empty string.
			bool exits = Array.Exists(names, c => c == name);

			if (!exits)
				return string.Empty;

			using (var reader = new StreamReader(assembly.GetManifestResourceStream(name)))
			{
				return reader.ReadToEnd();
			}
		}

		public static void CreateFile(string fileName, string contents)
		{
			CreateFile(fileName, contents, null);
		}

		public static void CreateFile(string fileName, string contents, Encoding encoding)
		{
			PathHelper.CreateDirectory(fileName);

			if (encoding == null)
				encoding = System.Text.Encoding.UTF8;

			// FileMode.Create truncates an existing file. The UTF8 default writes a byte order
			// mark at the start.
			using (var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			using (var w = new StreamWriter(fs, encoding))
			{
				w.Write(contents);
			}
		}

		/// <summary>
		/// Probing-path entries are trimmed, and relative ones are resolved against the application
		/// directory. All entries are normalised and deduplicated case-insensitively, and the
		/// application directory itself is always included.
		/// </summary>
		readonly static Lazy<IEnumerable<string>> _applicationDirectories = new Lazy<IEnumerable<string>>(() =>
			{
				var applicationDirectory = Configuration.Instance.ApplicationDirectory;

				var directories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
				var paths = Configuration.Instance.ProbingPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

				foreach (var path in paths)
				{
					if (string.IsNullOrEmpty(path))
						continue;

					var directory = path.Trim();

					if (!Path.IsPathRooted(directory))
						directory = Path.Combine(applicationDirectory, directory);

					directory = Path.GetFullPath(directory);

					directories.Add(directory);
				}

				directories.Add(applicationDirectory);

				return directories;
			});

	}
}
