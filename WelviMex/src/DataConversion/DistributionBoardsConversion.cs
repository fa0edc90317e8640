/*
 * Copies distribution-board library rows into AuxiliaryData. For each row read,
 * ConvertSpecificData builds a new PropertyMap holding a DistributionBoards property made through
 * GetJsonMap, stores it in DataMap, then calls ProcessRow with the lookup registered under its
 * key. BuildDynamicMappings adds two mappings. Data serializes whatever DataMap holds when it
 * runs. Description uses the board location unless OnGetOverrideData gives a value for the old ID.
 * DataImported is raised after each row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;


namespace WelviMex.DataConversion
{
    public class DistributionBoardsConversion: ConversionBase
    {
        /// <summary>
        /// ConvertSpecificData replaces this for each row and the Data mapping reads it, so it is
        /// the state the two share; it stays null until the first row is read.
        /// </summary>
        PropertyMap DataMap;

        public override string SourceTable => "DistributionBoardLibrary";

        public override string DestinationTable => "AuxiliaryData";

        public override event DataImportedHandler DataImported;
        public DistributionBoardsConversion()
        {

        }

        public DistributionBoardsConversion(IConnectionSpec source, IConnectionSpec destination)
        {
            SourceConnection = source;
            DestinationConnection = destination;
        }

        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            var list = base.BuildDynamicMappings(oldID);
            // A null DataMap gives an empty string instead of a serialized map.
            list.Add(new DynamicFieldMapping(
                s => (DataMap == null) ? "" : PropertyMap.SerializeMap(DataMap),
                string.Empty,
                "Data"));

            // When OnGetOverrideData is set, its value for oldID, turned to a string, replaces the
            // location column's text. Otherwise the column value is used as it is.
            list.Add(new DynamicFieldMapping(s =>
                {
                    var toReturn = s.ToString();

                    if (OnGetOverrideData != null)
                        toReturn = OnGetOverrideData(oldID).ToString();

                    return toReturn;
                },"CircuitDetailsLocationOfDistributionBoard","Description"));
            return list;
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            var processedCount = 0;
            var lookup = new Dictionary<int, IDGroupingItemBase>();
            // A new dictionary is stored under this key on every call, so entries left by an
            // earlier call are replaced.
            conversionLookupDictionary["DistributionBoards->AuciliaryData"] = lookup;

            var map = GetSpecificMap();

            // These eight columns feed GetJsonMap but appear in neither GetSpecificMap nor the
            // dynamic mappings, so they are named separately for GenerateSourceReader.
            var overrideFieldNames = new List<string>
            {
                "CircuitDetailsSupplyToDBFrom",
                "CircuitDetailsProtectiveDeviceDistributionCircuitType",
                "CircuitDetailsProtectiveDeviceForDistributionCircuitRating",
                "CircuitDetailsNoPhases",
                "CircuitDetailsNominalVoltage",
                "CircuitDetailsAssociatedRCD",
                "CircuitDetailsRCDNoPoles",
                "CircuitDetailsRCDLn"
            };

            var sourceReader = GenerateSourceReader(map, sourceConnection, overrideFieldNames, IDsToGet);
            try
            {
                while (sourceReader.Read())
                {
                    processedCount++;
                    // Build JSON
                    DataMap = new PropertyMap();
                    // Passes eCircuitType.Library, the value that points CircuitDetailsConversion
                    // at CircuitDetailsLibrary and DistBoardID.
                    var masterProperty = new GarroraProperty("DistributionBoards", DistributionConversionHelper.PopulateDistributionProperties(sourceReader, this.GetJsonMap(), SourceConnection, CircuitDetailsConversion.eCircuitType.Library));
                    DataMap.PropertiesValues.Add(masterProperty);

                    // Process Row
                    base.ProcessRow(sourceReader, conversionLookupDictionary["DistributionBoards->AuciliaryData"],
                        destinationConnection, false);


                    // Notify progress
                    if (DataImported != null)
                    {
                        // When IDsToGet is null the total is not known, so the count so far is
                        // reported as the total.
                        DataImported(typeof(DistributionBoardsConversion), processedCount, IDsToGet?.Count ?? processedCount);
                    }
                }
            }
            finally
            {
                // Close and Dispose sit in finally so the reader is released even when a row
                // throws.
                sourceReader.Close();
                sourceReader.Dispose();
            }
        }

        /// <summary>
        /// Only four destination columns come from this map, and V3Table and DataType are the same
        /// constants for every row. The board's details reach the destination through the Data
        /// dynamic mapping.
        /// </summary>
        public override List<MapBase> GetSpecificMap()
        {
            return new List<MapBase>
            {
                new FieldMapping("ID","V3ID"),
                new LiteralFieldMapping("NICDistribution","V3Table"),
                new LiteralFieldMapping(1,"DataType"),
                new FieldMapping("CircuitDetailsDistributionBoardDesignation", "ShortCode")
            };
        }

        /// <summary>
        /// Used only to build the DistributionBoards property that goes into DataMap, never for
        /// destination columns. ID is carried so the entry can be tracked.
        /// </summary>
        public List<MapBase> GetJsonMap()
        {
            return new List<MapBase>
            {
                new FieldMapping("ID", "ID"),                                          // For internal tracker
                new FieldMapping("CircuitDetailsLocationOfDistributionBoard","Location"),
                new FieldMapping("CircuitDetailsDistributionBoardDesignation", "Designation"),
                new FieldMapping("CircuitDetailsSupplyToDBFrom", "SupplyToDB"),

                new FieldMapping("CircuitDetailsProtectiveDeviceDistributionCircuitType", "TypeBSEN"),

                new FieldMapping("CircuitDetailsProtectiveDeviceForDistributionCircuitRating", "Rating"),

                new FieldMapping("CircuitDetailsNoPhases", "NoOfPhases"),
                new FieldMapping("CircuitDetailsNominalVoltage", "NominalVoltage"),
                
                new FieldMapping("CircuitDetailsAssociatedRCD", "TypeBSENRCD"),
                new FieldMapping("CircuitDetailsRCDNoPoles", "NoOfPolesRCD"),
                new FieldMapping("CircuitDetailsRCDLn", "lnRCD")
            };
        }
    }
}
