using System.IO;
using System.Threading;

namespace CodeSmith.Core.IO
{
	/// <summary>
	/// An exclusive lock on a directory, held on a lock file in it (which stays behind), so that two
	/// compiles of one cache entry (in threads or in processes) run one after the other.
	/// </summary>
	public sealed class DirectoryLock
	{
		private const string LockFileName = ".lock";
		private readonly FileStream _lockFile;

		private DirectoryLock(FileStream lockFile)
		{
			_lockFile = lockFile;
		}

		/// <summary>
		/// Waits until no one else holds the lock (at most a minute, then an IOException) and
		/// takes it; the directory is created if missing.
		/// </summary>
		public static DirectoryLock Acquire(string directory)
		{
			Directory.CreateDirectory(directory);
			string path = Path.Combine(directory, LockFileName);

			for (int attempt = 1; ; attempt++)
			{
				try
				{
					var lockFile = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None);
					try
					{
						// The byte lock also holds between processes where sharing modes do not.
						lockFile.Lock(0, 1);
					}
					catch (IOException)
					{
						lockFile.Dispose();
						throw;
					}

					return new DirectoryLock(lockFile);
				}
				catch (IOException) when (attempt < 600)
				{
					Thread.Sleep(100);
				}
			}
		}

		public void ReleaseLock()
		{
			_lockFile.Dispose();
		}
	}
}
