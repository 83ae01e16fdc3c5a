/*
 * Caps how many distinct ASP.NET sessions may use the licensed component at once. Per-limit state
 * lives in `License.RuntimeState` under "#" plus `UniqueId`, as a `Hashtable` from session ID to
 * last-seen time. A new session is admitted while the count is below `Allowed`. At the cap, one
 * entry whose last-seen time plus `Timeout` seconds has already passed is evicted first. Outside a
 * web session the check passes, except for web controls and web services.
 */
using System;
using System.Collections;
using System.Threading;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using App.Imaging;
using CodeSmith.Engine.Licensing;

namespace CodeSmith.Engine.Licensing
{
	[Serializable]
	internal class SessionsLimit : Limit
	{
		/// <summary>
		/// Defaults of 1 session and 60 seconds match the values `ReadXml` assumes when attributes
		/// are absent, and the values `WriteXmlAttributes` leaves out.
		/// </summary>
		private int _allowed = 1;
		private int _timeout = 60;


		public SessionsLimit()
		{
		}

		public int Allowed
		{
			get { return _allowed; }
			set
			{
				CheckChangeable();
				ArgumentGuard.CheckMinimum(value, 0, "Allowed");

				if (_allowed != value)
				{
					_allowed = value;
					OnPropertyChanged("Allowed");
				}
			}
		}

		public int Timeout
		{
			get { return _timeout; }
			set
			{
				CheckChangeable();
				ArgumentGuard.CheckMinimum(value, 0, "Timeout");

				if (_timeout != value)
				{
					_timeout = value;
					OnPropertyChanged("Timeout");
				}
			}
		}

		public override string Description
		{
			get { return ResourceStrings.GetString("M_SessionsLimitDescription"); }
		}

		public override string Name
		{
			get { return "Sessions"; }
		}

		public override ValidationResult Validate(LicenseSession context)
		{
			if (!CheckSessionLimit(context, true))
				return ValidationResult.Invalidate;

			return base.Validate(context);
		}

		protected bool CheckSessionLimit(LicenseSession context, bool respond)
		{
			HttpContext httpContext = context.GetHttpContext();

            HttpSessionState session = null;
            if (httpContext != null)
                session = httpContext.Session;

			// Without an HTTP context or session there is nothing to count. Only instances that
			// are web controls or web services are then refused, and other callers pass.
			if (httpContext == null || session == null)
			{
				if (context.Instance is System.Web.UI.Control || context.Instance is System.Web.Services.WebService)
				{
					if (respond)
						context.ReportError("E_MissionContextOrSession", this);

					return false;
				}

				return true;
			}

			// The session timeout is in minutes and is converted to seconds here; a 20-minute
			// session gives 1200, which passes when `_timeout` is 60.
			if (session.Timeout * 60 < _timeout)
			{
				if (respond)
					context.ReportError("E_SessionTimeoutTooShort", this, Toolbox.FormatTime(_timeout, 3600L, true));

				return false;
			}

			string sessionKey = "#" + this.UniqueId;
			Hashtable sessions = License.RuntimeState[sessionKey] as Hashtable;

			if (sessions == null)
			{
				sessions = new Hashtable();
				License.RuntimeState[sessionKey] = sessions;
			}

			if (sessions[session.SessionID] == null)
			{
				// At the cap, the first entry whose last-seen time plus `_timeout` seconds is
				// before now is removed. Only that one entry is freed, and the count is tested
				// again.
				if (sessions.Count >= _allowed)
				{
					foreach (string id in sessions.Keys)
					{
						DateTime val = ((DateTime)sessions[id]).AddSeconds(_timeout);

						if (val < context.CurrentDateAndTime)
						{
							// The `break` right after `Remove` stops the enumeration of the
							// `Hashtable` keys before it continues over a table that has just been
							// changed, which would throw.
							sessions.Remove(id);
							break;
						}
					}

					if (sessions.Count >= _allowed)
					{
						if (respond)
							context.ReportError("E_TooManySessions", this);

						return false;
					}
				}

				// A newly admitted session is recorded with the current time as its last-seen
				// time.
				sessions[session.SessionID] = context.CurrentDateAndTime;
			}
			else
			{
				// A known session refreshes its last-seen time, so an active session is never
				// treated as expired.
				session["Ping"] = context.CurrentDateAndTime;
				sessions[session.SessionID] = context.CurrentDateAndTime;
			}

			return true;
		}

		public override LicenseState ValidateDesignTime(LicenseSession context)
		{
            // The design-time check passes `respond` false, so it reports no error.
            if (!CheckSessionLimit(context, false))
                return LicenseState.InvalidCurrent;

			return base.ValidateDesignTime(context);
		}

		public override ValidationResult ValidateRuntime(LicenseSession context)
		{
			if (!CheckSessionLimit(context, true))
				return ValidationResult.Invalidate;

			return base.ValidateRuntime(context);
		}

		protected override bool ReadXml(XmlReader xmlReader)
		{
			string str;

			str = xmlReader.GetAttribute("allowed");

			if (str != null)
				_allowed = Toolbox.ParseInt32(str);
			else
				_allowed = 1;

			str = xmlReader.GetAttribute("timeout");
			if (str != null)
				_timeout = Toolbox.ParseInt32(str);
			else
				_timeout = 60;

			return ReadLimits(xmlReader);
		}
		
		protected override bool WriteXmlAttributes(XmlWriter xmlWriter, SerializationMode schema)
		{
            // Only non-default values are written, and the same defaults are restored on read.
            if (_allowed != 1)
				xmlWriter.WriteAttributeString("allowed", _allowed.ToString());

			if (_timeout != 60)
				xmlWriter.WriteAttributeString("timeout", _timeout.ToString());

			return true;
		}
	}
}
