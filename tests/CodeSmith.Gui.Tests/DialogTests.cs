/*
 * Tests the GUI's small dialogs on an STA thread, driving them with the shared Fixture helpers
 * that reach private controls by field name and answer the dialogs they open. Some tests write the
 * user's settings file or registry keys under the current user and reload the configuration to
 * check what was stored. The association test removes its keys in finally.
 */
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Win32;
using NUnit.Framework;

namespace CodeSmith.Gui.Tests
{
	/// <summary>
	/// The small dialogs and helpers: the error dialog, the "don't ask again" message box as the
	/// explorer asks about the file association, About, the saved window placement, the bug
	/// report, the settings file.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class DialogTests
	{
		[Test]
		public void TheErrorDialogShowsItsDetailsOnDemand()
		{
			string details = null;
			bool visible = false;
			// The handler opens the details, reads the text box and its visibility, then closes
			// with button2; the values are checked after Show returns.
			Fixture.WhenShown<ErrorDialog>(dialog =>
			{
				((Button)Fixture.Get(dialog, "button1")).PerformClick();
				var box = (TextBox)Fixture.Get(dialog, "textBox2");
				details = box.Text;
				visible = box.Visible;
				((Button)Fixture.Get(dialog, "button2")).PerformClick();
			});

			// The last argument becomes the details text, and the dialog returns OK.
			Assert.AreEqual(DialogResult.OK, ErrorDialog.Show(null, "Failed", "It failed.", "at somewhere"));
			Assert.AreEqual("at somewhere", details);
			Assert.IsTrue(visible);
		}

		/// <summary>
		/// The explorer window (behind its licence check) asks on load; the answer "don't ask
		/// again" is kept in the settings, Yes makes the association.
		/// </summary>
		[Test]
		public void TheExplorerAsksForTheFileAssociationUntilToldNotTo()
		{
			// Removing the extension key first means no association exists; false keeps a missing
			// key from throwing.
			Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.cst", false);
			Configuration configuration = Fixture.ReloadConfiguration();
			// Template folders are cleared and the check is switched on, then saved so the
			// explorer reads them.
			configuration.TemplateFolders.Clear();
			configuration.CheckFileAssociations = true;
			configuration.Save();

			Fixture.WhenShown(form => form.GetType().Name == "MessageBoxForm", box =>
			{
				// Ticking the check box is the don't-ask-again choice; No then declines the
				// association.
				Fixture.Find<CheckBox>(box).Checked = true;
				Fixture.Find<Button>(box, b => b.Text == "No").PerformClick();
			});
			var explorer = Fixture.Behind<CodeTemplateExplorer>();
			explorer.Show();
			explorer.Close();

			// A reload from disk shows the choice was saved and that no association was made.
			Assert.IsFalse(Fixture.ReloadConfiguration().CheckFileAssociations);
			Assert.IsFalse(FileAssociationManager.IsAssociated);

			// With the check on again the explorer asks once more; answering Yes makes the
			// association and leaves the setting on.
			Fixture.ReloadConfiguration().CheckFileAssociations = true;
			Fixture.Answer("Yes");
			explorer = Fixture.Behind<CodeTemplateExplorer>();
			explorer.Show();
			explorer.Close();
			try
			{
				Assert.IsTrue(FileAssociationManager.IsAssociated);
				Assert.IsTrue(Configuration.GetConfiguration().CheckFileAssociations);
			}
			finally
			{
				// The association keys are removed whatever the outcome, so later runs start
				// without them.
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\.cst", false);
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\Classes\CodeSmith.Template", false);
			}
		}

		[Test]
		public void AboutLinksItsCreditsAndHasNoNewerVersionToOffer()
		{
			// Behind the licence check of its constructor.
			var about = Fixture.Behind<About>();
			var label = (LinkLabel)Fixture.Get(about, "lnkPoweredBy");
			label.Text = "Powered by:";
			// The entries are added after the existing text, one per line; the part before a bar
			// is shown and the part after it becomes the link data.
			Fixture.Invoke(about, "ProcessFormattedStringArray", label, new[] { "NUnit|http://nunit.org/", "A helper" });

			Assert.AreEqual("Powered by:NUnit\nA helper", label.Text);
			LinkLabel.Link link = label.Links.Cast<LinkLabel.Link>().Single(l => l.LinkData != null);
			Assert.AreEqual("http://nunit.org/", link.LinkData);
			// The link starts where the appended text begins, right after the label's prefix.
			Assert.AreEqual("Powered by:".Length, link.Start);

			// The returned function gives the text of the message box answered OK.
			Func<string> message = Fixture.Answer("OK");
			about.Show();
			// Clicking the version link reports that no newer version is known.
			Fixture.Invoke(about, "lblComments_LinkClicked", about, new LinkLabelLinkClickedEventArgs(link));
			StringAssert.Contains("No new version information", message());
			about.Dispose();
		}

		[Test]
		public void AWindowComesBackWhereItWasLeftButNeverMinimizedOrOffTheScreen()
		{
			Configuration configuration = Fixture.ReloadConfiguration();
			// Manual start position keeps the given bounds instead of letting Windows place the
			// form.
			var form = new Form { StartPosition = FormStartPosition.Manual, Bounds = new Rectangle(50, 60, 300, 200) };
			form.Show();
			// Registering binds a saver to the form, so later moves and resizes are recorded.
			configuration.RegisterForm("Placement", form);
			form.Bounds = new Rectangle(70, 80, 320, 240);
			// Minimized last, so the restored placement must come from the normal bounds, not from
			// the minimized state.
			form.WindowState = FormWindowState.Minimized;
			// Pumps messages so the form handles the changes before the settings are saved.
			Application.DoEvents();
			configuration.Save();
			form.Dispose();

			configuration = Fixture.ReloadConfiguration();
			form = new Form { StartPosition = FormStartPosition.Manual };
			form.Show();
			configuration.RegisterForm("Placement", form);
			// The second form takes the last normal bounds and opens normal, not minimized.
			Assert.AreEqual(new Rectangle(70, 80, 320, 240), form.Bounds);
			Assert.AreEqual(FormWindowState.Normal, form.WindowState);
			form.Dispose();

			FormSaver saver = configuration.SavedForms.Cast<FormSaver>().Single(s => s.Key == "Placement");
			// Left far off to the left and Top far below any screen; attaching pulls the form to
			// the working area's left edge and to a top of the area's height minus its 240-pixel
			// height.
			saver.Left = -500;
			saver.Top = 100000;
			form = new Form { StartPosition = FormStartPosition.Manual };
			form.Show();
			saver.AttachForm(form);
			Rectangle area = Screen.GetWorkingArea(form);
			Assert.AreEqual(area.Left, form.Left);
			Assert.AreEqual(area.Height - 240, form.Top);
			form.Dispose();
		}

		[Test]
		public void ABugReportIsSentToTheReportServer()
		{
			var dialog = new SubmitBugReport();
			dialog.Show();
			((TextBox)Fixture.Get(dialog, "textBoxFrom")).Text = "me@example.com";
			((TextBox)Fixture.Get(dialog, "textBoxExtraInformation")).Text = "Open a template, press F5.";
			var submit = (Button)Fixture.Get(dialog, "buttonOk");

			// A report needs its description.
			int sent = Fixture.Server.Cases.Count;
			submit.PerformClick();
			Assert.AreEqual(sent, Fixture.Server.Cases.Count);
			Assert.IsNotEmpty(((ErrorProvider)Fixture.Get(dialog, "errorProvider1")).GetError((Control)Fixture.Get(dialog, "textBoxDescription")));

			((TextBox)Fixture.Get(dialog, "textBoxDescription")).Text = "The tree does not refresh";
			// The confirmation box is answered OK and its text captured.
			Func<string> message = Fixture.Answer("OK");
			submit.PerformClick();

			StringAssert.Contains("submitted", message());
			var report = Fixture.Server.Cases.Last();
			Assert.AreEqual("The tree does not refresh", (string)report["title"]);
			StringAssert.Contains("Open a template, press F5.", (string)report["description"]);
			// The description sent joins the user's steps with version details.
			StringAssert.Contains("Version: ", (string)report["description"]);
			Assert.AreEqual("me@example.com", (string)report["emailAddress"]);
			// The sender's address is kept in the settings for the next report.
			Assert.AreEqual("me@example.com", Fixture.ReloadConfiguration().BugReportEmailAddress);

			// With an exception it is a crash report, described by the exception.
			dialog = new SubmitBugReport(new InvalidOperationException("Broken"));
			dialog.Show();
			StringAssert.StartsWith("InvalidOperationException: Broken", ((TextBox)Fixture.Get(dialog, "textBoxDescription")).Text);
			Fixture.Answer("OK");
			((Button)Fixture.Get(dialog, "buttonOk")).PerformClick();
			StringAssert.Contains("Broken", (string)Fixture.Server.Cases.Last()["description"]);
			Assert.AreEqual("CrashReport", (string)Fixture.Server.Cases.Last()["caseType"]);
		}

		[Test]
		public void ASettingsFileThatDoesNotLoadIsReportedAndReplacedByTheDefaults()
		{
			// The path comes from a private static method, so the test overwrites the very file
			// the configuration reads.
			string file = (string)typeof(Configuration).GetMethod("GetConfigurationFileName", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			// A boolean element with text that is not a boolean makes the load fail.
			File.WriteAllText(file, "<codeSmithGui><topMost>not a boolean</topMost></codeSmithGui>");

			int reported = 0;
			// The reload runs on this thread and may show an error dialog modally, so a timer
			// closes each visible one and counts it.
			var timer = new Timer { Interval = 200 };
			timer.Tick += (sender, e) =>
			{
				foreach (ErrorDialog dialog in Application.OpenForms.OfType<ErrorDialog>().Where(d => d.Visible).ToList())
				{
					reported++;
					dialog.Close();
				}
			};
			timer.Start();
			Configuration configuration = Fixture.ReloadConfiguration();
			timer.Dispose();

			// Exactly one dialog: the bad file is reported, and the defaults are then written back
			// without another report.
			Assert.AreEqual(1, reported, "the load is reported, the save of the defaults is not");
			Assert.IsFalse(configuration.TopMost);
			Assert.AreEqual(1, configuration.TemplateFolders.Count, "the default template folder");
			// The file now holds the defaults and reads back without error.
			Assert.DoesNotThrow(() => new System.Xml.Serialization.XmlSerializer(typeof(Configuration)).Deserialize(new StringReader(File.ReadAllText(file))));
		}
	}
}
