namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using ActiproSoftware.Text.Languages.DotNet.Reflection;
	using ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation;
	using Cil = Mono.Cecil;
	using MemberFlags = TypeMemberDefinitionBase.Flags;
	using ParameterFlags = ParameterDefinition.Flags;
	using TypeFlags = TypeBase.Flags;

	/// <summary>
	/// Reads the types of a Cecil module into the namespace tree, types, members, parameters and
	/// type parameters of this assembly, and reads the module's assembly references.
	/// </summary>
	internal class BinaryAssemblyLoader {

		private static readonly TypeParameter[] NoTypeParameters = new TypeParameter[0];

		private IAssemblyName assemblyName;
		private TypeParameter[] methodTypeParameters = NoTypeParameters;
		private NamespaceDefinitionCollection namespaces;
		private readonly Dictionary<string, NamespaceDefinition> namespacesByFullName = new Dictionary<string, NamespaceDefinition>();
		/// <summary>
		/// The assembly named by each metadata scope, so type references share one name object.
		/// </summary>
		private readonly Dictionary<Cil.IMetadataScope, IAssemblyName> scopeAssemblyNames = new Dictionary<Cil.IMetadataScope, IAssemblyName>();
		/// <summary>
		/// The type parameters of the type being read, by metadata position (a nested type's
		/// positions start with those of the types around it).
		/// </summary>
		private TypeParameter[] typeTypeParameters = NoTypeParameters;

		/// <summary>
		/// Gets the assemblies that the module references.
		/// </summary>
		public IBinaryAssemblyReferenceCollection AssemblyReferences { get; private set; }

		/// <summary>
		/// Gets the global namespace, the root of the namespace tree.
		/// </summary>
		public INamespaceDefinition GlobalNamespace { get; private set; }

		/// <summary>
		/// Gets every namespace of the tree, indexed by full name.
		/// </summary>
		public INamespaceDefinitionCollection Namespaces {
			get { return this.namespaces; }
		}

		/// <summary>
		/// Reads the assembly references and all types of the module. A type that can't be read is
		/// left out, and the result tells of it.
		/// </summary>
		/// <param name="module">The module to read.</param>
		/// <returns><c>true</c> if every type was read; otherwise, <c>false</c>.</returns>
		public bool LoadAllTypes(Cil.ModuleDefinition module) {
			if (module == null)
				throw new ArgumentNullException("module");

			this.assemblyName = module.GetAssemblyName();
			this.scopeAssemblyNames[module] = this.assemblyName;

			var references = new BinaryAssemblyReferenceCollection();
			foreach (var cilReference in module.AssemblyReferences) {
				var referenceName = new AssemblyName(cilReference.Name, cilReference.Version);
				this.scopeAssemblyNames[cilReference] = referenceName;
				references.Add(new BinaryAssemblyReference(referenceName));
			}
			references.IsReadOnlyCore = true;
			this.AssemblyReferences = references;

			this.namespaces = new NamespaceDefinitionCollection(true) { IsReadOnlyCore = true };
			this.GlobalNamespace = this.GetNamespace(String.Empty);

			bool isLoaded = true;
			foreach (var cilType in module.Types) {
				if (IsCompilerGenerated(cilType))
					continue;
				try {
					var type = this.LoadType(cilType, null, NoTypeParameters);
					((TypeDefinitionCollection)this.GetNamespace(cilType.Namespace).Types).AddInternal(type);
				}
				catch (Exception) {
					isLoaded = false;
				}
			}
			return isLoaded;
		}

		/// <summary>
		/// Returns the namespace with the full name given, adding it and the namespaces above it
		/// to the tree when they are new.
		/// </summary>
		private NamespaceDefinition GetNamespace(string fullName) {
			NamespaceDefinition result;
			if (!this.namespacesByFullName.TryGetValue(fullName, out result)) {
				int dot = fullName.LastIndexOf('.');
				result = new NamespaceDefinition(fullName, fullName.Substring(dot + 1),
					new NamespaceDefinitionCollection(false) { IsReadOnlyCore = true }, new TypeDefinitionCollection() { IsReadOnlyCore = true });
				this.namespacesByFullName.Add(fullName, result);
				if (fullName.Length > 0)
					((NamespaceDefinitionCollection)this.GetNamespace((dot < 0) ? String.Empty : fullName.Substring(0, dot)).Children).AddInternal(result);
				this.namespaces.AddInternal(result);
			}
			return result;
		}

		/// <summary>
		/// Reads a type with its type parameters, base types, members and nested types.
		/// </summary>
		private TypeDefinition LoadType(Cil.TypeDefinition cilType, TypeDefinition declaringType, TypeParameter[] outerTypeParameters) {
			// A nested type repeats the type parameters of the types around it; only the rest are its own
			bool isGeneric = (cilType.GenericParameters.Count > outerTypeParameters.Length);
			var type = isGeneric ? new GenericTypeDefinition() : new TypeDefinition();
			type.assemblyName = this.assemblyName;
			type.declaringType = declaringType;
			type.name = StripArity(cilType.Name);
			type.@namespace = (declaringType != null) ? declaringType.Namespace : cilType.Namespace;
			type.qualifiedName = CreateQualifiedName(cilType);
			type.flags = GetKind(cilType) | GetAccess(cilType) | (isGeneric ? TypeFlags.IsGenericTypeDefinition : TypeFlags.None)
				| (HasAttribute(cilType, "Microsoft.VisualBasic.CompilerServices.StandardModuleAttribute") ? TypeFlags.IsStandardModule : TypeFlags.None);

			var typeParameters = this.LoadTypeParameters(cilType.GenericParameters, outerTypeParameters, type, null);
			if (isGeneric)
				((GenericTypeDefinition)type).typeParameters = typeParameters;
			var innerTypeParameters = this.typeTypeParameters;

			var baseTypes = cilType.Interfaces.Select(i => i.InterfaceType);
			type.baseTypes = this.CreateTypeReferences((cilType.BaseType != null) ? new[] { cilType.BaseType }.Concat(baseTypes) : baseTypes);

			type.members = this.LoadMembers(cilType, type);
			if (type.Members.Any(m => m.IsExtension))
				type.flags |= TypeFlags.IsExtension;

			foreach (var cilNestedType in cilType.NestedTypes) {
				if (!IsCompilerGenerated(cilNestedType))
					type.AddNestedType(this.LoadType(cilNestedType, type, innerTypeParameters));
			}
			return type;
		}

		/// <summary>
		/// Reads the fields, properties, events, constructors, operators and methods of a type.
		/// Accessor methods are read as part of their property or event.
		/// </summary>
		private TypeMemberDefinitionCollection LoadMembers(Cil.TypeDefinition cilType, TypeDefinition type) {
			var members = new TypeMemberDefinitionCollection();

			foreach (var cilField in cilType.Fields) {
				if (cilField.IsRuntimeSpecialName || IsCompilerGenerated(cilField))
					continue;
				var field = new FieldDefinition() { returnType = this.CreateTypeReference(cilField.FieldType) };
				members.Add(Fill(field, cilField.Name, type, MemberFlags.IsField | GetAccess((Cil.MethodAttributes)(ushort)(cilField.Attributes & Cil.FieldAttributes.FieldAccessMask))
					| (cilField.IsStatic ? MemberFlags.IsStatic : MemberFlags.None)));
			}

			foreach (var cilProperty in cilType.Properties) {
				var accessor = MoreAccessible(cilProperty.GetMethod, cilProperty.SetMethod);
				if ((accessor == null) || IsCompilerGenerated(cilProperty.Name))
					continue;
				var property = new PropertyDefinition() { returnType = this.CreateTypeReference(cilProperty.PropertyType) };
				property.parameters = this.CreateParameters(cilProperty.Parameters, property, false);
				members.Add(Fill(property, cilProperty.Name, type, MemberFlags.IsProperty | GetMethodFlags(accessor)));
			}

			foreach (var cilEvent in cilType.Events) {
				var accessor = cilEvent.AddMethod ?? cilEvent.RemoveMethod;
				if ((accessor == null) || IsCompilerGenerated(cilEvent.Name))
					continue;
				var @event = new EventDefinition() { returnType = this.CreateTypeReference(cilEvent.EventType) };
				members.Add(Fill(@event, cilEvent.Name, type, MemberFlags.IsEvent | GetMethodFlags(accessor)));
			}

			foreach (var cilMethod in cilType.Methods) {
				if (cilMethod.IsGetter || cilMethod.IsSetter || cilMethod.IsAddOn || cilMethod.IsRemoveOn || cilMethod.IsFire || IsCompilerGenerated(cilMethod.Name))
					continue;
				members.Add(Fill(this.LoadMethod(cilMethod, type), cilMethod.Name, type, GetMethodFlags(cilMethod)));
			}

			if (members.Count == 0)
				return null;
			members.IsReadOnlyCore = true;
			return members;
		}

		/// <summary>
		/// Reads a constructor, an operator (a special "op_" method) or a method, generic or not.
		/// </summary>
		private TypeMemberDefinitionBase LoadMethod(Cil.MethodDefinition cilMethod, TypeDefinition type) {
			this.methodTypeParameters = NoTypeParameters;
			if (cilMethod.IsConstructor) {
				var constructor = new ConstructorDefinition() { flags = MemberFlags.IsConstructor };
				constructor.parameters = this.CreateParameters(cilMethod.Parameters, constructor, false);
				return constructor;
			}

			MethodDefinition method;
			if (cilMethod.IsSpecialName && cilMethod.Name.StartsWith("op_", StringComparison.Ordinal))
				method = new OperatorDefinition() { flags = MemberFlags.IsOperator };
			else if (cilMethod.HasGenericParameters) {
				var genericMethod = new GenericMethodDefinition() { flags = MemberFlags.IsMethod | MemberFlags.IsGenericMethodDefinition };
				genericMethod.typeParameters = this.LoadTypeParameters(cilMethod.GenericParameters, NoTypeParameters, type, genericMethod);
				method = genericMethod;
			}
			else
				method = new MethodDefinition() { flags = MemberFlags.IsMethod };

			bool isExtension = HasAttribute(cilMethod, "System.Runtime.CompilerServices.ExtensionAttribute");
			if (isExtension)
				method.flags |= MemberFlags.IsExtension;
			method.parameters = this.CreateParameters(cilMethod.Parameters, method, isExtension);
			method.returnType = this.CreateTypeReference(cilMethod.ReturnType);
			return method;
		}

		/// <summary>
		/// Creates the type parameters that a type or method declares beyond the outer ones, makes
		/// them the scope that type references look in, then reads their constraints.
		/// </summary>
		/// <returns>The declared type parameters; <c>null</c> if there are none.</returns>
		private TypeParameterCollection LoadTypeParameters(IList<Cil.GenericParameter> cilParameters, TypeParameter[] outerTypeParameters, TypeDefinition type, GenericMethodDefinition method) {
			var own = cilParameters.Skip(outerTypeParameters.Length).Select((p, i) => new TypeParameter() {
				attributes = (System.Reflection.GenericParameterAttributes)(int)p.Attributes,
				declaringMember = method,
				declaringType = type,
				name = p.Name,
				typeParameterPosition = i,
			}).ToArray();
			var scope = outerTypeParameters.Concat(own).ToArray();
			if (method == null)
				this.typeTypeParameters = scope;
			else
				this.methodTypeParameters = scope;

			// Constraints are read once the scope is set, since they may name the parameters (where T : U)
			for (int i = 0; i < own.Length; i++)
				own[i].baseTypes = this.CreateTypeReferences(cilParameters[outerTypeParameters.Length + i].Constraints.Select(c => c.ConstraintType));

			if (own.Length == 0)
				return null;
			var result = new TypeParameterCollection();
			foreach (var typeParameter in own)
				result.Add(typeParameter);
			result.IsReadOnlyCore = true;
			return result;
		}

		/// <summary>
		/// Reads the parameters of a method, constructor or indexer; the first parameter of an
		/// extension method is marked as the extended one.
		/// </summary>
		/// <returns>The parameters; <c>null</c> if there are none.</returns>
		private ParameterDefinitionCollection CreateParameters(IList<Cil.ParameterDefinition> cilParameters, ITypeMemberDefinition member, bool isExtension) {
			if (cilParameters.Count == 0)
				return null;
			var result = new ParameterDefinitionCollection();
			foreach (var cilParameter in cilParameters) {
				var flags = ParameterFlags.None;
				var parameterType = Unmodified(cilParameter.ParameterType);
				if (parameterType.IsByReference) {
					flags |= ParameterFlags.IsByReference;
					parameterType = ((Cil.ByReferenceType)parameterType).ElementType;
				}
				if (cilParameter.IsOut)
					flags |= ParameterFlags.IsOutput;
				if (cilParameter.IsOptional)
					flags |= ParameterFlags.IsOptional;
				if (HasAttribute(cilParameter, "System.ParamArrayAttribute"))
					flags |= ParameterFlags.IsParameterArray;
				if (isExtension && (cilParameter.Index == 0))
					flags |= ParameterFlags.IsExtension;
				result.Add(new ParameterDefinition() { declaringMember = member, flags = flags, name = cilParameter.Name, type = this.CreateTypeReference(parameterType) });
			}
			result.IsReadOnlyCore = true;
			return result;
		}

		/// <summary>
		/// Creates a reference to a type; a type parameter in scope is referenced as itself.
		/// </summary>
		private ITypeReference CreateTypeReference(Cil.TypeReference cilType) {
			cilType = Unmodified(cilType);
			var genericParameter = cilType as Cil.GenericParameter;
			if (genericParameter != null) {
				var scope = (genericParameter.Type == Cil.GenericParameterType.Method) ? this.methodTypeParameters : this.typeTypeParameters;
				if (genericParameter.Position < scope.Length)
					return scope[genericParameter.Position];
			}

			var result = (TypeReference)TypeReference.Create(CreateQualifiedName(cilType));
			IAssemblyName scopeAssemblyName;
			result.assemblyName = ((cilType.Scope != null) && this.scopeAssemblyNames.TryGetValue(cilType.Scope, out scopeAssemblyName)) ? scopeAssemblyName : this.assemblyName;
			return result;
		}

		/// <returns>The references; <c>null</c> if there are none.</returns>
		private TypeReferenceCollection CreateTypeReferences(IEnumerable<Cil.TypeReference> cilTypes) {
			var result = new TypeReferenceCollection();
			foreach (var cilType in cilTypes)
				result.Add(this.CreateTypeReference(cilType));
			if (result.Count == 0)
				return null;
			result.IsReadOnlyCore = true;
			return result;
		}

		/// <summary>
		/// Returns the qualified name of a type, e.g. System.Collections.Generic.List&lt;System.Int32&gt;
		/// (namespace, outer types, then the name without its arity, with any type arguments).
		/// </summary>
		private static IQualifiedName CreateQualifiedName(Cil.TypeReference cilType) {
			var identifiers = new List<ISimpleName>();
			AddIdentifiers(Unmodified(cilType), identifiers);
			return new QualifiedName(null, true, identifiers.ToArray());
		}

		private static void AddIdentifiers(Cil.TypeReference cilType, List<ISimpleName> identifiers) {
			var genericInstance = cilType as Cil.GenericInstanceType;
			if (genericInstance != null) {
				AddIdentifiers(genericInstance.ElementType, identifiers);
				var last = identifiers[identifiers.Count - 1];
				identifiers[identifiers.Count - 1] = new SimpleName(last.Text, genericInstance.GenericArguments.Select(CreateQualifiedName).ToArray());
				return;
			}
			if (!(cilType is Cil.GenericParameter)) {
				if (cilType.IsNested)
					AddIdentifiers(cilType.DeclaringType, identifiers);
				else if (!String.IsNullOrEmpty(cilType.Namespace))
					identifiers.AddRange(cilType.Namespace.Split('.').Select(n => new SimpleName(n)));
			}
			identifiers.Add(new SimpleName(StripArity(cilType.Name)));
		}

		private static T Fill<T>(T member, string name, TypeDefinition type, MemberFlags flags) where T : TypeMemberDefinitionBase {
			member.name = name;
			member.declaringType = type;
			member.flags |= flags;
			return member;
		}

		private static MemberFlags GetAccess(Cil.MethodAttributes access) {
			switch (access) {
				case Cil.MethodAttributes.Public: return MemberFlags.IsPublic;
				case Cil.MethodAttributes.FamORAssem: return MemberFlags.IsFamilyOrAssembly;
				case Cil.MethodAttributes.Family: return MemberFlags.IsFamily;
				// Family-and-assembly is not visible outside the assembly, like assembly
				case Cil.MethodAttributes.Assembly:
				case Cil.MethodAttributes.FamANDAssem: return MemberFlags.IsAssembly;
				default: return MemberFlags.IsPrivate;
			}
		}

		private static TypeFlags GetAccess(Cil.TypeDefinition cilType) {
			switch (cilType.Attributes & Cil.TypeAttributes.VisibilityMask) {
				case Cil.TypeAttributes.Public:
				case Cil.TypeAttributes.NestedPublic: return TypeFlags.IsPublic;
				case Cil.TypeAttributes.NestedFamORAssem: return TypeFlags.IsFamilyOrAssembly;
				case Cil.TypeAttributes.NestedFamily: return TypeFlags.IsFamily;
				case Cil.TypeAttributes.NestedPrivate: return TypeFlags.IsPrivate;
				default: return TypeFlags.IsAssembly;
			}
		}

		private static TypeFlags GetKind(Cil.TypeDefinition cilType) {
			if (cilType.IsInterface)
				return TypeFlags.IsInterface;
			if (cilType.IsEnum)
				return TypeFlags.IsEnumeration;
			if (cilType.IsValueType)
				return TypeFlags.IsStructure;
			if ((cilType.BaseType != null) && (cilType.BaseType.FullName == "System.MulticastDelegate"))
				return TypeFlags.IsDelegate;
			return TypeFlags.IsClass;
		}

		private static MemberFlags GetMethodFlags(Cil.MethodDefinition cilMethod) {
			return GetAccess(cilMethod.Attributes & Cil.MethodAttributes.MemberAccessMask) | (cilMethod.IsStatic ? MemberFlags.IsStatic : MemberFlags.None);
		}

		private static bool HasAttribute(Cil.ICustomAttributeProvider provider, string attributeTypeFullName) {
			return provider.HasCustomAttributes && provider.CustomAttributes.Any(a => a.AttributeType.FullName == attributeTypeFullName);
		}

		/// <summary>
		/// Whether a name is one the compiler made up (e.g. "&lt;Module&gt;", "&lt;P&gt;k__BackingField"),
		/// which source code can't declare; such types and members are not read.
		/// </summary>
		private static bool IsCompilerGenerated(string name) {
			return name.StartsWith("<", StringComparison.Ordinal);
		}

		/// <summary>
		/// Whether a type or field is one the compiler made up, by its name or by its attribute
		/// (e.g. the attribute classes a compiler embeds, the field behind an event).
		/// </summary>
		private static bool IsCompilerGenerated(Cil.IMemberDefinition cilMember) {
			return IsCompilerGenerated(cilMember.Name) || HasAttribute(cilMember, "System.Runtime.CompilerServices.CompilerGeneratedAttribute");
		}

		private static Cil.MethodDefinition MoreAccessible(Cil.MethodDefinition first, Cil.MethodDefinition second) {
			if ((first == null) || (second == null))
				return first ?? second;
			return ((first.Attributes & Cil.MethodAttributes.MemberAccessMask) >= (second.Attributes & Cil.MethodAttributes.MemberAccessMask)) ? first : second;
		}

		/// <summary>
		/// Removes the arity from a generic type's name ("List`1" gives "List").
		/// </summary>
		private static string StripArity(string name) {
			int tick = name.LastIndexOf('`');
			return ((tick > 0) && (tick < name.Length - 1) && name.Substring(tick + 1).All(Char.IsDigit)) ? name.Substring(0, tick) : name;
		}

		/// <summary>
		/// Removes required and optional modifiers (e.g. the volatile of a field) from a type.
		/// </summary>
		private static Cil.TypeReference Unmodified(Cil.TypeReference cilType) {
			while (cilType is Cil.IModifierType)
				cilType = ((Cil.TypeSpecification)cilType).ElementType;
			return cilType;
		}
	}
}
