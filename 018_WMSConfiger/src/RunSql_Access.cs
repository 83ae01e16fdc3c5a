using System;
using System.Data.OleDb;
using System.Text;

namespace WMSConfiger
{
    /// <summary>
    /// 执行Access的sql语句: Access runs one statement a command, so the script is split on ";"; a
    /// failing statement is reported and the next one still runs.
    /// </summary>
    public class RunSql_Access : IRunSql
    {
        public string RunSql(string sql, DbConfigInfo dbconfig)
        {
            StringBuilder errors = new StringBuilder();
            OleDbConnection conn = new OleDbConnection(dbconfig.connectionstring);
            try
            {
                conn.Open();
                foreach (string statement in sql.Split(';'))
                {
                    if (statement.Trim() == "") continue;
                    try
                    {
                        OleDbCommand cmd = new OleDbCommand();
                        cmd.Connection = conn;
                        cmd.CommandText = statement;
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception err)
                    {
                        errors.AppendLine(err.Message);
                    }
                }
            }
            catch (Exception err)
            {
                errors.AppendLine(err.Message);
            }
            finally
            {
                conn.Close();
            }
            return errors.ToString();
        }
    }
}
