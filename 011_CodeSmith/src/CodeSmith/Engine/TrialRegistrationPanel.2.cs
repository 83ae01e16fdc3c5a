/*
 * Shows a panel in the licensing wizard where the user enters a trial key. LoadPanel builds the
 * serial-number box and the request link from the limit's license. InitializePanel adds the
 * Cancel, Try and Register buttons. Try validates the key and starts an asynchronous registration,
 * and the callback ends in success, retry, an error panel, or a re-enabled form. Register sends
 * keys with an evaluation prefix down the same path and opens the full registration panel for any
 * other key. Input fields are stacked vertically using _nextFieldTop.
 */
using System.Drawing;
using SmartAssembly.Attributes;
using System;
using System.Reflection;
using System.Windows.Forms;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine
{
	[DoNotObfuscate]
	internal class TrialRegistrationPanel : SplitPanel
	{
		public TrialRegistrationPanel(RegistrationLimit limit) : base(limit)
		{
			Check.NotNull(limit, "limit");
			InitializeComponent();
		}

		#region Clean-up

		/// <summary>
		/// The _disposed flag makes repeated calls do nothing. Handlers are unsubscribed only on an
		/// explicit dispose, not during finalization.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (!_disposed)
			{
				if (disposing)
				{
					if (_getTrialKeyLink != null)
						_getTrialKeyLink.LinkClicked -= new EventHandler(_getTrialKeyLink_LinkClicked);

					if (_try != null)
						_try.Click -= new EventHandler(_try_Click);
				}

				_disposed = true;
				base.Dispose(disposing);
			}
		}

		#endregion

		#region Form Override Methods

		/// <summary>
		/// The base panel loads first; the rest of this method assumes that Limit is a
		/// RegistrationLimit.
		/// </summary>
		protected internal override void LoadPanel(SecureLicenseContext context)
		{
			base.LoadPanel(context);

			var limit = Limit as RegistrationLimit;
			_registrationNotice.Text = SR.GetString("UI_TrialNotice", SuperForm.Context.SupportInfo.Product);

			_regControlsPanel.AutoScroll = true;
			_fieldRequiredLabel.Image = Images.Required_png;

			var info = SuperForm.Context.RequestInfo.RegistrationInfo;

			_serialNumber = new LicenseCodeTextBox { Mask = limit.SerialNumberMask, CharacterSet = limit.License.SerialNumberInfo.CharacterSet };
			// Short masks get the larger font. A missing mask or one under 41 characters gets size
			// 14; a 47-character mask gets size 12.
			_serialNumber.Font = new Font("Lucida Console", limit.SerialNumberMask == null || limit.SerialNumberMask.Length < 41 ? 14 : 12);
			_serialNumber.Text = limit.License.SerialNumber ?? string.Empty;

			LicenseValuesDictionary metaValues = limit.License.MetaValues;

			// The link URL is replaced only when the license metadata has a non-empty
			// requesttrialuri; otherwise it keeps its designer value.
			if(metaValues.ContainsKey("requesttrialuri"))
			{
				string trialuri = metaValues["requesttrialuri"];
				if (!String.IsNullOrEmpty(trialuri))
					_getTrialKeyLink.Url = Toolbox.ResolveUrl(trialuri, SuperForm.Context).ToString();
			}

			_getTrialKeyLink.Image = Images.WebLink_png;

			// If the license has no serial, the box is prefilled from the registration info
			// already gathered in the request.
			if (limit.License.SerialNumber == null) _serialNumber.Text = info["serialnumber"];

			_serialNumber.HideMaskOnLeave = true;

			AddRegistrationField(_serialNumber, "serialNumber", "UI_TrialKey", limit.RequiredFields.Contains("SerialNumber"));
		}

		/// <summary>
		/// Cancel and Try also become the form's cancel and accept buttons, so the keyboard maps to
		/// them.
		/// </summary>
		protected internal override void InitializePanel()
		{
			RegistrationLimit limit = Limit as RegistrationLimit;

			var b = AddBottomButton("UI_Cancel", 30);
			b.Click += _cancel_Click;
			SuperForm.CancelButton = b;

			_try = AddBottomButton("UI_Try");
			_try.Click += _try_Click;
			SuperForm.AcceptButton = _try;

			b = AddBottomButton("UI_Register", 30);
			b.Click += _fullregister_Click;
		}

        /// <summary>
        /// If validation fails, nothing is sent. Otherwise Try is disabled and the wait cursor is
        /// shown until CompleteRegistration restores them.
        /// </summary>
        protected virtual void HandleRegister()
		{
			if (!ValidateForm())
				return;

			LicenseValuesDictionary info = GetRegistrationInfo();

			// The request is kept in _registerRequest because the completion callback reads its
			// result from it.
			_registerRequest = ((RegistrationLimit)Limit).RegisterAsync(
				SuperForm.Context, true, info, HandleRegisterComplete);

			_try.Enabled = false;
			Cursor = Cursors.WaitCursor;
		}

		private void HandleRegisterComplete(object sender, EventArgs e)
		{
			// Get the result..
			ValidationResult result = _registerRequest.GetResult();

			switch (result)
			{
				case ValidationResult.Retry:
					Return(FormResult.Retry);
					break;

				case ValidationResult.Valid:
					Return(FormResult.Success);
					break;

				case ValidationResult.Canceled:
					// Invoke runs CompleteRegistration on the thread that owns the panel before
					// the error message is shown.
					Invoke(new MethodInvoker(CompleteRegistration));
					ShowMessageBox("E_InvalidTrialKeyOrFailure", null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					break;

				// Any other result raises the delayed-validation-failed event. If no handler sets
				// Handled, the latest validation record is shown in an error report panel;
				// otherwise the form is only re-enabled.
				default:
					LicenseEventArgs args = new LicenseEventArgs(Limit.License,
						SuperForm.Context, SuperForm.Context.LatestValidationRecord);
					SecureLicenseManager.OnDelayedValidationFailed(SecureLicenseManager.CurrentContext, args);

					if (!args.Handled)
					{
						ShowPanel(new ErrorReportPanel(null, null, SR.GetString("E_CouldNotRegister"),
							new ValidationRecordCollection(new ValidationRecord[] { SuperForm.Context.LatestValidationRecord })),
							null);
					}
					else
					{
						Invoke(new MethodInvoker(CompleteRegistration));
					}
					break;
			}
		}

		private void CompleteRegistration()
		{
			_try.Enabled = true;
			Cursor = Cursors.Default;
		}

		/// <summary>
		/// Writes into the context's shared registration dictionary and returns that same instance.
		/// Only controls tagged with a CustomRegistrationField contribute. A checkbox is stored as
		/// "True" or "False", and custom controls add their own values.
		/// </summary>
		protected virtual LicenseValuesDictionary GetRegistrationInfo()
		{
			LicenseValuesDictionary currentInfo = SuperForm.Context.RequestInfo.RegistrationInfo;

			currentInfo["serialNumber"] = _serialNumber.Text;

			foreach (System.Windows.Forms.Control control in _regControlsPanel.Controls)
			{
				CustomRegistrationField field = control.Tag as CustomRegistrationField;

				if (field == null) continue;

				switch (field.FieldType)
				{
					case CustomFieldType.Text:
					case CustomFieldType.MultiLine:
					case CustomFieldType.Password:
						currentInfo[field.Name] = control.Text;
						break;
					case CustomFieldType.Checkbox:
						currentInfo[field.Name] = ((CheckBox)control).Checked.ToString();
						break;
					case CustomFieldType.Custom:
						((ICustomFormControl)control).AddValues(field.Name, currentInfo);
						break;
				}
			}

			var limit = Limit;
			return currentInfo;
		}

		protected virtual void HandleGetTrialKey()
		{
			// The link URL is resolved against the license context and shown in an InfoPanel.
			InfoPanel pnlInfo = new InfoPanel(Toolbox.ResolveUrl(_getTrialKeyLink.Url, SuperForm.Context).ToString(), null);
			ShowPanel(pnlInfo, null);
		}

		private void _getTrialKeyLink_LinkClicked(object sender, EventArgs e)
		{
			HandleGetTrialKey();
		}

		private void _cancel_Click(object sender, EventArgs e)
		{
			Return(FormResult.Failure);
		}

		private void _regControlsPanel_Scroll(object sender, ScrollEventArgs e)
		{
			// Passing false repaints only this panel, not its child controls.
			_regControlsPanel.Invalidate(false);
		}

		private void _try_Click(object sender, EventArgs e)
		{
			HandleRegister();
		}

		/// <summary>
		/// Collects the prefixes of evaluation-type licenses. A key that starts with one is
		/// registered here; any other key, including an empty one, opens the full
		/// RegistrationPanel.
		/// </summary>
		private void _fullregister_Click(object sender, EventArgs e)
		{
			StringCollection trialPrefixes = new StringCollection();
			foreach (SecureLicense l in Limit.License.LicenseFile.Licenses)
			{
				if (l.Type == "Evaluation Edition")
					trialPrefixes.Add(l.SerialNumberInfo.Prefix);
			}

			if (StartsWithAny(_serialNumber.Text, trialPrefixes))
				HandleRegister();
			else
				ShowPanel(new RegistrationPanel(Limit as RegistrationLimit), null);
		}

		protected internal override void PanelShown(bool safeToChange)
		{
			base.PanelShown(safeToChange);

			// Moves focus to the next control after the field panel in tab order.
			this.SelectNextControl(_regControlsPanel, true, true, true, true);
		}

		/// <summary>
		/// Stacks an optional label, an 8x8 required marker and the control downward. Example:
		/// start at 0 with a label 15 high and a control 22 high. The label is placed at 0 and the
		/// next top becomes 18; the marker's top is offset by (15-8)/2 = 3. The control is placed
		/// at 18, the next top becomes 42, and the outer panel height becomes min(42+32, 247) = 74.
		/// </summary>
		protected void AddRegistrationField(System.Windows.Forms.Control ctrl, string field, string displayName, bool required)
		{
			if (displayName != null)
			{
				ShadowLabel lbl = new ShadowLabel();
				lbl.Text = SR.GetString(displayName);
				lbl.AutoSize = true;
				lbl.Location = new Point(0, _nextFieldTop);
				lbl.BackColor = Color.Transparent;
				_regControlsPanel.Controls.Add(lbl);
				_nextFieldTop += lbl.Height + 3;

				if (required)
				{
					BufferedPictureBox pb = new BufferedPictureBox();
					pb.Image = _fieldRequiredLabel.Image;
					pb.SetBounds(lbl.Right + 2, (lbl.Height - 8) / 2 + lbl.Top, 8, 8);
					pb.BackColor = Color.Transparent;
					_regControlsPanel.Controls.Add(pb);
				}
			}

			ctrl.SetBounds(0, _nextFieldTop, _regControlsPanel.Width, ctrl.Height);
			ctrl.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
			ctrl.Name = field;
			_regControlsPanel.Controls.Add(ctrl);
			_nextFieldTop += ctrl.Height + 2;

			_registrationPanel.Height = Math.Min(_nextFieldTop + 2 * 16, 247);
		}

		protected internal override void UpdateFromTheme()
		{
			base.UpdateFromTheme();
			// The title uses the theme font family, bold and 5 points larger.
			_registerTitle.Font = new Font(Font.FontFamily, Font.Size + 5, FontStyle.Bold);
		}

		#endregion

		#region Internal methods

		/// <summary>
		/// Rejects an empty required serial and any key that starts with a non-evaluation prefix,
		/// since those keys belong to the full registration path.
		/// </summary>
		protected virtual bool ValidateForm()
		{
			RegistrationLimit regLimit = Limit as RegistrationLimit;

			if (regLimit.RequiredFields.Contains("serialNumber"))
			{
				if (_serialNumber.Text.Trim().Length == 0)
				{
					ShowMessageBox(SR.GetString("UI_FieldRequiredNotice",
						SR.GetString("UI_SerialNumber")), null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
					_serialNumber.Select();
					return false;
				}
			}

			StringCollection nonTrialPrefixes = new StringCollection();
			foreach (SecureLicense l in Limit.License.LicenseFile.Licenses)
			{
				if (l.Type != "Evaluation Edition")
					nonTrialPrefixes.Add(l.SerialNumberInfo.Prefix);
			}

			if (StartsWithAny(_serialNumber.Text, nonTrialPrefixes))
			{
				ShowMessageBox("E_MustUseRegister", null, MessageBoxButtons.OK, MessageBoxIcon.Hand);
				return false;
			}

			return true;
		}

		/// <summary>
		/// Returns true at the first prefix that matches and false for an empty collection. An
		/// empty prefix matches any value.
		/// </summary>
		private bool StartsWithAny(string value, StringCollection prefixes)
		{
			foreach (string prefix in prefixes)
			{
				if (value.StartsWith(prefix))
					return true;
			}
			return false;
		}

		#endregion

		#region Form fields and variables

		private LicenseCodeTextBox _serialNumber;
		private Button _try;
		private ShadowLabel _registerTitle;
		private SkinnedPanel _registrationPanel;
		private ShadowLabel _registrationNotice;
		private BufferedPanel _regControlsPanel;
		private ShadowLabel _fieldRequiredLabel;
		private ShadowLabel _getTrialKeyLink;
		/// <summary>
		/// The top coordinate for the next field in _regControlsPanel; AddRegistrationField moves
		/// it down.
		/// </summary>
		private int _nextFieldTop;
		private bool _disposed;
		/// <summary>
		/// The pending asynchronous registration that HandleRegisterComplete reads from.
		/// </summary>
		private AsyncValidationRequest _registerRequest;
		#endregion

		#region Designer generated code

		/// <summary>
		/// Builds the fixed layout: the trial-key link in the side panel, and the title, notice,
		/// field panel and required-field note in the body. The field panel starts at zero height
		/// and is anchored on all sides, so it grows with _registrationPanel.
		/// </summary>
		private void InitializeComponent()
		{
			this._registerTitle = new ZaltaVex.Licensing.v5.ShadowLabel();
			this._registrationPanel = new ZaltaVex.Licensing.v5.SkinnedPanel();
			this._regControlsPanel = new ZaltaVex.Licensing.v5.BufferedPanel();
			this._registrationNotice = new ZaltaVex.Licensing.v5.ShadowLabel();
			this._fieldRequiredLabel = new ZaltaVex.Licensing.v5.ShadowLabel();
			this._getTrialKeyLink = new ZaltaVex.Licensing.v5.ShadowLabel();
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
			this.BodyPanel.Controls.Add(this._fieldRequiredLabel);
			this.BodyPanel.Controls.Add(this._registrationNotice);
			this.BodyPanel.Controls.Add(this._registrationPanel);
			this.BodyPanel.Controls.Add(this._registerTitle);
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
			this._registrationPanel.Anchor = ((System.Windows.Forms.AnchorStyles) ((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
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
			this._regControlsPanel.Anchor = ((System.Windows.Forms.AnchorStyles) ((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
						| System.Windows.Forms.AnchorStyles.Left) 
						| System.Windows.Forms.AnchorStyles.Right)));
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
			this._getTrialKeyLink.LinkClicked += new System.EventHandler(this._getTrialKeyLink_LinkClicked);
			// 
			// RegistrationPanel
			// 
			this.Name = "RegistrationPanel";
            this.SidePanel.ResumeLayout(false);
            this.BodyPanel.ResumeLayout(false);
			this.BodyPanel.PerformLayout();
			this._registrationPanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
		#endregion

	}
}
