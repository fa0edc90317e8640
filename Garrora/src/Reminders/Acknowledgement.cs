using System;

namespace Garrora.Reminders
{
    /// <summary>
    /// One user's acknowledgement of one reminder: the version acknowledged and when the reminder
    /// falls due (UTC). It expires once that time has passed.
    /// </summary>
    [Serializable]
    public class Acknowledgement
    {
        public int UserID { get; set; }
        public int ReminderID { get; set; }
        public int ReminderVersionNumber { get; set; }
        public DateTime ReminderDue { get; set; }
        public DateTime LastTouch { get; set; } = DateTime.Now;

        public bool Expired
        {
            get { return ReminderDue < DateTime.UtcNow; }
        }

        public string Key
        {
            get { return BuildKey(UserID, ReminderID); }
        }

        public static string BuildKey(int userID, int reminderID)
        {
            return userID.ToString() + "|" + reminderID.ToString();
        }
    }
}
