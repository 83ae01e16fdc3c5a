using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="IGenericTypeDefinition" />.
	/// </summary>
	internal class GenericTypeDefinition : TypeDefinition
	{
		// Internal Fields
		internal TypeParameterCollection typeParameters;
#pragma warning restore 0649

		/// <summary>
		/// Gets the name of the type member.
		/// </summary>
		public override string Name
		{
			// Appends the arity in metadata form, so a type named List with one parameter reports
			// "List`1". With no type parameters the count is 0 and the name ends in "`0".
			get { return base.Name + "`" + this.TypeParameters.Count; }
		}

		/// <summary>
		/// Gets the type parameters of the generic type, or <see cref="TypeParameterCollection.Empty" /> if the type member is not a generic type.
		/// </summary>
		public override ITypeParameterCollection TypeParameters
		{
			get
			{
				// A null field stands for no type parameters; the shared Empty collection is
				// returned in its place.
				if (this.typeParameters == null) return TypeParameterCollection.Empty;
				return this.typeParameters;
			}
		}
	}
}
