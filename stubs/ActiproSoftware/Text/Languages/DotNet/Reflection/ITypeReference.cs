// Stand-in for the syntax-editor framework's ITypeReference (the framework can't be had here):
// the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A use of a type, such as a base type, a parameter type or a return type.
	/// </summary>
	public interface ITypeReference {

		/// <summary>Gets whether the reference is a type parameter (e.g. T).</summary>
		bool IsTypeParameter { get; }

		/// <summary>Gets the qualified name of the type.</summary>
		IQualifiedName QualifiedName { get; }

		/// <summary>Gets the type arguments of a constructed generic type.</summary>
		ITypeReferenceCollection TypeArguments { get; }
	}
}
