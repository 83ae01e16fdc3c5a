/*
 * Defines a limit whose main value can be raised at run time in three ways: by a code checked by
 * the session, by bits decoded from a serial number, or by an EXTEND request sent to each
 * configured server in turn. Every settable property calls method_14 first and calls method_1 with
 * its name only when the value really changes. The runtime extendable and minimum values are
 * loaded lazily through method_15 into -1-sentinel caches, and new values are saved through
 * method_19. ReadAttributes and WriteAttributes move the configuration to and from XML attributes,
 * leaving out values that equal their defaults.
 */
namespace App.Imaging
{
	using System;
	using System.Threading;
	using System.Xml;
	using CodeSmith.Engine.Licensing;

	abstract class ExtendableLimit : SuperFormLimit, IExtensionSource, ISerialLimit, ILicenseExtension, IExtendable
	{
		/// <summary>
		/// Keeps the low 27 bits of the int read in ApplySerialNumber; for example 0x1800000A &amp;
		/// 0x07FFFFFF gives 10.
		/// </summary>
		public const int ValueMask = 134217727;

		public abstract string GetLicenseKey(LicenseSession session);

		protected ExtendableLimit()
		{
			// Edits to the Servers collection are routed through method_0 under the name
			// "Servers", as property changes go through method_1.
			this._servers.Changed += new ChangedHandler(OnServersChanged);
		}

		void OnServersChanged(object sender, CollectionItemEventArgs e)
		{
			this.method_0(sender, "Servers", e);
		}

		bool _canExtendByCode;
		bool _canExtend;
		public bool CanExtendByCode
		{
			get
			{
				// Reads both flags, but the setter stores only its own, so setting this true while
				// CanExtend is false still reads back false.
				return this._canExtendByCode && this._canExtend;
			}
			set
			{
				this.method_14();
				if (_canExtendByCode != value)
				{
					this._canExtendByCode = value;
					this.method_1("CanExtendByCode");
				}
			}
		}

		public bool CanExtend
		{
			get
			{
				return this._canExtend;
			}
			set
			{
				this.method_14();
				if (this._canExtend != value)
				{
					this._canExtend = value;
					this.method_1("CanExtend");
				}
			}
		}

		int _extensionAmount = 1;
		public int ExtensionAmount
		{
			get
			{
				return this._extensionAmount;
			}
			set
			{
				this.method_14();
				if (this._extensionAmount != value)
				{
					this._extensionAmount = value;
					this.method_1("ExtensionAmount");
				}
			}
		}

		readonly UriCollection _servers = new UriCollection();
		public UriCollection Servers
		{
			get
			{
				return this._servers;
			}
		}

		bool _autoExtend;
		public bool AutoExtend
		{
			get
			{
				return this._autoExtend;
			}
			set
			{
				this.method_14();
				if (this._autoExtend != value)
				{
					this._autoExtend = value;
					this.method_1("AutoExtend");
				}
			}
		}

		int _serverRetries;
		public int ServerRetries
		{
			get
			{
				return this._serverRetries;
			}
			set
			{
				this.method_14();
				if (this._serverRetries != value)
				{
					this._serverRetries = value;
					this.method_1("ServerRetries");
				}
			}
		}

		bool _useExtensionForm;
		public bool UseExtensionForm
		{
			get
			{
				return this._useExtensionForm;
			}
			set
			{
				this.method_14();
				if (this._useExtensionForm != value)
				{
					this._useExtensionForm = value;
					this.method_1("UseExtensionForm");
				}
			}
		}

		string _codeMask;
		public string CodeMask
		{
			get
			{
				return this._codeMask;
			}
			set
			{
				this.method_14();
				if (this._codeMask != value)
				{
					this._codeMask = value;
					this.method_1("CodeMask");
				}
			}
		}

		CodeAlgorithm _codeAlgorithm;
		public CodeAlgorithm CodeAlgorithm
		{
			get
			{
				// The enum's default value counts as unset and reads as Advanced; WriteAttributes
				// leaves out both, so they round-trip the same way.
				if (default(CodeAlgorithm) != this._codeAlgorithm)
				{
					return this._codeAlgorithm;
				}
				return CodeAlgorithm.Advanced;
			}
			set
			{
				this.method_14();
				if (this._codeAlgorithm != value)
				{
					this._codeAlgorithm = value;
					this.method_1("CodeAlgorithm");
				}
			}
		}

		bool _isSubscription;
		public bool IsSubscription
		{
			get
			{
				return this._isSubscription;
			}
			set
			{
				this.method_14();
				if (this._isSubscription != value)
				{
					this._isSubscription = value;
					this.method_1("IsSubscription");
				}
			}
		}

		string _purchaseUrl;
		public string PurchaseUrl
		{
			get
			{
				return this._purchaseUrl;
			}
			set
			{
				this.method_14();
				if (this._purchaseUrl != value)
				{
					// Runs before the assignment, so anything it raises leaves the old URL in
					// place.
					AddressValidator.smethod_15(value, true);
					this._purchaseUrl = value;
					this.method_1("PurchaseUrl");
				}
			}
		}


		#region Extendability of the primary feature amount
		/// <summary>
		/// The three caches use -1 to mean not yet loaded, so a stored value of -1 is fetched again
		/// on every read.
		/// </summary>
		private int _extendableValue = 0;
		private int _cachedExtendableValue = -1;
		private int _cachedMinExtendableValue = -1;
		private int _cachedCurrentValue = -1;

		int IExtendable.ExtendableValue
		{
			get
			{
				// Once a License is attached and not being edited, the stored runtime value
				// (defaulting to the configured field) wins and is cached; otherwise the
				// configured field is returned directly.
				if (null != base.License && false == base.License.IsEditing)
				{
					if (-1 == _cachedExtendableValue)
					{
						object value = this.method_15("ExtendableValue", _extendableValue, StorageScope.const_3);
						if (null == value)
						{
							_cachedExtendableValue = _extendableValue;
						}
						else
						{
							_cachedExtendableValue = (int)value;
						}
					}
					return _cachedExtendableValue;
				}
				return this._extendableValue;
			}
			set
			{
				this.method_14();
				if (_extendableValue != value)
				{
					_extendableValue = value;
					// Clears the cache so the next read goes back to storage, with the new field
					// as its default.
					_cachedExtendableValue = -1;
					method_1("ExtendableValue");
				}
			}
		}

		int IExtendable.MaxExtendableValue
		{
			get
			{
				return int.MaxValue;
			}
		}

		int IExtendable.MinExtendableValue
		{
			get
			{
				// Loaded once and defaulting to 0 when storage holds nothing; ApplyExtendedValue
				// and ApplySerialNumber overwrite the cache directly.
				if (-1 == _cachedMinExtendableValue)
				{
					object value = this.method_15("MinExtendableValue", 0, StorageScope.const_3);
					if (null != value)
					{
						_cachedMinExtendableValue = (int)value;
					}
					else
					{
						_cachedMinExtendableValue = 0;
					}
				}
				return _cachedMinExtendableValue;
			}
		}

		int IExtendable.imethod_0()
		{
			return ComputeCurrentValue();
		}

		protected virtual int ComputeCurrentValue()
		{
			// When this guard fails, the current value reads as int.MaxValue and nothing is
			// cached.
			if (false == ArgumentGuard.smethod_9())
			{
				return ((IExtendable)this).MaxExtendableValue;
			}
			if (-1 == _cachedCurrentValue)
			{
				object value = this.method_17("CurrentValue");
				if (null != value)
				{
					_cachedCurrentValue = (int)value;
				}
				else
				{
					// With nothing stored, the current value starts at the minimum, which is 0
					// unless an extension has raised it.
					_cachedCurrentValue = ((IExtendable)this).MinExtendableValue;
				}
			}
			return _cachedCurrentValue;
		}

		public virtual bool TryExtendByCode(LicenseSession session, string code)
		{
			int num;
			// ApplyExtendedValue runs only when the session accepts the code, and it gets the
			// value the session decoded.
			return session.ValidateExtensionCode(code, this, out num) && this.ApplyExtendedValue(num, false);
		}

		private bool ApplyExtendedValue(int newValue, bool fromServer)
		{
			if (false == ArgumentGuard.smethod_9())
			{
				return true;
			}
			// A new value must be strictly above the present extendable value; with
			// ExtendableValue 10, a value of 10 is rejected and 15 proceeds.
			if (true == (newValue > ((IExtendable)this).ExtendableValue && newValue <= ((IExtendable)this).MaxExtendableValue))
			{
				if (this.IsExtensionOutOfRange(newValue) )
				{
					return false;
				}
				// The current usage at the moment of extending becomes the new floor; with current
				// 7, extending from 10 to 15 stores a minimum of 7 and an extendable value of 15.
				_cachedMinExtendableValue = ((IExtendable)this).imethod_0();
				_cachedExtendableValue = newValue;
				// A server value replaces the configured field and clears the stored override; a
				// code value is stored as an override and leaves the field as it was.
				if (fromServer)
				{
					_extendableValue = newValue;
					this.method_1("ExtendableValue");
					this.method_19("ExtendableValue", null);
				}
				else
				{
					this.method_19("ExtendableValue", newValue);
				}
				this.method_19("MinExtendableValue", _cachedMinExtendableValue);
				return true;
			}
			return false;
		}

		public virtual void Reset(LicenseSession session, int value)
		{
			// Leaves early only when both guards fail.
			if (false == ArgumentGuard.smethod_8(typeof(LicenseMode)) && false == ArgumentGuard.smethod_9())
			{
				return;
			}
			this._cachedMinExtendableValue = -1;
			this._cachedExtendableValue = -1;
			// Passing -1 clears both stored values, so reads fall back to the configured field and
			// 0; any other value is stored as the new extendable value, and the minimum is
			// cleared.
			if (-1 == value)
			{
				this.method_19("ExtendableValue", null);
				this.method_19("MinExtendableValue", null);
				return;
			}
			this.method_19("ExtendableValue", value);
			this.method_19("MinExtendableValue", null);
		}

		public virtual bool ApplySerialNumber(LicenseSession session, string serialNumber, int offset)
		{
			ArgumentGuard.smethod_1(serialNumber, "serialNumber");
			if (false == ArgumentGuard.smethod_11())
			{
				return false;
			}
			if (this._canExtend && this._canExtendByCode)
			{
				int num2;
				byte[] serialNumberInfo;
				if (false == session.TryDecodeSerial(serialNumber, base.License.SerialNumberInfo, out num2, out serialNumberInfo))
				{
					return false;
				}
				// Reads four bytes at offset in the machine's byte order and masks them; the
				// minimum is then reset to 0.
				int value = BitConverter.ToInt32(serialNumberInfo, offset) & ValueMask;
				this._cachedExtendableValue = value;
				this._cachedMinExtendableValue = 0;
				this.method_19("ExtendableValue", _cachedExtendableValue);
				this.method_19("MinExtendableValue", _cachedMinExtendableValue);
				return true;
			}
			return false;
		}

		public ValidationResult Extend(LicenseSession session, bool reportErrors)
		{
			return this.ExtendAtServers(session, reportErrors, null);
		}

		private ValidationResult ExtendAtServers(LicenseSession session, bool reportErrors, object[] args)
		{
			// Collects one sub-record for each failed server; it is reported only when
			// reportErrors is set, and const_0 is returned only when no server produced a result.
			ValidationRecord validationRecord = new ValidationRecord("E_CannotExtendAtServer", this, null, ErrorSeverity.Normal,  new object[0]);
			try
			{
				if (this.Servers.Count == 0)
				{
					validationRecord.SubRecords.Add("E_NoServersDefined", this, null, ErrorSeverity.Low,  new object[0]);
				}
				else
				{
					foreach (string server in this.Servers)
					{
						LicenseValuesDictionary licenseValues = new LicenseValuesDictionary();
						// Each request carries the extendable and current values of the limits
						// returned by method_27, keyed as "LimitId.ExtendableValue" and
						// "LimitId.CurrentValue".
						Limit[] limits = base.License.Limits.method_27();
						if (null != limits)
						{
							foreach (IExtendable extendable in limits)
							{
								((Limit)extendable).vmethod_2(session);
								licenseValues[((Limit)extendable).LimitId + ".ExtendableValue"] = extendable.ExtendableValue.ToString();
								licenseValues[((Limit)extendable).LimitId + ".CurrentValue"] = extendable.imethod_0().ToString();
							}
						}
						ServerResult copyExtend = session.SendServerRequest("EXTEND", server, this, null, licenseValues, false );
						if (true == copyExtend.Success)
						{
							// A retry answer ends the whole loop at once, without trying the
							// remaining servers.
							if (copyExtend.Retry)
							{
								return ValidationResult.const_2;
							}
							// If the returned license has an extendable limit with this LimitId,
							// only its value is taken; otherwise the whole returned license file
							// is applied.
							IExtendable copyLimit = copyExtend.CopyLicense.Limits.method_19(this.LimitId) as IExtendable;
							if (null != copyLimit)
							{
								lock (SecureLicenseProvider.StateLock)
								{
									// Marking the copy as editing makes copyLimit.ExtendableValue
									// return its configured field rather than a cached or stored
									// value.
									copyExtend.CopyLicense.IsEditing = true;
									if (this.ApplyExtendedValue(copyLimit.ExtendableValue, true))
									{
										// The signature is copied only on success; a rejected
										// value falls through to the exception check and the next
										// server.
										base.License.Signature = copyLimit.License.Signature;
										return ValidationResult.const_3;
									}
								}
							}
							else
							{
								return session.ApplyLicenseFile(copyExtend.CopyLicense.LicenseFile, copyExtend.CopyLicense.LicenseId);
							}
						}
						// A SecureLicenseException keeps its own error id; any other exception is
						// recorded as unexpected, with the server as its argument.
						if (null != copyExtend.Exception)
						{
							SecureLicenseException c = copyExtend.Exception as SecureLicenseException;
							if (null == c)
							{
								validationRecord.SubRecords.Add("E_UnexpectedErrorFromServer", this, copyExtend.Exception, ErrorSeverity.High,  new object[] { server });
							}
							else
							{
								validationRecord.SubRecords.Add(c.ErrorId, this, copyExtend.Exception, ErrorSeverity.High,  new object[] { server });
							}
						}
					}
				}
			}
			catch (ThreadAbortException threadAbortException)
			{
				validationRecord.SubRecords.Add("E_AbortedByUser", this, threadAbortException, ErrorSeverity.Low,  new object[0]);
			}
			if (reportErrors)
			{
				session.ReportError(validationRecord);
			}
			return ValidationResult.const_0;
		}

		public ExtensionRequest CreateExtendRequest(LicenseSession session, bool reportErrors, EventHandler completed)
		{
            // Wraps ExtendAtServers in a delegate, so the request follows the same server path as
            // Extend.
            return new ExtensionRequest(new ExtendHandler(ExtendAtServers), session, reportErrors, null, completed);
		}

		public virtual void ApplyServerValues(LicenseValuesDictionary values, int amount)
		{
			this.method_14();
			int num = this._extendableValue;
			int num2 = 0;
			// Missing keys keep the configured value and a current value of 0; a value that is
			// present must parse as an int, or int.Parse throws.
			if (null != values[this.LimitId + ".ExtendableValue"])
			{
				num = int.Parse(values[this.LimitId + ".ExtendableValue"]);
			}
			if (null != values[this.LimitId + ".CurrentValue"])
			{
				num2 = int.Parse(values[this.LimitId + ".CurrentValue"]);
			}
			// An amount of -1 means the configured amount, negated; with ExtensionAmount 5 and
			// CurrentValue 8 the result is 8 + 5 = 13.
			if (-1 == amount)
			{
				amount = -this._extensionAmount;
			}
			if (amount < -1 && num2 > 0)
			{
				this._extendableValue = num2 + -(amount);
				return;
			}
			// Otherwise the amount is added to the extendable value; amount 3 on 20 gives 23.
			this._extendableValue = num + amount;
		}

		protected virtual bool IsExtensionOutOfRange(int newValue)
		{
			int num = this.ComputeCurrentValue();
			// Rejects a new value that is below current usage, and also any case where usage has
			// fallen below the recorded minimum.
			return num > newValue || num < ((IExtendable)this).MinExtendableValue;
		}
		#endregion
		protected override bool ReadAttributes(XmlReader reader)
		{
			// Boolean attributes are true only when exactly "true"; a missing numeric attribute
			// gives the same default as the field initializers (0, 0, 1, Advanced).
			this._canExtendByCode = ("true" == reader.GetAttribute("canExtendByCode"));
			this._canExtend = ("true" == reader.GetAttribute("canExtend"));
			this._autoExtend = ("true" == reader.GetAttribute("autoExtend"));
			string attribute = reader.GetAttribute("serverRetries");
			if (null != attribute)
			{
				this._serverRetries = Toolbox.smethod_28(attribute);
			}
			else
			{
				this._serverRetries = 0;
			}
			this._isSubscription = ("true" == reader.GetAttribute("isSubscription"));
			this._purchaseUrl = reader.GetAttribute("purchaseUrl");
			this._useExtensionForm = ("true" == reader.GetAttribute("useExtensionForm"));
			this._codeMask = reader.GetAttribute("codeMask");
			attribute = reader.GetAttribute("extendableValue");
			if (null != attribute)
			{
				this._extendableValue = Toolbox.smethod_28(attribute);
			}
			else
			{
				this._extendableValue = 0;
			}
			attribute = reader.GetAttribute("extensionAmount");
			if (null != attribute)
			{
				this._extensionAmount = Toolbox.smethod_28(attribute);
			}
			else
			{
				this._extensionAmount = 1;
			}
			attribute = reader.GetAttribute("codeAlgorithm");
			if (null != attribute)
			{
				this._codeAlgorithm = (CodeAlgorithm)Toolbox.smethod_28(attribute);
			}
			else
			{
				this._codeAlgorithm = CodeAlgorithm.Advanced;
			}
			return base.ReadAttributes(reader);
		}

		protected override bool WriteAttributes(XmlWriter writer, SerializationMode mode)
		{
			// Only non-default values are written, which ReadAttributes restores from the missing
			// attributes; a negative ServerRetries is not written and reads back as 0.
			if (this._extendableValue != 0)
			{
				writer.WriteAttributeString("extendableValue", this._extendableValue.ToString());
			}
			if (this._canExtendByCode)
			{
				writer.WriteAttributeString("canExtendByCode", "true");
			}
			if (this._canExtend)
			{
				writer.WriteAttributeString("canExtend", "true");
			}
			if (this._isSubscription)
			{
				writer.WriteAttributeString("isSubscription", "true");
			}
			if (this._autoExtend)
			{
				writer.WriteAttributeString("autoExtend", "true");
			}
			if (this._serverRetries > 0)
			{
				writer.WriteAttributeString("serverRetries", this._serverRetries.ToString());
			}
			if (1 != this._extensionAmount)
			{
				writer.WriteAttributeString("extensionAmount", this._extensionAmount.ToString());
			}
			if (this._useExtensionForm)
			{
				writer.WriteAttributeString("useExtensionForm", "true");
			}
			if (null != this._codeMask)
			{
				writer.WriteAttributeString("codeMask", this._codeMask);
			}
			if (default(CodeAlgorithm) != this._codeAlgorithm && this._codeAlgorithm != CodeAlgorithm.Advanced)
			{
				writer.WriteAttributeString("codeAlgorithm", ((int)(this._codeAlgorithm)).ToString());
			}
			if (null != this._purchaseUrl)
			{
				writer.WriteAttributeString("purchaseUrl", this._purchaseUrl);
			}
			return base.WriteAttributes(writer, mode);
		}

		public virtual void GetExtendableRange(LicenseSession session, out int minValue, out int extendableValue, out int currentValue)
		{
			minValue = ((IExtendable)this).MinExtendableValue;
			extendableValue = ((IExtendable)this).ExtendableValue;
			currentValue = this.ComputeCurrentValue();
		}

		protected override SuperFormPanel CreatePanel(string formId, LicenseSession session)
		{
			// The built-in panels are used only when no custom form is registered under formId;
			// unknown ids go to the base class.
			if (null == this.CustomForms[formId])
			{
				if (formId == "EXTENDONLINE" || formId == "AUTOONLINE")
				{
					return new ExtendOnlinePanel(new Limit[] { this });
				}
				else if (formId == "EXTENDALL")
				{
					return new ExtensionPanel(true, base.License.Limits.method_26(true));
				}
				else if (formId == "EXTEND" || formId == "DEFAULT" || null == formId)
				{
					return new ExtensionPanel(true, new Limit[] { this });
				}
			}
			return base.CreatePanel(formId, session);
		}

		protected void ExtendFromRequestCodes(LicenseSession session)
		{
			if (null == session || null == session.RequestInfo)
			{
				return;
			}
			// Codes are tried in order and failures are ignored; since each success raises
			// ExtendableValue, a later code must decode to a still higher value to apply.
			if (null != session.RequestInfo.ExtensionCodes && true == this.CanExtendByCode )
			{
				foreach (string text in session.RequestInfo.ExtensionCodes)
				{
					this.TryExtendByCode(session, text);
				}
			}
		}

		protected ValidationResult TryAutoExtend(LicenseSession session)
		{
			// Auto-extension is tried at most once per session, marked by a UniqueId +
			// ".TriedAuto" item; when forms can be shown, the AUTOONLINE form is used instead of a
			// silent server call.
			if (this.AutoExtend && null == session.Items[this.UniqueId + ".TriedAuto"])
			{
				session.Items[this.UniqueId + ".TriedAuto"] = true;
				if (true == this.method_25(session) && session.CanShowWindowsForm && session.IsSuperFormVisible)
				{
					switch (this.vmethod_11(session, "AUTOONLINE"))
					{
						case DialogOutcome.const_5:
							return ValidationResult.const_2;
						case DialogOutcome.Continue2:
							return ValidationResult.const_3;
					}
				}
				else
				{
					// Only try to extend if we didn't just get a form where
					// they could have chosen to extend.
					ValidationResult result = this.Extend(session, true);
					if (default(ValidationResult) != result)
					{
						return result;
					}
				}
			}
			// Reached when auto-extension is off, was already tried or produced nothing decisive;
			// dialog outcomes other than the two handled fall through to const_0.
			if (this.method_25(session) && session.CanShowWindowsForm)
			{
				switch (this.vmethod_11(session, "DEFAULT"))
				{
					case DialogOutcome.const_5:
						return ValidationResult.const_2;
					case DialogOutcome.Continue2:
						return ValidationResult.const_3;
				}
			}
			return ValidationResult.const_0;
		}
		protected override bool CanShowExtensionForm(LicenseSession session)
		{
			return this.UseExtensionForm && this.CanExtend;
		}

		/// <summary>
		/// Form ids that CreatePanel and TryAutoExtend compare against.
		/// </summary>
		public class ExtendCommands
		{
			public const string string_0 = "EXTEND";
			public const string string_1 = "EXTENDALL";
			public const string string_2 = "DEFAULT";
			public const string string_3 = "EXTENDONLINE";
			internal const string string_4 = "AUTOONLINE";
		}
		public static readonly string[] RequiredInfoFields = new string[]
		{
			"SerialNumber",
			"LimitCode"
		};

    }
}
