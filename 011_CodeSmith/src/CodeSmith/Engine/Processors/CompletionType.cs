/*
 * Names the kinds of completion list, such as assemblies, types, namespaces, file paths or static
 * items.
 */
using System;

namespace CodeSmith.Engine.Processors
{
    public enum CompletionType
    {
        None,
        Assembly,
        Type,
        Namespace,
        Enum,
        FilePath,
        Method,
        InitializerExpression,
        Boolean,
        Category,
        XmlElement,
        StaticItems
    }
}
