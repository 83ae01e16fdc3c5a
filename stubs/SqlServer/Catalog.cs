// Stand-in for Microsoft SQL Server: its catalog, read from MariaDB's information_schema. Each
// catalog view that a query names (INFORMATION_SCHEMA.TABLES, ..., sys.indexes) becomes a derived
// table of the current database with SQL Server's columns: the schema is dbo, the database the
// catalog, a primary key is named PK_<table>, an object id is "<database>.<table>". A table's
// MS_Description extended property is its MariaDB comment. T-SQL procedures are created as MariaDB
// procedures whose parameters keep their @names.
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    public static partial class TSql
    {
        private const string Here = " WHERE TABLE_SCHEMA = DATABASE()";
        private const string Key = "IF(CONSTRAINT_NAME = 'PRIMARY', CONCAT('PK_', TABLE_NAME), CONSTRAINT_NAME)";

        private static readonly Dictionary<string, string> Views = new Dictionary<string, string>(System.StringComparer.OrdinalIgnoreCase)
        {
            { "INFORMATION_SCHEMA.TABLES", "SELECT TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, IF(TABLE_TYPE = 'VIEW', 'VIEW', 'BASE TABLE') AS TABLE_TYPE FROM information_schema.TABLES" + Here },
            { "INFORMATION_SCHEMA.COLUMNS", "SELECT TABLE_SCHEMA AS TABLE_CATALOG, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION, COLUMN_DEFAULT, IS_NULLABLE, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, NUMERIC_PRECISION, NUMERIC_SCALE FROM information_schema.COLUMNS" + Here },
            { "INFORMATION_SCHEMA.TABLE_CONSTRAINTS", "SELECT 'dbo' AS CONSTRAINT_SCHEMA, " + Key + " AS CONSTRAINT_NAME, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, CONSTRAINT_TYPE FROM information_schema.TABLE_CONSTRAINTS" + Here },
            { "INFORMATION_SCHEMA.KEY_COLUMN_USAGE", "SELECT 'dbo' AS CONSTRAINT_SCHEMA, " + Key + " AS CONSTRAINT_NAME, 'dbo' AS TABLE_SCHEMA, TABLE_NAME, COLUMN_NAME, ORDINAL_POSITION FROM information_schema.KEY_COLUMN_USAGE" + Here },
            { "INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS", "SELECT 'dbo' AS CONSTRAINT_SCHEMA, CONSTRAINT_NAME, 'dbo' AS UNIQUE_CONSTRAINT_SCHEMA, IF(UNIQUE_CONSTRAINT_NAME = 'PRIMARY', CONCAT('PK_', REFERENCED_TABLE_NAME), UNIQUE_CONSTRAINT_NAME) AS UNIQUE_CONSTRAINT_NAME, UPDATE_RULE, DELETE_RULE FROM information_schema.REFERENTIAL_CONSTRAINTS WHERE CONSTRAINT_SCHEMA = DATABASE()" },
            { "INFORMATION_SCHEMA.ROUTINES", "SELECT ROUTINE_SCHEMA AS ROUTINE_CATALOG, 'dbo' AS ROUTINE_SCHEMA, ROUTINE_NAME, ROUTINE_TYPE FROM information_schema.ROUTINES WHERE ROUTINE_SCHEMA = DATABASE()" },
            { "INFORMATION_SCHEMA.PARAMETERS", "SELECT 'dbo' AS SPECIFIC_SCHEMA, SPECIFIC_NAME, ORDINAL_POSITION, PARAMETER_MODE, PARAMETER_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH FROM information_schema.PARAMETERS WHERE SPECIFIC_SCHEMA = DATABASE() AND ORDINAL_POSITION > 0" },
            { "sys.indexes", "SELECT DISTINCT CONCAT(TABLE_SCHEMA, '.', TABLE_NAME) AS object_id, INDEX_NAME AS index_id, IF(INDEX_NAME = 'PRIMARY', CONCAT('PK_', TABLE_NAME), INDEX_NAME) AS name, INDEX_NAME = 'PRIMARY' AS is_primary_key, NON_UNIQUE = 0 AS is_unique FROM information_schema.STATISTICS" + Here },
            { "sys.index_columns", "SELECT CONCAT(TABLE_SCHEMA, '.', TABLE_NAME) AS object_id, INDEX_NAME AS index_id, COLUMN_NAME AS column_id, SEQ_IN_INDEX AS key_ordinal FROM information_schema.STATISTICS" + Here },
        };

        static TSql()
        {
            // A view, with the alias it is given (else its own name).
            Rules.Add(Rule(@"\b(INFORMATION_SCHEMA|sys)\s*\.\s*(\w+)(?:\s+(?:AS\s+)?(?!(?:WHERE|ON|JOIN|INNER|LEFT|RIGHT|CROSS|ORDER|GROUP|UNION)\b)(\w+))?", m =>
            {
                string view;
                if (!Views.TryGetValue(m.Groups[1].Value + "." + m.Groups[2].Value, out view)) return m.Value;
                return "(" + view + ") AS " + (m.Groups[3].Success ? m.Groups[3].Value : m.Groups[2].Value);
            }));
            Rules.Add(Rule(@"\bOBJECT_SCHEMA_NAME\s*\([^()]*\)", m => "'dbo'"));
            Rules.Add(Rule(@"\bOBJECT_NAME\s*\(([^()]*)\)", m => "SUBSTRING_INDEX(" + m.Groups[1].Value + ", '.', -1)"));
            Rules.Add(Rule(@"\bCOL_NAME\s*\([^(),]*,([^()]*)\)", m => m.Groups[1].Value));
            // fn_listextendedproperty(name, 'schema', s, 'table', t, NULL, NULL): the table's comment
            // (a statement rule, as its arguments hold literals; MariaDB's own view is quoted, so
            // that the rules above leave it).
            Statements.Add(Rule(@"\b(?:sys\s*\.\s*)?fn_listextendedproperty\s*\(([^()]*)\)(?:\s+(?:AS\s+)?(?!(?:WHERE|ORDER)\b)(\w+))?", m =>
            {
                string[] args = m.Groups[1].Value.Split(',');
                return "(SELECT 'MS_Description' AS name, TABLE_COMMENT AS value FROM `information_schema`.`TABLES`" + Here
                    + " AND TABLE_NAME = " + args[4] + " AND TABLE_COMMENT <> '' AND (" + args[0] + " IS NULL OR " + args[0] + " = 'MS_Description')) AS "
                    + (m.Groups[2].Success ? m.Groups[2].Value : "x");
            }));

            // EXEC sp_addextendedproperty N'MS_Description', N'text', N'SCHEMA', N'dbo', N'TABLE', N'name'.
            Statements.Insert(0, Rule(@"^\s*EXEC(?:UTE)?\s+(?:sys\.)?sp_addextendedproperty\s+(?:@name\s*=\s*)?N?'MS_Description'\s*,\s*(?:@value\s*=\s*)?N?('(?:[^']|'')*')(?:\s*,\s*(?:@\w+\s*=\s*)?N?'((?:[^']|'')*)'){4}\s*;?\s*$", m =>
                "ALTER TABLE [" + m.Groups[2].Captures[3].Value.Replace("''", "'") + "] COMMENT = " + m.Groups[1].Value));
            // CREATE PROCEDURE name @a type [= default] [OUTPUT], ... AS body: parameters (IN|INOUT `@a` type).
            Statements.Insert(0, Rule(@"(?s)\A\s*CREATE\s+PROC(?:EDURE)?\s+([\w\[\]\.]+)\s*\(?((?:\s*@.*?)?)\)?\s+AS\s+(.*)\z", m =>
            {
                IEnumerable<string> parameters = Regex.Split(m.Groups[2].Value, @",(?=\s*@)").Where(p => p.Trim() != "").Select(p =>
                {
                    Match parameter = Regex.Match(p.Trim(), @"^(@\w+)\s+(.*?)(?:\s*=\s*\S+)?(\s+OUT(?:PUT)?)?$", RegexOptions.IgnoreCase);
                    return (parameter.Groups[3].Success ? "INOUT `" : "IN `") + parameter.Groups[1].Value + "` " + parameter.Groups[2].Value;
                });
                return "CREATE PROCEDURE " + m.Groups[1].Value + " (" + string.Join(", ", parameters) + ") " + Regex.Replace(m.Groups[3].Value, @"(?<![\w`@])@\w+", "`$0`");
            }));
        }
    }
}
