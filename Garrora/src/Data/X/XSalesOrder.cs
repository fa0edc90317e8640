/*
 * Maps one sales-order row and its related records onto an object that lists, reports, searches
 * and printing can use. LoadDataSpecific copies the order's own columns from a data reader.
 * BuildResultSpecific then attaches the related company, addresses, notes, print records, items,
 * classification links and the quote, job, purchase-order, project and invoice linker lists, each
 * by property name. Computed properties derive display strings, native-currency totals and invoice
 * and print status from that loaded state. Most of them compute once and keep the result in a
 * paired _CACHED flag and backing field, and nothing in this class clears those flags, so the
 * related data must be attached before any derived property is first read. A static helper builds
 * the date-range and customer filter used to search orders.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garrora.Interfaces;
using Garrora.ReportClasses;
using Garrora.Search;
using Core;
using System.ComponentModel;
using Garrora.Data.X.Interfaces;
using static Garrora.Printing.PrintEngine;

namespace Garrora.Data.X
{
    /// <summary>
    /// Each linker category is loaded into three parallel lists, and an Effective* property merges
    /// them, so the totals read one sequence whichever lists were filled for the database in use.
    /// Totals taken from linked records are added once per linked record ID, using
    /// CustomValueRegistered and RegisterCustomTotalValue, and reach the result in the default
    /// currency wherever a conversion is possible.
    /// </summary>
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XSalesOrder>))]
    public class XSalesOrder : XBase, IXPreloadNotes, IPrintable, IXClassifications, INumberedDocument
    {
        #region INumberedDocument methods

        /// <summary>
        /// Returns the bare SONumber without Prefix; FullSONumber is the form that includes the
        /// prefix.
        /// </summary>
        public int GetDocumentNumber()
        {
            return this.SONumber;
        }

        /// <summary>
        /// Takes the name from a lambda expression rather than a literal, so the returned string,
        /// currently "SONumber", follows the property if it is renamed. Callers can pair this name
        /// with GetDocumentNumber to read or search the same field.
        /// </summary>
        public string GetDocumentNumberPropertyName()
        {
            return GetPropertyName(() => this.SONumber);
        }

        #endregion

        #region Database table name

        /// <summary>
        /// Looks the table name up in the shared object metadata under TSalesOrder, not
        /// XSalesOrder, so this class and GetTBaseType resolve to the same metadata entry.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TSalesOrder)].DatabaseTable;
            }
        }

        #endregion

        #region Search

        /// <summary>
        /// Builds a new search object on each call, so criteria added by one caller are not carried
        /// into another search.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TSalesOrderSearch();
        }

        /// <summary>
        /// Pairs this class with TSalesOrder, the same type whose metadata supplies the table name
        /// above.
        /// </summary>
        public override Type GetTBaseType()
        {
            return typeof(TSalesOrder);
        }

        /// <summary>
        /// Pipe-separated field descriptor for the order ID, written in the same shape as the
        /// descriptors built in BuildDateRangeSearchCriteriaGroup.
        /// </summary>
        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|SalesOrder|ID";
            }
        }

        /// <summary>
        /// Forwards every argument unchanged to the generic RunReport with XSalesOrder as the row
        /// type, so report rows come back as sales-order objects with all the computed properties
        /// below.
        /// </summary>
        public override System.Collections.IList RunReport(TReportTemplate report, string cacheGuid,
            Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XSalesOrder>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        #endregion Search

        #region IXClassification Methods

        /// <summary>
        /// Names the classification table whose tags belong to sales orders;
        /// ClassificationContainer is marked with the same SalesOrder table, and the
        /// ClassificationLinks key uses the matching literal.
        /// </summary>
        public eClassificationTableName ClassificationTable { get { return eClassificationTableName.SalesOrder; } }

        #endregion IXClassification Methods

        #region Created By User

        /// <summary>
        /// Left join from AddedUserID to the user ID that also reads archived users, so an order
        /// created by an archived user still resolves; the property stays null when no user
        /// matches.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XUser CreatedByUser { get; private set; }

        /// <summary>
        /// Returns an empty string rather than null when CreatedByUser did not load, so grouping
        /// and report columns get a value for every order.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Created by")]
        [XPropertyDependency("CreatedByUser", "DisplayName")]
        public string CreatedByUserName
        {
            get
            {
                if (CreatedByUser != null)
                {
                    return this.CreatedByUser.DisplayName;
                }
                return "";
            }
        }

        #endregion Created By User

        #region XFoxyClassificationContainer  .... aka Tags

        /// <summary>
        /// Reads the account manager's short name from the linked customer company. It is empty
        /// when Company is null, for example when the left join found no company for CompanyID.
        /// </summary>
        [GarroraReportOptions(true, false, "Account Manager")]
        [XPropertyDependency("Company", "AccountManagerShortName")]
        [XGroupable]
        public string AccountManager
        {
            get
            {
                if (Company != null)
                {
                    return Company.AccountManagerShortName;
                }
                else
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// The long dependency list names every ClassificationLinks column the container reads: the
        /// link keys, the classification ID and each typed user value, from text and number through
        /// yes/no and date to both memo forms.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.SalesOrder, "")]
        [XPropertyDependency("ClassificationLinks",
            "ClassificationThing", "Key",
            "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID",
            "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime",
            "UserValueMemo_HTML", "UserValueMemo_PlainText"
            )]
        public TClassificationContainer ClassificationContainer { get; set; }

        /// <summary>
        /// Matches links whose ForeignID equals this order's ID and whose ForeignTable equals the
        /// literal SalesOrder, reading active links only.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#SalesOrder", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XClassificationLink> ClassificationLinks { get; set; }
        #endregion XFoxyClassificationContainer ....aka Tags

        #region Common Properties

        #region Numbers

        /// <summary>
        /// Integer order number, read-only outside this class and filled from the SONumber column
        /// in LoadDataSpecific.
        /// </summary>
        [GarroraReportOptions(true, true, "SO Number")]
        [XField("SONumber")]
        public int SONumber { get; private set; }

        /// <summary>
        /// Optional text that FullSONumber places in front of SONumber.
        /// </summary>
        [GarroraReportOptions(true, false)]
        [XField("Prefix")]
        public string Prefix { get; private set; }

        #endregion Numbers

        #region Order Cancelled

        /// <summary>
        /// Unlike most column properties here, this one has a public setter, so code outside the
        /// class can change it after loading.
        /// </summary>
        [GarroraReportOptions(true, false, "Order Cancelled")]
        [XField("OrderCancelled")]
        public bool OrderCancelled { get; set; }

        #endregion // Order Cancelled

        #region Full Number

        /// <summary>
        /// Builds the displayed number: Prefix "SO" with SONumber 1234 gives "SO1234", while a null
        /// or empty Prefix gives just "1234".
        /// </summary>
        [GarroraReportOptions(true, true, "SO Number (prefixed)")]
        [XPropertyDependency("this", "Prefix", "SONumber")]
        public string FullSONumber
        {
            get
            {
                return string.IsNullOrEmpty(Prefix) ? SONumber.ToString()
                    : Prefix + SONumber.ToString();
            }
        }

        #endregion Full Number

        #region Carriage

        /// <summary>
        /// Carriage amount in the order's own currency, described by CurrencyID and ExchangeRate;
        /// CarriageNativeCurrency converts it.
        /// </summary>
        [XField("Carriage")]
        public decimal Carriage { get; private set; }

        /// <summary>
        /// Set once CarriageNativeCurrency has been computed; from then on the cached value is
        /// returned, even if Carriage or the currency data change later.
        /// </summary>
        private bool CarriageNativeCurrency_CACHED;
        private decimal _CarriageNativeCurrency;

        /// <summary>
        /// Converts Carriage from the order's currency and rate into the default currency. When
        /// DefaultCurrency is null the conversion is skipped, but the flag is still set, so the
        /// property returns 0 for this instance from then on.
        /// </summary>
        [GarroraReportOptions(true, false, "Carriage", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency", "Carriage", "CurrencyID", "ExchangeRate")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal CarriageNativeCurrency
        {
            get
            {
                if (!CarriageNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        _CarriageNativeCurrency = Utils.ConvertBetweenExchangeRates(this.Carriage,
                               CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    // The flag is set outside the null check, so a missing default currency is
                    // cached as the 0 default instead of being retried on every read.
                    CarriageNativeCurrency_CACHED = true;
                }
                return _CarriageNativeCurrency;
            }
        }
        #endregion Carriage

        #region Total Cost

        /// <summary>
        /// Cache pair for TotalCost; the flag is set after the first full pass over SOItems.
        /// </summary>
        private bool TotalCost_CACHED;
        private decimal _TotalCost;

        /// <summary>
        /// Sums CostTotal across every loaded item and returns 0 when the items list is null or
        /// empty; items costing 10.50 and 4.25 give 14.75. Its limit attribute names SQL Server
        /// only. SOItems must already be attached by BuildResultSpecific, or the 0 is cached.
        /// </summary>
        [XPropertyDependency("SOItems", "CostTotal")]
        [XLimitDatabaseTypes(Core.eDatabaseType.SQLServer)]
        public decimal TotalCost
        {
            get
            {
                if (!TotalCost_CACHED)
                {
                    // Reset before summing, so the single pass that runs builds the total from
                    // zero.
                    _TotalCost = 0;
                    if (this.SOItems != null)
                    {
                        foreach (XSalesOrderItem soi in this.SOItems)
                            _TotalCost += soi.CostTotal;
                    }
                    TotalCost_CACHED = true;
                }
                return _TotalCost;
            }
        }

        #endregion // Total Cost

        #region Total Cost In Native Currency

        private bool TotalCostNativeCurrency_CACHED;
        private decimal _TotalCostNativeCurrency;

        /// <summary>
        /// Applies the same conversion as CarriageNativeCurrency to TotalCost, so reading this
        /// property also runs and caches the item sum.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency", "TotalCost", "CurrencyID", "ExchangeRate")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalCostNativeCurrency
        {
            get
            {
                if (!TotalCostNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalCostNativeCurrency = Utils.ConvertBetweenExchangeRates(this.TotalCost,
                               CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalCostNativeCurrency_CACHED = true;
                }
                return _TotalCostNativeCurrency;
            }
        }

        #endregion // Total Cost In Native Currency

        #region SOItem Group Totals

        /// <summary>
        /// Both of these properties return 0 whatever is loaded. What they contribute is their
        /// dependency attributes, which name ItemGroups with its Qty and Description columns.
        /// </summary>
        [XPropertyDependency("ItemGroups", "Qty")]
        public int ItemGroups_Qty { get { return 0; } }

        [XPropertyDependency("ItemGroups", "Description")]
        public int ItemGroups_Desc { get { return 0; } }

        #endregion SOItem Group Totals
        #region XDataObject/Item stuff

        /// <summary>
        /// Item groups are matched on ForeignID to this order's ID and on ForeignTable to the
        /// bracketed literal [SalesOrder], while the ClassificationLinks key uses the unbracketed
        /// form.
        /// </summary>
        [XForeignKey("ItemGroup", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[SalesOrder]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XItemGroup> ItemGroups { get; private set; }

        /// <summary>
        /// Items are matched on their SOID column to this order's ID; TotalCost sums their
        /// CostTotal.
        /// </summary>
        [XForeignKey("SalesOrderItem", "SOID", "ID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XSalesOrderItem> SOItems { get; private set; }

        #endregion XDataObject/Item stuff
        #region Total Nett and Gross
        /// <summary>
        /// Mapped to the TotalNett column even though the property is named Total; LoadDataSpecific
        /// uses the same column name.
        /// </summary>
        [XField("TotalNett")]
        public decimal Total { get; private set; }

        private bool TotalNettNativeCurrency_CACHED;
        private decimal _TotalNettNativeCurrency;

        /// <summary>
        /// Nett total converted into the default currency. It is 0 when DefaultCurrency is null,
        /// and it is cached either way.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency", "Total", "CurrencyID", "ExchangeRate")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalNettNativeCurrency
        {
            get
            {
                if (!TotalNettNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalNettNativeCurrency = Utils.ConvertBetweenExchangeRates(
                            this.Total, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalNettNativeCurrency_CACHED = true;
                }
                return _TotalNettNativeCurrency;
            }
        }
        #region Total Tax
        /// <summary>
        /// Tax total in the order's own currency, read from the TotalTax column.
        /// </summary>
        [XField("TotalTax")]
        public decimal TotalTax { get; private set; }

        private bool TotalTaxNativeCurrency_CACHED;
        private decimal _TotalTaxNativeCurrency;

        /// <summary>
        /// Tax converted in the same way as the nett total, with the same 0 fallback when there is
        /// no default currency.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency", "TotalTax", "CurrencyID", "ExchangeRate")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalTaxNativeCurrency
        {
            get
            {
                if (!TotalTaxNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalTaxNativeCurrency = Utils.ConvertBetweenExchangeRates(
                            this.TotalTax, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalTaxNativeCurrency_CACHED = true;
                }
                return _TotalTaxNativeCurrency;
            }
        }
        #endregion Total Tax

        /// <summary>
        /// Not cached itself, but both of its parts are, so its value is fixed after the first
        /// read. With DefaultCurrency missing both parts are 0 and so is the gross; with a
        /// converted nett of 100 and tax of 20 it returns 120.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "TotalTaxNativeCurrency", "TotalNettNativeCurrency")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalGrossNativeCurrency
        {
            get
            {
                return TotalNettNativeCurrency + TotalTaxNativeCurrency;
            }
        }
        #endregion Total Nett and Gross

        /// <summary>
        /// Exposes the customer company's classification container for reports, marked as the
        /// Company table's "Customer" tags. It returns null, not an empty container, when no
        /// company loaded.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Company", "ClassificationContainer")]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                if (Company != null)
                {
                    return Company.ClassificationContainer;
                }
                return null;
            }
        }

        #region Currency/Date stuff

        /// <summary>
        /// Currency of the order's own amounts; every conversion above passes it as the
        /// from-currency, together with ExchangeRate.
        /// </summary>
        [XField("CurrencyID")]
        public int CurrencyID { get; private set; }

        [GarroraReportOptions(true, false, "Exchange Rate")]
        [XField("ExchangeRate")]
        public decimal ExchangeRate { get; private set; }

        /// <summary>
        /// Order date, also the field that BuildDateRangeSearchCriteriaGroup filters on.
        /// </summary>
        [GarroraReportOptions(true, true, "Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("SODate")]
        [XGroupable]
        public DateTime SODate { get; private set; }

        /// <summary>
        /// Nullable, so an order can have no despatch date.
        /// </summary>
        [GarroraReportOptions(true, true, "Despatch Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("DespatchDate")]
        public DateTime? DespatchDate { get; private set; }
        #endregion Currency/Date stuff

        #region Currency

        /// <summary>
        /// Resolved from a precached set by CurrencyID rather than by a join; CurrencyISOCODEA
        /// reads it.
        /// </summary>
        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency { get; private set; }

        /// <summary>
        /// The default currency that every *NativeCurrency property converts into. When it is null,
        /// the order-level properties fall back to 0 and the linker totals add unconverted amounts.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }
        #endregion Currency

        #region Category

        /// <summary>
        /// Key of the classification that gives the order its category; CategoryClassification is
        /// looked up from the precached set by this ID.
        /// </summary>
        [XField("CategoryClassificationID")]
        public int CategoryClassificationID { get; private set; }

        [XPrecachedObjectProperty("CategoryClassificationID", "")]
        public XClassification CategoryClassification { get; private set; }

        /// <summary>
        /// Returns an empty string when CategoryClassification is null, so grouping by category
        /// always has a key.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Category")]
        [XPropertyDependency("this", "CategoryClassificationID", "CategoryClassification")]
        public string CategoryString
        {
            get
            {
                if (CategoryClassification != null)
                {
                    return this.CategoryClassification.Description;
                }
                return "";
            }
        }
        #endregion Category

        #region Currency ISOCODEA calculated
        /// <summary>
        /// Currency code taken from the precached Currency; empty when that currency did not
        /// resolve.
        /// </summary>
        [XPropertyDependency("this", "Currency")]
        public string CurrencyISOCODEA
        {
            get
            {
                if (Currency != null)
                {
                    return Currency.ISOCODEA;
                }
                else
                {
                    return "";
                }
            }
        }
        #endregion // Currency ISOCODEA calculated

        #region Company

        /// <summary>
        /// Customer company key. Company is joined on it, and the date-range filter compares it to
        /// the chosen customer.
        /// </summary>
        [XField("CompanyID")]
        public int CompanyID { get; private set; }

        /// <summary>
        /// Left join that includes archived companies, so orders for archived customers still show
        /// a company name and contact.
        /// </summary>
        [XForeignKey("Company", "ID","CompanyID",eXReadOption.ActiveAndArchived, eXJoinType.LEFT,"")]
        public XCompany Company { get; private set; }

        /// <summary>
        /// Each of the three company-derived strings returns empty rather than null when Company is
        /// null, which keeps grouping and sorting free of nulls.
        /// </summary>
        [GarroraReportOptions(true, true, "Company Name")]
        [XPropertyDependency("Company", "DisplayName")]
        [XGroupable]
        public string CompanyName
        {
            get
            {
                if (Company != null)
                {
                    return Company.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }

        [GarroraReportOptions(true, false, "Company Contact")]
        [XPropertyDependency("Company", "MainContactName")]
        [XGroupable]
        public string CompanyContact
        {
            get
            {
                if (Company != null)
                {
                    return Company.MainContactName;
                }
                else
                {
                    return "";
                }
            }
        }

        [GarroraReportOptions(true, false, "Company Contact Email")]
        [XPropertyDependency("Company", "MainContactEmail")]
        [XGroupable]
        public string CompanyContactEmail
        {
            get
            {
                if (Company != null)
                {
                    return Company.MainContactEmail;
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion Company

        #region CustomerRef, OurRef stuff

        [GarroraReportOptions(true, true, "Customer Reference")]
        [XField("CustomerRef")]
        public string CustomerRef { get; private set; }

        [GarroraReportOptions(true, true, "Our Reference")]
        [XField("OurRef")]
        public string OurRef { get; private set; }

        #endregion CustomerRef, OurRef stuff

        #region Miscellaneous properties

        [XField("Commissioned")]
        [GarroraReportOptions(true, true, "Commissioned")]
        public bool Commissioned { get; private set; }

        /// <summary>
        /// Stored as a plain integer from the Terms column; this class does not interpret it.
        /// </summary>
        [XField("Terms")]
        [GarroraReportOptions(true, false, "Terms")]
        public int Terms { get; private set; }

        #endregion Miscellaneous properties

        #region Addresses

        /// <summary>
        /// Joined on DeliveryAddressID and including archived addresses, so an archived delivery
        /// address still prints.
        /// </summary>
        [XForeignKey("Address", "ID", "DeliveryAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress DeliveryAddress { get; private set; }

        /// <summary>
        /// One-line address with its description, taken from SOAddress; string.Empty when that
        /// address did not load.
        /// </summary>
        [GarroraReportOptions(true, true, "Address (With Description)")]
        [XPropertyDependency("SOAddress", "DescriptionAndAddressOneLine")]
        public string SalesOrderAddressWithDescription
        {
            get
            {
                return SOAddress == null ? string.Empty : this.SOAddress.DescriptionAndAddressOneLine;
            }
        }

        [GarroraReportOptions(true, false, "Delivery Address (With Description)")]
        [XPropertyDependency("DeliveryAddress", "DescriptionAndAddressOneLine")]
        public string SalesOrderDeliveryAddressWithDescription
        {
            get
            {
                return  DeliveryAddress == null ? string.Empty : this.DeliveryAddress.DescriptionAndAddressOneLine;
            }
        }

        [GarroraReportOptions(true, false, "Address")]
        [XPropertyDependency("SOAddress", "AddressOneLine")]
        public string SalesOrderAddress
        {
            get
            {
                return SOAddress == null ? string.Empty : this.SOAddress.AddressOneLine;
            }
        }

        [GarroraReportOptions(true, false, "Delivery Address")]
        [XPropertyDependency("DeliveryAddress", "AddressOneLine")]
        public string SalesOrderDeliveryAddress
        {
            get
            {
                return DeliveryAddress == null ? string.Empty : this.DeliveryAddress.AddressOneLine;
            }
        }

        /// <summary>
        /// Joined on SOInvoiceAddressID, so SOAddress and the SalesOrderAddress strings show the
        /// invoice address, not the delivery one.
        /// </summary>
        [XForeignKey("Address", "ID", "SOInvoiceAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress SOAddress { get; private set; }

        #endregion Addresses

        #region Nett Monthly

        [XField("NettMonthly")]
        [GarroraReportOptions(true, false, "Nett Monthly")]
        public bool NettMonthly { get; private set; }

        #endregion Nett Monthly

        #region Quote Linkers

        /// <summary>
        /// Cache pair for the quote total; the nullable field lets null mean that no linked quote
        /// had a total.
        /// </summary>
        private bool QuoteTotalNativeCurrency_CACHED;
        private decimal? _QuoteTotalNativeCurrency;

        /// <summary>
        /// Each database type gets its own dependency attributes: SQL Server names QuoteLinkers,
        /// and Access names QuoteLinkers1 and QuoteLinkers2. EffectiveQuoteLinkers merges all
        /// three, so the getter works whichever were loaded.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Quote Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "QuoteLinkers", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(eDatabaseType.Access, "QuoteLinkers1", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        [XPropertyDependency(eDatabaseType.Access, "QuoteLinkers2", "QuoteTotal", "QuoteCurrency", "QuoteExchangeRate", "QuoteID")]
        public decimal? QuoteTotalNativeCurrency
        {
            get
            {
                if (!QuoteTotalNativeCurrency_CACHED)
                {
                    // Starts as null, not 0, so an order with no linked quote totals returns null
                    // and reports can tell it apart from a real zero.
                    _QuoteTotalNativeCurrency = null;
                    if (EffectiveQuoteLinkers != null)
                    {
                        foreach (XVQuoteLinker ql in EffectiveQuoteLinkers)
                        {
                            // Linkers without a total are skipped and do not turn a null sum into
                            // a value.
                            if (ql.QuoteTotal != null)
                            {
                                int quoteID = ql.QuoteID;
                                string key = "QuoteTotalNativeCurrency";
                                // A quote ID already registered under this key is not added again,
                                // so the same quote reached through two of the merged lists is
                                // counted once.
                                if (!CustomValueRegistered(key, typeof(XQuote), quoteID))
                                {
                                    decimal q;
                                    // A missing quote exchange rate is treated as 1.
                                    decimal fromEx = 1;
                                    if (ql.QuoteExchangeRate != null)
                                    {
                                        fromEx = ql.QuoteExchangeRate.Value;
                                    }
                                    // Converts only when both the quote's currency and the default
                                    // currency are known; otherwise the quote total is added as
                                    // stored, in its own currency.
                                    if (ql.QuoteCurrency != null && this.DefaultCurrency != null)
                                    {
                                        q = Utils.ConvertBetweenExchangeRates(ql.QuoteTotal.Value,
                                            ql.QuoteCurrency.ID, fromEx,
                                            this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                        q = ql.QuoteTotal.Value;
                                    // Worked example: quote totals of 100 and 50 with no currency
                                    // loaded take the sum from null to 100 to 150.
                                    if (_QuoteTotalNativeCurrency != null)
                                        _QuoteTotalNativeCurrency = _QuoteTotalNativeCurrency + q;
                                    else
                                        _QuoteTotalNativeCurrency = q;
                                    // Records this quote's amount under the key and quote ID,
                                    // which is the registration the check above looks for on later
                                    // linkers.
                                    this.RegisterCustomTotalValue(key, quoteID, q, typeof(XSalesOrder), typeof(XQuote), "");
                                }
                            }
                        }
                    }
                    QuoteTotalNativeCurrency_CACHED = true;
                }
                return _QuoteTotalNativeCurrency;
            }
        }

        /// <summary>
        /// Cache pair for the merged quote linker list.
        /// </summary>
        private bool EffectiveQuoteLinkers_CACHED;
        private List<XVQuoteLinker> _EffectiveQuoteLinkers;

        /// <summary>
        /// Concatenates QuoteLinkers, QuoteLinkers1 and QuoteLinkers2 in that order. The result is
        /// null only when all three are null; if any one loaded, even empty, it is a list that may
        /// be empty. The same list instance is returned on every later read, so changes to it are
        /// seen by later reads.
        /// </summary>
        public List<XVQuoteLinker> EffectiveQuoteLinkers
        {
            get
            {
                if (!EffectiveQuoteLinkers_CACHED)
                {
                    _EffectiveQuoteLinkers = null;
                    if (QuoteLinkers != null || QuoteLinkers1 != null || QuoteLinkers2 != null)
                    {
                        _EffectiveQuoteLinkers = new List<XVQuoteLinker>();
                        if (QuoteLinkers != null)
                            _EffectiveQuoteLinkers.AddRange(QuoteLinkers);
                        if (QuoteLinkers1 != null)
                            _EffectiveQuoteLinkers.AddRange(QuoteLinkers1);
                        if (QuoteLinkers2 != null)
                            _EffectiveQuoteLinkers.AddRange(QuoteLinkers2);
                    }
                    EffectiveQuoteLinkers_CACHED = true;
                }
                return _EffectiveQuoteLinkers;
            }
        }

        /// <summary>
        /// The three quote linker lists differ only in the source named in the key. All three match
        /// ForeignTable to the literal [SalesOrder] and ForeignID to this order's ID, with the
        /// NONE_UseWithCare read option.
        /// </summary>
        [XForeignKey("VQuoteLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVQuoteLinker> QuoteLinkers { get; private set; }
        [XForeignKey("VQuoteLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVQuoteLinker> QuoteLinkers1 { get; private set; }
        [XForeignKey("VQuoteLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVQuoteLinker> QuoteLinkers2 { get; private set; }

        #endregion

        #region Job Linkers


        /// <summary>
        /// Cache pair for the job total, null until some linked job has a total.
        /// </summary>
        private bool JobTotalNativeCurrency_CACHED;
        private decimal? _JobTotalNativeCurrency;

        /// <summary>
        /// Follows the same steps as QuoteTotalNativeCurrency over job linkers: skip linkers
        /// without a JobTotal, add each job ID once, treat a missing rate as 1, convert only when
        /// both currencies are known, and return null when nothing was added.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Job Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", "JobTotal", "JobCurrency", "JobExchangeRate", "JobID")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", "JobTotal", "JobCurrency", "JobExchangeRate", "JobID")]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", "JobTotal", "JobCurrency", "JobExchangeRate", "JobID")]
        public decimal? JobTotalNativeCurrency
        {
            get
            {
                if (!JobTotalNativeCurrency_CACHED)
                {
                    _JobTotalNativeCurrency = null;
                    if (EffectiveJobLinkers != null)
                    {
                        foreach (XVJobLinker jl in EffectiveJobLinkers)
                        {
                            if (jl.JobTotal != null)
                            {
                                int jobID = jl.JobID;
                                string key = "JobTotalNativeCurrency";
                                // Uses its own key, so a job counted here has no effect on
                                // registrations made under the quote, PO or project keys.
                                if (!CustomValueRegistered(key, typeof(XJob), jobID))
                                {
                                    decimal t;
                                    decimal fromEx = 1;
                                    if (jl.JobExchangeRate != null)
                                    {
                                        fromEx = jl.JobExchangeRate.Value;
                                    }
                                    if (jl.JobCurrency != null && this.DefaultCurrency != null)
                                    {
                                        t = Utils.ConvertBetweenExchangeRates(jl.JobTotal.Value,
                                            jl.JobCurrency.ID, fromEx,
                                            this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                        t = jl.JobTotal.Value;
                                    if (_JobTotalNativeCurrency != null)
                                        _JobTotalNativeCurrency = _JobTotalNativeCurrency + t;
                                    else
                                        _JobTotalNativeCurrency = t;
                                    this.RegisterCustomTotalValue(key, jobID, t, typeof(XSalesOrder), typeof(XJob), "");
                                }
                            }
                        }
                    }
                    JobTotalNativeCurrency_CACHED = true;
                }
                return _JobTotalNativeCurrency;
            }
        }

        /// <summary>
        /// Cache pair for the merged job linker list.
        /// </summary>
        private bool EffectiveJobLinkers_CACHED;
        private List<XVJobLinker> _EffectiveJobLinkers;

        /// <summary>
        /// Merges JobLinkers, JobLinkers1 and JobLinkers2 in that order; null only when all three
        /// are null, and built once per instance.
        /// </summary>
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                if (!EffectiveJobLinkers_CACHED)
                {
                    _EffectiveJobLinkers = null;
                    if (JobLinkers != null || JobLinkers1 != null || JobLinkers2 != null)
                    {
                        _EffectiveJobLinkers = new List<XVJobLinker>();
                        if (JobLinkers != null)
                            _EffectiveJobLinkers.AddRange(JobLinkers);
                        if (JobLinkers1 != null)
                            _EffectiveJobLinkers.AddRange(JobLinkers1);
                        if (JobLinkers2 != null)
                            _EffectiveJobLinkers.AddRange(JobLinkers2);
                    }
                    EffectiveJobLinkers_CACHED = true;
                }
                return _EffectiveJobLinkers;
            }
        }

        /// <summary>
        /// Same key shape as the quote linkers, taken from the three job linker sources.
        /// </summary>
        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers { get; private set; }
        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers1 { get; private set; }
        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers2 { get; private set; }

        #endregion

        #region PO Linkers

        /// <summary>
        /// Cache pair for the nett purchase-order total.
        /// </summary>
        private bool POTotalNativeCurrency_CACHED;
        private decimal? _POTotalNativeCurrency;

        /// <summary>
        /// Sums POTotal over the merged PO linkers, once per PO ID, in the default currency where
        /// both currencies are known. It returns null when no linker carries a total.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "PO Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "POTotal", "POCurrency", "POExchangeRate", "POID")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", "POTotal", "POCurrency", "POExchangeRate", "POID")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", "POTotal", "POCurrency", "POExchangeRate", "POID")]
        public decimal? POTotalNativeCurrency
        {
            get
            {
                if (!POTotalNativeCurrency_CACHED)
                {
                    _POTotalNativeCurrency = null;
                    if (EffectivePOLinkers != null)
                    {
                        foreach (XVPOLinker pol in EffectivePOLinkers)
                        {
                            if (pol.POTotal != null)
                            {
                                int poID = pol.POID;
                                string key = "POTotalNativeCurrency";
                                // Nett and gross use different keys, so one PO is counted once in
                                // each of the two totals rather than once across both.
                                if (!CustomValueRegistered(key, typeof(XPurchaseOrder), poID))
                                {
                                    decimal t;
                                    decimal fromEx = 1;
                                    if (pol.POExchangeRate != null)
                                    {
                                        fromEx = pol.POExchangeRate.Value;
                                    }
                                    if (pol.POCurrency != null && this.DefaultCurrency != null)
                                    {
                                        t = Utils.ConvertBetweenExchangeRates(pol.POTotal.Value,
                                            pol.POCurrency.ID, fromEx,
                                            this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                        t = pol.POTotal.Value;
                                    if (_POTotalNativeCurrency != null)
                                        _POTotalNativeCurrency = _POTotalNativeCurrency + t;
                                    else
                                        _POTotalNativeCurrency = t;
                                    this.RegisterCustomTotalValue(key, poID, t, typeof(XSalesOrder), typeof(XPurchaseOrder), "");
                                }
                            }
                        }
                    }
                    POTotalNativeCurrency_CACHED = true;
                }
                return _POTotalNativeCurrency;
            }
        }

        /// <summary>
        /// Cache pair for the gross purchase-order total.
        /// </summary>
        private bool POTotalGrossNativeCurrency_CACHED;
        private decimal? _POTotalGrossNativeCurrency;

        /// <summary>
        /// Same steps as POTotalNativeCurrency, applied to POTotalGross, with the same currency
        /// fallbacks.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "PO Total (Gross)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "POTotalGross", "POCurrency", "POExchangeRate", "POID")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", "POTotalGross", "POCurrency", "POExchangeRate", "POID")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", "POTotalGross", "POCurrency", "POExchangeRate", "POID")]
        public decimal? POTotalGrossNativeCurrency
        {
            get
            {
                if (!POTotalGrossNativeCurrency_CACHED)
                {
                    _POTotalGrossNativeCurrency = null;
                    if (EffectivePOLinkers != null)
                    {
                        foreach (XVPOLinker pol in EffectivePOLinkers)
                        {
                            // A PO that has a nett total but a null gross total is skipped here,
                            // so the gross sum can cover fewer POs than the nett one.
                            if (pol.POTotalGross != null)
                            {
                                int poID = pol.POID;
                                string key = "POTotalGrossNativeCurrency";
                                if (!CustomValueRegistered(key, typeof(XPurchaseOrder), poID))
                                {
                                    decimal t;
                                    decimal fromEx = 1;
                                    if (pol.POExchangeRate != null)
                                    {
                                        fromEx = pol.POExchangeRate.Value;
                                    }
                                    if (pol.POCurrency != null && this.DefaultCurrency != null)
                                    {
                                        t = Utils.ConvertBetweenExchangeRates(pol.POTotalGross.Value,
                                            pol.POCurrency.ID, fromEx,
                                            this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                        t = pol.POTotalGross.Value;
                                    if (_POTotalGrossNativeCurrency != null)
                                        _POTotalGrossNativeCurrency = _POTotalGrossNativeCurrency + t;
                                    else
                                        _POTotalGrossNativeCurrency = t;
                                    this.RegisterCustomTotalValue(key, poID, t, typeof(XSalesOrder), typeof(XPurchaseOrder), "");
                                }
                            }
                        }
                    }
                    POTotalGrossNativeCurrency_CACHED = true;
                }
                return _POTotalGrossNativeCurrency;
            }
        }

        /// <summary>
        /// Cache pair for the merged PO linker list, which is also walked by both PI totals.
        /// </summary>
        private bool EffectivePOLinkers_CACHED;
        private List<XVPOLinker> _EffectivePOLinkers;

        /// <summary>
        /// Merges POLinkers, POLinkers1 and POLinkers2 in that order; null only when all three are
        /// null, and built once per instance.
        /// </summary>
        public List<XVPOLinker> EffectivePOLinkers
        {
            get
            {
                if (!EffectivePOLinkers_CACHED)
                {
                    _EffectivePOLinkers = null;
                    if (POLinkers != null || POLinkers1 != null || POLinkers2 != null)
                    {
                        _EffectivePOLinkers = new List<XVPOLinker>();
                        if (POLinkers != null)
                            _EffectivePOLinkers.AddRange(POLinkers);
                        if (POLinkers1 != null)
                            _EffectivePOLinkers.AddRange(POLinkers1);
                        if (POLinkers2 != null)
                            _EffectivePOLinkers.AddRange(POLinkers2);
                    }
                    EffectivePOLinkers_CACHED = true;
                }
                return _EffectivePOLinkers;
            }
        }

        /// <summary>
        /// Same key shape as the other linkers, taken from the three PO linker sources.
        /// </summary>
        [XForeignKey("VPOLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPOLinker> POLinkers { get; private set; }
        [XForeignKey("VPOLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPOLinker> POLinkers1 { get; private set; }
        [XForeignKey("VPOLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVPOLinker> POLinkers2 { get; private set; }

        #endregion PO Linkers

        #region Project Linkers

        /// <summary>
        /// Cache pair for the project estimate total.
        /// </summary>
        private bool ProjectTotalEstimateNativeCurrency_CACHED;
        private decimal? _ProjectTotalEstimateNativeCurrency;

        /// <summary>
        /// Sums ProjectTotalEstimatedCharge over the merged project linkers, once per project ID,
        /// converting where both currencies are known. It returns null when no project has an
        /// estimate.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Project Estimate Value (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "ProjectLinkers", "ProjectTotalEstimatedCharge", "ProjectCurrency", "ProjectExchangeRate", "ProjectID")]
        [XPropertyDependency(eDatabaseType.Access, "ProjectLinkers1", "ProjectTotalEstimatedCharge", "ProjectCurrency", "ProjectExchangeRate", "ProjectID")]
        [XPropertyDependency(eDatabaseType.Access, "ProjectLinkers2", "ProjectTotalEstimatedCharge", "ProjectCurrency", "ProjectExchangeRate", "ProjectID")]
        public decimal? ProjectTotalEstimateNativeCurrency
        {
            get
            {
                if (!ProjectTotalEstimateNativeCurrency_CACHED)
                {
                    _ProjectTotalEstimateNativeCurrency = null;
                    if (EffectiveProjectLinkers != null)
                    {
                        foreach (XVProjectLinker vpl in EffectiveProjectLinkers)
                        {
                            if (vpl.ProjectTotalEstimatedCharge != null)
                            {
                                int projectID = vpl.ProjectID;
                                string key = "ProjectTotalEstimateNativeCurrency";
                                // A project already registered under this key is skipped, so a
                                // project that appears in more than one source list is counted
                                // once.
                                if (!CustomValueRegistered(key, typeof(XProject), projectID))
                                {
                                    decimal t;
                                    decimal fromEx = 1;
                                    if (vpl.ProjectExchangeRate != null)
                                    {
                                        fromEx = vpl.ProjectExchangeRate.Value;
                                    }
                                    if (vpl.ProjectCurrency != null && this.DefaultCurrency != null)
                                    {
                                        t = Utils.ConvertBetweenExchangeRates(
                                            vpl.ProjectTotalEstimatedCharge.Value,
                                            vpl.ProjectCurrency.ID, fromEx,
                                            this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                                    }
                                    else
                                        t = vpl.ProjectTotalEstimatedCharge.Value;
                                    if (_ProjectTotalEstimateNativeCurrency != null)
                                        _ProjectTotalEstimateNativeCurrency = _ProjectTotalEstimateNativeCurrency + t;
                                    else
                                        _ProjectTotalEstimateNativeCurrency = t;
                                    this.RegisterCustomTotalValue(key, projectID, t, typeof(XSalesOrder), typeof(XProject), "");
                                }
                            }
                        }
                    }
                    ProjectTotalEstimateNativeCurrency_CACHED = true;
                }
                return _ProjectTotalEstimateNativeCurrency;
            }
        }

        /// <summary>
        /// Cache pair for the merged project linker list.
        /// </summary>
        private bool EffectiveProjectLinkers_CACHED;
        private List<XVProjectLinker> _EffectiveProjectLinkers;

        /// <summary>
        /// Merges ProjectLinkers, ProjectLinkers1 and ProjectLinkers2 in that order; null only when
        /// all three are null, and built once per instance.
        /// </summary>
        public List<XVProjectLinker> EffectiveProjectLinkers
        {
            get
            {
                if (!EffectiveProjectLinkers_CACHED)
                {
                    _EffectiveProjectLinkers = null;
                    if (ProjectLinkers != null || ProjectLinkers1 != null || ProjectLinkers2 != null)
                    {
                        _EffectiveProjectLinkers = new List<XVProjectLinker>();
                        if (ProjectLinkers != null)
                            _EffectiveProjectLinkers.AddRange(ProjectLinkers);
                        if (ProjectLinkers1 != null)
                            _EffectiveProjectLinkers.AddRange(ProjectLinkers1);
                        if (ProjectLinkers2 != null)
                            _EffectiveProjectLinkers.AddRange(ProjectLinkers2);
                    }
                    EffectiveProjectLinkers_CACHED = true;
                }
                return _EffectiveProjectLinkers;
            }
        }

        /// <summary>
        /// Same key shape as the other linkers, taken from the three project linker sources.
        /// </summary>
        [XForeignKey("VProjectLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVProjectLinker> ProjectLinkers { get; private set; }
        [XForeignKey("VProjectLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVProjectLinker> ProjectLinkers1 { get; private set; }
        [XForeignKey("VProjectLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVProjectLinker> ProjectLinkers2 { get; private set; }

        #endregion Project Linkers

        #region POPI

        /// <summary>
        /// Cache pair for the nett total of purchase invoices reached through this order's POs.
        /// </summary>
        private bool POPITotalNativeCurrency_CACHED;
        private decimal? _POPITotalNativeCurrency;

        /// <summary>
        /// Walks two levels, from each PO linker to its PurchaseOrder and then to that order's
        /// merged PI linkers, and adds each PI total once per PI ID.
        /// </summary>
        [GarroraReportOptions(true, false, "PI Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "PITotalNativeCurrency")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", "PITotalNativeCurrency")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", "PITotalNativeCurrency")]
        public decimal? POPITotalNativeCurrency
        {
            get
            {
                if (!POPITotalNativeCurrency_CACHED)
                {
                    _POPITotalNativeCurrency = null;
                    if (EffectivePOLinkers != null)
                    {
                        foreach (XVPOLinker pol in EffectivePOLinkers)
                        {
                            // POs whose PurchaseOrder object did not load are skipped, so their
                            // invoices are left out of the total.
                            if (pol.PurchaseOrder != null)
                            {
                                if (pol.PurchaseOrder.EffectivePILinkers != null)
                                {
                                    foreach (XVPILinker ppi in pol.PurchaseOrder.EffectivePILinkers)
                                    {
                                        if (ppi.PITotal != null)
                                        {
                                            int piID = ppi.PIID;
                                            string key = "POPITotalNativeCurrency";
                                            // Deduplicates by purchase-invoice ID, so an invoice
                                            // covering two POs of this order is added only once.
                                            if (!CustomValueRegistered(key, typeof(XPurchaseInvoice), piID))
                                            {
                                                decimal t;
                                                decimal fromEx = 1;
                                                if (ppi.PIExchangeRate != null)
                                                {
                                                    fromEx = ppi.PIExchangeRate.Value;
                                                }
                                                // The same currency rules as the other linker
                                                // totals: a missing rate counts as 1, and an unknown
                                                // currency leaves the amount unconverted.
                                                if (ppi.PICurrency != null && this.DefaultCurrency != null)
                                                {
                                                    t = Utils.ConvertBetweenExchangeRates(ppi.PITotal.Value,
                                                        ppi.PICurrency.ID, fromEx,
                                                        this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                                                }
                                                else
                                                    t = ppi.PITotal.Value;
                                                if (_POPITotalNativeCurrency != null)
                                                    _POPITotalNativeCurrency = _POPITotalNativeCurrency + t;
                                                else
                                                    _POPITotalNativeCurrency = t;
                                                this.RegisterCustomTotalValue(key, piID, t, typeof(XSalesOrder), typeof(XPurchaseInvoice), "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    POPITotalNativeCurrency_CACHED = true;
                }
                return _POPITotalNativeCurrency;
            }
        }

        /// <summary>
        /// Cache pair for the gross purchase-invoice total.
        /// </summary>
        private bool POPITotalGrossNativeCurrency_CACHED;
        private decimal? _POPITotalGrossNativeCurrency;

        /// <summary>
        /// Same two-level walk as POPITotalNativeCurrency, applied to PITotalGross, with its own
        /// registration key.
        /// </summary>
        [GarroraReportOptions(true, false, "PI Total (Gross)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "PITotalGrossNativeCurrency")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", "PITotalGrossNativeCurrency")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", "PITotalGrossNativeCurrency")]
        public decimal? POPITotalGrossNativeCurrency
        {
            get
            {
                if (!POPITotalGrossNativeCurrency_CACHED)
                {
                    _POPITotalGrossNativeCurrency = null;
                    if (EffectivePOLinkers != null)
                    {
                        foreach (XVPOLinker pol in EffectivePOLinkers)
                        {
                            if (pol.PurchaseOrder != null)
                            {
                                if (pol.PurchaseOrder.EffectivePILinkers != null)
                                {
                                    foreach (XVPILinker ppi in pol.PurchaseOrder.EffectivePILinkers)
                                    {
                                        // An invoice with a null gross total is skipped here even
                                        // if its nett total was counted.
                                        if (ppi.PITotalGross != null)
                                        {
                                            int piID = ppi.PIID;
                                            string key = "POPITotalGrossNativeCurrency";
                                            if (!CustomValueRegistered(key, typeof(XPurchaseInvoice), piID))
                                            {
                                                decimal t;
                                                decimal fromEx = 1;
                                                if (ppi.PIExchangeRate != null)
                                                {
                                                    fromEx = ppi.PIExchangeRate.Value;
                                                }
                                                if (ppi.PICurrency != null && this.DefaultCurrency != null)
                                                {
                                                    t = Utils.ConvertBetweenExchangeRates(ppi.PITotalGross.Value,
                                                        ppi.PICurrency.ID,fromEx,
                                                        this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                                                }
                                                else
                                                    t = ppi.PITotalGross.Value;
                                                if (_POPITotalGrossNativeCurrency != null)
                                                    _POPITotalGrossNativeCurrency = _POPITotalGrossNativeCurrency + t;
                                                else
                                                    _POPITotalGrossNativeCurrency = t;
                                                this.RegisterCustomTotalValue(key, piID, t, typeof(XSalesOrder), typeof(XPurchaseInvoice), "");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    POPITotalGrossNativeCurrency_CACHED = true;
                }
                return _POPITotalGrossNativeCurrency;
            }
        }

        #endregion POPI

        #region POPI linkers

        /// <summary>
        /// Cache pair for the merged sales-invoice linker list, which is read by every invoice
        /// property below.
        /// </summary>
        private bool EffectiveInvoiceLinkers_CACHED;
        private List<XVInvoiceLinker> _EffectiveInvoiceLinkers;

        /// <summary>
        /// Merges InvoiceLinkers, InvoiceLinkers1 and InvoiceLinkers2 in that order; null only when
        /// all three are null, and built once per instance.
        /// </summary>
        public List<XVInvoiceLinker> EffectiveInvoiceLinkers
        {
            get
            {
                if (!EffectiveInvoiceLinkers_CACHED)
                {
                    _EffectiveInvoiceLinkers = null;
                    if (InvoiceLinkers != null || InvoiceLinkers1 != null || InvoiceLinkers2 != null)
                    {
                        _EffectiveInvoiceLinkers = new List<XVInvoiceLinker>();
                        if (InvoiceLinkers != null)
                            _EffectiveInvoiceLinkers.AddRange(InvoiceLinkers);
                        if (InvoiceLinkers1 != null)
                            _EffectiveInvoiceLinkers.AddRange(InvoiceLinkers1);
                        if (InvoiceLinkers2 != null)
                            _EffectiveInvoiceLinkers.AddRange(InvoiceLinkers2);
                    }
                    EffectiveInvoiceLinkers_CACHED = true;
                }
                return _EffectiveInvoiceLinkers;
            }
        }

        /// <summary>
        /// Same key shape as the other linkers, taken from the three invoice linker sources.
        /// </summary>
        [XForeignKey("VInvoiceLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVInvoiceLinker> InvoiceLinkers { get; private set; }
        [XForeignKey("VInvoiceLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVInvoiceLinker> InvoiceLinkers1 { get; private set; }
        [XForeignKey("VInvoiceLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrder]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVInvoiceLinker> InvoiceLinkers2 { get; private set; }

        /// <summary>
        /// Cache pair for the gross invoice total, starting uncached and null.
        /// </summary>
        private bool TotalInvoiceValue_CACHED = false;
        private decimal? _TotalInvoiceValue = null;

        /// <summary>
        /// Sums the stored native-currency gross of each linked invoice, once per invoice ID. No
        /// conversion happens here, so this property does not depend on DefaultCurrency.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Invoice Value (Gross)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "TotalGrossStoredNativeCurrency", "InvoiceID")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "TotalGrossStoredNativeCurrency", "InvoiceID")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "TotalGrossStoredNativeCurrency", "InvoiceID")]
        public decimal? TotalInvoiceValue
        {
            get
            {
                if (!TotalInvoiceValue_CACHED)
                {
                    _TotalInvoiceValue = null;
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker il in this.EffectiveInvoiceLinkers)
                        {
                            if (il.TotalGrossStoredNativeCurrency != null)
                            {
                                int invoiceID = il.InvoiceID;
                                string key = "TotalInvoiceValue";
                                // A repeated invoice ID under this key is skipped; invoices of 200
                                // and 300, with the first one appearing twice, give 500.
                                if (!CustomValueRegistered(key, typeof(XInvoice), invoiceID))
                                {
                                    decimal t = il.TotalGrossStoredNativeCurrency.Value;
                                    if (_TotalInvoiceValue != null)
                                        _TotalInvoiceValue = _TotalInvoiceValue + t;
                                    else
                                        _TotalInvoiceValue = t;
                                    this.RegisterCustomTotalValue(key, invoiceID, t, typeof(XSalesOrder), typeof(XInvoice), "");
                                }
                            }
                        }
                    }
                    TotalInvoiceValue_CACHED = true;
                }
                return _TotalInvoiceValue;
            }
        }

        /// <summary>
        /// Cache pair for the nett invoice total.
        /// </summary>
        private bool TotalInvoiceValueNett_CACHED = false;
        private decimal? _TotalInvoiceValueNett = null;

        /// <summary>
        /// Same steps as TotalInvoiceValue, applied to the stored native nett amount, with its own
        /// key.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Invoice Value (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "TotalNettStoredNativeCurrency", "InvoiceID")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "TotalNettStoredNativeCurrency", "InvoiceID")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "TotalNettStoredNativeCurrency", "InvoiceID")]
        public decimal? TotalInvoiceValueNett
        {
            get
            {
                if (!TotalInvoiceValueNett_CACHED)
                {
                    _TotalInvoiceValueNett = null;
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker il in this.EffectiveInvoiceLinkers)
                        {
                            if (il.TotalNettStoredNativeCurrency != null)
                            {
                                int invoiceID = il.InvoiceID;
                                string key = "TotalInvoiceValueNett";
                                if (!CustomValueRegistered(key, typeof(XInvoice), invoiceID))
                                {
                                    decimal t = il.TotalNettStoredNativeCurrency.Value;
                                    if (_TotalInvoiceValueNett != null)
                                        _TotalInvoiceValueNett = _TotalInvoiceValueNett + t;
                                    else
                                        _TotalInvoiceValueNett = t;
                                    this.RegisterCustomTotalValue(key, invoiceID, t, typeof(XSalesOrder), typeof(XInvoice), "");
                                }
                            }
                        }
                    }
                    TotalInvoiceValueNett_CACHED = true;
                }
                return _TotalInvoiceValueNett;
            }
        }

        /// <summary>
        /// Not cached: each read walks the linkers again and returns true at the first invoice
        /// marked unpaid.
        /// </summary>
        [GarroraReportOptions(true, false, "Unpaid Invoice/s")]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoicePaid")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoicePaid")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoicePaid")]
        [XGroupable]
        public bool UnpaidInvoices
        {
            get
            {
                if (EffectiveInvoiceLinkers != null)
                {
                    foreach (XVInvoiceLinker il in this.EffectiveInvoiceLinkers)
                    {
                        // Linkers whose paid state is null are ignored, so an order whose only
                        // invoice has no paid state reports false.
                        if (il.InvoicePaid != null)
                        {
                            if (!il.InvoicePaid.Value)
                            {
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Cache pair for the invoice date; the field stays null unless exactly one invoice is
        /// linked.
        /// </summary>
        private bool InvoiceDate_CACHED = false;
        private DateTime? _InvoiceDate = null;

        /// <summary>
        /// Gives a date only when the merged list holds exactly one linker; with no invoices or
        /// with two or more, it returns null rather than choosing one of the dates.
        /// </summary>
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceDate")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoiceDate")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoiceDate")]
        [GarroraReportOptions(true, false, "Invoice Date")]
        public DateTime? InvoiceDate
        {
            get
            {
                if (!InvoiceDate_CACHED)
                {
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        if (this.EffectiveInvoiceLinkers.Count == 1)
                        {
                            _InvoiceDate = this.EffectiveInvoiceLinkers[0].InvoiceDate;
                        }
                    }
                    InvoiceDate_CACHED = true;
                }
                return _InvoiceDate;
            }
        }

        /// <summary>
        /// True when the merged list holds at least one linker, whether or not that linker carries
        /// a number, total or date.
        /// </summary>
        [XGroupable]
        [GarroraReportOptions(true, false, "Invoiced")]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceNumber")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoiceNumber")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoiceNumber")]
        public bool Invoiced
        {
            get
            {
                return (EffectiveInvoiceLinkers != null && EffectiveInvoiceLinkers.Count > 0);
            }
        }

        private bool InvoiceNumber_CACHED = false;
        private string _InvoiceNumber = null;

        /// <summary>
        /// Joins the numbers of all linked invoices into one cached string, for example 101 and 102
        /// joined by MULTIPLE_SEPARATOR. With no linked numbers it is an empty string, not null.
        /// </summary>
        [XGroupable]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        [XPropertyDependency(eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceNumber")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers1", "InvoiceNumber")]
        [XPropertyDependency(eDatabaseType.Access, "InvoiceLinkers2", "InvoiceNumber")]
        [GarroraReportOptions(true, false, "Invoice No")]
        public string InvoiceNumber
        {
            get
            {
                if (!InvoiceNumber_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.EffectiveInvoiceLinkers != null)
                    {
                        foreach (XVInvoiceLinker il in this.EffectiveInvoiceLinkers)
                        {
                            if (il.InvoiceNumber != null)
                            {
                                // The separator goes only between numbers, never before the first
                                // one, and linkers with a null number are left out.
                                sb.Append(sb.Length == 0 ? il.InvoiceNumber.ToString() : MULTIPLE_SEPARATOR + il.InvoiceNumber.ToString());
                            }
                        }
                    }
                    _InvoiceNumber = sb.ToString();
                    InvoiceNumber_CACHED = true;
                }
                return _InvoiceNumber;
            }
        }


        #endregion // POPI linkers

        #region Print Records

        /// <summary>
        /// Print records are matched on ForeignID to this order's ID and on ForeignTable to the
        /// literal [SalesOrder], active records only.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[SalesOrder]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XPrintRecord> PrintRecords { get; private set; }

        /// <summary>
        /// Cache pair for IsPrinted; false is cached when PrintRecords did not load.
        /// </summary>
        private bool IsPrinted_CACHED;
        private bool _IsPrinted;

        /// <summary>
        /// True when any print record has the Printed type.
        /// </summary>
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Printed")]
        [XGroupable]
        public bool IsPrinted
        {
            get
            {
                if (!IsPrinted_CACHED)
                {
                    if (PrintRecords != null)
                        _IsPrinted = PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Printed) != null;
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        /// <summary>
        /// Cache pair for IsEmailed, with the same false fallback when there are no print records.
        /// </summary>
        private bool IsEmailed_CACHED;
        private bool _IsEmailed;

        /// <summary>
        /// True when any print record has the PdfAndEmailed type; other PDF record types do not
        /// count as emailed.
        /// </summary>
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Emailed")]
        [XGroupable]
        public bool IsEmailed
        {
            get
            {
                if (!IsEmailed_CACHED)
                {
                    if (PrintRecords != null)
                        _IsEmailed = PrintRecords.Find(o =>
                        o.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null;
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        /// <summary>
        /// Cache pair for IsPDF, with the same false fallback when there are no print records.
        /// </summary>
        private bool IsPDF_CACHED;
        private bool _IsPDF;

        /// <summary>
        /// Searches the print records for the Pdf type; a PdfAndEmailed record does not set this
        /// flag.
        /// </summary>
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "PDF")]
        public bool IsPDF
        {
            get
            {
                if (!IsPDF_CACHED)
                {
                    if (PrintRecords != null)
                        _IsPDF = PrintRecords.Find(o =>
                        o.PrintRecordType == TPrintRecordType.Pdf || o.PrintRecordType == TPrintRecordType.Pdf) != null;
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }

        #endregion

        #region Notes
        #region SONotes string
        /// <summary>
        /// Passed by reference to BuildNote, so BuildNote can change it and the change stays on
        /// this instance.
        /// </summary>
        private bool Notes_Sorted;

        /// <summary>
        /// Cache pair for the plain-text notes string.
        /// </summary>
        private bool SONotes_CACHED;
        private string _SONotes;

        /// <summary>
        /// Plain-text rendering of Notes, built by BuildNote once and cached; Notes must be set
        /// before the first read, or the empty result is kept.
        /// </summary>
        [GarroraReportOptions(true, false, "Notes")]
        [XPropertyDependency("this","Notes")]
        public string SONotes_PlainText
        {
            get
            {
                if (!SONotes_CACHED)
                {
                    _SONotes = BuildNote(this.Notes, false, "", ref this.Notes_Sorted);
                    SONotes_CACHED = true;
                }
                return _SONotes;
            }
        }
        #endregion

        /// <summary>
        /// Backing field for Notes, filled through the private setter.
        /// </summary>
        private List<XNote> _Notes;

        /// <summary>
        /// Filled from a precached list keyed on this order's ID and [SalesOrder], unlike
        /// Notes_FORPRELOAD, which is loaded by foreign key.
        /// </summary>
        [XPrecachedListProperty("ID", "[SalesOrder]")]
        public List<XNote> Notes
        {
            get { return _Notes; }
            private set { _Notes = value; }
        }

        /// <summary>
        /// The foreign-key form of the notes, read in BuildResultSpecific; its join matches
        /// ForeignID to this order's ID and ForeignTable to the literal [SalesOrder].
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[SalesOrder]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD { get; private set; }

        /// <summary>
        /// Always returns false. Its dependency attribute names the Notes_FORPRELOAD columns, from
        /// ForeignID and the plain-text note through to the date added and the author.
        /// </summary>
        [XPropertyDependency(
            "Notes_FORPRELOAD",
            "ForeignID",
            "Notes_PlainText",
            "PropertyName",
            "DateAdded",
            "CreatedByUserName")]
        public bool Notes_FORPRELOAD_Thing
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Responsible Contact
        /// <summary>
        /// Joined on ResponsibleContactID and including archived contacts.
        /// </summary>
        [XForeignKey("Contact", "ID", "ResponsibleContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact ResponsibleContact { get; private set; }


        /// <summary>
        /// Full name of the responsible contact; string.Empty when none loaded.
        /// </summary>
        [GarroraReportOptions(true, false, "Responsible Contact")]
        [XPropertyDependency("ResponsibleContact", "FullName")]
        public string ResponsibleContactName
        {
            get
            {
                if (ResponsibleContact != null)
                {
                    return this.ResponsibleContact.FullName;
                }
                return string.Empty;
            }
        }
        #endregion

        #region Unused - but do NOT remove

        /// <summary>
        /// Returns 0 whatever is loaded. Its attributes name the PO ID column on each PO linker
        /// source, one source per database type.
        /// </summary>
        [XPropertyDependency(eDatabaseType.SQLServer, "POLinkers", "POID")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers1", "POID")]
        [XPropertyDependency(eDatabaseType.Access, "POLinkers2", "POID")]
        public int POLinkers_POID { get { return 0; } }

        #endregion

        #endregion

        /// <summary>
        /// Attaches each related object or list by the property name given as a string, so every
        /// name here must match a property declared above. The computed totals, strings and flags
        /// read what this method attaches, so it has to run before any of them is first read.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            #region Item and ItemGroup
            // Singletons fill one object property, such as Company, and ReadList fills the list
            // properties.
            this.ReadSingleton<XSalesOrder, XCompany>(path, stuff,
                "Company", true);

            this.ReadList<XSalesOrder, XPrintRecord>(path, stuff,
                "PrintRecords", true);

            // Loads the foreign-key notes list; Notes itself is filled from the precached list
            // instead.
            this.ReadList<XSalesOrder, XNote>(path, stuff, "Notes_FORPRELOAD", true);
            this.ReadSingleton<XSalesOrder, XContact>(path, stuff, "ResponsibleContact", true);
            this.ReadSingleton<XSalesOrder, XAddress>(path, stuff,
                "DeliveryAddress", true);
            this.ReadSingleton<XSalesOrder, XAddress>(path, stuff,
                "SOAddress", true);

            this.ReadList<XSalesOrder, XClassificationLink>(path, stuff,
                "ClassificationLinks", true);

            #region Quote and Job Linkers

            // All three sources of each linker kind are requested; the Effective* properties merge
            // whichever ones come back non-null.
            this.ReadList<XSalesOrder, XVQuoteLinker>(path, stuff,
                "QuoteLinkers", true);
            this.ReadList<XSalesOrder, XVQuoteLinker>(path, stuff,
                "QuoteLinkers1", true);
            this.ReadList<XSalesOrder, XVQuoteLinker>(path, stuff,
                "QuoteLinkers2", true);

            this.ReadList<XSalesOrder, XVJobLinker>(path, stuff,
                "JobLinkers", true);
            this.ReadList<XSalesOrder, XVJobLinker>(path, stuff,
                "JobLinkers1", true);
            this.ReadList<XSalesOrder, XVJobLinker>(path, stuff,
                "JobLinkers2", true);
            #endregion

            #region PO and Project Linkers

            this.ReadList<XSalesOrder, XVPOLinker>(path, stuff,
                "POLinkers", true);
            this.ReadList<XSalesOrder, XVPOLinker>(path, stuff,
                "POLinkers1", true);
            this.ReadList<XSalesOrder, XVPOLinker>(path, stuff,
                "POLinkers2", true);

            this.ReadList<XSalesOrder, XVProjectLinker>(path, stuff,
                "ProjectLinkers", true);
            this.ReadList<XSalesOrder, XVProjectLinker>(path, stuff,
                "ProjectLinkers1", true);
            this.ReadList<XSalesOrder, XVProjectLinker>(path, stuff,
                "ProjectLinkers2", true);

            #endregion

            #region POPI

            this.ReadList<XSalesOrder, XVInvoiceLinker>(path, stuff,
                "InvoiceLinkers", true);
            this.ReadList<XSalesOrder, XVInvoiceLinker>(path, stuff,
                "InvoiceLinkers1", true);
            this.ReadList<XSalesOrder, XVInvoiceLinker>(path, stuff,
                "InvoiceLinkers2", true);
            #endregion

            // SOItems feeds TotalCost, and ItemGroups backs the group dependency properties.
            this.ReadList<XSalesOrder, XSalesOrderItem>(path, stuff, "SOItems", true);
            this.ReadList<XSalesOrder, XItemGroup>(path, stuff, "ItemGroups", true);
            this.ReadSingleton<XSalesOrder, XUser>(path, stuff, "CreatedByUser", true);

            #endregion
        }

        /// <summary>
        /// Copies the order's own columns from the reader row by field name; fields with no
        /// matching case are passed over. Each case passes the current property value together with
        /// the raw column value at the field's ordinal.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (XBase.FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "SONumber":
                        this.SONumber = XAssignValue(this.SONumber, dr[fi.Ordinal]);
                        break;
                    case "Prefix":
                        this.Prefix = XAssignValue(this.Prefix, dr[fi.Ordinal]);
                        break;
                    // The TotalNett column fills the Total property.
                    case "TotalNett":
                        this.Total = XAssignValue(this.Total, dr[fi.Ordinal]);
                        break;
                    case "TotalTax":
                        this.TotalTax = XAssignValue(this.TotalTax, dr[fi.Ordinal]);
                        break;
                    case "CurrencyID":
                        this.CurrencyID = XAssignValue(this.CurrencyID, dr[fi.Ordinal]);
                        break;
                    case "ExchangeRate":
                        this.ExchangeRate = XAssignValue(this.ExchangeRate, dr[fi.Ordinal]);
                        break;
                    case "SODate":
                        this.SODate = XAssignValue(this.SODate, dr[fi.Ordinal]);
                        break;
                    case "CustomerRef":
                        this.CustomerRef = XAssignValue(this.CustomerRef, dr[fi.Ordinal]);
                        break;
                    case "OurRef":
                        this.OurRef = XAssignValue(this.OurRef, dr[fi.Ordinal]);
                        break;
                    case "Commissioned":
                        this.Commissioned = XAssignValue(this.Commissioned, dr[fi.Ordinal]);
                        break;
                    case "Terms":
                        this.Terms = XAssignValue(this.Terms, dr[fi.Ordinal]);
                        break;
                    // DespatchDate is nullable, so this case writes into a DateTime? property.
                    case "DespatchDate":
                        this.DespatchDate = XAssignValue(this.DespatchDate, dr[fi.Ordinal]);
                        break;
                    case "NettMonthly":
                        this.NettMonthly = XAssignValue(this.NettMonthly, dr[fi.Ordinal]);
                        break;
                    case "CategoryClassificationID":
                        this.CategoryClassificationID = XAssignValue(this.CategoryClassificationID, dr[fi.Ordinal]);
                        break;
                    case "Carriage":
                        this.Carriage = XAssignValue(this.Carriage, dr[fi.Ordinal]);
                        break;
                    case "CompanyID":
                        this.CompanyID = XAssignValue(this.CompanyID, dr[fi.Ordinal]);
                        break;
                    case "OrderCancelled":
                        this.OrderCancelled = XAssignValue(this.OrderCancelled, dr[fi.Ordinal]);
                        break;
                }
            }
        }       

        #region BuildDateRangeSearchCriteriaGroup() - builds search criteria for a date range and optional customer

        /// <summary>
        /// Builds an AND group for searching orders. The date test is skipped when showAll is true,
        /// and the customer test is skipped when companyID is null. With neither test, the group
        /// holds a single MAGIC_ALL item.
        /// </summary>
        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(
            bool showAll, DateTime fromDate, DateTime toDate, int? companyID)
        {
            TSearchCriteriaGroup filter0 = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            // Both date bounds are inclusive, so fromDate 1 March and toDate 31 March keep orders
            // dated on either end.
            if (!showAll)
            {
                TSearchCriteriaGroup item = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
                // The date pair sits in its own nested AND group inside filter0.
                item.Items.Add(new TSearchCriteriaItem("SO Date|(datetime)|SalesOrder|SODate",
                    eSearchOperator.MORE_THAN_EQUAL_TO, fromDate));
                item.Items.Add(new TSearchCriteriaItem("SO Date|(datetime)|SalesOrder|SODate",
                    eSearchOperator.LESS_THAN_EQUAL_TO, toDate));
                filter0.Items.Add(item);
            }
            // A customer test is added only when an ID is given; showAll false with companyID 7
            // gives the date group plus one CompanyID equality item.
            if (companyID != null)
            {
                filter0.Items.Add(new TSearchCriteriaItem("Customer|(int)|SalesOrder|CompanyID|CUSTOMER_SELECT_BUTTON",
                    eSearchOperator.EQUALS, companyID.Value));
            }
            // Reached only when showAll is true and companyID is null, so filter0 never returns
            // with no items.
            if (filter0.Items.Count == 0)
            {
                filter0.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));
            }
            return filter0;
        }
        #endregion
    }
}
