/*
 * Drives the configurator's FrmMain and the windows it opens through reflection, against a
 * TdsServer started in this process, and reads results straight from the server's MySQL backend
 * through MySqlConnector. The fixture starts one server on a free port and creates one database
 * with a random suffix; each test gets a fresh temporary folder, and teardown disposes every form
 * left open. Open writes an encoded web.config, loads it into FrmMain's static dbconfig and shows
 * the form, while Dialogs.Answer runs an action and returns the message texts shown meanwhile,
 * handing any window opened to an optional callback. Fill and Fields write and read the five text
 * boxes in a fixed order: server or file, user, password, database, prefix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using MySqlConnector;
using NUnit.Framework;
using SqlServerStandIn;

namespace WMSConfiger.Tests
{
    /// <summary>
    /// The configurator's jobs, clicked through FrmMain against the SQL Server stand-in (on MariaDB)
    /// and the Access stand-in (SQLite), on configs and scripts made in a temporary folder.
    /// </summary>
    [TestFixture, Apartment(System.Threading.ApartmentState.STA)]
    public class FrmMainTests
    {
        /// <summary>
        /// The login given to the server's settings and used by the connection tests.
        /// </summary>
        private const string User = "wmsadmin", Password = "Wms#2024";
        /// <summary>
        /// Eight hex digits from a GUID, so database names from different runs do not clash.
        /// </summary>
        private static readonly string Suffix = Guid.NewGuid().ToString("N").Substring(0, 8);
        /// <summary>
        /// NewDb is made by the create test; NewDb plus "x" is the name the missing-folder test
        /// must fail to create.
        /// </summary>
        private static readonly string Db = "wms_" + Suffix, NewDb = "wmsnew_" + Suffix;
        private TdsServer server;
        private string backend, dataSource, folder;

        [OneTimeSetUp]
        public void StartServer()
        {
            // The stand-in's own settings (its App.config), on a free port of the same host.
            Dictionary<string, string> settings = Program.Settings(Path.Combine(TestContext.CurrentContext.TestDirectory, "SqlServerStandIn.exe"), "User=" + User, "Password=" + Password);
            string host = settings["Listen"].Substring(0, settings["Listen"].LastIndexOf(':'));
            // Port 0 lets the system pick a free port.
            settings["Listen"] = host + ":0";
            server = new TdsServer(settings);
            server.Start();
            // A SQL Server data source of the form "host,port", with the port read back after
            // Start has bound it.
            dataSource = host + "," + server.EndPoint.Port;
            // The backend setting is the MySQL connection string that Backend uses.
            backend = settings["Backend"];
            // The connection and script tests need this database to exist.
            Backend("CREATE DATABASE " + Db);
        }

        [OneTimeTearDown]
        public void StopServer()
        {
            // IF EXISTS lets teardown drop all three names whether or not the tests got as far as
            // creating them.
            Backend("DROP DATABASE IF EXISTS " + Db + "; DROP DATABASE IF EXISTS " + NewDb + "; DROP DATABASE IF EXISTS " + NewDb + "x");
            server.Stop();
        }

        [SetUp]
        public void MakeFolder()
        {
            folder = Path.Combine(Path.GetTempPath(), "wms-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
        }

        [TearDown]
        public void RemoveFolder()
        {
            // Disposing a form removes it from Application.OpenForms, so the collection is copied
            // before the loop.
            foreach (Form form in new System.Collections.ArrayList(Application.OpenForms)) form.Dispose();
            Directory.Delete(folder, true);
        }

        [Test]
        public void StartReadsWebConfigElseAppConfig()
        {
            // Both files go where Main looks for them, beside the running program.
            string web = Path.Combine(Application.StartupPath, "web.config"), app = Path.Combine(Application.StartupPath, "app.config");
            // The current directory is restored after running Main.
            string cwd = Environment.CurrentDirectory;
            try
            {
                // A password containing "=" shows that a value keeps everything after its key's
                // first "=".
                WriteConfig(web, "SqlServer=srv;UserId=u;PassWord=p=w;DbName=webdb;Prefix=W_");
                WriteConfig(app, "Access=app.mdb;UserId=;PassWord=;DbName=;Prefix=A_");
                // Start reports the kind and then the text box values joined by spaces.
                Assert.AreEqual("SqlServer srv u p=w webdb W_", Start());
                File.Delete(web);
                // With web.config gone, Main falls back to app.config.
                Assert.AreEqual("Access app.mdb    A_", Start());
            }
            finally
            {
                File.Delete(web);
                File.Delete(app);
                Environment.CurrentDirectory = cwd;
            }
        }

        [Test]
        public void StartWithoutConfigSaysSoAndEnds()
        {
            // An empty config replaces whatever an earlier test left in the static field, so Main
            // finds nothing.
            typeof(FrmMain).GetField("dbconfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, new DbConfigInfo());
            string cwd = Environment.CurrentDirectory;
            try
            {
                List<string> shown = Dialogs.Answer(RunMain);
                Application.DoEvents(); // takes the quit message that Application.Exit left for this thread
                // Main shows exactly one message, about the missing config file, and then ends.
                CollectionAssert.AreEqual(new[] { "未找到系统配置文件，请确认web.config或app.config文件是否存在。" }, shown);
            }
            finally
            {
                Environment.CurrentDirectory = cwd;
            }
        }

        [Test]
        public void SwitchingTheKindChangesLayoutAndDefaults()
        {
            FrmMain form = Open("SqlServer=srv;UserId=u;PassWord=p;DbName=d;Prefix=S_");
            Click(form, "rdoAccess");
            // Switching to Access resets the fields to empty file and password with prefix FP_,
            // and Fields lists only the three boxes still visible.
            Assert.AreEqual(",,FP_", Fields(form));
            Assert.IsFalse(Get<TextBox>(form, "txtUserId").Visible || Get<TextBox>(form, "txtDbName").Visible || Get<Button>(form, "btnSetup").Enabled);
            Assert.AreEqual("数据库文件名：", Get<Label>(form, "lblDbPath").Text);

            Click(form, "rdoSqlServer");
            // Switching back restores the SqlServer values loaded from the config.
            Assert.AreEqual("srv,u,p,d,S_", Fields(form));
            Assert.IsTrue(Get<TextBox>(form, "txtUserId").Visible && Get<TextBox>(form, "txtDbName").Visible && Get<Button>(form, "btnSetup").Enabled);
        }

        [Test]
        public void SaveWritesTheEncodedStringCreatingTheNodes()
        {
            string config = Path.Combine(folder, "web.config");
            // The config has no connectionStrings section, so saving must create the section and
            // its add node.
            File.WriteAllText(config, "<?xml version=\"1.0\"?><configuration><appSettings /></configuration>");
            FrmMain form = Open(config);
            Fill(form, "srv", "u", "p=w", "d", "T_");

            CollectionAssert.AreEqual(new[] { "数据库配置保存成功" }, Dialogs.Answer(() => Click(form, "btnOk")));
            XmlDocument xml = new XmlDocument();
            xml.Load(config);
            Assert.AreEqual("SqlServer=srv;UserId=u;PassWord=p=w;DbName=d;Prefix=T_",
                DES.Decode(xml.SelectSingleNode("configuration/connectionStrings/add[@name='dbconnstring']/@connectionString").Value));
            // Reading the file back through DbConfigs yields the five values that were typed in.
            DbConfigInfo read = DbConfigs.GetDbConfig(config);
            Assert.AreEqual("srv u p=w d T_", read.dbpath + " " + read.userid + " " + read.password + " " + read.dbname + " " + read.prefix);
        }

        [Test]
        public void SaveChecksTheFieldsAndWritesNothingOnAFault()
        {
            FrmMain form = Open("SqlServer=srv;UserId=u;PassWord=p;DbName=d;Prefix=S_");
            string before = File.ReadAllText(Path.Combine(folder, "web.config"));

            // An empty database name is refused.
            Fill(form, "srv", "u", "p", "", "S_");
            CollectionAssert.AreEqual(new[] { "数据库名称不能为空" }, Dialogs.Answer(() => Click(form, "btnOk")));
            // A prefix that does not end in "_" is refused.
            Fill(form, "srv", "u", "p", "d", "S");
            CollectionAssert.AreEqual(new[] { "数据库表前辍必须以\"_\"结尾。" }, Dialogs.Answer(() => Click(form, "btnOk")));
            Click(form, "rdoAccess");
            // Null leaves a box untouched; with Access chosen, an empty file name is refused.
            Fill(form, "", null, "p", null, "FP_");
            CollectionAssert.AreEqual(new[] { "数据库文件不能为空" }, Dialogs.Answer(() => Click(form, "btnOk")));

            // None of the refused saves touched the file.
            Assert.AreEqual(before, File.ReadAllText(Path.Combine(folder, "web.config")));
        }

        [Test]
        public void TestConnectionToSqlServerChecksTheLoginAndTheDatabase()
        {
            FrmMain form = Open(SqlServer(Db));
            // The login and database from the config succeed.
            Assert.AreEqual(new[] { "测试连接成功" }, Dialogs.Answer(() => Click(form, "btnTry")));
            Fill(form, dataSource, User, "wrong", Db, "FP_");
            // A wrong password, a database that does not exist, and a database name carrying an
            // extra connection-string keyword each fail.
            Assert.AreEqual(new[] { "测试连接失败" }, Dialogs.Answer(() => Click(form, "btnTry")));
            Fill(form, dataSource, User, Password, "nodb_" + Suffix, "FP_");
            Assert.AreEqual(new[] { "测试连接失败" }, Dialogs.Answer(() => Click(form, "btnTry")));
            Fill(form, dataSource, User, Password, Db + ";Bogus=1", "FP_");
            Assert.AreEqual(new[] { "测试连接失败" }, Dialogs.Answer(() => Click(form, "btnTry")));
        }

        [Test]
        public void TestConnectionToAccessNeedsTheFile()
        {
            string mdb = Path.Combine(folder, "wms.mdb");
            FrmMain form = Open("Access=" + mdb + ";UserId=;PassWord=;DbName=;Prefix=FP_");
            // The database file does not exist yet, so the test fails; an empty file is then
            // enough for success.
            Assert.AreEqual(new[] { "测试连接失败" }, Dialogs.Answer(() => Click(form, "btnTry")));
            File.WriteAllBytes(mdb, new byte[0]);
            Assert.AreEqual(new[] { "测试连接成功" }, Dialogs.Answer(() => Click(form, "btnTry")));
        }

        [Test]
        public void RunSqlOnSqlServerRunsEachBatchWithThePrefix()
        {
            FrmMain form = Open(SqlServer(Db));
            Fill(form, dataSource, User, Password, Db, "R_");
            // The script is split into batches on GO lines, and FP_ is replaced by the form's
            // prefix R_ everywhere, inside string literals too.
            Assert.AreEqual(new[] { "SQL语句运行成功。" }, RunSql(form, "CREATE TABLE [dbo].[FP_items] ([Id] int IDENTITY(1,1) NOT NULL PRIMARY KEY, [Name] nvarchar(50))\r\nGO\r\nINSERT INTO FP_items (Name) VALUES (N'FP_one')\r\nINSERT INTO FP_items (Name) VALUES (N'two')\r\n"));
            // Two rows arrived, and MIN(Name) over "R_one" and "two" is "R_one", which shows the
            // literal was rewritten as well.
            Assert.AreEqual("2 R_one", Backend("SELECT CONCAT(COUNT(*), ' ', MIN(Name)) FROM " + Db + ".R_items"));

            List<string> shown = RunSql(form, "INSERT INTO FP_missing VALUES (1)\nGO\nINSERT INTO FP_items (Name) VALUES (N'three')");
            Assert.AreEqual(1, shown.Count);
            // The failing batch is reported once, under its rewritten table name.
            StringAssert.Contains("R_missing", shown[0]);
            // The batch after the failing one still ran, bringing the count to three.
            Assert.AreEqual("3", Backend("SELECT COUNT(*) FROM " + Db + ".R_items"));
        }

        [Test]
        public void RunSqlOnAccessNeedsTheFileAndRunsEachStatement()
        {
            string mdb = Path.Combine(folder, "wms.mdb");
            FrmMain form = Open("Access=" + mdb + ";UserId=;PassWord=;DbName=;Prefix=A_");
            // Without the database file the SQL window never opens; only the connection-failure
            // message is shown.
            CollectionAssert.AreEqual(new[] { "对不起，连接数据库失败，无法运行SQL语句。" }, Dialogs.Answer(() => Click(form, "btnSql")));

            File.WriteAllBytes(mdb, new byte[0]);
            // Statements separated by ";" run one by one; the failing middle one is reported and
            // the others still run.
            List<string> shown = RunSql(form, "CREATE TABLE FP_a (id int); INSERT INTO FP_nope VALUES (1); INSERT INTO FP_a VALUES (2)");
            Assert.AreEqual(1, shown.Count);
            StringAssert.Contains("A_nope", shown[0]);
            using (Microsoft.Data.Sqlite.SqliteConnection db = new Microsoft.Data.Sqlite.SqliteConnection("Data Source=" + mdb))
            {
                db.Open();
                // The file is read directly as a SQLite database, where an integer column comes
                // back as a long.
                Assert.AreEqual(2L, new Microsoft.Data.Sqlite.SqliteCommand("SELECT id FROM A_a", db).ExecuteScalar());
            }
        }

        [Test]
        public void CreateDatabaseMakesItRunsTheScriptsAndSavesTheConfig()
        {
            Directory.CreateDirectory(Path.Combine(folder, "datas"));
            // The scripts sit in datas in the test folder; the folder picked in the dialog is
            // data.
            File.WriteAllText(Path.Combine(folder, "datas", "1.sql"), "SET ANSI_NULLS ON\r\nGO\r\nCREATE TABLE [dbo].[FP_users] ([Id] int IDENTITY(1,1) NOT NULL, [Name] nvarchar(50) NULL, CONSTRAINT [PK_FP_users] PRIMARY KEY CLUSTERED ([Id])) ON [PRIMARY]\r\nGO\r\nINSERT INTO [dbo].[FP_users] ([Name]) VALUES (N'admin')\r\nGO\r\n");
            File.WriteAllText(Path.Combine(folder, "datas", "2.sql"), "CREATE TABLE FP_roles (Id int NOT NULL PRIMARY KEY, Name nvarchar(50))");
            // A file that is not .sql would drop FP_users if run, and the check below shows it was
            // not.
            File.WriteAllText(Path.Combine(folder, "datas", "notes.txt"), "DROP TABLE FP_users");
            Directory.CreateDirectory(Path.Combine(folder, "data"));
            FrmMain form = Open(SqlServer(Db));
            Fill(form, dataSource, User, Password, NewDb, "N_");

            CollectionAssert.AreEqual(new[] { "数据库创建成功。" }, CreateDatabase(form, Path.Combine(folder, "data")));
            // Both scripts ran under the N_ prefix: users holds admin and roles is empty.
            Assert.AreEqual("admin 0", Backend("SELECT CONCAT(Name, ' ', (SELECT COUNT(*) FROM " + NewDb + ".N_roles)) FROM " + NewDb + ".N_users"));
            // After creating the database the config is saved with the new database name.
            Assert.AreEqual(NewDb, DbConfigs.GetDbConfig(Path.Combine(folder, "web.config")).dbname);

            List<string> again = CreateDatabase(form, Path.Combine(folder, "data"));
            Assert.AreEqual(1, again.Count);
            // A second create of the same name fails and passes on the server's error text.
            StringAssert.Contains("database exists", again[0]);
        }

        [Test]
        public void CreateDatabaseNeedsAnExistingFolder()
        {
            FrmMain form = Open(SqlServer(Db));
            Fill(form, dataSource, User, Password, NewDb + "x", "FP_");
            List<string> shown = CreateDatabase(form, Path.Combine(folder, "missing"));
            Assert.AreEqual(1, shown.Count);
            // The picked folder must exist; the server reports a failed directory lookup for a
            // missing one.
            StringAssert.Contains("Directory lookup", shown[0]);
            // No schema of that name was created.
            Assert.AreEqual("0", Backend("SELECT COUNT(*) FROM information_schema.SCHEMATA WHERE SCHEMA_NAME = '" + NewDb + "x'"));
        }

        [Test]
        public void TheLinkOpensTheWebsiteAndCloseEndsTheProgram()
        {
            string opened = Path.Combine(folder, "opened");
            // The script overwrites opened with its first argument.
            File.WriteAllText(Path.Combine(folder, "xdg-open"), "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
            System.Diagnostics.Process.Start("chmod", "+x " + Path.Combine(folder, "xdg-open")).WaitForExit();
            string path = Environment.GetEnvironmentVariable("PATH");
            // The test folder goes first on PATH so the link's open call reaches the script.
            Environment.SetEnvironmentVariable("PATH", folder + ":" + path);
            FrmMain form = Open("SqlServer=srv;UserId=u;PassWord=p;DbName=d;Prefix=S_");
            try
            {
                typeof(FrmMain).GetMethod("lblHome_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { form, EventArgs.Empty });
                // Polls up to 50 times 100 ms for the script's separate process to write the file.
                for (int i = 0; i < 50 && !File.Exists(opened); i++) System.Threading.Thread.Sleep(100);
                Assert.AreEqual("http://www.lordavia.example", File.ReadAllText(opened).Trim());
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            Click(form, "btnClose");
            // Processing pending messages lets the close take effect before Visible is read.
            Application.DoEvents();
            Assert.IsFalse(form.Visible);
        }

        // Runs the program's Main and reads the form it shows: kind, server, user, password, database, prefix.
        private static string Start()
        {
            string fields = null;
            // The callback reads the form Main shows and then closes it, which lets Main return.
            Dialogs.Answer(RunMain, form =>
            {
                fields = (Get<RadioButton>(form, "rdoAccess").Checked ? "Access " : "SqlServer ") + Fields(form).Replace(',', ' ');
                form.Close();
            });
            return fields;
        }

        private static void RunMain()
        {
            // Main takes an empty argument array.
            typeof(FrmMain).GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { new string[0] });
        }

        // A web.config in the test's folder with the given connection, loaded as Main loads it, and the form shown.
        private FrmMain Open(string connectionOrConfig)
        {
            string config = connectionOrConfig;
            // An argument naming an existing file is used as the config; anything else is written
            // into a new web.config as its connection text.
            if (!File.Exists(config))
            {
                config = Path.Combine(folder, "web.config");
                WriteConfig(config, connectionOrConfig);
            }
            // dbconfig is set before the form is constructed.
            typeof(FrmMain).GetField("dbconfig", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, DbConfigs.GetDbConfig(config));
            FrmMain form = new FrmMain();
            // Shown so the visibility of the text boxes reflects the chosen layout.
            form.Show();
            return form;
        }

        private string SqlServer(string db)
        {
            return "SqlServer=" + dataSource + ";UserId=" + User + ";PassWord=" + Password + ";DbName=" + db + ";Prefix=FP_";
        }

        private static void WriteConfig(string path, string connection)
        {
            // The connection is stored only in DES-encoded form, under the name dbconnstring.
            File.WriteAllText(path, "<?xml version=\"1.0\"?><configuration><connectionStrings><add name=\"dbconnstring\" connectionString=\"" + DES.Encode(connection) + "\" /></connectionStrings></configuration>");
        }

        // Types into FrmSql and runs it; returns what it shows.
        private static List<string> RunSql(FrmMain form, string sql)
        {
            return Dialogs.Answer(() => Click(form, "btnSql"), frm =>
            {
                Get<TextBox>(frm, "txtSql").Text = sql;
                // After running, the SQL window is closed so Answer can return the messages shown.
                Get<Button>(frm, "btnRun").PerformClick();
                frm.Close();
            });
        }

        // Picks the folder in the folder dialog; returns what the program shows.
        private static List<string> CreateDatabase(FrmMain form, string dataFolder)
        {
            return Dialogs.Answer(() => Click(form, "btnSetup"), dialog =>
            {
                // The folder dialog is reached through the shown dialog's owner field, given the
                // folder, and confirmed with its OK button.
                FolderBrowserDialog fd = Get<FolderBrowserDialog>(dialog, "owner");
                fd.SelectedPath = dataFolder;
                Get<Button>(fd, "okButton").PerformClick();
            });
        }

        private static void Fill(FrmMain form, string server, string user, string password, string db, string prefix)
        {
            string[] names = { "txtDbPath", "txtUserId", "txtPassword", "txtDbName", "txtPrefix" };
            string[] values = { server, user, password, db, prefix };
            for (int i = 0; i < names.Length; i++)
            {
                // A null value skips its box, keeping whatever text it had.
                if (values[i] != null) Get<TextBox>(form, names[i]).Text = values[i];
            }
        }

        private static string Fields(Form form)
        {
            List<string> values = new List<string>();
            foreach (string name in new[] { "txtDbPath", "txtUserId", "txtPassword", "txtDbName", "txtPrefix" })
            {
                TextBox box = Get<TextBox>(form, name);
                // Hidden boxes are skipped, so the result has five values for SqlServer and three
                // for Access.
                if (box.Visible) values.Add(box.Text);
            }
            return string.Join(",", values);
        }

        private static void Click(Form form, string button)
        {
            Control control = Get<Control>(form, button);
            // Calling the protected OnClick raises Click as a user's click would, whether or not
            // the control is focused.
            typeof(Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(control, new object[] { EventArgs.Empty });
        }

        private static T Get<T>(object o, string field)
        {
            return Dialogs.Get<T>(o, field);
        }

        private string Backend(string sql)
        {
            using (MySqlConnection db = new MySqlConnection(backend))
            {
                db.Open();
                // Convert.ToString turns a null scalar into an empty string.
                return Convert.ToString(new MySqlCommand(sql, db).ExecuteScalar());
            }
        }
    }
}
