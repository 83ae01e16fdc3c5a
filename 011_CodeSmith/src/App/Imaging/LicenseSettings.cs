/*
 * Holds the options for one license validation request as a mutable set of fields behind
 * properties. Several setters refuse changes once LockSettings has set the lock flag, so callers
 * must finish configuring before locking. LicenseFile and ElevationCommand also accept only their
 * first non-null value. DontPersistToStorage and SimulateOffline need DeveloperMode switched on
 * before they can be set, and they read back false whenever it is off. Search paths are stored in
 * a collection and exposed as an array that is rebuilt only after AddSearchPath clears the cached
 * copy.
 */
using System;
using System.Collections.Specialized;
using System.ComponentModel;
using CodeSmith.Engine.Licensing;

namespace ZaltaVex.Licensing.v5 {

	/// <summary>
	/// Holds the options that control how licenses are located and validated.
	/// </summary>
	sealed class LicenseValidationRequestInfo
	{
		private bool isLocked;
		private SupportDetails supportInfo;
		/// <summary>
		/// Three-state flag: 0 means never set, 1 means true and -1 means false, as read by
		/// ShowFinalErrorReport.
		/// </summary>
		private int showFinalErrorReport;
		private LicenseFile licenseFile;
		private string licenseKey;
		private bool onlyCheckManualLicenseFile;
		private string[] serialNumbers;
		private string[] extensionCodes;
		private bool shouldGetNewSerialNumber;
		private bool developerMode;
		private bool dontPersistToStorage;
		private bool simulateOffline;
		private bool dontShowDeveloperModeWarning;
		private bool saveExternalSerials;
		private bool shouldPersistCodes;
		private string[] searchPathsCache;
		private bool noDelayed;
		private bool disableTrials;
		private bool disableCache;
		private string elevationCommand;
		private bool dontShowForms;
		private ShouldValidateLicenseFilter licenseFilter;
		private LicenseValidationLogger logger;
		private ShowFormPredicate showFormFilter;
		private StringCollection searchPaths = new StringCollection();
		private LicenseValuesDictionary registrationInfo = new LicenseValuesDictionary();
		private LicenseValuesDictionary additionalServerProperties = new LicenseValuesDictionary();
		/// <summary>
		/// DateTime.MinValue means no test date. testDateSetAt records the real UTC time at which
		/// the test date was accepted, which lets the getter move it forward.
		/// </summary>
		private DateTime testDate = DateTime.MinValue;
		private DateTime testDateSetAt = DateTime.MinValue;

		public LicenseValidationRequestInfo()
		{
		}

		public SupportDetails SupportInfo
		{
			get { return supportInfo; }
			set { supportInfo = value; }
		}

		/// <summary>
		/// Whether to show the final error report. Falls back to the support info when not set explicitly.
		/// </summary>
		public bool ShowFinalErrorReport
		{
			get
			{
				// The support info decides only while the value was never set explicitly. With no
				// support info, the unset value 0 reads as true, because only -1 reads as false.
				if (showFinalErrorReport == 0 && SupportInfo != null)
					return SupportInfo.ShowFinalErrorReport;
				return showFinalErrorReport != -1;
			}
			set { showFinalErrorReport = value ? 1 : -1; }
		}

		[Obsolete("You should use the standard license resolution features. Please read http://licensing.example/explicit-license-file-obsolete before using this property.")]
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public LicenseFile LicenseFile
		{
			get { return licenseFile; }
			set
			{
				// Assigning the same instance again is allowed, since the casts make this a
				// reference comparison. Any other value, null included, throws once a file is
				// stored. Any assignment throws after locking.
				if (isLocked || licenseFile != null && (object)licenseFile != (object)value)
					throw new SecureLicenseException("E_ReadOnlyProperty", "LicenseFile");
				licenseFile = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public string LicenseKey
		{
			get { return licenseKey; }
			set { licenseKey = value; }
		}

		[EditorBrowsable(EditorBrowsableState.Advanced)]
		public bool OnlyCheckManualLicenseFile
		{
			get { return onlyCheckManualLicenseFile; }
			set
			{
				if (isLocked)
					throw new SecureLicenseException("E_ReadOnlyProperty", "OnlyCheckManualLicenseFile");
				onlyCheckManualLicenseFile = value;
			}
		}

		public string[] SerialNumbers
		{
			get { return serialNumbers; }
			set { serialNumbers = value; }
		}

		public string[] ExtensionCodes
		{
			get { return extensionCodes; }
			set { extensionCodes = value; }
		}

		public bool ShouldGetNewSerialNumber
		{
			get { return shouldGetNewSerialNumber; }
			set { shouldGetNewSerialNumber = value; }
		}

		public bool DeveloperMode
		{
			get { return developerMode; }
			set
			{
				if (isLocked)
					throw new SecureLicenseException("E_ReadOnlyProperty", "DeveloperMode");
				developerMode = value;
			}
		}

		public bool DontPersistToStorage
		{
			// Reads false whenever developer mode is off, even if the field was set while it was
			// on.
			get { return dontPersistToStorage && developerMode; }
			set
			{
				if (isLocked)
					throw new SecureLicenseException("E_ReadOnlyProperty", "DontPersistToStorage");
				// Developer mode must already be on, set through DeveloperMode or
				// EnableDeveloperMode, or this throws regardless of the value.
				if (!developerMode)
					throw new SecureLicenseException("E_RequiresDeveloperMode");
				dontPersistToStorage = value;
			}
		}

		public bool SimulateOffline
		{
			get { return simulateOffline && developerMode; }
			set
			{
				if (isLocked)
					throw new SecureLicenseException("E_ReadOnlyProperty", "SimulateOffline");
				if (!developerMode)
					throw new SecureLicenseException("E_RequiresDeveloperMode");
				simulateOffline = value;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public bool DontShowDeveloperModeWarning
		{
			get { return dontShowDeveloperModeWarning; }
			set { dontShowDeveloperModeWarning = value; }
		}

		public bool SaveExternalSerials
		{
			get { return saveExternalSerials; }
			set { saveExternalSerials = value; }
		}

		[Obsolete("This was a legacy option to enable old behavior that is no longer used by ZaltaVex. Property has no effect.")]
		public bool ShouldPersistCodes
		{
			get { return shouldPersistCodes; }
			set { shouldPersistCodes = value; }
		}

		public string[] SearchPaths
		{
			get
			{
				// The same array instance is returned to every caller until AddSearchPath clears
				// it, so any change a caller makes to its elements shows up in later reads.
				if (searchPathsCache != null)
					return searchPathsCache;
				searchPathsCache = new string[searchPaths.Count];
				searchPaths.CopyTo(searchPathsCache, 0);
				return searchPathsCache;
			}
		}

		public LicenseValuesDictionary RegistrationInfo
		{
			get { return registrationInfo; }
		}

		public LicenseValuesDictionary AdditionalServerProperties
		{
			get { return additionalServerProperties; }
		}

		public bool NoDelayed
		{
			get { return noDelayed; }
			set { noDelayed = value; }
		}

		public bool DisableTrials
		{
			get { return disableTrials; }
			set { disableTrials = value; }
		}

		public bool DisableCache
		{
			get { return disableCache; }
			set { disableCache = value; }
		}

		public string ElevationCommand
		{
			get { return elevationCommand; }
			set
			{
				// A string equal in value may be assigned again. A different value after a
				// non-null one throws.
				if (isLocked || elevationCommand != null && elevationCommand != value)
					throw new SecureLicenseException("E_ReadOnlyProperty", "ElevationCommand");
				elevationCommand = value;
			}
		}

		public bool DontShowForms
		{
			get { return dontShowForms; }
			set { dontShowForms = value; }
		}

		/// <summary>
		/// A simulated date that advances along with the real clock from the moment it was set.
		/// </summary>
		public DateTime TestDate
		{
			get
			{
				// MinValue means unset and is returned unchanged rather than advanced.
				if (testDate == DateTime.MinValue)
					return testDate;
				// Example: if the test date is set 30 days ahead of now and read 2 hours later,
				// this returns the current real time plus 30 days.
				return testDate + (DateTime.UtcNow - testDateSetAt);
			}
			set
			{
				// Converting to UTC first compares local and UTC inputs on the same clock. Any
				// value earlier than the current time throws.
				value = value.ToUniversalTime();
				if (value < DateTime.UtcNow)
					throw new SecureLicenseException("E_TestDateEarlierThanSystem");
				testDate = value;
				// Recorded only after validation, so the elapsed time is measured from the moment
				// the value was accepted.
				testDateSetAt = DateTime.UtcNow;
			}
		}

		public ShouldValidateLicenseFilter LicenseFilter
		{
			get { return licenseFilter; }
			set { licenseFilter = value; }
		}

		public LicenseValidationLogger Logger
		{
			get { return logger; }
			set { logger = value; }
		}

		public ShowFormPredicate ShowFormFilter
		{
			get { return showFormFilter; }
			set { showFormFilter = value; }
		}

		public void AddSearchPath(string path)
		{
			Check.NotNull(path, "path");
			// Clearing the cache makes the next SearchPaths read rebuild the array with the new
			// path included.
			searchPathsCache = null;
			searchPaths.Add(path);
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
		public void LockSettings()
		{
			// Nothing here resets the flag, so from now on every guarded setter throws
			// E_ReadOnlyProperty.
			isLocked = true;
		}

		internal void EnableDeveloperMode()
		{
			// Writes the field directly and skips the lock check in the DeveloperMode setter, so
			// this still works after LockSettings.
			developerMode = true;
		}
	}
}
