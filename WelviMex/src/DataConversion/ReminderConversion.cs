/*
 * Copies reminder rows into CertificateReminder. ConvertSpecificData passes each source row to
 * ProcessRow with a new lookup under the Reminders->CertificateReminders key and raises
 * DataImported after each row. Beside the plain field mappings, BuildDynamicMappings turns the old
 * numeric type code into an eCertificateReminderType and the old client ID into a new company ID.
 * The client mapping first checks the ClientMain->Company lookup, which is filled only if clients
 * were converted earlier in the same run. Otherwise it queries the stored conversion lookup table.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Garrora;
using Garrora.Data;


namespace WelviMex.DataConversion
{
    public class ReminderConversion : ConversionBase
    {
        public override string SourceTable => "Reminders";

        public override string DestinationTable => "CertificateReminder";

        public override event DataImportedHandler DataImported;

        public ReminderConversion()
        {

        }

        public ReminderConversion(IConnectionSpec source, IConnectionSpec destination)
        {
            SourceConnection = source;
            DestinationConnection = destination;
        }

        /// <summary>
        /// With no ID list, progress reports the count so far as the total.
        /// </summary>
        public override void ConvertSpecificData(DbConnection destinationConnection, DbConnection sourceConnection, List<int> IDsToGet = null)
        {
            int processedCount = 0;

            var lookup = new Dictionary<int, IDGroupingItemBase>();
            // A new dictionary replaces anything an earlier call left under this key.
            conversionLookupDictionary["Reminders->CertificateReminders"] = lookup;

            var map = GetSpecificMap();

            var sourceReader = GenerateSourceReader(map, sourceConnection, null, IDsToGet);
            try
            {
                while (sourceReader.Read())
                {
                    processedCount++;
                    base.ProcessRow(sourceReader, conversionLookupDictionary["Reminders->CertificateReminders"],
                        destinationConnection, false);

                    if (DataImported != null)
                    {
                        DataImported(typeof(ReminderConversion), processedCount, IDsToGet?.Count ?? processedCount);
                    }
                }
            }
            finally
            {
                // Close and Dispose sit in finally so the reader is released even when ProcessRow
                // throws.
                sourceReader.Close();
                sourceReader.Dispose();
            }
        }
        protected override List<MapBase> BuildDynamicMappings(int oldID)
        {
            var map = base.BuildDynamicMappings(oldID);

            // Reads the source Type column and writes ReminderType.
            map.Add(new DynamicFieldMapping(
                s =>
                {
                    // Old codes 1–4 and 5–8 fold onto the same four types. For example, 6 becomes
                    // Service. Any other value becomes CertificateRenewal.
                    switch (System.Convert.ToInt32(s))
                    {
                        case 1:
                        case 5:
                            return eCertificateReminderType.CertificateRenewal;
                        case 2:
                        case 6:
                            return eCertificateReminderType.Service;
                        case 3:
                        case 7:
                            return eCertificateReminderType.Maintenance;
                        case 4:
                        case 8:
                            return eCertificateReminderType.Call;
                        default:
                            return eCertificateReminderType.CertificateRenewal;
                    }
                },
                "Type",
                "ReminderType"));

            // Reads ClientID and writes CompanyID. It returns 0 when the value does not parse, is
            // zero or negative, or finds no match anywhere. For example, old client 12 with a
            // ClientMain->Company entry whose ID is 40 gives 40 without querying the database.
            map.Add(new DynamicFieldMapping(s =>
            {
                var oldClientID = 0;
                // A failed parse leaves oldClientID at 0, which skips both lookups and returns 0.
                Int32.TryParse(s.ToString(), out oldClientID);

                var newClientID = 0;

                if (oldClientID > 0)
                {
                    Dictionary<int, IDGroupingItemBase> lookupDictionaryClients = null;
                    // The variable stays null when client conversion has not registered this key,
                    // and control then falls to the database query.
                    conversionLookupDictionary.TryGetValue("ClientMain->Company", out lookupDictionaryClients);

                    if (lookupDictionaryClients != null)
                    {
                        IDGroupingItemBase newData = null;
                        lookupDictionaryClients.TryGetValue(oldClientID, out newData);
                        if (newData != null)
                        {
                            newClientID = newData.ID;
                        }
                    }

                    // A found entry whose ID is 0 also leads to the query, because only
                    // newClientID is checked here.
                    if (newClientID == 0)
                    {
                        // fall back to old method
                        foreach (var conversionResult in TBase.GetList<TDataConversionLookup>("Select * From " + TDataConversionLookup.DatabaseTableName + " Where OldTable = 'ClientMain' and v4Table = '" + TCompany.DatabaseTableName + "' and OldID = " + oldClientID))
                        {
                            // The query already filters on OldID, so this check agrees with it. If
                            // several rows match, the last one read sets the result.
                            if (conversionResult.OldID == oldClientID)
                            {
                                newClientID = conversionResult.v4ID;

                            }
                        }
                    }
                }

                return newClientID;
            },
                "ClientID",
                "CompanyID"));


            return map;
        }
        public override List<MapBase> GetSpecificMap()
        {
            // ID is kept as PreviouslyAllocatedID. Type and ClientID are left to the dynamic
            // mappings, which convert them and do not copy them.
            var toReturn = new List<MapBase>
            {
                new FieldMapping("ID", "PreviouslyAllocatedID"),
                new FieldMapping("Title"),
                new FieldMapping("RemindPeriod","ReminderDays"),
                new FieldMapping("DueDate","ReminderDueDate"),
                new FieldMapping("Enabled","ReminderEnabled")
            };


            return toReturn;
        }
    }
}
