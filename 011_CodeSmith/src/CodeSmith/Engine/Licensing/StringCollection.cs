/*
 * Holds a list of strings kept in the List of WithEventsCollection, with lookup that ignores case
 * unless CaseSensitive is set. It writes the strings to XML as repeated item elements with a value
 * attribute, optionally inside a wrapper element, and reads them back the same way.
 */
namespace ZaltaVex.Licensing.v5
{
	using System;
	using App.Imaging;
	using System.Xml;

	#region StringCollection
	[Serializable]
	class StringCollection : WithEventsCollection
	{
		public StringCollection()
		{
		}

		public string this[int index]
		{
			get
			{
				return this.List[index] as string;
			}
			set
			{
				this.List[index] = value;
			}
		}

		bool _caseSensitive = false;
		public bool CaseSensitive
		{
			get
			{
				return _caseSensitive;
			}
			set
			{
				_caseSensitive = value;
			}
		}

		public int Add(string item)
		{
			return this.List.Add(item);
		}

		public void AddRange(string[] strings)
		{
			if (null == strings)
			{
				return;
			}
			foreach (string s in strings)
			{
				this.Add(s);
			}
		}

		public void AddRange(StringCollection stringCollection)
		{
			if (null == stringCollection)
			{
				return;
			}
			foreach (string s in stringCollection)
			{
				this.Add(s);
			}
		}

		public void Insert(int index, string item)
		{
			this.List.Insert(index, item);
		}

		public void Remove(string item)
		{
			this.List.Remove(item);
		}

		public void CopyTo(string[] array, int index)
		{
			this.List.CopyTo(array, index);
		}

		public int IndexOf(string item)
		{
			// The exact match is tried first; only when it fails, and case matters not, does a
			// case-ignoring scan run, so ["Alpha"] finds "alpha" at 0, or -1 when CaseSensitive is
			// true.
			int index = this.List.IndexOf(item);
			if (_caseSensitive || index >= 0)
			{
				return index;
			}
			for (index = 0; index < this.Count; index++)
			{
				if (string.Compare(this.List[index] as string, item, true) == 0)
				{
					return index;
				}
			}
			return -1;
		}

		public bool Contains(string value)
		{
			return (this.IndexOf(value) >= 0);
		}

		public void WriteToXml(XmlWriter writer, string collectionElementName, string itemElementName, string itemElementValueAttributeName)
		{
				WriteToXml(writer, collectionElementName, itemElementName, itemElementValueAttributeName, 0, Count);
		}

		public virtual void WriteToXml(XmlWriter writer, string collectionElementName, string itemElementName, 
			string itemElementValueAttributeName, int startIndex, int countAfterIndex)
		{
			// countAfterIndex is an exclusive end index rather than a count: start 2 with end 5
			// writes items 2, 3 and 4. An empty collection writes nothing, not even the wrapper.
			if (0 == countAfterIndex || 0 == Count)
			{
				return;
			}
			Check.NotNull(writer, "writer");
			if (null == itemElementName)
			{
				itemElementName = "Item";
			}
			if (null == itemElementValueAttributeName)
			{
				itemElementValueAttributeName = "value";
			}
			if (null != collectionElementName)
			{
				writer.WriteStartElement(collectionElementName);
			}
			for (int i = startIndex; i < countAfterIndex; i++)
			{
				writer.WriteStartElement(itemElementName);
				writer.WriteAttributeString(itemElementValueAttributeName, this[i]);
				writer.WriteEndElement();
			}
			if (null != collectionElementName)
			{
				writer.WriteEndElement();
			}
		}

		public virtual bool ReadFromXml(XmlReader reader, string collectionElementName, string itemElementName, string itemElementValueAttributeName, bool clear)
		{
			Check.NotNull(reader, "reader");
			if (null == itemElementName)
			{
				itemElementName = "Item";
			}
			if (null == itemElementValueAttributeName)
			{
				itemElementValueAttributeName = "value";
			}
			if (null != collectionElementName)
			{
				// With a wrapper name, the reader must already sit on that element, or false is
				// returned without reading.
				if (reader.Name != collectionElementName)
				{
					return false;
				}
				reader.Read();
			}
			if (clear)
			{
				Clear();
			}
			// Stops at the first non-start node and consumes it; elements with other names are
			// stepped into, and items without the attribute are skipped.
			while (!reader.EOF)
			{
				reader.MoveToContent();
				if (false == reader.IsStartElement())
				{
					reader.Read();
					break;
				}
				if (reader.Name != itemElementName)
				{
					reader.Read();
					continue;
				}
				string value = reader.GetAttribute(itemElementValueAttributeName);
				if (null != value)
				{
					this.Add(value);
				}
				reader.Read();
				// Without a wrapper only one item is read per call.
				if (null == collectionElementName)
				{
					break;
				}
			}
			if (null != collectionElementName && reader.Name == collectionElementName)
			{
				reader.Read();
			}
			return true;
		}
	}
	#endregion StringCollection
}
