using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	/// <summary>
	/// Represents a collection of <see cref="ITypeMemberDefinition"/> instances.
	/// </summary>
	internal class TypeMemberDefinitionCollection : SimpleSynchronizedCollection<ITypeMemberDefinition>, ITypeMemberDefinitionCollection {

		/// <summary>
		/// Shared read-only instance for types with no members, such as type parameters.
		/// </summary>
		public static readonly ITypeMemberDefinitionCollection Empty = new TypeMemberDefinitionCollection() { IsReadOnlyCore = true };

		/// <summary>
		/// Names map to lists because members such as overloads can share one name.
		/// </summary>
		private IDictionary<String, List<ITypeMemberDefinition>> caseInsensitiveNames;
		private IDictionary<String, List<ITypeMemberDefinition>> caseSensitiveNames;

		/// <summary>
		/// Adds an item to the <see cref="TypeMemberDefinitionCollection"/>.
		/// </summary>
		/// <param name="item">The item to add.</param>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
		internal void AddInternal(ITypeMemberDefinition item) {
			if (item == null) throw new ArgumentNullException("item");

			lock (this.SyncRoot) {
				var isReadOnly = this.IsReadOnlyCore;
				this.IsReadOnlyCore = false;
				// Inserted at the front of the list, but appended to the end of each name list, so
				// the two orders differ.
				this.Insert(0, item);

				if (item.Name != null) {
					// Only indexes already built are updated; each gets its own list per key.
					if (this.caseInsensitiveNames != null) {
						var key = item.Name.ToUpperInvariant();
						List<ITypeMemberDefinition> list;
						if (!this.caseInsensitiveNames.TryGetValue(key, out list)) {
							list = new List<ITypeMemberDefinition>();
							this.caseInsensitiveNames[key] = list;
						}
						list.Add(item);
					}
					if (this.caseSensitiveNames != null) {
						var key = item.Name;
						List<ITypeMemberDefinition> list;
						if (!this.caseSensitiveNames.TryGetValue(key, out list)) {
							list = new List<ITypeMemberDefinition>();
							this.caseSensitiveNames[key] = list;
						}
						list.Add(item);
					}
				}

				// Restores the caller's read-only state; an exception in Insert would leave it
				// writable.
				this.IsReadOnlyCore = isReadOnly;
			}
		}

		/// <summary>
		/// Returns an initialized dictionary of names as keys mapped to values which are lists of type member definitions.
		/// </summary>
		/// <param name="caseSensitive">If true, the dictionary returned will be keyed with case sensitive names; otherwise, it will be keyed with insensitive names.</param>
		private IDictionary<String, List<ITypeMemberDefinition>> GetOrCreateNamesDictionary(Boolean caseSensitive) {
			// Lazily built under the caller's lock; every named member is kept, so duplicates are
			// preserved in enumeration order.
			var result = (caseSensitive ? this.caseSensitiveNames : this.caseInsensitiveNames);
			if (result == null) {
				result = new Dictionary<String, List<ITypeMemberDefinition>>();
				foreach (var typeDef in this) {
					if (typeDef.Name != null) {
						var key = (caseSensitive ? typeDef.Name : typeDef.Name.ToUpperInvariant());
						List<ITypeMemberDefinition> list;
						if (!result.TryGetValue(key, out list)) {
							list = new List<ITypeMemberDefinition>();
							result[key] = list;
						}
						list.Add(typeDef);
					}
				}
				if (caseSensitive)
					this.caseSensitiveNames = result;
				else
					this.caseInsensitiveNames = result;
			}
			return result;
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="SimpleObservableCollection{TItem}"/> is read only.
		/// </summary>
		/// <value>
		/// <c>true</c> if the <see cref="SimpleObservableCollection{TItem}"/> is read only; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// A read only collection does not support adding or removing items.
		/// </remarks>
		internal Boolean IsReadOnlyCore { get; set; }

		/// <summary>
		/// Removes an item from the <see cref="TypeMemberDefinitionCollection"/>.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
		internal void RemoveInternal(ITypeMemberDefinition item) {
			if (item == null) throw new ArgumentNullException("item");

			lock (this.SyncRoot) {
				var isReadOnly = this.IsReadOnlyCore;
				this.IsReadOnlyCore = false;

				// Index lists change only when the item was really removed from the collection.
				if (this.Remove(item) && item.Name != null) {
					if (this.caseInsensitiveNames != null) {
						var key = item.Name.ToUpperInvariant();
						List<ITypeMemberDefinition> list;
						// An empty list is dropped with its key, so lookups return null rather
						// than an empty array.
						if ((this.caseInsensitiveNames.TryGetValue(key, out list)) && list.Remove(item) && (list.Count == 0))
							this.caseInsensitiveNames.Remove(key);
					}
					if (this.caseSensitiveNames != null) {
						var key = item.Name;
						List<ITypeMemberDefinition> list;
						if ((this.caseSensitiveNames.TryGetValue(key, out list)) && list.Remove(item) && (list.Count == 0))
							this.caseSensitiveNames.Remove(key);
					}
				}

				this.IsReadOnlyCore = isReadOnly;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the <see cref="SimpleObservableCollection{TItem}"/> is read only.
		/// </summary>
		/// <value>
		/// <c>true</c> if the <see cref="SimpleObservableCollection{TItem}"/> is read only; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// A read only collection does not support adding or removing items.
		/// </remarks>
		public override Boolean IsReadOnly {
			get {
				return this.IsReadOnlyCore;
			}
		}

		/// <summary>
		/// Returns a collection of <see cref="ITypeMemberDefinition"/> matching the specified name.
		/// </summary>
		/// <param name="name">The name to find type member definition instances with.</param>
		/// <param name="caseSensitive">If true, the search will be conducted as case sensitive; otherwise, it will be insensitive.</param>
		public IEnumerable<ITypeMemberDefinition> this[String name, Boolean caseSensitive] {
			get {
				if (name == null) throw new ArgumentNullException("name");
				lock (this.SyncRoot) {
					var dictionary = this.GetOrCreateNamesDictionary(caseSensitive);
					if (!caseSensitive)
						name = name.ToUpperInvariant();
					List<ITypeMemberDefinition> result;
					// The array is a snapshot copy, so callers can enumerate it outside the lock
					// while the collection changes. An unknown name gives null, not an empty
					// sequence.
					return (dictionary.TryGetValue(name, out result) ? result.ToArray() : null);
				}
			}
		}

		#region IList<ITypeMemberDefinition> Implementation

		#region IsReadOnly

		/// <summary>
		/// Gets a value indicating whether the <see cref="SimpleObservableCollection{TItem}"/> is read only.
		/// </summary>
		/// <value>
		/// <c>true</c> if the <see cref="SimpleObservableCollection{TItem}"/> is read only; otherwise, <c>false</c>.
		/// </value>
		/// <remarks>
		/// A read only collection does not support adding or removing items.
		/// </remarks>
		bool ICollection<ITypeMemberDefinition>.IsReadOnly {
			get {
				return base.IsReadOnly;
			}
		}

		#endregion	// IsReadOnly

		#endregion	// IList<ITypeMemberDefinition> Implementation

	}	// TypeMemberDefinitionCollection

}
