/*
 * Stores IPRange objects in a list and keeps each range's _collection field pointing at the
 * collection that holds it. The typed members pass straight to List, and OnChanged sets or clears
 * that back-reference before handing the event to the base class.
 */
using System;
using System.ComponentModel;
namespace ZaltaVex.Licensing.v5 {
	[Serializable]
	internal sealed class IPRangeCollection : WithEventsCollection {
		
		public IPRangeCollection() : base() { }

		public IPRange this[int index] {
			get { return this.List[index] as IPRange; }
			set { this.List[index] = value; }
		}

		protected override void OnChanged(CollectionEventArgs e) {
			IPRange range = e.Element as IPRange;
			if (e.Action == CollectionChangeAction.Add) {
				// A range that already has an owner is rejected, even if that owner is this
				// collection, so adding the same range twice throws.
				if (range._collection != null) throw new NotSupportedException();
				range._collection = this;
			} else if (e.Action == CollectionChangeAction.Remove) {
				// Clearing the owner lets a removed range be added to a collection again.
				range._collection = null;
			}

			base.OnChanged(e);
		}

		public void Add(IPRange range) {
			this.List.Add(range);
		}
		public void Insert(int index, IPRange range) {
			this.List.Insert(index, range);
		}

		public void Remove(IPRange range) {
			this.List.Remove(range);
		}
		public void CopyTo(IPRange[] array, int index) {
			this.List.CopyTo(array, index);
		}
		public int IndexOf(IPRange range) {
			return this.List.IndexOf(range);
		}

		public bool Contains(IPRange range) {
			return this.List.Contains(range);
		}
	}
}
