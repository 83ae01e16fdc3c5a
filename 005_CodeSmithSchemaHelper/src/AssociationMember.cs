using SchemaExplorer;

namespace CodeSmith.SchemaHelper
{
	/// <summary>
	/// One side of an association between entities: the table that it reaches.
	/// </summary>
	public class AssociationMember
	{
		public AssociationMember(TableSchema table)
		{
			Table = table;
		}

		public TableSchema Table { get; private set; }
	}
}
