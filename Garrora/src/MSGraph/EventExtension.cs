using Garrora.Controls.Schedule.Core;
using Microsoft.Graph;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using static Garrora.MSGraph.DBHelper.MSGraphDBHelper;

namespace Garrora.MSGraph
{
    using TAppointment = Garrora.Controls.Schedule.Core.TAppointment;

    /// <summary>
    /// Extension helpers that store the application's metadata on Graph events in a single open
    /// extension, plus checksum, appointment and category helpers.
    /// </summary>
    public static class EventExtension
    {
        /// <summary>
        /// Extension name used to recognise events as the application's own; GetExtension and
        /// GetExtensionData compare against this exact string, so changing it orphans data already
        /// stored on events. It is the client's own name for the extension, which its queries
        /// filter and expand on.
        /// </summary>
        private static readonly string _garroraEventExtension = MSGraphClient._garroraEventExtension;

        /// <summary>
        /// Keys inside the open extension's AdditionalData; renaming one makes values already
        /// stored under the old key unreadable.
        /// </summary>
        private static readonly string _garroraIDExtensionKey = "GarroraID";
        private static readonly string _garroraTableExtensionKey = "GarroraTable";
        private static readonly string _garroraModifiedExtensionKey = "GarroraModified";
        private static readonly string _garroraDBGUIDExtensionKey = "GarroraDBGUID";
        private static readonly string _garroraChecksumExtensionKey = "GarroraChecksum";
        private static readonly string _garroraVersionExtensionKey = "GarroraVersion";

        /// <summary>
        /// Declared alongside the extension keys but not read by any method in this class.
        /// </summary>
        private static readonly string _garroraEventFlagExtensionPrefix = "com.cliksoftware.flag";
        private static readonly string _garroraFlagExtensionKey = "GarroraFlag";


        /// <summary>
        /// To recognise a garrora event, we add an openextension with a custom name
        /// </summary>
        public static string GetGarroraEventExtensionID()
        {
            return _garroraEventExtension;
        }

        /// <summary>
        /// Get our GARRORA openextenion on this event
        /// Garrora events will always have this extension. Some other systems also create these using a prexfix com.cliksoftware.etc
        /// </summary>
        public static OpenTypeExtension? GetExtension(this Event ev)
        {
            if (ev.Extensions == null)
            {
                return null;
            }

            // Each extension is cast to OpenTypeExtension, so an extension of any other type in
            // the collection throws an InvalidCastException here.
            foreach (OpenTypeExtension extension in ev.Extensions.ToList())
            {
                //The id comes back Microsoft.OutlookServices.OpenTypeExtension.name without our manual name
                string extenionName = extension.ExtensionName != null ? extension.ExtensionName : extension.Id.Replace("Microsoft.OutlookServices.OpenTypeExtension.", "");
                // Only the exact name matches; other extensions that share the com.cliksoftware
                // prefix are skipped.
                if (extenionName == _garroraEventExtension)
                {
                    return extension;
                }
            }

            return null;
        }


        /// <summary>
        /// Flags can be added to events to highlight certain behaviours
        /// e.g. this event is read-only
        /// e.g. this event is custom - don't synchronise
        /// </summary>
        public static void SetExtensionFlag(this Event ev, string flagCode)
        {
            // Passing null selects the default extension, so flags live alongside the ID and
            // checksum values.
            ev.SetExtensionData(_garroraFlagExtensionKey, flagCode, null);
        }

        /// <summary>
        /// Set extenion data on the event
        /// </summary>
        /// <param name="ev">Event to update</param>
        /// <param name="key">key to set</param>
        /// <param name="value">value to set</param>
        /// <param name="customExtensionName">use a custom extension named this instead of the garrora extension - useful for parsing data from other apps e.g. .com.yourcompany</param>
        public static void SetExtensionData(this Event ev, string key, object value, string? customExtensionName = null)
        {
            // Writes go to the named custom extension when one is given, but GetExtensionData
            // always reads from the default extension.
            var extensionName = customExtensionName != null ? customExtensionName : _garroraEventExtension;

            bool validExtensionExisted = false;
            if (ev.Extensions == null)
            {
                //If no extensions exist, create an empty collection
                ev.Extensions = new EventExtensionsCollectionPage();
            }

            // Matches on ExtensionName, falling back to the Id when ExtensionName is null, as the
            // readers do.
            foreach (OpenTypeExtension extension in ev.Extensions.ToList())
            {
                string existingName = extension.ExtensionName != null ? extension.ExtensionName : extension.Id.Replace("Microsoft.OutlookServices.OpenTypeExtension.", "");
                if (existingName == extensionName)
                {
                    //add to existing collection
                    extension.AdditionalData[key] = value;
                    validExtensionExisted = true;
                    // Stop at the first match so a key is written to only one extension.
                    break;
                }
            }


            //If the garrora extension does not exist, add it with the additional data
            if (!validExtensionExisted)
            {
                ev.Extensions.Add(new OpenTypeExtension()
                {
                    ExtensionName = extensionName,
                    //https://github.com/microsoftgraph/msgraph-sdk-dotnet-core/issues/230
                    //The constructor initialises AdditionalData to an empty dictionary
                    //This is problematic for some reason in serialisation!
                    //Work around seems to be to always drop this Dictionary into the object creator
                    AdditionalData = new Dictionary<string, object>()
                    {
                        { key, value },
                    },
                });
            }
        }

        /// <summary>
        /// Get extension data from the event
        /// </summary>
        /// <param name="ev">Event to fetch data from</param>
        /// <param name="key">key to fetch</param>
        public static object? GetExtensionData(this Event? ev, string key)
        {
            if (ev == null || ev.Extensions == null)
            {
                return null;
            }
            foreach (OpenTypeExtension extension in ev.Extensions.ToList())
            {
                //The id comes back Microsoft.OutlookServices.OpenTypeExtension.name without our manual name
                string extenionName = extension.ExtensionName != null ? extension.ExtensionName : extension.Id.Replace("Microsoft.OutlookServices.OpenTypeExtension.", "");
                // The first extension whose name matches decides the result, even when the key is
                // missing from it.
                if (extenionName == _garroraEventExtension)
                {
                    if (extension.AdditionalData.ContainsKey(key))
                    {
                        return extension.AdditionalData[key];
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            return null;
        }


        public static string? GetGarroraFlag(this Event ev)
        {
            var result = ev.GetExtensionData(_garroraFlagExtensionKey);
            // A missing extension and a missing key both give null, so callers cannot tell them
            // apart.
            if (result == null)
            {
                return null;
            }
            return result.ToString();
        }


        public static void SetGarroraID(this Event ev, string id)
        {
            ev.SetExtensionData(_garroraIDExtensionKey, id);
        }

        public static string? GetGarroraID(this Event ev)
        {
            var result = ev.GetExtensionData(_garroraIDExtensionKey);
            if (result == null)
            {
                return null;
            }
            return result.ToString();
        }


        public static void SetGarroraModified(this Event ev, string id)
        {
            ev.SetExtensionData(_garroraModifiedExtensionKey, id);
        }

        public static string? GetGarroraModified(this Event ev)
        {
            var result = ev.GetExtensionData(_garroraModifiedExtensionKey);
            if (result == null)
            {
                return null;
            }
            return result.ToString();
        }


        public static void SetGarroraTable(this Event ev, string table)
        {
            ev.SetExtensionData(_garroraTableExtensionKey, table);
        }

        public static string? GetGarroraTable(this Event ev)
        {
            var result = ev.GetExtensionData(_garroraTableExtensionKey);
            if (result == null)
            {
                return null;
            }
            return result.ToString();
        }


        public static void SetGarroraDBGUID(this Event ev, string guid)
        {
            ev.SetExtensionData(_garroraDBGUIDExtensionKey, guid);
        }

        public static string? GetGarroraDBGUID(this Event ev)
        {
            var result = ev.GetExtensionData(_garroraDBGUIDExtensionKey);
            if (result == null)
            {
                return null;
            }
            return result.ToString();
        }


        public static void SetGarroraVersion(this Event ev, string version)
        {
            ev.SetExtensionData(_garroraVersionExtensionKey, version);
        }

        public static string? GetGarroraVersion(this Event ev)
        {
            var result = ev.GetExtensionData(_garroraVersionExtensionKey);
            if (result == null)
            {
                return null;
            }
            return result.ToString();
        }

        public static void SetGarroraChecksum(this Event ev, string checksum)
        {
            ev.SetExtensionData(_garroraChecksumExtensionKey, checksum);
        }

        public static string? GetGarroraChecksum(this Event ev)
        {
            var result = ev.GetExtensionData(_garroraChecksumExtensionKey);
            if (result == null)
            {
                return null;
            }
            return result.ToString();
        }


        /// <summary>
        /// Checksum is a custom openextension on this event to determine if this event has been changed since we last retrieved it.
        /// It is NOT reliant to modified datetimes on either the GARRORA or Outlook sides.
        /// Why? Because creator info and modified datetimes (which could be set in another client or another timezone!) can cause 
        /// the event to appear to be modified when it was not. Furthermore, we don't care about certain parameters like
        /// private 
        /// </summary>
        public static string GenerateChecksum(this Event ev)
        {
            // Only the start and end times, subject, ShowAs and categories feed the hash; the
            // body, attendees and location can change without changing the checksum.
            List<byte> garroraChecksumByteArray = new List<byte>();

            //garrora will always save v1 or newer clicklitestandard event objects back in timeUTC format
            //so this will convert the timezoned event time back to UTC which garrora will be expecting
            DateTime utcDateTime = MSGraphHelper.DateTimeTimeZoneToUTC(ev.Start, ev.IsAllDay ?? false);
            // The start is converted to UTC before being hashed, so the same instant sent in
            // another time zone gives the same checksum.
            if (ev.Start != null && ev.Start.DateTime != null)
            {
                garroraChecksumByteArray.AddRange(Encoding.UTF8.GetBytes(utcDateTime.ToString(MSGraphClient._graphDateTimeFormat)));
            }
            if (ev.End != null && ev.End.DateTime != null)
            {
                // The end is hashed as the start is, so a changed end time or duration changes it.
                garroraChecksumByteArray.AddRange(Encoding.UTF8.GetBytes(MSGraphHelper.DateTimeTimeZoneToUTC(ev.End, ev.IsAllDay ?? false).ToString(MSGraphClient._graphDateTimeFormat)));
            }
            if (ev.Subject != null)
            {
                garroraChecksumByteArray.AddRange(Encoding.UTF8.GetBytes(ev.Subject));
            }
            if (ev.ShowAs != null)
            {
                // ShowAs adds a single byte holding its enum value, so reordering that enum
                // changes every checksum.
                garroraChecksumByteArray.Add((byte)ev.ShowAs);
            }
            if (ev.Categories != null && ev.Categories.ToList().Count > 0)
            {
                // Categories are sorted first, so their order on the event does not affect the
                // hash.
                foreach (var item in ev.Categories.OrderBy(x => x))
                {
                    garroraChecksumByteArray.AddRange(Encoding.UTF8.GetBytes(item));
                }
            }



            // The result is 64 uppercase hex characters, e.g. a 32-byte hash "AB-01-..." becomes
            // "AB01...".
            return BitConverter.ToString(SHA256.Create().ComputeHash(garroraChecksumByteArray.ToArray())).Replace("-", "");
        }

        /// <summary>
        /// Does this event's checksum match the checksum property?
        /// </summary>
        public static bool MatchesGarroraChecksum(this Event ev)
        {
            // An event with no stored checksum returns null, which never equals a generated hash,
            // so it always counts as changed.
            return ev.GenerateChecksum() == ev.GetGarroraChecksum();
        }

        /// <summary>
        /// Does this event's checksum match the checksum string passed in
        /// </summary>
        public static bool MatchesChecksum(this Event ev, string checkSumToMatch)
        {
            return ev.GenerateChecksum() == checkSumToMatch;
        }

        public static DateTime GetStart(this Event ev)
        {
            // The date text is parsed without its TimeZone field, so the result has
            // DateTimeKind.Unspecified and is not converted; a null Start throws.
            return DateTime.Parse(ev.Start.DateTime);
        }

        public static DateTime GetEnd(this Event ev)
        {
            return DateTime.Parse(ev.End.DateTime);
        }


        /// <summary>
        /// If delta tokens are used, we receieve a list of all events (Event type) but where removed is true, this contains no fields apart from the ID
        /// </summary>
        public static bool IsRemovalNotification(this Event ev)
        {
            // Removal entries from a delta query carry only the ID, so check for this before
            // reading any other field.
            return ev.AdditionalData.ContainsKey("@removed");
        }


        /// <summary>
        /// To be able to use events in the garrora diary, they need to be translated to garrora appointments
        /// </summary>
        public static TAppointment ToAppointment(this Event ev, Font defaultFont, int defaultResourceID, int outlookAppearanceID)
        {
            var start = MSGraphHelper.DateTimeTimeZoneToGMT(ev.Start);
            var end = MSGraphHelper.DateTimeTimeZoneToGMT(ev.End);

            // An all-day event's end is exclusive on the next day, so one day is taken off to get
            // the appointment's last day, e.g. a one-day event ending on the 6th becomes an
            // appointment ending on the 5th.
            return new TAppointment(defaultFont, start, ev.IsAllDay.GetValueOrDefault() ? end.AddDays(-1) : end)
            {
                AllDay = ev.IsAllDay.GetValueOrDefault(),
                Subject = ev.Subject,
                IsRecurring = ev.Type != EventType.SingleInstance,
                OccurenceChanged = ev.Type == EventType.Exception,
                HasExceptions = ev.Type == EventType.Exception,
                ApperanceID = outlookAppearanceID,
                ResourceID = defaultResourceID,
            };
        }


        public static void AddCategory(this Event ev, string categoryName)
        {
            if (ev.Categories == null)
            {
                ev.Categories = new List<string>();
            }
            // A category already present is not added twice; the match is case-sensitive.
            if (ev.Categories.Contains(categoryName))
            {
                return;
            }
            // The list is copied and reassigned instead of being added to in place, since the
            // existing IEnumerable may be read-only.
            var categoryList = ev.Categories.ToList();
            categoryList.Add(categoryName);
            ev.Categories = categoryList;
        }

    }
}
