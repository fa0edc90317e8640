/*
 * Converts each row of the old ClientMain table into one Address row, labelled "Main Address",
 * with fixed values for country code, foreign table and the main/invoice flags. The link to the
 * company comes from a dynamic mapping keyed on the old ClientMain ID. It checks the shared
 * in-memory "ClientMain->Company" lookup first, then the conversion lookup table, and leaves
 * ForeignID at 0 if neither has an entry. ConvertSpecificData registers a fresh
 * "ClientMain->Address" lookup, opens a reader on the source and passes every row to ProcessRow.
 */
using System.Collections.Generic;
using System.Data.Common;

namespace WelviMex.DataConversion
{
    using Garrora.Data;
    public class CompanyAddressConversion : ConversionBase
    {
        public override string SourceTable
        {
            get
            {
                return "ClientMain";
            }
        }

        public override string DestinationTable
        {
            get { return "Address"; }
        }

        protected override bool UseGrouping
        {
            get { return true; }
        }

        /// <summary>
        /// Adds ForeignID to the base mappings for one source row; the lambda ignores its input and
        /// resolves the company from the captured oldID instead.
        /// </summary>
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> mappings = base.BuildDynamicMappings(oldID);

            // The old ClientMain ID serves both as this address's source key and as the company
            // key, because each client row yields one company and one address.
            mappings.Add(new DynamicFieldMapping((s) =>
            {
                int newCompanyID = 0;
                Dictionary<int, IDGroupingItemBase> groupingData = null;
                // TryGetValue leaves groupingData null when no company conversion has registered
                // the key, so the database fallback below is used instead.
                ConversionBase.conversionLookupDictionary.TryGetValue("ClientMain->Company", out groupingData);
                if (groupingData != null)
                {
                    IDGroupingItemBase item = null;
                    groupingData.TryGetValue(oldID, out item);
                    if (item != null)
                    {
                        newCompanyID = item.ID;
                    }
                }

                // Fallback: for oldID 42 the query asks the lookup table for rows with OldTable
                // 'ClientMain', the company table as v4Table and OldID 42. If several rows match,
                // the last one read wins.
                if (newCompanyID == 0)
                {
                    string findsql = string.Format("Select * From {0} Where OldTable = 'ClientMain' and v4Table = '{1}' and OldID = {2}",
                        TDataConversionLookup.DatabaseTableName,
                        TCompany.DatabaseTableName,
                       oldID
                        );

                    var list = TDataConversionLookup.GetList<TDataConversionLookup>(findsql);
                    foreach (TDataConversionLookup dataConversion in list)
                    {
                        if (dataConversion.OldID == oldID)
                        {
                            newCompanyID = dataConversion.v4ID;
                        }
                    }

                }

                // Stays 0 when neither the in-memory lookup nor the lookup table knows the client.
                return newCompanyID;

            }, string.Empty, "ForeignID"));

            return mappings;
        }

        public CompanyAddressConversion()
            : base()
        {

        }

        /// <summary>
        /// The connections are static on ConversionBase, so setting them here affects every
        /// conversion that reads them afterwards.
        /// </summary>
        public CompanyAddressConversion(IConnectionSpec source, IConnectionSpec destination)
            : base()
        {

            ConversionBase.SourceConnection = source;
            ConversionBase.DestinationConnection = destination;
        }

        /// <summary>
        /// The old client ID is kept in PreviouslyAllocatedID; the remaining values are either
        /// address columns or literals that are the same for every converted client.
        /// </summary>
        public override List<MapBase> GetSpecificMap()
        {
            return new List<MapBase>()
            {
                   new FieldMapping("ID","PreviouslyAllocatedID"),
                   new LiteralFieldMapping("Main Address","Description"),
                   new FieldMapping("Add1","Line1"),
                   new FieldMapping("Add2","Line2"),
                   new FieldMapping("Add3","Line3"),
                   new FieldMapping("Town","Town"),
                   new FieldMapping("PostCode","PostCode"),
                   new FieldMapping("County","County"),
                   new LiteralFieldMapping("GB","CountryCode"),
                   new LiteralFieldMapping("[Company]","ForeignTable"),
                   new LiteralFieldMapping(true,"MainAddress"),
                   new LiteralFieldMapping(false,"InvoiceAddress"),
            };
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {

            // A new empty lookup replaces any left by an earlier run, so IDs from a previous
            // conversion are not reused.
            Dictionary<int, IDGroupingItemBase> groupingData = new Dictionary<int, IDGroupingItemBase>();
            ConversionBase.conversionLookupDictionary["ClientMain->Address"] = groupingData;

            List<MapBase> mappings = GetSpecificMap();

            var reader = GenerateSourceReader(mappings, sourceConnection, null, IDsToGet);

            try
            {
                while (reader.Read())
                {
                    ProcessRow(reader, conversionLookupDictionary["ClientMain->Address"], destinationConnection,
                        false, true, true);


                }
            }
            finally
            {
                // Runs in finally so the source reader is released even if ProcessRow throws part
                // way through.
                reader.Close();
                reader.Dispose();
            }
        }



    }
}
