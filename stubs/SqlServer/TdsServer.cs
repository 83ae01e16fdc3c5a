// Stand-in for Microsoft SQL Server: a TDS 7.4 server for the System.Data.SqlClient that Mono
// ships. It answers pre-login without encryption, accepts only the SQL Server login it was started
// with (no integrated security), opens the login's database on MariaDB and runs each SQL batch
// there, translated by TSql; it replies with the result sets (TdsResults), the row count or the
// error. Remote procedure calls (sp_executesql, stored procedures) run the same way.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using MySqlConnector;

namespace SqlServerStandIn
{
    public class TdsServer
    {
        private const byte SqlBatch = 0x01, Rpc = 0x03, Reply = 0x04, Login7 = 0x10, PreLogin = 0x12;
        private const string ServerName = "SqlServerStandIn";
        private readonly Dictionary<string, string> settings;
        private TcpListener listener;

        /// <param name="settings">Listen (host:port; port 0 picks one), User, Password, Backend (MariaDB connection string).</param>
        public TdsServer(Dictionary<string, string> settings)
        {
            this.settings = settings;
        }

        public IPEndPoint EndPoint { get { return (IPEndPoint)listener.LocalEndpoint; } }

        public void Start()
        {
            string listen = settings["Listen"];
            int colon = listen.LastIndexOf(':');
            listener = new TcpListener(IPAddress.Parse(listen.Substring(0, colon)), int.Parse(listen.Substring(colon + 1)));
            listener.Start();
            new Thread(Accept) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Stop();
        }

        private void Accept()
        {
            try
            {
                while (true)
                {
                    TcpClient client = listener.AcceptTcpClient();
                    new Thread(() => new Session(this, client).Run()) { IsBackground = true }.Start();
                }
            }
            catch (SocketException) { }
            catch (ObjectDisposedException) { }
        }

        /// <summary>One client connection, with its own MariaDB connection.</summary>
        private class Session
        {
            private readonly TdsServer server;
            private readonly TcpClient client;
            private readonly Stream stream;
            private MySqlConnection db;
            private string loginDb;
            private bool fmtOnly;

            public Session(TdsServer server, TcpClient client)
            {
                this.server = server;
                this.client = client;
                stream = client.GetStream();
            }

            public void Run()
            {
                try
                {
                    byte type, status;
                    byte[] message;
                    while ((message = Receive(out type, out status)) != null)
                    {
                        if (type == PreLogin)
                            Send(PreLoginReply());
                        else if (type == Login7)
                        {
                            if (!Login(message)) break;
                        }
                        else if (type == SqlBatch)
                        {
                            // The client asks for a reset when it takes a pooled connection again.
                            if ((status & 0x18) != 0) UseDatabase(loginDb);
                            int headers = BitConverter.ToInt32(message, 0);
                            Send(Batch(Encoding.Unicode.GetString(message, headers, message.Length - headers)));
                        }
                        else if (type == Rpc)
                        {
                            // Unlike the reset SQL Server performs, which also clears session
                            // settings and temporary tables, this only returns to the login
                            // database, and a FMTONLY setting from before stays in force.
                            if ((status & 0x18) != 0) UseDatabase(loginDb);
                            Send(Batch(null, message));
                        }
                        else
                            Send(Failure(0, 16, "The SQL Server stand-in does not handle TDS requests of type " + type + "."));
                    }
                }
                catch (IOException) { }
                catch (SocketException) { }
                finally
                {
                    if (db != null) db.Dispose();
                    client.Close();
                }
            }

            private bool Login(byte[] m)
            {
                string user = Field(m, 40), database = Field(m, 68);
                int offset = BitConverter.ToUInt16(m, 44), length = BitConverter.ToUInt16(m, 46) * 2;
                byte[] secret = new byte[length];
                for (int i = 0; i < length; i++)
                {
                    int b = m[offset + i] ^ 0xA5;
                    secret[i] = (byte)(((b << 4) | (b >> 4)) & 0xFF);
                }
                string password = Encoding.Unicode.GetString(secret);

                if ((m[25] & 0x80) != 0)
                    return Refuse(18452, "Login failed. The login is from an untrusted domain and cannot be used with Integrated authentication.");
                if (!string.Equals(user, server.settings["User"], StringComparison.OrdinalIgnoreCase) || password != server.settings["Password"])
                    return Refuse(18456, "Login failed for user '" + user + "'.");
                try
                {
                    db = new MySqlConnection(server.settings["Backend"]);
                    db.Open();
                    new MySqlCommand("SET SESSION sql_mode = 'MSSQL'", db).ExecuteNonQuery();
                }
                catch (Exception e)
                {
                    return Refuse(18456, "Login failed for user '" + user + "': the stand-in's database engine refused: " + e.Message);
                }
                // An empty database name falls back to master here, whereas SQL Server would open
                // the login's default database.
                loginDb = database == "" ? "master" : database;
                if (!UseDatabase(loginDb))
                    return Refuse(4060, "Cannot open database \"" + loginDb + "\" requested by the login. The login failed.");

                MemoryStream reply = new MemoryStream();
                BinaryWriter w = new BinaryWriter(reply);
                byte[] name = Encoding.Unicode.GetBytes(loginDb);
                // Unlike SQL Server, no language or packet-size ENVCHANGE and no informational
                // messages are sent before LOGINACK; only the database and collation changes are
                // sent.
                w.Write((byte)0xE3); w.Write((ushort)(3 + name.Length)); w.Write((byte)1); w.Write((byte)loginDb.Length); w.Write(name); w.Write((byte)0);
                // Collation SQL_Latin1_General_CP1_CI_AS.
                w.Write((byte)0xE3); w.Write((ushort)8); w.Write((byte)7); w.Write((byte)5); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); w.Write((byte)0);
                byte[] prog = Encoding.Unicode.GetBytes(ServerName);
                w.Write((byte)0xAD); w.Write((ushort)(10 + prog.Length)); w.Write((byte)1); w.Write(new byte[] { 0x74, 0, 0, 4 });
                w.Write((byte)ServerName.Length); w.Write(prog); w.Write(new byte[] { 11, 0, 0x08, 0x34 });
                Done(w, 0, 0);
                Send(reply.ToArray());
                return true;
            }

            /// <summary>master is MariaDB's "no database"; any other name must exist there.</summary>
            private bool UseDatabase(string database)
            {
                // Choosing master sends nothing to MariaDB, so the connection stays on whatever
                // database it last used, whereas SQL Server would switch to master.
                if (string.Equals(database, "master", StringComparison.OrdinalIgnoreCase)) return true;
                try
                {
                    new MySqlCommand("USE [" + database.Replace("]", "]]") + "]", db).ExecuteNonQuery();
                    return true;
                }
                catch (MySqlException)
                {
                    return false;
                }
            }

            /// <param name="rpc">An RPC request (in place of the SQL); null for a SQL batch.</param>
            private byte[] Batch(string sql, byte[] rpc = null)
            {
                try
                {
                    List<MySqlParameter> parameters = rpc == null ? null : new List<MySqlParameter>();
                    if (rpc != null) sql = TdsResults.Call(rpc, parameters);
                    // SET FMTONLY ON: later requests return their columns alone (see TdsResults).
                    sql = Regex.Replace(sql, @"\bSET\s+FMTONLY\s+(ON|OFF)\b\s*;?", m => { fmtOnly = m.Groups[1].Value.ToUpperInvariant() == "ON"; return ""; }, RegexOptions.IgnoreCase);
                    string translated = TSql.Translate(sql);
                    MemoryStream reply = new MemoryStream();
                    if (translated.Trim() == "")
                        Done(new BinaryWriter(reply), 0, 0);
                    else
                    {
                        using (MySqlCommand cmd = new MySqlCommand(translated, db))
                        {
                            if (parameters != null) cmd.Parameters.AddRange(parameters.ToArray());
                            TdsResults.Write(new BinaryWriter(reply), cmd, parameters != null, fmtOnly);
                        }
                    }
                    return reply.ToArray();
                }
                catch (MySqlException e)
                {
                    return Failure(e.Number, 16, e.Message);
                }
                catch (TSqlException e)
                {
                    return Failure(e.Number, 16, e.Message);
                }
            }

            private bool Refuse(int number, string message)
            {
                Send(Failure(number, 14, message));
                return false;
            }

            /// <summary>An ERROR token, then DONE with the error bit.</summary>
            private static byte[] Failure(int number, byte severity, string message)
            {
                MemoryStream reply = new MemoryStream();
                BinaryWriter w = new BinaryWriter(reply);
                byte[] text = Encoding.Unicode.GetBytes(message), srv = Encoding.Unicode.GetBytes(ServerName);
                w.Write((byte)0xAA); w.Write((ushort)(14 + text.Length + srv.Length));
                // The state is always 1, and the line number written at the end of the token is
                // always 1, whereas SQL Server reports the real state and the failing line of the
                // batch.
                w.Write(number); w.Write((byte)1); w.Write(severity);
                w.Write((ushort)message.Length); w.Write(text);
                w.Write((byte)ServerName.Length); w.Write(srv); w.Write((byte)0); w.Write(1);
                Done(w, 0x02, 0);
                return reply.ToArray();
            }

            private static void Done(BinaryWriter w, int status, long count)
            {
                w.Write((byte)0xFD); w.Write((ushort)status); w.Write((ushort)0); w.Write(count);
            }

            /// <summary>Version 11.0.2100, no encryption, no MARS.</summary>
            private static byte[] PreLoginReply()
            {
                return new byte[] {
                    0, 0, 21, 0, 6, 1, 0, 27, 0, 1, 2, 0, 28, 0, 1, 4, 0, 29, 0, 1, 0xFF,
                    11, 0, 0x08, 0x34, 0, 0, 2, 0, 0 };
            }

            private static string Field(byte[] m, int at)
            {
                return Encoding.Unicode.GetString(m, BitConverter.ToUInt16(m, at), BitConverter.ToUInt16(m, at + 2) * 2);
            }

            /// <summary>Reads one message (its packets up to end-of-message); null when the client left.</summary>
            private byte[] Receive(out byte type, out byte status)
            {
                MemoryStream message = new MemoryStream();
                byte[] header = new byte[8];
                type = status = 0;
                bool first = true;
                do
                {
                    if (!Read(header)) return null;
                    if (first) { type = header[0]; status = header[1]; first = false; }
                    byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                    if (!Read(body)) return null;
                    message.Write(body, 0, body.Length);
                } while ((header[1] & 0x01) == 0);
                return message.ToArray();
            }

            private bool Read(byte[] buffer)
            {
                for (int done = 0, n; done < buffer.Length; done += n)
                {
                    if ((n = stream.Read(buffer, done, buffer.Length - done)) == 0) return false;
                }
                return true;
            }

            private void Send(byte[] payload)
            {
                // Packets here are always at most 4096 bytes, whatever packet size the client
                // asked for at login, and the SPID in the header is always 0, whereas SQL Server
                // puts the session id there.
                const int size = 4096 - 8;
                byte id = 1;
                for (int at = 0; at < payload.Length || at == 0; at += size, id++)
                {
                    int n = Math.Min(size, payload.Length - at);
                    bool last = at + n >= payload.Length;
                    stream.Write(new byte[] { Reply, (byte)(last ? 1 : 0), (byte)((n + 8) >> 8), (byte)(n + 8), 0, 0, id, 0 }, 0, 8);
                    stream.Write(payload, at, n);
                    if (last) break;
                }
                stream.Flush();
            }
        }
    }
}
