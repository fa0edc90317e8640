/*
 * Converts Addresses records into Address records owned by companies. ConvertSpecificData
 * registers a new "Addresses->Address" dictionary in the shared lookup, then passes every source
 * row to ProcessRow. The dynamic ForeignID mapping resolves the source ClientID through the
 * "ClientMain->Company" lookup or the stored lookup table, so addresses can only be linked to
 * clients that are already converted. The static mappings copy the address lines and set a fixed
 * country code and fixed address flags.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace WelviMex.DataConversion
{
	public class SiteAddressConversion : ConversionBase
	{
		public override string SourceTable => "Addresses";
		public override string DestinationTable => "Address";

		public SiteAddressConversion()
		{

		}

		public override event DataImportedHandler DataImported;

		public SiteAddressConversion(IConnectionSpec source, IConnectionSpec destination)
		{
			SourceConnection = source;
			DestinationConnection = destination;
		}

		protected override List<MapBase> BuildDynamicMappings(int oldID)
		{
			var toReturn = base.BuildDynamicMappings(oldID);

			toReturn.Add(new DynamicFieldMapping((s) =>
			{
				int intS;
				int.TryParse(s.ToString(), out intS);

				int result = 0;
				// Only a ClientID that parses to a positive number is looked up; otherwise
				// ForeignID is 0.
				if (intS > 0)
				{
					Dictionary<int, IDGroupingItemBase> dic = null;
					conversionLookupDictionary.TryGetValue("ClientMain->Company", out dic);
					if (dic != null)
					{
						IDGroupingItemBase pair = null;
						// The lookup key comes from casting s to int, which works only when
						// ClientID arrives as a boxed int; the parsed value above is used only as
						// the gate.
						dic.TryGetValue((int)s, out pair);
						if (pair != null)
							result = pair.ID;
					}

					// Falls back to the stored lookup rows when the in-memory dictionary gave
					// nothing; if several rows match, the last one wins.
					if (result == 0)
					{
						var variyingIDs = TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'ClientMain' and v4Table = '{TCompany.DatabaseTableName}' and OldID = {(int)s}");

						foreach (var variyingID in variyingIDs)
						{
							if (variyingID.OldID == (int)s)
							{
								result = variyingID.v4ID;
							}
						}
					}
				}
				return result;
			}, "ClientID", "ForeignID"));

			return toReturn;
		}

		// Inherited from ConversionBase
		public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
		{
			int i = 0;
			Dictionary<int, IDGroupingItemBase> itemConversionDic = new Dictionary<int, IDGroupingItemBase>();
			// Registered before reading so ProcessRow fills it under "Addresses->Address" for
			// later lookups.
			conversionLookupDictionary[$"{SourceTable}->{DestinationTable}"] = itemConversionDic;

			var map = GetSpecificMap();
			var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
			try
			{
				while (sourceReader.Read())
				{
					i++;
					ProcessRow(sourceReader, conversionLookupDictionary[$"{SourceTable}->{DestinationTable}"], destinationConnection);
				}
			}
			finally
			{
				// The finally block closes the reader even if a row fails to process.
				sourceReader.Close();
				sourceReader.Dispose();
			}
		}

		// Inherited from ConversionBase
		public override List<MapBase> GetSpecificMap()
		{
			// The literal mappings write fixed values with no source column: Company as the
			// foreign table, GB as the country code, and false for both address flags.
			return new List<MapBase>
			{
				new FieldMapping("ID", "PreviouslyAllocatedID"),
				new FieldMapping("Description"),
				new FieldMapping("Add1", "Line1"),
				new FieldMapping("Add2", "Line2"),
				new FieldMapping("Add3", "Line3"),
				new FieldMapping("Town"),
				new FieldMapping("County"),
				new FieldMapping("PostCode"),
				new LiteralFieldMapping("[Company]", "ForeignTable"),
				new LiteralFieldMapping("GB", "CountryCode"), // Hardcoded as the old database doesn't use different counry codes
				new LiteralFieldMapping(false, "MainAddress"), // Hardcoded as the old database doesn't support multiple address anyway
				new LiteralFieldMapping(false, "InvoiceAddress"), // Hardcoded as the old database doesn't support multiple address anyway
            };
		}
	}
}
