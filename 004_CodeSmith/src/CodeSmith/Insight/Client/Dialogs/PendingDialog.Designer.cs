namespace CodeSmith.Insight.Client.Dialogs
{
	partial class PendingDialog
	{
		private System.ComponentModel.IContainer components = null;

		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.mainToolStrip = new System.Windows.Forms.ToolStrip();
			this.viewToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.resendToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.deleteToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.emailToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.zipToolStripButton = new System.Windows.Forms.ToolStripButton();
			this.mainStatusStrip = new System.Windows.Forms.StatusStrip();
			this.fileListView = new System.Windows.Forms.ListView();
			this.descriptionColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.typeColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.dateColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.attemptsColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.fileListContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.viewReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripSeparator();
			this.resendReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.deleteReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripSeparator();
			this.emailReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.zipReportToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			this.lastErrorColumnHeader = new System.Windows.Forms.ColumnHeader();
			this.mainToolStrip.SuspendLayout();
			this.fileListContextMenuStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// mainToolStrip
			// 
			this.mainToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.viewToolStripButton,
			this.toolStripSeparator2,
			this.resendToolStripButton,
			this.deleteToolStripButton,
			this.toolStripSeparator1,
			this.emailToolStripButton,
			this.zipToolStripButton});
			this.mainToolStrip.Location = new System.Drawing.Point(0, 0);
			this.mainToolStrip.Name = "mainToolStrip";
			this.mainToolStrip.Size = new System.Drawing.Size(634, 25);
			this.mainToolStrip.TabIndex = 0;
			this.mainToolStrip.Text = "toolStrip1";
			// 
			// viewToolStripButton
			// 
			this.viewToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.viewToolStripButton.Image = global::CodeSmith.Insight.Client.Properties.Resources.report_magnify;
			this.viewToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.viewToolStripButton.Name = "viewToolStripButton";
			this.viewToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.viewToolStripButton.Text = "View Report";
			this.viewToolStripButton.ToolTipText = "View selected report";
			this.viewToolStripButton.Click += new System.EventHandler(this.viewToolStripButton_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// resendToolStripButton
			// 
			this.resendToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.resendToolStripButton.Image = global::CodeSmith.Insight.Client.Properties.Resources.report_go;
			this.resendToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.resendToolStripButton.Name = "resendToolStripButton";
			this.resendToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.resendToolStripButton.Text = "Retry Report";
			this.resendToolStripButton.ToolTipText = "Retry  sending selected report";
			this.resendToolStripButton.Click += new System.EventHandler(this.resendToolStripButton_Click);
			// 
			// deleteToolStripButton
			// 
			this.deleteToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.deleteToolStripButton.Image = global::CodeSmith.Insight.Client.Properties.Resources.report_delete;
			this.deleteToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.deleteToolStripButton.Name = "deleteToolStripButton";
			this.deleteToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.deleteToolStripButton.Text = "Delete Report";
			this.deleteToolStripButton.ToolTipText = "Delete selected report";
			this.deleteToolStripButton.Click += new System.EventHandler(this.deleteToolStripButton_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// emailToolStripButton
			// 
			this.emailToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.emailToolStripButton.Image = global::CodeSmith.Insight.Client.Properties.Resources.email;
			this.emailToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.emailToolStripButton.Name = "emailToolStripButton";
			this.emailToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.emailToolStripButton.Text = "Email Report";
			this.emailToolStripButton.ToolTipText = "Package and email report";
			this.emailToolStripButton.Click += new System.EventHandler(this.emailToolStripButton_Click);
			// 
			// zipToolStripButton
			// 
			this.zipToolStripButton.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.zipToolStripButton.Image = global::CodeSmith.Insight.Client.Properties.Resources.zip;
			this.zipToolStripButton.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.zipToolStripButton.Name = "zipToolStripButton";
			this.zipToolStripButton.Size = new System.Drawing.Size(23, 22);
			this.zipToolStripButton.Text = "Zip Report";
			this.zipToolStripButton.ToolTipText = "Zip report for sending";
			this.zipToolStripButton.Click += new System.EventHandler(this.zipToolStripButton_Click);
			// 
			// mainStatusStrip
			// 
			this.mainStatusStrip.Location = new System.Drawing.Point(0, 391);
			this.mainStatusStrip.Name = "mainStatusStrip";
			this.mainStatusStrip.Size = new System.Drawing.Size(634, 22);
			this.mainStatusStrip.TabIndex = 1;
			this.mainStatusStrip.Text = "statusStrip1";
			// 
			// fileListView
			// 
			this.fileListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.descriptionColumnHeader,
			this.typeColumnHeader,
			this.dateColumnHeader,
			this.attemptsColumnHeader,
			this.lastErrorColumnHeader});
			this.fileListView.ContextMenuStrip = this.fileListContextMenuStrip;
			this.fileListView.Dock = System.Windows.Forms.DockStyle.Fill;
			this.fileListView.FullRowSelect = true;
			this.fileListView.GridLines = true;
			this.fileListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.fileListView.HideSelection = false;
			this.fileListView.Location = new System.Drawing.Point(0, 25);
			this.fileListView.Name = "fileListView";
			this.fileListView.ShowItemToolTips = true;
			this.fileListView.Size = new System.Drawing.Size(634, 366);
			this.fileListView.TabIndex = 2;
			this.fileListView.UseCompatibleStateImageBehavior = false;
			this.fileListView.View = System.Windows.Forms.View.Details;
			this.fileListView.SelectedIndexChanged += new System.EventHandler(this.fileListView_SelectedIndexChanged);
			// 
			// descriptionColumnHeader
			// 
			this.descriptionColumnHeader.Text = "Description";
			this.descriptionColumnHeader.Width = 319;
			// 
			// typeColumnHeader
			// 
			this.typeColumnHeader.Text = "Type";
			this.typeColumnHeader.Width = 100;
			// 
			// dateColumnHeader
			// 
			this.dateColumnHeader.Text = "Date";
			this.dateColumnHeader.Width = 100;
			// 
			// attemptsColumnHeader
			// 
			this.attemptsColumnHeader.Text = "Attempts";
			// 
			// fileListContextMenuStrip
			// 
			this.fileListContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.viewReportToolStripMenuItem,
			this.toolStripMenuItem2,
			this.resendReportToolStripMenuItem,
			this.deleteReportToolStripMenuItem,
			this.toolStripMenuItem1,
			this.emailReportToolStripMenuItem,
			this.zipReportToolStripMenuItem});
			this.fileListContextMenuStrip.Name = "fileListContextMenuStrip";
			this.fileListContextMenuStrip.Size = new System.Drawing.Size(151, 126);
			// 
			// viewReportToolStripMenuItem
			// 
			this.viewReportToolStripMenuItem.Image = global::CodeSmith.Insight.Client.Properties.Resources.report_magnify;
			this.viewReportToolStripMenuItem.Name = "viewReportToolStripMenuItem";
			this.viewReportToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
			this.viewReportToolStripMenuItem.Text = "&View Report";
			this.viewReportToolStripMenuItem.Click += new System.EventHandler(this.viewToolStripButton_Click);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(147, 6);
			// 
			// resendReportToolStripMenuItem
			// 
			this.resendReportToolStripMenuItem.Image = global::CodeSmith.Insight.Client.Properties.Resources.report_go;
			this.resendReportToolStripMenuItem.Name = "resendReportToolStripMenuItem";
			this.resendReportToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
			this.resendReportToolStripMenuItem.Text = "&Resend Report";
			this.resendReportToolStripMenuItem.Click += new System.EventHandler(this.resendToolStripButton_Click);
			// 
			// deleteReportToolStripMenuItem
			// 
			this.deleteReportToolStripMenuItem.Image = global::CodeSmith.Insight.Client.Properties.Resources.report_delete;
			this.deleteReportToolStripMenuItem.Name = "deleteReportToolStripMenuItem";
			this.deleteReportToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
			this.deleteReportToolStripMenuItem.Text = "&Delete Report";
			this.deleteReportToolStripMenuItem.Click += new System.EventHandler(this.deleteToolStripButton_Click);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(147, 6);
			// 
			// emailReportToolStripMenuItem
			// 
			this.emailReportToolStripMenuItem.Image = global::CodeSmith.Insight.Client.Properties.Resources.email;
			this.emailReportToolStripMenuItem.Name = "emailReportToolStripMenuItem";
			this.emailReportToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
			this.emailReportToolStripMenuItem.Text = "&Email Report";
			this.emailReportToolStripMenuItem.Click += new System.EventHandler(this.emailToolStripButton_Click);
			// 
			// zipReportToolStripMenuItem
			// 
			this.zipReportToolStripMenuItem.Image = global::CodeSmith.Insight.Client.Properties.Resources.zip;
			this.zipReportToolStripMenuItem.Name = "zipReportToolStripMenuItem";
			this.zipReportToolStripMenuItem.Size = new System.Drawing.Size(150, 22);
			this.zipReportToolStripMenuItem.Text = "&Zip Report";
			this.zipReportToolStripMenuItem.Click += new System.EventHandler(this.zipToolStripButton_Click);
			// 
			// saveFileDialog
			// 
			this.saveFileDialog.Filter = "Zip File (*.zip)|*.zip";
			// 
			// lastErrorColumnHeader
			// 
			this.lastErrorColumnHeader.Text = "Last Error";
			this.lastErrorColumnHeader.Width = 300;
			// 
			// PendingDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(634, 413);
			this.Controls.Add(this.fileListView);
			this.Controls.Add(this.mainStatusStrip);
			this.Controls.Add(this.mainToolStrip);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			this.Name = "PendingDialog";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Pending Reports";
			this.Load += new System.EventHandler(this.OfflineDialog_Load);
			this.mainToolStrip.ResumeLayout(false);
			this.mainToolStrip.PerformLayout();
			this.fileListContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private System.Windows.Forms.ToolStrip mainToolStrip;
		private System.Windows.Forms.StatusStrip mainStatusStrip;
		private System.Windows.Forms.ListView fileListView;
		private System.Windows.Forms.ColumnHeader descriptionColumnHeader;
		private System.Windows.Forms.ColumnHeader typeColumnHeader;
		private System.Windows.Forms.ColumnHeader dateColumnHeader;
		private System.Windows.Forms.ToolStripButton viewToolStripButton;
		private System.Windows.Forms.ToolStripButton emailToolStripButton;
		private System.Windows.Forms.ToolStripButton zipToolStripButton;
		private System.Windows.Forms.ContextMenuStrip fileListContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem viewReportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem emailReportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem zipReportToolStripMenuItem;
		private System.Windows.Forms.ToolStripButton resendToolStripButton;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripButton deleteToolStripButton;
		private System.Windows.Forms.ToolStripMenuItem resendReportToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem deleteReportToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem1;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripSeparator toolStripMenuItem2;
		private System.Windows.Forms.SaveFileDialog saveFileDialog;
		private System.Windows.Forms.ColumnHeader attemptsColumnHeader;
		private System.Windows.Forms.ColumnHeader lastErrorColumnHeader;
	}
}
