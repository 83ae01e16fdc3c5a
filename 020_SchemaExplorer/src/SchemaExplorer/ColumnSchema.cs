using System;
using System.Collections.Generic;
using System.Linq;

namespace SchemaExplorer
{
	/// <summary>
	/// A column of a table, view or command result.
	/// </summary>
	public class ColumnSchema : SchemaObjectBase
	{
		public ColumnSchema(SchemaObjectBase parent, string name, string nativeType, int size, bool allowDBNull, bool isPrimaryKeyMember)
			: base(parent.Database, parent.Owner, name)
		{
			Parent = parent;
			NativeType = nativeType;
			Size = size;
			AllowDBNull = allowDBNull;
			IsPrimaryKeyMember = isPrimaryKeyMember;
		}

		/// <summary>The table, view or command result that holds the column.</summary>
		public SchemaObjectBase Parent { get; private set; }

		/// <summary>"dbo.Task.Id".</summary>
		public override string FullName
		{
			get { return Parent.FullName + "." + Name; }
		}

		/// <summary>The database's own name of the type ("nvarchar").</summary>
		public string NativeType { get; private set; }

		/// <summary>The length of a text or binary type; 0 where the type has none.</summary>
		public int Size { get; private set; }

		public bool AllowDBNull { get; private set; }

		public bool IsPrimaryKeyMember { get; private set; }

		public bool IsForeignKeyMember
		{
			get
			{
				TableSchema table = Parent as TableSchema;
				return table != null && table.ForeignKeys.Any(key => key.ForeignKeyMemberColumns.Contains(this));
			}
		}
	}

	public class ColumnSchemaCollection : SchemaObjectCollection<ColumnSchema>
	{
		public ColumnSchemaCollection(IEnumerable<ColumnSchema> columns) : base(columns)
		{
		}
	}
}
