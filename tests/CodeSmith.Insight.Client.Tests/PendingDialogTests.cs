/*
 * Drives PendingDialog over two Inquiry cases queued while the server is stopped. SetUp queues
 * them, shows the dialog and pumps messages so the list is filled; each test clicks a toolbar
 * button and checks the list, the queue and Fixture.Server; TearDown closes the dialog and empties
 * the queue. Resending and emailing empty both the list and the queue, and deleting removes only
 * the selected case.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CodeSmith.Insight.Client.Dialogs;
using CodeSmith.Insight.Model;
using Ionic.Zip;
using NUnit.Framework;

namespace CodeSmith.Insight.Client.Tests
{
	/// <summary>
	/// The pending dialog on cases queued while the server was down.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class PendingDialogTests
	{
		private PendingDialog _dialog;
		private ListView _list;

		[SetUp]
		public void QueueTwoCases()
		{
			Fixture.StopServer();
			try
			{
				// Each case gets a three-byte attachment, so resending and zipping have attachment
				// files to carry.
				foreach (string title in new[] { "First pending", "Second pending" })
				{
					Case report = InsightManager.Current.CreateCase();
					report.CaseType = CaseType.Inquiry;
					report.Title = title;
					report.Description = title + " description";
					report.AddFile("notes.txt", new byte[] { 1, 2, 3 });
					InsightManager.Current.SubmitCase(report);
				}
			}
			finally
			{
				Fixture.StartServer();
			}

			_dialog = new PendingDialog();
			_dialog.Show();
			// DoEvents lets the dialog load and fill its list before the ListView is looked up.
			Application.DoEvents();
			_list = Fixture.Find<ListView>(_dialog);
		}

		[TearDown]
		public void Close()
		{
			_dialog.Close();
			foreach (Manifest manifest in InsightManager.Current.Queue.GetManifests())
				InsightManager.Current.Queue.Delete(manifest);
		}

		private void Click(string button)
		{
			// A StatusStrip is also a ToolStrip, so it is excluded to reach the toolbar; buttons
			// are then found by their text.
			Fixture.Find<ToolStrip>(_dialog, t => !(t is StatusStrip)).Items.Cast<ToolStripItem>().First(i => i.Text == button).PerformClick();
			Application.DoEvents();
		}

		[Test]
		public void ListsTheQueuedCasesWithTheirFailure()
		{
			// Rows are sorted by their text, which is the case's description, so the asserts do
			// not depend on the list's order.
			var rows = _list.Items.Cast<ListViewItem>().OrderBy(i => i.Text).ToList();
			Assert.AreEqual(new[] { "First pending description", "Second pending description" }, rows.Select(r => r.Text));
			Assert.AreEqual("Inquiry", rows[0].SubItems[1].Text);
			// Queuing the second case retried the first.
			Assert.AreEqual(new[] { "2", "1" }, rows.Select(r => r.SubItems[3].Text));
			// The last column holds the error from the failed send.
			Assert.IsNotEmpty(rows[0].SubItems[4].Text);
		}

		[Test]
		public void ViewShowsTheSelectedCase()
		{
			// A row's Tag holds its Manifest, which gives the expected title below.
			_list.Items[0].Selected = true;
			string shown = null;
			Fixture.WhenShown<CrashDetailsForm>(form =>
			{
				shown = Fixture.Find<TextBox>(form).Text;
				form.Close();
			});
			Click("View Report");

			StringAssert.Contains("Title: " + ((Manifest)_list.Items[0].Tag).Case.Title, shown);
		}

		[Test]
		public void ResendDeliversTheCasesAndEmptiesTheList()
		{
			Click("Retry Report");

			Assert.AreEqual(0, _list.Items.Count);
			// Both queued cases reach the server, and the first one's attachment arrives with the
			// same three bytes.
			Assert.AreEqual(2, Fixture.Server.Cases.Count);
			string id = ((string)Fixture.Server.Cases[0]["messageIdentifier"]).Replace("-", "");
			Assert.AreEqual(new byte[] { 1, 2, 3 }, Fixture.Server.Attachments[id + "/notes.txt"].ToArray());
		}

		[Test]
		public void DeleteRemovesTheSelectedCaseOnceConfirmed()
		{
			_list.Items[0].Selected = true;
			// The answer is set before the click, so the confirmation is accepted.
			Fixture.Answer("Yes");
			Click("Delete Report");

			Assert.AreEqual(1, _list.Items.Count);
			Assert.AreEqual(1, InsightManager.Current.Queue.GetManifests().Count);
		}

		[Test]
		public void EmailZipsAllCasesAndHandsTheZipToTheMailClient()
		{
			string folder = Path.Combine(Path.GetTempPath(), "insight-mail-" + Guid.NewGuid().ToString("N"));
			string zip = Path.Combine(folder, "reports.zip");
			Directory.CreateDirectory(folder);
			// The MailClient folder is put first on PATH, joined with ':', so the mail client it
			// holds is found first; MAIL_OUTBOX is the folder the test expects the message in.
			Environment.SetEnvironmentVariable("MAIL_OUTBOX", folder);
			Environment.SetEnvironmentVariable("PATH", Path.Combine(TestContext.CurrentContext.TestDirectory, "MailClient") + ":" + Environment.GetEnvironmentVariable("PATH"));

			// The save path is set before the click, so the save dialog receives it.
			Fixture.SaveAs(zip);
			Click("Email Report");

			using (ZipFile archive = ZipFile.Read(zip))
			{
				Assert.IsTrue(archive.ContainsEntry("manifest.xml"));
				Assert.AreEqual(2, archive.EntryFileNames.Count(name => name.EndsWith(".case")));
				// Apart from manifest.xml and the two .case entries, the entries other than
				// .attachment number one, so Count - 3 must equal the number of .attachment
				// entries.
				Assert.AreEqual(archive.Count - 3, archive.EntryFileNames.Count(name => name.EndsWith(".attachment")));
			}
			Assert.AreEqual(0, _list.Items.Count);

			string message = null;
			// The mail client runs apart from the test, so the outbox is polled for up to 50 × 100
			// ms = 5 s.
			for (int i = 0; i < 50 && message == null; i++)
			{
				System.Threading.Thread.Sleep(100);
				message = Directory.GetFiles(folder, "*.eml").Select(File.ReadAllText).FirstOrDefault();
			}
			Assert.IsNotNull(message);
			StringAssert.Contains("To: support@localhost", message);
			StringAssert.Contains("Subject: Insight Report(s)", message);
			StringAssert.Contains("filename=\"reports.zip\"", message);
			// Only the first 60 base64 characters are compared, with line breaks removed, since
			// the message wraps the encoded zip over several lines.
			StringAssert.Contains(Convert.ToBase64String(File.ReadAllBytes(zip)).Substring(0, 60), message.Replace("\n", ""));
		}
	}
}
