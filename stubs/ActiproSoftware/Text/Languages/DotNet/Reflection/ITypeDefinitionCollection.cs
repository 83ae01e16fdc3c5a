// Stand-in for the syntax-editor framework's ITypeDefinitionCollection (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// A collection of type definitions.
	/// </summary>
	public interface ITypeDefinitionCollection : ICollection<ITypeDefinition> {

		/// <summary>Gets the type with the name given; <c>null</c> if there is none.</summary>
		ITypeDefinition this[string name, bool caseSensitive] { get; }
	}
}
