using System;
using System.Configuration;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.Serialization;

using NUnit.Framework;

namespace SchemaExplorer.Tests
{
	/// <summary>
	/// Used for integration tests against real databases.
	/// </summary>
	[TestFixture]
	public class DatabaseSchemaTests
	{
		private readonly string _connectionString;
		
		public DatabaseSchemaTests()
		{
			// The indexer returns null when no "PetShopSQLServer" entry exists in the config file,
			// so the fixture cannot be constructed without that entry.
			_connectionString = ConfigurationManager.ConnectionStrings["PetShopSQLServer"].ConnectionString;
		}
		
		[OneTimeSetUp]
		public void SetUp()
		{
			// Sends Console output to NUnit's progress stream, so the timing lines appear while
			// the tests run.
			Console.SetOut(TestContext.Progress);
		}

		[Test, Ignore("Requires SQL Server")]
		public void TablesCountTest()
		{
			// The timer starts before the schema is built, so the reported time includes
			// constructing DatabaseSchema and loading the collection.
			var stopWatch = Stopwatch.StartNew();

			var database = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			Assert.AreEqual(_connectionString, database.ConnectionString);
			Assert.IsTrue(database.Tables.Count > 0);

			Console.WriteLine("Time: {0} ms", stopWatch.ElapsedMilliseconds);
		}

		[Test, Ignore("Requires SQL Server")]
		public void ViewCountTest()
		{
			var stopWatch = Stopwatch.StartNew();

			var database = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			Assert.AreEqual(_connectionString, database.ConnectionString);
			Assert.IsTrue(database.Views.Count > 0);

			Console.WriteLine("Time: {0} ms", stopWatch.ElapsedMilliseconds);
		}

		[Test, Ignore("Requires SQL Server")]
		public void CommandCountTest()
		{
			var stopWatch = Stopwatch.StartNew();

			DatabaseSchema database = new DatabaseSchema(new SqlSchemaProvider(), _connectionString);

			Assert.AreEqual(_connectionString, database.ConnectionString);
			Assert.IsTrue(database.Commands.Count > 0);

			Console.WriteLine("Time: {0} ms", stopWatch.ElapsedMilliseconds);
		}

		[Test, Ignore("Requires SQL Server")]
		public void TestLicensingIntegrationTest()
		{
			// Creates the instance without running any constructor, so the private fields it
			// depends on are set by reflection below.
			var database = FormatterServices.GetUninitializedObject(typeof (DatabaseSchema)) as DatabaseSchema;
			FieldInfo[] fields = typeof (DatabaseSchema).GetFields(BindingFlags.NonPublic | BindingFlags.Instance);
			var provider = new SqlSchemaProvider();

			foreach (FieldInfo field in fields)
			{
				// Any private field of type IDbSchemaProvider receives the same provider instance
				// that GetCommands is called on below.
				if (field.FieldType == typeof (IDbSchemaProvider))
					field.SetValue(database, provider);

				if (field.Name == "_providerType")
					field.SetValue(database, typeof (SqlSchemaProvider));

				if (field.Name == "_database")
					field.SetValue(database, database);

				if (field.Name == "_connectionString")
					field.SetValue(database, "connection string");
			}

			// The configured connection string is passed here, not the value just written into the
			// _connectionString field.
			CommandSchema[] commands = provider.GetCommands(_connectionString, database);

			Assert.IsTrue(commands.Length != 0);
		}
	}
}
