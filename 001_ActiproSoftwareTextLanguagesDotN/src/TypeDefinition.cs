using System;
using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="ITypeDefinition" />.
	/// </summary>
	internal class TypeDefinition : TypeBase, ITypeDefinition
	{
		// Internal Fields
		internal IAssemblyName assemblyName;
		/// <summary>
		/// Null collection fields mean none; their getters return the shared Empty instances.
		/// </summary>
		internal TypeReferenceCollection baseTypes;
		internal ITypeDefinition declaringType;
		internal string documentationComment;
		internal TypeMemberDefinitionCollection members;
		internal string name;
		internal string @namespace;
		internal INamespaceDeclaration namespaceDeclaration;
		internal TypeDefinitionCollection nestedTypes;
		internal IQualifiedName qualifiedName;
#pragma warning restore 0649

		/// <summary>
		/// The nested collection is kept read only except during this internal add, so outside
		/// callers see it as immutable.
		/// </summary>
		internal void AddNestedType(ITypeDefinition nestedType)
		{
			// Lazily create nested type collection if it has not been created yet
			if (this.nestedTypes == null)
				this.nestedTypes = new TypeDefinitionCollection() { IsReadOnlyCore = true };
			
			// Add to collection
			this.nestedTypes.IsReadOnlyCore = false;
			this.nestedTypes.AddInternal(nestedType);
			this.nestedTypes.IsReadOnlyCore = true;
		}

		/// <summary>
		/// Gets the assembly name of the assembly in which the member was declared, or <c>null</c> if the declaring type is not known to be in any assembly yet.
		/// </summary>
		public override IAssemblyName AssemblyName
		{
			get { return this.assemblyName; }
		}

		/// <summary>
		/// Gets an <see cref="ITypeReferenceCollection" /> of the base types for the generic type, or <see cref="TypeReferenceCollection.Empty" /> if the type has none.
		/// </summary>
		public ITypeReferenceCollection BaseTypes
		{
			get
			{
				if (this.baseTypes == null) return TypeReferenceCollection.Empty;
				return this.baseTypes;
			}
		}

		/// <summary>
		/// Gets an <see cref="ITypeDefinition" /> representing the declaring type of the type member, or <c>null</c> if the member does not have a declaring type.
		/// </summary>
		public ITypeDefinition DeclaringType
		{
			get { return this.declaringType; }
		}

		/// <summary>
		/// Gets the documentation comment associated with the member, or <c>null</c> if the member does not have a documentation comment.
		/// </summary>
		public string DocumentationComment
		{
			get { return this.documentationComment; }
		}

		/// <summary>
		/// Gets the full name of the type.
		/// </summary>
		public string FullName
		{
			get
			{
				// Nested types are joined with "+", others with ".". For example, Inner in Outer
				// in namespace N gives "N.Outer+Inner". The self check keeps a type set as its own
				// declaring type from recursing forever.
				if ((this.declaringType != null) && (this.declaringType != this))
					return this.declaringType.FullName + "+" + this.Name;
				else if (!String.IsNullOrEmpty(this.Namespace))
					return this.Namespace + "." + this.Name;
				// With no namespace the plain name is used, as for a type in the global namespace.
				return this.Name;
			}
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="ITypeDefinition" /> is an anonymous type.
		/// </summary>
		public bool IsAnonymous
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether this <see cref="ITypeReference" /> is nested within another type.
		/// </summary>
		public bool IsNested
		{
			// True whenever a declaring type is set, even when it is this type itself.
			get { return (this.declaringType != null); }
		}

		/// <summary>
		/// Gets a value indicating whether this type reference object refers to a type definition.
		/// </summary>
		public override bool IsTypeDefinition
		{
			get { return true; }
		}

		/// <summary>
		/// Gets an <see cref="ITypeMemberDefinitionCollection" /> of the members of the type.
		/// </summary>
		public ITypeMemberDefinitionCollection Members
		{
			get
			{
				if (this.members == null) return TypeMemberDefinitionCollection.Empty;
				return this.members;
			}
		}
		
		/// <summary>
		/// Gets the non-generic name of the type.
		/// </summary>
		public override string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// Gets the namespace of the type.
		/// </summary>
		public string Namespace
		{
			get { return this.@namespace; }
		}

		/// <summary>
		/// Gets the <see cref="INamespaceDeclaration" /> the type is declared in, or <c>null</c> if the type is nested within another type.
		/// </summary>
		public INamespaceDeclaration NamespaceDeclaration
		{
			get { return this.namespaceDeclaration; }
		}

		/// <summary>
		/// Gets an <see cref="ITypeDefinitionCollection" /> containing the <see cref="ITypeDefinition" />s that are nested within the type.
		/// </summary>
		public ITypeDefinitionCollection NestedTypes
		{
			get
			{
				if (this.nestedTypes == null) return TypeDefinitionCollection.Empty;
				return this.nestedTypes;
			}
		}

		/// <summary>
		/// Gets the qualified name of the type, qualified by its full declaring type or namespace declaration.
		/// </summary>
		public override IQualifiedName QualifiedName
		{
			get { return this.qualifiedName; }
		}

		/// <summary>
		/// Returns a <see cref="T:System.String" /> that represents the type.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String" /> that represents the type.
		/// </returns>
		public override string ToString()
		{
			return "TypeDefinition[FullName=" + this.FullName + "]";
		}

		/// <summary>
		/// Gets the type parameters of the generic type, or <see cref="TypeParameterCollection.Empty" /> if the type member is not a generic type.
		/// </summary>
		public virtual ITypeParameterCollection TypeParameters
		{
			get { return TypeParameterCollection.Empty; }
		}
	}
}
