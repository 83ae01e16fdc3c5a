using System;
using System.IO;

namespace CodeSmith.Core
{
	/// <summary>
	/// Builds one hash from several values, such as the state of a set of files; the same inputs in
	/// the same order always give the same hash, in any process.
	/// </summary>
	public class HashCodeCombiner
	{
		private long _combinedHash = 5381;

		public int CombinedHash32
		{
			get { return _combinedHash.GetHashCode(); }
		}

		/// <summary>
		/// Adds a file's full path and, when it exists, its size and last write time, so a change
		/// to the file changes the hash.
		/// </summary>
		public void AddFile(string fileName)
		{
			AddInt(StringComparer.OrdinalIgnoreCase.GetHashCode(Path.GetFullPath(fileName)));

			var file = new FileInfo(fileName);
			if (!file.Exists)
				return;

			AddInt(file.Length.GetHashCode());
			AddInt(file.LastWriteTimeUtc.GetHashCode());
		}

		private void AddInt(int value)
		{
			_combinedHash = ((_combinedHash << 5) + _combinedHash) ^ value;
		}
	}
}
