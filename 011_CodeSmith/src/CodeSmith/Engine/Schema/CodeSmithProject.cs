/*
 * Holds a code generation project in memory and moves it to and from XML through one shared
 * XmlSerializer; it also defines the small DefaultTemplate element. Loading deserializes the XML,
 * can replace variable placeholders with their values by a text round trip in ReplaceVariables,
 * and then fills each property set's display text with UpdateDisplayNames. Saving first changes
 * this object itself: rooted paths are rewritten as relative, and properties equal to their
 * defaults are removed. It then serializes a clone in which InsertVariables has swapped known
 * values for variable placeholders. Clone is itself a save-and-reload round trip, so it runs the
 * same in-place path and default cleanup on the source project.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CodeSmith.Core.IO;
using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine.Schema
{
    [Serializable]
    [XmlType(Namespace = CodeSmithProject.DefaultNamespace)]
    [XmlRoot("codeSmith", Namespace = CodeSmithProject.DefaultNamespace, IsNullable = false)]
    public class CodeSmithProject : ObservableBase, ICloneable
    {
        /// <summary>
        /// Namespace URI that the mapped types are bound to; saving registers it as the default
        /// namespace, so elements are written without a prefix.
        /// </summary>
        public const string DefaultNamespace = "http://www.codesmithtools.com/schema/csp.xsd";

        /// <summary>
        /// Building an XmlSerializer is costly, so one instance is created on first use and shared;
        /// Lazy makes that one-time creation thread-safe by default.
        /// </summary>
        private static readonly Lazy<XmlSerializer> _serializer = new Lazy<XmlSerializer>(CreateSerializer);

        /// <summary>
        /// Starts as true to match the DefaultValue attribute, so a new project saves relative
        /// paths and the attribute is left out of the XML until it is set to false.
        /// </summary>
        private bool _useRelativePaths = true;
        private bool _stopOnError;
        private string _fileName;

        private SingleOutput _singleOutput;
        private DefaultTemplate _defaultTemplate;
        private VariableCollection _variables;
        private PropertyCollection _defaultProperties;

        private ObservableCollection<PropertySet> _propertySets;

        [DefaultValue(true)]
        [XmlAttribute("useRelativePaths")]
        public bool UseRelativePaths
        {
            get => _useRelativePaths;
        set
        {
            if (_useRelativePaths == value)
                return;

            _useRelativePaths = value;
            RaisePropertyChanged(nameof(UseRelativePaths));
        }
        }

        [XmlAttribute("stopOnError")]
        [DefaultValue(false)]
        public bool StopOnError
        {
            get => _stopOnError;
        set
        {
            if (_stopOnError == value)
                return;

            _stopOnError = value;
            RaisePropertyChanged(nameof(StopOnError));
        }
        }

        /// <summary>
        /// Not saved in the XML; loading sets it from the path that was read. It is the base folder
        /// for MakePathsRelative and the source of the PropertiesFile variables in
        /// ReplaceVariables.
        /// </summary>
        [XmlIgnore]
        public string FileName
        {
            get => _fileName;
        set
        {
            if (_fileName == value)
                return;

            _fileName = value;
            RaisePropertyChanged(nameof(FileName));
        }
        }

        [XmlElement("singleOutput")]
        public SingleOutput SingleOutput
        {
            get => _singleOutput;
        set
        {
            if (ReferenceEquals(_singleOutput, value))
                return;

            _singleOutput = value;
            RaisePropertyChanged(nameof(SingleOutput));
        }
        }

        /// <summary>
        /// True only when a single output exists, is enabled and has a path; UpdateDisplayNames and
        /// MakePathsRelative test this rather than the field alone.
        /// </summary>
        [XmlIgnore]
        public bool HasSingleOutput => _singleOutput != null && _singleOutput.Enabled && !string.IsNullOrEmpty(_singleOutput.Path);

        [XmlElement("defaultTemplate")]
        public DefaultTemplate DefaultTemplate
        {
            // Reading creates an empty template so callers can set Path without a null check; that
            // empty template is not written, because ShouldSerializeDefaultTemplate tests
            // HasDefaultTemplate, which needs a non-empty path.
            get
            {
                if (_defaultTemplate == null)
                {
                    _defaultTemplate = new DefaultTemplate();
                }

                return _defaultTemplate;
            }
            set
            {
                if (ReferenceEquals(_defaultTemplate, value))
                    return;

                _defaultTemplate = value;
                RaisePropertyChanged(nameof(DefaultTemplate));
            }
        }

        [XmlIgnore]
        public bool HasDefaultTemplate => _defaultTemplate != null && !string.IsNullOrEmpty(_defaultTemplate.Path);

        [XmlArrayItem("add", IsNullable = false)]
        [XmlArray("variables")]
        public VariableCollection Variables
        {
            get
            {
                if (_variables == null)
                {
                    _variables = new VariableCollection();
                }

                return _variables;
            }
            set
            {
                if (ReferenceEquals(_variables, value))
                    return;

                _variables = value;
                RaisePropertyChanged(nameof(Variables));
            }
        }

        [XmlArrayItem("property", IsNullable = false)]
        [XmlArray("defaultProperties")]
        public PropertyCollection DefaultProperties
        {
            get
            {
                if (_defaultProperties == null)
                {
                    _defaultProperties = new PropertyCollection();
                }

                return _defaultProperties;
            }
            set
            {
                if (ReferenceEquals(_defaultProperties, value))
                    return;

                _defaultProperties = value;
                RaisePropertyChanged(nameof(DefaultProperties));
            }
        }

        [XmlArray("propertySets")]
        [XmlArrayItem("propertySet", IsNullable = false)]
        public ObservableCollection<PropertySet> PropertySets
        {
            // A collection that is created here or assigned is hooked to OnPropertySetsChanged, so
            // adding, removing or moving a set refreshes every display name.
            get
            {
                if (_propertySets == null)
                {
                    _propertySets = new ObservableCollection<PropertySet>();
                    _propertySets.CollectionChanged += OnPropertySetsChanged;
                }

                return _propertySets;
            }
            set
            {
                if (ReferenceEquals(_propertySets, value))
                    return;

                _propertySets = value;
                _propertySets.CollectionChanged += OnPropertySetsChanged;
                RaisePropertyChanged(nameof(PropertySets));
            }
        }

        /// <summary>
        /// XmlSerializer calls a public ShouldSerializeX method to decide whether to write member
        /// X; these checks read the fields, so a collection that was never created or is empty is
        /// left out of the file rather than written as an empty element.
        /// </summary>
        public bool ShouldSerializePropertySets() => _propertySets?.Count > 0;

        public bool ShouldSerializeDefaultProperties() => _defaultProperties?.Count > 0;

        public bool ShouldSerializeVariables() => _variables?.Count > 0;

        public bool ShouldSerializeDefaultTemplate() => HasDefaultTemplate;

        /// <summary>
        /// A disabled single output is still written if it has a path, header or footer, so
        /// switching it off does not lose its settings on save; it is omitted only when it is null,
        /// or disabled with all three empty.
        /// </summary>
        public bool ShouldSerializeSingleOutput()
        {
            if (_singleOutput == null)
                return false;

            if (_singleOutput.Enabled)
                return true;

            return !string.IsNullOrEmpty(_singleOutput.Path) || !string.IsNullOrEmpty(_singleOutput.Header) || !string.IsNullOrEmpty(_singleOutput.Footer);
        }

        public static CodeSmithProject CreateInstance()
        {
            var csp = new CodeSmithProject { PropertySets = new ObservableCollection<PropertySet>() };
            csp.PropertySets.CollectionChanged += csp.OnPropertySetsChanged;

            return csp;
        }

        private void OnPropertySetsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            UpdateDisplayNames();
        }

        public void SaveFile(string fileName)
        {
            SaveFile(fileName, UseRelativePaths);
        }

        /// <summary>
        /// Changes this object before writing: rooted paths become relative (when relativePaths is
        /// true and FileName is set), and properties equal to their defaults are removed from the
        /// sets. The file is then written from a clone with placeholders inserted, so this object's
        /// property values keep their literal text, though new connection string variables are
        /// still added to its Variables.
        /// </summary>
        public void SaveFile(string fileName, bool relativePaths)
        {
            if (relativePaths)
                MakePathsRelative();

            RemoveDefaultProperties();

            var csp = InsertVariables(this);
			// File.Create truncates an existing file, and the UTF8 encoding writes a byte order
			// mark.
			using (var stream = File.Create(fileName))
			{
				using (var writer = new StreamWriter(stream, Encoding.UTF8))
				{
					var ns = new XmlSerializerNamespaces();
					// Mapping the empty prefix to the project namespace makes it the default xmlns
					// on the root, instead of a generated prefix, and stops the serializer adding
					// its own xsi and xsd declarations.
					ns.Add(string.Empty, DefaultNamespace);
					_serializer.Value.Serialize(writer, csp, ns);
				}
			}
        }

        public string SaveToString()
        {
            return SaveToString(true);
        }

        /// <summary>
        /// Passing false writes the literal values; Clone and ReplaceVariables use that so text
        /// already in the project stays as it is and no new variables are created. Like SaveFile,
        /// this also makes paths relative and strips default-valued properties on this object.
        /// </summary>
        public string SaveToString(bool applyVariables)
        {
            if (UseRelativePaths)
                MakePathsRelative();

            RemoveDefaultProperties();

            var csp = applyVariables ? InsertVariables(this) : this;
            using (var writer = new StringWriter())
            {
                // A StringWriter reports UTF-16, so the XML declaration in the returned text names
                // that encoding.
                var xmlWriter = new XmlTextWriter(writer)
                {
                    Formatting = Formatting.Indented
                };

                var ns = new XmlSerializerNamespaces();
                ns.Add(String.Empty, DefaultNamespace);
                _serializer.Value.Serialize(xmlWriter, csp, ns);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Does nothing without FileName, since there is then no folder to be relative to. The base
        /// is the directory of the full path, so a relative FileName is resolved against the
        /// current directory first; only rooted paths are converted, and relative ones are left as
        /// they are.
        /// </summary>
        public void MakePathsRelative()
        {
            if (string.IsNullOrEmpty(_fileName))
                return;

            string basePath = Path.GetDirectoryName(Path.GetFullPath(_fileName));

            // A disabled single output keeps its rooted path, because HasSingleOutput requires the
            // output to be enabled.
            if (HasSingleOutput && Path.IsPathRooted(_singleOutput.Path))
            {
                _singleOutput.Path = PathHelper.RelativePathTo(basePath, _singleOutput.Path);
            }

            if (HasDefaultTemplate && Path.IsPathRooted(_defaultTemplate.Path))
            {
                _defaultTemplate.Path = PathHelper.RelativePathTo(basePath, _defaultTemplate.Path);
            }

            // This loop reads through the getter, so the collection is created if missing.
            foreach (PropertySet propertySet in PropertySets)
            {
                if (!string.IsNullOrEmpty(propertySet.Output) && Path.IsPathRooted(propertySet.Output))
                {
                    propertySet.Output = PathHelper.RelativePathTo(basePath, propertySet.Output);
                }

                if (!string.IsNullOrEmpty(propertySet.Template) && Path.IsPathRooted(propertySet.Template))
                {
                    propertySet.Template = PathHelper.RelativePathTo(basePath, propertySet.Template);
                }
            }
        }

        public void UpdateDisplayNames()
        {
            // Trace for a set at index 2: when _name is null, Name returns Output, so a set with
            // output gen.cs shows gen.cs from the first branch. With no output and an enabled
            // single output at all.cs it shows [Single Output: 'all.cs' (2)]; with neither it
            // shows [Default Output (2)]. The last branch is reached only when the name was set to
            // an empty string, Output is set and there is no single output.
            for (int index = 0; index < PropertySets.Count; index++)
            {
                var propertySet = PropertySets[index];
                if (!string.IsNullOrEmpty(propertySet.Name))
                {
                    propertySet.DisplayName = propertySet.Name;
                }
                else if (HasSingleOutput)
                {
                    propertySet.DisplayName = string.Format("[Single Output: '{0}' ({1})]", SingleOutput.Path, index);
                }
                else if (string.IsNullOrEmpty(propertySet.Output))
                {
                    propertySet.DisplayName = string.Format("[Default Output ({0})]", index);
                }
                else
                {
                    propertySet.DisplayName = propertySet.Output;
                }

                // The default template's file name is used only when the set has no template of
                // its own; for example, a default path of T/Entity.cst shows [Default Template:
                // 'Entity.cst'].
                propertySet.DisplayTemplate = propertySet.Template;
                if (string.IsNullOrEmpty(propertySet.DisplayTemplate) && HasDefaultTemplate)
                {
                    propertySet.DisplayTemplate = string.Format("[Default Template: '{0}']", Path.GetFileName(DefaultTemplate.Path));
                }
            }
        }

        private void RemoveDefaultProperties()
        {
            // remove any properties set that are the same as the default property value
            if (_defaultProperties == null || _defaultProperties.Count < 1)
                return;

            // Default properties are keyed by name, and values are compared with ordinal string
            // equality, so a difference in case or whitespace keeps the property.
            var defaults = _defaultProperties.ToDictionary(p => p.Name);
            if (defaults.Count < 1)
                return;

            var removeList = new List<Property>();
            // Matches are collected first and removed after the inner loop, because removing from
            // a collection while enumerating it throws. For example, with a default Namespace of
            // Acme, a set holding Namespace=Acme loses that entry and one holding Namespace=Other
            // keeps it. Complex properties, which carry XML child nodes, are never compared and so
            // are kept.
            foreach (PropertySet propertySet in PropertySets)
            {
                removeList.Clear();
                foreach (Property property in propertySet.Properties)
                {
                    if (property.IsComplexType)
                        continue;

                    if (defaults.ContainsKey(property.Name) && defaults[property.Name].Value == property.Value)
                        removeList.Add(property);
                }

                foreach (Property removeProp in removeList)
                {
                    propertySet.Properties.Remove(removeProp);
                }
            }
        }

        /// <summary>
        /// Works on a clone, so the given project's property values are untouched, but both
        /// projects share one VariableCollection, so connection string variables created here are
        /// added to the original too. Variables are applied in collection order by plain substring
        /// replacement: a value C:/Out/Gen, with a variable whose value is C:/Out, becomes that
        /// variable's formatted key followed by /Gen. An earlier replacement can change what a
        /// later variable matches.
        /// </summary>
        public static CodeSmithProject InsertVariables(CodeSmithProject csp)
        {
            var newCsp = csp.Clone();
            var variables = csp.Variables;
            foreach (PropertySet propertySet in newCsp.PropertySets)
            {
                foreach (Property property in propertySet.Properties)
                {
                    if (property.IsComplexType)
                    {
                        foreach (XmlNode node in property.ChildNodes)
                        {
                            // pass variables by reference because we add variables inline to specific handle "connectionString"
                            InsertNodeVariable(node, variables);
                        }
                        continue;
                    }

                    if (!string.IsNullOrEmpty(property.Value))
                    {
                        foreach (Variable variable in variables)
                        {
                            property.Value = property.Value.Replace(variable.Value, variable.KeyFormated);
                        }
                    }
                }
            }

            csp.Variables = variables;
            newCsp.Variables = variables;

            return newCsp;
        }

        /// <summary>
        /// Walks a complex property's XML. A connectionString element has its whole text replaced
        /// by a variable key, and its children are not visited. Text nodes and element attributes
        /// get substring replacement by each variable in order, and the walk then recurses into all
        /// children.
        /// </summary>
        private static void InsertNodeVariable(XmlNode node, VariableCollection variables)
        {
            if (node.Name == "connectionString")
            {
                Variable variable;
                string connectionString = node.InnerText;

                // An existing variable with the same value is reused, so identical connection
                // strings share one key; otherwise the first free ConnectionStringN key is taken.
                // If ConnectionString1 exists, that key is tried first, the index moves to 2, the
                // loop finds the key taken and tries ConnectionString2, which is used if free.
                if (!variables.TryGetByValue(connectionString, out variable))
                {
                    int variableIndex = 1;
                    variable = new Variable
                    {
                        Key = "ConnectionString" + variableIndex++,
                        Value = connectionString
                    };

                    while (variables.Contains(variable.Key))
                        variable.Key = "ConnectionString" + variableIndex++;

                    variables.Add(variable);
                }
                node.InnerText = variable.KeyFormated;
                return;
            }

            if (node.NodeType == XmlNodeType.Text && node.Value != null)
            {
                foreach (Variable variable in variables)
                {
                    node.Value = node.Value.Replace(variable.Value, variable.KeyFormated);
                }
            }

            if (node.NodeType == XmlNodeType.Element && node.Attributes != null)
            {
                foreach (XmlAttribute attribute in node.Attributes)
                {
                    if (!string.IsNullOrEmpty(attribute.Value))
                    {
                        foreach (Variable variable in variables)
                        {
                            attribute.Value = attribute.Value.Replace(variable.Value, variable.KeyFormated);
                        }
                    }
                }
            }

            foreach (XmlNode xmlNode in node.ChildNodes)
            {
                InsertNodeVariable(xmlNode, variables);
            }
        }

        /// <summary>
        /// Turns placeholders back into values as text: the project is written without inserting
        /// variables, each formatted key in that XML is replaced by its variable's value, and the
        /// result is parsed into a new project. The same instance is returned when there are no
        /// variables. If defined, PropertiesFileDirectory and PropertiesFilePath are first
        /// overwritten from FileName, so they follow the file's current location.
        /// </summary>
        public static CodeSmithProject ReplaceVariables(CodeSmithProject csp)
        {
            if (csp.Variables == null || csp.Variables.Count == 0)
                return csp;

            var sb = new StringBuilder(csp.SaveToString(false));
            if (csp.Variables.Contains("PropertiesFileDirectory"))
            {
                csp.Variables["PropertiesFileDirectory"].Value = Path.GetDirectoryName(csp.FileName);
            }

            if (csp.Variables.Contains("PropertiesFilePath"))
            {
                csp.Variables["PropertiesFilePath"].Value = csp.FileName;
            }

            // A value here is escaped before it is substituted into XML, so markup characters
            // in it are kept as text.
            foreach (Variable variable in csp.Variables)
            {
                sb.Replace(variable.KeyFormated, SecurityElement.Escape(variable.Value));
            }

            // Parsing with replaceVariables false keeps the reload from running this method again;
            // FileName is not in the XML, so it is copied over.
            var newCsp = LoadFromString(sb.ToString(), false);
            newCsp.FileName = csp.FileName;

            return newCsp;
        }

        private static XmlSerializer CreateSerializer()
        {
            return new XmlSerializer(typeof(CodeSmithProject), DefaultNamespace);
        }

        public override string ToString()
        {
            return string.Format("FileName = '{0}'", FileName);
        }

        public static CodeSmithProject LoadFile(string fileName)
        {
            return LoadFile(fileName, true);
        }

        /// <summary>
        /// FileInfo.Length throws FileNotFoundException for a missing file. Files under five bytes
        /// give a blank project carrying only the file name, and no display names are computed for
        /// it.
        /// </summary>
        public static CodeSmithProject LoadFile(string fileName, bool replaceVariables)
        {
            var file = new FileInfo(fileName);

            // Handle zero length file.
            if (file.Length < 5)
            {
                return new CodeSmithProject { FileName = fileName };
            }

            CodeSmithProject csp;
            // The true argument lets the reader detect the encoding from a byte order mark; if the
            // serializer yields no project, null is returned before FileName is set.
            using (var sr = new StreamReader(fileName, true))
            {
                csp = _serializer.Value.Deserialize(sr) as CodeSmithProject;
                if (csp == null)
                    return null;

                csp.FileName = fileName;
            }

            // Placeholders are replaced only after FileName is set, because ReplaceVariables fills
            // the PropertiesFile variables from it; display names are then computed on the final
            // instance.
            var newCsp = replaceVariables ? ReplaceVariables(csp) : csp;
            if (newCsp != null)
                newCsp.UpdateDisplayNames();

            return newCsp;
        }

        public static CodeSmithProject LoadFromString(string xmlFragment)
        {
            return LoadFromString(xmlFragment, true);
        }

        public static CodeSmithProject LoadFromString(string xmlFragment, bool replaceVariables)
        {
            CodeSmithProject csp;
            using (var sr = new StringReader(xmlFragment))
            {
                // With XmlResolver set to null, the reader does not fetch external DTDs or
                // entities referenced by the text.
                var xrdr = new XmlTextReader(sr);
                xrdr.XmlResolver = null;
                csp = _serializer.Value.Deserialize(xrdr) as CodeSmithProject;
            }

            var newCsp = replaceVariables ? ReplaceVariables(csp) : csp;
            if (newCsp != null)
                newCsp.UpdateDisplayNames();

            return newCsp;
        }

        /// <summary>
        /// Deep copy made by writing to XML and reading it back, so only serialized state is
        /// copied; FileName is restored by hand, and the reload recomputes display names. Because
        /// SaveToString runs first, this project's rooted paths become relative (when
        /// UseRelativePaths and FileName allow it), and default-valued properties are removed from
        /// it.
        /// </summary>
        public CodeSmithProject Clone()
        {
            string xmlFragment = SaveToString(false);
            var newCsp = LoadFromString(xmlFragment, false);
            newCsp.FileName = FileName;

            return newCsp;
        }

        object ICloneable.Clone() => Clone();
    }

    /// <summary>
    /// Element naming the template used by property sets that have none of their own, as
    /// UpdateDisplayNames shows.
    /// </summary>
    [Serializable]
    [XmlType("defaultTemplate", Namespace = CodeSmithProject.DefaultNamespace)]
    public class DefaultTemplate : ObservableBase
    {
        private string _path;

        [XmlAttribute("path")]
        public string Path
        {
            get => _path;
        set
        {
            if (_path == value)
                return;

            _path = value;
            RaisePropertyChanged(nameof(Path));
        }
        }
    }
}
