/*
 * A modal dialog that asks for a line number between 1 and LineCount. The caller sets LineCount,
 * and optionally LineNumber, before showing it. On OK the caller reads LineNumber, which clamps
 * the typed value into range. A form-level KeyPress filter limits the box to digits and Backspace.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CodeSmith.Gui
{
	public class GoToLineDialog : Form
	{
		private Button buttonCancel;
		private Button buttonOk;
		private Label label1;
		private TextBox textBoxLine;
		private System.ComponentModel.Container components = null;

		#region Constructors

		public GoToLineDialog(int lineCount)
		{
			InitializeComponent();

			LineCount = lineCount;
		}

		#endregion Constructors

		#region Properties

		public int LineNumber
		{
			#region Get

			get
			{
				// Empty text makes Convert.ToInt32 throw a FormatException; MaxLength 9 keeps any
				// digit string within int range, e.g. 999999999.
				int lineNumber = Convert.ToInt32(this.textBoxLine.Text);

				// Fix line number if it is invalid
				if(lineNumber < 1) {
					lineNumber = 1;
				}
				if(lineNumber > this.LineCount) {
					lineNumber = this.LineCount;
				}

				return lineNumber;
			}

			#endregion Get

			#region Set

			set
			{
				this.textBoxLine.Text = value.ToString();
				this.textBoxLine.SelectAll();
			}

			#endregion Set
		}

		public int LineCount
		{
			#region Get

			get
			{
				return _lineCount;
			}

			#endregion Get

			#region Set

			set
			{
				// Negative counts become 1, and the label shows the range, e.g. 250 gives "Enter
				// Line Number (1 - 250):".
				_lineCount = (value >= 0) ? value : 1;
				this.label1.Text = "Enter Line Number (1 - " + _lineCount.ToString() + "):";
			}

			#endregion Set
		}

		#endregion Properties
		
		#region Base Class Overrides

		protected override void Dispose(bool disposing)
		{
			if(disposing && components != null)
				components.Dispose();
		
			base.Dispose(disposing);
		}

		#endregion Base Class Overrides

		#region Windows Form Designer Generated Code

		private void InitializeComponent()
		{
			this.buttonCancel = new Button();
			this.buttonOk = new Button();
			this.label1 = new Label();
			this.textBoxLine = new TextBox();
			this.SuspendLayout();
			// 
			// buttonCancel
			// 
			this.buttonCancel.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
			this.buttonCancel.DialogResult = DialogResult.Cancel;
			this.buttonCancel.Location = new System.Drawing.Point(149, 65);
			this.buttonCancel.Name = "buttonCancel";
			this.buttonCancel.TabIndex = 2;
			this.buttonCancel.Text = "&Cancel";
			// 
			// buttonOk
			// 
			this.buttonOk.Anchor = (AnchorStyles)(AnchorStyles.Bottom | AnchorStyles.Right);
			this.buttonOk.DialogResult = DialogResult.OK;
			this.buttonOk.Location = new System.Drawing.Point(66, 65);
			this.buttonOk.Name = "buttonOk";
			this.buttonOk.TabIndex = 1;
			this.buttonOk.Text = "&OK";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(11, 13);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(106, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = "Enter Line Number:";
			// 
			// textBoxLine
			// 
			this.textBoxLine.Anchor = (AnchorStyles)(AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right);
			this.textBoxLine.Location = new System.Drawing.Point(14, 31);
			this.textBoxLine.MaxLength = 9;
			this.textBoxLine.Name = "textBoxLine";
			this.textBoxLine.Size = new System.Drawing.Size(203, 20);
			this.textBoxLine.TabIndex = 0;
			this.textBoxLine.Text = "";
			// 
			// GoToLineDialog
			// 
			this.AcceptButton = this.buttonOk;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.buttonCancel;
			this.ClientSize = new System.Drawing.Size(232, 96);
			this.Controls.Add(this.textBoxLine);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.buttonOk);
			this.Controls.Add(this.buttonCancel);
			this.FormBorderStyle = FormBorderStyle.FixedSingle;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GoToLineDialog";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "GoToLine";
			this.KeyPress += new KeyPressEventHandler(this.GoToLineDialog_KeyPress);
			this.ResumeLayout(false);

		}
		#endregion

		private void GoToLineDialog_KeyPress(object sender, KeyPressEventArgs e)
		{
			Keys keyCode = (Keys)e.KeyChar;

			// KeyPreview lets the form see keys before the text box does, and marking any other
			// character handled drops it.
			if(!Char.IsNumber(e.KeyChar) && keyCode != Keys.Back)
				e.Handled = true;
		}

		#region Fields

		private int _lineCount = 0;

		#endregion Fields
	}
}
