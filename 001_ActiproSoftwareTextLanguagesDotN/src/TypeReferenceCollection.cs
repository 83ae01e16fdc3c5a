using System;
using System.Collections;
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
	/// Implements a thread-safe <see cref="ITypeReferenceCollection"/>.
	/// </summary>
	internal class TypeReferenceCollection : SimpleSynchronizedCollection<Reflection.ITypeReference>, Reflection.ITypeReferenceCollection {
		
		/// <summary>
		/// Keys are the names from TypeReference.GetName, upper-cased with the invariant culture,
		/// so differently cased names share one entry.
		/// </summary>
		private IDictionary<string, Reflection.ITypeReference> caseInsensitiveNames;
		private IDictionary<string, Reflection.ITypeReference> caseSensitiveNames;

		/// <summary>
		/// This is built on first access to ObjectOnly and then returned on every later access.
		/// </summary>
		private static TypeReferenceCollection objectOnly;

		/// <summary>
		/// An empty read-only instance.
		/// </summary>
		public static readonly Reflection.ITypeReferenceCollection Empty = new TypeReferenceCollection() { IsReadOnlyCore = true };

		/// <summary>
		/// Retrieves (or creates) the names dictionary.
		/// </summary>
		/// <param name="caseSensitive">Whether the comparison is case-sensitive.</param>
		private IDictionary<string, Reflection.ITypeReference> GetOrCreateNamesDictionary(bool caseSensitive) {
			var names = caseSensitive ? caseSensitiveNames : caseInsensitiveNames;
			if (names == null) {
				// This is built once from the current items on the first lookup of this case mode,
				// then reused.
				names = new Dictionary<string, Reflection.ITypeReference>();
				foreach (Reflection.ITypeReference item in this) {
					var itemName = TypeReference.GetName(item);
					// References whose name is null are left out, so a name lookup never returns
					// them.
					if (itemName != null)
						names[caseSensitive ? itemName : itemName.ToUpperInvariant()] = item;
				}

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
		/// Gets a collection with only the <see cref="object"/> type.
		/// </summary>
		/// <returns>
		/// A collection with only the object type.
		/// </returns>
		public static Reflection.ITypeReferenceCollection ObjectOnly {
			get {
				if (objectOnly == null) {
					objectOnly = new TypeReferenceCollection();
					// The single item is added first, and the collection is marked read-only only
					// after it is in place.
					objectOnly.Add(TypeReference.SystemObject);
					objectOnly.IsReadOnlyCore = true;
				}
				return objectOnly;
			}
		}

		/// <summary>
		/// Gets the <see cref="Reflection.ITypeReference"/> for the specified name.
		/// </summary>
		/// <param name="name">The name to find.</param>
		/// <param name="caseSensitive">Whether the comparison is case-sensitive.</param>
		/// <exception cref="ArgumentNullException"><paramref name="name"/> is <c>null</c>.</exception>
		/// <returns>The <see cref="Reflection.ITypeReference"/> for the specified name.</returns>
		public Reflection.ITypeReference this[string name, bool caseSensitive] {
			get {
				if (name == null)
					throw new ArgumentNullException("name");

				var names = GetOrCreateNamesDictionary(caseSensitive);
				// Upper-casing the query the same invariant way as the stored keys lets
				// "valuetype" match "ValueType".
				if (!caseSensitive)
					name = name.ToUpperInvariant();

				Reflection.ITypeReference item;
				if (names.TryGetValue(name, out item))
					return item;

				// An unknown name gives null; only a null name throws ArgumentNullException.
				return null;
			}
		}

		/// <summary>
		/// This is built on first access to ValueTypeOnly and then shared by every later caller.
		/// </summary>
		private static TypeReferenceCollection valueTypeOnly;

		/// <summary>
		/// Gets a collection with only the <see cref="ValueType"/> type.
		/// </summary>
		/// <returns>
		/// A collection with only the <see cref="ValueType"/> type.
		/// </returns>
		public static Reflection.ITypeReferenceCollection ValueTypeOnly {
			get {
				if (valueTypeOnly == null) {
					valueTypeOnly = new TypeReferenceCollection();
					// The name is built from the two simple names "System" and "ValueType", each
					// with an empty type-argument array.
					valueTypeOnly.Add(TypeReference.Create(new ReflectionImpl.QualifiedName(null, true, new Reflection.ISimpleName[] { new ReflectionImpl.SimpleName("System", new Reflection.IQualifiedName[0]), new ReflectionImpl.SimpleName("ValueType", new Reflection.IQualifiedName[0]) })));
					// The flag is set after the item is added, so the shared instance holds
					// exactly one reference.
					valueTypeOnly.IsReadOnlyCore = true;
				}
				return valueTypeOnly;
			}
		}

		#region ICollection<ITypeReference> Interface

		/// <summary>
		/// Gets whether the collection is read-only.
		/// </summary>
		/// <returns>
		/// true if the collection is read-only; false otherwise.
		/// </returns>
		bool ICollection<Reflection.ITypeReference>.IsReadOnly {
			get { return this.IsReadOnly; }
		}

		#endregion

		#region SimpleObservableCollection<ITypeReference> Members

		/// <summary>
		/// Gets whether the collection is read-only.
		/// </summary>
		public override bool IsReadOnly {
			get { return IsReadOnlyCore; }
		}

		#endregion
	}
}
