using System;

namespace WMSConfiger
{
    public class DbUtils
    {
        /// <summary>
        /// 分割字符串: at most count parts, the last keeps the rest ("PassWord=a=b" gives "PassWord"
        /// and "a=b"); always at least one element.
        /// </summary>
        public static string[] SplitString(string s, string separator, int count)
        {
            return (s ?? "").Split(new string[] { separator }, count, StringSplitOptions.None);
        }
    }
}
