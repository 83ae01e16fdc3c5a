using System.Collections.Generic;
using System.ComponentModel;

namespace CodeSmith.Core.Collections
{
	/// <summary>
	/// A thread-safe dictionary that reports changes: every write calls OnCollectionChanged, which
	/// a subclass overrides (for example to mark itself dirty).
	/// </summary>
	public class ConcurrentDictionary<TKey, TValue> : INotifyPropertyChanged
	{
		private readonly Dictionary<TKey, TValue> _items;

		public ConcurrentDictionary(IEqualityComparer<TKey> comparer)
		{
			_items = new Dictionary<TKey, TValue>(comparer);
		}

		public event PropertyChangedEventHandler PropertyChanged;

		public TValue this[TKey key]
		{
			get
			{
				lock (_items)
					return _items[key];
			}
			set
			{
				lock (_items)
					_items[key] = value;

				OnCollectionChanged();
			}
		}

		public bool ContainsKey(TKey key)
		{
			lock (_items)
				return _items.ContainsKey(key);
		}

		public bool TryGetValue(TKey key, out TValue value)
		{
			lock (_items)
				return _items.TryGetValue(key, out value);
		}

		protected virtual void OnCollectionChanged()
		{
			OnPropertyChanged("Item[]");
		}

		protected void OnPropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
