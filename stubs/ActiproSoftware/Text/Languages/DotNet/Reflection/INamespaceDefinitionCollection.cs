// Stand-in for the syntax-editor framework's INamespaceDefinitionCollection (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// A collection of namespaces.
	/// </summary>
	public interface INamespaceDefinitionCollection : ICollection<INamespaceDefinition> {

		/// <summary>Gets the namespace with the name given; <c>null</c> if there is none.</summary>
		INamespaceDefinition this[string name, bool caseSensitive] { get; }
	}
}
