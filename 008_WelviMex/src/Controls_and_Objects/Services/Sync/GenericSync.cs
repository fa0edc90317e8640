using System;
using System.Reflection;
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
    /// records the sync server sends (a record is sent as Base64 of its JSON).
    /// </summary>
    public static class GenericSync
    {
        public delegate void OnReportProgressHandler(SyncReportObject report);
        public delegate void OnCompleteHandler();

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
