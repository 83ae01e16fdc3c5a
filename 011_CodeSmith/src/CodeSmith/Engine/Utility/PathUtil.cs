using System;

using CodeSmith.Core.IO;

namespace CodeSmith.Engine.Utility
{
	/// <summary>
	/// A utility class for performing path operations.
	/// </summary>
	[Obsolete("Use CodeSmith.Core.IO.PathHelper Instead.")]
	public class PathUtil
	{
		/// <summary>
		/// Gets the path relative to the given directory.
		/// </summary>
		/// <param name="fromDirectory">From directory.</param>
		/// <param name="toPath">To path.</param>
		/// <returns>The relative path.</returns>
		[Obsolete("Use CodeSmith.Core.IO.PathHelper.RelativePathTo(string fromDirectory, string toPath) Instead.")]
		public static string RelativePathTo(string fromDirectory, string toPath)
		{
			// Forwards unchanged, so callers still on this type get the same result as
			// PathHelper.RelativePathTo.
			return PathHelper.RelativePathTo(fromDirectory, toPath);
		}
	}
}
