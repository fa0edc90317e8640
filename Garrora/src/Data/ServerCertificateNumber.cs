/*
 * Holds one row of the ServerCertificateNumber table: a certificate number issued for an account
 * and company, whether it is used, and who applied it. Rows load through DBBase by ID, through
 * caller SQL in GetList, or by sync GUID in Find, and LoadDataObject fills the columns after ID.
 * The server and client hashes are SHA-256 digests of '|'-joined fields written as uppercase hex,
 * and ValidateHash recomputes the server hash from the current properties. Clear resets the use
 * fields, recomputes DataHash and updates five columns through Save.
 */
using Garrora.Data;
using Core;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;

namespace Garrora.Data
{
    public class ServerCertificateNumber : DBBase
    {
        public const string DBTableName = "ServerCertificateNumber";
        /// <summary>
        /// DBBase uses this name in the SQL built by Read and Save.
        /// </summary>
        public override string DatabaseTableName => DBTableName;

        public string AccountNumber { get; set; }
        public int GarroraCompanyID { get; set; }
        public int CertificateNumber { get; set; }
        public int SoapOrderID { get; set; }
        public eMinorFlavour ApplicationMinorFlavour { get; set; }
        public string DataHash { get; set; }
        public string ItemCode { get; set; }
        public Boolean Used { get; set; }
        public string AppliedUserName { get; set; }
        public string AppliedDeviceName { get; set; }
        public int AppliedUserID { get; set; }
        public string AppliedCertificateSyncGuid { get; set; }
        public string AppliedDatabaseGuid { get; set; }
        public string CertificateDataHash { get; set; }
        public DateTime DateAdded { get; set; }
        public DateTime DateModified { get; set; }
        public string ClientDataHash { get; set; }
        public string SchemaGUID { get; set; }

        public ServerCertificateNumber()
        {
        }

        public ServerCertificateNumber(int id)
        {
            // ID is set first because Read's query uses it; if no row has this ID, WasReadFromDB
            // stays false and every other property keeps its default.
            ID = id;
            Read();
        }

        public ServerCertificateNumber(
           string accno,
           int clikid,
           int certno,
           int soapid,
           eMinorFlavour flav,
           string hash)
        {
            // ID stays 0, so a later Save on this object inserts a new row.
            AccountNumber = accno;
            GarroraCompanyID = clikid;
            CertificateNumber = certno;
            SoapOrderID = soapid;
            ApplicationMinorFlavour = flav;
            DataHash = hash;
        }

        public static string GenerateClientHash(TCertificateData numberObject)
        {
            // The four members are joined with '|'; a null member becomes an empty segment, so for
            // example a null ShortCode gives "12|5||guid".
            return GenerateHash($"{numberObject.ServerCertificateNumber}|{numberObject.ServerCertificateID}|{numberObject.ShortCode}|{numberObject.SyncGUID}");
        }

        public static string GenerateServerHash(ServerCertificateNumber numberObject)
        {
            // Used renders as "True" or "False" and null strings as empty. Changing the fields or
            // their order changes every hash, so stored DataHash values would no longer match what
            // ValidateHash computes.
            return GenerateHash($"{numberObject.CertificateNumber}|{numberObject.SoapOrderID}|{numberObject.GarroraCompanyID}|{numberObject.AccountNumber}|{numberObject.ItemCode}|{numberObject.Used}|{numberObject.AppliedCertificateSyncGuid}");
        }

        private static string GenerateHash(string dataToHash)
        {
            using (SHA256 sha256Hash = SHA256.Create())
            {
                // Encoding.ASCII turns each non-ASCII character into '?', so inputs that differ
                // only in such characters hash the same.
                byte[] bytes = sha256Hash.ComputeHash(Encoding.ASCII.GetBytes(dataToHash));

                // Convert byte array to a string
                StringBuilder builder = new StringBuilder();
                foreach (byte item in bytes)
                {
                    // Each of the 32 digest bytes becomes two uppercase hex digits, for example 10
                    // gives "0A", for 64 characters in all.
                    builder.Append(item.ToString("X2"));
                }
                return builder.ToString();
            }
        }

        public bool ValidateHash(string data)
        {
            var serverHash = GenerateServerHash(this);
            // The comparison is ordinal, so a lowercase hex string never matches.
            return data == serverHash;
        }

        protected override void LoadDataObject(DbDataReader dr)
        {
            AccountNumber = GetValue<string>(dr, dr.GetOrdinal("AccountNumber"));
            GarroraCompanyID = GetValue<int>(dr, dr.GetOrdinal("GarroraCompanyID"));
            CertificateNumber = GetValue<int>(dr, dr.GetOrdinal("CertificateNumber"));
            SoapOrderID = GetValue<int>(dr, dr.GetOrdinal("SoapOrderID"));
            DataHash = GetValue<string>(dr, dr.GetOrdinal("DataHash"));
            ItemCode = GetValue<string>(dr, dr.GetOrdinal("ItemCode"));
            Used = GetValue<Boolean>(dr, dr.GetOrdinal("Used"));
            AppliedUserName = GetValue<string>(dr, dr.GetOrdinal("AppliedUserName"));
            AppliedDeviceName = GetValue<string>(dr, dr.GetOrdinal("AppliedDeviceName"));
            AppliedUserID = GetValue<int>(dr, dr.GetOrdinal("AppliedUserID"));
            AppliedCertificateSyncGuid = GetValue<string>(dr, dr.GetOrdinal("AppliedCertificateSyncGuid"));
            AppliedDatabaseGuid = GetValue<string>(dr, dr.GetOrdinal("AppliedDatabaseGuid"));
            CertificateDataHash = GetValue<string>(dr, dr.GetOrdinal("ClientDataHash"));
            DateAdded = GetValue<DateTime>(dr, dr.GetOrdinal("DateAdded"));
            DateModified = GetValue<DateTime>(dr, dr.GetOrdinal("DateModified"));
            ClientDataHash = GetValue<string>(dr, dr.GetOrdinal("ClientDataHash"));
            SchemaGUID = GetValue<string>(dr, dr.GetOrdinal("SchemaGUID"));

            // The flavour is stored as text; a null or unrecognised string leaves flav at 0, while
            // a name or a numeric string parses.
            var flavString = GetValue<string>(dr, dr.GetOrdinal("ApplicationMinorFlavour"));
            eMinorFlavour flav = 0;
            Enum.TryParse<eMinorFlavour>(flavString, out flav);
            ApplicationMinorFlavour = flav;
        }

        public override void SaveAll()
        {
            // Rows of this type are written only through Save with an explicit field list, as
            // Clear does.
            throw new NotSupportedException();
        }

        public bool Clear()
        {
            // Returns false with no changes for an unsaved object (ID 0 or below).
            if (ID > 0)
            {
                Used = false;
                AppliedCertificateSyncGuid = "";
                DateModified = System.DateTime.Now;
                ClientDataHash = "";
                AppliedUserID = 0;
                AppliedUserName = "";
                AppliedDeviceName = "";
                // The hash is computed after Used and AppliedCertificateSyncGuid are reset, so the
                // stored DataHash matches the cleared row.
                DataHash = ServerCertificateNumber.GenerateServerHash(this);
                
                // Only these five columns are written; AppliedUserID, AppliedUserName and
                // AppliedDeviceName change on this object alone.
                Save(new List<FieldSaver>()
                {
                    new PropFieldSaver<string>(() => DataHash, nameof(DataHash)),
                    new PropFieldSaver<Boolean>(() => Used,nameof(Used)),
                    new PropFieldSaver<string>(() => AppliedCertificateSyncGuid, nameof(AppliedCertificateSyncGuid)),
                    new PropFieldSaver<DateTime>(() => DateModified, nameof(DateModified)),
                    new PropFieldSaver<string>(() => ClientDataHash, nameof(ClientDataHash)),
                });

                return true;
            }

            return false;
        }

        /// <summary>
        /// The SQL runs as given, and each row becomes a new object through LoadData, which leaves
        /// WasReadFromDB false.
        /// </summary>
        public static List<ServerCertificateNumber> GetList(string sql)
        {
            var list = new List<ServerCertificateNumber>();

            DbConnection cn = null;
            var dr = Sql.ExecuteSQLGetDR(ref cn, sql);
            {
                try
                {
                    while (dr.Read())
                    {
                        var o = new ServerCertificateNumber();
                        o.LoadData(dr);
                        list.Add(o);
                    }
                }
                finally
                {
                    dr.Close();
                    cn.Close();
                    cn.Dispose();
                }
            }

            return list;
        }

        public static void CreateTable()
        {
            // The filtered unique index applies only to rows with SoapOrderID > 0, so rows with
            // SoapOrderID 0 or null may repeat a CertificateNumber and ItemCode pair.
            Sql.Execute($@"CREATE TABLE [dbo].[{DBTableName}](
	                                    [ID] [int] IDENTITY(1,1) NOT NULL,
	                                    [SoapOrderID] [int] NULL,
	                                    [CertificateNumber] [int] NULL,
                                        [ItemCode] [nvarchar](25) NULL,
	                                    [Used] [bit] NULL,
	                                    [DataHash] [nvarchar](256) NULL,
	                                    [AppliedUserName] [nvarchar](255) NULL,
	                                    [AppliedDeviceName] [nvarchar](255) NULL,
	                                    [AppliedUserID] [int] NULL,
	                                    [AppliedCertificateSyncGuid] [nvarchar](100) NULL,
                                        [AppliedDatabaseGuid] [nvarchar](100) NULL,
	                                    [ApplicationMinorFlavour] [nvarchar](100) NULL,
	                                    [AccountNumber] [nvarchar](50) NULL,
	                                    [GarroraCompanyID] [int] NULL,
	                                    [DateAdded] [datetime] NULL,
	                                    [DateModified] [datetime] NULL,
                                        [ClientDataHash] [nvarchar](256) NULL,
                                        [SchemaGUID] [nvarchar](50) NULL,
                                    PRIMARY KEY CLUSTERED 
                                    (
	                                    [ID] ASC
                                    ),

                                   -- CONSTRAINT CK_SERVER_CERT_UNIQUE UNIQUE ([SoapOrderID],[CertificateNumber],[ItemCode])
                                    ) ON [PRIMARY]
GO
CREATE UNIQUE INDEX [UNQ_SampleTable_Code]
  ON [dbo].[ServerCertificateNumber]([CertificateNumber] ASC,
	[ItemCode] ASC	)
  WHERE   (SoapOrderID > 0);


");

        }

        public static void Drop()
        {
            Sql.Execute($"DROP TABLE {DBTableName} ");
        }
        public static ServerCertificateNumber Find(String certificateSyncGUID)
        {
            ServerCertificateNumber o = null;
            DbConnection cn = null;

            // Only used rows match; quotes in the GUID are doubled, and a null GUID compares
            // against ''.
            string sqlText = $"select * from {DBTableName} where Used = 1 and AppliedCertificateSyncGuid='{certificateSyncGUID?.Replace("'", "''")}'";
            var dr = Sql.ExecuteSQLGetDR(ref cn, sqlText);

            try
            {
                while (dr.Read())
                {
                    o = new ServerCertificateNumber();
                    o.LoadData(dr);
                    // Returning inside the loop still runs the finally block, so the first
                    // matching row is returned and the reader and connection are closed; with no
                    // match the result is null.
                    return o;
                }
            }
            finally
            {
                dr.Close();
                cn.Close();
                cn.Dispose();
            }

            return o;
        }
    }
}
