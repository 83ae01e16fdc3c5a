/*
 * Tests read a schema through SQLiteSchemaProvider from a SQLite database file on disk. Each test
 * calls GetDatabase to build a fresh DatabaseSchema, then checks table counts, key counts and
 * whether columns are key members. Because of the Ignore attribute on the fixture, NUnit skips
 * every test here until that attribute is removed.
 */
using System;
using System.IO;
using NUnit.Framework;

namespace SchemaExplorer.Tests
{
    [TestFixture, Ignore("SQLite dependencies required.")]
    public class SQLiteSchemaProviderTests
    {
        [Test]
        public void CreateDatabaseConnectionTest()
        {
            DatabaseSchema schema = GetDatabase();
            Assert.IsNotNull(schema);
            // The fixture database is expected to hold exactly five tables, so adding or dropping
            // a table in the .db3 file changes this number.
            Assert.AreEqual(5, schema.Tables.Count);
        }

        [Test]
        public void ValidateTablesExistTest()
        {
            DatabaseSchema schema = GetDatabase();
            Assert.IsTrue(schema.Tables.Contains("AgentSitesSearch"));
            Assert.IsTrue(schema.Tables.Contains("AgentSitesSearchParameter"));

            // AgentSitesSearch is expected to report no primary-key entries and exactly one
            // foreign-key entry at table level.
            Assert.AreEqual(0, schema.Tables["AgentSitesSearch"].PrimaryKeys.Count);
            Assert.AreEqual(1, schema.Tables["AgentSitesSearch"].ForeignKeys.Count);
        }

        [Test, Ignore("There currently is a bug with the retrieval of PrimaryKeys for this provider.")]
        public void ValidateManyToManyTableTest()
        {
            DatabaseSchema schema = GetDatabase();
            Assert.IsTrue(schema.Tables.Contains("AdvancedSearch"));
            Assert.IsTrue(schema.Tables.Contains("Filter"));
            Assert.IsTrue(schema.Tables.Contains("AdvancedSearchFilter"));

            Assert.AreEqual(1, schema.Tables["AdvancedSearch"].PrimaryKeys.Count);
            Assert.AreEqual(0, schema.Tables["AdvancedSearch"].ForeignKeys.Count);

            Assert.AreEqual(1, schema.Tables["Filter"].PrimaryKeys.Count);
            Assert.AreEqual(0, schema.Tables["Filter"].ForeignKeys.Count);

            // The link table is expected to carry a two-column composite primary key and no
            // foreign keys, unlike the two tables it joins.
            Assert.AreEqual(2, schema.Tables["AdvancedSearchFilter"].PrimaryKeys.Count);
            Assert.AreEqual(0, schema.Tables["AdvancedSearchFilter"].ForeignKeys.Count);
        }

        [Test]
        public void ValidateTableColumnsTest()
        {
            DatabaseSchema schema = GetDatabase();
            Assert.IsTrue(schema.Tables.Contains("AgentSitesSearch"));
            Assert.IsTrue(schema.Tables.Contains("AgentSitesSearchParameter"));

            TableSchema agentSitestSearch = schema.Tables["AgentSitesSearch"];
            Assert.AreEqual(4, agentSitestSearch.Columns.Count);
            Assert.IsTrue(agentSitestSearch.Columns.Contains("AgentSitesSearchID"));
            ColumnSchema searchKey = agentSitestSearch.Columns["AgentSitesSearchID"];
            // The same column name appears in both tables. It is a primary key member only on
            // AgentSitesSearch, and it counts as a foreign key member on both.
            Assert.IsTrue(searchKey.IsPrimaryKeyMember);
            Assert.IsTrue(searchKey.IsForeignKeyMember);

            TableSchema agentSitesSearchParameter = schema.Tables["AgentSitesSearchParameter"];
            Assert.AreEqual(4, agentSitesSearchParameter.Columns.Count);
            Assert.IsTrue(agentSitesSearchParameter.Columns.Contains("AgentSitesSearchID"));
            ColumnSchema paramKey = agentSitesSearchParameter.Columns["AgentSitesSearchID"];
            Assert.IsFalse(paramKey.IsPrimaryKeyMember);
            Assert.IsTrue(paramKey.IsForeignKeyMember);
        }

        private DatabaseSchema GetDatabase()
        {
            // Path.GetFullPath resolves the relative path against the process working directory.
            // The .db3 file is therefore found only when tests run from a directory two levels
            // below the one holding Source. The quotes around the path keep any spaces in it
            // intact within the connection string.
            string connectionString = string.Format("data source=\"{0}\"", Path.GetFullPath(@"..\..\Source\Tests\SchemaExplorer.Tests\SQLite\SQLiteSchemaProvider.db3"));
            return new DatabaseSchema(new SQLiteSchemaProvider(), connectionString);
        }
    }
}
