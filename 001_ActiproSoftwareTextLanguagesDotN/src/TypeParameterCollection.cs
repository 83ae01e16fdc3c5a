using System;
using System.Collections.Generic;
using Extensibility = ActiproSoftware.Extensibility;
using Text = ActiproSoftware.Text;
using TextImpl = ActiproSoftware.Text.Implementation;
using Languages = ActiproSoftware.Text.Languages;
using DotNet = ActiproSoftware.Text.Languages.DotNet;
using CSharp = ActiproSoftware.Text.Languages.CSharp;
using VisualBasic = ActiproSoftware.Text.Languages.VisualBasic;
using Reflection = ActiproSoftware.Text.Languages.DotNet.Reflection;
using ReflectionImpl = ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation;
using CecilImpl = ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	/// <summary>
	/// Implements a thread-safe <see cref="ITypeParameterCollection"/>.
	/// </summary>
	internal class TypeParameterCollection : SimpleSynchronizedCollection<Reflection.ITypeParameter>, Reflection.ITypeParameterCollection {
		
		/// <summary>
		/// Keys are names upper-cased with the invariant culture, so "t" and "T" share one entry.
		/// </summary>
		private IDictionary<string, Reflection.ITypeParameter> caseInsensitiveNames;
		private IDictionary<string, Reflection.ITypeParameter> caseSensitiveNames;

		/// <summary>
		/// An empty read-only instance.
		/// </summary>
		public static readonly Reflection.ITypeParameterCollection Empty = new TypeParameterCollection() { IsReadOnlyCore = true };

		/// <summary>
		/// Retrieves (or creates) the names dictionary.
		/// </summary>
		/// <param name="caseSensitive">Whether the comparison is case-sensitive.</param>
		private IDictionary<string, Reflection.ITypeParameter> GetOrCreateNamesDictionary(bool caseSensitive) {
			// Each dictionary is built from the items present at the first lookup of that kind,
			// then reused.
			var names = caseSensitive ? caseSensitiveNames : caseInsensitiveNames;
			if (names == null) {
				names = new Dictionary<string, Reflection.ITypeParameter>();
				foreach (Reflection.ITypeParameter item in this) {
					// Items with a null name are skipped and can never be found by name.
					if (item.Name != null)
						names[caseSensitive ? item.Name : item.Name.ToUpperInvariant()] = item;
				}

				// Only the dictionary for the requested case mode is stored; the other is built on
				// its own first use.
				if (caseSensitive)
					caseSensitiveNames = names;
				else
					caseInsensitiveNames = names;
			}

			return names;
		}

		/// <summary>
		/// Whether this is a read-only collection.
		/// </summary>
		internal bool IsReadOnlyCore { get; set; }

		/// <summary>
		/// Gets the <see cref="Reflection.ITypeParameter"/> for the specified name.
		/// </summary>
		/// <param name="name">The name to find.</param>
		/// <param name="caseSensitive">Whether the comparison is case-sensitive.</param>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <c>null</c>.</exception>
		/// <returns>The <see cref="Reflection.ITypeParameter"/> for the specified name.</returns>
		public Reflection.ITypeParameter this[string name, bool caseSensitive] {
			get {
				if (name == null)
					throw new ArgumentNullException("name");

				var names = GetOrCreateNamesDictionary(caseSensitive);
				// The key must be upper-cased the same invariant way as the stored keys, or
				// case-insensitive lookups would miss.
				if (!caseSensitive)
					name = name.ToUpperInvariant();

				Reflection.ITypeParameter item;
				if (names.TryGetValue(name, out item))
					return item;

				// A missing name returns null rather than throwing; only a null name throws.
				return null;
			}
		}

		#region ICollection<ITypeParameter> Interface

		/// <summary>
		/// Gets whether the collection is read-only.
		/// </summary>
		/// <returns>
		/// true if the collection is read-only; false otherwise.
		/// </returns>
		bool ICollection<Reflection.ITypeParameter>.IsReadOnly {
			get { return this.IsReadOnly; }
		}

		#endregion

		#region SimpleObservableCollection<ITypeParameter> Members

		/// <summary>
		/// Gets whether the collection is read-only.
		/// </summary>
		public override bool IsReadOnly {
			// The read-only state comes from the internal flag, which the shared Empty instance
			// sets at creation.
			get { return IsReadOnlyCore; }
		}

		#endregion

	}

}
