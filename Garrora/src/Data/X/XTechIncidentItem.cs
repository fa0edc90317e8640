/*
 * Maps one incident item row for searching, reporting and printing. LoadDataSpecific copies the
 * item's own columns. BuildResultSpecific reads the related incident, both contacts, the creating
 * user, the notes and the print records, while attributes declare the classification objects and a
 * default currency as precached. Many display properties are lazy wrappers: each reads a related
 * object once, stores the result in a private field and sets a paired _CACHED flag, falling back
 * to null, an empty string or false when the object is missing. No flag is cleared in this class,
 * so the first read fixes each value, and derived properties should be read only after loading has
 * finished.
 */
namespace Garrora.Data.X
{
    using System;
    using System.Collections.Generic;
    using System.Data.Common;
    using Garrora.Data.X.Attributes;
    using Garrora.Data.X.Interfaces;
    using Garrora.Interfaces;
    using Garrora.ReportClasses;
    using Garrora.Search;
using static Garrora.Printing.PrintEngine;

    public class XTechIncidentItem : XBase, IPrintable, IXProactiveCleardown, IXPreloadNotes
    {


        /// <summary>
        /// Returns a new TTechIncidentItemSearch on every call.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TTechIncidentItemSearch();
        }

        /// <summary>
        /// Forwards to the generic report runner with XTechIncidentItem as the row type.
        /// </summary>
        public override System.Collections.IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XTechIncidentItem>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Returns the same TIncidentItem type that GetDatabaseTableName uses to look up the table
        /// name.
        /// </summary>
        public override Type GetTBaseType()
        {
            return typeof(TIncidentItem);
        }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description_PlainText")]
        public string Description_PlainText { get; private set; }

        #region NOTES

        /// <summary>
        /// Backed by _Notes and not read in BuildResultSpecific. It is declared as a precached list
        /// keyed by ID and the [IncidentItem] string, and it is the list that Notes_PlainText
        /// formats.
        /// </summary>
        [XPrecachedListProperty("ID", "[IncidentItem]")]
        public List<XNote> Notes { get { return this._Notes; } private set { this._Notes = value; } }

        /// <summary>
        /// This is the note list that BuildResultSpecific reads. It is keyed on the note's
        /// ForeignID and ForeignTable against this row's ID and the literal [IncidentItem], with
        /// the Active read option.
        /// </summary>
        [XExcludeFromCleardown]
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[IncidentItem]", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// The getter is a constant false. Only its attribute has content, listing ForeignID,
        /// Notes_PlainText, PropertyName, DateAdded, CreatedByUserName and NoteType of
        /// Notes_FORPRELOAD as dependencies.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName", "NoteType")]
        public bool Notes_FORPRELOAD_Thing
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Passed by ref to BuildNote, so that call can read and change this item's flag directly.
        /// </summary>
        private bool Notes_Sorted = false;

        private List<XNote> _Notes = null;

        private string _Notes_PlainText = null;

        private bool Notes_PlainText_CACHED = false;

        [GarroraReportOptions(true, false, "Work Done/Resolution")]
        [XPropertyDependency("this", "Notes")]
        public string Notes_PlainText
        {
            get
            {
                // Built once from Notes with the TechWorkDoneResolution argument and then kept. If
                // Notes is still null on the first read, whatever BuildNote returns for it is what
                // stays.
                if (this.Notes_PlainText_CACHED == false)
                {
                    this._Notes_PlainText = BuildNote(this.Notes, false, "TechWorkDoneResolution", ref this.Notes_Sorted);
                    this.Notes_PlainText_CACHED = true;
                }

                return this._Notes_PlainText;
            }
        }

        #endregion

        [GarroraReportOptions(true, false, "Outgoing")]
        [XField("Outgoing")]
        [XGroupable]
        public bool Outgoing { get; private set; }

        [XField("IncidentItemNumber")]
        [GarroraReportOptions(true, true, "Incident No")]
        public int IncidentItemNumber { get; private set; }

        [XField("Title")]
        [GarroraReportOptions(true, true, "Title")]
        public string Title { get; private set; }

        #region EMAIL AND CONTACT

        [XField("TelephoneNumber")]
        [XGroupable]
        [GarroraReportOptions(true, false, "Telephone")]
        public string TelephoneNumber { get; private set; }

        [XField("EmailAddress")]
        [GarroraReportOptions(true, false, "Email")]
        public string EmailAddress { get; private set; }

        #endregion

        #region STATUS FIELDS

        [GarroraReportOptions(true, true, "Open")]
        [XField("Open")]
        [XGroupable]
        public bool Open { get; private set; }


        /// <summary>
        /// Column DateCreated fills the CreatedDate property.
        /// </summary>
        [GarroraReportOptions(true, false, "Date Created", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("DateCreated")]
        [XGroupable]
        public DateTime CreatedDate { get; private set; }

        [GarroraReportOptions(true, false, "Closed Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("ClosedDate")]
        [XGroupable]
        public DateTime ClosedDate { get; private set; }


        /// <summary>
        /// TypeClassificationID and the other classification IDs below are filled by
        /// LoadDataSpecific and are named as the keys of the precached classification objects.
        /// </summary>
        [XField("TypeClassificationID")]
        public int TypeClassificationID { get; private set; }


        [XField("StatusClassificationID")]
        public int StatusClassificationID { get; private set; }


        [XField("SourceClassificationID")]
        public int SourceClassificationID { get; private set; }

        /// <summary>
        /// The property is GroupAssignmentClassificationID but the XField column is
        /// GroupAssignment, and LoadDataSpecific switches on the column name.
        /// </summary>
        [XField("GroupAssignment")]
        public int GroupAssignmentClassificationID { get; private set; }

   
        /// <summary>
        /// Column TechFaultCode fills TechFaultCodeID, the key named by
        /// TechFaultCodeClassification.
        /// </summary>
        [XField("TechFaultCode")]
        public int TechFaultCodeID { get; private set; }

        [GarroraReportOptions(true, false, "Target Closed Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("TargetClosedDate")]
        public DateTime? TargetClosedDate { get; private set; }

        [GarroraReportOptions(true, false, "Priority")]
        [XField("Priority")]
        public string Priority { get; private set; }

        /// <summary>
        /// Computed from Open on every read and never cached, so it always agrees with Open: an
        /// item with Open true reports Closed false.
        /// </summary>
        [GarroraReportOptions(true, false, "Closed")]
        [XPropertyDependency("this", "Open")]
        [XGroupable]
        public bool Closed => !this.Open;

        #endregion

        /// <summary>
        /// The only foreign key in this class declared with an INNER join type; every other key
        /// here is LEFT. Incident feeds IncidentNumber, CompanyClassificationContainer, CompanyName
        /// and AccountManagerName.
        /// </summary>
        [XForeignKey("Incident", "ID", "IncidentID", eXReadOption.NONE_UseWithCare, eXJoinType.INNER)]
        public XTechIncident Incident { get; private set; }

        /// <summary>
        /// Joins the two numbers with a slash and is recomputed on each read. IncidentNumber 1234
        /// and IncidentItemNumber 5 give "1234/5". When no Incident was loaded, IncidentNumber is
        /// null and its ToString is empty, giving "/5".
        /// </summary>
        [GarroraReportOptions(true, true, "Incident Reference")]
        [XPropertyDependency("this", "IncidentItemNumber", "IncidentNumber")]
        public string IncidentReference
        {
            get
            {
                return this.IncidentNumber.ToString() + "/" + this.IncidentItemNumber.ToString();
            }
        }

        /// <summary>
        /// A separate flag is needed because null is a valid cached result; without it, a missing
        /// Incident would be looked up again on every read.
        /// </summary>
        private int? _IncidentNumber = null;

        private bool IncidentNumber_CACHED = false;

        [XPropertyDependency("Incident", "IncidentNumber")]
        public int? IncidentNumber
        {
            get
            {
                if (this.IncidentNumber_CACHED == false)
                {
                    // Null rather than zero when Incident is missing, which is what leaves the
                    // left side of IncidentReference empty.
                    this._IncidentNumber = (this.Incident != null) ? new int?(this.Incident.IncidentNumber) : null;
                    this.IncidentNumber_CACHED = true;
                }

                return this._IncidentNumber;
            }
        }

        /// <summary>
        /// Same cache-plus-flag pattern, so a null container is stored and not recomputed.
        /// </summary>
        private TClassificationContainer _CompanyClassificationContainer = null;

        private bool CompanyClassificationContainer_CACHED = false;

        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Incident", "CompanyClassificationContainer")]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                if (this.CompanyClassificationContainer_CACHED == false)
                {
                    // Copies the incident's container reference once. XTechIncident's own getter
                    // reads through Company each time, but this copy stays fixed after the first
                    // read.
                    this._CompanyClassificationContainer = (this.Incident != null) ? this.Incident.CompanyClassificationContainer : null;
                    this.CompanyClassificationContainer_CACHED = true;
                }

                return this._CompanyClassificationContainer;
            }
        }

        private string _CompanyName = null;

        private bool CompanyName_CACHED = false;

        [GarroraReportOptions(true, true, "Company")]
        [XPropertyDependency("Incident", "CompanyName")]
        [XGroupable]
        public string CompanyName
        {
            get
            {
                if (this.CompanyName_CACHED == false)
                {
                    // Falls back to string.Empty here, and XTechIncident also returns string.Empty
                    // when its Company is missing, so a missing incident and a missing company
                    // both read as an empty name.
                    this._CompanyName = (this.Incident != null) ? this.Incident.CompanyName : string.Empty;
                    this.CompanyName_CACHED = true;
                }

                return this._CompanyName;
            }
        }

        private string _AccountManagerName = null;

        private bool AccountManagerName_CACHED = false;

        [GarroraReportOptions(true, false, "Account Manager")]
        [XPropertyDependency("Incident", "AccountManagerName")]
        [XGroupable]
        public string AccountManagerName
        {
            get
            {
                if (this.AccountManagerName_CACHED == false)
                {
                    // "" equals string.Empty, so a missing incident and a missing company both
                    // give an empty account manager name.
                    this._AccountManagerName = (this.Incident != null) ? this.Incident.AccountManagerName : "";
                    this.AccountManagerName_CACHED = true;
                }

                return this._AccountManagerName;
            }
        }

        /// <summary>
        /// Contact (key ContactID) and ResponsibleContact (key ResponsibleContactID) are both
        /// XContact but are read separately and with different read options: NONE_UseWithCare here
        /// and ActiveAndArchived for ResponsibleContact.
        /// </summary>
        [XForeignKey("Contact", "ID", "ContactID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public XContact Contact { get; private set; }

        private string _ContactName = null;

        private bool ContactName_CACHED = false;

        [GarroraReportOptions(true, false, "Caller")]
        [XGroupable]
        [XPropertyDependency("Contact", "FullName")]        
        public string ContactName
        {
            get
            {
                if (this.ContactName_CACHED == false)
                {
                    this._ContactName = (this.Contact != null) ? this.Contact.FullName : string.Empty;
                    this.ContactName_CACHED = true;
                }

                return this._ContactName;
            }
        }

        private string _ContactTelephone = null;

        private bool ContactTelephone_CACHED = false;

        /// <summary>
        /// Taken from the linked Contact, and distinct from the item's own TelephoneNumber column.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Contact Tel No")]
        [XPropertyDependency("Contact", "TelephoneNumber")]
        public string ContactTelephone
        {
            get
            {
                if (this.ContactTelephone_CACHED == false)
                {
                    this._ContactTelephone = (this.Contact != null) ? this.Contact.TelephoneNumber : string.Empty;
                    this.ContactTelephone_CACHED = true;
                }

                return this._ContactTelephone;
            }
        }

        /// <summary>
        /// These five classification objects are declared as precached against the matching ID
        /// properties and are set neither in BuildResultSpecific nor in LoadDataSpecific. Each
        /// ...ClassificationString getter below reads one of them.
        /// </summary>
        [XPrecachedObjectProperty("TypeClassificationID", "")]
        public XClassification TypeClassification { get; private set; }

        [XPrecachedObjectProperty("TechFaultCodeID", "")]
        public XClassification TechFaultCodeClassification { get; private set; }

        [XPrecachedObjectProperty("StatusClassificationID", "")]
        public XClassification StatusClassification { get; private set; }

        [XPrecachedObjectProperty("SourceClassificationID", "")]
        public XClassification SourceClassification { get; private set; }

        [XPrecachedObjectProperty("GroupAssignmentClassificationID", "")]
        public XClassification GroupAssignmentClassification { get; private set; }

        private string _TypeClassificationString = null;

        private bool TypeClassificationString_CACHED = false;

        [XGroupable]
        [GarroraReportOptions(true, true, "Category")]
        [XPropertyDependency("this", "TypeClassificationID", "TypeClassification")]
        public string TypeClassificationString
        {
            get
            {
                // The fault code, status, source and group assignment strings below follow the
                // same pattern: the classification's Description, or "" when the object is null,
                // fixed after the first read.
                if (this.TypeClassificationString_CACHED == false)
                {
                    this._TypeClassificationString = (this.TypeClassification != null) ? this.TypeClassification.Description : "";
                    this.TypeClassificationString_CACHED = true;
                }

                return this._TypeClassificationString;
            }
        }

        private string _FaultCodeClassificationString = null;

        private bool FaultCodeClassificationString_CACHED = false;

        [XGroupable]
        [GarroraReportOptions(true, true, "Fault Code")]
        [XPropertyDependency("this", "TechFaultCodeID", "TechFaultCodeClassification")]
        public string FaultCodeClassificationString
        {
            get
            {
                if (this.FaultCodeClassificationString_CACHED == false)
                {
                    this._FaultCodeClassificationString = (this.TechFaultCodeClassification != null) ? this.TechFaultCodeClassification.Description : "";
                    this.FaultCodeClassificationString_CACHED = true;
                }

                return this._FaultCodeClassificationString;
            }
        }

        private string _StatusClassificationString = null;

        private bool StatusClassificationString_CACHED = false;

        [XGroupable]
        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", "StatusClassificationID", "StatusClassification")]
        public string StatusClassificationString
        {
            get
            {
                if (this.StatusClassificationString_CACHED == false)
                {
                    this._StatusClassificationString = (this.StatusClassification != null) ? this.StatusClassification.Description : "";
                    this.StatusClassificationString_CACHED = true;
                }

                return this._StatusClassificationString;
            }
        }

        private string _SourceClassificationString = null;

        private bool SourceClassificationString_CACHED = false;

        [XGroupable]
        [GarroraReportOptions(true, false, "Fault Responsibility")]
        [XPropertyDependency("this", "SourceClassificationID", "SourceClassification")]
        public string SourceClassificationString
        {
            get
            {
                if (this.SourceClassificationString_CACHED == false)
                {
                    this._SourceClassificationString = (this.SourceClassification != null) ? this.SourceClassification.Description : "";
                    this.SourceClassificationString_CACHED = true;
                }

                return this._SourceClassificationString;
            }
        }

        private string _GroupAssignmentClassificationString = null;
        private bool GroupAssignmentClassificationString_CACHED = false;

        [XGroupable]
        [GarroraReportOptions(true, false, "Group Assignment")]
        [XPropertyDependency("this", "GroupAssignmentClassificationID", "GroupAssignmentClassification")]
        public string GroupAssignmentClassificationString
        {
            get
            {
                if (this.GroupAssignmentClassificationString_CACHED == false)
                {
                    this._GroupAssignmentClassificationString = this.GroupAssignmentClassification != null ? this.GroupAssignmentClassification.Description : "";
                    this.GroupAssignmentClassificationString_CACHED = true;
                }

                return this._GroupAssignmentClassificationString;
            }
        }


        /// <summary>
        /// Keyed on AddedUserID with ActiveAndArchived. It feeds CreatedBy, which is string.Empty
        /// when no user was loaded.
        /// </summary>
        [XForeignKey("User","ID","AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XUser CreatedByUser { get; private set; }

        private string _CreatedBy = null;

        private bool CreatedBy_CACHED = false;

        [GarroraReportOptions(true, true, "Created By")]
        [XPropertyDependency("CreatedByUser", "DisplayName")]
        [XGroupable]
        public string CreatedBy
        {
            get
            {
                if (this.CreatedBy_CACHED == false)
                {
                    this._CreatedBy = this.CreatedByUser != null ? this.CreatedByUser.DisplayName : string.Empty;
                    this.CreatedBy_CACHED = true;
                }

                return this._CreatedBy;
            }
        }

        /// <summary>
        /// Each result has its own flag. When PrintRecords is null the value stays false but the
        /// flag is still set, so records loaded later would not change it.
        /// </summary>
        private bool _IsPrinted                 = false;
        private bool IsPrinted_CACHED           = false;
        private bool _IsEmailed                 = false;
        private bool IsEmailed_CACHED           = false;

        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Printed")]
        public bool IsPrinted
        {
            get
            {
                if (this.IsPrinted_CACHED == false)
                {
                    if (this.PrintRecords != null)
                    {
                        // True when any record has type Printed, because Find returns null when
                        // none matches. A list holding only PdfAndEmailed records gives IsPrinted
                        // false and IsEmailed true.
                        this._IsPrinted = (this.PrintRecords.Find(x => x.PrintRecordType == TPrintRecordType.Printed) != null);
                    }
                    
                    this.IsPrinted_CACHED = true;
                }

                return this._IsPrinted;
            }
        }

        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Emailed")]
        public bool IsEmailed
        {
            get
            {
                if (this.IsEmailed_CACHED == false)
                {
                    if (this.PrintRecords != null)
                    {
                        this._IsEmailed = (this.PrintRecords.Find(x => x.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null);
                    }

                    this.IsEmailed_CACHED = true;
                }

                return this._IsEmailed;
            }
        }

        /// <summary>
        /// Keyed on ForeignID and ForeignTable against this row's ID and the literal
        /// [IncidentItem], with the Active read option. Both IsPrinted and IsEmailed scan this
        /// list.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[IncidentItem]", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XPrintRecord> PrintRecords { get; private set; }


        private string _ResponsibleContactAsString = null;

        private bool ResponsibleContactAsString_CACHED = false;

        /// <summary>
        /// Shows ResponsibleContact.FullName, or "" when none was loaded. The separate Contact
        /// property feeds ContactName instead.
        /// </summary>
        [XPropertyDependency("ResponsibleContact", "FullName")]
        [GarroraReportOptions(true, false, "Assigned To")]
        [XGroupable]
        public string ResponsibleContactAsString
        {
            get
            {
                if (this.ResponsibleContactAsString_CACHED == false)
                {
                    this._ResponsibleContactAsString = this.ResponsibleContact != null ? this.ResponsibleContact.FullName : "";
                    this.ResponsibleContactAsString_CACHED = true;
                }

                return this._ResponsibleContactAsString;
            }
        }

        [XForeignKey("Contact", "ID", "ResponsibleContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XContact ResponsibleContact { get; private set; }

        /// <summary>
        /// Not set in BuildResultSpecific or LoadDataSpecific; declared only through its special
        /// precached attribute.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Reads six related values, Incident, Contact, CreatedByUser, Notes_FORPRELOAD,
            // PrintRecords and ResponsibleContact, each with false as the last argument. Each
            // string repeats a property name declared above. Notes and the classification objects
            // are not read here.
            this.ReadSingleton<XTechIncidentItem, XTechIncident>(path, stuff, "Incident", false);
            this.ReadSingleton<XTechIncidentItem, XContact>(path, stuff, "Contact", false);            
            this.ReadSingleton<XTechIncidentItem, XUser>(path, stuff, "CreatedByUser", false);

            this.ReadList<XTechIncidentItem, XNote>(path, stuff, "Notes_FORPRELOAD", false);

            this.ReadList<XTechIncidentItem, XPrintRecord>(path, stuff, "PrintRecords", false);

            this.ReadSingleton<XTechIncidentItem, XContact>(path, stuff, "ResponsibleContact", false);
        } 

        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TIncidentItem)].DatabaseTable;
            }
        }
        
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Switches on column names, which differ from property names for TechFaultCode,
            // GroupAssignment and DateCreated, and ignores any name without a case. Closed and
            // IncidentReference are computed from Open and IncidentItemNumber as filled here.
            foreach (var fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "IncidentItemNumber":
                        this.IncidentItemNumber = XAssignValue(this.IncidentItemNumber, dr[fi.Ordinal]);
                        break;
                    case "Title":
                        this.Title = XAssignValue(this.Title, dr[fi.Ordinal]);
                        break;
                    case "StatusClassificationID":
                        this.StatusClassificationID = XAssignValue(this.StatusClassificationID, dr[fi.Ordinal]);
                        break;
                    case "TypeClassificationID":
                        this.TypeClassificationID = XAssignValue(this.TypeClassificationID, dr[fi.Ordinal]);
                        break;
                    case "TechFaultCode":
                        TechFaultCodeID = XAssignValue(TechFaultCodeID, dr[fi.Ordinal]);
                        break;
                    case "SourceClassificationID":
                        this.SourceClassificationID = XAssignValue(this.SourceClassificationID, dr[fi.Ordinal]);
                        break;
                    case "GroupAssignment":
                        this.GroupAssignmentClassificationID = XAssignValue(this.GroupAssignmentClassificationID, dr[fi.Ordinal]);
                        break;
                    case "DateCreated":
                        this.CreatedDate = XAssignValue(this.CreatedDate, dr[fi.Ordinal]);
                        break;
                    case "Open":
                        this.Open = XAssignValue(this.Open, dr[fi.Ordinal]);
                        break;
                    case "ClosedDate":
                        this.ClosedDate = XAssignValue(this.ClosedDate, dr[fi.Ordinal]);
                        break;
                    case "TargetClosedDate":
                        this.TargetClosedDate = XAssignValue(this.TargetClosedDate, dr[fi.Ordinal]);
                        break;
                    case "Priority":
                        this.Priority = XAssignValue(this.Priority, dr[fi.Ordinal]);
                        break;
                    case "TelephoneNumber":
                        this.TelephoneNumber = XAssignValue(this.TelephoneNumber, dr[fi.Ordinal]);
                        break;
                    case "EmailAddress":
                        this.EmailAddress = XAssignValue(this.EmailAddress, dr[fi.Ordinal]);
                        break;
                    case "Description_PlainText":
                        this.Description_PlainText = XAssignValue(this.Description_PlainText, dr[fi.Ordinal]);
                        break;
                    case "Outgoing":
                        this.Outgoing = XAssignValue(this.Outgoing, dr[fi.Ordinal]);
                        break;
                }
            }
        }
    }
}
