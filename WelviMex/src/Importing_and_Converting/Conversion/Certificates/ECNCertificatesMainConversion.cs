/*
 * Converts rows of the source CertificateMain table into CertificateData rows for the ECN5
 * certificate type. ConvertSpecificData merges three map lists into one source reader: fixed
 * column mappings, fields kept in the certificate JSON, and client and site ID translations. For
 * each row it fills the shared DataMap field from the JSON and ID mappings, then hands the row to
 * ProcessRow. BuildDynamicMappings adds a mapping that serializes DataMap as CertificateJson, plus
 * a ClientID to CompanyID translation, so DataMap must hold the current row before ProcessRow
 * runs. Old IDs are translated through lookup dictionaries kept on ConversionBase, with a
 * TDataConversionLookup query as the fallback when a dictionary has no entry.
 */
using Garrora.CertificateBuilder.Core;
using Garrora.CertificateBuilder.Core.CertificateCore;
using WelviMex.DataConversion;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Garrora.Data;

namespace WelviMex.Importing_and_Converting.Conversion.Certificates
{
    class ECNCertificatesMainConversion : ConversionBase
    {
        /// <summary>
        /// Per-row state. ConvertSpecificData overwrites it for each source row, and the
        /// CertificateJson mapping reads it, so it holds the fields of the row being processed.
        /// </summary>
        public PropertyMap DataMap;

        public override string SourceTable { get { return "CertificateMain"; } }
        public override string DestinationTable { get { return "CertificateData"; } }


        /// <summary>
        /// Raised after each row with the running count and the number of requested IDs.
        /// </summary>
        public override event DataImportedHandler DataImported;


        public ECNCertificatesMainConversion() : base()
        {
        }

        /// <summary>
        /// Stores the source and destination connection specifications on the base class
        /// properties.
        /// </summary>
        public ECNCertificatesMainConversion(IConnectionSpec source, IConnectionSpec destination) : base()
        {
            SourceConnection = source;
            DestinationConnection = destination;
        }

        /// <summary>
        /// Reads every source row selected by the combined map and processes them one at a time.
        /// With IDsToGet null the reader is built without an ID filter, and the progress event
        /// reports a total of 0.
        /// </summary>
        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {

            // Running count of rows read, starting at 1 for the first row, reported through
            // DataImported.
            int count = 0;

            // A new, empty dictionary replaces any dictionary an earlier run stored under this
            // key. The same instance is then passed to ProcessRow for every row.
            Dictionary<int, IDGroupingItemBase> newLookupDictionary = new Dictionary<int, IDGroupingItemBase>();
            conversionLookupDictionary["PATMain->CertificateData"] = newLookupDictionary;

            // The reader must cover every column that any mapping reads, so the fixed, JSON and ID
            // mappings are merged into one list before the reader is created. Complete and
            // CertVoid appear in both the fixed map and the JSON map.
            var fullMap = GetSpecificMap();
            fullMap.AddRange(GetJsonMap());
            fullMap.AddRange(BuildDynamicMappingsJSONSpecific());

            DbDataReader dataReader = GenerateSourceReader(fullMap, sourceConnection, null, IDsToGet);

            
            while (dataReader.Read())
            {
                count += 1;
                // The JSON fields and the client and site mappings are read from this row into
                // DataMap, which the CertificateJson mapping serializes when ProcessRow runs.
                List<MapBase> jsonMap = GetJsonMap();
                // The same client and site mappings used to build the reader also run here, so the
                // translated CompanyID and AddressID values end up inside the JSON.
                jsonMap.AddRange(BuildDynamicMappingsJSONSpecific());
                DataMap = Import_New.CertificatePropertyMapHelper.FieldMapperToPropertyMap(dataReader, jsonMap);

                // The dictionary fetched here is the one registered at the start of this method.
                ProcessRow(dataReader, conversionLookupDictionary["PATMain->CertificateData"], destinationConnection);

                // Raised only when there is a subscriber. For example, with three IDs requested
                // the handler sees 1 of 3, then 2 of 3, then 3 of 3.
                if (DataImported != null)
                    DataImported(typeof(global::WelviMex.DataConversion.PATCertificatesMainConversion), count, IDsToGet?.Count ?? 0);
            }
            dataReader.Close();
        }

        /// <summary>
        /// Builds mappings that turn old ClientID values into new company IDs and SiteID values into
        /// new site address IDs. Both return 0 when no mapping is found, so a 0 in the destination
        /// means the record is unmatched.
        /// </summary>
        public List<MapBase> BuildDynamicMappingsJSONSpecific()
        {
            return new List<MapBase>
            {
                new DynamicFieldMapping(
                    s =>
                    {
                        // The source value is parsed from its string form. A non-numeric value, or
                        // a number of 0 or less, skips both lookups and yields 0.
                        int oldClientID = 0;

                        int.TryParse(s.ToString(), out oldClientID);

                        int newCompanyID = 0;

                        if (oldClientID > 0)
                        {
                            Dictionary<int, IDGroupingItemBase> companyClientLookupDictionary = null;

                            // The in-memory dictionary is tried first. If nothing is stored under
                            // this key, or it has no entry for the ID, the lookup falls through to
                            // the database.
                            ConversionBase.conversionLookupDictionary.TryGetValue("ClientMain->Company", out companyClientLookupDictionary);

                            if (companyClientLookupDictionary != null)
                            {
                                IDGroupingItemBase company = null;
                                companyClientLookupDictionary.TryGetValue(oldClientID, out company);

                                if (company != null)
                                    newCompanyID = company.ID;
                            }

                            if (newCompanyID == 0)
                            {
                                // The fallback matches the lookup table on old table name, new
                                // table name and OldID. If several rows come back, the v4ID of the
                                // last one with a matching OldID wins. For example, ClientID "42"
                                // with no dictionary entry takes the v4ID of the lookup row whose
                                // OldID is 42, or stays 0 if no such row exists.
                                List<TDataConversionLookup> companyLookupData = TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'ClientMain' and v4Table = '{TCompany.DatabaseTableName}' and OldID = {oldClientID}");

                                foreach(TDataConversionLookup data in companyLookupData)
                                {
                                    if(data.OldID == oldClientID)
                                    {
                                        newCompanyID = data.v4ID;
                                    }
                                }
                                
                            }
                        }

                        return newCompanyID;
                    }
                , "ClientID", "CompanyID"),

                new DynamicFieldMapping(
                    s =>
                    {
                        // Same steps as the client mapping, but SiteID is resolved through the
                        // "Addresses->Address" dictionary and the Addresses lookup rows to give
                        // AddressID. The variables here hold site and address IDs despite their
                        // names.
                        int oldClientID = 0;

                        int.TryParse(s.ToString(), out oldClientID);

                        int newCompanyID = 0;

                        if (oldClientID > 0)
                        {
                            Dictionary<int, IDGroupingItemBase> companyClientLookupDictionary = null;

                            ConversionBase.conversionLookupDictionary.TryGetValue("Addresses->Address", out companyClientLookupDictionary);

                            if (companyClientLookupDictionary != null)
                            {
                                IDGroupingItemBase company = null;
                                companyClientLookupDictionary.TryGetValue(oldClientID, out company);

                                if (company != null)
                                    newCompanyID = company.ID;
                            }

                            if (newCompanyID == 0)
                            {
                                // Fallback query for addresses. As with clients, the last matching
                                // row wins, and 0 means no match was found.
                                List<TDataConversionLookup> companyLookupData = TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'Addresses' and v4Table = '{TAddress.DatabaseTableName}' and OldID = {oldClientID}");

                                foreach (TDataConversionLookup data in companyLookupData)
                                {
                                    if (data.OldID == oldClientID)
                                    {
                                        newCompanyID = data.v4ID;
                                    }
                                }
                            }
                        }

                        return newCompanyID;
                    }
                , "SiteID", "AddressID")

            };
        }

        /// <summary>
        /// Adds two mappings to the base list: the CertificateJson column, built from DataMap, and
        /// a ClientID to CompanyID translation with the same logic as in
        /// BuildDynamicMappingsJSONSpecific. oldID is used only by the base method.
        /// </summary>
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> result = base.BuildDynamicMappings(oldID);

            result.Add(new DynamicFieldMapping(s =>
            {
                // The source value is ignored, and the JSON is whatever DataMap holds when the
                // mapping runs. This is why ConvertSpecificData sets DataMap before calling
                // ProcessRow.
                return PropertyMap.SerializeMap(DataMap);
            }
                , "", "CertificateJson", true));

            // This copy of the translation writes the new ID to the CompanyID column. The copy in
            // the JSON-specific list puts it into DataMap instead.
            result.Add(new DynamicFieldMapping(
                    s =>
                    {
                        int oldClientID = 0;

                        int.TryParse(s.ToString(), out oldClientID);

                        int newCompanyID = 0;

                        if (oldClientID > 0)
                        {
                            Dictionary<int, IDGroupingItemBase> companyClientLookupDictionary = null;

                            ConversionBase.conversionLookupDictionary.TryGetValue("ClientMain->Company", out companyClientLookupDictionary);

                            if (companyClientLookupDictionary != null)
                            {
                                IDGroupingItemBase company = null;
                                companyClientLookupDictionary.TryGetValue(oldClientID, out company);

                                if (company != null)
                                    newCompanyID = company.ID;
                            }

                            if (newCompanyID == 0)
                            {
                                List<TDataConversionLookup> companyLookupData = TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'ClientMain' and v4Table = '{TCompany.DatabaseTableName}' and OldID = {oldClientID}");

                                foreach (TDataConversionLookup data in companyLookupData)
                                {
                                    if (data.OldID == oldClientID)
                                    {
                                        newCompanyID = data.v4ID;
                                    }
                                }
                            }
                        }

                        return newCompanyID;
                    }
                , "ClientID", "CompanyID"));

            return result;
        }

        /// <summary>
        /// Fixed column mappings. The old ID goes to PreviouslyAllocatedID, and Description,
        /// ShortCode and SchemaGUID get the same literal for every row. CertNo and CertVoid are
        /// renamed to CertificateNumber and Void, while a single name such as Complete keeps the
        /// same column name on both sides.
        /// </summary>
        public override List<MapBase> GetSpecificMap()
        {            
            return new List<MapBase>
            {
                    new FieldMapping("ID", "PreviouslyAllocatedID"),

                    new LiteralFieldMapping("Emergency Lighting Completion Certificate", "Description"),

                    new LiteralFieldMapping("ECN5", "ShortCode"),

                    new LiteralFieldMapping("A", "SchemaGUID"),


                    new FieldMapping("Complete"),

                    new FieldMapping("CertNo", "CertificateNumber"),

                    new FieldMapping("CertVoid", "Void"),
            };
        }

        /// <summary>
        /// Fields copied into DataMap for the certificate JSON. A one-argument mapping keeps the
        /// source name as the key, and a two-argument mapping renames it, for example Address
        /// becomes ClientAddress and LocationOfWorkDone becomes LocationAddress. Source names must
        /// match the columns exactly as spelled here. A new list is built on every call, which
        /// happens once per row plus once when the reader is built.
        /// </summary>
        private static List<MapBase> GetJsonMap()
        {
            return new List<MapBase>
            {
                    new FieldMapping("ClientName"),
                    new FieldMapping("Address", "ClientAddress"),
                    new FieldMapping("ClientPostCode", "ClientPostcode"),
                    new FieldMapping("DepartureNotes"),
                    new FieldMapping("WorkDone"),
                    new FieldMapping("LocationOfWorkDone", "LocationAddress"),
                    new FieldMapping("PostCodeOfWorkDone", "LocationPostcode"),
                    new FieldMapping("ContractRef"),
                    new FieldMapping("DesignName"),
                    new FieldMapping("SupervisorName"),
                    new FieldMapping("DesignNameDate"),
                    new FieldMapping("SupervisorNameDate"),
                    new FieldMapping("SubContractorTradingTitle"),
                    new FieldMapping("SubContractorAddress"),
                    new FieldMapping("SubContractorsPostCode"),
                    new FieldMapping("SubContractorsELLATRANo"),
                    new FieldMapping("SubContractorsELLATRABranchNo"),
                    new FieldMapping("SubContractorsTelNo"),
                    new FieldMapping("InAccordanceWithBS7671"),
                    new FieldMapping("InAccordanceAmendedDate"),
                    new FieldMapping("Reference"),
                    new FieldMapping("FullName"),
                    new FieldMapping("Position"),
                    new FieldMapping("DeclarationDate"),
                    new FieldMapping("EnrolmentRegistrationNo"),
                    new FieldMapping("BranchNo"),
                    new FieldMapping("AmendedDate"),
                    new FieldMapping("ForAndOnBehalfOf"),
                    new FieldMapping("InstallationIs"),
                    new FieldMapping("VerificationOfExistingInstallation"),
                    new FieldMapping("NextInspection"),
                    new FieldMapping("CommentsOnInstallation"),
                    new FieldMapping("ScheduleOfAdditionlRecords"),
                    new FieldMapping("EstimatedAgeOfElectricalInstallation"),
                    new FieldMapping("EvidenceOfAlterationsOrAdditions"),
                    new FieldMapping("IfYesEstimatedAge"),
                    new FieldMapping("DateOfPreviousInspection"),
                    new FieldMapping("ElectricalInstallationCertificateNumber"),
                    new FieldMapping("RecordsOfInstallAvaliable"),
                    new FieldMapping("RecordsHeldBy"),
                    new FieldMapping("PurposeOfReport"),
                    new FieldMapping("ExtentOfElectricalInstallCoveredByReport"),
                    new FieldMapping("AgreedLimitationsOnInspectionAndTesting"),
                    new FieldMapping("SatisfactoryOrUnsatisfactory"),
                    new FieldMapping("ReportConfirmedByName"),
                    new FieldMapping("ReportConfirmedByDate"),
                    new FieldMapping("ObservationsNoItemsAffectingSafety"),
                    new FieldMapping("ObservationsFollowingRecomendations"),
                    new FieldMapping("ObservationsRemedialWorkRecommendedFor"),
                    new FieldMapping("ObservationsCorrectiveActionFor"),
                    new FieldMapping("SummaryOfTheInspectionComments"),
                    new FieldMapping("SummaryOfTheInspectionDate"),
                    new FieldMapping("SummaryOfTheInspectionOverallAssessment"),
                    new FieldMapping("OldID"),
                    new FieldMapping("TypeOfDwelling"),
                    new FieldMapping("DeclarationSatisfactoty"),
                    new FieldMapping("NextInspectionType"),
                    new FieldMapping("ContinuedCompliance"),
                    new FieldMapping("CertExported"),
                    new FieldMapping("CertExportedDate"),
                    new FieldMapping("CertVoidBy"),
                    new FieldMapping("DesignDepatureNotes"),
                    new FieldMapping("DesignDepatureDate"),
                    new FieldMapping("DesignerAddress"),
                    new FieldMapping("SubContractorsTelephone"),
                    new FieldMapping("SubContractorsFaxNo"),
                    new FieldMapping("ClientTelNo"),
                    new FieldMapping("DepatureDateString"),
                    new FieldMapping("VoidReason"),
                    new FieldMapping("PartPNumber"),
                    new FieldMapping("Verififed"),
                    new FieldMapping("ProjectReference"),
                    new FieldMapping("GreenCertRef"),
                    new FieldMapping("ImmediateActionForItems"),
                    new FieldMapping("UrgentActionForItems"),
                    new FieldMapping("InvestigationActionForItems"),
                    new FieldMapping("ImprovementActionForItems"),
                    new FieldMapping("Occupier"),
                    new FieldMapping("PermittedExceptionsAppended"),
                    new FieldMapping("RiskAssessmentAppended"),
                    new FieldMapping("SpecialInstructionsPage"),
                    new FieldMapping("SubContractorsEmail"),
                    new FieldMapping("SubContractorsPerson"),
                    new FieldMapping("ClientRefNo"),
                    new FieldMapping("Complete"),
                    new FieldMapping("CertVoid"),
                    new FieldMapping("CertVoidDate"),
            };
        }
    }
}
