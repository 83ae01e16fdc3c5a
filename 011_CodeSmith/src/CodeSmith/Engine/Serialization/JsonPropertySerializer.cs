/*
 * Stores template property values that are not primitives as JSON text and turns such text back
 * into the property's declared type. Saving falls back to the raw value when conversion fails.
 * Loading, reading XML and parsing defaults yield null on failure, because each swallows
 * exceptions.
 */
using System;
using System.Reflection;
using System.Xml;

using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Serialization
{
    public class JsonPropertySerializer : IPropertySerializer
    {
        public object SaveProperty(PropertySerializerContext context, object propertyValue)
        {
            if (propertyValue == null)
                return null;

            object result = null;
            try
            {
                var propertyType = propertyValue.GetType();
                // Primitive values such as int or bool are kept as they are. Strings are not
                // primitive, so they go through ToJson too.
                if (!propertyType.IsPrimitive)
                {
                    result = JsonSerializer.ToJson(propertyValue);
                }
            }
            catch { }

            // A failed or null conversion returns the original value instead.
            return result ?? propertyValue;
        }

        public object LoadProperty(PropertySerializerContext context, object propertyValue)
        {
            if (propertyValue == null)
                return null;

            Type propertyValueType = propertyValue.GetType();
            // A value already assignable to the property's type needs no conversion and is
            // returned unchanged.
            if (context.PropertyInfo.PropertyType == propertyValueType || context.PropertyInfo.PropertyType.IsAssignableFrom(propertyValueType))
                return propertyValue;

            object result = null;
            try
            {
                // Only strings are parsed. A value of any other non-assignable type loads as null.
                if (propertyValue is string)
                {
                    result = JsonSerializer.FromJson((string)propertyValue, context.PropertyInfo.PropertyType);	
                }	
            }
            catch { }

            return result;
        }

        public void WritePropertyXml(PropertySerializerContext context, XmlWriter writer, object propertyValue)
        {
            if (propertyValue == null)
                return;

            // Unlike the other members, this one has no try block, so serialization errors reach
            // the caller.
            writer.WriteString(JsonSerializer.ToJson(propertyValue));
        }

        public object ReadPropertyXml(PropertySerializerContext context, XmlNode propertyValue)
        {
            object result = null;
            try
            {
                // InnerText joins all text under the node, so JSON split across child nodes is
                // read as one string.
                result = JsonSerializer.FromJson(propertyValue.InnerText, context.PropertyInfo.PropertyType);
            }
            catch { }

            return result;
        }

        public object ParseDefaultValue(PropertySerializerContext context, string defaultValue)
        {
            object result = null;
            try
            {
                result = JsonSerializer.FromJson(defaultValue, context.PropertyInfo.PropertyType);
            }
            catch { }

            return result;
        }
    }
}
