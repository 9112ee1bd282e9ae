// Stand-in for Microsoft SQL Server, which does not run on the project's machines. It listens on
// a loopback port, speaks as much TDS 7.4 as System.Data.SqlClient needs for HotlineCore's calls
// (PRELOGIN, LOGIN7 with any login, SQL batches, RPC by procedure name and sp_executesql, output
// parameters, errors) and runs the statements on SQLite through Mono.Data.Sqlite.
//
// Usage: SqlServerStandIn.exe PORT DATABASE_FILE SCRIPT.sql...
// The database file is made anew and each script is loaded into it. A script holds "GO"-separated
// chunks: CREATE PROCEDURE chunks are kept here and run on call, every other chunk is run as is.
// A procedure's arguments are converted to its declared parameter types, as SQL Server does.
//
// Rewrites made for SQLite on the SQL Server text it is given:
//   INSERT T(...)                   -> INSERT INTO T(...)
//   N'...'                          -> '...'
//   INFORMATION_SCHEMA.TABLES       -> a sub-query on sqlite_master giving TABLE_NAME
//   INT IDENTITY(1,1) PRIMARY KEY   -> INTEGER PRIMARY KEY AUTOINCREMENT
//   CAST(x AS DATE)                 -> substr(x, 1, 10)
//   SET @x = expr                   -> SELECT expr, kept as the value of @x
//   EXEC name                       -> the statements of that procedure (one without parameters)
// Functions added to SQLite: GETDATE(), YEAR(d), MONTH(d), DAY(d).
// Dates are stored as text "yyyy-MM-dd HH:mm:ss.fff", and DATE parameters as "yyyy-MM-dd".
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Mono.Data.Sqlite;

namespace SqlServerStandIn
{
    class Procedure
    {
        public List<string[]> Params = new List<string[]>(); // name, type
        public List<string> Body;
    }

    class Param
    {
        public string Name;
        public bool Output;
        public byte Type;
        public int MaxLen;
        public object Value;
    }

    class SqlError : Exception
    {
        public int Number;
        public SqlError(int number, string msg) : base(msg) { Number = number; }
    }

    [SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
    class GetDateFunction : SqliteFunction
    {
        /// <summary>
        /// GETDATE gives text here rather than a datetime value as in SQL Server, and a result
        /// column of it goes out as datetime only because ColumnType recognises the text pattern.
        /// </summary>
        public override object Invoke(object[] args) { return Program.DateText(DateTime.Now); }
    }

    abstract class DatePartFunction : SqliteFunction
    {
        protected abstract int Part(DateTime d);

        public override object Invoke(object[] args) { return args[0] is DBNull ? (object)DBNull.Value : Part(Program.ToDate(args[0])); }
    }

    [SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
    class YearFunction : DatePartFunction
    {
        protected override int Part(DateTime d) { return d.Year; }
    }

    [SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
    class MonthFunction : DatePartFunction
    {
        protected override int Part(DateTime d) { return d.Month; }
    }

    [SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
    class DayFunction : DatePartFunction
    {
        protected override int Part(DateTime d) { return d.Day; }
    }

    class Program
    {
        const byte INTN = 0x26, BITN = 0x68, FLTN = 0x6D, DATETIMN = 0x6F, NVARCHAR = 0xE7;
        const byte DONE = 0xFD, DONEPROC = 0xFE, DONEINPROC = 0xFF;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly DateTime Epoch = new DateTime(1900, 1, 1);

        static SqliteConnection db;
        static readonly Dictionary<string, Procedure> procs = new Dictionary<string, Procedure>(StringComparer.OrdinalIgnoreCase);

        static void Main(string[] args)
        {
            File.Delete(args[1]);
            foreach (Type t in new[] { typeof(GetDateFunction), typeof(YearFunction), typeof(MonthFunction), typeof(DayFunction) })
                SqliteFunction.RegisterFunction(t);
            db = new SqliteConnection("Data Source=" + args[1]);
            db.Open();
            for (int i = 2; i < args.Length; i++)
                LoadScript(File.ReadAllText(args[i]));

            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        static void LoadScript(string script)
        {
            script = Regex.Replace(script, @"^\s*--.*$", "", RegexOptions.Multiline);
            foreach (string chunk in Regex.Split(script, @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
            {
                Match m = Regex.Match(chunk, @"^\s*CREATE\s+PROC(?:EDURE)?\s+([\w.\[\]]+)(.*?)\s+AS\s+(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (!m.Success)
                {
                    foreach (string stmt in SplitStatements(chunk))
                        Command(stmt, null).ExecuteNonQuery();
                    continue;
                }
                Procedure p = new Procedure { Body = SplitStatements(m.Groups[3].Value) };
                foreach (string decl in SplitTopLevel(m.Groups[2].Value, ','))
                {
                    Match d = Regex.Match(decl.Trim(), @"^(@\w+)\s+(\w+)");
                    if (d.Success)
                        p.Params.Add(new[] { d.Groups[1].Value, d.Groups[2].Value.ToUpperInvariant() });
                }
                procs[ProcName(m.Groups[1].Value)] = p;
            }
        }

        static string ProcName(string name)
        {
            name = name.Replace("[", "").Replace("]", "");
            return name.StartsWith("dbo.", StringComparison.OrdinalIgnoreCase) ? name.Substring(4) : name;
        }

        // Splits on a separator outside quotes, brackets and parentheses.
        static List<string> SplitTopLevel(string text, char sep)
        {
            List<string> parts = new List<string>();
            StringBuilder cur = new StringBuilder();
            int depth = 0;
            char quote = '\0';
            foreach (char c in text)
            {
                if (quote != '\0') { if (c == quote) quote = '\0'; }
                else if (c == '\'' || c == '"') quote = c;
                else if (c == '[') quote = ']';
                else if (c == '(') depth++;
                else if (c == ')') depth--;
                else if (c == sep && depth == 0) { parts.Add(cur.ToString()); cur.Clear(); continue; }
                cur.Append(c);
            }
            parts.Add(cur.ToString());
            return parts;
        }

        static List<string> SplitStatements(string text)
        {
            text = Regex.Replace(text, @"^\s*--.*$", "", RegexOptions.Multiline);
            List<string> stmts = new List<string>();
            foreach (string s in SplitTopLevel(text, ';'))
                if (s.Trim().Length > 0)
                    stmts.Add(Rewrite(s.Trim()));
            return stmts;
        }

        static string Rewrite(string sql)
        {
            sql = Regex.Replace(sql, @"^INSERT\s+(?!INTO\b)", "INSERT INTO ", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"(?<![\w'])N'", "'");
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES", "(SELECT name AS TABLE_NAME FROM sqlite_master WHERE type='table')", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\bCAST\(\s*([\w.@\[\]]+)\s+AS\s+DATE\s*\)", "substr($1, 1, 10)", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
        }

        static SqliteCommand Command(string sql, Dictionary<string, object> vars)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = sql;
            HashSet<string> bound = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Match m in Regex.Matches(Regex.Replace(sql, "'[^']*'", ""), @"@\w+"))
            {
                if (vars == null || !bound.Add(m.Value))
                    continue;
                object v;
                if (!vars.TryGetValue(m.Value, out v))
                    throw new SqlError(137, "Must declare the scalar variable \"" + m.Value + "\".");
                cmd.Parameters.Add(new SqliteParameter(m.Value, SqliteValue(v)));
            }
            return cmd;
        }

        static object SqliteValue(object v)
        {
            if (v == null) return DBNull.Value;
            if (v is DateTime) return DateText((DateTime)v);
            if (v is bool) return (bool)v ? 1 : 0;
            return v;
        }

        internal static string DateText(DateTime d)
        {
            return d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);
        }

        internal static DateTime ToDate(object v)
        {
            if (v is DateTime) return (DateTime)v;
            string s = v.ToString().Trim();
            DateTime d;
            if (DateTime.TryParseExact(s, "yyyyMMdd", CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
                return d;
            return DateTime.Parse(s, CultureInfo.InvariantCulture);
        }

        static bool ToBool(object v)
        {
            return v is string ? ((string)v == "1" || ((string)v).ToLower() == "true") : System.Convert.ToBoolean(v);
        }

        // Converts an argument to a procedure parameter's declared type.
        static object Convert(object v, string type)
        {
            if (v == null || v is DBNull) return null;
            if (Regex.IsMatch(type, "^(BIG|SMALL|TINY)?INT"))
            {
                if (v is bool) return (bool)v ? 1L : 0L;
                string s = v.ToString().Trim();
                return s.Length == 0 ? 0L : System.Convert.ToInt64(decimal.Parse(s, CultureInfo.InvariantCulture));
            }
            if (type == "BIT")
                return ToBool(v);
            if (type.StartsWith("DATE") || type.StartsWith("SMALLDATE"))
                return type == "DATE" ? (object)ToDate(v).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : ToDate(v);
            if (Regex.IsMatch(type, "^(FLOAT|REAL|DECIMAL|NUMERIC|MONEY)"))
                return System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
            return v is DateTime ? DateText((DateTime)v) : System.Convert.ToString(v, CultureInfo.InvariantCulture);
        }

        // ---- the statements ----

        // Runs statements, writing a result set and a DONE (or DONEINPROC) token for each.
        static void Run(List<string> stmts, Dictionary<string, object> vars, BinaryWriter w, byte doneToken)
        {
            foreach (string stmt in stmts)
            {
                Match set = Regex.Match(stmt, @"^SET\s+(@\w+)\s*=\s*(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                if (set.Success)
                {
                    object v = Command("SELECT " + set.Groups[2].Value, vars).ExecuteScalar();
                    vars[set.Groups[1].Value] = v is DBNull ? null : v;
                    continue;
                }
                Match exec = Regex.Match(stmt, @"^EXEC(?:UTE)?\s+([\w.\[\]]+)$", RegexOptions.IgnoreCase);
                if (exec.Success)
                {
                    Run(Find(exec.Groups[1].Value).Body, new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, doneToken);
                    continue;
                }
                string verb = Regex.Match(stmt, @"^\(*\s*(\w+)").Groups[1].Value.ToUpperInvariant();
                if (verb == "SELECT" || verb == "WITH")
                {
                    using (SqliteDataReader r = Command(stmt, vars).ExecuteReader())
                        WriteDone(w, doneToken, 0x11, 0xC1, WriteResultSet(w, r));
                }
                else
                {
                    int n = Command(stmt, vars).ExecuteNonQuery();
                    int curcmd = verb == "INSERT" ? 0xC3 : verb == "UPDATE" ? 0xC5 : verb == "DELETE" ? 0xC4 : 0;
                    WriteDone(w, doneToken, curcmd == 0 ? 0x01 : 0x11, curcmd, curcmd == 0 ? 0 : n);
                }
            }
        }

        static Procedure Find(string name)
        {
            Procedure p;
            if (!procs.TryGetValue(ProcName(name), out p))
                throw new SqlError(2812, "Could not find stored procedure '" + name + "'.");
            return p;
        }

        static void Batch(string sql, BinaryWriter w)
        {
            Run(SplitStatements(sql), new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase), w, DONE);
            WriteDone(w, DONE, 0, 0, 0);
        }

        static void Rpc(string name, List<Param> args, BinaryWriter w)
        {
            Dictionary<string, object> vars = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
            List<string> body;
            if (name == "sp_executesql")
            {
                // The parameter definition list in args[1] is skipped, so values keep the types
                // they arrived with instead of being converted to the declared types as SQL Server
                // does.
                body = SplitStatements((string)args[0].Value);
                for (int i = 2; i < args.Count; i++)
                    vars[args[i].Name] = args[i].Value;
            }
            else
            {
                Procedure p = Find(name);
                foreach (string[] decl in p.Params)
                {
                    Param a = args.Find(x => string.Equals(x.Name, decl[0], StringComparison.OrdinalIgnoreCase));
                    // An argument the call leaves out becomes NULL, and declared defaults are
                    // never read because the declaration pattern keeps only name and type, whereas
                    // SQL Server uses the default or, lacking one, raises an error.
                    vars[decl[0]] = Convert(a != null ? a.Value : null, decl[1]);
                }
                body = p.Body;
            }
            Run(body, vars, w, DONEINPROC);
            // The return status is always 0, whereas SQL Server sends the value the procedure's
            // RETURN gives.
            w.Write((byte)0x79);
            w.Write(0);
            for (int i = 0; i < args.Count; i++)
            {
                Param a = args[i];
                if (!a.Output)
                    continue;
                object v;
                vars.TryGetValue(a.Name, out v);
                w.Write((byte)0xAC);
                w.Write((ushort)i);
                WriteBVarchar(w, a.Name);
                w.Write((byte)0x01);
                w.Write(0);
                w.Write((ushort)0);
                WriteTypeInfo(w, a.Type, a.MaxLen);
                WriteValue(w, a.Type, a.MaxLen, v);
            }
            WriteDone(w, DONEPROC, 0, 0, 0);
        }

        // ---- TDS output ----

        static int WriteResultSet(BinaryWriter w, SqliteDataReader r)
        {
            int n = r.FieldCount;
            List<object[]> rows = new List<object[]>();
            while (r.Read())
            {
                object[] row = new object[n];
                r.GetValues(row);
                rows.Add(row);
            }
            byte[] types = new byte[n];
            int[] lens = new int[n];
            w.Write((byte)0x81);
            w.Write((ushort)n);
            for (int i = 0; i < n; i++)
            {
                ColumnType(r.GetDataTypeName(i).ToUpperInvariant(), rows, i, out types[i], out lens[i]);
                w.Write(0);
                w.Write((ushort)0x0001);
                WriteTypeInfo(w, types[i], lens[i]);
                WriteBVarchar(w, r.GetName(i));
            }
            foreach (object[] row in rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < n; i++)
                    WriteValue(w, types[i], lens[i], row[i]);
            }
            return rows.Count;
        }

        // Picks the TDS type from SQLite's declared type, or from the values for an expression.
        static void ColumnType(string decl, List<object[]> rows, int col, out byte type, out int len)
        {
            object sample = null;
            bool small = true;
            foreach (object[] row in rows)
            {
                object v = row[col];
                if (v is DBNull) continue;
                if (sample == null) sample = v;
                if ((v is long || v is int) && (System.Convert.ToInt64(v) > int.MaxValue || System.Convert.ToInt64(v) < int.MinValue)) small = false;
            }
            len = 8;
            if (decl.Contains("BIGINT")) { type = INTN; return; }
            if (decl.Contains("INT") || (decl == "" && (sample is long || sample is int))) { type = INTN; len = small ? 4 : 8; return; }
            if (decl.Contains("BIT") || (decl == "" && sample is bool)) { type = BITN; len = 1; return; }
            if (decl.Contains("DATE") || decl.Contains("TIME") || (decl == "" && (sample is DateTime || (sample is string && Regex.IsMatch((string)sample, @"^\d{4}-\d\d-\d\d \d\d:\d\d:\d\d\.\d{3}$")))))
            {
                type = DATETIMN;
                return;
            }
            // DECIMAL, NUMERIC and MONEY columns are sent as 8-byte float, so SqlClient hands back
            // double where SQL Server would give decimal.
            if (Regex.IsMatch(decl, "FLOAT|REAL|DOUBLE|DECIMAL|NUMERIC|MONEY") || (decl == "" && sample is double)) { type = FLTN; return; }
            type = NVARCHAR;
            len = 8000;
        }

        static void WriteTypeInfo(BinaryWriter w, byte type, int len)
        {
            w.Write(type);
            if (type == NVARCHAR)
            {
                w.Write((ushort)len);
                w.Write(Collation);
            }
            else
                w.Write((byte)len);
        }

        static void WriteValue(BinaryWriter w, byte type, int len, object v)
        {
            bool isNull = v == null || v is DBNull;
            if (type == NVARCHAR)
            {
                byte[] b = isNull ? null : Encoding.Unicode.GetBytes(v is DateTime ? DateText((DateTime)v) : System.Convert.ToString(v, CultureInfo.InvariantCulture));
                // A value longer than len bytes is cut short here; a result column has len 8000,
                // so anything past 4000 UTF-16 units is lost, while SQL Server returns an
                // nvarchar(max) value whole.
                if (!isNull && b.Length > len) Array.Resize(ref b, len);
                w.Write(isNull ? (ushort)0xFFFF : (ushort)b.Length);
                if (!isNull) w.Write(b);
                return;
            }
            if (isNull) { w.Write((byte)0); return; }
            w.Write((byte)len);
            if (type == INTN)
            {
                long x = System.Convert.ToInt64(v, CultureInfo.InvariantCulture);
                if (len == 1) w.Write((byte)x); else if (len == 2) w.Write((short)x); else if (len == 4) w.Write((int)x); else w.Write(x);
            }
            else if (type == BITN)
                w.Write((byte)(ToBool(v) ? 1 : 0));
            else if (type == FLTN)
            {
                double x = System.Convert.ToDouble(v, CultureInfo.InvariantCulture);
                if (len == 4) w.Write((float)x); else w.Write(x);
            }
            else
            {
                DateTime d = ToDate(v);
                w.Write((d.Date - Epoch).Days);
                w.Write((uint)Math.Min(Math.Round(d.TimeOfDay.TotalMilliseconds * 0.3), 300 * 86400 - 1));
            }
        }

        static void WriteDone(BinaryWriter w, byte token, int status, int curcmd, long count)
        {
            w.Write(token);
            w.Write((ushort)status);
            w.Write((ushort)curcmd);
            w.Write(count);
        }

        static void WriteBVarchar(BinaryWriter w, string s)
        {
            w.Write((byte)s.Length);
            w.Write(Encoding.Unicode.GetBytes(s));
        }

        static void WriteError(BinaryWriter w, int number, string msg, string proc)
        {
            MemoryStream body = new MemoryStream();
            BinaryWriter b = new BinaryWriter(body);
            b.Write(number);
            b.Write((byte)1);
            b.Write((byte)16);
            b.Write((ushort)msg.Length);
            b.Write(Encoding.Unicode.GetBytes(msg));
            WriteBVarchar(b, "HotlineSqlStandIn");
            WriteBVarchar(b, proc);
            b.Write(1);
            w.Write((byte)0xAA);
            w.Write((ushort)body.Length);
            w.Write(body.ToArray());
        }

        // ---- TDS input ----

        static object ReadValue(BinaryReader r, byte type, int maxLen)
        {
            if (type == NVARCHAR)
            {
                if (maxLen == 0xFFFF)
                {
                    if (r.ReadUInt64() == ulong.MaxValue) return null;
                    MemoryStream ms = new MemoryStream();
                    for (int chunk = r.ReadInt32(); chunk > 0; chunk = r.ReadInt32())
                        ms.Write(r.ReadBytes(chunk), 0, chunk);
                    return Encoding.Unicode.GetString(ms.ToArray());
                }
                ushort n = r.ReadUInt16();
                return n == 0xFFFF ? null : Encoding.Unicode.GetString(r.ReadBytes(n));
            }
            int len = r.ReadByte();
            if (len == 0) return null;
            switch (type)
            {
                case INTN: return len == 1 ? r.ReadByte() : len == 2 ? r.ReadInt16() : len == 4 ? r.ReadInt32() : (object)r.ReadInt64();
                case BITN: return r.ReadByte() != 0;
                case FLTN: return len == 4 ? r.ReadSingle() : (object)r.ReadDouble();
                case DATETIMN: return Epoch.AddDays(r.ReadInt32()).AddMilliseconds(Math.Round(r.ReadUInt32() / 0.3));
            }
            // Parameters of any type but int, bit, float, datetime and nvarchar are refused here
            // with error 8016, while SQL Server takes decimal, uniqueidentifier, binary and the
            // rest.
            throw new SqlError(8016, "Parameter type 0x" + type.ToString("X2") + " is not supported.");
        }

        static List<Param> ReadParams(BinaryReader r)
        {
            List<Param> args = new List<Param>();
            while (r.BaseStream.Position < r.BaseStream.Length)
            {
                Param p = new Param();
                p.Name = Encoding.Unicode.GetString(r.ReadBytes(r.ReadByte() * 2));
                p.Output = (r.ReadByte() & 0x01) != 0;
                p.Type = r.ReadByte();
                if (p.Type == NVARCHAR)
                {
                    p.MaxLen = r.ReadUInt16();
                    r.ReadBytes(5);
                }
                else
                    p.MaxLen = r.ReadByte();
                p.Value = ReadValue(r, p.Type, p.MaxLen);
                args.Add(p);
            }
            return args;
        }

        // ---- the connection ----

        static void Serve(TcpClient client)
        {
            int packetSize = 4096;
            try
            {
                using (client)
                {
                    Stream s = client.GetStream();
                    while (true)
                    {
                        int type;
                        byte[] msg = ReadMessage(s, out type);
                        if (msg == null) return;
                        MemoryStream outBuf = new MemoryStream();
                        BinaryWriter w = new BinaryWriter(outBuf, Encoding.Unicode);
                        BinaryReader r = new BinaryReader(new MemoryStream(msg), Encoding.Unicode);
                        // An attention message (0x06) is only acknowledged, and nothing is
                        // stopped, whereas SQL Server cancels the request in progress.
                        if (type == 0x12)
                            WritePrelogin(w);
                        else if (type == 0x10)
                        {
                            // Any login and password are accepted, and nothing in the LOGIN7
                            // message but the packet size is read; SQL Server checks the login and
                            // rejects a wrong one.
                            packetSize = BitConverter.ToInt32(msg, 8);
                            w.Write((byte)0xE3);
                            w.Write((ushort)8);
                            w.Write((byte)7);
                            w.Write((byte)5);
                            w.Write(Collation);
                            w.Write((byte)0);
                            w.Write((byte)0xAD);
                            w.Write((ushort)(1 + 4 + 1 + 2 * 10 + 4));
                            w.Write((byte)1);
                            w.Write(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                            WriteBVarchar(w, "SQL Server");
                            w.Write(new byte[] { 15, 0, 0x07, 0xD0 });
                            WriteDone(w, DONE, 0, 0, 0);
                        }
                        else if (type == 0x06)
                            WriteDone(w, DONE, 0x20, 0, 0);
                        else
                            Request(type, r, w, outBuf);
                        w.Flush();
                        WriteMessage(s, outBuf.ToArray(), packetSize);
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        static void Request(int type, BinaryReader r, BinaryWriter w, MemoryStream outBuf)
        {
            string proc = "";
            bool rpc = type == 0x03;
            // All connections share one SQLite connection and run their requests one at a time
            // under this lock, whereas SQL Server runs sessions side by side.
            lock (db)
            {
                try
                {
                    r.ReadBytes(r.ReadInt32() - 4);
                    if (type == 0x01)
                        Batch(Encoding.Unicode.GetString(r.ReadBytes((int)(r.BaseStream.Length - r.BaseStream.Position))), w);
                    else if (rpc)
                    {
                        ushort nameLen = r.ReadUInt16();
                        // Only procedure id 10 is taken, as sp_executesql; any other numbered
                        // system procedure becomes "?" and fails with error 2812, though SQL
                        // Server runs it.
                        if (nameLen == 0xFFFF)
                            proc = r.ReadUInt16() == 10 ? "sp_executesql" : "?";
                        else
                            proc = Encoding.Unicode.GetString(r.ReadBytes(nameLen * 2));
                        r.ReadUInt16();
                        Rpc(proc, ReadParams(r), w);
                    }
                    else
                        WriteDone(w, DONE, 0, 0, 0);
                }
                catch (Exception e)
                {
                    w.Flush();
                    // Everything already written for this request is dropped, so rows of
                    // statements that ran before the failing one never reach the client, whereas
                    // SQL Server sends them ahead of the error.
                    outBuf.SetLength(0);
                    SqlError se = e as SqlError;
                    // A failure that is not a SqlError is reported as error 50000 with the SQLite
                    // message, and every error has severity 16, whereas SQL Server gives each
                    // error its own number, severity and text.
                    WriteError(w, se != null ? se.Number : 50000, e.Message, proc);
                    WriteDone(w, rpc ? DONEPROC : DONE, 0x02, 0, 0);
                }
            }
        }

        static void WritePrelogin(BinaryWriter w)
        {
            // VERSION, ENCRYPTION (not supported), INSTOPT, MARS (off); offsets count from the start.
            byte[][] options = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 0x02 }, new byte[] { 0 }, new byte[] { 0 } };
            byte[] ids = { 0, 1, 2, 4 };
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                w.Write(ids[i]);
                w.Write(new byte[] { (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            w.Write((byte)0xFF);
            foreach (byte[] o in options)
                w.Write(o);
        }

        static byte[] ReadMessage(Stream s, out int type)
        {
            MemoryStream msg = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            while (true)
            {
                if (!ReadFull(s, header, 8)) return null;
                type = header[0];
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFull(s, body, body.Length)) return null;
                msg.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return msg.ToArray();
            }
        }

        static bool ReadFull(Stream s, byte[] buf, int n)
        {
            for (int got = 0; got < n; )
            {
                int k = s.Read(buf, got, n - got);
                if (k <= 0) return false;
                got += k;
            }
            return true;
        }

        static void WriteMessage(Stream s, byte[] data, int packetSize)
        {
            int chunk = packetSize - 8, id = 1;
            for (int pos = 0; pos < data.Length || pos == 0; pos += chunk)
            {
                int n = Math.Min(chunk, data.Length - pos);
                bool last = pos + n >= data.Length;
                int len = n + 8;
                s.Write(new byte[] { 0x04, (byte)(last ? 0x01 : 0x00), (byte)(len >> 8), (byte)len, 0, 0, (byte)id++, 0 }, 0, 8);
                s.Write(data, pos, n);
                if (last) break;
            }
            s.Flush();
        }
    }
}
