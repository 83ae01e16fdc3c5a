namespace WMSConfiger
{
    /// <summary>
    /// 执行sql语句: returns "" when every statement ran, else the errors, one a line.
    /// </summary>
    public interface IRunSql
    {
        string RunSql(string sql, DbConfigInfo dbconfig);
    }
}
