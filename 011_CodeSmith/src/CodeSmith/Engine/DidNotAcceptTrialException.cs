/*
 * Defines a serializable exception whose Message is always the fixed trial-refusal text, whichever
 * constructor created it.
 */
using System;
using System.Runtime.Serialization;

namespace CodeSmith.Engine
{
	[Serializable]
    public class DidNotAcceptTrialException : ApplicationException
    {
        public DidNotAcceptTrialException() { }

        protected DidNotAcceptTrialException(SerializationInfo info, StreamingContext context)
            : base(info, context) { }

        private string _message = "Did not accept terms of trial.";
        /// <summary>
        /// The override ignores the base exception message, so text restored by serialization is
        /// not returned.
        /// </summary>
        public override string Message { get { return _message; } }
    }
}
