// Stand-in for the syntax-editor framework's SimpleSynchronizedCollection<T> (the framework can't
// be had here): a list whose changes are made under its SyncRoot lock and refused while it is read
// only. The members that the Cecil reader (001) calls.
namespace ActiproSoftware.Text.Utility {
	using System;
	using System.Collections;
	using System.Collections.ObjectModel;

	/// <summary>
	/// A thread-safe list; a subclass makes it read only by overriding <see cref="IsReadOnly"/>.
	/// </summary>
	/// <typeparam name="T">The type of the items.</typeparam>
	public class SimpleSynchronizedCollection<T> : Collection<T> {

		/// <summary>Gets whether the collection refuses changes.</summary>
		public virtual bool IsReadOnly {
			get { return false; }
		}

		/// <summary>Gets the object that changes lock on.</summary>
		public object SyncRoot {
			get { return ((ICollection)this).SyncRoot; }
		}

		protected override void ClearItems() {
			lock (this.SyncRoot) { this.CheckWritable(); base.ClearItems(); }
		}

		protected override void InsertItem(int index, T item) {
			lock (this.SyncRoot) { this.CheckWritable(); base.InsertItem(index, item); }
		}

		protected override void RemoveItem(int index) {
			lock (this.SyncRoot) { this.CheckWritable(); base.RemoveItem(index); }
		}

		protected override void SetItem(int index, T item) {
			lock (this.SyncRoot) { this.CheckWritable(); base.SetItem(index, item); }
		}

		private void CheckWritable() {
			if (this.IsReadOnly)
				throw new NotSupportedException("The collection is read only.");
		}
	}
}
