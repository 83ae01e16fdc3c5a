using System;
using CodeSmith.Core.IO;

namespace CodeSmith.Engine.Utility
{
	/// <summary>
	/// Contains various helper methods for dealing with paths.
	/// </summary>
	[Obsolete("Use CodeSmith.Core.IO.PathHelper Instead.")]
	public class PathUtil
	{
		/// <summary>
		/// Returns a relative path from one path to another
		/// </summary>
		/// <param name="fromDirectory"></param>
		/// <param name="toPath"></param>
		/// <returns></returns>
		[Obsolete("Use CodeSmith.Core.IO.PathHelper.RelativePathTo(string fromDirectory, string toPath) Instead.")]
		public static string RelativePathTo(string fromDirectory, string toPath)
		{
			// Pure pass-through kept for existing callers; all behaviour, including null or empty
			// input, is that of PathHelper.
			return PathHelper.RelativePathTo(fromDirectory, toPath);
		}
	}
}
