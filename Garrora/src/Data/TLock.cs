/*
 * Holds one row of the lock table, which marks a row of another table (by table name and table ID)
 * as locked, with a lock type, identifier, session and locked version number. Static helpers query
 * that table for a given table and row, and ClearDeadLocks removes locks whose session no longer
 * appears in the licence table. A record is saved through UpdateSpecific, which builds a column
 * list for DoUpdate, and is loaded through LoadDataSpecific. A lock record cannot itself be
 * locked: the constructor switches locking off, and Lock and Unlock throw.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;

namespace Garrora.Data
{
    public class TLock : TBase
    {
        /// <summary>
        /// Both values are read from the shared metadata keyed by this type when the class is first
        /// used; the static queries put DatabaseTableName into their SQL text.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TLock)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TLock)].FriendlyName;

        #region - Variables - 

        private int _TableID = 0;
        private string _TableName = "";
        private string _LockIdentifier = "";
        private string _SessionID = "";
        /// <summary>
        /// The lock type is stored by its name rather than its number: UpdateSpecific writes
        /// ToString() and LoadDataSpecific parses the text back.
        /// </summary>
        public enum eLockType
        {
            CurrentSession = 0,
            SpecifiedSession = 1,
            ObjectGUID = 2
        }
        private eLockType _LockType = eLockType.CurrentSession;
        private int _VersionNumberLocked = 0;
        /// <summary>
        /// UpdateSpecific does not write this field and LoadDataSpecific does not read it, so it
        /// holds a value only when set through the property.
        /// </summary>
        private TBase _LockedObject = null;

        #endregion

        #region - Normal Methods - 

        /// <summary>
        /// Throws on every call, so any code path that tries to lock a lock record fails loudly
        /// instead of carrying on.
        /// </summary>
        public override bool Lock()
        {
            throw new ApplicationException("TLock should never be locked");
        }

        public override bool Unlock()
        {
            throw new ApplicationException("TLock should never be unlocked");
        }


        #endregion

        #region - Properies - 

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        public int TableID
        {
            get { return _TableID; }
            set { _TableID = value; }
        }

        public string TableName
        {
            get { return _TableName; }
            set { _TableName = value; }
        }

        public string LockIdentifier
        {
            get { return _LockIdentifier; }
            set { _LockIdentifier = value; }
        }

        public string SessionID
        {
            get { return _SessionID; }
            set { _SessionID = value; }
        }

        public eLockType LockType
        {
            get { return _LockType; }
            set { _LockType = value; }
        }
        
        public int VersionNumberLocked
        {
        	get {return _VersionNumberLocked;}
        	set {_VersionNumberLocked = value;}
        }

        public TBase LockedObject
        {
        	get {return _LockedObject;}
        	set {_LockedObject = value;}
        }


        #endregion

        #region - Constructors / Destructors - 

        /// <summary>
        /// Passing -1 skips the database read in the main constructor, which gives GetList an empty
        /// object to fill through LoadData.
        /// </summary>
        public TLock():this(-1, eReadOptions.none)
        {
        }

        public TLock(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            //locks cannot be locked!!!
            UseLockingForThisObject = false;
            
            _databaseTableName = DatabaseTableName;

            // Only a positive ID reads from the database; 0 or a negative ID leaves the field
            // defaults in place.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        #endregion

        #region - Static Methods - 

        /// <summary>
        /// Finds the ID of the first lock row that is not deleted and matches both the table name
        /// and the row ID.
        /// </summary>
        public static int? GetIDForLock(string tableName, int tableID)
        {
            return Sql.ExecuteGetFirstValue(Sql.Format("select ID from {0} where TableName = '{1}' and TableID = {2} and deleted = {false} ", TLock.DatabaseTableName, tableName, tableID));

        }

        /// <summary>
        /// Uses the same match as GetIDForLock but returns LockIdentifier as text.
        /// </summary>
        public static string GetGuidForLock(string tableName, int tableID)
        {
            return Sql.ExecuteSQLGetFirstValueS(Sql.Format("select LockIdentifier from {0} where TableName = '{1}' and TableID = {2} and deleted = {false} ", TLock.DatabaseTableName, tableName, tableID));
            
        }

        /// <summary>
        /// Also requires VersionNumberLocked to match. For example, a lock taken at version 3 is
        /// not found when versionNumber is 4.
        /// </summary>
        public static Guid? GetGuidForLockWithVersion(string tableName, int tableID, int versionNumber)
        {
            return Sql.ExecuteGetFirstGuid(Sql.Format("select LockIdentifier from {0} " +
                                                      " where TableName = '{1}' and TableID = {2} " +
                                                      " and VersionNumberLocked = {3} and deleted = {false} ",
                                                      TLock.DatabaseTableName,
                                                      tableName,
                                                      tableID,
                                                      versionNumber));
                         
        }

        /// <summary>
        /// Returns AddedUserID, the user who added the matching lock row.
        /// </summary>
        public static int? GetUserIDForLock(string tableName, int tableID)
        {
            object obj;
            obj = Sql.ExecuteGetFirstValue(Sql.Format("select AddedUserID from {0} where TableName = '{1}' and TableID = {2} and deleted = {false} ", TLock.DatabaseTableName, tableName, tableID));

            //returns the first value
            return (int?)obj;
        }

        public static void ClearDeadLocks()
        {
            //This will delete all locks that any process can prove are unnessecary because the locking session is dead

            foreach (TLock l in GetDeadLocks())
            {
                // Each dead lock is deleted one at a time, so DeleteMethod decides whether its row
                // is marked deleted or removed.
                l.Delete();
            }
        }

        private static List<TLock> GetDeadLocks()
        {
            // A lock counts as dead when its sessionID is not among the non-null sessionIDs in the
            // licence table. By SQL rules, a lock whose own sessionID is null does not match "not
            // in", so it is never returned.
            return GetList(Sql.Format(@"select * from [Lock] where sessionID not in (select sessionID from licence where sessionID is not null) {!dad} ", true, "[Lock]"));
        }

        /// <summary>
        /// Builds one new TLock for each row the query returns. maxRows is fixed at -1, so the
        /// limit check never cuts the loop short and every row is read.
        /// </summary>
        private static List<TLock> GetList(string sqlText)
        {
            TLock t = new TLock();
            List<TLock> l = new List<TLock>();

            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();
            int maxRows = -1;
            try
            {
                
                dbc = TSuperBase.GetListStart(sqlText);

                // When there is no reader, the method returns the empty list, and the finally
                // block still hands the container to GetListEnd.
                if (dbc.dataReader == null) return l;
                int rowsRead = 0;
                while (dbc.dataReader.Read())
                {
                    rowsRead ++;

                    t = new TLock();

                    //load the data into this object
                    t.LoadData(dbc.dataReader, false);
                    
                    l.Add(t);
                    
                    if (maxRows >= 0)
                    {
                        if (rowsRead >= maxRows)
                        {
                            //ignore the rest
                            break;
                        }
                    }
                }
            }
            finally
            {
                // Runs whether reading succeeds or throws, so GetListEnd always receives the
                // container that GetListStart returned.
                TSuperBase.GetListEnd(dbc, null);
            }
            return l;
        }


        #endregion

        #region - Overridden Methods -

        /// <summary>
        /// When KEEP_LOCK_HISTORY is set this returns Delete; otherwise it returns
        /// DeleteFromDatabase.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
            if (Settings.System.KEEP_LOCK_HISTORY)
            {
                return eDeleteMethod.Delete;
            }
            else
            {
                return eDeleteMethod.DeleteFromDatabase;
            }

        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Rejects a target row ID of zero or less, unless the code is running in device mode.
            if (_TableID <= 0 && !TBase.IsDeviceMode())
            {
                throw new ApplicationException("Attempt to lock a record with an id of " + _TableID.ToString());
            }

            // The version number is copied into a local because DoUpdate takes it by ref; it is
            // written back to the object only after DoUpdate returns.
            int tempVersionNumber = this.VersionNumber;

            ArrayList u = new ArrayList();
            u.Add(new TBase.columnInfo("TableID", this.TableID));
            u.Add(new TBase.columnInfo("TableName", this.TableName));
            u.Add(new TBase.columnInfo("LockType", this.LockType.ToString()));
            u.Add(new TBase.columnInfo("LockIdentifier", this.LockIdentifier));
            u.Add(new TBase.columnInfo("SessionID", this.SessionID));
            u.Add(new TBase.columnInfo("VersionNumberLocked", this.VersionNumberLocked));
            // KeyInfo joins the table name and ID with a hyphen. For example, TableName "Job" and
            // TableID 42 give "Job-42".
            u.Add(new TBase.columnInfo("KeyInfo", this.TableName + "-" + this.TableID.ToString()));

            //update the record and return ID and version number
            int newID = 0;
            try
            {
                //update the record and return ID and version number
                newID = DoUpdate(u, ref tempVersionNumber, isDraft);
            }
            catch (Core.Exceptions.DuplicateLockAttempted ex)
            {
                // When DoUpdate throws DuplicateLockAttempted, the exception reaches the caller
                // and the ID and version number of this object are left unchanged.
                throw ex;   //Just to allow this exception to be handled specifically
            }

            // Reached only when DoUpdate succeeds; the new ID and version number are stored on
            // this object together.
            this.VersionNumber = tempVersionNumber;
            this.ID = newID;

        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                //LoadData will have been called before this
                //so we want to leave them assigned if there is no data to load

                string tempString = "";

                this._TableName = TBase.AssignValue(this._TableName, dr["TableName"]);
                this._LockIdentifier = TBase.AssignValue(this._LockIdentifier, dr["LockIdentifier"]);
                this._SessionID = TBase.AssignValue(this._SessionID, dr["SessionID"]);

                this._TableID = TBase.AssignValue(this._TableID, dr["TableID"]);
                // The lock type is first read as text and then mapped to the enum in the switch
                // below.
                tempString = TBase.AssignValue(tempString, dr["LockType"]);
                this._VersionNumberLocked = TBase.AssignValue(this._VersionNumberLocked, dr["VersionNumberLocked"]);
                switch (tempString)
                {
                    case "CurrentSession":
                        this._LockType = eLockType.CurrentSession;
                        break;

                    case "SpecifiedSession":
                        this._LockType = eLockType.SpecifiedSession;
                        break;

                    case "ObjectGUID":
                        this._LockType = eLockType.ObjectGUID;
                        break;

                    default:
                        // Any text not listed above, including an empty string, maps to ObjectGUID
                        // rather than to the field default, CurrentSession.
                        this._LockType = eLockType.ObjectGUID;  //default
                        break;
                }
            }
            catch (IndexOutOfRangeException ex)
            {
                // The reader indexer throws IndexOutOfRangeException when a column is missing.
                // Fields assigned before the missing column keep their new values, and the error
                // is passed to MissingColumnError with this table's name.
                MissingColumnError(DatabaseTableName, ex.Message);
            }

        }

        #endregion


    }
}
