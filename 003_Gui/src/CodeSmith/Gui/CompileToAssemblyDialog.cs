/*
 * Modal dialog that collects an assembly file path, a namespace and a type name. The three text
 * boxes are public, so the caller reads them after ShowDialog returns. The OK and Cancel buttons
 * set the DialogResult and are the accept and cancel buttons, which means Enter and Escape close
 * the form.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace CodeSmith.Gui
{
	public class CompileToAssemblyDialog : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Button _okButton;
		public System.Windows.Forms.TextBox NamespaceTextBox;
		public System.Windows.Forms.TextBox TypeNameTextBox;
		private System.Windows.Forms.Label label3;
		public System.Windows.Forms.TextBox AssemblyNameTextBox;
		private System.Windows.Forms.Button _browseButton;
		private System.Windows.Forms.Button _cancelButton;
		private System.Windows.Forms.SaveFileDialog _saveFileDialog;

	
		/// <summary>
		/// Holds designer components and is released in Dispose.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public CompileToAssemblyDialog() : base()
		{
			InitializeComponent();
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if( components != null )
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		private void InitializeComponent()
		{
			this.NamespaceTextBox = new System.Windows.Forms.TextBox();
			this.TypeNameTextBox = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.label2 = new System.Windows.Forms.Label();
			this._cancelButton = new System.Windows.Forms.Button();
			this._okButton = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.AssemblyNameTextBox = new System.Windows.Forms.TextBox();
			this._browseButton = new System.Windows.Forms.Button();
			this._saveFileDialog = new System.Windows.Forms.SaveFileDialog();
			base.SuspendLayout();
			// 
			// NamespaceTextBox
			// 
			this.NamespaceTextBox.Location = new System.Drawing.Point(104, 32);
			this.NamespaceTextBox.Name = StringDecryptor.Decrypt("ᒷᓊᓖᓎᓜᓙᓊᓌᓎᒽᓎᓡᓝᒫᓘᓡ");
			this.NamespaceTextBox.Size = new System.Drawing.Size(234, 20);
			this.NamespaceTextBox.TabIndex = 2;
			this.NamespaceTextBox.Text = StringDecryptor.Decrypt("");
			// 
			// TypeNameTextBox
			// 
			this.TypeNameTextBox.Location = new System.Drawing.Point(104, 56);
			this.TypeNameTextBox.Name = StringDecryptor.Decrypt("ᒽᓢᓙᓎᒷᓊᓖᓎᒽᓎᓡᓝᒫᓘᓡ");
			this.TypeNameTextBox.TabIndex = 3;
			this.TypeNameTextBox.Text = StringDecryptor.Decrypt("");
			// 
			// label1
			// 
			this.label1.Location = new System.Drawing.Point(8, 35);
			this.label1.Name = StringDecryptor.Decrypt("ᓕᓊᓋᓎᓕᒚ");
			this.label1.Size = new System.Drawing.Size(96, 16);
			this.label1.TabIndex = 2;
			this.label1.Text = StringDecryptor.Decrypt("ᒷᓊᓖᓎᓜᓙᓊᓌᓎᒣ");
			// 
			// label2
			// 
			this.label2.Location = new System.Drawing.Point(8, 59);
			this.label2.Name = StringDecryptor.Decrypt("ᓕᓊᓋᓎᓕᒛ");
			this.label2.Size = new System.Drawing.Size(96, 16);
			this.label2.TabIndex = 3;
			this.label2.Text = StringDecryptor.Decrypt("ᒽᓢᓙᓎᒉᒷᓊᓖᓎᒣ");
			// 
			// _cancelButton
			// 
			this._cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this._cancelButton.Location = new System.Drawing.Point(264, 89);
			this._cancelButton.Name = StringDecryptor.Decrypt("ᒬᓊᓗᓌᓎᓕᒭᓒᓊᓕᓘᓐᒫᓞᓝᓝᓘᓗ");
			this._cancelButton.TabIndex = 5;
			this._cancelButton.Text = StringDecryptor.Decrypt("ᒬᓊᓗᓌᓎᓕ");
			// 
			// _okButton
			// 
			this._okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this._okButton.Location = new System.Drawing.Point(184, 89);
			this._okButton.Name = StringDecryptor.Decrypt("ᒸᒴᒫᓞᓝᓝᓘᓗ");
			this._okButton.TabIndex = 4;
			this._okButton.Text = StringDecryptor.Decrypt("ᒸᒴ");
			// 
			// label3
			// 
			this.label3.Location = new System.Drawing.Point(8, 11);
			this.label3.Name = StringDecryptor.Decrypt("ᓕᓊᓋᓎᓕᒜ");
			this.label3.Size = new System.Drawing.Size(96, 16);
			this.label3.TabIndex = 8;
			this.label3.Text = StringDecryptor.Decrypt("ᒪᓜᓜᓎᓖᓋᓕᓢᒉᒷᓊᓖᓎᒣ");
			// 
			// AssemblyNameTextBox
			// 
			this.AssemblyNameTextBox.Location = new System.Drawing.Point(104, 8);
			this.AssemblyNameTextBox.Name = StringDecryptor.Decrypt("ᒪᓜᓜᓎᓖᓋᓕᓢᒷᓊᓖᓎᒽᓎᓡᓝᒫᓘᓡ");
			this.AssemblyNameTextBox.Size = new System.Drawing.Size(208, 20);
			this.AssemblyNameTextBox.TabIndex = 0;
			this.AssemblyNameTextBox.Text = StringDecryptor.Decrypt("");
			// 
			// _browseButton
			// 
			this._browseButton.Location = new System.Drawing.Point(315, 7);
			this._browseButton.Name = StringDecryptor.Decrypt("ᒼᓊᓟᓎᒪᓜᒫᓞᓝᓝᓘᓗ");
			this._browseButton.Size = new System.Drawing.Size(23, 21);
			this._browseButton.TabIndex = 1;
			this._browseButton.Text = StringDecryptor.Decrypt("ᒗᒗᒗ");
			this._browseButton.Click += new System.EventHandler(this.OnBrowseAssemblyName);
			// 
			// _saveFileDialog
			// 
			this._saveFileDialog.DefaultExt = StringDecryptor.Decrypt("ᓍᓕᓕ");
			this._saveFileDialog.Filter = StringDecryptor.Decrypt("ᒪᓜᓜᓎᓖᓋᓕᓢᒉᒯᓒᓕᓎᓜᓥᒓᒗᓍᓕᓕ");
            base.AcceptButton = this._okButton;
            base.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			base.CancelButton = this._cancelButton;
			base.ClientSize = new System.Drawing.Size(346, 121);
			base.Controls.Add(this._browseButton);
			base.Controls.Add(this.AssemblyNameTextBox);
			base.Controls.Add(this.TypeNameTextBox);
			base.Controls.Add(this.NamespaceTextBox);
			base.Controls.Add(this.label3);
			base.Controls.Add(this._okButton);
			base.Controls.Add(this._cancelButton);
			base.Controls.Add(this.label2);
			base.Controls.Add(this.label1);
			base.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = StringDecryptor.Decrypt("ᒬᓘᓖᓙᓒᓕᓎᒽᓘᒪᓜᓜᓎᓖᓋᓕᓢᒭᓒᓊᓕᓘᓐ");
			base.ShowInTaskbar = false;
			base.StartPosition = FormStartPosition.CenterParent;
			this.Text = StringDecryptor.Decrypt("ᒬᓘᓖᓙᓒᓕᓎᒉᒽᓘᒉᒪᓜᓜᓎᓖᓋᓕᓢ");
			base.ResumeLayout(false);

		}
		#endregion


		/// <summary>
		/// Opens the save dialog owned by this form and copies the chosen path only on OK;
		/// cancelling leaves the current text unchanged.
		/// </summary>
		private void OnBrowseAssemblyName( object sender, EventArgs e )
		{
			DialogResult result = _saveFileDialog.ShowDialog( this );

			if( result == DialogResult.OK )
			{
				this.AssemblyNameTextBox.Text = _saveFileDialog.FileName;
			}	
		}
	}
}
