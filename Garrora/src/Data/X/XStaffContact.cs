/*
 * Holds one read-only staff contact row: LoadDataSpecific copies the named reader columns into
 * privately set fields, and BuildResultSpecific then reads the child lists (classification links,
 * contact items, holidays, absences, furloughs) and the current address. BuildResultSpecific also
 * turns ContactItemDisplaySerialization into three display slots, so that column must be loaded
 * before it runs. Most derived values are worked out on first read and kept in a flag and field
 * pair for the life of the object. Remaining holiday, the Bradford factor and the furlough columns
 * are worked out again on every read. Holiday totals rest on a holiday year built from the stored
 * start day and month relative to today. Each contact-method text goes through
 * XContact.GetPrivateData with this contact's ID.
 */
using Garrora.Search;
using Core;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{

    /// <summary>
    /// Read-only staff record for lists and reports. Contact and address values marked private
    /// staff data go through XContact.GetPrivateData, and the holiday, absence and furlough totals
    /// are worked out from the child lists loaded in BuildResultSpecific.
    /// </summary>
    [XPrivateStaffData()]
    [System.ComponentModel.TypeDescriptionProviderAttribute(typeof(XClassificationTypeDescriptionProvider<XStaffContact>))]
    public class XStaffContact : XBase, IXClassifications
    {

        protected override string GetDatabaseTableName
        {
            // The table name is taken from the metadata held for TContact, so this read-only view
            // reads the same table as TContact.
            get { return TConst.ObjectMetadata[typeof(TContact)].DatabaseTable; }
        }

        #region "IXClassifications"

        public eClassificationTableName ClassificationTable
        {
            // Fixed to Contact, which matches the Contact literal that the ClassificationLinks
            // join uses for ForeignTable.
            get { return eClassificationTableName.Contact; }
        }

        /// <summary>
        /// The dependency attribute names ClassificationLinks and the link and user-value columns
        /// it relies on. BuildResultSpecific reads those links first.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Contact, "")]
        [XPropertyDependency("ClassificationLinks", "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText")]
        public TClassificationContainer ClassificationContainer { get; set; }

        /// <summary>
        /// Joins classification links by this contact's ID, with the table fixed to "Contact".
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Contact", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XClassificationLink> ClassificationLinks { get; set; }

        #endregion

        public override TSearch GetSearchObject()
        {
            // A new staff-specific search object is returned on every call; none is cached.
            return new TStaffContactSearch();
        }

        /// <summary>
        /// Each of the three display slots holds a ContactItemID and a GlobalSettingID. They are
        /// filled from ContactItemDisplaySerialization in BuildResultSpecific and passed in the
        /// same order to XContact.GetContactItemText by every contact-method property.
        /// </summary>
        public TContactItemDisplay ContactItemDisplayInfoItem1 { get; set; }

        public TContactItemDisplay ContactItemDisplayInfoItem2 { get; set; }

        public TContactItemDisplay ContactItemDisplayInfoItem3 { get; set; }

        /// <summary>
        /// A null or empty value leaves the display slots untouched in BuildResultSpecific. Any
        /// other value is parsed there by ContactItem.CalculateContactItemDisplayList.
        /// </summary>
        [XField("ContactItemDisplaySerialization")]
        public string ContactItemDisplaySerialization { get; set; }

        /// <summary>
        /// This and the other scalar fields below have private setters, and within this class they
        /// are assigned only in LoadDataSpecific, each from the reader column of the same name.
        /// </summary>
        [XField("Position")]
        [GarroraReportOptions(true, false, "Position")]
        public string Position { get; private set; }

        [XField("Engineer")]
        [GarroraReportOptions(true, false, "Engineer")]
        public bool Engineer { get; private set; }

        [XField("NoLongerEmployed")]
        [GarroraReportOptions(true, false, "No Longer Employed")]
        public bool NoLongerEmployed { get; private set; }

        [XField("Commissioned")]
        [GarroraReportOptions(true, false, "Commissioned")]
        public bool Commissioned { get; private set; }

        [XField("AccountManager")]
        [GarroraReportOptions(true, false, "Account Manager")]
        public bool AccountManager { get; private set; }

        [XField("DOB")]
        [GarroraReportOptions(true, false, "DOB")]
        public DateTime? DOB { get; private set; }

        [XField("StartDate")]
        [GarroraReportOptions(true, false, "Start Date")]
        public DateTime? StartDate { get; private set; }

        [XField("EndDate")]
        [GarroraReportOptions(true, false, "End Date")]
        public DateTime? EndDate { get; private set; }

        [XField("TrialEnd")]
        [GarroraReportOptions(true, false, "Trial End")]
        public DateTime? TrialEnd { get; private set; }

        /// <summary>
        /// A decimal, so half days can be held. It is the base from which
        /// HolidayRemainingThisPeriod subtracts the days taken, and the report options ask for a
        /// sum across rows.
        /// </summary>
        [XField("HolidayEntitlement")]
        [GarroraReportOptions(true, false, "Holiday Entitlement", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal HolidayEntitlement { get; private set; }

        /// <summary>
        /// With HolidayPeriodStartMonth, this gives the day and month on which the holiday year
        /// starts. If the column is not read, the day stays at the int default of 0, which no
        /// DateTime accepts, so ThisHolidayPeriodStart comes out null.
        /// </summary>
        [XField("HolidayPeriodStartDay")]
        public int HolidayPeriodStartDay { get; private set; }

        /// <summary>
        /// Held as a month name string. ThisHolidayPeriodStart turns it into a number with
        /// cUtils.GetMonthIntFromMonthString.
        /// </summary>
        [XField("HolidayPeriodStartMonth")]
        public string HolidayPeriodStartMonth { get; private set; }

        [XField("Salutation")]
        [GarroraReportOptions(true, false, "Salutation")]
        public string Salutation { get; private set; }

        [XField("FirstName")]
        [GarroraReportOptions(true, false, "First Name")]
        public string FirstName { get; private set; }

        [XField("Surname")]
        [GarroraReportOptions(true, false, "Surname")]
        public string Surname { get; private set; }

        /// <summary>
        /// DepartmentClassification names this field as its key, and Department reads that
        /// classification's Description.
        /// </summary>
        [XField("DepartmentID")]
        public int DepartmentID { get; private set; }

        [XPrecachedObjectProperty("DepartmentID", "")]
        public XClassification DepartmentClassification { get; private set; }

        [XPropertyDependency("this", "DepartmentClassification")]
        [GarroraReportOptions(true, true, "Dept")]
        public string Department
        {
            get
            {
                // An empty string, never null, when no department classification is loaded.
                if (DepartmentClassification != null)
                    return DepartmentClassification.Description;

                return "";
            }
        }

        /// <summary>
        /// Each _CACHED flag pairs with the backing field declared after it. Once the flag is true,
        /// the stored value is returned even if the source fields change later. Reading FullName
        /// before LoadDataSpecific has set the name parts therefore fixes whatever partial name
        /// existed at that moment.
        /// </summary>
        bool FullName_CACHED;
        string _FullName;
        [XPropertyDependency("this", "FirstName", "Salutation", "Surname")]
        [GarroraReportOptions(true, true, "Name")]
        public string FullName
        {
            get
            {
                // Computed once and cached. Missing parts leave inner double spaces but no leading
                // or trailing space after Trim. Example: no salutation gives "Jane Smith".
                if (!FullName_CACHED)
                {
                    StringBuilder sbFullName = new StringBuilder();

                    sbFullName.Append(this.Salutation);
                    sbFullName.Append(" ");
                    sbFullName.Append(this.FirstName);
                    sbFullName.Append(" ");
                    sbFullName.Append(this.Surname);

                    // When all three parts are null, the builder holds two spaces, and Trim turns
                    // them into an empty string rather than null.
                    _FullName = sbFullName.ToString().Trim();

                    FullName_CACHED = true;
                }

                return _FullName;
            }
        }
                
        bool AddressText_CACHED;
        string _AddressText;
        [GarroraReportOptions(true, false, "Address")]
        [XPropertyDependency("Address", "AddressOneLine", "PrivateStaffAddress")]
        [XPrivateStaffData()]
        public string AddressText
        {
            get
            {
                if (!AddressText_CACHED)
                {
                    // Starting from an empty string means a missing Address gives "" rather than
                    // null. In that case GetPrivateData is never called.
                    _AddressText = "";

                    if (Address != null)
                    {
                        // The address is cut down to one line and then passed through the
                        // private-data check with this contact's ID, which decides what is shown
                        // in place of a private staff address.
                        _AddressText = Address == null ? "" : this.Address.AddressOneLine;
                        // The private flag comes from the address row itself, not from a contact
                        // item. Address has a public setter, but changing it after the first read
                        // leaves the cached text as it was.
                        _AddressText = XContact.GetPrivateData(Address.PrivateStaffAddress, _AddressText, ID);
                    }

                    AddressText_CACHED = true;
                }

                return _AddressText;
            }
        }

        /// <summary>
        /// Only the address row marked as the current version is joined, and archived rows are
        /// allowed to match.
        /// </summary>
        [XForeignKey("Address", "ForeignID|ForeignTable|#LITERAL_BOOL#{true}", "ID|#LITERAL_STRING#[Contact]|CurrentVersion", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XAddress Address { get; set; }

        /// <summary>
        /// Joins the active contact items whose ForeignID equals this ID and whose ForeignTable
        /// equals the literal [Contact]. Every contact-method property below searches this one
        /// list.
        /// </summary>
        [XForeignKey("ContactItem", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Contact]", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XContactItem> ContactItems { get; private set; }

        /// <summary>
        /// The seven contact-method properties (telephone, fax, email, Facebook, LinkedIn, mobile,
        /// Twitter) share one pattern and differ only in the eContactMethod passed. Each caches its
        /// own result separately.
        /// </summary>
        bool TelephoneNumber_CACHED;
        string _TelephoneNumber;
        [XPropertyDependency("this", "ContactItemDisplaySerialization")]
        [XContactItemPropertyDependency(eContactMethod.Telephone, "ContactItems", "Value", "Value2", "ContactType", "Default", "PrivateStaffData")]
        [GarroraReportOptions(true, false, "Tel No")]
        [XPrivateStaffData()]
        public string TelephoneNumber
        {
            get
            {
                if (!TelephoneNumber_CACHED)
                {
                    bool isPrivate;
                    // Picks the telephone entry using the three display slots set up in
                    // BuildResultSpecific, so those slots have to be filled before this is first
                    // read. The private flag it returns decides whether GetPrivateData hides the
                    // text.
                    string text = XContact.GetContactItemText(eContactMethod.Telephone, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out isPrivate);

                    _TelephoneNumber = XContact.GetPrivateData(isPrivate, text, ID);

                    TelephoneNumber_CACHED = true;
                }

                return _TelephoneNumber;
            }
        }

        /// <summary>
        /// Same selection and private-data step as TelephoneNumber, using eContactMethod.Fax.
        /// </summary>
        bool FaxNumber_CACHED;
        string _FaxNumber;
        [XPropertyDependency("this", "ContactItemDisplaySerialization")]
        [XContactItemPropertyDependency(eContactMethod.Fax, "ContactItems", "Value", "Value2", "ContactType", "Default", "PrivateStaffData")]
        [GarroraReportOptions(true, false, "Fax No")]
        [XPrivateStaffData()]
        public string FaxNumber
        {
            get
            {
                if (!FaxNumber_CACHED)
                {
                    bool isPrivate;
                    // If ContactItems was not read, the null list is passed straight to
                    // GetContactItemText; this property makes no null check of its own.
                    string text = XContact.GetContactItemText(eContactMethod.Fax, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out isPrivate);

                    _FaxNumber = XContact.GetPrivateData(isPrivate, text, ID);

                    FaxNumber_CACHED = true;
                }

                return _FaxNumber;
            }
        }

        /// <summary>
        /// Same pattern as TelephoneNumber, using eContactMethod.Email.
        /// </summary>
        bool Email_CACHED;
        string _Email;
        [XPropertyDependency("this", "ContactItemDisplaySerialization")]
        [XContactItemPropertyDependency(eContactMethod.Email, "ContactItems", "Value", "Value2", "ContactType", "Default", "PrivateStaffData")]
        [GarroraReportOptions(true, false, "Email")]
        [XPrivateStaffData()]
        public string Email
        {
            get
            {
                if (!Email_CACHED)
                {
                    bool isPrivate;
                    // The display slots are read as they stand at the first read. Changing them
                    // afterwards does not change the cached email text.
                    string text = XContact.GetContactItemText(eContactMethod.Email, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out isPrivate);

                    _Email = XContact.GetPrivateData(isPrivate, text, ID);

                    Email_CACHED = true;
                }

                return _Email;
            }
        }

        /// <summary>
        /// Same pattern as TelephoneNumber, using eContactMethod.Facebook.
        /// </summary>
        bool Facebook_CACHED;
        string _Facebook;
        [XPropertyDependency("this", "ContactItemDisplaySerialization")]
        [XContactItemPropertyDependency(eContactMethod.Facebook, "ContactItems", "Value", "Value2", "ContactType", "Default", "PrivateStaffData")]
        [GarroraReportOptions(true, false, "Facebook")]
        [XPrivateStaffData()]
        public string Facebook
        {
            get
            {
                if (!Facebook_CACHED)
                {
                    bool isPrivate;
                    string text = XContact.GetContactItemText(eContactMethod.Facebook, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out isPrivate);

                    _Facebook = XContact.GetPrivateData(isPrivate, text, ID);

                    Facebook_CACHED = true;
                }

                return _Facebook;
            }
        }

        /// <summary>
        /// Same pattern as TelephoneNumber, using eContactMethod.LinkedIn.
        /// </summary>
        bool LinkedIn_CACHED;
        string _LinkedIn;
        [XPropertyDependency("this", "ContactItemDisplaySerialization")]
        [XContactItemPropertyDependency(eContactMethod.LinkedIn, "ContactItems", "Value", "Value2", "ContactType", "Default", "PrivateStaffData")]
        [GarroraReportOptions(true, false, "LinkedIn")]
        [XPrivateStaffData()]
        public string LinkedIn
        {
            get
            {
                if (!LinkedIn_CACHED)
                {
                    bool isPrivate;
                    string text = XContact.GetContactItemText(eContactMethod.LinkedIn, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out isPrivate);

                    _LinkedIn = XContact.GetPrivateData(isPrivate, text, ID);

                    LinkedIn_CACHED = true;
                }

                return _LinkedIn;
            }
        }

        /// <summary>
        /// Same pattern as TelephoneNumber, using eContactMethod.Mobile.
        /// </summary>
        bool MobileNumber_CACHED;
        string _MobileNumber;
        [XPropertyDependency("this", "ContactItemDisplaySerialization")]
        [XContactItemPropertyDependency(eContactMethod.Mobile, "ContactItems", "Value", "Value2", "ContactType", "Default", "PrivateStaffData")]
        [GarroraReportOptions(true, false, "Mobile")]
        [XPrivateStaffData()]
        public string MobileNumber
        {
            get
            {
                if (!MobileNumber_CACHED)
                {
                    bool isPrivate;
                    string text = XContact.GetContactItemText(eContactMethod.Mobile, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out isPrivate);

                    _MobileNumber = XContact.GetPrivateData(isPrivate, text, ID);

                    MobileNumber_CACHED = true;
                }

                return _MobileNumber;
            }
        }

        /// <summary>
        /// Same pattern as TelephoneNumber, using eContactMethod.Twitter.
        /// </summary>
        bool Twitter_CACHED;
        string _Twitter;
        [XPropertyDependency("this", "ContactItemDisplaySerialization")]
        [XContactItemPropertyDependency(eContactMethod.Twitter, "ContactItems", "Value", "Value2", "ContactType", "Default", "PrivateStaffData")]
        [GarroraReportOptions(true, false, "Twitter")]
        [XPrivateStaffData()]
        public string Twitter
        {
            get
            {
                if (!Twitter_CACHED)
                {
                    bool isPrivate;
                    string text = XContact.GetContactItemText(eContactMethod.Twitter, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3, out isPrivate);

                    _Twitter = XContact.GetPrivateData(isPrivate, text, ID);

                    Twitter_CACHED = true;
                }

                return _Twitter;
            }
        }

        bool ThisHolidayPeriodStart_CACHED;
        DateTime? _ThisHolidayPeriodStart;
        [XPropertyDependency("this", "HolidayPeriodStartDay", "HolidayPeriodStartMonth")]
        [GarroraReportOptions(true, false, "Holiday Period Start")]
        public DateTime? ThisHolidayPeriodStart
        {
            get
            {
                if (!ThisHolidayPeriodStart_CACHED)
                {
                    // Reset before the try so that a failed construction leaves null rather than a
                    // partial value.
                    _ThisHolidayPeriodStart = null;

                    // The month number is passed on unchecked, so any problem with it shows up
                    // only as the DateTime constructor throwing inside the try below.
                    int intMonth = cUtils.GetMonthIntFromMonthString(this.HolidayPeriodStartMonth);
                    // A day/month pair that is not a valid date (31 in a 30-day month, 29 Feb in a
                    // non-leap year, or a month string that gives no valid month number) makes the
                    // DateTime constructor throw ArgumentOutOfRangeException; it is swallowed so
                    // the start stays null and every holiday total built on it reads as zero.
                    try
                    {
                        // Builds the most recent anniversary of the holiday year start that is on
                        // or before today. Example: start 1 April, today 10 Feb 2024 gives 1 April
                        // 2024, which is after today, so it falls back to 1 April 2023.
                        _ThisHolidayPeriodStart = new DateTime(DateTime.Today.Year, intMonth, this.HolidayPeriodStartDay);
                        // Only a start strictly after today moves back a year, so on the
                        // anniversary itself the new period begins that day. Example: start 1
                        // April and today 1 April 2024 gives 1 April 2024. Example with a 29
                        // February start: today 10 January 2024 gives 29 Feb 2024, which is after
                        // today, and the fallback to 29 Feb 2023 then throws, so the start is
                        // null.
                        if (_ThisHolidayPeriodStart > DateTime.Today)
                            _ThisHolidayPeriodStart = new DateTime(DateTime.Today.Year - 1, intMonth, this.HolidayPeriodStartDay);
                    }
                    catch (ArgumentOutOfRangeException)
                    {

                    }
                    // The result, null included, is cached for the life of the object, so a record
                    // read just before midnight keeps the period it worked out then.
                    ThisHolidayPeriodStart_CACHED = true;
                }

                return _ThisHolidayPeriodStart;
            }
        }

        bool ThisHolidayPeriodEnd_CACHED;
        DateTime? _ThisHolidayPeriodEnd;
        [XPropertyDependency("this", "ThisHolidayPeriodStart")]
        [GarroraReportOptions(true, false, "Holiday Period End")]
        public DateTime? ThisHolidayPeriodEnd
        {
            get
            {
                if (!ThisHolidayPeriodEnd_CACHED)
                {
                    // AddYears moves 29 February to 28 February in a non-leap year. Example: a
                    // start of 29 Feb 2024 gives 28 Feb 2025 minus one day, so the end is 27 Feb
                    // 2025.
                    _ThisHolidayPeriodEnd = null;
                    // The end is the day before the next anniversary. Example: start 1 April 2023
                    // gives end 31 March 2024. A null start gives a null end.
                    if (this.ThisHolidayPeriodStart != null)
                        _ThisHolidayPeriodEnd = this.ThisHolidayPeriodStart.Value.AddYears(1).AddDays(-1);

                    ThisHolidayPeriodEnd_CACHED = true;
                }

                return _ThisHolidayPeriodEnd;
            }
        }

        /// <summary>
        /// Example: an entitlement of 25 with three all-day bookings and one other booking in the
        /// period gives 25 − 3.5 = 21.5.
        /// </summary>
        [XPropertyDependency("this", "HolidayEntitlement", "HolidayTakenThisPeriod")]
        [GarroraReportOptions(true, false, "Holiday Remaining (this period)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal HolidayRemainingThisPeriod
        {
            // Not cached, but it reads the cached taken total, so it can go negative when more
            // days are booked than the entitlement allows.
            get { return this.HolidayEntitlement - this.HolidayTakenThisPeriod; }
        }

        bool HolidayTakenThisPeriod_CACHED = false;
        decimal _HolidayTakenThisPeriod;
        /// <summary>
        /// The first dependency names the holiday list fields read in the loop; the second names
        /// the two period bounds the loop compares against.
        /// </summary>
        [XPropertyDependency("Holidays", "VacationDuration", "VacationDate")]
        [XPropertyDependency("this", "ThisHolidayPeriodStart", "ThisHolidayPeriodEnd")]
        [GarroraReportOptions(true, true, "Holiday Taken (this period)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal HolidayTakenThisPeriod
        {
            get
            {
                if (!HolidayTakenThisPeriod_CACHED)
                {
                    // A VacationDuration equal to the AllDay enum name counts as 1. Any other
                    // value, null included, counts as a half day. Example: two AllDay rows and one
                    // other row inside the period give 2.5.
                    _HolidayTakenThisPeriod = 0;

                    // Any null among the holiday list, start or end leaves the total at zero
                    // rather than throwing. Both bounds are inclusive and compare date parts only.
                    if (this.Holidays != null)
                        if (this.ThisHolidayPeriodStart != null)
                            if (this.ThisHolidayPeriodEnd != null)
                                foreach (XStaffVacation o in this.Holidays)
                                    if (o.VacationDate.Date >= this.ThisHolidayPeriodStart.Value)
                                        if (o.VacationDate.Date <= this.ThisHolidayPeriodEnd.Value)
                                            this._HolidayTakenThisPeriod += o.VacationDuration == TStaffVacation.eVacationDuration.AllDay.ToString() ? 1 : (decimal).5;

                    HolidayTakenThisPeriod_CACHED = true;
                }
                return _HolidayTakenThisPeriod;
            }
        }

        bool HolidayTakenPreviousPeriod_CACHED = false;
        decimal _HolidayTakenPreviousPeriod;
        [XPropertyDependency("Holidays", "VacationDuration", "VacationDate")]
        [XPropertyDependency("this", "ThisHolidayPeriodStart", "ThisHolidayPeriodEnd")]
        [GarroraReportOptions(true, true, "Holiday Taken (previous period)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal HolidayTakenPreviousPeriod
        {
            get
            {
                if (!HolidayTakenPreviousPeriod_CACHED)
                {
                    // Both bounds are the current period's bounds moved back one year with
                    // AddYears(-1). Example: 1 Apr 2023 to 31 Mar 2024 gives 1 Apr 2022 to 31 Mar
                    // 2023. The same day-counting rule as HolidayTakenThisPeriod applies. Because
                    // this is built from the current period, a null start or end leaves it at zero
                    // too.
                    _HolidayTakenPreviousPeriod = 0;

                    if (this.Holidays != null)
                        if (this.ThisHolidayPeriodStart != null)
                            if (this.ThisHolidayPeriodEnd != null)
                                foreach (XStaffVacation o in this.Holidays)
                                    if (o.VacationDate.Date >= this.ThisHolidayPeriodStart.Value.AddYears(-1))
                                        if (o.VacationDate.Date <= this.ThisHolidayPeriodEnd.Value.AddYears(-1))
                                            this._HolidayTakenPreviousPeriod += o.VacationDuration == TStaffVacation.eVacationDuration.AllDay.ToString() ? 1 : (decimal).5;

                    HolidayTakenPreviousPeriod_CACHED = true;
                }
                return _HolidayTakenPreviousPeriod;
            }
        }

        bool AbsentThisPeriod_CACHED = false;
        decimal _AbsentThisPeriod;
        [XPropertyDependency("AbsentList", "AbsentDuration", "AbsentDate")]
        [GarroraReportOptions(true, false, "Absent this year", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal AbsentThisPeriod
        {
            get
            {
                if (!AbsentThisPeriod_CACHED)
                {
                    _AbsentThisPeriod = 0;

                    if (this.AbsentList != null)
                    {
                        // Absences are counted by calendar year (1 January to 31 December), not by
                        // the holiday period, whatever the report label says about "period".
                        DateTime startOfThisYear = new DateTime(DateTime.Today.Year, 1, 1);
                        // The year end is 31 December of the current year. Absence dates are
                        // compared on their date part only, so any time of day on 31 December
                        // still counts.
                        DateTime endOfThisYear = startOfThisYear.AddYears(1).AddDays(-1);
                        // AbsentType is not checked here, so every type is counted. This total
                        // equals the authorised plus unauthorised totals only when every row in
                        // the year has one of those two type names. Durations use the same rule as
                        // holidays: AllDay counts as 1 and anything else as 0.5.
                        foreach (XStaffAbsent o in this.AbsentList)
                            if (o.AbsentDate.Date >= startOfThisYear 
                                && o.AbsentDate.Date <= endOfThisYear
                                )
                                _AbsentThisPeriod += o.AbsentDuration == TStaffAbsent.eAbsentDuration.AllDay.ToString() ? 1 : (decimal).5;
                    }

                    AbsentThisPeriod_CACHED = true;
                }
                return _AbsentThisPeriod;
            }
        }

        bool AbsentAuthThisPeriod_CACHED = false;
        decimal _AbsentAuthThisPeriod;
        [XPropertyDependency("AbsentList", "AbsentDuration", "AbsentDate", "AbsentType")]
        [GarroraReportOptions(true, false, "Absent this year (authorised)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal AbsentAuthThisPeriod
        {
            get
            {
                if (!AbsentAuthThisPeriod_CACHED)
                {
                    // Counts only rows in the calendar year whose AbsentType string exactly equals
                    // the Authorised enum name. Any other spelling or a null type is left out.
                    _AbsentAuthThisPeriod = 0;

                    if (this.AbsentList != null)
                    {
                        DateTime startOfThisYear = new DateTime(DateTime.Today.Year, 1, 1);
                        DateTime endOfThisYear = startOfThisYear.AddYears(1).AddDays(-1);
                        foreach (XStaffAbsent o in this.AbsentList)
                            if (o.AbsentDate.Date >= startOfThisYear
                                && o.AbsentDate.Date <= endOfThisYear
                                )
                                if (o.AbsentType == TStaffAbsent.eAbsentType.Authorised.ToString())
                                    _AbsentAuthThisPeriod += o.AbsentDuration == TStaffAbsent.eAbsentDuration.AllDay.ToString() ? 1 : (decimal).5;
                    }

                    AbsentAuthThisPeriod_CACHED = true;
                }
                return _AbsentAuthThisPeriod;
            }
        }

        bool AbsentUnAuthThisPeriod_CACHED = false;
        decimal _AbsentUnAuthThisPeriod;
        [XPropertyDependency("AbsentList", "AbsentDuration", "AbsentDate", "AbsentType")]
        [GarroraReportOptions(true, false, "Absent this year (un-authorised)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
        public decimal AbsentUnAuthThisPeriod
        {
            get
            {
                if (!AbsentUnAuthThisPeriod_CACHED)
                {
                    // Counts only rows in the calendar year whose AbsentType string exactly equals
                    // the Unauthorised enum name. The day and half-day rule matches
                    // AbsentThisPeriod.
                    _AbsentUnAuthThisPeriod = 0;

                    if (this.AbsentList != null)
                    {
                        DateTime startOfThisYear = new DateTime(DateTime.Today.Year, 1, 1);
                        DateTime endOfThisYear = startOfThisYear.AddYears(1).AddDays(-1);
                        foreach (XStaffAbsent o in this.AbsentList)
                            if (o.AbsentDate.Date >= startOfThisYear
                                && o.AbsentDate.Date <= endOfThisYear
                                )
                                if (o.AbsentType == TStaffAbsent.eAbsentType.Unauthorised.ToString())
                                    _AbsentUnAuthThisPeriod += o.AbsentDuration == TStaffAbsent.eAbsentDuration.AllDay.ToString() ? 1 : (decimal).5;
                    }

                    AbsentUnAuthThisPeriod_CACHED = true;
                }
                return _AbsentUnAuthThisPeriod;
            }
        }

        /// <summary>
        /// Not cached; it is worked out again on each read, against the current date.
        /// </summary>
        [GarroraReportOptions(true, false, "Bradford Factor")]
        [XPropertyDependency("AbsentList", "AbsentDate", "AbsentType")]
        public int? BradfordFactor
        {
            get
            {
                // Null, rather than zero, when the absence list was not loaded, so the report can
                // tell "no data" apart from "no absences".
                if (this.AbsentList == null)
                    return null;

                // AbsentDuration is not used in the filter, so half-day rows go to the calculation
                // like any other. The window runs back one year from today. Example: today 15 May
                // 2024 gives absences from 15 May 2023 to 15 May 2024. The true passed last is
                // handed on to TContact.CalcBradfordFactor unchanged.
                return TContact.CalcBradfordFactor(this.AbsentList.FindAll(
                    delegate (XStaffAbsent o)
                    {
                        // Takes unauthorised absences in the rolling year up to and including
                        // today, compared with full date and time rather than date only. The
                        // literal "Unauthorised" has to stay the same as the enum name used in the
                        // unauthorised total above.
                        return (o.AbsentType == "Unauthorised") && (o.AbsentDate >= DateTime.Today.AddYears(-1)) && (o.AbsentDate <= DateTime.Today);
                    }
                    ).ConvertAll(delegate (XStaffAbsent o)
                    {
                        // The list is handed over as IAbsent so the shared calculation on TContact
                        // can score it.
                        return o as Garrora.Interfaces.IAbsent;
                    }), true);
            }
        }

        /// <summary>
        /// Joins the active StaffVacation rows whose ContactID equals this ID. BuildResultSpecific
        /// reads them under the name Holidays, and both holiday totals loop over this list.
        /// </summary>
        [XForeignKey("StaffVacation", "ContactID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XStaffVacation> Holidays { get; private set; }

        /// <summary>
        /// Joins the active StaffAbsent rows whose ContactID equals this ID. The three
        /// calendar-year totals and BradfordFactor all read this list.
        /// </summary>
        [XForeignKey("StaffAbsent", "ContactID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XStaffAbsent> AbsentList { get; private set; }

        [GarroraReportOptions(true, false, "Furlough Ref")]
        [XPropertyDependency("FurloughList", "StartDate", "EndDate", "Ref")]
        public string FurloughRef
        {
            get
            {
                if (this.FurloughList != null)
                {
                    // A furlough counts as current when today falls within its start and end
                    // dates, both inclusive. When more than one overlaps, the one that ends last
                    // wins; the start date and end date properties use the same filter and
                    // ordering so the three columns describe the same row.
                    List<XStaffFurlough> listFurloughs = this.FurloughList.FindAll(delegate (XStaffFurlough o) { return o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date; }).OrderByDescending(x => x.EndDate).ToList();
                    // Example: two furloughs cover today, one ending 30 June and one ending 31
                    // July; the 31 July row's Ref is returned. OrderByDescending is a stable sort,
                    // so rows with the same end date keep their list order.
                    if (listFurloughs.Count > 0)
                    {
                        return listFurloughs[0].Ref;
                    }
                }
                // Empty, not null, both when the list was not read and when no furlough covers
                // today.
                return string.Empty;
            }
        }

        [GarroraReportOptions(true, false, "Furlough Start Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XPropertyDependency("FurloughList", "StartDate", "EndDate")]
        public DateTime? FurloughStartDate
        {
            get
            {
                if (this.FurloughList != null)
                {
                    // Worked out again on every read with the same filter and ordering as
                    // FurloughRef. A read just after midnight can therefore pick a different row
                    // than a read just before it.
                    List<XStaffFurlough> listFurloughs = this.FurloughList.FindAll(delegate (XStaffFurlough o) { return o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date; }).OrderByDescending(x => x.EndDate).ToList();
                    if (listFurloughs.Count > 0)
                    {
                        return listFurloughs[0].StartDate;
                    }
                }
                // Null when the list was not read or no furlough covers today. This stays in line
                // with FurloughRef returning an empty string in those cases.
                return null;
            }
        }

        [GarroraReportOptions(true, false, "Furlough End Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XPropertyDependency("FurloughList", "StartDate", "EndDate")]
        public DateTime? FurloughEndDate
        {
            get
            {
                if (this.FurloughList != null)
                {
                    // Same filter and ordering as FurloughRef and FurloughStartDate, so the end
                    // date shown belongs to the same row as the Ref.
                    List<XStaffFurlough> listFurloughs = this.FurloughList.FindAll(delegate (XStaffFurlough o) { return o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date; }).OrderByDescending(x => x.EndDate).ToList();
                    if (listFurloughs.Count > 0)
                    {
                        return listFurloughs[0].EndDate;
                    }
                }
                return null;
            }
        }

        [GarroraReportOptions(true, false, "Furloughed (in furlough period)")]
        [XPropertyDependency("FurloughList", "StartDate", "EndDate")]
        public bool IsFurloughed
        {
            get
            {
                // Exists stops at the first furlough that covers today. The weekday flags are not
                // consulted here.
                if (FurloughList != null)
                {
                    // True for any current furlough period, whichever weekdays it covers;
                    // IsFurloughedToday also checks the day of the week.
                    if (this.FurloughList.Exists(delegate (XStaffFurlough o) { return o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date; }))
                        return true;
                }
                return false;
            }
        }

        [GarroraReportOptions(true, false, "Furloughed Today")]
        [XPropertyDependency("FurloughList", "StartDate", "EndDate", "Monday", "Tuesday", "Wednesday", "Thursday", "Friday", "Saturday", "Sunday")]
        public bool IsFurloughedToday
        {
            get
            {
                if (FurloughList != null)
                {
                    // Only the first current furlough in list order decides the answer, and it
                    // does not use the latest-ending ordering that the Ref and date columns use.
                    foreach (XStaffFurlough oFurlough in this.FurloughList.FindAll(delegate (XStaffFurlough o) { return o.StartDate.Date <= DateTime.Today.Date && o.EndDate.Date >= DateTime.Today.Date; }))
                    {
                        if (oFurlough != null)
                        {
                            // The seven weekday flags of that furlough and today's DayOfWeek go to
                            // XStaffFurlough.FurloughedOnThisDay. Its answer is returned directly,
                            // whether true or false.
                            return XStaffFurlough.FurloughedOnThisDay(oFurlough.Monday, oFurlough.Tuesday, oFurlough.Wednesday, oFurlough.Thursday, oFurlough.Friday, oFurlough.Saturday, oFurlough.Sunday, DateTime.Today.DayOfWeek);
                        }
                    }
                }
                // False both when the list was not read and when no furlough covers today.
                return false;
            }
        }

        /// <summary>
        /// Joins the active StaffFurlough rows whose ContactID equals this ID. All five furlough
        /// properties above read this list.
        /// </summary>
        [XForeignKey("StaffFurlough", "ContactID", "ID", eXReadOption.Active, eXJoinType.LEFT)]
        public List<XStaffFurlough> FurloughList { get; private set; }

        /// <summary>
        /// Child lists and the address have to be read before the display slots are built, since
        /// the contact-item properties use both.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each ReadList call names its target property by a string that matches the property
            // names above, so renaming a property means changing that string as well.
            ReadList<XStaffContact, XClassificationLink>(path, stuff, "ClassificationLinks", true);

            ReadList<XStaffContact, XContactItem>(path, stuff, "ContactItems", true);
            ReadList<XStaffContact, XStaffVacation>(path, stuff, "Holidays", true);
            ReadList<XStaffContact, XStaffAbsent>(path, stuff, "AbsentList", true);
            ReadList<XStaffContact, XStaffFurlough>(path, stuff, "FurloughList", true);

            // Reads the single Address row set up by the Address foreign key, which is the current
            // version, with archived rows allowed.
            ReadSingleton<XStaffContact, XAddress>(path, stuff, "Address", true);

            // With no serialization the three slots are left as they are, which can be null, and
            // GetContactItemText gets nulls.
            if (!string.IsNullOrEmpty(ContactItemDisplaySerialization))
            {
                // Only the first three parsed entries are used; any further entries are ignored.
                List<TContactItemDisplay> list = ContactItem.CalculateContactItemDisplayList(ContactItemDisplaySerialization);

                // Slots that already exist are reused and overwritten rather than replaced.
                if (this.ContactItemDisplayInfoItem1 == null)
                    this.ContactItemDisplayInfoItem1 = new TContactItemDisplay(0, 0);

                if (this.ContactItemDisplayInfoItem2 == null)
                    this.ContactItemDisplayInfoItem2 = new TContactItemDisplay(0, 0);

                if (this.ContactItemDisplayInfoItem3 == null)
                    this.ContactItemDisplayInfoItem3 = new TContactItemDisplay(0, 0);

                // Slots past the end of the parsed list are reset to 0/0, so earlier values do not
                // carry over. Example: a list of one entry fills slot 1 and clears slots 2 and 3.
                if (list.Count > 0)
                {
                    // Slot 1 takes the IDs of the first parsed entry. Slots 2 and 3 follow the
                    // same pattern with the second and third entries.
                    this.ContactItemDisplayInfoItem1.ContactItemID = list[0].ContactItemID;
                    this.ContactItemDisplayInfoItem1.GlobalSettingID = list[0].GlobalSettingID;
                }
                else
                {
                    this.ContactItemDisplayInfoItem1.ContactItemID = 0;
                    this.ContactItemDisplayInfoItem1.GlobalSettingID = 0;
                }

                if (list.Count > 1)
                {
                    this.ContactItemDisplayInfoItem2.ContactItemID = list[1].ContactItemID;
                    this.ContactItemDisplayInfoItem2.GlobalSettingID = list[1].GlobalSettingID;
                }
                else
                {
                    this.ContactItemDisplayInfoItem2.ContactItemID = 0;
                    this.ContactItemDisplayInfoItem2.GlobalSettingID = 0;
                }

                if (list.Count > 2)
                {
                    this.ContactItemDisplayInfoItem3.ContactItemID = list[2].ContactItemID;
                    this.ContactItemDisplayInfoItem3.GlobalSettingID = list[2].GlobalSettingID;
                }
                else
                {
                    this.ContactItemDisplayInfoItem3.ContactItemID = 0;
                    this.ContactItemDisplayInfoItem3.GlobalSettingID = 0;
                }
            }
        }

        /// <summary>
        /// Each case hands XAssignValue the field's current value and the reader value at the
        /// column's ordinal, and stores the result back in the same field.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only columns named here are loaded; any other column is ignored. XAssignValue gets
            // the current value, which it may keep when the reader value is DBNull.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                // The match on FieldName is exact and case-sensitive. A column whose name differs
                // only in case falls through the switch and is not loaded.
                switch (fi.FieldName)
                {
                    case "Position":
                        this.Position = XAssignValue<string>(this.Position, dr[fi.Ordinal]);
                        break;
                    case "Engineer":
                        this.Engineer = XAssignValue<bool>(this.Engineer, dr[fi.Ordinal]);
                        break;
                    case "NoLongerEmployed":
                        NoLongerEmployed = XAssignValue<bool>(NoLongerEmployed, dr[fi.Ordinal]);
                        break;
                    case "Commissioned":
                        this.Commissioned = XAssignValue<bool>(this.Commissioned, dr[fi.Ordinal]);
                        break;
                    case "AccountManager":
                        this.AccountManager = XAssignValue<bool>(this.AccountManager, dr[fi.Ordinal]);
                        break;
                    case "DOB":
                        this.DOB = XAssignValue<DateTime?>(this.DOB, dr[fi.Ordinal]);
                        break;
                    case "StartDate":
                        StartDate = XAssignValue<DateTime?>(this.StartDate, dr[fi.Ordinal]);
                        break;
                    case "EndDate":
                        EndDate = XAssignValue<DateTime?>(this.EndDate, dr[fi.Ordinal]);
                        break;
                    case "TrialEnd":
                        TrialEnd = XAssignValue<DateTime?>(this.TrialEnd, dr[fi.Ordinal]);
                        break;
                    case "HolidayEntitlement":
                        this.HolidayEntitlement = XAssignValue<decimal>(this.HolidayEntitlement, dr[fi.Ordinal]);
                        break;
                    case "Salutation":
                        this.Salutation = XAssignValue<string>(this.Salutation, dr[fi.Ordinal]);
                        break;
                    case "FirstName":
                        this.FirstName = XAssignValue<string>(this.FirstName, dr[fi.Ordinal]);
                        break;
                    case "Surname":
                        this.Surname = XAssignValue<string>(this.Surname, dr[fi.Ordinal]);
                        break;
                    case "DepartmentID":
                        this.DepartmentID = XAssignValue<int>(this.DepartmentID, dr[fi.Ordinal]);
                        break;
                    case "HolidayPeriodStartDay":
                        // When this column is absent from the field list, the day stays 0, which
                        // ThisHolidayPeriodStart turns into a null start.
                        this.HolidayPeriodStartDay = XAssignValue<int>(this.HolidayPeriodStartDay, dr[fi.Ordinal]);
                        break;
                    case "HolidayPeriodStartMonth":
                        this.HolidayPeriodStartMonth = XAssignValue<string>(this.HolidayPeriodStartMonth, dr[fi.Ordinal]);
                        break;
                    case "ContactItemDisplaySerialization":
                        // This has to be loaded before BuildResultSpecific runs, because that
                        // method parses it into the three display slots.
                        this.ContactItemDisplaySerialization = XAssignValue<string>(this.ContactItemDisplaySerialization, dr[fi.Ordinal]);
                        break;
                }
            }
        }
        
    }
}
