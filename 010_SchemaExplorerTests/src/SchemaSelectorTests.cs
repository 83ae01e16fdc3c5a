/*
 * Tests drive SchemaSelector, which filters a database's tables and columns. Each test loads a
 * stored provider and connection through GetDatabaseSchema, adds names or patterns to the
 * selector's collections, and may switch SelectMode. It then reads Tables.Selected() and
 * Columns.Selected() to check what remains. In the default mode the added names are left out, and
 * under SelectMode.IncludeOnly only they are kept. Every test carries an Ignore attribute because
 * it needs a reachable SQL Server holding the stored "Tracker" database.
 */
using System;
using System.Linq;

using FluentAssertions;
using NUnit.Framework;

namespace SchemaExplorer.Tests
{
    using SchemaExplorer.Serialization;

    [TestFixture]
    public class SchemaSelectorTests
    {
        [OneTimeSetUp]
        public void SetUp()
        {
            // Console is routed to TestContext.Progress so the table and column listings appear in
            // the runner's output while each test runs, not only after it finishes.
            Console.SetOut(TestContext.Progress);
        }

        [Test]
        [Ignore("Requires SQL Server")]
        public void DefaultCollectionCheck()
        {
            // The selector is built with no provider or connection string, so only the default
            // non-null state of its collections is checked, not any database content.
            var databaseSchema = new SchemaSelector();

            databaseSchema.Should().NotBeNull();
            databaseSchema.SelectedTables.Should().NotBeNull();
            databaseSchema.SelectedColumns.Should().NotBeNull();
            databaseSchema.SelectedCommands.Should().NotBeNull();
            databaseSchema.SchemaExpressions.Should().NotBeNull();
            databaseSchema.ColumnExpressions.Should().NotBeNull();
        }

        [Test]
        [Ignore("Requires SQL Server")]
        public void DefaultIncludeAll()
        {
            var databaseSchema = GetDatabaseSchema("Tracker");

            databaseSchema.Database.Should().NotBeNull();
            databaseSchema.SelectedTables.Should().NotBeNull();
            databaseSchema.SelectedColumns.Should().NotBeNull();
            databaseSchema.SelectedCommands.Should().NotBeNull();

            // With no names added and the default mode, every table is expected to count as
            // selected, so the result must not be empty.
            var tables = databaseSchema.Tables.Selected().ToTables();
            tables.Should().NotBeEmpty();

            foreach (var table in tables)
            {
                Console.WriteLine("Table: {0}", table);
            }
        }

        [Test]
        [Ignore("Requires SQL Server")]
        public void ExcludeAudit()
        {
            var databaseSchema = GetDatabaseSchema("Tracker");

            databaseSchema.Database.Should().NotBeNull();

            // Exclude Audit from Database
            databaseSchema.SelectedTables.Add("dbo.Audit");

            // Names in SelectedTables use the owner.table form. In the default mode, the added
            // dbo.Audit is expected to be left out while dbo.Task stays.
            var tables = databaseSchema.Tables.Selected().ToTables();
            tables.Should().NotBeEmpty();

            tables.Should().Contain(s => s.FullName == "dbo.Task");
            tables.Should().NotContain(s => s.FullName == "dbo.Audit");

            foreach (var table in tables)
            {
                Console.WriteLine("Table: {0}", table);
            }
        }

        [Test]
        [Ignore("Requires SQL Server")]
        public void ExcludeAuditAndRowVersionColumns()
        {
            var databaseSchema = GetDatabaseSchema("Tracker");

            databaseSchema.Database.Should().NotBeNull();

            // Exclude Audit from Database
            databaseSchema.SelectedTables.Add("dbo.Audit");

            // Exclude RowVersion from all Tables
            databaseSchema.ColumnExpressions.Add("RowVersion$");

            // Besides the table exclusion, the "RowVersion$" entry in ColumnExpressions is
            // expected to drop each column whose name ends in RowVersion from every table. The
            // assertions below check this on dbo.Task.
            var tables = databaseSchema.Tables.Selected().ToTables();
            tables.Should().NotBeEmpty();

            tables.Should().Contain(s => s.FullName == "dbo.Task");
            tables.Should().NotContain(s => s.FullName == "dbo.Audit");

            // The indexer takes owner and table name as separate arguments, while FullName joins
            // them with a dot, as in "dbo.Task".
            var table = tables["dbo", "Task"];
            table.Should().NotBeNull();

            // Columns are filtered separately through Columns.Selected(), so a table that is
            // selected can still expose fewer columns than it has.
            var columns = table.Columns.Selected().ToList();
            columns.Should().Contain(s => s.FullName == "dbo.Task.Id");
            columns.Should().NotContain(s => s.FullName == "dbo.Task.RowVersion");

            foreach (var t in tables)
            {
                Console.WriteLine("Table: {0}", t);

                foreach (var column in t.Columns.Selected())
                    Console.WriteLine("  Column: {0}", column);
            }
        }

        [Test]
        [Ignore("Requires SQL Server")]
        public void IncludeTask()
        {
            var databaseSchema = GetDatabaseSchema("Tracker");

            databaseSchema.Database.Should().NotBeNull();

            // Include only Task from Database
            databaseSchema.SelectedTables.Add("dbo.Task");
            // IncludeOnly reverses the meaning of SelectedTables: the single added name becomes
            // the whole result, hence HaveCount(1). The mode is set after the name is added, and
            // tables are read only once both steps are done.
            databaseSchema.SelectMode = SelectMode.IncludeOnly;

            var tables = databaseSchema.Tables.Selected().ToTables();
            tables.Should().NotBeEmpty();

            tables.Should().HaveCount(1);

            tables.Should().Contain(s => s.FullName == "dbo.Task");
            tables.Should().NotContain(s => s.FullName == "dbo.Audit");

            foreach (var table in tables)
            {
                Console.WriteLine("Table: {0}", table);

                foreach (var column in table.Columns.Selected())
                    Console.WriteLine("  Column: {0}", column);
            }
        }

        [Test]
        [Ignore("Requires SQL Server")]
        public void IncludeTaskColumns()
        {
            var databaseSchema = GetDatabaseSchema("Tracker");

            databaseSchema.Database.Should().NotBeNull();
            // DeepLoad is set on the Database object here, on top of the selector-level flag set
            // in GetDatabaseSchema.
            databaseSchema.Database.DeepLoad = true;

            // Include only Task from Database
            databaseSchema.SelectedTables.Add("dbo.Task");
            
            // Include only the Id and Summary columns from the Task table 
            databaseSchema.SelectedColumns.Add("dbo.Task.Id");
            databaseSchema.SelectedColumns.Add("dbo.Task.Summary");
            
            // In IncludeOnly mode, SelectedColumns narrows dbo.Task to the two named columns. The
            // assertions check that Id is kept and that RowVersion, which is not in the list, is
            // dropped.
            databaseSchema.SelectMode = SelectMode.IncludeOnly;

            var tables = databaseSchema.Tables.Selected().ToTables();
            tables.Should().NotBeEmpty();

            tables.Should().HaveCount(1);

            tables.Should().Contain(s => s.FullName == "dbo.Task");
            tables.Should().NotContain(s => s.FullName == "dbo.Audit");

            var table = tables["dbo", "Task"];
            table.Should().NotBeNull();

            var columns = table.Columns.Selected().ToColumns();
            columns.Should().Contain(s => s.FullName == "dbo.Task.Id");
            columns.Should().NotContain(s => s.FullName == "dbo.Task.RowVersion");
            
            foreach (var t in tables)
            {
                Console.WriteLine("Table: {0}", t);
                
                foreach (var column in t.Columns.Selected())
                    Console.WriteLine("  Column: {0}", column);

                // Primary and foreign keys are listed straight from the table, not through a
                // Selected() filter, so the column selection does not narrow them.
                foreach (var key in t.PrimaryKeys)
                {
                    Console.WriteLine("  Primary Key: {0}", key);
                }

                foreach (var key in t.ForeignKeys)
                {
                    Console.WriteLine("  Foreign Key: {0}", key);

                    foreach (var column in key.ForeignKeyMemberColumns)
                        Console.WriteLine("     Column: {0}", column);
                }
            }
        }

        private SchemaSelector GetDatabaseSchema(string name)
        {
            // The name looks up a saved provider and connection string. A new SchemaSelector is
            // built from them so each test gets its own selector, and selections made in one test
            // do not carry into another.
            var storedDatabaseSchema = DatabaseSchemaSerializer.GetDatabaseSchemaFromName(name);

            var databaseSchema = new SchemaSelector(storedDatabaseSchema.Provider, storedDatabaseSchema.ConnectionString);
            // DeepLoad is set before any caller reads tables from the returned selector.
            databaseSchema.DeepLoad = true;

            return databaseSchema;
        }
    }
}
