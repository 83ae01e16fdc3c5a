using System;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Represents an outstanding validation error.
    /// </summary>
    [Serializable]
    public class ValidationError
    {
        private string _message = string.Empty;
        private string _propertyName = string.Empty;

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationError"/> class.
        /// </summary>
        public ValidationError() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationError"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        public ValidationError(string message)
            : this(message, string.Empty)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationError"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="propertyName">Name of the property.</param>
        public ValidationError(string message, string propertyName)
        {
            // The values are stored as passed, so a null message or property name is kept as null
            // rather than being replaced by the empty-string defaults.
            _message = message;
            _propertyName = propertyName;
        }

        /// <summary>
        /// Gets or sets the error message passed from the verification.
        /// </summary>
        /// <value>The validation error message.</value>
        public virtual string Message
        {
            get { return _message; }
            set { _message = value; }
        }

        /// <summary>
        /// Gets or sets the name of the property in which the verification failed.
        /// </summary>
        /// <value>The name of the property.</value>
        public virtual string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }
    }
}
