/*
 * A label that draws its text and image itself, through a TextImageRenderer that CreateLayout
 * builds fresh on each paint from the label's properties. Offsets, image padding and the
 * text/image arrangement are applied on top of the usual label settings. A non-null Url makes the
 * label act as a link: the text is underlined, the cursor becomes a hand and clicks raise
 * LinkClicked. GetPreferredSize measures with the same format flags used for drawing, so the
 * computed size matches the painted layout.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Security.Permissions;
using System.Windows.Forms;
using App.Imaging;

namespace CodeSmith.Engine.Licensing
{
  [Serializable]
  internal class ThemeLabel : Label
  {
    private string[] _themeColor;
    private string _url;
    private TextImageRelation _textImageRelation = TextImageRelation.ImageBeforeText;
    private ThemeFont _themeFont;
    private int _imagePadding;
    private Point _textOffset;
    private Point _imageOffset;

    public ThemeLabel()
    {
      this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
      this.BackColor = Color.Transparent;
    }

    [Category("Appearance")]
    [DefaultValue(null)]
    public string[] ThemeColor
    {
      get
      {
        return this._themeColor;
      }
      set
      {
        this._themeColor = value;
      }
    }

    [Category("Appearance")]
    [DefaultValue(ThemeFont.Normal)]
    public ThemeFont ThemeFont
    {
      get
      {
        return this._themeFont;
      }
      set
      {
        this._themeFont = value;
        // Choosing Title also turns AutoEllipsis on, and choosing another font later does not turn
        // it back off.
        if (value != ThemeFont.Title)
          return;
        this.AutoEllipsis = true;
      }
    }

    [Category("Appearance")]
    [DefaultValue(0)]
    public int ImagePadding
    {
      get
      {
        return this._imagePadding;
      }
      set
      {
        this._imagePadding = value;
        this.Invalidate();
      }
    }

    [Category("Appearance")]
    public Point TextOffset
    {
      get
      {
        return this._textOffset;
      }
      set
      {
        this._textOffset = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// The designer writes the offset only when it is not (0,0), which is also the value Reset
    /// restores.
    /// </summary>
    private bool ShouldSerializeTextOffset()
    {
      return !this._textOffset.IsEmpty;
    }

    private void ResetTextOffset()
    {
      this._textOffset = Point.Empty;
    }

    [Category("Appearance")]
    public Point ImageOffset
    {
      get
      {
        return this._imageOffset;
      }
      set
      {
        this._imageOffset = value;
        this.Invalidate();
      }
    }

    private bool ShouldSerializeImageOffset()
    {
      return !this._imageOffset.IsEmpty;
    }

    private void ResetImageOffset()
    {
      this._imageOffset = Point.Empty;
    }

    [DefaultValue(TextImageRelation.ImageBeforeText)]
    [Category("Appearance")]
    public TextImageRelation TextImageRelation
    {
      get
      {
        return this._textImageRelation;
      }
      set
      {
        this._textImageRelation = value;
        this.Invalidate();
      }
    }

    [Category("Behavior")]
    [DefaultValue(null)]
    public string Url
    {
      get
      {
        return this._url;
      }
      set
      {
        // An empty string becomes null, because OnClick, CreateLayout and UpdateCursor all treat
        // null as "no link".
        if (value != null && value.Length == 0)
          value = null;
        this._url = value;
        this.UpdateCursor();
      }
    }

    private bool ShouldSerializeUrl()
    {
      return this._url != null;
    }

    /// <summary>
    /// The cursor is derived from Url by UpdateCursor, so it is hidden from the property grid and
    /// never saved.
    /// </summary>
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
        // Color.Empty is stored as Transparent, and the ShadowLabel constructor depends on this.
        // Only a colour other than Transparent is serialized.
        if (value == Color.Empty)
          value = Color.Transparent;
        base.BackColor = value;
      }
    }

    private bool ShouldSerializeBackColor()
    {
      return this.BackColor != Color.Transparent;
    }

    private void ResetBackColor()
    {
      this.BackColor = Color.Transparent;
    }

    protected override CreateParams CreateParams
    {
      [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
      get
      {
        CreateParams createParams = base.CreateParams;
        createParams.ClassName = null;
        return createParams;
      }
    }

    [Category("Action")]
    public event EventHandler LinkClicked;

    private void OnLinkClicked(EventArgs e)
    {
      if (this.LinkClicked == null)
        return;
      this.LinkClicked(this, e);
    }

    /// <summary>
    /// Only links raise LinkClicked; the handler decides what to do with Url.
    /// </summary>
    protected override void OnClick(EventArgs e)
    {
      base.OnClick(e);
      if (this._url == null)
        return;
      this.OnLinkClicked(e);
    }

    protected override void OnParentChanged(EventArgs e)
    {
      base.OnParentChanged(e);
      // The cursor rule is reapplied after reparenting. UpdateCursor does nothing in design mode,
      // so the designer's cursor is left alone.
      this.UpdateCursor();
    }

    private void UpdateCursor()
    {
      if (this.DesignMode)
        return;
      this.Cursor = this._url == null ? Cursors.Default : Cursors.Hand;
    }

    protected override void WndProc(ref Message m)
    {
      // While the hand cursor shows, messages for which MouseMessageFilter.smethod_1 returns true
      // are swallowed and never reach the base handler.
      if (this.Cursor == Cursors.Hand && MouseMessageFilter.smethod_1(ref m))
        return;
      base.WndProc(ref m);
    }

    protected override void OnPaint(PaintEventArgs e)
    {
      // The background is painted first, and the renderer then draws the text and image over it.
      this.OnPaintBackground(e);
      TextImageRenderer renderer = this.CreateLayout();
      renderer.Draw(e.Graphics);
      // For links, CreateLayout creates a new underlined Font, which must be disposed after
      // drawing. The control's own Font is shared and must not be disposed.
      if (renderer.Txt.Font == this.Font)
        return;
      renderer.Txt.Font.Dispose();
    }

    internal virtual TextImageRenderer CreateLayout()
    {
      // Subclasses override this to add settings before the renderer draws.
      return new TextImageRenderer() { Bounds = this.ClientRectangle, TextImageRelation = this.TextImageRelation, Txt = {
          Value = this.Text,
          Color = this.ForeColor,
          Font = this.Url == null ? this.Font : new Font(this.Font, this.Font.Style | FontStyle.Underline),
          Alignment = this.TextAlign,
          Format = this.GetTextFormatFlags(),
          Offset = this.TextOffset
        }, Img = {
          Value = this.Image,
          Padding = this.ImagePadding,
          Offset = this.ImageOffset
        } };
    }

    public override Size GetPreferredSize(Size proposedSize)
    {
      // Empty text falls back to base sizing. Example: text 80x15 with a 16x16 image and padding 4
      // gives 100x16 side by side, or 80x35 stacked. Any other relation keeps the text size alone.
      if (this.Text != null && this.Text.Length != 0)
      {
        TextFormatFlags flags = this.GetTextFormatFlags() | TextFormatFlags.Default;
        Size preferredSize = TextRenderer.MeasureText(this.Text, this.Font, new Size(int.MaxValue, int.MaxValue), flags);
        if (this.Image != null)
        {
          switch (this.TextImageRelation)
          {
            case TextImageRelation.ImageBeforeText:
            case TextImageRelation.TextBeforeImage:
              preferredSize.Width += this.Image.Width + this.ImagePadding;
              preferredSize.Height = Math.Max(preferredSize.Height, this.Image.Height);
              break;
            case TextImageRelation.ImageAboveText:
            case TextImageRelation.TextAboveImage:
              preferredSize.Width = Math.Max(this.Image.Width, preferredSize.Width);
              preferredSize.Height += this.Image.Height + this.ImagePadding;
              break;
          }
        }
        return preferredSize;
      }
      return base.GetPreferredSize(proposedSize);
    }

    internal TextFormatFlags GetTextFormatFlags()
    {
      // AutoSize forces middle-left alignment. Without UseMnemonic, an '&' is shown literally
      // instead of underlining the next character.
      TextFormatFlags formatFlags = ImageTools.ToTextFormatFlags(this.AutoSize ? ContentAlignment.MiddleLeft : this.TextAlign, this.AutoSize);
      if (!this.UseMnemonic)
        formatFlags |= TextFormatFlags.HidePrefix;
      if (this.AutoEllipsis)
      {
        // With AutoEllipsis, long text is cut to one line ending in an ellipsis instead of
        // wrapping or overflowing the bounds.
        formatFlags &= ~(TextFormatFlags.WordBreak | TextFormatFlags.NoClipping);
        formatFlags |= TextFormatFlags.EndEllipsis | TextFormatFlags.SingleLine;
      }
      return formatFlags;
    }
  }
}
