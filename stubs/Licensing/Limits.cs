// Stand-in for the licensing library's limits (Limit, its collection, and the trial,
// registration, upgrade, time and beta limits that the present files use), which are in neither
// copy of the library in this code base. A limit never grants: its own check always ends in a
// refusal recorded on the context, and a serial number or a registration is never accepted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml;

namespace ZaltaVex.Licensing.v5
{
	/// <summary>A limit that shows pages of the license form; pageId null means its first page.</summary>
	internal interface ISuperFormLimit
	{
		SuperFormPanel CreatePanel(string pageId, SecureLicenseContext context);
	}

	/// <summary>A limit whose uses can be counted and extended.</summary>
	internal interface IExtendableLimit
	{
		bool CanExtend { get; }
		void GetUseRange(SecureLicenseContext context, out int min, out int max, out int current);
		string GetUseDescription(SecureLicenseContext context);
	}

	[Serializable]
	internal abstract class Limit : IChange
	{
		private static readonly Hashtable _persistentData = Hashtable.Synchronized(new Hashtable());
		private readonly LimitCollection _limits;
		private SecureLicense _license;
		private bool _isReadOnly;

		protected Limit()
		{
			_limits = new LimitCollection(this);
		}

		public abstract string Name { get; }
		public virtual string Description { get { return Name; } }
		public string LimitId { get; set; } = Guid.NewGuid().ToString("N");
		public LimitCollection Limits { get { return _limits; } }

		public SecureLicense License
		{
			get { return _license; }
			internal set
			{
				_license = value;
				foreach (Limit child in _limits)
					child.License = value;
			}
		}

		/// <summary>Tells this limit apart from the same limit of other licenses.</summary>
		public string UniqueId
		{
			get { return (_license == null ? null : _license.LicenseId) + "." + LimitId; }
		}

		public virtual IList<string> ValidationStates { get { return new string[0]; } }
		public virtual string State { get { return null; } }

		public event ChangeEventHandler Changed;

		protected internal virtual void MakeReadOnly()
		{
			_isReadOnly = true;
			_limits.MakeReadOnly();
			foreach (Limit child in _limits)
				child.MakeReadOnly();
		}

		void IChange.MakeReadOnly()
		{
			MakeReadOnly();
		}

		protected void AssertNotReadOnly()
		{
			if (_isReadOnly)
				throw new SecureLicenseException("E_ReadOnlyObject", Name);
		}

		protected void OnChanged(string property)
		{
			if (Changed != null)
				Changed(this, new ChangeEventArgs(property, this));
		}

		protected void OnCollectionChanged(object sender, string name, CollectionEventArgs e)
		{
			if (Changed != null)
				Changed(this, new ChangeEventArgs(name, sender, null, e.Action));
		}

		/// <summary>The library's own check of this limit; the stand-in refuses it.</summary>
		public virtual ValidationResult Validate(SecureLicenseContext context)
		{
			return context.ReportError("E_LimitNotGranted", this, Name);
		}

		public virtual ValidationResult Granted(SecureLicenseContext context)
		{
			return context.ReportError("E_LimitNotGranted", this, Name);
		}

		public virtual PeekResult Peek(SecureLicenseContext context)
		{
			return PeekResult.Invalid;
		}

		protected virtual bool WriteToXml(XmlWriter writer, LicenseSaveType signing)
		{
			return true;
		}

		protected virtual bool ReadFromXml(XmlReader reader)
		{
			return ReadChildLimits(reader);
		}

		/// <summary>Reads the Limit elements inside the current element, through its end tag.</summary>
		protected bool ReadChildLimits(XmlReader reader)
		{
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}

			reader.Read();
			while (!reader.EOF)
			{
				reader.MoveToContent();
				if (!reader.IsStartElement())
				{
					reader.Read();
					break;
				}
				if (reader.Name == "Limit")
				{
					if (!ReadChildLimit(reader))
						return false;
				}
				else
					reader.Skip();
			}
			return true;
		}

		/// <summary>Reads one Limit element; its type attribute names a limit class of this library.</summary>
		protected bool ReadChildLimit(XmlReader reader)
		{
			string typeName = reader.GetAttribute("type");
			Type type = typeName == null ? null : typeof(Limit).Assembly.GetType(typeof(Limit).Namespace + "." + typeName + "Limit", false);
			if (type == null || !typeof(Limit).IsAssignableFrom(type) || type.IsAbstract)
				return false;

			Limit child = (Limit)Activator.CreateInstance(type, true);
			child.LimitId = reader.GetAttribute("id") ?? child.LimitId;
			_limits.Add(child);
			return child.ReadFromXml(reader);
		}

		/// <summary>Values a limit keeps between checks; the stand-in keeps them for the process.</summary>
		protected object GetPersistentData(string name, object defaultValue, PersistentDataLocationType location)
		{
			return _persistentData[UniqueId + "." + name] ?? defaultValue;
		}

		protected void SetPersistentData(string name, object value)
		{
			_persistentData[UniqueId + "." + name] = value;
		}
	}

	/// <summary>A limit checked after the program has started, off the caller's thread in the library.</summary>
	[Serializable]
	internal abstract class DelayedLimit : Limit
	{
		protected internal abstract ValidationResult DelayValidate(SecureLicenseContext context);
		protected abstract ValidationResult DelayGranted(SecureLicenseContext context);

		public override ValidationResult Validate(SecureLicenseContext context)
		{
			return DelayValidate(context);
		}

		public override ValidationResult Granted(SecureLicenseContext context)
		{
			return DelayGranted(context);
		}
	}

	[Serializable]
	internal sealed class LimitCollection : WithEventsCollection
	{
		private readonly object _owner;

		internal LimitCollection(object owner)
		{
			_owner = owner;
		}

		/// <summary>The first limit of exactly this type among the direct children, or null.</summary>
		public Limit this[Type type]
		{
			get
			{
				foreach (Limit limit in List)
					if (limit.GetType() == type)
						return limit;
				return null;
			}
		}

		public int Add(Limit limit)
		{
			return List.Add(limit);
		}

		protected override void OnElementInserted(CollectionEventArgs e)
		{
			Limit limit = (Limit)e.Element;
			limit.License = _owner as SecureLicense ?? (_owner as Limit)?.License;
		}

		public Limit FindLimitById(string limitId)
		{
			foreach (Limit limit in List)
			{
				if (limit.LimitId == limitId)
					return limit;
				Limit found = limit.Limits.FindLimitById(limitId);
				if (found != null)
					return found;
			}
			return null;
		}

		public Limit FindLimitByType(Type type, bool searchChildren)
		{
			Limit[] limits = FindLimitsByType(type, searchChildren);
			return limits.Length == 0 ? null : limits[0];
		}

		public Limit[] FindLimitsByType(Type type, bool searchChildren)
		{
			List<Limit> found = new List<Limit>();
			Collect(found, l => type.IsInstanceOfType(l), searchChildren);
			return found.ToArray();
		}

		public Limit[] FindExtendableLimits()
		{
			return FindExtendableLimits(false);
		}

		public Limit[] FindExtendableLimits(bool searchChildren)
		{
			List<Limit> found = new List<Limit>();
			Collect(found, l => l is IExtendableLimit, searchChildren);
			return found.ToArray();
		}

		/// <summary>
		/// Whether child limits are set for a validation state; those are the library's state
		/// limits, which this build doesn't hold.
		/// </summary>
		public bool HasStateLimits(string state)
		{
			return false;
		}

		private void Collect(List<Limit> found, Predicate<Limit> match, bool searchChildren)
		{
			foreach (Limit limit in List)
			{
				if (match(limit))
					found.Add(limit);
				if (searchChildren)
					limit.Limits.Collect(found, match, true);
			}
		}
	}

	/// <summary>A field on the registration page beside name, organization and serial number.</summary>
	[Serializable]
	internal sealed class CustomRegistrationField
	{
		public string Name { get; set; }
		public string DisplayName { get; set; }
		public CustomFieldType FieldType { get; set; }
		public string CustomTypeName { get; set; }
	}

	/// <summary>A time span of a license; AbsoluteDate is when it ends.</summary>
	[Serializable]
	internal sealed class TimeLimit : Limit
	{
		public DateTime AbsoluteDate { get; set; }
		public override string Name { get { return "Time"; } }
	}

	[Serializable]
	internal sealed class BetaLimit : Limit
	{
		public override string Name { get { return "Beta"; } }
	}

	/// <summary>The trial of a license: its page offers to try, register or buy.</summary>
	[Serializable]
	internal sealed class TrialLimit : Limit, ISuperFormLimit, IPurchaseLimit
	{
		public override string Name { get { return "Trial"; } }
		public string LogoResource { get; set; }
		public string BitmapResource { get; set; }
		public string Terms { get; set; }
		public string InfoResource { get; set; }
		public string PurchaseUrl { get; set; }
		public int ContinueDelay { get; set; }
		public bool HideExtendButton { get; set; }
		public bool ShowRegisterIfAvailable { get; set; } = true;

		/// <summary>A trial goes on only while the limit is granted, which the stand-in never does.</summary>
		public bool CanContinueTrial(SecureLicenseContext context)
		{
			return Granted(context) == ValidationResult.Valid;
		}

		public SuperFormPanel CreatePanel(string pageId, SecureLicenseContext context)
		{
			return pageId == null || pageId == "DEFAULT" ? new TrialPanel(this) : null;
		}
	}

	/// <summary>A page shown before the program goes on, at least ContinueDelay seconds.</summary>
	[Serializable]
	internal sealed class SplashLimit : Limit, ISuperFormLimit
	{
		public override string Name { get { return "Splash"; } }
		public string SplashResource { get; set; }
		public int ContinueDelay { get; set; }

		public SuperFormPanel CreatePanel(string pageId, SecureLicenseContext context)
		{
			return pageId == null || pageId == "DEFAULT" ? new SplashPanel(this) : null;
		}
	}

	/// <summary>Registration of a license with a serial number, at the license server when one is set.</summary>
	[Serializable]
	internal sealed class RegistrationLimit : Limit, IMultipleSuperFormLimit, IPurchaseLimit, IServerLimit
	{
		private readonly StringCollection _requiredFields = new StringCollection();
		private readonly List<CustomRegistrationField> _customFields = new List<CustomRegistrationField>();
		private readonly LicenseValuesDictionary _customForms = new LicenseValuesDictionary();
		private readonly UriCollection _servers = new UriCollection();

		public override string Name { get { return "Registration"; } }
		public string SerialNumberMask { get; set; }
		public string LogoResource { get; set; }
		public string PrivacyPolicyAddress { get; set; }
		public string PurchaseUrl { get; set; }
		public bool IsMandatory { get; set; }
		public bool ShowActivationOption { get; set; }
		public int ServerRetries { get; set; }
		public StringCollection RequiredFields { get { return _requiredFields; } }
		public List<CustomRegistrationField> CustomFields { get { return _customFields; } }
		public UriCollection Servers { get { return _servers; } }

		/// <summary>Page id to the name of a panel class (with a constructor taking this limit) that replaces the library's page.</summary>
		public LicenseValuesDictionary CustomForms { get { return _customForms; } }

		public bool CanRegisterLater(SecureLicenseContext context)
		{
			return !IsMandatory;
		}

		public bool CanDeclineRegistration(SecureLicenseContext context)
		{
			return !IsMandatory;
		}

		/// <summary>The license of this file that a serial number belongs to, by its prefix.</summary>
		public SecureLicense FindLicenseForSerial(SecureLicenseContext context, string serialNumber)
		{
			if (string.IsNullOrEmpty(serialNumber))
				return null;
			IEnumerable licenses = License.LicenseFile != null ? (IEnumerable)License.LicenseFile.Licenses : new[] { License };
			foreach (SecureLicense license in licenses)
				if (license.CanUnlockBySerial && serialNumber.StartsWith(license.SerialNumberInfo.Prefix, StringComparison.OrdinalIgnoreCase))
					return license;
			return null;
		}

		public UpgradeLimit FindTargetUpgrade(SecureLicenseContext context, SecureLicense license, string serialNumber)
		{
			foreach (UpgradeLimit limit in license.Limits.FindLimitsByType(typeof(UpgradeLimit), true))
				if (serialNumber.StartsWith(limit.SerialNumberInfo.Prefix, StringComparison.OrdinalIgnoreCase))
					return limit;
			return null;
		}

		/// <summary>Sends the registration off the caller's thread; completed is called when it is answered.</summary>
		public AsyncValidationRequest RegisterAsync(SecureLicenseContext context, bool reportError, LicenseValuesDictionary values, EventHandler completed)
		{
			return new AsyncValidationRequest(Register, context, reportError, new object[] { values }, completed);
		}

		/// <summary>
		/// Registering needs the serial checked with the product's key, or the license server's
		/// answer: the stand-in has no key and its server always refuses, so this records the
		/// refusal and returns Invalid.
		/// </summary>
		private ValidationResult Register(SecureLicenseContext context, bool reportError, object[] args)
		{
			LicenseValuesDictionary values = (LicenseValuesDictionary)args[0];
			ServerResult answer = context.CallServer("REGISTER", _servers.Count == 0 ? null : _servers[0], this, License, values, false);
			ValidationRecord record = new ValidationRecord("E_RegistrationRefused", this, answer.Exception, ErrorSeverity.High, values["serialNumber"]);
			return reportError ? context.ReportError(record) : ValidationResult.Invalid;
		}

		public SuperFormPanel CreatePanel(string pageId, SecureLicenseContext context)
		{
			switch (pageId ?? "DEFAULT")
			{
				case "DEFAULT":
					return new RegistrationPanel(this);
				case "UPGRADE":
					SecureLicense target = context.Items["TargetLicense"] as SecureLicense;
					return target == null ? null : new UpgradePanel(target, this);
				case "PRIVACYPOLICY":
					return PrivacyPolicyAddress == null ? null : new InfoPanel(null, Toolbox.ResolveUrl(PrivacyPolicyAddress, context));
			}
			return null;
		}
	}

	/// <summary>Lets the serial number of an earlier product unlock this license.</summary>
	[Serializable]
	internal sealed class UpgradeLimit : Limit
	{
		private readonly SerialNumberInfo _serialNumberInfo = new SerialNumberInfo();

		public override string Name { get { return "Upgrade"; } }
		public string SerialNumberMask { get; set; }
		public SerialNumberInfo SerialNumberInfo { get { return _serialNumberInfo; } }

		/// <summary>The serial of the earlier product's license, which only a validated license knows.</summary>
		public string FindSerialNumber(SecureLicenseContext context)
		{
			return null;
		}

		/// <summary>A serial is checked with the product's key, which the stand-in doesn't have.</summary>
		public bool CanUnlock(SecureLicenseContext context, string serialNumber)
		{
			context.ReportError("E_InvalidSerialNumber", this, serialNumber);
			return false;
		}
	}
}
