/*
 * Models one generation job in a project: the template to run, the output path, merge settings, an
 * enabled flag and the property values passed to the template. Name falls back to Output when it
 * is unset. DisplayName and DisplayTemplate are unsaved labels that
 * CodeSmithProject.UpdateDisplayNames fills in, and when empty they fall back to the name and
 * template fields. A static serializer, created on first use, is shared by Deserializer, which
 * reads one propertySet element from a string, and by ToString, which writes the set back as
 * compact XML.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine.Schema
{
    [Serializable]
    [XmlType("propertySet", Namespace = CodeSmithProject.DefaultNamespace)]
    [XmlRoot("propertySet", Namespace = CodeSmithProject.DefaultNamespace, IsNullable = false)]
    [DebuggerDisplay("Name: {Name}")]
    public class PropertySet : ObservableBase
    {
        /// <summary>
        /// Shared by all instances and built lazily by Deserializer or ToString.
        /// </summary>
        private static XmlSerializer _propertySetSerializer;

        private PropertyCollection _properties;

        private string _output;
        private string _template;
        private string _mergeType;
        private string _mergeInit;

        private string _name;
        private string _displayName;
        private string _displayTemplate;
        private bool _enabled = true;

        /// <summary>
        /// XmlElement on a collection writes each property as a direct property child of the set,
        /// with no wrapper element.
        /// </summary>
        [XmlElement("property")]
        public PropertyCollection Properties
        {
            get
            {
                if (_properties == null)
                {
                    _properties = new PropertyCollection();
                }

                return _properties;
            }
            set
            {
                if (ReferenceEquals(_properties, value))
                    return;

                _properties = value;
                RaisePropertyChanged(nameof(Properties));
            }
        }

        [XmlAttribute("name")]
        public string Name
        {
            // The getter falls back to Output, and the serializer reads the getter, so a set with
            // no name but an output is saved with name equal to its output and loads back with
            // that name set explicitly. The setter compares against the stored field, not the
            // fallback.
            get => _name ?? _output;
        set
        {
            if (_name == value)
                return;

            _name = value;
            RaisePropertyChanged(nameof(Name));
        }
        }

        /// <summary>
        /// Sets start enabled, and with DefaultValue true the attribute is written only for a
        /// disabled set.
        /// </summary>
        [DefaultValue(true)]
        [XmlAttribute("enabled")]
        public bool Enabled
        {
            get => _enabled;
        set
        {
            if (_enabled == value)
                return;

            _enabled = value;
            RaisePropertyChanged(nameof(Enabled));
        }
        }

        [XmlAttribute("output")]
        public string Output
        {
            get => _output;
        set
        {
            if (_output == value)
                return;

            _output = value;
            RaisePropertyChanged(nameof(Output));
        }
        }

        [XmlAttribute("template")]
        public string Template
        {
            get => _template;
        set
        {
            if (_template == value)
                return;

            _template = value;
            RaisePropertyChanged(nameof(Template));
        }
        }

        [XmlAttribute("mergeType")]
        public string MergeType
        {
            get => _mergeType;
        set
        {
            if (_mergeType == value)
                return;

            _mergeType = value;
            RaisePropertyChanged(nameof(MergeType));
        }
        }

        [XmlAttribute("mergeInit")]
        public string MergeInit
        {
            get => _mergeInit;
        set
        {
            if (_mergeInit == value)
                return;

            _mergeInit = value;
            RaisePropertyChanged(nameof(MergeInit));
        }
        }

        [XmlIgnore]
        public string DisplayName
        {
            // Falls back to the stored name field, not to the Name getter, so with no display name
            // and no explicit name this returns null even when Output is set.
            get => string.IsNullOrEmpty(_displayName) ? _name : _displayName;
        set
        {
            if (_displayName == value)
                return;

            _displayName = value;
            RaisePropertyChanged(nameof(DisplayName));
        }
        }

        [XmlIgnore]
        public string DisplayTemplate
        {
            get => string.IsNullOrEmpty(_displayTemplate) ? _template : _displayTemplate;
        set
        {
            if (_displayTemplate == value)
                return;

            _displayTemplate = value;
            RaisePropertyChanged(nameof(DisplayTemplate));
        }
        }

        public static PropertySet CreateInstance()
        {
            // The collection is assigned explicitly, but ShouldSerializeProperties still leaves it
            // out of the XML while it has no entries.
            return new PropertySet { Properties = new PropertyCollection() };
        }

        /// <summary>
        /// Called by XmlSerializer so that an empty or never-created property list is not written.
        /// </summary>
        public bool ShouldSerializeProperties() => _properties != null && _properties.Count > 0;

        public static PropertySet Deserializer(string xmlFragment)
        {
            if (_propertySetSerializer == null)
            {
                _propertySetSerializer = new XmlSerializer(typeof(PropertySet), CodeSmithProject.DefaultNamespace);
            }

            // create a namespace table and add emtpy namespace
            var nt = new NameTable();
            // Mapping the empty prefix to the project namespace lets a bare propertySet element
            // with no xmlns be read as if it were declared in that namespace.
            var nsmgr = new XmlNamespaceManager(nt);
            nsmgr.AddNamespace(string.Empty, CodeSmithProject.DefaultNamespace);

            // Create the XmlParserContext.
            var context = new XmlParserContext(null, nsmgr, null, XmlSpace.Default);

            // Create the reader.
            var reader = new XmlTextReader(xmlFragment, XmlNodeType.Element, context);
            // Reading in element fragment mode accepts text that is not a full document, so no XML
            // declaration is needed; with XmlResolver null, no external DTDs or entities are
            // fetched.
            reader.XmlResolver = null;
            var property = (PropertySet)_propertySetSerializer.Deserialize(reader);

            return property;
        }

        public override string ToString()
        {
            if (_propertySetSerializer == null)
            {
                _propertySetSerializer = new XmlSerializer(typeof(PropertySet), CodeSmithProject.DefaultNamespace);
            }
            using (var writer = new StringWriter())
            {
                var xmlWriter = new XmlTextWriter(writer);
                xmlWriter.Formatting = Formatting.None;
                // Writing an empty raw string moves the writer past its start state, so the
                // serializer writes no XML declaration; with Formatting None, the string starts
                // directly with the propertySet element on a single line.
                xmlWriter.WriteRaw(string.Empty);
                var ns = new XmlSerializerNamespaces();
                // The default namespace mapping keeps elements unprefixed, the same form that
                // Deserializer reads back.
                ns.Add(string.Empty, CodeSmithProject.DefaultNamespace);
                _propertySetSerializer.Serialize(xmlWriter, this, ns);

                return writer.ToString();
            }
        }
    }
}
