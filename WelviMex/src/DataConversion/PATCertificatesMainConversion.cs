/*
 * Converts each PATJobMain row of the old database into a CertificateData row for a PAT
 * certificate. ConvertSpecificData first inserts the row, which records the new ID in the shared
 * "PATMain->CertificateData" lookup. It then builds the certificate's PropertyMap, using mappings
 * that need both old and new IDs, and stores it in DataMap. Finally it updates the row so the
 * CertificateJson mapping can serialise that map. PopulateCert adds the tested appliances from
 * PATCertficiateDetailsConversion. Company IDs are resolved from the in-memory
 * "ClientMain->Company" lookup first and from the conversion lookup table second.
 */
using WelviMex.Importing_and_Converting.Conversion.Certificates;
using WelviMex.Importing_and_Converting.Conversion.Signatures;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.CertificateBuilder.Core.CertificateCore;

namespace WelviMex.DataConversion
{
    public class PATCertificatesMainConversion : CertificateMainBase
    {
        /// <summary>
        /// The map of the row being converted; assigned before UpdateRow and read by the
        /// CertificateJson mapping.
        /// </summary>
        public PropertyMap DataMap;
        public override string SourceTable
        {
            get
            { return "PATJobMain"; }
        }
        public override string DestinationTable
        {
            get { return "CertificateData"; }
        }

        public override event DataImportedHandler DataImported;

        public PATCertificatesMainConversion()
        {

        }

        public PATCertificatesMainConversion(IConnectionSpec source, IConnectionSpec destination) : base()
        {

            ConversionBase.SourceConnection = source;
            ConversionBase.DestinationConnection = destination;
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            // A running count of rows read, used only for progress reporting.
            int ID = 0;

            Dictionary<int, IDGroupingItemBase> groupingData = new Dictionary<int, IDGroupingItemBase>();
            // A fresh lookup for each run; InsertRow fills it with one entry per old certificate
            // ID.
            ConversionBase.conversionLookupDictionary["PATMain->CertificateData"] = groupingData;

            List<MapBase> mappings = GetSpecificMap();
            mappings.AddRange(GetJsonMap());
            // No row has been read yet, so IDs of 0 are passed; with oldID 0 the signature mapping
            // does nothing. The per-row list built in the loop carries the real IDs.
            mappings.AddRange(BuildDynamicMappingsJSONSpecific(0, 0));

            var reader = GenerateSourceReader(mappings, sourceConnection, null, IDsToGet);

            try
            {
                while (reader.Read())
                {
                    ID++;
                    // The as cast gives 0 when the ID column is DBNull or not an int.
                    int PreviousID = (reader["ID"] as int?).GetValueOrDefault();
                    // Must run before the two lookups below: it adds the entry for PreviousID,
                    // without which the dictionary indexer throws KeyNotFoundException.
                    InsertRow(reader, conversionLookupDictionary["PATMain->CertificateData"], destinationConnection);
                    List<MapBase> jsonMappings = GetJsonMap();
                    // The new certificate ID is read back from the lookup so the signature mapping
                    // can attach a signature to the inserted row.
                    jsonMappings.AddRange(BuildDynamicMappingsJSONSpecific(PreviousID, conversionLookupDictionary["PATMain->CertificateData"][PreviousID].ID));

                    // DataMap has to be filled before UpdateRow, because the CertificateJson
                    // mapping serialises it during the update.
                    DataMap = PopulateCert(reader, jsonMappings, SourceConnection, (reader["ID"] as int?).GetValueOrDefault());

                    UpdateRow(reader, destinationConnection, conversionLookupDictionary["PATMain->CertificateData"][PreviousID].ID, true);
                    if (DataImported != null && IDsToGet != null)
                    {
                        // The total comes from IDsToGet, so progress is only reported when an ID
                        // list was given.
                        DataImported(typeof(PATCertificatesMainConversion), ID, IDsToGet.Count);
                    }
                }
            }
            finally
            {
                // Runs in finally so the reader is released even when a row fails.
                reader.Close();
                reader.Dispose();
            }
        }

        /// <summary>
        /// The certificate's own fields, and the appliances tested on the old certificate (its
        /// PATJobDetails rows) as one list property.
        /// </summary>
        public override PropertyMap PopulateCert(DbDataReader reader, List<MapBase> map, IConnectionSpec source, int ID)
        {
            // The base map is built first and the appliance list is appended as a single
            // "PATJobDetails" property, read through a separate reader for this certificate ID.
            PropertyMap propertyMap = base.PopulateCert(reader, map, source, ID);
            propertyMap.PropertiesValues.Add(new GarroraProperty("PATJobDetails", new PATCertficiateDetailsConversion(source).GetMap(ID)));
            return propertyMap;
        }

        /// <summary>
        /// Returns three mappings typed "OBJECT" or signature. ContractorName is resolved from
        /// ContractorID, ClientName from CustID, and EngineersSig from the captured oldID and
        /// newID, which are 0 in the first call from ConvertSpecificData.
        /// </summary>
        public List<MapBase> BuildDynamicMappingsJSONSpecific(int oldID, int newID)
        {
            return new List<MapBase>()
            {
                  new DynamicFieldMapping((s) =>
                  {
                      int oldCompanyID = 0;
                      // A non-numeric value leaves oldCompanyID at 0, and an ID of 0 or less
                      // returns an empty info.
                      int.TryParse(s.ToString(), out oldCompanyID);

                      int newCompanyID = 0;
                      GarroraDBPropertyInfo info=new GarroraDBPropertyInfo();

                      if (oldCompanyID>0)
                      {

                        Dictionary<int, IDGroupingItemBase> groupingData = null;
                        ConversionBase.conversionLookupDictionary.TryGetValue("ClientMain->Company", out groupingData);
                        if (groupingData != null)
                        {
                            IDGroupingItemBase item = null;
                            groupingData.TryGetValue(oldCompanyID, out item);
                            if (item != null)
                            {
                                newCompanyID = item.ID;
                            }
                        }
                        // The lookup table is queried only when the in-memory company lookup has
                        // no entry; if several rows match, the last one read wins.
                        if (newCompanyID == 0)
                        {
                            string findsql = string.Format("Select * From {0} Where OldTable = 'ClientMain' and v4Table = '{1}' and OldID = {2}",
                                TDataConversionLookup.DatabaseTableName,
                                TCompany.DatabaseTableName,
                               oldCompanyID
                                );

                            var list = TDataConversionLookup.GetList<TDataConversionLookup>(findsql);
                            foreach (TDataConversionLookup dataConversion in list)
                            {
                                if (dataConversion.OldID == oldCompanyID)
                                {
                                    newCompanyID = dataConversion.v4ID;
                                }
                            }
                        }

                        // With a resolved ID, the company is loaded with archived records allowed.
                        // For example, old ID 15 mapped to 230 gives GarroraID 230 and that
                        // company's name. If the loaded company has no positive ID, info stays
                        // empty.
                        if(newCompanyID != 0)
                            {
                                TCompany comp = new TCompany(newCompanyID, TBase.eReadOptions.Archived);
                                if(comp!=null && comp.ID>0)
                                {
                                 info.GarroraID = newCompanyID;
                                 info.DisplayValue = comp.CompanyName;
                                 info.GarroraDBType = typeof(TCompany).ToString();
                                }
                        } 
                        else
                        {
                            // When no company was found, info still carries the TCompany type with
                            // GarroraID 0 and no display value.
                            info.GarroraID = newCompanyID;
                            info.GarroraDBType = typeof(TCompany).ToString();
                        }
                    }
                    return info;

                  }, "ContractorID", "ContractorName",true,true, "OBJECT"),
                  new DynamicFieldMapping((s) =>
                  {
                      // Same resolution as the contractor mapping, but driven by CustID and
                      // written to ClientName.
                      int oldCompanyID = 0;

                      int.TryParse(s.ToString(), out oldCompanyID);

                      int newCompanyID = 0;
                      GarroraDBPropertyInfo info = new GarroraDBPropertyInfo();

                      if (oldCompanyID > 0)
                      {

                          Dictionary<int, IDGroupingItemBase> groupingData = null;
                          ConversionBase.conversionLookupDictionary.TryGetValue("ClientMain->Company", out groupingData);
                          if (groupingData != null)
                          {
                              IDGroupingItemBase item = null;
                              groupingData.TryGetValue(oldCompanyID, out item);
                              if (item != null)
                              {
                                  newCompanyID = item.ID;
                              }
                          }
                          if (newCompanyID == 0)
                          {
                              string findsql = string.Format("Select * From {0} Where OldTable = 'ClientMain' and v4Table = '{1}' and OldID = {2}",
                                  TDataConversionLookup.DatabaseTableName,
                                  TCompany.DatabaseTableName,
                                 oldCompanyID
                                  );

                              var list = TDataConversionLookup.GetList<TDataConversionLookup>(findsql);
                              foreach (TDataConversionLookup dataConversion in list)
                              {
                                  if (dataConversion.OldID == oldCompanyID)
                                  {
                                      newCompanyID = dataConversion.v4ID;
                                  }
                              }
                          }

                          if (newCompanyID != 0)
                          {
                              TCompany comp = new TCompany(newCompanyID, TBase.eReadOptions.Archived);
                              if (comp != null && comp.ID > 0)
                              {
                                  info.GarroraID = newCompanyID;
                                  info.DisplayValue = comp.CompanyName;
                                  info.GarroraDBType = typeof(TCompany).ToString();
                              }
                          }
                          else
                          {
                              info.GarroraID = newCompanyID;
                              info.GarroraDBType = typeof(TCompany).ToString();
                          }
                      }
                      return info;



                  }, "CustID", "ClientName",true,true, "OBJECT"),

                  new DynamicFieldMapping((s) =>
                  {
                      // Ignores its input and uses the captured old and new certificate IDs. It
                      // finds the preloaded signature details for the old certificate, fetches the
                      // first signature's old data and creates a signature for the new
                      // certificate. The returned value is the new signature ID, or 0 when any
                      // step finds nothing.
                      var sigID=0;
                      GarroraDBPropertyInfo info = new GarroraDBPropertyInfo();

                      if (oldID > 0)
                      {
                        CertificateSignatureDetails cert = CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == oldID);
                        if(cert!=null)
                        {
                            CertificateSignatures results = CertificateSignatures.GetOldSignatureData
                                (cert.Sig1ID, cert.Sig1Name, SourceConnection);

                            if(results!=null)
                            {
                                sigID = CertificateMainBase.CreateSignature(oldID, newID, results);
                            }
                        }

                        if (sigID != 0)
                        {
                            info.GarroraID = sigID;
                            info.DisplayValue = "";
                            info.GarroraDBType = typeof(TSignatureInstance).ToString();
                        }
                    }

                      return sigID;



                  }, "", "EngineersSig",true,true, typeof(TSignatureInstance).ToString()),

            };
        }

        /// <summary>
        /// Adds CertificateJson, serialised from DataMap, and CompanyID, resolved from CustID, to
        /// the base mappings.
        /// </summary>
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> mappings = base.BuildDynamicMappings(oldID);


            mappings.Add(new DynamicFieldMapping((s) =>
            {
                return PropertyMap.SerializeMap(DataMap);
               

            }, string.Empty, "CertificateJson",true,false));

            //Now specific to PAt we update CustID with companyID
      
            mappings.Add(new DynamicFieldMapping((s) =>
            {
                int oldCompanyID = 0;
                int.TryParse(s.ToString(), out oldCompanyID);

                int newCompanyID = 0;
                GarroraDBPropertyInfo info = new GarroraDBPropertyInfo();

                // Unlike the JSON mappings, this one returns the bare company ID and does not load
                // the company; it stays 0 when CustID is not a positive number or no mapping
                // exists.
                if (oldCompanyID > 0)
                {
                    Dictionary<int, IDGroupingItemBase> groupingData = null;
                    ConversionBase.conversionLookupDictionary.TryGetValue("ClientMain->Company", out groupingData);
                    if (groupingData != null)
                    {
                        IDGroupingItemBase item = null;
                        groupingData.TryGetValue(oldCompanyID, out item);
                        if (item != null)
                        {
                            newCompanyID =  item.ID;
                        }
                    }
                    if(newCompanyID==0)
                    {
                        string findsql = string.Format("Select * From {0} Where OldTable = 'ClientMain' and v4Table = '{1}' and OldID = {2}",
                            TDataConversionLookup.DatabaseTableName,
                            TCompany.DatabaseTableName,
                           oldCompanyID
                            );

                        var list = TDataConversionLookup.GetList<TDataConversionLookup>(findsql);
                        foreach (TDataConversionLookup dataConversion in list)
                        {
                            if (dataConversion.OldID == oldCompanyID)
                            {
                                newCompanyID = dataConversion.v4ID;
                            }
                        }
                    }
                }

                return newCompanyID;
            }, "CustID", "CompanyID"));
            return mappings;
        }

      

        /// <summary>
        /// Columns set directly on CertificateData; the schema GUID, short code and colour are the
        /// same literals for every PAT certificate.
        /// </summary>
        public override List<MapBase> GetSpecificMap()
        {
            return new List<MapBase>()
            {
                new FieldMapping("ID","PreviouslyAllocatedID"),
                new LiteralFieldMapping("PAT Certificate","Description"),
                new LiteralFieldMapping("PAT","ShortCode"),
                 new LiteralFieldMapping("4046924e-9e33-4186-98d3-6b88aa8755e8","SchemaGUID"),
                new FieldMapping("Complete","Complete"),
                new FieldMapping("CertVoid","Void"),

                new LiteralFieldMapping("#506174","BaseColourHex")
            };

        }
        /// <summary>
        /// JobDate feeds both the certificate date and SigDate, and Complete and CertVoid appear
        /// here as well as in GetSpecificMap, so they land in both the row columns and the JSON.
        /// </summary>
        private static List<MapBase> GetJsonMap()
        {
            return new List<MapBase>()
            {
                new FieldMapping("JobDate","CertiificateDate"),
                new FieldMapping("JobNo","CertificateNumber"),
                new FieldMapping("ClientAddress","ClientAddress"),
                new FieldMapping("ClientPostCode","ClientPostcode"),
                new FieldMapping("ClientTelNo","ClientTelNo"),

                new FieldMapping("WorkDoneName","SiteName"),
                new FieldMapping("WorkDoneAddress","SiteAddress"),
                new FieldMapping("WorkDonePostCode","SitePostcode"),
                new FieldMapping("WorkDoneTelNo","SiteTelNo"),
                new FieldMapping("WorkDoneEmailAddress","SiteEmail"),

                new FieldMapping("TestCompanyAddress","ContractorAddress"),
                new FieldMapping("TestCompanyPostCode","ContractorPostcode"),
                new FieldMapping("TestCompanyTelNo","ContractorTelNo"),
                new FieldMapping("TestCompanyEmailAddress","ContractorEmail"),

                new FieldMapping("AdditionalWorkRequired","AdditionalWorks"),
                new FieldMapping("Comments","Comments"),
                new FieldMapping("CertVoidDate","VoidDate"),
                new FieldMapping("CompleteDate","CompleteDate"),
                new FieldMapping("TestEngineer","EngineerPrintName"),
                new FieldMapping("JobDate","SigDate"),
                new FieldMapping("Complete","Complete"),
                 new FieldMapping("CertVoid", "Void"),
            };
        }
    }
}
