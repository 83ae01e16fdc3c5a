/*
 * Implements a license limit that validates by contacting a list of server addresses in order
 * until one answers. DelayValidate is the entry point. It runs the real check once per license
 * context. Non-periodic limits always call the servers. Periodic limits trust a cached grant for
 * this machine until CachePeriodExpires and start at most one background renewal per day.
 * ValidateAtServerInternal runs the server loop and records the outcome in the shared _state field
 * as Verified, Denied or Disconnected. Settings and addresses round-trip through ReadFromXml and
 * WriteToXml, and every setter asserts the limit is still writable.
 */
using System;
using System.Collections.Generic;
using System.Xml;

using System.Threading;
using System.Security;
using System.Security.Cryptography;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Web.Services.Protocols;

namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// Specifies the license server addresses to contact for license validation. All servers are tried serially until one is able to validate the license
	/// or until all servers have been tried.
	/// </summary>
	internal class LicenseServerLimit : DelayedLimit, IServerLimit
	{
		#region Constructors

		public LicenseServerLimit()
		{
			_servers = new UriCollection();
			// Edits to the address list are re-raised as a collection change named "Servers"
			// through _addresses_Changed.
			_servers.Changed += new CollectionEventHandler(_addresses_Changed);
		}

		#endregion

		#region Validation States

		public class ValidationStateIds
		{
			public const string Verified = "Verified";
			public const string Denied = "Denied";
			public const string Disconnected = "Disconnected";
		}

		/// <summary>
		/// Shared by all instances and filled once by the static constructor; ValidationStates
		/// returns this same list, in the order Verified, Denied, Disconnected.
		/// </summary>
		static readonly List<string> _validationStates = new List<string>();

		static LicenseServerLimit()
		{
			_validationStates.Add(ValidationStateIds.Verified);
			_validationStates.Add(ValidationStateIds.Denied);
			_validationStates.Add(ValidationStateIds.Disconnected);
		}

		#endregion

		#region Properties

		private readonly UriCollection _servers;

		[Obsolete("Use the Disconnected substate instead.")]
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never)]
		public int AllowedFailures
		{
			get { return _allowedFailures; }
			set
			{
				this.AssertNotReadOnly();
				if (_allowedFailures != value)
				{
					_allowedFailures = value;
					OnChanged("AllowedFailures");
				}
			}
		}
		private int _allowedFailures;

		[Browsable(false)]
		public DateTime CachePeriodExpires
		{
			get { return _cachePeriodExpires; }
			set
			{
				this.AssertNotReadOnly();
				if (_cachePeriodExpires != value)
				{
					_cachePeriodExpires = value;
					OnChanged("CachePeriodExpires");
				}
			}
		}
		/// <summary>
		/// MinValue means no cache period has been granted; WriteToXml omits the attribute in that
		/// case.
		/// </summary>
		private DateTime _cachePeriodExpires = DateTime.MinValue;

		public int CachePeriodLength
		{
			get { return _cachePeriodLength; }
			set
			{
				this.AssertNotReadOnly();
				if (_cachePeriodLength != value)
				{
					_cachePeriodLength = value;
					OnChanged("CachePeriodLength");
				}
			}
		}
		/// <summary>
		/// Measured in hours; RenewPeriod adds it to the current time. The default of 24 is not
		/// written to XML and is restored by ReadFromXml when the attribute is absent.
		/// </summary>
		private int _cachePeriodLength = 24;

		public override string Description
		{
			get { return SR.GetString("M_LicenseServerLimitDescription"); }
		}

		public override IList<string> ValidationStates
		{
			get
			{
				return _validationStates;
			}
		}

		public override string State
		{
			get
			{
				// Before any validation attempt has set _state, the limit reports Disconnected.
				return _state ?? ValidationStateIds.Disconnected;
			}
		}
		private string _state = null;

		public bool IsPeriodic
		{
			get { return _isPeriodic; }
			set
			{
				this.AssertNotReadOnly();
				if (_isPeriodic != value)
				{
					_isPeriodic = value;
					OnChanged("IsPeriodic");
				}
			}
		}
		private bool _isPeriodic;

		public override string Name
		{
			get { return "License Server"; }
		}

		public int ServerRetries
		{
			get { return _serverRetries; }
			set
			{
				this.AssertNotReadOnly();
				if (_serverRetries != value)
				{
					_serverRetries = value;
					OnChanged("ServerRetries");
				}
			}
		}
		private int _serverRetries;

		public UriCollection Servers
		{
			get { return _servers; }
		}

		[Browsable(false)]
		public string ValidatedMachine
		{
			get { return _validatedMachine; }
			set
			{
				this.AssertNotReadOnly();
				if (_validatedMachine != value)
				{
					_validatedMachine = value;
					OnChanged("ValidatedMachine");
				}
			}
		}
		private string _validatedMachine;

		#endregion

		#region Methods

		protected internal override void MakeReadOnly()
		{
			base.MakeReadOnly();

			// Also freezes the address list, so servers cannot be added once the limit is
			// read-only.
			_servers.MakeReadOnly();
		}

		public ValidationResult ValidateAtServer(SecureLicenseContext context, bool reportError)
		{
			return ValidateAtServerInternal(context, reportError, null);
		}

		public AsyncValidationRequest ValidateAtServerAsync(SecureLicenseContext context, bool reportError, EventHandler completedHandler)
		{
			// Runs ValidateAtServerInternal through an AsyncValidationRequest; DelayValidate
			// passes RenewFinished as the completion handler to record the renewal time.
			return new AsyncValidationRequest(new AsyncValidationMethod(ValidateAtServerInternal), context, reportError, null, completedHandler);
		}

		/// <summary>
		/// Returns false when renewal fails
		/// </summary>
		public bool RenewPeriod(string machineProfile, IServerRequestContext context)
		{
			// The writable check comes first, so a read-only limit throws even when the limit is
			// not periodic.
			AssertNotReadOnly();
			if (!_isPeriodic || machineProfile == null)
				return false;

			DateTime currentTime = (context == null ? DateTime.UtcNow : context.CurrentDateAndTime);
			// Example: at 10:00 UTC with a length of 24, the period expires at 10:00 UTC the next
			// day. DelayValidate later compares this value with context.CurrentDateAndTime.
			this.CachePeriodExpires = currentTime.AddHours(this._cachePeriodLength);
			this.ValidatedMachine = machineProfile;
			return true;
		}

		public bool RenewPeriod(string machineProfile)
		{
			return RenewPeriod(machineProfile, null);
		}

		protected internal override ValidationResult DelayValidate(SecureLicenseContext context)
		{
			bool tryValidate = true;
			bool granted = false;

			// A repeat call in the same context reuses the first outcome. It is Valid when the
			// state is Verified or when sub-limits exist for the current state, and Invalid
			// otherwise.
			if (context.Items[this.UniqueId + ".Tried"] != null && _state != null)
			{
				if (_state != ValidationStateIds.Verified && !Limits.HasStateLimits(_state))
					return ValidationResult.Invalid;
				else return ValidationResult.Valid;
			}
			// The marker is set before any server call, so later calls in this context take the
			// shortcut above.
			context.Items[this.UniqueId + ".Tried"] = this;

			// Pessimistic default; a successful server check or a cache hit upgrades it to
			// Verified, and ValidateAtServerInternal may set Denied or Disconnected.
			_state = ValidationStateIds.Denied;

			if (!_isPeriodic)
			{
				// Non-periodic limits always contact the servers. Retry and Invalid are passed
				// back unchanged, and state sub-limits are not consulted to rescue an Invalid
				// result on this path.
				ValidationResult result = DoValidateAtServer(context);
				if (result == ValidationResult.Valid && Limits.HasStateLimits(_state))
					return ValidationResult.Valid;

				return result;
			}

			// A cache hit needs a stored machine profile, an unexpired period and a matching
			// profile hash, where a compare result of 0 means equal.
			if (_validatedMachine != null && _cachePeriodExpires > context.CurrentDateAndTime)
			{
				// 0 is equal
				if (MachineProfile.CompareHash(_validatedMachine, MachineProfile.Profile, false) == 0)
				{
					tryValidate = false;
					granted = true;
					_state = ValidationStateIds.Verified;
				}
			}

			if (tryValidate)
			{
				ValidationResult result = DoValidateAtServer(context);
				// Retry is returned before the state-limit check below, so the caller can retry
				// with another license.
				if (result == ValidationResult.Retry)
					return result;

				granted = (result == ValidationResult.Valid);
			}
			else
			{
				// Normally we'll have reached the cache expiration time before we ever request the limit again.
				// But in case we request it while still in the cache period
				// make sure we call the server only once per day and it's not already in process
				object lastCheck = GetPersistentData("LastAutoCheck", null, PersistentDataLocationType.SharedOrUser);
				// LastAutoCheck holds local ticks written by RenewFinished. Example: last check
				// yesterday at 23:00 and now 08:00 today, so the dates differ and a renewal
				// starts.
				if (lastCheck == null || new DateTime((long)lastCheck).Date < DateTime.Now.Date)
				{
					// The runtime flag marks a renewal as started, so repeated calls in the same
					// runtime do not start a second one.
					if (License.RuntimeState[UniqueId + "AutoRenew"] == null)
					{
						License.RuntimeState[UniqueId + "AutoRenew"] = true;
						// Runs with reportError false, so background failures add no errors to the
						// current validation.
						this.ValidateAtServerAsync(context, false, new EventHandler(this.RenewFinished));
					}
				}
			}

			// A failed check can still pass when sub-limits exist for the resulting state, for
			// example a Disconnected substate.
			if (!granted && !Limits.HasStateLimits(_state))
				return ValidationResult.Invalid;

			return ValidationResult.Valid;
		}
		protected override ValidationResult DelayGranted(SecureLicenseContext context)
		{
			// Grant evaluation is identical to DelayValidate; any non-Valid result is returned as
			// is.
			ValidationResult result = DelayValidate(context);
			if (result != ValidationResult.Valid)
				return result;

			return ValidationResult.Valid;
		}
		private ValidationResult DoValidateAtServer(SecureLicenseContext context)
		{
			// Always reports errors. Only Valid promotes _state to Verified; otherwise the state
			// left by ValidateAtServerInternal stands, or Denied from DelayValidate when no server
			// is defined.
			ValidationResult result = this.ValidateAtServer(context, true);

			if (result == ValidationResult.Retry)
				return result;
			if (result == ValidationResult.Valid)
				_state = ValidationStateIds.Verified;

			return result;
		}

		#endregion

		#region IXmlSerializable Members

		protected override bool ReadFromXml(XmlReader reader)
		{
			if (!base.ReadFromXml(reader))
				return false;

			// Reset
			_servers.Clear();

			// Missing attributes reset to their defaults, so reading into an existing instance
			// does not keep old values.
			string attrValue = reader.GetAttribute("allowedFailures");
			if (attrValue != null)
				_allowedFailures = Toolbox.FastParseInt32(attrValue);
			else
				_allowedFailures = 0;

			attrValue = reader.GetAttribute("serverRetries");
			if (attrValue != null)
				_serverRetries = Toolbox.FastParseInt32(attrValue);
			else
				_serverRetries = 0;

			// Only the literal "true" enables periodic mode. The cache attributes are read only in
			// that case; otherwise the current values are kept.
			_isPeriodic = reader.GetAttribute("isPeriodic") == "true";
			if (_isPeriodic)
			{
				attrValue = reader.GetAttribute("cachePeriodLength");
				if (attrValue != null)
					_cachePeriodLength = Toolbox.FastParseInt32(attrValue);
				else
					_cachePeriodLength = 24;

				attrValue = reader.GetAttribute("cachePeriodExpires");
				if (attrValue != null)
					_cachePeriodExpires = Toolbox.FastParseSortableDate(attrValue);
				else
					_cachePeriodExpires = DateTime.MinValue;

				_validatedMachine = reader.GetAttribute("validatedMachine");
			}


			// An empty element has no servers or child limits; Read moves past it.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}

			// This will prevent verifying values when adding the server to the list
			_servers.VerifyValues = false;

			// Reads Server elements, whose address attribute is required or the read fails, and
			// Limit children. Any other element is skipped, and the first non-start node is
			// consumed and ends the loop.
			reader.Read();
			#region While loop
			while (!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					switch (reader.Name)
					{
						case "Server":
							attrValue = reader.GetAttribute("address");
							if (attrValue == null)
								return false;
							_servers.Add(Toolbox.XmlDecode(attrValue));
							reader.Read();
							continue;

						case "Limit":
							if (!ReadChildLimit(reader))
								return false;
							continue;

						default:
							reader.Skip();
							continue;
					}
				}
				else
				{
					reader.Read();
					break;
				}
			}
			#endregion

			// Re-enables value checking for addresses added after loading.
			_servers.VerifyValues = true;

			return true;
		}

		protected override bool WriteToXml(XmlWriter writer, LicenseSaveType signing)
		{
			// Only non-default values are written, matching the defaults in ReadFromXml. All
			// attributes must be written before the Server child elements.
			base.WriteToXml(writer, signing);

			if (_allowedFailures != 0)
				writer.WriteAttributeString("allowedFailures", _allowedFailures.ToString());

			if (_isPeriodic)
			{
				writer.WriteAttributeString("isPeriodic", "true");
				if (_cachePeriodLength != 24)
					writer.WriteAttributeString("cachePeriodLength", _cachePeriodLength.ToString());
				if (_validatedMachine != null)
					writer.WriteAttributeString("validatedMachine", _validatedMachine);
				if (_cachePeriodExpires != DateTime.MinValue)
					writer.WriteAttributeString("cachePeriodExpires", Toolbox.FormatSortableDate(_cachePeriodExpires));
			}

			// Only positive retry counts are written; ReadFromXml treats a missing attribute as 0.
			if (_serverRetries > 0)
				writer.WriteAttributeString("serverRetries", this._serverRetries.ToString());

			foreach (string server in _servers)
			{
				writer.WriteStartElement("Server");
				writer.WriteAttributeString("address", Toolbox.XmlEncode(server));
				writer.WriteEndElement();
			}
			return true;
		}

		#endregion

		#region Events

		private void _addresses_Changed(object sender, CollectionEventArgs e)
		{
			this.OnCollectionChanged(sender, "Servers", e);
		}

		#endregion

		private void RenewFinished(object sender, EventArgs e)
		{
			// Stores local-time ticks, which DelayValidate compares by date against DateTime.Now.
			this.SetPersistentData("LastAutoCheck", DateTime.Now.Ticks);
		}

		/// <summary>
		/// Tries each address in list order, and the first successful response ends the loop. A
		/// response without CopyLicense means valid. A copy that contains this limit has its cache
		/// fields and signature adopted, and any other copy triggers a retry with that license.
		/// </summary>
		private ValidationResult ValidateAtServerInternal(SecureLicenseContext context, bool reportError, object[] args)
		{
			bool denied;
			bool offlineGrant;
			bool invalidGrant;
			SecureLicenseException seError;
			ValidationResult result;

			ValidationRecord validateRecord = new ValidationRecord("E_CannotValidateAtServer", this, null, ErrorSeverity.Normal);
			// With no servers, the method returns Invalid without reporting the record or changing
			// _state.
			if (_servers.Count == 0)
			{
				validateRecord.SubRecords.Add("E_NoServersDefined", this, null, ErrorSeverity.Low);
				return ValidationResult.Invalid;
			}

			try
			{
				denied = false;
				foreach (string address in _servers)
				{
					ServerResult sResponse = context.CallServer("VALIDATE", address, this, null, null, false);
					if (sResponse.Success)
					{
						if (sResponse.Retry)
							return ValidationResult.Retry;

						if (sResponse.CopyLicense == null)
							return ValidationResult.Valid;

						LicenseServerLimit otherLimit = sResponse.CopyLicense.Limits.FindLimitById(this.LimitId) as LicenseServerLimit;
						if (otherLimit != null)
						{
							// The shared async lock guards the field and signature updates, since
							// this method also runs through ValidateAtServerAsync.
							lock (SecureLicenseManager.AsyncLock)
							{
								this._cachePeriodExpires = otherLimit._cachePeriodExpires;
								this._validatedMachine = otherLimit._validatedMachine;
								License.Signature = sResponse.CopyLicense.Signature;
								// If the adopted signature does not verify against this license,
								// the method retries with the returned copy instead.
								if (context.VerifySignature(License) != VerifySignatureResult.Valid)
									return context.RetryWith(sResponse.CopyLicense.LicenseFile, sResponse.CopyLicense.LicenseId);
							}

							return ValidationResult.Valid;
						}
						else
						{
							return context.RetryWith(sResponse.CopyLicense.LicenseFile, sResponse.CopyLicense.LicenseId);
						}
					}
					else
					{
						// Classifies the failure. A simulated offline error or an inner
						// WebException counts as offline. An inner SoapException, or a
						// SecureLicenseException without an inner exception, counts as denial.
						// Offline wins when both apply.
						offlineGrant = false;
						invalidGrant = false;
						seError = sResponse.Exception as SecureLicenseException;
						if (sResponse.Exception != null)
						{
							if (seError != null && seError.ErrorId == "E_SimulateOffline")
								offlineGrant = true;
							else
							{
								// We got an error, but it's not important
								// Just try the next server

								// We're offline to a server if
								//	the underlying web service exception is a web exception, 
								if (sResponse.Exception.InnerException is System.Net.WebException)
									offlineGrant = true;
								// or it's a soap exception
								// or we have a legacy SecureLicenseException that didn't have an inner exception
								if (sResponse.Exception.InnerException is SoapException || sResponse.Exception is SecureLicenseException && sResponse.Exception.InnerException == null)
									invalidGrant = true;
							}
						}
						if (!offlineGrant)
							if (invalidGrant)
							{
								// The flag is never cleared in the loop, so a single denying
								// server makes the final state Denied even if the others were only
								// offline.
								denied = true;
							}

						if (reportError)
						{
							// Outside developer mode, license errors are reported by id only; any
							// other exception, or developer mode, attaches the full exception.
							if (seError == null || context.RequestInfo.DeveloperMode)
								validateRecord.SubRecords.Add("E_UnexpectedErrorFromServer", this, sResponse.Exception, ErrorSeverity.High, address);
							else
								validateRecord.SubRecords.Add(seError.ErrorId, this, null, ErrorSeverity.High, address);
						}
					}
				}

				// One last chance, log if wanted
				if (reportError)
				{
					context.ReportError(validateRecord);
				}

				// Reached only when every server failed. Example: server A throws a WebException
				// and server B a SoapException, giving Denied; two WebExceptions give
				// Disconnected.
				_state = denied ? ValidationStateIds.Denied : ValidationStateIds.Disconnected;
				result = ValidationResult.Invalid;
			}
			catch (ThreadAbortException abortExc)
			{
				// The state is left unchanged here; the runtime re-raises ThreadAbortException at
				// the end of the catch block unless the abort is reset.
				validateRecord.SubRecords.Add("E_AbortedByUser", this, abortExc, ErrorSeverity.Low);
				result = ValidationResult.Invalid;
			}

			return result;
		}
	}
}
