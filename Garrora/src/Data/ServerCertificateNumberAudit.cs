/*
 * Reads, writes and creates the table of audit entries for certificate numbers, with one row for
 * each action taken on a number. Each row holds the number's ID, an action name, a message, a time
 * stamp, and the account, product, company and user involved. The DBBase base class does the
 * reading and saving, calling LoadDataObject to fill the properties and taking a list of field
 * savers from SaveAll. GetList runs any given SQL and fills one object for each row.
 */
using System;
using System.Data.Common;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace Garrora.Data
{
    public class ServerCertificateNumberAudit : DBBase
    {
        public const string DBTableName = "ServerCertificateNumberAudit";
        public override string DatabaseTableName
        {
            get
            {
                return DBTableName;
            }
        }

        /// <summary>
        /// ID of the certificate-number row this entry refers to.
        /// </summary>
        public int CertificatenumberID { get; set; }

        /// <summary>
        /// Kept as free text in an nvarchar(50) column; the class does not check it against
        /// eAction.
        /// </summary>
        public string Action { get; set; }

        public string Message { get; set; }

        public DateTime DateAdded { get; set; }

        public string AccountNumber { get; set; }

        public string ProductCode { get; set; }

        public string CompanyName { get; set; }

        /// <summary>
        /// Starts as an empty string rather than null, so an entry saved without a user writes
        /// empty text.
        /// </summary>
        public string UserName { get; set; } = string.Empty;

        public enum eAction
        {
            Allocated,
            Removed,
            ValidationFail,
            ReceiptReceived
        }

        public ServerCertificateNumberAudit() : base()
        {
          
            // Sets the entry time to local time when the object is built, so a new entry saved
            // without changes carries its creation time.
            DateAdded = DateTime.Now;
        }
        /// <summary>
        /// Sets ID before calling Read, because the base class loads the row with that ID.
        /// </summary>
        public ServerCertificateNumberAudit(int id)
        {
            ID = id;
            Read();
        }

        protected override void LoadDataObject(DbDataReader dr)
        {
            // Looks up each column by name with GetOrdinal, so column order does not matter, but a
            // missing column makes GetOrdinal throw.
            CertificatenumberID = GetValue<int>(dr, dr.GetOrdinal("CertificatenumberID"));
            Action = GetValue<string>(dr, dr.GetOrdinal("Action"));
            Message = GetValue<string>(dr, dr.GetOrdinal("Message"));
            DateAdded = GetValue<DateTime>(dr, dr.GetOrdinal("DateAdded"));
            AccountNumber = GetValue<string>(dr, dr.GetOrdinal("AccountNumber"));
            ProductCode = GetValue<string>(dr, dr.GetOrdinal("ProductCode"));
            CompanyName = GetValue<string>(dr, dr.GetOrdinal("CompanyName"));
            UserName = GetValue<string>(dr, dr.GetOrdinal("UserName"));
        }

        /// <summary>
        /// Each PropFieldSaver pairs a getter for a property with its column name; ID is left out
        /// because the table fills it as an identity.
        /// </summary>
        public override void SaveAll()
        {
            Save(new List<FieldSaver>
            {
                new PropFieldSaver<int>(()=> CertificatenumberID , "CertificatenumberID"),
                new PropFieldSaver<string>(()=> Action , "Action"),
                new PropFieldSaver<string>(()=> Message , "Message"),
                new PropFieldSaver<DateTime>(()=> DateAdded , "DateAdded"),
                new PropFieldSaver<string>(()=> AccountNumber , "AccountNumber"),
                new PropFieldSaver<string>(()=> ProductCode , "ProductCode"),
                new PropFieldSaver<string>(()=> CompanyName , "CompanyName"),
                new PropFieldSaver<string>(()=> UserName , "UserName")
            });
        }

        /// <summary>
        /// Runs any SQL that returns this table's columns; dbConn is filled through the ref
        /// argument and closed below.
        /// </summary>
        public static List<ServerCertificateNumberAudit> GetList(string sql)
        {
            List<ServerCertificateNumberAudit> objectList = new List<ServerCertificateNumberAudit>();
            DbConnection dbConn = null;
            var dataReader = Sql.ExecuteSQLGetDR(ref dbConn, sql);
            
                try
                {
                    while (dataReader.Read())
                    {
                        ServerCertificateNumberAudit thisObject = new ServerCertificateNumberAudit();
                        thisObject.LoadData(dataReader);
                        objectList.Add(thisObject);
                    }
                }
                finally
                {
                    // Closes the reader before closing and disposing the connection, on a normal
                    // end and on an exception alike.
                    dataReader.Close();
                    dbConn.Close();
                    dbConn.Dispose();
                }
            
            return objectList;
        }

        public static void CreateTable()
        {
            // ID is an identity primary key starting at 1; every other column allows NULL and
            // matches a property that LoadDataObject reads.
            Sql.Execute(string.Format(@"CREATE TABLE [dbo].[{0}](
	                                    [ID] [int] IDENTITY(1,1) NOT NULL,
	                                    [CertificatenumberID] [int] NULL,
	                                    [Action] [nvarchar] (50) NULL,
                                        [Message] [nvarchar](255) NULL,
                                        [DateAdded] [datetime] NULL,
                                        [AccountNumber] [nvarchar] (50) NULL,
                                        [ProductCode] [nvarchar] (50) NULL,
                                        [CompanyName] [nvarchar] (50) NULL,
                                        [UserName] [nvarchar] (50) NULL,
	                                   
                                    PRIMARY KEY CLUSTERED 
                                    (
	                                    [ID] ASC
                                    )                                   
                                    ) ON [PRIMARY]",DBTableName));
        }

        public static void Drop()
        {
            Sql.Execute(string.Format(@"DROP TABLE {0} ",DBTableName));
        }
    }
}
