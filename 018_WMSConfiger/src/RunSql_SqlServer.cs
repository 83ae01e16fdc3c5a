using System;
using System.Data.SqlClient;
using System.Text;
using System.Text.RegularExpressions;

namespace WMSConfiger
{
    /// <summary>
    /// 执行SqlServer的sql语句: the script is split into batches on GO lines; a failing batch is
    /// reported and the next one still runs.
    /// </summary>
    public class RunSql_SqlServer : IRunSql
    {
        public string RunSql(string sql, DbConfigInfo dbconfig)
        {
            StringBuilder errors = new StringBuilder();
            SqlConnection conn = new SqlConnection(dbconfig.connectionstring);
            try
            {
                conn.Open();
                foreach (string batch in Regex.Split(sql, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    if (batch.Trim() == "") continue;
                    try
                    {
                        using (SqlCommand cmd = new SqlCommand(batch, conn))
                        {
                            cmd.ExecuteNonQuery();
                        }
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
