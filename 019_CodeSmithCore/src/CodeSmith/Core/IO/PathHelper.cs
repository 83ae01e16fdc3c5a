using System;
using System.IO;
using System.Linq;

namespace CodeSmith.Core.IO
{
	public static class PathHelper
	{
		private static readonly char[] _separators = { '\\', '/' };

		/// <summary>
		/// The path of toPath seen from the directory fromDirectory, such as "..\b\c.cs" (with this
		/// system's separator); names compare ignoring case and either separator is accepted.
		/// toPath is returned unchanged when the two lie on different drives, and "." when they
		/// are the same.
		/// </summary>
		public static string RelativePathTo(string fromDirectory, string toPath)
		{
			if (fromDirectory == null)
				throw new ArgumentNullException("fromDirectory");
			if (toPath == null)
				throw new ArgumentNullException("toPath");

			if (Path.IsPathRooted(fromDirectory) && Path.IsPathRooted(toPath)
				&& !string.Equals(Path.GetPathRoot(fromDirectory), Path.GetPathRoot(toPath), StringComparison.OrdinalIgnoreCase))
				return toPath;

			string[] from = fromDirectory.Split(_separators, StringSplitOptions.RemoveEmptyEntries);
			string[] to = toPath.Split(_separators, StringSplitOptions.RemoveEmptyEntries);

			int common = 0;
			while (common < from.Length && common < to.Length && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
				common++;

			string[] relative = Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common)).ToArray();
			return relative.Length == 0 ? "." : string.Join(Path.DirectorySeparatorChar.ToString(), relative);
		}

		/// <summary>
		/// Creates the directory that will hold the given file, if it is missing.
		/// </summary>
		public static void CreateDirectory(string fileName)
		{
			string directory = Path.GetDirectoryName(Path.GetFullPath(fileName));
			if (!Directory.Exists(directory))
				Directory.CreateDirectory(directory);
		}

		/// <summary>
		/// Expands environment variables such as %TEMP%; a leading "~" stands for the program's
		/// base directory.
		/// </summary>
		public static string ExpandPath(string path)
		{
			path = Environment.ExpandEnvironmentVariables(path);
			if (path.StartsWith("~"))
				path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path.Substring(1).TrimStart(_separators));

			return path;
		}

		/// <summary>
		/// The file name itself when no such file exists; otherwise the first free name of the
		/// form "name (2).ext", "name (3).ext", ...
		/// </summary>
		public static string GetUniqueName(string fileName)
		{
			string directory = Path.GetDirectoryName(fileName) ?? string.Empty;
			string name = Path.GetFileNameWithoutExtension(fileName);
			string extension = Path.GetExtension(fileName);

			string unique = fileName;
			for (int i = 2; File.Exists(unique) || Directory.Exists(unique); i++)
				unique = Path.Combine(directory, string.Format("{0} ({1}){2}", name, i, extension));

			return unique;
		}
	}
}
