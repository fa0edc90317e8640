/*
 * Turns invoices and credits into rows of one report type with a shared set of columns.
 * BuildSearchEngines builds a separate search item for each requested document type, maps the
 * shared criteria onto that type's fields and passes the source property names derived from
 * requiredProperties. Each row decides once, from its item's type, whether it is an invoice, a
 * credit or Unknown. Each column getter branches on that kind, reads a named key from the item on
 * first access and keeps the result behind its own cache flag. Credit nett, tax and gross are
 * negated so those columns sum to net figures, and invoice-only columns fall back to defaults on
 * credit rows.
 */
using Garrora.ReportClasses;
using Garrora.Search;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;

namespace Garrora.Data.X.Amalgamation
{
    /// <summary>
    /// The type descriptor provider exposes classification containers as reportable properties of
    /// this row type.
    /// </summary>
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XAInvoiceCredit>))]
    public class XAInvoiceCredit : XABase, Garrora.Interfaces.IPrintable
    {
        public override int GetHashCode()
        {
            // Hashing is left to the base class. Rows of this type hash the same way as other
            // XABase rows.
            return base.GetHashCode();
        }

        /// <summary>
        /// Every argument is passed through unchanged to the generic RunReport overload, and its
        /// list is returned as is. This override adds no filtering, sorting or extra rows of its
        /// own.
        /// </summary>
        public override IList RunReport(ReportClasses.TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            // Passes this class as the row type, so the shared report runner creates
            // XAInvoiceCredit rows.
            return RunReport<XAInvoiceCredit>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// Produces one search engine per requested document type, so invoices and credits are
        /// fetched independently and then combined into rows of this class.
        /// </summary>
        public override List<Search.XASearchItem_Base> BuildSearchEngines(List<Search.XASearchEngineBase.eObjectTypes> objectTypes, List<string> requiredProperties, TSearchCriteriaGroup searchCriteria)
        {
            // Engines are appended in a fixed order, invoices first and credits second. When both
            // types are requested, the invoice engine is at index 0 and the credit engine at index
            // 1.
            List<Search.XASearchItem_Base> engines = new List<Search.XASearchItem_Base>();

            // An engine is only built for each type the caller asked for. An empty objectTypes
            // list returns an empty list of engines.
            if (objectTypes.Contains(Search.XASearchEngineBase.eObjectTypes.Invoices))
            {
                // Only the properties needed by the requested columns are passed on. These are
                // resolved through the dependency attributes for the invoice type.
                List<string> subObjectProperties = XAmalgamationItemBase.GetSubObjectProperties<XInvoice, XAInvoiceCredit>(requiredProperties);
                // Criteria written against the combined field set are mapped onto invoice fields.
                // Each engine therefore receives criteria it can run against its own type.
                TSearchCriteriaGroup invoiceCriteria = BuildMappedSearchCriteriaGroup(typeof(Search.XAInvoiceCreditField), typeof(TInvoiceField), searchCriteria);

                // The invoice engine is built whenever Invoices is in objectTypes, whatever
                // requiredProperties holds. The property list shapes the engine but does not
                // decide whether it exists.
                engines.Add(new Search.XASearchItem<XInvoice>(invoiceCriteria, subObjectProperties));
            }

            // This check does not depend on the invoice check above, so both types, either one or
            // neither may be requested. Because Contains is used, listing Credits twice in
            // objectTypes still yields a single credit engine.
            if (objectTypes.Contains(Search.XASearchEngineBase.eObjectTypes.Credits))
            {
                // The lookup here is keyed on XCredit rather than XInvoice, so the credit engine
                // gets its own property list from the same requiredProperties. Columns whose
                // dependency attributes name XCredit are the ones that tie to this list.
                List<string> subObjectProperties = XAmalgamationItemBase.GetSubObjectProperties<XCredit, XAInvoiceCredit>(requiredProperties);
                // The same incoming criteria are mapped separately onto credit fields. The invoice
                // and credit engines never share a criteria instance.
                TSearchCriteriaGroup creditCriteria = BuildMappedSearchCriteriaGroup(typeof(Search.XAInvoiceCreditField), typeof(TCreditField), searchCriteria);

                // This mirrors the invoice branch with XCredit as the search item type. It gets
                // the separately mapped creditCriteria and the credit-specific property list.
                engines.Add(new Search.XASearchItem<XCredit>(creditCriteria, subObjectProperties));
            }

            // At most two engines come back, one per document type. A list that holds neither
            // Invoices nor Credits gives an empty result.
            return engines;
        }

        /// <summary>
        /// This is the kind of row that every column getter branches on. Unknown is the first
        /// member, so it is the enum's default value and the starting value of _RowType before the
        /// first read.
        /// </summary>
        public enum eRowType
        {
            Unknown,
            Invoice,
            Credit
        }

        #region ID - int

        /// <summary>
        /// This holds the resolved ID. It is 0 until the first read and stays 0 for rows of Unknown
        /// kind.
        /// </summary>
        private int _ID;
        /// <summary>
        /// This flag stays false until the first ID read. From then on the getter returns _ID
        /// without calling the item again.
        /// </summary>
        private bool ID_CACHED = false;

        /// <summary>
        /// Both row kinds read the same "ID" key, so the branch only decides between reading the
        /// item and returning 0. Unlike the report columns below, this override carries no
        /// XAmalgamationDependency or report attributes.
        /// </summary>
        public override int ID
        {
            get
            {
                // The cache flag is set even when the value stays 0 for an Unknown row. The row is
                // never re-read.
                if (!ID_CACHED)
                {
                    // The reset to 0 is the value Unknown rows keep, since neither branch below
                    // assigns anything for them.
                    _ID = 0;

                    if (RowType == eRowType.Invoice)
                    {
                        _ID = AmalgamatorItem.GetValue<int>("ID");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _ID = AmalgamatorItem.GetValue<int>("ID");
                    }

                    ID_CACHED = true;
                }

                return _ID;
            }
        }

        #endregion

        #region RowType - eRowType - Invoice/Credit

        /// <summary>
        /// This is the cached kind of this row. It only has meaning once RowType_CACHED is true,
        /// because before that it simply holds the enum default.
        /// </summary>
        private eRowType _RowType;
        /// <summary>
        /// Once this flag is true the kind is never worked out again. If any property is read
        /// before the item is in place, the row is fixed as Unknown and every column keeps its
        /// default from then on.
        /// </summary>
        private bool RowType_CACHED = false;

        /// <summary>
        /// The property is read-only with no setter, so the kind can only come from the item's type
        /// and never from outside code.
        /// </summary>
        public eRowType RowType
        {
            get
            {
                // RowType is worked out once and cached. Every other property branches on it, so
                // the first read fixes the row's kind.
                if (!RowType_CACHED)
                {
                    // A row whose item is missing or of another type stays Unknown. Every property
                    // then returns its default: empty, null, zero or false.
                    _RowType = eRowType.Unknown;

                    // A null item gives an Unknown row instead of an exception, and the property
                    // getters never touch the item for such rows.
                    if (AmalgamatorItem != null)
                    {
                        // Invoice is checked first, so an item that matches both types is treated
                        // as an invoice.
                        if (AmalgamatorItem.IsType(typeof(XInvoice)))
                        {
                            _RowType = eRowType.Invoice;
                        }
                        else if (AmalgamatorItem.IsType(typeof(XCredit)))
                        {
                            _RowType = eRowType.Credit;
                        }
                    }

                    // The flag is set outside the null check. A null item therefore also fixes the
                    // row as Unknown for good, rather than being retried on the next read.
                    RowType_CACHED = true;
                }

                return _RowType;
            }
        }

        #endregion

        #region TypeString - string - Invoice/Credit

        /// <summary>
        /// This is the text shown in the Type column. Its value is "Invoice", "Credit" or the empty
        /// string.
        /// </summary>
        private string _RowTypeString;
        private bool RowTypeString_CACHED = false;

        /// <summary>
        /// This column is marked groupable, so a report can split its rows into an invoice group
        /// and a credit group. Unknown rows would gather under the empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Type (Invoice/Credit)")]
        [XGroupable]
        public string RowTypeString
        {
            get
            {
                if (!RowTypeString_CACHED)
                {
                    // Unknown rows show an empty string in the Type column rather than null.
                    _RowTypeString = "";

                    // The text is derived from RowType and not read from the item. That is why no
                    // XAmalgamationDependency attribute is declared for this column.
                    if (RowType == eRowType.Invoice)
                    {
                        _RowTypeString = "Invoice";
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _RowTypeString = "Credit";
                    }

                    RowTypeString_CACHED = true;
                }

                return _RowTypeString;
            }
        }

        #endregion

        #region CreditIDs - String

        /// <summary>
        /// This holds the linked credit IDs as a single string, as delivered by the invoice item.
        /// </summary>
        private string _CreditIDs;
        private bool CreditIDs_CACHED = false;

        /// <summary>
        /// A dependency is declared on XInvoice only, which matches the single Invoice branch
        /// below. This column has no GarroraReportOptions attribute, unlike most columns in this
        /// class.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CreditIDs" })]
        [XGroupable]
        public string CreditIDs
        {
            get
            {
                if (!CreditIDs_CACHED)
                {
                    // Credits always show an empty string here, because only invoices carry linked
                    // credit IDs.
                    _CreditIDs = string.Empty;

                    if (RowType == eRowType.Invoice)
                    {
                        // The item's value replaces the empty default as it is. A null returned by
                        // the item is therefore returned as null, not as an empty string.
                        _CreditIDs = AmalgamatorItem.GetValue<string>("CreditIDs");
                    }

                    CreditIDs_CACHED = true;
                }

                return _CreditIDs;
            }
        }

        #endregion

        #region OrderReference - String

        private string _OrderReference;
        private bool OrderReference_CACHED = false;

        /// <summary>
        /// Both source types expose the same property name. The two dependency attributes and the
        /// two branches therefore all use one key, "OrderReference".
        /// </summary>
        [GarroraReportOptions(true, true, "Cust Ref")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "OrderReference" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "OrderReference" })]
        [XGroupable]
        public string OrderReference
        {
            get
            {
                if (!OrderReference_CACHED)
                {
                    // The empty string is the value Unknown rows keep. Invoices and credits
                    // overwrite it with whatever the item returns, null included.
                    _OrderReference = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _OrderReference = AmalgamatorItem.GetValue<string>("OrderReference");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _OrderReference = AmalgamatorItem.GetValue<string>("OrderReference");
                    }

                    OrderReference_CACHED = true;
                }

                return _OrderReference;
            }
        }

        #endregion

        #region Notes - String

        private string _Notes;
        private bool Notes_CACHED = false;

        /// <summary>
        /// The source key differs for each kind, and each dependency attribute names the key that
        /// its own branch reads. If one key is renamed, the attribute and the GetValue call for
        /// that kind must change together.
        /// </summary>
        [GarroraReportOptions(true, true, "Notes")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "InvoiceNotes_PlainText" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CreditNotes_PlainText" })]
        [XGroupable]
        public string Notes
        {
            get
            {
                if (!Notes_CACHED)
                {
                    _Notes = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _Notes = AmalgamatorItem.GetValue<string>("InvoiceNotes_PlainText");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        // Credits read their own notes key, so invoice notes and credit notes
                        // never come from the same field.
                        _Notes = AmalgamatorItem.GetValue<string>("CreditNotes_PlainText");
                    }

                    Notes_CACHED = true;
                }

                return _Notes;
            }
        }

        #endregion

        #region Prefix - String

        private string _Prefix;
        private bool Prefix_CACHED = false;

        /// <summary>
        /// Both kinds use the same key. NumberAndPrefix reads "Prefix" from the item again instead
        /// of using this cached value, so the two caches fill independently of each other.
        /// </summary>
        [GarroraReportOptions(true, true, "Prefix")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "Prefix" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "Prefix" })]
        [XGroupable]
        public string Prefix
        {
            get
            {
                if (!Prefix_CACHED)
                {
                    _Prefix = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _Prefix = AmalgamatorItem.GetValue<string>("Prefix");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _Prefix = AmalgamatorItem.GetValue<string>("Prefix");
                    }

                    Prefix_CACHED = true;
                }

                return _Prefix;
            }
        }

        #endregion

        #region InvoiceReference - String

        private string _InvoiceReference;
        private bool InvoiceReference_CACHED = false;

        /// <summary>
        /// Credits read the same "InvoiceReference" key as invoices, as both dependency attributes
        /// declare. The column therefore holds a reference for both kinds.
        /// </summary>
        [GarroraReportOptions(true, true, "Our Ref")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "InvoiceReference" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "InvoiceReference" })]
        [XGroupable]
        public string InvoiceReference
        {
            get
            {
                if (!InvoiceReference_CACHED)
                {
                    _InvoiceReference = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _InvoiceReference = AmalgamatorItem.GetValue<string>("InvoiceReference");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _InvoiceReference = AmalgamatorItem.GetValue<string>("InvoiceReference");
                    }

                    InvoiceReference_CACHED = true;
                }

                return _InvoiceReference;
            }
        }

        #endregion

        #region DueInFormmated

        /// <summary>
        /// This holds the text read from the item. It starts as null and is only ever assigned for
        /// invoice rows.
        /// </summary>
        private string _DueInFormmated;
        /// <summary>
        /// This flag guards the getter below. The key "DueInFormmated" appears both in the
        /// dependency attribute and in the GetValue call, and the two must stay identical.
        /// </summary>
        private bool DueInFormatted_CACHED = false;


        /// <summary>
        /// This is an invoice-only column, with one dependency attribute on XInvoice and one branch
        /// that reads the item.
        /// </summary>
        [GarroraReportOptions(true, false, "Due In")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "DueInFormmated" })]
        public string DueInFormmated
        {
            get
            {
                if (DueInFormatted_CACHED == false)
                {
                    // This field is never assigned a default, so credits and Unknown rows return
                    // null rather than an empty string.
                    if (RowType == eRowType.Invoice)
                    {
                        _DueInFormmated = AmalgamatorItem.GetValue<string>("DueInFormmated");
                    }
                    // The flag is set whether or not a value was read, so a credit row stays null
                    // after the first read.
                    DueInFormatted_CACHED = true;
                }
                return _DueInFormmated;
            }
        }

        #endregion

        #region NumberAndPrefix - string

        private string _NumberAndPrefix;
        private bool NumberAndPrefix_CACHED = false;

        /// <summary>
        /// Each dependency attribute lists two keys, because each branch reads both the prefix and
        /// the number from the item to build the one string.
        /// </summary>
        [GarroraReportOptions(true, true, "Number and Prefix")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "InvoiceNumber", "Prefix" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CreditNumber", "Prefix" })]
        public string NumberAndPrefix
        {
            get
            {
                if (!NumberAndPrefix_CACHED)
                {
                    _NumberAndPrefix = "";

                    if (RowType == eRowType.Invoice)
                    {
                        // Prefix and number are joined directly with no separator. For example,
                        // prefix "INV" and number 1042 give "INV1042". A null prefix concatenates
                        // as empty and gives "1042".
                        _NumberAndPrefix = AmalgamatorItem.GetValue<string>("Prefix") + AmalgamatorItem.GetValue<int>("InvoiceNumber").ToString();
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        // Credits use their own number field with the same prefix rule.
                        _NumberAndPrefix = AmalgamatorItem.GetValue<string>("Prefix") + AmalgamatorItem.GetValue<int>("CreditNumber").ToString();
                    }

                    // The flag covers only the joined string. Neither part is cached separately
                    // here, and the Prefix and Number columns keep their own caches.
                    NumberAndPrefix_CACHED = true;
                }

                return _NumberAndPrefix;
            }
        }

        #endregion

        #region Number - int

        /// <summary>
        /// The type is nullable so that Unknown rows can report no number at all.
        /// </summary>
        private int? _Number;
        private bool Number_CACHED = false;

        /// <summary>
        /// MIN and MAX are the only aggregate functions declared for this column. SUM and AVG are
        /// not listed.
        /// </summary>
        [GarroraReportOptions(true, true, "Number")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "InvoiceNumber" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CreditNumber" })]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        public int? Number
        {
            get
            {
                if (!Number_CACHED)
                {
                    // Number is null only for Unknown rows. Invoices and credits always get an
                    // int, so a MIN or MAX over real rows never sees null from them.
                    _Number = null;

                    if (RowType == eRowType.Invoice)
                    {
                        // The int read from the item widens to int? without any explicit
                        // conversion.
                        _Number = AmalgamatorItem.GetValue<int>("InvoiceNumber");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _Number = AmalgamatorItem.GetValue<int>("CreditNumber");
                    }

                    Number_CACHED = true;
                }

                return _Number;
            }
        }

        #endregion

        #region InvoiceClassificationContainer - TClassificationContainer

        /// <summary>
        /// This is the cached container reference for invoice rows. The same instance is handed
        /// back on every later read of the property.
        /// </summary>
        TClassificationContainer _InvoiceClassificationContainer;
        bool InvoiceClassificationContainer_CACHED = false;

        /// <summary>
        /// This column is tied to the Invoice classification table. Only XInvoice is declared as a
        /// dependency, which matches the single Invoice branch.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Invoice, "Invoice")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "ClassificationContainer" })]
        public TClassificationContainer InvoiceClassificationContainer
        {
            get
            {
                if (!InvoiceClassificationContainer_CACHED)
                {
                    // Only invoices have this container, so credit rows return null and need null
                    // checks in any consumer.
                    _InvoiceClassificationContainer = null;

                    if (RowType == eRowType.Invoice)
                    {
                        _InvoiceClassificationContainer = AmalgamatorItem.GetValue<TClassificationContainer>("ClassificationContainer");
                    }

                    InvoiceClassificationContainer_CACHED = true;
                }

                return _InvoiceClassificationContainer;
            }
        }

        #endregion

        #region DaysFromQuoteToInvoice - int?

        private int? _DaysFromQuoteToInvoice;
        private bool DaysFromQuoteToInvoice_CACHED = false;

        /// <summary>
        /// AVG, MIN, MAX and SUM are all declared for this column. The value is only read for
        /// invoices, through one XInvoice dependency.
        /// </summary>
        [GarroraReportOptions(true, false, "Days from Quote")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "DaysFromQuoteToInvoice" })]
        public int? DaysFromQuoteToInvoice
        {
            get
            {
                if (!DaysFromQuoteToInvoice_CACHED)
                {
                    _DaysFromQuoteToInvoice = null;

                    // Credits never have a quote link and stay null, which leaves them out of AVG,
                    // MIN, MAX and SUM over this column.
                    if (RowType == eRowType.Invoice)
                    {
                        // The value is read as int?, so a null held by the invoice item passes
                        // through instead of becoming 0.
                        _DaysFromQuoteToInvoice = AmalgamatorItem.GetValue<int?>("DaysFromQuoteToInvoice");
                    }

                    DaysFromQuoteToInvoice_CACHED = true;
                }

                return _DaysFromQuoteToInvoice;
            }
        }

        #endregion

        #region CompanyClassificationContainer - TClassificationContainer

        TClassificationContainer _CompanyClassificationContainer;
        bool CompanyClassificationContainer_CACHED = false;

        /// <summary>
        /// Unlike the invoice container, this one is declared for both source types and read in
        /// both branches. Credit rows therefore carry a company container too.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CompanyClassificationContainer" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CompanyClassificationContainer" })]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                if (!CompanyClassificationContainer_CACHED)
                {
                    // The null default is only kept for Unknown rows.
                    _CompanyClassificationContainer = null;

                    if (RowType == eRowType.Invoice)
                    {
                        _CompanyClassificationContainer = AmalgamatorItem.GetValue<TClassificationContainer>("CompanyClassificationContainer");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _CompanyClassificationContainer = AmalgamatorItem.GetValue<TClassificationContainer>("CompanyClassificationContainer");
                    }

                    CompanyClassificationContainer_CACHED = true;
                }

                return _CompanyClassificationContainer;
            }
        }

        #endregion

        #region Terms - Int

        private int? _Terms;
        private bool Terms_CACHED = false;

        /// <summary>
        /// Terms is declared for XInvoice only, yet it is still marked groupable.
        /// </summary>
        [GarroraReportOptions(true, false, "Terms")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "Terms" })]
        [XGroupable]
        public int? Terms
        {
            get
            {
                if (!Terms_CACHED)
                {
                    // Terms stay null for credits. Grouping on this column puts all credit rows
                    // into one null group.
                    _Terms = null;

                    if (RowType == eRowType.Invoice)
                    {
                        // The underlying value is a non-nullable int, so an invoice always reports
                        // a number, possibly 0, and never null.
                        _Terms = AmalgamatorItem.GetValue<int>("Terms");
                    }

                    Terms_CACHED = true;
                }

                return _Terms;
            }
        }

        #endregion

        #region Paid - Bool

        /// <summary>
        /// Paid is a plain bool, so it cannot tell an Unknown row apart from an unpaid one. Both
        /// read as false.
        /// </summary>
        private bool _Paid;
        private bool Paid_CACHED = false;

        /// <summary>
        /// The report options here pass only the two leading arguments, with no caption string as
        /// most other columns give.
        /// </summary>
        [GarroraReportOptions(true, true)]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "Paid" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "Paid" })]
        [XGroupable]
        public bool Paid
        {
            get
            {
                if (!Paid_CACHED)
                {
                    // Credits and invoices both read Paid, while Unknown rows fall back to false.
                    _Paid = false;

                    if (RowType == eRowType.Invoice)
                    {
                        _Paid = AmalgamatorItem.GetValue<bool>("Paid");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _Paid = AmalgamatorItem.GetValue<bool>("Paid");
                    }

                    Paid_CACHED = true;
                }

                return _Paid;
            }
        }

        #endregion

        #region PaidDate - DateTime?

        private DateTime? _PaidDate;
        private bool PaidDate_CACHED = false;

        [GarroraReportOptions(true, false, "Paid Date")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "PaidDate" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "PaidDate" })]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? PaidDate
        {
            get
            {
                if (!PaidDate_CACHED)
                {
                    // A null paid date is kept as null, so MIN and MAX skip rows that have not
                    // been paid.
                    _PaidDate = null;

                    if (RowType == eRowType.Invoice)
                    {
                        // PaidDate is read as DateTime?, so a null date on the item passes
                        // through. Paid and PaidDate are read from separate keys and are never
                        // checked against each other.
                        _PaidDate = AmalgamatorItem.GetValue<DateTime?>("PaidDate");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _PaidDate = AmalgamatorItem.GetValue<DateTime?>("PaidDate");
                    }

                    PaidDate_CACHED = true;
                }

                return _PaidDate;
            }
        }

        #endregion

        #region PostedAccounts - Bool

        /// <summary>
        /// Like Paid, the false value covers both rows that are not posted and rows of Unknown
        /// kind.
        /// </summary>
        private bool _PostedAccounts;
        private bool PostedAccounts_CACHED = false;

        [GarroraReportOptions(true, true)]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "PostedAccounts" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "PostedAccounts" })]
        [XGroupable]
        public bool PostedAccounts
        {
            get
            {
                if (!PostedAccounts_CACHED)
                {
                    _PostedAccounts = false;

                    if (RowType == eRowType.Invoice)
                    {
                        _PostedAccounts = AmalgamatorItem.GetValue<bool>("PostedAccounts");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _PostedAccounts = AmalgamatorItem.GetValue<bool>("PostedAccounts");
                    }

                    PostedAccounts_CACHED = true;
                }

                return _PostedAccounts;
            }
        }

        #endregion

        #region PostedAccountsDate - DateTime?

        private DateTime? _PostedAccountsDate;
        private bool PostedAccountsDate_CACHED = false;

        /// <summary>
        /// The posted date is read for both kinds and a null passes through unchanged. MIN and MAX
        /// are the declared aggregate functions.
        /// </summary>
        [GarroraReportOptions(true, true, "Posted Date")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "PostedAccountsDate" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "PostedAccountsDate" })]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? PostedAccountsDate
        {
            get
            {
                if (!PostedAccountsDate_CACHED)
                {
                    _PostedAccountsDate = null;

                    if (RowType == eRowType.Invoice)
                    {
                        _PostedAccountsDate = AmalgamatorItem.GetValue<DateTime?>("PostedAccountsDate");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _PostedAccountsDate = AmalgamatorItem.GetValue<DateTime?>("PostedAccountsDate");
                    }

                    PostedAccountsDate_CACHED = true;
                }

                return _PostedAccountsDate;
            }
        }

        #endregion

        #region AccountManager - string

        private string _AccountManager;
        private bool AccountManager_CACHED = false;

        /// <summary>
        /// Both kinds use the same key. The empty-string default is only seen on Unknown rows.
        /// </summary>
        [GarroraReportOptions(true, false, "Account Manager")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "AccountManager" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "AccountManager" })]

        [XGroupable]
        public string AccountManager
        {
            get
            {
                if (!AccountManager_CACHED)
                {
                    _AccountManager = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _AccountManager = AmalgamatorItem.GetValue<string>("AccountManager");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _AccountManager = AmalgamatorItem.GetValue<string>("AccountManager");
                    }

                    AccountManager_CACHED = true;
                }

                return _AccountManager;
            }
        }

        #endregion

        #region AccountsDescription - string

        private string _AccountsDescription;
        private bool AccountsDescription_CACHED = false;

        /// <summary>
        /// Both kinds read "AccountsDescription". The value is marked groupable, so rows can be
        /// grouped by their accounts description text.
        /// </summary>
        [GarroraReportOptions(true, false, "Accounts Description")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "AccountsDescription" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "AccountsDescription" })]
        [XGroupable]
        public string AccountsDescription
        {
            get
            {
                if (!AccountsDescription_CACHED)
                {
                    _AccountsDescription = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _AccountsDescription = AmalgamatorItem.GetValue<string>("AccountsDescription");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _AccountsDescription = AmalgamatorItem.GetValue<string>("AccountsDescription");
                    }

                    AccountsDescription_CACHED = true;
                }

                return _AccountsDescription;
            }
        }

        #endregion

        #region CreatedByUser - string

        /// <summary>
        /// This field starts as null and is only assigned for invoices and credits.
        /// </summary>
        private string _CreatedByUser;
        private bool CreatedByUser_CACHED = false;

        /// <summary>
        /// The column name differs from its source key. Both kinds read "CreatedByUserText", and
        /// both dependency attributes name that same key.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CreatedByUserText" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CreatedByUserText" })]
        [XGroupable]
        public string CreatedByUser
        {
            get
            {
                if (!CreatedByUser_CACHED)
                {
                    // There is no default here, so Unknown rows return null rather than an empty
                    // string.
                    if (RowType == eRowType.Invoice)
                    {
                        _CreatedByUser = AmalgamatorItem.GetValue<string>("CreatedByUserText");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _CreatedByUser = AmalgamatorItem.GetValue<string>("CreatedByUserText");
                    }

                    CreatedByUser_CACHED = true;
                }

                return _CreatedByUser;
            }
        }

        #endregion

        #region Category - string

        private string _Category;
        private bool Category_CACHED = false;

        /// <summary>
        /// Credits also read the "InvoiceCategoryString" key, as the XCredit dependency declares,
        /// so both kinds share one category column.
        /// </summary>
        [GarroraReportOptions(true, false)]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "InvoiceCategoryString" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "InvoiceCategoryString" })]
        [XGroupable]
        public string Category
        {
            get
            {
                if (!Category_CACHED)
                {
                    _Category = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _Category = AmalgamatorItem.GetValue<string>("InvoiceCategoryString");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _Category = AmalgamatorItem.GetValue<string>("InvoiceCategoryString");
                    }

                    Category_CACHED = true;
                }

                return _Category;
            }
        }

        #endregion

        #region IsEmailed - Bool

        /// <summary>
        /// The false default is what Unknown rows return. For real rows the value is whatever the
        /// item holds for "IsEmailed".
        /// </summary>
        private bool _IsEmailed;
        private bool IsEmailed_CACHED = false;

        [XAmalgamationDependency(typeof(XInvoice), new[] { "IsEmailed" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "IsEmailed" })]
        [GarroraReportOptions(true, false, "Emailed")]
        [XGroupable]
        public bool IsEmailed
        {
            get
            {
                if (!IsEmailed_CACHED)
                {
                    _IsEmailed = false;

                    if (RowType == eRowType.Invoice)
                    {
                        _IsEmailed = AmalgamatorItem.GetValue<bool>("IsEmailed");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _IsEmailed = AmalgamatorItem.GetValue<bool>("IsEmailed");
                    }

                    IsEmailed_CACHED = true;
                }

                return _IsEmailed;
            }
        }

        #endregion

        #region IsPrinted - Bool

        /// <summary>
        /// As with the emailed flag, both kinds read the same key and Unknown rows report false.
        /// </summary>
        private bool _IsPrinted;
        private bool IsPrinted_CACHED = false;

        [XAmalgamationDependency(typeof(XInvoice), new[] { "IsPrinted" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "IsPrinted" })]
        [GarroraReportOptions(true, false, "Printed")]
        [XGroupable]
        public bool IsPrinted
        {
            get
            {
                if (!IsPrinted_CACHED)
                {
                    _IsPrinted = false;

                    if (RowType == eRowType.Invoice)
                    {
                        _IsPrinted = AmalgamatorItem.GetValue<bool>("IsPrinted");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _IsPrinted = AmalgamatorItem.GetValue<bool>("IsPrinted");
                    }

                    IsPrinted_CACHED = true;
                }

                return _IsPrinted;
            }
        }

        #endregion

        #region IsPDF - Bool

        private bool _IsPDF;
        private bool IsPDF_CACHED = false;

        [XAmalgamationDependency(typeof(XInvoice), new[] { "IsPDF" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "IsPDF" })]
        [GarroraReportOptions(true, false, "PDF")]
        [XGroupable]
        public bool IsPDF
        {
            get
            {
                if (!IsPDF_CACHED)
                {
                    // The flag is read from the item for both row types. Unknown rows report
                    // false.
                    _IsPDF = false;

                    if (RowType == eRowType.Invoice)
                    {
                        _IsPDF = AmalgamatorItem.GetValue<bool>("IsPDF");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _IsPDF = AmalgamatorItem.GetValue<bool>("IsPDF");
                    }

                    IsPDF_CACHED = true;
                }

                return _IsPDF;
            }
        }

        #endregion

        #region PONumber - string

        private string _PONumber;
        private bool PONumber_CACHED = false;

        /// <summary>
        /// PO number is declared for XInvoice only, like the job columns below. ProjectNumber, in
        /// contrast, is read for both kinds.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "PONumber" })]
        [GarroraReportOptions(true, false, "PO Number")]
        [XGroupable]
        public string PONumber
        {
            get
            {
                if (!PONumber_CACHED)
                {
                    // The PO number exists only on invoices, so credits show an empty string.
                    _PONumber = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _PONumber = AmalgamatorItem.GetValue<string>("PONumber");
                    }

                    PONumber_CACHED = true;
                }

                return _PONumber;
            }
        }

        #endregion

        #region ProjectNumber - string

        private string _ProjectNumber;
        private bool ProjectNumber_CACHED = false;

        /// <summary>
        /// Project number is read from the same key for both kinds, unlike the PO number and the
        /// job columns around it.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "ProjectNumber" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "ProjectNumber" })]
        [GarroraReportOptions(true, false, "Project Number")]
        [XGroupable]
        public string ProjectNumber
        {
            get
            {
                if (!ProjectNumber_CACHED)
                {
                    _ProjectNumber = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _ProjectNumber = AmalgamatorItem.GetValue<string>("ProjectNumber");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _ProjectNumber = AmalgamatorItem.GetValue<string>("ProjectNumber");
                    }

                    ProjectNumber_CACHED = true;
                }

                return _ProjectNumber;
            }
        }

        #endregion

        #region JobNumber - string

        private string _JobNumber;
        private bool JobNumber_CACHED = false;

        [XAmalgamationDependency(typeof(XInvoice), new[] { "JobNumber" })]
        [GarroraReportOptions(true, false, "Job Number")]
        [XGroupable]
        public string JobNumber
        {
            get
            {
                if (!JobNumber_CACHED)
                {
                    // Job fields come from invoices only. Credits show an empty string and group
                    // together under it.
                    _JobNumber = "";

                    if (RowType == eRowType.Invoice)
                    {
                        // Whatever the invoice item returns replaces the empty default, so a null
                        // from the item is returned as null.
                        _JobNumber = AmalgamatorItem.GetValue<string>("JobNumber");
                    }

                    JobNumber_CACHED = true;
                }

                return _JobNumber;
            }
        }

        #endregion

        #region JobCategory - string

        private string _JobCategory;
        private bool JobCategory_CACHED = false;

        /// <summary>
        /// Job category is an invoice-only column with a single XInvoice dependency and an
        /// empty-string default for other rows.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "JobCategory" })]
        [GarroraReportOptions(true, false, "Job Category")]
        [XGroupable]
        public string JobCategory
        {
            get
            {
                if (!JobCategory_CACHED)
                {
                    _JobCategory = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _JobCategory = AmalgamatorItem.GetValue<string>("JobCategory");
                    }

                    JobCategory_CACHED = true;
                }

                return _JobCategory;
            }
        }

        #endregion

        #region JobNumberPrefixed - string

        private string _JobNumberPrefixed;
        private bool JobNumberPrefixed_CACHED = false;

        /// <summary>
        /// The prefixed job number is read as ready-made text from its own key. It is not built
        /// here from JobNumber and a prefix.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "JobNumberPrefixed" })]
        [GarroraReportOptions(true, false, "Job Number (Prefixed)")]
        [XGroupable]
        public string JobNumberPrefixed
        {
            get
            {
                if (!JobNumberPrefixed_CACHED)
                {
                    _JobNumberPrefixed = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _JobNumberPrefixed = AmalgamatorItem.GetValue<string>("JobNumberPrefixed");
                    }

                    JobNumberPrefixed_CACHED = true;
                }

                return _JobNumberPrefixed;
            }
        }

        #endregion

        #region JobLocationAddressText - string

        private string _JobLocationAddressText;
        private bool JobLocationAddressText_CACHED = false;

        /// <summary>
        /// This is the job address text only. The description and the combined
        /// address-and-description come from two further keys in the next two columns.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "JobLocationAddressText" })]
        [GarroraReportOptions(true, false, "Job Address")]
        [XGroupable]
        public string JobLocationAddressText
        {
            get
            {
                if (!JobLocationAddressText_CACHED)
                {
                    _JobLocationAddressText = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _JobLocationAddressText = AmalgamatorItem.GetValue<string>("JobLocationAddressText");
                    }

                    JobLocationAddressText_CACHED = true;
                }

                return _JobLocationAddressText;
            }
        }

        #endregion

        #region JobLocationAddressAndDesc - string

        private string _JobLocationAddressAndDesc;
        private bool JobLocationAddressAndDesc_CACHED = false;

        /// <summary>
        /// The combined address-and-description is read from its own key. It is not assembled here
        /// from JobLocationAddressText and JobLocationAddressDesc.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "JobLocationAddressAndDesc" })]
        [GarroraReportOptions(true, false, "Job Address (inc. Description)")]
        [XGroupable]
        public string JobLocationAddressAndDesc
        {
            get
            {
                if (!JobLocationAddressAndDesc_CACHED)
                {
                    _JobLocationAddressAndDesc = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _JobLocationAddressAndDesc = AmalgamatorItem.GetValue<string>("JobLocationAddressAndDesc");
                    }

                    JobLocationAddressAndDesc_CACHED = true;
                }

                return _JobLocationAddressAndDesc;
            }
        }

        #endregion

        #region JobLocationAddressDesc - string

        private string _JobLocationAddressDesc;
        private bool JobLocationAddressDesc_CACHED = false;

        /// <summary>
        /// This is the job address description alone. Like the other job columns, it is read for
        /// invoices only and defaults to an empty string.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "JobLocationAddressDesc" })]
        [GarroraReportOptions(true, false, "Job Address Description")]
        [XGroupable]
        public string JobLocationAddressDesc
        {
            get
            {
                if (!JobLocationAddressDesc_CACHED)
                {
                    _JobLocationAddressDesc = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _JobLocationAddressDesc = AmalgamatorItem.GetValue<string>("JobLocationAddressDesc");
                    }

                    JobLocationAddressDesc_CACHED = true;
                }

                return _JobLocationAddressDesc;
            }
        }

        #endregion

        #region DespatchDate - DateTime?

        private DateTime? _DespatchDate;
        private bool DespatchDate_CACHED = false;

        [XAmalgamationDependency(typeof(XInvoice), new[] { "DespatchDate" })]
        [GarroraReportOptions(true, false, "Despatch Date")]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? DespatchDate
        {
            get
            {
                if (!DespatchDate_CACHED)
                {
                    // Only invoices have a despatch date. Credits stay null and are ignored by MIN
                    // and MAX.
                    _DespatchDate = null;

                    if (RowType == eRowType.Invoice)
                    {
                        // The despatch date is read as DateTime?, so a null on the invoice item
                        // passes through unchanged.
                        _DespatchDate = AmalgamatorItem.GetValue<DateTime?>("DespatchDate");
                    }

                    DespatchDate_CACHED = true;
                }

                return _DespatchDate;
            }
        }

        #endregion

        #region FinancialYear - string

        private string _FinancialYear;
        private bool FinancialYear_CACHED = false;

        [GarroraReportOptions(true, false, "Financial Year")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "FinancialYear" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "FinancialYear" })]
        [XGroupable]
        public string FinancialYear
        {
            get
            {
                if (!FinancialYear_CACHED)
                {
                    // This defaults to null rather than an empty string, unlike most string
                    // columns here, so grouping keeps Unknown rows separate from blank years.
                    _FinancialYear = null;

                    if (RowType == eRowType.Invoice)
                    {
                        // The year comes back from the item as text, so this column holds a string
                        // and not a number.
                        _FinancialYear = AmalgamatorItem.GetValue<string>("FinancialYear");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _FinancialYear = AmalgamatorItem.GetValue<string>("FinancialYear");
                    }

                    FinancialYear_CACHED = true;
                }

                return _FinancialYear;
            }
        }

        #endregion

        #region ItemDate - DateTime?

        private DateTime? _ItemDate;
        private bool ItemDate_CACHED = false;

        /// <summary>
        /// This is the single date column used for both types. Invoice date and credit date land in
        /// one sortable and groupable field.
        /// </summary>
        [GarroraReportOptions(true, true, "Date")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "InvoiceDate" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CreditDate" })]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX)]
        [XGroupable]
        public DateTime? ItemDate
        {

            get
            {
                if (!ItemDate_CACHED)
                {
                    _ItemDate = null;

                    if (RowType == eRowType.Invoice)
                    {
                        // The date is read from a different source field for each type, so any
                        // date filter must map onto both fields.
                        _ItemDate = AmalgamatorItem.GetValue<DateTime?>("InvoiceDate");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        // Credits read their own "CreditDate" key. A null date from either kind of
                        // item stays null in this column.
                        _ItemDate = AmalgamatorItem.GetValue<DateTime?>("CreditDate");
                    }

                    ItemDate_CACHED = true;
                }

                return _ItemDate;
            }
        }

        #endregion

        #region CompanyAccountCode - string

        private string _CompanyAccountCode;
        private bool CompanyAccountCode_CACHED = false;

        /// <summary>
        /// Both kinds use the same key, and Unknown rows return the empty string.
        /// </summary>
        [GarroraReportOptions(true, true, "Customer Account Code")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CompanyAccountCode" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CompanyAccountCode" })]
        public string CompanyAccountCode
        {
            get
            {
                if (!CompanyAccountCode_CACHED)
                {
                    _CompanyAccountCode = "";

                    if (RowType == eRowType.Invoice)
                    {
                        _CompanyAccountCode = AmalgamatorItem.GetValue<string>("CompanyAccountCode");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _CompanyAccountCode = AmalgamatorItem.GetValue<string>("CompanyAccountCode");
                    }

                    CompanyAccountCode_CACHED = true;
                }

                return _CompanyAccountCode;
            }
        }

        #endregion

        #region CompanyName - string

        private string _CompanyName;
        private bool CompanyName_CACHED = false;

        [GarroraReportOptions(true, true, "Customer")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CompanyName" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CompanyName" })]

        [XGroupable]
        public string CompanyName
        {
            get
            {
                if (!CompanyName_CACHED)
                {
                    // With no default assigned, Unknown rows return null for the customer name.
                    if (RowType == eRowType.Invoice)
                    {
                        _CompanyName = AmalgamatorItem.GetValue<string>("CompanyName");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _CompanyName = AmalgamatorItem.GetValue<string>("CompanyName");
                    }

                    CompanyName_CACHED = true;
                }

                return _CompanyName;
            }
        }

        #endregion

        #region CompanyAccountsDept - int?

        private int? _CompanyAccountsDept;
        private bool CompanyAccountsDept_CACHED = false;

        /// <summary>
        /// The property name is shorter than the source key. Both attributes and both branches use
        /// "CompanyAccountsDepartment".
        /// </summary>
        [GarroraReportOptions(true, false, "Customer Accounts Dept")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CompanyAccountsDepartment" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CompanyAccountsDepartment" })]
        [XGroupable]
        public int? CompanyAccountsDept
        {
            get
            {
                if (!CompanyAccountsDept_CACHED)
                {
                    // The department is nullable, and a null read from the item is passed through
                    // unchanged.
                    if (RowType == eRowType.Invoice)
                    {
                        _CompanyAccountsDept = AmalgamatorItem.GetValue<int?>("CompanyAccountsDepartment");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _CompanyAccountsDept = AmalgamatorItem.GetValue<int?>("CompanyAccountsDepartment");
                    }

                    CompanyAccountsDept_CACHED = true;
                }

                return _CompanyAccountsDept;
            }
        }

        #endregion

        #region CustomerNominalCode - string

        /// <summary>
        /// This field starts as null and is not reset before the branches, so Unknown rows return
        /// null.
        /// </summary>
        private string _CustomerNominalCode;
        private bool CustomerNominalCode_CACHED = false;

        /// <summary>
        /// Both kinds read the same "CustomerNominalCode" key, so invoices and credits share one
        /// nominal code column.
        /// </summary>
        [GarroraReportOptions(true, false, "Customer Nominal Code")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CustomerNominalCode" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CustomerNominalCode" })]
        [XGroupable]
        public string CustomerNominalCode
        {
            get
            {
                if (!CustomerNominalCode_CACHED)
                {
                    if (RowType == eRowType.Invoice)
                    {
                        _CustomerNominalCode= AmalgamatorItem.GetValue<string>("CustomerNominalCode");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _CustomerNominalCode= AmalgamatorItem.GetValue<string>("CustomerNominalCode");
                    }

                    CustomerNominalCode_CACHED = true;
                }

                return _CustomerNominalCode;
            }
        }

        #endregion

        #region CustomerGeneralTaxCode - int?

        private int? _CustomerGeneralTaxCode;
        private bool CustomerGeneralTaxCode_CACHED = false;

        [GarroraReportOptions(true, false, "Customer Tax Code (General)")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CustomerGeneralTaxCode" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CustomerGeneralTaxCode" })]
        [XGroupable]
        public int? CustomerGeneralTaxCode
        {
            get
            {
                if (!CustomerGeneralTaxCode_CACHED)
                {
                    // The tax code is nullable, and a null is kept so rows without a code group
                    // together.
                    if (RowType == eRowType.Invoice)
                    {
                        _CustomerGeneralTaxCode = AmalgamatorItem.GetValue<int?>("CustomerGeneralTaxCode");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _CustomerGeneralTaxCode = AmalgamatorItem.GetValue<int?>("CustomerGeneralTaxCode");
                    }

                    CustomerGeneralTaxCode_CACHED = true;
                }

                return _CustomerGeneralTaxCode;
            }
        }

        #endregion

        #region Address - string

        private string _Address;
        private bool Address_CACHED = false;

        [GarroraReportOptions(true, true, "Address")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "AddressTextOneLine" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "AddressTextOneLine" })]
        [XGroupable]
        public string Address
        {
            get
            {
                if (!Address_CACHED)
                {
                    // This is the one-line address text. The per-line fields below come from
                    // separate source values.
                    if (RowType == eRowType.Invoice)
                    {
                        _Address = AmalgamatorItem.GetValue<string>("AddressTextOneLine");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _Address = AmalgamatorItem.GetValue<string>("AddressTextOneLine");
                    }

                    Address_CACHED = true;
                }

                return _Address;
            }
        }

        #endregion

        #region AddressLine1 - string

        private string _AddressLine1;
        private bool AddressLine1_CACHED = false;

        /// <summary>
        /// Like Address, this column has no default assignment, so Unknown rows return null.
        /// </summary>
        [GarroraReportOptions(true, true, "Address Line 1")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "AddressLine1" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "AddressLine1" })]
        [XGroupable]
        public string AddressLine1
        {
            get
            {
                if (!AddressLine1_CACHED)
                {
                    if (RowType == eRowType.Invoice)
                    {
                        // Both branches read the same AddressLine1 field from the item.
                        _AddressLine1 = AmalgamatorItem.GetValue<string>("AddressLine1");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _AddressLine1 = AmalgamatorItem.GetValue<string>("AddressLine1");
                    }

                    AddressLine1_CACHED = true;
                }

                return _AddressLine1;
            }
        }

        #endregion

        #region Town - string

        private string _Town;
        private bool Town_CACHED = false;

        /// <summary>
        /// Town is read from the same key for both kinds, and Unknown rows return null.
        /// </summary>
        [GarroraReportOptions(true, true, "Town")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "Town" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "Town" })]
        [XGroupable]
        public string Town
        {
            get
            {
                if (!Town_CACHED)
                {
                    if (RowType == eRowType.Invoice)
                    {
                        _Town = AmalgamatorItem.GetValue<string>("Town");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _Town = AmalgamatorItem.GetValue<string>("Town");
                    }

                    Town_CACHED = true;
                }

                return _Town;
            }
        }

        #endregion

        #region Postcode - string

        private string _Postcode;
        private bool Postcode_CACHED = false;

        /// <summary>
        /// Postcode follows the same pattern as Town. It uses one key for both kinds and keeps null
        /// for Unknown rows.
        /// </summary>
        [GarroraReportOptions(true, true, "Postcode")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "Postcode" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "Postcode" })]
        [XGroupable]
        public string Postcode
        {
            get
            {
                if (!Postcode_CACHED)
                {
                    if (RowType == eRowType.Invoice)
                    {
                        _Postcode = AmalgamatorItem.GetValue<string>("Postcode");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _Postcode = AmalgamatorItem.GetValue<string>("Postcode");
                    }

                    Postcode_CACHED = true;
                }

                return _Postcode;
            }
        }

        #endregion

        #region DeliveryAddress - string

        private string _DeliveryAddress;
        private bool DeliveryAddress_CACHED = false;

        /// <summary>
        /// The delivery address is read as one-line text. The description and the combined form
        /// come from separate keys in the next two columns.
        /// </summary>
        [GarroraReportOptions(true, true, "Delivery Address")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "DeliveryAddressTextOneLine" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "DeliveryAddressTextOneLine" })]
        [XGroupable]
        public string DeliveryAddress
        {
            get
            {
                if (!DeliveryAddress_CACHED)
                {
                    if (RowType == eRowType.Invoice)
                    {
                        _DeliveryAddress = AmalgamatorItem.GetValue<string>("DeliveryAddressTextOneLine");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _DeliveryAddress = AmalgamatorItem.GetValue<string>("DeliveryAddressTextOneLine");
                    }

                    DeliveryAddress_CACHED = true;
                }

                return _DeliveryAddress;
            }
        }

        #endregion

        #region DeliveryAddressDescription - string

        private string _DeliveryAddressDescription;
        private bool DeliveryAddressDescription_CACHED = false;

        /// <summary>
        /// The delivery address description is read on its own and is not taken out of the combined
        /// text.
        /// </summary>
        [GarroraReportOptions(true, true, "Delivery Address Desc")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "DeliveryAddressDescription" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "DeliveryAddressDescription" })]
        [XGroupable]
        public string DeliveryAddressDescription
        {
            get
            {
                if (!DeliveryAddressDescription_CACHED)
                {
                    if (RowType == eRowType.Invoice)
                    {
                        _DeliveryAddressDescription = AmalgamatorItem.GetValue<string>("DeliveryAddressDescription");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _DeliveryAddressDescription = AmalgamatorItem.GetValue<string>("DeliveryAddressDescription");
                    }

                    DeliveryAddressDescription_CACHED = true;
                }

                return _DeliveryAddressDescription;
            }
        }



        #endregion

        #region DeliveryAdressAndDescription - string

        private string _DeliveryAdressAndDescription;
        private bool DeliveryAdressAndDescription_CACHED = false;

        /// <summary>
        /// The property name, both attribute keys and both GetValue keys use exactly the same
        /// spelling, "DeliveryAdressAndDescription". They must stay identical for the dependency
        /// lookup to match what the getter reads.
        /// </summary>
        [GarroraReportOptions(true, true, "Delivery Address (incl. Desc)")]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "DeliveryAdressAndDescription" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "DeliveryAdressAndDescription" })]
        [XGroupable]
        public string DeliveryAdressAndDescription
        {
            get
            {
                if (!DeliveryAdressAndDescription_CACHED)
                {
                    if (RowType == eRowType.Invoice)
                    {
                        _DeliveryAdressAndDescription = AmalgamatorItem.GetValue<string>("DeliveryAdressAndDescription");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        _DeliveryAdressAndDescription = AmalgamatorItem.GetValue<string>("DeliveryAdressAndDescription");
                    }

                    DeliveryAdressAndDescription_CACHED = true;
                }

                return _DeliveryAdressAndDescription;
            }
        }

        #endregion

        #region TotalNettStoredNativeCurrency - decimal

        /// <summary>
        /// This holds the signed nett total. Invoices keep the stored sign and credits are negated.
        /// </summary>
        private decimal _TotalNettStoredNativeCurrency;
        private bool TotalNettStoredNativeCurrency_CACHED = false;

        /// <summary>
        /// The column uses a Money format with a Sum summary. The sign flip in the credit branch is
        /// what makes that sum a net figure across both kinds.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "TotalNettStoredNativeCurrency" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "TotalNettStoredNativeCurrency" })]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalNettStoredNativeCurrency
        {
            get
            {
                if (!TotalNettStoredNativeCurrency_CACHED)
                {
                    // Unknown rows contribute 0 to sums, not null.
                    _TotalNettStoredNativeCurrency = 0;

                    if (RowType == eRowType.Invoice)
                    {
                        // Invoices keep the value exactly as stored in the item.
                        _TotalNettStoredNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalNettStoredNativeCurrency");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        // Credit totals are negated so that invoices and credits can share one
                        // column and be summed directly. For example, an invoice of 100.00 and a
                        // credit of 30.00 appear as 100.00 and -30.00, and the Sum summary shows
                        // 70.00.
                        _TotalNettStoredNativeCurrency = -AmalgamatorItem.GetValue<decimal>("TotalNettStoredNativeCurrency");
                    }

                    TotalNettStoredNativeCurrency_CACHED = true;
                }

                return _TotalNettStoredNativeCurrency;
            }
        }

        #endregion

        #region TotalDRCStoredNativeCurrency - Decimal?

        /// <summary>
        /// The backing field is public. Writing to it directly is overwritten on the first read
        /// unless the cache flag has already been set.
        /// </summary>
        public decimal? _TotalDRCStoredNativeCurrency;
        /// <summary>
        /// This private flag guards the public field above. Once it is true, the getter returns the
        /// field as it stands.
        /// </summary>
        private bool TotalDRCStoredNativeCurrency_CACHED = false;

        /// <summary>
        /// Both kinds are declared as dependencies and both are read, and the zero-to-null rule
        /// below applies to each.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "TotalDRCStoredNativeCurrency" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "TotalDRCStoredNativeCurrency" })]
        [GarroraReportOptions(true, true, "Domestic Reverse Charge", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal? TotalDRCStoredNativeCurrency
        {
            get
            {
                if (!TotalDRCStoredNativeCurrency_CACHED)
                {
                    // Unknown rows stay null and are excluded from the aggregates.
                    _TotalDRCStoredNativeCurrency = null;

                    if (RowType == eRowType.Invoice)
                    {
                        // The value is read as a plain decimal and widened to decimal? before the
                        // zero check. For example, a stored 12.50 is kept as 12.50, while a stored
                        // 0.00 becomes null.
                        _TotalDRCStoredNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalDRCStoredNativeCurrency");
                        // A stored DRC total of zero is turned into null so the cell stays blank
                        // rather than showing 0.00. Aggregates then treat that row as having no
                        // value.
                        if (_TotalDRCStoredNativeCurrency == 0)
                        {
                            _TotalDRCStoredNativeCurrency = null;
                        }
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        // Unlike nett, tax and gross, this value is read with its stored sign for
                        // credits and is not negated.
                        _TotalDRCStoredNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalDRCStoredNativeCurrency");
                        // Zero becomes null here too, so rows of either type with no reverse
                        // charge show a blank cell.
                        if (_TotalDRCStoredNativeCurrency == 0)
                        {
                            _TotalDRCStoredNativeCurrency = null;
                        }
                    }

                    TotalDRCStoredNativeCurrency_CACHED = true;
                }

                return _TotalDRCStoredNativeCurrency;
            }
        }

        #endregion

        #region TotalTaxStoredNativeCurrency - decimal

        /// <summary>
        /// This holds the signed tax total. It uses the same sign rule as the nett total.
        /// </summary>
        private decimal _TotalTaxStoredNativeCurrency;
        private bool TotalTaxStoredNativeCurrency_CACHED = false;

        [XAmalgamationDependency(typeof(XInvoice), new[] { "TotalTaxStoredNativeCurrency" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "TotalTaxStoredNativeCurrency" })]
        [GarroraReportOptions(true, true, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalTaxStoredNativeCurrency
        {
            get
            {
                if (!TotalTaxStoredNativeCurrency_CACHED)
                {
                    // Unknown rows count as 0 in the tax total.
                    _TotalTaxStoredNativeCurrency = 0;

                    if (RowType == eRowType.Invoice)
                    {
                        // Invoices keep their stored tax. For example, an invoice tax of 20.00 and
                        // a credit tax of 6.00 show as 20.00 and -6.00, and the Sum summary gives
                        // 14.00.
                        _TotalTaxStoredNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalTaxStoredNativeCurrency");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        // Credit tax is negated for the same reason as the nett total, so summed
                        // tax is invoice tax less credit tax.
                        _TotalTaxStoredNativeCurrency = -AmalgamatorItem.GetValue<decimal>("TotalTaxStoredNativeCurrency");
                    }

                    TotalTaxStoredNativeCurrency_CACHED = true;
                }

                return _TotalTaxStoredNativeCurrency;
            }
        }

        #endregion

        #region TotalGrossStoredNativeCurrency - decimal

        /// <summary>
        /// This holds the signed gross total. It uses the same sign rule as nett and tax.
        /// </summary>
        private decimal _TotalGrossStoredNativeCurrency;
        private bool TotalGrossStoredNativeCurrency_CACHED = false;

        [XAmalgamationDependency(typeof(XInvoice), new[] { "TotalGrossStoredNativeCurrency" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "TotalGrossStoredNativeCurrency" })]
        [GarroraReportOptions(true, true, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalGrossStoredNativeCurrency
        {
            get
            {
                if (!TotalGrossStoredNativeCurrency_CACHED)
                {
                    // Unknown rows count as 0 in the gross total.
                    _TotalGrossStoredNativeCurrency = 0;

                    if (RowType == eRowType.Invoice)
                    {
                        // Invoices keep their stored gross. Continuing the example, gross values
                        // of 120.00 and 36.00 show as 120.00 and -36.00 and sum to 84.00. That
                        // equals the nett sum of 70.00 plus the tax sum of 14.00 only when each
                        // document's gross is its nett plus its tax.
                        _TotalGrossStoredNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalGrossStoredNativeCurrency");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        // Credit gross is negated like nett and tax, so gross, nett and tax all
                        // carry the same sign on a credit row.
                        _TotalGrossStoredNativeCurrency = -AmalgamatorItem.GetValue<decimal>("TotalGrossStoredNativeCurrency");
                    }

                    TotalGrossStoredNativeCurrency_CACHED = true;
                }

                return _TotalGrossStoredNativeCurrency;
            }
        }

        #endregion

        #region TotalSubjectToCommissionNativeCurrency - decimal?

        /// <summary>
        /// No default is assigned in the getter, so credits and Unknown rows return the field's
        /// initial null.
        /// </summary>
        private decimal? _TotalSubjectToCommissionNativeCurrency;
        private bool TotalSubjectToCommissionNativeCurrency_CACHED = false;

        [XAmalgamationDependency(typeof(XInvoice), new[] { "TotalSubjectToCommissionNativeCurrency" })]
        [GarroraReportOptions(true, false, "Subject to commission", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal? TotalSubjectToCommissionNativeCurrency
        {
            get
            {
                if (!TotalSubjectToCommissionNativeCurrency_CACHED)
                {
                    // Only invoices are read. Credits and Unknown rows return null, so AVG over
                    // this column covers invoices only.
                    if (RowType == eRowType.Invoice)
                    {
                        // The value is read as a non-nullable decimal, so every invoice row has a
                        // value, 0 included. Only rows of other kinds are null.
                        _TotalSubjectToCommissionNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalSubjectToCommissionNativeCurrency");
                    }

                    TotalSubjectToCommissionNativeCurrency_CACHED = true;
                }

                return _TotalSubjectToCommissionNativeCurrency;
            }
        }

        #endregion

        #region CarriageNativeCurrency - decimal?

        private decimal? _CarriageNativeCurrency;
        private bool CarriageNativeCurrency_CACHED = false;

        /// <summary>
        /// Carriage is declared for both source types and shown with a Sum summary.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "CarriageNativeCurrency" })]
        [XAmalgamationDependency(typeof(XCredit), new[] { "CarriageNativeCurrency" })]
        [GarroraReportOptions(true, false, "Carriage (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal? CarriageNativeCurrency
        {
            get
            {
                if (!CarriageNativeCurrency_CACHED)
                {
                    // Carriage is read with its stored sign for both types. The value is a
                    // non-nullable decimal from the item, so it is never null for a real row.
                    _CarriageNativeCurrency = null;

                    if (RowType == eRowType.Invoice)
                    {
                        _CarriageNativeCurrency = AmalgamatorItem.GetValue<decimal>("CarriageNativeCurrency");
                    }
                    else if (RowType == eRowType.Credit)
                    {
                        // Carriage on credits is not negated, so a summed carriage column adds
                        // credit carriage to invoice carriage.
                        _CarriageNativeCurrency = AmalgamatorItem.GetValue<decimal>("CarriageNativeCurrency");
                    }
                    CarriageNativeCurrency_CACHED = true;
                }

                return _CarriageNativeCurrency;
            }
        }

        #endregion

        #region TotalCostNativeCurrency - decimal?

        private decimal? _TotalCostNativeCurrency;
        private bool TotalCostNativeCurrency_CACHED = false;

        /// <summary>
        /// Total cost is declared for XInvoice only. It is shown with a Sum summary and allows AVG,
        /// MIN, MAX and SUM.
        /// </summary>
        [XAmalgamationDependency(typeof(XInvoice), new[] { "TotalCostNativeCurrency" })]
        [GarroraReportOptions(true, true, "Total Cost (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal? TotalCostNativeCurrency
        {
            get
            {
                if (!TotalCostNativeCurrency_CACHED)
                {
                    // Cost exists only on invoices. Credits are null and do not reduce the cost
                    // sum.
                    _TotalCostNativeCurrency = null;

                    if (RowType == eRowType.Invoice)
                    {
                        // The value is read as a non-nullable decimal and widened, so invoice rows
                        // always carry a number here.
                        _TotalCostNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalCostNativeCurrency");
                    }

                    TotalCostNativeCurrency_CACHED = true;
                }

                return _TotalCostNativeCurrency;
            }
        }

        #endregion

        #region QuoteTotalNativeCurrency - decimal?

        /// <summary>
        /// This field starts as null and only the invoice branch ever assigns it.
        /// </summary>
        private decimal? _QuoteTotalNativeCurrency;
        private bool QuoteTotalNativeCurrency_CACHED = false;

        /// <summary>
        /// The quote total is declared for XInvoice only and read as decimal?. A null quote total
        /// on the invoice item therefore passes through.
        /// </summary>
        [GarroraReportOptions(true, false, "Quote Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "QuoteTotalNativeCurrency" })]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal? QuoteTotalNativeCurrency
        {
            get
            {
                if (!QuoteTotalNativeCurrency_CACHED)
                {
                    // Nothing is assigned for credits, so the field keeps its initial null.
                    if (RowType == eRowType.Invoice)
                    {
                        _QuoteTotalNativeCurrency = AmalgamatorItem.GetValue<decimal?>("QuoteTotalNativeCurrency");
                        // The column's summary type is Custom, so the total is registered here
                        // rather than summed by the report. Only invoice rows register it, and
                        // only once the value has first been read.
                        AddCustomTotal("QuoteTotalNativeCurrency", "QuoteTotalNativeCurrency");
                    }

                    // Because this flag is set on the first read, AddCustomTotal runs at most once
                    // per row for this column. The flag is private, so only this class can clear
                    // it.
                    QuoteTotalNativeCurrency_CACHED = true;
                }

                return _QuoteTotalNativeCurrency;
            }
        }

        #endregion

        #region SOTotalNativeCurrency - decimal?

        /// <summary>
        /// This holds the SO total read from invoice items. It stays null for other rows.
        /// </summary>
        private decimal? _SOTotalNativeCurrency;
        /// <summary>
        /// This cache flag is public, so outside code can clear it to force a fresh read and
        /// re-registration of the custom total.
        /// </summary>
        public bool SOTotalNativeCurrency_CACHED = false;

        /// <summary>
        /// The SO total is declared for XInvoice only and uses a Custom summary, in the same way as
        /// the quote total above.
        /// </summary>
        [GarroraReportOptions(true, false, "SO Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XAmalgamationDependency(typeof(XInvoice), new[] { "SOTotalNativeCurrency" })]
        [XAggregateFuntion(
            PropertyContainer.eAggregateFunctionType.AVG,
            PropertyContainer.eAggregateFunctionType.MIN,
            PropertyContainer.eAggregateFunctionType.MAX,
            PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal? SOTotalNativeCurrency
        {
            get
            {
                if (!SOTotalNativeCurrency_CACHED)
                {
                    // Credits leave the SO total null and add nothing to the custom total.
                    if (RowType == eRowType.Invoice)
                    {
                        _SOTotalNativeCurrency = AmalgamatorItem.GetValue<decimal?>("SOTotalNativeCurrency");
                        // Registers the custom total for the SO column, mirroring the quote total.
                        // Credit rows never register it and keep a null value.
                        AddCustomTotal("SOTotalNativeCurrency", "SOTotalNativeCurrency");
                    }

                    SOTotalNativeCurrency_CACHED = true;
                }

                return _SOTotalNativeCurrency;
            }
        }

        #endregion

        #region BuildDateRangeSearchCriteriaGroup

        /// <summary>
        /// Builds the standard filter for this report: an optional inclusive date window and an
        /// optional single customer, combined with AND. The result is never empty.
        /// </summary>
        public static TSearchCriteriaGroup BuildDateRangeSearchCriteriaGroup(bool showAll, DateTime fromDate, DateTime toDate, int? companyID)
        {
            // The outer group uses AND, so a date window and a company filter must both match. For
            // example, showAll false with companyID 42 gives the date group and customer = 42,
            // while showAll true with companyID 42 gives only customer = 42.
            TSearchCriteriaGroup siteCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

            // When showAll is true, fromDate and toDate are not used at all. Nothing checks that
            // fromDate comes before toDate, and both values are added as given.
            if (!showAll)
            {
                // The two date bounds sit in their own AND sub-group, which is nested inside the
                // outer AND group.
                TSearchCriteriaGroup dateRangeCriteria = new TSearchCriteriaGroup(eSearchLogicOperator.AND);

                // Both bounds are inclusive, so rows dated exactly fromDate or toDate are kept.
                // Any time-of-day part of the DateTime values is compared as given.
                dateRangeCriteria.Items.Add(new TSearchCriteriaItem("Date|(datetime)|InvoiceCredit|Date", eSearchOperator.MORE_THAN_EQUAL_TO, fromDate));
                // Both bounds use the same field key, so they constrain one date field from both
                // sides.
                dateRangeCriteria.Items.Add(new TSearchCriteriaItem("Date|(datetime)|InvoiceCredit|Date", eSearchOperator.LESS_THAN_EQUAL_TO, toDate));

                // The date bounds are added as one nested item, so the outer group counts them as
                // a single entry.
                siteCriteria.Items.Add(dateRangeCriteria);
            }
            // The company filter applies whether or not showAll is set. A null companyID adds no
            // customer restriction.
            if (companyID.HasValue)
            {
                // This field key carries a selector suffix after the column name. Keep the key
                // text unchanged, because the search layer matches on this string.
                siteCriteria.Items.Add(new TSearchCriteriaItem("Customer|(int)|InvoiceCredit|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, companyID.Value));
            }

            // The count is zero only when showAll is true and companyID is null. Every other path
            // has already added at least one item.
            if (siteCriteria.Items.Count == 0)
            {
                // An empty AND group is given a MAGIC_ALL item, so callers always get at least one
                // criterion. When showAll is true and there is no company, this item stands for an
                // unfiltered search.
                siteCriteria.Items.Add(new TSearchCriteriaItem("", eSearchOperator.MAGIC_ALL, null));
            }

            // A new group is built on each call, so a caller can add more items to it without
            // changing the result of any other call.
            return siteCriteria;
        }

        #endregion
    }
}
