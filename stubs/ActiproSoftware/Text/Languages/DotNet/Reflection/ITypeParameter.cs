// Stand-in for the syntax-editor framework's ITypeParameter (the framework can't be had here):
// the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A type parameter of a generic type or method.
	/// </summary>
	public interface ITypeParameter : ITypeDefinition {

		/// <summary>Gets the generic method that declares the parameter; <c>null</c> for a type's.</summary>
		ITypeMemberDefinition DeclaringMember { get; }

		/// <summary>Gets the position of the parameter in its declaration.</summary>
		int TypeParameterPosition { get; }
	}
}
