using System;
using System.Linq;
using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An base implementation of <see cref="ITypeMemberDefinition" />.
	/// </summary>
	internal abstract class TypeMemberDefinitionBase : ITypeMemberDefinition
	{
		// Flag constants
		[Flags]
		internal enum Flags
		{
			/// <summary>
			/// The low six bits hold the member kind and the next four hold the access level.
			/// Accessor access is the access bits shifted left by 6, so IsPrivate 0x40 becomes
			/// 0x1000 and IsFamily 0x100 becomes 0x4000.
			/// </summary>
			None						= 0x00000000,

			// TypeMemberDefinitionKind
			IsConstructor				= 0x00000001,
			IsEvent						= 0x00000002,
			IsField						= 0x00000004,
			IsMethod					= 0x00000008,
			IsOperator					= 0x00000010,
			IsProperty					= 0x00000020,
			TypeMemberDefinitionKindMask = 0x0000003F,

			// TypeMemberAccess
			IsPrivate					= 0x00000040,
			IsAssembly					= 0x00000080,
			IsFamily					= 0x00000100,
			/// <summary>
			/// Family and Assembly together mean FamilyOrAssembly, so the Access getter must test
			/// this combination before either single bit.
			/// </summary>
			IsFamilyOrAssembly			= IsFamily | IsAssembly,
			IsPublic					= 0x00000200,
			AccessMask					= IsPrivate | IsAssembly | IsFamily | IsPublic,

			// Property accessors
			PropertyGetAccessorAccessChange	= 0x00000400,
			PropertySetAccessorAccessChange	= 0x00000800,
			PropertyAccessorAccessChangeMask = PropertyGetAccessorAccessChange | PropertySetAccessorAccessChange,
			PropertyAccessorIsPrivate	= IsPrivate << 6,
			PropertyAccessorIsAssembly	= IsAssembly << 6,
			PropertyAccessorIsFamily	= IsFamily << 6,
			PropertyAccessorIsFamilyOrAssembly = PropertyAccessorIsFamily | PropertyAccessorIsAssembly,
			PropertyAccessorAccessMask	= PropertyAccessorIsPrivate | PropertyAccessorIsFamily | PropertyAccessorIsAssembly,
			
			// Other flags
			IsAbstract					= 0x00008000,
			IsAdvanced					= 0x00010000,
			IsDefault					= 0x00020000,
			IsExtension					= 0x00040000,
			IsFinal						= 0x00080000,
			IsGenericMethod				= 0x00100000,
			IsGenericMethodDefinition	= 0x00200000,
			IsHidden					= 0x00400000,
			IsLiteral					= 0x00800000,
			IsObsolete					= 0x02000000,
			IsReadOnly					= 0x04000000,
			IsStatic					= 0x08000000,
			IsVirtual					= 0x10000000,
			IsWriteOnly					= 0x20000000,
		}
		
		// Internal Fields
		internal ITypeDefinition declaringType;
		internal string documentationComment;
		/// <summary>
		/// Holds kind, access and modifiers together; the getters below read them by masking.
		/// </summary>
		internal TypeMemberDefinitionBase.Flags flags;
		internal string name;
#pragma warning restore 0649

		/// <summary>
		/// Gets the access level for the type member, or <see cref="F:TypeMemberAccess.None" /> if the type member does not have an access level.
		/// </summary>
		public TypeMemberAccess Access
		{
			get
			{
				// Only exact combinations under the mask are matched. No access bits, IsPrivate,
				// or any other mix such as Public with Family fall through to Private.
				switch (this.flags & Flags.AccessMask)
				{
					case Flags.IsPublic: return TypeMemberAccess.Public;
					case Flags.IsFamilyOrAssembly: return TypeMemberAccess.FamilyOrAssembly;
					case Flags.IsFamily: return TypeMemberAccess.Family;
					case Flags.IsAssembly: return TypeMemberAccess.Assembly;
				}
				return TypeMemberAccess.Private;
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
		/// Gets an <see cref="ITypeDefinition" /> representing the extension type of the type member, or <c>null</c> if the member does not have an extension type.
		/// </summary>
		public ITypeDefinition ExtensionType
		{
			get { return null; }
		}

		/// <summary>
		/// Gets a value indicating whether the type member is virtual but does not provide an implementation.
		/// </summary>
		public bool IsAbstract
		{
			get { return ((this.flags & Flags.IsAbstract) == Flags.IsAbstract); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the type member is an advanced member that may not be of interest to all users.
		/// </summary>
		public bool IsAdvanced
		{
			get { return ((this.flags & Flags.IsAdvanced) == Flags.IsAdvanced); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the type member is the default member callable from outside its containing type.
		/// </summary>
		public bool IsDefault
		{
			get { return ((this.flags & Flags.IsDefault) == Flags.IsDefault); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the type member is an extension type member of another type.
		/// </summary>
		public bool IsExtension
		{
			get { return ((this.flags & Flags.IsExtension) == Flags.IsExtension); }
		}

		/// <summary>
		/// Gets a value indicating whether the constructor is an implicit default constructor.
		/// </summary>
		/// <value><c>true</c> if this instance is an implicit default constructor; otherwise, <c>false</c>.</value>
		public virtual bool IsImplicitDefaultConstructor
		{
			get { return false; }
		}

		/// <summary>
		/// Gets a value indicating whether the type member cannot be overridden by another type.
		/// </summary>
		public bool IsFinal
		{
			get { return ((this.flags & Flags.IsFinal) == Flags.IsFinal); }
		}

		/// <summary>
		/// Gets a value indicating whether the type member is a generic method.
		/// </summary>
		public bool IsGenericMethod
		{
			get { return ((this.flags & Flags.IsGenericMethod) == Flags.IsGenericMethod); }
		}

		/// <summary>
		/// Gets a value indicating whether the type member is a generic method definition.
		/// </summary>
		public bool IsGenericMethodDefinition
		{
			get { return ((this.flags & Flags.IsGenericMethodDefinition) == Flags.IsGenericMethodDefinition); }
		}

		/// <summary>
		/// Gets a value indicating whether the type member cannot be called from outside its containing type.
		/// </summary>
		public bool IsHidden
		{
			get { return ((this.flags & Flags.IsHidden) == Flags.IsHidden); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the type member is a constant.
		/// </summary>
		public bool IsLiteral
		{
			get { return ((this.flags & Flags.IsLiteral) == Flags.IsLiteral); }
		}

		/// <summary>
		/// Gets a value indicating whether the type member has been marked as obsolete.
		/// </summary>
		public bool IsObsolete
		{
			get { return ((this.flags & Flags.IsObsolete) == Flags.IsObsolete); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the type member cannot be modified.
		/// </summary>
		public bool IsReadOnly
		{
			get { return ((this.flags & Flags.IsReadOnly) == Flags.IsReadOnly); }
		}
		
		/// <summary>
		/// Gets a value indicating whether the type member is a static member of its containing type.
		/// </summary>
		public bool IsStatic
		{
			get { return ((this.flags & Flags.IsStatic) == Flags.IsStatic); }
		}

		/// <summary>
		/// Gets a value indicating whether the type member is virtual and provides an implementation.
		/// </summary>
		public bool IsVirtual
		{
			get { return ((this.flags & Flags.IsVirtual) == Flags.IsVirtual); }
		}

		/// <summary>
		/// Gets a value indicating whether the property member is write-only and cannot be read.
		/// </summary>
		public bool IsWriteOnly
		{
			get { return ((this.flags & Flags.IsWriteOnly) == Flags.IsWriteOnly); }
		}

		/// <summary>
		/// Gets the general kind of the type member.
		/// </summary>
		public TypeMemberDefinitionKind Kind
		{
			get
			{
				// Exactly one kind bit is expected; none or several set bits give None.
				switch (this.flags & Flags.TypeMemberDefinitionKindMask)
				{
					case Flags.IsConstructor: return TypeMemberDefinitionKind.Constructor;
					case Flags.IsEvent: return TypeMemberDefinitionKind.Event;
					case Flags.IsField: return TypeMemberDefinitionKind.Field;
					case Flags.IsMethod: return TypeMemberDefinitionKind.Method;
					case Flags.IsOperator: return TypeMemberDefinitionKind.Operator;
					case Flags.IsProperty: return TypeMemberDefinitionKind.Property;
				}
				return TypeMemberDefinitionKind.None;
			}
		}

		/// <summary>
		/// Gets the name of the member.
		/// </summary>
		public string Name
		{
			get { return this.name; }
		}

		/// <summary>
		/// Gets the parameters of the type member, or <see cref="ParameterDefinitionCollection.Empty" /> if the type member does not have a parameters.
		/// </summary>
		public virtual IParameterDefinitionCollection Parameters
		{
			get { return ParameterDefinitionCollection.Empty; }
		}

		/// <summary>
		/// Gets the return type of the member, or <c>null</c> if the member doesn't have a return type.
		/// </summary>
		public virtual ITypeReference ReturnType
		{
			get { return null; }
		}

		/// <summary>
		/// Returns a <see cref="T:System.String"/> that represents the type.
		/// </summary>
		/// <returns>
		/// A <see cref="T:System.String"/> that represents the type.
		/// </returns>
		public override string ToString()
		{
			return "TypeMemberDefinition[Name=" + this.name + "]";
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
