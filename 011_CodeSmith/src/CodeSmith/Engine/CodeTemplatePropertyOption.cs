/*
 * Obsolete property option values; the attribute's message points to OptionalAttribute and
 * NotCheckedAttribute instead.
 */
using System;

namespace CodeSmith.Engine
{
    [Obsolete("The CodeTemplatePropertyAttribute has been deprecated, use the OptionalAttribute and the NotCheckedAttribute instead.")]
    public enum CodeTemplatePropertyOption
    {
        Required,
        Optional,
        NotChecked
    }
}
