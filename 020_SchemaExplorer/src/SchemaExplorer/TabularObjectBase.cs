using System;

namespace SchemaExplorer
{
	/// <summary>
	/// A table or view: an object with columns.
	/// </summary>
	public abstract class TabularObjectBase : SchemaObjectBase
	{
		private ColumnSchemaCollection _columns;

		protected TabularObjectBase(DatabaseSchema database, string owner, string name) : base(database, owner, name)
		{
		}

		public ColumnSchemaCollection Columns
		{
			get { return _columns ?? (_columns = new ColumnSchemaCollection(Database.Provider.GetColumns(Database.ConnectionString, this))); }
		}

		/// <summary>Reads what is otherwise read when first asked for (DeepLoad).</summary>
		internal virtual void Load()
		{
			_ = Columns;
		}
	}

	public class ViewSchema : TabularObjectBase
	{
		public ViewSchema(DatabaseSchema database, string owner, string name) : base(database, owner, name)
		{
		}
	}
}
