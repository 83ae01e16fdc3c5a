/*
 * Holds theme settings as string names and values, written as a Properties element with one
 * Property child per entry carrying name and value attributes. ReadFromXml clears the bag and
 * rebuilds it from that layout.
 */
using System;
using System.Collections;
using System.Xml;
using App.Imaging;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	internal sealed class PropertyBag : Bag
	{
		public PropertyBag() : base("Property")
		{
		}
		public string this[string name]
		{
			get
			{
				return this.GetValue(name) as string;
			}
			set
			{
				this.SetValue(name, value);
			}
		}
		public string this[string match, params string[] fallbacks]
		{
			get
			{
				return this.GetValue(match, fallbacks) as string;
			}
		}

		#region IThemeSerializable Members
		internal override bool WriteToXml(XmlWriter xmlWriter, LicenseSaveType filter)
		{
			Check.NotNull(xmlWriter, "writer");
			if(!this.ShouldSerialize())
				return true;
			
			xmlWriter.WriteStartElement("Properties");
			foreach(DictionaryEntry item in this.Dictionary)
			{
				// Entries with a null value are skipped, so no Property element is written without
				// a value.
				if(item.Value == null)
					continue;
				xmlWriter.WriteStartElement("Property");
				xmlWriter.WriteAttributeString("name", item.Key as string);
				xmlWriter.WriteAttributeString("value", item.Value as string);
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();

			return true;
		}
		internal override bool ReadFromXml(XmlReader xmlReader)
		{
			Check.NotNull(xmlReader, "reader");
			AssertNotReadOnly();
			this.Dictionary.Clear();

			if(xmlReader.Name != "Properties")
				return false;
					
			if(xmlReader.IsEmptyElement)
			{
				xmlReader.Read();
				return true;
			}
			xmlReader.Read();
			while(!xmlReader.EOF)
			{
				xmlReader.MoveToContent();
				// The closing Properties tag ends the loop, and reading past it leaves the reader
				// on the next sibling for the caller.
				if(!xmlReader.IsStartElement())
				{
					xmlReader.Read();
					break;
				}

				switch(xmlReader.Name)
				{
					case "Property":
					{
						string name = xmlReader.GetAttribute("name");
						string value = xmlReader.GetAttribute("value");
						// Both attributes are required; a missing one stops the read with the bag
						// holding only the entries read so far.
						if(name == null || value == null)
							return false;
						// Assigning rather than adding means a repeated name keeps its last value.
						this.Dictionary[name] = value;
						xmlReader.Read();
						break;
					}
					default:
					{
						xmlReader.Skip();
						break;
					}
				}
			}
			return true;
		}
		#endregion
	}
}
