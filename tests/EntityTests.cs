/*
 * Checks the catalogue and request jobs against the database. Units, subject areas and their links
 * are added, renamed, disabled and removed through string-named entities and tasks on m and
 * m.DS1022, with 1 or 0 and true or false marking done or refused. User listing, password reset
 * and audio rights go through UserManager and UserRoleManager. Overdue lists, status changes and
 * the processing log go through both the manager and HotlineDatabase. Portal sections, paging and
 * search are read as dictionaries keyed by column name.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using FENSATRA.Core;
using Xunit;

namespace HotlineCore.Tests
{
    /// <summary>
    /// Units, subject areas, users, requests, the public portal and reasons, through the entity
    /// manager and the other public classes.
    /// </summary>
    public class EntityTests
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so every test gets its own manager on the
        /// same connection string.
        /// </summary>
        readonly PA1022PortalCoreEntityManager m = new PA1022PortalCoreEntityManager(Db.Conn);

        /// <summary>
        /// Several manager methods return object. This cast throws InvalidCastException if the
        /// result is not a list of dictionaries.
        /// </summary>
        static List<Dictionary<string, object>> L(object list)
        {
            return (List<Dictionary<string, object>>)list;
        }

        [Fact]
        public void UnitsAreAddedListedAndDisabled()
        {
            // The sixth value, 4, is the level the by-level lists below are queried with. The
            // return value is the number of rows added.
            Assert.Equal(1, m.DS1022.addEntity("DonVi", "Phòng Nội vụ", "1 Lê Lợi", "0236", "noivu.vn", 1, 4, 1));
            // The new unit is taken to be the one with the highest id.
            int dv = Db.Int("SELECT MAX(donvi_id) FROM DonVi");
            // Ties a user to the new unit so that danhSachDonViTheoUser can find it.
            Db.Scalar("INSERT INTO NguoiDung (nguoidung_id, donvi_id) VALUES ('nv-user', @p0)", dv);

            Assert.Contains(m.danhSachDonVi(), d => (int)d["donvi_id"] == dv && (string)d["website"] == "noivu.vn");
            Assert.Equal(dv, (int)m.danhSachDonViTheoUser("nv-user").Single()["donvi_id"]);
            Assert.Contains(L(m.danhSachDonViTheoCapDo(4)), d => (int)d["donvi_id"] == dv);
            Assert.Contains(L(m.danhSachDonViDangSuDungTheoCapDo(4)), d => (int)d["donvi_id"] == dv);
            // getEntityByID takes the id as a string.
            Assert.Equal("Phòng Nội vụ", m.getEntityByID("DonVi", dv.ToString())["donvi_ten"]);

            // Disabling drops the unit from the in-use list but keeps the row, whose su_dung then
            // reads false. An unknown id gives null.
            Assert.True(m.DS1022.updateEntity("DonVi", "update.task.disable", dv, 0));
            Assert.DoesNotContain(L(m.danhSachDonViDangSuDungTheoCapDo(4)), d => (int)d["donvi_id"] == dv);
            Assert.False((bool)m.getEntityByID("DonVi", dv.ToString())["su_dung"]);
            Assert.Null(m.getEntityByID("DonVi", "-1"));
        }

        [Fact]
        public void SubjectAreasAreAddedRenamedLinkedAndRemoved()
        {
            // Adding a name that already exists returns 0 instead of making a second row.
            Assert.Equal(1, m.themLinhVuc("Đất đai"));
            Assert.Equal(0, m.themLinhVuc("Đất đai"));
            int lv = (int)L(m.danhSachLinhVuc()).Single(d => (string)d["linhvuc_ten"] == "Đất đai")["linhvuc_id"];
            int other = Db.SubjectArea("Môi trường");

            // The padded name is stored trimmed, as the later read shows. Renaming to another
            // area's existing name returns 0.
            Assert.Equal(1, m.updateLinhVuc(lv.ToString(), " Đất đai - Nhà ở "));
            Assert.Equal(0, m.updateLinhVuc(lv.ToString(), "Môi trường"));
            int dv = Db.Unit("Sở Tài nguyên", 2);
            // A unit-area pair is linked once, and adding the same pair again returns 0.
            Assert.Equal(1, m.DS1022.addEntity("DonVi_LinhVuc", dv, lv));
            Assert.Equal(0, m.DS1022.addEntity("DonVi_LinhVuc", dv, lv));
            Assert.Equal("Đất đai - Nhà ở", L(m.danhSachLinhVucTheoDonVi(dv)).Single()["linhvuc_ten"]);

            // Disabling hides the area from danhSachLinhVuc, while xoaDVLV clears every link of
            // the unit.
            Assert.True(m.disableLinhVuc(lv));
            Assert.DoesNotContain(L(m.danhSachLinhVuc()), d => (int)d["linhvuc_id"] == lv);
            m.xoaDVLV(dv);
            Assert.Empty(L(m.danhSachLinhVucTheoDonVi(dv)));
            // deleteEntity removes the row itself, so HotlineDatabase then finds no category for
            // that id.
            Assert.Equal(1, m.DS1022.deleteEntity("LinhVuc", other));
            using (SqlConnection cn = new SqlConnection(Db.Conn))
                Assert.Null(new HotlineDatabase(new HLDBV1(), Db.Conn).CategoryByID(cn, other));
        }

        [Fact]
        public void UsersAreListedAndTheirPasswordAndAudioRightsSet()
        {
            int dv = Db.Unit("Phòng Tiếp dân", 1);
            // td2 has khoa_acc = 1 yet is still listed, so the by-unit list does not filter on it.
            // Rows come back in id order.
            Db.Scalar("INSERT INTO NguoiDung (nguoidung_id, nguoidung_ten, capdo_id, donvi_id, khoa_acc) VALUES ('td1', N'An', 1, @p0, 0), ('td2', N'Bình', 2, @p0, 1)", dv);
            Assert.Equal(new[] { "td1", "td2" }, m.danhSachUserTheoDonVi(dv).Select(d => (string)d["nguoidung_id"]));

            int uid = Db.Int("SELECT id FROM NguoiDung WHERE nguoidung_id = 'td1'");
            // The stored password is checked against a fixed hex string, not the plain text "abc".
            Assert.Equal("ok", UserManager.resetPass(null, null, new SqlConnection(Db.Conn), uid, "abc", false));
            Assert.Equal("900150983cd24fb0d6963f7d28e17f72", Db.Scalar("SELECT matkhau FROM NguoiDung WHERE id = @p0", uid));

            bool up, down, del;
            // setUserAudioPermission sets only the upload and download flags, and the third flag
            // read back stays false. A user with no rights set reads all three as false.
            m.setUserAudioPermission("td1", true, false);
            Assert.True(UserRoleManager.isUserCanUploadAudio("td1", Db.Conn));
            UserRoleManager.getUserAudioPermission("td1", Db.Conn, out up, out down, out del);
            Assert.Equal(new[] { true, false, false }, new[] { up, down, del });
            m.setUserAudioPermission("td1", false, true);
            Assert.False(UserRoleManager.isUserCanUploadAudio("td1", Db.Conn));
            UserRoleManager.getUserAudioPermission("td1", Db.Conn, out up, out down, out del);
            Assert.Equal(new[] { false, true, false }, new[] { up, down, del });

            Assert.False(UserRoleManager.isUserCanUploadAudio("td2", Db.Conn));
            UserRoleManager.getUserAudioPermission("td2", Db.Conn, out up, out down, out del);
            Assert.Equal(new[] { false, false, false }, new[] { up, down, del });
        }

        [Fact]
        public void RequestsChangeStatusLogStepsAndListOverdue()
        {
            DateTime past = DateTime.Now.AddDays(-1), future = DateTime.Now.AddDays(1);
            // Overdue means open and past the due time for the request's own level. OD2-later is
            // not yet due, OD2-done is at status 99, and OD3 is checked against its level-3 due
            // time.
            Db.Request("OD2", "capdo_id", 2, "trangthai_id", 1, "tgian_c2_xuly_den", past);
            Db.Request("OD2-later", "capdo_id", 2, "trangthai_id", 1, "tgian_c2_xuly_den", future);
            Db.Request("OD2-done", "capdo_id", 2, "trangthai_id", 99, "tgian_c2_xuly_den", past);
            Db.Request("OD3", "capdo_id", 3, "trangthai_id", 3, "tgian_c3_xuly_den", past);
            HotlineDatabase hdb = new HotlineDatabase(new HLDBV1(), Db.Conn);

            using (SqlConnection cn = hdb.openConnection())
            {
                // The Where keeps only the rows made here, since the table may hold others.
                Assert.Equal(new[] { "OD2" }, m.requests_getList_Overdue(2).Select(d => (string)d["yeucau_id"]).Where(id => id.StartsWith("OD")));
                Assert.Equal(new[] { "OD3" }, m.requests_getList_Overdue(3).Select(d => (string)d["yeucau_id"]).Where(id => id.StartsWith("OD")));
                // DataTable.Select filters the returned table, and any matching row satisfies
                // Contains.
                Assert.Contains(hdb.Requests_getList_overdued(cn, 2).Select("yeucau_id = 'OD2'"), r => true);
                Assert.Empty(hdb.Requests_getList_overdued(cn, 3).Select("yeucau_id LIKE 'OD2%'"));

                // Status DA_XU_LY (99) takes OD2 off the overdue list; the result-notified task
                // then sets status 100.
                Assert.True(m.DS1022.updateEntity("YeuCau", "update.task.trangthai", "OD2", Constant.layTrangThaiYeuCau(TRANG_THAI_YEU_CAU.DA_XU_LY)));
                Assert.DoesNotContain(m.requests_getList_Overdue(2), d => (string)d["yeucau_id"] == "OD2");
                Assert.True(m.DS1022.updateEntity("YeuCau", "update.task.da.thong.bao.ket.qua", "OD2"));
                Assert.Equal(100, Db.Int("SELECT trangthai_id FROM YeuCau WHERE yeucau_id = 'OD2'"));

                // The log row stores user, request, action number, level and text, and the count
                // query checks every one of those columns.
                Assert.True(hdb.addRequestProcessAction(cn, 7, "OD2", (int)YEU_CAU_LOG_ACTION.UPDATE_DA_XU_LY, 2, "Đã xử lý"));
                Assert.Equal(1, Db.Int("SELECT COUNT(*) FROM RequestProcessingLog WHERE yeucau_id = 'OD2' AND nguoidung_id = 7 AND action_id = 992 AND capdo_id = 2 AND noidung = N'Đã xử lý'"));
                // Five distinct action constants must give five distinct action ids in the log.
                foreach (int action in new[] { HotlineDatabase.ACTION_LEVEL_UP, HotlineDatabase.ACTION_OPEN, HotlineDatabase.ACTION_CLOSE, HotlineDatabase.ACTION_BACK_TO_1, HotlineDatabase.ACTION_CHANGE_DEPARTMENT })
                    Assert.True(hdb.addRequestProcessAction(cn, 7, "OD3", action, 3, ""));
                Assert.Equal(5, Db.Int("SELECT COUNT(DISTINCT action_id) FROM RequestProcessingLog WHERE yeucau_id = 'OD3'"));
            }
        }

        [Fact]
        public void PortalShowsHandledRequestsWithTheirHandlingUnit()
        {
            int c1 = Db.Unit("Tổng đài", 1), c2 = Db.Unit("Sở Y tế", 2);
            int lv = Db.SubjectArea("Y tế");
            // Twelve handled level-2 requests an hour apart, plus one open level-1 request later
            // than all of them.
            for (int i = 0; i < 12; i++)
                Db.Request("PT" + i, "linhvuc_id", lv, "capdo_id", 2, "trangthai_id", 99, "nguoigoi_sdt", "0911",
                    "donvi_c1_id", c1, "donvi_c2_id", c2, "tgian_tiepnhan", new DateTime(2040, 1, 1).AddHours(i));
            Db.Request("PT-open", "linhvuc_id", lv, "capdo_id", 1, "trangthai_id", 1, "nguoigoi_sdt", "0911", "donvi_c1_id", c1,
                "tgian_tiepnhan", new DateTime(2040, 2, 1));

            // Only handled requests count toward a section, so the area shows 12, not 13.
            // Convert.ToInt32 accepts whatever numeric type the count comes back as.
            Assert.Equal(12, Convert.ToInt32(m.portal_latestSections(log4net.LogManager.GetLogger(typeof(EntityTests))).Single(d => (int)d["secid"] == lv)["soluong"]));
            // Pages are numbered from 0 with ten rows each, newest first. Page 0 holds PT11 down
            // to PT2, and page 1 the remaining PT1 and PT0.
            List<Dictionary<string, object>> page = L(m.portal_sectionLoadMore(lv, 0));
            Assert.Equal(10, page.Count);
            Assert.Equal("PT11", page[0]["yeucau_id"]);
            // donvi carries the name of the unit at the request's level, and the raw unit id
            // column is not exposed.
            Assert.Equal("Sở Y tế", page[0]["donvi"]);
            Assert.False(page[0].ContainsKey("donvi_c2_id"));
            Assert.Equal(new[] { "PT1", "PT0" }, L(m.portal_sectionLoadMore(lv, 1)).Select(d => d["yeucau_id"]));

            // The latest list also takes open requests, so the level-1 PT-open comes first and
            // names the level-1 unit.
            List<Dictionary<string, object>> latest = m.portal_latestAcceptedList();
            Assert.Equal(10, latest.Count);
            Assert.Equal("PT-open", latest[0]["yeucau_id"]);
            Assert.Equal("Tổng đài", latest[0]["donvi"]);

            // Search needs both phone and code to match, and a wrong phone gives null.
            Assert.Equal("Tổng đài", m.portal_searchRequestByPhoneAndCode("0911", "PT-open")["donvi"]);
            Assert.Equal("Sở Y tế", m.portal_searchRequestByPhoneAndCode("0911", "PT3")["donvi"]);
            Assert.Null(m.portal_searchRequestByPhoneAndCode("0999", "PT3"));
        }

        [Fact]
        public void ReasonsComeByGroup()
        {
            // Group 1 rows feed the delete reasons and group 5 rows the step-cancel reasons. The
            // exact matches hold only while no other rows sit in those groups.
            Db.Scalar("INSERT INTO LyDo (lydo_ten, nhom_id) VALUES (N'Trùng phiếu', 1), (N'Người dân rút', 5)");
            Assert.Equal(new[] { "Trùng phiếu" }, L(m.listDeleteReasons()).Select(d => d["lydo_ten"]));
            Assert.Equal(new[] { "Người dân rút" }, L(m.getCancelProcessingStepReason()).Select(d => d["lydo_ten"]));
        }

        [Fact]
        public void UnknownEntitiesFiltersAndTasksGiveNothing()
        {
            // Entity, filter and task names the manager does not handle give null, 0 or false
            // rather than an exception.
            Assert.Null(m.filter("LinhVuc", "TheoCapDo", 1));
            Assert.Null(m.filter("YeuCau", "SuDung"));
            Assert.Null(m.getEntityList("YeuCau"));
            Assert.Equal(0, m.addEntity("YeuCau", "x"));
            Assert.False(m.updateEntity("LinhVuc", "update.default", 1));
            Assert.Equal(0, m.DS1022.deleteEntity("DonVi", 1));
        }
    }
}
