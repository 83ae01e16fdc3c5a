/*
 * Top-level window that hosts a template explorer control filling its client area, and refuses to
 * be constructed when the license or publisher check fails. On load it appends an About entry to
 * the window's system menu and registers itself with the shared Configuration so its form state is
 * tracked. It may then offer to create file associations and to open a newer version's location.
 * WndProc answers the appended menu item by showing the About dialog, and closing the window saves
 * the shared Configuration, which persists the choices made during load.
 */
using System;
using System.Runtime.InteropServices;
using CodeSmith.Engine;

namespace CodeSmith.Gui
{
    public class CodeTemplateExplorer : System.Windows.Forms.Form
    {
        [DllImport ("user32.dll")]
        private static extern IntPtr GetSystemMenu (IntPtr hWnd, bool bRevert);
        [DllImport ("user32.dll")]
        private static extern bool AppendMenu (IntPtr hMenu, Int32 uFlags, Int32 uIDNewItem, string lpNewItem);

        /// <summary>
        /// Flags passed to AppendMenu: one adds a plain text item, the other a separator line.
        /// </summary>
        private const int MENU_STRING = 0x0000;
        private const int MENU_SEPARATOR = 0x0800;
        /// <summary>
        /// Command ID given to the appended menu item; WndProc compares the WM_SYSCOMMAND WParam
        /// against it to recognise a click.
        /// </summary>
        private const int ABOUT_MENU_ID = 1000;

        private CodeTemplateExplorerControl codeTemplatesExplorerControl1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public CodeTemplateExplorer()
        {
            // Both checks run before InitializeComponent, so a failing check throws before any
            // child control is created.
            if(!CodeSmithLicense.AllowStandardFeature)
                throw new FeatureNotAllowedException(StringDecryptor.Decrypt("ᒼᓝᓊᓗᓍᓊᓛᓍ"));

            if (!CodeSmithLicense.ValidatePublisher(this))
                throw new InvalidPublisherException();

            InitializeComponent();
        }

        private void Dispose_()
        {
            Configuration.Save();
        }

        private void Register_()
        {
            //we will manage this forms state
            Configuration.RegisterForm(StringDecryptor.Decrypt("ᒬᓘᓍᓎᒽᓎᓖᓙᓕᓊᓝᓎᒮᓡᓙᓕᓘᓛᓎᓛ"), this);
        }

        /// <summary>
        /// Every read returns the process-wide instance from GetConfiguration, so changes made
        /// through this property are the ones Save later writes.
        /// </summary>
        public Configuration Configuration
        {
            get { return Configuration.GetConfiguration(); }
        } // Configuration

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose( bool disposing )
        {
            if( disposing )
            {
                if(components != null)
                {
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
        private void InitializeComponent()
        {
            System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CodeTemplateExplorer));

            this.codeTemplatesExplorerControl1 = new CodeSmith.Gui.CodeTemplateExplorerControl();
            this.SuspendLayout();

            // 
            // codeTemplatesExplorerControl1
            //
            this.codeTemplatesExplorerControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.codeTemplatesExplorerControl1.EnableAboutToolBarButton = true;
            this.codeTemplatesExplorerControl1.EnableEditorSelectionToolBarButton = true;
            this.codeTemplatesExplorerControl1.EnableTopMostToolBarButton = true;
            this.codeTemplatesExplorerControl1.Location = new System.Drawing.Point(0, 0);
            this.codeTemplatesExplorerControl1.Name = StringDecryptor.Decrypt("ᓌᓘᓍᓎᒽᓎᓖᓙᓕᓊᓝᓎᒮᓡᓙᓕᓘᓛᓎᓛᒬᓘᓗᓝᓛᓘᓕ");
            this.codeTemplatesExplorerControl1.Size = new System.Drawing.Size(288, 366);
            this.codeTemplatesExplorerControl1.TabIndex = 0;
            this.codeTemplatesExplorerControl1.WatchForChanges = false;
            // 
            // CodeTemplateExplorer
            //
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(288, 366);
            this.Controls.Add(this.codeTemplatesExplorerControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject(StringDecryptor.Decrypt("ᒍᓝᓑᓒᓜᒗᒲᓌᓘᓗ"))));
            this.MinimumSize = new System.Drawing.Size(100, 200);
            this.Name = StringDecryptor.Decrypt("ᒬᓘᓍᓎᒽᓎᓖᓙᓕᓊᓝᓎᒮᓡᓙᓕᓘᓛᓎᓛ");
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑᒉᒮᓡᓙᓕᓘᓛᓎᓛ");
            this.Closing += new System.ComponentModel.CancelEventHandler(this.CodeTemplateExplorer_Closing);
            this.Load += new System.EventHandler(this.CodeTemplateExplorer_Load);
            this.ResumeLayout(false);
            
        }
        #endregion                                              

        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            if (m.Msg == 0x0112)  // WM_SYSCOMMAND
            {
                if (m.WParam.ToInt32() == ABOUT_MENU_ID)
                {
                    About aboutDialog = new About();
                    aboutDialog.ShowDialog(this);

                    // Returning without calling base.WndProc keeps the default handler from also
                    // processing this command.
                    return;

                }
            }

            // Pass message to default handler.
            base.WndProc(ref m);
        }

        private void CodeTemplateExplorer_Load(object sender, EventArgs e)
        {
            //add system menu item (not under Mono, whose user32 lacks these calls)
            try {
            IntPtr hMenu = GetSystemMenu(Handle, false);
            AppendMenu(hMenu, MENU_SEPARATOR, 0, String.Empty);
            AppendMenu(hMenu, MENU_STRING, ABOUT_MENU_ID, StringDecryptor.Decrypt("ᒏᒪᓋᓘᓞᓝᒉᒬᓘᓍᓎᒼᓖᓒᓝᓑᒗᒗᒗ"));
            } catch (TypeLoadException) { }

            if (codeTemplatesExplorerControl1 != null)
                this.codeTemplatesExplorerControl1.ScrollBarFix();

            Register_();

            // The prompt appears only while the setting is on and no association exists. Answering
            // Yes creates the association, and ticking don't-ask-again turns the setting off
            // whatever the answer; closing later persists that through Save.
            if (Configuration.CheckFileAssociations && !FileAssociationManager.IsAssociated)
            {
                DontAskAgainDialogResult result = DontAskAgainMessageBox.Show(this, StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑᒉᓒᓜᒉᓗᓘᓝᒉᓌᓞᓛᓛᓎᓗᓝᓕᓢᒉᓊᓜᓜᓘᓌᓒᓊᓝᓎᓍᒉᓠᓒᓝᓑᒉᓝᓑᓎᒉᒋᒗᓌᓜᓝᒋᒉᓏᓒᓕᓎᒉᓎᓡᓝᓎᓗᓜᓒᓘᓗᒗᒉᒉᓀᓘᓞᓕᓍᒉᓢᓘᓞᒉᓕᓒᓔᓎᒉᓝᓘᒉᓌᓛᓎᓊᓝᓎᒉᓝᓑᓒᓜᒉᓊᓜᓜᓘᓌᓒᓊᓝᓒᓘᓗᒨ"), StringDecryptor.Decrypt("ᒭᓘᓗᒐᓝᒉᓊᓜᓔᒉᓊᓐᓊᓒᓗ"), StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑ"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);

                if (result.DialogResult == System.Windows.Forms.DialogResult.Yes)
                {
                    FileAssociationManager.AddFileAssociation();
                }

                if (result.DontAskAgain)
                {
                    Configuration.CheckFileAssociations = false;
                }
            }

            // Runs once the stored check date has passed. A null latest-version result, or an
            // installed version not lower than it, shows nothing. In every case the date is then
            // pushed to 15 days from now, so a check made on day 0 is next due on day 15.
            if (Configuration.VersionCheckDate <= DateTime.Now)
            {
                VersionInfo currentVersion = VersionCheck.GetLatestVersionInfo();
                Version installedVersion = VersionCheck.GetCurrentVersion();

                if (currentVersion != null && installedVersion < currentVersion.Version)
                {
                    System.Windows.Forms.DialogResult result = System.Windows.Forms.MessageBox.Show(this, StringDecryptor.Decrypt("ᒪᒉᓗᓎᓠᓎᓛᒉᓟᓎᓛᓜᓒᓘᓗᒉᓒᓜᒉᓊᓟᓊᓒᓕᓊᓋᓕᓎᒗᒉᒉᓀᓘᓞᓕᓍᒉᓢᓘᓞᒉᓕᓒᓔᓎᒉᓝᓘᒉᓍᓘᓠᓗᓕᓘᓊᓍᒉᓒᓝᒉᓗᓘᓠᒨ"), StringDecryptor.Decrypt("ᒬᓑᓎᓌᓔᒉᒯᓘᓛᒉᒾᓙᓍᓊᓝᓎᓜ"), System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Information);

                    if (result == System.Windows.Forms.DialogResult.Yes)
                    {
                        // Process.Start hands the latest version's Location to the shell to open.
                        System.Diagnostics.Process.Start(currentVersion.Location);
                    }
                }

                Configuration.IncrementVersionCheckDate();
            }
        }

        /// <summary>
        /// Saving happens on Closing, so settings are written while the form still exists; Dispose_
        /// only calls Configuration.Save.
        /// </summary>
        private void CodeTemplateExplorer_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            this.Dispose_();
        }
    }
}
