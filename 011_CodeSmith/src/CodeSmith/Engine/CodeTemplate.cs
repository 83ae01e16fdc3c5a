using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using CodeSmith.Engine.Schema;

namespace CodeSmith.Engine
{
    /// <summary>
    /// The base class of every compiled template. The generated class overrides CreateChildControls
    /// (it adds the DelegateControl that runs the template's render method), SetPropertyDefaults,
    /// SetUnknownDirectiveAttributes and CodeTemplateInfo; the constructor applies the defaults and
    /// the attributes. Render validates the properties and writes the controls through Response,
    /// with this template as the current TemplateContext.
    /// </summary>
    public class CodeTemplate : Control, INotifyPropertyChanged
    {
        private readonly Dictionary<string, string> _templateAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, IDictionary<string, string>> _propertyAttributes = new Dictionary<string, IDictionary<string, string>>(StringComparer.OrdinalIgnoreCase);
        private bool _childControlsCreated;

        public CodeTemplate()
        {
            Response = new CodeTemplateWriter();
            Progress = new Progress();
            ContextData = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            ValidationErrors = new ValidationErrorCollection();

            SetPropertyDefaults();
            SetUnknownDirectiveAttributes();
        }

        #region Overridden by the generated class

        protected virtual void CreateChildControls()
        {
        }

        protected virtual void SetPropertyDefaults()
        {
        }

        protected virtual void SetUnknownDirectiveAttributes()
        {
        }

        [Browsable(false)]
        public virtual ICodeTemplateInfo CodeTemplateInfo
        {
            get { return null; }
        }

        #endregion

        #region State

        /// <summary>
        /// The writer the template's output goes through; Render adds its target to it for the
        /// time of the render, so indentation set here applies.
        /// </summary>
        [Browsable(false)]
        public CodeTemplateWriter Response { get; private set; }

        [Browsable(false)]
        public Progress Progress { get; private set; }

        /// <summary>
        /// Values the host hands to the template (SetContextData), and values the property
        /// serializers keep; a missing name reads as null.
        /// </summary>
        [Browsable(false)]
        public NameValueCollection ContextData { get; private set; }

        [Browsable(false)]
        public ValidationErrorCollection ValidationErrors { get; private set; }

        /// <summary>The attributes of the Template directive that the engine does not know.</summary>
        [Browsable(false)]
        public IDictionary<string, string> TemplateAttributes
        {
            get { return _templateAttributes; }
        }

        /// <summary>The attributes of each Property directive that the engine does not know, by property.</summary>
        [Browsable(false)]
        public IDictionary<string, IDictionary<string, string>> PropertyAttributes
        {
            get { return _propertyAttributes; }
        }

        public void SetContextData(NameValueCollection contextData)
        {
            if (contextData == null)
                return;

            foreach (string key in contextData.AllKeys)
                ContextData[key] = contextData[key];
        }

        protected void SetTemplateAttribute(string key, string value)
        {
            _templateAttributes[key] = value;
        }

        protected void SetPropertyAttribute(string propertyName, string key, string value)
        {
            IDictionary<string, string> attributes;
            if (!_propertyAttributes.TryGetValue(propertyName, out attributes))
                _propertyAttributes[propertyName] = attributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            attributes[key] = value;
        }

        #endregion

        #region Events

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>An output file was written or registered by the template.</summary>
        public event OutputRegisteredEventHandler OutputRegistered;

        /// <summary>An output file is about to be written; a handler may cancel it.</summary>
        public event OutputCancelEventHandler PreOutputWritten;

        /// <summary>The template registered a reference its output needs.</summary>
        public event EventHandler<ItemRegisteredEventArgs> ReferenceRegistered;

        /// <summary>Called by the generated property setters.</summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public void RegisterOutput(OutputFile outputFile)
        {
            OutputRegistered?.Invoke(this, new OutputRegisteredEventArgs(outputFile));
        }

        public void RegisterReference(string reference)
        {
            ReferenceRegistered?.Invoke(this, new ItemRegisteredEventArgs(reference));
        }

        #endregion

        #region Rendering

        protected void EnsureChildControls()
        {
            if (_childControlsCreated)
                return;

            _childControlsCreated = true;
            CreateChildControls();
        }

        /// <summary>
        /// Validates the properties (a missing required one throws CodeTemplateValidationException)
        /// and writes the output to the writer.
        /// </summary>
        public override void Render(TextWriter writer)
        {
            Validate();
            if (ValidationErrors.Count > 0)
                throw new CodeTemplateValidationException(new ValidationErrorCollection(ValidationErrors));

            using (TemplateContext.SetContext(this))
            {
                Response.AddTextWriter(writer);
                try
                {
                    EnsureChildControls();
                    RenderChildren(Response);
                    Response.Flush();
                }
                finally
                {
                    Response.RemoveTextWriter(writer);
                }
            }
        }

        public string RenderToString()
        {
            using (var writer = new StringWriter())
            {
                Render(writer);
                return writer.ToString();
            }
        }

        /// <summary>
        /// Renders, then writes the file in the template's encoding, unless a PreOutputWritten
        /// handler cancels; the written file is registered as an output. An existing file is
        /// replaced only with overwrite.
        /// </summary>
        public void RenderToFile(string path, bool overwrite)
        {
            var outputFile = new OutputFile(path);
            if (!overwrite && File.Exists(outputFile.OutputFileName))
                throw new IOException(string.Format("The file \"{0}\" already exists.", outputFile.OutputFileName));

            WriteOutput(outputFile, RenderToString());
        }

        /// <summary>
        /// Renders and writes the output merged by the strategy into the file's present content; a
        /// file that does not exist yet gets the output as it is.
        /// </summary>
        public void RenderToFile(string path, IMergeStrategy strategy)
        {
            var outputFile = new OutputFile(path);
            string output = RenderToString();
            if (File.Exists(outputFile.OutputFileName))
                output = strategy.Merge(new MergeContext(this, outputFile, File.ReadAllText(outputFile.OutputFileName), output));

            WriteOutput(outputFile, output);
        }

        private void WriteOutput(OutputFile outputFile, string output)
        {
            var args = new OutputCancelEventArgs(outputFile);
            PreOutputWritten?.Invoke(this, args);
            if (args.Cancel)
                return;

            File.WriteAllText(outputFile.OutputFileName, output, GetEncoding());
            RegisterOutput(outputFile);
        }

        /// <summary>
        /// The output file name: the template's file name without ".cst", with the extension of
        /// its target language when it has none of its own ("Order.cst" in C# gives "Order.cs").
        /// </summary>
        public virtual string GetFileName()
        {
            ICodeTemplateInfo info = CodeTemplateInfo;
            string name = info != null ? Path.GetFileNameWithoutExtension(info.FileName) : GetType().Name;
            if (Path.HasExtension(name))
                return name;

            switch ((info != null ? info.TargetLanguage : string.Empty).Trim().ToLowerInvariant())
            {
                case "c#": case "cs": case "csharp": return name + ".cs";
                case "vb": case "vb.net": case "visualbasic": return name + ".vb";
                case "sql": case "t-sql": return name + ".sql";
                case "xml": return name + ".xml";
                case "html": return name + ".html";
                case "javascript": case "js": return name + ".js";
                default: return name + ".txt";
            }
        }

        /// <summary>
        /// The encoding the Template directive names (Encoding or ResponseEncoding), else the
        /// Response's.
        /// </summary>
        public virtual Encoding GetEncoding()
        {
            ICodeTemplateInfo info = CodeTemplateInfo;
            if (info == null || string.IsNullOrEmpty(info.TemplateEncoding))
                return Response.Encoding;

            return Encoding.GetEncoding(info.TemplateEncoding);
        }

        #endregion

        #region Properties

        /// <summary>
        /// A property is required unless it is marked Optional or NotChecked; a required property
        /// that is null, or an empty string, is an error.
        /// </summary>
        public virtual void Validate()
        {
            ValidationErrors.Clear();

            // Validate runs before Render makes this template the current one, so a current
            // template here is the one rendering this as a sub-template.
            TemplateContext context = TemplateContext.Current;
            bool isSubTemplate = context != null && context.CodeTemplate != null && context.CodeTemplate != this;
            string filePath = CodeTemplateInfo != null ? CodeTemplateInfo.FullPath : null;
            string sourceFilePath = isSubTemplate && context.RootCodeTemplate.CodeTemplateInfo != null ? context.RootCodeTemplate.CodeTemplateInfo.FullPath : filePath;

            foreach (PropertyInfo property in GetTemplateProperties())
            {
                object value = property.GetValue(this, null);
                if (IsPropertyRequired(property) && (value == null || (value is string && ((string)value).Length == 0)))
                    ValidationErrors.Add(new PropertyRequiredValidationError(string.Format("Required property \"{0}\" is not set.", property.Name), property.Name) { FilePath = filePath, SourceFilePath = sourceFilePath, IsSubTemplate = isSubTemplate });
            }
        }

        public PropertyInfo GetPropertyInfo(string name, bool ignoreCase)
        {
            return GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | (ignoreCase ? BindingFlags.IgnoreCase : BindingFlags.Default));
        }

        public string GetPropertyDescription(PropertyInfo property)
        {
            var description = (DescriptionAttribute)Attribute.GetCustomAttribute(property, typeof(DescriptionAttribute));
            return description != null ? description.Description : string.Empty;
        }

        public bool IsPropertyRequired(PropertyInfo property)
        {
            if (Attribute.IsDefined(property, typeof(OptionalAttribute)) || Attribute.IsDefined(property, typeof(NotCheckedAttribute)))
                return false;

#pragma warning disable 618
            var option = (CodeTemplatePropertyAttribute)Attribute.GetCustomAttribute(property, typeof(CodeTemplatePropertyAttribute));
            return option == null || option.Value == CodeTemplatePropertyOption.Required;
#pragma warning restore 618
        }

        /// <summary>
        /// Called by the generated SetPropertyDefaults with the text of a Default attribute: the
        /// property's serializer parses it, else its type converter.
        /// </summary>
        protected void ParseDefaultValue(PropertyInfo property, string defaultValue)
        {
            IPropertySerializer serializer = GetPropertySerializer(property);
            if (serializer != null)
            {
                property.SetValue(this, serializer.ParseDefaultValue(GetSerializerContext(property, GetTemplateDirectory()), defaultValue), null);
                return;
            }

            TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
            if (converter.CanConvertFrom(typeof(string)))
                property.SetValue(this, converter.ConvertFromInvariantString(defaultValue), null);
        }

        /// <summary>
        /// Gives each property that names a PropertyRefresher the value its refresher computes.
        /// </summary>
        public void RefreshProperties()
        {
            foreach (PropertyInfo property in GetTemplateProperties())
            {
                var attribute = (PropertyRefresherAttribute)Attribute.GetCustomAttribute(property, typeof(PropertyRefresherAttribute));
                if (attribute == null)
                    continue;

                var refresher = (IPropertyRefresher)Activator.CreateInstance(attribute.RefresherType);
                var context = new PropertyRefresherContext { Instance = this, PropertyInfo = property, WorkingDirectory = GetTemplateDirectory(), PropertyValue = property.GetValue(this, null) };
                property.SetValue(this, refresher.Refresh(context), null);
            }
        }

        /// <summary>
        /// The values of the template's properties, by name: as they are, or in the stored form of
        /// the property's serializer, which RestorePropertiesFromHashtable loads again (so a value
        /// of a type the template compiles itself survives a recompile).
        /// </summary>
        public Hashtable SavePropertiesToHashtable()
        {
            var values = new Hashtable(StringComparer.OrdinalIgnoreCase);
            foreach (PropertyInfo property in GetTemplateProperties())
            {
                IPropertySerializer serializer = GetPropertySerializer(property);
                object value = property.GetValue(this, null);
                values[property.Name] = serializer != null ? serializer.SaveProperty(GetSerializerContext(property, GetTemplateDirectory()), value) : value;
            }

            return values;
        }

        /// <summary>
        /// Sets the named properties (names are matched ignoring case; others are skipped). A
        /// string given for a property of another type is converted, by the property's serializer
        /// or its type converter.
        /// </summary>
        public void RestorePropertiesFromHashtable(Hashtable values)
        {
            foreach (DictionaryEntry entry in values)
            {
                PropertyInfo property = GetPropertyInfo(Convert.ToString(entry.Key), true);
                if (property == null || !property.CanWrite)
                    continue;

                object value = entry.Value;
                IPropertySerializer serializer = GetPropertySerializer(property);
                if (serializer != null)
                    value = serializer.LoadProperty(GetSerializerContext(property, GetTemplateDirectory()), value);
                else if (value is string && property.PropertyType != typeof(string))
                    value = TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString((string)value);

                property.SetValue(this, value, null);
            }
        }

        /// <summary>
        /// The properties that have a value, as a property set of this template: a value its type
        /// converter writes as text is kept as text, any other (a list, say) as the XML its
        /// serializer, or the XmlSerializer, writes.
        /// </summary>
        public PropertySet SavePropertiesToPropertySet()
        {
            var propertySet = PropertySet.CreateInstance();
            if (CodeTemplateInfo != null)
                propertySet.Template = CodeTemplateInfo.FullPath;

            foreach (PropertyInfo property in GetTemplateProperties())
            {
                object value = property.GetValue(this, null);
                if (value != null)
                    propertySet.Properties.Add(ToProperty(property, value));
            }

            return propertySet;
        }

        public void RestorePropertiesFromPropertySet(PropertySet propertySet, string workingDirectory)
        {
            RestorePropertiesFromPropertySet(propertySet, workingDirectory, null);
        }

        /// <summary>
        /// Sets the properties the set names (unknown names are skipped), then the given values,
        /// which win.
        /// </summary>
        public void RestorePropertiesFromPropertySet(PropertySet propertySet, string workingDirectory, Hashtable values)
        {
            foreach (Property item in propertySet.Properties)
            {
                PropertyInfo property = GetPropertyInfo(item.Name, true);
                if (property != null && property.CanWrite)
                    property.SetValue(this, FromProperty(property, item, workingDirectory), null);
            }

            if (values != null)
                RestorePropertiesFromHashtable(values);
        }

        /// <summary>The properties as a project (.csp) with one property set, for this template.</summary>
        public string SavePropertiesToXml()
        {
            return CreateProject().SaveToString();
        }

        public void SavePropertiesToXmlFile(string path)
        {
            CreateProject().SaveFile(path);
        }

        /// <summary>
        /// Restores from a project's text (as SavePropertiesToXml writes it): its default
        /// properties, then its first property set. Any other element, such as a batch file's
        /// RenderJob or Table, gives its child elements as the properties of their names (the
        /// text, or the child elements of each). Relative paths in it resolve against
        /// workingDirectory.
        /// </summary>
        public void RestorePropertiesFromXml(string xml, string workingDirectory)
        {
            var document = new XmlDocument { XmlResolver = null };
            document.LoadXml(xml);
            if (document.DocumentElement.LocalName == "codeSmith")
            {
                RestorePropertiesFromProject(CodeSmithProject.LoadFromString(xml), workingDirectory);
                return;
            }

            var propertySet = PropertySet.CreateInstance();
            foreach (XmlElement element in document.DocumentElement.ChildNodes.OfType<XmlElement>())
            {
                List<XmlNode> children = element.ChildNodes.OfType<XmlElement>().Cast<XmlNode>().ToList();
                propertySet.Properties.Add(children.Count > 0 ? new Property { Name = element.LocalName, ChildNodes = children } : new Property(element.LocalName, element.InnerText));
            }

            RestorePropertiesFromPropertySet(propertySet, workingDirectory);
        }

        public void RestorePropertiesFromXmlFile(string path)
        {
            RestorePropertiesFromProject(CodeSmithProject.LoadFile(path), Path.GetDirectoryName(Path.GetFullPath(path)));
        }

        private CodeSmithProject CreateProject()
        {
            var project = CodeSmithProject.CreateInstance();
            project.PropertySets.Add(SavePropertiesToPropertySet());
            return project;
        }

        private void RestorePropertiesFromProject(CodeSmithProject project, string workingDirectory)
        {
            if (project.ShouldSerializeDefaultProperties())
                RestorePropertiesFromPropertySet(new PropertySet { Properties = project.DefaultProperties }, workingDirectory);

            if (project.PropertySets != null && project.PropertySets.Count > 0)
                RestorePropertiesFromPropertySet(project.PropertySets[0], workingDirectory);
        }

        /// <summary>
        /// The public read-write properties the template's own classes declare (not those of
        /// CodeTemplate), unless hidden from the property grid.
        /// </summary>
        private IEnumerable<PropertyInfo> GetTemplateProperties()
        {
            return GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                            .Where(property => property.DeclaringType.IsSubclassOf(typeof(CodeTemplate)) && property.CanRead && property.CanWrite
                                               && property.GetIndexParameters().Length == 0
                                               && !(Attribute.GetCustomAttribute(property, typeof(BrowsableAttribute)) is BrowsableAttribute browsable && !browsable.Browsable));
        }

        private string GetTemplateDirectory()
        {
            return CodeTemplateInfo != null ? CodeTemplateInfo.DirectoryName : string.Empty;
        }

        private static IPropertySerializer GetPropertySerializer(PropertyInfo property)
        {
            var attribute = (PropertySerializerAttribute)Attribute.GetCustomAttribute(property, typeof(PropertySerializerAttribute));
            return attribute != null ? (IPropertySerializer)Activator.CreateInstance(attribute.SerializerType) : null;
        }

        private PropertySerializerContext GetSerializerContext(PropertyInfo property, string workingDirectory)
        {
            return new PropertySerializerContext { Instance = this, PropertyInfo = property, WorkingDirectory = workingDirectory };
        }

        private Property ToProperty(PropertyInfo property, object value)
        {
            IPropertySerializer serializer = GetPropertySerializer(property);
            TypeConverter converter = TypeDescriptor.GetConverter(property.PropertyType);
            if (serializer == null && converter.CanConvertFrom(typeof(string)))
                return new Property(property.Name, converter.ConvertToInvariantString(value));

            var xml = new StringBuilder();
            using (XmlWriter writer = XmlWriter.Create(xml, new XmlWriterSettings { OmitXmlDeclaration = true }))
            {
                writer.WriteStartElement("property");
                if (serializer != null)
                    serializer.WritePropertyXml(GetSerializerContext(property, GetTemplateDirectory()), writer, value);
                else
                    new XmlSerializer(property.PropertyType).Serialize(writer, value);
                writer.WriteEndElement();
            }

            var document = new XmlDocument();
            document.LoadXml(xml.ToString());
            List<XmlNode> elements = document.DocumentElement.ChildNodes.OfType<XmlElement>().Cast<XmlNode>().ToList();

            return elements.Count > 0
                       ? new Property { Name = property.Name, ChildNodes = elements }
                       : new Property(property.Name, document.DocumentElement.InnerText);
        }

        private object FromProperty(PropertyInfo property, Property item, string workingDirectory)
        {
            IPropertySerializer serializer = GetPropertySerializer(property);
            if (serializer != null)
                return serializer.ReadPropertyXml(GetSerializerContext(property, workingDirectory), item.PropertyNode);

            if (item.IsComplexType)
                return new XmlSerializer(property.PropertyType).Deserialize(new XmlNodeReader(item.ChildNodes[0]));

            return TypeDescriptor.GetConverter(property.PropertyType).ConvertFromInvariantString(item.Value ?? string.Empty);
        }

        #endregion
    }
}
