namespace ValneVik
{
    partial class FrmMain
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

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FrmMain));
            this.lvCodeList = new System.Windows.Forms.ListView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.lblMsg = new System.Windows.Forms.Label();
            this.colName = new System.Windows.Forms.ColumnHeader();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.cmsRightMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.cmHome = new System.Windows.Forms.ToolStripMenuItem();
            this.tsbPlay = new System.Windows.Forms.ToolStripButton();
            this.tsbHelp = new System.Windows.Forms.ToolStripButton();
            this.tsbHome = new System.Windows.Forms.ToolStripButton();
            this.cmPlay = new System.Windows.Forms.ToolStripMenuItem();
            this.cmHelp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            this.cmsRightMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // lvCodeList
            // 
            this.lvCodeList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colName});
            this.lvCodeList.ContextMenuStrip = this.cmsRightMenu;
            this.lvCodeList.FullRowSelect = true;
            this.lvCodeList.GridLines = true;
            this.lvCodeList.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
            this.lvCodeList.Location = new System.Drawing.Point(6, 31);
            this.lvCodeList.MultiSelect = false;
            this.lvCodeList.Name = "lvCodeList";
            this.lvCodeList.Size = new System.Drawing.Size(477, 246);
            this.lvCodeList.SmallImageList = this.imageList1;
            this.lvCodeList.TabIndex = 0;
            this.lvCodeList.UseCompatibleStateImageBehavior = false;
            this.lvCodeList.View = System.Windows.Forms.View.Details;
            this.lvCodeList.DoubleClick += new System.EventHandler(this.lvCodeList_DoubleClick);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tsbPlay,
            this.tsbHelp,
            this.tsbHome});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.ShowItemToolTips = false;
            this.toolStrip1.Size = new System.Drawing.Size(489, 25);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // lblMsg
            // 
            this.lblMsg.AutoSize = true;
            this.lblMsg.Location = new System.Drawing.Point(4, 294);
            this.lblMsg.Name = "lblMsg";
            this.lblMsg.Size = new System.Drawing.Size(479, 12);
            this.lblMsg.TabIndex = 2;
            this.lblMsg.Text = "方配代码生成器需要CodeSmith软件的支持，如果您没有安装请到我们官方网站下载安装。";
            // 
            // colName
            // 
            this.colName.Text = "代码生成模板";
            this.colName.Width = 473;
            // 
            // imageList1
            // 
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "ValneVik.ico");
            // 
            // cmsRightMenu
            // 
            this.cmsRightMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.cmPlay,
            this.cmHelp,
            this.cmHome});
            this.cmsRightMenu.Name = "cmsRightMenu";
            this.cmsRightMenu.Size = new System.Drawing.Size(153, 92);
            // 
            // cmHome
            // 
            this.cmHome.Image = global::ValneVik.Properties.Resources.website;
            this.cmHome.Name = "cmHome";
            this.cmHome.Size = new System.Drawing.Size(152, 22);
            this.cmHome.Text = "官方网站";
            this.cmHome.Click += new System.EventHandler(this.cmHome_Click);
            // 
            // tsbPlay
            // 
            this.tsbPlay.Image = global::ValneVik.Properties.Resources.control_play_blue;
            this.tsbPlay.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbPlay.Name = "tsbPlay";
            this.tsbPlay.Size = new System.Drawing.Size(76, 22);
            this.tsbPlay.Text = "运行模板";
            this.tsbPlay.Click += new System.EventHandler(this.tsbPlay_Click);
            // 
            // tsbHelp
            // 
            this.tsbHelp.Image = ((System.Drawing.Image)(resources.GetObject("tsbHelp.Image")));
            this.tsbHelp.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbHelp.Name = "tsbHelp";
            this.tsbHelp.Size = new System.Drawing.Size(76, 22);
            this.tsbHelp.Text = "帮助中心";
            this.tsbHelp.Click += new System.EventHandler(this.tsbHelp_Click);
            // 
            // tsbHome
            // 
            this.tsbHome.Image = ((System.Drawing.Image)(resources.GetObject("tsbHome.Image")));
            this.tsbHome.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.tsbHome.Name = "tsbHome";
            this.tsbHome.Size = new System.Drawing.Size(76, 22);
            this.tsbHome.Text = "官方网站";
            this.tsbHome.Click += new System.EventHandler(this.tsbHome_Click);
            // 
            // cmPlay
            // 
            this.cmPlay.Image = global::ValneVik.Properties.Resources.control_play_blue;
            this.cmPlay.Name = "cmPlay";
            this.cmPlay.Size = new System.Drawing.Size(152, 22);
            this.cmPlay.Text = "运行模板";
            this.cmPlay.Click += new System.EventHandler(this.cmPlay_Click);
            // 
            // cmHelp
            // 
            this.cmHelp.Image = global::ValneVik.Properties.Resources.help;
            this.cmHelp.Name = "cmHelp";
            this.cmHelp.Size = new System.Drawing.Size(152, 22);
            this.cmHelp.Text = "帮助中心";
            this.cmHelp.Click += new System.EventHandler(this.cmHelp_Click);
            // 
            // FrmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(489, 324);
            this.Controls.Add(this.lblMsg);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.lvCodeList);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FrmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "方配代码生成器 V1.0 - Powered by LordaVia.example";
            this.Load += new System.EventHandler(this.FrmMain_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.cmsRightMenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ListView lvCodeList;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton tsbPlay;
        private System.Windows.Forms.ToolStripButton tsbHelp;
        private System.Windows.Forms.ToolStripButton tsbHome;
        private System.Windows.Forms.Label lblMsg;
        private System.Windows.Forms.ColumnHeader colName;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ContextMenuStrip cmsRightMenu;
        private System.Windows.Forms.ToolStripMenuItem cmPlay;
        private System.Windows.Forms.ToolStripMenuItem cmHelp;
        private System.Windows.Forms.ToolStripMenuItem cmHome;
    }
}
