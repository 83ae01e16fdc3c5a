/*
 * Static helpers for the template engine: resolving assembly files from probing directories,
 * looking up merge types and language region patterns from the configuration, hashing file
 * dependency lists, reading embedded resources and writing output files. Assembly lookup searches
 * the directories the caller passes first. It then falls back to a directory list that is built
 * once, on first use, from the configured probing path and the application directory. Failures
 * mostly end in null, an empty string or a default value rather than an exception.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

using CodeSmith.Core;
using CodeSmith.Core.IO;

namespace CodeSmith.Engine
{
	public class Util
	{
		/// <summary>
		/// Filled on first access only, so later changes to the configured probing path are not
		/// picked up.
		/// </summary>
		private static readonly Lazy<IEnumerable<string>> AppProbingPathDirectories = new Lazy<IEnumerable<string>>(GetProbingDirectories);

		#region Constructors

		private Util() { }

		#endregion

		/// <summary>
		/// A null result can mean either that the getter returned null or that it threw, since the
		/// exception is logged and swallowed.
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

		/// <summary>
		/// Returns an empty string when nothing is found. Each directory is checked for the .dll
		/// before the .exe, and the caller's directories all come before the configured ones.
		/// </summary>
		public static string ResolveAssemblyPath(string assemblyName, IEnumerable<string> probingDirectories)
		{
			if (String.IsNullOrEmpty(assemblyName) || probingDirectories == null)
				return String.Empty;

			string[] assemblyInfo = assemblyName.Split(',');
			if (assemblyInfo.Length == 0)
				return String.Empty;

			string fileName = assemblyInfo[0];

			foreach (string directory in probingDirectories)
			{
				string root = Path.GetFullPath(directory);

				string testAssemblyPath = Path.Combine(root, fileName + ".dll");
				if (File.Exists(testAssemblyPath))
					return testAssemblyPath;

				testAssemblyPath = Path.Combine(root, fileName + ".exe");
				if (File.Exists(testAssemblyPath))
					return testAssemblyPath;
			}

			// now check the internal probing paths
			foreach (string directory in AppProbingPathDirectories.Value)
			{
				string testAssemblyPath = Path.Combine(directory, fileName + ".dll");
				if (File.Exists(testAssemblyPath))
					return testAssemblyPath;

				testAssemblyPath = Path.Combine(directory, fileName + ".exe");
				if (File.Exists(testAssemblyPath))
					return testAssemblyPath;
			}

			return String.Empty;
		}

		public static Type GetMergeType(string mergeTypeName)
		{
			if (mergeTypeName.Length <= 0)
			{
				return null;
			}

			// The first alias whose trimmed name matches, ignoring case, swaps in its type name;
			// otherwise the given name goes to Type.GetType unchanged.
			IList<MergeStrategyAlias> aliases = Configuration.Instance.MergeStrategyAliases;
			for (int i = 0; i < aliases.Count; i++)
			{
				if (String.Compare(aliases[i].Name.Trim(), mergeTypeName.Trim(), StringComparison.CurrentCultureIgnoreCase) == 0)
				{
					mergeTypeName = aliases[i].TypeName;
					break;
				}
			}

			try
			{
				// Yields null for an unknown type, and any exception is also turned into null
				// below.
				return Type.GetType(mergeTypeName);
			}
			catch { }

			return null;
		}

		public static Regex GetLangaugeRegionRegex(string language, string defaultLanguage)
		{
			if (language.Trim().Length == 0)
				language = defaultLanguage;

			IList<LanguageRegionDefinition> definitions = Configuration.Instance.LanguageRegionDefinitions;
			int i;
			LanguageRegionDefinition definition = null;
			for (i = 0; i < definitions.Count; i++)
			{
				definition = definitions[i];
				if (definition.LanguageKeys.Any(key => String.Compare(key, language, StringComparison.CurrentCultureIgnoreCase) == 0))
					break;
			}

			// The loop ran past the end only when no definition listed the language, so null means
			// unsupported.
			if (i == definitions.Count)
				return null;

			// Combines the definition's end and start patterns into named groups, end first, so
			// callers can tell which one matched.
			var pattern = String.Format("(?:(?<endregion>{0})|(?<region>{1}))", definition.RegionEndRegex, definition.RegionStartRegex);

			return new Regex(pattern, RegexOptions.Multiline | RegexOptions.Compiled);
		}

		public static Encoding GetEncoding(string encoding, Encoding defaultEncoding)
		{
			try
			{
				// An unrecognised encoding name falls back to the default instead of throwing.
				return !string.IsNullOrEmpty(encoding) ? Encoding.GetEncoding(encoding) : defaultEncoding;
			}
			catch
			{
				return defaultEncoding;
			}
		}

		public static int GetFilesHashCode(IEnumerable<string> fileDependencies)
		{
			var hash = new HashCodeCombiner();

			// Sorting a copy leaves the caller's sequence as it was and makes the hash independent
			// of order and letter case, so ["b.cs", "A.cs"] hashes like ["a.cs", "B.cs"].
			var dependencies = fileDependencies.ToList();
			dependencies.Sort(StringComparer.OrdinalIgnoreCase);

			foreach (string filePath in dependencies)
				hash.AddFile(filePath);

			return hash.CombinedHash32;
		}

		public static string GetResourceStreamText(string name)
		{
			Assembly a = Assembly.GetAssembly(typeof(Util));
			string[] names = a.GetManifestResourceNames();

			// The resource name must match exactly, including case; a missing one gives an empty
			// string.
			if (Array.Exists(names, resourceName => resourceName == name))
			{
				using (StreamReader sr = new StreamReader(a.GetManifestResourceStream(name)))
				{
					return sr.ReadToEnd();
				}
			}

			return string.Empty;
		}

		public static void CreateFile(string fileName, string contents)
		{
			CreateFile(fileName, contents, null);
		}

		public static void CreateFile(string fileName, string contents, Encoding encoding)
		{
			PathHelper.CreateDirectory(fileName);

			if (encoding == null)
				encoding = Encoding.UTF8;

			// FileMode.Create truncates any existing file, and the default Encoding.UTF8 writes a
			// byte order mark.
			using (FileStream fs = new FileStream(fileName, FileMode.Create, FileAccess.Write))
			{
				using (StreamWriter sw = new StreamWriter(fs, encoding))
				{
					sw.Write(contents);
				}
			}
		}

		private static IEnumerable<string> GetProbingDirectories()
		{
			string applicationDirectory = Configuration.Instance.ApplicationDirectory;
			var directories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			string[] paths = Configuration.Instance.ProbingPath.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries);
			foreach (string path in paths)
			{
				if (String.IsNullOrEmpty(path))
					continue;

				// Relative entries are resolved against the application directory, so "bin; lib"
				// under C:\App becomes C:\App\bin and C:\App\lib. The set then drops duplicates,
				// ignoring case.
				string directory = path.Trim();
				if (!Path.IsPathRooted(directory))
					directory = Path.Combine(applicationDirectory, directory);

				directory = Path.GetFullPath(directory);
				directories.Add(directory);
			}

			directories.Add(applicationDirectory);
			return directories;
		}
	}
}
