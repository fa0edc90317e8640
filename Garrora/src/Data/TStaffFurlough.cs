/*
 * Stores a staff member's furlough: a date range, a contact, a reference and seven weekday flags,
 * loaded from and saved to its table through the TBase read and update hooks. The SubPeriods
 * getter walks the date range one day at a time and groups consecutive furloughed days into runs.
 * Whenever UpdateSpecific runs, it brings the TStaffFurloughPeriod child rows into line with those
 * runs: it deletes rows that match no run, adds rows for runs not yet stored, and then exports the
 * periods to Microsoft Graph calendars. The date-range queries join the contact table, so each row
 * can show the contact's name without a separate read.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Attributes;
using System.Reflection;
using Garrora.Data.X;
using Garrora.MSGraph;
using System.Linq;
using Core.Exceptions;

namespace Garrora.Data {
    public class TStaffFurlough : TBase {

        /// <summary>
        /// Both values are looked up once in TConst.ObjectMetadata when the type is first used; the
        /// base class reads them through the two overrides below.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TStaffFurlough)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TStaffFurlough)].FriendlyName;

        #region Properties
        private DateTime _StartDate;
        
        private DateTime _EndDate;

        private int _ContactID;

        private string _Ref;

        private bool _Monday;

        private bool _Tuesday;

        private bool _Wednesday;

        private bool _Thursday;

        private bool _Friday;

        private bool _Saturday;

        private bool _Sunday;

        private string _preloadFirstName;

        private string _prefloatSurname;
        
        private List<FurloughSubPeriod> _SubPeriods;
        /// <summary>
        /// Set to true once SubPeriods has built its list, and cleared by UpdateSpecific to force a
        /// rebuild. The property setters don't clear it, so code that changes the dates or weekday
        /// flags and then reads SubPeriods must set this back to false first.
        /// </summary>
        public bool SubPeriods_CACHED = false;

        protected override string GetObjectFriendlyName {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName {
            get { return DatabaseTableName; }
        }

        [ObjectTreeAttribute("Start Date", "d", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | 
                                                Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                                Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Start", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime StartDate {
            get { return _StartDate; }
            set {
                // The field is written and afterPropertyChanged runs only when
                // propertyChangeChecks returns true; every setter in this file follows the same
                // pattern and passes its own property name.
                if (propertyChangeChecks(this, _StartDate, value, "StartDate")) {
                    _StartDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [ObjectTreeAttribute("End Date", "d", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
                                              Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                              Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "End", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime EndDate {
            get { return _EndDate; }
            set {
                if(propertyChangeChecks(this, _EndDate, value, "EndDate")) {
                    _EndDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int ContactID {
            get { return _ContactID; }
            set {
                if (propertyChangeChecks(this, _ContactID, value, "ContactID")) {
                    _ContactID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [ObjectTreeAttribute("Ref", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
                                           Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                           Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Ref {
            get { return _Ref; }
            set {
                if (propertyChangeChecks(this, _Ref, value, "Ref")) {
                    _Ref = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Taken together, the seven weekday flags decide which days inside the date range count as
        /// furloughed; SubPeriods passes all seven, in Monday-to-Sunday order, to
        /// XStaffFurlough.FurloughedOnThisDay.
        /// </summary>
        public bool Monday {
            get { return _Monday; }
            set {
                if (propertyChangeChecks(this, _Monday, value, "Monday")) {
                    _Monday = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Tuesday {
            get { return _Tuesday; }
            set {
                if (propertyChangeChecks(this, _Tuesday, value, "Tuesday")) {
                    _Tuesday = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Wednesday {
            get { return _Wednesday; }
            set {
                if (propertyChangeChecks(this, _Wednesday, value, "Wednesday")) {
                    _Wednesday = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Thursday {
            get { return _Thursday; }
            set {
                if (propertyChangeChecks(this, _Thursday, value, "Thursday")) {
                    _Thursday = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Friday {
            get { return _Friday; }
            set {
                if (propertyChangeChecks(this, _Friday, value, "Friday")) {
                    _Friday = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Saturday {
            get { return _Saturday; }
            set {
                if (propertyChangeChecks(this, _Saturday, value, "Saturday")) {
                    _Saturday = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Sunday {
            get { return _Sunday; }
            set {
                if (propertyChangeChecks(this, _Sunday, value, "Sunday")) {
                    _Sunday = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// One run of consecutive furloughed days built by SubPeriods; Start and End can only be
        /// set from inside this assembly.
        /// </summary>
        public class FurloughSubPeriod {
            [GarroraReportOptions(true, true, "Start")]
            public DateTime Start { get; internal set; }
            public int ContactID;
            public bool Contact_CACHED = false;
            private TContact _Contact;
            [GarroraReportOptions(true, true, "End")]
            public DateTime End { get; internal set; }
            [GarroraReportOptions(true, true, "Staff Member")]
            public string ContactName {
                get {
                    // ContactName and ContactDept fall back to an empty string when no contact is
                    // loaded, so report columns never receive null from here.
                    if (Contact != null) {
                        return Contact.DisplayName;
                    } else {
                        return "";
                    }
                }
            }
            [GarroraReportOptions(true, true, "Dept")]
            public string ContactDept {
                get {
                    if (Contact != null) {
                        return Contact.Department;
                    } else {
                        return "";
                    }
                }
            }
            public TContact Contact {
                get {
                    if (!Contact_CACHED) {
                        _Contact = null;
                        // A ContactID of zero or below, or an ID with no matching record, leaves
                        // the contact null instead of throwing.
                        if (ContactID > 0) {
                            try {
                                _Contact = new TContact(ContactID, eReadOptions.Archived);
                            } catch (RecordNotFoundException) {
                                //DOESNT MATTER
                            }

                        }

                        Contact_CACHED = false;
                    }
                    return _Contact;
                }
            }
        }
        /// <summary>
        /// Built on first read and cached until SubPeriods_CACHED is cleared; each entry carries
        /// this furlough's ContactID.
        /// </summary>
        public List<FurloughSubPeriod> SubPeriods {
            get {
                if (!SubPeriods_CACHED) {

                    _SubPeriods = new List<FurloughSubPeriod>();

                    // A start date after the end date, or a range that starts or ends before 2020,
                    // gives an empty list.
                    if (StartDate <= EndDate) {
                        if (StartDate.Year >= 2020) {
                            if (EndDate.Year >= 2020) {

                                FurloughSubPeriod subPeriod = null;
                                // The walk starts at midnight on StartDate. Each day the weekday
                                // check accepts either opens a run or extends the open one, and
                                // each rejected day closes the open run. Example: if the check
                                // accepts 1–3 June and 8–10 June and rejects 4–7 June, the result
                                // is two runs, 1–3 June and 8–10 June.
                                for (DateTime focus = StartDate.Date; focus <= EndDate; focus = focus.AddDays(1)) {
                                    if (XStaffFurlough.FurloughedOnThisDay(Monday, Tuesday, Wednesday, Thursday, Friday, Saturday, Sunday, focus.DayOfWeek)) {
                                        if (subPeriod == null) {
                                            subPeriod = new FurloughSubPeriod {
                                                ContactID = ContactID
                                                , Start = focus
                                                , End = focus
                                            };
                                        } else {
                                            subPeriod.End = focus;
                                        }
                                    } else {
                                        //End of subperiod
                                        if(subPeriod != null) {
                                            _SubPeriods.Add(subPeriod);
                                        }
                                        subPeriod = null;
                                    }
                                }
                                // A run that is still open when the loop ends reaches the last day
                                // of the range and has not been added yet.
                                if (subPeriod != null) {
                                    _SubPeriods.Add(subPeriod);
                                }

                            }
                        }
                    }
                    // The loop already adds runs in date order; the sort keeps the list ordered by
                    // Start in any case.
                    _SubPeriods = _SubPeriods.OrderBy(o => o.Start).ToList();
                    SubPeriods_CACHED = true;
                }



                return _SubPeriods;
            }
        }

        [ObjectTreeAttribute("Duration", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
                                             Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                             Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true)]
        public string DurationText {
            get {
                // Whole weeks are rounded down, and the leftover days are rounded to the nearest
                // whole number. Example: 10 days gives 1 week and 3 days, so "1 week, 3 days"; 14
                // days gives "2 weeks" with no day part.
                Int32 numberOfWeeks = Convert.ToInt32(Math.Floor(Duration.TotalDays / 7.0));
                Int32 extraDays = Convert.ToInt32(Duration.TotalDays % 7.0);
                if(extraDays == 0) {
                    return numberOfWeeks.ToString() + (numberOfWeeks == 1 ? " week" : " weeks");
                } else {
                    return numberOfWeeks.ToString() + (numberOfWeeks == 1 ? " week" : " weeks") + ", " +
                            extraDays.ToString() + (extraDays == 1 ? " day" : " days");
                }
            }
        }

        public TimeSpan Duration {
            get {
                // A plain difference that includes times of day; DurationText works from its
                // TotalDays.
                return EndDate - StartDate;
            }
        }

        [GarroraCacheFlag]
        public bool Contact_CACHED = false;
        private TContact _Contact;
        /// <summary>
        /// Loaded on first access and then cached, including a null result when ContactID is zero
        /// or below or the record isn't found, so a missing contact isn't looked up again until
        /// Contact_CACHED is cleared.
        /// </summary>
        public TContact Contact {
            get {
                if (!Contact_CACHED) {
                    _Contact = null;
                    if (ContactID > 0) {
                        try {
                            if (ContactID > 0) {
                                _Contact = new TContact(ContactID, eReadOptions.Archived);
                            }
                        } catch (RecordNotFoundException) {
                            //DOESNT MATTER
                        }
                    }
                    Contact_CACHED = true;
                }

                return _Contact;
            }
        }
        [ObjectTreeAttribute("Name", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event |
                                          Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                                          Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ContactName {
            get {
                // Returns an empty string rather than null when there is no contact.
                return Contact == null ? string.Empty : Contact.DisplayName;
            }
        }

        #endregion

        #region Base Methods
        /// <summary>
        /// Creates a new, unsaved object with ID -1; no database read takes place.
        /// </summary>
        public TStaffFurlough()
            : this(-1, eReadOptions.none) {
        }
        public TStaffFurlough(Int32 ItemID, eReadOptions opt)
            : base(ItemID, opt) {
            // Locking and history are turned off for this type; a positive ItemID reads the row
            // straight away.
            UseLockingForThisObject = false;
            _keepHistory = false;
            if (ItemID > 0) {
                ReadDatabase();
            }
        }

        public override void Delete() {
            // DeleteMethod makes this an archive; the calendar export then runs against this
            // furlough's periods, deleted ones included.
            base.Delete();
            ExportToMSGraph();
            
        }

        public override void DeleteDeep(bool deleteFromTable) {
            // Archives this record, then deletes each period the normal list still returns, and
            // exports last so the export picks up those period deletions.
            base.Delete();

            foreach(var p in TStaffFurloughPeriod.GetList(this.ID)) {
                p.Delete();
            }

            ExportToMSGraph();
        }

        /// <summary>
        /// Runs the caller's SQL through the private reader and upcasts each row to TSuperBase for
        /// generic search code.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL) {
            List<TSuperBase> returnValue = new List<TSuperBase>();
            foreach (TStaffFurlough o in GetList(SQL)) {
                returnValue.Add(o);
            }

            return returnValue;
        }

        #endregion
        /// <summary>
        /// Passed unchanged to every ExportItemsToMSGraph call made by ExportToMSGraph.
        /// </summary>
        public Action<Server.MSGraphExportResult> ExportToMSGraphDone { get; set; }
        public void ExportToMSGraph() {
            // Nothing is exported for an unsaved record, when Microsoft Graph isn't configured for
            // this runtime, or when support is denied.
            if (ID <= 0) return;
            if (Settings.MSGraph.IsConfiguredAndDotNet472OrAbove == false) return;
            if (Settings.System.SupportDenied) return;


            // A RecordNotFoundException thrown while gathering periods, tokens or calendars ends
            // the export without an error.
            try {
                // Deleted periods are fetched as well and sent to the export together with the
                // live ones.
                var items = TStaffFurloughPeriod.GetListIncludingDeleted(this.ID);
                    // The export goes ahead only when the current user has a calendar with
                    // ExportFurlough set. When they do, every token user with such a calendar
                    // receives the items, not only the current user.
                    if (TMSGraphTokenCalendar.GetList(TContext.Current.UserInfo.UserID).Exists(o => o.ExportFurlough)) {
                        MSGraphManager.Initialize();
                        // Each user ID appears once, even if that user has several exporting
                        // calendars.
                        List<Int32> user_IDs = new List<int>();
                        foreach (var tok in TMSGraphToken.GetList()) {
                            foreach (var c in TMSGraphTokenCalendar.GetList(tok.UserID).FindAll(o => o.ExportFurlough)) {
                                if (!user_IDs.Contains(tok.UserID)) user_IDs.Add(tok.UserID);
                            }
                        }

                        if (user_IDs.Count > 0) {
                            foreach (var c in user_IDs) {
                                TUser u = null;
                                try {
                                    // A user whose record can't be read with eReadOptions.Active
                                    // is skipped.
                                    u = new TUser(c, eReadOptions.Active);
                                } catch (RecordNotFoundException) {
                                    //DON'T CARE
                                }
                                if (u != null) {
                                    // Each user gets a new Server instance and a separate export
                                    // call with the same item list.
                                    Server server = new Server();
                                    server.ExportItemsToMSGraph(u, ExportToMSGraphDone, items.ConvertAll<TBase>(o => o), false, false);
                                }
                            }
                        }
                    }
            } catch (RecordNotFoundException) {
            }
        }


        public static List<TStaffFurlough> GetList(int contactID) {
            // Filters by contact and adds the {!dad} token, which the including-deleted date query
            // leaves out.
            return GetList(Sql.Format("select * from {0} where [ContactID]={1} {!dad}", DatabaseTableName, contactID));
        }
        public static List<TStaffFurlough> GetList() {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }


        /// <summary>
        /// Runs the same overlap query as GetList(DateTime, DateTime), but without the {!dad}
        /// token.
        /// </summary>
        public static List<TStaffFurlough> GetListIncludingDeleted(DateTime startDate, DateTime endDate) {
            return _GetList(startDate, endDate, true);
        }

        #region Date Based

        public static List<TStaffFurlough> GetList(DateTime startDate, DateTime endDate) {
            return _GetList(startDate, endDate, false);
        }
        /// <summary>
        /// A furlough matches when its start date falls in the range, its end date falls in the
        /// range, or it starts before the range and ends after it. Example: for a range of 1–30
        /// June, 20 May–5 June matches on its end date, 1 May–31 July matches by spanning the
        /// range, and 1–20 July doesn't match.
        /// </summary>
        private static List<TStaffFurlough> _GetList(DateTime startDate, DateTime endDate, bool includeDeleted) {
            string startString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endString = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            // The inner join leaves out furloughs whose contact row is missing; the two aliased
            // name columns are what GetList copies into the preload fields.
            string sqlText = Sql.Format("SELECT {0}.*, {1}.Firstname as _PRELOADFIRSTNAME, {1}.Surname as _PRELOAD_SURNAME FROM {0} " +
                                        "INNER JOIN {1} ON {1}.[ID]={0}.[ContactID] WHERE ", DatabaseTableName, TContact.DatabaseTableName);

            sqlText += Sql.Format("(([StaffFurlough].[StartDate] >= " + startString + " AND [StaffFurlough].[StartDate] <= " + endString + ") ");
            sqlText += Sql.Format("OR ([StaffFurlough].[EndDate] >= " + startString + " AND [StaffFurlough].[EndDate] <= " + endString + ") ");
            sqlText += Sql.Format("OR ([StaffFurlough].[StartDate] < " + startString + " AND [StaffFurlough].[EndDate] > " + endString + ") ");

            // The two branches differ only in the {!dad} token after the closing parenthesis.
            if (includeDeleted) {
                sqlText += Sql.Format(")", true, DatabaseTableName);
            } else {
                sqlText += Sql.Format(") {!dad}", true, DatabaseTableName);
            }


            // preloadContact is true here, so every row keeps the joined contact name.
            return GetList(sqlText, true);
        }

        #endregion


        public string PreloadContactName {
            get {
                // For an object not loaded through the joined query, both fields are null and this
                // returns a single space; check WasPreloadedContact first.
                return _preloadFirstName + " " + _prefloatSurname;
            }
        }

        /// <summary>
        /// True only on objects built by the date-range queries.
        /// </summary>
        public bool WasPreloadedContact { get; private set; }

        /// <summary>
        /// Reads every row of the query into a new object. GetListEnd in the finally block releases
        /// the reader on every exit path, including the early return and any exception.
        /// </summary>
        private static List<TStaffFurlough> GetList(String sqlText, bool preloadContact = false) {
            TStaffFurlough workItem = new TStaffFurlough();
            List<TStaffFurlough> returnList = new List<TStaffFurlough>();
            TSuperBase.DbContainer dbCont = new TSuperBase.DbContainer();
            int maxNum = -1;
            try {
                dbCont = TBase.GetListStart(sqlText);

                // A null reader gives an empty list.
                if (dbCont.dataReader == null) {
                    return returnList;
                }
                int RecordCount = 0;
                while (dbCont.dataReader.Read()) {
                    RecordCount += 1;
                    // A fresh object per row; the instance created before the loop never holds row
                    // data.
                    workItem = new TStaffFurlough();

                    workItem.LoadData(dbCont.dataReader, false);


                    // Only the joined query returns the _PRELOADFIRSTNAME and _PRELOAD_SURNAME
                    // columns, so other queries must leave preloadContact false.
                    if (preloadContact) {
                        workItem.WasPreloadedContact = true;
                        workItem._preloadFirstName = TBase.AssignValue<string>(workItem._preloadFirstName, dbCont.dataReader["_PRELOADFIRSTNAME"]);
                        workItem._prefloatSurname = TBase.AssignValue<string>(workItem._prefloatSurname, dbCont.dataReader["_PRELOAD_SURNAME"]);
                    }

                    returnList.Add(workItem);
                    if (maxNum >= 0) {
                        if (RecordCount >= maxNum) {
                            break;
                        }
                    }


                }
            } finally {
                TBase.GetListEnd(dbCont);


            }
            return returnList;
        }
        /// <summary>
        /// Deleting archives the row rather than removing it.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod() {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Saves the furlough and then makes its stored periods match SubPeriods. The ID set here
        /// must exist before the period lookups, so the column write comes first.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID) {
            ArrayList allColumns = new ArrayList();
            int tempVersionNumber = this.VersionNumber;
            // Columns are written only when something changed or the save is a draft; DoUpdate
            // returns the ID, which a new record needs for the period sync below.
            if (( (this.SomethingChanged) || (isDraft))) {
                allColumns.Add(new TBase.columnInfo("StartDate", StartDate));
                allColumns.Add(new TBase.columnInfo("EndDate", EndDate));

                allColumns.Add(new TBase.columnInfo("ContactID", ContactID));

                allColumns.Add(new TBase.columnInfo("Ref", Ref));
                allColumns.Add(new TBase.columnInfo("Monday", Monday));
                allColumns.Add(new TBase.columnInfo("Tuesday", Tuesday));
                allColumns.Add(new TBase.columnInfo("Wednesday", Wednesday));
                allColumns.Add(new TBase.columnInfo("Thursday", Thursday));
                allColumns.Add(new TBase.columnInfo("Friday", Friday));
                allColumns.Add(new TBase.columnInfo("Saturday", Saturday));
                allColumns.Add(new TBase.columnInfo("Sunday", Sunday));
                this.ID = DoUpdate(allColumns, ref tempVersionNumber,isDraft);
                this.VersionNumber = tempVersionNumber;
            }

            // Clearing the cache makes SubPeriods rebuild from the values just saved.
            SubPeriods_CACHED = false;

            // First pass: each stored period whose start and end dates don't both match a current
            // run is deleted. Example: with a stored 1–5 June period and runs of 1–3 June and 8–10
            // June, the 1–5 June period is deleted.
            foreach(var dbPeriod in TStaffFurloughPeriod.GetList(ID)) {
                if(!SubPeriods.Exists(o=>o.Start.Date == dbPeriod.StartDate.Date && o.End.Date == dbPeriod.EndDate.Date)) {
                    dbPeriod.Delete();
                }
            }

            SubPeriods_CACHED = false;
            // Second pass: the periods are reloaded after the deletions, and a row is added for
            // each run not yet stored; in the example, rows for 1–3 June and 8–10 June are added.
            // Both passes compare dates only, not times.
            var dbPeriods = TStaffFurloughPeriod.GetList(ID);
            foreach (var memPeriod in SubPeriods) {
                if (!dbPeriods.Exists(o => o.StartDate.Date == memPeriod.Start.Date && o.EndDate.Date == memPeriod.End.Date))
                {
                    // Add is called before the fields are set, and Update then saves the new row;
                    // FurloughID links it to this furlough.
                    var np = new TStaffFurloughPeriod();
                    np.Add();
                    np.FurloughID = ID;
                    np.StartDate = memPeriod.Start.Date;
                    np.EndDate = memPeriod.End.Date;
                    np.Update();
                }
            }

            // The export runs on every save, even when no column changed.
            ExportToMSGraph();
        }

        protected override void LoadDataSpecific(DbDataReader dr) {

            // A missing column makes the reader throw IndexOutOfRangeException, which is passed to
            // MissingColumnError along with the table name.
            try {
                _StartDate = TBase.AssignValue<DateTime>(_StartDate, dr["StartDate"]);
                _EndDate = TBase.AssignValue<DateTime>(_EndDate, dr["EndDate"]);

                _ContactID = TBase.AssignValue<Int32>(_ContactID, dr["ContactID"]);

                _Ref = TBase.AssignValue<string>(_Ref, dr["Ref"]);
                _Monday = TBase.AssignValue<bool>(_Monday, dr["Monday"]);
                _Tuesday = TBase.AssignValue<bool>(_Tuesday, dr["Tuesday"]);
                _Wednesday = TBase.AssignValue<bool>(_Wednesday, dr["Wednesday"]);
                _Thursday = TBase.AssignValue<bool>(_Thursday, dr["Thursday"]);
                _Friday = TBase.AssignValue<bool>(_Friday, dr["Friday"]);
                _Saturday = TBase.AssignValue<bool>(_Saturday, dr["Saturday"]);
                _Sunday = TBase.AssignValue<bool>(_Sunday, dr["Sunday"]);
            } catch (IndexOutOfRangeException e) {
                MissingColumnError(DatabaseTableName, e.Message);

            }

        }
    }
}
