/*
 * Wraps one stored-procedure call on a connection owned by the caller: useStore builds the
 * command, chained setParam calls add parameters to it, and getInt or selectTable runs it. The
 * runner never opens, closes or disposes the connection or the command, so the caller manages
 * their lifetime.
 */
using System.Data;
using System.Data.SqlClient;

namespace HotlineCore
{
    public class SQLStoreRunner
    {
        private string mStoreName;
        private SqlConnection mConn;
        private SqlCommand mCmd;


        public SQLStoreRunner(string storeName, SqlConnection cn)
        {
            mStoreName = storeName;
            mConn = cn;
            mCmd = new SqlCommand(storeName, mConn);
            mCmd.CommandType = CommandType.StoredProcedure;
        }

        /// <summary>
        /// Reads one column of the first row as an int: a bool value gives 1 for true and 0 for
        /// false, any other value is parsed from its text, e.g. a varchar "12" gives 12. No row, a
        /// null value (its text is empty and fails to parse), a bad index or any execution error
        /// returns defaultValue.
        /// </summary>
        internal int getInt(int columnIndex, int defaultValue)
        {
            int result = defaultValue;
            SqlDataReader reader = null;
            try
            {
                // SingleRow lets the provider fetch just one row, since only the first is read.
                reader = mCmd.ExecuteReader(CommandBehavior.SingleRow);
                if (reader.Read())
                {
                    if (reader[columnIndex].GetType() == typeof(bool))
                    {
                        if (reader[columnIndex].ToString().ToLower().Equals("true"))
                        {
                            result = 1;
                        }
                        else
                        {
                            result = 0;
                        }
                    }
                    else
                    {
                        result = int.Parse(reader[columnIndex].ToString());
                    }
                    return result;
                }
                else
                {
                    return defaultValue;
                }
            }
            catch (System.Exception ex)
            {
                return defaultValue;
            }
            finally
            {
                // The reader is closed on every path, so the connection stays usable.
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// SqlDataAdapter.Fill opens a closed connection and closes it again itself, so this works
        /// whether or not the caller opened it; errors are not caught and reach the caller.
        /// </summary>
        internal DataTable selectTable()
        {
            SqlDataAdapter da = new SqlDataAdapter(mCmd);
            DataTable dt = new DataTable();
            da.Fill(dt);
            return dt;
        }

        /// <summary>
        /// AddWithValue infers the type from the string, so every parameter is sent as nvarchar;
        /// returning this allows chaining.
        /// </summary>
        internal SQLStoreRunner setParam(string paramName, string text)
        {
            mCmd.Parameters.AddWithValue(paramName, text);
            return this;
        }

        static internal SQLStoreRunner useStore(string storeName, SqlConnection cn)
        {
            return new SQLStoreRunner(storeName, cn);
        }
    }
}
