/*
 * Opens the generator window on templates written to a fresh folder and checks its behaviour with
 * a compiled template put in place by hand. Open builds the window through Fixture.Behind with the
 * fields the constructor would set and then shows it; the compile that Load runs fails on the
 * licence. Compile then compiles the same file through Fixture.Compiled and stores the compiler,
 * the template instance and the grid selection where the window keeps them, and it enables
 * Generate. Tests therefore call Open before Compile, and they set property values by name through
 * TypeDescriptor. Close disposes the window unless it is already disposed.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using CodeSmith.Engine;
using NUnit.Framework;

namespace CodeSmith.Gui.Tests
{
	/// <summary>
	/// The generator window behind the licence check (its constructor's, and the one the
	/// template's compile holds): the compile's refusal, properties in the grid, generating to the
	/// output pane and to a file, properties saved and loaded as XML, compile errors and their
	/// lines.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class GeneratorTests
	{
		private string _folder;
		private CodeTemplateGenerator _generator;

		[SetUp]
		public void CreateFolder()
		{
			_folder = Fixture.Folder("Generator");
		}

		[TearDown]
		public void Close()
		{
			// Generating to a file can close the window on its own, so IsDisposed is checked
			// before disposing.
			if (_generator != null && !_generator.IsDisposed)
				_generator.Dispose();
		}

		private string Template(string name, params string[] lines)
		{
			// Lines are joined with CRLF, and the written file's path is returned.
			return Fixture.Write(_folder, name, string.Join("\r\n", lines));
		}

		private string Hello()
		{
			// Two properties, a string and an Int32; Count prints 0 when it is never set.
			return Template("Hello.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"Text\" %>",
				"<%@ Property Name=\"Name\" Type=\"System.String\" %>",
				"<%@ Property Name=\"Count\" Type=\"System.Int32\" %>",
				"Hello <%= Name %> <%= Count %>!");
		}

		/// <summary>
		/// The window as its constructor makes it after the licence check, shown (its Load
		/// compiles the template, which the licence refuses).
		/// </summary>
		private void Open(string path, string outputDirectory = null)
		{
			// The line regex captures a line's text without its break; the error regex captures
			// the (line,position) pair that compiler messages carry. A null outputDirectory means
			// generating writes to the output pane.
			_generator = Fixture.Behind<CodeTemplateGenerator>(
				"regLineBreak", new Regex(@"(?<LINE>[^\r\n]*)\r?\n"),
				"regErrorMessages", new Regex(@"\((?<LINE>\d+),(?<POSITION>\d+)\)"),
				"codeTemplateInfo", new CodeTemplateInfo(path),
				"l_strOutputPath", outputDirectory);
			_generator.Show();
			Application.DoEvents();
		}

		/// <summary>
		/// The template compiled behind the check, set as RefreshTemplate sets a compiled one.
		/// </summary>
		private CodeTemplate Compile(string path)
		{
			CodeTemplateCompiler compiler = Fixture.Compiled(path);
			// A compile with errors would give no instance to test, so it fails here.
			Assert.IsFalse(compiler.Errors.HasErrors);
			CodeTemplate template = compiler.CreateInstance();
			Fixture.Set(_generator, "compiler", compiler);
			Fixture.Set(_generator, "codeTemplate", template);
			// Selecting the instance in the grid lists its properties for editing and for Tab
			// navigation.
			Grid.SelectedObject = template;
			((Button)Fixture.Get(_generator, "generateButton")).Enabled = true;
			return template;
		}

		private EnhancedPropertyGridControl Grid
		{
			get { return (EnhancedPropertyGridControl)Fixture.Get(_generator, "propertyGrid"); }
		}

		private TextBox Box(string name)
		{
			return (TextBox)Fixture.Get(_generator, name);
		}

		private void Toolbar(string button)
		{
			Fixture.Invoke(_generator, "ToolbarClick", _generator, new ToolBarButtonClickEventArgs((ToolBarButton)Fixture.Get(_generator, button)));
		}

		private static void SetProperty(CodeTemplate template, string name, object value)
		{
			// Sets the value through the property's descriptor by name; an unknown name gives a
			// null descriptor, and the call then throws.
			TypeDescriptor.GetProperties(template)[name].SetValue(template, value);
		}

		[Test]
		public void TheTemplatesCompileIsRefusedByTheLicence()
		{
			Open(Hello());

			// The refusal's exception name appears in the output pane, Generate stays disabled and
			// the grid shows nothing.
			StringAssert.Contains("NoLicenseException", Box("outputTextBox").Text);
			Assert.IsFalse(((Button)Fixture.Get(_generator, "generateButton")).Enabled);
			Assert.IsNull(Grid.SelectedObject);
			Assert.IsTrue((bool)Fixture.Get(_generator, "expanded"), "the output pane opens on the error");

			// The toolbar's refresh compiles again, in debug.
			Box("outputTextBox").Text = "";
			// Refresh builds a new compiler with Debug on, which is read back from the compiler
			// field.
			Toolbar("toolbarRefreshTemplate");
			Assert.IsTrue(((CodeTemplateCompiler)Fixture.Get(_generator, "compiler")).Debug);
			StringAssert.Contains("NoLicenseException", Box("outputTextBox").Text);
		}

		[Test]
		public void ATemplateGeneratesWithTheGridsValuesToTheOutputPaneAndToAFile()
		{
			string path = Hello();
			Open(path);
			CodeTemplate template = Compile(path);
			SetProperty(template, "Name", "World");
			SetProperty(template, "Count", 3);

			((Button)Fixture.Get(_generator, "generateButton")).PerformClick();

			// The text goes to the debug text box, and the tab control moves to its second tab,
			// index 1.
			Assert.AreEqual("Hello World 3!", Box("outputDebugTextBox").Text);
			Assert.AreEqual(1, ((TabControl)Fixture.Get(_generator, "tabControl")).SelectedIndex);

			// Opened with an output folder, it writes the file there and closes.
			_generator.Dispose();
			// With an output folder the result is Hello File 0!, because Name is set to File and
			// Count stays at 0.
			string output = Path.Combine(_folder, "out");
			Open(path, output);
			template = Compile(path);
			SetProperty(template, "Name", "File");
			// A Yes is queued for the question the generate asks on this path.
			Fixture.Answer("Yes");
			((Button)Fixture.Get(_generator, "generateButton")).PerformClick();

			Assert.AreEqual(DialogResult.OK, _generator.DialogResult);
			// Only the directory is compared, since the window chooses the file name.
			Assert.AreEqual(Path.GetFullPath(output), Path.GetDirectoryName(Path.GetFullPath(_generator.OutputFileName)));
			Assert.AreEqual("Hello File 0!", File.ReadAllText(_generator.OutputFileName));
		}

		[Test]
		public void PropertiesAreSavedToXmlAndLoadedBack()
		{
			string path = Hello();
			Open(path);
			CodeTemplate template = Compile(path);
			SetProperty(template, "Name", "Saved");
			SetProperty(template, "Count", 7);

			string xml = Path.Combine(_folder, "Hello.cst.property.xml");
			// The save and open dialogs receive this path through Fixture.ChooseFile.
			Fixture.ChooseFile(xml);
			Toolbar("toolbarSaveProperties");
			StringAssert.Contains("Saved", File.ReadAllText(xml));

			// Name is changed after the save so the open can show the values came back from the
			// file.
			SetProperty(template, "Name", "Changed");
			Fixture.ChooseFile(xml);
			Toolbar("toolbarOpenProperties");

			Assert.AreEqual("Saved", template.GetPropertyInfo("Name", false).GetValue(template, null));
			Assert.AreEqual(7, template.GetPropertyInfo("Count", false).GetValue(template, null));
			// Loading sets values on the same instance, which stays selected in the grid.
			Assert.AreSame(template, Grid.SelectedObject);

			// A file that is no property set is reported.
			string bad = Fixture.Write(_folder, "bad.xml", "<nothing");
			// The error dialog is closed as soon as it appears so the handler can return; the
			// values loaded earlier stay unchanged.
			Fixture.WhenShown<ErrorDialog>(dialog => dialog.Close());
			Fixture.ChooseFile(bad);
			Toolbar("toolbarOpenProperties");
			Assert.AreEqual("Saved", template.GetPropertyInfo("Name", false).GetValue(template, null));
		}

		[Test]
		public void ACompileErrorLeadsToItsLineInTheGeneratedSource()
		{
			string path = Template("Bad.cst",
				"<%@ Template Language=\"C#\" %>",
				"text",
				"<% int count = \"many\"; %>");
			Open(path);
			CodeTemplateCompiler compiler = Fixture.Compiled(path);
			// The template assigns a string to an int, so exactly one non-warning error is
			// expected.
			CompilerError error = compiler.Errors.Cast<CompilerError>().Single(e => !e.IsWarning);

			// The compiler's output as RefreshTemplate has it written: one error a line.
			TextBox output = Box("outputTextBox");
			// The error's text includes its (line,column), which regErrorMessages finds when the
			// line is double-clicked.
			var writer = new TextBoxWriter(output, false);
			writer.WriteLine(error.ToString());
			TextBox source = Box("debugTextBox");
			source.Text = compiler.GeneratedAssemblySourceCode;

			// The caret is placed in the first line, the one that holds the error.
			output.SelectionStart = 1;
			Fixture.Invoke(_generator, "outputTextBox_DoubleClick", output, EventArgs.Empty);

			string[] lines = source.Text.Split('\n');
			int expected = lines.Take(error.Line - 1).Sum(l => l.Length + 1) + error.Column - 1;
			Assert.AreEqual(expected, source.SelectionStart);
			Assert.AreEqual("Line " + error.Line, ((Label)Fixture.Get(_generator, "label1")).Text);

			// Ctrl+G goes to the line typed.
			Fixture.WhenShown<GoToLineDialog>(dialog =>
			{
				dialog.LineNumber = 2;
				Fixture.Find<Button>(dialog, b => b.Text == "&OK").PerformClick();
			});
			Fixture.Invoke(_generator, "debugTextBox_KeyDown", source, new KeyEventArgs(Keys.Control | Keys.G));
			Assert.AreEqual(lines[0].Length + 1, source.SelectionStart);
			Assert.AreEqual("Line 2", ((Label)Fixture.Get(_generator, "label1")).Text);
		}

		[Test]
		public void TabMovesThroughTheTemplatesProperties()
		{
			string path = Hello();
			Open(path);
			Compile(path);
			// Selecting the template in the grid already selects an item to start from.
			Assert.IsNotNull(Grid.SelectedGridItem);

			var labels = new System.Collections.Generic.List<string> { Grid.SelectedGridItem.Label };
			// MoveToNextProperty returns false at the last property, which ends the walk.
			while (Grid.MoveToNextProperty())
				labels.Add(Grid.SelectedGridItem.Label);

			CollectionAssert.AreEquivalent(new[] { "Count", "Name" }, labels, "the template's own properties alone");
			CollectionAssert.AllItemsAreUnique(labels, "each property once, up to the last");
			// Stepping back from the last property lands on the one before it.
			Assert.IsTrue(Grid.MoveToPreviousProperty());
			Assert.AreEqual(labels[labels.Count - 2], Grid.SelectedGridItem.Label);
		}
	}
}
