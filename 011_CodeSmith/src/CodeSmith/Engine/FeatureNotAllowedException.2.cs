/*
 * An exception whose Message is either a caller-supplied text or a template. The template is
 * filled with the feature, the required edition and the current license name from
 * CodeSmithLicense.LicenseName.
 */
using System;
using System.Runtime.Serialization;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Used when a feature is used that is not availble for the licensed version.
	/// </summary>
	[Serializable]
	public class FeatureNotAllowedException : ApplicationException
	{
        #region Fields

        /// <summary>
        /// The placeholders hold, in order, the feature name, the required edition and the current
        /// license name.
        /// </summary>
        public const string FeatureNotAllowedMessage = "The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.vendor.example/ or contact sales@vendor.example.";
		private readonly string _message = "The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.vendor.example/ or contact sales@vendor.example.";

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves the template unformatted, so Message shows its raw placeholders.
		/// </summary>
		public FeatureNotAllowedException() {}

		public FeatureNotAllowedException(string message)
		{
			_message = message;
		}

		public FeatureNotAllowedException(string feature, string requiredVersion)
		{
			// Reading LicenseName may trigger license validation if the license state isn't cached
			// yet.
			_message = string.Format(_message, feature, requiredVersion, CodeSmithLicense.LicenseName);
		}

		/// <summary>
		/// The Message override ignores base state, so after deserialization Message returns the
		/// unformatted template.
		/// </summary>
		protected FeatureNotAllowedException(SerializationInfo info, StreamingContext context) : base(info, context) {}

		#endregion

		#region Properties

		public override string Message
		{
			get { return _message; }
		}

		#endregion
	}
}
