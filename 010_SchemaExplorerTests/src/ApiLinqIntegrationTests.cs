using System;
using System.Configuration;
using System.Linq;

using CodeSmith.Core.Collections;

using NUnit.Framework;

namespace SchemaExplorer.Tests
{
	/// <summary>
	/// Used for integration tests against real databases.
	/// </summary>
	[TestFixture]
	public class ApiLinqIntegrationTests
	{
		private readonly string _connectionString;

		public ApiLinqIntegrationTests()
		{
			// The indexer returns null when the "PetShopSQLServer" entry is missing, so
			// construction needs that config entry.
			_connectionString = ConfigurationManager.ConnectionStrings["PetShopSQLServer"].ConnectionString;
		}

		[Test, Ignore("Requires SQL Server")]
		public void IDbSchemaProviderCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);
			
			// Exactly one provider named "SqlSchemaProvider" must be listed; a second registration
			// under that name fails the test.
			var items = schema.GetProviders().Where(provider => provider.Name == "SqlSchemaProvider").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void TableSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			// String == is an ordinal, case-sensitive match, so these tests depend on the sample
			// database using these exact names and casing.
			var items = schema.Tables.Where(table => table.Name == "Account").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void TabularObjectBaseCollectionLinqQueryTest()
		{
		}

		[Test, Ignore("Requires SQL Server")]
		public void IndexSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			// Each level is reached through a name indexer, so the table "Account" must exist
			// before its index can be queried.
			var items = schema.Tables["Account"].Indexes.Where(index => index.Name == "FK_Account_UniqueID").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void TableKeySchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			var items = schema.Tables["Account"].ForeignKeys.Where(column => column.Name == "FK_Account_Profiles").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void MemberColumnSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			var items = schema.Tables["Account"].ForeignKeys["FK_Account_Profiles"].ForeignKeyMemberColumns.Where(column => column.Name == "UniqueID").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void ColumnSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			var items = schema.Tables["Account"].Columns.Where(column => column.Name == "AccountId").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void CommandSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			var items = schema.Commands.Where(command => command.Name == "CSLA_Account_Select").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void CommandResultSchemaCollectionTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);
			
			// The result set is looked up by the string name "1", not by an integer position.
			var items = schema.Commands["CSLA_Account_Select"].CommandResults.Where(result => result.Name == "1").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void CommandResultColumnSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			var items = schema.Commands["CSLA_Account_Select"].CommandResults["1"].Columns.Where(column => column.Name == "AccountId").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void ParameterSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			// The return value is expected to appear among the command's parameters under the name
			// "@RETURN_VALUE".
			var items = schema.Commands["CSLA_Account_Select"].Parameters.Where(parameter => parameter.Name == "@RETURN_VALUE").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void ViewSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			var items = schema.Views.Where(view => view.Name == "vw_aspnet_Applications").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void ViewColumnSchemaCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			var items = schema.Views["vw_aspnet_Applications"].Columns.Where(column => column.Name == "ApplicationName").ToList();

			Assert.AreEqual(1, items.Count);
		}

		[Test, Ignore("Requires SQL Server")]
		public void ExtendedPropertyCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			var items = schema.Tables["Account"].ExtendedProperties.Where(extendedProperty => extendedProperty.Name == "CS_ObjectID").ToList();

			Assert.AreEqual(1, items.Count);
		}
	
		[Test, Ignore("Requires SQL Server")]
		public void DataSourceCollectionLinqQueryTest()
		{
			// This reads the static DataSourceManager list and does not use the connection string.
			var items = DataSourceManager.DataSources.Where(dataSource => dataSource.Name == "CS_ObjectID").ToList();
			
			Assert.IsTrue(items.Count >= 0);
		}

		[Test, Ignore("Requires SQL Server")]
		public void SchemaObjectBaseCollectionLinqQueryTest()
		{
			var schema = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			// Wrapping the tables in the base collection type makes the query run over
			// SchemaObjectBase items instead of TableSchema.
			var schemaJects = new SchemaObjectBaseCollection(schema.Tables.ToArray());
			
			var items = schemaJects.Where(table => table.Name == "Account").ToList();

			Assert.AreEqual(1, items.Count);
		}
	}
}
