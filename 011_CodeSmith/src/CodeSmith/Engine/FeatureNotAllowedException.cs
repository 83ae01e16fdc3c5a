/*
 * Defines two serializable licensing exceptions whose Message property returns text held in the
 * class, not the base exception's message. FeatureNotAllowedException fills a format template with
 * the feature, the required edition and the current license name, while InvalidPublisherException
 * always reports one fixed sentence.
 */
using System;
using System.Runtime.Serialization;

namespace CodeSmith.Engine
{
	[Serializable]
    public class FeatureNotAllowedException : ApplicationException
    {
        /// <summary>
        /// Leaves the template unformatted, so the message still shows its {0}, {1} and {2}
        /// placeholders.
        /// </summary>
        public FeatureNotAllowedException() { }

        public FeatureNotAllowedException(string message)
		{
			// The given text is used as is, not as a template.
			_message = message;
		}

        public FeatureNotAllowedException(string feature, string requiredVersion)
        {
			// The field initializer has already put the template into _message before this body
			// runs. For example, feature "X" with version "Professional" yields "... (X) requires
			// a Generator Professional license ...".
			_message = String.Format(_message, feature, requiredVersion, CodeSmithLicense.LicenseName);
        }

        protected FeatureNotAllowedException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }


		public const string FeatureNotAllowedMessage = "The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.vendor.example/ or contact sales@vendor.example.";

		private readonly string _message = FeatureNotAllowedMessage;
        public override string Message { get { return _message; } }
    }

	[Serializable]
    public class InvalidPublisherException : ApplicationException
    {
        public InvalidPublisherException() { }

        protected InvalidPublisherException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        private const string MESSAGE = "The Generator API can't be used in custom applications without a Generator Professional or Generator SDK license.";
        public override string Message { get { return MESSAGE; } }
    }
}
