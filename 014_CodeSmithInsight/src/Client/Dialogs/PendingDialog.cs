/*
 * Shows the pending crash reports held in the client queue as a list, and lets the user view,
 * resend, delete, zip or email them. The list is rebuilt by InitializeData on Load and again on
 * every QueueChanged event. That rebuild stores each Case manifest in its row's Tag and attaches
 * the loaded case to it. Every action collects its manifests through GetSelectedReports, which
 * selects all rows when none is selected, so an action taken with no selection covers the whole
 * list. Zipping removes the zipped reports from the queue, and email is built on top of zipping.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using CodeSmith.Core.Win32;
using CodeSmith.Insight.Client.Queue;
using CodeSmith.Insight.Model;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Insight.Client.Dialogs
{
    public partial class PendingDialog : Form
    {
        /// <summary>
        /// The queue manager is taken from the current InsightManager when the dialog is
        /// constructed, and every method below reads, saves or deletes through it.
        /// </summary>
        private readonly QueueManager _manager = InsightManager.Current.Queue;

        public PendingDialog()
        {
            InitializeComponent();
            // Any change to the queue, including the saves and deletes made by this dialog's own
            // actions, leads to a full rebuild of the list.
            _manager.QueueChanged += OnQueueChanged;
        }

        private void OnQueueChanged(object sender, EventArgs e)
        {
            // The event can be raised off the UI thread, so the handler re-enters itself on the
            // list view's thread and returns; InitializeData then touches controls only from that
            // thread.
            if (fileListView.InvokeRequired)
            {
                fileListView.Invoke(new EventHandler(OnQueueChanged), new object[] { sender, e });
                return;
            }

            InitializeData();
        }

        /// <summary>
        /// Rebuilds the list from the queue. Only Case manifests are shown. A failure part
        /// way leaves the rows added so far, and ResumeLayout still runs because it sits outside
        /// the try.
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
                    if (manifest.Type == ManifestType.Case)
                    {
                        // Storing the loaded case on the manifest lets ViewReport open it later
                        // from the row's Tag without reading the message again.
                        Model.Case crashReport = _manager.GetMessage<Model.Case>(manifest.FileName);
                        manifest.Case = crashReport;

                        // The description falls back in order: the case's Description, then the
                        // exception message, then a placeholder. For example, an empty Description
                        // with an ExceptionDetail message of "Timeout" shows "Timeout".
                        string description = null;
                        if (crashReport != null)
                        {
                            description = crashReport.Description;
                            if (string.IsNullOrEmpty(description) && crashReport.ExceptionDetail != null)
                                description = crashReport.ExceptionDetail.Message;
                        }

                        if (string.IsNullOrEmpty(description))
                            description = "(No Description)";

                        ListViewItem item = fileListView.Items.Add(description);
                        // When the message could not be loaded, Type shows "Error" and Date shows
                        // today, so each row still fills the same five columns set up in the
                        // designer.
                        if (crashReport != null)
                        {
                            item.SubItems.Add(crashReport.CaseType.ToString());
                            item.SubItems.Add(crashReport.MessageDate.ToShortDateString());
                        }
                        else
                        {
                            item.SubItems.Add("Error");
                            item.SubItems.Add(DateTime.Now.ToShortDateString());
                        }
                        
                        item.SubItems.Add(manifest.Attempts.ToString());
                        item.SubItems.Add(manifest.LastError);

                        // The Tag is how GetSelectedReports maps a row back to its manifest.
                        item.Tag = manifest;
                    }
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, exc.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            fileListView.ResumeLayout();
            fileListView.Focus();
            fileListView.Select();

            // Clearing the items drops the selection, so the toolbar state is recomputed after the
            // rebuild.
            InitializeToolbar();
        }

        private void InitializeToolbar()
        {
            ListView.SelectedListViewItemCollection items = fileListView.SelectedItems;
            // Only View follows the selection. The other actions stay enabled because, with
            // nothing selected, they fall back to every row.
            bool enabled = items.Count > 0;
            viewToolStripButton.Enabled = enabled;
            viewReportToolStripMenuItem.Enabled = enabled;
        }

        private void ViewReport()
        {
            try
            {
                List<Manifest> reports = GetSelectedReports();
                if (reports.Count == 0)
                    return;

                // Only the first selected report is opened, even when several rows are selected.
                Manifest manifest = reports[0];
                CrashDetailsForm details = new CrashDetailsForm(manifest.Case);
                details.ShowDialog(this);
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, exc.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void DeleteReports()
        {
            // Confirmation is asked before any rows are gathered. With no selection, saying Yes
            // deletes every pending report.
            DialogResult result = MessageBox.Show(this,
                "Are you sure you want to delete the selected report(s)?",
                "Delete Reports",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question,
                MessageBoxDefaultButton.Button1);

            if (result != DialogResult.Yes)
                return;

            try
            {
                List<Manifest> reports = GetSelectedReports();
                if (reports.Count == 0)
                    return;

                DeleteReports(reports);
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, exc.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void ResendReports()
        {
            try
            {
                List<Manifest> reports = GetSelectedReports();
                if (reports.Count == 0)
                    return;

                foreach (Manifest manifest in reports)
                {
                    // Resetting the attempt counts on the manifest and on each attachment, and
                    // then saving, makes the report eligible to be sent again.
                    manifest.Attempts = 0;
                    foreach (ManifestAttachment attachment in manifest.Attachments)
                    {
                        attachment.Attempts = 0;
                    }

                    _manager.Save(manifest);
                }
                
                // The queue is processed once, after all selected manifests have been saved.
                InsightManager.Current.ProcessQueue();
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, exc.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// Returns the chosen zip path. It returns null when there are no reports or when the save
        /// dialog is not confirmed with OK.
        /// </summary>
        private string ZipReports()
        {
            string file = null;
            
            try
            {
                List<Manifest> reports = GetSelectedReports();
                if (reports.Count == 0)
                    return file;

                saveFileDialog.FileName = Offline.ZipFileName();
                DialogResult result = saveFileDialog.ShowDialog(this);
                if (result != DialogResult.OK)
                    return file;

                file = saveFileDialog.FileName;
                Offline.ZipReports(reports, file);

                // Reports are removed from the queue only after Offline.ZipReports returns, so a
                // zip that throws leaves them pending.
                DeleteReports(reports);
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, exc.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return file;
        }

        private void EmailReports()
        {
            try
            {
                // Because it goes through ZipReports, emailing also asks for a save location and
                // removes the reports from the queue; an empty result means there is nothing to
                // send.
                string file = ZipReports();
                if (string.IsNullOrEmpty(file))
                    return;

                MailDialog mailMessage = new MailDialog();
                mailMessage.Attachments.Add(file);
                mailMessage.Subject = "Insight Report(s)";
                mailMessage.Body = "Attached are the CodeSmith Insight reports.";
                // The support address is added as a recipient only when one is configured;
                // otherwise the recipient list is left empty.
                if (!string.IsNullOrEmpty(InsightManager.Current.Configuration.SupportEmail))
                {
                    mailMessage.Recipients.Add(InsightManager.Current.Configuration.SupportEmail);
                }

                mailMessage.ShowAsync();
            }
            catch (Exception exc)
            {
                MessageBox.Show(this, exc.GetBaseException().Message, "Error Message", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        /// <summary>
        /// This overload deletes without asking, and a null sequence is ignored. The parameterless
        /// DeleteReports calls it only after confirmation, and ZipReports calls it after a zip is
        /// written.
        /// </summary>
        private void DeleteReports(IEnumerable<Manifest> reports)
        {
            if (reports == null) return;

            foreach (Manifest manifest in reports)
            {
                _manager.Delete(manifest);
            }
        }

        private List<Manifest> GetSelectedReports()
        {
            List<Manifest> reports = new List<Manifest>();

            ListView.SelectedListViewItemCollection items = fileListView.SelectedItems;
            // With nothing selected, every row is marked selected. That selection stays visible in
            // the list after the action.
            if (items.Count == 0)
            {
                for (int i = 0; i < fileListView.Items.Count; i++)
                {
                    fileListView.Items[i].Selected = true;
                }
            }

            items = fileListView.SelectedItems;
            if (items.Count == 0)
                return reports;

            for (int i = 0; i < items.Count; i++)
            {
                // Rows are built only by InitializeData, where each one gets its manifest as its
                // Tag.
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
            int code = e.ErrorCode;
            
        }
    }
}
