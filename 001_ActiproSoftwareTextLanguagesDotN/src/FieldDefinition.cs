using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="IFieldDefinition" />.
	/// </summary>
	internal class FieldDefinition : TypeMemberDefinitionBase
	{
		internal ITypeReference returnType;

		/// <summary>
		/// Gets the return type of the member, or <c>null</c> if the member doesn't have a return type.
		/// </summary>
		public override ITypeReference ReturnType
		{
			// Null here means no field type was recorded when the definition was built.
			get { return this.returnType; }
		}
	}
}
