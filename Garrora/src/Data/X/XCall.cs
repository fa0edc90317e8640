/*
 * Turns one call row into a read-only report object, together with its company, contact, assigned
 * contact, creating user and notes. Attributes on each property tell the shared base how to obtain
 * it. XField marks own columns, XForeignKey marks joined objects, XPropertyDependency marks values
 * derived from other properties, and GarroraReportOptions and XGroupable mark how reports show and
 * group them. LoadDataSpecific copies the own columns from a data reader by field name.
 * BuildResultSpecific passes the joined property names to the base's ReadSingleton and ReadList,
 * and the derived getters then only read what those steps have set.
 * BuildDateRangeSearchCriteriaGroup builds search criteria that select calls by date.
 */
using Garrora.ReportClasses;
using Garrora.Search;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Drawing;

namespace Garrora.Data.X
{
    public class XCall : XBase, IXPreloadNotes
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                // The table name comes from the metadata registered for TCall, so this class and
                // TCall read and write the same table.
                return TConst.ObjectMetadata[typeof(TCall)].DatabaseTable;
            }
        }

        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            // Forwards every argument unchanged to the generic XBase.RunReport, with XCall as the
            // type argument.
            return XBase.RunReport<XCall>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        public override TSearch GetSearchObject()
        {
            return new TCallSearch();
        }

        #region Database Fields
        [XField("CompanyID")]
        public int CompanyID { get; private set; }
        #endregion Database Fields
        #region Database Tables
        /// <summary>
        /// A LEFT join lets a call with no matching company still load, with Company left null,
        /// which is why every company-based getter below checks for null first.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany Company { get; private set; }
        #endregion Database Tables
        #region Dependent Fields
        [GarroraReportOptions(true, true, "Company Name")]
        [XGroupable()]
        [XPropertyDependency("Company", new string[] { "DisplayName" })]
        public string CompanyName
        {
            get
            {
                // With no company the name is an empty string rather than null, so callers can
                // display or group it without a null check.
                if (this.Company != null)
                {
                    return this.Company.DisplayName;
                }
                return "";
            }
        }

        #endregion Dependent Fields
        #region Database Fields
        [XField("Complete")]
        [XGroupable()]
        [GarroraReportOptions(true, false, "Complete")]
        public bool Complete { get; private set; }

        [XField("InternalCallType")]
        [XGroupable()]
        [GarroraReportOptions(true, false, "Call Type")]
        public TCall.eCallType InternalCallType { get; private set; }


        [GarroraReportOptions(true, false, "Call Date and Time")]
        [XField("CallDateAndTime")]
        [XGroupable()]
        public DateTime CallDateAndTime { get; private set; }

        #endregion Database Fields
        #region Dependent Fields
        [XPropertyDependency("Company", new string[] { "StatusClassification" })]
        public Color CompanyStatusClassificationColour
        {
            get
            {
                // Both the company and its status classification can be missing, so both are
                // checked before reading Colour.
                if (this.Company != null && this.Company.StatusClassification != null)
                {
                    // The stored int is read by Color.FromArgb as a packed 32-bit ARGB value, with
                    // alpha in the high byte.
                    return System.Drawing.Color.FromArgb(this.Company.StatusClassification.Colour);
                }
                // With no company or no status classification, the colour falls back to white.
                return System.Drawing.Color.White;
            }
        }

        [XPropertyDependency("Company", new string[] { "StatusClassification" })]
        public XClassification CompanyStatusClassification
        {
            get
            {
                // Unlike the string properties, this returns null when there is no company, so
                // callers must handle null themselves.
                if (this.Company != null)
                {
                    return this.Company.StatusClassification;
                }
                return null;
            }
        }


        [XGroupable()]
        [GarroraReportOptions(true, false, "Company Status")]
        [XPropertyDependency("Company", new string[] { "StatusClassification" })]
        public string CompanyStatusClassificationDescription
        {
            get
            {
                if (this.Company != null && this.Company.StatusClassification != null)
                {
                    return this.Company.StatusClassification.Description;
                }
                return "";
            }
        }
        #endregion Dependent Fields
        #region Database Fields
        [XField("ContactID")]
        public int ContactID { get; private set; }
        #endregion Database Fields
        #region Database Tables
        /// <summary>
        /// Contact and AssignedContact both join the Contact table, through different columns
        /// (ContactID and AssignedContactID), so they are two independent objects.
        /// </summary>
        [XForeignKey("Contact", "ID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact Contact { get; private set; }
        /// <summary>
        /// AssignedContactID has no XField property or case in LoadDataSpecific, so only the joined
        /// object carries this link.
        /// </summary>
        [XForeignKey("Contact", "ID", "AssignedContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact AssignedContact { get; private set; }
        #endregion Database Tables
        #region Dependent Fields
        [XGroupable()]
        [GarroraReportOptions(true, false, "Assigned Contact")]
        [XPropertyDependency("AssignedContact", new string[] { "FullName" })]
        public string AssignedContactName
        {
            get
            {
                if (this.AssignedContact != null)
                {
                    return this.AssignedContact.FullName;
                }
                return "";
            }
        }

        [XGroupable()]
        [GarroraReportOptions(true, false, "Contact")]
        [XPropertyDependency("Contact", new string[] { "FullName" })]
        public string ContactName
        {
            get
            {
                if (this.Contact != null)
                {
                    return this.Contact.FullName;
                }
                return "";
            }
        }


        [GarroraReportOptions(true, false, "Contact Telephone")]
        [XPropertyDependency("Contact", new string[] { "TelephoneNumber" })]
        public string ContactTelephone
        {
            get
            {
                if (this.Contact != null)
                {
                    return this.Contact.TelephoneNumber;
                }
                return "";
            }
        }


        [XGroupable()]
        [XPropertyDependency("this", new string[] { "TypeClassification", "TypeClassificationID" })]
        [GarroraReportOptions(true, false, "Communication Type")]
        public string CommunicationType
        {
            get
            {
                // TypeClassification is resolved from TypeClassificationID by precaching rather
                // than by a join, so both are listed as dependencies of this getter.
                if (this.TypeClassification != null)
                {
                    return this.TypeClassification.Description;
                }
                return "";
            }
        }
        #endregion Dependent Fields
        #region Database Fields
        [XField("PrintTemplateTitle")]
        [XGroupable()]
        [GarroraReportOptions(true, false, "Print Template Title")]
        public string PrintTemplateTitle { get; private set; }

        [XField("CommunicationTemplateTitle")]
        [XGroupable()]
        [GarroraReportOptions(true, false, "Comms Template Title")]
        public string CommunicationTemplateTitle { get; private set; }

        #endregion Database Fields
        #region Database Tables
        /// <summary>
        /// This object is filled by the precache keyed on TypeClassificationID, which is why it is
        /// absent from BuildResultSpecific.
        /// </summary>
        [XPrecachedObjectProperty("TypeClassificationID", "")]
        public XClassification TypeClassification { get; private set; }
        #endregion Database Tables
        #region Database Fields
        [XField("TypeClassificationID")]
        public int TypeClassificationID { get; private set; }

        [XField("Outgoing")]
        [XGroupable()]
        [GarroraReportOptions(true, false, "Outgoing")]
        public bool Outgoing { get; private set; }
        #endregion Database Fields
        #region Dependent Fields
        [XGroupable()]
        [GarroraReportOptions(true, false, "Incoming")]
        public bool Incoming
        {
            get
            {
                // Always the negation of Outgoing, so a call is never both incoming and outgoing.
                return (Outgoing == false);
            }
        }

        #endregion Dependent Fields
        #region Database Tables
        /// <summary>
        /// The creating user joins the User table through AddedUserID, a column that this class
        /// does not read into a property of its own.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XUser CreatedByUser { get; private set; }
        #endregion Database Tables
        #region Dependent Fields
        [XGroupable()]
        [XPropertyDependency("CreatedByUser", new string[] { "DisplayName" })]
        [GarroraReportOptions(true, false, "Created By")]
        public string CreatedByUserName
        {
            get
            {
                if (this.CreatedByUser != null)
                {
                    return this.CreatedByUser.DisplayName;
                }
                return string.Empty;
            }
        }

        /// <summary>
        /// Nothing in this class assigns this nullable flag, so its value comes only through the
        /// special precached object mechanism.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.UseTimestampOnNotesAndDescription)]
        public bool? UseTimestampOnNotesAndDescription { get; private set; }
        #endregion Dependent Fields
        #region Database Preloading Fields&Tables
        /// <summary>
        /// Passed by ref into BuildNote, so any change BuildNote makes to it stays on this instance
        /// for later calls.
        /// </summary>
        private bool Notes_Sorted = false;
        /// <summary>
        /// Notes are precached by matching this call's ID against the "[Call]" key, in contrast to
        /// the joined Notes_FORPRELOAD list below.
        /// </summary>
        [XPrecachedListProperty("ID", "[Call]")]
        public List<XNote> Notes
        {
            get
            {
                return this._Notes;
            }

            private set
            {
                this._Notes = value;
            }
        }
        private List<XNote> _Notes;


        /// <summary>
        /// Joins notes where ForeignID equals this call's ID and ForeignTable equals the literal
        /// "[Call]". Only active notes are read, unlike the other joins, which also read archived
        /// rows.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Call]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        [XPropertyDependency("Notes_FORPRELOAD", new string[] { "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName" })]
        public bool Notes_FORPRELOAD_Thing
        {
            // Always returns false. Its dependency attribute names the note columns (ForeignID,
            // Notes_PlainText, PropertyName, DateAdded, CreatedByUserName) that Notes_FORPRELOAD
            // is declared to need.
            get { return false; }
        }
        #endregion Database Preloading Fields&Tables
        #region Dependent Fields
        [GarroraReportOptions(true, true, "Notes (Plain Text)")]
        [XPropertyDependency("this", new string[] { "Notes" })]
        public string Notes_PlainText
        {
            get
            {
                // The text is built on the first read only. Nothing in this class clears
                // Notes_PlainText_CACHED, so changes to Notes after that first read do not show up
                // in the returned text.
                if (this.Notes_PlainText_CACHED == false)
                {
                    this._Notes_PlainText = XBase.BuildNote(this.Notes, false, "", ref this.Notes_Sorted, null);
                    this.Notes_PlainText_CACHED = true;
                }
                return this._Notes_PlainText;
            }
        }
        private string _Notes_PlainText;
        private bool Notes_PlainText_CACHED = false;
        #endregion Dependent Fields
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each string must match the name of an XForeignKey property above. The last call
            // reads a list, not a single object, for the notes join.
            this.ReadSingleton<XCall, Garrora.Data.X.XCompany>(path, stuff, "Company", true);
            this.ReadSingleton<XCall, Garrora.Data.X.XContact>(path, stuff, "Contact", true);
            this.ReadSingleton<XCall, Garrora.Data.X.XContact>(path, stuff, "AssignedContact", true);
            this.ReadSingleton<XCall, Garrora.Data.X.XUser>(path, stuff, "CreatedByUser", true);
            this.ReadList<XCall, Garrora.Data.X.XNote>(path, stuff, "Notes_FORPRELOAD", true);
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            #region X System Fields
            #endregion X System Fields
            #region Database Fields
            // Iterate over the fields - we don't know exatly what they are. The ordinal contains
            // the position the field is defined in the database - which will (should, has to) be the
            // exact same location within the DataReader - as given by GetOrdinal.
            foreach (FieldItem fieldItem in nonXBaseFieldItems)
            {
                // Field names with no case here fall into the empty default and are ignored, so
                // adding an XField property also needs a matching case.
                switch (fieldItem.FieldName)
                {
                    case "Complete":
                        {
                            this.Complete = XBase.XAssignValue(this.Complete, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "InternalCallType":
                        {
                            // The enum goes in as an int and the result is cast back, so a stored
                            // number with no named eCallType member still casts without an error.
                            this.InternalCallType = (TCall.eCallType)XBase.XAssignValue((int)this.InternalCallType, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "CallDateAndTime":
                        {
                            this.CallDateAndTime = XBase.XAssignValue(this.CallDateAndTime, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "TypeClassificationID":
                        {
                            this.TypeClassificationID = XBase.XAssignValue(this.TypeClassificationID, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "Outgoing":
                        {
                            this.Outgoing = XBase.XAssignValue(this.Outgoing, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "ContactID":
                        {
                            this.ContactID = XBase.XAssignValue(this.ContactID, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "CompanyID":
                        {
                            this.CompanyID = XBase.XAssignValue(this.CompanyID, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "PrintTemplateTitle":
                        {
                            this.PrintTemplateTitle = XBase.XAssignValue(this.PrintTemplateTitle, dr[fieldItem.Ordinal]);
                        }
                        break;
                    case "CommunicationTemplateTitle":
                        {
                            this.CommunicationTemplateTitle = XBase.XAssignValue(this.CommunicationTemplateTitle, dr[fieldItem.Ordinal]);
                        }
                        break;
                    default:
                        {
                        }
                        break;
                }
            }
            #endregion Database Fields
        }

        /// <summary>
        /// Find all calls whose call date and time fall within the given range, or all calls when showAll is set.
        /// </summary>
        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate)
        {
            // The outer AND group lets either the date group or the match-all item be added as its
            // only child.
            TSearchCriteriaGroup masterResult = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            if (showAll == false)
            {
                TSearchCriteriaGroup datePeriodCriteriaGroup = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                // Both bounds are inclusive, so a call at exactly fromDate or toDate is included.
                // The pipe-separated string names the label, the type and the Call.CallDateAndTime
                // column.
                datePeriodCriteriaGroup.Items.Add(new TSearchCriteriaItem("Call Date|(datetime)|Call|CallDateAndTime", eSearchOperator.MORE_THAN_EQUAL_TO, fromDate));
                datePeriodCriteriaGroup.Items.Add(new TSearchCriteriaItem("Call Date|(datetime)|Call|CallDateAndTime", eSearchOperator.LESS_THAN_EQUAL_TO, toDate));

                masterResult.Items.Add(datePeriodCriteriaGroup);
            }
            // When showAll is true, no date group was added and the group is still empty, so a
            // MAGIC_ALL item is added to match every call. When showAll is false, the count is 1
            // and this step is skipped.
            if (masterResult.Items.Count == 0)
            {
                masterResult.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));
            }
            return masterResult;
        }
    }
}
