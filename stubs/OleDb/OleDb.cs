// Stand-in for the Access engine behind System.Data.OleDb (the Jet OLE DB provider), which Mono
// leaves unimplemented (its OleDbConnection throws NotImplementedException). It holds the OleDb
// members that the database configurator (018) calls and keeps the database in a SQLite file at
// the connection string's Data Source (Microsoft.Data.Sqlite on the system's libsqlite3). Opening
// fails when that file is missing, as Jet does; the Jet database password is not kept (SQLite has
// none). It is compiled into 018 (see WMSConfiger.csproj), where these types take the place of
// the framework's.
using System.Data.Common;
using Microsoft.Data.Sqlite;

namespace System.Data.OleDb
{
    internal class OleDbConnection : SqliteConnection
    {
        public OleDbConnection(string connectionString) : base(ToSqlite(connectionString))
        {
        }

        private static string ToSqlite(string connectionString)
        {
            DbConnectionStringBuilder jet = new DbConnectionStringBuilder { ConnectionString = connectionString };
            return new SqliteConnectionStringBuilder { DataSource = (string)jet["Data Source"], Mode = SqliteOpenMode.ReadWrite }.ToString();
        }
    }

    internal class OleDbCommand : SqliteCommand
    {
    }
}
