/*
 * Builds a licensing page split into a themed left strip and a body area that fills the rest. The
 * strip holds a gradient, an optional brand image, and either a 48x48 icon or a larger logo. Icon
 * and Logo are kept in fields until the window handle exists, and OnHandleCreated then passes them
 * through the same setters so scaling and visibility rules apply. UpdateFromTheme recolours the
 * strip and picks a default image whenever the caller supplied none. The body panel paints its
 * parent's background shifted by its own offset, so the two areas join without a seam.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;
using ZaltaVex.Generics;
using System.Drawing.Drawing2D;

namespace ZaltaVex.Licensing.v5
{
    /// <summary>
    /// Derived pages are built with a Limit; the parameterless constructor below exists only for
    /// the designer.
    /// </summary>
    internal class SplitPanel : SuperFormPanel
    {
        protected GradientPanel SidePanel;
        protected BufferedPanel BodyPanel;

        GradientPanel _sideSplitter;
        PictureBox _icon;
        BufferedPictureBox _logo;
        Image _iconImage;
        Image _logoImage;
        /// <summary>
        /// True while the shown image was picked by UpdateFromTheme rather than by a caller; the
        /// Icon and Logo setters clear it and UpdateFromTheme sets it again afterwards, so a
        /// default keeps being re-chosen on theme changes until a caller sets an image.
        /// </summary>
        bool _usedDefaultIcon = false;
        /// <summary>
        /// Comma-separated theme image names: the first is the name looked up and the whole list is
        /// passed along with it.
        /// </summary>
        string _defaultIconName = "DefaultIcon";

        protected SplitPanel(Limit limit)
            : base (limit)
        {
            // Overrides the 8-pixel DockPadding set by the base constructor, so the docked side
            // and body panels reach the control's edges.
            DockPadding.All = 0;
            InitializeComponent();
            SidePanel.BackgroundImageLayout = ImageLayout.None;
            BodyPanel.BackgroundImageLayout = ImageLayout.None;
            SidePanel.OffsetBackgroundImage = true;

            SidePanel.Paint += new PaintEventHandler(SidePanel_Paint);
        }

        void SidePanel_Paint(object sender, PaintEventArgs e)
        {
            // In the designer, marks the bottom 170x21 area in black, matching the marker the base
            // panel paints.
            if (DesignMode)
                e.Graphics.FillRectangle(Brushes.Black, new Rectangle(0, Height - 21, 170, 21));
        }

        SplitPanel() : this(null)
        {
            // Outside design time this constructor always throws, so every runtime page must call
            // the Limit constructor.
            if (LicenseManager.UsageMode != LicenseUsageMode.Designtime)
                throw new NotSupportedException("You must implement a constructor that takes a single limit as an argument.");
        }

        private void InitializeComponent()
        {
            this.SidePanel = new ZaltaVex.Generics.GradientPanel();
            this._logo = new ZaltaVex.Generics.BufferedPictureBox();
            this._icon = new System.Windows.Forms.PictureBox();
            this._sideSplitter = new ZaltaVex.Generics.GradientPanel();
            this.BodyPanel = new SplitBufferedPanel();
            this.SidePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // SidePanel
            // 
            this.SidePanel.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(91)))), ((int)(((byte)(151)))), ((int)(((byte)(226)))));
            this.SidePanel.Controls.Add(this._logo);
            this.SidePanel.Controls.Add(this._icon);
            this.SidePanel.Controls.Add(this._sideSplitter);
            this.SidePanel.Dock = System.Windows.Forms.DockStyle.Left;
            this.SidePanel.GradientOffset = new System.Drawing.Point(0, 30);
            this.SidePanel.GradientScale = new System.Drawing.Point(200, 75);
            this.SidePanel.GradientStyle = ZaltaVex.Generics.GradientStyle.Radial;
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
            this._sideSplitter.BackColor2 = System.Drawing.Color.FromArgb(((int)(((byte)(233)))), ((int)(((byte)(253)))), ((int)(((byte)(255)))));
            this._sideSplitter.Dock = System.Windows.Forms.DockStyle.Right;
            this._sideSplitter.GradientAngle = 90F;
            this._sideSplitter.GradientOffset = new System.Drawing.Point(0, 25);
            this._sideSplitter.GradientScale = new System.Drawing.Point(100, 75);
            this._sideSplitter.GradientStyle = ZaltaVex.Generics.GradientStyle.Reflected;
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
            this.Controls.Add(this.BodyPanel);
            this.Controls.Add(this.SidePanel);
            this.Name = "SplitPanel";
            this.Size = new System.Drawing.Size(684, 421);
            this.SidePanel.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        [Category("Appearance")]
        public Image Icon
        {
            // Before the handle exists this returns the buffered value; afterwards it returns the
            // picture box image.
            get { return IsHandleCreated ? _icon.Image : _iconImage; }
            set
            {
                if (IsHandleCreated)
                {
                    // The new image goes through SuperForm.GetScaledImage, which also receives the
                    // image being replaced.
                    _icon.Image = SuperForm.GetScaledImage(value, _icon.Image);

                    // A non-null icon hides and clears the logo, so the logo and the icon are
                    // never shown together.
                    if (value != null)
                    {
                        _logo.Visible = false;
                        _logo.Image = SuperForm.GetScaledImage(null, _logo.Image);
                    }
                    _icon.Visible = !_logo.Visible && _icon.Image != null;
                }
                else
                    _iconImage = value;
                // Marks the image as caller-supplied, so UpdateFromTheme stops replacing it.
                _usedDefaultIcon = false;
            }
        }

        [Category("Appearance")]
        public Image Logo
        {
            get { return IsHandleCreated ? _logo.Image : _logoImage; }
            set
            {
                if (IsHandleCreated)
                {
                    _logo.Image = SuperForm.GetScaledImage(value, _logo.Image);
                    // Any non-null logo is shown and hides the icon; assigning null shows the icon
                    // again if it still has an image.
                    _logo.Visible = !(value == null);
                    _icon.Visible = !_logo.Visible && _icon.Image != null;
                }
                else
                    _logoImage = value;
                _usedDefaultIcon = false;
            }
        }

        [Category("Appearance")]
        [DefaultValue("DefaultIcon")]
        public string DefaultIconName
        {
            get
            {
                return _defaultIconName;
            }
            set
            {
                _defaultIconName = value;
            }
        }

        protected override void OnHandleCreated(EventArgs e)
        {
            base.OnHandleCreated(e);

            // Replays the buffered values through the setters once the handle exists; the
            // comparisons skip values that are already in place.
            if (_iconImage != _icon.Image)
                Icon = _iconImage;
            if (_logoImage != _logo.Image)
                Logo = _logoImage;
            // Icon visibility is recomputed from the buffered icon, because the setters may not
            // have run.
            _icon.Visible = !_logo.Visible && _iconImage != null;
        }

        protected internal override void UpdateFromTheme()
        {
            base.UpdateFromTheme();
            SidePanel.BackColor = _superForm.Theme.Colors["SidePanel", "Panel", "Base"];
            SidePanel.BackColor2 = _superForm.Theme.Colors["SideFade", "BaseHighHigh"];
            _sideSplitter.BackColor2 = _superForm.Theme.Colors["SideSplitter", "BaseHighlight"];
            _sideSplitter.BackColor = _superForm.Theme.Colors["SideSplitterFade", "SidePanel", "Panel", "Base"];

            // A theme "Side" image replaces the 1-pixel splitter line as the strip background;
            // without one, the line is shown and the background is cleared.
            Bitmap sideSplitter = _superForm.Theme.Images["Side"];
            if (sideSplitter == null)
            {
                _sideSplitter.Visible = true;
                SidePanel.BackgroundImage = null;
            }
            else
            {
                _sideSplitter.Visible = false;
                SidePanel.BackgroundImage = SuperForm.GetScaledImage(sideSplitter, SidePanel.BackgroundImage);
            }

            SidePanel.Image = SuperForm.GetScaledImage(_superForm.Theme.Images["SideBrand"], SidePanel.Image);

            // A default is chosen when a default is already showing, or when no image was given
            // either live or buffered.
            if ((_usedDefaultIcon) || (_logo.Image == null && _icon.Image == null && _logoImage == null && _iconImage == null))
            {
                if (_defaultIconName != null)
                {
                    // For example, "DefaultWarningIcon,DefaultIcon" looks up "DefaultWarningIcon"
                    // and passes both names along with it.
                    string[] names = _defaultIconName.Split(',');
                    Image img = _superForm.Theme.Images[names[0], names];

                    if (img != null)
                    {
                        // Theme images wider or taller than 48 pixels go into the 130x115 logo
                        // box; for example, a 64x32 image becomes the Logo.
                        if (img.Width > 48 || img.Height > 48)
                            Logo = img;
                        else
                            Icon = img;
                    }
                    else
                    {
                        // Falls back to built-in images: known names map to info or warning, and
                        // any other name maps to keys. Since every case assigns, the loop ends
                        // after the first name whenever that image is non-null.
                        foreach (string n in names)
                        {
                            switch (n)
                            {
                                case "DefaultInfoIcon":
                                    Icon = Images.BigInfo_png;
                                    break;
                                case "DefaultWarningIcon":
                                    Icon = Images.BigWarning_png;
                                    break;
                                default:
                                    Icon = Images.BigKeys_png;
                                    break;
                            }

                            if (Icon != null) break;
                        }
                    }
                }
                else
                {
                    Icon = Images.BigKeys_png;
                }

                // Set after the assignments, because the Icon and Logo setters reset it to false.
                _usedDefaultIcon = true;
            }
        }

        /// <summary>
        /// Body panel that paints its SuperFormPanel parent's background shifted by its own Left
        /// and Top, so the parent's image or fade runs on under it; any other parent gets normal
        /// painting.
        /// </summary>
        private sealed class SplitBufferedPanel : BufferedPanel
        {
            protected override void OnPaint(PaintEventArgs e)
            {
                SuperFormPanel panel = this.Parent as SuperFormPanel;
                if (panel != null)
                {
                    // The graphics state is saved and restored so the translation does not carry
                    // into later painting.
                    GraphicsState state = e.Graphics.Save();
                    e.Graphics.TranslateTransform((float)-this.Left, (float)-this.Top);
                    panel.PaintPanelBackground(e);
                    e.Graphics.Restore(state);
                }
                else
                {
                    base.OnPaint(e);
                }
            }
        }
    }
}
