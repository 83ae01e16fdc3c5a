// Stand-in for the syntax-editor framework's IBinaryAssemblyReference (the framework can't be had
// here): the members that the Cecil reader (001) calls.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A reference from a binary assembly to another assembly.
	/// </summary>
	public interface IBinaryAssemblyReference {

		/// <summary>Gets the name of the referenced assembly.</summary>
		IAssemblyName AssemblyName { get; }
	}
}
