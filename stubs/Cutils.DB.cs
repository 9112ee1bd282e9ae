// Stand-in for the maker's Cutils.DB library: only the members HotlineCore calls, written from
// those calls.
using System.Data;
using System.Data.SqlClient;

namespace Cutils.DB
{
    public class EntityDatabase
    {
        protected string connectionString;

        public EntityDatabase(string connstr)
        {
            connectionString = connstr;
        }
    }

    public class EntityUtils
    {
        /// <summary>
        /// The first row of the table that matches the where clause, or null.
        /// </summary>
        public static DataRow SelectFirst(SqlConnection cn, string table, string where)
        {
            DataTable dt = SQLUtils.selectTable(cn, "SELECT * FROM " + table + " WHERE " + where);
            return dt.Rows.Count > 0 ? dt.Rows[0] : null;
        }
    }
}
