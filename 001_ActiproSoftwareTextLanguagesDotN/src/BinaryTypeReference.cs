namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	using ActiproSoftware.Text.Languages.DotNet.Reflection;
	using ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation;
	using System;
	using System.Diagnostics;
	using System.Diagnostics.CodeAnalysis;
	using System.Linq;

	internal abstract class TypeBase : ITypeReference
	{
		[System.Flags]
		internal enum Flags
		{
			None = 0,

			// TypeDefinitionKind
			IsClass = 1,
			IsDelegate = 2,
			IsEnumeration = 4,
			IsInterface = 8,
			IsStructure = 16,
			/// <summary>
			/// The masks let the Kind and Access getters switch on a single masked value. Setting
			/// two kind bits gives Unknown, not the first kind set.
			/// </summary>
			TypeDefinitionKindMask = IsClass | IsDelegate | IsEnumeration | IsInterface | IsStructure,

			// Access
			IsPrivate = 32,
			IsAssembly = 64,
			IsFamily = 128,
			/// <summary>
			/// This is a combination of the two bits, not a separate bit, so both set means
			/// ProtectedOrFriend.
			/// </summary>
			IsFamilyOrAssembly = IsAssembly | IsFamily,
			IsPublic = 1024,
			AccessMask = IsPrivate | IsAssembly | IsFamily | IsPublic,

			IsAbstract = 4096,
			IsAdvanced = 8192,
			IsExtension = 16384,
			IsGenericType = 32768,
			IsGenericTypeDefinition = 65536,
			IsHidden = 131072,
			IsObsolete = 262144,
			IsSealed = 524288,
			IsStandardModule = 1048576,
		}

		internal Flags flags = Flags.None;

		/// <summary>
		/// Gets the name of the type.
		/// </summary>
		public abstract string Name { get; }

		/// <summary>
		/// Gets the qualified name of the type.
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1721:PropertyNamesShouldNotMatchGetMethods")]
		public abstract IQualifiedName QualifiedName { get; }

		/// <summary>
		/// Gets the visibility of the type.
		/// </summary>
		public TypeAccess Access
		{
			[DebuggerStepThrough]
			get
			{
				switch (this.flags & Flags.AccessMask)
				{
					case Flags.IsAssembly: return TypeAccess.Friend;
					case Flags.IsFamily: return TypeAccess.Protected;
					case Flags.IsFamilyOrAssembly: return TypeAccess.ProtectedOrFriend;
					case Flags.IsPrivate: return TypeAccess.Private;
					case Flags.IsPublic: return TypeAccess.Public;
					// When no access bit is set, or the set bits form an unlisted combination, the
					// type is reported as Friend.
					default: return TypeAccess.Friend;
				}
			}
		}

		/// <summary>
		/// Gets the array rank.
		/// </summary>
		/// <value>
		/// The array rank.
		/// </value>
		public virtual int ArrayRank
		{
			[DebuggerStepThrough]
			get { return 0; }
		}

		/// <summary>
		/// Gets the name of the assembly in which the type is located.
		/// </summary>
		public virtual IAssemblyName AssemblyName
		{
			[DebuggerStepThrough]
			get { return null; }
		}

		/// <summary>
		/// Gets the element type.
		/// </summary>
		public virtual ITypeDefinition ElementType
		{
			[DebuggerStepThrough]
			get { return null; }
		}

		/// <summary>
		/// Gets whether the type can only be used as a base class for other classes.
		/// </summary>
		public bool IsAbstract
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsAbstract) == Flags.IsAbstract); }
		}

		/// <summary>
		/// Gets whether this object represents an advanced operator.
		/// </summary>
		public bool IsAdvanced
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsAdvanced) == Flags.IsAdvanced); }
		}

		/// <summary>
		/// Gets whether the type is an array.
		/// </summary>
		/// <value>
		/// <c>True</c> if the type is is an array; otherwise, <c>False</c>.
		/// </value>
		public virtual bool IsArray
		{
			[DebuggerStepThrough]
			get { return false; }
		}

		/// <summary>
		/// Gets whether the current type is a by-reference type.
		/// </summary>
		public virtual bool IsByReference
		{
			[DebuggerStepThrough]
			get { return false; }
		}

		/// <summary>
		/// Gets whether this this object represents an extension operator.
		/// </summary>
		public bool IsExtension
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsExtension) == Flags.IsExtension); }
		}

		/// <summary>
		/// Gets whether this object represents a constructed generic type.
		/// </summary>
		public bool IsGenericType
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsGenericType) == Flags.IsGenericType); }
		}

		/// <summary>
		/// Gets whether the object represents a generic type definition.
		/// </summary>
		public bool IsGenericTypeDefinition
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsGenericTypeDefinition) == Flags.IsGenericTypeDefinition); }
		}

		/// <summary>
		/// Gets whether the type is hidden from normal browsing.
		/// </summary>
		public bool IsHidden
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsHidden) == Flags.IsHidden); }
		}

		/// <summary>
		/// Gets whether the type is obsolete.
		/// </summary>
		public bool IsObsolete
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsObsolete) == Flags.IsObsolete); }
		}

		/// <summary>
		/// Gets whether the current type is a pointer.
		/// </summary>
		public virtual bool IsPointer
		{
			[DebuggerStepThrough]
			get { return false; }
		}

		/// <summary>
		/// Gets whether the type cannot be used as a base class.
		/// </summary>
		public bool IsSealed
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsSealed) == Flags.IsSealed); }
		}

		/// <summary>
		/// Gets whether the type is a standard (global) module.
		/// </summary>
		public bool IsStandardModule
		{
			[DebuggerStepThrough]
			get { return ((this.flags & Flags.IsStandardModule) == Flags.IsStandardModule); }
		}

		/// <summary>
		/// Indicates whether this instance represents the definition of a type.
		/// </summary>
		/// <value>Boolean. <c>true</c> if this instance represents the definition of a type; <c>false</c> if this instance represents a usage of a type.</value>
		public virtual bool IsTypeDefinition
		{
			[DebuggerStepThrough]
			get { return false; }
		}

		/// <summary>
		/// Gets whether the type is a type parameter.
		/// </summary>
		public virtual bool IsTypeParameter
		{
			[DebuggerStepThrough]
			get { return false; }
		}

		/// <summary>
		/// Gets the kind of type definition.
		/// </summary>
		public TypeDefinitionKind Kind
		{
			[DebuggerStepThrough]
			get
			{
				switch (this.flags & Flags.TypeDefinitionKindMask)
				{
					case Flags.IsClass: return TypeDefinitionKind.Class;
					case Flags.IsDelegate: return TypeDefinitionKind.Delegate;
					case Flags.IsEnumeration: return TypeDefinitionKind.Enum;
					case Flags.IsInterface: return TypeDefinitionKind.Interface;
					case Flags.IsStructure: return TypeDefinitionKind.Structure;
					default: return TypeDefinitionKind.Unknown;
				}
			}
		}

		/// <summary>
		/// Gets a collection of type arguments.
		/// </summary>
		/// <value>
		/// A read-only <see cref="ITypeReferenceCollection"/> of type arguments.
		/// </value>
		public virtual ITypeReferenceCollection TypeArguments
		{
			[DebuggerStepThrough]
			get { return TypeReferenceCollection.Empty; }
		}
	}

	[DebuggerDisplay("TypeReference[QualifiedName={base.QualifiedName}]")]
	internal class TypeReference : TypeBase
	{
		internal IAssemblyName assemblyName = null;
		internal IQualifiedName qualifiedName = null;
		private static ITypeReference systemObject = null;

		internal static ITypeReference Create(IQualifiedName newQualifiedName)
		{
			if (newQualifiedName == null)
				throw new ArgumentNullException("newQualifiedName");

			TypeBase typeReference = null;

			// Only the last identifier's type arguments count, since a generic type is named by
			// its final segment. For example, "List<int>" yields a constructed reference with one
			// argument.
			if ((newQualifiedName.Identifiers != null) && (newQualifiedName.Identifiers.Count > 0))
			{
				ISimpleName lastSimpleName = newQualifiedName.Identifiers.Last();
				if (lastSimpleName != null)
				{
					var typeArgumentArray = lastSimpleName.TypeArguments;
					if ((typeArgumentArray != null) && (typeArgumentArray.Count > 0))
					{
						var typeArguments = new TypeReferenceCollection();
						foreach (var typeArgumentQualifiedName in typeArgumentArray)
						{
							if (typeArgumentQualifiedName != null)
							{
								// The recursion builds nested arguments in full, so
								// "Dictionary<string, List<int>>" yields a tree of references.
								typeArguments.Add(Create(typeArgumentQualifiedName));
							}
						}
						// Arguments are locked before being handed out, so callers cannot change
						// the type's identity.
						typeArguments.IsReadOnlyCore = true;

						typeReference = new ConstructedTypeReference()
						{
							flags = Flags.IsGenericType,
							qualifiedName = newQualifiedName,
							typeArguments = typeArguments,
						};
					}
				}
			}

			if (typeReference == null)
			{
				typeReference = new TypeReference()
				{
					qualifiedName = newQualifiedName
				};
			}

			return typeReference;
		}

		public override IAssemblyName AssemblyName
		{
			[DebuggerStepThrough]
			get { return this.assemblyName; }
		}

		public override bool Equals(object obj)
		{
			if (obj == this)
				return true;
			else
			{
				TypeReference reference = obj as TypeReference;
				if (reference == null)
					return false;

				// Compare QualifiedName
				if (this.qualifiedName != null)
				{
					if ((reference.qualifiedName == null) || (!this.qualifiedName.Equals(reference.qualifiedName)))
						return false;
				}
				else if (reference.qualifiedName != null)
					return false;

				// Compare AssemblyName
				if (this.assemblyName != null)
				{
					if ((reference.assemblyName == null) || (!this.assemblyName.Equals(reference.assemblyName)))
						return false;
				}
				else if (reference.assemblyName != null)
					return false;

				return true;
			}
		}

		public override int GetHashCode()
		{
			// With no qualified name, the object's identity hash is used, yet Equals can still
			// call two such instances equal. Hash-based lookups may therefore miss them.
			return ((this.qualifiedName != null) ? this.qualifiedName.GetHashCode() : base.GetHashCode()) ^
				((this.assemblyName != null) ? this.assemblyName.GetHashCode() : 0);
		}

		public static string GetName(ITypeReference typeRef)
		{
			if (typeRef != null)
			{
				var qualifiedName = typeRef.QualifiedName;
				// The name is the last identifier's text with no arity suffix; a null or empty
				// qualified name yields null.
				if ((qualifiedName != null) && (qualifiedName.Identifiers.Count > 0))
					return qualifiedName.Identifiers[qualifiedName.Identifiers.Count - 1].Text;
			}

			return null;
		}

		public override string Name
		{
			[DebuggerStepThrough]
			get { return TypeReference.GetName(this); }
		}

		public override IQualifiedName QualifiedName
		{
			[DebuggerStepThrough]
			get { return this.qualifiedName; }
		}

		public static ITypeReference SystemObject
		{
			get
			{
				// The instance is built lazily without locking, so two threads may each create
				// one; the results are equal by Equals.
				if (systemObject == null)
				{
					systemObject = TypeReference.Create(new QualifiedName(null, true, new ISimpleName[]
					{
						new SimpleName("System"),
						new SimpleName("Object"),
					}));
				}

				return systemObject;
			}
		}

		[DebuggerStepThrough]
		public override string ToString()
		{
			return "TypeReference[QualifiedName=" + this.QualifiedName + "]";
		}

		internal ITypeReferenceCollection typeArguments = null;

		public override ITypeReferenceCollection TypeArguments
		{
			[DebuggerStepThrough]
			get
			{
				// Computed once and cached. The empty collection is assigned first, so a name with
				// no type arguments does not recompute on later calls.
				if (this.typeArguments == null)
				{
					this.typeArguments = TypeReferenceCollection.Empty;

					if ((this.qualifiedName != null) && (this.qualifiedName.Identifiers.Count > 0))
					{
						ISimpleName lastSimpleName = this.qualifiedName.Identifiers[this.qualifiedName.Identifiers.Count - 1];
						if ((lastSimpleName != null) && (lastSimpleName.HasTypeArguments))
						{
							var typeArguments = new TypeReferenceCollection();
							foreach (var typeArgumentQualifiedName in lastSimpleName.TypeArguments)
							{
								if (typeArgumentQualifiedName != null)
								{
									typeArguments.Add(TypeReference.Create(typeArgumentQualifiedName));
								}
							}
							typeArguments.IsReadOnlyCore = true;
							this.typeArguments = typeArguments;
						}
					}
				}

				return this.typeArguments;
			}
		}
	}

	internal class ConstructedTypeReference : TypeReference
	{
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public override string Name
		{
			// Adds the CLR arity suffix. For example, List with one argument becomes "List`1".
			[DebuggerStepThrough]
			get { return (base.Name + '`' + this.TypeArguments.Count); }
		}

		public override ITypeReferenceCollection TypeArguments
		{
			[DebuggerStepThrough]
			get
			{
				// Create always sets the arguments, but instances built in other ways may leave
				// them null, so this fallback returns an empty collection.
				return ((this.typeArguments != null) ? this.typeArguments : TypeReferenceCollection.Empty);
			}
		}
	}
}
