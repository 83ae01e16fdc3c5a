/*
 * Tests template parsing and compiling through a helper that gives each test a private temporary
 * folder, a template engine rooted there and a user configuration directory inside it. The helper
 * calls the engine's non-public steps by reflection. It generates the code unit first and then the
 * compile request, and passes the request to the cached compiler, so those steps can be tested
 * apart from the public Compile. A separate test shows that the public entry points still refuse.
 * Templates are written as CRLF-joined lines, so reported line numbers count from the first
 * written line.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using CodeSmith.Engine.Compiler;
using NUnit.Framework;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// Templates written for the tests into a folder of their own, and the steps
	/// TemplateEngine.Compile runs after its licence check (which refuses here): parse, the CodeDOM
	/// unit, the compile request, the compiler.
	/// </summary>
	internal sealed class TemplateFolder : IDisposable
	{
		public TemplateFolder()
		{
			// A new GUID per instance keeps runs from sharing a folder.
			Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "EngineTests-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path);
			Engine = new TemplateEngine(Path);
			// The user configuration directory, where the licence check looks, is one of the folder's own.
			string user = System.IO.Path.Combine(Path, "user");
			Directory.CreateDirectory(user);
			// The static field is set here and never restored, so it keeps pointing at this folder
			// until the next instance replaces it.
			typeof(Configuration).GetField("_userConfigurationDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, user);
		}

		public string Path { get; }
		public TemplateEngine Engine { get; }
		public string CacheDirectory => System.IO.Path.Combine(Path, "cache");

		/// <summary>
		/// Joins the lines with CRLF, creates subfolders such as parts, and returns the full path
		/// that parse results and errors refer to.
		/// </summary>
		public string Write(string name, params string[] lines)
		{
			string path = System.IO.Path.Combine(Path, name);
			Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
			File.WriteAllText(path, string.Join("\r\n", lines));
			return path;
		}

		/// <summary>
		/// GetCompileRequest takes the unit along with the parse result, so the unit must be
		/// generated first; the request is then pointed at the folder's cache directory and keeps
		/// its temporary files.
		/// </summary>
		public CompileRequest CompileRequest(TemplateParseResult parseResult)
		{
			object unit = Invoke("GenerateCompileUnit", parseResult);
			var request = (CompileRequest)Invoke("GetCompileRequest", parseResult, unit);
			request.CacheDirectory = CacheDirectory;
			request.KeepTempFiles = true;
			return request;
		}

		/// <summary>
		/// A failed parse is wrapped as the result so its errors reach the caller without
		/// compiling; otherwise a new CachedCompiler runs, using the cache only when asked. The
		/// elapsed time is passed as zero, not measured.
		/// </summary>
		public CompileTemplateResult Compile(string name, bool useCache = false)
		{
			TemplateParseResult parseResult = Engine.Parse(name);
			if (!parseResult.Success)
				return new CompileTemplateResult(parseResult, TimeSpan.Zero);

			CompileRequest request = CompileRequest(parseResult);
			request.UseCache = useCache;
			return new CompileTemplateResult(new CachedCompiler().Compile(request), TimeSpan.Zero);
		}

		/// <summary>
		/// Fails the test, with the compiler errors as its message, unless compiling succeeded;
		/// then returns a new instance of the compiled template.
		/// </summary>
		public CodeTemplate Create(string name)
		{
			CompileTemplateResult result = Compile(name);
			Assert.IsTrue(result.Success, result.Errors.ToString());
			return result.CreateTemplateInstance();
		}

		/// <summary>
		/// Looks up a non-public instance method by name; an exception inside it arrives wrapped in
		/// TargetInvocationException.
		/// </summary>
		private object Invoke(string method, params object[] args)
		{
			return typeof(TemplateEngine).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(Engine, args);
		}

		/// <summary>The cache manager may still be writing its record of a build in the background.</summary>
		public void Dispose()
		{
			// Up to 21 tries 100 ms apart; the filter lets the IOException of the last try
			// propagate rather than loop forever.
			for (int attempt = 0; ; attempt++)
			{
				try
				{
					Directory.Delete(Path, true);
					return;
				}
				catch (IOException) when (attempt < 20)
				{
					System.Threading.Thread.Sleep(100);
				}
			}
		}
	}

	[TestFixture]
	public class TemplateEngineTests
	{
		private TemplateFolder _folder;

		[SetUp]
		public void CreateFolder() => _folder = new TemplateFolder();

		[TearDown]
		public void DeleteFolder() => _folder.Dispose();

		/// <summary>
		/// The line where the error's range starts, as shown to users; the expected values below
		/// are one-based.
		/// </summary>
		private static int Line(TemplateError error) => error.PositionRange.StartPosition.DisplayLine;

		[Test]
		public void ParseReadsTheDirectivesAndFollowsRegisteredSubTemplates()
		{
			// Item registers Leaf relative to its own folder, which is why Leaf.cst resolves to
			// parts/Leaf.cst.
			_folder.Write("Parent.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"C#\" Description=\"Entities\" ClassName=\"EntityTemplate\" Namespace=\"Gen.Templates\" OutputType=\"None\" Src=\"Helper.cs\" NoWarn=\"0168\" %>",
				"<%@ Property Name=\"Name\" Type=\"System.String\" %>",
				"<%@ Register Name=\"Item\" Template=\"parts/Item.cst\" %>",
				"<%@ Assembly Name=\"System.Xml\" %>",
				"class <%= Name %> {}");
			_folder.Write("Helper.cs", "public static class Helper {}");
			string item = _folder.Write("parts/Item.cst", "<%@ Template Language=\"C#\" %>", "<%@ Register Name=\"Leaf\" Template=\"Leaf.cst\" %>", "item");
			// Leaf uses the CodeTemplate directive rather than Template and is still parsed as a
			// template.
			string leaf = _folder.Write("parts/Leaf.cst", "<%@ CodeTemplate Language=\"C#\" %>", "leaf");

			TemplateParseResult result = _folder.Engine.Parse("Parent.cst");

			Assert.IsTrue(result.Success, result.Errors.ToString());
			Assert.AreEqual("C#", result.TargetLanguage);
			Assert.AreEqual("Entities", result.Description);
			Assert.AreEqual("EntityTemplate", result.ClassName);
			Assert.AreEqual("Gen.Templates", result.Namespace);
			Assert.AreEqual(CodeTemplateOutputType.None, result.OutputType);
			Assert.AreEqual("0168", result.NoWarn);
			// Src is resolved against the template's folder into a full path.
			CollectionAssert.AreEquivalent(new[] { Path.Combine(_folder.Path, "Helper.cs") }, result.SourceFiles);
			Assert.IsTrue(result.AssemblyReferences.Any(reference => reference.Name == "System.Xml"));
			// The sub-template and its own sub-template are parsed, each once, onto the root.
			CollectionAssert.AreEquivalent(new[] { item, leaf }, result.SubTemplates.Keys);
			Assert.IsNotNull(result.SubTemplates[leaf].CompilationUnit.Template);
			// IsSubsetOf allows further dependencies, such as the Src file, beyond the root and
			// both sub-templates.
			CollectionAssert.IsSubsetOf(new[] { result.FullPath, item, leaf }, result.GetFileDependencies().ToList());

			// The structure parse reads the directives and leaves the sub-templates unparsed.
			TemplateParseResult info = _folder.Engine.ParseInfo("Parent.cst");
			Assert.AreEqual("Entities", info.Description);
			CollectionAssert.AreEquivalent(new[] { item }, info.SubTemplates.Keys);
			// Only the direct registration appears, with null in place of a parse result.
			Assert.IsNull(info.SubTemplates[item]);
		}

		[Test]
		public void ParseReportsDirectiveErrorsAtTheirLines()
		{
			// Each line holds one fault so every error can be matched to its line: a class name
			// starting with a digit, a property without Type, a missing file, a self-registration
			// and a repeated property name.
			_folder.Write("Errors.cst",
				"<%@ Template Language=\"C#\" ClassName=\"1st\" Encoding=\"no-such-encoding\" %>",
				"<%@ Property Name=\"Size\" %>",
				"<%@ Register Name=\"Missing\" Template=\"Missing.cst\" %>",
				"<%@ Register Name=\"Self\" Template=\"Errors.cst\" %>",
				"<%@ Property Name=\"Size\" Type=\"System.Int32\" %>");

			TemplateParseResult result = _folder.Engine.Parse("Errors.cst");

			Assert.IsFalse(result.Success);
			// Formats each error as line: description so one check covers both position and text.
			var errors = result.Errors.Where(error => error.IsError).Select(error => Line(error) + ": " + error.Description).ToList();
			Assert.That(errors, Has.Some.EqualTo("1: ClassName attribute contains an invalid character."));
			Assert.That(errors, Has.Some.EqualTo("2: Property directive must contain a Type attribute."));
			Assert.That(errors, Has.Some.StartsWith("3: The specified template can't be found").And.Contains("Missing.cst"));
			Assert.That(errors, Has.Some.StartsWith("4: Template \"Errors.cst\" contains a Register directive that recursively calls the parent template"));
			Assert.That(errors, Has.Some.EqualTo("5: Template already contains a directive named \"Size\"."));
			// An unknown encoding is only a warning.
			Assert.That(result.Errors.Where(error => error.IsWarning).Select(Line), Is.EqualTo(new[] { 1 }));
		}

		[Test]
		public void ParseReportsMissingAndRecursiveFiles()
		{
			// A missing root file gives exactly one error, naming its full path.
			TemplateParseResult missing = _folder.Engine.Parse("Nothing.cst");
			Assert.That(missing.Errors.Select(error => error.Description), Is.EqualTo(new[] { $"Unable to find file \"{Path.Combine(_folder.Path, "Nothing.cst")}\"." }));
			Assert.IsEmpty(missing.ParseStack, "the file is off the stack of files being parsed");

			// A registers B and B registers A, a cycle through two files.
			_folder.Write("A.cst", "<%@ Template Language=\"C#\" %>", "<%@ Register Name=\"B\" Template=\"B.cst\" %>");
			string b = _folder.Write("B.cst", "<%@ Template Language=\"C#\" %>", "<%@ Register Name=\"A\" Template=\"A.cst\" %>");

			TemplateParseResult result = _folder.Engine.Parse("A.cst");

			// The cycle is reported once, against A, when B's parse reaches A again; B itself is
			// still parsed and stored.
			Assert.That(result.Errors.Select(error => error.Description), Is.EqualTo(new[] { $"Recursive reference detected in \"{Path.Combine(_folder.Path, "A.cst")}\"." }));
			Assert.IsNotNull(result.SubTemplates[b]);
		}

		[Test]
		public void CompileTurnsTheTemplateIntoAnAssembly()
		{
			// The code behind (Src) holds the base class; an assembly the framework resolves is
			// referenced and its namespace imported.
			_folder.Write("Hello.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"Text\" Namespace=\"Gen\" Description=\"Greets\" Src=\"Hello.cst.cs\" Inherits=\"GreetingBase\" %>",
				"<%@ Assembly Name=\"System.Xml.Linq\" %>",
				"<%@ Import Namespace=\"System.Xml.Linq\" %>",
				"<%@ Property Name=\"Name\" Type=\"System.String\" %>",
				"<%= Loud(\"Hello\") %> <%= new XElement(\"name\", Name) %>!");
			// The base class derives from the engine's template class and is compiled with the
			// template, so the template text can call Loud.
			_folder.Write("Hello.cst.cs", "public class GreetingBase : CodeSmith.Engine.CodeTemplate { public string Loud(string text) { return text.ToUpper(); } }");

			string source = _folder.Engine.GenerateTemplateSource(_folder.Engine.Parse("Hello.cst"));
			StringAssert.Contains("namespace Gen", source);
			// The class name is the file name with its dot turned into an underscore, placed in
			// the namespace the directive names.
			StringAssert.Contains("public partial class Hello_cst : GreetingBase", source);

			CompileTemplateResult result = _folder.Compile("Hello.cst");

			Assert.IsTrue(result.Success, result.Errors.ToString());
			Assert.AreEqual("Gen.Hello_cst", result.FullTypeName);
			Assert.AreEqual("Greets", result.Description);
			// A first compile with the cache off is never served from it.
			Assert.IsFalse(result.IsFromCache);
			Type type = result.CompiledAssembly.GetType("Gen.Hello_cst");
			Assert.IsTrue(typeof(CodeTemplate).IsAssignableFrom(type));
			CodeTemplate template = result.CreateTemplateInstance();
			Assert.AreEqual(Path.Combine(_folder.Path, "Hello.cst"), template.CodeTemplateInfo.FullPath);
			// Properties are set by name through reflection before rendering; Name feeds the
			// XElement.
			template.GetPropertyInfo("Name", false).SetValue(template, "World", null);
			// Loud upper-cases Hello, and the XElement renders as its XML text.
			Assert.AreEqual("HELLO <name>World</name>!", template.RenderToString());
		}

		[Test]
		public void ACompileErrorIsReportedAtTheTemplatesLine()
		{
			string path = _folder.Write("Bad.cst",
				"<%@ Template Language=\"C#\" %>",
				"text",
				"<% int count = \"many\"; %>");

			CompileTemplateResult result = _folder.Compile("Bad.cst");

			Assert.IsFalse(result.Success);
			TemplateError error = result.Errors.Single(e => e.IsError);
			Assert.AreEqual(path, error.FilePath);
			// The compiler's error is mapped from the generated source back to the template file
			// and its third line.
			Assert.AreEqual(3, Line(error));
			// A failed result refuses to create an instance.
			Assert.Throws<InvalidOperationException>(() => result.CreateTemplateInstance());
		}

		[Test]
		public void TheCacheReturnsTheSameAssemblyUntilTheTemplateChanges()
		{
			string path = _folder.Write("Cached.cst", "<%@ Template Language=\"C#\" %>", "one");

			// The cache entry for this build is keyed by the template's full path, which the poll
			// below looks up.
			CompileTemplateResult first = _folder.Compile("Cached.cst", true);
			// The cache manager records the build in the background.
			CacheEntry entry = null;
			// Up to 100 polls 50 ms apart; without the record the second compile would miss the
			// cache.
			for (int wait = 0; wait < 100 && entry == null; wait++, System.Threading.Thread.Sleep(50))
				entry = CacheManager.GetManager(_folder.CacheDirectory).Get(path);
			CompileTemplateResult second = _folder.Compile("Cached.cst", true);

			Assert.IsTrue(second.IsFromCache);
			Assert.AreEqual(first.PathToAssembly, second.PathToAssembly);
			Assert.AreEqual(first.PathToAssembly, new CompileTemplateResult(entry, TimeSpan.Zero).PathToAssembly);

			// Appending changes the contents, so the entry's hash no longer matches; the next
			// compile builds a new assembly in a new place.
			File.AppendAllText(path, " and two");
			Assert.IsFalse(entry.IsValid());
			CompileTemplateResult third = _folder.Compile("Cached.cst", true);
			Assert.IsFalse(third.IsFromCache);
			Assert.AreNotEqual(first.PathToAssembly, third.PathToAssembly);
			// The one text line plus the appended text renders as one and two.
			Assert.AreEqual("one and two", third.CreateTemplateInstance().RenderToString());

			// Text registered in place of the file is cached apart from it once it differs.
			TemplateParseResult parseResult = _folder.Engine.Parse("Cached.cst");
			// Registered text equal to the file keeps the file's path as the cache key; different
			// text gets a key of its own, so it cannot reuse the file's assembly.
			_folder.Engine.Host.RegisteredContent["Cached.cst"] = File.ReadAllText(path);
			Assert.AreEqual(path, _folder.CompileRequest(parseResult).CacheKey);
			_folder.Engine.Host.RegisteredContent["Cached.cst"] = "edited";
			Assert.AreNotEqual(path, _folder.CompileRequest(parseResult).CacheKey);
		}

		[Test]
		public void CompileStaysBehindTheLicenceCheck()
		{
			string path = _folder.Write("Hello.cst", "<%@ Template Language=\"C#\" %>", "hello");

			// Both public entry points refuse with NoLicenseException, even when text is supplied
			// in place of the file.
			Assert.Throws<NoLicenseException>(() => _folder.Engine.Compile("Hello.cst"));
			Assert.Throws<NoLicenseException>(() => TemplateEngine.CompileFile(path, "edited", false));
		}
	}
}
