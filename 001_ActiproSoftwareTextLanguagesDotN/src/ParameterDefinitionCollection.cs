using System;
using System.Collections.Generic;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	/// <summary>
	/// Represents a collection of <see cref="IParameterDefinition"/> instances.
	/// </summary>
	internal class ParameterDefinitionCollection : SimpleSynchronizedCollection<IParameterDefinition>, IParameterDefinitionCollection {

		/// <summary>
		/// Shared read-only instance returned in place of a null collection, so callers need no
		/// null checks.
		/// </summary>
		public static readonly IParameterDefinitionCollection Empty = new ParameterDefinitionCollection() { IsReadOnlyCore = true };

		private IDictionary<String, IParameterDefinition> caseInsensitiveNames;
		private IDictionary<String, IParameterDefinition> caseSensitiveNames;

		/// <summary>
		/// Returns an initialized dictionary of names as keys mapped to values which are parameter definitions.
		/// </summary>
		/// <param name="caseSensitive">If true, the dictionary returned will be keyed with case sensitive names; otherwise, it will be keyed with insensitive names.</param>
		private IDictionary<String, IParameterDefinition> GetOrCreateNamesDictionary(Boolean caseSensitive) {
			// Each name index is built lazily on first lookup and then kept; the two cases are
			// stored apart because their keys differ.
			var result = (caseSensitive ? this.caseSensitiveNames : this.caseInsensitiveNames);
			if (result == null) {
				result = new Dictionary<String, IParameterDefinition>();
				foreach (var parameterDef in this) {
					// Items without a name are never indexed, so they cannot be found by name.
					if (parameterDef.Name != null)
						result[(caseSensitive ? parameterDef.Name : parameterDef.Name.ToUpperInvariant())] = parameterDef;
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
		/// Returns the <see cref="IParameterDefinition"/> with the specified name.
		/// </summary>
		public IParameterDefinition this[String name, Boolean caseSensitive] {
			// Unlike the other collections here, this getter takes no lock, and items added after
			// an index is built are not reflected in it.
			get {
				if (name == null) throw new ArgumentNullException("name");
				var dictionary = this.GetOrCreateNamesDictionary(caseSensitive);
				if (!caseSensitive)
					name = name.ToUpperInvariant();
				IParameterDefinition result;
				// A missing name yields null rather than an exception.
				return (dictionary.TryGetValue(name, out result) ? result : null);
			}
		}

		#region IList<IParameterDefinition> Implementation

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
		bool ICollection<IParameterDefinition>.IsReadOnly {
			get {
				return base.IsReadOnly;
			}
		}

		#endregion	// IsReadOnly

		#endregion	// IList<IParameterDefinition> Implementation
	
	}	// ParameterDefinitionCollection

}
