/*
 * Restricts a license to certain hosting kinds, such as an NT service, a web server, an XML web
 * service, a custom host or no service at all. `ResolveServiceType` classifies the current
 * process. `CheckServiceAllowed` intersects that result with the `Allowed` flags and, when asked,
 * reports an error. `Validate` reports failures, while `ValidateDesignTime` fails without a
 * report. The XML methods round-trip the flags and the custom executable names.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml;
using App.Imaging;
using CodeSmith.Engine.Licensing;

namespace CodeSmith.Engine.Licensing
{
	[Serializable]
	internal class ServiceLimit : Limit
	{
		private readonly StringCollection _serviceNames;
		/// <summary>
		/// Flags value: the requested type is accepted when it shares any bit with this value.
		/// </summary>
		private ServiceTypes _allowed;

		public ServiceLimit()
		{
			_serviceNames = new StringCollection();
			_serviceNames.Changed += ServiceNamesChanged;
		}

		private void ServiceNamesChanged(object sender, CollectionItemEventArgs e)
		{
			this.ReportChanged(sender, "ServiceNames", e);
		}

		public StringCollection ServiceNames
		{
			get { return _serviceNames; }
		}

		public ServiceTypes Allowed
		{
			get { return _allowed; }
			set
			{
				CheckChangeable();
				if (_allowed != value)
				{
					_allowed = value;
					OnPropertyChanged("Allowed");
				}
			}
		}

		public override string Description
		{
			get { return ResourceStrings.GetString("M_ServiceLimitDescription"); }
		}

		public override string Name
		{
			get { return "Service"; }
		}

		public override string SummaryText
		{
			get { return _allowed.ToString(); }
		}

		protected ServiceTypes ResolveServiceType(LicenseSession context)
		{
			// Configured executable names are checked first, so a matching process counts as
			// `Custom` even when it is also a service or web request.
			if (_serviceNames.Count > 0)
			{
				string exeName = null;

				Assembly entryAssembly = Assembly.GetEntryAssembly();
				if (entryAssembly != null)
					exeName = Path.GetFileNameWithoutExtension(entryAssembly.Location);

				// Falls back to the first command-line argument when the entry assembly gives no
				// name. The `try` absorbs any failure to obtain it and leaves `exeName` unset, and
				// an empty argument also leaves it null.
				if (exeName == null || exeName.Length == 0)
				{
					try
					{
						exeName = Environment.GetCommandLineArgs()[0];
						if (exeName != null && exeName.Length == 0)
							exeName = null;
						else
							exeName = Path.GetFileNameWithoutExtension(exeName);
					}
					catch
					{
					}
				}

				if (exeName != null)
				{
					foreach (string name in _serviceNames)
					{
						if (string.Compare(name, exeName, true) == 0)
							return ServiceTypes.Custom;

						// A configured "MyApp.exe" matches the process name "MyApp": the name must
						// be longer than four characters, end in ".exe" ignoring case, and share
						// the `exeName`-length prefix.
						if (name.Length > 4 && // must be 4 to also have .exe in it
							string.Compare(name, name.Length - 4, ".exe", 0, 4, true) == 0 && // check for the .exe
							string.Compare(name, 0, exeName, 0, exeName.Length, true) == 0) // compare w/o the .exe
							return ServiceTypes.Custom;
					}
				}
			}

			// Without a custom match, a service request takes precedence over a web request. A web
			// request with a page is a `WebServer` request; one without a page is an
			// `XmlWebService` request.
			if (context.IsServiceRequest)
				return ServiceTypes.NTService;

			if (context.IsWebRequest)
			{
				if (context.GetPage() != null)
					return ServiceTypes.WebServer;

				return ServiceTypes.XmlWebService;
			}

			return ServiceTypes.NotService;
		}

		protected bool CheckServiceAllowed(LicenseSession context, bool respond)
		{
			// Because the check is a bitwise intersection, an `Allowed` value that combines
			// `WebServer` and `NotService` accepts either of them.
			ServiceTypes requested = ResolveServiceType(context);

			// if we allow what it's requesting
			if ((requested & _allowed) != 0)
				return true;

			if (respond)
			{
				// The message depends on the configuration: a pure `NotService` setting forbids
				// servers and services, a setting without the `NotService` bit requires one of the
				// listed kinds, and a mixed setting reports a mismatch.
				if (_allowed == ServiceTypes.NotService)
					context.ReportError("E_CannotUseOnServerOrService", this);
				else if ((_allowed & ServiceTypes.NotService) == 0)
					context.ReportError("E_MustUseOnServerOrService", this, Toolbox.FormatEnum(_allowed, null));
				else
					context.ReportError("E_ServerOrServiceMismatch", this);
			}

			return false;
		}

		public override ValidationResult Validate(LicenseSession context)
		{
			if (!CheckServiceAllowed(context, true))
				return ValidationResult.Invalidate;

			return base.Validate(context);
		}

		public override LicenseState ValidateDesignTime(LicenseSession context)
		{
			// At design time the check runs with `respond` false, so a disallowed host yields
			// `InvalidCurrent` without an error report.
			if (!CheckServiceAllowed(context, false))
				return LicenseState.InvalidCurrent;

			return base.ValidateDesignTime(context);
		}

		#region Read/Write methods

		protected override bool WriteXmlAttributes(XmlWriter xmlWriter, SerializationMode schema )
		{
			// The flags are written as their integer value, and only when non-zero.
			if (_allowed != 0)
				xmlWriter.WriteAttributeString("allowed", ((int)_allowed).ToString());

			_serviceNames.WriteXml(xmlWriter, null, "Service", "name");

			return true;
		}

		protected override bool ReadXml(XmlReader xmlReader)
		{
			_serviceNames.Clear();

			string str = xmlReader.GetAttribute("allowed");

			// A missing attribute resets the flags to `NotSet` instead of keeping a previous
			// value.
			if (str != null)
				_allowed = (ServiceTypes)Toolbox.ParseInt32(str);
			else
				_allowed = ServiceTypes.NotSet;

			if (xmlReader.IsEmptyElement)
			{
				// Just getting the attribute
				xmlReader.Read();
				return true;
			}

			xmlReader.Read();

			while (!xmlReader.EOF)
			{
				if (!xmlReader.IsStartElement())
				{
					// this gets rid of all the whitespace nodes
					xmlReader.Read();
					continue;
				}

				switch (xmlReader.Name)
				{
					case "Service":
						// Names are read with no wrapper element, matching `WriteXmlAttributes`,
						// which writes bare "Service" elements.
						if (!_serviceNames.ReadXml(xmlReader, null, "Service", "name", false))
							return false;
						break;

					case "Limit":
						if (!ReadChildLimit(xmlReader))
							return false;
						break;

					default:
						xmlReader.Skip();
						break;
				}
			}

			return true;
		}
		#endregion
	}
}
