/*
 * Keeps one display name per feature bit, indexed by bit position, and converts between
 * FeatureFlags values and separator-joined name lists. The constructor fills every slot with a
 * prefix-plus-number default, and those defaults stay in _defaultNames so Reset,
 * GetLastNonDefaultIndex and the null case of the flag indexer can restore or compare against
 * them. Changes go through only while _skipAssert is raised, which the indexers and the XML reader
 * do around their writes and clear in finally blocks. WriteToXml saves names up to the last
 * customised one, and ReadFromXml refills slots in order.
 */
using System;
using System.ComponentModel;
using System.Text;
using System.Collections.Specialized;
using System.Xml;

namespace ZaltaVex.Licensing.v5
{
    [Serializable]
    internal class FeatureNamesCollection : StringCollection
    {
        /// <summary>
        /// Default name for each slot, kept apart from the live list so customised names can be
        /// detected and undone.
        /// </summary>
        readonly string[] _defaultNames;
        int _maxFlags;
        /// <summary>
        /// Raised only for the span of an internal write; while it is false, OnChanging rejects
        /// every change except a Refresh.
        /// </summary>
        bool _skipAssert;

        public string this[FeatureFlags flag]
        {
            get
            {
                return base[MapFlagIndex(flag)];
            }
            set
            {
                _skipAssert = true;
                try
                {
                    int index = MapFlagIndex(flag);
                    // Assigning null restores the slot's default name instead of storing null.
                    base[index] = value ?? _defaultNames[index];
                }
                finally
                {
                    _skipAssert = false;
                }
            }
        }

        /// <summary>
        /// Returns the zero-based position of the highest set bit by shifting the value right until
        /// it reaches zero. For 0x8 the loop runs four times (8, 4, 2, 1), giving 3; a combined
        /// value such as 0x5 maps to its highest bit, 2; for None the loop does not run and -1 is
        /// returned.
        /// </summary>
        private int MapFlagIndex(FeatureFlags flag)
        {
            int index = -1;
            // The cast to uint makes the shift logical, so a flag with the top bit set still ends
            // the loop after 32 steps instead of shifting in sign bits forever.
            for (uint i = unchecked((uint)flag); i != 0; i = i >> 1)
            {
                index++;
            }

            if (index > _maxFlags)
                throw new ArgumentOutOfRangeException("flag");

            return index;
        }

        /// <summary>
        /// Hides the base int indexer so positional writes also raise _skipAssert; without it, a
        /// write by index would be refused by OnChanging.
        /// </summary>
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

        public FeatureNamesCollection() : this(-1, null)
        {
        }

        public FeatureNamesCollection(int maxFlags, string featurePrefix)
        {
            // -1 comes from the parameterless constructor and selects 31 slots.
            if (maxFlags == -1)
                maxFlags = 31;

            if (maxFlags > 31)
                throw new ArgumentOutOfRangeException("maxFlags");

            _maxFlags = maxFlags;

            if (featurePrefix == null)
                featurePrefix = "Feature";

            _defaultNames = new string[maxFlags];
            // With prefix "Feature" and maxFlags 3, the defaults are Feature0, Feature1 and
            // Feature2.
            for (int i = 0; i < maxFlags; i++)
                _defaultNames[i] = featurePrefix + i;

            AddRange(_defaultNames);
        }

        protected override void OnChanging(CollectionEventArgs e)
        {
            // Any change raised while _skipAssert is false, other than a Refresh, throws, so
            // callers cannot add or remove names directly.
            if (!_skipAssert && (e.Action != CollectionChangeAction.Refresh))
                throw new SecureLicenseException("E_DontAddFeatureNames", e.Element);

            base.OnChanging(e);
        }

        /// <summary>
        /// Scans from the top slot down and returns the first slot whose name differs from its
        /// default, or -1 when every name is a default.
        /// </summary>
        public int GetLastNonDefaultIndex()
        {
            for (int i = _maxFlags - 1; i >= 0; i--)
            {
                if (this[i] != _defaultNames[i])
                    return i;
            }

            return -1;
        }

        public void Reset()
        {
            _skipAssert = true;
            try
            {
                for (int i = 0; i < _defaultNames.Length; i++)
                    this[i] = _defaultNames[i];
            }
            finally
            {
                _skipAssert = false;
            }
        }

        public override void WriteToXml(System.Xml.XmlWriter writer, string collectionName, string itemName, string attributeName, int index, int count)
        {
            if ( writer == null )
                throw new ArgumentNullException ( "writer" );

            if ( collectionName == null )
                collectionName = "Features";

            if ( itemName == null )
                itemName = "Feature";

            if ( attributeName == null )
                attributeName = "name";

            // -1 means "up to the last customised name": with only slot 2 customised, slots 0 to 2
            // are written; with none customised, count becomes 0 and an empty collection element
            // is written.
            if ( count == -1 )
                count = GetLastNonDefaultIndex() + 1;

            if ( count == -1 )
                return;

            writer.WriteStartElement(collectionName);
            
            // count acts as an exclusive end position, not a number of items from index: index 2
            // with count 5 writes slots 2, 3 and 4.
            for (int i = index; i < count; i++)
            {
                string feature = this[i];
                // A name holding ';' is refused because the default "; " separator of
                // MakeFeatureList and ParseFeatureList would split it apart.
                if (feature.IndexOf(';') > -1)
                    throw new SecureLicenseException("E_FeatureNameCannotHaveSemiColons");
                    
                writer.WriteStartElement(itemName);
                writer.WriteAttributeString(attributeName, this[i]);
                writer.WriteEndElement();
            }
            
            writer.WriteEndElement();
        }

        public override bool ReadFromXml(XmlReader reader, string collectionName, string itemName, string attributeName, bool clear)
        {
            if ( reader == null )
                throw new ArgumentNullException ( "reader" );

            if ( collectionName == null )
                collectionName = "Features";

            if ( itemName == null )
                itemName = "Feature";

            if ( attributeName == null )
                attributeName = "name";

            if ( clear )
                Reset ();

            int i = 0;
            reader.MoveToContent();
            // An empty collection element resets every name to its default, whatever clear was.
            if (reader.IsEmptyElement)
            {
                this.Reset();
                reader.Read();
                return true;
            }

            _skipAssert = true;
            try
            {
                // Item elements fill slots in document order starting at 0, other elements are
                // skipped, and the first end tag, the collection's own, is consumed and ends the
                // loop.
                reader.Read();
                while (!reader.EOF)
                {
                    reader.MoveToContent();
                    if (reader.IsStartElement())
                    {
                        if (reader.Name == itemName)
                        {
                            string name = reader.GetAttribute(attributeName);
                            // An item without the attribute stops reading and reports failure;
                            // names already read stay in place.
                            if (name == null)
                                return false;

                            this[i++] = name;
                            reader.Skip();
                        }
                        else
                        {
                            reader.Skip();
                        }
                    }
                    else
                    {
                        reader.Read();
                        break;
                    }
                }
            }
            finally
            {
                _skipAssert = false;
            }

            return true;
        }

        public string MakeFeatureList(FeatureFlags flags)
        {
            return MakeFeatureList(flags, null);
        }

        public string MakeFeatureList(FeatureFlags flags, string separator)
        {
            return MakeFeatureList(flags, separator, null);
        }

        /// <summary>
        /// Tests the low bit and shifts right once per slot, appending the slot's name and suffix
        /// for each set bit. Flags 0x5 with default names and separator give "Feature0; Feature2";
        /// a null suffix appends nothing.
        /// </summary>
        public string MakeFeatureList(FeatureFlags flags, string separator, string suffix)
        {
            if (separator == null)
                separator = "; ";

            var list = new StringBuilder();

            int val = (int)flags;
            for (int i = 0; i < _maxFlags; i++)
            {
                // check the last bit to see if it is set
                if ((val & 0x01) == 1)
                {
                    if (list.Length > 0)
                        list.Append(separator);

                    list.Append(this[i]);
                    list.Append(suffix);
                }

                // next flag
                val = val >> 1;
            }

            return list.ToString();
        }

        public FeatureFlags ParseFeatureList(string list)
        {
            return ParseFeatureList(list, null);
        }

        public FeatureFlags ParseFeatureList(string list, string separator)
        {
            FeatureFlags flags = FeatureFlags.None;
            if (list == null || list.Length == 0)
                return flags;

            if (separator == null)
                separator = "; ";

            string[] items = list.Split(new string[] { separator }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string item in items)
            {
                // Each piece is trimmed and looked up by exact name, the first matching slot sets
                // its bit, and unknown names are ignored, so "Feature0; Feature2" yields 0x5.
                int index = IndexOf(item.Trim());
                if (index != -1)
                    flags |= (FeatureFlags)((int)1 << index);
            }

            return flags;
        }
    }
}
