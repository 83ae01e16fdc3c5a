/*
 * Declares marker attributes that hold no state and whose constructors do nothing, so applying one
 * only adds metadata to the target. Only a tool or code that reads the assembly's attributes can
 * act on them. Each AttributeUsage limits where its attribute may be placed, and the compiler
 * rejects any other target. AllowMultiple stays at its default of false, so each attribute can
 * appear at most once per target.
 */
using System;

namespace CodeSmith.Engine.Utility;
#pragma warning disable 1591

/// <summary>
/// Applies to classes, structs, constructors and methods.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Struct)]
public sealed class DoNotCaptureVariablesAttribute
    : Attribute
{
    public DoNotCaptureVariablesAttribute()
    {
    }
}

/// <summary>
/// Inherited = true lets reflection report the attribute on derived types when it is asked to
/// search base classes.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Struct, Inherited = true)]
public sealed class DoNotCaptureFieldsAttribute
    : Attribute
{
    public DoNotCaptureFieldsAttribute()
    {
    }
}

/// <summary>
/// Also accepts assembly and module targets, so it can be written as [assembly: ...] or [module:
/// ...].
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Module)]
public sealed class DoNotObfuscateAttribute
    : Attribute
{
    public DoNotObfuscateAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Struct)]
public sealed class DoNotObfuscateTypeAttribute
    : Attribute
{
    public DoNotObfuscateTypeAttribute()
    {
    }
}

/// <summary>
/// Has the widest target list in this group, covering events, properties and parameters as well.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Delegate | AttributeTargets.Enum | AttributeTargets.Event | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Struct)]
public sealed class DoNotPruneAttribute
    : Attribute
{
    public DoNotPruneAttribute()
    {
    }
}

/// <summary>
/// Limited to type declarations, unlike the member-level attribute above.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Struct)]
public sealed class DoNotPruneTypeAttribute
    : Attribute
{
    public DoNotPruneTypeAttribute()
    {
    }
}

/// <summary>
/// Applies to classes only, since structs are always sealed.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public sealed class DoNotSealTypeAttribute
    : Attribute
{
    public DoNotSealTypeAttribute()
    {
    }
}

/// <summary>
/// Limited to methods.
/// </summary>
[AttributeUsage(AttributeTargets.Method)]
public sealed class ReportExceptionAttribute
    : Attribute
{
    public ReportExceptionAttribute()
    {
    }
}

/// <summary>
/// This is the only attribute here that is not sealed, so it can be subclassed.
/// </summary>
[AttributeUsage(AttributeTargets.Constructor | AttributeTargets.Method)]
public class ReportUsageAttribute
    : Attribute
{
    public ReportUsageAttribute()
    {
    }

    /// <summary>
    /// featureName is accepted but not stored; the value survives only as the constructor argument
    /// in metadata.
    /// </summary>
    public ReportUsageAttribute(string featureName)
    {
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Struct)]
public sealed class ObfuscateControlFlowAttribute
    : Attribute
{
    public ObfuscateControlFlowAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Struct)]
public sealed class DoNotObfuscateControlFlowAttribute
    : Attribute
{
    public DoNotObfuscateControlFlowAttribute()
    {
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Field | AttributeTargets.Interface | AttributeTargets.Method | AttributeTargets.Struct)]
public sealed class ObfuscateToAttribute
    : Attribute
{
    /// <summary>
    /// newName is discarded by the constructor and is kept only in the attribute's metadata.
    /// </summary>
    public ObfuscateToAttribute(string newName)
    {
    }
}

[AttributeUsage(AttributeTargets.Class | AttributeTargets.Enum | AttributeTargets.Interface | AttributeTargets.Struct)]
public sealed class ObfuscateNamespaceToAttribute
    : Attribute
{
    /// <summary>
    /// Like the attribute above, the string argument is not stored.
    /// </summary>
    public ObfuscateNamespaceToAttribute(string newName)
    {
    }
}

/// <summary>
/// Assembly and module targets let one use cover a whole assembly or module.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Struct)]
public sealed class DoNotEncodeStringsAttribute
    : Attribute
{
    public DoNotEncodeStringsAttribute()
    {
    }
}

/// <summary>
/// Has the same targets as the attribute above, minus assembly and module.
/// </summary>
[AttributeUsage(AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Struct)]
public sealed class EncodeStringsAttribute
    : Attribute
{
    public EncodeStringsAttribute()
    {
    }
}

/// <summary>
/// Accepts the same target set as the attribute at 717.
/// </summary>
[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Constructor | AttributeTargets.Method | AttributeTargets.Module | AttributeTargets.Struct)]
public sealed class ExcludeFromMemberRefsProxyAttribute
    : Attribute
{
    public ExcludeFromMemberRefsProxyAttribute()
    {
    }
}
