// Stand-in for the syntax-editor framework's SimpleName of its AST namespace (the framework can't
// be had here): the constructor the Cecil reader (001) calls; the name is the reflection one.
namespace ActiproSoftware.Text.Languages.DotNet.Ast.Implementation {
	using ActiproSoftware.Text.Languages.DotNet.Reflection;

	/// <summary>
	/// One identifier of a qualified name, with its type arguments.
	/// </summary>
	public class SimpleName : Reflection.Implementation.SimpleName {

		/// <summary>
		/// Initializes a new instance of the <see cref="SimpleName"/> class.
		/// </summary>
		public SimpleName(string text, params IQualifiedName[] typeArguments) : base(text, typeArguments) {
		}
	}
}
