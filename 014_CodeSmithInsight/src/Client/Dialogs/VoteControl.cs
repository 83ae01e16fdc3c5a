/*
 * Shows a found feedback item so the user can add an optional comment and a contact email to it.
 * The labels hold placeholder text until SetSearchResult supplies a real item. On load the email
 * box is filled from local storage. The email box's Validating handler only sets or clears an
 * error icon.
 */
using System;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using CodeSmith.Insight.Service;
using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client.Dialogs {
	public class VoteControl : UserControl {
		#region Private Members
		private static readonly Regex _emailAddress = new Regex(@"^([a-zA-Z0-9_\-\.]+)@((\[[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.)|(([a-zA-Z0-9\-]+\.)+))([a-zA-Z]{2,4}|[0-9]{1,3})(\]?)$"); 
		#endregion

		#region Designer
		private System.ComponentModel.IContainer components;

		private Label emailSumaryLabel;
		private Label emailLabel;
		private Label voteLabel;
		private GroupBox feedbackGroupBox;
		private Label descriptionLabel;
		private Label titleLabel;
		internal TextBox emailTextBox;
		internal TextBox commentTextBox;
		private PictureBox typePictureBox;
		private ErrorProvider errorProvider;

		protected override void Dispose(bool disposing) {
			if(disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
			emailSumaryLabel = new Label();
			emailLabel = new Label();
			emailTextBox = new TextBox();
			voteLabel = new Label();
			commentTextBox = new TextBox();
			feedbackGroupBox = new GroupBox();
			typePictureBox = new PictureBox();
			titleLabel = new Label();
			descriptionLabel = new Label();
			errorProvider = new ErrorProvider(components);
			feedbackGroupBox.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(typePictureBox)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// emailSumaryLabel
			// 
			emailSumaryLabel.Anchor = (((AnchorStyles.Bottom | AnchorStyles.Left) 
						| AnchorStyles.Right));
			emailSumaryLabel.Location = new System.Drawing.Point(11, 373);
			emailSumaryLabel.Name = "emailSumaryLabel";
			emailSumaryLabel.RightToLeft = System.Windows.Forms.RightToLeft.No;
			emailSumaryLabel.Size = new System.Drawing.Size(606, 37);
			emailSumaryLabel.TabIndex = 3;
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
			emailLabel.TabIndex = 4;
			emailLabel.Text = "Email Address:";
			// 
			// emailTextBox
			// 
			emailTextBox.Anchor = (((AnchorStyles.Bottom | AnchorStyles.Left) 
						| AnchorStyles.Right));
			emailTextBox.Location = new System.Drawing.Point(85, 413);
			emailTextBox.Name = "emailTextBox";
			emailTextBox.Size = new System.Drawing.Size(510, 20);
			emailTextBox.TabIndex = 5;
			emailTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.emailTextBox_Validating);
			// 
			// voteLabel
			// 
			voteLabel.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) 
						| AnchorStyles.Right));
			voteLabel.Location = new System.Drawing.Point(11, 147);
			voteLabel.Name = "voteLabel";
			voteLabel.Size = new System.Drawing.Size(584, 14);
			voteLabel.TabIndex = 1;
			voteLabel.Text = "If so, you may add any additional comments below.  If not, click the Back button.";
			// 
			// commentTextBox
			// 
			commentTextBox.Anchor = (((((AnchorStyles.Top | AnchorStyles.Bottom) 
						| AnchorStyles.Left) 
						| AnchorStyles.Right)));
			commentTextBox.Location = new System.Drawing.Point(11, 176);
			commentTextBox.Multiline = true;
			commentTextBox.Name = "commentTextBox";
			commentTextBox.Size = new System.Drawing.Size(598, 186);
			commentTextBox.TabIndex = 2;
			commentTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.commentTextBox_Validating);
			// 
			// feedbackGroupBox
			// 
			feedbackGroupBox.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) 
						| AnchorStyles.Right));
			feedbackGroupBox.Controls.Add(typePictureBox);
			feedbackGroupBox.Controls.Add(titleLabel);
			feedbackGroupBox.Controls.Add(descriptionLabel);
			feedbackGroupBox.Location = new System.Drawing.Point(11, 3);
			feedbackGroupBox.Name = "feedbackGroupBox";
			feedbackGroupBox.Size = new System.Drawing.Size(598, 130);
			feedbackGroupBox.TabIndex = 0;
			feedbackGroupBox.TabStop = false;
			feedbackGroupBox.Text = "Is this what your looking for?";
			// 
			// typePictureBox
			// 
			typePictureBox.Image = CodeSmith.Insight.Client.Properties.Resources.feature;
			typePictureBox.Location = new System.Drawing.Point(15, 30);
			typePictureBox.Name = "typePictureBox";
			typePictureBox.Size = new System.Drawing.Size(16, 16);
			typePictureBox.TabIndex = 4;
			typePictureBox.TabStop = false;
			// 
			// titleLabel
			// 
			titleLabel.Anchor = (((AnchorStyles.Top | AnchorStyles.Left) 
						| AnchorStyles.Right));
			titleLabel.AutoEllipsis = true;
			titleLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
			titleLabel.Location = new System.Drawing.Point(37, 30);
			titleLabel.Name = "titleLabel";
			titleLabel.Size = new System.Drawing.Size(503, 16);
			titleLabel.TabIndex = 2;
			titleLabel.Text = "This is the title.";
			// 
			// descriptionLabel
			// 
			descriptionLabel.Anchor = (((((AnchorStyles.Top | AnchorStyles.Bottom) 
						| AnchorStyles.Left) 
						| AnchorStyles.Right)));
			descriptionLabel.AutoEllipsis = true;
			descriptionLabel.Location = new System.Drawing.Point(15, 55);
			descriptionLabel.Name = "descriptionLabel";
			descriptionLabel.Size = new System.Drawing.Size(569, 61);
			descriptionLabel.TabIndex = 3;
			descriptionLabel.Text = "This is the description text.";
			// 
			// errorProvider
			// 
			errorProvider.ContainerControl = this;
			// 
			// VoteControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(feedbackGroupBox);
			this.Controls.Add(emailSumaryLabel);
			this.Controls.Add(emailLabel);
			this.Controls.Add(emailTextBox);
			this.Controls.Add(voteLabel);
			this.Controls.Add(commentTextBox);
			this.Name = "VoteControl";
			this.Size = new System.Drawing.Size(620, 445);
			this.Load += new System.EventHandler(this.VoteFeedbackControl_Load);
			feedbackGroupBox.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(typePictureBox)).EndInit();
			((System.ComponentModel.ISupportInitialize)(errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		#region Public Properties
		public SearchData SearchResult { get; private set; }
		#endregion

		#region Constructors
		public VoteControl() {
			InitializeComponent();
		} 
		#endregion

		#region Public Methods
		/// <summary>
		/// Keeps the item in SearchResult and replaces the placeholder icon, title and description
		/// with that item's values.
		/// </summary>
		public void SetSearchResult(SearchData result) {
			SearchResult = result;
			typePictureBox.Image = result.TypeImage;
			titleLabel.Text = result.Title;
			descriptionLabel.Text = result.Description;
		} 
		#endregion

		#region Form Events
		private void VoteFeedbackControl_Load(object sender, EventArgs e) {
			emailTextBox.Text = InsightManager.Current.LocalStorage.EmailAddress;
		}
		#endregion

		#region Event Handlers
		private void commentTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e) { }

		/// <summary>
		/// An empty address is allowed and clears any earlier error; only non-empty text must match
		/// the pattern. Because e.Cancel is never set, focus can still leave the box.
		/// </summary>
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
		#endregion
	}
}
