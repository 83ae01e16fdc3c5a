/*
 * Finds map definition files on disk and loads them as MapCollection objects. GetMapFiles
 * recursively scans each folder from GetMapFolders, which returns only the configured maps
 * directory. LoadFromName takes the running template's directory when a template context is
 * available and passes it to TryResolvePath. TryResolvePath adds the map extension where needed
 * and probes a fixed sequence of folders until a file exists.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.IO;

namespace CodeSmith.Engine
{
    public class Map
    {
        public const string DefaultNamespace = "http://www.codesmithtools.com/schema/csmap.xsd";
        public const string DefaultExtension = ".csmap";
        private const string DefaultSearch = "*" + DefaultExtension;

        /// <summary>
        /// Returns the matching files in folder order, including subfolders; if no folder exists,
        /// the list is empty.
        /// </summary>
        public static List<FileInfo> GetMapFiles()
        {
            var files = new List<FileInfo>();

            foreach (DirectoryInfo directory in GetMapFolders())
            {
                // Skipping a missing folder avoids the DirectoryNotFoundException that GetFiles
                // would otherwise throw.
                if (directory.Exists)
                	files.AddRange(directory.GetFiles(DefaultSearch, SearchOption.AllDirectories));
            }

        	return files;
        }

        public static List<DirectoryInfo> GetMapFolders()
        {
            var folders = new List<DirectoryInfo>();

			folders.Add(new DirectoryInfo(Configuration.Instance.CodeSmithMapsDirectory));

            return folders;
        }

        public static MapCollection Load(string fullPath)
        {
            return new MapCollection(fullPath);
        }

		/// <summary>
		/// baseDirectory stays null when there is no current template or template info, and
		/// TryResolvePath treats null as empty. Returns null instead of throwing when no file is
		/// found.
		/// </summary>
		public static MapCollection LoadFromName(string name)
		{
			string baseDirectory = null;

			if (TemplateContext.Current != null && TemplateContext.Current.CodeTemplate != null && TemplateContext.Current.CodeTemplate.CodeTemplateInfo != null)
				baseDirectory = TemplateContext.Current.CodeTemplate.CodeTemplateInfo.DirectoryName;

			string fullPath;

			if (TryResolvePath(name, baseDirectory, out fullPath))
				return new MapCollection(fullPath);

			return null;
		}

        /// <summary>
        /// Returns true with fullPath set to an existing file. On false, fullPath holds the last
        /// candidate tried, not a usable path. A relative name is tried in this order:
        /// baseDirectory, the maps directory, the user Maps folder, the application Maps folder,
        /// the current template's folder, the root template's folder, and finally the working
        /// directory.
        /// </summary>
        public static bool TryResolvePath(string mapName, string baseDirectory, out string fullPath)
		{
			fullPath = mapName;

			if (String.IsNullOrWhiteSpace(mapName))
				return false;

			// With an empty base, Path.Combine returns mapName unchanged, so the first probe
			// resolves against the working directory.
			if (String.IsNullOrWhiteSpace(baseDirectory))
				baseDirectory = String.Empty;

			string ext = Path.GetExtension(mapName) ?? String.Empty;

			// Only the map extension and .xml are kept as they are; any other name gets the map
			// extension appended. For example, "Types" becomes "Types.csmap" and "types.map"
			// becomes "types.map.csmap".
			if (!ext.Equals(DefaultExtension, StringComparison.OrdinalIgnoreCase) &&
				!ext.Equals(".xml", StringComparison.OrdinalIgnoreCase))
			{
				fullPath = fullPath += DefaultExtension;
				mapName += DefaultExtension;
			}

			// A rooted path skips the folder search and is checked only as given, at the final
			// check.
			if (!Path.IsPathRooted(fullPath))
			{
				// search all directories

				// 1: folder of the .cst - this allow to find the csmap locally if it is in the project
				fullPath = Path.Combine(baseDirectory, mapName);

				if (File.Exists(fullPath))
					return true;

				// 2:CodeSmith Maps
				fullPath = Path.Combine(Configuration.Instance.CodeSmithMapsDirectory, mapName);

				if (File.Exists(fullPath))
					return true;

				// 3:User's Maps
				fullPath = Path.Combine(Configuration.UserConfigurationDirectory, "Maps");
				fullPath = Path.Combine(fullPath, mapName);

				if (File.Exists(fullPath))
					return true;

				// 4:Application's Maps
				fullPath = Path.Combine(Configuration.Instance.ApplicationDirectory, "Maps");
				fullPath = Path.Combine(fullPath, mapName);

				if (File.Exists(fullPath))
					return true;

				// 5: folder of the current cst
				if (TemplateContext.Current != null && TemplateContext.Current.CodeTemplate != null)
				{
                    fullPath = Path.Combine(TemplateContext.Current.CodeTemplate.CodeTemplateInfo.DirectoryName, mapName);
					if(File.Exists(fullPath))
						return true;

                    fullPath = Path.Combine(TemplateContext.Current.RootCodeTemplate.CodeTemplateInfo.DirectoryName, mapName);
					if (File.Exists(fullPath))
						return true;
				}
			}

			// Final fallback: the extended name as given, either rooted or relative to the working
			// directory.
			if (File.Exists(mapName))
			{
				fullPath = mapName;
				return true;
			}

			return false;
		}
    }
}
