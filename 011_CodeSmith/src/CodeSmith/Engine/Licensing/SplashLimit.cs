/*
 * A GUI limit that shows a splash form through the `SuperFormLimit` panel machinery before letting
 * base validation continue. `Validate` shows the form when `VerifyFeaturesNoThrow` succeeds and a
 * Windows form can be shown. It maps the dialog outcome to continue, retry or invalidate.
 * `ShouldShowSplash` suppresses repeats, using `FormShown` for `ShowOnce` and a machine-scoped
 * "SHOWN" runtime value for `ShowFirstTimeOnly`. `CreatePanel` supplies a `SplashPanel` for the
 * default panel.
 */
using System;
using System.Xml;
using App.Imaging;

namespace CodeSmith.Engine.Licensing
{
	[Serializable]
	internal class SplashLimit : SuperFormLimit
	{
		/// <summary>
		/// Defaults to showing once; `ReadXml` keeps true unless the attribute is "false", and
		/// `WriteXmlAttributes` writes only the false case.
		/// </summary>
		private bool _showOnce = true;
		private bool _showFirstTimeOnly;
		private string _splashResource;
		private int _continueDelay;

		public SplashLimit()
		{
		}

		public bool ShowOnce
		{
			get { return _showOnce; }
			set
			{
				CheckChangeable();
				if (_showOnce != value)
				{
					_showOnce = value;
					OnPropertyChanged("ShowOnce");
				}
			}
		}

		/// <summary>
		/// Show only the first time the form is displayed on this computer
		/// </summary>
		public bool ShowFirstTimeOnly
		{
			get { return _showFirstTimeOnly; }
			set
			{
				CheckChangeable();
				if (_showFirstTimeOnly != value)
				{
					_showFirstTimeOnly = value;
					OnPropertyChanged("ShowFirstTimeOnly");
				}
			}
		}

		public string SplashResource
		{
			get { return _splashResource; }
			set
			{
                CheckChangeable();
                if (_splashResource != value)
                {
                    // The new resource is checked by `CheckAssemblyResource` before it is stored,
                    // and only when the value actually changes.
                    AddressValidator.CheckAssemblyResource(value, true);
                    _splashResource = value;
                    OnPropertyChanged("SplashResource");
                }
			}
		}

		public int ContinueDelay
		{
			get { return _continueDelay; }
			set
			{
				CheckChangeable();
				ArgumentGuard.CheckNotBelow(value, 0, "ContinueDelay");
				
				if (_continueDelay != value)
				{
					_continueDelay = value;
					OnPropertyChanged("ContinueDelay");
				}
			}
		}

		public override string Description
		{
			get { return ResourceStrings.GetString("M_SplashLimitDescription"); }
		}

		public override string Name
		{
			get { return "Splash"; }
		}

		public override bool IsGui
		{
			get { return true; }
		}

		public override ValidationResult Validate(LicenseSession context)
		{
			// When `VerifyFeaturesNoThrow` fails, or no Windows form can be shown, no splash
			// appears and validation goes straight to the base.
			if (VerifyFeaturesNoThrow(context))
			{
                if (context.CanShowWindowsForm)
                {
                    // Only `Continue2` lets validation proceed. `Timeout` asks for a retry, and
                    // any other outcome invalidates the license.
                    DialogOutcome result = RepondToFormState(context, "DEFAULT");

				switch (result)
				{
					case DialogOutcome.Continue2:
						// The form was already shown, but now its closed, let the license continue to process
						break;

					case DialogOutcome.Timeout:
						return ValidationResult.Retry;

					default:
						return ValidationResult.Invalidate;
				}

					// Records the showing at machine scope so that `ShouldShowSplash` hides the
					// form on later runs.
					if (_showFirstTimeOnly)
						RuntimeStateSetValue("SHOWN", true, StorageScope.Machine);
			}
			}

			return base.Validate(context);
		}

		protected override bool ShouldShowSplash(LicenseSession context)
		{
			// After one display, either option suppresses further showings; `ShowFirstTimeOnly`
			// also checks the machine-scoped "SHOWN" flag, which defaults to false.
			if (FormShown && (_showOnce || _showFirstTimeOnly))
				return false;

			if (_showFirstTimeOnly && (bool)RuntimeStateGetValue("SHOWN", false, StorageScope.Machine))
				return false;

			return true;
		}

		public override LicenseState ValidateDesignTime(LicenseSession context)
		{
			// At design time, verified features count as valid without showing the form.
			if (VerifyFeaturesNoThrow(context)) return LicenseState.ValidCurrent;
			return base.ValidateDesignTime(context);
		}

		#region read/write methods

		protected override bool ReadXml(XmlReader xmlReader)
		{
			// Fields are set directly, bypassing the setters, so reading runs neither
			// `CheckChangeable` nor the resource check.
			_splashResource = xmlReader.GetAttribute("splashResource");

			string str = xmlReader.GetAttribute("continueDelay");

			if (str != null)
				_continueDelay = Toolbox.ParseInt32(str);
			else
				_continueDelay = 0;

			_showOnce = xmlReader.GetAttribute("showOnce") != "false";

			_showFirstTimeOnly = xmlReader.GetAttribute("showFirstTimeOnly") == "true";

			if (!base.ReadXml(xmlReader))
				return false;

			return ReadLimits(xmlReader);
		}

		protected override bool WriteXmlAttributes(XmlWriter xmlWriter, SerializationMode schema)
		{
			// Only non-default settings are written before the base attributes.
			if (_splashResource != null)
				xmlWriter.WriteAttributeString("splashResource", _splashResource);

			if (_continueDelay > 0)
				xmlWriter.WriteAttributeString("continueDelay", _continueDelay.ToString());

			if (!_showOnce)
				xmlWriter.WriteAttributeString("showOnce", "false");

			if (_showFirstTimeOnly)
				xmlWriter.WriteAttributeString("showFirstTimeOnly", "true");

			return base.WriteXmlAttributes(xmlWriter, schema);
		}
		#endregion

		protected override SuperFormPanel CreatePanel(string panelName, LicenseSession context)
		{
			// The built-in `SplashPanel` is used for the "DEFAULT" or null panel name when no
			// custom form is registered under that name; otherwise the base creates the panel.
			if ((CustomForms[panelName] == null) && (panelName == "DEFAULT" || panelName == null))
			{
				SplashPanel panel = new SplashPanel(this);
				return panel;
			}
			
			return base.CreatePanel(panelName, context);
		}
	}
}
