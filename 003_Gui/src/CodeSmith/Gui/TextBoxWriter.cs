/*
 * A TextWriter that appends everything written to a TextBox by concatenating onto its Text. String
 * writes and line ends scroll the box to the bottom and pump pending messages so it repaints.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CodeSmith.Gui
{
	public class TextBoxWriter : TextWriter
	{
		#region Properties

		protected TextBox _textBox;

		#endregion

		#region Constructors

		public TextBoxWriter(TextBox textBox) : this(textBox, true)
		{
			
		}

		public TextBoxWriter(TextBox textBox, bool appendText) : base()
		{
			_textBox = textBox;

			// Passing false clears any existing text before writing starts.
			if (!appendText)
				_textBox.Text = "";
			
		}

		#endregion

		#region Overrides Methods

		public override void Write(char value)
		{
			// Single-character writes do not scroll. Scrolling happens in the string and WriteLine
			// overloads.
			_textBox.Text += value;
		}

		public override void Write(string value)
		{
			_textBox.Text += value;
			
			ScrollToEnd();
		}

		public override void WriteLine()
		{
			// The base class emits NewLine through the overridden writes, and the box is scrolled
			// afterwards.
			base.WriteLine ();
			
			ScrollToEnd();
		}

		public override void WriteLine(char value)
		{
			_textBox.Text += value;
			
			WriteLine();
		}

		public override void WriteLine(string value)
		{
			_textBox.Text += value;

			WriteLine();
		}

		public override System.Text.Encoding Encoding
		{
			get
			{
				return new System.Text.UnicodeEncoding();
			}
		}

		#endregion

		#region Scroll

		public readonly uint EM_LINESCROLL = 0x00B6;
		public readonly uint EM_GETFIRSTVISIBLELINE = 0x00CE;
		public readonly uint EM_GETLINECOUNT = 0x00BA;

		[DllImport("user32.dll")]
		public static extern int SendMessage(IntPtr hWnd, uint Msg, uint wParam, uint lparam);

		public void ScrollToEnd()
		{
			int first = SendMessage(_textBox.Handle, EM_GETFIRSTVISIBLELINE, 0, 0);
			int count = SendMessage(_textBox.Handle, EM_GETLINECOUNT, 0, 0);
			// Scrolls by the line count minus the first visible line minus 2. For example, first
			// 10 and count 50 scroll 38 lines down.
			SendMessage(_textBox.Handle, EM_LINESCROLL, 0, (uint)(count - first - 2));
			Application.DoEvents();
		}

		#endregion
	}
}
