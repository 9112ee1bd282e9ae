// Stand-in for the maker's Cutils library: only the members HotlineCore calls, written from
// those calls. Runs stored procedures and plain SQL through System.Data.SqlClient.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Security.Cryptography;
using System.Text;

namespace Cutils
{
    /// <summary>
    /// Fluent stored-procedure call; opens the caller's connection when it is not open yet.
    /// </summary>
    public class SqlStore
    {
        private SqlCommand mCmd;

        public static SqlStore init(SqlConnection cn, string procName)
        {
            SqlStore store = new SqlStore();
            store.mCmd = new SqlCommand(procName, cn);
            store.mCmd.CommandType = CommandType.StoredProcedure;
            return store;
        }

        public SqlStore addParam(string name, object value)
        {
            mCmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            return this;
        }

        public SqlStore addOutput(string name, SqlDbType type, int size = 0)
        {
            mCmd.Parameters.Add(name, type, size).Direction = ParameterDirection.Output;
            return this;
        }

        public int exec()
        {
            open();
            return mCmd.ExecuteNonQuery();
        }

        public DataTable getTable()
        {
            open();
            DataTable dt = new DataTable();
            new SqlDataAdapter(mCmd).Fill(dt);
            return dt;
        }

        public object getOutput(string name)
        {
            return mCmd.Parameters[name].Value;
        }

        private void open()
        {
            if (mCmd.Connection.State != ConnectionState.Open)
                mCmd.Connection.Open();
        }
    }

    public class SQLUtils
    {
        public static DataTable selectTable(SqlConnection cn, string sql)
        {
            DataTable dt = new DataTable();
            new SqlDataAdapter(new SqlCommand(sql, cn)).Fill(dt);
            return dt;
        }

        /// <summary>
        /// First column of the first row, or defaultValue when there is no row or it is null.
        /// </summary>
        public static int selectInt(SqlConnection cn, int defaultValue, string sql)
        {
            DataTable dt = selectTable(cn, sql);
            if (dt.Rows.Count == 0 || dt.Rows[0][0] == DBNull.Value)
                return defaultValue;
            return Convert.ToInt32(dt.Rows[0][0]);
        }

        /// <summary>
        /// The named column of the first row, or null when there is no row or it is null.
        /// </summary>
        public static string selectString(SqlConnection cn, string column, string sql)
        {
            DataTable dt = selectTable(cn, sql);
            if (dt.Rows.Count == 0 || dt.Rows[0][column] == DBNull.Value)
                return null;
            return dt.Rows[0][column].ToString();
        }

        public static List<Dictionary<string, object>> table2ListDict(DataTable table)
        {
            List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();
            foreach (DataRow r in table.Rows)
            {
                Dictionary<string, object> d = new Dictionary<string, object>();
                foreach (DataColumn c in table.Columns)
                    d[c.ColumnName] = r[c] == DBNull.Value ? null : r[c];
                list.Add(d);
            }
            return list;
        }

        public static List<Dictionary<string, string>> getListDictionaryFromTable(DataTable table)
        {
            List<Dictionary<string, string>> list = new List<Dictionary<string, string>>();
            foreach (DataRow r in table.Rows)
            {
                Dictionary<string, string> d = new Dictionary<string, string>();
                foreach (DataColumn c in table.Columns)
                    d[c.ColumnName] = r[c].ToString();
                list.Add(d);
            }
            return list;
        }
    }

    public class StringUtils
    {
        private static readonly Random s_random = new Random();

        public static string randNumString(int n)
        {
            StringBuilder sb = new StringBuilder();
            lock (s_random)
            {
                for (int i = 0; i < n; i++)
                    sb.Append((char)('0' + s_random.Next(10)));
            }
            return sb.ToString();
        }

        public static string MD5Hash(string s)
        {
            using (MD5 md5 = MD5.Create())
            {
                StringBuilder sb = new StringBuilder();
                foreach (byte b in md5.ComputeHash(Encoding.UTF8.GetBytes(s)))
                    sb.Append(b.ToString("x2"));
                return sb.ToString();
            }
        }
    }

    /// <summary>
    /// A pair of values.
    /// </summary>
    public class a<T1, T2>
    {
        public readonly T1 first;
        public readonly T2 second;

        public a(T1 first, T2 second)
        {
            this.first = first;
            this.second = second;
        }
    }
}
