// Stand-in for Microsoft SQL Server: the TDS 7.4 pieces that return rows and take remote procedure
// calls. Result sets go out as COLMETADATA and ROW tokens (integers as INTN, bit as BITN, floats as
// FLTN, dates as DATETIMN, binary as varbinary(max), everything else as nvarchar(max)). An RPC is
// sp_executesql (its statement with named parameters) or a stored procedure, which MariaDB CALLs
// with the parameters in the order given; output parameters are passed in (through variables of
// a block) but not sent back.
// Under SET FMTONLY ON a request runs in a transaction that is rolled back, and only its columns
// are sent (MariaDB can't describe a result without running it; what it can't roll back stays).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using MySqlConnector;

namespace SqlServerStandIn
{
    internal static class TdsResults
    {
        private const byte Done = 0xFD, DoneProc = 0xFE, DoneInProc = 0xFF;

        /// <summary>
        /// Runs the command and writes each result set (only its columns when schemaOnly), then the
        /// last DONE (for an RPC: DONEINPROC, RETURNSTATUS 0 and DONEPROC) with the rows changed.
        /// </summary>
        public static void Write(BinaryWriter w, MySqlCommand command, bool rpc, bool schemaOnly)
        {
            int changed;
            using (command.Transaction = schemaOnly ? command.Connection.BeginTransaction() : null)
            using (MySqlDataReader reader = command.ExecuteReader())
            {
                do
                {
                    if (reader.FieldCount == 0) continue;
                    Columns(w, reader);
                    int rows = 0;
                    while (!schemaOnly && reader.Read())
                    {
                        w.Write((byte)0xD1);
                        for (int i = 0; i < reader.FieldCount; i++) Value(w, reader.GetFieldType(i), reader.GetValue(i));
                        rows++;
                    }
                    Token(w, rpc ? DoneInProc : Done, 0x11, rows);
                } while (reader.NextResult());
                changed = reader.RecordsAffected;
            }
            if (rpc)
            {
                w.Write((byte)0x79); w.Write(0);
            }
            Token(w, rpc ? DoneProc : Done, changed >= 0 ? 0x10 : 0, Math.Max(changed, 0));
        }

        public static void Token(BinaryWriter w, byte token, int status, long count)
        {
            w.Write(token); w.Write((ushort)status); w.Write((ushort)0); w.Write(count);
        }

        /// <summary>
        /// The SQL and parameters of an RPC request: sp_executesql (procedure id 10, or by name)
        /// runs its first parameter, any other procedure is CALLed.
        /// </summary>
        public static string Call(byte[] m, List<MySqlParameter> parameters)
        {
            BinaryReader r = new BinaryReader(new MemoryStream(m));
            r.ReadBytes(r.ReadInt32() - 4);
            int length = r.ReadUInt16();
            string procedure = length == 0xFFFF ? "#" + r.ReadUInt16() : Encoding.Unicode.GetString(r.ReadBytes(length * 2));
            r.ReadUInt16();
            List<string> outputs = new List<string>();
            while (r.BaseStream.Position < m.Length)
            {
                string name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                if ((r.ReadByte() & 0x01) != 0) outputs.Add(name);
                parameters.Add(new MySqlParameter(name, Read(r)));
            }
            if (procedure == "#10" || procedure.EndsWith("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                string sql = (string)parameters[0].Value;
                parameters.RemoveRange(0, Math.Min(2, parameters.Count));
                return sql;
            }
            string call = "CALL " + procedure + "(" + string.Join(", ", parameters.ConvertAll(p => outputs.Contains(p.ParameterName) ? "`" + p.ParameterName + "`" : p.ParameterName)) + ")";
            // MariaDB takes an OUT or INOUT argument only as a variable: a local one of a block holds its value.
            if (outputs.Count == 0) return call;
            return "BEGIN NOT ATOMIC " + string.Concat(outputs.ConvertAll(o => "DECLARE `" + o + "` LONGTEXT DEFAULT " + o + "; ")) + call + "; END";
        }

        /// <summary>A parameter's TYPE_INFO and value.</summary>
        private static object Read(BinaryReader r)
        {
            byte type = r.ReadByte();
            switch (type)
            {
                case 0xE7: case 0xEF: case 0xA7: case 0xAF: case 0xA5: case 0xAD:
                    bool plp = r.ReadUInt16() == 0xFFFF;
                    if (type != 0xA5 && type != 0xAD) r.ReadBytes(5);
                    byte[] data = plp ? Plp(r) : Bytes(r, r.ReadUInt16(), 0xFFFF);
                    if (data == null) return DBNull.Value;
                    if (type == 0xA5 || type == 0xAD) return data;
                    return (type == 0xE7 || type == 0xEF ? Encoding.Unicode : Encoding.GetEncoding(1252)).GetString(data);
                case 0x26: case 0x68: case 0x6D:
                    r.ReadByte();
                    byte[] value = Bytes(r, r.ReadByte(), 0);
                    if (value == null) return DBNull.Value;
                    if (type == 0x68) return value[0] != 0;
                    if (type == 0x6D) return value.Length == 4 ? BitConverter.ToSingle(value, 0) : BitConverter.ToDouble(value, 0);
                    long n = 0;
                    for (int i = value.Length - 1; i >= 0; i--) n = (n << 8) | value[i];
                    return value.Length == 1 ? n : value.Length == 2 ? (short)n : value.Length == 4 ? (int)n : n;
                default:
                    throw new TSqlException(8016, "The SQL Server stand-in does not take parameters of TDS type 0x" + type.ToString("X2") + ".");
            }
        }

        private static byte[] Bytes(BinaryReader r, int length, int nullLength)
        {
            return length == nullLength ? null : r.ReadBytes(length);
        }

        private static byte[] Plp(BinaryReader r)
        {
            if (r.ReadUInt64() == ulong.MaxValue) return null;
            MemoryStream data = new MemoryStream();
            for (int chunk; (chunk = r.ReadInt32()) != 0; ) data.Write(r.ReadBytes(chunk), 0, chunk);
            return data.ToArray();
        }

        private static void Columns(BinaryWriter w, MySqlDataReader reader)
        {
            w.Write((byte)0x81); w.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                w.Write(0); w.Write((ushort)1);
                Type type = reader.GetFieldType(i);
                if (type == typeof(bool)) { w.Write((byte)0x68); w.Write((byte)1); }
                else if (type == typeof(double) || type == typeof(float)) { w.Write((byte)0x6D); w.Write((byte)8); }
                else if (type == typeof(DateTime)) { w.Write((byte)0x6F); w.Write((byte)8); }
                else if (Integer(type) != 0) { w.Write((byte)0x26); w.Write(Integer(type)); }
                else if (type == typeof(byte[])) { w.Write((byte)0xA5); w.Write((ushort)0xFFFF); }
                // nvarchar(max), collation SQL_Latin1_General_CP1_CI_AS.
                else { w.Write((byte)0xE7); w.Write((ushort)0xFFFF); w.Write(new byte[] { 0x09, 0x04, 0xD0, 0x00, 0x34 }); }
                string name = reader.GetName(i);
                w.Write((byte)name.Length); w.Write(Encoding.Unicode.GetBytes(name));
            }
        }

        private static void Value(BinaryWriter w, Type type, object value)
        {
            bool isNull = value is DBNull;
            if (type == typeof(bool) || type == typeof(double) || type == typeof(float) || type == typeof(DateTime) || Integer(type) != 0)
            {
                byte size = type == typeof(bool) ? (byte)1 : Integer(type) != 0 ? Integer(type) : (byte)8;
                w.Write(isNull ? (byte)0 : size);
                if (isNull) return;
                if (type == typeof(bool)) w.Write((bool)value);
                else if (type == typeof(DateTime))
                {
                    DateTime time = (DateTime)value;
                    w.Write((time.Date - new DateTime(1900, 1, 1)).Days);
                    w.Write((uint)Math.Round(time.TimeOfDay.TotalMilliseconds * 0.3));
                }
                else if (size == 8 && Integer(type) == 0) w.Write(Convert.ToDouble(value, CultureInfo.InvariantCulture));
                else if (size == 8) w.Write(Convert.ToInt64(value));
                else w.Write(Convert.ToInt32(value));
                return;
            }
            byte[] data = isNull ? null : type == typeof(byte[]) ? (byte[])value : Encoding.Unicode.GetBytes(Convert.ToString(value, CultureInfo.InvariantCulture));
            if (data == null) { w.Write(ulong.MaxValue); return; }
            w.Write((ulong)data.Length);
            if (data.Length > 0) { w.Write(data.Length); w.Write(data); }
            w.Write(0);
        }

        /// <summary>The INTN size of an integer type (4 or 8); 0 for other types.</summary>
        private static byte Integer(Type type)
        {
            if (type == typeof(int) || type == typeof(short) || type == typeof(sbyte) || type == typeof(byte) || type == typeof(ushort)) return 4;
            return type == typeof(long) || type == typeof(uint) || type == typeof(ulong) ? (byte)8 : (byte)0;
        }
    }
}
