/*
 * Links a set of TUserObjectInterestLink children to one foreign record, identified by
 * ForeignTable and ForeignID and labelled with an eContainerContext. ForeignObject resolves that
 * table/ID pair to a typed object by comparing ForeignTable with each candidate type's
 * DatabaseTableName. ReminderSource, EnableReminders and RemindAllUsers take their values from
 * that object. Child links load lazily on first access and are then cached. UpdateSpecific saves
 * the container's own columns first, so that each child can be stamped with the container's ID,
 * and then adds, updates or deletes each loaded child. SomethingChangedDeep reports a change if
 * this container or any loaded child has changed.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Collections.Generic;
using Garrora.Interfaces;
namespace Garrora.Data
{
    public class TUserObjectInterestLinkContainer : TBase, IHasUserObjectInterestLinks
    {
		#region Context enum
        /// <summary>
        /// Each value is stored as its name: UpdateSpecific writes ToString() and LoadDataSpecific
        /// uses Enum.Parse. Renaming a member therefore changes what gets written. Existing rows
        /// with the old name then fail to parse and load as NONE.
        /// </summary>
        public enum eContainerContext
        {
            NONE,
            Vehicle_MOT,
            Vehicle_INSURANCE,
            Vehicle_TAX,
            Vehicle_SERVICE,
            Equipment_WarrantyExpiry,
            Tool_WARRANTY,
            Tool_CALBRATION,
            Tool_SERVICE,
            FGas_LEAKTEST,
            FGas_WARRANTY,
            Qualification_VALID,
            Qualification_TRAINING_DUE,
			Qualification_TRAINING_ACTUAL,
            Certificate_Reminder
        }
        #endregion
        #region Fields
        /// <summary>
        /// LoadDataSpecific fills these fields directly, without the setters' change checks.
        /// </summary>
        private Int32 _ForeignID;
        private String _ForeignTable;
        private eContainerContext _ContainerContext;

        #endregion
        #region Properties
        /// <summary>
        /// Resolved once from TConst.ObjectMetadata. It is also passed as the owner table when
        /// loading child links and is stamped onto each child on save.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUserObjectInterestLinkContainer)].DatabaseTable ;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TUserObjectInterestLinkContainer)].FriendlyName ;
		
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}
		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}
        /// <summary>
        /// ForeignObject loads nothing while this value is 0 or negative.
        /// </summary>
        public Int32 ForeignID
        {
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value, "ForeignID"))
                {
                    _ForeignID = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _ForeignID; }
        }
                
        /// <summary>
        /// ForeignObject compares this string with ==, which is exact and case-sensitive. The value
        /// must equal one of the candidate types' DatabaseTableName values, or ForeignObject stays
        /// null.
        /// </summary>
        public String ForeignTable
        {
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value, "ForeignTable"))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _ForeignTable; }
        }
             
        public eContainerContext ContainerContext
        {
            set
            {
                if (propertyChangeChecks(this, _ContainerContext, value, "ContainerContext"))
                {
                    _ContainerContext = value;
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
            get { return _ContainerContext; }
        }
        #endregion
        #region ReferencedProperties

        /// <summary>
        /// Only tools and refrigerant systems supply their own ReminderSource, and a cylinder
        /// always gives Cylinder. Every other foreign type, or no foreign object at all, gives
        /// Unknown.
        /// </summary>
        public eReminderSource ReminderSource
        {
            get
            {
                eReminderSource result = eReminderSource.Unknown;
                if (ForeignObject != null)
                {
                    if (ForeignObject is TTool) { result = (ForeignObject as TTool).ReminderSource; }
                    if (ForeignObject is TRefrigerentSystem) { result = (ForeignObject as TRefrigerentSystem).ReminderSource; }
                    if (ForeignObject is TCylinder) { result = eReminderSource.Cylinder; }
                }
                return result;
            }
        }

        /// <summary>
        /// Only a TTool foreign object supplies this flag; any other type or a null object gives
        /// false.
        /// </summary>
        public bool EnableReminders
        {
            get
            {
                bool result = false;
                if (ForeignObject != null && ForeignObject is TTool)
                {
                    return (ForeignObject as TTool).EnableReminders;
                }
                return result;
            }
        }

        /// <summary>
        /// Works the same way as EnableReminders: the value comes from a TTool, and anything else
        /// gives false.
        /// </summary>
        public bool RemindAllUsers
        {
            get
            {
                bool result = false;
                if (ForeignObject != null && ForeignObject is TTool)
                {
                    result = (ForeignObject as TTool).RemindAllUsers;
                }
                return result;
            }
        }


		/// <summary>
		/// The getter reads ForeignObject_CACHED but does not set it. While the flag is false, each
		/// access discards the previous value and constructs a fresh instance.
		/// </summary>
		private TBase _ForeignObject;
		[GarroraCacheFlag]
		public bool ForeignObject_CACHED;
		public TBase ForeignObject
		{
			get
			{
				if (!ForeignObject_CACHED)
				{
					_ForeignObject = null;

                    // These tests are independent ifs, not an else chain, and each requires
                    // ForeignID > 0. For example, ForeignTable equal to TVehicle.DatabaseTableName
                    // with ForeignID 42 yields new TVehicle(42, eReadOptions.AnyButDraft). An
                    // unrecognised table leaves the result null.
                    if (ForeignTable == TTool.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TTool(ForeignID, eReadOptions.AnyButDraft);
                    }

                    if (ForeignTable == TVehicle.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TVehicle(ForeignID, eReadOptions.AnyButDraft);
                    }
                    
                    if (ForeignTable == TDiary.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TDiary(ForeignID, eReadOptions.AnyButDraft);
                    }
                    
                    if (ForeignTable == TProject.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TProject(ForeignID, eReadOptions.AnyButDraft);
                    }
                    
                    if (ForeignTable == TEquipment.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TEquipment(ForeignID, eReadOptions.AnyButDraft);
                    }
                    
                    if (ForeignTable == TRefrigerentSystem.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TRefrigerentSystem(ForeignID, eReadOptions.AnyButDraft);
                    }
                    
                    if (ForeignTable == TQualificationItem.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TQualificationItem(ForeignID, eReadOptions.AnyButDraft);
                    }                    
                    if (ForeignTable == TCylinder.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TCylinder(ForeignID, eReadOptions.AnyButDraft);
                    }
                    if (ForeignTable == TRecurringItem.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TRecurringItem(ForeignID, eReadOptions.AnyButDraft);
                    }                    
                    if (ForeignTable == TCertificateReminder.DatabaseTableName && ForeignID > 0)
                    {
                        _ForeignObject = new TCertificateReminder(ForeignID, eReadOptions.AnyButDraft);
                    }
                }
                return _ForeignObject;
			}
		}

		/// <summary>
		/// Stays null until the property is first read. SomethingChangedDeep and UpdateSpecific
		/// check this field rather than the property, so children that were never loaded are
		/// neither inspected nor saved.
		/// </summary>
		private List<TUserObjectInterestLink> _UserObjectInterestLinks;
		[GarroraCacheFlag]
		public bool UserObjectInterestLinks_CACHED;
		public List<TUserObjectInterestLink> UserObjectInterestLinks
		{
			get
			{
                // An unsaved container (ID <= 0) gets an empty list. The flag is set either way,
                // so links added to that list stay in memory until the container is saved. GetList
                // receives this object as the owner.
                if (!UserObjectInterestLinks_CACHED)
				{
					_UserObjectInterestLinks = new List<TUserObjectInterestLink>();
					if (ID > 0) _UserObjectInterestLinks = TUserObjectInterestLink.GetList(ID, DatabaseTableName, this);
					UserObjectInterestLinks_CACHED = true;
				}
				return _UserObjectInterestLinks;
			}
		}
        /// <summary>
        /// MemberwiseClone copies every field, including the cache flags and the _ForeignObject
        /// reference. Only the list is replaced, and it still holds the same link objects, so
        /// editing a link through either copy affects both. Reading clone.UserObjectInterestLinks
        /// loads the children first if they are not yet cached.
        /// </summary>
        public TUserObjectInterestLinkContainer Clone()
        {
            // Shallow clone
            TUserObjectInterestLinkContainer clone = (TUserObjectInterestLinkContainer)MemberwiseClone();

            // Copy the child collection into a new list
            clone._UserObjectInterestLinks = new List<TUserObjectInterestLink>(clone.UserObjectInterestLinks);

            return clone;
        }
        #endregion
        #region Constructors

        /// <summary>
        /// Passing -1 skips the database read, and the two-argument constructor reads only when
        /// ItemID &gt; 0. History is off for this type.
        /// </summary>
        public TUserObjectInterestLinkContainer()
            : this(-1, eReadOptions.none) { }
        public TUserObjectInterestLinkContainer(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            if (ItemID > 0) ReadDatabase();
        }

        /// <summary>
        /// The base FindRoot receives these six types as the possible roots.
        /// </summary>
        public override TBase Root
        {
            get
            {
                return FindRoot(typeof(TTool),
                                typeof(TVehicle),
                                typeof(TRefrigerentSystem),
                                typeof(TQualificationItem),
                                typeof(TEquipment),
                                typeof(TRecurringItem)
                                );
            }
        }


        #endregion
        #region CRUD
        #region READ
        public static List<TUserObjectInterestLinkContainer> GetList()
        {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Opens a reader with GetListStart and returns an empty list if no reader comes back. Each
        /// row becomes a fresh container filled by LoadData. The -1 limit never breaks the loop,
        /// and GetListEnd runs in the finally block on every exit.
        /// </summary>
        private static List<TUserObjectInterestLinkContainer> GetList(string sqlText)
        {
            TUserObjectInterestLinkContainer aTUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
            List<TUserObjectInterestLinkContainer> returnList = new List<TUserObjectInterestLinkContainer>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int iLimitReturnedRowsTo = -1;

            int iRecordsReturned = 0;
            try
            {
                dbc = GetListStart(sqlText, null);
                if (dbc.dataReader == null)
                {
                    return returnList;
                }
                while (dbc.dataReader.Read())
                {
                    iRecordsReturned++;
                    aTUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    aTUserObjectInterestLinkContainer.LoadData(dbc.dataReader);
                    returnList.Add(aTUserObjectInterestLinkContainer);
                    if (iLimitReturnedRowsTo >= 0 && iRecordsReturned >= iLimitReturnedRowsTo)
                    {
                        break;
                    }
                }
            }
            finally
            {
                GetListEnd(dbc);
            }
            return returnList;
        }



        #endregion
        #region DELETE
        /// <summary>
        /// Tells the base class that deleting a container uses the Archive method.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

		/// <summary>
		/// Returns true as soon as this object has changed. Otherwise it scans the loaded children
		/// and stops at the first one whose SomethingChangedDeep is true. It returns false when the
		/// children were never loaded.
		/// </summary>
		public override bool SomethingChangedDeep
		{
			get
			{
				bool result = false;
				if (SomethingChanged)
				{
					result = true;
				}
				else
				{
					if (_UserObjectInterestLinks != null)
					{
						foreach (TUserObjectInterestLink aUserObjectInterestLink in _UserObjectInterestLinks)
						{
							if (aUserObjectInterestLink.SomethingChangedDeep == true)
							{
								result = true;
								break;
							}
						}
					}
				}
				return result;
			}
		}

        /// <summary>
        /// The container's own row is written first, so ID is valid before it is copied into each
        /// child's OwnerID. A changed, non-deleted child with ID &lt;= 0 is first added as a
        /// non-draft and then updated. A child flagged InMemoryDeleted is deleted only if it has an
        /// ID &gt; 0; one that was never saved is simply skipped.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList fields = new ArrayList();
            int localVersion = VersionNumber;

            if (SomethingChanged || isDraft)
            {
                fields.Add(new columnInfo("ForeignID", ForeignID));
                fields.Add(new columnInfo("ForeignTable", ForeignTable));
                // The enum is saved by name, for example "Vehicle_MOT", not by its number.
                fields.Add(new columnInfo("ContainerContext", ContainerContext.ToString()));

                ID = DoUpdate(fields, ref localVersion, isDraft);
                VersionNumber = localVersion;
            }
            
			#region Child Records
			if (_UserObjectInterestLinks != null)
			{
				foreach (TUserObjectInterestLink aRec in _UserObjectInterestLinks)
				{
					if (aRec.SomethingChangedDeep == true && aRec.InMemoryDeleted == false)
					{
						if (aRec.ID <= 0) aRec.Add(false);
						aRec.OwnerID = ID;
						aRec.OwnerTable = DatabaseTableName;
						aRec.Update();
					}
					if (aRec.ID > 0 && aRec.InMemoryDeleted == true) // Catches ones that hadn't been changed (but flagged for delele) and hasn't already been saved.
					{
						aRec.Delete();
					}
				}
			}

			#endregion
        }

        /// <summary>
        /// The context starts as NONE and stays NONE when the column is empty. A name such as
        /// "Tool_SERVICE" parses to its member. An unknown name makes Enum.Parse throw, and the
        /// bare inner catch swallows that. The same catch also absorbs a missing ContainerContext
        /// column, so only a missing ForeignID or ForeignTable column reaches MissingColumnError.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                try
                {
                    string contextString = eContainerContext.NONE.ToString();
                    contextString = AssignValue(contextString, dr["ContainerContext"]);
                    _ContainerContext = eContainerContext.NONE;
                    if (!string.IsNullOrEmpty(contextString))
                    {
                        _ContainerContext = (eContainerContext)Enum.Parse(typeof(eContainerContext), contextString);
                    }
                }
                catch // Background loading means warnings might not work
                { }
            }
            catch (IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }            
        }
        #endregion
        #endregion
    }
}
