using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="INamespaceDefinitionCollection" />.
	/// </summary>
	internal class NamespaceDefinitionCollection : SimpleSynchronizedCollection<INamespaceDefinition>, INamespaceDefinitionCollection
	{

		// Private Fields
		private IDictionary<string, INamespaceDefinition> caseInsensitiveNames;
		/// <summary>
		/// Two lazily built lookups: the case insensitive one is keyed by the upper invariant form
		/// of the name, the other by the name as is. Each stays null until its first lookup.
		/// </summary>
		private IDictionary<string, INamespaceDefinition> caseSensitiveNames;
		/// <summary>
		/// Chooses whether keys come from FullName or from Name, for both adding and lookup.
		/// </summary>
		private bool								useFullNames;
		
		/// <summary>
		/// Initializes a new instance of the <see cref="NamespaceDefinitionCollection"/> class.
		/// </summary>
		/// <param name="useFullNames">if set to <c>true</c> member names indexing will use the full name; otherwise indexing only the basic name will be used.</param>
		public NamespaceDefinitionCollection(bool useFullNames)
		{
			this.useFullNames = useFullNames;
		}

		/// <summary>
		/// Writes to the list even when the collection is read only, by lifting the flag under the
		/// lock and restoring it afterwards.
		/// </summary>
		internal void AddInternal(INamespaceDefinition item)
		{
			// Validate the parameters
			if (item == null)
				throw new ArgumentNullException("item");

			// Lock the collection
			lock (((System.Collections.ICollection) this).SyncRoot)
			{
				// Store the original ReadOnly state
				bool isOriginallyReadOnly = this.IsReadOnlyCore;

				// Make writable
				this.IsReadOnlyCore = false;

				// Perform operation
				this.Insert(0, item);

				// Only dictionaries that already exist are updated; a missing one is built later
				// from the full list. An item whose name is null is kept in the list but cannot be
				// found by name. A duplicate name replaces the earlier dictionary entry.
				if (this.useFullNames)
				{
					if (item.FullName != null)
					{
						if (this.caseInsensitiveNames != null)
							this.caseInsensitiveNames[item.FullName.ToUpperInvariant()] = item;
						if (this.caseSensitiveNames != null)
							this.caseSensitiveNames[item.FullName] = item;
					}
				}
				else if (item.Name != null)
				{
					if (this.caseInsensitiveNames != null)
						this.caseInsensitiveNames[item.Name.ToUpperInvariant()] = item;
					if (this.caseSensitiveNames != null)
						this.caseSensitiveNames[item.Name] = item;
				}

				// Reset the original ReadOnly state
				this.IsReadOnlyCore = isOriginallyReadOnly;
			}
		}

		/// <summary>
		/// Must be called under SyncRoot, as the indexer does, since it reads and fills the cached
		/// dictionaries. When several items share a key, the one met last during enumeration wins.
		/// </summary>
		private IDictionary<string, INamespaceDefinition> GetOrCreateNamesDictionary(bool caseSensitive)
		{
			IDictionary<string, INamespaceDefinition> namespacesCollection = caseSensitive ? caseSensitiveNames : caseInsensitiveNames;

			if (namespacesCollection == null)
			{
				namespacesCollection = new Dictionary<string, INamespaceDefinition>();

				foreach (INamespaceDefinition item in this)
				{
					if (this.useFullNames)
					{
						if (item.FullName != null)
							namespacesCollection[caseSensitive ? item.FullName : item.FullName.ToUpperInvariant()] = item;
					}
					else if (item.Name != null)
						namespacesCollection[caseSensitive ? item.Name : item.Name.ToUpperInvariant()] = item;
				}

				// Set the cached dictionary
				if (caseSensitive)
					this.caseSensitiveNames = namespacesCollection;
				else
					this.caseInsensitiveNames = namespacesCollection;
			}

			return namespacesCollection;
		}
		
		/// <summary>
		/// Gets a value indicating whether the collection is read only.
		/// </summary>
		internal bool IsReadOnlyCore { get; set; }

		/// <summary>
		/// Removes the <paramref name="item"/> from the collection.
		/// </summary>
		/// <param name="item">The item to remove.</param>
		/// <exception cref="ArgumentNullException"><paramref name="item"/> is <c>null</c>.</exception>
		internal void RemoveInternal(INamespaceDefinition item)
		{
			// Validate the parameters
			if (item == null)
				throw new ArgumentNullException("item");

			// Lock the collection
			lock (((System.Collections.ICollection) this).SyncRoot)
			{
				// Store the original ReadOnly state
				bool isOriginallyReadOnly = this.IsReadOnlyCore;

				// Make writable
				this.IsReadOnlyCore = false;
				
				// Perform the operation
				if (this.Remove(item))
				{
					// Only an item actually removed from the list drops its dictionary keys, so a
					// failed removal leaves the lookup untouched.
					if (this.useFullNames)
					{
						if (item.FullName != null)
						{
							if (this.caseInsensitiveNames != null)
								this.caseInsensitiveNames.Remove(item.FullName.ToUpperInvariant());
							if (this.caseSensitiveNames != null)
								this.caseSensitiveNames.Remove(item.FullName);
						}
					}
					else if (item.Name != null)
					{
						if (this.caseInsensitiveNames != null)
							this.caseInsensitiveNames.Remove(item.Name.ToUpperInvariant());
						if (this.caseSensitiveNames != null)
							this.caseSensitiveNames.Remove(item.Name);
					}
				}

				// Reset the original ReadOnly state
				this.IsReadOnlyCore = isOriginallyReadOnly;
			}
		}

		/// <summary>
		/// Gets a value indicating whether the collection is read only.
		/// </summary>
		/// <returns><c>true</c> if the collection is read only; otherwise, <c>false</c>.</returns>
		public override bool IsReadOnly
		{
			// Reflects the internal flag, which internal writers lift for the length of a change.
			get { return this.IsReadOnlyCore; }
		}

		/// <summary>
		/// Gets the element with the specified key.
		/// </summary>
		/// <exception cref="ArgumentNullException">The key is null.</exception>
		public INamespaceDefinition this[string name, bool caseSensitive]
		{
			get
			{
				if (name == null)
					throw new ArgumentNullException("name");

				// The lookup and lazy dictionary build happen under the same lock as writers, so a
				// dictionary is never built from a list being changed.
				lock (((System.Collections.ICollection) this).SyncRoot)
				{
					// Ensure that the dictionary has been created
					IDictionary<string, INamespaceDefinition> namespacesCollection = GetOrCreateNamesDictionary(caseSensitive);

					// If not a case sensitive search, perform an upper-case search
					if (!caseSensitive)
						name = name.ToUpperInvariant();

					// Check the group
					INamespaceDefinition item;
					if (namespacesCollection.TryGetValue(name, out item))
						return item;
				}

				// Not found
				return null;
			}
		}
		/// <see cref="ICollection{T}.IsReadOnly" />
		bool ICollection<INamespaceDefinition>.IsReadOnly
		{
			get { return this.IsReadOnly; }
		}
	}
}
