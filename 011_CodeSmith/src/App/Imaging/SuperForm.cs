/*
 * Hosts one panel at a time inside a themed dialog window, with a header strip, a footer strip of
 * buttons and labels, and a support-info panel that folds away. SwapPanel puts a panel in the host
 * area, and a push keeps the previous panel on panelStack and the current theme on themeStack.
 * Return later pops back to that panel or closes the form, and WaitForPanelResult pumps messages
 * until a child panel reports its result through ChildPanelReturned. A theme change is debounced
 * through a one-shot timer into ThemeProperties, which recolours the controls and rescales the
 * theme images. When form effects are enabled, screenshots of the client area are fed to the fader
 * so panel, header and dialog changes show as transitions. Calls made off the UI thread are
 * marshalled through Invoke or BeginInvoke, using the private delegate types.
 */
namespace App.Imaging
{
  using System;
  using System.Collections;
  using System.Collections.Generic;
  using System.ComponentModel;
  using System.Drawing;
  using System.Drawing.Imaging;
  using System.Security.Permissions;
  using System.Threading;
  using System.Windows.Forms;
  using CodeSmith.Engine.Licensing;

  /// <summary>
  /// The SuperForm class is a themed form that hosts embedded panels.
  /// </summary>
  internal sealed class SuperForm : Form
  {
    /// <summary>
    /// Themes saved by pushing swaps; a later non-push swap pops one and restores it if it differs
    /// from the current theme.
    /// </summary>
    private readonly Stack themeStack = new Stack();
    /// <summary>
    /// Placeholder panel shown until the first real swap; SwapPanel never pushes it onto panelStack
    /// because it is a Form0.
    /// </summary>
    private readonly Form0 defaultPanel;
    /// <summary>
    /// Overlay sized to the client panel and hidden at first; it receives before/after snapshots
    /// through FadeOut, and its Finished event completes panel activation.
    /// </summary>
    private readonly Control0 fader;
    private SuperFormTheme currentTheme = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);
    /// <summary>
    /// Panels that have already received OnContextLoaded, so each panel is loaded only once;
    /// Dispose also disposes every panel in this list.
    /// </summary>
    private readonly ArrayList initializedPanels = new ArrayList();
    /// <summary>
    /// Panels to return to. Return pops from it, and WaitForPanelResult watches its top entry.
    /// </summary>
    private readonly Stack panelStack = new Stack();
    /// <summary>
    /// A drop in this stack's count is the signal that ends the wait loop in WaitForPanelResult.
    /// </summary>
    private readonly Stack waitingPanels = new Stack();

    private SuperFormPanel activePanel;
    private GradientPanel _supportPanel;
    private GradientPanel _supportLabelGradient;
    private ShadowLabel _supportLabel;
    private GradientPanel _headerPanel;
    private GradientPanel _headerPanelSplitter;
    private ShadowLabel _titleLabel;
    private ShadowLabel _subTitleLabel;
    private BufferedPanel _hostPanel;
    private BufferedPanel _clientPanel;
    private GradientPanel _bottomPanel;
    private GradientPanel _controlPanel;
    private LogoBox _logoImage;
    /// <summary>
    /// Set from AutoScaleFactor in the constructor; applied to new panels, footer controls, footer
    /// spacing and theme images.
    /// </summary>
    private SizeF scaleFactor;
    /// <summary>
    /// Distance from the control panel's right edge to the right side of the next footer control;
    /// ResetFooter puts it back to 8.
    /// </summary>
    private int footerOffset = 8;
    /// <summary>
    /// Bitmaps made by ScaleImage and owned by this form; each is disposed when it is replaced or
    /// when the form is disposed.
    /// </summary>
    private readonly List<Image> scaledImages = new List<Image>();
    private SkinnedButton _helpIcon;
    /// <summary>
    /// Guards the one extra Activate call in OnActivated; DestroyHandle clears it so the next
    /// handle gets the call again.
    /// </summary>
    private bool activated;
    private System.Threading.Timer themeTimer;

    private readonly LicenseSession context;
    private System.Drawing.Font mediumFont;
    private System.Drawing.Font fieldFont;
    private System.Drawing.Font fixedFont;
    private System.Drawing.Font titleFont;
    private System.Drawing.Font headerFont;
    private System.Drawing.Font boldFont;
    private DropShadow lightShadow;

    /// <summary>
    /// formResult is the outcome recorded by the last Return; childResult is the outcome handed to
    /// a panel waiting in WaitForPanelResult.
    /// </summary>
    private DialogOutcome formResult;
    private DialogOutcome childResult;

		[EditorBrowsable(EditorBrowsableState.Never)]
    public SuperForm(LicenseSession context)
    {
      this.context = context;

			AutoScaleMode = AutoScaleMode.Dpi;
      // Uses the first installed of the two families at 9pt, or keeps the inherited Font when
      // CreateFirstAvailableFont returns null.
      this.Font = CreateFirstAvailableFont(9f, FontStyle.Regular, "Segoe UI", "Tahoma") ?? this.Font;
      InitializeComponent();

      // InitializeComponent does not set scaleFactor, so it is taken from the form's current
      // auto-scale factor.
      if (scaleFactor == SizeF.Empty)
      {
        scaleFactor = AutoScaleFactor;
      }

      AutoScaleMode = AutoScaleMode.Dpi;
      BackColor = SuperFormTheme.DefaultBaseColor;
      Icon = ImageResources.Shield_ico;

      // Added to the form itself rather than to the client panel, and anchored on all four sides,
      // so it covers and follows the whole client area.
      fader = new Control0 { Bounds = new Rectangle(0, 0, _clientPanel.Width, _clientPanel.Height), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right, Visible = false };
			fader.Finished += InFadeFinished;
			Controls.Add(fader);

      // The placeholder is the active panel until the first SwapPanel replaces it.
      defaultPanel = new Form0 { OwnerForm = this };
      activePanel = defaultPanel;
      _hostPanel.Controls.Add(defaultPanel);
			// The caption is the product name when both context and its SupportInfo exist,
			// otherwise null.
			Text = context != null && context.SupportInfo != null ? context.SupportInfo.Product : null;

      // Edits to the theme's colours or images now reach the debounce timer.
      currentTheme.Changed += SuperFormThemeChanged;
      _helpIcon.Image = ImageResources.Help_png;

			// Runs after InitializeComponent because it sizes and positions _supportPanel relative
			// to _bottomPanel.
			InitializeSupport();
		}

    #region Themes

    /// <summary>
    /// The timer is created disabled (infinite due time and period), and each change re-arms it for
    /// a single tick 100 ms later. A burst of changes therefore yields one ThemeProperties call:
    /// changes at 0, 40 and 80 ms give one run near 180 ms. The callback runs on a thread-pool
    /// thread, which is why ThemeProperties marshals itself.
    /// </summary>
    private void SuperFormThemeChanged(object sender, ChangeEventArgs e)
    {
      if (themeTimer == null)
        themeTimer = new // Delay the update
          System.Threading.Timer
          (
            delegate { ThemeProperties(); },
            null, Timeout.Infinite, Timeout.Infinite
          );

      themeTimer.Change(100, Timeout.Infinite);
    }

		/// <summary>
		/// Off the UI thread, the call is re-posted with BeginInvoke and returns at once. On the UI
		/// thread it disposes the loaded panels, the lazily created fonts and the scaled theme
		/// images, then hands off to the base class.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (this.InvokeRequired)
			{
				if (IsDisposed)
					return;

				BeginInvoke(new DisposeInvoker(Dispose), disposing);
				return;
			}

			if (IsDisposed)
				return;

			if (!disposing)
				base.Dispose(disposing);

			foreach (IDisposable d in initializedPanels)
				d.Dispose();

			if (mediumFont != null)
				mediumFont.Dispose();

			if (headerFont != null)
				headerFont.Dispose();

			if (titleFont != null)
				titleFont.Dispose();

			if (fieldFont != null)
				fieldFont.Dispose();

			if (fixedFont != null)
				fixedFont.Dispose();

			if (boldFont != null)
				boldFont.Dispose();

			foreach (Image image in scaledImages)
				image.Dispose();

			base.DestroyHandle();
			base.Dispose(disposing);
		}

    #endregion

    #region Initialization

    /// <summary>
    /// Builds the control tree in code. _clientPanel fills the form and holds the support panel,
    /// the filling host panel, the top header and the bottom footer; the header holds the title,
    /// subtitle and splitter, and the footer's _controlPanel holds the help icon. Layout is
    /// suspended on every container while the tree is assembled and resumed without forcing an
    /// immediate layout pass.
    /// </summary>
    private void InitializeComponent()
    {
      _logoImage = new LogoBox();

      _clientPanel = new BufferedPanel();
      _supportPanel = new GradientPanel
      {
				BackColor2 = Color.FromArgb(183, 213, 251),
        Anchor = AnchorStyles.Bottom | AnchorStyles.Left,
        BackgroundImageLayout = ImageLayout.None,
        GradientAngle = 135,
        Location = new Point(0, 401),
        Name = "_supportPanel",
        Size = new Size(170, 19),
        TabIndex = 5
      };

      _supportLabelGradient = new GradientPanel
      {
				BackColor2 = Color.FromArgb(55, 88, 148),
				BackgroundImageLayout = ImageLayout.None,
        GradientOffset = new Point(140, 0),
				GradientScale = new Point(25, 0),
        Location = new Point(0, 1),
        Name = "_supportLabelGradient",
        Size = new Size(170, 20),
        TabIndex = 1
      };

      _supportLabel = new ShadowLabel
      {
        ForeColor = Color.White,
        ThemeFont = ThemeFont.Bold,
        Left = 7,
        Top = 1,
        Name = "_supportLabel",
        Size = new Size(90, 15),
        TabIndex = 1,
        Text = "#UI_SupportInfo"
      };

      _hostPanel = new BufferedPanel
      {
        Dock = DockStyle.Fill,
        BackgroundImageLayout = ImageLayout.None,
        Location = new Point(0, 59),
        Name = "_hostPanel",
        Size = new Size(684, 362),
        TabIndex = 0
      };

      _headerPanel = new GradientPanel
      {
				BackColor = Color.FromArgb(1, 53, 103),
				BackColor2 = Color.FromArgb(1, 36, 71),
				BackgroundImageLayout = ImageLayout.None,
        Dock = DockStyle.Top,
        GradientAngle = 90,
				GradientOffset = new Point(0, 10),
        GradientStyle = GradientStyle.Reflected,
        Location = new Point(0, 0),
        Name = "_headerPanel",
        Size = new Size(684, 59),
        TabIndex = 1,
        Visible = false
      };

      _subTitleLabel = new ShadowLabel { ForeColor = Color.White, Left = 18, Top = 29, Name = "_subTitleLabel", Size = new Size(660, 23), TabIndex = 1 };

      _headerPanelSplitter = new GradientPanel
      {
				BackColor = Color.FromArgb(64, 105, 174),
				BackColor2 = Color.FromArgb(183, 213, 251),
				BackgroundImageLayout = ImageLayout.None,
        GradientStyle = GradientStyle.Reflected,
        Dock = DockStyle.Bottom,
        Location = new Point(0, 57),
        Name = "_headerPanelSplitter",
        Size = new Size(684, 2),
        TabIndex = 0
      };

      _titleLabel = new ShadowLabel
      {
        ForeColor = Color.White,
        ThemeFont = ThemeFont.Header,
        Left = 9, Top = 8,
        Width = 669,
        Height = 30,
        Name = "_titleLabel",
        TabIndex = 0
      };

      _bottomPanel = new GradientPanel
      {
				BackColor = Color.White,
				BackColor2 = Color.FromArgb(204, 204, 220),
				BackgroundImageLayout = ImageLayout.None,
				GradientAngle = 90,
        Dock = DockStyle.Bottom,
        Location = new Point(0, 421),
        Name = "_bottomPanel",
        Size = new Size(684, 42),
        TabIndex = 0
      };

      _controlPanel = new GradientPanel
			{
				BackColor = Color.FromArgb(204, 204, 220),
				BackColor2 = Color.White,
				BackgroundImageLayout = ImageLayout.None,
				GradientAngle = -90,
        Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right,
        Top = 5,
        Name = "_controlPanel",
        Size = new Size(684, 32),
        TabIndex = 0
      };

			_helpIcon = new SkinnedButton
			{
				AcceptsFocus = false,
				FlatStyle = FlatStyle.Flat,
				Location = new Point(6, 4),
				Name = "_helpIcon",
				ShouldDrawFocus = false,
				Size = new Size(24, 24),
				TabIndex = 0,
				UseVisualStyleBackColor = true,
				Visible = false
			};
			_helpIcon.Click += _helpIcon_Click;

      ((ISupportInitialize)_logoImage).BeginInit();
			_supportPanel.SuspendLayout();
      _supportLabelGradient.SuspendLayout();
      _headerPanel.SuspendLayout();
      _bottomPanel.SuspendLayout();
      _controlPanel.SuspendLayout();
      _clientPanel.SuspendLayout();
      SuspendLayout();

      _headerPanel.Controls.Add(_subTitleLabel);
      _headerPanel.Controls.Add(_headerPanelSplitter);
      _headerPanel.Controls.Add(_titleLabel);

      _controlPanel.Controls.Add(_helpIcon);

      _bottomPanel.Controls.Add(_controlPanel);

      _logoImage.BackColor = Color.Transparent;
      _logoImage.Location = new Point(3, 3);
      _logoImage.Size = new Size(134, 27);
      _logoImage.Name = "_logoImage";
      _logoImage.TabIndex = 1;
      _logoImage.TabStop = false;
      _logoImage.Click += _logoImage_Click;

      _supportLabelGradient.Controls.Add(_supportLabel);
      _supportPanel.Controls.Add(_supportLabelGradient);

      _clientPanel.Controls.Add(_supportPanel);
      _clientPanel.Controls.Add(_hostPanel);
      _clientPanel.Controls.Add(_headerPanel);
      _clientPanel.Controls.Add(_bottomPanel);
      _clientPanel.BackgroundImageLayout = ImageLayout.None;
      _clientPanel.Dock = DockStyle.Fill;
      _clientPanel.Location = new Point(0, 0);
      _clientPanel.Name = "_clientPanel";
      _clientPanel.Size = new Size(684, 463);
      _clientPanel.TabIndex = 0;

      // SuperForm
      //
      AutoScaleDimensions = new SizeF(96F, 96F);
      AutoScaleMode = AutoScaleMode.Dpi;
      AutoSize = true;
      ClientSize = new Size(684, 463);
      Controls.Add(_clientPanel);
      FormBorderStyle = FormBorderStyle.FixedDialog;
      KeyPreview = true;
      MaximizeBox = false;
      MinimizeBox = false;
      Name = "SuperForm";
      StartPosition = FormStartPosition.CenterScreen;
      KeyDown += SuperForm_KeyDown;
      KeyUp += SuperForm_KeyUp;
      ((ISupportInitialize)_logoImage).EndInit();
      _supportPanel.ResumeLayout(false);
      _supportLabelGradient.ResumeLayout(false);
      _headerPanel.ResumeLayout(false);
      _bottomPanel.ResumeLayout(false);
      _controlPanel.ResumeLayout(false);
      _clientPanel.ResumeLayout(false);
      ResumeLayout(false);
    }

    #endregion

		#region Properties

    public LicenseSession Context { get { return context; } }

    /// <summary>
    /// Gets or sets the theme.
    /// </summary>
    /// <value>The theme.</value>
    public SuperFormTheme Theme
    {
      get { return currentTheme; }
      set
      {
        // A null theme becomes a fresh default-coloured theme, so currentTheme is never null.
        if (value == null)
          value = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);

        // Only a different instance swaps the Changed subscription; the new theme is then applied
        // at once rather than through the debounce timer.
        if (!ReferenceEquals(currentTheme, value))
        {
          currentTheme.Changed -= SuperFormThemeChanged;
          currentTheme = value;
          currentTheme.Changed += SuperFormThemeChanged;
          ThemeProperties();
        }
      }
    }

    /// <summary>
    /// Created on first access from the form Font plus 3pt, with the same family and style (a 9pt
    /// Font gives 12pt), and cached until Dispose; later changes to Font are not reflected.
    /// </summary>
    public System.Drawing.Font MediumFont
    {
      get
      {
        if (this.mediumFont == null)
        {
          this.mediumFont = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size + 3f, this.Font.Style);
        }
        return this.mediumFont;
      }
    }

    /// <summary>
    /// Same scheme as MediumFont with 4pt added, so a 9pt Font gives 13pt.
    /// </summary>
    public System.Drawing.Font FieldFont
    {
      get
      {
        if (this.fieldFont == null)
        {
          this.fieldFont = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size + 4f, this.Font.Style);
        }
        return this.fieldFont;
      }
    }

    /// <summary>
    /// Fixed 16pt monospace taken from the first installed family in the list, falling back to the
    /// generic monospace family.
    /// </summary>
    public System.Drawing.Font FixedFont
    {
      get
      {
        if (this.fixedFont == null)
        {
          this.fixedFont = CreateFirstAvailableFont(16f, FontStyle.Regular, "Consolas", "Lucida Console", "Courier New") ?? new System.Drawing.Font(System.Drawing.FontFamily.GenericMonospace, 16f, FontStyle.Regular);
        }
        return this.fixedFont;
      }
    }

    /// <summary>
    /// Creates a font from the first of the given families that is installed.
    /// </summary>
    internal static System.Drawing.Font CreateFirstAvailableFont(float size, FontStyle style, params string[] familyNames)
    {
      // GDI+ substitutes another family when the requested one is missing, so a case-insensitive
      // mismatch between font.Name and the requested name means the family is not installed. Each
      // rejected font is disposed, and null comes back when no family matches or the list is
      // empty.
      foreach (string familyName in familyNames)
      {
        System.Drawing.Font font = new System.Drawing.Font(familyName, size, style);
        if (string.Compare(font.Name, familyName, StringComparison.OrdinalIgnoreCase) == 0)
          return font;

        font.Dispose();
      }

      return null;
    }

    public System.Drawing.Font TitleFont
    {
      get
      {
        if (this.titleFont == null)
        {
          // Bold, 6pt above the form Font; the form's own family name is the last candidate, and
          // the result is null only if no listed family matches.
          this.titleFont = CreateFirstAvailableFont(this.Font.Size + 6f, FontStyle.Bold, "Segoe UI Light", "Segoe UI", "Tahoma", this.Font.Name);
        }
        return this.titleFont;
      }
    }

    public System.Drawing.Font HeaderFont
    {
      get
      {
        if (this.headerFont == null)
        {
          // Adds bold to the existing style and 2pt to the size, so a 9pt Font gives 11pt bold.
          this.headerFont = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size + 2f, this.Font.Style | FontStyle.Bold);
        }
        return this.headerFont;
      }
    }

    public System.Drawing.Font BoldFont
    {
      get
      {
        if (this.boldFont == null)
        {
          // Same family and size as Font with bold added.
          this.boldFont = new System.Drawing.Font(this.Font, this.Font.Style | FontStyle.Bold);
        }
        return this.boldFont;
      }
    }

    /// <summary>
    /// Created once on first read and reused on later reads.
    /// </summary>
    public DropShadow LightShadow => this.lightShadow ?? (this.lightShadow = new DropShadow { Opacity = 19, OffsetX = 2, OffsetY = 2 });

		protected override CreateParams CreateParams
    {
      [SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.UnmanagedCode)]
      get
      {
        CreateParams createParams = base.CreateParams;

        // Drop shadow on Windows XP and Server 2003.
        if (HostSystem.ThisMachine.Product == OSProduct.WindowsXP || HostSystem.ThisMachine.Product == OSProduct.Windows2003)
          createParams.ClassStyle |= 0x20000;

        return createParams;
      }
    }

    #endregion

    #region Events

    /// <summary>
    /// Only resets the activation guard, so the next OnActivated calls Activate once more.
    /// </summary>
    protected override void DestroyHandle()
    {
      activated = false;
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

      // The first activation after a handle is created calls Activate one more time; the active
      // panel's OnLoaded runs on every activation.
      if (!activated)
      {
        activated = true;
        Activate();
      }

      if (activePanel != null)
      {
        activePanel.OnLoaded();
      }
    }

    /// <summary>
    /// The active panel can veto closing through CanClose. A close not started by Return clears
    /// panelStack, so Return takes its empty-stack path: ForceClose is stripped, formResult becomes
    /// Canceled, and the closing flag is set.
    /// </summary>
    protected override void OnClosing(CancelEventArgs e)
    {
      base.OnClosing(e);
      if (activePanel != null && !activePanel.CanClose)
      {
        e.Cancel = true;
      }
      else
      {
        if (!closing)
        {
          this.panelStack.Clear();
          Return(DialogOutcome.Canceled | DialogOutcome.ForceClose);
        }
      }
    }

    /// <summary>
    /// With form effects on, hiding goes through the non-public Control.SetState by reflection and
    /// skips the base call; a failure is shown in a message box and falls through to the base.
    /// Showing activates the form, and a panel queued by SwapPanel while hidden is swapped in right
    /// after the base makes the form visible, using the queued push flag.
    /// </summary>
    protected override void SetVisibleCore(bool value)
    {
      if (context.SupportInfo.UseFormEffects)
      {
        if (!value)
        {
          try
          {
            System.Reflection.MethodInfo method = typeof(Control).GetMethod("SetState", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            method.Invoke(this, new object[]
            {
              2,
              false
            });
            return;
          }
          catch (System.Exception ex)
          {
            MessageBoxEx.ShowUnownedExceptionPlain(ex);
          }
        }
        else
        {
          Activate();
          if (pendingPanel != null)
          {
            base.SetVisibleCore(value);
            SwapPanel(pendingPanel, pendingPush);
            StartPosition = FormStartPosition.Manual;
            return;
          }
        }
      }
      base.SetVisibleCore(value);
    }

    /// <summary>
    /// A close not made through Return records Canceled and drops the history. SwapPanel(null) then
    /// clears the active panel, or, while the form is hidden with effects on, only records null as
    /// the pending panel.
    /// </summary>
    protected override void OnClosed(EventArgs e)
    {
      base.OnClosed(e);

      if (!closing)
      {
        this.panelStack.Clear();
        formResult = DialogOutcome.Canceled;
      }

      SwapPanel(null, false);
    }

    /// <summary>
    /// ThemeProperties stores the expanded company URL in Tag; only a Uri tag opens anything.
    /// </summary>
    private void _logoImage_Click(object sender, EventArgs e)
    {
      Uri uri = _logoImage.Tag as Uri;
      if (uri != null)
      {
        AddressValidator.OpenUrl(uri.ToString(), true);
      }
    }

		#endregion

    #region Panel Management

    /// <summary>
    /// Replaces the current panel without keeping it for return; as a non-push swap it also
    /// restores a saved theme if one is stacked.
    /// </summary>
    public void ShowPanel(SuperFormPanel panel)
    {
      SwapPanel(panel, false);
    }

    /// <summary>
    /// Panel and push flag queued while the form is hidden; SetVisibleCore replays them once the
    /// form is shown.
    /// </summary>
    private SuperFormPanel pendingPanel;
    private bool pendingPush;
    private bool historyCleared;

    /// <summary>
    /// Set when Return closes the form. It is read by OnClosing, OnClosed and the wait loop, and
    /// cleared whenever a real panel is swapped in.
    /// </summary>
    private bool closing;

    /// <summary>
    /// Shows the given panel in the host area.
    /// </summary>
    /// <param name="panel">The panel to show</param>
    /// <param name="push">True, if the current panel should be kept for returning to it</param>
    internal void SwapPanel(SuperFormPanel panel, bool push)
    {
      // While hidden with effects on, or with no context, the request is only queued and nothing
      // else changes.
      if (!Visible && (context == null || context.SupportInfo.UseFormEffects))
      {
        pendingPanel = panel;
        pendingPush = push;
        return;
      }

      pendingPanel = null;

      using (Toolbox.EnterZenithMode(ThreadPriority.Highest))
      {
        Thread.CurrentThread.Priority = ThreadPriority.Highest;

				Bitmap currentImage = null, newImage = null;

        // SwapPanel must be called from/in the SuperForm Thread
        if (InvokeRequired)
        {
          Invoke(new SwapPanelInvoker(SwapPanel), panel, push);
          return;
        }

        // After a null swap, the next swap is forced to be non-push so a stale panel or theme is
        // not saved.
        if (historyCleared)
        {
          push = false;
          historyCleared = false;
        }

        bool useEffect = context.SupportInfo.UseFormEffects && !Toolbox.IsTerminalServices;

        // Snapshot of the old contents taken before anything changes; it becomes the start frame
        // of the transition.
        if (useEffect)
          currentImage = CreateActiveImage();
				
				// Moves focus out of the footer before ResetFooter removes its controls; the
				// arguments mean forward, tab stops only, nested and wrap.
				if (_controlPanel.ContainsFocus)
					SelectNextControl(_controlPanel, true, true, true, true);

        // Add current control to list for page-back.
        if (push && _hostPanel.Controls.Count > 0 && !(_hostPanel.Controls[0] is Form0))
        {
          panelStack.Push(_hostPanel.Controls[0]);
        }
				
				if (_hostPanel.ContainsFocus)
					SelectNextControl(_hostPanel, true, true, true, true);

        // Cleared here so that only a SetHeader call made during this swap, for example from
        // InitializePanel, keeps the header visible.
        headerRequested = false;

        // Hands the pre-change snapshot to the fader with no target image and zero duration before
        // any controls change.
        if (useEffect && currentImage != null)
          fader.FadeOut(currentImage, null, 0);

        // A push saves and freezes the current theme. Once the stack holds more than one entry,
        // Theme is set to the oldest entry, because ToArray lists the top first. Example: stack
        // [A], push B gives ToArray [B, A] and Theme = A.
        if (push)
        {
          themeStack.Push(currentTheme);

          // Just in case someone changes a theme color, we save the current state as the "original" state.
          currentTheme.Freeze();

          if (themeStack.Count > 1)
          {
            object[] objects = themeStack.ToArray();
            Theme = objects[objects.Length - 1] as SuperFormTheme;
          }
        }
        else if (themeStack.Count > 0)
        {
          SuperFormTheme theme = themeStack.Pop() as SuperFormTheme;
          if (!ReferenceEquals(theme, currentTheme))
          {
            Theme = theme;
          }
        }

				// Cleared so that only the new panel's initialization decides the default buttons.
				AcceptButton = null;
				CancelButton = null;

				if (panel != null)
        {
          // ResetFooter empties the footer before the panel's initialization runs, so footer
          // controls from the old panel do not remain.
          activePanel = panel;
          ResetFooter();

          panel.OwnerForm = this;
          // OnContextLoaded runs once per panel instance, however many times the panel is shown.
          if (!initializedPanels.Contains(panel))
          {
            initializedPanels.Add(panel);
            panel.OnContextLoaded(Context);
          }

          panel.Dock = DockStyle.Fill;
          panel.InitializePanel();

					// Footer buttons get DialogResult.None so clicking them does not end a modal
					// ShowDialog on its own.
					foreach (Control c in _controlPanel.Controls)
					{
						if (c is Button)
							((Button)c).DialogResult = DialogResult.None;
					}

          // Since invisible panels can change their control and header panel, let's update both.
          ThemeProperties();

          ResourceStrings.UpdateLanguage(panel, true);

					SetKeepSupportVisible(panel.KeepSupportVisible);

					if (!panel.KeepSupportVisible)
						CollapseSupportPanel();
        }

        // The header is hidden when both texts are empty; otherwise it shows only if SetHeader was
        // called during this swap.
        if (this._titleLabel.Text.Length == 0 && this._subTitleLabel.Text.Length == 0)
        {
          this._headerPanel.Visible = false;
        }
        else
        {
          this._headerPanel.Visible = headerRequested;
        }

        // Both branches add the panel, call OnActivated(false) and scale it on first
        // initialization. With an effect, the new state is captured and a 65-step fade runs, and
        // InFadeFinished completes activation. Without one, OnActivated(true) and clearing the
        // first-initialization flag happen at once.
        if (panel != null)
        {
          if (useEffect && currentImage != null)
          {
            this._hostPanel.Controls.Clear();
            this._hostPanel.Controls.Add(panel);
            panel.OnActivated(false);

            if (panel.FirstInitializationFlag)
            {
              panel.Scale(this.scaleFactor);
            }
            newImage = this.CreateActiveImage();
            this.fader.FadeOut(currentImage, newImage, 65);
          }
          else
          {
            this._hostPanel.Controls.Clear();
            this._hostPanel.Controls.Add(panel);
            panel.OnActivated(false);
            if (panel.FirstInitializationFlag)
            {
              panel.Scale(this.scaleFactor);
            }
            panel.OnActivated(true);
            panel.FirstInitializationFlag = false;
          }
          this.closing = false;
        }
        else
        {
          // A null swap marks the history as cleared and leaves no active panel.
          this.historyCleared = true;
          this.activePanel = null;
        }
      }
    }
    #endregion

    #region Panels

    /// <summary>
    /// Second activation phase after a fade; clearing FirstInitializationFlag keeps Scale from
    /// running again on the same panel.
    /// </summary>
    private void InFadeFinished(object sender, System.EventArgs e)
    {
      if (activePanel != null)
      {
        activePanel.OnActivated(true);
        activePanel.FirstInitializationFlag = false;
      }
    }

    /// <summary>
    /// Captures the client panel and draws a separate capture of the support panel over it at its
    /// location when that panel is visible. Returns null when the capture fails; the caller owns
    /// the bitmap.
    /// </summary>
    private Bitmap CreateActiveImage()
    {
      using (Toolbox.EnterZenithMode(ThreadPriority.Highest))
      {
        Bitmap image = Toolbox.CaptureScreenShot(_clientPanel);
        if (image == null)
          return null;

        // Only paint support panel if we can see it
        if (_supportPanel.Visible)
        {
          using (Bitmap supportPanelImage = Toolbox.CaptureScreenShot(_supportPanel))
          {
            using (Graphics gImage = Graphics.FromImage(image))
            {
              gImage.DrawImage(supportPanelImage, _supportPanel.Location);
            }
          }
        }

        return image;
      }
    }

    #endregion

    #region Control Panel Management

    /// <summary>
    /// When a panel is stacked, the top one gets ChildPanelReturned as its closing callback and is
    /// pushed on waitingPanels. Messages are then pumped every 10 ms until that callback pops it,
    /// the form is disposed or closing is set. Nested waits each compare against their own starting
    /// count. With an empty stack, formResult is returned at once.
    /// </summary>
    internal DialogOutcome WaitForPanelResult()
    {
      if (panelStack.Count > 0)
      {
        SuperFormPanel panel = panelStack.Peek() as SuperFormPanel;
        panel.ClosingCallback = ChildPanelReturned;
        waitingPanels.Push(panel);
        int originalCount = waitingPanels.Count;

        while (waitingPanels.Count == originalCount && !IsDisposed && !closing)
        {
          Application.DoEvents();
          System.Threading.Thread.Sleep(10);
        }

        return childResult;
      }

      return formResult;
    }

    private void ChildPanelReturned(DialogOutcome result)
    {
      waitingPanels.Pop();
      childResult = result;
    }

    /// <summary>
    /// Off the UI thread the call is marshalled, except that a disposed form only sets closing and
    /// DialogResult. The ForceClose bit is stripped before the result is stored. Example:
    /// Canceled|ForceClose stores Canceled with force = true.
    /// </summary>
    internal void Return(DialogOutcome result)
    {
      if (InvokeRequired)
      {
        if (IsDisposed)
        {
          closing = true;
          DialogResult = DialogResult.OK;
          return;
        }

        Invoke(new ReturnInvoker(Return), result);
        return;
      }

      bool force = ((result & DialogOutcome.ForceClose) != 0);
      result &= ~DialogOutcome.ForceClose;

      formResult = result;

      if (panelStack.Count > 0)
      {
        // The popped panel's callback is cleared before it is invoked, so it fires at most once.
        // If the stack's top differs afterwards from the entry recorded beforehand, the popped
        // panel replaces that top and Return stops there.
        SuperFormPanel panel = panelStack.Pop() as SuperFormPanel;
        if (panel.ClosingCallback != null)
        {
          PanelCallback callback = panel.ClosingCallback;
          panel.ClosingCallback = null;

          object oldPanel = null;
          if (panelStack.Count > 0)
            oldPanel = panelStack.Peek();

          callback(result);

          // We have now moved up 1 panel, so let's make sure we bring the form into view.
          if (oldPanel != null || this.panelStack.Count > 0)
          {
            if (this.panelStack.Count > 0 && this.panelStack.Peek() != oldPanel)
            {
              this.panelStack.Pop();
              this.panelStack.Push(panel);
              return;
            }
          }
        }

        // Exit closes the form. Any other result shows the popped panel again unless force is set;
        // a panel with PendingFlag also treats Continue2 as a forced close.
        if (result == DialogOutcome.Exit)
        {
          SwapPanel(null, false);

          closing = true;
          DialogResult = DialogResult.OK;
        }
        else
        {
          if (panel.PendingFlag)
            force |= result == DialogOutcome.Continue2;

          if (!force)
          {
            SwapPanel(panel, false);
          }
        }
      }
      else
      {
        SwapPanel(null, false);

        closing = true;
        DialogResult = DialogResult.OK;
      }
    }

    /// <summary>
    /// Stacks footer controls from right to left. Example at scale 1 with Right 684: a 75-wide
    /// control with offset -1 (meaning 8) gets Left = 684 - 8 - 75 = 601 and footerOffset = 8 + 8 +
    /// 75 = 91, so the next 75-wide control gets Left = 518. The control is scaled before its width
    /// is read. A control at Top 0 is centred vertically, and tab-stop controls come to the front
    /// with TabIndex 0.
    /// </summary>
    internal void AddFooterControl(Control control, int offset)
    {
      ShadowLabel label = control as ShadowLabel;
      if (label != null)
            label.DropShadow.Visible = false;

			_controlPanel.Controls.Add(control);
			control.Scale(scaleFactor);

			control.Left = _controlPanel.Right - footerOffset - control.Width;
      if (offset == -1)
        offset = 8;

			offset = (int)Math.Round(offset * scaleFactor.Width, 0);

			footerOffset += offset + control.Width;

			if (control.Top == 0)
				control.Top = (_controlPanel.Height - control.Height) / 2;

			if (control.TabStop)
      {
        control.BringToFront();
        control.TabIndex = 0;
      }

      control.Anchor = AnchorStyles.Top | AnchorStyles.Right;
    }

    /// <summary>
    /// Leaves only the logo and, if enabled, the help icon. With help, the logo's Left =
    /// helpIcon.Right (30) + 8 + logo Top (3) = 41; without it, Left equals its Top, 3.
    /// </summary>
    internal void ResetFooter()
    {
      _controlPanel.Controls.Clear();
      _controlPanel.Controls.Add(_logoImage);
      _helpIcon.Visible = context.ShowHelpButton;
      if (context.ShowHelpButton)
      {
				_controlPanel.Controls.Add(_helpIcon);
        _logoImage.Left = _helpIcon.Right + 8 + _logoImage.Top;
      }
      else
      {
        _logoImage.Left = _logoImage.Top;
      }
      footerOffset = 8;
    }

    /// <summary>
    /// Right edge of the leftmost footer item: the logo when it shows an image, else the help icon,
    /// else 6.
    /// </summary>
    internal int LeftmostButtonEdge
    {
      get
      {
        if (_logoImage.Visible && _logoImage.Image != null)
        {
          return _logoImage.Right;
        }
        if (!_helpIcon.Visible)
        {
          return 6;
        }
        return _helpIcon.Right;
      }
    }

    #endregion

    #region Title / Subtitle Management

    /// <summary>
    /// The change is animated through SetControlsVisibility only when the form is visible, header
    /// visibility actually changes, no fade is running and the active panel is past its first
    /// initialization. A subtitle shrinks the title to 18 px to make room; without one the title
    /// takes the full 30 px.
    /// </summary>
    internal void SetHeader(string title, string subtitle)
    {
      this.headerRequested = true;
			if (this.Visible && this._headerPanel.Visible != (title != null) && !this.fader.IsFading && this.activePanel != null && !this.activePanel.FirstInitialization)
			{
        this.SetControlsVisibility((TriBool)(title != null), new Control[]
        {
          this._headerPanel,
          this._titleLabel,
          this._subTitleLabel
        });
      }
      else
      {
        this._headerPanel.Visible = (title != null);
      }
      this._titleLabel.Text = ResourceStrings.GetString(title);
      this._subTitleLabel.Text = ResourceStrings.GetString(subtitle);
      if (subtitle != null)
      {
        this._titleLabel.Height = 18;
        this._subTitleLabel.Visible = true;
        return;
      }
      this._subTitleLabel.Visible = false;
      this._titleLabel.Height = 30;
    }

    #endregion

    /// <summary>
    /// With effects on, the old state is captured and FadeOverlay is queued with BeginInvoke, so it
    /// runs once the modal loop pumps messages. The form becomes the owner only when called on its
    /// own thread. After the dialog closes, the snapshot is restored and the fader hidden, on the
    /// fader's own thread if needed. Without effects, only the thread handling remains.
    /// </summary>
    internal DialogResult ShowChildDialog(Form form)
    {
      ArgumentGuard.NotNull(form, "form");

      if (context.SupportInfo.UseFormEffects && !Toolbox.IsTerminalServices)
      {
        if (InvokeRequired && !form.IsHandleCreated)
					return (DialogResult)Invoke(new ShowDialogInvoker(ShowChildDialog), form);

				using (Bitmap fade = CreateActiveImage())
        {
          BeginInvoke(new MethodInvoker(FadeOverlay));
          DialogResult result;

          if (form.InvokeRequired)
						result = (DialogResult)form.Invoke(new ShowDialogNoArgsInvoker(form.ShowDialog));
					else
						result = form.ShowDialog(InvokeRequired ? null : this);

					fader.FadeOut(fade, null, 0);
          if (fader.InvokeRequired)
          {
            fader.Invoke(new MethodInvoker(fader.Update));
            fader.Invoke(new MethodInvoker(fader.Hide));
          }
          else
          {
            fader.Update();
            fader.Hide();
          }

          return result;
        }
      }

      if (form.InvokeRequired)
        return (DialogResult)form.Invoke(new ShowDialogNoArgsInvoker(form.ShowDialog));
      if (InvokeRequired)
      {
        if (!form.IsHandleCreated)
          return (DialogResult)Invoke(new ShowDialogInvoker(ShowChildDialog), form);

        return form.ShowDialog();
      }
      return form.ShowDialog(this);
    }

    /// <summary>
    /// TriBool Default toggles each control; any other value sets all of them to
    /// ValueOrDefault(true). With effects on, the states before and after are captured and faded
    /// over 100 steps.
    /// </summary>
    internal void SetControlsVisibility(TriBool show, params Control[] controls)
    {
      if (InvokeRequired)
      {
        Invoke(new SetVisibilityInvoker(SetControlsVisibility), show, controls);
        return;
      }

      bool useEffect = context.SupportInfo.UseFormEffects && !Toolbox.IsTerminalServices;

      Bitmap imageStart = null, imageEnd = null;

      if (useEffect)
      {
        imageStart = CreateActiveImage();
        if (imageStart != null)
          fader.FadeOut(imageStart, null, 0);
      }

      if (show == (TriBool)TriBoolValue.Default)
      {
        foreach (Control control in controls)
        {
          control.Visible = !control.Visible;
        }
      }
      else
      {
        bool visible = show.ValueOrDefault(true);
        foreach (Control control in controls)
        {
          control.Visible = visible;
        }
      }

      if (useEffect)
      {
        imageEnd = CreateActiveImage();
        fader.FadeOut(imageStart, imageEnd, 100);
      }
    }

    /// <summary>
    /// Blurs a snapshot with a Gaussian kernel of 6, tints it with BaseDarkDark at alpha 64 (about
    /// a quarter opacity) and fades from the plain snapshot to the tinted one.
    /// </summary>
    internal void FadeOverlay()
    {
      if (!context.SupportInfo.UseFormEffects)
        return;

      Thread.Sleep(10);
      Application.DoEvents();

      using (Toolbox.EnterZenithMode(ThreadPriority.Highest))
      {
        Bitmap bitmap = CreateActiveImage();

        Bitmap bitmap2 = ImageTools.ApplyConvolution(bitmap, ImageTools.CreateGaussianKernel(6f));
        using (Graphics gImage = Graphics.FromImage(bitmap2))
        {
          using (SolidBrush infoBrush = new SolidBrush(Color.FromArgb(64, Theme.Colors["BaseDarkDark"])))
          {
            gImage.FillRectangle(infoBrush, 0, 0, bitmap2.Width, bitmap2.Height);
          }
        }

        fader.FadeOut(bitmap, bitmap2, 50, true);
      }
    }

		#region Support Panel Management

    bool supportInitialized;

    /// <summary>
    /// The guard is set before marshalling, so a marshalled call and a repeat call both run the
    /// body once. Entries are stacked downward: a phone number under 20 characters gets MediumFont
    /// and 8 px of extra gap, the email link shows its address beneath, and the website shows its
    /// address without a leading 7-character scheme. The full bounds are stored in Tag before
    /// collapsing; with no entries, the panel is hidden.
    /// </summary>
    private void InitializeSupport()
    {
      if (supportInitialized)
				return;

			supportInitialized = true;

			if (this.InvokeRequired)
      {
        Invoke(new MethodInvoker(InitializeSupport));
        return;
      }

      bool validSupportInfo = false;
      _supportPanel.Height += 8;

			if (context.SupportInfo.Phone != null)
      {
				ShadowLabel phone = new ShadowLabel();
				phone.Text = context.SupportInfo.Phone;
        if (phone.Text.Length < 20)
        {
          phone.Font = MediumFont;
          SupportControl(phone, null, 8);
        }
        else
        {
					SupportControl(phone, null, 0);
        }
        validSupportInfo = true;
      }

			if (context.SupportInfo.Email != null)
      {
				ShadowLabel email = new ShadowLabel();

				email.Text = ResourceStrings.GetString("UI_EmailSupport");
				email.Url = string.Format("mailto:{0}", context.SupportInfo.Email);

				SupportControl(email, context.SupportInfo.Email, 0);
        validSupportInfo = true;
      }

			if (context.SupportInfo.Website != null)
      {
        ShadowLabel webSite = new ShadowLabel();

        string website = context.SupportInfo.Website;
				webSite.Text = ResourceStrings.GetString("UI_VisitSupportWebsite");
	      webSite.Url = website;

        if (website.StartsWith("http://"))
          website = website.Substring(7);

        SupportControl(webSite, website, 0);

				validSupportInfo = true;
      }

      if (validSupportInfo)
      {
        ResourceStrings.UpdateLanguage(_supportPanel, true);
        _supportPanel.Top = this._bottomPanel.Top - this._supportPanel.Height;
				_supportPanel.Tag = _supportPanel.Bounds;
				CollapseSupportPanel();
				_supportPanel.MouseEnter += OnSupportMouseEnter;
				_supportLabel.MouseEnter += OnSupportMouseEnter;
				_supportLabelGradient.MouseEnter += OnSupportMouseEnter;
				_supportPanel.MouseLeave += OnSupportMouseLeave;
				_supportLabel.MouseLeave += OnSupportMouseLeave;
				_supportLabelGradient.MouseLeave += OnSupportMouseLeave;
				supportTimer = new System.Windows.Forms.Timer { Interval = 100 };
				supportTimer.Tick += SupportTimer_Tick;
      }
      else
      {
        _supportPanel.Visible = false;
      }
    }

    /// <summary>
    /// Keeping it visible expands the panel at once; turning it off only lets the next mouse-leave
    /// start the collapse timer.
    /// </summary>
    internal void SetKeepSupportVisible(bool keepVisible)
    {
      keepSupportVisible = keepVisible;
      if (keepVisible)
      {
        ExpandSupportPanel();
      }
    }

    /// <summary>
    /// Each control is placed at the panel's current height, which then grows by the control's
    /// height plus offset. An optional 7.5pt caption sits just below it, at the panel height minus
    /// the form Font size plus 3, truncated (height 60 with a 9pt Font gives 54). The panel's
    /// height is then set to the caption's bottom.
    /// </summary>
    private void SupportControl(Control control, string text, int offset)
    {
      control.BackColor = Color.Transparent;
      control.Left = 8;
      control.Top = this._supportPanel.Height;
      control.Width = this._supportPanel.Width - 16;
      this._supportPanel.Height += control.Height + offset;
      this._supportPanel.Controls.Add(control);
      control.MouseEnter += OnSupportMouseEnter;
      control.MouseLeave += OnSupportMouseLeave;
      Label label = control as Label;
      if (label != null)
      {
        ShadowLabel shadowLabel = label as ShadowLabel;
        if (shadowLabel != null)
        {
          shadowLabel.LinkClicked += OnSupportLinkClicked;
					shadowLabel.DropShadow.Opacity = 32;
        }      
      }

      if (text != null)
      {
        Label urlLabel = new Label
        {
          Text = text,
          Font = new System.Drawing.Font(Font.FontFamily, 7.5f, FontStyle.Regular),
          Left = 16,
          Top = (int)(_supportPanel.Height - Font.Size + 3),
          Width = _supportPanel.Width - 24,
          BackColor = Color.Transparent,
          ForeColor = Color.White
        };
        this._supportPanel.Height = urlLabel.Bottom;

        this._supportPanel.Controls.Add(urlLabel);
        urlLabel.BringToFront();
        urlLabel.MouseEnter += OnSupportMouseEnter;
        urlLabel.MouseLeave += OnSupportMouseLeave;
      }
    }

		/// <summary>
		/// Shrinks to the header strip alone, the label gradient height plus 1 (21 px), resting on
		/// top of the bottom panel.
		/// </summary>
		private void CollapseSupportPanel()
		{
			_supportPanel.SetBounds(0, _bottomPanel.Top - _supportLabelGradient.Height - 1, _supportPanel.Width, _supportLabelGradient.Height + 1);
		}

		/// <summary>
		/// Restores the full bounds saved by InitializeSupport, re-anchored to the bottom panel's
		/// current top, and stops any pending collapse. Nothing happens while Tag is unset.
		/// </summary>
		private void ExpandSupportPanel()
    {
      if (_supportPanel.Tag != null)
      {
        Rectangle bounds = (Rectangle)this._supportPanel.Tag;
        this._supportPanel.SetBounds(bounds.X, this._bottomPanel.Top - bounds.Height, bounds.Width, bounds.Height);
				supportTimer.Stop();
				supportTimer.Interval = 100;
      }
    }

		private bool keepSupportVisible;
		private System.Windows.Forms.Timer supportTimer;

    /// <summary>
    /// Moving between child controls raises leave then enter, so stopping the timer here cancels
    /// the collapse started by the leave.
    /// </summary>
    private void OnSupportMouseEnter(object sender, EventArgs e)
    {
      ExpandSupportPanel();
      supportTimer.Stop();
    }

    /// <summary>
    /// Starts the 100 ms countdown to collapse unless the current panel keeps support visible.
    /// </summary>
    private void OnSupportMouseLeave(object sender, EventArgs e)
    {
      if (!keepSupportVisible)
				supportTimer.Start();     
    }

    private void SupportTimer_Tick(object sender, EventArgs e)
    {
      CollapseSupportPanel();
    }

    private void OnSupportLinkClicked(object sender, EventArgs e)
    {
       ShadowLabel button = sender as ShadowLabel;
       AddressValidator.OpenUrl(button.Url, true);
    }

    #endregion

    internal DialogOutcome FormResult => this.formResult;

    public SuperFormPanel ActivePanel => this.activePanel;

    #region Images and Colors

    private bool headerRequested;

    /// <summary>
    /// Applies new theme properties when the theme is changed
    /// </summary>
    private void ThemeProperties()
    {
      // Updates all visual elements that come from theme properties.
      if (InvokeRequired)
      {
        Invoke(new MethodInvoker(ThemeProperties));
        return;
      }

      // Determines whether text drop shadows are enabled, defaulting to on
      bool enableDropShadow = true;
      // Shadows are turned off only by the exact, case-sensitive string "false".
      if (currentTheme.Properties["UseTextDropShadows"] == "false")
        enableDropShadow = false;

      // Determines the text shadow color, defaulting to black
      Color textShadowColor = currentTheme.Colors["TextShadowColor"];
      // Color.Empty means no shadow colour is set, so black is used.
      if (textShadowColor == Color.Empty)
        textShadowColor = Color.Black;

      Icon = currentTheme.FormIcon;

      _headerPanel.BackColor = currentTheme.Colors["Header", "BaseDark"];
      _headerPanel.BackColor2 = currentTheme.Colors["HeaderFade", "BaseDarkDark"];

      _supportLabel.Font = this.BoldFont;

      _supportLabel.DropShadow.Visible = enableDropShadow;
      _supportLabel.DropShadow.Color = textShadowColor;

      _titleLabel.Font = HeaderFont;

      _titleLabel.DropShadow.Visible = enableDropShadow;
      _titleLabel.DropShadow.Color = textShadowColor;

      _supportLabelGradient.BackColor = currentTheme.Colors["SupportLabel", "Base"];
      _supportLabelGradient.BackColor2 = currentTheme.Colors["SupportLabelFade", "BaseDark"];

      _supportPanel.BackColor = currentTheme.Colors["SupportPanel", "Base"];
      _supportPanel.BackColor2 = currentTheme.Colors["SupportPanelFade", "BaseLightLight"];

      _headerPanelSplitter.BackColor = currentTheme.Colors["HeaderSplitterFade", "Header", "BaseDark"];
      _headerPanelSplitter.BackColor2 = currentTheme.Colors["HeaderSplitter", "BaseHighHighHigh"];

      _titleLabel.ForeColor = currentTheme.Colors["TitleText", "HeaderText", "Text"];
      _subTitleLabel.ForeColor = currentTheme.Colors["SubTitleText", "TitleText", "HeaderText", "Text"];
      _subTitleLabel.DropShadow.Visible = enableDropShadow;
      _subTitleLabel.DropShadow.Color = textShadowColor;

      _supportLabel.ForeColor = currentTheme.Colors["SupportTitleText", "HeaderText", "Text"];

      Color supportLabelForeColor = currentTheme.Colors["SupportLabelText", "Text"];
      // Restyles the support entries and captions, but not the header label, which has its own
      // colour.
      foreach (Control label in _supportPanel.Controls)
      {
        if (label is Label && label != _supportLabel)
        {
          label.ForeColor = supportLabelForeColor;

          ShadowLabel shadowLabel = label as ShadowLabel;
          if (shadowLabel != null)
          {
            shadowLabel.DropShadow.Visible = enableDropShadow;
            shadowLabel.DropShadow.Color = textShadowColor;
          }
        }
      }

      this.BackColor = currentTheme.Colors["Panel", "Base"];
      // Footer buttons get the theme's button skin. A ThemeLabel with a ThemeColor uses an "@"
      // lookup, labels with a Url get link colours, and other labels get footer text colours.
      foreach (Control control in _controlPanel.Controls)
      {
						if (control is SkinnedButton)
							((SkinnedButton)control).Skin = currentTheme.ButtonSkin;
        

        if (control is Label)
        {
          ThemeLabel label = control as ThemeLabel;

          if (label != null && label.ThemeColor != null)
            control.ForeColor = currentTheme.Colors["@", label.ThemeColor];
          else if (label == null || label.Url == null)
            control.ForeColor = currentTheme.Colors["FooterText", "Text"];
          else
            control.ForeColor = currentTheme.Colors["FooterLinkText", "FooterText", "Text"];

          ShadowLabel shadowLabel = control as ShadowLabel;
          if (shadowLabel != null)
          {
            shadowLabel.DropShadow.Visible = enableDropShadow;
            shadowLabel.DropShadow.Color = textShadowColor;
          }
        }
      }
      // Each assignment passes the current image as previous, so the earlier scaled copy is
      // disposed.
      _supportPanel.BackgroundImage = ScaleImage(currentTheme.Images["Support"], _supportPanel.BackgroundImage);
      _supportLabelGradient.BackgroundImage = ScaleImage(currentTheme.Images["SupportHeader"], _supportLabelGradient.BackgroundImage);
      // A header image replaces the splitter line.
      Image image = currentTheme.Images["Header"];
      if (image != null)
      {
        this._headerPanelSplitter.Visible = false;
        this._headerPanel.BackgroundImage = this.ScaleImage(image, this._headerPanel.BackgroundImage);
      }
      else
      {
        this._headerPanelSplitter.Visible = true;
      }
      // With a footer image, the control panel turns transparent so the stretched image on the
      // bottom panel shows through; otherwise both panels share the footer gradient.
      Image image2 = currentTheme.Images["Footer"];
      if (image2 != null)
      {
        this._controlPanel.BackColor = Color.Transparent;
        this._controlPanel.BackColor2 = Color.Empty;
        this._bottomPanel.BackgroundImageLayout = ImageLayout.Stretch;
      }
      else
      {
        this._bottomPanel.BackColor = currentTheme.Colors["Footer"];
        this._bottomPanel.BackColor2 = currentTheme.Colors["FooterFade"];
        this._controlPanel.BackColor = this._bottomPanel.BackColor;
        this._controlPanel.BackColor2 = this._bottomPanel.BackColor2;
      }
      this._bottomPanel.BackgroundImage = this.ScaleImage(image2, this._bottomPanel.BackgroundImage);
      this._logoImage.Image = this.ScaleImage(currentTheme.Images["FooterLogo"], this._logoImage.Image);
      if (this._logoImage.Image != null)
      {
        this._logoImage.Visible = true;
        if (currentTheme.Properties["companyurl"] != null)
        {
          this._logoImage.Tag = Toolbox.ExpandUrl(currentTheme.Properties["companyurl"], this.context);
        }
        else
        {
          this._logoImage.Tag = null;
        }
        // The logo is capped at 134x27 and centred in the 32 px control panel. Example: a 40 px
        // tall image gives height 27 and top (32 - 27) / 2 = 2, and with help shown, Left = 30 + 8
        // + 2 = 40.
        int logoImageHeight = Math.Min(27, this._logoImage.Image.Height);
        int logoImageTop = (this._controlPanel.Height - logoImageHeight) / 2;

        _logoImage.SetBounds((_helpIcon.Visible ? _helpIcon.Right + 8 : 0) + logoImageTop, logoImageTop, Math.Min(134, this._logoImage.Image.Width), logoImageHeight);
      }
      else
      {
        this._logoImage.Visible = false;
      }
      // The hand cursor marks the logo as clickable only when a URL was stored.
      this._logoImage.Cursor = ((this._logoImage.Tag == null) ? Cursors.Default : Cursors.Hand);
      if (this.activePanel != null)
      {
        this.activePanel.NotifyThemeChanged(EventArgs.Empty);
      }
    }

    /// <summary>
    /// Returns the source unchanged when it equals previous, or when the scale factor is empty or
    /// 1x1. Otherwise it disposes previous only if it is one of this form's scaled bitmaps, returns
    /// null for a null source, and draws a new bitmap rounded up: 134x27 at 1.25 gives 168x34.
    /// </summary>
    internal Image ScaleImage(Image image, Image previous)
    {
      if (ReferenceEquals(previous, image))
      {
        return image;
      }
      if (this.scaleFactor != SizeF.Empty &&
          !(this.scaleFactor.Width == 1 && this.scaleFactor.Height == 1))
			{
        if (previous != null && this.scaledImages.Contains(previous))
        {
          this.scaledImages.Remove(previous);
          previous.Dispose();
        }
        if (image == null)
        {
          return null;
        }
        Bitmap bitmap = new Bitmap((int)Math.Ceiling((double)(image.Width * this.scaleFactor.Width)), (int)Math.Ceiling((double)(image.Height * this.scaleFactor.Height)), PixelFormat.Format64bppPArgb);
        using (Graphics graphics = Graphics.FromImage(bitmap))
        {
          graphics.DrawImage(image, new RectangleF(0f, 0f, bitmap.Width, bitmap.Height), new RectangleF(0f, 0f, image.Width, image.Height), GraphicsUnit.Pixel);
        }
        this.scaledImages.Add(bitmap);
        return bitmap;
      }
      return image;
    }

    #endregion

    /// <summary>
    /// KeyPreview lets the form see keys first, but the active panel gets the first chance to
    /// handle them. Unhandled Ctrl+F7 opens a proxy dialog as a child, and F8 copies a validation
    /// report to the clipboard as text; errors are shown instead of thrown.
    /// </summary>
    private void SuperForm_KeyDown(object sender, KeyEventArgs e)
    {
      if (this.activePanel != null)
      {
        this.activePanel.OnShortcutKey(sender, e);
      }
      if (!e.Handled)
      {
        switch (e.KeyData)
        {
          case Keys.F7 | Keys.Control:
            e.Handled = true;
            try
            {
              using (ProxyForm proxyForm = new ProxyForm(null, "#UI_ProxyNotice"))
              {
                this.ShowChildDialog(proxyForm);
              }
            }
            catch (Exception ex)
            {
              MessageBoxEx.ShowUnownedExceptionPlain(ex);
            }
            break;

          case Keys.F8:
            e.Handled = true;
            try
            {
              AddressValidator.SetClipboardData(DataFormats.Text, Toolbox.BuildValidationReport("", context.ValidationRecords, context));
            }
            catch (Exception ex)
            {
              MessageBoxEx.ShowUnownedExceptionPlain(ex);
            }
            break;
        }
      }
    }

    private void SuperForm_KeyUp(object sender, KeyEventArgs e)
    {
    }

    /// <summary>
    /// Raises the help request only while a panel is active.
    /// </summary>
    private void _helpIcon_Click(object sender, EventArgs e)
    {
      if (activePanel != null)
      {
        SecureLicenseProvider.RaiseHelpRequested(new HelpRequestArgs(activePanel));
      }
    }

    /// <summary>
    /// Delegate types used to marshal these calls onto the UI thread.
    /// </summary>
    private delegate void DisposeInvoker(bool disposing);
    private delegate void SwapPanelInvoker(SuperFormPanel panel, bool push);
    private delegate void ReturnInvoker(DialogOutcome result);
    private delegate DialogResult ShowDialogInvoker(Form form);
    private delegate DialogResult ShowDialogNoArgsInvoker();
    private delegate void SetVisibilityInvoker(TriBool show, params Control[] controls);
  }
}
