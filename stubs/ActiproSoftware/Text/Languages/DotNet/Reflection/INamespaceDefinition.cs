// Stand-in for the syntax-editor framework's INamespaceDefinition (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A namespace of an assembly, with its types and child namespaces.
	/// </summary>
	public interface INamespaceDefinition : IReflectionDefinition {

		/// <summary>Gets the namespaces directly inside this one.</summary>
		INamespaceDefinitionCollection Children { get; }

		/// <summary>Gets the extension methods declared by the types of the namespace.</summary>
		ITypeMemberDefinitionCollection ExtensionMethods { get; }

		/// <summary>Gets the full name; empty for the global namespace.</summary>
		string FullName { get; }

		/// <summary>Gets the types of the namespace.</summary>
		ITypeDefinitionCollection Types { get; }

		/// <summary>Returns this namespace and those beneath it as text indented by tabs.</summary>
		string ToTreeString(int indentLevel);
	}
}
