namespace CodeSmith.Engine.Licensing
{
	#region Using

	using System;
	using System.Collections;
	using System.Xml;
	using App.Imaging;

	#endregion

	/// <summary>
	/// A collection of <see cref="LicenseResource"/>s.
	/// </summary>
	[Serializable]
	internal sealed class LicenseResourceCollection : WithEventsCollection
	{
		#region Constructor

		/// <summary>
		/// Initializes a new instance <see cref="LicenseResourceCollection"/> class.
		/// </summary>
		public LicenseResourceCollection() { }

		#endregion

		#region Public Properties

		/// <summary>
		/// Indexer accessing an item by numeric index.
		/// </summary>
		/// <exception cref="ArgumentOutOfRangeException">
		/// The property was set on a negative index or an index greater then <see cref="Count"/>.
		/// </exception>
		public LicenseResource this[int index]
		{
			get { return (List[index] as LicenseResource); }
			set { List[index] = value; }
		}

		#endregion

		#region Public Instance Methods

		/// <summary>
		/// Returns the binary data for a given resource, by name.
		/// </summary>
		/// <param name="name">The name of a binary object resource.</param>
		/// <returns>The binary data for a given object resource.</returns>
		public byte[] GetBinary(string name)
		{
			int index = IndexOf(name);
			if (index == -1) return (null);
			// Reading Data may load the resource's content lazily.
			return (((LicenseResource)List[index]).Data);
		}

		/// <summary>
		/// Stores binary data in this license, associated with a given name key.
		/// </summary>
		/// <param name="name">The key used to identify and retrieve the data later.</param>
		/// <param name="data">The binary object to store.</param>
		public void SetBinary(string name, byte[] data)
		{
			// The lookup ignores case, so "Logo" replaces the data of an existing "logo" rather
			// than adding a resource. The existing name keeps its casing.
			int index = IndexOf(name);
			if (index == -1)
				Add(name, data);
			else
				((LicenseResource)List[index]).Data = data;
		}

		/// <summary>
		/// Add a resource item.
		/// </summary>
		/// <param name="resource">The <see cref="LicenseResource"/> to add to this license.</param>
		/// <returns>The index of the added item.</returns>
		public int Add(LicenseResource resource)
		{
			return (List.Add(resource));
		}

		/// <summary>
		/// Adds a resource, or replaces the resource with the same name.
		/// </summary>
		/// <param name="licenseResource">The resource.</param>
		public void AddOrReplace(LicenseResource licenseResource)
		{
			// Null is ignored. A resource whose name matches, ignoring case, is swapped for the
			// new object at the same position, so the order is kept.
			if (licenseResource == null)
				return;
			int num = this.IndexOf(licenseResource.Name);
			if (num == -1)
				this.Add(licenseResource);
			else
				this[num] = licenseResource;
		}

		/// <summary>
		/// Create a resource item with a key.
		/// </summary>
		public LicenseResource Add(string name, byte[] data)
		{
			// This overload doesn't check for duplicates. A second resource with the same name is
			// hidden from name lookups, which return the first match.
			LicenseResource resource = new LicenseResource(name, data);
			List.Add(resource);
			return (resource);
		}

		/// <summary>
		/// Add an array of resource items.
		/// </summary>
		/// <param name="licenseResource">
		/// An array of <see cref="LicenseResource"/> objects to add to the collection.
		/// </param>
		public void AddRange(LicenseResource[] licenseResource)
		{
			if (licenseResource == null) return;
			foreach (LicenseResource resource in licenseResource)
				Add(resource);
		}

		/// <summary>
		/// Add a <see cref="LicenseResourceCollection"/> to the current collection.
		/// </summary>
		public void AddRange(LicenseResourceCollection licenseResourceCollection)
		{
			if (licenseResourceCollection == null) return;
			foreach (LicenseResource item in licenseResourceCollection)
				Add(item);
		}

		/// <summary>
		/// Insert an element at a given index.
		/// </summary>
		/// <param name="index">The location to insert the value.</param>
		/// <param name="licenseResource">The <see cref="LicenseResource"/> to insert.</param>
		public void Insert(int index, LicenseResource licenseResource)
		{
			List.Insert(index, licenseResource);
		}

		/// <summary>
		/// Remove a particular <see cref="LicenseResource"/> from the list.
		/// </summary>
		/// <param name="licenseResource">The value to remove.</param>
		public void Remove(LicenseResource licenseResource)
		{
			List.Remove(licenseResource);
		}

		/// <summary>
		/// Return the index of a specified <see cref="LicenseResource"/> object.
		/// </summary>
		/// <param name="licenseResource">The element to find.</param>
		/// <returns>The zero-based index of the element.</returns>
		public int IndexOf(LicenseResource licenseResource)
		{
			return (List.IndexOf(licenseResource));
		}

		/// <summary>
		/// Copies a <see cref="LicenseResourceCollection"/> to an array.
		/// </summary>
		/// <param name="licenseResource">The destination array.</param>
		/// <param name="index">The index to start copying from.</param>
		/// <exception cref="ArgumentNullException"><paramref name="licenseResource"/> is <see langword="null"/>.</exception>
		/// <exception cref="ArgumentOutOfRangeException">
		/// <paramref name="index"/> is less than zero or too large for the array.
		/// </exception>
		/// <exception cref="ArgumentException">
		/// There is not enough space in <paramref name="licenseResource"/> to copy all the items
		/// starting at <paramref name="index"/>.
		/// </exception>
		public void CopyTo(LicenseResource[] licenseResource, int index)
		{
			List.CopyTo(licenseResource, index);
		}

		/// <summary>
		/// Returns the zero-based index of the first occurrance of an element.
		/// </summary>
		/// <param name="name">The name of the element to find.</param>
		/// <returns>The zero-based index of the first occurrence of the element.</returns>
		public int IndexOf(string name)
		{
			// Names are compared ignoring case, using the current culture.
			for (int index = 0; index < Count; index++)
				if (String.Compare(name, this[index].Name, true) == 0) return (index);
			return (-1);
		}

		/// <summary>
		/// Returns <see langword="true"/> if the specified element exists in
		/// the collection.
		/// </summary>
		public bool Contains(LicenseResource licenseResource)
		{
			return (List.Contains(licenseResource));
		}

		/// <summary>
		/// Determines whether [contains] [the specified name].
		/// </summary>
		/// <param name="name">The name.</param>
		/// <returns>
		/// 	<c>true</c> if [contains] [the specified name]; otherwise, <c>false</c>.
		/// </returns>
		public bool Contains(string name)
		{
			return (IndexOf(name) != -1);
		}

		/// <summary>
		/// Reads the resources from XML.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadXml(XmlReader reader)
		{
			ArgumentGuard.smethod_1(reader, "reader");
			// Existing resources are discarded even when the element turns out not to be
			// Resources.
			if (this.Count > 0)
				this.Clear();
			reader.MoveToContent();
			// When the element isn't Resources, this returns with the reader still on it and the
			// collection empty.
			if (reader.Name != "Resources")
				return;
			reader.Read();
			while (!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					// Unknown child elements are skipped whole.
					if (reader.Name == "Resource")
					{
						LicenseResource licenseResource = new LicenseResource();
						licenseResource.ReadXml(reader);
						this.Add(licenseResource);
					}
					else
						reader.Skip();
				}
				else
				{
					// IsStartElement skips whitespace and comments first, so the first other node,
					// normally the closing tag, ends the list. One more read leaves the reader
					// past it.
					reader.Read();
					return;
				}
			}
		}

		/// <summary>
		/// Writes the resources as XML.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="caller">The serialization mode.</param>
		public void WriteXml(XmlWriter writer, SerializationMode caller)
		{
			ArgumentGuard.smethod_1(writer, "writer");
			// An empty collection writes nothing, not even an empty Resources element.
			if (this.Count == 0)
				return;
			writer.WriteStartElement("Resources");
			// The mode is passed on so that each resource re-reads its source file on Save.
			foreach (LicenseResource licenseResource in (IEnumerable)this)
				licenseResource.WriteXml(writer, caller);
			writer.WriteEndElement();
		}

		#endregion
	}
}
