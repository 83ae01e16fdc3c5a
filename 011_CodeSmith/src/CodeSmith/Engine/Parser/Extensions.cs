/*
 * Extension helpers for the text and parsing layers: they map offsets to line ranges through a
 * buffer reader, search an AST for children of a given type, and parse a file or a string in one
 * call. All public FindChild and FindLastChild overloads delegate to one private recursive search.
 * Both parse helpers load the text into a new CodeDocument before building a ParseRequest on its
 * current snapshot.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Parsing;
using ActiproSoftware.Text.Parsing.Implementation;

namespace CodeSmith.Engine.Parser
{
	public static class Extensions
	{
		/// <summary>
		/// Returns the line that contains offset, leaving out its '\n'; Push and Pop restore the
		/// caller's reader position afterwards. Example: in "ab\ncd" with offset 4, the reverse
		/// scan stops on the newline, one Read moves to 3, and the forward scan hits the end at 5,
		/// giving (3, 5).
		/// </summary>
		public static TextRange GetLineRange(this ITextBufferReader reader, int offset)
		{
			int start = -1;
			int end = -1;

			reader.Push();
			reader.Offset = offset;
			reader.ReadReverseThrough('\n');
			// On the first line no newline comes before the offset, so the reader stays at the
			// start instead of stepping forward.
			if (!reader.IsAtStart)
				reader.Read();

			start = reader.Offset;
			reader.ReadThrough('\n');
			// Stepping back leaves the '\n' outside the range; only the '\n' is removed, so a '\r'
			// before it stays inside.
			if (!reader.IsAtEnd)
				reader.ReadReverse();

			end = reader.Offset;
			reader.Pop();

			return new TextRange(start, end);
		}

		public static List<TextRange> GetLineRanges(this ITextBufferReader reader)
		{
			var result = new List<TextRange>();
			int start = -1;

			reader.Push();
			reader.Offset = 0;
			while (!reader.IsAtEnd)
			{
				start = reader.Offset;
				reader.ReadThrough('\n');
				// Subtracting one drops the '\n'. If the text ends with a newline, reading it
				// reaches the end, so that last range keeps the '\n' and no empty range follows
				// it; empty text gives an empty list.
				result.Add(new TextRange(start, reader.IsAtEnd ? reader.Offset : reader.Offset - 1));
			}
			reader.Pop();

			return result;
		}

		public static T FindChild<T>(this IAstNode parent) where T : class, IAstNode
		{
			return parent.FindChild<T>(null, false, int.MaxValue, 1);
		}

		public static T FindLastChild<T>(this IAstNode parent) where T : class, IAstNode
		{
			return parent.FindChild<T>(null, true, int.MaxValue, 1);
		}

		public static T FindChildById<T>(this IAstNode parent, int id) where T : class, IAstNode
		{
			return parent.FindChild<T>(childNode => (childNode.Id == id), false, int.MaxValue, 1);
		}

		public static T FindLastChildById<T>(this IAstNode parent, int id) where T : class, IAstNode
		{
			return parent.FindChild<T>(childNode => (childNode.Id == id), true, int.MaxValue, 1);
		}

		public static T FindChild<T>(this IAstNode parent, int maxLevels) where T : class, IAstNode
		{
			return parent.FindChild<T>(null, false, maxLevels, 1);
		}

		public static T FindLastChild<T>(this IAstNode parent, int maxLevels) where T : class, IAstNode
		{
			return parent.FindChild<T>(null, true, maxLevels, 1);
		}

		public static T FindChild<T>(this IAstNode parent, Predicate<T> match, int maxLevels) where T : class, IAstNode
		{
			return parent.FindChild<T>(match, false, maxLevels, 1);
		}

		public static T FindLastChild<T>(this IAstNode parent, Predicate<T> match, int maxLevels) where T : class, IAstNode
		{
			return parent.FindChild<T>(match, true, maxLevels, 1);
		}
		
			/// <summary>
			/// Visits children in order, tests each one against T and match, then descends into it
			/// while level is below maxLevels. Without findLast it stops at the first hit in
			/// depth-first order; with findLast, later hits overwrite earlier ones, and a hit
			/// inside a child's subtree replaces that child itself.
			/// </summary>
			private static T FindChild<T>(this IAstNode parent, Predicate<T> match, bool findLast, int maxLevels, int level) where T : class, IAstNode
			{
				if (parent != null)
				{
					T result = default(T);
					int count = parent.Children.Count;
					for (int i = 0; i < count; i++)
					{
						IAstNode child = parent.Children[i];
						if (child is T)
						{
							if (match != null)
							{
								if (match(child as T))
								{
									result = child as T;
								}
							}
							else
							{
								result = child as T;
							}
							if (result != null && !findLast)
							{
								break;
							}
						}
						if (level < maxLevels)
						{
							T nested = child.FindChild<T>(match, findLast, maxLevels, level + 1);
							if (nested != null)
							{
								result = nested;
							}
						}
						if (result != null && !findLast)
						{
							break;
						}
					}
					return result;
				}
				return default(T);
			}

		/// <summary>
		/// Throws ArgumentNullException for a null language and also for a null or missing file,
		/// and returns null when the language has no IParser service. The file is read through a
		/// DefaultEngineHost rooted at the file's directory, and the file path becomes the source
		/// key.
		/// </summary>
		public static IParseData ParseFile(this ISyntaxLanguage language, string file)
		{
			if (language == null)
				throw new ArgumentNullException("language");

			IParser parser;

			if (file != null && File.Exists(file))
			{
				parser = language.GetService<IParser>();
				if (parser == null)
					return null;
			}
			else
			{
				throw new ArgumentNullException("file", "File does not exist");
			}

			var directory = Path.GetDirectoryName(file);
			DefaultEngineHost host = new DefaultEngineHost(directory);
			string content = host.GetContent(file, true);

			var document = new CodeDocument();
			document.SetText(content);
			var reader = document.CurrentSnapshot.GetReader(0).BufferReader;
			var request = new ParseRequest(file, reader, language, document);
			request.Snapshot = document.CurrentSnapshot;

			return parser.Parse(request);

		}

		public static IParseData Parse(this IParser parser, string text, string sourceKey = null)
		{
			if (parser == null)
				throw new ArgumentNullException("parser");

			var document = new CodeDocument();
			document.SetText(text);
			var reader = document.CurrentSnapshot.GetReader(0).BufferReader;
			// Without a sourceKey each call gets a new GUID, so no two requests share a key.
			var request = new ParseRequest(sourceKey ?? Guid.NewGuid().ToString(), reader, parser, document);
			request.Snapshot = document.CurrentSnapshot;

			return parser.Parse(request);
		}
	}
}
