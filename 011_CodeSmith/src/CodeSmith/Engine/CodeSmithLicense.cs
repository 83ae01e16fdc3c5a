/*
 * Wraps the licensing library's SecureLicenseManager in static properties that report the edition,
 * trial or beta state and registered user for this process. The first property read runs
 * EnsureLicenseState, which does three things under a lock: it validates a license (an SDK-type
 * license first, then the normal license file), copies its data into static fields through
 * UpdateLicensedFeatures, and advances the trial usage counters. After that, reads return the
 * cached fields. Deactivate and the registration path clear the cache flag, so the next read
 * validates again. The Allow*Feature properties combine the edition flags into feature gates, and
 * ValidatePublisher compares the public key tokens of calling assemblies with this assembly's
 * token.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security;
using System.Threading;
using System.Windows.Forms;
using CodeSmith.Core.Extensions;
using CodeSmith.Engine.Utility;
using ZaltaVex.Licensing.v5;
using CodeSmith.Core;
using System.Collections;
using System.Drawing;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Static facade over the ZaltaVex license. State is validated once per process and cached in
    /// static fields. It is reset only by deactivation or the registration dialog.
    /// </summary>
    [Serializable]
    [LicenseProvider(typeof (SecureLicenseManager))]
    public sealed class CodeSmithLicense
    {
		/// <summary>
		/// Private, so no outside code can create an instance; construction only makes sure
		/// Configuration is initialized.
		/// </summary>
		private CodeSmithLicense()
		{
			Configuration.Instance.EnsureInitialize();
		}

        #region Fields - Template Variables

        /// <summary>
        /// True once the fields below reflect a validated license. EnsureLicenseState reads it
        /// without the lock, and Deactivate and CheckForFeaturesNotAllowed clear it to force a
        /// fresh validation.
        /// </summary>
        private static bool _licenseFeaturesChecked;

        /// <summary>
        /// Filled by UpdateLicensedFeatures. The trial and beta flags come from the license itself;
        /// the four edition flags come from the fifth character of the serial number.
        /// </summary>
        private static bool _isBeta;
        private static bool _isTrial;
        private static bool _isFullTrial;
        private static bool _isStandard;
        private static bool _isProfessional;
        private static bool _isServer;
        private static bool _isSDK;

        private static string _licenseName;

        private static readonly object _lockHandle = new object();

        private static string _licensedEmailAddress;
        private static string _licensedUser;
        private static string _licensedOrganization;

        private static CodeSmithEditions _licensedEdition;
        
        /// <summary>
        /// Stays MinValue when no trial or beta time limit was found; a beta limit is read after
        /// the trial limit, so its date wins.
        /// </summary>
        private static DateTime _expirationDate = DateTime.MinValue;

        /// <summary>
        /// Makes the trial counters in UpdateLicenseUsageCounts move at most once per process, even
        /// if the license is validated again later.
        /// </summary>
        private static bool _licenseUsageCountsChecked;

        #endregion

        #region Fields - UI Forms

        /// <summary>
        /// Cached on first use by IsProfessionalTrial from the installer's ProductEdition registry
        /// value, and never reset.
        /// </summary>
        private static bool? _isStandardInstall = null;

        #endregion

		#region Fields - Plugin Validation

		/// <summary>
		/// Stays null until ValidatePublisher parses this assembly's public key token, and remains
		/// null if the assembly name carries none.
		/// </summary>
		private static string _enginePublicKeyToken = null;

		#endregion

		private static SecureLicense GetSecureLicense()
		{
            // Forms are allowed when the AppDomain's friendly name is empty or doesn't end with
            // "CodeSmithDomain"; inside such a domain validation runs silently.
            bool showForms = string.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName) || !AppDomain.CurrentDomain.FriendlyName.EndsWith("CodeSmithDomain");

            return GetSecureLicense(showForms);
		}

        private static SecureLicense GetSecureLicense(bool showForms)
        {
            // Fallback request: it may show forms, and its filter accepts only licenses whose file
            // location ends with Configuration.LICENSE_FILE, compared case-insensitively.
            LicenseValidationRequestInfo requestInfo = new LicenseValidationRequestInfo
            {
                DontShowForms = !showForms,
                LicenseFilter = delegate (SecureLicense l, SecureLicenseContext c)
                {
                    return l.LicenseFile.Location.EndsWith(Configuration.LICENSE_FILE, StringComparison.OrdinalIgnoreCase);
                }
            };

            requestInfo.RegistrationInfo["BlankSerialNumber"] = "1";

            string licensesPath = Configuration.GetLicenseDirectory();
            requestInfo.AddSearchPath(licensesPath);

            // Tried first: it never shows forms and accepts only licenses whose Type is one of the
            // two SDK edition names.
            LicenseValidationRequestInfo requestProInfo = new LicenseValidationRequestInfo
            {
                DontShowForms = true,
                LicenseFilter = delegate (SecureLicense l, SecureLicenseContext c)
                {
                    return l.Type == "SDK Edition" || l.Type == "Commercial SDK Edition";
                }
            };
            requestProInfo.RegistrationInfo["BlankSerialNumber"] = "1";

            requestProInfo.AddSearchPath(licensesPath);

            SecureLicense license = null;
            try
            {
                try
                {
                    // A NoLicenseException from the SDK attempt is swallowed, leaving license null
                    // so the normal request is tried next.
                    license = SecureLicenseManager.Validate(null, typeof(CodeSmithLicense), requestProInfo);
                }
                catch (NoLicenseException)
                {
                }

                if (license == null)
                {
                    license = SecureLicenseManager.Validate(null, typeof(CodeSmithLicense), requestInfo);
                }
            }
            catch (NoLicenseException nle)
            {
                // A NoLicenseException whose message contains this text becomes
                // DidNotAcceptTrialException; any other NoLicenseException is rethrown unchanged.
                if (nle.Message.Contains("Did not accept terms of the trial."))
                {
                    throw new DidNotAcceptTrialException();
                }

                throw;
            }

            return license;
        }

        private static void UpdateLicenseUsageCounts(SecureLicense license)
        {
            if (_licenseUsageCountsChecked)
                // already checked and used by this process, no need to do this again
                return;

            try
            {
                // Only trial licenses get the firstuse and usecount meta values; for other
                // licenses the method just sets the flag.
                if (license.IsTrial)
                {
                    // Make sure the firstuse key is set, write it out if not.
                    if (!license.MetaValues.ContainsKey("firstuse"))
                    {
                        license.MetaValues["firstuse"] = DateTime.Now.ToString();
                    }

                    // Update the usecount item
                    if (!license.MetaValues.ContainsKey("usecount"))
                    {
                        license.MetaValues["usecount"] = "1";
                    }
                    else
                    {
                        int useCount;
                        // If the stored text doesn't parse, useCount stays 0 and the value written
                        // is "1"; a stored "7" becomes "8".
                        int.TryParse(license.MetaValues["usecount"], out useCount);
                        ++useCount;
                        license.MetaValues["usecount"] = useCount.ToString();
                    }
                }

                // Make sure we don't bother doing all the nonsense above more than once
                _licenseUsageCountsChecked = true;
            }
            catch (Exception ex)
            {
                // On failure the error is only logged and the flag stays false, so a later call
                // tries the update again.
                Logger.Log.Error(ex);
            }
        }

		/// <summary>
		/// Copies license data into the static fields and then turns on matching bits in
		/// _licensedEdition. A null license clears the bool flags but leaves the name, date, email
		/// and organization as they were.
		/// </summary>
		private static void UpdateLicensedFeatures(SecureLicense license)
		{
			if (license != null)
			{
				_licenseName = license.Type;

		        Type timeLimitType = typeof(TimeLimit);
		        Type betaLimitType = typeof(BetaLimit);
		        Type trialLimitType = typeof(TrialLimit);

		        _isTrial = license.IsTrial;
		        if (_isTrial)
		        {
		            // The trial's expiry is the TimeLimit nested under the license's TrialLimit;
		            // if none is found, _expirationDate is left unchanged.
		            TimeLimit timeLimit = license.Limits[trialLimitType].Limits[timeLimitType] as TimeLimit;
		            if (timeLimit != null)
		                _expirationDate = timeLimit.AbsoluteDate;
		        }
		        else
		        {
		            if (license.RegistrationInfo.ContainsKey("emailaddress"))
		            {
		                _licensedEmailAddress = !string.IsNullOrEmpty(license.RegistrationInfo["emailaddress"])
		                                            ? license.RegistrationInfo["emailaddress"]
		                                            : string.Empty;
		            }

		            _licensedOrganization = license.Organization;
		        }

		        // A license counts as beta when it has a BetaLimit at all; that limit's TimeLimit
		        // date replaces any trial date set above.
		        _isBeta = license.Limits[betaLimitType] != null;
		        if (_isBeta)
		        {
		            TimeLimit timeLimit = license.Limits[betaLimitType].Limits[timeLimitType] as TimeLimit;
		            if (timeLimit != null)
		                _expirationDate = timeLimit.AbsoluteDate;
		        }

		        _isFullTrial = license.GetFlag(SerialNumberFlags.Flag1);

		        // Serials shorter than five characters leave the four edition flags untouched.
		        // Upper-casing lets a lower-case letter match, so a fifth character of 'p' sets
		        // _isProfessional.
		        if (!string.IsNullOrEmpty(license.SerialNumber) && license.SerialNumber.Length >= 5)
		        {
		            _isStandard = license.SerialNumber.ToUpper()[4] == 'S';
		            _isProfessional = license.SerialNumber.ToUpper()[4] == 'P';
		            _isServer = license.SerialNumber.ToUpper()[4] == 'M';
		            _isSDK = license.SerialNumber.ToUpper()[4] == 'K';
		        }
			}
			else
			{
				_isTrial = false;
				_isBeta = false;
				_isFullTrial = false;
				_isStandard = false;
				_isProfessional = false;
				_isServer = false;
				_isSDK = false;
			}

			// Non-trial licenses report their Username; a trial or a null license reports "Trial
			// User".
			_licensedUser = license != null && !_isTrial
					? license.Username
					: "Trial User";

			// Bits are only turned on here, never off, so _licensedEdition keeps any bit set by an
			// earlier call.
			if (_isTrial)
				_licensedEdition = _licensedEdition.SetFlagOn(CodeSmithEditions.Trial);

			if (_isBeta)
				_licensedEdition = _licensedEdition.SetFlagOn(CodeSmithEditions.Beta);

			if (_isFullTrial)
				_licensedEdition = _licensedEdition.SetFlagOn(CodeSmithEditions.FullTrial);

			if (_isStandard)
				_licensedEdition = _licensedEdition.SetFlagOn(CodeSmithEditions.Standard);

			if (_isProfessional)
				_licensedEdition = _licensedEdition.SetFlagOn(CodeSmithEditions.Professional);

			if (_isServer)
				_licensedEdition = _licensedEdition.SetFlagOn(CodeSmithEditions.Server);

			if (_isSDK)
				_licensedEdition = _licensedEdition.SetFlagOn(CodeSmithEditions.SDK);

			// IsProfessionalTrial reads the _isTrial value just assigned above, together with the
			// installer edition.
			if (IsProfessionalTrial)
				_licensedEdition = _licensedEdition.SetFlagOn(CodeSmithEditions.ProfessionalTrial);
		}

        /// <summary>
        /// The fast path reads the flag without locking, and the lock serializes validation while
        /// the flag is clear. If GetSecureLicense throws, the flag stays false and the exception
        /// reaches the property's caller; the license is disposed once its data is copied.
        /// </summary>
        private static void EnsureLicenseState()
        {
		    if (_licenseFeaturesChecked)
				return;

		    lock (_lockHandle)
            {
                using (SecureLicense license = GetSecureLicense())
	            {
		            UpdateLicensedFeatures(license);

                    UpdateLicenseUsageCounts(license);

                    _licenseFeaturesChecked = true;
	            }
            }
       }

        internal static void DeleteLicenseFile()
        {
            // Validates without showing forms, then asks the license's file to delete itself; the
            // two true arguments are passed straight to the library.
            using (SecureLicense license = GetSecureLicense(false))
            {
                license.LicenseFile.Delete(true, true);
            }
        }

	    public static CodeSmithEditions LicensedEdition
        {
			get
			{
                EnsureLicenseState();

                return _licensedEdition;
			}
		}

        public static bool IsBeta 
        {
            get
            {
                EnsureLicenseState();

                return _isBeta;
            }
        }

        public static DateTime ExpirationDate 
        {
            get
            {
                EnsureLicenseState();

                return _expirationDate;
            }
        }

		public static bool IsTrial
		{
			get
			{
                EnsureLicenseState();

                return _isTrial;
			}
		}

		public static bool IsFullTrial
		{
			get
			{
                EnsureLicenseState();

                return _isFullTrial;
			}
		}

		public static bool IsProfessionalTrial
		{
			get
			{
                // Reads the cached _isTrial without calling EnsureLicenseState. With a trial
                // license, an install edition of "Standard" gives false, while "Professional" or a
                // missing registry value gives true.
                if (!_isStandardInstall.HasValue)
                    _isStandardInstall = GetInstallEdition().Equals("Standard", StringComparison.OrdinalIgnoreCase);
                
                return _isTrial && !_isStandardInstall.Value; 
            }
		}

		public static bool IsStandard
		{
			get
			{
                EnsureLicenseState();

                return _isStandard;
			}
		}

		public static bool IsProfessional
		{
			get
			{
                EnsureLicenseState();

                return _isProfessional;
			}
		}

		public static bool IsServer
		{
			get
			{
                EnsureLicenseState();

                return _isServer;
			}
		}

		public static bool IsSDK
		{
			get
			{
                EnsureLicenseState();

                return _isSDK;
			}
		}

		public static string LicenseName
		{
			get
			{
                EnsureLicenseState();

                return _licenseName;
			}
		}

		public static string GetLicenseName()
		{
			return LicenseName;
		}

		public static string LicensedUser
		{
			get
			{
                EnsureLicenseState();

                return _licensedUser;
			}
		}

		public static string LicensedEmailAddress
		{
			get 
            {
                EnsureLicenseState();

                return _licensedEmailAddress;
            }
		}

        public static string LicensedOrganization
        {
			get
			{
                EnsureLicenseState();

                return _licensedOrganization;
			}
        }

		public static bool IsDeactivateAllowed
		{
			get
			{
                EnsureLicenseState();

                // Deactivation is offered only for licenses that are neither trial nor beta.
                return !_isTrial && !_isBeta;
			}
		}

		public static bool IsRegistrationAllowed
		{
			get
			{
                EnsureLicenseState();

                return _isTrial;
			}
		}

        public static string GetInstallEdition()
        {
			Configuration.Instance.EnsureInitialize();
			// A missing registry value is treated as the Professional install.
			return RegistryUtil.GetString(RegistryUtil.Key, "Installer", "ProductEdition") ?? "Professional";
        }

		public static bool IsAnyEdition(CodeSmithEditions editions)
		{
            EnsureLicenseState();

            // True if any bit in editions is set, so IsAnyEdition(SDK | Server) holds for either
            // edition.
            return LicensedEdition.IsAnyFlagOn(editions);
		}

        /// <summary>
        /// For example, a trial under a Standard install passes this gate but not
        /// AllowProfessionalFeature, because IsProfessionalTrial is false there.
        /// </summary>
        public static bool AllowStandardFeature
        {
            get
            {
                return IsStandard || IsProfessional || IsTrial || IsServer || IsBeta;
            }
        }

        public static bool AllowProfessionalFeature
        {
            get
            {
                return IsProfessional || IsProfessionalTrial || IsBeta;
            }
        }

        public static bool AllowServerFeature
        {
            get
            {
                return IsServer || IsProfessional || IsProfessionalTrial || IsBeta;
            }
        }

        public static bool AllowSDKFeature
        {
            get
            {
                return IsSDK || IsProfessional || IsProfessionalTrial || IsBeta;
            }
        }

		private static Stream GetResource(string name)
		{
			Assembly assembly = Assembly.GetAssembly(typeof(CodeSmithLicense));
			return assembly.GetManifestResourceStream(name);
		}

		public static Bitmap GetBitmap(string bitmap)
		{
			return new Bitmap(GetResource(bitmap));
		}

		/// <summary>
		/// Re-validates, then asks the library to deactivate. Nothing happens when there is no
		/// license, when it isn't activated, or when deactivation returns false.
		/// </summary>
		public static void Deactivate(bool showForms)
		{
            using (SecureLicense license = GetSecureLicense(showForms))
            {
                if (license == null || !license.IsActivated)
                    return;

                LicenseValidationRequestInfo requestInfo = new LicenseValidationRequestInfo { DontShowForms = !showForms };

                if (SecureLicenseManager.Deactivate(license, null, typeof(CodeSmithLicense), requestInfo))
                {
                    // Clearing the flag makes the next property read validate again.
                    _licenseFeaturesChecked = false;

                    try
                    {
                        // Clears attributes and deletes every .lic file under the parent of the
                        // user configuration directory; any error is logged and deactivation
                        // continues.
                        DirectoryInfo directoryInfo = new DirectoryInfo(Configuration.UserConfigurationDirectory);

                        if (directoryInfo.Parent != null)
                        {
                            FileInfo[] files = directoryInfo.Parent.GetFiles("*.lic", SearchOption.AllDirectories);
                            foreach (var f in files)
                            {
                                File.SetAttributes(f.FullName, FileAttributes.Normal);
                                f.Delete();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log.Error(ex, "Unable to delete deactivated license.");
                    }

                    if (showForms)
                        MessageBox.Show("The software has been deactivated. You may install it on another machine.");

                    // After a successful deactivation the application exits, whether or not forms
                    // were shown.
                    Application.Exit();
                }
            }
        }

        /// <summary>
        /// Shows the library's registration form with a request that asks for a new serial number,
        /// then re-checks whether this host may run under the resulting license.
        /// </summary>
        public static void ShowRegistrationDialog()
        {
            LicenseValidationRequestInfo requestInfo = new LicenseValidationRequestInfo
            {
                ShouldGetNewSerialNumber = true,
                DontShowForms = false
            };

			requestInfo.RegistrationInfo["BlankSerialNumber"] = "1";

            string licensesPath = Configuration.GetLicenseDirectory();
            requestInfo.AddSearchPath(licensesPath);

            using (SecureLicense license = GetSecureLicense())
            {
            	license.ShowRegistrationForm(null, typeof(CodeSmithLicense), requestInfo);
            }

			CheckForFeaturesNotAllowed();
    	}
		
		/// <summary>
		/// When the process has a main module, this clears the cache flag so IsAnyEdition validates
		/// again, then checks the host executable name. For example, codesmithstudio.exe under a
		/// Standard license throws, with "Professional" as the required edition; other process
		/// names only reload state.
		/// </summary>
		private static void CheckForFeaturesNotAllowed()
		{
			Process p = Process.GetCurrentProcess();
			if (p.MainModule == null)
				return;
			
			_licenseFeaturesChecked = false;
			switch(p.MainModule.ModuleName.ToLowerInvariant())
			{
				case "codesmith.exe":
				case "codesmith.vshost.exe":
					if (IsAnyEdition(CodeSmithEditions.SDK | CodeSmithEditions.Server))
						throw new FeatureNotAllowedException("CodeSmith Generator Explorer", "Standard");
					break;
				case "codesmithstudio.exe":
				case "codesmithstudio.vshost.exe":
					if (IsAnyEdition(CodeSmithEditions.Standard | CodeSmithEditions.SDK | CodeSmithEditions.Server))
						throw new FeatureNotAllowedException("CodeSmith Generator Studio", "Professional");
					break;
			}
		}

		/// <summary>
		/// Returns true at once when SDK features are allowed. Otherwise it walks the call stack
		/// looking for an outside assembly signed with the same public key token as this assembly.
		/// </summary>
		public static bool ValidatePublisher(object instance)
		{
			if (AllowSDKFeature) return true;

			if (_enginePublicKeyToken == null)
			{
				string name = Assembly.GetAssembly(typeof(CodeSmithLicense)).FullName;
				int startIndex = name.IndexOf("PublicKeyToken=", StringComparison.OrdinalIgnoreCase);
				
				if (startIndex > -1)
				{
					startIndex += 15;
					int endIndex = name.IndexOf(',', startIndex);
					_enginePublicKeyToken = endIndex > -1 ? name.Substring(startIndex, endIndex - startIndex) : name.Substring(startIndex);
				}
			}
			
			bool belongsToCodeSmith = false;
			Type type = instance.GetType();
			StackTrace trace = new StackTrace(false);
			ArrayList checkedAssemblies = new ArrayList(trace.FrameCount);
			
			for (int i = 0; i < trace.FrameCount; i++)
			{
				StackFrame frame = trace.GetFrame(i);
				MethodBase method = frame.GetMethod();
				Type declaringType = method.DeclaringType;

				// Skips frames from the instance's own type or assembly, and from assemblies
				// already seen, so each other assembly is examined once.
				if (declaringType == type || declaringType.Assembly == type.Assembly || checkedAssemblies.Contains(declaringType.Assembly.FullName))
					continue;
					
				checkedAssemblies.Add(declaringType.Assembly.FullName);
				
				// Frames from the licensing library and from the core runtime assembly are
				// recorded but neither count as outside callers nor are compared.
				if (declaringType.Assembly == typeof(SecureLicense).Assembly || declaringType.Assembly == typeof(object).Assembly)
					continue;
					
				// Any other assembly marks the call as coming through outside code. A token match
				// in any one of them returns true, and an assembly without a token is passed over.
				belongsToCodeSmith = true;

				string name = Assembly.GetAssembly(method.DeclaringType).FullName;
				int startIndex = name.IndexOf("PublicKeyToken=", StringComparison.OrdinalIgnoreCase);
				
				if (startIndex <= -1)
					continue;
					
				startIndex += 15;
				int endIndex = name.IndexOf(',', startIndex);
				string token = endIndex > -1 ? name.Substring(startIndex, endIndex - startIndex) : name.Substring(startIndex);
				
				// This comparison is case-sensitive; if the engine token is null, it fails for any
				// non-null token.
				if (string.Compare(_enginePublicKeyToken, token, false, CultureInfo.InvariantCulture) == 0)
					return true;
			}

			// Outside assemblies were found and none carried the engine's token.
			if (belongsToCodeSmith)
				return false;
				
			// When no outside assembly was on the stack, the call is accepted only from the named
			// domains, from the named generator thread, or from a thread-pool thread.
			if (AppDomain.CurrentDomain.FriendlyName == "CodeSmithDomain" ||
				AppDomain.CurrentDomain.FriendlyName == "CodeSmith.vshost.exe" ||
				Thread.CurrentThread.Name == "CodeSmithGeneratorThread" ||
				Thread.CurrentThread.IsThreadPoolThread)
			{
				return true;
			}

            return false;
		}
   }
}
