// Stand-in for the syntax-editor framework's ITypeMemberDefinition (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A field, property, event, method, constructor or operator of a type.
	/// </summary>
	public interface ITypeMemberDefinition : IReflectionDefinition {

		/// <summary>Gets the accessibility of the member.</summary>
		TypeMemberAccess Access { get; }

		/// <summary>Gets the type that declares the member.</summary>
		ITypeDefinition DeclaringType { get; }

		/// <summary>Gets whether the member is an extension method.</summary>
		bool IsExtension { get; }

		/// <summary>Gets whether the member is static.</summary>
		bool IsStatic { get; }

		/// <summary>Gets the kind of the member.</summary>
		TypeMemberDefinitionKind Kind { get; }

		/// <summary>Gets the parameters of a method, constructor, operator or indexer.</summary>
		IParameterDefinitionCollection Parameters { get; }

		/// <summary>Gets the type of the member, or the type a method returns.</summary>
		ITypeReference ReturnType { get; }

		/// <summary>Gets the type parameters of a generic method.</summary>
		ITypeParameterCollection TypeParameters { get; }
	}
}
