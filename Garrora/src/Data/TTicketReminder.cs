/*
 * Maps three ticket-related record types onto database tables through the TBase base class:
 * reminders attached to a ticket, updates logged against a ticket, and per-user notifications of
 * those updates. Each type keeps its columns in private backing fields and routes property sets
 * through propertyChangeChecks and afterPropertyChanged. UpdateSpecific writes the columns,
 * LoadDataSpecific reads them back, and each type takes its table name from TConst.ObjectMetadata.
 * Related users, contacts, interest links and notifications load on first read and are remembered
 * through public cache flags marked with GarroraCacheFlag. Deleting a ticket reminder or ticket
 * update first deletes the record through the base class, which DeleteMethod sets to archive, and
 * then deletes each dependent Reminder or notification row with locking switched off. Update types
 * are saved as enum member names and parsed back by name on load.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Core.Exceptions;
using Garrora.Data;
using System.Reflection;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Reminder row tied to a ticket by TicketID, holding a date, a time of day, a callback flag
    /// and a description, and exposing at most one user-interest link through
    /// IHasUserObjectInterestLinks.
    /// </summary>
    public class TTicketReminder : TBase, IHasUserObjectInterestLinks
    {
        /// <summary>
        /// Holds the first interest link found for this reminder, or null when there are none; it
        /// only has meaning once UserObjectInterestLinks_CACHED is true.
        /// </summary>
        private TUserObjectInterestLink _UserObjectInterestLink;
        /// <summary>
        /// False until the first read of UserObjectInterestLink; setting it false again makes the
        /// next read repeat the lookup.
        /// </summary>
        [GarroraCacheFlag]
        public bool UserObjectInterestLinks_CACHED;

        /// <summary>
        /// Resolved once per type from the metadata table; the same name is used in list queries,
        /// in the interest-link lookup and in missing-column reports.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketReminder)].DatabaseTable;  
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicketReminder)].FriendlyName;

        // ====================================================================================================================================
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        // ====================================================================================================================================
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
				#region ReminderProperties
				//------------------------------------------------------------------------------------------------------------------------------------
				public bool EnableReminders
				{
						// These three values are constants rather than stored columns: every
						// reminder reports reminders enabled, not all users, and Ticket as its
						// source, whatever its row holds.
						get { return true; }
				}
				// -----------------------------------------------------------------------------------------------------------------------------------
				public bool RemindAllUsers
				{
						get { return false; }
				}
				// -----------------------------------------------------------------------------------------------------------------------------------
				public eReminderSource ReminderSource
				{
						get { return eReminderSource.Ticket; }
				}
				#endregion

				// ====================================================================================================================================
				public List<TUserObjectInterestLink> UserObjectInterestLinks
        {
            get
            {
                // Builds a new list on every call, so adding to or removing from the result does
                // not change this object; the list has zero or one element because it wraps the
                // single cached link.
                List<TUserObjectInterestLink> lst = new List<TUserObjectInterestLink>();
                if (UserObjectInterestLink != null)
                    lst.Add(UserObjectInterestLink);

                return lst;
            }
        }
        public TUserObjectInterestLink UserObjectInterestLink
        {
            get
            {
                // The first access looks up links by this reminder's ID and table name; the flag
                // is set even when nothing is found, so an absent link is not queried again until
                // the flag is cleared.
                if (!UserObjectInterestLinks_CACHED)
                {
                    List<TUserObjectInterestLink> lst;
                    lst = TUserObjectInterestLink.GetList(ID, DatabaseTableName, this);
                    // Only the first returned link is kept; any further links for the same
                    // reminder are not exposed here.
                    if (lst.Count == 0)
                        _UserObjectInterestLink = null;
                    else
                        _UserObjectInterestLink = lst[0];
                    UserObjectInterestLinks_CACHED = true;
                }

                return _UserObjectInterestLink;
            }
        }

		private string _Description;

        [GarroraReportOptions(true, true, "Description")]
        public string Description
        {
            get { return _Description; }
            set
            {
                // The field changes only when propertyChangeChecks accepts the new value;
                // afterPropertyChanged is then given the name of the running accessor, which for a
                // property setter is set_Description rather than Description.
                if (propertyChangeChecks(this,_Description,value,nameof(Description)))
                {
                    _Description = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        [GarroraReportOptions(true, false, "Created By")]
        public string CreatedByUserName
        {
            get
            {
                // Returns an empty string instead of dereferencing a null user, so the report
                // column can be filled without a check by the caller.
                if (CreatedByUser == null)
                    return "";
                return CreatedByUser.DisplayName;
            }
        }


        private TUser _CreatedByUser;
        [GarroraCacheFlag]
        public bool CreatedByUser_CACHED;

        public TUser CreatedByUser
        {
            get 
            {
                // The creator is read once from AddedUserID with the Any_USE_WITH_CARE option and
                // then kept; this getter does not notice later changes to AddedUserID, and only
                // clearing CreatedByUser_CACHED forces a new read.
                if (!CreatedByUser_CACHED)
                {
                    _CreatedByUser = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }

				#region Ticket and Callback Props

				private int _TicketID;
				public int TicketID
				{
						get
						{
								return _TicketID;
						}
						set
						{
								if (propertyChangeChecks(this, _TicketID, value, nameof(TicketID)))
								{
										_TicketID = value;
										afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
								}
						}
				}

				// ------------------------------------------------------------------------------------------------------------------------------------

				private bool _IsCallback;
				public bool IsCallback
				{
						get
						{
								return _IsCallback;
						}
						set
						{
								if (propertyChangeChecks(this, _IsCallback, value, nameof(IsCallback)))
								{
										_IsCallback = value;
										afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
								}
						}
				}

				// ------------------------------------------------------------------------------------------------------------------------------------

				private DateTime? _ReminderDate;
				/// <summary>
				/// Nullable so that a reminder can exist without a date; a null date makes
				/// ReminderStartDateTime null, and the start column is then saved as null.
				/// </summary>
				public DateTime? ReminderDate
				{
						get => _ReminderDate;
						set
						{
								if (propertyChangeChecks(this, _ReminderDate, value, nameof(ReminderDate)))
								{
										_ReminderDate = value;
										afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
								}
						}
				}

				// ------------------------------------------------------------------------------------------------------------------------------------

				private DateTime _ReminderTime;
				/// <summary>
				/// ReminderStartDateTime uses only the time-of-day part of this value, but the
				/// whole DateTime, date part included, is still saved in the ReminderTime column.
				/// </summary>
				public DateTime ReminderTime
				{
						get
						{
								return _ReminderTime;
						}
						set
						{
								if (propertyChangeChecks(this, _ReminderTime, value, nameof(ReminderTime)))
								{
										_ReminderTime = value;
										afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
								}
						}
				}

				// ------------------------------------------------------------------------------------------------------------------------------------

				public DateTime? ReminderStartDateTime
				{
						get
						{
								// Adds ReminderTime's time of day, as ticks, to ReminderDate: a
								// date at midnight with a time of 14:30 gives that date at 14:30.
								// A time already on ReminderDate is kept and added to, so 09:00
								// plus 14:30 gives 23:30 on the same day, and 18:00 plus 14:30
								// rolls over to 08:30 on the next day.
								DateTime? date = ReminderDate;
								if (date != null)
								{
										date = ReminderDate;
										return date.Value.AddTicks(ReminderTime.TimeOfDay.Ticks);
								}
								return null;
						}
				}

				/// <summary>
				/// An ID of -1 with no read options creates an empty, unsaved reminder; the
				/// constructor below skips the database read for it.
				/// </summary>
				public TTicketReminder() : this(-1, eReadOptions.none) { }

				public TTicketReminder(Int32 ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History keeping is turned off before the row is read, so it already applies to the
            // load and to every later save of this object.
            this._keepHistory = false;

            // Only positive IDs are read from the database; zero or negative IDs leave every field
            // at its default.
            if (ItemID > 0)
                ReadDatabase();
        }

        public override void Delete()
        {
            // The reminder itself is deleted first through the base class, which archives it as
            // DeleteMethod says; its Reminder rows are then found by this object's ID.
            base.Delete();

            // Matches Reminder rows whose foreigntable is the literal text [TicketReminder] and
            // whose foreignID is this reminder's ID, and loads them as TReminder objects before
            // deleting each one.
            foreach (TReminder reminder in TBase.GetList<TReminder>(Sql.Format("select * from [Reminder] where foreigntable = '[TicketReminder]' and foreignID = " + ID.ToString() + " {!dad}")))
            {
                // Locking is switched off on each child before its delete, so the child's own
                // delete runs without the per-object locking step.
                reminder.UseLockingForThisObject = false;
                reminder.Delete();
            }
        }

				#endregion

				// ------------------------------------------------------------------------------------------------------------------------------------

				public static List<TTicketReminder> GetList(Int32 ticketID)
        {
            // Returns every reminder whose TicketID matches; a ticket with no reminders gives an
            // empty list rather than null.
            return GetList(Sql.Format("select * from {0} where [TicketID]={1} {!dad}", DatabaseTableName, ticketID));
        }

        // ------------------------------------------------------------------------------------------------------------------------------------
        public static List<TTicketReminder> GetList(String sqlText)
        {
            // Runs the given SQL and turns each row into a TTicketReminder through LoadData; the
            // query must return the columns that LoadDataSpecific reads, or each missing column is
            // reported through MissingColumnError.
            TTicketReminder temp = new TTicketReminder();
            List<TTicketReminder> lst = new List<TTicketReminder>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            // Because count stays at -1, the limit check inside the loop never stops it, and every
            // row the query returns is loaded.
            int count = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);
                // A null reader gives an empty list; the return still passes through finally, so
                // GetListEnd runs on this path as well as after the loop.
                if (dbc.dataReader == null)
                    return lst;

                int freqCount = 0;
                while (dbc.dataReader.Read())
                {
                    freqCount = freqCount + 1;
                    // A new object is created for each row because LoadData fills the instance it
                    // is called on; each list entry is therefore a separate reminder.
                    temp = new TTicketReminder();
                    temp.LoadData(dbc.dataReader, false);
                    lst.Add(temp);

                    if (count >= 0)
                    {
                        if (freqCount >= count)
                            break;
                    }
                }
            }
            finally
            {
                //... shut down and return
                TSuperBase.GetListEnd(dbc, null);
            }
            return lst;
        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override eDeleteMethod DeleteMethod()
        {
            // Tells the base class to delete this type by archiving it.
            return eDeleteMethod.Archive;
        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList pars = new ArrayList();

            // Taken as a local copy because DoUpdate updates it by reference; it is copied back to
            // VersionNumber only after a write.
            int versionNumber = this.VersionNumber;
            // Nothing is written unless a tracked property changed or the save is a draft;
            // otherwise the ID and version number stay as they were.
            if (SomethingChanged || isDraft)
            {
                pars.Add(new TBase.columnInfo("TicketID", this.TicketID));
                pars.Add(new TBase.columnInfo("IsCallBack", this.IsCallback));
                pars.Add(new TBase.columnInfo("ReminderDate", this.ReminderDate));
                pars.Add(new TBase.columnInfo("ReminderTime", this.ReminderTime));
                // The derived start time is saved as its own column next to the date and time it
                // comes from, and null is written when there is no ReminderDate; it is not read
                // back on load, because the property recomputes it.
                if (ReminderStartDateTime != null)
                {
                    pars.Add(new TBase.columnInfo("ReminderStartDateTime", this.ReminderStartDateTime));
                }
                else
                {
                    pars.Add(new TBase.columnInfo("ReminderStartDateTime", null));
                }
                pars.Add(new TBase.columnInfo("Description", this.Description));

                // DoUpdate can return a different ID, which replaces this object's ID, and it
                // returns the new version number through versionNumber.
                ID = DoUpdate(pars, ref versionNumber, isDraft); // allow for ID change in method event

                this.VersionNumber = versionNumber;
            }
        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Loading writes the backing fields directly and bypasses the setters, so no
                // change checks or notifications run. The column names must match those in
                // UpdateSpecific, including the IsCallBack spelling.
                _TicketID = AssignValue(_TicketID, dr["TicketID"]);
                _IsCallback = AssignValue(_IsCallback, dr["IsCallBack"]);
                _ReminderDate = AssignValue(_ReminderDate, dr["ReminderDate"]);
                _ReminderTime = AssignValue(_ReminderTime, dr["ReminderTime"]);
                _Description = AssignValue(_Description, dr["Description"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // A missing column makes the reader's indexer throw IndexOutOfRangeException.
                // Fields assigned before that column keep their loaded values, later fields keep
                // their previous values, and the table name and message are passed on for
                // reporting.
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        // ------------------------------------------------------------------------------------------------------------------------------------

    }

    /// <summary>
    /// Records that one user was told about one ticket update, with an Acknowledged flag, a copy of
    /// the update type and the ticket ID, so notifications can be queried per ticket and user.
    /// </summary>
    public class TTicketUpdateNotification : TBase
    {
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketUpdateNotification)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TTicketUpdateNotification)].FriendlyName;

        // ====================================================================================================================================
        protected override String GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        // ====================================================================================================================================
        protected override String GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

				/// <summary>
				/// Saved by member name, so renaming a member of TTicketUpdate.eUpdateType changes
				/// how rows already holding the old name are read back.
				/// </summary>
				private TTicketUpdate.eUpdateType _UpdateType;
				[GarroraReportOptions(true, true, "Type")]
				public TTicketUpdate.eUpdateType UpdateType
				{
						get => _UpdateType;
						set
						{
								if (propertyChangeChecks(this, _UpdateType, value, nameof(UpdateType)))
								{
										_UpdateType = value;
										afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
								}
						}
				}

				private Int32 _TicketID;
        public Int32 TicketID
        {
            get
            {
                return _TicketID;
            }
            set
            {
                if (propertyChangeChecks(this, _TicketID, value, nameof(TicketID)))
                {
                    _TicketID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private Int32 _TicketUpdateID;
        public Int32 TicketUpdateID
        {
            get
            {
                return _TicketUpdateID;
            }
            set
            {
                if (propertyChangeChecks(this, _TicketUpdateID, value, nameof(TicketUpdateID)))
                {
                    _TicketUpdateID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private Int32 _UserID;
        public Int32 UserID
        {
            get
            {
                return _UserID;
            }
            set
            {
                if (propertyChangeChecks(this, _UserID, value, nameof(UserID)))
                {
                    _UserID = value;
                    // Clearing the cache flag makes the next NotifyUser read load the newly
                    // assigned user instead of the one cached for the old ID.
                    NotifyUser_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public String NotifyUserName
        {
            get
            {
                // Gives an empty string when no user could be loaded; NotificationInfo shows that
                // case as ???.
                if (NotifyUser != null)
                {
                    return NotifyUser.DisplayName;
                }
                else
                {
                    return String.Empty;
                }
            }
        }

        private TUser _NotifyUser;
        [GarroraCacheFlag]
        public bool NotifyUser_CACHED;

        public TUser NotifyUser
        {
            get 
            {
                if (!NotifyUser_CACHED)
                {
                    // Reset to null before loading, so a skipped or failed load never leaves an
                    // earlier user in place. IDs of zero or below and users that are not found
                    // both end as null, and that null is cached like any other result.
                    _NotifyUser = null;
                    try
                    {
                        if (UserID > 0)
                        {
                            _NotifyUser = new TUser(UserID, eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {

                    }
                    NotifyUser_CACHED = true;
                }
                return _NotifyUser;
            }
        }

        private Boolean _Acknowledged;
        public Boolean Acknowledged
        {
            get 
            {
                return _Acknowledged;
            }
            set 
            {
                if (propertyChangeChecks(this, _Acknowledged, value, nameof(Acknowledged)))
                {
                    _Acknowledged = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private TTicketUpdate _TicketUpdate;
        [GarroraCacheFlag]
        public bool TicketUpdate_CACHED;

        public TTicketUpdate TicketUpdate
        {
            get
            {
                if (!TicketUpdate_CACHED)
                {
                    // Same loading pattern as NotifyUser, but it reads the update with
                    // eReadOptions.Active; the cached update stays until TicketUpdate_CACHED is
                    // set false again.
                    _TicketUpdate = null;
                    if (TicketUpdateID > 0)
                    {
                        try
                        {
                            _TicketUpdate = new TTicketUpdate(TicketUpdateID, eReadOptions.Active);
                        }
                        catch (RecordNotFoundException) { }
                    }
                    TicketUpdate_CACHED = true;
                }
                return _TicketUpdate;
            }
        }

        // ====================================================================================================================================
        public TTicketUpdateNotification() : this(-1, eReadOptions.none) { }

        public TTicketUpdateNotification(Int32 ItemID, eReadOptions opt) : base (ItemID, opt)
        {
            this._keepHistory = false;

            // Only positive IDs trigger a read, with history keeping already turned off.
            if (ItemID > 0)
                ReadDatabase();
        }

				// -----------------------------------------------------------------------------------------------------------------------------------

				public static List<TTicketUpdateNotification> GetList(int ticketUpdateID)
				{
						// Matches on TicketUpdateID, not TicketID; TTicketUpdate uses it to load
						// its Notifications list and to find notifications to delete.
						return GetList(Sql.Format("select * from {0} where [TicketUpdateID]={1} {!dad} ", DatabaseTableName, ticketUpdateID));
				}

				// -----------------------------------------------------------------------------------------------------------------------------------

				public static List<TTicketUpdateNotification> GetList(int ticketID, int userID, bool includeAcknowledged = false)
				{
						string sql = "";
						// By default only unacknowledged notifications for the ticket and user are
						// returned; passing true drops the Acknowledged filter so that read ones
						// come back too.
						if (includeAcknowledged)
						{
								sql = Sql.Format("select * from {0} where [TicketID]={1} AND [UserID]={2} {!dad} ", DatabaseTableName, ticketID, userID);

						}
						else
						{
								sql = Sql.Format("select * from {0} where [TicketID]={1} AND [UserID]={2} and [Acknowledged]={false} {!dad} ", DatabaseTableName, ticketID, userID);
						}
						return GetList(sql);
				}

				// ------------------------------------------------------------------------------------------------------------------------------------

				private static List<TTicketUpdateNotification> GetList(String sqlText)
        {
            // The same row-by-row loader as TTicketReminder.GetList(string); it is private, so
            // callers can only reach it through the two typed queries above.
            TTicketUpdateNotification temp = new TTicketUpdateNotification();
            List<TTicketUpdateNotification> lst = new List<TTicketUpdateNotification>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int count = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);
                if (dbc.dataReader == null)
                    return lst;

                int freqCount = 0;
                while (dbc.dataReader.Read())
                {
                    freqCount = freqCount + 1;
                    temp = new TTicketUpdateNotification();
                    temp.LoadData(dbc.dataReader, false);
                    lst.Add(temp);

                    if (count >= 0)
                    {
                        if (freqCount >= count)
                            break;
                    }
                }
            }
            finally
            {
                //... shut down and return
                TSuperBase.GetListEnd(dbc, null);
            }
            return lst;
        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList pars = new ArrayList();

            int versionNumber = this.VersionNumber;
            if (SomethingChanged || isDraft)
            {
                pars.Add(new TBase.columnInfo("TicketID", this.TicketID));
                pars.Add(new TBase.columnInfo("TicketUpdateID", this.TicketUpdateID));
                pars.Add(new TBase.columnInfo("UserID", this.UserID));
                pars.Add(new TBase.columnInfo("Acknowledged", this.Acknowledged));
				// The enum is written as its member name, for example CallbackReminder, which
				// LoadDataSpecific parses back by name.
				pars.Add(new TBase.columnInfo("UpdateType", this.UpdateType.ToString()));


				ID = DoUpdate(pars, ref versionNumber, isDraft); // allow for ID change in method event

                this.VersionNumber = versionNumber;
            }
        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Fields are set directly, as in the other loaders, so loading does not run change
                // checks or notifications.
                _TicketID = AssignValue(_TicketID, dr["TicketID"]);
                _TicketUpdateID = AssignValue(_TicketUpdateID, dr["TicketUpdateID"]);
                _UserID = AssignValue(_UserID, dr["UserID"]);
                _Acknowledged = AssignValue(_Acknowledged, dr["Acknowledged"]);
				_UpdateType = TTicketUpdate.eUpdateType.FollowUp;
				// Enum.TryParse matches the text case-sensitively against member names and also
				// accepts a numeric string: 6 parses to CallbackReminder, because the members are
				// numbered from Chase at 0.
				Enum.TryParse<TTicketUpdate.eUpdateType>(AssignValue(TTicketUpdate.eUpdateType.FollowUp.ToString(), dr["UpdateType"]), out _UpdateType);
				

			}
			catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        // ------------------------------------------------------------------------------------------------------------------------------------

    }

    /// <summary>
    /// A timestamped entry in a ticket's history, typed by eUpdateType, optionally tied to a
    /// contact by ContactID, with per-user notifications linked to it by its ID.
    /// </summary>
    public class TTicketUpdate : TBase
    {
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketUpdate)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TTicketUpdate)].FriendlyName;

        // ====================================================================================================================================
        protected override String GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        // ====================================================================================================================================
        protected override String GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

				/// <summary>
				/// Values are saved by name rather than by number, so reordering members does not
				/// change what stored rows parse to, but renaming a member does.
				/// </summary>
				public enum eUpdateType
				{
						Chase,
						FollowUp,
						InformationReceived,
						AwaitingCustomer,
						Email,
						CompanyCallIn,
						CallbackReminder
				}

				
				private eUpdateType _UpdateType;
				[GarroraReportOptions(true, true, "Type")]
				public eUpdateType UpdateType
				{
						get => _UpdateType;
						set
						{
								if (propertyChangeChecks(this, _UpdateType, value, nameof(UpdateType)))
								{
										_UpdateType = value;
										afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
								}
						}
				}

				private String _Comments;
        [GarroraReportOptions(true, true, "Comments")]
        public String Comments
        {
            get
            {
                return _Comments;
            }
            set
            {
                if (propertyChangeChecks(this, _Comments, value, nameof(Comments)))
                {
                    _Comments = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _UpdateDateTime;
		[GarroraReportOptions(true, true, "Date/Time")]
        public DateTime UpdateDateTime
        {
            get
            {
                return _UpdateDateTime;
            }
            set
            {
                if (propertyChangeChecks(this, _UpdateDateTime, value, nameof(UpdateDateTime)))
                {
                    _UpdateDateTime = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private Int32 _TicketID;
        public Int32 TicketID
        {
            get
            {
                return _TicketID;
            }
            set
            {
                if (propertyChangeChecks(this, _TicketID, value, nameof(TicketID)))
                {
                    _TicketID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        

        private int _ContactID;
        public int ContactID
        {
            get
            {
                return _ContactID;
            }
            set
            {
                if (propertyChangeChecks(this, _ContactID, value, nameof(ContactID)))
                {
                    _ContactID = value;
                    // Clearing the cache flag makes the next Contact read use the new ID.
                    Contact_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public String NotificationInfo
        {
            get
            {
                // Joins one entry per notification, the display name plus Read or Unread,
                // separated by commas and wrapped in parentheses. Two notifications, one
                // acknowledged by a user shown as X and one unacknowledged with no loadable user,
                // give (X Read, ??? Unread); no notifications give an empty string.
                StringBuilder sb = new StringBuilder();

                // Reading Notifications can run its first database query here, and each
                // NotifyUserName can then load that notification's user.
                foreach (TTicketUpdateNotification notif in Notifications)
                {
                    String str = notif.NotifyUserName;
                    if (String.IsNullOrEmpty(str))
                    {
                        str = "???";
                    }
                    str = str + " " + (notif.Acknowledged ? "Read" : "Unread");

                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    sb.Append(str);
                }

                // sb stays empty only when there are no notifications, because each entry adds at
                // least Read or Unread.
                if (sb.Length == 0)
                {
                    return String.Empty;
                }
                else
                {
                    return "(" + sb.ToString() + ")";

                }
            }
        }

        private List<TTicketUpdateNotification> _Notifications;

        [GarroraCacheFlag]
        public bool Notifications_CACHED;

        public List<TTicketUpdateNotification> Notifications
        {
            get
            {
                // Loaded once by this update's ID and afterwards returned as the same list object;
                // notifications added to the database later are not seen until
                // Notifications_CACHED is cleared.
                if (!Notifications_CACHED)
                {
                    _Notifications = TTicketUpdateNotification.GetList(ID);
                    Notifications_CACHED = true;
                }
                return _Notifications;
            }
        }


        private TContact _Contact;
        [GarroraCacheFlag]
        public bool Contact_CACHED;

        public TContact Contact
        {
            get 
            {
                // Null for a ContactID of zero or below or when no contact row is found; the
                // result, null included, stays cached until ContactID changes or the flag is
                // cleared.
                if (!Contact_CACHED)
                {
                    _Contact = null;
                    if (ContactID > 0)
                    {
                        try
                        {
                            _Contact = new TContact(ContactID, eReadOptions.Archived); // avoids circular event issues with eReadOptions.Active
                        }
                        catch (RecordNotFoundException) { }
                    }
                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }

        // ====================================================================================================================================
        public TTicketUpdate() : this(-1, eReadOptions.none) { }

        public TTicketUpdate(Int32 ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            this._keepHistory = false;

            if (ItemID > 0)
                ReadDatabase();
        }

        // ------------------------------------------------------------------------------------------------------------------------------------
        public override void Delete()
        {
            // Deletes this update first and then each notification linked to it; those
            // notifications are queried fresh by ID rather than taken from the cached
            // Notifications list.
            base.Delete();

            foreach (TTicketUpdateNotification notification in TTicketUpdateNotification.GetList(ID))
            {
                // Locking is switched off on each notification before its delete, as for the
                // reminder children of TTicketReminder.
                notification.UseLockingForThisObject = false;
                notification.Delete();
            }
        }

				public static List<TTicketUpdate> GetList(Int32 ticketID)
        {
            // Returns every update whose TicketID matches, or an empty list when there are none.
            return GetList(Sql.Format("select * from {0} where [TicketID]={1} {!dad}", DatabaseTableName, ticketID));
        }

        // ------------------------------------------------------------------------------------------------------------------------------------
        private static List<TTicketUpdate> GetList(String sqlText)
        {
            // Same private row-by-row loader as the other two types: count stays at -1 so all rows
            // load, and GetListEnd runs in finally on every path.
            TTicketUpdate temp = new TTicketUpdate();
            List<TTicketUpdate> lst = new List<TTicketUpdate>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int count = -1;

            try
            {
                dbc = TSuperBase.GetListStart(sqlText);
                if (dbc.dataReader == null)
                    return lst;

                int freqCount = 0;
                while (dbc.dataReader.Read())
                {
                    freqCount = freqCount + 1;
                    temp = new TTicketUpdate();
                    temp.LoadData(dbc.dataReader, false);
                    lst.Add(temp);

                    if (count >= 0)
                    {
                        if (freqCount >= count)
                            break;
                    }
                }
            }
            finally
            {
                //... shut down and return
                TSuperBase.GetListEnd(dbc, null);
            }
            return lst;
        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override eDeleteMethod DeleteMethod()
        {
            // Updates are archived rather than removed when deleted through the base class.
            return eDeleteMethod.Archive;
        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override void UpdateSpecific(Boolean isDraft, int previousID)
        {
            ArrayList pars = new ArrayList();

            int versionNumber = this.VersionNumber;
            // Writes only when something changed or the save is a draft; UpdateDateTime is saved
            // as it stands and is not filled in here.
            if (SomethingChanged || isDraft)
            {
                pars.Add(new TBase.columnInfo("TicketID", this.TicketID));
                pars.Add(new TBase.columnInfo("UpdateDateTime", this.UpdateDateTime));
                pars.Add(new TBase.columnInfo("ContactID", this.ContactID));
				// Saved by member name, matching the TryParse in LoadDataSpecific.
				pars.Add(new TBase.columnInfo("UpdateType", this.UpdateType.ToString()));
				pars.Add(new TBase.columnInfo("Comments", this.Comments));


				ID = DoUpdate(pars, ref versionNumber, isDraft); // allow for ID change in method event

                this.VersionNumber = versionNumber;
            }

        }
        // ------------------------------------------------------------------------------------------------------------------------------------
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Direct field assignment, as in the other loaders; the Contact and Notifications
                // caches are not touched by loading.
                _TicketID = AssignValue(_TicketID, dr["TicketID"]);
                _UpdateDateTime = AssignValue(_UpdateDateTime, dr["UpdateDateTime"]);
                _ContactID = AssignValue(_ContactID, dr["ContactID"]);
                _Comments = AssignValue(_Comments, dr["Comments"]);
				_UpdateType = eUpdateType.FollowUp;
				// The stored name is parsed back with Enum.TryParse, case-sensitively and also
				// from numeric text; a row holding a name that no longer exists in eUpdateType
				// does not come back as that type.
				Enum.TryParse<eUpdateType>(AssignValue(eUpdateType.FollowUp.ToString(), dr["UpdateType"]), out _UpdateType ); 

				}
			catch (IndexOutOfRangeException ex)
            {
                // Reports the missing column with this type's table name; fields read before the
                // failing column keep their loaded values.
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        // ------------------------------------------------------------------------------------------------------------------------------------

    }
}
