/*
 * Presents a trial prompt in a split panel. LoadPanel fills in the logo and either the trial
 * bitmap or product text from the TrialLimit and context. InitializePanel adds the bottom buttons,
 * an optional countdown that holds the Try button, and a status area of labels and progress bars
 * for each extendable limit. Button clicks route to virtual Handle methods, which either return a
 * FormResult to the host form or open further pages whose result handlers may return in turn. The
 * countdown stores its remaining seconds in the context Items under "TrialDelay", so a panel built
 * again resumes from that value.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace ZaltaVex.Licensing.v5
{
	internal class TrialPanel : SplitPanel
	{
	    private BufferedPictureBox _trialImage;
	    private ShadowLabel _productLabel;
	    private SkinnedButton _extend;
	    private ShadowLabel _versionLabel;
	    private ShadowLabel _companyLabel;
	    private BufferedPanel _statusPanel;
	    private ShadowLabel _warningLabel;
		private System.Windows.Forms.Timer _continueTimer;
		/// <summary>
		/// Seconds left before Try can be enabled; the countdown lowers it by one on each
		/// one-second tick.
		/// </summary>
		private int _continueDelay;
		private Button _try;

		public TrialPanel(TrialLimit limit) : base(limit)
		{
			InitializeComponent();
		}

		/// <summary>
		/// Hidden from editor browsing. It passes a null limit and never calls InitializeComponent,
		/// so none of the child controls are created.
		/// </summary>
		[System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public TrialPanel() : base(null)
		{
		}

	    protected override void Dispose(bool disposing)
		{
			// The timer is created lazily in InitializePanel and is null if no countdown was ever
			// started.
			if (_continueTimer != null) _continueTimer.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this._trialImage = new BufferedPictureBox();
			this._productLabel = new ShadowLabel();
			this._extend = new SkinnedButton();
			this._companyLabel = new ShadowLabel();
			this._versionLabel = new ShadowLabel();
            this._statusPanel = new BufferedPanel();
            this._warningLabel = new ShadowLabel();
            this.SidePanel.SuspendLayout();
            this.BodyPanel.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this._trialImage)).BeginInit();
            this.SuspendLayout();
            // 
            // SidePanel
            // 
            this.SidePanel.Controls.Add(this._statusPanel);
            this.SidePanel.Controls.Add(this._extend);
            this.SidePanel.Location = new System.Drawing.Point(0, 0);
            this.SidePanel.Size = new System.Drawing.Size(170, 421);
            this.SidePanel.Controls.SetChildIndex(this._extend, 0);
            this.SidePanel.Controls.SetChildIndex(this._statusPanel, 0);
            // 
            // BodyPanel
            // 
            this.BodyPanel.Controls.Add(this._warningLabel);
            this.BodyPanel.Controls.Add(this._versionLabel);
            this.BodyPanel.Controls.Add(this._companyLabel);
            this.BodyPanel.Controls.Add(this._productLabel);
            this.BodyPanel.Controls.Add(this._trialImage);
            this.BodyPanel.Location = new System.Drawing.Point(170, 0);
            this.BodyPanel.Size = new System.Drawing.Size(514, 421);
            // 
            // _trialImage
            // 
            this._trialImage.BackColor = System.Drawing.Color.Transparent;
            this._trialImage.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this._trialImage.Dock = System.Windows.Forms.DockStyle.Fill;
            this._trialImage.Location = new System.Drawing.Point(0, 0);
            this._trialImage.Name = "_trialImage";
            this._trialImage.OffsetBackgroundImage = false;
            this._trialImage.Size = new System.Drawing.Size(514, 421);
            this._trialImage.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this._trialImage.TabIndex = 0;
            this._trialImage.TabStop = false;
            // 
            // _productLabel
            // 
            this._productLabel.AutoEllipsis = true;
            this._productLabel.Location = new System.Drawing.Point(40, 48);
            this._productLabel.Name = "_productLabel";
            this._productLabel.Size = new System.Drawing.Size(452, 87);
            this._productLabel.TabIndex = 1;
            this._productLabel.Text = "Product Title";
            this._productLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this._productLabel.ThemeFont = ThemeFont.Title;
            // 
            // _extend
            // 
            this._extend.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._extend.Location = new System.Drawing.Point(20, 364);
            this._extend.Name = "_extend";
            this._extend.ShouldDrawFocus = false;
            this._extend.Size = new System.Drawing.Size(130, 23);
            this._extend.TabIndex = 3;
            this._extend.Text = "#UI_EnterExtensionCode";
            this._extend.UseVisualStyleBackColor = false;
            this._extend.Click += new System.EventHandler(this._extend_Click);
            // 
            // _companyLabel
            // 
            this._companyLabel.Location = new System.Drawing.Point(107, 135);
            this._companyLabel.Name = "_companyLabel";
            this._companyLabel.Size = new System.Drawing.Size(184, 39);
            this._companyLabel.TabIndex = 3;
            this._companyLabel.Text = "Company";
            this._companyLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            this._companyLabel.ThemeFont = ThemeFont.Medium;
            // 
            // _versionLabel
            // 
            this._versionLabel.Location = new System.Drawing.Point(107, 174);
            this._versionLabel.Name = "_versionLabel";
            this._versionLabel.Size = new System.Drawing.Size(184, 23);
            this._versionLabel.TabIndex = 4;
            // 
            // _statusPanel
            // 
            this._statusPanel.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left))));
            this._statusPanel.BackColor = System.Drawing.Color.Transparent;
            this._statusPanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this._statusPanel.Location = new System.Drawing.Point(20, 141);
            this._statusPanel.Name = "_statusPanel";
            this._statusPanel.Size = new System.Drawing.Size(130, 217);
            this._statusPanel.TabIndex = 4;
            // 
            // _warningLabel
            // 
            this._warningLabel.Location = new System.Drawing.Point(19, 321);
            this._warningLabel.Name = "_warningLabel";
            this._warningLabel.Size = new System.Drawing.Size(482, 84);
            this._warningLabel.TabIndex = 4;
            this._warningLabel.Text = "#UI_CopyrightWarning";
            this._warningLabel.TextAlign = System.Drawing.ContentAlignment.BottomLeft;
            // 
            // TrialPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Name = "TrialPanel";
            this.SidePanel.ResumeLayout(false);
            this.BodyPanel.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this._trialImage)).EndInit();
            this.ResumeLayout(false);

		}

		protected internal override void LoadPanel(SecureLicenseContext context)
		{
			base.LoadPanel (context);

			TrialLimit limit = Limit as TrialLimit;

			if (limit.LogoResource != null)
			{
				this.Logo = Toolbox.GetImage(limit.LogoResource, context);
			}

			if (limit.BitmapResource != null)
			{
				_trialImage.Image = this.SuperForm.GetScaledImage(Toolbox.GetImage(limit.BitmapResource, context), _trialImage.Image);
			}

			// When no bitmap was loaded, text labels take the image's place. Otherwise the image
			// carries the branding and all four labels are hidden, including the warning.
			if (_trialImage.Image == null)
			{
				_trialImage.Visible = false;
				_productLabel.Text = context.SupportInfo.Product;
			
				// A null company hides its label instead of leaving the designer text "Company" on
				// screen.
				if (context.SupportInfo.Company != null)
				{
					_companyLabel.Text = context.SupportInfo.Company;
				}
				else
					_companyLabel.Visible = false;
				
				_versionLabel.Text = String.Format("{0}: {1}", SR.GetString("UI_Version"), context.SupportInfo.ProductVersion);
			}
			else
			{
				_productLabel.Visible = false;
				_companyLabel.Visible = false;
				_versionLabel.Visible = false;
			    _warningLabel.Visible = false;
			}
		}

		protected override void OnParentChanged(EventArgs e)
		{
			base.OnParentChanged (e);
			// Stops the countdown once the panel is detached, so ticks stop writing Context.Items
			// and changing the Try button after the panel has left the form.
			if (this.Parent == null && _continueTimer != null)
				_continueTimer.Stop();
		}

		protected internal override void InitializePanel()
		{
			// Cancel becomes the form's CancelButton and Try its AcceptButton, so Esc and Enter
			// map to them.
			Button cancel = AddBottomButton("#UI_Cancel", 30);
			cancel.Click += new EventHandler(_cancel_Click);
			this._superForm.CancelButton = cancel;

			_try = AddBottomButton("#UI_Try");
			_try.Click += new EventHandler(_try_Click);
			this._superForm.AcceptButton = _try;

			TrialLimit tLimit = Limit as TrialLimit;
			// Register appears only when the limit asks for it and the license holds a
			// RegistrationLimit.
			if (tLimit.ShowRegisterIfAvailable && tLimit.License.Limits.FindLimitByType(typeof(RegistrationLimit), true) != null)
			{
				Button register = AddBottomButton("UI_Register");
				register.Click += new EventHandler(_register_Click);
			}

			// A trial that cannot continue leaves Try disabled and starts no countdown. Otherwise
			// a positive ContinueDelay disables Try and blocks closing until the countdown ends.
			if(!tLimit.CanContinueTrial(this._superForm.Context))
			{
				_try.Enabled = false;
			}
			else if (tLimit.ContinueDelay > 0)
			{
				// Resumes a countdown saved by earlier ticks; a missing or non-int entry falls
				// back to ContinueDelay. With ContinueDelay 10 and four ticks already elapsed,
				// Items holds 6 and the countdown starts at 6. A stored 0 still starts the timer;
				// the first tick takes it to -1 and ends the countdown.
				int delay = this._superForm.Context.Items["TrialDelay"] as int? ?? tLimit.ContinueDelay;
				
				// The timer is reused across InitializePanel calls, so the Tick handler is
				// attached only once.
				if (_continueTimer == null)
				{
					_continueTimer = new System.Windows.Forms.Timer();
					_continueTimer.Tick += new EventHandler(_continueTimer_Tick);
				}

				_continueTimer.Interval = 1000;
				_continueDelay = delay;
				_continueTimer.Start();
				_try.Enabled = false;
				this.CanClose = false;
			}

			if (tLimit.PurchaseUrl != null)
			{
				Button buyNow = AddBottomButton("UI_BuyNow");
				buyNow.Click += new EventHandler(_buyNow_Click);
			}
			
			if (tLimit.Terms != null || tLimit.InfoResource != null)
			{
				Button btnMoreInfo = AddBottomButton("UI_MoreInfo");
				btnMoreInfo.Click += new EventHandler(_moreInfo_Click);
			}

			bool canExtend = false;
			int lastLeft = 0;
			// Cleared on every initialization so repeated calls do not stack duplicate labels and
			// bars. lastLeft holds the next free vertical offset.
			this._statusPanel.Controls.Clear();

			Limit[] extendable = this.Limit.Limits.FindExtendableLimits();
			if (extendable != null)
			{
				foreach(Limit l in extendable)
				{
					IExtendableLimit tl = (IExtendableLimit)l;
					int min, max, current;
					tl.GetUseRange(this._superForm.Context, out min, out max, out current);

					string desc = tl.GetUseDescription(this._superForm.Context);
					if (desc != null)
					{
						ShadowLabel label = new ShadowLabel();
						label.Width = _statusPanel.Width;
						label.Top = lastLeft;
						// The size choice counts all extendable limits, including those without a
						// description. Fewer than four get taller, medium-font rows; four or more
						// get compact rows to fit the 217-pixel status panel.
						if (extendable.Length < 4)
						{
							label.Height = 43;
							label.ThemeFont = ThemeFont.Medium;
						}
						else
							label.Height = 30;
						label.TextAlign = ContentAlignment.BottomLeft;
						label.Text = desc;
						label.BackColor = Color.Transparent;
						this._statusPanel.Controls.Add(label);
						lastLeft = label.Bottom + 4;
						label.BringToFront();
					}

					// A bar is drawn only when current is non-negative and max is positive.
					if (current >= 0 && max > 0)
					{
						ProgressBar bar = new ProgressBar();
						bar.Width = this._statusPanel.Width;
						bar.Top = lastLeft;
						if (extendable.Length < 4)
							bar.Height = 24;
						else
							bar.Height = 16;
						bar.Minimum = 0;
						// The bar shows the remaining amount. With min 0, max 30 and current 12,
						// Maximum is 30 and Value is 18; the result is floored at min.
						bar.Maximum = max - min;
						bar.Value = Math.Max(max - current, min);
						bar.Step = 1;
						bar.Style = ProgressBarStyle.Continuous;
						this._statusPanel.Controls.Add(bar);
						lastLeft = bar.Bottom + 4;
						bar.BringToFront();
					}

					// Any one limit that can extend is enough to show the Extend button, unless
					// the trial limit hides it.
					canExtend |= tl.CanExtend;
				}
			}

			this._extend.Visible = canExtend && ! tLimit.HideExtendButton;

			this._try.Focus();

		}

		protected virtual void HandleExtend()
		{
			Limit[] extendableLimits = Limit.Limits.FindExtendableLimits(true);

			// With no extendable limits, the EXTEND page is never opened.
			if (extendableLimits == null || extendableLimits.Length == 0) return;

			ShowPage("EXTEND", new PanelResultHandler(HandleExtendResult));
		}

		private void HandleExtendResult(FormResult result)
		{
			switch(result)
			{
				case(FormResult.Success):
					// After a successful extension, Try is re-enabled from a fresh
					// CanContinueTrial check. Any other result leaves the button as it was.
					this._try.Enabled = ((TrialLimit)Limit).CanContinueTrial(this._superForm.Context);
					break;
			}
		}

		protected virtual void HandleMoreInfo()
		{
			TrialLimit limit = Limit as TrialLimit;

			if (limit.Terms == null && limit.InfoResource == null) return;
			
			// With no Terms, InfoPanel gets only the resolved info URL as a string. With Terms, it
			// gets the terms plus the resolved InfoResource.
			if (limit.Terms == null)
				this.ShowPanel(new InfoPanel(Toolbox.ResolveUrl(limit.InfoResource, this._superForm.Context).ToString()), null);
			else
				this.ShowPanel(new InfoPanel(limit.Terms, Toolbox.ResolveUrl(limit.InfoResource, this._superForm.Context)), null);
		}

		protected virtual void HandleTry()
		{
			// The trial state is checked again at click time, so a state that changed since the
			// panel opened is respected.
			if (((TrialLimit)Limit).CanContinueTrial(this._superForm.Context))
				this.Return(FormResult.Success);
		}

		protected virtual void HandleRegister()
		{
			RegistrationLimit register = Limit.License.Limits.FindLimitByType(typeof(RegistrationLimit), true) as RegistrationLimit;
			
            if (register != null)
            {
                _skipPopOnSuccess = true;
                ShowPage(register, null, new PanelResultHandler(HandleRegisterResult), true);				
            }
		}

		private void HandleRegisterResult(FormResult result)
		{
			// Only Retry and Success close this panel with the same result; any other outcome
			// keeps the trial prompt open.
			switch(result)
			{
				case(FormResult.Retry):
					this.Return(FormResult.Retry);
					break;
				case(FormResult.Success):
					this.Return(FormResult.Success);
					break;
			}
		}

		private void _buyNow_Click(object sender, EventArgs e)
		{		
			HandleBuyNow();
		}

		private void _moreInfo_Click(object sender, EventArgs e)
		{
			HandleMoreInfo();
		}

		private void _try_Click(object sender, EventArgs e)
		{
			HandleTry();
		}

		private void _continueTimer_Tick(object sender, System.EventArgs e)
		{
			_continueDelay--;
			// Saved on each tick so a rebuilt panel continues from here instead of restarting.
			this._superForm.Context.Items["TrialDelay"] = _continueDelay;

			// While seconds remain, Try reads "Try (n)". With a delay of 3, the button shows (2)
			// and then (1), and the third tick ends the countdown.
			if (_continueDelay > 0)
				_try.Text = String.Format("{0} ({1})", SR.GetString("UI_Try"), _continueDelay);
			else
			{
				_continueTimer.Stop();
				// When the countdown ends, Try is enabled only if the trial can still continue,
				// and closing is allowed again.
				_try.Enabled = ((TrialLimit)Limit).CanContinueTrial(this._superForm.Context);
				_try.Text = SR.GetString("UI_Try");
				this.CanClose = true;
			}
		}

		private void _cancel_Click(object sender, EventArgs e)
		{
			this.Return(FormResult.Failure);
		}

		private void _extend_Click(object sender, System.EventArgs e)
		{
			HandleExtend();
		}

		private void _register_Click(object sender, System.EventArgs e)
		{
			HandleRegister();
		}

		protected internal override void UpdateFromTheme()
		{
			base.UpdateFromTheme ();

            // The colour from the base theme update gets alpha 128. Because FromArgb replaces the
            // alpha rather than scaling it, repeated theme updates do not fade the label further.
            _warningLabel.ForeColor = Color.FromArgb(128, _warningLabel.ForeColor);
		}

		protected internal override void HandleKeyDown(object sender, KeyEventArgs e)
		{
			// F6 takes the Extend path even when the button is hidden; HandleExtend still checks
			// for extendable limits. The base handler runs after the key is marked handled.
			if (e.KeyCode == Keys.F6)
			{
				e.Handled = true;
				_extend_Click(this._extend, EventArgs.Empty);
			}
			base.HandleKeyDown (sender, e);
		}
	}
}
