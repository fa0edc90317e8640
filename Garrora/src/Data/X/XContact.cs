/*
 * Represents one contact row in the X data layer. LoadDataSpecific copies the contact's scalar
 * columns from a DbDataReader, and BuildResultSpecific then attaches the joined child lists and
 * the address and unpacks ContactItemDisplaySerialization into three display slots. Most derived
 * text properties are worked out on first read and kept in a backing field with a paired _CACHED
 * flag, so they should not be read until BuildResultSpecific has run. Contact-method and address
 * values pass through GetPrivateData, which masks text marked private when the contact is in the
 * staff cache and the current user lacks both staff privileges.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Text;

using Garrora.ReportClasses;
using Garrora.Search;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    /// <summary>
    /// The TypeDescriptionProvider attribute routes component-model property lookups for this type
    /// to XClassificationTypeDescriptionProvider&lt;XContact&gt;. IXClassifications is met through
    /// ClassificationTable and ClassificationContainer.
    /// </summary>
    [XPrivateStaffData]

    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XContact>))]
    public class XContact : XBase, IXClassifications
    {
        /// <summary>
        /// Each string below has a matching _CACHED flag that is set once its value has been worked
        /// out. The fields are private and nothing in this class clears a flag, so the first value
        /// read stays for the life of the object. If a getter runs before the lists it depends on
        /// are attached, its empty result is kept.
        /// </summary>
        private bool FullName_CACHED;
        private string _FullName;
        private bool TelephoneNumber_CACHED;
        private string _TelephoneNumber;
        private bool FaxNumber_CACHED;
        private string _FaxNumber;
        private bool Email_CACHED;
        private string _Email;
        private bool Facebook_CACHED;
        private string _Facebook;
        private bool LinkedIn_CACHED;
        private string _LinkedIn;
        private bool MobileNumber_CACHED;
        private string _MobileNumber;
        private bool Twitter_CACHED;
        private string _Twitter;
        private string _CompanyName;
        private bool CompanyName_CACHED;
        private string _CompanyNameIncDeleted;
        private bool CompanyNameIncDeleted_CACHED;
        private string _SiteDescription;
        private bool SiteDescription_CACHED;
        private string _SiteDescriptionAndAddressOneLine;
        private bool SiteDescriptionAndAddressOneLine_CACHED;
        private string _SiteAddressOneLine;
        private bool SiteAddressOneLine_CACHED;
        private string _SiteReference;
        private bool SiteReference_CACHED;
        private string _AddressTextWithDescription;
        private bool AddressTextWithDescription_CACHED;
        private bool AddressText_CACHED;
        private string _AddressText;
        private bool AddressLine1_CACHED;
        private string _AddressLine1;
        private bool AddressLine2_CACHED;
        private string _AddressLine2;
        private bool AddressLine3_CACHED;
        private string _AddressLine3;
        private bool AddressTown_CACHED;
        private string _AddressTown;
        private bool AddressCounty_CACHED;
        private string _AddressCounty;
        private bool AddressPostcode_CACHED;
        private string _AddressPostcode;

        /// <summary>
        /// The table name comes from the metadata entry for TContact, not XContact, so both types
        /// map to the same table.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TContact)].DatabaseTable; } }
        /// <summary>
        /// Carries no XField attribute and LoadDataSpecific has no case for it, so it is never
        /// loaded from the database here; callers set it.
        /// </summary>
        public bool Selected { get; set; }

        public eClassificationTableName ClassificationTable
        {
            // Always Contact, so classifications for every XContact instance resolve against the
            // same classification table.
            get { return eClassificationTableName.Contact; }
        }
        /// <summary>
        /// The dependency list names the ClassificationLinks columns that must be read for the
        /// container to be built.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Contact, "")]
        [XPropertyDependency("ClassificationLinks", new string[] { "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText" })]
        public TClassificationContainer ClassificationContainer { get; set; }

        /// <summary>
        /// The join matches each link's ForeignID to this contact's ID and its ForeignTable to the
        /// literal Contact, left-joined so contacts with no links are still returned.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Contact", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XClassificationLink> ClassificationLinks { get; set; }


        /// <summary>
        /// Passes straight to the generic RunReport with XContact as the row type, so report
        /// columns come from this class's GarroraReportOptions attributes.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XContact>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        public override TSearch GetSearchObject()
        {
            // Returns a new TContactSearch on every call; callers do not share one instance.
            return new TContactSearch();
        }

        /// <summary>
        /// Three ranked display slots filled by BuildResultSpecific from
        /// ContactItemDisplaySerialization. GetContactItemText tries them in order 1, 2, 3 and
        /// skips a slot that is null or whose ContactItemID is 0 or less.
        /// </summary>
        public TContactItemDisplay ContactItemDisplayInfoItem1 { get; set; }
        public TContactItemDisplay ContactItemDisplayInfoItem2 { get; set; }
        public TContactItemDisplay ContactItemDisplayInfoItem3 { get; set; }

        [XField("HubspotID")]
        public int HubspotID { get; private set; }
        [XField("ContactItemDisplaySerialization")]
        public string ContactItemDisplaySerialization { get; set; }
        [XField("Position")]
        [GarroraReportOptions(true, false, "Position")]
        public string Position { get; private set; }

        [XField("Engineer")]
        [GarroraReportOptions(true, false, "Engineer")]
        public bool Engineer { get; private set; }

        [XField("Salutation")]
        [GarroraReportOptions(true, false, "Salutation")]
        public string Salutation { get; private set; }
        [XField("FirstName")]
        [GarroraReportOptions(true, false, "First Name")]
        public string FirstName { get; private set; }
        [XField("Surname")]
        [GarroraReportOptions(true, false, "Surname")]
        public string Surname { get; private set; }
        [XField("NoLongerEmployed")]
        [GarroraReportOptions(false, false, "No Longer Employed")]
        public bool NoLongerEmployed { get; private set; }

        /// <summary>
        /// The raw foreign key; the matching XClassification is supplied into
        /// DepartmentClassification through XPrecachedObjectProperty.
        /// </summary>
        [XField("DepartmentID")]
        public int DepartmentID { get; private set; }
        [XPrecachedObjectProperty("DepartmentID", "")]
        public XClassification DepartmentClassification { get; private set; }
        [GarroraReportOptions(true, true, "Dept")]
        [XPropertyDependency("this", new string[] { "DepartmentClassification" })]
        public string Department
        {
            // Returns an empty string, not null, when no classification is attached.
            get { return DepartmentClassification != null ? DepartmentClassification.Description : ""; }
        }

        /// <summary>
        /// Joined as Salutation, space, FirstName, space, Surname and then trimmed. With no
        /// salutation, FirstName "Ann" and Surname "Lee", the builder holds " Ann Lee" and the
        /// result is "Ann Lee". Only the ends are trimmed, so an empty FirstName between a
        /// salutation and a surname leaves two spaces in the middle.
        /// </summary>
        [XPropertyDependency("this", new string[] { "FirstName", "Salutation", "Surname" })]
        [GarroraReportOptions(true, true, "Name")]
        public string FullName
        {
            get
            {
                if (!FullName_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.Append(Salutation);
                    sb.Append(" ");
                    sb.Append(FirstName);
                    sb.Append(" ");
                    sb.Append(Surname);

                    _FullName = sb.ToString().Trim();
                    FullName_CACHED = true;
                }
                return _FullName;
            }
        }

        [XField("ContactTypeClassificationID")]
        public int ContactTypeClassificationID { get; private set; }
        [XPrecachedObjectProperty("ContactTypeClassificationID", "")]
        public XClassification ContactTypeClassification { get; private set; }

        /// <summary>
        /// Marked groupable, so reports can group on this text; it is empty when no classification
        /// is attached.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", new string[] { "ContactTypeClassificationID", "ContactTypeClassification" })]
        public string ContactTypeDescription
        {
            get { return ContactTypeClassification != null ? ContactTypeClassification.Description : ""; }
        }

        /// <summary>
        /// Left-joined on ForeignID to ID and ForeignTable to the literal [Contact]; each item
        /// carries a ContactType, Value, Default flag and PrivateStaffData flag used by
        /// GetContactItemText.
        /// </summary>
        [XForeignKey("ContactItem", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Contact]", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XContactItem> ContactItems { get; private set; }

        /// <summary>
        /// Returns value unchanged unless dataMarkedAsPrivate is true. For marked data the value is
        /// still returned when the user's privilege cache holds ViewPrivateStaffData or
        /// ManageStaff, or when ID is not a key in the TContact_STAFF cache. For example, a marked
        /// phone number on contact 42 is masked only if 42 is in the staff cache and the user has
        /// neither privilege. ID must be the contact's ID, because it is looked up against the
        /// staff cache.
        /// </summary>
        public static string GetPrivateData(bool dataMarkedAsPrivate, string value, int ID)
        {
            if (dataMarkedAsPrivate == false)
            {
                return value;
            }

            // If the privilege cache or the staff cache is absent, privileges can't be checked, so
            // the value is masked rather than shown. This holds even for contacts who aren't staff.
            if (TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific.ContainsKey("TPrivilege_EffectivePrivsThisUser") == false ||
                TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific.ContainsKey("TContact_STAFF") == false)
            {
                return "<private>";
            }
            // Either privilege is enough to show the value; the staff check runs only when the
            // user has neither.
            if (!TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific["TPrivilege_EffectivePrivsThisUser"].Cache.ContainsKey(TConst.ePriv.ViewPrivateStaffData.ToString()))
            {
                if (!TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific["TPrivilege_EffectivePrivsThisUser"].Cache.ContainsKey(TConst.ePriv.ManageStaff.ToString()))
                {
                    // Reached only for a user with neither privilege: private data is hidden for
                    // staff contacts and shown for everyone else.
                    if (TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific["TContact_STAFF"].Cache.ContainsKey(ID))
                    {
                        return "<private>";
                    }
                }
            }
            return value;
        }

        /// <summary>
        /// Picks one contact item of the given method and returns its Value, setting markedPrivate
        /// from that item's PrivateStaffData. It tries the three display slots in order, then the
        /// item flagged Default, then the first item of that type in list order. For example, with
        /// slot IDs 5, 0 and 9, where item 5 is an email and item 9 is a telephone, a Telephone
        /// lookup fails on slot 1, skips slot 2 and returns item 9. With a null list or no item of
        /// that type it returns an empty string and markedPrivate is false.
        /// </summary>
        public static string GetContactItemText(eContactMethod contactMethod, List<XContactItem> ContactItems, TContactItemDisplay ContactItemDisplayInfoItem1, TContactItemDisplay ContactItemDisplayInfoItem2, TContactItemDisplay ContactItemDisplayInfoItem3, out bool markedPrivate)
        {
            markedPrivate = false;
            if (ContactItems == null)
            {
                return "";
            }
            string result = "";
            XContactItem contactItem = null;
            // A slot only matches an item of the requested method, so one ranked list of IDs can
            // serve every contact method.
            if (ContactItemDisplayInfoItem1 != null && ContactItemDisplayInfoItem1.ContactItemID > 0)
            {
                contactItem = ContactItems.Find(o => (o.ContactType == contactMethod.ToString() && o.ID == ContactItemDisplayInfoItem1.ContactItemID));
            }
            // Each later slot is tried only while nothing has matched, so the lowest-numbered slot
            // that matches wins.
            if (contactItem == null && ContactItemDisplayInfoItem2 != null && ContactItemDisplayInfoItem2.ContactItemID > 0)
            {
                contactItem = ContactItems.Find(o => (o.ContactType == contactMethod.ToString() && o.ID == ContactItemDisplayInfoItem2.ContactItemID));
            }
            if (contactItem == null && ContactItemDisplayInfoItem3 != null && ContactItemDisplayInfoItem3.ContactItemID > 0)
            {
                contactItem = ContactItems.Find(o => (o.ContactType == contactMethod.ToString() && o.ID == ContactItemDisplayInfoItem3.ContactItemID));
            }
            // No slot matched, so the item flagged Default for this method is used instead.
            if (contactItem == null)
            {
                contactItem = ContactItems.Find(o => (o.ContactType == contactMethod.ToString() && o.Default == true));
            }

            // The last fallback is the first item of the type in list order, which depends on the
            // order the items were read.
            if (contactItem == null)
            {
                XContactItem xci = ContactItems.Find(o => (o.ContactType == contactMethod.ToString()));
                if (xci != null)
                {
                    result = xci.Value;
                    markedPrivate = xci.PrivateStaffData;
                }
            }
            else
            {
                result = contactItem.Value;
                markedPrivate = contactItem.PrivateStaffData;
            }

            return result;
        }

        /// <summary>
        /// The first read picks the item through GetContactItemText and then masks it through
        /// GetPrivateData, so both the chosen item and the current user's privileges at that moment
        /// are fixed into the cached value.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" })]

        [XContactItemPropertyDependency(eContactMethod.Telephone, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" })]
        [GarroraReportOptions(true, false, "Tel No")]
        [XPrivateStaffData]
        public string TelephoneNumber
        {
            get
            {
                // Computed once; a change to ContactItems or to the display slots after this point
                // is not reflected.
                if (!TelephoneNumber_CACHED)
                {
                    bool markedPrivate;
                    string result = GetContactItemText(eContactMethod.Telephone, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out markedPrivate);
                    _TelephoneNumber = GetPrivateData(markedPrivate, result, ID);
                    TelephoneNumber_CACHED = true;
                }
                return _TelephoneNumber;
            }
        }

        /// <summary>
        /// Resolved the same way as TelephoneNumber, using the Fax items.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" })]

        [XContactItemPropertyDependency(eContactMethod.Fax, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" })]
        [GarroraReportOptions(true, false, "Fax No")]
        [XPrivateStaffData]
        public string FaxNumber
        {
            get
            {
                if (!FaxNumber_CACHED)
                {
                    bool markedPrivate;
                    string result = GetContactItemText(eContactMethod.Fax, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out markedPrivate);
                    _FaxNumber = GetPrivateData(markedPrivate, result, ID);
                    FaxNumber_CACHED = true;
                }
                return _FaxNumber;
            }
        }

        /// <summary>
        /// Resolved the same way as TelephoneNumber, using the Email items.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" })]

        [XContactItemPropertyDependency(eContactMethod.Email, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" })]
        [GarroraReportOptions(true, false, "Email")]
        [XPrivateStaffData]
        public string Email
        {
            get
            {
                if (!Email_CACHED)
                {
                    bool markedPrivate;
                    string result = GetContactItemText(eContactMethod.Email, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out markedPrivate);
                    _Email = GetPrivateData(markedPrivate, result, ID);
                    Email_CACHED = true;
                }
                return _Email;
            }
        }

        /// <summary>
        /// Resolved the same way as TelephoneNumber, using the Facebook items.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" })]

        [XContactItemPropertyDependency(eContactMethod.Facebook, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" })]
        [GarroraReportOptions(true, false, "Facebook")]
        [XPrivateStaffData]
        public string Facebook
        {
            get
            {
                if (!Facebook_CACHED)
                {
                    bool markedPrivate;
                    string result = GetContactItemText(eContactMethod.Facebook, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out markedPrivate);
                    _Facebook = GetPrivateData(markedPrivate, result, ID);
                    Facebook_CACHED = true;
                }
                return _Facebook;
            }
        }

        /// <summary>
        /// Resolved the same way as TelephoneNumber, using the LinkedIn items.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" })]

        [XContactItemPropertyDependency(eContactMethod.LinkedIn, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" })]
        [GarroraReportOptions(true, false, "LinkedIn")]
        [XPrivateStaffData]
        public string LinkedIn
        {
            get
            {
                if (!LinkedIn_CACHED)
                {
                    bool markedPrivate;
                    string result = GetContactItemText(eContactMethod.LinkedIn, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out markedPrivate);
                    _LinkedIn = GetPrivateData(markedPrivate, result, ID);
                    LinkedIn_CACHED = true;
                }
                return _LinkedIn;
            }
        }

        /// <summary>
        /// Resolved the same way as TelephoneNumber, using the Mobile items.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" })]

        [XContactItemPropertyDependency(eContactMethod.Mobile, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" })]
        [GarroraReportOptions(true, false, "Mobile")]
        [XPrivateStaffData]
        public string MobileNumber
        {
            get
            {
                if (!MobileNumber_CACHED)
                {
                    bool markedPrivate;
                    string result = GetContactItemText(eContactMethod.Mobile, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out markedPrivate);
                    _MobileNumber = GetPrivateData(markedPrivate, result, ID);
                    MobileNumber_CACHED = true;
                }
                return _MobileNumber;
            }
        }

        /// <summary>
        /// Resolved the same way as TelephoneNumber, using the Twitter items.
        /// </summary>
        [XPropertyDependency("this", new string[] { "ContactItemDisplaySerialization" })]

        [XContactItemPropertyDependency(eContactMethod.Twitter, "ContactItems", new string[] { "Value", "Value2", "ContactType", "Default", "PrivateStaffData" })]
        [GarroraReportOptions(true, false, "Twitter")]
        [XPrivateStaffData]
        public string Twitter
        {
            get
            {
                if (!Twitter_CACHED)
                {
                    bool markedPrivate;
                    string result = GetContactItemText(eContactMethod.Twitter, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out markedPrivate);
                    _Twitter = GetPrivateData(markedPrivate, result, ID);
                    Twitter_CACHED = true;
                }
                return _Twitter;
            }
        }

        /// <summary>
        /// Taken from the first ContactLinks entry only; null when the list is null or empty.
        /// IsMainContact, IsInvoiceContact and AddressGrouping below follow the same rule.
        /// </summary>
        [GarroraReportOptions(false, false, "CompanyID")]
        [XPropertyDependency("ContactLinks", new string[] { "CompanyID" })]
        public int? CompanyID
        {
            get { return ContactLinks?.FirstOrDefault()?.CompanyID; }
        }

        [XPropertyDependency("ContactLinks", new string[] { "AddressGrouping" })]
        public int? AddressGrouping
        {
            get { return ContactLinks?.FirstOrDefault()?.AddressGrouping; }
        }

        [GarroraReportOptions(true, false, "Is Main Contact")]
        [XPropertyDependency("ContactLinks", new string[] { "MainContact" })]
        public bool? IsMainContact
        {
            get { return ContactLinks?.FirstOrDefault()?.MainContact; }
        }

        [GarroraReportOptions(true, false, "Is Invoice Contact")]
        [XPropertyDependency("ContactLinks", new string[] { "InvoiceContact" })]
        public bool? IsInvoiceContact
        {
            get { return ContactLinks?.FirstOrDefault()?.InvoiceContact; }
        }

        /// <summary>
        /// Links are read with eXReadOption.Active; the list below uses the same join with
        /// NONE_UseWithCare as its read option.
        /// </summary>
        [XForeignKey("ContactLink", "ContactID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XContactLink> ContactLinks { get; private set; }

        [XForeignKey("ContactLink", "ContactID", "ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XContactLink> ContactLinksIncDeleted { get; private set; }

        /// <summary>
        /// Left-joined on ForeignID to ID and ForeignTable to the literal [Contact], like
        /// ContactItems.
        /// </summary>
        [XForeignKey("QualificationItem", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Contact]", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XQualificationItem> QualificationItems { get; private set; }

        [XPropertyDependency("QualificationItems", new string[] { "QualificationTitle", "QualificationRegulation", "ValidTo", "QualificationLevelDescription", "IsFGas" })]
        public string QualificationListForContact
        {
            get { return ""; }
        }

        [XPropertyDependency("QualificationItems", new string[] { "ID" })]
        public bool HasQualifications
        {
            // True only when the list is attached and holds at least one item; a null list, as
            // before BuildResultSpecific, gives false.
            get
            {
                if (QualificationItems != null && QualificationItems.Count > 0)
                {
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Joins the CompanyName of every link that has one, in list order, putting
        /// MULTIPLE_SEPARATOR between them. Links with company names "A", empty and "B" give "A",
        /// the separator, then "B". With no links the result is an empty string.
        /// </summary>
        [GarroraReportOptions(true, true, "Company Name")]
        [XPropertyDependency("ContactLinks", new string[] { "CompanyName" })]
        public string CompanyName
        {
            get
            {
                if (!CompanyName_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.ContactLinks != null)
                    {
                        foreach (XContactLink csl in ContactLinks.FindAll(o => !string.IsNullOrEmpty(o.CompanyName)))
                        {
                            // Every appended name is non-empty because of the filter, so an empty
                            // builder can only mean nothing has been added yet and the first name
                            // gets no leading separator.
                            sb.Append(sb.Length == 0 ? csl.CompanyName : MULTIPLE_SEPARATOR + csl.CompanyName);
                        }
                    }
                    _CompanyName = sb.ToString();
                    CompanyName_CACHED = true;
                }
                return _CompanyName;
            }
        }

        /// <summary>
        /// Built the same way as CompanyName but from ContactLinksIncDeleted and each link's
        /// CompanyNameIncDeleted.
        /// </summary>
        [XPropertyDependency("ContactLinksIncDeleted", new string[] { "CompanyNameIncDeleted" })]
        public string CompanyNameIncDeleted
        {
            get
            {
                if (!CompanyNameIncDeleted_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.ContactLinksIncDeleted != null)
                    {
                        foreach (XContactLink csl in ContactLinksIncDeleted.FindAll(o => !string.IsNullOrEmpty(o.CompanyNameIncDeleted)))
                        {
                            sb.Append(sb.Length == 0 ? csl.CompanyNameIncDeleted : MULTIPLE_SEPARATOR + csl.CompanyNameIncDeleted);
                        }
                    }
                    _CompanyNameIncDeleted = sb.ToString();
                    CompanyNameIncDeleted_CACHED = true;
                }
                return _CompanyNameIncDeleted;
            }
        }



        /// <summary>
        /// Joins non-empty AddressDescription values from ContactLinks with MULTIPLE_SEPARATOR.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Description")]
        [XPropertyDependency("ContactLinks", new string[] { "AddressDescription" })]
        public string SiteDescription
        {
            get
            {
                if (!SiteDescription_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.ContactLinks != null)
                    {
                        foreach (XContactLink csl in ContactLinks.FindAll(o => !string.IsNullOrEmpty(o.AddressDescription)))
                        {
                            sb.Append(sb.Length == 0 ? csl.AddressDescription : MULTIPLE_SEPARATOR + csl.AddressDescription);
                        }
                    }
                    _SiteDescription = sb.ToString();
                    SiteDescription_CACHED = true;
                }
                return _SiteDescription;
            }
        }

        /// <summary>
        /// Joined with a literal semicolon rather than MULTIPLE_SEPARATOR; links whose combined
        /// text is null or empty are left out.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Description & Address")]
        [XPropertyDependency("ContactLinks", new string[] { "AddressDescriptionAndAddressOneLine" })]
        public string SiteDescriptionAndAddressOneLine
        {
            get
            {
                if (!SiteDescriptionAndAddressOneLine_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.ContactLinks != null)
                    {
                        foreach (XContactLink csl in ContactLinks.FindAll(o => !string.IsNullOrEmpty(o.AddressDescriptionAndAddressOneLine)))
                        {
                            sb.Append(sb.Length == 0 ? csl.AddressDescriptionAndAddressOneLine : ";" + csl.AddressDescriptionAndAddressOneLine);
                        }
                    }
                    _SiteDescriptionAndAddressOneLine = sb.ToString();
                    SiteDescriptionAndAddressOneLine_CACHED = true;
                }
                return _SiteDescriptionAndAddressOneLine;
            }
        }


        /// <summary>
        /// Joins each link's non-empty AddressOneLine with a semicolon.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Address")]
        [XPropertyDependency("ContactLinks", new string[] { "AddressOneLine" })]
        public string SiteAddressOneLine
        {
            get
            {
                if (!SiteAddressOneLine_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.ContactLinks != null)
                    {
                        foreach (XContactLink csl in ContactLinks.FindAll(o => !string.IsNullOrEmpty(o.AddressOneLine)))
                        {
                            sb.Append(sb.Length == 0 ? csl.AddressOneLine : ";" + csl.AddressOneLine);
                        }
                    }
                    _SiteAddressOneLine = sb.ToString();
                    SiteAddressOneLine_CACHED = true;
                }
                return _SiteAddressOneLine;
            }
        }

        /// <summary>
        /// Joins each link's non-empty AddressReference with a semicolon.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Reference")]
        [XPropertyDependency("ContactLinks", new string[] { "AddressReference" })]
        public string SiteReference
        {
            get
            {
                if (!SiteReference_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.ContactLinks != null)
                    {
                        foreach (XContactLink csl in ContactLinks.FindAll(o => !string.IsNullOrEmpty(o.AddressReference)))
                        {
                            sb.Append(sb.Length == 0 ? csl.AddressReference : ";" + csl.AddressReference);
                        }
                    }
                    _SiteReference = sb.ToString();
                    SiteReference_CACHED = true;
                }
                return _SiteReference;
            }
        }



        /// <summary>
        /// A single address joined on ForeignID to ID, ForeignTable to the literal [Contact] and
        /// CurrentVersion to true, so only the current version of the contact's own address is
        /// attached.
        /// </summary>
        [XForeignKey("Address", "ForeignID|ForeignTable|CurrentVersion", "ID|#LITERAL_STRING#[Contact]|#LITERAL_BOOL#{true}", eXReadOption.Active, eXJoinType.LEFT)]
        public XAddress Address { get; private set; }
        
        /// <summary>
        /// Empty when no address is attached; otherwise the address's one-line text with its
        /// description, masked through GetPrivateData according to the address's
        /// PrivateStaffAddress flag.
        /// </summary>
        [GarroraReportOptions(true, false, "Address (inc Description)")]
        [XPropertyDependency("Address", new string[] { "DescriptionAndAddressOneLine", "PrivateStaffAddress" })]
        [XPrivateStaffData]
        public string AddressTextWithDescription
        {
            get
            {
                if (!AddressTextWithDescription_CACHED)
                {
                    _AddressTextWithDescription = "";
                    if (Address != null)
                    {
                        _AddressTextWithDescription = Address.DescriptionAndAddressOneLine;
                        _AddressTextWithDescription = Address == null ? string.Empty : GetPrivateData(Address.PrivateStaffAddress, _AddressTextWithDescription, ID);
                    }
                    AddressTextWithDescription_CACHED = true;
                }
                return _AddressTextWithDescription;
            }
        }

        /// <summary>
        /// Same as AddressTextWithDescription but without the description.
        /// </summary>
        [GarroraReportOptions(true, false, "Address")]
        [XPropertyDependency("Address", new string[] { "AddressOneLine", "PrivateStaffAddress" })]
        [XPrivateStaffData]
        public string AddressText
        {
            get
            {
                if (!AddressText_CACHED)
                {
                    _AddressText = "";
                    if (Address != null)
                    {
                        _AddressText = Address.AddressOneLine;
                        _AddressText = Address == null ? string.Empty : GetPrivateData(Address.PrivateStaffAddress, _AddressText, ID);
                    }
                    AddressText_CACHED = true;
                }
                return _AddressText;
            }
        }

        /// <summary>
        /// Each address part below is masked by the same PrivateStaffAddress flag, so all parts of
        /// one address are shown or hidden together for a given user.
        /// </summary>
        [GarroraReportOptions(true, false, "Address Line 1")]
        [XPropertyDependency("Address", new string[] { "Line1", "PrivateStaffAddress" })]
        [XPrivateStaffData]
        public string AddressLine1
        {
            get
            {
                if (!AddressLine1_CACHED)
                {
                    _AddressLine1 = "";
                    if (Address != null)
                    {
                        _AddressLine1 = Address.Line1;
                        _AddressLine1 = Address == null ? string.Empty : GetPrivateData(Address.PrivateStaffAddress, _AddressLine1, ID);
                    }
                    AddressLine1_CACHED = true;
                }
                return _AddressLine1;
            }
        }

        /// <summary>
        /// Line2 of the current address, masked like AddressLine1.
        /// </summary>
        [GarroraReportOptions(true, false, "Address Line 2")]
        [XPropertyDependency("Address", new string[] { "Line2", "PrivateStaffAddress" })]
        [XPrivateStaffData]
        public string AddressLine2
        {
            get
            {
                if (!AddressLine2_CACHED)
                {
                    _AddressLine2 = "";
                    if (Address != null)
                    {
                        _AddressLine2 = Address.Line2;
                        _AddressLine2 = Address == null ? string.Empty : GetPrivateData(Address.PrivateStaffAddress, _AddressLine2, ID);
                    }
                    AddressLine2_CACHED = true;
                }
                return _AddressLine2;
            }
        }

        /// <summary>
        /// Line3 of the current address, masked like AddressLine1.
        /// </summary>
        [GarroraReportOptions(true, false, "Address Line 3")]
        [XPropertyDependency("Address", new string[] { "Line3", "PrivateStaffAddress" })]
        [XPrivateStaffData]
        public string AddressLine3
        {
            get
            {
                if (!AddressLine3_CACHED)
                {
                    _AddressLine3 = "";
                    if (Address != null)
                    {
                        _AddressLine3 = Address.Line3;
                        _AddressLine3 = Address == null ? string.Empty : GetPrivateData(Address.PrivateStaffAddress, _AddressLine3, ID);
                    }
                    AddressLine3_CACHED = true;
                }
                return _AddressLine3;
            }
        }

        /// <summary>
        /// Town of the current address, masked like AddressLine1.
        /// </summary>
        [GarroraReportOptions(true, false, "Address Town")]
        [XPropertyDependency("Address", new string[] { "Town", "PrivateStaffAddress" })]
        [XPrivateStaffData]
        public string AddressTown
        {
            get
            {
                if (!AddressTown_CACHED)
                {
                    _AddressTown = "";
                    if (Address != null)
                    {
                        _AddressTown = Address.Town;
                        _AddressTown = Address == null ? string.Empty : GetPrivateData(Address.PrivateStaffAddress, _AddressTown, ID);
                    }
                    AddressTown_CACHED = true;
                }
                return _AddressTown;
            }
        }

        /// <summary>
        /// County of the current address, masked like AddressLine1.
        /// </summary>
        [GarroraReportOptions(true, false, "Address County")]
        [XPropertyDependency("Address", new string[] { "County", "PrivateStaffAddress" })]
        [XPrivateStaffData]
        public string AddressCounty
        {
            get
            {
                if (!AddressCounty_CACHED)
                {
                    _AddressCounty = "";
                    if (Address != null)
                    {
                        _AddressCounty = Address.County;
                        _AddressCounty = Address == null ? string.Empty : GetPrivateData(Address.PrivateStaffAddress, _AddressCounty, ID);
                    }
                    AddressCounty_CACHED = true;
                }
                return _AddressCounty;
            }
        }

        /// <summary>
        /// Postcode of the current address, masked like AddressLine1.
        /// </summary>
        [GarroraReportOptions(true, false, "Address Postcode")]
        [XPropertyDependency("Address", new string[] { "Postcode", "PrivateStaffAddress" })]
        [XPrivateStaffData]
        public string AddressPostcode
        {
            get
            {
                if (!AddressPostcode_CACHED)
                {
                    _AddressPostcode = "";
                    if (Address != null)
                    {
                        _AddressPostcode = Address.Postcode;
                        _AddressPostcode = Address == null ? string.Empty : GetPrivateData(Address.PrivateStaffAddress, _AddressPostcode, ID);
                    }
                    AddressPostcode_CACHED = true;
                }
                return _AddressPostcode;
            }
        }

        /// <summary>
        /// Attaches the joined child data and then builds the display slots. It has to run before
        /// the cached getters are first read, since they fix their value on first use.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each name passed matches a property of this class, so renaming one of those
            // properties means changing the string here as well.
            this.ReadList<XContact, XClassificationLink>(path, stuff, "ClassificationLinks");
            this.ReadList<XContact, XContactItem>(path, stuff, "ContactItems");
            this.ReadList<XContact, XContactLink>(path, stuff, "ContactLinks");
            this.ReadList<XContact, XContactLink>(path, stuff, "ContactLinksIncDeleted");
            this.ReadList<XContact, XQualificationItem>(path, stuff, "QualificationItems");
            this.ReadList<XContact, XCall>(path, stuff, "CallHistory");
            this.ReadSingleton<XContact, XAddress>(path, stuff, "Address");

            // With an empty serialization the slots are left as they are, possibly null, and
            // GetContactItemText then falls back to Default items.
            if (!string.IsNullOrEmpty(this.ContactItemDisplaySerialization))
            {
                List<TContactItemDisplay> l = ContactItem.CalculateContactItemDisplayList(ContactItemDisplaySerialization);
                // Existing slot objects are reused and only their two IDs are overwritten; a
                // missing slot gets a new one with zero IDs.
                if (this.ContactItemDisplayInfoItem1 == null)
                { this.ContactItemDisplayInfoItem1 = new TContactItemDisplay(0, 0); }
                if (this.ContactItemDisplayInfoItem2 == null)
                { this.ContactItemDisplayInfoItem2 = new TContactItemDisplay(0, 0); }
                if (this.ContactItemDisplayInfoItem3 == null)
                { this.ContactItemDisplayInfoItem3 = new TContactItemDisplay(0, 0); }
                // Slots beyond the parsed count are zeroed so GetContactItemText skips them. A
                // serialization that parses to two entries fills slots 1 and 2 and sets slot 3 to
                // ID 0.
                if (l.Count>0)
                {
                    this.ContactItemDisplayInfoItem1.ContactItemID = l[0].ContactItemID;   
                    this.ContactItemDisplayInfoItem1.GlobalSettingID = l[0].GlobalSettingID;
                }
                else
                {
                    this.ContactItemDisplayInfoItem1.ContactItemID = 0;
                    this.ContactItemDisplayInfoItem1.GlobalSettingID = 0;                
                }
                if (l.Count > 1)
                {
                    this.ContactItemDisplayInfoItem2.ContactItemID = l[1].ContactItemID;
                    this.ContactItemDisplayInfoItem2.GlobalSettingID = l[1].GlobalSettingID;
                }
                else
                {
                    this.ContactItemDisplayInfoItem2.ContactItemID = 0;
                    this.ContactItemDisplayInfoItem2.GlobalSettingID = 0;
                }
                if (l.Count > 2)
                {
                    this.ContactItemDisplayInfoItem3.ContactItemID = l[2].ContactItemID;
                    this.ContactItemDisplayInfoItem3.GlobalSettingID = l[2].GlobalSettingID;
                }
                else
                {
                    this.ContactItemDisplayInfoItem3.ContactItemID = 0;
                    this.ContactItemDisplayInfoItem3.GlobalSettingID = 0;
                }
            }                    
        }
        /// <summary>
        /// Loaded through the Anonymised case in LoadDataSpecific.
        /// </summary>
        [XField("Anonymised")]
        public bool Anonymised { get; private set; }

        [XField("AnonymisedDate")]
        public DateTime? AnonymisedDate { get; private set; }

        /// <summary>
        /// Left-joined on the call's ContactID to this contact's ID; it is attached in
        /// BuildResultSpecific under the name CallHistory.
        /// </summary>
        [XForeignKey("Call", "ContactID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XCall> CallHistory { get; private set; }

        /// <summary>
        /// Latest CallDateAndTime among calls whose InternalCallType is TCall.eCallType.Call. It
        /// returns null when CallHistory is not attached or has no such call; other call types are
        /// ignored. It is worked out again on every read and is not cached.
        /// </summary>
        [XPropertyDependency("CallHistory", new string[] { "CallDateAndTime", "InternalCallType" })]
        public DateTime? MostRecentCall
        {
            get
            {
                if (CallHistory == null)
                {
                    return null;
                }
                List<XCall> incomingCalls = CallHistory.FindAll(o => o.InternalCallType == TCall.eCallType.Call);
                return incomingCalls.Count == 0 ? null : (DateTime?)incomingCalls.Max(o => o.CallDateAndTime);
            }
        }

        public DateTime? MostRecentCallGDPR { get; set; }

        /// <summary>
        /// Copies each column that XBase does not handle into its property by field name, reading
        /// the cell at that field's ordinal. A column name with no case here is passed over, so a
        /// new XField property on this class is only loaded once a matching case is added.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // Matching is on the exact field name string, so each case label must equal the
                // name given in that property's XField attribute.
                switch (fi.FieldName)
                {
                    case "Position":
                        Position = XAssignValue(Position, dr[fi.Ordinal]);
                        break;
                    case "Engineer":
                        Engineer = XAssignValue(Engineer, dr[fi.Ordinal]);
                        break;
                    case "NoLongerEmployed":
                        NoLongerEmployed = XAssignValue(NoLongerEmployed, dr[fi.Ordinal]);
                        break;
                    case "Salutation":
                        Salutation = XAssignValue(Salutation, dr[fi.Ordinal]);
                        break;
                    case "FirstName":
                        FirstName = XAssignValue(FirstName, dr[fi.Ordinal]);
                        break;
                    case "Surname":
                        Surname = XAssignValue(Surname, dr[fi.Ordinal]);
                        break;
                    case "DepartmentID":
                        DepartmentID = XAssignValue(DepartmentID, dr[fi.Ordinal]);
                        break;
                    case "HubspotID":
                        HubspotID = XAssignValue(HubspotID, dr[fi.Ordinal]);
                        break;
                    case "ContactItemDisplaySerialization":
                        ContactItemDisplaySerialization = XAssignValue(ContactItemDisplaySerialization, dr[fi.Ordinal]);
                        break;
                    case "Anonymised":
                        Anonymised = XAssignValue(Anonymised, dr[fi.Ordinal]);
                        break;
                    case "AnonymisedDate":
                        AnonymisedDate = XAssignValue(AnonymisedDate, dr[fi.Ordinal]);
                        break;
                    case "ContactTypeClassificationID":
                        ContactTypeClassificationID = XAssignValue(ContactTypeClassificationID, dr[fi.Ordinal]);
                        break;
                }
            }
        }
    }
}
