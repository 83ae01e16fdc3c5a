namespace SmartAssembly.Attributes
{
	using System;

	/// <summary>
	/// The elements tagged with this attribute using the command line feature DoNotCaptureVariables won't throw
	/// compiler warnings when a clash with a compiler generated variable name is detected.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
	sealed public class DoNotCaptureVariablesAttribute : Attribute
	{
		/// <summary>
		/// The attribute body is empty; the target kinds in AttributeUsage are the only rule it
		/// carries.
		/// </summary>
		public DoNotCaptureVariablesAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// Applies to classes and structs and is inherited by derived types. It is itself tagged so
	/// that this attribute type is neither pruned nor renamed.
	/// </summary>
	[DoNotPrune(), DoNotObfuscate(), AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
	sealed public class DoNotCaptureFieldsAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments and stores no state; only its presence on a type matters.
		/// </summary>
		public DoNotCaptureFieldsAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// This attribute protects the item on which it is placed from being obfuscated by SmartAssembly. The elements
	/// tagged with that attribute, and their content, won't be changed. However, option like "Prunning aggressively"
	/// are currently not compatible with this attribute, and could cause the protected elements to be removed, if
	/// they are unused. If a dependency was active before obfuscation and disappears with prunning, the attribute
	/// DoNotPruneAttribute can be used to solve this problem too.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Delegate)]
	sealed public class DoNotObfuscateAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; the attribute works through its presence on the element alone.
		/// </summary>
		public DoNotObfuscateAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// This attribute protects the type (Class, Struct, Enum or Interface) on which it is placed from being obfuscated by SmartAssembly.
	/// Only the type itself is protected ; its members or methods arguments will still be obfuscated.
	/// This is similar to marking the type with a <see cref="DoNotObfuscateAttribute"/> so we recommend using this attribute for better readibility. 
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
	sealed public class DoNotObfuscateTypeAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; only types can carry this attribute, never members.
		/// </summary>
		public DoNotObfuscateTypeAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// This attribute protects the explicitly tagged element, but doesn't apply to their nested elements.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Event | AttributeTargets.Interface | AttributeTargets.Parameter | AttributeTargets.Delegate)]
	sealed public class DoNotPruneAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; this is the widest target list in the file, including parameters and
		/// events.
		/// </summary>
		public DoNotPruneAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// This attribute protects the type (Class, Struct, Enum or Interface), on which it is placed, and its members from being pruned by SmartAssembly.
	/// This is similar to tagging the type and all its members with a <see cref="DoNotPruneAttribute"/>. We recommend using this attribute for better readibility
	/// and to avoid forgetting tagging some members.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
	sealed public class DoNotPruneTypeAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; this is the type-level counterpart of DoNotPruneAttribute.
		/// </summary>
		public DoNotPruneTypeAttribute()
			: base()
		{

		}
	}
}

namespace SmartAssembly.Attributes
{
	using System;

	/// <summary>
	/// The type tagged with this attribute won't be sealed during protection no matter the project option settings.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class)]
	sealed public class DoNotSealTypeAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; only classes can carry it.
		/// </summary>
		public DoNotSealTypeAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// Tagging a method with this attribute makes SmartAssembly display a special help link whenever an exception is thrown
	/// inside the method. Details about the exception and related methods on the stack will also be reported if you set up
	/// exception reporting.
	/// The default text shown in the Help link is "More info online": you can override this default text in the Exception Reporting
	/// section of the project settings before protecting your assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Method)]
	sealed public class ReportExceptionAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; only methods can carry it.
		/// </summary>
		public ReportExceptionAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// This attribute adds a Usage reporting instruction before the method execution in the assembly.
	/// If the method has an argument of type string, and collection of SmartAssemblyUsageKind,
	/// they are used to respectively fill the feature name and the usage kind of the report.
	/// Otherwise the method name is used as the feature name, and the default constructor is used as the usage kind of the
	/// report.
	/// This is possible to overload the reporting method using the custom attribute features.
	/// </summary>
	[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
	public class ReportUsageAttribute : Attribute
	{
		/// <summary>
		/// Without a name, the method name serves as the feature name, per the summary above.
		/// </summary>
		public ReportUsageAttribute()
			: base()
		{

		}

		/// <summary>
		/// The constructor body does nothing with featureName; it only allows the name to be
		/// written in the attribute usage.
		/// </summary>
		public ReportUsageAttribute(string featureName)
			: base()
		{

		}
	}

	/// <summary>
	/// Most options in based on a "per assembly" design, and all the options of a project are applied to the whole
	/// assembly. This option gives the possibility to obfuscate the control flow "per class" or even a per method" basis.
	/// The option will be applied to the decorated item, as well as all its contained items if any, unless the child
	/// item has a <see cref="SmartAssembly.Attributes.DoNotObfuscateControlFlowAttribute"/> attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
	sealed public class ObfuscateControlFlowAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; it is inherited down to contained items unless a child opts out.
		/// </summary>
		public ObfuscateControlFlowAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// Most options in based on a "per assembly" design, and all the options of a project are applied to the whole
	/// assembly. This option gives the possibility to obfuscate the control flow "per class" or even a per method" basis.
	/// The option will be applied to the decorated item, as well as all its contained items if any, unless the child
	/// item has a <see cref="SmartAssembly.Attributes.ObfuscateControlFlowAttribute"/> attribute.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
	sealed public class DoNotObfuscateControlFlowAttribute : Attribute
	{
		public DoNotObfuscateControlFlowAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// Allowed on types, methods and fields, but not on properties, events or constructors.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Method | AttributeTargets.Field | AttributeTargets.Interface)]
	sealed public class ObfuscateToAttribute : Attribute
	{
		/// <summary>
		/// newName is accepted only as an attribute argument; this constructor keeps no state.
		/// </summary>
		public ObfuscateToAttribute(string newName)
			: base()
		{

		}
	}

	/// <summary>
	/// Change the namespace of this type and all nested types to the specified namespace.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum | AttributeTargets.Interface)]
	sealed public class ObfuscateNamespaceToAttribute : Attribute
	{
		/// <summary>
		/// newName applies to the tagged type and every type nested in it.
		/// </summary>
		public ObfuscateNamespaceToAttribute(string newName)
			: base()
		{

		}
	}

	/// <summary>
	/// Adding a DoNotEncodeStrings attribute to the assembly will prevent all Strings included in it from being encoded. For power users: this attribute can also be added individually to methods and classes. This attribute takes only priority over strings encoding option of assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
	sealed public class DoNotEncodeStringsAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; it can be placed at assembly level as well as on classes and methods.
		/// </summary>
		public DoNotEncodeStringsAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// This attribute takes only priority over <see cref="SmartAssembly.Attributes.DoNotEncodeStringsAttribute"/> attribute of assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
	sealed public class EncodeStringsAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; unlike DoNotEncodeStrings, it cannot be placed on an assembly or
		/// module.
		/// </summary>
		public EncodeStringsAttribute()
			: base()
		{

		}
	}

	/// <summary>
	/// Elements decorated with this attribute won't be protected by member refs proxies, even if MemberRefsProxyMode is set to IncludeAll.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Module | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Constructor | AttributeTargets.Method)]
	sealed public class ExcludeFromMemberRefsProxyAttribute : Attribute
	{
		/// <summary>
		/// Has no arguments; it can be placed from assembly level down to single methods.
		/// </summary>
		public ExcludeFromMemberRefsProxyAttribute()
			: base()
		{

		}
	}
}
