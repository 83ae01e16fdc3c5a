/*
 * Checks what the programs do with their own files: the sample and map zips unpacked into the
 * configured directories, the uninstall dialog's removal, the map editor, and closing the forms a
 * program runs. The directories come from the engine's shared configuration, so the tests act on
 * the same places the programs use. Forms are shown modeless and driven through private fields by
 * name, with message boxes answered in advance through Fixture.Answer.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CodeSmith.Engine;
using Ionic.Zip;
using NUnit.Framework;

namespace CodeSmith.Gui.Tests
{
	/// <summary>
	/// What the programs open on their own files and folders: the samples and maps extracted,
	/// the uninstall's removal, the map editor.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class SetupTests
	{
		private static CodeSmith.Engine.Configuration Engine
		{
			// The engine's shared configuration, which supplies every directory these tests create
			// or delete.
			get { return CodeSmith.Engine.Configuration.Instance; }
		}

		private static void Remove(string path)
		{
			// Deletes recursively and does nothing when the folder is absent, so a test can start
			// clean either way.
			if (Directory.Exists(path))
				Directory.Delete(path, true);
		}

		[Test]
		public void TheSamplesAndMapsAreExtractedOnceAndOverwrittenOnRequest()
		{
			Remove(Engine.CodeSmithSampleDirectory);
			Remove(Engine.CodeSmithMapsDirectory);
			// With both directories gone, extraction is due.
			Assert.IsTrue(SamplesManager.ShouldExtractSamplesAndMaps());

			SamplesManager.ExtractSamplesAndMapsWithUi(false);

			// After one extraction it is no longer due.
			Assert.IsFalse(SamplesManager.ShouldExtractSamplesAndMaps());
			string sample = Path.Combine(Engine.CodeSmithSampleDirectory, "Templates", "Hello.cst");
			StringAssert.Contains("Hello <%= Name %>!", File.ReadAllText(sample));
			var map = new MapCollection(Path.Combine(Engine.CodeSmithMapsDirectory, "System-CSharpAlias.csmap"));
			Assert.AreEqual("string", map["system.string"]);
			Assert.AreEqual("Other.Type", map["Other.Type"], "a key not found is returned");

			// What the user changed stays, unless overwriting is asked for.
			File.WriteAllText(sample, "changed");
			// Without overwriting, the changed file keeps its text, while progress still reports
			// one extracted entry per zip, two in all.
			int extracted = 0;
			SamplesManager.ExtractSamplesAndMaps(false, (sender, e) => { if (e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry) extracted++; });
			Assert.AreEqual("changed", File.ReadAllText(sample));
			Assert.AreEqual(2, extracted, "progress for each entry of both zips");

			// Overwriting brings the sample text back; no progress handler is passed.
			SamplesManager.ExtractSamplesAndMaps(true, null);
			StringAssert.Contains("Hello", File.ReadAllText(sample));
		}

		[Test]
		public void UninstallRemovesTheSamplesMapsConfigurationCachesAndLicenceFiles()
		{
			// One file goes in each of the four directories, plus a configuration file, a .lic
			// file and an unrelated file in the user folder; only the unrelated file must survive.
			string[] folders = { Engine.CodeSmithSampleDirectory, Engine.CodeSmithMapsDirectory, Engine.TemplateCacheDirectory, Engine.PropertySetCacheDirectory };
			foreach (string folder in folders)
				Fixture.Write(folder, "file", "x");
			string config = Fixture.Write(Fixture.User, "CodeSmithGui.config", "<x />");
			string licence = Fixture.Write(Fixture.User, "Other.lic", "<License />");
			string kept = Fixture.Write(Fixture.User, "notes.txt", "kept");

			var dialog = new UninstallDialog();
			dialog.Show();
			((Button)Fixture.Get(dialog, "buttonRemove")).PerformClick();

			Assert.AreEqual(DialogResult.OK, dialog.DialogResult);
			Assert.IsFalse(folders.Any(Directory.Exists));
			Assert.IsFalse(File.Exists(config));
			Assert.IsFalse(File.Exists(licence));
			Assert.IsTrue(File.Exists(kept));
		}

		[Test]
		public void CancelOrCloseClosesTheFormsAProgramRuns()
		{
			string folder = Fixture.Folder("Forms");
			// Minimal files: an empty map and a project with no outputs.
			string map = Fixture.Write(folder, "Types.csmap", "<codeSmith xmlns=\"http://schemas.example/schema/csmap.xsd\"><map /></codeSmith>");
			string project = Fixture.Write(folder, "Outputs.csp", "<codeSmith xmlns=\"http://www.codesmithtools.com/schema/csp.xsd\" />");

			// Shown modeless, as Application.Run shows them; Escape clicks the same button.
			foreach (Form form in new Form[] { new UninstallDialog(), new MapEdit(map), new ManageOutputs(project) })
			{
				form.Show();
				((Button)form.CancelButton).PerformClick();
				// A disposed form shows that the cancel button's handler closed the form itself.
				Assert.IsTrue(form.IsDisposed, form.GetType().Name);
			}
		}

		[Test]
		public void TheMapEditorSavesTheMapAndRefusesAKeyTwice()
		{
			string path = Fixture.Write(Fixture.Folder("Maps"), "Types.csmap",
				"<codeSmith xmlns=\"http://schemas.example/schema/csmap.xsd\"><map caseSensitive=\"false\" description=\"Old\"><item><key>A</key><value>1</value></item></map></codeSmith>");

			var editor = new MapEdit(path);
			editor.Show();
			var grid = (DataGridView)Fixture.Get(editor, "gridItems");
			// The existing item and the description are loaded into the editor.
			Assert.AreEqual("A", grid.Rows[0].Cells[0].Value);
			Assert.AreEqual("Old", ((TextBox)Fixture.Get(editor, "textBoxDescription")).Text);

			// A lower-case a beside A is a separate key only when the map is case-sensitive, which
			// is switched on before saving.
			grid.Rows.Add("a", "2");
			((TextBox)Fixture.Get(editor, "textBoxDescription")).Text = "Types";
			((CheckBox)Fixture.Get(editor, "checkBoxCaseSensitive")).Checked = true;
			((CheckBox)Fixture.Get(editor, "checkBoxReturnKey")).Checked = true;
			((Button)Fixture.Get(editor, "buttonSave")).PerformClick();

			var map = new MapCollection(path);
			Assert.AreEqual("Types", map.Description);
			Assert.IsTrue(map.CaseSensitive);
			Assert.IsTrue(map.ReturnKeyWhenNotFound);
			Assert.AreEqual("1", map["A"]);
			Assert.AreEqual("2", map["a"]);

			// Ignoring case, A and a are one key: nothing is written.
			((CheckBox)Fixture.Get(editor, "checkBoxCaseSensitive")).Checked = false;
			string before = File.ReadAllText(path);
			// The duplicate is reported in a message box, answered OK, and the save writes
			// nothing.
			Fixture.Answer("OK");
			((Button)Fixture.Get(editor, "buttonSave")).PerformClick();
			Assert.AreEqual(before, File.ReadAllText(path));
			editor.Dispose();
		}
	}
}
