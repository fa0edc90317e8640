/*
 * Links a parent user ID to a child user ID, one pair per row in the table named by the type's
 * metadata. The static helpers find, create, list and remove links by that pair. Every read goes
 * through GetList(string), which loads one instance per reader row, and every write goes through
 * UpdateSpecific, which saves only the two IDs. Create calls Find first, so a pair that already
 * exists is not inserted again. ChildUser loads the linked user on first use and keeps it.
 */
namespace Garrora.Data
{
    using System.Collections;
    using System.Collections.Generic;
    using System.Data.Common;
    using System;

    public class TUserAlias : TBase
    {
        #region Defaults
        /// <summary>
        /// Empty: no alias rows are created when a new database is set up.
        /// </summary>
        public static void InsertDefaults()
        {
        }
        #endregion

        #region Contructors
        /// <summary>
        /// Default Constructor
        /// </summary>
        public TUserAlias()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        /// <summary>
        /// Copy Constructor
        /// </summary>
        /// <param name="source"></param>
        public TUserAlias(TUserAlias source)
            : this(source._ParentUserID, source._ChildUserID)
        {
        }

        public TUserAlias(int parentUserID, int childUserID) : this(parentUserID, childUserID, false)
        {
        }

        /// <summary>
        /// Passes -1 to the main constructor, so nothing is read from the database. The fields are
        /// set directly rather than through the properties.
        /// </summary>
        public TUserAlias(int parentUserID, int childUserID, bool isDemo) : this(-1, TBase.eReadOptions.AnyButDraft)
        {
            _ParentUserID = parentUserID;
            _ChildUserID = childUserID;
            _IsDemo = isDemo;
        }

        public TUserAlias(int ItemID, eReadOptions opt) : base(ItemID, opt)
        // main or default constructor
        {
            // Only a positive ID loads a stored row. The -1 used by the other constructors leaves
            // an unsaved object.
            if (ItemID > 0)
            {
                this.ReadDatabase();
            }
        }
        #endregion

        public static void RemoveAlias(int parentID, int aliasID)
        {
            // The null-conditional call makes this a no-op when no alias exists for the pair.
            TUserAlias.Find(parentID, aliasID)?.Delete();
        }

        public static TUserAlias Find(int parentID, int childID)
        {
            TUserAlias tempUserAlias = null;

            // Filters on both IDs together. If several rows match, the first row the reader
            // returns is used; an empty result gives null.
            List<TUserAlias> tempList = TUserAlias.GetList(Sql.Format("select * from {0} where ParentUserID={1} and ChildUserID={2} {!dad}", TUserAlias.DatabaseTableName, parentID, childID));
            if (tempList.Count > 0)
            {
                tempUserAlias = tempList[0];
            }
            return tempUserAlias;
        }

        public static List<TUserAlias> GetList()
        {
            return TUserAlias.GetList(Sql.Format("select * from {0} where 1=1 {!dad}", TUserAlias.DatabaseTableName));
        }

        public static List<TUserAlias> GetList(int userID)
        {
            // Lists only the aliases where userID is the parent. Rows where that user is the child
            // are not included.
            return TUserAlias.GetList(Sql.Format("select * from {0} where ParentUserID={1} {!dad}", TUserAlias.DatabaseTableName, userID));
        }

        private static List<TUserAlias> GetList(string sqlText)
        {
            TUserAlias temp = new TUserAlias();
            List<TUserAlias> list = new List<TUserAlias>();
            TSuperBase.DbContainer container = null;
            // Stays at -1, so the break below never fires and every row is loaded.
            int max = -1;    // maximum number of items to return, if available

            try
            {
                container = GetListStart(sqlText);

                // A null reader gives an empty list rather than an exception. The finally block
                // still releases the container.
                if (container.dataReader == null)
                {
                    return list;
                }

                int nr = 0;
                while (container.dataReader.Read())
                {
                    ++nr;

                    temp = new TUserAlias();
                    temp.LoadData(container.dataReader);
                    // Unlike the privilege lists, this list is not re-sorted, so it keeps the
                    // order the database returns.
                    list.Add(temp);

                    if (max >= 0 && nr >= max) break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(container);
            }

            return list;
        }

        protected override string GetObjectFriendlyName => FriendlyName;

        public new static string DatabaseTableName = TConst.ObjectMetadata[typeof(TUserAlias)].DatabaseTable;
        public new static string FriendlyName = TConst.ObjectMetadata[typeof(TUserAlias)].FriendlyName;

        protected override string GetDatabaseTableName => TUserAlias.DatabaseTableName;

        protected override eDeleteMethod DeleteMethod()
        {
            return TBase.eDeleteMethod.Delete;
        }

        private int _ParentUserID;
        private int _ChildUserID;

        private TUser _ChildUser;
        [GarroraCacheFlag]
        public bool ChildUser_CACHED = false;

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnValues = new ArrayList();
            int currentVersionNr = this.VersionNumber;

            // Nothing is written unless the object is marked changed or is being saved as a draft.
            if (SomethingChanged | isDraft)
            {
                columnValues.Add(new columnInfo("ParentUserID", ParentUserID));
                columnValues.Add(new columnInfo("ChildUserID", ChildUserID));
                // DoUpdate returns the row ID, which is stored back so a newly inserted alias gets
                // its real ID.
                ID = DoUpdate(columnValues, ref currentVersionNr, isDraft);
                VersionNumber = currentVersionNr;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ParentUserID = AssignValue(_ParentUserID, dr["ParentUserID"]);
                _ChildUserID = AssignValue(_ChildUserID, dr["ChildUserID"]);
            }
            catch (IndexOutOfRangeException x)
            {
                // The DbDataReader string indexer throws IndexOutOfRangeException for an unknown
                // column. That exception is reported here instead of being rethrown.
                MissingColumnError(TUserAlias.DatabaseTableName, x.Message);
            }
        }

        public static void Create(int parentID, int childID)
        {
            Create(parentID, childID, false);
        }

        public static void Create(int parentID, int childID, bool isDemo)
        {
            // Checking Find first keeps each parent-child pair to a single row.
            if (TUserAlias.Find(parentID, childID) == null)
            {
                TUserAlias ua = new TUserAlias(parentID, childID, isDemo);
                ua.Add(false);
                // The constructor set the IDs without going through the properties, and
                // UpdateSpecific writes only when SomethingChanged or isDraft is true. Forcing the
                // flag makes Update save both IDs.
                ua.SomethingChanged = true;
                ua.Update();
            }
        }

        public static void Delete(int parentID, int childID, bool deleteFromTable)
        {
            TUserAlias ua = TUserAlias.Find(parentID, childID);
            if (ua != null)
            {
                ua.Delete();
            }
        }

        #region Properties
        public int ParentUserID
        {
            get { return _ParentUserID; }
            set
            {
                this.propertyChangeChecks();
                _ParentUserID = value;
            }
        }

        public int ChildUserID
        {
            get { return _ChildUserID; }
            set
            {
                this.propertyChangeChecks();
                _ChildUserID = value;
            }
        }

        public TUser ChildUser
        {
            get
            {
                // The flag is set after the first lookup, whether or not a user was found. Later
                // reads return the stored result until ChildUser_CACHED is set back to false, even
                // if ChildUserID changes.
                if (!ChildUser_CACHED)
                {
                    if (ChildUserID > 0)
                    {
                        try
                        {
                            _ChildUser = new TUser(ChildUserID, TBase.eReadOptions.AnyButDraft);
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                            _ChildUser = null;
                        }
                    }
                    else
                    {
                        _ChildUser = null;
                    }
                    ChildUser_CACHED = true;
                }
                return _ChildUser;
            }
        }
        #endregion
    }
}
