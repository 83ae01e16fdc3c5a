/*
 * Saves a template's property values to a per-template .csp file in the configured cache directory
 * and restores them later. The file is named by the hash code of the template's full path.
 * Templates without a full path are skipped, and load failures are ignored.
 */
using System;
using System.IO;

namespace CodeSmith.Engine
{
	public class PropertySetCache
	{
		public static void SavePropertySetToCache(CodeTemplate template)
		{
			if (template == null)
				return;

			string path = GetCacheFile(template);

			if (!string.IsNullOrEmpty(template.CodeTemplateInfo.FullPath))
				template.SavePropertiesToXmlFile(path);
		}

		public static void LoadPropertySetFromCache(CodeTemplate template)
		{
			if (template == null)
				return;

			string path = GetCacheFile(template);

			if (!File.Exists(path))
				return;

			// Any restore failure is swallowed, and the template keeps whatever property values it
			// already had.
			try
			{
				template.RestorePropertiesFromXmlFile(path);
			}
			catch (Exception)
			{
			}
		}

		private static string GetCacheFile(CodeTemplate template)
		{
			if (template == null || template.CodeTemplateInfo == null || string.IsNullOrEmpty(template.CodeTemplateInfo.FullPath))
				return null;

			// The cache directory is created on demand, even on the load path before any file is
			// checked.
			string propertySetCachePath = Configuration.Instance.PropertySetCacheDirectory;
			if (!Directory.Exists(propertySetCachePath))
				Directory.CreateDirectory(propertySetCachePath);

			string filePath = template.CodeTemplateInfo.FullPath.GetHashCode().ToString();

			string path = System.IO.Path.Combine(propertySetCachePath, filePath);
			path = System.IO.Path.ChangeExtension(path, ".csp");

			return path;
		}
	}
}
