/*
 * Builds the CodeDOM tree for the class that a template compiles into. InitializeGeneratedClass
 * runs first: it creates or reuses the compile unit and namespace, declares the class, and stores
 * the SetPropertyDefaults, SetUnknownDirectiveAttributes, CreateChildControls and render methods
 * on the CodeGenContext. The Add* helpers run after it, adding a backing field and a property to
 * that class for each declared property and appending statements to those stored methods. The two
 * template-info helpers add a CodeTemplateInfo override, a constant GetHashCode and a nested
 * RuntimeCodeTemplateInfo type that holds values read at generation time.
 */
using System;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.CodeDom;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Xml;
using CodeSmith.Core.Extensions;
using CodeSmith.Engine;
using CodeSmith.Engine.Compiler;
using CodeSmith.Engine.Processors;
using CodeSmith.Engine.Utility;
using PropertyInfo = CodeSmith.Engine.Processors.PropertyInfo;

namespace CodeSmith.Engine.CodeGen
{
    /// <summary>
    /// Holds no state of its own; every helper writes into CodeDOM objects owned by the
    /// CodeGenContext or CodeTypeDeclaration it is given.
    /// </summary>
    static class CodeDomUtil
    {
        /// <summary>
        /// Emits a private backing field and a public get/set property for one property directive.
        /// It also appends a default-value statement and any user attribute statements to the
        /// context's hook methods, so InitializeGeneratedClass must already have run on this
        /// context.
        /// </summary>
        internal static void AddPropertyMember(CodeGenContext codeGenContext, PropertyInfo propertyInfo)
        {
            // Lowercases only the first character and prefixes an underscore, so "TableName"
            // becomes "_tableName"; an empty name makes Substring throw
            // ArgumentOutOfRangeException.
            string fieldName = string.Format("_{0}{1}", propertyInfo.Name.Substring(0, 1).ToLower(), propertyInfo.Name.Substring(1));

            CodeMemberField field = new CodeMemberField();
            // The type name is passed through as written, so any type the template names must
            // resolve when the generated code is compiled.
            field.Type = new CodeTypeReference(propertyInfo.TypeName);
            field.Name = fieldName;
            field.Attributes = MemberAttributes.Private;

            if (codeGenContext.LinePragmas && propertyInfo.LinePragma != null)
                field.LinePragma = propertyInfo.LinePragma;

            // Without a default value, SetPropertyDefaults gets no statement for this property and
            // the field keeps its CLR default.
            if (!string.IsNullOrEmpty(propertyInfo.DefaultValue))
            {
                // Generates this.ParseDefaultValue(this.GetType().GetProperty("Name"), "text"), so
                // the default text is converted to the property type when the generated class
                // runs, not here.
                var setPropertyDefaultsExpression = new CodeExpressionStatement(new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(), "ParseDefaultValue",
                    new CodeMethodInvokeExpression(
                        new CodeMethodInvokeExpression(
                            new CodeThisReferenceExpression(), "GetType"), "GetProperty",
                        new CodePrimitiveExpression(propertyInfo.Name)), new CodePrimitiveExpression(propertyInfo.DefaultValue)));

                if (codeGenContext.LinePragmas && propertyInfo.LinePragma != null)
                    setPropertyDefaultsExpression.LinePragma = propertyInfo.LinePragma;

                // Relies on SetPropertyDefaultsMethod having been created by
                // InitializeGeneratedClass; a null method here would throw.
                codeGenContext.SetPropertyDefaultsMethod.Statements.Add(setPropertyDefaultsExpression);
            }

            // Attributes the directive did not recognise become SetPropertyAttribute calls in
            // SetUnknownDirectiveAttributes, keyed by this property's name.
            AddProperyInfoAttributes(codeGenContext, propertyInfo);

            codeGenContext.TypeDeclaration.Members.Add(field);

            CodeMemberProperty define = new CodeMemberProperty();
            define.Name = propertyInfo.Name;
            define.Type = new CodeTypeReference(propertyInfo.TypeName);
            define.HasGet = true;
            define.HasSet = true;
            // Public plus Final makes the generated property non-virtual.
            define.Attributes = MemberAttributes.Public | MemberAttributes.Final;

            // Emitted only when the directive marks the property optional; otherwise no Optional
            // attribute is added.
            if (propertyInfo.Optional)
                define.CustomAttributes.Add(new CodeAttributeDeclaration("CodeSmith.Engine.Optional"));

            if (!string.IsNullOrEmpty(propertyInfo.Category))
                define.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Category",
                                                                        new CodeAttributeArgument(new CodePrimitiveExpression(propertyInfo.Category))));

            if (!string.IsNullOrEmpty(propertyInfo.Description))
            {
                // The description is used twice: as an XML doc summary on the property and as a
                // DescriptionAttribute that property grids can show.
                define.Comments.Add(new CodeCommentStatement(string.Format("<summary>{0}</summary>", propertyInfo.Description), true));
                define.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Description",
                                                                         new CodeAttributeArgument(new CodePrimitiveExpression(propertyInfo.Description))));
            }

            if (!string.IsNullOrEmpty(propertyInfo.Editor))
            {
                // When no editor base type is given, UITypeEditor is used as the second editor
                // argument. Both names go through GetTypeOfExpression, which drops any assembly
                // part after a comma.
                var editorBase = GetTypeOfExpression(string.IsNullOrWhiteSpace(propertyInfo.EditorBase) ? "System.Drawing.Design.UITypeEditor" : propertyInfo.EditorBase);
                var editor = GetTypeOfExpression(propertyInfo.Editor);

                // The editor type goes first and its base second, matching the argument order of
                // EditorAttribute(Type, Type).
                define.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Editor",
                                                                         new CodeAttributeArgument(editor),
                                                                         new CodeAttributeArgument(editorBase)));
            }

            // Adds a PropertySerializer attribute that names the serializer type through typeof,
            // only when the directive sets one.
            if (!string.IsNullOrEmpty(propertyInfo.Serializer))
                define.CustomAttributes.Add(new CodeAttributeDeclaration("CodeSmith.Engine.PropertySerializer",
                                                                         new CodeAttributeArgument(GetTypeOfExpression(propertyInfo.Serializer))));

            // The getter returns the backing field by simple name, so the field name built above
            // and this reference must stay in step.
            var returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(fieldName));
            if (codeGenContext.LinePragmas && propertyInfo.LinePragma != null)
                returnStatement.LinePragma = propertyInfo.LinePragma;
            define.GetStatements.Add(returnStatement);

            // The field is assigned before any notification, so handlers called next already read
            // the new value.
            var assignStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(fieldName), new CodePropertySetValueReferenceExpression());
            if (codeGenContext.LinePragmas && propertyInfo.LinePragma != null)
                assignStatement.LinePragma = propertyInfo.LinePragma;
            define.SetStatements.Add(assignStatement);

            // OnPropertyChanged("Name") runs on every set, even when the value did not change.
            var propertyChangedStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "OnPropertyChanged"), new CodePrimitiveExpression(propertyInfo.Name)));
            if (codeGenContext.LinePragmas && propertyInfo.LinePragma != null)
                propertyChangedStatement.LinePragma = propertyInfo.LinePragma;
            define.SetStatements.Add(propertyChangedStatement);

            // An OnChanged directive adds a call to that method with (this, EventArgs.Empty). The
            // method name is emitted as given, so it must exist on the generated class or its
            // base.
            if (!string.IsNullOrEmpty(propertyInfo.OnChanged))
            {
                // EventArgs is referenced by short name, so the generated namespace needs an
                // import of System for this to compile.
                var changedEventStatement =
                    new CodeExpressionStatement(
                        new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), propertyInfo.OnChanged), new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("EventArgs"), "Empty")));

                if (codeGenContext.LinePragmas && propertyInfo.LinePragma != null)
                    changedEventStatement.LinePragma = propertyInfo.LinePragma;

                define.SetStatements.Add(changedEventStatement);
            }

            // The property is added after its field, so the field comes first in the class's
            // member order.
            codeGenContext.TypeDeclaration.Members.Add(define);
        }

        /// <summary>
        /// Turns each user attribute of a property into one this.SetPropertyAttribute(name, key,
        /// value) statement in SetUnknownDirectiveAttributes, in dictionary key order.
        /// </summary>
        private static void AddProperyInfoAttributes(CodeGenContext codeGenContext, BasicPropertyInfo propertyInfo)
        {
            // A null or empty attribute dictionary adds nothing.
            if (propertyInfo.UserAttributes == null || propertyInfo.UserAttributes.Count <= 0)
                return;

            foreach (string key in propertyInfo.UserAttributes.Keys)
            {
                var unknownAttributeStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "SetPropertyAttribute", new CodePrimitiveExpression(propertyInfo.Name), new CodePrimitiveExpression(key), new CodePrimitiveExpression(propertyInfo.UserAttributes[key])));
                if (codeGenContext.LinePragmas && propertyInfo.LinePragma != null)
                    unknownAttributeStatement.LinePragma = propertyInfo.LinePragma;

                codeGenContext.SetUnknownDirectiveAttributesMethod.Statements.Add(unknownAttributeStatement);
            }
        }
        /// <summary>
        /// Same as the property variant but at template level: each key becomes
        /// this.SetTemplateAttribute(key, value).
        /// </summary>
        internal static void AddTemplateAttributes(CodeGenContext codeGenContext, string fileName, int lineNumber, Dictionary<string, string> userAttributes)
        {
            if (userAttributes == null || userAttributes.Count <= 0)
                return;

            foreach (string key in userAttributes.Keys)
            {
                var unknownAttributeStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "SetTemplateAttribute", new CodePrimitiveExpression(key), new CodePrimitiveExpression(userAttributes[key])));
                if (codeGenContext.LinePragmas && !string.IsNullOrEmpty(fileName) && lineNumber > 0)
                    unknownAttributeStatement.LinePragma = new CodeLinePragma(fileName, lineNumber);

                codeGenContext.SetUnknownDirectiveAttributesMethod.Statements.Add(unknownAttributeStatement);
            }
        }

        /// <summary>
        /// Builds a typeof expression from a type name, keeping only the text before the first
        /// comma. For example, "My.Editor, MyAssembly" becomes typeof(My.Editor).
        /// </summary>
        private static CodeTypeOfExpression GetTypeOfExpression(string typeName)
        {
            if (typeName.Contains(","))
                typeName = typeName.Substring(0, typeName.IndexOf(','));

            CodeTypeReference typeReference = new CodeTypeReference(typeName);
            return new CodeTypeOfExpression(typeReference);
        }

        /// <summary>
        /// Emits a private MapCollection field created inline from the map directive, plus a
        /// read-only property that returns it.
        /// </summary>
        internal static void AddMapProperty(CodeGenContext codeGenContext, MapPropertyInfo info)
        {
            // Unlike AddPropertyMember, the field name here comes from StringUtil.ToCamelCase with
            // an underscore in front.
            string fieldName = string.Format("_{0}", StringUtil.ToCamelCase(info.Name));

            CodeMemberField mapCollectionField = new CodeMemberField();
            mapCollectionField.Type = new CodeTypeReference(typeof(MapCollection));
            mapCollectionField.Name = fieldName;
            mapCollectionField.Attributes = MemberAttributes.Private;
            // The map file path, the Reverse flag and the default value are baked in as
            // constructor arguments, so the collection is built when the generated object is
            // constructed.
            mapCollectionField.InitExpression = new CodeObjectCreateExpression(typeof(MapCollection), new CodePrimitiveExpression(info.MapFilePath), new CodePrimitiveExpression(info.Reverse), new CodePrimitiveExpression(info.DefaultValue));

            if (codeGenContext.LinePragmas && info.LinePragma != null)
                mapCollectionField.LinePragma = info.LinePragma;

            codeGenContext.TypeDeclaration.Members.Add(mapCollectionField);

            CodeMemberProperty mapCollectionProperty = new CodeMemberProperty();
            mapCollectionProperty.Name = info.Name;
            mapCollectionProperty.Type = new CodeTypeReference(typeof(MapCollection));
            mapCollectionProperty.HasGet = true;
            // No setter is emitted; callers can only read the collection.
            mapCollectionProperty.HasSet = false;
            mapCollectionProperty.Attributes = MemberAttributes.Public | MemberAttributes.Final;

            if (!string.IsNullOrEmpty(info.Description))
                mapCollectionProperty.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Description", new CodeAttributeArgument(new CodePrimitiveExpression(info.Description))));

            // Browsable(false) keeps the map out of property grids.
            mapCollectionProperty.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Browsable", new CodeAttributeArgument(new CodePrimitiveExpression(false))));


            var returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(fieldName));
            if (codeGenContext.LinePragmas && info.LinePragma != null)
                returnStatement.LinePragma = info.LinePragma;

            mapCollectionProperty.GetStatements.Add(returnStatement);

            codeGenContext.TypeDeclaration.Members.Add(mapCollectionProperty);
        }

        /// <summary>
        /// Adds template metadata that is fixed at generation time from an existing
        /// ICodeTemplateInfo. It emits a CodeTemplateInfo override that returns a nested
        /// RuntimeCodeTemplateInfo and a GetHashCode override that returns a literal.
        /// </summary>
        internal static void AddRuntimeTemplateInfo(CodeTypeDeclaration codeTypeDeclaration, ICodeTemplateInfo templateInfo)
        {
            CodeMemberProperty codeTemplateInfoProperty = new CodeMemberProperty();
            // Override means the generated base type must declare a virtual or abstract
            // CodeTemplateInfo property.
            codeTemplateInfoProperty.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            codeTemplateInfoProperty.Name = "CodeTemplateInfo";
            codeTemplateInfoProperty.HasGet = true;
            codeTemplateInfoProperty.HasSet = false;
            codeTemplateInfoProperty.Type = new CodeTypeReference(typeof(ICodeTemplateInfo));
            // The attribute is named by its short name and given a raw "false" snippet, so it
            // resolves only through the generated file's imports.
            codeTemplateInfoProperty.CustomAttributes.Add(new CodeAttributeDeclaration("Browsable",
                                                    new CodeAttributeArgument(new CodeSnippetExpression("false"))));

            // The getter creates a new RuntimeCodeTemplateInfo on every call; the nested type
            // holds only constant values, so each instance is the same.
            codeTemplateInfoProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("RuntimeCodeTemplateInfo")));

            codeTypeDeclaration.Members.Add(codeTemplateInfoProperty);

            var hashCodeMethod = new CodeMemberMethod
            {
                Attributes = MemberAttributes.Public | MemberAttributes.Override,
                ReturnType = new CodeTypeReference(typeof(int)),
                Name = "GetHashCode"
            };
            // The hash code is computed now, in this process, and written into the generated code
            // as an integer literal.
            hashCodeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression(templateInfo.GetHashCode().ToString())));

            codeTypeDeclaration.Members.Add(hashCodeMethod);

            // The nested type carries the metadata as properties built by AddInfoProperty.
            var runtimeTemplateType = new CodeTypeDeclaration("RuntimeCodeTemplateInfo");
            // object is listed before the interface so that CodeDOM emits the interface as
            // implemented rather than as the base class.
            runtimeTemplateType.BaseTypes.Add(typeof(object));
            runtimeTemplateType.BaseTypes.Add(typeof(ICodeTemplateInfo));

            CodeConstructor constructor = new CodeConstructor();
            // MemberAttributes.Assembly makes the constructor internal, so only code in the
            // compiled template assembly creates instances.
            constructor.Attributes = MemberAttributes.Assembly;
            runtimeTemplateType.Members.Add(constructor);

            // GetContent always returns string.Empty in the generated type.
            var getContentMethod = new CodeMemberMethod
            {
                Attributes = MemberAttributes.Public | MemberAttributes.Final,
                ReturnType = new CodeTypeReference(typeof(string)),
                Name = "GetContent"
            };

            // ImplementationTypes ties the method to the interface member in languages that need
            // an explicit implements clause.
            getContentMethod.ImplementationTypes.Add(typeof(ICodeTemplateInfo));
            getContentMethod.Statements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(string)), "Empty")));

            runtimeTemplateType.Members.Add(getContentMethod);

            // Refresh gets an empty body; the values below are constants and cannot change.
            var refreshMethod = new CodeMemberMethod
            {
                Name = "Refresh",
                Attributes = MemberAttributes.Public | MemberAttributes.Final
            };

            refreshMethod.ImplementationTypes.Add(typeof(ICodeTemplateInfo));
            runtimeTemplateType.Members.Add(refreshMethod);

            // Each value is copied from templateInfo at this moment; later changes to the template
            // are not seen until the code is generated again.
            runtimeTemplateType.AddInfoProperty("DateCreated", templateInfo.DateCreated);
            runtimeTemplateType.AddInfoProperty("DateModified", templateInfo.DateModified);
            runtimeTemplateType.AddInfoProperty("Description", templateInfo.Description);
            runtimeTemplateType.AddInfoProperty("DirectoryName", templateInfo.DirectoryName);
            runtimeTemplateType.AddInfoProperty("FileName", templateInfo.FileName);
            runtimeTemplateType.AddInfoProperty("FullPath", templateInfo.FullPath);
            runtimeTemplateType.AddInfoProperty("CodeBehind", templateInfo.CodeBehind);
            runtimeTemplateType.AddInfoProperty("Language", templateInfo.Language);
            runtimeTemplateType.AddInfoProperty("TargetLanguage", templateInfo.TargetLanguage);
            runtimeTemplateType.AddInfoProperty("TemplateEncoding", templateInfo.TemplateEncoding);
            runtimeTemplateType.AddInfoProperty("OutputType", templateInfo.OutputType);
            runtimeTemplateType.AddInfoProperty("CodeSmithVersion", templateInfo.CodeSmithVersion);
            runtimeTemplateType.AddInfoProperty("FileDependencies", templateInfo.FileDependencies);
            runtimeTemplateType.AddInfoProperty("AssemblyDependencies", templateInfo.AssemblyDependencies);

            // The same GetHashCode method object is added to both the outer class and the nested
            // type, so both emit the same constant.
            runtimeTemplateType.Members.Add(hashCodeMethod);

            codeTypeDeclaration.Members.Add(runtimeTemplateType);
        }

        /// <summary>
        /// Builds the same metadata as AddRuntimeTemplateInfo, but from a parse result and the
        /// template file on disk.
        /// </summary>
        internal static void AddParsedTemplateInfo(CodeTypeDeclaration codeTypeDeclaration, TemplateParseResult parseResult)
        {
            // Returns at once if a member named RuntimeCodeTemplateInfo, compared
            // case-insensitively, is already in the class, so the nested type and overrides are
            // never added twice.
            if (codeTypeDeclaration.Members.HasName("RuntimeCodeTemplateInfo"))
                return;

            CodeMemberProperty codeTemplateInfoProperty = new CodeMemberProperty();
            codeTemplateInfoProperty.Attributes = MemberAttributes.Public | MemberAttributes.Override;
            codeTemplateInfoProperty.Name = "CodeTemplateInfo";
            codeTemplateInfoProperty.HasGet = true;
            codeTemplateInfoProperty.HasSet = false;
            codeTemplateInfoProperty.Type = new CodeTypeReference(typeof(ICodeTemplateInfo));
            codeTemplateInfoProperty.CustomAttributes.Add(new CodeAttributeDeclaration("Browsable",
                                                    new CodeAttributeArgument(new CodeSnippetExpression("false"))));

            codeTemplateInfoProperty.GetStatements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("RuntimeCodeTemplateInfo")));

            codeTypeDeclaration.Members.Add(codeTemplateInfoProperty);

            var hashCodeMethod = new CodeMemberMethod
            {
                Attributes = MemberAttributes.Public | MemberAttributes.Override,
                ReturnType = new CodeTypeReference(typeof(int)),
                Name = "GetHashCode"
            };
            // Here the constant is the hash of the parse result object, taken at generation time.
            hashCodeMethod.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression(parseResult.GetHashCode().ToString())));

            codeTypeDeclaration.Members.Add(hashCodeMethod);


            var runtimeTemplateType = new CodeTypeDeclaration("RuntimeCodeTemplateInfo");
            runtimeTemplateType.BaseTypes.Add(typeof(object));
            runtimeTemplateType.BaseTypes.Add(typeof(ICodeTemplateInfo));

            CodeConstructor constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Assembly;
            runtimeTemplateType.Members.Add(constructor);

            var getContentMethod = new CodeMemberMethod
            {
                Attributes = MemberAttributes.Public | MemberAttributes.Final,
                ReturnType = new CodeTypeReference(typeof(string)),
                Name = "GetContent"
            };


            getContentMethod.ImplementationTypes.Add(typeof(ICodeTemplateInfo));
            getContentMethod.Statements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(string)), "Empty")));

            runtimeTemplateType.Members.Add(getContentMethod);

            var refreshMethod = new CodeMemberMethod
            {
                Name = "Refresh",
                Attributes = MemberAttributes.Public | MemberAttributes.Final
            };

            refreshMethod.ImplementationTypes.Add(typeof(ICodeTemplateInfo));
            runtimeTemplateType.Members.Add(refreshMethod);

            // A trailing backslash is added to the directory, so "C:\T\a.cst" gives "C:\T\". An
            // empty or null directory is left as it is.
            string directoryName = Path.GetDirectoryName(parseResult.FullPath);
            if (!string.IsNullOrEmpty(directoryName) && !directoryName.EndsWith(@"\"))
                directoryName += @"\";

            // Creation and last-write times are read from the file system now and stored as
            // constants.
            runtimeTemplateType.AddInfoProperty("DateCreated", File.GetCreationTime(parseResult.FullPath));
            runtimeTemplateType.AddInfoProperty("DateModified", File.GetLastWriteTime(parseResult.FullPath));
            runtimeTemplateType.AddInfoProperty("Description", parseResult.Description);
            runtimeTemplateType.AddInfoProperty("DirectoryName", directoryName);
            runtimeTemplateType.AddInfoProperty("FileName", Path.GetFileName(parseResult.FullPath));
            runtimeTemplateType.AddInfoProperty("FullPath", parseResult.FullPath);
            runtimeTemplateType.AddInfoProperty("CodeBehind", parseResult.CodeBehind);
            runtimeTemplateType.AddInfoProperty("Language", parseResult.Language);
            runtimeTemplateType.AddInfoProperty("TargetLanguage", parseResult.TargetLanguage);
            runtimeTemplateType.AddInfoProperty("TemplateEncoding", parseResult.Encoding);
            runtimeTemplateType.AddInfoProperty("OutputType", parseResult.OutputType);
            // The version is recorded from the running engine, not from the template.
            runtimeTemplateType.AddInfoProperty("CodeSmithVersion", VersionCheck.GetShortVersion());
            // Both dependency lists are copied into arrays; assembly dependencies keep only each
            // reference's FullPath.
            runtimeTemplateType.AddInfoProperty("FileDependencies", parseResult.GetFileDependencies().ToArray());
            runtimeTemplateType.AddInfoProperty("AssemblyDependencies", parseResult.AssemblyReferences.Select(assemblyReference => assemblyReference.FullPath).ToArray());

            runtimeTemplateType.Members.Add(hashCodeMethod);

            codeTypeDeclaration.Members.Add(runtimeTemplateType);
        }

        /// <summary>
        /// Adds the XML property.
        /// </summary>
        /// <param name="codeGenContext">The code generation context.</param>
        /// <param name="xmlProperty">The XML property info.</param>
        internal static void AddXmlProperty(CodeGenContext codeGenContext, XmlPropertyInfo xmlProperty)
        {
            // A directive without a schema path becomes a plain XmlDocument property; one with a
            // schema path gets a typed property generated from the schema.
            if (string.IsNullOrEmpty(xmlProperty.SchemaFilePath))
                AddLiteralXmlProperty(codeGenContext, xmlProperty);
            else
                AddSchemaXmlObjectProperty(codeGenContext, xmlProperty);
        }

        /// <summary>
        /// Adds the literal XML property.
        /// </summary>
        /// <param name="codeGenContext">The code generation context.</param>
        /// <param name="xmlProperty">The XML property info.</param>
        private static void AddLiteralXmlProperty(CodeGenContext codeGenContext, XmlPropertyInfo xmlProperty)
        {
            // Uses the same "_" plus lowercased first letter rule as AddPropertyMember, so
            // "Config" becomes "_config".
            string fieldName = string.Format("_{0}{1}", xmlProperty.Name.Substring(0, 1).ToLower(), xmlProperty.Name.Substring(1));

            var field = new CodeMemberField
            {
                LinePragma = xmlProperty.LinePragma,
                Name = fieldName,
                Attributes = MemberAttributes.Private,
                Type = new CodeTypeReference(typeof(XmlDocument))
            };

            codeGenContext.TypeDeclaration.Members.Add(field);

            var prop = new CodeMemberProperty
                           {
                               Name = xmlProperty.Name,
                               Type = new CodeTypeReference(typeof(XmlDocument)),
                               HasGet = true,
                               HasSet = true,
                               Attributes = MemberAttributes.Public | MemberAttributes.Final
                           };

            if (xmlProperty.Optional)
                prop.CustomAttributes.Add(new CodeAttributeDeclaration("CodeSmith.Engine.Optional"));

            // The Editor, PropertySerializer, Category, Description and TypeConverter attributes
            // use short names, so they depend on the generated namespace's imports to resolve.
            prop.CustomAttributes.Add(new CodeAttributeDeclaration("Editor",
                                                                   new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyFilePicker))),
                                                                   new CodeAttributeArgument(new CodeTypeOfExpression(typeof(UITypeEditor)))));

            prop.CustomAttributes.Add(new CodeAttributeDeclaration("PropertySerializer",
                                                                   new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertySerializer)))));

            // Blank or whitespace-only categories and descriptions are skipped, which is stricter
            // than the IsNullOrEmpty checks in AddPropertyMember.
            if (!string.IsNullOrWhiteSpace(xmlProperty.Category))
                prop.CustomAttributes.Add(new CodeAttributeDeclaration("Category",
                                                                       new CodeAttributeArgument(new CodePrimitiveExpression(xmlProperty.Category))));

            if (!string.IsNullOrWhiteSpace(xmlProperty.Description))
                prop.CustomAttributes.Add(new CodeAttributeDeclaration("Description",
                                                                       new CodeAttributeArgument(new CodePrimitiveExpression(xmlProperty.Description))));

            prop.CustomAttributes.Add(new CodeAttributeDeclaration("TypeConverter",
                                                                  new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyDirectiveTypeConverter)))));

            var returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(fieldName));
            if (codeGenContext.LinePragmas)
                returnStatement.LinePragma = xmlProperty.LinePragma;
            prop.GetStatements.Add(returnStatement);

            var assignStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(fieldName), new CodePropertySetValueReferenceExpression());

            if (codeGenContext.LinePragmas)
                assignStatement.LinePragma = xmlProperty.LinePragma;
            prop.SetStatements.Add(assignStatement);

            // The setter follows the same order as AddPropertyMember: assign the field, call
            // OnPropertyChanged, then call the optional OnChanged method.
            var propertyChangedStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "OnPropertyChanged"), new CodePrimitiveExpression(xmlProperty.Name)));
            if (codeGenContext.LinePragmas)
                propertyChangedStatement.LinePragma = xmlProperty.LinePragma;
            prop.SetStatements.Add(propertyChangedStatement);


            if (!string.IsNullOrEmpty(xmlProperty.OnChanged))
            {
                var changedEventStatement =
                    new CodeExpressionStatement(
                        new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), xmlProperty.OnChanged),
                                                       new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("EventArgs"), "Empty")));

                if (codeGenContext.LinePragmas)
                    changedEventStatement.LinePragma = xmlProperty.LinePragma;

                prop.SetStatements.Add(changedEventStatement);
            }

            // User attributes go into SetUnknownDirectiveAttributes here, after the accessors are
            // built; the order in that method follows the order of calls.
            AddProperyInfoAttributes(codeGenContext, xmlProperty);

            codeGenContext.TypeDeclaration.Members.Add(prop);

        }

        /// <summary>
        /// Adds the schema XML object property.
        /// </summary>
        /// <param name="codeGenContext">The code generation context.</param>
        /// <param name="xmlPropertyInfo">The XML property info.</param>
        private static void AddSchemaXmlObjectProperty(CodeGenContext codeGenContext, XmlPropertyInfo xmlPropertyInfo)
        {
            // Set by AddError when schema processing reports anything; any report stops the
            // property from being emitted.
            bool hasErrors = false;

            // Rebuilds each reported error with the directive's position range in place of the
            // schema's own position, so it points at the property directive. Every report,
            // whatever its level, sets hasErrors.
            void AddError(TemplateError error)
            {
                hasErrors = true;
                codeGenContext.Result.Errors.Add(new TemplateError(error.ErrorNumber, error.Description, error.FilePath, xmlPropertyInfo.PositionRange, error.Level, error.Type));
            }

            string typeName;
            CodeNamespace ns;

            string xmlFile = xmlPropertyInfo.SchemaFilePath;

            // Reads the schema through the host and gets back a CodeDOM namespace of generated
            // types plus the name of the root type; "XsdTemp" is passed as that namespace's name.
            XsdHelper.CreateSchemaCodeDom(xmlFile, "XsdTemp", codeGenContext.Host.GetContent(xmlFile, true), out typeName, out ns, AddError);

            // On any reported error, no types, field or property are added for this directive.
            if (hasErrors)
                return;

            //if RootElement is specified it takes priority
            if (!string.IsNullOrEmpty(xmlPropertyInfo.RootElement))
                typeName = xmlPropertyInfo.RootElement;

            // Copies schema types into the generated namespace, skipping any whose name is already
            // there when compared case-insensitively, so two properties that share a schema add
            // its types only once.
            for (int i = 0; i < ns.Types.Count; i++)
            {
                if (!codeGenContext.Namespace.Types.HasName(ns.Types[i].Name))
                    codeGenContext.Namespace.Types.Add(ns.Types[i]);
            }

            // Finds the first type whose name matches exactly (case-sensitive) and stops. If no
            // type matches, no attributes are added but the property is still emitted with that
            // type name.
            int j = 0;
            while (j < codeGenContext.Namespace.Types.Count)
            {
                if (codeGenContext.Namespace.Types[j].Name == typeName)
                {
                    var editorDeclaration = new CodeAttributeDeclaration("Editor",
                                                                         new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyFilePicker))),
                                                                         new CodeAttributeArgument(new CodeTypeOfExpression(typeof(UITypeEditor))));

                    var typeConverterDeclaration = new CodeAttributeDeclaration("TypeConverter",
                                                                  new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyDirectiveTypeConverter))));
                    // If either the Editor or the TypeConverter attribute is already present,
                    // neither is added. This stops a second property of the same type from
                    // stacking duplicates.
                    bool hasAttributes = false;
                    foreach (var attrib in codeGenContext.Namespace.Types[j].CustomAttributes)
                    {
                        var attribute = (CodeAttributeDeclaration)attrib;
                        if (attribute.Name.Equals(editorDeclaration.Name) || attribute.Name.Equals(typeConverterDeclaration.Name))
                        {
                            hasAttributes = true;
                            break;
                        }
                    }

                    if (!hasAttributes)
                    {
                        codeGenContext.Namespace.Types[j].CustomAttributes.Add(editorDeclaration);
                        codeGenContext.Namespace.Types[j].CustomAttributes.Add(typeConverterDeclaration);
                    }

                    break;
                }
                j++;
            }

            // The default value is parsed at run time by ParseDefaultValue, as in
            // AddPropertyMember.
            if (!string.IsNullOrWhiteSpace(xmlPropertyInfo.DefaultValue))
            {
                var setPropertyDefaultsExpression = new CodeExpressionStatement(new CodeMethodInvokeExpression(
                    new CodeThisReferenceExpression(), "ParseDefaultValue",
                    new CodeMethodInvokeExpression(
                        new CodeMethodInvokeExpression(
                            new CodeThisReferenceExpression(), "GetType"), "GetProperty",
                        new CodePrimitiveExpression(xmlPropertyInfo.Name)), new CodePrimitiveExpression(xmlPropertyInfo.DefaultValue)));

                setPropertyDefaultsExpression.LinePragma = xmlPropertyInfo.LinePragma;

                codeGenContext.SetPropertyDefaultsMethod.Statements.Add(setPropertyDefaultsExpression);
            }

            string fieldName = string.Format("_{0}{1}", xmlPropertyInfo.Name.Substring(0, 1).ToLower(), xmlPropertyInfo.Name.Substring(1));

            // The field and property are typed by the resolved root type name, which refers to a
            // type copied into the generated namespace above.
            var field = new CodeMemberField
            {
                Type = new CodeTypeReference(typeName),
                Name = fieldName,
                Attributes = MemberAttributes.Private
            };

            if (codeGenContext.LinePragmas)
                field.LinePragma = xmlPropertyInfo.LinePragma;

            codeGenContext.TypeDeclaration.Members.Add(field);

            var prop = new CodeMemberProperty
            {
                Name = xmlPropertyInfo.Name,
                Type = new CodeTypeReference(typeName),
                HasGet = true,
                HasSet = true,
                Attributes = MemberAttributes.Public | MemberAttributes.Final
            };

            if (xmlPropertyInfo.Optional)
                prop.CustomAttributes.Add(new CodeAttributeDeclaration("CodeSmith.Engine.Optional"));

            // This property also gets a PropertyRefresher attribute, which the literal XML variant
            // does not get, along with the XML serializer.
            prop.CustomAttributes.Add(new CodeAttributeDeclaration("PropertyRefresher",
                                                                  new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyRefresher)))));

            prop.CustomAttributes.Add(new CodeAttributeDeclaration("PropertySerializer",
                                                                  new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertySerializer)))));

            if (!string.IsNullOrWhiteSpace(xmlPropertyInfo.Category))
                prop.CustomAttributes.Add(new CodeAttributeDeclaration("Category",
                                                                      new CodeAttributeArgument(new CodePrimitiveExpression(xmlPropertyInfo.Category))));

            if (!string.IsNullOrWhiteSpace(xmlPropertyInfo.Description))
                prop.CustomAttributes.Add(new CodeAttributeDeclaration("Description",
                                                                      new CodeAttributeArgument(new CodePrimitiveExpression(xmlPropertyInfo.Description))));

            var returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(fieldName));
            if (codeGenContext.LinePragmas)
                returnStatement.LinePragma = xmlPropertyInfo.LinePragma;
            prop.GetStatements.Add(returnStatement);

            var assignStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(fieldName), new CodePropertySetValueReferenceExpression());
            if (codeGenContext.LinePragmas)
                assignStatement.LinePragma = xmlPropertyInfo.LinePragma;
            prop.SetStatements.Add(assignStatement);

            var propertyChangedStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "OnPropertyChanged"), new CodePrimitiveExpression(xmlPropertyInfo.Name)));
            if (codeGenContext.LinePragmas)
                propertyChangedStatement.LinePragma = xmlPropertyInfo.LinePragma;
            prop.SetStatements.Add(propertyChangedStatement);

            if (!string.IsNullOrEmpty(xmlPropertyInfo.OnChanged))
            {
                var changedEventStatement =
                    new CodeExpressionStatement(
                        new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), xmlPropertyInfo.OnChanged),
                                                       new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("EventArgs"), "Empty")));

                if (codeGenContext.LinePragmas)
                    changedEventStatement.LinePragma = xmlPropertyInfo.LinePragma;

                prop.SetStatements.Add(changedEventStatement);
            }

            AddProperyInfoAttributes(codeGenContext, xmlPropertyInfo);

            codeGenContext.TypeDeclaration.Members.Add(prop);
        }

        /// <summary>
        /// Matches type names with ordinal ignore-case comparison, so "Foo" and "foo" count as the
        /// same name.
        /// </summary>
        private static bool HasName(this CodeTypeDeclarationCollection types, string name)
        {
            return types.Cast<CodeTypeDeclaration>().Any(type => String.Equals(type.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// The same case-insensitive name test, applied to a type's members; AddParsedTemplateInfo
        /// uses it to detect an existing RuntimeCodeTemplateInfo.
        /// </summary>
        private static bool HasName(this CodeTypeMemberCollection members, string name)
        {
            return members.Cast<CodeTypeMember>().Any(member => String.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Collects member names into a case-insensitive set. Overloads and names differing only by
        /// case collapse into one entry.
        /// </summary>
        internal static ISet<string> GetMemberNames(this CodeTypeDeclaration typeDeclaration)
        {
            var memberNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (CodeTypeMember member in typeDeclaration.Members)
                memberNames.Add(member.Name);

            return memberNames;
        }

        /// <summary>
        /// Must run before any Add* helper on this context: it creates the class and the hook
        /// methods that those helpers append to. A context with a parent nests its class inside the
        /// parent's class and shares the root's compile unit and namespace.
        /// </summary>
        internal static void InitializeGeneratedClass(CodeGenContext codeGenContext)
        {
            bool isSubtype = codeGenContext.ParentContext != null;
            // A nested context reuses the root's compile unit; a new one is created only when the
            // root has none yet.
            codeGenContext.CompileUnit = codeGenContext.RootContext.CompileUnit ?? new CodeCompileUnit();
            // The namespace falls back first to the host default and then to "_CodeSmith", so it
            // is never empty.
            if (string.IsNullOrWhiteSpace(codeGenContext.Result.Namespace))
                codeGenContext.Result.Namespace = codeGenContext.Host.DefaultNamespace;

            if (string.IsNullOrWhiteSpace(codeGenContext.Result.Namespace))
                codeGenContext.Result.Namespace = "_CodeSmith";

            // The root's namespace is reused when it exists; a new one takes the resolved
            // namespace name.
            codeGenContext.Namespace = codeGenContext.RootContext.Namespace ?? new CodeNamespace(codeGenContext.Result.Namespace);

            // Only a top-level context adds the namespace to the compile unit; nested contexts
            // share it and must not add it again.
            if (!isSubtype)
                codeGenContext.CompileUnit.Namespaces.Add(codeGenContext.Namespace);

            // With no class name given, the file name is used with dots replaced by underscores,
            // so "Entity.cst" becomes "Entity_cst" before ToIdentifier is applied.
            if (string.IsNullOrEmpty(codeGenContext.Result.ClassName))
                codeGenContext.Result.ClassName = Path.GetFileName(codeGenContext.Result.FullPath).Replace(".", "_").ToIdentifier();

            codeGenContext.TypeDeclaration = new CodeTypeDeclaration(codeGenContext.Result.ClassName);

            // A nested class becomes a member of the parent's class instead of a namespace type.
            if (isSubtype)
                codeGenContext.ParentContext.TypeDeclaration.Members.Add(codeGenContext.TypeDeclaration);
            else
                codeGenContext.Namespace.Types.Add(codeGenContext.TypeDeclaration);

            // Without an Inherits value the class derives from CodeTemplate, which supplies the
            // methods overridden below.
            if (!string.IsNullOrEmpty(codeGenContext.Result.Inherits))
                codeGenContext.TypeDeclaration.BaseTypes.Add(codeGenContext.Result.Inherits);
            else
                codeGenContext.TypeDeclaration.BaseTypes.Add(typeof(CodeTemplate));

            codeGenContext.TypeDeclaration.TypeAttributes = TypeAttributes.Public;
            // Partial lets a code-behind file add members to the same class.
            codeGenContext.TypeDeclaration.IsPartial = true;

            var constructor = new CodeConstructor();
            constructor.Attributes = MemberAttributes.Public;
            // An empty snippet as the only base argument makes the generator emit an explicit
            // base() call with no arguments.
            constructor.BaseConstructorArgs.Add(new CodeSnippetExpression(""));
            codeGenContext.TypeDeclaration.Members.Add(constructor);

            #region CreateChildControls Method

            // Each hook method is stored on the context so later helpers can append statements to
            // it; all three start empty and are protected overrides.
            codeGenContext.CreateChildControlsMethod = new CodeMemberMethod
            {
                Name = "CreateChildControls",
                Attributes = MemberAttributes.Family | MemberAttributes.Override,
            };
            codeGenContext.TypeDeclaration.Members.Add(codeGenContext.CreateChildControlsMethod);

            #endregion

            #region SetPropertyDefaults Method

            codeGenContext.SetPropertyDefaultsMethod = new CodeMemberMethod
            {
                Name = "SetPropertyDefaults",
                Attributes = MemberAttributes.Family | MemberAttributes.Override
            };
            codeGenContext.TypeDeclaration.Members.Add(codeGenContext.SetPropertyDefaultsMethod);

            #endregion

            #region SetUnknownDirectiveAttributes Method

            codeGenContext.SetUnknownDirectiveAttributesMethod = new CodeMemberMethod
            {
                Name = "SetUnknownDirectiveAttributes",
                Attributes = MemberAttributes.Family | MemberAttributes.Override
            };
            codeGenContext.TypeDeclaration.Members.Add(codeGenContext.SetUnknownDirectiveAttributesMethod);

            #endregion

            #region Render Method

            // The template body is rendered into this private method. Its name must match the
            // "__RenderMethod1" string used in the delegate created below.
            codeGenContext.RenderMethod = new CodeMemberMethod
            {
                Attributes = MemberAttributes.Private | MemberAttributes.Final,
                Name = "__RenderMethod1"
            };
            // The render method takes the output writer and the control being rendered, in that
            // order, as the RenderMethod delegate requires.
            codeGenContext.RenderMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(TextWriter), "writer"));
            codeGenContext.RenderMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Control), "control"));
            codeGenContext.TypeDeclaration.Members.Add(codeGenContext.RenderMethod);

            #endregion


            // CreateChildControls creates a DelegateControl, points its RenderMethod at
            // __RenderMethod1, and adds it to this.Controls. Rendering the controls then runs the
            // template body.
            codeGenContext.CreateChildControlsMethod.Statements.Add(
                new CodeVariableDeclarationStatement(typeof(DelegateControl), "delegateControl1", new CodeObjectCreateExpression(typeof(DelegateControl))));
            codeGenContext.CreateChildControlsMethod.Statements.Add(
                new CodeAssignStatement(
                    new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("delegateControl1"), "RenderMethod"),
                    new CodeDelegateCreateExpression(new CodeTypeReference(typeof(RenderMethod)), new CodeThisReferenceExpression(), "__RenderMethod1")));
            codeGenContext.CreateChildControlsMethod.Statements.Add(
                new CodeMethodInvokeExpression(
                    new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Controls"), "Add", new CodeVariableReferenceExpression("delegateControl1")));

            // Adds each host default import to the shared namespace; CodeNamespaceImportCollection
            // ignores a namespace it already holds, so nested contexts do not duplicate imports.
            foreach (var ns in codeGenContext.Host.DefaultImports)
            {
                codeGenContext.Namespace.Imports.Add(new CodeNamespaceImport(ns));
            }
        }
    }
}
