/*
 * Converts template property values to and from JSON text with JsonSerializer. Saving turns
 * non-primitive values into JSON. Loading, reading XML and parsing defaults turn JSON text back
 * into the property's declared type. Conversion errors are swallowed in every method except the
 * XML writer.
 */
using System;
using System.Xml;

using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.Serialization
{
	public class JsonPropertySerializer : IPropertySerializer
	{
		public object SaveProperty(PropertySerializerContext context, object propertyValue)
		{
			if (propertyValue == null)
			{
				return null;
			}

			object result = null;

			try
			{
				Type type = propertyValue.GetType();

				// Primitives such as int or bool are not serialized and fall through to the
				// raw-value return.
				if (!type.IsPrimitive)
				{
					result = JsonSerializer.ToJson(propertyValue);
				}
			}
			catch
			{
			}

			// If serialization threw or was skipped, the original value is returned instead.
			return result ?? propertyValue;
		}

		public object LoadProperty(PropertySerializerContext context, object propertyValue)
		{
			if (propertyValue == null)
			{
				return null;
			}

			Type type = propertyValue.GetType();

			// Values already assignable to the property type skip JSON parsing.
			if (context.PropertyInfo.PropertyType == type || context.PropertyInfo.PropertyType.IsAssignableFrom(type))
			{
				return propertyValue;
			}

			object result = null;

			try
			{
				// Only strings are parsed, so any other incompatible type yields null.
				if (propertyValue is string)
				{
					result = JsonSerializer.FromJson((string)propertyValue, context.PropertyInfo.PropertyType);
				}
			}
			catch
			{
			}

			return result;
		}

		public void WritePropertyXml(PropertySerializerContext context, XmlWriter writer, object propertyValue)
		{
			if (propertyValue == null)
			{
				return;
			}

			writer.WriteString(JsonSerializer.ToJson(propertyValue));
		}
		
		public object ReadPropertyXml(PropertySerializerContext context, XmlNode propertyValue)
		{
			object result = null;

			try
			{
				result = JsonSerializer.FromJson(propertyValue.InnerText, context.PropertyInfo.PropertyType);
			}
			catch
			{
			}

			return result;
		}

		public object ParseDefaultValue(PropertySerializerContext context, string defaultValue)
		{
			object result = null;

			try
			{
				result = JsonSerializer.FromJson(defaultValue, context.PropertyInfo.PropertyType);
			}
			catch
			{
			}

			return result;
		}
	}
}
