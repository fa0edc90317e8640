/*
 * Presents purchase invoices and purchase credits as one kind of row, so both can be searched,
 * grouped and reported together. BuildSearchEngines takes a query on the combined row and turns it
 * into one search per requested source kind, translating the required properties and the field
 * criteria into invoice or credit terms. Each row wraps one source object through the inherited
 * AmalgamatorItem. RowType decides from that object's runtime type which branch every property
 * getter follows. Each getter reads its value by key on first access, stores it behind a _CACHED
 * flag and returns the stored value from then on. The three totals are negated for credits, and
 * properties that exist on only one kind return null or empty for the other.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.Data.X.Amalgamation.Search;
using Garrora.Interfaces;
using Garrora.ReportClasses;
using Garrora.Search;

namespace Garrora.Data.X.Amalgamation
{
    /// <summary>
    /// Because this is the standard System.ComponentModel TypeDescriptionProvider attribute,
    /// TypeDescriptor asks the classification provider, closed over this class, for this type's
    /// properties and metadata. Anything that lists the row's properties through TypeDescriptor
    /// gets that provider's view, not plain reflection alone.
    /// </summary>
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XAPurchaseInvoiceCredit>))]
    public class XAPurchaseInvoiceCredit : XABase, IPrintable
    {
        /// <summary>
        /// Each value below has a backing field and a matching _CACHED flag. A getter fills the
        /// field on its first call and sets the flag, so later calls return the stored value
        /// without touching AmalgamatorItem again. Nothing in this class clears a flag, so the
        /// first value read is kept for the life of the instance.
        /// </summary>
        private int _ID;
        private bool ID_CACHED;
        /// <summary>
        /// Row kind, resolved from the runtime type of the wrapped source object and used by every
        /// getter to choose its branch.
        /// </summary>
        public enum eRowType
        {
            /// <summary>
            /// Used when there is no wrapped item, or when the item is neither source type. Every
            /// getter then skips the source read and returns its fallback value.
            /// </summary>
            Unknown,
            PurchaseInvoice,
            PurchaseCredit
        }

        /// <summary>
        /// Filled by RowType. Because every other getter branches on RowType, the type test runs at
        /// most once per instance.
        /// </summary>
        private eRowType _RowType;
        private bool RowType_CACHED;

        private string _RowTypeString;
        private bool RowTypeString_CACHED;

        /// <summary>
        /// Set only for invoice rows; credit and Unknown rows keep String.Empty.
        /// </summary>
        private string _PurchaseCreditIDs;
        private bool PurchaseCreditIDs_CACHED;

        private string _ProjectNumber;
        private bool ProjectNumber_CACHED;

        private string _JobNumber;
        private bool JobNumber_CACHED;

        private string _PONumber;
        private bool PONumber_CACHED;

        /// <summary>
        /// Nullable so an Unknown row can report null, while a known row carries the source's true
        /// or false.
        /// </summary>
        private bool? _Accepted;
        private bool Accepted_CACHED;

        private string _ItemsTaxCode;
        private bool ItemsTaxCode_CACHED;

        private string _ItemsNominalCode;
        private bool ItemsNominalCode_CACHED;

        private string _ItemsDeptCode;
        private bool ItemsDeptCode_CACHED;

        /// <summary>
        /// The carriage tax code and rate are read straight from the source as int? and Decimal?,
        /// so a known row may report null as well as an Unknown one.
        /// </summary>
        private int? _CarriageTaxCode;
        private bool CarriageTaxCode_CACHED;

        private Decimal? _CarriageTaxRate;
        private bool CarriageTaxRate_CACHED;

        private string _Notes;
        private bool Notes_CACHED;

        private bool _RoundItemTax;
        private bool RoundItemTax_CACHED;

        private bool _IsEmailed;
        private bool IsEmailed_CACHED;

        private bool _IsPrinted;
        private bool IsPrinted_CACHED;

        private int? _SupplierAccountsDept;
        private bool SupplierAccountsDept_CACHED;

        private string _SupplierAccountCode;
        private bool SupplierAccountCode_CACHED;

        private string _SupplierNominalCode;
        private bool SupplierNominalCode_CACHED;

        private string _SupplierName;
        private bool SupplierName_CACHED;

        private string _SupplierAddress;
        private bool SupplierAddress_CACHED;

        private string _AccountsDescription;
        private bool AccountsDescription_CACHED;

        private bool _PostedAccounts;
        private bool PostedAccounts_CACHED;

        private DateTime? _PostedAccountsDate;
        private bool PostedAccountsDate_CACHED;

        private string _Reference;
        private bool Reference_CACHED;

        private string _OurRef;
        private bool OurRef_CACHED;

        /// <summary>
        /// Backs the DueDateFormmated property. The field and flag names differ from the property
        /// name, so both must be found by these names when the property is changed.
        /// </summary>
        private DateTime? _DueDate;
        private bool DueDate_CACHED;

        private DateTime? _ItemDate;
        private bool ItemDate_CACHED;

        private string _Title;
        private bool Title_CACHED;

        /// <summary>
        /// Of the three classification containers, the company one is filled for both row kinds,
        /// the invoice one only for invoice rows and the credit one only for credit rows.
        /// </summary>
        private TClassificationContainer _CompanyClassificationContainer;
        private bool CompanyClassificationContainer_CACHED;

        private TClassificationContainer _InvoiceClassificationContainer;
        private bool InvoiceClassificationContainer_CACHED;

        private TClassificationContainer _CreditClassificationContainer;
        private bool CreditClassificationContainer_CACHED;

        private string _CreatedByUser;
        private bool CreatedByUser_CACHED;

        private string _Category;
        private bool Category_CACHED;

        private string _Address;
        private bool Address_CACHED;

        private string _DeliveryAddress;
        private bool DeliveryAddress_CACHED;

        /// <summary>
        /// The totals are stored with the credit sign already applied by their getters.
        /// </summary>
        private decimal _TotalNettNativeCurrency;
        private bool TotalNettNativeCurrency_CACHED;

        private decimal _TotalTaxNativeCurrency;
        private bool TotalTaxNativeCurrency_CACHED;

        private decimal _TotalGrossNativeCurrency;
        private bool TotalGrossNativeCurrency_CACHED;

        /// <summary>
        /// The carriage amounts are nullable only through the Unknown fallback; the getters below
        /// give known rows a value.
        /// </summary>
        private decimal? _CarriageNativeCurrency;
        private bool CarriageNativeCurrency_CACHED;

        private decimal? _CarriageTaxNativeCurrency;
        private bool CarriageTaxNativeCurrency_CACHED;

        /// <summary>
        /// Defers to XABase, so hashing behaves as in the base type; the override adds no state of
        /// its own.
        /// </summary>
        public override int GetHashCode() => base.GetHashCode();

        /// <summary>
        /// Sets nothing. Each value is read lazily, on first access, from the AmalgamatorItem
        /// supplied through the base class.
        /// </summary>
        public XAPurchaseInvoiceCredit()
        {

        }

        /// <summary>
        /// Builds the per-source searches needed to answer a query on the combined row. It adds one
        /// entry for purchase invoices and one for purchase credits, each only if that kind appears
        /// in objectTypes. The same requiredProperties and searchCriteria feed both branches, and
        /// each branch translates them separately for its own source type.
        /// </summary>
        public override List<XASearchItem_Base> BuildSearchEngines(List<XASearchEngineBase.eObjectTypes> objectTypes, List<string> requiredProperties, TSearchCriteriaGroup searchCriteria)
        {
            List<XASearchItem_Base> retVal = new List<XASearchItem_Base>();
            // These are separate if blocks, not else-if, so a request for both kinds yields two
            // entries, invoices first. A request that names neither kind returns the empty list.
            if (objectTypes.Contains(XASearchEngineBase.eObjectTypes.PurchaseInvoices) == true)
            {
                // Works out, from the combined row's requiredProperties, which property names the
                // invoice source must supply. The invoice type and this class are passed as the
                // generic pair.
                List<string> purchaseInvoiceSubObjectProperties = XAmalgamationItemBase.GetSubObjectProperties<XPurchaseInvoice, XAPurchaseInvoiceCredit>(requiredProperties);
                // Passes the combined field type and the invoice field type together with the
                // caller's criteria. The returned group, not searchCriteria itself, is what the
                // invoice search item is built with.
                TSearchCriteriaGroup originalGroup = BuildMappedSearchCriteriaGroup(typeof(XAPurchaseInvoiceCreditField), typeof(TPurchaseInvoiceField), searchCriteria);
                // Pairs the mapped criteria with the invoice property list in one search item
                // typed to XPurchaseInvoice.
                retVal.Add(new XASearchItem<XPurchaseInvoice>(originalGroup, purchaseInvoiceSubObjectProperties));
            }
            // Mirrors the invoice branch for credits and reuses the same caller inputs, so
            // invoices and credits are filtered by one shared criteria group.
            if (objectTypes.Contains(XASearchEngineBase.eObjectTypes.PurchaseCredits) == true)
            {
                List<string> purchaseCreditSubObjectProperties = XAmalgamationItemBase.GetSubObjectProperties<XPurchaseCredit, XAPurchaseInvoiceCredit>(requiredProperties);
                // Maps the same criteria onto the credit field type, so the credit search gets
                // them in its own field terms.
                TSearchCriteriaGroup originalGroup = BuildMappedSearchCriteriaGroup(typeof(XAPurchaseInvoiceCreditField), typeof(TPurchaseCreditField), searchCriteria);
                retVal.Add(new XASearchItem<XPurchaseCredit>(originalGroup, purchaseCreditSubObjectProperties));
            }
            return retVal;
        }

        public override int ID
        {
            get
            {
                if (ID_CACHED == false)
                {
                    // Resets the value to 0 before branching, so an Unknown row, which never reads
                    // the source, reports ID 0.
                    _ID = 0;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        // Both row kinds read the same "ID" key from the wrapped source, so the
                        // value is whatever ID the wrapped invoice or credit carries.
                        _ID = AmalgamatorItem.GetValue<int>("ID");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _ID = AmalgamatorItem.GetValue<int>("ID");
                    }
                    ID_CACHED = true;
                }
                return _ID;
            }
        }

        /// <summary>
        /// Classifies the wrapped object once: XPurchaseInvoice is tested first, then
        /// XPurchaseCredit, and anything else is Unknown. Every other getter in this class reads
        /// this property before it touches AmalgamatorItem.
        /// </summary>
        public eRowType RowType
        {
            get
            {
                if (RowType_CACHED == false)
                {
                    _RowType = eRowType.Unknown;
                    // With no item the kind stays Unknown. The other getters read the source only
                    // in their invoice or credit branches, so none of them calls into a null item.
                    if (AmalgamatorItem != null)
                    {
                        // The invoice test runs first, so an item for which both IsType checks
                        // would pass is classed as an invoice.
                        if (AmalgamatorItem.IsType(typeof(XPurchaseInvoice)))
                        {
                            _RowType = eRowType.PurchaseInvoice;
                        }
                        else if (AmalgamatorItem.IsType(typeof(XPurchaseCredit)))
                        {
                            _RowType = eRowType.PurchaseCredit;
                        }
                    }
                    // The flag is set even for Unknown. An item attached after the first read
                    // therefore does not change the kind, and properties not yet cached still take
                    // their Unknown fallback.
                    RowType_CACHED = true;
                }
                return _RowType;
            }
        }

        /// <summary>
        /// Item Type (Invoice/Credit).
        /// </summary>
        [GarroraReportOptions(true, false, "Type (Invoice/Credit)")]
        [XGroupable]
        public string RowTypeString
        {
            get
            {
                if (RowTypeString_CACHED == false)
                {
                    // Gives the label used for grouping and reports: "Invoice", "Credit", or an
                    // empty string, not null, for Unknown.
                    _RowTypeString = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _RowTypeString = "Invoice";
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _RowTypeString = "Credit";
                    }
                    RowTypeString_CACHED = true;
                }
                return _RowTypeString;
            }
        }

        /// <summary>
        /// The dependency is declared for the invoice source only, which matches the getter: only
        /// invoice rows read this key.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "PurchaseCreditIDs" })]
        [XGroupable]
        public string PurchaseCreditIDs
        {
            get
            {
                if (PurchaseCreditIDs_CACHED == false)
                {
                    _PurchaseCreditIDs = String.Empty;
                    // Credit and Unknown rows skip the read and report String.Empty.
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _PurchaseCreditIDs = AmalgamatorItem.GetValue<string>("PurchaseCreditIDs");
                    }
                    PurchaseCreditIDs_CACHED = true;
                }
                return _PurchaseCreditIDs;
            }
        }

        /// <summary>
        /// Project Number.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "ProjectNumber" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "ProjectNumber" })]
        [GarroraReportOptions(true, false, "Project Number")]
        [XGroupable]
        public string ProjectNumber
        {
            get
            {
                if (ProjectNumber_CACHED == false)
                {
                    // Both row kinds read the same "ProjectNumber" key, and only Unknown rows fall
                    // back to "". The key is the name given in the dependency attributes for each
                    // source type.
                    _ProjectNumber = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _ProjectNumber = AmalgamatorItem.GetValue<string>("ProjectNumber");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _ProjectNumber = AmalgamatorItem.GetValue<string>("ProjectNumber");
                    }
                    ProjectNumber_CACHED = true;
                }
                return _ProjectNumber;
            }
        }

        /// <summary>
        /// Job Numbers.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Number/s")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "JobNumber" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "JobNumber" })]
        [XGroupable]
        public string JobNumber
        {
            get
            {
                if (JobNumber_CACHED == false)
                {
                    // Follows the ProjectNumber pattern: one "JobNumber" key serves invoices and
                    // credits, and Unknown rows get "".
                    _JobNumber = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _JobNumber = AmalgamatorItem.GetValue<string>("JobNumber");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _JobNumber = AmalgamatorItem.GetValue<string>("JobNumber");
                    }
                    JobNumber_CACHED = true;
                }
                return _JobNumber;
            }
        }

        /// <summary>
        /// Purchase Order Number/s.
        /// </summary>
        [GarroraReportOptions(true, false, "PO Number/s")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "PONumber" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "PONumber" })]
        [XGroupable]
        public string PONumber
        {
            get
            {
                if (PONumber_CACHED == false)
                {
                    // Uses the same key for both kinds and "" for Unknown, so grouping puts
                    // Unknown rows under empty text.
                    _PONumber = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _PONumber = AmalgamatorItem.GetValue<string>("PONumber");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _PONumber = AmalgamatorItem.GetValue<string>("PONumber");
                    }
                    PONumber_CACHED = true;
                }
                return _PONumber;
            }
        }

        /// <summary>
        /// Accepted.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "Accepted" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "Accepted" })]
        [GarroraReportOptions(true, true, "Accepted")]
        [XGroupable]
        public bool? Accepted
        {
            get
            {
                if (Accepted_CACHED == false)
                {
                    // null marks an Unknown row. For a known row, the source bool is widened into
                    // a definite true or false, so only Unknown rows are null here.
                    _Accepted = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _Accepted = AmalgamatorItem.GetValue<bool>("Accepted");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _Accepted = AmalgamatorItem.GetValue<bool>("Accepted");
                    }
                    Accepted_CACHED = true;
                }
                return _Accepted;
            }
        }

        /// <summary>
        /// Items Tax codes.
        /// </summary>
        [GarroraReportOptions(true, false, "Item Tax Code/s")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "ItemsTaxCode" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "ItemsTaxCode" })]
        public string ItemsTaxCode
        {
            get
            {
                if (ItemsTaxCode_CACHED == false)
                {
                    // Both source types are read through the one "ItemsTaxCode" key, and Unknown
                    // rows report String.Empty.
                    _ItemsTaxCode = String.Empty;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _ItemsTaxCode = AmalgamatorItem.GetValue<string>("ItemsTaxCode");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _ItemsTaxCode = AmalgamatorItem.GetValue<string>("ItemsTaxCode");
                    }
                    ItemsTaxCode_CACHED = true;
                }
                return _ItemsTaxCode;
            }
        }

        /// <summary>
        /// Items Nominal Acc Codes.
        /// </summary>
        [GarroraReportOptions(true, false, "Item Nominal Code/s")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "ItemsNominalCode" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "ItemsNominalCode" })]
        public string ItemsNominalCode
        {
            get
            {
                if (ItemsNominalCode_CACHED == false)
                {
                    // Works like ItemsTaxCode: one "ItemsNominalCode" key for both kinds and
                    // String.Empty for Unknown.
                    _ItemsNominalCode = String.Empty;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _ItemsNominalCode = AmalgamatorItem.GetValue<string>("ItemsNominalCode");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _ItemsNominalCode = AmalgamatorItem.GetValue<string>("ItemsNominalCode");
                    }
                    ItemsNominalCode_CACHED = true;
                }
                return _ItemsNominalCode;
            }
        }

        /// <summary>
        /// Items Nominal Acc Dept.
        /// </summary>
        [GarroraReportOptions(true, false, "Item Dept/s")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "ItemsDeptCode" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "ItemsDeptCode" })]
        public string ItemsDeptCode
        {
            get
            {
                if (ItemsDeptCode_CACHED == false)
                {
                    // Works like ItemsTaxCode: one "ItemsDeptCode" key for both kinds and
                    // String.Empty for Unknown.
                    _ItemsDeptCode = String.Empty;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _ItemsDeptCode = AmalgamatorItem.GetValue<string>("ItemsDeptCode");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _ItemsDeptCode = AmalgamatorItem.GetValue<string>("ItemsDeptCode");
                    }
                    ItemsDeptCode_CACHED = true;
                }
                return _ItemsDeptCode;
            }
        }

        /// <summary>
        /// Carriage Tax Code.
        /// </summary>
        [GarroraReportOptions(true, false, "Carriage Tax Code")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "CarriageTaxCode_Code" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CarriageTaxCode_Code" })]
        public int? CarriageTaxCode
        {
            get
            {
                if (CarriageTaxCode_CACHED == false)
                {
                    _CarriageTaxCode = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        // The code is read from the source key "CarriageTaxCode_Code" as int?, so
                        // a known row's value may also be null.
                        _CarriageTaxCode = AmalgamatorItem.GetValue<int?>("CarriageTaxCode_Code");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _CarriageTaxCode = AmalgamatorItem.GetValue<int?>("CarriageTaxCode_Code");
                    }
                    CarriageTaxCode_CACHED = true;
                }
                return _CarriageTaxCode;
            }
        }

        /// <summary>
        /// Carriage Tax Rate.
        /// </summary>
        [GarroraReportOptions(true, false, "Carriage Tax Rate", displayFormat: GarroraReportOptions.eDisplayFormat.Percent)]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "CarriageTaxCode_Rate" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CarriageTaxCode_Rate" })]
        public Decimal? CarriageTaxRate
        {
            get
            {
                if (CarriageTaxRate_CACHED == false)
                {
                    _CarriageTaxRate = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        // The rate comes from the "CarriageTaxCode_Rate" key as Decimal?, and the
                        // report attribute above displays it as a percentage.
                        _CarriageTaxRate = AmalgamatorItem.GetValue<Decimal?>("CarriageTaxCode_Rate");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _CarriageTaxRate = AmalgamatorItem.GetValue<Decimal?>("CarriageTaxCode_Rate");
                    }
                    CarriageTaxRate_CACHED = true;
                }
                return _CarriageTaxRate;
            }
        }

        /// <summary>
        /// Notes.
        /// </summary>
        [GarroraReportOptions(true, false, "Notes")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "PINotes_PlainText" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "PCNotes_PlainText" })]
        [XGroupable]
        public string Notes
        {
            get
            {
                if (Notes_CACHED == false)
                {
                    // Notes come from a differently named plain-text key for each source:
                    // "PINotes_PlainText" for invoices and "PCNotes_PlainText" for credits. Here
                    // the two branches are not interchangeable.
                    _Notes = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _Notes = AmalgamatorItem.GetValue<string>("PINotes_PlainText");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _Notes = AmalgamatorItem.GetValue<string>("PCNotes_PlainText");
                    }
                    Notes_CACHED = true;
                }
                return _Notes;
            }
        }

        /// <summary>
        /// Round item tax?.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "RoundItemTax" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "RoundItemTax" })]
        [GarroraReportOptions(true, false, "Round tax per item")]
        [XGroupable]
        public bool RoundItemTax
        {
            get
            {
                if (RoundItemTax_CACHED == false)
                {
                    // false is the Unknown fallback, so an Unknown row cannot be told apart here
                    // from a source whose flag is false.
                    _RoundItemTax = false;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _RoundItemTax = AmalgamatorItem.GetValue<bool>("RoundItemTax");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _RoundItemTax = AmalgamatorItem.GetValue<bool>("RoundItemTax");
                    }
                    RoundItemTax_CACHED = true;
                }
                return _RoundItemTax;
            }
        }

        /// <summary>
        /// IsEmailed.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "IsEmailed" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "IsEmailed" })]
        [GarroraReportOptions(true, false, "Emailed")]
        [XGroupable]
        public bool IsEmailed
        {
            get
            {
                if (IsEmailed_CACHED == false)
                {
                    // Uses the same false fallback as RoundItemTax, with one "IsEmailed" key for
                    // both kinds.
                    _IsEmailed = false;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _IsEmailed = AmalgamatorItem.GetValue<bool>("IsEmailed");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _IsEmailed = AmalgamatorItem.GetValue<bool>("IsEmailed");
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        /// <summary>
        /// IsPrinted.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "IsPrinted" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "IsPrinted" })]
        [GarroraReportOptions(true, false, "Printed")]
        [XGroupable]
        public bool IsPrinted
        {
            get
            {
                if (IsPrinted_CACHED == false)
                {
                    // Uses the same false fallback as RoundItemTax, with one "IsPrinted" key for
                    // both kinds.
                    _IsPrinted = false;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _IsPrinted = AmalgamatorItem.GetValue<bool>("IsPrinted");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _IsPrinted = AmalgamatorItem.GetValue<bool>("IsPrinted");
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        /// <summary>
        /// Supplier Accounts Dept.
        /// </summary>
        [GarroraReportOptions(true, true, "Supplier Accounts Dept")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "SupplierAccountsDept" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "SupplierAccountsDept" })]
        public int? SupplierAccountsDept
        {
            get
            {
                if (SupplierAccountsDept_CACHED == false)
                {
                    // null for Unknown. Known rows read an int?, so they may be null as well.
                    _SupplierAccountsDept = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _SupplierAccountsDept = AmalgamatorItem.GetValue<int?>("SupplierAccountsDept");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _SupplierAccountsDept = AmalgamatorItem.GetValue<int?>("SupplierAccountsDept");
                    }
                    SupplierAccountsDept_CACHED = true;
                }
                return _SupplierAccountsDept;
            }
        }

        /// <summary>
        /// Supplier Account Code.
        /// </summary>
        [GarroraReportOptions(true, true, "Supplier Account Code")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "SupplierAccountCode" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "SupplierAccountCode" })]
        public string SupplierAccountCode
        {
            get
            {
                if (SupplierAccountCode_CACHED == false)
                {
                    // "" for Unknown; both kinds share the "SupplierAccountCode" key.
                    _SupplierAccountCode = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _SupplierAccountCode = AmalgamatorItem.GetValue<string>("SupplierAccountCode");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _SupplierAccountCode = AmalgamatorItem.GetValue<string>("SupplierAccountCode");
                    }
                    SupplierAccountCode_CACHED = true;
                }
                return _SupplierAccountCode;
            }
        }

        /// <summary>
        /// Supplier Nominal Code.
        /// </summary>
        [GarroraReportOptions(true, true, "Supplier Nominal Code")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "SupplierNominalCode" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "SupplierNominalCode" })]
        public string SupplierNominalCode
        {
            get
            {
                if (SupplierNominalCode_CACHED == false)
                {
                    // "" for Unknown; both kinds share the "SupplierNominalCode" key.
                    _SupplierNominalCode = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _SupplierNominalCode = AmalgamatorItem.GetValue<string>("SupplierNominalCode");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _SupplierNominalCode = AmalgamatorItem.GetValue<string>("SupplierNominalCode");
                    }
                    SupplierNominalCode_CACHED = true;
                }
                return _SupplierNominalCode;
            }
        }

        /// <summary>
        /// Supplier.
        /// </summary>
        [GarroraReportOptions(true, true, "Supplier")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "SupplierName" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "SupplierName" })]
        [XGroupable]
        public string SupplierName
        {
            get
            {
                if (SupplierName_CACHED == false)
                {
                    // Unlike most string getters here, no fallback is assigned before branching.
                    // An Unknown row therefore returns the field's current value, which is null on
                    // a new instance, rather than "".
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _SupplierName = AmalgamatorItem.GetValue<string>("SupplierName");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _SupplierName = AmalgamatorItem.GetValue<string>("SupplierName");
                    }
                    SupplierName_CACHED = true;
                }
                return _SupplierName;
            }
        }

        /// <summary>
        /// Supplier Address.
        /// </summary>
        [GarroraReportOptions(true, false, "Supplier Address")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "SupplierAddress" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "SupplierAddress" })]
        public string SupplierAddress
        {
            get
            {
                if (SupplierAddress_CACHED == false)
                {
                    // As with SupplierName, no fallback is assigned, so Unknown rows return null
                    // rather than an empty string.
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _SupplierAddress = AmalgamatorItem.GetValue<string>("SupplierAddress");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _SupplierAddress = AmalgamatorItem.GetValue<string>("SupplierAddress");
                    }
                    SupplierAddress_CACHED = true;
                }
                return _SupplierAddress;
            }
        }

        /// <summary>
        /// Accounts Description.
        /// </summary>
        [GarroraReportOptions(true, false, "Accounts Description")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "AccountsDescription" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "AccountsDescription" })]
        public string AccountsDescription
        {
            get
            {
                if (AccountsDescription_CACHED == false)
                {
                    // As with SupplierName, no fallback is assigned, so Unknown rows return null
                    // rather than an empty string.
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _AccountsDescription = AmalgamatorItem.GetValue<string>("AccountsDescription");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _AccountsDescription = AmalgamatorItem.GetValue<string>("AccountsDescription");
                    }
                    AccountsDescription_CACHED = true;
                }
                return _AccountsDescription;
            }
        }

        /// <summary>
        /// Posted Accounts.
        /// </summary>
        [GarroraReportOptions(true, true)]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "PostedAccounts" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "PostedAccounts" })]
        [XGroupable]
        public bool PostedAccounts
        {
            get
            {
                if (PostedAccounts_CACHED == false)
                {
                    // false for Unknown; both kinds read the "PostedAccounts" key.
                    _PostedAccounts = false;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _PostedAccounts = AmalgamatorItem.GetValue<bool>("PostedAccounts");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _PostedAccounts = AmalgamatorItem.GetValue<bool>("PostedAccounts");
                    }
                    PostedAccounts_CACHED = true;
                }
                return _PostedAccounts;
            }
        }

        /// <summary>
        /// Posted Accounts Date.
        /// </summary>
        [GarroraReportOptions(true, true, "Posted Date")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "PostedAccountsDate" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "PostedAccountsDate" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        public DateTime? PostedAccountsDate
        {
            get
            {
                if (PostedAccountsDate_CACHED == false)
                {
                    // null for Unknown, and also for a known row whose source date is null. The
                    // aggregate attribute offers MIN and MAX over this value.
                    _PostedAccountsDate = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _PostedAccountsDate = AmalgamatorItem.GetValue<DateTime?>("PostedAccountsDate");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _PostedAccountsDate = AmalgamatorItem.GetValue<DateTime?>("PostedAccountsDate");
                    }
                    PostedAccountsDate_CACHED = true;
                }
                return _PostedAccountsDate;
            }
        }

        /// <summary>
        /// Reference.
        /// </summary>
        [GarroraReportOptions(true, true, "Invoice/Credit Ref")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "InvoiceRef" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CreditRef" })]
        [XGroupable]
        public string Reference
        {
            get
            {
                if (Reference_CACHED == false)
                {
                    // Merges two differently named source keys into one column: invoices give
                    // "InvoiceRef", credits give "CreditRef", and Unknown rows give "".
                    _Reference = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _Reference = AmalgamatorItem.GetValue<string>("InvoiceRef");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _Reference = AmalgamatorItem.GetValue<string>("CreditRef");
                    }
                    Reference_CACHED = true;
                }
                return _Reference;
            }
        }

        /// <summary>
        /// Our Ref.
        /// </summary>
        [GarroraReportOptions(true, true, "Our Ref")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "OurRef" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "OurRef" })]
        [XGroupable]
        public string OurRef
        {
            get
            {
                if (OurRef_CACHED == false)
                {
                    // "" for Unknown; both kinds read the same "OurRef" key.
                    _OurRef = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _OurRef = AmalgamatorItem.GetValue<string>("OurRef");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _OurRef = AmalgamatorItem.GetValue<string>("OurRef");
                    }
                    OurRef_CACHED = true;
                }
                return _OurRef;
            }
        }

        /// <summary>
        /// Due Date.
        /// </summary>
        [GarroraReportOptions(true, false, "Invoice Due Date")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "DueDate" })]
        public DateTime? DueDateFormmated
        {
            get
            {
                if (DueDate_CACHED == false)
                {
                    // Only invoices supply a due date. The sole dependency is on XPurchaseInvoice,
                    // and credits return null just as Unknown rows do.
                    _DueDate = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        // Read as DateTime?, so an invoice with no due date in its source also
                        // yields null.
                        _DueDate = AmalgamatorItem.GetValue<DateTime?>("DueDate");
                    }
                    DueDate_CACHED = true;
                }
                return _DueDate;
            }
        }

        /// <summary>
        /// Date.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "InvoiceDate" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CreditDate" })]
        [GarroraReportOptions(true, true, "Date")]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [XGroupable]
        public DateTime? ItemDate
        {
            get
            {
                if (ItemDate_CACHED == false)
                {
                    // This is the shared Date column: invoices supply "InvoiceDate" and credits
                    // supply "CreditDate". MIN, MAX and grouping across mixed rows therefore
                    // compare each kind's own date on one axis.
                    _ItemDate = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _ItemDate = AmalgamatorItem.GetValue<DateTime?>("InvoiceDate");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _ItemDate = AmalgamatorItem.GetValue<DateTime?>("CreditDate");
                    }
                    ItemDate_CACHED = true;
                }
                return _ItemDate;
            }
        }

        /// <summary>
        /// Title.
        /// </summary>
        [GarroraReportOptions(true, true, "Title")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "Title" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "Title" })]
        [XGroupable]
        public string Title
        {
            get
            {
                if (Title_CACHED == false)
                {
                    // "" for Unknown; both kinds read the same "Title" key.
                    _Title = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _Title = AmalgamatorItem.GetValue<string>("Title");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _Title = AmalgamatorItem.GetValue<string>("Title");
                    }
                    Title_CACHED = true;
                }
                return _Title;
            }
        }

        /// <summary>
        /// Supplier Classification Container.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Supplier")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "CompanyClassificationContainer" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CompanyClassificationContainer" })]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                if (CompanyClassificationContainer_CACHED == false)
                {
                    // Both kinds read "CompanyClassificationContainer"; Unknown rows get null.
                    _CompanyClassificationContainer = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _CompanyClassificationContainer = AmalgamatorItem.GetValue<TClassificationContainer>("CompanyClassificationContainer");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _CompanyClassificationContainer = AmalgamatorItem.GetValue<TClassificationContainer>("CompanyClassificationContainer");
                    }
                    CompanyClassificationContainer_CACHED = true;
                }
                return _CompanyClassificationContainer;
            }
        }

        /// <summary>
        /// Invoice Classification Container.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.PurchaseInvoice, "Invoice")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "ClassificationContainer" })]
        public TClassificationContainer InvoiceClassificationContainer
        {
            get
            {
                if (InvoiceClassificationContainer_CACHED == false)
                {
                    _InvoiceClassificationContainer = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        // Reads the general "ClassificationContainer" key, but only on invoice
                        // rows. Together with the credit getter below, each known row fills
                        // exactly one of the two containers, and an Unknown row fills neither.
                        _InvoiceClassificationContainer = AmalgamatorItem.GetValue<TClassificationContainer>("ClassificationContainer");
                    }
                    InvoiceClassificationContainer_CACHED = true;
                }
                return _InvoiceClassificationContainer;
            }
        }

        /// <summary>
        /// Credit Classification Container.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.PurchaseCredit, "Credit")]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "ClassificationContainer" })]
        public TClassificationContainer CreditClassificationContainer
        {
            get
            {
                if (CreditClassificationContainer_CACHED == false)
                {
                    _CreditClassificationContainer = null;
                    if (RowType == eRowType.PurchaseCredit)
                    {
                        // Uses the same source key as the invoice container, but reads it here
                        // only when the row is a credit.
                        _CreditClassificationContainer = AmalgamatorItem.GetValue<TClassificationContainer>("ClassificationContainer");
                    }
                    CreditClassificationContainer_CACHED = true;
                }
                return _CreditClassificationContainer;
            }
        }

        /// <summary>
        /// Created By.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "CreatedByUserText" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CreatedByUserText" })]
        [XGroupable]
        public string CreatedByUser
        {
            get
            {
                if (CreatedByUser_CACHED == false)
                {
                    // As with SupplierName, no fallback is assigned, so Unknown rows return null
                    // rather than an empty string.
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _CreatedByUser = AmalgamatorItem.GetValue<string>("CreatedByUserText");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _CreatedByUser = AmalgamatorItem.GetValue<string>("CreatedByUserText");
                    }
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }

        /// <summary>
        /// Category.
        /// </summary>
        [GarroraReportOptions(true, false, "Category")]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "CategoryString" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CategoryString" })]
        [XGroupable]
        public string Category
        {
            get
            {
                if (Category_CACHED == false)
                {
                    // "" for Unknown; both kinds read "CategoryString".
                    _Category = "";
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _Category = AmalgamatorItem.GetValue<string>("CategoryString");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _Category = AmalgamatorItem.GetValue<string>("CategoryString");
                    }
                    Category_CACHED = true;
                }
                return _Category;
            }
        }

        /// <summary>
        /// Address.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "AddressString" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "AddressString" })]
        [GarroraReportOptions(true, true, "Address")]
        [XGroupable]
        public string Address
        {
            get
            {
                if (Address_CACHED == false)
                {
                    // As with SupplierName, no fallback is assigned, so Unknown rows return null.
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _Address = AmalgamatorItem.GetValue<string>("AddressString");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _Address = AmalgamatorItem.GetValue<string>("AddressString");
                    }
                    Address_CACHED = true;
                }
                return _Address;
            }
        }

        /// <summary>
        /// Delivery Address.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "DeliveryAddressString" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "DeliveryAddressString" })]
        [GarroraReportOptions(true, true, "Delivery Address")]
        [XGroupable]
        public string DeliveryAddress
        {
            get
            {
                if (DeliveryAddress_CACHED == false)
                {
                    // As with SupplierName, no fallback is assigned, so Unknown rows return null.
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _DeliveryAddress = AmalgamatorItem.GetValue<string>("DeliveryAddressString");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        _DeliveryAddress = AmalgamatorItem.GetValue<string>("DeliveryAddressString");
                    }
                    DeliveryAddress_CACHED = true;
                }
                return _DeliveryAddress;
            }
        }

        /// <summary>
        /// Total Nett.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Nett", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "TotalNettNativeCurrency" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "TotalNettNativeCurrency" })]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalNettNativeCurrency
        {
            get
            {
                if (TotalNettNativeCurrency_CACHED == false)
                {
                    // 0 for Unknown rows, so they add nothing to a sum of this column.
                    _TotalNettNativeCurrency = 0;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _TotalNettNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalNettNativeCurrency");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        // Credits are negated, so the column carries signed amounts. An invoice
                        // with a source total of 500.00 reports 500.00, and a credit with a source
                        // total of 120.00 reports -120.00. A Sum over both rows then gives 380.00.
                        _TotalNettNativeCurrency = -AmalgamatorItem.GetValue<decimal>("TotalNettNativeCurrency");
                    }
                    TotalNettNativeCurrency_CACHED = true;
                }
                return _TotalNettNativeCurrency;
            }
        }

        /// <summary>
        /// Total Tax.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "TotalTaxNativeCurrency" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "TotalTaxNativeCurrency" })]
        [GarroraReportOptions(true, true, "Total Tax", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalTaxNativeCurrency
        {
            get
            {
                if (TotalTaxNativeCurrency_CACHED == false)
                {
                    _TotalTaxNativeCurrency = 0;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _TotalTaxNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalTaxNativeCurrency");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        // Tax follows the same sign rule: a credit with source tax 24.00 reports
                        // -24.00, so summed tax over mixed rows nets credits against invoices.
                        _TotalTaxNativeCurrency = -AmalgamatorItem.GetValue<decimal>("TotalTaxNativeCurrency");
                    }
                    TotalTaxNativeCurrency_CACHED = true;
                }
                return _TotalTaxNativeCurrency;
            }
        }

        /// <summary>
        /// Total Gross.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "TotalGrossNativeCurrency" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "TotalGrossNativeCurrency" })]
        [GarroraReportOptions(true, true, "Total Gross", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalGrossNativeCurrency
        {
            get
            {
                if (TotalGrossNativeCurrency_CACHED == false)
                {
                    _TotalGrossNativeCurrency = 0;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _TotalGrossNativeCurrency = AmalgamatorItem.GetValue<decimal>("TotalGrossNativeCurrency");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        // Gross is also negated for credits. Each total is read from its own key
                        // and not recomputed from the others, so a credit shows gross -144.00
                        // beside nett -120.00 and tax -24.00 only if its source gross is 144.00.
                        _TotalGrossNativeCurrency = -AmalgamatorItem.GetValue<decimal>("TotalGrossNativeCurrency");
                    }
                    TotalGrossNativeCurrency_CACHED = true;
                }
                return _TotalGrossNativeCurrency;
            }
        }

        /// <summary>
        /// Carriage.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "CarriageNativeCurrency" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CarriageNativeCurrency" })]
        [GarroraReportOptions(true, false, "Carriage", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal? CarriageNativeCurrency
        {
            get
            {
                if (CarriageNativeCurrency_CACHED == false)
                {
                    // The source value is read as a plain decimal and widened to decimal?, so only
                    // Unknown rows report null.
                    _CarriageNativeCurrency = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _CarriageNativeCurrency = AmalgamatorItem.GetValue<decimal>("CarriageNativeCurrency");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        // Unlike the three totals, the credit branch keeps the source sign. A
                        // credit with carriage of 10.00 reports 10.00, and a Sum over mixed rows
                        // adds it rather than subtracting it.
                        _CarriageNativeCurrency = AmalgamatorItem.GetValue<decimal>("CarriageNativeCurrency");
                    }
                    CarriageNativeCurrency_CACHED = true;
                }
                return _CarriageNativeCurrency;
            }
        }

        /// <summary>
        /// Carriage Tax.
        /// </summary>
        [XAmalgamationDependency(typeof(XPurchaseInvoice), new String[] { "CarriageTaxNativeCurrency" })]
        [XAmalgamationDependency(typeof(XPurchaseCredit), new String[] { "CarriageTaxNativeCurrency" })]
        [GarroraReportOptions(true, false, "Carriage Tax", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal? CarriageTaxNativeCurrency
        {
            get
            {
                if (CarriageTaxNativeCurrency_CACHED == false)
                {
                    // null for Unknown only; known rows widen a decimal read from the source.
                    _CarriageTaxNativeCurrency = null;
                    if (RowType == eRowType.PurchaseInvoice)
                    {
                        _CarriageTaxNativeCurrency = AmalgamatorItem.GetValue<decimal>("CarriageTaxNativeCurrency");
                    }
                    else if (RowType == eRowType.PurchaseCredit)
                    {
                        // Like carriage, the credit's carriage tax keeps its source sign. A source
                        // value of 2.00 reports 2.00, where the totals above would report it
                        // negated.
                        _CarriageTaxNativeCurrency = AmalgamatorItem.GetValue<decimal>("CarriageTaxNativeCurrency");
                    }
                    CarriageTaxNativeCurrency_CACHED = true;
                }
                return _CarriageTaxNativeCurrency;
            }
        }
    }
}
