/*
 * Collects a feedback item: a type picked with one of three radio buttons, a title, a description
 * and an optional contact email. On load the email box is filled from the locally stored address.
 * Each Validating handler only sets or clears an ErrorProvider icon and never sets e.Cancel, so
 * invalid input does not stop focus from moving on. The input fields are internal so other code in
 * the assembly can read the entered values.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace CodeSmith.Insight.Client.Dialogs {
	public class SubmitReportControl : UserControl {
		#region Private Members
		private static readonly Regex _emailAddress = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$");
		#endregion

		#region Designer
		private System.ComponentModel.IContainer components;

		private Label descriptionLabel;
		private Label emailSumaryLabel;
		private Label emailLabel;
		internal TextBox descriptionTextBox;
		internal TextBox emailTextBox;
		private ErrorProvider errorProvider;
		private GroupBox typeGroupBox;
		private Label titleLabel;
		internal TextBox titleTextBox;
		internal RadioButton questionRadioButton;
		internal RadioButton ideaRadioButton;
		internal RadioButton problemRadioButton;

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			descriptionLabel = new Label();
			descriptionTextBox = new TextBox();
			emailSumaryLabel = new Label();
			emailLabel = new Label();
			emailTextBox = new TextBox();
			errorProvider = new ErrorProvider(components);
			titleTextBox = new TextBox();
			titleLabel = new Label();
			typeGroupBox = new GroupBox();
			questionRadioButton = new RadioButton();
			ideaRadioButton = new RadioButton();
			problemRadioButton = new RadioButton();
			((System.ComponentModel.ISupportInitialize)(errorProvider)).BeginInit();
			typeGroupBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// descriptionLabel
			// 
			descriptionLabel.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) 
						| AnchorStyles.Right));
			descriptionLabel.Location = new System.Drawing.Point(8, 114);
			descriptionLabel.Name = "descriptionLabel";
			descriptionLabel.Size = new System.Drawing.Size(588, 14);
			descriptionLabel.TabIndex = 3;
			descriptionLabel.Text = "Please enter a description.";
			// 
			// descriptionTextBox
			// 
			descriptionTextBox.Anchor = (((((AnchorStyles.Top | AnchorStyles.Bottom) 
						| AnchorStyles.Left) 
						| AnchorStyles.Right)));
			descriptionTextBox.Location = new System.Drawing.Point(11, 132);
			descriptionTextBox.Multiline = true;
			descriptionTextBox.Name = "descriptionTextBox";
			descriptionTextBox.Size = new System.Drawing.Size(598, 229);
			descriptionTextBox.TabIndex = 4;
			descriptionTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.descriptionTextBox_Validating);
			// 
			// emailSumaryLabel
			// 
			emailSumaryLabel.Anchor = (((AnchorStyles.Bottom | AnchorStyles.Left) 
						| AnchorStyles.Right));
			emailSumaryLabel.Location = new System.Drawing.Point(8, 373);
			emailSumaryLabel.Name = "emailSumaryLabel";
			emailSumaryLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
			emailSumaryLabel.Size = new System.Drawing.Size(601, 37);
			emailSumaryLabel.TabIndex = 5;
			emailSumaryLabel.Text = "If you would like to be contacted when the status of your feedback has changed, please enter your email address below.";
			// 
			// emailLabel
			// 
			emailLabel.Anchor = (((AnchorStyles.Bottom | AnchorStyles.Left) 
						| AnchorStyles.Right));
			emailLabel.AutoSize = true;
			emailLabel.Location = new System.Drawing.Point(8, 417);
			emailLabel.Name = "emailLabel";
			emailLabel.Size = new System.Drawing.Size(76, 13);
			emailLabel.TabIndex = 6;
			emailLabel.Text = "Email Address:";
			// 
			// emailTextBox
			// 
			emailTextBox.Anchor = (((AnchorStyles.Bottom | AnchorStyles.Left) 
						| AnchorStyles.Right));
			emailTextBox.Location = new System.Drawing.Point(102, 413);
			emailTextBox.Name = "emailTextBox";
			emailTextBox.Size = new System.Drawing.Size(494, 20);
			emailTextBox.TabIndex = 7;
			emailTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.emailTextBox_Validating);
			// 
			// errorProvider
			// 
			errorProvider.ContainerControl = this;
			// 
			// titleTextBox
			// 
			titleTextBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) 
						| AnchorStyles.Right));
			titleTextBox.Location = new System.Drawing.Point(11, 70);
			titleTextBox.Multiline = true;
			titleTextBox.Name = "titleTextBox";
			titleTextBox.Size = new System.Drawing.Size(598, 36);
			titleTextBox.TabIndex = 2;
			titleTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.titleTextBox_Validating);
			// 
			// titleLabel
			// 
			titleLabel.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) 
						| AnchorStyles.Right));
			titleLabel.Location = new System.Drawing.Point(8, 52);
			titleLabel.Name = "titleLabel";
			titleLabel.Size = new System.Drawing.Size(588, 14);
			titleLabel.TabIndex = 1;
			titleLabel.Text = "Please enter a short title describing this item.";
			// 
			// typeGroupBox
			// 
			typeGroupBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) 
						| AnchorStyles.Right));
			typeGroupBox.Controls.Add(questionRadioButton);
			typeGroupBox.Controls.Add(ideaRadioButton);
			typeGroupBox.Controls.Add(problemRadioButton);
			typeGroupBox.Location = new System.Drawing.Point(11, 3);
			typeGroupBox.Name = "typeGroupBox";
			typeGroupBox.Size = new System.Drawing.Size(598, 40);
			typeGroupBox.TabIndex = 0;
			typeGroupBox.TabStop = false;
			// 
			// questionRadioButton
			// 
			questionRadioButton.Image = CodeSmith.Insight.Client.Properties.Resources.help;
			questionRadioButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			questionRadioButton.Location = new System.Drawing.Point(202, 11);
			questionRadioButton.Name = "questionRadioButton";
			questionRadioButton.Size = new System.Drawing.Size(92, 24);
			questionRadioButton.TabIndex = 0;
			questionRadioButton.TabStop = true;
			questionRadioButton.Text = "Question";
			questionRadioButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			questionRadioButton.UseVisualStyleBackColor = true;
			// 
			// ideaRadioButton
			// 
			ideaRadioButton.Image = CodeSmith.Insight.Client.Properties.Resources.feature;
			ideaRadioButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			ideaRadioButton.Location = new System.Drawing.Point(21, 11);
			ideaRadioButton.Name = "ideaRadioButton";
			ideaRadioButton.Size = new System.Drawing.Size(77, 24);
			ideaRadioButton.TabIndex = 1;
			ideaRadioButton.TabStop = true;
			ideaRadioButton.Text = "Idea";
			ideaRadioButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			ideaRadioButton.UseVisualStyleBackColor = true;
			// 
			// problemRadioButton
			// 
			problemRadioButton.Image = CodeSmith.Insight.Client.Properties.Resources.bug;
			problemRadioButton.ImageAlign = System.Drawing.ContentAlignment.MiddleLeft;
			problemRadioButton.Location = new System.Drawing.Point(104, 11);
			problemRadioButton.Name = "problemRadioButton";
			problemRadioButton.Size = new System.Drawing.Size(92, 24);
			problemRadioButton.TabIndex = 2;
			problemRadioButton.TabStop = true;
			problemRadioButton.Text = "Problem";
			problemRadioButton.TextImageRelation = System.Windows.Forms.TextImageRelation.ImageBeforeText;
			problemRadioButton.UseVisualStyleBackColor = true;
			// 
			// SubmitReportControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(typeGroupBox);
			this.Controls.Add(titleLabel);
			this.Controls.Add(titleTextBox);
			this.Controls.Add(descriptionTextBox);
			this.Controls.Add(descriptionLabel);
			this.Controls.Add(emailSumaryLabel);
			this.Controls.Add(emailLabel);
			this.Controls.Add(emailTextBox);
			this.Name = "SubmitReportControl";
			this.Size = new System.Drawing.Size(620, 445);
			this.Load += new System.EventHandler(this.SubmitReportControl_Load);
			((System.ComponentModel.ISupportInitialize)(errorProvider)).EndInit();
			typeGroupBox.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Constructors
		public SubmitReportControl() {
			InitializeComponent();
		}
		#endregion

		#region Event Handlers
		/// <summary>
		/// The error is attached to the label rather than the text box, so the icon appears beside
		/// the prompt.
		/// </summary>
		private void descriptionTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			if(descriptionTextBox.TextLength == 0) {
				errorProvider.SetError(descriptionLabel, "Description is required.");
				return;
			}

			errorProvider.SetError(descriptionLabel, string.Empty);
		}

		private void emailTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			if(emailTextBox.TextLength == 0) {
				errorProvider.SetError(emailTextBox, string.Empty);
				return;
			}

			if(_emailAddress.IsMatch(emailTextBox.Text)) {
				errorProvider.SetError(emailTextBox, string.Empty);
				return;
			}

			errorProvider.SetError(emailTextBox, "Invalid email address.");
		}

		private void titleTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) {
			if(titleTextBox.TextLength == 0) {
				errorProvider.SetError(titleLabel, "Title is required.");
				return;
			}

			errorProvider.SetError(titleLabel, string.Empty);
		}
		#endregion

		#region Form Events
		private void SubmitReportControl_Load(object sender, EventArgs e) {
			emailTextBox.Text = InsightManager.Current.LocalStorage.EmailAddress;
		}
		#endregion
	}
}
