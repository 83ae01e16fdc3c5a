/*
 * Defines the exception raised for active snippet failures. Every constructor, including the
 * serialization one, stamps the same HResult, and the text form comes from a custom ToString that
 * an implicit string conversion reuses.
 */
using System;
using System.Runtime.Serialization;
using System.Text;

namespace CodeSmith.Engine.Exceptions
{
    [Serializable]
    public class ActiveSnippetException : Exception
    {
        /// <summary>
        /// ToString starts its output with this constant rather than with the runtime type name.
        /// </summary>
        private const string _className = "PackageException";
        private const int _hresult = unchecked((int)0x80131600);

        public ActiveSnippetException() { HResult = _hresult; }
        public ActiveSnippetException(string message) : base(message) { HResult = _hresult; }
        public ActiveSnippetException(string message, Exception innerException) : base(message, innerException) { HResult = _hresult; }
        protected ActiveSnippetException(SerializationInfo info, StreamingContext context) : base(info, context) { HResult = _hresult; }

        public static implicit operator string(ActiveSnippetException ex)
        {
            return ex.ToString();
        }

        public override string ToString()
        {
            StringBuilder buffer = new StringBuilder();
            buffer.AppendFormat("{0}: {1}", _className, Message);
            if (InnerException != null)
                buffer.AppendFormat(" ---> {0} <---", InnerException.ToString());
            // A freshly built instance that was never thrown has no stack trace, so its text is
            // only the message and any inner exception.
            if (StackTrace != null)
            {
                buffer.Append(Environment.NewLine);
                buffer.Append(base.StackTrace);
            }
            return buffer.ToString();
        }
    }
}
