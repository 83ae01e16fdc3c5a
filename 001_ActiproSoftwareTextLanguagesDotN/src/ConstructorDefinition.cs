using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="IConstructorDefinition" />.
	/// </summary>
	internal class ConstructorDefinition : TypeMemberDefinitionBase
	{
		// Internal Fields
		internal ParameterDefinitionCollection parameters;
#pragma warning restore 0649
		
		/// <summary>
		/// Gets the parameters of the type member, or <see cref="ParameterDefinitionCollection.Empty" /> if the type member does not have a parameters.
		/// </summary>
		public override IParameterDefinitionCollection Parameters
		{
			get
			{
				// A null field stands for no parameters; the shared Empty collection is returned
				// so callers never need a null check.
				if (this.parameters == null) return ParameterDefinitionCollection.Empty;
				return this.parameters;
			}
		}

		/// <summary>
		/// Gets the return type of the member, or <c>null</c> if the member doesn't have a return type.
		/// </summary>
		public override ITypeReference ReturnType
		{
			// A constructor reports the type it builds as its return type, so it reads like a
			// method returning an instance of the declaring type.
			get { return this.DeclaringType; }
		}
	}
}
