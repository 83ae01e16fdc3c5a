using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using CodeSmith.Engine.Schema;
using NUnit.Framework;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// Project files (.csp): loading, saving and variables, the schema check and upgrade of
	/// cs.exe's /upgrade, and the project generator behind its licence checks (the generator is
	/// created uninitialized, as the licence refuses its constructor, and the templates' compile
	/// refuses in turn, so what runs is the project's handling around them).
	/// </summary>
	[TestFixture]
	public class ProjectFileTests
	{
		private const string Ns = "http://www.codesmithtools.com/schema/csp.xsd";
		private TemplateFolder _folder;

		[SetUp]
		public void CreateFolder() => _folder = new TemplateFolder();

		[TearDown]
		public void DeleteFolder() => _folder.Dispose();

		private string Project(string name, string body, string attributes = "")
		{
			return _folder.Write(name, $"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<codeSmith xmlns=\"{Ns}\"{attributes}>{body}</codeSmith>");
		}

		private static ProjectCodeGenerator CreateGenerator(List<string> messages)
		{
			var generator = (ProjectCodeGenerator)FormatterServices.GetUninitializedObject(typeof(ProjectCodeGenerator));
			var outputs = new List<OutputFile>();
			var references = new List<string>();
			Set(generator, "_innerRegisteredOutputs", outputs);
			Set(generator, "_registeredOutputs", outputs.AsReadOnly());
			Set(generator, "_innerRegisteredReferences", references);
			Set(generator, "_registeredReferences", references.AsReadOnly());
			generator.ContextData = new System.Collections.Specialized.NameValueCollection();
			generator.OutputString += (s, e) => messages.Add(e.Message);
			generator.GeneratorError += (s, e) => messages.Add("error: " + e.Message);
			return generator;
		}

		private static void Set(object target, string field, object value)
		{
			target.GetType().GetField(field, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(target, value);
		}

		[Test]
		public void AProjectLoadsWithItsVariablesAndSavesThemBack()
		{
			string path = Project("Orders.csp",
				"<variables><add key=\"Company\" value=\"Contoso\" /></variables>" +
				"<defaultTemplate path=\"Entity.cst\" />" +
				"<defaultProperties><property name=\"Namespace\">Contoso.Data</property></defaultProperties>" +
				"<propertySets>" +
				"<propertySet name=\"Order\" output=\"Out/Order.cs\"><property name=\"Name\">$(Company)Order</property><property name=\"Namespace\">Contoso.Data</property>" +
				"<property name=\"Source\"><database><connectionString>Server=.;Database=Shop</connectionString></database></property></propertySet>" +
				"<propertySet output=\"" + Path.Combine(_folder.Path, "Out", "Line.cs") + "\" enabled=\"false\" template=\"Line.cst\" />" +
				"</propertySets>");

			CodeSmithProject project = CodeSmithProject.LoadFile(path);

			Assert.AreEqual(path, project.FileName);
			Assert.AreEqual("Entity.cst", project.DefaultTemplate.Path);
			PropertySet order = project.PropertySets[0];
			Assert.AreEqual("ContosoOrder", order.Properties["Name"].Value);
			Assert.IsTrue(order.Properties["Source"].IsComplexType);
			Assert.AreEqual("Order", order.DisplayName);
			Assert.AreEqual("[Default Template: 'Entity.cst']", order.DisplayTemplate);
			Assert.IsFalse(project.PropertySets[1].Enabled);
			Assert.AreEqual(project.PropertySets[1].Output, project.PropertySets[1].DisplayName);

			// Saving puts the variables back in place of their values, turns the connection string
			// into a variable of its own, drops what equals a default property and makes the rooted
			// output relative to the project.
			string saved = Path.Combine(_folder.Path, "Saved.csp");
			project.SaveFile(saved);
			string xml = File.ReadAllText(saved);
			StringAssert.Contains("<property name=\"Name\">$(Company)Order</property>", xml);
			StringAssert.Contains("<connectionString>$(ConnectionString1)</connectionString>", xml);
			StringAssert.Contains("<add key=\"ConnectionString1\" value=\"Server=.;Database=Shop\" />", xml);
			StringAssert.Contains("output=\"Out" + Path.DirectorySeparatorChar + "Line.cs\"", xml);
			Assert.IsFalse(order.Properties.Contains("Namespace"));
			Assert.AreEqual("ContosoOrder", order.Properties["Name"].Value, "the project keeps its values");
			Assert.IsTrue(new SchemaHelper().ValidateFile(saved));

			// The saved file reads back to the same values.
			CodeSmithProject reloaded = CodeSmithProject.LoadFile(saved);
			Assert.AreEqual("ContosoOrder", reloaded.PropertySets[0].Properties["Name"].Value);
			Assert.AreEqual("Server=.;Database=Shop", reloaded.PropertySets[0].Properties["Source"].ChildNodes[0].InnerText.Trim());

			// A clone is a copy; its changes leave the project alone.
			CodeSmithProject clone = reloaded.Clone();
			clone.PropertySets[0].Properties["Name"].Value = "Changed";
			Assert.AreEqual("ContosoOrder", reloaded.PropertySets[0].Properties["Name"].Value);
			Assert.AreEqual(saved, clone.FileName);

			// The path variables follow the file.
			CodeSmithProject fromString = CodeSmithProject.LoadFromString(
				$"<codeSmith xmlns=\"{Ns}\"><variables><add key=\"PropertiesFileDirectory\" value=\"old\" /></variables>" +
				"<propertySets><propertySet><property name=\"Dir\">$(PropertiesFileDirectory)</property></propertySet></propertySets></codeSmith>", false);
			fromString.FileName = path;
			Assert.AreEqual(_folder.Path, CodeSmithProject.ReplaceVariables(fromString).PropertySets[0].Properties["Dir"].Value);
			Assert.AreEqual("[Default Output (0)]", fromString.PropertySets[0].DisplayName);

			// A variable's markup characters stay text, and a project with no sets saves.
			CodeSmithProject marked = CodeSmithProject.LoadFromString(
				$"<codeSmith xmlns=\"{Ns}\"><variables><add key=\"Password\" value=\"a&amp;b&lt;c\" /></variables>" +
				"<propertySets><propertySet><property name=\"Password\">$(Password)</property></propertySet></propertySets></codeSmith>", false);
			marked.FileName = path;
			Assert.AreEqual("a&b<c", CodeSmithProject.ReplaceVariables(marked).PropertySets[0].Properties["Password"].Value);
			new CodeSmithProject { FileName = saved }.SaveFile(saved);
			Assert.AreEqual(0, CodeSmithProject.LoadFile(saved).PropertySets.Count);
		}

		[Test]
		public void TheSchemaRefusesWhatTheProjectFileDoesNotHold()
		{
			var helper = new SchemaHelper();

			Assert.IsFalse(helper.ValidateFile(Project("Unknown.csp", "<templates />")));
			Assert.AreEqual(1, helper.ValidationErrors.Count);
			Assert.IsFalse(helper.ValidateXml($"<codeSmith xmlns=\"{Ns}\" stopOnError=\"maybe\" />"));
			Assert.IsFalse(helper.ValidateXml($"<codeSmith xmlns=\"{Ns}\"><propertySets><propertySet><property>no name</property></propertySet></propertySets></codeSmith>"));
			Assert.AreEqual(3, helper.ValidationErrors.Count);

			// A file without the namespace is an old one: not valid, though nothing in it is wrong.
			Assert.IsFalse(helper.ValidateXml("<codeSmith><propertySets /></codeSmith>"));
			Assert.AreEqual(3, helper.ValidationErrors.Count);
			Assert.IsTrue(helper.ValidateXml($"<codeSmith xmlns=\"{Ns}\" useRelativePaths=\"false\"><singleOutput enabled=\"true\" path=\"All.cs\"><footer>}}</footer><header>x</header></singleOutput>" +
				"<propertySets><propertySet name=\"A\" mergeType=\"InsertRegion\" mergeInit=\"RegionName=Gen\"><property name=\"List\">a<item>b</item></property></propertySet></propertySets></codeSmith>"));
		}

		[Test]
		public void AnOldProjectIsUpgradedIntoTheNamespace()
		{
			string old = _folder.Write("Old.xml",
				"<codeSmith>",
				"  <namespace>Contoso.Data</namespace>",
				"  <imports><import namespace=\"System\" /></imports>",
				"  <variables><add key=\"Company\" value=\"Contoso\" /></variables>",
				"  <defaultTemplate path=\"Entity.cst\" />",
				"  <propertySets>",
				"    <propertySet output=\"Order.cs\"><property name=\"Name\">$(Company)Order</property><property name=\"Columns\"><string>Id</string></property></propertySet>",
				"  </propertySets>",
				"</codeSmith>");
			_folder.Write("Entity.cst", "<%@ Template Language=\"C#\" TargetLanguage=\"C#\" %>", "class X {}");
			string upgraded = Path.Combine(_folder.Path, "New.csp");
			var helper = new SchemaHelper();

			Assert.IsFalse(helper.ValidateFile(old));
			TextWriter console = Console.Out;
			var output = new StringWriter();
			Console.SetOut(output);
			try
			{
				Assert.IsTrue(helper.UpgradeFile(old, upgraded));
			}
			finally
			{
				Console.SetOut(console);
			}

			// The header for the imports and namespace needs the template compiled, which the
			// licence refuses, so the file stays as the transform wrote it.
			StringAssert.Contains("Failed to add single output upgrade to 'New.csp'.", output.ToString());
			CodeSmithProject project = CodeSmithProject.LoadFile(upgraded);
			Assert.AreEqual("ContosoOrder", project.PropertySets[0].Properties["Name"].Value);
			Assert.AreEqual("Id", project.PropertySets[0].Properties["Columns"].ChildNodes[0].InnerText);
			Assert.AreEqual("", project.PropertySets[0].Properties["Columns"].ChildNodes[0].NamespaceURI, "a value's XML is kept as written");
			Assert.AreEqual("Entity.cst", project.DefaultTemplate.Path);
			Assert.IsFalse(project.ShouldSerializeSingleOutput());
			StringAssert.DoesNotContain("import", File.ReadAllText(upgraded));
		}

		[Test]
		public void TheGeneratorStaysBehindTheLicence()
		{
			Assert.Throws<NoLicenseException>(() => new ProjectCodeGenerator());
		}

		[Test]
		public void GeneratingStopsAtTheProjectsEditionCheck()
		{
			_folder.Write("Entity.cst", "<%@ Template Language=\"C#\" %>", "<%@ Property Name=\"Name\" Type=\"System.String\" %>", "class <%= Name %> {}");
			string path = Project("One.csp",
				"<singleOutput enabled=\"true\" path=\"All.cs\"><header>// $(Company)</header></singleOutput>" +
				"<variables><add key=\"Company\" value=\"Contoso\" /></variables>" +
				"<propertySets><propertySet template=\"Entity.cst\" output=\"A.cs\"><property name=\"Name\">A</property></propertySet></propertySets>");
			var messages = new List<string>();
			ProjectCodeGenerator generator = CreateGenerator(messages);
			var events = new List<string>();
			GenerateStartEventHandler started = (s, e) => events.Add("start " + e.ProjectFile + " " + ProjectCodeGenerator.IsGenerating);
			GenerateEndEventHandler ended = (s, e) => events.Add("end " + ProjectCodeGenerator.IsGenerating);
			ProjectCodeGenerator.GenerateStart += started;
			ProjectCodeGenerator.GenerateEnd += ended;
			string directory = Environment.CurrentDirectory;
			try
			{
				Assert.IsFalse(generator.GenerateCode(path));
			}
			finally
			{
				ProjectCodeGenerator.GenerateStart -= started;
				ProjectCodeGenerator.GenerateEnd -= ended;
			}

			// The edition check refuses before any template is compiled; the run still reports its
			// end, leaves the working folder as it was and writes nothing.
			StringAssert.StartsWith("Done rendering outputs: 0 succeeded, 0 failed, 0 skipped", messages[0]);
			StringAssert.StartsWith("error: No valid license", messages[1]);
			Assert.AreEqual(new[] { "start " + path + " True", "end False" }, events);
			Assert.AreEqual(directory, Environment.CurrentDirectory);
			Assert.IsEmpty(generator.RegisteredOutputs);
			Assert.IsEmpty(Directory.GetFiles(_folder.Path, "*.cs"));
		}

		[Test]
		public void EachOutputRendersWithTheProjectsDefaultsUnderItsOwnProperties()
		{
			_folder.Write("Entity.cst", "<%@ Template Language=\"C#\" %>", "<%@ Property Name=\"Namespace\" Type=\"System.String\" %>",
				"<%@ Property Name=\"Name\" Type=\"System.String\" %>", "<%= Namespace %>.<%= Name %>");
			CodeSmithProject project = CodeSmithProject.LoadFile(Project("Two.csp",
				"<defaultTemplate path=\"Entity.cst\" /><defaultProperties><property name=\"Namespace\">Contoso.Data</property></defaultProperties><propertySets>" +
				"<propertySet><property name=\"Name\">Order</property></propertySet>" +
				"<propertySet><property name=\"Name\">Line</property><property name=\"Namespace\">Contoso.Lines</property></propertySet></propertySets>"));
			ProjectCodeGenerator generator = CreateGenerator(new List<string>());
			var restore = typeof(ProjectCodeGenerator).GetMethod("RestoreProperties", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);

			// What the render loop does for each output after the edition check, which refuses here.
			string[] rendered = project.PropertySets.Select(set =>
			{
				CodeTemplate template = _folder.Create("Entity.cst");
				restore.Invoke(generator, new object[] { template, project, set, _folder.Path });
				return template.RenderToString().Trim();
			}).ToArray();

			Assert.AreEqual(new[] { "Contoso.Data.Order", "Contoso.Lines.Line" }, rendered);
		}

		[Test]
		public void AnAsynchronousRunReportsItsEndThroughGeneratorComplete()
		{
			var messages = new List<string>();
			ProjectCodeGenerator generator = CreateGenerator(messages);
			GeneratorCompleteEventArgs complete = null;
			var done = new ManualResetEvent(false);
			generator.GeneratorComplete += (s, e) => { complete = e; done.Set(); };

			generator.GenerateCodeAsync(Path.Combine(_folder.Path, "Missing.csp"));

			Assert.IsTrue(done.WaitOne(TimeSpan.FromSeconds(30)));
			Assert.IsFalse(complete.Result);
			Assert.AreEqual(Path.Combine(_folder.Path, "Missing.csp"), complete.ProjectFile);
			StringAssert.StartsWith("error: Could not find file", messages.Single());

			// A fragment that does not parse is handed back as the run's error.
			done.Reset();
			generator.GenerateCodeAsync(Path.Combine(_folder.Path, "Bad.csp"), "<codeSmith");
			Assert.IsTrue(done.WaitOne(TimeSpan.FromSeconds(30)));
			Assert.IsInstanceOf<InvalidOperationException>(complete.Error);
		}
	}
}
