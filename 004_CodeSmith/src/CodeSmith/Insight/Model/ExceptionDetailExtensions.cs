/*
 * Turns an Exception into an ExceptionDetail record and derives an ExceptionSignature from it.
 * PopulateFromException copies the message, full text, type name, source and throwing method,
 * stores the stack trace as JSON, and keeps a one-level XML dump of the remaining properties.
 * Through GetDetails it recurses, so each inner exception becomes a nested detail. GetSignature
 * builds the signature from that detail using settings read from InsightManager.Current's
 * configuration.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using System.Text;
using System.Xml;
using CodeSmith.Core.Extensions;
using CodeSmith.Core.Helpers;
using CodeSmith.Insight.Client;
using CodeSmith.Insight.Signature;

namespace CodeSmith.Insight.Model {
    public static class ExceptionDetailExtensions {
        /// <summary>
        /// Property names left out of the XML dump; most of these values are already stored in
        /// their own fields or as a nested detail.
        /// </summary>
        public static readonly string[] ExceptionExclusions = new string[] {
            "HelpLink",
            "InnerException",
            "Message",
            "Source",
            "StackTrace",
            "TargetSite",
            "HResult"
        };

        public static void PopulateFromException(this ExceptionDetail exceptionDetail, Exception ex) {
            if(ex == null)
                throw new ArgumentNullException("ex");

            exceptionDetail.Message = ex.Message;
            exceptionDetail.Description = ex.ToString();

            // json serialize signature stacktrace
            SignatureStackTrace stacktrace = SignatureStackTrace.GetFrom(ex);
            exceptionDetail.StackTrace = stacktrace.ToJson();

            Type exceptionType = ex.GetType();
            exceptionDetail.ExceptionTypeName = exceptionType.FullName;

            // try to get HResult via reflection, HResult is protected
            PropertyInfo hresultProp = exceptionType.GetProperty("HResult", BindingFlags.Instance | BindingFlags.NonPublic);
            // ErrorCode is set only when this non-public lookup finds the property; otherwise it
            // keeps its previous value.
            if(hresultProp != null)
                exceptionDetail.ErrorCode = hresultProp.GetValue(ex, null).ToString();

            exceptionDetail.Source = ex.Source;

            MethodBase methodBase = ex.TargetSite;
            // TargetSite is null for an exception that was constructed but never thrown, and in
            // that case the method and module fields stay unset.
            if(methodBase != null) {
                exceptionDetail.MethodName = methodBase.Name;

                AssemblyName name = methodBase.Module.Assembly.GetName();
                exceptionDetail.ModuleName = name.Name;
                exceptionDetail.ModuleVersion = name.Version.ToString();
            }

            // Blank strings rather than nulls; nothing in this method computes a hash or
            // signature.
            exceptionDetail.ExceptionHash = string.Empty;
            exceptionDetail.ExceptionSignature = string.Empty;

            // Write the exception as xml
            try {
                StringBuilder sb = new StringBuilder();
                using(XmlWriter writer = XmlWriter.Create(sb)) {
                    // A depth of 1 dumps only the exception's own properties. Any failure while
                    // dumping is swallowed, and ExceptionXml then keeps its previous value.
                    ObjectDumper.WriteXml(ex, 1, ExceptionExclusions, writer);
                }

                exceptionDetail.ExceptionXml = sb.ToString();
            } catch {}

            // Each level is fully populated in turn, and the recursion stops at the innermost
            // exception, whose InnerException is null.
            if(ex.InnerException != null)
                exceptionDetail.InnerException = GetDetails(ex.InnerException);
        }

        public static ExceptionDetail GetDetails(this Exception ex) {
            ExceptionDetail exceptionDetails = new ExceptionDetail();
            PopulateFromException(exceptionDetails, ex);

            return exceptionDetails;
        }

        public static ExceptionSignature GetSignature(this Exception ex) {
            ExceptionDetail exceptionDetail = GetDetails(ex);
            return GetSignature(exceptionDetail);
        }

        public static ExceptionSignature GetSignature(this ExceptionDetail ed) {
            // Both settings default to true when the configuration lacks them.
            bool emptyNamespaceIsUserMethod = InsightManager.Current.Configuration.GetBoolean("EmptyNamespaceIsUserMethod", true);
            bool hashOnlyFirstUserMethod = InsightManager.Current.Configuration.GetBoolean("HashOnlyFirstUserMethod", true);

            return new ExceptionSignature(ed, InsightManager.Current.Configuration.UserNamespaces, InsightManager.Current.Configuration.UserCommonMethods, InsightManager.Current.Configuration.WrappedExceptionTypes, hashOnlyFirstUserMethod, emptyNamespaceIsUserMethod);
        }

        public static bool HasJsonStackTrace(this ExceptionDetail ed) {
            // Only the first character is checked. For example, "[{...}]" counts as JSON, but "
            // at Foo.Bar()" does not, and neither does JSON preceded by whitespace.
            return ed != null && !string.IsNullOrEmpty(ed.StackTrace) && (ed.StackTrace.StartsWith("{") || ed.StackTrace.StartsWith("["));
        }
    }
}
