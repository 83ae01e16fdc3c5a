/*
 * Declares list types for text writers and validation errors. The error list renders as one
 * message per line.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace CodeSmith.Engine
{
	[Serializable]
    public class TextWriterCollection : List<System.IO.TextWriter>
    {
    }

	[Serializable]
    public class ValidationErrorCollection : List<ValidationError>
    {
        public ValidationErrorCollection()
            : base() { }

        public ValidationErrorCollection(IEnumerable<ValidationError> list)
            : base(list) { }

        /// <summary>
        /// Each message is followed by Environment.NewLine, so errors "A" and "B" give "A",
        /// newline, "B", newline. An empty list gives an empty string.
        /// </summary>
        public override string ToString()
        {
            StringBuilder result = new StringBuilder();

            foreach (ValidationError error in this)
            {
                result.AppendLine(error.Message);
            }

            return result.ToString();
        }
    }
}
