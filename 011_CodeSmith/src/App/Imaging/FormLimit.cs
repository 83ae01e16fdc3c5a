/*
 * Defines two license limits that plug into a session-based validation pipeline. TrialLimit
 * decides whether to show a trial form from three inputs: its ShouldShowForm option, a
 * session-wide "form already shown" flag, and a machine-scoped ShownOnce developer value. It maps
 * the dialog outcome to a validation result, and otherwise falls back to an expiry check on the
 * base limit's state. TypeLimit passes when the session's licensed type matches an enabled entry
 * in its feature name list. The match can also come from one of that type's base types, or, when
 * enabled, from a distinct type found on the call stack. Every settable property goes through
 * ValidateCanChange and UpdateChange, and both classes round-trip their settings as XML attributes
 * before delegating to the base serializer.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Reflection;
using System.Xml;
using CodeSmith.Engine.Licensing;

namespace App.Imaging
{
	#region Trial

	#region TrialLimit class

	/// <summary>Limits usage by the date.</summary>
	internal class TrialLimit : SuperFormLimit, IExtensionSource
	{
		#region Private & Protected Members

		private string _terms;
		private string _purchaseUrl;
		private string _infoResource;
		private string _bitmapResource;
		private string _logoResource;
		private int _continueDelay;
		private bool _hideExtendButton;
		/// <summary>
		/// Always is also what ReadXml assumes when the attribute is absent and what WriteXml
		/// leaves out, so the three must agree if the default changes.
		/// </summary>
		private ShowFormOption _shouldShowForm = ShowFormOption.Always;
		/// <summary>
		/// These three default to true; ReadXml treats any value other than "false" as true, and
		/// WriteXml writes them only when they are false.
		/// </summary>
		private bool _showOnce = true;
		private bool _dontShowIfFormAlreadyShown = true;
		private bool _showRegisterIfAvailable = true;

		#endregion

		#region Constructors

		public TrialLimit()
		{
		}

		#endregion

		/// <summary>
		/// The key values must equal the literal case labels in CreatePanel, since that switch
		/// compares against strings rather than these constants.
		/// </summary>
		public class PanelKeys
		{
			public const string DefaultPanel = "DEFAULT";
			public const string ExtendPanel = "EXTEND";
		}

		public override string Description
		{
			get { return ResourceStrings.GetString("M_TrialLimitDescription");}
		}

		public override string Name
		{
			get{return "Trial";}
		}

		public bool HideExtendButton
		{
			get{return _hideExtendButton;}
			set
			{
				// Every setter here runs in the same order: ValidateCanChange first, then an early
				// return on an unchanged value, so UpdateChange fires only on a real change.
				ValidateCanChange();

				if(_hideExtendButton == value)
					return;

				_hideExtendButton = value;

				UpdateChange("HideExtendButton");
			}
		}

		public ShowFormOption ShouldShowForm
		{
			get{return _shouldShowForm;}
			set
			{
				ValidateCanChange();

				if(_shouldShowForm == value)
					return;

				_shouldShowForm = value;
				UpdateChange("ShouldShowForm");
			}
		}

		public bool ShowOnce
		{
			get{return _showOnce;}
			set
			{
				ValidateCanChange();

				if(_showOnce == value)
					return;

				_showOnce = value;

				UpdateChange("ShowOnce");
			}
		}

		public bool ShowRegisterIfAvailable
		{
			get{return _showRegisterIfAvailable;}
			set
			{
				ValidateCanChange();

				if(_showRegisterIfAvailable == value)
					return;

				_showRegisterIfAvailable = value;

				UpdateChange("ShowRegisterIfAvailable");
			}
		}

		public string Terms
		{
			get{return _terms;}
			set
			{
				ValidateCanChange();

				if(_terms == value)
					return;

				_terms = value;

				UpdateChange("Terms");
			}
		}

		public int ContinueDelay
		{
			get{return _continueDelay;}
			set
			{
				ValidateCanChange();
				// Zero, the default, disables the delay and is omitted from XML; negatives are
				// rejected here.
				ArgumentGuard.GreaterThanOrEqual(value, 0, "ContinueDelay");

				if(_continueDelay == value)
					return;

				_continueDelay = value;

				UpdateChange("ContinueDelay");
			}
		}

		public string PurchaseUrl
		{
			get{return _purchaseUrl;}
			set
			{
				ValidateCanChange();

				if (_purchaseUrl == value)
					return;

				// The resource name is checked only after the equality test, so reassigning the
				// current value skips validation.
				AddressValidator.ValidateResourceName(value, true);
				_purchaseUrl = value;

				UpdateChange("PurchaseUrl");
			}
		}

		public string InfoResource
		{
			get{return _infoResource;}
			set
			{
				ValidateCanChange();

				if (_infoResource == value)
					return;

				AddressValidator.ValidateResourceName(value, true);
				_infoResource = value;

				UpdateChange("InfoResource");
			}
		}

		public string BitmapResource
		{
			get{return _bitmapResource;}
			set
			{
				ValidateCanChange();

				if (_bitmapResource == value)
					return;

				AddressValidator.ValidateResourceName(value, true);
				_bitmapResource = value;

				UpdateChange("BitmapResource");
			}
		}

		public string LogoResource
		{
			get{return _logoResource;}
			set
			{
				ValidateCanChange();

				if (_logoResource == value)
					return;

				AddressValidator.ValidateResourceName(value, true);
				_logoResource = value;

				UpdateChange("LogoResource");
			}
		}

		public bool DontShowIfFormAlreadyShown
		{
			get{return _dontShowIfFormAlreadyShown;}
			set
			{
				ValidateCanChange();

				if(_dontShowIfFormAlreadyShown == value)
					return;

				_dontShowIfFormAlreadyShown = value;

				UpdateChange("DontShowIfFormAlreadyShown");
			}
		}

		public override bool IsGui
		{
			get
            {
                return true;    // trial form always gui
            }
		}

		/// <summary>
		/// Validate the trial, like checks to see if the trial is still valid.
		/// </summary>
		/// <param name="toolbox">License session.</param>
		public override ValidationResult Validate(LicenseSession toolbox)
		{
			// The finally block runs on every return path and on exceptions. Whenever this limit's
			// form was shown, it records ShownOnce at machine scope, which ShouldDisplay later
			// reads for FirstTimeAndExpires.
			try
			{
				// Both this limit's own display decision and the session's ability to show Windows
				// Forms must hold; otherwise control falls through to the plain expiry check
				// below.
				if (CanShowForm(toolbox) && toolbox.CanShowWindowsForm)
				{
					switch(ShowForm(toolbox, PanelKeys.DefaultPanel))
					{
                        // A continue from the dialog still runs base validation, so the base
                        // limit's own checks are not bypassed.
                        case DialogOutcome.Continue2:
							// TrialLimit successfully resolved
							toolbox.CanSkipFailureReport = true;
							return base.Validate(toolbox);
                        case DialogOutcome.Extended:
							// if the license was extended, no need to check anymore
							return ValidationResult.Success;
                        case DialogOutcome.Cancel:
						case DialogOutcome.Declined:
							// did not accept trial
							toolbox.CanSkipFailureReport = true;
							return toolbox.ReportError("E_DidNotAcceptTrial", this);
					}
				}
				
				// Reached when no form was shown or the dialog returned an outcome not handled by
				// the switch. An inactive trial returns Failure directly rather than the result of
				// ReportError.
				if(!IsTrialActive(toolbox))
				{
					toolbox.ReportError("E_TrialExpired", this);
					return ValidationResult.Failure; // return failure
				}
					
				return base.Validate(toolbox);
			}
			finally
			{
				// mark that the trial form has been shown
				if (this.FormShown)
					SetDeveloperData("ShownOnce", true, StorageScope.Machine);
			}
		}

		/// <summary>
		/// Remaps the reported state to steer when the form appears. Never passes the base state
		/// through, and Always reports Expired regardless. AfterExpires reports Expired for any
		/// non-Valid state, while BeforeExpires reports Expired only while the base state is Valid.
		/// Other options pass the base state through. Example: with BeforeExpires and a valid trial
		/// this returns Expired, yet IsTrialActive still sees the trial as active.
		/// </summary>
		public override LicenseState GetLicenseState(LicenseSession toolbox)
		{
			if (_shouldShowForm == ShowFormOption.Never)
				return base.GetLicenseState(toolbox);

			if (_shouldShowForm == ShowFormOption.Always)
				return LicenseState.Expired;

			LicenseState state = base.GetLicenseState(toolbox);

			if (state != LicenseState.Valid)
			{
				if (_shouldShowForm == ShowFormOption.AfterExpires)
					return LicenseState.Expired;

				return state;
			}

			if (_shouldShowForm == ShowFormOption.BeforeExpires)
				return LicenseState.Expired;

			return state;
		}

		/// <summary>
		/// Calls base.GetLicenseState explicitly to avoid the override above; any state other than
		/// Invalid or Expired counts as active.
		/// </summary>
		public bool IsTrialActive(LicenseSession toolbox)
		{
			LicenseState state = base.GetLicenseState(toolbox);

			return state != LicenseState.Invalid && state != LicenseState.Expired;
		}

		/// <summary>
		/// Checks run in a fixed order, and the first one that decides wins: Never, then the
		/// session-wide shown flag, then the per-option rules, then trial activity.
		/// </summary>
		protected override bool ShouldDisplay(LicenseSession toolbox)
		{
			if(_shouldShowForm == ShowFormOption.Never)
				return false;

			// HasFormBeenShown belongs to the whole session, unlike this.FormShown, so a form
			// shown by another limit also suppresses this one.
			if (_dontShowIfFormAlreadyShown && toolbox.HasFormBeenShown)
			{
				toolbox.CanSkipFailureReport = true;
				return false;
			}

			switch (_shouldShowForm)
			{
				case ShowFormOption.Always:
					// With ShowOnce, Always displays only until this limit's own form has been
					// shown.
					if (!_showOnce)
						return true;

					return !this.FormShown;

				case ShowFormOption.FirstTimeAndExpires:
					// The value is written by Validate's finally block; on a machine where it was
					// never stored it reads as false and the form is shown.
					if (!(bool)GetDeveloperData("ShownOnce", false, StorageScope.Machine))
						return true;

					// After the first showing, FirstTimeAndExpires falls through and displays
					// again only once the trial is no longer active.
					break;
			}

			// Always never reaches this point because both of its branches return; an active trial
			// displays only for BeforeExpires.
			if(IsTrialActive(toolbox))
				return _shouldShowForm == ShowFormOption.BeforeExpires;

			return _shouldShowForm == ShowFormOption.AfterExpires || _shouldShowForm == ShowFormOption.FirstTimeAndExpires;
		}

		/// <summary>
		/// Built-in panels are used only when no custom form is registered under formName, and a
		/// null name is treated like DEFAULT. The EXTEND panel receives whether the trial has
		/// stopped being active, plus the limit that Limits.GetLimit returns for IExtendable.
		/// Unknown names, and any name that has a custom form, go to the base.
		/// </summary>
		protected override SuperFormPanel CreatePanel(string formName, LicenseSession toolbox)
		{
			if (CustomForms[formName] == null)
			{
				switch(formName)
				{
					case "DEFAULT":
					case null:
						return new TrialPanel(this);
					case "EXTEND":
						return new ExtensionPanel(!IsTrialActive(toolbox), Limits.GetLimit(typeof(IExtendable), true));
				}
			}

			return base.CreatePanel(formName, toolbox);
		}

		#region Serialization

		/// <summary>
		/// Every field is reassigned, so an absent attribute restores the default instead of
		/// keeping a previous value. Base attributes are read next, then the form elements, and a
		/// failure in either returns false.
		/// </summary>
		protected override bool ReadXml(XmlReader xmlReader)
		{
			// opening tag has already been read in
			
			_terms = xmlReader.GetAttribute("terms");
			_purchaseUrl = xmlReader.GetAttribute("purchaseUrl");
			_infoResource = xmlReader.GetAttribute("infoResource");
			_bitmapResource = xmlReader.GetAttribute("bitmapResource");
			_logoResource = xmlReader.GetAttribute("logoResource");

			string temp = xmlReader.GetAttribute("shouldShowForm");
			if (temp != null)
				_shouldShowForm = (ShowFormOption)Toolbox.ParseInt32(temp);
			else
				_shouldShowForm = ShowFormOption.Always;

			_showOnce = xmlReader.GetAttribute("showOnce") != "false";
			_hideExtendButton = xmlReader.GetAttribute("hideExtendButton") == "true";
			_dontShowIfFormAlreadyShown = xmlReader.GetAttribute("dontShowIfFormAlreadyShown") != "false";
			_showRegisterIfAvailable = xmlReader.GetAttribute("showRegisterIfAvailable") != "false";

			temp = xmlReader.GetAttribute("continueDelay");
			if(temp != null)
				_continueDelay = Toolbox.ParseInt32(temp);
			else
				_continueDelay = 0;

			if (!base.ReadXml(xmlReader))
				return false;

			if (!ReadFormElements(xmlReader))
				return false;

			return true;
		}

		/// <summary>
		/// Each condition here is the inverse of ReadXml's default for that attribute, so a value
		/// equal to its default produces no attribute and still reads back the same.
		/// </summary>
		protected override bool WriteXml(XmlWriter xmlWriter, SerializationMode mode)
		{
			// opening tag has already been written out...
			// NOTE: make sure we write out as little as possible
				
			if(_terms != null)
				xmlWriter.WriteAttributeString("terms", _terms);

			if(_shouldShowForm != ShowFormOption.Always)
				xmlWriter.WriteAttributeString("shouldShowForm", ((int)_shouldShowForm).ToString());

			if(_hideExtendButton)
				xmlWriter.WriteAttributeString("hideExtendButton", "true");

			if(!_showOnce)
				xmlWriter.WriteAttributeString("showOnce", "false");

			if(_purchaseUrl != null)
				xmlWriter.WriteAttributeString("purchaseUrl", _purchaseUrl);
			
			if(_infoResource != null)
				xmlWriter.WriteAttributeString("infoResource", _infoResource);
			
			if(_bitmapResource != null)
				xmlWriter.WriteAttributeString("bitmapResource", _bitmapResource);

			if(_logoResource != null)
				xmlWriter.WriteAttributeString("logoResource", _logoResource);

			if(!_showRegisterIfAvailable)
				xmlWriter.WriteAttributeString("showRegisterIfAvailable", "false");
			
			if(_continueDelay != 0)
				xmlWriter.WriteAttributeString("continueDelay", _continueDelay.ToString());

			if(!_dontShowIfFormAlreadyShown)
				xmlWriter.WriteAttributeString("dontShowIfFormAlreadyShown", "false");

			return base.WriteXml(xmlWriter, mode);
		}
		
		#endregion
	}

	#endregion
	#endregion

	#region FeatureLimit classes

	#region TypeLimit class

	/// <summary>TypeLimit class, validates against a class type.</summary>
	internal class TypeLimit : FeatureLimit
	{
		#region Members

		/// <summary>
		/// When true, IsLicensed also tests each enabled name against distinct types taken from the
		/// session's stack trace.
		/// </summary>
		private bool _checkEntireStack;
		/// <summary>
		/// When true, a type whose assembly has a location that is not strong named is rejected
		/// before any name comparison.
		/// </summary>
		private bool _forceStrongNameVerification;
		
		#endregion

		public override string Description
		{
			get { return ResourceStrings.GetString("M_TypeLimitDescription");}
		}

		public override string Name
		{
			get{return "Type";}
		}

		public bool CheckEntireStack
		{
			get{return _checkEntireStack;}
			set
			{
				ValidateCanChange();
				if(_checkEntireStack == value)
					return;
				
				_checkEntireStack = value;
				UpdateChange("CheckEntireStack");
			}
		}

		public bool ForceStrongNameVerification
		{
			get{return _forceStrongNameVerification;}
			set
			{
				ValidateCanChange();
				if(_forceStrongNameVerification == value)
					return;

				_forceStrongNameVerification = value;
				UpdateChange("ForceStrongNameVerification");
			}
		}

		/// <summary>
		/// Based on the last custom name index: -1 gives null, 0 gives a short type name, and
		/// anything higher gives a count. Example: for "My.Ns.Widget, MyAsm, Version=1.0" the first
		/// comma is at 12 and the last dot before it is at 5. Substring(6, 6) then yields "Widget".
		/// If the last index is 1, the result is "2 types".
		/// </summary>
		public override string SummaryText
		{
			get
			{
				int index = this.Names.FindLastCustomIndex();
				if(index == -1) return null;

				if(index == 0)
				{
					string namesText = this.Names[index];
					int assemblyIndex = namesText.IndexOf(',');
					
					int tempIndex;
					
					// typenames can have a comma in them, so if it has a comma...
					// find the FIRST index of "," since version info follows after that, which
					// we do not want to be part of the summary text
					if(assemblyIndex == -1)
					{
						assemblyIndex = namesText.Length;
						tempIndex = namesText.LastIndexOf('.');
					}
					else
					{
						// find last index of "." in just the type portion of the full assembly type name
						// now from our string, get truncated result from last index of "."
						tempIndex = namesText.LastIndexOf('.', assemblyIndex);
					}

					return tempIndex == -1 ? namesText : namesText.Substring(tempIndex + 1, assemblyIndex - tempIndex - 1);
				}
				return String.Format("{0} types", index + 1);
			}
		}

		protected override FeatureNamesCollection CreateFeatureNames()
		{
			return new FeatureNamesCollection(31, "Type");
		}

		/// <summary>
		/// Called by Validate()
		/// </summary>
		/// <param name="toolbox">License session</param>
		/// <param name="showMessage">Shows warning message.</param>
		protected override bool IsLicensed(LicenseSession toolbox, bool showMessage)
		{
			// The licensed type and its base chain are tried for each enabled name before any
			// stack types; the first match returns true.
			for (int i = 0; i < this.Names.Count; i++)
			{
				// Name i is enabled only when bit i of Features is set; for example, Features = 5
				// enables names 0 and 2.
				if(((int)this.Features & (1 << i)) == 0)
					continue;

				string typeName = this.Names[i];

				// if the name does not contain a "," we will not try to validate
				// the type name against the assembly name
				bool containsAssemblyName = typeName.IndexOf(',') > -1; 

				// The comma flag selects whether the comparison uses assembly-qualified forms or
				// FullName.
				if (ValidateTypeName(typeName, toolbox.LicensedType, toolbox, containsAssemblyName))
					return true;

				// check types found on the call stack
				if (_checkEntireStack)
				{
					// The iterator is lazy, so the stack is walked again for each enabled name.
					foreach(Type stackType in GetCheckableStackTypes(toolbox))
					{
						if(ValidateTypeName(typeName, stackType, toolbox, containsAssemblyName))
							return true;
					}
				}
			}
			
			if(showMessage)
				toolbox.ReportError("E_NoComponentInLicense", this, toolbox.LicensedType);
			
			return false;
		}

		/// <summary>
		/// Lazily yields the declaring types of stack frame methods. It skips frames with no method
		/// or no declaring type, and types from the assembly that holds object. Duplicates are
		/// filtered by assembly-qualified name, so each type is yielded at most once per
		/// enumeration.
		/// </summary>
		private IEnumerable<Type> GetCheckableStackTypes(LicenseSession toolbox)
		{
            StackTrace stackTrace = toolbox.StackTrace;
            List<string> originalAssemblies = new List<string>();

            for(int frameIndex = 0; frameIndex < stackTrace.FrameCount; frameIndex++)
            {
                StackFrame stackFrame = stackTrace.GetFrame(frameIndex);

                MethodBase stackMethod = stackFrame .GetMethod();

                if (stackMethod != null)
                {
                    Type enclosingType = stackMethod.DeclaringType;

                    if ((enclosingType != null) &&
                        (enclosingType.Assembly != null) &&
                        (enclosingType.Assembly != (typeof(object).Assembly)))
                    {
                        string key = enclosingType.AssemblyQualifiedName;
                        if (originalAssemblies.Contains(key))
                            continue;				// already done

                        originalAssemblies.Add(key);
                        yield return enclosingType;
                    }
                }
            }
		}

		/// <summary>
		/// A leading '!' strips the prefix and matches the exact type only. Without it, the type
		/// and every ancestor up to object are tried, so "My.Base" also licenses subclasses,
		/// whereas "!My.Base" matches only My.Base itself.
		/// </summary>
		private bool ValidateTypeName(string typeName, Type type, LicenseSession toolbox, bool namesContainsAssemblyName)
		{
			if (typeName.StartsWith("!"))
			{
				if (ValidateTypeNameNoRecursion(typeName.Substring(1), type, namesContainsAssemblyName))
					return true;
			}
			else
			{
				for (Type t = type; t != null; t = t.BaseType)
				{
					if (ValidateTypeNameNoRecursion(typeName, t, namesContainsAssemblyName))
						return true;
				}
			}

			return false;
		}

		private bool ValidateTypeNameNoRecursion(string typeName, Type type, bool namesContainsAssemblyName)
		{
			// do not load assembly if should not trust it.
			if(_forceStrongNameVerification)
			{
				// Assemblies with a null Location skip the strong-name test.
				if(type.Assembly.Location != null && !ArgumentGuard.IsStrongNamed(type.Assembly.Location))
					return false;
			}

			if(namesContainsAssemblyName)
			{
				// Both the runtime AssemblyQualifiedName and AssemblyHelper's qualified form are
				// accepted, so either spelling in the names list matches.
				if(type.AssemblyQualifiedName == typeName || AssemblyHelper.GetQualifiedName(type) == typeName)
					return true;
			}
			else if(type.FullName == typeName)
			{
				return true;
			} 

			return false;
		}

		#region Serialization

		/// <summary>
		/// Flags are written only when true, matching ReadXml, which reads a missing attribute as
		/// false.
		/// </summary>
		protected override bool WriteXml(XmlWriter xmlWriter, SerializationMode mode)
		{
			if(_checkEntireStack)
				xmlWriter.WriteAttributeString("checkEntireStack", "true");

			if(_forceStrongNameVerification)
				xmlWriter.WriteAttributeString("forceStrongNameVerification", "true");

			return base.WriteXml(xmlWriter, mode);
		}

		protected override bool ReadXml(XmlReader xmlReader)
		{
			_checkEntireStack = xmlReader.GetAttribute("checkEntireStack") == "true";
			_forceStrongNameVerification = xmlReader.GetAttribute("forceStrongNameVerification") == "true";

			return base.ReadXml(xmlReader);
		}

		#endregion
	}

	#endregion
	#endregion
}
