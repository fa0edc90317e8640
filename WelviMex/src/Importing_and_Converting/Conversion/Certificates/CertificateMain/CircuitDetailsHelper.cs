/*
 * Loads distribution boards and their circuits from the source database into a static cache, then
 * turns the boards of one certificate into GarroraListRow objects, with each board's circuits
 * nested inside its row. GetData must run first. It reads both tables, attaches each circuit list
 * to its board by DistributionBoardID and stores the result in DistributionBoards, which
 * PopulateCircuitDetails then filters by CertID. Both the row definitions and the row values come
 * from reflection over the public properties of DistributionBoardFields and CircuitDetailFields,
 * so those property names become the property names of the output rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using WelviMex.DataConversion;
using Garrora.CertificateBuilder.Core.CertificateCore;
using System.Reflection;

namespace WelviMex.Importing_and_Converting.Conversion.Certificates.CertificateMain
{
    public class CircuitDetailsHelper
    {
        /// <summary>
        /// Shared by all callers for the life of the process. It holds every board with a positive
        /// CertID, not only the boards of one certificate. PopulateCircuitDetails reads it
        /// directly, so it returns an empty list if GetData has not filled it.
        /// </summary>
        static List<DistributionBoardFields> DistributionBoards = new List<DistributionBoardFields>();

        public static List<DistributionBoardFields> GetData(DbConnection sourceConnection, bool forceRefresh = false)
        {
            // The cache counts as filled only when it holds at least one board. A source with no
            // boards is therefore queried again on every call, even without forceRefresh, while
            // forceRefresh always rebuilds the cache from the database.
            if (DistributionBoards != null && DistributionBoards.Count > 0 && !forceRefresh)
                return DistributionBoards;

            List<DistributionBoardFields> dbBoardData = DistributionBoardFields.GetDbBoardDetails(sourceConnection);
            List<CircuitDetailFields> dbCircuitData = CircuitDetailFields.GetAllCircuitDetails(sourceConnection);

            // The cache is cleared only after both queries have returned. If either query fails,
            // the exception reaches the caller and the cache is left as it was.
            DistributionBoards.Clear();

            foreach (DistributionBoardFields distributionBoard in dbBoardData)
            {
                // Circuits are matched to boards only by DistributionBoardID, and CertID is not
                // compared. For example, a board with ID 5 gets every circuit row whose
                // DistributionBoardID is 5, and a board with no matching circuits gets an empty
                // list.
                List<CircuitDetailFields> circuitDetailForDb = dbCircuitData.FindAll(c => c.DistributionBoardID == distributionBoard.ID);

                if(circuitDetailForDb != null)
                    distributionBoard.dtsCircuitDetails = circuitDetailForDb;

                DistributionBoards.Add(distributionBoard);
            }

            // The cache list itself is returned, not a copy, so a later refresh clears and refills
            // the same list a caller already holds.
            return DistributionBoards;
        }

        /// <summary>
        /// Returns one row per cached board whose CertID equals certID, in cache order, and an
        /// empty list for an unknown certID. Each row starts from the board definition and then
        /// receives every board property value by name.
        /// </summary>
        public static List<GarroraListRow> PopulateCircuitDetails(int certID)
        {
            // The board definition is rebuilt on each call from the DistributionBoardFields
            // properties, dtsCircuitDetails included.
            PropertyMap jsonListRowForDB = ProcessJsonListRowDefinitionForDbBoards();

            List<GarroraListRow> dataRows = new List<GarroraListRow>();
            
            foreach (DistributionBoardFields distributionBoardFields in DistributionBoards.FindAll(c => c.CertID == certID))
            {
                GarroraListRow jsonListRow = new GarroraListRow();
                jsonListRow.BuildRowFromParent(jsonListRowForDB);

                foreach (PropertyInfo pi in distributionBoardFields.GetType().GetProperties())
                {
                    // dtsCircuitDetails is singled out by this name string, so renaming the
                    // property means changing this literal too. Every other property is copied as
                    // its raw value.
                    if (pi.Name == "dtsCircuitDetails")
                    {
                        // A board with no circuits gets no dtsCircuitDetails value set here and
                        // keeps whatever BuildRowFromParent gave it.
                        if (distributionBoardFields.dtsCircuitDetails.Count > 0)
                        {
                            // Any exception inside this block is caught and dropped. The board row
                            // is still added to the result, but without its nested circuit rows.
                            try
                            {
                                // The circuit definition is rebuilt for each board that has
                                // circuits, from the CircuitDetailFields properties.
                                var oldBoardListRow = ProcessJsonListRowDefinitionForCircuits(distributionBoardFields);

                                var circuitDetailDataRows = new List<GarroraListRow>();

                                foreach (CircuitDetailFields item in distributionBoardFields.dtsCircuitDetails)
                                {
                                    GarroraListRow jsonListRowCircuitDetail = new GarroraListRow();
                                    jsonListRowCircuitDetail.BuildRowFromParent(oldBoardListRow);

                                    // Every public property of the circuit is copied by name into
                                    // the nested row, including its ID, CertID and
                                    // DistributionBoardID.
                                    foreach (PropertyInfo pinfo in item.GetType().GetProperties())
                                    {
                                        jsonListRowCircuitDetail.SetPropertyValue(pinfo.Name, pinfo.GetValue(item));
                                    }

                                    circuitDetailDataRows.Add(jsonListRowCircuitDetail);
                                }

                                // The list of nested rows, not the raw CircuitDetailFields list,
                                // becomes the board row's dtsCircuitDetails value.
                                jsonListRow.SetPropertyValue(pi.Name, circuitDetailDataRows);
                            }
                            catch (Exception)
                            {
                            }                            
                        }
                    }
                    else
                        jsonListRow.SetPropertyValue(pi.Name, pi.GetValue(distributionBoardFields));
                }

                dataRows.Add(jsonListRow);
            }

            return dataRows;
        }

        /// <summary>
        /// One definition entry per public property of DistributionBoardFields, in the order
        /// reflection returns them. Each entry is typed by
        /// DistributionConversionHelper.GetColumnType from the property's CLR type and given an
        /// empty default.
        /// </summary>
        private static PropertyMap ProcessJsonListRowDefinitionForDbBoards()
        {
            PropertyMap jsonListRowForDbBoards = new PropertyMap();

            foreach (PropertyInfo pi in typeof(DistributionBoardFields).GetProperties())
            {
                jsonListRowForDbBoards.PropertiesValues.Add(GarroraProperty.Create(pi.Name, DistributionConversionHelper.GetColumnType(pi.PropertyType), ""));
            }

            return jsonListRowForDbBoards;
        }

        /// <summary>
        /// Built the same way as the board definition, but over CircuitDetailFields, for the nested
        /// circuit rows.
        /// </summary>
        private static PropertyMap ProcessJsonListRowDefinitionForCircuits(DistributionBoardFields dbBoard)
        {
            PropertyMap jsonListRowForCircuits = new PropertyMap();

            foreach (PropertyInfo pi in typeof(CircuitDetailFields).GetProperties())
            {
                jsonListRowForCircuits.PropertiesValues.Add(GarroraProperty.Create(pi.Name, DistributionConversionHelper.GetColumnType(pi.PropertyType), ""));
            }

            return jsonListRowForCircuits;
        }
    }

    /// <summary>
    /// One row of the DistributionBoards table as mapped by DBHelpers.DataReaderMapToList, plus the
    /// circuit list that GetData attaches. Property names also serve as row property names in
    /// PopulateCircuitDetails, so renaming a property renames the output field.
    /// </summary>
    public class DistributionBoardFields
    {
        public int ID { get; set; }
        public int CertID { get; set; }
        public string CircuitDetailsLocationOfDistributionBoard { get; set; }
        public string CircuitDetailsDistributionBoardDesignation { get; set; }
        public string CircuitDetailsSupplyToDBFrom { get; set; }
        public string CircuitDetailsProtectiveDeviceDistributionCircuitType { get; set; }
        public string CircuitDetailsProtectiveDeviceForDistributionCircuitRating { get; set; }
        public string CircuitDetailsNoPhases { get; set; }
        public string CircuitDetailsNominalVoltage { get; set; }
        public string CircuitDetailsAssociatedRCD { get; set; }
        public string CircuitDetailsRCDNoPoles { get; set; }
        public string CircuitDetailsRCDLn { get; set; }
        public string TestResultsConfirmationSupplyPolarity { get; set; }
        public string TestResultsZs { get; set; }
        public string TestResultsLpf { get; set; }
        public string TestResultsLn { get; set; }
        public string TestResults5ln { get; set; }
        public string TestInstrumentEarthFault { get; set; }
        public string TestInstrumentInsulationResistance { get; set; }
        public string TestInstrumentContinuity { get; set; }
        public string TestInstrumentRCD { get; set; }
        public string TestInstrumentOther1 { get; set; }
        public string TestInstrumentOther2 { get; set; }
        public string TestResultsTestedByName { get; set; }
        public string TestResultsTestedByPosition { get; set; }
        public string TestResultsTestedDate { get; set; }
        public string OtherTypeOfWiring { get; set; }
        public int? OldID { get; set; }
        public double? DisplayIndex { get; set; }
        public string FedFromDBID { get; set; }
        public string FedFromCDID { get; set; }
        public string DistributionGUID { get; set; }
        public string PhaseSequenceConfirmed { get; set; }
        /// <summary>
        /// Not read from the table by GetDbBoardDetails. GetData fills it with this board's
        /// circuits.
        /// </summary>
        public List<CircuitDetailFields> dtsCircuitDetails { get; set; }

        /// <summary>
        /// Loads boards that have a positive CertID. Any error during the query or the mapping
        /// is passed to the caller.
        /// </summary>
        public static List<DistributionBoardFields> GetDbBoardDetails(DbConnection sourceConnection)
        {
            List<DistributionBoardFields> dtsCircuits = new List<DistributionBoardFields>();

            using (DbCommand cmd = sourceConnection.CreateCommand())
            {
                cmd.CommandText = "Select * From DistributionBoards Where CertID > 0";

                cmd.CommandType = CommandType.Text;

                dtsCircuits = DBHelpers.DataReaderMapToList<DistributionBoardFields>(cmd.ExecuteReader());
            }

            return dtsCircuits;
        }
    }

    /// <summary>
    /// One row of the CircuitDetails table. Every public property is copied into the nested circuit
    /// rows, so adding a property here also adds a field to those rows.
    /// </summary>
    public class CircuitDetailFields
    {
        public int ID { get; set; }
        public int CertID { get; set; }
        public int DistributionBoardID { get; set; } 
        public int? TypeCertID { get; set; }
        public string CircuitNumber { get; set; }
        public string CircuitDesignation { get; set; }
        public string CircuitType { get; set; }
        public string TypeOfWiring { get; set; }
        public string ReferenceMethod { get; set; }
        public string NumberOfPointsServed { get; set; }
        public string CircuitConductorsCSALive { get; set; }
        public string CircuitConductorsCSAcpc { get; set; }
        public string MaxDisconnectionTime { get; set; }
        public string OverCurrentDevicesBSEN { get; set; }
        public string OverCurrentDevicesTypeNo { get; set; }
        public string OverCurrentDevicesRating { get; set; }
        public string OverCurrentDevicesCapacity { get; set; }
        public string RCDOperatingCurrent { get; set; }
        public string MaximunZsPermitted { get; set; }
        public string CircuitImpedancesPhase { get; set; }
        public string CircuitImpedancesNeutral { get; set; }
        public string CircuitImpedancescpc { get; set; }
        public string CircuitImpedancesR1R2 { get; set; }
        public string CircuitImpedancesR2 { get; set; }
        public string InsulationResistancePhasePhase { get; set; }
        public string InsulationResistancePhaseNeutral { get; set; }
        public string InsulationResistancePhaseEarth { get; set; }
        public string InsulationResistanceNeutralEarth { get; set; }
        public int? Polarity { get; set; }
        public string MaxMeasuredEarthFaultLoopZs { get; set; }
        public string RCDOperatingTimesAtln { get; set; }
        public string RCDOperatingTimesAt5ln { get; set; }
        public int? DisplayOrder { get; set; }
        public string Voltage { get; set; }
        public int? BSENID { get; set; }
        public int? OldID { get; set; }
        /// <summary>
        /// This is a non-nullable float, unlike the board's double?. A NULL in the source may fail
        /// the mapping, and that failure is passed to the caller.
        /// </summary>
        public float DisplayIndex { get; set; }
        public string MesuredSourceVoltage { get; set; }
        public string MesuredOnLoadVoltage { get; set; }
        public string EquipmentSerialNo { get; set; }
        public string FuleType { get; set; }
        public string NoOfNozzles { get; set; }
        public string Certification { get; set; }
        public string TypeOfExProtection { get; set; }
        public string TypeOfExProtection2 { get; set; }
        public bool? SuitabilityOfApparatus { get; set; }
        public bool? VisualCondition { get; set; }
        public bool? ConditionOfGaskets { get; set; }
        public bool? IntegrityOfConnections { get; set; }
        public bool? IPRatingsOfEnclosures { get; set; }
        public bool? NoCOntactBetweenParts { get; set; }
        public bool? NoUndueNoiseViberation { get; set; }
        public string LowOhmContinuity { get; set; }
        public string NoVisibleDamage { get; set; }
        public string Classification { get; set; }
        public string LeakageCurrent { get; set; }
        public bool? IsRingCircuit { get; set; }
        public bool? TestButtonOperation { get; set; }
        public string DistributionGUID { get; set; }
        public int? OldDistributionBoardID { get; set; }
        public int? ACDC { get; set; }


        /// <summary>
        /// Loads only circuits that have both a positive CertID and a positive DistributionBoardID,
        /// so rows with 0 or less in either column never reach the grouping in GetData. Query and
        /// mapping errors reach the caller.
        /// </summary>
        public static List<CircuitDetailFields> GetAllCircuitDetails(DbConnection sourceConnection)
        {
            List<CircuitDetailFields> dtsCircuits = new List<CircuitDetailFields>();

            // Get Circuit Detail List;
            using (DbCommand cmd = sourceConnection.CreateCommand())
            {
                cmd.CommandText = "Select * From CircuitDetails Where CertID > 0 and DistributionBoardID > 0";

                cmd.CommandType = CommandType.Text;

                using (DbDataReader dr = cmd.ExecuteReader())
                    dtsCircuits = DBHelpers.DataReaderMapToList<CircuitDetailFields>(dr);
            }

            return dtsCircuits;
        }
    }
}
