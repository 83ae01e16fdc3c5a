using System;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Names the <see cref="IPropertySerializer"/> that saves, loads and parses the default of a
    /// template property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PropertySerializerAttribute : Attribute
    {
        public PropertySerializerAttribute(Type serializerType)
        {
            SerializerType = serializerType;
        }

        public Type SerializerType { get; private set; }
    }
}
