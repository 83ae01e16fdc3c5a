using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CodeSmith.Engine
{
    /// <summary>
    /// String helpers of the directive parsers and the code generator.
    /// </summary>
    public static class StringUtil
    {
        /// <summary>
        /// "true", "yes" and "1" (any case, blanks trimmed) are true; anything else is false.
        /// </summary>
        public static bool ParseBoolean(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
                return false;

            switch (value.Trim().ToLowerInvariant())
            {
                case "true":
                case "yes":
                case "1":
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// The framework version a CompilerVersion attribute names: "v3.5" and "3.5" give 3.5. A
        /// missing or unreadable value gives 4.0, the framework the engine compiles against.
        /// </summary>
        public static Version GetCompilerVersion(string compilerVersion)
        {
            Version version;
            if (!string.IsNullOrWhiteSpace(compilerVersion) && Version.TryParse(compilerVersion.Trim().TrimStart('v', 'V'), out version))
                return version;

            return new Version(4, 0);
        }

        /// <summary>
        /// "TableName" gives "tableName".
        /// </summary>
        public static string ToCamelCase(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return char.ToLowerInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// "tableName" gives "TableName".
        /// </summary>
        public static string ToPascalCase(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return char.ToUpperInvariant(value[0]) + value.Substring(1);
        }

        /// <summary>
        /// The English plural of a name: "Category" gives "Categories", "Box" gives "Boxes",
        /// "Order" gives "Orders".
        /// </summary>
        public static string ToPlural(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            string lower = value.ToLowerInvariant();
            if (lower.EndsWith("y") && lower.Length > 1 && "aeiou".IndexOf(lower[lower.Length - 2]) < 0)
                return value.Substring(0, value.Length - 1) + "ies";

            if (lower.EndsWith("s") || lower.EndsWith("x") || lower.EndsWith("z") || lower.EndsWith("ch") || lower.EndsWith("sh"))
                return value + "es";

            return value + "s";
        }

        /// <summary>
        /// Escapes a line of template text for a C# string literal: backslashes, quotes and control
        /// characters. The quotes around it are added by the caller.
        /// </summary>
        public static string PrepareStatement(string value)
        {
            var result = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                switch (c)
                {
                    case '\\': result.Append("\\\\"); break;
                    case '"': result.Append("\\\""); break;
                    case '\t': result.Append("\\t"); break;
                    case '\r': result.Append("\\r"); break;
                    case '\n': result.Append("\\n"); break;
                    case '\0': result.Append("\\0"); break;
                    default:
                        if (char.IsControl(c))
                            result.AppendFormat("\\u{0:x4}", (int)c);
                        else
                            result.Append(c);
                        break;
                }
            }

            return result.ToString();
        }

        /// <summary>
        /// Makes every line end in "\r\n", the line end the template writer uses.
        /// </summary>
        public static string NormalizeLineEndings(string value)
        {
            if (string.IsNullOrEmpty(value))
                return value;

            return value.Replace("\r\n", "\n").Replace('\r', '\n').Replace("\n", "\r\n");
        }

        /// <summary>
        /// The options of a merge init string: "RegionName=Generated; Language=C#" gives
        /// RegionName and Language (names ignore case, blanks around names and values are
        /// trimmed). A part without '=' is skipped; null or empty gives no options.
        /// </summary>
        public static Dictionary<string, string> ParseConfigString(string value)
        {
            var options = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (string part in (value ?? string.Empty).Split(';'))
            {
                int index = part.IndexOf('=');
                if (index > 0)
                    options[part.Substring(0, index).Trim()] = part.Substring(index + 1).Trim();
            }

            return options;
        }

        /// <summary>
        /// The text of a file, its encoding taken from its byte order mark.
        /// </summary>
        public static string GetFileContent(string path)
        {
            using (var reader = new StreamReader(path, true))
                return reader.ReadToEnd();
        }
    }
}
