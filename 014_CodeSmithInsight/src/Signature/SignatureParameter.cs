using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Insight.Signature
{
    /// <summary>
    /// This is a serializable snapshot of one method parameter, built from reflection.
    /// </summary>
    public class SignatureParameter
    {
        /// <summary>
        /// Gets the type of the parameter.
        /// </summary>
        /// <value>The type of the parameter.</value>
        public string ParameterType { get; set; }
        /// <summary>
        /// Gets the name.
        /// </summary>
        /// <value>The name.</value>
        public string Name { get; set; }

        /// <summary>
        /// Gets a value indicating whether [is generic parameter].
        /// </summary>
        /// <value>
        /// <c>true</c> if [is generic parameter]; otherwise, <c>false</c>.
        /// </value>
        public bool IsGenericParameter { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is in.
        /// </summary>
        /// <value><c>true</c> if this instance is in; otherwise, <c>false</c>.</value>
        public bool IsIn { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is optional.
        /// </summary>
        /// <value><c>true</c> if this instance is optional; otherwise, <c>false</c>.</value>
        public bool IsOptional { get; set; }

        /// <summary>
        /// Gets a value indicating whether this instance is out.
        /// </summary>
        /// <value><c>true</c> if this instance is out; otherwise, <c>false</c>.</value>
        public bool IsOut { get; set; }

        /// <summary>
        /// Gets the generic arguments.
        /// </summary>
        /// <value>The generic arguments.</value>
        public List<string> GenericArguments { get; set; }          

        /// <summary>
        /// The short type Name is stored, not FullName. For example, List&lt;string&gt; gives
        /// ParameterType "List`1" with GenericArguments ["String"]. For non-generic types the list
        /// is empty.
        /// </summary>
        public static List<SignatureParameter> GetFrom(MethodBase method)
        {
            return method.GetParameters()
                .Select(
                    p =>
                    new SignatureParameter
                        {
                            ParameterType = p.ParameterType.Name,
                            Name = p.Name,
                            IsGenericParameter = p.ParameterType.IsGenericParameter,
                            IsIn = p.IsIn,
                            IsOptional = p.IsOptional,
                            IsOut = p.IsOut,
                            GenericArguments = p.ParameterType.GetGenericArguments()
                                                .Select(t => t.Name)
                                                .ToList()
                        }).ToList();
        }

        /// <summary>
        /// The format is "Type name". For example: "String id".
        /// </summary>
        public override string ToString()
        {
            return "{0} {1}".FormatWith(ParameterType, Name);
        }
    }
}
