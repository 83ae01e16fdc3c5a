/*
 * Shows the reports waiting in the shared Insight queue and lets the user view, retry, delete, zip
 * or email them. The list is rebuilt from the queue's manifests on load and whenever the queue
 * raises QueueChanged, and each row keeps its Manifest in Tag. Every action reads its targets
 * through GetSelectedReports, which selects all rows when none is selected, so resend, delete, zip
 * and email then act on the whole list. Zip and email pack the report files, their attachments and
 * a generated manifest.xml into one archive, then delete those entries from the queue.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Forms;
using System.Xml;
using CodeSmith.Core;
using CodeSmith.Core.IO;
using CodeSmith.Core.Win32;
using CodeSmith.Insight.Client.Properties;
using CodeSmith.Insight.Client.Queue;
using Ionic.Zip;

#endregion

namespace CodeSmith.Insight.Client.Dialogs
{
	public partial class PendingDialog : Form
	{
		/// <summary>
		/// The dialog reads and changes the same queue object that InsightManager uses, so resends
		/// and deletes here affect the queue itself.
		/// </summary>
		private readonly QueueManager _manager = InsightManager.Current.Queue;

		public PendingDialog()
		{
			InitializeComponent();

			// This subscription keeps the list in step with queue changes made while the dialog is
			// open.
			_manager.QueueChanged += new EventHandler(OnQueueChanged);
		}

		private void OnQueueChanged(object sender, EventArgs e)
		{
			// QueueChanged can come from a thread other than the UI thread; Invoke calls this same
			// handler again on the UI thread before the list is touched.
			if(fileListView.InvokeRequired)
			{
				fileListView.Invoke(new EventHandler(OnQueueChanged), new[] { sender, e });
				return;
			}

			InitializeData();
		}

		/// <summary>
		/// Clears and refills the list from the queue's manifests, then refreshes the toolbar
		/// state. Only Report manifests are listed. The loaded CaseReport is stored on the manifest
		/// so ViewReport can show it without reading the file again.
		/// </summary>
		private void InitializeData()
		{
			fileListView.SuspendLayout();
			fileListView.Items.Clear();

			try
			{
				IList<Manifest> manifests = _manager.GetManifests();

				foreach (Manifest manifest in manifests)
				{
					if (manifest.Type != ManifestType.Report)
						continue;
					
					var report = _manager.GetMessage<CaseReport>(manifest.FileName);
					manifest.Report = report;

					string description = null;

					// The description falls back from the report's Description to the exception
					// message, and then to "(No Description)".
					if (report != null)
					{
						description = report.Description;
						if (string.IsNullOrEmpty(description) && report.ExceptionDetail != null)
							description = report.ExceptionDetail.Message;
					}

					if(string.IsNullOrEmpty(description)) description = "(No Description)";
					
					ListViewItem item = fileListView.Items.Add(description);
					
					if (report != null)
					{
						item.SubItems.Add(report.CaseType.ToString());
						item.SubItems.Add(report.MessageDate.ToShortDateString());
					}
					else
					{
						item.SubItems.Add("Error");
						item.SubItems.Add(DateTime.Now.ToShortDateString());
					}

					item.SubItems.Add(manifest.Attempts.ToString());
					item.SubItems.Add(manifest.LastError);
					// GetSelectedReports reads the manifest back from Tag.
					item.Tag = manifest;
				}
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, ex.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			fileListView.ResumeLayout();

			fileListView.Focus();
			fileListView.Select();

			InitializeToolbar();
		}

		/// <summary>
		/// Only View depends on the selection. The other actions fall back to every row when
		/// nothing is selected.
		/// </summary>
		private void InitializeToolbar()
		{
			ListView.SelectedListViewItemCollection selection = fileListView.SelectedItems;
			bool enabled = (selection.Count > 0);

			viewToolStripButton.Enabled = enabled;

			viewReportToolStripMenuItem.Enabled = enabled;
		}

		private void ViewReport()
		{
			try
			{
				List<Manifest> reports = GetSelectedReports();
				
				if (reports.Count == 0) return;
				
				// Only the first selected report is shown.
				Manifest report = reports[0];
				
				var dialog = new CrashDetailsForm(report.Report as CaseReport);
				dialog.ShowDialog(this);
			}
			catch(Exception ex)
			{
				MessageBox.Show(this, ex.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void DeleteReports()
		{
			// The user is asked to confirm before the selection is read, so an answer of No leaves
			// the queue untouched.
			DialogResult result = MessageBox.Show(this, "Are you sure you want to delete the selected report(s)?", "Delete Reports", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1);
			if (result != DialogResult.Yes) return;
			
			try
			{
				List<Manifest> reports = GetSelectedReports();
				if (reports.Count == 0) return;
				
				DeleteReports(reports);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void ResendReports()
		{
			try
			{
				List<Manifest> reports = GetSelectedReports();
				if (reports.Count == 0) return;

				// Resetting the attempt counts on the report and on each attachment, then saving,
				// lets ProcessQueue try them again.
				foreach (Manifest report in reports)
				{
					report.Attempts = 0;
					foreach (ManifestAttachment attachment in report.Attachments)
					{
						attachment.Attempts = 0;
					}
					_manager.Save(report);
				}

				InsightManager.Current.ProcessQueue();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void ZipReports()
		{
			try
			{
				List<Manifest> manifests = GetSelectedReports();
				if (manifests.Count == 0) return;

				// The suggested name is "Report-" followed by today's date in yyyy-MM-dd form.
				saveFileDialog.FileName = string.Format("Report-{0}.zip", DateTime.Now.ToString("yyyy-MM-dd"));
				DialogResult result = saveFileDialog.ShowDialog(this);
				if (result != DialogResult.OK) return;

				string zipPath = saveFileDialog.FileName;
				ZipReports(manifests, zipPath);
				// Deletion runs only after the archive is saved. An exception in ZipReports jumps
				// to the catch and keeps the reports queued.
				DeleteReports(manifests);
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void EmailReports()
		{
			try
			{
				List<Manifest> manifests = GetSelectedReports();
				if (manifests.Count == 0) return;
				
				string fileName = string.Format("Report-{0}.zip", DateTime.Now.ToString("yyyy-MM-dd"));
				// The archive is written to the temp folder. GetUniqueName is applied so the path
				// does not clash with an earlier archive.
				fileName = Path.Combine(Path.GetTempPath(), fileName);
				fileName = PathHelper.GetUniqueName(fileName);

				ZipReports(manifests, fileName);
				// The reports leave the queue once zipped, before the mail dialog opens, so the
				// temp archive becomes their only copy.
				DeleteReports(manifests);

				var dialog = new MailDialog();
				dialog.Attachments.Add(fileName);
				dialog.Subject = "Insight Report(s)";
				dialog.Body = "Attached are the CodeSmith Insight reports.";

				if (!string.IsNullOrEmpty(InsightManager.Current.Configuration.SupportEmail))
					dialog.Recipients.Add(InsightManager.Current.Configuration.SupportEmail);

				dialog.ShowAsync();
			}
			catch (Exception ex)
			{
				MessageBox.Show(this, ex.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		/// <summary>
		/// A null sequence is ignored. Each manifest is removed through the queue manager.
		/// </summary>
		private void DeleteReports(IEnumerable<Manifest> reports)
		{
			if (reports == null) return;
			
			foreach (Manifest report in reports)
				_manager.Delete(report);
		}

		/// <summary>
		/// Builds a zip with one entry per report file and per attachment, plus manifest.xml, for
		/// example &lt;manifest&gt;&lt;report name="a" version="2"&gt;&lt;attachment
		/// name="b"/&gt;&lt;/report&gt;&lt;/manifest&gt;. Each entry uses the file name only. The
		/// queue streams must stay open until zip.Save reads them. They are therefore gathered in
		/// disposables and released only in the finally block, which also runs on failure.
		/// </summary>
		private void ZipReports(ICollection<Manifest> manifests, string zipPath)
		{
			if (manifests == null || manifests.Count == 0 || string.IsNullOrEmpty(zipPath))
				return;

			var disposables = new List<IDisposable>();
			
			try
			{
				var stream = new MemoryStream();

				XmlWriter writer = XmlWriter.Create(stream, ClientConstants.DefaultXmlWriterSettings);
				disposables.Add(writer);

				writer.WriteStartDocument();
				writer.WriteStartElement("manifest");

				var zip = new ZipFile();
				disposables.Add(zip);

				foreach (Manifest manifest in manifests)
				{
					string fileName = manifest.FileName;
					IQueueStream queueStream = _manager.OpenRead(fileName);
					disposables.Add(queueStream);

					string zipName = Path.GetFileName(queueStream.FileName);
					zip.AddEntry(zipName, queueStream.ReadStream);

					writer.WriteStartElement("report");
					writer.WriteAttributeString("name", zipName);
					writer.WriteAttributeString("version", "2");

					foreach (ManifestAttachment attachment in manifest.Attachments)
					{
						string attachmentPath = attachment.FileName;
						IQueueStream attachmentStream = _manager.OpenRead(attachmentPath);
						disposables.Add(attachmentStream);

						string attachmentZipName = Path.GetFileName(attachmentStream.FileName);
						zip.AddEntry(attachmentZipName, attachmentStream.ReadStream);

						writer.WriteStartElement("attachment");
						writer.WriteAttributeString("name", attachmentZipName);
						writer.WriteEndElement();
					}

					writer.WriteEndElement();
				}

				writer.WriteEndElement();
				writer.Flush();
				// The writer is closed before ToArray so that the buffered XML is fully written to
				// the memory stream.
				writer.Close();

				zip.AddEntry("manifest.xml", stream.ToArray());

				zip.Save(zipPath);
			}
			finally
			{
				foreach (IDisposable disposable in disposables)
					disposable.Dispose();
			}
		}

		/// <summary>
		/// Returns the manifests of the selected rows. As a side effect, it first selects every row
		/// when none is selected. It returns an empty list only when the list has no rows.
		/// </summary>
		private List<Manifest> GetSelectedReports()
		{
			var reports = new List<Manifest>();

			ListView.SelectedListViewItemCollection items = fileListView.SelectedItems;

			// if nothing selected, select all
			if(items.Count == 0)
			{
				for (int i = 0; i < fileListView.Items.Count; i++)
				{
					ListViewItem item = fileListView.Items[i];
					item.Selected = true;
				}
			}

			items = fileListView.SelectedItems;
			
			// nothing in list
			if(items.Count == 0)
				return reports;

			for (int i = 0; i < items.Count; i++)
			{
				var manifest = items[i].Tag as Manifest;
				reports.Add(manifest);
			}

			return reports;
		}

		private void viewToolStripButton_Click(object sender, EventArgs e)
		{
			ViewReport();
		}

		private void emailToolStripButton_Click(object sender, EventArgs e)
		{
			EmailReports();
		}

		private void zipToolStripButton_Click(object sender, EventArgs e)
		{
			ZipReports();
		}

		private void OfflineDialog_Load(object sender, EventArgs e)
		{
			InitializeData();
		}

		private void fileListView_SelectedIndexChanged(object sender, EventArgs e)
		{
			InitializeToolbar();
		}

		private void resendToolStripButton_Click(object sender, EventArgs e)
		{
			ResendReports();
		}

		private void deleteToolStripButton_Click(object sender, EventArgs e)
		{
			DeleteReports();
		}

		private void OnSendMailComplete(object sender, SendMailCompleteEventArgs e)
		{
			// Error code 0 takes no action, and no other code is handled.
			switch (e.ErrorCode)
			{
				case 0:
					break;
			}
		}
	}
}
