/*
 * Implements HotlineDatabaseImplementer by recording a request-processing action through the
 * stored procedure p_add_request_process_action, on a connection the caller supplies.
 */
using System;
using System.Data.SqlTypes;
using System.Data.SqlClient;

using Cutils;
using Cutils.DB;

using HotlineCore.Models;

namespace HotlineCore
{
    public class HLDBV1 : HotlineDatabaseImplementer
    {
        public const string ENTITY_REQUEST_PROCESSING_LOG = "RequestProcessingLog";

        public HotlineDatabase HotlineDB;

        public bool addRequestProcessAction(SqlConnection cn, int userID, string requestID, int actionID, int levelID, string content)
        {
            try
            {
                // Sends the request, user, action, level and content values as named parameters.
                // Returns true only when exec completes without throwing; any exception gives
                // false.
                SqlStore.init(cn, "p_add_request_process_action")
                    .addParam("@requestID", requestID)
                    .addParam("@userID", userID)
                    .addParam("@actionID", actionID)
                    .addParam("@levelID", levelID)
                    .addParam("@content", content)
                    .exec();
                return true;
            }
            catch (Exception exc)
            {

            }
            return false;
        }

    }
}
