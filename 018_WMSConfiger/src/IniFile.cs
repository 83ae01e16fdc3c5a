using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace WMSConfiger
{
    /// <summary>
    /// INI文件读写, in managed code: "[section]" lines, then "key=value" lines; keys and sections
    /// are matched case-insensitively.
    /// </summary>
    public class IniFile
    {
        public string path;

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        /// <summary>
        /// 写INI文件: replaces the key's value, or adds the key (and its section) when missing.
        /// </summary>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            List<string> lines = new List<string>(File.Exists(path) ? File.ReadAllLines(path, Encoding.Default) : new string[0]);
            int at = Find(lines, Section, Key, out int end);
            if (at >= 0)
                lines[at] = Key + "=" + Value;
            else if (end >= 0)
                lines.Insert(end, Key + "=" + Value);
            else
                lines.AddRange(new string[] { "[" + Section + "]", Key + "=" + Value });
            File.WriteAllLines(path, lines.ToArray(), Encoding.Default);
        }

        /// <summary>
        /// 读取INI文件: the key's value, or "" when the file, section or key is missing.
        /// </summary>
        public string IniReadValue(string Section, string Key)
        {
            if (!File.Exists(path)) return "";
            string[] lines = File.ReadAllLines(path, Encoding.Default);
            int at = Find(new List<string>(lines), Section, Key, out int end);
            return at < 0 ? "" : lines[at].Substring(lines[at].IndexOf('=') + 1).Trim();
        }

        // The key's line, or -1; end is where the section's lines stop (-1 without the section).
        private static int Find(List<string> lines, string section, string key, out int end)
        {
            end = -1;
            bool inSection = false;
            for (int i = 0; i < lines.Count; i++)
            {
                string line = lines[i].Trim();
                if (line.StartsWith("["))
                {
                    if (inSection) return -1;
                    inSection = string.Equals(line.Trim('[', ']').Trim(), section, StringComparison.OrdinalIgnoreCase);
                    if (inSection) end = i + 1;
                }
                else if (inSection && line.Contains("="))
                {
                    end = i + 1;
                    if (string.Equals(line.Substring(0, line.IndexOf('=')).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
                }
            }
            return -1;
        }
    }
}
