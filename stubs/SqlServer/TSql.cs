// Stand-in for Microsoft SQL Server: turns a T-SQL batch into what MariaDB runs under
// sql_mode MSSQL (which already takes [bracketed] and "quoted" names, N'...' text and the common
// types). Each rule is a pattern and its replacement, applied in order: Statements to the whole
// batch, then Rules to the batch outside its '...' literals. A replacement may check its match and
// throw TSqlException with SQL Server's error. To handle more of T-SQL (catalog views, functions),
// add rules to these lists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static partial class TSql
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Multiline;

        public static readonly List<KeyValuePair<Regex, MatchEvaluator>> Statements = new List<KeyValuePair<Regex, MatchEvaluator>>
        {
            // CREATE DATABASE [x] ON PRIMARY (NAME = ..., FILENAME = N'folder\x.mdf', ...) LOG ON (...):
            // MariaDB keeps the files itself, so only the folders are checked, as SQL Server does.
            Rule(@"^\s*CREATE\s+DATABASE\s+(\[(?:[^\]]|\]\])+\]|\S+)\s+ON\b.*$", m =>
            {
                foreach (Match file in Regex.Matches(m.Value, @"FILENAME\s*=\s*N?'((?:[^']|'')*)'", RegexOptions.IgnoreCase))
                {
                    string path = file.Groups[1].Value.Replace("''", "'");
                    int slash = path.LastIndexOfAny(new[] { '\\', '/' });
                    if (slash < 0 || !Directory.Exists(path.Substring(0, slash)))
                        throw new TSqlException(5133, "Directory lookup for the file \"" + path + "\" failed with the operating system error 3(The system cannot find the path specified.).");
                }
                return "CREATE DATABASE " + m.Groups[1].Value;
            }),
        };

        public static readonly List<KeyValuePair<Regex, MatchEvaluator>> Rules = new List<KeyValuePair<Regex, MatchEvaluator>>
        {
            // T-SQL needs no ";" between statements; MariaDB does. A line that starts a statement
            // ends the one before.
            Rule(@"(?<=[^;\s])[ \t]*\r?\n(?=\s*(INSERT|UPDATE|DELETE|CREATE|ALTER|DROP)\b)", m => ";" + m.Value),
            // Session options that MariaDB has no counterpart of.
            Rule(@"^\s*SET\s+(ANSI_NULLS|ANSI_PADDING|ANSI_WARNINGS|QUOTED_IDENTIFIER|NOCOUNT|ARITHABORT)\s+(ON|OFF)\s*;?", m => ""),
            // The default schema: MariaDB would read dbo as a database.
            Rule(@"(\[dbo\]|\bdbo)\s*\.\s*", m => ""),
            // Filegroups and index kinds.
            Rule(@"\s+(TEXTIMAGE_)?ON\s+\[?PRIMARY\]?(?=\s*(;|$))", m => ""),
            Rule(@"\b(NON)?CLUSTERED\b", m => ""),
            Rule(@"\bIDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", m => "AUTO_INCREMENT"),
            Rule(@"\bN?VARCHAR\s*\(\s*MAX\s*\)|\bN?TEXT\b", m => "LONGTEXT"),
            Rule(@"\bGETDATE\s*\(\s*\)", m => "NOW()"),
        };

        public static string Translate(string batch)
        {
            batch = Apply(Statements, batch);
            return Regex.Replace(batch, @"'(?:[^']|'')*'|[^']+", m => m.Value[0] == '\'' ? m.Value : Apply(Rules, m.Value));
        }

        private static string Apply(List<KeyValuePair<Regex, MatchEvaluator>> rules, string text)
        {
            foreach (KeyValuePair<Regex, MatchEvaluator> rule in rules)
            {
                text = rule.Key.Replace(text, rule.Value);
            }
            return text;
        }

        private static KeyValuePair<Regex, MatchEvaluator> Rule(string pattern, MatchEvaluator replace)
        {
            return new KeyValuePair<Regex, MatchEvaluator>(new Regex(pattern, Options), replace);
        }
    }

    /// <summary>An error that SQL Server gives, with its number.</summary>
    public class TSqlException : Exception
    {
        public TSqlException(int number, string message) : base(message)
        {
            Number = number;
        }

        public int Number { get; private set; }
    }
}
