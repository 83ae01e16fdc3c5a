/*
 * Turns an XML schema, read from a file or from a string, into CodeDOM types using
 * XmlSchemaImporter and XmlCodeExporter, then renders them as C# or VB source or compiles them
 * into an assembly. Both code paths go through GetSchema and CreateSchemaCodeDom.
 * CreateSchemaCodeDom imports each top-level element and then rewrites array-typed members into
 * generated List<T>-based collection classes. CompileAssemblyFromSchema first fills in missing
 * names on its arguments and adds assembly attributes. GenerateCodeForSchemaTypes returns only the
 * type declarations and a default type name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Data;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using ActiproSoftware.Text;
using CodeSmith.CustomProperties;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Engine
{
	public static class XsdHelper
	{
		/// <summary>
		/// Returns false when both inputs are empty, or when there is no content and the file does
		/// not exist. A schema that cannot be parsed makes XmlSchema.Read throw rather than return
		/// false.
		/// </summary>
		public static bool IsValidSchema(string fileName, string content = null)
		{
			if (string.IsNullOrEmpty(fileName) && string.IsNullOrEmpty(content))
				return false;

			var schemaSet = new XmlSchemaSet();
			var schema = GetSchema(fileName, content);
			if (schema == null)
				return false;

			schemaSet.Add(schema);

			return true;
		}

		public static CompilerResults CompileAssemblyFromSchema(SchemaArguments sa)
		{
			// Writes default AssemblyName and Namespace back into the caller's arguments, so the
			// passed object is changed.
			EnsureValidArguments(sa);

			string typeName;
			CodeNamespace codeNamespace;

			// Import errors are printed to the console and do not stop compilation.
			CreateSchemaCodeDom(sa.Schema, sa.Namespace, out typeName, out codeNamespace, s => Console.WriteLine(s.ToString()));

			CodeDomProvider provider = Utility.CodeDom.CreateProvider(sa.Language == OutputLanguage.VB ? "vb" : "c#");

			var sw = new StringWriter();
			var options = new CodeGeneratorOptions();
			provider.GenerateCodeFromNamespace(codeNamespace, sw, options);

			// e.g. Output "bin" and Schema "Orders.xsd" with no AssemblyName give
			// bin\Orders.Schema.dll.
			string assemblyLocation = Path.Combine(sa.Output, sa.AssemblyName);

			var parameters = new CompilerParameters { CompilerOptions = "/optimize", OutputAssembly = assemblyLocation };
			// Under a debugger the temp files are kept in the current directory, so the generated
			// source can be inspected.
			if (Debugger.IsAttached)
				parameters.TempFiles = new TempFileCollection(".", Debugger.IsAttached);

			// System.Xml.dll holds the System.Xml.Serialization attributes that the exporter puts
			// on the generated types.
			parameters.ReferencedAssemblies.Add("System.dll");
			parameters.ReferencedAssemblies.Add("System.Xml.dll");

			return provider.CompileAssemblyFromSource(parameters, GetAssemblyInformation(sa), sw.ToString());
		}

		public static GenerateCodeResult GenerateCodeForSchemaTypes(string schemaPath, string schemacontent, OutputLanguage language, Action<TemplateError> reportErrorAction)
		{
			string typeName;
			CodeNamespace codeNamespace;

			// Rendering each type on its own below leaves out the namespace block, so "_CST"
			// serves only to build the CodeDOM tree.
			CreateSchemaCodeDom(schemaPath, "_CST", schemacontent, out typeName, out codeNamespace, reportErrorAction);

			CodeDomProvider provider = Utility.CodeDom.CreateProvider(language == OutputLanguage.VB ? "vb" : "c#");

			var sw = new StringWriter();
			var options = new CodeGeneratorOptions();
			foreach (CodeTypeDeclaration type in codeNamespace.Types)
			{
				provider.GenerateCodeFromType(type, sw, options);
			}

			return new GenerateCodeResult()
			{
				Source = sw.ToString(),
				TypeName = typeName
			};
		}

		private static string GetAssemblyInformation(SchemaArguments schemaArguments)
		{
			// Only the file name, not the full path, goes into the title, description and product
			// attributes. Both version numbers are fixed at 1.0.0.0.
			string name = Path.GetFileName(schemaArguments.Schema);
			var info = new StringBuilder();
			var language = schemaArguments.Language;

			if (language == OutputLanguage.VB)
			{
				info.AppendFormat("<Assembly: System.Reflection.AssemblyTitle(\"{0}\")>\n", name);
				info.AppendFormat("<Assembly: System.Reflection.AssemblyDescription(\"Assembly Built from Schema {0}\")>\n", name);
				info.AppendFormat("<Assembly: System.Reflection.AssemblyProduct(\"{0}\")>\n", name);
				info.Append("<Assembly: System.Reflection.AssemblyVersion(\"1.0.0.0\")>\n");
				info.Append("<Assembly: System.Reflection.AssemblyFileVersion(\"1.0.0.0\")>\n");
			}
			else
			{
				info.AppendFormat("[assembly: System.Reflection.AssemblyTitle(\"{0}\")]\n", name);
				info.AppendFormat("[assembly: System.Reflection.AssemblyDescription(\"Assembly Built from Schema {0}\")]\n", name);
				info.AppendFormat("[assembly: System.Reflection.AssemblyProduct(\"{0}\")]\n", name);
				info.Append("[assembly: System.Reflection.AssemblyVersion(\"1.0.0.0\")]\n");
				info.Append("[assembly: System.Reflection.AssemblyFileVersion(\"1.0.0.0\")]\n");
			}

			return info.ToString();
		}

		private static void EnsureValidArguments(SchemaArguments schemaArguments)
		{
			// e.g. Schema "C:\x\Orders.xsd" gives AssemblyName "Orders.Schema.dll" and Namespace
			// "Orders.Schema"; values that are already set are kept.
			if (string.IsNullOrEmpty(schemaArguments.AssemblyName))
				schemaArguments.AssemblyName = Path.GetFileNameWithoutExtension(schemaArguments.Schema) + ".Schema.dll";
			if (string.IsNullOrEmpty(schemaArguments.Namespace))
				schemaArguments.Namespace = Path.GetFileNameWithoutExtension(schemaArguments.Schema) + ".Schema";
		}

		public static void CreateSchemaCodeDom(string schemaFile, string classNamespace, out string defaultTypeName, out CodeNamespace schemaCodeNamespace, Action<TemplateError> reportErrorAction)
		{
			CreateSchemaCodeDom(schemaFile, classNamespace, null, out defaultTypeName, out schemaCodeNamespace, reportErrorAction);
		}

		public static void CreateSchemaCodeDom(string schemaFile, string classNamespace, string schemacontent, out string defaultTypeName, out CodeNamespace schemaCodeNamespace, Action<TemplateError> reportErrorAction)
		{
			var schema = GetSchema(schemaFile, schemacontent);
			var includedSchemas = new XmlSchemas { schema };
			var xmlSchemaImporter = new XmlSchemaImporter(includedSchemas);
			// Starts as "object" so a schema with no top-level elements still yields a name. Each
			// element below overwrites it, so the last element wins.
			defaultTypeName = "object";

			schemaCodeNamespace = new CodeNamespace(classNamespace);
			var codeExporter = new XmlCodeExporter(schemaCodeNamespace, null, CodeGenerationOptions.GenerateProperties);

			foreach (var xsElement in schema.Items.OfType<XmlSchemaElement>())
			{
				// A named type gives its type name, an anonymous one the element name: <order
				// type="OrderType"/> gives "OrderType", while <note> with an inline type gives
				// "note".
				if (xsElement.SchemaTypeName.Name.Length > 0)
					defaultTypeName = xsElement.SchemaTypeName.Name;
				else
					defaultTypeName = xsElement.Name;
				// A failing element is reported and skipped, so the remaining elements are still
				// exported.
				try
				{
					var map = xmlSchemaImporter.ImportTypeMapping(new XmlQualifiedName(xsElement.Name, schema.TargetNamespace));
					codeExporter.ExportTypeMapping(map);
				}
				catch (Exception ex)
				{
					if (reportErrorAction != null)
						reportErrorAction(new TemplateError(null, string.Format("Error generating model for type \"{0}\" in schema \"{1}\": {2}", xsElement.Name, Path.GetFileName(schemaFile), ex.Message), schemaFile, TextPositionRange.Empty, TemplateErrorLevel.Error, TemplateErrorType.Parse));
				}
			}

			AddModelCollectionClass(schemaCodeNamespace, schema);
		}

		/// <summary>
		/// Retypes array fields and properties of generated classes and structs to named collection
		/// types. Collection classes are created only in the field branch and deduplicated by name.
		/// They are added to the namespace together with a System.Collections.Generic import.
		/// </summary>
		private static void AddModelCollectionClass(CodeNamespace codeNamespace, XmlSchema schema)
		{
			bool addImport = false;
			var collections = new List<CodeTypeDeclaration>();

			foreach (CodeTypeDeclaration type in codeNamespace.Types.Cast<CodeTypeDeclaration>().Where(t => t.IsClass || t.IsStruct))
			{
				// have to copy for editing
				var members = new CodeTypeMember[type.Members.Count];
				type.Members.CopyTo(members, 0);

				foreach (CodeTypeMember member in members)
				{
					if (member is CodeMemberField && ((CodeMemberField)member).Type.ArrayElementType != null)
					{
						var memberField = member as CodeMemberField;

						// e.g. System.String gives "StringCollection" after the prefix strip,
						// MyNs.Item gives "MyNsItemCollection", and System.Xml.XmlElement keeps
						// its prefix as "SystemXmlXmlElementCollection".
						string collectionName = memberField.Type.ArrayElementType.BaseType + "Collection";
						if (collectionName.StartsWith("System.") && collectionName.IndexOf(".", 7) == -1)
							collectionName = collectionName.Substring(7);

						collectionName = collectionName.Replace(".", "");

						// Fields with the same element type share one collection class.
						if (collections.IndexOf(c => c.Name.Equals(collectionName)) == -1)
						{
							var genericCollection = new CodeTypeReference(typeof(List<>));
							genericCollection.TypeArguments.Add(memberField.Type.ArrayElementType);

							addImport = true;

							var collection = new CodeTypeDeclaration(collectionName);
							collection.BaseTypes.Add(genericCollection);
							collection.Attributes = MemberAttributes.Public | MemberAttributes.Final;

							collections.Add(collection);
						}

						// change field type to new collection
						memberField.Type = new CodeTypeReference(collectionName);
					}
					else if (member is CodeMemberProperty && ((CodeMemberProperty)member).Type.ArrayElementType != null)
					{
						var memberProperty = member as CodeMemberProperty;

						string collectionName = memberProperty.Type.ArrayElementType.BaseType + "Collection";
						if (collectionName.StartsWith("System.") && collectionName.IndexOf(".", 7) == -1)
							collectionName = collectionName.Substring(7);

						collectionName = collectionName.Replace(".", "");

						// change property type to new collection
						memberProperty.Type = new CodeTypeReference(collectionName);

						// The plural Pascal-case name is used only if no member of the type
						// already has it, so no two members end up with one name.
						string newName = StringUtil.ToPascalCase(StringUtil.ToPlural(memberProperty.Name));
						if (!CollidesWithExistingName(type, newName))
							memberProperty.Name = newName;

						addImport = true;
					}
				}
			}

			// add all the new collection types to the namespace
			if (!addImport)
				return;

			codeNamespace.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
			foreach (var collection in collections)
			{
				codeNamespace.Types.Add(collection);
			}
		}

		private static bool CollidesWithExistingName(CodeTypeDeclaration codeTypeDeclaration, string memberName)
		{
			// The comparison ignores case, so names differing only in case, which would clash in
			// VB, count as taken.
			return codeTypeDeclaration.Members.Cast<CodeTypeMember>().Any(m => string.Equals(m.Name, memberName, StringComparison.OrdinalIgnoreCase));
		}

		private static XmlSchema GetSchema(string fileName, string content)
		{
			// Content takes priority over the file. Null is returned only when there is no content
			// and no existing file; a null or empty fileName counts as not existing.
			if (string.IsNullOrEmpty(content) && !File.Exists(fileName))
				return null;

			XmlSchema schema;
			if (string.IsNullOrEmpty(content))
			{
				using (var stream = File.OpenRead(fileName))
				using (var reader = CreateSafeReader(stream))
				{
					// With a null validation handler, XmlSchema.Read throws XmlSchemaException on
					// schema errors instead of returning null.
					schema = XmlSchema.Read(reader, null);
				}
			}
			else
			{
				// The content is encoded as UTF-8 before parsing so all characters are kept.
				using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(content)))
				using (var reader = CreateSafeReader(stream))
				{
					schema = XmlSchema.Read(reader, null);
				}
			}

			return schema;
		}

		private static XmlReader CreateSafeReader(Stream stream)
		{
			// DTDs are parsed, but with XmlResolver set to null no external DTDs or entities are
			// fetched.
			return XmlReader.Create(stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = null });
		}
	}

	/// <summary>
	/// Carries the rendered source and the default type name back from GenerateCodeForSchemaTypes.
	/// </summary>
	public class GenerateCodeResult
	{
		public string Source { get; set; }

		public string TypeName { get; set; }
	}
}
