/*
 * Holds the helpers around syncing with the remote service: a completion report type for
 * asynchronous requests, GPS ping retrieval in blocking and asynchronous forms, and the scheduling
 * checks for automatic syncs. Both ping paths merge downloaded pings into local records the same
 * way, one record per user. The asynchronous path hands _GetGPSPingASyncCallback to
 * Request.beginRequest, which runs it on the response thread and then reports a
 * SkynetASyncComplete. NextSync and EveningRunRequired read only settings and the clock.
 */
using System;
using Garrora.Data;
using System.Threading;
using Garrora.Search;
using System.Globalization;

namespace Garrora.Skynet
{
    public class Tools
    {
		public delegate void SkynetASyncCompleteDelegate(SkynetASyncComplete ASyncCompleteStatus);

        /// <summary>
        /// Outcome passed to SkynetASyncCompleteDelegate once an asynchronous request finishes;
        /// Exception is set only when the code reports a failure.
        /// </summary>
        public class SkynetASyncComplete
        {
            public eSkynetASyncCompleteStatusCode SkynetASyncCompleteStatusCode { get; private set; }
            public Exception Exception { get; private set; }

            public SkynetASyncComplete(eSkynetASyncCompleteStatusCode skynetASyncCompleteStatusCode) : this(skynetASyncCompleteStatusCode, null)
            { }

            public SkynetASyncComplete(eSkynetASyncCompleteStatusCode skynetASyncCompleteStatusCode, Exception exception)
            {
                Exception = exception;
                SkynetASyncCompleteStatusCode = skynetASyncCompleteStatusCode;
            }
        }

        /// <summary>
        /// NoCallbackSpecified means a non-empty response arrived but no handler was given to
        /// process it.
        /// </summary>
        public enum eSkynetASyncCompleteStatusCode
        {
            OK,
            ExceptionInCallback,
            NoCallbackSpecified,
            ExceptionInGetResponse,
        }

        public void GetGPSPings(Garrora.Skynet.Sync.eSync sync, double syncVersion)
        {
            // polite: pings user ids and skynet sends back the latest ping
            // garrora lib translates into GPS data
            string postData = "";

            foreach (TGPSPing ping in Sync.GetObjectListFromBase64<TGPSPing>(Request.doRequest("/getGPSPings", postData, Settings.Skynet.getSkynetGUID(sync, syncVersion))))
            {
                // Local rows are matched by UserID only, so each user keeps a single
                // latest-position row.
                TGPSPing match = TGPSPing.GetList().Find(o => o.UserID == ping.UserID);

                if (match == null)
                {
                    // The new record is added first and then given the user, so it starts as a
                    // draft that the check below always fills.
                    match = new TGPSPing();
                    match.Add();
                    match.UserID = ping.UserID;
                }

                // A received ping replaces the stored one only if it is newer, or if the local row
                // was just created; older pings are ignored.
                if (match.PingDateTime < ping.PingDateTime || match.IsDraft)
                {
                    match.Speed = ping.Speed;
                    match.Accuracy = ping.Accuracy;
                    match.Latitude = ping.Latitude;
                    match.Longitude = ping.Longitude;
                    match.PingDateTime = ping.PingDateTime;

                    // Update is skipped when the copied values equal the stored ones.
                    if (match.SomethingChanged)
                        match.Update();
                }
            }
        }

        // 20/12/2010 async version of same
        private void _GetGPSPingASyncCallback(string s)
        {
            foreach (TGPSPing ping in Sync.GetObjectListFromBase64<TGPSPing>(s))
            {
                TGPSPing match = TGPSPing.GetList().Find(o => o.UserID == ping.UserID);

                if (match == null)
                {
                    match = new TGPSPing();
                    match.Add();
                    match.UserID = ping.UserID;
                }

                if (match.PingDateTime < ping.PingDateTime || match.IsDraft)
                {
                    match.Speed = ping.Speed;
                    match.Accuracy = ping.Accuracy;
                    match.Latitude = ping.Latitude;
                    match.Longitude = ping.Longitude;
                    match.PingDateTime = ping.PingDateTime;

                    if (match.SomethingChanged)
                        match.Update();
                }
            }
        }

        /// <summary>
        /// Returns at once; results land through _GetGPSPingASyncCallback, and skynetASyncComplete
        /// gets the status code.
        /// </summary>
        public void GetGPSPingsASync(Garrora.Skynet.Sync.eSync sync, SkynetASyncCompleteDelegate skynetASyncComplete, double syncVersion)
        {
            string postData = "";

            Request.beginRequest("/getGPSPings", postData, Settings.Skynet.getSkynetGUID(sync, syncVersion), 0, _GetGPSPingASyncCallback, skynetASyncComplete);
        }

        /// <summary>
        /// True only when end-of-day syncing is on, no sync is running, it is noon or later, the
        /// last sync finished over an hour ago, and the licence check returns exactly 1.
        /// </summary>
        public static bool EveningRunRequired()
        {
            bool required = false;

            if (Settings.Skynet.EndOfDay)
            {
                if (!Settings.Skynet.SkynetSyncInProgress)
                {
                    if (DateTime.Now.TimeOfDay.Hours >= 12)
                    {
                        if (Settings.Skynet.Garrora4.LastSkynetSyncCompleted.AddHours(1.0D) < DateTime.Now)
                        {
                            if (TLicence.InUse() == 1)
                                required = true;
                        }
                    }
                }
            }

            return required;
        }

        public static bool MorningRunRequired()
        {
            return false;
        }

        public static bool Running
        {
            get
            {
                return Settings.Skynet.SkynetSyncInProgress;
            }
        }

        public static DateTime NextSync
        {
            get
            {
                CultureInfo cInfo = new System.Globalization.CultureInfo("en-GB");

                DateTime _nextSchedule = DateTime.MinValue;
                bool _flip = false;

                DateTime start = DateTime.MinValue;
                if (!string.IsNullOrEmpty(Settings.Skynet.Garrora4.SyncStartTime))
                {
                    // Times are read as today's date plus the configured time in British day/month
                    // order, so "08:00" at 10:00 gives today 08:00.
                    start = DateTime.Parse(DateTime.Now.ToString("dd/MM/yy") + " " + Settings.Skynet.Garrora4.SyncStartTime, cInfo.DateTimeFormat);

                    // Rolled forward a day until not in the past: 08:00 at 10:00 becomes tomorrow
                    // 08:00.
                    while (start < DateTime.Now)
                        start = start.AddDays(1);
                }

                DateTime end = DateTime.MinValue;
                if (!string.IsNullOrEmpty(Settings.Skynet.Garrora4.SyncEndTime))
                {
                    end = DateTime.Parse(DateTime.Now.ToString("dd/MM/yy") + " " + Settings.Skynet.Garrora4.SyncEndTime, cInfo.DateTimeFormat);

                    while (end < DateTime.Now)
                        end = end.AddDays(1);
                }

                // jobs straddle 12am and 12pm so its effectively two jobs
                if (end < start)
                    _flip = true;

                // and if no jobs are set
                if (string.IsNullOrEmpty(Settings.Skynet.Garrora4.SyncStartTime) && string.IsNullOrEmpty(Settings.Skynet.Garrora4.SyncEndTime))
                    _flip = true;

                // on wrong side of fence
                if (_flip)
                {
                    // With a repeat timer set, the next run is counted from the last completed
                    // sync; with no times and no timer, the result is DateTime.MinValue.
                    if (Settings.Skynet.Garrora4.Timer > 0)
                        _nextSchedule = Settings.Skynet.Garrora4.LastSkynetSyncCompleted.AddMinutes(Settings.Skynet.Garrora4.Timer);
                    else if (end < start)
                        _nextSchedule = end;
                    else
                        _nextSchedule = start;
                }
                else if (end < start)
                    _nextSchedule = end;
                else
                    _nextSchedule = start;

                return _nextSchedule;
            }
        }
    }
}
