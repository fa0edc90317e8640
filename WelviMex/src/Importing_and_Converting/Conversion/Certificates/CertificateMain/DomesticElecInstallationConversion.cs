/*
 * Converts certificate rows from an older database into records in a newer one, where most
 * certificate detail travels as a serialized PropertyMap instead of separate columns.
 * ConvertSpecificData drives each source row: GenerateSourceReader selects the joined certificate
 * rows, and InsertRow creates the destination record. PopulateCert then builds a PropertyMap from
 * GetJsonMap's plain fields, the per-row mappings of BuildDynamicMappingsJSONSpecific, circuit
 * details and schedule-of-items outcomes, and UpdateRow is called with the new ID. The map is kept
 * in the DataMap field, which the CertificateJson mapping in BuildDynamicMappings serializes
 * whenever that mapping is evaluated. Signature and schedule lookups read through the static
 * ConversionBase.SourceConnection, not through the connection argument.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using WelviMex.Importing_and_Converting.Conversion.Signatures;
using WelviMex.Importing_and_Converting.Conversion.Text_Fields;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace WelviMex.Importing_and_Converting.Conversion.Certificates.CertificateMain
{
    /// <summary>
    /// Converter for the domestic electrical installation certificate. It joins CertificateMain
    /// with its type, notes, installation, signature and vehicle tables, and folds those columns
    /// plus the derived flags into one certificate data map per row.
    /// </summary>
    public class DomesticElecInstallationConversion : CertificateMainBase
    {
        /// <summary>
        /// Raised once per source row after that row's update, so subscribers see progress while
        /// the loop is still running.
        /// </summary>
        public override event DataImportedHandler DataImported;
        public DomesticElecInstallationConversion() : base()
        {
        }

        /// <summary>
        /// These assignments go through the ConversionBase type name, so they set static
        /// connections shared by every conversion that reads them, including the signature and
        /// schedule lookups in this class.
        /// </summary>
        public DomesticElecInstallationConversion(IConnectionSpec source, IConnectionSpec destination)
        {
            Garrora.Data.ConversionBase.SourceConnection = source;
            Garrora.Data.ConversionBase.DestinationConnection = destination;
        }

        /// <summary>
        /// Holds the PropertyMap of the row currently being converted. ConvertSpecificData
        /// overwrites it on every row, and the CertificateJson lambda in BuildDynamicMappings reads
        /// the field at call time, so whatever serializes it sees the latest row's data.
        /// </summary>
        public PropertyMap DataMap;

        //Have to override data conversion as we need to create the JSON object that will hold all the cert data.
        public override void ConvertSpecificData(System.Data.Common.DbConnection destinationConnection, System.Data.Common.DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            // Counts rows read so far. It feeds the progress event and counts every row read.
            int InsertedRows = 0;
            var DataDict = new Dictionary<int, IDGroupingItemBase>();
            // The dictionary is registered under this key before any row is read, so InsertRow can
            // record old-to-new ID groupings in it and later steps can look up the new ID by the
            // old one.
            conversionLookupDictionary["CERTMAIN->CertificateData"] = DataDict;

            // The reader map is the base class's specific fields plus the JSON fields, so the
            // reader has every column that either stage needs.
            List<Garrora.Data.MapBase> map = GetSpecificMap();
            map.AddRange(GetJsonMap());

            using (var reader = GenerateSourceReader(map, sourceConnection, null, IDsToGet))
            {
                while (reader.Read())
                {
                    InsertedRows++;
                    // A DBNull or non-int ID yields null from the as-cast and falls back to 0.
                    var OldID = reader["ID"] as int? ?? default(int);

                    // This must run before the next lookups, because they index the lookup
                    // dictionary by OldID and expect InsertRow to have added an entry for it.
                    // Without that entry the indexer finds no key and the row fails.
                    InsertRow(reader, conversionLookupDictionary["CERTMAIN->CertificateData"], destinationConnection);

                    //These don't get set automatically in the Sql CMD as need to be build from JSON
                    List<Garrora.Data.MapBase> NewMap = GetJsonMap();
                    NewMap.AddRange(BuildDynamicMappingsJSONSpecific(OldID, conversionLookupDictionary["CERTMAIN->CertificateData"][OldID].ID));

                    // The result is stored in the field before UpdateRow so that the
                    // CertificateJson mapping serializes this row's map and not the previous
                    // row's.
                    DataMap = PopulateCert(reader, NewMap, ConversionBase.SourceConnection, OldID);

                    UpdateRow(reader, destinationConnection, conversionLookupDictionary["CERTMAIN->CertificateData"][OldID].ID, false);
                    // The progress event reports rows processed so far against the size of the
                    // requested ID list, or against the rows read so far when no list is given.
                    if (this.DataImported != null)
                    {
                        DataImported(typeof(DomesticElecInstallationConversion), InsertedRows, IDsToGet != null ? IDsToGet.Count : InsertedRows);
                    }
                }
            }
        }

        /// <summary>
        /// This is the main reader generation method. Uses Sql class to inline build a custom Sql command
        /// </summary>
        /// <param name="mappings">Data Map</param>
        /// <param name="sourceConnection">source source connection</param>
        /// <param name="AdditionalReadFields">Additional fields that do not appear in the map array but need to be selected</param>
        /// <param name="IDsToGet">certificates whose id is in this list are generated.</param>
        public override System.Data.Common.DbDataReader GenerateSourceReader(List<MapBase> mappings, DbConnection sourceConnection, List<string> AdditionalReadFields = null, List<int> IDsToGet = null)
        {
            // Every table after CertificateMain is left-joined, so a certificate with no
            // installation, signature or vehicle row is still read, with those columns returned as
            // DBNull. The flag mappings below turn DBNull into their default values.
            string query = @"Select CertificateMain.ID,
                   CertificateTypes.Description,
                   CertificateTypes.Prefix, CertNo, Complete, CertVoid, CertDate, LocationOfWorkDone, WorkDone, InAccordanceWithBS7671, InAccordanceAmendedDate, DepartureDetails, DesignNameDate, SupervisorNameDate, ClientName, Address, ClientPostCode, PostCodeOfWorkDone, InstallationIsNew1, InstallationIsAnAddition1, InstallationIsAnAlteration1, sig1Name, sig2Name, RelevantRiskAssessmentAttached, Sig2ID, Sig1ID, NextInspection, CommentsOnInstallation, ScheduleOfAdditionlRecords, SubContractorTradingTitle, SubContractorAddress, SubContractorsELLATRANo, SubContractorsELLATRABranchNo, SubContractorsPostCode, SubContractorsTelNo, SupplyConductorsOther, SupplyNominalVoltageU1, SupplyNominalFrequency, SupplyNominalEarthLoopImpedance, SupplyNominalVoltageU2, SupplyNominalFaultCurrent1Phase, SupplyNominalFaultCurrent3Phase, SupplyBSEN, SupplyType, SupplyShortCircuitCapacity, SupplyNominalCurrentRating, OriginElectrodeType, OriginElectrodeResistance, OriginElectrodeLocation, OriginElectrodeMethodMeasurement, OriginMaxDemand, OriginNoSmokeAlarms, OriginMeasuredZe, OriginMainSwitchNoPoles, OriginMainSwitchType, OriginMainSwitchConductorCSA, OriginMainSwitchCurrentRating, OriginMainSwitchRCDCurrent, OriginMainSwitchVoltageRating, OriginMainSwitchRCDTime, OriginEarthConductorCSA, OriginBondingConductorCSA, OriginBondingConductorLocation, SupplyConductors1Phase2Wire, SupplyConductors3Phase3Wire, SupplyConductors3Phase4Wire, SupplyConductors1Phase3Wire, SupplyTNS, SupplyTNCS, SupplyTT, OriginEarthConductorContityCheck, OriginBondingConductorWaterService, OriginBondingConductorOilService, OriginBondingConductorGasService, OriginBondingConductorStructuralSteel, OriginBondingConductorOther, OriginProtectiveMeasures, OriginEarthDistributorsFacilty, OriginEarthElectrode, SupplyNumberOfSources, OriginBondingConductorContityCheck, OriginEarthConductorMaterial, OriginBondingConductorMaterial, OriginMainSwitchConductorMaterial, ConfirmationSupplyPolarity, RatedTimeDelay, OriginBondingOtherSpecify, sig3Name, Sig3ID, TestInstrumentsEarthFaultImpedance,
                   TestInstrumentsRCD,
                   TestInstrumentsInsulationResistance,
                   TestInstrumentsEarthElectrodeResistance,
                   TestInstrumentsMultiFunctional,
                   TestInstrumentsContinuity,
                   TestInstrumentsEarthFaultImpedance,
                   TestInstrumentsRCD,
                   TestInstrumentsInsulationResistance,
                   TestInstrumentsEarthElectrodeResistance,
                   TestInstrumentsMultiFunctional, Notes, TypeOfInstallation, VehicleType, VehicleYearOfManufacture, VehicleModel, VehicleRegistrationNumber, VIN, HookUpConnection, SupplyCableLength, SupplyCableIz, SupplyCableCSA, SupplyCableR1R2cs, SupplyCableR1R2fc, SystemTypeTT, SystemTypeTNS, TTType, TTElectrodeResistance, TTLocation, TTMethodMeasurement, TNSMaxZ, TNSMaxFaultCurrent, TNSMaxDemandLoad, EarthConductorCSA, EarthConductorMaterial, ChasisConductorCSA, NoOfAddionalPages, ChasisConductorMaterial, NoOfAddionalPages, WaterConductorCSA, WaterConductorMaterial, GasConductorCSA, GasConductorMaterial, TransportableUnitModel, TransportableUnitMaxZs, TransportableUnitMaxFaultCurrent, TransportableUnitMaxLoad, SupplyU, SupplyUo, SupplyMaxPermittedLoad, TransportableUnitDescription, SIILeisure1, SIILeisure2, SIILeisure3, SIILeisure4, SIILeisure5,
                   SIIHighway1,
                   SIIHighway2,
                   SIIHighway3,
                   SIIHighway4,
                   SIIHighway5,
                   SIIHighway7,
                   SIIHighway6, MaximumDemandLoadUnits, EarthConductorContinuityVerified, GasConductorContinuityVerified, WaterConductorContinuityVerified, ChasisConductorContinuityVerified
              From ((((CertificateMain
              Left Join CertificateTypes On CertificateMain.CertType = CertificateTypes.ID )
              Left Join AdditionalCertNotes on CertificateMain.ID = AdditionalCertNotes.CertID)
              Left join DomesticElecInstallation 
                    On CertificateMain.ID = DomesticElecInstallation.CertID )
              Left Join SignatureDetails On SignatureDetails.CertID = CertificateMain.ID)
              Left Join VehicleDetails On VehicleDetails.CertID = CertificateMain.ID";
            // A null or empty list adds no filter, so all certificates are read. For example, IDs
            // [3, 7] append " Where CertificateMain.ID in (3,7)".
            if (IDsToGet != null && IDsToGet.Count > 0)
            {
                // The IDs are integers formatted straight into the IN list, so no quoting or
                // parameters are involved.
                string ID_csv = string.Join(",", IDsToGet.Select(n => n.ToString()).ToArray());
                query += " Where CertificateMain.ID in (" + ID_csv + ")";
            }

            query = Garrora.Data.Sql.Format(query);

            return ExecuteReader(sourceConnection, query);
        }

        //Sets the Json data directly into the output cert given its data map
        public override PropertyMap PopulateCert(DbDataReader reader, List<MapBase> map, IConnectionSpec source, int oldID)
        {
            // The local DataMap hides the field. The caller stores the returned map in the field.
            PropertyMap DataMap = base.PopulateCert(reader, map, source, oldID);

            //For each row will attempt to create all the potential job details
            List<GarroraProperty> DistBoards = CircuitDetailsHelper.PopulateCircuitDetails(oldID);
            // All distribution boards are nested under one "DistributionBoards" property, not
            // spread as separate top-level properties.
            DataMap.PropertiesValues.Add(new GarroraProperty("DistributionBoards", DistBoards));

            // Schedule-of-items outcomes are added as top-level properties, after the board list.
            DataMap.PropertiesValues.AddRange(PopulateScheduleOfItems(oldID));

            return DataMap;
        }

        /// <summary>
        /// Returns one property per schedule item of the source certificate, named by the item key
        /// and holding only its Outcome. A certificate with no items gives an empty list.
        /// </summary>
        internal List<GarroraProperty> PopulateScheduleOfItems(int orignalCertID)
        {
            List<GarroraProperty> Props = new List<GarroraProperty>();

            // Sorting by key makes the properties come out in key order, whatever order the helper
            // returns them in.
            foreach(KeyValuePair<string, ScheduleOfItemValues> Value in ScheduleOfItemsHelper.GetValuesForCert(orignalCertID, Garrora.Data.ConversionBase.SourceConnection, false).OrderBy(d => d.Key))
            {
                Props.Add(new GarroraProperty(Value.Key, Value.Value.Outcome));
            }

            return Props;
        }
        /// <summary>
        /// Adds the certificate JSON and schema columns in front of the base class's dynamic
        /// mappings for the destination row.
        /// </summary>
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> JsonCreatorMap = new List<MapBase>
            {
                new DynamicFieldMapping(s => PropertyMap.SerializeMap(this.DataMap), String.Empty, "CertificateJson",true,false)
            };

            List<MapBase> SchemaMapping = new List<MapBase>
            {
                //Schema references
                new DynamicFieldMapping(s =>
                {

                    // An unknown prefix leaves an empty schema GUID instead of throwing.
                    string SchemaRef = "";
                    if(Schemas.ContainsKey(s.ToString()))
                    {
                        SchemaRef = Schemas[s.ToString()].SchemaGUID;
                    }
                    return SchemaRef; }, "Prefix", "SchemaGUID",false,false),
                new DynamicFieldMapping(s =>
                {

                    // Uses the same Prefix lookup as the schema GUID. An unknown prefix gives an
                    // empty base colour.
                    string BaseColour = "";
                    if(Schemas.ContainsKey(s.ToString()))
                    {
                        BaseColour = Schemas[s.ToString()].BaseColourRef;
                    }
                    return BaseColour; }, "Prefix", "BaseColourHex",false,false)
            };

            JsonCreatorMap.AddRange(SchemaMapping);
            JsonCreatorMap.AddRange(base.BuildDynamicMappings(oldID));
            return JsonCreatorMap;
        }

        /// <summary>
        /// Builds per-row mappings that need both the old and the new certificate ID: three
        /// signature copies and the installation, vehicle and continuity values derived from coded
        /// integers.
        /// </summary>
        public List<MapBase> BuildDynamicMappingsJSONSpecific(int oldCertID, int newCertID)
        {
            List<MapBase> JSONMaps = new List<MapBase>
            {
                //Signatures
                new DynamicFieldMapping(s =>
                {
                    // 0 is returned when there is no ID, no preloaded signature details for the
                    // certificate, or no old signature data. Otherwise the new signature's ID is
                    // returned.
                    int NewSigID = 0;
                    if (s != null)
                    {
                        // The source value is the certificate's ID column, matched against the
                        // preloaded signature details rather than queried per row.
                        CertificateSignatureDetails SigDetails = CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);

                        if (SigDetails != null)
                        {
                            // This mapping copies signature slot 1 using the Sig1 ID and name. The
                            // next two mappings repeat the same steps for slots 3 and 2.
                            CertificateSignatures SigData = CertificateSignatures.GetOldSignatureData(SigDetails.Sig1ID, SigDetails.Sig1Name, Garrora.Data.ConversionBase.SourceConnection);

                            if (SigData != null)
                            {
                                // The new signature is created while the mapping is evaluated,
                                // under both certificate IDs. Each evaluation creates one
                                // signature.
                                NewSigID = CertificateMainBase.CreateSignature(oldCertID, newCertID, SigData);
                            }
                        }

                    }
                    return NewSigID;
                }, "ID", "Sig1ID",true,true, typeof(TSignatureInstance).FullName),
                new DynamicFieldMapping(s =>
                {
                    int NewSigID = 0;
                    if (s != null)
                    {
                        CertificateSignatureDetails SigDetails = CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);

                        if (SigDetails != null)
                        {
                            CertificateSignatures SigData = CertificateSignatures.GetOldSignatureData(SigDetails.Sig3ID, SigDetails.Sig3Name, Garrora.Data.ConversionBase.SourceConnection);

                            if (SigData != null)
                            {
                                NewSigID = CertificateMainBase.CreateSignature(oldCertID, newCertID, SigData);
                            }
                        }                                              

                    }
                    return NewSigID;
                }, "ID", "Sig3ID",true,true, typeof(TSignatureInstance).FullName),
                 new DynamicFieldMapping(s =>
                {
                    int NewSigID = 0;
                    if (s != null)
                    {
                        CertificateSignatureDetails SigDetails = CertificateSignatureDetails.preloadedSignatures.Find(d => d.CerTID == (int)s);

                        if (SigDetails != null)
                        {                           
                            CertificateSignatures SigData = CertificateSignatures.GetOldSignatureData(SigDetails.Sig2ID, SigDetails.Sig2Name, Garrora.Data.ConversionBase.SourceConnection);

                            if (SigData != null)
                            {
                                NewSigID = CertificateMainBase.CreateSignature(oldCertID, newCertID, SigData);
                            }
                        }                                               
                    }
                    return NewSigID;
                }, "ID", "Sig2ID",true,true, typeof(TSignatureInstance).FullName),
                  new DynamicFieldMapping(s =>
                  {
                       // DBNull becomes -1, which falls into the DomesticDwelling case below. Any
                       // other value must be a boxed int for the unboxing cast to succeed.
                       int newVal = -1;

                       if(s.GetType() != typeof(DBNull)) 
                           newVal = (int)s;

                       bool IsValid = false;
                       // DomesticDwelling is the catch-all for codes outside 1 to 4: null (-1), 0
                       // and 5 or more all give true. Codes 1, 2, 3 and 4 set HighwayInstallation,
                       // LeisureAccomodationVehicle, ModularDwelling and TansportableUnit in the
                       // next four mappings. For any input, exactly one of these five flags is
                       // true.
                       if(newVal > 4 || newVal <= 0)
                       {
                            IsValid = true;
                       }
                       return IsValid;
                  }, "TypeOfInstallation", "DomesticDwelling"),
                   new DynamicFieldMapping(s =>
                  {
                       int newVal = -1;

                       if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;
                
                       bool IsValid = false;
                       // Code 1 sets HighwayInstallation.
                       if(newVal == 1)
                       {
                            IsValid = true;
                       }
                       return IsValid;
                  }, "TypeOfInstallation", "HighwayInstallation"),
                    new DynamicFieldMapping(s =>
                  {
                       int newVal = -1;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                       bool IsValid = false;
                       // Code 2 sets LeisureAccomodationVehicle.
                       if(newVal == 2)
                       {
                            IsValid = true;
                       }
                       return IsValid;
                  }, "TypeOfInstallation", "LeisureAccomodationVehicle"),
                     new DynamicFieldMapping(s =>
                  {
                       int newVal = -1;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                       bool IsValid = false;
                       // Code 3 sets ModularDwelling.
                       if(newVal == 3)
                       {
                            IsValid = true;
                       }
                       return IsValid;
                  }, "TypeOfInstallation", "ModularDwelling"),
                   new DynamicFieldMapping(s =>
                  {
                       int newVal = -1;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                       bool IsValid = false;
                       // Code 4 sets TansportableUnit.
                       if(newVal == 4)
                       {
                            IsValid = true;
                       }
                       return IsValid;
                  }, "TypeOfInstallation", "TansportableUnit"),
                    //Vehicle
                    new DynamicFieldMapping(s =>
                  {
                       // DBNull becomes -1 here, so a missing vehicle type leaves Touring, Static
                       // and Motorhome all false.
                       int newVal = -1;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                       bool IsValid = false;
                       if(newVal == 0)
                       {
                            IsValid = true;
                       }
                       return IsValid;
                  }, "VehicleType", "Touring"),
                   new DynamicFieldMapping(s =>
                  {
                       int newVal = -1;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                       bool IsValid = false;
                       if(newVal == 1)
                       {
                            IsValid = true;
                       }
                       return IsValid;
                  }, "VehicleType", "Static"),
                     new DynamicFieldMapping(s =>
                  {
                       int newVal = -1;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                       bool IsValid = false;
                       if(newVal == 2)
                       {
                            IsValid = true;
                       }
                       return IsValid;
                  }, "VehicleType", "Motorhome"),


                  //The above tests: JSON vehicle type values:
                  //"Touring": 0
                  //"Static": 1
                  //"Motorhome": 2



                   new DynamicFieldMapping(s =>
                   {

                        // For the continuity mappings, DBNull becomes 0, which the converter
                        // leaves at 0.
                        int newVal = 0;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                        // The value is passed through ContinuityVerifiedConverter. The earth,
                        // chassis, water and gas mappings each take their value from the column of
                        // the same name.
                        return ContinuityVerifiedConverter( newVal);
                   }, "EarthConductorContinuityVerified", "EarthConductorContinuityVerified"),
                   new DynamicFieldMapping(s =>
                   {

                        int newVal = 0;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                        return ContinuityVerifiedConverter( newVal);
                   }, "ChasisConductorContinuityVerified", "ChasisConductorContinuityVerified"),
                     new DynamicFieldMapping(s =>
                   {

                        int newVal = 0;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                        return ContinuityVerifiedConverter( newVal);
                   }, "WaterConductorContinuityVerified", "WaterConductorContinuityVerified"),
                    new DynamicFieldMapping(s =>
                   {

                        int newVal = 0;

                        if(s.GetType() != typeof(DBNull))
                            newVal = (int)s;

                        return ContinuityVerifiedConverter( newVal);
                   }, "GasConductorContinuityVerified", "GasConductorContinuityVerified")
            };

            return JSONMaps;
        }

        //Converts between the 2 version of db
        private int ContinuityVerifiedConverter(int oldValue)
        {
            int ConV = 0;

            if(oldValue == 4)
            {
                ConV = 2;
            }
            else if(oldValue != 0)
            {
                ConV = 1;
            }

            return ConV;
        }

        /// <summary>
        /// Adds nothing of its own and returns the base class's field list unchanged.
        /// </summary>
        public override List<MapBase> GetSpecificMap()
        {
            return base.GetSpecificMap();
        }

        /// <summary>
        /// Lists the source columns copied directly into the certificate data. The three
        /// InstallationIsNew/Addition/Alteration fields are marked as bool, and the rest use the
        /// mapping's default. Each name must be a column selected in GenerateSourceReader's query.
        /// </summary>
        public override List<MapBase> GetJsonMap()
        {
            List<MapBase> FieldMapping = new List<MapBase>
            {
                new FieldMapping("LocationOfWorkDone"),
                new FieldMapping("WorkDone"),
                new FieldMapping("InAccordanceWithBS7671"),
                new FieldMapping("InAccordanceAmendedDate"),
                new FieldMapping("DepartureDetails"),
                new FieldMapping("DesignNameDate"),
                new FieldMapping("SupervisorNameDate"),
                new FieldMapping("ClientName"),
                new FieldMapping("Address"),
                new FieldMapping("ClientPostCode"),
                new FieldMapping("PostCodeOfWorkDone"),
                new FieldMapping("InstallationIsNew1",typeof(bool)),
                new FieldMapping("InstallationIsAnAddition1",typeof(bool)),
                new FieldMapping("InstallationIsAnAlteration1",typeof(bool)),
                new FieldMapping("sig1Name"),
                new FieldMapping("sig2Name"),
                new FieldMapping("RelevantRiskAssessmentAttached"),
                new FieldMapping("NextInspection"),
                new FieldMapping("CommentsOnInstallation"),
                new FieldMapping("ScheduleOfAdditionlRecords"),
                new FieldMapping("SubContractorTradingTitle"),
                new FieldMapping("SubContractorAddress"),
                new FieldMapping("SubContractorsELLATRANo"),
                new FieldMapping("SubContractorsELLATRABranchNo"),
                new FieldMapping("SubContractorsPostCode"),
                new FieldMapping("SubContractorsTelNo"),
                new FieldMapping("SupplyConductorsOther"),
                new FieldMapping("SupplyNominalVoltageU1"),
                new FieldMapping("SupplyNominalFrequency"),
                new FieldMapping("SupplyNominalEarthLoopImpedance"),
                new FieldMapping("SupplyNominalVoltageU2"),
                new FieldMapping("SupplyNominalFaultCurrent1Phase"),
                new FieldMapping("SupplyNominalFaultCurrent3Phase"),
                new FieldMapping("SupplyBSEN"),
                new FieldMapping("SupplyType"),
                new FieldMapping("SupplyShortCircuitCapacity"),
                new FieldMapping("SupplyNominalCurrentRating"),
                new FieldMapping("OriginElectrodeType"),
                new FieldMapping("OriginElectrodeResistance"),
                new FieldMapping("OriginElectrodeLocation"),
                new FieldMapping("OriginElectrodeMethodMeasurement"),
                new FieldMapping("OriginMaxDemand"),
                new FieldMapping("OriginNoSmokeAlarms"),
                new FieldMapping("OriginMeasuredZe"),
                new FieldMapping("OriginMainSwitchNoPoles"),
                new FieldMapping("OriginMainSwitchType"),
                new FieldMapping("OriginMainSwitchConductorCSA"),
                new FieldMapping("OriginMainSwitchCurrentRating"),
                new FieldMapping("OriginMainSwitchRCDCurrent"),
                new FieldMapping("OriginMainSwitchVoltageRating"),
                new FieldMapping("OriginMainSwitchRCDTime"),
                new FieldMapping("OriginEarthConductorCSA"),
                new FieldMapping("OriginBondingConductorCSA"),
                new FieldMapping("OriginBondingConductorLocation"),
                new FieldMapping("SupplyConductors1Phase2Wire"),
                new FieldMapping("SupplyConductors3Phase3Wire"),
                new FieldMapping("SupplyConductors3Phase4Wire"),
                new FieldMapping("SupplyConductors1Phase3Wire"),
                new FieldMapping("SupplyTNS"),
                new FieldMapping("SupplyTNCS"),
                new FieldMapping("SupplyTT"),
                new FieldMapping("OriginEarthConductorContityCheck"),
                new FieldMapping("OriginBondingConductorWaterService"),
                new FieldMapping("OriginBondingConductorOilService"),
                new FieldMapping("OriginBondingConductorGasService"),
                new FieldMapping("OriginBondingConductorStructuralSteel"),
                new FieldMapping("OriginBondingConductorOther"),
                new FieldMapping("OriginProtectiveMeasures"),
                new FieldMapping("OriginEarthDistributorsFacilty"),
                new FieldMapping("OriginEarthElectrode"),
                new FieldMapping("SupplyNumberOfSources"),
                new FieldMapping("OriginBondingConductorContityCheck"),
                new FieldMapping("OriginEarthConductorMaterial"),
                new FieldMapping("OriginBondingConductorMaterial"),
                new FieldMapping("OriginMainSwitchConductorMaterial"),
                new FieldMapping("VehicleYearOfManufacture"),
                new FieldMapping("ConfirmationSupplyPolarity"),
                new FieldMapping("RatedTimeDelay"),
                new FieldMapping("OriginBondingOtherSpecify"),
                new FieldMapping("sig3Name"),
                new FieldMapping("TestInstrumentsContinuity"),
                new FieldMapping("TestInstrumentsEarthFaultImpedance"),
                new FieldMapping("TestInstrumentsRCD"),
                new FieldMapping("TestInstrumentsInsulationResistance"),
                new FieldMapping("TestInstrumentsEarthElectrodeResistance"),
                new FieldMapping("TestInstrumentsMultiFunctional"),
                new FieldMapping("TestInstrumentsContinuity"),
                new FieldMapping("TestInstrumentsEarthFaultImpedance"),
                new FieldMapping("TestInstrumentsRCD"),
                new FieldMapping("TestInstrumentsInsulationResistance"),
                new FieldMapping("TestInstrumentsEarthElectrodeResistance"),
                new FieldMapping("TestInstrumentsMultiFunctional"),
                new FieldMapping("Notes")
            };


            // These columns come from the vehicle-details join and the statement-of-inspection
            // columns, so they are empty for certificates without those rows.
            FieldMapping.AddRange(new List<MapBase>()
            {
                //Vehicle Details
                new FieldMapping("VehicleModel"),
                new FieldMapping("VehicleRegistrationNumber"),
                new FieldMapping("VIN"),
                new FieldMapping("HookUpConnection"),
                new FieldMapping("SupplyCableLength"),
                new FieldMapping("SupplyCableIz"),
                new FieldMapping("SupplyCableCSA"),
                new FieldMapping("SupplyCableR1R2cs"),
                new FieldMapping("SupplyCableR1R2fc"),
                new FieldMapping("SystemTypeTT"),
                new FieldMapping("SystemTypeTNS"),
                new FieldMapping("TTType"),
                new FieldMapping("TTElectrodeResistance"),
                new FieldMapping("TTLocation"),
                new FieldMapping("TTMethodMeasurement"),

                new FieldMapping("TNSMaxZ"),
                new FieldMapping("TNSMaxFaultCurrent"),
                new FieldMapping("TNSMaxDemandLoad"),
                new FieldMapping("EarthConductorCSA"),
                new FieldMapping("EarthConductorMaterial"),
                new FieldMapping("ChasisConductorCSA"),
                new FieldMapping("NoOfAddionalPages"),
                new FieldMapping("ChasisConductorMaterial"),
                new FieldMapping("NoOfAddionalPages"),
                new FieldMapping("WaterConductorCSA"),
                new FieldMapping("WaterConductorMaterial"),
                new FieldMapping("GasConductorCSA"),
                new FieldMapping("GasConductorMaterial"),
                new FieldMapping("TransportableUnitModel"),
                new FieldMapping("TransportableUnitMaxZs"),
                new FieldMapping("TransportableUnitMaxFaultCurrent"),
                new FieldMapping("TransportableUnitMaxLoad"),
                new FieldMapping("SupplyU"),
                new FieldMapping("SupplyUo"),
                new FieldMapping("SupplyMaxPermittedLoad"),
                new FieldMapping("TransportableUnitDescription"),
                new FieldMapping("MaximumDemandLoadUnits"),
                //Statament of Inspection
                new FieldMapping("SIILeisure1"),
                new FieldMapping("SIILeisure2"),
                new FieldMapping("SIILeisure3"),
                new FieldMapping("SIILeisure4"),
                new FieldMapping("SIILeisure5"),
                new FieldMapping("SIIHighway1"),
                new FieldMapping("SIIHighway2"),
                new FieldMapping("SIIHighway3"),
                new FieldMapping("SIIHighway4"),
                new FieldMapping("SIIHighway5"),
                new FieldMapping("SIIHighway6"),
                new FieldMapping("SIIHighway7")
            });

            // A new list is returned on every call, so callers may add to it without affecting
            // other calls.
            return FieldMapping;
        }
    }
}
