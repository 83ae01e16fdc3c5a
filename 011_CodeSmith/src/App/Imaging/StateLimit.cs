/*
 * Decides whether a parent limit's current state matches a configured list of state names, and
 * validates its own child limits only when it does. The parent is the `Limit` that owns this
 * limit's collection. `MatchesStates` is shared by `Validate` and `ValidateRuntime`, and a
 * mismatch returns `NotHandled` without running the base validation. `WriteXmlAttributes` and
 * `ReadXml` round-trip the state list and the all-must-match flag. In compiled mode, writing also
 * checks each name against the parent's `ValidationStates`.
 */
using System;
using System.Text;
using System.Xml;
using CodeSmith.Engine.Licensing;

namespace App.Imaging
{
	internal class StateLimit : Limit
	{
		/// <summary>
		/// State names to match against the parent's `State`. The list is created once and edited
		/// in place, so the `Changed` subscription made in the constructor stays attached.
		/// </summary>
		private readonly StringCollection _stateNames;
		/// <summary>
		/// When true, a multi-state parent value matches only if every one of its states is listed;
		/// when false, any one listed state is enough.
		/// </summary>
		private bool _allMustMatch;

		public StateLimit()
		{
			_stateNames = new StringCollection();
			// Forwards each collection edit to `ReportChanged` under the property name "States".
			_stateNames.Changed += StateNamesChanged;
		}

		public override string Description
		{
			get { return ResourceStrings.GetString("M_StateLimitDescription"); }
		}

		public override string Name
		{
			get { return "State"; }
		}

		public StringCollection States
		{
			get { return _stateNames; }
		}

		public bool MultiStatesMustAllMatch
		{
			get { return _allMustMatch; }
			set
			{
				CheckChangeable();
				if (_allMustMatch == value) return;

				_allMustMatch = value;
				OnPropertyChanged("MultiStatesMustAllMatch");
			}
		}

		public override string SummaryText
		{
			get
			{
				if (_stateNames.Count == 0)
					return "";

				StringBuilder sb = new StringBuilder();

				// With states A, B and C this builds "A, B or C", or "A, B and C" when all must
				// match; with only A and B it gives "A or B".
				for (int i = 0; i < _stateNames.Count; i++)
				{
					if (sb.Length > 0)
					{
						if (_stateNames.Count > 2 && i != _stateNames.Count - 1)
							sb.Append(", ");
						else if (_allMustMatch)
							sb.Append(" and ");
						else
							sb.Append(" or ");
					}
					sb.Append(_stateNames[i]);
				}

				return sb.ToString();
			}
		}

		protected internal override void OnReset()
		{
			base.OnReset();
			_stateNames.TakeSnapshot();
		}

		public override ValidationResult Validate(LicenseSession context)
		{
			Limit limit = this.ParentCollection.Owner as Limit;
            if (limit == null) return context.ReportError("E_StateParentNotLimit", this);
			if (!MatchesStates(context, limit)) return ValidationResult.NotHandled;
			return base.Validate(context);
		}

		protected bool MatchesStates(LicenseSession context, Limit limit)
		{
			// An exact match on the whole `State` string wins first. A value without ';' that is
			// not listed fails here, and its single entry is never trimmed.
			if (limit.State == null) return false;
			if (_stateNames.Contains(limit.State)) return true;
			string[] currentStates = limit.State.Split(';');
			if (currentStates.Length == 1) return false;

			// Example: `State` "Trial; Expired" with names {Trial}. Without all-must-match, the
			// trimmed "Trial" matches and the result is true; with it, "Expired" is missing and
			// the result is false.
			if (_allMustMatch)
			{
				//all of the specified states are allowed
				foreach (string currentState in currentStates)
					if(!_stateNames.Contains(currentState.Trim()))
						return false;

				return true;
			}

			//one of the specified states are allowed
			foreach (string currentState in currentStates)
				if(_stateNames.Contains(currentState.Trim()))
					return true;

			return false;
		}

		public override ValidationResult ValidateRuntime(LicenseSession context)
		{
			Limit limit = this.ParentCollection.Owner as Limit;
			if (limit == null) return context.ReportError("E_StateParentNotLimit", this);
			if (!MatchesStates(context, limit)) return ValidationResult.NotHandled;
			return base.ValidateRuntime(context);
		}

		protected override bool WriteXmlAttributes(XmlWriter xmlWriter, SerializationMode schema)
		{
			// Compiled output throws `SecureLicenseException` in this order: the parent is not a
			// `Limit`, the parent has no `ValidationStates`, the state list is empty, or a listed
			// state is absent from the parent's states.
			if (schema == SerializationMode.Compiled)
			{
				// make sure all states specified in limit exist 
				Minimum(SecureLicense.RequiredVersion);
				Limit parent = this.ParentCollection.Owner as Limit;

			    if (parent == null)
			        throw new SecureLicenseException("E_StateParentNotLimit");

                if (parent.ValidationStates == null)
					throw new SecureLicenseException("E_LimitDoesNotSupportMultipleStates", parent.Name);

                if (_stateNames.Count == 0)
					throw new SecureLicenseException("E_MissingStates");

				foreach (string state in _stateNames)
					if (!parent.ValidationStates.Contains(state))
						throw new SecureLicenseException("E_UnkownState", parent.Name, state);
			}
			
			// The attribute is written only when true, because `ReadXml` treats a missing
			// attribute as false.
			if (_allMustMatch)
				xmlWriter.WriteAttributeString("multiStatesMustAllMatch", "true");

			_stateNames.WriteXml(xmlWriter, "States", "State", "name");
			
			return true;
		}

		protected override bool ReadXml(XmlReader xmlReader)
		{
			// Cleared first so that reading into an existing instance does not add to the names it
			// already holds.
			_stateNames.Clear();
            // Attributes must be read while the reader is still on the limit's own element, before
            // `Read` moves past it.
            _allMustMatch = xmlReader.GetAttribute("multiStatesMustAllMatch") == "true";

			if (xmlReader.IsEmptyElement)
			{
				// Just getting the attribute
				xmlReader.Read();
				return true;
			}

			xmlReader.Read();

			// Walks the element's content to the end of input, handing "States" to the collection
			// reader and "Limit" to `ReadChildLimit`; unknown elements are skipped whole.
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
					case "States":
						if (!_stateNames.ReadXml(xmlReader, "States", "State", "name", false))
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

		private void StateNamesChanged(object sender, CollectionItemEventArgs e)
		{
			this.ReportChanged(sender, "States", e);
		}

		public override string GetDisplayText(int maxLength)
		{
			string summary = this.SummaryText;
			string title = this.DisplayName;

			// The summary stands in only when no custom title was set, so `DisplayName` still
			// equals `Name`. Example: summary "Trial or Expired" with `maxLength` 10 gives "Trial
			// o..."; when `maxLength` is 3 or less there is no room for the ellipsis, so the text
			// is simply cut.
			if (title == this.Name && summary != null && summary.Length > 0)
			{
				if (summary.Length <= maxLength)
					return summary;

				if (maxLength > 3)
					return summary.Substring(0, maxLength - 3) + "...";

				return summary.Substring(0, maxLength);
			}

			return base.GetDisplayText(maxLength);
		}
	}
}
