/*
 * Copies a connection spec into plain settable properties so it can be written to XML and read
 * back with Serializer, and rebuilds a spec from such a record. The spec constructor tests for the
 * Access type first, then SQL; any other spec leaves every property at its default.
 * GetConnectionSpecFromDetails maps the stored type back to a new spec.
 */
using Garrora.Data;

namespace Garrora.Data_Migration___Conversion.Certification
{
    public class ConnectionDetails
    {
        public eConnectionType ConnectionType { get; set; }
        public string ConnectionString { get; set; }
        public string FilePathOrServer { get; set; }
        public string Database { get; set; }
        public bool UseLoginInforation { get; set; }
        public string UserName { get; set; }
        public string Password { get; set; }
        public ConnectionDetails()
        {

        }
        public ConnectionDetails(IConnectionSpec connectionSpec)
        {

            AccessConnectionSpec access = connectionSpec as AccessConnectionSpec;

            if(access!=null)
            {
                ConnectionType = eConnectionType.Access;
                // Kept as a snapshot only; AccessConnectionSpec(details) rebuilds its string from
                // path and credentials rather than reading this back.
                ConnectionString = access.ConnectionString;
                FilePathOrServer = access.FilePathOrServer;
                // Access records store no database name; the path alone locates the file.
                Database = string.Empty;
                // True when either the user name or the password is empty.
                UseLoginInforation = string.IsNullOrEmpty(access.UserName) || string.IsNullOrEmpty(access.Password) ? true : false;
                UserName = access.UserName;
                Password = access.Password;
                return;
            }

            SQLConnectionSpec sql = connectionSpec as SQLConnectionSpec;

            if(sql!=null)
            {
                ConnectionType = eConnectionType.SQL;
                ConnectionString = sql.ConnectionString;
                FilePathOrServer = sql.FilePathOrServer;
                Database = sql.Database;
                UseLoginInforation = !sql.UseLoginInformation ? true : false;
                UserName = sql.UserName;
                Password = sql.Password;
            }
        }

        public static IConnectionSpec GetConnectionSpecFromDetails(ConnectionDetails details)
        {
            // A null details throws here. CSV, Excel and unknown types yield null, so callers must
            // check the result.
            switch (details.ConnectionType)
            {
                case eConnectionType.Access:
                    return new AccessConnectionSpec(details);
                case eConnectionType.SQL:
                    return new SQLConnectionSpec(details);
                case eConnectionType.CSV:
                    return null;
                case eConnectionType.Excel:
                    return null;
                default:
                    return null;
            }



           

        }


        public string GenerateXML()
        {
            Serializer serializer = new Serializer();
            return serializer.Serialize(this);
        }

        public static ConnectionDetails Deserialize(string xml)
        {
                    
            
            Serializer serializer = new Serializer();
           return serializer.Deserialize<ConnectionDetails>(xml);

        }

    }
}
