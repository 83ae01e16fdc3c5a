// Stand-in for the syntax-editor framework's QualifiedName of its AST namespace (the framework
// can't be had here): the constructor the Cecil reader (001) calls; the name is the reflection one.
namespace ActiproSoftware.Text.Languages.DotNet.Ast.Implementation {
	using ActiproSoftware.Text.Languages.DotNet.Reflection;

	/// <summary>
	/// A dotted name made of simple names.
	/// </summary>
	public class QualifiedName : Reflection.Implementation.QualifiedName {

		/// <summary>
		/// Initializes a new instance of the <see cref="QualifiedName"/> class.
		/// </summary>
		public QualifiedName(string alias, bool isGlobal, params ISimpleName[] identifiers) : base(alias, isGlobal, identifiers) {
		}
	}
}
