/*
 * Converts free-text notes from several source tables into Note records. NotesConversion sets the
 * default ClientMain source table and the base ID and Notes mappings. TestInstumentsNotes,
 * CompanyNotes and ReminderNotes each override the source table and add a ForeignTable literal.
 * Each also adds a dynamic ForeignID mapping that finds the new ID of the record owning the note.
 * Their ConvertSpecificData methods register a lookup dictionary in the shared
 * conversionLookupDictionary and pass only rows with non-blank Notes to ProcessRow. The ForeignID
 * lookups read dictionaries filled by earlier conversions, and query the stored lookup table when
 * those give nothing.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace WelviMex.DataConversion
{
	// *************
	// *** NOTES ***
	// *************

	public abstract class NotesConversion : ConversionBase
	{
		public override string SourceTable => "ClientMain";
		public override string DestinationTable => "Note";

		// Inherited from ConversionBase
		public override List<MapBase> GetSpecificMap()
		{
			return new List<MapBase>
			{
				new FieldMapping("ID", "PreviouslyAllocatedID"),
				new FieldMapping("Notes", "Notes_PlainText")
			};
		}
	}

	/// <summary>
	/// Converts notes attached to test instruments into notes whose foreign table is Equipment.
	/// </summary>
	public class TestInstumentsNotes : NotesConversion
	{
		public TestInstumentsNotes()
		{

		}

		/// <summary>
		/// Sets the shared connection specs; the parameterless constructor leaves them as they are.
		/// </summary>
		public TestInstumentsNotes(IConnectionSpec source, IConnectionSpec destination)
		{
			SourceConnection = source;
			DestinationConnection = destination;
		}

		// Inherited from NotesConversion
		public override string SourceTable => "TestInstruments";

		protected override List<MapBase> BuildDynamicMappings(int oldID)
		{
			var toReturn = base.BuildDynamicMappings(oldID);
			// ForeignID comes from oldID, the source record ID given to BuildDynamicMappings, not
			// from the column value s; the empty source field means no column is selected for it.
			// For example, if old instrument 7 was recorded as new equipment 42, the note gets
			// ForeignID 42.
			toReturn.Add(new DynamicFieldMapping((s) =>
			{
				int result = 0;
				Dictionary<int, IDGroupingItemBase> dic = null;
				// This key must match, spelling included, the key used by the conversion that
				// fills the equipment lookup; otherwise only the table fallback is used.
				conversionLookupDictionary.TryGetValue("TestInstuments->Equipment", out dic);
				if (dic != null)
				{
					IDGroupingItemBase pair = null;
					dic.TryGetValue(oldID, out pair);
					if (pair != null)
						result = pair.ID;
				}

				// Falls back to the stored lookup rows; if several rows match, the last one wins,
				// and the result stays 0 if none match.
				if (result == 0)
				{
					var variyingIDs = TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'TestInstuments' and v4Table = '{TEquipment.DatabaseTableName}' and OldID = {oldID}");

					foreach (var variyingID in variyingIDs)
					{
						if (variyingID.OldID == oldID)
						{
							result = variyingID.v4ID;
						}
					}
				}

				return result;
			}, string.Empty, "ForeignID"));

			return toReturn;
		}

		// Inherited from NotesConversion/ConversionBase
		public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
		{
			Dictionary<int, IDGroupingItemBase> itemConversionDic = new Dictionary<int, IDGroupingItemBase>();
			conversionLookupDictionary[$"TestInstumentNotes->Note"] = itemConversionDic;

			var map = GetSpecificMap();
			var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
			try
			{
				while (sourceReader.Read())
				{
					// Notes is always in the select list because the base map includes it.
					int nullCheck = sourceReader.GetOrdinal("Notes");
					// Skips null, empty and whitespace-only notes such as "   ", so no empty Note
					// records are created.
					if (!sourceReader.IsDBNull(nullCheck) && !string.IsNullOrWhiteSpace(sourceReader.GetString(nullCheck)))
					{
						ProcessRow(sourceReader, conversionLookupDictionary[$"TestInstumentNotes->Note"], destinationConnection);
					}

				}
			}
			finally
			{
				sourceReader.Close();
				sourceReader.Dispose();
			}
		}

		// Inherited from NotesConversion
		public override List<MapBase> GetSpecificMap()
		{
			var toReturn = base.GetSpecificMap();
			// Appended after the base mappings, so ID and Notes keep their positions.
			toReturn.Add(new LiteralFieldMapping("[Equipment]", "ForeignTable"));

			return toReturn;
		}
	}

	/// <summary>
	/// Converts client notes from ClientMain into notes whose foreign table is Company.
	/// </summary>
	public class CompanyNotes : NotesConversion
	{
		public CompanyNotes()
		{

		}

		public CompanyNotes(IConnectionSpec source, IConnectionSpec destination)
		{
			SourceConnection = source;
			DestinationConnection = destination;
		}

		// Inherited from NotesConversion
		public override string SourceTable => "ClientMain";

		protected override List<MapBase> BuildDynamicMappings(int oldID)
		{
			var toReturn = base.BuildDynamicMappings(oldID);
			// Resolves the company from oldID through "ClientMain->Company" first, then through
			// the stored lookup table; the result is 0 when neither has an entry.
			toReturn.Add(new DynamicFieldMapping((s) =>
			{
				int result = 0;
				Dictionary<int, IDGroupingItemBase> dic = null;
				conversionLookupDictionary.TryGetValue("ClientMain->Company", out dic);
				if (dic != null)
				{
					IDGroupingItemBase pair = null;
					dic.TryGetValue(oldID, out pair);
					if (pair != null)
						result = pair.ID;
				}

				if (result == 0)
				{
					var variyingIDs = TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'ClientMain' and v4Table = '{TCompany.DatabaseTableName}' and OldID = {oldID}");

					foreach (var variyingID in variyingIDs)
					{
						if (variyingID.OldID == oldID)
						{
							result = variyingID.v4ID;
						}
					}
				}

				return result;
			}, string.Empty, "ForeignID"));

			return toReturn;
		}

		// Inherited from NotesConversion/ConversionBase
		public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
		{
			Dictionary<int, IDGroupingItemBase> itemConversionDic = new Dictionary<int, IDGroupingItemBase>();
			// This key names the dictionary passed to ProcessRow for company notes.
			conversionLookupDictionary[$"CompanyNotes->Note"] = itemConversionDic;

			var map = GetSpecificMap();
			var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
			try
			{
				while (sourceReader.Read())
				{
					int nullCheck = sourceReader.GetOrdinal("Notes");
					// Only rows with a non-blank Notes value are converted.
					if (!sourceReader.IsDBNull(nullCheck) && !string.IsNullOrWhiteSpace(sourceReader.GetString(nullCheck)))
					{
						ProcessRow(sourceReader, conversionLookupDictionary[$"CompanyNotes->Note"], destinationConnection);
					}

				}
			}
			finally
			{
				sourceReader.Close();
				sourceReader.Dispose();
			}
		}

		// Inherited from NotesConversion
		public override List<MapBase> GetSpecificMap()
		{
			var toReturn = base.GetSpecificMap();
			// Sets the foreign table that goes with the company ID produced by the dynamic
			// mapping.
			toReturn.Add(new LiteralFieldMapping("[Company]", "ForeignTable"));

			return toReturn;
		}
	}

	/// <summary>
	/// Converts notes from the Reminders table into notes linked to certificate reminders.
	/// </summary>
	public class ReminderNotes : NotesConversion
	{
		public ReminderNotes()
		{

		}

		public ReminderNotes(IConnectionSpec source, IConnectionSpec destination)
		{
			SourceConnection = source;
			DestinationConnection = destination;
		}

		// Inherited from NotesConversion
		public override string SourceTable => "Reminders";

		protected override List<MapBase> BuildDynamicMappings(int oldID)
		{
			var toReturn = base.BuildDynamicMappings(oldID);
			// Looks up oldID in "Reminders->CertificateReminders" and falls back to the stored
			// lookup table; the result stays 0 if neither has an entry.
			toReturn.Add(new DynamicFieldMapping((s) =>
			{
				int result = 0;
				Dictionary<int, IDGroupingItemBase> dic = null;
				conversionLookupDictionary.TryGetValue("Reminders->CertificateReminders", out dic);
				if (dic != null)
				{
					IDGroupingItemBase pair = null;
					dic.TryGetValue(oldID, out pair);
					if (pair != null)
						result = pair.ID;
				}

				if (result == 0)
				{
					var variyingIDs = TBase.GetList<TDataConversionLookup>($"Select * From {TDataConversionLookup.DatabaseTableName} Where OldTable = 'Reminders' and v4Table = '{TCertificateReminder.DatabaseTableName}' and OldID = {oldID}");

					foreach (var variyingID in variyingIDs)
					{
						if (variyingID.OldID == oldID)
						{
							result = variyingID.v4ID;
						}
					}
				}

				return result;
			}, string.Empty, "ForeignID"));

			return toReturn;
		}

		// Inherited from NotesConversion/ConversionBase
		public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
		{
			Dictionary<int, IDGroupingItemBase> itemConversionDic = new Dictionary<int, IDGroupingItemBase>();
			conversionLookupDictionary[$"CompanyNotes->Note"] = itemConversionDic;

			var map = GetSpecificMap();
			var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
			try
			{
				while (sourceReader.Read())
				{
					int nullCheck = sourceReader.GetOrdinal("Notes");
					// Only rows with a non-blank Notes value are converted.
					if (!sourceReader.IsDBNull(nullCheck) && !string.IsNullOrWhiteSpace(sourceReader.GetString(nullCheck)))
					{
						ProcessRow(sourceReader, conversionLookupDictionary[$"CompanyNotes->Note"], destinationConnection);
					}

				}
			}
			finally
			{
				sourceReader.Close();
				sourceReader.Dispose();
			}
		}

		// Inherited from NotesConversion
		public override List<MapBase> GetSpecificMap()
		{
			var toReturn = base.GetSpecificMap();
			// Adds the certificate reminder table as the ForeignTable, matching the ForeignID above.
			toReturn.Add(new LiteralFieldMapping(TCertificateReminder.DatabaseTableName, "ForeignTable"));

			return toReturn;
		}
	}
}
