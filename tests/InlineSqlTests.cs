/*
 * Runs the data source and helper classes whose SQL is built inside the library. Covered are unit
 * lookups through ContentManager, redirect and web request writes, number and string settings,
 * table counts and existence, and row lookups by id through HotlineDatabase. Several values
 * contain apostrophes, and the asserts expect those values to find or miss rows like any others.
 */
using System.Data.SqlClient;
using FENSATRA.Core;
using Xunit;

namespace HotlineCore.Tests
{
    /// <summary>
    /// The jobs that run the library's own SQL text.
    /// </summary>
    public class InlineSqlTests
    {
        readonly PA1022PortalCoreDatasource ds = new PA1022PortalCoreDatasource(Db.Conn);

        [Fact]
        public void ContentManagerListsAndNamesUnits()
        {
            // Unit id 2 is made to exist so the check below can show that dsDonVi leaves it out.
            Db.Scalar("INSERT INTO DonVi (donvi_id, donvi_ten) SELECT 2, N'Điện thoại viên' WHERE NOT EXISTS (SELECT 1 FROM DonVi WHERE donvi_id = 2)");
            int dv = Db.Unit("Sở Tư pháp", 2);
            Db.Scalar("INSERT INTO NguoiDung (nguoidung_id, donvi_id) VALUES (@p0, @p1)", "cm-user", dv);
            long userId = Db.Int("SELECT id FROM NguoiDung WHERE nguoidung_id = @p0", "cm-user");
            ContentManager cm = new ContentManager(Db.Conn);

            // dsDonVi returns string values, so ids are compared as text.
            Assert.Contains(cm.dsDonVi(), d => d["id"] == dv.ToString() && d["ten"] == "Sở Tư pháp");
            Assert.DoesNotContain(cm.dsDonVi(), d => d["id"] == "2");
            Assert.Equal(dv, cm.DonViTheoNguoiDung(userId));
            // An unknown user gives unit 0.
            Assert.Equal(0, cm.DonViTheoNguoiDung(-1));
            Assert.Equal("Sở Tư pháp", cm.TenDonVi(dv));
        }

        [Fact]
        public void RedirectCallIsAddedOpenWithTheDatabaseTime()
        {
            Assert.Equal(1, ds.addEntity("RedirectCalls", "YC-R1", "0905111222", 3, null, "dev-1"));
            // The null line number is stored as NULL and the call starts with daxuly = 0.
            // tgian_chuyen is filled in even though no time was passed.
            Assert.Equal(1, Db.Int("SELECT COUNT(*) FROM RedirectCalls WHERE yeucau_id = 'YC-R1' AND sdt = '0905111222' AND donvi_id = 3"
                + " AND c2_lineno IS NULL AND c2_deviceid = 'dev-1' AND daxuly = 0 AND tgian_chuyen IS NOT NULL"));
        }

        [Fact]
        public void WebRequestIsMarkedDeleted()
        {
            Db.Scalar("INSERT INTO YeuCauWeb (yeucau_id, hoten) VALUES ('W1', N'Lê Văn A')");
            int id = Db.Int("SELECT MAX(ID) FROM YeuCauWeb");
            // The row is kept and its yeucau_id overwritten with DELETED. An id with no row
            // returns 0.
            Assert.Equal(1, ds.xoa_phan_anh_web(id));
            Assert.Equal("DELETED", Db.Scalar("SELECT yeucau_id FROM YeuCauWeb WHERE ID = @p0", id));
            Assert.Equal(0, ds.xoa_phan_anh_web(id + 100));
        }

        [Fact]
        public void SettingsAndTableFactsAreRead()
        {
            Db.Scalar("INSERT INTO NumberConfigs (name, value) VALUES (N'so_ngay_xu_ly', 5)");
            // getStringPreference and getStringFromPref read the table named PREF_ followed by the
            // given suffix.
            Db.Scalar("CREATE TABLE PREF_Portal ([name] NVARCHAR(100), [value] NVARCHAR(2000))");
            Db.Scalar("INSERT INTO PREF_Portal ([name], [value]) VALUES ('title', N'Đường dây nóng'), ('footer', 'O''Neil')");

            Assert.Equal(5, ds.getNumberConfig("so_ngay_xu_ly"));
            Assert.Equal(0, ds.getNumberConfig("it's missing"));
            // Keys come back in name order.
            Assert.Equal(new[] { "footer", "title" }, ds.getStringPreference("Portal").Keys);
            Assert.Equal("Đường dây nóng", ds.getStringPreference("Portal")["title"]);
            Assert.Equal("O'Neil", ds.getStringFromPref("Portal", "footer"));
            Assert.Null(ds.getStringFromPref("Portal", "o'missing"));
            Assert.Equal(2, ds.countEntity("PREF_Portal"));
            Assert.Equal(5, ds.getMaxInt("NumberConfigs", "value"));
            Assert.True(ds.hasEntity("PREF_Portal"));
            Assert.False(ds.hasEntity("PREF_None"));
            // getConnectionString gives back the string passed to the constructor.
            Assert.Equal(Db.Conn, ds.getConnectionString());
        }

        [Fact]
        public void HotlineDatabaseFindsRowsById()
        {
            int dv = Db.Unit("Sở Xây dựng", 2);
            int lv = Db.SubjectArea("Giao thông");
            Db.Request("YC'01", "donvi_id", dv, "linhvuc_id", lv);
            HotlineDatabase hdb = new HotlineDatabase(new HLDBV1(), Db.Conn);
            using (SqlConnection cn = hdb.openConnection())
            {
                Assert.Equal("Sở Xây dựng", hdb.DepartmentByID(cn, dv)["donvi_ten"]);
                Assert.Equal(lv, hdb.RequestByID(cn, "YC'01")["linhvuc_id"]);
                Assert.Equal("Giao thông", hdb.CategoryByID(cn, lv)["linhvuc_ten"]);
                Assert.Null(hdb.RequestByID(cn, "none"));
                Assert.Null(hdb.DepartmentByID(cn, -1));
            }
        }

        [Fact]
        public void BadStatementThrowsAndThePoolStillWorks()
        {
            // A failing statement surfaces as SqlException, and the next call on the same data
            // source still succeeds.
            Assert.Throws<SqlException>(() => ds.getMaxInt("NoSuchTable", "id"));
            Assert.True(ds.hasEntity("DonVi"));
        }
    }
}
