/*
 * Manages a folder of cached compile outputs, with one manager per root directory shared through
 * GetManager. Each cache key maps to a subfolder named by the key's hash code. That subfolder
 * holds a cache.json entry plus randomly named data folders, one of which contains the compiled
 * assembly. Add saves the entry and, in the background, removes older data folders. Cleanup and
 * Clear prune the folder tree, and Get and GetCacheEntry read entries back with the assembly path
 * made absolute.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;

using CodeSmith.Core.Extensions;
using CodeSmith.Core.IO;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Compiler
{
	public class CacheManager
	{
		private const string cacheFile = @"cache.json";

		private static readonly ConcurrentDictionary<string, CacheManager> _managers =
				new ConcurrentDictionary<string, CacheManager>(StringComparer.OrdinalIgnoreCase);

		private readonly string _rootDirectory;

		/// <summary>
		/// Private so that GetManager hands out one instance per root, ignoring case. The root is
		/// created on first use.
		/// </summary>
		private CacheManager(string rootDirectory)
		{
			_rootDirectory = rootDirectory;

			if (!Directory.Exists(rootDirectory))
				Directory.CreateDirectory(rootDirectory);
		}

		/// <summary>
		/// The folder name is the key's string hash. Different keys whose hashes collide share a
		/// folder and its cache.json.
		/// </summary>
		public string GetCacheEntryDirectory(string key)
		{
			string dir = Path.Combine(_rootDirectory, key.GetHashCode().ToString());

			if (!Directory.Exists(dir))
				Directory.CreateDirectory(dir);

			return dir;
		}

		/// <summary>
		/// Creates a fresh data folder under the key's folder. Random names are retried until one
		/// is unused, so concurrent compiles of the same key get separate folders.
		/// </summary>
		public string GetCacheEntryDataDirectory(string key)
		{
			string dir = GetCacheEntryDirectory(key);
			string dataDir;

			do
			{
				// NOTE: We don't want the directory to have an extension because VS knows better. It we leave off
				// the extension then VS will build it as a folder.
				dataDir = Path.Combine(dir, Path.GetFileNameWithoutExtension(Path.GetRandomFileName()));
			} while (Directory.Exists(dataDir));
			Directory.CreateDirectory(dataDir);

			return dataDir;
		}

		private string GetCacheEntryFilePath(string key)
		{
			return Path.Combine(GetCacheEntryDirectory(key), cacheFile);
		}

		/// <summary>
		/// Marks key folders for deletion when they lack cache.json or their entry is unreadable or
		/// invalid. For a valid entry, every data folder except the one holding its assembly is
		/// marked; with no assembly path, all data folders are. Deletions are attempted one by one,
		/// and failures are logged without stopping the rest.
		/// </summary>
		public void Cleanup()
		{
			var invalidEntries = new List<string>();

			foreach (string subDir in Directory.GetDirectories(_rootDirectory))
			{
				string cachePath = Path.Combine(subDir, cacheFile);
				if (!File.Exists(cachePath))
				{
					invalidEntries.Add(subDir);
					continue;
				}

				CacheEntry entry = GetCacheEntry(cachePath);
				if (entry == null || !entry.IsValid())
				{
					invalidEntries.Add(subDir);
					continue;
				}

				if (string.IsNullOrEmpty(entry.PathToAssembly))
				{
					invalidEntries.AddRange(Directory.GetDirectories(subDir));
					continue;
				}
				else
				{
					string currentDirectory = Path.GetDirectoryName(entry.PathToAssembly);

					foreach (string dir in Directory.GetDirectories(subDir))
					{
						// Compares paths by lower-casing. Loaded entries hold an absolute assembly
						// path, so this matches the data folder by full path.
						if (currentDirectory == null || currentDirectory.ToLowerInvariant() == dir.ToLowerInvariant())
							continue;

						invalidEntries.Add(dir);
					}
				}
			}

			foreach (string entry in invalidEntries)
			{
				try
				{
					if (Directory.Exists(entry))
						Directory.Delete(entry, true);
				}
				catch (Exception ex)
				{
					Logger.Log.Error(ex, "Unable to delete invalidated cache folder.");
				}
			}
		}

		/// <summary>
		/// Deletes every key folder under the root, logging each failure and continuing. The root
		/// itself is kept.
		/// </summary>
		public void Clear()
		{
			if (!Directory.Exists(_rootDirectory))
				return;

			foreach (string entry in Directory.GetDirectories(_rootDirectory))
			{
				try
				{
					if (Directory.Exists(entry))
						Directory.Delete(entry, true);
				}
				catch (Exception ex)
				{
					Logger.Log.Error(ex, "Unable to clear cache folder.");
				}
			}
		}

		/// <summary>
		/// Stamps the compiler version and stores the assembly path relative to the key folder, so
		/// the cache can move. GetCacheEntry rebuilds the absolute path. The entry is changed in
		/// place before the background work starts.
		/// </summary>
		public void Add(CacheEntry entry)
		{
			if (entry == null)
				return;

			entry.CompilerVersion = VersionCheck.GetShortVersion();
			entry.PathToAssembly = PathHelper.RelativePathTo(GetCacheEntryDirectory(entry.CacheKey), entry.PathToAssembly);

			// Runs without waiting: it writes cache.json, then deletes sibling data folders
			// created before this call. Folders created afterwards by a concurrent compile are
			// therefore kept. Each delete goes through RetryUtil.Retry, and any exception is
			// swallowed.
			Task.Factory.StartNew(
			                      () =>
			                      {
				                      DateTime utcNow = DateTime.UtcNow;
				                      JsonSerializer.Serialize(GetCacheEntryFilePath(entry.CacheKey), entry);

				                      string currentDirectory = Path.Combine(GetCacheEntryDirectory(entry.CacheKey), Path.GetDirectoryName(entry.PathToAssembly));
				                      string[] entries = Directory.GetDirectories(GetCacheEntryDirectory(entry.CacheKey));

				                      foreach (string item in entries)
				                      {
					                      try
					                      {
						                      if (!string.Equals(currentDirectory, item, StringComparison.OrdinalIgnoreCase) &&
						                          Directory.GetCreationTimeUtc(item) < utcNow && Directory.Exists(item))
							                      RetryUtil.Retry(() => Directory.Delete(item, true), 3, 100);
					                      }
					                      catch { }
				                      }
			                      });
		}

		/// <summary>
		/// Removes only the data folder containing the assembly, leaving cache.json and other
		/// folders in place.
		/// </summary>
		public void Delete(CacheEntry entry)
		{
			if (entry == null)
				return;

			try
			{
				string dir = Path.GetDirectoryName(entry.PathToAssembly);
				if (dir != null && Directory.Exists(dir))
					Directory.Delete(dir, true);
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

			// An empty or null key returns null without creating any folder. Otherwise the key's
			// folder is created if missing before the file is read.
			string filePath = GetCacheEntryFilePath(key);
			return GetCacheEntry(filePath);
		}

		public List<CacheEntry> GetCacheEntries()
		{
			var entries = new List<CacheEntry>();

			foreach (string subDir in Directory.GetDirectories(_rootDirectory))
			{
				string cachePath = Path.Combine(subDir, cacheFile);
				if (!File.Exists(cachePath))
					continue;

				var entry = GetCacheEntry(cachePath);
				if (entry != null)
					entries.Add(entry);
			}

			return entries;
		}

		/// <summary>
		/// Returns null for a missing file, or when deserializing or rebuilding the path throws;
		/// the error is logged. The stored relative assembly path is joined back onto the key
		/// folder, giving an absolute path.
		/// </summary>
		public CacheEntry GetCacheEntry(string filePath)
		{
			if (!File.Exists(filePath))
				return null;

			try
			{
				var entry = JsonSerializer.DeserializeFile<CacheEntry>(filePath);

				entry.PathToAssembly = Path.Combine(GetCacheEntryDirectory(entry.CacheKey), entry.PathToAssembly);

				return entry;
			}
			catch (Exception ex)
			{
				Logger.Log.Error(ex, $"An error occurred while deserializing the cache entry {filePath}");
				return null;
			}
		}

		public static CacheManager GetManager(string rootDirectory)
		{
			return _managers.GetOrAdd(rootDirectory, s => new CacheManager(s));
		}
	}
}
