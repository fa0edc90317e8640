/*
 * Holds one staff absence record: a contact, a date, start and end times, a duration and an
 * authorised or unauthorised type. Single records load through the constructor, which calls
 * ReadDatabase. Bulk queries in the static GetList overloads build SQL text and hand it to the
 * private GetList(string) loop, which fills one object per row through LoadData. Property setters
 * go through propertyChangeChecks and afterPropertyChanged, and UpdateSpecific writes the columns
 * only when something changed or a draft is saved. Both saving and Delete end with
 * ExportToMSGraph, which sends a freshly read copy to each active user who has a calendar that
 * exports absences.
 */
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.MSGraph;
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Garrora.Data
{

    /// <summary>
    /// Deletion follows DeleteMethod, which returns Archive. The constructor switches history off
    /// for every absence record.
    /// </summary>
    public class TStaffAbsent : TBase, IAbsent, IMSGraphExportable
    {
        /// <summary>
        /// Both names are looked up by type in TConst.ObjectMetadata when the type is initialised.
        /// Every SQL builder below takes the table name from DatabaseTableName.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TStaffAbsent)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TStaffAbsent)].FriendlyName;

        public enum eAbsentDuration
        {
            AllDay,
            AM,
            PM
        }

        public enum eAbsentType
        {
            Authorised,
            Unauthorised
        }

        eAbsentDuration _AbsentDuration;
        eAbsentType _AbsentType;
        DateTime _AbsentDate;
        int _ContactID;
        DateTime _StartTime;
        DateTime _EndTime;
        /// <summary>
        /// Holds the last contact built by the Contact getter. Contact_CACHED, marked with
        /// GarroraCacheFlag, decides whether the getter reuses this value or rebuilds it.
        /// </summary>
        private TContact _Contact;
        [GarroraCacheFlag]
        public Boolean Contact_CACHED;

        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName; 
            }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Gives an empty string instead of null when Contact is null, so readers of the Name tree
        /// entry always get text.
        /// </summary>
        [ObjectTree("Name", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ContactName
        {
            get
            {
                return Contact?.DisplayName ?? string.Empty;
            }
        }


        public TContact Contact
        {
            get
            {
                // This getter does not set Contact_CACHED itself. While the flag is false, each
                // read builds a new TContact with Any_USE_WITH_CARE. A ContactID of zero or less
                // gives null without a database read.
                if (!Contact_CACHED)
                {
                    _Contact = null;
                    if (this.ContactID > 0)
                    {
                        _Contact = new TContact(this.ContactID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    }
                }
                return _Contact;
            }
        }
        public eAbsentDuration AbsentDuration
        {
            get { return _AbsentDuration; }
            set
            {
                // propertyChangeChecks receives the old and new value and decides whether the
                // write goes ahead. When it does, afterPropertyChanged is told the accessor name,
                // which GetCurrentMethod gives as set_AbsentDuration rather than the bare property
                // name.
                if (propertyChangeChecks(this, this._AbsentDuration, value, MethodBase.GetCurrentMethod().Name))
                {
                    _AbsentDuration = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [ObjectTree("Type", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public eAbsentType AbsentType
        {
            get { return _AbsentType; }
            set
            {
                if (propertyChangeChecks(this, this._AbsentType, value, MethodBase.GetCurrentMethod().Name))
                {
                    _AbsentType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// "d" is the .NET short date format, so only the date part of AbsentDate appears in the
        /// Date entry.
        /// </summary>
        [ObjectTree("Date", "d", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public DateTime AbsentDate
        {
            get { return _AbsentDate; }
            set
            {
                if (propertyChangeChecks(this, this._AbsentDate, value, MethodBase.GetCurrentMethod().Name))
                {
                    _AbsentDate = value;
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
        /// HH:mm prints 24-hour time, so a start at half past two in the afternoon shows as 14:30.
        /// </summary>
        [ObjectTree("Start Time", "HH:mm", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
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
        [ObjectTree("End Time", "HH:mm", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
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

        #region ExportToMSGraph
       

        [ObjectTree("Duration", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string AbsentDurationFormatted
        {
            get
            {
                // Maps each duration to display text. A value outside the three named members,
                // such as (eAbsentDuration)5, falls through to an empty string.
                if (this.AbsentDuration == eAbsentDuration.AllDay)
                    return "All Day";
                if (this.AbsentDuration == eAbsentDuration.AM)
                    return "AM";
                if (this.AbsentDuration == eAbsentDuration.PM)
                    return "PM";
                return "";
            }
        }

        #endregion

        #region Constructors
        /// <summary>
        /// An ID of -1 with eReadOptions.none gives a blank record without any database read. The
        /// GetList loop creates one of these for each row before LoadData fills it.
        /// </summary>
        public TStaffAbsent()
            : this(-1, eReadOptions.none)
        {
        }
        public TStaffAbsent(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History is switched off before any read. Only a positive ItemID triggers
            // ReadDatabase, so an ID of 0 or below also leaves an unsaved blank object.
            _keepHistory = false;
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion

        // DELETE
        public override void Delete()
        {
            // base.Delete runs before the export, so ExportToMSGraph reloads the record after the
            // delete has taken effect. That reload asks for eReadOptions.Archived, matching the
            // Archive delete method.
            base.Delete();
            ExportToMSGraph();
        }


        #region IMSGraphExportable
        /// <summary>
        /// This callback is passed unchanged to every Server.ExportItemToMSGraph call. Nothing in
        /// this class invokes it directly.
        /// </summary>
        public Action<Server.MSGraphExportResult> ExportToMSGraphDone { get; set; }
        public void ExportToMSGraph()
        {
            // Export is skipped in three cases: an unsaved record (ID 0 or less), MS Graph not
            // configured on a suitable runtime, or support denied in the system settings.
            if (this.ID <= 0 || !Garrora.Settings.MSGraph.IsConfiguredAndDotNet472OrAbove || Settings.System.SupportDenied)
                return;
            try
            {
                // A fresh copy is read from the database and exported instead of this instance. If
                // that read throws RecordNotFoundException, the outer catch ends the export
                // without an error.
                var absence = new TStaffAbsent(this.ID, eReadOptions.Archived);
                MSGraphManager.Initialize();
                // userIDs collects each user who owns at least one calendar token with
                // ExportAbsent set. The Contains check keeps a user with, say, three such
                // calendars to one entry, so each user gets a single export call.
                List<int> userIDs = new List<int>();
                foreach (var staffToken in TMSGraphToken.GetList())
                {
                    var userToken = TMSGraphTokenCalendar.GetList(staffToken.UserID);
                    var allowAbsentTokens = userToken.FindAll(o => o.ExportAbsent);
                    foreach (var userTokenCalendar in allowAbsentTokens)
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
                        // A user who cannot be read as Active throws RecordNotFoundException,
                        // leaving user null. That user is skipped and the loop goes on with the
                        // rest.
                        try
                        {
                            user = new TUser(userID, eReadOptions.Active);
                        }
                        catch (RecordNotFoundException) { }
                        if (user != null)
                        {
                            // A new Server is created for each user, and the reloaded absence is
                            // the item passed for export.
                            var server = new Server();
                            server.ExportItemToMSGraph(user, this.ExportToMSGraphDone, absence);
                         }
                    }
                }
            }
            catch (RecordNotFoundException) { }
        }
        #endregion


        // GETLIST
        public static List<TStaffAbsent> GetList(int contactID)
        {
            // {0} and {1} receive the table name and contactID. The {!dad} token is expanded by
            // Sql.Format; it appears in every query in this class except GetListIncludingDeleted.
            string command = Sql.Format("select * from {0} where [ContactID]={1} {!dad}",
                DatabaseTableName, contactID);

            return GetList(command);
        }

        public static List<TStaffAbsent> GetList(int contactID, DateTime startDate, DateTime endDate, bool unauthorisedOnly)
        {
            // Both bounds are formatted by the current database configuration and compared
            // inclusively with >= and <=, so absences dated exactly on startDate or endDate are
            // returned.
            string formattedStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string formattedEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            string command = "select * from {0} where (";
            command += "((["+nameof(AbsentDate)+"] >= " + formattedStartDate + ") AND (["+nameof(AbsentDate)+"] <= " + formattedEndDate + ")) ";
            command += ") and [ContactID]={1} ";
            if (unauthorisedOnly)
            {
                // Concatenating the enum writes its member name, giving AbsentType =
                // 'Unauthorised'. This matches the name string that UpdateSpecific stores in that
                // column.
                command += "and AbsentType = '"+eAbsentType.Unauthorised+"' ";
            }
            command += "{!dad}";

            // Sql.Format runs only after the text is fully built, so {0}, {1} and {!dad} are all
            // resolved in one call.
            command = Sql.Format(command, DatabaseTableName, contactID);

            return GetList(command);
        }

        public static List<TStaffAbsent> GetList()
        {
            // The 1=1 condition matches every row, so only the {!dad} token limits the result.
            string command = Sql.Format("select * from {0} where 1=1 {!dad}",
                DatabaseTableName);

            return GetList(command);
        }
        public static List<TStaffAbsent> GetList(DateTime startDate, DateTime endDate)
        {
            string formattedStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string formattedEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            string command = "SELECT * FROM " + DatabaseTableName;
            command += " WHERE (";
            command += "((["+nameof(AbsentDate)+"] >= " + formattedStartDate + ") AND (["+nameof(AbsentDate) +"] <= " + formattedEndDate + ")) ";
            command += ") ";
            command += " {!dad} ";

            // The table name is already concatenated into the text, so Sql.Format gets no
            // positional arguments here. It is still called to expand {!dad}.
            command = Sql.Format(command);

            return GetList(command);

        }
        public static List<TStaffAbsent> GetListIncludingDeleted(DateTime startDate, DateTime endDate, bool preloadContact)
        {
            string formattedStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string formattedEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            // Inner-joins each absence to its contact, so an absence whose ContactID has no
            // contact row is dropped. Firstname and Surname are aliased as _PRELOADFIRSTNAME and
            // _PRELOAD_SURNAME, which GetList(string, true) copies into the preload fields. This
            // variant uses {!draft} {!queued} instead of {!dad}.
            string command = Sql.Format("select {0}.*, {1}.Firstname as _PRELOADFIRSTNAME, {1}.Surname as _PRELOAD_SURNAME from {0} INNER JOIN {1} ON ({1}.[ID]={0}.[ContactID]) " +
                                 "WHERE (" +
                                 "([" + nameof(AbsentDate)+ "] >= " + formattedStartDate + ") AND ([" + nameof(AbsentDate) + "] <= " + formattedEndDate + ")) " +
                                 "{!draft} {!queued}",
                true, DatabaseTableName, DatabaseTableName, TContact.DatabaseTableName);


            return GetList(command, true);

        }

        public static List<TStaffAbsent> GetList(DateTime startDate, DateTime endDate, bool preloadContact)
        {
            string formattedStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string formattedEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            // Same join and preload columns as GetListIncludingDeleted, but filtered with {!dad}.
            string command = Sql.Format("select {0}.*, {1}.Firstname as _PRELOADFIRSTNAME, {1}.Surname as _PRELOAD_SURNAME from {0} INNER JOIN {1} ON ({1}.[ID]={0}.[ContactID]) " +
                                 "WHERE (" +
                                 "([" + nameof(AbsentDate) + "] >= " + formattedStartDate + ") AND ([" + nameof(AbsentDate) + "] <= " + formattedEndDate + ")) " +
                                 " {!dad}", true, DatabaseTableName, DatabaseTableName, TContact.DatabaseTableName);


            return GetList(command, true);

        }


        /// <summary>
        /// Filled only by GetList(string, true). On records loaded any other way both fields stay
        /// null, and PreloadContactName then returns a single space.
        /// </summary>
        string _preloadFirstName;
        string _prefloatSurname;
        public string PreloadContactName
        {
            get
            {
                return _preloadFirstName + " " + _prefloatSurname;
            }
        }
        /// <summary>
        /// This is the shared row loop for every public GetList. GetListStart opens the reader, and
        /// a null reader returns the empty list. Each row becomes a new TStaffAbsent filled by
        /// LoadData. GetListEnd in the finally block releases the container even if LoadData
        /// throws. The preload columns are read only when preloadContact is true, because only the
        /// join queries select them.
        /// </summary>
        static List<TStaffAbsent> GetList(string sqlText, bool preloadContact = false)
        {
            TStaffAbsent item = new TStaffAbsent();
            List<TStaffAbsent> items = new List<TStaffAbsent>();

            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            // With takeFirst at -1 the break condition below never holds, so every row is read.
            int takeFirst = -1;

            try
            {
                dbc = TStaffAbsent.GetListStart(sqlText);

                if (dbc.dataReader == null)
                {
                    return items;
                }

                int count = 0;
                while (dbc.dataReader.Read())
                {
                    count += 1;
                    item = new TStaffAbsent();
                    item.LoadData(dbc.dataReader);
                    items.Add(item);
                    if (preloadContact)
                    {
                        item._preloadFirstName = TBase.AssignValue(item._preloadFirstName, dbc.dataReader["_PRELOADFIRSTNAME"]);
                        item._prefloatSurname = TBase.AssignValue(item._prefloatSurname, dbc.dataReader["_PRELOAD_SURNAME"]);
                    }

                    if (takeFirst >= 0 && count >= takeFirst)
                    {
                        break;
                    }
                }

            }
            finally
            {
                TStaffAbsent.GetListEnd(dbc);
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

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList parameterizedValues = new ArrayList();
            int version = this.VersionNumber;

            // Columns are written only when a property changed or a draft is saved. Enums are
            // stored by name, for example "PM" or "Authorised", which LoadDataSpecific parses
            // back.
            if (this.SomethingChanged || isDraft)
            {
                parameterizedValues.Add(new TBase.columnInfo("AbsentDate", this.AbsentDate));
                parameterizedValues.Add(new TBase.columnInfo("AbsentDuration", this.AbsentDuration.ToString()));
                parameterizedValues.Add(new TBase.columnInfo("AbsentType", this.AbsentType.ToString()));
                parameterizedValues.Add(new TBase.columnInfo("ContactID", this.ContactID));

                parameterizedValues.Add(new TBase.columnInfo("StartTime", this.StartTime));
                parameterizedValues.Add(new TBase.columnInfo("EndTime", this.EndTime));
                
                // DoUpdate returns the record ID, new on a first save, and updates version by
                // reference. Both are copied back before the export, which needs a positive ID.
                this.ID = this.DoUpdate(parameterizedValues, ref version, isDraft);
                this.VersionNumber = version;
            }
            // The export runs even when nothing was written.
            ExportToMSGraph();
           }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // Each enum string is seeded with a preset name, AllDay or Unauthorised, before
                // AssignValue reads the column. Enum.Parse is case-sensitive and throws on text
                // that names no member.
                string sAbsentDuration = eAbsentDuration.AllDay.ToString();
                sAbsentDuration = TBase.AssignValue(sAbsentDuration, dr["AbsentDuration"]);
                this._AbsentDuration = (eAbsentDuration)Enum.Parse(typeof(eAbsentDuration), sAbsentDuration);

                string sAbsentType = eAbsentType.Unauthorised.ToString();
                sAbsentType = TBase.AssignValue(sAbsentType, dr["AbsentType"]);
                this._AbsentType = (eAbsentType)Enum.Parse(typeof(eAbsentType), sAbsentType);

                _AbsentDate = TBase.AssignValue(this._AbsentDate, dr["AbsentDate"]);
                _ContactID = TBase.AssignValue(this._ContactID, dr["ContactID"]);

                _StartTime = TBase.AssignValue(this._StartTime, dr["StartTime"]);
                _EndTime = TBase.AssignValue(this._EndTime, dr["EndTime"]);

            }
            catch (IndexOutOfRangeException exc)
            {
                // The DbDataReader indexer throws IndexOutOfRangeException for an unknown column
                // name. A table missing any of these columns is reported through
                // MissingColumnError with the table name.
                TStaffAbsent.MissingColumnError(DatabaseTableName, exc.Message);
            }
        }
    }
}
