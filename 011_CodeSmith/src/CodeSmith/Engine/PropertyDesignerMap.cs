using System.Collections.Generic;
using System.Xml.Serialization;

namespace CodeSmith.Engine
{
	/// <summary>The editor and serializer types used for properties of the listed data types.</summary>
	public class PropertyDesignerMap
	{
		private readonly DelimitedStringCollection _dataTypes = new DelimitedStringCollection();

		[XmlArray("dataTypes")]
		[XmlArrayItem("dataType")]
		public DelimitedStringCollection DataTypes
		{
			get { return _dataTypes; }
		}

		[XmlAttribute("editorType")]
		public string EditorType { get; set; }

		[XmlAttribute("serializerType")]
		public string SerializerType { get; set; }

		public override bool Equals(object obj)
		{
			PropertyDesignerMap other = obj as PropertyDesignerMap;
			return other != null && other._dataTypes.ToString() == _dataTypes.ToString()
				&& other.EditorType == EditorType && other.SerializerType == SerializerType;
		}

		public override int GetHashCode()
		{
			return _dataTypes.ToString().GetHashCode();
		}
	}

	public class PropertyDesignerMapCollection : List<PropertyDesignerMap>
	{
	}
}
