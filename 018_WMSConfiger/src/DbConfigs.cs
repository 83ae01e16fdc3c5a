/*
 * Reads and writes database settings kept as an encoded, semicolon-separated key=value string in
 * the connectionString attribute of the add element named dbconnstring in an XML config file. The
 * same settings are used to test connections, run SQL and create a SQL Server database.
 * GetDbConfig decodes and parses that string into a DbConfigInfo, and UpdateDbConfig rebuilds the
 * same format, encodes it and writes it back, creating elements that are missing. An INI file
 * stores the XML file's path under DbConfig/ConfigPath. Reading and saving the XML report errors
 * in a message box, while the connection test, database creation and INI methods report through
 * their return values.
 */
using System;
using System.Text;
using System.Data;
using System.Xml;
using System.Windows.Forms;
using System.Data.SqlClient;

namespace WMSConfiger
{
    /// <summary>
    /// 数据库配置
    /// </summary>
    public class DbConfigs
    {
        /// <summary>
        /// 获取数据库配置信息
        /// </summary>
        /// <param name="configpath">配置文件路径</param>
        public static DbConfigInfo GetDbConfig(string configpath)
        {
            DbConfigInfo dbconfig = new DbConfigInfo();

            try
            {
                // The path is set before anything that can throw, so even a failed read returns a
                // DbConfigInfo that still carries the file path UpdateDbConfig needs.
                dbconfig.configpath = configpath;

                string xpath = "configuration/connectionStrings/add[@name='dbconnstring']";
                XmlDocument xml = new XmlDocument();
                xml.Load(configpath);
                XmlNode node = xml.SelectSingleNode(xpath);

                string dbconnstr = "";
                // Without the element, dbconnstr stays empty, so no recognised key is parsed and
                // only configpath is filled in.
                if (node != null)
                {
                    dbconnstr = DES.Decode(node.Attributes["connectionString"].Value);
                }

                // Each part such as "SqlServer=.\sql" becomes a key and value. Keys are compared
                // in lower case, so the "PassWord" written by UpdateDbConfig matches "password"
                // here.
                string[] ss = dbconnstr.Split(';');
                foreach (var v in ss)
                {
                    string[] s = DbUtils.SplitString(v, "=", 2);

                    if (s[0].ToLower() == "sqlserver")
                    {
                        dbconfig.dbtype = DbType.SqlServer;
                        // If both SqlServer and Access keys appear, the one later in the string
                        // wins, because each match overwrites dbtype and dbpath.
                        dbconfig.dbpath = s[1];
                    }
                    if (s[0].ToLower() == "access")
                    {
                        dbconfig.dbtype = DbType.Access;
                        dbconfig.dbpath = s[1];
                    }
                    if (s[0].ToLower() == "dbname")
                    {
                        dbconfig.dbname = s[1];
                    }
                    if (s[0].ToLower() == "userid")
                    {
                        dbconfig.userid = s[1];
                    }
                    if (s[0].ToLower() == "password")
                    {
                        dbconfig.password = s[1];
                    }
                    if (s[0].ToLower() == "prefix")
                    {
                        dbconfig.prefix = s[1];
                    }
                }
            }
            catch (Exception err)
            {
                // Fields parsed before the exception are kept in the returned object, so the
                // caller can get a partly filled config.
                MessageBox.Show("读取配置错误：" + err.Message, "读取配置错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }

            return dbconfig;
        }

        /// <summary>
        /// 更新数据库配置信息
        /// </summary>
        /// <param name="dbconfig">数据库配置信息</param>
        public static bool UpdateDbConfig(DbConfigInfo dbconfig)
        {
            try
            {
                string dbconnstr = "";
                // Every type other than SqlServer is written with the Access key, which matches
                // how GetDbConfig maps the two keys back to dbtype.
                if (dbconfig.dbtype == DbType.SqlServer)
                {
                    dbconnstr = string.Format("SqlServer={0};UserId={1};PassWord={2};DbName={3};Prefix={4}",
                            dbconfig.dbpath, dbconfig.userid, dbconfig.password, dbconfig.dbname, dbconfig.prefix);
                }
                else
                {
                    dbconnstr = string.Format("Access={0};UserId={1};PassWord={2};DbName={3};Prefix={4}",
                            dbconfig.dbpath, dbconfig.userid, dbconfig.password, dbconfig.dbname, dbconfig.prefix);
                }

                //如果配置文件是只读的，将文件属性改为normal
                if (System.IO.File.GetAttributes(dbconfig.configpath).ToString().IndexOf("ReadOnly") != -1)
                {
                    // Setting Normal replaces all attributes, not only ReadOnly. The check works
                    // on the flags' text, for example "ReadOnly, Archive".
                    System.IO.File.SetAttributes(dbconfig.configpath, System.IO.FileAttributes.Normal);
                }


                string xpath = "configuration/connectionStrings/add[@name='dbconnstring']";
                XmlDocument xml = new XmlDocument();
                xml.Load(dbconfig.configpath);
                XmlNode node = xml.SelectSingleNode(xpath);
                // When the element is missing, it is created under configuration, and the
                // connectionStrings parent is added first if that is absent too.
                if (node == null)
                {
                    //配置中没有相应的配置
                    XmlNode root = xml.SelectSingleNode("configuration");
                    if (root.SelectSingleNode("connectionStrings") == null)
                    {
                        //<connectionStrings>
                        XmlElement connstr = xml.CreateElement("connectionStrings");

                        //<connectionStrings><add/></connectionStrings>
                        XmlElement add = xml.CreateElement("add");
                        add.SetAttribute("name", "dbconnstring");
                        add.SetAttribute("connectionString", DES.Encode(dbconnstr));

                        connstr.AppendChild(add);
                        root.AppendChild(connstr);
                    }
                    else if (root.SelectSingleNode("connectionStrings/add[@name='dbconnstring']") == null)
                    {
                        XmlElement add = xml.CreateElement("add");
                        add.SetAttribute("name", "dbconnstring");
                        add.SetAttribute("connectionString", DES.Encode(dbconnstr));

                        root.SelectSingleNode("connectionStrings").AppendChild(add);
                    }
                }
                else
                {
                    // The existing element is updated in place, so its other attributes and its
                    // position in the file stay unchanged.
                    node.Attributes["connectionString"].Value = DES.Encode(dbconnstr);
                }
                // Any failure from here up, including a file with no configuration root, ends in
                // the catch below and returns false.
                xml.Save(dbconfig.configpath);
                return true;
            }
            catch (Exception err)
            {
                MessageBox.Show("保存配置错误：" + err.Message, "保存配置错误", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return false;
            }
        }

        /// <summary>
        /// 连接数据库测试
        /// </summary>
        /// <param name="connstr">连接串</param>
        /// <returns>是否成功</returns>
        public static bool TryConnection(DbType dbtype, string connstr)
        {
            // Constructing the connection is inside the try, so a malformed connection string
            // returns false.
            System.Data.Common.DbConnection conn = null;
            try
            {
                if (dbtype == DbType.Access)
                {
                    conn = new System.Data.OleDb.OleDbConnection(connstr);
                }
                else
                {
                    conn = new System.Data.SqlClient.SqlConnection(connstr);
                }
                // Any failure, including one from Open, gives false, and the exception detail is
                // discarded. The finally block closes the connection after the return value is
                // decided.
                conn.Open();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// 执行sql语句
        /// </summary>
        /// <param name="sql">要执行的sql语句</param>
        /// <param name="dbconfig">数据库配置</param>
        /// <returns>执行结果</returns>
        public static string RunSql(string sql, DbConfigInfo dbconfig)
        {
            IRunSql IRunsql;
            if (dbconfig.dbtype == DbType.SqlServer)
            {
                IRunsql = new RunSql_SqlServer();
            }
            else
            {
                IRunsql = new RunSql_Access();
            }

            // Each occurrence of "FP_" anywhere in the SQL text is replaced, not only in table
            // names. For example, with prefix "WMS_", "select * from FP_User" becomes "select *
            // from WMS_User".
            if (dbconfig.prefix != "FP_")
            {
                sql = sql.Replace("FP_", dbconfig.prefix);
            }
            // Exceptions thrown by the runner are not caught here and pass to the caller.
            return IRunsql.RunSql(sql, dbconfig);
        }

        #region SqlServer数据库操作

        /// <summary>
        /// 创建数据库
        /// </summary>
        /// <param name="dbconfig">连接信息</param>
        /// <param name="dbpath">数据文件位置</param>
        /// <returns>返回错误信息</returns>
        public static string CreateDatabase(DbConfigInfo dbconfig, string dbpath)
        {
            StringBuilder connString = new StringBuilder();
            connString.AppendFormat("Data Source={0}", dbconfig.dbpath);
            // The connection targets master because the database being created does not exist yet.
            connString.Append(";Initial Catalog=master");
            // SQL Server login is used only when both user id and password are non-empty.
            // Otherwise the connection uses Windows integrated security.
            if (dbconfig.userid != "" && dbconfig.password != "")
            {
                connString.AppendFormat(";User ID={0};Password={1}", dbconfig.userid, dbconfig.password);
            }
            else
            {
                connString.Append(";Integrated Security=True");
            }
            // Doubling "]" keeps a name inside the brackets, so "a]b" becomes [a]]b]. Doubling "'"
            // does the same for the N'...' literals.
            string quotedName = (dbconfig.dbname ?? "").Replace("]", "]]");
            string literalName = (dbconfig.dbname ?? "").Replace("'", "''");
            string literalPath = (dbpath ?? "").Replace("'", "''");
            StringBuilder sqlString = new StringBuilder();
            // With path D:\Data and name WMS, the data file is D:\Data\WMS.mdf and the log file is
            // D:\Data\WMS_log.ldf. Both use the same escaped name, so the logical and file names
            // match.
            sqlString.AppendFormat("CREATE DATABASE [{0}] ON  PRIMARY (NAME = N'{2}', FILENAME = N'{1}\\{2}.mdf',SIZE = 2304KB , MAXSIZE = UNLIMITED, FILEGROWTH = 1024KB)", quotedName, literalPath, literalName);
            sqlString.AppendFormat(" LOG ON (NAME = N'{0}_log', FILENAME = N'{1}\\{0}_log.ldf',SIZE = 576KB ,MAXSIZE = 2GB, FILEGROWTH =10%)", literalName, literalPath);

            SqlConnection sqlconn = null;
            try
            {
                sqlconn = new SqlConnection(connString.ToString());
                sqlconn.Open();
                SqlCommand sqlcmd = new SqlCommand();
                sqlcmd.Connection = sqlconn;
                sqlcmd.CommandType = CommandType.Text;
                sqlcmd.CommandText = sqlString.ToString();
                sqlcmd.ExecuteNonQuery();
                sqlcmd.Dispose();
                // An empty string means success, and any other value is the server or connection
                // error message.
                return "";
            }
            catch (Exception er)
            {
                return er.Message;
            }
            finally
            {
                if (sqlconn != null)
                    sqlconn.Close();
            }
        }
        #endregion

        /// <summary>
        /// 获取配置文件路径
        /// </summary>
        /// <param name="filepath">文件路径</param>
        /// <returns></returns>
        public static string GetConfigPath(string filepath)
        {
            string configpath = "";
            try
            {
                IniFile ini = new IniFile(filepath);
                // Any error, such as an unreadable INI file, leaves the result as an empty string,
                // so callers should treat "" as no path stored.
                configpath = ini.IniReadValue("DbConfig", "ConfigPath").ToString();

            }
            catch
            {
            }
            return configpath;
        }

        /// <summary>
        /// 保存配置文件
        /// </summary>
        /// <param name="filepath"></param>
        /// <param name="configpath"></param>
        /// <returns></returns>
        public static bool SaveConfigPath(string filepath, string configpath)
        {
            try
            {
                IniFile ini = new IniFile(filepath);
                // This writes the same section and key that GetConfigPath reads, so the two
                // methods form a matching pair.
                ini.IniWriteValue("DbConfig", "ConfigPath", configpath);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
