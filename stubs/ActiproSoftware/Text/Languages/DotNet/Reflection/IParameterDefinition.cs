// Stand-in for the syntax-editor framework's IParameterDefinition (the framework can't be had
// here): the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// A parameter of a method, constructor, operator or indexer.
	/// </summary>
	public interface IParameterDefinition : IReflectionDefinition {

		/// <summary>Gets the member that declares the parameter.</summary>
		ITypeMemberDefinition DeclaringMember { get; }

		/// <summary>Gets whether the parameter is passed by reference (ref or out).</summary>
		bool IsByReference { get; }

		/// <summary>Gets whether the parameter is the "this" parameter of an extension method.</summary>
		bool IsExtension { get; }

		/// <summary>Gets whether the parameter is optional.</summary>
		bool IsOptional { get; }

		/// <summary>Gets whether the parameter is an output parameter.</summary>
		bool IsOutput { get; }

		/// <summary>Gets whether the parameter takes a variable number of arguments (params).</summary>
		bool IsParameterArray { get; }

		/// <summary>Gets the type of the parameter.</summary>
		ITypeReference Type { get; }
	}
}
