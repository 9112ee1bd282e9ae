/*
 * Checks helpers that need no database: week and month bounds from WorkDateUtils, SimpleLogFile's
 * direct and held writes, one-time password creation through a Redis client, the enum-to-number
 * mapping in Constant, and AudioRecordManager's recording paths. The recording checks hand
 * AudioRecordManager a Server whose MapPath points "~/" at a fresh temp folder. Expected paths can
 * therefore be built with Path.Combine over that folder, and files written there are read back.
 */
using System;
using System.IO;
using System.Web;
using Cutils;
using StackExchange.Redis;
using TML.CS.Clients.RedisService;
using Xunit;

namespace HotlineCore.Tests
{
    /// <summary>
    /// The jobs that need no database: calendar helpers, log file, one-time password, enum values
    /// and call recording files.
    /// </summary>
    public class LibraryTests
    {
        [Fact]
        public void CalendarHelpersFindWeekAndMonthBounds()
        {
            // Weeks start on Monday at midnight, so a Wednesday afternoon and the following Sunday
            // both give the same Monday.
            Assert.Equal(new DateTime(2029, 1, 8), WorkDateUtils.GetFirstDayOfWeek(new DateTime(2029, 1, 10, 15, 0, 0)));
            Assert.Equal(new DateTime(2029, 1, 8), WorkDateUtils.GetFirstDayOfWeek(new DateTime(2029, 1, 14)));
            // The first of the month keeps the time of day, while the last day comes back at
            // midnight. In a leap year February ends on the 29th.
            Assert.Equal(new DateTime(2026, 3, 1, 10, 20, 0), WorkDateUtils.GetFirstDayOfMonth(new DateTime(2026, 3, 15, 10, 20, 0)));
            Assert.Equal(new DateTime(2028, 2, 29), WorkDateUtils.GetLastDayOfMonth(new DateTime(2028, 2, 3)));
            Assert.Equal(new DateTime(2029, 1, 31), WorkDateUtils.GetLastDayOfMonth(new DateTime(2029, 1, 31)));
        }

        [Fact]
        public void LogFileWritesDirectlyOrOnFlushAndReadsTheDayBack()
        {
            string dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // A write given a folder goes straight to that date's file, with lines prefixed D/. A
            // write without a folder waits in memory.
            SimpleLogFile.log(dir, new DateTime(2026, 3, 5, 9, 15, 0), "ghi truc tiep");
            SimpleLogFile.log(new DateTime(2026, 3, 5, 9, 16, 0), "ghi sau");
            Assert.Contains("D/ghi truc tiep", SimpleLogFile.readLogFileByDate(dir, "20260305"));
            string today = DateTime.Now.ToString("yyyyMMdd");
            Assert.DoesNotContain("ghi sau", SimpleLogFile.readLogFileByDate(dir, today));

            // Flushing writes the held line into today's file, not into the file for the time it
            // was given.
            SimpleLogFile.flush(dir);
            Assert.Contains("D/ghi sau", SimpleLogFile.readLogFileByDate(dir, today));
            // A date with no file, or a folder that does not exist, reads as an empty string.
            Assert.Equal("", SimpleLogFile.readLogFileByDate(dir, "20000101"));
            Assert.Equal("", SimpleLogFile.readLogFileByDate(dir + "-none", "20260305"));
        }

        [Fact]
        public void OneTimePasswordIsStoredUnderThePhoneOrAnErrorWithoutRedis()
        {
            // HOTLINE_REDIS overrides the default Redis address.
            string redis = Environment.GetEnvironmentVariable("HOTLINE_REDIS") ?? "127.0.0.1:16379";
            string phone = Db.Unique("0905123");
            // With a Redis client attached, the code is a six-digit number stored with the phone
            // number as key.
            Assert.Equal(true, new NotificationHelper().Use(new RedisServiceClient(redis)).create_and_send_otp_to_phone("hotline", phone));
            using (ConnectionMultiplexer cn = ConnectionMultiplexer.Connect(redis))
                Assert.Matches("^[0-9]{6}$", (string)cn.GetDatabase().StringGet(phone));

            // Without Use, the helper returns an a<string,string> whose first is "err" instead of
            // throwing.
            a<string, string> err = Assert.IsType<a<string, string>>(new NotificationHelper().create_and_send_otp_to_phone("hotline", phone));
            Assert.Equal("err", err.first);
        }

        [Fact]
        public void ConstantGivesTheEnumNumbers()
        {
            Assert.Equal(100, Constant.layTrangThaiYeuCau(TRANG_THAI_YEU_CAU.DA_THONG_BAO_KQ_NGUOI_DAN));
            Assert.Equal(99, Constant.layTrangThaiYeuCauNullable(TRANG_THAI_YEU_CAU.DA_XU_LY));
            Assert.Equal(3, Constant.layCapDoYeuCau(CAP_DO_YEU_CAU.LANH_DAO_BAN_NGANH));
            Assert.Equal(4, Constant.layCapDoYeuCauNullable(CAP_DO_YEU_CAU.LANH_DAO_UY_BAN_NHAN_DAN));
            Assert.Equal(6, Constant.layHuongGiaoPhieu(HUONG_GIAO_PHIEU.HUY));
            Assert.Equal(5, Constant.layHuongGiaoPhieuNullable(HUONG_GIAO_PHIEU.HOAN_CONG));
            Assert.Equal(42, Constant.layDonVi(DON_VI_MAC_DINH.DON_VI_KIEM_SOAT_THU_TUC_HANH_CHINH));
            Assert.Equal(int.MaxValue, Constant.layDonViNullable(DON_VI_MAC_DINH.DON_VI_NGUOI_DAN));
        }

        /// <summary>
        /// The web application's part: "~/" is the site's folder.
        /// </summary>
        class Server : HttpServerUtilityBase
        {
            /// <summary>
            /// Each instance gets its own temp folder.
            /// </summary>
            public readonly string Root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));

            /// <summary>
            /// Drops the first two characters, so it expects paths that start with "~/".
            /// </summary>
            public override string MapPath(string path)
            {
                return Path.Combine(Root, path.Substring(2));
            }
        }

        class PostedFile : HttpPostedFileBase
        {
            readonly MemoryStream mData;

            /// <summary>
            /// Only ContentLength and InputStream are overridden, and the stream starts at position
            /// 0.
            /// </summary>
            public PostedFile(byte[] data)
            {
                mData = new MemoryStream(data);
            }

            public override int ContentLength { get { return (int)mData.Length; } }
            public override Stream InputStream { get { return mData; } }
        }

        [Fact]
        public void AudioRecordManagerFindsSavesAndCopiesRecordings()
        {
            Server server = new Server();
            // The relative save path is ghiam/ followed by today's date as yyyy/MM/dd.
            Assert.Equal(DateTime.Now.ToString("'ghiam/'yyyy/MM/dd"), AudioRecordManager.createRelativeSaveFilePath(server));
            string folder = Path.Combine(server.Root, "content/ghiam/2029/07");
            // The folder is lowercased under content/, and the file is named by the id with the
            // mp3 extension kept. An upper-case .MP3 is not recognized and gives .wav.
            Assert.Equal(Path.Combine(folder, "7.mp3"), AudioRecordManager.getFilePathOnDisk(server, "GhiAm/2029/07", "goi.mp3", 7));
            Assert.Equal(Path.Combine(folder, "8.wav"), AudioRecordManager.getFilePathOnDisk(server, "ghiam/2029/07", "goi.MP3", 8));

            Directory.CreateDirectory(folder);
            File.WriteAllBytes(Path.Combine(folder, "7.mp3"), new byte[] { 1, 2, 3 });
            // The temporary copy lands in Content/tmp/audio under the id and holds the same bytes.
            string copy = AudioRecordManager.createAndGetTemporaryFile(server, "ghiam/2029/07", "goi.mp3", 7);
            Assert.Equal(Path.Combine(server.Root, "Content/tmp/audio/7.mp3"), copy);
            Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(copy));
            // With no source file a path is still returned, but nothing is written there.
            string missing = AudioRecordManager.createAndGetTemporaryFile(server, "ghiam/2029/07", "goi.wav", 9);
            Assert.False(File.Exists(missing));

            // GetBytes reads the posted file's whole stream.
            Assert.Equal(new byte[] { 4, 5 }, AudioRecordManager.GetBytes(new PostedFile(new byte[] { 4, 5 })));
        }
    }
}
