using System;
using System.Collections.Generic;
using System.Text;
using Newtonsoft.Json;

namespace CodeSmith.Insight.Signature
{
    /// <summary>
    /// The stack trace containing a list of SignatureStackFrame objects.
    /// </summary>
    public class SignatureStackTrace
    {
        /// <summary>
        /// Null and default values are omitted to keep the JSON compact. On reading, missing
        /// members take their defaults.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSettings = new JsonSerializerSettings()
                {
                    NullValueHandling = NullValueHandling.Ignore, 
                    DefaultValueHandling = DefaultValueHandling.Ignore
                };

        /// <summary>
        /// Empty or non-object text returns null, so a plain .NET stack-trace string is treated as
        /// having no trace.
        /// </summary>
        public static SignatureStackTrace GetFrom(string json)
        {
            if (string.IsNullOrEmpty(json))
                return null;

            if (!json.StartsWith("{"))
                return null;

            // Text that starts with "{" but is not valid JSON throws from the deserializer.
            return JsonConvert.DeserializeObject<SignatureStackTrace>(json);
        }

        public static SignatureStackTrace GetFrom(Exception ex)
        {
            SignatureStackTrace st = new SignatureStackTrace();
            st.TypeFullName = ex.GetType().FullName;
            st.StackFrames = SignatureStackFrame.GetFrom(ex);
            // TargetSite may be null, and then TargetMethod is null too.
            st.TargetMethod = SignatureStackMethod.GetFrom(ex.TargetSite);
            return st;
        }
        
        /// <summary>
        /// Gets the type.
        /// </summary>
        /// <value>The type.</value>
        public string TypeFullName { get; set; }

        /// <summary>
        /// Gets the stack frames.
        /// </summary>
        /// <value>The stack frames.</value>
        public List<SignatureStackFrame> StackFrames { get; set; }

        /// <summary>
        /// Gets the target method.
        /// </summary>
        /// <value>The target method.</value>
        public SignatureStackMethod TargetMethod { get; set; }

        /// <summary>
        /// Transform the StackTrace into a JSON serialized string
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.None, _jsonSettings);
        }

        /// <summary>
        /// The format mimics the .NET trace, one "   at ..." line per frame.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            foreach (var frame in StackFrames)
            {
                sb.AppendLine(frame.ToString());
            }

            return sb.ToString();
        }
    }
}
