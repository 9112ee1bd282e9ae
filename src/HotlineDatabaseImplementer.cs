/*
 * Declares one operation for recording an action on a request, which runs on a SqlConnection the
 * caller supplies.
 */
namespace HotlineCore
{
    using System.Data.SqlClient;
    using HotlineCore.Models;

    public interface HotlineDatabaseImplementer
    {
        bool addRequestProcessAction(SqlConnection cn, int userID, string requestID, int actionID, int levelID, string content);
    }
}
