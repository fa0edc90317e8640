/*
 * Stores one diary entry in a database table: subject, location, HTML description, start and end,
 * importance, privacy, free/busy status, a reminder lead time and a full recurrence pattern, plus
 * its interest links, exceptions and Outlook entry records. The static GetList overloads build SQL
 * text, run it through TSuperBase and turn each row into an item with LoadDataSpecific.
 * UpdateSpecific writes every column through DoUpdate, then saves the child links, exceptions and
 * Outlook entries, recalculates reminders when TriggerReminderCalc is set, and exports the item to
 * Microsoft Graph. Many property setters pass through propertyChangeChecks and
 * afterPropertyChanged and set TriggerReminderCalc. Recurrence fields become either a DevExpress
 * scheduler pattern through AssignReccurrenceInfo or input to ReccurrenceCalculator, depending on
 * ReccurrenceCalculator.CalculationMode.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using Garrora.Interfaces;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Compatibility;

namespace Garrora.Data
{
    /// <summary>
    /// A diary entry that carries its own recurrence pattern and exception list, reminder settings,
    /// Outlook entry records and Graph export. Deleting archives the row (see DeleteMethod), and
    /// the constructor turns history off.
    /// </summary>
    public class TDiary : TBase, IHasUserObjectInterestLinks, IRecurring, IRecurringExceptions, IHasOutlookEntries, IHasReminderNotificationDescriptor, Garrora.Interfaces.ICalculateReminders, MSGraph.IMSGraphExportable
    {
        /// <summary>
        /// Both values are read once from the shared metadata table when the type initialises.
        /// DatabaseTableName is pasted into the query strings and link filters below, so the SQL is
        /// only correct if it is the real table name.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TDiary)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TDiary)].FriendlyName;

        /// <summary>
        /// Result type of GetOccurrenceInfo. Only the DevExpress (OLD mode) path fills it; in every
        /// other case the nulls and false set here are what the caller receives.
        /// </summary>
        public class OccurrenceInfoClass
        {
            public DateTime? PreviousOccurrence = null;
            public DateTime? NextOccurrence = null;
            public Boolean NextOccurrenceReminderDue = false;
            public DateTime? NextOccurrenceReminderDueDate = null;
        }

        // Events
        public delegate void DescriptionSetFailedHandler(TBase sender, EventArgs e);
        /// <summary>
        /// Backing delegate for OnDescriptionSetFailed. The add accessor stores a handler only
        /// while this is null, so at most one subscriber is held, and a later add is dropped until
        /// that handler is removed.
        /// </summary>
        protected DescriptionSetFailedHandler _OnDescriptionSetFailed = null;
        public event DescriptionSetFailedHandler OnDescriptionSetFailed
        {
            add
            {
                if (_OnDescriptionSetFailed == null)
                {
                    _OnDescriptionSetFailed += value;
                }
            }
            remove
            {
                _OnDescriptionSetFailed -= value;
            }
        }

        #region " Overrides"

        /// <summary>
        /// These overrides give the base class the metadata values read into the static fields
        /// above, so it never has to look them up again per instance.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }

        #endregion

        /// <summary>
        /// A plain field wrapper. It does not call the change-tracking helpers, and neither
        /// UpdateSpecific nor LoadDataSpecific reads or writes it, so its value lasts only while
        /// this object does.
        /// </summary>
        public TOutlookSynchroniserItem.eReminderSetting ReminderSetting
        {
            get
            {
                return this._ReminderSetting;
            }
            set
            {
                this._ReminderSetting = value;
            }
        }

        #region " Backing Data
        /// <summary>
        /// LoadDataSpecific writes these fields directly, which skips propertyChangeChecks, while
        /// the public setters below go through the checks and the change notifications.
        /// </summary>
        private string _Subject = null;
        private string _Location = null;
        private string _Description = null;
        private DateTime _Start;
        private DateTime _End;
        private Boolean _AllDay = false;
        private Boolean _Private = false;
        private Boolean _HighImportance = false;
        private Boolean _LowImportance = false;
        private Boolean _EnableReminders = false;
        private Boolean _RemindAllUsers = false;
        /// <summary>
        /// Reminder lead time in minutes before Start. The database column holds an absolute
        /// reminder time instead, and UpdateSpecific and LoadDataSpecific convert between the two
        /// forms.
        /// </summary>
        private int _ReminderStart = 0;

        private Boolean _Recurring = false;
        private DateTime _RecurringStartTime;
        private DateTime _RecurringEndTime;
        private TRecurringItem.eRecurringType _RecurringType = TRecurringItem.eRecurringType.Daily;
        private TRecurringItem.eRecurringRangeType _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.NoEndDate;

        private Boolean _RecurringDailyEveryWeekDay = false;
        private int _RecurringDailyEveryNDays = 1;
        private int _RecurringWeeklyEveryNWeeks = 1;
        private Boolean _RecurringWeeklyMondays = false;
        private Boolean _RecurringWeeklyTuesdays = false;
        private Boolean _RecurringWeeklyWednesdays = false;
        private Boolean _RecurringWeeklyThursdays = false;
        private Boolean _RecurringWeeklyFridays = false;
        private Boolean _RecurringWeeklySaturdays = false;
        private Boolean _RecurringWeeklySundays = false;
        private Boolean _RecurringMonthlyByDayNo = false;
        /// <summary>
        /// Defaults come from the clock when the object is built, so a new item's by-day-number
        /// patterns point at the day it was created until they are set or loaded.
        /// </summary>
        private int _RecurringMonthlyByDayNoDayNo = DateTime.Today.Day;
        private int _RecurringMonthlyByDayNoEveryNMonths = 1;
        /// <summary>
        /// The occurrence and day-name strings are tokens that AssignReccurrenceInfo matches
        /// case-insensitively, for example "first" becomes WeekOfMonth.First and "day" becomes
        /// WeekDays.EveryDay.
        /// </summary>
        private string _RecurringMonthlyByDayOccurrence = "first";
        private string _RecurringMonthlyByDayDayName = "day";
        private int _RecurringMonthlyByDayNMonths = 1;
        private Boolean _RecurringYearlyByDayNo = false;
        private int _RecurringYearlyEveryNYears = 1;
        /// <summary>
        /// The full month name is formatted with the current culture. AssignReccurrenceInfo turns
        /// it into a month number by comparing it with full and three-letter English month names.
        /// </summary>
        private string _RecurringYearlyByDayNoMonthName = DateTime.Today.ToString("MMMM");
        private int _RecurringYearlyByDayNoDayNo = DateTime.Today.Day;

        private string _RecurringYearlyOccurrence = "first";
        private string _RecurringYearlyDayName = "day";
        private string _RecurringYearlyMonthName = DateTime.Today.ToString("MMMM");

        private DateTime _RecurringRangeStart;
        /// <summary>
        /// Default count for the end-after-N-occurrences range. RecalcRangeEndDateFromOccurrences
        /// derives RecurringRangeEndBy from this count.
        /// </summary>
        private int _RecurringRangeEndAfterNOccurrences = 10;
        private DateTime _RecurringRangeEndBy = DateTime.Today;

        /// <summary>
        /// Set by many setters and by UpdateSpecific when links change. UpdateSpecific reads it,
        /// clears it and then calls RecalculateReminders; it is public, so callers can also force a
        /// recalculation on the next save.
        /// </summary>
        public bool TriggerReminderCalc = false;
        private TOutlookSynchroniserItem.eReminderSetting _ReminderSetting;
        /// <summary>
        /// Null until the Exceptions getter first runs. Exceptions_CACHED records whether that load
        /// has happened, so the list is fetched once per object.
        /// </summary>
        private List<TDiaryException> _Exceptions = null;
        [GarroraCacheFlag]
        public Boolean Exceptions_CACHED = false;

        #endregion

        /// <summary>
        /// An ID of -1 marks a new, unsaved item, so the chained constructor does not read the
        /// database.
        /// </summary>
        public TDiary() : this(-1, eReadOptions.none)
        {
        }

        /// <summary>
        /// Only a positive ID reads the row. _keepHistory is turned off before ReadDatabase runs,
        /// so the read and later saves of this item see it off.
        /// </summary>
        public TDiary(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            _keepHistory = false;

            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        #region " Services "
        /// <summary>
        /// Because DeleteMethod reports Archive and ExportToMSGraph refetches the item with
        /// eReadOptions.Archived, the Graph export runs on the record as it stands after
        /// base.Delete.
        /// </summary>
        public override void Delete()
        {
            base.Delete();
            ExportToMSGraph();
        }

        /// <summary>
        /// Runs after base.Add so that a new item gets the configured default reminder interval and
        /// a recurrence range starting today. ReminderStart goes through its setter, which also
        /// sets TriggerReminderCalc.
        /// </summary>
        public void SetDefaultValues()
        {
            this.ReminderStart = Settings.Reminders.Diary.DefaultReminderInterval;
            this._RecurringRangeStart = DateTime.Today.Date;
        }

        /// <summary>
        /// Both Add overloads apply the defaults after the base call, so any values the base sets
        /// are then overwritten by SetDefaultValues.
        /// </summary>
        public override void Add()
        {
            base.Add();
            SetDefaultValues();
        }
        public override void Add(Boolean CreateDraft)
        {
            base.Add(CreateDraft);
            SetDefaultValues();
        }

        /// <summary>
        /// Runs the same archive-then-export sequence as Delete.
        /// </summary>
        public override void DeleteDeep(bool deleteFromTable)
        {
            base.Delete();
            ExportToMSGraph();
        }

        /// <summary>
        /// Callback passed unchanged to every Server.ExportItemToMSGraph call that ExportToMSGraph
        /// makes, once for each user the item is exported for.
        /// </summary>
        public Action<Garrora.Server.MSGraphExportResult> ExportToMSGraphDone { get; set; }
        /// <summary>
        /// Pushes this item to the Graph calendars of each user who has a calendar marked for diary
        /// export and who is linked to the item directly or through their group. A
        /// RecordNotFoundException raised anywhere in the body ends the export quietly; other
        /// exceptions reach the caller.
        /// </summary>
        public void ExportToMSGraph()
        {
            try
            {
                // An unsaved item has no stored row to refetch, so the export is skipped.
                if (ID <= 0)
                {
                    return;
                }

                // No Graph work happens unless Graph is configured on a supported runtime and
                // support has not been denied.
                if (!Settings.MSGraph.IsConfiguredAndDotNet472OrAbove || Settings.System.SupportDenied)
                {
                    return;
                }

                //initialise 
                Garrora.MSGraph.MSGraphManager.Initialize();

                //Refetch this item
                TDiary thisDiary = new TDiary(this.ID, eReadOptions.Archived);

                //fetch all calendars for userIDs that we might need
                List<int> userIDs = new List<int>();
                // The item is reloaded from the database with Archived read options before this
                // loop, so the export uses stored values rather than unsaved edits. The loop
                // collects each token owner that has at least one calendar flagged ExportDiary,
                // and the Contains check keeps every user ID in the list once.
                foreach (TMSGraphToken item in TMSGraphToken.GetList())
                {
                    foreach (TMSGraphTokenCalendar cal in TMSGraphTokenCalendar.GetList(item.UserID).FindAll(o => o.ExportDiary))
                    {
                        if (!userIDs.Contains(item.UserID))
                        {
                            userIDs.Add(item.UserID);
                        }
                    }
                }

                //fetch all the users
                if (userIDs.Count > 0)
                {
                    foreach (int userID in userIDs)
                    {
                        TUser user = null;
                        // A user who cannot be loaded as Active throws RecordNotFoundException,
                        // which is caught here, so user stays null and that user is skipped
                        // without stopping the others.
                        try
                        {
                            user = new TUser(userID, eReadOptions.Active);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }

                        // The export happens only when the reloaded item links to this user
                        // directly or to the user's group, which is an in-memory check over links
                        // already loaded. A link meaning "all users" (ForeignID -1) does not match
                        // here.
                        if (user != null)
                        {
                            //decide if we need to export this (do a fast in-memory check)
                            if (thisDiary.UserObjectInterestLinks.Exists(o => o.ForeignTable == TUser.DatabaseTableName && o.ForeignID == userID) ||
                                thisDiary.UserObjectInterestLinks.Exists(o => o.ForeignTable == TGroup.DatabaseTableName && o.ForeignID == user.GroupID))
                            {
                                // A new Server instance is created for each user export, and the
                                // refetched copy, not this instance, is the item that gets sent.
                                Garrora.Server server = new Garrora.Server();
                                server.ExportItemToMSGraph(user, ExportToMSGraphDone, thisDiary);
                            }
                        }
                    }
                }
            }
            catch (Core.Exceptions.RecordNotFoundException)
            {
            }
        }
        #endregion

        #region " Lists "
        /// <summary>
        /// Returns items linked to one company. A date filter is added only when both bounds are
        /// given, and it needs the whole item inside the window (Start at or after from and End at
        /// or before to), unlike the overlap test in BuildQuery. Results come back newest first.
        /// </summary>
        public static List<TDiary> GetList(DateTime? start, DateTime? end, Int32 companyID)
        {
            string query = "select Diary.* from Diary inner join UserObjectInterestLink on";
            query += "(UserObjectInterestLink.OwnerID=Diary.ID and UserObjectInterestLink.OwnerTable = '" + DatabaseTableName + "')";
            query += "where UserObjectInterestLink.ForeignID = {0} and UserObjectInterestLink.ForeignTable= '" + TCompany.DatabaseTableName + "' ";

            // With only one of start and end supplied, the date condition is left out entirely and
            // every linked item is returned.
            if (start.HasValue && end.HasValue)
            {
                string dateFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start.Value);
                string dateTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end.Value);

                query += "and (Diary.Start >=" + dateFrom + " and Diary.[End] <= " + dateTo + ")";
            }

            // The brace tokens such as {!dad} are left for Sql.Format to expand into its own
            // conditions before the ORDER BY.
            query += " {!dad} order by [Start] DESC";

            query = Sql.Format(query, true, DatabaseTableName, companyID);

            return GetList(query);
        }

        /// <summary>
        /// Returns the Start value of every non-recurring item that touches the given date range,
        /// one entry per row, so repeated or equal dates stay in the list. Recurring items are left
        /// out because their occurrences are not expanded here.
        /// </summary>
        public static List<DateTime> GetListOffDiaryDates(DateTime start, DateTime end)
        {
            string query = "";
            string dateFrom = TContext.Current.DbConfig.CurrDb.FormatDate(start);
            string dateTo = TContext.Current.DbConfig.CurrDb.FormatDate(end);

            //single daters
            query = "select {0}.[Start] from {0} where (";
            // The three OR clauses together catch any overlap with the window: start inside, end
            // inside, or start before and end after. For a Monday-to-Friday window, an item
            // running Sunday to Saturday fails the first two and matches the third.
            query += "[Recurring]={false} AND ";
            query += "(";
            query += "(([Start] >= " + dateFrom + ") AND ([Start] <= " + dateTo + ")) ";
            query += " OR ";
            query += "(([End] >= " + dateFrom + ") AND ([End] <= " + dateTo + ")) ";
            query += " OR ";
            query += "(([Start] < " + dateFrom + ") AND ([End] > " + dateTo + ")) ";
            query += ")";
            query += ")";
            query += " {!dad} {!draft}";
            query = Sql.Format(query, DatabaseTableName);

            TDiary items = new TDiary();
            List<DateTime> ret = new List<DateTime>();
            TSuperBase.DbContainer db = new TSuperBase.DbContainer();

            // -1 means no row limit; with any value of 0 or more, the loop below would stop after
            // that many rows.
            int maxToGet = -1;

            try
            {
                // The finally block calls GetListEnd even when the reader is null and the method
                // returns early, so the reader and connection are always handed back.
                db = TSuperBase.GetListStart(query);
                if (db.dataReader == null)
                {
                    return ret;
                }

                int autoIncrementer = 0;
                while (db.dataReader.Read() == true)
                {
                    autoIncrementer += 1;
                    DateTime thisItem = Convert.ToDateTime(db.dataReader["Start"]);

                    ret.Add(thisItem);
                    if (maxToGet >= 0 && autoIncrementer >= maxToGet)
                        break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(db);
            }

            return ret;
        }

        /// <summary>
        /// Each flag that is set removes the matching exclusion token in GetBuildOptionsString.
        /// Default (0) therefore excludes archived, deleted, draft and queued rows.
        /// </summary>
        [Flags()]
        public enum BuildOptions
        {
            IncludeArchived = 1,
            IncludeDeleted = 2,
            IncludeDraft = 4,
            IncludeQueued = 8,
            Default = 0
        }

        /// <summary>
        /// The short overloads pass null for the filters they do not take, so BuildQuery falls
        /// through to its plain branch with no link join.
        /// </summary>
        public static List<TDiary> GetList(DateTime startDate, DateTime endDate)
        {
            return GetList(startDate, endDate, null, null, null, null);
        }
        public static List<TDiary> GetList(DateTime startDate, DateTime endDate, BuildOptions options)
        {
            return GetList(startDate, endDate, null, null, null, null, options);
        }
        /// <summary>
        /// A user filter selects items linked to all users, to this user, or to this user's group;
        /// see the queryUser branch of BuildQuery.
        /// </summary>
        public static List<TDiary> GetList(DateTime startDate, DateTime endDate, TUser user)
        {
            return GetList(startDate, endDate, null, null, user, null);
        }
        /// <summary>
        /// The companyGrouping argument is passed on as companyID. Giving both it and contactID
        /// selects the combined company-and-contact branch of BuildQuery.
        /// </summary>
        public static List<TDiary> GetList(DateTime startDate, DateTime endDate, int? companyGrouping, int? contactID)
        {
            return GetList(startDate, endDate, companyGrouping, contactID, null, null, BuildOptions.Default);
        }

        public static List<TDiary> GetList(DateTime startDate, DateTime endDate, int? companyGrouping, int? contactID, BuildOptions options)
        {
            return GetList(startDate, endDate, companyGrouping, contactID, null, null, options);
        }

        // gets the top N non-recurring items starting on or after the start date
        public static List<TDiary> GetListTopN(int nCOunt, DateTime startDate, TUser user)
        {
            // The query returns up to nCOunt joined rows ordered by Start, from items linked to
            // all users, to the user, or to the user's group. GetList(string) keeps one item per
            // ID, so an item linked in two of those ways takes two of the TOP rows and the result
            // can hold fewer than nCOunt items.
            string dateFrom = TContext.Current.DbConfig.CurrDb.FormatDate(startDate);
            List<TDiary> ret = new List<TDiary>();

            string query = "SELECT TOP {1} {0}.* from {0} INNER JOIN [UserObjectInterestLink] ON ";
            query += " ( [UserObjectInterestLink].[OwnerID]={0}.[ID] AND [UserObjectInterestLink].[OwnerTable]='" + DatabaseTableName + "' ) ";
            query += "WHERE (";
            query += "(";
            // ForeignID -1 on a user link stands for "all users", the same convention the
            // private-item filter in GetList uses.
            query += "([UserObjectInterestLink].[ForeignID]=-1 AND [UserObjectInterestLink].[ForeignTable]='" + TUser.DatabaseTableName + "') ";
            query += "OR ";
            query += "([UserObjectInterestLink].[ForeignID]=" + user.ID.ToString() + " AND [UserObjectInterestLink].[ForeignTable]='" + TUser.DatabaseTableName + "') ";
            query += "OR ";
            query += "([UserObjectInterestLink].[ForeignID]=" + user.GroupID.ToString() + " AND [UserObjectInterestLink].[ForeignTable]='" + TGroup.DatabaseTableName + "') ";
            query += ") ";
            //single daters
            query += "AND [Recurring]={false} AND ";
            query += "(";
            query += "(([Start] >= " + dateFrom + ") ) ";
            query += ")";

            // The same tokens are formatted once for the diary table and once for the link table,
            // so both the item row and its link row must pass them.
            string draftQuery = Sql.Format(" {!dad} {!draft}", true, DatabaseTableName);
            string draftQueryU = Sql.Format(" {!dad} {!draft}", true, TUserObjectInterestLink.DatabaseTableName);

            query += draftQuery + draftQueryU;
            query += ") ORDER BY [Start] ASC";

            query = Sql.Format(query, DatabaseTableName, nCOunt);

            // Over the HTTP transport the query is built but not run, and an empty list comes
            // back.
            if (TContext.Current.DbConfig.TransportProtocol == Core.eTransportProtocol.Http)
                return new List<TDiary>();

            return GetList(query);
        }

        /// <summary>
        /// Builds the SQL for either the recurring or the non-recurring half of a diary search.
        /// Filters take precedence in this order: company plus contact, company, user, group, none.
        /// Recurring rows get no date condition, so every linked recurring item is returned
        /// whatever the window; non-recurring rows must overlap the window.
        /// </summary>
        private static string BuildQuery(bool recurring, DateTime startDate, DateTime endDate, int? companyID, int? contactID, TUser queryUser, TGroup queryGroup, BuildOptions options = BuildOptions.Default)
        {
            string query = "";

            // Unlike GetListOffDiaryDates, these bounds keep the time of day, because
            // FormatDateAndTime is used instead of FormatDate.
            String dateFrom = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            String dateTo = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            // Both IDs must be on the same link row: the contact as ForeignID and the company as
            // ForeignID2.
            if (companyID != null && contactID != null)
            {
                query = "SELECT {0}.* from {0} INNER JOIN {1} ON ";
                query += "( {1}.[OwnerID]={0}.[ID] AND {1}.[OwnerTable]='" + DatabaseTableName + "' ) ";
                query += "WHERE (";
                query += "{1}.[ForeignID]=" + contactID.ToString() + " AND {1}.[ForeignTable]='" + TContact.DatabaseTableName + "' ";
                query += "AND {1}.[ForeignID2]=" + companyID.ToString() + " AND {1}.[ForeignTable2]='" + TCompany.DatabaseTableName + "' ";
                // This recurring/non-recurring split repeats in every branch, and it is what lets
                // GetList merge the two result sets without overlap.
                if (recurring)
                {
                    query += "AND [Recurring]={true} ";
                }
                else
                {
                    // The same three-clause overlap test as GetListOffDiaryDates: start inside,
                    // end inside, or spanning the whole window.
                    query += "AND [Recurring]={false} AND ";
                    query += "(";
                    query += "(([Start] >= " + dateFrom + ") AND ([Start] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([End] >= " + dateFrom + ") AND ([End] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([Start] < " + dateFrom + ") AND ([End] > " + dateTo + ")) ";
                    query += ")";
                }
                query += ")";

                // The option tokens are applied to both the diary table and the link table, so an
                // archived or deleted link hides the item just as an archived or deleted item
                // would.
                string deletedQuery = Sql.Format(GetBuildOptionsString(options), true, DatabaseTableName);
                string deletedQueryUser = Sql.Format(GetBuildOptionsString(options), true, TUserObjectInterestLink.DatabaseTableName);
                query += deletedQuery + deletedQueryUser;
                query = Sql.Format(query, true, DatabaseTableName, DatabaseTableName, TUserObjectInterestLink.DatabaseTableName);
            }
            else if (companyID != null)
            {
                // With only a company, a link matches if the company appears in either the first
                // or the second foreign slot.
                query = "SELECT {0}.* from {0} INNER JOIN {1} ON ";
                query += " ( {1}.[OwnerID]={0}.[ID] AND {1}.[OwnerTable]='" + DatabaseTableName + "' ) ";
                query += "WHERE (";
                query += "(";
                query += "({1}.[ForeignID]=" + companyID.ToString() + " AND {1}.[ForeignTable]='" + TCompany.DatabaseTableName + "') ";
                query += "OR ";
                query += "({1}.[ForeignID2]=" + companyID.ToString() + " AND {1}.[ForeignTable2]='" + TCompany.DatabaseTableName + "') ";
                query += ")";
                if (recurring)
                {
                    query += "AND [Recurring]={true} ";
                }
                else
                {
                    query += "AND [Recurring]={false} AND ";
                    query += "(";
                    query += "(([Start] >= " + dateFrom + ") AND ([Start] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([End] >= " + dateFrom + ") AND ([End] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([Start] < " + dateFrom + ") AND ([End] > " + dateTo + ")) ";
                    query += ")";
                }
                query += ")";

                string deletedQuery = Sql.Format(GetBuildOptionsString(options), true, DatabaseTableName);
                string deletedQueryUser = Sql.Format(GetBuildOptionsString(options), true, TUserObjectInterestLink.DatabaseTableName);
                query += deletedQuery + deletedQueryUser;
                query = Sql.Format(query, true, DatabaseTableName, DatabaseTableName, TUserObjectInterestLink.DatabaseTableName);
            }
            else if (queryUser != null)
            {
                query = "SELECT {0}.* from {0} INNER JOIN {1} ON ";
                query += " ( {1}.[OwnerID]={0}.[ID] AND {1}.[OwnerTable]='" + DatabaseTableName + "' ) ";
                query += "WHERE (";
                query += "(";
                // Three ways an item reaches a user: a link to all users (-1), a direct link to
                // this user, or a link to the user's group.
                query += "({1}.[ForeignID]=-1 AND {1}.[ForeignTable]='" + TUser.DatabaseTableName + "') ";
                query += "OR ";
                query += "({1}.[ForeignID]=" + queryUser.ID.ToString() + " AND {1}.[ForeignTable]='" + TUser.DatabaseTableName + "') ";
                query += "OR ";
                query += "({1}.[ForeignID]=" + queryUser.GroupID.ToString() + " AND {1}.[ForeignTable]='" + TGroup.DatabaseTableName + "') ";
                query += ") ";
                if (recurring)
                {
                    query += "AND [Recurring]={true} ";
                }
                else
                {
                    query += "AND [Recurring]={false} AND ";
                    query += "(";
                    query += "(([Start] >= " + dateFrom + ") AND ([Start] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([End] >= " + dateFrom + ") AND ([End] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([Start] < " + dateFrom + ") AND ([End] > " + dateTo + ")) ";
                    query += ")";
                }
                query += ")";

                string deletedQuery = Sql.Format(GetBuildOptionsString(options), true, DatabaseTableName);
                string deletedQueryUser = Sql.Format(GetBuildOptionsString(options), true, TUserObjectInterestLink.DatabaseTableName);
                query += deletedQuery + deletedQueryUser;
                query = Sql.Format(query, true, DatabaseTableName, DatabaseTableName, TUserObjectInterestLink.DatabaseTableName);
            }
            else if (queryGroup != null)
            {
                // The LEFT JOIN to the user table lets a link to any single user count when that
                // user's GroupID equals the queried group, in addition to all-user links and
                // direct group links.
                query = "SELECT {0}.* from ({0} INNER JOIN {1} ON ({1}.[OwnerID]={0}.[ID] AND {1}.[OwnerTable]='" + DatabaseTableName + "')) LEFT JOIN {2} ON ({2}.[ID]={1}.[ForeignID]) ";
                query += "WHERE (";
                query += "(";
                query += "({1}.[ForeignID]=-1 AND {1}.[ForeignTable]='" + TUser.DatabaseTableName + "') ";
                query += "OR ";
                // This clause also reads the user table's GroupID column, so the query depends on
                // the LEFT JOIN above.
                query += "({1}.[ForeignTable]='" + TUser.DatabaseTableName + "' AND {2}.[GroupID]=" + queryGroup.ID.ToString() + ") ";
                query += "OR ";
                query += "({1}.[ForeignID]=" + queryGroup.ID.ToString() + " AND {1}.[ForeignTable]='" + TGroup.DatabaseTableName + "') ";
                query += ") ";
                if (recurring)
                {
                    query += "AND [Recurring]={true} ";
                }
                else
                {
                    query += "AND [Recurring]={false} AND ";
                    query += "(";
                    query += "(([Start] >= " + dateFrom + ") AND ([Start] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([End] >= " + dateFrom + ") AND ([End] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([Start] < " + dateFrom + ") AND ([End] > " + dateTo + ")) ";
                    query += ")";
                }
                query += ")";

                string deletedQuery = Sql.Format(GetBuildOptionsString(options), true, DatabaseTableName);
                string deletedQueryUser = Sql.Format(GetBuildOptionsString(options), true, TUserObjectInterestLink.DatabaseTableName);
                query += deletedQuery + deletedQueryUser;
                query = Sql.Format(query, true, DatabaseTableName, DatabaseTableName, TUserObjectInterestLink.DatabaseTableName, TUser.DatabaseTableName);
            }
            else
            {
                // With no filter there is no link join, so the option tokens are applied only to
                // the diary table.
                query = "select {0}.* from {0} where (";
                if (recurring)
                {
                    query += "[Recurring]={true} ";
                }
                else
                {
                    query += "[Recurring]={false} AND ";
                    query += "(";
                    query += "(([Start] >= " + dateFrom + ") AND ([Start] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([End] >= " + dateFrom + ") AND ([End] <= " + dateTo + ")) ";
                    query += " OR ";
                    query += "(([Start] < " + dateFrom + ") AND ([End] > " + dateTo + ")) ";
                    query += ")";
                }
                query += ")";

                // In this branch the options string is added unformatted and expanded together
                // with the rest of the query in the next Sql.Format call.
                query += GetBuildOptionsString(options);
                query = Sql.Format(query, DatabaseTableName);
            }

            // GetList merges the two queries and then sorts by Start again, so this ordering only
            // matters within each query's own rows.
            query += " order by [Diary].[Start] asc";

            return query;
        }

        /// <summary>
        /// Main diary search. It runs the non-recurring and the recurring query, joins the two
        /// lists, removes private items the current user may not see, and sorts the rest by Start.
        /// With no user info set, the only private items kept are those linked to all users.
        /// </summary>
        public static List<TDiary> GetList(DateTime startDate, DateTime endDate, int? companyID, int? contactID, TUser queryUser, TGroup queryGroup, BuildOptions options = BuildOptions.Default)
        {
            TUser loggedInUser = null;
            // The logged-in user is loaded once here and then used for every item in the privacy
            // filter below.
            if (IsUserInfoSet())
            {
                loggedInUser = new TUser(TBase.GetUserInfo().UserID, eReadOptions.Active);
            }

            // Non-recurring items come first, then recurring ones. The Recurring column splits the
            // two queries, so no item can appear in both lists.
            List<TDiary> slist = GetList(BuildQuery(false, startDate, endDate, companyID, contactID, queryUser, queryGroup, options));
            List<TDiary> srlist = GetList(BuildQuery(true, startDate, endDate, companyID, contactID, queryUser, queryGroup, options));
            slist.AddRange(srlist);

            // Items are collected first and removed after the loop, because removing from slist
            // while looping over it with foreach would throw.
            List<TDiary> deleteList = new List<TDiary>();
            foreach (TDiary item in slist)
            {
                // Only private items are checked. In this block deleteMe set to true means the
                // item stays visible, and only items left with it false are removed.
                if (item.Private == true)
                {
                    Boolean deleteMe = false;
                    if (loggedInUser != null)
                    {
                        // A direct link to the logged-in user keeps the item, and continue skips
                        // the remaining checks for it.
                        if (item.UserObjectInterestLinks.Find(o => o.ForeignTable == TUser.DatabaseTableName && o.ForeignID == loggedInUser.ID) != null)
                        {
                            deleteMe = true;
                            continue;
                        }
                    }
                    // An all-users link (-1) keeps the item whether or not anyone is logged in.
                    // Otherwise a link to the logged-in user's group keeps it. For example, a
                    // private item linked only to another user's ID reaches neither test and is
                    // removed.
                    if (item.UserObjectInterestLinks.Find(o => o.ForeignTable == TUser.DatabaseTableName && o.ForeignID == -1) != null)
                    {
                        deleteMe = true;
                    }
                    else if (loggedInUser != null)
                    {
                        if (item.UserObjectInterestLinks.Find(o => o.ForeignTable == TGroup.DatabaseTableName && o.ForeignID == loggedInUser.GroupID) != null)
                        {
                            deleteMe = true;
                        }
                    }

                    if (!deleteMe)
                    {
                        deleteList.Add(item);
                    }
                }
            }

            foreach (TDiary item in deleteList)
            {
                slist.Remove(item);
            }

            // List.Sort is not stable, so items with equal Start values may come back in any order
            // relative to each other.
            slist.Sort((a, b) => a.Start.CompareTo(b.Start));

            return slist;
        }

        /// <summary>
        /// Builds one exclusion token for each flag that is not set. For example, IncludeDraft
        /// alone gives " {!archived} {!deleted} {!queued}", and all four flags give an empty
        /// string.
        /// </summary>
        private static string GetBuildOptionsString(BuildOptions options)
        {
            string ret = "";

            if ((options & BuildOptions.IncludeArchived) != BuildOptions.IncludeArchived)
            {
                ret += " {!archived}";
            }
            if ((options & BuildOptions.IncludeDeleted) != BuildOptions.IncludeDeleted)
            {
                ret += " {!deleted}";
            }
            if ((options & BuildOptions.IncludeDraft) != BuildOptions.IncludeDraft)
            {
                ret += " {!draft}";
            }
            if ((options & BuildOptions.IncludeQueued) != BuildOptions.IncludeQueued)
            {
                ret += " {!queued}";
            }

            return ret;
        }

        /// <summary>
        /// Returns every row apart from deleted and draft ones. There is no {!archived} token, so
        /// archived rows are included.
        /// </summary>
        public static List<TDiary> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!deleted} {!draft}", DatabaseTableName));
        }


        /// <summary>
        /// Runs any SELECT whose columns match this table and loads one TDiary per distinct ID.
        /// When a join returns the same item more than once, only the first row is kept. Each row
        /// is checked against the whole list so far, so the cost grows with the square of the row
        /// count.
        /// </summary>
        public static List<TDiary> GetList(string sqlText)
        {
            TDiary items = new TDiary();

            List<TDiary> ret = new List<TDiary>();
            TSuperBase.DbContainer db = new TSuperBase.DbContainer();

            int maxToGet = -1;

            try
            {
                db = TSuperBase.GetListStart(sqlText);
                // A null reader gives an empty list rather than an exception. The finally block
                // still releases the container.
                if (db.dataReader == null)
                {
                    return ret;
                }

                int autoIncrementer = 0;
                // maxToGet stays -1 here, so the break never fires and all rows are read.
                while (db.dataReader.Read() == true)
                {
                    autoIncrementer += 1;

                    items = new TDiary();
                    items.LoadData(db.dataReader, false);
                    // The ID check drops repeat rows that an item produces when more than one of
                    // its links matches the join.
                    if (ret.Find(o => o.ID == items.ID) == null)
                    {
                        ret.Add(items);
                    }
                    if (maxToGet >= 0 && autoIncrementer >= maxToGet)
                        break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(db);
            }

            return ret;
        }
        #endregion

        #region " Overridable functions "

        /// <summary>
        /// Deleting archives the row rather than removing it. ExportToMSGraph relies on this when
        /// it refetches with Archived read options after a delete.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        #region " Forward Impls "

        /// <summary>
        /// True when this item's own fields changed or any interest link reports a deep change.
        /// Reading UserObjectInterestLinks here loads the links from the database if they are not
        /// cached yet. Exceptions and Outlook entries are not checked.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                Boolean ret = false;

                if (SomethingChanged == true)
                {
                    ret = true;
                }
                else
                {
                    // The loop stops at the first changed link, since one is enough to make the
                    // result true.
                    foreach (TUserObjectInterestLink item in UserObjectInterestLinks)
                    {
                        if (item.SomethingChangedDeep)
                        {
                            ret = true;
                            break;
                        }
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Saves this item. It normalises the recurrence range and writes the main row when
        /// something changed or a draft is being saved, then saves the link, exception and
        /// Outlook-entry lists whatever the change state was, runs the reminder recalculation if
        /// flagged, and exports to Graph.
        /// </summary>
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            // values holds column/value pairs for DoUpdate. myVersion is passed by ref so DoUpdate
            // can return the new version number.
            ArrayList values = new ArrayList();
            int myVersion = VersionNumber;

            //check changes to the links
            if (this._UserObjectInterestLinks != null)
            {
                // Links are checked before anything is written so that an added, edited or removed
                // link sets TriggerReminderCalc. The backing field is used, so links that were
                // never loaded are not fetched only for this check.
                foreach (TUserObjectInterestLink item in this._UserObjectInterestLinks)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        TriggerReminderCalc = true;
                        break;
                    }
                    // An ID above 0 means the link already exists in the database. Removing such a
                    // link in memory also changes who gets reminded.
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        TriggerReminderCalc = true;
                        break;
                    }
                }
            }

            // Child lists below are saved even when this condition is false, so editing only a
            // link still saves that link.
            if (SomethingChanged || isDraft)
            {
                // Moves RecurringRangeStart to the first real occurrence before the end fields are
                // reconciled, so occurrence counts and end dates are measured from a date the
                // pattern actually hits.
                if (this.Recurring == true)
                {
                    this.RecalculateStartDateBasedOnFirstOccurrence();
                    // NoEndDate only keeps RecurringRangeEndBy from falling before the start.
                    // EndBy recounts occurrences up to the stored end date. The other end type
                    // works out the end date from the stored occurrence count.
                    if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.NoEndDate)
                    {
                        // This goes through the RecurringRangeEndBy setter, which also recounts
                        // occurrences.
                        if (this.RecurringRangeEndBy < this.RecurringRangeStart)
                        {
                            this.RecurringRangeEndBy = this.RecurringRangeStart;
                        }
                    }
                    else if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy)
                    {
                        RecalcRangeOccurencesFromEndDate();
                    }
                    else
                    {
                        RecalcRangeEndDateFromOccurrences();
                    }
                }

                values.Add(new TBase.columnInfo("Subject", this.Subject));
                values.Add(new TBase.columnInfo("Location", this.Location));
                // Description is stored in the HTML column; the plain-text and formatted columns
                // are stored alongside it.
                values.Add(new TBase.columnInfo("Description_HTML", this.Description));
                values.Add(new TBase.columnInfo("Description_PlainText", this.Description_PlainText));
                values.Add(new TBase.columnInfo("Description_Formatted", this.Description_Formatted));
                // An all-day item is stored from midnight on its start day to 23:59:59 on its end
                // day. Its reminder is counted back from that midnight: a 60-minute lead time
                // gives a reminder at 23:00 the previous evening.
                if (this.AllDay == true)
                {
                    DateTime temp = new DateTime(this.Start.Year, this.Start.Month, this.Start.Day, 0, 0, 0);
                    values.Add(new TBase.columnInfo("Start", temp));
                    values.Add(new TBase.columnInfo("End", new DateTime(this.End.Year, this.End.Month, this.End.Day, 23, 59, 59)));
                    // AddMinutes throws ArgumentOutOfRangeException when the result would fall
                    // outside the DateTime range. The catch then leaves the ReminderStart column
                    // out of this update.
                    try
                    {
                        DateTime ReminderStart_DateTime = temp.AddMinutes(ReminderStart * -1);
                        values.Add(new TBase.columnInfo("ReminderStart", ReminderStart_DateTime));
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    // For timed items, the reminder is Start minus the lead time. For example,
                    // Start 10:00 with ReminderStart 15 stores 09:45.
                    values.Add(new TBase.columnInfo("Start", this.Start));
                    values.Add(new TBase.columnInfo("End", this.End));
                    try
                    {
                        DateTime ReminderStart_DateTime = this.Start.AddMinutes(ReminderStart * -1);
                        values.Add(new TBase.columnInfo("ReminderStart", ReminderStart_DateTime));
                    }
                    catch (Exception)
                    {
                    }
                }
                values.Add(new TBase.columnInfo("AllDay", this.AllDay));
                values.Add(new TBase.columnInfo("Private", this.Private));
                values.Add(new TBase.columnInfo("HighImportance", this.HighImportance));
                values.Add(new TBase.columnInfo("LowImportance", this.LowImportance));
                // The status is saved as the enum's name. LoadDataSpecific compares those names
                // case-insensitively and reads unknown text as Free.
                values.Add(new TBase.columnInfo("DiaryStatus", this.DiaryStatus.ToString()));
                values.Add(new TBase.columnInfo("EnableReminders", this.EnableReminders));
                values.Add(new TBase.columnInfo("RemindAllUsers", this.RemindAllUsers));
                values.Add(new TBase.columnInfo("Recurring", this.Recurring));
                values.Add(new TBase.columnInfo("RecurringStartTime", this.RecurringStartTime));
                values.Add(new TBase.columnInfo("RecurringEndTime", this.RecurringEndTime));
                // Any RecurringType outside the four handled values is saved as Daily.
                if (this.RecurringType == TRecurringItem.eRecurringType.Daily)
                {
                    values.Add(new TBase.columnInfo("RecurringType", (int)TRecurringItem.eRecurringType.Daily));
                }
                else if (this.RecurringType == TRecurringItem.eRecurringType.Weekly)
                {
                    values.Add(new TBase.columnInfo("RecurringType", (int)TRecurringItem.eRecurringType.Weekly));
                }
                else if (this.RecurringType == TRecurringItem.eRecurringType.Monthly)
                {
                    values.Add(new TBase.columnInfo("RecurringType", (int)TRecurringItem.eRecurringType.Monthly));
                }
                else if (this.RecurringType == TRecurringItem.eRecurringType.Yearly)
                {
                    values.Add(new TBase.columnInfo("RecurringType", (int)TRecurringItem.eRecurringType.Yearly));
                }
                else
                {
                    values.Add(new TBase.columnInfo("RecurringType", (int)TRecurringItem.eRecurringType.Daily));
                }

                values.Add(new TBase.columnInfo("RecurringDailyEveryNDays", this.RecurringDailyEveryNDays));
                values.Add(new TBase.columnInfo("RecurringDailyEveryWeekDay", this.RecurringDailyEveryWeekDay));
                values.Add(new TBase.columnInfo("RecurringWeeklyEveryNWeeks", this.RecurringWeeklyEveryNWeeks));
                values.Add(new TBase.columnInfo("RecurringWeeklyMondays", this.RecurringWeeklyMondays));
                values.Add(new TBase.columnInfo("RecurringWeeklyTuesdays", this.RecurringWeeklyTuesdays));
                values.Add(new TBase.columnInfo("RecurringWeeklyWednesdays", this.RecurringWeeklyWednesdays));
                values.Add(new TBase.columnInfo("RecurringWeeklyThursdays", this.RecurringWeeklyThursdays));
                values.Add(new TBase.columnInfo("RecurringWeeklyFridays", this.RecurringWeeklyFridays));
                values.Add(new TBase.columnInfo("RecurringWeeklySaturdays", this.RecurringWeeklySaturdays));
                values.Add(new TBase.columnInfo("RecurringWeeklySundays", this.RecurringWeeklySundays));
                values.Add(new TBase.columnInfo("RecurringMonthlyByDayNo", this.RecurringMonthlyByDayNo));
                values.Add(new TBase.columnInfo("RecurringMonthlyByDayNoDayNo", this.RecurringMonthlyByDayNoDayNo));
                values.Add(new TBase.columnInfo("RecurringMonthlyByDayNoEveryNMonths", this.RecurringMonthlyByDayNoEveryNMonths));
                values.Add(new TBase.columnInfo("RecurringMonthlyByDayOccurrence", this.RecurringMonthlyByDayOccurrence));
                values.Add(new TBase.columnInfo("RecurringMonthlyByDayDayName", this.RecurringMonthlyByDayDayName));
                values.Add(new TBase.columnInfo("RecurringMonthlyByDayNMonths", this.RecurringMonthlyByDayNMonths));
                values.Add(new TBase.columnInfo("RecurringYearlyEveryNYears", this.RecurringYearlyEveryNYears));
                values.Add(new TBase.columnInfo("RecurringYearlyByDayNo", this.RecurringYearlyByDayNo));
                values.Add(new TBase.columnInfo("RecurringYearlyByDayNoMonthName", this.RecurringYearlyByDayNoMonthName));
                values.Add(new TBase.columnInfo("RecurringYearlyByDayNoDayNo", this.RecurringYearlyByDayNoDayNo));
                values.Add(new TBase.columnInfo("RecurringYearlyOccurrence", this.RecurringYearlyOccurrence));
                values.Add(new TBase.columnInfo("RecurringYearlyDayName", this.RecurringYearlyDayName));
                values.Add(new TBase.columnInfo("RecurringYearlyMonthName", this.RecurringYearlyMonthName));
                values.Add(new TBase.columnInfo("RecurringRangeStart", this.RecurringRangeStart));
                // Any range end type outside the three handled values is saved as NoEndDate.
                if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.NoEndDate)
                {
                    values.Add(new TBase.columnInfo("RecurringRangeEndType", (int)TRecurringItem.eRecurringRangeType.NoEndDate));
                }
                else if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndAfterOccurences)
                {
                    values.Add(new TBase.columnInfo("RecurringRangeEndType", (int)TRecurringItem.eRecurringRangeType.EndAfterOccurences));
                }
                else if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy)
                {
                    values.Add(new TBase.columnInfo("RecurringRangeEndType", (int)TRecurringItem.eRecurringRangeType.EndBy));
                }
                else
                {
                    values.Add(new TBase.columnInfo("RecurringRangeEndType", (int)TRecurringItem.eRecurringRangeType.NoEndDate));
                }
                values.Add(new TBase.columnInfo("RecurringRangeEndAfterNOccurrences", this.RecurringRangeEndAfterNOccurrences));
                values.Add(new TBase.columnInfo("RecurringRangeEndBy", this.RecurringRangeEndBy));

                // DoUpdate returns the row ID, which is new when the row is inserted. The child
                // lists below rely on this ID being set first.
                this.ID = DoUpdate(values, ref myVersion, isDraft);
                this.VersionNumber = myVersion;

                //dismiss outstanding reminders if reminders are disabled
                if (!EnableReminders)
                {
                    // When reminders are disabled, each undismissed reminder for this item is
                    // dismissed right after the row is written, using the ID that DoUpdate
                    // returned.
                    foreach (TReminder item in TReminder.GetListUnDismissed(DatabaseTableName, ID))
                    {
                        item.DoDismiss();
                    }
                }
            }

            if (this._UserObjectInterestLinks != null)
            {
                // A changed link that has not been saved yet is added first, then pointed at this
                // item and updated. OwnerID is set only after the parent row has its ID.
                foreach (TUserObjectInterestLink item in this._UserObjectInterestLinks)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }

                        // OwnerID and OwnerTable are set again on every changed link, so links
                        // built before the parent row existed end up tied to it.
                        item.OwnerID = this.ID;
                        item.OwnerTable = TDiary.DatabaseTableName;
                        item.Update();
                    }

                    // Only links already saved are deleted. A link that was created and removed in
                    // memory before any save matches neither condition and is not written.
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            if (this._Exceptions != null)
            {
                // Exceptions are saved the same way as links, but the test is SomethingChanged
                // rather than a deep check, and DiaryID ties each one to this item.
                foreach (TDiaryException item in this._Exceptions)
                {
                    if (item.SomethingChanged && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }

                        item.DiaryID = this.ID;
                        item.Update();
                    }

                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            if (this._OutlookEntryIDs != null)
            {
                // Outlook entries are saved the same way and are tied to this item through
                // ForeignID and ForeignTable.
                foreach (TOutlookEntry item in this._OutlookEntryIDs)
                {
                    if (item.SomethingChanged && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }
                        item.ForeignID = this.ID;
                        item.ForeignTable = TDiary.DatabaseTableName;
                        // A key violation means a matching entry already exists, so this copy is
                        // skipped and the rest of the save goes on.
                        try
                        {
                            item.Update();
                        }
                        catch (Core.Exceptions.GarroraKeyViolation)
                        {
                            //Diary was added in parallel - ignore this attempt to add a second reference
                        }
                    }

                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            // The flag is cleared before the recalculation, so a recalculation that leads to
            // another save will not recalculate again. When
            // AvoidDoingAdditionalProcessingInUpdateSpecific is set, the flag stays set.
            if (this.TriggerReminderCalc && !AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                this.TriggerReminderCalc = false;
                ((Garrora.Interfaces.ICalculateReminders)this).RecalculateReminders();
            }

            // The Graph export runs at the end of every save, including saves where nothing
            // changed.
            ExportToMSGraph();
        }

        /// <summary>
        /// An explicit interface implementation, which is why UpdateSpecific casts to
        /// ICalculateReminders to call it. The recalculation uses the popup interval that includes
        /// its buffer and works only on this item's ID.
        /// </summary>
        void Garrora.Interfaces.ICalculateReminders.RecalculateReminders()
        {
            TReminder.CalculateDiaryReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, this.ID, true);
        }

        /// <summary>
        /// Fills the backing fields from one data row without going through the setters, so nothing
        /// is marked changed. Columns are read in order, and an absent column stops the read at
        /// that point.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Each AssignValue call takes the field's current value as its first argument,
                // next to the raw column value.
                _Subject = AssignValue(_Subject, dr["Subject"]);
                _Location = AssignValue(_Location, dr["Location"]);
                _Description = AssignValue(_Description, dr["Description_HTML"]);
                _Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
                // Stored text that Utils detects as RTF is converted to HTML when it is loaded.
                // The converted text goes back to the database only if the item is saved later.
                if (Utils.IsTextRTF(_Description) == true)
                {
                    _Description = Utils.RTFtoHTML(_Description);
                }

                _Start = AssignValue(_Start, dr["Start"]);
                _End = AssignValue(_End, dr["End"]);
                _AllDay = AssignValue(_AllDay, dr["AllDay"]);
                _Private = AssignValue(_Private, dr["Private"]);
                _HighImportance = AssignValue(_HighImportance, dr["HighImportance"]);
                _LowImportance = AssignValue(_LowImportance, dr["LowImportance"]);

                // The status text is matched case-insensitively against the enum names. Null or
                // unrecognised text becomes Free.
                string g = eDiaryStatusType.Free.ToString();
                g = AssignValue(g, dr["DiaryStatus"]);
                if (g == null)
                {
                    this._DiaryStatus = eDiaryStatusType.Free;
                }
                else if (g.ToLower() == eDiaryStatusType.Free.ToString().ToLower())
                {
                    this._DiaryStatus = eDiaryStatusType.Free;
                }
                else if (g.ToLower() == eDiaryStatusType.Busy.ToString().ToLower())
                {
                    this._DiaryStatus = eDiaryStatusType.Busy;
                }
                else if (g.ToLower() == eDiaryStatusType.Tentative.ToString().ToLower())
                {
                    this._DiaryStatus = eDiaryStatusType.Tentative;
                }
                else if (g.ToLower() == eDiaryStatusType.OutOfOffice.ToString().ToLower())
                {
                    this._DiaryStatus = eDiaryStatusType.OutOfOffice;
                }
                else
                {
                    this._DiaryStatus = eDiaryStatusType.Free;
                }

                // EnableReminders and RemindAllUsers are read straight from their columns. The
                // reminder time that follows is converted back into a lead time in minutes.
                _EnableReminders = AssignValue(_EnableReminders, dr["EnableReminders"]);
                _RemindAllUsers = AssignValue(_RemindAllUsers, dr["RemindAllUsers"]);
                // The stored reminder time starts out as Start, so when the column gives nothing
                // usable the computed lead time is 0.
                var ReminderStart_DateTime = Start;
                ReminderStart_DateTime = AssignValue(ReminderStart_DateTime, dr["ReminderStart"]);
                // Lead time is Start minus the stored reminder time, cut down to whole minutes.
                // For example, Start 10:00 and a reminder at 09:44:30 give 15.5 minutes, stored as
                // 15.
                _ReminderStart = Convert.ToInt32(Math.Truncate((_Start - ReminderStart_DateTime).TotalMinutes));

                _Recurring = AssignValue(_Recurring, dr["Recurring"]);
                _RecurringStartTime = AssignValue(_RecurringStartTime, dr["RecurringStartTime"]);
                _RecurringEndTime = AssignValue(_RecurringEndTime, dr["RecurringEndTime"]);
                // Stored type codes 0 to 3 map to Daily, Weekly, Monthly and Yearly, and any other
                // code reads as Daily.
                _RecurringType = TRecurringItem.eRecurringType.Daily;
                int temp = 0;
                temp = AssignValue(temp, dr["RecurringType"]);
                if (temp == 0)
                {
                    _RecurringType = TRecurringItem.eRecurringType.Daily;
                }
                else if (temp == 1)
                {
                    _RecurringType = TRecurringItem.eRecurringType.Weekly;
                }
                else if (temp == 2)
                {
                    _RecurringType = TRecurringItem.eRecurringType.Monthly;
                }
                else if (temp == 3)
                {
                    _RecurringType = TRecurringItem.eRecurringType.Yearly;
                }
                else
                {
                    _RecurringType = TRecurringItem.eRecurringType.Daily;
                }

                _RecurringDailyEveryNDays = AssignValue(temp, dr["RecurringDailyEveryNDays"]);
                _RecurringDailyEveryWeekDay = AssignValue(_RecurringDailyEveryWeekDay, dr["RecurringDailyEveryWeekDay"]);
                _RecurringWeeklyEveryNWeeks = AssignValue(_RecurringWeeklyEveryNWeeks, dr["RecurringWeeklyEveryNWeeks"]);
                _RecurringWeeklyMondays = AssignValue(_RecurringWeeklyMondays, dr["RecurringWeeklyMondays"]);
                _RecurringWeeklyTuesdays = AssignValue(_RecurringWeeklyTuesdays, dr["RecurringWeeklyTuesdays"]);
                _RecurringWeeklyWednesdays = AssignValue(_RecurringWeeklyWednesdays, dr["RecurringWeeklyWednesdays"]);
                _RecurringWeeklyThursdays = AssignValue(_RecurringWeeklyThursdays, dr["RecurringWeeklyThursdays"]);
                _RecurringWeeklyFridays = AssignValue(_RecurringWeeklyFridays, dr["RecurringWeeklyFridays"]);
                _RecurringWeeklySaturdays = AssignValue(_RecurringWeeklySaturdays, dr["RecurringWeeklySaturdays"]);
                _RecurringWeeklySundays = AssignValue(_RecurringWeeklySundays, dr["RecurringWeeklySundays"]);
                _RecurringMonthlyByDayNo = AssignValue(_RecurringMonthlyByDayNo, dr["RecurringMonthlyByDayNo"]);
                _RecurringMonthlyByDayNoDayNo = AssignValue(_RecurringMonthlyByDayNoDayNo, dr["RecurringMonthlyByDayNoDayNo"]);
                _RecurringMonthlyByDayNoEveryNMonths = AssignValue(_RecurringMonthlyByDayNoEveryNMonths, dr["RecurringMonthlyByDayNoEveryNMonths"]);
                _RecurringMonthlyByDayOccurrence = AssignValue(_RecurringMonthlyByDayOccurrence, dr["RecurringMonthlyByDayOccurrence"]);
                _RecurringMonthlyByDayDayName = AssignValue(_RecurringMonthlyByDayDayName, dr["RecurringMonthlyByDayDayName"]);
                _RecurringMonthlyByDayNMonths = AssignValue(_RecurringMonthlyByDayNMonths, dr["RecurringMonthlyByDayNMonths"]);
                _RecurringYearlyEveryNYears = AssignValue(_RecurringYearlyEveryNYears, dr["RecurringYearlyEveryNYears"]);
                _RecurringYearlyByDayNo = AssignValue(_RecurringYearlyByDayNo, dr["RecurringYearlyByDayNo"]);
                _RecurringYearlyByDayNoMonthName = AssignValue(_RecurringYearlyByDayNoMonthName, dr["RecurringYearlyByDayNoMonthName"]);
                _RecurringYearlyByDayNoDayNo = AssignValue(_RecurringYearlyByDayNoDayNo, dr["RecurringYearlyByDayNoDayNo"]);
                _RecurringYearlyOccurrence = AssignValue(_RecurringYearlyOccurrence, dr["RecurringYearlyOccurrence"]);
                _RecurringYearlyDayName = AssignValue(_RecurringYearlyDayName, dr["RecurringYearlyDayName"]);
                _RecurringYearlyMonthName = AssignValue(_RecurringYearlyMonthName, dr["RecurringYearlyMonthName"]);
                _RecurringRangeStart = AssignValue(_RecurringRangeStart, dr["RecurringRangeStart"]);
                // Stored end-type codes 0, 1 and 2 map to NoEndDate, EndAfterOccurences and EndBy,
                // and any other code reads as NoEndDate.
                _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.NoEndDate;
                int temp2 = 0;
                temp2 = AssignValue(temp2, dr["RecurringRangeEndType"]);
                if (temp2 == 0)
                {
                    _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.NoEndDate;
                }
                else if (temp2 == 1)
                {
                    _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.EndAfterOccurences;
                }
                else if (temp2 == 2)
                {
                    _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.EndBy;
                }
                else
                {
                    _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.NoEndDate;
                }
                _RecurringRangeEndAfterNOccurrences = AssignValue(_RecurringRangeEndAfterNOccurrences, dr["RecurringRangeEndAfterNOccurrences"]);
                _RecurringRangeEndBy = AssignValue(_RecurringRangeEndBy, dr["RecurringRangeEndBy"]);

            }
            catch (IndexOutOfRangeException ex)
            {
                // An absent column is reported with the table name and not thrown further. Fields
                // after that column in the sequence keep whatever they held before the load.
                TBase.MissingColumnError(TDiary.DatabaseTableName, ex.Message);
            }
        }
        #endregion
        #endregion

        #region " Properties "

        /// <summary>
        /// The reminder subject is the same for every transport: a fixed "Diary Reminder" prefix
        /// followed by Subject.
        /// </summary>
        public string GetSubject(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            return String.Format("Diary Reminder {0}", Subject);
        }

        /// <summary>
        /// SMS and any unlisted transport get plain text. Email (SMTP) and Graph get the HTML
        /// Description.
        /// </summary>
        public string GetMessage(eMessageTransport transportType, TUserObjectInterestLinkContainer linkContainer)
        {
            switch (transportType)
            {
                case eMessageTransport.SMS:
                    return Description_PlainText;
                case eMessageTransport.SMTP:
                    return Description;
                case eMessageTransport.MSGraph:
                    return Description;
                default:
                    return Description_PlainText;
            }
        }

        #region " Recurrence "

        /// <summary>
        /// Diary items report no last-created date, so RecurrenceDescription always passes null to
        /// its local copy.
        /// </summary>
        public DateTime? LastCreated
        {
            get
            {
                return null;
            }
        }
        /// <summary>
        /// Describes the recurrence in words. In OLD mode it builds a DevExpress pattern through
        /// TRecurringItem.AssignReccurrenceInfo and gets DevExpress's description with Monday as
        /// the first day of the week; in other modes it hands the item to ReccurrenceCalculator.
        /// </summary>
        public string RecurrenceDescription
        {
            get
            {
                var notUsed = this.RecurringRangeStart;
                var notUsed2 = (this.LastCreated == null ? (DateTime?)null : this.LastCreated.Value);

                // Both branches read only the stored pattern fields, so the text matches what the
                // saved pattern produces.
                if (Garrora.OutlookEx.ReccurrenceCalculator.CalculationMode == Garrora.OutlookEx.ReccurrenceCalculator.eReccurrenceCalculatorRevisionMode.OLD)
                {
                    DevExpress.XtraScheduler.Appointment app = StaticAppointmentFactory.CreateAppointment(AppointmentType.Pattern);
                    app.AllDay = AllDay;
                    TRecurringItem.AssignReccurrenceInfo(this, app, false);
                    OccurrenceCalculator oc = OccurrenceCalculator.CreateInstance(app.RecurrenceInfo);
                    return RecurrenceInfo.GetDescription(app, DayOfWeek.Monday);
                }
                else
                {
                    return Garrora.OutlookEx.ReccurrenceCalculator.GetDescription(this);
                }
            }
        }

        /// <summary>
        /// Diary items give the largest possible DateTime as their next due date, so anything that
        /// checks whether this date has passed will never find it due.
        /// </summary>
        public DateTime NextDueDate
        {
            get
            {
                return DateTime.MaxValue;
            }
        }

        public Garrora.eReminderSource ReminderSource
        {
            get
            {
                return Garrora.eReminderSource.Diary;
            }
        }

        /// <summary>
        /// Returns a warning when a monthly or yearly by-day-number pattern uses a day above 28.
        /// For example, day 31 gives a note that months without that day use their last day.
        /// Otherwise it returns an empty string.
        /// </summary>
        public string UserRecurrenceInfo
        {
            get
            {
                string ret = "";
                if (this.Recurring == true && this.RecurringType == TRecurringItem.eRecurringType.Monthly && this.RecurringMonthlyByDayNo == true && this.RecurringMonthlyByDayNoDayNo > 28)
                {
                    ret = "Some months do not have " + this.RecurringMonthlyByDayNoDayNo.ToString() + " days.  In these situations, the occurrence date will be the last day of the month.";
                }
                else if (this.Recurring == true && this.RecurringType == TRecurringItem.eRecurringType.Yearly && this.RecurringYearlyByDayNo == true && this.RecurringYearlyByDayNoDayNo > 28)
                {
                    ret = "Some months do not have " + this.RecurringYearlyByDayNoDayNo.ToString() + " days.  In these situations, the occurrence date will be the last day of the month.";
                }
                return ret;
            }
        }

        /// <summary>
        /// Loaded once per object by this item's ID. Later reads return the same list, so
        /// exceptions added to it are the ones UpdateSpecific saves.
        /// </summary>
        public List<TDiaryException> Exceptions
        {
            get
            {
                if (Exceptions_CACHED == false)
                {
                    _Exceptions = TDiaryException.GetList(ID);
                    Exceptions_CACHED = true;
                }
                return _Exceptions;
            }
        }


        /// <summary>
        /// Finds the next occurrence after timeNow, the reminder time for it, and, when that
        /// reminder is not yet due, the latest occurrence between the range start and timeNow.
        /// </summary>
        public OccurrenceInfoClass GetOccurrenceInfo(DateTime timeNow)
        {
            OccurrenceInfoClass ret = new OccurrenceInfoClass();

            // Only recurring items in OLD calculation mode are worked out here. Otherwise the
            // caller gets the empty default result.
            if (this.Recurring == true && Garrora.OutlookEx.ReccurrenceCalculator.CalculationMode == Garrora.OutlookEx.ReccurrenceCalculator.eReccurrenceCalculatorRevisionMode.OLD)
            {
                DevExpress.XtraScheduler.Appointment app = StaticAppointmentFactory.CreateAppointment(AppointmentType.Pattern);
                app.AllDay = this.AllDay;
                TDiary.AssignReccurrenceInfo(this, app);

                OccurrenceCalculator oc = OccurrenceCalculator.CreateInstance(app.RecurrenceInfo);

                // The pattern and its changed occurrences come from AssignReccurrenceInfo, so
                // moved exceptions are included when the next occurrence is found.
                ret.NextOccurrence = oc.FindNextOccurrenceTimeAfter(timeNow, app);
                // The TimeSpan arguments are days, hours, minutes and seconds, so ReminderStart
                // counts as minutes. If NextOccurrence is null, the due date is null, the lifted
                // <= comparison is false, and the reminder is not due.
                ret.NextOccurrenceReminderDueDate = ret.NextOccurrence - new TimeSpan(0, 0, this.ReminderStart, 0);
                ret.NextOccurrenceReminderDue = ret.NextOccurrenceReminderDueDate <= timeNow;

                // Example: next occurrence 10:00, ReminderStart 15, timeNow 09:50. The due time is
                // 09:45, the reminder is due, and this previous-occurrence lookup is skipped,
                // leaving PreviousOccurrence null.
                if (ret.NextOccurrenceReminderDue == false && timeNow >= this.RecurringRangeStart)
                {
                    // The interval runs from the range start to timeNow, so the last item in the
                    // returned collection is the most recent occurrence up to now.
                    var appts = oc.CalcOccurrences(new TimeInterval(this.RecurringRangeStart, timeNow), app);
                    if (appts.Count > 0)
                    {
                        Appointment prev = appts[appts.Count - 1];
                        ret.PreviousOccurrence = prev.Start;
                    }
                }
            }

            return ret;
        }


        /// <summary>
        /// Copies this item's recurrence fields onto a DevExpress appointment: type and
        /// periodicity, day and month rules, start, range, and then a changed-occurrence exception
        /// for each non-deleted TDiaryException. Unrecognised strings either fall back to EveryDay,
        /// First or January where a branch handles them, or leave the property as it was.
        /// </summary>
        public static void AssignReccurrenceInfo(TDiary diaryItem, DevExpress.XtraScheduler.Appointment appointment)
        {
            // Any RecurringType other than the four handled here sets no type-specific rule, and
            // only the periodicity floor, start, range and exceptions below are applied.
            if (diaryItem.RecurringType == TRecurringItem.eRecurringType.Daily)
            {
                appointment.RecurrenceInfo.Type = RecurrenceType.Daily;
                // The every-weekday option sets WorkDays and does not touch Periodicity. The floor
                // further down then raises a zero or negative periodicity to 1.
                if (diaryItem.RecurringDailyEveryWeekDay)
                {
                    appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.WorkDays;
                }
                else
                {
                    appointment.RecurrenceInfo.Periodicity = diaryItem.RecurringDailyEveryNDays;
                }
            }
            else if (diaryItem.RecurringType == TRecurringItem.eRecurringType.Weekly)
            {
                // Weekly periodicity comes straight from RecurringWeeklyEveryNWeeks. A stored 0 is
                // raised to 1 further down.
                appointment.RecurrenceInfo.Type = RecurrenceType.Weekly;
                appointment.RecurrenceInfo.Periodicity = diaryItem.RecurringWeeklyEveryNWeeks;
                // The first chosen day replaces whatever WeekDays held, and later days are ORed
                // in. For example, Monday, Wednesday and Friday give Monday|Wednesday|Friday.
                bool anySet = false;
                if (diaryItem.RecurringWeeklyMondays)
                {
                    if (anySet)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Monday | appointment.RecurrenceInfo.WeekDays;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Monday;
                    }
                    anySet = true;
                }
                if (diaryItem.RecurringWeeklyTuesdays)
                {
                    if (anySet)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Tuesday | appointment.RecurrenceInfo.WeekDays;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Tuesday;
                    }
                    anySet = true;
                }
                if (diaryItem.RecurringWeeklyWednesdays)
                {
                    if (anySet)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Wednesday | appointment.RecurrenceInfo.WeekDays;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Wednesday;
                    }
                    anySet = true;
                }
                if (diaryItem.RecurringWeeklyThursdays)
                {
                    if (anySet)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Thursday | appointment.RecurrenceInfo.WeekDays;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Thursday;
                    }
                    anySet = true;
                }
                if (diaryItem.RecurringWeeklyFridays)
                {
                    if (anySet)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Friday | appointment.RecurrenceInfo.WeekDays;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Friday;
                    }
                    anySet = true;
                }
                if (diaryItem.RecurringWeeklySaturdays)
                {
                    if (anySet)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Saturday | appointment.RecurrenceInfo.WeekDays;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Saturday;
                    }
                    anySet = true;
                }
                if (diaryItem.RecurringWeeklySundays)
                {
                    if (anySet)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Sunday | appointment.RecurrenceInfo.WeekDays;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Sunday;
                    }
                    anySet = true;
                }
                // With no day chosen, the weekly pattern falls back to every day rather than
                // having no days.
                if (anySet == false)
                {
                    appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.EveryDay;
                }
            }
            else if (diaryItem.RecurringType == TRecurringItem.eRecurringType.Monthly)
            {
                // Monthly patterns are either by day number (for example the 15th) or by position
                // (for example the second Tuesday).
                appointment.RecurrenceInfo.Type = RecurrenceType.Monthly;
                // Setting WeekOfMonth to None makes DevExpress use DayNumber. Days past a month's
                // length are described in UserRecurrenceInfo.
                if (diaryItem.RecurringMonthlyByDayNo == true)
                {
                    appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.None;
                    appointment.RecurrenceInfo.DayNumber = diaryItem.RecurringMonthlyByDayNoDayNo;
                    appointment.RecurrenceInfo.Periodicity = diaryItem.RecurringMonthlyByDayNoEveryNMonths;
                }
                else
                {
                    // The by-position form has its own interval field,
                    // RecurringMonthlyByDayNMonths, separate from the by-day-number interval.
                    appointment.RecurrenceInfo.Periodicity = diaryItem.RecurringMonthlyByDayNMonths;
                    // Null reads as First. Other unrecognised text matches no branch and leaves
                    // WeekOfMonth as it was.
                    if (diaryItem.RecurringMonthlyByDayOccurrence == null)
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.First;
                    }
                    else if (diaryItem.RecurringMonthlyByDayOccurrence.ToLower() == "first")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.First;
                    }
                    else if (diaryItem.RecurringMonthlyByDayOccurrence.ToLower() == "second")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.Second;
                    }
                    else if (diaryItem.RecurringMonthlyByDayOccurrence.ToLower() == "third")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.Third;
                    }
                    else if (diaryItem.RecurringMonthlyByDayOccurrence.ToLower() == "fourth")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.Fourth;
                    }
                    else if (diaryItem.RecurringMonthlyByDayOccurrence.ToLower() == "last")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.Last;
                    }

                    // The day name picks the weekday mask. "day" and null mean any day, and
                    // "weekend day" is accepted with or without the space.
                    if (diaryItem.RecurringMonthlyByDayDayName == null)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.EveryDay;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "day")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.EveryDay;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "weekday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.WorkDays;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower().Replace(" ", "") == "weekendday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.WeekendDays;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "monday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Monday;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "tuesday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Tuesday;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "wednesday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Wednesday;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "thursday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Thursday;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "friday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Friday;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "saturday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Saturday;
                    }
                    else if (diaryItem.RecurringMonthlyByDayDayName.ToLower() == "sunday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Sunday;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.EveryDay;
                    }
                }
            }
            else if (diaryItem.RecurringType == TRecurringItem.eRecurringType.Yearly)
            {
                // Yearly periodicity comes from RecurringYearlyEveryNYears and is raised to at
                // least 1 further down.
                appointment.RecurrenceInfo.Type = RecurrenceType.Yearly;
                appointment.RecurrenceInfo.Periodicity = diaryItem.RecurringYearlyEveryNYears;
                // By-day-number form: the day and month are given directly, for example the 15th
                // of March.
                if (diaryItem.RecurringYearlyByDayNo == true)
                {
                    appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.None;
                    appointment.RecurrenceInfo.DayNumber = diaryItem.RecurringYearlyByDayNoDayNo;
                    // Null month text means January. Text that is neither a full nor a
                    // three-letter English month name leaves Month as it was.
                    if (diaryItem.RecurringYearlyByDayNoMonthName == null)
                    {
                        appointment.RecurrenceInfo.Month = 1;
                    }
                    else
                    {
                        string temp3 = diaryItem.RecurringYearlyByDayNoMonthName.ToLower();
                        if (temp3 == "jan" || temp3 == "january")
                        {
                            appointment.RecurrenceInfo.Month = 1;
                        }
                        else if (temp3 == "feb" || temp3 == "february")
                        {
                            appointment.RecurrenceInfo.Month = 2;
                        }
                        else if (temp3 == "mar" || temp3 == "march")
                        {
                            appointment.RecurrenceInfo.Month = 3;
                        }
                        else if (temp3 == "apr" || temp3 == "april")
                        {
                            appointment.RecurrenceInfo.Month = 4;
                        }
                        else if (temp3 == "may" || temp3 == "may")
                        {
                            appointment.RecurrenceInfo.Month = 5;
                        }
                        else if (temp3 == "jun" || temp3 == "june")
                        {
                            appointment.RecurrenceInfo.Month = 6;
                        }
                        else if (temp3 == "jul" || temp3 == "july")
                        {
                            appointment.RecurrenceInfo.Month = 7;
                        }
                        else if (temp3 == "aug" || temp3 == "august")
                        {
                            appointment.RecurrenceInfo.Month = 8;
                        }
                        else if (temp3 == "sep" || temp3 == "september")
                        {
                            appointment.RecurrenceInfo.Month = 9;
                        }
                        else if (temp3 == "oct" || temp3 == "october")
                        {
                            appointment.RecurrenceInfo.Month = 10;
                        }
                        else if (temp3 == "nov" || temp3 == "november")
                        {
                            appointment.RecurrenceInfo.Month = 11;
                        }
                        else if (temp3 == "dec" || temp3 == "december")
                        {
                            appointment.RecurrenceInfo.Month = 12;
                        }
                    }
                }
                else
                {
                    // By-position form: the occurrence, day name and month are matched the same
                    // way as in the monthly pattern.
                    if (diaryItem.RecurringYearlyOccurrence == null)
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.First;
                    }
                    else if (diaryItem.RecurringYearlyOccurrence.ToLower() == "first")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.First;
                    }
                    else if (diaryItem.RecurringYearlyOccurrence.ToLower() == "second")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.Second;
                    }
                    else if (diaryItem.RecurringYearlyOccurrence.ToLower() == "third")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.Third;
                    }
                    else if (diaryItem.RecurringYearlyOccurrence.ToLower() == "fourth")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.Fourth;
                    }
                    else if (diaryItem.RecurringYearlyOccurrence.ToLower() == "last")
                    {
                        appointment.RecurrenceInfo.WeekOfMonth = WeekOfMonth.Last;
                    }

                    // Unlike the monthly pattern, both "weekendday" and the version with spaces
                    // removed are tested here. Unrecognised names fall back to EveryDay.
                    if (diaryItem.RecurringYearlyDayName == null)
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.EveryDay;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "day")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.EveryDay;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "weekday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.WorkDays;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "weekendday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.WeekendDays;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower().Replace(" ", "") == "weekendday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.WeekendDays;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "monday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Monday;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "tuesday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Tuesday;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "wednesday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Wednesday;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "thursday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Thursday;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "friday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Friday;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "saturday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Saturday;
                    }
                    else if (diaryItem.RecurringYearlyDayName.ToLower() == "sunday")
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.Sunday;
                    }
                    else
                    {
                        appointment.RecurrenceInfo.WeekDays = DevExpress.XtraScheduler.WeekDays.EveryDay;
                    }

                    // The month for the by-position form is resolved in the same way, from full or
                    // three-letter English names.
                    if (diaryItem.RecurringYearlyMonthName == null)
                    {
                        appointment.RecurrenceInfo.Month = 1;
                    }
                    else
                    {
                        string temp4 = diaryItem.RecurringYearlyMonthName.ToLower();
                        if (temp4 == "jan" || temp4 == "january")
                        {
                            appointment.RecurrenceInfo.Month = 1;
                        }
                        else if (temp4 == "feb" || temp4 == "february")
                        {
                            appointment.RecurrenceInfo.Month = 2;
                        }
                        else if (temp4 == "mar" || temp4 == "march")
                        {
                            appointment.RecurrenceInfo.Month = 3;
                        }
                        else if (temp4 == "apr" || temp4 == "april")
                        {
                            appointment.RecurrenceInfo.Month = 4;
                        }
                        else if (temp4 == "may" || temp4 == "may")
                        {
                            appointment.RecurrenceInfo.Month = 5;
                        }
                        else if (temp4 == "jun" || temp4 == "june")
                        {
                            appointment.RecurrenceInfo.Month = 6;
                        }
                        else if (temp4 == "jul" || temp4 == "july")
                        {
                            appointment.RecurrenceInfo.Month = 7;
                        }
                        else if (temp4 == "aug" || temp4 == "august")
                        {
                            appointment.RecurrenceInfo.Month = 8;
                        }
                        else if (temp4 == "sep" || temp4 == "september")
                        {
                            appointment.RecurrenceInfo.Month = 9;
                        }
                        else if (temp4 == "oct" || temp4 == "october")
                        {
                            appointment.RecurrenceInfo.Month = 10;
                        }
                        else if (temp4 == "nov" || temp4 == "november")
                        {
                            appointment.RecurrenceInfo.Month = 11;
                        }
                        else if (temp4 == "dec" || temp4 == "december")
                        {
                            appointment.RecurrenceInfo.Month = 12;
                        }
                    }
                }
            }

            // Stored intervals of 0 or below, and the WorkDays path that never sets Periodicity,
            // end up with periodicity 1.
            if (appointment.RecurrenceInfo.Periodicity <= 0)
            {
                appointment.RecurrenceInfo.Periodicity = 1;
            }

            // The pattern starts on the range start date. All-day items start at midnight; other
            // items start at RecurringStartTime's hour and minute with seconds dropped, so a range
            // start of day D and a start time of 09:30 give day D at 09:30.
            if(diaryItem.AllDay)
            {
                appointment.RecurrenceInfo.Start = new DateTime(diaryItem.RecurringRangeStart.Year, diaryItem.RecurringRangeStart.Month, diaryItem.RecurringRangeStart.Day, 0, 0, 0);
            }
            else
            appointment.RecurrenceInfo.Start = new DateTime(diaryItem.RecurringRangeStart.Year, diaryItem.RecurringRangeStart.Month, diaryItem.RecurringRangeStart.Day, diaryItem.RecurringStartTime.Hour, diaryItem.RecurringStartTime.Minute, 0);
            // The range type and its end value follow RecurringRangeEndType.
            if (diaryItem.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy)
            {
                appointment.RecurrenceInfo.Range = RecurrenceRange.EndByDate;
                // An end date before the range start makes the range end at its own start, instead
                // of giving DevExpress an end earlier than the start.
                if (diaryItem.RecurringRangeEndBy < diaryItem.RecurringRangeStart)
                {
                    appointment.RecurrenceInfo.End = appointment.RecurrenceInfo.Start;
                }
                else
                {
                    appointment.RecurrenceInfo.End = diaryItem.RecurringRangeEndBy;
                }
            }
            else if (diaryItem.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndAfterOccurences)
            {
                // The occurrence count goes to DevExpress as stored, so a count of 0 or below is
                // passed through without change.
                appointment.RecurrenceInfo.Range = RecurrenceRange.OccurrenceCount;
                appointment.RecurrenceInfo.OccurrenceCount = diaryItem.RecurringRangeEndAfterNOccurrences;
            }
            else
            {
                // Any end type other than EndBy and EndAfterOccurences leaves the range open.
                appointment.RecurrenceInfo.Range = RecurrenceRange.NoEndDate;
            }

            //Create an exception collection
            DateTime? minDate = null;
            // minDate and maxDate cover both the scheduled and the moved times of every
            // non-deleted exception. For example, an occurrence scheduled Tuesday but moved to
            // Thursday widens the span to cover both days, so the occurrence calculation below
            // includes the occurrence being replaced.
            DateTime? maxDate = null;
            foreach (TDiaryException item in diaryItem.Exceptions)
            {
                // Deleted occurrences take no part in the span or in the exception loop below.
                if (item.DeletedOccurrence == false)
                {
                    if (minDate == null)
                    {
                        minDate = item.Start;
                        if (item.ExceptionStart < minDate)
                        {
                            minDate = item.ExceptionStart;
                        }
                        maxDate = item.End;
                        if (item.ExceptionEnd > maxDate)
                        {
                            maxDate = item.ExceptionEnd;
                        }
                    }
                    else
                    {
                        if (item.Start < minDate)
                        {
                            minDate = item.Start;
                        }
                        if (item.ExceptionStart < minDate)
                        {
                            minDate = item.ExceptionStart;
                        }
                        if (item.End > maxDate)
                        {
                            maxDate = item.End;
                        }
                        if (item.ExceptionEnd > maxDate)
                        {
                            maxDate = item.ExceptionEnd;
                        }
                    }
                }
            }

            //Create a hash of occurences from which to pull the correct occurence key or the recurrence count
            DevExpress.XtraScheduler.AppointmentBaseCollection occurences = null;
            // Occurrences are calculated only when at least one non-deleted exception exists, and
            // in that case minDate and maxDate have both been set by the loop above.
            if (diaryItem.Exceptions.FindAll(delegate (TDiaryException o)
            {
                return o.DeletedOccurrence == false;
            }
                ).Count > 0)
            {
                OccurrenceCalculator oc = OccurrenceCalculator.CreateInstance(appointment.RecurrenceInfo);
                // The casts are safe because this block runs only when the span loop set both
                // values.
                DateTime tMin = (DateTime)minDate;
                DateTime tMax = (DateTime)maxDate;
                // Very late exception ends are cut to a fixed cutoff year, which keeps the
                // occurrence calculation over a bounded interval.
                if (tMax.Year > 2050)
                {
                    tMax = new DateTime(2050, 1, 1);
                }
                occurences = oc.CalcOccurrences(new DevExpress.XtraScheduler.TimeInterval(tMin, tMax), appointment);
            }

            // This is the same filtered set that decided whether occurences was computed, so
            // occurences is not null whenever this loop body runs.
            foreach (TDiaryException thisException in diaryItem.Exceptions.FindAll(delegate (TDiaryException o)
            {
                return o.DeletedOccurrence == false;
            }))
            {
                // Each exception is compared with every calculated occurrence, so an exception
                // whose date matches more than one occurrence gets an exception for each of them.
                for (int j = 0; j < occurences.Count; j++)
                {
                    // Exceptions are matched to occurrences by calendar date only, using the
                    // exception's Start. Its ExceptionStart and ExceptionEnd give the new times.
                    if (occurences[j].Start.Date == thisException.Start.Date)
                    {
                        //correct instance of this instance, now create exception
                        try
                        {
                            AppointmentType exceptionType = AppointmentType.ChangedOccurrence;
                            if (thisException.DeletedOccurrence == true)
                            {
                                exceptionType = AppointmentType.DeletedOccurrence;
                            }

                            // The exception is keyed by the occurrence's RecurrenceIndex. Any
                            // error from CreateException is swallowed, so that occurrence stays
                            // unchanged.
                            DevExpress.XtraScheduler.Appointment excp = appointment.CreateException(exceptionType, occurences[j].RecurrenceIndex);
                            excp.Start = thisException.ExceptionStart;
                            excp.End = thisException.ExceptionEnd;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }


        #endregion


        #region " Other Properties "

        /// <summary>
        /// Owner is loaded lazily from _AddedUserID. Owner_CACHE records that the lookup has run,
        /// so a user who cannot be found is cached as null and not looked up again.
        /// </summary>
        public TUser _Owner = null;
        [GarroraCacheFlag]
        public Boolean Owner_CACHE = false;
        /// <summary>
        /// Uses Any read options, so users in any state are loaded.
        /// </summary>
        public TUser Owner
        {
            get
            {
                if (Owner_CACHE == false)
                {
                    try
                    {
                        // When RecordNotFoundException is thrown, _Owner is set to null and the
                        // cache flag is still set after the catch.
                        this._Owner = new TUser(this._AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        this._Owner = null;
                    }
                    Owner_CACHE = true;
                }
                return _Owner;
            }
        }

        /// <summary>
        /// A change check keeps an unchanged value from raising a notification. GetList uses this
        /// flag to hide items from users who are not linked to them.
        /// </summary>
        public Boolean Private
        {
            get
            {
                return _Private;
            }
            set
            {
                if (propertyChangeChecks(this, _Private, value, "Private") == true)
                {
                    _Private = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// Holds the plain-text form that GetPlainText works out from Description and
        /// Description_Formatted. The CACHED flag lets GetPlainText reuse it.
        /// </summary>
        private string _Description_PlainText = null;
        [GarroraCacheFlag]
        private bool Description_PlainText_CACHED = false;

        /// <summary>
        /// Stored in its own column by UpdateSpecific and read back by LoadDataSpecific. The
        /// Description_PlainText setter also overwrites it.
        /// </summary>
        private string _Description_Formatted = null;
        public string Description_Formatted
        {
            get
            {
                return _Description_Formatted;
            }
            set
            {
                if (propertyChangeChecks(this, _Description_Formatted, value, "Description_Formatted") == true)
                {
                    _Description_Formatted = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Saved as the enum name. LoadDataSpecific reads unknown or null text as Free.
        /// </summary>
        private eDiaryStatusType _DiaryStatus;
        public eDiaryStatusType DiaryStatus
        {
            get
            {
                return _DiaryStatus;
            }
            set
            {
                if (propertyChangeChecks(this, _DiaryStatus, value, "DiaryStatus") == true)
                {
                    _DiaryStatus = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Number form of DiaryStatus: 0 Free, 1 Busy, 2 Tentative, 3 OutOfOffice. The getter
        /// returns 0 for any other status, and the setter turns any other number into Free.
        /// </summary>
        public Int32 DiaryStatusID
        {
            get
            {
                if (DiaryStatus == eDiaryStatusType.Free)
                {
                    return 0;
                }
                else if (DiaryStatus == eDiaryStatusType.Busy)
                {
                    return 1;
                }
                else if (DiaryStatus == eDiaryStatusType.Tentative)
                {
                    return 2;
                }
                else if (DiaryStatus == eDiaryStatusType.OutOfOffice)
                {
                    return 3;
                }
                else
                {
                    return 0;
                }
            }
            set
            {
                // The setter writes _DiaryStatus directly, so the DiaryStatus setter's
                // notification is not raised; only this property's notification is.
                if (propertyChangeChecks(this, _DiaryStatus, value, "DiaryStatusID") == true)
                {
                    if (value == 0)
                    {
                        _DiaryStatus = eDiaryStatusType.Free;
                    }
                    else if (value == 1)
                    {
                        _DiaryStatus = eDiaryStatusType.Busy;
                    }
                    else if (value == 2)
                    {
                        _DiaryStatus = eDiaryStatusType.Tentative;
                    }
                    else if (value == 3)
                    {
                        _DiaryStatus = eDiaryStatusType.OutOfOffice;
                    }
                    else
                    {
                        _DiaryStatus = eDiaryStatusType.Free;
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Importance as a number: 0 high, 1 normal, 2 low. The getter lets HighImportance win when
        /// both flags are set.
        /// </summary>
        public Int32 Importance
        {
            get
            {
                if (HighImportance == true)
                {
                    return 0;
                }
                else if (LowImportance == true)
                {
                    return 2;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                // Values other than 0, 1 and 2 leave both flags as they were, but
                // afterPropertyChanged is still called.
                if (propertyChangeChecks(this, -1, value, "Importance") == true)
                {
                    if (value == 0)
                    {
                        _HighImportance = true;
                        _LowImportance = false;
                    }
                    else if (value == 1)
                    {
                        _HighImportance = false;
                        _LowImportance = false;
                    }
                    else if (value == 2)
                    {
                        _HighImportance = false;
                        _LowImportance = true;
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The same as Importance on the reversed scale: 2 high, 1 normal, 0 low. For example,
        /// Importance 0 and ImportanceOutlook 2 both mean high.
        /// </summary>
        public Int32 ImportanceOutlook
        {
            get
            {
                if (HighImportance == true)
                {
                    return 2;
                }
                else if (LowImportance == true)
                {
                    return 0;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                if (propertyChangeChecks(this, -1, value, "ImportanceOutlook") == true)
                {
                    if (value == 2)
                    {
                        _HighImportance = true;
                        _LowImportance = false;
                    }
                    else if (value == 1)
                    {
                        _HighImportance = false;
                        _LowImportance = false;
                    }
                    else if (value == 0)
                    {
                        _HighImportance = false;
                        _LowImportance = true;
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// High and low importance cannot both be set. Turning one on clears the other through its
        /// setter, which raises that property's own notification.
        /// </summary>
        public Boolean HighImportance
        {
            get
            {
                return _HighImportance;
            }
            set
            {
                if (propertyChangeChecks(this, _HighImportance, value, "HighImportance") == true)
                {
                    _HighImportance = value;
                    // Clearing LowImportance with false does not reach the setter branch that
                    // touches HighImportance, so the two setters do not call each other in a loop.
                    if (value == true && LowImportance == true)
                    {
                        LowImportance = false;
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The counterpart of HighImportance: setting true clears HighImportance through its
        /// setter.
        /// </summary>
        public Boolean LowImportance
        {
            get
            {
                return _LowImportance;
            }
            set
            {
                if (propertyChangeChecks(this, _LowImportance, value, "LowImportance") == true)
                {
                    _LowImportance = value;
                    if (value == true && HighImportance == true)
                    {
                        HighImportance = false;
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The ObjectTree attributes list this property under the given caption and format string
        /// for the purposes named in the flags. The DatabaseFieldName attribute names its column.
        /// </summary>
        [Garrora.Attributes.ObjectTree("Subject", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DatabaseFieldName("Subject")]
        public string Subject
        {
            get
            {
                return _Subject;
            }
            set
            {
                if (propertyChangeChecks(this, _Subject, value, "Subject") == true)
                {
                    _Subject = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [Garrora.Attributes.ObjectTree("Location", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DatabaseFieldName("Location")]
        public string Location
        {
            get
            {
                return _Location;
            }
            set
            {
                if (propertyChangeChecks(this, _Location, value, "Location") == true)
                {
                    _Location = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A rejected change raises OnDescriptionSetFailed. An accepted null value is dropped
        /// without storing it or raising a notification.
        /// </summary>
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value, "Description") == true)
                {
                    // Null is never stored through this setter, so a description can only be
                    // cleared by setting an empty string.
                    if (value != null)
                    {
                        _Description = value;
                        afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    // The handler field is checked before the call, so the event fires only when a
                    // subscriber is attached.
                    if (this._OnDescriptionSetFailed != null)
                    {
                        this._OnDescriptionSetFailed(this, new EventArgs());
                    }
                }
            }
        }

        /// <summary>
        /// The getter works out plain text from Description and Description_Formatted and caches
        /// it. The setter stores the given text as both Description and Description_Formatted.
        /// </summary>
        [Garrora.Attributes.ObjectTree("Description", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Description (Plain Text)")]
        public String Description_PlainText
        {
            get
            {
                // The backing field and cache flag are passed by ref, so GetPlainText can fill the
                // cache and mark it valid in one call.
                return GetPlainText(Description, this.Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED);
            }
            set
            {
                // The change check compares against _Description, since that field is what the
                // setter overwrites.
                if (propertyChangeChecks(this, this._Description, value, "Description_PlainText") == true)
                {
                    _Description = value;
                    _Description_Formatted = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Start is also the base of the stored reminder time, so changing it sets
        /// TriggerReminderCalc.
        /// </summary>
        [Garrora.Attributes.ObjectTree("Start", "g", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraDemoDate]
        public DateTime Start
        {
            get
            {
                return _Start;
            }
            set
            {
                if (propertyChangeChecks(this, _Start, value, "Start") == true)
                {
                    _Start = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    // A changed start moves the reminder time, so reminders are recalculated on
                    // the next save.
                    this.TriggerReminderCalc = true;
                }
            }
        }


        /// <summary>
        /// Setting StartDate moves the item to another day and keeps its start time and length. For
        /// example, 09:00 to 10:30 moved to day D becomes 09:00 to 10:30 on day D.
        /// </summary>
        [Garrora.Attributes.ObjectTree("Start Date", "d", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime StartDate
        {
            get
            {
                return this.Start.Date;
            }
            set
            {
                // Seconds and milliseconds are set to zero, so a start at 09:00:45 becomes
                // 09:00:00 on the new day.
                DateTime temp = new DateTime(value.Year, value.Month, value.Day, this.Start.Hour, this.Start.Minute, 0, 0);
                TimeSpan duration = this.End - this.Start;
                // A negative length, with End before Start, is made positive so End never ends up
                // before the new Start.
                if (duration.Ticks < 0)
                {
                    duration = -duration;
                }
                this.Start = temp;
                // End is written to the field directly, so no End change check or End notification
                // happens.
                _End = temp + duration;
                afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                this.TriggerReminderCalc = true;
            }
        }

        [Garrora.Attributes.ObjectTree("End", "g", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraDemoDate]
        public DateTime End
        {
            get
            {
                return _End;
            }
            set
            {
                if (propertyChangeChecks(this, _End, value, "End") == true)
                {
                    _End = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Setting EndDate keeps the end time and changes only the day. A new end before Start is
        /// ignored, but afterPropertyChanged still runs.
        /// </summary>
        [Garrora.Attributes.ObjectTree("End Date", "d", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime EndDate
        {
            get
            {
                return this.End.Date;
            }
            set
            {
                DateTime temp = new DateTime(value.Year, value.Month, value.Day, this.End.Hour, this.End.Minute, 0, 0);
                // The new end is applied only if it is at or after Start. For example, setting
                // EndDate to a day before Start leaves End unchanged.
                if (temp >= this.Start)
                {
                    this.End = temp;
                }
                afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Moves the start time within the same day and moves End by the same amount. For example,
        /// 09:00 to 10:30 with StartTime set to 14:00 becomes 14:00 to 15:30.
        /// </summary>
        [Garrora.Attributes.ObjectTree("Start Time", "HH:mm", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TimeSpan StartTime
        {
            get
            {
                return new TimeSpan(this.Start.Hour, this.Start.Minute, this.Start.Second);
            }
            set
            {
                TimeSpan duration = this.End - this.Start;
                // Seconds are dropped, and the length is measured before Start changes so End can
                // be placed after it.
                this.Start = new DateTime(this.Start.Year, this.Start.Month, this.Start.Day, value.Hours, value.Minutes, 0, 0);
                this.End = this.Start + duration;
                afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                this.TriggerReminderCalc = true;
            }
        }

        /// <summary>
        /// Changes the end time on End's own day. If End then falls before Start, Start is moved
        /// back to keep the previous length.
        /// </summary>
        [Garrora.Attributes.ObjectTree("End Time", "HH:mm", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TimeSpan EndTime
        {
            get
            {
                return new TimeSpan(this.End.Hour, this.End.Minute, this.End.Second);
            }
            set
            {
                TimeSpan duration = this.End - this.Start;
                this.End = new DateTime(this.End.Year, this.End.Month, this.End.Day, value.Hours, value.Minutes, 0, 0);
                // Example: 09:00 to 10:30 (90 minutes), EndTime set to 08:00. End 08:00 is before
                // Start, so Start becomes 06:30.
                if (this.End < this.Start)
                {
                    this.Start = this.End - duration;
                }
                afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
            }
        }

        /// <summary>
        /// Changes how UpdateSpecific stores Start, End and the reminder time (midnight to
        /// 23:59:59), so reminders are recalculated.
        /// </summary>
        [Garrora.Attributes.ObjectTree("All day", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public Boolean AllDay
        {
            get
            {
                return _AllDay;
            }
            set
            {
                if (propertyChangeChecks(this, _AllDay, value, "AllDay") == true)
                {
                    _AllDay = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// When this is false, UpdateSpecific dismisses the item's undismissed reminders after the
        /// next save.
        /// </summary>
        public Boolean EnableReminders
        {
            get
            {
                return _EnableReminders;
            }
            set
            {
                if (propertyChangeChecks(this, _EnableReminders, value, "EnableReminders") == true)
                {
                    _EnableReminders = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Saved to its own column. Unlike the string form below, this setter does not set
        /// TriggerReminderCalc.
        /// </summary>
        public Boolean RemindAllUsers
        {
            get
            {
                return _RemindAllUsers;
            }
            set
            {
                if (propertyChangeChecks(this, _RemindAllUsers, value, "RemindAllUsers") == true)
                {
                    _RemindAllUsers = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// "Y"/"N" form of RemindAllUsers. Writing "y" in any case gives true, any other text gives
        /// false, and null throws NullReferenceException from ToLower.
        /// </summary>
        public String RemindAllUsersString
        {
            get
            {
                if (_RemindAllUsers == true)
                {
                    return "Y";
                }
                else
                {
                    return "N";
                }
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringStartTime, value, "RemindAllUsersString") == true)
                {
                    // Text is compared case-insensitively, so "Y" and "y" both turn the flag on.
                    if (value.ToLower() == "y")
                    {
                        _RemindAllUsers = true;
                    }
                    else
                    {
                        _RemindAllUsers = false;
                    }
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        private List<TUserObjectInterestLink> _UserObjectInterestLinks = null;
        [GarroraCacheFlag]
        public Boolean UserObjectInterestLinks_CACHED = false;
        /// <summary>
        /// Loaded once per object for this ID and table. UpdateSpecific saves changes in this list,
        /// and GetList and ExportToMSGraph read it to decide visibility and export.
        /// </summary>
        public List<TUserObjectInterestLink> UserObjectInterestLinks
        {
            get
            {
                if (UserObjectInterestLinks_CACHED == false)
                {
                    // The item itself is passed, so the loaded links can refer back to their
                    // owner.
                    _UserObjectInterestLinks = TUserObjectInterestLink.GetList(this.ID, TDiary.DatabaseTableName, this);
                    UserObjectInterestLinks_CACHED = true;
                }
                return _UserObjectInterestLinks;
            }
        }


        /// <summary>
        /// Lead time in minutes before Start. UpdateSpecific turns it into an absolute
        /// ReminderStart column value.
        /// </summary>
        public Int32 ReminderStart
        {
            get
            {
                return _ReminderStart;
            }
            set
            {
                if (propertyChangeChecks(this, _ReminderStart, value, "ReminderStart") == true)
                {
                    _ReminderStart = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Works out the reminder time from Start each time it is read. For example, Start 10:00
        /// and ReminderStart 15 give 09:45. All-day items are stored with a reminder based on
        /// midnight instead (see UpdateSpecific).
        /// </summary>
        public DateTime? ReminderStartDateTime
        {
            get
            {
                return this.Start.AddMinutes(-1 * ReminderStart);
            }
        }

        /// <summary>
        /// Switching recurrence on copies the current start day into the range start. Switching it
        /// off moves the single item to the range start day and keeps its times.
        /// </summary>
        public Boolean Recurring
        {
            get
            {
                return _Recurring;
            }
            set
            {
                if (propertyChangeChecks(this, _Recurring, value, "Recurring") == true)
                {
                    _Recurring = value;

                    if (value == true)
                    {
                        // This goes through the RecurringRangeStart setter, which also reconciles
                        // the range end for the current end type.
                        this.RecurringRangeStart = this.StartDate;
                    }
                    else
                    {
                        // StartDate keeps the time and length of the item. EndDate is then pushed
                        // forward if the end day is now earlier than the start day.
                        this.StartDate = this.RecurringRangeStart.Date;
                        if (this.StartDate > this.EndDate)
                        {
                            this.EndDate = this.StartDate;
                        }
                    }
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Writes the count without the setter, so the end date is not recalculated here.
        /// UpdateSpecific recalculates it at save time when the end type is EndAfterOccurences.
        /// </summary>
        public void SetRecurringEndAfterNOccurrences(int occurrences)
        {
            this.SomethingChanged = true;
            _RecurringRangeEndAfterNOccurrences = occurrences;
        }


        /// <summary>
        /// Unlike its neighbours, this uses the property setter, so range-end reconciliation and
        /// TriggerReminderCalc also run.
        /// </summary>
        public void SetRecurringRangeStart(DateTime recurringRangeStart)
        {
            this.SomethingChanged = true;
            this.RecurringRangeStart = recurringRangeStart;
        }

        /// <summary>
        /// Writes the end date without the setter, so it is not clamped and occurrences are not
        /// recounted until UpdateSpecific does so for the EndBy type.
        /// </summary>
        public void SetRecurringRangeEndBy(DateTime endBy)
        {
            this.SomethingChanged = true;
            _RecurringRangeEndBy = endBy;
        }

        /// <summary>
        /// Both times are stored exactly as given, without the MinDate normalising that the
        /// RecurringStartTime setter applies.
        /// </summary>
        public void SetRecurringStartEndTimes(DateTime startTime, DateTime endTime)
        {
            this.SomethingChanged = true;
            _RecurringStartTime = startTime;
            _RecurringEndTime = endTime;
        }

        /// <summary>
        /// Only the hour and minute are kept, placed on the database's minimum date, and the end
        /// time is moved to keep the same length. For example, 09:00 to 10:00 with 14:30 set
        /// becomes 14:30 to 15:30.
        /// </summary>
        public DateTime RecurringStartTime
        {
            get
            {
                return _RecurringStartTime;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringStartTime, value, "RecurringStartTime") == true)
                {
                    TimeSpan duration = this.RecurringDuration;
                    // The time is rebuilt on MinDate so that only the time of day matters when
                    // start and end are compared or subtracted.
                    DateTime temp = TContext.Current.DbConfig.CurrDb.MinDate();
                    temp = temp.AddHours(value.Hour);
                    temp = temp.AddMinutes(value.Minute);
                    _RecurringStartTime = temp;
                    // The duration read before the change keeps the occurrence length the same
                    // when the start moves.
                    _RecurringEndTime = this.RecurringStartTime + duration;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// The length of each occurrence. The setter rebuilds the end time from the start's hour
        /// and minute plus the given ticks.
        /// </summary>
        public TimeSpan RecurringDuration
        {
            get
            {
                return this.RecurringEndTime - this.RecurringStartTime;
            }
            set
            {
                if (propertyChangeChecks(this, null, value, "RecurringDuration") == true)
                {
                    // The end is built from MinDate plus the start's hour and minute plus the
                    // duration. For example, start 09:15 with 45 minutes gives an end of 10:00 on
                    // MinDate.
                    DateTime temp = TContext.Current.DbConfig.CurrDb.MinDate();
                    temp = temp.AddHours(this.RecurringStartTime.Hour);
                    temp = temp.AddMinutes(this.RecurringStartTime.Minute);
                    temp = temp.AddTicks(value.Ticks);
                    _RecurringEndTime = temp;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// The end time is stored as given, with no normalising. If it falls before the start, the
        /// start is moved back to keep the previous length and then held at or after MinDate.
        /// </summary>
        public DateTime RecurringEndTime
        {
            get
            {
                return _RecurringEndTime;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringEndTime, value, "RecurringEndTime") == true)
                {
                    TimeSpan duration = this.RecurringDuration;
                    DateTime temp = value;
                    _RecurringEndTime = temp;
                    // Example: start 09:00, end 10:00, new end 08:30. The start becomes 07:30 so
                    // the occurrence still lasts an hour.
                    if (_RecurringEndTime < _RecurringStartTime)
                    {
                        _RecurringStartTime = _RecurringEndTime - duration;
                    }
                    // Holding the start at MinDate stops it from being moved before the earliest
                    // date the database stores.
                    if (_RecurringStartTime < TContext.Current.DbConfig.CurrDb.MinDate())
                    {
                        _RecurringStartTime = TContext.Current.DbConfig.CurrDb.MinDate();
                    }
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// The repeat interval in days for daily patterns. AssignReccurrenceInfo raises values of 0
        /// or below to 1.
        /// </summary>
        public int RecurringDailyEveryNDays
        {
            get
            {
                return _RecurringDailyEveryNDays;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringDailyEveryNDays, value, "RecurringDailyEveryNDays") == true)
                {
                    _RecurringDailyEveryNDays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// When set, daily patterns ignore the day interval and repeat on working days.
        /// </summary>
        public Boolean RecurringDailyEveryWeekDay
        {
            get
            {
                return _RecurringDailyEveryWeekDay;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringDailyEveryWeekDay, value, "RecurringDailyEveryWeekDay") == true)
                {
                    _RecurringDailyEveryWeekDay = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// "Y"/"N" form of RecurringDailyEveryWeekDay. Any text other than "y" in any case clears
        /// the flag, and null throws from ToLower.
        /// </summary>
        public String RecurringDailyEveryWeekDayString
        {
            get
            {
                if (_RecurringDailyEveryWeekDay == true)
                {
                    return "Y";
                }
                else
                {
                    return "N";
                }
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringDailyEveryWeekDay, value, "RecurringDailyEveryWeekDayString") == true)
                {
                    if (value.ToLower() == "y")
                    {
                        _RecurringDailyEveryWeekDay = true;
                    }
                    else
                    {
                        _RecurringDailyEveryWeekDay = false;
                    }
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// The weekly interval; AssignReccurrenceInfo raises values of 0 or below to 1.
        /// </summary>
        public int RecurringWeeklyEveryNWeeks
        {
            get
            {
                return _RecurringWeeklyEveryNWeeks;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringWeeklyEveryNWeeks, value, "RecurringWeeklyEveryNWeeks") == true)
                {
                    _RecurringWeeklyEveryNWeeks = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Each weekday flag adds that day to the weekly pattern. If none are set,
        /// AssignReccurrenceInfo uses every day.
        /// </summary>
        public Boolean RecurringWeeklyMondays
        {
            get
            {
                return _RecurringWeeklyMondays;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringWeeklyMondays, value, "RecurringWeeklyMondays") == true)
                {
                    _RecurringWeeklyMondays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Boolean RecurringWeeklyTuesdays
        {
            get
            {
                return _RecurringWeeklyTuesdays;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringWeeklyTuesdays, value, "RecurringWeeklyTuesdays") == true)
                {
                    _RecurringWeeklyTuesdays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Boolean RecurringWeeklyWednesdays
        {
            get
            {
                return _RecurringWeeklyWednesdays;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringWeeklyWednesdays, value, "RecurringWeeklyWednesdays") == true)
                {
                    _RecurringWeeklyWednesdays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Boolean RecurringWeeklyThursdays
        {
            get
            {
                return _RecurringWeeklyThursdays;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringWeeklyThursdays, value, "RecurringWeeklyThursdays") == true)
                {
                    _RecurringWeeklyThursdays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Boolean RecurringWeeklyFridays
        {
            get
            {
                return _RecurringWeeklyFridays;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringWeeklyFridays, value, "RecurringWeeklyFridays") == true)
                {
                    _RecurringWeeklyFridays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Boolean RecurringWeeklySaturdays
        {
            get
            {
                return _RecurringWeeklySaturdays;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringWeeklySaturdays, value, "RecurringWeeklySaturdays") == true)
                {
                    _RecurringWeeklySaturdays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Boolean RecurringWeeklySundays
        {
            get
            {
                return _RecurringWeeklySundays;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringWeeklySundays, value, "RecurringWeeklySundays") == true)
                {
                    _RecurringWeeklySundays = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Chooses between the monthly by-day-number form and the by-position form.
        /// </summary>
        public Boolean RecurringMonthlyByDayNo
        {
            get
            {
                return _RecurringMonthlyByDayNo;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringMonthlyByDayNo, value, "RecurringMonthlyByDayNo") == true)
                {
                    _RecurringMonthlyByDayNo = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// "Y"/"N" form of RecurringMonthlyByDayNo, matched case-insensitively.
        /// </summary>
        public String RecurringMonthlyByDayNoString
        {
            get
            {
                if (_RecurringMonthlyByDayNo == true)
                {
                    return "Y";
                }
                else
                {
                    return "N";
                }
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringMonthlyByDayNo, value, "RecurringMonthlyByDayNoString") == true)
                {
                    if (value.ToLower() == "y")
                    {
                        _RecurringMonthlyByDayNo = true;
                    }
                    else
                    {
                        _RecurringMonthlyByDayNo = false;
                    }
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Day of the month for monthly by-day-number patterns. Values above 28 make
        /// UserRecurrenceInfo return its short-month note.
        /// </summary>
        public Int32 RecurringMonthlyByDayNoDayNo
        {
            get
            {
                return _RecurringMonthlyByDayNoDayNo;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringMonthlyByDayNoDayNo, value, "RecurringMonthlyByDayNoDayNo") == true)
                {
                    _RecurringMonthlyByDayNoDayNo = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Int32 RecurringMonthlyByDayNoEveryNMonths
        {
            get
            {
                return _RecurringMonthlyByDayNoEveryNMonths;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringMonthlyByDayNoEveryNMonths, value, "RecurringMonthlyByDayNoEveryNMonths") == true)
                {
                    _RecurringMonthlyByDayNoEveryNMonths = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Position text such as "first" or "last", read by AssignReccurrenceInfo for monthly
        /// by-position patterns.
        /// </summary>
        [DatabaseFieldName("RecurringMonthlyByDayOccurrence")]
        public string RecurringMonthlyByDayOccurrence
        {
            get
            {
                return _RecurringMonthlyByDayOccurrence;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringMonthlyByDayOccurrence, value, "RecurringMonthlyByDayOccurrence") == true)
                {
                    _RecurringMonthlyByDayOccurrence = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        [DatabaseFieldName("RecurringMonthlyByDayDayName")]
        public string RecurringMonthlyByDayDayName
        {
            get
            {
                return _RecurringMonthlyByDayDayName;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringMonthlyByDayDayName, value, "RecurringMonthlyByDayDayName") == true)
                {
                    _RecurringMonthlyByDayDayName = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// The monthly interval for the by-position form only. The by-day-number form uses
        /// RecurringMonthlyByDayNoEveryNMonths.
        /// </summary>
        public Int32 RecurringMonthlyByDayNMonths
        {
            get
            {
                return _RecurringMonthlyByDayNMonths;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringMonthlyByDayNMonths, value, "RecurringMonthlyByDayNMonths") == true)
                {
                    _RecurringMonthlyByDayNMonths = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// The yearly interval, shared by both yearly forms.
        /// </summary>
        public Int32 RecurringYearlyEveryNYears
        {
            get
            {
                return _RecurringYearlyEveryNYears;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringYearlyEveryNYears, value, "RecurringYearlyEveryNYears") == true)
                {
                    _RecurringYearlyEveryNYears = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Boolean RecurringYearlyByDayNo
        {
            get
            {
                return _RecurringYearlyByDayNo;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringYearlyByDayNo, value, "RecurringYearlyByDayNo") == true)
                {
                    _RecurringYearlyByDayNo = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// "Y"/"N" form of RecurringYearlyByDayNo, matched case-insensitively.
        /// </summary>
        public String RecurringYearlyByDayNoString
        {
            get
            {
                if (_RecurringYearlyByDayNo == true)
                {
                    return "Y";
                }
                else
                {
                    return "N";
                }
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringYearlyByDayNo, value, "RecurringYearlyByDayNoString") == true)
                {
                    if (value.ToLower() == "y")
                    {
                        _RecurringYearlyByDayNo = true;
                    }
                    else
                    {
                        _RecurringYearlyByDayNo = false;
                    }
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Month name for the yearly by-day-number form, matched against full or three-letter
        /// English names.
        /// </summary>
        [DatabaseFieldName("RecurringYearlyByDayNoMonthName")]
        public string RecurringYearlyByDayNoMonthName
        {
            get
            {
                return _RecurringYearlyByDayNoMonthName;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringYearlyByDayNoMonthName, value, "RecurringYearlyByDayNoMonthName") == true)
                {
                    _RecurringYearlyByDayNoMonthName = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        public Int32 RecurringYearlyByDayNoDayNo
        {
            get
            {
                return _RecurringYearlyByDayNoDayNo;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringYearlyByDayNoDayNo, value, "RecurringYearlyByDayNoDayNo") == true)
                {
                    _RecurringYearlyByDayNoDayNo = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Position text for the yearly by-position form, handled the same way as the monthly
        /// occurrence text.
        /// </summary>
        [DatabaseFieldName("RecurringYearlyOccurrence")]
        public string RecurringYearlyOccurrence
        {
            get
            {
                return _RecurringYearlyOccurrence;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringYearlyOccurrence, value, "RecurringYearlyOccurrence") == true)
                {
                    _RecurringYearlyOccurrence = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        [DatabaseFieldName("RecurringYearlyDayName")]
        public string RecurringYearlyDayName
        {
            get
            {
                return _RecurringYearlyDayName;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringYearlyDayName, value, "RecurringYearlyDayName") == true)
                {
                    _RecurringYearlyDayName = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        [DatabaseFieldName("RecurringYearlyMonthName")]
        public string RecurringYearlyMonthName
        {
            get
            {
                return _RecurringYearlyMonthName;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringYearlyMonthName, value, "RecurringYearlyMonthName") == true)
                {
                    _RecurringYearlyMonthName = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Sets both range bounds directly, with no setter logic or recounting. An end before the
        /// start is replaced by the start.
        /// </summary>
        public void SetRangeDates(DateTime Start, DateTime End)
        {
            this.SomethingChanged = true;
            _RecurringRangeStart = Start;
            if (End < Start)
            {
                _RecurringRangeEndBy = Start;
            }
            else
            {
                _RecurringRangeEndBy = End;
            }
        }

        /// <summary>
        /// Sets Start and End directly, with no change checks or reminder flag. An end before the
        /// start is replaced by the start, giving a zero-length item.
        /// </summary>
        public void SetDates(DateTime StartDate, DateTime EndDate)
        {
            this.SomethingChanged = true;
            _Start = StartDate;
            if (EndDate < StartDate)
            {
                _End = StartDate;
            }
            else
            {
                _End = EndDate;
            }
        }

        /// <summary>
        /// A new start after the current end date moves the end forward by the previous span. The
        /// range end is then reconciled for the current end type.
        /// </summary>
        public DateTime RecurringRangeStart
        {
            get
            {
                return _RecurringRangeStart;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringRangeStart, value, "RecurringRangeStart") == true)
                {
                    // Example: start day 1 and end day 10 give a span of 9 days. Setting the start
                    // to day 15 moves the end to day 24.
                    TimeSpan duration = _RecurringRangeEndBy - _RecurringRangeStart;
                    if (value > _RecurringRangeEndBy)
                    {
                        _RecurringRangeStart = value;
                        _RecurringRangeEndBy = _RecurringRangeStart + duration;
                    }
                    else
                    {
                        _RecurringRangeStart = value;
                    }
                    // NoEndDate only keeps EndBy at or after the new start, through its setter.
                    // EndBy recounts occurrences. The count-based type works out a new end date.
                    if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.NoEndDate)
                    {
                        if (this.RecurringRangeEndBy < value)
                        {
                            this.RecurringRangeEndBy = value;
                        }
                    }
                    else if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy)
                    {
                        this.RecalcRangeOccurencesFromEndDate();
                    }
                    else
                    {
                        this.RecalcRangeEndDateFromOccurrences();
                    }
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Changing the end type does not recount anything here. UpdateSpecific reconciles the end
        /// fields at save time.
        /// </summary>
        public TRecurringItem.eRecurringRangeType RecurringRangeEndType
        {
            get
            {
                return _RecurringRangeEndType;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringRangeEndType, value, "RecurringRangeEndType") == true)
                {
                    _RecurringRangeEndType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Text form of the end type. The setter matches exact, case-sensitive names, and any other
        /// text becomes NoEndDate.
        /// </summary>
        public string RecurringRangeEndTypeString
        {
            get
            {
                if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.NoEndDate)
                {
                    return "NoEndDate";
                }
                else if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndBy)
                {
                    return "EndBy";
                }
                else if (this.RecurringRangeEndType == TRecurringItem.eRecurringRangeType.EndAfterOccurences)
                {
                    return "EndAfterOccurences";
                }
                else
                {
                    return "NoEndDate";
                }
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringRangeStart, value, "RecurringRangeEndTypeString") == true)
                {
                    // Because the match is case-sensitive, "endby" is not recognised and falls
                    // through to NoEndDate.
                    if (value == "NoEndDate")
                    {
                        _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.NoEndDate;
                    }
                    else if (value == "EndBy")
                    {
                        _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.EndBy;
                    }
                    else if (value == "EndAfterOccurences")
                    {
                        _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.EndAfterOccurences;
                    }
                    else
                    {
                        _RecurringRangeEndType = TRecurringItem.eRecurringRangeType.NoEndDate;
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Changing the type does not set TriggerReminderCalc, unlike the string form below.
        /// </summary>
        public TRecurringItem.eRecurringType RecurringType
        {
            get
            {
                return _RecurringType;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringType, value, "RecurringType") == true)
                {
                    _RecurringType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Text form of RecurringType. The setter matches exact names, and any other text becomes
        /// Daily.
        /// </summary>
        public string RecurringTypeString
        {
            get
            {
                if (_RecurringType == TRecurringItem.eRecurringType.Daily)
                {
                    return "Daily";
                }
                else if (_RecurringType == TRecurringItem.eRecurringType.Weekly)
                {
                    return "Weekly";
                }
                else if (_RecurringType == TRecurringItem.eRecurringType.Monthly)
                {
                    return "Monthly";
                }
                else if (_RecurringType == TRecurringItem.eRecurringType.Yearly)
                {
                    return "Yearly";
                }
                else
                {
                    return "Daily";
                }
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringRangeStart, value, "RecurringTypeString") == true)
                {
                    if (value == "Daily")
                    {
                        _RecurringType = TRecurringItem.eRecurringType.Daily;
                    }
                    else if (value == "Weekly")
                    {
                        _RecurringType = TRecurringItem.eRecurringType.Weekly;
                    }
                    else if (value == "Monthly")
                    {
                        _RecurringType = TRecurringItem.eRecurringType.Monthly;
                    }
                    else if (value == "Yearly")
                    {
                        _RecurringType = TRecurringItem.eRecurringType.Yearly;
                    }
                    else
                    {
                        _RecurringType = TRecurringItem.eRecurringType.Daily;
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Counts the occurrences from the range start up to RecurringRangeEndBy and stores the
        /// count, using DevExpress in OLD mode and ReccurrenceCalculator with an EndBy override in
        /// other modes.
        /// </summary>
        public void RecalcRangeOccurencesFromEndDate()
        {
            if (Garrora.OutlookEx.ReccurrenceCalculator.CalculationMode == Garrora.OutlookEx.ReccurrenceCalculator.eReccurrenceCalculatorRevisionMode.OLD)
            {
                DevExpress.XtraScheduler.Appointment app = StaticAppointmentFactory.CreateAppointment(AppointmentType.Pattern);
                AssignReccurrenceInfo(this, app);
                // The range is forced to EndByDate on this temporary appointment, so the count
                // uses the end date even when the stored end type is another one.
                app.RecurrenceInfo.Range = RecurrenceRange.EndByDate;
                app.RecurrenceInfo.End = _RecurringRangeEndBy;
                OccurrenceCalculator oc = OccurrenceCalculator.CreateInstance(app.RecurrenceInfo);
                // The interval reaches a fixed cutoff year, and the range end stops the
                // occurrences before that.
                DateTime check = new DateTime(2050, 1, 1);
                var occurrences = oc.CalcOccurrences(new TimeInterval(this.RecurringRangeStart, check), app);
                _RecurringRangeEndAfterNOccurrences = occurrences.Count;
            }
            else
            {
                // The override rule makes the calculator apply the EndBy range without changing
                // the item's stored end type.
                Garrora.OutlookEx.ReccurrenceCalculator.OverrideRangeRule rule = new Garrora.OutlookEx.ReccurrenceCalculator.OverrideRangeRule();
                rule.RangeType = TRecurringItem.eRecurringRangeType.EndBy;
                rule.RecurringRangeEndBy = _RecurringRangeEndBy;
                var r = Garrora.OutlookEx.ReccurrenceCalculator.Calculate(this.RecurringRangeStart, new DateTime(2050, 1, 1), Garrora.OutlookEx.ReccurrenceCalculator.eDateInRangeMode.StartDateOnly, this, Garrora.OutlookEx.ReccurrenceCalculator.eDateResolution.Date, rule);
                _RecurringRangeEndAfterNOccurrences = r.Occurences.Count;
            }
        }

        /// <summary>
        /// Works out RecurringRangeEndBy as the end of the last of the stored number of
        /// occurrences, held at a fixed last allowed date. If no occurrences are found, the end
        /// date is left as it was.
        /// </summary>
        public void RecalcRangeEndDateFromOccurrences()
        {
            if (Garrora.OutlookEx.ReccurrenceCalculator.CalculationMode == Garrora.OutlookEx.ReccurrenceCalculator.eReccurrenceCalculatorRevisionMode.OLD)
            {
                DevExpress.XtraScheduler.Appointment app = StaticAppointmentFactory.CreateAppointment(AppointmentType.Pattern);
                AssignReccurrenceInfo(this, app);
                app.RecurrenceInfo.Range = RecurrenceRange.OccurrenceCount;
                app.RecurrenceInfo.OccurrenceCount = _RecurringRangeEndAfterNOccurrences;
                OccurrenceCalculator oc = OccurrenceCalculator.CreateInstance(app.RecurrenceInfo);
                DateTime check = new DateTime(2050, 1, 1);
                AppointmentBaseCollection occurrences = oc.CalcOccurrences(new TimeInterval(this.RecurringRangeStart, check), app);
                // The end of the last occurrence becomes the range end. For example, ten weekly
                // occurrences from day 1 end on day 64 at the occurrence's end time.
                if (occurrences.Count > 0)
                {
                    _RecurringRangeEndBy = occurrences[occurrences.Count - 1].End;
                    // Range ends past this fixed date are pulled back to it.
                    DateTime lastAllowedDate = new DateTime(2049, 12, 31);
                    if (_RecurringRangeEndBy > lastAllowedDate)
                    {
                        _RecurringRangeEndBy = lastAllowedDate;
                    }
                }
            }
            else
            {
                // The same calculation through ReccurrenceCalculator, with a count override rule
                // in place of DevExpress's OccurrenceCount range.
                Garrora.OutlookEx.ReccurrenceCalculator.OverrideRangeRule rule = new Garrora.OutlookEx.ReccurrenceCalculator.OverrideRangeRule();
                rule.RangeType = TRecurringItem.eRecurringRangeType.EndAfterOccurences;
                rule.RecurringRangeEndAfterNOccurrences = _RecurringRangeEndAfterNOccurrences;
                var r = Garrora.OutlookEx.ReccurrenceCalculator.Calculate(this.RecurringRangeStart, new DateTime(2050, 1, 1), Garrora.OutlookEx.ReccurrenceCalculator.eDateInRangeMode.StartDateOnly, this, Garrora.OutlookEx.ReccurrenceCalculator.eDateResolution.Date, rule);
                if (r.Occurences.Count > 0)
                {
                    _RecurringRangeEndBy = r.Occurences[r.Occurences.Count - 1].End;
                    DateTime lastAllowedDate = new DateTime(2049, 12, 31);
                    if (_RecurringRangeEndBy > lastAllowedDate)
                    {
                        _RecurringRangeEndBy = lastAllowedDate;
                    }
                }
            }
        }

        /// <summary>
        /// Moves RecurringRangeStart forward to the first date the pattern actually hits. The
        /// search window is a bit more than one repeat interval, for example 21 days for every 2
        /// weeks. If nothing is found, the start is left as it was.
        /// </summary>
        public void RecalculateStartDateBasedOnFirstOccurrence()
        {
            // One day is the fallback window for a RecurringType outside the four handled below.
            DateTime maxOccurrence = this.RecurringRangeStart.AddDays(1);

            if (this.RecurringType == TRecurringItem.eRecurringType.Daily)
            {
                if (this.RecurringDailyEveryWeekDay)
                {
                    maxOccurrence = this.RecurringRangeStart.AddDays(14);
                }
                else
                {
                    // For example, every 3 days searches 6 days ahead, and a stored interval of 0
                    // gives an empty window with no occurrences.
                    maxOccurrence = this.RecurringRangeStart.AddDays(this.RecurringDailyEveryNDays * 2);
                }
            }
            else if (this.RecurringType == TRecurringItem.eRecurringType.Weekly)
            {
                // Weekly windows cover the interval plus one extra week. Every 2 weeks gives 14 +
                // 7 = 21 days.
                maxOccurrence = this.RecurringRangeStart.AddDays((this.RecurringWeeklyEveryNWeeks * 7) + 7);
            }
            else if (this.RecurringType == TRecurringItem.eRecurringType.Monthly)
            {
                if (this.RecurringMonthlyByDayNo)
                {
                    // Monthly windows cover the interval plus one month. Every month gives a
                    // two-month window.
                    maxOccurrence = this.RecurringRangeStart.AddMonths(this.RecurringMonthlyByDayNoEveryNMonths + 1);
                }
                else
                {
                    maxOccurrence = this.RecurringRangeStart.AddMonths(this.RecurringMonthlyByDayNMonths + 1);
                }
            }
            else if (this.RecurringType == TRecurringItem.eRecurringType.Yearly)
            {
                maxOccurrence = this.RecurringRangeStart.AddYears(this.RecurringYearlyEveryNYears + 1);
            }

            // Either way, the first found occurrence is written through the RecurringRangeStart
            // setter, which then reconciles the range end.
            if (Garrora.OutlookEx.ReccurrenceCalculator.CalculationMode == Garrora.OutlookEx.ReccurrenceCalculator.eReccurrenceCalculatorRevisionMode.OLD)
            {
                DevExpress.XtraScheduler.Appointment app = StaticAppointmentFactory.CreateAppointment(AppointmentType.Pattern);
                // app.Start is set before AssignReccurrenceInfo, which sets the pattern's own
                // start from the range start and the recurring start time.
                app.Start = this.RecurringRangeStart;
                AssignReccurrenceInfo(this, app);
                OccurrenceCalculator oc = OccurrenceCalculator.CreateInstance(app.RecurrenceInfo);
                var occurrences = oc.CalcOccurrences(new TimeInterval(this.RecurringRangeStart, maxOccurrence), app);

                if (occurrences.Count > 0)
                {
                    // Only the date is kept, so the range start does not carry the occurrence's
                    // time of day.
                    this.RecurringRangeStart = occurrences[0].Start.Date;
                }
            }
            else
            {
                var r = Garrora.OutlookEx.ReccurrenceCalculator.Calculate(this.RecurringRangeStart, maxOccurrence, Garrora.OutlookEx.ReccurrenceCalculator.eDateInRangeMode.StartDateOnly, this, Garrora.OutlookEx.ReccurrenceCalculator.eDateResolution.Date);
                if (r.Occurences.Count > 0)
                {
                    this.RecurringRangeStart = r.Occurences[0].Start.Date;
                }
            }
        }


        /// <summary>
        /// Setting a positive count recalculates the end date right away. A count of 0 or below is
        /// stored without recalculating.
        /// </summary>
        public Int32 RecurringRangeEndAfterNOccurrences
        {
            get
            {
                return _RecurringRangeEndAfterNOccurrences;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringRangeEndAfterNOccurrences, value, "RecurringRangeEndAfterNOccurrences") == true)
                {
                    _RecurringRangeEndAfterNOccurrences = value;
                    // For example, a count of 5 on a daily pattern from day 1 sets
                    // RecurringRangeEndBy to the end of the day-5 occurrence.
                    if (value > 0)
                    {
                        this.RecalcRangeEndDateFromOccurrences();
                    }

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// An end before the range start moves the start back to keep the previous span. The end is
        /// held at a fixed upper date, and the occurrence count is then recalculated.
        /// </summary>
        public DateTime RecurringRangeEndBy
        {
            get
            {
                return _RecurringRangeEndBy;
            }
            set
            {
                if (propertyChangeChecks(this, _RecurringRangeEndBy, value, "RecurringRangeEndBy") == true)
                {
                    TimeSpan duration = _RecurringRangeEndBy - _RecurringRangeStart;
                    // Example: start day 10 and end day 20 give a span of 10 days. Setting the end
                    // to day 5 moves the start to day -5 relative to the same count, ten days
                    // before the new end.
                    if (value < _RecurringRangeStart)
                    {
                        _RecurringRangeStart = value - duration;
                        _RecurringRangeEndBy = value;
                    }
                    else
                    {
                        _RecurringRangeEndBy = value;
                    }
                    // End dates past this fixed limit are pulled back to it before occurrences are
                    // counted.
                    if (_RecurringRangeEndBy > new DateTime(2099, 12, 31))
                    {
                        _RecurringRangeEndBy = new DateTime(2099, 12, 31);
                    }
                    // The occurrence count is recalculated for every end type, not only EndBy, so
                    // RecurringRangeEndAfterNOccurrences always matches the new end date after
                    // this setter runs.
                    this.RecalcRangeOccurencesFromEndDate();
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                    this.TriggerReminderCalc = true;
                }
            }
        }

        private List<TOutlookEntry> _OutlookEntryIDs = null;
        [GarroraCacheFlag]
        public Boolean OutlookEntryIDs_CACHED = false;
        /// <summary>
        /// Loaded once per object for this ID and table. UpdateSpecific saves changed entries in
        /// this list and deletes entries removed in memory.
        /// </summary>
        public List<TOutlookEntry> OutlookEntryIDs
        {
            get
            {
                if (OutlookEntryIDs_CACHED == false)
                {
                    _OutlookEntryIDs = TOutlookEntry.GetList(this._ID, TDiary.DatabaseTableName);
                    OutlookEntryIDs_CACHED = true;
                }
                return _OutlookEntryIDs;
            }
        }
        /// <summary>
        /// Adds an unsaved entry to the list and returns it. It reaches the database only through a
        /// later UpdateSpecific, which adds and updates entries whose SomethingChanged is set.
        /// </summary>
        public TOutlookEntry AddOutlookEntryID(string outlookFolderID, string outlookEntryID, int userID)
        {
            TOutlookEntry retItem = new TOutlookEntry();
            retItem.OutlookFolderID = outlookFolderID;
            retItem.OutlookEntryID = outlookEntryID;
            retItem.UserID = userID;
            this.OutlookEntryIDs.Add(retItem);
            return retItem;
        }
        #endregion
        #endregion

    }
}
