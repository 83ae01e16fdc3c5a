/*
 * Each Get method runs one parameterized catalog query through Rows and builds schema objects from
 * the rows, reading them by column position. Keys and indexes come back one row per column and are
 * grouped by constraint or index name. Parameters get a return-value entry placed first. Result
 * sets are found by calling the procedure with null arguments and numbering each result that has
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace SchemaExplorer
{
	/// <summary>
	/// Reads a SQL Server database's catalog (the INFORMATION_SCHEMA views, sys.indexes and the
	/// extended properties) through System.Data.SqlClient. A command's result sets are read by
	/// running it with CommandBehavior.SchemaOnly, which returns no rows.
	/// </summary>
	public class SqlSchemaProvider : IDbSchemaProvider
	{
		public string Name
		{
			get { return "SqlSchemaProvider"; }
		}

		public TableSchema[] GetTables(string connectionString, DatabaseSchema database)
		{
			// Objects returns the schema in column 0 and the name in column 1, ordered by both.
			return Objects(connectionString, "BASE TABLE").Select(row => new TableSchema(database, (string)row[0], (string)row[1])).ToArray();
		}

		public ViewSchema[] GetViews(string connectionString, DatabaseSchema database)
		{
			return Objects(connectionString, "VIEW").Select(row => new ViewSchema(database, (string)row[0], (string)row[1])).ToArray();
		}

		public CommandSchema[] GetCommands(string connectionString, DatabaseSchema database)
		{
			// Only routines of type PROCEDURE are read, so functions are left out.
			return Rows(connectionString, "SELECT ROUTINE_SCHEMA, ROUTINE_NAME FROM INFORMATION_SCHEMA.ROUTINES WHERE ROUTINE_TYPE = @type ORDER BY ROUTINE_SCHEMA, ROUTINE_NAME", "@type", "PROCEDURE")
				.Select(row => new CommandSchema(database, (string)row[0], (string)row[1]))
				.ToArray();
		}

		public ColumnSchema[] GetColumns(string connectionString, TabularObjectBase table)
		{
			// The fifth column counts the primary-key constraints that name this column; it is 0
			// or 1 for any column.
			const string sql = @"SELECT c.COLUMN_NAME, c.DATA_TYPE, c.CHARACTER_MAXIMUM_LENGTH, c.IS_NULLABLE,
  (SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLE_CONSTRAINTS t JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE k ON k.CONSTRAINT_SCHEMA = t.CONSTRAINT_SCHEMA AND k.CONSTRAINT_NAME = t.CONSTRAINT_NAME
   WHERE t.CONSTRAINT_TYPE = 'PRIMARY KEY' AND k.TABLE_SCHEMA = c.TABLE_SCHEMA AND k.TABLE_NAME = c.TABLE_NAME AND k.COLUMN_NAME = c.COLUMN_NAME)
FROM INFORMATION_SCHEMA.COLUMNS c WHERE c.TABLE_SCHEMA = @owner AND c.TABLE_NAME = @name ORDER BY c.ORDINAL_POSITION";
			// A count above zero marks a key member: each column of a two-column key gets a count
			// of 1 and so true.
			return Rows(connectionString, sql, "@owner", table.Owner, "@name", table.Name)
				.Select(row => new ColumnSchema(table, (string)row[0], (string)row[1], Convert.ToInt32(row[2] ?? 0), (string)row[3] == "YES", Convert.ToInt32(row[4]) > 0))
				.ToArray();
		}

		public TableKeySchema[] GetTableKeys(string connectionString, TableSchema table)
		{
			// Joining on matching ORDINAL_POSITION pairs each referencing column with the
			// referenced column at the same place in the unique key.
			const string sql = @"SELECT f.CONSTRAINT_NAME, f.COLUMN_NAME, p.TABLE_SCHEMA, p.TABLE_NAME, p.COLUMN_NAME
FROM INFORMATION_SCHEMA.REFERENTIAL_CONSTRAINTS r
  JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE f ON f.CONSTRAINT_SCHEMA = r.CONSTRAINT_SCHEMA AND f.CONSTRAINT_NAME = r.CONSTRAINT_NAME
  JOIN INFORMATION_SCHEMA.KEY_COLUMN_USAGE p ON p.CONSTRAINT_SCHEMA = r.UNIQUE_CONSTRAINT_SCHEMA AND p.CONSTRAINT_NAME = r.UNIQUE_CONSTRAINT_NAME AND p.ORDINAL_POSITION = f.ORDINAL_POSITION
WHERE f.TABLE_SCHEMA = @owner AND f.TABLE_NAME = @name ORDER BY f.CONSTRAINT_NAME, f.ORDINAL_POSITION";
			// Rows are sorted by constraint name, then position, so each group keeps its column
			// order; the referenced owner and table are the same on every row of a group, so the
			// first row supplies them.
			return Rows(connectionString, sql, "@owner", table.Owner, "@name", table.Name)
				.GroupBy(row => (string)row[0])
				.Select(key => new TableKeySchema(table, key.Key, key.Select(row => (string)row[1]), (string)key.First()[2], (string)key.First()[3], key.Select(row => (string)row[4])))
				.ToArray();
		}

		public IndexSchema[] GetTableIndexes(string connectionString, TableSchema table)
		{
			// One row per index column, in key order; an index with no rows in sys.index_columns
			// yields no IndexSchema.
			const string sql = @"SELECT i.name, i.is_primary_key, i.is_unique, COL_NAME(c.object_id, c.column_id)
FROM sys.indexes i JOIN sys.index_columns c ON c.object_id = i.object_id AND c.index_id = i.index_id
WHERE OBJECT_SCHEMA_NAME(i.object_id) = @owner AND OBJECT_NAME(i.object_id) = @name ORDER BY i.name, c.key_ordinal";
			return Rows(connectionString, sql, "@owner", table.Owner, "@name", table.Name)
				.GroupBy(row => (string)row[0])
				.Select(index => new IndexSchema(table, index.Key, Convert.ToBoolean(index.First()[1]), Convert.ToBoolean(index.First()[2]), index.Select(row => (string)row[3])))
				.ToArray();
		}

		public ExtendedProperty[] GetExtendedProperties(string connectionString, TableSchema table)
		{
			// The property value is kept as the raw object the query returned.
			return Rows(connectionString, "SELECT name, value FROM fn_listextendedproperty(NULL, 'schema', @owner, 'table', @name, NULL, NULL)", "@owner", table.Owner, "@name", table.Name)
				.Select(row => new ExtendedProperty((string)row[0], row[1]))
				.ToArray();
		}

		/// <summary>The return value (@RETURN_VALUE, an int in SQL Server), then the declared parameters.</summary>
		public ParameterSchema[] GetCommandParameters(string connectionString, CommandSchema command)
		{
			const string sql = "SELECT PARAMETER_NAME, DATA_TYPE, CHARACTER_MAXIMUM_LENGTH, PARAMETER_MODE FROM INFORMATION_SCHEMA.PARAMETERS WHERE SPECIFIC_SCHEMA = @owner AND SPECIFIC_NAME = @name ORDER BY ORDINAL_POSITION";
			// The return value is prepended with size 0 and type int, so Parameters is never
			// empty, even for a procedure with no parameters.
			return new[] { new ParameterSchema(command, "@RETURN_VALUE", "int", 0, ParameterDirection.ReturnValue) }
				.Concat(Rows(connectionString, sql, "@owner", command.Owner, "@name", command.Name)
					.Select(row => new ParameterSchema(command, (string)row[0], (string)row[1], Convert.ToInt32(row[2] ?? 0), Direction((string)row[3]))))
				.ToArray();
		}

		public CommandResultSchema[] GetCommandResultSchemas(string connectionString, CommandSchema command)
		{
			List<CommandResultSchema> results = new List<CommandResultSchema>();
			// Owner and name are bracket-quoted so names with spaces or dots still resolve.
			using (SqlConnection connection = new SqlConnection(connectionString))
			using (SqlCommand sql = new SqlCommand(Quote(command.Owner) + "." + Quote(command.Name), connection) { CommandType = CommandType.StoredProcedure })
			{
				// Untyped nulls, as nvarchar(max): an output parameter needs a size.
				foreach (ParameterSchema parameter in command.Parameters.Where(parameter => parameter.Direction != ParameterDirection.ReturnValue))
					sql.Parameters.Add(new SqlParameter(parameter.Name, DBNull.Value) { Direction = parameter.Direction, Size = -1 });
				// The connection is opened only after every parameter has been added.
				connection.Open();
				using (SqlDataReader reader = sql.ExecuteReader(CommandBehavior.SchemaOnly))
				{
					do
					{
						// continue in a do-while jumps to the while condition, so NextResult still
						// advances past a result with no columns.
						if (reader.FieldCount == 0)
							continue;
						// Numbers count only kept results: a skipped empty result does not use a
						// number, so names run 1, 2, ... without gaps.
						CommandResultSchema result = new CommandResultSchema(command, (results.Count + 1).ToString());
						for (int i = 0; i < reader.FieldCount; i++)
							result.Columns.Add(new ColumnSchema(result, reader.GetName(i), reader.GetDataTypeName(i), 0, true, false));
						results.Add(result);
					} while (reader.NextResult());
				}
			}
			return results.ToArray();
		}

		private static List<object[]> Objects(string connectionString, string type)
		{
			return Rows(connectionString, "SELECT TABLE_SCHEMA, TABLE_NAME FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE = @type ORDER BY TABLE_SCHEMA, TABLE_NAME", "@type", type);
		}

		private static List<object[]> Rows(string connectionString, string sql, params object[] parameters)
		{
			return Query.Rows(new SqlConnection(connectionString), sql, parameters);
		}

		private static ParameterDirection Direction(string mode)
		{
			// "OUT" maps to Output and "INOUT" to InputOutput; "IN", and any other value, maps to
			// Input.
			return mode == "OUT" ? ParameterDirection.Output : mode == "INOUT" ? ParameterDirection.InputOutput : ParameterDirection.Input;
		}

		private static string Quote(string name)
		{
			// A closing bracket is doubled: a]b becomes [a]]b].
			return "[" + name.Replace("]", "]]") + "]";
		}
	}
}
