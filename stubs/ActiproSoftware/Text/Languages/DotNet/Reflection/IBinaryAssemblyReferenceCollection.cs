// Stand-in for the syntax-editor framework's IBinaryAssemblyReferenceCollection (the framework
// can't be had here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// The assembly references of a binary assembly.
	/// </summary>
	public interface IBinaryAssemblyReferenceCollection : ICollection<IBinaryAssemblyReference> {

		/// <summary>Gets the reference with the full name given; <c>null</c> if there is none.</summary>
		IBinaryAssemblyReference this[string fullName] { get; }
	}
}
