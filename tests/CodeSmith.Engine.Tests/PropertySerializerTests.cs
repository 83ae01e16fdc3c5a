using System.Collections;
using System.IO;
using System.Reflection;
using System.Xml;
using NUnit.Framework;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// Properties kept by their serializers (XML, JSON, XML schema) in property files and in the
	/// property set cache.
	/// </summary>
	[TestFixture]
	public class PropertySerializerTests
	{
		private TemplateFolder _folder;

		[OneTimeSetUp]
		public void CompileTemplate()
		{
			_folder = new TemplateFolder();
			_folder.Write("Order.xsd", XsdTests.OrderSchema);
			_folder.Write("data.xml", "<catalog><book /></catalog>");
			_folder.Write("Report.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"Text\" %>",
				"<%@ XmlProperty Name=\"Data\" Optional=\"True\" %>",
				"<%@ Property Name=\"Numbers\" Type=\"System.Int32[]\" Serializer=\"CodeSmith.Engine.Serialization.JsonPropertySerializer\" Default=\"[1,2]\" %>",
				"<%@ Property Name=\"Schema\" Type=\"System.Xml.Schema.XmlSchema\" Serializer=\"CodeSmith.Engine.XmlSchemaSerializer\" Default=\"Order.xsd\" %>",
				"<%@ Property Name=\"Title\" Type=\"System.String\" Default=\"Report\" %>",
				"<%= Title %> <%= Data == null ? \"-\" : Data.DocumentElement.FirstChild.OuterXml %> <%= string.Join(\",\", Numbers) %> <%= ((System.Xml.Schema.XmlSchemaElement)Schema.Items[0]).Name %>");
		}

		[OneTimeTearDown]
		public void DeleteFolder() => _folder.Dispose();

		private CodeTemplate Create() => _folder.Create("Report.cst");

		[Test]
		public void SerializedPropertiesAreSavedToAPropertyFileAndRestored()
		{
			CodeTemplate template = Create();
			Assert.AreEqual("Report - 1,2 Order", template.RenderToString(), "the defaults, parsed by the serializers");

			template.RestorePropertiesFromHashtable(new Hashtable { { "Data", "<catalog><book id=\"1\" /></catalog>" }, { "Numbers", "[3,4,5]" }, { "Title", "Books" } });
			string expected = "Books <book id=\"1\" /> 3,4,5 Order";
			Assert.AreEqual(expected, template.RenderToString());

			string file = Path.Combine(_folder.Path, "Books.csp");
			template.SavePropertiesToXmlFile(file);
			var saved = new XmlDocument();
			saved.Load(file);
			var ns = new XmlNamespaceManager(saved.NameTable);
			ns.AddNamespace("p", saved.DocumentElement.NamespaceURI);
			Assert.AreEqual("[3,4,5]", saved.SelectSingleNode("//p:property[@name='Numbers']", ns).InnerText, "JSON");
			string schema = saved.SelectSingleNode("//p:property[@name='Schema']", ns).InnerText;
			Assert.IsTrue(Path.IsPathRooted(schema) && schema.EndsWith("Order.xsd") && File.Exists(schema), "the schema's file: " + schema);
			Assert.AreEqual("book", saved.SelectSingleNode("//p:property[@name='Data']/catalog/book", ns)?.Name, "the document itself");

			CodeTemplate restored = Create();
			restored.RestorePropertiesFromXmlFile(file);
			Assert.AreEqual(expected, restored.RenderToString());
		}

		[Test]
		public void AnXmlValueReadFromAFileIsSavedAsThatFile()
		{
			string file = _folder.Write("FromFile.csp",
				"<?xml version=\"1.0\"?>",
				"<codeSmith xmlns=\"http://www.codesmithtools.com/schema/csp.xsd\">",
				"  <propertySets><propertySet><property name=\"Data\">data.xml</property><property name=\"Numbers\">not json</property></propertySet></propertySets>",
				"</codeSmith>");
			CodeTemplate template = Create();
			template.RestorePropertiesFromXmlFile(file);

			template.Validate();
			Assert.AreEqual("Numbers", ((PropertyRequiredValidationError)template.ValidationErrors[0]).PropertyName, "text that is not JSON leaves no value");
			template.RestorePropertiesFromHashtable(new Hashtable { { "Numbers", "[0]" } });
			Assert.AreEqual("Report <book /> 0 Order", template.RenderToString());
			StringAssert.Contains("data.xml</property>", template.SavePropertiesToXml());
		}

		[Test]
		public void ThePropertySetCacheKeepsATemplatesValuesBetweenRuns()
		{
			PropertyInfo cacheDirectory = typeof(Configuration).GetProperty("PropertySetCacheDirectory");
			object previous = cacheDirectory.GetValue(Configuration.Instance);
			cacheDirectory.SetValue(Configuration.Instance, Path.Combine(_folder.Path, "PropertySetCache"));
			try
			{
				CodeTemplate template = Create();
				PropertySetCache.LoadPropertySetFromCache(template);
				Assert.AreEqual("Report - 1,2 Order", template.RenderToString(), "nothing cached yet");

				template.RestorePropertiesFromHashtable(new Hashtable { { "Title", "Cached" }, { "Numbers", "[9]" } });
				PropertySetCache.SavePropertySetToCache(template);
				CodeTemplate next = Create();
				PropertySetCache.LoadPropertySetFromCache(next);
				Assert.AreEqual("Cached - 9 Order", next.RenderToString());

				// A cache file that does not read leaves the defaults.
				foreach (string cached in Directory.GetFiles(Path.Combine(_folder.Path, "PropertySetCache")))
					File.WriteAllText(cached, "<broken");
				next = Create();
				PropertySetCache.LoadPropertySetFromCache(next);
				Assert.AreEqual("Report - 1,2 Order", next.RenderToString());
			}
			finally
			{
				cacheDirectory.SetValue(Configuration.Instance, previous);
			}
		}
	}
}
