using System;
using Garrora.Data;
using System.Data.OleDb;

namespace Garrora.SqlUpgrade
{
    /// <summary>
    /// Used to detach an Access database from sync by changing its stored creation value.
    /// </summary>
    public static class AccessConnectionUpdate
    {
        public static void UpdateAccessConnectionToBreakSync(IConnectionSpec connection)
        {
            if (connection != null)
            {
                using (var conn = new OleDbConnection(connection.ConnectionString))
                {
                    try
                    {
                        conn.Open();
                        using (var command = conn.CreateCommand())
                        {
                            // The "o" round-trip format gives a new, unique value on each call,
                            // such as 2020-01-02T03:04:05.0000000+00:00, so the stored value never
                            // matches the old one.
                            string dt = System.DateTime.Now.ToString("o");
                            command.CommandText = Sql.Format("Update {0} Set [Value] = '{1}' Where [Key] = 'Access DB Creation'", TGlobalSetting.DatabaseTableName, dt);
                            command.ExecuteNonQuery();
                        }
                    }
                    catch
                    {
                        //No error handling required, if this fails it doesn't matter.
                        //We only change the creation date to break the sync link.
                        //If it doesn't work it doesn't matter because it'll just continue to create a db which will be immediately forgotten about
                    }
                    conn.Close();
                }
            }
        }
    }
}
