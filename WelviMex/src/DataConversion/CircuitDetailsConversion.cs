/*
 * Maps circuit-detail rows for one distribution board from a source database into a list of
 * GarroraListRow. CircuitType picks the certificate or library source table and its board-key
 * column, and GetSpecificMap lists the column-to-field pairs. GetMap passes both to
 * GenerateSourceReader and hands the reader to
 * DistributionConversionHelper.PopulateCircuitDetails. The template subclass keeps the certificate
 * table whatever CircuitType holds, and it swaps one fixed mapping for a real column.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Web;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;

namespace WelviMex.DataConversion
{
    public class CircuitDetailsConversion : JSONConversionBase
    {
        public enum eCircuitType
        {
            Cert,
            Library
        }
        /// <summary>
        /// Defaults to Cert, the first enum member, so SourceTable and ForeignDataColumn give the
        /// certificate names unless Library is set.
        /// </summary>
        public eCircuitType CircuitType { get; set; }

        public override string SourceTable
        {
            get
            {
                if (CircuitType == eCircuitType.Library)
                {
                    return "CircuitDetailsLibrary";
                }
                return "CircuitDetails";
            }
        }

        public override string ForeignDataColumn
        {
            get
            {
                if (CircuitType == eCircuitType.Library)
                {
                    return "DistBoardID";
                }
                return "DistributionBoardID";
            }
        }

        public CircuitDetailsConversion(IConnectionSpec sourceConnection)
        {
            SourceConnection = sourceConnection;
        }

        /// <summary>
        /// DistBoardID and the DisplayIndex ordering clause go to GenerateSourceReader along with
        /// the map. The reader is closed once PopulateCircuitDetails has built the list, so the
        /// returned list is all that remains of the read.
        /// </summary>
        public List<GarroraListRow> GetMap(int DistBoardID)
        {
            var specificMap = GetSpecificMap();

            //Parse DB
            var sourceReader = GenerateSourceReader(specificMap, DistBoardID, "Order by DisplayIndex");
            var internalMap = DistributionConversionHelper.PopulateCircuitDetails(sourceReader, specificMap);
            sourceReader.Close();

            return internalMap;
        }

        public override List<MapBase> GetSpecificMap()
        {
            // The two LiteralFieldMapping entries give TestButtonRCD and TestButtonAFDD a fixed
            // false instead of reading a column. ID is read twice, once into Group and once into
            // ID, and Polarity is the only column here read with an explicit bool type.
            var map = new List<MapBase>
            {
                new FieldMapping("CircuitNumber"),
                new FieldMapping("CircuitDesignation"),
                new FieldMapping("CircuitType"),
                new FieldMapping("TypeOfWiring"),
                new FieldMapping("ReferenceMethod", "RefMethod"),
                new FieldMapping("NumberOfPointsServed", "NoPointsServed"),
                new FieldMapping("CircuitConductorsCSALive", "Live"),
                new FieldMapping("CircuitConductorsCSAcpc", "CPC"),
                new FieldMapping("MaxDisconnectionTime", "MaxDisconnect"),

                new FieldMapping("OverCurrentDevicesBSEN", "BSEN"),
                new FieldMapping("OverCurrentDevicesTypeNo","Type"),
                new FieldMapping("OverCurrentDevicesRating","Rating"),
                new FieldMapping("OverCurrentDevicesCapacity", "ShortCircuitCapacity"),

                new FieldMapping("RCDOperatingCurrent", "OperatingCurrent"),
                new FieldMapping("MaximunZsPermitted", "MaxZsPermitted"),

                new FieldMapping("CircuitImpedancesPhase", "LineR1"),
                new FieldMapping("CircuitImpedancesNeutral", "NeutralRN"),
                new FieldMapping("CircuitImpedancescpc", "CPCR2"),
                new FieldMapping("CircuitImpedancesR1R2", "R1PlusR2"),
                new FieldMapping("CircuitImpedancesR2", "R2"),

                new FieldMapping("InsulationResistancePhasePhase", "LiveLive"),
                new FieldMapping("InsulationResistancePhaseNeutral", "LiveEarth"),

                new FieldMapping("Voltage", "TestVoltage"),
                new FieldMapping("Polarity", "Polarity", typeof(bool)),
                new FieldMapping("MaxMeasuredEarthFaultLoopZs", "MeasuredEarthFault"),

                new FieldMapping("RCDOperatingTimesAt5ln", "RCDOperatingTime"),

                new LiteralFieldMapping(false, "TestButtonRCD"),
                new LiteralFieldMapping(false, "TestButtonAFDD"),

                new FieldMapping("ID", "Group"),
                new FieldMapping("DisplayIndex"),
                new FieldMapping("ID")

            };

            return map;
        }
    }
    /// <summary>
    /// Reads the certificate table and key column whatever CircuitType says. It takes TestButtonRCD
    /// from the TestButtonOperation column instead of the base class's fixed false.
    /// </summary>
    public class CircuitDetailsTemplateConversion : CircuitDetailsConversion
    {
        public override string SourceTable => "CircuitDetails";

        public override string ForeignDataColumn => "DistributionBoardID";

        public override List<MapBase> GetSpecificMap()
        {
            var map = base.GetSpecificMap();

            // Only the first mapping whose TargetField is TestButtonRCD is removed; without this
            // removal the list would hold two mappings for that target. The replacement is added
            // at the end, after ID, and not in the base class's position.
            var rcdTB = map.Find(m => m.TargetField == "TestButtonRCD");
            if (rcdTB != null)
            {
                map.Remove(rcdTB);
            }

            map.Add(new FieldMapping("TestButtonOperation", "TestButtonRCD", typeof(bool)));

            return map;
        }


        public CircuitDetailsTemplateConversion(IConnectionSpec sourceConnection) : base(sourceConnection)
        {
            SourceConnection = sourceConnection;
        }
    }
}
