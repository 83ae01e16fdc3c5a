// Stand-in for the syntax-editor framework's IAssemblyName (the framework can't be had here):
// the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// The identity of an assembly.
	/// </summary>
	public interface IAssemblyName {

		/// <summary>Gets the full display name, e.g. "mscorlib, Version=4.0.0.0".</summary>
		string FullName { get; }

		/// <summary>Gets the simple name.</summary>
		string Name { get; }
	}
}
