namespace ZaltaVex.Licensing.v5
{
  using App.Imaging;

  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Drawing2D;
  using System.Windows.Forms;

  /// <summary>
  /// Panel that supports double-buffering and background image non-scaling.
  /// </summary>
  [Serializable]
  internal class BufferedPanel : Panel
  {
    private bool _offsetBackgroundImage;
    private bool _paintFakeBackground;

    #region Constructors

    /// <summary>
    /// Default constructor
    /// </summary>
    public BufferedPanel()
    {
      // Painting everything in WM_PAINT with optimized double buffering avoids flicker.
      this.SetStyle(ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);

      BackgroundImageLayout = ImageLayout.None;
    }

    #endregion

    #region Properties

    /// <summary>
    /// Property: OffsetBackgroundImage
    /// </summary>
    [DefaultValue(false)]
    [Category("Appearance")]
    public bool OffsetBackgroundImage
    {
      get { return _offsetBackgroundImage; }
      set
      {
        _offsetBackgroundImage = value;
        this.Invalidate();
      }
    }

    /// <summary>
    /// Property: PaintFakeBackground
    /// </summary>
    [DefaultValue(false)]
    public bool PaintFakeBackground
    {
      get { return _paintFakeBackground; }
      set
      {
        _paintFakeBackground = value;
        // Invalidate(true) also repaints child panels, which may draw their background from this
        // one.
        this.Invalidate(true);
      }
    }

    #endregion

    #region Event Handlers

    /// <summary>
    /// OnCreateControl
    /// </summary>
    protected override void OnCreateControl()
    {
      base.OnCreateControl();

      // If .NET version is lower than 2.0, we have to hack the background to look right
      if (_paintFakeBackground && Environment.Version.Major < 2)
      {
        BackColor = Color.Transparent;
        _paintFakeBackground = false;
      }
    }

    /// <summary>
    /// OnPaintBackground
    /// </summary>
    /// <param name="e">Paint event arguments</param>
    protected override void OnPaintBackground(PaintEventArgs e)
    {
      // Offsets are summed up to the first Form. For a panel at (13,105) inside a body at (170,0),
      // the source rectangle starts at (183,105).
      if (BackgroundImage != null && _offsetBackgroundImage)
      {
        // Calculate and draw background image to match parent form's layout
        int xOffset = Left;
        int yOffset = Top;

        // Calculate offsets of parent control(s)
        Control parent = Parent;
        while (parent != null && !(parent is Form))
        {
          xOffset += parent.Left;
          yOffset += parent.Top;
          parent = parent.Parent;
        }

        // Draw the background image so it "lines up" with its parent form's background image...
        e.Graphics.DrawImage(BackgroundImage, 0, 0, new Rectangle(xOffset, yOffset, Width, Height), GraphicsUnit.Pixel);
      }
      else if (_paintFakeBackground)
      {
        // Paint background image from parent (or color)
        var parentPanel = Parent as BufferedPanel;
        // A BufferedPanel parent paints for the child, and its background may in turn recurse
        // further up the chain.
        if (parentPanel != null)
        {
          parentPanel.PaintFromParent(e, this);
          return;
        }

        var superPanel = Parent as SuperFormPanel;
        if (superPanel != null)
        {
          GraphicsState gfxState = e.Graphics.Save();
          e.Graphics.TranslateTransform(-Left, -Top);
          superPanel.PaintPanelBackground(e);
          e.Graphics.Restore(gfxState);
          return;
        }

        base.OnPaintBackground(e);
      }
      else
        base.OnPaintBackground(e);
    }

    #endregion

    /// <summary>
    /// Translating by the child's position makes this panel's drawing land in the child's
    /// coordinates. The saved state is restored afterwards.
    /// </summary>
    public void PaintFromParent(PaintEventArgs e, Control child)
    {
      GraphicsState gfxState = e.Graphics.Save();
      e.Graphics.TranslateTransform(-child.Left, -child.Top);
      OnPaintBackground(e);
      this.OnPaint(e);
      e.Graphics.Restore(gfxState);
    }

  }
}
