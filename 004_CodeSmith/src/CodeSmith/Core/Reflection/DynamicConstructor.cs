namespace CodeSmith.Core.Reflection
{
	/// <summary>
	/// Represents a dynamic constructor.
	/// </summary>
	internal delegate object DynamicConstructor();
}
