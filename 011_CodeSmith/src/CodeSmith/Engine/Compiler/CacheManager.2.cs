/*
 * Keeps compiled-template cache entries on disk under a root directory, with one folder per key
 * that holds a cache.json and one or more data folders. Add writes the JSON with the assembly path
 * made relative to the entry folder, and GetCacheEntry makes that path absolute again on read, so
 * the two must stay in step. Cleanup, Clear and the background part of Add prune folders, and
 * GetManager hands out one shared instance per root.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using CodeSmith.Core;
using CodeSmith.Core.Extensions;
using CodeSmith.Core.IO;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Compiler
{
	public class CacheManager
	{
		private const string CACHE_FILENAME = "cache.json";
		private readonly string _rootDirectory;
		private CacheManager(string rootDirectory)
		{
			_rootDirectory = rootDirectory;

			if (!Directory.Exists(rootDirectory))
				Directory.CreateDirectory(rootDirectory);
		}

		public string GetCacheEntryDirectory(string key)
		{
			// The entry folder is named after the key's hash code, not the key itself, and is
			// created on demand so callers always get an existing path.
			var path = Path.Combine(_rootDirectory, key.GetHashCode().ToString());

			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			return path;
		}

		public string GetCacheEntryDataDirectory(string key)
		{
			var keyPath = GetCacheEntryDirectory(key);

			string randomPath;
			// Path.GetRandomFileName gives an 8.3 name. Dropping the extension leaves an
			// eight-character folder name, and a new one is drawn until it is unused.
			do
				randomPath = Path.Combine(keyPath, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
			while (Directory.Exists(randomPath));

			Directory.CreateDirectory(randomPath);

			return randomPath;
		}

		private string GetCacheEntryPath(string key)
		{
			return Path.Combine(GetCacheEntryDirectory(key), CACHE_FILENAME);
		}

		public void Cleanup()
		{
			// Deletions are collected first and done after the scan, so the directory enumeration
			// is not disturbed.
			var invalidDirectories = new List<string>();

			foreach (string directory in Directory.GetDirectories(_rootDirectory))
			{
				string cacheFilePath = Path.Combine(directory, CACHE_FILENAME);

				if(!File.Exists(cacheFilePath))
				{
					invalidDirectories.Add(directory);
					continue;
				}

				var cacheEntry = GetCacheEntry(cacheFilePath);

				// An unreadable or invalid entry removes its whole folder. An entry with no
				// assembly path keeps cache.json but loses every data folder. Otherwise only data
				// folders other than the assembly's own are removed, compared case-insensitively.
				if (cacheEntry == null || !cacheEntry.IsValid())
					invalidDirectories.Add(directory);
				else if (string.IsNullOrEmpty(cacheEntry.PathToAssembly))
					invalidDirectories.AddRange(Directory.GetDirectories(directory));
				else
				{
					string dir = Path.GetDirectoryName(cacheEntry.PathToAssembly);

					foreach (string subDirectory in Directory.GetDirectories(directory))
					{
						if (dir != null && dir.ToLowerInvariant() != subDirectory.ToLowerInvariant())
							invalidDirectories.Add(subDirectory);
					}
				}
			}

			// delete cache directories with invalid cache entries
			foreach (var directory in invalidDirectories)
			{
				try
				{
					if (Directory.Exists(directory))
						Directory.Delete(directory, true);
				}
				catch (Exception ex)
				{
					// A failed delete is logged, and the loop goes on with the next folder.
					Logger.Log.Error(ex, "Unable to delete invalidated cache folder.");
				}
			}
		}

		public void Clear()
		{
			foreach (string directory in Directory.GetDirectories(_rootDirectory))
			{
				try
				{
					if (Directory.Exists(directory))
						Directory.Delete(directory, true);
				}
				catch (Exception ex)
				{
					Logger.Log.Error(ex, "Unable to clear cache folder.");
				}
			}
		}

		public void Add(CacheEntry entry)
		{
			if (entry == null)
				return;

			// Stamps the entry and rewrites PathToAssembly relative to the entry folder before
			// saving, so the caller's object is changed too.
			entry.CompilerVersion = VersionCheck.GetShortVersion();
			entry.PathToAssembly = Core.IO.PathHelper.RelativePathTo(GetCacheEntryDirectory(entry.CacheKey), entry.PathToAssembly);

			var path = GetCacheEntryPath(entry.CacheKey);

			// Taken before saving, so the background pass only removes folders created before this
			// call and not ones made by a later compile.
			var currentTime = DateTime.Now;

			JsonSerializer.Serialize(path, entry);

			// Runs without being awaited. It deletes the entry's other data folders but keeps the
			// one holding the assembly, and it swallows any failure.
			Task.Factory.StartNew(() =>
			{
				//clean up old directories
				string assemblyDirectory = Path.Combine(GetCacheEntryDirectory(entry.CacheKey), Path.GetDirectoryName(entry.PathToAssembly));

				foreach (string directory in Directory.GetDirectories(GetCacheEntryDirectory(entry.CacheKey)))
				{
					try
					{
						if (!string.Equals(assemblyDirectory, directory, StringComparison.OrdinalIgnoreCase))
						{
							if (Directory.GetCreationTime(directory) < currentTime && Directory.Exists(directory))
							{
								CodeSmith.Core.Extensions.RetryUtil.Retry(() => System.IO.Directory.Delete(directory, true), 3, 100);
							}

						}
					}
					catch
					{
					}
				}
			});
		}

		public void Delete(CacheEntry entry)
		{
			if (entry == null)
				return;
			try
			{
				// Only the folder holding the assembly is removed; the entry folder and its
				// cache.json stay.
				string shadowDirectory = Path.GetDirectoryName(entry.PathToAssembly);

				if (shadowDirectory != null && Directory.Exists(shadowDirectory))
					Directory.Delete(shadowDirectory, true);
			}
			catch (Exception ex)
			{
				Logger.Log.Error(ex, "Unable to delete invalidated cache folder.");
			}
		}

		public CacheEntry Get(string key)
		{
			if (string.IsNullOrEmpty(key))
				return null;

			return GetCacheEntry(GetCacheEntryPath(key));
		}

		public List<CacheEntry> GetCacheEntries()
		{
			var entries = new List<CacheEntry>();

			foreach (string directory in Directory.GetDirectories(_rootDirectory))
			{
				string cacheFilePath = Path.Combine(directory, CACHE_FILENAME);

				if (!File.Exists(cacheFilePath))
					continue;

				var entry = GetCacheEntry(cacheFilePath);

				if (entry == null)
					continue;

				entries.Add(entry);
			}

			return entries;
		}

		public CacheEntry GetCacheEntry(string filePath)
		{
			if (!File.Exists(filePath))
				return null;

			try
			{
				var entry = JsonSerializer.DeserializeFile<CacheEntry>(filePath);
				// Undoes the relative path stored by Add. Any read or parse failure yields null
				// instead of an exception.
				entry.PathToAssembly = Path.Combine(GetCacheEntryDirectory(entry.CacheKey), entry.PathToAssembly);
				return entry;
			}
			catch (Exception)
			{
				return null;
			}
		}

		private static readonly ConcurrentDictionary<string, CacheManager> _managers = new ConcurrentDictionary<string, CacheManager>(StringComparer.OrdinalIgnoreCase);
		public static CacheManager GetManager(string rootDirectory)
		{
			// Keys are compared case-insensitively. Under contention the factory may run more than
			// once, which only repeats the directory check.
			return _managers.GetOrAdd(rootDirectory, d => new CacheManager(d));
		}
	}
}
