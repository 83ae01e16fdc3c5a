/*
 * A string-to-string dictionary that is either created empty in memory or loaded lazily from an
 * XML map file, with lookups that can fall back to a default value or to the key itself.
 * InnerDictionary builds the dictionary on first access, parsing the file when a file name was
 * given. Parsing also overwrites the case rule, description and key-fallback flag, so most members
 * force that load before they read or set those fields. Save and ToString write the same XML
 * layout back, and every collection interface member forwards to the inner dictionary.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CodeSmith.Engine;

namespace CodeSmith.Engine
{
    public class MapCollection : IDictionary<string, string>, System.Collections.IDictionary, System.Runtime.Serialization.ISerializable, System.Runtime.Serialization.IDeserializationCallback
    {
        /// <summary>
        /// Null for a file-backed map until something reads InnerDictionary.
        /// </summary>
        Dictionary<string, string> _innerDictionary;
        string _description;
        /// <summary>
        /// Set only by the file constructor; when true, each file item's value becomes the key and
        /// its key becomes the value.
        /// </summary>
        readonly bool _reversed;
        bool _returnKeyWhenNotFound;
        string _defaultValue;

        /// <summary>
        /// Built on first access. It is parsed from _fileName when one was given, otherwise it is
        /// created empty with the current case rule.
        /// </summary>
        protected Dictionary<string, string> InnerDictionary
        {
            get
            {
                if (_innerDictionary == null)
                {
                    if (String.IsNullOrEmpty(_fileName))
                        CreateInnerDictionary();
                    else
                        ParseFile(_fileName);
                }

                return _innerDictionary;
            }
        }

        /// <summary>
        /// Reads InnerDictionary only for its side effect of loading the file, so the fields that
        /// parsing overwrites are current before they are read or set.
        /// </summary>
        void EnsureInnerDictionary()
        {
            var count = InnerDictionary.Count;
        }

        public string FileName
        {
            get { return _fileName; }
        }

        string _fileName = String.Empty;

        /// <summary>
        /// The load matters here: for a file-backed map, the file's caseSensitive attribute
        /// replaces the initial true.
        /// </summary>
        public bool CaseSensitive
        {
            get
            {
                EnsureInnerDictionary();
                return _caseSensitive;
            }
        }

        /// <summary>
        /// Starts true; a file-backed map keeps that value only until the file is parsed.
        /// </summary>
        bool _caseSensitive = true;

        public string Description
        {
            get
            {
                EnsureInnerDictionary();
                return _description;
            }
            set
            {
                // Loading first keeps a value set now from being replaced later by the file's
                // description attribute.
                EnsureInnerDictionary();
                _description = value;
            }
        }

        public bool Reversed
        {
            get { return _reversed; }
        }

        public bool ReturnKeyWhenNotFound
        {
            get
            {
                EnsureInnerDictionary();
                return _returnKeyWhenNotFound;
            }
            // Forcing the load here keeps a value set before first access from being replaced when
            // the file is parsed.
            set
            {
                EnsureInnerDictionary();
                _returnKeyWhenNotFound = value;
            }
        }

        public string DefaultValue
        {
            get
            {
                EnsureInnerDictionary();
                return _defaultValue;
            }
            set
            {
                // No load is needed here because parsing never touches _defaultValue.
                _defaultValue = value;
            }
        }

        public MapCollection() : this(true) { }
        /// <summary>
        /// Creates the empty dictionary at once; FileName stays empty, so InnerDictionary never
        /// tries to parse.
        /// </summary>
        public MapCollection(bool caseSensitive)
        {
            _caseSensitive = caseSensitive;
            CreateInnerDictionary();
        }

        public MapCollection(string mapFileName) : this(mapFileName, false, null) { }
        public MapCollection(string mapFileName, bool reverse) : this(mapFileName, reverse, null) { }

        /// <summary>
        /// Only checks that the file exists and records the settings. Parsing waits until first
        /// access, so XML errors and duplicate keys surface then, not here.
        /// </summary>
        public MapCollection(string mapFileName, bool reverse, string defaultValue)
        {
            if (String.IsNullOrWhiteSpace(mapFileName) || !System.IO.File.Exists(mapFileName))
            {
                var message = $"Unable to locate the specified CodeSmith Generator Mapping file \"{mapFileName}\".";
                throw new ArgumentException(message, nameof(mapFileName));
            }

            _fileName = mapFileName;
            _reversed = reverse;
            _defaultValue = defaultValue;
        }

        void CreateInnerDictionary()
        {
            // Ordinal comparison, with or without case, follows _caseSensitive; during parsing
            // that value has already been read from the file.
            _innerDictionary = new Dictionary<string, string>(_caseSensitive ? StringComparer.Ordinal : StringComparer.OrdinalIgnoreCase);
        }

        void ParseFile(string mapFileName)
        {
            var settings = new System.Xml.XmlReaderSettings();
            settings.CloseInput = true;

            using (var reader = System.Xml.XmlReader.Create(mapFileName, settings))
            {
                ParseFile(reader);
            }
        }

        protected virtual void ParseFile(System.Xml.XmlReader reader)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            // The queries below all use the prefix bound to the map namespace, so elements outside
            // that namespace are not matched.
            var doc = new System.Xml.XPath.XPathDocument(reader);

            var navigator = doc.CreateNavigator();
            var ns = new System.Xml.XmlNamespaceManager(navigator.NameTable);
            ns.AddNamespace("d", "http://schemas.example/schema/csmap.xsd");

            var availableExpression = System.Xml.XPath.XPathExpression.Compile("string(/d:codeSmith/d:map/@description)", ns);
            // XPath string() gives an empty string for a missing attribute, so _description
            // becomes empty rather than null.
            _description = navigator.Evaluate(availableExpression) as string;

            var caseSensitiveExpression = System.Xml.XPath.XPathExpression.Compile("string(/d:codeSmith/d:map/@caseSensitive)", ns);
            string caseSensitive = navigator.Evaluate(caseSensitiveExpression) as string;

            // TryParse sets false on failure, so a missing or unparsable attribute makes the map
            // case-insensitive. For example, "True" parses to true and "yes" to false.
            bool.TryParse(caseSensitive, out _caseSensitive);

            var returnKeyWhenNotFoundExpression = System.Xml.XPath.XPathExpression.Compile("string(/d:codeSmith/d:map/@returnKeyWhenNotFound)", ns);
            string returnKeyWhenNotFound = navigator.Evaluate(returnKeyWhenNotFoundExpression) as string;

            // Same rule as above: any value other than true or false, in any letter case, leaves
            // the fallback off.
            bool.TryParse(returnKeyWhenNotFound, out _returnKeyWhenNotFound);

            // Created only after the attribute is read, so the new dictionary uses the file's case
            // rule.
            CreateInnerDictionary();

            var itemExpression = System.Xml.XPath.XPathExpression.Compile("/d:codeSmith/d:map/d:item", ns);
            var keyExpression = System.Xml.XPath.XPathExpression.Compile("string(d:key)", ns);
            var valueExpression = System.Xml.XPath.XPathExpression.Compile("string(d:value)", ns);

            System.Xml.XPath.XPathNodeIterator iterator = navigator.Select(itemExpression);
            while (iterator.MoveNext() && iterator.Current != null)
            {
                // string() yields an empty string, never null, for a missing key or value child,
                // so such an item is stored under or with the empty string. Add throws on a
                // repeated key, or on a repeated value when reversed.
                string key = iterator.Current.Evaluate(keyExpression) as string;
                string value = iterator.Current.Evaluate(valueExpression) as string;
                
                if (_reversed && value != null) 
                    _innerDictionary.Add(value, key);
                else if (key != null) 
                    _innerDictionary.Add(key, value);
            }

            sw.Stop();

            Logger.Log.Debug($"Parsed Map in {sw.Elapsed.TotalMilliseconds} ms");
        }

        System.Xml.XmlWriterSettings GetXmlWriterSettings()
        {
            return new System.Xml.XmlWriterSettings { Indent = true, IndentChars = "  ", Encoding = Encoding.UTF8 };
        }

        /// <summary>
        /// Records the file as FileName only after a successful write; the map is already loaded in
        /// memory, so later reads do not reparse it.
        /// </summary>
        public void Save(string mapFileName)
        {
            using (var xtw = System.Xml.XmlWriter.Create(mapFileName, GetXmlWriterSettings()))
            {
                Save(xtw);

                xtw.Flush();
                xtw.Close();
            }

            _fileName = mapFileName;
        }

        /// <summary>
        /// Reading CaseSensitive, ReturnKeyWhenNotFound and Description loads a file-backed map
        /// first. Entries are written as stored, so a reversed map writes its swapped pairs, and
        /// reading that file without reverse gives back the swapped orientation.
        /// </summary>
        public virtual void Save(System.Xml.XmlWriter writer)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();

            writer.WriteStartDocument();
            writer.WriteStartElement("codeSmith", "http://schemas.example/schema/csmap.xsd");
            writer.WriteStartElement("map");
            writer.WriteAttributeString("caseSensitive", CaseSensitive.ToString().ToLower());
            writer.WriteAttributeString("returnKeyWhenNotFound", ReturnKeyWhenNotFound.ToString().ToLower());

            if (!String.IsNullOrEmpty(Description))
                writer.WriteAttributeString("description", Description);

            foreach (KeyValuePair<string, string> entry in InnerDictionary)
            {
                writer.WriteStartElement("item");
                writer.WriteElementString("key", entry.Key);
                writer.WriteElementString("value", entry.Value);
                writer.WriteEndElement();
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
            writer.WriteEndDocument();

            sw.Stop();
        }

        /// <summary>
        /// The constructor throws ArgumentException when the file name is blank or the file does
        /// not exist.
        /// </summary>
        public static MapCollection Load(string mapFileName)
        {
            return new MapCollection(mapFileName);
        }

        public static MapCollection Load(string mapFileName, bool reverse)
        {
            return new MapCollection(mapFileName, reverse);
        }

        /// <summary>
        /// Produces the same XML as Save, built in memory; for a file-backed map this loads the
        /// file.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();
            var writer = System.Xml.XmlWriter.Create(builder, GetXmlWriterSettings());
            Save(writer);
            writer.Flush();

            return builder.ToString();
        }
        #region IDictionary<string,string> Members

        public void Add(string key, string value)
        {
            InnerDictionary.Add(key, value);
        }

        public bool ContainsKey(string key)
        {
            return InnerDictionary.ContainsKey(key);
        }

        public bool ContainsValue(string value)
        {
            return InnerDictionary.ContainsValue(value);
        }

        public Dictionary<string, string>.Enumerator GetEnumerator()
        {
            return InnerDictionary.GetEnumerator();
        }

        public ICollection<string> Keys
        {
            get { return InnerDictionary.Keys; }
        }

        public bool Remove(string key)
        {
            return InnerDictionary.Remove(key);
        }

        public bool TryGetValue(string key, out string value)
        {
            return InnerDictionary.TryGetValue(key, out value);
        }

        public ICollection<string> Values
        {
            get { return InnerDictionary.Values; }
        }

        public string this[string key]
        {
            // Fallback order: the stored value, then DefaultValue if it is not null, then the key
            // itself if ReturnKeyWhenNotFound is set, otherwise the dictionary's
            // KeyNotFoundException. For example, with no default and the flag on, this["int"] on a
            // map without "int" returns "int".
            get
            {
                if (InnerDictionary.ContainsKey(key))
                    return InnerDictionary[key];
                
                if (DefaultValue != null)
                    return DefaultValue;

                if (ReturnKeyWhenNotFound)
                    return key;

                return InnerDictionary[key];
            }
            // Adds or replaces, whereas Add throws when the key already exists.
            set { InnerDictionary[key] = value; }
        }

        public string this[string key, string defaultValue]
        {
            // A per-call fallback that ignores DefaultValue and ReturnKeyWhenNotFound.
            get
            {
                if (!InnerDictionary.ContainsKey(key))
                    return defaultValue;

                return InnerDictionary[key];
            }
        }

        #endregion

        #region ICollection<KeyValuePair<string,string>> Members

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return ((System.Collections.IEnumerable)InnerDictionary).GetEnumerator();
        }

        void System.Collections.ICollection.CopyTo(Array array, int index)
        {
            ((System.Collections.ICollection)InnerDictionary).CopyTo(array, index);
        }

        public int Count
        {
            get { return InnerDictionary.Count; }
        }

        bool System.Collections.ICollection.IsSynchronized
        {
            get { return ((System.Collections.ICollection)InnerDictionary).IsSynchronized; }
        }

        object System.Collections.ICollection.SyncRoot
        {
            get { return ((System.Collections.ICollection)InnerDictionary).SyncRoot; }
        }

        #endregion

        #region IDictionary Members

        void System.Collections.IDictionary.Add(object key, object value)
        {
            ((System.Collections.IDictionary)InnerDictionary).Add(key, value);
        }

        public void Clear()
        {
            InnerDictionary.Clear();
        }

        /// <summary>
        /// Copies the other map's entries into this one; an entry of the other map replaces one
        /// with the same key here.
        /// </summary>
        public void Merge(MapCollection map)
        {
            // Keys compare by this map's case rule. In a case-insensitive map, an entry "Int" from
            // the other map updates the value stored under an existing "int".
            foreach (KeyValuePair<string, string> entry in map)
                InnerDictionary[entry.Key] = entry.Value;
        }

        bool System.Collections.IDictionary.Contains(object key)
        {
            return ((System.Collections.IDictionary)InnerDictionary).Contains(key);
        }

        System.Collections.IDictionaryEnumerator System.Collections.IDictionary.GetEnumerator()
        {
            return ((System.Collections.IDictionary)InnerDictionary).GetEnumerator();
        }

        bool System.Collections.IDictionary.IsFixedSize
        {
            get { return ((System.Collections.IDictionary)InnerDictionary).IsFixedSize; }
        }

        bool System.Collections.IDictionary.IsReadOnly
        {
            get { return ((System.Collections.IDictionary)InnerDictionary).IsReadOnly; }
        }

        System.Collections.ICollection System.Collections.IDictionary.Keys
        {
            get { return ((System.Collections.IDictionary)InnerDictionary).Keys; }
        }

        void System.Collections.IDictionary.Remove(object key)
        {
            ((System.Collections.IDictionary)InnerDictionary).Remove(key);
        }

        System.Collections.ICollection System.Collections.IDictionary.Values
        {
            get { return ((System.Collections.IDictionary)InnerDictionary).Values; }
        }

        object System.Collections.IDictionary.this[object key]
        {
            get
            {
                return ((System.Collections.IDictionary)InnerDictionary)[key];
            }
            set
            {
                ((System.Collections.IDictionary)InnerDictionary)[key] = value;
            }
        }

        #endregion

        public void OnDeserialization(object sender)
        {
            // Serialization covers only the inner dictionary's entries; _fileName, _description,
            // _defaultValue and the flags are not part of it.
            InnerDictionary.OnDeserialization(sender);
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            InnerDictionary.GetObjectData(info, context);
        }

        void ICollection<KeyValuePair<string, string>>.Add(KeyValuePair<string, string> item)
        {
            ((ICollection<KeyValuePair<string, string>>)InnerDictionary).Add(item);
        }

        bool ICollection<KeyValuePair<string, string>>.Contains(KeyValuePair<string, string> item)
        {
            return ((ICollection<KeyValuePair<string, string>>)InnerDictionary).Contains(item);
        }

        void ICollection<KeyValuePair<string, string>>.CopyTo(KeyValuePair<string, string>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<string, string>>)InnerDictionary).CopyTo(array, arrayIndex);
        }

        bool ICollection<KeyValuePair<string, string>>.IsReadOnly
        {
            get { return ((ICollection<KeyValuePair<string, string>>)InnerDictionary).IsReadOnly; }
        }

        bool ICollection<KeyValuePair<string, string>>.Remove(KeyValuePair<string, string> item)
        {
            return ((ICollection<KeyValuePair<string, string>>)InnerDictionary).Remove(item);
        }

        System.Collections.Generic.IEnumerator<KeyValuePair<string, string>> System.Collections.Generic.IEnumerable<KeyValuePair<string, string>>.GetEnumerator()
        {
            return ((System.Collections.Generic.IEnumerable<KeyValuePair<string, string>>)InnerDictionary).GetEnumerator();
        }
    }
}
