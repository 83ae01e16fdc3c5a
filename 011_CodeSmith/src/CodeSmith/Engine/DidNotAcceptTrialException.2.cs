using System;
using System.Runtime.Serialization;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Used when the user does not accept the terms of the trial license.
    /// </summary>
    [Serializable]
    public class DidNotAcceptTrialException : ApplicationException
    {
        #region Fields
        /// <summary>
        /// The text is the same for every instance, including deserialized ones, since this
        /// initializer runs in every constructor.
        /// </summary>
        private string _message = "Did not accept terms of trial.";
        #endregion
		#region Constructors

        public DidNotAcceptTrialException() {}

        protected DidNotAcceptTrialException(SerializationInfo info, StreamingContext context) : base(info, context) {}

		#endregion

		#region Properties

		public override string Message
		{
			get { return _message; }
		}

		#endregion
	}
}
