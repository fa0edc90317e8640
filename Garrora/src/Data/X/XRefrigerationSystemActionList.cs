/*
 * Reads action-list rows, from the table registered for TActionList, as reportable records linked
 * to a refrigeration system, and derives progress from their item links. LoadDataSpecific fills
 * the column properties. BuildResultSpecific then reads RefrigerantSystem, the item links and the
 * preload notes by property name. The System extenders read through RefrigerantSystem and return
 * empty strings when it is null. CompletePercent, LastCompletedItem and CurrentItem repeat the
 * calculations in XEquipmentActionListLink and cache each result on first read, so the item links
 * must be loaded before those properties are first read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using Garrora.Search;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    /// <summary>
    /// Type-descriptor queries for this class go through XActionListAnswerProvider for this type,
    /// matching the IXActionListAnswerProvider it implements.
    /// </summary>
    [TypeDescriptionProvider(typeof(XActionListAnswerProvider<XRefrigerationSystemActionList>))]
    public class XRefrigerationSystemActionList : XBase, IXActionListAnswerProvider
    {
        #region Database Table and Search Methods
        public override TSearch GetSearchObject()
        {
            return new TRefrigerationSystemActionListSearch();
        }
        /// <summary>
        /// Builds a pipe-separated value with nameof(ID) in its first and last parts and ActionList
        /// between them; renaming ID changes both parts together.
        /// </summary>
        public override string GetSearchIDFieldName => $"{nameof(ID)}|(int)|ActionList|{ nameof(ID)}";

        protected override String GetDatabaseTableName
        {
            get
            {
                // Uses TActionList's table, so each instance is one action-list row. That is why
                // the item links below are keyed on ID rather than on an ActionListID column.
                return TConst.ObjectMetadata[typeof(TActionList)].DatabaseTable;
            }
        }
        #endregion

        #region Required Properties for Action List Application
        /// <summary>
        /// The getter always returns null; the attribute names the same four item-link fields as in
        /// XEquipmentActionListLink.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", new[] { XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemLinkItemID),
                                                            XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemAnswer),
                                                            XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.ActionListItemTemplateID),
                                                            XConst.PropertyExtenderListMoniker + nameof(XActionListItemLink.Complete)})]
        public string ActionListRequiredProperties { get { return null; } }
        #endregion

        /// <summary>
        /// Reports this type under the RefrigerantSystems group.
        /// </summary>
        public eActionListGroups ActionListGroup { get { return eActionListGroups.RefrigerantSystems; } }

        /// <summary>
        /// All column properties have private setters, so LoadDataSpecific is the only place in
        /// this class that assigns them.
        /// </summary>
        [XField("IsTemplate")]
        public bool IsTemplate { get; private set; }

        [XField("IsSalesProcess")]
        public bool IsSalesProcess { get; private set; }

        [XField("ShortCode")]
        [GarroraReportOptions(true, true, "Action List Short Code")]
        public String ShortCode { get; private set; }

        [XField("Description")]
        [GarroraReportOptions(true, true, "Action List Description")]
        public String Description { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignTable")]
        public String ForeignTable { get; private set; }

        /// <summary>
        /// Joined on ForeignID using the Active read option, whereas XEquipmentActionListLink reads
        /// Equipment with ActiveAndArchived. The five System extenders below return String.Empty
        /// while it is null.
        /// </summary>
        [XForeignKey("RefrigerationSystem", "ID", "ForeignID", eXReadOption.Active, eXJoinType.LEFT)]
        public XRefrigerentSystem RefrigerantSystem { get; private set; }

        [GarroraReportOptions(true, true, "System Description")]
        [XPropertyDependency("RefrigerantSystem", new[] { XConst.PropertyExtenderPKMoniker + nameof(XRefrigerentSystem.Description) })]
        public String SystemDescription => RefrigerantSystem != null ? RefrigerantSystem.Description : String.Empty;

        [GarroraReportOptions(true, true, "System Ref")]
        [XPropertyDependency("RefrigerantSystem", new[] { XConst.PropertyExtenderPKMoniker + nameof(XRefrigerentSystem.Reference) })]
        public String SystemRef => RefrigerantSystem != null ? RefrigerantSystem.Reference : String.Empty;

        [GarroraReportOptions(true, true, "Location Desc")]
        [XPropertyDependency("RefrigerantSystem", new[] { XConst.PropertyExtenderPKMoniker + nameof(XRefrigerentSystem.LocationAddressDescription) })]
        public String SystemLocationDesc => RefrigerantSystem != null ? RefrigerantSystem.LocationAddressDescription : String.Empty;

        [GarroraReportOptions(true, true, "Location Address")]
        [XPropertyDependency("RefrigerantSystem", new[] { XConst.PropertyExtenderPKMoniker + nameof(XRefrigerentSystem.LocationAddressOneLine) })]
        public String SystemLocationAddress => RefrigerantSystem != null ? RefrigerantSystem.LocationAddressOneLine : String.Empty;

        [GarroraReportOptions(true, true, "Refrigerant")]
        [XPropertyDependency("RefrigerantSystem", new[] { XConst.PropertyExtenderPKMoniker + nameof(XRefrigerentSystem.Refrigerant) })]
        public String SystemRefrigerant => RefrigerantSystem != null ? RefrigerantSystem.Refrigerant : String.Empty;

        /// <summary>
        /// A nullable setting filled as a special precached value, not from a column.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.UseTimestampOnNotesAndDescription)]
        public Boolean? UseTimestampOnNotesAndDescription { get; private set; }

        /// <summary>
        /// Notes precached by ForeignID against the job table name, as in
        /// XEquipmentActionListLink_Job.
        /// </summary>
        [XPrecachedListProperty("ForeignID", TConst.TableJob)]
        public List<XNote> JobNotes { get; private set; }

        /// <summary>
        /// Notes for the Job - bodge this in here so that the preloading fetches them for us
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ForeignID|" + XBase.LITERAL_STRING + TConst.TableJob, eXReadOption.Active, eXJoinType.LEFT)]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// Always returns false. Its attribute names the five XNote fields to load with
        /// Notes_FORPRELOAD, which BuildResultSpecific reads as a list.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", new[] {  XConst.PropertyExtenderListMoniker + nameof(XNote.ForeignID),
                                                XConst.PropertyExtenderListMoniker + nameof(XNote.Notes_PlainText),
                                                XConst.PropertyExtenderListMoniker + nameof(XNote.PropertyName),
                                                XConst.PropertyExtenderListMoniker + nameof(XNote.DateAdded),
                                                XConst.PropertyExtenderListMoniker + nameof(XNote.CreatedByUserName) })]
        public Boolean Notes_FORPRELOAD_Thing { get { return false; } }


        /// <summary>
        /// Matched on this row's own ID against the links' ActionListID, using the Active read
        /// option. This list is the only input to the three progress properties.
        /// </summary>
        [XForeignKey("ActionListItemLink", "ActionListID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XActionListItemLink> ActionListItemLinks { get; private set; }

        //CalcCompletePercent
        internal static decimal CalcCompletePercent(List<XActionListItemLink> links)
        {
            // Returns a 0-to-1 fraction: the ActionListItemCompletePercent values of the found
            // non-question items are summed, divided by their count, and divided by 100. Example:
            // steps at 100, 100 and 20 plus an answered question give 220 / 3 / 100 ≈ 0.7333. A
            // null list, or one with no found items, gives 0; a list of only questions gives 1.
            decimal rtn = 0;
            int points = 0;

            if (links != null)
            {
                // Reassigning links to the FindAll result leaves the caller's list unchanged. List
                // order, not Order, decides which item counts as last.
                links = links.FindAll(o => o.ActionListItemFound);

                if (links.Count > 0)
                {
                    // A trailing question still holding the literal "<Answer Question>" makes the
                    // score 0 however many steps are done. For example, steps at 100 and 100
                    // followed by such a question give 0, not 1.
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
                    if (al_total_non_question_steps == 0)
                    {
                        rtn = 1;
                    }
                    else
                    {
                        // Decimal arithmetic keeps the fraction, so 220 / 3 / 100 comes to about
                        // 0.7333 instead of truncating to 0.
                        rtn = Convert.ToDecimal(points) / Convert.ToDecimal(al_total_non_question_steps) / 100;
                    }
                }
            }

            return rtn;
        }

        /// <summary>
        /// The first read runs CalcCompletePercent and sets the flag; later reads return
        /// _CompletePercent without looking at ActionListItemLinks again.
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
        private bool CompletePercent_CACHED = false;
        private decimal _CompletePercent;

        internal static XActionListItemLink GetLastCompletedItem(List<XActionListItemLink> ActionListItemLinks)
        {
            // Returns the found, completed item with the greatest Order, or null. Example:
            // completed items at Order 5 and 2 plus an incomplete one at 9 give the Order 5 item,
            // because the incomplete one is filtered out first. The sort acts on the FindAll copy
            // and is unstable, so it may return any of several items tied at the top Order.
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
        /// <summary>
        /// String.Empty when no found item is complete.
        /// </summary>
        [GarroraReportOptions(true, true, "Last Completed Item")]
        [XPropertyDependency("this", new[] { nameof(LastCompletedItem) })]
        public string LastCompletedItemDescription { get { return LastCompletedItem == null ? String.Empty : LastCompletedItem.Description; } }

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
        /// <summary>
        /// Like the other _CACHED flags, this is set once and never cleared in this class.
        /// </summary>
        private bool LastCompletedItem_CACHED = false;
        private XActionListItemLink _LastCompletedItem;

        internal static XActionListItemLink GetCurrentItem(List<XActionListItemLink> ActionListItemLinks)
        {
            // Returns the incomplete found item that follows the highest completed one in Order.
            // Example: with Orders 1 and 2 complete and 3 and 4 incomplete, the walk goes 4 then
            // 3, keeps 3, stops at 2, and returns item 3. If no item is complete, returns the
            // lowest-Order item; if the top item is complete, returns null. An incomplete item
            // below a complete one is never returned.
            XActionListItemLink tmp = null;

            if (ActionListItemLinks != null)
            {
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
        /// String.Empty when CurrentItem is null, for example when the highest-Order item is
        /// complete.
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


        internal override void BuildResultSpecific(String path, XStuff stuff)
        {
            // Compared with XEquipmentActionListLink, this also reads Notes_FORPRELOAD, passing
            // true as the last argument, while the item links pass false.
            this.ReadSingleton<XRefrigerationSystemActionList, XRefrigerentSystem>(path, stuff, nameof(RefrigerantSystem), true);
            this.ReadList<XRefrigerationSystemActionList, XActionListItemLink>(path, stuff, nameof(ActionListItemLinks), false);
            this.ReadList<XRefrigerationSystemActionList, XNote>(path, stuff, nameof(Notes_FORPRELOAD), true);
        }

        /// <summary>
        /// Only the columns that were selected are assigned.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                // Visits the selected fields by name; only six names are handled and any other
                // falls through without effect, so a new column needs both an XField property and
                // a case here.
                switch (item.FieldName)
                {
                    case "IsTemplate":
                        IsTemplate = XAssignValue(IsTemplate, dr[item.Ordinal]);
                        break;
                    case "IsSalesProcess":
                        IsSalesProcess = XAssignValue(IsSalesProcess, dr[item.Ordinal]);
                        break;
                    case "ShortCode":
                        ShortCode = XAssignValue(ShortCode, dr[item.Ordinal]);
                        break;
                    case "Description":
                        Description = XAssignValue(Description, dr[item.Ordinal]);
                        break;
                    case "ForeignTable":
                        ForeignTable = XAssignValue(ForeignTable, dr[item.Ordinal]);
                        break;
                    case "ForeignID":
                        ForeignID = XAssignValue(ForeignID, dr[item.Ordinal]);
                        break;
                }
            }
        }
    }
}
