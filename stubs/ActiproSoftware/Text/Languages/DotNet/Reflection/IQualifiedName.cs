// Stand-in for the syntax-editor framework's IQualifiedName (the framework can't be had here):
// the members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// A dotted name such as System.Collections.Generic.List&lt;System.Int32&gt;.
	/// </summary>
	public interface IQualifiedName {

		/// <summary>Gets the identifiers, outermost first.</summary>
		IList<ISimpleName> Identifiers { get; }
	}
}
