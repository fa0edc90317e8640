/*
 * Represents one consignment note row and the records linked to it. It holds company, location and
 * engineer IDs plus two codes, and it loads the linked companies, addresses, cylinders and
 * documents from the database on first access. Setters pass through propertyChangeChecks and
 * afterPropertyChanged. Each ID setter clears the matching cache flag, and each object setter
 * copies the object's ID into the ID field. LoadDataSpecific fills the fields from a reader row.
 * UpdateSpecific writes the same columns when something changed, then saves whichever child lists
 * have been loaded. The two isolation methods grant access by matching a company ID or a location
 * grouping.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Summary description for TConsignmentNote
    /// </summary>
    public class TConsignmentNote : TBase, IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasDocuments
    {
        //Create local variables for database columns
        private int _RemovedFromCompanyID;
        /// <summary>
        /// Each ID field is read as a link only when it is greater than 0. An unset int stays 0, so
        /// the related getters treat it as no link and return null unless an object was already
        /// held.
        /// </summary>
        private int _RemovedFromLocationID;
        private int _TakenToCompanyID;
        private int _TakenToLocationID;
        private int _WasteProducerCompanyID;
        private int _WasteProducerLocationID;
        private int _EngineerID;
        /// <summary>
        /// Stored under the column name "ConsignmentCode" in both UpdateSpecific and
        /// LoadDataSpecific, even though the field and property keep this spelling.
        /// </summary>
        private string _ConsignementCode;
        private string _PremisesCode;




        #region "Standard Properties"


        /// <summary>
        /// Both overrides hand the base class the static FriendlyName and DatabaseTableName values,
        /// which are read from TConst.ObjectMetadata once for the type.
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }

        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        // Class Specific Properties


        public int RemovedFromCompanyID
        {
            // Returns only the stored ID; the company object itself is held and loaded separately
            // by RemovedFromCompany.
            get { return _RemovedFromCompanyID; }
            set
            {
                // When propertyChangeChecks returns false, nothing is assigned and the cache flag
                // is left as it was.
                if (propertyChangeChecks(this, _RemovedFromCompanyID, value, "RemovedFromCompanyID"))
                {
                    _RemovedFromCompanyID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    // Changing the ID forces the linked company to be read again on next access.
                    // The location ID setters below reset their caches in the same way.
                    RemovedFromCompany_CACHED = false; //Set to false as we can no longer assume cached version is correct
                }
            }
        }
        public int RemovedFromLocationID
        {
            get { return _RemovedFromLocationID; }
            set
            {
                // The location ID setters clear the cache flag before calling
                // afterPropertyChanged, while the company ID setters clear it after. Anything run
                // by afterPropertyChanged therefore sees the flag in different states for the two
                // kinds of link.
                if (propertyChangeChecks(this, _RemovedFromLocationID, value, "RemovedFromLocationID"))
                {
                    _RemovedFromLocationID = value;
                    RemovedFromLocation_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int TakenToCompanyID
        {
            get { return _TakenToCompanyID; }
            set
            {
                if (propertyChangeChecks(this, _TakenToCompanyID, value, "TakenToCompanyID"))
                {
                    _TakenToCompanyID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    TakenToCompany_CACHED = false; //Set to false as we can no longer assume cached version is correct
                }
            }
        }
        public int TakenToLocationID
        {
            get { return _TakenToLocationID; }
            set
            {
                if (propertyChangeChecks(this, _TakenToLocationID, value, "TakenToLocationID"))
                {
                    _TakenToLocationID = value;
                    TakenToLocation_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public int WasteProducerCompanyID
        {
            get { return _WasteProducerCompanyID; }
            set
            {
                if (propertyChangeChecks(this, _WasteProducerCompanyID, value, "WasteProducerCompanyID"))
                {
                    _WasteProducerCompanyID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    WasteProducerCompany_CACHED = false; //Set to false as we can no longer assume cached version is correct
                }
            }
        }
        public int WasteProducerLocationID
        {
            get { return _WasteProducerLocationID; }
            set
            {
                if (propertyChangeChecks(this, _WasteProducerLocationID, value, "WasteProducerLocationID"))
                {
                    _WasteProducerLocationID = value;
                    WasteProducerLocation_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// EngineerID has no cached object in this class; it is only stored, saved and loaded as a
        /// plain column.
        /// </summary>
        public int EngineerID
        {
            get { return _EngineerID; }
            set
            {
                if (propertyChangeChecks(this, _EngineerID, value, "EngineerID"))
                {
                    _EngineerID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public string ConsignementCode
        {
            get { return _ConsignementCode; }
            set
            {
                // The code set here is also part of CloudStorageFolderPath, so changing it changes
                // the folder that path points to.
                if (propertyChangeChecks(this, _ConsignementCode, value, "ConsignementCode"))
                {
                    _ConsignementCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string PremisesCode
        {
            get { return _PremisesCode; }

            set
            {
                if (propertyChangeChecks(this, _PremisesCode, value, "PremisesCode"))
                {
                    _PremisesCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion


        #region IHasDocuments Implementation

        #region "Documuments"
        /// <summary>
        /// Holds every loaded document, including those marked InMemoryDeleted, so that
        /// UpdateSpecific can still find and delete them.
        /// </summary>
        private List<TDocument> _DocumentsIncludingDeleted;

        /// <summary>
        /// While this flag is true, DocumentsIncludingDeleted returns the held list without
        /// querying. Setting it to false makes the next read load the list again.
        /// </summary>
        [GarroraCacheFlag]
        public bool Documents_CACHED = false;

        public List<TDocument> Documents
        {
            get
            {
                // FindAll builds a new list, so items added to the returned list are not attached
                // to the note and are not saved. New documents must go into
                // DocumentsIncludingDeleted instead.
                return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(Documents_CACHED, _ID, "TConsignmentNote.DocumentsIncludingDeleted");
                if (Documents_CACHED) { return _DocumentsIncludingDeleted; }
                // Documents are looked up by this note's ID together with its table name, and the
                // note is passed in as the owner.
                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            // The setter does not set Documents_CACHED. If the flag is false, the next get reloads
            // from the database and replaces the assigned list.
            set { _DocumentsIncludingDeleted = value; }
        }


        // No Data Documents

        private List<TDocument> _DocumentsNoDataIncludingDeleted;

        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED = false;

        public List<TDocument> DocumentsNoData
        {
            get
            {
                //do not return objects which have been marked as deleted
                return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted);
            }
        }

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (Documents_No_Data_CACHED) { return _DocumentsNoDataIncludingDeleted; }
                // Uses the same caching pattern as DocumentsIncludingDeleted, but with its own
                // list and flag, and passes an extra false argument to TDocument.GetList.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            set { _DocumentsNoDataIncludingDeleted = value; }
        }

        public string CloudStorageFolderPath
        {
            get
            {
                // For example, code "ABC" and ID 42 give "ConsignmentNote\Consignment ABC (42)\".
                // A null code leaves a blank there, giving "Consignment  (42)".
                return string.Format("ConsignmentNote\\Consignment {0} ({1})\\", ConsignementCode, ID);
            }
        }

        #endregion
        #endregion

        #region "EMPREL TCylinder"

        private List<TCylinder> _Cylinders;
        [GarroraCacheFlag]
        public bool Cylinders_CACHED = false;

        /// <summary>
        /// The list is read-only from outside; to reload it, set Cylinders_CACHED to false. It is
        /// queried by this note's ID.
        /// </summary>
        public List<TCylinder> Cylinders
        {
            get
            {
                if (!Cylinders_CACHED)
                {
                    _Cylinders = TCylinder.GetListForConsignmentNote(this.ID);
                    Cylinders_CACHED = true;
                }
                return _Cylinders;
            }
        }
        #endregion

        #region EMPREL TCompany
        private TCompany _RemovedFromCompany;
        [GarroraCacheFlag]
        public bool RemovedFromCompany_CACHED = false;

        public TCompany RemovedFromCompany
        {
            get
            {
                // The flag is set to true even when the ID is 0 or less, so an unlinked company is
                // not looked up again until the flag is cleared.
                if (!RemovedFromCompany_CACHED)
                {
                    // Read Object from DB if there is an ID of greater the 0
                    if (_RemovedFromCompanyID > 0)
                    {
                        // The company is read with eReadOptions.Archived rather than the default
                        // option.
                        _RemovedFromCompany = new TCompany(_RemovedFromCompanyID, eReadOptions.Archived);
                    }
                    RemovedFromCompany_CACHED = true;
                }
                return _RemovedFromCompany;
            }
            set
            {
                // Setting the object writes _RemovedFromCompanyID directly, so the
                // RemovedFromCompanyID setter's checks and notification are not run for the ID.
                // Clearing the flag afterwards means the next get builds a fresh TCompany from the
                // new ID. For example, assigning a company with ID 7 makes the next read return
                // new TCompany(7, ...). An unsaved company with ID -1 is kept as assigned, because
                // the getter only reads IDs greater than 0.
                if (propertyChangeChecks(this, _RemovedFromCompany, value, "RemovedFromCompany"))
                {
                    _RemovedFromCompany = value;
                    // A null value clears the stored ID, so the cleared company is not read
                    // again and 0 is saved.
                    this._RemovedFromCompanyID = value != null ? value.ID : 0;
                    RemovedFromCompany_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region EMPREL TCompany
        private TCompany _TakenToCompany;
        [GarroraCacheFlag]
        public bool TakenToCompany_CACHED = false;

        /// <summary>
        /// Follows the same load-on-first-access and setter rules as RemovedFromCompany, for the
        /// TakenToCompanyID link.
        /// </summary>
        public TCompany TakenToCompany
        {
            get
            {
                if (!TakenToCompany_CACHED)
                {
                    // Read Object from DB if there is an ID of greater the 0
                    if (_TakenToCompanyID > 0)
                    {
                        _TakenToCompany = new TCompany(_TakenToCompanyID, eReadOptions.Archived);
                    }
                    TakenToCompany_CACHED = true;
                }
                return _TakenToCompany;
            }
            set
            {
                if (propertyChangeChecks(this, _TakenToCompany, value, "TakenToCompany"))
                {
                    _TakenToCompany = value;
                    this._TakenToCompanyID = value != null ? value.ID : 0;
                    TakenToCompany_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region EMPREL TCompany
        private TCompany _WasteProducerCompany;
        [GarroraCacheFlag]
        public bool WasteProducerCompany_CACHED = false;

        /// <summary>
        /// Follows the same load-on-first-access and setter rules as RemovedFromCompany, for the
        /// WasteProducerCompanyID link.
        /// </summary>
        public TCompany WasteProducerCompany
        {
            get
            {
                if (!WasteProducerCompany_CACHED)
                {
                    // Read Object from DB if there is an ID of greater the 0
                    if (_WasteProducerCompanyID > 0)
                    {
                        _WasteProducerCompany = new TCompany(_WasteProducerCompanyID, eReadOptions.Archived);
                    }
                    WasteProducerCompany_CACHED = true;
                }
                return _WasteProducerCompany;
            }
            set
            {
                if (propertyChangeChecks(this, _WasteProducerCompany, value, "WasteProducerCompany"))
                {
                    _WasteProducerCompany = value;
                    this._WasteProducerCompanyID = value != null ? value.ID : 0;
                    WasteProducerCompany_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion


        #region EMPREL TAddress
        private TAddress _RemovedFromLocation;
        [GarroraCacheFlag]
        public bool RemovedFromLocation_CACHED = false;

        /// <summary>
        /// The Grouping of this address is one of the two values RemoteSiteIsolationAllow checks.
        /// The first call there may therefore trigger the database read.
        /// </summary>
        public TAddress RemovedFromLocation
        {
            get
            {
                if (!RemovedFromLocation_CACHED)
                {
                    // Read Object from DB if there is an ID of greater the 0
                    if (_RemovedFromLocationID > 0)
                    {
                        _RemovedFromLocation = new TAddress(_RemovedFromLocationID, eReadOptions.Archived);
                    }
                    RemovedFromLocation_CACHED = true;
                }
                return _RemovedFromLocation;
            }
            set
            {
                if (propertyChangeChecks(this, _RemovedFromLocation, value, "RemovedFromLocation"))
                {
                    _RemovedFromLocation = value;
                    this._RemovedFromLocationID = value != null ? value.ID : 0;
                    RemovedFromLocation_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region EMPREL TAddress
        private TAddress _WasteProducerLocation;
        [GarroraCacheFlag]
        public bool WasteProducerLocation_CACHED = false;

        /// <summary>
        /// Follows the same caching and ID-sync pattern as the company links.
        /// RemoteSiteIsolationAllow does not consult this location.
        /// </summary>
        public TAddress WasteProducerLocation
        {
            get
            {
                if (!WasteProducerLocation_CACHED)
                {
                    // Read Object from DB if there is an ID of greater the 0
                    if (_WasteProducerLocationID > 0)
                    {
                        _WasteProducerLocation = new TAddress(_WasteProducerLocationID, eReadOptions.Archived);
                    }
                    WasteProducerLocation_CACHED = true;
                }
                return _WasteProducerLocation;
            }
            set
            {
                if (propertyChangeChecks(this, _WasteProducerLocation, value, "WasteProducerLocation"))
                {
                    _WasteProducerLocation = value;
                    this._WasteProducerLocationID = value != null ? value.ID : 0;
                    WasteProducerLocation_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion


        #region EMPREL TAddress
        /// <summary>
        /// The backing field is named _TakeToLocation but serves TakenToLocation and its
        /// TakenToLocation_CACHED flag.
        /// </summary>
        private TAddress _TakeToLocation;
        [GarroraCacheFlag]
        public bool TakenToLocation_CACHED = false;

        public TAddress TakenToLocation
        {
            get
            {
                if (!TakenToLocation_CACHED)
                {
                    // Read Object from DB if there is an ID of greater the 0
                    if (_TakenToLocationID > 0)
                    {
                        _TakeToLocation = new TAddress(_TakenToLocationID, eReadOptions.Archived);
                    }
                    TakenToLocation_CACHED = true;
                }
                return _TakeToLocation;
            }
            set
            {
                if (propertyChangeChecks(this, _TakeToLocation, value, "TakenToLocation"))
                {
                    _TakeToLocation = value;
                    this._TakenToLocationID = value != null ? value.ID : 0;
                    TakenToLocation_CACHED = false; //Set to false as we can no longer assume cached version is correct
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion



        /// <summary>
        /// An ID of -1 skips the database read, so this gives an empty new note. GetList also uses
        /// it to create one note per reader row before loading that row.
        /// </summary>
        public TConsignmentNote() : this(-1, eReadOptions.none) { }

        public TConsignmentNote(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // History keeping is switched off for this type before any read happens.
            _keepHistory = false;

            // Only a positive ID reads the row; 0 or a negative ID leaves the fields at their
            // defaults.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        // Database Table Name
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TConsignmentNote)].DatabaseTable;

        // Friendly Name
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TConsignmentNote)].FriendlyName;

        /// <summary>
        /// Run a generic query to produce a list TConsignmentNote's
        /// </summary>
        /// <returns></returns>


        public static List<TConsignmentNote> GetList()
        {
            // Selects every row of the table with no where clause, so the result holds one note
            // per row.
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }


        /// <summary>
        /// Run a generic query to produce a list TConsignmentNote's
        /// </summary>
        /// <param name="sqlText"></param>
        /// <returns></returns>
        private static List<TConsignmentNote> GetList(string sqlText)
        {
            TConsignmentNote obj = new TConsignmentNote();
            List<TConsignmentNote> myList = new List<TConsignmentNote>();
            // Define DbDataReader
            DbContainer user = new DbContainer();
            // A limit of -1 disables the row cap. A value of 0 or more would stop the loop once
            // that many notes were added; for example, 10 stops after the tenth row.
            int limit = -1;
            try
            {
                // Execute the Start function so the a data reader object is opened
                user = GetListStart(sqlText);
                // Check reader has been established
                if (user.dataReader == null)
                {
                    // A missing reader yields an empty list. The finally block still runs
                    // GetListEnd before returning.
                    return myList;
                }
                // read user through the list of record in the data reader
                int cnt = 0;
                // Each row gets its own new TConsignmentNote, so the notes in the list share no
                // cached state.
                while (user.dataReader.Read())
                {
                    cnt += 1;
                    obj = new TConsignmentNote();
                    obj.LoadData(user.dataReader, false);
                    myList.Add(obj);
                    if (limit >= 0)
                    {
                        if (cnt >= limit)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Clean up the database objects as this function is complete
                GetListEnd(user);
            }
            return myList;
        }

        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            // Access is granted when any of the three company links matches. For example,
            // companyID 12 with TakenToCompanyID 12 returns true. Because unset links hold 0,
            // passing 0 returns true whenever any of the three is unset.
            return RemovedFromCompanyID == companyID || TakenToCompanyID == companyID || WasteProducerCompanyID == companyID;
        }

        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            // A null collection denies access instead of throwing.
            if (siteGroupings == null) return false;

            // A missing location is mapped to -1, so it only matches if the caller's groupings
            // contain -1. Only the removed-from and taken-to locations are checked.
            if (siteGroupings.Contains(RemovedFromLocation?.Grouping ?? -1)) return true;
            if (siteGroupings.Contains(TakenToLocation?.Grouping ?? -1)) return true;

            return false;
        }



        /// <summary>
        /// Sets the deletion method
        /// </summary>
        /// <returns></returns>
        protected override eDeleteMethod DeleteMethod()
        {
            // Tells the base class to archive this record instead of using another delete method.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Set local variables and add to a list for insert or update
            ArrayList list = new ArrayList();
            // The version number is copied to a local so it can be passed by ref to DoUpdate and
            // then stored back.
            int vrsn = VersionNumber;

            // The note's own columns are written only when something changed or a draft is being
            // saved. The child lists below are processed in either case.
            if (SomethingChanged || isDraft)
            {
                list.Add(new columnInfo("RemovedFromCompanyID", RemovedFromCompanyID));
                list.Add(new columnInfo("RemovedFromLocationID", RemovedFromLocationID));
                list.Add(new columnInfo("TakenToCompanyID", TakenToCompanyID));
                list.Add(new columnInfo("TakenToLocationID", TakenToLocationID));
                list.Add(new columnInfo("WasteProducerCompanyID", WasteProducerCompanyID));
                list.Add(new columnInfo("WasteProducerLocationID", WasteProducerLocationID));
                list.Add(new columnInfo("EngineerID", EngineerID));
                list.Add(new columnInfo("ConsignmentCode", ConsignementCode));
                list.Add(new columnInfo("PremisesCode", PremisesCode));

                // The returned ID is assigned before the cylinders and documents are saved, so a
                // newly inserted note already has its ID when each document's ForeignObject is set
                // to this note.
                ID = DoUpdate(list, ref vrsn, isDraft);
                VersionNumber = vrsn;
            }



            // Only a list that has been loaded is processed. Changed cylinders with an ID of 0 or
            // less are added first and then updated. Cylinders marked InMemoryDeleted are skipped
            // here and not deleted.
            if (_Cylinders != null)
            {
                foreach (TCylinder obj in _Cylinders)
                {
                    if (obj.SomethingChanged && !obj.InMemoryDeleted)
                    {
                        if (obj.ID <= 0)
                        {
                            obj.Add();
                        }
                        obj.Update();
                    }
                }
            }


            if (_DocumentsIncludingDeleted != null)
            {
                // Changed, non-deleted documents are added if new and then updated with this note
                // as their owner. Documents marked InMemoryDeleted are deleted only if they
                // already have a positive ID, so a new document that is marked deleted is neither
                // added nor deleted.
                foreach (TDocument item in _DocumentsIncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }
                        item.ForeignObject = this;
                        item.Update();
                    }
                    // If tagged deleted, then remove from database
                    if (item.ID > 0) { if (item.InMemoryDeleted) { item.Delete(); } }
                }
            }
            if (_DocumentsNoDataIncludingDeleted != null)
            {
                // Applies the same save and delete rules to the separately loaded no-data list.
                foreach (TDocument item in _DocumentsNoDataIncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }
                        item.ForeignObject = this;
                        item.Update();
                    }
                    // If tagged deleted, then remove from database
                    if (item.ID > 0) { if (item.InMemoryDeleted) { item.Delete(); } }
                }
            }
        }

        public override void Cancel()
        {
            // Only cylinders with pending changes that are not marked deleted are cancelled;
            // documents are not touched here before base.Cancel runs.
            if (_Cylinders != null)
            {
                foreach (TCylinder obj in _Cylinders)
                {
                    if (obj.SomethingChanged && !obj.InMemoryDeleted)
                    {
                        obj.Cancel();
                    }
                }
            }
            base.Cancel();
        }

        //Load Details From The Database
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Reads the same column names that UpdateSpecific writes, including
                // "ConsignmentCode" into _ConsignementCode. Each current value is passed to
                // AssignValue along with the column value.
                _RemovedFromCompanyID = AssignValue(_RemovedFromCompanyID, dr["RemovedFromCompanyID"]);
                _RemovedFromLocationID = AssignValue(_RemovedFromLocationID, dr["RemovedFromLocationID"]);
                _TakenToCompanyID = AssignValue(_TakenToCompanyID, dr["TakenToCompanyID"]);
                _TakenToLocationID = AssignValue(_TakenToLocationID, dr["TakenToLocationID"]);
                _WasteProducerCompanyID = AssignValue(_WasteProducerCompanyID, dr["WasteProducerCompanyID"]);
                _WasteProducerLocationID = AssignValue(_WasteProducerLocationID, dr["WasteProducerLocationID"]);
                _EngineerID = AssignValue(_EngineerID, dr["EngineerID"]);
                _ConsignementCode = AssignValue(_ConsignementCode, dr["ConsignmentCode"]);
                _PremisesCode = AssignValue(_PremisesCode, dr["PremisesCode"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // Fields assigned before the missing column keep their new values, and those after
                // it keep their previous ones. The error is then reported via MissingColumnError
                // with the table name and the exception message.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
