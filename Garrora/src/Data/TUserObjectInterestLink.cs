/*
 * Represents a link row that ties an owner record, given by OwnerID and OwnerTable, to a foreign
 * record given by a table name and id, with an optional second foreign pair and an AllowEdits
 * flag. The linked objects, the reminder for a user link and the reminder notifications are loaded
 * on first access and cached behind public flags marked with GarroraCacheFlag. GetList reads the
 * rows for an owner and attaches the given parent object to each one. UpdateSpecific saves the
 * link row first, then adds, updates or deletes the already loaded notifications against the
 * link's id.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Collections.Generic;

using Garrora.Interfaces;
using Core;
using Core.Exceptions;

namespace Garrora.Data
{
    public class TUserObjectInterestLink : TBase
    {
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUserObjectInterestLink)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TUserObjectInterestLink)].FriendlyName;

        protected override string GetObjectFriendlyName
        { get { return FriendlyName; } }

        protected override string GetDatabaseTableName
        { get { return DatabaseTableName; } }

        /// <summary>
        /// Root is whatever FindRoot returns when it is asked for the IHasUserObjectInterestLinks
        /// type.
        /// </summary>
        public override TBase Root
        {
			get { return FindRoot(typeof(IHasUserObjectInterestLinks)); }
		}

        #region Properties
        /// <summary>
        /// These properties carry no DatabaseFieldName attribute. Their columns are written by name
        /// in UpdateSpecific and read by name in LoadDataSpecific, so a rename must change both
        /// places.
        /// </summary>
        private int _OwnerID;
		public int OwnerID
		{
			get {return _OwnerID ;}
			set
			{
				if (propertyChangeChecks(this, _OwnerID, value, "OwnerID"))
				{
					_OwnerID = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _OwnerTable;
		public string OwnerTable
		{
			get {return _OwnerTable ;}
			set
			{
				if (propertyChangeChecks(this, _OwnerTable, value, "OwnerTable"))
				{
					_OwnerTable = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private int _ForeignID;
		public int ForeignID
		{
			get {return _ForeignID ;}
			set
			{
				if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
				{
					_ForeignID = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _ForeignTable;
		public string ForeignTable
		{
			get {return _ForeignTable ;}
			set
			{
				if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
				{
					_ForeignTable = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private int _ForeignID2;
		public int ForeignID2
		{
			get {return _ForeignID2 ;}
			set
			{
				if (propertyChangeChecks(this, _ForeignID2, value, "ForeignID2"))
				{
					_ForeignID2 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private string _ForeignTable2;
		public string ForeignTable2
		{
			get {return _ForeignTable2 ;}
			set
			{
				if (propertyChangeChecks(this, _ForeignTable2, value, "ForeignTable2"))
				{
					_ForeignTable2 = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}
        private bool _AllowEdits;
		public bool AllowEdits
		{
			get {return _AllowEdits ;}
			set
			{
				if (propertyChangeChecks(this, _AllowEdits, value, "AllowEdits"))
				{
					_AllowEdits = value;
					afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        /// <summary>
        /// Reading this loads ReminderNotifications on first use. Notifications flagged
        /// InMemoryDeleted don't count, so a link whose only email notification is pending deletion
        /// reports false.
        /// </summary>
        public bool HasEmailNotifications
        {
            get
            {
                return this.ReminderNotifications.Find(
                    delegate(TReminderNotification o)
                    {
                        return (o.NotificationType == eReminderNotificationType.EMAIL) && (!o.InMemoryDeleted);
                    }
                    ) != null;
            }
        }

        public bool HasTextMessageNotifications
        {
            get
            {
                return this.ReminderNotifications.Find(
                    delegate(TReminderNotification o)
                    {
                        return (o.NotificationType == eReminderNotificationType.TEXT_MESSAGE) && (!o.InMemoryDeleted);
                    }
                    ) != null;
            }
        }
        
        /// <summary>
        /// The cache flag is public, so setting Reminder_CACHED back to false makes the next read
        /// query again.
        /// </summary>
        private TReminder _Reminder;
        [GarroraCacheFlag]
        public bool Reminder_CACHED = false;
        public TReminder Reminder
		{
			get
			{
				if (!Reminder_CACHED)
				{
					_Reminder = null;

					// A reminder is looked up only when the foreign record is a user; for any
					// other table Reminder stays null.
					if (ForeignTable == TUser.DatabaseTableName)
					{
						try
						{
							_Reminder = new TReminder(this.OwnerTable, this.OwnerID, _ForeignID); //ForeignID = UserID here
							// A reminder built with ID 0 is treated as absent, and a
							// RecordNotFoundException has the same effect. Any other exception
							// escapes before the flag is set, so the next read tries again.
							if (_Reminder != null && _Reminder.ID == 0) _Reminder = null; //RECORD DOES NOT EXIST
						}
						catch (RecordNotFoundException)
						{
							//IGNORE - REMINDER IS NOT SET, ALL IS WELL
						}
					}

					// The flag is set even when no reminder was found, so a null result is cached
					// too.
					Reminder_CACHED = true;
				}

				return _Reminder;
			}
		}

        /// <summary>
        /// True only when the lazy Reminder lookup produced an object, and reading this property
        /// performs that lookup.
        /// </summary>
        public bool ReminderCreated
        {
            get
            {
                if (Reminder == null)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
        }

        private List<TReminderNotification> _ReminderNotifications;
        [GarroraCacheFlag]
        public bool ReminderNotifications_CACHED = false;
        public List<TReminderNotification> ReminderNotifications
        {
            get
            {
                if (!ReminderNotifications_CACHED)
                {
                    // Notifications are fetched by this link's ID with the link as parent. The
                    // list is cached even when empty, and it is this list that UpdateSpecific
                    // later saves.
                    _ReminderNotifications = TReminderNotification.GetList(ID, this);

                    ReminderNotifications_CACHED = true;
                }
                return _ReminderNotifications;
            }
        }

        private TBase _ForeignObject2;
        [GarroraCacheFlag]
        public bool ForeignObject2_CACHE = false;
        public TBase ForeignObject2
        {
			get
            {
                if (!ForeignObject2_CACHE)
                {
                    // Only the company table is recognized for the second foreign pair. For any
                    // other value the cached object stays null, and ForeignDisplayName then shows
                    // the contact alone.
                    if (ForeignTable2 == TCompany.DatabaseTableName)
                    {
                        _ForeignObject2 = new TCompany(ForeignID2, eReadOptions.MostRecent);
                    }

                    ForeignObject2_CACHE = true;
                }
                return _ForeignObject2;
            }
		}

		private TBase _ForeignObject;
        [GarroraCacheFlag]
        public bool ForeignObject_CACHE = false;
        public TBase ForeignObject
        {
			get
            {
                if (!ForeignObject_CACHE)
                {
                    if (ForeignTable == TUser.DatabaseTableName)
                    {
						// A user link with ForeignID -1 gets an in-memory TUser named <All Users>
						// instead of a database read.
						if (ForeignID == -1)
						{
							_ForeignObject = new TUser();
							((TUser)_ForeignObject).UserName = "<All Users>";
						}
						else
						{
							_ForeignObject = new TUser(ForeignID, eReadOptions.Any_USE_WITH_CARE);
						}
                    }
                    else if (ForeignTable == TGroup.DatabaseTableName)
                    {
                        _ForeignObject = new TGroup(ForeignID, eReadOptions.Any_USE_WITH_CARE);

                    }
                    else if (ForeignTable == TCompany.DatabaseTableName)
                    {
                        _ForeignObject = new TCompany(ForeignID, eReadOptions.Any_USE_WITH_CARE);

                    }
                    else if (ForeignTable == TContact.DatabaseTableName)
                    {
                        _ForeignObject = new TContact(ForeignID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    else if (ForeignTable == TClassification.DatabaseTableName)
                    {
                        // A table name that matches no branch leaves _ForeignObject null, and that
                        // null is cached just like a found object.
                        _ForeignObject = new TClassification(ForeignID, eReadOptions.Any_USE_WITH_CARE);
                    }

                    ForeignObject_CACHE = true;
                }

                return _ForeignObject;
            }
		}

        #region Other Fields

        /// <summary>
        /// The text depends on ForeignTable. A null object gives a table-and-id message, and groups
        /// get a Group prefix. Contacts append the second foreign object after a comma when one
        /// exists. Classifications use ToString, and any other table uses DisplayName.
        /// </summary>
        public string ForeignDisplayName
        {
			get
			{
                if (this.ForeignObject == null)
                {
                    return ForeignTable + " " + ForeignID.ToString() + "not found";
                }

                if (ForeignTable == TGroup.DatabaseTableName)
                {
                    return "Group : " + ForeignObject.DisplayName;
                }
                else if (ForeignTable == TCompany.DatabaseTableName)
                {
                    return ForeignObject.DisplayName;
                }
                else if (ForeignTable == TContact.DatabaseTableName)
                {
                    // For a contact whose second pair names the company table, the result reads as
                    // the contact's display name, a comma, then the company's display name.
                    if (ForeignObject2 != null)
                    {
                        return ForeignObject.DisplayName + ", " + ForeignObject2.DisplayName;
                    }
                    else
                    {
                        return ForeignObject.DisplayName;
                    }
                }
                else if (ForeignTable == TClassification.DatabaseTableName)
                {
                    return ForeignObject.ToString();
                }
                else
                {
                    return ForeignObject.DisplayName;
                }
            }
        }

        #endregion
        #endregion

		public TUserObjectInterestLink()
			: this(-1, eReadOptions.none)
		{
		}

        /// <summary>
        /// Only a positive id reads from the database, and history is turned off before that read.
        /// </summary>
        public TUserObjectInterestLink(Int32 ItemID,
			  eReadOptions opt)
			: base(ItemID, opt)
		{
			_keepHistory = false;
			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}

        public static List<TUserObjectInterestLink> GetList(int ownerID, string ownerTable, TBase parentObject)
        {
			// {0} is used twice, as the table and as the qualifier of OwnerID. The owner table has
			// its single quotes doubled and the id is added as a plain number, and both are joined
			// into the text before Sql.Format runs.
			return GetList(Sql.Format("select * from {0}"
                + " where {0}.[OwnerID]=" + ownerID.ToString()
                + " AND [OwnerTable]='" + (ownerTable ?? "").Replace("'", "''") + "' " +
                "{!dad} ", DatabaseTableName), parentObject);
		}

        public static List<TUserObjectInterestLink> GetList()
        {
			return GetList(Sql.Format("select * from {0} where 1=1 {!dad} ", DatabaseTableName), null);
		}

        /// <summary>
        /// GetListEnd runs in finally on every path, and a null reader gives an empty list. Rows
        /// keep the order the database returns, with no sort afterwards.
        /// </summary>
        private static List<TUserObjectInterestLink> GetList(string sqlText, TBase parentObject)
        {
			TUserObjectInterestLink retItem = new TUserObjectInterestLink();
			List<TUserObjectInterestLink> retList = new List<TUserObjectInterestLink>();

			TSuperBase.DbContainer dbInfo = new TSuperBase.DbContainer();

			int lastN = -1;

			try
			{
				dbInfo = TSuperBase.GetListStart(sqlText, null, null, false);

				if (dbInfo.dataReader == null)
				{
					return retList;
				}

				int numRead = 0;
				while (dbInfo.dataReader.Read())
				{
					numRead++;

					retItem = new TUserObjectInterestLink();
					retItem.LoadData(dbInfo.dataReader, false);
					// Each link gets the caller's parent object, which is null when called from
					// the parameterless GetList.
					retItem.ParentObject = parentObject;

					retList.Add(retItem);

					if (lastN >= 0 && numRead >= lastN)
					{
						break;
					}
				}
			}
			finally
			{
				TSuperBase.GetListEnd(dbInfo, null);
			}

			return retList;
		}

		/// <summary>
		/// Links are removed with the Delete method rather than archived.
		/// </summary>
		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Delete;
		}

        /// <summary>
        /// Checks the link's own changes first and the notifications only after that. Reading
        /// ReminderNotifications here loads them from the database if they are not yet cached.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                bool returnValue = false;

                if (this.SomethingChanged)
                {
                    returnValue = true;
                }
                else
                {
                    foreach (TReminderNotification thisModel in ReminderNotifications) if (thisModel.SomethingChangedDeep) { returnValue = true; break; }
                }

                return returnValue;
            }
        }
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
		    var cols = new ArrayList();
			int vn = VersionNumber;
            
			if (SomethingChanged || isDraft)
			{
				cols.Add(new columnInfo("OwnerID", OwnerID));
				cols.Add(new columnInfo("OwnerTable", OwnerTable));
				cols.Add(new columnInfo("ForeignID", ForeignID));
				cols.Add(new columnInfo("ForeignTable", ForeignTable));
				cols.Add(new columnInfo("ForeignID2", ForeignID2));
				cols.Add(new columnInfo("ForeignTable2", ForeignTable2));
				cols.Add(new columnInfo("AllowEdits", AllowEdits));

				// The link row is saved before the notifications, so this.ID is set by the time
				// they are stamped with it below.
				ID = base.DoUpdate(cols, ref vn, isDraft);

				VersionNumber = vn;
			}

            // The field is tested instead of the property, so saving never loads notifications
            // that were never read; only an already loaded list is written.
            if (_ReminderNotifications != null)
            {
                foreach (TReminderNotification child in _ReminderNotifications)
                {
                    if (child.SomethingChanged && (!child.InMemoryDeleted))
                    {
                        // New notifications, with an ID of 0 or below, are added first. Then every
                        // changed notification not marked deleted is linked to this ID and
                        // updated.
                        if (child.ID <= 0)
                        {
                            child.Add(false);
                        }
                        child.UserObjectInterestLinkID = this.ID;
                        child.Update();
                    }

                    // Only notifications that already have a database id and are marked deleted
                    // get deleted. A new notification marked deleted is neither added nor deleted.
                    if (child.ID > 0 && child.InMemoryDeleted)
                    {
                        child.Delete();
                    }
                }
            }
		}


		/// <summary>
		/// Fields are set directly, skipping the setters. A missing column throws
		/// IndexOutOfRangeException from the reader indexer, which is reported with the table name,
		/// and the fields after it keep their old values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				_OwnerID = AssignValue(_OwnerID, dr["OwnerID"]);
				_OwnerTable = AssignValue(_OwnerTable, dr["OwnerTable"]);
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
				_ForeignID2 = AssignValue(_ForeignID2, dr["ForeignID2"]);
				_ForeignTable2 = AssignValue(_ForeignTable2, dr["ForeignTable2"]);
				_AllowEdits = AssignValue(_AllowEdits, dr["AllowEdits"]);
			}
			catch (System.IndexOutOfRangeException ex)
			{
				MissingColumnError(DatabaseTableName, ex.Message);
			}
		}

    }
}
