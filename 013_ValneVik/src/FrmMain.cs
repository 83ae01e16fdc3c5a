/*
 * Lists the template files in a codetemplate folder beside the executable and opens the chosen
 * one, or a help or home address, through the shell. Load fills the list view with names without
 * extensions, and the run handler rebuilds each path from codepath and the selected text. Toolbar
 * buttons, menu items and double-click all share the same handlers.
 */
using System;
using System.Windows.Forms;
using System.IO;

namespace ValneVik
{
    public partial 
        class FrmMain : Form
    {
        [STAThread]
        static void Main()
        {
            // Relative paths then resolve against the executable's folder.
            System.Environment.CurrentDirectory = Application.StartupPath;
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FrmMain());
        }

        string codepath = "";
        public FrmMain()
        {
            InitializeComponent();
        }

        private void FrmMain_Load(object sender, EventArgs e)
        {
            // Set before the existence check, so a missing folder simply leaves the list empty and
            // nothing can be run.
            codepath = Application.StartupPath + @"\codetemplate";
              
            if (Directory.Exists(codepath))
            {
                DirectoryInfo dir = new DirectoryInfo(codepath);

                FileInfo[] fis = dir.GetFiles();
                for (int i=0;i<fis.Length;i++)
                {
                    FileInfo fi = fis[i];

                    // The comparison is case-sensitive, so a file ending in ".CST" is skipped.
                    // Subfolders are not searched.
                    if (fi.Extension == ".cst")
                    { 
                        ListViewItem item = new ListViewItem();

                        item.Text = Path.GetFileNameWithoutExtension(fi.Name);
                        // Index 0 is the only icon in the image list.
                        item.ImageIndex = 0;                        

                        this.lvCodeList.Items.Add(item);
                    }    
                }


            }
       
        }

        private void tsbPlay_Click(object sender, EventArgs e)
        {
            // MultiSelect is off, so index 0 is the sole selection. Example: "Entity" opens
            // codepath + "\Entity.cst".
            if (lvCodeList.SelectedItems.Count == 0) return;

            try
            {
                Open(codepath + @"\" + lvCodeList.SelectedItems[0].Text + ".cst");
            }
            catch
            {
                // The bare catch shows this message for any failure, including a failed xdg-open
                // fallback.
                MessageBox.Show("您尚未安装CodeSmith软件，请到我们官方网站下载安装", "方配代码生成器");
            }
        }

        private void lvCodeList_DoubleClick(object sender, EventArgs e)
        {
            tsbPlay_Click(sender, e);
        }

        private void tsbHelp_Click(object sender, EventArgs e)
        {
            // Help and home have no catch, so a failure in Open escapes these handlers.
            Open("http://help.lordavia.example/valnevik/");
        }

        private void tsbHome_Click(object sender, EventArgs e)
        {
            Open("http://www.lordavia.example");
        }

        /// <summary>
        /// Shell-executes the file or address; where Mono can't, the desktop's opener (xdg-open)
        /// takes it. Throws when neither can start.
        /// </summary>
        private static void Open(string target)
        {
            try
            {
                System.Diagnostics.Process.Start(target);
            }
            catch (System.ComponentModel.Win32Exception)
            {
                // Only Win32Exception reaches this fallback. An existing file is passed as a full
                // path, and the quotes keep a path with spaces as one argument.
                System.Diagnostics.Process.Start("xdg-open", "\"" + (File.Exists(target) ? Path.GetFullPath(target) : target) + "\"");
            }
        }

        private void cmPlay_Click(object sender, EventArgs e)
        {
            tsbPlay_Click(sender, e);
        }

        private void cmHelp_Click(object sender, EventArgs e)
        {
            tsbHelp_Click(sender, e);
        }

        private void cmHome_Click(object sender, EventArgs e)
        {
            tsbHome_Click(sender, e);   
        }

    }
}
