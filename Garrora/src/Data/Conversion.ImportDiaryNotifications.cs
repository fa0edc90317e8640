
/*
 * Turns each v3 diarymessagelink row into v4 ReminderNotification records attached to the
 * converted diary item's interest links. For each row, the v3 DiaryID is mapped to its v4 diary
 * and every UserObjectInterestLink owned by that diary is listed. Each link then gets one
 * text-message notification and one email notification, each only when the row carries that value.
 * After the reader closes, every ReminderNotification row is marked as sent.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Garrora.Data
{
    public partial class Conversion
    {
        public void ImportDiaryNotifications()
        {
            //Get Global Settings
            TGlobalSetting.GetList();

            Int32 xID, TicksCounter = 0;


            // The count and reader use the v3 spec; it is switched to v4 just before the loop so
            // the link lookups and notification saves go to v4.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            //Get total number to import
            int TotalNum = Sql.ExecuteGetFirstValue("select count(*) from diarymessagelink").Value;
            if (_callback != null)
            {
                _callback(TicksCounter, TotalNum, "Diary Notifications");
            }

            DbConnection conn = null;

            DbDataReader xdbr = Sql.ExecuteSQLGetDR(ref conn, "select * from diarymessagelink");

            try
            {
                //Revert to V4 DB
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                //loop through all existing 
                while (xdbr.Read())
                {
                    xID = GetValueI(xdbr, "ID");
                    //hack to display feedback every n adds
                    if ((++TicksCounter % ModCounter) == 0)
                    {
                        if (_callback != null)
                        {
                            _callback(TicksCounter, TotalNum, "Diary Message Link ID: " + xID);
                        }
                    }

                    //Linking with Diary records needs to be converted from v3 to v4
                    int V4DiaryId = GetV4DiaryIDFromV3DiaryID(GetValueI(xdbr, "DiaryID"));
                    // Each link on the diary gets its own notifications. A row with both a mobile
                    // number and an email, on a diary with two links, yields four records. A diary
                    // with no links adds nothing for that row.
                    List<TUserObjectInterestLink> UserObjectInterestLinks = TUserObjectInterestLink.GetList(V4DiaryId, TDiary.DatabaseTableName, null);

                    foreach (TUserObjectInterestLink UserObjectInterestLink in UserObjectInterestLinks)
                    {
                        if (GetValue(xdbr, "MobileNo") != "")
                        {
                            TReminderNotification Notification = new TReminderNotification();
                            // Add is called before the fields are set and Update afterwards, so
                            // the notification is written with the values assigned between the two
                            // calls.
                            Notification.Add();
                            Notification.UserObjectInterestLinkID = UserObjectInterestLink.ID;
                            Notification.NotificationType = eReminderNotificationType.TEXT_MESSAGE;
                            Notification.NotificationValue = GetValue(xdbr, "MobileNo");
                            // MessageSent is copied here, but the statement after the loop later
                            // sets NotificationSent on every row.
                            Notification.NotificationSent = GetValueB(xdbr, "MessageSent");
                            Notification.Update();
 
                        }

                        if (GetValue(xdbr, "EmailAddress") != "")
                        {
                            TReminderNotification Notification = new TReminderNotification();
                            Notification.Add();
                            Notification.UserObjectInterestLinkID = UserObjectInterestLink.ID;
                            Notification.NotificationType = eReminderNotificationType.EMAIL;
                            Notification.NotificationValue = GetValue(xdbr, "EmailAddress");
                            Notification.NotificationSent = GetValueB(xdbr, "MessageSent");
                            Notification.Update();

                        }
                    }
                   
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

            }
            // Don't notify people about records imported from V3
            Sql.Execute("update ReminderNotification set NotificationSent = 1");

        }



    }
}
