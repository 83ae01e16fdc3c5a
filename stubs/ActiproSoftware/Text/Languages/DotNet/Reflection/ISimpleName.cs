// Stand-in for the syntax-editor framework's ISimpleName (the framework can't be had here): the
// members that the Cecil reader (001) and its users call.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System.Collections.Generic;

	/// <summary>
	/// One identifier of a qualified name, with its type arguments (e.g. "List" of List&lt;int&gt;).
	/// </summary>
	public interface ISimpleName {

		/// <summary>Gets whether the name has type arguments.</summary>
		bool HasTypeArguments { get; }

		/// <summary>Gets the identifier text, without type arguments or arity.</summary>
		string Text { get; }

		/// <summary>Gets the type arguments (empty when there are none).</summary>
		IList<IQualifiedName> TypeArguments { get; }
	}
}
