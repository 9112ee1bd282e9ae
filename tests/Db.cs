using System;
using System.Collections.Generic;
using System.Data.SqlClient;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace HotlineCore.Tests
{
    /// <summary>
    /// Puts rows into the test database through parameterised SQL.
    /// </summary>
    static class Db
    {
        public static readonly string Conn = Environment.GetEnvironmentVariable("HOTLINE_DB")
            ?? "Data Source=127.0.0.1,14330;Initial Catalog=hotline;User ID=sa;Password=x";

        static int s_next;

        public static string Unique(string prefix)
        {
            return prefix + ++s_next;
        }

        /// <summary>
        /// Runs sql with the values bound to @p0, @p1, ... and gives the first column of the first row.
        /// </summary>
        public static object Scalar(string sql, params object[] values)
        {
            using (SqlConnection cn = new SqlConnection(Conn))
            {
                cn.Open();
                SqlCommand cmd = new SqlCommand(sql, cn);
                for (int i = 0; i < values.Length; i++)
                    cmd.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
                return cmd.ExecuteScalar();
            }
        }

        public static int Int(string sql, params object[] values)
        {
            return Convert.ToInt32(Scalar(sql, values));
        }

        public static int Unit(string name, int level)
        {
            Scalar("INSERT INTO DonVi (donvi_ten, capdo_id, su_dung) VALUES (@p0, @p1, 1)", name, level);
            return Int("SELECT MAX(donvi_id) FROM DonVi");
        }

        public static int SubjectArea(string name)
        {
            Scalar("INSERT INTO LinhVuc (linhvuc_ten, su_dung) VALUES (@p0, 1)", name);
            return Int("SELECT MAX(linhvuc_id) FROM LinhVuc");
        }

        /// <summary>
        /// Puts in a request with the given columns, as name and value pairs.
        /// </summary>
        public static void Request(string id, params object[] columns)
        {
            List<object> values = new List<object> { id };
            string names = "yeucau_id", marks = "@p0";
            for (int i = 0; i < columns.Length; i += 2)
            {
                names += ", " + columns[i];
                marks += ", @p" + values.Count;
                values.Add(columns[i + 1]);
            }
            Scalar("INSERT INTO YeuCau (" + names + ") VALUES (" + marks + ")", values.ToArray());
        }
    }
}
