/*
 * UpgradeLimit passes only when it holds a serial number that the session can decode into a seed
 * that falls in its SerialNumberInfo's MinSeed..MaxSeed range on the Step grid. Validate either
 * re-checks the stored serial or searches for one. The search covers request serials, serials
 * embedded for the licensed assembly, and a value saved per release version in machine-scoped
 * developer data. Outside developer mode, a valid serial is saved back to that store. Change
 * events from the owned SerialNumberInfo are relayed as limit changes, and it is serialized as
 * child content.
 */
using System;
using System.Xml;
using App.Imaging;

namespace CodeSmith.Engine.Licensing
{
	[Serializable]
	internal class UpgradeLimit : Limit
	{
		private string _serialNumberMask;
		private SerialNumberInfo _serialNumberInfo;
		private bool _originalUsedExtensions;

		#region Constructors
		public UpgradeLimit()
		{
			// The info starts empty, and its Changed event is relayed through OnLimitChanged so
			// edits made through SerialNumber still raise a limit change.
			_serialNumberInfo = new SerialNumberInfo(null);
			((IFreezable)_serialNumberInfo).Changed += Changed;
		}
		#endregion

		void Changed(object sender, ChangeEventArgs e)
		{
			OnLimitChanged(e);
		}

		public override string Description
		{
			get{return ResourceStrings.GetString("M_UpgradeLimitDescription");}
		}
		
		public override string Name
		{
			get{return "Upgrade";}
		}

		public string SerialNumberMask
		{
			get{return _serialNumberMask;}
			set
			{
				ValidateCanChange();

				if(_serialNumberMask == value)
					return;

				_serialNumberMask = value;
				UpdateChange("SerialNumberMask");
			}
		}

		/// <summary>Gets/sets the unique serial number for this object.</summary>
		public string SerialNumber
		{
			get{return _serialNumberInfo.SerialNumber;}
			// No change check happens here; any notification comes from the info object's Changed
			// event relayed by the constructor.
			set{_serialNumberInfo.SerialNumber = value;}
		}

		/// <summary>
		/// Gets the serial number info.
		/// </summary>
		public SerialNumberInfo SerialNumberInfo
		{
			get{return _serialNumberInfo;}
		}

		/// <summary>
		/// Gets/Sets flag to indicate if the license originally used extensions.
		/// </summary>
		public bool OriginalUsedExtensions
		{
			get{return _originalUsedExtensions;}
			set
			{
				ValidateCanChange();

				if (_originalUsedExtensions == value)
					return;

				_originalUsedExtensions = value;

				UpdateChange("OriginalUsedExtensions");
			}
		}

		public override string SummaryText
		{
			get
			{
				return this.SerialNumberInfo.Prefix;
			}
		}

		/// <summary>
		/// Validate the UpgradeLimit
		/// </summary>
		/// <param name="toolbox">License session.</param>
		public override ValidationResult Validate(LicenseSession toolbox)
		{
			// The first branch re-validates the stored serial when no new serial was requested and
			// the current one was not supplied externally; otherwise the search in the else branch
			// runs.
			if (!toolbox.RequestInfo.ShouldGetNewSerialNumber && ((_serialNumberInfo.SerialNumber) != null && ((_serialNumberInfo.SerialExternal) == false)))
			{
				if ((_serialNumberInfo.SerialNumber) == null && !toolbox.RequestInfo.DeveloperMode)
				{
					string saved = GetDeveloperData("SerialNumber" + License.LicenseFile.ReleaseVersion, StorageScope.Machine) as string;
					if (ValidateSerial(toolbox, saved) == ValidationResult.Valid)
						this._serialNumberInfo.SerialNumber = saved;
				}

				if (_serialNumberInfo.SerialNumber == null)
					return toolbox.ReportError("E_MissingSerialNumberUpgrade", this,(Exception) null, ErrorSeverity.Low);

				// A stored serial that no longer validates returns the failed result without
				// reaching base validation.
				ValidationResult retval = ValidateSerial(toolbox, _serialNumberInfo.SerialNumber);

				if (retval != ValidationResult.Valid)
					return retval;
			}
			else
			{
				// Request and embedded serials take priority over the machine-saved one, and only
				// a serial found by FindSerialNumber is marked external.
				string serialNumber = FindSerialNumber(toolbox);
				bool serialFromRequestInfo = serialNumber != null;

				// see if there is a serial number registered for the release version
				// that will work
				if (serialNumber == null)
				{
					var s = GetDeveloperData("SerialNumber" + License.LicenseFile.ReleaseVersion, StorageScope.Machine) as string;
					if (ValidateSerial(toolbox, s) == ValidationResult.Valid)
						serialNumber = s;
				}

				// An empty string is treated like null; the error key then depends on whether the
				// request asked for a new serial.
				if (serialNumber != null && serialNumber.Length != 0)
				{
					// Only a different serial overwrites the info, so finding the same value again
					// keeps its previous SerialExternal flag.
					if (_serialNumberInfo.SerialNumber != serialNumber)
					{
						_serialNumberInfo.SerialNumber = serialNumber;
						_serialNumberInfo.SerialExternal = serialFromRequestInfo;
					}
				}
				else
					return toolbox.ReportError(toolbox.RequestInfo.ShouldGetNewSerialNumber ? "E_RequestingNewSerialNumber" : "E_MissingSerialNumberUpgrade", this,(Exception) null, ErrorSeverity.Low);
			}

			return base.Validate(toolbox);
		}

		/// <summary>
		/// The decoded seed is written straight into the info's _seed field. It must satisfy
		/// MinSeed &lt;= seed &lt;= MaxSeed, with seed minus MinSeed divisible by Step. Example:
		/// MinSeed 100, MaxSeed 200 and Step 5 accept 135 but reject 137. Success also saves the
		/// serial per release version unless the request is in developer mode.
		/// </summary>
		private ValidationResult ValidateSerialNumber(LicenseSession toolbox, string serialNumber)
		{
			byte[] outermostPaddingData;
			if(toolbox.TryDecodeSerial(serialNumber, this._serialNumberInfo, out this._serialNumberInfo._seed, out outermostPaddingData))
			{
				if (this._serialNumberInfo._seed >= this._serialNumberInfo.MinSeed && this._serialNumberInfo._seed <= this._serialNumberInfo.MaxSeed && (this._serialNumberInfo._seed - this._serialNumberInfo.MinSeed) % this._serialNumberInfo.Step == 0)
				{
					if (!toolbox.RequestInfo.DeveloperMode)
						SetDeveloperData("SerialNumber" + License.LicenseFile.ReleaseVersion, serialNumber, StorageScope.Machine);
					
					return ValidationResult.Valid;
				}
			}

			return toolbox.ReportError("E_InvalidSerialNumber", this, serialNumber);
		}

        /// <summary>
        /// Every serial check in this class goes through this virtual hook, so a subclass can
        /// replace the acceptance rule in one place.
        /// </summary>
        protected virtual ValidationResult ValidateSerial(LicenseSession toolbox, string serialNumber)
        {
            return ValidateSerialNumber(toolbox, serialNumber);
        }

		/// <summary>
		/// Tries request serials first, then serials embedded for the licensed type's assembly
		/// name, and returns the first valid one or null. A candidate equal to the current serial
		/// is skipped unless the current one is external. Each successful check may also save that
		/// serial to machine data.
		/// </summary>
		public string FindSerialNumber(LicenseSession toolbox)
		{
			string validSerial = null;
			string[] temporaryValues = toolbox.RequestInfo.SerialNumbers;
			if(temporaryValues != null)
			{
				foreach(string temporaryValue in temporaryValues)
				{
					// we don't want an external to overwrite the current serial number
					// unless it's valid for this component
					if(temporaryValue != null && (this._serialNumberInfo.SerialExternal || temporaryValue != this._serialNumberInfo.SerialNumber))
					{
						if(ValidateSerial(toolbox, temporaryValue) == ValidationResult.Valid)
						{
							validSerial = temporaryValue;
							break;
						}
					}
				}
			}
					
			if(validSerial == null)
			{
				string[] files = EmbeddedSerials.GetSerialNumbers(toolbox.LicensedType.Assembly.GetName().Name);
				if(files != null)
				{
					foreach(string file in files)
					{
						if(file != null && (this._serialNumberInfo.SerialExternal || file != this._serialNumberInfo.SerialNumber))
						{
							if(ValidateSerial(toolbox, file) == ValidationResult.Valid)
							{
								validSerial = file;
								break;
							}
						}
					}
				}
			}
					
			return validSerial;
		}

		/// <summary>
		/// The serial is assigned only after validation succeeds, and SerialExternal is left
		/// unchanged.
		/// </summary>
		public bool TryAssignSerial(LicenseSession toolbox, string value)
		{
			if (ValidateSerial(toolbox, value) == ValidationResult.Valid)
			{
				this._serialNumberInfo.SerialNumber = value;
				return true;
			}
		
			return false;
		}

		public bool IsSerialValid(LicenseSession toolbox, string serialNumber)
		{
			return ValidateSerial(toolbox, serialNumber) == ValidationResult.Valid;
		}

		#region Serialization
	
		/// <summary>
		/// Clears the info first so a missing SerialNumber child leaves it empty. Unknown child
		/// elements are skipped, and a failed SerialNumber read returns false. Unlike TrialLimit,
		/// neither this method nor WriteXml calls the base serializer.
		/// </summary>
		protected override bool ReadXml(XmlReader xmlReader)
		{
			// opening tag has already been read in
			
			_serialNumberInfo.Clear();

			_serialNumberMask = xmlReader.GetAttribute("mask");
			_originalUsedExtensions = xmlReader.GetAttribute("originalUsedExtensions") == "true";
			
			// check if the element is empty, because there is no end elem then

			if (xmlReader.IsEmptyElement)
			{
				xmlReader.Read();
				return true;
			}

			// move past the opening element..
			xmlReader.Read();

			while(!xmlReader.EOF)
			{
				if(xmlReader.IsStartElement())
				{
					string elementName = xmlReader.Name;

					switch(elementName)
					{
						case "SerialNumber":
							if(!_serialNumberInfo.ReadXml(xmlReader))
								return false;
							break;
						default:
							xmlReader.Skip();
							break;
					}
				}
				else
				{
					// The first node that is not a start element is taken as this element's end
					// tag and consumed, leaving the reader just past the element.
					xmlReader.Read();
					break;
				}
			}
			
			return true;
		}

		protected override bool WriteXml(XmlWriter xmlWriter, SerializationMode mode)
		{
			// opening tag has already been written out...
			// NOTE: make sure we write out as little as possible

			if(_serialNumberMask != null)
				xmlWriter.WriteAttributeString("mask", _serialNumberMask);
			
			if(_originalUsedExtensions)
				xmlWriter.WriteAttributeString("originalUsedExtensions", "true");

			// The info is written after the attributes, because XmlWriter requires attributes to
			// come before any child content.
			_serialNumberInfo.WriteXml(xmlWriter, mode);

			return true;
		}
		#endregion
	}
}
