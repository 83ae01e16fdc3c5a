using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using Microsoft.Data.Sqlite;
using NUnit.Framework;
using SqlServerStandIn;

namespace SchemaExplorer.Tests
{
	/// <summary>
	/// The tests' sample database, made anew: a SQLite file in the temporary folder, or a database on
	/// the SQL Server stand-in (started here on a free port of the host of its own config, on the
	/// MariaDB that .ci/run starts). Both hold the same tables, keys, indexes and view; SQL Server
	/// also two procedures and an extended property.
	/// </summary>
	public sealed class SampleDatabase : IDisposable
	{
		public const string SQLite = "SQLite", SqlServer = "SqlServer";

		private static readonly string[] Tables =
		{
			"CREATE TABLE Project (Id int NOT NULL, Name nvarchar(50) NOT NULL, CONSTRAINT PK_Project PRIMARY KEY (Id))",
			@"CREATE TABLE Task (Id int NOT NULL, ProjectId int NOT NULL, Summary nvarchar(200) NULL, RowVersion int NULL,
  CONSTRAINT PK_Task PRIMARY KEY (Id), CONSTRAINT FK_Task_Project FOREIGN KEY (ProjectId) REFERENCES Project (Id))",
			"CREATE TABLE Audit (Id int NOT NULL, Note nvarchar(100) NULL, CONSTRAINT PK_Audit PRIMARY KEY (Id))",
			@"CREATE TABLE TaskTag (TaskId int NOT NULL, Tag nvarchar(20) NOT NULL,
  CONSTRAINT PK_TaskTag PRIMARY KEY (Tag, TaskId), CONSTRAINT FK_TaskTag_Task FOREIGN KEY (TaskId) REFERENCES Task (Id))",
			"CREATE UNIQUE INDEX IX_Project_Name ON Project (Name)",
			"CREATE INDEX IX_Task_Summary ON Task (Summary, ProjectId)",
			"CREATE VIEW ProjectTask AS SELECT p.Name, t.Summary FROM Project p JOIN Task t ON t.ProjectId = p.Id",
		};

		private static readonly string[] SqlServerOnly =
		{
			"CREATE PROCEDURE dbo.Task_Select @ProjectId int AS SELECT Id, Summary FROM dbo.Task WHERE ProjectId = @ProjectId",
			"CREATE PROCEDURE dbo.Task_Count @ProjectId int, @Count int OUTPUT AS SELECT COUNT(*) FROM dbo.Task WHERE ProjectId = @ProjectId",
			"EXEC sp_addextendedproperty N'MS_Description', N'Work to do', N'SCHEMA', N'dbo', N'TABLE', N'Task'",
		};

		private readonly TdsServer _server;
		private readonly string _file, _master, _name;

		public SampleDatabase(string kind)
		{
			Kind = kind;
			if (kind == SQLite)
			{
				_file = Path.Combine(Path.GetTempPath(), "schema-" + Guid.NewGuid().ToString("N") + ".db3");
				Provider = new SQLiteSchemaProvider();
				ConnectionString = "data source=\"" + _file + "\"";
				Owner = "";
				Run(new SqliteConnection(ConnectionString), Tables);
				return;
			}
			Dictionary<string, string> settings = Program.Settings(Path.Combine(TestContext.CurrentContext.TestDirectory, "SqlServerStandIn.exe"));
			string host = settings["Listen"].Substring(0, settings["Listen"].LastIndexOf(':'));
			settings["Listen"] = host + ":0";
			_server = new TdsServer(settings);
			_server.Start();
			_name = "schema_" + Guid.NewGuid().ToString("N").Substring(0, 8);
			_master = "Data Source=" + host + "," + _server.EndPoint.Port + ";User ID=" + settings["User"] + ";Password=" + settings["Password"];
			Provider = new SqlSchemaProvider();
			ConnectionString = _master + ";Initial Catalog=" + _name;
			Owner = "dbo";
			Run(new SqlConnection(_master), "CREATE DATABASE " + _name);
			Run(new SqlConnection(ConnectionString), Tables);
			Run(new SqlConnection(ConnectionString), SqlServerOnly);
		}

		public string Kind { get; private set; }

		public IDbSchemaProvider Provider { get; private set; }

		public string ConnectionString { get; private set; }

		/// <summary>"dbo" on SQL Server; SQLite has no schemas.</summary>
		public string Owner { get; private set; }

		/// <summary>The full name of a table ("dbo.Task" or "Task") or of its column ("dbo.Task.Id").</summary>
		public string Full(string name)
		{
			return Owner == "" ? name : Owner + "." + name;
		}

		/// <summary>Runs each statement.</summary>
		public void Run(DbConnection connection, params string[] statements)
		{
			using (connection)
			{
				connection.Open();
				foreach (string statement in statements)
				{
					DbCommand command = connection.CreateCommand();
					command.CommandText = statement;
					command.ExecuteNonQuery();
				}
			}
		}

		/// <summary>Runs the statements on the sample database.</summary>
		public void Run(params string[] statements)
		{
			Run(Kind == SQLite ? (DbConnection)new SqliteConnection(ConnectionString) : new SqlConnection(ConnectionString), statements);
		}

		public void Dispose()
		{
			if (Kind == SQLite)
			{
				SqliteConnection.ClearAllPools();
				File.Delete(_file);
				return;
			}
			SqlConnection.ClearAllPools();
			Run(new SqlConnection(_master), "DROP DATABASE " + _name);
			_server.Stop();
		}
	}
}
