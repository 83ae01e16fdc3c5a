/*
 * Edits one output of a code-generation project: the typed name, template path and output path,
 * plus the compiled template's property values shown in the grid. The template is compiled when
 * the form loads, after browsing, and when the template box loses focus naming another file, and
 * each compile replaces _codeTemplate. OK turns the form into a new PropertySet. In edit mode that
 * set takes the old one's place in the project's list. Opened on a path, it is appended and the
 * file saved. Opened on a project without a set, it is only handed back through
 * CurrentPropertySet.
 */
using System;
using System.IO;
using System.Windows.Forms;
using CodeSmith.Engine;
using CodeSmith.Engine.Schema;

namespace CodeSmith.Gui
{
	/// <summary>
	/// Adds an output to a project, or changes one: its name, template and output file, and the
	/// template's properties in the grid. Opened on a project file's path, it adds the output and
	/// saves the file itself (PreProjectSave may cancel the save); opened on a project, the caller
	/// takes CurrentPropertySet.
	/// </summary>
	public class AddOutput : Form
	{
		/// <summary>
		/// The project whose PropertySets list OK changes; for the path constructor it is the
		/// project loaded from that file.
		/// </summary>
		private readonly CodeSmithProject _project;
		/// <summary>
		/// Set only by the path constructor; non-null means OK appends the new output and writes
		/// the file itself.
		/// </summary>
		private readonly string _projectPath;
		private readonly PropertySet _propertySet;
		/// <summary>
		/// Null until a template compiles, and again after an empty or failed load; OK then falls
		/// back to an empty set or to the old values.
		/// </summary>
		private CodeTemplate _codeTemplate;

		private Label labelName;
		private Label labelTemplate;
		private Label labelOutput;
		private TextBox textBoxName;
		private TextBox textBoxTemplate;
		private TextBox textBoxOutput;
		private Button buttonTemplate;
		private Button buttonOutput;
		private EnhancedPropertyGridControl propertyGrid;
		private Button buttonOk;
		private Button buttonCancel;

		public event EventHandler<PreSaveEventArgs> PreProjectSave;

		public AddOutput(CodeSmithProject project) : this(project, null)
		{
		}

		public AddOutput(string path) : this(CodeSmithProject.LoadFile(path), null)
		{
			_projectPath = path;
		}

		/// <summary>
		/// Changes the project's output propertySet in place.
		/// </summary>
		internal AddOutput(CodeSmithProject project, PropertySet propertySet)
		{
			InitializeComponent();
			_project = project;
			_propertySet = propertySet;

			if (propertySet != null)
			{
				this.Text = "Edit Output";
				this.textBoxName.Text = propertySet.Name;
				this.textBoxTemplate.Text = propertySet.Template;
				this.textBoxOutput.Text = propertySet.Output;
			}
		}

		public PropertySet CurrentPropertySet { get; private set; }

		/// <summary>
		/// Relative template and output paths are resolved against the project file's folder; an
		/// unsaved project with no FileName falls back to the process's current directory.
		/// </summary>
		private string ProjectDirectory
		{
			get { return string.IsNullOrEmpty(_project.FileName) ? Environment.CurrentDirectory : Path.GetDirectoryName(Path.GetFullPath(_project.FileName)); }
		}

		private void InitializeComponent()
		{
			this.labelName = new Label();
			this.labelTemplate = new Label();
			this.labelOutput = new Label();
			this.textBoxName = new TextBox();
			this.textBoxTemplate = new TextBox();
			this.textBoxOutput = new TextBox();
			this.buttonTemplate = new Button();
			this.buttonOutput = new Button();
			this.propertyGrid = new EnhancedPropertyGridControl();
			this.buttonOk = new Button();
			this.buttonCancel = new Button();
			this.SuspendLayout();
			this.labelName.Location = new System.Drawing.Point(8, 11);
			this.labelName.Size = new System.Drawing.Size(64, 16);
			this.labelName.Text = "Name:";
			this.labelTemplate.Location = new System.Drawing.Point(8, 35);
			this.labelTemplate.Size = new System.Drawing.Size(64, 16);
			this.labelTemplate.Text = "Template:";
			this.labelOutput.Location = new System.Drawing.Point(8, 59);
			this.labelOutput.Size = new System.Drawing.Size(64, 16);
			this.labelOutput.Text = "Output:";
			this.textBoxName.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxName.Location = new System.Drawing.Point(72, 8);
			this.textBoxName.Size = new System.Drawing.Size(312, 20);
			this.textBoxTemplate.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxTemplate.Location = new System.Drawing.Point(72, 32);
			this.textBoxTemplate.Size = new System.Drawing.Size(284, 20);
			this.textBoxTemplate.Leave += new EventHandler(this.textBoxTemplate_Leave);
			this.buttonTemplate.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonTemplate.Location = new System.Drawing.Point(360, 31);
			this.buttonTemplate.Size = new System.Drawing.Size(24, 22);
			this.buttonTemplate.Text = "...";
			this.buttonTemplate.Click += new EventHandler(this.buttonTemplate_Click);
			this.textBoxOutput.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxOutput.Location = new System.Drawing.Point(72, 56);
			this.textBoxOutput.Size = new System.Drawing.Size(284, 20);
			this.buttonOutput.Anchor = AnchorStyles.Top | AnchorStyles.Right;
			this.buttonOutput.Location = new System.Drawing.Point(360, 55);
			this.buttonOutput.Size = new System.Drawing.Size(24, 22);
			this.buttonOutput.Text = "...";
			this.buttonOutput.Click += new EventHandler(this.buttonOutput_Click);
			this.propertyGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.propertyGrid.Location = new System.Drawing.Point(8, 84);
			this.propertyGrid.Size = new System.Drawing.Size(376, 300);
			this.buttonOk.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonOk.Location = new System.Drawing.Point(228, 392);
			this.buttonOk.Text = "&OK";
			this.buttonOk.Click += new EventHandler(this.buttonOk_Click);
			this.buttonCancel.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(309, 392);
			this.buttonCancel.Text = "&Cancel";
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(392, 424);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.labelName, this.labelTemplate, this.labelOutput, this.textBoxName, this.textBoxTemplate, this.buttonTemplate, this.textBoxOutput, this.buttonOutput, this.propertyGrid, this.buttonOk, this.buttonCancel });
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Add Output";
			this.Load += new EventHandler(this.AddOutput_Load);
			this.ResumeLayout(false);
		}

		private void AddOutput_Load(object sender, EventArgs e)
		{
			LoadTemplate();
		}

		/// <summary>
		/// Compiles the template named (relative to the project) and shows its properties, with
		/// the values of the output being changed.
		/// </summary>
		private void LoadTemplate()
		{
			// Cleared first so an empty or failed load leaves no stale template for OK or for the
			// Leave check.
			_codeTemplate = null;
			this.propertyGrid.SelectedObject = null;
			if (this.textBoxTemplate.Text.Trim().Length == 0)
				return;

			this.Cursor = Cursors.WaitCursor;
			try
			{
				// Path.Combine keeps an absolute second path unchanged, so a relative entry such
				// as "t\a.cst" under C:\Proj becomes C:\Proj\t\a.cst, while the full path from the
				// browse dialog is used as it is.
				CodeTemplateCompiler compiler = new CodeTemplateCompiler(Path.Combine(ProjectDirectory, this.textBoxTemplate.Text));
				StringWriter errors = new StringWriter();
				compiler.CompilerOutputWriter = errors;
				compiler.Compile();

				if (compiler.Errors.HasErrors)
				{
					ErrorDialog.Show(this, "The template does not compile.", errors.ToString());
					return;
				}

				// The edited output's saved values are applied, with the project folder, only
				// after a successful compile and before the grid shows the template.
				_codeTemplate = compiler.CreateInstance();
				if (_propertySet != null)
					_codeTemplate.RestorePropertiesFromPropertySet(_propertySet, ProjectDirectory);
				this.propertyGrid.SelectedObject = _codeTemplate;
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

		private void textBoxTemplate_Leave(object sender, EventArgs e)
		{
			// Recompiles only when nothing is loaded or the text names another file; the
			// comparison ignores case, so changing "A.cst" to "a.cst" keeps the compiled template
			// and its grid edits.
			if (_codeTemplate == null || string.Compare(_codeTemplate.CodeTemplateInfo.FullPath, Path.Combine(ProjectDirectory, this.textBoxTemplate.Text), true) != 0)
				LoadTemplate();
		}

		private void buttonTemplate_Click(object sender, EventArgs e)
		{
			OpenFileDialog dialog = new OpenFileDialog();
			dialog.Filter = "CodeSmith Template (*.cst)|*.cst|All files (*.*)|*.*";
			dialog.InitialDirectory = ProjectDirectory;
			if (dialog.ShowDialog(this) != DialogResult.OK)
				return;

			this.textBoxTemplate.Text = dialog.FileName;
			LoadTemplate();
		}

		private void buttonOutput_Click(object sender, EventArgs e)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.InitialDirectory = ProjectDirectory;
			dialog.FileName = this.textBoxOutput.Text;
			if (dialog.ShowDialog(this) == DialogResult.OK)
				this.textBoxOutput.Text = dialog.FileName;
		}

		private void buttonOk_Click(object sender, EventArgs e)
		{
			if (this.textBoxTemplate.Text.Trim().Length == 0 || this.textBoxOutput.Text.Trim().Length == 0)
			{
				MessageBox.Show(this, "An output needs a template and an output file.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
				return;
			}

			PropertySet propertySet = _codeTemplate != null ? _codeTemplate.SavePropertiesToPropertySet() : PropertySet.CreateInstance();
			// Without a compiled template to take them from, a changed output keeps its own values.
			if (_codeTemplate == null && _propertySet != null)
				propertySet.Properties = _propertySet.Properties;
			propertySet.Name = this.textBoxName.Text;
			propertySet.Template = this.textBoxTemplate.Text;
			propertySet.Output = this.textBoxOutput.Text;
			// The Enabled flag, which the list's check box sets, is carried over, and the new set
			// takes the old one's index, so list order is kept.
			if (_propertySet != null)
			{
				propertySet.Enabled = _propertySet.Enabled;
				_project.PropertySets[_project.PropertySets.IndexOf(_propertySet)] = propertySet;
			}

			CurrentPropertySet = propertySet;

			if (_projectPath != null)
			{
				_project.PropertySets.Add(propertySet);
				PreSaveEventArgs args = new PreSaveEventArgs(_projectPath);
				// A handler may set Cancel to leave the file unwritten; the form still closes with
				// OK, and the set stays in the in-memory project.
				if (PreProjectSave != null)
					PreProjectSave(this, args);
				if (!args.Cancel)
					_project.SaveFile(_projectPath);
			}

			this.DialogResult = DialogResult.OK;
			this.Close();
		}
	}
}
