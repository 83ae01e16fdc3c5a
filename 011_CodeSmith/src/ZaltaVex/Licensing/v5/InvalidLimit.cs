/*
 * A limit that fails every validation and grant. Unless DontReport is set, the failure is reported
 * with the stored message or a default one; with DontReport it fails without a report. Both
 * settings are kept as XML attributes, and nested limits are read as children.
 */
using System.Xml;

using System.ComponentModel.Design.Serialization;

namespace ZaltaVex.Licensing.v5
{
    internal class InvalidLimit : Limit
    {
        private string _message;
        private bool _dontReport;

        public override string Description
        {
            get
            {
                return SR.GetString("M_InvalidLimitDescription");
            }
        }
    
        public string Message
        {
            get
            {
                return _message;
            }
            set
            {
                this.AssertNotReadOnly();
                if ( _message == value )
                    return;

                _message = value;
                OnChanged("Message");
            }
        }

        public override string Name
        {
            get
            {
                return "Invalid";
            }
        }

        public bool DontReport
        {
            get
            {
                return _dontReport;
            }
            set
            {
                this.AssertNotReadOnly();
                if ( _dontReport == value )
                    return;

                _dontReport = value;
                OnChanged("DontReport");
            }
        }

        #region Validation
        public override ValidationResult Validate(SecureLicenseContext context)
        {
            // With _dontReport set, the result is Invalid without a report; otherwise the result
            // is whatever ReportError returns, using the default message when none is stored.
            if (_dontReport)
                return ValidationResult.Invalid;
            else
                return context.ReportError("E_LicenseMarkedInvalid", this, _message ?? SR.GetString("M_DefaultInvalidLicenseMessage"));
        }

        public override ValidationResult Granted(SecureLicenseContext context)
        {
            if (_dontReport)
                return ValidationResult.Invalid;
            else
                return context.ReportError("E_LicenseMarkedInvalid", this, _message ?? SR.GetString("M_DefaultInvalidLicenseMessage"));
        }
        #endregion

        #region XML
        protected override bool WriteToXml(XmlWriter writer, LicenseSaveType signing)
        {
            if (_message != null)
                writer.WriteAttributeString("message", _message);

            // Written only when true, so a limit read back without the attribute has DontReport
            // false.
            if (_dontReport)
                writer.WriteAttributeString("dontReport", "true");

            return true;
        }

        protected override bool ReadFromXml(XmlReader reader)
        {
            _message  = reader.GetAttribute("message");
            // Only the exact text "true" turns DontReport on; any other value or a missing
            // attribute leaves it off.
            _dontReport = reader.GetAttribute("dontReport") == "true";
            return ReadChildLimits ( reader );
        }
        #endregion

    }
}
