/*
 * Extends the portal core entity manager for the hotline. The constructor installs a
 * PA1022PortalCoreDatasource as the inherited mEDS, and DS1022 casts it back so hotline-specific
 * calls can be forwarded. Most list and lookup methods call the inherited filter, getEntityList,
 * addEntity or updateEntity with an entity name and a named query or task. They turn any exception
 * into null, 0 or false, so those results may mean the call threw. The other methods pass straight
 * through to DS1022 and let its exceptions propagate.
 */
using System;
using System.Collections.Generic;
using log4net;
using TML.Packages.PortalCore.PortalUserManagementLibrary.PublicAdministration;

namespace FENSATRA.Core
{
    public class PA1022PortalCoreEntityManager : PAPortalCoreEntityManager
    {
        /// <summary>
        /// The raw connection string is kept apart from the data source and used only by
        /// openConnection.
        /// </summary>
        private String hotlineConnStr;
        public PA1022PortalCoreEntityManager(string dbConnstr) : base()
        {
            this.hotlineConnStr = dbConnstr;
            // DS1022 relies on this assignment: if mEDS held another datasource type, every DS1022
            // call would throw InvalidCastException.
            mEDS = new PA1022PortalCoreDatasource(dbConnstr);
        }

        //nguoidung
        public List<Dictionary<string, object>> danhSachUserTheoDonVi(int donvi_id)
        {
            try
            {
                // Passes the -1 arguments to getEntityList together with donvi_id; any exception
                // gives null.
                return getEntityList("NguoiDung", -1, donvi_id, -1);
            }
            catch (Exception exc)
            {
                return null;
            }
        }

        public System.Data.SqlClient.SqlConnection openConnection()
        {
            // Returns a connection that is not yet open; the caller must open and dispose it.
            return new System.Data.SqlClient.SqlConnection(hotlineConnStr);
        }

        public PA1022PortalCoreDatasource DS1022
        {
            get {
                return (PA1022PortalCoreDatasource) mEDS;
            }
        }

        public void xoaDVLV(int donvi_id)
        {
            DS1022.xoaDVLV(donvi_id);
        }

        public Object danhSachLinhVuc()
        {
            try
            {
                // Runs the LinhVuc query SuDung with argument 1.
                return filter("LinhVuc", "SuDung", 1);
            }
            catch (Exception exc)
            {
                return null;
            }
        }


        public Dictionary<string, object> getEntityByID(string entityName, string id)
        {
            return DS1022.getEntityByID(entityName, id);
        }
        
        //thongtin
        public string GetSiteInfo(string key)
        {
            return DS1022.GetSiteInfo(key);
        }

        public Object getCancelProcessingStepReason()
        {
            try
            {
                // Uses the same LyDo and Nhom query as listDeleteReasons and differs only in the
                // group constant it passes.
                return filter("LyDo", "Nhom", PA1022PortalCoreDatasource.LYDO_NHOM_ID_HUY_XU_LY);
            }
            catch (Exception exc)
            {
                return null;
            }
        }

        public List<Dictionary<string, object>> getListRedirectCalls(int donvi_id)
        {
            try
            {
                return filter("RedirectCalls", "TheoDonVi", donvi_id);
            }
            catch (Exception exc)
            {
                return null;
            }
        }

        public Object listDeleteReasons()
        {
            try
            {
                return filter("LyDo", "Nhom", PA1022PortalCoreDatasource.LYDO_NHOM_ID_XOA_PHIEU);
            }
            catch (Exception exc)
            {
                return null;
            }
        }

        public int updateLinhVuc(String linhvuc_id, String linhvuc_ten)
        {
            // Passes straight through, so exceptions from doiTenLinhVuc reach the caller, unlike
            // the filter-based methods.
            return DS1022.doiTenLinhVuc(linhvuc_id, linhvuc_ten);
        }

        public object portal_sectionLoadMore(int secID, int segment)
        {
            return DS1022.portal_sectionLoadMore(secID, segment);
        }

        public Dictionary<string, object> portal_searchRequestByPhoneAndCode(string phone, string yeucauID)
        {
            return DS1022.portal_searchRequestByPhoneAndCode(phone, yeucauID);
        }

        public List<Dictionary<string, object>> portal_latestSections(ILog log)
        {
            return DS1022.portal_latestSections(log);
        }

        public List<Dictionary<string, object>> portal_latestAcceptedList()
        {
            return DS1022.portal_latestAcceptedList();
        }

        public Object danhSachLinhVucTheoDonVi(int donvi_id)
        {
            try
            {
                return filter("LinhVuc", "TheoDonVi", donvi_id);
            }
            catch (Exception exc)
            {
                return null;
            }
        }

        public int themLinhVuc(String linhvuc_ten)
        {
            try
            {
                // Returns addEntity's result, or 0 if it throws.
                return addEntity("LinhVuc", linhvuc_ten);
            }
            catch (Exception exc)
            {
            }
            return 0;
        }

        public bool disableLinhVuc(int linhvuc_id)
        {
            try
            {
                // Runs the update.task.disable task with the id and 0; returns false if it throws.
                return updateEntity("LinhVuc", "update.task.disable", linhvuc_id, 0);
            }
            catch (Exception exc)
            {
            }
            return false;
        }

        public List<Dictionary<string, object>> danhSachDonViTheoUser(string nguoidung_id)
    {
        try
        {
            return filter("DonVi", "TheoNguoiDung", nguoidung_id);
        }
        catch (Exception exc)
        {
            return null;
        }
    }

    public List<Dictionary<string, object>> danhSachDonVi()
    {
        try
        {
            return getEntityList("DonVi");
        }
        catch (Exception exc)
        {
            return null;
        }
    }

    public Object danhSachDonViDangSuDungTheoCapDo(int capdo_id)
    {
        try
        {
            // Passes 1 before capdo_id to the SuDungTheoCapDo query, while danhSachDonViTheoCapDo
            // passes only capdo_id to TheoCapDo.
            return filter("DonVi", "SuDungTheoCapDo", 1, capdo_id);
        }
        catch (Exception exc)
        {
            return null;
        }
    }

    public Object danhSachDonViTheoCapDo(int capdo_id)
    {
        try
        {
            return filter("DonVi", "TheoCapDo", capdo_id);
        }
        catch (Exception exc)
        {
            return null;
        }
    }   

    public void setUserAudioPermission(String nguoidung_id, Boolean allowUpload, Boolean allowDownload)
        {
            // Sends the booleans as 1 or 0, upload flag before download flag. This calls the
            // datasource's updateEntity directly, so exceptions propagate.
            DS1022.updateEntity("AudioPermission", "update.user.audio.permission",
                nguoidung_id, (allowUpload ? 1 : 0), (allowDownload ? 1 : 0));
        }
        public List<Dictionary<string, string>> BieuDo_TinhHinhPhanAnh_TheoLinhVuc(int donviID, string startDay, string endDay)
        {
            return DS1022.BieuDo_TinhHinhPhanAnh_TheoLinhVuc(donviID, startDay, endDay);
        }

        public List<Dictionary<string, object>> requests_getListMissAudio()
        {
            return DS1022.requests_getListMissAudio();
        }

        public int requests_uploadAudio(String yeucau_id, String filePath, String tenFile,
                                        String uploader_id, int filesize)
        {
            // Forwarded unchanged; the datasource's return value and exceptions reach the caller.
            return DS1022.requests_uploadAudio(yeucau_id, filePath, tenFile,
                                               uploader_id, filesize);
        }

        public List<Dictionary<string, object>> requests_getList_Overdue(int capdo)
        {
            return DS1022.requests_getList_Overdue(capdo);
        }

        public bool hasEntity(string entityName)
        {
            return DS1022.hasEntity(entityName);
        }

        public void closeRedirectCallIfNeed(String yeucau_id)
        {
            try
            {
                // Runs the default RedirectCalls update for the request id. Any exception is
                // discarded, so the caller never learns whether it succeeded.
                updateEntity("RedirectCalls", "update.default", yeucau_id);
            }
            catch (Exception exc)
            {
            }

        }
    }
}
