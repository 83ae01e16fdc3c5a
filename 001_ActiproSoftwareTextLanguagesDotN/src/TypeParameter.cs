using System;
using System.Reflection;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.Text.Languages.DotNet.Ast.Implementation;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	/// <summary>
	/// An implementation of <see cref="ITypeDefinition"/> that represents a type parameter declared by generic types or methods.
	/// </summary>
	internal class TypeParameter : TypeBase, ITypeParameter {

		/// <summary>
		/// Constraint and variance bits read by the Has and Is properties below.
		/// </summary>
		internal GenericParameterAttributes attributes;
		/// <summary>
		/// Null when no explicit base types were loaded; BaseTypes then supplies an implicit one.
		/// </summary>
		internal TypeReferenceCollection baseTypes;
		internal ITypeMemberDefinition declaringMember;
		internal ITypeDefinition declaringType;
		internal String name;
		/// <summary>
		/// Zero-based or not is set by the loader; this class only returns it.
		/// </summary>
		internal Int32 typeParameterPosition;

		/// <summary>
		/// Returns a collection of base <see cref="ITypeReference"/> instances.
		/// </summary>
		public ITypeReferenceCollection BaseTypes {
			get {
				// Without explicit constraints the implied base is a value type when the struct
				// constraint bit is set, otherwise object.
				if (this.baseTypes == null) {
					if ((this.attributes & GenericParameterAttributes.NotNullableValueTypeConstraint) == GenericParameterAttributes.NotNullableValueTypeConstraint)
						return TypeReferenceCollection.ValueTypeOnly;
					return TypeReferenceCollection.ObjectOnly;
				}
				return this.baseTypes;
			}
		}

		/// <summary>
		/// Returns the <see cref="ITypeMemberDefinition"/> that this member is declared on.
		/// </summary>
		public ITypeMemberDefinition DeclaringMember {
			get {
				return this.declaringMember;
			}
		}

		/// <summary>
		/// Returns the <see cref="ITypeDefinition"/> that this member is declared on.
		/// </summary>
		public ITypeDefinition DeclaringType {
			get {
				return this.declaringType;
			}
		}

		/// <summary>
		/// Returns the XML documentation comment for this type or null if this type doesn't have any associated documentation comment.
		/// </summary>
		public String DocumentationComment {
			get {
				return null;
			}
		}

		/// <summary>
		/// Returns the full name of this reflection definition.
		/// </summary>
		public String FullName {
			get {
				// A type parameter has no namespace or outer qualification, so its full name is
				// just its simple name.
				return this.name;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this type parameter has a default constructor constraint.
		/// </summary>
		public Boolean HasDefaultConstructorConstraint {
			get {
				return (this.attributes & GenericParameterAttributes.DefaultConstructorConstraint) == GenericParameterAttributes.DefaultConstructorConstraint;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this type parameter has a not nullable value type constraint.
		/// </summary>
		public Boolean HasNotNullableValueTypeConstraint {
			get {
				return (this.attributes & GenericParameterAttributes.NotNullableValueTypeConstraint) == GenericParameterAttributes.NotNullableValueTypeConstraint;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this type parameter has a reference type constraint.
		/// </summary>
		public Boolean HasReferenceTypeConstraint {
			get {
				return (this.attributes & GenericParameterAttributes.ReferenceTypeConstraint) == GenericParameterAttributes.ReferenceTypeConstraint;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this type definition's name and namespace are anonymous.
		/// </summary>
		public Boolean IsAnonymous {
			get {
				// A type parameter is always reported as named, never anonymous.
				return false;
			}
		}

		/// <summary>
		/// Returns if the definition is contravariant.
		/// </summary>
		public Boolean IsContravariant {
			get {
				return (this.attributes & GenericParameterAttributes.Contravariant) == GenericParameterAttributes.Contravariant;
			}
		}

		/// <summary>
		/// Returns if the definition is covariant.
		/// </summary>
		public Boolean IsCovariant {
			get {
				return (this.attributes & GenericParameterAttributes.Covariant) == GenericParameterAttributes.Covariant;
			}
		}

		/// <summary>
		/// If true, this type is nested within another type; otherwise, it is directly part of a namespace.
		/// </summary>
		public Boolean IsNested {
			get {
				// Always reported as nested, since a type parameter belongs to a declaring type or
				// method rather than directly to a namespace.
				return true;
			}
		}

		/// <summary>
		/// Returns <c>true</c> if this <see cref="ITypeReference"/> references a <see cref="ITypeParameter"/>.
		/// </summary>
		public override Boolean IsTypeParameter {
			get {
				return true;
			}
		}

		/// <summary>
		/// Returns a collection of <see cref="ITypeMemberDefinition"/> instance defined by this type.
		/// </summary>
		public ITypeMemberDefinitionCollection Members {
			get {
				// Type parameters declare no members, nested types or type parameters of their
				// own, so shared empty collections are returned.
				return TypeMemberDefinitionCollection.Empty;
			}
		}

		/// <summary>
		/// Returns the name of this reflection definition.
		/// </summary>
		public override String Name {
			get {
				return this.name;
			}
		}

		/// <summary>
		/// Returns the namespace that this object is declared within.
		/// </summary>
		public String Namespace {
			get {
				// Returns an empty string rather than null for the namespace.
				return String.Empty;
			}
		}

		/// <summary>
		/// Returns the namespace declaration that this object is declared within.
		/// </summary>
		public INamespaceDeclaration NamespaceDeclaration {
			get {
				return null;
			}
		}

		/// <summary>
		/// Returns a collection of <see cref="ITypeDefinition"/> nested within this type.
		/// </summary>
		public ITypeDefinitionCollection NestedTypes {
			get {
				return TypeDefinitionCollection.Empty;
			}
		}

		/// <summary>
		/// Returns a <see cref="IQualifiedName"/> to this type's qualified name.
		/// </summary>
		public override IQualifiedName QualifiedName {
			get {
				// Builds a new unqualified name on each call; no namespace is attached.
				return new QualifiedName(null, false, new SimpleName(this.name));
			}
		}

		/// <summary>
		/// Returns a <see cref="String"/> that represents the current <see cref="TypeParameter"/>.
		/// </summary>
		/// <returns>
		/// A string that represents the current <see cref="TypeParameter"/>.
		/// </returns>
		public override string ToString() {
			return "TypeParameter[Name=" + this.Name + "]";
		}

		/// <summary>
		/// Returns the type parameter position.
		/// </summary>
		public Int32 TypeParameterPosition {
			get {
				return this.typeParameterPosition;
			}
		}

		/// <summary>
		/// Returns a collection of <see cref="ITypeParameter"/> declared by this type.
		/// </summary>
		public ITypeParameterCollection TypeParameters {
			get {
				return TypeParameterCollection.Empty;
			}
		}

	}	// TypeParameter

}
