/*
 * Copies diary entries from the v3 diaryitems table, skipping rows where pubhol is set, into v4
 * Diary records. Where the customer maps to a v4 company, it also links each entry to that
 * company. The row count and the reader are taken under the v3 connection spec. The spec is then
 * switched to v4, so every Builder save and ID lookup in the loop targets v4 while the v3 reader
 * stays open. Each row becomes one Diary save and, when a company is found, a second
 * UserObjectInterestLink save that points at the new diary ID.
 */
using System;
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
        public void ImportDiary()
		{
			Int32 xID;
            Int32 TicksCounter = 0;
			Builder xBuilder;

			TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
			//Get total number to import
			int TotalNum = Sql.ExecuteGetFirstValue("select count(*) from diaryitems where pubhol = 0").Value;
			if (_callback != null)
			{
				// The first report passes zero done out of the total, so progress shows before any
				// row is read.
				_callback(TicksCounter, TotalNum, "Diary");
			}

            DbConnection conn = null;

            DbDataReader xdbr = Sql.ExecuteSQLGetDR(ref conn, "select * from diaryitems where pubhol = 0");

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
                        // Reached only on every ModCounter-th row: with a ModCounter of 50, rows
                        // 50, 100 and so on report progress.
                        if (_callback != null)
                        {
                            _callback(TicksCounter, TotalNum, "Diary ID: " + xID);
                        }
                    }
                    xBuilder = new Builder(xdbr, "Diary");
                    xBuilder.AddColumn("Subject", "Title");
                    xBuilder.AddColumn("Location", "Location");
                    string Description = GetValue(xdbr, "Detail") ?? "";
                    xBuilder.AddValue("Description_PlainText", Description);
                    xBuilder.AddValue("Description_HTML", Description);
                    xBuilder.AddValue("Recurring", 0);
                    xBuilder.AddColumn("AllDay", "AllDay");
                    DateTime fDate = GetValueDT(xdbr, "ADate");
                    DateTime fTime = GetValueDT(xdbr, "ATime");
                    DateTime xEndTime = GetValueDT(xdbr, "EndTime");
                    // Start joins the date part of ADate with the clock part of ATime; for
                    // example, ADate's day with an ATime of 14:30:05 gives that day at 14:30:05.
                    // End is taken from EndTime as read.
                    DateTime StartDate = fDate.Date.Add(new TimeSpan(fTime.Hour, fTime.Minute, fTime.Second));
                    xBuilder.AddValue("Start", StartDate);
                    xBuilder.AddValue("End", xEndTime);
                    bool HasReminder = GetValueB(xdbr, "Reminder");
                    xBuilder.AddColumn("EnableReminders", "Reminder");
                    if (HasReminder)
                    {
                        DateTime xReminderTime = GetValueDT(xdbr, "ReminderTime");
                        Int32 xDays = GetValueI(xdbr, "ReminderDays");
                        // ReminderStart is written only when the reminder flag is set and
                        // ReminderTime is later than the current local time. Past reminders keep
                        // EnableReminders but get no start offset.
                        if (xReminderTime > DateTime.Now)
                        {
                            // The value is whole days in minutes plus the total minutes of the
                            // time of day. E.g. 2 days at
                            // 09:15 gives 2*1440 + 555 = 3435.
                            xBuilder.AddValue("ReminderStart", xDays * 24 * 60 + (Int32)xReminderTime.TimeOfDay.TotalMinutes);
                        }
                    }
                    xBuilder.AddColumn("Private", "Private");

                    string Pri = GetValue(xdbr, "Priority");
                    if (Pri != null)
                    {
                        // Lower-casing makes the match case-insensitive. High or URGENT set
                        // HighImportance, Low sets LowImportance, and any other text such as
                        // Normal sets neither flag. A null Priority skips both.
                        Pri = Pri.ToLower();
                        if (Pri == "urgent" || Pri == "high")
                        {
                            xBuilder.AddValue("HighImportance", true);
                        }
                        else if (Pri == "low")
                        {
                            xBuilder.AddValue("LowImportance", true);
                        }
                    }
                    //finally save
                    int id = xBuilder.RunConversion("diaryitems", xID); //save item

                    // create a new link in v4 between the contact and the diary item just created
                    Int32 xv3CustID = GetValueI(xdbr, "CustID");
                    // A link is made only when CustID is positive and maps to a positive v4
                    // company ID; otherwise the diary item is saved without one.
                    if (xv3CustID > 0)
                    {
                        Int32 v4CustID = GetV4CompanyIDFromV3CustID(xv3CustID);

                        if (v4CustID > 0)
                        {
                            // A fresh Builder over the same row writes the link, with the diary ID
                            // returned by the first save as owner. It is saved under the same v3
                            // table name and row ID.
                            xBuilder = new Builder(xdbr, "UserObjectInterestLink");
                            xBuilder.AddValue("OwnerID", id);
                            xBuilder.AddValue("OwnerTable", TDiary.DatabaseTableName);
                            xBuilder.AddValue("ForeignID", v4CustID);
                            xBuilder.AddValue("ForeignTable", TCompany.DatabaseTableName);
                            xBuilder.RunConversion("diaryitems", xID); //save item
                        }
                    }
                }
            }
            finally
            {
                // conn was filled through ref by ExecuteSQLGetDR and is closed here even when a
                // row throws, ending the reader's connection.
                if (conn != null)
                {
                    conn.Close();
                }

            }
        }
    }
}
