/*
 * Represents one item of an action list as a database record whose properties track changes. Most
 * setters pass the old and new value to propertyChangeChecks and only assign and call
 * afterPropertyChanged when it returns true. The parent list, the answer link and the shared flag
 * are loaded on first read and kept behind cache flags, which some setters reset. FreeType picks
 * which of three typed user-value fields is active, and UserValue routes reads and writes to that
 * field. Static GetList overloads run SQL and fill items through LoadData, while UpdateSpecific
 * and LoadDataSpecific map the same columns in and out.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Linq;
using System.Runtime.Serialization;
using Garrora.Attributes;
using Garrora.Interfaces;
using Core.Exceptions;

namespace Garrora.Data
{
    /// <summary>
    /// Under DataContract only members marked DataMember are serialized, so the cache flags,
    /// ParentActionList, AnswerTemplateLink, IsShared and the UserValue properties are not part of
    /// the contract.
    /// </summary>
    [DataContract]
    public class TActionListItem : TBase, IIsSyncable, IIsHiddenPCNObject
    {
        public enum eActionListItemFreeType
        {
            Number,
            DateTime,
            MemoText
        }

        /// <summary>
        /// Read once from TConst.ObjectMetadata when the type is initialized; the overrides
        /// GetDatabaseTableName and GetObjectFriendlyName return these, and the SQL in GetList uses
        /// the table name.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TActionListItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TActionListItem)].FriendlyName;
        /// <summary>
        /// The three link types that count as user values; IsUserValue tests FreeType for
        /// membership in this list.
        /// </summary>
        public static List<TActionListItemLink.eLinkType> UserValueTypes = new List<TActionListItemLink.eLinkType>() { TActionListItemLink.eLinkType.UserValue_DateTime, TActionListItemLink.eLinkType.UserValue_Memo, TActionListItemLink.eLinkType.UserValue_Numeric };
        public const string ANSWER_QUESTION = "<Answer Question>";
        /// <summary>
        /// ParentActionList loads its list from this ID, and GetList sets it from the parent when
        /// one is given.
        /// </summary>
        [DataMember]
        public int ActionListID;
        string _Answer;
        bool _IsQuestion;
        string _Description;
        int _CompletePercent;
        bool _Complete;
        int _TemplateID;
        int _LinkItemID;
        int _QuestionActionListTemplateID;
        DateTime? _CompleteDate;
        string _Comments;
        public bool IsSendToAll { get; set; }
        string _Path;
        int _AnswerLinkItemID;
        TActionList _ParentActionList;
        /// <summary>
        /// While false, the next read of ParentActionList loads the list again from ActionListID.
        /// </summary>
        [GarroraCacheFlag]
        public bool ParentActionList_CACHED = false;
        TActionListItemLink _AnswerTemplateLink;
        /// <summary>
        /// Cleared by the AnswerLinkItemID setter so the next read of AnswerTemplateLink loads the
        /// link for the new ID.
        /// </summary>
        [GarroraCacheFlag]
        public bool AnswerTemplateLink_CACHED = false;
        bool _IsShared = false;
        [DataMember]
        public int Order { get; set; }
        /// <summary>
        /// Once true, IsShared returns _IsShared without running the link query.
        /// </summary>
        [GarroraCacheFlag]
        public bool _IsShared_CACHED = false;
        /// <summary>
        /// Backing fields for the user value; the typed getters expose only the one that matches
        /// FreeType.
        /// </summary>
        string _UserValueMemo;
        decimal? _UserValueNumber;
        DateTime? _UserValueDateTime;

        [PCNProperty(typeof(string), "Answer", "Answer")]
        [DataMember]
        [DatabaseFieldName("Answer")]
        public string Answer
        {
            get { return _Answer; }
            set
            {
                // This overload takes the property name first and a trailing true, as the Complete
                // and typed UserValue setters do, unlike the other setters in this class.
                if (propertyChangeChecks(this, "Answer", _Answer, value, true))
                {
                    _Answer = value;
                    // Inside a property setter GetCurrentMethod().Name gives the accessor name,
                    // here "set_Answer", not "Answer"; every setter that uses this pattern passes
                    // such a name.
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public string Path
        {
            get { return _Path; }
            set
            {
                if (propertyChangeChecks(this, _Path, value, "Path"))
                {
                    _Path = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int TemplateID
        {
            get { return _TemplateID; }
            set
            {
                if (propertyChangeChecks(this, _TemplateID, value, "TemplateID"))
                {
                    _TemplateID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int LinkItemID
        {
            get { return _LinkItemID; }
            set
            {
                if (propertyChangeChecks(this, _LinkItemID, value, "LinkItemID"))
                {
                    _LinkItemID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int AnswerLinkItemID
        {
            get { return _AnswerLinkItemID; }
            set
            {
                if (propertyChangeChecks(this, _AnswerLinkItemID, value, "AnswerLinkItemID"))
                {
                    _AnswerLinkItemID = value;
                    AnswerTemplateLink_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public bool IsQuestion
        {
            get { return _IsQuestion; }
            set
            {
                if (propertyChangeChecks(this, _IsQuestion, value, "IsQuestion"))
                {
                    _IsQuestion = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public int QuestionActionListTemplateID
        {
            get { return _QuestionActionListTemplateID; }
            set
            {
                if (propertyChangeChecks(this, _QuestionActionListTemplateID, value, "QuestionActionListTemplateID"))
                {
                    _QuestionActionListTemplateID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public DateTime? CompleteDate
        {
            get { return _CompleteDate; }
            set
            {
                if (propertyChangeChecks(this, _CompleteDate, value, "CompleteDate"))
                {
                    _CompleteDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        [DatabaseFieldName("Comments")]
        public string Comments
        {
            get { return _Comments; }
            set
            {
                if (propertyChangeChecks(this, _Comments, value, "Comments"))
                {
                    _Comments = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        protected override string GetObjectFriendlyName => FriendlyName;
        protected override string GetDatabaseTableName => DatabaseTableName;
        public TActionList ParentActionList
        {
            get
            {
                if (!ParentActionList_CACHED)
                {
                    // Constructed with eReadOptions.Active on the first read only; unlike
                    // AnswerTemplateLink, any exception from the constructor reaches the caller
                    // and the flag stays false, so the next read tries again.
                    _ParentActionList = new TActionList(ActionListID, eReadOptions.Active);
                    ParentActionList_CACHED = true;
                }
                return _ParentActionList;
            }
        }
        public TActionListItemLink AnswerTemplateLink
        {
            get
            {
                if (!AnswerTemplateLink_CACHED)
                {
                    try
                    {
                        // A RecordNotFoundException is swallowed and the flag is still set, so
                        // later reads return the field as it stands without querying again; on a
                        // first read that field is null.
                        _AnswerTemplateLink = new TActionListItemLink(AnswerLinkItemID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    AnswerTemplateLink_CACHED = true;
                }
                return _AnswerTemplateLink;
            }
        }
        [DataMember]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public int CompletePercent
        {
            get { return _CompletePercent; }
            set
            {
                if (propertyChangeChecks(this, _CompletePercent, value, "CompletePercent"))
                {
                    // Values above 100 are clamped, so 150 is stored as 100, while negative values
                    // are stored as given.
                    if (value > 100)
                    {
                        _CompletePercent = 100;
                    }
                    else
                    {
                        _CompletePercent = value;
                    }
                    // Complete is derived here by writing _Complete directly, so the Complete
                    // setter and its change checks do not run. For example, 100 sets it true and
                    // 99 sets it false.
                    if (_CompletePercent == 100)
                    {
                        _Complete = true;
                    }
                    else
                    {
                        _Complete = false;
                    }
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }

            }
        }
        [PCNProperty(typeof(bool), "Complete", "Complete")]
        [DataMember]
        public bool Complete
        {
            get
            {
                return _Complete;
            }
            set
            {
                if (propertyChangeChecks(this, "Complete", _Complete, value, true))
                {
                    _Complete = value;
                    // The percentage is forced to an end point, so setting Complete to false on an
                    // item at 40 percent stores 0, not 40.
                    if (_Complete == true)
                    {
                        _CompletePercent = 100;
                    }
                    else
                    {
                        _CompletePercent = 0;
                    }
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Determines if this ActionListItem record is linked to multiple ActionList records
        /// </summary>
        public bool IsShared
        {
            get
            {
                if (!_IsShared_CACHED)
                {
                    // Counts the link rows that point at this item's ID; with 2 links the result
                    // is true, and with 1 or 0 it is false.
                    _IsShared = TActionListItemLink.GetListPerItem(this.ID).Count > 1;
                    _IsShared_CACHED = true;
                }
                return _IsShared;
            }
            set
            {
                // Setting the value marks it as cached, so the link count query is skipped until
                // _IsShared_CACHED is cleared.
                _IsShared = value;
                _IsShared_CACHED = true;
            }
        }
        [DataMember]
        public TActionListItemLink.eLinkType FreeType { get; set; }
        [DataMember]
        public bool IsUserValue
        {
            get { return UserValueTypes.Contains(FreeType); }
            // The empty setter discards any incoming value, so a deserialized value is ignored and
            // the getter always recomputes it from FreeType.
            private set { }
        }
        [DataMember]
        public string FreeTypeString
        {
            get { return FreeType.ToString(); }
            private set { }
        }
        public object UserValue
        {
            get
            {
                object retval = null;
                // Returns null when FreeType is not one of the three user-value types.
                switch (FreeType)
                {
                    case TActionListItemLink.eLinkType.UserValue_Numeric:
                        retval = UserValueNumber;
                        break;
                    case TActionListItemLink.eLinkType.UserValue_DateTime:
                        retval = UserValueDateTime;
                        break;
                    case TActionListItemLink.eLinkType.UserValue_Memo:
                        retval = UserValueMemo;
                        break;
                }
                return retval;
            }
            set
            {
                // A null clears only the field that FreeType selects, and only if it currently
                // holds a value. Answer is left untouched on this path.
                if (value == null)
                {
                    bool changed = false;
                    switch (FreeType)
                    {
                        case TActionListItemLink.eLinkType.UserValue_Numeric:
                            if (UserValueNumber != null)
                            {
                                UserValueNumber = null;
                                changed = true;
                            }
                            break;
                        case TActionListItemLink.eLinkType.UserValue_DateTime:
                            if (UserValueDateTime != null)
                            {
                                UserValueDateTime = null;
                                changed = true;
                            }
                            break;
                        case TActionListItemLink.eLinkType.UserValue_Memo:
                            if (UserValueMemo != null)
                            {
                                UserValueMemo = null;
                                changed = true;
                            }
                            break;
                    }
                    if (changed)
                    {
                        // The parameterless base check and afterPropertyChangedCMN run once for
                        // UserValue, after the typed setter above has already run its own checks.
                        base.propertyChangeChecks();
                        afterPropertyChangedCMN("UserValue");
                    }
                }
                else
                {
                    // The old value is passed as null, so the check compares against null, not
                    // against the current typed value.
                    if (propertyChangeChecks(this, null, value, "UserValue"))
                    {
                        if (FreeType == TActionListItemLink.eLinkType.UserValue_DateTime)
                        {
                            if (value is string)
                            {
                                // An empty string leaves the date unchanged. Convert.ToDateTime
                                // parses with the current culture and throws FormatException on
                                // text it cannot read. Other types, such as an int, are ignored.
                                if (!string.IsNullOrEmpty(value as string))
                                {
                                    UserValueDateTime = Convert.ToDateTime((string)value);
                                }
                            }
                            else if (value is DateTime)
                            {
                                UserValueDateTime = (DateTime)value;
                            }
                        }
                        else if (FreeType == TActionListItemLink.eLinkType.UserValue_Numeric)
                        {
                            // Accepts int, decimal or non-empty string. For example, "12.5"
                            // becomes 12.5m under a culture that uses a dot as decimal separator.
                            // A parse failure such as "abc" is swallowed and leaves the number
                            // unchanged, and types such as double are ignored.
                            if (value is int)
                            {
                                UserValueNumber = Convert.ToDecimal((int)value);
                            }
                            else if (value is decimal)
                            {
                                UserValueNumber = Convert.ToDecimal((decimal)value);
                            }
                            else if (value is string && ((string)value).Length > 0)
                            {
                                try
                                {
                                    UserValueNumber = Convert.ToDecimal((string)value);
                                }
                                catch
                                {

                                }
                            }
                        }
                        else if (FreeType == TActionListItemLink.eLinkType.UserValue_Memo)
                        {
                            // Any object is stored through its ToString, so no input is rejected
                            // for a memo.
                            UserValueMemo = value.ToString();
                        }
                        else
                        {
                            // For a FreeType outside the user-value types the value is dropped, so
                            // Answer below becomes null.
                            value = null;
                        }
                        // Answer receives the text of the raw input rather than of the converted
                        // field, so an unparseable "abc" still reaches Answer while
                        // UserValueNumber stays unchanged.
                        Answer = value?.ToString();
                        afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
        }

        public string UserValueAsText
        {
            get
            {
                // Reads UserValue twice; an empty string stands in for null so callers always get
                // text.
                if (UserValue == null)
                {
                    return "";
                }
                return UserValue.ToString();
            }
        }
        public decimal? UserValueNumber
        {
            get
            {
                // The same rule holds for the three typed getters: they return null when FreeType
                // does not match, even if the backing field holds a value. UserValue and
                // UpdateSpecific both read through these getters.
                if (FreeType == TActionListItemLink.eLinkType.UserValue_Numeric) { return _UserValueNumber; }
                else { return null; }
            }
            set
            {
                // The setter does not check FreeType, so a value can be stored in a field that the
                // getter then hides.
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _UserValueNumber, value, true))
                {
                    _UserValueNumber = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? UserValueDateTime
        {
            get
            {
                if (FreeType == TActionListItemLink.eLinkType.UserValue_DateTime) { return _UserValueDateTime; }
                else { return null; }
            }
            set
            {
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _UserValueDateTime, value, true))
                {
                    _UserValueDateTime = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string UserValueMemo
        {
            get
            {
                if (FreeType == TActionListItemLink.eLinkType.UserValue_Memo) { return _UserValueMemo; }
                else { return null; }
            }
            set
            {
                if (propertyChangeChecks(this, System.Reflection.MethodBase.GetCurrentMethod().Name, _UserValueMemo, value, true))
                {
                    _UserValueMemo = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public override bool SomethingChangedDeep
        {
            get
            {
                // Reflects only this object's own SomethingChanged; no related objects are
                // inspected.
                bool retval = false;

                if (SomethingChanged) retval = true;

                return retval;
            }
        }

        /// <summary>
        /// With ID -1 the constructor skips ReadDatabase; GetList builds each row this way and then
        /// calls LoadData.
        /// </summary>
        public TActionListItem() : this(-1, eReadOptions.none) { }
        public TActionListItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // Set before ReadDatabase so it is in place while the record loads.
            _keepHistory = false;
            // Only a positive ID triggers a database read, so 0 and negatives give an empty item.
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        public override TBase Root
        {
            get
            {
                // Delegates to FindRoot with these three types.
                return FindRoot(new Type[] { typeof(IHasSalesProcess),
                    typeof(TActionList),
                    typeof(TSalesProcess)});
            }
        }

        public static List<TActionListItem> GetList(TActionList parentActionList, bool includeDeleted = false)
        {
            // The [Order] column is aliased as __Order, and the private GetList copies it into
            // Order only when the SQL text contains that alias.
            string sql = "select {0}.*, {1}.[Order] AS __Order from {0} ";
            sql += "INNER JOIN {1} ON {1}.[ActionListItemID]={0}.[ID] ";
            sql += "WHERE {1}.[ActionListID] = {2} ";
            // Unless includeDeleted is set, link rows that are deleted, archived, drafts or queued
            // are excluded, and a null Queued counts as not queued.
            if (!includeDeleted)
            {
                sql += "and [ActionlistItemLink].[Deleted] = {false} ";
                sql += "and [ActionlistItemLink].[Archived] = {false} ";
                sql += "and [ActionlistItemLink].[__Draft] = {false} ";
                sql += "and ([ActionlistItemLink].[Queued] = {false} or [ActionlistItemLink].[Queued] is null) ";
                sql += "{!dad} ";
            }
            sql = Sql.Format(sql, true, DatabaseTableName, DatabaseTableName, TActionListItemLink.DatabaseTableName, parentActionList.ID.ToString());
            return GetList(sql, parentActionList);
        }
        public static List<TActionListItem> GetList()
        {
            // No parent and no __Order alias, so ActionListID and Order keep their defaults for
            // every item.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), null);
        }
        public static List<TActionListItem> GetListSQL(string sqlText)
        {
            // The caller's SQL runs as given with no parent. If the text contains "__Order"
            // anywhere, reading that column is attempted and any failure is ignored.
            return GetList(sqlText, null);
        }
        static List<TActionListItem> GetList(string sqlText, TActionList parentActionList)
        {
            // This first instance is replaced on every row and is returned nowhere.
            TActionListItem o = new TActionListItem();
            List<TActionListItem> records = new List<TActionListItem>();
            TSuperBase.DbContainer db = new TSuperBase.DbContainer();
            // -1 means no limit, and nothing here changes it, so the break below never fires.
            int maxRecords = -1;
            try
            {
                db = TSuperBase.GetListStart(sqlText);
                // A null reader gives an empty list, and the finally block still calls GetListEnd.
                if (db.dataReader == null) return records;
                int cnt = 0;
                while (db.dataReader.Read())
                {
                    cnt += 1;
                    o = new TActionListItem();
                    o.LoadData(db.dataReader);
                    if (parentActionList != null)
                    {
                        // The parent supplied by the caller is attached to each item, so
                        // ParentActionList can use its ID without loading items separately.
                        o.ParentObject = parentActionList;
                        o.ActionListID = parentActionList.ID;
                    }
                    if (sqlText.Contains("__Order"))
                    {
                        try
                        {
                            // A failure to read or convert the column, for example when it is
                            // absent, is swallowed and Order keeps its value.
                            o.Order = AssignValue(o.Order, db.dataReader["__Order"]);
                        }
                        catch
                        {
                        }
                    }
                    records.Add(o);
                    if ((maxRecords >= 0) && (cnt >= maxRecords)) break;
                }
            }
            finally
            {
                // Runs even when LoadData throws, so GetListEnd is reached on every path after
                // GetListStart.
                TSuperBase.GetListEnd(db);
            }
            return records;
        }
        public override string ToString()
        {
            // Returns the raw field, which can be null for an item that has never been loaded.
            return _Description;
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting an item archives it, matching the Archived filter in GetList.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            var aList = new ArrayList();
            var _VersionNumber = this.VersionNumber;
            // All sixteen columns are written together when anything changed or for a draft. The
            // typed user values go through their getters, so the two that do not match FreeType
            // are written as null, and FreeType is stored as its enum name.
            if (SomethingChanged || isDraft)
            {
                aList.Add(new columnInfo("Description", Description));
                aList.Add(new columnInfo("CompletePercent", CompletePercent));
                aList.Add(new columnInfo("Complete", Complete));
                aList.Add(new columnInfo("TemplateID", TemplateID));
                aList.Add(new columnInfo("IsQuestion", IsQuestion));
                aList.Add(new columnInfo("Answer", Answer));
                aList.Add(new columnInfo("LinkItemID", LinkItemID));
                aList.Add(new columnInfo("QuestionActionListTemplateID", QuestionActionListTemplateID));
                aList.Add(new columnInfo("CompleteDate", CompleteDate));
                aList.Add(new columnInfo("Comments", Comments));
                aList.Add(new columnInfo("Path", Path));
                aList.Add(new columnInfo("AnswerLinkItemID", AnswerLinkItemID));
                aList.Add(new columnInfo("FreeType", FreeType.ToString()));
                aList.Add(new columnInfo("UserValueDateTime", UserValueDateTime));
                aList.Add(new columnInfo("UserValueMemo", UserValueMemo));
                aList.Add(new columnInfo("UserValueNumber", UserValueNumber));
                // DoUpdate returns the record ID and updates the version through the ref argument,
                // which is then copied back to VersionNumber.
                ID = DoUpdate(aList, ref _VersionNumber, isDraft);
                this.VersionNumber = _VersionNumber;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _Description = AssignValue(_Description, dr["Description"]);
                _CompletePercent = AssignValue(_CompletePercent, dr["CompletePercent"]);
                _Complete = AssignValue(_Complete, dr["Complete"]);
                _TemplateID = AssignValue(_TemplateID, dr["TemplateID"]);
                _IsQuestion = AssignValue(_IsQuestion, dr["IsQuestion"]);
                _Answer = AssignValue(_Answer, dr["Answer"]);
                _LinkItemID = AssignValue(_LinkItemID, dr["LinkItemID"]);
                _QuestionActionListTemplateID = AssignValue(_QuestionActionListTemplateID, dr["QuestionActionListTemplateID"]);
                _CompleteDate = AssignValue(_CompleteDate, dr["CompleteDate"]);
                _Comments = AssignValue(_Comments, dr["Comments"]);
                _Path = AssignValue(_Path, dr["Path"]);
                _AnswerLinkItemID = AssignValue(_AnswerLinkItemID, dr["AnswerLinkItemID"]);
                // ActionListItem is given as the fallback value to AssignEnumValue.
                FreeType = AssignEnumValue<Data.TActionListItemLink.eLinkType>(dr["FreeType"], Data.TActionListItemLink.eLinkType.ActionListItem);

                // Clear before assignment to ensure no properties incorrectly carry over their values
                this._UserValueNumber = null;
                this._UserValueDateTime = null;
                // After this reset the memo is an empty string while the number and date are null.
                this._UserValueMemo = "";
                // Only the column that matches FreeType is read. For example, a numeric row
                // ignores anything stored in UserValueMemo, and the other fields keep the values
                // set above.
                if (FreeType == Data.TActionListItemLink.eLinkType.UserValue_DateTime)
                {
                    _UserValueDateTime = AssignValue(_UserValueDateTime, dr["UserValueDateTime"]);
                }
                else if (FreeType == Data.TActionListItemLink.eLinkType.UserValue_Numeric)
                {
                    _UserValueNumber = AssignValue(_UserValueNumber, dr["UserValueNumber"]);
                }
                else if (FreeType == Data.TActionListItemLink.eLinkType.UserValue_Memo)
                {
                    _UserValueMemo = AssignValue(_UserValueMemo, dr["UserValueMemo"]);
                }

            }
            catch (IndexOutOfRangeException ex)
            {
                // A missing column raises IndexOutOfRangeException at its dr[...] lookup. Fields
                // assigned before that line keep their new values and later ones keep their old
                // values, so the order of assignments above matters.
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }



        }
    }
}
