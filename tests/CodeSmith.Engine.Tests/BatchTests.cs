using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using NUnit.Framework;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// The batch generator's job file (BatchTemplateCompiler): the generator is created
	/// uninitialized, as the licence refuses its constructor, and the templates' compile refuses in
	/// turn; a render job's properties are restored on a template compiled behind the check.
	/// </summary>
	[TestFixture]
	public class BatchTests
	{
		private TemplateFolder _folder;
		private BatchCodeGenerator _generator;
		private Hashtable _templates;
		private List<string> _messages;

		[SetUp]
		public void CreateGenerator()
		{
			_folder = new TemplateFolder();
			_generator = (BatchCodeGenerator)FormatterServices.GetUninitializedObject(typeof(BatchCodeGenerator));
			typeof(BatchCodeGenerator).GetField("_templates", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			                          .SetValue(_generator, _templates = new Hashtable(StringComparer.InvariantCultureIgnoreCase));
			_messages = new List<string>();
			_generator.OutputString += (s, e) => _messages.Add(e.Message);
			_generator.GeneratorError += (s, e) => _messages.Add("error: " + e.Message);
		}

		[TearDown]
		public void DeleteFolder() => _folder.Dispose();

		private string Job(params string[] lines)
		{
			return _folder.Write("Job.xml", "<BatchTemplateCompiler>", string.Join("\r\n", lines), "</BatchTemplateCompiler>");
		}

		[Test]
		public void TheGeneratorStaysBehindTheLicence()
		{
			Assert.Throws<NoLicenseException>(() => new BatchCodeGenerator());
		}

		[Test]
		public void TheJobFilesTemplatesAreCompiledBehindTheLicence()
		{
			_folder.Write("Entity.cst", "<%@ Template Language=\"C#\" %>", "x");

			Assert.Throws<NoLicenseException>(() => _generator.GenerateCode(Job("<MasterTemplate>Entity.cst<Table><Name>A</Name></Table></MasterTemplate>")));
			Assert.IsEmpty(_messages);
			Assert.Throws<NoLicenseException>(() => _generator.GenerateCode(Job("<MasterTemplate />", "<Templates><Template>Entity.cst</Template></Templates>")));
			Assert.AreEqual(new[] { "Compiling template " + Path.Combine(_folder.Path, "Entity.cst") + "..." }, _messages);

			// A master template that an earlier run compiled is taken from the cache, not compiled again.
			string master = Path.Combine(_folder.Path, "Entity.cst");
			var compiler = new CodeTemplateCompiler(master);
			typeof(CodeTemplateCompiler).GetField("_compileResult", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
			                            .SetValue(compiler, _folder.Compile("Entity.cst"));
			_templates[master] = compiler;
			Assert.IsTrue(_generator.GenerateCode(Job("<MasterTemplate>Entity.cst</MasterTemplate>", "<RenderJobs><RenderJob><OutputDirectory>out.txt</OutputDirectory></RenderJob></RenderJobs>")));
			Assert.AreEqual("x", File.ReadAllText(Path.Combine(_folder.Path, "out.txt")));
		}

		[Test]
		public void AJobWithoutATemplateFailsAndStopsTheRun()
		{
			string job = Job("<Verbose>true</Verbose>",
				"<RenderJobs><RenderJob><OutputDirectory>out</OutputDirectory><Name>A</Name></RenderJob><RenderJob><Template>Entity.cst</Template></RenderJob></RenderJobs>");

			Assert.IsFalse(_generator.GenerateCode(job));

			// Verbose comes from the file.
			Assert.IsTrue(_generator.Verbose);
			Assert.AreEqual("Processing RenderJob: 1...", _messages[0]);
			Assert.AreEqual("error: Error processing RenderJob: 1 - Object reference not set to an instance of an object", _messages[1]);
			Assert.AreEqual("Stopping RenderJob: 1...", _messages[2]);
			StringAssert.StartsWith("Finished processing RenderJobs. 0 succeeded. 1 failed.", _messages[3]);

			Assert.Throws<FormatException>(() => _generator.GenerateCode(Job("<Verbose>yes</Verbose>")));
		}

		[Test]
		public void ARenderJobsElementsSetTheTemplatesProperties()
		{
			_folder.Write("Entity.cst",
				"<%@ Template Language=\"C#\" %>",
				"<%@ Property Name=\"Name\" Type=\"System.String\" %>",
				"<%@ Property Name=\"Count\" Type=\"System.Int32\" %>",
				"<%@ Property Name=\"Fields\" Type=\"System.Collections.Specialized.StringCollection\" %>",
				"<%= Name %> x<%= Count %>: <%= string.Join(\", \", System.Linq.Enumerable.Cast<string>(Fields)) %>");
			CodeTemplate template = _folder.Create("Entity.cst");

			// As the generator hands them over: the master template's Table, then the job.
			template.RestorePropertiesFromXml("<Table><Count>2</Count><Name>Base</Name></Table>", _folder.Path);
			template.RestorePropertiesFromXml(
				"<RenderJob><Template>Entity.cst</Template><OutputDirectory>out</OutputDirectory><Name>Order</Name>" +
				"<Fields><ArrayOfString><string>Id</string><string>Total</string></ArrayOfString></Fields></RenderJob>", _folder.Path);

			Assert.AreEqual("Order x2: Id, Total", template.RenderToString());
		}
	}
}
