/*
 * Runs against both sample databases, SQLite and SQL Server, through the string each fixture
 * passes to the constructor. It checks that AssociationEntity wraps the member's table, the
 * primary-key side of Task's only foreign key, in a new Entity on each call.
 */
using System.Linq;
using NUnit.Framework;
using SchemaExplorer;
using SchemaExplorer.Tests;

namespace CodeSmith.SchemaHelper.Tests
{
	[TestFixture(SampleDatabase.SQLite)]
	[TestFixture(SampleDatabase.SqlServer)]
	public class AssociationEntityTests
	{
		private readonly string _kind;

		public AssociationEntityTests(string kind)
		{
			_kind = kind;
		}

		[Test]
		public void AssociationEntityIsANewEntityOfTheMembersTable()
		{
			using (SampleDatabase db = new SampleDatabase(_kind))
			{
				TableSchema project = new DatabaseSchema(db.Provider, db.ConnectionString).Tables["Task"].ForeignKeys.Single().PrimaryKeyTable;
				AssociationMember member = new AssociationMember(project);

				Entity entity = member.AssociationEntity();

				Assert.AreSame(project, entity.Table);
				// The expected name comes from db.Full, so the same assert fits both databases.
				Assert.AreEqual(db.Full("Project"), entity.Table.FullName);
				Assert.AreNotSame(entity, member.AssociationEntity());
			}
		}
	}
}
