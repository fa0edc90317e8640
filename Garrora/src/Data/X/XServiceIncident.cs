/*
 * Gives report and search rows for service incidents: plain columns are copied from a data reader
 * by LoadDataSpecific, and related rows (company, creator, site address, lead engineer, print
 * records, classification links, quote and job linkers) are declared with foreign-key attributes
 * and requested by name in BuildResultSpecific. Most display properties wrap one related object
 * and fall back to an empty string or null when it is missing. Print flags, the merged linker
 * lists and the quote and job number strings are worked out on first read and then cached in
 * private fields, so they depend on the relations being loaded first. A static helper builds the
 * search criteria for date range, completion and customer filters.
 */
using Garrora.ReportClasses;
using Garrora.Search;
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using Garrora.Interfaces;
using Garrora.Data.X.Interfaces;
using static Garrora.Printing.PrintEngine;

namespace Garrora.Data.X
{
    /// <summary>
    /// The type descriptor provider is generic over this class, so classification values can be
    /// described per XServiceIncident; the class also carries the IXClassifications members below.
    /// </summary>
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XServiceIncident>))]
    public class XServiceIncident : XBase, IPrintable, IXClassifications
    {
        #region Data

        /// <summary>
        /// The table name comes from the TServiceIncident metadata entry.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TServiceIncident)].DatabaseTable; }
        }

        /// <summary>
        /// Builds a fresh search object on every call, so callers never share criteria state.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TServiceIncidentSearch();
        }

        /// <summary>
        /// Passes its own type so the base report code builds XServiceIncident rows.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, eMinorFlavour minorFlavour, int customerID,
           int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XServiceIncident>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }
        #endregion

        /// <summary>
        /// Fixed to ServiceIncident, the same table named in the ClassificationContainer attribute
        /// below.
        /// </summary>
        public eClassificationTableName ClassificationTable
        {
            get { return eClassificationTableName.ServiceIncident; }
        }

        /// <summary>
        /// The dependency list names every ClassificationLinks column the container needs, so those
        /// columns get read whenever this property is reported.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.ServiceIncident)]
        [XPropertyDependency("ClassificationLinks", new string[] { "ClassificationThing", "Key", "ForeignID",
            "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo",
            "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText" })]
        public TClassificationContainer ClassificationContainer { get; set; }

        /// <summary>
        /// ForeignID is matched to this row's ID and ForeignTable to the literal text after
        /// #LITERAL_STRING#, which must match the stored value exactly.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#ServiceIncident", eXReadOption.Active)]
        public List<XClassificationLink> ClassificationLinks { get; set; }

        /// <summary>
        /// Unlike ClassificationLinks, this literal includes square brackets, so the match is
        /// against the bracketed table name.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[ServiceIncident]", eXReadOption.Active)]
        public List<XPrintRecord> PrintRecords { get; private set; }

        /// <summary>
        /// Each print flag keeps a value and a _CACHED flag; the value defaults to false until its
        /// getter first runs.
        /// </summary>
        private bool _IsPrinted;
        private bool IsPrinted_CACHED;
        [XPropertyDependency("PrintRecords", new[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Printed")]
        public bool IsPrinted
        {
            get
            {
                // If PrintRecords is null on first read, the flag is cached as false and never
                // rechecked.
                if (IsPrinted_CACHED == false)
                {
                    if (PrintRecords != null)
                    {
                        // True if any record is of type Printed; PDF and emailed records do not
                        // count here.
                        _IsPrinted = PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Printed) != null;
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        private bool _IsEmailed;
        private bool IsEmailed_CACHED;
        [XPropertyDependency("PrintRecords", new[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Emailed")]
        public bool IsEmailed
        {
            // Same caching pattern as IsPrinted, but only PdfAndEmailed records count as emailed.
            get
            {
                if (IsEmailed_CACHED == false)
                {
                    if (PrintRecords != null)
                    {
                        _IsEmailed = PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        private bool _IsPDF;
        private bool IsPDF_CACHED;
        [XPropertyDependency("PrintRecords", new[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "PDF")]
        public bool IsPDF
        {
            get
            {
                if (IsPDF_CACHED == false)
                {
                    if (PrintRecords != null)
                    {
                        // Both Pdf and PdfAndEmailed count. A single PdfAndEmailed record
                        // therefore makes IsPDF and IsEmailed true while IsPrinted stays false.
                        _IsPDF = PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Pdf ||
                            o.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }

        /// <summary>
        /// Returns null when Company was not loaded.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Company", new[] { "ClassificationContainer" })]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                if (Company != null)
                    return Company.ClassificationContainer;
                return null;
            }
        }

        [XField("IncidentNumber")]
        [GarroraReportOptions(true, true, "Incident No")]
        public int IncidentNumber { get; private set; }

        #region [XServiceIncident] Fields

        [XField("CallerName")]
        [GarroraReportOptions(true, false, "Caller")]
        public string CallerName { get; private set; }

        [XField("CallerContactTelephone")]
        [GarroraReportOptions(true, false, "Caller Telephone")]
        public string CallerContactTelephone { get; private set; }

        [XField("Title")]
        [GarroraReportOptions(true, false, "Title")]
        public string Title { get; private set; }

        /// <summary>
        /// The three nullable dates feed ResponseDuration and ResponseDurationComplete; a null in
        /// either date makes that duration null.
        /// </summary>
        [XField("VisitDate")]
        public DateTime? VisitDate
        {
            get;
            private set;
        }

        [XField("CompleteDate")]
        public DateTime? CompleteDate
        {
            get;
            private set;
        }

        [XField("CallDate")]
        public DateTime? CallDate
        {
            get;
            private set;
        }

        [XField("Description_PlainText")]
        [GarroraReportOptions(true, true, "Description")]
        public string Description_PlainText { get; private set; }

        [XField("Complete")]
        [GarroraReportOptions(true, true, "Complete")]
        public bool Complete { get; private set; }

        [XField("IsTemplate")]
        public bool IsTemplate { get; private set; }

        [XField("CustReference")]
        [GarroraReportOptions(true, false, "Cust Reference")]
        public string CustReference { get; private set; }

        /// <summary>
        /// The four classification IDs are the keys the precached XClassification properties below
        /// are resolved by.
        /// </summary>
        [XField("CategoryClassificationID")]
        public int CategoryClassificationID { get; private set; }

        [XField("FaultTypeClassificationID")]
        public int FaultTypeClassificationID { get; private set; }

        [XField("StatusClassificationID")]
        public int StatusClassificationID { get; private set; }

        [XField("PriorityClassificationID")]
        public int PriorityClassificationID { get; private set; }
        #endregion

        //Each XServiceIncident can have 1 XCompany via its Company.ID
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived)]
        public XCompany Company
        {
            get;
            private set;
        }

        [XPropertyDependency("Company", new[] { "DisplayName" })]
        [GarroraReportOptions(true, true, "Customer")]
        public string CustomerName
        {
            get
            {
                if (Company != null)
                    return Company.DisplayName;
                return string.Empty;
            }
        }

        //Each XServiceIncident can have 1 XUser via its User.ID
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived)]
        public XUser CreatedByUser
        {
            get;
            private set;
        }

        /// <summary>
        /// Only CreatedByUser is read here; the result is an empty string when it was not loaded.
        /// </summary>
        [XGroupable]
        [XPropertyDependency("CreatedByUser", new[] { "DisplayName" })]
        [GarroraReportOptions(true, false, "Created by")]
        public string CreatedByUserOrContactName
        {
            get
            {
                if (CreatedByUser != null)
                    return CreatedByUser.DisplayName;
                return string.Empty;
            }
        }

        /// <summary>
        /// Resolved from FaultTypeClassificationID; the description property below depends on both
        /// the ID and this object.
        /// </summary>
        [XPrecachedObjectProperty("FaultTypeClassificationID", "")]
        public XClassification FaultTypeClassification
        {
            get;
            private set;
        }

        [XGroupable]
        [XPropertyDependency("this", new[] { "FaultTypeClassificationID", "FaultTypeClassification" })]
        [GarroraReportOptions(true, false, "Fault Type")]
        public string FaultTypeClassificationDescription
        {
            // Returns an empty string, not null, when the classification is missing. The category,
            // status and priority descriptions below follow the same pattern.
            get
            {
                if (FaultTypeClassification != null)
                    return FaultTypeClassification.Description;
                return "";
            }
        }

        [XPrecachedObjectProperty("CategoryClassificationID", "")]
        public XClassification CategoryClassification
        {
            get;
            private set;
        }

        [XGroupable]
        [XPropertyDependency("this", new[] { "CategoryClassificationID", "CategoryClassification" })]
        [GarroraReportOptions(true, false, "Category")]
        public string CategoryClassificationDescription
        {
            get
            {
                if (CategoryClassification != null)
                    return CategoryClassification.Description;
                return "";
            }
        }

        [XPrecachedObjectProperty("StatusClassificationID", "")]
        public XClassification StatusClassification
        {
            get;
            private set;
        }

        [XGroupable]
        [XPropertyDependency("this", new[] { "StatusClassificationID", "StatusClassification" })]
        [GarroraReportOptions(true, false, "Status")]
        public string StatusClassificationDescription
        {
            get
            {
                if (StatusClassification != null)
                    return StatusClassification.Description;
                return "";
            }
        }

        [XPrecachedObjectProperty("PriorityClassificationID", "")]
        public XClassification PriorityClassification
        {
            get;
            private set;
        }

        [XGroupable]
        [XPropertyDependency("this", new[] { "PriorityClassificationID", "PriorityClassification" })]
        [GarroraReportOptions(true, false, "Priority")]
        public string PriorityClassificationDescription
        {
            get
            {
                if (PriorityClassification != null)
                    return PriorityClassification.Description;
                return "";
            }
        }

        [XPropertyDependency("this", new[] { "VisitDate", "CallDate" })]
        public TimeSpan? ResponseDuration
        {
            // Visit minus call: a call at 09:00 and a visit at 11:30 the next day give 1 day 2
            // hours 30 minutes. A visit before the call gives a negative span.
            get
            {
                if (VisitDate != null && CallDate != null)
                    return VisitDate.Value.Subtract(CallDate.Value);
                return null;
            }
        }

        [XPropertyDependency("this", new[] { "CompleteDate", "CallDate" })]
        public TimeSpan? ResponseDurationComplete
        {
            get
            {
                if (CompleteDate != null && CallDate != null)
                    return CompleteDate.Value.Subtract(CallDate.Value);
                return null;
            }
        }

        [XPropertyDependency("this", new[] { "ResponseDuration" })]
        [GarroraReportOptions(true, false, "Duration (Call->Visit)")]
        public string ResponseDurationFormatted
        {
            get
            {
                // Shows only the Days, Hours and Minutes parts, so seconds are dropped; the
                // example span renders as "1 days 2 hrs 30 mins".
                string durationString = "{0} days {1} hrs {2} mins";
                if (ResponseDuration != null)
                {
                    // A span under one minute, or a negative one whose parts are all zero or
                    // below, gives an empty string, the same as a null duration.
                    if (ResponseDuration.Value.Hours > 0 || ResponseDuration.Value.Days > 0 ||
                        ResponseDuration.Value.Minutes > 0)
                        return String.Format(durationString, ResponseDuration.Value.Days, ResponseDuration.Value.Hours, ResponseDuration.Value.Minutes);
                    return "";
                }
                return "";
            }
        }

        [XPropertyDependency("this", new[] { "ResponseDurationComplete" })]
        [GarroraReportOptions(true, false, "Duration (Call->Complete)")]
        public string ResponseDurationComplateFormatted
        {
            get
            {
                string durationString = "{0} days {1} hrs {2} mins";
                if (ResponseDurationComplete != null)
                {
                    if (ResponseDurationComplete.Value.Hours > 0 || ResponseDurationComplete.Value.Days > 0 ||
                        ResponseDurationComplete.Value.Minutes > 0)
                        return String.Format(durationString, ResponseDurationComplete.Value.Days, ResponseDurationComplete.Value.Hours, ResponseDurationComplete.Value.Minutes);
                    return "";
                }
                return "";
            }
        }

        /// <summary>
        /// Picks the Address row whose Grouping equals this row's AddressGrouping and whose
        /// CurrentVersion is true, so it gets the current version of the site address.
        /// </summary>
        [XForeignKey("Address", "Grouping|CurrentVersion", "AddressGrouping|#LITERAL_BOOL#{true}", eXReadOption.ActiveAndArchived)]
        public XAddress LocationAddress
        {
            get;
            private set;
        }

        [XPropertyDependency("LocationAddress", new[] { "AddressOneLine" })]
        [GarroraReportOptions(true, true, "Site Address")]
        public string LocationAddressString
        {
            get
            {
                if (LocationAddress != null)
                    return LocationAddress.AddressOneLine;
                return string.Empty;
            }
        }

        [XPropertyDependency("LocationAddress", new[] { "Reference" })]
        [GarroraReportOptions(true, true, "Site Ref")]
        public string LocationReference
        {
            get
            {
                if (LocationAddress != null)
                    return LocationAddress.Reference;
                return string.Empty;
            }
        }

        [XPropertyDependency("LocationAddress", new[] { "Description" })]
        [GarroraReportOptions(true, true, "Site Description")]
        public string LocationDescription
        {
            get
            {
                if (LocationAddress != null)
                    return LocationAddress.Description;
                return string.Empty;
            }
        }

        [XPropertyDependency("LocationAddress", new[] { "DescriptionAndAddressOneLine" })]
        [GarroraReportOptions(true, true, "Site Desc/Address")]
        public string LocationDescriptionAddressString
        {
            get
            {
                if (LocationAddress != null)
                    return LocationAddress.DescriptionAndAddressOneLine;
                return string.Empty;
            }
        }


        /// <summary>
        /// Joined through LeadEngineerID to a Contact row, with archived contacts included.
        /// </summary>
        [XForeignKey("Contact", "ID", "LeadEngineerID", eXReadOption.ActiveAndArchived)]
        public XContact LeadEngineer
        {
            get;
            private set;
        }

        [XPropertyDependency("LeadEngineer", new[] { "FullName" })]
        [GarroraReportOptions(true, true, "Lead Engineer")]
        public string LeadEngineerName
        {
            get
            {
                if (LeadEngineer != null)
                    return LeadEngineer.FullName;
                return string.Empty;
            }
        }

        List<XVQuoteLinker> _EffectiveQuoteLinkers;
        bool EffectiveQuoteLinkers_CACHED = false;
        public List<XVQuoteLinker> EffectiveQuoteLinkers
        {
            get
            {
                // Concatenates QuoteLinkers, QuoteLinkers1 and QuoteLinkers2 in that order. The
                // result is null only when all three are null, and an empty list when they are
                // loaded but empty. It is built once, so later changes to the source lists are not
                // seen.
                if (EffectiveQuoteLinkers_CACHED == false)
                {
                    _EffectiveQuoteLinkers = null;
                    if (QuoteLinkers != null || QuoteLinkers1 != null || QuoteLinkers2 != null)
                    {
                        _EffectiveQuoteLinkers = new List<XVQuoteLinker>();
                        if (QuoteLinkers != null) _EffectiveQuoteLinkers.AddRange(QuoteLinkers);
                        if (QuoteLinkers1 != null) _EffectiveQuoteLinkers.AddRange(QuoteLinkers1);
                        if (QuoteLinkers2 != null) _EffectiveQuoteLinkers.AddRange(QuoteLinkers2);
                    }
                    EffectiveQuoteLinkers_CACHED = true;
                }
                return _EffectiveQuoteLinkers;
            }
        }

        /// <summary>
        /// The three linker lists differ only in their source name. The dependency attributes on
        /// QuoteNumber tie QuoteLinkers to SQL Server and QuoteLinkers1 and QuoteLinkers2 to
        /// Access.
        /// </summary>
        [XForeignKey("VQuoteLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[ServiceIncident]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVQuoteLinker> QuoteLinkers
        {
            get;
            private set;
        }

        [XForeignKey("VQuoteLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[ServiceIncident]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVQuoteLinker> QuoteLinkers1
        {
            get;
            private set;
        }

        [XForeignKey("VQuoteLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[ServiceIncident]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVQuoteLinker> QuoteLinkers2
        {
            get;
            private set;
        }

        string _QuoteNumber;
        bool QuoteNumber_CACHED = false;
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [GarroraReportOptions(true, false, "Quote Number/s")]
        [XPropertyDependency(eDatabaseType.SQLServer, "QuoteLinkers", new[] { "QuoteNumber", "QuoteID" })]
        [XPropertyDependency(eDatabaseType.Access, "QuoteLinkers1", new[] { "QuoteNumber", "QuoteID" })]
        [XPropertyDependency(eDatabaseType.Access, "QuoteLinkers2", new[] { "QuoteNumber", "QuoteID" })]
        public string QuoteNumber
        {
            get
            {
                // Quote IDs already seen are skipped, so each quote is listed once, in first-seen
                // order. For linkers (5, Q5), (7, Q7), (5, Q5) the result is Q5, then
                // MULTIPLE_SEPARATOR, then Q7.
                if (QuoteNumber_CACHED == false)
                {
                    if (EffectiveQuoteLinkers != null)
                    {
                        Dictionary<int, bool> processed = new Dictionary<int, bool>();
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        foreach (XVQuoteLinker vql in EffectiveQuoteLinkers)
                        {
                            if (processed.ContainsKey(vql.QuoteID) == false)
                            {
                                // A linker with a null QuoteNumber still marks its QuoteID as
                                // processed, so later linkers for that quote are skipped too.
                                if (vql.QuoteNumber != null)
                                {
                                    sb.Append(sb.Length == 0 ? vql.QuoteNumber.ToString() : MULTIPLE_SEPARATOR + vql.QuoteNumber.ToString());
                                }
                                processed.Add(vql.QuoteID, true);
                            }
                        }
                        // Left null rather than empty when no linkers were loaded; that null is
                        // cached as well.
                        _QuoteNumber = sb.ToString();
                    }
                    QuoteNumber_CACHED = true;
                }
                return _QuoteNumber;
            }
        }

        List<XVJobLinker> _EffectiveJobLinkers;
        bool EffectiveJobLinkers_CACHED = false;
        /// <summary>
        /// Merges the three job linker lists with the same order, null and caching rules as
        /// EffectiveQuoteLinkers.
        /// </summary>
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                if (EffectiveJobLinkers_CACHED == false)
                {
                    _EffectiveJobLinkers = null;
                    if (JobLinkers != null || JobLinkers1 != null || JobLinkers2 != null)
                    {
                        _EffectiveJobLinkers = new List<XVJobLinker>();
                        if (JobLinkers != null) _EffectiveJobLinkers.AddRange(JobLinkers);
                        if (JobLinkers1 != null) _EffectiveJobLinkers.AddRange(JobLinkers1);
                        if (JobLinkers2 != null) _EffectiveJobLinkers.AddRange(JobLinkers2);
                    }
                    EffectiveJobLinkers_CACHED = true;
                }
                return _EffectiveJobLinkers;
            }
        }

        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[ServiceIncident]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers
        {
            get;
            private set;
        }

        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[ServiceIncident]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers1
        {
            get;
            private set;
        }

        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[ServiceIncident]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers2
        {
            get;
            private set;
        }

        string _JobNumber;
        bool JobNumber_CACHED = false;
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [GarroraReportOptions(true, false, "Job Number/s")]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", new[] { "JobNumber", "JobID" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", new[] { "JobNumber", "JobID" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", new[] { "JobNumber", "JobID" })]
        public string JobNumber
        {
            get
            {
                // Works like QuoteNumber, keyed by JobID: each job appears once in first-seen
                // order, joined by MULTIPLE_SEPARATOR, and the result stays null when no linkers
                // exist.
                if (JobNumber_CACHED == false)
                {
                    if (EffectiveJobLinkers != null)
                    {
                        Dictionary<int, bool> processed = new Dictionary<int, bool>();
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        foreach (XVJobLinker vjl in EffectiveJobLinkers)
                        {
                            if (processed.ContainsKey(vjl.JobID) == false)
                            {
                                if (vjl.JobNumber != null)
                                {
                                    sb.Append(sb.Length == 0 ? vjl.JobNumber.ToString() : MULTIPLE_SEPARATOR + vjl.JobNumber.ToString());
                                }
                                processed.Add(vjl.JobID, true);
                            }
                        }
                        _JobNumber = sb.ToString();
                    }
                    JobNumber_CACHED = true;
                }
                return _JobNumber;
            }
        }

        /// <summary>
        /// Each string must match a relation property declared above, because the reads are looked
        /// up by name. Every call here passes true, unlike the false passed for the same calls in
        /// XSalesIncident.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadList<XServiceIncident, XVJobLinker>(path, stuff, "JobLinkers", true);
            ReadList<XServiceIncident, XVJobLinker>(path, stuff, "JobLinkers1", true);
            ReadList<XServiceIncident, XVJobLinker>(path, stuff, "JobLinkers2", true);
            ReadList<XServiceIncident, XPrintRecord>(path, stuff, "PrintRecords", true);
            ReadList<XServiceIncident, XVQuoteLinker>(path, stuff, "QuoteLinkers", true);
            ReadList<XServiceIncident, XVQuoteLinker>(path, stuff, "QuoteLinkers1", true);
            ReadList<XServiceIncident, XVQuoteLinker>(path, stuff, "QuoteLinkers2", true);
            ReadList<XServiceIncident, XClassificationLink>(path, stuff, "ClassificationLinks", true);
            ReadSingleton<XServiceIncident, XCompany>(path, stuff, "Company", true);
            ReadSingleton<XServiceIncident, XUser>(path, stuff, "CreatedByUser", true);
            ReadSingleton<XServiceIncident, XAddress>(path, stuff, "LocationAddress", true);
            ReadSingleton<XServiceIncident, XContact>(path, stuff, "LeadEngineer", true);
        }

        /// <summary>
        /// Each case passes the property's current value together with the raw reader value to
        /// XAssignValue. Column names not listed are ignored.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "CallerName":
                        CallerName = XAssignValue(CallerName, dr[fi.Ordinal]);
                        break;
                    case "CallerContactTelephone":
                        CallerContactTelephone = XAssignValue(CallerContactTelephone, dr[fi.Ordinal]);
                        break;
                    case "Title":
                        Title = XAssignValue(Title, dr[fi.Ordinal]);
                        break;
                    case "VisitDate":
                        VisitDate = XAssignValue(VisitDate, dr[fi.Ordinal]);
                        break;
                    case "CompleteDate":
                        CompleteDate = XAssignValue(CompleteDate, dr[fi.Ordinal]);
                        break;
                    case "CallDate":
                        CallDate = XAssignValue(CallDate, dr[fi.Ordinal]);
                        break;
                    case "IncidentNumber":
                        IncidentNumber = XAssignValue(IncidentNumber, dr[fi.Ordinal]);
                        break;
                    case "Description_PlainText":
                        Description_PlainText = XAssignValue(Description_PlainText, dr[fi.Ordinal]);
                        break;
                    case "Complete":
                        Complete = XAssignValue(Complete, dr[fi.Ordinal]);
                        break;
                    case "IsTemplate":
                        IsTemplate = XAssignValue(IsTemplate, dr[fi.Ordinal]);
                        break;
                    case "CustReference":
                        CustReference = XAssignValue(CustReference, dr[fi.Ordinal]);
                        break;
                    case "CategoryClassificationID":
                        CategoryClassificationID = XAssignValue(CategoryClassificationID, dr[fi.Ordinal]);
                        break;
                    case "FaultTypeClassificationID":
                        FaultTypeClassificationID = XAssignValue(FaultTypeClassificationID, dr[fi.Ordinal]);
                        break;
                    case "StatusClassificationID":
                        StatusClassificationID = XAssignValue(StatusClassificationID, dr[fi.Ordinal]);
                        break;
                    case "PriorityClassificationID":
                        PriorityClassificationID = XAssignValue(PriorityClassificationID, dr[fi.Ordinal]);
                        break;
                }
            }
        }

        /// <summary>
        /// Returns an AND group. Filter names the date column and defaults to VisitDate; callers
        /// can pass another field string in the same pipe-separated form.
        /// </summary>
        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate,
              DateTime toDate, bool? complete, int? companyID,
            string Filter = "Visit Date|(datetime)|ServiceIncident|VisitDate")
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            // Both bounds are inclusive and sit in their own AND subgroup, which is added only
            // when showAll is false.
            if (!showAll)
            {
                TSearchCriteriaGroup gr = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                gr.Items.Add(new TSearchCriteriaItem(Filter,
                    eSearchOperator.MORE_THAN_EQUAL_TO, fromDate));
                gr.Items.Add(new TSearchCriteriaItem(Filter,
                    eSearchOperator.LESS_THAN_EQUAL_TO, toDate));
                group.Items.Add(gr);
            }

            if (complete != null)
            {
                group.Items.Add(new TSearchCriteriaItem("Complete|(bool)|ServiceIncident|Complete|BOOLEAN_YESNO_DROPDOWN",
                    eSearchOperator.EQUALS, complete.Value));
            }

            if (companyID != null)
            {
                group.Items.Add(new TSearchCriteriaItem("Customer|(int)|ServiceIncident|CompanyID|CUSTOMER_SELECT_BUTTON",
                    eSearchOperator.EQUALS, companyID.Value));
            }

            // When showAll is true and both complete and companyID are null, nothing else was
            // added, so a MAGIC_ALL item stops the group from being empty. With showAll false and
            // complete true, the group holds the date subgroup and the Complete item instead.
            if (group.Items.Count == 0)
                group.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));

            return group;
        }
    }
}
