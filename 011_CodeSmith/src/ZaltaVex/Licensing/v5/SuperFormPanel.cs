/*
 * Serves as the base class for pages shown inside the licensing SuperForm. It holds the page's
 * Limit and the owning form, to which it forwards bottom buttons and labels, the header, page
 * navigation and message boxes. Most of those helpers dereference _superForm directly, so they
 * need the form attached first, while the theme helpers fall back to defaults when it is null.
 * Painting draws the theme's panel image or a radial fade, and UpdateFromTheme walks child
 * controls recursively to apply theme colours, fonts and skins. Ctrl+Alt+F10 and Ctrl+Alt+F11 lead
 * to loading a license file or requesting a new serial, and each success ends with
 * Return(FormResult.Retry).
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;
using ZaltaVex.Licensing.v5;
using System.ComponentModel;
using ZaltaVex.Generics;
using System.Drawing.Drawing2D;
using ZaltaVex.Security;

namespace ZaltaVex.Licensing.v5
{
	internal class SuperFormPanel : UserControl
	{
		/// <summary>
		/// Stored on this panel by ShowPanel just before the form shows the new panel.
		/// </summary>
		internal PanelResultHandler _callBack;
		internal bool _skipPopOnSuccess;

		public event EventHandler ThemeChanged;

        /// <summary>
        /// When called off the UI thread, the work is marshalled through Invoke, so UpdateFromTheme
        /// and the handlers always run on the control's thread.
        /// </summary>
        protected internal virtual void OnThemeChanged(EventArgs e)
        {
            if (this.InvokeRequired == true)
            {
                this.Invoke(new EventHandler(FireOnThemeChanged), this, e);
                return;
            }
            this.FireOnThemeChanged(this, e);
        }

        private void FireOnThemeChanged(object sender, EventArgs e)
        {
            // Controls are restyled before handlers run, and Invalidate(true) then repaints the
            // child controls as well.
            this.UpdateFromTheme();
            if (this.ThemeChanged != null)
                this.ThemeChanged(this, e);
            this.Invalidate(true);
        }

        /// <summary>
        /// Stays null until the form attaches this panel; GetThemeColor, GetThemeProperty and
        /// UpdateFromTheme check for null, while the forwarding helpers do not.
        /// </summary>
        internal SuperForm _superForm;
        internal bool _firstInitialization = true;
        Limit _limit;
        bool _canClose = true;
        bool _keepSupportVisible;

		protected SuperFormPanel( Limit limit)
		{
            _limit = limit;
			// All painting happens in OnPaint into a double buffer, which avoids the flicker of a
			// separate background erase.
			SetStyle( ControlStyles.ContainerControl
				| ControlStyles.UserPaint
				| ControlStyles.AllPaintingInWmPaint
				| ControlStyles.OptimizedDoubleBuffer, true);

			Size = new Size( 684, 421);
            BackColor = SuperFormTheme.DefaultBaseColor;
            DockPadding.All = 8;

            SetStyle(ControlStyles.SupportsTransparentBackColor, false);
            this.BackgroundImageLayout = ImageLayout.None;
			AutoScaleMode = AutoScaleMode.Dpi;
			// Uses the first installed font of the list at 9pt, and keeps the inherited font when
			// neither is installed.
			Font = SuperForm.GetInstalledFont(9f, FontStyle.Regular, "Segoe UI", "Tahoma") ?? this.Font;
        }

		SuperFormPanel() : this(null)
		{}

		public SuperForm SuperForm
		{
			get { return _superForm; }
		}

        public Limit Limit
        {
            get { return _limit; }
        }

        public virtual bool KeepSupportVisible
        {
            get { return _keepSupportVisible; }
            set
            {
                // The value is always stored, and it is forwarded to the form only when one is
                // attached.
                _keepSupportVisible = value;
                if (_superForm != null)
                    _superForm.KeepSupportVisible(value);
            }
        }

        public bool FirstInitialization
        {
            get
            {
                return _firstInitialization;
            }
        }

        public bool CanClose
        {
            get
            {
                return _canClose;
            }
            set
            {
                _canClose = value;
            }
        }

		protected override void OnPaint(PaintEventArgs e)
		{
			PaintPanelBackground(e);
		}

		/// <summary>
		/// Also called by SplitPanel's body panel with a translated Graphics, so it paints in this
		/// panel's coordinates.
		/// </summary>
		internal void PaintPanelBackground(PaintEventArgs e)
		{
            base.OnPaintBackground(e);
			base.OnPaint( e);

            Image background = null;
            if (_superForm != null && _superForm.Theme != null)
                background = _superForm.GetScaledImage(_superForm.Theme.Images["Panel", "Base"], null);

            if (background != null)
            {
                // Picks the part of the image at the parent's Location (or its own when
                // unparented), the size of this control, and draws it at 0,0. For example, a
                // parent at (8,8) with a 684x421 panel takes pixels (8,8) to (692,429).
                Point offset = Parent == null ? Location : Parent.Location;
                e.Graphics.DrawImage(background, 0, 0,
                    new Rectangle(offset.X, offset.Y, Width, Height), GraphicsUnit.Pixel);
            }
            else
            {
                // The 700x600 ellipse is offset from the bottom-right corner; for a 684x421 panel
                // it starts at (284,121) with its centre at (634,421), so the fade shows only
                // toward the lower right.
                Rectangle rect = new Rectangle(Width - 400, Height - 300, 700, 600);
                using (GraphicsPath path = new GraphicsPath())
                {
                    path.AddEllipse(rect);
                    using (PathGradientBrush brush = new PathGradientBrush(path))
                    {
                        brush.CenterColor = GetThemeColor(Color.FromArgb(119, 145, 191), "PanelFade", "BaseLight", "Base");
                        // The theme colour sits at the centre and fades to transparent at the
                        // ellipse edge.
                        brush.SurroundColors = new Color[] { Color.Transparent };
                        e.Graphics.FillPath(brush, path);
                    }
                }
            }

            if (DesignMode)
                e.Graphics.FillRectangle(Brushes.Black, new Rectangle(0, Height - 21, 170, 21));
        }

		protected internal virtual void LoadPanel( SecureLicenseContext context)
		{}

        protected internal virtual void InitializePanel()
        {
            // Derived pages must override this without calling the base version, which always
            // throws.
            throw new NotSupportedException("You must override InitializePanel. Do not call base.InitializePanel.");
        }

        protected internal virtual void PanelShown( bool safeToChange)
		{
			// When a page is shown, focus moves to the form's accept button if it is a Control.
			Control button = _superForm.AcceptButton as Control;
			if ( button != null )
				button.Focus();
		}

        protected Button AddBottomButton(string caption, int buffer)
        {
            SkinnedButton btn = new SkinnedButton();
            btn.Height = 27;
            btn.Top = 2;
            btn.Name = caption;
            // The caption serves as the control Name and as the resource key for the shown text.
            btn.Text = SR.GetString(caption);

            // A 1x1 bitmap provides a Graphics to measure with; HotkeyPrefix.Show measures an
            // ampersand the way it will be drawn, as an underline, not as a character.
            using (Bitmap b = new Bitmap(1,1, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
            using (Graphics g = Graphics.FromImage(b))
            {
                StringFormat sf = new StringFormat(StringFormat.GenericTypographic);
                sf.HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show;
                SizeF textSize = g.MeasureString(btn.Text, this.Font, this.SuperForm.Width, sf);

                // The minimum width is 95; wider text gets its width rounded up plus 20, so a
                // measured 103.2 gives 124.
                if (textSize.Width > 95.0f)
                    btn.Width = (int)Math.Ceiling(textSize.Width) + 20;
                else
                    btn.Width = 95;
            }

            AddBottomControl(btn, buffer);
            return btn;
        }

        protected Button AddBottomButton(string caption)
        {
            return AddBottomButton(caption, -1);
        }

        protected Label AddBottomLabel(string caption, string link, Image icon, int buffer)
        {
            // With a null caption the link itself becomes the text.
            ThemeLabel label = new ThemeLabel()
            {
                Text = caption == null ? link : SR.GetString(caption),
                Url = link,
                Image = icon,
                AutoSize = true,
                TextAlign = ContentAlignment.MiddleLeft,
                BackColor = Color.Transparent,
                ThemeColor = new string[] { "FooterLinkText", "FooterText" },
                Top = -1
            };

            // The label is added while AutoSize is on, then its measured width is kept with 8
            // pixels of padding at a fixed height of 32.
            AddBottomControl(label, buffer);

            int width = label.Width;
            label.AutoSize = false;
            label.Height = 32;
            label.Width = width + 8;
            label.Top = 0;

            return label;
        }

        protected Label AddBottomLabel(string caption, string link, Image icon)
        {
            return AddBottomLabel(caption, link, icon, -1);
        }

        /// <summary>
        /// A buffer of -1 is what the shorter overloads pass.
        /// </summary>
        protected void AddBottomControl(Control ctrl, int buffer)
        {
            _superForm.AddBottomControl(ctrl, buffer);
        }

        protected void AddBottomControl(Control ctrl)
        {
            _superForm.AddBottomControl(ctrl, -1);
        }

        protected void ClearBottomControls()
        {
            _superForm.ClearBottomControls();
        }

        protected void SetHeader( string title, string subTitle)
		{
			_superForm.SetHeader( title, subTitle);
		}

		protected void Return( FormResult result)
		{
			_superForm.Return( result);
		}

        public void ShowPage(string pageId, PanelResultHandler returnCallback, bool skipPopOnSuccess)
        {
            // Uses this panel's Limit as an ISuperFormLimit, which is null when the Limit does not
            // implement it.
            ShowPage(Limit as ISuperFormLimit, pageId, returnCallback, skipPopOnSuccess);
        }

        public void ShowPage(string pageId, PanelResultHandler returnCallback)
        {
            ShowPage(pageId, returnCallback, false);
        }

        public void ShowPage(ISuperFormLimit limit, string pageId, PanelResultHandler returnCallback, bool skipPopOnSuccess)
        {
            _superForm.Context.ShowForm(limit, pageId, returnCallback, skipPopOnSuccess);
        }

        protected void ShowPanel(SuperFormPanel panel, PanelResultHandler returnCallback, bool skipPopOnSuccess)
        {
            _callBack = returnCallback;
            _skipPopOnSuccess = skipPopOnSuccess;
            _superForm.ShowPanel(panel, true);
        }

        protected void ShowPanel(SuperFormPanel panel, PanelResultHandler returnCallback)
        {
            ShowPanel(panel, returnCallback, false);
        }

        private delegate DialogResult ShowExceptionDelegate(string message, Exception ex, string messageId, MessageBoxExOptions options, MessageBoxButtons buttons);

        protected internal virtual void FormActivated()
		{}

        protected DialogResult ShowDialogWithEffects(Form dialog)
        {
            return _superForm.ShowDialogWithEffects(dialog);

        }

		protected DialogResult ShowException( string message, Exception ex, string messageId, MessageBoxExOptions options, MessageBoxButtons buttons)
		{
            _superForm.BlurClient();

            if (this.InvokeRequired == true)
            {
                // Re-enters this method on the UI thread and unboxes the DialogResult that Invoke
                // returns.
                return (DialogResult)this.Invoke(new ShowExceptionDelegate(ShowException), message, ex, messageId, options, buttons);
            }

            MessageBoxEx mbEx = MessageBoxEx.MakeExceptionMessageBox(this, message, ex, messageId, options, buttons);
            mbEx.UsePanelStyle = true;

            return this.ShowDialogWithEffects(mbEx);
		}

        private delegate DialogResult ShowMessageBoxDelegate(string messageId, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxExOptions options, object param);

		protected DialogResult ShowMessageBox(string messageId, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxExOptions options, object param)
		{
            // Returns None without showing anything once this panel or its form is disposed.
            if (IsDisposed || SuperForm.IsDisposed) return DialogResult.None;
            // A null caption becomes a resource key for the default notice title.
            if (caption == null) caption = "UI_ValidationNoticeTitle";

            if (this.InvokeRequired == true)
            {
                return (DialogResult)this.Invoke(new ShowMessageBoxDelegate(ShowMessageBox), messageId, text, caption, buttons, icon, defaultButton, options, param);
            }

            using (MessageBoxEx mbEx = new MessageBoxEx(messageId, text, caption, buttons, icon, defaultButton, options, param))
            {
                mbEx.UsePanelStyle = true;
                return this.ShowDialogWithEffects(mbEx);
            }
		}

        protected DialogResult ShowMessageBox(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            // Defaults to the first button and the support buttons option, with no message id or
            // parameter.
            return ShowMessageBox(null, text, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxExOptions.SupportButtons, null);
        }

        protected DialogResult ShowMessageBox(string text)
        {
            return ShowMessageBox(text, null, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        protected void ShowControlsWithEffects(TriBool show, params Control[] controls)
        {
            this.SuperForm.ShowControlsWithEffects(show, controls);
        }

        protected internal virtual void UpdateFromTheme()
        {
            if (_superForm == null) return;
            BackColor = _superForm.Theme.Colors["Panel", "Base"];
            // The panel's own BackColor is set first, then all child controls are restyled to
            // match.
            UpdateChildControlTheme(this.Controls, this, false); //force our skin panels to adjust our colors
        }

        private void UpdateChildControlTheme(Control.ControlCollection controls, Control parent, bool skinnedPanel)
        {
            // Plain "Text" (white by default) is the normal colour; inside a SkinnedPanel it
            // becomes "GlassPanelText" (black by default), and the flag is passed down so deeper
            // descendants keep glass colours.
            Color color = GetThemeColor(Color.White, "Text");
            if (parent is SkinnedPanel || skinnedPanel)
            {
                color = GetThemeColor(Color.Black, "GlassPanelText");
                skinnedPanel = true;
            }
                
            foreach (Control ctrl in controls)
            {
                ThemeLabel label = ctrl as ThemeLabel;
                if (label != null)
                {
                    ctrl.ForeColor = color;

                    // ThemeFont.Normal and unknown values leave the font unchanged.
                    switch (label.ThemeFont)
                    {
                        case ThemeFont.Bold: ctrl.Font = _superForm.BoldFont;
                            break;
                        case ThemeFont.Medium: ctrl.Font = _superForm.MediumFont;
                            break;
                        case ThemeFont.Title: ctrl.Font = _superForm.TitleFont;
                            break;
                        case ThemeFont.Header: ctrl.Font = _superForm.HeaderFont;
                            break;
                        case ThemeFont.Field: ctrl.Font = _superForm.FieldFont;
                            break;
                        case ThemeFont.Normal:
                        default:
                            break;
                    }

                    // A label's own ThemeColor list overrides the colour: its first entry is the
                    // name and the whole list is passed along with it.
                    if (label.ThemeColor != null && label.ThemeColor.Length > 0)
                        ctrl.ForeColor = GetThemeColor(color, label.ThemeColor[0], label.ThemeColor);

                    ShadowLabel sl = label as ShadowLabel;
                    if (sl != null)
                    {
                        // Only the exact string "false" hides drop shadows; any other value, or no
                        // property, sets the shadow colour.
                        if (GetThemeProperty("UseTextDropShadows", "true") == "false")
                            sl.DropShadow.Visible = false;
                        else
                            sl.DropShadow.Color = GetThemeColor(Color.Black, "TextShadowColor");
                    }
                }

                if (ctrl is RadioButton)
                    ctrl.ForeColor = color;
                else if (ctrl is CheckBox)
                    ctrl.ForeColor = color;

                // Buttons get the theme button skin; only controls deriving from Panel are
                // descended into.
                if (ctrl is SkinnedButton)
                {
                    ((SkinnedButton)ctrl).Skin = _superForm.Theme.ButtonSkin;
                }
                else if ( ctrl is Panel)
                {

                    SkinnedPanel panel = ctrl as SkinnedPanel;
                    if (panel != null && _superForm != null)
                    {
                        panel.Skin = _superForm.Theme.Images["GlassPanelSkin"];
                    }

                    UpdateChildControlTheme(ctrl.Controls, ctrl, skinnedPanel);
                }
            }
        }

        protected Color GetThemeColor(Color defaultColor, string name, params string[] inherit)
        {
            if (_superForm == null)
                return defaultColor;

            Color c = _superForm.Theme.Colors[name, inherit];
            // Color.Empty from the theme means the name was not found, so the default is used.
            if (c == Color.Empty)
                return defaultColor;

            return c;
        }

        protected string GetThemeProperty(string name, string defaultValue)
        {
            if (_superForm == null)
                return defaultValue;

            // The key is checked first, so a missing property yields the default instead of an
            // indexer lookup.
            if (_superForm.Theme.Properties.Dictionary.Contains(name))
                return _superForm.Theme.Properties[name];

            return defaultValue;
        }

        protected internal virtual void HandleKeyDown(object sender, KeyEventArgs e)
        {
            // KeyData must match exactly, so the combination with an extra modifier such as Shift
            // is ignored.
            if (e.KeyData == (Keys.F10 | Keys.Control | Keys.Alt))
            {
                HandleSelectExistingLicense();
                return;
            }

            if (e.KeyData == (Keys.F11 | Keys.Control | Keys.Alt))
            {
                HandleNewSerial();
                return;
            }
        }

        protected virtual void HandleNewSerial()
        {
            // Runs only when the license allows serial unlocking; it asks for a new serial, marks
            // the form unshown, retries with the same license file, then returns Retry.
            if (Limit == null || Limit.License.CanUnlockBySerial == false) return;

            SecureLicenseContext context = SuperForm.Context;
            context.RequestInfo.ShouldGetNewSerialNumber = true;
            context.HasFormBeenShown = false;
            context.RetryWith(Limit.License.LicenseFile, null);

            Return(FormResult.Retry);
        }

        protected virtual void HandleSelectExistingLicense()
        {
            // The chosen file is loaded, then saved into the shared folder under the same file
            // name.
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Title = SR.GetString("UI_SelectLicenseFile");
                dialog.Filter = string.Format("{0} (*.lic)|*.lic;*.lic.xml", SR.GetString("UI_LicenseFiles"));
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    string fileName = dialog.FileName;
                    try
                    {
                        LicenseFile licenseFile = new LicenseFile(fileName);

                        string destPath = System.IO.Path.Combine(Config.SharedFolder, System.IO.Path.GetFileName(fileName));

                        if (System.IO.File.Exists(destPath))
                        {
                            DialogResult overwrite = ShowMessageBox("UI_LicenseFileExists", null, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
                            // Anything but Yes leaves without saving or retrying.
                            if (overwrite != DialogResult.Yes) return;
                        }
                        licenseFile.Save(destPath, false, LicenseSaveType.Normal, false, true);

                        SuperForm.Context.RetryWith(licenseFile, null);

                        Return(FormResult.Retry);
                    }
                    catch (Exception ex)
                    {
                        // Load or save failures are shown in an exception box, and the panel stays
                        // open.
                        ShowException(null, ex, null, MessageBoxExOptions.SupportButtons, MessageBoxButtons.OK);
                    }
                }
            }
        }

        protected virtual void HandleEula()
        {
            ShowPage("EULA", null);
        }

        protected void AddLicenseAgreementLink()
        {
            // No link is added when the license has no EULA address.
            if (Limit.License.EulaAddress == null)
                return;

            Label _eulaLink = AddBottomLabel("UI_LicenseAgreement", "#", Images.License_png);
            // Placed 4 pixels right of the form's leftmost button edge; a click opens the "EULA"
            // page through HandleEula.
            _eulaLink.Left = SuperForm.LeftmostButtonEdge + 4;
            _eulaLink.BringToFront();
            _eulaLink.Click += new EventHandler(_eulaLink_LinkClicked);
        }

        void _eulaLink_LinkClicked(object sender, EventArgs e)
        {
            HandleEula();
        }

        protected virtual void HandleBuyNow()
        {
            // Does nothing unless the Limit is an IPurchaseLimit; its purchase URL is resolved
            // against the form's context before opening.
            if (Limit is IPurchaseLimit)
                SharedToolbox.OpenUrl(Toolbox.ResolveUrl(((IPurchaseLimit)Limit).PurchaseUrl, _superForm.Context).ToString(), true);
        }

        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // SuperFormPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.AutoSize = true;
            this.Name = "SuperFormPanel";
            this.ResumeLayout(false);
        }
    }
}
