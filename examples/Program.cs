// Example of use: does the web application's part against the SQL Server stand-in and Redis, whose
// addresses come from HOTLINE_DB and HOTLINE_REDIS (see README), and prints what the jobs give.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using FENSATRA.Core;
using HotlineCore;
using StackExchange.Redis;
using TML.CS.Clients.RedisService;

class Program
{
    /// <summary>
    /// Each step reads or links rows that earlier steps add, so the unit and subject areas must
    /// exist before the seed script and the call rows that refer to them.
    /// </summary>
    static void Main(string[] args)
    {
        // Each address falls back to a loopback default when its variable is unset.
        string connstr = Environment.GetEnvironmentVariable("HOTLINE_DB")
            ?? "Data Source=127.0.0.1,14330;Initial Catalog=hotline;User ID=sa;Password=x";
        string redis = Environment.GetEnvironmentVariable("HOTLINE_REDIS") ?? "127.0.0.1:16379";
        PA1022PortalCoreEntityManager m = new PA1022PortalCoreEntityManager(connstr);

        m.DS1022.addEntity("DonVi", "Sở Y tế", "24 Trần Phú", "0236 3821 000", "soyte.gov.vn", 0, 2, 1);
        m.themLinhVuc("Y tế");
        m.themLinhVuc("Môi trường");
        // Last() is taken to be the unit added above, which holds only if danhSachDonVi lists it
        // last; every later step reuses this id.
        object donvi = m.danhSachDonVi().Last()["donvi_id"];
        // Links the unit to every subject area listed, including any that were there before this
        // run.
        foreach (Dictionary<string, object> lv in (List<Dictionary<string, object>>)m.danhSachLinhVuc())
            m.DS1022.addEntity("DonVi_LinhVuc", donvi, lv["linhvuc_id"]);

        using (SqlConnection cn = new SqlConnection(connstr))
        {
            cn.Open();
            // The seed file named by args[0] runs as one command and may refer to @donvi_id and
            // @linhvuc_id; with no argument, args[0] throws IndexOutOfRangeException.
            SqlCommand seed = new SqlCommand(File.ReadAllText(args[0]), cn);
            seed.Parameters.AddWithValue("@donvi_id", donvi);
            // First throws InvalidOperationException if no subject area is named exactly Y tế.
            seed.Parameters.AddWithValue("@linhvuc_id", ((List<Dictionary<string, object>>)m.danhSachLinhVuc()).First(lv => (string)lv["linhvuc_ten"] == "Y tế")["linhvuc_id"]);
            seed.ExecuteNonQuery();
        }
        // The values 101, may-1 and 0905123456 are repeated in the upload on the next line, so
        // both rows carry the same ones.
        m.DS1022.addEntity("RedirectCalls", "YC0001", "0905123456", donvi, "101", "may-1");
        m.DS1022.uploadLatestAudio("ghiam/demo", "yc0001.wav", 1024, DateTime.Now, "101", "may-1", "0905123456");
        m.DS1022.doCheckAndMatchAudio();

        Print("Units", m.danhSachDonVi());
        // (int)donvi unboxes, so it throws InvalidCastException unless the id came back as a boxed
        // int rather than a long or decimal.
        Print("Subject areas of unit " + donvi, (List<Dictionary<string, object>>)m.danhSachLinhVucTheoDonVi((int)donvi));
        Print("Redirected calls to unit " + donvi, m.getListRedirectCalls((int)donvi));
        Print("Portal: request YC0001 of 0905123456", new List<Dictionary<string, object>> { m.portal_searchRequestByPhoneAndCode("0905123456", "YC0001") });
        string today = DateTime.Now.ToString("yyyy-MM-dd");
        // Today is passed as both ends of the range, and each section must hold a type key and a
        // DataTable under table.
        foreach (Dictionary<string, object> section in ReportManager.ThongKeSoLieuTuNgayDenNgay(connstr, today, today, "yyyy-MM-dd"))
            Print("Statistics of " + today + " by " + section["type"], Rows((DataTable)section["table"]));
        using (SqlConnection cn = new SqlConnection(connstr))
        {
            // A fixed start time keeps the printed deadline independent of the clock.
            DateTime start = new DateTime(2026, 12, 31, 9, 0, 0);
            Console.WriteLine("Deadline of 8 working hours from {0:ddd yyyy-MM-dd HH:mm}: {1:ddd yyyy-MM-dd HH:mm}",
                start, WorkDateUtils.LayThoiGianKetThucXuLy(cn, start));
        }
        new NotificationHelper().Use(new RedisServiceClient(redis)).create_and_send_otp_to_phone("hotline", "0905123456");
        // The key read is the phone number itself.
        using (ConnectionMultiplexer cn = ConnectionMultiplexer.Connect(redis))
            Console.WriteLine("One-time password stored in Redis for 0905123456: {0}", cn.GetDatabase().StringGet("0905123456"));
    }

    static List<Dictionary<string, object>> Rows(DataTable table)
    {
        // DBNull cells stay as DBNull, whose ToString gives an empty string, so they print as
        // nothing after the equals sign.
        return table.Rows.Cast<DataRow>().Select(r => table.Columns.Cast<DataColumn>().ToDictionary(c => c.ColumnName, c => r[c])).ToList();
    }

    static void Print(string title, List<Dictionary<string, object>> rows)
    {
        Console.WriteLine(title + ":");
        foreach (Dictionary<string, object> row in rows)
            Console.WriteLine("  " + string.Join(", ", row.Select(kv => kv.Key + "=" + kv.Value)));
    }
}
