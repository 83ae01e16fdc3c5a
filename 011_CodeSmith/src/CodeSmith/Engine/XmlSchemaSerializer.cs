/*
 * Persists an XmlSchema property in template XML as a file path and rebuilds the schema by reading
 * that file. SaveProperty and LoadProperty pass values through unchanged. WritePropertyXml writes
 * the schema's SourceUri, which LoadSchema sets to the resolved path. ReadPropertyXml and
 * ParseDefaultValue both go through LoadSchema, which the file picker also uses.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Schema;

namespace CodeSmith.Engine
{
	public class XmlSchemaSerializer : IPropertySerializer
	{
		#region IPropertySerializer Members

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
			var xmlSchema = propertyValue as XmlSchema;
			if (xmlSchema == null)
				return;
			// This is the path LoadSchema stored, which may be the combined working-directory path
			// rather than the text originally read.
			writer.WriteString(xmlSchema.SourceUri);
		}

		public object ReadPropertyXml(PropertySerializerContext context, XmlNode propertyValue)
		{
			return LoadSchema(propertyValue.InnerText, context.WorkingDirectory);
		}

		public object ParseDefaultValue(PropertySerializerContext context, string defaultValue)
		{
			return LoadSchema(defaultValue, context.WorkingDirectory);
		}

		/// <summary>
		/// Passed to XmlSchema.Read so that schema errors are printed to the console instead of
		/// being thrown.
		/// </summary>
		private static void ValidationCallBack(object sender, ValidationEventArgs e)
		{
			Console.WriteLine("Validation Error: {0}", e.Message);
		}

		internal static XmlSchema LoadSchema(string filePath, string workingDirectory)
		{
			if (string.IsNullOrEmpty(filePath))
				return null;
			// Relative paths are resolved against the working directory, so "types.xsd" becomes
			// that directory joined with "types.xsd".
			if (!Path.IsPathRooted(filePath) && !string.IsNullOrEmpty(workingDirectory))
				filePath = Path.Combine(workingDirectory, filePath);
			// An empty path or a missing file yields null rather than an exception.
			if (!File.Exists(filePath))
				return null;

			XmlSchema schema;
			using (var fs = new StreamReader(filePath, true))
			using (var reader = XmlReader.Create(fs, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null }))
			{
				schema = XmlSchema.Read(reader, ValidationCallBack);
				// Recording the resolved path lets WritePropertyXml persist the schema as a file
				// reference.
				schema.SourceUri = filePath;
			}
			return schema;
		}

		#endregion
	}
}
