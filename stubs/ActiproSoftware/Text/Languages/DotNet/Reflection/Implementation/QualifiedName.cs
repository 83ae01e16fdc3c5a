// Stand-in for the syntax-editor framework's QualifiedName class (the framework can't be had
// here): the members that the Cecil reader (001) calls.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// A dotted name made of simple names.
	/// </summary>
	public class QualifiedName : IQualifiedName {

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifiedName"/> class.
		/// </summary>
		/// <param name="alias">An extern alias the name starts from (001 passes <c>null</c>; not kept).</param>
		/// <param name="isGlobal">Whether the name starts at the global namespace (not kept).</param>
		/// <param name="identifiers">The identifiers, outermost first.</param>
		public QualifiedName(string alias, bool isGlobal, params ISimpleName[] identifiers) {
			if (identifiers == null)
				throw new ArgumentNullException("identifiers");
			this.Identifiers = Array.AsReadOnly(identifiers);
		}

		/// <summary>Gets the identifiers, outermost first.</summary>
		public IList<ISimpleName> Identifiers { get; private set; }

		/// <summary>Two names are equal when their identifiers are.</summary>
		public override bool Equals(object obj) {
			var other = obj as IQualifiedName;
			return (other != null) && this.Identifiers.SequenceEqual(other.Identifiers);
		}

		/// <summary>Returns a hash code that agrees with <see cref="Equals"/>.</summary>
		public override int GetHashCode() {
			return this.Identifiers.Aggregate(17, (hash, identifier) => (hash * 31) ^ identifier.GetHashCode());
		}

		/// <summary>Returns the dotted name, e.g. "System.Collections.Generic.List&lt;System.Int32&gt;".</summary>
		public override string ToString() {
			return String.Join(".", this.Identifiers);
		}
	}
}
