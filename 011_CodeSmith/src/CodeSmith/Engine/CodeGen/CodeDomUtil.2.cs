/*
 * Builds the CodeDOM tree for a compiled template class. InitializeContext creates or reuses the
 * compile unit and namespace, declares the partial template class, and creates the override
 * methods and private render method that the context keeps. The property helpers then add a
 * private backing field and a public property to context.TypeDeclaration. They queue default-value
 * parsing calls into SetPropertyDefaultsMethod and user attribute calls into
 * SetUnknownDirectiveAttributesMethod. The EmbedCodeTemplateInfo overloads attach a nested
 * RuntimeCodeTemplateInfo class whose values are fixed when the code is generated.
 * InitializeContext must run first, because every other helper dereferences the type declaration
 * and the method objects it assigns.
 */
using System;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows.Forms.Design;
using System.Xml;

using CodeSmith.Core;
using CodeSmith.Core.Extensions;
using CodeSmith.Engine.Compiler;
using CodeSmith.Engine.Processors;
using CodeSmith.Engine.Utility;

using CodeNamespace = System.CodeDom.CodeNamespace;
using PropertyInfo = CodeSmith.Engine.Processors.PropertyInfo;

namespace CodeSmith.Engine.CodeGen
{
	/// <summary>
	/// Stateless helpers; all shared state lives in the ICodeGenContext or the CodeTypeDeclaration
	/// passed in, so calls on different contexts do not interact.
	/// </summary>
	internal static class CodeDomUtil
	{
		/// <summary>
		/// Emits a field, a property and, when a default is given, a SetPropertyDefaults statement
		/// for one property. Name must be non-empty, since Substring(0, 1) on an empty name throws.
		/// Example: "FirstName" gives the backing field "_firstName".
		/// </summary>
		internal static void CreateTemplateProperty(ICodeGenContext context, PropertyInfo info)
		{
			var backingField = "_" + info.Name.Substring(0, 1).ToLower() + info.Name.Substring(1);

			var field = new CodeMemberField();
			if (context.LinePragmas && info.LinePragma != null)
				field.LinePragma = info.LinePragma;
			field.Type = new CodeTypeReference(info.TypeName);
			field.Name = backingField;

			// A null or empty default adds no statement. Otherwise the raw text is emitted as
			// this.ParseDefaultValue(this.GetType().GetProperty("Name"), "text"), so the string is
			// converted to the property type only when the generated template runs.
			if (!string.IsNullOrEmpty(info.DefaultValue))
			{
				var setDefaultStatement =
					new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "ParseDefaultValue",
						new CodeMethodInvokeExpression(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "GetType"), "GetProperty",
							new CodePrimitiveExpression(info.Name)),
						new CodePrimitiveExpression(info.DefaultValue)));

				if (context.LinePragmas && info.LinePragma != null)
					setDefaultStatement.LinePragma = info.LinePragma;

				context.SetPropertyDefaultsMethod.Statements.Add(setDefaultStatement);
			}

			// This only appends to SetUnknownDirectiveAttributesMethod, so its position relative
			// to building the property does not affect the output.
			AddPropertyAttributes(context, info);

			field.Attributes = MemberAttributes.Private;

			// The field is added before the property, so it precedes the property in the generated
			// member order.
			context.TypeDeclaration.Members.Add(field);

			CodeMemberProperty prop = new CodeMemberProperty();

			if (info.Optional)
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("CodeSmith.Engine.Optional"));

			prop.Name = info.Name;
			prop.Type = new CodeTypeReference(info.TypeName);
			prop.HasGet = true;
			prop.HasSet = true;

			// IsNullOrEmpty is used here, so a whitespace-only category or description is still
			// emitted. The XML helpers use IsNullOrWhiteSpace and skip it.
			if (!String.IsNullOrEmpty(info.Category))
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Category", new CodeAttributeArgument(new CodePrimitiveExpression(info.Category))));

			if (!String.IsNullOrEmpty(info.Description))
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Description", new CodeAttributeArgument(new CodePrimitiveExpression(info.Description))));

			if (!string.IsNullOrEmpty(info.Editor))
			{
				// A blank EditorBase falls back to UITypeEditor. Both names go through
				// GetTypeOfReference, so an assembly-qualified name such as "Ns.MyEditor, MyAsm"
				// becomes typeof(Ns.MyEditor).
				var editorBase = GetTypeOfReference(string.IsNullOrWhiteSpace(info.EditorBase) ? "System.Drawing.Design.UITypeEditor" : info.EditorBase);
				var editor = GetTypeOfReference(info.Editor);
				
				// The editor type comes first and the base type second, matching the
				// EditorAttribute(Type, Type) constructor order.
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Editor", new CodeAttributeArgument(editor), new CodeAttributeArgument(editorBase)));
			}

			if (!string.IsNullOrEmpty(info.Serializer))
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("CodeSmith.Engine.PropertySerializer", new CodeAttributeArgument(GetTypeOfReference(info.Serializer))));

			// Public plus Final makes a non-virtual public property.
			prop.Attributes = MemberAttributes.Public | MemberAttributes.Final;

			// The field is referenced by bare name through a variable reference, which resolves to
			// the backing field inside the generated class.
			CodeMethodReturnStatement returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(backingField));
			if (context.LinePragmas && info.LinePragma != null)
				returnStatement.LinePragma = info.LinePragma;
			prop.GetStatements.Add(returnStatement);

			CodeAssignStatement assignStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(backingField), new CodePropertySetValueReferenceExpression());
			if (context.LinePragmas && info.LinePragma != null)
				assignStatement.LinePragma = info.LinePragma;
			prop.SetStatements.Add(assignStatement);

			// The setter assigns first, then calls OnPropertyChanged with the property name, then
			// calls the optional handler. There is no equality check, so the notification runs on
			// every set, even one with the same value.
			CodeExpressionStatement onChangedPropertyStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "OnPropertyChanged"), new CodePrimitiveExpression(info.Name)));
			if (context.LinePragmas && info.LinePragma != null)
				onChangedPropertyStatement.LinePragma = info.LinePragma;
			prop.SetStatements.Add(onChangedPropertyStatement);

			if (!string.IsNullOrEmpty(info.OnChanged))
			{
				// The handler name is emitted verbatim as this.Handler(this, EventArgs.Empty), so
				// the template must declare a method with that name that accepts those arguments,
				// or the generated code will not compile.
				CodeExpressionStatement onChangedStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), info.OnChanged), new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("EventArgs"), "Empty")));
				if (context.LinePragmas && info.LinePragma != null)
					onChangedStatement.LinePragma = info.LinePragma;
				prop.SetStatements.Add(onChangedStatement);
			}

			context.TypeDeclaration.Members.Add(prop);
		}

		/// <summary>
		/// Each user attribute becomes this.SetPropertyAttribute(propertyName, key, value) in
		/// SetUnknownDirectiveAttributes, in the collection's key order. A null or empty collection
		/// adds nothing.
		/// </summary>
		internal static void AddPropertyAttributes(ICodeGenContext context, BasicPropertyInfo info)
		{
			if (info.UserAttributes == null || info.UserAttributes.Count <= 0)
				return;

			foreach (string attribute in info.UserAttributes.Keys)
			{
				var setUnknownAttributeStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "SetPropertyAttribute",
						new CodePrimitiveExpression(info.Name),
						new CodePrimitiveExpression(attribute),
						new CodePrimitiveExpression(info.UserAttributes[attribute])));

				if (context.LinePragmas && info.LinePragma != null)
					setUnknownAttributeStatement.LinePragma = info.LinePragma;

				context.SetUnknownDirectiveAttributesMethod.Statements.Add(setUnknownAttributeStatement);
			}
		}
		
		/// <summary>
		/// Works like AddPropertyAttributes but at template level, emitting
		/// SetTemplateAttribute(key, value) without a property name. Because no CodeLinePragma is
		/// available here, one is built from sourceFile and line.
		/// </summary>
		internal static void AddTemplateAttributes(ICodeGenContext context, string sourceFile, int line, Dictionary<string, string> userAttributes)
		{
			if (userAttributes == null || userAttributes.Count <= 0)
				return;

			foreach (string attribute in userAttributes.Keys)
			{
				var setUnknownAttributeStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "SetTemplateAttribute",
																				new CodePrimitiveExpression(attribute),
																				new CodePrimitiveExpression(userAttributes[attribute])));

				if (context.LinePragmas && !string.IsNullOrEmpty(sourceFile) && line > 0)
					setUnknownAttributeStatement.LinePragma = new CodeLinePragma(sourceFile, line);

				context.SetUnknownDirectiveAttributesMethod.Statements.Add(setUnknownAttributeStatement);
			}
		}

		/// <summary>
		/// typeName must be non-null. Everything from the first comma on is cut, so "Ns.Type, Asm,
		/// Version=..." yields typeof(Ns.Type), because an assembly-qualified name cannot appear
		/// inside typeof.
		/// </summary>
		internal static CodeTypeOfExpression GetTypeOfReference(string typeName)
		{
			// get rid of anything in the assigned type that won't compile
			if (typeName.Contains(","))
				typeName = typeName.Substring(0, typeName.IndexOf(','));

			CodeTypeReference typeRef = new CodeTypeReference(typeName);
			return new CodeTypeOfExpression(typeRef);
		}

		/// <summary>
		/// Map properties are read-only. The MapCollection is built in the field initializer from
		/// literal path, reverse flag and default value, so SetPropertyDefaults is not involved and
		/// the values are fixed at generation time.
		/// </summary>
		internal static void CreateMapProperty(ICodeGenContext context, MapPropertyInfo info)
		{
			var backingField = "_" + StringUtil.ToCamelCase(info.Name);

			var field = new CodeMemberField();
			if (context.LinePragmas && info.LinePragma != null)
				field.LinePragma = info.LinePragma;
			field.Type = new CodeTypeReference(typeof(MapCollection));
			field.Name = backingField;

			field.Attributes = MemberAttributes.Private;

			field.InitExpression = new CodeObjectCreateExpression(typeof(MapCollection), new CodePrimitiveExpression(info.MapFilePath), new CodePrimitiveExpression(info.Reverse),
				new CodePrimitiveExpression(info.DefaultValue));

			context.TypeDeclaration.Members.Add(field);

			CodeMemberProperty prop = new CodeMemberProperty();
			prop.Name = info.Name;
			prop.Type = new CodeTypeReference(typeof(MapCollection));
			prop.HasGet = true;
			prop.HasSet = false;

			if (!String.IsNullOrEmpty(info.Description))
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Description", new CodeAttributeArgument(new CodePrimitiveExpression(info.Description))));

			// Browsable(false) hides the map from property grids, since it is not meant to be
			// edited there.
			prop.CustomAttributes.Add(new CodeAttributeDeclaration("System.ComponentModel.Browsable", new CodeAttributeArgument(new CodePrimitiveExpression(false))));

			prop.Attributes = MemberAttributes.Public | MemberAttributes.Final;

			CodeMethodReturnStatement returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(backingField));
			if (context.LinePragmas && info.LinePragma != null)
				returnStatement.LinePragma = info.LinePragma;
			prop.GetStatements.Add(returnStatement);

			context.TypeDeclaration.Members.Add(prop);
		}

		/// <summary>
		/// Adds the CodeTemplateInfo property override, a GetHashCode override and the nested
		/// RuntimeCodeTemplateInfo class, using values copied from an existing ICodeTemplateInfo.
		/// Unlike the TemplateParseResult overload, it does not check whether the nested class
		/// already exists.
		/// </summary>
		internal static void EmbedCodeTemplateInfo(CodeTypeDeclaration typeDeclaration, ICodeTemplateInfo info)
		{
			// public ICodeTemplateInfo CodeTemplateInfo
			var prop = new CodeMemberProperty();
			prop.Attributes = MemberAttributes.Public | MemberAttributes.Override;
			// The attribute name is unqualified, so the generated code compiles only if
			// System.ComponentModel is imported there.
			prop.CustomAttributes.Add(new CodeAttributeDeclaration("Browsable", new CodeAttributeArgument(new CodeSnippetExpression("false"))));

			prop.Type = new CodeTypeReference(typeof(ICodeTemplateInfo));
			prop.Name = "CodeTemplateInfo";
			prop.HasGet = true;
			prop.HasSet = false;

			// The getter creates a new RuntimeCodeTemplateInfo on every call. Its values are all
			// constants, so the instances are interchangeable.
			prop.GetStatements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("RuntimeCodeTemplateInfo")));

			typeDeclaration.Members.Add(prop);


			// public override int GetHashCode()
			var method = new CodeMemberMethod();
			method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
			method.ReturnType = new CodeTypeReference(typeof(Int32));
			method.Name = "GetHashCode";

			// The hash is computed now and emitted as a literal. If info.GetHashCode() returns
			// -42, the generated body is "return -42;".
			method.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression(info.GetHashCode().ToString()))); // generated hash code for template

			typeDeclaration.Members.Add(method);


			// class RuntimeCodeTemplateInfo : ICodeTemplateInfo
			var infoType = new CodeTypeDeclaration("RuntimeCodeTemplateInfo");
			// Object is listed before the interface so that code generators that read the first
			// base type as the class to inherit do not treat ICodeTemplateInfo as the base class.
			infoType.BaseTypes.Add(typeof(object));
			infoType.BaseTypes.Add(typeof(ICodeTemplateInfo));

			CodeConstructor classConstructor = new CodeConstructor();
			// Assembly access gives an internal constructor, so only code in the generated
			// assembly can create the class.
			classConstructor.Attributes = MemberAttributes.Assembly;

			infoType.Members.Add(classConstructor);


			// string GetContent()
			var getContent = new CodeMemberMethod();
			getContent.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			getContent.ReturnType = new CodeTypeReference(typeof(String));
			// ImplementationTypes ties the method to the interface member, which languages with
			// explicit Implements clauses need in order to compile.
			getContent.ImplementationTypes.Add(typeof(ICodeTemplateInfo));
			getContent.Name = "GetContent";

			// The template text is not embedded: GetContent always returns String.Empty.
			getContent.Statements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(String)), "Empty")));

			infoType.Members.Add(getContent);


			// void Refresh()
			var refresh = new CodeMemberMethod();
			refresh.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			refresh.ImplementationTypes.Add(typeof(ICodeTemplateInfo));
			refresh.Name = "Refresh";

			// Refresh is emitted with an empty body, because the captured values are constants and
			// there is nothing to reload.
			infoType.Members.Add(refresh);

			// DateTime DateCreated { Get; }
			infoType.AddInfoProperty("DateCreated", info.DateCreated);

			// DateTime DateModified { Get; }
			infoType.AddInfoProperty("DateModified", info.DateModified);

			// string Description { Get; }
			infoType.AddInfoProperty("Description", info.Description);

			// string DirectoryName { Get; }
			infoType.AddInfoProperty("DirectoryName", info.DirectoryName);

			// string FileName { Get; }
			infoType.AddInfoProperty("FileName", info.FileName);

			// string FullPath { Get; }
			infoType.AddInfoProperty("FullPath", info.FullPath);

			// string CodeBehind { Get; }
			infoType.AddInfoProperty("CodeBehind", info.CodeBehind);

			// string Language { Get; }
			infoType.AddInfoProperty("Language", info.Language);

			// string TargetLanguage { Get; }
			infoType.AddInfoProperty("TargetLanguage", info.TargetLanguage);

			// string TemplateEncoding { Get; }
			infoType.AddInfoProperty("TemplateEncoding", info.TemplateEncoding);

			// TemplateOutputType OutputType { Get; }
			infoType.AddInfoProperty("OutputType", info.OutputType);

			// string CodeSmithVersion { Get; }
			infoType.AddInfoProperty("CodeSmithVersion", info.CodeSmithVersion);

			// string[] FileDependencies { Get; }
			infoType.AddInfoProperty("FileDependencies", info.FileDependencies);

			// string[] AssemblyDependencies { Get; }
			infoType.AddInfoProperty("AssemblyDependencies", info.AssemblyDependencies);

			// The same GetHashCode method object is also placed in the nested class, so both types
			// return the same literal hash.
			infoType.Members.Add(method);

			// The info class is nested inside the template class rather than placed in the
			// namespace, so each template gets its own copy without name clashes.
			typeDeclaration.Members.Add(infoType);
		}

		/// <summary>
		/// Builds the same members as the ICodeTemplateInfo overload, but derives the values from a
		/// parse result and the file system. The case-insensitive MemberExists check makes a second
		/// call on the same type do nothing, so the nested class is never declared twice.
		/// </summary>
		internal static void EmbedCodeTemplateInfo(CodeTypeDeclaration typeDeclaration, TemplateParseResult info)
		{
			if (MemberExists(typeDeclaration, "RuntimeCodeTemplateInfo"))
				return;

			// public ICodeTemplateInfo CodeTemplateInfo
			var prop = new CodeMemberProperty();
			prop.Attributes = MemberAttributes.Public | MemberAttributes.Override;
			prop.CustomAttributes.Add(new CodeAttributeDeclaration("Browsable", new CodeAttributeArgument(new CodeSnippetExpression("false"))));

			prop.Type = new CodeTypeReference(typeof(ICodeTemplateInfo));
			prop.Name = "CodeTemplateInfo";
			prop.HasGet = true;
			prop.HasSet = false;
			
			prop.GetStatements.Add(new CodeMethodReturnStatement(new CodeObjectCreateExpression("RuntimeCodeTemplateInfo")));

			typeDeclaration.Members.Add(prop);


			// public override int GetHashCode()
			var method = new CodeMemberMethod();
			method.Attributes = MemberAttributes.Public | MemberAttributes.Override;
			method.ReturnType = new CodeTypeReference(typeof(Int32));
			method.Name = "GetHashCode";

			method.Statements.Add(new CodeMethodReturnStatement(new CodeSnippetExpression(info.GetHashCode().ToString()))); // generated hash code for template

			typeDeclaration.Members.Add(method);


			// class RuntimeCodeTemplateInfo : ICodeTemplateInfo
			var infoType = new CodeTypeDeclaration("RuntimeCodeTemplateInfo");
			infoType.BaseTypes.Add(typeof(object));
			infoType.BaseTypes.Add(typeof(ICodeTemplateInfo));

			CodeConstructor classConstructor = new CodeConstructor();
			classConstructor.Attributes = MemberAttributes.Assembly;

			infoType.Members.Add(classConstructor);


			// string GetContent()
			var getContent = new CodeMemberMethod();
			getContent.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			getContent.ReturnType = new CodeTypeReference(typeof(String));
			getContent.ImplementationTypes.Add(typeof(ICodeTemplateInfo));
			getContent.Name = "GetContent";

			getContent.Statements.Add(new CodeMethodReturnStatement(new CodePropertyReferenceExpression(new CodeTypeReferenceExpression(typeof(String)), "Empty")));

			infoType.Members.Add(getContent);


			// void Refresh()
			var refresh = new CodeMemberMethod();
			refresh.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			refresh.ImplementationTypes.Add(typeof(ICodeTemplateInfo));
			refresh.Name = "Refresh";

			infoType.Members.Add(refresh);

			// DirectoryName always ends in a backslash unless it is empty. Example: "C:\T\a.cst"
			// gives "C:\T\", while a bare "a.cst" gives "" and stays empty.
			string path = Path.GetDirectoryName(info.FullPath);
			if (!string.IsNullOrEmpty(path) && !path.EndsWith("\\"))
				path += "\\";

			// DateTime DateCreated { Get; }
			infoType.AddInfoProperty("DateCreated", File.GetCreationTime(info.FullPath));

			// DateTime DateModified { Get; }
			infoType.AddInfoProperty("DateModified", File.GetLastWriteTime(info.FullPath));

			// string Description { Get; }
			infoType.AddInfoProperty("Description", info.Description);

			// string DirectoryName { Get; }
			infoType.AddInfoProperty("DirectoryName", path);

			// string FileName { Get; }
			infoType.AddInfoProperty("FileName", Path.GetFileName(info.FullPath));

			// string FullPath { Get; }
			infoType.AddInfoProperty("FullPath", info.FullPath);

			// string CodeBehind { Get; }
			infoType.AddInfoProperty("CodeBehind", info.CodeBehind);

			// string Language { Get; }
			infoType.AddInfoProperty("Language", info.Language);

			// string TargetLanguage { Get; }
			infoType.AddInfoProperty("TargetLanguage", info.TargetLanguage);

			// string TemplateEncoding { Get; }
			infoType.AddInfoProperty("TemplateEncoding", info.Encoding);

			// TemplateOutputType OutputType { Get; }
			infoType.AddInfoProperty("OutputType", info.OutputType);

			// string CodeSmithVersion { Get; }
			infoType.AddInfoProperty("CodeSmithVersion", VersionCheck.GetShortVersion());

			// string[] FileDependencies { Get; }
			infoType.AddInfoProperty("FileDependencies", info.GetFileDependencies().ToArray());

			// string[] AssemblyDependencies { Get; }
			infoType.AddInfoProperty("AssemblyDependencies", info.AssemblyReferences.Select(r => r.FullPath).ToArray());

			infoType.Members.Add(method);

			typeDeclaration.Members.Add(infoType);
		}

		/// <summary>
		/// A non-empty SchemaFilePath selects the strongly typed branch. Otherwise the property is
		/// a plain XmlDocument.
		/// </summary>
		internal static void CreateXmlProperty(ICodeGenContext context, XmlPropertyInfo info)
		{
			if (string.IsNullOrEmpty(info.SchemaFilePath))
				CreateXmlPropertyWithoutSchema(context, info);
			else
				CreateXmlPropertyWithSchema(context, info);
		}

		/// <summary>
		/// The info.DefaultValue is not used on this path, so no SetPropertyDefaults statement is
		/// emitted.
		/// </summary>
		internal static void CreateXmlPropertyWithoutSchema(ICodeGenContext context, XmlPropertyInfo info)
		{
			var backingField = "_" + info.Name.Substring(0, 1).ToLower() + info.Name.Substring(1);

			var field = new CodeMemberField();
			field.LinePragma = info.LinePragma; // always assigned xml property
			field.Type = new CodeTypeReference(typeof(XmlDocument));
			field.Name = backingField;
			field.Attributes = MemberAttributes.Private;

			context.TypeDeclaration.Members.Add(field);

			CodeMemberProperty prop = new CodeMemberProperty();
			if (info.Optional)
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("CodeSmith.Engine.Optional"));
			// These short attribute names resolve through the generated file's imports. The editor
			// supplies a file picker in the property grid, and the serializer controls how the
			// value is saved.
			prop.CustomAttributes.Add(new CodeAttributeDeclaration("Editor", new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyFilePicker))), new CodeAttributeArgument(new CodeTypeOfExpression(typeof(UITypeEditor)))));
			prop.CustomAttributes.Add(new CodeAttributeDeclaration("PropertySerializer", new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertySerializer)))));

			prop.Name = info.Name;
			prop.Type = new CodeTypeReference(typeof(XmlDocument));
			prop.HasGet = true;
			prop.HasSet = true;

			if (!String.IsNullOrWhiteSpace(info.Category))
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("Category", new CodeAttributeArgument(new CodePrimitiveExpression(info.Category))));

			if (!String.IsNullOrWhiteSpace(info.Description))
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("Description", new CodeAttributeArgument(new CodePrimitiveExpression(info.Description))));

			prop.CustomAttributes.Add(new CodeAttributeDeclaration("TypeConverter", new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyDirectiveTypeConverter)))));

			prop.Attributes = MemberAttributes.Public | MemberAttributes.Final;

			var returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(backingField));
			if (context.LinePragmas)
				returnStatement.LinePragma = info.LinePragma;
			prop.GetStatements.Add(returnStatement);

			var assignStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(backingField), new CodePropertySetValueReferenceExpression());
			if (context.LinePragmas)
				assignStatement.LinePragma = info.LinePragma;
			prop.SetStatements.Add(assignStatement);

			var onChangedPropertyStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "OnPropertyChanged"), new CodePrimitiveExpression(info.Name)));
			if (context.LinePragmas)
				onChangedPropertyStatement.LinePragma = info.LinePragma;
			prop.SetStatements.Add(onChangedPropertyStatement);

			if (!string.IsNullOrEmpty(info.OnChanged))
			{
				var onChangedStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), info.OnChanged), new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("EventArgs"), "Empty")));
				if (context.LinePragmas)
					onChangedStatement.LinePragma = info.LinePragma;
				prop.SetStatements.Add(onChangedStatement);
			}

			AddPropertyAttributes(context, info);

			context.TypeDeclaration.Members.Add(prop);
		}

		/// <summary>
		/// Generates CodeDOM types from the XSD, merges them into the shared namespace and types
		/// the property as the root type. A non-empty RootElement overrides the root type the
		/// helper detected.
		/// </summary>
		internal static void CreateXmlPropertyWithSchema(ICodeGenContext context, XmlPropertyInfo info)
		{
			string schemaFilePath = info.SchemaFilePath;
			string rootType;
			CodeNamespace schemaNamespace;

			XsdHelper.CreateSchemaCodeDom(schemaFilePath, out rootType, out schemaNamespace);

			if (!string.IsNullOrEmpty( info.RootElement))
				rootType = info.RootElement;

			// Types are merged only when no type of the same name exists, compared
			// case-insensitively. A second property with the same schema adds nothing new, and a
			// same-named type from another schema is skipped in favour of the existing one.
			for (int i = 0; i < schemaNamespace.Types.Count; i++)
			{
				if (!TypeExists(context.Namespace, schemaNamespace.Types[i].Name))
					context.Namespace.Types.Add(schemaNamespace.Types[i]);
			}

			// find root type and add attribute
			for (int i = 0; i < context.Namespace.Types.Count; i++)
			{
				if (context.Namespace.Types[i].Name != rootType)
					continue;

				var editor = new CodeAttributeDeclaration("Editor", new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyFilePicker))), new CodeAttributeArgument(new CodeTypeOfExpression(typeof(UITypeEditor))));
				var typeConverter = new CodeAttributeDeclaration("TypeConverter", new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyDirectiveTypeConverter))));

				bool rootTypeModified = false;
				foreach (CodeAttributeDeclaration attribute in context.Namespace.Types[i].CustomAttributes)
				{
					// Names are compared exactly, so an existing "Editor" or "TypeConverter"
					// attribute on the root type stops the loop without adding the pair. A second
					// XML property with the same root therefore does not duplicate them.
					if (attribute.Name.Equals(editor.Name) || attribute.Name.Equals(typeConverter.Name))
					{
						rootTypeModified = true;
						break;
					}
				}

				if (rootTypeModified)
					break;

				context.Namespace.Types[i].CustomAttributes.Add(editor);
				context.Namespace.Types[i].CustomAttributes.Add(typeConverter);

				// Only the first type with a matching name is handled.
				break;
			}

			if (!string.IsNullOrWhiteSpace(info.DefaultValue))
			{
				var setDefaultStatement =
					new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "ParseDefaultValue",
						new CodeMethodInvokeExpression(new CodeMethodInvokeExpression(new CodeThisReferenceExpression(), "GetType"), "GetProperty", new CodePrimitiveExpression(info.Name)),
						new CodePrimitiveExpression(info.DefaultValue)));

					setDefaultStatement.LinePragma = info.LinePragma;
				context.SetPropertyDefaultsMethod.Statements.Add(setDefaultStatement);
			}

			var backingField = "_" + info.Name.Substring(0, 1).ToLower() + info.Name.Substring(1);

			var field = new CodeMemberField();
			if (context.LinePragmas)
				field.LinePragma = info.LinePragma;
			field.Type = new CodeTypeReference(rootType);
			field.Name = backingField;
			field.Attributes = MemberAttributes.Private;

			context.TypeDeclaration.Members.Add(field);

			var prop = new CodeMemberProperty();
			if (info.Optional)
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("CodeSmith.Engine.Optional"));
			// The refresher and serializer attributes go on the property, while the editor and
			// converter were placed on the root type itself above.
			prop.CustomAttributes.Add(new CodeAttributeDeclaration("PropertyRefresher", new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertyRefresher)))));
			prop.CustomAttributes.Add(new CodeAttributeDeclaration("PropertySerializer", new CodeAttributeArgument(new CodeTypeOfExpression(typeof(XmlPropertySerializer)))));

			prop.Name = info.Name;
			prop.Type = new CodeTypeReference(rootType);
			prop.HasGet = true;
			prop.HasSet = true;

			if (!String.IsNullOrWhiteSpace(info.Category))
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("Category", new CodeAttributeArgument(new CodePrimitiveExpression(info.Category))));

			if (!String.IsNullOrWhiteSpace(info.Description))
				prop.CustomAttributes.Add(new CodeAttributeDeclaration("Description", new CodeAttributeArgument(new CodePrimitiveExpression(info.Description))));

			prop.Attributes = MemberAttributes.Public | MemberAttributes.Final;

			var returnStatement = new CodeMethodReturnStatement(new CodeVariableReferenceExpression(backingField));
			if (context.LinePragmas)
				returnStatement.LinePragma = info.LinePragma;
			prop.GetStatements.Add(returnStatement);

			var assignStatement = new CodeAssignStatement(new CodeVariableReferenceExpression(backingField), new CodePropertySetValueReferenceExpression());
			if (context.LinePragmas)
				assignStatement.LinePragma = info.LinePragma;
			prop.SetStatements.Add(assignStatement);

			var onChangedPropertyStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), "OnPropertyChanged"), new CodePrimitiveExpression(info.Name)));
			if (context.LinePragmas)
				onChangedPropertyStatement.LinePragma = info.LinePragma;
			prop.SetStatements.Add(onChangedPropertyStatement);

			if (!string.IsNullOrEmpty(info.OnChanged))
			{
				var onChangedStatement = new CodeExpressionStatement(new CodeMethodInvokeExpression(new CodeMethodReferenceExpression(new CodeThisReferenceExpression(), info.OnChanged), new CodeThisReferenceExpression(), new CodePropertyReferenceExpression(new CodeTypeReferenceExpression("EventArgs"), "Empty")));
				if (context.LinePragmas)
					onChangedStatement.LinePragma = info.LinePragma;
				prop.SetStatements.Add(onChangedStatement);
			}

			AddPropertyAttributes(context, info);

			context.TypeDeclaration.Members.Add(prop);
		}

		/// <summary>
		/// Cast is needed because CodeTypeDeclarationCollection is non-generic. The comparison
		/// ignores case, so "Foo" matches "foo".
		/// </summary>
		internal static bool TypeExists(CodeNamespace ns, string name)
		{
			return ns.Types.Cast<CodeTypeDeclaration>().Any(type => string.Equals(type.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Compares member names case-insensitively, so a field "_x" and a property "_X" count as
		/// the same name.
		/// </summary>
		internal static bool MemberExists(CodeTypeDeclaration type, string name)
		{
			return type.Members.Cast<CodeTypeMember>().Any(member => string.Equals(member.Name, name, StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// The set is case-insensitive, so "Name" and "name", or several overloads of one method,
		/// collapse into a single entry.
		/// </summary>
		internal static ISet<string> GetAllMemberNames(CodeTypeDeclaration type)
		{
			var memberNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

			foreach (var member in type.Members.Cast<CodeTypeMember>())
			{
				memberNames.Add(member.Name);
			}

			return memberNames;
		}

		/// <summary>
		/// Sets up one template class. A child context has a ParentContext and nests its class
		/// inside the parent's class. The compile unit and namespace are reused from RootContext
		/// when it already has them, so a whole tree of contexts emits into one compile unit.
		/// </summary>
		internal static void InitializeContext(CodeGenContext context)
		{
			var isChildContext = context.ParentContext != null;

			context.CompileUnit = context.RootContext.CompileUnit ?? new CodeCompileUnit();

			// The namespace falls back from the parse result, to the host default, to
			// "_CodeSmith", so it is never blank.
			if (string.IsNullOrWhiteSpace(context.Result.Namespace))
				context.Result.Namespace = context.Host.DefaultNamespace;

			if (string.IsNullOrWhiteSpace(context.Result.Namespace))
				context.Result.Namespace = "_CodeSmith";

			context.Namespace = context.RootContext.Namespace ?? new CodeNamespace(context.Result.Namespace);

			// Only a root context registers the namespace, which keeps a shared namespace from
			// appearing in the compile unit more than once.
			if (!isChildContext)
				context.CompileUnit.Namespaces.Add(context.Namespace);

			// Dots in the file name become underscores before ToIdentifier. Example:
			// "My.Template.cst" goes into ToIdentifier as "My_Template_cst".
			if (string.IsNullOrEmpty(context.Result.ClassName))
				context.Result.ClassName = Path.GetFileName(context.Result.FullPath).Replace(".", "_").ToIdentifier();

			context.TypeDeclaration = new CodeTypeDeclaration(context.Result.ClassName);

			if (isChildContext)
				context.ParentContext.TypeDeclaration.Members.Add(context.TypeDeclaration);
			else
				context.Namespace.Types.Add(context.TypeDeclaration);

			// A non-empty Inherits value is used as the base type verbatim. Otherwise the class
			// derives from CodeTemplate.
			if (!string.IsNullOrEmpty(context.Result.Inherits))
				context.TypeDeclaration.BaseTypes.Add(context.Result.Inherits);
			else
				context.TypeDeclaration.BaseTypes.Add(typeof(CodeTemplate));

			context.TypeDeclaration.TypeAttributes = TypeAttributes.Public;
			// Declaring the class partial lets other partial declarations of the same class be
			// merged with it at compile time.
			context.TypeDeclaration.IsPartial = true;

			var classConstructor = new CodeConstructor();
			classConstructor.Attributes = MemberAttributes.Public;
			// The empty snippet makes the argument list non-empty, so the generator writes an
			// explicit call to the parameterless base constructor.
			classConstructor.BaseConstructorArgs.Add(new CodeSnippetExpression(""));

			context.TypeDeclaration.Members.Add(classConstructor);

			// The three override methods and the render method are created here and stored on the
			// context, because the property helpers and later code append statements to them.
			// Family means protected.
			context.CreateChildControlsMethod = new CodeMemberMethod();
			context.CreateChildControlsMethod.Name = "CreateChildControls";
			context.CreateChildControlsMethod.Attributes = MemberAttributes.Family | MemberAttributes.Override;

			context.TypeDeclaration.Members.Add(context.CreateChildControlsMethod);

			context.SetPropertyDefaultsMethod = new CodeMemberMethod();
			context.SetPropertyDefaultsMethod.Name = "SetPropertyDefaults";
			context.SetPropertyDefaultsMethod.Attributes = MemberAttributes.Family | MemberAttributes.Override;
			context.TypeDeclaration.Members.Add(context.SetPropertyDefaultsMethod);

			context.SetUnknownDirectiveAttributesMethod = new CodeMemberMethod();
			context.SetUnknownDirectiveAttributesMethod.Name = "SetUnknownDirectiveAttributes";
			context.SetUnknownDirectiveAttributesMethod.Attributes = MemberAttributes.Family | MemberAttributes.Override;
			context.TypeDeclaration.Members.Add(context.SetUnknownDirectiveAttributesMethod);

			context.RenderMethod = new CodeMemberMethod();
			// The name "__RenderMethod1" is also used as a string in the delegate binding below.
			// Renaming one without the other, or changing the (TextWriter, Control) parameters
			// away from the RenderMethod delegate's signature, breaks compilation of the generated
			// code.
			context.RenderMethod.Name = "__RenderMethod1";
			context.RenderMethod.Attributes = MemberAttributes.Private | MemberAttributes.Final;
			context.RenderMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(TextWriter), "writer"));
			context.RenderMethod.Parameters.Add(new CodeParameterDeclarationExpression(typeof(Control), "control"));
			context.TypeDeclaration.Members.Add(context.RenderMethod);

			// The generated CreateChildControls creates a DelegateControl, points its RenderMethod
			// at __RenderMethod1, and adds it to this.Controls, so rendering runs through that
			// control.
			context.CreateChildControlsMethod.Statements.Add(new CodeVariableDeclarationStatement(typeof(DelegateControl), "delegateControl1",
				new CodeObjectCreateExpression(typeof(DelegateControl))));

			context.CreateChildControlsMethod.Statements.Add(
				new CodeAssignStatement(
					new CodePropertyReferenceExpression(new CodeVariableReferenceExpression("delegateControl1"), "RenderMethod"),
					new CodeDelegateCreateExpression(new CodeTypeReference(typeof(RenderMethod)), new CodeThisReferenceExpression(), "__RenderMethod1")));

			// The invoke expression is added directly because CodeStatementCollection.Add wraps a
			// bare expression in an expression statement.
			context.CreateChildControlsMethod.Statements.Add(
				new CodeMethodInvokeExpression(new CodePropertyReferenceExpression(new CodeThisReferenceExpression(), "Controls"), "Add",
					new CodeVariableReferenceExpression("delegateControl1")));

			// default namespace import
			foreach (string import in context.Host.DefaultImports)
			{
				// Child contexts share the root's namespace, so the same imports can be added
				// again. CodeNamespaceImportCollection skips namespaces it already holds.
				context.Namespace.Imports.Add(new CodeNamespaceImport(import));
			}
		}
	}
}
