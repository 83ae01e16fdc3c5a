namespace CodeSmith.Engine.Licensing
{
	using System;
	using App.Imaging;
	using System.ComponentModel;
	using System.Text;
	using System.Xml;

	#region FeatureNamesCollection
	/// <summary>
	/// One name per flag bit, indexed by bit position. Default names are the prefix followed by the
	/// position.
	/// </summary>
	[Serializable]
	class FeatureNamesCollection : StringCollection
	{
		readonly string[] _defaultNames;
		int _maxFlags;

		public string this[FeatureFlags flagOrFlags]
		{
			get 
			{
				return this[GetArrayIndex(flagOrFlags)];
			}
			set 
			{ 
				_skipAssert = true;
				try
				{
					int index = GetArrayIndex(flagOrFlags);
					// A null value restores the default name for that position.
					this[index] = value ?? _defaultNames[index];
				}
				finally
				{
					_skipAssert = false;
				}
			}
		}

		/// <summary>
		/// Gives the position of the highest set bit. 8 (binary 1000) gives 3, and 10 (binary 1010)
		/// also gives 3, so combined flags resolve to their highest one.
		/// </summary>
		int GetArrayIndex(FeatureFlags flagOrFlags)
		{
			int result = -1;
			for(uint f = unchecked((uint)flagOrFlags); 0 != f; f>>=1)
			{
				++result;
			}
			if( result > _maxFlags)
			{
				throw new System.ArgumentOutOfRangeException("flag");
			}
			return result;
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public new string this[int index]
		{
			get
			{
				return base[index];
			}
			set
			{
				_skipAssert = true;
				try
				{
					base[index] = value;
				}
				finally
				{
					_skipAssert = false;
				}
			}
		}

		public FeatureNamesCollection()
			:this(-1, null)
		{
		}

		public FeatureNamesCollection(int maxFlags, string featurePrefix)
		{
			// -1 means 31 names, Feature0 to Feature30 with the default prefix. More than 31
			// throws. Example: maxFlags 3 and prefix "F" give F0, F1 and F2.
			if (-1 == maxFlags)
			{
				maxFlags = 31;
			}
			if (maxFlags > 31)
			{
				throw new System.ArgumentOutOfRangeException("maxFlags");
			}
			_maxFlags = maxFlags;
			if (null == featurePrefix)
			{
				featurePrefix = "Feature";
			}
			_defaultNames = new string[maxFlags];
			for (int i = 0; i < maxFlags; i++)
			{
				_defaultNames[i] = featurePrefix + i;
			}
			this.AddRange(_defaultNames);
		}

		bool _skipAssert = false;
		protected override void OnCollectionChanging(CollectionItemEventArgs args)
		{
			// Any change other than Refresh is refused unless it comes through the index setters,
			// Reset or ReadXml, which raise _skipAssert.
			if( false == _skipAssert && args.Action != CollectionChangeAction.Refresh )
			{
				throw new SecureLicenseException( "E_DontAddFeatureNames", new object[] { args.Element } ); 
			}
			base.OnCollectionChanging (args);
		}

		public int FindLastCustomIndex()
		{
			// Returns the highest position whose name differs from its default, or -1 when all are
			// default.
			int index = _maxFlags-1;
			for (; index >= 0; --index)
			{
				if (this[index] != _defaultNames[index])
				{
					break;
				}
			}
			return index;
		}

		public void Reset()
		{
			_skipAssert = true;
			try
			{
				for (int i = 0; i < _defaultNames.Length; i++)
				{
					this[i] = _defaultNames[i];
				}
			}
			finally
			{
				_skipAssert = false;
			}
		}

		public override void WriteXml(XmlWriter writer, string collectionElementName, string itemElementName,
			string itemElementValueAttributeName, int startIndex, int countAfterIndex)
		{
			if (null == writer)
			{
				throw new System.ArgumentNullException("writer");
			}

			if (null == collectionElementName)
			{
				collectionElementName = "Features";
			}
			if (null == itemElementName)
			{
				itemElementName = "Feature";
			}
			if (null == itemElementValueAttributeName)
			{
				itemElementValueAttributeName = "name";
			}

			// -1 writes up to and including the last customized name. With all defaults that is 0
			// items and an empty collection element, which ReadXml reads back as all defaults.
			if (-1 == countAfterIndex)
			{
				countAfterIndex = FindLastCustomIndex() + 1;
			}
			if (-1 == countAfterIndex)
			{
				return;
			}

 			writer.WriteStartElement(collectionElementName);
			for (int i = startIndex; i < countAfterIndex; i++)
			{
				string item = this[i];
				// Semicolons are refused because "; " is the default separator of FormatFlags and
				// ParseFlags, and such a name would be split when parsed.
				if (-1 == item.IndexOf(';'))
				{
					writer.WriteStartElement(itemElementName);
					
					writer.WriteAttributeString(itemElementValueAttributeName, this[i]);
					writer.WriteEndElement();
				}
				else
				{
					throw new SecureLicenseException("E_FeatureNameCannotHaveSemiColons");
				}
			}
			writer.WriteEndElement();
		}


		public override bool ReadXml(XmlReader reader, string collectionElementName, string itemElementName,
			string itemElementValueAttributeName, bool clear)
		{
			if (null == reader)
			{
				throw new System.ArgumentNullException("reader");
			}
			if (null == collectionElementName)
			{
				collectionElementName = "Features";
			}
			if (null == itemElementName)
			{
				itemElementName = "Feature";
			}
			if (null == itemElementValueAttributeName)
			{
				itemElementValueAttributeName = "name";
			}
			if (clear)
			{
				this.Reset();
			}
			// Names fill positions from 0 in document order. Later positions keep their current
			// names, or defaults when clear is set. A missing attribute returns false with the
			// earlier names already replaced.
			int index = 0;
			reader.MoveToContent();
			// An empty element resets to defaults even when clear is false.
			if(reader.IsEmptyElement)
			{
				Reset();
				reader.Read();
				return true;
			}
			_skipAssert = true;
			try
			{
				reader.Read();
				while (!reader.EOF)
				{
					reader.MoveToContent();
					if (false == reader.IsStartElement())
					{
						reader.Read();
						break;
					}
					if (reader.Name == itemElementName)
					{
						string value = reader.GetAttribute(itemElementValueAttributeName);
						if (null == value)
						{
							return false;
						}
						this[index++] = value;
						reader.Skip();
					}
					else
					{
						reader.Skip();
					}
				}
			}
			finally
			{
				_skipAssert = false;
			}
			return true;
		}

		/// <summary>
		/// Convert an enum value to a string by using the feature names which have been 
		/// set into this collection.
		/// </summary>
		/// <param name="flagOrFlags">enum name to print out</param>
		/// <returns>Flags to string separated by semi-colon space</returns>
		public string FormatFlags(FeatureFlags flagOrFlags)
		{
			return FormatFlags(flagOrFlags, null);
		}

		/// <summary>
		/// Convert an enum value to a string by using the feature names which have been 
		/// set into this collection.
		/// </summary>
		/// <param name="flagOrFlags">enum name to print out</param>
		/// <param name="separator">what to use to separate flags; defaults to "; " (semi-colon space)</param>
		/// <returns>Flags to string separated by that string, if they are set.</returns>
		public string FormatFlags(FeatureFlags flagOrFlags, string separator)
		{
			return FormatFlags(flagOrFlags, separator, null);
		}

		/// <summary>
		/// Convert an enum value to a string by using the feature names which have been 
		/// set into this collection.
		/// </summary>
		/// <param name="flagOrFlags">enum name to print out</param>
		/// <param name="separator">what to use to separate flags; defaults to "; " (semi-colon space)</param>
		/// <param name="postfix">what if anything to postfix each flag with (this sits between the name and the separator)</param>
		/// <returns>Flags to string separated by that string, if they are set.</returns>
		public string FormatFlags(FeatureFlags flagOrFlags, string separator, string postfix)
		{
			if (null == separator)
			{
				separator = "; ";
			}
			StringBuilder sb = new StringBuilder();
			int value = (int)flagOrFlags;
			// Bits at or above _maxFlags are ignored. Example with default names: 5 (binary 101)
			// gives "Feature0; Feature2". A null postfix appends nothing.
			for (int i = 0; i < _maxFlags; i++)
			{
				if ((value & 0x1) == 0x1)
				{
					if (0 < sb.Length)
						sb.Append(separator);
					sb.Append(this[i]);
					sb.Append(postfix);
				}
				value >>= 1;
			}
			return sb.ToString();
		}

		/// <summary>
		/// Convert a string to a set of flags using the values in this feature name
		/// collection; The string should only contain the flags separated by 
		/// the splitter; e.g. "Enterprise; Servers; Desktops"
		/// </summary>
		/// <param name="str">String to convert to flags</param>
		/// <returns>The converted flag value (it is not directly set into this feature collection)</returns>
		public FeatureFlags ParseFlags(string str)
		{
			return ParseFlags(str, null);
		}

		/// <summary>
		/// Convert a string to a set of flags using the values in this feature name
		/// collection; The string should only contain the flags separated by 
		/// the splitter; e.g. "Enterprise; Servers; Desktops"
		/// </summary>
		/// <param name="str">String to convert to flags</param>
		/// <param name="splitter">string to use for splitting flags; defaults to "; "</param>
		/// <returns>The converted flag value (it is not directly set into this feature collection)</returns>
		public FeatureFlags ParseFlags(string str, string splitter)
		{
			FeatureFlags result = 0;
			if(null == str || 0 == str.Length)
			{
				return result;
			}
			if (null == splitter)
			{
				splitter = "; ";
			}
			// The splitter must match exactly, so "Feature0;Feature2" stays one piece and matches
			// nothing. Unknown names are ignored. Matching follows IndexOf, so case is ignored
			// unless CaseSensitive is set. Example: "Feature0; Feature2" gives 5.
			string[] strValues = str.Split( new string[]{ splitter }, System.StringSplitOptions.RemoveEmptyEntries );
			foreach (string value in strValues)
			{
				int index = IndexOf(value.Trim());
				if (-1 != index)
				{
					result |= (FeatureFlags)(1 << index);
				}
			}
			return result;
		}

	}
	#endregion
}
