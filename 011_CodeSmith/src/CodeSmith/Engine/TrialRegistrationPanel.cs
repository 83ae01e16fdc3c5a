/*
 * Shows the trial-key entry screen on top of SplitPanel's side/body layout. InitializePanel adds
 * the Cancel, Try and Register buttons. OnContextLoaded builds the serial-number box and stacks it
 * into _regControlsPanel through AddLabeledField. Try runs ValidateInput, then
 * CollectRegistrationValues, and starts an asynchronous request through Form2.method_32. That
 * request is kept in _record until AsyncVerificationCompleted maps its result to a notice, an
 * error panel or a dialog outcome. Register sends serials that match an evaluation prefix down the
 * same trial path and switches every other serial to RegistrationPanel.
 */
namespace CodeSmith.Engine
{
  using CodeSmith.Engine.Licensing;

  using App.Imaging;

  using ResourceAccess;

  using System;
  using System.Windows.Forms;

  /// <summary>
  /// Summary description for TrialRegistrationPanel.
  /// </summary>
  internal class TrialRegistrationPanel : SplitPanel
  {
    /// <summary>
    /// Created in OnContextLoaded, so it is null until the context has loaded.
    /// </summary>
    private LicenseCodeTextBox _serialNumber;
    private Button _buttonTry;
    #region Designer Members

    private ShadowLabel _registerTitle;
    private SkinnedPanel _registrationPanel;
    private ShadowLabel _registrationNotice;
    private BufferedPanel _regControlsPanel;
    private ShadowLabel _fieldRequiredLabel;
    private ShadowLabel _getTrialKeyLink;

    #endregion

    /// <summary>
    /// Running y position in _regControlsPanel where AddLabeledField places the next label or
    /// control.
    /// </summary>
    private int _regControlLoc;
    private bool _isDisposed;
    /// <summary>
    /// Holds the pending request returned by method_32 so the completion callback can read its
    /// result.
    /// </summary>
    private ExtensionRequest _record;

    public TrialRegistrationPanel(Form2 limit) :
      base(limit)
    {
      ArgumentGuard.smethod_1(limit, "limit");
      this.InitializeComponent();
    }

    #region Protected Methods

    /// <summary>
    /// The _isDisposed flag makes repeated calls no-ops. The handler detaches are null-guarded
    /// because _buttonTry exists only after InitializePanel has run.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      if (this._isDisposed)
        return;

      if (disposing)
      {
        if (this._getTrialKeyLink != null)
          this._getTrialKeyLink.LinkClicked -= _getTrialKeyLink_Clicked;

        if (_buttonTry != null)
          this._buttonTry.Click -= this.buttonTry_Click;
      }

      this._isDisposed = true;
      base.Dispose(disposing);
    }

    #endregion

    #region Designer InitializeComponent

    /// <summary>
    /// Required designer variable.
    /// </summary>
    private void InitializeComponent()
    {
      this._registerTitle = new CodeSmith.Engine.Licensing.ShadowLabel();
      this._registrationPanel = new CodeSmith.Engine.Licensing.SkinnedPanel();
      this._regControlsPanel = new CodeSmith.Engine.Licensing.BufferedPanel();
      this._registrationNotice = new CodeSmith.Engine.Licensing.ShadowLabel();
      this._fieldRequiredLabel = new CodeSmith.Engine.Licensing.ShadowLabel();
      this._getTrialKeyLink = new CodeSmith.Engine.Licensing.ShadowLabel();

      this.SidePanel.SuspendLayout();
      this.BodyPanel.SuspendLayout();
      this._registrationPanel.SuspendLayout();
      this.SuspendLayout();
      // 
      // SidePanel
      // 
      this.SidePanel.Controls.Add(this._getTrialKeyLink);
      this.SidePanel.Location = new System.Drawing.Point(0, 0);
      this.SidePanel.Size = new System.Drawing.Size(170, 421);
      this.SidePanel.TabIndex = 0;
      this.SidePanel.Controls.SetChildIndex(this._getTrialKeyLink, 0);
      // 
      // BodyPanel
      // 
      BodyPanel.Controls.Add(this._fieldRequiredLabel);
      BodyPanel.Controls.Add(this._registrationNotice);
      BodyPanel.Controls.Add(this._registrationPanel);
      BodyPanel.Controls.Add(this._registerTitle);
      this.BodyPanel.Location = new System.Drawing.Point(170, 0);
      this.BodyPanel.Size = new System.Drawing.Size(514, 421);
      // 
      // _registerTitle
      // 
      this._registerTitle.AutoSize = true;
      this._registerTitle.BackColor = System.Drawing.Color.Transparent;
      this._registerTitle.Cursor = System.Windows.Forms.Cursors.Default;
      this._registerTitle.Location = new System.Drawing.Point(16, 16);
      this._registerTitle.Name = "_registerTitle";
      this._registerTitle.Size = new System.Drawing.Size(105, 15);
      this._registerTitle.TabIndex = 0;
      this._registerTitle.Text = "#UI_TrialTitle";
      this._registerTitle.Url = null;
      // 
      // _registrationPanel
      // 
      this._registrationPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left))));
      this._registrationPanel.BackColor = System.Drawing.Color.Transparent;
      this._registrationPanel.Controls.Add(this._regControlsPanel);
      this._registrationPanel.Location = new System.Drawing.Point(13, 105);
      this._registrationPanel.Name = "_registrationPanel";
      this._registrationPanel.PaintFakeBackground = true;
      this._registrationPanel.Size = new System.Drawing.Size(491, 30);
      this._registrationPanel.TabIndex = 0;
      // 
      // _regControlsPanel
      // 
      this._regControlsPanel.Anchor = ((System.Windows.Forms.AnchorStyles)(((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right))));
      this._regControlsPanel.AutoScroll = true;
      this._regControlsPanel.AutoScrollMargin = new System.Drawing.Size(0, 4);
      this._regControlsPanel.Location = new System.Drawing.Point(13, 13);
      this._regControlsPanel.Name = "_regControlsPanel";
      this._regControlsPanel.Size = new System.Drawing.Size(462, 0);
      this._regControlsPanel.TabIndex = 2;
      // 
      // _registrationNotice
      // 
      this._registrationNotice.BackColor = System.Drawing.Color.Transparent;
      this._registrationNotice.Cursor = System.Windows.Forms.Cursors.Default;
      this._registrationNotice.Location = new System.Drawing.Point(16, 44);
      this._registrationNotice.Name = "_registrationNotice";
      this._registrationNotice.Size = new System.Drawing.Size(482, 52);
      this._registrationNotice.TabIndex = 13;
      this._registrationNotice.Text = "UI_RegistrationNotice";
      this._registrationNotice.Url = null;
      // 
      // _fieldRequiredLabel
      // 
      this._fieldRequiredLabel.BackColor = System.Drawing.Color.Transparent;
      this._fieldRequiredLabel.Cursor = System.Windows.Forms.Cursors.Default;
      this._fieldRequiredLabel.Location = new System.Drawing.Point(16, 386);
      this._fieldRequiredLabel.Name = "_fieldRequiredLabel";
      this._fieldRequiredLabel.Size = new System.Drawing.Size(482, 26);
      this._fieldRequiredLabel.TabIndex = 4;
      this._fieldRequiredLabel.Text = "#UI_FieldRequired";
      this._fieldRequiredLabel.Url = null;
      // 
      // _getTrialKeyLink
      // 
      this._getTrialKeyLink.BackColor = System.Drawing.Color.Transparent;
      this._getTrialKeyLink.Cursor = System.Windows.Forms.Cursors.Default;
      this._getTrialKeyLink.Location = new System.Drawing.Point(20, 174);
      this._getTrialKeyLink.Name = "_getTrialKeyLink";
      this._getTrialKeyLink.Size = new System.Drawing.Size(130, 18);
      this._getTrialKeyLink.TabIndex = 5;
      this._getTrialKeyLink.Text = "#UI_GetTrialKey";
      this._getTrialKeyLink.Url = null;
      this._getTrialKeyLink.LinkClicked += _getTrialKeyLink_Clicked;
      // 
      // RegistrationPanel
      // 
      this.Name = "RegistrationPanel";
      this.SidePanel.ResumeLayout(false);
      BodyPanel.ResumeLayout(false);
      BodyPanel.PerformLayout();
      this._registrationPanel.ResumeLayout(false);
      this.ResumeLayout(false);
    }
    #endregion

    protected internal override void OnContextLoaded(LicenseSession session)
    {
      base.OnContextLoaded(session);
      var form = this.Limit as Form2;
      _registrationNotice.Text = ResourceStrings.GetString("UI_TrialNotice", new object[] { SuperForm.Context.SupportInfo.Product });
      _regControlsPanel.AutoScroll = true;
      _fieldRequiredLabel.Image = ImageResources.Required_png;
      LicenseValuesDictionary regValues = SuperForm.Context.RequestInfo.RegistrationInfo;
      // A mask of fewer than 41 characters, or no mask, gets 14-point text; for example, a
      // 45-character mask drops the font to 12 point.
      this._serialNumber = new LicenseCodeTextBox
      {
        Mask = form.SerialNumberMask,
        CharacterSet = form.License.SerialNumberInfo.CharacterSet,
        Font = new System.Drawing.Font(
          "Lucida Console",
          (form.SerialNumberMask == null || form.SerialNumberMask.Length < 41) ?
          14 :
          12,
          System.Drawing.FontStyle.Regular
        ),
      };
      this._serialNumber.Text = form.License.SerialNumber ?? string.Empty;
      var metaValues = form.License.MetaValues;
      // The link URL is set only when the license metadata has a non-empty "requesttrialuri"; the
      // URL is the string form of Toolbox.smethod_18's result.
      if (metaValues.ContainsKey("requesttrialuri"))
      {
        var requestTrialUri = metaValues["requesttrialuri"];
        if (!string.IsNullOrEmpty(requestTrialUri))
          _getTrialKeyLink.Url = Toolbox.smethod_18(requestTrialUri, this.SuperForm.Context).ToString();
      }
      _getTrialKeyLink.Image = ImageResources.WebLink_png;
      // The license's own serial wins; the stored registration value is used only when the license
      // has none.
      if (form.License.SerialNumber == null)
        this._serialNumber.Text = regValues["serialnumber"];
      this._serialNumber.HideMaskOnLeave = true;
      // Must run after _fieldRequiredLabel.Image is assigned above, because AddLabeledField copies
      // that image into the required marker.
      this.AddLabeledField(_serialNumber, "serialNumber", "UI_TrialKey", form.RequiredFields.Contains("SerialNumber"));
    }

    /// <summary>
    /// Cancel and Try are registered as the form's cancel and accept buttons; Register is only
    /// wired to its click handler.
    /// </summary>
    protected internal override void InitializePanel()
    {
      Button cancelButton = CreateButton("UI_Cancel", 30);
      cancelButton.Click += buttonCancel_Click;
      this.SuperForm.CancelButton = cancelButton;
      _buttonTry = CreateDefaultButton("UI_Try");
      _buttonTry.Click += buttonTry_Click;
      this.SuperForm.AcceptButton = _buttonTry;
      Button registerButton = CreateButton("UI_Register", 30);
      registerButton.Click += buttonRegister_Click;
    }

    protected virtual void SubmitRegistration()
    {
      if (!ValidateInput())
        return;
      var regValues = CollectRegistrationValues();
      // The button stays disabled with a wait cursor until VerifyCompleted restores both.
      _record = (this.Limit as Form2).method_32(this.SuperForm.Context, true, regValues, new EventHandler(AsyncVerificationCompleted));
      _buttonTry.Enabled = false;
      this.Cursor = Cursors.WaitCursor;
    }

    /// <summary>
    /// Result const_1 re-enables the controls through Invoke and shows an error notice. const_2 and
    /// const_3 close with their outcomes. Any other result raises the delayed-validation-failed
    /// event first.
    /// </summary>
    private void AsyncVerificationCompleted(object sender, EventArgs e)
    {
      var verificationResult = _record.method_1();
      switch (verificationResult)
      {
        case ValidationResult.const_1:
          Invoke(new MethodInvoker(VerifyCompleted));
          this.ShowNotice("E_InvalidTrialKeyOrFailure", null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
          break;
        case ValidationResult.const_2:
          Return(DialogOutcome.const_5);
          break;
        default:
          ValidationEventArgs2 eventArgs = new ValidationEventArgs2(this.Limit.License, this.SuperForm.Context, this.SuperForm.Context.LatestValidationRecord);
          SecureLicenseProvider.RaiseDelayedValidationFailed(SecureLicenseProvider.CurrentContext, eventArgs);
          // If no handler marks the event handled, an ErrorReportPanel with the latest validation
          // record replaces this panel. Only in the handled case is Try re-enabled.
          if (!eventArgs.Handled)
          {
            string errMsg = ResourceStrings.GetString("E_CouldNotRegister");
            var records = new ValidationRecordCollection(new ValidationRecord[] { SuperForm.Context.LatestValidationRecord });
            ShowPanelDefault(new ErrorReportPanel((string)null, (string)null, errMsg, records), null);
            break;
          }
          Invoke(new MethodInvoker(VerifyCompleted));
          break;
        case ValidationResult.const_3:
          Return(DialogOutcome.Continue2);
          break;
      }
    }

    private void VerifyCompleted()
    {
      _buttonTry.Enabled = true;
      this.Cursor = Cursors.Default;
    }

    /// <summary>
    /// Allows a derived class to override the code that gathers registration info for the user information controls.
    /// </summary>
    protected virtual LicenseValuesDictionary CollectRegistrationValues()
    {
      // Writes into the dictionary returned by RegistrationInfo and returns that same reference.
      LicenseValuesDictionary regValues = SuperForm.Context.RequestInfo.RegistrationInfo;
      regValues["serialNumber"] = _serialNumber.Text;
      foreach (Control ctl in _regControlsPanel.Controls)
      {
        // Controls without a CustomRegistrationField tag, such as labels, required markers and the
        // serial box, are skipped; the serial is written separately above.
        var regField = ctl.Tag as CustomRegistrationField;
        if (regField == null) continue;
        switch (regField.FieldType)
        {
          case CustomFieldType.Header:
            continue;
          case CustomFieldType.Custom:
            // Give the control each time to provide its own database name(s)/value(s)
            ((ICustomFieldWriter)ctl).imethod_1(regField.Name, regValues);
            break;
          case CustomFieldType.Checkbox:
            // Stored as the text of the bool, "True" or "False".
            regValues[regField.Name] = ((CheckBox)ctl).Checked.ToString();
            break;
          case CustomFieldType.Text:
          case CustomFieldType.MultiLine:
          case CustomFieldType.Password:
            regValues[regField.Name] = ((TextBox)ctl).Text;
            break;
        }
      }

      return regValues;
    }

    #region Event Handlers

    protected virtual void OpenTrialKeyRequest()
    {
      ShowPanelDefault(new InfoPanel(Toolbox.smethod_18(this._getTrialKeyLink.Url, this.SuperForm.Context).ToString(), null), null);
    }

    private void _getTrialKeyLink_Clicked(object sender, EventArgs e)
    {
      OpenTrialKeyRequest();
    }

    private void buttonCancel_Click(object sender, EventArgs e)
    {
      Return(DialogOutcome.const_2);
    }

    void _regControlsPanel_Scroll(object sender, ScrollEventArgs e)
    {
      _regControlsPanel.Invalidate(false);
    }

    private void buttonTry_Click(object sender, EventArgs e)
    {
      this.SubmitRegistration();
    }

    /// <summary>
    /// Collects the prefixes of evaluation-edition licenses. A serial starting with one of them is
    /// submitted as a trial, and any other serial opens RegistrationPanel instead.
    /// </summary>
    private void buttonRegister_Click(object sender, EventArgs e)
    {
      var stringCollection = new StringCollection();
      foreach (SecureLicense license in this.Limit.License.LicenseFile.Licenses)
        if (license.Type == "Evaluation Edition")
          stringCollection.Add(license.SerialNumberInfo.Prefix);

      if (!MatchesPrefixes(_serialNumber.Text, stringCollection))
        ShowPanelDefault(new RegistrationPanel(this.Limit as Form2), null);
      else
        SubmitRegistration();
    }

    #endregion

    /// <summary>
    /// Moves focus forward to the next tab stop after _regControlsPanel, looking into nested
    /// children and wrapping around.
    /// </summary>
    protected internal override void OnActivated(bool activating)
    {
      base.OnActivated(activating);
      // Initial tab-order
      this.SelectNextControl(_regControlsPanel, true, true, true, true);
    }

    /// <summary>
    /// Stacks an optional label, then the control, at _regControlLoc. For example, a 15-high label
    /// at y 0 moves the position to 18, and its 8×8 marker sits at y (15 − 8) / 2 = 3. A 22-high
    /// control then goes at y 18, moving the position to 42. The outer panel then becomes min(42 +
    /// 32, 247) = 74 high; past 247 the inner panel scrolls.
    /// </summary>
    protected void AddLabeledField(Control control, string fieldValueName, string caption, bool fieldRequired)
    {
      if (caption != null)
      {
        var label = new ShadowLabel();
        label.Text = ResourceStrings.GetString(caption);
        label.AutoSize = true;
        label.Location = new System.Drawing.Point(0, _regControlLoc);
        label.BackColor = System.Drawing.Color.Transparent;
        _regControlsPanel.Controls.Add(label);
        _regControlLoc += label.Height + 3;
        if (fieldRequired)
        {
          var requiredPic = new BufferedPictureBox();
          requiredPic.Image = _fieldRequiredLabel.Image;
          requiredPic.SetBounds(label.Right + 2, ((label.Height - 8) / 2) + label.Top, 8, 8);
          requiredPic.BackColor = System.Drawing.Color.Transparent;
          _regControlsPanel.Controls.Add(requiredPic);
        }
      }

      control.SetBounds(0, _regControlLoc, _regControlsPanel.Width, control.Height);
      control.Anchor = ((AnchorStyles)(((AnchorStyles.Top | AnchorStyles.Left) | AnchorStyles.Right)));
      control.Name = fieldValueName;
      _regControlsPanel.Controls.Add(control);
      _regControlLoc += control.Height + 2;
      _registrationPanel.Height = Math.Min(_regControlLoc + 32, 247);
    }

    protected internal override void ApplyThemeColors()
    {
      base.ApplyThemeColors();
      // The title uses the panel font 5 points larger and bold.
      _registerTitle.Font = new System.Drawing.Font(this.Font.FontFamily, this.Font.Size + 5f, System.Drawing.FontStyle.Bold);
    }

    /// <summary>
    /// Rejects an empty or whitespace-only serial when the field is required. It also rejects a
    /// serial that starts with the prefix of any non-evaluation license, since those belong to the
    /// Register path.
    /// </summary>
    protected virtual bool ValidateInput()
    {
      var form = this.Limit as Form2;
      if (form.RequiredFields.Contains("serialNumber") && _serialNumber.Text.Trim().Length == 0)
      {
        this.ShowNotice(ResourceStrings.GetString("UI_FieldRequiredNotice", new object[] { ResourceStrings.GetString("UI_SerialNumber") }), null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        _serialNumber.Select();
        return false;
      }

      var registeredPrefixes = new StringCollection();
      foreach (SecureLicense license in this.Limit.License.LicenseFile.Licenses)
        if (license.Type != "Evaluation Edition")
          registeredPrefixes.Add(license.SerialNumberInfo.Prefix);

      if (MatchesPrefixes(_serialNumber.Text, registeredPrefixes))
      {
        this.ShowNotice("E_MustUseRegister", null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
        return false;
      }
      return true;
    }

    /// <summary>
    /// Case-sensitive StartsWith check against each prefix; an empty collection returns false, and
    /// an empty prefix matches any serial.
    /// </summary>
    private bool MatchesPrefixes(string serialNumber, StringCollection prefixes)
    {
      foreach (string prefix in prefixes)
      {
        if (serialNumber.StartsWith(prefix))
          return true;
      }
      return false;
    }
  }
}
