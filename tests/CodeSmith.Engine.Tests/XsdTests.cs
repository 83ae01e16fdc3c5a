/*
 * Tests the schema helper against one order schema, an Order element with repeated string Items
 * and an int Id attribute. The schema is compiled into a loadable assembly, checked from a file or
 * from given text, and turned into source for its types. It also types an XmlProperty directive
 * whose value loads from XML text or a file path. Each test works in a temporary template folder
 * that TearDown deletes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Schema;
using NUnit.Framework;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// XsdHelper: the schema assembly csxsd builds, the schema check and model of the XmlProperty
	/// directive, and the source of a schema's types.
	/// </summary>
	[TestFixture]
	public class XsdTests
	{
		/// <summary>
		/// Internal so other tests can reuse it; the unbounded Item element is what produces a
		/// collection class.
		/// </summary>
		internal const string OrderSchema =
			"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n" +
			"<xs:schema xmlns:xs=\"http://www.w3.org/2001/XMLSchema\" elementFormDefault=\"qualified\">\r\n" +
			"  <xs:element name=\"Order\">\r\n" +
			"    <xs:complexType>\r\n" +
			"      <xs:sequence>\r\n" +
			"        <xs:element name=\"Item\" type=\"xs:string\" minOccurs=\"0\" maxOccurs=\"unbounded\" />\r\n" +
			"      </xs:sequence>\r\n" +
			"      <xs:attribute name=\"Id\" type=\"xs:int\" />\r\n" +
			"    </xs:complexType>\r\n" +
			"  </xs:element>\r\n" +
			"</xs:schema>\r\n";

		private TemplateFolder _folder;

		[SetUp]
		public void CreateFolder() => _folder = new TemplateFolder();

		[TearDown]
		public void DeleteFolder() => _folder.Dispose();

		[Test]
		public void CompileAssemblyFromSchemaBuildsTheSchemasClassesWithCollections()
		{
			// Only the schema and the output folder are given; the assembly name and namespace are
			// filled in from the schema's file name.
			var arguments = new SchemaArguments { Schema = _folder.Write("Order.xsd", OrderSchema), Output = _folder.Path };

			var results = XsdHelper.CompileAssemblyFromSchema(arguments);

			// The errors are joined into the message so a failure shows the compiler output.
			Assert.IsEmpty(results.Errors.Cast<object>(), string.Join("\n", results.Errors.Cast<object>()));
			Assert.AreEqual("Order.Schema.dll", arguments.AssemblyName);
			Assert.AreEqual("Order.Schema", arguments.Namespace);
			// Loading from the bytes leaves the file unlocked for TearDown to delete.
			Assembly assembly = Assembly.Load(File.ReadAllBytes(Path.Combine(_folder.Path, "Order.Schema.dll")));
			Assert.AreEqual("Order.xsd", assembly.GetCustomAttribute<AssemblyTitleAttribute>().Title);
			Type order = assembly.GetType("Order.Schema.Order", true);
			// The repeated Item element becomes an Items property typed as a generated
			// StringCollection derived from List<string>.
			Type items = order.GetProperty("Items").PropertyType;
			Assert.AreEqual("Order.Schema.StringCollection", items.FullName);
			Assert.AreEqual(typeof(List<string>), items.BaseType);

			// The classes read the schema's documents.
			var serializer = new System.Xml.Serialization.XmlSerializer(order);
			object value = serializer.Deserialize(new StringReader("<Order Id=\"7\"><Item>a</Item><Item>b</Item></Order>"));
			Assert.AreEqual(7, order.GetProperty("Id").GetValue(value));
			CollectionAssert.AreEqual(new[] { "a", "b" }, (IEnumerable)order.GetProperty("Items").GetValue(value));
		}

		[Test]
		public void SchemasAreCheckedFromTheirFileOrTheGivenContent()
		{
			string path = _folder.Write("Order.xsd", OrderSchema);

			Assert.IsTrue(XsdHelper.IsValidSchema(path));
			// With content given, the text is checked instead of the file, which need not exist.
			Assert.IsTrue(XsdHelper.IsValidSchema(Path.Combine(_folder.Path, "Unsaved.xsd"), OrderSchema));
			// A missing file or a null path gives false instead of an exception.
			Assert.IsFalse(XsdHelper.IsValidSchema(Path.Combine(_folder.Path, "Missing.xsd")));
			Assert.IsFalse(XsdHelper.IsValidSchema(null));
			// Content that is not well formed throws XmlSchemaException rather than returning
			// false.
			Assert.Throws<XmlSchemaException>(() => XsdHelper.IsValidSchema(path, OrderSchema.Replace("xs:sequence>", "xs:sequenceX>")));
		}

		[Test]
		public void GenerateCodeForSchemaTypesWritesTheTypesAndNamesTheRootType()
		{
			// A null path with the schema text as content; the error callback fails the test on
			// any problem reported.
			GenerateCodeResult result = XsdHelper.GenerateCodeForSchemaTypes(null, OrderSchema, OutputLanguage.CS, error => Assert.Fail(error.Description));

			// The type name reported is that of the root element.
			Assert.AreEqual("Order", result.TypeName);
			StringAssert.Contains("public partial class Order", result.Source);
			StringAssert.Contains("public class StringCollection : System.Collections.Generic.List<string>", result.Source);
			StringAssert.DoesNotContain("namespace _CST", result.Source, "the types alone");

			// Names beyond ASCII are kept.
			result = XsdHelper.GenerateCodeForSchemaTypes(null, OrderSchema.Replace("\"Item\"", "\"Straße\""), OutputLanguage.CS, error => Assert.Fail(error.Description));
			StringAssert.Contains("Straße", result.Source);
		}

		[Test]
		public void AnXmlPropertyWithASchemaIsTypedByItAndLoadsItsValueFromXmlOrAFile()
		{
			_folder.Write("Order.xsd", OrderSchema);
			_folder.Write("Order.xml", "<Order Id=\"3\"><Item>pen</Item></Order>");
			_folder.Write("Order.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"Text\" %>",
				"<%@ XmlProperty Name=\"Order\" Schema=\"Order.xsd\" %>",
				"Order <%= Order.Id %>: <%= string.Join(\", \", Order.Items) %>");
			// Create compiles through the helper and fails the test unless compiling succeeds.
			CodeTemplate template = _folder.Create("Order.cst");

			// The property's type is the schema's generated Order class.
			Assert.AreEqual("Order", template.GetPropertyInfo("Order", false).PropertyType.Name);
			// The stored value may be XML text or the path of a file holding it; both load into an
			// Order.
			template.RestorePropertiesFromHashtable(new Hashtable { { "Order", "<Order Id=\"7\"><Item>a</Item><Item>b</Item></Order>" } });
			Assert.AreEqual("Order 7: a, b", template.RenderToString());
			template.RestorePropertiesFromHashtable(new Hashtable { { "Order", Path.Combine(_folder.Path, "Order.xml") } });
			Assert.AreEqual("Order 3: pen", template.RenderToString());

			// The values carried over a recompile (as a template session does) are kept in their
			// serializer's stored form, as the schema's classes are compiled anew.
			CodeTemplate recompiled = _folder.Create("Order.cst");
			// A second compile yields a new assembly, so its Order type differs from the first
			// one's.
			Assert.AreNotEqual(template.GetType().Assembly, recompiled.GetType().Assembly);
			// The values are copied across assemblies in their stored form and rebuilt as the new
			// assembly's type.
			recompiled.RestorePropertiesFromHashtable(template.SavePropertiesToHashtable());
			Assert.AreEqual("Order 3: pen", recompiled.RenderToString());

			// A schema that does not read is the template's error.
			_folder.Write("Order.xsd", OrderSchema.Replace("</xs:sequence>", ""));
			TemplateParseResult result = _folder.Engine.Parse("Order.cst");
			Assert.IsFalse(result.Success);
			StringAssert.Contains("Order.xsd", result.Errors.ToString());
		}
	}
}
