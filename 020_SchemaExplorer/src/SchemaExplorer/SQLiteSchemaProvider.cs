using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SchemaExplorer
{
	/// <summary>
	/// Reads a SQLite file's catalog (sqlite_master and the table pragmas). The connection string
	/// names the file ("data source=..."); it is opened read-only, so a missing file is an error.
	/// SQLite has no schemas, stored procedures or extended properties.
	/// </summary>
	public class SQLiteSchemaProvider : IDbSchemaProvider
	{
		public string Name
		{
			get { return "SQLiteSchemaProvider"; }
		}

		public TableSchema[] GetTables(string connectionString, DatabaseSchema database)
		{
			return Objects(connectionString, "table").Select(name => new TableSchema(database, "", name)).ToArray();
		}

		public ViewSchema[] GetViews(string connectionString, DatabaseSchema database)
		{
			return Objects(connectionString, "view").Select(name => new ViewSchema(database, "", name)).ToArray();
		}

		public CommandSchema[] GetCommands(string connectionString, DatabaseSchema database)
		{
			return new CommandSchema[0];
		}

		public ColumnSchema[] GetColumns(string connectionString, TabularObjectBase table)
		{
			return Rows(connectionString, "SELECT name, type, \"notnull\", pk FROM pragma_table_info(@name) ORDER BY cid", "@name", table.Name)
				.Select(row => new ColumnSchema(table, (string)row[0], (string)row[1], Size((string)row[1]), (long)row[2] == 0, (long)row[3] > 0))
				.ToArray();
		}

		/// <summary>SQLite keeps no names of foreign keys: each is named FK_table_n, n its number in the table.</summary>
		public TableKeySchema[] GetTableKeys(string connectionString, TableSchema table)
		{
			return Rows(connectionString, "SELECT id, \"table\", \"from\", \"to\" FROM pragma_foreign_key_list(@name) ORDER BY id, seq", "@name", table.Name)
				.GroupBy(row => (long)row[0])
				.Select(key => new TableKeySchema(table, "FK_" + table.Name + "_" + key.Key, key.Select(row => (string)row[2]), "", (string)key.First()[1], key.Where(row => row[3] != null).Select(row => (string)row[3])))
				.ToArray();
		}

		public IndexSchema[] GetTableIndexes(string connectionString, TableSchema table)
		{
			return Rows(connectionString, "SELECT l.name, l.origin = 'pk', l.\"unique\", i.name FROM pragma_index_list(@name) l, pragma_index_info(l.name) i ORDER BY l.name, i.seqno", "@name", table.Name)
				.GroupBy(row => (string)row[0])
				.Select(index => new IndexSchema(table, index.Key, (long)index.First()[1] != 0, (long)index.First()[2] != 0, index.Select(row => (string)row[3])))
				.ToArray();
		}

		public ExtendedProperty[] GetExtendedProperties(string connectionString, TableSchema table)
		{
			return new ExtendedProperty[0];
		}

		public ParameterSchema[] GetCommandParameters(string connectionString, CommandSchema command)
		{
			return new ParameterSchema[0];
		}

		public CommandResultSchema[] GetCommandResultSchemas(string connectionString, CommandSchema command)
		{
			return new CommandResultSchema[0];
		}

		private static IEnumerable<string> Objects(string connectionString, string type)
		{
			return Rows(connectionString, "SELECT name FROM sqlite_master WHERE type = @type AND name NOT LIKE 'sqlite%' ORDER BY name", "@type", type).Select(row => (string)row[0]);
		}

		private static List<object[]> Rows(string connectionString, string sql, params object[] parameters)
		{
			SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder(connectionString) { Mode = SqliteOpenMode.ReadOnly };
			return Query.Rows(new SqliteConnection(builder.ToString()), sql, parameters);
		}

		/// <summary>The length in a declared type such as "nvarchar(50)"; 0 without one.</summary>
		private static int Size(string type)
		{
			Match size = Regex.Match(type, @"\(\s*(\d+)");
			return size.Success ? int.Parse(size.Groups[1].Value) : 0;
		}
	}
}
