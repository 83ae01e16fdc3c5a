namespace CodeSmith.Core.Reflection
{
	/// <summary>
	/// Represents a getter for a mmeber of a class that was constructed by a dynamic method.
	/// </summary>
	internal delegate object DynamicMemberGetter(object target);
}
