/*
 * Creates an ADO.NET connection object for a source connection spec, choosing the OleDb or SQL
 * Server provider from its connection type.
 */
using Garrora.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace WelviMex.Importing_and_Converting.Conversion.Signatures
{
    public class SignatureHelper
    {
        public int OldID { get; set; }
        public int NeWID { get; set; }

        /// <summary>
        /// Returns an unopened OleDbConnection or SqlConnection. It returns null for the other
        /// connection types and for an empty connection string. The caller owns
        /// disposal and opening.
        /// </summary>
        public static DbConnection SetUpConnection(IConnectionSpec source)
        {
            // A null source throws NullReferenceException here, before the try.
            eConnectionType connectionType = source.ConnectionType;
            string connectionString = source.ConnectionString;
            try
            {
                if (string.IsNullOrEmpty(connectionString) == false)
                {
                    // A malformed connection string makes the chosen constructor throw
                    // ArgumentException, which these handlers do not catch, so it reaches the
                    // caller.
                    switch (connectionType)
                    {                        
                        case eConnectionType.Access:
                            return new OleDbConnection(connectionString);

                        case eConnectionType.SQL:
                            return new SqlConnection(connectionString);

                        default:
                            return null;
                    }
                }
                return null;
            }
            catch (SqlException ex)
            {
                throw ex;
            }
            catch (OleDbException ex)
            {
                throw ex;
            }
        }
    }
}
