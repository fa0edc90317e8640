/*
 * Represents one incident-item row from the TIncidentItem table as a sales object whose values sit
 * behind private setters, for use in lists, binding lists and reports. LoadDataSpecific copies
 * plain columns from a data reader by field name, and BuildResultSpecific reads related objects
 * and lists by property name. Attributes on the properties declare the joins, precached lookups
 * and dependencies those reads need. Most derived properties compute their value on first read and
 * keep it in a paired backing field and _CACHED flag. The static methods build AND/OR search
 * criteria trees and run the query through a new, empty instance.
 */
namespace Garrora.Data.X
{
    using Garrora.Data.X.Attributes;
    using Garrora.Data.X.Interfaces;
    using Garrora.Interfaces;
    using Garrora.ReportClasses;
    using Garrora.Search;
    using System;
    using System.Collections;
    using System.Collections.Generic;
using static Garrora.Printing.PrintEngine;

    /// <summary>
    /// Reads and reports only: every mapped property has a private setter, so values arrive through
    /// the loading methods and attribute-driven precaching, not through callers.
    /// </summary>
    public class XSalesIncidentItem : XBase, IXPreloadNotes, IPrintable, IXProactiveCleardown
    {
        /// <summary>
        /// Passed by ref to XBase.BuildNote, so any sort state BuildNote records here stays on the
        /// object between calls.
        /// </summary>
        private bool Notes_Sorted;
        private List<XNote> _Notes;

        /// <summary>
        /// Uses the table registered for TIncidentItem, so this sales view shares its table with
        /// the type returned by GetTBaseType.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TIncidentItem)].DatabaseTable; }
        }

        /// <summary>
        /// Each string must match a property name on this class exactly, since the related object
        /// or list is attached by that name. A misspelt name would leave the property unfilled.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XSalesIncidentItem, XSalesIncident>(path, stuff, "Incident", false);
            ReadSingleton<XSalesIncidentItem, XContact>(path, stuff, "Contact", false);
            ReadSingleton<XSalesIncidentItem, XActionList>(path, stuff, "SalesProcess", false);
            ReadSingleton<XSalesIncidentItem, XContact>(path, stuff, "ResponsibleContact", false);
            ReadSingleton<XSalesIncidentItem, XAddress>(path, stuff, "LocationAddress", false);
            ReadSingleton<XSalesIncidentItem, XUser>(path, stuff, "CreatedByUser", false);
            ReadList<XSalesIncidentItem, XQuote>(path, stuff, "ActiveQuotes", false);
            // Reads notes into Notes_FORPRELOAD rather than Notes. Notes itself carries the
            // precached-list attribute instead.
            ReadList<XSalesIncidentItem, XNote>(path, stuff, "Notes_FORPRELOAD", false);
            ReadList<XSalesIncidentItem, XPrintRecord>(path, stuff, "PrintRecords", false);
            ReadList<XSalesIncidentItem, XQuote>(path, stuff, "Quotes", false);
        }

        /// <summary>
        /// Copies each non-base column into its property by matching the column's field name. A
        /// field name with no case here is skipped silently. Each continue moves on to the next
        /// foreach item, not out of the switch only.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (XBase.FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                    case "IncidentItemNumber":
                        // XAssignValue receives the property's current value and the raw reader
                        // value. The result replaces the property.
                        IncidentItemNumber = XAssignValue(IncidentItemNumber, dr[item.Ordinal]);
                        continue;

                    case "Title":
                        Title = XAssignValue(Title, dr[item.Ordinal]);
                        continue;

                    case "TypeClassificationID":
                        TypeClassificationID = XAssignValue(TypeClassificationID, dr[item.Ordinal]);
                        continue;

                    case "SourceClassificationID":
                        SourceClassificationID = XAssignValue(SourceClassificationID, dr[item.Ordinal]);
                        continue;

                    case "CampaignClassificationID":
                        CampaignClassificationID = XAssignValue(CampaignClassificationID, dr[item.Ordinal]);
                        continue;

                    case "StatusClassificationID":
                        StatusClassificationID = XAssignValue(StatusClassificationID, dr[item.Ordinal]);
                        continue;

                    case "Probability":
                        Probability = XAssignValue(Probability, dr[item.Ordinal]);
                        continue;

                    // The column name and the property name differ here. Renaming either side
                    // means editing this case label or the property assignment.
                    case "SalesProcessCompleteStored":
                        SalesProcessPercentCompleteStored = XAssignValue(SalesProcessPercentCompleteStored, dr[item.Ordinal]);
                        continue;

                    // The column name is SalesProcessDurationStored, but the value is held as the
                    // DateTime? SaleProcessStageDurationStored.
                    case "SalesProcessDurationStored":
                        SaleProcessStageDurationStored = XAssignValue(SaleProcessStageDurationStored, dr[item.Ordinal]);
                        continue;

                    // The DateCreated column fills CreatedDate. Search criteria below still refer
                    // to the column as DateCreated.
                    case "DateCreated":
                        CreatedDate = XAssignValue(CreatedDate, dr[item.Ordinal]);
                        continue;

                    case "ProductsInterestedInValue":
                        ProductsInterestedInValue = XAssignValue(ProductsInterestedInValue, dr[item.Ordinal]);
                        continue;

                    case "TargetClosedDate":
                        TargetClosedDate = XAssignValue(TargetClosedDate, dr[item.Ordinal]);
                        continue;

                    case "Priority":
                        Priority = XAssignValue(Priority, dr[item.Ordinal]);
                        continue;

                    case "Outgoing":
                        Outgoing = XAssignValue(Outgoing, dr[item.Ordinal]);
                        continue;

                    case "TelephoneNumber":
                        TelephoneNumber = XAssignValue(TelephoneNumber, dr[item.Ordinal]);
                        continue;

                    // Both stored status columns fill properties that drop the "Stored" suffix.
                    case "SalesProcessStatusStored":
                        SalesProcessStatus = XAssignValue(SalesProcessStatus, dr[item.Ordinal]);
                        continue;

                    case "SalesProcessStatusLastCompleteStored":
                        SalesProcessStatusLastComplete = XAssignValue(SalesProcessStatusLastComplete, dr[item.Ordinal]);
                        continue;
                }
            }
        }

        /// <summary>
        /// Needed by the static list methods, which create an empty instance only to call the
        /// inherited query methods on it.
        /// </summary>
        public XSalesIncidentItem()
        {
        }

        /// <summary>
        /// Supplies the search type used when this class is queried generically.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TSalesIncidentItemSearch();
        }

        public override System.Type GetTBaseType()
        {
            // Ties this class to TIncidentItem, matching the table used by GetDatabaseTableName.
            return typeof(TIncidentItem);
        }

        /// <summary>
        /// activeHoldFlag is cast straight to TIncidentItem.eSalesType, so it must hold one of that
        /// enum's numeric values. Archived sales are always excluded here because
        /// includeSalesArchived is passed as false.
        /// </summary>
        public static List<XSalesIncidentItem> GetList(List<string> reqdprops, int activeHoldFlag, DateTime? start, DateTime? end, int? responibleContactID)
        {
            TSearchCriteriaGroup searchCriteria = GetList_BuildSearchCriteria((TIncidentItem.eSalesType)activeHoldFlag, start, end, responibleContactID, false);

            // A criteria group with no items is passed as null rather than as an empty group.
            return new XSalesIncidentItem().GetList<XSalesIncidentItem>(reqdprops, ((searchCriteria.Items.Count == 0) ? null : searchCriteria), "", null);
        }

        /// <summary>
        /// Builds the same filter as GetList but returns a binding list. The third query argument
        /// here is null, where GetList passes an empty string.
        /// </summary>
        public static XBindingList<XSalesIncidentItem> GetBindingList(List<string> reqdprops, int activeHoldFlag, DateTime? start, DateTime? end, int? responibleContactID)
        {
            TSearchCriteriaGroup searchCriteria = GetList_BuildSearchCriteria((TIncidentItem.eSalesType)activeHoldFlag, start, end, responibleContactID, false);
            return new XSalesIncidentItem().GetXBindingList<XSalesIncidentItem>(reqdprops, ((searchCriteria.Items.Count == 0) ? null : searchCriteria), null, null);
        }

        /// <summary>
        /// Filters by company and creation date only. Unlike GetBindingList, it applies no
        /// archived, on-hold or sales-person filter.
        /// </summary>
        public static XBindingList<XSalesIncidentItem> GetBindingListCompany(List<string> reqdprops, DateTime? start, DateTime? end, int companyID)
        {
            TSearchCriteriaGroup searchCriteria = GetList_BuildSearchCriteriaCompany(start, end, companyID);
            return new XSalesIncidentItem().GetXBindingList<XSalesIncidentItem>(reqdprops, ((searchCriteria.Items.Count == 0) ? null : searchCriteria), null, null);
        }

        /// <summary>
        /// Builds an AND group of up to four parts: a sales-archived test, a responsible-contact
        /// match, an on-hold-and-archived subgroup, and a date range. For example, OnHold with
        /// contact 5, a start date and no end gives: (SalesArchived = false OR null) AND
        /// ResponsibleContactID = 5 AND ((OnHold = 1) AND (Archived = 0 OR null)) AND (DateCreated
        /// &gt;= start).
        /// </summary>
        public static TSearchCriteriaGroup GetList_BuildSearchCriteria(TIncidentItem.eSalesType showActiveOnHold, DateTime? start, DateTime? end, int? responsibleContactID, bool includeSalesArchived = false)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            // Rows whose SalesArchived column is null count as not archived, hence the OR of
            // EQUALS false and IS null.
            if (!includeSalesArchived)
            {
                TSearchCriteriaGroup criteria = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
                criteria.Items.Add(new TSearchCriteriaItem("Archived|(bool)|IncidentItem|SalesArchived|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, false));
                criteria.Items.Add(new TSearchCriteriaItem("Archived|(bool)|IncidentItem|SalesArchived|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.IS, null));
                group.Items.Add(criteria);
            }

            // Both a null id and an id of zero or less add no sales-person filter, so they return
            // every sales person's items.
            if (responsibleContactID != null && responsibleContactID > 0)
            {
                TSearchCriteriaItem item = new TSearchCriteriaItem("Sales Person|(int)|IncidentItem|ResponsibleContactID|ACCOUNT_MANAGER_DROPDOWN", eSearchOperator.EQUALS, responsibleContactID.Value);
                group.Items.Add(item);
            }

            // criteria1 ANDs the on-hold test (criteria2) with the archived test (criteria3). Each
            // of those is an OR group, so a null column can match alongside 0.
            TSearchCriteriaGroup criteria1 = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            TSearchCriteriaGroup criteria2 = new TSearchCriteriaGroup(eSearchLogicOperator.OR);
            TSearchCriteriaGroup criteria3 = new TSearchCriteriaGroup(eSearchLogicOperator.OR);

            group.Items.Add(criteria1);
            criteria1.Items.Add(criteria2);
            criteria1.Items.Add(criteria3);
            // Only OnHold selects on-hold rows. Every other eSalesType value selects rows where
            // OnHold is 0 or null.
            if (showActiveOnHold == TIncidentItem.eSalesType.OnHold)
            {
                criteria2.Items.Add(new TSearchCriteriaItem("On Hold|(bool)|IncidentItem|OnHold|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, 1));
            }
            else
            {
                criteria2.Items.Add(new TSearchCriteriaItem("On Hold|(bool)|IncidentItem|OnHold|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, 0));
                criteria2.Items.Add(new TSearchCriteriaItem("On Hold|(bool)|IncidentItem|OnHold|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.IS, null));
            }

            // This tests the Archived column, separate from the SalesArchived column above. It is
            // applied whatever includeSalesArchived says.
            criteria3.Items.Add(new TSearchCriteriaItem("Archived|(bool)|IncidentItem|Archived", eSearchOperator.EQUALS, 0));
            criteria3.Items.Add(new TSearchCriteriaItem("Archived|(bool)|IncidentItem|Archived", eSearchOperator.IS, null));

            // The date group is added only when at least one bound is given. Both bounds are
            // inclusive, so start and end equal to the same instant match rows created at exactly
            // that instant.
            if (start != null || end != null)
            {
                TSearchCriteriaGroup criteria4 = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                group.Items.Add(criteria4);
                if (start != null)
                {
                    criteria4.Items.Add(new TSearchCriteriaItem("Created Date|(datetime)|IncidentItem|DateCreated", eSearchOperator.MORE_THAN_EQUAL_TO, start));
                }
                if (end != null)
                {
                    criteria4.Items.Add(new TSearchCriteriaItem("Created Date|(datetime)|IncidentItem|DateCreated", eSearchOperator.LESS_THAN_EQUAL_TO, end));
                }
            }
            return group;
        }

        /// <summary>
        /// The company test runs against the CompanyID column of the parent incident table, not
        /// IncidentItem, so items match through their incident's company.
        /// </summary>
        private static TSearchCriteriaGroup GetList_BuildSearchCriteriaCompany(DateTime? start, DateTime? end, int companyID)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            group.Items.Add(new TSearchCriteriaItem("Company|(int)|_INCIDENT_Incident|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, companyID));


            if (start != null || end != null)
            {
                TSearchCriteriaGroup criteria2 = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                group.Items.Add(criteria2);
                if (start != null)
                {
                    criteria2.Items.Add(new TSearchCriteriaItem("Created Date|(datetime)|IncidentItem|DateCreated", eSearchOperator.MORE_THAN_EQUAL_TO, start));
                }
                if (end != null)
                {
                    criteria2.Items.Add(new TSearchCriteriaItem("Created Date|(datetime)|IncidentItem|DateCreated", eSearchOperator.LESS_THAN_EQUAL_TO, end));
                }
            }

            return group;
        }

        /// <summary>
        /// Forwards to the generic report runner with this concrete type, so report columns come
        /// from this class's attributed properties.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XSalesIncidentItem>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Filled through the precached-list attribute, keyed on this item's ID and the
        /// IncidentItem table name. The setter is private, so nothing in this class assigns it
        /// directly.
        /// </summary>
        [XPrecachedListProperty("ID", "[IncidentItem]")]
        public List<XNote> Notes
        {
            get { return _Notes; }
            private set { _Notes = value; }
        }

        /// <summary>
        /// Backing field and flag for Notes_PlainText. The same value-plus-_CACHED-flag pair is
        /// used by every lazily computed property below.
        /// </summary>
        private string _Notes_PlainText;
        private bool Notes_PlainText_CACHED;

        [GarroraReportOptions(true, false, "Notes (Plain Text)")]
        [XPropertyDependency("this", new string[] { "Notes" })]
        public string Notes_PlainText
        {
            get
            {
                // Built on first read only. Notes added or changed afterwards do not show up here,
                // because nothing in this class clears the flag.
                if (!Notes_PlainText_CACHED)
                {
                    // Passes Notes as it stands, so a null Notes list reaches BuildNote unchanged.
                    _Notes_PlainText = XBase.BuildNote(Notes, false, "SalesNotes", ref Notes_Sorted);
                    Notes_PlainText_CACHED = true;
                }
                return _Notes_PlainText;
            }
        }

        /// <summary>
        /// Joins notes whose ForeignID equals this item's ID and whose ForeignTable equals the
        /// literal IncidentItem table name. It keeps only Active notes and uses a left join, so
        /// items without notes still load.
        /// </summary>
        [XExcludeFromCleardown]
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[IncidentItem]", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// Always returns false. In this code its effect comes from its dependency attribute, which
        /// names the note properties to load for Notes_FORPRELOAD.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", new string[] { "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName", "NoteType" })]
        public bool Notes_FORPRELOAD_Thing
        {
            get { return false; }
        }

        /// <summary>
        /// Filled by special precaching. It decides which source EffectiveValue uses.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.IncidentEnquiryValuatonMethod)]
        public TIncidentItem.eEnquiryValuationMethod EnquiryValuationMethod { get; private set; }

        [GarroraReportOptions(true, false, "Outgoing")]
        [XField("Outgoing")]
        [XGroupable]
        public bool Outgoing { get; private set; }

        [XField("ProductsInterestedInValue")]
        public decimal? ProductsInterestedInValue { get; private set; }

        [GarroraReportOptions(true, true, "Incident No")]
        [XField("IncidentItemNumber")]
        public int IncidentItemNumber { get; private set; }

        [GarroraReportOptions(true, true, "Title")]
        [XField("Title")]
        public string Title { get; private set; }

        [GarroraReportOptions(true, false, "Telephone")]
        [XField("TelephoneNumber")]
        public string TelephoneNumber { get; private set; }

        [XField("Probability")]
        public int Probability { get; private set; }

        [XField("SalesProcessCompleteStored")]
        public int SalesProcessPercentCompleteStored { get; private set; }

        /// <summary>
        /// Despite the name, this holds a point in time. DurationAtCurrentSaleProcessStage measures
        /// from it to now.
        /// </summary>
        [XField("SalesProcessDurationStored")]
        public DateTime? SaleProcessStageDurationStored { get; private set; }

        [GarroraReportOptions(true, false, "Date/Time", GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [XField("DateCreated")]
        [XGroupable]
        public DateTime CreatedDate { get; private set; }

        [XField("TypeClassificationID")]
        public int TypeClassificationID { get; private set; }

        [XField("SourceClassificationID")]
        public int SourceClassificationID { get; private set; }

        [XField("StatusClassificationID")]
        public int StatusClassificationID { get; private set; }

        [XField("CampaignClassificationID")]
        public int CampaignClassificationID { get; private set; }

        [GarroraReportOptions(true, false, "Target Closed Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("TargetClosedDate")]
        public DateTime? TargetClosedDate { get; private set; }

        [GarroraReportOptions(true, false, "Priority")]
        [XField("Priority")]
        public string Priority { get; private set; }

        /// <summary>
        /// Integer percent is converted to decimal before dividing, so 75 gives 0.75 rather than
        /// integer-division 0. The Percent display format then shows it as a percentage.
        /// </summary>
        [GarroraReportOptions(true, true, "Probability", GarroraReportOptions.eDisplayFormat.Percent, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "Probability" })]
        [XGroupable]
        public decimal Probability_ForReports
        {
            get
            {
                return (((decimal)this.Probability) / 100);
            }
        }

        /// <summary>
        /// Inner-joined on IncidentID. The derived company, account manager and incident-number
        /// values below all read through this object and fall back to empty or null when it is
        /// null.
        /// </summary>
        [XForeignKey("Incident", "ID", "IncidentID", eXReadOption.NONE_UseWithCare, eXJoinType.INNER)]
        public XSalesIncident Incident { get; private set; }

        /// <summary>
        /// Joins the incident number and item number with a slash; for example incident 1043, item
        /// 2 gives "1043/2". When IncidentNumber is null, its ToString gives an empty string, so
        /// the result starts with "/".
        /// </summary>
        [GarroraReportOptions(true, true, "Incident Reference")]
        [XPropertyDependency("this", new string[] { "IncidentItemNumber", "IncidentNumber" })]
        public string IncidentReference
        {
            get
            {
                return this.IncidentNumber.ToString() + "/" + this.IncidentItemNumber.ToString();
            }
        }

        private int? _IncidentNumber;
        private bool IncidentNumber_CACHED;

        [XPropertyDependency("Incident", new string[] { "IncidentNumber" })]
        public int? IncidentNumber
        {
            get
            {
                if (!IncidentNumber_CACHED)
                {
                    // The explicit (int?) cast lets the conditional mix null with the incident's
                    // number.
                    _IncidentNumber = (Incident == null ? (int?)null : Incident.IncidentNumber);
                    IncidentNumber_CACHED = true;
                }
                return _IncidentNumber;
            }
        }

        private TClassificationContainer _CompanyClassificationContainer;
        private bool CompanyClassificationContainer_CACHED;

        /// <summary>
        /// Read through the incident rather than joined directly. It is null when Incident is null.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Incident", new string[] { "CompanyClassificationContainer" })]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                if (!CompanyClassificationContainer_CACHED)
                {
                    _CompanyClassificationContainer = (Incident == null ? null : Incident.CompanyClassificationContainer);
                    CompanyClassificationContainer_CACHED = true;
                }
                return _CompanyClassificationContainer;
            }
        }

        private string _CompanyName;
        private bool CompanyName_CACHED;

        [XPropertyDependency("Incident", new string[] { "CompanyName" })]
        [GarroraReportOptions(true, true, "Company")]
        public string CompanyName
        {
            get
            {
                if (!CompanyName_CACHED)
                {
                    // Falls back to string.Empty here. AccountManagerName below uses "" and the
                    // sales-process string uses null, so callers see different empty values per
                    // property.
                    _CompanyName = (Incident == null ? string.Empty : Incident.CompanyName);
                    CompanyName_CACHED = true;
                }
                return _CompanyName;
            }
        }

        private string _AccountManagerName;
        private bool AccountManagerName_CACHED;

        [XPropertyDependency("Incident", new string[] { "AccountManagerName" })]
        [GarroraReportOptions(true, false, "Account Manager")]
        [XGroupable]
        public string AccountManagerName
        {
            get
            {
                if (!AccountManagerName_CACHED)
                {
                    _AccountManagerName = (Incident == null ? "" : Incident.AccountManagerName);
                    AccountManagerName_CACHED = true;
                }
                return _AccountManagerName;
            }
        }

        /// <summary>
        /// Left-joined, so an item with no contact still loads. ContactName, ContactEmail and
        /// ContactTelephone then return empty strings.
        /// </summary>
        [XForeignKey("Contact", "ID", "ContactID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public XContact Contact { get; private set; }

        private string _ContactName;
        private bool ContactName_CACHED;

        [GarroraReportOptions(true, false, "Caller")]
        [XPropertyDependency("Contact", new string[] { "FullName" })]
        public string ContactName
        {
            get
            {
                if (!ContactName_CACHED)
                {
                    _ContactName = (Contact == null ? string.Empty : Contact.FullName);
                    ContactName_CACHED = true;
                }
                return _ContactName;
            }
        }

        private string _ContactEmail;
        private bool ContactEmail_CACHED;

        [GarroraReportOptions(true, false, "Contact Email")]
        [XPropertyDependency("Contact", new string[] { "Email" })]
        public string ContactEmail
        {
            get
            {
                if (!ContactEmail_CACHED)
                {
                    _ContactEmail = (Contact == null ? string.Empty : Contact.Email);
                    ContactEmail_CACHED = true;
                }

                return _ContactEmail;
            }
        }

        private string _ContactTelephone;
        private bool ContactTelephone_CACHED;

        [GarroraReportOptions(true, false, "Contact Tel No")]
        [XPropertyDependency("Contact", new string[] { "TelephoneNumber" })]
        public string ContactTelephone
        {
            get
            {
                if (!ContactTelephone_CACHED)
                {
                    _ContactTelephone = (Contact == null ? string.Empty : Contact.TelephoneNumber);
                    ContactTelephone_CACHED = true;
                }

                return _ContactTelephone;
            }
        }

        /// <summary>
        /// Looked up from TypeClassificationID by the precaching attribute. The same pattern fills
        /// the Source, Status and Campaign classifications below.
        /// </summary>
        [XPrecachedObjectProperty("TypeClassificationID", "")]
        public XClassification TypeClassification { get; private set; }

        private string _TypeClassificationString;
        private bool TypeClassificationString_CACHED;

        [GarroraReportOptions(true, false, "Type")]
        [XPropertyDependency("this", new string[] { "TypeClassificationID", "TypeClassification" })]
        [XGroupable]
        public string TypeClassificationString
        {
            get
            {
                if (!TypeClassificationString_CACHED)
                {
                    // An empty string is used when the classification lookup found nothing.
                    // Otherwise it is the classification's Description.
                    _TypeClassificationString = (TypeClassification == null ? "" : TypeClassification.Description);
                    TypeClassificationString_CACHED = true;
                }
                return _TypeClassificationString;
            }
        }

        [XPrecachedObjectProperty("SourceClassificationID", "")]
        public XClassification SourceClassification { get; private set; }

        private string _SourceClassificationString;
        private bool SourceClassificationString_CACHED;

        [GarroraReportOptions(true, false, "Source")]
        [XPropertyDependency("this", new string[] { "SourceClassificationID", "SourceClassification" })]
        [XGroupable]
        public string SourceClassificationString
        {
            get
            {
                if (!SourceClassificationString_CACHED)
                {
                    _SourceClassificationString = (SourceClassification == null ? "" : SourceClassification.Description);
                    SourceClassificationString_CACHED = true;
                }
                return _SourceClassificationString;
            }
        }

        [XPrecachedObjectProperty("StatusClassificationID", "")]
        public XClassification StatusClassification { get; private set; }

        private string _StatusClassificationString;
        private bool StatusClassificationString_CACHED;

        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", new string[] { "StatusClassificationID", "StatusClassification" })]
        [XGroupable]
        public string StatusClassificationString
        {
            get
            {
                if (!StatusClassificationString_CACHED)
                {
                    _StatusClassificationString = (StatusClassification == null ? "" : StatusClassification.Description);
                    StatusClassificationString_CACHED = true;
                }
                return _StatusClassificationString;
            }
        }

        [XPrecachedObjectProperty("CampaignClassificationID", "")]
        public XClassification CampaignClassification { get; private set; }

        private string _CampaignClassificationString;
        private bool CampaignClassificationString_CACHED;

        [GarroraReportOptions(true, false, "Campaign")]
        [XPropertyDependency("this", new string[] { "CampaignClassificationID", "CampaignClassification" })]
        [XGroupable]
        public string CampaignClassificationString
        {
            get
            {
                if (!CampaignClassificationString_CACHED)
                {
                    _CampaignClassificationString = (CampaignClassification == null ? "" : CampaignClassification.Description);
                    CampaignClassificationString_CACHED = true;
                }
                return _CampaignClassificationString;
            }
        }

        /// <summary>
        /// Reads archived contacts as well as active ones, so a sales person who has since been
        /// archived still shows by name.
        /// </summary>
        [XForeignKey("Contact", "ID", "ResponsibleContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XContact ResponsibleContact { get; private set; }

        private string _ResponsibleContactAsString;
        private bool ResponsibleContactAsString_CACHED;

        [XPropertyDependency("ResponsibleContact", new string[] { "FullName" })]
        [GarroraReportOptions(true, false, "Sales Person")]
        [XGroupable]
        public string ResponsibleContactAsString
        {
            get
            {
                if (!ResponsibleContactAsString_CACHED)
                {
                    _ResponsibleContactAsString = (ResponsibleContact != null ? ResponsibleContact.FullName : "");
                    ResponsibleContactAsString_CACHED = true;
                }

                return _ResponsibleContactAsString;
            }
        }

        /// <summary>
        /// Only Active action lists are joined. An item whose sales process is not active gets a
        /// null SalesProcess.
        /// </summary>
        [XForeignKey("ActionList", "ID", "SalesProcessID", eXReadOption.Active, eXJoinType.LEFT)]
        public XActionList SalesProcess { get; private set; }

        private string _SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_String;
        private bool SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_String_CACHED;

        [XPropertyDependency("SalesProcess", new string[] { "SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE" })]
        public string SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_String
        {
            get
            {
                if (!SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_String_CACHED)
                {
                    // Returns null rather than an empty string when SalesProcess is null.
                    _SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_String = (SalesProcess == null ? null : SalesProcess.SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE);
                    SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_String_CACHED = true;
                }
                return _SalesProcessStatusLastComplete_INEFFICIENTFROMTBASE_String;
            }
        }

        /// <summary>
        /// Stored status text read straight from the row. It is separate from the value derived
        /// from SalesProcess above.
        /// </summary>
        [XField("SalesProcessStatusStored")]
        [GarroraReportOptions(true, false, "Sales Process Status")]
        [XGroupable]
        public string SalesProcessStatus { get; private set; }

        [XField("SalesProcessStatusLastCompleteStored")]
        [GarroraReportOptions(true, false, "Sales Process Status (Last Complete)")]
        [XGroupable]
        public string SalesProcessStatusLastComplete { get; private set; }

        /// <summary>
        /// Recomputed on every read from DateTime.Now, so it is not cached like the other derived
        /// values. A null start gives a zero TimeSpan.
        /// </summary>
        [XPropertyDependency("this", new string[] { "SaleProcessStageDurationStored" })]
        public TimeSpan DurationAtCurrentSaleProcessStage
        {
            get
            {
                if (SaleProcessStageDurationStored != null)
                {
                    // If the stored time is later than now, the difference is negative, and its
                    // components carry a minus sign.
                    return DateTime.Now - SaleProcessStageDurationStored.Value;
                }

                return new TimeSpan();
            }
        }

        /// <summary>
        /// Shows days, hours and minutes and drops seconds. Hours are omitted when they are zero,
        /// and days are omitted when they are zero. For example, 1 day 0 hours 5 minutes gives "1d
        /// 5m", 2 hours 30 minutes gives "2h 30m", and zero gives "0m".
        /// </summary>
        [GarroraReportOptions(true, false, "Duration at Current Stage")]
        [XPropertyDependency("this", new string[] { "DurationAtCurrentSaleProcessStage" })]
        public string DurationAtCurrentSaleProcessStageFormatted
        {
            get
            {
                TimeSpan duration = DurationAtCurrentSaleProcessStage;

                string returnString = "";
                if (duration.Days == 0)
                {
                    if (duration.Hours == 0)
                    {
                        returnString = duration.Minutes.ToString() + "m";
                    }
                    else
                    {
                        returnString = duration.Hours.ToString() + "h " + duration.Minutes.ToString() + "m";
                    }
                }
                else
                {
                    if (duration.Hours == 0)
                    {
                        // With days present and zero hours, the hours part is left out, so 3 days
                        // 0 hours 0 minutes gives "3d 0m".
                        returnString = duration.Days.ToString() + "d " + duration.Minutes.ToString() + "m";
                    }
                    else
                    {
                        returnString = duration.Days.ToString() + "d " + duration.Hours.ToString() + "h " + duration.Minutes.ToString() + "m";
                    }
                }
                return returnString;
            }
        }

        /// <summary>
        /// Joins quotes on IncidentItemID with a literal Active = true test, so only active quotes
        /// land here. Quotes below has no such literal.
        /// </summary>
        [XForeignKey("Quote", "IncidentItemID|Active", "ID|#LITERAL_BOOL#{true}", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XQuote> ActiveQuotes { get; private set; }

        /// <summary>
        /// Both LOAD_ flags always return true. Their dependency attributes pull in the incident's
        /// company-wide active quote value and this item's ActiveQuoteValue.
        /// </summary>
        [XPropertyDependency("Incident", new string[] { "AllActiveCompanyQuoteValue" })]
        public bool LOAD_ALLCOMPANY_ACTIVE_QUOTES
        {
            get { return true; }
        }

        [XPropertyDependency("this", new string[] { "ActiveQuoteValue" })]
        public bool LOAD_ENQUIRY_ACTIVE_QUOTES
        {
            get { return true; }
        }

        private decimal? _EffectiveValue;
        private bool EffectiveValue_CACHED;

        /// <summary>
        /// Chooses the value source by EnquiryValuationMethod. ProductsInterestedIn uses
        /// ProductsInterestedInValue, AllCompanyActiveQuotes uses the incident's company-wide
        /// active quote value, and EnquiryLinkedActiveQuotes uses ActiveQuoteValue.
        /// </summary>
        [GarroraReportOptions(true, true, "Effective Value", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "EnquiryValuationMethod", "ProductsInterestedInValue" })]
        [XAggregateFuntion(new PropertyContainer.eAggregateFunctionType[] { PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM, PropertyContainer.eAggregateFunctionType.AVG })]
        public decimal? EffectiveValue
        {
            get
            {
                if (!EffectiveValue_CACHED)
                {
                    // Any other valuation method leaves the result null, and that null is cached
                    // too.
                    _EffectiveValue = null;

                    if (this.EnquiryValuationMethod == TIncidentItem.eEnquiryValuationMethod.ProductsInterestedIn)
                    {
                        _EffectiveValue = ProductsInterestedInValue;
                    }
                    else if (this.EnquiryValuationMethod == TIncidentItem.eEnquiryValuationMethod.AllCompanyActiveQuotes)
                    {
                        // With no incident loaded, the company-wide method yields null rather than
                        // zero.
                        if (Incident != null)
                        {
                            _EffectiveValue = Incident.AllActiveCompanyQuoteValue;
                        }
                    }
                    else if (this.EnquiryValuationMethod == TIncidentItem.eEnquiryValuationMethod.EnquiryLinkedActiveQuotes)
                    {
                        _EffectiveValue = ActiveQuoteValue;
                    }

                    EffectiveValue_CACHED = true;
                }

                return _EffectiveValue;
            }
        }

        /// <summary>
        /// Sums TotalNativeCurrency over ActiveQuotes. It stays null when the list is null or
        /// empty, so "no quotes" is distinguishable from a zero total.
        /// </summary>
        private decimal? _ActiveQuoteValue;
        private bool ActiveQuoteValue_CACHED;

        [XPropertyDependency("ActiveQuotes", new string[] { "TotalNativeCurrency" })]
        public decimal? ActiveQuoteValue
        {
            get
            {
                if (!ActiveQuoteValue_CACHED)
                {
                    _ActiveQuoteValue = null;
                    if (ActiveQuotes != null)
                    {
                        foreach (XQuote quote in ActiveQuotes)
                        {
                            // The first quote seeds the sum and later quotes add to it; for
                            // example quotes of 100 and 250 give 350.
                            if (_ActiveQuoteValue != null)
                            {
                                _ActiveQuoteValue += quote.TotalNativeCurrency;
                            }
                            else
                            {
                                _ActiveQuoteValue = quote.TotalNativeCurrency;
                            }
                        }
                    }
                    ActiveQuoteValue_CACHED = true;
                }

                return _ActiveQuoteValue;
            }
        }

        private string _LocationAddressString;
        private bool LocationAddressString_CACHED;

        [GarroraReportOptions(true, true, "Address (location)")]
        [XPropertyDependency("LocationAddress", new string[] { "AddressOneLine" })]
        public string LocationAddressString
        {
            get
            {
                if (!LocationAddressString_CACHED)
                {
                    // Single-line address text, or string.Empty when no location address was
                    // joined.
                    _LocationAddressString = (LocationAddress == null ? string.Empty : LocationAddress.AddressOneLine);
                    LocationAddressString_CACHED = true;
                }
                return _LocationAddressString;
            }
        }

        /// <summary>
        /// Includes archived addresses, so an item keeps showing its location after the address is
        /// archived.
        /// </summary>
        [XForeignKey("Address", "ID", "LocationAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XAddress LocationAddress { get; private set; }

        /// <summary>
        /// Joined on the AddedUserID column, including archived users, so CreatedBy still names a
        /// creator whose account was archived.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XUser CreatedByUser { get; private set; }

        private string _CreatedBy;
        private bool CreatedBy_CACHED;

        [GarroraReportOptions(true, true, "Created By")]
        [XPropertyDependency("CreatedByUser", new string[] { "DisplayName" })]
        [XGroupable]
        public string CreatedBy
        {
            get
            {
                if (!CreatedBy_CACHED)
                {
                    _CreatedBy = (CreatedByUser == null ? string.Empty : CreatedByUser.DisplayName);
                    CreatedBy_CACHED = true;
                }
                return _CreatedBy;
            }
        }

        private bool _IsPrinted;
        private bool IsPrinted_CACHED;

        /// <summary>
        /// True when at least one print record has type Printed. A null PrintRecords list leaves
        /// the default false.
        /// </summary>
        [GarroraReportOptions(true, false, "Printed")]
        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        public bool IsPrinted
        {
            get
            {
                if (!IsPrinted_CACHED)
                {
                    if (this.PrintRecords != null)
                    {
                        // Only Printed counts here. An emailed PDF record sets IsEmailed instead.
                        _IsPrinted = (this.PrintRecords.Find(o => (o.PrintRecordType == TPrintRecordType.Printed)) != null);
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        private bool _IsEmailed;
        private bool IsEmailed_CACHED;

        /// <summary>
        /// True only when some print record has type PdfAndEmailed. As with IsPrinted, a null list
        /// leaves it false.
        /// </summary>
        [GarroraReportOptions(true, false, "Emailed")]
        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        public bool IsEmailed
        {
            get
            {
                if (!IsEmailed_CACHED)
                {
                    if (this.PrintRecords != null)
                    {
                        _IsEmailed = (this.PrintRecords.Find(o => (o.PrintRecordType == TPrintRecordType.PdfAndEmailed)) != null);
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        /// <summary>
        /// Joined the same way as Notes_FORPRELOAD, by this item's ID plus the literal IncidentItem
        /// table name.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[IncidentItem]", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XPrintRecord> PrintRecords { get; private set; }

        /// <summary>
        /// All Active-read quotes for this item, without the Active = true literal used by
        /// ActiveQuotes. QuoteTotalNativeCurrency sums this wider list.
        /// </summary>
        [XForeignKey("Quote", "IncidentItemID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XQuote> Quotes { get; private set; }
        private decimal? _QuoteTotalNativeCurrency;
        private bool QuoteTotalNativeCurrency_CACHED;

        /// <summary>
        /// Converts each quote total into DefaultCurrency and sums the results. It returns null
        /// when Quotes is null or empty, and it is cached after the first read.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Quote Value", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency" })]
        [XPropertyDependency("Quotes", new string[] { "Total", "CurrencyID", "ExchangeRate", "ID" })]
        public decimal? QuoteTotalNativeCurrency
        {
            get
            {
                if (!QuoteTotalNativeCurrency_CACHED)
                {
                    decimal? val = null;
                    if (Quotes != null)
                    {
                        foreach (XQuote quote in Quotes)
                        {
                            decimal q = 0;
                            // Converts only when the quote has a positive CurrencyID and a default
                            // currency was loaded. Otherwise the quote's Total is added
                            // unconverted, even if it is in another currency.
                            if (quote.CurrencyID > 0 && DefaultCurrency != null)
                            {
                                q = Utils.ConvertBetweenExchangeRates(quote.Total, quote.CurrencyID, quote.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                            }
                            else
                            {
                                q = quote.Total;
                            }

                            // Like ActiveQuoteValue, the first quote seeds the total from null and
                            // later quotes add to it.
                            if (val != null)
                            {
                                val += q;
                            }
                            else
                            {
                                val = q;
                            }
                        }
                    }
                    _QuoteTotalNativeCurrency = val;
                    QuoteTotalNativeCurrency_CACHED = true;
                }
                return _QuoteTotalNativeCurrency;
            }
        }

        //EXTENDED CACHING
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

    }
}
