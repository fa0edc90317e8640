/*
 * Stores a user's Microsoft Graph token bytes in a form packed by GarroraAES and writes them back
 * to the MSGraphToken table. The TokenData property converts between the plain bytes callers use
 * and the packed bytes kept in _TokenData. LoadData copies the column straight into _TokenData,
 * and Update sends _TokenData as a binary parameter, so both database paths handle only the packed
 * form.
 */
using System;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Text;



using Garrora.Data;
using Core.Licensing;

using Core;


namespace Garrora.MSGraph.DBHelper
{
    public class MSGraphTokenModel : ModelBase
    {
        /// <summary>
        /// Holds the ASCII bytes of the packed text, not the token itself. It stays null until
        /// LoadData or the setter runs, and reading TokenData before then throws because GetString
        /// rejects null.
        /// </summary>
        private byte[] _TokenData;
        public int UserID { get; set; }
        public byte[] TokenData
        {
            get
            {
                // Reverses the setter: ASCII bytes to text, unpack with the same
                // "MSGraphTokenData" label, then Base64-decode back to the original bytes.
                string v = Encoding.ASCII.GetString(_TokenData);
                return Convert.FromBase64String(GarroraAES.UnpackAESData("MSGraphTokenData", v));
            }
            set
            {
                // Base64 comes first so the packer receives text; the packed result is then kept
                // as ASCII bytes.
                string b = Convert.ToBase64String(value);
                string v = GarroraAES.PackAESData("MSGraphTokenData", b);
                _TokenData = Encoding.ASCII.GetBytes(v);
            }
        }

        public override void LoadData(DbDataReader dr)
        {
            base.LoadData(dr);

            UserID = AssignValue(UserID, dr["UserID"]);
            // Assigned to the field, not the property, so the column's packed bytes are kept as
            // they are instead of being packed a second time.
            _TokenData = AssignValue(_TokenData, dr["TokenData"]);
        }

        /// <summary>
        /// Writes only the token column plus version and audit fields for the row with this ID; no
        /// other property is saved.
        /// </summary>
        public override void Update(TDbConfig dbConfig, Activation activationInfo, TUserInfo user)
        {
            // Filter UPDATE from SYNC
            int iAgentType = TConst.GarroraFlavours[cUtils.Flavour(activationInfo.MajorFlavour,
                activationInfo.MinorFlavour)].Index;
            // The placeholders are {0} the row ID, {1} the agent index from the activation
            // flavour, {2} the acting user and {3} a fresh GUID. Each save therefore gets a new
            // SyncVersionGUID and raises VersionNumber by one. The token goes in through the @bin
            // parameter rather than the SQL text.
            string querystring = Sql.Format(dbConfig, "UPDATE [MSGraphToken] " +
                "SET [SyncVersionGUID]='{3}', " +
                "[VersionNumber]=[VersionNumber]+1, " +
                "[ModifiedAgent]={1}, " +
                "[ModifiedUserID]={2}, " +
                "[DateModified]=GETDATE(), " +
                "[TokenData] = @bin " +
                "WHERE ID = {0}", ID, iAgentType, user.UserID, Guid.NewGuid().ToString());


            DbCommand command = null;
            DbConnection connection = null;
            // Only SQL Server and Access build a command; for any other database type command
            // stays null and the method does nothing.
            switch (dbConfig.CurrDb.DatabaseType)
            {
                case eDatabaseType.SQLServer:
                    connection = new SqlConnection(dbConfig.ConnectionString);
                    command = new SqlCommand(querystring);
                    ((SqlCommand)command).Parameters.Add("@bin", System.Data.SqlDbType.Binary, _TokenData.Length).Value = _TokenData;
                    command.Connection = (SqlConnection)connection;
                    command.CommandTimeout = dbConfig.CommandTimeout;
                    break;
                case eDatabaseType.Access:
                    command = new OleDbCommand(querystring);
                    ((OleDbCommand)command).Parameters.Add("@bin", OleDbType.Binary, _TokenData.Length).Value = _TokenData;
                    // Access uses a shared connection that this method neither opens nor closes,
                    // so it must already be open when Update runs.
                    command.Connection = TSuperBase.accessConnection;
                    command.CommandTimeout = dbConfig.CommandTimeout;
                    break;
            }
            if (command != null)
            {
                if (dbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
                {
                    connection.Open();
                }
                try
                {
                    command.ExecuteNonQuery();
                }
                finally
                {
                    // The SQL Server connection was created for this call and is closed even when
                    // the command throws.
                    if (dbConfig.CurrDb.DatabaseType == eDatabaseType.SQLServer)
                    {
                        connection.Close();
                    }
                }
            }
        }
    }
}
