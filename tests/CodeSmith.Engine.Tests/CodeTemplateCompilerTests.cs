/*
 * Tests the template metadata reader and the compiler on files written to a temporary folder that
 * is recreated for each test. CodeTemplateInfo reads directives from a template's text, while
 * CodeTemplateCompiler turns that info into generated source. The source can still be inspected
 * after Compile is refused by the licence check. CreateInstance needs a finished compile, so it
 * throws before one.
 */
using System;
using System.IO;
using System.Linq;
using NUnit.Framework;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// CodeTemplateInfo and CodeTemplateCompiler as the GUI's template explorer and generator
	/// window call them.
	/// </summary>
	[TestFixture]
	public class CodeTemplateCompilerTests
	{
		private TemplateFolder _folder;

		[SetUp]
		public void CreateFolder() => _folder = new TemplateFolder();

		[TearDown]
		public void DeleteFolder() => _folder.Dispose();

		[Test]
		public void TemplateInfoReadsTheTemplatesDirectivesAndFolders()
		{
			// Each directive attribute maps to an info property. Src names the code-behind file,
			// and Register adds a sub-template path relative to this template.
			string path = _folder.Write("Entity.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"VB\" Description=\"An entity\" Src=\"Entity.cst.cs\" ResponseEncoding=\"ascii\" OutputType=\"Trace\" %>",
				"<%@ Register Name=\"Part\" Template=\"sub/Part.cst\" %>");
			_folder.Write("Entity.cst.cs", "public class Base {}");
			string part = _folder.Write("sub/Part.cst", "<%@ Template Language=\"VB\" %>");
			// Neither notes.txt nor Entity.cst.cs appears in the directory scans below; only the
			// .cst files do.
			_folder.Write("notes.txt", "not a template");

			var info = new CodeTemplateInfo(path);

			Assert.AreEqual("Entity.cst", info.FileName);
			Assert.AreEqual(_folder.Path, info.DirectoryName);
			Assert.AreEqual("C#", info.Language);
			Assert.AreEqual("VB", info.TargetLanguage);
			Assert.AreEqual("An entity", info.Description);
			Assert.AreEqual("Entity.cst.cs", info.CodeBehind);
			Assert.AreEqual("ascii", info.TemplateEncoding);
			Assert.AreEqual(CodeTemplateOutputType.Trace, info.OutputType);
			// The dependencies are full paths: the template itself, its code-behind and the
			// registered sub-template.
			CollectionAssert.IsSubsetOf(new[] { path, Path.Combine(_folder.Path, "Entity.cst.cs"), part }, info.FileDependencies);
			Assert.AreEqual(File.GetLastWriteTime(path), info.DateModified);

			File.WriteAllText(path, "<%@ Template Language=\"C#\" Description=\"Changed\" %>");
			// Refresh picks up the rewritten file's directives.
			info.Refresh();
			Assert.AreEqual("Changed", info.Description);

			// The non-recursive scan finds only the top-level template. The recursive scan adds
			// sub/Part.cst, and its order isn't checked.
			Assert.That(CodeTemplateInfo.GetCodeTemplateInfoByDirectory(_folder.Path, false).Select(i => i.FullPath), Is.EqualTo(new[] { path }));
			Assert.That(CodeTemplateInfo.GetCodeTemplateInfoByDirectory(_folder.Path, true).Select(i => i.FullPath), Is.EquivalentTo(new[] { path, part }));
		}

		[Test]
		public void CompilerCompilesBehindTheLicenceCheckWithItsOwnNamespaceAndTypeName()
		{
			string path = _folder.Write("Greeting.cst",
				"<%@ Template Language=\"C#\" Namespace=\"Original\" %>",
				"Hello");
			// Namespace and TypeName set on the compiler replace the template's own Namespace
			// directive in the generated source.
			var compiler = new CodeTemplateCompiler(new CodeTemplateInfo(path)) { Namespace = "Gen", TypeName = "Greeter" };

			Assert.Throws<InvalidOperationException>(() => compiler.CreateInstance(), "nothing compiled yet");
			Assert.Throws<NoLicenseException>(() => compiler.Compile());

			// The source the generator window shows: the template's class as the compiler names it.
			string source = compiler.GeneratedAssemblySourceCode;
			StringAssert.Contains("namespace Gen", source);
			StringAssert.Contains("public partial class Greeter : CodeSmith.Engine.CodeTemplate", source);
			StringAssert.DoesNotContain("Original", source);
		}

		[Test]
		public void ATemplateHeldInMemoryIsReadAndCompiledFromItsText()
		{
			string path = Path.Combine(_folder.Path, "Unsaved.cst");
			// The text is parsed directly, and the path need not exist on disk.
			var info = new InMemoryCodeTemplateInfo("<%@ Template Language=\"C#\" Description=\"Draft\" %>\r\nDraft <%= 1 + 1 %>", path);

			Assert.IsFalse(File.Exists(path));
			Assert.AreEqual("Draft", info.Description);

			var compiler = new CodeTemplateCompiler(info);
			Assert.Throws<NoLicenseException>(() => compiler.Compile());
			// Literal template text becomes writer.Write calls in the generated source.
			StringAssert.Contains("writer.Write(\"Draft \");", compiler.GeneratedAssemblySourceCode);
		}
	}
}
