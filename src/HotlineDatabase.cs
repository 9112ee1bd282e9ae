/*
 * Wraps an entity database with hotline lookups. It defines entity-name constants and action
 * codes, finds single rows by id through EntityUtils.SelectFirst, and calls a per-level stored
 * procedure for overdue requests. Recording a processing action is handed to the
 * HotlineDatabaseImplementer given to the public constructor, so that behaviour depends on the
 * implementer supplied.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Cutils;
using Cutils.DB;
using HotlineCore.Models;

namespace HotlineCore
{
    public class HotlineDatabase : EntityDatabase
    {
        public const string ENTITY_REQUEST = "YeuCau";
        public const string ENTITY_REQUEST_LOG = "YeuCau_Log";
        public const string ENTITY_CATEGORY = "LinhVuc";
        public const string ENTITY_DEPARTMENT = "DonVi";
        public const string ENTITY_USER = "NguoiDung";
        public const string ENTITY_CUSTOMER = "NguoiDan";

        public const int ACTION_LEVEL_UP = 1;
        public const int ACTION_OPEN = 2;
        public const int ACTION_CLOSE = 3;
        public const int ACTION_BACK_TO_1 = 4;
        public const int ACTION_CHANGE_DEPARTMENT = 5;

        /// <summary>
        /// The private constructor leaves dbImpl null; only the public constructor sets it, and
        /// addRequestProcessAction needs it.
        /// </summary>
        private HotlineDatabase(string connstr) : base(connstr) { }

        private HotlineDatabaseImplementer dbImpl;

        public HotlineDatabase(HotlineDatabaseImplementer impl, string connstr)
            : base(connstr)
        {
            this.dbImpl = impl;
        }

        public SqlConnection openConnection()
        {
            // Returns a connection that is not yet open; the caller opens and disposes it.
            return new SqlConnection(connectionString);
        }

        public DataRow DepartmentByID(SqlConnection cn, int deptID)
        {
            // deptID is an int, so the filter is simply the column name, an equals sign and the
            // number.
            return EntityUtils.SelectFirst(cn, ENTITY_DEPARTMENT,
                string.Format("{0}={1}", HLDepartment.FN_DEPARTMENT_ID, deptID));
        }

        public DataRow RequestByID(SqlConnection cn, string requestID)
        {
            // Doubles any single quotes and turns null into an empty string before wrapping the id
            // in quotes, so O'1 becomes yeucau_id='O''1'.
            return EntityUtils.SelectFirst(cn, ENTITY_REQUEST, "yeucau_id='" + (requestID ?? "").Replace("'", "''") + "'");
        }

        public DataRow CategoryByID(SqlConnection cn, int categoryID)
        {
            return EntityUtils.SelectFirst(cn, ENTITY_CATEGORY,
                string.Format("{0}={1}", HLCategory.FN_CATEGORY_ID, categoryID));
        }

        public DataTable Requests_getList_overdued(SqlConnection cn, int processingLevel)
        {
            try
            {
                // The procedure name comes from the level, so 2 calls
                // p_requests_getList_overdue_level_2; a missing procedure or any other failure
                // returns null.
                return SqlStore.init(cn, string.Format("p_requests_getList_overdue_level_{0}", processingLevel)).getTable();
            }
            catch (Exception exc)
            {
            }
            return null;
        }

        public bool addRequestProcessAction(SqlConnection cn, int userID, string requestID, int actionID, int levelID, string content)
        {
            // Throws NullReferenceException if no implementer was supplied.
            return dbImpl.addRequestProcessAction(cn, userID, requestID, actionID, levelID, content);
        }
    }
}
