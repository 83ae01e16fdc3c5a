using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;

namespace CodeSmith.Core.Collections
{
	/// <summary>
	/// An observable collection that adds or removes many items with one Reset notification.
	/// </summary>
	[Serializable]
	public class SmartObservableCollection<T> : ObservableCollection<T>
	{
		public void AddRange(IEnumerable<T> items)
		{
			CheckReentrancy();

			int count = Count;
			foreach (T item in items)
				Items.Add(item);

			if (Count != count)
				OnReset();
		}

		/// <summary>
		/// Removes every item that matches; returns how many were removed.
		/// </summary>
		public int RemoveWhere(Func<T, bool> predicate)
		{
			CheckReentrancy();

			List<T> matches = Items.Where(predicate).ToList();
			foreach (T item in matches)
				Items.Remove(item);

			if (matches.Count > 0)
				OnReset();

			return matches.Count;
		}

		private void OnReset()
		{
			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Count"));
			OnPropertyChanged(new System.ComponentModel.PropertyChangedEventArgs("Item[]"));
			OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
		}
	}
}
