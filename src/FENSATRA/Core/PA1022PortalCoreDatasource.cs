/*
 * Wraps a SQL Server database behind the BaseEntityDataSource entity interface, and adds portal,
 * phone-request and audio-recording queries. Every method builds its own SqlConnection from the
 * stored connection string and runs one or more stored procedures through SqlStore, or a plain
 * SqlCommand. Result tables are turned into lists of dictionaries keyed by column name. The
 * overridden entity methods dispatch on the ENT_, FILTER_ and UPDATE_TASK_ string constants; for a
 * combination they do not recognise they return null, 0 or false without running a procedure.
 * Several portal queries swap a row's per-level donvi id columns for a donvi name fetched through
 * getEntityByID.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Linq;
using System.Web;
using Cutils;
using log4net;
using TML.Packages.PortalCore.PortalUserManagementLibrary;

namespace FENSATRA.Core
{
    public class PA1022PortalCoreDatasource : BaseEntityDataSource
    {
        /// <summary>
        /// Entity names serve two purposes: they are the keys compared in the dispatch methods, and
        /// getEntityByID splices them into procedure names, so ENT_DONVI selects "p_DonViGetByID".
        /// Changing a value renames the procedure that gets called.
        /// </summary>
        public const string ENT_DONVI = "DonVi";
        public const string ENT_LINHVUC = "LinhVuc";
        public const string ENT_DONVI_LINHVUC = "DonVi_LinhVuc";
        public const string ENT_YEUCAU = "YeuCau";
        public const string ENT_REDIRECT_CALLS = "RedirectCalls";
        public const string ENT_NGUOIDUNG = "NguoiDung";
        public const string ENT_AUDIOPERMISSION = "AudioPermission";
        public const string ENT_LYDO = "LyDo";

        /// <summary>
        /// Filter names are matched only together with an entity name in filter(). The same filter
        /// string can select different procedures for different entities, as FILTER_THEO_DON_VI
        /// does for LinhVuc and for RedirectCalls.
        /// </summary>
        public const string FILTER_THEO_CAP_DO = "TheoCapDo";
        public const string FILTER_SU_DUNG_THEO_CAP_DO = "SuDungTheoCapDo";
        public const string FILTER_THEO_NGUOI_DUNG = "TheoNguoiDung";
        public const string FILTER_THEO_DON_VI = "TheoDonVi";
        public const string FILTER_SU_DUNG = "SuDung";
        public const string FILTER_THEO_NHOM = "Nhom";

        /// <summary>
        /// Task names are compared in updateEntity to pick the procedure for an entity.
        /// ENT_AUDIOPERMISSION and ENT_REDIRECT_CALLS ignore the task name there.
        /// </summary>
        public const string UPDATE_TASK_DISABLE = "update.task.disable";
        public const string UPDATE_TASK_DEFAULT = "update.default";
        public const string UPDATE_TASK_TRANG_THAI = "update.task.trangthai";
        public const string UPDATE_TASK_DA_THONG_BAO = "update.task.da.thong.bao.ket.qua";
        public const string UPDATE_TASK_USER_AUDIO_PERMISSION = "update.user.audio.permission";

        public const int AUDIO_PERMISSION_UPLOAD = 1;

        public const int LYDO_NHOM_ID_XOA_PHIEU = 1;
        public const int LYDO_NHOM_ID_CHUYEN_CAP_DO = 2;
        public const int LYDO_NHOM_ID_CHUYEN_DON_VI = 3;
        public const int LYDO_NHOM_ID_TRA_PHIEU_VE_CAP_1 = 4;
        public const int LYDO_NHOM_ID_HUY_XU_LY = 5;
        
        /// <summary>
        /// The only state the instance keeps. No connection outlives a single method call, so the
        /// class holds no open resources between calls.
        /// </summary>
        string connstr;
        public PA1022PortalCoreDatasource(string connstr)
        {
            this.connstr = connstr;
        }

        /// <summary>
        /// Marks the YeuCauWeb row by setting yeucau_id to 'DELETED' rather than removing it, and
        /// returns the ExecuteNonQuery row count: 0 when no row has that ID. Because id is an int,
        /// the formatted SQL can only contain digits in that position.
        /// </summary>
        public int xoa_phan_anh_web(int id)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // The plain SqlCommand below needs an open connection, so it is opened here
                // explicitly.
                conn.Open();
                string query = string.Format("UPDATE YeuCauWeb SET yeucau_id='DELETED' WHERE [ID]={0}", id);
                SqlCommand cmd = new SqlCommand(query, conn);
                return cmd.ExecuteNonQuery();
            }
        }

        internal void xoaDVLV(int donvi_id)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Removes the DonVi_LinhVuc link rows for one donvi through the procedure; nothing
                // is returned to the caller.
                SqlStore.init(conn, "p_deleteDVLVByDonVi")
                    .addParam("@dvid", donvi_id)
                    .exec();
            }
        }

        internal string GetSiteInfo(string key)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlStore sto = SqlStore.init(conn, "p_getSiteInfo")
                   .addParam("@key", key)
                   .addOutput("@val", SqlDbType.NVarChar, 2000);
                // The output parameter is declared as NVarChar(2000), so a longer value cannot
                // come back intact.
                sto.exec();
                // Concatenating with "" turns a null or DBNull output into an empty string, so a
                // missing key yields "" rather than null.
                return (sto.getOutput("@val") + "");
            }
        }

        public List<Dictionary<string, object>> getPhoneRequestAudios(string ycid)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                return SQLUtils.table2ListDict(
                    SqlStore.init(conn, "p_get_phone_request_audios")
                    .addParam("@ycid", ycid)
                    .getTable());
            }
        }

        public List<Dictionary<string, object>> getPhoneRequests(DateTime now)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                return SQLUtils.table2ListDict(
                    SqlStore.init(conn, "p_get_phone_requests")
                    .addParam("@date", now.ToString("yyyyMMdd"))
                    .getTable());
            }
        }

        public List<Dictionary<string, object>> getListNguoiDung(object[] args) { 

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // args must hold at least three items: capdo_id, donvi_id and khoa_acc, in that
                // order. Each is stringified and then parsed, so both 2 and "2" become 2. A null
                // item becomes "" and makes int.Parse throw FormatException.
                SqlStore store = SqlStore.init(conn, "p_NguoiDung_DanhSach")
                   .addParam("@capdo_id", int.Parse(args[0]+""))
                   .addParam("@donvi_id", int.Parse(args[1] + ""))
                   .addParam("@khoa_acc", int.Parse(args[2] + ""));

                return SQLUtils.table2ListDict(store.getTable()); 
            }
        }

        internal int doiTenLinhVuc(string linhvuc_id, string linhvuc_ten)
        {
            using(SqlConnection conn=new SqlConnection(connstr)){
                // Trimming the name means " abc " and "abc" store the same value. The @kq output
                // is cast straight to int, so the procedure must always set it; a DBNull would
                // throw InvalidCastException.
                SqlStore sto = SqlStore.init(conn, "p_doiTenLV")
                    .addOutput("@kq", SqlDbType.Int)
                    .addParam("@id", linhvuc_id)
                    .addParam("@ten", linhvuc_ten.Trim());
                sto.exec();
                return (int)sto.getOutput("@kq");
            }
        }

        public List<Dictionary<string, object>> getListDonVi(object[] args)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // args is ignored; the procedure takes no parameters, which is why
                // getEntityList(string) can pass null here.
                SqlStore store = SqlStore.init(conn, "p_DonVi_DanhSach");

                return SQLUtils.table2ListDict(store.getTable()); 
            }
        }

        internal List<Dictionary<string, string>> BieuDo_TinhHinhPhanAnh_TheoLinhVuc(int donviID, string startDay, string endDay)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                try
                {
                // Unlike most methods here, the result is built with getListDictionaryFromTable,
                // giving string values. Any exception falls through to the null return, so callers
                // must handle null as "no data".
                SqlStore store = SqlStore.init(conn, "p_thongke_theo_linhvucV2")
                    .addParam("@donvi_id", donviID)
                    .addParam("@ngaytu", startDay)
                    .addParam("@ngayden", endDay);

                return SQLUtils.getListDictionaryFromTable(store.getTable());
                }catch(Exception ex){
                }
                return null;
            }
        }

        internal List<Dictionary<string, object>> portal_sectionLoadMore(int secID, int segment)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {

                // Loads one segment of a portal section, then decorates each row with the name of
                // the donvi that handles it at its current level.
                List<Dictionary<string, object>> values =  SQLUtils.table2ListDict(SqlStore.init(conn, "p_sectionLoadMore")
                    .addParam("@secid", secID)
                    .addParam("@segment", segment)
                    .getTable());
                foreach (Dictionary<string, object> d in values)
                {
                    // capdo_id selects which of the four per-level columns holds the responsible
                    // donvi: a row with capdo_id 2 reads donvi_c2_id. That row must exist, because
                    // a null from getEntityByID makes the indexer below throw. Each row costs one
                    // more connection and procedure call.
                    string capdoid = d["capdo_id"].ToString();
                    Dictionary<string, object> donvi = getEntityByID(PA1022PortalCoreDatasource.ENT_DONVI, d["donvi_c" + capdoid + "_id"] + "");
                    // Add throws if the result already has a "donvi" column, so the procedure must
                    // not return one. The removals that follow are no-ops for columns that are
                    // absent.
                    d.Add("donvi", donvi["donvi_ten"] + "");
                    d.Remove("donvi_id");
                    d.Remove("donvi_c1_id");
                    d.Remove("donvi_c2_id");
                    d.Remove("donvi_c3_id");
                    d.Remove("donvi_c4_id");
                }
                return values;
            }
        }

        internal Dictionary<string, object> portal_searchRequestByPhoneAndCode(string phone, string code)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Only the first matching row is used. This result names its level column "capdo",
                // while portal_sectionLoadMore reads "capdo_id".
                List<Dictionary<string, object>> values = SQLUtils.table2ListDict(SqlStore.init(conn, "p_GetRequestByPhoneAndCode")
                    .addParam("@phone", phone).addParam("@code", code)
                    .getTable());
                if (values.Count == 0)
                {
                    return null;
                }
                Dictionary<string, object> result = values[0];

                {
                    // Same enrichment as the section rows. For capdo 3 the name comes from
                    // donvi_c3_id, and all the per-level id columns are then dropped.
                    string capdoid = result["capdo"].ToString();
                    Dictionary<string, object> donvi = getEntityByID(PA1022PortalCoreDatasource.ENT_DONVI, result["donvi_c" + capdoid + "_id"] + "");
                    result.Add("donvi", donvi["donvi_ten"] + "");
                    result.Remove("donvi_id");
                    result.Remove("donvi_c1_id");
                    result.Remove("donvi_c2_id");
                    result.Remove("donvi_c3_id");
                    result.Remove("donvi_c4_id");
                }

                return result;
            }
        }

        public Dictionary<string, object> request_getPhoneRedirectInfo(string yeucau_id, int daxuly)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {

                // Both a null table and an empty one return null. A non-null result is returned
                // only when exactly one row comes back, so two matching rows also give null.
                DataTable dt = SqlStore.init(conn, "p_get_request_redirect_info")
                    .addParam("@yeucau_id", yeucau_id)
                    .getTable();
                if (dt == null)
                {
                    return null;
                }
                if (dt.Rows.Count == 0)
                {
                    return null;
                }
                List<Dictionary<string, object>> ret = SQLUtils.table2ListDict(dt);
                if (ret != null && ret.Count == 1)
                {
                    return ret[0];
                }
                else
                {
                    return null;
                }
            }
        }
        public List<Dictionary<string, object>> requests_phonecallBetween(string fromYYYYMMDD, string toYYYYMMDD, bool missAudioOnly)
        {
            DateTime fT = DateTime.ParseExact(fromYYYYMMDD, "yyyyMMdd", CultureInfo.InvariantCulture);
            DateTime tT = DateTime.ParseExact(toYYYYMMDD, "yyyyMMdd", CultureInfo.InvariantCulture);
            // The end bound becomes the last datetime value (23:59:59.997) of the end day, so the
            // range covers the whole of both days.
            tT = tT.AddDays(1).AddMilliseconds(-3);
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                List<Dictionary<string, object>> l = SQLUtils.table2ListDict(SqlStore.init(conn, "p_get_requests_phonecall_between")
                    .addParam("@from", fT)
                    .addParam("@to", tT)
                    .getTable());

                // When missAudioOnly is set, rows that already have enough recordings are dropped.
                // A request with a redirected call needs two files, one without a redirect needs
                // one. With a redirect and one file the row is kept; without a redirect and one
                // file it is removed.
                if (missAudioOnly)
                {
                    int i = 0;
                    // A while loop with a manual index is used because RemoveAt shifts the next
                    // row into position i. The index only advances when a row is kept, so no row
                    // is skipped.
                    while (i < l.Count)
                    {
                        Dictionary<string, object> d = l[i];

                        //Kiem tra xem co cuoc chuyen cuoc goi hay ko?
                        SqlStore store1 = SqlStore.init(conn, "p_request_has_redirect_call")
                            .addParam("@yeucau_id", d["id"])
                            .addOutput("@has_redirect", SqlDbType.Int);
                        store1.exec();
                        // Both outputs are cast directly to int, so the procedures must always
                        // assign them; a DBNull output would throw InvalidCastException.
                        bool hasRedirect = (int)store1.getOutput("@has_redirect") == 1;

                        // Kiem tra xem co bao nhieu file ghi am
                        SqlStore store2 = SqlStore.init(conn, "p_request_count_audio")
                            .addParam("@yeucau_id", d["id"])
                            .addOutput("@nFiles", SqlDbType.Int);
                        store2.exec();
                        int nFiles = (int)store2.getOutput("@nFiles");

                        // Doi voi file co chuyen cuoc goi
                        if (hasRedirect)
                        {
                            if(nFiles >= 2){
                                l.RemoveAt(i);
                                continue;
                            }
                        }
                        else
                        {
                            if(nFiles > 0){
                                l.RemoveAt(i);
                                continue;
                            }
                        }
                        i++;
                    }
                }

                return l;
            }
        }

        internal List<Dictionary<string, object>> portal_latestSections(ILog log)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                try{
                    // Failures are logged through the passed ILog and an empty list is returned,
                    // so callers never receive null. log must not be null or the catch itself
                    // throws.
                    return SQLUtils.table2ListDict(SqlStore.init(conn, "p_latestSections").getTable());
                }catch(Exception ex){
                    log.Error(ex);
                }
                return new List<Dictionary<string, object>>();
            }
        }

        internal List<Dictionary<string, object>> portal_latestAcceptedList()
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {

                // Uses the "capdo" column to choose which donvi_c{n}_id supplies the donvi name,
                // with the same per-row lookup as the other portal lists.
                List<Dictionary<string, object>> list =  SQLUtils.table2ListDict(SqlStore.init(conn, "p_latestListOfAcceptedRequest").getTable());
                foreach (Dictionary<string, object> d in list)
                {
                    string capdoid = d["capdo"].ToString();
                    Dictionary<string, object> donvi = getEntityByID(PA1022PortalCoreDatasource.ENT_DONVI, d["donvi_c" + capdoid + "_id"] + "");
                    d.Add("donvi", donvi["donvi_ten"] + "");
                    d.Remove("donvi_id");
                    d.Remove("donvi_c1_id");
                    d.Remove("donvi_c2_id");
                    d.Remove("donvi_c3_id");
                    d.Remove("donvi_c4_id");
                }
                return list;
            }
        }

        internal List<Dictionary<string, object>> requests_getList_Overdue(int capdo)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // The level is part of the procedure name: capdo 3 calls
                // p_requests_getList_overdue_capdo_3. Only levels that have a matching procedure
                // work.
                return SQLUtils.table2ListDict(SqlStore.init(conn, string.Format("p_requests_getList_overdue_capdo_{0}", capdo)).getTable());
            }
        }

        internal List<Dictionary<string, object>> requests_getListMissAudio()
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                return SQLUtils.table2ListDict(SqlStore.init(conn, "p_getListMissAudio").getTable());
            }
        }

        public List<Dictionary<string, string>> request_getAudioFileInfo(string requestid)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // The request id is trimmed before lookup, so padded ids still match.
                return SQLUtils.getListDictionaryFromTable(SqlStore.init(conn, "p_request_getAudioFileInfo")
                    .addParam("@yeucau_id", requestid.Trim()).getTable());
            }
        }

        internal int requests_uploadAudio(string yeucau_id, string filePath, string tenFile, string uploader_id, int filesize)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                SqlStore store = SqlStore.init(conn, "p_upload_yeucau_audio")
                    .addParam("@yeucau_id", yeucau_id)
                    .addParam("@save_path", filePath)
                    .addParam("@ten_file", tenFile)
                    .addParam("@file_size", filesize)
                    .addParam("@id_nguoidung_upload", uploader_id)
                    .addOutput("@cache_id",SqlDbType.Int);
                store.exec();
                // The output is stringified and parsed, so it must be set; a null or DBNull output
                // becomes "" and int.Parse throws FormatException.
                return Int32.Parse(store.getOutput("@cache_id") + "");
            }
        }

        public bool uploadLatestAudio(string save_path, string ten_file, int file_size, 
          DateTime record_time, string lineNo, string deviceNo, string sdt){

              using (SqlConnection conn = new SqlConnection(connstr))
             {
                 SqlStore sto=SqlStore.init(conn, "p_add_new_recorded_audio_info")
                .addParam("@save_path", save_path)
                .addParam("@ten_file", ten_file)
                .addParam("@file_size", file_size)
                .addParam("@record_time", record_time)
                .addParam("@lno", lineNo)
                .addParam("@dno", deviceNo)
                .addParam("@sdt", sdt);
            // Success is reported only when exec returns exactly 1. The path and file name are
            // stored as given, without the trimming and lower-casing the V2 methods apply.
            return sto.exec() == 1;
             }
        }

        public bool uploadLatestAudioV2(string save_path, string ten_file, int file_size,
         DateTime record_time, int yyyymmdd, int hhmmss, string lineNo, string deviceNo, string sdt)
        {

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Path and name are trimmed and lower-cased before storing, so inputs that differ
                // only in case or padding are recorded identically. The method returns true
                // whenever exec does not throw.
                SqlStore store = SqlStore.init(conn, "p_add_new_recorded_audio_info_v2")
               .addParam("@save_path", save_path.Trim().ToLower())
               .addParam("@ten_file", ten_file.Trim().ToLower())
               .addParam("@file_size", file_size)
               .addParam("@record_time", record_time)
               .addParam("@yyyymmdd", yyyymmdd)
               .addParam("@hhmmss", hhmmss)
               .addParam("@lno", lineNo)
               .addParam("@dno", deviceNo)
               .addParam("@sdt", sdt);
                store.exec();
                return true;
            }
        }

        public bool request_addAudioInfo_andBinding(string requestID, string save_path, string ten_file, int file_size,
         DateTime record_time, int yyyymmdd, int hhmmss, string lineNo, string deviceNo, string sdt)
        {

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Same normalisation as uploadLatestAudioV2, plus a trimmed request id that is
                // passed to the procedure together with the audio details. Failures surface as
                // exceptions, never as false.
                SqlStore store = SqlStore.init(conn, "p_request_addAudioInfo_andBinding")
                .addParam("@yeucau_id", requestID.Trim())
                .addParam("@save_path", save_path.Trim().ToLower())
                .addParam("@ten_file", ten_file.Trim().ToLower())
                .addParam("@file_size", file_size)
                .addParam("@record_time", record_time)
                .addParam("@yyyymmdd", yyyymmdd)
                .addParam("@hhmmss", hhmmss)
                .addParam("@lno", lineNo)
                .addParam("@dno", deviceNo)
                .addParam("@sdt", sdt);
                store.exec();
                return true;
            }
        }

        public int doCheckAndMatchAudio()
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Runs the matching procedure for its effect only; the method returns 0 whatever
                // the procedure does.
                SqlStore store = SqlStore.init(conn, "p_audio_check_and_match");
                store.exec();
            }            
            return 0;
        }

        public int doCheckAndMatchAudioV2()
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Same as doCheckAndMatchAudio but calls the _v2 procedure; the return value is
                // always 0.
                SqlStore store = SqlStore.init(conn, "p_audio_check_and_match_v2");
                store.exec();
            }
            return 0;
        }

        public override Dictionary<string, object> getEntityByID(string entName, string id)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // The procedure name is built from the entity name, e.g. "NguoiDung" gives
                // p_NguoiDungGetByID. Only the first row is returned, and null when there are
                // none.
                DataTable ret = SqlStore.init(conn, "p_" + entName + "GetByID")
                      .addParam("@entid", id).getTable();

                if (ret.Rows.Count > 0)
                {
                    return SQLUtils.table2ListDict(ret)[0];
                }
                return null;
            }
        }

        public override List<Dictionary<string, object>> getEntityList(string entityName, object[] args)
        {
            // Only NguoiDung and DonVi lists are served; every other entity name returns null.
            if (entityName == ENT_NGUOIDUNG)
            {
                return getListNguoiDung(args);
            }
            else if (entityName == ENT_DONVI)
            {
                return getListDonVi(args);
            }
            return null;
        }
        public override List<Dictionary<string, object>> getEntityList(string entityName)
        {
                // Passes null args, which getListDonVi ignores but getListNguoiDung indexes into.
                return getEntityList(entityName,null);
        }
        public override List<Dictionary<string, object>> filter(string entityName, string filterName, object[] args)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {

                // store stays null when the entity and filter pair is not recognised, and then
                // null is returned without running a procedure.
                SqlStore store = null;

                if (entityName == ENT_DONVI)
                {
                    // SuDungTheoCapDo needs args[0] = sudung and args[1] = capdo_id. The other
                    // DonVi filters read only args[0]. Values are passed through unconverted.
                    if (filterName == FILTER_SU_DUNG_THEO_CAP_DO)
                    {
                        store = SqlStore.init(conn, "p_DonVi_SuDung_TheoCapDo");
                        store.addParam("@sudung", args[0]);
                        store.addParam("@capdo_id", args[1]);
                    }
                    else if (filterName == FILTER_THEO_CAP_DO)
                    {
                        store = SqlStore.init(conn, "p_DonVi_TheoCapDo");
                        store.addParam("@capdo_id", args[0]);
                    }
                    else if (filterName == FILTER_THEO_NGUOI_DUNG)
                    {
                        store = SqlStore.init(conn, "p_DonVi_TheoNguoiDung");
                        store.addParam("@nguoidung_id", args[0]);
                    }
                }
                else if (entityName == ENT_LINHVUC)
                {
                    // These are two independent ifs, but a filter name can equal only one
                    // constant, so at most one procedure is chosen. FILTER_SU_DUNG takes no args.
                    if (filterName == FILTER_SU_DUNG)
                    {
                        store = SqlStore.init(conn, "p_dsLinhVuc");
                    }
                    if (filterName == FILTER_THEO_DON_VI)
                    {
                        store = SqlStore.init(conn, "p_LinhVuc_DonVi").addParam("@donviId", args[0]);
                    }
                }
                else if (entityName == ENT_LYDO)
                {
                    if (filterName == PA1022PortalCoreDatasource.FILTER_THEO_NHOM)
                    {

                        store = SqlStore.init(conn, "p_lydoTheoNhom").addParam("@nhomid", args[0]);
                    }
                }
                else if (entityName == ENT_REDIRECT_CALLS)
                {
                    if (filterName == FILTER_THEO_DON_VI)
                    {
                        store = SqlStore.init(conn, "p_dsDangChuyenCuocGoiTheoDonVi").addParam("@donvi_id", args[0]);
                    }
                }

                if (store == null)
                {
                    return null;
                }
                return SQLUtils.table2ListDict(store.getTable());
            }
        }

        public override int addEntity(string entityName, object[] args)
        {

            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Opened explicitly because the RedirectCalls branch uses a raw SqlCommand that
                // needs an open connection.
                conn.Open();
                try
                {
                    if (entityName == ENT_LINHVUC)
                    {
                        SqlStore store = SqlStore.init(conn, "p_ThemLV")
                                .addParam("@ten", args[0]);
                        return store.exec();
                    }
                    else if (entityName == ENT_DONVI_LINHVUC)
                    {
                        SqlStore store = SqlStore.init(conn, "p_ThemDVLV")
                                .addParam("@dvid", args[0])
                                .addParam("@lvid", args[1]);
                        return store.exec();
                    }
                    else if (entityName == ENT_DONVI)
                    {
                        SqlStore store = SqlStore.init(conn, "p_ThemDonVi")
                            .addParam("@ten", args[0])
                            .addParam("@diachi", args[1])
                            .addParam("@sdt", args[2])
                            .addParam("@website", args[3])
                            .addParam("@dvcha", args[4])
                            .addParam("@capdo", args[5])
                            .addParam("@sudung", args[6]);
                        return store.exec();
                    }
                    else if (entityName == ENT_YEUCAU)
                    {
                        // YeuCau is recognised but nothing is inserted; 0 is returned.
                        return 0;
                    }
                    else if (entityName == ENT_REDIRECT_CALLS)
                    {
                        // tgian_chuyen is taken from the server clock by getdate(), and daxuly
                        // starts at 0 for every new redirect.
                        string sql1 = "INSERT RedirectCalls(yeucau_id, sdt, donvi_id, c2_lineno, c2_deviceid, tgian_chuyen, daxuly) VALUES (@yeucau_id, @sdt, @donvi_id, @c2_lineno, @c2_deviceid, getdate(), 0)";
                        SqlCommand cmd1 = new SqlCommand(sql1, conn);
                        // yeucau_id and sdt are concatenated with "", so null becomes an empty
                        // string. The optional donvi and line/device values map null to DBNull,
                        // storing SQL NULL.
                        cmd1.Parameters.AddWithValue("@yeucau_id", args[0] + "");
                        cmd1.Parameters.AddWithValue("@sdt", args[1] + "");
                        cmd1.Parameters.AddWithValue("@donvi_id", args[2] ?? DBNull.Value);
                        cmd1.Parameters.AddWithValue("@c2_lineno", args[3] ?? DBNull.Value);
                        cmd1.Parameters.AddWithValue("@c2_deviceid", args[4] ?? DBNull.Value);
                        cmd1.ExecuteNonQuery();
                        // Returns 1 once ExecuteNonQuery completes, without checking its row
                        // count.
                        return 1;
                    }
                }
                catch (Exception ex)
                {
                    // Any failure is written to the console and the method falls through to return
                    // 0, the same value as for an unknown entity.
                    Console.Out.WriteLine(ex.Message);
                }
                return 0;
            }
        }

        public override bool updateEntity(string entityName, string updateTaskName, object[] args)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {

                try
                {
                    // For LinhVuc and DonVi, only UPDATE_TASK_DISABLE is handled. args[0] is the
                    // id and args[1] the sudung value, so the same task can set either state.
                    if (entityName == ENT_LINHVUC)
                    {
                        if (updateTaskName == UPDATE_TASK_DISABLE)
                        {
                            SqlStore.init(conn, "p_linhvuc_sudung")
                               .addParam("@lvid", args[0])
                               .addParam("@sudung", args[1])
                               .exec();
                            return true;
                        }
                    }
                    else if (entityName == ENT_DONVI)
                    {
                        if (updateTaskName == UPDATE_TASK_DISABLE)
                        {
                            SqlStore store = SqlStore.init(conn, "p_donvi_sudung")
                               .addParam("@dvid", args[0])
                               .addParam("@sudung", args[1]);
                            store.exec();
                            return true;
                        }
                    }
                    else if (entityName == ENT_YEUCAU)
                    {
                        if (updateTaskName == UPDATE_TASK_TRANG_THAI)
                        {
                            SqlStore store = SqlStore.init(conn, "p_yeucau_set_trangthai")
                               .addParam("@yeucau_id", args[0])
                               .addParam("@trangthai_id", args[1]);
                            store.exec();
                            return true;
                        }
                        else if (updateTaskName == UPDATE_TASK_DA_THONG_BAO)
                        {
                            SqlStore store = SqlStore.init(conn, "p_yeucau_da_thong_bao_kq_cho_nguoi_dan")
                                .addParam("@yeucau_id", args[0]);
                            store.exec();
                            return true;
                        }
                    }
                    else if (entityName == ENT_AUDIOPERMISSION)
                    {
                        // Expects args[0] = id, args[1] = allow_upload, args[2] = allow_download.
                        SqlStore store = SqlStore.init(conn, "p_updateUserAudioPermission")
                            .addParam("@id", args[0])
                            .addParam("@allow_upload", args[1])
                            .addParam("@allow_download", args[2]);
                        store.exec();
                        return true;
                    }
                    else if (entityName == ENT_REDIRECT_CALLS)
                    {
                        // The procedure decides whether the request's redirect needs closing; true
                        // only means the call did not throw.
                        SqlStore.init(conn, "p_closeRedirectIfNeed")
                            .addParam("@yeucau_id", args[0])
                            .exec();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                }
                // Reached both for unrecognised entity or task names and after any exception,
                // which is swallowed, so false does not tell the two cases apart.
                return false;
            }
        }

        public override int deleteEntity(string entityName, object[] args)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                if (entityName == ENT_LINHVUC)
                {
                    // Only LinhVuc can be deleted, by id in args[0], and exec's result is returned
                    // as is. Other entities return 0 without a database call.
                    SqlStore store = SqlStore.init(conn, "XoaLV")
                            .addParam("@lvid", args[0]);
                    return store.exec();
                }
                return 0;
            }
        }

        public override bool hasEntity(string entityName)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Single quotes are doubled so the name stays inside the string literal, e.g.
                // "o'x" becomes 'o''x'. True only when exactly one table has that name, so the
                // same name in two schemas gives 2 and returns false.
                return SQLUtils.selectInt(conn, 0, "SELECT count(TABLE_NAME) cnt FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = '" + (entityName + "").Replace("'", "''") + "'") == 1;
            }
        }

        public override int countEntity(string entityName, object[] args)
        {
            // args is ignored; the count comes from the base class's countAllRecords for the
            // entity name.
            return base.countAllRecords(entityName);
        }

        public override int getMaxInt(string entityName, string columnName)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Both the column and the table name are bracket-quoted, so each is treated as a
                // single identifier rather than as SQL text.
                return SQLUtils.selectInt(conn, 0, string.Format("select max({0}) m from {1}", quoteIdentifier(columnName), quoteIdentifier(entityName)));
            }
        }

        private static string quoteIdentifier(string name)
        {
            // A closing bracket is doubled inside the brackets: "a]b" becomes "[a]]b]". Null
            // becomes "" and yields "[]".
            return "[" + (name + "").Replace("]", "]]") + "]";
        }

        public override int getNumberConfig(string id)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // The N prefix makes the name a Unicode literal, and doubled quotes keep the id
                // inside it: "it's" becomes N'it''s'.
                return SQLUtils.selectInt(conn, 0, string.Format("select value from NumberConfigs where name=N'{0}'", (id + "").Replace("'", "''")));
            }
        }

        // Get values for preference
        public override Dictionary<string, string> getStringPreference(string prefName)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Each preference set lives in its own table named "PREF_" plus prefName, so
                // "Mail" reads [PREF_Mail]. Rows come back ordered by name.
                DataTable config = SQLUtils.selectTable(conn, string.Format("select [name], [value] from {0} order by [name]", quoteIdentifier("PREF_" + prefName)));
                Dictionary<string, string> retval = new Dictionary<string, string>();
                foreach (DataRow r in config.Rows)
                {
                    // Add throws on a duplicate name, so the table's names must be unique. DBNull
                    // values convert to "".
                    retval.Add(r[0].ToString(), r[1].ToString());
                }
                return retval;
            }
        }

        public override string getStringFromPref(string prefName, string keyName)
        {
            using (SqlConnection conn = new SqlConnection(connstr))
            {
                // Reads the single value for keyName from the same PREF_ table, with the key's
                // quotes doubled so it stays a literal.
                return SQLUtils.selectString(conn, "vReturn", string.Format("select [value] as vReturn from {0} WHERE [name]='{1}'", quoteIdentifier("PREF_" + prefName), (keyName + "").Replace("'", "''")));
            }
        }

        public override string getConnectionString()
        {
            // Returns the string passed to the constructor unchanged.
            return connstr;
        }
    }
}
