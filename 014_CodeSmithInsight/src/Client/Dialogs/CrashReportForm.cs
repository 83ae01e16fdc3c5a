using System;
using System.Drawing;
using System.Windows.Forms;
using CodeSmith.Insight.Client.Properties;
using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client.Dialogs
{
	/// <summary>
	/// Asks whether to send the report of an unhandled exception, with what the user was doing
	/// and an address; Send closes with OK, Don't Send with Cancel.
	/// </summary>
	public class CrashReportForm : Form
	{
		private readonly Case _report;
		internal TextBox descriptionTextBox;
		internal TextBox emailTextBox;
		internal Button sendButton;
		internal Button cancelButton;
		internal LinkLabel detailsLinkLabel;

		public CrashReportForm(Case report)
		{
			_report = report;

			Text = "Error Report";
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			ClientSize = new Size(460, 330);

			var pictureBox = new PictureBox { Image = Resources.ErrorFeedback, Location = new Point(12, 12), Size = new Size(32, 32) };
			var headerLabel = new Label { Text = "An unexpected error has occurred.", Font = new Font(Font, FontStyle.Bold), Location = new Point(56, 12), Size = new Size(390, 16) };
			var messageLabel = new Label { Text = report.Title, AutoEllipsis = true, Location = new Point(56, 32), Size = new Size(390, 32) };
			var descriptionLabel = new Label { Text = "Please describe what you were doing when the error occurred:", Location = new Point(12, 74), Size = new Size(434, 16) };
			descriptionTextBox = new TextBox { Multiline = true, ScrollBars = ScrollBars.Vertical, Location = new Point(12, 94), Size = new Size(434, 120), Text = report.Description };
			var emailLabel = new Label { Text = "Email Address:", Location = new Point(12, 228), AutoSize = true };
			emailTextBox = new TextBox { Location = new Point(100, 225), Size = new Size(346, 20), Text = report.EmailAddress };
			detailsLinkLabel = new LinkLabel { Text = "View report details", Location = new Point(12, 262), AutoSize = true };
			sendButton = new Button { Text = "&Send Report", Location = new Point(260, 295), Size = new Size(90, 23) };
			cancelButton = new Button { Text = "&Don't Send", DialogResult = DialogResult.Cancel, Location = new Point(356, 295), Size = new Size(90, 23) };

			detailsLinkLabel.LinkClicked += (sender, e) => new CrashDetailsForm(_report).ShowDialog(this);
			sendButton.Click += OnSendClick;
			AcceptButton = sendButton;
			CancelButton = cancelButton;

			Controls.AddRange(new Control[] { pictureBox, headerLabel, messageLabel, descriptionLabel, descriptionTextBox, emailLabel, emailTextBox, detailsLinkLabel, sendButton, cancelButton });
		}

		private void OnSendClick(object sender, EventArgs e)
		{
			_report.Description = descriptionTextBox.Text;
			_report.EmailAddress = emailTextBox.Text;
			DialogResult = DialogResult.OK;
		}
	}
}
