/*
 * Models a table whose foreign keys, indexes and extended properties are fetched from the provider
 * on first read and then kept, while PrimaryKeys is rebuilt from Columns on every read. Keys and
 * indexes look up their columns by name in the table's Columns. A foreign key finds its referenced
 * table in the database's Tables by owner and name, so that table must be listed when the key is
 * built.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SchemaExplorer
{
	public class TableSchema : TabularObjectBase
	{
		private SchemaObjectCollection<TableKeySchema> _foreignKeys;
		private SchemaObjectCollection<IndexSchema> _indexes;
		private List<ExtendedProperty> _extendedProperties;

		public TableSchema(DatabaseSchema database, string owner, string name) : base(database, owner, name)
		{
		}

		/// <summary>The columns of the primary key.</summary>
		public ColumnSchemaCollection PrimaryKeys
		{
			// A new collection on each read, so it follows any change to Columns; nothing is
			// cached.
			get { return new ColumnSchemaCollection(Columns.Where(column => column.IsPrimaryKeyMember)); }
		}

		/// <summary>The keys by which this table refers to other tables.</summary>
		public SchemaObjectCollection<TableKeySchema> ForeignKeys
		{
			get { return _foreignKeys ?? (_foreignKeys = new SchemaObjectCollection<TableKeySchema>(Database.Provider.GetTableKeys(Database.ConnectionString, this))); }
		}

		public SchemaObjectCollection<IndexSchema> Indexes
		{
			get { return _indexes ?? (_indexes = new SchemaObjectCollection<IndexSchema>(Database.Provider.GetTableIndexes(Database.ConnectionString, this))); }
		}

		public List<ExtendedProperty> ExtendedProperties
		{
			get { return _extendedProperties ?? (_extendedProperties = new List<ExtendedProperty>(Database.Provider.GetExtendedProperties(Database.ConnectionString, this))); }
		}

		/// <summary>
		/// Loads whatever the base loads, then keys and indexes; extended properties still wait for
		/// their first read.
		/// </summary>
		internal override void Load()
		{
			base.Load();
			_ = ForeignKeys;
			_ = Indexes;
		}
	}

	public class TableSchemaCollection : SchemaObjectCollection<TableSchema>
	{
		public TableSchemaCollection(IEnumerable<TableSchema> tables) : base(tables)
		{
		}

		public TableSchema this[string owner, string name]
		{
			// Owner and name both match ignoring case, so dbo.Orders finds DBO.orders.
			get { return Find(table => string.Equals(table.Owner, owner, StringComparison.OrdinalIgnoreCase) && string.Equals(table.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}
	}

	/// <summary>
	/// A foreign key: columns of this table that refer to the key columns of another.
	/// </summary>
	public class TableKeySchema : SchemaObjectBase
	{
		/// <param name="primaryKeyColumns">The referred columns; empty for the primary key of that table.</param>
		public TableKeySchema(TableSchema table, string name, IEnumerable<string> foreignKeyColumns, string primaryKeyOwner, string primaryKeyTable, IEnumerable<string> primaryKeyColumns)
			: base(table.Database, table.Owner, name)
		{
			ForeignKeyTable = table;
			// Each name is resolved through this table's Columns indexer, so key columns keep the
			// order the provider gave.
			ForeignKeyMemberColumns = new ColumnSchemaCollection(foreignKeyColumns.Select(column => table.Columns[column]));
			// The referenced table comes from the database's whole table list, not from this
			// table.
			PrimaryKeyTable = table.Database.Tables[primaryKeyOwner, primaryKeyTable];
			// With no referenced columns given, the referenced table's current primary key is
			// used: a key naming no columns on Customer gets Customer.PrimaryKeys.
			PrimaryKeyMemberColumns = primaryKeyColumns.Any() ? new ColumnSchemaCollection(primaryKeyColumns.Select(column => PrimaryKeyTable.Columns[column])) : PrimaryKeyTable.PrimaryKeys;
		}

		public TableSchema ForeignKeyTable { get; private set; }

		public ColumnSchemaCollection ForeignKeyMemberColumns { get; private set; }

		public TableSchema PrimaryKeyTable { get; private set; }

		public ColumnSchemaCollection PrimaryKeyMemberColumns { get; private set; }
	}

	public class IndexSchema : SchemaObjectBase
	{
		public IndexSchema(TableSchema table, string name, bool isPrimaryKey, bool isUnique, IEnumerable<string> columns)
			: base(table.Database, table.Owner, name)
		{
			IsPrimaryKey = isPrimaryKey;
			IsUnique = isUnique;
			// Columns keep the order given, which the SQL provider sorts by key ordinal.
			MemberColumns = new ColumnSchemaCollection(columns.Select(column => table.Columns[column]));
		}

		public bool IsPrimaryKey { get; private set; }

		public bool IsUnique { get; private set; }

		public ColumnSchemaCollection MemberColumns { get; private set; }
	}

	public class ExtendedProperty
	{
		public ExtendedProperty(string name, object value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }

		/// <summary>
		/// Kept as the provider returned it, with no conversion.
		/// </summary>
		public object Value { get; private set; }
	}
}
