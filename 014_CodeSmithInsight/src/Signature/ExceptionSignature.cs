using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using CodeSmith.Insight.Model;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Insight.Signature
{
    /// <summary>
    /// The signature for this exception type. The signature will contain the exception,
    /// inner exception and stack trace.
    /// </summary>
    /// <remarks>
    /// The stack frames only contain Generic lists of method parameters, to make passing into WCF easier
    /// the object graph is transformed into a JSON serialized string.
    /// </remarks>
    public class ExceptionSignature
    {
        /// <summary>
        /// Gets the user namespaces.
        /// </summary>
        /// <value>The user namespaces.</value>
        public string[] UserNamespaces { get { return _userNamespaces.ToArray(); } }

        /// <summary>
        /// Gets the user common methods.
        /// </summary>
        /// <value>The user common methods.</value>
        public string[] UserCommonMethods { get { return _userCommonMethods.ToArray(); } }

        /// <summary>
        /// Gets the wrapped exception types.
        /// </summary>
        /// <value>The wrapped exception types.</value>
        public string[] WrappedExceptionTypes { get { return _wrappedExceptionTypes.ToArray(); } }

        /// <summary>
        /// Gets the base exception info.
        /// </summary>
        /// <value>The exception.</value>
        public ExceptionDetail Exception { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [hash only first user method].
        /// </summary>
        /// <value>
        /// <c>true</c> if [hash only first user method]; otherwise, <c>false</c>.
        /// </value>
        public bool HashOnlyFirstUserMethod { get; private set; }

        /// <summary>
        /// Gets a value indicating whether [empty namespace is user method].
        /// </summary>
        /// <value>
        /// <c>true</c> if [empty namespace is user method]; otherwise, <c>false</c>.
        /// </value>
        public bool EmptyNamespaceIsUserMethod { get; private set; }
        /// <summary>
        /// Gets the signature.
        /// </summary>
        /// <value>The signature.</value>
        public string Signature { get; private set; }

        /// <summary>
        /// Gets the signature hash.
        /// </summary>
        /// <value>The signature hash.</value>
        public string SignatureHash { get; private set; }

        /// <summary>
        /// Gets a value indicating whether this instance is user.
        /// </summary>
        /// <value><c>true</c> if this instance is user; otherwise, <c>false</c>.</value>
        public bool IsUser { get; private set; }

        /// <summary>
        /// The sets are exposed only through ToArray copies, so callers cannot change them after
        /// the signature has been computed.
        /// </summary>
        private readonly HashSet<string> _userNamespaces = new HashSet<string>();
        private readonly HashSet<string> _userCommonMethods = new HashSet<string>();
        private readonly HashSet<string> _wrappedExceptionTypes = new HashSet<string>();

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionSignature" /> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        public ExceptionSignature(ExceptionDetail exception)
            : this(exception, null, null, null, true, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionSignature" /> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="userNamespaces">The user namespaces.</param>
        public ExceptionSignature(ExceptionDetail exception, IEnumerable<string> userNamespaces)
            : this(exception, userNamespaces, null, null, true, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionSignature" /> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="userNamespaces">The user namespaces.</param>
        /// <param name="userCommonMethods">The user common methods.</param>
        /// <param name="wrappedExceptionTypes">The wrapped exception types.</param>
        public ExceptionSignature(ExceptionDetail exception, IEnumerable<string> userNamespaces, IEnumerable<string> userCommonMethods, IEnumerable<string> wrappedExceptionTypes)
            : this(exception, userNamespaces, userCommonMethods, wrappedExceptionTypes, true, true)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionSignature" /> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="userNamespaces">The user namespaces.</param>
        /// <param name="hashOnlyFirstUserMethod">if set to <c>true</c> [hash only first user method].</param>
        /// <param name="emptyNamespaceIsUserMethod">if set to <c>true</c> [empty namespace is user method].</param>
        public ExceptionSignature(ExceptionDetail exception, IEnumerable<string> userNamespaces, bool hashOnlyFirstUserMethod, bool emptyNamespaceIsUserMethod)
            : this(exception, userNamespaces, null, null, hashOnlyFirstUserMethod, emptyNamespaceIsUserMethod)
        {
        }
        /// <summary>
        /// Initializes a new instance of the <see cref="ExceptionSignature"/> class.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="userNamespaces">The user namespaces.</param>
        /// <param name="userCommonMethods">The user common methods.</param>
        /// <param name="wrappedExceptionTypes">The wrapped exception types.</param>
        /// <param name="hashOnlyFirstUserMethod">if set to <c>true</c> [hash only first user method].</param>
        /// <param name="emptyNamespaceIsUserMethod">if set to <c>true</c> [empty namespace is user method].</param>
        public ExceptionSignature(ExceptionDetail exception, IEnumerable<string> userNamespaces, IEnumerable<string> userCommonMethods, IEnumerable<string> wrappedExceptionTypes, bool hashOnlyFirstUserMethod, bool emptyNamespaceIsUserMethod)
        {
            // Null lists become empty sets and duplicate entries collapse, so only the exception
            // itself is required.
            if (exception == null) throw new ArgumentNullException("exception");

            Exception = exception;
            _userNamespaces = userNamespaces == null ? new HashSet<string>() : new HashSet<string>(userNamespaces);
            _userCommonMethods = userCommonMethods == null ? new HashSet<string>() : new HashSet<string>(userCommonMethods);
            _wrappedExceptionTypes = wrappedExceptionTypes == null ? new HashSet<string>() : new HashSet<string>(wrappedExceptionTypes);

            EmptyNamespaceIsUserMethod = emptyNamespaceIsUserMethod;
            HashOnlyFirstUserMethod = hashOnlyFirstUserMethod;

            // Every public result is computed once, here. Signature and hash never change after
            // construction.
            Parse();
        }

        private void Parse()
        {
            // Only the outermost exception is unwrapped, and only by one level. This happens when
            // its type name is listed in WrappedExceptionTypes and it has an inner exception.
            ExceptionDetail unwrappedEx = GetUnwrappedException(Exception);

            StringBuilder sb = new StringBuilder();
            // The first line is always the unwrapped type name. Frames and SQL numbers follow, one
            // entry per line.
            sb.AppendLine(unwrappedEx.ExceptionTypeName);
            bool foundUserFrame = false;

            // Get type and stack frame from base exception
            while (unwrappedEx != null)
            {
                // SQL error numbers are added for each exception in the chain, ahead of that
                // exception's frames. Two SqlExceptions with different numbers therefore get
                // different signatures.
                AddSpecialCaseDetails(sb, unwrappedEx);
                // StackTrace is expected to hold JSON from SignatureStackTrace.ToJson. Plain text
                // yields null, so that exception adds no frames.
                var trace = SignatureStackTrace.GetFrom(unwrappedEx.StackTrace);
                if (trace != null)
                {
                    foreach (SignatureStackFrame frame in trace.StackFrames.Where(IsUserFrame))
                    {
                        foundUserFrame = true;
                        sb.Append(GetStackFrameSignature(frame));

                        // In this mode the signature is the type name, any SQL numbers, and the
                        // first user frame found in the whole chain. Later frames and inner
                        // exceptions are ignored.
                        if (HashOnlyFirstUserMethod)
                        {
                            UpdateInfo(sb.ToString(), true);
                            return;
                        }

                        sb.AppendLine();
                    }
                }

                unwrappedEx = unwrappedEx.InnerException;
            }

            // With no user frame, the outer exception's TargetMethod is used, not the unwrapped
            // one.
            if (!foundUserFrame)
            {
                var trace = SignatureStackTrace.GetFrom(Exception.StackTrace);
                if (trace != null && trace.TargetMethod != null)
                    sb.Append(GetMethodSignature(trace.TargetMethod));
                else
                {
                    // With no frames and no target method, the type name and SQL numbers are
                    // discarded. Only the description is hashed.
                    sb.Length = 0;
                    sb.Append(Exception.Description);
                }
            }

            UpdateInfo(sb.ToString(), foundUserFrame);
        }

        private void UpdateInfo(string signature, bool isUser)
        {
            IsUser = isUser;
            Signature = signature.Trim();
            // The trimmed text is hashed, so trailing newlines from AppendLine never affect
            // grouping.
            SignatureHash = signature.Trim().ToSHA1();
        }

        private string GetStackFrameSignature(SignatureStackFrame frame)
        {
            StringBuilder sb = new StringBuilder(255);

            if (frame.Method == null) return sb.ToString();

            sb.Append(GetMethodSignature(frame.Method));

            return sb.ToString();
        }

        private string GetMethodSignature(SignatureStackMethod method)
        {
            StringBuilder sb = new StringBuilder(255);

            if (method == null) return sb.ToString();

            if (!string.IsNullOrEmpty(method.DeclaringTypeFullName))
            {
                // A nested type separator '+' becomes '.'. For example, "Outer+Inner" is written
                // as "Outer.Inner".
                sb.Append(method.DeclaringTypeFullName.Replace('+', '.'));
                sb.Append(".");
            }

            // Any change to this text format changes every hash, so existing groups would no
            // longer match new reports.
            sb.Append(method.Name);

            if (method.GenericArguments != null)
            {
                // Generic arguments are joined with "," and no space. For example:
                // "Repo.Find[T](String id)".
                sb.Append("[");
                for (int i = 0; i < method.GenericArguments.Count; i++)
                {
                    if (i > 0)
                        sb.Append(",");
                    sb.Append(method.GenericArguments[i]);
                }
                sb.Append("]");
            }

            sb.Append("(");
            if (method.Parameters != null)
            {
                for (int i = 0; i < method.Parameters.Count; i++)
                {
                    if (i > 0)
                        sb.Append(", ");

                    // Parameter names are part of the signature, so renaming a parameter starts a
                    // new group.
                    string type = string.IsNullOrEmpty(method.Parameters[i].ParameterType) ? "<UnknownType>" : method.Parameters[i].ParameterType;
                    sb.Append(type + " " + method.Parameters[i].Name);
                }
            }

            sb.Append(")");

            return sb.ToString();
        }

        private bool IsUserFrame(SignatureStackFrame frame)
        {
            if (frame == null)
                throw new ArgumentNullException("frame");

            // Frames with no method never count as user frames.
            if (frame.Method == null)
                return false;

            // With EmptyNamespaceIsUserMethod set, types in the global namespace skip the
            // namespace test. They still pass through the common-method filter below.
            bool isEmtpy = EmptyNamespaceIsUserMethod && frame.Method.DeclaringTypeNamespace.IsNullOrEmpty();

            if (!isEmtpy)
            {
                bool isUserNamespace = IsUserNamespace(frame.Method.DeclaringTypeFullName);

                if (!isUserNamespace)
                    return false;
            }

            string signatureHash = GetMethodSignature(frame.Method);

            // Matching is by substring on the formatted signature. For example, the entry "Log"
            // also excludes "MyApp.Logger.Write()".
            return !UserCommonMethods.Any(signatureHash.Contains);
        }

        private bool IsUserNamespace(string fullName)
        {
            // With no user namespaces configured, any full name not starting with "System" counts
            // as user code.
            if (UserNamespaces == null || _userNamespaces.Count == 0)
                return !fullName.StartsWith("System");

            // This is a prefix match, so "MyApp" also matches "MyAppTests.Foo".
            return UserNamespaces.Any(fullName.StartsWith);
        }

        private ExceptionDetail GetUnwrappedException(ExceptionDetail ex)
        {
            if (ex.InnerException == null) return ex;
            return !WrappedExceptionTypes.Contains(ex.ExceptionTypeName) ? ex : ex.InnerException;
        }

        private void AddSpecialCaseDetails(StringBuilder sb, ExceptionDetail ex)
        {
            // The type name must match exactly. Subclasses or other providers get no special
            // handling.
            if (ex.ExceptionTypeName == "System.Data.SqlClient.SqlException")
                SqlSpecialCaseDetails(sb, ex);
        }

        private void SqlSpecialCaseDetails(StringBuilder sb, ExceptionDetail sqlEx)
        {
            var xml = new System.Xml.XmlDocument();
            // With no resolver, loading never fetches external DTDs or entities.
            xml.XmlResolver = null;
            // Malformed ExceptionXml throws here, and the exception propagates out of the
            // constructor.
            xml.LoadXml(sqlEx.ExceptionXml);
            var nsmgr = new System.Xml.XmlNamespaceManager(xml.NameTable);
            nsmgr.AddNamespace("o", "http://schemas.codesmithtools.com/insight/objectdata");
            // This selects the Number property of each item in the exception's item list. For
            // example, it appends "SqlException.Number(s) = 100, 200".
            var numberNodes = xml.SelectNodes("/o:object/o:p/o:items/o:object/o:p[@name='Number']", nsmgr);
            // If no numbers are found, nothing is appended, not even the label.
            if (numberNodes == null || numberNodes.Count == 0) return;

            sb.Append("SqlException.Number(s) = ");
            for (int i = 0; i < numberNodes.Count; i++)
            {
                if(i > 0)
                    sb.Append(", ");
                sb.Append(numberNodes[i].InnerText);
            }
            sb.AppendLine();
        }
    }
}
