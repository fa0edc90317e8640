/*
 * Maps a row of the equipment action-list link table to a reportable object and derives progress
 * figures from the action-list item links attached to it. LoadDataSpecific copies the selected
 * columns into the plain properties. BuildResultSpecific then reads Equipment, ActionList and
 * ActionListItemLinks by property name, and the extender properties read through those references,
 * returning empty strings when a reference is null. CompletePercent, LastCompletedItem and
 * CurrentItem each call a static helper on first read and keep the result in a flag and backing
 * field, so the item links must be loaded before those properties are first read.
 */
using Garrora.ReportClasses;
using Garrora.Search;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Core;

namespace Garrora.Data.X
{
    /// <summary>
    /// The standard TypeDescriptionProvider attribute routes type-descriptor queries for this class
    /// through XActionListAnswerProvider for this same type, alongside the
    /// IXActionListAnswerProvider members ActionListRequiredProperties and ActionListGroup.
    /// </summary>
    [TypeDescriptionProvider(typeof(XActionListAnswerProvider<XEquipmentActionListLink>))]
    public class XEquipmentActionListLink : XBase, Interfaces.IXActionListAnswerProvider
    {
        /// <summary>
        /// Returns a new search object on each call; XEquipmentActionListLink_Job overrides it with
        /// its own search type.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TEquipmentActionListLinkSearch();
        }

        /// <summary>
        /// Passes every argument unchanged to the generic XBase.RunReport with this class as the
        /// type argument, so a subclass needs its own override to report as its own type.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return XBase.RunReport<XEquipmentActionListLink>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        protected override String GetDatabaseTableName
        {
            get
            {
                // The table name comes from the TConst.ObjectMetadata entry keyed by
                // typeof(TEquipmentActionListLink), not from this class.
                return TConst.ObjectMetadata[typeof(TEquipmentActionListLink)].DatabaseTable;
            }
        }

        #region Database table 'EUTCTC'
        /// <summary>
        /// The name in each XField matches a case label in LoadDataSpecific, so renaming a column
        /// means changing both places.
        /// </summary>
        [GarroraReportOptions(true, false, "Is Template")]
        [XField("IsTemplate")]
        public Boolean IsTemplate { get; set; }

        [GarroraReportOptions(true, false, "Auto Apply")]
        [XField("AutoApply")]
        public Boolean AutoApply { get; set; }

        [GarroraReportOptions(true, false, "Foreign Table")]
        [XField("ForeignTable")]
        public String ForeignTable { get; set; }

        [GarroraReportOptions(true, false, "Foreign ID")]
        [XField("ForeignID")]
        public int ForeignID { get; set; }

        [GarroraReportOptions(true, false, "Equipment ID")]
        [XField("EquipmentID")]
        public int EquipmentID { get; set; }
        #endregion

        #region singleton referenced entries XEquipment, DB key = EquipmentID    PD1 EquipmentID
        /// <summary>
        /// Equipment has no column of its own and is filled in BuildResultSpecific, using
        /// EquipmentID as the local key with a LEFT join. The Equipment extenders treat a null
        /// Equipment as empty strings.
        /// </summary>
        [XPropertyDependency("this", new[] { "EquipmentID" })]
        [XForeignKey("Equipment", "ID", "EquipmentID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XEquipment Equipment { get; private set; }
        #endregion

        #region property extenders with parent XEquipment Equipment
        /// <summary>
        /// Equipment's Description
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, true, "Equipment Description")]
        [XPropertyDependency("Equipment", new[] { XConst.PropertyExtenderPKMoniker + nameof(XEquipment.Description) })]
        public String EquipmentDescription { get { return Equipment == null ? "" : Equipment.Description; } }
        /// <summary>
        /// Equipment's Make
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, true, "Equipment Make")]
        [XPropertyDependency("Equipment", new[] { XConst.PropertyExtenderPKMoniker + nameof(XEquipment.Make) })]
        public String EquipmentMake { get { return Equipment == null ? "" : Equipment.Make; } }
        /// <summary>
        /// Equipment's Model
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, true, "Equipment Model")]
        [XPropertyDependency("Equipment", new[] { XConst.PropertyExtenderPKMoniker + nameof(XEquipment.Model) })]
        public String EquipmentModel { get { return Equipment == null ? "" : Equipment.Model; } }
        /// <summary>
        /// Equipment's Serial
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Equipment Serial")]
        [XPropertyDependency("Equipment", new[] { XConst.PropertyExtenderPKMoniker + nameof(XEquipment.Serial) })]
        public String EquipmentSerial { get { return Equipment == null ? "" : Equipment.Serial; } }
        #endregion

        #region database field decoders
        [XField("ActionListID")]
        public int ActionListID { get; set; }

        [XField("ActionListTemplateID")]
        public int ActionListTemplateID { get; set; }
        #endregion

        #region singleton referenced entries XActionList, DB key = ActionListID    PD0 
        [XPropertyDependency("ActionListID", new string[] { })]
        [XForeignKey("ActionList", "ID", "ActionListID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XActionList ActionList { get; private set; }
        #endregion

        #region property extenders with parent XActionList ActionList
        /// <summary>
        /// ActionList's Short Code
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Action List Short Code")]
        [XPropertyDependency("ActionList", new[] { XConst.PropertyExtenderPKMoniker + nameof(XActionList.ShortCode) })]
        public String ActionListShortCode { get { return ActionList == null ? "" : ActionList.ShortCode; } }
        /// <summary>
        /// ActionList's Description
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Action List Description")]
        [XPropertyDependency("ActionList", new[] { XConst.PropertyExtenderPKMoniker + nameof(XActionList.Description) })]
        public String ActionListDescription { get { return ActionList == null ? "" : ActionList.Description; } }
        #endregion

        /// <summary>
        /// Links are matched on their ActionListID against this row's ActionListID, using the
        /// Active read option. This list is the only input to CompletePercent, LastCompletedItem
        /// and CurrentItem.
        /// </summary>
        [XForeignKey("ActionListItemLink", "ActionListID", "ActionListID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XActionListItemLink> ActionListItemLinks { get; private set; }

        //CalcCompletePercent
        internal static decimal CalcCompletePercent(List<XActionListItemLink> links)
        {
            // Returns a fraction, not a 0–100 figure: the ActionListItemCompletePercent values of
            // the found non-question items are averaged and then divided by 100. Example: step A
            // at 100, step B at 50 and question C answered "Yes" give 150 points over 2 steps, so
            // 150 / 2 / 100 = 0.75. A null list gives 0.
            decimal rtn = 0;
            int points = 0;

            if (links != null)
            {
                // FindAll returns a new list, so the caller's list is unchanged. Items keep their
                // list order here; they are not sorted by Order.
                links = links.FindAll(o => o.ActionListItemFound);

                if (links.Count > 0)
                {
                    // If the last found item in list order is a question still holding the literal
                    // "<Answer Question>", the whole list scores 0 even when every step is done.
                    // Questions earlier in the list are not checked this way.
                    if (links[links.Count - 1].ActionListItemIsQuestion &&
                        links[links.Count - 1].ActionListItemAnswer == "<Answer Question>")
                    {
                        return 0;
                    }
                }

                foreach (XActionListItemLink link in links)
                {
                    points = points + (link.ActionListItemIsQuestion ? 0 : link.ActionListItemCompletePercent);
                }
                if (links.Count == 0)
                {
                    rtn = 0;
                }
                else
                {
                    var notQuestions = links.FindAll(o => !o.ActionListItemIsQuestion);
                    int al_total_non_question_steps = notQuestions.Count;
                    // A list of only questions, whose last one passed the check above, scores 1,
                    // which means fully complete. This branch also avoids dividing by zero.
                    if (al_total_non_question_steps == 0)
                    {
                        rtn = 1;
                    }
                    else
                    {
                        // The division is done in decimal to keep the fraction; in int, 150 / 2 /
                        // 100 would truncate to 0.
                        rtn = Convert.ToDecimal(points) / Convert.ToDecimal(al_total_non_question_steps) / 100;
                    }
                }
            }

            return rtn;
        }

        /// <summary>
        /// The first read runs CalcCompletePercent and stores the result in _CompletePercent. The
        /// dependency list names the four item fields that function reads.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", new[]
                                {    XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemFound)
                                   , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemIsQuestion)
                                   , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemAnswer)
                                   , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemCompletePercent)
                                })]
        [GarroraReportOptions(true, false, "Action List Complete %", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal CompletePercent
        {
            get
            {
                if (!CompletePercent_CACHED)
                {
                    _CompletePercent = CalcCompletePercent(ActionListItemLinks);
                    CompletePercent_CACHED = true;
                }
                return _CompletePercent;
            }
        }
        /// <summary>
        /// Once this flag is true, the cached value is returned for the rest of the object's life;
        /// nothing in this class resets it.
        /// </summary>
        private bool CompletePercent_CACHED = false;
        private decimal _CompletePercent;

        internal static XActionListItemLink GetLastCompletedItem(List<XActionListItemLink> ActionListItemLinks)
        {
            // Picks the found, completed item with the highest Order. Example: completed items
            // with Order 1, 3 and 2 sort to 1, 2, 3, and item 3 is returned. The sort works on the
            // FindAll copy, so the caller's list keeps its order. List.Sort is not stable, so if
            // several items share the top Order, any of them may come back. Returns null for a
            // null list or when no found item is complete.
            XActionListItemLink rtn = null;

            if (ActionListItemLinks != null)
            {
                List<XActionListItemLink> list = ActionListItemLinks.FindAll(o => o.ActionListItemFound).FindAll(o => o.Complete);

                if (list.Count > 0)
                {
                    list.Sort(delegate (XActionListItemLink a, XActionListItemLink b)
                    {
                        return a.Order.CompareTo(b.Order);
                    });

                    rtn = list[list.Count - 1];
                }
            }

            return rtn;
        }
        [GarroraReportOptions(true, true, "Last Completed Item")]
        [XPropertyDependency("this", new[] { nameof(LastCompletedItem) })]
        public string LastCompletedItemDescription { get { return LastCompletedItem == null ? String.Empty : LastCompletedItem.Description; } }

        /// <summary>
        /// Cached in the same way as CompletePercent, from GetLastCompletedItem.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", new[]
                                {     XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.Order)
                                    , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.Complete)
                                    , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.Description)
                                    , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemFound)
                                })]
        public XActionListItemLink LastCompletedItem
        {
            get
            {
                if (!LastCompletedItem_CACHED)
                {
                    _LastCompletedItem = GetLastCompletedItem(ActionListItemLinks);
                    LastCompletedItem_CACHED = true;
                }
                return _LastCompletedItem;
            }
        }
        private bool LastCompletedItem_CACHED = false;
        private XActionListItemLink _LastCompletedItem;

        internal static XActionListItemLink GetCurrentItem(List<XActionListItemLink> ActionListItemLinks)
        {
            // Walks the found items from highest Order down, remembering each incomplete one and
            // stopping at the first complete one. Example: with Order 1 complete and Orders 2 and
            // 3 incomplete, the walk visits 3 and 2, stops at 1, and returns item 2. Returns null
            // if the top item is complete; if no item is complete, returns the found item with the
            // lowest Order.
            XActionListItemLink tmp = null;

            if (ActionListItemLinks != null)
            {
                // OrderByDescending is stable, so items with equal Order keep their original
                // relative order during the walk.
                List<XActionListItemLink> list = ActionListItemLinks.FindAll(o => o.ActionListItemFound).OrderByDescending(o => o.Order).ToList();

                foreach (XActionListItemLink ali in list)
                {
                    if (ali.Complete)
                    {
                        break;
                    }
                    tmp = ali;
                }
            }

            return tmp;
        }
        /// <summary>
        /// Empty string when CurrentItem is null, for example when the highest-Order item is
        /// already complete.
        /// </summary>
        [GarroraReportOptions(true, true, "Current Item")]
        [XPropertyDependency("this", new[] { nameof(CurrentItem) })]
        public string CurrentItemDescription { get { return CurrentItem == null ? String.Empty : CurrentItem.Description; } }

        [XPropertyDependency("ActionListItemLinks", new[]
                                {     XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.Order)
                                    , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.Complete)
                                    , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.Description)
                                    , XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemFound)
                                })]
        public XActionListItemLink CurrentItem
        {
            get
            {
                if (!CurrentItem_CACHED)
                {
                    _CurrentItem = GetCurrentItem(ActionListItemLinks);
                    CurrentItem_CACHED = true;
                }
                return _CurrentItem;
            }
        }
        private bool CurrentItem_CACHED = false;
        private XActionListItemLink _CurrentItem;

        #region Action List Application Required Properties
        /// <summary>
        /// The getter always returns null; the attribute names the four item-link fields this
        /// property depends on.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", new[] { XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemLinkItemID),
                                                            XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemAnswer),
                                                            XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemTemplateID),
                                                            XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.Complete)})]
        public string ActionListRequiredProperties { get { return null; } }
        #endregion

        /// <summary>
        /// Returns a fixed group; XRefrigerationSystemActionList returns RefrigerantSystems
        /// instead.
        /// </summary>
        public eActionListGroups ActionListGroup { get { return eActionListGroups.EquipmentActionListLink; } }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only the fields in nonXBaseFieldItems are visited, and only the seven names below
            // are assigned. Any other name falls through the switch without effect, and unselected
            // properties keep their defaults. Each value is read from dr by the item's Ordinal.
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                    case "EquipmentID":
                        EquipmentID = XAssignValue(EquipmentID, dr[item.Ordinal]);
                        break;
                    case "ForeignID":
                        ForeignID = XAssignValue(ForeignID, dr[item.Ordinal]);
                        break;
                    case "ForeignTable":
                        ForeignTable = XAssignValue(ForeignTable, dr[item.Ordinal]);
                        break;
                    case "ActionListID":
                        ActionListID = XAssignValue(ActionListID, dr[item.Ordinal]);
                        break;
                    case "ActionListTemplateID":
                        ActionListTemplateID = XAssignValue(ActionListTemplateID, dr[item.Ordinal]);
                        break;
                    case "IsTemplate":
                        IsTemplate = XAssignValue(IsTemplate, dr[item.Ordinal]);
                        break;
                    case "AutoApply":
                        AutoApply = XAssignValue(AutoApply, dr[item.Ordinal]);
                        break;
                }
            }
        }

        /// <summary>
        /// Equipment and ActionList are read as single objects and ActionListItemLinks as a list.
        /// nameof ties each call to its property name. XEquipmentActionListLink_Job calls this
        /// first and then reads its Job.
        /// </summary>
        internal override void BuildResultSpecific(String path, XStuff stuff)
        {
            this.ReadSingleton<XEquipmentActionListLink, XEquipment>(path, stuff, nameof(Equipment), true);
            this.ReadSingleton<XEquipmentActionListLink, XActionList>(path, stuff, nameof(ActionList), true);
            this.ReadList<XEquipmentActionListLink, XActionListItemLink>(path, stuff, nameof(ActionListItemLinks), false);
        }
    }
}
