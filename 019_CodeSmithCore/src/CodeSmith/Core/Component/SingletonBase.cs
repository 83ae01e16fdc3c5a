using System;

namespace CodeSmith.Core.Component
{
	/// <summary>
	/// One shared instance of T, created on first use through T's non-public constructor.
	/// </summary>
	public abstract class SingletonBase<T> where T : class
	{
		private static readonly Lazy<T> _current = new Lazy<T>(() => (T)Activator.CreateInstance(typeof(T), true));

		public static T Current
		{
			get { return _current.Value; }
		}
	}
}
