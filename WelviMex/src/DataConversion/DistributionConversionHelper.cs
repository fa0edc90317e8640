/*
 * Turns source database records into GarroraListRow objects for distribution boards and their
 * circuits, and maps CLR types to column type names. PopulateDistributionProperties builds one
 * board row from the reader's current record and copies the mapped fields onto it. It then loads
 * that board's circuit rows through CircuitDetailsConversion, keyed by the record's ID, and stores
 * them under "CircuitDetails". PopulateCircuitDetails advances the reader itself and builds one
 * row per record from a template-based prototype.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using WelviMex.Importing_and_Converting.Import_New;
using Garrora.CertificateBuilder.Core.CertificateCore;
using CircuitDetailsConversion = WelviMex.DataConversion.CircuitDetailsConversion;
using System.Data.Common;
using WelviMex.Properties;
using static Garrora.CertificateBuilder.Core.CertificateHelpers.CertificateHelpers;

namespace WelviMex.DataConversion
{
    public class DistributionConversionHelper
    {
        #region Populate Boards

        public static List<GarroraListRow> PopulateDistributionProperties(DbDataReader reader, List<MapBase> map, IConnectionSpec source, CircuitDetailsConversion.eCircuitType circuitType)
        {
            // Starts from a board backing row created with an empty string and zero; the mapped
            // values copied below overwrite its properties.
            var row = DBBaord.CreateDBBoardBackingData("", 0);

            // Values come from the reader's current record, so the caller must already have called
            // Read; this method never advances the reader.
            var props = CertificatePropertyMapHelper.FieldMapperToPropertyMap(reader, map);
            foreach (var prop in props.PropertiesValues)
            {
                row.SetPropertyValue(prop.PropertyName, prop.Value);
            }

            CircuitDetailsConversion circuitDetails = new CircuitDetailsConversion(source);
            circuitDetails.CircuitType = circuitType;
            // The hard cast throws if ID is null or not an int, so every board record needs an
            // integer ID.
            var lookupId = (int)reader["ID"];
            // CircuitType must be set before this call, because the lookup depends on the
            // configured conversion.
            var circuitDetailsRows = circuitDetails.GetMap(lookupId);

            row.SetPropertyValue("CircuitDetails", circuitDetailsRows);

            return new List<GarroraListRow> { row };
        }

        #endregion

        #region Populate Circuits

        public static List<GarroraListRow> PopulateCircuitDetails(DbDataReader reader, List<MapBase> map)
        {
            PropertyMap val = new PropertyMap();
            // The prototype's properties are copied into val once, so every circuit row built
            // below starts from the same property set before mapped values are applied.
            GarroraListRow prototype = DBBaord.CreateDBCircuitRowBackingData(Properties.Resources.DBBoard_Template);

            val.PropertiesValues.AddRange(prototype.RowProperties);

            List<GarroraListRow> rows = new List<GarroraListRow>();
            // Consumes the reader to its end; a reader with no records gives an empty list.
            while (reader.Read())
            {
                GarroraListRow row = new GarroraListRow();
                row.BuildRowFromParent(val);

                var props = CertificatePropertyMapHelper.FieldMapperToPropertyMap(reader, map);
                foreach (var prop in props.PropertiesValues)
                {
                    row.SetPropertyValue(prop.PropertyName, prop.Value);
                }

                rows.Add(row);
            }


            return rows;
        }
        #endregion

        #region Convert v3 Circuit DB Type To v4 data type

        /// <summary>
        /// Matches exact types only, for example typeof(int) gives "INTEGER", typeof(long) or
        /// typeof(int?) gives "OBJECT", typeof(List&lt;string&gt;) gives "LIST", and null falls
        /// through every check to "OBJECT".
        /// </summary>
        public static string GetColumnType(Type t)
        {
            if (t == typeof(string))
            {
                return "STRING";
            }
            else if (t == typeof(DateTime))
            {
                return "DATETIME";
            }
            else if (t == typeof(decimal))
            {
                return "DECIMAL";
            }
            else if (t == typeof(float))
            {
                return "FLOAT";
            }
            else if (t == typeof(int))
            {
                return "INTEGER";
            }
            else if (t == typeof(bool))
            {
                return "BOOLEAN";
            }
            else if (t != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return "LIST";
            }
            else
            {
                return "OBJECT";
            }
        }

        #endregion
    }
}
