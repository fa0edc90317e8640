using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using Garrora;
using Garrora.Data;

namespace WelviMex.Controls_and_Objects.Services.Sync
{
    /// <summary>
    /// Progress of a sync or download: the current step within its part, and the part within the
    /// whole, each with a message.
    /// </summary>
    public class SyncReportObject
    {
        public int CurrentItem { get; set; }
        public int CurrentMax { get; set; }
        public string CurrentMessage { get; set; }
        public int OverallItem { get; set; }
        public int OverallMax { get; set; }
        public string OverallMessage { get; set; }

        /// <summary>
        /// Shows the work as done: both counts at their maximum.
        /// </summary>
        public void Finish()
        {
            CurrentItem = CurrentMax;
            OverallItem = OverallMax;
        }
    }

    /// <summary>
    /// What the device and template syncs share: their progress and completion callbacks, and the
    /// records the sync server sends (a record is sent as Base64 of its JSON). An instance pulls
    /// the records of the added types down to this device, page by page, on a thread of its own.
    /// </summary>
    public class GenericSync
    {
        public delegate void OnReportProgressHandler(SyncReportObject report);
        public delegate void OnCompleteHandler();

        public event OnReportProgressHandler OnProgressReport;
        public event OnCompleteHandler OnComplete;

        /// <summary>
        /// Asked to sign the user in again when the sync server no longer knows them; true when
        /// it did.
        /// </summary>
        public Func<bool> ReauthenticateAction { get; set; }

        private readonly bool primary;
        private readonly bool firstTime;
        private readonly int pageSize;
        private readonly Action<Exception> onError;
        private readonly List<KeyValuePair<string, Type>> syncItems = new List<KeyValuePair<string, Type>>();

        /// <summary>
        /// firstTime asks for every record (a device that never finished a sync), else only those
        /// changed since the last one; the server sends pageSize records at a time.
        /// </summary>
        public GenericSync(bool primary, bool firstTime, int pageSize, Action<Exception> onError)
        {
            this.primary = primary;
            this.firstTime = firstTime;
            this.pageSize = pageSize;
            this.onError = onError;
        }

        /// <summary>
        /// Adds a type to pull, under the name the sync server knows it by.
        /// </summary>
        public void AddSyncItem(string objectName, Type type)
        {
            syncItems.Add(new KeyValuePair<string, Type>(objectName, type));
        }

        public void Start()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        private void Run()
        {
            SyncReportObject report = new SyncReportObject { OverallMax = syncItems.Count + 1, CurrentMax = 1 };
            try
            {
                Garrora.Skynet.DeviceSync device = new Garrora.Skynet.DeviceSync();
                int contactID = Garrora.Settings.Certification.Device.SKYNET_CONTACT_ID;

                report.OverallMessage = "Signing in";
                OnProgressReport?.Invoke(report);
                bool authenticated = device.AuthenticateUser();
                if (!authenticated && ReauthenticateAction != null && ReauthenticateAction())
                {
                    authenticated = device.AuthenticateUser();
                }
                if (!authenticated)
                {
                    throw new ApplicationException("Unable to authenticate with Garrora Cloud");
                }

                device.SayHello(buildHelloData(), contactID, firstTime);
                for (int i = 0; i < syncItems.Count; i++)
                {
                    report.OverallItem = i + 1;
                    report.OverallMessage = "Downloading " + syncItems[i].Key;
                    PullType(device, contactID, syncItems[i].Key, syncItems[i].Value, report);
                }
                device.SayGoodbye("message=No errors");
                Garrora.Settings.Certification.Device.LastSyncCompleteServerTime = device.serverTime();
            }
            catch (Exception ex)
            {
                onError?.Invoke(ex);
            }
            finally
            {
                report.Finish();
                OnProgressReport?.Invoke(report);
                OnComplete?.Invoke();
            }
        }

        /// <summary>
        /// Saves every page of records of one type the server sends (Base64 records separated by
        /// '|'), and tells it which versions arrived.
        /// </summary>
        private void PullType(Garrora.Skynet.DeviceSync device, int contactID, string objectName, Type type, SyncReportObject report)
        {
            for (int page = 1; ; page++)
            {
                string reply = device.GetObjects(string.Format("ObjectType={0}&Primary={1}&FirstTime={2}&PageSize={3}&PageNumber={4}",
                    objectName, primary, firstTime, pageSize, page), contactID) ?? "";
                string[] records = reply.Replace("\"", "").Split(new[] { '|' }, StringSplitOptions.RemoveEmptyEntries);

                List<string> received = new List<string>();
                report.CurrentItem = 0;
                report.CurrentMax = records.Length;
                foreach (string record in records)
                {
                    received.Add(SaveTBaseObject(record, type).SyncVersionGUID);
                    report.CurrentItem++;
                    OnProgressReport?.Invoke(report);
                }
                if (received.Count > 0)
                {
                    device.ObjectsReceived("VersionGUIDs=" + string.Join("|", received) + "|", contactID);
                }
                if (records.Length < pageSize)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// What a device says when it starts an upload: the program's version and the kind of sync.
        /// </summary>
        public static string buildHelloData()
        {
            return "Version=" + Utils.CoreVersion + "&SyncType=" + Garrora.Skynet.Sync.eSyncType.UserInitiated;
        }

        /// <summary>
        /// Decodes a record the sync server sent (Base64 of its JSON) as the type, and saves it here
        /// under the ID the server gave it.
        /// </summary>
        public static TBase SaveTBaseObject(string base64, Type type)
        {
            MethodInfo decode = typeof(Garrora.Skynet.Sync).GetMethod("ObjectForData", BindingFlags.Public | BindingFlags.Static).MakeGenericMethod(type);
            TBase record;
            try
            {
                record = (TBase)decode.Invoke(null, new object[] { Convert.FromBase64String(base64) });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
            record.UseLockingForThisObject = false;
            record.Add(false);
            record.Update();
            return record;
        }

        /// <summary>
        /// Saves the user record the sync server sent and returns its ID on this device.
        /// </summary>
        public static int GetSkynetClientUserID(string base64, Type type)
        {
            return SaveTBaseObject(base64, type).ID;
        }
    }
}
