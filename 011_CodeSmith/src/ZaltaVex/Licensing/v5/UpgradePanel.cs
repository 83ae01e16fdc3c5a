/*
 * Asks for a previous serial number to upgrade from. The license's UpgradeLimits set the input
 * mask and character set, and the RegistrationLimit picks the target upgrade for the entered
 * serial. The field is prefilled from a suggested value in the request info, or from a clipboard
 * serial when the panel is shown or the form is activated. On a valid entry the serial goes into
 * RegistrationInfo["upgradeSerialNumber"] and the panel returns Success.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Web;

namespace ZaltaVex.Licensing.v5
{
	internal class UpgradePanel : SplitPanel
    {
	    private RegistrationLimit _registrationLimit;
	    private Button _upgrade;
	    private ShadowLabel _upgradeTitle;
	    private SkinnedPanel _upgradePanel;
	    private LicenseCodeTextBox _serialNumber;
	    private ThemeLabel _serialPrompt;
	    private ShadowLabel _upgradeNotice;
        private SecureLicense _upgradeLicense;

		public UpgradePanel(SecureLicense license, RegistrationLimit registrationLimit) : base(null)
		{
			Check.NotNull(license, "license");
			Check.NotNull(registrationLimit, "registrationLimit");
			
			InitializeComponent();

			_registrationLimit = registrationLimit;
            _upgradeLicense = license;
		}

	    protected override void Dispose(bool disposing)
		{
			base.Dispose (disposing);
		}

        private void InitializeComponent()
        {
            _upgradeTitle = new ShadowLabel();
            _upgradePanel = new SkinnedPanel();
            _serialPrompt = new ThemeLabel();
            _serialNumber = new LicenseCodeTextBox();
            _upgradeNotice = new ShadowLabel();
            BodyPanel.SuspendLayout();
            _upgradePanel.SuspendLayout();
            SuspendLayout();
            // 
            // SidePanel
            // 
            this.SidePanel.Location = new System.Drawing.Point(0, 0);
            this.SidePanel.Size = new System.Drawing.Size(170, 421);
            this.SidePanel.TabIndex = 0;
            // 
            // BodyPanel
            // 
            this.BodyPanel.Controls.Add(_upgradeNotice);
            this.BodyPanel.Controls.Add(_upgradePanel);
            this.BodyPanel.Controls.Add(_upgradeTitle);
            this.BodyPanel.Location = new System.Drawing.Point(170, 0);
            this.BodyPanel.Size = new System.Drawing.Size(514, 421);
            // 
            // _upgradeTitle
            // 
            this._upgradeTitle.Location = new System.Drawing.Point(14, 16);
            this._upgradeTitle.Name = "_upgradeTitle";
            this._upgradeTitle.Size = new System.Drawing.Size(482, 34);
            this._upgradeTitle.TabIndex = 0;
            this._upgradeTitle.Text = "#UI_UpgradeTitle";
            this._upgradeTitle.ThemeColor = new string[] {"PanelTitleText","Text"};
            // 
            // _upgradePanel
            // 
            this._upgradePanel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this._upgradePanel.BackColor = System.Drawing.Color.Transparent;
            this._upgradePanel.BackgroundImageLayout = System.Windows.Forms.ImageLayout.None;
            this._upgradePanel.Controls.Add(_serialPrompt);
            this._upgradePanel.Controls.Add(_serialNumber);
            this._upgradePanel.Location = new System.Drawing.Point(13, 132);
            this._upgradePanel.Name = "_upgradePanel";
            this._upgradePanel.PaintFakeBackground = true;
            this._upgradePanel.Size = new System.Drawing.Size(488, 90);
            this._upgradePanel.TabIndex = 0;
            // 
            // _serialPrompt
            // 
            this._serialPrompt.AutoSize = true;
            this._serialPrompt.Location = new System.Drawing.Point(15, 15);
            this._serialPrompt.Name = "_serialPrompt";
            this._serialPrompt.Size = new System.Drawing.Size(147, 15);
            this._serialPrompt.TabIndex = 1;
            this._serialPrompt.Text = "#UI_PreviousSerialNumber";
            this._serialPrompt.ThemeFont = ThemeFont.Bold;
            // 
            // _serialNumber
            // 
            this._serialNumber.CharacterSet = null;
            this._serialNumber.Location = new System.Drawing.Point(15, 37);
            this._serialNumber.Mask = null;
            this._serialNumber.Name = "_serialNumber";
            this._serialNumber.Prompt = null;
            this._serialNumber.Size = new System.Drawing.Size(458, 23);
            this._serialNumber.TabIndex = 0;
            // 
            // _upgradeNotice
            // 
            this._upgradeNotice.Location = new System.Drawing.Point(16, 49);
            this._upgradeNotice.Name = "_upgradeNotice";
            this._upgradeNotice.Size = new System.Drawing.Size(482, 80);
            this._upgradeNotice.TabIndex = 13;
            this._upgradeNotice.Text = "#UI_UpgradeNotice";
            this._upgradeNotice.ThemeFont = ThemeFont.Medium;
            // 
            // UpgradePanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.Name = "UpgradePanel";
            BodyPanel.ResumeLayout(false);
            _upgradePanel.ResumeLayout(false);
            _upgradePanel.PerformLayout();
            this.ResumeLayout(false);

		}

        public SecureLicense UpgradeLicense
        {
            get { return _upgradeLicense; }
        }

	    protected internal override void LoadPanel(SecureLicenseContext context)
		{			
			base.LoadPanel (context);
			
			if (_registrationLimit.LogoResource != null)
			{
				this.Logo = Toolbox.GetImage(_registrationLimit.LogoResource, context);
			}

            string mask = null;
            string characterSet = null;

            // Mask and character set are applied only when every UpgradeLimit agrees. The first
            // mismatch in either one clears both and stops the loop, leaving free-form input. With
            // no limits, both stay null.
            foreach (UpgradeLimit limit in _upgradeLicense.Limits.FindLimitsByType(typeof (UpgradeLimit), true))
            {
                if (characterSet == null)
                    characterSet = limit.SerialNumberInfo.CharacterSet;
                else if (characterSet != limit.SerialNumberInfo.CharacterSet)
                {
                    characterSet = null;
                    mask = null;
                    break;
                }
                if (mask == null)
                    mask = limit.SerialNumberMask;
                else if (mask != limit.SerialNumberMask)
                {
                    characterSet = null;
                    mask = null;
                    break;
                }
            }

            this._serialNumber.Mask = mask;
            this._serialNumber.CharacterSet = characterSet;
            // Masks of 41 or more characters use a 10-point font so the code fits the box; no mask
            // or a shorter one uses 14 points.
            this._serialNumber.Font = new Font("Lucida Console", (float)(mask == null || mask.Length < 41 ? 14 : 10), FontStyle.Regular);
            this._serialNumber.HideMaskOnLeave = true;

			try
			{
                // Any exception from the lookup or the assignment is swallowed, so the field
                // simply keeps its current text.
                this._serialNumber.Text = context.RequestInfo.RegistrationInfo["suggestedupgradeserialnumber"];
			}
			catch {}
        }

		protected internal override void InitializePanel()
		{
			Button cancel = AddBottomButton("UI_Cancel", 30);
			cancel.Click += new EventHandler(_cancel_Click);
			this._superForm.CancelButton = cancel;

			this._upgrade = AddBottomButton("UI_Register", 30);
			this._upgrade.Click += new EventHandler(_upgrade_Click);
			this._superForm.AcceptButton = this._upgrade;
		}

		protected virtual void HandleUpgrade()
		{
            // The text is trimmed in place so the emptiness check, validation and stored serial
            // all use the same trimmed value.
            this._serialNumber.Text = this._serialNumber.Text.Trim();
			
			if (this._serialNumber.Text.Length == 0)
			{
                this.ShowMessageBox(SR.GetString("UI_FieldRequiredNotice", SR.GetString("UI_PreviousSerialNumber")), null, MessageBoxButtons.OK, MessageBoxIcon.Error);
				this._serialNumber.Select();
				return;
			}
			
            // Success needs both a matching target UpgradeLimit and a successful CanUnlock.
            // Otherwise an error box is shown and the panel stays open.
            UpgradeLimit limit = this._registrationLimit.FindTargetUpgrade(this._superForm.Context, _upgradeLicense, this._serialNumber.Text);
            if (limit != null && limit.CanUnlock(_superForm.Context, _serialNumber.Text))
            {
                this._superForm.Context.RequestInfo.RegistrationInfo["upgradeSerialNumber"] = this._serialNumber.Text;
                this.Return(FormResult.Success);
            }
            else
            	this.ShowMessageBox(SR.GetString("E_InvalidSerialOrFailure"), null, MessageBoxButtons.OK, MessageBoxIcon.Error);
				
		}

		private void _upgrade_Click(object sender, EventArgs e)
		{
			HandleUpgrade();
		}

		private void _cancel_Click(object sender, System.EventArgs e)
		{
			this.Return(ZaltaVex.Licensing.v5.FormResult.Failure);
		}

		protected internal override void PanelShown(bool safeToChange)
		{
			base.PanelShown (safeToChange);
			
			// Moves focus into the group that holds the serial field.
			this.SelectNextControl(this._upgradePanel, true, true, true, true);
			
			if (safeToChange)
			    PopulatePotentialSerialNumber();
		}

	    private void PopulatePotentialSerialNumber()
	    {
	        // Text already typed or suggested is never overwritten by a clipboard value.
	        if (this._serialNumber.Text.Length != 0) return;

	        string potential = SuperForm.Context.GetPotentialSerialFromClipboard();
	        if (potential == null) return;

	        try
	        {
	            // A clipboard value the text box rejects with ArgumentOutOfRangeException is
	            // ignored.
	            this._serialNumber.Text = potential;
	        }
	        catch (ArgumentOutOfRangeException)
	        {
	        }
	    }

		protected internal override void FormActivated()
		{
			base.FormActivated ();
			// Repeats on each activation, so returning to the form after copying a serial fills a
			// still-empty field.
			PopulatePotentialSerialNumber();
		}

        protected internal override void UpdateFromTheme()
        {
			base.UpdateFromTheme ();
			this._upgradeTitle.Font = SuperForm.TitleFont;
		}
	}
}
