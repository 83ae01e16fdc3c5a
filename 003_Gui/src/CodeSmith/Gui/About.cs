/*
 * An About dialog that appends the assembly version to the product name and fills three link
 * labels from "text|url" string arrays. It shows either a trial layout with an Order button or the
 * licensed user and organization. Link clicks open the URL stored in the clicked link's data and
 * in the label's Tag. The version-check link compares the running version with the latest known
 * one and offers to open its page. The constructor must call InitializeComponent before touching
 * any label, because that method creates them.
 */
using System;
using System.Drawing;
using System.Diagnostics;
using System.ComponentModel;
using System.Windows.Forms;

using CodeSmith.Engine;

namespace CodeSmith.Gui {
	public class About : System.Windows.Forms.Form {
		private System.Windows.Forms.Button cmdOk;
		private System.Windows.Forms.Label lblCopyright;
		private System.Windows.Forms.GroupBox grpLine;
		private System.Windows.Forms.PictureBox picLogo;
		private System.Windows.Forms.Label lblProductName;
		private System.Windows.Forms.Label lblVersion;
		private System.Windows.Forms.LinkLabel lblComments;
		private System.Windows.Forms.LinkLabel lnkPoweredBy;
		private System.Windows.Forms.LinkLabel lnkSpecialThanks;
		private System.Windows.Forms.LinkLabel lnkContributors;
		private System.Windows.Forms.Label lblLicensedTo;
		private System.Windows.Forms.Label lblLicensedUser;
		private System.Windows.Forms.Label lblUserOrg;
		private System.Windows.Forms.LinkLabel lblTrial;
		private System.Windows.Forms.Button cmdOrder;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// Entries use "text|url": a two-field entry becomes a clickable line, and a one-field
		/// entry becomes a plain line.
		/// </summary>
		private string[] poweredBy = new string[]{
													 "RegionExpert|http://rx.codeproject.com/",
													 "MbUnit|http://mbunit.tigris.org/",	
													 "NUnit|http://nunit.org/",
													 "Fine Structured Analysis|http://fsa.sourceforge.net/"
												 };

		private string[] specialThanks = new string[]{
														 "Jordan Pike - Original idea, original program, initial support on forums.",
														 "Sample Vendor - Helped us figure out a number of xml serialization issues while they were making CodeSmith for Visual Basic .Net  :-)",
														 "Robin Hale",
														 "Taylor Brooks"
													 };

		private string[] contributors = new string[]{
														"Alex Carter",
														"Morgan Lee",
														"Sam Rivera",
														"Taylor Brooks",
														"Casey Quinn"
												 };
		public About() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();

			Version version = this.GetType().Assembly.GetName().Version;
			lblProductName.Text = string.Format("{0} {1}.{2}.{3}r{4}", lblProductName.Text, version.Major, version.Minor, version.Build, version.Revision);

			ProcessFormattedStringArray(lnkPoweredBy, poweredBy);
			ProcessFormattedStringArray(lnkSpecialThanks, specialThanks);
			ProcessFormattedStringArray(lnkContributors, contributors);

			// The designer creates OK disabled, so it only becomes usable once setup has finished.
			this.cmdOk.Enabled = true;

			// Both branches set the same "Licensed To:" caption and differ only in the Order
			// button, the colour and the user lines.
			if(CodeSmithLicense.IsTrial) {
				this.cmdOrder.Visible = true;
				lblLicensedTo.Text = "Licensed To:";
				lblLicensedUser.ForeColor = Color.Red;
				lblLicensedUser.Text = "Thank You";
				lblUserOrg.Text = String.Empty;
			} else {
				this.cmdOrder.Visible = false;
				lblLicensedTo.Text = "Licensed To:";
				lblLicensedUser.ForeColor = SystemColors.ControlText;
				lblLicensedUser.Text = CodeSmithLicense.LicensedUser;
				lblUserOrg.Text = CodeSmithLicense.LicensedOrganization;
			}
		}

		/// <summary>
		/// Appends each entry to the label's existing text rather than replacing it, so designer
		/// text stays in front.
		/// </summary>
		private void ProcessFormattedStringArray(LinkLabel label, string[] strings) {
			for(int i = 0; i < strings.Length; i++) {
				string s = strings[i];
				string[] data;
				data = s.Split('|');
				
				// Entries with more than one '|' split into three or more fields and are skipped
				// entirely.
				if(data.Length == 2) {
					// The link starts at the text length before the append, so it covers just the
					// new name. With text "ab", "X|u" gives start 2 and length 1.
					int start = label.Text.Length;
					label.Text = label.Text + data[0] + "\n";
					label.Links.Add(start, data[0].Length, data[1]);
				} else if(data.Length == 1) {
					label.Text = label.Text + data[0] + "\n";
				}
			}

			// Drops only the single newline left by the last appended entry. An empty array
			// appends nothing.
			if(label.Text.EndsWith("\n")) {
				label.Text = label.Text.Substring(0, label.Text.Length - 1);	
			}
		}
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing ) {
			// The container is disposed only on explicit disposal, not from a finalizer.
			if( disposing ) {
				if(components != null) {
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(About));
			this.cmdOk = new System.Windows.Forms.Button();
			this.lblCopyright = new System.Windows.Forms.Label();
			this.grpLine = new System.Windows.Forms.GroupBox();
			this.picLogo = new System.Windows.Forms.PictureBox();
			this.lblTrial = new System.Windows.Forms.LinkLabel();
			this.lblLicensedTo = new System.Windows.Forms.Label();
			this.lblProductName = new System.Windows.Forms.Label();
			this.lblVersion = new System.Windows.Forms.Label();
			this.lblComments = new System.Windows.Forms.LinkLabel();
			this.lnkPoweredBy = new System.Windows.Forms.LinkLabel();
			this.lnkSpecialThanks = new System.Windows.Forms.LinkLabel();
			this.lnkContributors = new System.Windows.Forms.LinkLabel();
			this.lblLicensedUser = new System.Windows.Forms.Label();
			this.lblUserOrg = new System.Windows.Forms.Label();
			this.cmdOrder = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// cmdOk
			// 
			this.cmdOk.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.cmdOk.Enabled = false;
			this.cmdOk.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cmdOk.Location = new System.Drawing.Point(456, 296);
			this.cmdOk.Name = "cmdOk";
			this.cmdOk.TabIndex = 3;
			this.cmdOk.Text = "OK";
			// 
			// lblCopyright
			// 
			this.lblCopyright.Location = new System.Drawing.Point(8, 296);
			this.lblCopyright.Name = "lblCopyright";
			this.lblCopyright.Size = new System.Drawing.Size(432, 56);
			this.lblCopyright.TabIndex = 7;
			this.lblCopyright.Text = @"CodeSmith is produced from liberal contributions from numerous individuals. Please see the credits page of the CodeSmith website for details of all those involved.
CodeSmith is protected by copyright law and international treaties.

Unauthorized use of CodeSmith could result in civil penalties and in some cases criminal penalties.";
			// 
			// grpLine
			// 
			this.grpLine.Location = new System.Drawing.Point(8, 280);
			this.grpLine.Name = "grpLine";
			this.grpLine.Size = new System.Drawing.Size(524, 8);
			this.grpLine.TabIndex = 8;
			this.grpLine.TabStop = false;
			// 
			// picLogo
			// 
			this.picLogo.Image = ((System.Drawing.Image)(resources.GetObject("icoCodeSmith.Image")));
			this.picLogo.Location = new System.Drawing.Point(8, 8);
			this.picLogo.Name = "picLogo";
			this.picLogo.Size = new System.Drawing.Size(80, 272);
			this.picLogo.TabIndex = 9;
			this.picLogo.TabStop = false;
			// 
			// lblLicense
			// 
			this.lblTrial.Location = new System.Drawing.Point(88, 47);
			this.lblTrial.Name = "lblLicense";
			this.lblTrial.Size = new System.Drawing.Size(440, 16);
			this.lblTrial.TabIndex = 11;
			this.lblTrial.TabStop = true;
			this.lblTrial.Tag = "http://www.toolvendor.example/";
			this.lblTrial.Text = "http://www.toolvendor.example/";
			this.lblTrial.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// lblLicensedTo
			// 
			this.lblLicensedTo.ForeColor = System.Drawing.Color.Black;
			this.lblLicensedTo.Location = new System.Drawing.Point(88, 80);
			this.lblLicensedTo.Name = "lblLicensedTo";
			this.lblLicensedTo.Size = new System.Drawing.Size(176, 16);
			this.lblLicensedTo.TabIndex = 12;
			this.lblLicensedTo.Text = "Licensed To:";
			// 
			// lblProductName
			// 
			this.lblProductName.Location = new System.Drawing.Point(88, 8);
			this.lblProductName.Name = "lblProductName";
			this.lblProductName.Size = new System.Drawing.Size(336, 16);
			this.lblProductName.TabIndex = 10;
			this.lblProductName.Text = "CodeSmith";
			// 
			// lblVersion
			// 
			this.lblVersion.Location = new System.Drawing.Point(88, 27);
			this.lblVersion.Name = "lblVersion";
			this.lblVersion.Size = new System.Drawing.Size(440, 16);
			this.lblVersion.TabIndex = 14;
			this.lblVersion.Text = @"Version 8.0GA";
			// 
			// lblComments
			// 
			this.lblComments.Location = new System.Drawing.Point(441, 8);
			this.lblComments.Name = "lblComments";
			this.lblComments.Size = new System.Drawing.Size(96, 16);
			this.lblComments.TabIndex = 15;
			this.lblComments.TabStop = true;
			this.lblComments.Text = "Version Check";
			this.lblComments.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.lblComments_LinkClicked);
			// 
			// lnkPoweredBy
			// 
			this.lnkPoweredBy.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.lnkPoweredBy.Location = new System.Drawing.Point(88, 144);
			this.lnkPoweredBy.Name = "lnkPoweredBy";
			this.lnkPoweredBy.Size = new System.Drawing.Size(440, 16);
			this.lnkPoweredBy.TabIndex = 26;
			this.lnkPoweredBy.Text = "linkLabel4\nlinkLabel5";
			this.lnkPoweredBy.Visible = false;
			this.lnkPoweredBy.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// lnkSpecialThanks
			// 
			this.lnkSpecialThanks.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.lnkSpecialThanks.Location = new System.Drawing.Point(88, 160);
			this.lnkSpecialThanks.Name = "lnkSpecialThanks";
			this.lnkSpecialThanks.Size = new System.Drawing.Size(440, 16);
			this.lnkSpecialThanks.TabIndex = 27;
			this.lnkSpecialThanks.Text = "Jordan Pike - Original CodeSmith Author";
			this.lnkSpecialThanks.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// lnkContributors
			// 
			this.lnkContributors.LinkArea = new System.Windows.Forms.LinkArea(0, 0);
			this.lnkContributors.Location = new System.Drawing.Point(88, 184);
			this.lnkContributors.Name = "lnkContributors";
			this.lnkContributors.Size = new System.Drawing.Size(440, 16);
			this.lnkContributors.TabIndex = 28;
			this.lnkContributors.Text = "Taylor Brooks - Project Collaborator";
			this.lnkContributors.Visible = false;
			this.lnkContributors.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.LinkLabel_LinkClicked);
			// 
			// lblLicensedUser
			// 
			this.lblLicensedUser.ForeColor = System.Drawing.Color.Red;
			this.lblLicensedUser.Location = new System.Drawing.Point(88, 96);
			this.lblLicensedUser.Name = "lblLicensedUser";
			this.lblLicensedUser.Size = new System.Drawing.Size(440, 16);
			this.lblLicensedUser.TabIndex = 29;
			this.lblLicensedUser.Text = "Thank You";
			// 
			// lblUserOrg
			// 
			this.lblUserOrg.Location = new System.Drawing.Point(88, 112);
			this.lblUserOrg.Name = "lblUserOrg";
			this.lblUserOrg.Size = new System.Drawing.Size(440, 16);
			this.lblUserOrg.TabIndex = 30;
			// 
			// cmdOrder
			// 
			this.cmdOrder.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cmdOrder.Location = new System.Drawing.Point(456, 328);
			this.cmdOrder.Name = "cmdOrder";
			this.cmdOrder.TabIndex = 31;
			this.cmdOrder.Text = "Order";
			this.cmdOrder.Click += new System.EventHandler(this.btnCodeSmithRegister_Click);
			// 
			// About
			// 
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.ClientSize = new System.Drawing.Size(544, 376);
			this.Controls.Add(this.cmdOrder);
			this.Controls.Add(this.lblUserOrg);
			this.Controls.Add(this.lblLicensedUser);
			this.Controls.Add(this.lnkContributors);
			this.Controls.Add(this.lnkSpecialThanks);
			this.Controls.Add(this.lnkPoweredBy);
			this.Controls.Add(this.lblComments);
			this.Controls.Add(this.lblVersion);
			this.Controls.Add(this.lblTrial);
			this.Controls.Add(this.lblLicensedTo);
			this.Controls.Add(this.lblProductName);
			this.Controls.Add(this.picLogo);
			this.Controls.Add(this.grpLine);
			this.Controls.Add(this.lblCopyright);
			this.Controls.Add(this.cmdOk);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "About";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "About CodeSmith";
			this.ResumeLayout(false);
		}
		#endregion

		/// <summary>
		/// The link data and the label's Tag are each tried in turn. Each failure to start a
		/// process shows an error box instead of propagating.
		/// </summary>
		private void LinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			string url = e.Link.LinkData as string;

			if (url != null) {
				try {
					Process.Start(url);
				} catch {
					MessageBox.Show(this, "Cannot open page.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
			
			// Handles labels like the trial link, whose URL lives in Tag rather than in a Links
			// entry.
			LinkLabel label = sender as LinkLabel;
			if(label != null && label.Tag is string) {
				try {
					Process.Start(label.Tag.ToString());
				} catch {
					MessageBox.Show(this, "Cannot open page.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}
		}

		private void lblComments_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e) {
			VersionInfo info = VersionCheck.GetLatestVersionInfo();
			Version version = VersionCheck.GetCurrentVersion();

			// A null result from the version lookup is reported as an error rather than as "up to
			// date".
			if(info != null) {
				if(version < info.Version) {
					DialogResult result = MessageBox.Show(this, "There is a newer version than the one you are currently running.  Do you want to go to this page?", "Version Check", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
					if(result == DialogResult.Yes) {
						// The dialog closes before the browser starts, so the page opens without
						// the modal box in front.
						Close();
						Process.Start(info.Location);
					}
				} else {
					MessageBox.Show(this, "You are currently using the latest version of CodeSmith.", "Version Check", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
			} else {
				MessageBox.Show(this, "No new version information is currently available.", "Version Check", MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}

		private void btnCodeSmithRegister_Click(object sender, System.EventArgs e) {
			// The Order button, shown only for trial licenses, hands off entirely to the license
			// class's registration dialog.
			CodeSmithLicense.ShowRegistrationDialog();
		}
	}
}
