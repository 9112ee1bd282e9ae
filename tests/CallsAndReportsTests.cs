/*
 * Exercises call handling and reporting against the database behind Db.Conn. Phone requests are
 * created with their channel, caller number, received time and status, then redirect rows and
 * recordings are attached and read back through the manager m and its DS1022 data source. Reports
 * and charts are checked by counting requests across date ranges. Deadlines are checked by feeding
 * start times and hour counts to WorkDateUtils, with a day off stored in NgayNghi.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Linq;
using FENSATRA.Core;
using Xunit;

namespace HotlineCore.Tests
{
    /// <summary>
    /// Phone calls, recordings, statistics, site information and deadlines.
    /// </summary>
    public class CallsAndReportsTests
    {
        /// <summary>
        /// xUnit builds a new instance of the class for every test method, so each test gets its
        /// own manager on the same connection string.
        /// </summary>
        readonly PA1022PortalCoreEntityManager m = new PA1022PortalCoreEntityManager(Db.Conn);

        /// <summary>
        /// Channel 1 is the one the phone queries pick up: a request on channel 2 is left out of
        /// the day's phone list below. Status 1 leaves the request unhandled, while 99 marks it
        /// handled in these tests.
        /// </summary>
        static void PhoneRequest(string id, string phone, DateTime received)
        {
            Db.Request(id, "kenhtn_id", 1, "nguoigoi_sdt", phone, "tgian_tiepnhan", received, "trangthai_id", 1);
        }

        [Fact]
        public void RedirectedCallsAreListedAndClosedOnceHandled()
        {
            int dv = Db.Unit("Công an phường", 3);
            PhoneRequest("CG1", "0977", DateTime.Now);
            m.DS1022.addEntity("RedirectCalls", "CG1", "0977", dv, 12, "dev-2");

            Assert.Equal("CG1", m.getListRedirectCalls(dv).Single()["yeucau_id"]);
            // The line number goes in as the int 12 but is read back as the string "12"; an
            // unknown request id gives null.
            Assert.Equal("12", m.DS1022.request_getPhoneRedirectInfo("CG1", 0)["c2_lineno"]);
            Assert.Null(m.DS1022.request_getPhoneRedirectInfo("none", 0));
            // Closing while the request is still at status 1 changes nothing, and the call stays
            // listed.
            m.closeRedirectCallIfNeed("CG1");
            Assert.Single(m.getListRedirectCalls(dv));

            // The request must reach status 99 before closeRedirectCallIfNeed is called. Only then
            // is the redirect row marked daxuly = 1 and dropped from the unit's list.
            m.DS1022.updateEntity("YeuCau", "update.task.trangthai", "CG1", 99);
            m.closeRedirectCallIfNeed("CG1");
            Assert.Empty(m.getListRedirectCalls(dv));
            Assert.Equal(1, m.DS1022.request_getPhoneRedirectInfo("CG1", 0)["daxuly"]);
        }

        [Fact]
        public void PhoneRequestsOfADayAndOfARange()
        {
            DateTime day = new DateTime(2029, 5, 14, 10, 0, 0);
            PhoneRequest("DT1", "0901", day);
            Db.Request("WEB1", "kenhtn_id", 2, "tgian_tiepnhan", day);
            PhoneRequest("DT-next", "0901", day.AddDays(1));
            // The range end counts for the whole day: 23:30 on the second day is in, and midnight
            // of the third day is out.
            PhoneRequest("DT-late", "0901", day.Date.AddDays(1).AddHours(23.5));
            PhoneRequest("DT-after", "0901", day.Date.AddDays(2));
            // Only channel-1 requests received on that calendar day are returned, so the web
            // request and the later calls are left out.
            Assert.Equal(new[] { "DT1" }, m.DS1022.getPhoneRequests(day.Date).Select(d => d["yeucau_id"]));
            // Dates go in as yyyyMMdd strings. Rows come back ordered by received time under the
            // key "id", not "yeucau_id".
            Assert.Equal(new[] { "DT1", "DT-next", "DT-late" }, m.DS1022.requests_phonecallBetween("20290514", "20290515", false).Select(d => d["id"]));
        }

        [Fact]
        public void CallsMissingAudioKeepOnlyThoseShortOfRecordings()
        {
            DateTime day = new DateTime(2029, 6, 4, 9, 0, 0);
            foreach (string id in new[] { "MA-redirect-1", "MA-plain-1", "MA-plain-0", "MA-redirect-2" })
                PhoneRequest(id, "0902", day);
            // With the flag true, a redirected call is listed until it has two recordings and a
            // plain call until it has one. MA-redirect-1 (1 of 2) and MA-plain-0 (0 of 1) stay;
            // MA-plain-1 (1 of 1) and MA-redirect-2 (2 of 2) drop out.
            m.DS1022.addEntity("RedirectCalls", "MA-redirect-1", "0902", 1, null, null);
            m.DS1022.addEntity("RedirectCalls", "MA-redirect-2", "0902", 1, null, null);
            foreach (string id in new[] { "MA-redirect-1", "MA-plain-1", "MA-redirect-2", "MA-redirect-2" })
                m.requests_uploadAudio(id, "ghiam/2029/06/04", "a.wav", "u1", 10);

            Assert.Equal(new[] { "MA-redirect-1", "MA-plain-0" },
                m.DS1022.requests_phonecallBetween("20290604", "20290604", true).Select(d => d["id"]));
        }

        [Fact]
        public void RecordingsAreAddedAndBoundToTheirRequests()
        {
            DateTime t = new DateTime(2029, 7, 2, 9, 0, 0);
            PhoneRequest("GA1", "0988", t);
            PhoneRequest("GA2", "0988", t.AddHours(1));
            PhoneRequest("GA-none", "0988", t.AddDays(1));
            // Each file ends up bound to the request from the same number received just before it.
            // The 09:05 file goes to GA1 (09:00), the 10:05 file to GA2 (10:00), and GA-none on
            // the next day gets neither.
            Assert.True(m.DS1022.uploadLatestAudio("ghiam/2029/07/02", "a1.wav", 100, t.AddMinutes(5), "1", "d1", "0988"));
            // The V2 call also takes the date and time as numbers in yyyyMMdd and HHmmss form. Its
            // padded, mixed-case path and name are shown trimmed and lowercased by the later
            // reads.
            Assert.True(m.DS1022.uploadLatestAudioV2(" GhiAm/2029/07/02 ", "A2.WAV", 200, t.AddMinutes(65), 20290702, 100500, "1", "d1", "0988"));
            Assert.Equal(0, m.DS1022.doCheckAndMatchAudio());
            Assert.Equal(0, m.DS1022.doCheckAndMatchAudioV2());

            // The trailing space in the id does not stop the lookup.
            Assert.Equal("a1.wav", m.DS1022.request_getAudioFileInfo("GA1 ").Single()["ten_file"]);
            Dictionary<string, object> a2 = m.DS1022.getPhoneRequestAudios("GA2").Single();
            Assert.Equal("ghiam/2029/07/02", a2["save_path"]);
            Assert.Equal("a2.wav", a2["ten_file"]);

            // Binding by request id attaches the recording directly, with no time matching.
            Assert.True(m.DS1022.request_addAudioInfo_andBinding("GA-none", "ghiam/2029/07/03", "a3.mp3", 300, t.AddDays(1), 20290703, 90000, "2", "d2", "0988"));
            // The returned cache id reappears as a string in the last file-info row, so that list
            // ends with the newest upload.
            int cache = m.requests_uploadAudio("GA-none", "ghiam/2029/07/03", "a4.mp3", "u1", 400);
            Assert.Equal(new[] { "a3.mp3", "a4.mp3" }, m.DS1022.getPhoneRequestAudios("GA-none").Select(d => d["ten_file"]).OrderBy(f => f));
            Assert.Equal(cache.ToString(), m.DS1022.request_getAudioFileInfo("GA-none").Last()["cache_id"]);

            // A phone request with any bound recording stays off the missing list, while GA-miss,
            // made with none, appears on it.
            List<Dictionary<string, object>> miss = m.requests_getListMissAudio();
            Assert.DoesNotContain(miss, d => ((string)d["yeucau_id"]).StartsWith("GA"));
            PhoneRequest("GA-miss", "0988", t);
            Assert.Contains(m.requests_getListMissAudio(), d => (string)d["yeucau_id"] == "GA-miss");
        }

        [Fact]
        public void StatisticsCountTheRequestsOfTheRange()
        {
            int dv = Db.Unit("Sở Giáo dục", 2);
            int lv = Db.SubjectArea("Giáo dục");
            DateTime day = new DateTime(2031, 1, 10, 8, 0, 0);
            foreach (DateTime t in new[] { day, day.AddHours(9), day.AddDays(1), day.AddDays(2) })
                Db.Request(Db.Unique("TK"), "donvi_id", dv, "linhvuc_id", lv, "hinhthuc_id", 1, "loai_yc", 2, "tthc", true,
                    "capdo_id", 2, "trangthai_id", t == day ? 99 : 1, "tgian_tiepnhan", t);

            // With the range after every request, the report has no sections at all rather than
            // empty ones.
            List<Dictionary<string, object>> report = ReportManager.ThongKeSoLieuTuNgayDenNgay(Db.Conn, "13/01/2031", "14/01/2031", "dd/MM/yyyy");
            Assert.Empty(report);
            // The format string tells the report how to parse both dates. The end day counts in
            // full: 08:00 and 17:00 on the first day plus 08:00 on the second give soluong 3 in
            // every section, and the third day's request is outside. All requests share form,
            // type, level, unit and area, so each section is one row.
            report = ReportManager.ThongKeSoLieuTuNgayDenNgay(Db.Conn, "2031-01-10", "2031-01-11", "yyyy-MM-dd");
            Assert.Equal(new[] { "hinhthuc", "lyc", "tthc", "capdo", "donvi", "linhvuc" }, report.Select(s => s["type"]));
            foreach (Dictionary<string, object> section in report)
                Assert.Equal(3, ((DataTable)section["table"]).Rows.Cast<DataRow>().Single()["soluong"]);
            // Sections come in a fixed order, so index 4 is the donvi section, which carries the
            // unit name.
            Assert.Equal("Sở Giáo dục", ((DataTable)report[4]["table"]).Rows[0]["donvi_ten"]);

            // The chart range takes in all four requests. daxuly counts the one at status 99, and
            // all values come back as strings.
            Dictionary<string, string> chart = m.BieuDo_TinhHinhPhanAnh_TheoLinhVuc(dv, "2031-01-10", "2031-01-12").Single();
            Assert.Equal(new[] { "Giáo dục", "4", "1" }, new[] { chart["linhvuc_ten"], chart["soluong"], chart["daxuly"] });
        }

        [Fact]
        public void SiteInfoIsReadByKey()
        {
            Db.Scalar("INSERT INTO ThongTin (ten, giatri) VALUES ('hotline', '1022')");
            Assert.Equal("1022", m.GetSiteInfo("hotline"));
            // A missing key gives an empty string rather than null.
            Assert.Equal("", m.GetSiteInfo("none"));
        }

        [Fact]
        public void DeadlinesStayInWorkingHoursAndSkipDaysOff()
        {
            // A Monday at midnight, with the following Monday stored as a day off.
            DateTime monday = new DateTime(2029, 1, 8);
            Db.Scalar("INSERT INTO NgayNghi (ngay) VALUES (@p0)", new DateTime(2029, 1, 15));
            using (SqlConnection cn = new SqlConnection(Db.Conn))
            {
                // One connection serves every deadline call in the block and is disposed at its
                // end.
                Func<DateTime, int, DateTime> deadline = (start, hours) => WorkDateUtils.LayThoiGianKetThucXuLy(cn, start, hours);
                // Two hours from 08:00 stay within the morning and end at 10:00.
                Assert.Equal(monday.AddHours(10), deadline(monday.AddHours(8), 2));
                // Without an hour count, a start at 07:00 ends at 16:30 the same day.
                Assert.Equal(monday.AddHours(16.5), WorkDateUtils.LayThoiGianKetThucXuLy(cn, monday.AddHours(7)));
                // Around midday the expected ends are 13:30 for one hour from 11:00, and 13:00 for
                // one hour from 11:30.
                Assert.Equal(monday.AddHours(13.5), deadline(monday.AddHours(11), 1));
                Assert.Equal(monday.AddHours(13), deadline(monday.AddHours(11.5), 1));
                Assert.Equal(monday.AddHours(15), deadline(monday.AddHours(14), 1));
                // When the hours run past the working day, the end is 07:00 of the next working
                // day, both for 8 hours from 09:00 and for 10 hours from 06:00.
                Assert.Equal(monday.AddDays(1).AddHours(7), deadline(monday.AddHours(9), 8));
                Assert.Equal(monday.AddDays(1).AddHours(7), deadline(monday.AddHours(6), 10));
                // From Friday 09:00, 8 hours skip the weekend and the Monday day off and end on
                // Tuesday at 07:00.
                Assert.Equal(monday.AddDays(8).AddHours(7), deadline(monday.AddDays(4).AddHours(9), 8));
                // A start on Saturday at 08:00 carries its time of day to Tuesday, the next
                // working day, so 2 hours end at 10:00.
                Assert.Equal(monday.AddDays(8).AddHours(10), deadline(monday.AddDays(5).AddHours(8), 2));
            }
        }
    }
}
