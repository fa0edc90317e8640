/*
 * Maps one comment row to an object with seven stored fields and a lazily looked-up author, and
 * reads it by ID or by ticket. Each setter passes the old and new value to propertyChangeChecks,
 * and only when that returns true stores the value and calls afterPropertyChanged. Rows come in
 * through LoadDataSpecific, either from ReadDatabase in the constructor or from the GetList reader
 * loop. Changes go back out as column/value pairs to DoUpdate.
 */
using System;
using System.Linq;
using System.Data.Common;
using System.Collections;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Reflection;
using System.Collections.Specialized;	// For StringDictionary and collections
using Core.Exceptions;

namespace Garrora.Data
{
    public class TZendeskComment : TBase
    {
        protected override String GetObjectFriendlyName { get { return FriendlyName; } }
        protected override String GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Looked up once per type from TConst.ObjectMetadata, keyed by this class's Type. GetList
        /// builds its query from this name, and MissingColumnError reports it.
        /// </summary>
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TZendeskComment)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TZendeskComment)].FriendlyName;

        private Int64 _TicketID;
        public Int64 TicketID
        {
            get { return _TicketID; }
            set
            {
                // The checks get the plain property name, while MethodInfo.GetCurrentMethod().Name
                // below gives the accessor name, e.g. "set_TicketID". When the checks fail, the
                // old value stays and nothing is reported.
                if (propertyChangeChecks(this, _TicketID, value, "TicketID"))
                {
                    _TicketID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private Int64 _ZId;
        public Int64 ZId
        {
            get { return _ZId; }
            set
            {
                if (propertyChangeChecks(this, _ZId, value, "ZId"))
                {
                    _ZId = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The ZendeskUser getter matches this value against TZendeskUser.ZId.
        /// </summary>
        private Int64 _AuthorId;
        public Int64 AuthorId
        {
            get { return _AuthorId; }
            set
            {
                if (propertyChangeChecks(this, _AuthorId, value, "AuthorId"))
                {
                    _AuthorId = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _PlainText;
        public string PlainText
        {
            get { return _PlainText; }
            set
            {
                if (propertyChangeChecks(this, _PlainText, value, "PlainText"))
                {
                    _PlainText = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _HTML;
        public string HTML
        {
            get { return _HTML; }
            set
            {
                if (propertyChangeChecks(this, _HTML, value, "HTML"))
                {
                    _HTML = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private Boolean _Public;
        public Boolean Public
        {
            get { return _Public; }
            set
            {
                if (propertyChangeChecks(this, _Public, value, "Public"))
                {
                    _Public = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private DateTime _ZCreatedDate;
        public DateTime ZCreatedDate
        {
            get { return _ZCreatedDate; }
            set
            {
                if (propertyChangeChecks(this, _ZCreatedDate, value, "ZCreatedDate"))
                {
                    _ZCreatedDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private TZendeskUser _ZendeskUser;
        /// <summary>
        /// While this public flag is true, the getter returns _ZendeskUser without a query. Setting
        /// it back to false makes the next read look the author up again.
        /// </summary>
        [GarroraCacheFlag]
        public bool ZendeskUser_CACHED = false;
        public TZendeskUser ZendeskUser
        {
            get
            {
                // The lookup can return zero, one or several users with the same ZId. With none,
                // null is kept; with three, the last one (index 2) is kept. The flag is set even
                // for null, so an author with no match is not queried again on each access.
                if (ZendeskUser_CACHED == false)
                {
                    _ZendeskUser = null;

                    var zendeskUsers = TZendeskUser.GetByZendeskId(_AuthorId);
                    if (zendeskUsers.Count > 0)
                    {
                        _ZendeskUser = zendeskUsers[zendeskUsers.Count - 1];
                    }
                    ZendeskUser_CACHED = true;
                }
                return (_ZendeskUser);
            }
        }

        #region Constructor(s)

        /// <summary>
        /// Passes ItemID -1, so the ItemID &gt; 0 test skips ReadDatabase and the object starts
        /// empty, as GetList needs before it calls LoadData.
        /// </summary>
        public TZendeskComment()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        public TZendeskComment(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;
            // Only positive IDs are read, so 0 and negative IDs both give an unloaded instance.
            if (ItemID > 0)
                ReadDatabase();
        }

        #endregion

        #region List Functions

        public static List<TZendeskComment> GetList(int ticketID)
        {
            return GetList(Sql.Format("select * from {0} where [TicketID]={1} {!dad}", DatabaseTableName, ticketID));
        }

        public static List<TZendeskComment> GetListSQL(string v)
        {
            return GetList(v);
        }

        /// <summary>
        /// Builds a fresh TZendeskComment from each row with LoadData(reader, false). The finally
        /// block calls GetListEnd in every case, including the early return when no reader comes
        /// back and an exception from LoadData.
        /// </summary>
        static private List<TZendeskComment> GetList(string sqlText)
        {
            TZendeskComment klass = new TZendeskComment();
            List<TZendeskComment> List = new List<TZendeskComment>();

            var res = new TSuperBase.DbContainer();
            int MaxItems = -1;

            try
            {
                res = TSuperBase.GetListStart(sqlText);
                if (res.dataReader == null)
                    return List;

                int Counter = 0;
                while (res.dataReader.Read())
                {
                    Counter++;

                    klass = new TZendeskComment();
                    klass.LoadData(res.dataReader, false);

                    List.Add(klass);

                    if ((MaxItems >= 0) && (Counter >= MaxItems))
                        break;
                }
            }
            finally
            { TSuperBase.GetListEnd(res); }

            return (List);
        }

        #endregion

        #region Create, Update, Delete functions

        /// <summary>
        /// Deleting a comment uses eDeleteMethod.Archive.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft,
                        int previousID)
        {
            ArrayList pairs = new ArrayList();
            int srvVersionNo = this.VersionNumber;

            // If nothing changed and this is not a draft save, nothing is sent and ID and
            // VersionNumber keep their values. Otherwise all seven columns are written, not only
            // the changed ones. DoUpdate's result becomes ID, and the version it updates by ref is
            // copied back.
            if (SomethingChanged || isDraft)
            {
                pairs.Add(new columnInfo("TicketID", this.TicketID));
                pairs.Add(new columnInfo("HTML", this.HTML));
                pairs.Add(new columnInfo("PlainText", this.PlainText));
                pairs.Add(new columnInfo("ZId", this.ZId));
                pairs.Add(new columnInfo("AuthorId", this.AuthorId));
                pairs.Add(new columnInfo("Public", this.Public));
                pairs.Add(new columnInfo("ZCreatedDate", this.ZCreatedDate));
                ID = DoUpdate(pairs, ref srvVersionNo, isDraft);
                VersionNumber = srvVersionNo;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Fields are set directly, not through the setters, so loading runs no change
                // checks and reports no changes.
                _TicketID = AssignValue(_TicketID, dr["TicketID"]);
                _HTML = AssignValue(_HTML, dr["HTML"]);
                _PlainText = AssignValue(_PlainText, dr["PlainText"]);
                _ZId = AssignValue(_ZId, dr["ZId"]);
                _AuthorId = AssignValue(_AuthorId, dr["AuthorId"]);
                _Public = AssignValue(_Public, dr["Public"]);
                _ZCreatedDate = AssignValue(_ZCreatedDate, dr["ZCreatedDate"]);
            }
            catch (IndexOutOfRangeException Ex)
            {
                MissingColumnError(DatabaseTableName, Ex.Message);
            }
        }
        #endregion

    }
}
