using System;
using System.Collections.Generic;
using System.IO;
using NUnit.Framework;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// The merge strategies the configuration's aliases name, merging a template's output into
	/// an existing file through CodeTemplate.RenderToFile.
	/// </summary>
	[TestFixture]
	public class MergeStrategyTests
	{
		private TemplateFolder _folder;
		private CodeTemplate _template;

		[OneTimeSetUp]
		public void CompileTemplate()
		{
			_folder = new TemplateFolder();
			_folder.Write("Body.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"C#\" %>",
				"<%@ Property Name=\"Body\" Type=\"System.String\" %>",
				"<%= Body %>");
			_template = _folder.Create("Body.cst");
		}

		[OneTimeTearDown]
		public void DeleteFolder() => _folder.Dispose();

		private static IMergeStrategy Create(string alias, string init)
		{
			var strategy = (IMergeStrategy)Activator.CreateInstance(Util.GetMergeType(alias));
			strategy.Init(init);
			return strategy;
		}

		private string Merge(IMergeStrategy strategy, string existing, string output)
		{
			string file = Path.Combine(_folder.Path, "Merged.cs");
			File.Delete(file);
			if (existing != null)
				File.WriteAllText(file, existing);

			_template.GetPropertyInfo("Body", false).SetValue(_template, output, null);
			_template.RenderToFile(file, strategy);
			return File.ReadAllText(file);
		}

		private static string Lines(params string[] lines) => string.Join("\r\n", lines) + "\r\n";

		[Test]
		public void InsertRegionPutsTheOutputIntoTheNamedRegionOfTheExistingFile()
		{
			IMergeStrategy strategy = Create(" insertregion ", "RegionName = Generated");
			Assert.IsInstanceOf<InsertRegionMergeStrategy>(strategy);
			var registered = new List<string>();
			_template.OutputRegistered += (sender, e) => registered.Add(e.OutputFile.OutputFileName);

			string existing = Lines("class A", "{", "    #region Fields", "    int kept;", "    #endregion",
				"    #region generated ", "    int old;", "    #region Inner", "    #endregion", "    #endregion", "}");
			Assert.AreEqual(Lines("class A", "{", "    #region Fields", "    int kept;", "    #endregion",
				"    #region generated ", "int created;", "    #endregion", "}"), Merge(strategy, existing, "int created;"));
			Assert.AreEqual(new[] { Path.Combine(_folder.Path, "Merged.cs") }, registered);

			// A file that does not exist yet gets the output as it is.
			Assert.AreEqual("int created;", Merge(strategy, null, "int created;"));
		}

		[Test]
		public void InsertRegionLeavesTheFileAsItIsWithoutTheRegionOrTheLanguagesMarkers()
		{
			string existing = Lines("class A", "{", "    #region Fields", "    #endregion", "}");
			Assert.AreEqual(existing, Merge(Create("InsertRegion", "RegionName=Generated"), existing, "int created;"));
			Assert.AreEqual(existing, Merge(Create("InsertRegion", "RegionName=Fields;Language=Cobol"), existing, "int created;"));

			// An unclosed region is left too.
			string unclosed = Lines("    #region Generated", "    int old;");
			Assert.AreEqual(unclosed, Merge(Create("InsertRegion", "RegionName=Generated"), unclosed, "int created;"));

			// The language's own markers: VB's quoted names and SQL comments.
			string vb = Lines("Class A", "    #Region \"Generated\"", "    Dim old", "    #End Region", "End Class");
			Assert.AreEqual(Lines("Class A", "    #Region \"Generated\"", "    Dim x", "    #End Region", "End Class"),
				Merge(Create("InsertRegion", "RegionName=Generated;Language=VB"), vb, "    Dim x"));
			string sql = Lines("--region Generated", "SELECT 1", "--endregion");
			Assert.AreEqual(Lines("--region Generated", "SELECT 2", "--endregion"),
				Merge(Create("InsertRegion", "RegionName=Generated;Language=SQL"), sql, "SELECT 2"));
		}

		[Test]
		public void PreserveRegionsKeepsTheExistingBodiesOfTheRegionsItNames()
		{
			IMergeStrategy strategy = Create("PreserveRegions", "RegionNameRegex=^Custom");
			Assert.IsInstanceOf<PreserveRegionsMergeStrategy>(strategy);

			string existing = Lines("class A", "{", "    #region Custom Code", "    int handWritten;", "    #endregion",
				"    #region Generated", "    int old;", "    #endregion", "}");
			string output = Lines("partial class A", "{", "    #region Generated", "    int created;", "    #endregion",
				"    #region custom code", "    // add code here", "    #endregion", "    #region Custom Other", "    // new", "    #endregion", "}");
			Assert.AreEqual(Lines("partial class A", "{", "    #region Generated", "    int created;", "    #endregion",
				"    #region custom code", "    int handWritten;", "    #endregion", "    #region Custom Other", "    // new", "    #endregion", "}"),
				Merge(strategy, existing, output));

			// By default every named region is kept; an outer region is kept whole, with the regions inside it.
			existing = Lines("#region Outer", "a", "#region Inner", "b", "#endregion", "#endregion", "#region", "c", "#endregion");
			output = Lines("#region Outer", "x", "#region Inner", "y", "#endregion", "#endregion", "#region", "z", "#endregion");
			Assert.AreEqual(Lines("#region Outer", "a", "#region Inner", "b", "#endregion", "#endregion", "#region", "z", "#endregion"),
				Merge(Create("PreserveRegions", null), existing, output));

			// Without region markers for the language, and for a new file, the output is written.
			Assert.AreEqual(output, Merge(Create("PreserveRegions", "Language=Cobol"), existing, output));
			Assert.AreEqual(output, Merge(Create("PreserveRegions", ""), null, output));
		}

		[Test]
		public void InitStringsAndMergeTypeNames()
		{
			var options = StringUtil.ParseConfigString(" RegionName = My Region ;language=VB;;novalue;=x");
			Assert.That(options, Is.EquivalentTo(new Dictionary<string, string> { { "RegionName", "My Region" }, { "language", "VB" } }));
			Assert.AreEqual("VB", options["Language"]);
			Assert.IsEmpty(StringUtil.ParseConfigString(null));

			var strategy = new InsertRegionMergeStrategy("Kept", "C#");
			strategy.Init("Other=1");
			Assert.AreEqual("Kept", strategy.RegionName);
			Assert.AreEqual("C#", strategy.Language);

			// A full type name works without an alias; an unknown name gives no type.
			Assert.AreEqual(typeof(PreserveRegionsMergeStrategy), Util.GetMergeType(typeof(PreserveRegionsMergeStrategy).AssemblyQualifiedName));
			Assert.IsNull(Util.GetMergeType("NoSuchStrategy"));
			// The InsertClass alias names an assembly that is not part of this code.
			Assert.IsNull(Util.GetMergeType("InsertClass"));
		}
	}
}
