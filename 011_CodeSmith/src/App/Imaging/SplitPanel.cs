/*
 * Builds a two-column panel: a left side strip holds a logo or a small icon, and a body area fills
 * the rest. The side strip gets a 1-pixel splitter on its right edge. Icon and Logo can be
 * assigned before the window handle exists. Such values are parked in pending fields, and
 * OnHandleCreated replays them through the setters. ApplyThemeColors pulls colours and images from
 * the owner form's theme. When the caller has supplied no image, it also picks a default icon, and
 * it keeps re-picking one on later theme passes until Icon or Logo is set directly.
 */
namespace App.Imaging
{
  using System;
  using System.Drawing;
  using System.Windows.Forms;

  using CodeSmith.Engine.Licensing;

  internal class SplitPanel : SuperFormPanel
  {
    #region Local

    protected BufferedPanel BodyPanel;
    private PictureBox _icon;
    protected GradientPanel SidePanel;
    private BufferedPictureBox _logo;
    private GradientPanel _sideSplitter;
    /// <summary>
    /// Icon and Logo values assigned before the handle exists are stored here, and the getters
    /// return them until the handle is created.
    /// </summary>
    private Image _pendingIcon;
    private Image _pendingLogo;
    /// <summary>
    /// True only while the shown image was chosen by ApplyThemeColors. Any direct assignment to
    /// Icon or Logo clears it, so theme reapplication then leaves that image alone.
    /// </summary>
    private bool _usingDefaultIcon;
    private string _defaultIconName = "DefaultIcon";

    #endregion

    #region Constructors

    protected SplitPanel(Limit limit)
        : base(limit)
    {
      this.DockPadding.All = 0;
      this.InitializeComponent();

      this.SidePanel.BackgroundImageLayout = ImageLayout.None;
      this.BodyPanel.BackgroundImageLayout = ImageLayout.None;
      this.SidePanel.OffsetBackgroundImage = true;

      this.SidePanel.Paint += SidePanel_Paint;
    }

    private void SidePanel_Paint(object sender, PaintEventArgs e)
    {
      // In the designer only, fills a black strip 170 wide and 21 high along the panel's bottom
      // edge.
      if (this.DesignMode)
      {
        e.Graphics.FillRectangle(Brushes.Black, new Rectangle(0, this.Height - 21, 170, 21));
      }
    }

    /// <summary>
    /// Used only at design time; at run time it throws. It chains to the Limit constructor first,
    /// so the base constructor already ran with a null limit when the check happens.
    /// </summary>
    private SplitPanel()
      : this(null)
    {
      if (System.ComponentModel.LicenseManager.UsageMode != System.ComponentModel.LicenseUsageMode.Designtime)
        throw new NotSupportedException("You must implement a constructor that takes a single limit as an argument.");
    }
    #endregion

    #region Methods

    /// <summary>
    /// BodyPanel is added before SidePanel, and WinForms docks the last-added control first, so the
    /// left-docked side strip takes its 170 pixels and BodyPanel fills the remainder. Logo and icon
    /// start hidden; only the Icon and Logo setters make them visible.
    /// </summary>
    private void InitializeComponent()
    {
      this.SidePanel = new CodeSmith.Engine.Licensing.GradientPanel();
      this._logo = new CodeSmith.Engine.Licensing.BufferedPictureBox();
      this._icon = new System.Windows.Forms.PictureBox();
      this._sideSplitter = new CodeSmith.Engine.Licensing.GradientPanel();
      this.BodyPanel = new BodyPanelPainter();

      this.SidePanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // SidePanel
      // 
      this.SidePanel.BackColor2 = System.Drawing.Color.FromArgb(91, 151, 226);
      this.SidePanel.Controls.Add(this._logo);
      this.SidePanel.Controls.Add(this._icon);
      this.SidePanel.Controls.Add(this._sideSplitter);
      this.SidePanel.Dock = System.Windows.Forms.DockStyle.Left;
      this.SidePanel.GradientOffset = new System.Drawing.Point(0, 30);
      this.SidePanel.GradientScale = new System.Drawing.Point(200, 75);
      this.SidePanel.GradientStyle = CodeSmith.Engine.Licensing.GradientStyle.Radial;
      this.SidePanel.Image = null;
      this.SidePanel.ImageOffset = new System.Drawing.Point(15, 45);
      this.SidePanel.Location = new System.Drawing.Point(8, 8);
      this.SidePanel.Name = "SidePanel";
      this.SidePanel.Size = new System.Drawing.Size(170, 405);
      this.SidePanel.TabIndex = 1;
      // 
      // _logo
      // 
      this._logo.BackColor = System.Drawing.Color.Transparent;
      this._logo.Location = new System.Drawing.Point(20, 20);
      this._logo.Name = "_logo";
      this._logo.OffsetBackgroundImage = false;
      this._logo.Size = new System.Drawing.Size(130, 115);
      this._logo.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this._logo.TabIndex = 3;
      this._logo.TabStop = false;
      this._logo.Visible = false;
      // 
      // _icon
      // 
      this._icon.BackColor = System.Drawing.Color.Transparent;
      this._icon.Location = new System.Drawing.Point(92, 30);
      this._icon.Name = "_icon";
      this._icon.Size = new System.Drawing.Size(48, 48);
      this._icon.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
      this._icon.TabIndex = 1;
      this._icon.TabStop = false;
      this._icon.Visible = false;
      // 
      // _sideSplitter
      // 
      this._sideSplitter.BackColor2 = System.Drawing.Color.FromArgb(233, 253, 255);
      this._sideSplitter.Dock = System.Windows.Forms.DockStyle.Right;
      this._sideSplitter.GradientAngle = 90F;
      this._sideSplitter.GradientOffset = new System.Drawing.Point(0, 25);
      this._sideSplitter.GradientScale = new System.Drawing.Point(100, 75);
      this._sideSplitter.GradientStyle = CodeSmith.Engine.Licensing.GradientStyle.Reflected;
      this._sideSplitter.Image = null;
      this._sideSplitter.ImageOffset = new System.Drawing.Point(0, 0);
      this._sideSplitter.Location = new System.Drawing.Point(169, 0);
      this._sideSplitter.Name = "_sideSplitter";
      this._sideSplitter.Size = new System.Drawing.Size(1, 405);
      this._sideSplitter.TabIndex = 0;
      // 
      // BodyPanel
      // 
      this.BodyPanel.Dock = System.Windows.Forms.DockStyle.Fill;
      this.BodyPanel.Location = new System.Drawing.Point(178, 8);
      this.BodyPanel.Name = "BodyPanel";
      this.BodyPanel.Size = new System.Drawing.Size(498, 405);
      this.BodyPanel.TabIndex = 0;
      // 
      // SplitPanel
      // 
      this.Controls.Add(BodyPanel);
      this.Controls.Add(this.SidePanel);
      this.Name = "SplitPanel";
      this.Size = new System.Drawing.Size(684, 421);
      this.SidePanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    #region Properties

    [System.ComponentModel.Category("Appearance")]
    public Image Icon
    {
      get
      {
        if (!this.IsHandleCreated)
          return this._pendingIcon;
        return this._icon.Image;
      }
      // Setting a non-null icon hides the logo and replaces the logo image with
      // SuperForm.method_21(null, old). The icon is shown only when the logo is hidden and the
      // icon image is non-null, so the two never show together.
      set
      {
        if (this.IsHandleCreated)
        {
          this._icon.Image = this.SuperForm.method_21(value, this._icon.Image);
          if (value != null)
          {
            this._logo.Visible = false;
            this._logo.Image = this.SuperForm.method_21(null, this._logo.Image);
          }
          this._icon.Visible = !this._logo.Visible && this._icon.Image != null;
        }
        else
        {
          this._pendingIcon = value;
        }
        this._usingDefaultIcon = false;
      }
    }

    [System.ComponentModel.Category("Appearance")]
    public Image Logo
    {
      get
      {
        if (!this.IsHandleCreated)
          return this._pendingLogo;
        return this._logo.Image;
      }
      // The logo is visible exactly when a non-null value is set, and a visible logo keeps the
      // icon hidden.
      set
      {
        if (this.IsHandleCreated)
        {
          this._logo.Image = this.SuperForm.method_21(value, this._logo.Image);
          this._logo.Visible = value != null;
          this._icon.Visible = !this._logo.Visible && this._icon.Image != null;
        }
        else
        {
          this._pendingLogo = value;
        }
        this._usingDefaultIcon = false;
      }
    }

    /// <summary>
    /// Comma-separated list of theme image keys, read by ApplyThemeColors; a null value falls
    /// straight back to ImageResources.BigKeys_png.
    /// </summary>
    [System.ComponentModel.DefaultValue("DefaultIcon")]
    [System.ComponentModel.Category("Appearance")]
    public string DefaultIconName
    {
      get
      {
        return this._defaultIconName;
      }
      set
      {
        this._defaultIconName = value;
      }
    }
    #endregion

    #region Event Handlers

    /// <summary>
    /// Pending values are pushed through the setters only if they differ from what the picture
    /// boxes already hold. This also clears _usingDefaultIcon.
    /// </summary>
    protected override void OnHandleCreated(EventArgs e)
    {
      base.OnHandleCreated(e);
      if (this._pendingIcon != this._icon.Image)
        this.Icon = this._pendingIcon;
      if (this._pendingLogo != this._logo.Image)
        this.Logo = this._pendingLogo;
      // Recomputed from the pending icon so visibility is right even when neither setter ran
      // above.
      this._icon.Visible = !this._logo.Visible && this._pendingIcon != null;
    }

    /// <summary>
    /// Each colour lookup passes a first key plus a list of further keys to the theme's colour
    /// indexer.
    /// </summary>
    protected internal override void ApplyThemeColors()
    {
      base.ApplyThemeColors();
      SidePanel.BackColor = OwnerForm.Theme.Colors["SidePanel", new string[] { "Panel", "Base" }];
      SidePanel.BackColor2 = OwnerForm.Theme.Colors["SideFade", new string[] { "BaseHighHigh" }];
      _sideSplitter.BackColor2 = OwnerForm.Theme.Colors["SideSplitter", new string[] { "BaseHighlight" }];
      _sideSplitter.BackColor = OwnerForm.Theme.Colors["SideSplitterFade", new string[] { "SidePanel", "Panel", "Base" }];
      var side = OwnerForm.Theme.Images["Side"];
      // Without a "Side" theme image, the gradient and the visible splitter draw the strip. With
      // one, the image becomes the background and the splitter is hidden.
      if (side == null)
      {
        _sideSplitter.Visible = true;
        SidePanel.BackgroundImage = null;
      }
      else
      {
        _sideSplitter.Visible = false;
        SidePanel.BackgroundImage = this.SuperForm.method_21(side, SidePanel.BackgroundImage);
      }
      SidePanel.Image = this.SuperForm.method_21(OwnerForm.Theme.Images["SideBrand"], SidePanel.Image);
      // Picks a default only if the current image was itself a default, or if nothing has been set
      // or is pending.
      if (this._usingDefaultIcon || this._logo.Image == null && this._icon.Image == null && (this._pendingLogo == null && this._pendingIcon == null))
      {
        if (this._defaultIconName != null)
        {
          // For example, "DefaultWarningIcon,DefaultIcon" splits into two names; the first is the
          // lookup key and the whole array is passed along with it.
          string[] names = this._defaultIconName.Split(new char[] { ',' });
          Image image = OwnerForm.Theme.Images[names[0], names];
          if (image != null)
          {
            // A 48×48 or smaller image fits the 48×48 icon box; anything larger, for example
            // 64×40, goes to the 130×115 logo box.
            if (image.Width <= 48 && image.Height <= 48)
              this.Icon = image;
            else
              this.Logo = image;
          }
          else
          {
            // With no theme image, names map to built-in resources: "DefaultInfoIcon" to BigInfo,
            // "DefaultWarningIcon" to BigWarning, and anything else to BigKeys. The loop stops at
            // the first name that leaves Icon non-null.
            foreach (string key in names)
            {
              if (!(key == "DefaultInfoIcon"))
              {
                if (!(key == "DefaultWarningIcon"))
                  this.Icon = ImageResources.BigKeys_png;
                else
                  this.Icon = ImageResources.BigWarning_png;
              }
              else
                this.Icon = ImageResources.BigInfo_png;
              if (this.Icon != null)
                break;
            }
          }
        }
        else
          this.Icon = ImageResources.BigKeys_png;
        // Set after the setters run, because they reset it to false.
        this._usingDefaultIcon = true;
      }
    }

    /// <summary>
    /// Paints its content by asking the parent SuperFormPanel to paint, so the body shares the
    /// parent's drawing; without such a parent it paints normally.
    /// </summary>
    private sealed class BodyPanelPainter : BufferedPanel
    {
      /// <summary>
      /// Raises the <see cref="E:System.Windows.Forms.Control.Paint"/> event.
      /// </summary>
      /// <param name="e">The <see cref="T:System.Windows.Forms.PaintEventArgs"/> containing data related to this event.</param>
      protected override void OnPaint(PaintEventArgs e)
      {
        var superFormPanel = this.Parent as SuperFormPanel;
        if (superFormPanel != null)
        {
          var state = e.Graphics.Save();
          // Shifts the origin by the panel's own position, for example by (-178, -8) at Location
          // (178, 8), so the parent's coordinates line up. Save and Restore keep the shift from
          // leaking into later painting.
          e.Graphics.TranslateTransform(-this.Left, -this.Top);
          superFormPanel.PaintPanel(e);
          e.Graphics.Restore(state);
        }
        else
          base.OnPaint(e);
      }
    }
    #endregion
  }
}
