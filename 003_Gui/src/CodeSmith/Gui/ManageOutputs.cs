/*
 * Lists a project file's outputs and lets them be added, edited, removed, enabled and generated.
 * Every change goes to the in-memory project loaded in the constructor. Only OK and Generate write
 * it back to the file, so Cancel discards the changes. Each list item keeps its PropertySet in
 * Tag, and FillOutputs rebuilds the list from the project after every add, edit or removal.
 */
using System;
using System.Windows.Forms;
using CodeSmith.Engine.Schema;

namespace CodeSmith.Gui
{
	/// <summary>
	/// The outputs of a project file: listed with their templates, added, changed, removed,
	/// enabled (the check box) and generated; OK saves the file.
	/// </summary>
	public class ManageOutputs : Form
	{
		private readonly string _projectPath;
		private readonly CodeSmithProject _project;

		private ListView listViewOutputs;
		private Button buttonAdd;
		private Button buttonEdit;
		private Button buttonRemove;
		private Button buttonGenerate;
		private Button buttonOk;
		private Button buttonCancel;

		public ManageOutputs(string projectPath)
		{
			InitializeComponent();
			_projectPath = projectPath;
			_project = CodeSmithProject.LoadFile(projectPath);
			this.Text = "Manage Outputs - " + System.IO.Path.GetFileName(projectPath);
			FillOutputs();
		}

		private void InitializeComponent()
		{
			this.listViewOutputs = new ListView();
			this.buttonAdd = new Button();
			this.buttonEdit = new Button();
			this.buttonRemove = new Button();
			this.buttonGenerate = new Button();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.listViewOutputs.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.listViewOutputs.CheckBoxes = true;
			this.listViewOutputs.Columns.Add("Output", 220);
			this.listViewOutputs.Columns.Add("Template", 200);
			this.listViewOutputs.FullRowSelect = true;
			this.listViewOutputs.HideSelection = false;
			this.listViewOutputs.Location = new System.Drawing.Point(8, 8);
			this.listViewOutputs.MultiSelect = false;
			this.listViewOutputs.Size = new System.Drawing.Size(440, 256);
			this.listViewOutputs.View = View.Details;
			this.listViewOutputs.ItemChecked += new ItemCheckedEventHandler(this.listViewOutputs_ItemChecked);
			this.listViewOutputs.DoubleClick += new EventHandler(this.buttonEdit_Click);
			this.buttonAdd.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonAdd.Location = new System.Drawing.Point(456, 8);
			this.buttonAdd.Text = "&Add...";
			this.buttonAdd.Click += new EventHandler(this.buttonAdd_Click);
			this.buttonEdit.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonEdit.Location = new System.Drawing.Point(456, 38);
			this.buttonEdit.Text = "&Edit...";
			this.buttonEdit.Click += new EventHandler(this.buttonEdit_Click);
			this.buttonRemove.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonRemove.Location = new System.Drawing.Point(456, 68);
			this.buttonRemove.Text = "&Remove";
			this.buttonRemove.Click += new EventHandler(this.buttonRemove_Click);
			this.buttonGenerate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonGenerate.Location = new System.Drawing.Point(456, 108);
			this.buttonGenerate.Text = "&Generate";
			this.buttonGenerate.Click += new EventHandler(this.buttonGenerate_Click);
			this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOk.Location = new System.Drawing.Point(374, 272);
			this.buttonOk.Text = "&OK";
			this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			// Close too: shown by Application.Run, a button's DialogResult closes nothing.
			this.buttonCancel.Click += (sender, e) => this.Close();
			this.buttonCancel.Location = new System.Drawing.Point(456, 272);
			this.buttonCancel.Text = "&Cancel";
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(540, 304);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.listViewOutputs, this.buttonAdd, this.buttonEdit, this.buttonRemove, this.buttonGenerate, this.buttonOk, this.buttonCancel });
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		private void FillOutputs()
		{
			this.listViewOutputs.Items.Clear();
			// Display names are refreshed before listing, so added or renamed outputs show current
			// text.
			_project.UpdateDisplayNames();
			foreach (PropertySet propertySet in _project.PropertySets)
			{
				ListViewItem item = new ListViewItem(new string[] { propertySet.DisplayName, propertySet.DisplayTemplate });
				item.Checked = propertySet.Enabled;
				item.Tag = propertySet;
				this.listViewOutputs.Items.Add(item);
			}
		}

		private PropertySet SelectedOutput
		{
			get { return this.listViewOutputs.SelectedItems.Count > 0 ? (PropertySet)this.listViewOutputs.SelectedItems[0].Tag : null; }
		}

		/// <summary>
		/// The check box writes straight to the set's Enabled flag; nothing reaches the file until
		/// OK or Generate.
		/// </summary>
		private void listViewOutputs_ItemChecked(object sender, ItemCheckedEventArgs e)
		{
			((PropertySet)e.Item.Tag).Enabled = e.Item.Checked;
		}

		private void buttonAdd_Click(object sender, EventArgs e)
		{
			// AddOutput opened on a project does not add the set itself, so it is added here.
			AddOutput dialog = new AddOutput(_project);
			if (dialog.ShowDialog(this) == DialogResult.OK && dialog.CurrentPropertySet != null)
			{
				_project.PropertySets.Add(dialog.CurrentPropertySet);
				FillOutputs();
			}
		}

		private void buttonEdit_Click(object sender, EventArgs e)
		{
			// The edit dialog replaces the set in the project's list itself, so only a refresh is
			// needed; double-clicking an item also takes this path.
			if (SelectedOutput != null && new AddOutput(_project, SelectedOutput).ShowDialog(this) == DialogResult.OK)
				FillOutputs();
		}

		private void buttonRemove_Click(object sender, EventArgs e)
		{
			if (SelectedOutput == null)
				return;

			if (MessageBox.Show(this, "Remove the output '" + SelectedOutput.DisplayName + "' from the project?", this.Text, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
			{
				_project.PropertySets.Remove(SelectedOutput);
				FillOutputs();
			}
		}

		/// <summary>
		/// Saves the project, then generates its enabled outputs.
		/// </summary>
		private void buttonGenerate_Click(object sender, EventArgs e)
		{
			// ProjectProgress is given only the file path, so unsaved changes are written first.
			_project.SaveFile(_projectPath);
			new ProjectProgress(_projectPath).ShowDialog(this);
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			_project.SaveFile(_projectPath);
			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
