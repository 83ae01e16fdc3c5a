using SchemaExplorer;

namespace CodeSmith.SchemaHelper
{
	/// <summary>
	/// The entity that a table maps to.
	/// </summary>
	public class Entity
	{
		public Entity(TableSchema table)
		{
			Table = table;
		}

		public TableSchema Table { get; private set; }
	}
}
