/*
 * Collects an email, a description and extra text, and submits them as a BugReport, optionally
 * built around a caught exception. With an exception, the description is prefilled read-only from
 * it, extra information becomes optional, and the report is filed under the unhandled-exceptions
 * area. Submit runs both validation checks and sends the report. Only on success does it store the
 * email in the configuration and close with OK. The Details button grows the form by
 * BIG_DIFFERENCE and lazily fills a read-only box with exception or environment details, while
 * Resize pins the height whenever details are hidden.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CodeSmith.Gui 
{
	public class SubmitBugReport : Form
	{
		#region Declarations

		private Button buttonOk;
		private TextBox textBoxFrom;
		private TextBox textBoxDescription;
		private TextBox textBoxExtraInformation;
		private Label label1;
		private Label label2;
		private Label label3;
		private System.Windows.Forms.ErrorProvider errorProvider1;
		private Button buttonCancel;
		private Button buttonDetails;
		private TextBox textBoxDetails;
		private System.ComponentModel.Container components = null;

		private Exception _exception = null;

		#endregion Declarations
		
		#region Constructors

		public SubmitBugReport() 
		{
			this.InitializeComponent();
			// Prefilling the saved email lets focus skip straight to the description.
			this.textBoxFrom.Text = Configuration.GetConfiguration().BugReportEmailAddress;
			if(this.textBoxFrom.Text.Length > 0)
				this.ActiveControl = this.textBoxDescription;
		}

		public SubmitBugReport(Exception exception) 
		{
			this.InitializeComponent();
			this.textBoxFrom.Text = Configuration.GetConfiguration().BugReportEmailAddress;
			if(this.textBoxFrom.Text.Length > 0)
				this.ActiveControl = this.textBoxDescription;

			_exception = exception;
			if(_exception != null) 
			{
				// The exception text replaces user input here, so focus goes to the extra
				// information box instead.
				this.textBoxDescription.Text = BugReport.GetExceptionDescription(exception, "Version: " + Application.ProductVersion);
				this.textBoxDescription.BackColor = System.Drawing.SystemColors.Control;
				this.textBoxDescription.ReadOnly = true;
				this.buttonCancel.Text = "&Close";
				this.ActiveControl = this.textBoxExtraInformation;
				this.Text = "Unhandled Exception";
			}
		}

		#endregion Constructors

		#region Properties

		public Exception Exception 
		{
			get { return _exception; }
		}

		#endregion Properties

		#region Base Class Overrides

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
		
			base.Dispose(disposing);
		}

		#endregion Base Class Overrides

		#region Windows Form Designer Generated Code

		private void InitializeComponent()
		{
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.textBoxFrom = new TextBox();
			this.textBoxDescription = new TextBox();
			this.textBoxExtraInformation = new TextBox();
			this.label1 = new Label();
			this.label2 = new Label();
			this.label3 = new Label();
			this.errorProvider1 = new System.Windows.Forms.ErrorProvider();
			this.buttonDetails = new Button();
			this.textBoxDetails = new TextBox();
			this.SuspendLayout();
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
			this.buttonOk.Location = new System.Drawing.Point(184, 168);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.TabIndex = 4;
			this.buttonOk.Text = "&Submit";
			this.buttonOk.Click += new System.EventHandler(this.buttonOk_Click);
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
			this.buttonCancel.CausesValidation = false;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(264, 168);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 5;
			this.buttonCancel.Text = "&Cancel";
			this.buttonCancel.Click += new System.EventHandler(this.buttonCancel_Click);
			// 
			// textBoxFrom
			// 
			this.textBoxFrom.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.textBoxFrom.Location = new System.Drawing.Point(83, 8);
			this.textBoxFrom.Name = "textBoxFrom";
			this.textBoxFrom.Size = new System.Drawing.Size(336, 20);
			this.textBoxFrom.TabIndex = 1;
			this.textBoxFrom.Text = "";
			// 
			// textBoxDescription
			// 
			this.textBoxDescription.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.textBoxDescription.Location = new System.Drawing.Point(83, 32);
			this.textBoxDescription.Name = "textBoxDescription";
			this.textBoxDescription.Size = new System.Drawing.Size(336, 20);
			this.textBoxDescription.TabIndex = 2;
			this.textBoxDescription.Text = "";
			// 
			// textBoxExtraInformation
			// 
			this.textBoxExtraInformation.AcceptsReturn = true;
			this.textBoxExtraInformation.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.textBoxExtraInformation.Location = new System.Drawing.Point(83, 56);
			this.textBoxExtraInformation.Multiline = true;
			this.textBoxExtraInformation.Name = "textBoxExtraInformation";
			this.textBoxExtraInformation.ScrollBars = (ScrollBars)(ScrollBars.Horizontal | ScrollBars.Vertical);
			this.textBoxExtraInformation.Size = new System.Drawing.Size(336, 104);
			this.textBoxExtraInformation.TabIndex = 3;
			this.textBoxExtraInformation.Text = "";
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(7, 11);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(80, 16);
			this.label1.TabIndex = 5;
			this.label1.Text = "Your Email:";
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(7, 35);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(48, 16);
			this.label2.TabIndex = 6;
			this.label2.Text = "Description:";
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(7, 58);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(64, 16);
			this.label3.TabIndex = 7;
			this.label3.Text = "Extra Info:";
			// 
			// errorProvider1
			// 
			this.errorProvider1.ContainerControl = this;
			// 
			// buttonDetails
			// 
			this.buttonDetails.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Right);
			this.buttonDetails.Location = new System.Drawing.Point(344, 168);
			this.buttonDetails.Name = "buttonDetails";
			this.buttonDetails.TabIndex = 11;
			this.buttonDetails.Text = "&Details >>";
			this.buttonDetails.Click += new System.EventHandler(this.buttonDetails_Click);
			// 
			// textBoxDetails
			// 
			this.textBoxDetails.Anchor = (AnchorStyles)(AnchorStyles.Left | AnchorStyles.Right);
			this.textBoxDetails.BackColor = System.Drawing.SystemColors.Control;
			this.textBoxDetails.Location = new System.Drawing.Point(10, 96);
			this.textBoxDetails.Multiline = true;
			this.textBoxDetails.Name = "textBoxDetails";
			this.textBoxDetails.ReadOnly = true;
			this.textBoxDetails.ScrollBars = (ScrollBars)(ScrollBars.Horizontal | ScrollBars.Vertical);
			this.textBoxDetails.Size = new System.Drawing.Size(409, 32);
			this.textBoxDetails.TabIndex = 10;
			this.textBoxDetails.Text = "";
			this.textBoxDetails.Visible = false;
			// 
			// SubmitBugReport
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(436, 198);
			this.Controls.Add(this.textBoxDetails);
			this.Controls.Add(this.buttonDetails);
			this.Controls.Add(this.textBoxExtraInformation);
			this.Controls.Add(this.textBoxDescription);
			this.Controls.Add(this.textBoxFrom);
			this.Controls.Add(this.buttonCancel);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.label2);
			this.Controls.Add(this.label3);
			this.FormBorderStyle = FormBorderStyle.SizableToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SubmitBugReport";
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Submit Bug Report";
			this.TopMost = true;
			this.Resize += new System.EventHandler(this.SubmitBugReport_Resize);
			this.ResumeLayout(false);

		}
		#endregion

		#region Event Handlers

		private void buttonOk_Click(object sender, System.EventArgs e)
		{
			// The handlers are called directly with a throwaway CancelEventArgs; only their
			// errorProvider entries matter, and an empty error string on both boxes means the
			// input passed.
			this.textBoxFrom_Validating(null, new System.ComponentModel.CancelEventArgs());
			this.textBoxDescription_Validating(null, new System.ComponentModel.CancelEventArgs());
			if(this.errorProvider1.GetError(this.textBoxDescription) == "" && this.errorProvider1.GetError(this.textBoxExtraInformation) == "") 
			{
				try 
				{
					BugReport report = new BugReport();
					report.Project = _exception != null ? "CodeSmith Project" : "CodeSmith";
					report.Area = _exception != null ? "Unhandled Exceptions" : "General";
					report.Email = this.textBoxFrom.Text;
					report.Description = this.textBoxDescription.Text;
					report.ExtraInformation = this.textBoxExtraInformation.Text;
					if(Exception != null)
						report.SetException(Exception, true, "Version: " + Application.ProductVersion);
					else
						report.AppendExtraInformation(true, "Version: " + Application.ProductVersion);

					// Submit's return text is shown as-is; any exception from building or sending
					// lands in the catch below and leaves the dialog open for another try.
					string returnValue = report.Submit();

					MessageBox.Show(this, returnValue, "Submit Bug Report", MessageBoxButtons.OK, MessageBoxIcon.Information);
					// The email is saved only after a successful submit, so the next dialog
					// prefills it.
					Configuration.GetConfiguration().BugReportEmailAddress = this.textBoxFrom.Text;
					Configuration.GetConfiguration().Save();
					this.DialogResult = DialogResult.OK;
					this.Close();
				} 
				catch(Exception ex) 
				{
					MessageBox.Show(this, "The Bug Report failed to submit. Either the CodeSmith website is down, or something more dire has happened.\r\nHERE IS THE ERROR:" + ex.ToString(), "Submit Bug Report", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void textBoxFrom_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Checks the description box rather than the sender; a blank or whitespace-only
			// description gets an error.
			if(this.textBoxDescription.Text.Trim().Length == 0) 
			{
				this.errorProvider1.SetError(this.textBoxDescription, "Description cannot be empty.");
				return;
			}

			this.errorProvider1.SetError(this.textBoxDescription, "");
		}

		private void textBoxDescription_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Extra information is required only when no exception is attached.
			if(this.Exception == null && this.textBoxExtraInformation.Text.Trim().Length == 0) 
			{
				this.errorProvider1.SetError(this.textBoxExtraInformation, "Extra Information cannot be empty.");
				return;
			}

			this.errorProvider1.SetError(this.textBoxExtraInformation, "");
		}

		private void buttonDetails_Click(object sender, System.EventArgs e)
		{
			if(_detailsVisible) 
			{
				Size size = this.Size;
				_detailsVisible = false;
				this.Size = new Size(size.Width, DEFAULT_HEIGHT);
				this.buttonDetails.Text = "&Details >>";
				this.textBoxDetails.Top = 200;
				this.textBoxDetails.Height = this.Height - 234;
				this.textBoxDetails.Visible = false;
			} 
			else 
			{
				Size size = this.Size;
				_detailsVisible = true;
				// _detailsVisible is set first because assigning Size raises Resize, which sizes
				// the details box from it: 224 + 168 = 392, so the box gets 392 - 234 = 158
				// pixels.
				this.Size = new Size(size.Width, DEFAULT_HEIGHT + BIG_DIFFERENCE);
				this.buttonDetails.Text = "o&OO";
				this.textBoxDetails.Visible = true;
				// Details are generated once, on first expansion, and kept for later toggles.
				if(this.textBoxDetails.Text.Length == 0) 
				{
					if(Exception != null)
						this.textBoxDetails.Text = BugReport.GetExceptionDetails(Exception, true, "Version: " + Application.ProductVersion);
					else
						this.textBoxDetails.Text = BugReport.GetExtraInformation(true, "Version: " + Application.ProductVersion);
				}
			}
		}

		private void SubmitBugReport_Resize(object sender, System.EventArgs e)
		{
			this.textBoxDetails.Top = 200;
			if(_detailsVisible)
				this.textBoxDetails.Height = this.Height - 234;
			else 
			{
				Size size = this.Size;
				// While collapsed, the height snaps back to 224 after any resize, so only the
				// width can change.
				this.Size = new Size(size.Width, DEFAULT_HEIGHT);	// 224 is default form height
			}
		}

		private void buttonCancel_Click(object sender, System.EventArgs e)
		{
			this.Close();
		}

		#endregion Event Handlers

		#region Constants

		private const int DEFAULT_HEIGHT = 224;
		private const int BIG_DIFFERENCE = 168;

		#endregion Constants
		
		#region Fields

		private bool _detailsVisible = false;

		#endregion
	}
}
