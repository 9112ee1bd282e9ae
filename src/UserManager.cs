/*
 * Replaces a user's password by storing its MD5 hash through the p_setPass stored procedure and
 * reports the outcome as a status string.
 */
using System;

using System.Data.SqlClient;

using Cutils;
using Cutils.DB;

using HotlineCore.Models;

using WSDevKit;


namespace HotlineCore
{
    public class UserManager
    {
        public static String resetPass(String redisApiUrl, string smsApiUrl, SqlConnection cn, int userUID, string newPass, bool sendSMS)
        {
            try
            {
                // Only the hash reaches the database. Any exception from hashing or from the
                // procedure returns err_db, and success returns ok.
                var passHash = StringUtils.MD5Hash(newPass);

                SqlStore.init(cn, "p_setPass")
                    .addParam("@userUID", userUID)
                    .addParam("@passHash", passHash)
                    .exec();
            }
            catch (Exception exc)
            {
                return "err_db";
            }

            return "ok";
        }
    }
}
