using System;
using System.Windows.Forms;

namespace WMSConfiger
{
	/// <summary>
	/// 运行SQL语句: runs the typed SQL on the database that FrmMain tested, with "FP_" replaced by
	/// the chosen prefix (DbConfigs.RunSql), and shows the result.
	/// </summary>
	public class FrmSql : System.Windows.Forms.Form
	{
		private System.Windows.Forms.TextBox txtSql;
		private System.Windows.Forms.Button btnRun;

		private DbConfigInfo dbconfig;

		public FrmSql(FrmMain owner, DbConfigInfo dbconfig)
		{
			InitializeComponent();
			this.Owner = owner;
			this.Icon = owner.Icon;
			this.dbconfig = dbconfig;
		}

		private void InitializeComponent()
		{
			this.txtSql = new System.Windows.Forms.TextBox();
			this.btnRun = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// txtSql
			// 
			this.txtSql.AcceptsReturn = true;
			this.txtSql.Location = new System.Drawing.Point(12, 12);
			this.txtSql.Multiline = true;
			this.txtSql.Name = "txtSql";
			this.txtSql.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.txtSql.Size = new System.Drawing.Size(465, 280);
			this.txtSql.TabIndex = 0;
			// 
			// btnRun
			// 
			this.btnRun.Location = new System.Drawing.Point(402, 305);
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(75, 23);
			this.btnRun.TabIndex = 1;
			this.btnRun.Text = "运行";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// FrmSql
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(489, 340);
			this.Controls.Add(this.txtSql);
			this.Controls.Add(this.btnRun);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmSql";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "运行SQL语句";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private void btnRun_Click(object sender, System.EventArgs e)
		{
			string result = DbConfigs.RunSql(txtSql.Text, dbconfig);
			if (result == "")
				MessageBox.Show("SQL语句运行成功。", "运行SQL语句", MessageBoxButtons.OK, MessageBoxIcon.Information);
			else
				MessageBox.Show(result, "SQL语句运行失败", MessageBoxButtons.OK, MessageBoxIcon.Stop);
		}
	}
}
