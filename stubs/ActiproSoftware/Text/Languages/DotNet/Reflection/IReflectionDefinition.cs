// Stand-in for the syntax-editor framework's IReflectionDefinition (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A named definition read from an assembly (namespace, type, member, parameter).
	/// </summary>
	public interface IReflectionDefinition {

		/// <summary>Gets the name of the definition.</summary>
		string Name { get; }
	}
}
