/*
 * Turns the result set of a DbDataReader into Garrora property data, following a list of mappings
 * in their given order. PopulatePatCertDetails first builds a typed row definition from the
 * reader's column types, then reads every remaining row into a GarroraListRow filled from source
 * columns and literals. FieldMapperToPropertyMap never calls Read: it maps only the row the reader
 * is already on, so the caller must have advanced the reader first. It also converts values to
 * bool and handles dynamic mappings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Garrora.CertificateBuilder.Core.CertificateCore;
using Garrora.Data;
using WelviMex.DataConversion;
namespace WelviMex.Importing_and_Converting.Import_New
{
    public static class CertificatePropertyMapHelper
    {
        /// <summary>
        /// Decodes the original Db fields into a list of property values
        /// </summary>
        public static List<GarroraListRow> PopulatePatCertDetails(DbDataReader reader, 
            List<MapBase> map)
        {
            // first off we need to build the list row definition from the sql datatypes
            var def = ProcessJsonListRowDefinition(reader, 
                map);
            var mappedLists = new List<GarroraListRow>();
            // This loop consumes the reader to its end, producing one GarroraListRow per record
            // and an empty list when the result set has no rows.
            while (reader.Read())
            {
                var row = new GarroraListRow();
                row.BuildRowFromParent(def
                    , null);
                // Only FieldMapping and LiteralFieldMapping entries set values here; any other
                // mapping kind, such as DynamicFieldMapping, adds nothing to the row.
                foreach (var mapping in map)
                {
                    switch (mapping)
                    {
                        case FieldMapping fm:
                            // The raw column value is stored as read, so a SQL NULL arrives as
                            // DBNull.Value.
                            row.SetPropertyValue(mapping.TargetField, reader[fm.SourceField], false);
                            break;
                        case LiteralFieldMapping lm:
                            row.SetPropertyValue(mapping.TargetField, lm.LiteralValue, false);
                            break;
                    }
                }
                mappedLists.Add(row);
            }
            return mappedLists;
        }
        /// <summary>
        /// Builds one flat PropertyMap from the current record, with each mapping inside its own
        /// try so that one failing mapping does not stop the rest.
        /// </summary>
        public static PropertyMap FieldMapperToPropertyMap(DbDataReader reader,
            List<MapBase> mappings)
        {
            var propertyMap = new PropertyMap();
            foreach (var map in mappings)
            {
                try
                {
                    switch (map)
                    {
                        case FieldMapping fm:
                            // With no TargetType, the column's declared type decides the value. A
                            // string column goes through ToString, so NULL becomes an empty
                            // string. For an int column, a DBNull fails the int? cast and stores
                            // 0. Any other type is passed through unchanged.
                            if (fm.TargetType == null)
                            {
                                var value = reader[fm.SourceField];
                                var type = reader.GetFieldType(reader.GetOrdinal(fm.SourceField));
                                if (type == typeof(string))
                                {
                                    propertyMap.PropertiesValues.Add(new GarroraProperty(fm.TargetField, value.ToString()));
                                }
                                else if (type == typeof(int))
                                {
                                    propertyMap.PropertiesValues.Add(new GarroraProperty(fm.TargetField, (value as int?) ?? 0));
                                }
                                else
                                {
                                    propertyMap.PropertiesValues.Add(new GarroraProperty(fm.TargetField, value));
                                }
                            }
                            else if (fm.TargetType == typeof(bool))
                            {
                                var value = reader[fm.SourceField];
                                // Only int and bool values are converted. An int of 1 gives true,
                                // and any other int, such as 0 or 2, gives false. A value of
                                // another type, such as a short or DBNull, adds no property.
                                if (value is int)
                                {
                                    var asInt = (int)value;
                                    if (asInt == 1)
                                        propertyMap.PropertiesValues.Add(new GarroraProperty(fm.TargetField, true));
                                    else
                                        propertyMap.PropertiesValues.Add(new GarroraProperty(fm.TargetField, false));
                                }
                                else if (value is bool)
                                {
                                    var asBool = (bool)value;
                                    propertyMap.PropertiesValues.Add(new GarroraProperty(fm.TargetField, asBool));
                                }
                            }
                            break;
                        case LiteralFieldMapping lm:
                            propertyMap.PropertiesValues.Add(new GarroraProperty(lm.TargetField, lm.LiteralValue));
                            break;
                        case DynamicFieldMapping dm:
                            // Without a SourceField no column is read, and the value handed to
                            // dm.F stays null.
                            object result = null;
                            if (!string.IsNullOrEmpty(dm.SourceField))
                            {
                                result = reader[dm.SourceField];
                            }
                            if (dm.IsGarroraDBProperty)
                            {
                                // The third argument keeps only an int result from dm.F. Anything
                                // else, such as the string "7" or null, falls back to 0.
                                propertyMap.PropertiesValues.Add(new GarroraDBProperty(dm.TargetField, 0, dm.F(result) as int? ?? 0, dm.GarroraDbType));
                            }
                            else
                            {
                                propertyMap.PropertiesValues.Add(new GarroraProperty(dm.TargetField, dm.F(result)));
                            }
                            break;
                    }
                }
                catch (Exception)
                {
                    // just process ok and filter out the data
                }
            }
            return propertyMap;
        }
        /// <summary>
        /// Builds a definition with one typed, empty-valued property per FieldMapping, its type
        /// taken from the column's .NET type through DistributionConversionHelper.GetColumnType.
        /// Literal and dynamic mappings are left out.
        /// </summary>
        private static PropertyMap ProcessJsonListRowDefinition(DbDataReader reader, 
            List<MapBase> mappings)
        {
            var json = new PropertyMap();
            foreach (var m in mappings)
            {
                if (m is FieldMapping fm)
                {
                    // GetOrdinal relies only on the result set's schema, so it works before the
                    // first Read. A SourceField missing from the reader throws here, before any
                    // row is consumed.
                    var columnOrdinal = reader.GetOrdinal(fm.SourceField);
                    json.PropertiesValues.Add(GarroraProperty.Create(fm.TargetField, DistributionConversionHelper.GetColumnType(reader.GetFieldType(columnOrdinal)),""));
                }
            }
            return json;
        }
    }
}
