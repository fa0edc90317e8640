/*
 * Converts emergency lighting certificates read from the source database into destination
 * certificate records. ConvertSpecificData reads rows from the joined query built by
 * GenerateSourceReader. For each row it inserts a destination record, builds a property map from
 * the column pairs of GetJsonMap plus six signature mappings from
 * BuildDynamicMappingsJSONSpecific, fills that map through PopulateCert and then calls UpdateRow.
 * The insert has to come first for each row, because the signature mappings and the update both
 * need the destination ID for that row. That ID is read back from a dictionary keyed by source
 * certificate ID, which is shared through conversionLookupDictionary under
 * "CERTMAIN->CertificateData".
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using WelviMex.BaseClasses;
using WelviMex.Importing_and_Converting.Conversion.ImagesAndSignatures;
using WelviMex.Importing_and_Converting.Conversion.Signatures;

namespace WelviMex.Importing_and_Converting.Conversion.Certificates.CertificateMain
{
    /// <summary>
    /// Converter for emergency lighting certificates. Its overrides of GenerateSourceReader,
    /// PopulateCert and GetJsonMap supply the query, the deviations property and the column pairs
    /// that ConvertSpecificData works with.
    /// </summary>
    public class EmergancyLightingCompConversion : CertificateMainBase
    {
        /// <summary>
        /// Property map of the row most recently converted. ConvertSpecificData replaces it on
        /// every row, so after the loop it holds the last row's map, and it stays null when no row
        /// was read.
        /// </summary>
        public PropertyMap DataMap;

        /// <summary>
        /// Raised once per converted row with this class's type, the number of rows done so far and
        /// the expected total.
        /// </summary>
        public override event DataImportedHandler DataImported;

        public EmergancyLightingCompConversion()
        {
        }

        /// <summary>
        /// Stores the source and destination connection specs. PopulateCert is later handed
        /// SourceConnection.
        /// </summary>
        public EmergancyLightingCompConversion(IConnectionSpec source, IConnectionSpec destination)
        {
            SourceConnection = source;
            DestinationConnection = destination;
        }

        #region Convert Emergency Lighting Data
        /// <summary>
        /// Converts every certificate returned by GenerateSourceReader, or only those whose IDs are
        /// in IDsToGet when that list has entries. Each row goes through InsertRow, mapping,
        /// PopulateCert and UpdateRow in that order, and only then does the progress event fire.
        /// </summary>
        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            // Count of rows read so far, used only for progress reporting.
            int i = 0;

            Dictionary<int, IDGroupingItemBase> CertificateDataRecordMap = new Dictionary<int, IDGroupingItemBase>();
            // The same dictionary is handed to InsertRow and then read back through this key for
            // every row below.
            conversionLookupDictionary["CERTMAIN->CertificateData"] = CertificateDataRecordMap;

            // This combined list is used only to open the reader; the per-row mappings further
            // down are built separately.
            List<MapBase> Mappings = GetSpecificMap();
            Mappings.AddRange(GetJsonMap());
            
            var r = GenerateSourceReader(Mappings, sourceConnection, IDsToGet: IDsToGet);
            while (r.Read())
            {
                i++;
                // A null or non-int ID column gives 0 here, and that 0 is then used as the
                // dictionary key and as the old certificate ID.
                int currentID = r["ID"] as int? ?? default(int);

                // The indexing by currentID on the following lines throws KeyNotFoundException
                // unless the map holds an entry for currentID by this point, so InsertRow must run
                // before them.
                InsertRow(r, conversionLookupDictionary["CERTMAIN->CertificateData"], destinationConnection);

                // GetJsonMap returns a new list on each call, so adding to it here leaves the
                // reader's mapping list unchanged. The signature mappings are rebuilt for every
                // row because they capture this row's old and new certificate IDs.
                List<MapBase> specificMap = GetJsonMap();
                specificMap.AddRange(BuildDynamicMappingsJSONSpecific(currentID, conversionLookupDictionary["CERTMAIN->CertificateData"][currentID].ID));

                // The filled map is stored in DataMap before UpdateRow runs for the same row.
                DataMap = PopulateCert(r, specificMap, SourceConnection, currentID);

                // Runs after PopulateCert and uses the destination ID recorded for currentID, so
                // the update always targets the record inserted for this row.
                UpdateRow(r, destinationConnection, conversionLookupDictionary["CERTMAIN->CertificateData"][currentID].ID, false);

                // Progress is reported as rows read so far out of IDsToGet.Count, or out of the
                // rows read so far when IDsToGet is left null.
                DataImported?.Invoke(typeof(EmergancyLightingCompConversion), i, IDsToGet?.Count ?? i);
            }
            // The reader is closed only after every row has been read and converted.
            r.Close();

        }

        /// <summary>
        /// Builds a fixed query that joins CertificateMain to CertificateTypes, EmergencyLighting
        /// and SignatureDetails with left joins. A certificate that has no matching row in those
        /// tables is still returned, with nulls in their columns.
        /// </summary>
        public override DbDataReader GenerateSourceReader(List<MapBase> mappings, DbConnection sourceConnection, List<string> AdditionalReadFields = null, List<int> IDsToGet = null)
        {
            string selectString = @"Select CertificateMain.ID,   CertificateTypes.Description,  CertificateTypes.Prefix, CertNo, Complete, CertVoid, CertDate, LocationOfWorkDone, PostCodeOfWorkDone, ClientName, Address, ClientPostCode, B1ExtentOfSystem, InstallationIsNew1, InstallationIsAnAddition1, InstallationIsAnAlteration1, C1ELLATRANo, C1BranchNo, C1TradingTitle, C1Address, C1PostCode, sig1Date, sig1Name, sig2Name, sig2Date, F1DesignScheduleNos, F1OtherDocuments, G1NextInspection, F1CertificateNos, sig3Name, sig3Date, C2Organisation, C2Address, C2PostCode, D2_D1, D2_D2, D2_D3, D2_D4a, D2_D4b, D2_D4c, D2_D4d, D2_D4e, D2_D4f, D2_D4g, D2_D5, D2_D6a, D2_D6b, D2_D6c, D2_D6d, D2_D6e, D2_D7, D2_D8, D2_D9, sig4Name, sig4Date, LocationOfWorkDone, PostCodeOfWorkDone, C3Organisation, C3Address, C3PostCode, VerificationOfExisting1, InstallationIsNew1, InstallationIsAnAddition1, InstallationIsAnAlteration1, C3ELLATRANo, C3BranchNo, D3_C1, D3_C2, D3_C3, D3_C4, D3_C5, D3_C6, D3_C11, D3_C10, D3_C9, D3_C8, D3_C7, D3_C12, sig5Name, sig5Date, sig6Name, sig6Date, C4Organisation, C4Address, C4PostCode, D4_V1, D4_V2, D4_V3, D4_V4, D4_V5, D4_V6, D4_V8, D4_V7, D4_V9, D4_V10, D4_V11, D4_V12, D4_V13, D4_V17, D4_V15, D4_V14, sig7Name, E4Instrument1, E4InstrumentSerialNo1, E4Instrument2, E4InstrumentSerialNo2, sig7Date From((CertificateMain Left Join CertificateTypes on CertificateTypes.ID = CertificateMain.CertType) Left Join EmergencyLighting on EmergencyLighting.CertID = CertificateMain.ID)Left Join SignatureDetails on SignatureDetails.CertID = CertificateMain.ID";

            // With IDsToGet of [3, 7] the query gains " Where CertificateMain.ID in (3,7)". A null
            // or empty list adds no filter, so every certificate row is read. The IDs are ints, so
            // the joined text holds only digits, minus signs and commas.
            if (IDsToGet != null && IDsToGet.Count > 0)
            {
                var ids = string.Join(",", IDsToGet.Select(n => n.ToString()).ToArray());
                selectString += " Where CertificateMain.ID in (" + ids + ")";
            }
            selectString = Sql.Format(selectString);
            return ExecuteReader(sourceConnection, selectString);
        }

        /// <summary>
        /// Fills the map through the base PopulateCert, then adds a DeclarationOfDeviations
        /// property that DeviationsHelper builds from the old certificate ID.
        /// </summary>
        public override PropertyMap PopulateCert(DbDataReader reader, List<MapBase> map, IConnectionSpec source, int oldID)
        {
            PropertyMap Pmap = base.PopulateCert(reader, map, source, oldID);
            Pmap.PropertiesValues.Add(new GarroraProperty("DeclarationOfDeviations", DeviationsHelper.PopulateDeviations(oldID)));

            return Pmap;
        }

        /// <summary>
        /// Builds six mappings, one for each signature slot from 1 to 6. Each one turns the source
        /// ID value into the ID of a newly created signature record. A mapping yields 0 when the
        /// value is null, when no preloaded signature details match it, or when no old signature
        /// data is found for its slot. Slots 1 and 4 fill SignatureImage1 and SignatureImage4; the
        /// others fill Signature2, Signature3, Signature5 and Signature6.
        /// </summary>
        public List<MapBase> BuildDynamicMappingsJSONSpecific(int oldCertID, int newCertID)
        {
            return new List<MapBase>
                    {
                        new DynamicFieldMapping(s =>
                        {
                            int id = 0;
                            if (s != null)
                            {
                                // s is unboxed to int and used as the old certificate ID, so a
                                // boxed value of another type throws InvalidCastException. Find
                                // returns the first preloaded entry with that CerTID, or null when
                                // none matches.
                                var signatureDetails =  CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);
                                if (signatureDetails != null)
                                {
                                    // Slot 1 reads Sig1ID and Sig1Name. The other five mappings
                                    // differ only in which slot's ID and name they read and which
                                    // target property they fill.
                                    var signatureOld = CertificateSignatures.GetOldSignatureData(signatureDetails.Sig1ID, signatureDetails.Sig1Name, ConversionBase.SourceConnection);
                                    if (signatureOld != null)
                                    {
                                        // The signature is created with the old and new
                                        // certificate IDs captured from the method's arguments,
                                        // and its ID becomes the mapped value.
                                        id =  CertificateMainBase.CreateSignature(oldCertID, newCertID, signatureOld);
                                    }
                                }
                            }
                            return id;
                        }, "ID", "SignatureImage1", true, true, "Garrora.Data.TSignatureInstance"),
                        new DynamicFieldMapping(s =>
                        {
                            int id = 0;
                            if (s != null)
                            {
                                var signatureDetails =  CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);
                                if (signatureDetails != null)
                                {
                                    // Slot 2 reads Sig2ID and Sig2Name and fills Signature2.
                                    var signatureOld = CertificateSignatures.GetOldSignatureData(signatureDetails.Sig2ID, signatureDetails.Sig2Name, ConversionBase.SourceConnection);
                                    if (signatureOld != null)
                                    {
                                        id =  CertificateMainBase.CreateSignature(oldCertID, newCertID, signatureOld);
                                    }
                                }
                            }
                            return id;
                        }, "ID", "Signature2", true, true, "Garrora.Data.TSignatureInstance"),
                        new DynamicFieldMapping(s =>
                        {
                             int id = 0;
                             if (s != null)
                             {
                                 var signatureDetails =  CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);
                                 if (signatureDetails != null)
                                 {
                                     // Slot 3 reads Sig3ID and Sig3Name and fills Signature3.
                                     var signatureOld = CertificateSignatures.GetOldSignatureData(signatureDetails.Sig3ID, signatureDetails.Sig3Name, ConversionBase.SourceConnection);
                                     if (signatureOld != null)
                                     {
                                         id = CertificateMainBase.CreateSignature(oldCertID, newCertID, signatureOld);
                                     }
                                 }
                             }
                             return id;
                        }, "ID", "Signature3", true, true, "Garrora.Data.TSignatureInstance"),
                        new DynamicFieldMapping(s =>
                        {
                            int id = 0;
                            if (s != null)
                            {
                                var signatureDetails =  CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);
                                if (signatureDetails != null)
                                {
                                    // Slot 4 reads Sig4ID and Sig4Name and fills SignatureImage4.
                                    var signatureOld = CertificateSignatures.GetOldSignatureData(signatureDetails.Sig4ID, signatureDetails.Sig4Name, ConversionBase.SourceConnection);
                                    if (signatureOld != null)
                                    {
                                        id =  CertificateMainBase.CreateSignature(oldCertID, newCertID, signatureOld);
                                    }
                                }
                            }
                            return id;
                        }, "ID", "SignatureImage4", true, true, "Garrora.Data.TSignatureInstance"),
                        new DynamicFieldMapping(s =>
                        {
                             int id = 0;
                             if (s != null)
                             {
                                 var signatureDetails =  CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);
                                 if (signatureDetails != null)
                                 {
                                     // Slot 5 reads Sig5ID and Sig5Name and fills Signature5.
                                     var signatureOld = CertificateSignatures.GetOldSignatureData(signatureDetails.Sig5ID, signatureDetails.Sig5Name, ConversionBase.SourceConnection);
                                     if (signatureOld != null)
                                     {
                                         id = CertificateMainBase.CreateSignature(oldCertID, newCertID, signatureOld);
                                     }
                                 }
                             }
                             return id;
                        }, "ID", "Signature5", true, true, "Garrora.Data.TSignatureInstance"),
                        new DynamicFieldMapping(s =>
                        {
                             int id = 0;
                             if (s != null)
                             {
                                 var signatureDetails =  CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);
                                 if (signatureDetails != null)
                                 {
                                     // Slot 6 reads Sig6ID and Sig6Name and fills Signature6.
                                     var signatureOld = CertificateSignatures.GetOldSignatureData(signatureDetails.Sig6ID, signatureDetails.Sig6Name, ConversionBase.SourceConnection);
                                     if (signatureOld != null)
                                     {
                                         id = CertificateMainBase.CreateSignature(oldCertID, newCertID, signatureOld);
                                     }
                                 }
                             }
                             return id;
                        }, "ID", "Signature6", true, true, "Garrora.Data.TSignatureInstance")
                    };

        }

        /// <summary>
        /// Returns a new list of pairs on each call: the first name is a source column and the
        /// second is the destination property it fills.
        /// </summary>
        public override List<MapBase> GetJsonMap()
        {

            // Target numbering does not always follow source numbering. D4_V8 maps to V7, D4_V7 to
            // V8, D4_V17 to V14 and D4_V14 to V16, and D3_C1 to D3_C12 map to IN1 to IN12.
            return new List<MapBase>
            {
                new FieldMapping("LocationOfWorkDone", "LocationAddress"),
                new FieldMapping("PostCodeOfWorkDone", "LocationPostcode"),
                new FieldMapping("ClientName", "ClientName"),
                new FieldMapping("Address", "ClientAddress"),
                new FieldMapping("ClientPostCode", "ClientPostcode"),
                new FieldMapping("B1ExtentOfSystem", "ExtentOfTheInstall"),
                new FieldMapping("InstallationIsNew1", "New"),
                new FieldMapping("InstallationIsAnAddition1", "AnAddition"),
                new FieldMapping("InstallationIsAnAlteration1", "AnAlteration"),
                new FieldMapping("VerificationOfExisting1"),   //Not used
                new FieldMapping("C1ELLATRANo", "ELLATRAReg"),
                new FieldMapping("C1BranchNo", "BranchNo"),
                new FieldMapping("C1TradingTitle", "ContractorName"),
                new FieldMapping("C1Address", "ContractorAddress"),
                new FieldMapping("C1PostCode", "ContractorPostcode"),
                new FieldMapping("sig1Date", "SignatureDate1"),
                new FieldMapping("sig1Name", "SignatureName1"),
                new FieldMapping("sig2Name", "SigName2"),
                new FieldMapping("sig2Date", "SigDate2"),
                new FieldMapping("F1DesignScheduleNos", "DesignScheduleNos"),
                new FieldMapping("F1OtherDocuments", "OtherDocuments"),
                new FieldMapping("G1NextInspection", "NextInspection"),
                new FieldMapping("F1CertificateNos", "CertificateNos"),
                new FieldMapping("sig3Name", "SigName3"),
                new FieldMapping("sig3Date", "SigDate3"),
                new FieldMapping("C2Organisation", "ContractorName2"),
                new FieldMapping("C2Address", "ContractorAddress2"),
                new FieldMapping("C2PostCode", "ContractorPostcode2"),
                new FieldMapping("D2_D1", "D1"),
                new FieldMapping("D2_D2", "D2"),
                new FieldMapping("D2_D3", "D3"),
                new FieldMapping("D2_D4a", "D4a"),
                new FieldMapping("D2_D4b", "D4b"),
                new FieldMapping("D2_D4c", "D4c"),
                new FieldMapping("D2_D4d", "D4d"),
                new FieldMapping("D2_D4e", "D4e"),
                new FieldMapping("D2_D4f", "D4f"),
                new FieldMapping("D2_D4g", "D4g"),
                new FieldMapping("D2_D5", "D5"),
                new FieldMapping("D2_D6a", "D6a"),
                new FieldMapping("D2_D6b", "D6b"),
                new FieldMapping("D2_D6c", "D6c"),
                new FieldMapping("D2_D6d", "D6d"),
                new FieldMapping("D2_D6e", "D6e"),
                new FieldMapping("D2_D7", "D7"),
                new FieldMapping("D2_D8", "D8"),
                new FieldMapping("D2_D9", "D9"),
                new FieldMapping("D2_D10", "D10"),
                new FieldMapping("sig4Name", "SignatureName4"),
                new FieldMapping("sig4Date", "SignatureDate4"),
                new FieldMapping("C3Organisation", "ContractorName3"),
                new FieldMapping("C3Address", "ContractorAddress3"),
                new FieldMapping("C3PostCode", "ContractorPostcode3"),
                new FieldMapping("C3ELLATRANo", "ELLATRAReg2"),
                new FieldMapping("C3BranchNo", "BranchNo2"),
                new FieldMapping("D3_C1", "IN1"),
                new FieldMapping("D3_C2", "IN2"),
                new FieldMapping("D3_C3", "IN3"),
                new FieldMapping("D3_C4", "IN4"),
                new FieldMapping("D3_C5", "IN5"),
                new FieldMapping("D3_C6", "IN6"),
                new FieldMapping("D3_C7", "IN7"),
                new FieldMapping("D3_C8", "IN8"),
                new FieldMapping("D3_C9", "IN9"),
                new FieldMapping("D3_C10", "IN10"),
                new FieldMapping("D3_C11", "IN11"),
                new FieldMapping("D3_C12", "IN12"),
                new FieldMapping("sig5Name", "SigName5"),
                new FieldMapping("sig5Date", "SigDate5"),
                new FieldMapping("sig6Name", "SigName6"),
                new FieldMapping("sig6Date", "SigDate6"),
                new FieldMapping("C4Organisation", "ContractorName4"),
                new FieldMapping("C4Address", "ContractorAddress4"),
                new FieldMapping("C4PostCode", "ContractorPostcode4"),
                new FieldMapping("D4_V1", "V1"),
                new FieldMapping("D4_V2", "V2"),
                new FieldMapping("D4_V3", "V3"),
                new FieldMapping("D4_V4", "V4"),
                new FieldMapping("D4_V5", "V5"),
                new FieldMapping("D4_V6", "V6"),
                new FieldMapping("D4_V8", "V7"),
                new FieldMapping("D4_V7", "V8"),
                new FieldMapping("D4_V9", "V9"),
                new FieldMapping("D4_V10", "V10"),
                new FieldMapping("D4_V11", "V11"),
                new FieldMapping("D4_V12", "V12"),
                new FieldMapping("D4_V13", "V13"),
                new FieldMapping("D4_V17", "V14"),
                new FieldMapping("D4_V15", "V15"),
                new FieldMapping("D4_V14", "V16"),
                new FieldMapping("sig7Name", "SignatureName7"),
                new FieldMapping("E4Instrument1", "InstrumentModel1"),
                new FieldMapping("E4InstrumentSerialNo1", "SerialNo1"),
                new FieldMapping("E4Instrument2", "InstrumentModel2"),
                new FieldMapping("E4InstrumentSerialNo2", "SerialNo2"),
                new FieldMapping("sig7Date", "SignatureDate7")
            };
        }

        #endregion

    }
}
