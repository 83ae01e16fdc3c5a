/*
 * A license limit that marks a license as invalid. Unless DontReport is set, validation reports
 * the "license marked invalid" error through the session, with the stored message or a default
 * resource text; with DontReport set it returns Failure and reports nothing. Both properties can
 * change only while the limit is unlocked, and they raise a change notification only when the
 * value actually differs. The message and flag round-trip through XML attributes.
 */
namespace App.Imaging
{
	using CodeSmith.Engine.Licensing;

	internal class InvalidLimit : Limit
	{
		private string _message;
		private bool _dontReport;

		public override string Description
		{
			get { return ResourceStrings.GetString("M_InvalidLimitDescription", new object[0]); }
		}

		public string Message
		{
			get { return _message; }
			set
			{
				EnsureUnlocked();

				// The equality check means that assigning the same value raises no notification.
				if (_message == value) return;

				_message = value;
				OnPropertyValueChanged("Message");
			}
		}

		public override string Name
		{
			get { return "Invalid"; }
		}

		public bool DontReport
		{
			get { return _dontReport; }
			set
			{
				EnsureUnlocked();

				if (_dontReport == value) return;

				_dontReport = value;
				OnPropertyValueChanged("DontReport");
			}
		}

		public override ValidationResult Validate(LicenseSession context)
		{
			// A limit flagged this way fails quietly, so no error text reaches the session.
			if (_dontReport)
				return ValidationResult.Failure;

			// The message is the single format argument. When no message is set, the default
			// resource text takes its place, so a null Message still gives a readable error.
			return context.ReportError("E_LicenseMarkedInvalid", this, new object[1]
											{
												_message ?? ResourceStrings.GetString("M_DefaultInvalidLicenseMessage", new object[0])
											});
		}

		/// <summary>
		/// This has the same logic as Validate, so the two stay in step only if both are edited.
		/// </summary>
		public override ValidationResult ValidateCore(LicenseSession context)
		{
			if (_dontReport)
				return ValidationResult.Failure;

			return context.ReportError("E_LicenseMarkedInvalid", this, new object[1]
											{
												_message ?? ResourceStrings.GetString("M_DefaultInvalidLicenseMessage", new object[0])
											});
		}

		protected override bool WriteLimitXml(System.Xml.XmlWriter xmlWriter, SerializationMode mode)
		{
			// Each attribute is written only when it carries information, and ReadLimitXml treats
			// a missing attribute as null or false.
			if (_message != null)
				xmlWriter.WriteAttributeString("message", _message);
			if (_dontReport)
				xmlWriter.WriteAttributeString("dontReport", "true");
			return true;
		}

		protected override bool ReadLimitXml(System.Xml.XmlReader xmlReader)
		{
			_message = xmlReader.GetAttribute("message");
			// Any value other than exactly "true" reads as false, including a missing attribute or
			// "True". This matches the writer, which emits only "true".
			_dontReport = xmlReader.GetAttribute("dontReport") == "true";
			// The attributes must be read first, while the reader is still on the element, before
			// its content is consumed.
			return ReadLimitContent(xmlReader);
		}
	}
}
