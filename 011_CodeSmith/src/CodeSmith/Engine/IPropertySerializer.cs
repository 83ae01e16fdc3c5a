/*
 * Converts template property values to and from a saved form, to and from XML through XmlWriter
 * and XmlNode, and from a default-value string, each with a PropertySerializerContext.
 */
using System.Xml;

namespace CodeSmith.Engine
{
    public interface IPropertySerializer
    {
        object SaveProperty(PropertySerializerContext context, object propertyValue);

        object LoadProperty(PropertySerializerContext context, object propertyValue);

        void WritePropertyXml(PropertySerializerContext context, XmlWriter writer, object propertyValue);

        object ReadPropertyXml(PropertySerializerContext context, XmlNode propertyValue);

        object ParseDefaultValue(PropertySerializerContext context, string defaultValue);
    }
}
