using Garrora.Search;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    /// <summary>
    /// Maps an action-list record: XBase drives loading, and this class supplies the table name,
    /// the search object, its own column values, the item-link list and two status strings derived
    /// from those links.
    /// </summary>
    public class XActionList : XBase
    {
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TActionList)].DatabaseTable; } }
        public override TSearch GetSearchObject() { return new TActionListSearch(); }
        /// <summary>
        /// Joins to the pipe-separated value ID|(int)|ActionList|ID.
        /// </summary>
        public override string GetSearchIDFieldName { get { return "ID|" + "(int)" + "|" + "ActionList" + "|" + "ID"; } }

        //Constructor
        public XActionList() { }
        
        //Attributes - XFields
        [XField("IsTemplate")]
        public bool IsTemplate { get; private set; }
        [XField("IsSalesProcess")]
        public bool IsSalesProcess { get; private set; }
        [XField("ShortCode")]
        [GarroraReportOptions(true, true, "Short Code")]
        public string ShortCode { get; private set; }
        [XField("Description")]
        [GarroraReportOptions(true, true, "Description")]
        public string Description { get; private set; }
        [XField("Category")]
        [GarroraReportOptions(true, false, "Category")]
        public string Category { get; private set; }
        [XField("ForeignID")]
        public int ForeignID { get; private set; }
        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }
        
        //XForeignKeys and XForeignKeyLists
        [XForeignKey("ActionListItemLink", "ActionListID", "ID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XActionListItemLink> ActionListItemLinks { get; private set; }

        /// <summary>
        /// Paired with the backing field below so the status is computed once per instance and then
        /// served from the field.
        /// </summary>
        private bool SalesProcessStatus_CACHED = false;
        private string _SalesProcessStatus = null;
        /// <summary>
        /// Lists the collection and the link members the getter reads.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", "Order", "Complete", "Description",
            "ActionListItemFound")]
        public string SalesProcessStatus
        {
            get
            {
                if (SalesProcessStatus_CACHED == false)
                {
                    if (ActionListItemLinks != null)
                    {
                        // Only links flagged as found take part. If none of them are complete, the
                        // status stays null.
                        List<XActionListItemLink> foundStatuses = ActionListItemLinks.FindAll(o => o.ActionListItemFound == true);
                        List<XActionListItemLink> completedStatuses = foundStatuses.FindAll(o => o.Complete == true);
                        if (completedStatuses.Count > 0)
                        {
                            // Sorting by Order makes the last element the completed link with the
                            // highest Order.
                            completedStatuses.Sort((a, b) => a.Order.CompareTo(b.Order));
                            // When every found link is complete, the result is the Description of
                            // the highest-Order link.
                            if (completedStatuses.Count == foundStatuses.Count)
                                _SalesProcessStatus = completedStatuses[completedStatuses.Count - 1].Description;
                            else
                            {
                                List<XActionListItemLink> allStatuses = new List<XActionListItemLink>(foundStatuses);
                                allStatuses.Sort((a, b) => a.Order.CompareTo(b.Order));
                                // Otherwise the found links are sorted by Order and indexed by the
                                // completed count, so position is what matters, not the Complete
                                // flag. Example: found Orders 1, 2, 3 with 1 and 2 complete gives
                                // count 2, which selects the Order-3 link.
                                _SalesProcessStatus = allStatuses[completedStatuses.Count].Description;
                            }
                        }
                    }
                    // This is set whichever branch ran, including when links are null, so later
                    // calls return the stored value without re-evaluating.
                    SalesProcessStatus_CACHED = true;
                }
                return _SalesProcessStatus;
            }
        }

        private bool SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_CACHED = false;
        private string _SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE = null;
        
        [XPropertyDependency("ActionListItemLinks", "Order", "Complete", "Description",
            "ActionListItemFound")]
        public string SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE
        {
            get
            {
                // The result is recomputed on each call while links are present. When links are
                // null, the getter returns whatever the field already holds, which starts as null.
                if (SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_CACHED == false && ActionListItemLinks != null)
                {
                    List<XActionListItemLink> foundStatuses = ActionListItemLinks.FindAll(o => o.ActionListItemFound == true);
                    List<XActionListItemLink> completedStatuses = foundStatuses.FindAll(o => o.Complete == true);
                    if (completedStatuses.Count > 0)
                    {
                        completedStatuses.Sort((a, b) => a.Order.CompareTo(b.Order));
                        if (completedStatuses.Count == foundStatuses.Count)
                            _SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE = completedStatuses[completedStatuses.Count - 1].Description;
                        else
                        {
                            List<XActionListItemLink> allStatuses = new List<XActionListItemLink>(foundStatuses);
                            allStatuses.Sort((a, b) => a.Order.CompareTo(b.Order));
                            // This indexes one below the completed count. Example: found Orders 1,
                            // 2, 3 with two complete gives index 1, the Order-2 link. When
                            // completed links are the lowest Orders, that is the last completed
                            // one.
                            _SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE = allStatuses[completedStatuses.Count - 1].Description;
                        }
                    }
                }
                return _SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE;
            }
        }
        
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Fills ActionListItemLinks from the result data under this path. Both status getters
            // read this list.
            ReadList<XActionList, XActionListItemLink>(path, stuff, "ActionListItemLinks", false);
        }
        
        
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only fields not handled by XBase arrive here. Each value is read by its ordinal in
            // the current row.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // Field names that match no case are ignored.
                switch (fi.FieldName)
                {
                    // The current property value is passed in alongside the raw column value, and
                    // the result is assigned back.
                    case "IsTemplate": IsTemplate = XAssignValue(IsTemplate, dr[fi.Ordinal]); break;
                    case "IsSalesProcess": IsSalesProcess = XAssignValue(IsSalesProcess, dr[fi.Ordinal]); break;
                    case "ShortCode": ShortCode = XAssignValue(ShortCode, dr[fi.Ordinal]); break;
                    case "Description": Description = XAssignValue(Description, dr[fi.Ordinal]); break;
                    case "Category": Category = XAssignValue(Category, dr[fi.Ordinal]); break;
                    case "ForeignTable": ForeignTable = XAssignValue(ForeignTable, dr[fi.Ordinal]); break;
                    case "ForeignID": ForeignID = XAssignValue(ForeignID, dr[fi.Ordinal]); break;
                }
            }
        }
    }
}
