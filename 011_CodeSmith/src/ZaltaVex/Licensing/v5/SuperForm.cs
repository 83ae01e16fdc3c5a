/*
 * Hosts a licensing dialog that swaps content panels in and out of one window and applies a theme
 * to its header, footer and support area. ShowPanel places a panel in the host area. When it
 * pushes, the previous panel and theme are saved on stacks. Return later pops them to reshow the
 * earlier panel or close the dialog, and GetResult pumps messages until a nested panel reports
 * back. When form effects are on, each visible change is captured as bitmaps and cross-faded by an
 * overlay control. Theme changes are debounced and reapplied by UpdateFromTheme, which recolours
 * the chrome and caches DPI-scaled copies of theme images and lazily built fonts.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Reflection;
using System.Security.Permissions;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// UI Form class that show UI panels and applies an overall look and feel, including branding from the theme resources.
	/// </summary>
	sealed class SuperForm : Form
	{
		[EditorBrowsable(EditorBrowsableState.Never)]
		public SuperForm(SecureLicenseContext context)
        {
			// The font is set before InitializeComponent so the designer layout and DPI scaling
			// are based on it. If none of the listed families is installed, the inherited font is
			// kept.
			_context = context;
            AutoScaleMode = AutoScaleMode.Dpi;
            this.Font = GetInstalledFont(9.0F, FontStyle.Regular, new string[] { "Segoe UI", "Tahoma" }) ?? this.Font;

            InitializeComponent();

			// The scale factor is captured once, after designer initialization, and reused for
			// every panel, bottom control and theme image scaled later.
			if (_scaleFactor == SizeF.Empty)
				_scaleFactor = AutoScaleFactor;

            AutoScaleMode = AutoScaleMode.Dpi;

            BackColor = SuperFormTheme.DefaultBaseColor;
			Icon = ZaltaVex.Licensing.v5.Images.Shield_ico;
			// The cross-fade overlay is added directly to the form, sized to the client panel and
			// hidden. It only appears while Fade runs. Its Finished event completes a panel switch
			// started with effects on.
			_fader = new CrossFadeControl();
			_fader.SetBounds(0, 0, _clientPanel.Width, _clientPanel.Height);
			_fader.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			_fader.Visible = false;
			_fader.Finished += new EventHandler(_fader_Finished);
			Controls.Add(_fader);

			// A placeholder panel is active until the first real panel is shown. ShowPanel never
			// pushes a BlankPanel onto the panel stack.
			_blankPanel = new BlankPanel();
			_blankPanel._superForm = this;
            _activePanel = _blankPanel;
			_hostPanel.Controls.Add(_blankPanel);

			if (context != null && context.SupportInfo != null)
				this.Text = context.SupportInfo.Product;
			else
				this.Text = null;

			_theme.Changed += new ChangeEventHandler(_theme_Changed);
			_helpIcon.Image = Images.Help_png;

			InitializeSupportPanel();
		}

		/// <summary>
		/// Debounces theme changes. Each change restarts a one-shot 100 ms timer, so a burst of
		/// edits triggers a single UpdateFromTheme. The timer is created disabled (-1, -1) and
		/// armed only here.
		/// </summary>
		void _theme_Changed(object sender, ChangeEventArgs e)
		{
			if (_themeTimer == null)
				_themeTimer = new System.Threading.Timer(InvokeUpdateFromTheme, null, -1, -1);

			_themeTimer.Change(100, -1);
		}

		/// <summary>
		/// Runs on a thread-pool thread. UpdateFromTheme marshals itself to the UI thread.
		/// </summary>
		void InvokeUpdateFromTheme(object state)
        {
            UpdateFromTheme();
        }

		protected override void Dispose( bool disposing )
		{
			// Disposal requested from another thread is re-queued onto the UI thread with
			// BeginInvoke, so the cleanup below always runs on the thread that owns the controls.
			if (InvokeRequired)
			{
				if (IsDisposed)
					return;

				BeginInvoke(new DisposeDelegate(Dispose), new object[] { disposing });

				return;
			}
			else if (IsDisposed)
				return;
			else if (!disposing)
				base.Dispose(disposing);

			// Panels are owned by the form once hosted, so every panel ever shown is disposed
			// here, not just the active one.
			foreach (IDisposable disposable in _hostedPanels)
				disposable.Dispose();

			if (_mediumFont != null)
				_mediumFont.Dispose();

			if (_headerFont != null)
				_headerFont.Dispose();
			
			if (_titleFont != null)
				_titleFont.Dispose();

			if (_fieldFont != null)
				_fieldFont.Dispose();

			if (_fixedFont != null)
				_fixedFont.Dispose();

			if (_boldFont != null)
				_boldFont.Dispose();

			// Only scaled copies created by GetScaledImage are in this list. The theme's own
			// images are left alone.
			foreach (Image img in _scaledImages)
				img.Dispose();

			// Calls the base class directly because this class's DestroyHandle override only
			// resets the activation flag.
			base.DestroyHandle();

			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this._logoImage = new ZaltaVex.Licensing.v5.SystemCursorPictureBox();
			this._clientPanel = new ZaltaVex.Licensing.v5.BufferedPanel();
			this._supportPanel = new ZaltaVex.Licensing.v5.GradientPanel();
			this._supportLabelGradient = new ZaltaVex.Licensing.v5.GradientPanel();
			this._supportLabel = new ZaltaVex.Licensing.v5.ShadowLabel();
			this._hostPanel = new ZaltaVex.Licensing.v5.BufferedPanel();
			this._headerPanel = new ZaltaVex.Licensing.v5.GradientPanel();
			this._subTitleLabel = new ZaltaVex.Licensing.v5.ShadowLabel();
			this._headerPanelSplitter = new ZaltaVex.Licensing.v5.GradientPanel();
			this._titleLabel = new ZaltaVex.Licensing.v5.ShadowLabel();
			this._bottomPanel = new ZaltaVex.Licensing.v5.GradientPanel();
			this._controlPanel = new ZaltaVex.Licensing.v5.GradientPanel();
			this._helpIcon = new ZaltaVex.Licensing.v5.SkinnedButton();
			((System.ComponentModel.ISupportInitialize)(this._logoImage)).BeginInit();
			this._clientPanel.SuspendLayout();
			this._supportPanel.SuspendLayout();
			this._supportLabelGradient.SuspendLayout();
			this._headerPanel.SuspendLayout();
			this._bottomPanel.SuspendLayout();
			this._controlPanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// _logoImage
			// 
			this._logoImage.BackColor = System.Drawing.Color.Transparent;
			this._logoImage.Location = new System.Drawing.Point(3, 3);
			this._logoImage.Name = "_logoImage";
			this._logoImage.Size = new System.Drawing.Size(134, 27);
			this._logoImage.TabIndex = 1;
			this._logoImage.TabStop = false;
			this._logoImage.Click += new System.EventHandler(this._logoImage_Click);
			// 
			// _clientPanel
			// 
			this._clientPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this._clientPanel.Controls.Add(this._supportPanel);
			this._clientPanel.Controls.Add(this._hostPanel);
			this._clientPanel.Controls.Add(this._headerPanel);
			this._clientPanel.Controls.Add(this._bottomPanel);
			this._clientPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._clientPanel.Location = new System.Drawing.Point(0, 0);
			this._clientPanel.Name = "_clientPanel";
			this._clientPanel.Size = new System.Drawing.Size(684, 463);
			this._clientPanel.TabIndex = 0;
			// 
			// _supportPanel
			// 
			this._supportPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
			this._supportPanel.BackColor2 = System.Drawing.Color.FromArgb(183, 213, 251);
			this._supportPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this._supportPanel.Controls.Add(this._supportLabelGradient);
			this._supportPanel.GradientAngle = 135F;
			this._supportPanel.Location = new System.Drawing.Point(0, 401);
			this._supportPanel.Name = "_supportPanel";
			this._supportPanel.Size = new System.Drawing.Size(170, 19);
			this._supportPanel.TabIndex = 5;
			// 
			// _supportLabelGradient
			// 
			this._supportLabelGradient.BackColor2 = System.Drawing.Color.FromArgb(55, 88, 148);
			this._supportLabelGradient.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this._supportLabelGradient.Controls.Add(this._supportLabel);
			this._supportLabelGradient.GradientOffset = new System.Drawing.Point(140, 0);
			this._supportLabelGradient.GradientScale = new System.Drawing.Point(25, 0);
			this._supportLabelGradient.Location = new System.Drawing.Point(0, 1);
			this._supportLabelGradient.Name = "_supportLabelGradient";
			this._supportLabelGradient.Size = new System.Drawing.Size(170, 20);
			this._supportLabelGradient.TabIndex = 1;
			// 
			// _supportLabel
			// 
			this._supportLabel.ForeColor = System.Drawing.Color.White;
			this._supportLabel.Location = new System.Drawing.Point(7, 1);
			this._supportLabel.Name = "_supportLabel";
			this._supportLabel.Size = new System.Drawing.Size(90, 15);
			this._supportLabel.TabIndex = 1;
			this._supportLabel.Text = "#UI_SupportInfo";
			this._supportLabel.ThemeFont = ZaltaVex.Licensing.v5.ThemeFont.Bold;
			// 
			// _hostPanel
			// 
			this._hostPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this._hostPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			this._hostPanel.Location = new System.Drawing.Point(0, 59);
			this._hostPanel.Name = "_hostPanel";
			this._hostPanel.Size = new System.Drawing.Size(684, 362);
			this._hostPanel.TabIndex = 0;
			// 
			// _headerPanel
			// 
			this._headerPanel.BackColor = System.Drawing.Color.FromArgb(1, 53, 103);
			this._headerPanel.BackColor2 = System.Drawing.Color.FromArgb(1, 36, 71);
			this._headerPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this._headerPanel.Controls.Add(this._subTitleLabel);
			this._headerPanel.Controls.Add(this._headerPanelSplitter);
			this._headerPanel.Controls.Add(this._titleLabel);
			this._headerPanel.Dock = System.Windows.Forms.DockStyle.Top;
			this._headerPanel.GradientAngle = 90F;
			this._headerPanel.GradientOffset = new System.Drawing.Point(0, 10);
			this._headerPanel.GradientStyle = ZaltaVex.Licensing.v5.GradientStyle.Reflected;
			this._headerPanel.Location = new System.Drawing.Point(0, 0);
			this._headerPanel.Name = "_headerPanel";
			this._headerPanel.Size = new System.Drawing.Size(684, 59);
			this._headerPanel.TabIndex = 1;
			this._headerPanel.Visible = false;
			// 
			// _subTitleLabel
			// 
			this._subTitleLabel.ForeColor = System.Drawing.Color.White;
			this._subTitleLabel.Location = new System.Drawing.Point(18, 29);
			this._subTitleLabel.Name = "_subTitleLabel";
			this._subTitleLabel.Size = new System.Drawing.Size(660, 23);
			this._subTitleLabel.TabIndex = 1;
			// 
			// _headerPanelSplitter
			// 
			this._headerPanelSplitter.BackColor = System.Drawing.Color.FromArgb(64, 105, 174);
			this._headerPanelSplitter.BackColor2 = System.Drawing.Color.FromArgb(183, 213, 251);
			this._headerPanelSplitter.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this._headerPanelSplitter.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._headerPanelSplitter.GradientStyle = ZaltaVex.Licensing.v5.GradientStyle.Reflected;
			this._headerPanelSplitter.Location = new System.Drawing.Point(0, 57);
			this._headerPanelSplitter.Name = "_headerPanelSplitter";
			this._headerPanelSplitter.Size = new System.Drawing.Size(684, 2);
			this._headerPanelSplitter.TabIndex = 0;
			// 
			// _titleLabel
			// 
			this._titleLabel.ForeColor = System.Drawing.Color.White;
			this._titleLabel.Location = new System.Drawing.Point(9, 8);
			this._titleLabel.Name = "_titleLabel";
			this._titleLabel.Size = new System.Drawing.Size(669, 30);
			this._titleLabel.TabIndex = 0;
			this._titleLabel.ThemeFont = ZaltaVex.Licensing.v5.ThemeFont.Header;
			// 
			// _bottomPanel
			// 
			this._bottomPanel.BackColor = System.Drawing.Color.White;
			this._bottomPanel.BackColor2 = System.Drawing.Color.FromArgb(204, 204, 220);
			this._bottomPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this._bottomPanel.Controls.Add(this._controlPanel);
			this._bottomPanel.Dock = System.Windows.Forms.DockStyle.Bottom;
			this._bottomPanel.GradientAngle = 90F;
			this._bottomPanel.Location = new System.Drawing.Point(0, 421);
			this._bottomPanel.Name = "_bottomPanel";
			this._bottomPanel.Size = new System.Drawing.Size(684, 42);
			this._bottomPanel.TabIndex = 0;
			// 
			// _controlPanel
			// 
			this._controlPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this._controlPanel.BackColor = System.Drawing.Color.FromArgb(204, 204, 220);
			this._controlPanel.BackColor2 = System.Drawing.Color.White;
			this._controlPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
			this._controlPanel.Controls.Add(this._helpIcon);
			this._controlPanel.GradientAngle = -90F;
			this._controlPanel.Location = new System.Drawing.Point(0, 5);
			this._controlPanel.Name = "_controlPanel";
			this._controlPanel.Size = new System.Drawing.Size(684, 32);
			this._controlPanel.TabIndex = 0;
			// 
			// _helpIcon
			// 
			this._helpIcon.AcceptsFocus = false;
			this._helpIcon.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
			this._helpIcon.Location = new System.Drawing.Point(6, 4);
			this._helpIcon.Name = "_helpIcon";
			this._helpIcon.ShouldDrawFocus = false;
			this._helpIcon.Size = new System.Drawing.Size(24, 24);
			this._helpIcon.TabIndex = 0;
			this._helpIcon.UseVisualStyleBackColor = true;
			this._helpIcon.Visible = false;
			this._helpIcon.Click += new System.EventHandler(this._helpIcon_Click);
			// 
			// SuperForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.ClientSize = new System.Drawing.Size(684, 463);
			this.Controls.Add(this._clientPanel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.KeyPreview = true;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "SuperForm";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SuperForm_KeyDown);
			this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.SuperForm_KeyUp);
			((System.ComponentModel.ISupportInitialize)(this._logoImage)).EndInit();
			this._clientPanel.ResumeLayout(false);
			this._supportPanel.ResumeLayout(false);
			this._supportLabelGradient.ResumeLayout(false);
			this._headerPanel.ResumeLayout(false);
			this._bottomPanel.ResumeLayout(false);
			this._controlPanel.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		public SecureLicenseContext Context
		{
			get { return _context; }
		}

		/// <summary>
		/// Assigning null installs a fresh default theme. Assigning the same instance does nothing.
		/// Otherwise the Changed handler is moved from the old theme to the new one, and the chrome
		/// is restyled at once.
		/// </summary>
		public SuperFormTheme Theme
		{
			get { return _theme; }
			set
			{
				if (value == null)
					value = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);

				if (!ReferenceEquals(_theme, value))
				{
					_theme.Changed -= new ChangeEventHandler(_theme_Changed);
					_theme = value;
					_theme.Changed += new ChangeEventHandler(_theme_Changed);
					UpdateFromTheme();
				}
			}
		}

		/// <summary>
		/// The lazily created fonts below are derived from the form font, cached in fields and
		/// disposed with the form. For example, a 9 pt base font gives a 12 pt MediumFont, a 13 pt
		/// FieldFont and an 11 pt bold HeaderFont.
		/// </summary>
		public Font MediumFont
		{
			get
			{
                if (_mediumFont == null)
                {
                    _mediumFont = new System.Drawing.Font(Font.FontFamily, Font.Size + 3, Font.Style);
                }
                return _mediumFont;
			}
		}

		public Font FieldFont
		{
			get
			{
				if (_fieldFont == null)
				{
                    _fieldFont = new System.Drawing.Font(Font.FontFamily, Font.Size + 4, Font.Style);
				}
				return _fieldFont;
			}
		}

		public Font FixedFont
		{
			get
			{
				// Tries monospaced families in order at 16 pt and falls back to the generic
				// monospace family if none is installed.
				if (_fixedFont == null)
					_fixedFont = GetInstalledFont(16, FontStyle.Regular, new string[] { "Consolas", "Lucida Console", "Courier New" })
                        ?? new Font(FontFamily.GenericMonospace, 16,FontStyle.Regular);
                return _fixedFont;
			}
		}

        /// <summary>
        /// Returns the first family that is really installed, or null. System.Drawing silently
        /// substitutes another family when a name is unknown, so the created font's Name is
        /// compared with the request. Each mismatch is disposed before the next candidate is tried.
        /// </summary>
        internal static Font GetInstalledFont(float size, FontStyle style, params string[] families)
        {
            foreach (string family in families)
            {
                Font f = new Font(family, size, style);
                if (string.Compare(f.Name, family, StringComparison.OrdinalIgnoreCase) == 0)
                    return f;

                f.Dispose();
            }

            return null;
        }

		public Font TitleFont
		{
			get
			{
				if (_titleFont == null)
				{
                    // The form's own font name is the last candidate, so this normally resolves
                    // even when none of the preferred families exist.
                    _titleFont = GetInstalledFont(Font.Size + 6, FontStyle.Bold, new string[] { "Segoe UI Light", "Segoe UI", "Tahoma", Font.Name });
				}
				return _titleFont;
			}
		}

		public Font HeaderFont
		{
			get
			{
				if (_headerFont == null)
				{
                    _headerFont = new System.Drawing.Font(Font.FontFamily, Font.Size + 2, Font.Style | FontStyle.Bold);
				}
				return _headerFont;
			}
		}

		public Font BoldFont
		{
			get
			{
				if (_boldFont == null)
				{
                    _boldFont = new System.Drawing.Font(Font, Font.Style | FontStyle.Bold);
				}
				return _boldFont;
			}
		}

		public DropShadow LightShadow
		{
			// Created on first use with 2-pixel offsets and opacity 19, then shared by every
			// caller.
			get { return _lightShadow ?? (_lightShadow = new DropShadow() { Opacity = 19, OffsetX = 2, OffsetY = 2 }); }
		}

		protected override System.Windows.Forms.CreateParams CreateParams
		{
			[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
			get
			{
				CreateParams cp = base.CreateParams;
				// The drop-shadow window class style is added only on these two OS products.
				if (ZaltaVex.Licensing.v5.OSRecord.ThisMachine.Product == ZaltaVex.Licensing.v5.OSProduct.WindowsXP || ZaltaVex.Licensing.v5.OSRecord.ThisMachine.Product == ZaltaVex.Licensing.v5.OSProduct.Windows2003)
					cp.ClassStyle |= 0x00020000; // CS_DROPSHADOW
				return cp;
			}
		}

		internal FormResult FormResult
		{
			get { return _formResult; }
		}

		public SuperFormPanel ActivePanel
		{
			get { return _activePanel; }
		}

		/// <summary>
		/// Does not call the base implementation. It only clears the flag so the next activation
		/// calls Activate again.
		/// </summary>
		protected override void DestroyHandle()
		{
            _activated = false;
		}

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
        }

        protected override void OnLayout(LayoutEventArgs levent)
        {
            base.OnLayout(levent);
        }

		protected override void OnActivated(EventArgs e)
		{
			base.OnActivated(e);
            // On the first activation after creation or handle reset, Activate is called once more
            // to bring the window forward. The flag prevents this from recursing on every
            // activation.
            if (!_activated)
            {
                _activated = true;
                Activate();
            }

			if (_activePanel != null)
				_activePanel.FormActivated();
		}


		protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
		{
			base.OnClosing (e);
			// The active panel can veto closing.
			if (_activePanel != null && !_activePanel.CanClose)
			{
				e.Cancel = true;
				return;
			}
			// A close that did not come through Return, such as the title bar close button,
			// empties the panel stack. It then goes through Return with Cancel plus
			// DontReshowPanel, so nothing is reshown and the result becomes Cancel.
			if (!_closedByReturn)
			{
				_panelStack.Clear();
				Return(FormResult.Cancel | FormResult.DontReshowPanel);
			}
		}

		protected override void SetVisibleCore(bool value)
		{
			// With effects on, hiding is done by invoking the non-public Control.SetState through
			// reflection with the arguments 2 and false, and the base call is skipped. Showing
			// activates first and then displays the panel that ShowPanel deferred while the form
			// was invisible.
			if (_context.SupportInfo.UseFormEffects)
			{
				if (!value)
				{
					try
					{
						MethodInfo method = typeof(System.Windows.Forms.Control).GetMethod("SetState", BindingFlags.Instance | BindingFlags.NonPublic);
						method.Invoke(this, new object[] { 2, false });
						return;
					}
					catch (Exception ex)
					{
						MessageBoxEx.ShowException(ex);
					}
				}
				else
				{
					Activate();
					if (_firstPanel != null)
					{
						base.SetVisibleCore(value);
						ShowPanel(_firstPanel, _firstPush);
						// After the first panel is placed, the start position is switched to
						// Manual so later show calls keep the window where it is.
						StartPosition = System.Windows.Forms.FormStartPosition.Manual;
						return;
					}
				}
			}
			base.SetVisibleCore(value);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// A window closed without Return reports Closed rather than a panel's result.
			if (!_closedByReturn)
			{
				_panelStack.Clear();
				_formResult = FormResult.Closed;
			}

			// Clears the active panel, and with it the panel and theme stacks' current state,
			// after the window is gone.
			ShowPanel(null, false);
		}

		private void _logoImage_Click(object sender, EventArgs e)
		{
			// The logo's Tag holds the company URL resolved in UpdateFromTheme. With no URL, the
			// click does nothing.
			Uri url = _logoImage.Tag as Uri;

			if (url != null)
				SharedToolbox.OpenUrl(url.ToString(), true);
		}

		public void ShowPreviewPanel(SuperFormPanel panel)
		{
			ShowPanel(panel, false);
		}

		/// <summary>
		/// Switches the hosted panel. If push is true, the current panel and theme are saved so
		/// Return can restore them. Passing null only clears the active panel and makes the next
		/// call not push.
		/// </summary>
		internal void ShowPanel(SuperFormPanel panel, bool push)
		{
			// Before the window is visible, and when effects are on or there is no context, the
			// request is only remembered. SetVisibleCore replays it after the base show, so the
			// first panel can fade in.
			if (!Visible)
			{
				if (_context == null || _context.SupportInfo.UseFormEffects)
				{
					_firstPanel = panel;
					_firstPush = push;
					return;
				}
			}

			_firstPanel = null;

			using (Toolbox.ThreadBoost(System.Threading.ThreadPriority.Highest))
			{
				Thread.CurrentThread.Priority = System.Threading.ThreadPriority.Highest;
				Bitmap clientBmp = null, clientBmp2 = null;

				// The thread-priority boost and field writes above happen on the calling thread;
				// everything from here on runs on the UI thread.
				if (this.InvokeRequired)
				{
					this.Invoke(new ShowPanelDelegate(ShowPanel), new object[] { panel, push });
					return;
				}

				if (_noPushOnNext)
				{
					push = false;
					_noPushOnNext = false;
				}

                bool showFormEffects = this._context.SupportInfo.UseFormEffects && !Toolbox.IsTerminalServices;
                if (showFormEffects)
				{
					// A snapshot of the current client area is drawn over everything with zero
					// fade time. This hides the rebuild below until the fade to the new state
					// starts.
					clientBmp = GetClientBitmap();
                }

                // Focus is moved out of the bottom bar and the host panel before their contents
                // are replaced.
                if (_controlPanel.ContainsFocus)
				{
					this.SelectNextControl(_controlPanel, true, true, true, true);
				}

                if (push && _hostPanel.Controls.Count > 0 && !(_hostPanel.Controls[0] is BlankPanel))
				{
					_panelStack.Push(_hostPanel.Controls[0]);
				}

                if (_hostPanel.ContainsFocus)
				{
					this.SelectNextControl(_hostPanel, true, true, true, true);
				}

                // Reset so the header appears only if SetHeader runs during this switch.
                _headerSet = false;

                if (showFormEffects && clientBmp != null)
				{
					_fader.Fade(clientBmp, null, 0);
                }

                // Every push saves the current theme and makes it read-only. Stack.ToArray lists
                // items from top to bottom, so once two or more are saved the form reverts to the
                // earliest saved theme. A non-push switch pops one saved theme instead and applies
                // it if it differs.
                if (push)
                {
                    _themeStack.Push(_theme);
                    _theme.MakeReadOnly();
                    if (_themeStack.Count > 1)
                    {
                        object[] themeStack2 = _themeStack.ToArray();
                        this.Theme = themeStack2[themeStack2.Length - 1] as SuperFormTheme;
                    }
                }
                else if (_themeStack.Count > 0)
                {
                    SuperFormTheme newTheme = _themeStack.Pop() as SuperFormTheme;
                    if (!ReferenceEquals(newTheme, _theme))
                        this.Theme = newTheme;
                }

				AcceptButton = null;
				CancelButton = null;

				if (panel != null)
				{
                    _activePanel = panel;
					ClearBottomControls();
					panel._superForm = this;

					// LoadPanel runs only the first time a panel is hosted. InitializePanel runs
					// on every show.
					if (!_hostedPanels.Contains(panel))
					{
						_hostedPanels.Add(panel);
						panel.LoadPanel(this.Context);
					}

					panel.Dock = DockStyle.Fill;
					panel.InitializePanel();
                    // Buttons in the footer are reset to DialogResult.None, so clicking them does
                    // not close the dialog on its own.
                    foreach (Control ctrl in _controlPanel.Controls)
                    {
                        if (ctrl is Button)
                            ((Button)ctrl).DialogResult = DialogResult.None;
                    }

					UpdateFromTheme();

                    SR.LocalizeControl(panel, true);

					KeepSupportVisible(panel.KeepSupportVisible);
					if (!panel.KeepSupportVisible)
						HideSupportPanel();
				}

				// The header stays hidden when both labels are empty, even if SetHeader was
				// called.
				if (_titleLabel.Text.Length == 0 && _subTitleLabel.Text.Length == 0)
					_headerPanel.Visible = false;
				else
					_headerPanel.Visible = _headerSet;

				if (panel != null)
				{
					// With effects on, PanelShown(true) and clearing _firstInitialization are
					// deferred to _fader_Finished, after the 65-step fade from the old snapshot to
					// the new one. Without effects they happen immediately.
					if (showFormEffects && clientBmp != null)
					{
						_hostPanel.Controls.Clear();
						_hostPanel.Controls.Add(panel);
						panel.PanelShown(false);
						// Panels are scaled only on their first showing, so a panel reshown from
						// the stack is not scaled twice.
						if (panel._firstInitialization)
							panel.Scale(_scaleFactor);
						clientBmp2 = GetClientBitmap();
						_fader.Fade(clientBmp, clientBmp2, 65);
					}
					else
					{
						_hostPanel.Controls.Clear();
						_hostPanel.Controls.Add(panel);
						panel.PanelShown(false);
						if (panel._firstInitialization)
							panel.Scale(_scaleFactor);
						panel.PanelShown(true);
						panel._firstInitialization = false;
					}
					_closedByReturn = false;
				}
				else
				{
					// After clearing, the next ShowPanel will not push, so the panel shown after a
					// close or return is not stacked on top of nothing.
					_noPushOnNext = true;
					_activePanel = null;
				}
			}
		}

		/// <summary>
		/// Completes a panel switch made with effects by telling the panel it is fully shown.
		/// </summary>
		private void _fader_Finished(object sender, EventArgs e)
		{
			if (_activePanel != null)
			{
				_activePanel.PanelShown(true);
				_activePanel._firstInitialization = false;
			}
		}

		/// <summary>
		/// Captures the client panel as a bitmap. The support panel is drawn in on top at its own
		/// location when it is visible, because it overlaps the host area. Returns null if the
		/// capture fails.
		/// </summary>
		private Bitmap GetClientBitmap()
		{
			using (Toolbox.ThreadBoost(ThreadPriority.Highest))
			{
				Bitmap result = Toolbox.GetControlAsBitmap(_clientPanel);
				if (result == null)
					return null;

				if (_supportPanel.Visible)
				{
					using (Bitmap child = Toolbox.GetControlAsBitmap(_supportPanel))
					using (Graphics g = Graphics.FromImage(result))
						g.DrawImage(child, _supportPanel.Location);
				}

				return result;
			}
		}

		/// <summary>
		/// With a stacked parent panel, attaches a callback to it and pumps messages every 10 ms
		/// until HandleSubPanelResult pops the wait stack, or the form is disposed or closed by
		/// Return. For example, with one waiter the loop runs while the count stays at 1. Without a
		/// stacked panel it returns the stored form result at once.
		/// </summary>
		internal FormResult GetResult()
		{
			if (_panelStack.Count > 0)
			{
				SuperFormPanel panel = _panelStack.Peek() as SuperFormPanel;
				panel._callBack = new PanelResultHandler(HandleSubPanelResult);
				_waitStack.Push(panel);
				int size = _waitStack.Count;

				while (_waitStack.Count == size && !IsDisposed && !_closedByReturn)
				{
					Application.DoEvents();
					Thread.Sleep(10);
				}
				return _waitResult;
			}
			else
				return _formResult;
		}

		private FormResult _waitResult;

		/// <summary>
		/// Invoked from Return through the panel's callback. Popping the wait stack is what ends
		/// the loop in GetResult.
		/// </summary>
		private void HandleSubPanelResult(FormResult result)
		{
			_waitStack.Pop();
			_waitResult = result;
		}

		/// <summary>
		/// Ends the current panel. The DontReshowPanel flag is stripped from the stored result. If
		/// a panel was pushed beneath, it is popped, its callback gets the result and it is
		/// reshown. If nothing was pushed, the active panel is cleared and the dialog closes with
		/// DialogResult OK.
		/// </summary>
		internal void Return(FormResult result)
		{
			if (InvokeRequired)
			{
				// When the form is already disposed, the close is only recorded and nothing is
				// marshaled to the UI thread.
				if (IsDisposed)
				{
					_closedByReturn = true;
					this.DialogResult = DialogResult.OK;
					return;
				}

				Invoke(new ReturnDelegate(Return), new object[] { result });
				return;
			}

			bool dontReshow = ((result & FormResult.DontReshowPanel) != 0);
			result &= ~FormResult.DontReshowPanel;

			_formResult = result;

			if (_panelStack.Count > 0)
			{
				SuperFormPanel upPanel = _panelStack.Pop() as SuperFormPanel;
				if (upPanel._callBack != null)
				{
					PanelResultHandler resultHandler = upPanel._callBack;
					upPanel._callBack = null;

					// The stack top is recorded before the callback runs. If the callback leaves a
					// different panel on top, that panel is replaced by the popped one and nothing
					// is reshown here.
					object top = null;
					if (_panelStack.Count > 0)
						top = _panelStack.Peek();

					resultHandler(result);

					if (top != null || _panelStack.Count > 0)
					{
						if (_panelStack.Count > 0 && _panelStack.Peek() != top)
						{
							_panelStack.Pop();
							_panelStack.Push(upPanel);
							return;
						}
					}
				}

				// Retry closes the dialog immediately, whatever is still on the stack.
				if (result == FormResult.Retry)
				{
					ShowPanel(null, false);
					_closedByReturn = true;
					this.DialogResult = DialogResult.OK;
					return;
				}

				// A panel marked to skip on success is not reshown when the result is Success.
				if (upPanel._skipPopOnSuccess)
				{
					dontReshow = (dontReshow || result == FormResult.Success);
				}

				if (!dontReshow)
					ShowPanel(upPanel, false);
			}
			else
			{
				ShowPanel(null, false);
				_closedByReturn = true;
				this.DialogResult = DialogResult.OK;
			}
		}

		/// <summary>
		/// Lays footer controls out from right to left. Each control is placed left of the previous
		/// one, and the running edge grows by its scaled width plus a gap, where -1 means 8.
		/// Example at scale 1.25: Right 684, edge 8, width 75 gives Left 601, gap 10, new edge 93.
		/// </summary>
		internal void AddBottomControl(Control ctrl, int buffer)
		{
			ShadowLabel slabel = ctrl as ShadowLabel;
			if (slabel != null)
				slabel.DropShadow.Visible = false;
			_controlPanel.Controls.Add(ctrl);
			ctrl.Scale(_scaleFactor);
			ctrl.Left = _controlPanel.Right - _nextControlEdge - ctrl.Width;
			if (buffer == -1)
				buffer = 8;
			buffer = (int)Math.Round((double)((float)buffer * _scaleFactor.Width), 0);
			_nextControlEdge += buffer + ctrl.Width;
			// A control with no explicit top is vertically centred in the bar.
			if (ctrl.Top == 0)
				ctrl.Top = (_controlPanel.Height - ctrl.Height) / 2;
			// Tab-stop controls get tab index 0 and are brought to the front, so the last one
			// added comes first in tab order.
			if (ctrl.TabStop)
			{
				ctrl.BringToFront();
				ctrl.TabIndex = 0;
			}
			ctrl.Anchor = AnchorStyles.Top | AnchorStyles.Right;
		}

		/// <summary>
		/// Must run before a new set of AddBottomControl calls: it resets the right-edge cursor to
		/// 8 and keeps only the logo and, if enabled, the help icon.
		/// </summary>
		internal void ClearBottomControls()
		{
			_controlPanel.Controls.Clear();
			_controlPanel.Controls.Add(_logoImage);
			_helpIcon.Visible = _context.ShowHelpButton;
			if (_context.ShowHelpButton)
			{
				_controlPanel.Controls.Add(_helpIcon);
				_logoImage.Left = _helpIcon.Right + 8 + _logoImage.Top;
			}
			else
				_logoImage.Left = _logoImage.Top;
			_nextControlEdge = 8;
		}

		/// <summary>
		/// Right edge of whatever occupies the left of the footer: the logo when visible with an
		/// image, else the help icon, else 6.
		/// </summary>
		internal int LeftmostButtonEdge
		{
			get
			{
				if (!_logoImage.Visible || _logoImage.Image == null)
				{
					if (!_helpIcon.Visible)
						return 6;
					else
						return _helpIcon.Right;
				}
				else
					return _logoImage.Right;
			}
		}

		internal void SetHeader(string title, string subTitle)
		{
			_headerSet = true;

			// The show or hide is animated only when the form is visible, the header's visibility
			// actually changes, no fade is running and the active panel is past its first
			// initialization. Otherwise it is set directly.
			if (Visible && _headerPanel.Visible != (title != null) && !_fader.IsFading && _activePanel != null && !_activePanel.FirstInitialization)
				ShowControlsWithEffects((TriBool)(title != null), _headerPanel, _titleLabel, _subTitleLabel);
			else
				_headerPanel.Visible = (title != null);

			_titleLabel.Text = SR.GetString(title);
			_subTitleLabel.Text = SR.GetString(subTitle);

			// With a subtitle the title shrinks to 18 pixels to make room. Without one it takes
			// the full 30.
			if (subTitle != null)
			{
				_titleLabel.Height = 18;
				_subTitleLabel.Visible = true;
			}
			else
			{
				_subTitleLabel.Visible = false;
				_titleLabel.Height = 30;
			}
		}

        internal DialogResult ShowDialogWithEffects(Form form)
		{
			Check.NotNull(form, "form");

			// Without effects the dialog is shown on whichever thread owns the form, marshaling
			// through Invoke when the caller is on another thread.
			if (!_context.SupportInfo.UseFormEffects || Toolbox.IsTerminalServices)
			{
				if (form.InvokeRequired)
					return (DialogResult)form.Invoke(new MethodInvokerForm(form.ShowDialog));
				else if (InvokeRequired)
				{
					if (form.IsHandleCreated)
						return form.ShowDialog();
					else
						return (DialogResult)Invoke(new ShowDialogWithEffectsDelegate(ShowDialogWithEffects), form);
				}
				else
					return form.ShowDialog(this);
			}

			if (InvokeRequired && !form.IsHandleCreated)
				return (DialogResult)Invoke(new ShowDialogWithEffectsDelegate(ShowDialogWithEffects), form);

			Bitmap clientBmp = GetClientBitmap();

			try
			{
				// The blur is queued with BeginInvoke, so it runs once the modal loop below starts
				// pumping messages and the client is blurred behind the dialog.
				BeginInvoke(new MethodInvoker(BlurClient));

				DialogResult result;

				if (form.InvokeRequired)
					result = (DialogResult)form.Invoke(new MethodInvokerForm(form.ShowDialog));
				else
					result = form.ShowDialog(InvokeRequired ? null : this);

				// After the dialog closes, the unblurred snapshot is painted immediately and the
				// overlay is hidden, which restores the live client area.
				_fader.Fade(clientBmp, null, 0);
				if (_fader.InvokeRequired)
				{
					_fader.Invoke(new MethodInvoker(_fader.Update));
					_fader.Invoke(new MethodInvoker(_fader.Hide));
				}
				else
				{
					_fader.Update();
					_fader.Hide();
				}

				return result;
			}
			finally
			{
				if (clientBmp != null)
					clientBmp.Dispose();
			}
		}

        /// <summary>
        /// Shows or hides every given control under one cross-fade. TriBool Default toggles each
        /// control separately. Any other value sets all of them to the resolved value.
        /// </summary>
        internal void ShowControlsWithEffects(TriBool show, params Control[] controls)
		{
			if (InvokeRequired)
			{
				Invoke(new ShowControlsWithEffectsDelegate(ShowControlsWithEffects), show, controls);
				return;
			}

				bool showFormEffects = _context.SupportInfo.UseFormEffects && !Toolbox.IsTerminalServices;

                Bitmap clientBmp = null, clientBmp2 = null;

				if (showFormEffects)
				{
					clientBmp = GetClientBitmap();
                    if (clientBmp != null)
                        _fader.Fade(clientBmp, null, 0);
				}

                if (show == TriBoolValue.Default)
                {
                    // Toggle if default...
                    foreach (Control ctrl in controls)
                        ctrl.Visible = !ctrl.Visible;
                }
                else
                {
                    bool visibleVal = show.Resolve(true);
                    foreach (Control ctrl in controls)
                        ctrl.Visible = visibleVal;
                }

                if (showFormEffects)
                {
                    clientBmp2 = GetClientBitmap();
                    _fader.Fade(clientBmp, clientBmp2, 100);
                }
		}

		/// <summary>
		/// Pumps pending messages before capturing the client. The capture is blurred with a
		/// Gaussian kernel of 6, tinted with the theme's BaseDarkDark at alpha 64, then faded in
		/// from the sharp capture over 50 steps.
		/// </summary>
		internal void BlurClient()
		{
			if (!_context.SupportInfo.UseFormEffects)
				return;

			Thread.Sleep(10);
			Application.DoEvents();

			using (Toolbox.ThreadBoost(System.Threading.ThreadPriority.Highest))
			{
				Bitmap bmp = GetClientBitmap();
				Bitmap blurred = ImageTools.ApplyConvolution(bmp, ImageTools.CreateGaussianKernel(6));
				using (Graphics g = Graphics.FromImage(blurred))
				using (SolidBrush brush = new SolidBrush(Color.FromArgb(64, this.Theme.Colors["BaseDarkDark"])))
					g.FillRectangle(brush, 0, 0, blurred.Width, blurred.Height);

				_fader.Fade(bmp, blurred, 50, true);
			}
		}

		/// <summary>
		/// Builds the slide-up support box once from the context's phone, email and website. Each
		/// present item becomes a label stacked below the previous one. If none exist, the box is
		/// hidden permanently.
		/// </summary>
		private void InitializeSupportPanel()
		{
			if (_supportInitialized)
				return;
			_supportInitialized = true;

			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(InitializeSupportPanel));
				return;
			}

			bool contactInfoFound = false;

			_supportPanel.Height += 8;

			if (_context.SupportInfo.Phone != null)
			{
				ShadowLabel lbl = new ShadowLabel();
				lbl.Text = _context.SupportInfo.Phone;
				// Phone numbers under 20 characters get the larger font and 8 extra pixels below.
				if (lbl.Text.Length < 20)
				{
					lbl.Font = MediumFont;
					AddSupportControl(lbl, null, 8);
				}
				else
					AddSupportControl(lbl, null, 0);
				contactInfoFound = true;
			}
			if (_context.SupportInfo.Email != null)
			{
				ShadowLabel lbl = new ShadowLabel();
				lbl.Text = SR.GetString("UI_EmailSupport");
				lbl.Url = string.Format("mailto:{0}", _context.SupportInfo.Email);
				AddSupportControl(lbl, _context.SupportInfo.Email, 0);
				contactInfoFound = true;
			}
			if (_context.SupportInfo.Website != null)
			{
				ShadowLabel lbl = new ShadowLabel();
				string url = _context.SupportInfo.Website;
				lbl.Text = SR.GetString("UI_VisitSupportWebsite");
				lbl.Url = url;
				if (url.StartsWith("http://"))
					url = url.Substring(7);
				AddSupportControl(lbl, url, 0);
				contactInfoFound = true;
			}

			if (contactInfoFound)
			{
				SR.LocalizeControl(_supportPanel, true);

				// The fully grown box is aligned above the footer, and its full bounds are saved
				// in Tag for ShowSupportPanel. It then collapses to its title strip.
				_supportPanel.Top = _bottomPanel.Top - _supportPanel.Height;
				_supportPanel.Tag = _supportPanel.Bounds;

				HideSupportPanel();

				_supportPanel.MouseEnter += new EventHandler(_supportPanel_MouseEnter);
				_supportLabel.MouseEnter += new EventHandler(_supportPanel_MouseEnter);
				_supportLabelGradient.MouseEnter += new EventHandler(_supportPanel_MouseEnter);
				_supportPanel.MouseLeave += new EventHandler(_supportPanel_MouseLeave);
				_supportLabel.MouseLeave += new EventHandler(_supportPanel_MouseLeave);
				_supportLabelGradient.MouseLeave += new EventHandler(_supportPanel_MouseLeave);

				// A 100 ms timer collapses the box after the mouse leaves. Entering any child
				// stops it.
				_supportTimer = new System.Windows.Forms.Timer();
				_supportTimer.Interval = 100;
				_supportTimer.Tick += new EventHandler(_supportTimer_Tick);
			}
			else
				_supportPanel.Visible = false;
		}

		internal void KeepSupportVisible(bool keepVisible)
		{
			_keepSupportVisible = keepVisible;
			if (keepVisible)
				ShowSupportPanel();
		}

		/// <summary>
		/// Appends a control at the current bottom of the support box and grows the box by its
		/// height plus padding. An optional small caption is placed just below it. Example: height
		/// 60 and a 9 pt form font put the caption at top 54, and the box then ends at the
		/// caption's bottom.
		/// </summary>
		private void AddSupportControl(Control ctl, string subText, int addPadding)
		{
			ctl.BackColor = Color.Transparent;
			ctl.Left = 8;
			ctl.Top = _supportPanel.Height;
			ctl.Width = _supportPanel.Width - 16;
			_supportPanel.Height += ctl.Height + addPadding;
			_supportPanel.Controls.Add(ctl);
			ctl.MouseEnter += new EventHandler(_supportPanel_MouseEnter);
			ctl.MouseLeave += new EventHandler(_supportPanel_MouseLeave);

			Label lbl = ctl as Label;
			if (lbl != null)
			{
				ShadowLabel sLbl = lbl as ShadowLabel;
				if (sLbl != null)
				{
					sLbl.LinkClicked += new EventHandler(shadowLabel_LinkClicked);
					sLbl.DropShadow.Opacity = 32;
				}
			}

			if (subText != null)
			{
				Label subLbl = new Label();
				subLbl.Text = subText;
				subLbl.Font = new Font(Font.FontFamily, 7.5f, FontStyle.Regular);
				subLbl.Left = 16;
				subLbl.Top = (int)(_supportPanel.Height - Font.Size + 3);
				subLbl.Width = _supportPanel.Width - 24;
				subLbl.BackColor = Color.Transparent;
				subLbl.ForeColor = Color.White;
				_supportPanel.Height = subLbl.Bottom;
				_supportPanel.Controls.Add(subLbl);
				subLbl.BringToFront();
				subLbl.MouseEnter += new EventHandler(_supportPanel_MouseEnter);
				subLbl.MouseLeave += new EventHandler(_supportPanel_MouseLeave);
			}
		}

		/// <summary>
		/// Collapses the box to the gradient strip plus one pixel, bottom-aligned to the footer's
		/// top. A 20-pixel strip leaves 21 pixels visible.
		/// </summary>
		private void HideSupportPanel()
		{
			_supportPanel.SetBounds(0, _bottomPanel.Top - _supportLabelGradient.Height - 1, _supportPanel.Width, _supportLabelGradient.Height + 1);
		}

		/// <summary>
		/// Restores the saved full bounds, keeping the bottom on the footer's top, and cancels any
		/// pending collapse. Tag is null when no contact info exists, and then nothing happens.
		/// </summary>
		private void ShowSupportPanel()
		{
			if (_supportPanel.Tag != null)
			{
				Rectangle fullBounds = (Rectangle)_supportPanel.Tag;
				_supportPanel.SetBounds(fullBounds.X, _bottomPanel.Top - fullBounds.Height, fullBounds.Width, fullBounds.Height);
				_supportTimer.Stop();
				_supportTimer.Interval = 100;
			}
		}

		private void _supportPanel_MouseEnter(object sender, EventArgs e)
		{
			ShowSupportPanel();
			_supportTimer.Stop();
		}

		/// <summary>
		/// A panel that asked to keep support visible suppresses the collapse timer.
		/// </summary>
		private void _supportPanel_MouseLeave(object sender, EventArgs e)
		{
			if (!_keepSupportVisible)
				_supportTimer.Start();
		}

		private void _supportTimer_Tick(object sender, EventArgs e)
		{
			HideSupportPanel();
		}

		private void shadowLabel_LinkClicked(object sender, EventArgs e)
		{
			ShadowLabel lbl = sender as ShadowLabel;
			SharedToolbox.OpenUrl(lbl.Url, true);
		}

		/// <summary>
		/// Applies the current theme to the header, footer, support box, logo and bottom controls.
		/// It runs on the UI thread and finally notifies the active panel. Text shadows are off
		/// only when the UseTextDropShadows property is exactly "false". A missing shadow colour
		/// comes back as Color.Empty and is replaced with black.
		/// </summary>
		private void UpdateFromTheme()
		{
			if (InvokeRequired)
			{
				Invoke(new MethodInvoker(UpdateFromTheme));
				return;
			}

			bool showDropShadow = true;
			if (_theme.Properties["UseTextDropShadows"] == "false")
				showDropShadow = false;

			Color dropShadowColor = _theme.Colors["TextShadowColor"];
			if (dropShadowColor == Color.Empty)
				dropShadowColor = Color.Black;

			Icon = _theme.FormIcon;

			_headerPanel.BackColor = _theme.Colors["Header", "BaseDark"];
            _headerPanel.BackColor2 = _theme.Colors["HeaderFade", "BaseDarkDark"];
			
			_supportLabel.Font = BoldFont;
			_supportLabel.DropShadow.Visible = showDropShadow;
			_supportLabel.DropShadow.Color = dropShadowColor;
			
			_titleLabel.Font = HeaderFont;
			_titleLabel.DropShadow.Visible = showDropShadow;
			_titleLabel.DropShadow.Color = dropShadowColor;

			_supportLabelGradient.BackColor = _theme.Colors["SupportLabel", "Base"];
			_supportLabelGradient.BackColor2 = _theme.Colors["SupportLabelFade", "BaseDark"];
			_supportPanel.BackColor = _theme.Colors["SupportPanel", "Base"];
			_supportPanel.BackColor2 = _theme.Colors["SupportPanelFade", "BaseLightLight"];
			_headerPanelSplitter.BackColor2 = _theme.Colors["HeaderSplitter", "BaseHighHighHigh"];
			_headerPanelSplitter.BackColor = _theme.Colors["HeaderSplitterFade", "Header", "BaseDark"];

			_titleLabel.ForeColor = _theme.Colors["TitleText", "HeaderText", "Text"];
			_subTitleLabel.ForeColor = _theme.Colors["SubTitleText", "TitleText", "HeaderText", "Text"];
			_subTitleLabel.DropShadow.Visible = showDropShadow;
			_subTitleLabel.DropShadow.Color = dropShadowColor;
			_supportLabel.ForeColor = _theme.Colors["SupportTitleText", "HeaderText", "Text"];
			Color supportColor = _theme.Colors["SupportLabelText", "Text"];
			foreach (Control ctrl in _supportPanel.Controls)
			{
				if (ctrl is System.Windows.Forms.Label && ctrl != _supportLabel)
				{
					ctrl.ForeColor = supportColor;
					ShadowLabel slabel = ctrl as ShadowLabel;
					if (slabel != null)
					{
						slabel.DropShadow.Visible = showDropShadow;
						slabel.DropShadow.Color = dropShadowColor;
					}
				}
			}
			
			this.BackColor = _theme.Colors["Panel", "Base"];
			foreach (Control ctrl in _controlPanel.Controls)
			{
				if (ctrl is SkinnedButton)
					((SkinnedButton)ctrl).Skin = _theme.ButtonSkin;
				if (ctrl is Label)
				{
					ThemeLabel tlabel = ctrl as ThemeLabel;
					// A ThemeLabel with its own colour key uses that key. Other footer labels use
					// the link colour when they carry a Url, otherwise the plain footer text
					// colour.
					if (tlabel != null && tlabel.ThemeColor != null)
						ctrl.ForeColor = _theme.Colors["@", tlabel.ThemeColor];
					else
						if (tlabel == null || tlabel.Url == null)
							ctrl.ForeColor = _theme.Colors["FooterText", "Text"];
						else
							ctrl.ForeColor = _theme.Colors["FooterLinkText", "FooterText", "Text"];
					
					ShadowLabel slabel = ctrl as ShadowLabel;
					if (slabel != null)
					{
						slabel.DropShadow.Visible = showDropShadow;
						slabel.DropShadow.Color = dropShadowColor;
					}
				}
			}

			_supportPanel.BackgroundImage = GetScaledImage(_theme.Images["Support"], _supportPanel.BackgroundImage);
			_supportLabelGradient.BackgroundImage = GetScaledImage(_theme.Images["SupportHeader"], _supportLabelGradient.BackgroundImage);

			// A header image replaces the splitter line.
			Bitmap headerImage = _theme.Images["Header"];
			if (headerImage != null)
			{
				_headerPanelSplitter.Visible = false;
				_headerPanel.BackgroundImage = GetScaledImage(headerImage, _headerPanel.BackgroundImage);
			}
			else
				_headerPanelSplitter.Visible = true;

			Bitmap footerImage = _theme.Images["Footer"];
			// With a footer image, the control bar is made transparent and the image is stretched.
			// Without one, both bars take the footer gradient colours.
			if (footerImage != null)
			{
				_controlPanel.BackColor = Color.Transparent;
				_controlPanel.BackColor2 = Color.Empty;
				_bottomPanel.BackgroundImageLayout = ImageLayout.Stretch;
			}
			else
			{
				_bottomPanel.BackColor = _theme.Colors["Footer"];
				_bottomPanel.BackColor2 = _theme.Colors["FooterFade"];
				_controlPanel.BackColor = _bottomPanel.BackColor;
				_controlPanel.BackColor2 = _bottomPanel.BackColor2;
			}
			_bottomPanel.BackgroundImage = GetScaledImage(footerImage, _bottomPanel.BackgroundImage);

			_logoImage.Image = GetScaledImage(_theme.Images["FooterLogo"], _logoImage.Image);
			
			if (_logoImage.Image != null)
			{
				_logoImage.Visible = true;
				if (_theme.Properties["companyurl"] != null)
					_logoImage.Tag = Toolbox.ResolveUrl(_theme.Properties["companyurl"], _context);
				else
					_logoImage.Tag = null;

				// The logo is clamped to 134 by 27 and centred vertically. In a 32-pixel bar a
				// 27-pixel image gets top 2, and its left is offset by the same 2 after the help
				// icon plus 8, or after 0 when there is no icon.
				int height = Math.Min(27, _logoImage.Image.Height);
				int top = (_controlPanel.Height - height) / 2;

				_logoImage.SetBounds((_helpIcon.Visible ? _helpIcon.Right + 8 : 0) + top, top, Math.Min(134, _logoImage.Image.Width), height);
			}
			else
			{
				_logoImage.Visible = false;
			}

			_logoImage.Cursor = (_logoImage.Tag == null) ? Cursors.Default : Cursors.Hand;

			if (_activePanel != null)
				_activePanel.OnThemeChanged(EventArgs.Empty);
		}

        /// <summary>
        /// Returns src unchanged when it is already current, or when the scale is unset or 1:1.
        /// Otherwise the previous scaled copy is disposed if this method made it, and a new copy is
        /// drawn at the ceiling of each scaled dimension. For example, 134 by 27 at 1.25 becomes
        /// 168 by 34.
        /// </summary>
        internal Image GetScaledImage(Image src, Image current)
		{
			if (ReferenceEquals(current, src))
				return src;

			if (_scaleFactor == SizeF.Empty || (_scaleFactor.Width == 1.0f && _scaleFactor.Height == 1.0f))
				return src;

			if (current != null && _scaledImages.Contains(current))
			{
				_scaledImages.Remove(current);
				current.Dispose();
			}

			if (src == null)
				return null;

			Bitmap result = new Bitmap((int)Math.Ceiling(src.Width * _scaleFactor.Width), (int)Math.Ceiling(src.Height * _scaleFactor.Height), PixelFormat.Format64bppPArgb);
			using (Graphics g = Graphics.FromImage(result))
				g.DrawImage(src, new System.Drawing.RectangleF(0, 0, result.Width, result.Height), new System.Drawing.RectangleF(0, 0, src.Width, src.Height), GraphicsUnit.Pixel);

			_scaledImages.Add(result);

			return result;
		}

		/// <summary>
		/// The active panel sees keys first. F8 copies a diagnostic report to the clipboard.
		/// Ctrl+F7 opens the proxy settings dialog with effects. Failures are shown in a message
		/// box rather than thrown.
		/// </summary>
		private void SuperForm_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if (_activePanel != null)
				_activePanel.HandleKeyDown(sender, e);
			if (!e.Handled)
			{
				switch (e.KeyData)
				{
					case Keys.F8:
						e.Handled = true;
						try
						{
							SharedToolbox.SetClipboard(DataFormats.Text, Toolbox.MakeDiagnosticReportString("", _context.ValidationRecords, _context));
						}
						catch (Exception ex)
						{
							MessageBoxEx.ShowException(ex);
						}
						break;
					case Keys.F7 | Keys.Control:
						e.Handled = true;
						try
						{
                            using (ProxyForm proxyForm = new ProxyForm(null, "#UI_ProxyNotice"))
                                ShowDialogWithEffects(proxyForm);
						}
						catch (Exception ex)
						{
							MessageBoxEx.ShowException(ex);
						}
						break;
				}
			}
		}

		private void SuperForm_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{

		}

		private void _helpIcon_Click(object sender, EventArgs e)
		{
			if (_activePanel != null)
			{
				SecureLicenseManager.OnHelpRequested(new ValidationHelpEventArgs(_activePanel));
			}
		}

        /// <summary>
        /// Delegate types used to re-enter these methods on the UI thread through Invoke or
        /// BeginInvoke.
        /// </summary>
        private delegate void DisposeDelegate(bool disposing);
        private delegate DialogResult MethodInvokerForm();
        private delegate void ReturnDelegate(FormResult result);
        private delegate void ShowControlsWithEffectsDelegate(TriBool show, params Control[] controls);
        private delegate DialogResult ShowDialogWithEffectsDelegate(Form form);
        private delegate void ShowPanelDelegate(SuperFormPanel panel, bool push);

        /// <summary>
        /// Themes saved by pushing ShowPanel calls. Each saved theme is made read-only.
        /// </summary>
        private Stack _themeStack = new Stack();
		private SuperFormTheme _theme = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);

        #region Controls

        private ShadowLabel _supportLabel;
        private GradientPanel _headerPanel;
        private GradientPanel _headerPanelSplitter;
        private ShadowLabel _titleLabel;
        private ShadowLabel _subTitleLabel;
		private BufferedPanel _hostPanel;

		BlankPanel _blankPanel;

		private BufferedPanel _clientPanel;
        private GradientPanel _bottomPanel;
        private GradientPanel _controlPanel;
		private SystemCursorPictureBox _logoImage;
        private SkinnedButton _helpIcon;
        private GradientPanel _supportPanel;
        private GradientPanel _supportLabelGradient;

        #endregion

		/// <summary>
		/// Captured once in the constructor from AutoScaleFactor. Width 1 and height 1 means no
		/// image scaling.
		/// </summary>
		private SizeF _scaleFactor;
		private CrossFadeControl _fader;
		/// <summary>
		/// Every panel ever hosted, so LoadPanel runs once per panel and each is disposed with the
		/// form.
		/// </summary>
		private ArrayList _hostedPanels = new ArrayList();
		private SuperFormPanel _activePanel;
		/// <summary>
		/// Panels replaced by pushing ShowPanel calls. Return pops them to reshow or notify them.
		/// </summary>
		private Stack _panelStack = new Stack();
		/// <summary>
		/// One entry per GetResult call still waiting for a nested panel's result.
		/// </summary>
		private Stack _waitStack = new Stack();
		private System.Threading.Timer _themeTimer;
		private SecureLicenseContext _context;

		private Font _mediumFont, _fieldFont, _fixedFont;
		private Font _titleFont, _headerFont, _boldFont;
		private DropShadow _lightShadow;

		private FormResult _formResult;

		private bool _activated;
		/// <summary>
		/// Panel requested before the window became visible, together with its push flag.
		/// SetVisibleCore shows it.
		/// </summary>
		private SuperFormPanel _firstPanel;
		private bool _firstPush;
		private bool _noPushOnNext;
		/// <summary>
		/// Set when Return or its close path ends the dialog. OnClosing and OnClosed use it to tell
		/// a programmatic close from the user closing the window.
		/// </summary>
		private bool _closedByReturn;

		private bool _headerSet;

		private bool _supportInitialized;
		private System.Windows.Forms.Timer _supportTimer;
		/// <summary>
		/// Distance in pixels from the footer's right edge to the next free slot for
		/// AddBottomControl.
		/// </summary>
		private int _nextControlEdge = 8;

		private bool _keepSupportVisible;

        /// <summary>
        /// Scaled images owned by this form. GetScaledImage and Dispose release them.
        /// </summary>
        private List<Image> _scaledImages = new List<Image>();

	}
}
