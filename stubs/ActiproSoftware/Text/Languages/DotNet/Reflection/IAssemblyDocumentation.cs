// Stand-in for the syntax-editor framework's IAssemblyDocumentation (the framework can't be had
// here): the type of a property of the Cecil reader's assembly (001); no member is called.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// The XML documentation of an assembly.
	/// </summary>
	public interface IAssemblyDocumentation {
	}
}
