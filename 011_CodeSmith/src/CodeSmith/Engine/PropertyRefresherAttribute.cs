using System;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Names the <see cref="IPropertyRefresher"/> that recomputes a template property when the
    /// template's properties are refreshed.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertyRefresherAttribute : Attribute
    {
        public PropertyRefresherAttribute(Type refresherType)
        {
            RefresherType = refresherType;
        }

        public Type RefresherType { get; private set; }
    }
}
