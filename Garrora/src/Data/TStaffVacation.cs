/*
 * Holds one staff vacation entry for a contact: date, duration, start and end times, plus a lazily
 * loaded list of linked TOutlookEntry rows. Single records load through the constructor and
 * ReadDatabase. Bulk queries build SQL that the private GetList(string) loop turns into objects
 * through LoadData, optionally copying joined contact names. UpdateSpecific saves the vacation
 * columns, then any loaded Outlook entries against the saved ID, then calls ExportToMSGraph.
 * Delete and DeleteDeep also end with that export, which sends a freshly read copy to each active
 * user whose calendar token allows vacation export.
 */
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.MSGraph;
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Security.Principal;

namespace Garrora.Data
{
    /// <summary>
    /// Besides the MS Graph export, this class implements IHasOutlookEntries through the
    /// OutlookEntryIDs list. Deletion archives the row, as DeleteMethod shows.
    /// </summary>
    public class TStaffVacation : TBase, IHasOutlookEntries, IMSGraphExportable
    {
        /// <summary>
        /// Looked up by type in TConst.ObjectMetadata when the type is initialised. Every query and
        /// the Outlook entry lookup take the table name from DatabaseTableName.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TStaffVacation)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TStaffVacation)].FriendlyName;

        public enum eVacationDuration
        {
            AllDay,
            AM,
            PM
        }

        eVacationDuration _VacationDuration;
        DateTime _VacationDate;
        int _ContactID;

        DateTime _StartTime;
        DateTime _EndTime;
        /// <summary>
        /// Each cached value is paired with a flag marked GarroraCacheFlag, which the base class
        /// can clear to force a reload.
        /// </summary>
        private TContact _Contact;
        [GarroraCacheFlag] public Boolean Contact_CACHED;
        [GarroraCacheFlag] public Boolean OutlookEntryIDs_CACHED;
        /// <summary>
        /// Stays null until OutlookEntryIDs is first read. UpdateSpecific checks this field rather
        /// than the property, so a save never triggers a load.
        /// </summary>
        private List<TOutlookEntry> _OutlookEntryIDs;
        protected override string GetObjectFriendlyName => FriendlyName;
        protected override string GetDatabaseTableName => DatabaseTableName;

        /// <summary>
        /// Defaults to OFF and lives only in memory: neither UpdateSpecific nor LoadDataSpecific
        /// reads or writes it.
        /// </summary>
        private TOutlookSynchroniserItem.eReminderSetting _ReminderSetting = TOutlookSynchroniserItem.eReminderSetting.OFF;
        public TOutlookSynchroniserItem.eReminderSetting ReminderSetting 
        { 
            get => _ReminderSetting; 
            set => _ReminderSetting = value; 
        }

        public eVacationDuration VacationDuration
        {
            get { return _VacationDuration; }
            set
            {
                // The setter passes the old and new value to propertyChangeChecks. Only when that
                // allows the change is the field written and the accessor name,
                // set_VacationDuration, reported to afterPropertyChanged.
                if (propertyChangeChecks(this, this._VacationDuration, value, MethodBase.GetCurrentMethod().Name))
                {
                    _VacationDuration = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// "d" is the short date pattern of the current culture, so no time part is shown.
        /// </summary>
        [ObjectTree("Date", "d",
            ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
            ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime VacationDate
        {
            get { return _VacationDate; }
            set
            {
                if (propertyChangeChecks(this, this._VacationDate, value, MethodBase.GetCurrentMethod().Name))
                {
                    _VacationDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int ContactID
        {
            get { return _ContactID; }
            set
            {
                if (propertyChangeChecks(this, this._ContactID, value, MethodBase.GetCurrentMethod().Name))
                {
                    _ContactID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// HH:mm gives 24-hour time, so an end at half past five in the afternoon shows as 17:30.
        /// </summary>
        [ObjectTree("Start Time", "HH:mm",
            ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
            ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime StartTime
        {
            get { return _StartTime; }
            set
            {
                if (propertyChangeChecks(this, this._StartTime, value, MethodBase.GetCurrentMethod().Name))
                {
                    _StartTime = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [ObjectTree("End Time", "HH:mm",
            ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
            ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime EndTime
        {
            get { return _EndTime; }
            set
            {
                if (propertyChangeChecks(this, this._EndTime, value, MethodBase.GetCurrentMethod().Name))
                {
                    _EndTime = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Computed from VacationDate on each read; no field stores it.
        /// </summary>
        public int VacationYear => VacationDate.Year;

        /// <summary>
        /// Falls back to an empty string when Contact is null. This covers a ContactID of 0 or less
        /// and a contact that could not be read.
        /// </summary>
        [ObjectTree("Name", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ContactName => Contact?.DisplayName ?? string.Empty;

        public TContact Contact
        {
            get
            {
                // Contact_CACHED is set after every attempt, so a contact that could not be found
                // is cached as null and not read again until the flag is cleared. The read uses
                // eReadOptions.Archived, and RecordNotFoundException is swallowed.
                if (!Contact_CACHED)
                {
                    _Contact = null;
                    if (ContactID > 0)
                    {
                        try
                        {
                            if (ContactID > 0)
                            {
                                _Contact = new TContact(ContactID, TBase.eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }

        #region ExportToMSGraph

        [ObjectTree("Duration", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string VacationDurationFormatted
        {
            get
            {
                // Same mapping as for absences: each named duration gets its display text, and any
                // other value gives an empty string.
                if (this.VacationDuration == eVacationDuration.AllDay)
                    return "All Day";
                if (this.VacationDuration == eVacationDuration.AM)
                    return "AM";
                if (this.VacationDuration == eVacationDuration.PM)
                    return "PM";
                return "";
            }
        }

        public List<TOutlookEntry> OutlookEntryIDs
        {
            get
            {
                // Loaded by foreign key, meaning the entries whose foreign ID is this._ID within
                // this table. The returned list is the cached instance itself, so changes made to
                // its entries are what UpdateSpecific later saves.
                if (!OutlookEntryIDs_CACHED)
                {
                    _OutlookEntryIDs = TOutlookEntry.GetList(this._ID, DatabaseTableName);
                    OutlookEntryIDs_CACHED = true;
                }

                return _OutlookEntryIDs;
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// An ID of -1 with eReadOptions.none gives a blank record without any database read. The
        /// GetList loop uses one of these for each row.
        /// </summary>
        public TStaffVacation()
            : this(-1, eReadOptions.none)
        {
        }
        public TStaffVacation(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History is switched off before any read. Only a positive ItemID triggers
            // ReadDatabase.
            _keepHistory = false;
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion

        #region IMSGraphExportable
        /// <summary>
        /// This callback is passed unchanged to each Server.ExportItemToMSGraph call.
        /// </summary>
        public Action<Server.MSGraphExportResult> ExportToMSGraphDone { get; set; }
        public void ExportToMSGraph()
        {
            // Export is skipped for an unsaved record (ID 0 or less), when MS Graph is not
            // configured on a suitable runtime, or when support is denied.
            if (this.ID <= 0 || !Garrora.Settings.MSGraph.IsConfiguredAndDotNet472OrAbove || Settings.System.SupportDenied)
                return;
            try
            {
                // A fresh copy is read with eReadOptions.Archived so that an entry already
                // archived by Delete can still be exported. If the read throws
                // RecordNotFoundException, the outer catch ends the export without an error.
                var vacation = new TStaffVacation(this.ID, eReadOptions.Archived);
                MSGraphManager.Initialize();
                // userIDs collects each user with at least one calendar token whose ExportVacation
                // is set. The Contains check records a user with several such calendars only once,
                // so each user gets a single export call.
                List<int> userIDs = new List<int>();
                foreach (var staffToken in TMSGraphToken.GetList())
                {
                    var userToken = TMSGraphTokenCalendar.GetList(staffToken.UserID);
                    var allowVacationTokens = userToken.FindAll(o => o.ExportVacation);
                    foreach (var userTokenCalendar in allowVacationTokens)
                    {
                        if (!userIDs.Contains(staffToken.UserID))
                            userIDs.Add(staffToken.UserID);
                    }
                }
                if (userIDs.Count > 0)
                {
                    foreach (var userID in userIDs)
                    {
                        TUser user = null;
                        // A user who cannot be read as Active is left null and skipped, and the
                        // loop carries on with the others.
                        try
                        {
                            user = new TUser(userID, eReadOptions.Active);
                        }
                        catch (RecordNotFoundException) { }
                        if (user != null)
                        {
                            // A new Server is created for each user, and the reloaded vacation,
                            // not this instance, is the exported item.
                            var server = new Server();
                            server.ExportItemToMSGraph(user, this.ExportToMSGraphDone, vacation);
                        }
                    }
                }
            }
            catch (RecordNotFoundException) { }
        }
        #endregion

        // GETLIST
        public static List<TStaffVacation> GetList(int contactID)
        {
            // {0} and {1} receive the table name and contactID; the {!dad} token is expanded by
            // Sql.Format.
            string command = Sql.Format("select * from {0} where [ContactID]={1} {!dad}",
                DatabaseTableName, contactID);

            return GetList(command);
        }
        public static List<TStaffVacation> GetList()
        {
            // The 1=1 condition matches every row, so only the {!dad} token limits the result.
            string command = Sql.Format("select * from {0} where 1=1 {!dad}",
                DatabaseTableName);

            return GetList(command);
        }
        public static List<TStaffVacation> GetList(DateTime startDate, DateTime endDate, bool includeLeavers)
        {
            // Both bounds are formatted by the current database configuration and compared
            // inclusively, so entries on either end date are included.
            var formattedStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            var formattedEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            string command;
            // When includeLeavers is true, the vacation table is read alone. When false, an inner
            // join to contacts keeps only rows whose contact has NoLongerEmployed equal to the
            // {false} token. That drops vacations of leavers and of contact IDs with no contact
            // row.
            if (includeLeavers)
            {
                command = "SELECT * FROM " + DatabaseTableName;
                command += " WHERE (";
                command += "((["+nameof(VacationDate)+"] >= " + formattedStartDate + ") AND (["+nameof(VacationDate) +"] <= " + formattedEndDate + ")) ";
                command += ") ";
                command += " {!dad} ";

                command = Sql.Format(command);
            }
            else
            {

                 command = Sql.Format("select {0}.* from {0} INNER JOIN {1} ON ({1}.[ID]={0}.[ContactID]) " +
                                     "WHERE (" +
                                     "([" + nameof(VacationDate)+ "] >= " + formattedStartDate + ") AND ([" + nameof(VacationDate) + "] <= " + formattedEndDate + ")) " +
                                     "AND {1}.[" + nameof(TContact.NoLongerEmployed) + "]={false} " +
                                     "{!dad}", true, DatabaseTableName, DatabaseTableName, TContact.DatabaseTableName);
            }
            return GetList(command);
        }
        public static List<TStaffVacation> GetList(DateTime startDate, DateTime endDate)
        {
            var formattedStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            var formattedEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);


            // Besides excluding leavers and preloading names, this query appends the result of an
            // inner Sql.Format. That call expands a second {!dad} token with the contact table as
            // its argument.
            var command = Sql.Format("select {0}.*, " +
                                     "{1}.Firstname as _PRELOADFIRSTNAME, {1}.Surname as _PRELOAD_SURNAME " +
                                     "from {0} INNER JOIN {1} ON ({1}.[ID]={0}.[ContactID]) " +
                                     "WHERE (" +
                                     "([" + nameof(VacationDate)+ "] >= " + formattedStartDate + ") AND ([" + nameof(VacationDate) + "] <= " + formattedEndDate + ")) " +
                                     "AND {1}.[" + nameof(TContact.NoLongerEmployed) + "]={false} " +
                                     "{!dad} " + Sql.Format(" {!dad}", true, TContact.DatabaseTableName), true, DatabaseTableName, DatabaseTableName, TContact.DatabaseTableName);
            return GetList(command, true);
        }
        public static List<TStaffVacation> GetListIncludingDeleted(DateTime startDate, DateTime endDate)
        {
            var formattedStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            var formattedEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            // Uses {!draft} {!queued} in place of the vacation table's {!dad}. It still appends a
            // {!dad} expanded for the contact table and still excludes leavers.
            var command = Sql.Format("select {0}.*, " +
                                     "{1}.Firstname as _PRELOADFIRSTNAME, {1}.Surname as _PRELOAD_SURNAME " +
                                     "from {0} INNER JOIN {1} ON ({1}.[ID]={0}.[ContactID]) " +
                                     "WHERE (" +
                                     "([" + nameof(VacationDate) + "] >= " + formattedStartDate + ") AND ([" + nameof(VacationDate) + "] <= " + formattedEndDate + ")) " +
                                     "AND {1}.[" + nameof(TContact.NoLongerEmployed) + "]={false} " +
                                     "{!draft} {!queued} " +
                                     "" + Sql.Format(" {!dad}", true, TContact.DatabaseTableName), true, DatabaseTableName, DatabaseTableName, TContact.DatabaseTableName);

            return GetList(command, true);

        }

        public static List<TStaffVacation> GetList(DateTime startDate, DateTime endDate, int contactID)
        {
            string formattedStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string formattedEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);


            // {2} receives contactID and is compared with the contact table's ID, which the join
            // ties to the vacation's ContactID. A leaver's contactID therefore returns nothing.
            var command = Sql.Format("select {0}.*, " +
                                     "{1}.Firstname as _PRELOADFIRSTNAME, {1}.Surname as _PRELOAD_SURNAME " +
                                     "from {0} INNER JOIN {1} ON ({1}.[ID]={0}.[ContactID]) " +
                                     "WHERE (" +
                                     "([" + nameof(VacationDate) + "] >= " + formattedStartDate + ") AND ([" + nameof(VacationDate) + "] <= " + formattedEndDate + ")) " +
                                     "AND {1}.[" + nameof(TContact.NoLongerEmployed) + "]={false} " +
                                     "and {1}.ID={2} " +
                                     "{!dad}", true, DatabaseTableName, DatabaseTableName, TContact.DatabaseTableName, contactID);
            return GetList(command, true);
        }

        string _preloadFirstName;
        string _prefloatSurname;

        public string PreloadContactName
        {
            get { return _preloadFirstName + " " + _prefloatSurname; }
        }
        /// <summary>
        /// This is the shared row loop behind every public GetList. A null reader returns the empty
        /// list. Each row becomes a new TStaffVacation filled by LoadData. GetListEnd in the
        /// finally block releases the container even when a row fails to load.
        /// </summary>
        static List<TStaffVacation> GetList(string sqlText, bool preloadContactName = false)
        {
            TStaffVacation item = new TStaffVacation();
            List<TStaffVacation> items = new List<TStaffVacation>();

            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            // With takeFirst at -1 the break condition never holds, so all rows are read.
            int takeFirst = -1;

            try
            {
                dbc = TStaffVacation.GetListStart(sqlText);

                if (dbc.dataReader == null)
                {
                    return items;
                }

                int count = 0;
                while (dbc.dataReader.Read())
                {
                    count += 1;
                    item = new TStaffVacation();
                    item.LoadData(dbc.dataReader);
                    // The aliased name columns exist only in the join queries, so they are read
                    // only when preloadContactName is true.
                    if (preloadContactName)
                    {
                        item._preloadFirstName = TBase.AssignValue(item._preloadFirstName, dbc.dataReader["_PRELOADFIRSTNAME"]);
                        item._prefloatSurname = TBase.AssignValue(item._prefloatSurname, dbc.dataReader["_PRELOAD_SURNAME"]);
                    }
                    items.Add(item);
                    if (takeFirst >= 0 && count >= takeFirst)
                    {
                        break;
                    }
                }

            }
            finally
            {
                TStaffVacation.GetListEnd(dbc);
            }
            return items;
        }
        /// <summary>
        /// Returns Archive as the delete method that the base Delete follows.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        // DELETE
        public override void Delete()
        {
            // The export runs after base.Delete, so its reload sees the record in its deleted
            // state.
            base.Delete();
            ExportToMSGraph();
        }

        public override void DeleteDeep(bool deleteFromTable)
        {
            // Reading OutlookEntryIDs loads the entries if they are not cached. Each entry is
            // deleted before the vacation itself goes through base.Delete, and the export then
            // runs as in Delete.
            foreach (var outlook in this.OutlookEntryIDs)
            {
                outlook.Delete();
            }
            base.Delete();
            ExportToMSGraph();
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList parameterizedValues = new ArrayList();
            var version = this.VersionNumber;

            // Vacation columns are written only when something changed or a draft is saved.
            // VacationDuration is stored by name, which LoadDataSpecific parses back.
            if (this.SomethingChanged || isDraft)
            {
                parameterizedValues.Add(new TBase.columnInfo("VacationDate", this.VacationDate));
                parameterizedValues.Add(new TBase.columnInfo("VacationDuration", this.VacationDuration.ToString()));
                parameterizedValues.Add(new TBase.columnInfo("ContactID", this.ContactID));

                parameterizedValues.Add(new TBase.columnInfo("StartTime", this.StartTime));
                parameterizedValues.Add(new TBase.columnInfo("EndTime", this.EndTime));
                
                // DoUpdate returns the saved ID and updates version by reference. The Outlook
                // entries below depend on this ID being set, so this step must come first.
                this.ID = this.DoUpdate(parameterizedValues, ref version, isDraft);
                this.VersionNumber = version;
            }

            // Now do foreign tables
            if (_OutlookEntryIDs != null)
            {
                // Only entries that have already been loaded are processed. A save without a prior
                // read of OutlookEntryIDs leaves the Outlook rows untouched.
                foreach (var outlook in _OutlookEntryIDs)
                {
                    if (outlook.SomethingChanged && !outlook.InMemoryDeleted)
                    {
                        // New entries (ID 0 or less) are inserted with Add(false) before being
                        // pointed at this vacation's ID and table and then updated.
                        if (outlook.ID <= 0)
                        {
                            outlook.Add(false);
                        }

                        outlook.ForeignID = this.ID;
                        outlook.ForeignTable = TStaffVacation.DatabaseTableName;
                        // A GarroraKeyViolation from Update is swallowed, so one conflicting entry
                        // does not stop the remaining entries or the export.
                        try
                        {
                            outlook.Update();
                        }
                        catch (GarroraKeyViolation)
                        {
                        }
                    }

                    // Entries marked InMemoryDeleted skip the block above. They are removed from
                    // the database only if they were saved (ID above 0); unsaved ones are just
                    // ignored.
                    if (outlook.ID > 0 && outlook.InMemoryDeleted)
                    {
                        outlook.Delete();
                    }
                }
            }
            // The export runs last, after both the vacation row and its Outlook entries are saved,
            // and runs even if nothing changed.
            ExportToMSGraph();
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // Enum.TryParse sets its out value to default on failure, which is AllDay (0).
                // Unknown text such as 'Evening' therefore loads as AllDay instead of throwing;
                // the field is also preset to AllDay before the parse.
                string sVacationDuration = eVacationDuration.AllDay.ToString();
                this._VacationDuration = eVacationDuration.AllDay;
                Enum.TryParse(TBase.AssignValue(sVacationDuration, dr["VacationDuration"]), out this._VacationDuration);
                _VacationDate = TBase.AssignValue(this._VacationDate, dr["VacationDate"]);
                _ContactID = TBase.AssignValue(this._ContactID, dr["ContactID"]);

                _StartTime = TBase.AssignValue(this._StartTime, dr["StartTime"]);
                _EndTime = TBase.AssignValue(this._EndTime, dr["EndTime"]);

            }
            catch (IndexOutOfRangeException exc)
            {
                // The DbDataReader indexer throws IndexOutOfRangeException for an unknown column
                // name. A missing column is reported through MissingColumnError with this table's
                // name.
                TStaffVacation.MissingColumnError(DatabaseTableName, exc.Message);
            }
        }
    }
}
