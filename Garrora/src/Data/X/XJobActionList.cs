/*
 * Maps an action-list row, read from the table registered for TActionList, that is tied to a job
 * through ForeignID. It exposes job fields, job notes and progress figures for reports.
 * BuildResultSpecific fills Job, ActionListItemLinks and Notes_FORPRELOAD, and the derived getters
 * then read them. Progress values and note texts are computed on first read by static helpers and
 * kept in private fields guarded by _CACHED flags. Nothing in the class resets those flags, so
 * later changes to the links or notes do not show in values already read.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.ComponentModel;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X{
    /// <summary>
    /// TypeDescriptor queries for this type go through
    /// XActionListAnswerProvider&lt;XJobActionList&gt; rather than plain reflection, so
    /// component-model consumers see the property set that provider supplies.
    /// </summary>
    [TypeDescriptionProvider(typeof(XActionListAnswerProvider<XJobActionList>))]
    public class XJobActionList : XBase, IXActionListAnswerProvider, IXPreloadNotes  {
        protected override string GetDatabaseTableName {
            // Same table as TActionList, looked up in the shared metadata.
            get { return TConst.ObjectMetadata[typeof(TActionList)].DatabaseTable; }
        }

        public override Search.TSearch GetSearchObject() {
            return new Garrora.Search.TJobActionListSearch();
        }

        public override string GetSearchIDFieldName {
            get { return "ID|(int)|ActionList|ID"; }
        }

    /// <summary>
    /// A get-only auto-property with no initializer, so its value is always null. What it carries
    /// is the dependency attribute naming four link fields.
    /// </summary>
    [XPropertyDependency("ActionListItemLinks", new string[]{"ActionListItemLinkItemID", "ActionListItemAnswer", "ActionListItemTemplateID", "Complete"})]
    public string ActionListRequiredProperties{ get; }
    /// <summary>
    /// Fixed at JobSheets for every instance.
    /// </summary>
    public eActionListGroups ActionListGroup {
        get {
            return eActionListGroups.JobSheets;
        }
    }
    /// <summary>
    /// Null when no job is joined; otherwise the job's own container object.
    /// </summary>
    [XFoxyClassificationContainer(eClassificationTableName.JobSheet, "Job")]
    [XPropertyDependency("Job", new string[] { "ClassificationContainer" })]
    public TClassificationContainer JobClassificationContainer{
        get{
            if(Job != null){
                return Job.ClassificationContainer;
            }
            return null;
        }
    }
        [XField("IsTemplate")]
        public bool IsTemplate {get; private set;}

        [XField("IsSalesProcess")]
        public bool IsSalesProcess {get; private set;}

        [XField("ShortCode")]

        [GarroraReportOptions(true, true, "Action List Short Code")]
        public string ShortCode {get; private set;}

        [XField("Description")]

        [GarroraReportOptions(true, true, "Action List Description")]
        public string Description {get; private set;}

        [XField("ForeignID")]
        public int ForeignID {get; private set;}

        [XField("ForeignTable")]
        public string ForeignTable {get; private set;}


        /// <summary>
        /// Joins Job rows whose ID equals ForeignID, active ones only; ForeignTable is not part of
        /// the condition. As a LEFT join, Job can be null. Every Job getter below checks for that,
        /// giving null for numbers and dates and an empty string for text.
        /// </summary>
        [XForeignKey("Job", "ID", "ForeignID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XJob Job{get; private set;}

        [GarroraReportOptions(true, true, "Job Number")] 
        [XPropertyDependency("Job", new string[]{"JobNumber"})]
        public int? JobNumber {
            get{
                if(Job == null) {return null;}
                return Job.JobNumber;
            }
        }

        [GarroraReportOptions(true, true, "Job Customer")] 
        [XPropertyDependency("Job", new string[]{"CompanyName"})]
        public string Customer {
            get{
                if(Job == null) {return string.Empty;}
                return Job.CompanyName;
            }
        }

        [GarroraReportOptions(true, false, "Job Status")] 
        [XPropertyDependency("Job", new string[]{"StatusDescription"})]
        public string JobStatus {
            get{
                if(Job == null) {return string.Empty;}
                return Job.StatusDescription;
            }
        }

        [GarroraReportOptions(true, false, "Job Fault Code")] 
        [XPropertyDependency("Job", new string[]{"FaultCodeClassificationDescription"})]
        public string JobFaultCode {
            get{
                if(Job == null) {return string.Empty;}
                return Job.FaultCodeClassificationDescription;
            }
        }

        [GarroraReportOptions(true, false, "Job Category")] 
        [XPropertyDependency("Job", new string[]{"CategoryString"})]
        public string JobCategory {
            get{
                if(Job == null) {return string.Empty;}
                return Job.CategoryString;
            }
        }

        [GarroraReportOptions(true, false, "Job Location")] 
        [XPropertyDependency("Job", new string[]{"LocationAddressOneLine"})]
        public string JobLocation {
            get{
                if(Job == null) {return string.Empty;}
                return Job.LocationAddressOneLine;
            }
        }

        [GarroraReportOptions(true, false, "Job Start Date")] 
        [XPropertyDependency("Job", new string[]{"StartDate"})]
        public DateTime? JobStartDate {
            get{
                if(Job == null) {return null;}
                return Job.StartDate;
            }
        }

        [GarroraReportOptions(true, false, "Job End Date")] 
        [XPropertyDependency("Job", new string[]{"EndDate"})]
        public DateTime? JobEndDate {
            get{
                if(Job == null) {return null;}
                return Job.EndDate;
            }
        }

        [GarroraReportOptions(true, false, "Job Complete Date")] 
        [XPropertyDependency("Job", new string[]{"CompleteDate"})]
        public DateTime? JobCompleteDate {
            get{
                if(Job == null) {return null;}
                return Job.CompleteDate;
            }
        }

        [GarroraReportOptions(true, false, "Job Engineer/s")] 
        [XPropertyDependency("Job", new string[]{"EngineerPlanningNames"})]
        public string JobEngineers {
            get{
                if(Job == null) {return string.Empty;}
                return Job.EngineerPlanningNames;
            }
        }
        [GarroraReportOptions(true, false, "Job Ref")] 
        [XPropertyDependency("Job", new string[]{"JobRef"})]
        public string JobJobRef {
            get{
                if(Job == null) {return string.Empty;}
                return Job.JobRef;
            }
        }
        [GarroraReportOptions(true, false, "Order Ref")] 
        [XPropertyDependency("Job", new string[]{"OrderRef"})]
        public string JobOrderRef {
            get{
                if(Job == null) {return string.Empty;}
                return Job.OrderRef;
            }
        }



            /// <summary>
            /// Passed unchanged to each BuildNote call below, so all three note texts use the same
            /// timestamp setting, including when it is null.
            /// </summary>
            [XSpecialPrecachedObject(eXPrecachedSpecialType.UseTimestampOnNotesAndDescription)]
        public bool? UseTimestampOnNotesAndDescription {get; private set;}

            /// <summary>
            /// Precached notes keyed by this row's ForeignID together with the literal table text
            /// [Job]. This list is the input to the three plain-text note getters.
            /// </summary>
            [XPrecachedListProperty("ForeignID", "[Job]")]
        public List<XNote> JobNotes {get; private set;}


             /// <summary>
             /// Composite key pairing by position: Note.ForeignID must equal this ForeignID, and
             /// Note.ForeignTable must equal the literal string [Job]. BuildResultSpecific fills
             /// it, but no getter in this class reads it directly.
             /// </summary>
             [XForeignKey("Note", "ForeignID|ForeignTable", "ForeignID|#LITERAL_STRING#[Job]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD {get; private set;}

        /// <summary>
        /// Always false; its content is the dependency attribute listing the note fields taken
        /// through Notes_FORPRELOAD.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", new string[] { "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName" })]
        public bool Notes_FORPRELOAD_Thing {
            get {
                return false;
            }
        }

        /// <summary>
        /// Builds the Notes section text from JobNotes once and stores it. The two getters below do
        /// the same for the WorkToBeDone and ActualWorkDone sections, using the same list and the
        /// same timestamp setting.
        /// </summary>
        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, false, "Job Notes")]
        [XPropertyDependency("this", new string[] { "JobNotes", "UseTimestampOnNotesAndDescription" })]
        public string JobNotes_PlainText {
            get {
                if (!JobNotes_PlainText_CACHED) {
                    _JobNotes_PlainText = XBase.BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "Notes", ref Notes_Sorted);
                    JobNotes_PlainText_CACHED = true;
                }
                return _JobNotes_PlainText;
            }
        }
        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, false, "Job Work To Be Done")]
        [XPropertyDependency("this", new string[] { "JobNotes", "UseTimestampOnNotesAndDescription" })]
        public string JobDescription_PlainText {
            get {
                if (!JobDescription_PlainText_CACHED) {
                    _JobDescription_PlainText = XBase.BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "WorkToBeDone", ref Notes_Sorted);
                    JobDescription_PlainText_CACHED = true;
                }
                return _JobDescription_PlainText;
            }
        }
        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, true, "Job Actual Work Done")]
        [XPropertyDependency("this", new string[] { "JobNotes", "UseTimestampOnNotesAndDescription" })]
        public string JobActualWorkDone_PlainText {
            get {
                if (!JobActualWorkDone_PlainText_CACHED) {
                    _JobActualWorkDone_PlainText = XBase.BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "ActualWorkDone", ref Notes_Sorted);
                    JobActualWorkDone_PlainText_CACHED = true;
                }
                return _JobActualWorkDone_PlainText;
            }
        }

            /// <summary>
            /// Item links whose ActionListID equals this list's ID, active only. They feed
            /// CompletePercent, LastCompletedItem and CurrentItem, whose cached results come from
            /// whatever this list holds at their first read.
            /// </summary>
            [XForeignKey("ActionListItemLink", "ActionListID", "ID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XActionListItemLink> ActionListItemLinks {get; private set;}

        /// <summary>
        /// Returns a fraction, not a whole percent. It is the mean ActionListItemCompletePercent of
        /// the non-question links, divided by 100. Example: three non-question links at 100, 50 and
        /// 0 give 150 / 3 / 100 = 0.5. Question links never count. A null or empty list gives 0,
        /// as does a list whose last link is an unanswered question; otherwise a list made only of
        /// questions gives 1.
        /// </summary>
        internal static decimal CalcCompletePercent(List<XActionListItemLink> links) {
            decimal value = 0;
            int completeSum = 0;
            if (links != null) {
                List<XActionListItemLink> al = links.FindAll(o => o.ActionListItemFound);
                // Only the final element by list position is tested, not the link with the highest
                // Order. The early return happens only when the answer is exactly the text <Answer
                // Question>.
                if (links.Count > 0) {
                    if (links[links.Count - 1].ActionListItemIsQuestion) {
                        if (links[links.Count - 1].ActionListItemAnswer == "<Answer Question>") {
                            return 0;
                        }
                    }
                }
                // Unlike GetLastCompletedItem and GetCurrentItem, this sum and the divisor below
                // take every link, whatever its ActionListItemFound.
                foreach (XActionListItemLink item in links) {
                    if (!item.ActionListItemIsQuestion) {
                        completeSum += item.ActionListItemCompletePercent;
                    }
                }
                if (links.Count == 0) {
                    value = 0;
                } else {
                    List<XActionListItemLink> al2 = links.FindAll(o => !o.ActionListItemIsQuestion);
                    if (al2.Count == 0) {
                        value = 1;
                    } else {
                        // Decimal division keeps the fraction: two non-question links at 100 and
                        // 75, plus any number of questions, give 175 / 2 / 100 = 0.875.
                        value = Convert.ToDecimal(completeSum) / Convert.ToDecimal(al2.Count) / 100;
                    }
                }
            }
            return value;
        }


        /// <summary>
        /// The value is the fraction from CalcCompletePercent and is shown with the Percent display
        /// format. It is computed on first read and afterwards returned from the cache.
        /// </summary>
        [GarroraReportOptions(true, false, "Action List Complete %", GarroraReportOptions.eDisplayFormat.Percent)]
        [XPropertyDependency("ActionListItemLinks", new string[] { "ActionListItemFound", "ActionListItemIsQuestion", "ActionListItemAnswer", "ActionListItemCompletePercent" })]
        public decimal CompletePercent {
            get {
                if (!CompletePercent_CACHED) {
                    _CompletePercent = CalcCompletePercent(ActionListItemLinks);
                    CompletePercent_CACHED = true;
                }
                return _CompletePercent;
            }
        }

        /// <summary>
        /// Keeps the found, complete links, sorts that filtered copy by Order ascending and takes
        /// the last one, which is the complete link with the highest Order. Example: Orders 1 and 2
        /// complete, 3 not, gives the link with Order 2. A null list, or one with no complete link,
        /// gives null. List.Sort is not stable, so when several links share the highest Order,
        /// which one is returned is not fixed.
        /// </summary>
        internal static XActionListItemLink GetLastCompletedItem(List<XActionListItemLink> ActionListItemLinks) {
            XActionListItemLink lastCompletedItem = null;
            if (ActionListItemLinks != null) {
                List<XActionListItemLink> completeItems = ActionListItemLinks.FindAll(o=>o.ActionListItemFound).FindAll(o => o.Complete);
                if (completeItems.Count > 0) {
                    completeItems.Sort((a, b) => a.Order.CompareTo(b.Order));
                    lastCompletedItem = completeItems[completeItems.Count - 1];
                }
            }
            return lastCompletedItem;
        }


        /// <summary>
        /// Empty when no found link is complete or the list is null.
        /// </summary>
        [GarroraReportOptions(true, true, "Last Completed Item")]
        [XPropertyDependency("this", new string[]{"LastCompletedItem"})]
        public string LastCompletedItemDescription {
            get{
                if(LastCompletedItem == null) {return string.Empty;}
                return LastCompletedItem.Description;
            }
        }

        /// <summary>
        /// Cached on first read; the dependency attribute lists the four link fields that
        /// GetLastCompletedItem reads.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", new string[] { "Order", "Complete", "Description", "ActionListItemFound" })]
        public XActionListItemLink LastCompletedItem {
            get {
                if (!LastCompletedItem_CACHED) {
                    _LastCompletedItem = GetLastCompletedItem(ActionListItemLinks);
                    LastCompletedItem_CACHED = true;
                }
                return _LastCompletedItem;
            }
        }

        /// <summary>
        /// Walks the found links from highest Order down, taking each incomplete one, and stops at
        /// the first complete one. The result is the lowest-Ordered incomplete link above the last
        /// complete link. Example: Orders 1 and 2 complete, 3 and 4 not: 4 is taken, then 3, then 2
        /// stops the walk, giving 3. If the highest link is complete the result is null; if none is
        /// complete it is the lowest-Ordered found link.
        /// </summary>
        internal static XActionListItemLink GetCurrentItem(List<XActionListItemLink> ActionListItemLinks) {
            XActionListItemLink currentItem = null;
            if (ActionListItemLinks != null) {
                List<XActionListItemLink> ActionListItemLinksReverse = ActionListItemLinks.FindAll(o=>o.ActionListItemFound).OrderByDescending(o => o.Order).ToList();
                foreach (XActionListItemLink item in ActionListItemLinksReverse) {
                    if (item.Complete) {
                        break;
                    } else {
                        currentItem = item;
                    }
                }
            }
            return currentItem;
        }

        /// <summary>
        /// Empty when CurrentItem is null, which includes a list whose highest-Ordered found link
        /// is complete.
        /// </summary>
        [GarroraReportOptions(true, true, "Current Item")]
        [XPropertyDependency("this", new string[] { "CurrentItem" })]
        public string CurrentItemDescription {
            get {
                if (CurrentItem == null) { return string.Empty; }
                return CurrentItem.Description;
            }
        }

        /// <summary>
        /// Computed once by GetCurrentItem and then served from the cache.
        /// </summary>
        [XPropertyDependency("ActionListItemLinks", new string[] { "Order", "Complete", "Description", "ActionListItemFound" })]
        public XActionListItemLink CurrentItem {
            get {
                if (!CurrentItem_CACHED) {
                    _CurrentItem = GetCurrentItem(ActionListItemLinks);
                    CurrentItem_CACHED = true;
                }
                return _CurrentItem;
            }
        }

        /// <summary>
        /// Fills the job, the item links and the preload notes by property name; the strings must
        /// match those property names exactly.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff) {
            this.ReadSingleton<XJobActionList, XJob>(path, stuff, "Job", true);
            this.ReadList<XJobActionList, XActionListItemLink>(path, stuff, "ActionListItemLinks", false);
            this.ReadList<XJobActionList, XNote>(path, stuff, "Notes_FORPRELOAD", true);
        }

        /// <summary>
        /// Only the columns listed in this switch are assigned from the reader.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
            // The switch compares names exactly, and each case text matches an XField name
            // declared above, so a new stored column needs its own case here.
            foreach (FieldItem fi in nonXBaseFieldItems) {
                switch (fi.FieldName) {
                    case "IsTemplate": IsTemplate = XAssignValue(IsTemplate, dr[fi.Ordinal]); break;
                    case "IsSalesProcess": IsSalesProcess = XAssignValue(IsSalesProcess, dr[fi.Ordinal]); break;
                    case "ShortCode": ShortCode = XAssignValue(ShortCode, dr[fi.Ordinal]); break;
                    case "Description": Description = XAssignValue(Description, dr[fi.Ordinal]); break;
                    case "ForeignTable": ForeignTable = XAssignValue(ForeignTable, dr[fi.Ordinal]); break;
                    case "ForeignID": ForeignID = XAssignValue(ForeignID, dr[fi.Ordinal]); break;
                }
            }
        }

        /// <summary>
        /// One flag shared by the three note getters through ref: whatever BuildNote stores in it
        /// on one call is what the next call receives.
        /// </summary>
        bool Notes_Sorted = false;

        /// <summary>
        /// Cache pairs: each value field is filled by its getter on first read, when its flag turns
        /// true, and nothing in the class sets a flag back to false.
        /// </summary>
        string _JobNotes_PlainText;
        bool JobNotes_PlainText_CACHED = false;
        string _JobDescription_PlainText;
        bool JobDescription_PlainText_CACHED = false;
        string _JobActualWorkDone_PlainText;
        bool JobActualWorkDone_PlainText_CACHED = false;
            decimal _CompletePercent;
            bool CompletePercent_CACHED = false;

        bool LastCompletedItem_CACHED = false;
        XActionListItemLink _LastCompletedItem;
        bool CurrentItem_CACHED = false;
        XActionListItemLink _CurrentItem;
    }
}
