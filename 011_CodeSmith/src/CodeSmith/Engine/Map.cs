using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace CodeSmith.Engine
{
	/// <summary>
	/// A map is used primarily by the input source.
	/// </summary>
	public class Map
	{
		/// <summary>
		/// Default namespace for serialization.
		/// </summary>
		public const string DefaultNamespace = "http://www.templates.example/schema/csmap.xsd";

		/// <summary>
		/// Default CodeSmith Map file extension: <c>.csmap</c>
		/// </summary>
		public const string DefaultExtension = ".csmap";

		const string MapPattern = "*" + DefaultExtension;

		/// <summary>
		///  Get the list of all .csmap files.
		/// </summary>
		/// <returns>List of <c>FileInfo</c> objects found in the templates paths.</returns>
		public static List<FileInfo> GetMapFiles()
		{
			var result = new List<FileInfo>();
			foreach (DirectoryInfo templatePath in GetMapFolders())
			{
				// Folders that do not exist are skipped. Subfolders are searched as well.
				if (templatePath.Exists)
					result.AddRange(
						templatePath.GetFiles(MapPattern, SearchOption.AllDirectories)
						);
			}

			return result;
		}

		/// <summary>
		/// Get the list of maps paths.
		/// </summary>
		/// <returns>List of <c>DirectoryInfo</c> objects of the templates paths.</returns>
		public static List<DirectoryInfo> GetMapFolders()
		{
			return new List<DirectoryInfo>
				{
					new DirectoryInfo(Configuration.Instance.CodeSmithMapsDirectory)
				};
		}

		/// <summary>
		/// Loads a <c>Map</c> collection from a CodeSmith Map file (.csmap).
		/// </summary>
		/// <param name="fullPath">The absolute path to the map file (.csmap).</param>
		/// <returns>
		/// Collection of <c>Maps</c> found in the file.
		/// </returns>
		public static MapCollection Load(string fullPath)
		{
			return new MapCollection(fullPath);
		}

		/// <summary>
		/// Load a map from the a manner like an include.
		/// </summary>
		/// <param name="name">The name of the map to load</param>
		/// <param name="baseDirectory">The base directory from which to search for the map.</param>
		public static MapCollection LoadFromName(string name, string baseDirectory = null)
		{
			// If the baseDirectory is null or empty, we default to
			// the running template's directory.
			if (string.IsNullOrEmpty(baseDirectory))
			{
				// With no base directory, the running template's folder is used. When there is no
				// template context, the base directory stays empty.
				if (TemplateContext.Current != null && TemplateContext.Current.CodeTemplate != null && TemplateContext.Current.CodeTemplate.CodeTemplateInfo != null)
					baseDirectory = TemplateContext.Current.CodeTemplate.CodeTemplateInfo.DirectoryName;
			}

			string fullPath;

			// The first path in search order wins. Null is returned when the map is not found
			// anywhere.
			if (TryResolvePath(name, baseDirectory, out fullPath))
				return new MapCollection(fullPath);

			return null;
		}

		/// <summary>
		/// Loads a Map from multiple locations.
		/// </summary>
		/// <param name="name">The name of the map to load</param>
		/// <param name="baseDirectory">The base directory from which to search for the map.</param>
		/// <returns>A Map collection.</returns>
		public static MapCollection LoadMergedFromName(string name, string baseDirectory = null)
		{
			return LoadMerged(name, baseDirectory);
		}

		static MapCollection LoadMerged(string name, string baseDirectory = null)
		{
			// If the baseDirectory is null or empty, we default to
			// the running template's directory.
			if (string.IsNullOrEmpty(baseDirectory))
			{
				if (TemplateContext.Current != null && TemplateContext.Current.CodeTemplate != null && TemplateContext.Current.CodeTemplate.CodeTemplateInfo != null)
					baseDirectory = TemplateContext.Current.CodeTemplate.CodeTemplateInfo.DirectoryName;
			}


			MapCollection map = null;
			// reverse the list so the last maps are the higher priority versions and will override the previous matches.
			foreach (MapCollection m in ResolveMapNamePaths(name, baseDirectory).Reverse().Select(s => new MapCollection(s)))
			{
				if (map == null)
					map = m;
				else
					map.Merge(m);
			}

			return map;
		}

		/// <summary>
		/// Attempts to resolve the path of a map with a given base directory.
		/// </summary>
		/// <param name="mapName">Name of the map.</param>
		/// <param name="baseDirectory">The base directory.</param>
		/// <param name="fullPath">The full path.</param>
		/// <returns>true if it was resolved, else false</returns>
		public static bool TryResolvePath(string mapName, string baseDirectory, out string fullPath)
		{
			fullPath = null;

			// A blank name returns false here instead of the exception ResolveMapNamePaths would
			// throw.
			if (string.IsNullOrWhiteSpace(mapName))
				return false;

			fullPath = ResolveMapNamePaths(mapName, baseDirectory).FirstOrDefault();

			return !string.IsNullOrEmpty(fullPath);
		}

		/// <summary>
		/// Resolves a map name the same way the CodeTemplate.Render method or an include directive would.
		/// </summary>
		/// <param name="mapName">The name of the map or the full path.</param>
		/// <param name="baseDirectory">The base directory from which to search for the template.</param>
		public static string[] ResolveMapNamePaths(string mapName, string baseDirectory)
		{
			if (string.IsNullOrWhiteSpace(mapName))
				throw new ArgumentNullException("mapName");

			// A rooted path is returned as given, without checking that the file exists.
			if (Path.IsPathRooted(mapName))
				return new[] { mapName };

			var result = new List<string>();
			baseDirectory = !string.IsNullOrEmpty(baseDirectory) ? baseDirectory.Trim() : string.Empty;

			// The first lookup uses the name exactly as given, subfolders included, and resolves
			// it against the current directory when the base is empty.
			string fullPath = Path.GetFullPath(Path.Combine(baseDirectory, mapName));
			if (File.Exists(fullPath))
				result.Add(fullPath);

			// try again with .csmap extension
			mapName = Path.GetFileName(mapName);
			// Later lookups use only the file name, with .csmap appended unless the extension is
			// already .csmap or .xml. For example, "Sub/Types" becomes "Types.csmap", while
			// "Types.xml" stays unchanged.
			string extension = Path.GetExtension(mapName);
			if (!string.Equals(extension, DefaultExtension, StringComparison.OrdinalIgnoreCase) && !string.Equals(extension, ".xml", StringComparison.OrdinalIgnoreCase))
				mapName = mapName + DefaultExtension;

			fullPath = Path.Combine(baseDirectory, mapName);
			if (File.Exists(fullPath))
				result.Add(fullPath);

			// The search order sets priority: base folder, current template, root template,
			// configured maps folder, user Maps, then application Maps. The same file can be
			// listed twice when two of these folders coincide.
			if (TemplateContext.Current != null && TemplateContext.Current.CodeTemplate != null)
			{
				if (TemplateContext.Current.CodeTemplate.CodeTemplateInfo != null)
				{
					fullPath = Path.Combine(TemplateContext.Current.CodeTemplate.CodeTemplateInfo.DirectoryName, mapName);
					if (File.Exists(fullPath))
						result.Add(fullPath);
				}

				if (TemplateContext.Current.RootCodeTemplate != null && TemplateContext.Current.RootCodeTemplate.CodeTemplateInfo != null)
				{
					fullPath = Path.Combine(TemplateContext.Current.RootCodeTemplate.CodeTemplateInfo.DirectoryName, mapName);
					if (File.Exists(fullPath))
						result.Add(fullPath);
				}
			}

			// using a template data directory
			fullPath = Path.Combine(Configuration.Instance.CodeSmithMapsDirectory, mapName);
			if (File.Exists(fullPath))
				result.Add(fullPath);

			fullPath = Path.Combine(Path.Combine(Configuration.UserConfigurationDirectory, "Maps"), mapName);
			if (File.Exists(fullPath))
				result.Add(fullPath);

			fullPath = Path.Combine(Path.Combine(Configuration.Instance.ApplicationDirectory, "Maps"), mapName);
			if (File.Exists(fullPath))
				result.Add(fullPath);

			return result.ToArray();
		}
	}
}
