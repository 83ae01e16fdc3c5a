using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SchemaExplorer
{
	public enum SelectMode
	{
		/// <summary>Everything but what the lists and expressions name.</summary>
		Exclude,
		/// <summary>Only what the lists and expressions name; a table's columns all, while no column is named.</summary>
		IncludeOnly
	}

	/// <summary>
	/// Chooses the tables, columns and commands of a database by full name ("dbo.Task",
	/// "dbo.Task.Id") and by regular expressions on the full name. The extension Selected() applies
	/// the choice to the objects of its database.
	/// </summary>
	public class SchemaSelector
	{
		public SchemaSelector()
		{
			SelectedTables = new List<string>();
			SelectedColumns = new List<string>();
			SelectedCommands = new List<string>();
			SchemaExpressions = new List<string>();
			ColumnExpressions = new List<string>();
		}

		public SchemaSelector(IDbSchemaProvider provider, string connectionString) : this()
		{
			Database = new DatabaseSchema(provider, connectionString) { Selector = this };
		}

		public DatabaseSchema Database { get; private set; }

		public List<string> SelectedTables { get; private set; }

		public List<string> SelectedColumns { get; private set; }

		public List<string> SelectedCommands { get; private set; }

		/// <summary>Expressions on the full names of tables, views and commands.</summary>
		public List<string> SchemaExpressions { get; private set; }

		/// <summary>Expressions on the full names of columns.</summary>
		public List<string> ColumnExpressions { get; private set; }

		public SelectMode SelectMode { get; set; }

		public bool DeepLoad
		{
			get { return Database.DeepLoad; }
			set { Database.DeepLoad = value; }
		}

		public TableSchemaCollection Tables
		{
			get { return Database.Tables; }
		}

		internal bool IsSelected(SchemaObjectBase item)
		{
			bool column = item is ColumnSchema;
			List<string> names = column ? SelectedColumns : item is CommandSchema ? SelectedCommands : SelectedTables;
			List<string> expressions = column ? ColumnExpressions : SchemaExpressions;
			bool named = names.Contains(item.FullName, StringComparer.OrdinalIgnoreCase)
				|| expressions.Any(expression => Regex.IsMatch(item.FullName, expression, RegexOptions.IgnoreCase));
			if (SelectMode == SelectMode.Exclude)
				return !named;
			return named || column && names.Count == 0 && expressions.Count == 0;
		}
	}

	public static class SchemaSelectorExtensions
	{
		/// <summary>The items that the SchemaSelector of their database chooses; all, for a database made without one.</summary>
		public static IEnumerable<T> Selected<T>(this IEnumerable<T> items) where T : SchemaObjectBase
		{
			return items.Where(item => item.Database.Selector == null || item.Database.Selector.IsSelected(item));
		}

		public static TableSchemaCollection ToTables(this IEnumerable<TableSchema> tables)
		{
			return new TableSchemaCollection(tables);
		}

		public static ColumnSchemaCollection ToColumns(this IEnumerable<ColumnSchema> columns)
		{
			return new ColumnSchemaCollection(columns);
		}
	}
}
