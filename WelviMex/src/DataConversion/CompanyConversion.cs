/*
 * Copies every ClientMain row into the Company table, one company per row, with no filtering.
 * ConvertSpecificData registers a fresh "ClientMain->Company" lookup and passes each row with it
 * to the base ProcessRow. It raises DataImported after every row so callers can report progress.
 */
using System.Collections.Generic;
using Garrora.Data;
using System.Data.Common;

namespace WelviMex.DataConversion
{
    public class CompanyConversion : ConversionBase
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
            get
            {
                return "Company";
            }
        }

        public CompanyConversion()
        {
        }

        public CompanyConversion(IConnectionSpec source, IConnectionSpec destination)
        {
            SourceConnection = source;
            DestinationConnection = destination;
        }

        public override List<MapBase> GetSpecificMap()
        {
            // Name and the Customer, Supplier and Other flags are copied from same-named columns.
            // RecordType is fixed to COMPANY, the account manager and currency IDs are set to 0,
            // and the duration and distance fields are set to empty strings.
            return new List<MapBase>()
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                    new FieldMapping("CompanyName","CompanyName"),
                    new LiteralFieldMapping("COMPANY","RecordType"),
                    new FieldMapping("Customer","Customer"),
                    new FieldMapping("Supplier","Supplier"),
                    new FieldMapping("Other","Other"),
                    new LiteralFieldMapping(0,"AccountManagerID"),
                    new LiteralFieldMapping(0,"CurrencyID"),
                    new LiteralFieldMapping(string.Empty,"DurationFromBase"),
                    new LiteralFieldMapping(string.Empty,"DistanceFromBase"),
                    new LiteralFieldMapping(false,"TravelAtWorkRates")
            };
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            int recordCount = 0;
            Dictionary<int, IDGroupingItemBase> companyLookup = new Dictionary<int, IDGroupingItemBase>();
            conversionLookupDictionary["ClientMain->Company"] = companyLookup;

            List<MapBase> map = GetSpecificMap();

            using (var reader = GenerateSourceReader(map, sourceConnection, null, IDsToGet))
            {
                while (reader.Read())
                {
                    // The count is incremented before processing, so the first event reports 1.
                    recordCount++;
                    base.ProcessRow(reader, conversionLookupDictionary["ClientMain->Company"], destinationConnection, false, true);

                    // For example, with 40 IDs requested, the third row raises DataImported with 3
                    // and 40; with IDsToGet null it raises 3 and 3.
                    if (this.DataImported != null)
                    {
                        // With no ID list the total is not known, so the count so far is
                        // reported as the total.
                        this.DataImported.Invoke(typeof(CompanyConversion), recordCount, IDsToGet?.Count ?? recordCount);
                    }
                }
            }
        }

        /// <summary>
        /// Subscribers receive, on every row, the conversion type, the number of rows processed so
        /// far and the expected total.
        /// </summary>
        public override event DataImportedHandler DataImported;

    }
}
