namespace CodeSmith.Engine.Licensing
{
	#region Using

	using System;
	using System.IO;
	using System.Text;
	using System.Xml;
	using App.Imaging;

	#endregion

	/// <summary>
	/// A named text or binary resource stored in a license.
	/// </summary>
	[Serializable]
	internal sealed class LicenseResource : IFreezable
	{
		#region Fields

		/// <summary>
		/// Set once by Freeze and never cleared. After that, every setter that calls CheckReadOnly
		/// throws.
		/// </summary>
		private bool _isReadOnly;
		private string _name;
		private byte[] _data;
		/// <summary>
		/// Element content as read from or written to XML: plain text when _isText is set,
		/// otherwise Base64.
		/// </summary>
		private string _encodedData;
		private bool _isText;
		private string _text;
		private string _source;
		private string _address;

		#endregion

		#region Events

		public event ChangeEventHandler Changed;
		private void OnChanged(ChangeEventArgs e)
		{
			if (Changed != null) Changed(this, e);
		}

		#endregion

		#region Constructor

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseResource"/> class.
		/// </summary>
		public LicenseResource() { }

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseResource"/> class with a name and data.
		/// </summary>
		/// <param name="name">The name.</param>
		/// <param name="data">The data.</param>
		public LicenseResource(string name, byte[] data)
		{
			_name = name;
			_data = data;
		}

		#endregion

		#region Public Properties

		/// <summary>
		/// Gets or sets the name.
		/// </summary>
		/// <value>The name.</value>
		public string Name
		{
			get { return (_name); }
			set
			{
				CheckReadOnly();
				if (_name != value)
				{
					_name = value;
					OnChanged(new ChangeEventArgs("Name", this));
				}
			}
		}

		/// <summary>
		/// Gets or sets the data.
		/// </summary>
		/// <value>The data.</value>
		public byte[] Data
		{
			get
			{
				// Loaded lazily and cached. The address is tried first, then the encoded content,
				// then the file at _source. A missing or unreadable source file leaves the result
				// null.
				if (_data == null)
				{
					if (_address != null)
					{
						_data = Toolbox.smethod_17(_address);
					}
					else if (_encodedData != null)
					{
						// Text is stored unencoded, so its UTF-8 bytes are the data. Binary is
						// Base64, so "AQID" decodes to the bytes 1, 2, 3.
						if (_isText)
						{
							_data = Encoding.UTF8.GetBytes(_encodedData);
						}
						else
						{
							_data = Convert.FromBase64String(_encodedData);
						}
					}
					else if (_source != null)
					{
						try
						{
							using (FileStream f = new FileStream(_source, FileMode.Open, FileAccess.Read))
							{
								_data = new Byte[f.Length];
								f.Read(_data, 0, _data.Length);
							}
						}
						catch { }
					}
				}
				return (_data);
			}
			set
			{
				CheckReadOnly();
				// This is a reference comparison, so assigning the same array instance raises no
				// event. New bytes clear every other origin, so the getters can't return stale
				// text or reload from a file or address.
				if (_data != value)
				{
					_data = value;
					_text = null;
					_encodedData = null;
					_address = null; 
					_source = null;
					OnChanged(new ChangeEventArgs("Data", this));
				}
			}
		}

		/// <summary>
		/// Gets or sets the is text.
		/// </summary>
		/// <value>The is text.</value>
		public bool IsText
		{
			get { return (_isText); }
			set
			{
				CheckReadOnly();
				if (_isText != value)
				{
					_isText = value;
					OnChanged(new ChangeEventArgs("IsText", this));
				}
			}
		}

		/// <summary>
		/// Gets or sets the text.
		/// </summary>
		/// <value>The text.</value>
		public string Text
		{
			get
			{
				// A binary resource always gives null here, even when it has data.
				if (!_isText) return (null);
				if (_text == null)
				{
					// With no address, the encoded content already is the text, so there is no
					// round trip through bytes.
					if ((_address == null) && (_encodedData != null))
					{
						_text = _encodedData;
					}
					else if (Data != null)
					{
						_text = Encoding.UTF8.GetString(Data);
					}
				}
				return (_text);
			}
			set
			{
				// Comparing against Text may trigger the lazy load. A new value makes the resource
				// text and drops all other origins. The event still names "Data".
				if (value != Text)
				{
					_isText = true;
					_data = null;
					_encodedData = value;
					_text = value;
					_address = null;
					_source = null;
					OnChanged(new ChangeEventArgs("Data", this));
				}
			}
		}

		/// <summary>
		/// Gets or sets the source.
		/// </summary>
		/// <value>The source.</value>
		public string Source
		{
			get { return (_source); }
			set
			{
				CheckReadOnly();
				if (_source != value)
				{
					_source = value;
					OnChanged(new ChangeEventArgs("Source", this));
				}
			}
		}

		/// <summary>
		/// Gets or sets the address.
		/// </summary>
		/// <value>The address.</value>
		public string Address
		{
			get { return (_address); }
			set
			{
				CheckReadOnly();
				if (_address != value)
				{
					AddressValidator.smethod_15(value, true);
					_address = value;
					OnChanged(new ChangeEventArgs("Address", this));
				}
			}
		}

		/// <summary>
		/// Gets the location.
		/// </summary>
		/// <value>The location.</value>
		public string Location
		{
			get
			{
				// The address takes precedence over the source, the same order Data loads in.
				if (_address != null) return (_address);
				return (_source);
			}
		}

		#endregion

		#region Public Instance Methods

		/// <summary>
		/// Writes the resource as XML.
		/// </summary>
		/// <param name="writer">The writer.</param>
		/// <param name="caller">The serialization mode.</param>
		public void WriteXml(XmlWriter writer, SerializationMode caller)
		{
			ArgumentGuard.smethod_1(writer, "writer");

			writer.WriteStartElement("Resource");

			// The element is already open when this throws.
			if ((_name == null) && (_source == null))
				throw new SecureLicenseException("E_PropertyNotSet", new object[] { "Name", GetType() });

			// The name falls back to the source's file name, so "C:\res\logo.png" gives
			// "logo.png".
			if ((_name == null) && (_source != null))
				_name = Path.GetFileName(_source);

			writer.WriteAttributeString("name", _name);

			// On Save the source file is read again, so the written content matches the file. If
			// reading fails, any data already held is written instead. The exception propagates
			// only when there is none.
			if (caller == SerializationMode.Save)
			{
				if (_source != null)
				{
					try
					{
						using (FileStream f = new FileStream(_source, FileMode.Open, FileAccess.Read, FileShare.Read))
						{
							_data = new Byte[f.Length];
							_encodedData = null;
							f.Read(_data, 0, _data.Length);
						}
					}
					catch
					{
						if ((_data == null) && (_encodedData == null)) throw;
					}
				}
			}

			if (_source != null)
				writer.WriteAttributeString("source", _source);
			if (_address != null)
				writer.WriteAttributeString("address", _address);
			if (_isText)
			{
				writer.WriteAttributeString("isText", "true");
				// Keeps whitespace in the text exactly. CDATA leaves markup characters unescaped.
				writer.WriteAttributeString("xml:space", "preserve");
				if ((_data != null) || (_encodedData != null))
				{
					if (_encodedData == null)
					{
						_encodedData = Encoding.UTF8.GetString(_data);
					}
                    
					writer.WriteCData(_encodedData);
				}
			}
			else if ((_data != null) || (_encodedData != null))
			{
				if (_encodedData == null)
				{
					// The encoded form is cached, so later writes reuse it without re-encoding.
					_encodedData = Convert.ToBase64String(_data);
				}
				writer.WriteString(_encodedData);
			}
    
			writer.WriteEndElement();
		}

		/// <summary>
		/// Reads the resource from XML.
		/// </summary>
		/// <param name="reader">The reader.</param>
		public void ReadXml(XmlReader reader)
		{
			ArgumentGuard.smethod_1(reader, "reader");

			CheckReadOnly();
			// All attributes must be read before ReadElementString, which moves the reader past
			// the element.
			_data = null;
			_encodedData = null;
			_name = reader.GetAttribute("name");
			_source = reader.GetAttribute("source");

			if (_name == null)
			{
				if (_source == null)
					throw new SecureLicenseException("E_MissingXmlAttribute", new object[] { "name", reader.Name });
				_name = Path.GetFileName(_source);
			}

			string s = reader.GetAttribute("isText");
			// Only the exact string "true" marks text. "True" or "1" are read as binary.
			_isText = ((s != null) && (s == "true"));
			_address = reader.GetAttribute("address");

			_encodedData = reader.ReadElementString();
			// An empty element means no content. It is stored as null so that Data falls through
			// to the source file.
			if (_encodedData.Length == 0) _encodedData = null;
		}

		void IFreezable.Freeze()
		{
			_isReadOnly = true;
		}

		private void CheckReadOnly()
		{
			if (_isReadOnly)
				throw new SecureLicenseException("E_ReadOnlyObject", new object[] { typeof(LicenseResource).Name });
		}

		#endregion
	}
}
