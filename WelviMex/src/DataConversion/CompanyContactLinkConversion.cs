/*
 * Creates a ContactLink row joining each company address to the contact built from the same
 * ClientMain row, marking it as the main, non-invoice contact. It depends on earlier conversions:
 * BuildDynamicMappings takes the address grouping from the "ClientMain->Address" lookup and the
 * contact ID from the "ClientMain->Contact" lookup, each keyed by the old ClientMain ID. When a
 * lookup is absent or yields zero, it falls back to the TDataConversionLookup table. Rows are
 * filtered on ContactName just as CompanyContactConversion filters them.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Data.Common;

namespace WelviMex.DataConversion
{
    public class CompanyContactLinkConversion : ConversionBase
    {
        public CompanyContactLinkConversion()
        {
        }

        public CompanyContactLinkConversion(IConnectionSpec source, IConnectionSpec destination)
        {
            SourceConnection = source;
            DestinationConnection = destination;
        }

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
                return "ContactLink";
            }
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            Dictionary<int, IDGroupingItemBase> addressContactLinkLookup = new Dictionary<int, IDGroupingItemBase>();
            conversionLookupDictionary["ClientMain->ContactLink"] = addressContactLinkLookup;
            List<MapBase> map = GetSpecificMap();

            // The extra column list names ContactName, which the map does not include but the
            // filter below reads by ordinal.
            using (var reader = GenerateSourceReader(map, sourceConnection, new List<string> { "ContactName" }, IDsToGet))
            {
                while (reader.Read())
                {
                    int contactNameIndex = reader.GetOrdinal("ContactName");
                    // Companies without a contact name get no link, matching the rows
                    // CompanyContactConversion processes.
                    if (!reader.IsDBNull(contactNameIndex) && !string.IsNullOrWhiteSpace(reader.GetString(contactNameIndex)))
                    {
                        base.ProcessRow(reader, conversionLookupDictionary["ClientMain->ContactLink"], destinationConnection, false, true);
                    }
                }
            }
        }

        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> result = base.BuildDynamicMappings(oldID);

            // AddressGrouping is resolved the same way as in the contact item conversions: the
            // in-memory address lookup first, then the database, with 0 meaning no address was
            // found.
            result.Add(new DynamicFieldMapping(s =>
            {
                int foreignGrouping = 0;
                Dictionary<int, IDGroupingItemBase> dictionary;
                conversionLookupDictionary.TryGetValue("ClientMain->Address", out dictionary);

                if (dictionary != null)
                {
                    IDGroupingItemBase idGroupingItemBase;
                    dictionary.TryGetValue(oldID, out idGroupingItemBase);

                    if (idGroupingItemBase != null)
                    {
                        foreignGrouping = idGroupingItemBase.Grouping;
                    }
                }

                // The fallback asks for rows mapping this old ID to the Address table and turns
                // the last matching v4ID into a grouping with TAddress.GetGrouping. It leaves 0 if
                // none match.
                if (foreignGrouping == 0)
                {
                    string sql = string.Format("Select * From {0} Where OldTable = 'ClientMain' and v4Table = '{1}' and OldID = {2}", TDataConversionLookup.DatabaseTableName, TAddress.DatabaseTableName, oldID);

                    foreach (TDataConversionLookup supplierToAddressConversion in TDataConversionLookup.GetList<TDataConversionLookup>(sql))
                    {
                        if (supplierToAddressConversion.OldID == oldID)
                        {
                            foreignGrouping = TAddress.GetGrouping(supplierToAddressConversion.v4ID);
                        }
                    }
                }

                return foreignGrouping;
            }, string.Empty, "AddressGrouping"));

            result.Add(new DynamicFieldMapping(s =>
            {
                // Zero means no contact was found, and it is then the value written to ContactID.
                int contactId = 0;

                Dictionary<int, IDGroupingItemBase> dictionary;
                conversionLookupDictionary.TryGetValue("ClientMain->Contact", out dictionary);

                if (dictionary != null)
                {
                    IDGroupingItemBase idGroupingItemBase;
                    dictionary.TryGetValue(oldID, out idGroupingItemBase);

                    if (idGroupingItemBase != null)
                    {
                        // Unlike the address mapping, this takes the entry's ID rather than its
                        // Grouping, so ContactID holds the new contact's ID itself.
                        contactId = idGroupingItemBase.ID;
                    }
                }

                if (contactId == 0)
                {
                    // Database fallback for contacts: the v4ID of the last row mapping this old ID
                    // to the Contact table is used directly as the contact ID, with no grouping
                    // conversion.
                    string sql = string.Format("Select * From {0} Where OldTable = 'ClientMain' and v4Table = '{1}' and OldID = {2}", TDataConversionLookup.DatabaseTableName, TContact.DatabaseTableName, oldID);

                    foreach (TDataConversionLookup supplierToAddressConversion in TDataConversionLookup.GetList<TDataConversionLookup>(sql))
                    {
                        if (supplierToAddressConversion.OldID == oldID)
                        {
                            contactId = supplierToAddressConversion.v4ID;
                        }
                    }
                }

                return contactId;
            }, string.Empty, "ContactID"));



            return result;
        }

        public override List<MapBase> GetSpecificMap()
        {
            // Each link is flagged as the main contact and not the invoice contact.
            return new List<MapBase>()
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                    new LiteralFieldMapping(true,"MainContact"),
                    new LiteralFieldMapping(false,"InvoiceContact")
            };
        }
    }
}
