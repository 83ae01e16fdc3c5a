using System;
using System.Collections.Generic;

namespace SchemaExplorer
{
	/// <summary>
	/// A named object of a database's schema (table, view, column, command, ...).
	/// </summary>
	public abstract class SchemaObjectBase
	{
		protected DatabaseSchema _database;
		protected string _owner;
		protected string _name;

		protected SchemaObjectBase(DatabaseSchema database, string owner, string name)
		{
			_database = database;
			_owner = owner ?? string.Empty;
			_name = name;
		}

		public DatabaseSchema Database
		{
			get { return _database; }
		}

		/// <summary>The schema that holds the object ("dbo"); empty where the database has none.</summary>
		public string Owner
		{
			get { return _owner; }
		}

		public string Name
		{
			get { return _name; }
		}

		/// <summary>The owner and the name ("dbo.Task"), or the name alone.</summary>
		public virtual string FullName
		{
			get { return _owner.Length == 0 ? _name : _owner + "." + _name; }
		}

		public override string ToString()
		{
			return FullName;
		}
	}

	/// <summary>
	/// Schema objects in the provider's order, also found by name.
	/// </summary>
	public class SchemaObjectCollection<T> : List<T> where T : SchemaObjectBase
	{
		public SchemaObjectCollection(IEnumerable<T> items) : base(items)
		{
		}

		/// <summary>The first item of that name; null when there is none.</summary>
		public T this[string name]
		{
			get { return Find(item => string.Equals(item.Name, name, StringComparison.OrdinalIgnoreCase)); }
		}

		public bool Contains(string name)
		{
			return this[name] != null;
		}
	}

	public class SchemaObjectBaseCollection : SchemaObjectCollection<SchemaObjectBase>
	{
		public SchemaObjectBaseCollection(SchemaObjectBase[] items) : base(items)
		{
		}
	}
}
