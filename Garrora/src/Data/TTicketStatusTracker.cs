/*
 * Records one ticket status change for a ticket and a user, holding from and to values, a
 * completion flag and the kind of change. Rows are read either by constructing with a positive ID
 * or through GetList. GetList's overloads build a query for all rows or for one ticket, then
 * stream a reader into new instances. StatusType is saved as the enum name and parsed back on
 * load, while the other columns go through AssignValue. Saves write only when something changed or
 * for a draft, and deletion removes the row from the database.
 */
using Garrora.Data;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Garrora.Data
{
    public class TTicketStatusTracker : TBase
    {
        // static and protected variables
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketStatusTracker)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TTicketStatusTracker)].FriendlyName;

        int _TicketID;
        int _UserID;
        int _StatusFrom;
        int _StatusTo;
        bool _Complete;
        /// <summary>
        /// Stored by member name, through ToString in UpdateSpecific and Enum.TryParse in
        /// LoadDataSpecific, so saved rows depend on these names; a renamed member would no longer
        /// parse from older rows.
        /// </summary>
        public enum eStatusType
        {
            User = 0,
            Team = 1,
            Status = 2,
            Priority = 3,
        }
        eStatusType _StatusType;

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
            // Each setter writes the field and reports set_ plus the property name only when
            // propertyChangeChecks returns true.
            set
            { if (propertyChangeChecks(this, _TicketID, value, nameof(TicketID))) { _TicketID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        public int UserID
        {
            get { return _UserID; }
            set
            { if (propertyChangeChecks(this, _UserID, value, nameof(UserID))) { _UserID = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        public int StatusFrom
        {
            get { return _StatusFrom; }
            set
            { if (propertyChangeChecks(this, _StatusFrom, value, nameof(StatusFrom))) { _StatusFrom = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        public int StatusTo
        {
            get { return _StatusTo; }
            set
            { if (propertyChangeChecks(this, _StatusTo, value, nameof(StatusTo))) { _StatusTo = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        public bool Complete
        {
            get { return _Complete; }
            set
            { if (propertyChangeChecks(this, _Complete, value, nameof(Complete))) { _Complete = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }
        public eStatusType StatusType
        {
            get { return _StatusType; }
            set
            { if (propertyChangeChecks(this, _StatusType, value, nameof(StatusType))) { _StatusType = value; afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); } }
        }

        #endregion

        #region constructors
        /// <summary>
        /// Passes -1 with eReadOptions.none, so no read takes place; unlike the print classes,
        /// UseLockingForThisObject is not set here.
        /// </summary>
        public TTicketStatusTracker()
            : this(-1, eReadOptions.none)
        {
        }
        public TTicketStatusTracker(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Only history is turned off before the optional read for a positive ID.
            _keepHistory = false;

            if (ItemID > 0)
                ReadDatabase();
        }
        #endregion //constructors

        #region DB statics

        public static List<TTicketStatusTracker> GetList()
        {
            // 1=1 matches every row and gives the WHERE clause a base for the trailing token.
            string sqlText = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            return GetList(sqlText);
        }

        public static List<TTicketStatusTracker> GetList(int ticketID)
        {
            // ticketID is written into the text as a bare number.
            string sqlText = Sql.Format("select * from {0} where TicketID={1} {!dad}", DatabaseTableName, ticketID);
            return GetList(sqlText);
        }

        /// <summary>
        /// Opens a reader with GetListStart and releases it in GetListEnd from the finally block,
        /// which also runs on the early return and when LoadData throws.
        /// </summary>
        public static List<TTicketStatusTracker> GetList(string sqlText)
        {
            TTicketStatusTracker newTR;

            List<TTicketStatusTracker> retVal = new List<TTicketStatusTracker>();

            TSuperBase.DbContainer dbCont = new TSuperBase.DbContainer();

            int i = 0;
            // With numToFetch fixed at -1, 0 <= numToFetch is false, so the loop reads every row;
            // a value of 5 would stop after the fifth row.
            int numToFetch = -1;

            try
            {
                dbCont = TSuperBase.GetListStart(sqlText, null, null, false);
                // A null reader yields an empty list rather than an exception.
                if (dbCont.dataReader == null)
                {
                    return retVal;	// retVal is empty;
                }
                while (dbCont.dataReader.Read())
                {
                    i++;

                    // Each row gets a fresh instance from the parameterless constructor, which
                    // does no read, filled from the current reader row.
                    newTR = new TTicketStatusTracker();
                    newTR.LoadData(dbCont.dataReader, false);

                    retVal.Add(newTR);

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

        #region update load and delete
        protected override eDeleteMethod DeleteMethod()
        {
            // Deletion removes the row outright instead of archiving it.
            return eDeleteMethod.DeleteFromDatabase;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList alist = new ArrayList();
            int tempVersionNumber = VersionNumber;

            // When nothing changed and this is not a draft, nothing is written and ID and
            // VersionNumber stay as they were.
            if (SomethingChanged || isDraft)
            {
                alist.Add(new columnInfo("TicketID", TicketID));
                alist.Add(new columnInfo("UserID", UserID));
                alist.Add(new columnInfo("StatusFrom", StatusFrom));
                alist.Add(new columnInfo("StatusTo", StatusTo));
                alist.Add(new columnInfo("Complete", Complete));
                // Saved as the member name, e.g. Priority rather than 3.
                alist.Add(new columnInfo("StatusType", StatusType.ToString()));
                ID = DoUpdate(alist, ref tempVersionNumber, isDraft);
                VersionNumber = tempVersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _TicketID = AssignValue(_TicketID, dr["TicketID"]);
                _UserID = AssignValue(_UserID, dr["UserID"]);
                _StatusFrom = AssignValue(_StatusFrom, dr["StatusFrom"]);
                _StatusTo = AssignValue(_StatusTo, dr["StatusTo"]);
                _Complete = AssignValue(_Complete, dr["Complete"]);
                // The column is read as text and parsed. On failure Enum.TryParse sets the field
                // to its default, User, so empty or unknown text loads as User, while a numeric
                // string such as 3 parses to Priority.
                string tempStatusType = "";
                tempStatusType = AssignValue(tempStatusType, dr["StatusType"]);
                try
                {
                    Enum.TryParse(tempStatusType, out _StatusType);
                }
                catch
                {

                }
                

            }
            catch (IndexOutOfRangeException n)
            {
                MissingColumnError(DatabaseTableName, n.Message);
            }
        }
        #endregion

    }
}
