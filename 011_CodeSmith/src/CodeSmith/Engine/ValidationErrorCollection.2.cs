using System.Collections.Generic;
using System.Text;

namespace CodeSmith.Engine
{
    /// <summary>
    /// Represents a collection of outstanding validation errors.
    /// </summary>
    [System.Serializable]
    public class ValidationErrorCollection : List<ValidationError>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationErrorCollection"/> class.
        /// </summary>
        public ValidationErrorCollection() { }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidationErrorCollection"/> class.
        /// </summary>
        /// <param name="list">The list.</param>
        public ValidationErrorCollection(IEnumerable<ValidationError> list)
            : base(list)
        {
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        public override string ToString()
        {
            // Each message goes on its own line. An empty collection yields an empty string, and a
            // null message adds a blank line.
            var output = new StringBuilder();

            foreach (var validationError in this)
            {
                output.AppendLine(validationError.Message);
            }

            return output.ToString();
        }
    }
}
