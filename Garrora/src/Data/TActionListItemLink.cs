/*
 * A database-backed record that ties an action list to an item, a linked action list, a question,
 * an answer or a user-value slot, with an order and a parent item. Setters go through
 * propertyChangeChecks and afterPropertyChanged from TBase, and only store a value when that check
 * passes. The navigation properties load their related record once and keep it behind a public
 * cached flag. Constructors either read one row by ID or look up, and optionally insert, the row
 * for an action list and item pair. The list methods build SQL and hand it to GetListSQL.
 * UpdateSpecific and LoadDataSpecific map fields to columns in both directions.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Collections;
using System.Reflection;
using Core.Exceptions;
using Garrora.Interfaces;

namespace Garrora.Data
{
    #region Class definition

    [System.Runtime.Serialization.DataContract]
    public class TActionListItemLink : TBase, IIsSyncable
    {
        #region Variables

        private int _ActionListID;
        private int _ActionListItemID;
        private int _LinkedActionListID;
        private int _Order;
        private int _ParentItemID;

        private eLinkType _LinkType;

        private string _QuestionText;

        /// <summary>
        /// Lazily filled by the ActionListItem getter; the public flag below says whether this
        /// field is current, even when it holds null.
        /// </summary>
        private TActionListItem _ActionListItem;
        [GarroraCacheFlag]
        public bool ActionListItem_CACHED;
        private TActionList _LinkedActionList;
        [GarroraCacheFlag]
        public bool LinkedActionList_CACHED;

        #endregion
        #region Constants
        /// <summary>
        /// UpdateSpecific stores LinkType by name, not by number, and LoadDataSpecific matches on
        /// that name. Renaming a member stops existing rows from reading back as it, while changing
        /// the numbers has no effect on stored data.
        /// </summary>
        public enum eLinkType
        {
            ActionListItem = 0,
            LinkedActionList = 1,
            Question = 2,
            Answer = 3,
            UserValue_DateTime = 4,
            UserValue_Numeric = 5,
            UserValue_Memo = 6,
            UserValue_None = 7
        }
        #endregion
        #region Properties
        /// <summary>
        /// Both overrides return the static metadata values declared at the end of the class, so
        /// every instance reports the same table and name.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        //*****************************************************************
        public bool IsSendToAll { get; set; }

        //******************************************************************
        [System.Runtime.Serialization.DataMember]
        public int ActionListID
        {
            get { return _ActionListID; }
            set
            {
                // The field and afterPropertyChanged are touched only when propertyChangeChecks
                // approves. The name passed is the accessor's own, for example "set_ActionListID".
                if (propertyChangeChecks(this, _ActionListID, value))
                {
                    _ActionListID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        //******************************************************************
        [System.Runtime.Serialization.DataMember]
        public int LinkedActionListID
        {
            get { return _LinkedActionListID; }
            set
            {
                if (propertyChangeChecks(this, _LinkedActionListID, value))
                {
                    _LinkedActionListID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        //******************************************************************
        [System.Runtime.Serialization.DataMember]
        public int ActionListItemID
        {
            get { return _ActionListItemID; }
            set
            {
                if (propertyChangeChecks(this, _ActionListItemID, value))
                {
                    _ActionListItemID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        //******************************************************************
        [System.Runtime.Serialization.DataMember]
        public int Order
        {
            get { return _Order; }
            set
            {
                if (propertyChangeChecks(this, _Order, value))
                {
                    _Order = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        //******************************************************************
        [System.Runtime.Serialization.DataMember]
        public int ParentItemID
        {
            get { return _ParentItemID; }
            set
            {
                if (propertyChangeChecks(this, _ParentItemID, value))
                {
                    _ParentItemID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        //******************************************************************
        //*****************************************************************
        [System.Runtime.Serialization.DataMember]
        public eLinkType LinkType
        {
            get { return _LinkType; }
            set
            {
                if (propertyChangeChecks(this, _LinkType, value))
                {
                    _LinkType = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        //******************************************************************
        [DatabaseFieldName("QuestionText"), System.Runtime.Serialization.DataMember]
        public String QuestionText
        {
            // A null field reads as an empty string, so UpdateSpecific writes "" rather than null
            // for an unset question.
            get { if (_QuestionText == null) { return ""; } else { return _QuestionText; } }
            set
            {
                if (propertyChangeChecks(this, _QuestionText, value))
                {
                    _QuestionText = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        //******************************************************************
        public TActionListItem ActionListItem
        {
            get
            {
                // When the flag is false the item is fetched at most once. It is skipped for an ID
                // of 0 or less, and a RecordNotFoundException leaves null. The flag is set either
                // way, so a missing record is not queried again. Setting ActionListItemID does not
                // clear the flag, so an item that was already loaded keeps being returned.
                if (!ActionListItem_CACHED)
                {
                    _ActionListItem = null;

                    try
                    {
                        if (ActionListItemID > 0)
                        {
                            _ActionListItem = new TActionListItem(ActionListItemID, Garrora.Data.TBase.eReadOptions.Active);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }

                    ActionListItem_CACHED = true;
                }
                return _ActionListItem;
            }
            set
            {
                // Marking the cache as filled makes the getter return the assigned object, even
                // null, without reading the database.
                ActionListItem_CACHED = true;
                _ActionListItem = value;
            }
        }

        //******************************************************************
        public TActionList LinkedActionList
        {
            get
            {
                if (!LinkedActionList_CACHED)
                {
                    _LinkedActionList = null;

                    try
                    {
                        // Same pattern as ActionListItem, keyed on the backing field. An ID of 0
                        // or less gives null without a query.
                        if (_LinkedActionListID > 0)
                        {
                            _LinkedActionList = new TActionList(_LinkedActionListID, Garrora.Data.TBase.eReadOptions.Active);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }

                    LinkedActionList_CACHED = true;
                }
                return _LinkedActionList;
            }
            set
            {
                LinkedActionList_CACHED = true;
                _LinkedActionList = value;
            }
        }

        //*****************************************************************
        public bool IsUserValue
        {
            get
            {
                // True when LinkType is in TActionListItem.UserValueTypes; the four UserValue_
                // members are the apparent candidates.
                return TActionListItem.UserValueTypes.Contains(LinkType);
            }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// Passes -1, so the constructor below skips ReadDatabase and the object starts empty.
        /// </summary>
        public TActionListItemLink() : this(-1, eReadOptions.none) { }

        public TActionListItemLink(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History keeping is switched off for every instance before any read happens.
            _keepHistory = false;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }

        /// <summary>
        /// Finds or creates the row for an action list and item pair, then loads it when an ID
        /// above zero comes back. With create false and no match, the object stays empty.
        /// </summary>
        public TActionListItemLink(int actionListID, int actionListItemID, int order, bool create = false)
            : this(-1, eReadOptions.Archived)
        {
            // When create is true and no row exists, GetID inserts through this same object. The
            // ID it returns is therefore this object's own ID.
            ID = GetID(actionListID, actionListItemID, order, create);
            if (_ID > 0) ReadDatabase();
        }

        public int GetID(int actionListID, int actionListItemID, int order, bool create)
        {
            // The lookup filters only on ActionListID and ActionListItemID; order is used only
            // when a new row is created.
            String sql = Sql.Format("select ID from " + DatabaseTableName + " where [ActionListID] = {0} AND [ActionListItemID] = {1} {!dad}", actionListID, actionListItemID);
            int? id = Sql.ExecuteGetFirstValue(sql);
            if (id == null)
            {
                if (create)
                {
                    try
                    {
                        // Add, then set the key fields, then Update, so the new row carries the
                        // requested IDs and order.
                        this.Add(false);
                        ActionListID = actionListID;
                        ActionListItemID = actionListItemID;
                        Order = order;
                        this.Update();
                        return this.ID;
                    }
                    catch (Core.Exceptions.GarroraKeyViolation)
                    {
                        // A key violation on insert leads to running the same lookup again. The ID
                        // found is returned, or 0 if the row still cannot be seen.
                        id = Sql.ExecuteGetFirstValue(sql);
                        if (id == null)
                            return 0;
                        else
                            return id.Value;
                    }
                }
                else
                {
                    return 0;
                }
            }
            else
            {
                return id.Value;
            }
        }


        #endregion
        #region GetList

        public static List<TActionListItemLink> GetListPerActionList(int actionListID, bool includeDeleted = false)
        {
            String sql;

            // With includeDeleted the {!dad} token is left out of the query, so that filter no
            // longer applies.
            if (includeDeleted)
            {
                sql = Sql.Format("select * from {0} where [ActionListID]={1} ",  DatabaseTableName, actionListID);
            }
            else
            {
                sql = Sql.Format("select * from {0} where [ActionListID]={1} {!dad}", DatabaseTableName, actionListID);
            }

            return GetListSQL(sql);
        }

        public static List<TActionListItemLink> GetListPerItem(int actionListItemID)
        {
            return GetListSQL(Sql.Format("select * from {0} where [ActionListItemID]={1} {!dad}", DatabaseTableName, actionListItemID));
        }

        public static List<TActionListItemLink> GetList()
        {
            return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        public static List<TActionListItemLink> GetQueuedListForActionList(int unqueuedActionListID, int previousllyAllocationActionListID, string originatorDBGUID)
        {
            // Single quotes are doubled because the value is embedded between quotes in the SQL
            // text. For example, a'b becomes a''b. A null value stays null.
            string safeOriginatorDBGUID = originatorDBGUID == null ? null : originatorDBGUID.Replace("'", "''");
            // Rows match when they belong to either of the two action list IDs and also have the
            // given originator and the Queued flag.
            return GetListSQL(Sql.Format("select * from {0} where (ActionListID = {1} or ActionListID = {2}) and OriginatorDBGUID = '{3}' and Queued = {true}",
                DatabaseTableName, unqueuedActionListID, previousllyAllocationActionListID, safeOriginatorDBGUID));
        }

        public static List<TActionListItemLink> GetListSQL(string sqlText)
        {
            TActionListItemLink myObject = new TActionListItemLink();
            List<TActionListItemLink> myList = new List<TActionListItemLink>();
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            // A maxItems of -1 means no limit, because the break below only fires when maxItems is
            // 0 or more. Setting it to 5 would stop the loop after the fifth row.
            int maxItems = -1;

            try
            {
                dbContainer = TSuperBase.GetListStart(sqlText, null);

                if (dbContainer.dataReader != null)
                {
                    int itemsProcessed = 0;

                    while (dbContainer.dataReader.Read())
                    {
                        itemsProcessed++;

                        // A new instance is made for each row, so each list entry is a separate
                        // object filled by LoadData.
                        myObject = new TActionListItemLink();
                        myObject.LoadData(dbContainer.dataReader);
                        myList.Add(myObject);

                        if (maxItems >= 0 && itemsProcessed >= maxItems)
                        {
                            break;
                        }
                    }
                }
            }
            finally
            {
                // GetListEnd sits in finally, so it runs even when the query or a row load throws.
                TSuperBase.GetListEnd(dbContainer);
            }

            return myList;
        }

        #endregion
        #region Implementation
        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting a link goes through the Archive method of TBase rather than any other
            // delete method.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList myList = new ArrayList();
            int tempVersionNumber = VersionNumber;

            // Nothing is written unless a property changed or a draft is being saved. When nothing
            // is written, ID and VersionNumber stay as they are.
            if (SomethingChanged || isDraft)
            {
                myList.Add(new columnInfo("ActionListID", ActionListID));
                myList.Add(new columnInfo("ActionListItemID", ActionListItemID));
                myList.Add(new columnInfo("Order", Order));
                // The ParentItemID property maps to the column named ParentID, and
                // LoadDataSpecific reads it back from the same column.
                myList.Add(new columnInfo("ParentID", ParentItemID));
                // The enum is written as its name, for example "Question", not as its number 2.
                myList.Add(new columnInfo("LinkType", LinkType.ToString()));
                myList.Add(new columnInfo("LinkedActionListID", LinkedActionListID));
                myList.Add(new columnInfo("QuestionText", QuestionText));

                // DoUpdate receives the version number by reference. The possibly changed value is
                // copied back afterwards, and the returned ID replaces the current one.
                ID = DoUpdate(myList, ref tempVersionNumber, isDraft);
                VersionNumber = tempVersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Reading a column that the reader does not have throws IndexOutOfRangeException,
                // which is caught below. Fields assigned before the missing column keep their new
                // values.
                _ActionListID = AssignValue(_ActionListID, dr["ActionListID"]);
                _ActionListItemID = AssignValue(_ActionListItemID, dr["ActionListItemID"]);
                _Order = AssignValue(_Order, dr["Order"]);
                _ParentItemID = AssignValue(_ParentItemID, dr["ParentID"]);
                _LinkedActionListID = AssignValue(_LinkedActionListID, dr["LinkedActionListID"]);
                _QuestionText = AssignValue(_QuestionText, dr["QuestionText"]);

                // The default comes first, so text that matches no member name leaves LinkType as
                // ActionListItem.
                _LinkType = eLinkType.ActionListItem;

                string sTemp = eLinkType.ActionListItem.ToString();
                // The string read from the row is compared against each member name in turn. The
                // matching member wins, mirroring the ToString used in UpdateSpecific.
                sTemp = AssignValue(sTemp, dr["LinkType"]);

                if (sTemp == eLinkType.ActionListItem.ToString())
                {
                    _LinkType = eLinkType.ActionListItem;
                }
                else if (sTemp == eLinkType.LinkedActionList.ToString())
                {
                    _LinkType = eLinkType.LinkedActionList;
                }
                else if (sTemp == eLinkType.Question.ToString())
                {
                    _LinkType = eLinkType.Question;
                }
                else if (sTemp == eLinkType.Answer.ToString())
                {
                    _LinkType = eLinkType.Answer;
                }
                else if (sTemp == eLinkType.UserValue_DateTime.ToString())
                {
                    _LinkType = eLinkType.UserValue_DateTime;
                }
                else if (sTemp == eLinkType.UserValue_Numeric.ToString())
                {
                    _LinkType = eLinkType.UserValue_Numeric;
                }
                else if (sTemp == eLinkType.UserValue_Memo.ToString())
                {
                    _LinkType = eLinkType.UserValue_Memo;
                }
                else if (sTemp == eLinkType.UserValue_None.ToString())
                {
                    _LinkType = eLinkType.UserValue_None;
                }
            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column is passed to MissingColumnError with the table name and the
                // exception message, instead of letting the exception continue.
                TBase.MissingColumnError(DatabaseTableName, e.Message);
            }
        }

        #endregion

        /// <summary>
        /// Both values are static initialisers looked up in TConst.ObjectMetadata by this type.
        /// They are shared by all instances and by the static list methods.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TActionListItemLink)].DatabaseTable;
        public static String FriendlyName = TConst.ObjectMetadata[typeof(TActionListItemLink)].FriendlyName;


        /// <summary>
        /// Create custom indexes for the table
        /// </summary>
        public static void CreateIndexes()
        {
            // The bracketed names are passed as they stand to BuildIndexSQL, together with the
            // table name and "ActionListID". The SQL it returns is then run through Sql.Execute.
            string[] columns = new string[] { "[ActionListID]", "[Archived]", "[Deleted]", "[__Draft]", "[Queued]" };
            Sql.Execute(TSQLBuild.BuildIndexSQL(TActionListItemLink.DatabaseTableName, "ActionListID", columns), false);
        }
    }
    #endregion
}
