/*
 * Turns each ClientMain row with a non-blank FaxNo into a Fax ContactItem linked to the company's
 * address. ConvertSpecificData registers an empty "ClientMain->Fax" lookup and passes each
 * qualifying row with it to the base ProcessRow. BuildDynamicMappings adds the address grouping,
 * the Fax type and a new GUID for each row. ContactItemDisplayHelper.UpdateAddressSerilization
 * reads the Fax lookup under that key.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace WelviMex.DataConversion
{
    public class CompanyAddressFaxConversion : ConversionBase
    {
        public CompanyAddressFaxConversion()
        {
        }

        public CompanyAddressFaxConversion(IConnectionSpec source, IConnectionSpec destination)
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
                return "ContactItem";
            }
        }

        /// <summary>
        /// Builds the computed columns for one source row from its old ClientMain ID; because each
        /// source field is empty, each lambda ignores s.
        /// </summary>
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> result = base.BuildDynamicMappings(oldID);
            result.Add(new DynamicFieldMapping(s =>
            {
                int foreignGrouping = 0;
                Dictionary<int, IDGroupingItemBase> dictionary;
                // The address lookup is used only if an address conversion registered it here.
                // Otherwise dictionary remains null and the grouping comes from the database.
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

                if (foreignGrouping == 0)
                {
                    // Reached when no grouping was found in memory. The lookup-table rows for this
                    // old ID and the Address table give a v4ID, which TAddress.GetGrouping
                    // converts. The last matching row wins, and no match leaves 0.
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
            }, string.Empty, "ForeignGrouping"));

            result.Add(new DynamicFieldMapping(s =>
            {
                return eContactItemTypes.Fax.ToString();
            }, string.Empty, "ContactType"));

            result.Add(new DynamicFieldMapping(s =>
            {
                // A fresh GUID is made for each row, so each run writes different values.
                return Guid.NewGuid();
            }, string.Empty, "GUID"));

            return result;
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            Dictionary<int, IDGroupingItemBase> addressTelephoneLookup = new Dictionary<int, IDGroupingItemBase>();
            // Replaces any lookup from a previous call, so this call starts with an empty
            // dictionary under that key.
            conversionLookupDictionary["ClientMain->Fax"] = addressTelephoneLookup;

            List<MapBase> map = GetSpecificMap();

            using (var reader = GenerateSourceReader(map, sourceConnection, null, IDsToGet))
            {
                while (reader.Read())
                {
                    int faxIndex = reader.GetOrdinal("FaxNo");
                    // Blank or null fax numbers are skipped, so no Fax ContactItem is made for
                    // that company and the address serialization uses the Fax global setting
                    // instead.
                    if (!reader.IsDBNull(faxIndex) && !string.IsNullOrWhiteSpace(reader.GetString(faxIndex)))
                    {
                        base.ProcessRow(reader, conversionLookupDictionary["ClientMain->Fax"], destinationConnection, false, true);
                    }
                }
            }
        }

        public override List<MapBase> GetSpecificMap()
        {
            // FaxNo becomes Value, and "[Address]" in ForeignTable marks the item as belonging to
            // an address.
            return new List<MapBase>()
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                new FieldMapping("FaxNo", "Value"),
                new LiteralFieldMapping("[Address]", "ForeignTable"),
                new LiteralFieldMapping(false, "PrivateStaffData")
            };
        }
    }
}
