/*
 * Turns each ClientMain row with a non-blank EmailAddress into an Email ContactItem tied to the
 * company's address. ConvertSpecificData registers a fresh "ClientMain->Email" lookup, streams
 * source rows built from GetSpecificMap, and passes each qualifying row with that lookup to the
 * base ProcessRow. BuildDynamicMappings supplies per-row values, chiefly the address grouping
 * found by the row's old ID. ContactItemDisplayHelper.UpdateAddressSerilization later reads the
 * lookup under the same key.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace WelviMex.DataConversion
{
    public class CompanyAddressEmailConversion : ConversionBase
    {
        public CompanyAddressEmailConversion()
        {
        }

        public CompanyAddressEmailConversion(IConnectionSpec source, IConnectionSpec destination)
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

        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            List<MapBase> result = base.BuildDynamicMappings(oldID);
            result.Add(new DynamicFieldMapping(s =>
            {
                int foreignGrouping = 0;
                Dictionary<int, IDGroupingItemBase> dictionary;
                // The in-memory address lookup is present only if an address conversion registered
                // it in conversionLookupDictionary. Otherwise dictionary stays null and only the
                // database fallback below can supply a grouping.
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
                    // Zero means not found. The fallback reads the conversion lookup table, which
                    // maps the old ClientMain ID to the new Address ID (v4ID), and
                    // TAddress.GetGrouping converts that ID. If several rows match, the last one
                    // read wins; with none the result stays 0.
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
                // ContactType stores the enum member's name, the text Email, not its numeric
                // value.
                return eContactItemTypes.Email.ToString();
            }, string.Empty, "ContactType"));

            result.Add(new DynamicFieldMapping(s =>
            {
                return Guid.NewGuid();
            }, string.Empty, "GUID"));

            return result;
        }

        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            Dictionary<int, IDGroupingItemBase> addressEmailLookup = new Dictionary<int, IDGroupingItemBase>();
            // The indexer replaces any lookup from an earlier call, so the dictionary starts empty
            // for this run.
            conversionLookupDictionary["ClientMain->Email"] = addressEmailLookup;

            List<MapBase> map = GetSpecificMap();

            using (var reader = GenerateSourceReader(map, sourceConnection, null, IDsToGet))
            {
                while (reader.Read())
                {
                    int emailIndex = reader.GetOrdinal("EmailAddress");
                    // Rows whose EmailAddress is null or whitespace never reach ProcessRow, so
                    // they get no ContactItem, and UpdateAddressSerilization falls back to the
                    // Email global setting for them.
                    if (!reader.IsDBNull(emailIndex) && !string.IsNullOrWhiteSpace(reader.GetString(emailIndex)))
                    {
                        base.ProcessRow(reader, conversionLookupDictionary["ClientMain->Email"], destinationConnection, false, true);
                    }
                }
            }

        }

        public override List<MapBase> GetSpecificMap()
        {
            // The literal "[Address]" in ForeignTable, together with the ForeignGrouping computed
            // per row, points the item at an address; PrivateStaffData is always false.
            return new List<MapBase>()
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                new FieldMapping("EmailAddress", "Value"),
                new LiteralFieldMapping("[Address]", "ForeignTable"),
                new LiteralFieldMapping(false, "PrivateStaffData")
            };
        }
    }
}
