/*
 * Creates one Contact row for each ClientMain row whose ContactName is not blank, splitting that
 * single name into salutation, first name and surname. ConvertSpecificData registers a fresh
 * "ClientMain->Contact" lookup and hands qualifying rows to the base ProcessRow with it.
 * CompanyContactLinkConversion later reads that lookup to find the new contact ID for each old ID.
 */
using System.Collections.Generic;
using Garrora.Data;
using System.Data.Common;

namespace WelviMex.DataConversion
{
    public class CompanyContactConversion : ConversionBase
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
                return "Contact";
            }
        }

        public CompanyContactConversion()
        {
        }

        /// <summary>
        /// Each mapping takes the ContactName value as s and runs it through
        /// ContactNameHelper.GetNamePart. For example, "Mr John Smith" gives Salutation "Mr",
        /// FirstName "John" and Surname "Smith", while "John" alone gives an empty Salutation and
        /// Surname.
        /// </summary>
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> result = base.BuildDynamicMappings(oldID);
            result.Add(new DynamicFieldMapping(s =>
            {
                return ContactNameHelper.GetNamePart(eContactField.Salutation, s.ToString());
            }, "ContactName", "Salutation"));

            result.Add(new DynamicFieldMapping(s =>
            {
                return ContactNameHelper.GetNamePart(eContactField.FirstName, s.ToString());
            }, "ContactName", "FirstName"));

            result.Add(new DynamicFieldMapping(s =>
            {
                return ContactNameHelper.GetNamePart(eContactField.Surname, s.ToString());
            }, "ContactName", "Surname"));

            return result;
        }

        public CompanyContactConversion(IConnectionSpec source, IConnectionSpec destination)
        {
            SourceConnection = source;
            DestinationConnection = destination;
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            Dictionary<int, IDGroupingItemBase> companyContactLookup = new Dictionary<int, IDGroupingItemBase>();
            conversionLookupDictionary["ClientMain->Contact"] = companyContactLookup;

            List<MapBase> map = GetSpecificMap();

            using (var reader = GenerateSourceReader(map, sourceConnection, null, IDsToGet))
            {
                while (reader.Read())
                {
                    int contactNameIndex = reader.GetOrdinal("ContactName");
                    // Blank or null names are skipped, the same filter
                    // CompanyContactLinkConversion uses, so both conversions select the same rows.
                    if (!reader.IsDBNull(contactNameIndex) && !string.IsNullOrWhiteSpace(reader.GetString(contactNameIndex)))
                    {
                        base.ProcessRow(reader, conversionLookupDictionary["ClientMain->Contact"], destinationConnection, false, true);
                    }
                }
            }
        }

        public override List<MapBase> GetSpecificMap()
        {
            // Only the old ID is copied here; the name parts come from BuildDynamicMappings. New
            // contacts are marked as not engineers and with NoLongerEmployed false.
            return new List<MapBase>()
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                    new LiteralFieldMapping(false,"Engineer"),
                    new LiteralFieldMapping(false,"NoLongerEmployed")
            };
        }
    }
}
