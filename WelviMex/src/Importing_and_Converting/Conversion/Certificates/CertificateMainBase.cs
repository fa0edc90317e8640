/*
 * Converts rows of the CertificateMain source table into CertificateData rows in the destination
 * database and records how old IDs map to new ones. InsertRow creates a destination row carrying
 * only a generated SyncGUID, reads its new ID back, and stores the old-to-new pair both in the
 * caller's tracking dictionary and through TDataConversionLookup. UpdateRow then writes the mapped
 * columns into that row. It also links a certificate number row built by
 * GenerateCertificateNumberRowAndUpdate, which needs the shared conversion lookup dictionary to
 * already hold the old ID. CreateSignature attaches a converted signature to a new certificate,
 * and Schemas supplies the schema GUID for each certificate prefix.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.Data;
using WelviMex.DataConversion;
using WelviMex.Importing_and_Converting.Conversion.Signatures;
using WelviMex.Importing_and_Converting.Import_New;
using Core.Exceptions;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;
using System.Linq;
using System.Text;

namespace WelviMex.Importing_and_Converting.Conversion.Certificates
{
    /// <summary>
    /// Fixes the source and destination tables and the column map shared by the insert and update
    /// steps below.
    /// </summary>
    public abstract class CertificateMainBase : ConversionBase
    {
        public override string SourceTable
        {
            get
            {
                return "CertificateMain";
            }
        }

        public override string DestinationTable
        {
            get
            {
                return "CertificateData";
            }
        }

        /// <summary>
        /// Returns the base mappings unchanged; InsertRow and UpdateRow append this result to the
        /// list from GetSpecificMap for every row they process.
        /// </summary>
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            return base.BuildDynamicMappings(oldID);
        }

        /// <summary>
        /// Converts the old signature to a TSignature, creating it if it has not been converted
        /// yet. It then returns the ID of the instance linking that signature to the new
        /// certificate, reusing an existing instance so repeated calls for the same pair do not add
        /// duplicates.
        /// </summary>
        protected static int CreateSignature(int oldCertID, int newCertID, CertificateSignatures certSig)
        {
            TSignature cliksignature = CertificateSignatures.convertToGarroraSignature(Garrora.Data.ConversionBase.conversionLookupDictionary, certSig);
            int SigInstanceID;
            // Find returns null when the certificate's instances contain none for this signature
            // ID, which sends control to the creation branch.
            TSignatureInstance sigInstance = TSignatureInstance.GetList(TCertificateData.DatabaseTableName, newCertID).Find(i => i.SignatureID == cliksignature.ID);
            if (sigInstance != null)
            {
                SigInstanceID = sigInstance.ID;
            }
            else
            {
                TSignatureInstance newSigInstance = new TSignatureInstance();
                newSigInstance.Add();
                newSigInstance.SignatureID = cliksignature.ID;
                // OwnerID is fixed at 0; the link to the certificate is carried by ForeignID and
                // ForeignTable, the same table name and ID the lookup above searches by.
                newSigInstance.OwnerID = 0;
                newSigInstance.ForeignID = newCertID;
                newSigInstance.ForeignTable = TCertificateData.DatabaseTableName;
                // The instance date is taken from the signature record rather than from the
                // certificate.
                newSigInstance.InstanceDate = cliksignature.SignatureDate;
                newSigInstance.Update();
                SigInstanceID = newSigInstance.ID;
            }

            return SigInstanceID;
        }       

        /// <summary>
        /// Keyed by certificate prefix, with each key equal to its entry's Prefix. Lookups use the
        /// default ordinal, case-sensitive comparer, so a prefix such as "dcn7" finds nothing.
        /// </summary>
        private static Dictionary<string, SchemaTemplateInfo> Dictionary = new Dictionary<string, SchemaTemplateInfo>
        {
            {
                "DCN7", new SchemaTemplateInfo
                {
                    Prefix = "DCN7",
                    SchemaGUID = "ef73e873-a91a-44c5-b3c4-eacefb50d7f2",
                    BaseColourRef = "#B31B34"
                }
            },
            {
                "DCN8", new SchemaTemplateInfo
                {
                    Prefix = "DCN8",
                    SchemaGUID = "3408bc94-2545-407a-9f10-32429a15ef1a",
                    BaseColourRef = "#B31B34"
                }
            },
            {
                "DCP6", new SchemaTemplateInfo
                {
                    Prefix = "DCP6",
                    SchemaGUID = "2ffc7cbb-88d9-45f2-bf41-f73e66f195d0",
                    BaseColourRef = "#B31B34"
                }
            },
            {
                "DCE1", new SchemaTemplateInfo
                {
                    Prefix = "DCE1",
                    SchemaGUID = "b47f4f91-eed6-4b12-9ad6-7d4ab10a6f75",
                    BaseColourRef = "#009FDA"
                }
            },
            {
                "IMN4", new SchemaTemplateInfo
                {
                    Prefix = "IMN4",
                    SchemaGUID = "67b16a0d-42e7-4702-a215-8cf22088cac0",
                    BaseColourRef = "#B31B34"
                }
            },
            {
                "DMP5", new SchemaTemplateInfo
                {
                    Prefix = "DMP5",
                    SchemaGUID = "a9d27a91-1fe7-4609-b997-dec7d66cf0f1",
                    BaseColourRef = "#B31B34"
                }
            },
            {
                "DME1", new SchemaTemplateInfo
                {
                    Prefix = "DME1",
                    SchemaGUID = "c00500e8-7935-4e80-9094-bd17f4803068",
                    BaseColourRef = "#009FDA"
                }
            },
            {
                "PAT", new SchemaTemplateInfo
                {
                    Prefix = "PAT",
                    SchemaGUID = "4046924e-9e33-4186-98d3-6b88aa8755e8",
                    BaseColourRef = "#506174"
                }
            }
        };

        /// <summary>
        /// Wraps the private table so callers can read entries by prefix but cannot add or remove
        /// them through this view.
        /// </summary>
        public static System.Collections.ObjectModel.ReadOnlyDictionary<string, SchemaTemplateInfo> Schemas = new System.Collections.ObjectModel.ReadOnlyDictionary<string, SchemaTemplateInfo>(Dictionary);
        
        /// <summary>
        /// Pairs each source column with its destination column; IsTemplate is always written as
        /// the literal 0. A new list is returned on every call, so the entries that InsertRow and
        /// UpdateRow append to it never carry over into the next row's map.
        /// </summary>
        public override List<MapBase> GetSpecificMap()
        {
            return new List<MapBase>
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                new FieldMapping("Description", "Description"),
                new FieldMapping("Prefix", "ShortCode"),
                new FieldMapping("Complete", "Complete"),
                new FieldMapping("CertVoid", "Void"),
                new FieldMapping("CertDate", "CertificateDate"),
                new LiteralFieldMapping(0, "IsTemplate")
            };
        }

        public override DbDataReader GenerateSourceReader(List<MapBase> mappings, DbConnection sourceConnection, List<string> AdditionalReadFields = null, List<int> IDsToGet = null)
        {
            return base.GenerateSourceReader(mappings, sourceConnection, AdditionalReadFields, IDsToGet);
        }

        /// <summary>
        /// The property map is built by the helper from the reader's current row and the supplied
        /// mappings.
        /// </summary>
        public virtual Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap PopulateCert(DbDataReader reader, List<MapBase> map, IConnectionSpec source,  int ID)
        {
            Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap test = new Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap();
            return CertificatePropertyMapHelper.FieldMapperToPropertyMap(reader, map);
        }

        /// <summary>
        /// Inserts the OLD file table row into the new certificate_DATA table.
        /// </summary>
        /// <param name="old_r">The old database row with source data.</param>
        /// <param name="d">The tracking dictionary for conversion.</param>
        /// <param name="connection">The destination connection to insert data into.</param>
        protected void InsertRow(DbDataReader old_r, Dictionary<int, IDGroupingItemBase> d, DbConnection connection)
        {
            try
            {
                // The old key must be a non-null int; a DBNull or another numeric type makes this
                // cast throw InvalidCastException.
                int id = (int)old_r["ID"];
                List<MapBase> maps = GetSpecificMap();
                maps.AddRange(BuildDynamicMappings(id));

                {
                    DbCommand c = connection.CreateCommand();
                    // The GUID produced here becomes the SyncGUID of the new row and is the only
                    // key used to find that row again.
                    SetUpPameterValues(c, maps, old_r, out string guid);
                    // The row is created with SyncGUID alone; the remaining mapped columns are
                    // filled by the UPDATE that UpdateRow builds.
                    string query = "Insert Into " + DestinationTable + " (SyncGUID) Values ('" + guid + "')";
                    int remoteID = 0;
                    using (DbCommand d2 = connection.CreateCommand())
                    {
                        try
                        {
                            d2.CommandText = query;

                            // Worked case: the first three lock errors retry at once, and the
                            // fourth and each later one shows the prompt. If the prompt returns
                            // false, the loop ends and control goes on to the ID lookup. The
                            // counter resets to 0 only on success.
                            int count = 0;
                            bool e = true;
                            // Access reports row locks as an OleDbException. After more than three
                            // lock failures, the user prompt decides whether to keep retrying. Any
                            // other OleDbException is rethrown.
                            while (e)
                            {
                                try
                                {
                                    d2.ExecuteNonQuery();
                                    e = false;
                                    count = 0;
                                }
                                catch (OleDbException ex)
                                {
                                    if (ex.Message.Contains("Could not update; currently locked"))
                                    {
                                        count++;
                                        if (count > 3)
                                        {
                                            e = ShowAccessErorrandSetConnection(ref connection);
                                        }
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                            // If the insert or the ID lookup fails, the error is rethrown and no
                            // lookup entry is recorded.
                            remoteID = GetIDFromImportedData(d2, connection, guid);
                            // The grouping is set from the same new ID that becomes both ID and
                            // Grouping in the tracking entry below.
                            UpdateGroupingForImportedData(d2,  connection, remoteID);

                        }
                        catch (Exception r)
                        {
                            throw;
                        }
                    }

                    IDGroupingItemBase item = new IDGroupingItemBase
                    {
                        ID = remoteID,
                        Grouping = remoteID,
                        ForeignTable = DestinationTable
                    };
                    // Dictionary.Add throws ArgumentException when this old ID is already tracked,
                    // so converting the same source row twice with one dictionary fails here,
                    // after its destination row already exists.
                    d.Add(id, item);
                    // Persists the pairing with the destination table name in brackets; for old ID
                    // 12 and new ID 340 it stores 12 from CertificateMain against 340 in
                    // "[CertificateData]".
                    TDataConversionLookup.Add(id, SourceTable, remoteID, "[" + DestinationTable + "]");
                }
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (OleDbException myEx)
            {
                throw myEx;
            }
        }

        /// <summary>
        /// Updates the new certificate data table with the old data.
        /// </summary>
        /// <param name="old_r">The old database row with source data.</param>
        /// <param name="connection">The destination connection to insert data into.</param>
        /// <param name="ID">The identifier.</param>
        /// <param name="isPat">if set to <c>true</c> [is pat].</param>
        protected void UpdateRow(DbDataReader old_r, DbConnection connection, int ID, bool isPat = false)
        {
            try
            {
                // The map is rebuilt per row as in InsertRow, then extended with the certificate
                // number link before the UPDATE is built.
                List<MapBase> maps = GetSpecificMap();
                // id is the source row key used for lookups, while the ID parameter is the
                // destination row that BuildUpdateQuery targets.
                int id = (int)old_r["ID"];
                maps.AddRange(BuildDynamicMappings(id));
                //Create and save new cert number row
                int certNumID = GenerateCertificateNumberRowAndUpdate(old_r, id, isPat);
                //Add literal field mapping of the new ID to the specific mapping
                maps.Add(new LiteralFieldMapping(certNumID, "CertificateNumberID"));
                // When no number row was created, certNumID is 0 and that 0 is still written to
                // CertificateNumberID.
                StringBuilder query = BuildUpdateQuery(maps, ID);
                using (DbCommand c = connection.CreateCommand())
                {

                    c.CommandText = query.ToString();

                    // Parameter values are taken from the same maps the query text was built from,
                    // including the CertificateNumberID literal.
                    SetUpPameterValues(c, maps, old_r, out string guidKey);
                    // Same lock retry rule as InsertRow: three silent retries, then the prompt on
                    // each further lock error.
                    int count = 0;
                    bool e = true;
                    while (e)
                    {
                        try
                        {
                            c.ExecuteNonQuery();
                            e = false;
                            count = 0;
                        }
                        catch (OleDbException ex)
                        {
                            if (ex.Message.Contains("Could not update; currently locked"))
                            {
                                count++;
                                if (count > 3)
                                {
                                    e = ShowAccessErorrandSetConnection(ref connection);
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }
                    }
                }
            }
            catch (SqlException sqlEx)
            {
                throw sqlEx;
            }
            catch (OleDbException myEx)
            {
                throw myEx;
            }
        }

        /// <summary>
        /// Generates the certificate number row and updates new the certificate record with the new id of this record.
        /// </summary>
        /// <param name="reader">The reader with old data.</param>
        /// <param name="oldID">The old identifier.</param>
        /// <param name="isPat">if set to <c>true</c> [is pat].</param>
        /// <returns></returns>
        protected static int GenerateCertificateNumberRowAndUpdate(DbDataReader reader, int oldID, bool isPat = false)
        {
            // Returns the new number row's ID, or 0 when the number is 0 or negative or when
            // creating the row throws. For example, CertNo 1520 with prefix "DCP6" yields a row
            // carrying that schema's GUID, while a prefix missing from Schemas yields a row with
            // no schema GUID from the table.
            int id = 0;
            int certdatabkupID = 0;
            int certNum = 0;
            string prefix = "";
            if (isPat)
            {
                //PAT Certs have no certificate number they have job number instead.
                certdatabkupID = Garrora.Data.ConversionBase.conversionLookupDictionary["PATMain->CertificateData"][oldID].ID;
                certNum = (int)reader["JobNo"];
                prefix = "PAT";
            }
            else
            {
                certdatabkupID = Garrora.Data.ConversionBase.conversionLookupDictionary["CERTMAIN->CertificateData"][oldID].ID;
                certNum = (int)reader["CertNo"];
                // A DBNull prefix becomes an empty string, which matches no Schemas key.
                prefix = reader["Prefix"].ToString();
            }
            
            // Check if Cert Number is not 0. If not 0 save new row.
            try
            {
                if (certNum > 0)
                { 
                    string schemaGuid = "";
                    if (Schemas.ContainsKey(prefix))
                    {
                        schemaGuid = Schemas[prefix].SchemaGUID;
                    }
                    Garrora.Data.TCertificateNumber cNum = new Garrora.Data.TCertificateNumber
                    {
                        SchemaGUID = schemaGuid,
                        Number = certNum,
                        Used = true,
                        TypeCode = prefix,
                        CertDataID = certdatabkupID,
                        Flavour = Core.eMinorFlavour.Complete
                    };
                    // The row is added first and saved with Update; its ID is read only
                    // afterwards.
                    cNum.Add();
                    cNum.Update();
                    id = cNum.ID;
                }
            }
            catch (Exception)
            {

            }
            return id;
        }
    }

    /// <summary>
    /// Plain holder for one Schemas entry: the prefix, its schema GUID and a base colour reference.
    /// </summary>
    public class SchemaTemplateInfo
    {
        public string Prefix { get; set; }
        public string SchemaGUID { get; set; }
        public string BaseColourRef { get; set; }
    }

    public class GarroraDBPropertyInfo
    {
        public int GarroraID { get; set; }
        public string DisplayValue { get; set; }

        public string GarroraDBType { get; set; }
    }
}
