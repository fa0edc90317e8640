/*
 * Maps rows of the ticket-to-issue link table onto TBase objects and back. Each property setter
 * writes its backing field only when propertyChangeChecks returns true, then calls
 * afterPropertyChanged. LoadDataSpecific fills the same fields straight from a data reader and
 * bypasses that path. UpdateSpecific sends all nine columns to DoUpdate when something changed or
 * a draft is being saved. The static lookups build SQL by ticket id or by issue ids, and all of
 * them feed one private reader loop that builds a fresh object per row.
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
    /// <summary>
    /// Links a ticket to an issue-tracker item, holding its reference, title, status and sprint
    /// details. Archived rather than deleted.
    /// </summary>
    public class TTicketJIRAIssue : TBase
    {
        /// <summary>
        /// Supply the base class with the table and display names held in the static fields below,
        /// so every instance uses the same pair.
        /// </summary>
        protected override String GetObjectFriendlyName { get { return FriendlyName; } }
        protected override String GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Resolved once, when the type is first used. If the metadata lookup throws, the exception
        /// surfaces as a TypeInitializationException and the type stays unusable for the rest of
        /// the process.
        /// </summary>
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TTicketJIRAIssue)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TTicketJIRAIssue)].FriendlyName;


        /// <summary>
        /// Members take the default values 0 to 3 in order, so a stored JiraStatus of 2 reads back
        /// as Complete. Reordering or inserting members would change the meaning of rows already
        /// saved.
        /// </summary>
        public enum eJiraStatus
        {
            Todo,
            InProgress,
            Complete,
            Closed
        }

        private int _TicketID;
        public int TicketID
        {
            get { return _TicketID; }
            set
            {
                // The change check gets the plain name "TicketID", while afterPropertyChanged gets
                // the setter's runtime method name, which for a property setter is "set_TicketID".
                if (propertyChangeChecks(this, _TicketID, value, "TicketID"))
                {
                    _TicketID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private int _JiraID;
        public int JiraID
        {
            get { return _JiraID; }
            set
            {
                if (propertyChangeChecks(this, _JiraID, value, "JiraID"))
                {
                    _JiraID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        private string _JiraURL;
        public string JiraURL
        {
            get { return _JiraURL; }
            set
            {
                if (propertyChangeChecks(this, _JiraURL, value, "JiraURL"))
                {
                    _JiraURL = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _JiraRef;
        public string JiraRef
        {
            get { return _JiraRef; }
            set
            {
                if (propertyChangeChecks(this, _JiraRef, value, "JiraRef"))
                {
                    _JiraRef = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _JiraTitle;
        public string JiraTitle
        {
            get { return _JiraTitle; }
            set
            {
                if (propertyChangeChecks(this, _JiraTitle, value, "JiraTitle"))
                {
                    _JiraTitle = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Stored as a raw int. Out-of-range values are kept and saved as they are.
        /// </summary>
        private int _JiraStatus;
        public int JiraStatus
        {
            get { return _JiraStatus; }
            set
            {
                if (propertyChangeChecks(this, _JiraStatus, value, "JiraStatus"))
                {
                    _JiraStatus = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The cast does not validate, so a stored 7 yields (eJiraStatus)7, which matches no named
        /// member.
        /// </summary>
        public eJiraStatus JiraStatusEnum
        {
            get { return (eJiraStatus)(_JiraStatus); }
        }

        private Boolean _JiraSprintComplete;
        public Boolean JiraSprintComplete
        {
            get { return _JiraSprintComplete; }
            set
            {
                if (propertyChangeChecks(this, _JiraSprintComplete, value, "JiraSprintComplete"))
                {
                    _JiraSprintComplete = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _JiraSprint;
        public string JiraSprint
        {
            get { return _JiraSprint; }
            set
            {
                if (propertyChangeChecks(this, _JiraSprint, value, "JiraSprint"))
                {
                    _JiraSprint = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private string _JiraIssueType;
        public string JiraIssueType
        {
            get { return _JiraIssueType; }
            set
            {
                if (propertyChangeChecks(this, _JiraIssueType, value, "JiraIssueType"))
                {
                    _JiraIssueType = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #region Constructor(s)

        /// <summary>
        /// An id of -1 makes the full constructor skip ReadDatabase, giving an empty, unsaved link.
        /// </summary>
        public TTicketJIRAIssue()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        public TTicketJIRAIssue(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // Set after the base constructor has run and before ReadDatabase is called.
            _keepHistory = false;
            // Only positive ids reach the database. Zero and negative ids leave every field at its
            // default: 0, null or false.
            if (ItemID > 0)
                ReadDatabase();
        }

        #endregion

        #region List Functions

        static public List<TTicketJIRAIssue> GetList(int ticketID)
        {
            // No ORDER BY is given, so rows come back in whatever order the database yields them.
            return GetList(Sql.Format("select * from {0} where [TicketID]={1}  {!dad}", DatabaseTableName, ticketID));
        }

        /// <summary>
        /// JiraID is not treated as unique here, so several ticket links can come back for one
        /// issue.
        /// </summary>
        static public List<TTicketJIRAIssue> GetFromJiraID(int issueid)
        {
            return GetList(Sql.Format("select * from {0} where [JiraID]={1}  {!dad}", DatabaseTableName, issueid));
        }

        /// <summary>
        /// Builds an IN list, e.g. ids 3, 8 and 15 become "(3,8,15)". An empty list returns an
        /// empty result without querying.
        /// </summary>
        public static List<TTicketJIRAIssue> GetFromJiraID(List<int> jiraIDs)
        {
            // A null list throws a NullReferenceException here, before any SQL is built.
            if (jiraIDs.Count == 0)
                return new List<TTicketJIRAIssue>();
            // string.Join<int> converts each int with ToString, so the ids enter the SQL as plain
            // digits. Duplicates are kept: 3 and 3 give "(3,3)", which the IN test treats as a
            // single match.
            var stringIDs = string.Format("({0})", string.Join<int>(",", jiraIDs));
            return GetList(Sql.Format("select * from {0} where [JiraID] in {1}  {!dad}", DatabaseTableName, stringIDs));
        }

        /// <summary>
        /// Same read loop as the other classes. Every row is returned and the reader is always
        /// released.
        /// </summary>
        static private List<TTicketJIRAIssue> GetList(string sqlText)
        {
            // This first instance is replaced on every row and is never added to the list.
            TTicketJIRAIssue klass = new TTicketJIRAIssue();
            List<TTicketJIRAIssue> List = new List<TTicketJIRAIssue>();

            var res = new TSuperBase.DbContainer();
            // A value of -1 disables the cap below. A non-negative value would stop the loop after
            // that many rows; for example, 5 stops once Counter reaches 5.
            int MaxItems = -1;

            try
            {
                res = TSuperBase.GetListStart(sqlText);
                // A null reader returns the empty list, and the finally block still runs, so
                // GetListEnd receives the container either way.
                if (res.dataReader == null)
                    return List;

                int Counter = 0;
                while (res.dataReader.Read())
                {
                    Counter++;

                    // A new object is needed for each row because the list keeps references.
                    // Reusing one instance would leave every entry pointing at the last row's
                    // data.
                    klass = new TTicketJIRAIssue();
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

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft,
                        int previousID)
        {
            ArrayList pairs = new ArrayList();
            // Seeded with the object's current version and passed to DoUpdate by ref. Whatever it
            // holds afterward becomes VersionNumber.
            int srvVersionNo = this.VersionNumber;

            // When nothing changed and this is not a draft, no columns are written and ID and
            // VersionNumber keep their values.
            if (SomethingChanged || isDraft)
            {
                // All nine columns go out on every write, not only the changed ones, and each
                // value is paired with its column by name.
                pairs.Add(new columnInfo("TicketID", this.TicketID));
                pairs.Add(new columnInfo("JiraID", this.JiraID));
                pairs.Add(new columnInfo("JiraURL", this.JiraURL));
                pairs.Add(new columnInfo("JiraRef", this.JiraRef));
                pairs.Add(new columnInfo("JiraStatus", this.JiraStatus));
                pairs.Add(new columnInfo("JiraSprint", this.JiraSprint));
                pairs.Add(new columnInfo("JiraIssueType", this.JiraIssueType));
                pairs.Add(new columnInfo("JiraTitle", this.JiraTitle));
                pairs.Add(new columnInfo("JiraSprintComplete", this.JiraSprintComplete));
                // ID is overwritten with DoUpdate's return value on every write, not only on the
                // first save.
                ID = DoUpdate(pairs, ref srvVersionNo, isDraft);
                VersionNumber = srvVersionNo;
            }
        }

        /// <summary>
        /// Each value is read by column name. A column absent from the result set is reported
        /// through MissingColumnError rather than thrown.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // The reads run in this order. If a column such as JiraSprint is absent, TicketID
                // through JiraStatus are already loaded, while JiraSprint and the fields after it
                // keep their previous values.
                _TicketID = AssignValue(_TicketID, dr["TicketID"]);
                _JiraID = AssignValue(_JiraID, dr["JiraID"]);
                _JiraURL = AssignValue(_JiraURL, dr["JiraURL"]);
                _JiraRef = AssignValue(_JiraRef, dr["JiraRef"]);
                _JiraStatus = AssignValue(_JiraStatus, dr["JiraStatus"]);
                _JiraSprint = AssignValue(_JiraSprint, dr["JiraSprint"]);
                _JiraIssueType = AssignValue(_JiraIssueType, dr["JiraIssueType"]);
                _JiraTitle = AssignValue(_JiraTitle, dr["JiraTitle"]);
                _JiraSprintComplete = AssignValue(_JiraSprintComplete, dr["JiraSprintComplete"]);
            }
            catch (IndexOutOfRangeException Ex)
            {
                MissingColumnError(DatabaseTableName, Ex.Message);
            }
        }
        #endregion
    }
}
