using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Text;
using System.ComponentModel;
using System.Security.Permissions;
using System.Windows.Forms;
using System.Collections;

using App.Imaging;

namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// Inherits from Control.
	/// </summary>
	[System.Serializable]
	internal class PromptMaskedEdit : Control
	{
		#region Private Variables

		private char _defaultPromptChar = 'X';
				
		private bool _beepOnError = true;

		private Bitmap			_back;
		private IntPtr			_backBrush;

		private StringBuilder	_output;
		private EditTextBox	_textBox;
		private Color			_backFadeColor;
		private string			_prompt;
		private Font			_promptFont;
		private Color			_promptColor;
		private string			_mask;
		private string			_displayMask;
		private MaskPosition[]	_parsedMask;
		private Color			_maskColor;
		private bool			_hideMaskOnleave = false;
		private bool			_allowSpace = false;

		#endregion

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the PromptMaskedEdit class.
		/// </summary>
		public PromptMaskedEdit()
		{
			_textBox = new EditTextBox(this);
			_textBox.Dock = DockStyle.Fill;
			// Height starts at the text box's preferred height, which SetBoundsCore also enforces.
			Height = _textBox.PreferredHeight;

			AttachTextBoxResizeEvent();

			Controls.Add(_textBox);

			SetStyle(ControlStyles.ResizeRedraw				| 
				ControlStyles.SupportsTransparentBackColor	| 
				ControlStyles.AllPaintingInWmPaint, true);
			BackColor = SystemColors.Window;
		}

		#endregion

		#region Dispose

		protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
			if (_back != null) 
			{
				_back.Dispose();
			}
			SafeNativeMethods.DeleteObject(_backBrush);
		}


        #endregion

        #region Properties

        #region Appearance

        /// <summary>
        /// Indicates the text that should be visible on a control with no mask. <see cref="Control.Text"/> is taken to mean the value, even when no mask is present.
        /// </summary>
        public override string Text
		{
			get	
			{
				return _textBox.Text;
			}
			set 
			{
				if (value == null) 
				{
					value = String.Empty;
				}

				// If we have a mask then handle it the mask way
				// If we don’t have a mask then pass it up to the parent handler
				if (_mask != null && _mask.Length != 0) 
				{	
					// The value is copied in first, so positions it already fills can be
					// overwritten in place by SetInvalidPositions.
					_output.Length = 0;
					_output.Append(value);
					if (value == null) 
					{
						value = String.Empty;
					}
					int newPos;
					// A value that does not fit the mask throws instead of being cut short. With
					// mask #####\-####, "123456789" becomes "12345-6789", while ten digits fail.
					if (!TryFillText(_output, value, 0, out newPos)) 
					{
						throw new System.ArgumentOutOfRangeException("Text", value, null);
					}
					SetInvalidPositions(_output, value, 0);
					_textBox.Text = _output.ToString();		
					_textBox.SelectionLength = 0;
					_textBox.SelectionStart = _textBox.Text.Length;

					InvalidateAll();
					// The undo snapshot is cleared so undo cannot bring back text from before this
					// assignment.
					_textBox.ClearSavedText();
				} 
				else 
				{
					_textBox.Text = value;
				}
			}
		}

		/// <summary>
		/// Indicates the prompt used to fill in unentered mask positions.
		/// </summary>
		[Category("Appearance")]
		public string Prompt 
		{
			get	
			{
				return _prompt;
			}
			set 
			{
				_prompt = value;
				InvalidateAll();
			}
		}

		/// <summary>
		/// Indicates the font used to display the prompt.
		/// </summary>
		[Category("Appearance")]
		public Font PromptFont 
		{
			get 
			{
				// The order is: own font, then the parent's font, then the ambient font from the
				// site, and finally the control's Font.
				Font f;

				// Get the control's font, and defer to ambient font only if control's font not set.
				f = _promptFont;
				if (f != null)
					return f;

				// Get the inherited font and use that
				f = (Parent != null) ? Parent.Font : null;
				if (f != null)
					return f;

				if (base.Site != null) 
				{
					AmbientProperties	ap;

					ap = base.Site.GetService(typeof(AmbientProperties)) as AmbientProperties;
					if ((ap != null) && (ap.Font != null))
						return ap.Font;
				}


				return Font;
			}
			set 
			{
				_promptFont = value;
				InvalidateAll();
			}
		}

		private void ResetPromptFont() 
		{
			_promptFont = null;
			InvalidateAll();
		}	

		private bool ShouldSerializePromptFont() 
		{
			return(_promptFont != null);
		}

		/// <summary>
		/// Indicates the color that prompt characters should be drawn in. <see cref="Color.Empty"/> indicates <see cref="ForeColor"/> with 50% alpha.
		/// </summary>
		[Category("Appearance"), Description("The PromptColor value.")]
		public Color PromptColor 
		{
			get	
			{
				return _promptColor;
			}
			set 
			{
				_promptColor = value;
				InvalidateAll();
			}
		}


		private bool ShouldSerializePromptColor() 
		{
			return _promptColor != Color.Empty;
		}

		private void ResetPromptColor() 
		{
			_promptColor = Color.Empty;
			InvalidateAll();
		}

		#endregion

		#region Masking

        /// <summary>
        /// Indicates the template for making sure that only valid characters are entered. 
        /// </summary>
        /// <remarks>
        ///  <table width="100%">
        ///		<tr><th><para>Mask Pattern</para></th><th><para>Explanation</para></th></tr>
        ///		<tr><td><para>\</para></td><td><para>The next character is taken as a literal character.</para></td></tr>
        ///		<tr><td><para>&amp;</para></td><td><para>The next character is used as the prompt character.</para></td></tr>
        ///		<tr><td><para>#</para></td><td><para>A digit is required in this position.</para></td></tr>
        ///		<tr><td><para>.</para></td><td><para>A digit, '+', '-' or '.' is acceptable.</para></td></tr>
        ///		<tr><td><para>X</para></td><td><para>A letter or digit is required in this position, converted to upper case.</para></td></tr>
        ///		<tr><td><para>x</para></td><td><para>A letter or digit is allowed in this position.</para></td></tr>
        ///		<tr><td><para>?</para></td><td><para>Any character is allowed in this position, converted to upper case.</para></td></tr>
        ///		<tr><td><para>*</para></td><td><para>Any character is allowed in this position.</para></td></tr>
        ///	 </table>
        /// </remarks>
        /// <example>
        /// <para>Zip code mask:</para>
        /// <para><c>String mask = "#####\\-####";</c></para>
        /// <para>Telephone mask:</para>
        /// <para><c>String mask = "\\(###\\)###-####";</c></para>
        /// </example>
        [Category("Appearance")]
		public string Mask 
		{
			get	
			{
				return _mask;
			}
			set 
			{
				// A blank or whitespace-only mask counts as no mask.
				if (value != null && value.Trim().Length == 0) 
				{
					value = null;
				}

				_mask = value;
				// A non-empty mask always parses, so the mask only falls back to null for a null
				// or blank value.
				if (value != null && ParseMask(value)) 
				{
					if (_output == null) 
					{
						// The builder is created once, sized for the first mask; later masks reuse
						// it.
						_output = new StringBuilder(_parsedMask.Length);
					}
				} 
				else 
				{
					_parsedMask = null;
					_displayMask = null;
					_mask = null;
				}
				InvalidateAll();
			}
		}

		/// <summary>
		/// Indicates the maximum length needed to display the mask.
		/// </summary>
		[Browsable(false)]
		public int MaskLength 
		{
			get	
			{
				if (_parsedMask != null) 
				{				
					return _parsedMask.Length;
				} 
				else 
				{
					// With no mask there is no length limit.
					return (Int32.MaxValue);
				}
			}
		}

		/// <summary>
		/// Indicates the default prompt character to use for <see cref="Mask"/>.
		/// </summary>
		[DefaultValue('X'), NotifyParentProperty(true), Category("Appearance"), Description("The character to display to indicate a value is needed.")]
		public char DefaultPromptCharacter 
		{
			get	
			{
				return _defaultPromptChar;
			}
			set 
			{
				_defaultPromptChar = value;
				if (_mask != null) 
				{
					// Reparsing rebuilds the display string, since positions without an explicit
					// '&' take the default prompt.
					ParseMask(_mask);
				}
				InvalidateAll();
			}
		}
		

		/// <summary>
		/// Indicates the color for mask characters.
		/// </summary>
		[Category("Appearance"), Description("The MaskColor value.")]
		public Color MaskColor 
		{
			get	
			{
				return _maskColor;
			}
			set 
			{
				_maskColor = value;
				InvalidateAll();
			}
		}

		private bool ShouldSerializeMaskColor() 
		{
			return _maskColor != Color.Empty;
		}

		private void ResetMaskColor() 
		{
			_maskColor = Color.Empty;
			InvalidateAll();
		}


		/// <summary>
		/// Indicates if the <see cref="Mask"/> should be hidden when control is not focused.
		/// </summary>
		[DefaultValue(false), Category("Behavior")]
		public bool HideMaskOnLeave
		{
			get	
			{
				return _hideMaskOnleave;
			}
			set 
			{
				_hideMaskOnleave = value;
				InvalidateAll();
			}
		}


		#endregion

		#region Text

		/// <summary>
		/// Indicates the zero-based character position where a selection starts. 
		/// </summary>

		[Browsable(false)]
		public int SelectionStart 
		{
			get	
			{
				return _textBox.SelectionStart;
			}
			set 
			{
				_textBox.SelectionStart = value;
			}
		}

		private bool ShouldSerializeSelectionStart() 
		{
			return false;
		}


		/// <summary>
		/// Indicates the number of characters to be selected.
		/// </summary>
		[Browsable(false)]
		public int SelectionLength 
		{
			get	
			{
				return _textBox.SelectionLength;
			}
			set 
			{
				_textBox.SelectionLength = value;
			}
		}

		private bool ShouldSerializeSelectionLength() 
		{
			return false;
		}

		/// <summary>
		/// Indicates the value that's really in <see cref="Control.Text"/>, which may or may not be the selected portion.
		/// </summary>
		[Browsable(false)]
		public string SelectedText 
		{
			get	
			{
				return _textBox.SelectedText;
			}
			set 
			{
				if (_mask != null && _mask.Length != 0) 
				{
					_textBox.TryReplaceSelection(value);							
				} 
				else 
				{
					_textBox.SelectedText = value;
				}
				// Both the text box's own undo and the saved undo text are cleared after a
				// programmatic change.
				_textBox.ClearUndo();
				_textBox.ClearSavedText();
			}
		}

		private bool ShouldSerializeSelectedText() 
		{
			return false;
		}

		#endregion

		#region Behavior

		/// <summary>
		/// Indicates if the control is read-only.
		/// </summary>
		[DefaultValue(false), Category("Behavior")]
		public bool ReadOnly
		{
			get	
			{
				return _textBox.ReadOnly;
			}
			set 
			{
				_textBox.ReadOnly = value;
				InvalidateAll();
			}
		}

        /// <summary>
        /// Allows Space to be a valid character in all masked positions even if it is not specified by the mask
        /// </summary>
        [Category("Behavior"), DefaultValue(false), Description("Indicates if space characters are always accepted as valid characters.")]
        public bool AllowSpace
        {
            get
            {
                return _allowSpace;
            }

            set
            {
                _allowSpace = value;
            }
        }

        /// <summary>
        /// Indicates if an error beep should be played when an invalid character is entered
        /// </summary>
        [Category("Behavior"), DefaultValue(true), Description("Indicates if an audible alert should be played when an invalid operation is attempted.")]
        public bool BeepOnError
		{
			get	
			{
				return _beepOnError;
			}
			set 
			{
				_beepOnError = value;
			}
		}

		#endregion

		#region Misc
		/// <summary>
		/// Indicates the character to use for obscuring characters.
		/// </summary>
		[Category("Behavior")]
		public char PasswordChar
		{
			get	
			{
				return _textBox.PasswordChar;
			}
			set 
			{
				_textBox.PasswordChar = value;
				InvalidateAll();
			}
		}

		private void ResetPasswordChar() 
		{
			_textBox.PasswordChar = '\0';
			InvalidateAll();
		}	

		private bool ShouldSerializePasswordChar() 
		{
			return _textBox.PasswordChar != 0;
		}

		/// <summary>
		/// Indicates if the <see cref="PasswordChar"/> should be the system default.
		/// </summary>
		[DefaultValue(false), Category("Behavior")]
		public bool UseSystemPasswordChar 
		{
			get	
			{
				return _textBox.UseSystemPasswordChar;
			}
			set 
			{
				_textBox.UseSystemPasswordChar = value;
			}
		}
		
		/// <summary>
		/// Indicates the casing preferences.
		/// </summary>
		[DefaultValue(CharacterCasing.Normal), Category("Behavior")]
		public CharacterCasing CharacterCasing
		{
			get	
			{
				return _textBox.CharacterCasing;
			}
			set 
			{
				_textBox.CharacterCasing = value;
			}
		}

		#endregion

		#endregion

        #region Overrides

        #region Appearance

        /// <summary>
        /// Gets or sets the background color for the control.
        /// </summary>
        public override Color BackColor
		{
			get 
			{
				return base.BackColor;
			}
			set 
			{
				// Empty maps to the window color, so the background is never left unset.
				if (value == Color.Empty) 
				{
					value = SystemColors.Window;
				}

				base.BackColor = value;
			}
		}

		private void ResetBackColor() 
		{
			BackColor = SystemColors.Window;
			_textBox.BackColor = Color.Empty;
		}

		private bool ShouldSerializeBackColor() 
		{
			return BackColor != SystemColors.Window;
		}

		/// <summary>
		/// Gets or sets the foreground color (typically the color of the text) of the control.
		/// </summary>
		public override Color ForeColor 
		{
			get 
			{
				return base.ForeColor;
			}
			set 
			{
				if (value == Color.Empty) 
				{
					value = SystemColors.ControlText;
				}

				base.ForeColor = value;
				_textBox.ForeColor = value;
			}
		}

		private void ResetForeColor() 
		{
			ForeColor = SystemColors.ControlText;
			_textBox.ForeColor = Color.Empty;
		}


		private bool ShouldSerializeForeColor() 
		{
			return ForeColor != SystemColors.ControlText;
		}

		/// <summary>
		/// Indicates the color to use for the BackFade fill style.  The control's <see cref="Control.BackColor" /> indicates the start color.
		/// </summary>
		[NotifyParentProperty(true)]
		[Description("The BackFadeColor value.")]
		[Category("Appearance")]
		public Color BackFadeColor 
		{
			get	
			{
				return _backFadeColor;
			}
			set 
			{
				_backFadeColor = value;
				InvalidateAll();
			}
		}

		private bool ShouldSerializeBackFadeColor() 
		{
			return _backFadeColor != Color.Empty;
		}

		private void ResetBackFadeColor() 
		{
			_backFadeColor = Color.Empty;
			InvalidateAll();
		}

		/// <summary>
		/// Specifies the border style for the control.
		/// </summary>
		[NotifyParentProperty(true)]
		[Description("The BorderStyle value.")]
		[Category("Appearance")]
		public BorderStyle BorderStyle 
		{
			get	
			{
				return _textBox.BorderStyle;
			}
			set 
			{
				_textBox.BorderStyle = value;
				InvalidateAll();
			}
		}

		private bool ShouldSerializeBorderStyle() 
		{
			return _textBox.BorderStyle != BorderStyle.Fixed3D;
		}

		private void ResetBorderStyle() 
		{
			_textBox.BorderStyle = BorderStyle.Fixed3D;
			InvalidateAll();
		}

		#endregion
		
		#region Misc

		/// <summary>
		/// Gets the create parameters.
		/// </summary>
		protected override CreateParams CreateParams 
		{
			[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
			get 
			{
				CreateParams cp = base.CreateParams;
				cp.ClassName = null;
				return cp;
			}
		}

		/// <summary>
		/// Indicates the font of the text displayed by the control.
		/// </summary>
		public override Font Font
		{
			get 
			{
				return base.Font;
			}
			set 
			{
				base.Font = value;
				_textBox.Font = value;
			}
		}

		#endregion

		#region Behavior

		/// <summary>
		/// Processes Windows messages.
		/// </summary>
		[SecurityPermission(SecurityAction.LinkDemand, Flags=SecurityPermissionFlag.UnmanagedCode)]
		protected override void WndProc(ref Message m)
		{
			switch (m.Msg) 
			{
				// Focus given to this outer control goes straight to the inner text box.
				case 0x7: //WM_SETFOCUS
					_textBox.Focus();
					m.Result = (IntPtr)1;
					break;
				case 0x133: //WM_CTLCOLOREDIT
					// The inner edit control asks its parent for a background brush. Returning the
					// pattern brush built from the painted bitmap makes it show the same fade,
					// prompt and mask; mode 1 is the transparent background mode, so its text does
					// not paint an opaque background.
					if (_backBrush != IntPtr.Zero) 
					{
						SafeNativeMethods.SelectObject(m.WParam, _backBrush);
						SafeNativeMethods.SetBkMode(m.WParam, 1);
						m.Result = _backBrush;
					}
					else
					{
						base.WndProc(ref m);
					}
					break;
				default:
					base.WndProc(ref m);
					break;
			}
		}		

		/// <summary>
		/// Raises the <see cref="Resize"/> event.
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			// The bitmap and brush are sized to the control, so they are dropped here and rebuilt
			// on the next paint.
			base.OnResize (e);
			if (_back != null) 
			{
				_back.Dispose();
			}
			SafeNativeMethods.DeleteObject(_backBrush);
			_back = null;
		}

		/// <summary>
		/// Raises the GotFocus event.
		/// </summary>
		protected override void OnGotFocus(EventArgs e)
		{
			_textBox.Focus();
		}

		/// <summary>
		/// Performs the work of setting the specified bounds of this control.
		/// </summary>
		protected override void SetBoundsCore(int x, int y, int width, int height, BoundsSpecified specified)
		{
			// Height always follows the text box's preferred height; only the width can be set.
			height = _textBox.PreferredHeight;
			base.SetBoundsCore (x, y, width, height, specified);
		}

		/// <summary>
		/// Returns a string that represents the current object.
		/// </summary>
		public override string ToString() 
		{
			return _textBox.ToString();
		}

		#endregion

		#region Drawing

		/// <summary>
		/// Paints the background of the control.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs pevent) 
		{
			// If a layout hasn't occurred they can be zero
			if (Width <= 0 || Height <= 0) 
			{
				return;
			}

			// Only allocate the back bitmap once - or when it is resized.
			if (_back == null) 
			{
				_back = new Bitmap(Width, Height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
			}

			int workingOffset = 0;
			switch (_textBox.BorderStyle) 
			{
				case BorderStyle.None:
					workingOffset=0;
					break;
				case BorderStyle.FixedSingle:
					// A single-line border shifts the prompt text by one pixel.
					workingOffset=1;
					break;
				case BorderStyle.Fixed3D:
					workingOffset=0;
					break;
			}

			string value = _textBox.Text;

			using (Graphics g = Graphics.FromImage(_back)) 
			{
		
				// Setup a string formatter to use for the drawing text
				StringFormat format = new StringFormat(StringFormat.GenericTypographic);
				format.Trimming = StringTrimming.None;
				format.FormatFlags = StringFormatFlags.MeasureTrailingSpaces | StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
				
				// The base background is drawn into the bitmap instead of onto the screen, so
				// everything composed here ends up in one image.
				PaintEventArgs e = new PaintEventArgs(g, ClientRectangle);
				base.OnPaintBackground(e);

				// Apply the background fade if necessary - in its own using block for the brush
				if (BackFadeColor != Color.Transparent && BackFadeColor != Color.Empty) 
				{
					// The fade runs from transparent to BackFadeColor over the base background.
					using (LinearGradientBrush brush = new LinearGradientBrush(ClientRectangle, Color.Transparent, this.BackFadeColor, -90f, true)) 
					{
						g.FillRectangle(brush, ClientRectangle);
					} // using brush
				}

				// Insert prompt if necessary
				if (_prompt != null && _prompt.Length > 0 && value.Length == 0 && !_textBox.Focused) 
				{
					// The hint only shows while the box is empty and unfocused; otherwise the mask
					// placeholders are drawn.
					Color promptColor = _promptColor;
					if (promptColor == Color.Empty) 
					{
						// The default is the fore color at alpha 128 of 255, about half opaque.
						promptColor = Color.FromArgb(128, this.ForeColor);
					}

					using (Brush drawBrush = new SolidBrush(promptColor)) 
					{
						g.DrawString(_prompt, PromptFont, drawBrush, (float)workingOffset-1, (float)workingOffset+1);
					}
				} 
				else if (_mask != null && PasswordChar == 0) 
				{

					// Draw the mask
					if ((_textBox.Focused || !_hideMaskOnleave) && (value.Length < _mask.Length)) 
					{
						// Get the font and DC
						IntPtr hFont = this.Font.ToHfont();
						// Placeholders are drawn only when there is no password character, while
						// focused or with HideMaskOnLeave off, and only for positions not yet
						// typed.
						IntPtr hdc = g.GetHdc();
						if (hFont != new IntPtr(-1) && hdc != new IntPtr(-1)) 
						{							
							int textOffset = 1;
							int textOffsetY = 1;

							switch (BorderStyle) 
							{
								case BorderStyle.None:
									textOffset = 0;
									textOffsetY = 0;
									break;
								case BorderStyle.FixedSingle:
									textOffsetY++;
									textOffset++;
									break;
							}

							// The device context is filled with a pattern brush of the bitmap
							// painted so far, so the GDI text drawn next sits on the same
							// background.
							IntPtr hbrush = SafeNativeMethods.CreatePatternBrush(_back.GetHbitmap());
							if (hbrush != new IntPtr(-1)) 
							{
								// Construct a RECT structure from scratch so we don't have to pinvoke twice
								byte[] rect = new byte[16];
								// left is 0
								// top is 0
								Array.Copy(BitConverter.GetBytes(Width), 0, rect, 8, 4);
								// The bytes form a RECT of four 32-bit ints (left, top, right,
								// bottom); right and bottom, at offsets 8 and 12, take Width and
								// Height.
								Array.Copy(BitConverter.GetBytes(Height), 0, rect, 12, 4);

								SafeNativeMethods.FillRect(hdc, rect, hbrush);
								SafeNativeMethods.DeleteObject(hbrush);
							}

							Color maskColor = _maskColor;
							if (maskColor == Color.Empty) 
							{
								Color backColor = this.BackColor;
								Color foreColor = this.ForeColor;
								// The default mask color mixes four parts back color to one part
								// fore color; black text on white gives 204, 204, 204.
								maskColor = Color.FromArgb((backColor.R + backColor.R + backColor.R + backColor.R + foreColor.R) / 5,
									(backColor.B + backColor.B + backColor.B + backColor.B + foreColor.B) / 5,
									(backColor.G + backColor.G + backColor.G + backColor.G + foreColor.G) / 5);
							}
							// Win32 color values put blue in the high byte and red in the low
							// byte.
							SafeNativeMethods.SetTextColor(hdc, (int)maskColor.B << 16 | (int)maskColor.G << 8 | (int)maskColor.R);
							SafeNativeMethods.SelectObject(hdc, hFont);
							SafeNativeMethods.SetBkMode(hdc, 1);

							// Get the metrics on the value already entered
							byte[] size = new byte[8];
							SafeNativeMethods.GetTextExtentPoint32(hdc, value, value.Length, size);
							// The first four bytes of the size are the width of the entered text,
							// so the remaining placeholders start just after it.
							int cx = BitConverter.ToInt32(size, 0);
							// Draw the remaining portion of the mask
							SafeNativeMethods.TextOut(hdc, cx + textOffset, textOffsetY, _displayMask.Substring(value.Length), _displayMask.Length - value.Length);

							SafeNativeMethods.DeleteObject(hFont);
							g.ReleaseHdc(hdc);
						}
					}
				}
			}
			// The edit control's background brush is rebuilt from the finished bitmap on every
			// paint; the old handle is freed first.
			if (_backBrush != IntPtr.Zero) 
			{
				SafeNativeMethods.DeleteObject(_backBrush);
			}

			_backBrush = SafeNativeMethods.CreatePatternBrush(_back.GetHbitmap());

			pevent.Graphics.DrawImage(_back, 0, 0);
		}

		#endregion

		#endregion

		#region Methods

		/// <summary>
		/// Indicates of the text could be inserted.
		/// </summary>
		private bool Insert(StringBuilder output, string text, int startPosition, out int newPosition) 
		{
			// Inserts text at startPosition and shifts existing characters right. startPosition
			// must lie inside the mask; empty text succeeds with no change. newPosition ends on
			// the last position written, or where a failure was found.
			if (text == null) 
			{
				throw new ArgumentNullException("text");
			}

			newPosition = startPosition;

			if (startPosition < 0 || startPosition >= _parsedMask.Length) 
			{
				return false;
			}

			if (text.Length == 0) 
			{
				return true;
			}
            
			if (!TryFillText(output, text, startPosition, out newPosition)) 
			{
				return false;
			}

			int trimmedStart = FindNextPosition(output, startPosition, true);
			// True when an editable position between the insertion point and the end of the new
			// text already holds a character, meaning existing input has to move right.
			bool trimmed = FindUnmaskedPosition(output, trimmedStart, newPosition, true, SearchMode.EditableFilled) != -1;
			// Searching backward from the end finds the last editable position that already holds
			// a character; shifting stops there.
			int firstLiteralPosition = FindUnmaskedPosition(output, 0, output.Length, false, SearchMode.EditableFilled);

			// If you try to insert a trimmed value that doesn't fit, fail
			if (trimmed && newPosition == _parsedMask.Length - 1) 
			{
				// Existing input has nowhere to go when the new text already ends on the last mask
				// position, so the insert is refused and the position is reported past the end.
				newPosition = _parsedMask.Length;
				return false;
			}

			int length = FindNextPosition(output, newPosition + 1, true);
			if (trimmed) 
			{
				// Nothing moves until every character from the insertion point to the last filled
				// editable position has been checked against the position it would shift to, so a
				// rejected shift fails with the text untouched.
				bool reachedEnd = false;
				while (length != -1) 
				{
					if (output.Length > length) 
					{
						char c = output[trimmedStart];
						if (!TryAcceptChar(ref c, length))	// Has to be restricted
						{
							newPosition = length;
							return false;
						}
					}

					// If we've reached the end of the data entered (trimmed)
					if (trimmedStart == firstLiteralPosition) 
					{
						reachedEnd = true;
						break;
					}

					trimmedStart = FindNextPosition(output, trimmedStart + 1, true);
					length = FindNextPosition(output, length+1, true);
				}
				if (!reachedEnd)
				{
					// Running out of editable positions before every existing character was placed
					// means the shifted text would overflow the mask.
					newPosition = _parsedMask.Length;
					return false;
				}

				// Characters move from the back toward the insertion point, so each one is copied
				// before its old position is overwritten. SetInvalidPositions writes the new text
				// over the freed positions afterwards.
				for (;
					trimmedStart >= startPosition;
					trimmedStart = FindUnmaskedPosition(output, 0, trimmedStart - 1, false, SearchMode.EditableOnly))
				{
					if (!_parsedMask[trimmedStart].IsLiteral) 
					{	
						// Bring forward the next valid character or space
						if (output.Length > trimmedStart) 
						{
							SetCharInPosition(output, output[trimmedStart], length);
						} 

					}
					// Save room for the next char being inserted so we don't split the literals, and save to the next mask position for the one we just did
					length = FindUnmaskedPosition(output, 0, length - 1, false, SearchMode.EditableOnly);
				}
			}

			SetInvalidPositions(output, text, startPosition);
			return true;
		}

		/// <summary>
		/// Replaces the inclusive range startPosition..endPosition of output with text; empty text
		/// becomes a removal of that range.
		/// </summary>
		private bool Replace(StringBuilder output, string text, int startPosition, int endPosition, out int newPosition) 
		{
			if (output == null) 
			{
				throw new ArgumentNullException("output");
			}
			if (text == null) 
			{
				throw new ArgumentNullException("text");
			}

			// -1 means overwrite mode: the text is written over whatever is there, with no
			// shifting.
			if (endPosition == -1) 
			{
				if (!TryFillText(output, text, startPosition, out newPosition))
				{				
					return false;
				}
				SetInvalidPositions(output, text, startPosition);
				return true;
			}

			newPosition = startPosition;
			
			// endPosition may equal the mask length but not exceed it.
			if (endPosition > _parsedMask.Length) 
			{
				newPosition = endPosition;
				return false;
			}
			
			if (startPosition < 0 || startPosition > endPosition) 
			{
				return false;
			}

			if (text.Length == 0) 
			{
				return Remove(output, startPosition, endPosition, out newPosition, false);
			}
			
			if (!TryFillText(output, text, startPosition, out newPosition)) 
			{
				return false;
			}

			// A replacement shorter than the selection removes the rest of the selected positions,
			// pulling later characters left.
			if (newPosition < endPosition) 
			{
				if (!Remove(output, newPosition+1, endPosition, out endPosition, false)) 
				{
					newPosition = endPosition;
					return false;
				}
			} 
			else if (newPosition > endPosition) 
			{
				// The replacement is longer than the selection, so characters after it shift right
				// by the difference; as in Insert, all are validated first and then moved from the
				// back.
				int firstMask = FindUnmaskedPosition(output, 0, output.Length, false, SearchMode.EditableFilled);
				int maskStart = newPosition + 1;
				int textStart = endPosition + 1;

				while (firstMask != -1 && output.Length > textStart) 
				{
					textStart = FindNextPosition(output, textStart, true);
					maskStart = FindNextPosition(output, maskStart, true);

					if (maskStart == -1)
						break;

					char c = output[textStart];
					// Has to be restricted
					if (!TryAcceptChar(ref c, maskStart)) 
					{
						newPosition = maskStart;
						return false;
					}

					if (textStart == firstMask)
						break;

					textStart++;
					maskStart++;
				}

				if (firstMask > -1)
				{
					for (; 
						maskStart > newPosition;
						textStart = FindUnmaskedPosition(output, 0, textStart - 1, false, SearchMode.EditableOnly), 
						maskStart = FindUnmaskedPosition(output, 0, maskStart - 1, false, SearchMode.EditableOnly))
					{
						if (output.Length > textStart) 
						{
							SetCharInPosition(output, output[textStart], maskStart);
						}
					}
				}
			}
			SetInvalidPositions(output, text, startPosition);
			return true;
		}

		/// <summary>
		/// Removes the inclusive range and pulls later characters left onto the freed editable
		/// positions, each checked against its new position first. With atStart set, a removal that
		/// would move characters only runs that check and leaves output unchanged.
		/// </summary>
		private bool Remove(StringBuilder output, int startPosition, int endPosition, out int newPosition, bool atStart) 
		{
			if (output == null) 
			{
				throw new ArgumentNullException("output");
			}

			newPosition = startPosition;

			if (endPosition > _parsedMask.Length) 
			{
				newPosition = endPosition;
				return false;
			}

			if (startPosition < 0 || startPosition > endPosition) 
			{
				return false;
			}

			int firstMask = FindUnmaskedPosition(output, 0, output.Length, false, SearchMode.EditableFilled);
			int hasData = FindUnmaskedPosition(output, startPosition, endPosition, true, SearchMode.EditableOnly);
			// Later characters only need moving when the range holds an editable position before
			// the last filled one; otherwise the text past startPosition can simply be cut.
			if (hasData != -1 && hasData < firstMask) 
			{
				if (endPosition <= firstMask) 
				{
					int afterEndPosition = FindNextPosition(output, endPosition + 1, true);
					int afterEndStart = afterEndPosition;
					startPosition = hasData;

					while (afterEndPosition != -1) 
					{
						// If you are including a delimiter
						if (output.Length > afterEndPosition) 
						{
							char c = output[afterEndPosition];
							if (!TryAcceptChar(ref c, hasData))
							{
								newPosition = hasData;
								return false;
							}
						}

						if (afterEndPosition == firstMask) 
						{
							break;
						}

						afterEndPosition = FindNextPosition(output, afterEndPosition + 1, true);
						hasData = FindNextPosition(output, hasData + 1, true);
					}
					
					if (atStart) 
					{
						return true;
					}

					afterEndPosition = afterEndStart;
					hasData = startPosition;
					while (afterEndPosition >= 0)
					{
						if (output.Length <= afterEndPosition) 
						{
							break;
						}

						SetCharInPosition(output, output[afterEndPosition], hasData);

						if (afterEndPosition == firstMask) 
						{
							break;
						}
						afterEndPosition = FindNextPosition(output, afterEndPosition+1, true);
						hasData = FindNextPosition(output, hasData+1, true);
					}

					if (endPosition != firstMask) 
					{
						startPosition = hasData + 1;
					}

					// The text ends after the last character moved, and never beyond the last
					// filled position found before the move.
					output.Length = Math.Min(firstMask, startPosition);
					newPosition = output.Length;
				}


				if (startPosition <= endPosition) 
				{
					output.Length = Math.Min(output.Length, startPosition);
				}

				return true;
			} 
			else 
			{
				// This is the case where there are no mask elements to readjust for
				if (output.Length > startPosition) 
				{	
					// We pass in the firstMask since the mask is being removed, but still needs to be validated
					output.Remove(startPosition, Math.Min(endPosition, output.Length - startPosition));
					SetInvalidPositions(output, output.ToString(startPosition, output.Length - startPosition), startPosition);
					newPosition = FindNextPosition(output, endPosition, true);
				}
				return true;
			}
		}

		/// <summary>
		/// This brings the invalid character in stringBuilder up to the mask.
		/// </summary>
		private void SetInvalidPositions(StringBuilder stringBuilder, string text, int position) 
		{
			// Writes text into stringBuilder from position on. A character that does not fit where
			// it lands causes the literals up to the next editable position to be written first,
			// and the character goes after them. With mask #####\-#### and text "123456789", '6'
			// reaches the literal at 5, so '-' is written there and the result is "12345-6789".
			foreach (char c in text)
			{
				char newChar = c;
				if (!TryAcceptChar(ref newChar, position)) 
				{
					// Fill any delims up to the first editable character
					int target = FindNextPosition(stringBuilder, position, true);
					while (position < target) 
					{
						if (stringBuilder.Length > position) 
						{
							stringBuilder[position] = _parsedMask[position++].Character;
						} 
						else 
						{
							stringBuilder.Append(_parsedMask[position++].Character);
						}
					}
					// Then see if newChar is an delim after that
					TryAcceptChar(ref newChar, position);
				}
				if (stringBuilder.Length > position) 
				{
					stringBuilder[position] = newChar;
				} 
				else 
				{
					stringBuilder.Append(newChar);
				}
				position++;
			}
		}

		// Overwrite previous data with setChar, padding inserts
		private void SetCharInPosition(StringBuilder stringBuilder, char setChar, int position) 
		{
			// Inside the builder the character is overwritten in place; the acceptance check is
			// used only for its case change.
			if (stringBuilder.Length > position) 
			{
				TryAcceptChar(ref setChar, position);
				stringBuilder[position] = setChar;
				return;
			}

			// Past the end, the gap is padded with literals at literal positions and spaces at
			// editable ones. With mask ##\-##, builder "1", setChar '7' and position 4, the result
			// is "1 - 7".
			while (stringBuilder.Length < position) 
			{
				if (_parsedMask[stringBuilder.Length].IsLiteral) 
				{
					stringBuilder.Append(_parsedMask[stringBuilder.Length].Character);
				} 
				else 
				{
					stringBuilder.Append(' ');
				}
			}
			TryAcceptChar(ref setChar, position);
			stringBuilder.Append(setChar);
		}

		/// <summary>
		/// Find a mask position in the given direction
		/// </summary>
		private int FindUnmaskedPosition(StringBuilder stringBuilder, int startPosition, int endPosition, bool forward, SearchMode strict) 
		{
			// Both bounds are inclusive, and endPosition is clamped to the last mask position. -1
			// for either bound returns -1. With a null builder, the filled modes compare against
			// the text box's current length.
			if ((startPosition == -1)||(endPosition==-1))
				return -1;
			
			if (endPosition >= _parsedMask.Length)
			{
				endPosition = _parsedMask.Length - 1;
			}

			if (startPosition > endPosition) 
			{
				return -1;
			}

			int pos = forward ? startPosition : endPosition;
			while (pos <= endPosition && pos >= startPosition) 
			{
				switch (strict) 
				{
					case SearchMode.LiteralOnly:
						if (_parsedMask[pos].IsLiteral)
							return pos;
						break;
					case SearchMode.EditableOnly:
						if (!_parsedMask[pos].IsLiteral)
							return pos;
						break;
					case SearchMode.LiteralOrFilled:
						// Matches an editable position at or past the end of the current text.
						if (!_parsedMask[pos].IsLiteral && (stringBuilder == null ? _textBox.Text.Length : stringBuilder.Length) <= pos)
							return pos;
						break;
					case SearchMode.EditableFilled:
						// Matches an editable position that already holds a character.
						if (!_parsedMask[pos].IsLiteral && (stringBuilder == null ? _textBox.Text.Length : stringBuilder.Length) > pos) 
							return pos;
						break;
				}
				if (forward) 
				{
					pos++;
				} 
				else 
				{
					pos--;
				}
			}
			return -1;
		}

		/// <summary>
		/// Find the next editable mask position
		/// </summary>
		public int FindNextPosition(StringBuilder stringBuilder, int startPosition, bool forward) 
		{
			// The end bound is clamped, so this searches everything from startPosition on. With
			// forward false it returns the last editable position at or after startPosition, and
			// it returns -1 when there is none.
			return FindUnmaskedPosition(stringBuilder, startPosition, _parsedMask.Length, forward, SearchMode.EditableOnly);
		}

		/// <summary>
		/// Parse the given mask
		/// </summary>
		private bool ParseMask(string value) 
		{
			// Builds one MaskPosition per mask position, plus the display string of placeholders
			// and literals. '&' and '\' consume the following character and add no position of
			// their own. Mask #####\-#### gives 10 positions, shown as "XXXXX-XXXX" with prompt
			// 'X'; "&_###" gives 3 positions, shown as "___".
			if (value == null || value.Length == 0) 
			{
				return false;
			}
			
			ArrayList pos = new ArrayList();
			StringBuilder display = new StringBuilder(value.Length);
			char promptChar = _defaultPromptChar;
			bool wasMask;

			for (int i = 0 ; i < value.Length ; i++) 
			{
				wasMask = true;
				switch (value[i]) 
				{
					case '&':
						// The new prompt character applies only to positions that follow it; a
						// trailing '&' changes nothing.
						i++;
						if (i < value.Length) 
						{
							promptChar = value[i];
						}
						wasMask = false;
						break;
					case '#':
						pos.Add(new MaskPosition(value[i], false, CharacterCasing.Normal, AnyDigitDelegate));
						break;
					case '.':
						pos.Add(new MaskPosition(value[i], false, CharacterCasing.Normal, AnyDigitOrNumberCharacterDelegate));
						break;
					case 'X':
						pos.Add(new MaskPosition(value[i], false, CharacterCasing.Upper, AnyLetterOrDigitDelegate));
						break;
					case 'x':
						pos.Add(new MaskPosition(value[i], false, CharacterCasing.Normal, AnyLetterOrDigitDelegate));
						break;
					case '?':
						pos.Add(new MaskPosition(value[i], false, CharacterCasing.Upper, AnyCharacterDelegate));
						break;
					case '*':
						pos.Add(new MaskPosition(value[i], false, CharacterCasing.Normal, AnyCharacterDelegate));
						break;
					case '\\':
						i++;
						if (i < value.Length) 
						{
							pos.Add(new MaskPosition(value[i], true, CharacterCasing.Normal));
							display.Append(value[i]);
						}
						wasMask = false;
						break;
					default:
						// Any other character is a literal unless ParseMaskCharacter supplies a
						// validator. A validated position takes the case of the mask character as
						// its casing.
						PromptMaskedEdit.IsValidCharDelegate del = ParseMaskCharacter(value[i], i);
						if (del != null) 
						{
							pos.Add(new MaskPosition(value[i], false, char.IsUpper(value[i]) ? CharacterCasing.Upper : CharacterCasing.Normal, del));
						} 
						else 
						{
							pos.Add(new MaskPosition(value[i], true, CharacterCasing.Normal));
							display.Append(value[i]);
							wasMask = false;
						}
						break;
				}
				if (wasMask)
					display.Append(promptChar);
			}
			_parsedMask = pos.ToArray(typeof(MaskPosition)) as MaskPosition[];
			_displayMask = display.ToString();
			return true;
		}

        private static bool IsLetterOrDigitChar(ref char c, CharacterCasing casing)
        {
            if (!char.IsLetterOrDigit(c))
            {
                return false;
            }
            switch (casing)
            {
                case CharacterCasing.Lower:
                    c = char.ToLower(c);
                    break;

                case CharacterCasing.Upper:
                    c = char.ToUpper(c);
                    break;
            }
            return true;
        }

        private static bool IsAnyChar(ref char c, CharacterCasing casing)
        {
            switch (casing)
            {
                case CharacterCasing.Lower:
                    c = char.ToLower(c);
                    break;

                case CharacterCasing.Upper:
                    c = char.ToUpper(c);
                    break;
            }
            return true;
        }

        private static bool IsDigitChar(ref char c, CharacterCasing casing)
        {
            // char.IsDigit accepts any Unicode decimal digit, not only 0-9; casing has no effect
            // here.
            return char.IsDigit(c);
        }

        private static bool IsDigitOrNumberChar(ref char c, CharacterCasing casing)
        {
            if (char.IsDigit(c))
            {
                return true;
            }
            switch (c)
            {
                case '+':
                case '-':
                case '.':
                    return true;
            }
            return false;
        }

		/// <summary>
		/// Indicates is a character is valid for the given mask position.
		/// </summary>
		protected bool TryAcceptChar(ref char c, int position) 
		{
			// Checks c against the mask position and may rewrite c in place to the position's
			// casing. Positions past the end always reject.
			if (position >= _parsedMask.Length) 
			{
				return false;
			}

			MaskPosition posInfo = _parsedMask[position];
			if (posInfo.IsLiteral) 
			{
				// Literal matches ignore case. c is folded to the case of the literal and takes
				// that form if it then matches; a non-letter literal must match exactly.
				char newC;
				if (Char.IsUpper(posInfo.Character)) 
				{
					newC = Char.ToUpper(c);
					if (newC == posInfo.Character) 
					{
						c = newC; 
						return true;
					}
				} 
				else 
				{
					newC = Char.ToLower(c);
					if (newC == posInfo.Character) 
					{
						c = newC; 
						return true;
					}
				}
				return false;
			}

			// AllowSpace lets a space into any editable position before its validator runs, so a
			// space passes even '#'.
			if (_allowSpace && c == ' ') 
			{
				return true;
			}
			if (posInfo.Validator != null) 
			{
				return posInfo.Validator(ref c, posInfo.Casing);
			}
			// Reached only for a position built without a validator.
			return (posInfo.Character == c);
		}
		
		/// <summary>
		/// Indicates if a mask position is static - or if it's writable.
		/// </summary>
		protected bool IsLiteralPosition(int position) 
		{
			if (position >= _parsedMask.Length) 
			{
				return false;
			}
			return _parsedMask[position].IsLiteral;
		}

		/// <summary>
		/// Checks that the text fits the mask from the start position on, skipping literal positions.
		/// </summary>
		public bool TryFillText(StringBuilder output, string text, int startPosition, out int newPosition) 
		{
			// Checks text against the mask from startPosition without writing to output. A
			// character that meets a literal it does not match skips to the next editable
			// position. On success newPosition is the index of the last character placed, or
			// startPosition for empty text. It fails when text runs past the mask or a character
			// is rejected.
			newPosition = startPosition;
			if (text != null && text.Length > 0) 
			{
				foreach (char c in text)
				{
					if (newPosition >= _parsedMask.Length) 
					{
						return false;
					}
					char newC = c;
					if (IsLiteralPosition(newPosition) && !TryAcceptChar(ref newC, newPosition)) 
					{
						if (output == null) 
						{
							// A scratch builder gives the search something to read when the caller
							// passed none.
							output = new StringBuilder(startPosition);
							output.Append(' ', startPosition);
							output.Append(text);
						}
						newPosition = FindNextPosition(output, newPosition, true);
						if (newPosition == -1) 
						{
							newPosition = _parsedMask.Length;
							return false;
						}
					}
					if (!TryAcceptChar(ref newC, newPosition)) 
					{
						return false;
					}
					newPosition++;
				}
				newPosition--;
			}
			return true;
		}

		/// <summary>
		/// Returns the validator for a custom mask character, or null to treat the character as a literal.
		/// </summary>
		internal virtual PromptMaskedEdit.IsValidCharDelegate ParseMaskCharacter(char c, int i) 
		{
			return null;
		}

		#endregion

		#region ctrPromptMaskEdittextbox

		/// <summary>
		/// Inheirits from TextBox.
		/// </summary>
		sealed class EditTextBox : TextBox 
		{
			#region Fields

			PromptMaskedEdit _maskedEdit;
			bool _lastInsert;
			int _lastEntry;

			bool _lockValue = true;
			bool _valueIsLocked = true;

			#endregion

			#region Constructors

			/// <summary>
			/// Initializes a new instance of the EditTextBox class.
			/// </summary>
			public EditTextBox(PromptMaskedEdit edit) 
			{
				_maskedEdit = edit;
			}

			#endregion

			/// <summary>
			/// Masks the given input text.
			/// </summary>
			bool DoMask(char input, int selStart, int selLength, bool userInput) 
			{
				// Applies one typed character to a copy of the text. A selection is replaced;
				// userInput, the Insert-key toggle passed from OnKeyPress, makes the character
				// overwrite; otherwise it is inserted and later characters shift right. Returns
				// false, with Text unchanged, when the character does not fit.
				_lastEntry = selStart;
				if (selStart >= _maskedEdit._parsedMask.Length) 
				{
					return false;
				}

				_maskedEdit._output.Length = 0;
				_maskedEdit._output.Append(Text);
				if (selLength > 0) 
				{
					int saveNewPosition = selStart + selLength - 1;
					if (!_maskedEdit.Replace(_maskedEdit._output, input.ToString(), selStart, saveNewPosition, out _lastEntry)) 
					{
						return false;
					}
				} 
				else if (userInput) 
				{
					if (!_maskedEdit.Replace(_maskedEdit._output, input.ToString(), selStart, -1, out _lastEntry)) 
					{
						return false;
					}
				} 
				else 
				{
					if (!_maskedEdit.Insert(_maskedEdit._output, input.ToString(), selStart, out _lastEntry)) 
					{
						return false;
					}
				}

				// Keep going if it's invalid and the last position was static
				if ((_lastEntry+1 == _maskedEdit._output.Length)) 
				{
					// When the character landed at the end of the text, the literals after it are
					// appended so the caret moves past them. With mask ###\-##, the third digit
					// gives "123-" and _lastEntry ends at 4.
					_lastEntry++;
					while (_lastEntry < _maskedEdit._parsedMask.Length)
					{
						if (!_maskedEdit._parsedMask[_lastEntry].IsLiteral) 
						{
							break;
						}
						_maskedEdit._output.Append(_maskedEdit._parsedMask[_lastEntry++].Character);
					}
				}

				// After a Delete has unlocked the value, the first typed character takes an undo
				// snapshot; otherwise typing takes none.
				if (!_valueIsLocked) 
				{
					OurSetText(_maskedEdit._output.ToString(), false);
				} 
				else 
				{
					Text = _maskedEdit._output.ToString();
				}

				// Reset the flag
				_valueIsLocked = true;
				return true;
			}
			
			#region Input / Key Handling
			
			/// <summary>
			/// Processes key down events.
			/// </summary>
			protected override void OnKeyDown(KeyEventArgs e)
			{
				base.OnKeyDown (e);

				if (_maskedEdit._mask != null && _maskedEdit._mask.Length != 0) 
				{
					Keys key = e.KeyCode;

					if (key == Keys.Return || key == Keys.Escape)
					{
						// Return and Escape also produce a key press; clearing the lock makes
						// OnKeyPress let that one through without masking.
						_lockValue = false;
					}

					// Handle an Insert keypress
					if (key == Keys.Insert && e.Modifiers == Keys.None)
					{
						// Insert switches between inserting with a shift and overwriting.
						_lastInsert = !_lastInsert; // Toggle the insert value
						return;
					}


					// map Ctrl+H to backspace
					if (e.Control) 
					{
						// Ctrl+H acts as Backspace. Other Ctrl+letter keys are left alone, and
						// OnKeyPress skips the control character their key press produces.
						if (char.IsLetter((char)key)) 
						{
							if (key == Keys.H) 
							{
								key = Keys.Back;
							} 
							else 
							{
								_lockValue = false;
								return;
							}
						}
					}

					if (key == Keys.Delete || key == Keys.Back) 
					{
						if (!ReadOnly) 
						{
							int selectionStart = SelectionStart;
							int selectionLength = SelectionLength;
							switch (e.Modifiers) 
							{
								case Keys.Shift:
									// Shift-delete is the same as backspace so map the keystroke
									if (key == Keys.Delete) 
									{
										key = Keys.Back;
									}
									break;
								case Keys.Control:
									if (selectionLength == 0)
									{
										if (key == Keys.Delete) 
										{
											// Ctrl+Delete removes from the caret to the end of the
											// mask.
											selectionLength = _maskedEdit._parsedMask.Length - selectionStart;
										} 
										else 
										{									
											// Ctrl+Backspace removes from the start through the
											// position under the caret, or everything when the
											// caret is at the end of the mask. With the caret at
											// 3, this gives start 0 and length 4.
											selectionLength = (selectionStart == _maskedEdit._parsedMask.Length) ? selectionStart : selectionStart + 1;
											selectionStart = 0;
										}
									}
									break;
							}

							// The locked value has been handled then reset the flag
							if (!_lockValue) 
							{
								_lockValue = true;
							}
							if(!Delete(key, selectionStart, selectionLength, false)) 
							{
								Beep();
							}							

							// The native text box must not delete as well, or the masked text
							// would fall out of line with the mask.
							e.SuppressKeyPress = true;
						}
					}	
				}
			}
			
			/// <summary>
			/// Raises the KeyPress event.
			/// </summary>
			protected override void OnKeyPress(KeyPressEventArgs e)
			{
				base.OnKeyPress (e);

				if (_maskedEdit._mask != null && _maskedEdit._mask.Length != 0) 
				{
					if (!_lockValue) 
					{
						// Swallows the one key press that OnKeyDown passed through.
						_lockValue = true;
						return;
					}
					if (!ReadOnly) 
					{
						int selectionStart = SelectionStart;
						int selectionLength = SelectionLength;

						if (DoMask(e.KeyChar, selectionStart, selectionLength, _lastInsert)) 
						{
							SelectionStart = _lastEntry + 1;
							if (selectionLength > 0) 
							{
								SelectionLength = 0;
							}
						} 
						else 
						{
							Beep();
						}

						// The key press is marked handled even when the character is rejected, so
						// invalid input never reaches the text box.
						e.Handled = true;
						_maskedEdit.InvalidateAll();
					}				
				}
			}

			/// <summary>
			/// Determines whether the key is an input key.
			/// </summary>
			protected override bool IsInputKey(Keys keyData)
			{
				// Return is not an input key, so it reaches the form's dialog key handling, such
				// as an accept button.
				if ((keyData & Keys.KeyCode) == Keys.Return)
				{
					return false;
				}
				else
				{
					return base.IsInputKey (keyData);
				}
			}

			/// <summary>
			/// Raises the <see cref="TextChanged"/> event.
			/// </summary>
			protected override void OnTextChanged(EventArgs e) 
			{
				base.OnTextChanged (e);
				// Forwarding lets listeners on the outer control see every change to the inner
				// text.
				_maskedEdit.OnTextChanged(e);
			}

			/// <summary>
			/// Processes a command key.
			/// </summary>
			protected override bool ProcessCmdKey(ref Message m, Keys keyData)
			{
				bool handled = base.ProcessCmdKey (ref m, keyData);
				// Ctrl+A selects all only when the base did not already handle it.
				if (!handled && keyData == (Keys.A|Keys.Control)) 
				{
					SelectAll();
					handled = true;
				}
				return handled;
			}

			/// <summary>
			/// Raises the GotFocus event.
			/// </summary>
			protected override void OnGotFocus(EventArgs e)
			{
				base.OnGotFocus (e);
				// The text on entering the box becomes the first undo state.
				SaveTextState();
				_maskedEdit.InvalidateAll();
			}

			/// <summary>
			/// Raises the LostFocus event.
			/// </summary>
			protected override void OnLostFocus(EventArgs e)
			{
				base.OnLostFocus (e);
				_maskedEdit.InvalidateAll();
			}

			/// <summary>
			/// Processes Windows messages.
			/// </summary>
			protected override void WndProc(ref Message m)
			{
				if (_maskedEdit._mask != null) 
				{
					switch (m.Msg) 
					{
						// With a mask, these edit messages are dropped.
						case 0xB7: //EM_SCROLLCARET
						case 0xC5: //EM_LIMITTEXT
							return;
						case 0x300: //WM_CUT
							// Cut copies first, then deletes through the mask so literals and
							// later characters stay aligned; a read-only box beeps.
							if (!ReadOnly && Copy()) 
							{
								if (!Cut()) 
								{
									Beep();
								}
								return;
							}
							Beep();
							return;
						case 0x301: //WM_COPY
							Copy();
							return;
						case 0x302: //WM_PASTE
							if (!Paste()) 
							{
								Beep();
							}
							return;
						case 0x303: //WM_CLEAR
							if (!Cut()) 
							{
								Beep();
							}
							return;
						case 0xC7: //EM_UNDO
						case 0x304: //WM_UNDO
							// Undo swaps in the saved text and selection. Because OurSetText saves
							// the current text first, a second undo brings it back.
							OurSetText(_oldEntries, true);
							return;
					}
				}
				base.WndProc(ref m);
			}

			/// <summary>
			/// Removes the selection, or one character for Backspace or Delete, through the mask
			/// and places the caret on the next editable position. Returns false when a character
			/// would end up where the mask rejects it.
			/// </summary>
			bool Delete(Keys key, int selectionStart, int selectionLength, bool atStart) 
			{
				_lastEntry = selectionStart;

				_maskedEdit._output.Length = 0;
				_maskedEdit._output.Append(Text);
				int saveNewPosition;

				// If the character is backspace
				if (selectionLength == 0) 
				{
					if (key == Keys.Back) 
					{
						if (selectionStart == 0) 
						{
							// Backspace at the very start does nothing but still counts as
							// success, so there is no beep.
							return true;
						}

						saveNewPosition = _maskedEdit.FindUnmaskedPosition(_maskedEdit._output, 0, selectionStart - 1, false, PromptMaskedEdit.SearchMode.EditableOnly);// Find the previous char
						if (saveNewPosition == -1) 
						{
							// Only literals lie before the caret, so the range is widened to start
							// at 0.
							selectionLength += (selectionStart + 1);
							selectionStart = 0;
						} 
						else 
						{
							selectionStart = saveNewPosition;
							if (selectionStart == 0) 
							{
								// The previous editable position is 0; a length of 2 makes the
								// range cover positions 0 and 1.
								selectionLength = 2;
							}
						}
					} 
					else 
					{	// If the character is delete
						if (selectionStart + selectionLength == _maskedEdit._parsedMask.Length) 
						{
							// Delete at the end of the mask has nothing to remove.
							return true;
						}
					}
				}

				// The end position is inclusive; with no selection it is the start itself.
				int endPosition = selectionLength > 0 ? selectionStart + selectionLength - 1 : selectionStart;

				if (_maskedEdit.Remove(_maskedEdit._output, selectionStart, endPosition, out saveNewPosition, false)) 
				{
					if (_maskedEdit._output.ToString() != Text) 
					{
						// The first change in a run of deletes takes an undo snapshot and unlocks
						// the value, so the deletes that follow share that snapshot; atStart
						// always takes one.
						if (_valueIsLocked || atStart)
						{
							OurSetText(_maskedEdit._output.ToString(), false);
							_valueIsLocked = false;
						} 
						else 
						{
							Text = _maskedEdit._output.ToString();
						}
						_lastEntry = selectionStart;
					} 
					else 
					{
						if (selectionLength > 0) 
						{
							_lastEntry = saveNewPosition;
						} 
						else if (key == Keys.Delete) 
						{
							_lastEntry = _maskedEdit.FindNextPosition(_maskedEdit._output, selectionStart, true);
						} 
						else if (key == Keys.Back) 
						{
							_lastEntry = _maskedEdit.FindUnmaskedPosition(_maskedEdit._output, 0, selectionStart, false, PromptMaskedEdit.SearchMode.EditableOnly);
						}
					}
					if (_lastEntry == -1) 
					{
						_lastEntry = _maskedEdit.FindNextPosition(_maskedEdit._output, selectionStart, true);
					}

					if (_lastEntry != -1) 
					{
						int nextEntryPosition = _maskedEdit.FindNextPosition(_maskedEdit._output, _lastEntry, true);
						if (nextEntryPosition == -1) 
						{
							Select(_lastEntry, 0);
						} 
						else 
						{
							Select(nextEntryPosition, 0);
						}
					}

					_maskedEdit.InvalidateAll();
					return true;
				}
				return false;
			}

			#endregion

			#region Paste / Drop

			/// <summary>
			/// Replaces the selection with text trimmed of surrounding whitespace. Null or blank
			/// text deletes the selection instead. Returns false when the text does not fit.
			/// </summary>
			internal bool TryReplaceSelection(string text) 
			{
				int selStart = SelectionStart;
				int selLength = SelectionLength;

				try 
				{
					if (text != null) 
					{
						text = text.Trim();
					}
					if (text != null && text.Length != 0) 
					{
						// Try to replace
						_maskedEdit._output.Length = 0;
						_maskedEdit._output.Append(Text);
						int saveNewPosition;
						if (!_maskedEdit.Replace(_maskedEdit._output, text, selStart, selStart+selLength, out saveNewPosition)) 
						{
							return false;
						}
						OurSetText(_maskedEdit._output.ToString(), false);
						Text = _maskedEdit._output.ToString();
						// The caret goes to the editable position after the last one written, or
						// to 0 when none is left.
						this.SelectionStart = Math.Max(0, _maskedEdit.FindNextPosition(_maskedEdit._output, saveNewPosition+1, true));
						this.SelectionLength = 0;
					} 
					else 
					{
						if (!Delete(Keys.Delete, selStart, selLength, true)) 
						{
							return false;
						}
					}
					_maskedEdit.InvalidateAll();
				} 
				finally 
				{
					// The lock is restored even on failure, so the next typed character does not
					// take a fresh undo snapshot.
					_valueIsLocked = true;
				}
				return true;
			}

			bool Cut() 
			{			
				if (!ReadOnly) 
				{
					int selectionStart = SelectionStart;
					int selectionLength = SelectionLength;
					return Delete(Keys.Delete, selectionStart, selectionLength, false);			
				}
				return false;
			}

			bool Copy() 
			{
				string clip = SelectedText;
				// An empty selection passes null rather than an empty string.
				if (clip.Length == 0) 
				{
					SharedToolbox.SetClipboard(DataFormats.Text, null);
				} 
				else 
				{
					SharedToolbox.SetClipboard(DataFormats.Text, clip);
				}
				return true;
			}

			bool Paste() 
			{
				if (!ReadOnly) 
				{
					string input = SharedToolbox.GetClipboard(DataFormats.Text) as string;
					if (input != null && TryReplaceSelection(input)) 
					{
						_lastItemLength = input == null ? 0 : input.Length;
						return true;
					}
				}
				return false;
			}

			void Beep() 
			{
				if (_maskedEdit._beepOnError)
				{
					SafeNativeMethods.MessageBeep(-1);
				}
			}

			#endregion

			#region Undo / Redo

			/// <summary>
			/// Clears the text saved for undo.
			/// </summary>
			internal void ClearSavedText() 
			{
				_oldEntries = null;
			}
						
			// Sets the text after saving the current text and selection for undo.
			void OurSetText(string text, bool adjustValues) 
			{
				// The selection saved by the previous snapshot is read before SaveTextState
				// replaces it, so undo can put it back.
				int save = _lastItem;
				int saveLength = _lastItemLength;

				SaveTextState();
				Text = text;
				if (adjustValues) 
				{
					SelectionStart = save;
					SelectionLength = saveLength;
				}
				_maskedEdit.InvalidateAll();
			}	

			string	_oldEntries;
			int	_lastItem;
			int	_lastItemLength;

			void SaveTextState() 
			{
				_oldEntries = Text;
				_lastItem = SelectionStart;
				_lastItemLength = SelectionLength;
			}
			#endregion
		}

		

		#endregion

		#region Nested classes

		/// <summary>
		/// Validators may rewrite c in place to apply the position's casing.
		/// </summary>
		internal delegate bool IsValidCharDelegate(ref char c, CharacterCasing casing);

		/// <summary>
		/// One entry per mask position: either a literal to copy, or an editable position with its
		/// casing and validator.
		/// </summary>
		struct MaskPosition 
		{
			/// <summary>
			/// Indicates the mask character or value.
			/// </summary>
			public char	Character;

			/// <summary>
			/// Indicates if the character should always be inserted and/or copied.
			/// </summary>
			public bool IsLiteral;

			/// <summary>
			/// Indicates the casing preferences for this position.
			/// </summary>
			public CharacterCasing Casing;

			/// <summary>
			/// Indicates the additional verification when inserting the character or null.
			/// </summary>
			public PromptMaskedEdit.IsValidCharDelegate Validator;

			public MaskPosition(char c, bool isLiteral, CharacterCasing casing) 
			{
				this.Character = c;
				this.IsLiteral = isLiteral;
				this.Casing = casing;
				Validator = null;
			}
			public MaskPosition(char c, bool isLiteral, CharacterCasing casing, IsValidCharDelegate checkMethod) : this(c, isLiteral, casing) 
			{
				Validator = checkMethod;
			}
		}

		/// <summary>
		/// Modes for searching mask positions (for internal use)
		/// </summary>
		private enum SearchMode : int
		{
			LiteralOnly = 0,
			EditableOnly = 1,
			LiteralOrFilled = 2,
			EditableFilled = 3
		}

		#endregion

		private static IsValidCharDelegate AnyLetterOrDigitDelegate = new IsValidCharDelegate(IsLetterOrDigitChar);
		private static IsValidCharDelegate AnyCharacterDelegate = new IsValidCharDelegate(IsAnyChar);
		private static IsValidCharDelegate AnyDigitDelegate = new IsValidCharDelegate(IsDigitChar);
		private static IsValidCharDelegate AnyDigitOrNumberCharacterDelegate = new IsValidCharDelegate(IsDigitOrNumberChar);

        private void AttachTextBoxResizeEvent()
        {
            _textBox.Resize += _textBox_Resize;
        }

        private void _textBox_Resize(object sender, EventArgs e)
        {
            // The outer control takes the inner text box's size whenever that size changes.
            this.Size = _textBox.Size;
            InvalidateAll();
        }

        private void InvalidateAll()
        {
            this.Invalidate();
            _textBox.Invalidate();
        }

    }
}
