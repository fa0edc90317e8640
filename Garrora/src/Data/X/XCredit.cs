/*
 * Holds one credit row for reporting. LoadDataSpecific copies the requested columns from a
 * DbDataReader. BuildResultSpecific reads the related company, user, address, print record,
 * linker, note and item group objects by property name. Attribute-driven precaching fills
 * Currency, DefaultCurrency and FinancialYearStartsMonth. The attributes on each property give the
 * report engine its source column, the other properties it needs loaded, its label and its
 * aggregates. Most costly derived getters keep their first result behind a matching _CACHED flag,
 * so their inputs must be loaded before the first read. Money columns convert into DefaultCurrency
 * through Utils.ConvertBetweenExchangeRates, and every invoice column reads the merged
 * EffectiveInvoiceLinkers.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

using Garrora.Interfaces;
using Garrora.ReportClasses;
using Garrora.Search;
using static Garrora.Printing.PrintEngine;

namespace Garrora.Data.X
{
    /// <summary>
    /// Read-only reporting view of one credit. Values are filled by LoadDataSpecific and
    /// BuildResultSpecific. Most derived columns are computed on first read and cached for the
    /// lifetime of the object.
    /// </summary>
    public class XCredit : XBase, IXPreloadNotes, IPrintable, INumberedDocument
    {
        /// <summary>
        /// Filled from CurrencyID by the precache step; CurrencyID must be loaded for this to
        /// resolve.
        /// </summary>
        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency { get; private set; }

        #region Private backing fields
        /// <summary>
        /// Backing store for Notes. Nothing in this class assigns it apart from the Notes setter,
        /// so it stays null until that setter runs, and CreditNotes_PlainText hands whatever it
        /// holds to XBase.BuildNote.
        /// </summary>
        private List<XNote> _Notes;

        /// <summary>
        /// Passed by ref to XBase.BuildNote, which may change it. Because CreditNotes_PlainText
        /// caches its text, BuildNote runs at most once per object, so the flag only carries state
        /// within that one call.
        /// </summary>
        private bool Notes_Sorted;

        /// <summary>
        /// Holds the note text built by CreditNotes_PlainText. The field keeps its name as it
        /// stands, and it is read only together with CreditNotes_CACHED.
        /// </summary>
        private string _CrediteNotes;
        private bool CreditNotes_CACHED;

        /// <summary>
        /// Each value field from here on is paired with a _CACHED flag. The flag, not a zero or
        /// null test, records that the value has been worked out, because 0, false, null and "" are
        /// all real results that must not trigger a second computation.
        /// </summary>
        private decimal _CarriageNativeCurrency;
        private bool CarriageNativeCurrency_CACHED;

        /// <summary>
        /// Gross total in the default currency. It is derived from the nett and tax totals, not
        /// read from a column.
        /// </summary>
        private decimal _TotalGrossStoredNativeCurrency;
        private bool TotalGrossStoredNativeCurrency_CACHED;

        private decimal _TotalNettStoredNativeCurrency;
        private bool TotalNettStoredNativeCurrency_CACHED;

        private decimal _TotalTaxStoredNativeCurrency;
        private bool TotalTaxStoredNativeCurrency_CACHED;

        /// <summary>
        /// Domestic reverse charge in the default currency. It is kept apart from the gross total,
        /// which leaves DRC out.
        /// </summary>
        private decimal _TotalDRCStoredNativeCurrency;
        private bool TotalDRCStoredNativeCurrency_CACHED;

        /// <summary>
        /// The three print flags start false and keep false when PrintRecords was never loaded.
        /// </summary>
        private bool _IsPrinted;
        private bool IsPrinted_CACHED;

        private bool _IsPDF;
        private bool IsPDF_CACHED;

        private bool _IsEmailed;
        private bool IsEmailed_CACHED;

        /// <summary>
        /// Cached joined strings for project and invoice numbers. When no linker supplies a value
        /// they hold "", never null, once computed.
        /// </summary>
        private string _ProjectNumber;
        private bool ProjectNumber_CACHED;

        private string _InvoiceNumber;
        private bool InvoiceNumber_CACHED;

        /// <summary>
        /// Nullable so that null can be cached as the answer meaning "no single invoice date".
        /// </summary>
        private DateTime? _InvoiceDate;
        private bool InvoiceDate_CACHED;

        /// <summary>
        /// Three states: true, false, or null when the linkers disagree. False is also the answer
        /// when no linker carries a flag.
        /// </summary>
        private bool? _InvoicePaid;
        private bool InvoicePaid_CACHED;

        private DateTime? _InvoicePaidDate;
        private bool InvoicePaidDate_CACHED;

        /// <summary>
        /// The three invoice totals stay null after computing when no linker has a value for that
        /// total.
        /// </summary>
        private decimal? _InvoiceTotalNettNativeCurrency;
        private bool InvoiceTotalNettNativeCurrency_CACHED;

        private decimal? _InvoiceTotalGrossNativeCurrency;
        private bool InvoiceTotalGrossNativeCurrency_CACHED;

        private decimal? _InvoiceTotalTaxNativeCurrency;
        private bool InvoiceTotalTaxNativeCurrency_CACHED;

        /// <summary>
        /// The merged linker list, or null when none of the three source lists was loaded.
        /// </summary>
        private List<XVInvoiceLinker> _EffectiveInvoiceLinkers;
        private bool EffectiveInvoiceLinkers_CACHED;
        #endregion Private backing fields

        /// <summary>
        /// Read on each access, with no caching here. It goes through the same TCredit type that
        /// GetTBaseType returns.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            // The table name comes from the metadata registered for TCredit, so this record and
            // the matching T class always read the same table.
            get { return TConst.ObjectMetadata[typeof(TCredit)].DatabaseTable; }
        }

        /// <summary>
        /// Forwards every argument unchanged to the generic XBase.RunReport, with XCredit as the
        /// row type, so the report rows are XCredit objects.
        /// </summary>
        public override System.Collections.IList RunReport(Garrora.ReportClasses.TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return XBase.RunReport<XCredit>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Returns a new TCreditSearch on each call, so callers never share one search object.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TCreditSearch();
        }

        #region Class Properties
        /// <summary>
        /// Must name the same T class that GetDatabaseTableName reads its metadata from, or the
        /// search type and the table would refer to different records.
        /// </summary>
        public override Type GetTBaseType()
        {
            return typeof(TCredit);
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                // The parts of this field name are separated by "|"; it names the search key
                // column used when building searches for this record.
                return "ID|(int)|Credit|ID";
            }
        }

        /// <summary>
        /// Returns the bare number without Prefix, so credit 42 with prefix "CR" gives 42.
        /// FullCreditNumber is the prefixed form.
        /// </summary>
        public int GetDocumentNumber()
        {
            return CreditNumber;
        }

        /// <summary>
        /// Taking the name from a lambda instead of a string literal keeps the returned name in
        /// step with the CreditNumber property if that property is renamed.
        /// </summary>
        public string GetDocumentNumberPropertyName()
        {
            return GetPropertyName(() => CreditNumber);
        }

        /// <summary>
        /// Built on every read and not cached. Its dependency attribute makes sure CreditNumber and
        /// Prefix are both loaded whenever this column is requested.
        /// </summary>
        [GarroraReportOptions(true, false, "Credit No (Prefixed)")]
        [XPropertyDependency("this", new string[] { "CreditNumber", "Prefix" })]
        public string FullCreditNumber
        {
            get
            {
                // A null or empty prefix gives the bare number, so credit 42 with prefix "CR"
                // shows "CR42" and without a prefix shows "42".
                if (!string.IsNullOrEmpty(Prefix))
                    return Prefix + CreditNumber.ToString();
                else
                    return CreditNumber.ToString();
            }
        }

        /// <summary>
        /// Stays 0 until LoadDataSpecific assigns it from the CreditNumber column.
        /// </summary>
        [GarroraReportOptions(true, true, "Credit No")]
        [XField("CreditNumber")]
        public int CreditNumber { get; private set; }

        [GarroraReportOptions(true, false)]
        [XField("Prefix")]
        [XGroupable]
        public string Prefix { get; private set; }

        /// <summary>
        /// The credit's own stored paid flag. InvoicePaid is a separate value, gathered from the
        /// linked invoices.
        /// </summary>
        [GarroraReportOptions(true, true)]
        [XField("Paid")]
        [XGroupable]
        public bool Paid { get; private set; }

        /// <summary>
        /// Offers only MIN and MAX aggregates, unlike the money columns, which also offer AVG and
        /// SUM.
        /// </summary>
        [GarroraReportOptions(true, true, "Paid Date")]
        [XField("PaidDate")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? PaidDate { get; private set; }

        /// <summary>
        /// Nullable, so a credit with no date gives a blank FinancialYear. It is groupable, and
        /// offers MIN and MAX aggregates.
        /// </summary>
        [GarroraReportOptions(true, true, "Date")]
        [XField("CreditDate")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [XGroupable]
        public DateTime? CreditDate { get; private set; }

        /// <summary>
        /// Comes from system settings, not from the credit row; FinancialYear reads it.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.FinancialYearStartsMonth)]
        public int FinancialYearStartsMonth { get; private set; }

        /// <summary>
        /// This column needs both CreditDate and FinancialYearStartsMonth loaded, which its
        /// dependency attribute requests.
        /// </summary>
        [GarroraReportOptions(true, false, "Financial Year")]
        [XPropertyDependency("this", new string[] { "CreditDate", "FinancialYearStartsMonth" })]
        public string FinancialYear
        {
            // Recomputed on each read. With the year starting in month 12, 15 November 2021 gives
            // "2020/2021" and 15 December 2021 gives "2021/2022".
            get
            {
                if (CreditDate.HasValue)
                {
                    // A date before the starting month belongs to the year that began the calendar
                    // year before. With the year starting in month 4, 15 March 2021 gives
                    // "2020/2021" and 15 April 2021 gives "2021/2022". When
                    // FinancialYearStartsMonth is 1 or less, every date falls in the second
                    // branch.
                    if (CreditDate.Value.Month < this.FinancialYearStartsMonth)
                        return (CreditDate.Value.Year - 1).ToString() + "/" + CreditDate.Value.Year.ToString();
                    else
                        return CreditDate.Value.Year.ToString() + "/" + (CreditDate.Value.Year + 1).ToString();
                }
                else
                {
                    // A credit with no date has no financial year, so the column is blank.
                    return string.Empty;
                }
            }
        }

        /// <summary>
        /// The source currency passed to every conversion into DefaultCurrency, and also the key
        /// the precache step uses to fill Currency.
        /// </summary>
        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        /// <summary>
        /// The source rate handed to Utils.ConvertBetweenExchangeRates together with CurrencyID.
        /// The target rate comes from DefaultCurrency.
        /// </summary>
        [GarroraReportOptions(true, false, "Exchange Rate")]
        [XField("ExchangeRate")]
        public decimal ExchangeRate { get; private set; }

        /// <summary>
        /// Stored in the credit's own currency. TotalTaxStoredNativeCurrency converts it, and
        /// TotalGrossStored adds it to the nett total.
        /// </summary>
        [XField("TotalTax")]
        public decimal TotalTaxStored { get; private set; }

        /// <summary>
        /// Read from the TotalDRC column. It is converted on its own and is never added into the
        /// gross total.
        /// </summary>
        [XField("TotalDRC")]
        public decimal TotalDRCStored { get; private set; }

        /// <summary>
        /// Stored in the credit's own currency and filled from the TotalNett column;
        /// LoadDataSpecific matches columns by database name, not by property name.
        /// </summary>
        [XField("TotalNett")]
        public decimal TotalNettStored { get; private set; }

        [GarroraReportOptions(true, false, "Accounts Description")]
        [XField("AccountsDescription")]
        [XGroupable]
        public string AccountsDescription { get; private set; }

        /// <summary>
        /// The raw integer from the PostedAccounts column. PostedAccounts turns it into a bool, and
        /// both carry the label "Posted".
        /// </summary>
        [GarroraReportOptions(true, false, "Posted")]
        [XField("PostedAccounts")]
        [XGroupable]
        public int PostedAccounts_int { get; private set; }

        [GarroraReportOptions(true, false, "Posted")]
        [XPropertyDependency("this", new string[] { "PostedAccounts_int" })]
        public bool PostedAccounts
        {
            get
            {
                // Any non-zero stored value counts as posted, not only 1.
                return (this.PostedAccounts_int != 0);
            }
        }

        /// <summary>
        /// Offers only MIN and MAX aggregates; nothing in this class ties it to PostedAccounts.
        /// </summary>
        [GarroraReportOptions(true, false, "Posted Date")]
        [XField("PostedAccountsDate")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? PostedAccountsDate { get; private set; }

        [GarroraReportOptions(true, true, "Cust Ref")]
        [XField("OrderReference")]
        [XGroupable]
        public string OrderReference { get; private set; }

        /// <summary>
        /// A stored reference on the credit row. It is distinct from InvoiceNumber, which is built
        /// from the linked invoices.
        /// </summary>
        [GarroraReportOptions(true, true, "Our Ref")]
        [XField("InvoiceReference")]
        [XGroupable]
        public string InvoiceReference { get; private set; }

        /// <summary>
        /// The dependency asks for AccountManagerShortName on Company, so that field is loaded
        /// together with the company.
        /// </summary>
        [GarroraReportOptions(true, false, "Account Manager")]
        [XPropertyDependency("Company", new string[] { "AccountManagerShortName" })]
        [XGroupable]
        public string AccountManager
        {
            get
            {
                // Without a linked company, text columns show "" and numeric ones show null, so
                // grouping puts such credits in one blank group.
                if (this.Company != null)
                    return Company.AccountManagerShortName;
                else
                    return "";
            }
        }

        /// <summary>
        /// The key the precache step uses to fill InvoiceCategoryClassification.
        /// </summary>
        [XField("InvoiceCategoryClassificationID")]
        public int InvoiceCategoryClassificationID { get; private set; }

        [XPrecachedObjectProperty("InvoiceCategoryClassificationID", "")]
        public XClassification InvoiceCategoryClassification { get; private set; }

        /// <summary>
        /// Depends on both the ID and the precached object, so asking for this column loads the ID
        /// that the precache step needs.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Category")]
        [XPropertyDependency("this", new string[] { "InvoiceCategoryClassificationID", "InvoiceCategoryClassification" })]
        public string InvoiceCategoryString
        {
            get
            {
                // A category ID with no matching classification shows as blank.
                if (InvoiceCategoryClassification != null)
                    return this.InvoiceCategoryClassification.Description;
                else
                    return "";
            }
        }

        /// <summary>
        /// Carriage in the credit's own currency. CarriageNativeCurrency converts it.
        /// </summary>
        [XField("Carriage")]
        public decimal Carriage { get; private set; }

        /// <summary>
        /// The precache list is keyed on this credit's ID together with the literal table name
        /// "[Credit]".
        /// </summary>
        [XPrecachedListProperty("ID", "[Credit]")]
        public List<XNote> Notes
        {
            get { return _Notes; }
            private set { _Notes = value; }
        }

        /// <summary>
        /// This list is read by the preload step; the Notes property is filled separately from the
        /// precached list attribute.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Credit]", eXReadOption.Active)]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// Always false. It exists only so its dependency attribute makes the note columns named
        /// here get loaded with Notes_FORPRELOAD.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", new string[] { "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName" })]
        public bool Notes_FORPRELOAD_Thing { get { return false; } }

        /// <summary>
        /// It depends only on Notes, not on Notes_FORPRELOAD, so its text reflects whatever list
        /// the precache step put into Notes.
        /// </summary>
        [GarroraReportOptions(true, true, "Credit Notes")]
        [XPropertyDependency("this", new string[] { "Notes" })]
        public string CreditNotes_PlainText
        {
            get
            {
                // The note text is built once, then cached. Notes_Sorted is passed by ref so that
                // BuildNote can record whether the list has already been sorted.
                if (!CreditNotes_CACHED)
                {
                    // BuildNote receives Notes exactly as loaded, including null when no notes
                    // were precached.
                    _CrediteNotes = XBase.BuildNote(Notes, false, "", ref Notes_Sorted);
                    CreditNotes_CACHED = true;
                }
                return _CrediteNotes;
            }
        }

        /// <summary>
        /// Its dependency lists every input of the conversion: DefaultCurrency, Carriage,
        /// CurrencyID and ExchangeRate.
        /// </summary>
        [GarroraReportOptions(true, false, "Carriage", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "Carriage", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal CarriageNativeCurrency
        {
            get
            {
                if (!CarriageNativeCurrency_CACHED)
                {
                    // Without a default currency the cached value stays at the decimal default of
                    // 0, and the cache flag is still set, so later reads keep returning 0 even if
                    // DefaultCurrency is set afterwards.
                    if (DefaultCurrency != null)
                    {
                        // Converts from the credit's currency and rate to the default currency.
                        // Carriage itself is kept in the credit's own currency.
                        _CarriageNativeCurrency = Utils.ConvertBetweenExchangeRates(Carriage, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    // The flag is set outside the DefaultCurrency test, so a missing default
                    // currency is cached as a result too.
                    CarriageNativeCurrency_CACHED = true;
                }
                return _CarriageNativeCurrency;
            }
        }

        /// <summary>
        /// Has no XField, so no column backs it. It is recomputed on every read and not cached.
        /// </summary>
        [XPropertyDependency("this", new string[] { "TotalNettStored", "TotalTaxStored" })]
        public decimal TotalGrossStored
        {
            get
            {
                // The gross total is not a stored column; it is rebuilt as nett plus tax. Nett 100
                // with tax 20 gives 120. DRC is not part of it.
                return this.TotalNettStored + this.TotalTaxStored;
            }
        }

        /// <summary>
        /// A TCurrency, not an XCurrency. Its ID and ExchangeRate are the target of every
        /// native-currency conversion in this class.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        /// <summary>
        /// Depends on TotalGrossStored, which in turn depends on the nett and tax totals, so those
        /// get loaded as well.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalGrossStored", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalGrossStoredNativeCurrency
        {
            get
            {
                if (!TotalGrossStoredNativeCurrency_CACHED)
                {
                    // The same rule as carriage: with no default currency this caches 0 for the
                    // object's lifetime.
                    if (DefaultCurrency != null)
                    {
                        // Conversion uses the gross total built above from the credit's own
                        // currency and rate into the default currency's ID and rate.
                        _TotalGrossStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalGrossStored, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    // Set whether or not DefaultCurrency was present, so the conversion is
                    // attempted only once per object.
                    TotalGrossStoredNativeCurrency_CACHED = true;
                }
                return _TotalGrossStoredNativeCurrency;
            }
        }

        /// <summary>
        /// The join key for Company, which the foreign key matches against the company's ID.
        /// </summary>
        [XField("CompanyID")]
        public int CompanyID { get; private set; }

        /// <summary>
        /// Read with ActiveAndArchived, unlike PrintRecords, Notes_FORPRELOAD and ItemGroups, which
        /// use Active.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived)]
        public XCompany Company { get; private set; }

        /// <summary>
        /// Returns null without a company, unlike the text columns, which return "".
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Company", new string[] { "ClassificationContainer" })]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                if (this.Company != null)
                    return this.Company.ClassificationContainer;
                else
                    return null;
            }
        }

        /// <summary>
        /// Each address column depends on just the one Address field it reads, so only the fields
        /// asked for get loaded.
        /// </summary>
        [GarroraReportOptions(true, true, "Address")]
        [XPropertyDependency("Address", new string[] { "AddressOneLine" })]
        public string AddressTextOneLine
        {
            get
            {
                if (this.Address != null)
                    return this.Address.AddressOneLine;
                else
                    return "";
            }
        }

        [GarroraReportOptions(true, false, "Address")]
        [XPropertyDependency("Address", new string[] { "Description" })]
        [XGroupable]
        public string AddressDescription
        {
            get
            {
                if (this.Address != null)
                    return this.Address.Description;
                else
                    return "";
            }
        }

        /// <summary>
        /// Joined on the CreditAddressID column against the address ID.
        /// </summary>
        [XForeignKey("Address", "ID", "CreditAddressID", eXReadOption.ActiveAndArchived)]
        public XAddress Address { get; private set; }

        [GarroraReportOptions(true, true, "Address Line 1")]
        [XPropertyDependency("Address", new string[] { "Line1" })]
        [XGroupable]
        public string AddressLine1
        {
            get
            {
                if (this.Address != null)
                    return this.Address.Line1;
                else
                    return "";
            }
        }
        
        /// <summary>
        /// A blank postcode and a missing address both show as "", so grouping cannot tell them
        /// apart.
        /// </summary>
        [GarroraReportOptions(true, true, "Postcode")]
        [XPropertyDependency("Address", new string[] { "Postcode" })]
        [XGroupable]
        public string Postcode
        {
            get
            {
                if (this.Address != null)
                    return this.Address.Postcode;
                else
                    return "";
            }
        }

        [GarroraReportOptions(true, true, "Town")]
        [XPropertyDependency("Address", new string[] { "Town" })]
        [XGroupable]
        public string Town
        {
            get
            {
                if (this.Address != null)
                    return this.Address.Town;
                else
                    return "";
            }
        }

        /// <summary>
        /// The delivery columns read DeliveryAddress, a separate XAddress object from Address, and
        /// fall back to "" when it is null.
        /// </summary>
        [GarroraReportOptions(true, false, "Delivery Address")]
        [XPropertyDependency("DeliveryAddress", new string[] { "AddressOneLine" })]
        [XGroupable]
        public string DeliveryAddressTextOneLine
        {
            get
            {
                if (this.DeliveryAddress != null)
                    return this.DeliveryAddress.AddressOneLine;
                else
                    return "";
            }
        }

        [GarroraReportOptions(true, false, "Delivery Address Desc")]
        [XPropertyDependency("DeliveryAddress", new string[] { "Description" })]
        [XGroupable]
        public string DeliveryAddressDescription
        {
            get
            {
                if (this.DeliveryAddress != null)
                    return this.DeliveryAddress.Description;
                else
                    return "";
            }
        }

        /// <summary>
        /// Uses the combined description-and-address text that the address object provides.
        /// </summary>
        [GarroraReportOptions(true, false, "Delivery Address (incl. Desc))")]
        [XPropertyDependency("DeliveryAddress", new string[] { "DescriptionAndAddressOneLine" })]
        [XGroupable]
        public string DeliveryAdressAndDescription
        {
            get
            {
                if (this.DeliveryAddress != null)
                    return this.DeliveryAddress.DescriptionAndAddressOneLine;
                else
                    return "";
            }
        }

        /// <summary>
        /// Joined on the DeliveryAddressID column. It uses the same XAddress type as Address but
        /// holds a different object.
        /// </summary>
        [XForeignKey("Address", "ID", "DeliveryAddressID", eXReadOption.ActiveAndArchived)]
        public XAddress DeliveryAddress { get; private set; }

        [GarroraReportOptions(true, true, "Customer Account Code")]
        [XPropertyDependency("Company", new string[] { "CustomerAccountCode" })]
        public string CompanyAccountCode
        {
            get
            {
                if (this.Company != null)
                    return this.Company.CustomerAccountCode;
                else
                    return "";
            }
        }

        [GarroraReportOptions(true, true, "Customer")]
        [XPropertyDependency("Company", new string[] { "DisplayName" })]
        [XGroupable]
        public string CompanyName
        {
            get
            {
                if (this.Company != null)
                    return this.Company.DisplayName;
                else
                    return "";
            }
        }

        /// <summary>
        /// A number, so it is null rather than "" when there is no company.
        /// </summary>
        [GarroraReportOptions(true, false, "Customer Accounts Dept")]
        [XPropertyDependency("Company", new string[] { "AccountsDepartment" })]
        public int? CompanyAccountsDepartment
        {
            get
            {
                if (this.Company != null)
                    return Company.AccountsDepartment;
                else
                    return null;
            }
        }

        /// <summary>
        /// Returns string.Empty, the same value as the "" used by the other company text columns.
        /// </summary>
        [GarroraReportOptions(true, false, "Customer Nominal Code")]
        [XPropertyDependency("Company", new string[] { "CustomerNominalCode" })]
        public string CustomerNominalCode
        {
            get
            {
                if (this.Company != null)
                    return this.Company.CustomerNominalCode;
                else
                    return string.Empty;
            }
        }

        /// <summary>
        /// Null when there is no company; the value itself is passed through from the company.
        /// </summary>
        [GarroraReportOptions(true, false, "Customer Tax Code (General)")]
        [XPropertyDependency("Company", new string[] { "GeneralVATCode" })]
        public int? CustomerGeneralTaxCode
        {
            get
            {
                if (this.Company != null)
                    return Company.GeneralVATCode;
                else
                    return null;
            }
        }

        /// <summary>
        /// Converts TotalNettStored from CurrencyID and ExchangeRate into DefaultCurrency's ID and
        /// rate. Like the other converted totals, it offers AVG, MIN, MAX and SUM.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalNettStored", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalNettStoredNativeCurrency
        {
            get
            {
                if (!TotalNettStoredNativeCurrency_CACHED)
                {
                    // With no default currency this caches 0 and never retries.
                    if (DefaultCurrency != null)
                    {
                        // Computed once; any later change to the inputs does not reach the cached
                        // value.
                        _TotalNettStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalNettStored, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalNettStoredNativeCurrency_CACHED = true;
                }
                return _TotalNettStoredNativeCurrency;
            }
        }

        /// <summary>
        /// The same pattern as the nett total, applied to TotalTaxStored.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalTaxStored", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalTaxStoredNativeCurrency
        {
            get
            {
                if (!TotalTaxStoredNativeCurrency_CACHED)
                {
                    // With no default currency this caches 0 and never retries.
                    if (DefaultCurrency != null)
                    {
                        _TotalTaxStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalTaxStored, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalTaxStoredNativeCurrency_CACHED = true;
                }
                return _TotalTaxStoredNativeCurrency;
            }
        }

        /// <summary>
        /// The same pattern, applied to TotalDRCStored. This amount is never part of
        /// TotalGrossStoredNativeCurrency.
        /// </summary>
        [GarroraReportOptions(true, false, "Domestic Reverse Charge", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalDRCStored", "CurrencyID", "ExchangeRate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalDRCStoredNativeCurrency
        {
            get
            {
                if (!TotalDRCStoredNativeCurrency_CACHED)
                {
                    // With no default currency this caches 0 and never retries.
                    if (DefaultCurrency != null)
                    {
                        _TotalDRCStoredNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalDRCStored, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalDRCStoredNativeCurrency_CACHED = true;
                }
                return _TotalDRCStoredNativeCurrency;
            }
        }

        /// <summary>
        /// Blank when no creating user was read.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        [XPropertyDependency("CreatedByUser", new string[] { "DisplayName" })]
        [XGroupable]
        public string CreatedByUserText
        {
            get
            {
                if (this.CreatedByUser != null)
                    return this.CreatedByUser.DisplayName;
                else
                    return "";
            }
        }

        /// <summary>
        /// Joined on the AddedUserID column, using the ActiveAndArchived read option.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived)]
        public XUser CreatedByUser { get; private set; }

        /// <summary>
        /// Matched on the ForeignID and ForeignTable pair, against this credit's ID and the literal
        /// "[Credit]". Only Active records are read.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Credit]", eXReadOption.Active)]
        public List<XPrintRecord> PrintRecords { get; private set; }

        /// <summary>
        /// All three print flags depend on PrintRecordType, so that field is loaded whenever any
        /// one of them is requested.
        /// </summary>
        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Printed")]
        [XGroupable]
        public bool IsPrinted
        {
            get
            {
                if (!IsPrinted_CACHED)
                {
                    // When PrintRecords was not loaded the flag stays false and is cached that
                    // way.
                    if (PrintRecords != null)
                    {
                        // Any one record of type Printed is enough; the count of records does not
                        // matter.
                        _IsPrinted = PrintRecords.Find(delegate(XPrintRecord o) { return o.PrintRecordType == TPrintRecordType.Printed; }) != null;
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        /// <summary>
        /// IsPDF is not marked groupable, unlike IsPrinted and IsEmailed.
        /// </summary>
        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "PDF")]
        public bool IsPDF
        {
            get
            {
                if (!IsPDF_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        // A PDF written to file and a PDF sent by email both count.
                        _IsPDF = PrintRecords.Find(delegate(XPrintRecord o) { return o.PrintRecordType == TPrintRecordType.Pdf || o.PrintRecordType == TPrintRecordType.PdfAndEmailed; }) != null;
                    }
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }

        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Emailed")]
        [XGroupable]
        public bool IsEmailed
        {
            get
            {
                if (!IsEmailed_CACHED)
                {
                    // The predicate matches PdfAndEmailed, so a record of that type makes both
                    // IsPDF and IsEmailed true.
                    if (PrintRecords != null)
                    {
                        // Only the Emailed type counts here; PDFEmailed is counted by IsPDF and
                        // not by this flag.
                        _IsEmailed = PrintRecords.Find(delegate(XPrintRecord o) { return o.PrintRecordType == TPrintRecordType.PdfAndEmailed; }) != null;
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        /// <summary>
        /// Which linker lists feed this column depends on the database type: one list for Sage50
        /// and two for Sage200. EffectiveInvoiceLinkers merges whichever of them were loaded.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new string[] { "ProjectNumber" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new string[] { "ProjectNumber" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new string[] { "ProjectNumber" })]
        [GarroraReportOptions(true, true, "Project No")]
        public string ProjectNumber
        {
            // Each invoice column carries one dependency for SQLServer on InvoiceLinkers, and two
            // for Access on InvoiceLinkers1 and InvoiceLinkers2.
            get
            {
                if (!ProjectNumber_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    // The project numbers of all linkers are joined in the order of
                    // EffectiveInvoiceLinkers with MULTIPLE_SEPARATOR. Empty numbers are skipped
                    // and repeats are kept, so "P1", "", "P1" gives P1, the separator, then P1.
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker o in this.EffectiveInvoiceLinkers)
                        {
                            // Only non-empty numbers are joined. The separator goes in only after
                            // the first one, so there is never a leading separator.
                            if (!string.IsNullOrEmpty(o.ProjectNumber))
                                sb.Append(sb.Length == 0 ? o.ProjectNumber.ToString() : MULTIPLE_SEPARATOR + o.ProjectNumber.ToString());
                        }
                    }
                    // With no linkers this caches an empty string, not null.
                    _ProjectNumber = sb.ToString();
                    ProjectNumber_CACHED = true;
                }
                return _ProjectNumber;
            }
        }

        /// <summary>
        /// Depends on the linker's InvoiceNumber for each database type, just as ProjectNumber
        /// does.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new string[] { "InvoiceNumber" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new string[] { "InvoiceNumber" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new string[] { "InvoiceNumber" })]
        [GarroraReportOptions(true, true, "Invoice No")]
        public string InvoiceNumber
        {
            get
            {
                if (!InvoiceNumber_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker o in this.EffectiveInvoiceLinkers)
                        {
                            // Invoice numbers are joined like project numbers; linkers without a
                            // number are skipped, and repeats are not removed.
                            if (o.InvoiceNumber.HasValue)
                                sb.Append(sb.Length == 0 ? o.InvoiceNumber.ToString() : MULTIPLE_SEPARATOR + o.InvoiceNumber.ToString());
                        }
                    }
                    _InvoiceNumber = sb.ToString();
                    InvoiceNumber_CACHED = true;
                }
                return _InvoiceNumber;
            }
        }

        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new string[] { "InvoiceDate" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new string[] { "InvoiceDate" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new string[] { "InvoiceDate" })]
        [GarroraReportOptions(true, false, "Invoice Date")]
        public DateTime? InvoiceDate
        {
            get
            {
                if (!InvoiceDate_CACHED)
                {
                    // Contains uses DateTime equality, which compares the full value including the
                    // time. Two linkers dated the same day at different times therefore count as
                    // two dates and leave the result null.
                    List<DateTime> AllInvoiceDates = new List<DateTime>();
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker o in this.EffectiveInvoiceLinkers)
                        {
                            if (o.InvoiceDate.HasValue)
                            {
                                if (!AllInvoiceDates.Contains(o.InvoiceDate.Value))
                                    AllInvoiceDates.Add(o.InvoiceDate.Value);
                            }
                        }
                    }
                    // A date is shown only when every linker with a date agrees on it. Two
                    // distinct dates, or none at all, leave the value null, so a credit spread
                    // over invoices dated differently shows a blank date.
                    if (AllInvoiceDates.Count == 1)
                        _InvoiceDate = AllInvoiceDates[0];
                    InvoiceDate_CACHED = true;
                }
                return _InvoiceDate;
            }
        }

        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new string[] { "InvoicePaid" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new string[] { "InvoicePaid" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new string[] { "InvoicePaid" })]
        [GarroraReportOptions(true, false, "Invoice Paid")]
        public bool? InvoicePaid
        {
            get
            {
                if (!InvoicePaid_CACHED)
                {
                    // The list is deduplicated, so it can hold at most two values, true and false.
                    List<bool> AllInvoicePaids = new List<bool>();
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker o in this.EffectiveInvoiceLinkers)
                        {
                            if (o.InvoicePaid.HasValue)
                            {
                                if (!AllInvoicePaids.Contains(o.InvoicePaid.Value))
                                    AllInvoicePaids.Add(o.InvoicePaid.Value);
                            }
                        }
                    }
                    // With no linker carrying a paid flag the result is false, not null. Null is
                    // kept only when linkers disagree, since the list is deduplicated and can then
                    // hold both true and false.
                    if (AllInvoicePaids.Count == 0)
                        _InvoicePaid = false;
                    else if (AllInvoicePaids.Count == 1)
                        _InvoicePaid = AllInvoicePaids[0];
                    InvoicePaid_CACHED = true;
                }
                return _InvoicePaid;
            }
        }

        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new string[] { "InvoicePaidDate" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new string[] { "InvoicePaidDate" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new string[] { "InvoicePaidDate" })]
        [GarroraReportOptions(true, false, "Invoice Paid Date")]
        public DateTime? InvoicePaidDate
        {
            get
            {
                if (!InvoicePaidDate_CACHED)
                {
                    // Distinct values are collected exactly as for InvoiceDate, so the same
                    // time-of-day rule applies here.
                    List<DateTime> AllInvoicePaidDates = new List<DateTime>();
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker o in this.EffectiveInvoiceLinkers)
                        {
                            if (o.InvoicePaidDate.HasValue)
                            {
                                if (!AllInvoicePaidDates.Contains(o.InvoicePaidDate.Value))
                                    AllInvoicePaidDates.Add(o.InvoicePaidDate.Value);
                            }
                        }
                    }
                    // As with InvoiceDate, a single distinct paid date is shown; none or several
                    // distinct dates leave it null.
                    if (AllInvoicePaidDates.Count == 1)
                        _InvoicePaidDate = AllInvoicePaidDates[0];
                    InvoicePaidDate_CACHED = true;
                }
                return _InvoicePaidDate;
            }
        }

        /// <summary>
        /// The linker values are added as they are; this getter does no currency conversion.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new string[] { "TotalNettStoredNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new string[] { "TotalNettStoredNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new string[] { "TotalNettStoredNativeCurrency" })]
        [GarroraReportOptions(true, false, "Invoice Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? InvoiceTotalNettNativeCurrency
        {
            get
            {
                if (!InvoiceTotalNettNativeCurrency_CACHED)
                {
                    // The sum starts as null and becomes zero only on the first linker that has a
                    // value. Null therefore means no linker carried a nett total, while 0 means
                    // the values present summed to zero. For linkers with 100, null and 50 the
                    // result is 150.
                    _InvoiceTotalNettNativeCurrency = null;
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker o in this.EffectiveInvoiceLinkers)
                        {
                            if (o.TotalNettStoredNativeCurrency.HasValue)
                            {
                                if (!_InvoiceTotalNettNativeCurrency.HasValue)
                                    _InvoiceTotalNettNativeCurrency = 0;
                                // Each non-null value is added after the zero start is in place,
                                // so a single linker holding 40 gives 40.
                                _InvoiceTotalNettNativeCurrency += o.TotalNettStoredNativeCurrency.Value;
                            }
                        }
                    }
                    InvoiceTotalNettNativeCurrency_CACHED = true;
                }
                return _InvoiceTotalNettNativeCurrency;
            }
        }

        /// <summary>
        /// The same null-until-first-value sum, applied to each linker's gross total.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new string[] { "TotalGrossStoredNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new string[] { "TotalGrossStoredNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new string[] { "TotalGrossStoredNativeCurrency" })]
        [GarroraReportOptions(true, false, "Invoice Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? InvoiceTotalGrossNativeCurrency
        {
            get
            {
                if (!InvoiceTotalGrossNativeCurrency_CACHED)
                {
                    // Null until a linker has a gross value; null entries are skipped instead of
                    // counted as zero, so gross from 80 and 20 gives 100.
                    _InvoiceTotalGrossNativeCurrency = null;
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker o in this.EffectiveInvoiceLinkers)
                        {
                            if (o.TotalGrossStoredNativeCurrency.HasValue)
                            {
                                if (!_InvoiceTotalGrossNativeCurrency.HasValue)
                                    _InvoiceTotalGrossNativeCurrency = 0;
                                _InvoiceTotalGrossNativeCurrency += o.TotalGrossStoredNativeCurrency.Value;
                            }
                        }
                    }
                    InvoiceTotalGrossNativeCurrency_CACHED = true;
                }
                return _InvoiceTotalGrossNativeCurrency;
            }
        }

        /// <summary>
        /// The same null-until-first-value sum, applied to each linker's tax total.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", new string[] { "TotalTaxStoredNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", new string[] { "TotalTaxStoredNativeCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", new string[] { "TotalTaxStoredNativeCurrency" })]
        [GarroraReportOptions(true, false, "Invoice Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal? InvoiceTotalTaxNativeCurrency
        {
            get
            {
                if (!InvoiceTotalTaxNativeCurrency_CACHED)
                {
                    // Null until a linker has a tax value; null entries are skipped, so linkers
                    // holding 0 and null give 0, not null.
                    _InvoiceTotalTaxNativeCurrency = null;
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker o in this.EffectiveInvoiceLinkers)
                        {
                            if (o.TotalTaxStoredNativeCurrency.HasValue)
                            {
                                if (!_InvoiceTotalTaxNativeCurrency.HasValue)
                                    _InvoiceTotalTaxNativeCurrency = 0;
                                _InvoiceTotalTaxNativeCurrency += o.TotalTaxStoredNativeCurrency.Value;
                            }
                        }
                    }
                    InvoiceTotalTaxNativeCurrency_CACHED = true;
                }
                return _InvoiceTotalTaxNativeCurrency;
            }
        }

        /// <summary>
        /// The merged list is cached once per object, and every invoice column above reads this
        /// same list.
        /// </summary>
        public List<XVInvoiceLinker> EffectiveInvoiceLinkers
        {
            // Every invoice getter reads this list, and caching it means the three source lists
            // are merged only once per object.
            get
            {
                if (!EffectiveInvoiceLinkers_CACHED)
                {
                    _EffectiveInvoiceLinkers = null;
                    // Null, not an empty list, when all three linker lists are null; callers test
                    // for null before iterating. The merged list follows the order InvoiceLinkers,
                    // then InvoiceLinkers1, then InvoiceLinkers2, with duplicates across lists
                    // kept.
                    if (this.InvoiceLinkers != null || this.InvoiceLinkers1 != null || this.InvoiceLinkers2 != null)
                    {
                        // A new list is built, so adding to it does not change the three source
                        // lists.
                        _EffectiveInvoiceLinkers = new List<XVInvoiceLinker>();
                        // When one linker appears in more than one list it is counted more than
                        // once, in the joined numbers and in the totals alike.
                        if (this.InvoiceLinkers != null)
                            _EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers);
                        if (this.InvoiceLinkers1 != null)
                            _EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers1);
                        if (this.InvoiceLinkers2 != null)
                            _EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers2);
                    }
                    EffectiveInvoiceLinkers_CACHED = true;
                }
                return _EffectiveInvoiceLinkers;
            }
        }

        /// <summary>
        /// The read option name asks for care; these lists are loaded only when a dependent column
        /// asks for them.
        /// </summary>
        [XForeignKey("VInvoiceLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Credit]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVInvoiceLinker> InvoiceLinkers { get; private set; }

        /// <summary>
        /// Reached only through the Access dependency attributes above, and read using the
        /// NONE_UseWithCare option.
        /// </summary>
        [XForeignKey("VInvoiceLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Credit]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVInvoiceLinker> InvoiceLinkers1 { get; private set; }

        [XForeignKey("VInvoiceLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Credit]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVInvoiceLinker> InvoiceLinkers2 { get; private set; }

        /// <summary>
        /// Without a company, each of the company contact columns below shows "".
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Main Contact")]
        [XPropertyDependency("Company", new string[] { "MainContactName" })]
        [XGroupable]
        public string CompanyMainContactName
        {
            get
            {
                if (this.Company != null)
                    return this.Company.MainContactName;
                else
                    return "";
            }
        }
        /// <summary>
        /// Reads the company's invoice contact, which is separate from the main contact read just
        /// above.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Invoice Contact")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactName" })]
        [XGroupable]
        public string CompanyInvoiceContactName
        {
            get
            {
                if (this.Company != null)
                    return this.Company.InvoiceContactName;
                else
                    return "";
            }
        }

        /// <summary>
        /// The salutation and name parts of each contact are read one field at a time, each with
        /// its own dependency.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Main Contact Salutation")]
        [XPropertyDependency("Company", new string[] { "MainContactSalutation" })]
        [XGroupable]
        public string CompanyMainContactSalutation
        {
            get
            {
                if (Company != null)
                    return Company.MainContactSalutation;
                else
                    return "";
            }
        }
        [GarroraReportOptions(true, true, "Customer Main Contact First Name")]
        [XPropertyDependency("Company", new string[] { "MainContactFirstName" })]
        [XGroupable]
        public string CompanyMainContactFirstName
        {
            get
            {
                if (Company != null)
                    return Company.MainContactFirstName;
                else
                    return "";
            }
        }
        [GarroraReportOptions(true, true, "Customer Main Contact Surname")]
        [XPropertyDependency("Company", new string[] { "MainContactSurname" })]
        [XGroupable]
        public string CompanyMainContactSurname
        {
            get
            {
                if (this.Company != null)
                    return Company.MainContactSurname;
                else
                    return "";
            }
        }

        [GarroraReportOptions(true, true, "Customer Invoice Contact Salutation")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactSalutation" })]
        [XGroupable]
        public string CompanyInvoiceContactSalutation
        {
            get
            {
                if (Company != null)
                    return Company.InvoiceContactSalutation;
                else
                    return "";
            }
        }
        /// <summary>
        /// The property keeps its name as it stands; its dependency and getter both use
        /// InvoiceContactFirstName.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Invoice Contact First Name")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactFirstName" })]
        [XGroupable]
        public string CompanyInvoiceFirstName
        {
            get
            {
                if (Company != null)
                    return Company.InvoiceContactFirstName;
                else
                    return "";
            }
        }
        [GarroraReportOptions(true, true, "Customer Invoice Contact Surname")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactSurname" })]
        [XGroupable]
        public string CompanyInvoiceContactSurname
        {
            get
            {
                if (this.Company != null)
                    return Company.InvoiceContactSurname;
                else
                    return "";
            }
        }

        /// <summary>
        /// Email and telephone columns follow the same one-field dependency pattern.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Main Contact Email")]
        [XPropertyDependency("Company", new string[] { "MainContactEmail" })]
        [XGroupable]
        public string CompanyMainContactEmail
        {
            get
            {
                if (this.Company != null)
                    return Company.MainContactEmail;
                else
                    return "";
            }
        }
        [GarroraReportOptions(true, true, "Customer Invoice Contact Email")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactEmail" })]
        [XGroupable]
        public string CompanyInvoiceContactEmail
        {
            get
            {
                if (this.Company != null)
                    return Company.InvoiceContactEmail;
                else
                    return "";
            }
        }
        [GarroraReportOptions(true, true, "Customer Invoice Contact Tel No")]
        [XPropertyDependency("Company", new string[] { "InvoiceContactTelephoneNumber" })]
        [XGroupable]
        public string CompanyInvoiceContactTelephoneNumber
        {
            get
            {
                if (this.Company != null)
                    return Company.InvoiceContactTelephoneNumber;
                else
                    return "";
            }
        }
        /// <summary>
        /// The dependency names the main contact telephone number, the same field the getter
        /// reads.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Main Contact Tel No")]
        [XPropertyDependency("Company", new string[] { "MainContactTelephoneNumber" })]
        [XGroupable]
        public string CompanyMainContactTelephoneNumber
        {
            get
            {
                if (this.Company != null)
                    return Company.MainContactTelephoneNumber;
                else
                    return "";
            }
        }

        /// <summary>
        /// Always 0. The dependency attribute exists so the item group quantity gets loaded; the
        /// value itself is not used.
        /// </summary>
        [XPropertyDependency("ItemGroups", new string[] { "Qty" })]
        public int ItemGroups_Qty
        {
            // A constant result, so this column carries no value of its own.
            get { return 0; }
        }

        /// <summary>
        /// Always 0. It exists only to pull item group descriptions through its dependency.
        /// </summary>
        [XPropertyDependency("ItemGroups", new string[] { "Description" })]
        public int ItemGroups_Desc
        {
            get { return 0; }
        }

        /// <summary>
        /// Keyed on ForeignID and ForeignTable like the notes list, reading only Active item
        /// groups.
        /// </summary>
        [XForeignKey("ItemGroup", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Credit]", eXReadOption.Active)]
        public List<XItemGroup> ItemGroups { get; private set; }
        #endregion Class Properties

        /// <summary>
        /// path and stuff are passed through unchanged to every read, so each related object is
        /// read under the same path as this credit.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each related object or list named here must match a property name on this class,
            // because the reader finds the property by that string.
            ReadSingleton<XCredit, XCompany>(path, stuff, "Company", true);
            // CreatedByUser is joined on the AddedUserID column.
            ReadSingleton<XCredit, XUser>(path, stuff, "CreatedByUser", true);
            ReadList<XCredit, XPrintRecord>(path, stuff, "PrintRecords", true);
            
            // Both addresses use XAddress, but each is read into its own property by name.
            ReadSingleton<XCredit, XAddress>(path, stuff, "Address", true);
            ReadSingleton<XCredit, XAddress>(path, stuff, "DeliveryAddress", true);

            // All three linker lists are read, since only some of them are set for a given
            // database type; EffectiveInvoiceLinkers later merges whichever are present.
            ReadList<XCredit, XVInvoiceLinker>(path, stuff, "InvoiceLinkers", true);
            // Reading a list that was not requested is presumably harmless here, since the merge
            // in EffectiveInvoiceLinkers skips null lists.
            ReadList<XCredit, XVInvoiceLinker>(path, stuff, "InvoiceLinkers1", true);
            ReadList<XCredit, XVInvoiceLinker>(path, stuff, "InvoiceLinkers2", true);

            // Notes are read through the preload list, not through Notes.
            ReadList<XCredit, XNote>(path, stuff, "Notes_FORPRELOAD", true);
            // ItemGroups is read here so that the ItemGroups_Qty and ItemGroups_Desc dependencies
            // have a list to act on.
            ReadList<XCredit, XItemGroup>(path, stuff, "ItemGroups", true);
        }
        /// <summary>
        /// Only the columns listed in nonXBaseFieldItems are assigned. Any property not in this
        /// switch keeps its default value, and unknown field names are ignored.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only the fields requested for this report arrive here, so derived getters must not
            // be read before loading. This method does not clear any _CACHED flag.
            foreach (FieldItem o in nonXBaseFieldItems)
            {
                // A C# string switch is exact and case-sensitive, and the cases use database
                // column names rather than property names.
                switch (o.FieldName)
                {
                    case "CreditNumber":
                        // XAssignValue is given the current value alongside the reader value,
                        // which lets it keep that value when the column is null.
                        CreditNumber = XAssignValue(CreditNumber, dr[o.Ordinal]);
                        break;

                    case "CurrencyID":
                        // Converted amounts use this value, so it must be loaded before the first
                        // read of any native-currency column.
                        CurrencyID = XAssignValue(CurrencyID, dr[o.Ordinal]);
                        break;

                    case "ExchangeRate":
                        ExchangeRate = XAssignValue(ExchangeRate, dr[o.Ordinal]);
                        break;

                    case "TotalNett":
                        // The TotalNett column fills TotalNettStored.
                        TotalNettStored = XAssignValue(TotalNettStored, dr[o.Ordinal]);
                        break;

                    case "TotalTax":
                        TotalTaxStored = XAssignValue(TotalTaxStored, dr[o.Ordinal]);
                        break;

                    case "CreditDate":
                        // A null column leaves CreditDate at its current value, which is null on a
                        // new object.
                        CreditDate = XAssignValue(CreditDate, dr[o.Ordinal]);
                        break;

                    case "CompanyID":
                        CompanyID = XAssignValue(CompanyID, dr[o.Ordinal]);
                        break;

                    case "Prefix":
                        Prefix = XAssignValue(Prefix, dr[o.Ordinal]);
                        break;

                    case "AccountsDescription":
                        AccountsDescription = XAssignValue(AccountsDescription, dr[o.Ordinal]);
                        break;

                    case "PostedAccounts":
                        // The PostedAccounts column fills the raw PostedAccounts_int, not the bool
                        // PostedAccounts.
                        PostedAccounts_int = XAssignValue(PostedAccounts_int, dr[o.Ordinal]);
                        break;
                        
                    case "PostedAccountsDate":
                        PostedAccountsDate = XAssignValue(PostedAccountsDate, dr[o.Ordinal]);
                        break;
                        
                    case "OrderReference":
                        OrderReference = XAssignValue(OrderReference, dr[o.Ordinal]);
                        break;

                    case "InvoiceReference":
                        InvoiceReference = XAssignValue(InvoiceReference, dr[o.Ordinal]);
                        break;

                    case "InvoiceCategoryClassificationID":
                        InvoiceCategoryClassificationID = XAssignValue(InvoiceCategoryClassificationID, dr[o.Ordinal]);
                        break;

                    case "Carriage":
                        Carriage = XAssignValue(Carriage, dr[o.Ordinal]);
                        break;

                    case "Paid":
                        // Fills the credit's stored Paid flag, which is separate from InvoicePaid.
                        Paid = XAssignValue(Paid, dr[o.Ordinal]);
                        break;

                    case "PaidDate":
                        PaidDate = XAssignValue(PaidDate, dr[o.Ordinal]);
                        break;

                    case "TotalDRC":
                        // The TotalDRC column fills TotalDRCStored.
                        TotalDRCStored = XAssignValue(TotalDRCStored, dr[o.Ordinal]);
                        break;
                }
            }
        }
    }
}
