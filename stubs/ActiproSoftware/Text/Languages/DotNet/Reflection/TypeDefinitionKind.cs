// Stand-in for the syntax-editor framework's TypeDefinitionKind (the framework can't be had here): the
// values that the Cecil reader (001) uses.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// The kind of a type.
	/// </summary>
	public enum TypeDefinitionKind {
		Unknown,
		Class,
		Delegate,
		Enum,
		Interface,
		Structure,
	}
}
