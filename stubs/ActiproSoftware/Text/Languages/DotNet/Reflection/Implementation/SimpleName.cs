// Stand-in for the syntax-editor framework's SimpleName class (the framework can't be had here):
// the members that the Cecil reader (001) calls.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation {
	using System;
	using System.Collections.Generic;
	using System.Linq;

	/// <summary>
	/// One identifier of a qualified name, with its type arguments.
	/// </summary>
	public class SimpleName : ISimpleName {

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleName"/> class.
		/// </summary>
		/// <param name="text">The identifier text.</param>
		/// <param name="typeArguments">The type arguments, if any.</param>
		public SimpleName(string text, params IQualifiedName[] typeArguments) {
			if (text == null)
				throw new ArgumentNullException("text");
			this.Text = text;
			this.TypeArguments = Array.AsReadOnly(typeArguments ?? new IQualifiedName[0]);
		}

		/// <summary>Gets whether the name has type arguments.</summary>
		public bool HasTypeArguments {
			get { return this.TypeArguments.Count > 0; }
		}

		/// <summary>Gets the identifier text.</summary>
		public string Text { get; private set; }

		/// <summary>Gets the type arguments.</summary>
		public IList<IQualifiedName> TypeArguments { get; private set; }

		/// <summary>Two names are equal when their texts and type arguments are.</summary>
		public override bool Equals(object obj) {
			var other = obj as ISimpleName;
			return (other != null) && (this.Text == other.Text) && this.TypeArguments.SequenceEqual(other.TypeArguments);
		}

		/// <summary>Returns a hash code that agrees with <see cref="Equals"/>.</summary>
		public override int GetHashCode() {
			return this.Text.GetHashCode() ^ this.TypeArguments.Count;
		}

		/// <summary>Returns the name as written in C#, e.g. "List&lt;System.Int32&gt;".</summary>
		public override string ToString() {
			return this.HasTypeArguments ? this.Text + "<" + String.Join(", ", this.TypeArguments) + ">" : this.Text;
		}
	}
}
