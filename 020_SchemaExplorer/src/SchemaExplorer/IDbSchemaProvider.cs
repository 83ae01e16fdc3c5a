using System;

namespace SchemaExplorer
{
	/// <summary>
	/// Reads the catalog of one kind of database. DatabaseSchema and its objects call it when they
	/// are first asked for what it reads.
	/// </summary>
	public interface IDbSchemaProvider
	{
		string Name { get; }

		TableSchema[] GetTables(string connectionString, DatabaseSchema database);

		ViewSchema[] GetViews(string connectionString, DatabaseSchema database);

		CommandSchema[] GetCommands(string connectionString, DatabaseSchema database);

		/// <summary>The columns of a table or view, each marked when it is a member of the primary key.</summary>
		ColumnSchema[] GetColumns(string connectionString, TabularObjectBase table);

		/// <summary>The table's foreign keys.</summary>
		TableKeySchema[] GetTableKeys(string connectionString, TableSchema table);

		IndexSchema[] GetTableIndexes(string connectionString, TableSchema table);

		ExtendedProperty[] GetExtendedProperties(string connectionString, TableSchema table);

		ParameterSchema[] GetCommandParameters(string connectionString, CommandSchema command);

		CommandResultSchema[] GetCommandResultSchemas(string connectionString, CommandSchema command);
	}
}
