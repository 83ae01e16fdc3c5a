// Stand-in for the syntax-editor framework's ITypeDefinition (the framework can't be had here):
// the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A type declared by an assembly.
	/// </summary>
	public interface ITypeDefinition : ITypeReference, IReflectionDefinition {

		/// <summary>Gets the accessibility of the type.</summary>
		TypeAccess Access { get; }

		/// <summary>Gets the base class and the interfaces of the type.</summary>
		ITypeReferenceCollection BaseTypes { get; }

		/// <summary>Gets the type this one is nested in; <c>null</c> if it is not nested.</summary>
		ITypeDefinition DeclaringType { get; }

		/// <summary>Gets the full name, e.g. "N.Outer+Inner".</summary>
		string FullName { get; }

		/// <summary>Gets whether the type declares extension methods.</summary>
		bool IsExtension { get; }

		/// <summary>Gets whether the type is nested in another type.</summary>
		bool IsNested { get; }

		/// <summary>Gets whether the type is a standard (global) module.</summary>
		bool IsStandardModule { get; }

		/// <summary>Gets the kind of the type.</summary>
		TypeDefinitionKind Kind { get; }

		/// <summary>Gets the members of the type.</summary>
		ITypeMemberDefinitionCollection Members { get; }

		/// <summary>Gets the namespace of the type.</summary>
		string Namespace { get; }

		/// <summary>Gets the types nested in the type.</summary>
		ITypeDefinitionCollection NestedTypes { get; }

		/// <summary>Gets the type parameters of a generic type.</summary>
		ITypeParameterCollection TypeParameters { get; }
	}
}
