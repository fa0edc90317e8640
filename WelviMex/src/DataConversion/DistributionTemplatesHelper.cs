/*
 * Builds board rows for template data by reading every board record from the reader, unlike the
 * base helper, which handles only the current record. For each record it creates a backing row
 * holding designation, location, source ID and the fed-from board and circuit IDs, then overlays
 * the mapped fields. It attaches that board's circuit rows, which it loads through
 * CircuitDetailsTemplateConversion. Once all rows are collected it passes them to
 * GarroraListRowFormatter.FormatDistributionBoards. The two CreateDBBoardBackingData overloads
 * each build a row with a fixed property set; only the overload that takes loose values adds
 * fed-from properties.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using System.Collections.Generic;
using System.Data.Common;
using WelviMex.Importing_and_Converting.Import_New;
using Garrora.Data;
using Garrora.CertificateBuilder.Core.CertificateHelpers;
using WelviMex.Properties;
using Garrora.CertificateBuilder.Core.GarroraListRowFormatter;

namespace WelviMex.DataConversion
{
    public class DistributionTemplatesHelper : DistributionConversionHelper
    {
        #region Populate Boards

        public static List<GarroraListRow> PopulateDistributionProperties(DbDataReader reader, List<MapBase> map, IConnectionSpec source)
        {
            List<GarroraListRow> toReturn = new List<GarroraListRow>();

            List<DistributionBoardClass> boards = new List<DistributionBoardClass>();

            while (reader.Read())
            {
                // A null or non-int value gives a null int?, so GetValueOrDefault turns it into 0;
                // for example, a board with no feeding board gets FedFromDBID 0.
                var boardID = (reader["FedFromDBID"] as int?).GetValueOrDefault();
                var circuitDetailsID = (reader["FedFromCDID"] as int?).GetValueOrDefault();
                // ToString on a DBNull value gives an empty string, so a missing designation
                // becomes "" instead of throwing.
                var designation = reader["CircuitDetailsDistributionBoardDesignation"].ToString();

                // Unlike the fed-from columns, ID is hard-cast and throws if it is null.
                var lookupId = (int)reader["ID"];
                var location = reader["CircuitDetailsLocationOfDistributionBoard"].ToString();

                // X and Y are passed as 0 here.
                var row = CreateDBBoardBackingData(lookupId, designation, location, 0, 0, boardID, circuitDetailsID);

                // Mapped fields are applied after the backing row is created, so a mapped property
                // with the same name overwrites the value set from the reader columns above.
                var props = CertificatePropertyMapHelper.FieldMapperToPropertyMap(reader, map);
                foreach (var prop in props.PropertiesValues)
                {
                    row.SetPropertyValue(prop.PropertyName, prop.Value);
                }

                // A new conversion object is created for each board record, and its circuit rows
                // are loaded with the same source ID.
                CircuitDetailsTemplateConversion circuitDetails = new CircuitDetailsTemplateConversion(source);
                var circuitDetailsRows = circuitDetails.GetMap(lookupId);

                row.SetPropertyValue("CircuitDetails", circuitDetailsRows);

                toReturn.Add(row);
            }

            // Formatting runs once, after the loop, so it sees the full set of board rows.
            GarroraListRowFormatter.FormatDistributionBoards(toReturn, boards);

            return toReturn;
        }

        #endregion

        #region Create Board

        public static GarroraListRow CreateDBBoardBackingData(DistributionBoardClass data)
        {
            // Declares the full property set with default values, then overwrites five of them;
            // CircuitDetails stays an empty list.
            GarroraListRow val = new GarroraListRow()
            {
                RowProperties =
                {
                    new GarroraProperty("Designation", ""),
                    new GarroraProperty("Location", ""),
                    new GarroraProperty("Y", 0),
                    new GarroraProperty("X", 0),
                    new GarroraProperty("ID", 0),
                    new GarroraProperty("CircuitDetails", new List<GarroraListRow>())
                }
            };

            val.SetPropertyValue("Designation", data.Designation);
            val.SetPropertyValue("Location", data.Location);
            val.SetPropertyValue("ID", data.ID);
            val.SetPropertyValue("Y", data.Y);
            val.SetPropertyValue("X", data.X);

            return val;
        }

        /// <summary>
        /// Note the parameter order: name goes to Designation, and x comes before y, although the
        /// properties are declared Y before X.
        /// </summary>
        public static GarroraListRow CreateDBBoardBackingData(int id, string name, string location, int x, int y, int fedFromDBID, int fedFromCDID)
        {
            GarroraListRow val = new GarroraListRow()
            {
                RowProperties =
                {
                    new GarroraProperty("Designation", ""),
                    new GarroraProperty("Location", ""),
                    new GarroraProperty("Y", 0),
                    new GarroraProperty("X", 0),
                    new GarroraProperty("ID", 0),
                    new GarroraProperty("FedFromDBID", 0),
                    new GarroraProperty("FedFromCDID", 0),
                    new GarroraProperty("CircuitDetails", new List<GarroraListRow>())
                }
            };

            val.SetPropertyValue("Designation", name);
            val.SetPropertyValue("Location", location);
            val.SetPropertyValue("ID", id);
            val.SetPropertyValue("Y", y);
            val.SetPropertyValue("X", x);
            val.SetPropertyValue("FedFromDBID", fedFromDBID);
            val.SetPropertyValue("FedFromCDID", fedFromCDID);

            return val;
        }

        #endregion
    }
}
