/*
 * A Label that paints itself through a TextImageRenderer, placing an optional image before, after,
 * above or below the text. Padding and separate offsets are applied to the image and to the text.
 * Setting Url makes the label act as a link: the text is underlined, a hand cursor is shown
 * outside design mode, and a click raises LinkClicked. GetPainter and MakeStringFormat are shared
 * by painting and by subclasses. GetPreferredSize measures the text and then adds the image size
 * according to the TextImageRelation.
 */
using System;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.ComponentModel.Design;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	internal class ThemeLabel : Label
	{
		private TextImageRelation _textImageRelation = TextImageRelation.ImageBeforeText;
		private string[] _themeColor;
		private string _url;
        private ThemeFont _themeFont;
        private int _imagePadding;
        private Point _textOffset;
        private Point _imageOffset;

		public ThemeLabel()
		{
			SetStyle(ControlStyles.SupportsTransparentBackColor, true);
			base.BackColor = Color.Transparent;
		}

		#region Properties

		[Category("Appearance")]
		[DefaultValue(null)]
		public string[] ThemeColor
		{
			get { return _themeColor; }
			set { _themeColor = value; }
		}

		[Category("Appearance")]
		[DefaultValue(ThemeFont.Normal)]
        public ThemeFont ThemeFont
		{
			get { return _themeFont; }
			set { 
                _themeFont = value;
                // A Title font turns AutoEllipsis on, which MakeStringFormat turns into
                // single-line end-ellipsis flags; choosing another font later leaves AutoEllipsis
                // on.
                if (value == ThemeFont.Title) {
                    this.AutoEllipsis = true;
                }
            }
		}
		
		[DefaultValue(0)]
		[Category("Appearance")]
		public int ImagePadding
		{
			get { return _imagePadding; }
			set { _imagePadding = value; this.Invalidate();}
		}

		[Category("Appearance")]
		public Point TextOffset
		{
			get { return _textOffset; }
			set { _textOffset = value; this.Invalidate();}
		}

		/// <summary>
		/// Offsets are written to designer code only when they differ from Point.Empty, which
		/// matches the reset value.
		/// </summary>
		private bool ShouldSerializeTextOffset()
		{
			return !_textOffset.IsEmpty;
		}

		private void ResetTextOffset()
		{
			_textOffset = System.Drawing.Point.Empty;
		}

		[Category("Appearance")]
		public Point ImageOffset
		{
			get { return _imageOffset; }
			set { _imageOffset = value; this.Invalidate();}
		}

		private bool ShouldSerializeImageOffset()
		{
			return !_imageOffset.IsEmpty;
		}

		private void ResetImageOffset()
		{
			_imageOffset = System.Drawing.Point.Empty;
		}

		[Category("Appearance")]
		[DefaultValue(TextImageRelation.ImageBeforeText)]
		public TextImageRelation TextImageRelation
		{
			get { return _textImageRelation; }
			set { _textImageRelation = value; this.Invalidate(); }
		}

		[DefaultValue(null)]
		[Category("Behavior")]
		public string Url
		{
			get
			{
				return _url;
			}
			set
			{
				// An empty string is stored as null, so every _url != null check (underline, hand
				// cursor, LinkClicked) treats "" as having no link.
				if (value != null && value.Length == 0)
				{
					value = null;
				}
				_url = value;
				this.UpdateCursor();
			}
		}

		private bool ShouldSerializeUrl()
		{
			return _url != null;
		}

		[Browsable(false)]
		public override Cursor Cursor
		{
			get
			{
				return base.Cursor;
			}
			set
			{
				base.Cursor = value;
			}
		}
		
		/// <summary>
		/// The cursor is never serialized because UpdateCursor works it out again from Url at run
		/// time.
		/// </summary>
		private bool ShouldSerializeCursor()
		{
			return false;
		}
		
		public override Color BackColor
		{
			get 
			{
				return base.BackColor;
			}
			set
			{
				// Color.Empty is stored as Transparent, and ShouldSerializeBackColor then skips
				// writing Transparent, so both count as the default.
				if (value == Color.Empty) {
					value = Color.Transparent;
				}
				base.BackColor = value;
			}
		}
		
		private bool ShouldSerializeBackColor()
		{
			return base.BackColor != Color.Transparent;
		}
		
		private void ResetBackColor()
		{
			this.BackColor = Color.Transparent;
		}
		
		protected override CreateParams CreateParams
		{
			[SecurityPermissionAttribute(SecurityAction.LinkDemand, UnmanagedCode=true)]
			get
			{
				CreateParams baseParams = base.CreateParams;
				baseParams.ClassName = null;
				return baseParams;
			}
		}
		#endregion

		#region Events

		[Category("Action")]
		public event EventHandler LinkClicked;

		private void OnLinkClicked(EventArgs e)
		{
			if (this.LinkClicked != null)
			{
				this.LinkClicked(this, e);
			}
		}

		#endregion

		#region Overrides

		protected override void OnClick(EventArgs e)
		{
			base.OnClick(e);
			// LinkClicked follows the normal Click and is raised only while a Url is set.
			if (_url != null)
			{
				this.OnLinkClicked(e);
			}
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged(e);
			this.UpdateCursor();
		}

		private void UpdateCursor()
		{
			// In design mode the cursor is left unchanged, so the designer keeps its own cursors.
			if(!this.DesignMode)
				this.Cursor = (_url == null ? Cursors.Default : Cursors.Hand);
		}

		protected override void WndProc(ref Message m)
		{
			// While the hand cursor is shown, each message is first passed to
			// SafeNativeMethods.PreFilterMessage; if that returns true, base processing is skipped
			// for the message.
			if (this.Cursor == Cursors.Hand && SafeNativeMethods.PreFilterMessage(ref m))
			{
				return;
			}
			base.WndProc(ref m);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			this.OnPaintBackground(e);

			TextImageRenderer painter = this.GetPainter();
			painter.Draw(e.Graphics);

			// GetPainter creates a separate underlined Font when Url is set, so that temporary
			// font is disposed here. The control's own Font is never disposed.
			if (painter.Txt.Font != this.Font)
			{
				painter.Txt.Font.Dispose();
			}
		}
        #endregion

        internal virtual TextImageRenderer GetPainter()
		{
			Font font;

			if (_url != null)
			{
				// The underline is added to the control font's existing style flags, so bold or
				// italic is kept.
				font = new Font(this.Font, this.Font.Style | FontStyle.Underline);
			}
			else
			{
				font = this.Font;
			}

			TextImageRenderer painter = new TextImageRenderer();
			painter.Bounds = this.ClientRectangle;
			painter.TextImageRelation = this.TextImageRelation;
			painter.Txt.Value = this.Text;
			painter.Txt.Color = this.ForeColor;
			painter.Txt.Font = font;
			painter.Txt.Alignment = this.TextAlign;
			painter.Txt.Format = this.MakeStringFormat();
            painter.Txt.Offset = this.TextOffset;
			painter.Img.Value = this.Image;
			painter.Img.Padding = this.ImagePadding;
			painter.Img.Offset = this.ImageOffset;

			return painter;
		}

		#region SizeCalculation

		public override Size GetPreferredSize(Size proposedSize)
		{
			// With no text, the base Label's sizing is used and the image is not added.
			if (this.Text == null || this.Text.Length == 0)
			{
				return base.GetPreferredSize(proposedSize);
			}

			TextFormatFlags format = this.MakeStringFormat();

			// The bounds are unlimited, so the text is measured without wrapping at any width.
			Size size = TextRenderer.MeasureText(this.Text, this.Font, new Size(int.MaxValue, int.MaxValue), format);
		
			if (this.Image != null)
			{
				switch (this.TextImageRelation)
				{
						
					// Stacked layout, for example 80x15 text, a 16x16 image and padding 4: width
					// is max(16,80)=80 and height is 15+16+4=35.
					case TextImageRelation.ImageAboveText:
					case TextImageRelation.TextAboveImage:
						size.Width = Math.Max(this.Image.Width, size.Width);
						size.Height += this.Image.Height + this.ImagePadding;
						break;
					// Side-by-side layout with the same numbers: width is 80+16+4=100 and height
					// is max(15,16)=16.
					case TextImageRelation.ImageBeforeText:
					case TextImageRelation.TextBeforeImage:
						size.Width += this.Image.Width + this.ImagePadding;
						size.Height = Math.Max(size.Height, this.Image.Height);
						break;
					// Overlay and any other relation keep the text size alone.
					default:
						break;
				}
			}

			return size;
		}

		internal System.Windows.Forms.TextFormatFlags MakeStringFormat()
		{
			// When AutoSize is on, alignment is fixed to MiddleLeft when building the flags.
			TextFormatFlags flags = ImageTools.ToTextFormatFlags(this.AutoSize ? ContentAlignment.MiddleLeft : this.TextAlign, this.AutoSize);
			
			if (!this.UseMnemonic)
			{
				flags |= TextFormatFlags.HidePrefix;
			}

			if (this.AutoEllipsis)
			{
			    // Wrapping and no-clipping are cleared first, so the text stays on one line and is
			    // cut with an ellipsis.
			    flags &= ~(TextFormatFlags.NoClipping | TextFormatFlags.WordBreak);
				flags |= TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
			}

			return flags;
		}
		#endregion

	}
}
