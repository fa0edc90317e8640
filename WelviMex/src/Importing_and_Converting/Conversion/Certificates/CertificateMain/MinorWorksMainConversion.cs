/*
 * Converts minor works certificate rows from an Access-style source into certificate data in the
 * destination. ConvertSpecificData reads joined source rows and inserts each one. This records the
 * old-to-new ID pair in a shared static lookup keyed "CERTMAIN->CertificateData". It then builds
 * the row's JSON property map, including new signature records, into DataMap. Finally it updates
 * the inserted row, where dynamic mappings write the serialised DataMap, schema GUID and base
 * colour. DataMap is the shared state between PopulateCert and the CertificateJson mapping, so it
 * must be filled before UpdateRow runs for the same row.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using WelviMex.Importing_and_Converting.Conversion.Signatures;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace WelviMex.Importing_and_Converting.Conversion.Certificates.CertificateMain
{
    public class MinorWorksMainConversion : CertificateMainBase
    {

        /// <summary>
        /// Overwritten for every source row; the CertificateJson mapping serialises whatever this
        /// holds when UpdateRow evaluates it, so it always reflects the row last passed to
        /// PopulateCert.
        /// </summary>
        public PropertyMap DataMap;

        /// <summary>
        /// Raised once per converted row with the running count and the number of requested IDs.
        /// </summary>
        public override event Garrora.Data.ConversionBase.DataImportedHandler DataImported;

        public MinorWorksMainConversion() : base()
        {

        }

        public MinorWorksMainConversion(IConnectionSpec source, IConnectionSpec destination) : base()
        {
            SourceConnection = source;
            DestinationConnection = destination;
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            int count = 0;

            var idLookupDictionary = new Dictionary<int, Garrora.Data.IDGroupingItemBase>();
            // A fresh dictionary replaces any earlier one under this key on each call, so it only
            // holds IDs from the current run; other code can read the same key.
            Garrora.Data.ConversionBase.conversionLookupDictionary["CERTMAIN->CertificateData"] = idLookupDictionary;

            // The specific map and the JSON field map are combined into one list for the reader.
            var map = GetSpecificMap();
            map.AddRange(GetJsonMap());
            var reader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);

            try
            {
                while (reader.Read())
                {
                    count++;

                    // The "as Int32?" cast yields null for DBNull or a non-Int32 value, so such a
                    // row uses ID 0.
                    int ID = reader["ID"] as Int32? ?? 0;

                    // InsertRow must add an entry for ID to the lookup, because the lines below
                    // index it directly and a missing key throws KeyNotFoundException.
                    InsertRow(reader, Garrora.Data.ConversionBase.conversionLookupDictionary["CERTMAIN->CertificateData"], destinationConnection);

                    // Rebuilt for every row because the signature mappings capture this row's old
                    // and new certificate IDs in their closures.
                    var jsonMap = GetJsonMap();
                    var dynamicMappings = BuildDynamicMappingsJSONSpecific(ID, Garrora.Data.ConversionBase.conversionLookupDictionary["CERTMAIN->CertificateData"][ID].ID);
                    jsonMap.AddRange(dynamicMappings);

                    // PopulateCert reads through the static ConversionBase.SourceConnection, not
                    // the sourceConnection parameter.
                    DataMap = PopulateCert(reader, jsonMap, Garrora.Data.ConversionBase.SourceConnection, ID);

                    // Runs after DataMap has been set, so the CertificateJson column receives this
                    // row's map; the new ID from the lookup identifies the row that InsertRow
                    // created.
                    UpdateRow(reader, destinationConnection, Garrora.Data.ConversionBase.conversionLookupDictionary["CERTMAIN->CertificateData"][ID].ID, false);

                    // The total is 0 when every row is converted; converting IDs {4, 9} raises the
                    // event with (1, 2) and then (2, 2).
                    DataImported?.Invoke(typeof(MinorWorksMainConversion), count, IDsToGet?.Count ?? 0);
                }
            }
            finally
            {
                // In the finally block so the reader is closed even when a row throws partway
                // through.
                reader.Close();
                reader.Dispose();
            }
        }

        /// <summary>
        /// The certificate's own JSON, schema GUID and colour mappings come first, followed by the
        /// base class mappings for the same oldID.
        /// </summary>
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            var dynamicMappings = new List<MapBase>
            {
                new Garrora.Data.DynamicFieldMapping
                {
                    // Takes no source fields and ignores s; the result depends only on DataMap
                    // when the mapping is evaluated. IncludeIfDefault makes it written every time.
                    Function = s=>
                    {
                        return Garrora.CertificateBuilder.Core.CertificateCore.PropertyMap.SerializeMap(DataMap); 
                    },
                    TargetFieldName = "CertificateJson",
                    IncludeIfDefault = true
                }
            };

            var schemaMappings = new List<MapBase>
            {
                new Garrora.Data.DynamicFieldMapping
                {
                    // The certificate type's Prefix selects an entry in Schemas; a prefix with no
                    // entry yields an empty string. The BaseColourHex mapping below does the same
                    // lookup but returns BaseColourRef.
                    Function = s =>
                    {
                        var guid = "";
                        if (Schemas.ContainsKey(s.ToString()))
                            guid = Schemas[s.ToString()].SchemaGUID;
                        return guid;
                    },
                    SourceFields = new System.Collections.Generic.List<string>{"Prefix"},
                    TargetFieldName = "SchemaGUID",
                    IncludeIfDefault = false
                },
                new Garrora.Data.DynamicFieldMapping
                {
                    Function = s =>
                    {
                        var guid = "";
                        if (Schemas.ContainsKey(s.ToString()))
                            guid = Schemas[s.ToString()].BaseColourRef;
                        return guid;
                    },
                    SourceFields = new System.Collections.Generic.List<string>{"Prefix"},
                    TargetFieldName = "BaseColourHex",
                    IncludeIfDefault = false
                }
            };
            dynamicMappings.AddRange(schemaMappings);

            dynamicMappings.AddRange(base.BuildDynamicMappings(oldID));

            return dynamicMappings;
        }

        public override List<MapBase> GetSpecificMap()
        {
            // Defers to the base map; the override gives this class a place to change it.
            return base.GetSpecificMap();
        }

        public override List<MapBase> GetJsonMap()
        {
            // Each name listed here must appear as a column in the SQL built by
            // GenerateSourceReader, or the reader has nothing to map it from.
            return new List<MapBase>
            {
                new Garrora.Data.FieldMapping("CompleteDate"),
                new Garrora.Data.FieldMapping("ContractRef"),
                new Garrora.Data.FieldMapping("ClientName"),
                new Garrora.Data.FieldMapping("DepartureNotes"),
                new Garrora.Data.FieldMapping("WorkDone"),
                new Garrora.Data.FieldMapping("LocationOfWorkDone"),
                new Garrora.Data.FieldMapping("PostCodeOfWorkDone"),
                new Garrora.Data.FieldMapping("MethodOfProtection"),
                new Garrora.Data.FieldMapping("OvercurrentProtectionBSEN"),
                new Garrora.Data.FieldMapping("ResidualCurrentDeviceBSEN"),
                new Garrora.Data.FieldMapping("OvercurrentProtectionType"),
                new Garrora.Data.FieldMapping("ResidualCurrentDeviceType"),
                new Garrora.Data.FieldMapping("OvercurrentProtectionRating"),
                new Garrora.Data.FieldMapping("ResidualCurrentDeviceLn"),
                new Garrora.Data.FieldMapping("ReferenceMethod"),

                new Garrora.Data.FieldMapping("CSAofLives"),
                new Garrora.Data.FieldMapping("CSAofCPC"),
                new Garrora.Data.FieldMapping("WiringSystemType"),
                new Garrora.Data.FieldMapping("MaxDisconnectionTime"),
                new Garrora.Data.FieldMapping("MaxZs"),
                new Garrora.Data.FieldMapping("CommentsOnInstallation"),
                new Garrora.Data.FieldMapping("MethodOfProtection"),
                new Garrora.Data.FieldMapping("MethodOfProtectionADS"),
                new Garrora.Data.FieldMapping("AgreedLimitations"),
                new Garrora.Data.FieldMapping("InspectionsUndertaken"),
                new Garrora.Data.FieldMapping("AdequateEarthing"),
                new Garrora.Data.FieldMapping("AdequateBonding"),
                new Garrora.Data.FieldMapping("CorrectPolarity"),
                new Garrora.Data.FieldMapping("CircuitResistanceR1R2"),
                new Garrora.Data.FieldMapping("CircuitResistanceR2"),
                new Garrora.Data.FieldMapping("MaxEarthFaultImpedance"),
                new Garrora.Data.FieldMapping("InsulationResistancePP"),
                new Garrora.Data.FieldMapping("InsulationResistancePN"),
                new Garrora.Data.FieldMapping("InsulationResistancePE"),
                new Garrora.Data.FieldMapping("InsulationResistanceNE"),
                new Garrora.Data.FieldMapping("InstrumentSerialNos"),
                new Garrora.Data.FieldMapping("RCDOperatingTimeL"),
                new Garrora.Data.FieldMapping("RCDOperatingTime5L"),

                new Garrora.Data.FieldMapping("DeclarationELLATRANo"),
                new Garrora.Data.FieldMapping("DeclarationDate"),
                new Garrora.Data.FieldMapping("DeclarationAmendedDate"),
                new Garrora.Data.FieldMapping("DeclarationForBehalfOff"),
                new Garrora.Data.FieldMapping("DeclarationAddress"),
                new Garrora.Data.FieldMapping("DeclarationBranchNo"),
                new Garrora.Data.FieldMapping("DeclarationPostCode"),
                new Garrora.Data.FieldMapping("DeclarationReviewedDate"),
                new Garrora.Data.FieldMapping("NoOfAddionalPages"),
                new Garrora.Data.FieldMapping("PermittedExceptionsAppended"),
                new Garrora.Data.FieldMapping("RiskAssessmentAppended"),

                new Garrora.Data.FieldMapping("TestButtonInt"),
                new Garrora.Data.FieldMapping("SysEarthTNCS"),
                new Garrora.Data.FieldMapping("SysEarthTNS"),
                new Garrora.Data.FieldMapping("SysEarthTT"),
                new Garrora.Data.FieldMapping("SysEarthTNC"),
                new Garrora.Data.FieldMapping("SysEarthIT"),
                new Garrora.Data.FieldMapping("Notes"),

                new Garrora.Data.FieldMapping("Sig1Name"),
                new Garrora.Data.FieldMapping("Sig1Position"),
                new Garrora.Data.FieldMapping("Sig5Name"),
                new Garrora.Data.FieldMapping("Sig5Position"),

            };
        }

        public List<MapBase> BuildDynamicMappingsJSONSpecific(int oldCertID, int newCertID)
        {
            // Both mappings follow the same path, one for the first signature slot and one for the
            // fifth. Each one uses the source ID to find a new signature reference, or 0.
            var mappings = new List<MapBase>()
            {
                new Garrora.Data.DynamicFieldMapping
                {
                    Function = s =>
                    {
                        int oldReference = 0;
                        // s is the source "ID" value; List.Find returns null when no preloaded
                        // details match that certificate, so the result stays 0.
                        if (s != null)
                        {
                            var details = CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);

                            if (details != null)
                            {                                
                                // The old signature is loaded by its Sig1ID and Sig1Name; when it
                                // exists, CreateSignature makes the destination copy linked to
                                // both certificate IDs, and its return value becomes Sig1ID.
                                var oldMainSig = CertificateSignatures.GetOldSignatureData(details.Sig1ID, details.Sig1Name, Garrora.Data.ConversionBase.SourceConnection);
                                if (oldMainSig != null)
                                {
                                    oldReference = CreateSignature(oldCertID, newCertID, oldMainSig);
                                }
                            }
                        }
                        return oldReference;
                    },
                    SourceFields = new System.Collections.Generic.List<string>{"ID"},
                    TargetFieldName = "Sig1ID",
                    IncludeIfDefault = true,
                    Decending = true,
                    ExtendedReferenceSourceClass = "Garrora.Data.TSignatureInstance"
                },
                new Garrora.Data.DynamicFieldMapping
                {
                    Function = s =>
                    {
                        int oldReference = 0;
                        if (s != null)
                        {
                            var details = CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);

                            if (details != null)
                            {
                                // Same steps as the Sig1 mapping, using the Sig5ID and Sig5Name
                                // from the preloaded details.
                                var oldMainSig = CertificateSignatures.GetOldSignatureData(details.Sig5ID, details.Sig5Name, Garrora.Data.ConversionBase.SourceConnection);
                                if (oldMainSig != null)
                                {
                                    oldReference = CreateSignature(oldCertID, newCertID, oldMainSig);
                                }
                            }
                        }
                        return oldReference;
                    },
                    SourceFields = new System.Collections.Generic.List<string>{"ID"},
                    TargetFieldName = "Sig5ID",
                    IncludeIfDefault = true,
                    Decending = true,
                    ExtendedReferenceSourceClass = "Garrora.Data.TSignatureInstance"
                }
            };

            return mappings;
        }

        public override DbDataReader GenerateSourceReader(List<MapBase> mappings, DbConnection sourceConnection, List<string> AdditionalReadFields = null, List<int> IDsToGet = null)
        {
            // The left joins return every CertificateMain row even without matching type, notes,
            // minor works or signature rows, with nulls for the missing columns. The nested
            // parentheses are the form Access requires for several joins in one query.
            var sql = "Select CertificateMain.ID,   CertificateTypes.Description,  CertificateTypes.Prefix,  CertNo,  CertVoid,  Complete,  CertDate,  CompleteDate,  ContractRef, ClientName,  DepartureNotes,  WorkDone,  LocationOfWorkDone,  PostCodeOfWorkDone,  MethodOfProtection,  OvercurrentProtectionBSEN,  ResidualCurrentDeviceBSEN,  OvercurrentProtectionType,  ResidualCurrentDeviceType,  OvercurrentProtectionRating,  ResidualCurrentDeviceLn,  ReferenceMethod,  CSAofLives,  CSAofCPC,  WiringSystemType,  MaxDisconnectionTime,  MaxZs,  MinorElecWorks.CommentsOnInstallation,  MethodOfProtectionADS,  AgreedLimitations,  InspectionsUndertaken,  AdequateEarthing,  AdequateBonding,  CorrectPolarity, CircuitResistanceR1R2, CircuitResistanceR2,  MaxEarthFaultImpedance,  InsulationResistancePP,  InsulationResistancePN,  InsulationResistancePE, InsulationResistanceNE,  InstrumentSerialNos,  RCDOperatingTimeL,  RCDOperatingTime5L,  DeclarationELLATRANo,  MinorElecWorks.DeclarationDate,  DeclarationAmendedDate, DeclarationForBehalfOff,  DeclarationAddress,  DeclarationBranchNo,  DeclarationPostCode,  DeclarationReviewedDate,  NoOfAddionalPages,  PermittedExceptionsAppended,  RiskAssessmentAppended, Notes, Sig1ID, Sig1Name, Sig1Position, Sig5ID, Sig5Name, Sig5Position, TestButtonInt, SysEarthTNCS, SysEarthTNS, SysEarthTT, SysEarthTNC, SysEarthIT From ((((CertificateMain Left Join CertificateTypes On CertificateMain.CertType = CertificateTypes.ID) Left Join AdditionalCertNotes on CertificateMain.ID = AdditionalCertNotes.CertID) Left join MinorElecWorks On CertificateMain.ID = MinorElecWorks.CertID) Left Join SignatureDetails On SignatureDetails.CertID = CertificateMain.ID)";

            // A null or empty list reads every certificate; IDs [3, 7] add " Where
            // CertificateMain.ID in (3,7)".
            if (IDsToGet != null && IDsToGet.Count > 0)
            {
                string result = string.Join(",", IDsToGet.Select(n => n.ToString()).ToArray());
                sql += " Where CertificateMain.ID in (" + result + ")";
            }

            sql = Sql.Format(sql);
            return this.ExecuteReader(sourceConnection, sql);
        }
    }
}
