using System.Drawing;
using System.Text;
using System.Windows.Forms;
using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client.Dialogs
{
	/// <summary>
	/// Shows what a report holds: its fields, tags, attachments and exception.
	/// </summary>
	public class CrashDetailsForm : Form
	{
		internal TextBox detailsTextBox;

		public CrashDetailsForm(Case report)
		{
			Text = "Report Details";
			StartPosition = FormStartPosition.CenterParent;
			ClientSize = new Size(600, 420);

			detailsTextBox = new TextBox
			{
				Multiline = true,
				ReadOnly = true,
				WordWrap = false,
				ScrollBars = ScrollBars.Both,
				Font = new Font(FontFamily.GenericMonospace, 9F),
				Dock = DockStyle.Fill,
				Text = Describe(report)
			};
			var closeButton = new Button { Text = "&Close", DialogResult = DialogResult.Cancel, Dock = DockStyle.Bottom };
			CancelButton = closeButton;

			Controls.Add(detailsTextBox);
			Controls.Add(closeButton);
		}

		private static string Describe(Case report)
		{
			if (report == null)
				return "The report could not be read.";

			var text = new StringBuilder();
			text.AppendLine("Title: " + report.Title);
			text.AppendLine("Type: " + report.CaseType);
			text.AppendLine("Date: " + report.MessageDate);
			text.AppendLine("Email Address: " + report.EmailAddress);
			text.AppendLine("Description: " + report.Description);
			text.AppendLine("Tags: " + string.Join(", ", report.Tags));
			foreach (var field in report.CustomFields)
				text.AppendLine(field.Key + ": " + field.Value);

			text.AppendLine();
			text.AppendLine("Attachments:");
			foreach (Model.Attachment attachment in report.Attachments)
				text.AppendLine("  " + attachment.Name + " (" + attachment.ContentType + ")");

			if (report.ExceptionDetail != null)
			{
				text.AppendLine();
				text.AppendLine("Exception:");
				text.AppendLine(report.ExceptionDetail.Description);
			}

			return text.ToString().Replace("\r\n", "\n").Replace("\n", "\r\n");
		}
	}
}
