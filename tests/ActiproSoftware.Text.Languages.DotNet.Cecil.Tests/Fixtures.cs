// Types that the tests read back from this assembly's file; each declares one thing the reader
// must report.
namespace CecilTests.Fixtures {
	using System;
	using System.Collections.Generic;

	public interface IShape {
		double Area();
	}

	public abstract class Shape : IShape {
		public abstract double Area();
	}

	public class Square : Shape, IComparable<Square> {
		public override double Area() { return 1; }
		public int CompareTo(Square other) { return 0; }
	}

	public struct Point {
		public int X;
	}

	public enum Color { Red, Green }

	public delegate void Changed(object sender, int count);

	/// <summary>
	/// The struct constraint on TKey and the missing constraint on TValue give the two
	/// type-parameter base types the tests expect; internal gives Friend access.
	/// </summary>
	internal class Registry<TKey, TValue> : List<KeyValuePair<TKey, TValue>> where TKey : struct {
		public class Entry { }
		protected class Slot<T> { }
	}

	public static class ShapeExtensions {
		/// <summary>
		/// One parameter each for this, a default value and params, so all three parameter flags
		/// are checked on one method.
		/// </summary>
		public static double Twice(this IShape shape, int times = 2, params int[] extra) { return shape.Area() * times; }
	}

	public class Counter {
		public const int Limit = 10;

		public Counter(int start) { this.Count = start; }

		/// <summary>
		/// A field-like event also compiles add and remove methods and a backing field, none of
		/// which may show up as members.
		/// </summary>
		public event EventHandler Changed;

		public int Count { get; private set; }

		public int this[string name] { get { return name.Length; } }

		public static Counter operator +(Counter a, Counter b) { return new Counter(a.Count + b.Count); }

		public bool TryGet(ref int value, out string text) { text = null; return this.Changed != null; }

		public T Pick<T>(T first, T second) where T : class { return first ?? second; }
	}
}
