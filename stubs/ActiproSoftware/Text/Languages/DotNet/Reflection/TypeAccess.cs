// Stand-in for the syntax-editor framework's TypeAccess (the framework can't be had here): the
// values that the Cecil reader (001) uses.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {

	/// <summary>
	/// The accessibility of a type.
	/// </summary>
	public enum TypeAccess {
		Private,
		Friend,
		Protected,
		ProtectedOrFriend,
		Public,
	}
}
