#pragma warning disable 1591

namespace CodeSmith.Insight.Client.Dialogs
{
    partial class ReportDialog
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
			this.bottonPanel = new System.Windows.Forms.Panel();
			this.cancelButton = new System.Windows.Forms.Button();
			this.nextButton = new System.Windows.Forms.Button();
			this.backButton = new System.Windows.Forms.Button();
			this.brightBottomPanel = new System.Windows.Forms.Panel();
			this.darkBottomPanel = new System.Windows.Forms.Panel();
			this.topPanel = new System.Windows.Forms.Panel();
			this.headerLabel = new System.Windows.Forms.Label();
			this.darkTopPanel = new System.Windows.Forms.Panel();
			this.brightTopPanel = new System.Windows.Forms.Panel();
			this.searchInsightControl = new CodeSmith.Insight.Client.Dialogs.SearchControl();
			this._voteControl = new CodeSmith.Insight.Client.Dialogs.VoteControl();
			this._submitReportControl = new CodeSmith.Insight.Client.Dialogs.SubmitReportControl();
			this.bottonPanel.SuspendLayout();
			this.topPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// bottonPanel
			// 
			this.bottonPanel.Controls.Add(this.cancelButton);
			this.bottonPanel.Controls.Add(this.nextButton);
			this.bottonPanel.Controls.Add(this.backButton);
			this.bottonPanel.Controls.Add(this.brightBottomPanel);
			this.bottonPanel.Controls.Add(this.darkBottomPanel);
			this.bottonPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.bottonPanel.Location = new System.Drawing.Point(0, 428);
			this.bottonPanel.Name = "bottonPanel";
			this.bottonPanel.Size = new System.Drawing.Size(533, 48);
			this.bottonPanel.TabIndex = 1;
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(445, 12);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.Size = new System.Drawing.Size(75, 23);
			this.cancelButton.TabIndex = 5;
			this.cancelButton.Text = "&Cancel";
			this.cancelButton.Click += new System.EventHandler(this.cancelButton_Click);
			// 
			// nextButton
			// 
			this.nextButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.nextButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.nextButton.Location = new System.Drawing.Point(337, 12);
			this.nextButton.Name = "nextButton";
			this.nextButton.Size = new System.Drawing.Size(99, 23);
			this.nextButton.TabIndex = 4;
			this.nextButton.Text = "&Add Feedback";
			this.nextButton.Click += new System.EventHandler(this.nextButton_Click);
			// 
			// backButton
			// 
			this.backButton.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.backButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.backButton.Location = new System.Drawing.Point(257, 12);
			this.backButton.Name = "backButton";
			this.backButton.Size = new System.Drawing.Size(75, 23);
			this.backButton.TabIndex = 3;
			this.backButton.Text = "&Back";
			this.backButton.Click += new System.EventHandler(this.backButton_Click);
			// 
			// brightBottomPanel
			// 
			this.brightBottomPanel.BackColor = System.Drawing.SystemColors.ControlLightLight;
			this.brightBottomPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.brightBottomPanel.Location = new System.Drawing.Point(0, 1);
			this.brightBottomPanel.Name = "brightBottomPanel";
			this.brightBottomPanel.Size = new System.Drawing.Size(533, 1);
			this.brightBottomPanel.TabIndex = 1;
			// 
			// darkBottomPanel
			// 
			this.darkBottomPanel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.darkBottomPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.darkBottomPanel.Location = new System.Drawing.Point(0, 0);
			this.darkBottomPanel.Name = "darkBottomPanel";
			this.darkBottomPanel.Size = new System.Drawing.Size(533, 1);
			this.darkBottomPanel.TabIndex = 2;
			// 
			// topPanel
			// 
			this.topPanel.BackColor = System.Drawing.SystemColors.Window;
			this.topPanel.Controls.Add(this.headerLabel);
			this.topPanel.Controls.Add(this.darkTopPanel);
			this.topPanel.Controls.Add(this.brightTopPanel);
			this.topPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this.topPanel.Location = new System.Drawing.Point(0, 0);
			this.topPanel.Name = "topPanel";
			this.topPanel.Size = new System.Drawing.Size(533, 59);
			this.topPanel.TabIndex = 2;
			// 
			// headerLabel
			// 
			this.headerLabel.Anchor = ((System.Windows.Forms.AnchorStyles) (((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
			this.headerLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.headerLabel.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte) (0)));
			this.headerLabel.Location = new System.Drawing.Point(12, 10);
			this.headerLabel.Margin = new System.Windows.Forms.Padding(3);
			this.headerLabel.Name = "headerLabel";
			this.headerLabel.Size = new System.Drawing.Size(509, 41);
			this.headerLabel.TabIndex = 5;
			this.headerLabel.Text = "Please describe your feedback below and we will look for existing feedback items " +
				"so you can vote for them.";
			// 
			// darkTopPanel
			// 
			this.darkTopPanel.BackColor = System.Drawing.SystemColors.ControlDark;
			this.darkTopPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.darkTopPanel.Location = new System.Drawing.Point(0, 57);
			this.darkTopPanel.Name = "darkTopPanel";
			this.darkTopPanel.Size = new System.Drawing.Size(533, 1);
			this.darkTopPanel.TabIndex = 10;
			// 
			// brightTopPanel
			// 
			this.brightTopPanel.BackColor = System.Drawing.Color.White;
			this.brightTopPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.brightTopPanel.Location = new System.Drawing.Point(0, 58);
			this.brightTopPanel.Name = "brightTopPanel";
			this.brightTopPanel.Size = new System.Drawing.Size(533, 1);
			this.brightTopPanel.TabIndex = 11;
			// 
			// searchInsightControl
			// 
			this.searchInsightControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.searchInsightControl.Location = new System.Drawing.Point(0, 59);
			this.searchInsightControl.MinimumSize = new System.Drawing.Size(370, 360);
			this.searchInsightControl.Name = "searchInsightControl";
			this.searchInsightControl.Size = new System.Drawing.Size(533, 369);
			this.searchInsightControl.TabIndex = 3;
			// 
			// _voteControl
			// 
			this._voteControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this._voteControl.Location = new System.Drawing.Point(0, 59);
			this._voteControl.Name = "_voteControl";
			this._voteControl.Size = new System.Drawing.Size(533, 369);
			this._voteControl.TabIndex = 5;
			// 
			// _submitReportControl
			// 
			this._submitReportControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this._submitReportControl.Location = new System.Drawing.Point(0, 59);
			this._submitReportControl.Name = "_submitReportControl";
			this._submitReportControl.Size = new System.Drawing.Size(533, 369);
			this._submitReportControl.TabIndex = 4;
			// 
			// ReportDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(533, 476);
			this.Controls.Add(this.searchInsightControl);
			this.Controls.Add(this._voteControl);
			this.Controls.Add(this._submitReportControl);
			this.Controls.Add(this.topPanel);
			this.Controls.Add(this.bottonPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.MinimumSize = new System.Drawing.Size(420, 510);
			this.Name = "ReportDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Send Feedback";
			this.Load += new System.EventHandler(this.InsightDialog_Load);
			this.bottonPanel.ResumeLayout(false);
			this.topPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

		protected internal System.Windows.Forms.Panel bottonPanel;
		private System.Windows.Forms.Button cancelButton;
		protected internal System.Windows.Forms.Button nextButton;
		protected internal System.Windows.Forms.Button backButton;
		private System.Windows.Forms.Panel brightBottomPanel;
		private System.Windows.Forms.Panel darkBottomPanel;
		private System.Windows.Forms.Panel topPanel;
		private System.Windows.Forms.Label headerLabel;
		private System.Windows.Forms.Panel darkTopPanel;
		private System.Windows.Forms.Panel brightTopPanel;
		private SearchControl searchInsightControl;
		private SubmitReportControl _submitReportControl;
		private VoteControl _voteControl;
	}
}

#pragma warning restore 1591
