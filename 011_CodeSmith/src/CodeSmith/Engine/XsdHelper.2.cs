/*
 * Turns an XSD file into compiled classes at runtime. CompileAssemblyFromSchema first fills in
 * default names. It then builds a CodeDom namespace with CreateSchemaCodeDom, which reads the
 * schema, exports one type mapping per top-level element, and rewrites array members with
 * ArraysToGenericList. Finally it renders that namespace as VB or C# source and compiles it,
 * together with a generated assembly-info source, into a DLL. ArraysToCollections and
 * FieldsToProperties are further public rewrites of a CodeNamespace for callers to apply. Every
 * rewrite edits the CodeDom graph in place.
 */
using System;
using System.IO;
using System.CodeDom;
using System.CodeDom.Compiler;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Diagnostics;
using CodeSmith.Core.Helpers;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Helper class to create a schema assembly at runtime
	/// </summary>
	public sealed class XsdHelper
	{
		/// <summary>
		/// Private constructor: the class has only static members, so it is never instantiated.
		/// </summary>
		private XsdHelper(){}

        /// <summary>
        /// Returns the CodeDom CompilerResults rather than throwing on compile errors, so callers
        /// inspect results.Errors. SetDefaults writes AssemblyName and Namespace back into sa, and
        /// the caller sees them.
        /// </summary>
        public static CompilerResults CompileAssemblyFromSchema(SchemaArguments sa)
        {
            SetDefaults(sa);

            string defaultTypeName;
            CodeNamespace schemaCodeNamespace;

            // Create CodeDom
            CreateSchemaCodeDom(sa.Schema, sa.Namespace, out defaultTypeName, out schemaCodeNamespace);

            CodeDomProvider codeProvider = null;
            // OutputLanguage.VB selects the VB provider; CS and any other value fall to the C#
            // provider.
            switch (sa.Language)
            {
                case OutputLanguage.VB:
                    codeProvider = new Microsoft.VisualBasic.VBCodeProvider();
                    break;
                default:
                    codeProvider = new Microsoft.CSharp.CSharpCodeProvider();
                    break;
            }

            // Map to file
            string classOutputPath = Path.Combine(sa.Output, sa.AssemblyName);

            // Create Code
            StringWriter sw = new StringWriter();
            CodeGeneratorOptions options = new CodeGeneratorOptions();
            // Renders only the namespace, with default generator options, into the StringWriter;
            // the resulting string becomes the second compiled source.
            codeProvider.GenerateCodeFromNamespace(schemaCodeNamespace, sw, options);

            CompilerParameters cp = new CompilerParameters();

            // Compiles with optimization enabled.
            cp.CompilerOptions = "/optimize";
            // The output path is Path.Combine of sa.Output and sa.AssemblyName; for example, 'bin'
            // and 'Orders.Schema.dll' give 'bin\Orders.Schema.dll' on Windows.
            cp.OutputAssembly = classOutputPath;
            // With a debugger attached, temporary files go to the current directory and are kept,
            // since keepFiles is Debugger.IsAttached, which is true here. Otherwise the compiler's
            // default temp handling applies.
            if (Debugger.IsAttached)
                cp.TempFiles = new TempFileCollection(".", Debugger.IsAttached);

            // Only these two assemblies are referenced beyond the core library, so the generated
            // code can use types from nothing else.
            cp.ReferencedAssemblies.Add("System.dll");
            cp.ReferencedAssemblies.Add("System.Xml.dll");

            // Compiles two sources in order: the assembly-level attributes from GetAssemblyInfo,
            // then the generated schema classes.
            CompilerResults results = codeProvider.CompileAssemblyFromSource(cp, new[] { GetAssemblyInfo(sa), sw.ToString() });

            return results;
        }

        /// <summary>
        /// Builds assembly attributes named after the schema's file name: a schema path ending in
        /// Orders.xsd gives title and product 'Orders.xsd'. Version and file version are fixed at
        /// 1.0.0.0.
        /// </summary>
        private static string GetAssemblyInfo(SchemaArguments sa)
        {
            string schemaName = Path.GetFileName(sa.Schema);

            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("[assembly: System.Reflection.AssemblyTitle(\"{0}\")]\n", schemaName);
            sb.AppendFormat("[assembly: System.Reflection.AssemblyDescription(\"Assembly Built from Schema {0}\")]\n", schemaName);
            sb.AppendFormat("[assembly: System.Reflection.AssemblyProduct(\"{0}\")]\n", schemaName);
            sb.Append("[assembly: System.Reflection.AssemblyVersion(\"1.0.0.0\")]\n");
            sb.Append("[assembly: System.Reflection.AssemblyFileVersion(\"1.0.0.0\")]\n");

            return sb.ToString();
        }

        /// <summary>
        /// Fills only null or empty values, from the schema file name without its extension. For
        /// example, 'Orders.xsd' gives AssemblyName 'Orders.Schema.dll' and Namespace
        /// 'Orders.Schema'. Values the caller set are kept.
        /// </summary>
        private static void SetDefaults(SchemaArguments sa)
        {
            if (string.IsNullOrEmpty(sa.AssemblyName))
                sa.AssemblyName = Path.GetFileNameWithoutExtension(sa.Schema) + ".Schema.dll";

            if (string.IsNullOrEmpty(sa.Namespace))
                sa.Namespace = Path.GetFileNameWithoutExtension(sa.Schema) + ".Schema";
        }

		/// <summary>
		/// Creates a CodeDom graph from a schema file
		/// </summary>
		/// <param name="schemaFile">the schmea file</param>
		/// <param name="defaultTypeName">the default element type</param>
		/// <param name="schemaCodeNamespace">the CodeNamespace to generate</param>
		public static void CreateSchemaCodeDom(string schemaFile, out string defaultTypeName, out CodeNamespace schemaCodeNamespace)
		{
			// Uses 'XsdTemp' as the namespace for the generated classes.
			CreateSchemaCodeDom(schemaFile, "XsdTemp", out defaultTypeName, out schemaCodeNamespace);
		}

		/// <summary>
		/// Creates a CodeDom graph from a schema file
		/// </summary>
		/// <param name="schemaFile">the schmea file</param>
		/// <param name="classNamespace">the namespace to put the classes in</param>
		/// <param name="defaultTypeName">the default element type</param>
		/// <param name="schemaCodeNamespace">the CodeNamespace to generate</param>
		public static void CreateSchemaCodeDom(string schemaFile, string classNamespace, out string defaultTypeName, out CodeNamespace schemaCodeNamespace)
		{
			// Open Schema
			XmlSchema schema = null;
			// Opens the file read-only while letting other readers share it; a missing file makes
			// the FileStream constructor throw.
			using (FileStream stream = new FileStream(schemaFile, FileMode.Open, FileAccess.Read, FileShare.Read))
			{
				XmlReaderSettings settings = new XmlReaderSettings();
				// DTDs in the schema are parsed, but with XmlResolver null no external entity or
				// DTD file is fetched.
				settings.DtdProcessing = DtdProcessing.Parse;
				settings.XmlResolver = null;
				using (XmlReader reader = XmlReader.Create(stream, settings))
				{
					// With a null validation handler, schema read errors throw an exception
					// instead of going to a callback.
					schema = XmlSchema.Read(reader, null);
				}
			}

			// The importer resolves element names against this one schema only.
			XmlSchemaImporter schemaImporter = new XmlSchemaImporter(new XmlSchemas { schema });
            // 'object' stays the result when the schema has no top-level element.
            defaultTypeName = "object";
            schemaCodeNamespace = new CodeNamespace(classNamespace);
            
            // The exporter writes classes straight into schemaCodeNamespace; GenerateProperties
            // makes it emit properties backed by fields rather than public fields.
            XmlCodeExporter schemaExporter = new XmlCodeExporter(schemaCodeNamespace,null,CodeGenerationOptions.GenerateProperties);
                		
            // Only top-level items are scanned, and each top-level element overwrites
            // defaultTypeName, so the last one wins. For example, <order type="OrderType"/>
            // followed by a <note> with an inline type leaves 'note'.
            foreach(XmlSchemaObject schemaObject in schema.Items) 
            {
                if(schemaObject is XmlSchemaElement)
                {
                    // A named type takes precedence; an inline anonymous type has an empty
                    // SchemaTypeName, so the element's own name is used.
                    if(((XmlSchemaElement)schemaObject).SchemaTypeName.Name.Length > 0) 
                    {
                        defaultTypeName = ((XmlSchemaElement)schemaObject).SchemaTypeName.Name;
                    }
                    else 
                    {
                        defaultTypeName = ((XmlSchemaElement)schemaObject).Name;
                    }

                    // Build Code Model
                    XmlTypeMapping schemaTypeMapping = schemaImporter.ImportTypeMapping(new XmlQualifiedName(((XmlSchemaElement)schemaObject).Name,schema.TargetNamespace));
                    // Each element's mapping is imported by its name in the schema's target
                    // namespace and exported as classes into the namespace.
                    schemaExporter.ExportTypeMapping(schemaTypeMapping);
                }
            }
            
            // Rewrites array members of the exported classes into collection types before
            // returning.
            ArraysToGenericList(schemaCodeNamespace, schema);  
        }
		
		/// <summary>
		/// Replaces array-typed members of each class or struct with named collection types derived
		/// from List&lt;T&gt;. Fields drive class creation, so Item[] yields class ItemCollection :
		/// List&lt;Item&gt;. Properties get the same type name and, where free, a plural name. New
		/// classes are appended after the scan, and System.Collections.Generic is imported only
		/// when something changed.
		/// </summary>
		public static void ArraysToGenericList(CodeNamespace code, System.Xml.Schema.XmlSchema schema)
		{
		    bool addedNamespace = false;
		    // Collection classes made so far, searched by name so that one element type yields one
		    // class.
		    ArrayList collections = new ArrayList();

		    // code.Types is enumerated directly, so new classes wait in collections until the loop
		    // ends.
		    foreach (CodeTypeDeclaration typeDeclaration in code.Types)
		    {
		        if (typeDeclaration.IsClass || typeDeclaration.IsStruct)
		        {
		            // Members are copied to an array, and the loop works on that snapshot.
		            CodeTypeMember[] members = new CodeTypeMember[typeDeclaration.Members.Count];
		            typeDeclaration.Members.CopyTo(members, 0);
		            foreach (CodeTypeMember member in members)
		            {
		                // ArrayElementType is non-null only for array types, so this picks fields
		                // declared as arrays.
		                if (member is CodeMemberField && ((CodeMemberField) member).Type.ArrayElementType != null)
		                {
		                    CodeMemberField field = member as CodeMemberField;
		                    string collectionName = field.Type.ArrayElementType.BaseType + "Collection";

		                    // Strips 'System.' only when no other dot follows. System.String gives
		                    // StringCollection, while System.Xml.XmlNode keeps
		                    // System.Xml.XmlNodeCollection, which the next step turns into
		                    // SystemXmlXmlNodeCollection.
		                    if (collectionName.StartsWith("System.") && (collectionName.IndexOf(".", 7) == -1))
		                        collectionName = collectionName.Substring(7);

		                    // Removes any remaining dots so that the name is a single identifier.
		                    collectionName = collectionName.Replace(".", "");

                            // An exact, case-sensitive name lookup; a second array field with the
                            // same element type reuses the existing class.
                            if (IndexOfCollectionName(collections, collectionName) == -1)
                            {
                                var collectionReference = new CodeTypeReference(typeof(List<>));
                                // The generic argument is the array's element type, so Item[] maps
                                // to List<Item>.
                                collectionReference.TypeArguments.Add(field.Type.ArrayElementType);
                                addedNamespace = true;

                                CodeTypeDeclaration collection = new CodeTypeDeclaration(collectionName);
                                collection.BaseTypes.Add(collectionReference);
                                collection.Attributes = MemberAttributes.Public | MemberAttributes.Final;
                                collections.Add(collection);
                            }

		                    // The field keeps its name, and only its type changes, e.g. from
		                    // Item[] to ItemCollection.
		                    field.Type = new CodeTypeReference(collectionName);
		                }
                        else if (member is CodeMemberProperty && ((CodeMemberProperty) member).Type.ArrayElementType != null)
                        {
                            // Properties take the collection type name but create no class here;
                            // they are also renamed to the plural form when no member already has
                            // that name.
                            var field = member as CodeMemberProperty;
                            
                            string collectionName = field.Type.ArrayElementType.BaseType + "Collection";

                            if (collectionName.StartsWith("System.") && (collectionName.IndexOf(".", 7) == -1))
                                collectionName = collectionName.Substring(7);

                            collectionName = collectionName.Replace(".", "");

                            field.Type = new CodeTypeReference(collectionName);

                            // MemberExists compares case-insensitively, so the property keeps its
                            // current name if any member already uses the ToPlural form in any
                            // casing.
                            if (!MemberExists(typeDeclaration, field.Name.ToPlural()))
                                field.Name = field.Name.ToPlural();

                            // An array property also triggers the import.
                            addedNamespace = true;
                        }
		            }
		        }
		    }

		    // The import and the new classes are added only after enumeration of code.Types has
		    // ended, which keeps that foreach valid.
		    if (addedNamespace)
		    {
                code.Imports.Add(new CodeNamespaceImport("System.Collections.Generic"));
              
                foreach (CodeTypeDeclaration col in collections)
		            code.Types.Add(col);
		    }
		}

		/// <summary>
		/// Like ArraysToGenericList, but for fields only. Each element type gets a
		/// CollectionBase-derived class from GetCollection, added to code.Types at once. Each array
		/// field is renamed to its plural, where free, and retyped to that class.
		/// </summary>
		public static void ArraysToCollections(CodeNamespace code, System.Xml.Schema.XmlSchema schema)
		{
			// Types are copied first because new collection classes are added to code.Types inside
			// the loop. Enumerating code.Types itself would then throw, and the snapshot also
			// keeps the new classes from being scanned.
			CodeTypeDeclaration[] types = new CodeTypeDeclaration[code.Types.Count];
			code.Types.CopyTo(types, 0);
			ArrayList collections = new ArrayList();

			foreach (CodeTypeDeclaration typeDeclaration in types)
			{
				if (typeDeclaration.IsClass || typeDeclaration.IsStruct)
				{
					// Members are enumerated directly; renaming or retyping a member changes the
					// member, not the collection.
					foreach (CodeTypeMember member in typeDeclaration.Members)
					{
						if (member is CodeMemberField && ((CodeMemberField)member).Type.ArrayElementType != null)
						{
							CodeMemberField field = (CodeMemberField)member;
							string collectionName = field.Type.ArrayElementType.BaseType + "Collection";

							if (collectionName.StartsWith("System.") && (collectionName.IndexOf(".", 7) == -1))
								collectionName = collectionName.Substring(7);

							collectionName = collectionName.Replace(".", "");

							if (IndexOfCollectionName(collections, collectionName) == -1)
							{
								CodeTypeDeclaration collection = GetCollection(field.Type.ArrayElementType, collectionName);
								collections.Add(collection);
								code.Types.Add(collection);
							}

							// The plural name is skipped when any member already uses it, compared
							// case-insensitively.
							if (!MemberExists(typeDeclaration, field.Name.ToPlural()))
								field.Name = field.Name.ToPlural();

							field.Type = new CodeTypeReference(collectionName);
						}
					}
				}
			}
		}

        /// <summary>
        /// Case-insensitive name search over all members of the type; returns true on the first
        /// match.
        /// </summary>
        private static bool MemberExists(CodeTypeDeclaration typeDeclaration, string name)
        {
            foreach (CodeTypeMember typeMember in typeDeclaration.Members)
            {
                if (String.Compare(typeMember.Name, name, true) == 0)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Linear search by exact, case-sensitive name that returns -1 when no entry matches.
        /// Entries must be CodeTypeDeclaration or the cast throws.
        /// </summary>
        private static int IndexOfCollectionName(ArrayList collections, string name)
		{
			for (int i = 0; i < collections.Count; i++)
			{
				if (((CodeTypeDeclaration)collections[i]).Name == name)
					return i;
			}
			return -1;
		}

		/// <summary>
		/// Builds a typed wrapper over CollectionBase. Add(value) returns InnerList.Add's result.
		/// An int-indexed Item reads InnerList with a cast to the element type and writes the value
		/// straight back.
		/// </summary>
		private static CodeTypeDeclaration GetCollection(CodeTypeReference forType, string collectionName)
		{
			CodeTypeDeclaration collection = new CodeTypeDeclaration(collectionName);
			collection.BaseTypes.Add(typeof(System.Collections.CollectionBase));
			collection.Attributes = MemberAttributes.Public | MemberAttributes.Final;

			// Add Method
			CodeMemberMethod addMethod = new CodeMemberMethod();
			addMethod.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			addMethod.Name = "Add";
			// Add returns int because InnerList.Add returns the index of the new item.
			addMethod.ReturnType = new CodeTypeReference(typeof(System.Int32));
			addMethod.Parameters.Add(new CodeParameterDeclarationExpression(forType, "value"));

			CodeExpression innerListProp = new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "InnerList");
			CodeExpression[] paramArray = new CodeExpression[1];
			paramArray[0] = new CodeArgumentReferenceExpression("value");
			CodeExpression addMethodExp = new CodeMethodInvokeExpression(innerListProp, "Add", paramArray);
			addMethod.Statements.Add(new CodeMethodReturnStatement(addMethodExp));
			collection.Members.Add(addMethod);

			// Add Indexer
			CodeMemberProperty attributeProp = new CodeMemberProperty();
			attributeProp.Attributes = MemberAttributes.Public | MemberAttributes.Final;
			// A property named Item that has a parameter; the C# generator writes it as the
			// indexer this[int idx].
			attributeProp.Name = "Item";
			attributeProp.Type = forType;
			attributeProp.Parameters.Add(new CodeParameterDeclarationExpression(typeof(System.Int32), "idx"));
			attributeProp.HasGet = true;
			attributeProp.HasSet = true;

			CodeExpression innerListItem = new CodeIndexerExpression(new CodePropertyReferenceExpression(new CodeBaseReferenceExpression(), "InnerList"), new CodeArgumentReferenceExpression("idx"));
			// The getter casts because InnerList stores object.
			attributeProp.GetStatements.Add(new CodeMethodReturnStatement(new CodeCastExpression(forType, innerListItem)));
			// The setter writes the value into InnerList at idx.
			attributeProp.SetStatements.Add(new CodeAssignStatement(innerListItem, new CodeArgumentReferenceExpression("value")));

			collection.Members.Add(attributeProp);

			return collection;
		}

		/// <summary>
		/// Turns each field of every class or struct into a private backing field plus a property.
		/// The property takes the field's old name, access attributes, type, custom attributes and
		/// comments, so field Name becomes _name behind property Name.
		/// </summary>
		public static void FieldsToProperties(CodeNamespace code, System.Xml.Schema.XmlSchema schema)
		{
			foreach (CodeTypeDeclaration typeDeclaration in code.Types)
			{
				if (typeDeclaration.IsClass || typeDeclaration.IsStruct)
				{
					// Members are snapshotted because new properties are added to the same
					// collection inside the loop; the snapshot also keeps those properties from
					// being scanned.
					CodeTypeMember[] members = new CodeTypeMember[typeDeclaration.Members.Count];
					typeDeclaration.Members.CopyTo(members, 0);
					foreach (CodeTypeMember member in members)
					{
						if (member is CodeMemberField)
						{
                            CodeMemberProperty prop = new CodeMemberProperty();
                            prop.Name = member.Name;
                            prop.Attributes = member.Attributes;
                            prop.Type = ((CodeMemberField)member).Type;
                            prop.CustomAttributes.AddRange(member.CustomAttributes);
                            // Custom attributes and comments move to the property, so they end up
                            // only on the property and not on the backing field.
                            member.CustomAttributes.Clear();
                            prop.Comments.AddRange(member.Comments);
                            member.Comments.Clear();

                            member.Attributes = MemberAttributes.Private;

							// Lower-cases just the first character and adds an underscore prefix:
							// Name becomes _name, and URL becomes _uRL. An empty name throws
							// IndexOutOfRangeException at name[0].
							char[] name = member.Name.ToCharArray();
							name[0] = Char.ToLower(name[0]);
							member.Name = "_" + new string(name);

                            prop.HasGet = true;
                            prop.HasSet = true;

                            // Get and set both go through this._name, so the property reads and
                            // writes the renamed field.
                            prop.GetStatements.Add(new CodeMethodReturnStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member.Name)));
                            prop.SetStatements.Add(new CodeAssignStatement(new CodeFieldReferenceExpression(new CodeThisReferenceExpression(), member.Name), new CodeArgumentReferenceExpression("value")));

							typeDeclaration.Members.Add(prop);
						}
					}
				}
			}
		}
	}
}
