// Stand-in for the syntax-editor framework's IBinaryAssembly (the framework can't be had here):
// the members that the Cecil reader (001) implements and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// An assembly read from a file: its name, references and namespace tree.
	/// </summary>
	public interface IBinaryAssembly {

		/// <summary>Gets the assemblies this one references.</summary>
		IBinaryAssemblyReferenceCollection AssemblyReferences { get; }

		/// <summary>Gets the global namespace, the root of the namespace tree.</summary>
		INamespaceDefinition GlobalNamespace { get; }

		/// <summary>Gets whether some types could not be read.</summary>
		bool HasLoadErrors { get; }

		/// <summary>Gets the path of the file the assembly was read from.</summary>
		string Location { get; }

		/// <summary>Gets the simple name of the assembly.</summary>
		string Name { get; }

		/// <summary>Gets every namespace of the assembly, looked up by full name.</summary>
		INamespaceDefinitionCollection Namespaces { get; }

		/// <summary>Gets the assembly's name.</summary>
		IAssemblyName GetAssemblyName();

		/// <summary>Returns the name, references and namespace tree as indented text.</summary>
		string ToTreeString();
	}
}
