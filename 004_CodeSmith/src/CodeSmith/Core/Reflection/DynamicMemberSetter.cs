namespace CodeSmith.Core.Reflection
{
	/// <summary>
	/// Represents a setter for a member of a target class that was constructed by a dynamic method.
	/// </summary>
	internal delegate void DynamicMemberSetter(object target, object arg);
}
