/*
 * Declares the delegate signatures and enumerations used by the licensing code in this namespace,
 * with warning 0618 for obsolete members silenced over the whole file.
 */
#pragma warning disable 0618
namespace ZaltaVex.Licensing.v5 {
	internal delegate bool ShouldValidateLicenseFilter(SecureLicense license, SecureLicenseContext context);
	internal enum ShowFormOption { 
		Never = 0,
		Always = 1,
		BeforeExpires = 2,
		AfterExpires = 3,
		FirstTimeAndExpires = 4
	}

	/// <summary>
	/// Each value past NotSet is a distinct bit.
	/// </summary>
	internal enum SoundEvent {
		NotSet = 0,
		NoSound = 1,
		SystemAsterisk = 2,
		SystemExclamation = 4,
		SystemExit = 8,
		SystemHand = 16,
		SystemNotification = 32,
		SystemQuestion = 64,
		SystemStart = 128,
		SystemDefault = 256
	}
	
	internal enum TimeLimitType {
		AtATime = 0,
		Cumulative = 1,
		FromFirstUse = 2,
		SpecificDate = 3,
	}

	/// <summary>
	/// An unset TriBoolValue field reads as No, since Default is 2, not 0.
	/// </summary>
	internal enum TriBoolValue {
		Default = 2,
		Yes = 1,
		No = 0
	}
	
	internal enum UseLimitType {
		AtATime = 0,
		Cumulative = 1
	}

	internal delegate void ValidationHelpEventHandler(object sender, ValidationHelpEventArgs e);
	
	internal enum ValidationResult {
		Invalid = 0,
		Canceled = 1,
		Retry = 2,
		Valid = 4,
	}
	internal enum VerifySignatureResult {
		Invalid = 0,
		DifferentKeys = 1,
		Valid = 2,
	}

}
#pragma warning restore 0618
