/*
 * Converts whichever table the static GetCurrentTableName delegate names, using that same name for
 * source and destination. GetSpecificMap builds a column map from the source table's columns in
 * the OLE DB schema, mapping each column by its own name, and caches it for the length of one
 * ConvertSpecificData call. ConvertSpecificData first clears the destination table except for
 * User. It then reads source rows and passes each to ProcessRow with a per-table ID lookup stored
 * under the table name, raising DataImported with the running row count.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using Garrora.Data;

namespace Garrora.SqlUpgrade
{
    public class DatabaseTableConverter : ConversionBase
    {
        public static GetCurrentTablenameHandler GetCurrentTableName;
        public delegate string GetCurrentTablenameHandler();

        private List<MapBase> CachedMap;

        /// <summary>
        /// Both names come from the delegate, so it must be assigned before any property is read or
        /// it throws.
        /// </summary>
        public override string SourceTable { get { return GetCurrentTableName(); } }
        public override string DestinationTable { get { return GetCurrentTableName(); } }

        public override event DataImportedHandler DataImported;

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            int i = 0;
            // Cleared so the map is rebuilt for the current table rather than reused from the
            // previous one.
            CachedMap = null;
            var commonMap = GetSpecificMap();

            var reader = GenerateSourceReader(commonMap, sourceConnection, null, IDsToGet);

            var idLookup = new Dictionary<int, IDGroupingItemBase>();

            // Stored before any rows are read, so the shared dictionary already holds this table's
            // lookup while rows are processed.
            conversionLookupDictionary[GetCurrentTableName()] = idLookup;

            // The User table is kept rather than cleared, whether its name appears bracketed or
            // plain.
            if (DestinationTable != "User" && DestinationTable != "[User]") ClearTable(destinationConnection);

            while (reader.Read())
            {
                i++;
                ProcessRow(reader, idLookup, destinationConnection, true, false, false);
                // Sends the count so far, e.g. 3 after the third row.
                if (DataImported != null) DataImported(typeof(DatabaseTableConverter), i, 0);
            }
            CachedMap = null;
        }
        public override List<MapBase> GetSpecificMap()
        {
            if (CachedMap == null)
            {
                CachedMap = new List<MapBase>();
                try
                {
                    // Opens its own source connection from the converter's settings just to read
                    // the column list.
                    DbConnection sourceConn = this.SetUpConnection(eTarget.Source);
                    foreach (string f in GetSourceColumns(sourceConn as OleDbConnection))
                    {
                        CachedMap.Add(new Garrora.Data.FieldMapping(f));
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            }
            return CachedMap;

        }

        private List<string> GetSourceColumns(OleDbConnection conn)
        {
            if (conn != null)
            {

                var lst = new List<string>();
                try
                {
                    conn.Open();
                    // Restriction position 2 is TABLE_NAME, so only the current table's columns
                    // come back.
                    var res = conn.GetOleDbSchemaTable(OleDbSchemaGuid.Columns, new object[] { null, null, GetCurrentTableName(), null });
                    foreach (System.Data.DataRow row in res.Rows)
                    {
                        // Column 3 of the OLE DB columns schema is COLUMN_NAME; a name already in
                        // the list is added only once.
                        string items = row.ItemArray[3].ToString();
                        if (!lst.Contains(items)) lst.Add(items);
                    }
                }
                catch
                {
                    // Ignore all errors
                }
                // A schema failure is swallowed and returns whatever was collected so far,
                // possibly an empty list and so an empty map.
                return lst;
            }
            // A non-Access connection gives null, which makes the loop in GetSpecificMap throw.
            return null;
        }
    }
}
