using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="IOperatorDefinition" />.
	/// </summary>
	internal class OperatorDefinition : MethodDefinition
	{
	}
}
