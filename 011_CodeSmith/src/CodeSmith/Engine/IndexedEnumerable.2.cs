/*
 * Wraps any sequence so each element comes out paired with its zero-based position, its even or
 * odd parity, and whether it is the first or last element. The static class offers a factory and
 * an extension method, and both construct the generic wrapper. The wrapper keeps the source and
 * walks it lazily each time GetEnumerator runs. It reads one element ahead so that it can mark the
 * last element before yielding it.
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

    public class IndexedEnumerable<T> : IEnumerable<IndexedEnumerable<T>.EntryItem>
    {
        public class EntryItem
        {
            internal EntryItem() { }

            /// <summary>
            /// IsOdd is set as the opposite of IsEven, and both come from the index, so callers
            /// don't have to compute parity themselves.
            /// </summary>
            internal EntryItem(bool isFirst, bool isLast, T value, int index)
            {
                IsFirst = isFirst;
                IsLast = isLast;
                Value = value;
                Index = index;
                IsEven = (index % 2) == 0;
                IsOdd = !IsEven;
            }

            public T Value
            {
                get;
                internal set;
            }

            public bool IsFirst
            {
                get;
                internal set;
            }

            public bool IsLast
            {
                get;
                internal set;
            }

            public int Index
            {
                get;
                internal set;
            }

            public bool IsEven
            {
                get;
                internal set;
            }

            public bool IsOdd
            {
                get;
                internal set;
            }
        }

        private readonly IEnumerable<T> _enumerable;

        private IndexedEnumerable() { }

        public IndexedEnumerable(IEnumerable<T> enumerable)
        {
            if (enumerable == null)
                throw new ArgumentNullException("enumerable");

            _enumerable = enumerable;
        }

        public IEnumerator<EntryItem> GetEnumerator()
        {
            using (IEnumerator<T> enumerator = _enumerable.GetEnumerator())
            {
                // An empty source yields no entries at all.
                if (!enumerator.MoveNext()) yield break;

                int index = 0;
                bool isFirst = true;
                bool isLast = false;

                while (!isLast)
                {
                    var value = enumerator.Current;

                    // Moving to the next element before yielding is the one-element lookahead: if
                    // there is no next element, the current one is marked last. For a, b, c this
                    // gives indexes 0, 1 and 2, with a first and even, b odd, and c last and even;
                    // a single element is both first and last.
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
