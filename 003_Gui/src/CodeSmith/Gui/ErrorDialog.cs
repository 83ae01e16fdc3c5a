/*
 * Error window that shows a message beside an icon and has a button that expands the form to
 * reveal a read-only details box. The details text is stored at construction and copied into the
 * box on first expansion. The resize handler keeps the collapsed form at a fixed height and sizes
 * the box when it is open. The static Show helpers build the dialog, and with no owner they centre
 * it on screen, put it in the taskbar and keep it topmost before showing it modally.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.Resources;

namespace CodeSmith.Gui
{
	public class ErrorDialog : Form
	{
		private Button button1;
		private TextBox textBox2;
		private Button button2;
		private bool detailsOpen = false;
		private PictureBox pictureBox1;
		private TextBox txtExceptionText;
		private string details;

		public ErrorDialog(string title, string errorMessage, string details)
		{
			InitializeComponent();

			// A null or empty title keeps the caption set in InitializeComponent.
			if (title != null && title.Length > 0)
			{
				this.Text = title;
			}

			// A missing message is replaced by fixed text, so the message area is never blank.
			if (errorMessage == null || errorMessage.Length == 0)
			{
				errorMessage = StringDecryptor.Decrypt("ᒷᓘᒉᓎᓛᓛᓘᓛᒉᓖᓎᓜᓜᓊᓐᓎᒉᓊᓟᓊᓒᓕᓊᓋᓕᓎ") ;
			}

			txtExceptionText.Text = errorMessage;
			this.details = details;
		}

	#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			ResourceManager resources = new System.Resources.ResourceManager(typeof(CodeSmith.Gui.ErrorDialog));
			this.button2 = new System.Windows.Forms.Button();
			this.button1 = new System.Windows.Forms.Button();
			this.textBox2 = new System.Windows.Forms.TextBox();
			this.pictureBox1 = new System.Windows.Forms.PictureBox();
			this.txtExceptionText = new System.Windows.Forms.TextBox();
			base.SuspendLayout();
			this.button2.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.button2.Location = new System.Drawing.Point(282, 96);
			this.button2.Name = StringDecryptor.Decrypt("ᒸᒴᒫᓞᓝᓝᓘᓗ");
			this.button2.TabIndex = 0;
			this.button2.Text = StringDecryptor.Decrypt("ᒸᒴ");
			this.button2.Click += new EventHandler(this.button2_Click);
			this.button1.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right);
			this.button1.Location = new System.Drawing.Point(362, 96);
			this.button1.Name = StringDecryptor.Decrypt("ᓈᓍᓎᓝᓊᓒᓕᓜᒫᓞᓝᓝᓘᓗ");
			this.button1.TabIndex = 1;
			this.button1.Text = StringDecryptor.Decrypt("ᒭᓎᓝᓊᓒᓕᓜᒉᒧᒧ");
			this.button1.Click += new EventHandler(this.button1_Click);
			this.textBox2.Anchor = (System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.textBox2.Location = new System.Drawing.Point(8, 48);
			this.textBox2.Multiline = true;
			this.textBox2.Name = StringDecryptor.Decrypt("ᓈᓍᓎᓝᓊᓒᓕᓜᒽᓎᓡᓝᒫᓘᓡ");
			this.textBox2.ReadOnly = true;
			this.textBox2.ScrollBars = ScrollBars.Both;
			this.textBox2.Size = new System.Drawing.Size(428, 24);
			this.textBox2.TabIndex = 7;
			this.textBox2.TabStop = false;
			this.textBox2.Text = StringDecryptor.Decrypt("");
			this.textBox2.Visible = false;
			this.textBox2.WordWrap = false;
			this.pictureBox1.Image = (Image)resources.GetObject(StringDecryptor.Decrypt("ᓙᓒᓌᓝᓞᓛᓎᒫᓘᓡᒚᒗᒲᓖᓊᓐᓎ"));
			this.pictureBox1.Location = new System.Drawing.Point(8, 8);
			this.pictureBox1.Name = StringDecryptor.Decrypt("ᓙᓒᓌᓝᓞᓛᓎᒫᓘᓡᒚ");
			this.pictureBox1.Size = new System.Drawing.Size(32, 32);
			this.pictureBox1.TabIndex = 8;
			this.pictureBox1.TabStop = false;
			this.txtExceptionText.Anchor = (System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right);
			this.txtExceptionText.BackColor = SystemColors.Control;
			this.txtExceptionText.BorderStyle = BorderStyle.None;
			this.txtExceptionText.Location = new System.Drawing.Point(51, 8);
			this.txtExceptionText.Multiline = true;
			this.txtExceptionText.Name = StringDecryptor.Decrypt("ᓈᓎᓛᓛᓘᓛᒶᓎᓜᓜᓊᓐᓎᒽᓎᓡᓝᒫᓘᓡ");
			this.txtExceptionText.ReadOnly = true;
			this.txtExceptionText.ScrollBars = ScrollBars.Both;
			this.txtExceptionText.Size = new System.Drawing.Size(386, 80);
			this.txtExceptionText.TabIndex = 0;
			this.txtExceptionText.TabStop = false;
			this.txtExceptionText.Text = StringDecryptor.Decrypt("");
			base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			base.ClientSize = new System.Drawing.Size(444, 126);
			base.Controls.Add(this.textBox2);
			base.Controls.Add(this.txtExceptionText);
			base.Controls.Add(this.pictureBox1);
			base.Controls.Add(this.button1);
			base.Controls.Add(this.button2);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = StringDecryptor.Decrypt("ᒮᓛᓛᓘᓛᒭᓒᓊᓕᓘᓐ");
			base.ShowInTaskbar = false;
			base.SizeGripStyle = SizeGripStyle.Hide;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑ");
			base.Resize += new EventHandler(this.ErrorDialog_Resize);
			base.ResumeLayout(false);
		}
	#endregion

		#region Event Handler

		private void button2_Click(Object sender, EventArgs e)
		{
			DialogResult = DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Toggles between a collapsed height of 152 and an expanded height of 392, keeping the
		/// current width. When open, the box height is the form height minus 163: at 392 that gives
		/// 229.
		/// </summary>
		private void button1_Click(Object sender, EventArgs e)
		{
			// Toggle the details text box that shows the details of the exception
			Size size;

			if (detailsOpen == true)
			{
				// Shrink the form
				size = this.Size;
				this.detailsOpen = false;
				this.Size = new System.Drawing.Size(size.Width,152);
				this.button1.Text = StringDecryptor.Decrypt("ᒭᓎᓝᓊᓒᓕᓜᒉᒧᒧ");
				this.textBox2.Visible = false;
				this.textBox2.Top = 128;
				this.textBox2.Height = this.Height - 163;

			}
			else
			{
				// Expand the form
				size = this.Size;
				this.detailsOpen = true;
				this.Size = new System.Drawing.Size(size.Width,392);
				this.button1.Text = StringDecryptor.Decrypt("ᒭᓎᓝᓊᓒᓕᓜᒉᒥᒥ");
				this.textBox2.Visible = true;

				// The details are copied only when the box is empty, so they are assigned on the
				// first expansion only.
				if (this.textBox2.Text.Length == 0)
					this.textBox2.Text = details;
			}
		}

		/// <summary>
		/// When collapsed, any resize is snapped back to height 152, so only the width can change.
		/// When open, the box follows the form height: a 500-pixel form gives a 337-pixel box.
		/// </summary>
		private void ErrorDialog_Resize(object sender, EventArgs e)
		{
			this.textBox2.Top = 128;

			if (detailsOpen == true)
				this.textBox2.Height = this.Height - 163;
			else
			{
				Size size = this.Size;
				this.Size = new System.Drawing.Size(size.Width,152);
			}
		}

	#endregion
	// Begin Helper Methods 

		public static DialogResult Show(System.Windows.Forms.IWin32Window owner, Exception e)
		{		
			// The details come from the exception's ToString, which includes its type, message and
			// stack trace.
			ErrorDialog ed = new ErrorDialog(StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑ"), e.Message, e.ToString());		
			
			// With no owner there is no parent to centre on or stay above.
			if (owner == null)
			{
				ed.StartPosition = FormStartPosition.CenterScreen;
				ed.ShowInTaskbar = true;
				ed.TopMost = true;
			}

			return ed.ShowDialog(owner);		
		}

		public static DialogResult Show(System.Windows.Forms.IWin32Window owner, string errorMessage, string details)
		{		
			ErrorDialog ed = new ErrorDialog(StringDecryptor.Decrypt("ᒬᓘᓍᓎᒼᓖᓒᓝᓑ"),errorMessage, details);	
			
			if (owner == null)
			{
				ed.StartPosition = FormStartPosition.CenterScreen;
				ed.ShowInTaskbar = true;
				ed.TopMost = true;
			}
			
			return ed.ShowDialog(owner);
		}
	
		public static DialogResult Show(System.Windows.Forms.IWin32Window owner, string title, string errorMessage, string details)
		{	
			ErrorDialog ed = new ErrorDialog(title, errorMessage, details);		
			
			if (owner == null)
			{
				ed.StartPosition = FormStartPosition.CenterScreen;
				ed.ShowInTaskbar = true;
				ed.TopMost = true;
			}

			return ed.ShowDialog(owner);
		}
	}
}
