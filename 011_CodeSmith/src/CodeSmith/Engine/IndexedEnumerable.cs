/*
 * Wraps any sequence so each element comes out with its zero-based index, first/last flags and
 * even/odd parity. The static class offers a factory and an extension method; the generic class
 * reads the source lazily on each enumeration and looks one element ahead to tell when the current
 * one is last.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace CodeSmith.Engine
{
	public static class IndexedEnumerable
	{
		public static IndexedEnumerable<T> Create<T>(IEnumerable<T> source)
		{
			return new IndexedEnumerable<T>(source);
		}

		public static IndexedEnumerable<T> AsIndexedEnumerable<T>(this IEnumerable<T> source)
		{
			return new IndexedEnumerable<T>(source);
		}
	}

	public class IndexedEnumerable<T> : IEnumerable, IEnumerable<IndexedEnumerable<T>.EntryItem>
	{
		public class EntryItem
		{
			internal EntryItem() { }

			internal EntryItem(bool isFirst, bool isLast, T value, int index)
			{
				this.IsFirst = isFirst;
				this.IsLast = isLast;
				this.Value = value;
				this.Index = index;
				this.IsEven = index % 2 == 0;
				this.IsOdd = !this.IsEven;
			}

			public T Value { get; internal set; }

			public bool IsFirst { get; internal set; }
			public bool IsLast { get; internal set; }
			public int Index { get; internal set; }
			public bool IsEven { get; internal set; }
			public bool IsOdd { get; internal set; }
		}

		private readonly IEnumerable<T> source;

		private IndexedEnumerable() { }

		public IndexedEnumerable(IEnumerable<T> enumerable)
		{
			if (enumerable == null)
			{
				throw new ArgumentNullException("enumerable");
			}

			this.source = enumerable;
		}

		public IEnumerator<EntryItem> GetEnumerator()
		{
			using (IEnumerator<T> enumerator = this.source.GetEnumerator())
			{
				if (!enumerator.MoveNext())
					yield break;
				int index = 0;
				bool isFirst = true;
				bool isLast = false;
				while (!isLast)
				{
					T value = enumerator.Current;
					// Advancing before yielding is the look-ahead: with no next element the
					// current one is last, so [a, b] yields (a, 0, first) then (b, 1, last), and a
					// single element is both first and last.
					isLast = !enumerator.MoveNext();
					yield return new EntryItem(isFirst, isLast, value, index++);
					isFirst = false;
				}
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
