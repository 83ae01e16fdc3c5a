using System;
using System.Runtime.Serialization;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Represents errors occurring while validating assigned <see cref="CodeTemplateProperty"/> values during the enumeration phase.
    /// </summary>
    /// <remarks> 
    /// This exception is raised when values assigned to properties of <see cref="CodeTemplate"/> do not
    /// match the restrictions defined in corresponding <see cref="T:CodeTemplatePropertyAttribute"/> instances, if available.
    /// </remarks>
    [Serializable]
    public class CodeTemplateValidationException : Exception
    {
        /// <summary>
        /// Joins every error message in collection order, each preceded by one space. For example,
        /// errors "A" and "B" give "Template is not valid. A B". An empty collection yields only
        /// the lead sentence, and a null one throws before the base constructor runs.
        /// </summary>
        private static string GenerateMessage(ValidationErrorCollection validationErrorCollection)
        {
            string message = "Template is not valid.";
            for (int i = 0; i < validationErrorCollection.Count; i++)
                message = message + " " + validationErrorCollection[i].Message;
            return message;
        }
        
        private readonly ValidationErrorCollection _validationErrors;
        
        public CodeTemplateValidationException(ValidationErrorCollection errors) : base(GenerateMessage(errors))
        {
            _validationErrors = errors;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CodeTemplateValidationException"/> class with serialized data.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        protected CodeTemplateValidationException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            // The key must match the one written in GetObjectData. The "as" cast yields null
            // instead of throwing if the stored value has another type.
            _validationErrors = info.GetValue("_validationErrors", typeof(ValidationErrorCollection)) as ValidationErrorCollection;
        }

        /// <summary>
        /// Sets the <see cref="SerializationInfo"/> with information about the exception.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
        /// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Stored under the key the serialization constructor reads, so ValidationErrors
            // survives serialization. The collection's own type must be serializable for this to
            // succeed.
            info.AddValue("_validationErrors", _validationErrors);
            base.GetObjectData(info, context);
        }

        public ValidationErrorCollection ValidationErrors
        {
            get { return _validationErrors; }
        }
    }
}
