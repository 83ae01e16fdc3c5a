namespace WMSConfiger
{
    /// <summary>
    /// 数据库配置信息
    /// </summary>
    public class DbConfigInfo
    {
        /// <summary>配置文件路径</summary>
        public string configpath = "";
        /// <summary>数据库服务器(SqlServer)或数据库文件(Access)</summary>
        public string dbpath = "";
        public string dbname = "";
        public string userid = "";
        public string password = "";
        /// <summary>表前缀</summary>
        public string prefix = "";
        public DbType dbtype = DbType.SqlServer;

        /// <summary>
        /// 连接串. SqlServer uses its login only when both user ID and password are set, as
        /// DbConfigs.CreateDatabase does; otherwise integrated security.
        /// </summary>
        public string connectionstring
        {
            get
            {
                if (dbtype == DbType.Access)
                {
                    return string.Format("Provider=Microsoft.Jet.OLEDB.4.0;Data Source={0};Jet OLEDB:Database Password={1}", dbpath, password);
                }
                string connstr = string.Format("Data Source={0};Initial Catalog={1}", dbpath, dbname);
                if (userid != "" && password != "")
                {
                    return connstr + string.Format(";User ID={0};Password={1}", userid, password);
                }
                return connstr + ";Integrated Security=True";
            }
        }
    }
}
