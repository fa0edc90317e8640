/*
 * Holds one purchase order row for searches, lists and reports. LoadDataSpecific copies stored
 * columns from a data reader, and BuildResultSpecific reads the joined related rows. The
 * attributes tell the data layer which columns, joins and related fields each property needs.
 * Derived properties compute on first read and keep the result in a private field paired with a
 * _CACHED flag, so they reflect only data loaded before that read. Invoice, job and project links
 * arrive in up to three lists each, which the Effective* properties merge for the totals and
 * reference strings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using Garrora.ReportClasses;
using Garrora.Search;
using System.Collections;
using System.Data.Common;
using Garrora.Printing;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    /// <summary>
    /// The type description provider is parameterised with this class, so TypeDescriptor queries
    /// for purchase orders go through the classification-aware provider rather than the default
    /// reflection one. The class also implements the printable, classification, note-preload and
    /// numbered-document interfaces, whose members are the few plain methods and properties near
    /// the top.
    /// </summary>
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XPurchaseOrder>))]
    public class XPurchaseOrder : XBase, Garrora.Interfaces.IPrintable, IXClassifications, IXPreloadNotes, Garrora.Interfaces.INumberedDocument
    {
        /// <summary>
        /// The table name comes from the metadata entry for TPurchaseOrder, not for this class. The
        /// X and T purchase order types therefore share one table name, and a change to that
        /// metadata entry moves both.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TPurchaseOrder)].DatabaseTable;
            }
        }

        /// <summary>
        /// The value is a pipe-separated field reference with the same layout as the criteria
        /// fields in BuildDateRangeSearchCriteriaGroup: a label, a bracketed type, a table name and
        /// a column name.
        /// </summary>
        public override string GetSearchIDFieldName { get { return "ID|(int)|PurchaseOrder|ID"; } }
        /// <summary>
        /// A new search object is built on every call, so callers that change its settings do not
        /// affect each other.
        /// </summary>
        public override Garrora.Search.TSearch GetSearchObject() { return new PurchaseOrderSearch(); }
        /// <summary>
        /// This returns the same T type whose metadata supplies GetDatabaseTableName, which keeps
        /// the X and T views of a purchase order tied together.
        /// </summary>
        public override Type GetTBaseType() { return typeof(TPurchaseOrder); }

        /// <summary>
        /// The caller's arguments pass straight through to the generic base RunReport, with
        /// XPurchaseOrder as the type argument. The report is therefore built over this class's
        /// properties and their report attributes.
        /// </summary>
        public override IList RunReport(
            Garrora.ReportClasses.TReportTemplate report,
            string cacheGuid,
            Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XPurchaseOrder>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Only the bare number is returned. The stored Prefix is ignored here, and FullPONumber is
        /// the property that joins the two.
        /// </summary>
        public int GetDocumentNumber() { return PONumber; }
        /// <summary>
        /// The name is taken from a lambda over PONumber instead of a literal string, so a rename
        /// of PONumber also changes the value returned here. It currently yields "PONumber".
        /// </summary>
        public string GetDocumentNumberPropertyName() { return XBase.GetPropertyName(() => PONumber); }

        /// <summary>
        /// Like the other stored fields, this has a private setter and is assigned only in
        /// LoadDataSpecific, from the column with the same name.
        /// </summary>
        [XField("OrderPlaced")]
        [GarroraReportOptions(true, false, "Order Placed")]
        public bool OrderPlaced { get; private set; }

        /// <summary>
        /// The two dependency attributes request exactly the fields the getter reads: FullName from
        /// the contact and DisplayName from the user. If neither join produces a row, the result is
        /// an empty string, not null.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        [XPropertyDependency("CreatedByContact", new string[] { "FullName" })]
        [XPropertyDependency("CreatedByUser", new string[] { "DisplayName" })]
        [XGroupable]
        public string CreatedByName
        {
            get
            {
                // The contact name takes precedence over the user name. The inner null check on
                // CreatedByContact can never be true there, so a non-null contact always yields
                // FullName.
                return (CreatedByContact == null ?
                    (CreatedByUser == null ? string.Empty : CreatedByUser.DisplayName) :
                    (CreatedByContact == null ? string.Empty : CreatedByContact.FullName));
            }
        }
        /// <summary>
        /// This is a left join on CreatedByContactID that also reads archived contacts. An order
        /// with no contact still loads, with this property null, and an archived creator still
        /// supplies a name.
        /// </summary>
        [XForeignKey("Contact", "ID", "CreatedByContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact CreatedByContact { get; private set; }

        /// <summary>
        /// This join is keyed on the AddedUserID column. CreatedByName uses it only when
        /// CreatedByContact is null.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XUser CreatedByUser { get; private set; }

        /// <summary>
        /// The same column is the key of the Supplier join further down, so Supplier and CompanyID
        /// refer to the same company row.
        /// </summary>
        [XField("CompanyID")]
        public int CompanyID { get; private set; }

        /// <summary>
        /// The dependency lists every link field the classification container reads, so loading
        /// ClassificationContainer also pulls those columns through ClassificationLinks.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.PurchaseOrder, "")]
        [XPropertyDependency("ClassificationLinks",
            new string[] {"ClassificationThing","Key","ForeignID","ForeignGrouping","ForeignTable","ClassificationID","UserValueText","UserValueNumber",
                          "UserValueYesNo","UserValueDateTime","UserValueMemo_HTML","UserValueMemo_PlainText"})]
        public TClassificationContainer ClassificationContainer { get; set; }

        /// <summary>
        /// This returns the same table enum value that the container attribute above is given, and
        /// the two should stay equal.
        /// </summary>
        public eClassificationTableName ClassificationTable { get { return eClassificationTableName.PurchaseOrder; } }

        /// <summary>
        /// Links match on ForeignID equal to this order's ID and ForeignTable equal to the literal
        /// string PurchaseOrder. Only active links are read, through a left join.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#PurchaseOrder", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XClassificationLink> ClassificationLinks { get; set; }

        private bool Notes_Sorted;
        /// <summary>
        /// _PONotes and PONotes_CACHED back PONotes_PlainText. The cache is marked filled by the
        /// flag rather than by a null check, so a null returned by BuildNote is kept as well.
        /// </summary>
        private string _PONotes;
        private bool PONotes_CACHED;
        [XPropertyDependency("this", new string[] { "Notes" })]
        [GarroraReportOptions(true, false, "Notes")]
        public string PONotes_PlainText
        {
            get
            {
                // The notes text is built once and cached, so notes changed after the first read
                // are not reflected. Notes_Sorted is passed by ref so BuildNote can record whether
                // the list has already been sorted.
                if (!PONotes_CACHED)
                {
                    this._PONotes = BuildNote(Notes, false, "", ref Notes_Sorted);
                    PONotes_CACHED = true;
                }
                return this._PONotes;
            }
        }

        private List<XNote> _Notes;
        /// <summary>
        /// Nothing in this class assigns Notes except its private setter. Its contents come from
        /// the precached list keyed on this order's ID and the bracketed table name, not from
        /// BuildResultSpecific.
        /// </summary>
        [XPrecachedListProperty("ID", "[PurchaseOrder]")]
        public List<XNote> Notes
        {
            get { return this._Notes; }
            private set { this._Notes = value; }
        }
        
            /// <summary>
            /// This list is loaded only to preload notes. The Notes property itself is filled
            /// through the precached list attribute.
            /// </summary>
            [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[PurchaseOrder]", eXReadOption.Active, eXJoinType.LEFT, "")]
            public List<XNote> Notes_FORPRELOAD { get; private set; }
            /// <summary>
            /// This getter returns false whatever data is loaded. The property exists for its
            /// dependency attribute, which names the note columns to fetch with Notes_FORPRELOAD.
            /// </summary>
            [XPropertyDependency("Notes_FORPRELOAD", new string[] { "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName" })]
            public bool Notes_FORPRELOAD_Thing { get { return false; } }

        /// <summary>
        /// This ID is the key of the precached CategoryClassification below, and it is copied from
        /// the reader in LoadDataSpecific.
        /// </summary>
        [XField("CategoryClassificationID")]
        public int CategoryClassificationID { get; private set; }
        /// <summary>
        /// The classification is looked up from a precache by CategoryClassificationID rather than
        /// joined. It is null when no matching classification is cached.
        /// </summary>
        [XPrecachedObjectProperty("CategoryClassificationID", "")]
        public XClassification CategoryClassification { get; private set; }
        [XGroupable]
        [XPropertyDependency("this", new string[] { "CategoryClassificationID", "CategoryClassification" })]
        [GarroraReportOptions(true, false, "Category")]
        public string CategoryString
        {
            get
            {
                // A missing classification gives an empty string, so grouping by category puts
                // such orders into one blank group instead of failing.
                return (CategoryClassification != null ? CategoryClassification.Description : "");
            }
        }

        /// <summary>
        /// Only MIN and MAX aggregates are offered for the order number. It is an identifier, so a
        /// sum or an average would have no meaning.
        /// </summary>
        [XField("PONumber")]
        [GarroraReportOptions(true, false, "Purchase Order No")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        public int PONumber { get; private set; }

        #region eDoc-tasticness

        
            /// <summary>
            /// The prefix is stored separately from PONumber and is joined to it only in
            /// FullPONumber.
            /// </summary>
            [XField("Prefix")]
            [GarroraReportOptions(true, false, "Prefix")]
            [XGroupable]
            public string Prefix { get; private set; }

            /// <summary>
            /// The prefix is placed directly before the number with no separator. For example,
            /// prefix "PO" and number 1042 give "PO1042", and with no prefix the result is just
            /// "1042".
            /// </summary>
            [XPropertyDependency("this", new string[] { "PONumber", "Prefix" })]
            [GarroraReportOptions(true, true, "Purchase Order No (full)")]
            public string FullPONumber { get { return (string.IsNullOrEmpty(Prefix) ? (PONumber.ToString()) : (Prefix + PONumber.ToString())); } }
        

        #endregion

        /// <summary>
        /// This is a free-text reference copied as stored. It is null when the reader leaves it
        /// unset.
        /// </summary>
        [XField("SupplierRef")]
        [GarroraReportOptions(true, true, "Supplier Ref")]
        public string SupplierRef { get; private set; }

        /// <summary>
        /// Like SupplierRef, this is copied from its own column in LoadDataSpecific and is not
        /// derived from anything else.
        /// </summary>
        [XField("OurRef")]
        [GarroraReportOptions(true, true, "Our Ref")]
        public string OurRef { get; private set; }

        /// <summary>
        /// This ID keys the precached Currency object and is also the source currency passed to
        /// every native-currency conversion below.
        /// </summary>
        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        /// <summary>
        /// This is the order's own rate. It is passed with CurrencyID to each conversion and is
        /// never applied directly in this class.
        /// </summary>
        [XField("ExchangeRate")]
        public decimal ExchangeRate { get; private set; }

        /// <summary>
        /// The property is named Total but holds the nett amount from the TotalNett column, in the
        /// order's currency.
        /// </summary>
        [XField("TotalNett")]
        public decimal Total { get; private set; }

        /// <summary>
        /// Tax is kept apart from the nett Total. The gross properties add the two together when
        /// they need a gross amount.
        /// </summary>
        [XField("TotalTax")]
        public decimal TotalTax { get; private set; }

        /// <summary>
        /// The string field and its _CACHED flag back TotalTaxPOCurrencyFormatted. The flag is
        /// needed because an empty string is a valid cached result.
        /// </summary>
        private string _TotalTaxPOCurrencyFormatted;
        private bool TotalTaxPOCurrencyFormatted_CACHED;
        /// <summary>
        /// The amount is formatted with the currency's DisplayFormat passed to decimal.ToString,
        /// which uses the current culture. For example, a format of "0.00" turns 12.5 into "12.50".
        /// The eUsage value limits the column to reports.
        /// </summary>
        [XPropertyDependency("this", new string[] { "TotalTax", "Currency" })]
        [GarroraReportOptions(true, false, "Total Tax (PO Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right)]
        public string TotalTaxPOCurrencyFormatted
        {
            get
            {
                if (!TotalTaxPOCurrencyFormatted_CACHED)
                {
                    // With no currency loaded, the formatted text is empty rather than a number in
                    // a default format. The empty result is cached.
                    if (Currency != null)
                    {
                        this._TotalTaxPOCurrencyFormatted = TotalTax.ToString(Currency.DisplayFormat);
                    }
                    else { _TotalTaxPOCurrencyFormatted = ""; }

                    TotalTaxPOCurrencyFormatted_CACHED = true;
                }
                return this._TotalTaxPOCurrencyFormatted;
            }
        }

        private string _TotalNetPOCurrencyFormatted;
        private bool TotalNetPOCurrencyFormatted_CACHED;
        /// <summary>
        /// This follows the same pattern as the tax text, but formats the nett Total. It returns an
        /// empty string when the currency is not loaded.
        /// </summary>
        [XPropertyDependency("this", new string[] { "Total", "Currency" })]
        [GarroraReportOptions(true, false, "Total Net (PO Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right)]
        public string TotalNetPOCurrencyFormatted
        {
            get
            {
                if (!TotalNetPOCurrencyFormatted_CACHED)
                {
                    if (Currency != null)
                    {
                        this._TotalNetPOCurrencyFormatted = Total.ToString(Currency.DisplayFormat);
                    }
                    else { _TotalNetPOCurrencyFormatted = ""; }

                    TotalNetPOCurrencyFormatted_CACHED = true;
                }
                return this._TotalNetPOCurrencyFormatted;
            }
        }

        private decimal _TotalNettNativeCurrency;
        private bool TotalNettNativeCurrency_CACHED;
        /// <summary>
        /// This is the order's nett total in the default currency, and the figure that list and
        /// report sums add up. It is 0 rather than null when DefaultCurrency is unavailable.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, true, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "Total", "CurrencyID", "ExchangeRate" })]
        public decimal TotalNettNativeCurrency
        {
            get
            {
                if (!TotalNettNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        // This stays 0 when DefaultCurrency is null, and it is still marked as
                        // cached, so a later currency load will not recompute it. The conversion
                        // goes from the order's currency and rate to the default currency and its
                        // rate.
                        _TotalNettNativeCurrency = Utils.ConvertBetweenExchangeRates(Total, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalNettNativeCurrency_CACHED = true;
                }
                // The backing decimal starts at 0, which is the value returned whenever
                // DefaultCurrency was null on the first read.
                return _TotalNettNativeCurrency;
            }
        }

        private decimal _TotalTaxNativeCurrency;
        private bool TotalTaxNativeCurrency_CACHED;
        /// <summary>
        /// This follows the same pattern as the nett conversion, but for tax. Nett and tax are
        /// converted separately, so if the conversion rounds, the nett and tax native values need
        /// not add up exactly to TotalGrossNativeCurrency.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency", "TotalTax", "CurrencyID", "ExchangeRate" })]
        public decimal TotalTaxNativeCurrency
        {
            get
            {
                if (!TotalTaxNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalTaxNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalTax, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalTaxNativeCurrency_CACHED = true;
                }
                return _TotalTaxNativeCurrency;
            }
        }

        private decimal _TotalGrossNativeCurrency;
        private bool TotalGrossNativeCurrency_CACHED;
        /// <summary>
        /// Gross is the sum of the nett Total and TotalTax, converted in a single call. Like the
        /// other native totals, it stays 0 if no default currency was loaded at first read.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, 
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "Total", "TotalTax", "DefaultCurrency", "ExchangeRate" })]
        public decimal TotalGrossNativeCurrency
        {
            get
            {
                if (!TotalGrossNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        // Nett and tax are added before converting, so any rounding inside the
                        // conversion is applied once to the gross amount.
                        _TotalGrossNativeCurrency = Utils.ConvertBetweenExchangeRates(Total + TotalTax, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalGrossNativeCurrency_CACHED = true;
                }
                return _TotalGrossNativeCurrency;
            }
        }

        private string _TotalGrossPOCurrencyFormatted;
        private bool TotalGrossPOCurrencyFormatted_CACHED;
        /// <summary>
        /// The getter caches its text like the other formatted totals. An empty string means the
        /// order's currency was not loaded, not that the gross amount is zero.
        /// </summary>
        [XPropertyDependency("this", new string[] { "Total", "TotalTax", "Currency" })]
        [GarroraReportOptions(true, false, "Total Gross (PO Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, 
            GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right)]
        public string TotalGrossPOCurrencyFormatted
        {
            get
            {
                if (!TotalGrossPOCurrencyFormatted_CACHED)
                {
                    if (Currency != null)
                    {
                        // This shows the gross amount, nett plus tax, in the order's own currency,
                        // with no conversion.
                        this._TotalGrossPOCurrencyFormatted = (Total + TotalTax).ToString(Currency.DisplayFormat); ;
                    }
                    else { this._TotalGrossPOCurrencyFormatted = ""; }
                    
                    TotalGrossPOCurrencyFormatted_CACHED = true;
                }
                return this._TotalGrossPOCurrencyFormatted;
            }
        }

        /// <summary>
        /// The date is nullable, so an order without a date is still readable.
        /// BuildDateRangeSearchCriteriaGroup filters on this column with inclusive bounds.
        /// </summary>
        [XField("OrderDate")]
        [GarroraReportOptions(true, true, "Order Date")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        [XGroupable]
        public DateTime? OrderDate { get; private set; }

        /// <summary>
        /// Supplier is the company row matched on CompanyID through a left join that also reads
        /// archived companies. An order whose company is missing still loads, with Supplier null.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany Supplier { get; private set; }

        /// <summary>
        /// The accounts provider is supplied by a special precache rather than a column. It is read
        /// only by SupplierAccountCode to pick which company code to show.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.AccountsProvider)]
        public Garrora.Accounting.AccountsProvider AccountsProvider { get; private set; }

        /// <summary>
        /// Both the supplier and the customer code are requested, because which one the getter
        /// reads depends on AccountsProvider at run time. The empty string covers a missing
        /// supplier in both branches.
        /// </summary>
        [XPropertyDependency("Supplier", new string[] { "SupplierAccountCode", "CustomerAccountCode" })]
        [XPropertyDependency("this", new string[] { "AccountsProvider" })]
        [GarroraReportOptions(true, true, "Supplier Account Code")]
        public string SupplierAccountCode
        {
            get 
            {
                // With Xero, the customer account code is shown in place of the supplier code.
                // Every other provider uses the supplier code.
                if (AccountsProvider == Garrora.Accounting.AccountsProvider.Xero)
                {
                    return (Supplier != null ? Supplier.CustomerAccountCode : string.Empty);
                }

                return (Supplier != null ? Supplier.SupplierAccountCode : string.Empty); 
            }
        }

        [XPropertyDependency("Supplier", new string[] { "AccountsDepartment" })]
        [GarroraReportOptions(true, false, "Supplier Accounts Dept")]
        public int? SupplierAccountsDepartment
        {
            // The value is cast to int? so that a missing supplier gives null, which stays
            // distinct from a real department of 0.
            get { return (Supplier != null ? (int?)Supplier.AccountsDepartment : null); }
        }

        /// <summary>
        /// The stored posted flag is an integer. It is copied as is and then read through the
        /// PostedAccounts bool below.
        /// </summary>
        [XField("PostedAccounts")]
        public int PostedAccounts_int { get; private set; }

        /// <summary>
        /// Any non-zero value counts as posted. For example, both 1 and -1 give true, and only 0
        /// gives false.
        /// </summary>
        [XPropertyDependency("this", new string[] { "PostedAccounts_int" })]
        [GarroraReportOptions(true, false, "Posted")]
        [XGroupable]
        public bool PostedAccounts { get { return PostedAccounts_int != 0; } }

        [XField("AccountsDescription")]
        [GarroraReportOptions(true, false, "Accounts Description")]
        [XGroupable]
        public string AccountsDescription { get; private set; }

        /// <summary>
        /// This gives an empty string when there is no supplier, so report columns are never null
        /// for this field.
        /// </summary>
        [XPropertyDependency("Supplier", new string[] { "SupplierNominalCode" })]
        [GarroraReportOptions(true, false, "Supplier Nominal Code")]
        public string SupplierNominalCode { get { return (Supplier != null ? Supplier.SupplierNominalCode : string.Empty); } }

        /// <summary>
        /// The display name feeds grouping by supplier. Orders without a supplier all fall into one
        /// group with an empty name.
        /// </summary>
        [XPropertyDependency("Supplier", new string[] { "DisplayName" })]
        [GarroraReportOptions(true, true, "Supplier")]
        [XGroupable]
        public string SupplierName { get { return (Supplier != null ? Supplier.DisplayName : ""); } }

        /// <summary>
        /// RequiredBy is stored text next to the separate RequiredByDate. Nothing in this class
        /// parses one into the other.
        /// </summary>
        [XField("RequiredBy")]
        [GarroraReportOptions(true, false, "Required By")]
        public string RequiredBy { get; private set; }

        [XField("RequiredByDate")]
        [GarroraReportOptions(true, false, "Required By Date")]
        public DateTime? RequiredByDate { get; private set; }

        /// <summary>
        /// The ISO code comes from the order's own Currency, not from DefaultCurrency, and is empty
        /// when that currency is not loaded.
        /// </summary>
        [XPropertyDependency("this", new string[] { "Currency" })]
        [GarroraReportOptions(true, false, "Currency")]
        [XGroupable]
        public string CurrencyCODE { get { return (Currency != null ? Currency.ISOCODEA : string.Empty); } }

        /// <summary>
        /// Currency is the order's currency, precached by CurrencyID. It supplies DisplayFormat for
        /// the PO-currency text totals and the code shown in CurrencyCODE.
        /// </summary>
        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency { get; private set; }

        /// <summary>
        /// DefaultCurrency is the target of every native-currency conversion. Its ID and
        /// ExchangeRate are passed as the second currency in each Utils.ConvertBetweenExchangeRates
        /// call.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        /// <summary>
        /// SQL Server loads invoice links through PILinkers, while Access splits them across
        /// PILinkers1 and PILinkers2. Every linker-based property below repeats this split in its
        /// dependency attributes.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PIID" })]
        public int PILinkersPIID { get { return default(int); } } // never used, here to trigger prefetch priority logic

        /// <summary>
        /// This merges the three linker lists into one. Only the lists that were loaded for the
        /// current database type are non-null. The result is null when none of the three was
        /// loaded, and a list, possibly empty, when any one was.
        /// </summary>
        public List<XVPILinker> EffectivePILinkers
        {
            get
            {
                if (!EffectivePILinkers_CACHED)
                {
                    _EffectivePILinkers = null;
                    // The result is null rather than empty when none of the three lists was
                    // loaded. The dependent properties rely on that null to leave their own cached
                    // values unset.
                    if (PILinkers != null ||
                        PILinkers1 != null ||
                        PILinkers2 != null)
                    {
                        // The lists are merged in a fixed order: PILinkers, then PILinkers1, then
                        // PILinkers2. That order decides which linker counts as first for each
                        // PIID in PurchaseInvoiceNumber and PurchaseCreditRef.
                        _EffectivePILinkers = new List<XVPILinker>();
                        if (PILinkers != null) { _EffectivePILinkers.AddRange(PILinkers); }
                        if (PILinkers1 != null) { _EffectivePILinkers.AddRange(PILinkers1); }
                        if (PILinkers2 != null) { _EffectivePILinkers.AddRange(PILinkers2); }
                    }
                    // The same merged list instance is returned on later reads, so rows added to
                    // the source lists after this point are not seen by any dependent property.
                    EffectivePILinkers_CACHED = true;
                }
                return _EffectivePILinkers;
            }
        }

        /// <summary>
        /// Each linker view is joined on ForeignTable equal to the literal [PurchaseOrder] and
        /// ForeignID equal to this order's ID, using read option NONE_UseWithCare. The 1 and 2
        /// variants differ only in the view name.
        /// </summary>
        [XForeignKey("VPILinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPILinker> PILinkers { get; private set; }

        [XForeignKey("VPILinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPILinker> PILinkers1 { get; private set; }

        [XForeignKey("VPILinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPILinker> PILinkers2 { get; private set; }

        /// <summary>
        /// These are the caches for EffectivePILinkers and PITotalNativeCurrency. Each computed
        /// value is paired with a flag, so that null can itself be the cached result.
        /// </summary>
        private List<XVPILinker> _EffectivePILinkers;
        private bool EffectivePILinkers_CACHED;
        private decimal? _PITotalNativeCurrency;
        private bool PITotalNativeCurrency_CACHED;
        /// <summary>
        /// This total is nullable, unlike the order's own totals. Null means no linked invoice
        /// supplied a total. The dependencies request PITotal, PICurrency, PIExchangeRate and PIID
        /// from whichever linker lists the database uses, plus DefaultCurrency.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "PI Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PITotal", "PICurrency", "PIExchangeRate", "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PITotal", "PICurrency", "PIExchangeRate", "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PITotal", "PICurrency", "PIExchangeRate", "PIID" })]
        public decimal? PITotalNativeCurrency
        {
            get
            {
                if (!PITotalNativeCurrency_CACHED)
                {
                    decimal? res = null;

                    if (EffectivePILinkers != null)
                    {
                        string customValueName = "PITotalNativeCurrency";

                        // Worked example, with no currencies loaded: linkers for PIID 7 with a
                        // total of 100, PIID 7 again with 100, and PIID 9 with 50. The first PIID
                        // 7 adds 100 and is registered, the second is skipped, PIID 9 adds 50, and
                        // the result is 150.
                        foreach (XVPILinker vPILinker in EffectivePILinkers)
                        {
                            // A linker without a PITotal is skipped before any registration. A
                            // later linker for the same PIID that does carry a total can therefore
                            // still be counted.
                            if (vPILinker.PITotal.HasValue)
                            {
                                int piid = vPILinker.PIID;
                                // Each purchase invoice is counted only once in this total. A PIID
                                // that is already registered under this custom value name is
                                // skipped, so an invoice reached through several linkers, or
                                // through several orders in the same result set, adds nothing
                                // further. Registering the value is what keeps group sums from
                                // counting it twice.
                                if (!CustomValueRegistered(customValueName, typeof(XPurchaseInvoice), piid))
                                {
                                    decimal piTotalInPurchaseOrderCurrency;
                                    // A rate of 1.0 is the fallback when the invoice has no
                                    // exchange rate. If the invoice currency or the default
                                    // currency is missing, the total is used as stored, with no
                                    // conversion.
                                    decimal exchangeRate = 1.0m;
                                    if (vPILinker.PIExchangeRate.HasValue)
                                    {
                                        exchangeRate = vPILinker.PIExchangeRate.Value;
                                    }

                                    // The conversion needs both the invoice currency and
                                    // DefaultCurrency. When it runs, the amount ends up in
                                    // default-currency terms even though the local is named for
                                    // the order's currency, so it can be added to the order's
                                    // native totals.
                                    if (vPILinker.PICurrency != null && DefaultCurrency != null)
                                    {
                                        piTotalInPurchaseOrderCurrency = Utils.ConvertBetweenExchangeRates(vPILinker.PITotal.Value, vPILinker.PICurrency.ID, exchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        piTotalInPurchaseOrderCurrency = vPILinker.PITotal.Value;
                                    }

                                    // The result stays null until at least one invoice contributes
                                    // a total. This lets "no linked invoices with totals" stay
                                    // distinct from a total of zero.
                                    if (res.HasValue)
                                    {
                                        res += piTotalInPurchaseOrderCurrency;
                                    }
                                    else
                                    {
                                        res = piTotalInPurchaseOrderCurrency;
                                    }
                                    // The registered amount is the converted figure, recorded with
                                    // XPurchaseOrder as the owner type and XPurchaseInvoice as the
                                    // counted type under this property's custom name.
                                    RegisterCustomTotalValue(customValueName, piid, piTotalInPurchaseOrderCurrency, typeof(XPurchaseOrder), typeof(XPurchaseInvoice), "");
                                }
                            }
                        }
                    }
                    // A null result is cached as well. The flag, not the value, stops the loop and
                    // the registrations from running again.
                    _PITotalNativeCurrency = res;
                    PITotalNativeCurrency_CACHED = true;
                }
                return _PITotalNativeCurrency;
            }
        }

        private bool _PIPosted;
        private bool PIPosted_CACHED;
        /// <summary>
        /// Only PIPostedAccounts is requested. The getter reads nothing else from the linkers.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PIPostedAccounts" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PIPostedAccounts" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PIPostedAccounts" })]
        [GarroraReportOptions(true, false, "PI Posted")]
        public bool PIPosted
        {
            get
            {
                if (!PIPosted_CACHED)
                {
                    // False is the starting value, and it is also the result whenever no linker
                    // list was loaded.
                    _PIPosted = false;

                    if (EffectivePILinkers != null)
                    {
                        // The flag starts true once any linker list is present, and the first
                        // invoice marked not posted makes it false. Linkers whose posted state is
                        // null are ignored. So a non-null but empty set of linkers reports true,
                        // and only a fully missing set reports false.
                        _PIPosted = true;

                        foreach (XVPILinker vPILinker in EffectivePILinkers)
                        {
                            if (vPILinker.PIPostedAccounts.HasValue)
                            {
                                if (!vPILinker.PIPostedAccounts.Value)
                                {
                                    _PIPosted = false;
                                    break;
                                }
                            }
                        }
                    }
                    PIPosted_CACHED = true;
                }
                return _PIPosted;
            }
        }

        private string _PurchaseInvoiceNumber;
        private bool PurchaseInvoiceNumber_CACHED;
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PIInvoiceRef", "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PIInvoiceRef", "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PIInvoiceRef", "PIID" })]
        [GarroraReportOptions(true, false, "Purchase Invoice Ref")]
        public string PurchaseInvoiceNumber
        {
            get
            {
                if (!PurchaseInvoiceNumber_CACHED)
                {
                    if (EffectivePILinkers != null)
                    {
                        // The dictionary is used only as a set of PIIDs already seen. Its bool
                        // values are never read.
                        Dictionary<int, bool> firstInvoice = new Dictionary<int, bool>();
                        StringBuilder str = new StringBuilder();

                        foreach (XVPILinker vPILinker in EffectivePILinkers)
                        {
                            // Only the first linker seen for each PIID adds its reference. This
                            // keeps an invoice joined through more than one linker from being
                            // listed twice. A PIID still counts as seen even when its reference is
                            // empty.
                            if (!firstInvoice.ContainsKey(vPILinker.PIID))
                            {
                                if (!string.IsNullOrEmpty(vPILinker.PIInvoiceRef))
                                {
                                    // References are joined with MULTIPLE_SEPARATOR, with none
                                    // before the first. For example, invoices referenced A1 and B2
                                    // give "A1", then the separator, then "B2".
                                    str.Append(str.Length == 0 ? vPILinker.PIInvoiceRef : MULTIPLE_SEPARATOR + vPILinker.PIInvoiceRef);
                                }

                                firstInvoice.Add(vPILinker.PIID, true);
                            }
                        }
                        // An empty string means linker lists were loaded but none carried a
                        // reference. When no list was loaded at all, the field is never assigned
                        // and stays null.
                        _PurchaseInvoiceNumber = str.ToString();
                    }
                    PurchaseInvoiceNumber_CACHED = true;
                }
                return _PurchaseInvoiceNumber;
            }
        }

        private DateTime? _PurchaseInvoiceDate;
        private bool PurchaseInvoiceDate_CACHED;
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PIInvoiceDate", "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PIInvoiceDate", "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PIInvoiceDate", "PIID" })]
        [GarroraReportOptions(true, false, "Purchase Invoice Date")]
        public DateTime? PurchaseInvoiceDate
        {
            get
            {
                if (!PurchaseInvoiceDate_CACHED)
                {
                    if (EffectivePILinkers != null)
                    {
                        // this will only return the date if there is one & only one invoice date assigned
                        Dictionary<DateTime, bool> firstDate = new Dictionary<DateTime, bool>();

                        foreach (XVPILinker vPILinker in EffectivePILinkers)
                        {
                            if (vPILinker.PIInvoiceDate.HasValue)
                            {
                                // DateTime equality compares the full tick value. Two invoices on
                                // the same day but with different stored times therefore count as
                                // two dates, and the result becomes null.
                                if (!firstDate.ContainsKey(vPILinker.PIInvoiceDate.Value))
                                {
                                    firstDate.Add(vPILinker.PIInvoiceDate.Value, true);
                                }
                            }
                            if (firstDate.Count > 1)
                            {
                                break;
                            }
                        }

                        // Returns a date only when every linker with an invoice date shares that
                        // same single date. Two distinct dates give null, and so do linkers that
                        // carry no date at all. The loop stops early as soon as a second date
                        // shows up, because the result can no longer be a single date.
                        _PurchaseInvoiceDate = (firstDate.Count == 1 ? firstDate.Keys.ToList()[0] : (DateTime?)null);
                    }

                    PurchaseInvoiceDate_CACHED = true;
                }
                return _PurchaseInvoiceDate;
            }
        }

        private decimal? _PITotalGrossNativeCurrency;
        private bool PITotalGrossNativeCurrency_CACHED;
        /// <summary>
        /// This mirrors PITotalNativeCurrency but reads PITotalGross for each invoice. It is
        /// likewise null when no linked invoice carries a gross total.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "PI Total (Gross)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", new string[] { "DefaultCurrency" })]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PITotalGross", "PICurrency", "PIExchangeRate", "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PITotalGross", "PICurrency", "PIExchangeRate", "PIID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PITotalGross", "PICurrency", "PIExchangeRate", "PIID" })]
        public decimal? PITotalGrossNativeCurrency
        {
            get
            {
                if (!PITotalGrossNativeCurrency_CACHED)
                {
                    decimal? res = null;

                    if (EffectivePILinkers != null)
                    {
                        string customValueName = "PITotalGrossNativeCurrency";
                        foreach (XVPILinker vPILinker in EffectivePILinkers)
                        {
                            // As in the nett total, a linker with no gross value is skipped
                            // without being registered.
                            if (vPILinker.PITotalGross.HasValue)
                            {
                                int piid = vPILinker.PIID;
                                // This uses the same de-duplication as PITotalNativeCurrency, but
                                // under its own custom value name. That way the nett and gross
                                // totals track their registered invoices independently.
                                if (!CustomValueRegistered(customValueName, typeof(XPurchaseInvoice), piid))
                                {
                                    decimal piTotalInPurchaseOrderCurrency;
                                    decimal exchangeRate = 1.0m;
                                    if (vPILinker.PIExchangeRate.HasValue)
                                    {
                                        exchangeRate = vPILinker.PIExchangeRate.Value;
                                    }

                                    if (vPILinker.PICurrency != null && DefaultCurrency != null)
                                    {
                                        piTotalInPurchaseOrderCurrency = Utils.ConvertBetweenExchangeRates(vPILinker.PITotalGross.Value, vPILinker.PICurrency.ID, exchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                    {
                                        piTotalInPurchaseOrderCurrency = vPILinker.PITotalGross.Value;
                                    }

                                    if (res.HasValue)
                                    {
                                        res += piTotalInPurchaseOrderCurrency;
                                    }
                                    else
                                    {
                                        res = piTotalInPurchaseOrderCurrency;
                                    }
                                    // The converted gross amount is registered under the gross
                                    // name. Nett and gross registrations for the same PIID are
                                    // therefore separate entries.
                                    RegisterCustomTotalValue(customValueName, piid, piTotalInPurchaseOrderCurrency, typeof(XPurchaseOrder), typeof(XPurchaseInvoice), "");
                                }
                            }
                        }
                    }
                    this._PITotalGrossNativeCurrency = res;
                    PITotalGrossNativeCurrency_CACHED = true;
                }
                return _PITotalGrossNativeCurrency;
            }
        }

        private string _PurchaseCreditRef;
        private bool PurchaseCreditRef_CACHED;
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "PILinkers", new string[] { "PurchaseCreditRefs", "PurchaseCreditID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers1", new string[] { "PurchaseCreditRefs", "PurchaseCreditID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "PILinkers2", new string[] { "PurchaseCreditRefs", "PurchaseCreditID" })]
        [GarroraReportOptions(true, false, "Purchase Credit Ref")]
        public string PurchaseCreditRef
        {
            get
            {
                if (!PurchaseCreditRef_CACHED)
                {
                    if (EffectivePILinkers != null)
                    {
                        // This works like the PIID set in PurchaseInvoiceNumber: it only records
                        // which invoices have already contributed.
                        Dictionary<int, bool> firstCredit = new Dictionary<int, bool>();
                        StringBuilder str = new StringBuilder();

                        foreach (XVPILinker vPILinker in EffectivePILinkers)
                        {
                            // Credit references are de-duplicated by PIID, not by credit ID. Each
                            // invoice's credit reference string is appended once, from the first
                            // linker seen for that invoice.
                            if (!firstCredit.ContainsKey(vPILinker.PIID))
                            {
                                if (!string.IsNullOrEmpty(vPILinker.PurchaseCreditRefs))
                                {
                                    // Each PurchaseCreditRefs value is appended whole. If it
                                    // already contains several references, they stay together as
                                    // one piece between separators.
                                    str.Append(str.Length == 0 ? vPILinker.PurchaseCreditRefs : MULTIPLE_SEPARATOR + vPILinker.PurchaseCreditRefs);
                                }

                                firstCredit.Add(vPILinker.PIID, true);
                            }
                        }
                        // As with PurchaseInvoiceNumber, the result is empty when the lists exist
                        // but hold no credit references, and null when no linker list was loaded.
                        _PurchaseCreditRef = str.ToString();
                    }
                    PurchaseCreditRef_CACHED = true;
                }
                return _PurchaseCreditRef;
            }
        }

        /// <summary>
        /// This merges the job linker lists in the same way as EffectivePILinkers. It returns null
        /// only when no job linker list was loaded.
        /// </summary>
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                if (!EffectiveJobLinkers_CACHED)
                {
                    _EffectiveJobLinkers = null;
                    if (JobLinkers != null ||
                        JobLinkers1 != null ||
                        JobLinkers2 != null)
                    {
                        // The merge order is JobLinkers, then JobLinkers1, then JobLinkers2, which
                        // sets the order of the job numbers in JobNumber.
                        _EffectiveJobLinkers = new List<XVJobLinker>();
                        if (JobLinkers != null) { _EffectiveJobLinkers.AddRange(JobLinkers); }
                        if (JobLinkers1 != null) { _EffectiveJobLinkers.AddRange(JobLinkers1); }
                        if (JobLinkers2 != null) { _EffectiveJobLinkers.AddRange(JobLinkers2); }
                    }
                    EffectiveJobLinkers_CACHED = true;
                }
                return _EffectiveJobLinkers;
            }
        }

        /// <summary>
        /// The job linker views use the same ForeignTable and ForeignID join as the invoice
        /// linkers. The database type decides which variants carry rows.
        /// </summary>
        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers { get; private set; }

        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers1 { get; private set; }

        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers2 { get; private set; }

        /// <summary>
        /// These are the caches for EffectiveJobLinkers and JobNumber, following the same flag
        /// pattern as the invoice linker fields.
        /// </summary>
        private List<XVJobLinker> _EffectiveJobLinkers;
        private bool EffectiveJobLinkers_CACHED;
        private string _JobNumber;
        private bool JobNumber_CACHED;
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "JobLinkers", new string[] { "JobNumber", "JobID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "JobLinkers1", new string[] { "JobNumber", "JobID" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "JobLinkers2", new string[] { "JobNumber", "JobID" })]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        [GarroraReportOptions(true, false, "Job Number/s")]
        public string JobNumber
        {
            get
            {
                if (!JobNumber_CACHED)
                {
                    if (EffectiveJobLinkers != null)
                    {
                        Dictionary<int, bool> firstJob = new Dictionary<int, bool>();
                        StringBuilder jobNumbVal = new StringBuilder();

                        foreach (XVJobLinker vJobLinker in EffectiveJobLinkers)
                        {
                            // Job numbers are de-duplicated by JobID, and they are joined with
                            // MULTIPLE_SEPARATOR in the order the linkers were read. For example,
                            // jobs 12 and 15 reached through three linkers give "12" +
                            // MULTIPLE_SEPARATOR + "15".
                            if (!firstJob.ContainsKey(vJobLinker.JobID))
                            {
                                // A linker with a null JobNumber adds no text, but its JobID is
                                // still recorded below. Later linkers for that job therefore add
                                // nothing either.
                                if (vJobLinker.JobNumber != null)
                                {
                                    jobNumbVal.Append(jobNumbVal.Length == 0 ? vJobLinker.JobNumber.ToString() : MULTIPLE_SEPARATOR + vJobLinker.JobNumber.ToString());
                                }

                                firstJob.Add(vJobLinker.JobID, true);
                            }
                        }
                        // The result is an empty string when the lists are present but hold no job
                        // numbers. It stays null when no job linker list was loaded.
                        _JobNumber = jobNumbVal.ToString();
                    }
                    JobNumber_CACHED = true;
                }
                return _JobNumber;
            }
        }

        /// <summary>
        /// The delivery address is a left join on DeliveryAddressID that includes archived
        /// addresses, so an order pointing at an archived address still shows it.
        /// </summary>
        [XForeignKey("Address", "ID", "DeliveryAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress DeliveryAddress { get; private set; }

        /// <summary>
        /// The main address is joined on the AddressGrouping column, not on an address ID column.
        /// </summary>
        [XForeignKey("Address", "ID", "AddressGrouping", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress Address { get; private set; }

        [XPropertyDependency("DeliveryAddress", new string[] { "AddressOneLine" })]
        [GarroraReportOptions(true, true, "Delivery Address")]
        public string DeliveryAddressString { get { return (DeliveryAddress != null ? DeliveryAddress.AddressOneLine : string.Empty); } }

        /// <summary>
        /// The main address is shown through CurrentVersionOfAddress_OneLine, while the delivery
        /// address uses AddressOneLine, so the two strings come from different fields of the
        /// address.
        /// </summary>
        [XPropertyDependency("Address", new string[] { "CurrentVersionOfAddress_OneLine" })]
        [GarroraReportOptions(true, true, "Address")]
        public string AddressString { get { return (Address != null ? Address.CurrentVersionOfAddress_OneLine : string.Empty); } }

        /// <summary>
        /// The location company name is read from the delivery address, not from Supplier, and is
        /// empty when no delivery address is joined.
        /// </summary>
        [XPropertyDependency("DeliveryAddress", new string[] { "CompanyName" })]
        [GarroraReportOptions(true, true, "Company (location)")]
        [XGroupable]
        public string LocationCompanyName { get { return (DeliveryAddress != null ? DeliveryAddress.CompanyName : string.Empty); } }

        private bool _IsPrinted;
        private bool IsPrinted_CACHED;
        /// <summary>
        /// Only PrintRecordType is requested from the print records, since each print flag below
        /// tests that field alone.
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
                    if (PrintRecords != null)
                    {
                        // This is true when any print record of type PRINT exists. When
                        // PrintRecords is null, it stays false and that result is cached.
                        _IsPrinted = PrintRecords.Find(o => o.PrintRecordType == PrintEngine.TPrintRecordType.Printed) != null;
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        private bool _IsEmailed;
        private bool IsEmailed_CACHED;
        [XPropertyDependency("PrintRecords", new string[] { "PrintRecordType" })]
        [GarroraReportOptions(true, false, "Emailed")]
        [XGroupable]
        public bool IsEmailed
        {
            get
            {
                if (!IsEmailed_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        // Only the PdfAndEmailed type counts here. A record of any other type does
                        // not make the order count as emailed.
                        _IsEmailed = PrintRecords.Find(o => o.PrintRecordType == PrintEngine.TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        private bool _IsPDF;
        private bool IsPDF_CACHED;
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
                        // Both the whole-document PDF type and the per-item PDF type count.
                        _IsPDF = PrintRecords.Find(o => o.PrintRecordType == PrintEngine.TPrintRecordType.Pdf || o.PrintRecordType == PrintEngine.TPrintRecordType.Pdf) != null;
                    }
                    // The flag is set even when PrintRecords was null, so that false result is
                    // kept for later reads.
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }

        
        /// <summary>
        /// Print records are matched on ForeignID equal to this order's ID and ForeignTable equal
        /// to the bracketed [PurchaseOrder] literal, with active rows only.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[PurchaseOrder]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XPrintRecord> PrintRecords { get; private set; }

        /// <summary>
        /// Items are joined on their PurchaseOrderID column equal to this order's ID, with active
        /// items only. Their QuantityNotReceived drives AllGoodsReceived.
        /// </summary>
        [XForeignKey("PurchaseOrderItem", "PurchaseOrderID", "ID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XPurchaseOrderItem> POItems { get; private set; }

        private bool _AllGoodsReceived;
        private bool AllGoodsReceived_CACHED;
        [XPropertyDependency("POItems", new string[] { "QuantityNotReceived" })]
        [GarroraReportOptions(true, false, "All Goods Received")]
        [XGroupable]
        public bool AllGoodsReceived
        {
            get
            {
                if (!AllGoodsReceived_CACHED)
                {
                    // Worked example: items not received 0, 0 and 2 set outstanding at the third
                    // item and give false, while items 0 and 0 give true. With POItems null, the
                    // result stays false and is cached.
                    bool outstanding = false;
                    if (POItems != null)
                    {
                        foreach (XPurchaseOrderItem poItem in POItems)
                        {
                            if (poItem.QuantityNotReceived > 0M)
                            {
                                outstanding = true;
                                break;
                            }
                        }
                        // An order with no items never counts as all received. It needs at least
                        // one item, and no item may have a positive quantity not received. A
                        // negative QuantityNotReceived does not count as outstanding.
                        _AllGoodsReceived = !outstanding && POItems.Count > 0;
                    }

                    AllGoodsReceived_CACHED = true;
                }
                return _AllGoodsReceived;
            }
        }

        private string _ProjectNumber;
        private bool ProjectNumber_CACHED;
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "ProjectLinkers", new string[] { "ProjectNumber" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "ProjectLinkers1", new string[] { "ProjectNumber" })]
        [XPropertyDependency(Core.eDatabaseType.Access, "ProjectLinkers2", new string[] { "ProjectNumber" })]
        [GarroraReportOptions(true, false, "Project No")]
        [XGroupable]
        public string ProjectNumber
        {
            get
            {
                if (!ProjectNumber_CACHED)
                {
                    StringBuilder projectNumbVal = new StringBuilder();
                    if (EffectiveProjectLinkers != null)
                    {
                        // Unlike the job and invoice lists, project numbers are not de-duplicated,
                        // so a project reached through more than one linker appears more than
                        // once. When no linkers are present this yields an empty string, not null.
                        foreach (XVProjectLinker projectLinker in EffectiveProjectLinkers)
                        {
                            if (projectLinker.ProjectNumber.HasValue)
                            {
                                // ProjectNumber is nullable, and only linkers with a value add
                                // text. For example, linkers 301, 301 and 305 give "301", "301"
                                // and "305" joined by MULTIPLE_SEPARATOR.
                                projectNumbVal.Append((projectNumbVal.Length == 0 ? projectLinker.ProjectNumber.ToString() : MULTIPLE_SEPARATOR + projectLinker.ProjectNumber.ToString()));
                            }
                        }
                    }
                    // The string is assigned even when no project linker list was loaded, so the
                    // result is empty rather than null, unlike JobNumber.
                    _ProjectNumber = projectNumbVal.ToString();
                    ProjectNumber_CACHED = true;
                }
                return _ProjectNumber;
            }
        }

        /// <summary>
        /// This merges the project linker lists in the same way as EffectivePILinkers. It returns
        /// null only when no project linker list was loaded.
        /// </summary>
        public List<XVProjectLinker> EffectiveProjectLinkers
        {
            get
            {
                if (!EffectiveProjectLinkers_CACHED)
                {
                    _EffectiveProjectLinkers = null;
                    if (ProjectLinkers != null ||
                        ProjectLinkers1 != null ||
                        ProjectLinkers2 != null)
                    {
                        _EffectiveProjectLinkers = new List<XVProjectLinker>();
                        if (ProjectLinkers != null) { _EffectiveProjectLinkers.AddRange(ProjectLinkers); }
                        if (ProjectLinkers1 != null) { _EffectiveProjectLinkers.AddRange(ProjectLinkers1); }
                        if (ProjectLinkers2 != null) { _EffectiveProjectLinkers.AddRange(ProjectLinkers2); }
                    }
                    EffectiveProjectLinkers_CACHED = true;
                }
                return _EffectiveProjectLinkers;
            }
        }
        /// <summary>
        /// These caches are declared after the property that uses them, and they follow the same
        /// flag pattern as the invoice and job linker caches.
        /// </summary>
        private List<XVProjectLinker> _EffectiveProjectLinkers;
        private bool EffectiveProjectLinkers_CACHED;

        /// <summary>
        /// The project linker views use the same [PurchaseOrder] ForeignTable and ForeignID join as
        /// the invoice and job linkers.
        /// </summary>
        [XForeignKey("VProjectLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVProjectLinker> ProjectLinkers { get; private set; }

        [XForeignKey("VProjectLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVProjectLinker> ProjectLinkers1 { get; private set; }

        [XForeignKey("VProjectLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVProjectLinker> ProjectLinkers2 { get; private set; }

        /// <summary>
        /// These reads must cover every list and singleton property declared with XForeignKey.
        /// Otherwise the property stays null and its derived values fall back to empty or false.
        /// All three linker variants are read because which ones are populated depends on the
        /// database type.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Every variant is read regardless of database type. Variants with no rows for the
            // current database are what make the Effective* merges skip them.
            ReadList<XPurchaseOrder, XVPILinker>(path, stuff, "PILinkers", true);
            ReadList<XPurchaseOrder, XVPILinker>(path, stuff, "PILinkers1", true);
            ReadList<XPurchaseOrder, XVPILinker>(path, stuff, "PILinkers2", true);

            ReadList<XPurchaseOrder, XVJobLinker>(path, stuff, "JobLinkers", true);
            ReadList<XPurchaseOrder, XVJobLinker>(path, stuff, "JobLinkers1", true);
            ReadList<XPurchaseOrder, XVJobLinker>(path, stuff, "JobLinkers2", true);

            ReadList<XPurchaseOrder, XVProjectLinker>(path, stuff, "ProjectLinkers", true);
            ReadList<XPurchaseOrder, XVProjectLinker>(path, stuff, "ProjectLinkers1", true);
            ReadList<XPurchaseOrder, XVProjectLinker>(path, stuff, "ProjectLinkers2", true);

            // Each string names a property of this class that is declared with XForeignKey.
            // Because the names are plain strings, renaming a property is not caught by the
            // compiler.
            ReadSingleton<XPurchaseOrder, XCompany>(path, stuff, "Supplier", true);
            ReadSingleton<XPurchaseOrder, XAddress>(path, stuff, "DeliveryAddress", true);
            ReadSingleton<XPurchaseOrder, XAddress>(path, stuff, "Address", true);
            ReadSingleton<XPurchaseOrder, XContact>(path, stuff, "CreatedByContact", true);
            ReadSingleton<XPurchaseOrder, XUser>(path, stuff, "CreatedByUser", true);

            ReadList<XPurchaseOrder, XPrintRecord>(path, stuff, "PrintRecords", true);

            ReadList<XPurchaseOrder, XClassificationLink>(path, stuff, "ClassificationLinks", true);
            // The preload list is read here, while Notes itself is left to its precached list
            // attribute.
            ReadList<XPurchaseOrder, XNote>(path, stuff, "Notes_FORPRELOAD", true);

            ReadList<XPurchaseOrder, XPurchaseOrderItem>(path, stuff, "POItems", true);
        }

        /// <summary>
        /// Only the fields named here are copied from the reader. A field missing from this switch
        /// keeps its default value. The reader column "TotalNett" is loaded into Total.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Each field item carries a column name and an ordinal. The switch matches on the name
            // and reads the reader value at that ordinal.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    // Each case passes the property's current value together with the raw reader
                    // value to XAssignValue, then assigns the result back to the same property.
                    case "PONumber": PONumber = XAssignValue(PONumber, dr[fi.Ordinal]); break;
                    case "CurrencyID": CurrencyID = XAssignValue(CurrencyID, dr[fi.Ordinal]); break;
                    case "ExchangeRate": ExchangeRate = XAssignValue(ExchangeRate, dr[fi.Ordinal]); break;
                    case "TotalNett": Total = XAssignValue(Total, dr[fi.Ordinal]); break;
                    case "TotalTax": TotalTax = XAssignValue(TotalTax, dr[fi.Ordinal]); break;
                    case "OrderDate": OrderDate = XAssignValue(OrderDate, dr[fi.Ordinal]); break;
                    
                        case "Prefix": Prefix = XAssignValue(Prefix, dr[fi.Ordinal]); break;
                    
                    // The raw integer is stored here. The PostedAccounts bool is derived from it
                    // on each read and is not cached.
                    case "PostedAccounts": PostedAccounts_int = XAssignValue(PostedAccounts_int, dr[fi.Ordinal]); break;
                    case "SupplierRef": SupplierRef = XAssignValue(SupplierRef, dr[fi.Ordinal]); break;
                    case "OurRef": OurRef = XAssignValue(OurRef, dr[fi.Ordinal]); break;
                    case "RequiredBy": RequiredBy = XAssignValue(RequiredBy, dr[fi.Ordinal]); break;
                    case "RequiredByDate": RequiredByDate = XAssignValue(RequiredByDate, dr[fi.Ordinal]); break;
                    case "CategoryClassificationID":
                        CategoryClassificationID = XAssignValue(CategoryClassificationID, dr[fi.Ordinal]);
                        break;
                    case "CompanyID": CompanyID = XAssignValue(CompanyID, dr[fi.Ordinal]); break;
                    case "OrderPlaced": OrderPlaced = XAssignValue(OrderPlaced, dr[fi.Ordinal]); break;
                    case "AccountsDescription":
                        AccountsDescription = XAssignValue(AccountsDescription, dr[fi.Ordinal]);
                        break;
                }
            }
        }

        

        /// <summary>
        /// The date bounds are inclusive at both ends. When showAll is false but neither a date
        /// range nor a company applies, the MAGIC_ALL item keeps the group from being empty, so it
        /// matches everything rather than nothing.
        /// </summary>
        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate, int? companyID)
        {
            // The outer group ANDs together whatever parts apply. With showAll false and companyID
            // 12, it holds two items: the date subgroup and the company equality.
            TSearchCriteriaGroup criSet = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            if (!showAll)
            {
                TSearchCriteriaGroup dsSet = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

                // The two date tests are placed in their own AND subgroup, which is added to the
                // outer group as one item.
                dsSet.Items.Add(new TSearchCriteriaItem("Order Date|(datetime)|PurchaseOrder|OrderDate", eSearchOperator.MORE_THAN_EQUAL_TO, fromDate));
                dsSet.Items.Add(new TSearchCriteriaItem("Order Date|(datetime)|PurchaseOrder|OrderDate", eSearchOperator.LESS_THAN_EQUAL_TO, toDate));
                criSet.Items.Add(dsSet);
            }
            if (companyID.HasValue)
            {
                criSet.Items.Add(new TSearchCriteriaItem("Customer|(int)|Quote|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, companyID.Value));
            }
            // This is reached only when showAll is true and companyID is null.
            if (criSet.Items.Count == 0)
            {
                // The MAGIC_ALL item has an empty field name and a null value. It is the only item
                // in the group whenever it is added.
                criSet.Items.Add(new TSearchCriteriaItem(
                    "",
                    eSearchOperator.MAGIC_ALL, null));
            }

            return criSet;
        }
    }
}
