/*
 * Runs a Windows Forms tool that edits the database connection settings kept in a web.config or
 * app.config beside the executable. Main finds that file, loads it through DbConfigs.GetDbConfig
 * into the static dbconfig, and only then shows the form; with no file it exits instead. The form
 * fills its fields from dbconfig and rearranges them when the SQL Server or Access option is
 * clicked. Its buttons save the settings, test a connection, open a SQL runner or create a
 * database. Testing, running SQL and creating each build a throwaway DbConfigInfo from the text
 * boxes, and only saving changes the shared dbconfig.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.IO;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;

namespace WMSConfiger
{
	public class FrmMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.TextBox txtUserId;
		private System.Windows.Forms.TextBox txtDbPath;
		private System.Windows.Forms.Label lblUserId;
		private System.Windows.Forms.Label lblDbPath;
		private System.Windows.Forms.RadioButton rdoSqlServer;
		private System.Windows.Forms.RadioButton rdoAccess;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Button btnOk;
		private System.Windows.Forms.Button btnClose;
		private System.Windows.Forms.TextBox txtPassword;
		private System.Windows.Forms.Label lblPassword;
		private System.Windows.Forms.Button btnTry;
		private System.Windows.Forms.TextBox txtDbName;
		private System.Windows.Forms.Label lblDbName;
		private System.Windows.Forms.Button btnSql;
		private System.Windows.Forms.TextBox txtPrefix;
		private System.Windows.Forms.Label lblPrifix;
		private System.Windows.Forms.Button btnSetup;
		private System.Windows.Forms.PictureBox pictureBox1;
		private System.Windows.Forms.Label lblHome;
		/// <summary>
		/// 必需的设计器变量。
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Shared by Main and every handler. The option handlers compare the user's choice against
		/// its dbtype to decide whether to restore the saved values or show defaults, and
		/// btnOk_Click overwrites it with the form's contents.
		/// </summary>
		static DbConfigInfo dbconfig=new DbConfigInfo();

		static string linkpath="";

		/// <summary>
		/// Windows Forms and shell dialogs such as FolderBrowserDialog need a single-threaded
		/// apartment on the UI thread.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
            // Makes relative paths resolve against the executable's folder, whatever directory the
            // tool was launched from.
            System.Environment.CurrentDirectory = Application.StartupPath;
            dbconfig.dbpath = ".";
            if (File.Exists(Application.StartupPath + "\\web.config"))
            {
                dbconfig.configpath = Application.StartupPath + "\\web.config";
            }
            else if(File.Exists(Application.StartupPath + "\\app.config"))
            {
                dbconfig.configpath = Application.StartupPath + "\\app.config";
            }

			// An empty configpath means neither file was found above, so the form is never shown.
			if (dbconfig.configpath=="")
			{
				MessageBox.Show("未找到系统配置文件，请确认web.config或app.config文件是否存在。","方配WMS数据库配置器");
				Application.Exit();
			}
			else
			{
				dbconfig=DbConfigs.GetDbConfig(dbconfig.configpath);
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
				Application.Run(new FrmMain());
			}
		}

		public FrmMain()
		{
			//
			// Windows 窗体设计器支持所必需的
			//
			InitializeComponent();
		}

		/// <summary>
		/// 清理所有正在使用的资源。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}
		#region Windows 窗体设计器生成的代码

		/// <summary>
		/// The positions set here are the SQL Server layout, which rdoSqlServer_Click restores
		/// after rdoAccess_Click has moved fields.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.txtPrefix = new System.Windows.Forms.TextBox();
			this.lblPrifix = new System.Windows.Forms.Label();
			this.txtDbName = new System.Windows.Forms.TextBox();
			this.lblDbName = new System.Windows.Forms.Label();
			this.txtPassword = new System.Windows.Forms.TextBox();
			this.lblPassword = new System.Windows.Forms.Label();
			this.txtUserId = new System.Windows.Forms.TextBox();
			this.txtDbPath = new System.Windows.Forms.TextBox();
			this.lblUserId = new System.Windows.Forms.Label();
			this.lblDbPath = new System.Windows.Forms.Label();
			this.rdoSqlServer = new System.Windows.Forms.RadioButton();
			this.rdoAccess = new System.Windows.Forms.RadioButton();
			this.label1 = new System.Windows.Forms.Label();
			this.btnOk = new System.Windows.Forms.Button();
			this.btnClose = new System.Windows.Forms.Button();
			this.btnTry = new System.Windows.Forms.Button();
			this.btnSql = new System.Windows.Forms.Button();
			this.btnSetup = new System.Windows.Forms.Button();
			this.lblHome = new System.Windows.Forms.Label();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.groupBox1.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
			this.SuspendLayout();
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.txtPrefix);
			this.groupBox1.Controls.Add(this.lblPrifix);
			this.groupBox1.Controls.Add(this.txtDbName);
			this.groupBox1.Controls.Add(this.lblDbName);
			this.groupBox1.Controls.Add(this.txtPassword);
			this.groupBox1.Controls.Add(this.lblPassword);
			this.groupBox1.Controls.Add(this.txtUserId);
			this.groupBox1.Controls.Add(this.txtDbPath);
			this.groupBox1.Controls.Add(this.lblUserId);
			this.groupBox1.Controls.Add(this.lblDbPath);
			this.groupBox1.Controls.Add(this.rdoSqlServer);
			this.groupBox1.Controls.Add(this.rdoAccess);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Location = new System.Drawing.Point(11, 78);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(467, 211);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "数据库连接配置信息";
			// 
			// txtPrefix
			// 
			this.txtPrefix.Location = new System.Drawing.Point(151, 176);
			this.txtPrefix.Name = "txtPrefix";
			this.txtPrefix.Size = new System.Drawing.Size(277, 21);
			this.txtPrefix.TabIndex = 12;
			// 
			// lblPrifix
			// 
			this.lblPrifix.AutoSize = true;
			this.lblPrifix.Location = new System.Drawing.Point(76, 180);
			this.lblPrifix.Name = "lblPrifix";
			this.lblPrifix.Size = new System.Drawing.Size(53, 12);
			this.lblPrifix.TabIndex = 11;
			this.lblPrifix.Text = "表前辍：";
			// 
			// txtDbName
			// 
			this.txtDbName.Location = new System.Drawing.Point(150, 146);
			this.txtDbName.Name = "txtDbName";
			this.txtDbName.Size = new System.Drawing.Size(278, 21);
			this.txtDbName.TabIndex = 10;
			// 
			// lblDbName
			// 
			this.lblDbName.AutoSize = true;
			this.lblDbName.Location = new System.Drawing.Point(52, 152);
			this.lblDbName.Name = "lblDbName";
			this.lblDbName.Size = new System.Drawing.Size(77, 12);
			this.lblDbName.TabIndex = 9;
			this.lblDbName.Text = "数据库名称：";
			// 
			// txtPassword
			// 
			this.txtPassword.Location = new System.Drawing.Point(151, 115);
			this.txtPassword.Name = "txtPassword";
			this.txtPassword.Size = new System.Drawing.Size(278, 21);
			this.txtPassword.TabIndex = 8;
			// 
			// lblPassword
			// 
			this.lblPassword.AutoSize = true;
			this.lblPassword.Location = new System.Drawing.Point(88, 120);
			this.lblPassword.Name = "lblPassword";
			this.lblPassword.Size = new System.Drawing.Size(41, 12);
			this.lblPassword.TabIndex = 7;
			this.lblPassword.Text = "密码：";
			// 
			// txtUserId
			// 
			this.txtUserId.Location = new System.Drawing.Point(151, 85);
			this.txtUserId.Name = "txtUserId";
			this.txtUserId.Size = new System.Drawing.Size(278, 21);
			this.txtUserId.TabIndex = 6;
			// 
			// txtDbPath
			// 
			this.txtDbPath.Location = new System.Drawing.Point(151, 55);
			this.txtDbPath.Name = "txtDbPath";
			this.txtDbPath.Size = new System.Drawing.Size(278, 21);
			this.txtDbPath.TabIndex = 5;
			// 
			// lblUserId
			// 
			this.lblUserId.AutoSize = true;
			this.lblUserId.Location = new System.Drawing.Point(76, 88);
			this.lblUserId.Name = "lblUserId";
			this.lblUserId.Size = new System.Drawing.Size(53, 12);
			this.lblUserId.TabIndex = 4;
			this.lblUserId.Text = "用户名：";
			// 
			// lblDbPath
			// 
			this.lblDbPath.AutoSize = true;
			this.lblDbPath.Location = new System.Drawing.Point(40, 58);
			this.lblDbPath.Name = "lblDbPath";
			this.lblDbPath.Size = new System.Drawing.Size(89, 12);
			this.lblDbPath.TabIndex = 3;
			this.lblDbPath.Text = "数据库服务器：";
			// 
			// rdoSqlServer
			// 
			this.rdoSqlServer.AutoSize = true;
			this.rdoSqlServer.Location = new System.Drawing.Point(151, 20);
			this.rdoSqlServer.Name = "rdoSqlServer";
			this.rdoSqlServer.Size = new System.Drawing.Size(113, 16);
			this.rdoSqlServer.TabIndex = 2;
			this.rdoSqlServer.TabStop = true;
			this.rdoSqlServer.Text = "SqlServer数据库";
			this.rdoSqlServer.UseVisualStyleBackColor = true;
			this.rdoSqlServer.Click += new System.EventHandler(this.rdoSqlServer_Click);
			// 
			// rdoAccess
			// 
			this.rdoAccess.AutoSize = true;
			this.rdoAccess.Location = new System.Drawing.Point(313, 20);
			this.rdoAccess.Name = "rdoAccess";
			this.rdoAccess.Size = new System.Drawing.Size(95, 16);
			this.rdoAccess.TabIndex = 1;
			this.rdoAccess.TabStop = true;
			this.rdoAccess.Text = "Access数据库";
			this.rdoAccess.UseVisualStyleBackColor = true;
			this.rdoAccess.Click += new System.EventHandler(this.rdoAccess_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(53, 27);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(77, 12);
			this.label1.TabIndex = 0;
			this.label1.Text = "数据库类型：";
			// 
			// btnOk
			// 
			this.btnOk.Location = new System.Drawing.Point(311, 305);
			this.btnOk.Name = "btnOk";
			this.btnOk.Size = new System.Drawing.Size(75, 23);
			this.btnOk.TabIndex = 1;
			this.btnOk.Text = "保存配置";
			this.btnOk.UseVisualStyleBackColor = true;
			this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
			// 
			// btnClose
			// 
			this.btnClose.Location = new System.Drawing.Point(404, 305);
			this.btnClose.Name = "btnClose";
			this.btnClose.Size = new System.Drawing.Size(75, 23);
			this.btnClose.TabIndex = 2;
			this.btnClose.Text = "关闭";
			this.btnClose.UseVisualStyleBackColor = true;
			this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
			// 
			// btnTry
			// 
			this.btnTry.Location = new System.Drawing.Point(12, 305);
			this.btnTry.Name = "btnTry";
			this.btnTry.Size = new System.Drawing.Size(64, 23);
			this.btnTry.TabIndex = 3;
			this.btnTry.Text = "测试连接";
			this.btnTry.UseVisualStyleBackColor = true;
			this.btnTry.Click += new System.EventHandler(this.btnTry_Click);
			// 
			// btnSql
			// 
			this.btnSql.Location = new System.Drawing.Point(82, 305);
			this.btnSql.Name = "btnSql";
			this.btnSql.Size = new System.Drawing.Size(83, 23);
			this.btnSql.TabIndex = 4;
			this.btnSql.Text = "运行SQL语句";
			this.btnSql.UseVisualStyleBackColor = true;
			this.btnSql.Click += new System.EventHandler(this.btnSql_Click);
			// 
			// btnSetup
			// 
			this.btnSetup.Location = new System.Drawing.Point(171, 305);
			this.btnSetup.Name = "btnSetup";
			this.btnSetup.Size = new System.Drawing.Size(83, 23);
			this.btnSetup.TabIndex = 6;
			this.btnSetup.Text = "创建数据库";
			this.btnSetup.UseVisualStyleBackColor = true;
			this.btnSetup.Click += new System.EventHandler(this.btnSetup_Click);
			// 
			// lblHome
			// 
			this.lblHome.AutoSize = true;
			this.lblHome.Cursor = System.Windows.Forms.Cursors.Hand;
			this.lblHome.Font = new System.Drawing.Font("宋体", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(134)));
			this.lblHome.ForeColor = System.Drawing.SystemColors.HotTrack;
			this.lblHome.Location = new System.Drawing.Point(430, 9);
			this.lblHome.Name = "lblHome";
			this.lblHome.Size = new System.Drawing.Size(53, 12);
			this.lblHome.TabIndex = 9;
			this.lblHome.Text = "官方网站";
			this.lblHome.Click += new System.EventHandler(this.lblHome_Click);
			// 
			// pictureBox1
			// 
			this.pictureBox1.Image = WMSConfiger.Properties.Resources.top;
			this.pictureBox1.Location = new System.Drawing.Point(-1, 0);
			this.pictureBox1.Name = "pictureBox1";
			this.pictureBox1.Size = new System.Drawing.Size(493, 67);
			this.pictureBox1.TabIndex = 7;
			this.pictureBox1.TabStop = false;
			// 
			// FrmMain
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(489, 347);
			this.Controls.Add(this.lblHome);
			this.Controls.Add(this.btnSetup);
			this.Controls.Add(this.btnSql);
			this.Controls.Add(this.btnTry);
			this.Controls.Add(this.btnClose);
			this.Controls.Add(this.btnOk);
			this.Controls.Add(this.groupBox1);
			this.Controls.Add(this.pictureBox1);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "FrmMain";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "方配WMS数据库配置器 V3.5 - Powered by LordaVia.Com ";
			this.Load += new System.EventHandler(this.FrmMain_Load);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private void FrmMain_Load(object sender, System.EventArgs e)
		{
			lblHome.BackColor=System.Drawing.Color.Transparent;
			// Only the settings matching the saved dbtype get checked, so a type that is neither
			// leaves both options unchecked.
			rdoAccess.Checked=(dbconfig.dbtype==DbType.Access);
			rdoSqlServer.Checked=(dbconfig.dbtype==DbType.SqlServer);
			
			txtDbPath.Text = dbconfig.dbpath;
			txtDbName.Text = dbconfig.dbname;
			txtUserId.Text = dbconfig.userid;
			txtPassword.Text = dbconfig.password;
            txtPrefix.Text = dbconfig.prefix;
		}

		/// <summary>
		/// Switches to the Access layout and disables database creation. Saved values come back
		/// only when the stored config is already Access; otherwise the fields are cleared and the
		/// prefix defaults to "FP_". Password and prefix move up into the rows left by the hidden
		/// user-name and database-name fields.
		/// </summary>
		private void rdoAccess_Click(object sender, System.EventArgs e)
		{
			btnSetup.Enabled=false;
			if (dbconfig.dbtype==DbType.Access)
			{
				txtDbPath.Text = dbconfig.dbpath;
				txtDbName.Text = dbconfig.dbname;
				txtUserId.Text = dbconfig.userid;
				txtPassword.Text = dbconfig.password;
                txtPrefix.Text = dbconfig.prefix;
			}
			else
			{
                txtDbPath.Text = "";
                txtDbName.Text = "";
                txtUserId.Text = "";
                txtPassword.Text = "";
                txtPrefix.Text = "FP_";
			}

			lblDbPath.Text = "数据库文件名：";
			txtPassword.Location=new Point(151,85);
			txtPrefix.Location=new Point(151,115);
			lblPassword.Location=new Point(88,88);
			lblPrifix.Location=new Point(76,120);
			//access所以去掉以下控件
			txtUserId.Visible=false;
			txtDbName.Visible=false;
			lblUserId.Visible=false;
			lblDbName.Visible=false;
		}

		/// <summary>
		/// Mirror of rdoAccess_Click for SQL Server: it enables database creation and defaults the
		/// server to "." when the saved type differs. It also puts the password and prefix fields
		/// back at their designer positions and shows the hidden fields again.
		/// </summary>
		private void rdoSqlServer_Click(object sender, System.EventArgs e)
		{
			btnSetup.Enabled=true;
			if (dbconfig.dbtype == DbType.SqlServer)
			{
				txtDbPath.Text = dbconfig.dbpath;
				txtDbName.Text = dbconfig.dbname;
				txtUserId.Text = dbconfig.userid;
				txtPassword.Text = dbconfig.password;
                txtPrefix.Text = dbconfig.prefix;
			}
			else
			{
                txtDbPath.Text = ".";
                txtDbName.Text = "";
                txtUserId.Text = "";
                txtPassword.Text = "";
                txtPrefix.Text = "FP_";
			}

			lblDbPath.Text = "数据库服务器：";
			txtPassword.Location=new Point(151,115);
			txtPrefix.Location=new Point(151,176);
			txtPassword.Location=new Point(151,115);
			txtPrefix.Location=new Point(151,176);

			lblPassword.Location=new Point(88,120);
			lblPrifix.Location=new Point(76,180);

			txtUserId.Visible=true;
			txtDbName.Visible=true;
			lblUserId.Visible=true;
			lblDbName.Visible=true;

		}

		/// <summary>
		/// Validates the fields for the chosen type, copies them into the shared dbconfig and
		/// writes them through DbConfigs.UpdateDbConfig. The success message appears only if that
		/// call returns true.
		/// </summary>
		private void btnOk_Click(object sender, System.EventArgs e)
		{
			if (rdoSqlServer.Checked)
			{
				if (txtDbPath.Text == "")
				{
					MessageBox.Show("数据库服务器不能为空", "方配WMS数据库配置器");
					txtDbPath.Text = "";
					return;
				}

				if (txtDbName.Text == "")
				{
					MessageBox.Show("数据库名称不能为空", "方配WMS数据库配置器");
					txtDbName.Focus();
					return;
				}	
			}
			else if (rdoAccess.Checked)
			{
				// Access needs only the file path, because its user-name and database-name fields
				// are hidden.
				if (txtDbPath.Text == "")
				{
					MessageBox.Show("数据库文件不能为空", "方配WMS数据库配置器");
					txtDbPath.Text = "";
					return;
				}			
			}


			// Any state other than SQL Server checked, including neither option checked, is saved
			// as Access.
			if(rdoSqlServer.Checked)
			{
				dbconfig.dbtype=DbType.SqlServer;
			}
			else
			{
                dbconfig.dbtype = DbType.Access;
			}

			dbconfig.dbpath=txtDbPath.Text;
			dbconfig.dbname=txtDbName.Text;
			dbconfig.userid=txtUserId.Text;
            dbconfig.password = txtPassword.Text;
            dbconfig.prefix = txtPrefix.Text;

			// An empty prefix is allowed, "FP_" passes, and "FP" is rejected and nothing is
			// written.
			if ((dbconfig.prefix!="")&&!dbconfig.prefix.EndsWith("_"))
			{
				MessageBox.Show("数据库表前辍必须以\"_\"结尾。","方配WMS数据库配置器");
				txtPrefix.Focus();
			}
			else
			{
                if (DbConfigs.UpdateDbConfig(dbconfig))
                {
                    MessageBox.Show("数据库配置保存成功", "方配站点数据库配置", MessageBoxButtons.OK, MessageBoxIcon.Information);
                }
            }
		}

		/// <summary>
		/// Tests the connection described by the current fields without touching the saved
		/// configuration. The prefix is not copied because only the connection string is used.
		/// </summary>
		private void btnTry_Click(object sender, System.EventArgs e)
		{
			DbConfigInfo dbc=new DbConfigInfo();
			dbc.configpath=dbconfig.configpath;
			if(rdoSqlServer.Checked)
			{
                dbc.dbtype = DbType.SqlServer;
			}
			else
			{
                dbc.dbtype = DbType.Access;
			}
			dbc.dbpath=txtDbPath.Text;
			dbc.dbname=txtDbName.Text;
			dbc.userid=txtUserId.Text;
			dbc.password=txtPassword.Text;

			if (DbConfigs.TryConnection(dbc.dbtype, dbc.connectionstring))
				MessageBox.Show("测试连接成功","数据库连接",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
			else
				MessageBox.Show("测试连接失败","数据库连接",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
		}

		private void btnClose_Click(object sender, System.EventArgs e)
		{
			Application.Exit();
		}


		/// <summary>
		/// Opens the SQL runner only after a successful test connection, passing it a config built
		/// from the fields, prefix included.
		/// </summary>
		private void btnSql_Click(object sender, System.EventArgs e)
		{
			DbConfigInfo dbc=new DbConfigInfo();
			dbc.configpath=dbconfig.configpath;
			if(rdoSqlServer.Checked)
			{
                dbc.dbtype = DbType.SqlServer;
			}
			else
			{
                dbc.dbtype = DbType.Access;
			}


			dbc.dbpath=txtDbPath.Text;
			dbc.dbname=txtDbName.Text;
			dbc.userid=txtUserId.Text;
			dbc.password=txtPassword.Text;
			dbc.prefix=txtPrefix.Text;

			if (!DbConfigs.TryConnection(dbc.dbtype, dbc.connectionstring))
			{
				MessageBox.Show("对不起，连接数据库失败，无法运行SQL语句。","数据库连接",MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
				return;
			}
			else
			{
				// ShowDialog blocks this form until the runner closes.
				FrmSql frm=new FrmSql(this,dbc);
				frm.ShowDialog();
			}
		}

		private void lblHome_Click(object sender, System.EventArgs e)
		{
			try
			{
				// If shell-executing the address throws Win32Exception, the catch hands it to
				// xdg-open.
				System.Diagnostics.Process.Start("http://www.lordavia.example");
			}
			catch (System.ComponentModel.Win32Exception)
			{
				// Mono can't shell-execute a web address: the desktop's opener takes it.
				System.Diagnostics.Process.Start("xdg-open", "http://www.lordavia.example");
			}
		}

		/// <summary>
		/// Creates a new database in a chosen folder, runs each .sql script from the datas folder
		/// next to the config file, and then saves the new settings as the config. CreateDatabase
		/// has to succeed before any script runs.
		/// </summary>
		private void btnSetup_Click(object sender, System.EventArgs e)
		{
			if (txtDbPath.Text == "")
			{
				MessageBox.Show("数据库服务器不能为空", "方配WMS数据库配置器", MessageBoxButtons.OK, MessageBoxIcon.Information);
				txtDbPath.Text = "";
				return;
			}

			if (txtDbName.Text == "")
			{
				MessageBox.Show("请输入数据库名称。", "创建数据库", MessageBoxButtons.OK, MessageBoxIcon.Information);
				txtDbName.Focus();
				return;
			}

			FolderBrowserDialog fd=new FolderBrowserDialog();
			fd.Description="选择数据库保存的位置";
			if(fd.ShowDialog()==DialogResult.OK)
			{
				DbConfigInfo dbc=new DbConfigInfo();
				dbc.configpath=dbconfig.configpath;
				if(rdoSqlServer.Checked)
				{
                    dbc.dbtype = DbType.SqlServer;
				}
				else
				{
                    dbc.dbtype = DbType.Access;
				}

				dbc.dbpath=txtDbPath.Text;
				dbc.dbname=txtDbName.Text;
				dbc.userid=txtUserId.Text;
				dbc.password=txtPassword.Text;
				dbc.prefix=txtPrefix.Text;

				//创建数据库
				string result=DbConfigs.CreateDatabase(dbc,fd.SelectedPath);
				// CreateDatabase returns an empty string on success and an error text otherwise,
				// and that text is shown as the failure message.
				if (result=="")
				{
					//读取Datas目录下所有sql文件,执行创建数据
					string datapath=Path.GetDirectoryName(dbconfig.configpath)+"\\datas\\";
					// GetFiles throws if the datas folder does not exist. It returns files in no
					// guaranteed order, so the scripts must not depend on one running before
					// another.
					DirectoryInfo dir=new DirectoryInfo(datapath);
					foreach(FileInfo f in dir.GetFiles())
					{
						// The comparison is case-sensitive, so a file ending in ".SQL" is skipped.
						if (f.Extension == ".sql")
						{
							FileStream fs=new FileStream(f.FullName,FileMode.Open,FileAccess.Read);
							// Scripts are decoded with the system's default encoding, so they must
							// be saved in it to keep non-ASCII text intact.
							StreamReader sr=new StreamReader(fs,System.Text.Encoding.Default);
							string sqlstring=sr.ReadToEnd();
							sr.Close();
							fs.Close();
							//执行Sql
							DbConfigs.RunSql(sqlstring,dbc);
						} //if
					} //foreach

					//更新数据库连接
					DbConfigs.UpdateDbConfig(dbc);

					MessageBox.Show("数据库创建成功。", "创建数据库", MessageBoxButtons.OK, MessageBoxIcon.Information);
				}
				else
				{
					MessageBox.Show(result, "数据库创建失败", MessageBoxButtons.OK, MessageBoxIcon.Stop);
				}
			} //ok
		}
	} //Class
}//NameSpace
