// Stand-in for the syntax-editor framework's TypeMemberDefinitionKind (the framework can't be had here): the
// values that the Cecil reader (001) uses.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// The kind of a type member.
	/// </summary>
	public enum TypeMemberDefinitionKind {
		None,
		Constructor,
		Event,
		Field,
		Method,
		Operator,
		Property,
	}
}
