/*
 * Represents an action list row, which is either a template or an instance tied to another record
 * through ForeignTable and ForeignID, and which owns items, item links and tables. Scalar
 * properties pass each change through propertyChangeChecks and then afterPropertyChanged. Child
 * collections and related records load on first read and stay cached until their cache flag is
 * cleared. The static query helpers each build an SQL string and hand it to the private
 * GetList(sqlText, parentObject), which turns each reader row into an instance via LoadData.
 * UpdateSpecific writes this row first so its ID is known, then saves child items, link order and
 * tables, then packages the set for sync. TraverseTemplateLinks walks a template's link tree
 * recursively, either creating instance items or only collecting the IDs of every template it
 * reaches.
 */
using Garrora.Attributes;
using Garrora.Data;
using Garrora.Interfaces;
using Garrora.Utilities;
using static Garrora.Utilities.PCNTypeWrapper;
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Garrora.Data
{
    /// <summary>
    /// A persisted action list. IsTemplate separates reusable templates from instances, and
    /// instances point back at their template through TemplateID.
    /// </summary>
    [DataContractAttribute()]
    public class TActionList
        : TBase, IHasNotes, IHasTemplates, IIsSyncable, IAmAListType, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IIsCustomPCNType
    {
        #region common

        /// <summary>
        /// Resolved once, when the type initialises, from the metadata registered for this type.
        /// Every SQL builder below and the two base-class overrides read these static fields.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TActionList)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TActionList)].FriendlyName;

        /// <summary>
        /// These overrides let the shared base class find the table and display name without
        /// knowing the concrete type.
        /// </summary>
        protected override string GetObjectFriendlyName { get { return FriendlyName; } }
        protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

        /// <summary>
        /// Not among the columns written by UpdateSpecific or read by LoadDataSpecific, so its
        /// value exists only in memory.
        /// </summary>
        public bool IsSendToAll { get; set; }

        private string _ShortCode;
        [DatabaseFieldName("ShortCode")]
        [DataMemberAttribute()]
        [ObjectTree("ShortCode", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ShortCode
        {
            get => _ShortCode;
            set
            {
                // The field is assigned and the change announced only when propertyChangeChecks
                // returns true for the old and new values. Otherwise the setter does nothing.
                if (propertyChangeChecks(this, _ShortCode, value))
                {
                    _ShortCode = value;
                    // Inside a property setter, GetCurrentMethod().Name is the accessor's method
                    // name (set_ShortCode), so afterPropertyChanged receives that name rather than
                    // the bare property name.
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        private string _Description;
        [DataMemberAttribute()]
        [ObjectTree("Description", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Description
        {
            get
            {
                // Callers never see null here. Because UpdateSpecific saves through this getter, a
                // null backing field is written to the database as an empty string.
                if (_Description == null)
                    return "";
                else
                    return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        private string _Category;
        /// <summary>
        /// The DatabaseFieldName attribute maps this property to its column explicitly. The other
        /// properties rely on UpdateSpecific and LoadDataSpecific naming their columns directly.
        /// </summary>
        [DatabaseFieldName("Category")]
        [DataMemberAttribute()]
        public string Category
        {
            get => _Category;
            set
            {
                if (propertyChangeChecks(this, _Category, value))
                {
                    _Category = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        private bool _IsTemplate;
        [DataMemberAttribute()]
        public bool IsTemplate
        {
            get => _IsTemplate;
            set
            {
                if (propertyChangeChecks(this, _IsTemplate, value))
                {
                    _IsTemplate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        private bool _IsCompulsory;
        [DataMemberAttribute()]
        public bool IsCompulsory
        {
            get => _IsCompulsory;
            set
            {
                if (propertyChangeChecks(this, _IsCompulsory, value))
                {
                    _IsCompulsory = value;
                    // Turning IsCompulsory off also clears the classification ID and the cached
                    // classification object. Both go through their own setters, so they raise
                    // their own change handling before IsCompulsory's notification fires.
                    if (!_IsCompulsory)
                    {
                        // Clearing the ID resets CompulsoryTypeClassification_CACHED. The
                        // following null assignment then marks the cache as filled with null, so
                        // no reload is attempted.
                        this.CompulsoryTypeClassificationID = null;
                        this.CompulsoryTypeClassification = null;
                    }
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        private int? _CompulsoryTypeClassificationID;
        [DataMemberAttribute()]
        public int? CompulsoryTypeClassificationID
        {
            get => _CompulsoryTypeClassificationID;
            set
            {
                if (propertyChangeChecks(this, _CompulsoryTypeClassificationID, value))
                {
                    _CompulsoryTypeClassificationID = value;
                    // Clearing the cache flag makes the next read of CompulsoryTypeClassification
                    // load the record for the new ID.
                    CompulsoryTypeClassification_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Together with ForeignID, this names the record an instance belongs to.
        /// GetActionlistIDsForJob compares it with the literal '[Job]', so the stored value
        /// includes the square brackets.
        /// </summary>
        private string _ForeignTable;
        [DatabaseFieldName("ForeignTable")]
        [DataMemberAttribute()]
        public string ForeignTable
        {
            get => _ForeignTable;
            set
            {
                if (propertyChangeChecks(this, _ForeignTable, value))
                {
                    _ForeignTable = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        private int _ForeignID;
        [DataMemberAttribute()]
        public int ForeignID
        {
            get => _ForeignID;
            set
            {
                if (propertyChangeChecks(this, _ForeignID, value))
                {
                    _ForeignID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// For an instance, this is the ID of the template it was built from.
        /// GetActionlistIDsForJob joins on actionlist.TemplateID = templates.ID, and
        /// TraverseTemplateLinks starts from this ID.
        /// </summary>
        private int _TemplateID;
        [DataMemberAttribute()]
        public int TemplateID
        {
            get => _TemplateID;
            set
            {
                if (propertyChangeChecks(this, _TemplateID, value))
                {
                    _TemplateID = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The non-sales-process GetList overloads sort by this column in ascending order.
        /// </summary>
        private int _DisplayOrder;
        [DataMemberAttribute()]
        public int DisplayOrder
        {
            get => _DisplayOrder;
            set
            {
                if (propertyChangeChecks(this, _DisplayOrder, value))
                {
                    _DisplayOrder = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        private TActionList _ActionListTemplate;
        [GarroraCacheFlag()]
        public bool ActionListTemplate_CACHE = false;
        public TActionList ActionListTemplate
        {
            get
            {
                // Loads the template named by TemplateID only once. The constructor reads the
                // database only for IDs above 0, so TemplateID 0 yields a blank unsaved list
                // rather than null. Its Description then returns "" and its ShortCode returns
                // null. The TemplateID setter does not clear this flag, so a later TemplateID is
                // picked up only after ActionListTemplate_CACHE is set back to false.
                if (!ActionListTemplate_CACHE)
                {
                    _ActionListTemplate = new TActionList(this.TemplateID, eReadOptions.Any_USE_WITH_CARE);
                    ActionListTemplate_CACHE = true;
                }
                return _ActionListTemplate;
            }
        }

        public string ActionListTemplateDescription
        {
            // The null-conditional passes through a null template without throwing.
            get => ActionListTemplate?.Description;
        }

        public string ActionListTemplateShortCode
        {
            get => ActionListTemplate?.ShortCode;
        }

        /// <summary>
        /// There is no public setter. The value arrives from the IsSalesProcess column in
        /// LoadDataSpecific or from a derived class, and UpdateSpecific writes it back unchanged.
        /// </summary>
        protected bool _IsSalesProcess;
        public bool IsSalesProcess { get => _IsSalesProcess; }

        /// <summary>Whether every item of the list is done (CompletePercent reaches 100).</summary>
        public bool Complete
        {
            get { return CompletePercent >= 100; }
        }

        [Garrora.Attributes.PCNCalculatedProperty(typeof(TActionList), GarroraReportOptions.eDisplayFormat.None, "CompletePercent", "CompletePercent")]
        public int CompletePercent
        {
            get
            {
                int progress = 0;
                // Items already drops archived or deleted rows. This filter also drops rows
                // removed in memory but not yet saved.
                var actionlistItems = this.Items.FindAll(o => !o.InMemoryDeleted);
                // If the last remaining item is a question still holding the "<Answer Question>"
                // placeholder that TraverseTemplateLinks sets, the whole list reports 0 regardless
                // of the other items.
                if (actionlistItems.Count > 0 && actionlistItems[actionlistItems.Count - 1].IsQuestion && actionlistItems[actionlistItems.Count - 1].Answer == "<Answer Question>")
                    return 0;
                foreach (var item in actionlistItems)
                {
                    // Questions add nothing to the total and are also left out of the divisor
                    // below, so only action items affect the average.
                    progress += item.IsQuestion ? 0 : item.CompletePercent;
                }
                if (actionlistItems.Count == 0)
                    return 0;
                else
                {
                    // Worked example: three action items at 100, 50 and 0 plus an answered
                    // question give a progress of 150 over 3 items, so 50. Two items at 100 and 33
                    // give 133 / 2 = 66 by integer division. A list of answered questions only
                    // returns 100.
                    int itemCount = actionlistItems.FindAll(o => !o.IsQuestion).Count;
                    if (itemCount == 0)
                        return 100;
                    else
                        return Convert.ToInt32(progress / itemCount);
                }
            }
        }

        private List<TActionListItemLink> _ItemLinks;
        [GarroraCacheFlag()]
        public bool ItemLinks_CACHED = false;
        public List<TActionListItemLink> ItemLinks
        {
            get
            {
                if (!ItemLinks_CACHED)
                {
                    // The lookup uses the ID current at first access. A later change of ID is not
                    // reflected until ItemLinks_CACHED is cleared.
                    _ItemLinks = TActionListItemLink.GetListPerActionList(this.ID);
                    ItemLinks_CACHED = true;
                }
                return _ItemLinks;
            }
        }

        private List<TActionListItemLink> _ItemLinksIncludingDeleted;
        [GarroraCacheFlag()]
        public bool ItemLinksIncludingDeleted_CACHED = false;
        public List<TActionListItemLink> ItemLinksIncludingDeleted
        {
            get
            {
                if (!ItemLinksIncludingDeleted_CACHED)
                {
                    // Same as ItemLinks, but passes true so the links marked deleted are returned
                    // as well. Package and the GetAllActionListIDs helpers read this variant.
                    _ItemLinksIncludingDeleted = TActionListItemLink.GetListPerActionList(this.ID, true);
                    ItemLinksIncludingDeleted_CACHED = true;
                }
                return _ItemLinksIncludingDeleted;
            }
        }

        private List<TActionListItem> _ItemsIncludingDeleted;
        [GarroraCacheFlag()]
        public bool ItemsIncludingDeleted_CACHED = false;
        public List<TActionListItem> ItemsIncludingDeleted
        {
            get
            {
                if (!ItemsIncludingDeleted_CACHED)
                {
                    // Each loaded item is stamped with this list's ID so that items saved later
                    // through UpdateSpecific point at the right parent.
                    _ItemsIncludingDeleted = TActionListItem.GetList(this);
                    foreach (TActionListItem item in _ItemsIncludingDeleted)
                    {
                        item.ActionListID = this.ID;
                    }
                    ItemsIncludingDeleted_CACHED = true;
                }
                return _ItemsIncludingDeleted;
            }
        }

        public List<TActionListItem> Items
        {
            get
            {
                // FindAll returns a new list on every read, so adding or removing entries here
                // does not change the cache. New items must go into ItemsIncludingDeleted, as
                // TraverseTemplateLinks does.
                return this.ItemsIncludingDeleted.FindAll(l => !l.ArchivedOrDeleted);
            }
        }

        public string CompulsoryTypeString
        {
            get
            {
                // Reading the property may trigger the lazy classification load. A missing or
                // unset classification gives an empty string.
                if (this.CompulsoryTypeClassification != null)
                {
                    return CompulsoryTypeClassification.Description;
                }

                return string.Empty;
            }
        }

        private TClassification _CompulsoryTypeClassification;
        [GarroraCacheFlag()]
        public bool CompulsoryTypeClassification_CACHED = false;
        public TClassification CompulsoryTypeClassification
        {
            get
            {
                // Nothing is loaded while the ID is null. In that case the getter returns whatever
                // the setter last stored.
                if (_CompulsoryTypeClassificationID != null)
                {
                    if (!CompulsoryTypeClassification_CACHED)
                    {
                        _CompulsoryTypeClassification = null;
                        try
                        {
                            // The record is read with the Archived option. A
                            // RecordNotFoundException is swallowed and leaves null.
                            _CompulsoryTypeClassification = new TClassification((int)_CompulsoryTypeClassificationID, TBase.eReadOptions.Archived);

                        }
                        catch (RecordNotFoundException) { }
                    }
                    // The flag is set even when the lookup failed, so a missing classification is
                    // not retried until the ID setter clears the flag.
                    CompulsoryTypeClassification_CACHED = true;
                }
                return _CompulsoryTypeClassification;
            }
            set
            {
                // Storing an object here marks it as cached but leaves
                // CompulsoryTypeClassificationID untouched. UpdateSpecific saves only the ID.
                _CompulsoryTypeClassification = value;
                CompulsoryTypeClassification_CACHED = true;
            }
        }

        private List<TEquipmentActionListLink> _ActionListLinks;
        [GarroraCacheFlag()]
        public bool ActionListLinks_CACHE = false;
        public List<TEquipmentActionListLink> ActionListLinks
        {
            get
            {
                if (!ActionListLinks_CACHE)
                {
                    // Equipment links that reference this list, looked up by the ID current at
                    // first access.
                    _ActionListLinks = TEquipmentActionListLink.GetLinksForActionList(this.ID);
                    ActionListLinks_CACHE = true;
                }
                return _ActionListLinks;
            }
        }

        #endregion common

        #region Contructors

        /// <summary>
        /// ID -1 with no read options, so the constructor below skips the database read and the
        /// instance starts blank.
        /// </summary>
        public TActionList()
            : this(-1, eReadOptions.none)
        {
        }

        public TActionList(
                    int ItemID,
                    eReadOptions opt)
            : base(ItemID, opt)
        {
            // History keeping is switched off for every action list before any data is read.
            this._keepHistory = false;
            // Only positive IDs are read from the database. Zero or negative IDs leave a blank
            // instance.
            if (ItemID > 0)
                ReadDatabase();
        }

        public override bool SomethingChangedDeep
        {
            get
            {
                bool blnSomethingChanged = false;

                // The check stops at the first change found. It looks at this row first, then at
                // loaded items, then at loaded tables.
                if (SomethingChanged)
                    blnSomethingChanged = true;
                else
                {
                    // Only the backing fields are checked, so collections that were never loaded
                    // are not fetched just to answer this question. Unloaded children count as
                    // unchanged.
                    if (!blnSomethingChanged)
                        if (_ItemsIncludingDeleted != null)
                            foreach (TActionListItem item in _ItemsIncludingDeleted)
                                if (item.SomethingChangedDeep)
                                {
                                    blnSomethingChanged = true;
                                    break;
                                }

                    if (!blnSomethingChanged)
                        if (this._TablesIncludingDeleted != null)
                            foreach (TActionListTable table in this._TablesIncludingDeleted)
                                if (table.SomethingChangedDeep)
                                {
                                    blnSomethingChanged = true;
                                    break;
                                }
                }
                return blnSomethingChanged;
            }
        }

        public override TBase Root
        {
            get
            {
                // Supplies the four owner types this list can hang under to FindRoot, which
                // determines the root object.
                return FindRoot(new Type[] { typeof(TJob), typeof(TProject), typeof(TRefrigerentSystem), typeof(TEquipmentActionListLink) });
            }
        }

        public static int? CalcCompletePercent(List<TActionList> ActionLists)
        {
            int progress = 0;
            // Lists removed in memory are left out of both the sum and the count.
            var actionLists = ActionLists.FindAll(o => !o.InMemoryDeleted);
            foreach (var item in actionLists)
            {
                progress += item.CompletePercent;
            }
            // An empty or fully removed input returns null rather than 0, so callers can tell "no
            // lists" apart from "nothing done".
            if (actionLists.Count == 0)
                return null;
            // Worked example: lists at 100 and 50 give 150 / 2 = 75. Lists at 100, 0 and 0 give
            // 100 / 3 = 33, since the division is integer.
            return Convert.ToInt32(progress / actionLists.Count);
        }

        public static List<int> GetActionlistIDsForJob(string listOfJobsID)
        {
            var actionlists = new List<int>();
            // The argument is spliced into SQL as a parenthesised ID list such as "(12, 15)". Any
            // character other than digits, commas, parentheses, minus signs and whitespace returns
            // an empty list without querying.
            if (listOfJobsID != null && listOfJobsID.Any(c => !(c >= '0' && c <= '9') && c != ',' && c != '(' && c != ')' && c != '-' && !char.IsWhiteSpace(c)))
                return actionlists;
            var sb = new System.Text.StringBuilder();
            // The first query returns live, non-template instances attached to the given jobs. The
            // UNION adds the IDs of the templates those instances were built from, and it removes
            // duplicates between the two parts.
            sb.Append("select distinct actionlist.ID From actionlist where IsTemplate = 0 and deleted = 0 and archived = 0 and __draft = 0 and queued = 0 and ForeignTable = '[Job]' and ForeignID in " + listOfJobsID + " " +
                "union ");
            sb.Append("select distinct templates.ID From actionlist, actionList templates where templates.IsTemplate = 1 and actionlist.IsTemplate = 0 and actionlist.TemplateID = templates.ID and actionlist.ForeignTable = '[Job]' and actionlist.deleted = 0 and actionlist.archived = 0 and actionlist.__draft = 0 and actionlist.queued = 0 and actionlist.ForeignID in " + listOfJobsID + " ");
            actionlists = Sql.ExecuteSQLGetIntList(sb.ToString());
            return actionlists;
        }

        public static List<TActionList> GetList(
                string foreignTable,
                int foreignID,
                TBase parentObject,
                bool includeDeleted = false)
        {
            return GetList(foreignTable, foreignID, parentObject, false, includeDeleted);
        }

        /// <summary>
        /// Gets a list of ActionLists/templates based on the ActionListGroup (maps ForeignTables and
        /// regions to an Action List Group). Is a non salesprocess version of GetSalesProcessList.
        /// </summary>
        /// <param name="actionListGroup">The grouping of ActionLists/ActionListTemplates.</param>
        /// <param name="isTemplate">True if selecting ActionList templates only, otherwise false.</param>
        /// <returns>A list of ActionLists/Templates.</returns>
        public static List<TActionList> GetList(eActionListGroups actionListGroup, bool isTemplate)
        {
            string notDeleted = Sql.Format("{!dad}", true, DatabaseTableName);
            string tableJoin = Sql.Format("{!dad}", true, TActionListTable.DatabaseTableName);
            // Chooses the boolean token that Sql.Format resolves while it formats the query below.
            string templateBoolString = isTemplate ? "{true}" : "{false}";
            // Lists are matched through ActionListTable rows whose TableName equals the group. The
            // result is handed to the private GetList with no parent object.
            string sql = Sql.Format("select [ActionList].* from ([ActionList] LEFT JOIN [ActionListTable] ON [ActionList].[ID] = [ActionListTable].[ActionListID]) where [ActionListTable].[TableName] = '{0}' and [ActionList].[IsTemplate] = " + templateBoolString + " " + notDeleted + " " + tableJoin, actionListGroup);

            return GetList(sql, null);
        }

        /// <summary>
        /// Gets a list of ActionLists articulated by a list of eActionListGroups. These are a superset of ActionListGroups used within the 
        /// Design Forms, but exclude others (such as SurveyPlan, for example).
        /// </summary>
        /// <param name="actionListGroups">The list of ActionListGroups you wish to retrieve relevant ActionLists from.</param>
        /// <returns></returns>
        public static List<TActionList> GetTemplateList(IEnumerable<eActionListGroups> actionListGroups)
        {
            string notDeleted = Sql.Format("{!dad}", true, DatabaseTableName);
            string tableJoin = Sql.Format("{!dad}", true, TActionListTable.DatabaseTableName);
            // string.Join over enum values uses their names, so two groups become 'A', 'B' inside
            // the IN list.
            string actionListGroupsString = "'" + string.Join("', '", actionListGroups) + "'";
            // string.Format is used here instead of Sql.Format, so the template flag comes from
            // DatabaseTrue rather than a {true} token. DISTINCT collapses lists joined to several
            // matching table rows.
            string sql = string.Format("select distinct [ActionList].* from ([ActionList] INNER JOIN [ActionListTable] ON [ActionList].[ID] = [ActionListTable].[ActionListID]) where [ActionListTable].[TableName] in ({0}) and [ActionList].[IsTemplate] = {1} " + notDeleted + " " + tableJoin,
                actionListGroupsString, TContext.Current.DbConfig.CurrDb.DatabaseTrue);

            return GetList(sql, null);
        }

        /// <summary>
        /// Gets the list of Sales Process Action List/Templates.
        /// </summary>
        /// <returns>A list of TActionList.</returns>
        public static List<TActionList> GetSalesProcessTemplateList()
        {
            // Returns sales process templates only. Unlike the non-sales-process GetList
            // overloads, no ordering is applied.
            string sql = Sql.Format("select distinct * from [ActionList] where IsSalesProcess = {true} and [ActionList].[IsTemplate] = {true} {!dad}");
            return GetList(sql, null);
        }

        protected static List<TActionList> GetList(
            string foreignTable,
            int foreignID,
            TBase parentObject,
            bool salesProcesses,
            bool includeDeleted = false)
        {
            string sql;

            if (salesProcesses)
            {
                // The foreign table is placed inside quotes and the foreign ID as a bare number
                // once Sql.Format fills {1} and {2}.
                sql = "SELECT * FROM {0} WHERE [IsSalesProcess]={true} AND [ForeignTable] = '{1}' AND [ForeignID] = {2} ";
            }
            else
            {
                sql = "SELECT * FROM {0} WHERE [IsSalesProcess]={false} AND [ForeignTable] = '{1}' AND [ForeignID] = {2} ";
            }

            if (!includeDeleted)
            {
                // The {!dad} token is appended only when deleted rows are not requested.
                sql += " {!dad} ";
            }

            if (!salesProcesses)
            {
                // Only non-sales-process lists are sorted by DisplayOrder. Sales process lists
                // come back in whatever order the database returns.
                sql += "ORDER BY DisplayOrder ASC";
            }

            sql = Sql.Format(sql, DatabaseTableName, foreignTable, foreignID);
            return GetList(sql, parentObject);
        }

        public static List<TActionList> GetList(string foreignTable, TBase parentObject, bool salesProcesses)
        {
            string sql;

            if (salesProcesses)
            {
                sql = "SELECT * FROM {0} WHERE [IsSalesProcess]={true} AND [ForeignTable] = '{1}' ";
            }
            else
            {
                sql = "SELECT * FROM {0} WHERE [IsSalesProcess]={false} AND [ForeignTable] = '{1}' ";
            }

            // Unlike the overload above, this one always appends {!dad} and filters on
            // ForeignTable alone, so it spans every foreign ID.
            sql += " {!dad} ";

            if (!salesProcesses)
            {
                sql += "ORDER BY DisplayOrder ASC";
            }

            sql = Sql.Format(sql, DatabaseTableName, foreignTable);
            return GetList(sql, parentObject);
        }

        public static List<TActionList> GetAllTemplatesIncludingDeleted()
        {
            // The {!dad} token that the other queries append is left out here, as the method name
            // indicates.
            string sql = Sql.Format("select * from {0} where [IsTemplate] = {true}", DatabaseTableName);
            return GetList(sql, null);
        }

        public static List<TActionList> GetList(bool templates)
        {
            return GetList(templates, false);
        }

        protected static List<TActionList> GetList(bool templates, bool salesProcesses)
        {
            string sql;
            string salesProcessBoolString = salesProcesses ? "{true}" : "{false}";

            if (templates)
            {
                // Both branches differ only in the IsTemplate token. The sales process flag is
                // spliced in from salesProcessBoolString.
                sql = Sql.Format("select * from {0} where [IsSalesProcess]=" + salesProcessBoolString + " AND [IsTemplate] = {true} {!dad}", DatabaseTableName);
            }
            else
            {
                sql = Sql.Format("select * from {0} where [IsSalesProcess]=" + salesProcessBoolString + " AND [IsTemplate] = {false} {!dad}", DatabaseTableName);
            }
            return GetList(sql, null);
        }

        public static TActionList GetActionListTemplateFromItemLink(int actionListItemLinkID)
        {
            // The subquery finds the action list that owns the given link. The join keeps it only
            // if that list is a template, and the first match is returned, or null if there is
            // none.
            List<TActionList> actionLists = TBase.GetList<TActionList>(Sql.Format("select AL.* From (Select ActionListID from ActionListItemLink where ID = {0}) as ALIL inner join ActionList as AL on AL.ID = ALIL.ActionListID where AL.IsTemplate = {true}", actionListItemLinkID));
            if (actionLists.Count > 0)
                return actionLists[0];
            return null;
        }

        public static List<TActionList> GetList()
        {
            // Returns every row in the table, with no template, sales process or deletion filter.
            return GetList(Sql.Format("select * from {0} ", DatabaseTableName), null);
        }

        private static List<TActionList> GetList(string sqlText, TBase parentObject)
        {
            TActionList ActionList = new TActionList();
            List<TActionList> reportColumnCategories = new List<TActionList>();
            DbContainer db = new DbContainer();
            int limitCount = -1;

            try
            {

                // GetListStart opens the reader, and the finally block always calls GetListEnd,
                // even when loading a row throws. A null reader returns the empty list.
                db = GetListStart(sqlText);
                if (db.dataReader == null)
                    return reportColumnCategories;

                int count = 0;

                while (db.dataReader.Read())
                {
                    count++;
                    ActionList = new TActionList();
                    // Each row gets a fresh instance filled straight from the reader, so the child
                    // collections stay unloaded until they are first read.
                    ActionList.LoadData(db.dataReader, false);
                    reportColumnCategories.Add(ActionList);

                    // The parent is attached only when one was supplied. The template and group
                    // queries pass null.
                    if (parentObject != null)
                        ActionList.ParentObject = parentObject;

                    if (limitCount >= 0)
                    {
                        if (count >= limitCount)
                            break;
                    }
                }
                return reportColumnCategories;

            }
            finally
            {
                GetListEnd(db);
            }
        }

        #endregion Contructor

        private List<TActionListTable> _TablesIncludingDeleted;
        [GarroraCacheFlag()]
        public bool TablesIncludingDeleted_CACHED = false;

        public List<TActionListTable> Tables
        {
            get
            {
                // Tables hides only rows removed in memory, whereas Items hides archived or
                // deleted rows, so the two filters differ.
                return this.TablesIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TActionListTable> TablesIncludingDeleted
        {
            get
            {
                if (!TablesIncludingDeleted_CACHED)
                {
                    // Loaded once by the ID current at first access, and reused by
                    // SomethingChangedDeep and UpdateSpecific through the backing field.
                    _TablesIncludingDeleted = TActionListTable.GetList(this.ID);
                    TablesIncludingDeleted_CACHED = true;
                }
                return _TablesIncludingDeleted;
            }
        }

        public PCNTypeLookUp PCNLookUp
        {
            get
            {
                PCNTypeLookUp l = null;

                // Only sales process lists get a lookup, in the SalesEnquiry context. Every other
                // list returns null.
                if (this.IsSalesProcess)
                    l = new PCNTypeLookUp($"IsSalesProcess", IsSalesProcess, ePCNContext.SalesEnquiry);

                return l;
            }
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting an action list archives the row.
            return eDeleteMethod.Archive;
        }

        public override void Delete()
        {
            // After the base delete, the object is reloaded so the package built below reflects
            // the archived state.
            base.Delete();
            Reload();

            try
            {
                // The list is re-packaged, and the object that TObjectPackage reports as its
                // parent is deleted too. Any exception in this block is swallowed, so Delete
                // itself returns normally.
                this.Package();

                var jobItemList = TObjectPackage.GetParentObject<TActionList>(ID);
                jobItemList.Delete();
            }
            catch { }
        }


        //packages/syncs self
        public TObjectPackage.ePackerResult Package()
        {
            MemoryLogger.MemoryLog($"Start TJob.Package()");

            // This becomes true as soon as any item or link holds user-entered data. It switches
            // the package to block type 2 instead of 1.
            bool LongTermData = false;
            TObjectPackage.ePackerResult result = TObjectPackage.ePackerResult.Unknown;
            List<TBase> parts = new List<TBase>();

            // The package holds, in order, this list, each item, each item's link row, and then
            // any remaining links not already added.
            parts.Add(this);
            if (ItemsIncludingDeleted != null)
                foreach (var item in ItemsIncludingDeleted)
                {
                    parts.Add(item);

                    if (!LongTermData)
                    {
                        if (item.IsUserValue)
                        {
                            LongTermData = true;
                        }
                    }

                    // Each item's link row is looked up by the pair of list ID and item ID, and
                    // read with the AnyButDraft option. A null or non-positive result adds no
                    // link.
                    int? foundId = Sql.ExecuteGetFirstValue(Sql.Format("select ID from " + TActionListItemLink.DatabaseTableName + " where [ActionListID] = {0} AND [ActionListItemID] = {1}", this.ID, item.ID));
                    if (foundId != null && foundId > 0)
                    {
                        var itemLink = new TActionListItemLink(foundId.Value, eReadOptions.AnyButDraft);
                        if (itemLink != null)
                            parts.Add(itemLink);
                    }
                }

            if (ItemLinks != null)
                foreach (TActionListItemLink link in this.ItemLinksIncludingDeleted)
                {
                    if (!LongTermData)
                    {
                        if (link.LinkType == TActionListItemLink.eLinkType.UserValue_DateTime ||
                            link.LinkType == TActionListItemLink.eLinkType.UserValue_Memo ||
                            link.LinkType == TActionListItemLink.eLinkType.UserValue_Numeric)
                        {
                            LongTermData = true;
                        }
                    }

                    // Links already added through the per-item lookup are matched by SyncGUID and
                    // skipped, so none is packed twice.
                    if (parts.Find(o => o.SyncGUID == link.SyncGUID) == null)
                        parts.Add(link);
                }

            int blockType = 1;
            if (LongTermData)
            {
                blockType = 2;
            }

            // Pack reports its outcome through the ref result. That outcome starts as Unknown and
            // is returned unchanged if Pack does not set it.
            TObjectPackage.Pack(parts, blockType, ref result);

            MemoryLogger.MemoryLog($"End TJob.Package()");
            return result;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList cols = new ArrayList();
            int tmpVersionNumber = VersionNumber;

            // The row's own columns are written only when something changed or a draft is being
            // saved. Otherwise the existing ID and version are kept.
            if (SomethingChanged || isDraft)
            {
                cols.Add(new columnInfo("ShortCode", ShortCode));
                cols.Add(new columnInfo("Description", Description));
                cols.Add(new columnInfo("Category", Category));
                cols.Add(new columnInfo("IsTemplate", IsTemplate));
                cols.Add(new columnInfo("IsCompulsory", IsCompulsory));
                cols.Add(new columnInfo("CompulsoryTypeClassificationID", CompulsoryTypeClassificationID));
                cols.Add(new columnInfo("ForeignTable", ForeignTable));
                cols.Add(new columnInfo("ForeignID", ForeignID));
                cols.Add(new columnInfo("TemplateID", TemplateID));
                cols.Add(new columnInfo("DisplayOrder", DisplayOrder));
                cols.Add(new columnInfo("IsSalesProcess", _IsSalesProcess));

                // DoUpdate returns the row ID, which is new on first insert. It must run before
                // the child loops so they stamp the correct ActionListID.
                this.ID = DoUpdate(cols, ref tmpVersionNumber, isDraft);
                this.VersionNumber = tmpVersionNumber;

            }

            // ---------------------------
            // update child TActionListItem's

            if (_ItemsIncludingDeleted != null)
            {
                foreach (TActionListItem pr in _ItemsIncludingDeleted)
                {
                    // Changed items that are not removed in memory are given this list's ID,
                    // inserted first when they have no ID yet, then updated.
                    if (pr.SomethingChanged || pr.SomethingChangedDeep)
                    {
                        if (!pr.InMemoryDeleted)
                        {
                            pr.ActionListID = this.ID;
                            if (pr.ID <= 0)
                            {
                                pr.Add(false);
                            }
                            pr.Update();
                        }
                        //Order updated below
                    }

                    //This deleted logic is always enabled
                    if (pr.ID > 0 && pr.InMemoryDeleted)
                    {
                        try
                        {
                            TActionListItemLink removeLink = new TActionListItemLink(this.ID, pr.ID, pr.Order);
                            removeLink.Delete();
                        }
                        catch (RecordNotFoundException nf) { }

                        pr.Delete();
                    }
                    else
                    {
                        // Every other item gets its link fetched or created for this list and
                        // order, and the link is updated only when its stored order differs from
                        // the item's.
                        TActionListItemLink plink = new TActionListItemLink(this.ID, pr.ID, pr.Order, true);
                        if (plink.Order != pr.Order)
                        {
                            plink.Order = pr.Order;
                            plink.Update();
                        }

                    }
                }
            }

            if (this._TablesIncludingDeleted != null)
            {
                foreach (TActionListTable table in this._TablesIncludingDeleted)
                {
                    // Only tables that changed and are still live are saved. New ones are inserted
                    // before the ActionListID is stamped and the update is run.
                    if ((table.SomethingChangedDeep && !table.InMemoryDeleted))
                    {
                        if (table.ID <= 0)
                            table.Add(false);

                        //If the Action List is being Relocated after Add or Update has been called, we need to make sure it 
                        //is assigned to the correct hierarchy
                        table.ActionListID = this.ID;

                        table.Update();
                    }

                    // A table removed in memory is deleted only if it was ever saved, meaning its
                    // ID is above 0.
                    if (table.ID > 0 & table.InMemoryDeleted)
                    {
                        table.Delete();
                    }
                }
            }

            // Drafts are saved without packaging. Otherwise the package is built last, after every
            // child has its final ID.
            if (!isDraft)
            {
                this.Package();
            }
        }

        protected override void LoadDataSpecific(
            DbDataReader dr)
        {
            try
            {
                // AssignValue receives the current field along with the reader value. A column
                // missing from the reader raises IndexOutOfRangeException, which is passed to
                // MissingColumnError.
                _ShortCode = AssignValue(_ShortCode, dr["ShortCode"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _Category = AssignValue(_Category, dr["Category"]);
                _CompulsoryTypeClassificationID = AssignValue(_CompulsoryTypeClassificationID, dr["CompulsoryTypeClassificationID"]);
                _IsCompulsory = AssignValue(_IsTemplate, dr["IsCompulsory"]);
                _ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
                _ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
                _IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
                _TemplateID = AssignValue(_TemplateID, dr["TemplateID"]);
                _DisplayOrder = AssignValue(_DisplayOrder, dr["DisplayOrder"]);
                _IsSalesProcess = AssignValue(_IsSalesProcess, dr["IsSalesProcess"]);
            }
            catch (IndexOutOfRangeException e)
            {
                MissingColumnError(DatabaseTableName, e.Message);
            }
        }



        private List<TActionListItemLink> GetTemplateLinksFromParentID(int parentID)
        {
            // The children of one parent link are copied out of the cached ItemLinks and sorted by
            // Order, so the sort never reorders the cache.
            List<TActionListItemLink> list = new List<TActionListItemLink>(this.ItemLinks.FindAll(x => x.ParentItemID == parentID));
            list.Sort((a, b) => a.Order.CompareTo(b.Order));
            return list;
        }

        public static void GetAllActionListIDs(Dictionary<int, List<int>> IN_JobsWithEngineers, string IN_ForeignTable, Dictionary<int, List<int>> OUT_actionListIDs, Dictionary<int, List<int>> OUT_actionListItemIDs, Dictionary<int, List<int>> OUT_actionListItemLinkIDs)
        {
            // Templates are loaded once, deleted ones included, and shared by every traversal
            // below, so linked templates that were later deleted are still followed.
            List<TActionList> allTemplates = TActionList.GetAllTemplatesIncludingDeleted();

            foreach (var jobEngineer in IN_JobsWithEngineers)
            {
                int jobID = jobEngineer.Key;
                List<int> actionLists = new List<int>();
                // Lists attached to each job are fetched with deleted ones included. A non-null ID
                // list puts TraverseTemplateLinks in collect-only mode, so it records every
                // template reached without creating items.
                foreach (TActionList items in TActionList.GetList(IN_ForeignTable, jobID, null, true))
                {
                    if (!actionLists.Contains(items.ID))
                        actionLists.Add(items.ID);

                    bool startedProcessing = false;
                    bool callerAbort = false;
                    int currentOrder = 1;
                    int level = 1;
                    int count = 1;
                    items.TraverseTemplateLinks("0", allTemplates, 0, 0, "", ref startedProcessing, ref callerAbort, items.TemplateID, ref currentOrder, level, ref count, actionLists);
                }

                foreach (int actionListID in actionLists)
                {
                    //Add To parameter
                    if (OUT_actionListIDs.ContainsKey(actionListID))
                    {
                        var OUT_actionListIDjobEngineers = OUT_actionListIDs[actionListID];
                        // Union builds a new list, so the caller's engineer lists are never
                        // changed. Example: job 5 with engineers [1,2] and job 6 with [2,3] both
                        // reaching template 40 give OUT_actionListIDs[40] = [1,2,3].
                        OUT_actionListIDs[actionListID] = OUT_actionListIDjobEngineers.Union(jobEngineer.Value).ToList();
                    }
                    else
                    {
                        // The first job to reach a list stores its own engineer list directly. A
                        // later merge replaces that entry with a new Union list.
                        OUT_actionListIDs.Add(actionListID, jobEngineer.Value);
                    }
                }
            }

            foreach (var actionListID in OUT_actionListIDs)
            {
                TActionList allActionListItems = null;
                try
                {
                    // Any ID that no longer has a record is skipped. Lists are read with
                    // Any_USE_WITH_CARE so that archived and deleted ones are found.
                    allActionListItems = new TActionList(actionListID.Key, eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException rnf) { }
                List<int> LinkIDs = new List<int>();
                List<int> ActionListItemIDs = new List<int>();

                if (allActionListItems != null)
                {
                    foreach (TActionListItemLink itemLink in allActionListItems.ItemLinksIncludingDeleted)
                    {
                        if (!LinkIDs.Contains(itemLink.ID))
                            LinkIDs.Add(itemLink.ID);
                        // Links with no item (ActionListItemID 0 or below) still count as link IDs
                        // but add no item ID.
                        if (itemLink.ActionListItemID > 0 && !ActionListItemIDs.Contains(itemLink.ActionListItemID))
                            ActionListItemIDs.Add(itemLink.ActionListItemID);
                    }

                    foreach (var item in ActionListItemIDs)
                    {
                        if (OUT_actionListItemIDs.ContainsKey(item))
                        {
                            var OUT_item = OUT_actionListItemIDs[item];
                            // Each item and each link inherits the engineers of every list that
                            // references it, merged by Union in the same way as the list IDs
                            // above.
                            OUT_actionListItemIDs[item] = OUT_item.Union(actionListID.Value).ToList();
                        }
                        else
                        {
                            OUT_actionListItemIDs.Add(item, actionListID.Value);
                        }
                    }
                    foreach (var link in LinkIDs)
                    {
                        if (OUT_actionListItemLinkIDs.ContainsKey(link))
                        {
                            var OUT_link = OUT_actionListItemLinkIDs[link];
                            OUT_actionListItemLinkIDs[link] = OUT_link.Union(actionListID.Value).ToList();
                        }
                        else
                        {
                            OUT_actionListItemLinkIDs.Add(link, actionListID.Value);
                        }
                    }
                }
            }
        }


        public static void GetAllActionListIDs(List<int> IN_ObjectIDs, string IN_ForeignTable, List<int> OUT_actionListIDs, List<int> OUT_actionListItemIDs, List<int> OUT_actionListItemLinkIDs)
        {
            // This is a flat version of the overload above: the same collection steps, but results
            // go into plain ID lists instead of per-engineer maps.
            List<TActionList> allTemplates = TActionList.GetAllTemplatesIncludingDeleted();

            foreach (var ID in IN_ObjectIDs)
            {
                var ActionLists = TActionList.GetList(IN_ForeignTable, ID, null, true);
                foreach (TActionList items in ActionLists)
                {
                    // The Contains checks also skip IDs that the caller placed in the output lists
                    // beforehand, so repeated calls accumulate without duplicates.
                    if (!OUT_actionListIDs.Contains(items.ID))
                        OUT_actionListIDs.Add(items.ID);

                    bool startedProcessing = false;
                    bool callerAbort = false;
                    int currentOrder = 1;
                    int level = 1;
                    int count = 1;
                    // The output list itself is passed to the traversal, so template IDs are
                    // appended to it while the outer loop over lists carries on.
                    items.TraverseTemplateLinks("0", allTemplates, 0, 0, "", ref startedProcessing, ref callerAbort, items.TemplateID, ref currentOrder, level, ref count, OUT_actionListIDs);
                }
            }

            foreach (var actionListID in OUT_actionListIDs)
            {
                TActionList allActionListItems = null;
                try
                {
                    allActionListItems = new TActionList(actionListID, eReadOptions.Any_USE_WITH_CARE);
                }
                catch (RecordNotFoundException rnf) { }
                if (allActionListItems != null)
                {
                    foreach (TActionListItemLink itemLink in allActionListItems.ItemLinksIncludingDeleted)
                    {
                        if (!OUT_actionListItemLinkIDs.Contains(itemLink.ID))
                            OUT_actionListItemLinkIDs.Add(itemLink.ID);
                        if (itemLink.ActionListItemID > 0 && !OUT_actionListItemIDs.Contains(itemLink.ActionListItemID))
                            OUT_actionListItemIDs.Add(itemLink.ActionListItemID);
                    }
                }
            }
        }

        public void TraverseTemplateLinks(string path, List<TActionList> templates, int parentID, int startLinkID, string startPath, ref bool startedProcessing, ref bool callerAbort, int CurrentTemplateID, ref int currentOrder, int level, ref int count, List<int> actionListIDs = null)
        {
            // level is passed by value and bumped here, so each nested call sees its depth. At
            // depth 100, callerAbort stops every caller. This guards against templates that link
            // back to each other.
            if (level++ >= 100)
            {
                //Caller abort has been set
                callerAbort = true;
                return;
            }
            // With no ID list supplied, the traversal creates real items on this list. With a
            // list, it only records template IDs and advances currentOrder.
            bool yourSelfRun = actionListIDs == null;
            if (actionListIDs != null)
            {
                if (!actionListIDs.Contains(CurrentTemplateID))
                    actionListIDs.Add(CurrentTemplateID);
            }

            TActionList parentTemplate = templates.Find(o => o.ID == CurrentTemplateID);
            // A template ID missing from the supplied list gives an empty level, and the call
            // returns without doing anything. The top level uses parentID 0, and nested levels use
            // the ID of the link above.
            List<TActionListItemLink> list = parentTemplate == null ? new List<TActionListItemLink>() : new List<TActionListItemLink>(parentTemplate.ItemLinks.FindAll(o => o.ParentItemID == parentID));
            list.Sort((a, b) => a.Order.CompareTo(b.Order));

            bool isListUpdated = false;
            // loop through the links at this level
            foreach (TActionListItemLink line in list)
            {
                // see if we're hit a startPath and startLineID that equal our path and line
                if (!startedProcessing)
                {
                    // Processing begins at the link whose ID equals startLinkID, provided
                    // startPath is empty or equals the current path. From then on, it stays on
                    // across recursive calls through the ref flag.
                    if (line.ID == startLinkID)
                        if (string.IsNullOrEmpty(startPath) || path == startPath)
                        {
                            startedProcessing = true;
                        }
                }

                // if we've gotten to a line that has the same ID as where we're restarting from, tell our 'start' logic to work
                if (startedProcessing &&
                    line.LinkType != TActionListItemLink.eLinkType.Answer &&
                    line.LinkType != TActionListItemLink.eLinkType.LinkedActionList &&
                    line.LinkType != TActionListItemLink.eLinkType.UserValue_DateTime &&
                    line.LinkType != TActionListItemLink.eLinkType.UserValue_Numeric &&
                    line.LinkType != TActionListItemLink.eLinkType.UserValue_Memo)
                {
                    if (yourSelfRun)
                    {
                        var item = new TActionListItem();
                        // Change checks and notifications are off while the new item is filled,
                        // and switched back on after its Update.
                        item.DisablePropertyChangeChecks = true;
                        item.DisablePropertyChangeNotifications = true;
                        // The item joins the cached ItemsIncludingDeleted before it is added, so
                        // Items and CompletePercent see it straight away.
                        this.ItemsIncludingDeleted.Add(item);
                        item.Add();
                        item.Path = path;
                        item.ParentObject = this;
                        item.ActionListID = this.ID;
                        item.Order = currentOrder;
                        currentOrder++;
                        item.LinkItemID = line.ID;
                        // Records which template the link came from. This differs from this list's
                        // own template once a linked action list has been entered.
                        item.QuestionActionListTemplateID = CurrentTemplateID;

                        if (line.LinkType == TActionListItemLink.eLinkType.Question)
                        {
                            // New questions carry the "<Answer Question>" placeholder, which
                            // CompletePercent treats as unanswered when the question is the last
                            // item.
                            item.Answer = "<Answer Question>";
                            item.IsQuestion = true;
                            item.Description = line.QuestionText;
                        }
                        else
                        {
                            if (line.ActionListItem != null)
                                item.Description = line.ActionListItem.Description;
                        }

                        if (line.ActionListItem != null)
                            item.TemplateID = line.ActionListItem.ID;

                        item.Complete = false;
                        item.CompletePercent = 0;
                        item.Update();
                        item.DisablePropertyChangeChecks = false;
                        item.DisablePropertyChangeNotifications = false;
                    }
                    else
                    {
                        // In collect mode no item is made, but the order still advances so the
                        // numbering matches a real run.
                        currentOrder++;
                    }
                }

                // process question + recurse
                if (line.LinkType == TActionListItemLink.eLinkType.Question)
                {
                    // if we've found the start of our process, flag the caller as needing to abort
                    if (startedProcessing)
                    {
                        //the ActionListItem has been fully processed at this level and the calledSelf has Aborted (making the assumption that everything at this level has already been processed)
                        callerAbort = true;
                        return;
                    }

                    // Before processing starts, the traversal descends into the question's
                    // children, meaning its answers, using the question link's ID as the new
                    // parent.
                    TraverseTemplateLinks(path, templates, line.ID, startLinkID, startPath, ref startedProcessing, ref callerAbort, CurrentTemplateID, ref currentOrder, level, ref count, actionListIDs);
                }
                else if (line.LinkType == TActionListItemLink.eLinkType.Answer ||
                        line.LinkType == TActionListItemLink.eLinkType.UserValue_DateTime ||
                        line.LinkType == TActionListItemLink.eLinkType.UserValue_Numeric ||
                        line.LinkType == TActionListItemLink.eLinkType.UserValue_Memo)
                {
                    // Answer and user-value children are descended into until isListUpdated is
                    // set. Example: restarting at answer 8 under a question with answers 7, 8 and
                    // 9 skips 9 once 8 has been handled.
                    if (!isListUpdated)
                    {
                        //Update the list so links can be selected 
                        bool startHasStarted = startedProcessing;
                        TraverseTemplateLinks(path, templates, line.ID, startLinkID, startPath, ref startedProcessing, ref callerAbort, CurrentTemplateID, ref currentOrder, level, ref count, actionListIDs);

                        // If the start link was found somewhere beneath this answer, the remaining
                        // sibling answers at this level are skipped.
                        if (startHasStarted == false && startedProcessing == true)
                        {
                            //We are restarting on an Answer or Free user input entity, so we will always want to recurse anyway
                            isListUpdated = true;
                        }
                    }
                }
                else if (line.LinkType == TActionListItemLink.eLinkType.LinkedActionList)
                {
                    // check for an included action list
                    TraverseTemplateLinks(path + "." + line.ID.ToString(), templates, 0, startLinkID, startPath, ref startedProcessing, ref callerAbort, line.LinkedActionListID, ref currentOrder, level, ref count, actionListIDs);
                }

                // if we're in the restart step, all lines are processed in the post-recurse
                if (line.ID == startLinkID)
                    isListUpdated = true;

                // A nested call that hit a question or the depth limit has set callerAbort, so
                // this level stops as well.
                if (callerAbort)
                {
                    // one of our child recursed calls found that we'd already completed all our work
                    return;
                }
            }
        }





        /// <summary>
        /// Create indexes for the ActionList.
        /// </summary>
        public static void CreateIndexes()
        {
            //ACTIONLIST
            string[] crossTableColumnNames = new string[] { "[ForeignTable]", "[Archived]", "[Deleted]", "[__Draft]", "[Queued]"};
            // ForeignID is passed separately from the other index columns.
            string[] crossTableIDs = new string[] { "[ForeignID]" };

            // Builds the index statement for the action list table from these column sets through
            // TSQLBuild.BuildIndexSQL, and runs it with Sql.Execute.
            Sql.Execute(
                TSQLBuild.BuildIndexSQL(DatabaseTableName, "ForeignTable", crossTableColumnNames, true, crossTableIDs), false);
        }
    }
}
