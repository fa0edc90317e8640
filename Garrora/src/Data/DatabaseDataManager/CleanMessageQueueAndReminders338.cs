/*
 * On SQL Server, rebuilds the MessageQueue and Reminder tables so they keep only recent messages
 * and the reminders that still point somewhere valid. Each table is renamed to a backup suffixed
 * with a per-run GUID, recreated empty from its schema, and refilled with the selected rows under
 * their original IDs. The GUID stored in MQ_REMINDER_CLEANUP_GUID_338 marks a run in progress, and
 * a run that finds another value there returns Unknown. On other database types nothing happens
 * and the result is OK.
 */
using Garrora.Data.SchemaManagement.Schemas;
using Garrora.Data.SchemaManagement.Schemas.Definitions;
using Core;
using Core.Exceptions;
using System;
using System.Text;
using System.Threading;
using static Garrora.Data.DatabaseDataManager.DataVersionChangeRunResult;

namespace Garrora.Data.DatabaseDataManager
{
    public class CleanMessageQueueAndReminders338 : DataVersionChange
    {
        public override string ChangeHash { get { return "d6e20eb1-c9ea-48b1-81b3-9579fbae3e90"; } }
        public override string FriendlyDescription { get { return "Cleaning message queue and reminders"; } }
        public override bool RunAgainstNewDatabases { get { return false; } }

        /// <summary>
        /// Builds the column list shared by the INSERT and SELECT, so values land in matching
        /// positions. It starts with [ID] and adds the first entry of each row of
        /// ColumnsIncludingStandardColumns; schema columns A and B give "[ID],A,B".
        /// </summary>
        private string BuildColumns(TableSchemaBase tableSchema)
        {
            StringBuilder sb = new StringBuilder();

            // Add all the columns
            string[,] colsFromSchema = tableSchema.ColumnsIncludingStandardColumns;
            sb.Append("[ID]");
            for (int column = 0; column <= colsFromSchema.GetUpperBound(0); column++)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }

                sb.Append(colsFromSchema[column, 0]);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Only an exception whose message contains that code is swallowed. Any other exception is
        /// rethrown unchanged and aborts the run.
        /// </summary>
        private void CreateTable(TableSchemaBase tableSchema)
        {
            try
            {
                tableSchema.Create();
            }
            catch (Exception e)
            {
                if (e.Message.Contains("2714"))
                {
                    // nothing - table already exists
                }
                else
                {
                    throw;
                }
            }
        }

        public override DataVersionChangeRunResult Run()
        {
            if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
            {
                // We have to prevent re-entrancy (because the update might be quite slow)
                if (Settings.System.DataVersion.MQ_REMINDER_CLEANUP_GUID_338 != "")
                {
                    try
                    {
                        // Reads this SYSTEM global setting and deletes it if it was added more
                        // than an hour ago. A missing record is ignored.
                        TGlobalSetting reentrancy = new TGlobalSetting("SYSTEM", "338 MQ/REMINDER CLEANUP GUID", false, "");
                        TimeSpan ts = DateTime.Now - reentrancy.DateAdded;
                        if (ts.TotalHours > 1)
                        {
                            reentrancy.Delete(true, "CleanMessageQueueAndReminders338()");
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }

                    // Are we already running in another instance of Garrora?
                    // This is not a sure fire way of preventing re-entrancy, it will work most of the time (unless both instances 
                    // write the setting/insert it into the table almost simultaneously.)
                    if (Settings.System.DataVersion.MQ_REMINDER_CLEANUP_GUID_338 != "")
                    {
                        // There's an instance already running
                        return new DataVersionChangeRunResult() { Result = eResult.Unknown };
                    }
                }

                // This run's GUID serves both as the marker value and as the suffix of both backup
                // table names.
                Guid guidValue = Guid.NewGuid();
                string strGUID = guidValue.ToString();

                try
                {
                    // Create a unique ID for this session:
                    Settings.System.DataVersion.MQ_REMINDER_CLEANUP_GUID_338 = strGUID;
                    // Waits one second and then reads the marker back. If another instance has
                    // written its own GUID in the meantime, this run returns Unknown before
                    // touching any table.
                    Thread.Sleep(1000);
                    if (Settings.System.DataVersion.MQ_REMINDER_CLEANUP_GUID_338 != strGUID)
                    {
                        return new DataVersionChangeRunResult() { Result = eResult.Unknown };
                    }

                    string backupMessageQueue = "MessageQueue_BACKUP_" + strGUID;
                    // The renamed table keeps every existing row. The table created next starts
                    // empty and receives only the copied rows.
                    Sql.Execute("exec sp_rename 'MessageQueue', '" + backupMessageQueue + "'");
                    CreateTable(new MessageQueue());

                    string backupReminders = "Reminder_BACKUP_" + strGUID;
                    Sql.Execute("exec sp_rename 'Reminder', '" + backupReminders + "'");
                    CreateTable(new Reminder());
                    /**************************************************/
                    /* Copy message queue items back - sent ones from the last 7 days, unsent ones from the last 90 days */
                    // https://www.c-sharpcorner.com/blogs/difference-between-nextday-and-24-hours-add-in-datetime
                    string msgWhere = "(" +
                        "(" + Sql.Format("[Sent]={true} AND [DateModified] >= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-7))) + ")" +
                        " OR " +
                        "(" + Sql.Format("[Sent]={false} AND [DateModified] >= " + TContext.Current.DbConfig.CurrDb.FormatDateAndTime(DateTime.Today.AddDays(-90))) + ")" +
                        ")" + Sql.Format(" {!dad}");

                    // Turn on identity insert so that the ID is inserted
                    string mqCols = BuildColumns(new MessageQueue());
                    // The cut-offs are midnight at the start of the day, not the current time. A
                    // sent message modified eight days ago is dropped, while an unsent one
                    // modified 30 days ago is kept. Copied rows keep their IDs, which the reminder
                    // filter relies on.
                    Sql.Execute("SET IDENTITY_INSERT [MessageQueue] ON " +
                        "INSERT INTO [MessageQueue] (" + mqCols + ") SELECT " + mqCols + " FROM [" + backupMessageQueue + "] WHERE " + msgWhere);
                    Sql.Execute("SET IDENTITY_INSERT [MessageQueue] OFF");

                    /**************************************************/
                    /* Copy across reminders that are valid */
                    string msgIDWhere = "(" +
                        "(" + "([ForeignTable] IS NULL) OR ([ForeignTable] <> '[MessageQueue]')" + ")" +
                        " OR " +
                        "(" + "[ForeignTable]='[MessageQueue]' AND [ForeignID] IN (SELECT ID FROM [MessageQueue])" + ")" +
                        ")" + Sql.Format(" {!dad}");

                    // Turn on identity insert so that the ID is inserted
                    string remCols = BuildColumns(new Reminder());
                    // Reminders whose ForeignTable is null or different are all copied. Those
                    // pointing at [MessageQueue] survive only if their ForeignID is among the
                    // messages just copied back.
                    Sql.Execute("SET IDENTITY_INSERT [Reminder] ON " +
                        "INSERT INTO [Reminder] (" + remCols + ") SELECT " + remCols + " FROM [" + backupReminders + "] WHERE " + msgIDWhere + "");
                    Sql.Execute("SET IDENTITY_INSERT [Reminder] OFF");
                }
                finally
                {
                    // The marker is cleared only when it still holds this run's GUID. A run that
                    // lost the race therefore never wipes another instance's marker.
                    if (Settings.System.DataVersion.MQ_REMINDER_CLEANUP_GUID_338 == strGUID)
                    {
                        Settings.System.DataVersion.MQ_REMINDER_CLEANUP_GUID_338 = "";
                    }
                }
            }

            return new DataVersionChangeRunResult() { Result = eResult.OK };
        }
    }
}
