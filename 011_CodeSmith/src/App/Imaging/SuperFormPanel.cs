using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.IO;
using System.Linq;

using CodeSmith.Engine.Licensing;

using CodeSmith.Engine;

namespace App.Imaging
{
	/// <summary>
	/// A class to inherit for panels within SuperForm.
	/// </summary>
	internal class SuperFormPanel : UserControl
	{
		#region Ctor
		/// <summary> Initializes a new instance of the class. </summary>
		/// <param name="limit">The limit this panel belongs to.</param>
		protected SuperFormPanel(CodeSmith.Engine.Licensing.Limit limit)
		{
			_limit = limit;

			// UserPaint with AllPaintingInWmPaint sends all drawing through OnPaint and
			// PaintPanel. Double buffering keeps the layered banner painting from flickering.
			SetStyle(ControlStyles.ContainerControl | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			Size = new Size(684, 421);
			BackColor = SuperFormTheme.DefaultBaseColor;
			DockPadding.All = 8;
			// From here on, assigning a transparent BackColor throws in Windows Forms. The theme
			// color set above was assigned before this restriction.
			SetStyle(ControlStyles.SupportsTransparentBackColor, false);
			BackgroundImageLayout = ImageLayout.None;
			AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;

			// Falls back to the inherited font when neither face is available.
			Font = SuperForm.CreateFirstAvailableFont(9f, FontStyle.Regular, new string[] { "Segoe UI", "Tahoma" }) ?? Font;
		}

		/// <summary>
		/// Panels built this way have a null Limit. Members that read Limit.License need a panel
		/// built with a limit.
		/// </summary>
		SuperFormPanel()
			: this(null)
		{ }
		#endregion

		#region Fields
		/// <summary>
		/// The handler called with the result of a panel shown from this panel.
		/// </summary>
		internal PanelCallback resultHandler;

		internal bool PendingFlag;
		#endregion

		#region Event Declarations
		/// <summary>Occurs when the theme changed.</summary>
		public event EventHandler ThemeChanged;
		#endregion

		#region Event Raisers
		/// <summary> Raises the <see cref="E:ThemeChanged"></see> event </summary>
		/// <param name="eventArgs">An <see cref="T:EventArgs" /> that contains the event data.</param>
		protected internal virtual void NotifyThemeChanged(EventArgs eventArgs)
		{
			// Marshals to the UI thread. Invoke blocks the caller until the theme has been
			// applied.
			if (InvokeRequired)
			{
				Invoke(new EventHandler(OnThemeChanged), this, eventArgs);
				return;
			}
			OnThemeChanged(this, eventArgs);
		}
		#endregion

		#region Event Handlers
		void OnThemeChanged(object sender, EventArgs e)
		{
			// Colors are applied before subscribers are notified, so ThemeChanged handlers already
			// see the new theme. Invalidate(true) also repaints child controls.
			ApplyThemeColors();

			if (ThemeChanged != null)
				ThemeChanged(this, e);

			Invalidate(true);
		}
		#endregion

		#region Public Properties

		/// <summary>
		/// The superform that contains this panel
		/// </summary>
		public SuperForm SuperForm { get { return OwnerForm; } }
		/// <summary>
		/// Null until the form attaches the panel. The theme lookups fall back to defaults while it
		/// is null, but footer, command, message and activation members dereference it.
		/// </summary>
		internal SuperForm OwnerForm = null;

		/// <summary>
		/// The limit this panel belongs to
		/// </summary>
		public CodeSmith.Engine.Licensing.Limit Limit { get { return _limit; } }
		CodeSmith.Engine.Licensing.Limit _limit = null;

		/// <summary>
		/// Gets or sets whether the support commands stay visible.
		/// </summary>
		public virtual bool KeepSupportVisible
		{
			get { return _keepSupportVisible; }
			set
			{
				_keepSupportVisible = value;

				// The value is stored even when detached, and is forwarded only once a form owns
				// the panel.
				if (OwnerForm != null)
					OwnerForm.SetKeepSupportVisible(value);
			}
		}
		private bool _keepSupportVisible = false;

		/// <summary>
		/// Gets a value indicating whether this is the first initialization.
		/// </summary>
		/// <value><c>true</c> if first initialization; otherwise, <c>false</c>.</value>
		public bool FirstInitialization { get { return FirstInitializationFlag; } }
		internal bool FirstInitializationFlag = true;

		/// <summary>
		/// Gets or sets whether the panel can be closed.
		/// </summary>
		public bool CanClose
		{
			get { return _canClose; }
			set { _canClose = value; }
		}
		private bool _canClose = true;

		#endregion

		#region Public Method

		/// <summary> Raises the paint event </summary>
		/// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			PaintPanel(e);
		}

		/// <summary> Paints the background and the panel. </summary>
		/// <param name="e">A <see cref="PaintEventArgs"/> that contains the event data.</param>
		internal void PaintPanel(PaintEventArgs e)
		{
			// Background and base painting run first, so the banner image or gradient is drawn
			// over them.
			base.OnPaintBackground(e);
			base.OnPaint(e);

			Image bannerBackground = null;
			if (OwnerForm != null && OwnerForm.Theme != null)
				bannerBackground = OwnerForm.ScaleImage(OwnerForm.Theme.Images["Panel", new string[] { "Base" }], null);

			if (bannerBackground != null)
			{
				// Copies the part of the theme image that starts at the parent's location, or at
				// this panel's own location when there is no parent, and draws it at the top-left
				// corner. For example, a parent at (10,20) and a 684x421 panel take the source
				// rectangle (10,20,684,421).
				Point offset = (Parent == null) ? Location : Parent.Location;
				e.Graphics.DrawImage(bannerBackground, 0, 0, new Rectangle(offset.X, offset.Y, this.Width, this.Height), GraphicsUnit.Pixel);
			}
			else
			{
				// This is the fallback when there is no theme image. A 700x600 ellipse starting at
				// (Width-400, Height-300) is centred at (Width-50, Height). For 684x421 that
				// centre is (634,421), so the fade rises from near the bottom-right corner.
				Rectangle ellipseRect = new Rectangle(this.Width - 400, this.Height - 300, 700, 600);
				using (GraphicsPath path = new GraphicsPath())
				{
					path.AddEllipse(ellipseRect);

					using (PathGradientBrush brush = new PathGradientBrush(path))
					{
						brush.CenterColor = GetThemeColor(Color.FromArgb(119, 145, 191), "PanelFade", "BaseLight", "Base");
						// The single surround color makes the fill fade from the center color to
						// fully transparent at the ellipse edge.
						brush.SurroundColors = new Color[] { Color.Transparent };
						e.Graphics.FillPath(brush, path);
					}
				}
			}

			if (this.DesignMode)
				e.Graphics.FillRectangle(Brushes.Black, new Rectangle(0, this.Height - 21, 170, 21));
		}

		#endregion

		#region Protected Virtual Methods

		/// <summary> Called when the license session has been loaded. </summary>
		/// <param name="context">The license session.</param>
		protected internal virtual void OnContextLoaded(LicenseSession context)
		{
		}

		/// <summary> Initializes the panel; must be overridden. </summary>
		protected internal virtual void InitializePanel()
		{
			// Throws so that every derived panel overrides this method without calling the base.
			throw new NotSupportedException("You must override InitializePanel. Do not call base.InitializePanel.");
		}

		/// <summary> Called when the panel is activated; focuses the accept button. </summary>
		/// <param name="initial">Whether this is the initial activation.</param>
		protected internal virtual void OnActivated(bool initial)
		{
			// Focus is skipped when the form has no accept button or the accept button is not a
			// Control.
			Control acceptButton = OwnerForm.AcceptButton as Control;
			if (acceptButton != null)
				acceptButton.Focus();
		}

		/// <summary> Called when the panel has been loaded. </summary>
		protected internal virtual void OnLoaded()
		{
		}

		/// <summary> Applies the theme colors to the panel </summary>
		protected internal virtual void ApplyThemeColors()
		{
			if (OwnerForm != null)
			{
				this.BackColor = OwnerForm.Theme.Colors["Panel", new string[] { "Base" }];
				InitializeTheme(this.Controls, this, false);
			}
		}

		/// <summary>
		/// Initializes the theme.
		/// </summary>
		/// <param name="controls">The controls.</param>
		/// <param name="panel">The panel.</param>
		/// <param name="glass">if set to <c>true</c> [glass panel].</param>
		void InitializeTheme(Control.ControlCollection controls, Control panel, bool glass)
		{
			Color controlForeColor = GetThemeColor(Color.White, "Text");
			// Once a SkinnedPanel is entered, glass stays true for all its descendants, so nested
			// text uses GlassPanelText.
			if (panel is SkinnedPanel || glass)
			{
				controlForeColor = GetThemeColor(Color.Black, "GlassPanelText");
				glass = true;
			}

			foreach (Control c in controls)
			{
				var label = c as ThemeLabel;
				if (label != null)
				{
					c.ForeColor = controlForeColor;
					switch (label.ThemeFont)
					{
						case ThemeFont.Bold:
							c.Font = OwnerForm.BoldFont;
							break;
						case ThemeFont.Medium:
							c.Font = OwnerForm.MediumFont;
							break;
						case ThemeFont.Title:
							c.Font = OwnerForm.TitleFont;
							break;
						case ThemeFont.Header:
							c.Font = OwnerForm.HeaderFont;
							break;
						case ThemeFont.Field:
							c.Font = OwnerForm.FieldFont;
							break;
						case ThemeFont.Normal:
							break;
					}
					// The first entry is the color key and the whole array is the lookup list. For
					// footer links, {"FooterLinkText","FooterText"} gives key FooterLinkText. An
					// unset color keeps the panel text color.
					if (label.ThemeColor != null && label.ThemeColor.Length > 0)
					{
						c.ForeColor = GetThemeColor(controlForeColor, label.ThemeColor[0], label.ThemeColor);
					}

					var shadow = label as ShadowLabel;
					if (shadow != null)
					{
						// Only the exact value "false" hides shadows. A missing property or any
						// other value keeps them, colored by TextShadowColor.
						if (GetThemeProperty("UseTextDropShadows", "true") == "false")
							shadow.DropShadow.Visible = false;
						else
							shadow.DropShadow.Color = GetThemeColor(Color.Black, "TextShadowColor");
					}
				}
				// Radio buttons and check boxes take the text color but no themed font.
				if (c is RadioButton)
					c.ForeColor = controlForeColor;
				else if (c is CheckBox)
					c.ForeColor = controlForeColor;

				// Buttons get the theme skin and are not searched further. Only Panel containers,
				// including SkinnedPanel, are recursed into; other containers keep their children
				// unthemed.
				var button = c as SkinnedButton;
				if (button != null)
				{
					button.Skin = OwnerForm.Theme.ButtonSkin;
				}
				else
				{
					var panelIntern = c as Panel;
					if (panelIntern != null)
					{
						var skinnedPanel = c as SkinnedPanel;
						if (skinnedPanel != null && OwnerForm != null)
							skinnedPanel.Skin = OwnerForm.Theme.Images["GlassPanelSkin"];

						InitializeTheme(c.Controls, c, glass);
					}
				}
			}
		}

		/// <summary>
		/// Gets the color of the theme.
		/// </summary>
		/// <param name="defaultCode">The color.</param>
		/// <param name="key">The color key.</param>
		/// <param name="imageKeys">The colors.</param>
		/// <returns>The theme color, or the default color when none is set.</returns>
		protected Color GetThemeColor(Color defaultCode, string key, params string[] imageKeys)
		{
			if (OwnerForm == null)
				return defaultCode;

			Color code = OwnerForm.Theme.Colors[key, imageKeys];

			// Color.Empty means the theme does not define the color.
			return code == Color.Empty ? defaultCode : code;
		}

		/// <summary>
		/// Gets a theme property, or the default value when it is not set.
		/// </summary>
		/// <param name="propertyName">The property name.</param>
		/// <param name="defaultCode">The default value.</param>
		protected string GetThemeProperty(string propertyName, string defaultCode)
		{
			if (OwnerForm == null)
				return defaultCode;

			// A property present in the theme is returned as stored. The default is used only when
			// the key is absent.
			if (OwnerForm.Theme.Properties.Dictionary.Contains(propertyName))
				return OwnerForm.Theme.Properties[propertyName];

			return defaultCode;
		}

		/// <summary>
		/// Handles the unlock shortcut keys.
		/// </summary>
		protected internal virtual void OnShortcutKey(object sender, KeyEventArgs e)
		{
			// unlock commands
			if (e.KeyData == (Keys.Control | Keys.Alt | Keys.F10))
			{
				// Ctrl+Alt+F10 opens a license file and Ctrl+Alt+F11 requests a new serial.
				// KeyData must match exactly, so an added Shift does not trigger either one.
				OnOpenLicenseFile();
				return;
			}

			if (e.KeyData == (Keys.Control | Keys.Alt | Keys.F11))
			{
				OnUnlockBySerial();
			}
		}

		/// <summary>
		/// Requests a new serial number and validates again.
		/// </summary>
		protected virtual void OnUnlockBySerial()
		{
			// The shortcut does nothing when there is no limit or its license cannot be unlocked
			// by serial.
			if (this.Limit != null && this.Limit.License.CanUnlockBySerial)
			{
				LicenseSession context = this.OwnerForm.Context;
				// The flags are set before the license file is applied again, so the new request
				// for a serial is part of that apply. Retry then closes the form so validation
				// runs again.
				context.RequestInfo.ShouldGetNewSerialNumber = true;
				context.HasFormBeenShown = false;
				context.ApplyLicenseFile(this.Limit.License.LicenseFile, null);
				this.Return(DialogOutcome.Retry);
			}
		}

		/// <summary>
		/// Lets the user select a license file and applies it.
		/// </summary>
		protected virtual void OnOpenLicenseFile()
		{
			using (OpenFileDialog dlg = new OpenFileDialog())
			{
				dlg.Title = ResourceStrings.GetString("UI_SelectLicenseFile");
				// A single filter entry matches both .lic and .lic.xml files.
				dlg.Filter = String.Format(@"{0} (*.lic)|*.lic;*.lic.xml", ResourceStrings.GetString("UI_LicenseFiles"));
				if (dlg.ShowDialog(this) != DialogResult.OK)
					return;

				try
				{
					// copy the license to the shared folder
					LicenseFile file = new LicenseFile(dlg.FileName);

					// The license file is parsed before anything is copied, so an unreadable file
					// goes to the catch block without writing to the shared folder.
					string newFileName = Path.Combine(EmbeddedSerials.SharedFolder, Path.GetFileName(dlg.FileName));

					// An existing file is overwritten only on Yes. No and Cancel both abort
					// without applying the license.
					if (File.Exists(newFileName) && ShowNotice("UI_LicenseFileExists", null, MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning) != DialogResult.Yes)
						return;

					file.Save(newFileName, false, SerializationMode.Default, false, true);

					OwnerForm.Context.ApplyLicenseFile(file, null);
					// Returns Retry only after the copy and apply have both succeeded.
					Return(DialogOutcome.Retry);
				}
				catch (Exception ex)
				{
					// Any parse, copy or apply failure is shown as an error box, and the panel
					// stays open.
					ShowErrorMessage(null, ex, null, MessageBoxFlags.Default, MessageBoxButtons.OK);
				}
			}
		}

		/// <summary>
		/// Shows the license agreement.
		/// </summary>
		protected virtual void OnShowEula()
		{
			AddCommandDefault("EULA", null);
		}

		#endregion

		#region Protected Methods

		/// <summary>
		/// Adds the license agreement link to the footer.
		/// </summary>
		protected void AddLicenseAgreementLink()
		{
			// No link is added when the license has no agreement address. Limit must not be null.
			if (Limit.License.EulaAddress == null)
				return;

			Label eulaButton = CreateDefaultLabel("UI_LicenseAgreement", "#", ImageResources.License_png);
			eulaButton.Left = OwnerForm.LeftmostButtonEdge + 4;
			eulaButton.BringToFront();
			eulaButton.Click += delegate { OnShowEula(); };
		}

		/// <summary>
		/// Opens the purchase page of the limit.
		/// </summary>
		protected virtual void OnOpenPurchasePage()
		{
			// Only limits that implement IExtensionSource carry a purchase URL. Tokens in that URL
			// are filled in from the session before it is opened.
			var panelWithPurchaseUrl = Limit as IExtensionSource;
			if (panelWithPurchaseUrl != null)
				AddressValidator.OpenUrl(Toolbox.TransformTokens(panelWithPurchaseUrl.PurchaseUrl, OwnerForm.Context).ToString(), true);
		}

		#endregion

		#region Component Designer generated code

		/// <summary> Required method for Designer support - do not modify the contents of this method with the code editor.</summary>
		void InitializeComponent()
		{
			SuspendLayout();
			this.AutoScaleDimensions = new SizeF(96F, 96F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
			this.AutoSize = true;
			this.Name = "SuperFormPanel";
			ResumeLayout(false);
		}

		#endregion

		#region AddController

		#region Buttons

		/// <summary>
		/// Creates a footer button.
		/// </summary>
		/// <param name="name">don't share text, this gets used for translations.</param>
		/// <param name="width">The position in the footer.</param>
		/// <returns>The button.</returns>
		protected Button CreateButton(string name, int width)
		{
			SkinnedButton button = new SkinnedButton
			{
				Height = 27,
				Top = 2,
				Name = name,
				Text = ResourceStrings.GetString(name),
			};

			// The 1x1 bitmap exists only to get a Graphics for measuring text before the button
			// has a handle.
			using (Bitmap bitmap = new Bitmap(1, 1, System.Drawing.Imaging.PixelFormat.Format32bppArgb))
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				// With HotkeyPrefix.Show the '&' is not drawn, so it is not counted in the
				// measured width. Text wraps at the form width.
				StringFormat format = new StringFormat(StringFormat.GenericTypographic) { HotkeyPrefix = System.Drawing.Text.HotkeyPrefix.Show };
				SizeF size = graphics.MeasureString(button.Text, this.Font, this.SuperForm.Width, format);

				// Buttons are at least 95 px wide. Wider text gets 20 px of padding, so a text
				// width of 120.3 gives 141.
				if (size.Width > 95)
					button.Width = (int)Math.Ceiling(size.Width) + 20;
				else
					button.Width = 95;
			}

			RegisterControl(button, width);

			return button;
		}

		/// <summary>
		/// Creates a footer button.
		/// </summary>
		/// <param name="text">don't share text, this gets used for translations.</param>
		/// <returns>The button.</returns>
		protected Button CreateDefaultButton(string text)
		{
			return CreateButton(text, -1);
		}
		#endregion

		#region Labels

		/// <summary>
		/// Creates a footer link label.
		/// </summary>
		/// <param name="name">don't share text, this gets used for translations.</param>
		/// <param name="url">The link address.</param>
		/// <param name="image">The image.</param>
		/// <param name="width">The position in the footer.</param>
		/// <returns>The label.</returns>
		protected Label CreateLabel(string name, string url, Image image, int width)
		{
			var label = new ThemeLabel();
			// With a null name the URL itself is shown, without a resource lookup.
			label.Text = name == null ? url : ResourceStrings.GetString(name);
			label.Url = url;
			label.Image = image;
			label.AutoSize = true;
			label.TextAlign = ContentAlignment.MiddleLeft;
			label.BackColor = Color.Transparent;
			label.ThemeColor = new string[] { "FooterLinkText", "FooterText" };
			label.Top = -1;

			RegisterControl(label, width);

			// The width is read after the label joins the footer while still AutoSize, so it
			// reflects the text as laid out there. The label is then fixed 8 px wider and 32 px
			// tall.
			int originalWidth = label.Width;

			label.AutoSize = false;
			label.Height = 32;
			label.Width = originalWidth + 8;
			label.Top = 0;

			return label;
		}

		/// <summary>
		/// Creates a footer link label.
		/// </summary>
		/// <param name="name">don't share text, this gets used for translations.</param>
		/// <param name="url">The link address.</param>
		/// <param name="image">The image.</param>
		/// <returns>The label.</returns>
		protected Label CreateDefaultLabel(string name, string url, Image image)
		{
			Label label = CreateLabel(name, url, image, -1);
			return label;
		}

		#endregion

		#region AddController(Control,width)
		/// <summary>
		/// Adds a control to the footer.
		/// </summary>
		/// <param name="control">The control.</param>
		/// <param name="width">The position in the footer.</param>
		protected void RegisterControl(Control control, int width)
		{
			OwnerForm.AddFooterControl(control, width);
		}

		/// <summary>
		/// Adds a control to the footer.
		/// </summary>
		/// <param name="control">The control.</param>
		protected void RegisterControlAuto(Control control)
		{
			OwnerForm.AddFooterControl(control, -1);
		}

		/// <summary>
		/// Resets the footer of the form.
		/// </summary>
		protected void ClearFormState()
		{
			OwnerForm.ResetFooter();
		}

		/// <summary>
		/// Sets the header of the form.
		/// </summary>
		/// <param name="name">The header text.</param>
		/// <param name="address">The sub header text.</param>
		protected void NavigateTo(string name, string address)
		{
			OwnerForm.SetHeader(name, address);
		}

		/// <summary>
		/// Returns from the form with the given outcome.
		/// </summary>
		/// <param name="outcome">The outcome.</param>
		protected void Return(DialogOutcome outcome)
		{
			OwnerForm.Return(outcome);
		}
		#endregion
		#endregion

		#region Commands and Panels
		/// <summary>
		/// Launches the named form for the limit of this panel.
		/// </summary>
		/// <param name="name">The form name.</param>
		/// <param name="callback">The result handler.</param>
		/// <param name="blocking">Whether the form blocks.</param>
		public void AddCommand(string name, PanelCallback callback, bool blocking)
		{
			AddCommandFor(Limit as ILicenseHolder, name, callback, blocking);
		}

		/// <summary>
		/// Launches the named form for the limit of this panel.
		/// </summary>
		/// <param name="name">The form name.</param>
		/// <param name="callback">The result handler.</param>
		public void AddCommandDefault(string name, PanelCallback callback)
		{
			AddCommand(name, callback, false);
		}

		/// <summary>
		/// Launches the named form for the given holder.
		/// </summary>
		/// <param name="holder">The holder.</param>
		/// <param name="name">The form name.</param>
		/// <param name="callback">The result handler.</param>
		/// <param name="blocking">Whether the form blocks.</param>
		public void AddCommandFor(ILicenseHolder holder, string name, PanelCallback callback, bool blocking)
		{
			OwnerForm.Context.LaunchForm(holder, name, callback, blocking);
		}

		/// <summary>
		/// Displays the specified details in the details panel.
		/// </summary>
		/// <param name="details">The details to display.</param>
		/// <param name="resultHandler">The result handler.</param>
		/// <param name="pending">The pending flag.</param>
		protected void ShowPanel(SuperFormPanel details, PanelCallback resultHandler, bool pending)
		{
			// The handler and the pending flag are stored on this calling panel, not on the panel
			// being shown, before the swap.
			this.resultHandler = resultHandler;
			this.PendingFlag = pending;

			OwnerForm.SwapPanel(details, true);
		}

		/// <summary>
		/// Displays the specified details in the details panel.
		/// </summary>
		/// <param name="details">The details to display.</param>
		/// <param name="resultHandler">The result handler.</param>
		protected void ShowPanelDefault(SuperFormPanel details, PanelCallback resultHandler)
		{
			ShowPanel(details, resultHandler, false);
		}
		#endregion

		#region MessageBoxEx
		/// <summary>
		/// Shows a dialog over the form.
		/// </summary>
		/// <param name="form">The dialog.</param>
		/// <returns>The dialog result.</returns>
		protected DialogResult ShowModalDialog(Form form)
		{
			return OwnerForm.ShowChildDialog(form);
		}

		/// <summary>
		/// Shows an error message.
		/// </summary>
		/// <param name="message">don't share text, this gets used for translations.</param>
		/// <param name="ex">The exception.</param>
		/// <param name="messageId">The message id.</param>
		/// <param name="options">The options.</param>
		/// <param name="buttons">The buttons.</param>
		/// <returns>The dialog result.</returns>
		protected DialogResult ShowErrorMessage(string message, Exception ex, string messageId, MessageBoxFlags options, MessageBoxButtons buttons)
		{
			OwnerForm.FadeOverlay();

			// Marshals the whole call to the UI thread and returns the dialog result from there.
			if (InvokeRequired)
				return (DialogResult)Invoke(new ErrorMessageHandler(ShowErrorMessage), message, ex, messageId, options,
											buttons);

			MessageBoxEx dialog = MessageBoxEx.CreateErrorBox(this, message, ex, messageId, options, buttons);
			dialog.UsePanelStyle = true;

			return ShowModalDialog(dialog);
		}

		/// <summary>
		/// Shows a message.
		/// </summary>
		/// <param name="messageId">The message id.</param>
		/// <param name="text">don't share text, this gets used for translations.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="buttons">The buttons.</param>
		/// <param name="icon">The icon.</param>
		/// <param name="defaultButton">The default button.</param>
		/// <param name="options">The options.</param>
		/// <param name="param">The parameter.</param>
		/// <returns>The dialog result.</returns>
		protected DialogResult ShowValidationMessage(string messageId, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxFlags options, object param)
		{
			// Returns None without showing anything once the panel or its form is disposed.
			if (IsDisposed || SuperForm.IsDisposed)
				return DialogResult.None;

			// A null caption is replaced by the default caption name.
			if (caption == null)
				caption = "UI_ValidationNoticeTitle";

			if (InvokeRequired)
				return (DialogResult)Invoke(new ValidationMessageHandler(ShowValidationMessage), messageId, text, caption, buttons, icon, defaultButton, options, param);

			// Unlike the error box, this dialog is disposed once it closes.
			using (MessageBoxEx dialog = new MessageBoxEx(messageId, text, caption, buttons, icon, defaultButton, options, param))
			{
				dialog.UsePanelStyle = true;
				return ShowModalDialog(dialog);
			}
		}

		/// <summary>
		/// Shows a message.
		/// </summary>
		/// <param name="message">don't share text, this gets used for translations.</param>
		/// <param name="caption">The caption.</param>
		/// <param name="buttons">The buttons.</param>
		/// <param name="icon">The icon.</param>
		/// <returns>The dialog result.</returns>
		protected DialogResult ShowNotice(string message, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
		{
			return ShowValidationMessage(null, message, caption, buttons, icon, MessageBoxDefaultButton.Button1, MessageBoxFlags.Default, null);
		}

		/// <summary>
		/// Shows a message.
		/// </summary>
		/// <param name="message">don't share text, this gets used for translations.</param>
		/// <returns>The dialog result.</returns>
		protected DialogResult ShowInfo(string message)
		{
			return ShowNotice(message, null, MessageBoxButtons.OK, MessageBoxIcon.None);
		}

		/// <summary>
		/// These delegate signatures must match the methods they marshal through Invoke.
		/// </summary>
		private delegate DialogResult ErrorMessageHandler(string message, Exception ex, string messageId, MessageBoxFlags options, MessageBoxButtons buttons);

		private delegate DialogResult ValidationMessageHandler(string messageId, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxFlags options, object param);
		#endregion

		#region Control State

		/// <summary>
		/// Sets the state of the given controls.
		/// </summary>
		/// <param name="elevationType">The state.</param>
		/// <param name="controls">The controls.</param>
		protected void SetControlsState(TriBool elevationType, params Control[] controls)
		{
			SuperForm.SetControlsVisibility(elevationType, controls);
		}

		#endregion
	}
}
