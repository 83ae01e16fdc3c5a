using System;
using System.Security.Cryptography;
using System.IO;
using System.Collections;
using System.Xml.Serialization; 

namespace CodeSmith.Engine
{
	/// <summary>
	/// A cache for templates, which will allow for easier storage of part templates and external templates.
	/// This class should not be used directly, only by the proper engine implementation.
	/// </summary>
	[XmlRoot("codeTemplateCache")]
	public class CodeTemplateCache
	{		
		/// <summary>
		/// Single shared instance, loaded lazily by GetCache; the static methods all work on this
		/// one object.
		/// </summary>
		static CodeTemplateCache cache = null;
		/// <summary>
		/// Empty means not yet resolved; GetTemplateCacheDirectory fills it once and ends it with a
		/// backslash.
		/// </summary>
		static string directory = String.Empty;
		
		private ArrayList templates = new ArrayList();

		public CodeTemplateCache()
		{
		}
		
		[XmlArray("templateList")]
		[XmlArrayItem("template", typeof(CodeTemplateCacheItem))]
		public ArrayList Templates
		{
			get { return templates; }
			set { templates = value; }
		}

		private static string CacheFilename
		{
			get { return CodeTemplateCache.GetTemplateCacheDirectory() + "CodeSmith.Cache"; }
		}
		
		/// <summary>
		/// Add a new item to the cache.
		/// </summary>
		/// <param name="item">A Template Item.</param>
		public void Add(CodeTemplateCacheItem item)
		{
			// Stamping the current version means items written by another engine version are never
			// matched by the path lookups.
			item.EngineVersion = VersionCheck.GetCurrentVersion().ToString();
			
			//remove previous items at same path
			CodeTemplateCacheItem previous = FindByTemplatePath(item.TemplatePath);
			// Loops because FindByTemplatePath returns one match at a time; afterwards at most one
			// current-version item exists per path.
			while (previous != null)
			{
				// Items from other engine versions at the same path are not found here and stay
				// until Cleanup drops them.
				Templates.Remove(previous);
				previous = FindByTemplatePath(item.TemplatePath);
			}
			
			Templates.Add(item);
		}
		
		/// <summary>
		/// Find an item in the cache using the path to the template.
		/// </summary>
		/// <param name="templatePath">The path to the template in question.</param>
		/// <returns>A CodeTemplateCacheItem object.</returns>
		public CodeTemplateCacheItem FindByTemplatePath(string templatePath)
		{
			string currentVersion = VersionCheck.GetCurrentVersion().ToString();
			for (int index = 0; index < Templates.Count; index++)
			{
				CodeTemplateCacheItem item = (CodeTemplateCacheItem)Templates[index];
				// The path match ignores case, so "C:\T.cst" and "c:\t.cst" are one entry.
				if (String.Compare(item.TemplatePath, templatePath, true) == 0 &&
						currentVersion == item.EngineVersion)
				return (CodeTemplateCacheItem)Templates[index];
			}
			return null;
		}
	    
		/// <summary>
		/// Find an item in the cache using the path to the compiled assembly.
		/// </summary>
		/// <param name="assemblyLocation">The path to the assembly in question.</param>
		/// <returns>A CodeTemplateCacheItem object.</returns>
		public CodeTemplateCacheItem FindByAssemblyLocation(string assemblyLocation)
		{
			// No version check here, so Cleanup can match assemblies left by older engine
			// versions.
			for (int index = 0; index < Templates.Count; index++)
				if (String.Compare(((CodeTemplateCacheItem)Templates[index]).AssemblyLocation, assemblyLocation, true) == 0)
					return (CodeTemplateCacheItem)Templates[index];
			
			return null;
		}
	    	       
		/// <summary>
		/// Find an item in the cache using the path to the template and the hashcode of the content.  This hashcode will
		/// generally be that of the template contents with all line endings and comments stripped.
		/// </summary>
		/// <param name="templatePath">The path to the template in question.</param>
		/// <param name="hashCode">The hashcode from the template with comments and line endings striped.</param>
		/// <returns>A CodeTemplateCacheItem object.</returns>
		public CodeTemplateCacheItem FindByTemplatePathAndContentHashCode(string templatePath, int hashCode)
		{
			string currentVersion = VersionCheck.GetCurrentVersion().ToString();
			for (int index = 0; index < Templates.Count; index++)
			{
				CodeTemplateCacheItem item = (CodeTemplateCacheItem)Templates[index];
				if (String.Compare(item.TemplatePath, templatePath, true) == 0
					&& item.ContentHashCode == hashCode
					&& currentVersion == item.EngineVersion)
					return item;
			}
			
			return null;
		}
        
		/// <summary>
		/// Get the template cache directory.
		/// </summary>
		public static string GetTemplateCacheDirectory()
		{
			if (directory.Length == 0)
			{
				string directoryPath = Path.Combine(Configuration.ApplicationConfigurationDirectory, "Cache") + Path.DirectorySeparatorChar;
				
				directory = directoryPath;
				
				if (!Directory.Exists(directory))
					Directory.CreateDirectory(directory);
			}
			
			return directory;        
		} 

		public static CodeTemplateCache GetCache()
		{
			if (cache == null)
			{
				// The file missing, unreadable or malformed all give an empty cache.
				if (File.Exists(CodeTemplateCache.CacheFilename))
				{
					FileStream fs = null;
					
					try
					{
						fs = new FileStream(CodeTemplateCache.CacheFilename, FileMode.Open, FileAccess.Read, FileShare.Read);

						XmlSerializer serializer = new XmlSerializer(typeof(CodeTemplateCache));
						cache = (CodeTemplateCache)serializer.Deserialize(fs);
					}
					catch
					{
						//while this shouldn't happen because it's just a cache, we don't want to cause an error either. 
						cache = new CodeTemplateCache();
					}
					finally
					{
						if (fs != null)
							fs.Close();
					}
				}
				else
					cache = new CodeTemplateCache();
			}
			
			return cache;
		}

		public static void Cleanup()
		{
			CodeTemplateCache cache = CodeTemplateCache.GetCache();
			
			bool cleanCache = false;
			ArrayList templates = new ArrayList();
			for (int index = 0; index < cache.Templates.Count; index++)
			{
				CodeTemplateCacheItem item = (CodeTemplateCacheItem)cache.Templates[index];
				
				// Keeps only items with an assembly path, template path and version that are not
				// blank and whose assembly still exists; any drop marks the cache for saving.
				if (item.AssemblyLocation.Trim().Length != 0 && item.TemplatePath.Trim().Length != 0 && item.EngineVersion.Trim().Length != 0 && File.Exists(item.AssemblyLocation))
				{
					templates.Add(item);
				}
				else
				{
					cleanCache = true;
				}
			}
			
			if (cleanCache)
				cache.Templates = templates;
			
			// Every file in the cache directory is deleted unless it is the cache file itself or a
			// dll/pdb owned by an unexpired item.
			string[] files = Directory.GetFiles(CodeTemplateCache.GetTemplateCacheDirectory(), "*.*");
			for (int index = 0; index < files.Length; index++)
			{
				FileInfo info = new FileInfo(files[index]);
				CodeTemplateCacheItem cacheItem = null;
				
				bool remove = true;
				
				if (String.Compare(files[index], CodeTemplateCache.CacheFilename, true) == 0)
					remove = false;
				
				// The extension check is case-sensitive, so ".DLL" files are treated as orphans.
				if (info.Extension == ".dll")
				{
					cacheItem = cache.FindByAssemblyLocation(files[index]);
					if (cacheItem != null && cacheItem.ExpirationDate >= DateTime.Now)
						remove = false;
				}
				if (info.Extension == ".pdb")
				{
					// A pdb lives or dies with the dll of the same name.
					cacheItem = cache.FindByAssemblyLocation(Path.ChangeExtension(files[index], ".dll"));
					if (cacheItem != null && cacheItem.ExpirationDate >= DateTime.Now)
						remove = false;
				}
				
				if (remove)
				{
					try
					{
						// An expired item is dropped from the list together with its file.
						if (cacheItem != null)
						{
							cache.Templates.Remove(cacheItem);
							cleanCache = true;
						}
						File.Delete(files[index]);
					}
					catch (Exception){}
				}
			}
			// Saves only when something changed.
			if (cleanCache)
				cache.Save();
		}
	    
		/// <summary>
		/// Save the Cache.
		/// </summary>
		public void Save()
		{
			lock (this)
			{
				XmlSerializer serializer = new XmlSerializer(typeof(CodeTemplateCache));
				FileStream fs = null;
				int i = 0;
				// An IOException, such as another process holding the file, is retried up to five
				// times at 500 ms apart, about 2.5 s in all; after that, or on any other error,
				// the save is abandoned without raising.
				while (true)
				{
					try
					{
						// FileMode.Create truncates, so a failed serialize can leave a partial
						// file, which GetCache then reads as an empty cache.
						fs = new FileStream(CodeTemplateCache.CacheFilename, FileMode.Create, FileAccess.Write, FileShare.None);
						serializer.Serialize(fs, this);
					}
					catch (IOException)
					{
						i++;
						if ( i <= 5 )
						{
							System.Threading.Thread.Sleep(500);
							continue;
						}
					}
					catch
					{}
					finally
					{
						if (fs != null)
							fs.Close();
					}
					break;
				}
			}
		}
	}
}
