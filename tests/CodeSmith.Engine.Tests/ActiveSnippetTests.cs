using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using NUnit.Framework;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// ActiveSnippets: the alias settings and the generator that expands an alias line. The
	/// generator is created behind its licence check; its template compile is refused by the check.
	/// </summary>
	[TestFixture]
	public class ActiveSnippetTests
	{
		private TemplateFolder _folder;
		private ActiveSnippetMapping _property, _propertyVb;

		[SetUp]
		public void AddMappings()
		{
			_folder = new TemplateFolder();
			string template = _folder.Write("Property.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"C#\" %>",
				"<%@ Property Name=\"Name\" Type=\"System.String\" Description=\"The property's name\" %>",
				"<%@ Property Name=\"Type\" Type=\"System.String\" %>",
				"public <%= Type %> <%= Name %> { get; set; }");
			_property = new ActiveSnippetMapping { Alias = "prop", TargetLanguage = "C#", TargetExtensions = ".cs; .cshtml", TemplateName = "Property", TemplateFile = template, Arguments = { "Name", "Type" } };
			_propertyVb = new ActiveSnippetMapping { Alias = "propvb", TargetLanguage = "VB", TargetExtensions = ".vb", TemplateName = "Property", TemplateFile = template };
			ActiveSnippetConfiguration.Instance.SnippetMappings.Add(_property);
			ActiveSnippetConfiguration.Instance.SnippetMappings.Add(_propertyVb);
		}

		[TearDown]
		public void RemoveMappings()
		{
			ActiveSnippetConfiguration.Instance.SnippetMappings.Remove(_property);
			ActiveSnippetConfiguration.Instance.SnippetMappings.Remove(_propertyVb);
			_folder.Dispose();
		}

		private static (ActiveSnippetGenerator Generator, List<string> Output, List<string> Errors) CreateGenerator()
		{
			Assert.Catch(() => new ActiveSnippetGenerator(), "the licence check");
			var generator = (ActiveSnippetGenerator)FormatterServices.GetUninitializedObject(typeof(ActiveSnippetGenerator));
			var output = new List<string>();
			var errors = new List<string>();
			generator.OutputString += (sender, e) => output.Add(e.Message);
			generator.GeneratorError += (sender, e) => errors.Add(e.Message);
			return (generator, output, errors);
		}

		[Test]
		public void GenerateSnippetGivesTheAliasLinesArgumentsToTheMappedTemplate()
		{
			var (generator, output, errors) = CreateGenerator();

			Assert.IsFalse(generator.GenerateSnippet("    prop Id \"int?\" extra", "Views/Order.cshtml", out string text));

			Assert.IsNull(text);
			Assert.AreEqual("Id", generator.Properties["Name"]);
			Assert.AreEqual("int?", generator.Properties["Type"]);
			Assert.AreEqual(2, generator.Properties.Count, "arguments past the mapping's are dropped");
			StringAssert.Contains("licen", errors.Single().ToLowerInvariant(), "the template compile stays behind the licence check");
			Assert.That(output, Is.EqualTo(new[] { "Failed to compile ActiveSnippet template.\r\n", "Unable to create template instance.\r\n" }));

			// The next snippet on the same generator takes its own arguments.
			Assert.IsFalse(generator.GenerateSnippet("prop Total decimal", ".cs", out text));
			Assert.AreEqual("Total", generator.Properties["Name"]);
			Assert.AreEqual("decimal", generator.Properties["Type"]);
		}

		[Test]
		public void AnUnknownAliasIsReportedWithTheUsageOfTheSnippets()
		{
			var (generator, output, errors) = CreateGenerator();

			Assert.IsFalse(generator.GenerateSnippet("  zz 1", ".cs", out string text));
			Assert.IsNull(text);
			Assert.AreEqual("Error: ActiveSnippet not found for alias 'zz'.", output[0]);
			Assert.AreEqual("ActiveSnippets:\r\n", output[1], "no similar alias: all are listed");
			CollectionAssert.IsSubsetOf(new[] { "  prop - Property (C#)\r\n", "  propvb - Property (VB)\r\n" }, output);

			output.Clear();
			Assert.IsFalse(generator.GenerateSnippet("   ", ".cs", out text));
			Assert.AreEqual("Error: ActiveSnippet alias not found.", output[0]);

			// Similar aliases; the one alias for the extension gets its detailed usage.
			output.Clear();
			generator.OutputUsage("PRO", ".vb");
			Assert.That(output, Is.EqualTo(new[] { "ActiveSnippets:\r\n", "  prop - Property (C#)\r\n", "  propvb - Property (VB)\r\n" }));
			output.Clear();
			generator.OutputUsage("prop x", "a.cs");
			Assert.That(output.Take(6), Is.EqualTo(new[] { "ActiveSnippet:\r\n", "  prop - Property (C#)\r\n", "Usage:\r\n", "  prop <Name> <Type>\r\n", "Parameters:\r\n", "Failed to compile ActiveSnippet template.\r\n" }));
			Assert.IsEmpty(errors.Where(e => !e.ToLowerInvariant().Contains("licen")));
		}

		[Test]
		public void FindTakesTheMappingForTheExtensionElseTheFirstWithTheAlias()
		{
			var configuration = new ActiveSnippetConfiguration();
			var vb = new ActiveSnippetMapping { Alias = "cv", TargetExtensions = ".vb" };
			var cs = new ActiveSnippetMapping { Alias = "cv", TargetExtensions = ".cs,.csx" };
			var other = new ActiveSnippetMapping { Alias = "cx", TargetExtensions = ".cs" };
			configuration.SnippetMappings = new List<ActiveSnippetMapping> { vb, cs, other, new ActiveSnippetMapping { Alias = "cv", TargetExtensions = ".cs,.csx" } };

			Assert.AreEqual(3, configuration.SnippetMappings.Count, "a repeated mapping is dropped");
			Assert.AreSame(cs, configuration.Find("CV", "src/Order.csx"));
			Assert.AreSame(vb, configuration.Find("cv", ".txt"));
			Assert.AreSame(vb, configuration.Find("cv", null));
			Assert.IsNull(configuration.Find("zz", ".cs"));
			Assert.Throws<ArgumentNullException>(() => configuration.Find(null, ".cs"));

			Assert.That(configuration.FindSimilar("c", ".cs"), Is.EqualTo(new[] { vb, cs, other }));
			Assert.That(configuration.FindSimilar("cv", ".cs"), Is.EqualTo(new[] { cs }), "the exact alias for the extension alone");
			Assert.That(configuration.FindSimilar("cv", ".txt"), Is.EqualTo(new[] { vb, cs }));
			Assert.AreSame(configuration.SnippetMappings, configuration.FindSimilar("", ".cs"));
		}

		[Test]
		public void LoadDefaultsMapsTheSampleTemplatesOfEachLanguageFolderAndKeepsTheUsersOwn()
		{
			string samples = Path.Combine(_folder.Path, "Samples");
			string csharp = Path.Combine(samples, "Templates", "ActiveSnippets", "CSharp");
			Directory.CreateDirectory(csharp);
			var sampleDirectory = typeof(Configuration).GetProperty("CodeSmithSampleDirectory");
			object previous = sampleDirectory.GetValue(Configuration.Instance);
			sampleDirectory.SetValue(Configuration.Instance, samples);
			try
			{
				var configuration = new ActiveSnippetConfiguration();
				var own = new ActiveSnippetMapping { Alias = "cv", TargetExtensions = ".vb", TemplateFile = _property.TemplateFile };
				var replaced = new ActiveSnippetMapping { Alias = "cv", TargetExtensions = ".cs", TemplateFile = _property.TemplateFile };
				var broken = new ActiveSnippetMapping { Alias = "gone", TargetExtensions = ".cs", TemplateFile = Path.Combine(_folder.Path, "Gone.cst") };
				configuration.SnippetMappings = new List<ActiveSnippetMapping> { own, replaced, broken };

				configuration.LoadDefaults();
				configuration.LoadDefaults();

				Assert.That(configuration.SnippetMappings.Select(m => m.Alias + m.TargetExtensions), Is.EqualTo(new[] { "cv.vb", "cv.cs", "cx.cs", "te.cs", "tp.cs" }));
				Assert.AreSame(own, configuration.SnippetMappings[0]);
				ActiveSnippetMapping customEvent = configuration.Find("cv", ".cs");
				Assert.AreEqual(Path.Combine(csharp, "CustomEvent.cst"), customEvent.TemplateFile);
				Assert.AreEqual("cv <EventName> <Arguments>", customEvent.SnippetUsage);

				// The HTML defaults, too, keep a user's mapping of their alias for another extension.
				Directory.CreateDirectory(Path.Combine(samples, "Templates", "ActiveSnippets", "HTML"));
				var bootstrap = new ActiveSnippetMapping { Alias = "bsa", TargetExtensions = ".cs", TemplateFile = _property.TemplateFile };
				configuration.SnippetMappings.Add(bootstrap);
				configuration.LoadDefaults();
				CollectionAssert.Contains(configuration.SnippetMappings, bootstrap);
				Assert.AreEqual(".cshtml", configuration.Find("bsa", ".cshtml").TargetExtensions);
			}
			finally
			{
				sampleDirectory.SetValue(Configuration.Instance, previous);
			}
		}
	}
}
