/*
 * Builds a date-range statistics report by running six stored procedures on one open connection,
 * one per grouping, and returning each result tagged with its grouping name. Any failure after the
 * connection is created is swallowed, so the list holds only the results that finished before it,
 * in call order.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Globalization;

namespace HotlineCore
{
    public class ReportManager
    {
        public static List<Dictionary<string, object>> ThongKeSoLieuTuNgayDenNgay(string connstr, string dayFrom, string dayTo, string dateFormat)
        {
            // A date string that does not match dateFormat throws here, before the connection is
            // created and outside the try, so it reaches the caller; the procedures still receive
            // the raw strings.
            DateTime tuNgay = DateTime.ParseExact(dayFrom, dateFormat, CultureInfo.InvariantCulture);
            DateTime denNgay = DateTime.ParseExact(dayTo, dateFormat, CultureInfo.InvariantCulture);

            var result = new List<Dictionary<string, object>>();

            using (SqlConnection cn = new SqlConnection(connstr))
            {
                try
                {
                    cn.Open();
                    // The grouping name completes the procedure name, e.g. "hinhthuc" runs
                    // p_thongke_solieu_tndn_hinhthuc.
                    result.Add(ThongKeSoLieuTNDN(cn, "hinhthuc", dayFrom, dayTo));
                    result.Add(ThongKeSoLieuTNDN(cn, "lyc", dayFrom, dayTo));
                    result.Add(ThongKeSoLieuTNDN(cn, "tthc", dayFrom, dayTo));
                    result.Add(ThongKeSoLieuTNDN(cn, "capdo", dayFrom, dayTo));
                    result.Add(ThongKeSoLieuTNDN(cn, "donvi", dayFrom, dayTo));
                    result.Add(ThongKeSoLieuTNDN(cn, "linhvuc", dayFrom, dayTo));

                }
                catch (Exception)
                {
                }

                return result;
            }
        }

        /// <summary>
        /// Returns keys type, columns and table; columns starts as an empty dictionary, and table
        /// is filled by selectTable, whose errors are not caught here and reach the try in the
        /// caller.
        /// </summary>
        static Dictionary<string, object> ThongKeSoLieuTNDN(SqlConnection cn, string type, string dayFrom, string dayTo)
        {
            return new Dictionary<string, object>()
            {
                { "type", type},
                { "columns" , new Dictionary<string, string>()},
                { "table" , SQLStoreRunner.useStore("p_thongke_solieu_tndn_" + type, cn).setParam("@dayfrom", dayFrom).setParam("@dayto", dayTo).selectTable()}
            };
        }
    }

}
