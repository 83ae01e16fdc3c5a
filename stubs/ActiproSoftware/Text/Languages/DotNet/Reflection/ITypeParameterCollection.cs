// Stand-in for the syntax-editor framework's ITypeParameterCollection (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// A collection of type parameters.
	/// </summary>
	public interface ITypeParameterCollection : ICollection<ITypeParameter> {

		/// <summary>Gets the type parameter with the name given; <c>null</c> if there is none.</summary>
		ITypeParameter this[string name, bool caseSensitive] { get; }
	}
}
