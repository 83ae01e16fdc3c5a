/*
 * Asks for confirmation, then deletes the sample, map, template cache and property set cache
 * directories, the user *.config files and the license files, in that order. The first failure
 * stops the remaining steps, shows the error and leaves the dialog open; the steps already done
 * stay done.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CodeSmith.Engine.Compiler;

namespace CodeSmith.Gui
{
	/// <summary>
	/// Asks, then removes what the generator keeps beside its program: the samples, the maps, the
	/// configuration files, the template and property set caches and the licence files.
	/// </summary>
	public class UninstallDialog : Form
	{
		private Label labelMessage;
		private Button buttonRemove;
		private Button buttonCancel;

		public UninstallDialog()
		{
			InitializeComponent();
		}

		private void InitializeComponent()
		{
			this.labelMessage = new Label();
			this.buttonRemove = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.labelMessage.Location = new System.Drawing.Point(12, 12);
			this.labelMessage.Size = new System.Drawing.Size(360, 60);
			this.labelMessage.Text = "Remove the samples, maps, configuration, template cache and license files of CodeSmith from this computer?";
			this.buttonRemove.Location = new System.Drawing.Point(216, 80);
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			// Close too: shown by Application.Run, a button's DialogResult closes nothing.
			this.buttonCancel.Click += (sender, e) => this.Close();
			this.buttonCancel.Location = new System.Drawing.Point(297, 80);
			this.buttonCancel.Text = "&Cancel";
			this.AcceptButton = this.buttonRemove;
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(384, 115);
			this.Controls.Add(this.labelMessage);
			this.Controls.Add(this.buttonRemove);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Text = "Uninstall CodeSmith";
			this.ResumeLayout(false);
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			CodeSmith.Engine.Configuration configuration = CodeSmith.Engine.Configuration.Instance;
			this.Cursor = Cursors.WaitCursor;
			try
			{
				DeleteDirectory(configuration.CodeSmithSampleDirectory);
				DeleteDirectory(configuration.CodeSmithMapsDirectory);

				// The cache is cleared through its manager before its directory is deleted.
				CacheManager.GetManager(configuration.TemplateCacheDirectory).Clear();
				DeleteDirectory(configuration.TemplateCacheDirectory);
				DeleteDirectory(configuration.PropertySetCacheDirectory);

				foreach (string file in Directory.GetFiles(CodeSmith.Engine.Configuration.UserConfigurationDirectory, "*.config"))
					File.Delete(file);

				CodeSmith.Engine.Configuration.DeleteLicenseFiles();

				this.DialogResult = DialogResult.OK;
				this.Close();
			}
			catch (Exception ex)
			{
				ErrorDialog.Show(this, ex);
			}
			finally
			{
				this.Cursor = Cursors.Default;
			}
		}

		/// <summary>
		/// A missing directory is skipped; an existing one is removed with all its contents.
		/// </summary>
		private static void DeleteDirectory(string path)
		{
			if (Directory.Exists(path))
				Directory.Delete(path, true);
		}
	}
}
