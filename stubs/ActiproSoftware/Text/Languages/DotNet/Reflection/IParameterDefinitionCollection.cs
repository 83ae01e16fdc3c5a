// Stand-in for the syntax-editor framework's IParameterDefinitionCollection (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// A collection of parameters.
	/// </summary>
	public interface IParameterDefinitionCollection : ICollection<IParameterDefinition> {

		/// <summary>Gets the parameter with the name given; <c>null</c> if there is none.</summary>
		IParameterDefinition this[string name, bool caseSensitive] { get; }
	}
}
