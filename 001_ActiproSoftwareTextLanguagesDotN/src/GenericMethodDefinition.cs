using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="IGenericMethodDefinition" />.
	/// </summary>
	internal class GenericMethodDefinition : MethodDefinition
	{
		// Internal Fields
		internal TypeParameterCollection typeParameters;
#pragma warning restore 0649
		
		/// <summary>
		/// Gets the type parameters of the generic type, or <see cref="TypeParameterCollection.Empty" /> if the type member is not a generic type.
		/// </summary>
		public override ITypeParameterCollection TypeParameters
		{
			get
			{
				// A null field stands for no type parameters; callers always get a collection,
				// possibly the shared Empty one.
				if (this.typeParameters == null) return TypeParameterCollection.Empty;
				return this.typeParameters;
			}
		}
	}
}
