using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	/// <summary>
	/// An implementation of <see cref="ITypeMemberDefinition"/> that represents a property.
	/// </summary>
	internal class PropertyDefinition : TypeMemberDefinitionBase {

		/// <summary>
		/// Left null when the property has no parameters; the Parameters getter then returns the
		/// shared empty collection.
		/// </summary>
		internal ParameterDefinitionCollection parameters;
		internal ITypeReference returnType;

		/// <summary>
		/// Returns a collection of <see cref="IParameterDefinition"/> instances.
		/// </summary>
		public override IParameterDefinitionCollection Parameters {
			get {
				// Returning the shared Empty instance avoids allocating a collection for each
				// property without parameters.
				if (this.parameters == null)
					return ParameterDefinitionCollection.Empty;
				return this.parameters;
			}
		}

		/// <summary>
		/// Returns a <see cref="ITypeReference"/> to the return type of the property.
		/// </summary>
		public override ITypeReference ReturnType {
			get {
				return this.returnType;
			}
		}

	}	// PropertyDefinition

}
