/*
 * Loads a map file into the form, with its entries in a two-column grid, and on Save writes the
 * form back as a new map. A file that does not exist yet opens empty, and the first Save creates
 * it. The full path is fixed in the constructor, so a later change of current directory does not
 * move the target.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CodeSmith.Engine;

namespace CodeSmith.Gui
{
	/// <summary>
	/// Edits a map file (.csmap): its keys and values, description, case sensitivity and whether a
	/// key not found is returned as its own value.
	/// </summary>
	public class MapEdit : Form
	{
		private readonly string _mapFile;

		private Label labelDescription;
		private TextBox textBoxDescription;
		private CheckBox checkBoxCaseSensitive;
		private CheckBox checkBoxReturnKey;
		private DataGridView gridItems;
		private Button buttonSave;
		private Button buttonClose;

		public MapEdit(string mapFile)
		{
			InitializeComponent();
			_mapFile = Path.GetFullPath(mapFile);
			this.Text = "Map Editor - " + Path.GetFileName(mapFile);

			if (File.Exists(_mapFile))
			{
				MapCollection map = new MapCollection(_mapFile);
				this.textBoxDescription.Text = map.Description;
				this.checkBoxCaseSensitive.Checked = map.CaseSensitive;
				this.checkBoxReturnKey.Checked = map.ReturnKeyWhenNotFound;
				foreach (string key in map.Keys)
					this.gridItems.Rows.Add(key, map[key]);
			}
		}

		private void InitializeComponent()
		{
			this.labelDescription = new Label();
			this.textBoxDescription = new TextBox();
			this.checkBoxCaseSensitive = new CheckBox();
			this.checkBoxReturnKey = new CheckBox();
			this.gridItems = new DataGridView();
			this.buttonSave = new Button();
			this.buttonClose = new Button();
			this.SuspendLayout();
			this.labelDescription.Location = new System.Drawing.Point(8, 11);
			this.labelDescription.Size = new System.Drawing.Size(72, 16);
			this.labelDescription.Text = "Description:";
			this.textBoxDescription.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxDescription.Location = new System.Drawing.Point(80, 8);
			this.textBoxDescription.Size = new System.Drawing.Size(392, 20);
			this.checkBoxCaseSensitive.Location = new System.Drawing.Point(80, 34);
			this.checkBoxCaseSensitive.Size = new System.Drawing.Size(120, 20);
			this.checkBoxCaseSensitive.Text = "Case sensitive";
			this.checkBoxReturnKey.Location = new System.Drawing.Point(208, 34);
			this.checkBoxReturnKey.Size = new System.Drawing.Size(220, 20);
			this.checkBoxReturnKey.Text = "Return the key when not found";
			this.gridItems.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.gridItems.AutoSizeColumnsMode = DataGridViewAutoSizeColumnsMode.Fill;
			this.gridItems.Columns.Add("Key", "Key");
			this.gridItems.Columns.Add("Value", "Value");
			this.gridItems.Location = new System.Drawing.Point(8, 60);
			this.gridItems.Size = new System.Drawing.Size(464, 240);
			this.buttonSave.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonSave.Location = new System.Drawing.Point(316, 308);
			this.buttonSave.Text = "&Save";
			this.buttonSave.Click += new EventHandler(this.buttonSave_Click);
			this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonClose.DialogResult = DialogResult.Cancel;
			// Close too: shown by Application.Run, a button's DialogResult closes nothing.
			this.buttonClose.Click += (sender, e) => this.Close();
			this.buttonClose.Location = new System.Drawing.Point(397, 308);
			this.buttonClose.Text = "&Close";
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(480, 340);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelDescription, this.textBoxDescription, this.checkBoxCaseSensitive, this.checkBoxReturnKey, this.gridItems, this.buttonSave, this.buttonClose });
			this.StartPosition = FormStartPosition.CenterScreen;
			this.ResumeLayout(false);
		}

		/// <summary>
		/// Writes the rows with a key; a key twice (ignoring case when the map does) is refused.
		/// </summary>
		private void buttonSave_Click(object sender, EventArgs e)
		{
			// A fresh map is built from the grid on every Save, so rows deleted from the grid
			// disappear from the file.
			MapCollection map = new MapCollection(this.checkBoxCaseSensitive.Checked);
			map.Description = this.textBoxDescription.Text;
			map.ReturnKeyWhenNotFound = this.checkBoxReturnKey.Checked;

			try
			{
				foreach (DataGridViewRow row in this.gridItems.Rows)
				{
					// Convert.ToString gives an empty string for an empty cell, so blank keys and
					// the new-row placeholder are skipped.
					string key = Convert.ToString(row.Cells[0].Value);
					if (!row.IsNewRow && key.Length > 0)
						map.Add(key, Convert.ToString(row.Cells[1].Value));
				}

				// Save is reached only if every Add succeeded, so a refused key leaves the file
				// unchanged.
				map.Save(_mapFile);
			}
			catch (ArgumentException ex)
			{
				MessageBox.Show(this, ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}
		}
	}
}
