/*
 * Extension helpers for parsing: line ranges read from a text buffer, and searches for a child
 * node of a given type in a syntax tree. The line helpers save and restore the reader position
 * with Push and Pop, so the caller's offset is left unchanged. Every FindChild and FindLastChild
 * overload funnels into one recursive search, passing an optional predicate, a first-or-last flag
 * and a depth limit, always starting at level 1.
 */
using System;
using System.Collections.Generic;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Parsing;

namespace CodeSmith.Engine.Parser
{
	public static class Extensions
	{
		// begin - methods
		public static TextRange GetLineRange(this ITextBufferReader reader, Int32 offset)
		{
			// Example for "ab\ncd\nef" at offset 4: the backward read stops on the '\n' at 2, the
			// Read moves past it, start = 3; the forward read ends at 6, the step back gives end =
			// 5, so the range is 3..5 ("cd").
			Int32 rangeStart = -1;
			Int32 rangeEnd = -1;

			// Remember our position
			reader.Push();

			// Work backwards till a line terminator
			reader.Offset = offset;
			// On the first line no '\n' is found, the reader reaches the start, and rangeStart
			// becomes 0.
			reader.ReadReverseThrough('\n');
			if (!reader.IsAtStart) reader.Read();
			
			// Remember our offset if we're not at the start
			rangeStart = reader.Offset;

			// Continue the read through the end of the line
			reader.ReadThrough('\n');
			// On the last line without a terminator the reader is at the end, so rangeEnd is the
			// buffer length.
			if (!reader.IsAtEnd) reader.ReadReverse();

			// Remember our new offset (after the line terminator)
			rangeEnd = reader.Offset;

			// Restore the previous position
			reader.Pop();

			// Return the range
			return new TextRange(rangeStart, rangeEnd);
		}
		/// <summary>
		/// Splits the whole buffer at '\n'; "ab\ncd\nef" yields (0,2), (3,5), (6,8), and an empty
		/// buffer yields an empty list.
		/// </summary>
		public static List<TextRange> GetLineRanges(this ITextBufferReader reader)
		{
			List<TextRange> ranges = new List<TextRange>();
			Int32 rangeStart = -1;

			// Remember our position
			reader.Push();

			// Go to the start of the buffer
			reader.Offset = 0;

			// No empty range is added after a trailing '\n', and a '\r' before a '\n' stays inside
			// the preceding range.
			while (!(reader.IsAtEnd))
			{
				// Remember our first offset
				rangeStart = reader.Offset;

				// Read through the line terminator
				reader.ReadThrough('\n');
				
				// Add a range
				ranges.Add(new TextRange(rangeStart, (reader.IsAtEnd) ? reader.Offset : reader.Offset - 1));
			}

			// Restore the previous position
			reader.Pop();

			return ranges;
		}

		#region FindChild

		/// <summary>
		/// Finds a child of the parent node of the specified type T, only matching the first child found.
		/// </summary>
		/// <typeparam name="T">The node type to match.</typeparam>
		/// <param name="parent">The parent node.</param>
		/// <returns>Returns the first node of the specified type T.</returns>
		public static T FindChild<T>(this IAstNode parent) where T : class, IAstNode
		{
			// Int32.MaxValue makes the depth limit effectively unlimited, so every descendant is
			// searched.
			return parent.FindChildInternal<T>(null, false, Int32.MaxValue, 1);
		}

		public static T FindLastChild<T>(this IAstNode parent) where T : class, IAstNode
		{
			return parent.FindChildInternal<T>(null, true, Int32.MaxValue, 1);
		}

		/// <summary>
		/// Ids are compared with ==; when no node of type T has that id, the result is null.
		/// </summary>
		public static T FindChildById<T>(this IAstNode parent, int id) where T : class, IAstNode
		{
			return parent.FindChildInternal<T>((o) => o.Id == id, false, Int32.MaxValue, 1);
		}

		public static T FindLastChildById<T>(this IAstNode parent, int id) where T : class, IAstNode
		{
			return parent.FindChildInternal<T>((o) => o.Id == id, true, Int32.MaxValue, 1);
		}

		/// <summary>
		/// Finds a child of the parent node of the specified type T, only matching the first child found, specifying the maximum levels to recurse.
		/// </summary>
		/// <typeparam name="T">The node type to match.</typeparam>
		/// <param name="parent">The parent node.</param>
		/// <param name="maxLevels">The maximum levels to recurse.</param>
		/// <returns>Returns the first node of the specified type T.</returns>
		public static T FindChild<T>(this IAstNode parent, int maxLevels) where T : class, IAstNode
		{
			// Children at level 1 are always tested, so a maxLevels of 1 or less searches direct
			// children only; 2 also searches grandchildren.
			return parent.FindChildInternal<T>(null, false, maxLevels, 1);
		}

		public static T FindLastChild<T>(this IAstNode parent, int maxLevels) where T : class, IAstNode
		{
			return parent.FindChildInternal<T>(null, true, maxLevels, 1);
		}

		/// <summary>
		/// Finds a child of the parent node of the specified type T, only matching the first child found, using the specified predicate.
		/// </summary>
		/// <typeparam name="T">The node type to match.</typeparam>
		/// <param name="parent">The parent node.</param>
		/// <param name="match">The predicate to match.</param>
		/// <returns>Returns the first node of the specified type T, matching the specified predicate.</returns>
		public static T FindChild<T>(this IAstNode parent, Predicate<T> match, Int32 maxLevels) where T : class, IAstNode
		{
			return parent.FindChildInternal<T>(match, false, maxLevels, 1);
		}

		public static T FindLastChild<T>(this IAstNode parent, Predicate<T> match, Int32 maxLevels) where T : class, IAstNode
		{
			return parent.FindChildInternal<T>(match, true, maxLevels, 1);
		}

		/// <summary>
		/// Recursively finds a child of the parent node of the specified type T, only matching the first child found, using the specified predicate.
		/// </summary>
		/// <typeparam name="T">The node type to match.</typeparam>
		/// <param name="parent">The parent node.</param>
		/// <param name="match">The predicate to match.</param>
		/// <returns>Returns the first node of the specified type T, matching the specified predicate.</returns>
		private static T FindChildInternal<T>(this IAstNode parent, Predicate<T> match, bool lastMatch, Int32 maxLevels, Int32 currentLevel) where T : class, IAstNode
		{
			// Search order is depth-first pre-order: each child is tested before its own
			// descendants, and siblings are visited in index order.
			if (parent == null) return default(T);

			// Holds the best match so far; in last-match mode later matches overwrite it, so the
			// result is the last match in pre-order.
			T match10 = default(T);
			for (int i = 0, count = parent.Children.Count; i < count; i++)
			{
				IAstNode childNode = parent.Children[i];
				// A child of the wrong type is not tested itself, but its subtree is still
				// searched below.
				if (childNode is T)
				{
					if (match != null)
					{
						// A child that fails the predicate leaves any earlier match in place.
						if (match(childNode as T))
							match10 = (T)childNode;
					}
					else
					{
						match10 = (T)childNode;
					}
					
					// In first-match mode this returns the child before its subtree is searched.
					if (match10 != null && lastMatch != true)
						return match10;
				}

				// The recursion passes currentLevel + 1, so the depth check stops descent once the
				// next level would exceed maxLevels.
				if(currentLevel < maxLevels)
				{
					// A null child is safe here, because the recursive call returns null for a
					// null parent.
					T item = childNode.FindChildInternal(match, lastMatch, maxLevels, currentLevel + 1);
					if (item != null)
					{
						match10 = item;
					}
				}
					
				// Returns a match that was found in the child's subtree in first-match mode,
				// ending the scan of later siblings.
				if (match10 != null && lastMatch != true)
					return match10;
			}
			return match10;
		}
		#endregion
	}
}
