/*
 * Runs a project's generation in the background as soon as the form appears. Progress goes to the
 * bar, messages to the log and errors to the list. The Close button stays disabled until the
 * generator reports completion, and then the title tells success or failure.
 */
using System;
using System.Windows.Forms;
using CodeSmith.Engine;

namespace CodeSmith.Gui
{
	/// <summary>
	/// Generates the outputs of a project file as it shows, with the progress, the generator's
	/// messages and the errors.
	/// </summary>
	public class ProjectProgress : Form
	{
		private readonly string _projectPath;
		private readonly ProjectCodeGenerator _generator;

		private ProgressBar progressBar;
		private TextBox textBoxLog;
		private ListBox listBoxErrors;
		private Button buttonClose;

		public ProjectProgress(string projectPath)
		{
			_generator = new ProjectCodeGenerator();
			InitializeComponent();
			_projectPath = projectPath;
			this.Text = "Generating " + System.IO.Path.GetFileName(projectPath);
		}

		private void InitializeComponent()
		{
			this.progressBar = new ProgressBar();
			this.textBoxLog = new TextBox();
			this.listBoxErrors = new ListBox();
			this.buttonClose = new Button();
			this.SuspendLayout();
			this.progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			this.progressBar.Location = new System.Drawing.Point(8, 8);
			this.progressBar.Size = new System.Drawing.Size(464, 20);
			this.textBoxLog.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.textBoxLog.Location = new System.Drawing.Point(8, 36);
			this.textBoxLog.Multiline = true;
			this.textBoxLog.ReadOnly = true;
			this.textBoxLog.ScrollBars = ScrollBars.Both;
			this.textBoxLog.Size = new System.Drawing.Size(464, 180);
			this.textBoxLog.WordWrap = false;
			this.listBoxErrors.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			this.listBoxErrors.HorizontalScrollbar = true;
			this.listBoxErrors.Location = new System.Drawing.Point(8, 224);
			this.listBoxErrors.Size = new System.Drawing.Size(464, 80);
			this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
			this.buttonClose.DialogResult = DialogResult.Cancel;
			// Close too: shown by Application.Run, a button's DialogResult closes nothing.
			this.buttonClose.Click += (sender, e) => this.Close();
			this.buttonClose.Enabled = false;
			this.buttonClose.Location = new System.Drawing.Point(397, 312);
			this.buttonClose.Text = "&Close";
			this.CancelButton = this.buttonClose;
			this.ClientSize = new System.Drawing.Size(480, 344);
			this.Controls.AddRange(new System.Windows.Forms.Control[] { this.progressBar, this.textBoxLog, this.listBoxErrors, this.buttonClose });
			this.StartPosition = FormStartPosition.CenterScreen;
			this.Shown += new EventHandler(this.ProjectProgress_Shown);
			this.ResumeLayout(false);
		}

		/// <summary>
		/// The generator runs on its own thread; its events are shown on this form's.
		/// </summary>
		private void ProjectProgress_Shown(object sender, EventArgs e)
		{
			// Handlers are attached before the run starts, so no early event is lost; BeginInvoke
			// posts each update to the form's thread without blocking the generator.
			_generator.Progress += delegate(object s, GeneratorProgressEventArgs a)
			{
				BeginInvoke(new MethodInvoker(delegate
				{
					// The maximum is at least 1 and the value is clamped to it, as ProgressBar
					// rejects a value above its maximum: Total 0 gives maximum 1 and value 0, and
					// Complete 7 of Total 5 shows 5.
					this.progressBar.Maximum = Math.Max(a.Total, 1);
					this.progressBar.Value = Math.Min(a.Complete, this.progressBar.Maximum);
				}));
			};
			_generator.OutputString += delegate(object s, MessageEventArgs a)
			{
				BeginInvoke(new MethodInvoker(delegate { this.textBoxLog.AppendText(a.Message + Environment.NewLine); }));
			};
			_generator.GeneratorError += delegate(object s, GeneratorErrorEventArgs a)
			{
				BeginInvoke(new MethodInvoker(delegate { this.listBoxErrors.Items.Add(a.ToString()); }));
			};
			_generator.GeneratorComplete += delegate(object s, GeneratorCompleteEventArgs a)
			{
				BeginInvoke(new MethodInvoker(delegate
				{
					if (a.Error != null)
						this.listBoxErrors.Items.Add(a.Error.Message);
					this.Text = (a.Result ? "Generated " : "Generation failed: ") + System.IO.Path.GetFileName(_projectPath);
					this.buttonClose.Enabled = true;
				}));
			};
			_generator.GenerateCodeAsync(_projectPath);
		}
	}
}
