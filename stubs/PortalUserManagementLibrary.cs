// Stand-in for the maker's TML.Packages.PortalCore.PortalUserManagementLibrary library and its
// PublicAdministration part: only the members HotlineCore overrides or calls.
using System.Collections.Generic;
using System.Data.SqlClient;
using Cutils;

namespace TML.Packages.PortalCore.PortalUserManagementLibrary
{
    /// <summary>
    /// The entity operations a portal data source provides.
    /// </summary>
    public abstract class BaseEntityDataSource
    {
        public abstract Dictionary<string, object> getEntityByID(string entName, string id);
        public abstract List<Dictionary<string, object>> getEntityList(string entityName, params object[] args);
        public abstract List<Dictionary<string, object>> getEntityList(string entityName);
        public abstract List<Dictionary<string, object>> filter(string entityName, string filterName, params object[] args);
        public abstract int addEntity(string entityName, params object[] args);
        public abstract bool updateEntity(string entityName, string updateTaskName, params object[] args);
        public abstract int deleteEntity(string entityName, params object[] args);
        public abstract bool hasEntity(string entityName);
        public abstract int countEntity(string entityName, params object[] args);
        public abstract int getMaxInt(string entityName, string columnName);
        public abstract int getNumberConfig(string id);
        public abstract Dictionary<string, string> getStringPreference(string prefName);
        public abstract string getStringFromPref(string prefName, string keyName);
        public abstract string getConnectionString();

        /// <summary>
        /// Number of rows in the table named entityName.
        /// </summary>
        protected int countAllRecords(string entityName)
        {
            using (SqlConnection conn = new SqlConnection(getConnectionString()))
            {
                return SQLUtils.selectInt(conn, 0, "SELECT COUNT(*) FROM [" + (entityName + "").Replace("]", "]]") + "]");
            }
        }
    }
}

namespace TML.Packages.PortalCore.PortalUserManagementLibrary.PublicAdministration
{
    /// <summary>
    /// Hands each entity call on to the data source in mEDS.
    /// </summary>
    public class PAPortalCoreEntityManager
    {
        protected BaseEntityDataSource mEDS;

        public List<Dictionary<string, object>> getEntityList(string entityName, params object[] args)
        {
            return mEDS.getEntityList(entityName, args);
        }

        public List<Dictionary<string, object>> filter(string entityName, string filterName, params object[] args)
        {
            return mEDS.filter(entityName, filterName, args);
        }

        public int addEntity(string entityName, params object[] args)
        {
            return mEDS.addEntity(entityName, args);
        }

        public bool updateEntity(string entityName, string updateTaskName, params object[] args)
        {
            return mEDS.updateEntity(entityName, updateTaskName, args);
        }
    }
}
