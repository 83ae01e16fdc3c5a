/*
 * Converts property values between objects, XML text and XmlDocument instances, using
 * XmlSerializer for every property type except XmlDocument. When ReadPropertyXml or
 * ParseDefaultValue takes a value from a file, the relative path is stored in the instance's
 * ContextData under a key built from the instance's type name and the property name.
 * WritePropertyXml later checks that key and writes the path back instead of the content.
 * SaveProperty and LoadProperty convert values to and from strings, and LoadProperty also accepts
 * the path of an existing file.
 */
using System;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace CodeSmith.Engine
{
	public class XmlPropertySerializer : IPropertySerializer
	{
		#region IPropertySerializer Members

		/// <summary>
		/// Non-XmlDocument values become their XmlSerializer XML text; XmlDocument values are
		/// returned unchanged.
		/// </summary>
		public object SaveProperty(PropertySerializerContext context, object propertyValue)
		{
			if (propertyValue == null)
				return null;

			if (context.PropertyInfo.PropertyType.FullName != "System.Xml.XmlDocument")
			{
				var serializer = new XmlSerializer(context.PropertyInfo.PropertyType);
				using (var sw = new StringWriter())
				{
					serializer.Serialize(sw, propertyValue);
					return sw.ToString();
				}
			}

			return propertyValue;
		}

		public object LoadProperty(PropertySerializerContext context, object propertyValue)
		{
			if (propertyValue == null)
				return null;

			// A value already of the property's type needs no conversion.
			if (context.PropertyInfo.PropertyType == propertyValue.GetType())
				return propertyValue;

			// An XmlDocument is flattened to its markup so it can follow the same string path as
			// plain text.
			if (propertyValue is XmlDocument)
				propertyValue = ((XmlDocument)propertyValue).OuterXml;

			// Any value other than a string or XmlDocument ends up here as null and so returns
			// null.
			string xml = (propertyValue is String) ? propertyValue.ToString().Trim() : null;
			if (string.IsNullOrWhiteSpace(xml))
				return null;

			// Text that does not start with "<" but names an existing file is read from that file,
			// so "settings.xml" loads the file while "<a/>" is parsed directly.
			bool isLoadFromFile = !xml.StartsWith("<") && File.Exists(xml);

			if (context.PropertyInfo.PropertyType.FullName != "System.Xml.XmlDocument")
			{
				XmlSerializer serializer = new XmlSerializer(context.PropertyInfo.PropertyType);

				object value;
				if (isLoadFromFile)
				{
					// The true argument lets the reader detect the file's encoding from a byte
					// order mark.
					using (var reader = new StreamReader(xml, true))
					{
						value = serializer.Deserialize(reader);
					}
				}
				else
				{
					using (StringReader reader = new StringReader(xml))
					{
						value = serializer.Deserialize(reader);
					}
				}

				return value;
			}

			if (context.PropertyInfo.PropertyType.FullName == "System.Xml.XmlDocument")
			{
				var document = new XmlDocument();

				if (isLoadFromFile)
					document.Load(xml);
				else
					document.LoadXml(xml);

				return document;
			}

			return null;
		}

		public void WritePropertyXml(PropertySerializerContext context, XmlWriter writer, object propertyValue)
		{
			if (propertyValue == null)
				return;

			if (context.PropertyInfo.PropertyType.FullName != "System.Xml.XmlDocument")
			{
				// For an instance of type MyTemplate and a property named Config, the key is
				// "@__MyTemplate_Config_FileSource", which matches the key that ReadPropertyXml
				// and ParseDefaultValue set.
				string key = String.Format("@__{0}_{1}_FileSource", context.Instance.GetType().Name, context.PropertyInfo.Name);

				var sourceFile = context.Instance.ContextData[key];
				// A value that came from a file is persisted as its path, so the file remains the
				// source.
				if (!string.IsNullOrEmpty(sourceFile))
				{
					writer.WriteValue(sourceFile);
					return;
				}

				var serializer = new XmlSerializer(context.PropertyInfo.PropertyType);
				serializer.Serialize(writer, propertyValue);
				return;
			}

			if (propertyValue is XmlDocument)
			{
				string key = String.Format("@__{0}_{1}_FileSource", context.Instance.GetType().Name, context.PropertyInfo.Name);

				var sourceFile = context.Instance.ContextData[key];
				if (!string.IsNullOrEmpty(sourceFile))
				{
					writer.WriteValue(sourceFile);
					return;
				}

				var document = (XmlDocument)propertyValue;

				// Skips leading non-element nodes, such as the XML declaration or comments, so
				// that only the root element is written.
				int index = 0;
				while (document.ChildNodes[index].NodeType != XmlNodeType.Element)
					index++;

				document.ChildNodes[index].WriteTo(writer);
			}
		}

		public object ReadPropertyXml(PropertySerializerContext context, XmlNode propertyValue)
		{
			var xmlFilePath = string.Empty;
			// InnerText is first tried as a path relative to WorkingDirectory; if that file
			// exists, its content is used instead of the node's inline markup.
			if (!string.IsNullOrWhiteSpace(context.WorkingDirectory) && File.Exists(Path.Combine(context.WorkingDirectory, propertyValue.InnerText)))
				xmlFilePath = Path.Combine(context.WorkingDirectory, propertyValue.InnerText);

			if (xmlFilePath.Length > 0)
			{
				string key = String.Format("@__{0}_{1}_FileSource", context.Instance.GetType().Name, context.PropertyInfo.Name);
				// Records the path as written in the node, so WritePropertyXml can emit the same
				// reference again.
				context.Instance.ContextData[key] = propertyValue.InnerText;
			}

			if (context.PropertyInfo.PropertyType.FullName != "System.Xml.XmlDocument")
			{
				var serializer = new XmlSerializer(context.PropertyInfo.PropertyType);

				object value;
				if (xmlFilePath.Length > 0)
				{
					using (var reader = new StreamReader(xmlFilePath, true))
						value = serializer.Deserialize(reader);
				}
				else
				{
					// In the inline form, the node's child markup is the serialized value.
					using (var reader = new StringReader(propertyValue.InnerXml))
						value = serializer.Deserialize(reader);
				}

				return value;
			}

			var document = new XmlDocument();

			if (xmlFilePath.Length > 0)
				document.Load(xmlFilePath);
			else
				document.LoadXml(propertyValue.InnerXml);

			return document;
		}

		public object ParseDefaultValue(PropertySerializerContext context, string defaultValue)
		{
			var xmlFilePath = string.Empty;
			// Only file references are accepted here; a default that does not name an existing
			// file under WorkingDirectory yields null.
			if (File.Exists(Path.Combine(context.WorkingDirectory, defaultValue)))
				xmlFilePath = Path.Combine(context.WorkingDirectory, defaultValue);

			if (xmlFilePath.Length > 0)
			{
				string key = String.Format("@__{0}_{1}_FileSource", context.Instance.GetType().Name, context.PropertyInfo.Name);
				context.Instance.ContextData[key] = defaultValue;

				if (context.PropertyInfo.PropertyType.FullName != "System.Xml.XmlDocument")
				{
					var serializer = new XmlSerializer(context.PropertyInfo.PropertyType);

					using (var reader = new StreamReader(xmlFilePath, true))
						return serializer.Deserialize(reader);
				}

				var document = new XmlDocument();
				document.Load(xmlFilePath);

				return document;
			}

			return null;
		}

		#endregion
	}
}
