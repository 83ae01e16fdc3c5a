// Stand-in for the licensing library's license model (SecureLicense, LicenseFile, the serial
// number settings), which is in neither copy of the library in this code base. A license made
// here holds values only: nothing in this stand-in reads a signed license file, checks a serial
// or a signature, and no SecureLicense ever comes out of a validation (see SecureLicenseManager).
using System;
using System.Collections;
using System.IO;

namespace ZaltaVex.Licensing.v5
{
	[Flags]
	internal enum SerialNumberFlags
	{
		None = 0,
		Flag1 = 1,
	}

	/// <summary>How the serial numbers of a license look: the characters they use and their prefix.</summary>
	[Serializable]
	internal sealed class SerialNumberInfo
	{
		public string CharacterSet { get; set; } = "ABCDEFGHJKLMNPQRSTUVWXYZ23456789";
		public string Prefix { get; set; } = string.Empty;
	}

	[Serializable]
	internal sealed class SecureLicense : IDisposable
	{
		internal LicenseFile _licenseFile;
		private readonly LimitCollection _limits;
		private readonly SerialNumberInfo _serialNumberInfo = new SerialNumberInfo();
		private readonly LicenseValuesDictionary _metaValues = new LicenseValuesDictionary();
		private readonly LicenseValuesDictionary _registrationInfo = new LicenseValuesDictionary();
		private readonly Hashtable _runtimeState = new Hashtable();

		public SecureLicense()
		{
			_limits = new LimitCollection(this);
		}

		public string LicenseId { get; set; } = Guid.NewGuid().ToString("B");
		public string Type { get; set; }
		public string SerialNumber { get; set; }
		public SerialNumberFlags Flags { get; set; }
		public string Username { get; set; }
		public string Organization { get; set; }
		public string EulaAddress { get; set; }
		public string Signature { get; set; }

		public SerialNumberInfo SerialNumberInfo { get { return _serialNumberInfo; } }
		public LimitCollection Limits { get { return _limits; } }
		public LicenseFile LicenseFile { get { return _licenseFile; } }
		public LicenseValuesDictionary MetaValues { get { return _metaValues; } }
		public LicenseValuesDictionary RegistrationInfo { get { return _registrationInfo; } }
		public Hashtable RuntimeState { get { return _runtimeState; } }

		public bool IsTrial
		{
			get { return _limits.FindLimitByType(typeof(TrialLimit), true) != null; }
		}

		public bool CanUnlockBySerial
		{
			get { return _limits.FindLimitByType(typeof(RegistrationLimit), true) != null; }
		}

		/// <summary>The library decrypts a license with its key; this stand-in has none, so nothing is encrypted.</summary>
		public bool IsStillEncrypted
		{
			get { return false; }
		}

		/// <summary>Activation goes through the activation server, which always refuses here.</summary>
		public bool IsActivated
		{
			get { return false; }
		}

		public bool GetFlag(SerialNumberFlags flag)
		{
			return (Flags & flag) == flag;
		}

		/// <summary>Shows the page of the license's registration limit in the license form.</summary>
		public void ShowRegistrationForm(object instance, Type type, LicenseValidationRequestInfo requestInfo)
		{
			ISuperFormLimit limit = _limits.FindLimitByType(typeof(RegistrationLimit), true) as ISuperFormLimit;
			if (limit == null)
				throw new SecureLicenseException("E_NoRegistrationLimit");
			new SecureLicenseContext(type, instance, requestInfo ?? new LicenseValidationRequestInfo()).ShowForm(limit, null, null, false);
		}

		/// <summary>
		/// Would pass the changes of an element added to one of the license's collections on to the
		/// license, to be saved; a license of the stand-in is never saved.
		/// </summary>
		public void AttachChangeBubbler(CollectionEventArgs e)
		{
		}

		public void Dispose()
		{
		}
	}

	/// <summary>
	/// A license file on disk. The stand-in keeps its bytes and location; it can't read the
	/// licenses it holds, so Licenses lists only those added in code.
	/// </summary>
	[Serializable]
	internal sealed class LicenseFile
	{
		private readonly SecureLicenseCollection _licenses;
		private byte[] _data = new byte[0];

		public LicenseFile()
		{
			_licenses = new SecureLicenseCollection(this);
		}

		public LicenseFile(string path) : this()
		{
			Location = Path.GetFullPath(path);
			_data = File.ReadAllBytes(Location);
		}

		public string Location { get; set; }
		public SecureLicenseCollection Licenses { get { return _licenses; } }
		public SuperFormTheme SuperFormTheme { get; set; }

		public void Save(string path, bool sign, LicenseSaveType saveType, bool makeReadOnly, bool overwrite)
		{
			if (!overwrite && File.Exists(path))
				throw new SecureLicenseException("E_LicenseFileExists", path);
			File.WriteAllBytes(path, _data);
		}

		public void Delete(bool deleteFile, bool clearState)
		{
			if (deleteFile && Location != null && File.Exists(Location))
			{
				File.SetAttributes(Location, FileAttributes.Normal);
				File.Delete(Location);
			}
		}
	}
}
