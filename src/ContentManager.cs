/*
 * Runs read-only queries against the configured SQL Server database. Each call opens its own
 * connection and disposes it before returning, so no connection is kept between calls. Results
 * come back through the SQLUtils helpers as a list of row dictionaries, an int or a string.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Data;
using System.Data.SqlClient;
using Cutils;
using log4net;

namespace HotlineCore
{
    public class ContentManager
    {
        /// <summary>
        /// The connection string is set once in the constructor and used by every query.
        /// </summary>
        String connstr;
        public ContentManager(String connectionStr)
        {
            connstr = connectionStr;
        }
 
        public List<Dictionary<string, String>> dsDonVi()
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                conn.Open();
                // Leaves out donvi_id 2 and any id of 9999 or more, sorts by id, and aliases the
                // columns to id and ten.
                DataTable dt = SQLUtils.selectTable(conn, "select donvi_id id, donvi_ten ten from Donvi where donvi_id not in (2) and donvi_id < 9999 order by donvi_id");
                return SQLUtils.getListDictionaryFromTable(dt);
            }
        }

        public int DonViTheoNguoiDung(long userId)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                conn.Open();
                // The long id is formatted into the query text as a plain number.
                return SQLUtils.selectInt(conn, 0, String.Format("select donvi_id from Nguoidung where id={0}", userId));
            }
        }

        public String TenDonVi(int donviID)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                conn.Open();
                return SQLUtils.selectString(conn, "donvi_ten", String.Format("select donvi_ten from DonVi where donvi_id={0}", donviID));
            }
        }
    }
}
