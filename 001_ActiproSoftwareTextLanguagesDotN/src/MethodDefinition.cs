using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="IMethodDefinition" />.
	/// </summary>
	internal class MethodDefinition : TypeMemberDefinitionBase
	{
		// Internal Fields
		internal ParameterDefinitionCollection parameters;
		/// <summary>
		/// Null stands for no recorded return type, which the getter passes through unchanged.
		/// </summary>
		internal ITypeReference returnType;
#pragma warning restore 0649
		
		/// <summary>
		/// Gets the parameters of the type member, or <see cref="ParameterDefinitionCollection.Empty" /> if the type member does not have a parameters.
		/// </summary>
		public override IParameterDefinitionCollection Parameters
		{
			get
			{
				// A null field stands for no parameters; callers always get a collection, possibly
				// the shared Empty one.
				if (this.parameters == null) return ParameterDefinitionCollection.Empty;
				return this.parameters;
			}
		}

		/// <summary>
		/// Gets the return type of the member, or <c>null</c> if the member doesn't have a return type.
		/// </summary>
		public override ITypeReference ReturnType
		{
			get { return this.returnType; }
		}
	}
}
