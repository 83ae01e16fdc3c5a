using System;
using System.Collections.Generic;

namespace CodeSmith.Engine.Licensing
{
	#region MachineProfileEntryCollection

	/// <summary>
	/// A collection that stores <see cref='MachineProfileEntry'/> objects.
	/// </summary>
	[Serializable]
	internal sealed class MachineProfileEntryCollection : WithEventsCollection
	{
		#region Constructor

		public MachineProfileEntryCollection()
		{
		}

		#endregion

		#region Properties

		/// <summary>
		/// Represents the entry at the specified index of the <see cref='MachineProfileEntryCollection'/>.
		/// </summary>
		/// <param name='index'>The index of the <see cref='MachineProfileEntry'/> to get or set.</param>
		public MachineProfileEntry this[int index]
		{
			// The as cast yields null, not an exception, when the stored item is not a
			// MachineProfileEntry, so callers cannot tell such an item from a stored null.
			get { return List[index] as MachineProfileEntry; }
			set { List[index] = value; }
		}

		#endregion

		#region Methods

		/// <summary>
		/// Adds a <see cref='MachineProfileEntry'/> with the specified value to the
		/// <see cref='MachineProfileEntryCollection'/> .
		/// </summary>
		/// <param name='item'>The <see cref='MachineProfileEntry'/> to add.</param>
		/// <returns>The index at which the new element was inserted.</returns>
		public int Add(MachineProfileEntry item)
		{
			return List.Add(item);
		}

		/// <summary>
		/// Copies the elements of an array to the end of the <see cref='MachineProfileEntryCollection'/>.
		/// </summary>
		/// <param name='entries'>
		/// An array of type <see cref='MachineProfileEntry'/> containing the objects to add to the collection.
		/// </param>
		public void AddRange(MachineProfileEntry[] entries)
		{
			// A null array is ignored and adds nothing; null elements inside a non-null array are
			// still passed to Add.
			if (entries == null)
			{
				return;
			}

			// Entries are added one at a time in array order; if an Add throws part way, the
			// entries before it stay in the collection.
			foreach (var entry in entries)
			{
				Add(entry);
			}
		}

		/// <summary>
		/// Adds the contents of another <see cref='MachineProfileEntryCollection'/> to the end of the collection.
		/// </summary>
		/// <param name='collection'>A <see cref='MachineProfileEntryCollection'/> containing the objects to add to the collection.</param>
		public void AddRange(MachineProfileEntryCollection collection)
		{
			// A null collection is ignored and adds nothing.
			if (collection == null)
			{
				return;
			}

			// The typed foreach casts every item, so an item that is not a MachineProfileEntry
			// throws InvalidCastException here instead of being skipped.
			foreach (MachineProfileEntry item in collection)
			{
				Add(item);
			}
		}

		/// <summary>
		/// Inserts a <see cref='MachineProfileEntry'/> into the <see cref='MachineProfileEntryCollection'/> at the specified index.
		/// </summary>
		/// <param name='index'>The zero-based index at which value should be inserted.</param>
		/// <param name='entry'>The <see cref='MachineProfileEntry'/> to insert.</param>
		public void Insert(int index, MachineProfileEntry entry)
		{
			List.Insert(index, entry);
		}

		/// <summary>
		/// Removes a specific <see cref='MachineProfileEntry'/> from the <see cref='MachineProfileEntryCollection'/>.
		/// </summary>
		/// <param name='entry'>The <see cref='MachineProfileEntry'/> to remove from the <see cref='MachineProfileEntryCollection'/>.</param>
		public void Remove(MachineProfileEntry entry)
		{
			List.Remove(entry);
		}

		/// <summary>
		/// Copies the <see cref='MachineProfileEntryCollection'/> values to a one-dimensional <see cref='Array'/>.
		/// at the specified index.
		/// </summary>
		/// <param name='array'>The one-dimensional <see cref='Array'/> that is the destination of the values copied from <see cref='MachineProfileEntryCollection'/>. </param>
		/// <param name='index'>The index in <paramref name='array'/> where copying begins.</param>
		public void CopyTo(MachineProfileEntry[] array, int index)
		{
			List.CopyTo(array, index);
		}

		/// <summary>
		/// Returns the first index value of a specified <see cref='MachineProfileEntry'/> in the <see cref='MachineProfileEntryCollection'/>.
		/// </summary>
		/// <param name='entry'>The <see cref='MachineProfileEntry'/> to locate.</param>        
		/// <returns>The zero-based index of the first occurrence of <paramref name='entry'/> in the entire <see cref='MachineProfileEntryCollection'/>, if found; otherwise, -1.</returns>
		public int IndexOf(MachineProfileEntry entry)
		{
			return List.IndexOf(entry);
		}

		/// <summary>
		/// Determines whether a <see cref='MachineProfileEntry'/> is in the collection.
		/// </summary>
		/// <param name='entry'>The <see cref='MachineProfileEntry'/> to locate.</param>
		/// <returns>True if the value is in the collection.</returns>        
		public bool Contains(MachineProfileEntry entry)
		{
			return List.Contains(entry);
		}

		/// <summary>
		/// Only forwards to the base implementation, so turning events on or off behaves exactly as
		/// in the base.
		/// </summary>
		protected override void SetEventsEnabled(bool enabled)
		{
			base.SetEventsEnabled(enabled);
		}
		#endregion
	}

	#endregion
}
