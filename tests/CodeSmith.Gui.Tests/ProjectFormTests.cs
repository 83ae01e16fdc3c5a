/*
 * Exercises the forms that work on a project file, using a project written fresh for each test
 * with two outputs, Greeting and Other, that both use Hello.cst with a Name property. The forms
 * are shown modeless and driven through their private controls by field name. Dialogs they open
 * are handled by callbacks queued through Fixture.WhenShown, and message boxes are answered in
 * advance through Fixture.Answer. Results are checked by reloading the project with
 * CodeSmithProject.LoadFile, so each assertion reads what reached the disk. Every template compile
 * the forms attempt is refused by the licence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Windows.Forms;
using CodeSmith.Engine;
using CodeSmith.Engine.Schema;
using NUnit.Framework;
using LicenseException = System.ComponentModel.LicenseException;

namespace CodeSmith.Gui.Tests
{
	/// <summary>
	/// The forms on a project file (.csp): ManageOutputs, AddOutput and ProjectProgress.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class ProjectFormTests
	{
		private string _folder;
		private string _project;

		[SetUp]
		public void WriteProject()
		{
			_folder = Fixture.Folder("Project");
			Fixture.Write(_folder, "Hello.cst", "<%@ Template Language=\"C#\" TargetLanguage=\"Text\" %>\r\n<%@ Property Name=\"Name\" Type=\"System.String\" %>\r\nHello <%= Name %>!");
			// Both sets use the same template with different Name values, so their order and
			// values are easy to tell apart after a save.
			_project = Fixture.Write(_folder, "Outputs.csp",
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<codeSmith xmlns=\"http://www.codesmithtools.com/schema/csp.xsd\"><propertySets>" +
				"<propertySet name=\"Greeting\" output=\"Out/Greeting.txt\" template=\"Hello.cst\"><property name=\"Name\">World</property></propertySet>" +
				"<propertySet name=\"Other\" output=\"Out/Other.txt\" template=\"Hello.cst\"><property name=\"Name\">Bob</property></propertySet>" +
				"</propertySets></codeSmith>");
		}

		private static T Get<T>(object form, string field)
		{
			return (T)Fixture.Get(form, field);
		}

		private static void Fill(AddOutput dialog, string name, string template, string output)
		{
			Get<TextBox>(dialog, "textBoxName").Text = name;
			Get<TextBox>(dialog, "textBoxTemplate").Text = template;
			Get<TextBox>(dialog, "textBoxOutput").Text = output;
		}

		[Test]
		public void ManageOutputsListsAddsChangesEnablesRemovesAndSaves()
		{
			var form = new ManageOutputs(_project);
			form.Show();
			ListView list = Get<ListView>(form, "listViewOutputs");
			// The list shows the outputs in file order.
			Assert.That(list.Items.Cast<ListViewItem>().Select(i => i.Text), Is.EqualTo(new[] { "Greeting", "Other" }));

			// The callback is queued before the click because the dialog appears during the click.
			Fixture.WhenShown<AddOutput>(dialog =>
			{
				Fill(dialog, "Added", "Hello.cst", "Out/Added.txt");
				Get<Button>(dialog, "buttonOk").PerformClick();
			});
			Get<Button>(form, "buttonAdd").PerformClick();
			// The new output is appended at the end of the list.
			Assert.AreEqual("Added", list.Items[2].Text);

			// A change opens the output with its template, whose compile the licence refuses.
			list.Items[1].Selected = true;
			// The refusal text is taken from the error dialog, which is then closed so the edit
			// can go on.
			string refusal = null;
			Fixture.WhenShown<ErrorDialog>(dialog => { refusal = Get<TextBox>(dialog, "txtExceptionText").Text; dialog.Close(); });
			Fixture.WhenShown<AddOutput>(dialog =>
			{
				Assert.AreEqual("Out/Other.txt", Get<TextBox>(dialog, "textBoxOutput").Text);
				Get<TextBox>(dialog, "textBoxOutput").Text = "Out/Changed.txt";
				Get<Button>(dialog, "buttonOk").PerformClick();
			});
			Get<Button>(form, "buttonEdit").PerformClick();
			StringAssert.Contains("license", refusal.ToLower());
			// The edited output keeps its name and its position.
			Assert.AreEqual("Other", list.Items[1].Text);

			// Unchecking an item disables its output; removing the selected first item leaves
			// Other first.
			list.Items[1].Checked = false;
			list.Items[0].Selected = true;
			Fixture.Answer("Yes");
			Get<Button>(form, "buttonRemove").PerformClick();
			// OK writes the project, and the reload shows the removal, the disabled flag and the
			// changed output.
			Get<Button>(form, "buttonOk").PerformClick();

			CodeSmithProject saved = CodeSmithProject.LoadFile(_project);
			Assert.That(saved.PropertySets.Select(p => p.Name), Is.EqualTo(new[] { "Other", "Added" }));
			Assert.IsFalse(saved.PropertySets[0].Enabled);
			// Separators are made the same before comparing, since the stored path may use either
			// kind.
			Assert.AreEqual(Path.Combine("Out", "Changed.txt"), saved.PropertySets[0].Output.Replace('/', Path.DirectorySeparatorChar));
			Assert.AreEqual("Bob", saved.PropertySets[0].Properties["Name"].Value, "the changed output keeps its values without a compiled template");
			Assert.IsTrue(saved.PropertySets[1].Enabled);
		}

		[Test]
		public void GenerateSavesTheProjectAndIsBehindTheLicenceCheck()
		{
			var form = new ManageOutputs(_project);
			form.Show();
			// The change is made only in the list, so the reload shows whether Generate saved the
			// project first.
			Get<ListView>(form, "listViewOutputs").Items[0].Checked = false;

			Assert.Catch<LicenseException>(() => Get<Button>(form, "buttonGenerate").PerformClick());
			Assert.IsFalse(CodeSmithProject.LoadFile(_project).PropertySets[0].Enabled, "saved before generating");
			form.Dispose();
		}

		[Test]
		public void AddOutputOnAProjectFileSavesItUnlessThePreSaveHandlerCancels()
		{
			// The template compiled behind the check gives the output its property values.
			var dialog = new AddOutput(_project);
			// The callbacks object re-raises the dialog's PreProjectSave as its own event, and
			// each save's path is recorded.
			var callbacks = new ManageOutputsCallbacks();
			var saves = new List<string>();
			callbacks.PreProjectSave += (sender, e) => saves.Add(e.FilePath);
			dialog.PreProjectSave += callbacks.PreProjectSaveCallback;
			dialog.Show();
			Fill(dialog, "Third", "Hello.cst", "Out/Third.txt");
			// The compiled instance is put into the dialog's _codeTemplate field, so OK takes the
			// Name value, Ann, from it.
			CodeTemplate template = Fixture.Compiled(Path.Combine(_folder, "Hello.cst")).CreateInstance();
			template.GetPropertyInfo("Name", false).SetValue(template, "Ann", null);
			Fixture.Set(dialog, "_codeTemplate", template);
			Get<Button>(dialog, "buttonOk").PerformClick();

			// Exactly one save, of the project file itself.
			Assert.AreEqual(new[] { _project }, saves.ToArray());
			Assert.AreEqual("Third", dialog.CurrentPropertySet.Name);
			PropertySet third = CodeSmithProject.LoadFile(_project).PropertySets.Last();
			Assert.AreEqual("Third", third.Name);
			Assert.AreEqual("Hello.cst", third.Template);
			Assert.AreEqual("Ann", third.Properties["Name"].Value);

			string before = File.ReadAllText(_project);
			dialog = new AddOutput(_project);
			// Setting Cancel in the handler stops the write, so the file's text stays unchanged.
			dialog.PreProjectSave += (sender, e) => e.Cancel = true;
			dialog.Show();
			Fill(dialog, "Fourth", "Hello.cst", "Out/Fourth.txt");
			Get<Button>(dialog, "buttonOk").PerformClick();
			Assert.AreEqual(before, File.ReadAllText(_project));

			// Without a template there is no output.
			dialog = new AddOutput(_project);
			dialog.Show();
			// An empty template name is refused with a message, answered OK, and no property set
			// is made.
			Fill(dialog, "Fifth", "", "Out/Fifth.txt");
			Fixture.Answer("OK");
			Get<Button>(dialog, "buttonOk").PerformClick();
			Assert.IsNull(dialog.CurrentPropertySet);
			dialog.Dispose();
		}

		[Test]
		public void ProjectProgressShowsTheGeneratorsWorkAndErrors()
		{
			// The generator as its constructor makes it after the licence check.
			var generator = (ProjectCodeGenerator)FormatterServices.GetUninitializedObject(typeof(ProjectCodeGenerator));
			// An uninitialized instance runs no constructor, so each output and reference list and
			// the read-only view that wraps it are set here, and the context data is set below.
			var outputs = new List<OutputFile>();
			var references = new List<string>();
			Fixture.Set(generator, "_innerRegisteredOutputs", outputs);
			Fixture.Set(generator, "_registeredOutputs", outputs.AsReadOnly());
			Fixture.Set(generator, "_innerRegisteredReferences", references);
			Fixture.Set(generator, "_registeredReferences", references.AsReadOnly());
			generator.ContextData = new System.Collections.Specialized.NameValueCollection();

			// The progress window starts generating when it is shown, and Close becomes enabled
			// when generation ends.
			var progress = Fixture.Behind<ProjectProgress>("_projectPath", _project, "_generator", generator);
			progress.Show();
			Button close = Get<Button>(progress, "buttonClose");
			Assert.IsTrue(Fixture.WaitFor(() => close.Enabled), "the generation ends");

			// Each output's template compile is refused by the licence.
			StringAssert.StartsWith("Generation failed", progress.Text);
			// The title reports the failure and the error list holds the licence refusal; the
			// list's full text serves as the assert's message.
			ListBox errors = Get<ListBox>(progress, "listBoxErrors");
			Assert.IsTrue(errors.Items.Cast<string>().Any(e => e.ToLower().Contains("licen")), string.Join("\n", errors.Items.Cast<string>()));
			// The public constructor throws LicenseException.
			Assert.Catch<LicenseException>(() => new ProjectProgress(_project));
			// Shown as Application.Run shows it, Close closes it.
			close.PerformClick();
			Assert.IsTrue(progress.IsDisposed);
		}
	}
}
