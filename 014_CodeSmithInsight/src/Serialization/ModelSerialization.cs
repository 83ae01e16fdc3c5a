using System;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CodeSmith.Insight.Serialization
{
	public enum ModelFormatting
	{
		None,
		HumanReadable
	}

	/// <summary>
	/// Writes and reads the model as JSON ("application/json", through the JsonProperty and
	/// DataMember attributes) or as XML ("text/xml", through the data contract).
	/// </summary>
	public class ModelSerialization
	{
		private static readonly ModelSerialization _current = new ModelSerialization();

		public static ModelSerialization Current
		{
			get { return _current; }
		}

		private static bool IsJson(string contentType)
		{
			return contentType == null || contentType.IndexOf("json", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		private static JsonSerializer CreateJsonSerializer(ModelFormatting formatting)
		{
			var serializer = new JsonSerializer { Formatting = formatting == ModelFormatting.HumanReadable ? Newtonsoft.Json.Formatting.Indented : Newtonsoft.Json.Formatting.None };
			serializer.Converters.Add(new StringEnumConverter());
			return serializer;
		}

		public void Serialize(TextWriter writer, object value, string contentType, ModelFormatting formatting)
		{
			if (IsJson(contentType))
			{
				CreateJsonSerializer(formatting).Serialize(writer, value);
				return;
			}

			var settings = new XmlWriterSettings { Indent = formatting == ModelFormatting.HumanReadable };
			using (XmlWriter xmlWriter = XmlWriter.Create(writer, settings))
				new DataContractSerializer(value.GetType()).WriteObject(xmlWriter, value);
		}

		public object Deserialize(TextReader reader, Type type, string contentType)
		{
			if (IsJson(contentType))
				return CreateJsonSerializer(ModelFormatting.None).Deserialize(reader, type);

			using (XmlReader xmlReader = XmlReader.Create(reader))
				return new DataContractSerializer(type).ReadObject(xmlReader);
		}
	}
}
