/*
 * Links a user to a ticket they watch, persisted through TBase with TicketID and UserID as its
 * only columns. Instances come from constructing with a positive ID or from GetList, which reads
 * all rows or one ticket's rows into new objects. WatchingUser loads the matching TUser on first
 * access and caches it behind a public flag, and WatchingUserName builds on it. Saves write only
 * when something changed or for a draft, and deletion removes the row.
 */
using Garrora.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data
{
    public class TTicketWatch : TBase
    {
        // static and protected variables
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketWatch)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicketWatch)].FriendlyName;

        int _TicketID;
        int _UserID;
        /// <summary>
        /// The flag is set once WatchingUser has tried a load, whether or not the user was found.
        /// The UserID setter does not clear it, so after UserID changes WatchingUser still returns
        /// the user loaded first.
        /// </summary>
        [GarroraCacheFlag()]
        public bool WatchingUser_CACHED;
        private TUser _WathcingUser;


        // overriding some base methods
        #region

        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }

        #endregion

        // accessors
        #region

        public int TicketID
        {
            get { return _TicketID; }
            set
            { if (propertyChangeChecks(this, _TicketID, value, nameof(TicketID))) { _TicketID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        public int UserID
        {
            get { return _UserID; }
            set
            { if (propertyChangeChecks(this, _UserID, value, nameof(UserID))) { _UserID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Passing -1 skips the read, giving an unsaved watch.
        /// </summary>
        public TTicketWatch()
            : this(-1, eReadOptions.none)
        {
        }
        public TTicketWatch(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;

            if (ItemID > 0)
                ReadDatabase();
        }
        #endregion //constructors

        #region DB statics

        public static List<TTicketWatch> GetList()
        {
            string sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            return GetList(sqlText);
        }

        public static List<TTicketWatch> GetList(int ticketID)
        {
            string sqlText = Sql.Format("select * from {0} where TicketID={1} {!dad}", DatabaseTableName, ticketID);
            return GetList(sqlText);
        }

        /// <summary>
        /// Same reader loop as the status tracker: numToFetch stays -1 so every row is read, a null
        /// reader returns an empty list, and GetListEnd runs in finally on every path.
        /// </summary>
        public static List<TTicketWatch> GetList(string sqlText)
        {
            TTicketWatch newWatch;

            List<TTicketWatch> retVal = new List<TTicketWatch>();

            TSuperBase.DbContainer dbCont = new TSuperBase.DbContainer();

            int i = 0;
            int numToFetch = -1;

            try
            {
                dbCont = TSuperBase.GetListStart(sqlText, null, null, false);
                if (dbCont.dataReader == null)
                {
                    return retVal;	// retVal is empty;
                }
                while (dbCont.dataReader.Read())
                {
                    i++;

                    newWatch = new TTicketWatch();
                    newWatch.LoadData(dbCont.dataReader, false);

                    retVal.Add(newWatch);

                    if (0 <= numToFetch && i >= numToFetch) break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbCont, null);
            }

            return retVal;
        }
        #endregion

        #region User Cached

        public TUser WatchingUser
        {
            get
            {

                if (!WatchingUser_CACHED)
                {
                    try
                    {
                        // A missing record is caught and leaves the field unchanged, null on a
                        // first attempt, and the flag is still set so the lookup is not retried.
                        // Any other exception skips the flag, so the next access tries again.
                        _WathcingUser = new TUser(_UserID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {}
                    WatchingUser_CACHED = true;
                }

                return _WathcingUser;

            }
        }

        public string WatchingUserName
        {
            get
            {
                // Gives an empty string rather than null when no user was found, and reading
                // WatchingUser here can trigger the first load.
                if (WatchingUser == null)
                    return "";
                return WatchingUser.DisplayName;
            }
        }

        #endregion

        #region update load and delete
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.DeleteFromDatabase;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList alist = new ArrayList();
            int tempVersionNumber = VersionNumber;

            // With no change and no draft, nothing is written and ID and VersionNumber are left
            // untouched.
            if (SomethingChanged || isDraft)
            {
                alist.Add(new columnInfo("TicketID", TicketID));
                alist.Add(new columnInfo("UserID", UserID));
                ID = DoUpdate(alist, ref tempVersionNumber, isDraft);
                VersionNumber = tempVersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Both fields are set directly, and a missing column throws
                // IndexOutOfRangeException, which is passed to MissingColumnError.
                _TicketID = AssignValue(_TicketID, dr["TicketID"]);
                _UserID = AssignValue(_UserID, dr["UserID"]);
            }
            catch (IndexOutOfRangeException n)
            {
                MissingColumnError(DatabaseTableName, n.Message);
            }
        }
        #endregion

    }
}
