/*
 * Turns each DistributionBoards row of the old database into an AuxiliaryData row of data type 1,
 * tagged "NICDistribution", with the board designation as ShortCode. GenerateSourceReader joins
 * each board to its certificate and certificate type to build FullDBName, and adds the extra
 * circuit columns the JSON needs. For every row read, ConvertSpecificData builds a fresh
 * PropertyMap of the board's properties into the DataMap field. It then calls ProcessRow, whose
 * dynamic mappings serialise DataMap into Data and derive Description from FullDBName. Because the
 * Data mapping reads DataMap, it must be filled before ProcessRow runs for that row.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text.RegularExpressions;

namespace WelviMex.DataConversion
{
    using Garrora.CertificateBuilder.Core.CertificateCore;
    using Garrora.Data;
    public class DistributionBoardsTemplatesConversion : ConversionBase
    {
        /// <summary>
        /// Holds the property map of the row being converted; set per row in ConvertSpecificData
        /// and read by the Data mapping, which writes "" while it is null.
        /// </summary>
        PropertyMap DataMap;
        public override string SourceTable
        {
            get
            { return "DistributionBoards"; }
        }
        public override string DestinationTable
        {
            get
            { return "AuxiliaryData"; }
        }

        /// <summary>
        /// Raised after each converted row with the running count and a total.
        /// </summary>
        public override event DataImportedHandler DataImported;


        public DistributionBoardsTemplatesConversion()
            :base()
        {

        }

        public DistributionBoardsTemplatesConversion(IConnectionSpec source, IConnectionSpec destination)
            : base()
        {
            ConversionBase.SourceConnection = source;
            ConversionBase.DestinationConnection = destination;
        }

        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> mappings = base.BuildDynamicMappings(oldID);

            // Serialises the current row's DataMap into the Data column.
            mappings.Add(new DynamicFieldMapping((s) =>
            { return DataMap == null ? "" : PropertyMap.SerializeMap(DataMap); }, string.Empty, "Data"));

                      // Description comes from FullDBName. Tabs, carriage returns and newlines
                      // each become ", ", everything from the last comma onward is dropped, and
                      // "_WithTestResults" is appended. For example, "EIC_T_C_Client_Site\nFloor
                      // 2" becomes "EIC_T_C_Client_Site_WithTestResults", and text with no comma
                      // only gets the suffix. Non-string values such as DBNull are returned
                      // unchanged.
                      mappings.Add(new DynamicFieldMapping((s) =>
            { 

                if(s is string)
                {
                    string description = System.Text.RegularExpressions.Regex.Replace(s.ToString(), @"\t|\n|\r", ", ");
                    int index = description.LastIndexOf(',');
                    if (index < 0)
                        return description + "_WithTestResults";
                    return description.Remove(index)+"_WithTestResults";
                }

                return s;
            }, "FullDBName", "Description"));


            return mappings;
        }

        /// <summary>
        /// Ignores the mappings and builds a fixed query; any AdditionalReadFields are inserted
        /// after the two board columns and before FullDBName.
        /// </summary>
        public override DbDataReader GenerateSourceReader(List<MapBase> mappings, DbConnection sourceConnection, List<string> AdditionalReadFields = null, List<int> IDsToGet = null)
        {
            string extraFields = (AdditionalReadFields != null && AdditionalReadFields.Count > 0) ? ", " + string.Join(", ", AdditionalReadFields.ToArray()) : "";
            // The inner joins leave out boards whose certificate or certificate type is missing.
            // FullDBName joins prefix, template description, category, client name and location
            // with underscores.
            string query = @"Select DistributionBoards.ID, CircuitDetailsDistributionBoardDesignation, CircuitDetailsLocationOfDistributionBoard" + extraFields + @", (CertificateTypes.Prefix +'_'+ CertificateMain.TemplateDescription + '_' + CertificateMain.TemplateCategory + '_' + CertificateMain.ClientName + '_' + CertificateMain.LocationOfWorkDone) as FullDBName From (DistributionBoards Inner join CertificateMain on(CertificateMain.ID = DistributionBoards.CertID)) inner join CertificateTypes on(CertificateTypes.ID = CertificateMain.CertType)";

            // For IDsToGet [3, 7] the query gets "Where DistributionBoards.ID in (3,7)"; a null or
            // empty list reads every board.
            if (IDsToGet != null && IDsToGet.Count > 0)
            {
                string ids = string.Join(",", IDsToGet.Select(n => n.ToString()).ToArray());
                query += " Where DistributionBoards.ID in (" + ids + ")";
            }

            query = Sql.Format(query);

            return base.ExecuteReader(sourceConnection, query);
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            // A running count of rows read, used only for progress reporting, not a database ID.
            int ID = 0;

            Dictionary<int, IDGroupingItemBase> groupingData = new Dictionary<int, IDGroupingItemBase>();
            // A new empty lookup is registered under this key for each run, replacing any earlier
            // one.
            ConversionBase.conversionLookupDictionary["DistributionBoardsTemplate->AuciliaryData"] = groupingData;

            List<MapBase> mappings = GetSpecificMap();

            // These columns are not in the base query but are read by GetJsonMap, so each source
            // column used there must appear either here or in the fixed select list.
            List<string> AdditionalReadFields = new List<string>() {
                "CircuitDetailsSupplyToDBFrom", "CircuitDetailsProtectiveDeviceDistributionCircuitType", "CircuitDetailsProtectiveDeviceForDistributionCircuitRating", "CircuitDetailsNoPhases", "CircuitDetailsNominalVoltage", "CircuitDetailsAssociatedRCD", "CircuitDetailsRCDNoPoles", "CircuitDetailsRCDLn"
            };

            var reader = GenerateSourceReader(mappings, sourceConnection, AdditionalReadFields, IDsToGet);

            while (reader.Read())
            {
                ID++;

                // A new map for each row keeps one board's properties from carrying over into the
                // next.
                DataMap = new PropertyMap();
                GarroraProperty CPr = new GarroraProperty("DistributionBoards", DistributionConversionHelper.PopulateDistributionProperties(reader, GetJsonMap(), ConversionBase.SourceConnection, CircuitDetailsConversion.eCircuitType.Library));
                DataMap.PropertiesValues.Add(CPr);
                base.ProcessRow(reader, conversionLookupDictionary["DistributionBoardsTemplate->AuciliaryData"], destinationConnection, false, true, true);
                if (DataImported != null)
                {
                    // With no ID list the total is not known in advance, so the running count is reported.
                    DataImported(typeof(DistributionBoardsTemplatesConversion), ID, IDsToGet != null ? IDsToGet.Count : ID);
                }
            }
            reader.Close();
        }

        /// <summary>
        /// Columns written directly to AuxiliaryData: the old board ID, a fixed table tag and data
        /// type, and the designation as ShortCode.
        /// </summary>
        public override List<MapBase> GetSpecificMap()
        {
            return new List<MapBase>()
            {
                new FieldMapping("ID","V3ID"),
                new LiteralFieldMapping("NICDistribution","V3Table"),
                new LiteralFieldMapping(1,"DataType"),
                new FieldMapping("CircuitDetailsDistributionBoardDesignation", "ShortCode"),
            };
        }
        /// <summary>
        /// Maps source columns to property names inside the serialised board data; each source name
        /// here must be selected by GenerateSourceReader.
        /// </summary>
        public List<MapBase> GetJsonMap()
        {
            return new List<MapBase>()
            {
                new FieldMapping("ID","ID"),
                new FieldMapping("CircuitDetailsLocationOfDistributionBoard","Location"),
                new FieldMapping("CircuitDetailsDistributionBoardDesignation","Designation"),
                new FieldMapping("CircuitDetailsSupplyToDBFrom","SupplyToDB"),
                new FieldMapping("CircuitDetailsProtectiveDeviceDistributionCircuitType","TypeBSEN"),
                new FieldMapping("CircuitDetailsProtectiveDeviceForDistributionCircuitRating","Rating"),
                new FieldMapping("CircuitDetailsNoPhases","NoOfPhases"),
                new FieldMapping("CircuitDetailsNominalVoltage","NominalVoltage"),
                new FieldMapping("CircuitDetailsAssociatedRCD","TypeBSENRCD"),
                new FieldMapping("CircuitDetailsRCDNoPoles","NoOfPolesRCD"),
                new FieldMapping("CircuitDetailsRCDLn","lnRCD")

            };
        }
    }
}
