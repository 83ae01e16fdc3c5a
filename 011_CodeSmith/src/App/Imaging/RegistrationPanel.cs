/*
 * Runs the registration step of a licensing wizard. It builds labelled input rows for name,
 * organization, serial number and any custom fields into a scrolling panel, then validates and
 * submits them. LoadPanel creates the fields and picks the notice text, and InitializePanel picks
 * the bottom buttons from the limit's mandatory and trial state. Register then validates, looks up
 * the serial, may hand off to the upgrade page, and finally registers either asynchronously here
 * or through RegisterOnlinePanel. The context's RegistrationInfo dictionary is shared state: it
 * seeds the fields on load and receives the collected values on submit. Results leave through
 * Return with a FormResult.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Windows.Forms;
using CodeSmith.Engine.Licensing;

namespace ZaltaVex.Licensing.v5;

/// <summary>
/// Registration step of the licensing wizard. It builds its input fields at run time from the RegistrationLimit
/// limit, checks the required ones, then registers the serial here or through RegisterOnlinePanel,
/// or hands off to the upgrade step first.
/// </summary>
internal class RegistrationPanel : SplitPanel
{
    /// <summary>
    /// The name, organization and serial boxes are created in LoadPanel, not in
    /// InitializeComponent_1, so they stay null until LoadPanel has run; FillDetectedSerial checks
    /// the serial box for that reason.
    /// </summary>
    private TextBox _nameBox;
    private TextBox _organizationBox;
    private LicenseCodeTextBox _serialNumberBox;
    /// <summary>
    /// Assigned in every branch of InitializePanel. Register disables it while an asynchronous
    /// registration runs, and RestoreRegisterButton re-enables it.
    /// </summary>
    private Button _registerButton;
    private ShadowLabel _registerTitle;
    private SkinnedPanel _registrationPanel;
    private ShadowLabel _registrationNotice;
    private BufferedPanel _regControlsPanel;
    private ShadowLabel _privacyPolicyLink;
    private CheckBox _activateOption;
    /// <summary>
    /// Holds the pending request so HandleRegistrationCompleted can read its result. It is set only
    /// on the path where the limit has no servers.
    /// </summary>
    private AsyncValidationRequest _registrationRequest;
    /// <summary>
    /// Running vertical offset in _regControlsPanel where the next row goes. It starts at zero and
    /// only grows, so rows appear in the order AddField is called.
    /// </summary>
    private int _fieldTop;

    public RegistrationPanel(RegistrationLimit limit)
        : base(limit)
    {
        // The limit must not be null: every later method casts Limit back to RegistrationLimit and uses it
        // without a check.
        Check.NotNull(limit, "limit");
        this.InitializeComponent_1();
        // Invalidate(false) repaints the scrolling panel itself but not its child controls after
        // each scroll step.
        this._regControlsPanel.Scroll += new ScrollEventHandler(this._regControlsPanel_Scroll);
    }

    protected override void Dispose(bool disposing)
    {
        base.Dispose(disposing);
    }

    /// <summary>
    /// Lays out only the fixed controls. The outer registration box starts 30 pixels high and the
    /// inner controls panel starts 0 high; AddField grows the outer box, and the inner panel
    /// follows it through its four-side anchor.
    /// </summary>
    private void InitializeComponent_1()
    {
        this._registerTitle = new ShadowLabel();
        this._registrationPanel = new SkinnedPanel();
        this._regControlsPanel = new BufferedPanel();
        this._registrationNotice = new ShadowLabel();
        this._privacyPolicyLink = new ShadowLabel();
        this._activateOption = new CheckBox();
        this.SidePanel.SuspendLayout();
        this.BodyPanel.SuspendLayout();
        this._registrationPanel.SuspendLayout();
        this.SuspendLayout();
        this.SidePanel.Controls.Add(_privacyPolicyLink);
        this.SidePanel.Location = new Point(0, 0);
        this.SidePanel.Size = new Size(170, 421);
        this.SidePanel.TabIndex = 0;
        this.SidePanel.Controls.SetChildIndex(_privacyPolicyLink, 0);
        this.BodyPanel.Controls.Add(_activateOption);
        this.BodyPanel.Controls.Add(_registrationNotice);
        this.BodyPanel.Controls.Add(_registrationPanel);
        this.BodyPanel.Controls.Add(_registerTitle);
        this.BodyPanel.Location = new Point(170, 0);
        this.BodyPanel.Size = new Size(514, 421);
        this._registerTitle.Location = new Point(14, 16);
        this._registerTitle.Name = "_registerTitle";
        this._registerTitle.Size = new Size(482, 34);
        this._registerTitle.TabIndex = 0;
        // This is a resource key for now. LoadPanel uses it as the format key and replaces Text
        // with the formatted string.
        this._registerTitle.Text = "UI_RegistrationTitle";
        this._registerTitle.ThemeColor = new string[2]
        {
            "PanelTitleText",
            "Text"
        };
        this._registrationPanel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this._registrationPanel.BackColor = Color.Transparent;
        this._registrationPanel.BackgroundImageLayout = ImageLayout.None;
        this._registrationPanel.Controls.Add(_regControlsPanel);
        this._registrationPanel.Location = new Point(13, 122);
        this._registrationPanel.Name = "_registrationPanel";
        this._registrationPanel.PaintFakeBackground = true;
        this._registrationPanel.Size = new Size(488, 30);
        this._registrationPanel.TabIndex = 0;
        this._regControlsPanel.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
        this._regControlsPanel.AutoScroll = true;
        this._regControlsPanel.AutoScrollMargin = new Size(0, 4);
        this._regControlsPanel.BackgroundImageLayout = ImageLayout.None;
        this._regControlsPanel.Location = new Point(13, 13);
        this._regControlsPanel.Name = "_regControlsPanel";
        this._regControlsPanel.Size = new Size(462, 0);
        this._regControlsPanel.TabIndex = 2;
        this._registrationNotice.Location = new Point(16, 50);
        this._registrationNotice.Name = "_registrationNotice";
        this._registrationNotice.Size = new Size(482, 64);
        this._registrationNotice.TabIndex = 13;
        this._registrationNotice.Text = "UI_RegistrationNotice";
        this._registrationNotice.ThemeFont = ThemeFont.Medium;
        this._privacyPolicyLink.Location = new Point(20, 146);
        this._privacyPolicyLink.Name = "_privacyPolicyLink";
        this._privacyPolicyLink.Size = new Size(130, 18);
        this._privacyPolicyLink.TabIndex = 5;
        this._privacyPolicyLink.Text = "#UI_PrivacyPolicy";
        this._privacyPolicyLink.LinkClicked += HandlePrivacyPolicyClick;
        // Its final Top is not this value: each AddField call moves the checkbox to 4 pixels below
        // the registration box.
        this._activateOption.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
        this._activateOption.BackColor = Color.Transparent;
        this._activateOption.Location = new Point(24, 158);
        this._activateOption.Name = "_activateOption";
        this._activateOption.Size = new Size(430, 17);
        this._activateOption.TabIndex = 14;
        this._activateOption.Text = "#UI_ActivateAutoOnline";
        this._activateOption.UseVisualStyleBackColor = false;
        this.AutoScaleDimensions = new SizeF(96f, 96f);
        this.Name = "RegistrationPanel";
        this.SidePanel.ResumeLayout(false);
        this.BodyPanel.ResumeLayout(false);
        this._registrationPanel.ResumeLayout(false);
        this.ResumeLayout(false);
    }

    protected internal override void LoadPanel(SecureLicenseContext session)
    {
        base.LoadPanel(session);
        RegistrationLimit registrationLimit = Limit as RegistrationLimit;
        // The panel's logo is replaced only when the limit names a logo resource; otherwise the
        // base panel's logo stays.
        if (registrationLimit.LogoResource != null)
        {
            Logo = Toolbox.GetImage(registrationLimit.LogoResource, session);
        }
        // Reads back the key that InitializeComponent_1 stored in Text and inserts the product
        // name into it.
        this._registerTitle.Text = SR.GetString(this._registerTitle.Text, this.SuperForm.Context.SupportInfo.Product);
        if (registrationLimit.IsMandatory)
        {
            this._registrationNotice.Text = SR.GetString("UI_RegistrationMandatoryNotice", this.SuperForm.Context.SupportInfo.Product);
        }
        else
        {
            // For non-mandatory registration, the notice depends on whether a TrialLimit limit exists
            // and whether its trial is still active.
            TrialLimit form = registrationLimit.License.Limits.FindLimitByType(typeof(TrialLimit), true) as TrialLimit;
            if (form != null)
            {
                if (form.CanContinueTrial(this.SuperForm.Context))
                {
                    this._registrationNotice.Text = SR.GetString("UI_RegistrationOrTrialNotice", this.SuperForm.Context.SupportInfo.Product);
                }
                else
                {
                    this._registrationNotice.Text = SR.GetString("UI_RegistrationMandatoryNotice", this.SuperForm.Context.SupportInfo.Product);
                }
            }
            else
            {
                this._registrationNotice.Text = SR.GetString("UI_RegistrationNotice", this.SuperForm.Context.SupportInfo.Product);
            }
        }
        this._regControlsPanel.AutoScroll = true;
        // With no privacy address the side link is hidden. Otherwise it gets the resolved URL and
        // a link icon, and clicks go to OpenPrivacyPolicy.
        if (registrationLimit.PrivacyPolicyAddress != null)
        {
            this._privacyPolicyLink.Url = Toolbox.ResolveUrl(registrationLimit.PrivacyPolicyAddress, this.SuperForm.Context).ToString();
            this._privacyPolicyLink.Image = Images.WebLink_png;
        }
        else
        {
            this._privacyPolicyLink.Visible = false;
        }
        this._activateOption.Visible = registrationLimit.ShowActivationOption;
        // The same dictionary that CollectValues writes into, so values entered earlier in this
        // context reappear in the boxes.
        LicenseValuesDictionary registrationInfo = this.SuperForm.Context.RequestInfo.RegistrationInfo;
        this._nameBox = new TextBox();
        this._nameBox.Text = registrationInfo["name"];
        // The required checks here use the keys "Name", "Organization" and "SerialNumber" to
        // decide whether the required marker is shown.
        this.AddField(this._nameBox, "name", "UI_Name", registrationLimit.RequiredFields.Contains("Name"));
        this._organizationBox = new TextBox();
        this._organizationBox.Text = registrationInfo["organization"];
        this.AddField(this._organizationBox, "organization", "UI_Organization", registrationLimit.RequiredFields.Contains("Organization"));
        this._serialNumberBox = new LicenseCodeTextBox();
        this._serialNumberBox.Mask = registrationLimit.SerialNumberMask;
        this._serialNumberBox.CharacterSet = registrationLimit.License.SerialNumberInfo.CharacterSet;
        this._serialNumberBox.Font = this.SuperForm.FixedFont;
        // A non-empty "blankserialnumber" entry leaves the serial box empty. Otherwise the
        // license's own serial is shown, and the stored "serialnumber" value is used only when the
        // license has no serial. For example, with a null license serial and a stored value
        // present, the box shows the stored value.
        if (string.IsNullOrEmpty(registrationInfo["blankserialnumber"]))
        {
            this._serialNumberBox.Text = registrationLimit.License.SerialNumber;
            if (registrationLimit.License.SerialNumber == null)
            {
                this._serialNumberBox.Text = registrationInfo["serialnumber"];
            }
        }
        this._serialNumberBox.HideMaskOnLeave = true;
        // Row order is fixed: name, organization, serial, then custom fields in the order the
        // limit lists them.
        this.AddField(this._serialNumberBox, "serialNumber", "UI_SerialNumber", registrationLimit.RequiredFields.Contains("SerialNumber"));
        foreach (CustomRegistrationField customField in registrationLimit.CustomFields)
        {
            this.AddCustomField(customField);
        }
    }

    /// <summary>
    /// Picks one of three button sets. Mandatory registration gives Cancel and Register. A trial
    /// license, unless the context carries a ManualRegistration item, gives Try and Register. In
    /// every other case Register is paired either with Cancel or with Later and Don't Register.
    /// </summary>
    protected internal override void InitializePanel()
    {
        RegistrationLimit registrationLimit = Limit as RegistrationLimit;
        if (registrationLimit.IsMandatory)
        {
            Button cancelButton = this.AddBottomButton("UI_Cancel", 30);
            cancelButton.Click += HandleCancelClick;
            this.SuperForm.CancelButton = cancelButton;
            this._registerButton = this.AddBottomButton("UI_Register");
            this._registerButton.Click += HandleRegisterClick;
            this.SuperForm.AcceptButton = this._registerButton;
        }
        else if (registrationLimit.License.IsTrial && this.SuperForm.Context.Items["ManualRegistration"] == null)
        {
            Button tryButton = this.AddBottomButton("UI_Try", 30);
            tryButton.Click += HandleLaterClick;
            this.SuperForm.CancelButton = tryButton;
            this._registerButton = this.AddBottomButton("UI_Register");
            this._registerButton.Click += HandleRegisterClick;
            this.SuperForm.AcceptButton = this._registerButton;
        }
        else
        {
            bool hasOtherUnlockable = false;
            // Looks for any other decrypted license in the same file that a serial could unlock.
            // The current license itself is excluded.
            foreach (SecureLicense license in registrationLimit.License.LicenseFile.Licenses)
            {
                if (!license.IsStillEncrypted && license.CanUnlockBySerial && license != registrationLimit.License)
                {
                    hasOtherUnlockable = true;
                }
            }
            // When such a license exists, Cancel (which returns Failure) replaces the Later and
            // Don't Register buttons.
            if (hasOtherUnlockable)
            {
                Button cancelButton = this.AddBottomButton("UI_Cancel", 30);
                cancelButton.Click += HandleCancelClick;
                this.SuperForm.CancelButton = cancelButton;
            }
            // The second argument is passed only when the register button is the first button
            // added in this branch.
            this._registerButton = this.AddBottomButton("UI_Register", hasOtherUnlockable ? 0 : 30);
            this._registerButton.Click += HandleRegisterClick;
            this.SuperForm.AcceptButton = this._registerButton;
            if (!hasOtherUnlockable)
            {
                Button laterButton = this.AddBottomButton("UI_RegisterLater");
                laterButton.Click += HandleLaterClick;
                this.SuperForm.CancelButton = laterButton;
                Button dontRegisterButton = this.AddBottomButton("UI_DontRegister");
                dontRegisterButton.Click += HandleDontRegisterClick;
            }
        }
        // Buy Now is added after the branch buttons whenever the limit has a purchase URL.
        if (registrationLimit.PurchaseUrl != null)
        {
            Button buyNowButton = this.AddBottomButton("UI_BuyNow");
            buyNowButton.Click += HandleBuyNowClick;
        }
        this.AddLicenseAgreementLink();
    }

    /// <summary>
    /// Shows the wizard's PRIVACYPOLICY page. It is virtual so a derived panel can change the
    /// behaviour; the link's Url set in LoadPanel is not used here.
    /// </summary>
    protected virtual void OpenPrivacyPolicy()
    {
        this.ShowPage("PRIVACYPOLICY", null);
    }

    /// <summary>
    /// Backs the Don't Register button. The panel returns Incomplete only when the limit's
    /// CanDeclineRegistration allows it; otherwise the click does nothing and the panel stays open.
    /// </summary>
    protected virtual void CheckRegisterLater()
    {
        if (((RegistrationLimit)Limit).CanDeclineRegistration(this.SuperForm.Context))
        {
            this.Return(FormResult.Incomplete);
        }
    }

    /// <summary>
    /// Backs the Try and Register Later buttons. It returns Incomplete only when CanRegisterLater
    /// allows it.
    /// </summary>
    protected virtual void CheckTryLimit()
    {
        if (((RegistrationLimit)Limit).CanRegisterLater(this.SuperForm.Context))
        {
            this.Return(FormResult.Incomplete);
        }
    }

    /// <summary>
    /// Validation comes before CollectValues because CollectValues writes straight into the shared
    /// RegistrationInfo dictionary; a failed validation therefore changes nothing.
    /// </summary>
    protected virtual void Register()
    {
        if (!this.ValidateInput())
        {
            return;
        }
        LicenseValuesDictionary values = this.CollectValues();
        RegistrationLimit registrationLimit = Limit as RegistrationLimit;
        // A null result from FindLicenseForSerial rejects the serial before any upgrade handling or
        // registration starts.
        if (registrationLimit.FindLicenseForSerial(this.SuperForm.Context, this._serialNumberBox.Text) == null)
        {
            this.ShowMessageBox("E_InvalidSerialOrFailure", null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
        else if (!this.TryUpgrade(values))
        {
            // With no servers, registration runs asynchronously in place. The button is disabled
            // and the wait cursor shown until HandleRegistrationCompleted restores them or
            // returns. With servers, RegisterOnlinePanel receives the collected values.
            if (((RegistrationLimit)Limit).Servers.Count == 0)
            {
                this._registrationRequest = registrationLimit.RegisterAsync(this.SuperForm.Context, true, values, this.HandleRegistrationCompleted);
                this._registerButton.Enabled = false;
                Cursor = Cursors.WaitCursor;
            }
            else
            {
                this.ShowPanel(new RegisterOnlinePanel(registrationLimit, values), this.HandleRegisterOnlineClosed);
            }
        }
    }

    private void HandleRegisterOnlineClosed(FormResult outcome)
    {
        switch (outcome)
        {
            // Incomplete from the online panel is reported as failure. Retry, Failure and Success
            // close this panel with the same outcome. Any other outcome keeps it open.
            case FormResult.Incomplete:
                this.ShowMessageBox("E_InvalidSerialOrFailure", null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                break;
            case FormResult.Retry:
            case FormResult.Failure:
            case FormResult.Success:
                this.Return(outcome);
                break;
        }
        // Runs after every outcome, including those that have already called Return. Invoke runs
        // RestoreRegisterButton on the thread that owns the panel.
        this.Invoke(new MethodInvoker(this.RestoreRegisterButton));
    }

    private void HandleUpgradeClosed(FormResult outcome)
    {
        // Retry restarts Register from validation. The upgrade step is expected to have left
        // an upgrade serial, and TryUpgrade opens the step again if none is found. Only Success is
        // passed on; other outcomes leave the panel open.
        if (outcome != FormResult.Retry)
        {
            if (outcome == FormResult.Success)
            {
                this.Return(FormResult.Success);
            }
        }
        else
        {
            this.Register();
        }
    }

    private void HandleRegistrationCompleted(object sender, EventArgs e)
    {
        // Canceled shows the failure notice, Valid returns Success, and Retry returns
        // Retry. Anything else is raised as an error event first.
        switch (this._registrationRequest.GetResult())
        {
            case ValidationResult.Canceled:
                this.Invoke(new MethodInvoker(this.RestoreRegisterButton));
                this.ShowMessageBox("E_InvalidSerialOrFailure", null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                break;
            case ValidationResult.Valid:
                this.Return(FormResult.Success);
                break;
            default:
                // The event args carry the license, the context and the latest validation record.
                // A handler that sets Handled suppresses the error report panel.
                LicenseEventArgs eventArg = new LicenseEventArgs(this.Limit.License, this.SuperForm.Context, this.SuperForm.Context.LatestValidationRecord);
                SecureLicenseManager.OnErrorOccurred(eventArg);
                if (!eventArg.Handled)
                {
                    // The report panel shows only the single latest validation record, wrapped in
                    // a one-item collection.
                    this.ShowPanel(new ErrorReportPanel(null, null, SR.GetString("E_CouldNotRegister"), new ValidationRecordCollection(new ValidationRecord[1]
                    {
                        this.SuperForm.Context.LatestValidationRecord
                    })), null);
                }
                else
                {
                    // When a handler took care of the error, only the button and cursor are
                    // restored, so the user can try again.
                    this.Invoke(new MethodInvoker(this.RestoreRegisterButton));
                }
                break;
            case ValidationResult.Retry:
                this.Return(FormResult.Retry);
                break;
        }
    }

    /// <summary>
    /// Undoes what Register set before the asynchronous call. Callers on the completion paths reach
    /// it through Invoke.
    /// </summary>
    private void RestoreRegisterButton()
    {
        this._registerButton.Enabled = true;
        this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Writes every value into the context's RegistrationInfo and returns that same dictionary, so
    /// the caller and later steps see identical data. Only controls whose Tag holds a
    /// CustomRegistrationField are read in the loop; labels, required markers, header rows and the
    /// three built-in boxes carry no such Tag.
    /// </summary>
    protected virtual LicenseValuesDictionary CollectValues()
    {
        LicenseValuesDictionary registrationInfo = this.SuperForm.Context.RequestInfo.RegistrationInfo;
        registrationInfo["name"] = this.NormalizeValue(this._nameBox.Text);
        registrationInfo["organization"] = this.NormalizeValue(this._organizationBox.Text);
        registrationInfo["serialNumber"] = this.NormalizeValue(this._serialNumberBox.Text);
        foreach (Control control in this._regControlsPanel.Controls)
        {
            CustomRegistrationField field = control.Tag as CustomRegistrationField;
            if (field != null)
            {
                switch (field.FieldType)
                {
                    case CustomFieldType.Header:
                        break;
                    case CustomFieldType.Custom:
                        ((ICustomFormControl)control).AddValues(field.Name, registrationInfo);
                        break;
                    case CustomFieldType.Checkbox:
                        // Stored as the Boolean's text form, which is "True" or "False".
                        registrationInfo[field.Name] = ((CheckBox)control).Checked.ToString();
                        break;
                    case CustomFieldType.Text:
                    case CustomFieldType.MultiLine:
                    case CustomFieldType.Password:
                        registrationInfo[field.Name] = this.NormalizeValue(((TextBox)control).Text);
                        break;
                }
            }
        }
        RegistrationLimit registrationLimit = Limit as RegistrationLimit;
        // The "_autoactivate" entry is added only when the option is visible and ticked; this
        // method does not remove an existing entry.
        if (registrationLimit.ShowActivationOption && this._activateOption.Checked)
        {
            registrationInfo["_autoactivate"] = "true";
        }
        return registrationInfo;
    }

    /// <summary>
    /// Returns null for null, empty or whitespace-only input and otherwise the trimmed text. For
    /// example, "  abc  " becomes "abc" and "   " becomes null, so blank fields are stored as null
    /// rather than as empty strings.
    /// </summary>
    private string NormalizeValue(string value)
    {
        if (value == null)
        {
            return null;
        }
        value = value.Trim();
        if (value.Length == 0)
        {
            return null;
        }
        return value;
    }

    /// <summary>
    /// Returns true only when it opened the UPGRADE page; false lets Register go on to register. It
    /// does nothing unless the serial maps to a license that has UpgradeLimit limits.
    /// </summary>
    protected virtual bool TryUpgrade(LicenseValuesDictionary values)
    {
        SecureLicense secureLicense = ((RegistrationLimit)Limit).FindLicenseForSerial(this.SuperForm.Context, this._serialNumberBox.Text);
        if (secureLicense != null)
        {
            Limit[] upgradeLimits = secureLicense.Limits.FindLimitsByType(typeof(UpgradeLimit), true);
            if (upgradeLimits != null && upgradeLimits.Length != 0)
            {
                // An upgrade serial already in the values wins. Otherwise the limits are asked in
                // order and the first non-empty answer is used. For example, if the first limit
                // returns null and the second returns a serial, the loop stops at the second, that
                // serial is stored and the method returns false.
                string upgradeSerial = values["upgradeSerialNumber"];
                if (upgradeSerial == null)
                {
                    foreach (UpgradeLimit upgradeLimit in upgradeLimits)
                    {
                        upgradeSerial = upgradeLimit.FindSerialNumber(this.SuperForm.Context);
                        if (upgradeSerial != null && upgradeSerial.Length > 0)
                        {
                            break;
                        }
                    }
                }
                // Set before either branch so the upgrade page, or the later registration, can
                // find the license the serial belongs to.
                this.SuperForm.Context.Items["TargetLicense"] = secureLicense;
                if (upgradeSerial != null && upgradeSerial.Length != 0)
                {
                    values["upgradeSerialNumber"] = upgradeSerial;
                }
                else
                {
                    this.ShowPage("UPGRADE", this.HandleUpgradeClosed);
                    return true;
                }
            }
        }
        return false;
    }

    private void HandleCancelClick(object sender, EventArgs e)
    {
        this.Return(FormResult.Failure);
    }

    private void HandleBuyNowClick(object sender, EventArgs e)
    {
        this.HandleBuyNow();
    }

    private void _regControlsPanel_Scroll(object sender, ScrollEventArgs e)
    {
        this._regControlsPanel.Invalidate(false);
    }

    private void HandlePrivacyPolicyClick(object sender, EventArgs e)
    {
        this.OpenPrivacyPolicy();
    }

    private void HandleDontRegisterClick(object sender, EventArgs e)
    {
        this.CheckRegisterLater();
    }

    private void HandleLaterClick(object sender, EventArgs e)
    {
        this.CheckTryLimit();
    }

    private void HandleRegisterClick(object sender, EventArgs e)
    {
        this.Register();
    }

    /// <summary>
    /// Each time the panel is shown, focus goes to the first tab stop inside the field panel. The
    /// clipboard check runs only on the first showing.
    /// </summary>
    protected internal override void PanelShown(bool firstActivation)
    {
        base.PanelShown(firstActivation);
        this.SelectNextControl(this._regControlsPanel, forward: true, tabStopOnly: true, nested: true, wrap: true);
        if (!firstActivation)
        {
            return;
        }
        this.FillDetectedSerial();
    }

    private void FillDetectedSerial()
    {
        // Fills only an empty serial box. It runs from both FormActivated and the first showing, so
        // the second call does nothing once a serial is present.
        if (this._serialNumberBox == null || this._serialNumberBox.Text.Length != 0)
        {
            return;
        }
        string serialString = this.SuperForm.Context.GetPotentialSerialFromClipboard();
        if (serialString == null)
        {
            return;
        }
        try
        {
            // An ArgumentOutOfRangeException from setting the text is ignored, so clipboard
            // content the box rejects leaves the panel usable with an empty serial.
            this._serialNumberBox.Text = serialString;
        }
        catch (ArgumentOutOfRangeException)
        {
        }
    }

    /// <summary>
    /// Repeats the clipboard check whenever the form is activated again, so a serial copied while
    /// the form was in the background can still fill an empty box.
    /// </summary>
    protected internal override void FormActivated()
    {
        base.FormActivated();
        this.FillDetectedSerial();
    }

    /// <summary>
    /// Stacks an optional bold label and then the control, advancing _fieldTop past each. For
    /// example, from _fieldTop 0 with a 13-pixel label and a 20-pixel control: the label sits at 0,
    /// _fieldTop becomes 16, the control sits at 16, _fieldTop becomes 38, and the outer box height
    /// becomes Math.Min(70, 235), which is 70.
    /// </summary>
    protected void AddField(Control control, string name, string labelKey, bool required)
    {
        if (labelKey != null)
        {
            ThemeLabel themeLabel = new ThemeLabel();
            themeLabel.Text = SR.GetString(labelKey);
            themeLabel.AutoSize = true;
            themeLabel.Location = new Point(0, this._fieldTop);
            themeLabel.BackColor = Color.Transparent;
            themeLabel.Font = this.SuperForm.BoldFont;
            this._regControlsPanel.Controls.Add(themeLabel);
            this._fieldTop += themeLabel.Height + 3;
            if (required)
            {
                BufferedPictureBox bufferedPictureBox = new BufferedPictureBox();
                bufferedPictureBox.Image = Images.Required_png;
                // The 8 by 8 required marker sits 2 pixels to the right of the label, centred on
                // it vertically. For a 13-pixel label at top 0 its Y is (13 - 8) / 2 + 0, which is
                // 2.
                bufferedPictureBox.SetBounds(themeLabel.Right + 2, (themeLabel.Height - 8) / 2 + themeLabel.Top, 8, 8);
                bufferedPictureBox.BackColor = Color.Transparent;
                this._regControlsPanel.Controls.Add(bufferedPictureBox);
            }
        }
        control.SetBounds(0, this._fieldTop, this._regControlsPanel.Width, control.Height);
        control.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
        control.Name = name;
        // Only controls still using the panel's own font switch to FieldFont; fonts already set by
        // AddCustomField or LoadPanel are kept.
        if (control.Font == this.Font)
        {
            control.Font = this.SuperForm.FieldFont;
        }
        this._regControlsPanel.Controls.Add(control);
        this._fieldTop += control.Height + 2;
        // Above 235 pixels the outer box stops growing and the inner AutoScroll panel scrolls
        // instead.
        this._registrationPanel.Height = Math.Min(this._fieldTop + 32, 235);
        this._activateOption.Top = this._registrationPanel.Bottom + 4;
    }

    /// <summary>
    /// Creates one control per custom field and seeds it from RegistrationInfo under the field's
    /// name. Checkbox and header rows call AddField with no label and return early. Headers never
    /// get a Tag, so CollectValues and ValidateInput skip them. All other types fall through to the
    /// shared tail, which tags the control with its field and adds a label showing the DisplayName.
    /// </summary>
    protected void AddCustomField(CustomRegistrationField field)
    {
        Control control = null;
        switch (field.FieldType)
        {
            case CustomFieldType.Custom:
                // All three failures throw the same exception: an empty or unresolved type name, a
                // type that is not an ICustomFormControl, or a writer that is not a Control.
                Type type = (((field.CustomTypeName != null && field.CustomTypeName.Length != 0) ? AssemblyHelper.ResolveType(field.CustomTypeName, false) : null) ?? throw new SecureLicenseException("E_CannotCreateCustomControl", field.Name));
                ICustomFormControl fieldWriter = Activator.CreateInstance(type) as ICustomFormControl ?? throw new SecureLicenseException("E_CannotCreateCustomControl", field.Name);
                control = (fieldWriter as Control) ?? throw new SecureLicenseException("E_CannotCreateCustomControl", field.Name);
                control.Font = this.SuperForm.MediumFont;
                // The custom control reads its own starting values from the shared dictionary,
                // matching its AddValues and ValidateField calls later.
                fieldWriter.InitializeFields(field.Name, this.SuperForm.Context.RequestInfo.RegistrationInfo);
                break;
            case CustomFieldType.Text:
                control = new TextBox();
                control.Font = this.SuperForm.FieldFont;
                control.Text = this.SuperForm.Context.RequestInfo.RegistrationInfo[field.Name];
                break;
            case CustomFieldType.MultiLine:
                TextBox multiLineBox = new TextBox();
                multiLineBox.Font = this.SuperForm.FieldFont;
                multiLineBox.Multiline = true;
                // Sized to four lines of the field font.
                multiLineBox.Height = multiLineBox.Font.Height * 4;
                multiLineBox.AcceptsReturn = true;
                multiLineBox.ScrollBars = ScrollBars.Vertical;
                control = multiLineBox;
                control.Text = this.SuperForm.Context.RequestInfo.RegistrationInfo[field.Name];
                break;
            case CustomFieldType.Checkbox:
                CheckBox checkBox = new CheckBox();
                checkBox.Text = field.DisplayName;
                checkBox.Font = this.SuperForm.MediumFont;
                checkBox.BackColor = Color.Transparent;
                checkBox.Tag = field;
                // Ticked only when the stored value is exactly "true".
                checkBox.Checked = this.SuperForm.Context.RequestInfo.RegistrationInfo[field.Name] == "true";
                this.AddField(checkBox, field.Name, null, ((RegistrationLimit)Limit).RequiredFields.Contains(field.Name));
                return;
            case CustomFieldType.Header:
                ShadowLabel shadowLabel = new ShadowLabel();
                shadowLabel.Text = field.DisplayName;
                shadowLabel.Font = this.SuperForm.HeaderFont;
                shadowLabel.Height = 24;
                shadowLabel.TextAlign = ContentAlignment.BottomLeft;
                this.AddField(shadowLabel, field.Name, null, required: false);
                return;
            case CustomFieldType.Password:
                TextBox passwordBox = new TextBox();
                passwordBox.PasswordChar = '\u25cf';
                passwordBox.Font = this.SuperForm.FieldFont;
                control = passwordBox;
                control.Text = this.SuperForm.Context.RequestInfo.RegistrationInfo[field.Name];
                break;
        }
        control.Tag = field;
        this.AddField(control, field.Name, field.DisplayName, ((RegistrationLimit)Limit).RequiredFields.Contains(field.Name));
    }

    /// <summary>
    /// Reapplies the title font from the theme after each theme update.
    /// </summary>
    protected internal override void UpdateFromTheme()
    {
        base.UpdateFromTheme();
        this._registerTitle.Font = this.SuperForm.TitleFont;
    }

    /// <summary>
    /// Checks the built-in fields first (name, organization, then serial) and then the custom
    /// fields in panel order. It stops at the first empty field, shows the notice and focuses that
    /// field. Text that is only whitespace counts as empty.
    /// </summary>
    protected virtual bool ValidateInput()
    {
        RegistrationLimit registrationLimit = Limit as RegistrationLimit;
        if (registrationLimit.RequiredFields.Contains("name") && this._nameBox.Text.Trim().Length == 0)
        {
            this.ShowMessageBox(SR.GetString("UI_FieldRequiredNotice", SR.GetString("UI_Name")), null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            this._nameBox.Select();
            return false;
        }

        if (registrationLimit.RequiredFields.Contains("organization") && this._organizationBox.Text.Trim().Length == 0)
        {
            this.ShowMessageBox(SR.GetString("UI_FieldRequiredNotice", SR.GetString("UI_Organization")), null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            this._organizationBox.Select();
            return false;
        }

        if (registrationLimit.RequiredFields.Contains("serialNumber") && this._serialNumberBox.Text.Trim().Length == 0)
        {
            this.ShowMessageBox(SR.GetString("UI_FieldRequiredNotice", SR.GetString("UI_SerialNumber")), null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            this._serialNumberBox.Select();
            return false;
        }

        // Walks every control in the panel, but only controls tagged with a custom field that the
        // limit marks as required are checked.
        IEnumerator enumerator = this._regControlsPanel.Controls.GetEnumerator();
        try
        {
            while (enumerator.MoveNext())
            {
                Control control = (Control)enumerator.Current;
                CustomRegistrationField customRegistrationField = control.Tag as CustomRegistrationField;
                if (customRegistrationField == null || !registrationLimit.RequiredFields.Contains(customRegistrationField.Name))
                {
                    continue;
                }
                bool isFilled = true;
                switch (customRegistrationField.FieldType)
                {
                    case CustomFieldType.Custom:
                        ICustomFormControl fieldWriter = control as ICustomFormControl;
                        // A custom control decides for itself whether its field is filled.
                        isFilled = fieldWriter.ValidateField(customRegistrationField.Name);
                        break;
                    case CustomFieldType.Checkbox:
                        // A required checkbox counts as filled only when it is ticked.
                        isFilled = ((CheckBox)control).Checked;
                        break;
                    case CustomFieldType.Text:
                    case CustomFieldType.MultiLine:
                    case CustomFieldType.Password:
                        isFilled = ((TextBox)control).Text.Trim().Length > 0;
                        break;
                }
                if (!isFilled)
                {
                    // The field's DisplayName is passed through SR.GetString before being inserted
                    // into the notice.
                    this.ShowMessageBox(SR.GetString("UI_FieldRequiredNotice", SR.GetString(customRegistrationField.DisplayName)), null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
                    control.Select();
                    return false;
                }
            }
        }
        finally
        {
            (enumerator as IDisposable)?.Dispose();
        }
        return true;
    }
}
