using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	/// <summary>
	/// Represents a collection of <see cref="ITypeDefinition"/> instances.
	/// </summary>
	internal class TypeDefinitionCollection : SimpleSynchronizedCollection<ITypeDefinition>, ITypeDefinitionCollection {

		/// <summary>
		/// Shared read-only instance for types with no nested types.
		/// </summary>
		public static readonly ITypeDefinitionCollection Empty = new TypeDefinitionCollection() { IsReadOnlyCore = true };

		private IDictionary<String, ITypeDefinition> caseInsensitiveNames;
		private IDictionary<String, ITypeDefinition> caseSensitiveNames;

		/// <summary>
		/// Adds an item to the <see cref="TypeDefinitionCollection"/>.
		/// </summary>
		/// <param name="item">The item to add.</param>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
		internal void AddInternal(ITypeDefinition item) {
			if (item == null) throw new ArgumentNullException("item");

			// Read-only state, list contents and name indexes change together under one lock so
			// readers never see them out of step.
			lock (this.SyncRoot) {
				var isReadOnly = this.IsReadOnlyCore;
				// Read-only mode is lifted only for the duration of the insert and restored
				// afterwards, so outside callers still cannot modify the collection.
				this.IsReadOnlyCore = false;
				// New items go to the front of the list, not the end.
				this.Insert(0, item);

				if (item.Name != null) {
					// Only indexes that have already been built are updated; an unbuilt one will
					// pick up the item when it is first created. An item with the same name
					// replaces the earlier entry.
					if (this.caseInsensitiveNames != null)
						this.caseInsensitiveNames[item.Name.ToUpperInvariant()] = item;
					if (this.caseSensitiveNames != null)
						this.caseSensitiveNames[item.Name] = item;
				}

				// If Insert throws, this line is skipped and the collection stays writable.
				this.IsReadOnlyCore = isReadOnly;
			}
		}

		/// <summary>
		/// Returns an initialized dictionary of names as keys mapped to values which are type definitions.
		/// </summary>
		/// <param name="caseSensitive">If true, the dictionary returned will be keyed with case sensitive names; otherwise, it will be keyed with insensitive names.</param>
		private IDictionary<String, ITypeDefinition> GetOrCreateNamesDictionary(Boolean caseSensitive) {
			// Must be called under SyncRoot, as the indexer does, since it builds and stores the
			// cache.
			var result = (caseSensitive ? this.caseSensitiveNames : this.caseInsensitiveNames);
			if (result == null) {
				result = new Dictionary<String, ITypeDefinition>();
				foreach (var typeDef in this) {
					if (typeDef.Name != null)
						result[(caseSensitive ? typeDef.Name : typeDef.Name.ToUpperInvariant())] = typeDef;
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
		/// Removes an item from the <see cref="TypeDefinitionCollection"/>.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
		internal void RemoveInternal(ITypeDefinition item) {
			if (item == null) throw new ArgumentNullException("item");

			lock (this.SyncRoot) {
				var isReadOnly = this.IsReadOnlyCore;
				this.IsReadOnlyCore = false;

				// Index entries are removed only if the item was actually in the list; removing a
				// name drops its key even if another item with the same name remains.
				if (this.Remove(item) && item.Name != null) {
					if (this.caseInsensitiveNames != null)
						this.caseInsensitiveNames.Remove(item.Name.ToUpperInvariant());
					if (this.caseSensitiveNames != null)
						this.caseSensitiveNames.Remove(item.Name);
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
		/// Returns the <see cref="ITypeDefinition"/> matching the specified name.
		/// </summary>
		/// <param name="name">The name to find type definition instances with.</param>
		/// <param name="caseSensitive">If true, the search will be conducted as case sensitive; otherwise, it will be insensitive.</param>
		public ITypeDefinition this[String name, Boolean caseSensitive] {
			get {
				if (name == null) throw new ArgumentNullException("name");
				lock (this.SyncRoot) {
					var dictionary = this.GetOrCreateNamesDictionary(caseSensitive);
					if (!caseSensitive)
						name = name.ToUpperInvariant();
					ITypeDefinition result;
					return (dictionary.TryGetValue(name, out result) ? result : null);
				}
			}
		}

		#region IList<ITypeDefinition> Implementation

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
		bool ICollection<ITypeDefinition>.IsReadOnly {
			get {
				return base.IsReadOnly;
			}
		}

		#endregion	// IsReadOnly

		#endregion	// IList<ITypeDefinition> Implementation

	}	// TypeDefinitionCollection

}
