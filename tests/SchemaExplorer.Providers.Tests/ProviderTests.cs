/*
 * Reads the sample database's schema through each provider in turn, one fixture instance per
 * SampleDatabase kind, and checks what DatabaseSchema, SchemaSelector, DataSourceManager and
 * DatabaseSchemaSerializer report. SampleDatabase is created once per fixture and supplies the
 * provider, connection string, owner, a Full helper that forms the provider's qualified names, and
 * Run for ad hoc SQL. Most tests build a fresh DatabaseSchema through Database(), so nothing
 * cached in one schema object carries into another. Where providers differ, the tests branch on
 * _kind: the SQLite database has no stored procedures and no extended properties.
 */
using System;
using System.Configuration;
using System.Data;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NUnit.Framework;
using SchemaExplorer.Serialization;

namespace SchemaExplorer.Tests
{
	/// <summary>
	/// The jobs of SchemaExplorer on the sample database, through each provider.
	/// </summary>
	[TestFixture(SampleDatabase.SQLite)]
	[TestFixture(SampleDatabase.SqlServer)]
	public class ProviderTests
	{
		/// <summary>
		/// The kind comes from the TestFixture attribute arguments, one fixture instance per kind.
		/// </summary>
		private readonly string _kind;
		/// <summary>
		/// Shared by every test of the fixture instance, so a test that changes it must undo the
		/// change.
		/// </summary>
		private SampleDatabase _db;

		public ProviderTests(string kind)
		{
			_kind = kind;
		}

		[OneTimeSetUp]
		public void MakeDatabase()
		{
			// Created once per fixture instance and disposed in DropDatabase.
			_db = new SampleDatabase(_kind);
		}

		[OneTimeTearDown]
		public void DropDatabase()
		{
			_db.Dispose();
		}

		private DatabaseSchema Database()
		{
			// A new schema object on every call; the deep-load test relies on getting two
			// independent ones.
			return new DatabaseSchema(_db.Provider, _db.ConnectionString);
		}

		/// <summary>
		/// Keeps the collection's order, so callers can compare either exact sequences or sets.
		/// </summary>
		private static string[] Names<T>(System.Collections.Generic.IEnumerable<T> items) where T : SchemaObjectBase
		{
			return items.Select(item => item.Name).ToArray();
		}

		[Test]
		public void ProvidersAreListedAndFoundAndMadeFromTheirTypeName()
		{
			Type type = _db.Provider.GetType();
			// The provider's name must appear exactly once in the registered list.
			Assert.AreEqual(1, DataSourceManager.GetProviders().Count(provider => provider.Name == _db.Provider.Name));
			Assert.AreEqual(1, Database().GetProviders().Count(provider => provider.GetType() == type));

			// Single throws on zero or several matches, so exactly one discovered provider must
			// show its type's short name.
			SchemaProvider found = DataSourceManager.FindProviders().Single(provider => provider.DisplayName == type.Name);
			// TypeName holds the assembly-qualified name, the form the SchemaProvider constructor
			// takes back below.
			Assert.AreEqual(type.AssemblyQualifiedName, found.TypeName);

			IDbSchemaProvider made = new SchemaProvider(type.AssemblyQualifiedName).CreateProvider();
			// A provider rebuilt from its type name alone reads the same database.
			CollectionAssert.Contains(Names(new DatabaseSchema(made, _db.ConnectionString).Tables), "Task");
		}

		[Test]
		public void TablesAndColumnsAreRead()
		{
			DatabaseSchema database = Database();
			Assert.AreEqual(_db.ConnectionString, database.ConnectionString);
			// Compared as a set because table order is not fixed; the view ProjectTask is not
			// among the tables.
			CollectionAssert.AreEquivalent(new[] { "Audit", "Project", "Task", "TaskTag" }, Names(database.Tables));

			TableSchema task = database.Tables[_db.Owner, "Task"];
			// Lookup by name ignores case and returns the same object as the owner-and-name lookup
			// within one schema.
			Assert.AreSame(task, database.Tables["task"]);
			// Full forms the owner-qualified name in the style of the provider under test.
			Assert.AreEqual(_db.Full("Task"), task.FullName);
			// Columns keep their declared order.
			Assert.AreEqual(new[] { "Id", "ProjectId", "Summary", "RowVersion" }, Names(task.Columns));

			ColumnSchema summary = task.Columns["Summary"];
			Assert.AreEqual(_db.Full("Task.Summary"), summary.FullName);
			// The native type's case differs between providers, so it is lowered before matching.
			StringAssert.Contains("varchar", summary.NativeType.ToLowerInvariant());
			Assert.AreEqual(200, summary.Size);
			Assert.IsTrue(summary.AllowDBNull);
			Assert.IsFalse(task.Columns["ProjectId"].AllowDBNull);
			// An unknown column name gives null rather than throwing.
			Assert.IsNull(task.Columns["Missing"]);
		}

		[Test]
		public void PrimaryAndForeignKeysAreRead()
		{
			DatabaseSchema database = Database();
			TableSchema task = database.Tables["Task"], tag = database.Tables["TaskTag"], project = database.Tables["Project"];

			Assert.AreEqual(new[] { "Id" }, Names(task.PrimaryKeys));
			// TaskTag's primary key has two columns, compared without regard to order.
			CollectionAssert.AreEquivalent(new[] { "TaskId", "Tag" }, Names(tag.PrimaryKeys));
			Assert.IsTrue(task.Columns["Id"].IsPrimaryKeyMember);
			Assert.IsFalse(task.Columns["ProjectId"].IsPrimaryKeyMember);

			// Task has exactly one foreign key, to Project.
			TableKeySchema key = task.ForeignKeys.Single();
			Assert.AreSame(task, key.ForeignKeyTable);
			Assert.AreSame(project, key.PrimaryKeyTable);
			Assert.AreEqual(new[] { "ProjectId" }, Names(key.ForeignKeyMemberColumns));
			// Key member columns resolve to the very objects in the referenced table's Columns,
			// not to copies.
			Assert.AreSame(project.Columns["Id"], key.PrimaryKeyMemberColumns.Single());
			// The key can also be fetched by its own name.
			Assert.AreSame(key, task.ForeignKeys[key.Name]);

			Assert.IsTrue(task.Columns["ProjectId"].IsForeignKeyMember);
			Assert.IsFalse(task.Columns["Id"].IsForeignKeyMember);
			// A column can be both a primary-key and a foreign-key member.
			Assert.IsTrue(tag.Columns["TaskId"].IsForeignKeyMember && tag.Columns["TaskId"].IsPrimaryKeyMember);
			Assert.IsEmpty(project.ForeignKeys);
		}

		[Test]
		public void IndexesAreRead()
		{
			DatabaseSchema database = Database();
			IndexSchema name = database.Tables["Project"].Indexes["IX_Project_Name"];
			Assert.IsTrue(name.IsUnique);
			Assert.IsFalse(name.IsPrimaryKey);
			Assert.AreEqual(new[] { "Name" }, Names(name.MemberColumns));

			IndexSchema summary = database.Tables["Task"].Indexes["IX_Task_Summary"];
			Assert.IsFalse(summary.IsUnique);
			// Members follow the index's own order: Summary comes before ProjectId although the
			// table declares ProjectId first.
			Assert.AreEqual(new[] { "Summary", "ProjectId" }, Names(summary.MemberColumns));

			// The primary key also appears as a unique index, its columns in index order, Tag
			// before TaskId.
			IndexSchema key = database.Tables["TaskTag"].Indexes.Single(index => index.IsPrimaryKey);
			Assert.IsTrue(key.IsUnique);
			Assert.AreEqual(new[] { "Tag", "TaskId" }, Names(key.MemberColumns));
		}

		[Test]
		public void ViewsCommandsAndExtendedPropertiesAreRead()
		{
			DatabaseSchema database = Database();
			ViewSchema view = database.Views.Single();
			Assert.AreEqual(_db.Full("ProjectTask"), view.FullName);
			Assert.AreEqual(new[] { "Name", "Summary" }, Names(view.Columns));
			// View columns report no foreign-key membership.
			Assert.IsFalse(view.Columns["Name"].IsForeignKeyMember);

			// The SQLite database has no procedures and no extended properties, so the test ends
			// after checking that both are empty.
			if (_kind == SampleDatabase.SQLite)
			{
				Assert.IsEmpty(database.Commands);
				Assert.IsEmpty(database.Tables["Task"].ExtendedProperties);
				return;
			}
			Assert.AreEqual(new[] { "Task_Count", "Task_Select" }, Names(database.Commands));
			ParameterSchema[] parameters = database.Commands["Task_Count"].Parameters.ToArray();
			// The return value is listed first, then the declared parameters, and an OUTPUT
			// parameter reports the InputOutput direction.
			Assert.AreEqual(new[] { "@RETURN_VALUE", "@ProjectId", "@Count" }, Names(parameters));
			Assert.AreEqual(new[] { ParameterDirection.ReturnValue, ParameterDirection.Input, ParameterDirection.InputOutput }, parameters.Select(p => p.Direction).ToArray());
			Assert.AreEqual("int", parameters[1].NativeType);

			CommandResultSchema result = database.Commands["Task_Select"].CommandResults.Single();
			// The first result set of a command is named "1".
			Assert.AreEqual("1", result.Name);
			Assert.AreEqual(new[] { "Id", "Summary" }, Names(result.Columns));
			Assert.AreEqual("int", result.Columns["Id"].NativeType);
			// A procedure with an OUTPUT parameter too.
			Assert.AreEqual(1, database.Commands["Task_Count"].CommandResults.Single().Columns.Count);

			ExtendedProperty description = database.Tables["Task"].ExtendedProperties.Single();
			// The description is read as the property named MS_Description.
			Assert.AreEqual("MS_Description", description.Name);
			Assert.AreEqual("Work to do", description.Value);
			Assert.IsEmpty(database.Tables["Project"].ExtendedProperties);
		}

		[Test]
		public void DeepLoadReadsEverythingWithTheTables()
		{
			// Made outside any schema object, and dropped in finally so later tests still count
			// four tables.
			_db.Run("CREATE TABLE Scratch (Id int NOT NULL, CONSTRAINT PK_Scratch PRIMARY KEY (Id))");
			try
			{
				DatabaseSchema deep = Database(), lazy = Database();
				// Deep loading is switched on before Tables is first read.
				deep.DeepLoad = true;
				Assert.IsNotNull(deep.Tables["Scratch"]);
				Assert.IsNotNull(lazy.Tables["Scratch"]);
				// The column is added after both schema objects have read their tables.
				_db.Run("ALTER TABLE Scratch ADD Note int NULL");

				// The deep schema read the columns together with the tables, so it misses the
				// column added later.
				Assert.AreEqual(new[] { "Id" }, Names(deep.Tables["Scratch"].Columns));
				// The lazy schema reads columns on first access, after the ALTER, so it sees Note.
				Assert.AreEqual(new[] { "Id", "Note" }, Names(lazy.Tables["Scratch"].Columns));
			}
			finally
			{
				_db.Run("DROP TABLE Scratch");
			}
		}

		[Test]
		public void SelectorExcludesByNameAndExpression()
		{
			// In the default mode the selector excludes whatever is named or matched.
			SchemaSelector selector = new SchemaSelector(_db.Provider, _db.ConnectionString);
			// The lowercase name still excludes Audit, so table names match regardless of case.
			selector.SelectedTables.Add(_db.Full("audit"));
			// The regular expression "Tag$" excludes TaskTag.
			selector.SchemaExpressions.Add("Tag$");
			selector.ColumnExpressions.Add("RowVersion$");
			// RowVersion is excluded by expression and ProjectId by name, leaving Id and Summary
			// in Task.
			selector.SelectedColumns.Add(_db.Full("Task.ProjectId"));
			// Only Task_Select stays; on SQLite there are no commands, so nothing is selected.
			selector.SelectedCommands.Add(_db.Full("Task_Count"));

			// ToTables turns the selection into a collection indexable by owner and name.
			TableSchemaCollection tables = selector.Tables.Selected().ToTables();
			CollectionAssert.AreEquivalent(new[] { "Project", "Task" }, Names(tables));
			Assert.AreEqual(new[] { "Id", "Summary" }, Names(tables[_db.Owner, "Task"].Columns.Selected().ToColumns()));
			Assert.AreEqual(_kind == SampleDatabase.SQLite ? new string[0] : new[] { "Task_Select" }, Names(selector.Database.Commands.Selected()));
		}

		[Test]
		public void SelectorIncludesOnlyWhatItNames()
		{
			// In IncludeOnly mode only what is named or matched is selected.
			SchemaSelector selector = new SchemaSelector(_db.Provider, _db.ConnectionString) { SelectMode = SelectMode.IncludeOnly };
			selector.SelectedTables.Add(_db.Full("Task"));
			// The optional "dbo." lets the expression match the full names of both providers; it
			// picks Project and the view ProjectTask.
			selector.SchemaExpressions.Add("^(dbo\\.)?Proj");
			CollectionAssert.AreEquivalent(new[] { "Project", "Task" }, Names(selector.Tables.Selected()));
			CollectionAssert.AreEquivalent(new[] { "ProjectTask" }, Names(selector.Database.Views.Selected()));
			// With no columns named or matched yet, every column of a selected table is selected.
			Assert.AreEqual(new[] { "Id", "Name" }, Names(selector.Tables["Project"].Columns.Selected()));

			selector.SelectedColumns.Add(_db.Full("Task.Summary"));
			// Matches full column names ending in ".Id", such as Task.Id and Project.Id.
			selector.ColumnExpressions.Add("\\.Id$");
			Assert.AreEqual(new[] { "Id", "Summary" }, Names(selector.Tables["Task"].Columns.Selected()));
			// Once columns are named or matched, Project.Name is no longer selected.
			Assert.IsEmpty(selector.Tables["Project"].Columns.Where(c => c.Name == "Name").Selected());

			// A database made without a selector selects everything.
			Assert.AreEqual(4, Database().Tables.Selected().Count());
		}

		[Test]
		public void StoredDataSourceIsFoundByName()
		{
			// The file name comes from the SchemaExplorer.DataSources app setting and is taken
			// relative to the test's base directory.
			string file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ConfigurationManager.AppSettings["SchemaExplorer.DataSources"]);
			// The first entry names a provider type that is not found; the second is the sample
			// database.
			new XElement("DataSources",
				new XElement("DataSource", new XAttribute("Name", "Other"), new XAttribute("Provider", "SchemaExplorer.Missing, SchemaExplorer"), new XAttribute("ConnectionString", "x")),
				new XElement("DataSource", new XAttribute("Name", "Tracker"), new XAttribute("Provider", _db.Provider.GetType().AssemblyQualifiedName), new XAttribute("ConnectionString", _db.ConnectionString)))
				.Save(file);
			try
			{
				// Both entries are listed in file order, including the one whose provider cannot
				// be made.
				Assert.AreEqual(new[] { "Other", "Tracker" }, DataSourceManager.DataSources.Select(source => source.Name).ToArray());

				DatabaseSchema stored = DatabaseSchemaSerializer.GetDatabaseSchemaFromName("Tracker");
				Assert.AreEqual(_db.ConnectionString, stored.ConnectionString);
				// The stored provider and connection string are enough to build a working
				// selector.
				SchemaSelector selector = new SchemaSelector(stored.Provider, stored.ConnectionString);
				CollectionAssert.Contains(Names(selector.Tables), "Task");

				// Lookup by name is case-sensitive: "tracker" does not find "Tracker" and throws
				// ArgumentException.
				Assert.Throws<ArgumentException>(() => DatabaseSchemaSerializer.GetDatabaseSchemaFromName("tracker"));
			}
			finally
			{
				File.Delete(file);
			}
			// With the file gone the list is empty, so DataSources is read again rather than kept
			// from the earlier access.
			Assert.IsEmpty(DataSourceManager.DataSources);
		}

		[Test]
		public void UnreachableDatabaseFailsToLoad()
		{
			// SQLite gets a random database path; SQL Server keeps its server but has "wrong" put
			// before the password, so "Password=abc" becomes "Password=wrongabc".
			string connectionString = _kind == SampleDatabase.SQLite
				? "data source=\"" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".db3") + "\""
				: _db.ConnectionString.Replace("Password=", "Password=wrong");
			// Nothing connects when the schema is constructed; the failure surfaces as a
			// DbException on the first read of Tables.
			Assert.That(() => new DatabaseSchema(_db.Provider, connectionString).Tables, Throws.InstanceOf<System.Data.Common.DbException>());
		}
	}
}
