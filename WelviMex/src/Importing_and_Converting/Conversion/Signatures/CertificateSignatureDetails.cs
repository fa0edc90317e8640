/*
 * Reads the source SignatureDetails table into memory, one object per row whose CertID is greater
 * than 0. Each object holds the row ID, the certificate ID and nine numbered signature slots, each
 * with an ID, a name and a position. Missing or non-int IDs become 0 and null text becomes an
 * empty string, so callers never see DBNull.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.Data;
using WelviMex.DataConversion;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

namespace WelviMex.Importing_and_Converting.Conversion.Signatures
{ 
    /// <summary>
    /// Represents one source row; slot N holds the SigNID, SigNName and SigNPosition columns of
    /// that row.
    /// </summary>
    public class CertificateSignatureDetails
    {
        /// <summary>
        /// Static, so a single list is shared by every caller in the process.
        /// </summary>
        public static List<CertificateSignatureDetails> preloadedSignatures;
        public int ID { get; set; }
        public int CerTID { get; set; }
        public int Sig1ID { get; set; }
        public String Sig1Name { get; set; }
        public String Sig1Position { get; set; }

        public int Sig2ID { get; set; }
        public String Sig2Name { get; set; }
        public String Sig2Position { get; set; }

        public int Sig3ID { get; set; }
        public String Sig3Name { get; set; }
        public String Sig3Position { get; set; }

        public int Sig4ID { get; set; }
        public String Sig4Name { get; set; }
        public String Sig4Position { get; set; }

        public int Sig5ID { get; set; }
        public String Sig5Name { get; set; }
        public String Sig5Position { get; set; }

        public int Sig6ID { get; set; }
        public String Sig6Name { get; set; }
        public String Sig6Position { get; set; }

        public int Sig7ID { get; set; }
        public String Sig7Name { get; set; }
        public String Sig7Position { get; set; }

        public int Sig8ID { get; set; }
        public String Sig8Name { get; set; }
        public String Sig8Position { get; set; }

        public int Sig9ID { get; set; }
        public String Sig9Name { get; set; }
        public String Sig9Position { get; set; }

        /// <summary>
        /// The connection must already be open, since ExecuteReader on a closed connection throws
        /// InvalidOperationException. Rows whose CertID is 0, negative or NULL are excluded by the
        /// WHERE clause.
        /// </summary>
        public static List<CertificateSignatureDetails> GetSignatureDetails(DbConnection sourceConenction)
        {
            List<CertificateSignatureDetails> details = new List<CertificateSignatureDetails>();
            string query = "Select * From SignatureDetails where CertID > 0";
            DbCommand command = sourceConenction.CreateCommand();
            command.CommandText = query;
            command.CommandType = CommandType.Text;
            using (DbDataReader r = command.ExecuteReader())
            {
                while (r.Read())
                {
                    CertificateSignatureDetails i = new CertificateSignatureDetails
                    {
                        ID = r["ID"] as int? ?? default(int),
                        CerTID = r["CerTID"] as int? ?? default(int),

                        Sig1ID = r["Sig1ID"] as int? ?? default(int),
                        Sig1Name = r["Sig1Name"].ToString(),
                        Sig1Position = r["Sig1Position"].ToString(),

                        Sig2ID = r["Sig2ID"] as int? ?? default(int),
                        Sig2Name = r["Sig2Name"].ToString(),
                        Sig2Position = r["Sig2Position"].ToString(),

                        Sig3ID = r["Sig3ID"] as int? ?? default(int),
                        Sig3Name = r["Sig3Name"].ToString(),
                        Sig3Position = r["Sig3Position"].ToString(),
                        
                        Sig4ID = r["Sig4ID"] as int? ?? default(int),
                        Sig4Name = r["Sig4Name"].ToString(),
                        Sig4Position = r["Sig4Position"].ToString(),

                        Sig5ID = r["Sig5ID"] as int? ?? default(int),
                        Sig5Name = r["Sig5Name"].ToString(),
                        Sig5Position = r["Sig5Position"].ToString(),

                        Sig6ID = r["Sig6ID"] as int? ?? default(int),
                        Sig6Name = r["Sig6Name"].ToString(),
                        Sig6Position = r["Sig6Position"].ToString(),

                        Sig7ID = r["Sig7ID"] as int? ?? default(int),
                        Sig7Name = r["Sig7Name"].ToString(),
                        Sig7Position = r["Sig7Position"].ToString(),

                        Sig8ID = r["Sig8ID"] as int? ?? default(int),
                        Sig8Name = r["Sig8Name"].ToString(),
                        Sig8Position = r["Sig8Position"].ToString(),

                        Sig9ID = r["Sig9ID"] as int? ?? default(int),
                        Sig9Name = r["Sig9Name"].ToString(),
                        Sig9Position = r["Sig9Position"].ToString(),
                    };
                    details.Add(i);
                }
                // Returning inside the using block closes the reader first; a table with no
                // matching rows yields an empty list.
                return details;
            }
        }
    }
}
