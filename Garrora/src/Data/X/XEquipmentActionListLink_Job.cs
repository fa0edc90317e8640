/*
 * Extends the equipment action-list link with the job it belongs to and that job's notes, for
 * reporting. Job is keyed on the inherited ForeignID, and BuildResultSpecific reads it after the
 * base class has read Equipment, ActionList and the item links. The Job extenders return null or
 * empty strings when Job is null. Three plain-text note properties each build their text once from
 * JobNotes through BuildNote, each asking for a different note kind, and they share one
 * Notes_Sorted flag passed by reference.
 */
using System;
using System.Collections.Generic;
using Garrora.Search;
using Garrora.ReportClasses;
using System.Collections;
using Core;

namespace Garrora.Data.X
{
    public class XEquipmentActionListLink_Job : XEquipmentActionListLink, IXPreloadNotes
    {
        /// <summary>
        /// This override makes reports built from this type produce XEquipmentActionListLink_Job
        /// rows with the Job columns; the inherited version would pass the base type.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return XBase.RunReport<XEquipmentActionListLink_Job>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }
        /// <summary>
        /// Replaces the base search object with the job-specific one.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TEquipmentActionListLinkSearch_Job();
        }

        #region singleton referenced entries XJob, DB key = ForeignID    PD1 ForeignID, ForeignTable
        /// <summary>
        /// //We check the XPropertyDependency("this", new[] { "ForeignID", "ForeignTable" }) in that you *could* join this object to an XQuote or other
        /// object found in the Note table. This is valid, but be aware of it should you ever change the this reference.
        /// </summary>
        [XPropertyDependency("this", new[] { "ForeignID", "ForeignTable" })]
        [XForeignKey("Job", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XJob Job { get; private set; }
        #endregion

        #region property extenders with parent XJob Job
        /// <summary>
        /// Job's JobNumber
        /// </summary>
        [GarroraReportOptions(true, true, "Job Number")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.JobNumber) })]
        public System.Nullable<int> JobNumber { get { return (Job == null ? (System.Nullable<int>)null : Job.JobNumber); } }
        /// <summary>
        /// Job's Customer
        /// </summary>
        [GarroraReportOptions(true, true, "Job Customer")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.CompanyName) })]
        public String Customer { get { return Job == null ? "" : Job.CompanyName; } }
        /// <summary>
        /// Job's StatusDescription
        /// </summary>
        [GarroraReportOptions(true, false, "Job Status")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.StatusDescription) })]
        public String JobStatus { get { return Job == null ? "" : Job.StatusDescription; } }
        /// <summary>
        /// Job's FaultCodeClassificationDescription
        /// </summary>
        [GarroraReportOptions(true, false, "Job Fault Code")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.FaultCodeClassificationDescription) })]
        public String JobFaultCode { get { return Job == null ? "" : Job.FaultCodeClassificationDescription; } }
        /// <summary>
        /// Job's Category
        /// </summary>
        [GarroraReportOptions(true, false, "Job Category")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.CategoryString) })]
        public String JobCategory { get { return Job == null ? "" : Job.CategoryString; } }
        /// <summary>
        /// Job's _Location
        /// </summary>
        [GarroraReportOptions(true, false, "Job Location")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.LocationAddressOneLine) })]
        public String JobLocation { get { return Job == null ? "" : Job.LocationAddressOneLine; } }
        /// <summary>
        /// StartDate
        /// </summary>
        [GarroraReportOptions(true, false, "Job Start Date")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.StartDate) })]
        public DateTime? JobStartDate { get { return (Job == null ? (DateTime?)null : Job.StartDate); } }
        /// <summary>
        /// EndDate
        /// </summary>
        [GarroraReportOptions(true, false, "Job End Date")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.EndDate) })]
        public DateTime? JobEndDate { get { return (Job == null ? (DateTime?)null : Job.EndDate); } }
        /// <summary>
        /// CompleteDate
        /// </summary>
        [GarroraReportOptions(true, false, "Job Complete Date")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.CompleteDate) })]
        public DateTime? JobCompleteDate { get { return (Job == null ? (DateTime?)null : Job.CompleteDate); } }
        /// <summary>
        /// Job's EngineerPlanningNames
        /// </summary>
        [GarroraReportOptions(true, false, "Job Engineer/s")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.EngineerPlanningNames) })]
        public String JobEngineers { get { return Job == null ? "" : Job.EngineerPlanningNames; } }
        /// <summary>
        /// JobRef and OrderRef return an empty string when there is no Job, while JobNumber and the
        /// date extenders above return null.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Ref")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.JobRef) })]
        public String JobJobRef { get { return Job == null ? "" : Job.JobRef; } }
        [GarroraReportOptions(true, false, "Order Ref")]
        [XPropertyDependency("Job", new[] { XConst.PropertyExtenderPKMoniker + nameof(XJob.OrderRef) })]
        public String JobOrderRef { get { return Job == null ? "" : Job.OrderRef; } }
        #endregion

        /// <summary>
        /// Filled as a special precached value, not from a column. It is nullable and is passed to
        /// BuildNote as it stands.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.UseTimestampOnNotesAndDescription)]
        public Boolean? UseTimestampOnNotesAndDescription { get; private set; }

        /// <summary>
        /// Notes precached by ForeignID against the job table name; all three plain-text properties
        /// below read from this list.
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
        /// Notes_FORPRELOAD, whose XForeignKey pairs ForeignID with the literal job table name.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", new[] {  XConst.PropertyExtenderListMoniker + nameof(XNote.ForeignID),
                                                XConst.PropertyExtenderListMoniker + nameof(XNote.Notes_PlainText),
                                                XConst.PropertyExtenderListMoniker + nameof(XNote.PropertyName),
                                                XConst.PropertyExtenderListMoniker + nameof(XNote.DateAdded),
                                                XConst.PropertyExtenderListMoniker + nameof(XNote.CreatedByUserName) })]
        public Boolean Notes_FORPRELOAD_Thing { get { return false; } }

        /// <summary>
        /// Built once by BuildNote with the "Notes" kind and then cached. The other two properties
        /// ask for "WorkToBeDone" and "ActualWorkDone" from the same JobNotes list.
        /// </summary>
        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, false, "Job Notes")]
        [XPropertyDependency("this", new[] { nameof(JobNotes), nameof(UseTimestampOnNotesAndDescription) })]
        public String JobNotes_PlainText
        {
            get
            {
                if (!JobNotes_PlainText_CACHED)
                {
                    // Notes_Sorted is passed by ref, so whichever of the three properties is read
                    // first can change it, and later calls see the new value.
                    _JobNotes_PlainText = BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "Notes", ref Notes_Sorted);
                    JobNotes_PlainText_CACHED = true;
                }
                return _JobNotes_PlainText;
            }
        }
        private Boolean JobNotes_PlainText_CACHED = false;
        private String _JobNotes_PlainText;

        /// <summary>
        /// Same pattern as JobNotes_PlainText with the "WorkToBeDone" kind; its own flag and field
        /// cache the text separately.
        /// </summary>
        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, false, "Job Work To Be Done")]
        [XPropertyDependency("this", new[] { nameof(JobNotes), nameof(UseTimestampOnNotesAndDescription) })]
        public String JobDescription_PlainText
        {
            get
            {
                if (!JobDescription_PlainText_CACHED)
                {
                    _JobDescription_PlainText = BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "WorkToBeDone", ref Notes_Sorted);
                    JobDescription_PlainText_CACHED = true;
                }
                return _JobDescription_PlainText;
            }
        }
        private Boolean JobDescription_PlainText_CACHED = false;
        private String _JobDescription_PlainText;

        /// <summary>
        /// Same pattern with the "ActualWorkDone" kind.
        /// </summary>
        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, true, "Job Actual Work Done")]
        [XPropertyDependency("this", new[] { nameof(JobNotes), nameof(UseTimestampOnNotesAndDescription) })]
        public String JobActualWorkDone_PlainText
        {
            get
            {
                if (!JobActualWorkDone_PlainText_CACHED)
                {
                    _JobActualWorkDone_PlainText = BuildNote(JobNotes, UseTimestampOnNotesAndDescription, "ActualWorkDone", ref Notes_Sorted);
                    JobActualWorkDone_PlainText_CACHED = true;
                }
                return _JobActualWorkDone_PlainText;
            }
        }
        private Boolean JobActualWorkDone_PlainText_CACHED = false;
        private String _JobActualWorkDone_PlainText;

        /// <summary>
        /// State shared by the three note properties; it starts false and changes only through the
        /// ref argument to BuildNote.
        /// </summary>
        private Boolean Notes_Sorted = false;

        internal override void BuildResultSpecific(String path, XStuff stuff)
        {
            // The base call comes first, so Equipment, ActionList and the item links are read
            // before Job.
            base.BuildResultSpecific(path, stuff);
            // Job is passed as a literal string rather than nameof, so renaming the Job property
            // means changing this string too.
            this.ReadSingleton<XEquipmentActionListLink_Job, XJob>(path, stuff, "Job", true);
        }
    }
}
