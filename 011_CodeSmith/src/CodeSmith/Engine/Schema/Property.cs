/*
 * Represents one named template property that holds either a plain text value or, when it has no
 * text, arbitrary XML child elements captured through XmlAnyElement. A shared serializer, created
 * on first use, backs both the cached XML form that PropertyNode returns and the save-and-reload
 * copy made by Clone. PropertyCollection stores these entries keyed by name.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine.Schema
{
    [Serializable]
    [XmlType("property", Namespace = CodeSmithProject.DefaultNamespace)]
    [XmlRoot("property", Namespace = CodeSmithProject.DefaultNamespace, IsNullable = false)]
    [DebuggerDisplay("Name: {Name}, Value: {Value}")]
    public class Property : ObservableBase, ICloneable
    {
        /// <summary>
        /// Created lazily by PropertyNode or Clone and then shared by every instance.
        /// </summary>
        private static XmlSerializer _propertySerializer;
        private List<XmlNode> _childNodes;
        private string _name;
        private string _value;

        private XmlNode _propertyNode;

        public Property()
        {
        }

        public Property(string name, string value)
        {
            _name = name;
            _value = value;
        }

        /// <summary>
        /// Collects any child elements the serializer has no member for, which is how complex
        /// values are stored; IsComplexType counts a property as complex only when Value is null
        /// and this list is non-empty.
        /// </summary>
        [XmlAnyElement]
        public List<XmlNode> ChildNodes
        {
            get => _childNodes;
        set
        {
            if (ReferenceEquals(_childNodes, value))
                return;

            _childNodes = value;
            RaisePropertyChanged(nameof(ChildNodes));
        }
        }

        [XmlAttribute("name")]
        public string Name
        {
            get => _name;
        set
        {
            if (_name == value)
                return;

            _name = value;
            RaisePropertyChanged(nameof(Name));
        }
        }

        /// <summary>
        /// Mapped to the element's text, so a simple property is written as text inside its
        /// property element.
        /// </summary>
        [XmlText]
        public string Value
        {
            get => _value;
        set
        {
            if (_value == value)
                return;

            _value = value;
            RaisePropertyChanged(nameof(Value));
        }
        }

        [XmlIgnore]
        public XmlNode PropertyNode
        {
            // The node is built once, by serializing this property into a new XmlDocument and
            // keeping its root element; later edits to Name, Value or ChildNodes do not show in
            // the cached node.
            get
            {
                // load _proeprtyNode if it has not been loaded.
                if (_propertyNode == null)
                {
                    if (_propertySerializer == null)
                    {
                        _propertySerializer = new XmlSerializer(typeof(Property), CodeSmithProject.DefaultNamespace);
                    }
                    using (var memoryStream = new MemoryStream())
                    {
                        _propertySerializer.Serialize(memoryStream, this);
                        memoryStream.Position = 0;

                        var xmlDocument = new XmlDocument();
                        xmlDocument.Load(memoryStream);

                        _propertyNode = xmlDocument.DocumentElement;
                    }
                }

                return _propertyNode;
            }
        }

        [XmlIgnore]
        public bool IsComplexType => _value == null && _childNodes != null && _childNodes.Count > 0;

        /// <summary>
        /// Deep copy through a serialize and deserialize round trip, so the result has its own
        /// child nodes and no cached PropertyNode.
        /// </summary>
        public object Clone()
        {
            if (_propertySerializer == null)
            {
                _propertySerializer = new XmlSerializer(typeof(Property), CodeSmithProject.DefaultNamespace);
            }
            using (var memoryStream = new MemoryStream())
            {
                _propertySerializer.Serialize(memoryStream, this);
                memoryStream.Position = 0;

                return _propertySerializer.Deserialize(memoryStream);
            }
        }
    }

    /// <summary>
    /// Lookup is by Name, and adding a second property with the same name throws ArgumentException,
    /// as KeyedCollection does for duplicate keys.
    /// </summary>
    [Serializable]
    public class PropertyCollection : KeyedCollection<string, Property>
    {
        protected override string GetKeyForItem(Property item)
        {
            return item.Name;
        }
    }
}
