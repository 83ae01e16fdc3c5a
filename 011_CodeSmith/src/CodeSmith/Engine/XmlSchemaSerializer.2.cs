/*
 * Persists XmlSchema property values by storing only the schema's file path and reloading the
 * schema from it. WritePropertyXml writes SourceUri as element text. ReadPropertyXml and
 * ParseDefaultValue pass text to LoadSchema, which resolves relative paths against the context's
 * working directory. LoadSchema records the resolved path in SourceUri, so a saved path is the
 * combined one.
 */
namespace CodeSmith.Engine
{
	using System;
    using System.Xml.Schema;
    using System.Xml;
    using System.IO;

	public class XmlSchemaSerializer : IPropertySerializer
	{
        public object SaveProperty(PropertySerializerContext context, object propertyValue)
		{
			return propertyValue;
		}

		public object LoadProperty(PropertySerializerContext context, object propertyValue)
		{
			return propertyValue;
		}

        public void WritePropertyXml(PropertySerializerContext context, XmlWriter writer, object propertyValue)
        {
            if (propertyValue == null)
                return;

            // Null or non-schema values write no text.
            XmlSchema schema = propertyValue as XmlSchema;
            if(schema == null)
                return;

            writer.WriteString(schema.SourceUri);
        }

        public object ReadPropertyXml(PropertySerializerContext context, XmlNode propertyValue)
        {
            string xmlstr = propertyValue.InnerText;
            XmlSchema schema = XmlSchemaSerializer.LoadSchema(xmlstr, context.WorkingDirectory);

            return schema;
        }

        public object ParseDefaultValue(PropertySerializerContext context, string defaultValue)
        {
            string xmlstr = defaultValue;
            XmlSchema schema = XmlSchemaSerializer.LoadSchema(xmlstr, context.WorkingDirectory);
            return schema;
        }

        private static void ShowCompileError(object sender, ValidationEventArgs e)
        {
            Console.WriteLine("Validation Error: {0}", e.Message);
        }

        internal static XmlSchema LoadSchema(string name, string basePath)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // Example: "types.xsd" with basePath "C:\proj" becomes "C:\proj\types.xsd"; rooted
            // names stay as they are, and an empty basePath leaves the name relative to the
            // current directory.
            if (!Path.IsPathRooted(name) && !string.IsNullOrEmpty(basePath))
                name = Path.Combine(basePath, name);

            // An empty name or a missing file gives null instead of an exception.
            if (!File.Exists(name))
                return null;

            XmlSchema schema;
            // Passing true lets the reader pick the encoding from a byte order mark.
            using (StreamReader reader = new StreamReader(name, true))
            {
                XmlReaderSettings settings = new XmlReaderSettings();
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.XmlResolver = null;
                using (XmlReader xmlReader = XmlReader.Create(reader, settings))
                {
                    // Validation problems go to ShowCompileError and are printed to the console
                    // instead of being thrown.
                    schema = XmlSchema.Read(xmlReader, ShowCompileError);
                }
                // SourceUri is set after reading so WritePropertyXml can save the path later.
                schema.SourceUri = name;
            }

            return schema;
        }
    }
}
