/*
 * Looks up a user's audio permissions through stored procedures, opening a new connection for each
 * call and keying it by the user id sent as a string parameter. The first method reads a single
 * upload flag; the second reads upload, download and delete flags from one row.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace HotlineCore
{
    public class UserRoleManager
    {
        public static bool isUserCanUploadAudio(string userID, string connectionString)
        {
            bool result = false;
            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                // Open is outside any try, so a connection failure throws to the caller.
                cn.Open();

                result = SQLStoreRunner.useStore("isUserCanUploadAudio", cn).
                      setParam("@nguoidung_id", userID).
                      getInt(0, 0) == 1;

                cn.Close();
            }


            return result;
        }

        public static void getUserAudioPermission(string userID, string connectionString, out bool canUpload, out bool canDownload, out bool canDelete)
        {
            canUpload = false;
            canDownload = false;
            canDelete = false;

            using (SqlConnection cn = new SqlConnection(connectionString))
            {
                cn.Open();

                try
                {
                    SqlCommand cmd = new SqlCommand("getUserAudioPermission", cn);
                    cmd.CommandType = CommandType.StoredProcedure;
                    cmd.Parameters.AddWithValue("@nguoidung_id", userID);


                    SqlDataAdapter da = new SqlDataAdapter(cmd);
                    DataTable dt = new DataTable();
                    da.Fill(dt);
                    // Zero rows or more than one row leave all three flags false.
                    if (dt.Rows.Count == 1)
                    {
                        canUpload = (bool)dt.Rows[0]["allow_upload"];
                        canDownload = (bool)dt.Rows[0]["allow_download"];
                        // A cast failure, such as a null column, is swallowed; flags read before
                        // it keep their values and later ones stay false.
                        canDelete = (bool)dt.Rows[0]["allow_delete"];
                    }

                }
                catch (Exception ex)
                {

                }
                cn.Close();
            }
        }
    }
}
