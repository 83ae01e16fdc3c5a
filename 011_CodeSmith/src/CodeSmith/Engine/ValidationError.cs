/*
 * Holds one validation message and the name of the property it concerns. Both are virtual so
 * subclasses can override them.
 */
using System;

namespace CodeSmith.Engine
{
    [Serializable]
    public class ValidationError
    {
        public ValidationError() { }

        /// <summary>
        /// A message-only error gets an empty property name, not null.
        /// </summary>
        public ValidationError(string message)
            : this(message, string.Empty) { }

        /// <summary>
        /// Arguments are stored as given, so null values replace the empty-string defaults.
        /// </summary>
        public ValidationError(string message, string propertyName)
        {
            _message = message;
            _propertyName = propertyName;
        }

        private string _message = string.Empty;
        public virtual string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        private string _propertyName = string.Empty;
        public virtual string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }
    }
}
