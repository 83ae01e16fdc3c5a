using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Insight.Signature
{
    /// <summary>
    /// This is a serializable description of a method, used for stack frames and for the target
    /// site.
    /// </summary>
    public class SignatureStackMethod
    {
        public static SignatureStackMethod GetFrom(MethodBase method)
        {
            // A null method gives null, for example an exception with no TargetSite.
            if (method == null) return null;

            SignatureStackMethod m = new SignatureStackMethod();
            m.Name = method.Name;
            m.Attributes = method.Attributes;
            m.IsGenericMethod = method.IsGenericMethod;

            // Without a declaring type, the three type fields stay null. The method then has an
            // empty namespace for user-frame checks.
            if (method.DeclaringType != null)
            {
                m.DeclaringTypeName = method.DeclaringType.Name;
                m.DeclaringTypeFullName = method.DeclaringType.FullName;
                m.DeclaringTypeNamespace = method.DeclaringType.Namespace;
            }

            m.Parameters = SignatureParameter.GetFrom(method);

            // GenericArguments is set only for generic methods and stays null otherwise. Readers
            // must check for null.
            if (method.IsGenericMethod)
                m.GenericArguments = method.GetGenericArguments()
                    .Select(t => t.Name)
                    .ToList();

            return m;
        }

        /// <summary>
        /// Gets the method name.
        /// </summary>
        /// <value>The method name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets the attributes.
        /// </summary>
        /// <value>The attributes.</value>
        public MethodAttributes Attributes { get; set; }

        /// <summary>
        /// Gets a value indicating whether [is generic method].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is generic method]; otherwise, <c>false</c>.
        /// </value>
        public bool IsGenericMethod { get; set; }

        /// <summary>
        /// Gets the name of the declaring type.
        /// </summary>
        /// <value>The name of the declaring type.</value>
        public string DeclaringTypeName { get; set; }

        /// <summary>
        /// Gets the full name of the declaring type.
        /// </summary>
        /// <value>The full name of the declaring type.</value>
        public string DeclaringTypeFullName { get; set; }

        /// <summary>
        /// Gets the declaring type namespace.
        /// </summary>
        /// <value>The declaring type namespace.</value>
        public string DeclaringTypeNamespace { get; set; }

        /// <summary>
        /// Gets the parameters.
        /// </summary>
        /// <value>The parameters.</value>
        public List<SignatureParameter> Parameters { get; set; }

        /// <summary>
        /// Gets the generic arguments.
        /// </summary>
        /// <value>The generic arguments.</value>
        public List<string> GenericArguments { get; set; }

        /// <summary>
        /// This display text differs from ExceptionSignature's format: generics use ", " and '+' is
        /// kept. Changing it does not affect hashes.
        /// </summary>
        public override string ToString()
        {
            string parameters = Parameters.Select(p => p.ToString()).ToDelimitedString(", ");
            // The "Type." prefix is dropped when no declaring type was recorded.
            string methodSignature = DeclaringTypeFullName.IsNullOrEmpty() ? string.Empty : "{0}.";
            string generics;

            if (IsGenericMethod)
            {
                generics = GenericArguments.ToDelimitedString(", ");
                methodSignature += "{1}[{3}]({2})";
            }
            else
            {
                generics = string.Empty;
                methodSignature += "{1}({2})";
            }

            return methodSignature.FormatWith(DeclaringTypeFullName, Name, parameters, generics);
        }
    }
}
