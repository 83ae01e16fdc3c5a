/*
 * Fills brace-delimited placeholders in a template string with caller-supplied values, cuts
 * sections marked by paired HTML comments, and hands out sequential instance ids kept in a
 * context's Items. FormatTemplate edits a StringBuilder and keeps result as its string copy,
 * searching onward from the current position after each change.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection.Emit;
using System.Resources;
using System.Text;

namespace ZaltaVex.Licensing.v5
{
    /// <summary>
    /// Utility methods for string resource parsing
    /// </summary>
    internal sealed class TemplateHelper
    {
        private TemplateHelper()
        {
        }

        // normal: {String1}hello{String2}
        // {String1} and {String2} will be replaced, if values are not null
        public static string FormatTemplate(string s, string[] keys, string[] values)
        {
            // Keys match the text between the braces case-insensitively and only at exact length,
            // and values[i] pairs with keys[i]. For example "Hi {name}!" with keys ["Name"] and
            // values ["Bob"] gives "Hi Bob!", while an unknown "{other}" and an empty "{}" are
            // left as they are. A null template returns null.
            if (s == null)
                return null;

            // Any template containing an underscore is first replaced by the result of
            // SR.GetString(s), before placeholders are processed.
            if (s.IndexOf('_') > -1)
                s = SR.GetString(s);

            StringBuilder sb = new StringBuilder(s);

            string result = sb.ToString();
            int startKey = result.IndexOf('{');

            while (startKey > -1)
            {
                // check for escaped '{'
                if (startKey < result.Length - 1 && result[startKey + 1] == '{')
                {
                    // remove escaped '{'
                    sb.Remove(startKey, 1);
                    result = sb.ToString();

                    // find next startkey
                    startKey = result.IndexOf('{', startKey + 1);
                    continue;
                }

                // find end key
                int endKey = result.IndexOf('}', startKey);

                if (endKey == -1)
                    break;

                // look for escaped '}'
                // if a double '}' is found it is escaped
                while (endKey != -1 && endKey < result.Length - 1)
                {
                    if (result[endKey + 1] != '}')
                        break;

                    // Each collapsed "}}" leaves one literal '}' inside the placeholder name, and
                    // the placeholder then runs on to a later single '}'.
                    sb.Remove(endKey, 1);
    
                    result = sb.ToString();

                    // find next end key
                    endKey = result.IndexOf('}', endKey + 1);
                }

                if (endKey == -1)
                    break;

                if (endKey > startKey + 1)
                {
                    string value = "";
                    bool found = false;

                    if (keys != null && keys.Length > 0)
                    {
                        for (int i = 0; i < keys.Length; i++)
                        {
                            if (keys[i] == null || keys[i].Length != endKey - startKey - 1 || string.Compare(result, startKey + 1, keys[i], 0, endKey - startKey - 1, true) != 0)
                                continue;

                            // found match
                            found = true;
                            value = values[i];

                            // A null value, or one equal to its key, is looked up by key only for
                            // keys starting with "UI_"; a value still null after that becomes an
                            // empty string.
                            if (value == null || value == keys[i])
                            {
                                // attempt to convert the key into a localized resource string
                                if (keys[i].StartsWith("UI_"))
                                    value = SR.GetString(keys[i]);
                            }

                            if (value == null)
                                value = "";

                            break;
                        }
                    }

                    // A found placeholder is replaced in place and the search resumes after the
                    // inserted value, so braces inside a value are never expanded.
                    if (found)
                    {
                        // remove the original from the start key to the end key
                        sb.Remove(startKey, endKey - startKey + 1);
                        // insert the new string
                        sb.Insert(startKey, value);
                        // reset the end position to the end of our newly inserted value
                        endKey = startKey + value.Length;
                        result = sb.ToString();
                    }
                    else
                    {
                        // found nothing
                        endKey = startKey + 1;
                    }
                }

                if (endKey >= result.Length)
                    break;

                startKey = result.IndexOf('{', endKey);
            }

            return result;
        }

        /// <summary>
        /// Removes "&lt;!-- id START --&gt;" through "&lt;!-- id END --&gt;" plus the one character
        /// after the end marker, typically a line break. With no end marker everything from the
        /// start marker on is dropped, and a missing start marker or null argument returns source
        /// unchanged.
        /// </summary>
        public static string RemoveSection(string source, string id)
        {
            if (source == null || id == null)
                return source;

            int s = source.IndexOf(string.Format(@"<!-- {0} START -->", id));

            if (s == -1)
                return source;

            string end = string.Format(@"<!-- {0} END -->", id);
            int e = source.IndexOf(end, s);

            if (e == -1)
                return source.Substring(0, s);

            // Math.Min keeps the skip in bounds when the end marker is the last text in source.
            return source.Substring(0, s) + source.Substring(Math.Min(e + end.Length + 1, source.Length));
        }

        /// <summary>
        /// Increments a counter kept under "__TemplateInstanceId" in the context's Items, so the
        /// first call on a context returns "1", the next "2", and so on, formatted with the
        /// invariant culture.
        /// </summary>
        public static string NextTemplateInstanceId(SecureLicenseContext context)
        {
            if (context == null)
                throw new ArgumentNullException(nameof(context));

            object o = context.Items["__TemplateInstanceId"];
            int ids;

            if (o == null)
            {
                o = 1;
                ids = 1;
            }
            else
            {
                ids = (int)o + 1;
                o = ids;
            }

            context.Items["__TemplateInstanceId"] = o;

            return ids.ToString(CultureInfo.InvariantCulture);
        }
    }
}
