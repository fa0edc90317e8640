/*
 * Loads emergency lighting deviation rows from the database into a static cache, then turns the
 * cached rows for one certificate into GarroraListRow items. GetData must run before
 * PopulateDeviations, which reads only the cache and returns an empty list if nothing was loaded
 * or no row matches the certificate. Each row's values are copied from DeviationFields properties
 * into renamed target fields.
 */
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;

namespace WelviMex.Importing_and_Converting.Conversion.Certificates.CertificateMain
{
    public static class DeviationsHelper
    {
        /// <summary>
        /// Shared by all callers and starts empty, so PopulateDeviations yields no rows until a
        /// load has happened.
        /// </summary>
        private static List<DeviationFields> Deviations = new List<DeviationFields>();

        public static List<DeviationFields> GetData(IConnectionSpec connection, bool forceRefresh = false)
        {
            // An empty cache counts as not loaded, so a table with no rows is queried again on
            // every call; forceRefresh reloads even a filled cache.
            if (Deviations != null && Deviations.Count > 0 && ! forceRefresh)
            {
                return Deviations;
            }
            // If the query throws, the exception leaves before this assignment, so the previous
            // cache stays in place.
            Deviations = DeviationFields.GetData(connection);
            return Deviations;
        }

        public static List<GarroraListRow> PopulateDeviations(int certID)
        {
            PropertyMap propMap = ProcessJsonListRowDefinitionForDeviationFields();
            List<GarroraListRow> deviationList = new List<GarroraListRow>();
            foreach (DeviationFields deviationFields in Deviations.FindAll(c => c.CertID == certID))
            {
                GarroraListRow garroraListItem = new GarroraListRow();
                garroraListItem.BuildRowFromParent(propMap, null);
                foreach (MapBase aMap in DeviationFields.DeviationMapper())
                {
                    List<PropertyInfo> listPropInfo = deviationFields.GetType().GetProperties().ToList();
                    if (aMap is FieldMapping aFieldMap)
                    {
                        // Only FieldMapping entries are copied; the source name is matched exactly
                        // to a property name, e.g. the RequirementNo value is written to the
                        // ClauseNo1 target.
                        PropertyInfo propInfo = listPropInfo.Find(p => p.Name == aFieldMap.SourceField);
                        garroraListItem.SetPropertyValue(aFieldMap.TargetField, propInfo.GetValue(deviationFields), doChange: false);
                    }
                }

                deviationList.Add(garroraListItem);
            }

            return deviationList;
        }

        private static PropertyMap ProcessJsonListRowDefinitionForDeviationFields()
        {
            PropertyMap propertyMap = new PropertyMap();
            // Build Primary List row 
            PropertyInfo[] properties = typeof(DeviationFields).GetProperties();
            // Every public property of DeviationFields becomes a property of the map, with an
            // empty default and a column type derived from its CLR type.
            foreach (PropertyInfo property in properties)
            {
                //build list item
                propertyMap.PropertiesValues.Add(GarroraProperty.Create(property.Name, WelviMex.DataConversion.DistributionConversionHelper.GetColumnType(property.PropertyType), ""));
            }

            return propertyMap;
        }
    }

    public class DeviationFields
    {
        public int CertID { get; set; }
        public string Declaration { get; set; }
        public string RequirementNo { get; set; }
        public string DetailsOfDeviation { get; set; }

        /// <summary>
        /// Each source name must match a property of this class, since PopulateDeviations looks
        /// values up by that name.
        /// </summary>
        public static List<MapBase> DeviationMapper()
        {
            return new List<MapBase>
            {
                new FieldMapping("Declaration", "Declaration1"),
                new FieldMapping("RequirementNo", "ClauseNo1"),
                new FieldMapping("DetailsOfDeviation", "DetailsOfDeviation1")
            };
        }

        public static List<DeviationFields> GetData(IConnectionSpec connection)
        {
            List<DeviationFields> dataList = new List<DeviationFields>();
            using (var connect = DBHelpers.SetUpConnection(connection))
            {
                connect.Open();
                using (var cmd = connect.CreateCommand())
                {
                    // Rows with a CertID of zero or below are never loaded, so they never reach
                    // the cache.
                    cmd.CommandText = "Select * From EmergencyLightingDeviations Where CertID > 0";
                    cmd.CommandType = CommandType.Text;
                    try
                    {
                        // A failing query or mapping is passed on to the caller rather than being
                        // returned as an empty list.
                        var data = cmd.ExecuteReader();
                        dataList = DBHelpers.DataReaderMapToList<DeviationFields>(data);
                    }
                    finally
                    {
                        // Runs even when reading or mapping throws, so the connection is closed
                        // before the exception leaves.
                        connect.Close();
                    }
                }
            }
            return dataList;
        }
    }
}
