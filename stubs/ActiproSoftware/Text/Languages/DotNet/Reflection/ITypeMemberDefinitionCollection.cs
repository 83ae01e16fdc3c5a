// Stand-in for the syntax-editor framework's ITypeMemberDefinitionCollection (the framework can't
// be had here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// A collection of type members.
	/// </summary>
	public interface ITypeMemberDefinitionCollection : ICollection<ITypeMemberDefinition> {

		/// <summary>Gets the members with the name given (overloads share one); <c>null</c> if there is none.</summary>
		IEnumerable<ITypeMemberDefinition> this[string name, bool caseSensitive] { get; }
	}
}
