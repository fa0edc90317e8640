using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Collections;
using Core.Exceptions;

namespace Garrora.Data
{
    public class TReminderNotification : TBase
    {
        #region fields

        private int _ContactItemID;
        private int _UserObjectInterestLinkID;
        private eReminderNotificationType _NotificationType; // compatability only, now uses ContactItem.ContactType to determine type
        private string _NotificationValue;
        private bool _NotificationSent;

        #endregion

        #region local child fields
        private TContactItem _ContactItem;
        [GarroraCacheFlag]
        public bool ContactItem_CACHED;
        #endregion
        #region local parent fields

        private TReminder _Reminder;
        [GarroraCacheFlag]
        public bool Reminder_CACHED;

        #endregion

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        public override TBase Root
        {
            get { return FindRoot(typeof(TDiary)); }
        }
        #region properties

        public int ContactItemID
        {

            get
            {
                return _ContactItemID;
            }
            set
            {
                if (propertyChangeChecks(this, _ContactItemID, value, "ContactItemID"))
                {
                    _ContactItemID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }

        }
        public int UserObjectInterestLinkID
        {

            get
            {
                return _UserObjectInterestLinkID;
            }
            set
            {
                if (propertyChangeChecks(this, _UserObjectInterestLinkID, value, "UserObjectInterestLinkID"))
                {
                    _UserObjectInterestLinkID = value;                    
                    // It seems unnecisary to perform LinkID validation here              
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }

        }
        /// <summary>
        /// In compatability mode, this it only used if there is no contact item linked. CA-3365:
        /// Notification type is now worked out dynamically based on the details of the specified contact item using existing fields:
        /// ContactItem.ContactType = eContactMethod.EMail, THEN eReminderNotificationType.EMAIL
        /// ContactItem.ContactType = eContactMethod.Telephone or ContactItem.ContactType = eContactMethod.Mobile, THEN eReminderNotificationType.TEXT_MESSAGE.
        /// Otherwise set to NONE
        /// </summary>
        /// <remarks>
        /// ContactItems are joined using ContactItemID and if NOT 0 will take precedence over this this NotificationType
        /// This nature of this field can accomodate future changes for other Notification methods/media:
        /// -a telephone call, radio paging or other message that does not include a text component (NONE)
        /// -the IP address of an advanced mulit-channel system (Reserved)
        /// -push notifications (APP)
        /// -Facebook or other social media messages (SOCIAL_MEDIA)
        /// -postal, carrier pidgon, telegram or snail mail (MAIL)
        /// </remarks>
        public eReminderNotificationType NotificationType
        {
            get
            {
                // A loaded contact item always overrides the stored type, so setting
                // NotificationType has no visible effect while a contact item resolves.
                if (ContactItem != null)
                {
                    if (ContactItem.ContactType == eContactMethod.Email)
                    {
                        return eReminderNotificationType.EMAIL;
                    }
                    else if ((ContactItem.ContactType == eContactMethod.Telephone) || (ContactItem.ContactType == eContactMethod.Mobile))
                    {
                        return eReminderNotificationType.TEXT_MESSAGE;
                    }
                    else
                    {
                        // Contact methods other than email, telephone or mobile give NONE, even if
                        // a different type was stored.
                        return eReminderNotificationType.NONE;
                    }
                }
                else
                {
                    return _NotificationType;
                }
            }
            set
            {
                if (propertyChangeChecks(this, _NotificationType, value, "NotificationType"))
                {
                    _NotificationType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public override string DisplayName
        {
            get
            {
                if (ContactItem != null)
                {
                    return ContactItem.ToString();
                }
                else
                {
                    return NotificationValue;
                }
            }
        }
        /// <summary>
        /// The value of the notification (email, mobile etc) IF the ContactItemID is 0
        /// </summary>
        /// <remarks>
        /// ContactItems are joined using ContactItemID and if NOT 0 will take precedence over this this NotificationValue.  Future changes will consider removing this field </remarks>
        [DatabaseFieldName("NotificationValue")]
        public string NotificationValue
        {
            get
            {
                return _NotificationValue;
            }
            set
            {
                if (propertyChangeChecks(this, _NotificationValue, value, "NotificationValue"))
                {
                    _NotificationValue = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // DisplayName falls back to NotificationValue, so listeners are told it
                    // changed as well.
                    afterPropertyChanged("DisplayName");
                }
            }
        }


        /// <summary>
        /// A flag that indicates if the notification has been handled (after a reminder launch)
        /// </summary>        
        /// <remarks>
        /// This is not known at creation time, only after processing or non-processing of the reminders
        /// </remarks>
        public bool NotificationSent
        {
            get
            {
                return _NotificationSent;
            }
            set
            {
                if (propertyChangeChecks(this, _NotificationSent, value, "NotificationSent"))
                {
                    _NotificationSent = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region local child properties

        /// <summary>
        /// The Contact in Central Admin that this notification's NotificationValue refers to.
        /// If ContactItem is null, then NotificationValue will be used as the notification target instead
        /// </summary>
        public TContactItem ContactItem
        {
            get
            {
                if (!ContactItem_CACHED)
                {
                    // Reads with Any_USE_WITH_CARE, so draft or deleted contact items can still
                    // load and drive NotificationType and DisplayName.
                    _ContactItem = new TContactItem(ContactItemID, eReadOptions.Any_USE_WITH_CARE);
                    // An ID of 0 or below (including ContactItemID 0) yields null, which switches
                    // NotificationType and DisplayName back to the stored fields.
                    if (_ContactItem.ID <= 0)
                    {   // if the contact item wasn't loaded successfully, don't assign it.
                        _ContactItem = null;
                    }
                    // The result is cached even when null, so changing ContactItemID afterwards
                    // does not reload the item unless ContactItem_CACHED is cleared.
                    ContactItem_CACHED = true;
                }

                return _ContactItem;
            }
        }
        public bool IsCustomNotification
        {
            get
            {
                // Custom means no contact item is referenced, so NotificationValue holds the
                // target; this checks only the ID, not whether the item loads.
                if (ContactItemID <= 0)
                { return true; }
                return false;
            }
        }
        #endregion
        #region local parent properties

      
        public TReminder Reminder
        {
            get
            {
                if (!Reminder_CACHED)
                {
                    _Reminder = null;
                    try
                    { 
                            // The reminder is looked up by this table's name and this record's ID;
                            // the meaning of the third argument is not shown here.
                            _Reminder = new TReminder(DatabaseTableName, ID, 0);                        
                            // A reminder that comes back with ID 0 is treated as absent.
                            if (_Reminder != null && _Reminder.ID == 0)
                            {
                            _Reminder = null;
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                        // ignore, is possible the observed record references a record that has been changed and 
                        // its records copied so we can't honestly expect to find the same reminder record
                    } 
                                        
                    // Like ContactItem, a missing reminder is cached as null until Reminder_CACHED
                    // is reset.
                    Reminder_CACHED = true;
                }

                return _Reminder;
            }
        }
        /// <summary>
        /// Indicates if there is a reminder associated with this reminder notification
        /// </summary>
        public bool ReminderCreated
        {
            get
            {
                if (Reminder == null)
                { return false; }
                 
                return true;
            }                
        }
        #endregion

        #region constructors
        public TReminderNotification() : this(-1, eReadOptions.none) { }

        public TReminderNotification(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Notifications are saved without record locking or history.
            UseLockingForThisObject = false;
            _keepHistory = false;
           
            // An ID of 0 or below builds an empty, unsaved object without touching the database.
            if (ItemID > 0)
                ReadDatabase();
        }
        #endregion

        #region static functions
        public static List<TReminderNotification> GetList()
        {
            return GetList(Sql.Format("select * from {0} ",
                DatabaseTableName), null);
        }

        /// <summary>
        /// parentObject is set as the ParentObject of each returned item.
        /// </summary>
        public static List<TReminderNotification> GetList(int userObjectInterestLinkID, TBase parentObject)
        {
            // Deleted and draft rows are filtered out by the Sql.Format placeholders.
            return GetList(Sql.Format("select * from {0} where {0}.[UserObjectInterestLinkID]={1} {!deleted} {!draft}",
                DatabaseTableName, userObjectInterestLinkID), parentObject);
        }
        private static List<TReminderNotification> GetList(string sqlText, TBase parentObject)
        {

            TReminderNotification obj = new TReminderNotification();
            List<TReminderNotification> list = new List<TReminderNotification>();
            TSuperBase.DbContainer con = new TSuperBase.DbContainer();
            // myCount stays -1, so the row limit never applies and every row is read.
            int myCount = -1;
            try
            {
                con = TSuperBase.GetListStart(sqlText);
                // A null reader means no result set, and an empty list is returned.
                if (con.dataReader == null)
                {
                    return list;
                }
                int count = 0;
                while (con.dataReader.Read())
                {
                    count++;
                    obj = new TReminderNotification();
                    obj.LoadData(con.dataReader);
                    if (parentObject != null)
                    {
                        obj.ParentObject = parentObject;
                    }
                    list.Add(obj);
                    if (myCount >= 0 && count >= myCount)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs on every path, including the early return, so the connection is always
                // handed back.
                TSuperBase.GetListEnd(con);
            }

            return list;
        }

        #endregion

        #region hidden accessors

        /// <summary>
        /// Used by DataSave to determine if Delete should mean Deleted or Archived
        /// </summary>
        /// <returns></returns>
        protected override eDeleteMethod DeleteMethod()
        {
            // Unlike diary exceptions, notifications are deleted rather than archived.
            return eDeleteMethod.Delete;
        }

        /// <summary>
        /// Do Not call this manually.  Call DataSave instead
        /// </summary>
        /// <param name="isDraft"></param>
        /// <param name="previousID"></param>
        protected override void UpdateSpecific(Boolean isDraft, Int32 previousID)
        {
            ArrayList list = new ArrayList();
            int TempVersion = VersionNumber;
            // A draft save writes all columns even when nothing changed.
            if (SomethingChanged | isDraft)
            {
                list.Add(new columnInfo("ContactItemID", ContactItemID));
                list.Add(new columnInfo("UserObjectInterestLinkID", UserObjectInterestLinkID));
                // The derived type is saved, not only the stored field, so with a contact item
                // present the saved value reflects its contact method.
                list.Add(new columnInfo("NotificationType", NotificationType.ToString()));
                list.Add(new columnInfo("NotificationValue", NotificationValue));
                list.Add(new columnInfo("NotificationSent", NotificationSent));

                // DoUpdate may return a new ID (for example on first insert), so ID and
                // VersionNumber are both taken from it.
                ID = DoUpdate(list, ref TempVersion, isDraft);
                VersionNumber = TempVersion;
            }
        }

        /// <summary>
        /// Do Not call this manually.  Calling LoadData loads all database values into the class objects.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _UserObjectInterestLinkID = AssignValue(_UserObjectInterestLinkID, dr["UserObjectInterestLinkID"]);
                _ContactItemID = AssignValue(_ContactItemID, dr["ContactItemID"]);
                _NotificationValue = AssignValue(_NotificationValue, dr["NotificationValue"]);
                _NotificationSent = AssignValue(_NotificationSent, dr["NotificationSent"]);

                string NotificationType = "";
                NotificationType = AssignValue(NotificationType, dr["NotificationType"]);
                // The type is stored as the enum name; any unrecognised text, including empty,
                // loads as NONE.
                if (NotificationType == eReminderNotificationType.EMAIL.ToString())
                { _NotificationType = eReminderNotificationType.EMAIL; }
                else if (NotificationType == eReminderNotificationType.TEXT_MESSAGE.ToString())
                { _NotificationType = eReminderNotificationType.TEXT_MESSAGE; }
                else
                { _NotificationType = eReminderNotificationType.NONE; }
              
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column is reported rather than thrown, so fields read before it keep
                // their values and later ones keep defaults.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }


        #endregion

        /// <summary>
        /// Table and friendly names come from the shared metadata once, when the type is first
        /// used, and are hidden from base-class statics with new.
        /// </summary>
        public new static string DatabaseTableName = TConst.ObjectMetadata[typeof(TReminderNotification)].DatabaseTable;
        public new static string FriendlyName = TConst.ObjectMetadata[typeof(TReminderNotification)].FriendlyName;
    }



    /// <summary>
    /// Records a change to, or removal of, one occurrence of a recurring diary entry, linked to its
    /// diary by DiaryID.
    /// </summary>
    public class TDiaryException : TBase
    {
        #region fields
        private int _DiaryID;
        private DateTime _Start;
        private DateTime _End;
        private DateTime _ExceptionStart;
        private DateTime _ExceptionEnd;
        private bool _DeletedOccurrence;
        #endregion

        protected override string GetObjectFriendlyName => FriendlyName;

        protected override string GetDatabaseTableName => DatabaseTableName;
        #region properties
        /// <summary>
        /// Logical child foreign key reference to the parent TDiary class.
        /// </summary>
        public int DiaryID
        {
            get
            {
                return _DiaryID;
            }
            set
            {
                if (propertyChangeChecks(this, _DiaryID, value, "DiaryID"))
                {
                    _DiaryID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Start of the diary item being excepted
        /// </summary>
        public DateTime Start
        {

            get
            {
                return _Start;
            }
            set
            {
                if (propertyChangeChecks(this, _Start, value, "Start"))
                {
                    _Start = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }

        }
        /// <summary>
        /// End of the diary item being excepted
        /// </summary>
        public DateTime End
        {

            get
            {
                return _End;
            }
            set
            {
                if (propertyChangeChecks(this, _End, value, "End"))
                {
                    _End = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }

        }
        /// <summary>
        /// STart date for the exception - where this eex cepton spans time. For CA-3592
        /// </summary>
        public DateTime ExceptionStart
        {

            get
            {
                return _ExceptionStart;
            }
            set
            {
                if (propertyChangeChecks(this, _ExceptionStart, value, "ExceptionStart"))
                {
                    _ExceptionStart = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }

        }
        /// <summary>
        /// End date for the exception -  where this eex cepton spans time. For CA-3592
        /// </summary>
        public DateTime ExceptionEnd
        {

            get
            {
                return _ExceptionEnd;
            }
            set
            {
                if (propertyChangeChecks(this, _ExceptionEnd, value, "ExceptionEnd"))
                {
                    _ExceptionEnd = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }

        }
        public bool DeletedOccurrence
        {

            get
            {
                return _DeletedOccurrence;
            }
            set
            {
                if (propertyChangeChecks(this, _DeletedOccurrence, value, "DeletedOccurrence"))
                {
                    _DeletedOccurrence = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }

        }
        public bool ChangedOccurrence
        {
            get
            {
                // Derived from DeletedOccurrence: every exception is either a deleted or a changed
                // occurrence, never both.
                return !DeletedOccurrence;
            }
            set
            {
                // Goes through DeletedOccurrence so the same change checks and notifications
                // apply.
                DeletedOccurrence = !value;
            }
        }
        #endregion
        #region constructors
        public TDiaryException() :
            this(-1, eReadOptions.none)
        {
        }

        public TDiaryException(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History is not kept for diary exceptions; unlike notifications, locking is left at
            // the base default.
            _keepHistory = false;
            if (ItemID > 0)
                ReadDatabase();
        }
        #endregion

        #region static functions
        public static List<TDiaryException> GetList(int diaryID)
        {
            // diaryID is an int, so concatenating it cannot add anything but digits to the query.
            return GetList(Sql.Format("select * from {0} where {0}.[DiaryID]=" + diaryID.ToString() +" {!dad}",
                DatabaseTableName));
        }
        public static List<TDiaryException> GetList()
        {
            // 1=1 gives the placeholder a WHERE clause to attach its filter to.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}",
                DatabaseTableName));
        }

        private static List<TDiaryException> GetList(string sqlText)
        {
            TDiaryException obj = new TDiaryException();
            List<TDiaryException> list = new List<TDiaryException>();
            TSuperBase.DbContainer con = new TSuperBase.DbContainer();
            // As in TReminderNotification, the limit is never set, so every row is read.
            int myCount = -1;
            try
            {
                con = GetListStart(sqlText);
                if (con.dataReader == null)
                {
                    return list;
                }
                int count = 0;
                while (con.dataReader.Read())
                {
                    count++;
                    obj = new TDiaryException();
                    obj.LoadData(con.dataReader);
                    list.Add(obj);
                    if (myCount >= 0 && count >= myCount)
                    {
                        break;
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(con);
            }

            return list;
        }

        #endregion

        #region hidden accessors

        /// <summary>
        /// Used by DataSave to determine if Delete should mean Deleted or Archived
        /// </summary>
        /// <returns></returns>
        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting archives the record rather than removing it.
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Do Not call this manually.  Call DataSave instead
        /// </summary>
        /// <param name="isDraft"></param>
        /// <param name="previousID"></param>
        protected override void UpdateSpecific(Boolean isDraft, Int32 previousID)
        {
            ArrayList list = new ArrayList();
            int TempVersion = VersionNumber;
            // A draft save writes all columns even when nothing changed.
            if (SomethingChanged | isDraft)
            {
                list.Add(new columnInfo("DiaryID", DiaryID));
                list.Add(new columnInfo("Start", Start));
                list.Add(new columnInfo("End", End));
                list.Add(new columnInfo("ExceptionStart", ExceptionStart));
                list.Add(new columnInfo("ExceptionEnd", ExceptionEnd));
                list.Add(new columnInfo("DeletedOccurrence", DeletedOccurrence));

                ID = DoUpdate(list, ref TempVersion, isDraft);
                VersionNumber = TempVersion;
            }
        }

        /// <summary>
        /// Do Not call this manually.  Calling LoadData loads all database values into the class objects.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _DiaryID = AssignValue(_DiaryID, dr["DiaryID"]);
                _Start = AssignValue(_Start, dr["Start"]);
                _End = AssignValue(_End, dr["End"]);
                _ExceptionStart = AssignValue(_ExceptionStart, dr["ExceptionStart"]);
                _ExceptionEnd = AssignValue(_ExceptionEnd, dr["ExceptionEnd"]);
                _DeletedOccurrence = AssignValue(_DeletedOccurrence, dr["DeletedOccurrence"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column is reported, and the fields after it keep their current values.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }


        #endregion

        public new static string DatabaseTableName = TConst.ObjectMetadata[typeof(TDiaryException)].DatabaseTable;
        public new static string FriendlyName = TConst.ObjectMetadata[typeof(TDiaryException)].FriendlyName;

    }
}
