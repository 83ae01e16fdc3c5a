// Stand-in for the syntax-editor framework's ITypeReferenceCollection (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// A collection of type references.
	/// </summary>
	public interface ITypeReferenceCollection : ICollection<ITypeReference> {

		/// <summary>Gets the type with the name given; <c>null</c> if there is none.</summary>
		ITypeReference this[string name, bool caseSensitive] { get; }
	}
}
