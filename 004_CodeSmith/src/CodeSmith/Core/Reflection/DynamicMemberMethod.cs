/*
 * Delegate that calls a member on a target with an argument array.
 */
namespace CodeSmith.Core.Reflection
{
	internal delegate object DynamicMemberMethod(object target, object[] args);
}
