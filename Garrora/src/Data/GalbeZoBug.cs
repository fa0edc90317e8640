/*
 * Maps one row of a database table to an object holding version numbers (Major, Minor, Revision,
 * Build), classification IDs, a title, a description and two assigned-person IDs, and saves it
 * back. A positive ID passed to the constructor loads the row. GetList instead builds blank
 * objects and fills each one from a shared reader through LoadData and LoadDataSpecific.
 * UpdateSpecific writes the same columns through DoUpdate, then saves or deletes any attached
 * documents that have already been loaded. Related companies, classifications, documents and
 * action lists are loaded lazily on first read, using the current ID. Each is then held behind a
 * public cache flag that the caller must reset to force a reload.
 */
using System;
using System.Reflection;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;
using Garrora;
using Garrora.Data;
using Garrora.Interfaces;

namespace Garrora.Data
{

    /// <summary>
    /// Software bug report with version numbers, classifications, assigned staff, documents, linked
    /// companies and action lists.
    /// </summary>
    public class GalbeZoBug : TBase, IHasDocuments, IHasActionLists, IBase
    {

        #region GetObjectFriendlyName

        /// <summary>
        /// These are static, so the metadata lookup happens once for the type and every instance
        /// shares the result; being public and not readonly, they can also be reassigned.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(GalbeZoBug)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(GalbeZoBug)].FriendlyName;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #endregion

        #region Properties

        #region Important Properties

        /// <summary>
        /// Passing -1 skips the database read, so this builds a blank record for adding, and
        /// GetList uses it as the empty object that LoadData fills.
        /// </summary>
        public GalbeZoBug()
            : this(-1, eReadOptions.none)
        {
        }

        public GalbeZoBug(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Turns on property change notification so bound controls refresh when fields change.
            UseINotifyPropertyChanged = true;

            // This is set before ReadDatabase runs, so it is already in place when the row loads.
            _keepHistory = false;

            // Zero and negative IDs leave every field at its default and touch no database.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        public static List<GalbeZoBug> GetList()
        {
            // With no where clause, every row in the table is loaded.
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName));
        }

        /// <summary>
        /// Private, so callers can only load the full table through the parameterless overload.
        /// </summary>
        private static List<GalbeZoBug> GetList(string sqlText)
        {
            GalbeZoBug _obj = new GalbeZoBug();

            List<GalbeZoBug> _list = new List<GalbeZoBug>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            // At -1 the cap check below never breaks the loop; with 10 instead, the loop would
            // stop right after the tenth row was added.
            int maxCount = -1;
            try
            {
                dbc = GetListStart(sqlText);
                // An early return still passes through the finally block, so GetListEnd runs on
                // this path too.
                if (dbc.dataReader == null)
                {
                    return _list;
                }

                int mainCount = 0;
                while (dbc.dataReader.Read())
                {
                    mainCount++;
                    // A fresh object per row keeps each list entry's values separate from the next
                    // row's.
                    _obj = new GalbeZoBug();
                    _obj.LoadData(dbc.dataReader);
                    _list.Add(_obj);

                    if (maxCount >= 0 && mainCount >= maxCount)
                    {
                        break;
                    }
                }
            }
            finally
            {
                // Runs on every exit from the try block: normal completion, early return, or an
                // exception thrown while loading a row.
                GetListEnd(dbc);
            }
            return _list;
        }

        #endregion

        /// <summary>
        /// Deleting a bug archives it rather than removing its row.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Builds the column list for all twelve fields and hands it to DoUpdate, which returns the
        /// record's ID and updates the version number through the ref argument.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columns = new ArrayList();

            // DoUpdate changes this local copy through ref, and the new value is written back to
            // VersionNumber after the call.
            int vern = VersionNumber;

            // Documents are saved only along with a bug change or a draft save; edits to documents
            // alone while the bug itself is unchanged are not written.
            if (SomethingChanged || isDraft)
            {
                #region Update Code

                // These column names must match the ones read in LoadDataSpecific; a field added
                // to one list and not the other is either never saved or never loaded.
                columns.Add(new columnInfo("Major", Major));
                columns.Add(new columnInfo("Minor", Minor));
                columns.Add(new columnInfo("Revision", Revision));
                columns.Add(new columnInfo("Build", Build));
                columns.Add(new columnInfo("BugTypeClassificationID", BugTypeClassificationID));
                columns.Add(new columnInfo("BugPriorityClassificationID", BugPriorityClassificationID));
                columns.Add(new columnInfo("BugStatusClassificationID", BugStatusClassificationID));
                columns.Add(new columnInfo("ApplicationClassificationID", ApplicationClassificationID));
                columns.Add(new columnInfo("Title", Title));
                columns.Add(new columnInfo("Description", Description));
                columns.Add(new columnInfo("AssignedTechID", AssignedTechID));
                columns.Add(new columnInfo("AssignedDevID", AssignedDevID));

                // ID is taken from DoUpdate before the document loop, so a newly added bug already
                // has its ID when documents are bound to it below.
                ID = DoUpdate(columns, ref vern, isDraft);
                VersionNumber = vern;

                // Uses the backing field so documents that were never loaded are not fetched just
                // to be saved.
                if (_DocumentsIncludingDeleted != null)
                {
                    foreach (TDocument d in _DocumentsIncludingDeleted)
                    {
                        // Changed documents that are not marked for deletion get a row first if
                        // they are new, then are bound to this bug and saved.
                        if (d.SomethingChangedDeep && !d.InMemoryDeleted)
                        {
                            // A document with no stored row gets one before it is tied to this
                            // bug.
                            if (d.ID <= 0)
                            {
                                d.Add();
                            }
                            // Binding happens on each save, after this bug's ID has been settled
                            // by DoUpdate.
                            d.ForeignObject = this;
                            d.Update();
                        }

                        // A document marked for deletion is removed only if it was ever stored; an
                        // unsaved one is simply dropped.
                        if (d.ID > 0 && d.InMemoryDeleted)
                        {
                            // Each stored document that is marked deleted in memory is deleted
                            // here. This covers unchanged ones, because this check is separate
                            // from the save check above.
                            d.Delete();
                        }
                    }
                }

                #endregion
            }
        }

        /// <summary>
        /// Writes straight into the backing fields rather than the properties, so no change checks
        /// or change notifications run while a row is loaded.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Major = AssignValue(_Major, dr["Major"]);
                _Minor = AssignValue(_Minor, dr["Minor"]);
                _Revision = AssignValue(_Revision, dr["Revision"]);
                _Build = AssignValue(_Build, dr["Build"]);
                _BugTypeClassificationID = AssignValue(_BugTypeClassificationID, dr["BugTypeClassificationID"]);
                _BugPriorityClassificationID = AssignValue(_BugPriorityClassificationID, dr["BugPriorityClassificationID"]);
                _BugStatusClassificationID = AssignValue(_BugStatusClassificationID, dr["BugStatusClassificationID"]);
                _ApplicationClassificationID = AssignValue(_ApplicationClassificationID, dr["ApplicationClassificationID"]);
                _Title = AssignValue(_Title, dr["Title"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _AssignedTechID = AssignValue(_AssignedTechID, dr["AssignedTechID"]);
                _AssignedDevID = AssignValue(_AssignedDevID, dr["AssignedDevID"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // Reading stops at the first missing column, so the fields after it keep their
                // earlier values; if Title were missing, Title, Description, AssignedTechID and
                // AssignedDevID would all be left unchanged.
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        #region GARRORA Constructed Properties.

        private int _Major;
        public int Major
        {
            get { return _Major; }
            // The value is stored only when propertyChangeChecks returns true. The name passed on
            // is that of the running accessor, which for this setter is "set_Major" rather than
            // "Major".
            set { if (propertyChangeChecks(this, _Major, value, "Major")) { _Major = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _Minor;
        public int Minor
        {
            get { return _Minor; }
            set { if (propertyChangeChecks(this, _Minor, value, "Minor")) { _Minor = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _Revision;
        public int Revision
        {
            get { return _Revision; }
            set { if (propertyChangeChecks(this, _Revision, value, "Revision")) { _Revision = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _Build;
        public int Build
        {
            get { return _Build; }
            set { if (propertyChangeChecks(this, _Build, value, "Build")) { _Build = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _BugTypeClassificationID;
        public int BugTypeClassificationID
        {
            get { return _BugTypeClassificationID; }
            // Changing the ID does not reset BugType_CACHED, so once BugTypeClassification has
            // been read it keeps returning the old classification until the flag is set back to
            // false.
            set { if (propertyChangeChecks(this, _BugTypeClassificationID, value, "BugTypeClassificationID")) { _BugTypeClassificationID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _BugPriorityClassificationID;
        public int BugPriorityClassificationID
        {
            get { return _BugPriorityClassificationID; }
            set { if (propertyChangeChecks(this, _BugPriorityClassificationID, value, "BugPriorityClassificationID")) { _BugPriorityClassificationID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _BugStatusClassificationID;
        public int BugStatusClassificationID
        {
            get { return _BugStatusClassificationID; }
            // Changing this ID does not reset BugStatus_CACHED, so a BugStatusClassification that
            // has already been read is not refreshed.
            set { if (propertyChangeChecks(this, _BugStatusClassificationID, value, "BugStatusClassificationID")) { _BugStatusClassificationID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _ApplicationClassificationID;
        public int ApplicationClassificationID
        {
            get { return _ApplicationClassificationID; }
            // BugApplicationClassification is built from this ID, and changing it does not reset
            // BugApplication_CACHED.
            set { if (propertyChangeChecks(this, _ApplicationClassificationID, value, "ApplicationClassificationID")) { _ApplicationClassificationID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private string _Title;
        public string Title
        {
            get { return _Title; }
            set { if (propertyChangeChecks(this, _Title, value, "Title")) { _Title = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private string _Description;
        public string Description
        {
            get { return _Description; }
            set { if (propertyChangeChecks(this, _Description, value, "Description")) { _Description = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _AssignedTechID;
        public int AssignedTechID
        {
            get { return _AssignedTechID; }
            // The assigned tech and dev values are plain IDs; no object is looked up from them
            // here.
            set { if (propertyChangeChecks(this, _AssignedTechID, value, "AssignedTechID")) { _AssignedTechID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }
        private int _AssignedDevID;
        public int AssignedDevID
        {
            get { return _AssignedDevID; }
            set { if (propertyChangeChecks(this, _AssignedDevID, value, "AssignedDevID")) { _AssignedDevID = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
        }

        #endregion
        #region Foreign Object Properties

        /// <summary>
        /// Link to list of Companies for this GalbeZoBug
        /// </summary>
        private List<TCompany> _Companies;
        /// <summary>
        /// Cache flags are public with the GarroraCacheFlag attribute, presumably so cached
        /// lookups can be cleared from outside; this cannot be confirmed from the code here.
        /// </summary>
        [GarroraCacheFlag]
        public bool Companies_CACHED = false;
        /// <summary>
        /// Queries on first read and then keeps returning the same list. Links added or removed in
        /// the database afterwards are not seen until Companies_CACHED is set back to false.
        /// </summary>
        public List<TCompany> Companies
        {
            get
            {
                if (!Companies_CACHED)
                {
                    // Companies are found through the linker table with the bug company link
                    // reason, not through a column on this record.
                    _Companies = TCompany.GetListFor(DatabaseTableName, ID, TLinker.eLinkReason.GarroraBugCompanyLink);
                    // The flag is set whatever came back, so an empty result is cached as well and
                    // not queried again.
                    Companies_CACHED = true;
                }
                return _Companies;
            }
        }


        /// <summary>
        /// This is a TClassification
        /// </summary>
        private TClassification _BugTypeClassification;
        [GarroraCacheFlag]
        public bool BugType_CACHED = false;
        /// <summary>
        /// Uses whatever _BugTypeClassificationID holds at the first read; an object read before
        /// loading or saving is built from the default of zero.
        /// </summary>
        public TClassification BugTypeClassification
        {
            get
            {
                if (!BugType_CACHED)
                {
                    // Archived read options let classifications that have since been archived
                    // still resolve.
                    _BugTypeClassification = new TClassification(_BugTypeClassificationID, eReadOptions.Archived);
                    BugType_CACHED = true;
                }
                return _BugTypeClassification;
            }
        }

        /// <summary>
        /// This is a TClassification
        /// </summary>
        private TClassification _BugStatusClassification;
        [GarroraCacheFlag]
        public bool BugStatus_CACHED = false;
        public TClassification BugStatusClassification
        {
            get
            {
                if (!BugStatus_CACHED)
                {
                    // Uses the stored status ID at the first read, then caches it like the type
                    // classification.
                    _BugStatusClassification = new TClassification(_BugStatusClassificationID, eReadOptions.Archived);
                    BugStatus_CACHED = true;
                }
                return _BugStatusClassification;
            }
        }

        /// <summary>
        /// This is a TClassification
        /// </summary>
        private TClassification _BugApplicationClassification;
        [GarroraCacheFlag]
        public bool BugApplication_CACHED = false;
        /// <summary>
        /// Built from ApplicationClassificationID, so the property name differs from the ID field
        /// it reads.
        /// </summary>
        public TClassification BugApplicationClassification
        {
            get
            {
                if (!BugApplication_CACHED)
                {
                    _BugApplicationClassification = new TClassification(_ApplicationClassificationID, eReadOptions.Archived);
                    BugApplication_CACHED = true;
                }
                return _BugApplicationClassification;
            }
        }

        #endregion

        #region Documents

        /// <summary>
        /// Kept apart from the full document cache: loading one list does not fill the other, and
        /// UpdateSpecific only saves documents held in _DocumentsIncludingDeleted.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED = false;
        /// <summary>
        /// Hides documents marked for deletion in memory and those already archived or deleted.
        /// </summary>
        public List<TDocument> DocumentsNoData
        {
            get
            {
                // Goes through the caching getter, so the first call runs the query.
                return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted);
            }
        }

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (Documents_No_Data_CACHED)
                {
                    return _DocumentsNoDataIncludingDeleted;
                }

                // The false argument loads the document list without its data, unlike
                // DocumentsIncludingDeleted.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            // Setting the list leaves the cache flag alone, so if it is still false the next read
            // replaces the value that was set.
            set { _DocumentsNoDataIncludingDeleted = value; }
        }

        private List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag]
        public bool Documents_CACHED = false;
        /// <summary>
        /// Only the in-memory deletion flag is filtered here; archived documents stay in.
        /// </summary>
        public List<TDocument> Documents
        {
            get { return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted); }
        }


        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                // Called on every read, whether or not the list is already cached.
                Utils.DebugGetter(Documents_CACHED, _ID, "GalbeZoBug.DocumentsIncludingDeleted");
                if (Documents_CACHED)
                {
                    return _DocumentsIncludingDeleted;
                }

                // This is the same list UpdateSpecific walks when saving, so edits made to
                // documents taken from Documents or DocumentsIncludingDeleted are the ones
                // persisted.
                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            // Like the no-data list, assigning here leaves Documents_CACHED unchanged, so an
            // assignment made before the first read is replaced by the query.
            set { _DocumentsIncludingDeleted = value; }
        }

        /// <summary>
        /// Example: the bug with ID 42 gives GarroraBug\42\.
        /// </summary>
        public string CloudStorageFolderPath { get { return string.Format("GarroraBug\\{0}\\", ID); } }

        #endregion

        #region ActionLists

        private List<TActionList> _ActionLists;
        [GarroraCacheFlag]
        public bool ActionLists_CACHED = false;
        /// <summary>
        /// Loads on first read using the current ID and caches the list until ActionLists_CACHED is
        /// reset.
        /// </summary>
        public List<TActionList> ActionLists
        {
            get
            {
                if (!ActionLists_CACHED)
                {
                    // Action lists are looked up by this table's name and the bug's ID. This bug
                    // object is also passed in.
                    _ActionLists = TActionList.GetList(DatabaseTableName, ID, this);
                    ActionLists_CACHED = true;
                }
                return _ActionLists;
            }
        }

        /// <summary>
        /// Calculated each time from the cached action lists.
        /// </summary>
        public int? ActionListsCompletePercent
        {
            get
            {
                // The first read of this property can trigger the action list query through the
                // ActionLists getter; later reads recalculate from the cached lists.
                return TActionList.CalcCompletePercent(ActionLists);
            }
        }

        #endregion
        #endregion
    }
}
