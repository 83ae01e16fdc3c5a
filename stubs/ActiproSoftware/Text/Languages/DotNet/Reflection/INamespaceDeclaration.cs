// Stand-in for the syntax-editor framework's INamespaceDeclaration (the framework can't be had
// here): the type of a property of the Cecil reader's types (001); no member is called.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A namespace declaration in source code that a type is declared in.
	/// </summary>
	public interface INamespaceDeclaration {
	}
}
