using System;
using System.Collections.Generic;

namespace CodeSmith.Core.Extensions
{
	public static class CollectionExtensions
	{
		/// <summary>
		/// The index of the first item that matches, or -1.
		/// </summary>
		public static int IndexOf<T>(this IList<T> list, Func<T, bool> predicate)
		{
			for (int i = 0; i < list.Count; i++)
				if (predicate(list[i]))
					return i;

			return -1;
		}

		public static string ToDelimitedString<T>(this IEnumerable<T> values, string delimiter)
		{
			return string.Join(delimiter, values);
		}
	}
}
