// Stand-in for the syntax-editor framework's TypeMemberAccess (the framework can't be had here): the
// values that the Cecil reader (001) uses.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// The accessibility of a type member.
	/// </summary>
	public enum TypeMemberAccess {
		Private,
		Assembly,
		Family,
		FamilyOrAssembly,
		Public,
	}
}
