/*
 * Converts LinkedDocuments records into Document records. ConvertSpecificData registers a new
 * lookup dictionary under "LinkedDocuments->Document" in the shared conversionLookupDictionary,
 * then passes each source row to ProcessRow. BuildDynamicMappings adds two computed fields:
 * ForeignID, resolved from the source ClientID through the company lookup or the stored lookup
 * table, and IsFolder, which is derived from LinkType. The static mappings copy Title into both
 * Filename and Description.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace WelviMex.DataConversion
{
	public class DocumentsConversion : ConversionBase
	{
		public override string SourceTable => "LinkedDocuments";
		public override string DestinationTable => "Document";

		// Inherited from ConversionBase
		public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
		{
			Dictionary<int, IDGroupingItemBase> itemConversionDic = new Dictionary<int, IDGroupingItemBase>();
			// The dictionary is registered before reading starts, so ProcessRow can fill it
			// through the shared lookup under the same key.
			conversionLookupDictionary[$"{SourceTable}->{DestinationTable}"] = itemConversionDic;

			var map = GetSpecificMap();
			var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
			try
			{
				while (sourceReader.Read())
				{
					ProcessRow(sourceReader, conversionLookupDictionary[$"{SourceTable}->{DestinationTable}"], destinationConnection);
				}
			}
			finally
			{
				// The finally block closes the reader even when ProcessRow throws.
				sourceReader.Close();
				sourceReader.Dispose();
			}
		}

		protected override List<MapBase> BuildDynamicMappings(int oldID)
		{
			var toReturn = base.BuildDynamicMappings(oldID);
			toReturn.Add(new DynamicFieldMapping((s) =>
			{
				int intS;
				// TryParse leaves 0 on failure, so an empty or non-numeric ClientID skips the
				// lookups and gives ForeignID 0.
				int.TryParse(s.ToString(), out intS);

				int result = 0;
				if (intS > 0)
				{
					Dictionary<int, IDGroupingItemBase> dic = null;
					// The in-memory lookup holds entries only once the ClientMain to Company
					// conversion has run in this session.
					conversionLookupDictionary.TryGetValue("ClientMain->Company", out dic);
					if (dic != null)
					{
						IDGroupingItemBase pair = null;
						dic.TryGetValue(intS, out pair);
						if (pair != null)
							result = pair.ID;
					}

					// Falls back to the stored lookup table; if several rows match, the last one
					// wins, and the result stays 0 if none match.
					if (result == 0)
					{
						var variyingIDs = TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'ClientMain' and v4Table = '{TCompany.DatabaseTableName}' and OldID = {intS}");

						foreach (var variyingID in variyingIDs)
						{
							if (variyingID.OldID == intS)
							{
								result = variyingID.v4ID;
							}
						}
					}
				}
				return result;
			}, "ClientID", "ForeignID"));

			toReturn.Add(new DynamicFieldMapping((s) =>
			{
				// Compares the string form, so a LinkType of 2 or "2" gives true and any other
				// value gives false.
				return s.ToString() == "2" ? true : false;
			}, "LinkType", "IsFolder"));

			return toReturn;
		}

		// Inherited from ConversionBase
		public override List<MapBase> GetSpecificMap()
		{
			return new List<MapBase>
			{
				new FieldMapping("ID", "PreviouslyAllocatedID"),
				new FieldMapping("Title", "Filename"),
				new FieldMapping("Title", "Description"),
				new FieldMapping("FilePath", "FileLocation"),
				new LiteralFieldMapping("[Company]", "ForeignTable")
			};
		}
	}
}
