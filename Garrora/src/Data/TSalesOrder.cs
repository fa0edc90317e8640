using System;
using System.Collections;
using System.Collections.Generic;
using Core.Exceptions;
using Garrora.Accounting;
using System.ComponentModel;
using System.Windows.Forms;
using Core;
using System.Linq;
using System.Runtime.Serialization;
using static System.Reflection.MethodBase;
using Garrora.Utilities;
using System.Drawing;
using Garrora.Stock;
using Garrora.Attributes;
using static Garrora.Stock.Items;
using Garrora.Interfaces;
using Garrora.SpellChecker;
using Garrora.Printing;

namespace Garrora.Data
{
    /// <summary>
    /// Sales order business object. Its lazily loaded members each pair a backing field with a
    /// *_CACHED flag; clearing the flag forces the next read to reload from the database or the
    /// linker.
    /// </summary>
    public class TSalesOrder : TBase, IHasItemsWithStockAllocation, IIsLinkable, IHasMaterialItems, IHasCurrency, IHasNotes, IHasCompany, IHasUserDeliveryAddress, IHasInvoices, IHasPurchaseOrders,
        IHasJobSheets, IHasQuotes, IObjectLinkDescription, IHasProjects, IHasDocuments, IIsGenericSearchable, IHasClassifications, IHasGroupedItems, IPrintable, IHasCalls, IHasItems,
        IHasItemNumber, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IHasTemplates
    {
        //Baseclass
        protected override string GetObjectFriendlyName { get { return TSalesOrder.FriendlyName; } }

        /// <summary>
        /// Read once from the shared object metadata when the type is first used. Links, child
        /// records and most queries in this class take the order table name from here, although a
        /// few SQL strings name the SalesOrder table directly.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSalesOrder)].DatabaseTable;
        /// <summary>
        /// Comes from the same metadata entry. GetObjectFriendlyName hands it to the base class.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TSalesOrder)].FriendlyName;

        //Fields
        private int _CompanyID;
        /// <summary>
        /// ID of the stored invoice address. SOAddress ignores it while v3InvoiceAddress holds
        /// text, and UpdateSpecific leaves the column unwritten in that case.
        /// </summary>
        private int _SOInvoiceAddressID;
        /// <summary>
        /// Stored delivery address ID. The DeliveryAddress setter records -1 here for a null
        /// address, and UpdateSpecific does not write the column while v3DeliveryAddress holds
        /// text.
        /// </summary>
        private int _DeliveryAddressID;
        /// <summary>
        /// Zero until the first save of a non-template order. UpdateSpecific then fills it from
        /// GetNexTSalesOrderNumber, and it takes a new number again when a draft save hits a key
        /// violation.
        /// </summary>
        private int _SONumber;
        private DateTime _SODate;
        /// <summary>
        /// Nullable, unlike SODate. SetDefaultValues sets it to today, and CreateInvoice copies it
        /// onto the new invoice.
        /// </summary>
        private DateTime? _DespatchDate;
        private string _OurRef;
        private string _CustomerRef;
        private int _CurrencyID;
        /// <summary>
        /// The rate and its date change together. The ExchangeRate setter stamps today's date,
        /// while the Currency setter copies both values from the chosen currency and bypasses that
        /// setter.
        /// </summary>
        private DateTime _ExchangeRateDate;
        private decimal _ExchangeRate;
        /// <summary>
        /// Carriage in the order's own currency. It is added into TotalNettCalculated and is the
        /// base for both carriage tax amounts.
        /// </summary>
        private decimal _Carriage;
        /// <summary>
        /// Chooses whether TotalTaxCalculated adds the rounded or the unrounded tax amounts of the
        /// carriage and the items before its single final rounding.
        /// </summary>
        private bool _RoundItemTax;
        private int _CarriageTaxCodeID;
        private decimal _CarriageTaxRate;
        /// <summary>
        /// Both carriage tax amounts are written by RecalcCarriageTax: the unrounded amount at 6
        /// decimal places, and this one rounded from it to 2.
        /// </summary>
        private decimal _CarriageTaxAmount;
        private decimal _CarriageTaxAmountNotRounded;
        /// <summary>
        /// Put in front of the number by FullSONumber, and therefore also by Title, SearchRef and
        /// the PartRef of created carriage and single-item lines.
        /// </summary>
        private string _Prefix;
        /// <summary>
        /// Copied from the company by SetDefaultValues. CreateInvoice copies it onto the invoice
        /// after the company's own terms, so the order's value is the one that stays.
        /// </summary>
        private int _Terms;
        private bool _NettMonthly;
        /// <summary>
        /// A value of zero or less means no category. CategoryClassification then returns null
        /// without making a query.
        /// </summary>
        private int _CategoryClassificationID;
        private bool _OrderCancelled;
        private bool _Commissioned;
        /// <summary>
        /// Saved in the CarriageNominalCode2 column. SetDefaultValues fills it according to the
        /// configured accounts provider.
        /// </summary>
        private string _CarriageNominalCode;
        /// <summary>
        /// This field and the next are filled by SetDefaultValues only when accounts integration is
        /// on for the provider they belong to. CreateInvoice copies them onto the invoice only when
        /// carriage is merged.
        /// </summary>
        private string _Sage200CarriageCostCentre;
        private string _Sage200CarriageDept;
        /// <summary>
        /// Written only by AddAsTemplate and LoadDataSpecific, because the public setter ignores
        /// writes. A template skips stock processing, dispatch quantities and number assignment
        /// when it is saved.
        /// </summary>
        private bool _IsTemplate;
        private string _TemplateDescription;
        /// <summary>
        /// Created by AddAsTemplate. UpdateSpecific writes it only for templates and writes an
        /// empty string for every other order.
        /// </summary>
        private string _TemplateGUID;
        /// <summary>
        /// When the matching grouping setting is on, this is copied onto jobs and invoices that are
        /// created with lines added separately.
        /// </summary>
        private bool _GroupedView;
        /// <summary>
        /// Free text with one address line per newline. While the text is not empty it takes
        /// precedence over the matching address ID, and v3InvoiceAddressObject or
        /// v3DeliveryAddressObject parses it into an address.
        /// </summary>
        private string _v3InvoiceAddress;
        private string _v3DeliveryAddress;
        /// <summary>
        /// ID of the staff contact responsible for the order. GetList(start, end, contactID)
        /// filters by this column.
        /// </summary>
        private int _ResponsibleContactID;

        //Collections
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        /// <summary>
        /// Caches flagged this way are reset by the base class when it clears cached state.
        /// </summary>
        [GarroraCacheFlag()]
        public bool Documents_No_Data_CACHED = false;

        /// <summary>
        /// Stays null when the ID is zero or the contact cannot be found. The cache flag is set in
        /// either case, so the lookup is not repeated.
        /// </summary>
        private TContact _responsibleContact;
        [GarroraCacheFlag()]
        public bool ResponsibleContact_CACHED = false;

        /// <summary>
        /// Public backing list of groups. UpdateSpecific saves groups only when this list has been
        /// loaded, so a save does not query groups that were never read.
        /// </summary>
        public List<TItemGroup> _ItemGroups_IncludingDeleted;
        [GarroraCacheFlag()]
        public bool ItemGroups_IncludingDeleted_CACHED = false;

        [GarroraCacheFlag()]
        public bool ItemsGroups_IncludingNONE_CACHED = false;
        private TItemGroup _NoneGroup;
        private List<TItemGroup> _ItemsGroups_IncludingNONE;

        /// <summary>
        /// Filled on first read of ClassificationContainer. UpdateSpecific saves classification
        /// links only when it is not null.
        /// </summary>
        private TClassificationContainer _ClassificationContainer;
        [GarroraCacheFlag()]
        public bool ClassificationContainer_CACHED = false;

        /// <summary>
        /// Both flags are read when the order is saved. The first is passed to the stock processor,
        /// and the second makes UpdateSpecific fill dispatched quantities.
        /// </summary>
        private bool _AutoAllocateStock;
        private bool _AutoDespatch;

        private TClassification _CategoryClassification;
        [GarroraCacheFlag()]
        public bool CategoryClassification_CACHED = false;

        /// <summary>
        /// Documents with their data. UpdateSpecific saves this list only if it has been loaded,
        /// and it handles _DocumentsNoDataIncludingDeleted as a separate list.
        /// </summary>
        private List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag()]
        public bool Documents_CACHED = false;

        /// <summary>
        /// _TotalNettStored and _TotalTaxStored hold the totals read from the row at load time.
        /// _TotalNettCalculated is only written as a side effect of the TotalNettCalculated getter.
        /// </summary>
        private decimal _TotalNettCalculated = 0;
        private decimal _TotalNettStored = 0;
        private decimal _TotalTaxStored = 0;

        /// <summary>
        /// Holds only TPurchaseOrder objects, because the loader checks the type of each linked
        /// object.
        /// </summary>
        private List<TPurchaseOrder> _PurchaseOrders;
        [GarroraCacheFlag()]
        public bool PurchaseOrders_CACHED = false;

        private List<TJob> _Jobs;
        [GarroraCacheFlag()]
        public bool Jobs_CACHED = false;

        private TCompany _Company;
        [GarroraCacheFlag()]
        public bool Company_CACHED = false;

        /// <summary>
        /// This flag is private and has no GarroraCacheFlag attribute, and no code here clears it,
        /// so DaysFromQuoteToInvoice is worked out once for each object.
        /// </summary>
        private int? _DaysFromQuoteToInvoice;
        private bool DaysFromQuoteToInvoice_CACHED = false;

        private List<TQuote> _Quotes;
        [GarroraCacheFlag()]
        public bool Quotes_CACHED = false;

        /// <summary>
        /// Guards the invs list that LinkedInvoices fills. Invoiced and InvoiceTotalGross both read
        /// through it.
        /// </summary>
        [GarroraCacheFlag()]
        public bool Linked_Invoices_CACHED = false;

        /// <summary>
        /// LinkedInvoices fills this list. It excludes archived or deleted invoices, unlike
        /// Invoices, which keeps every linked invoice.
        /// </summary>
        private List<TInvoice> invs = new List<TInvoice>();

        /// <summary>
        /// GetListSQLEx can preset this, together with its flag, through SetInvoiced, so orders
        /// loaded that way do not need a linker query to answer Invoiced.
        /// </summary>
        private bool _Invoiced = false;
        [GarroraCacheFlag()]
        public bool Invoiced_CACHED = false;

        /// <summary>
        /// Gross total of the linked invoices in the default currency. GetListSQLEx can preset it
        /// from joined invoice rows.
        /// </summary>
        private decimal _InvoiceTotalGross = 0;
        [GarroraCacheFlag()]
        public bool InvoiceTotalgross_CACHED = false;

        string _PreloadedCurrencySymbol;

        /// <summary>
        /// Every linked invoice, including archived or deleted ones. UnpaidInvoices, InvoicedDate
        /// and the invoice value totals read this list.
        /// </summary>
        private List<TInvoice> _Invoices;
        [GarroraCacheFlag()]
        public bool Invoices_CACHED = false;

        private TAddress _v3InvoiceAddressObject;
        [GarroraCacheFlag()]
        public bool v3InvoiceAddressObject_CACHED = false;

        /// <summary>
        /// The stored invoice address, loaded by ID. SOAddress returns it only while
        /// v3InvoiceAddress is empty.
        /// </summary>
        private TAddress _SOAddress;
        [GarroraCacheFlag()]
        public bool SOAddress_CACHED = false;

        private TAddress _v3DeliveryAddressObject;
        [GarroraCacheFlag()]
        public bool v3DeliveryAddressObject_CACHED = false;

        private TAddress _DeliveryAddress;
        [GarroraCacheFlag()]
        public bool DeliveryAddress_CACHED = false;

        /// <summary>
        /// Includes items deleted in memory, so that UpdateSpecific can delete the saved ones.
        /// GetNextItemOrder and GetNextItemOrderAboveItem read this field directly and assume it
        /// has already been loaded.
        /// </summary>
        private List<TSalesOrderItem> _Items_IncludingDeleted;
        [GarroraCacheFlag()]
        public bool Items_IncludingDeleted_CACHED = false;

        /// <summary>
        /// This is a snapshot of stock-controlling item allocations taken when the order enters
        /// Edit state. UpdateSpecific passes it to StockDifferenceProcessor so that only changes
        /// since then are allocated or released.
        /// </summary>
        private List<Garrora.Stock.StockDifferenceProcessor.DifferenceContainer> _productAllocations;
        private List<TProject> _Projects;
        [GarroraCacheFlag()]
        public bool Projects_CACHED = false;

        [GarroraCacheFlag()]
        public bool Calls_CACHED = false;
        private List<TCall> _Calls;

        /// <summary>
        /// Whether the order's lines are shown under their groups. SetDefaultValues takes it from
        /// the grouping settings.
        /// </summary>
        public bool GroupedView
        {
            get { return _GroupedView; }
            set
            {
                // propertyChangeChecks decides whether the change goes ahead; only then is the
                // field written and afterPropertyChanged called. Inside a setter,
                // GetCurrentMethod().Name gives the accessor name, for example set_GroupedView,
                // and that is the name afterPropertyChanged receives.
                if (propertyChangeChecks(this, _GroupedView, value,"GroupedView")) { _GroupedView = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// The DatabaseFieldName attribute gives the column this property maps to, which here has
        /// the same name.
        /// </summary>
        [DatabaseFieldName("Sage200CarriageCostCentre")]
        public string Sage200CarriageCostCentre
        {
            get { return _Sage200CarriageCostCentre; }
            set
            {
                // This overload passes the property name as a string, as the
                // CategoryClassificationID setter does with its method name.
                if (propertyChangeChecks(this, _Sage200CarriageCostCentre, value, "Sage200CarriageCostCentre")) { _Sage200CarriageCostCentre = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [DatabaseFieldName("Sage200CarriageDept")]
        public string Sage200CarriageDept
        {
            get { return _Sage200CarriageDept; }
            set
            {
                if (propertyChangeChecks(this, _Sage200CarriageDept, value, "Sage200CarriageDept")) { _Sage200CarriageDept = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        public string v3InvoiceAddress
        {
            get { return _v3InvoiceAddress; }
            set
            {
                // Clearing the parsed-object flag makes the next read of v3InvoiceAddressObject
                // parse the new text. SOAddress's own flag is left set, because SOAddress checks
                // the text again on every read.
                if (propertyChangeChecks(this, _v3InvoiceAddress, value)) { _v3InvoiceAddress = value; v3InvoiceAddressObject_CACHED = false; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        public string v3DeliveryAddress
        {
            get { return _v3DeliveryAddress; }
            set
            {
                // Works like the invoice text: the parsed delivery object is rebuilt on its next
                // read, and DeliveryAddress chooses between text and ID each time it is read.
                if (propertyChangeChecks(this, _v3DeliveryAddress, value)) { _v3DeliveryAddress = value; v3DeliveryAddressObject_CACHED = false; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// The attributes let the contact be picked from the staff drop-down and shown by its
        /// DisplayName instead of the raw ID.
        /// </summary>
        [PCNProperty(typeof(int), "Responsible Contact", "ResponsibleContactID", DropDownSpec = "STAFF_MEMBERS_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TContact), ValueLookUpPropertyName = "DisplayName")]
        public int ResponsibleContactID
        {
            get { return _ResponsibleContactID; }
            set
            {
                if (propertyChangeChecks(this, _ResponsibleContactID, value)) { _ResponsibleContactID = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        #region Collections
        public List<TDocument> DocumentsNoData
        {
            get
            {
                // Leaves out documents deleted in memory and documents already archived or deleted
                // in the database. A new list is built on each read, so adding to the returned
                // list adds nothing to the order.
                return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted);
            }
        }

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (Documents_No_Data_CACHED)
                {
                    return _DocumentsNoDataIncludingDeleted;
                }

                // Loaded with false as the last argument, unlike DocumentsIncludingDeleted.
                // UpdateSpecific saves changed entries from this list separately.
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            set
            {
                // Replaces the list but leaves Documents_No_Data_CACHED alone. If the flag is
                // still false, the next read discards this value and loads again.
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        public string CloudStorageFolderPath
        {
            get
            {
                // For example, order number 105 with ID 42 gives SalesOrder\SalesOrder 105 (42)\
                // with backslash separators and a trailing backslash.
                return $"SalesOrder\\SalesOrder {SONumber} ({ID})\\";
            }
        }

        #region ItemGroups

        /// <summary>
        /// Renumbers saved groups 1, 2, 3... in their current order. Groups with ID &lt;= 0 are not
        /// yet saved and keep their order. For example, orders 2.5, 1 and 7 become 2, 1 and 3.
        /// </summary>
        private void NormaliseGroupOrder()
        {
            List<TItemGroup> items = ItemGroups_IncludingDeleted.FindAll(o => !o.InMemoryDeleted && o.ID > 0);
            // List.Sort is not stable, so groups with equal Order values may end up in either
            // order before they are renumbered.
            items.Sort((a, b) => a.Order.CompareTo(b.Order));

            // Numbering starts at 1 on every call, so calling this twice in a row gives the same
            // numbers.
            decimal newOrder = 1;
            foreach (TItemGroup i in items)
            {
                i.Order = newOrder;
                newOrder++;
            }
        }

        public TItemGroup AddItemGroup()
        {
            // The parameterless form always normalises the group order straight after adding.
            return AddItemGroup(true);
        }
        /// <summary>
        /// Pass false when adding several groups in a row, so the caller can set Order itself
        /// before normalising.
        /// </summary>
        public TItemGroup AddItemGroup(bool normaliseGroupOrder)
        {
            TItemGroup newGroup = new TItemGroup();
            // Add() is called before any field is set so the group is in add state first; the
            // fields set afterwards then count as changes to save.
            newGroup.Add();
            newGroup.ParentObject = this;
            newGroup.Qty = 1;
            // A new order has no saved ID yet. UpdateSpecific later points ForeignID and
            // ForeignTable at the order's saved ID before it saves the group.
            newGroup.ForeignID = ID;
            newGroup.ForeignTable = DatabaseTableName;
            // Reading ItemGroups_IncludingDeleted loads the existing groups first, so the new
            // group is appended after them rather than into an empty list.
            ItemGroups_IncludingDeleted.Add(newGroup);
            // NormaliseGroupOrder skips groups that have not been saved, so the new group itself
            // is not renumbered here.
            if(normaliseGroupOrder)
                NormaliseGroupOrder();
            return newGroup;
        }

        /// <summary>
        /// Ungroups every item in g. When the setting is on, the group quantity is folded into each
        /// item so the total stays the same. For example, qty 3 in a group of qty 2 becomes qty 6.
        /// </summary>
        public void ClearGroup(TItemGroup g)
        {
            // Only live items are checked, so items deleted in memory keep their GroupID. The
            // group object itself is not removed by this method.
            foreach (TSalesOrderItem i in Items)
            {
                if (i.GroupID == g.ID)
                {
                    //Restore Qty's
                    i.GroupID = 0;
                    if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                    {
                        i.Quantity = i.Quantity * g.Qty;
                    }
                }
            }
        }

        [GarroraReportOptions(true, false, "Responsible Contact")]
        public string ResponsibleContactName
        {
            get
            {
                // Returns an empty string when no contact is set or the contact cannot be found.
                return ResponsibleContact?.DisplayName ?? "";
            }
        }
        [ActionRecipient("Responsible Contact", IsStaff = true)]
        [ObjectTree("Responsible Contact")]
        public TContact ResponsibleContact
        {
            get
            {
                // A contact that no longer exists is cached as null, so later reads do not repeat
                // the lookup.
                if (ResponsibleContact_CACHED == false)
                {
                    _responsibleContact = null;
                    try
                    {
                        // Only a positive ID leads to a read. Zero or a negative ID leaves the
                        // contact null without a query.
                        if (ResponsibleContactID > 0)
                        {
                            _responsibleContact = new TContact(ResponsibleContactID, eReadOptions.Any_USE_WITH_CARE);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                        _responsibleContact = null;
                    }
                    ResponsibleContact_CACHED = true;
                }
                return _responsibleContact;
            }
            set
            {
                //Too Complex - do nothing 
            }
        }
        #endregion

        #region ItemsGroups
        public List<TItemGroup> ItemGroups
        {
            get
            {
                // A sorted copy of the live groups. Reordering the returned list has no effect on
                // the order, but changes made to the group objects in it do.
                List<TItemGroup> g = new List<TItemGroup>(ItemGroups_IncludingDeleted.FindAll(o => !o.InMemoryDeleted));
                g.Sort((a, b) => a.Order.CompareTo(b.Order));
                return g;
            }
        }

        public List<TItemGroup> ItemGroups_IncludingDeleted
        {
            get
            {
                if (ItemGroups_IncludingDeleted_CACHED == false)
                {
                    // Groups are loaded by this order's ID and table name, with this order passed
                    // as their parent.
                    _ItemGroups_IncludingDeleted = TItemGroup.GetList(ID, DatabaseTableName, this);
                    ItemGroups_IncludingDeleted_CACHED = true;
                }
                return _ItemGroups_IncludingDeleted;
            }
        }

        public List<TItemGroup> ItemsGroups_IncludingNONE
        {
            get
            {
                // A non-short-circuit | is used here. Both sides are plain reads, so the result
                // matches ||.
                if (_ItemsGroups_IncludingNONE == null | ItemsGroups_IncludingNONE_CACHED == false)
                { _ItemsGroups_IncludingNONE = new List<TItemGroup>(); }

                // Adds any live group that the list does not hold yet, matching by ID, so repeated
                // reads keep the same group instances.
                foreach (TItemGroup ig in ItemGroups)
                {
                    if (_ItemsGroups_IncludingNONE.Find(o => o.ID == ig.ID) == null)
                    {
                        _ItemsGroups_IncludingNONE.Add(ig);
                    }
                }

                // Saved groups (ID above zero) that are no longer live are collected first and
                // removed after the loop, because removing items from a List while enumerating it
                // throws.
                List<TItemGroup> forRemoval = new List<TItemGroup>();
                foreach (TItemGroup ig in _ItemsGroups_IncludingNONE)
                {
                    if (ig.ID > 0)
                    {
                        if (ItemGroups.Find(o => o.ID == ig.ID) == null)
                        {
                            forRemoval.Add(ig);
                        }
                    }
                }

                foreach (TItemGroup ig in forRemoval)
                {
                    _ItemsGroups_IncludingNONE.Remove(ig);
                }

                // _NoneGroup is rebuilt whenever the cache flag was cleared. Its Items then
                // re-evaluate against this order.
                if (_NoneGroup == null | ItemsGroups_IncludingNONE_CACHED == false)
                {
                    _NoneGroup = new TItemGroup();
                    _NoneGroup.ID = 0;
                    _NoneGroup.Description = "<none>";
                    _NoneGroup.ParentObject = this;
                }

                if (_NoneGroup.Items.Count > 0)
                {
                    if (_ItemsGroups_IncludingNONE.Find(o => o.ID == 0) == null)
                    {
                        _ItemsGroups_IncludingNONE.Insert(0, _NoneGroup);
                    }
                }
                else
                {
                    _ItemsGroups_IncludingNONE.RemoveAll(o => o.ID == 0);
                }

                // From here on, later reads update this list in place until a cache reset clears
                // the flag.
                ItemsGroups_IncludingNONE_CACHED = true;
                return _ItemsGroups_IncludingNONE;
            }
        }

        public List<IHasItemGroup> ItemsWithGroup
        {
            get
            {
                // Every live item is exposed through IHasItemGroup, in a new list on each read.
                List<IHasItemGroup> i = new List<IHasItemGroup>();
                foreach (TSalesOrderItem item in Items)
                    i.Add(item);
                return i;
            }
        }
        #endregion

        #region Classifications
        public TClassificationContainer ClassificationContainer
        {
            get
            {
                 Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TSalesOrder.ClassificationContainer");
                if (ClassificationContainer_CACHED)
                {
                    return _ClassificationContainer;
                }
                // The container is built for this order's ID and classification table.
                // UpdateSpecific saves its links only if this getter has been read.
                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.SalesOrder, _ID);

                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
        }

        public eClassificationTableName ClassificationTable
        {
            get { return eClassificationTableName.SalesOrder; }
        }

        public List<eClassificationTableName> ExtraClassificationTables
        {
            // This order has no extra classification tables, and a new empty list is returned on
            // each read.
            get { return new List<eClassificationTableName>{}; }
        }
        #endregion

        public bool AutoAllocateStock
        {
            get { return _AutoAllocateStock; }
            set
            {
                if (propertyChangeChecks(this, _AutoAllocateStock, value)) { _AutoAllocateStock = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        public bool AutoDespatch
        {
            get { return _AutoDespatch; }
            set
            {
                if (propertyChangeChecks(this, _AutoDespatch, value)) { _AutoDespatch = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }
        #endregion

        #region Properties
        /// <summary>
        /// LoadDataSpecific reads this property from the CarriageNominalCode2 column, and
        /// UpdateSpecific writes it to the same column.
        /// </summary>
        [DatabaseFieldName("CarriageNominalCode2")]
        public string CarriageNominalCode
        {
            get { return _CarriageNominalCode; }
            set
            {
                if (propertyChangeChecks(this, _CarriageNominalCode, value)) { _CarriageNominalCode = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }
        
        /// <summary>
        /// Setting this to 0 on a non-template makes UpdateSpecific assign a fresh number on the
        /// next save.
        /// </summary>
        [GarroraObjectNumber()]
        [ObjectTree("Sales Order Number")]
        public int SONumber
        {
            get { return _SONumber; }
            set
            {
                if (propertyChangeChecks(this, _SONumber, value)) { _SONumber = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// DaysFromQuoteToInvoice uses this date, and it ignores dates in or before the year 2000.
        /// </summary>
        [ObjectTree("Sales Order Date", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "SO Date", nameof(SODate), DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraDemoDate()]
        public DateTime SODate
        {
            get { return _SODate; }
            set
            {
                if (propertyChangeChecks(this, _SODate, value)) { _SODate = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [ObjectTree("Dispatch Date", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Dispatch Date", nameof(DespatchDate), DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Dispatch Date")]
        public DateTime? DespatchDate
        {
            get { return _DespatchDate; }
            set
            {
                if (propertyChangeChecks(this, _DespatchDate, value)) { _DespatchDate = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Created jobs and invoices copy OurRef as their job or invoice reference and CustomerRef
        /// as their order reference. Reference and IObjectLinkDescription use OurRef as well.
        /// </summary>
        [DatabaseFieldName("OurRef")]
        [ObjectTree("Our Ref")]
        [GarroraReportOptions(true, false, "Our Ref")]
        [Spellcheck()]
        [PCNProperty(typeof(string), "Our Ref", nameof(OurRef))]
        public string OurRef
        {
            get { return _OurRef; }
            set
            {
                if (propertyChangeChecks(this, _OurRef, value)) { _OurRef = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [DatabaseFieldName("CustomerRef")]
        [ObjectTree("Customer Ref")]
        [GarroraReportOptions(true, false, "Customer Ref")]
        [Spellcheck()]
        [PCNProperty(typeof(string), "Customer Ref", nameof(CustomerRef))]
        public string CustomerRef
        {
            get { return _CustomerRef; }
            set
            {
                if (propertyChangeChecks(this, _CustomerRef, value)) { _CustomerRef = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }


        public DateTime ExchangeRateDate
        {
            get { return _ExchangeRateDate; }
            set
            {
                if (propertyChangeChecks(this, _ExchangeRateDate, value)) { _ExchangeRateDate = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        public bool RoundItemTax
        {
            get { return _RoundItemTax; }
            set
            {
                if (propertyChangeChecks(this, _RoundItemTax, value)) { _RoundItemTax = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [DatabaseFieldName("Prefix")]
        [ObjectTree("Prefix")]
        [GarroraReportOptions(true, false, "Prefix")]
        [PCNProperty(typeof(string), nameof(Prefix), nameof(Prefix))]
        public string Prefix
        {
            get { return _Prefix; }
            set
            {
                if (propertyChangeChecks(this, _Prefix, value)) { _Prefix = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// The number of days of payment terms is not validated here; any int is accepted and
        /// written to the row.
        /// </summary>
        [ObjectTree("Terms")]
        [PCNProperty(typeof(int), "Terms", nameof(Terms))]
        public int Terms
        {
            get { return _Terms; }
            set
            {
                if (propertyChangeChecks(this, _Terms, value)) { _Terms = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [ObjectTree("Nett Monthly")]
        [PCNProperty(typeof(bool), "Nett Monthly", nameof(NettMonthly), DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool NettMonthly
        {
            get { return _NettMonthly; }
            set
            {
                if (propertyChangeChecks(this, _NettMonthly, value)) { _NettMonthly = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [ObjectTree("Order Cancelled")]
        [PCNProperty(typeof(bool), "Order Cancelled", nameof(OrderCancelled), DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool OrderCancelled
        {
            get { return _OrderCancelled; }
            set
            {
                if (propertyChangeChecks(this, _OrderCancelled, value)) { _OrderCancelled = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [ObjectTree("Commissioned")]
        [PCNProperty(typeof(bool), "Commissioned", nameof(Commissioned), DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool Commissioned
        {
            get { return _Commissioned; }
            set
            {
                if (propertyChangeChecks(this, _Commissioned, value)) { _Commissioned = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// The attributes show the category in the sales order category drop-down, labelled with
        /// the classification's Description.
        /// </summary>
        [UserVisible("Sales Order Category", typeof(TClassification), true)]
        [PCNProperty(typeof(int), "Category", nameof(CategoryClassificationID), DropDownSpec = "SO_CATEGORY_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        public int CategoryClassificationID
        {
            get { return _CategoryClassificationID; }
            set
            {
                // This overload passes the property name, unlike the other setters, so privilege
                // and change checks know which field is changing.
                if (propertyChangeChecks(this, _CategoryClassificationID, value, GetCurrentMethod().Name)) { _CategoryClassificationID = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Null when no category is set or the category cannot be found. Otherwise it is the
        /// classification's DisplayColour.
        /// </summary>
        public Color? CategoryColour
        {
            get
            {
                if (CategoryClassification != null)
                {
                    return CategoryClassification.DisplayColour;
                }
                return null;
            }
        }

        [GarroraReportOptions(true, false, "Category")]
        public TClassification CategoryClassification
        {
            get
            {
                // A missing record leaves the category null, and the flag is still set, so the
                // read is not repeated.
                if (CategoryClassification_CACHED == false)
                {
                    _CategoryClassification = null;
                    try
                    {
                        if (this._CategoryClassificationID > 0)
                        {
                            // Archived classifications are read as well, so an order keeps showing
                            // a category that has since been archived.
                            _CategoryClassification = new TClassification(this._CategoryClassificationID, eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    CategoryClassification_CACHED = true;
                }
                return _CategoryClassification;
            }
            // Setting the object marks it as cached but leaves _CategoryClassificationID and the
            // saved column unchanged.
            set
            {
                _CategoryClassification = value;
                CategoryClassification_CACHED = true;
            }
        }

        [ObjectTree("Sales Order No (full)")]
        [GarroraReportOptions(true, true, "SO No (full)")]
        public string FullSONumber
        {
            // For example, prefix "SO-" and number 105 give "SO-105". A null prefix concatenates
            // as empty, giving "105".
            get { return _Prefix + _SONumber.ToString(); }
        }

        /// <summary>
        /// Copies the company's markup onto every item, including items deleted in memory. When
        /// OnlyOverrideNonZeroMarkup is set, a company markup of 0 leaves item markups unchanged.
        /// </summary>
        private void UpdateAllMarkups()
        {
            // Reading Company here loads the new company, because the CompanyID setter has just
            // cleared the company cache before it calls this method.
            if (Company != null)
            {
                if (!Settings.CRM.OnlyOverrideNonZeroMarkup || Company.MarkupDiscount != 0)
                {
                    foreach (TSalesOrderItem item in Items_IncludingDeleted)
                    {
                        item.Markup = Company.MarkupDiscount;
                    }
                }
            }
        }

        #region Documents
        public List<TDocument> Documents
        {
            get
            {
                // Unlike DocumentsNoData, this list keeps archived or deleted documents and leaves
                // out only those deleted in memory.
                return DocumentsIncludingDeleted.FindAll(delegate (TDocument o) { return !o.InMemoryDeleted; });
            }
        }

        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(Documents_CACHED, _ID, "TSalesOrder.DocumentsIncludingDeleted");
                if (Documents_CACHED)
                {
                    return _DocumentsIncludingDeleted;
                }
                // Loaded with this order as the parent. UpdateSpecific adds, updates or deletes
                // entries from this list when the order is saved.
                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            set
            {
                // Replaces the list but leaves Documents_CACHED alone, so while the flag is false
                // the next read loads again and discards this value.
                _DocumentsIncludingDeleted = value;
            }
        }
        #endregion

        /// <summary>
        /// The attributes pick the company with the customer select button and show it by
        /// DisplayName.
        /// </summary>
        [PCNProperty(typeof(int), "Company", nameof(CompanyID), DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        public int CompanyID
        {
            get { return _CompanyID; }
            set
            {
                // Changing company drops the cached company, so Company and UpdateAllMarkups read
                // the new one.
                if (propertyChangeChecks(this, _CompanyID, value)) { _CompanyID = value; _Company = null; Company_CACHED = false; if (Settings.CRM.OverrideExistingMarkups) { UpdateAllMarkups(); } afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "SO Address", nameof(SOInvoiceAddressGrouping), DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int SOInvoiceAddressGrouping
        {
            // The Grouping of whatever SOAddress returns, which can be the parsed free-text
            // address, or 0 when there is none.
            get { return SOAddress?.Grouping ?? 0; }
        }

        public int SOInvoiceAddressID
        {
            get { return _SOInvoiceAddressID; }
            set
            {
                // Choosing a stored address clears the free-text address. Otherwise SOAddress
                // would keep returning the text-based object.
                if (propertyChangeChecks(this, _SOInvoiceAddressID, value)) { _SOInvoiceAddressID = value; _SOAddress = null; SOAddress_CACHED = false; v3InvoiceAddress = ""; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Delivery Address", nameof(DeliveryAddressGrouping), DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int DeliveryAddressGrouping
        {
            // Works the same way for DeliveryAddress: its Grouping, or 0 when it is null.
            get { return DeliveryAddress?.Grouping ?? 0; }
        }

        public int DeliveryAddressID
        {
            get { return _DeliveryAddressID; }
            set
            {
                // As with the invoice address, the free-text delivery address is cleared so the
                // chosen ID takes effect.
                if (propertyChangeChecks(this, _DeliveryAddressID, value)) { _DeliveryAddressID = value; _DeliveryAddress = null; DeliveryAddress_CACHED = false; v3DeliveryAddress = ""; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Listed in reports, with a sum when totals are shown.
        /// </summary>
        [GarroraReportOptions(true, true, "Carriage", summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal Carriage
        {
            get { return _Carriage; }
            set
            {
                // Carriage tax is recalculated on every carriage change, so CarriageTaxAmount
                // always follows Carriage and CarriageTaxRate.
                if (propertyChangeChecks(this, _Carriage, value)) { _Carriage = value; RecalcCarriageTax(); afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        [ObjectTree("Carriage (Native)", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Carriage (Native)", nameof(CarriageNativeCurrency))]
        public decimal CarriageNativeCurrency
        {
            get
            {
                // Converts carriage from the order's currency and rate into the default currency
                // at its current rate.
                return Utils.ConvertBetweenExchangeRates(Carriage, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        public override string ToString()
        {
            // For example, number 105 gives SO 105, or SO 105 (Deleted) once the order is archived
            // or deleted. The prefix is not included.
            string desc = "SO " + this.SONumber.ToString();
            if (this.ArchivedOrDeleted == true)
            {
                return desc + " (Deleted)";
            }
            return desc;
        }

        public int CarriageTaxCodeID
        {
            get { return _CarriageTaxCodeID; }
            set
            {
                // When the code actually changes, the rate is reloaded from the tax code. Setting
                // the same code leaves a manually edited rate alone.
                if (propertyChangeChecks(this, _CarriageTaxCodeID, value))
                {
                    //Make sure tax rate isn't reverted to default before confirm
                    bool neww = false;
                    if (_CarriageTaxCodeID != value) { neww = true; }
                    // The CarriageTaxRate setter triggers RecalcCarriageTax, so the amount is
                    // updated too.
                    _CarriageTaxCodeID = value; if (neww == true) { CarriageTaxRate = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE).TaxRate; }
                    afterPropertyChanged(GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Changing the rate, by hand or through a tax code change, recalculates both carriage tax
        /// amounts.
        /// </summary>
        public decimal CarriageTaxRate
        {
            get { return _CarriageTaxRate; }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxRate, value)) { _CarriageTaxRate = value; RecalcCarriageTax(); afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Writing this directly does not update the unrounded amount. RecalcCarriageTax writes the
        /// two amounts together, from the current carriage and rate.
        /// </summary>
        public decimal CarriageTaxAmount
        {
            get { return _CarriageTaxAmount; }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxAmount, value)) { _CarriageTaxAmount = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        public decimal CarriageTaxAmountNotRounded
        {
            get { return _CarriageTaxAmountNotRounded; }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxAmountNotRounded, value)) { _CarriageTaxAmountNotRounded = value; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }
        #endregion

        #region Purchase Orders
        /// <summary>
        /// Forces the next read of PurchaseOrders to query the linker again, so links made after
        /// the first read appear.
        /// </summary>
        public void ClearPurchaseOrdersCachedFlag()
        {
            PurchaseOrders_CACHED = false;
        }

        /// <summary>
        /// The link reason that this order reports for purchase orders created from it.
        /// </summary>
        public TLinker.eLinkReason LinkToPOReason
        {
            get { return TLinker.eLinkReason.CreatePOFromSO; }
        }

        public List<TPurchaseOrder> PurchaseOrders
        {
            get
            {
                if (PurchaseOrders_CACHED == false)
                {
                    // Links in either direction are included. The reason filter is ANY here, which
                    // Jobs and Quotes do not pass.
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrder), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    _PurchaseOrders = new List<TPurchaseOrder>();
                    foreach (TBase item in linkedObjects)
                    {
                        // The linker may return other types here. Only purchase orders are kept,
                        // unlike Jobs and Quotes, which cast directly.
                        if (item is TPurchaseOrder)
                            _PurchaseOrders.Add(item as TPurchaseOrder);
                    }
                    PurchaseOrders_CACHED = true;
                }
                return _PurchaseOrders;
            }
        }
        #endregion
        
        #region Job Sheets
        /// <summary>
        /// Forces the next read of Jobs to query the linker again.
        /// </summary>
        public void ClearJobsheetsFlag()
        {
            Jobs_CACHED = false;
        }

        public List<TJob> Jobs
        {
            get
            {
                if (Jobs_CACHED == false)
                {
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);
                    _Jobs = new List<TJob>();
                    foreach (TBase item in linkedObjects)
                    {
                        // The cast expects the linker to return only TJob objects for this type.
                        // Any other object would throw InvalidCastException here.
                        _Jobs.Add((TJob)item);
                    }
                    Jobs_CACHED = true;
                }
                return _Jobs;
            }
        }

        public string CustomerAccountCode
        {
            get
            {
                // Returns an empty string when no company is loaded, and the company's account
                // code otherwise.
                string CustomerAccountCode = "";

                if (Company != null)
                {
                    CustomerAccountCode = Company.CustomerAccountCode;
                }

                return CustomerAccountCode;
            }
        }

        public string CompanyName
        {
            get
            {
                // Returns an empty string when the company ID is not set or the company cannot be
                // found.
                if (Company == null)
                {
                    return "";
                }
                return Company.DisplayName;
            }
        }

        [GarroraReportOptions(true, true, "Company")]
        [ActionRecipient("Company (Main Contact)")]
        [ObjectTree("Company")]
        public TCompany Company
        {
            get
            {
                if (Company_CACHED == false)
                {
                    _Company = null;
                    try
                    {
                        // Zero or a negative ID gives a null company without a query. A
                        // RecordNotFoundException also leaves it null, and the flag is set either
                        // way.
                        if (CompanyID > 0)
                        {
                            _Company = new TCompany(CompanyID, eReadOptions.Any_USE_WITH_CARE);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    Company_CACHED = true;
                }
                return _Company;
            }
            // Writes the ID field directly, so unlike the CompanyID setter it runs no change
            // checks, no markup update and no change notification.
            set
            {
                _Company = value;
                Company_CACHED = true;
                // Setting this throws if value is null, because value.ID is read.
                _CompanyID = value.ID;
            }
        } 
        #endregion

        #region Quote
        /// <summary>
        /// Forces the next read of Quotes to query the linker again. DaysFromQuoteToInvoice has its
        /// own flag and does not follow this reset.
        /// </summary>
        public void ClearQuotesCachedFlag()
        {
            Quotes_CACHED = false;
        }

        [GarroraReportOptions(true, false, "Days from Quote")]
        [ObjectTree("Days from Quote")]
        public int? DaysFromQuoteToInvoice
        {
            get
            {
                if (DaysFromQuoteToInvoice_CACHED == false)
                {
                    _DaysFromQuoteToInvoice = null;
                    // A result is produced only when exactly one quote is linked and both dates
                    // fall after the year 2000; otherwise it is null. For example, a quote dated
                    // the 1st and an order dated the 11th give 10.
                    if (this.SODate.Year > 2000 && Quotes != null && Quotes.Count == 1)
                    {
                        if (Quotes[0].QuoteDate.Year > 2000)
                        {
                            // Both sides are dates without a time, so TotalDays is already a whole
                            // number. An order dated before its quote gives a negative number.
                            TimeSpan diff = SODate.Date - Quotes[0].QuoteDate.Date;
                            _DaysFromQuoteToInvoice = Convert.ToInt32(Math.Ceiling(diff.TotalDays));
                        }
                    }
                    DaysFromQuoteToInvoice_CACHED = true;
                }
                return _DaysFromQuoteToInvoice;
            }
        }

        public List<TQuote> Quotes
        {
            get
            {
                if (Quotes_CACHED == false)
                {
                    // Any linked quote counts, in either direction and for any reason.
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TQuote), TLinker.eLinkDirection.ANY, this);
                    _Quotes = new List<TQuote>();
                    foreach (TBase item in linkedObjects)
                    {
                        _Quotes.Add((TQuote)item);
                    }
                    Quotes_CACHED = true;
                }
                return _Quotes;
            }
        }
        /// <summary>
        /// Returns the same cached list as Quotes, so it holds exactly what the linker returned.
        /// </summary>
        public List<TQuote> QuotesIncludingDeleted => Quotes;

        #endregion

        #region Invoice
        private List<TInvoice> LinkedInvoices
        {
            get
            {
                if (Linked_Invoices_CACHED == false)
                {
                    // The list is replaced rather than cleared, so a caller holding the old list
                    // keeps its own contents.
                    invs = new List<TInvoice>();
                    List<TBase> lInvoices = TLinker.GetListOfLinkedObjects(typeof(TInvoice), TLinker.eLinkDirection.ANY, this);
                    foreach (TBase li in lInvoices)
                    {
                        // Archived or deleted invoices are left out here. Invoices keeps them.
                        if (!li.ArchivedOrDeleted)
                        {
                            invs.Add((TInvoice)li);
                        }
                    }
                    Linked_Invoices_CACHED = true;
                }
                return invs;
            }
        }

        [GarroraReportOptions(true, false, "Unpaid Invoice/s")]
        [ObjectTree("Unpaid Invoice/s")]
        public bool UnpaidInvoices
        {
            get
            {
                // Reads Invoices, which includes archived or deleted invoices, so such an invoice
                // that is still unpaid counts too.
                if (Invoices != null)
                {
                    foreach (TInvoice i in Invoices)
                    {
                        if (i.Paid == false)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        [GarroraReportOptions(true, false, "Invoice Date")]
        public DateTime? InvoicedDate
        {
            get
            {
                // An invoice date is shown only when there is exactly one invoice. With none or
                // several it is null.
                if (Invoices.Count == 1)
                {
                    return Invoices[0].InvoiceDate;
                }
                else
                {
                    return null;
                }
            }
        }

        [GarroraReportOptions(true, false, "Invoiced")]
        [ObjectTree("Invoiced")]
        public bool Invoiced
        {
            get
            {
                if (Invoiced_CACHED == false)
                {
                    // Counts only live invoices, through LinkedInvoices.
                    _Invoiced = LinkedInvoices.Count > 0;
                    Invoiced_CACHED = true;
                }
                return _Invoiced;
            } 
            // This setter does not set Invoiced_CACHED. A later read with the flag still false
            // recomputes the value from the linker and overwrites it.
            set
            {
                _Invoiced = value;
            }
        }

        public decimal InvoiceTotalGross
        {
            get
            {
                if (InvoiceTotalgross_CACHED == false)
                {
                    // The total is reset before summing, so recalculating never adds on top of an
                    // earlier total.
                    _InvoiceTotalGross = 0;
                    // The sum is in the default currency, using each invoice's own stored
                    // conversion.
                    foreach (TInvoice li in LinkedInvoices)
                    {
                            _InvoiceTotalGross = _InvoiceTotalGross + li.TotalGrossStoredNativeCurrency;
                    }
                    InvoiceTotalgross_CACHED = true;
                }
                return _InvoiceTotalGross;
            }
            // This setter does not set the flag either, so while InvoiceTotalgross_CACHED is false
            // the next read recomputes the total and overwrites the value.
            set
            {
                _InvoiceTotalGross = value;
            }
        }

        public string InvoiceTotalGrossString
        {
            get
            {
                // Empty when there are no live invoices. Otherwise the C format specifier uses the
                // current culture's currency symbol, not the symbol of the order's currency or of
                // the default currency.
                if (Invoiced)
                {
                    return String.Format("{0:C}", InvoiceTotalGross);
                }
                return "";
            }
        }

        #region Invoices
        /// <summary>
        /// Forces the next read of Invoices to query the linker again. LinkedInvoices has its own
        /// flag, Linked_Invoices_CACHED.
        /// </summary>
        public void ClearInvoicesCachedFlag()
        {
            Invoices_CACHED = false;
        }
        public List<TInvoice> Invoices
        {
            get
            {
                if (Invoices_CACHED == false)
                {
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TInvoice), TLinker.eLinkDirection.ANY, this);
                    _Invoices = new List<TInvoice>();
                    foreach (TBase item in linkedObjects)
                    {
                        // The cast expects only TInvoice objects from the linker for this type, in
                        // the same way as Jobs and Quotes.
                        _Invoices.Add((TInvoice)item);
                    }
                    Invoices_CACHED = true;
                }
                return _Invoices;
            }
        }

        [GarroraReportOptions(true, false, "Total Invoice Value (nett)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalInvoiceValueNett
        {
            get
            {
                decimal value;
                value = 0;
                // Each invoice is converted to the default currency, and its credits are
                // subtracted the same way. For example, an invoice of 100 with a credit of 20
                // contributes 80.
                foreach (TInvoice invoice in Invoices)
                {
                    value += Utils.ConvertBetweenExchangeRates(invoice.TotalNettStored, invoice.CurrencyID, invoice.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                    foreach (TCredit credit in invoice.Credits)
                    {
                        value -= Utils.ConvertBetweenExchangeRates(credit.TotalNettStored, credit.CurrencyID, credit.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                    }
                }
                return value;
            }
        }

        [GarroraReportOptions(true, false, "Total Invoice Value (gross)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalInvoiceValueGross
        {
            get
            {
                decimal value;
                value = 0;
                foreach (TInvoice invoice in Invoices)
                {
                    // Works like the net total, but uses each invoice's and each credit's stored
                    // gross.
                    value += Utils.ConvertBetweenExchangeRates(invoice.TotalGrossStored, invoice.CurrencyID, invoice.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                    foreach (TCredit cr in invoice.Credits)
                    {
                        value -= Utils.ConvertBetweenExchangeRates(cr.TotalGrossStored, cr.CurrencyID, cr.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                    }
                }
                return value;
            }
        }
        #endregion

        [GarroraReportOptions(true, false, "Total Purchase Order Value (gross)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalPOValueGross
        {
            get
            {
                decimal value;
                value = 0;
                foreach (TPurchaseOrder po in PurchaseOrders)
                {
                    // Uses each purchase order's calculated gross, whereas the invoice totals
                    // above use stored values.
                    value += Utils.ConvertBetweenExchangeRates(po.TotalGrossCalculated, po.CurrencyID, po.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
                return value;
            }
        }

        [GarroraReportOptions(true, false, "Total Purchase Order Value (nett)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalPOValueNett
        {
            get
            {
                decimal value;
                value = 0;
                foreach (TPurchaseOrder po in PurchaseOrders)
                {
                    value += Utils.ConvertBetweenExchangeRates(po.TotalNettCalculated, po.CurrencyID, po.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
                return value;
            }
        }

        [GarroraReportOptions(true, false, "Total Purchase Invoice Value (gross)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalPOPIValueGross
        {
            get
            {
                decimal value;
                value = 0;
                // Adds up the purchase invoices of every linked purchase order, each converted
                // from its own currency and rate.
                foreach (TPurchaseOrder po in PurchaseOrders)
                {
                    foreach (TPurchaseInvoice pi in po.PurchaseInvoices)
                    {
                        value += Utils.ConvertBetweenExchangeRates(pi.TotalGrossStored, pi.CurrencyID, pi.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                    }
                }
                return value;
            }
        }

        [GarroraReportOptions(true, false, "Total Jobsheet Value (nett)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalJobsheetNett
        {
            get
            {
                decimal value;
                value = 0;
                foreach (TJob job in Jobs)
                {
                    // Each job's calculated net is converted from the job's currency and rate into
                    // the default currency.
                    value += Utils.ConvertBetweenExchangeRates(job.TotalNettCalculated, job.CurrencyID, job.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
                return value;
            }
        }

        [GarroraReportOptions(true, false, "Total Project Estimate Value (nett)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalProjectEstimate
        {
            get
            {
                decimal value;
                value = 0;
                foreach (TProject p in Projects)
                {
                    // Each project's stored estimated charge is converted from the project's
                    // currency and rate.
                    value += Utils.ConvertBetweenExchangeRates(p.TotalEstimatedChargeStored, p.CurrencyID, p.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }

                return value;
            }
        }

        public string TotaInvoiceValueNettString
        {
            get
            {
                // A net total of zero or below gives an empty string.
                if (TotalInvoiceValueNett > 0)
                {
                    // The total is computed twice, once for the test and once here.
                    // decimal.ToString with no format keeps the stored scale and adds no thousands
                    // separator, for example the symbol followed by 1234.50.
                    return TCurrency.DefaultCurrency.Symbol + TotalInvoiceValueNett.ToString();
                }
                return "";
            }
        }

        public string TotaInvoiceValueGrossString
        {
            get
            {
                // Zero or a negative gross total gives an empty string, in the same way as the net
                // string.
                if (TotalInvoiceValueGross > 0)
                {
                    return TCurrency.DefaultCurrency.Symbol + TotalInvoiceValueGross.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Builds an address from the free-text v3 invoice address. The lines fill Line1, Line2,
        /// Line3, Town and County in that order. A detected UK postcode line is lifted out into
        /// Postcode. Without a detected postcode, the sixth line is used as the postcode, and any
        /// lines after that are dropped.
        /// </summary>
        public TAddress v3InvoiceAddressObject
        {
            get
            {
                if (v3InvoiceAddressObject_CACHED == false)
                {
                    // A new object is built each time the text is parsed, and it is never saved
                    // here.
                    _v3InvoiceAddressObject = new TAddress();

                    // Marked with the company table, so it does not look like an address owned by
                    // the order, which UseUserDeliveryAddress recognises by an empty ForeignTable.
                    _v3InvoiceAddressObject.ForeignTable = TCompany.DatabaseTableName;
                    _v3InvoiceAddressObject.Description = "";
                    // The description comes from the cached stored-address field, not from
                    // SOAddress, which would return this object while text is set.
                    if (_SOAddress != null)
                    {
                        _v3InvoiceAddressObject.Description = _SOAddress.Description;
                    }

                    // Carriage returns are removed first, so text with CRLF endings and text with
                    // LF endings split into the same lines.
                    string[] lines = v3InvoiceAddress.Replace("\r", "").Split('\n');

                    // The helper returns the index of the line it takes as a postcode. Only an
                    // index above zero is used below.
                    int indexPostcode = AddressValidation.ValidUkPostCodeIndex(lines);
                    string postcode = "";
                    // An index past the last line would throw inside the try, and the postcode
                    // then stays empty.
                    try
                    {
                        // Index 0 is treated as no postcode, so a postcode on the first line is
                        // not detected.
                        if (indexPostcode > 0)
                        {
                            postcode = lines[indexPostcode];
                        }
                    }
                    catch
                    {
                        //Do nothing
                    }
                    _v3InvoiceAddressObject.Postcode = postcode;

                    // For example, lines A, B, C and P with the postcode P detected at index 3
                    // give Line1 A, Line2 B, Line3 C and Postcode P, and leave Town unset.
                    int infoLines = 0;
                    foreach (string l in lines)
                    {
                        // Every line equal to the postcode text is skipped, not only the detected
                        // one.
                        if (postcode == "" || l != postcode)
                        {
                            if (infoLines == 0)
                            {
                                _v3InvoiceAddressObject.Line1 = l;
                            }
                            else if (infoLines == 1)
                            {
                                _v3InvoiceAddressObject.Line2 = l;
                            }
                            else if (infoLines == 2)
                            {
                                _v3InvoiceAddressObject.Line3 = l;
                            }
                            else if (infoLines == 3)
                            {
                                _v3InvoiceAddressObject.Town = l;
                            }
                            else if (infoLines == 4)
                            {
                                _v3InvoiceAddressObject.County = l;
                            }
                            else if (infoLines == 5)
                            {
                                // The sixth line becomes the postcode only when none was detected.
                                // When one was detected, a sixth line is dropped.
                                if (postcode == null || postcode == "")
                                {
                                    _v3InvoiceAddressObject.Postcode = l;
                                }
                            }
                            infoLines++;
                        }
                    }
                    v3InvoiceAddressObject_CACHED = true;
                }
                return _v3InvoiceAddressObject;
            }
        }

        [GarroraReportOptions(true, true, "Address")]
        public string SalesOrderAddress
        {
            get
            {
                // SOAddress may be the parsed free-text address, so the one-line form follows the
                // text whenever text is set.
                if (SOAddress != null)
                {
                    return SOAddress.AddressOneLine;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Delivery Address")]
        public string SalesOrderDeliveryAddress
        {
            get
            {
                if (DeliveryAddress != null)
                {
                    return DeliveryAddress.AddressOneLine;
                }
                return "";
            }
        }
        
        [GarroraReportOptions(true, true, "Address (With Description)")]
        public string SalesOrderAddressWithDescription
        {
            get
            {
                if (SOAddress != null)
                {
                    // The description and the one-line address are joined with a comma and no
                    // space.
                    return SOAddress.Description + "," + SOAddress.AddressOneLine;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Delivery Address (With Description)")]
        public string SalesOrderDeliveryAddressWithDescription
        {
            get
            {
                if (DeliveryAddress != null)
                {
                    return DeliveryAddress.Description + "," + DeliveryAddress.AddressOneLine;
                }
                return "";
            }
        }

        [ObjectTree("SO Address")]
        public TAddress SOAddress
        {
            get
            {
                if (SOAddress_CACHED == false)
                {
                    _SOAddress = null;
                    // The stored address is loaded even when free text exists, so it is already
                    // cached if the text is cleared later.
                    if (SOInvoiceAddressID > 0)
                    {
                        _SOAddress = new TAddress(SOInvoiceAddressID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    SOAddress_CACHED = true;
                }
                // A non-empty free-text address always takes precedence over the stored address
                // ID.
                if (v3InvoiceAddress != null && v3InvoiceAddress != "")
                {
                    return v3InvoiceAddressObject;
                }
                return _SOAddress;
            }
            // Clearing v3InvoiceAddress through its setter runs change checks and drops the parsed
            // invoice object.
            set
            {
                _SOAddress = value;
                SOAddress_CACHED = true;
                // Setting this throws if value is null, because value.ID is read.
                _SOInvoiceAddressID = value.ID;
                v3InvoiceAddress = "";
            }
        }

        public bool UseUserDeliveryAddress
        {
            get
            {
                bool u = false;
                // DeliveryAddress may return the parsed free-text object, whose ForeignTable is
                // the company table, so free text always reads as false here.
                if (DeliveryAddress != null)
                {
                    // An address with no ForeignTable belongs to this order alone, rather than to
                    // a company.
                    if (DeliveryAddress.ForeignTable == null || DeliveryAddress.ForeignTable == "")
                    {
                        u = true;
                    }
                }
                return u;
            }
            set
            {
                // The old value is computed from the current address, so setting true while it is
                // already true does nothing.
                if (propertyChangeChecks(this, UseUserDeliveryAddress, value))
                {
                    // True creates a fresh blank address owned by this order. False only drops the
                    // cache; the current address ID is kept.
                    if (value)
                    {
                        TAddress addr = new TAddress();
                        addr.Add_WithoutSiteRef(true);
                        addr.AddressText = "NEW ADDRESS";
                        addr.ParentObject = this;
                        // Only the new ID is stored, and the cache flag is cleared below, so the
                        // next DeliveryAddress read loads the address by that ID instead of using
                        // this in-memory object.
                        _DeliveryAddressID = addr.ID;
                    }
                    DeliveryAddress_CACHED = false;
                    v3DeliveryAddress = "";
                    afterPropertyChanged(GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Parses v3DeliveryAddress in exactly the same way as v3InvoiceAddressObject parses the
        /// invoice text, including the postcode detection and the line limits.
        /// </summary>
        public TAddress v3DeliveryAddressObject
        {
            get
            {
                if (v3DeliveryAddressObject_CACHED == false)
                {
                    _v3DeliveryAddressObject = new TAddress();

                    _v3DeliveryAddressObject.ForeignTable = TCompany.DatabaseTableName;
                    _v3DeliveryAddressObject.Description = "";
                    // The description comes from the cached field rather than DeliveryAddress,
                    // which would return this object while text is set.
                    if (_DeliveryAddress != null)
                    {
                        _v3DeliveryAddressObject.Description = _DeliveryAddress.Description;
                    }

                    string[] lines = v3DeliveryAddress.Replace("\r", "").Split('\n');

                    int indexPostcode = AddressValidation.ValidUkPostCodeIndex(lines);
                    string postcode = "";
                    try
                    {
                        if (indexPostcode > 0)
                        {
                            postcode = lines[indexPostcode];
                        }
                    }
                    catch
                    {
                        //Do nothing
                    }
                    _v3DeliveryAddressObject.Postcode = postcode;

                    int infoLines = 0;
                    foreach (string l in lines)
                    {
                        if (postcode == "" || l != postcode)
                        {
                            if (infoLines == 0)
                            {
                                _v3DeliveryAddressObject.Line1 = l;
                            }
                            else if (infoLines == 1)
                            {
                                _v3DeliveryAddressObject.Line2 = l;
                            }
                            else if (infoLines == 2)
                            {
                                _v3DeliveryAddressObject.Line3 = l;
                            }
                            else if (infoLines == 3)
                            {
                                _v3DeliveryAddressObject.Town = l;
                            }
                            else if (infoLines == 4)
                            {
                                _v3DeliveryAddressObject.County = l;
                            }
                            else if (infoLines == 5)
                            {
                                if (postcode == null || postcode == "")
                                {
                                    _v3DeliveryAddressObject.Postcode = l;
                                }
                            }
                            infoLines++;
                        }
                    }
                    v3DeliveryAddressObject_CACHED = true;
                }
                return _v3DeliveryAddressObject;
            }
        }

        [GarroraReportOptions(true, true, "Delivery Address")]
        public string DeliveryAddress_Text
        {
            get
            {
                if (this.DeliveryAddress == null)
                {
                    return "";
                }
                // Uses TAddress.ToString, not AddressOneLine as SalesOrderDeliveryAddress does, so
                // the two report columns can be formatted differently.
                return DeliveryAddress.ToString();
            }
        }

        [ActionRecipient("Delivery Address (Main Contact)")]
        [ObjectTree("Delivery Address")]
        public TAddress DeliveryAddress
        {
            get
            {
                if (DeliveryAddress_CACHED == false)
                {
                    if (_DeliveryAddressID > 0)
                    {
                        try
                        {
                            _DeliveryAddress = new TAddress(_DeliveryAddressID, eReadOptions.Any_USE_WITH_CARE);
                            // The loaded address is given this order as its parent.
                            _DeliveryAddress.ParentObject = this;
                        }
                        catch (RecordNotFoundException)
                        {
                            _DeliveryAddress = null;
                        }
                    }
                    else
                    {
                        _DeliveryAddress = null;
                    }
                    // The flag is set even when the read failed, so a missing address is not
                    // looked up again until the cache is reset.
                    DeliveryAddress_CACHED = true;
                }
                if (v3DeliveryAddress != null && v3DeliveryAddress != "")
                {
                    return v3DeliveryAddressObject;
                }
                return _DeliveryAddress;
            }
            set
            {
                // The object is cached as given. The ID changes without change checks; only
                // clearing the free text goes through a setter.
                DeliveryAddress_CACHED = true;
                _DeliveryAddress = value;
                if (value == null)
                {
                    // A null address is recorded as -1. UpdateSpecific then writes 0, because
                    // DeliveryAddress is null.
                    _DeliveryAddressID = -1;
                }
                else
                {
                    _DeliveryAddressID = value.ID;
                }
                v3DeliveryAddress = "";
            }
        }
        #endregion

        #region Currency
        public decimal ExchangeRate
        {
            get { return _ExchangeRate; }
            set
            {
                // Changing the rate stamps today's date as the rate date.
                if (propertyChangeChecks(this, _ExchangeRate, value)) { _ExchangeRate = value; ExchangeRateDate = DateTime.Today; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }

        /// <summary>
        /// Read-only. It changes only through the Currency setter or when the row is loaded.
        /// </summary>
        public int CurrencyID
        {
            get { return _CurrencyID; }
        }

        public TCurrency Currency
        {
            // Looked up from _CurrencyID on every read and not cached here.
            get { return TCurrency.GetCurrencyOrDefault(_CurrencyID); }
            set
            {
                // The old value is compared with -999 so the check always reports a change.
                // Currency, rate and rate date are then copied from value, bypassing the
                // ExchangeRate setter.
                if (propertyChangeChecks(this, _CurrencyID, -999)) { _CurrencyID = value.ID; _ExchangeRate = value.ExchangeRate; _ExchangeRateDate = value.RateDate; afterPropertyChanged(GetCurrentMethod().Name); }
            }
        }
        #endregion

        #region Items
        /// <summary>
        /// Returns the midpoint between insertAbove's order and the nearest lower order, ignoring
        /// ignoreItem. For example, orders 3 and 4 give 3.5. With nothing below, 4 gives 2. This
        /// reads _Items_IncludingDeleted directly, so the items must already be loaded.
        /// </summary>
        private decimal GetNextItemOrderAboveItem(TSalesOrderItem item, TSalesOrderItem ignoreItem, List<TSalesOrderItem> items)
        {
            decimal prevItemOrderNumber = 0;
            foreach (TSalesOrderItem i in _Items_IncludingDeleted)
            {
                // Only orders strictly below the target count, and the largest of them is kept.
                if (i.ItemOrder < item.ItemOrder)
                {
                    if (ignoreItem == null || (ignoreItem != i))
                    {
                        if (i.ItemOrder > prevItemOrderNumber)
                        {
                            prevItemOrderNumber = i.ItemOrder;
                        }
                    }
                }
            }

            return prevItemOrderNumber + (item.ItemOrder - prevItemOrderNumber) / 2;
        }

        /// <summary>
        /// Returns one above the highest order, rounded up. For example, 4.5 gives 6, and an empty
        /// list gives 1.
        /// </summary>
        private int GetNextItemOrder(TSalesOrderItem ignoreItem)
        {
            decimal prevItemOrderNumber = 0;
            foreach (TSalesOrderItem i in _Items_IncludingDeleted)
            {
                // Passing the new item excludes it from the maximum, because it is already in the
                // list.
                if (ignoreItem == null || i != ignoreItem)
                {
                    if (i.ItemOrder > prevItemOrderNumber)
                    {
                        prevItemOrderNumber = i.ItemOrder;
                    }
                }
            }

            // Ceiling turns a fractional highest order, left by an insert, into the next whole
            // number before one is added.
            return Convert.ToInt32(Math.Ceiling(prevItemOrderNumber)) + 1;
        }

        public bool AddItem(TSalesOrderItem item)
        {
            // Appends after the last line and normalises the order.
            return AddItem(item, null, null);
        }
        public bool AddItem(TSalesOrderItem item, TSalesOrderItem insertAboveItem, List<TSalesOrderItem> items)
        {
            return AddItem(item, insertAboveItem, items, true);
        }
        public bool AddItem(TSalesOrderItem item, TSalesOrderItem insertAboveItem, List<TSalesOrderItem> items, bool normaliseItemOrder)
        {
            // Returns false without adding anything when the user may not edit a non-draft order.
            // The item is also not added if the lock cannot be taken.
            if (CheckPrivilgesOnPropertyChange(this, GetCurrentMethod().Name, item) == false)
                return false;

            bool retVal = false;
            if (Lock(false))
            {
                item.ParentObject = this;
                item.Add();
                // The new item is marked changed, so UpdateSpecific saves it.
                item.SomethingChanged = true;

                if (Company != null)
                {
                    // Each new line starts with the company's markup, whatever
                    // OnlyOverrideNonZeroMarkup is set to.
                    item.Markup = Company.MarkupDiscount;
                }

                // The item is added to the list before its order is worked out, because both order
                // helpers read the backing list. That list is filled by this access.
                Items_IncludingDeleted.Add(item);

                if (insertAboveItem != null)
                {
                    // The new item itself is passed as ignoreItem, because it already sits in the
                    // list the helper scans.
                    item.ItemOrder = GetNextItemOrderAboveItem(insertAboveItem, item, items);
                }
                else
                {
                    item.ItemOrder = GetNextItemOrder(item);
                }

                retVal = true;
                // With normalisation on, a fractional insert order becomes a whole position at
                // once. With it off, callers can add several lines and normalise once.
                if(normaliseItemOrder)
                    NormaliseItemOrder();
            }
            return retVal;
        }

        /// <summary>
        /// Renumbers live items 1, 2, 3... by ItemOrder, which removes the fractions left by
        /// inserts. SetItemOrder is used rather than the ItemOrder setter.
        /// </summary>
        private void NormaliseItemOrder()
        {
            // Only live items are renumbered. Items deleted in memory keep their old order values.
            List<TSalesOrderItem> items = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            items.Sort((a, b) => a.ItemOrder.CompareTo(b.ItemOrder));

            decimal newOrder = 1;
            foreach (TSalesOrderItem i in items)
            {
                i.SetItemOrder(newOrder);
                newOrder++;
            }
        }

        #region VAT
        public decimal TotalTaxStored
        {
            get
            {
                // The tax total read from the row at load. It changes only on reload, because
                // UpdateSpecific writes the calculated tax without writing back to this field.
                return _TotalTaxStored;
            }
        }

        /// <summary>
        /// The unrounded value is kept to 6 decimal places and the rounded one to 2. For example,
        /// carriage 10.55 at 20% gives 2.110000 and 2.11.
        /// </summary>
        private void RecalcCarriageTax()
        {
            // Carriage and rate are read through their properties, so the values just written by
            // the calling setter are used.
            _CarriageTaxAmountNotRounded = Garrora.Utilities.Rounding.Round(Carriage * CarriageTaxRate / 100, 6);
            // Written through the property, so change checks and a change notification run for the
            // rounded amount as well.
            CarriageTaxAmount = Garrora.Utilities.Rounding.Round(_CarriageTaxAmountNotRounded, 2);
        }

        public decimal TotalTaxCalculated
        {
            get
            {
                // Tax is summed from per-item amounts, either rounded or unrounded, and then
                // rounded once to 2 decimal places. For example, unrounded amounts 0.333 + 0.333 +
                // 0.333 give 1.00, whereas rounded amounts give 0.99.
                List<TSalesOrderItem> items = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);

                decimal TotalTax;
                TotalTax = 0;

                if (RoundItemTax)
                {
                    TotalTax += CarriageTaxAmount;
                }
                else
                {
                    TotalTax += _CarriageTaxAmountNotRounded;
                }

                foreach (TSalesOrderItem i in items)
                {
                    if (RoundItemTax)
                    {
                        TotalTax = TotalTax + i.TaxAmount;
                    }
                    else
                    {
                        TotalTax = TotalTax + i.TaxAmountNotRounded;
                    }
                }

                TotalTax = Garrora.Utilities.Rounding.Round(TotalTax, 2);
                return TotalTax;
            }
        }

        [ObjectTree("Total Nett (Native)", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Nett (Native)", nameof(TotalNettStoredNativeCurrency))]
        public decimal TotalNettStoredNativeCurrency
        {
            get
            {
                // Converts the stored net from the order's rate into the default currency at its
                // current rate.
                return Utils.ConvertBetweenExchangeRates(TotalNettStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [ObjectTree("Total Tax (Native)", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Tax (Native)", nameof(TotalTaxStoredNativeCurrency))]
        public decimal TotalTaxStoredNativeCurrency
        {
            get
            {
                return Utils.ConvertBetweenExchangeRates(TotalTaxStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [ObjectTree("Total Gross (Native)", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Gross (Native)", nameof(TotalGrossStoredNativeCurrency))]
        public decimal TotalGrossStoredNativeCurrency
        {
            get
            {
                // The stored gross is stored net plus stored tax, converted in the same way.
                return Utils.ConvertBetweenExchangeRates(TotalGrossStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [GarroraReportOptions(true, false, "Sales Order Total (gross)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalGrossStored
        {
            get
            {
                // Built from the totals read at load, not the live calculated ones. They only
                // agree after a save and reload.
                return _TotalNettStored + _TotalTaxStored;
            }
        }

        [GarroraReportOptions(true, false, "Sales Order Total (nett)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalNettStored
        {
            get
            {
                return _TotalNettStored;
            }
        }

        public decimal TotalGrossCalculated
        {
            get
            {
                // Both parts are recomputed from the items on every call, and nothing is cached.
                return TotalNettCalculated + TotalTaxCalculated;
            }
        }

        public decimal TotalNettCalculated
        {
            get
            {
                List<TSalesOrderItem> items = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);

                decimal calcTotalNett;
                calcTotalNett = 0;

                foreach (TSalesOrderItem i in items)
                {
                    // Each line's Total is added as it is, with no rounding here, and carriage is
                    // added once at the end.
                    calcTotalNett = calcTotalNett + i.Total;
                }
                // The calculated net includes carriage, and the result is stored in
                // _TotalNettCalculated as a side effect.
                _TotalNettCalculated = (calcTotalNett + Carriage);
                return _TotalNettCalculated;
            }
        }
        #endregion

        public List<TSalesOrderItem> Items_OrderedByGroup
        {
            get
            {
                // A copy of the live items sorted by GroupAndItemOrder. List.Sort is not stable,
                // so lines with equal keys may swap.
                List<TSalesOrderItem> list = new List<TSalesOrderItem>(this.Items);
                list.Sort(delegate(TSalesOrderItem a, TSalesOrderItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); });
                return list;
            }
        }

        public List<TSalesOrderItem> Items_OrderedByItemOrder
        {
            get
            {
                List<TSalesOrderItem> list = new List<TSalesOrderItem>(Items);
                // A sorted copy by ItemOrder. Sorting it does not change the stored order values.
                list.Sort(delegate(TSalesOrderItem a, TSalesOrderItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });
                return list;
            }
        }

        public List<TSalesOrderItem> Items
        {
            get
            {
                // A new filtered list on each call, so adding to it adds nothing to the order; use
                // AddItem instead.
                return Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TSalesOrderItem> Items_IncludingDeleted
        {
            get
            {
                Utils.DebugGetter(Items_IncludingDeleted_CACHED,_ID,"TSalesOrder.Items_IncludingDeleted");
                if (Items_IncludingDeleted_CACHED)
                {
                    return _Items_IncludingDeleted;
                }
                // GetList is passed this order, so items are loaded for its ID and given it as
                // parent.
                _Items_IncludingDeleted = TSalesOrderItem.GetList(this);
                Items_IncludingDeleted_CACHED = true;
                return _Items_IncludingDeleted;
            }
            set
            {
                // This is called with no arguments, so it runs the base change checks; the list is
                // replaced either way.
                propertyChangeChecks();
                _Items_IncludingDeleted = value;
            }
        }

        public List<IMaterialItem> Materials_As_IMaterialItem
        {
            get
            {
                // Cast and ToList build a new list on every read, and an item that does not
                // implement the interface would throw InvalidCastException.
                return Items.Cast<IMaterialItem>().ToList();
            }
        }

        public List<IHasProduct> Materials_AS_IHasProduct
        {
            get
            {
                return Items.Cast<IHasProduct>().ToList();
            }
        }
        #endregion

        #region Templates
        /// <summary>
        /// DataMember includes the property in data contract serialisation, although writes through
        /// the setter are ignored.
        /// </summary>
        [DataMember]
        public bool IsTemplate
        {
            get { return _IsTemplate; }
            // The setter is deliberately empty. IsTemplate is only set by AddAsTemplate or when
            // loading.
            set
            {
            }
        }

        [DataMember]
        [DatabaseFieldName("TemplateDescription")]
        public string TemplateDescription
        {
            get
            {
                //TemplateDescription column can contain DbNull values, so return an empty string instead
                if (_TemplateDescription == null)
                    return "";

                return _TemplateDescription;
            }
            set { if (propertyChangeChecks(this, _TemplateDescription, value)) { _TemplateDescription = value; afterPropertyChanged(GetCurrentMethod().Name); } }
        }

        [DatabaseFieldName("TemplateGUID")]
        [DataMember]
        public string TemplateGUID
        {
            // Writes are ignored. The GUID comes only from AddAsTemplate or the loaded row.
            get { return _TemplateGUID; }
            set { /*Not used*/ }
        }
        #endregion

        /// <summary>
        /// Passes -1 and no read options, so nothing is read from the database.
        /// </summary>
        public TSalesOrder() : this(-1, eReadOptions.none)
        {
        }

        public TSalesOrder(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // The table name is set before ReadDatabase, which runs only after it.
            _databaseTableName = DatabaseTableName;
            // A positive ID loads the record at once. Otherwise the object stays blank until Add
            // is called.
            if (ItemID>0)
                ReadDatabase();
        }

        #region IsLinkable Members

        public int ItemNumber
        {
            // The linker and list views use the bare number, without the prefix.
            get { return this.SONumber; }
        }
        #endregion

        /// <summary>
        /// Get next sales order number
        /// </summary>
        /// <returns></returns>
        public int GetNexTSalesOrderNumber()
        {
            int num;


            try
            {
                // Finds the highest number among live orders. Archived and deleted orders are
                // excluded, so their numbers can be handed out again.
                int? i = Sql.ExecuteGetFirstValue(Sql.Format("select max(SONumber) from SalesOrder WHERE 1=1 {!deleted} {!archived} "));


                if (i.HasValue)
                {
                    // For example, with a highest live number of 41, a starting number of 100
                    // gives 100, while a starting number of 10 gives 42.
                    num = i.Value;
                }
                else
                {
                    num = 0;
                }

            }
            catch
            {
                // Any query failure is treated as no existing orders, so numbering falls back to
                // the starting number or 1.
                num = 0;
            }

            //confirm setting starting sales order number
            if (Settings.SalesOrders.Numbering.StartingNumber > (num + 1))
            {
                return Settings.SalesOrders.Numbering.StartingNumber;
            }

            num = num + 1;
            return num;
        }

        public void AddAsTemplate()
        {
            // The template flag and GUID are set before Add, so SetDefaultValues and the first
            // save see this object as a template.
            _IsTemplate = true;
            _TemplateGUID = Guid.NewGuid().ToString();
            // Add(true) is the draft-creating overload, which also checks the create privilege and
            // applies the defaults.
            Add(true);
        }

        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> rtn = new List<TSuperBase>();
            // Each order is returned as a TSuperBase, for use in search result lists.
            foreach (TSalesOrder so in GetListSQL(SQL))
            {
                rtn.Add(so);
            }
            return rtn;
        }


        public static List<TSalesOrder> GetArchivedAndDeleted()
        {
            // Returns non-templates that are archived or deleted. A null IsTemplate counts as a
            // non-template here and in the other list queries.
            return TSalesOrder.GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE (IsTemplate = {false} or IsTemplate is Null) and ([archived]={true} OR [deleted]={true})", DatabaseTableName));
        }


        public static List<TSalesOrder> GetList()
        {
            // Non-template orders, with the archived and deleted filter placeholder {!dad} added.
            return GetListSQL(Sql.Format("select * from {0} WHERE (IsTemplate = {false} or IsTemplate is Null) {!dad}", DatabaseTableName));
        }

        public static List<TSalesOrder> GetList(DateTime startDate, DateTime endDate)
        {
            // Both ends of the range are inclusive, and the dates are formatted for the current
            // database and joined straight into the SQL.
            string startCritStr = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endCritStr = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            
            if(TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
            {
                string sql = Sql.Format("select * from {0} where (IsTemplate = {false} or IsTemplate is Null) and [SODate]>=" + startCritStr + " AND [SODate]<=" + endCritStr + " {!dad}", DatabaseTableName);
                return TSalesOrder.GetListSQL(sql);
            }

            else
            {
                string SQL = "select * from SalesOrder ";
                SQL += "where (IsTemplate = {false} or IsTemplate is Null) and [SODate]>=" + startCritStr + " AND [SODate]<=" + endCritStr + " {!dad}";
                // The extra table names are passed to Sql.Format, while the plain {0} in this
                // string is not formatted.
                SQL = Sql.Format(SQL, true, DatabaseTableName, DatabaseTableName, TInvoice.DatabaseTableName);
                return TSalesOrder.GetListSQL(SQL);
            }
        }

        public static List<TSalesOrder> GetList(DateTime? start, DateTime? end, int? contactID)
        {
            string startCritStr = "";
            string endCritStr = "";
            // The date filter applies only when both dates are given. A single date on its own is
            // ignored.
            if (start.HasValue && end.HasValue)
            {
                startCritStr = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(start.Value);
                endCritStr = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(end.Value);
            }

            string sql = "";
            if (contactID != null)
            {
                //Access version
                if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
                {
                    sql = "select * from {0} where (IsTemplate = {false} or IsTemplate is Null) and ResponsibleContactID= {1} ";
                    if (start.HasValue && end.HasValue)
                    {
                        sql = sql + "AND [SODate]>=" + startCritStr + " AND [SODate]<=" + endCritStr + " {!dad}";
                    }
                    else
                    {
                        sql = sql + " {!dad}";
                    }
                    sql = Sql.Format(sql, DatabaseTableName, contactID);
                }
                //sql version
                else
                {
                    // Joins in linked invoices on either side of the Linker table with a UNION, so
                    // one order can return several rows. GetListSQLEx merges those rows per order.
                    sql = "select Linker.Archived as LinkArchived, Linker.Deleted as LinkDeleted, SalesOrder.*, Linker.*, Invoice.TotalTax as InvTotalTax,Invoice.TotalNett as InvTotalNett,Invoice.CurrencyID as InvCurrencyID, Invoice.ExchangeRate as InvExRate, Currency.Symbol from (((SalesOrder ";
                    sql = sql + "left join Linker on ([Linker].[ID1] = [SalesOrder].[ID] and [Linker].[Table1] = '[Salesorder]')) ";
                    sql = sql + "left join invoice on [Linker].[ID2] = [Invoice].[ID] )  ";
                    sql = sql + "left join Currency on [Currency].[ID] = [Invoice].[CurrencyID]) where ";
                    sql = sql + "(IsTemplate = {false} or IsTemplate is Null) and ResponsibleContactID= {0} ";
                    if (start.HasValue && end.HasValue)
                    {
                        sql = sql + " and [SODate]>=" + startCritStr + " AND [SODate]<=" + endCritStr;
                    }
                    sql = sql + " {!dad}";
                    sql = sql + " UNION ";
                    sql = sql + "select Linker.Archived as LinkArchived, Linker.Deleted as LinkDeleted, SalesOrder.*, Linker.*, Invoice.TotalTax as InvTotalTax,Invoice.TotalNett as InvTotalNett,Invoice.CurrencyID as InvCurrencyID, Invoice.ExchangeRate as InvExRate, Currency.Symbol from (((SalesOrder ";
                    sql = sql + "left join Linker on ([Linker].[ID2] = [SalesOrder].[ID] and [Linker].[Table2] = '[SalesOrder]')) ";
                    sql = sql + "left join invoice on [Linker].[ID1] = [Invoice].[ID] )  ";
                    sql = sql + "left join Currency on [Currency].[ID] = [Invoice].[CurrencyID]) where ";
                    sql = sql + "(IsTemplate = {false} or IsTemplate is Null) and ResponsibleContactID= {0} ";
                    if (start.HasValue && end.HasValue)
                    {
                        sql = sql + " and [SODate]>=" + startCritStr + " AND [SODate]<=" + endCritStr;
                    }
                    sql = sql + " {!dad}";

                    //Format in one call
                    sql = Sql.Format(sql, true, DatabaseTableName, contactID);
                }
            }
            else
            {
                if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
                {
                    sql = "select * from {0} where (IsTemplate = {false} or IsTemplate is Null) ";
                    if (start.HasValue && end.HasValue)
                    {
                        sql = sql + " AND [SODate]>=" + startCritStr + " AND [SODate]<=" + endCritStr;
                    }
                    sql = sql + " {!dad}";
                    sql = Sql.Format(sql, DatabaseTableName);
                }
                else
                {
                    sql = "select Linker.Archived as LinkArchived, Linker.Deleted as LinkDeleted, SalesOrder.*, Linker.*, Invoice.TotalTax as InvTotalTax,Invoice.TotalNett as InvTotalNett, Currency.Symbol from (((SalesOrder ";
                    // Unlike the contact branch above, this joins only where the order is ID1, and
                    // it does not filter by table name.
                    sql = sql + "left join Linker on [Linker].[ID1] = [SalesOrder].[ID]) ";
                    sql = sql + "left join invoice on [Linker].[ID2] = [Invoice].[ID] )  ";
                    sql = sql + "left join Currency on [Currency].[ID] = [Invoice].[CurrencyID])  ";
                    sql = sql + "where (IsTemplate = {false} or IsTemplate is Null)";
                    if (start.HasValue && end.HasValue)
                    {
                        sql = sql + " and [SODate]>=" + startCritStr + " AND [SODate]<=" + endCritStr;
                    }
                    sql = sql + " {!dad}";

                    // Adds archived and deleted filters for the invoice and linker tables as well
                    // as for the sales order.
                    string linkerInvoiceFilter = Sql.Format("{!dad}", true, TInvoice.DatabaseTableName);
                    sql = sql + linkerInvoiceFilter;

                    string linkerSalesOrderFilter = Sql.Format("{!dad}", true, TLinker.DatabaseTableName);
                    sql = sql + linkerSalesOrderFilter;

                    sql = Sql.Format(sql, true, DatabaseTableName);
                }
            }

            // Orders loaded through the Access database type carry no preloaded invoice totals and
            // load them from the linker when read. The other database types read joined rows
            // through GetListSQLEx.
            if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.Access)
            {
                return TSalesOrder.GetListSQL(sql);
            }
            else
            {
                return TSalesOrder.GetListSQLEx(sql);
            }
        }

        private static List<TSalesOrder> GetListSQL(string SQL)
        {
            TSalesOrder item = new TSalesOrder();
            List<TSalesOrder> items = new List<TSalesOrder>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

            // A value of -1 means no limit.
            int maxRecords = -1;

            try
            {
                dbc = TSuperBase.GetListStart(SQL);
                int count = 0;
                while (dbc.dataReader.Read())
                {
                    count++;
                    item = new TSalesOrder();
                    // LoadData fills the new object from the current row, and each row becomes a
                    // separate order.
                    item.LoadData(dbc.dataReader);
                    items.Add(item);
                    if (maxRecords >= 0 && count >= maxRecords)
                    {
                        break;
                    }

                }
            }

            finally
            {
                // GetListEnd runs in finally, so the reader is released even if loading throws.
                TSuperBase.GetListEnd(dbc);
            }

            return items;
        }

        /// <summary>
        /// Sets the value together with its flag, so Invoiced returns it without a linker query.
        /// </summary>
        private void SetInvoiced(bool invoiced)
        {
            _Invoiced = invoiced;
            Invoiced_CACHED = true;
        }

        /// <summary>
        /// Reads the joined rows produced by GetList(start, end, contactID). The first row for each
        /// order ID loads the order; later rows only add invoice totals. Invoice totals are counted
        /// only for live CreateInvFromSO links and are converted into the default currency.
        /// </summary>
        private static List<TSalesOrder> GetListSQLEx(string SQL)
        {
            // IDs already loaded, used to tell the first row of an order from its repeated invoice
            // rows.
            List<int> items1 = new List<int>();
            TSalesOrder item = new TSalesOrder();
            List<TSalesOrder> items = new List<TSalesOrder>();
            TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

            int maxRecords = -1;

            try
            {
                dbc = TSuperBase.GetListStart(SQL);
                int count = 0;
                while (dbc.dataReader.Read())
                {
                    count++;

                    int currID = -1;
                    currID = TBase.AssignValue(currID, dbc.dataReader["ID"]);

                    bool invLink = false;
                    // A row counts as an invoice link when either side of the link is the invoice
                    // table and the reason is CreateInvFromSO.
                    if ((dbc.dataReader["Table1"].ToString() == TInvoice.DatabaseTableName || dbc.dataReader["Table2"].ToString() == TInvoice.DatabaseTableName) && dbc.dataReader["Reason"].ToString() == "CreateInvFromSO")
                    {
                        invLink = true;
                    }
                    // The name is misleading: after the try, true means the link is live (neither
                    // archived nor deleted). If those columns are missing it stays true.
                    bool archivedOrDel = true;
                    try
                    {
                        bool archived = false;
                        bool Deleted = false;
                        archived = AssignValue(archived, dbc.dataReader["LinkArchived"]);
                        Deleted = AssignValue(Deleted, dbc.dataReader["LinkDeleted"]);
                        archivedOrDel = !archived && !Deleted;
                    }
                    catch (Exception)
                    { }

                    // A new order object is made for every row, including repeats. On a repeated
                    // row it only serves as the seed passed to AssignValue.
                    item = new TSalesOrder();
                    decimal invTotalNett = 0;
                    decimal invTotalTax = 0;

                    if (dbc.dataReader["InvTotalNett"] != DBNull.Value)
                    {
                        invTotalNett = Convert.ToDecimal(dbc.dataReader["InvTotalNett"]);
                    }

                    if (dbc.dataReader["InvTotalTax"] != DBNull.Value)
                    {
                        invTotalTax = Convert.ToDecimal(dbc.dataReader["InvTotalTax"]);
                    }


                    if (items1.Contains(currID) == false)
                    {
                        item.LoadData(dbc.dataReader);

                        if (invLink == true && archivedOrDel == true)
                        {
                            item.SetInvoiced(invLink);
                            decimal exRate = 0;
                            if (dbc.dataReader["InvTotalTax"] != DBNull.Value)
                            {
                                // The null check is on InvTotalTax, but the value is read from
                                // InvExRate.
                                exRate = Convert.ToDecimal(dbc.dataReader["InvExRate"]);
                            }

                            int CurrID = 0;
                            if (dbc.dataReader["InvCurrencyID"] != DBNull.Value)
                            {
                                CurrID = Convert.ToInt32(dbc.dataReader["InvCurrencyID"]);
                            }


                            // Net plus tax is converted from the invoice's currency and rate into
                            // the default currency at its current rate.
                            decimal currTotalGross = Utils.ConvertBetweenExchangeRates((invTotalNett + invTotalTax), CurrID, exRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);

                            // The first invoice sets the total; later rows add to it in the else
                            // branch.
                            item._InvoiceTotalGross = TBase.AssignValue(item._InvoiceTotalGross, currTotalGross);
                        }
                        items.Add(item);
                        // The ID is recorded only after the order is added, so the order's later
                        // rows take the else branch.
                        items1.Add(currID);
                        if (maxRecords >= 0 && count >= maxRecords)
                        {
                            break;
                        }
                    }
                    else
                    {
                        TSalesOrder so = items.Find(o => o.ID == currID);
                        if (so != null && invLink == true)
                        {
                            // A repeated row adds to the total only when both invoice totals are
                            // present and the link is live.
                            if ((dbc.dataReader["InvTotalTax"] != DBNull.Value && dbc.dataReader["InvTotalNett"] != DBNull.Value) && archivedOrDel == true)
                            {
                                decimal exRate = Convert.ToDecimal(dbc.dataReader["InvExRate"]);
                                int CurrID = Convert.ToInt32(dbc.dataReader["InvCurrencyID"]);

                                decimal currTotalGross = Utils.ConvertBetweenExchangeRates((invTotalNett + invTotalTax), CurrID, exRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);

                                // Each extra invoice row for an already loaded order adds its
                                // converted gross to that order's total.
                                so._InvoiceTotalGross = so._InvoiceTotalGross + TBase.AssignValue(item._InvoiceTotalGross, currTotalGross);
                                so.SetInvoiced(true);
                                // This flag is set only on repeated rows. The first-row branch
                                // above sets only the Invoiced flag, through SetInvoiced.
                                so.InvoiceTotalgross_CACHED = true;
                            }
                        }
                    }
                }
            }

            finally
            {
                TSuperBase.GetListEnd(dbc);
            }

            return items;
        }

        public static List<TSalesOrder> GetListByProduct(int productID)
        {
            string SQL = "";
            // DISTINCT keeps one row per order when several of its lines use the product.
            SQL = "select DISTINCT SalesOrder.* FROM (SalesOrder INNER JOIN SalesOrderItem ON SalesOrder.ID = SalesOrderItem.SOID) INNER JOIN ProductAllocation";
            SQL = SQL + " ON (ProductAllocation.ID = SalesOrderItem.ProductAllocationID) WHERE (SalesOrder.IsTemplate = {false} or SalesOrder.IsTemplate is Null) and ProductAllocation.ProductID = {0} ";
            string SQLDad = Sql.Format("{!dad}", true, DatabaseTableName);
            string SQLDadSOI = Sql.Format("{!dad}", true, TSalesOrderItem.DatabaseTableName);
            string SQLDadPA = Sql.Format("{!dad}", true, TProductAllocation.DatabaseTableName);
            // Archived and deleted filters are added for the order, its lines and their
            // allocations.
            SQL = Sql.Format(SQL, true, DatabaseTableName, productID) + " " + SQLDad + " " + SQLDadSOI + " " + SQLDadPA;
            return GetListSQL(SQL);
        }

        public static List<TSalesOrder> GetListFromAddressGrouping(int addressGrouping, eReadOptions readOptions)
        {
            // Matches orders whose stored invoice address ID points at an address with the given
            // Grouping.
            return TSalesOrder.GetListSQL(Sql.Format("" +
                "" +
                "select [SalesOrder].* from [SalesOrder] " +
                "INNER JOIN [Address] ON [Address].ID = SalesOrder.SOInvoiceAddressID " +
                "WHERE (SalesOrder.IsTemplate = {false} or SalesOrder.IsTemplate is Null) and [Address].[Grouping] = " + addressGrouping.ToString() + " " +
                "{!dad} "
                , true, DatabaseTableName));

        }

        public static List<TSalesOrder> GetList(int? companyID, eReadOptions readOptions)
        {
            string SQL = "";

            if (companyID.HasValue)
            {
                SQL = "select SalesOrder.* from SalesOrder ";
                SQL = SQL + "where (IsTemplate = {false} or IsTemplate is Null) and SalesOrder.CompanyID = {0} ";
                // Archived and deleted orders are filtered out only for Active. Any other option
                // returns them as well.
                if (readOptions == eReadOptions.Active)
                {
                    SQL = SQL + " {!dad} ";
                }

                SQL = Sql.Format(SQL, companyID);
            }
            else
            {
                SQL = "select * FROM SalesOrder WHERE (IsTemplate = {false} or IsTemplate is Null) ";
                if (readOptions == eReadOptions.Active)
                {
                    SQL = SQL + "{!dad} ";
                }
                // The bracketed table name fills the filter placeholder.
                SQL = Sql.Format(SQL, "[SalesOrder]");
            }

            return GetListSQL(SQL);
        }

        public static List<TSalesOrder> GetListOfTemplates()
        {
            // Templates only, with archived and deleted ones left out.
            return TSalesOrder.GetListSQL(Sql.Format("select * from {0} where [IsTemplate]={true} {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Fills a new order from settings and the company. The nominal code source follows the
        /// accounts provider, and Sage 200 is used only when integration is enabled. This goes
        /// through the property setters, so change checks and privilege checks run.
        /// </summary>
        public void SetDefaultValues()
        {
            //Products
            AutoAllocateStock = Settings.Products.AutoAllocate;
            AutoDespatch = Settings.Products.AutoDespatch;

            //SO's
            SODate = DateTime.Today;
            // The dispatch date starts as today, the same as the order date.
            DespatchDate = DateTime.Today;
            RoundItemTax = Settings.Tax.RoundVATPerItem;
            // Going through the setter means the category change is checked and notified like an
            // edit.
            CategoryClassificationID = Settings.SalesOrders.Defaults.DefaultCategoryID;
            Prefix = Settings.SalesOrders.Defaults.DefaultPrefix;
            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
            {
                CarriageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
                Sage200CarriageCostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
                Sage200CarriageDept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
            }
            else if (Settings.Accounts.Provider == AccountsProvider.Xero)
            {
                CarriageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
            }
            else
            {
                CarriageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
            }

            if (Company != null)
            {
                // Setting Currency through its setter also copies the currency's current rate and
                // rate date.
                Currency = Company.Currency;
                // The company's carriage VAT code is turned into a tax code ID. The
                // CarriageTaxCodeID setter then loads that code's rate, and that recalculates
                // carriage tax.
                CarriageTaxCodeID = TTaxCode.GetIDFromCode(Company.CarriageVATCode);
                Terms = Company.Terms;
                NettMonthly = Company.NettMonthly;
                Commissioned = Company.Commissioned;
            }
            else
            {
                Currency = TCurrency.DefaultCurrency;
                // With no company, the carriage tax code comes from the tax settings, and terms
                // and commission keep their field defaults.
                CarriageTaxCodeID = TTaxCode.GetIDFromCode(Settings.Tax.CarriageTaxCode);
            }

            //Groups
            GroupedView = Settings.Grouping.Defaults.GroupingSalesOrders;
        }

        public override void Add()
        {
            // The privilege is checked before base.Add, so a refused user leaves the object
            // unchanged.
            if (HasPrivs(TConst.ePriv.CanCreateSalesOrder) == false)
            {
                throw new NoRights("Cannot create Sales Orders, you do not have the correct privileges");
            }

            // The base Add runs before the defaults, so defaults are applied to an object already
            // in add state.
            base.Add();
            SetDefaultValues();
        }

        public override void Add(bool CreateDraft)
        {
            if (HasPrivs(TConst.ePriv.CanCreateSalesOrder) == false)
            {
                throw new NoRights("Cannot create Sales Orders, you do not have the correct privileges");
            }
            // The draft overload keeps the same privilege check and defaults as Add().
            base.Add(CreateDraft);
            SetDefaultValues();
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Draft orders can be edited without the edit privilege. On refusal the error is handled
        /// and false is returned, instead of throwing.
        /// </summary>
        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                // Drafts return true before any privilege lookup is made.
                if (!this.IsDraft)
                {
                    if (this.HasPrivs(TConst.ePriv.CanEditSalesOrder) == false)
                    {
                        throw new NoRights("Cannot edit Sales Orders, you do not have the correct privileges");
                    }
                }
                return true;
            }
            catch (NoRights ex)
            {
                // The error is passed to HandlePrivilgeError, and false tells the caller to drop
                // the change.
                HandlePrivilgeError(ex);
                return false;
            }
        }

        /// <summary>
        /// Before archiving, releases all stock allocated by items that control stock products. The
        /// items are read fresh from the database, so in-memory changes are ignored.
        /// </summary>
        public override void Delete()
        {
            // all SO items which claim some stock must de-allocate it


            if (HasPrivs(TConst.ePriv.CanDeleteSalesOrder) == false)
            {
                throw new NoRights("Cannot delete Sales Orders, you do not have the correct privileges");
            }

            List<Garrora.Stock.StockDifferenceProcessor.DifferenceContainer> diffs = new List<Garrora.Stock.StockDifferenceProcessor.DifferenceContainer>();

            foreach (TSalesOrderItem item in TSalesOrderItem.GetListBySOID(this.ID))
            {
                // Only stock-type products whose allocation controls stock and still holds a
                // positive quantity are released. Other lines are left alone.
                if (item.ProductAllocation != null && item.ControlsStock && item.Product.ProductType == TProduct.eProductType.Stock && item.AllocatedQuantity > 0.0m)
                {
                    diffs.Add(new Garrora.Stock.StockDifferenceProcessor.DifferenceContainer(item));
                }
            }

            // A single GUID tags every de-allocation from this delete as one batch.
            string deleteUser = System.Guid.NewGuid().ToString();

            foreach (Garrora.Stock.StockDifferenceProcessor.DifferenceContainer d in diffs)
            {
                // Each container's allocations are released in full against the item, under this
                // order's table and ID, with the item's table name taken from the metadata of its
                // runtime type.
                Garrora.Stock.Items.StockRoutines.DeAllocateAll(d.ProductAllocation.StockControl_GetAllocatedQtyForProductID(d.PA_ProductID), d.StockAllocations, TConst.ObjectMetadata[d.Item.GetType()].DatabaseTable, d.Item.ID, DatabaseTableName, ((TSalesOrderItem)d.Item).SOID, deleteUser, d.ProductAllocation.ID, true);

            }

            // base.Delete runs only after every release has finished, so an exception during a
            // release stops the order from being archived.
            base.Delete();
        }

        #region ISuperBase Members

        protected override TBase.eDeleteMethod DeleteMethod()
        {
            // Deleting archives the record rather than removing it.
            return eDeleteMethod.Archive;
        }

        #endregion

        public List<Garrora.Stock.StockDifferenceProcessor.DifferenceContainer> ProductAllocationsSnapshot
        {
            get { return _productAllocations; }
        }

        public override eState State
        {
            get
            {
                return base.State;
            }
            set
            {
                // The snapshot is taken only on an actual change into Edit, so re-entering Edit
                // does not overwrite the baseline taken at the start of editing.
                bool Changed = base.State != value;
                base.State = value;
                // & on two bool values evaluates both sides, and both are plain values here, so it
                // behaves like &&.
                if (value == eState.Edit & Changed)
                {
                    // The list is reused across edits and cleared rather than replaced, so
                    // ProductAllocationsSnapshot keeps returning the same instance.
                    if (_productAllocations == null)
                    {
                        _productAllocations = new List<Garrora.Stock.StockDifferenceProcessor.DifferenceContainer>();
                    }
                    else
                    {
                        _productAllocations.Clear();
                    }
                   

                    // Reading Items_IncludingDeleted here loads the items if they are not loaded
                    // yet, so entering Edit can cost a query.
                    foreach (TSalesOrderItem i in Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                    {
                        if (i.ControlsStock && i.ProductAllocation != null)
                        {
                            _productAllocations.Add(new Garrora.Stock.StockDifferenceProcessor.DifferenceContainer(i));
                        }
                        
                    }
                }
            }
        }

        /// <summary>
        /// Saves the order. For non-templates it first processes stock differences against the Edit
        /// snapshot and, when AutoDespatch is on, sets dispatched quantities. Next it saves a
        /// user-owned delivery address, writes the order row (retrying the number on clashes for
        /// drafts), then saves items, documents, classifications and groups.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            if (!IsTemplate)
            {
                //this allocates stock for new items, calls SalesOrderItem.Update(), only creates new ProductAllocation records if there is the need..
                Garrora.Stock.StockDifferenceProcessor.ProcessStockChanges(AutoAllocateStock, this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted).ToList<Interfaces.IHasStockAllocation>(), ProductAllocationsSnapshot);

                if (AutoDespatch == true)
                {
                    // Every live item is marked changed, so its dispatched quantity is saved with
                    // it.
                    foreach (TSalesOrderItem item in Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                    {
                        item.SomethingChanged = true;
                        // The checks run in this order, and the first match wins: no allocation,
                        // then a line with V3ID above zero that does not control stock, then no
                        // product, then the product type. Product types other than Stock and
                        // NonStock keep their dispatched quantity.
                        if (item.ProductAllocation == null)
                        {
                            item.DispatchedStockQty = item.Quantity;
                        }
                        else if (item.V3ID > 0 && item.ControlsStock == false)
                        {
                            item.DispatchedStockQty = item.Quantity;
                        }
                        else if (item.Product == null)
                        {
                            item.DispatchedStockQty = item.Quantity;
                        }
                        else if (item.Product.ProductType == TProduct.eProductType.Stock)
                        {
                            // Cleared so AllocatedQuantity reflects the allocations just processed
                            // above.
                            item.ProductAllocation.StockAllocations_CACHED = false;
                            // Stock products are dispatched only up to the quantity actually
                            // allocated. Everything else is dispatched in full.
                            item.DispatchedStockQty = item.AllocatedQuantity;
                        }
                        else if (item.Product.ProductType == TProduct.eProductType.NonStock)
                        {
                            item.DispatchedStockQty = item.Quantity;
                        }

                    }
                }
            }

            // Passed by reference to DoUpdate and written back after a successful update.
            int trackUpdateVersion = VersionNumber;
            int tempID = 0;
            ArrayList updateValues = new ArrayList();


            //delete address object if no longer needed ( when user checked 'From below address' and address isn't used)
            if (_DeliveryAddress != null && UseUserDeliveryAddress == true)
            {
                // | evaluates both reads, and the block runs when the address has changed or has
                // been deleted in memory.
                if (_DeliveryAddress.SomethingChanged | _DeliveryAddress.InMemoryDeleted)
                {
                    if (_DeliveryAddress.SomethingChanged == true && _DeliveryAddress.InMemoryDeleted == false)
                    {
                        if (_DeliveryAddress.ID <= 0)
                        {
                            // An address with no saved ID is added first, so Update has a record
                            // to write.
                            _DeliveryAddress.Add_WithoutSiteRef();
                        }
                        _DeliveryAddress.Update();
                    }
                    if (_DeliveryAddress.ID > 0 && _DeliveryAddress.InMemoryDeleted == true)
                    {
                        // A saved address deleted in memory is deleted in the database. An unsaved
                        // one is simply not written.
                        _DeliveryAddress.Delete();
                    }
                }
            }

            // Drafts are written even when nothing has changed.
            if (SomethingChanged | isDraft)
            {
                //generate sales order numbers
                if (SONumber == 0 && IsTemplate == false)
                {
                    // Assigned through the setter, so the new number goes through change checks
                    // before it is written.
                    SONumber = GetNexTSalesOrderNumber();
                }

                // Repeats until the base update returns an ID. A draft save that hits a
                // duplicate-number key violation takes a fresh number and retries; a non-draft
                // save rethrows instead.
                do
                {
                    // The column list is rebuilt on each pass, so a retry writes the newly chosen
                    // SONumber.
                    updateValues.Clear();
                    updateValues.Add(new columnInfo("CompanyID", _CompanyID));
                    //only write addresses if no 'virtual' address is stored
                    if (string.IsNullOrEmpty(v3InvoiceAddress))
                    {
                        updateValues.Add(new columnInfo("SOInvoiceAddressID",_SOInvoiceAddressID));
                    }
                    if (string.IsNullOrEmpty(v3DeliveryAddress))
                    {
                        if (DeliveryAddress == null)
                        {
                            // A null DeliveryAddress, which includes the -1 ID case, writes 0.
                            updateValues.Add(new columnInfo("DeliveryAddressID", 0));
                        }
                        else
                        {
                            updateValues.Add(new columnInfo("DeliveryAddressID", DeliveryAddress.ID));
                        }
                    }

                    updateValues.Add(new columnInfo("SONumber", SONumber));
                    updateValues.Add(new columnInfo("Prefix", this.Prefix));
                    updateValues.Add(new columnInfo("SODate", _SODate));
                    updateValues.Add(new columnInfo("OurRef", OurRef));
                    updateValues.Add(new columnInfo("CustomerRef", CustomerRef));
                    updateValues.Add(new columnInfo("CurrencyID", _CurrencyID));
                    updateValues.Add(new columnInfo("ExchangeRate", _ExchangeRate));
                    updateValues.Add(new columnInfo("ExchangeRateDate", _ExchangeRateDate));
                    updateValues.Add(new columnInfo("Carriage", _Carriage));
                    // Totals are recalculated at save time, so the stored totals match the items
                    // being saved.
                    updateValues.Add(new columnInfo("TotalNett", TotalNettCalculated));
                    updateValues.Add(new columnInfo("TotalTax", TotalTaxCalculated));
                    updateValues.Add(new columnInfo("RoundItemTax", _RoundItemTax));
                    updateValues.Add(new columnInfo("CarriageTaxCodeID", _CarriageTaxCodeID));
                    updateValues.Add(new columnInfo("CarriageTaxRate", _CarriageTaxRate));
                    updateValues.Add(new columnInfo("CarriageTaxAmount", _CarriageTaxAmount));
                    updateValues.Add(new columnInfo("CarriageTaxAmountNotRounded", _CarriageTaxAmountNotRounded));
                    updateValues.Add(new columnInfo("DespatchDate", _DespatchDate));
                    updateValues.Add(new columnInfo("Terms", _Terms));
                    updateValues.Add(new columnInfo("NettMonthly", _NettMonthly));
                    updateValues.Add(new columnInfo("CategoryClassificationID", _CategoryClassificationID));
                    updateValues.Add(new columnInfo("OrderCancelled", _OrderCancelled));
                    updateValues.Add(new columnInfo("Commissioned", _Commissioned));
                    updateValues.Add(new columnInfo("CarriageNominalCode2", CarriageNominalCode));
                    updateValues.Add(new columnInfo("ResponsibleContactID", ResponsibleContactID));
                    updateValues.Add(new columnInfo("AutoAllocateStock", AutoAllocateStock));
                    updateValues.Add(new columnInfo("v3InvoiceAddress", v3InvoiceAddress));
                    updateValues.Add(new columnInfo("v3DeliveryAddress", v3DeliveryAddress));
                    updateValues.Add(new columnInfo("Sage200CarriageCostCentre", _Sage200CarriageCostCentre));
                    updateValues.Add(new columnInfo("Sage200CarriageDept", _Sage200CarriageDept));
                    updateValues.Add(new columnInfo("GroupedView", GroupedView));
                    updateValues.Add(new columnInfo("AutoDespatch", AutoDespatch));
                    updateValues.Add(new columnInfo("IsTemplate", IsTemplate));
                    updateValues.Add(new columnInfo("TemplateDescription", TemplateDescription));
                    if (IsTemplate == true)
                    {
                        updateValues.Add(new columnInfo("TemplateGUID", TemplateGUID));
                    }
                    else
                    {
                        // Only templates keep a GUID in the database. Copies from a template store
                        // an empty GUID.
                        updateValues.Add(new columnInfo("TemplateGUID", ""));
                    }

                    try
                    {
                        tempID = base.DoUpdate(updateValues, ref trackUpdateVersion, isDraft);
                        VersionNumber = trackUpdateVersion;
                        // A non-zero ID from DoUpdate ends the retry loop.
                        ID = tempID;
                    }
                    catch (GarroraKeyViolation ex)
                    {
                        if (!isDraft)
                        {
                            throw ex;
                        }
                        string trackSONumber = SONumber.ToString();
                        // GetNexTSalesOrderNumber reads the highest live number again, so each
                        // retry sees orders saved in the meantime.
                        SONumber = GetNexTSalesOrderNumber();
                        TDebug.Write("Non-unique SONumber Exception");
                        TDebug.Write("   SONumber was: [" + trackSONumber + "], trying [" + SONumber.ToString() + "].");
                    }
                }
                while (tempID == 0);
            }

            // Items are renumbered before saving, so stored orders are always 1..n.
            NormaliseItemOrder();

            //Updating Child's of SalesOrder recursively
            if (this._Items_IncludingDeleted != null)
            {
                foreach (TSalesOrderItem item in this._Items_IncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }
                        // SOID is set on every save, so items of a new order pick up the ID that
                        // was just assigned.
                        item.SOID = this.ID;
                        item.Update();
                    }

                    // Items deleted in memory are deleted in the database only if they were saved.
                    // Unsaved ones are simply dropped.
                    if (item.ID > 0 & item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            //Updating Child's of SalesOrder recursively
            if (this._DocumentsIncludingDeleted != null)
            {
                foreach (TDocument doc in this._DocumentsIncludingDeleted)
                {
                    // This list uses SomethingChanged, while the no-data list below uses
                    // SomethingChangedDeep, and the two lists call different Add overloads.
                    if (doc.SomethingChanged && !doc.InMemoryDeleted)
                    {
                        if (doc.ID <= 0)
                        {
                            doc.Add();
                        }
                        doc.ForeignID = this.ID;
                        doc.ForeignTable = DatabaseTableName;
                        doc.Update();
                    }

                    if (doc.ID > 0 & doc.InMemoryDeleted)
                    {
                        doc.Delete();
                    }
                }
            }
            // Documents loaded without data are saved on their own, with the same add, update and
            // delete rules.
            if (this._DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument doc in this._DocumentsNoDataIncludingDeleted)
                {
                    if (doc.SomethingChangedDeep && !doc.InMemoryDeleted)
                    {
                        if (doc.ID <= 0)
                        {
                            doc.Add(false);
                        }
                        doc.ForeignID = this.ID;
                        doc.ForeignTable = DatabaseTableName;
                        doc.Update();
                    }

                    if (doc.ID > 0 & doc.InMemoryDeleted)
                    {
                        doc.Delete();
                    }
                }
            }

            if (this._ClassificationContainer != null)
            {
                // Both the plain links and the links including defaults are saved.
                Garrora.Data.TClassificationLink.SaveMethod(this.ClassificationContainer.Classifications);
                Garrora.Data.TClassificationLink.SaveMethod(this.ClassificationContainer.ClassificationsIncludingDefaults);
            }

            // Groups are normalised and re-pointed at this order's current ID before saving. A new
            // order's groups were created before it had an ID.
            if (this._ItemGroups_IncludingDeleted != null)
            {
                // Groups are renumbered before saving, so the stored orders are 1..n.
                NormaliseGroupOrder();
                foreach (TItemGroup group in this._ItemGroups_IncludingDeleted)
                {
                    if(!group.InMemoryDeleted && group.ForeignTable != DatabaseTableName)
                        group.ForeignTable = DatabaseTableName;

                    if (!group.InMemoryDeleted && group.ForeignID != this.ID)
                        group.ForeignID = this.ID;

                    // Changed live groups are added if unsaved and then updated. Saved groups
                    // deleted in memory are deleted below.
                    if (group.SomethingChangedDeep && !group.InMemoryDeleted)
                    {
                        if (group.ID <= 0)
                        {
                            group.Add(false);
                        }
                        group.Update();
                    }

                    if (group.ID > 0 & group.InMemoryDeleted)
                    {
                        group.Delete();
                    }
                }
            }
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
        {
            try
            {
                // Each column is read with AssignValue, and the current field value is passed to
                // it for its type.
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _SOInvoiceAddressID = AssignValue(_SOInvoiceAddressID, dr["SOInvoiceAddressID"]);
                _DeliveryAddressID = AssignValue(_DeliveryAddressID, dr["DeliveryAddressID"]);
                _SONumber = AssignValue(_SONumber, dr["SONumber"]);
                _Prefix = AssignValue(_Prefix, dr["Prefix"]);
                _SODate = AssignValue(_SODate, dr["SODate"]);
                _OurRef = AssignValue(_OurRef, dr["OurRef"]);
                _CustomerRef = AssignValue(_CustomerRef, dr["CustomerRef"]);
                _CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
                _ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);
                _ExchangeRateDate = AssignValue(_ExchangeRateDate, dr["ExchangeRateDate"]);
                _Carriage = AssignValue(_Carriage, dr["Carriage"]);
                // These stored totals are what TotalNettStored, TotalTaxStored and
                // TotalGrossStored return until the next reload.
                _TotalNettStored = AssignValue(_TotalNettStored, dr["TotalNett"]);
                _TotalTaxStored = AssignValue(_TotalTaxStored, dr["TotalTax"]);
                _RoundItemTax = AssignValue(_RoundItemTax, dr["RoundItemTax"]);
                _CarriageTaxCodeID = AssignValue(_CarriageTaxCodeID, dr["CarriageTaxCodeID"]);
                _CarriageTaxRate = AssignValue(_CarriageTaxRate, dr["CarriageTaxRate"]);
                _CarriageTaxAmount = AssignValue(_CarriageTaxAmount, dr["CarriageTaxAmount"]);
                _CarriageTaxAmountNotRounded = AssignValue(_CarriageTaxAmountNotRounded, dr["CarriageTaxAmountNotRounded"]);
                _DespatchDate = AssignValue(_DespatchDate, dr["DespatchDate"]);
                _Terms = AssignValue(_Terms, dr["Terms"]);
                _NettMonthly = AssignValue(_NettMonthly, dr["NettMonthly"]);
                _CategoryClassificationID = AssignValue(_CategoryClassificationID, dr["CategoryClassificationID"]);
                _OrderCancelled = AssignValue(_OrderCancelled, dr["OrderCancelled"]);
                _Commissioned = AssignValue(_Commissioned, dr["Commissioned"]);
                _CarriageNominalCode = AssignValue(_CarriageNominalCode, dr["CarriageNominalCode2"]);
                _ResponsibleContactID = AssignValue(_ResponsibleContactID, dr["ResponsibleContactID"]);
                _AutoAllocateStock = AssignValue(_AutoAllocateStock, dr["AutoAllocateStock"]);
                _v3InvoiceAddress = AssignValue(_v3InvoiceAddress, dr["v3InvoiceAddress"]);
                _v3DeliveryAddress = AssignValue(_v3DeliveryAddress, dr["v3DeliveryAddress"]);

                //Templates
                _IsTemplate = AssignValue(_IsTemplate, dr["IsTemplate"]);
                _TemplateDescription = AssignValue(_TemplateDescription, dr["TemplateDescription"]);
                _TemplateGUID = AssignValue(_TemplateGUID, dr["TemplateGUID"]);

                //Specific Addons
                _Sage200CarriageCostCentre = TBase.AssignValue(_Sage200CarriageCostCentre, dr["Sage200CarriageCostCentre"]);
                _Sage200CarriageDept = TBase.AssignValue(_Sage200CarriageDept, dr["Sage200CarriageDept"]);

                _GroupedView = TBase.AssignValue(_GroupedView, dr["GroupedView"]);
                _AutoDespatch = TBase.AssignValue(_AutoDespatch, dr["AutoDespatch"]);
            }
            catch (IndexOutOfRangeException ioore)
            {
                // A missing column stops the reads at that point. Fields read before it keep their
                // values, and later ones keep their defaults.
                TBase.MissingColumnError(DatabaseTableName, ioore.Message);
            }
        }

        #region Creations
        public TJob CreateJob(eCreateJobGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage)
        {
            // Passes every live item of the order.
            return this.CreateJob(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted), grouping, onlySelected, includeCarriage, mergeCarriage);
        }
        /// <summary>
        /// Creates, saves and links a job sheet from the given items. The onlySelected flag is not
        /// read here. Carriage goes into the job's carriage field when merged, or becomes a
        /// separate item when not merged. The noItems and splitTimeMatMisc groupings add no items.
        /// </summary>
        public TJob CreateJob(List<TSalesOrderItem> soItems, eCreateJobGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage)
        {
            TJob job = new TJob();
            // The job is put into add state before any field is set.
            job.Add();

            job.OrderRef = this.CustomerRef;
            job.JobRef = this.OurRef;
            
            //set job active for any linking done in job.update.
            //Has to be done here - done in isvalid stage before this causes object to be saved in draft!
            job.SomethingChanged = true;

            if (Settings.Grouping.RetainGrouping_SO_JOB)
            {
                // The order's grouped view is carried over only when lines are copied one by one.
                if (grouping == eCreateJobGrouping.seperately)
                {
                    job.GroupedView = this.GroupedView;
                }
            }

            job.StartDate = DateTime.Today;
            // The creator is the contact matched to the current user.
            job.CreatedByContactID = Utils.GetContactIDFromUserID(TBase.GetUserInfo().UserID);

            if (this.Company != null)
            {
                job.CompanyID = this.Company.ID;
                // Company job notes are applied after CompanyID is set.
                job.ApplyCompanyJobNotes(false);
                job.InvoiceCompanyID = this.Company.ID;
                job.LocationCompanyID = Company.ID;

                if (this.Company.MainAddress != null)
                {
                    job.LocationAddressID = this.Company.MainAddress.ID;
                }
            }

            if (this.DeliveryAddress != null)
            {
                // A delivery address overrides the company main address as the job location.
                job.LocationAddressID = this.DeliveryAddressID;
            }

            // Location notes are applied after the final location address is chosen, so they
            // follow the delivery address when there is one.
            job.ApplyLocationAddressJobNotes(false);

            // The job takes this order's currency, rate and rate date, not the currency's current
            // rate.
            job.Currency = this.Currency;
            job.ExchangeRate = this.ExchangeRate;
            job.ExchangeRateDate = this.ExchangeRateDate;

            // Tax codes come from the job's company. They are applied before carriage is merged,
            // so a merged carriage then takes this order's carriage tax code instead.
            if (job.Company != null)
            {
                //we're linking from SOs here, so we get the taxcode ID's set for from the settings in sales company
                int calloutTaxCode;
                int carriageTaxCode;
                calloutTaxCode = job.Company.CalloutVATCode;
                carriageTaxCode = job.Company.CarriageVATCode;

                job.CalloutTaxCodeID = TTaxCode.GetIDFromCode(calloutTaxCode);
                job.CarriageTaxCodeID = TTaxCode.GetIDFromCode(carriageTaxCode);
            }

            // & evaluates both flags. Carriage goes into the job's own carriage field only when it
            // is both included and merged.
            if (mergeCarriage & includeCarriage)
            {
                job.Carriage = this.Carriage;
                job.CarriageTaxCodeID = this.CarriageTaxCodeID;
            }

            if (grouping == eCreateJobGrouping.singleItem)
            {
                // The single line includes carriage only when carriage is included but not merged.
                this.AddItemsAsSingleItemToExistingJob(soItems, job, Settings.SalesOrders.JobCreation.SingleItemText, true, (!mergeCarriage & includeCarriage));
            }
            else if (grouping == eCreateJobGrouping.seperately)
            {
                foreach (TSalesOrderItem i in soItems)
                {
                    this.AddSOItemToJob(i, job);
                }

                if (!mergeCarriage & includeCarriage)
                {
                    this.AddCarriageItemToExistingJob(job);
                }
            }
            // The job is saved before linking, so it has an ID for the links.
            job.Update();

            // The job is linked only after it is saved, so the linker has the job's ID.
            new TLinker(this, job, TLinker.eLinkReason.CreateJobFromSO);

            // Projects linked to this order are also linked to the new job.
            foreach (TBase b in TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ProjectSO))
            {
                // Projects linked to this order for ProjectSO are linked to the job with the
                // ProjectJS reason.
                new TLinker(b, job, TLinker.eLinkReason.ProjectJS);
            }

            return job;
        }

        public TPurchaseOrder CreatePO()
        {
            TPurchaseOrder po = new TPurchaseOrder();
            // The purchase order gets no lines from this order. Only its title, date and prefix
            // are set before it is saved.
            po.Add();

            po.SomethingChanged = true;
            po.Title = "";
            po.OrderDate = DateTime.Today;
            po.Prefix = Settings.PurchaseOrders.Defaults.DefaultPrefix;
            po.Update();

            new TLinker(this, po, TLinker.eLinkReason.CreatePOFromSO);

            foreach (TBase b in TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ProjectSO))
            {
                try
                {
                    // A GarroraKeyViolation while linking a project is ignored, so the method
                    // still returns the purchase order.
                    new TLinker(b, po, TLinker.eLinkReason.ProjectPO);
                }
                catch (GarroraKeyViolation)
                {
                }
            }
            return po;
        }

        public TInvoice CreateInvoice(eCreateInvoiceGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage)
        {
            // Passes every live item of the order.
            return this.CreateInvoice(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted), grouping, onlySelected, includeCarriage, mergeCarriage);
        }
        /// <summary>
        /// Creates, saves and links an invoice in the same way as CreateJob. The order's Terms and
        /// NettMonthly are applied after the company's, so they take precedence. The carriage tax
        /// code and rate are copied whether or not carriage is included.
        /// </summary>
        public TInvoice CreateInvoice(List<TSalesOrderItem> soItems, eCreateInvoiceGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage)
        {
            TInvoice inv = new TInvoice();
            inv.Add();
            // The invoice is marked changed straight away, as with jobs, so it is saved as active.
            inv.SomethingChanged = true;
            inv.Commissioned = Commissioned;
            inv.InvoiceDate = DateTime.Today;

            inv.OrderReference = this.CustomerRef;
            inv.InvoiceReference = this.OurRef;          
            inv.DespatchDate = DespatchDate;

            // Notes are copied only when the setting is on and the order has notes, so an empty
            // note never replaces the invoice's own.
            if(Settings.Invoices.Creation.CopyNotesFromSalesOrders)
            {
                if(!string.IsNullOrEmpty(Notes))
                    inv.Notes = Notes;
            }

            if (Settings.Grouping.RetainGrouping_SO_INV)
            {
                if (grouping == eCreateInvoiceGrouping.seperately)
                {
                    inv.GroupedView = this.GroupedView;
                }
            }

            if (this.Company != null)
            {
                inv.CompanyID = this.Company.ID;

                // The invoice address is the company's invoice address, or its main address if
                // there is none. The order's SO address is not used.
                if (this.Company.InvoiceAddress != null)
                {
                    inv.InvoiceAddressID = this.Company.InvoiceAddress.ID;
                }
                else if (this.Company.MainAddress != null)
                {
                    inv.InvoiceAddressID = this.Company.MainAddress.ID;
                }

                inv.Terms = this.Company.Terms;
                inv.NettMonthly = this.Company.NettMonthly;
            }

            if (this.DeliveryAddress != null) 
            {
                // The test reads DeliveryAddress, which returns the parsed object while free text
                // is set, but only the stored ID is copied.
                inv.DeliveryAddressID = this.DeliveryAddressID;
            }

            inv.Currency = this.Currency;
            inv.ExchangeRate = this.ExchangeRate;
            inv.ExchangeRateDate = this.ExchangeRateDate;
            inv.Terms = this.Terms;
            inv.NettMonthly = this.NettMonthly;

            if (mergeCarriage & includeCarriage)
            {
                inv.Carriage = this.Carriage;
                inv.CarriageNominalCode = this.CarriageNominalCode;
                inv.Sage200CarriageCostCentre = this.Sage200CarriageCostCentre;
                inv.Sage200CarriageDept = this.Sage200CarriageDept;
            }
            // The rate is copied after the code, so this order's rate replaces whatever the code
            // would give.
            inv.CarriageTaxCodeID = this.CarriageTaxCodeID;
            inv.CarriageTaxRate = this.CarriageTaxRate;

            if (grouping == eCreateInvoiceGrouping.singleItem)
            {
                this.AddItemsAsSingleItemToExistingInvoice(soItems, inv, Settings.SalesOrders.InvoiceCreation.SingleItemText, true, (!mergeCarriage & includeCarriage));
            }
            else if (grouping == eCreateInvoiceGrouping.seperately)
            {
                foreach (TSalesOrderItem i in soItems)
                {
                    this.AddSOItemToInvoice(i, inv);
                }

                if (!mergeCarriage & includeCarriage)
                {
                    this.AddCarriageItemToExistingInvoice(inv);
                }
            }
            // The invoice is saved before the links below are made.
            inv.Update();

            new TLinker(this, inv, TLinker.eLinkReason.CreateInvFromSO);

            foreach (TBase b in TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ProjectSO))
            {
                // Projects linked to this order for ProjectSO are linked to the invoice with the
                // ProjectINV reason.
                new TLinker(b, inv, TLinker.eLinkReason.ProjectINV);
            }

            // Quotes that this order was created from are linked to the new invoice as well.
            foreach (TBase b in TLinker.GetListOfLinkedObjects(typeof(TQuote), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.CreateSOFromQuote))
            {
                new TLinker(b, inv, TLinker.eLinkReason.CreateInvFromQuote);
            }

            return inv;
        }



        //add single item after selecting from dialog before adding
        public void AddItemsToExistingInvoice(List<TSalesOrderItem> soItems, TInvoice invoice)
        {
            // The default form reloads, saves and links the invoice.
            AddItemsToExistingInvoice(soItems, invoice, true);
        }

        /// <summary>
        /// When updateInvoice is false, the caller must save the invoice, because the link is
        /// created here regardless.
        /// </summary>
        public void AddItemsToExistingInvoice(List<TSalesOrderItem> soItems, TInvoice invoice, bool updateInvoice)
        {
            if (updateInvoice == true)
            {
                // Reloads first, so lines are added to the latest saved invoice.
                invoice.Reload();
            }

            invoice.Lock(true);

            foreach (TSalesOrderItem i in soItems)
            {
                this.AddSOItemToInvoice(i, invoice);
            }

            // Marked changed, so the next save writes the new lines.
            invoice.SomethingChanged = true;

            if (updateInvoice == true)
            {
                invoice.Update();
            }
            // Linked even if the invoice was not saved here.
            new TLinker(this, invoice, TLinker.eLinkReason.CreateInvFromSO);


        }

        public void AddItemsToExistingJob(List<TSalesOrderItem> soItems, TJob job)
        {
            // The default form reloads, saves and links the job.
            AddItemsToExistingJob(soItems, job, true);
        }
        public void AddItemsToExistingJob(List<TSalesOrderItem> soItems, TJob job, bool updateJob)
        {
            if (updateJob == true)
            {
                job.Reload();
            }

            job.Lock(true);

            foreach (TSalesOrderItem i in soItems)
            {
                this.AddSOItemToJob(i, job);
            }

            job.SomethingChanged = true;

            if (updateJob == true)
            {
                job.Update();
            }

            new TLinker(this, job, TLinker.eLinkReason.CreateJobFromSO);
        }

        public void AddCarriageItemToExistingInvoice(TInvoice invoice)
        {
            AddCarriageItemToExistingInvoice(invoice, true);
        }
        public void AddCarriageItemToExistingInvoice(TInvoice invoice, bool updateInvoice)
        {
            invoice.Lock(false);
            invoice.SomethingChanged = true;

            TInvoiceItem item = new TInvoiceItem();
            // The invoice adds the line before its fields are set, as AddItemGroup does for
            // groups.
            invoice.AddItem(item);
            item.Markup = 0;
            item.Quantity = 1;
            item.Price = this.Carriage;
            item.Description = "Carriage";
            item.Description_Formatted = "Carriage";
            // The line has markup 0 and quantity 1, so its price equals the carriage. For example,
            // prefix SO- and number 105 give the PartRef SO SO-105.
            item.PartRef = "SO " + this.FullSONumber;

            if (updateInvoice == true)
            {
                invoice.Update();
            }

            new TLinker(this, invoice, TLinker.eLinkReason.CreateInvFromSO);
        }

        public void AddCarriageItemToExistingJob(TJob job)
        {
            AddCarriageItemToExistingJob(job, true);
        }
        public void AddCarriageItemToExistingJob(TJob job, bool updateJob)
        {
            job.Lock(false);
            job.SomethingChanged = true;

            TJobItem item = new TJobItem();
            job.AddItem(item, eItemType.Material);
            item.Markup = 0;
            // The job line is dated with the order date.
            item.ItemDate = SODate;
            item.Quantity = 1;
            item.Price = this.Carriage;
            item.Description = "Carriage";
            item.Description_Formatted = "Carriage";
            item.PartRef = "SO " + this.FullSONumber;

            if (updateJob == true)
            {
                job.Update();
            }

            // The link is made whether or not the job was saved here.
            new TLinker(this, job, TLinker.eLinkReason.CreateJobFromSO);
        }

        /// <summary>
        /// Copies one order line onto an invoice. For a product line, a new allocation is made that
        /// never controls stock itself; it points at whichever record controls the stock, so the
        /// stock is not allocated twice.
        /// </summary>
        private void AddSOItemToInvoice(TSalesOrderItem soItem, TInvoice inv)
        {
            TInvoiceItem item = new TInvoiceItem();
            inv.AddItem(item, null, null, false);
            // The invoice's AddItem is called with normalisation off, so the order's item order is
            // kept.
            item.ItemOrder = soItem.ItemOrder;
            item.TaxCodeID = soItem.TaxCodeID;
            item.Description = soItem.Description;
            item.Description_Formatted = soItem.Description_Formatted;
            item.PartRef = soItem.PartRef;
            item.CommissionRate = soItem.CommissionRate;
            item.ItemOrder = soItem.ItemOrder;
            item.CostEach = soItem.CostEach;
            item.Markup = soItem.Markup;
            item.UnitOfSale = soItem.UnitOfSale;
            item.ItemDate = soItem.ItemDate;
            item.SageNominalCode = soItem.SageNominalCode;
            item.Sage200CostCentre = soItem.Sage200CostCentre;
            item.Sage200Dept = soItem.Sage200Dept;

            // Without an allocation only the quantity is copied. With one, the quantity goes onto
            // the new allocation instead.
            if (soItem.ProductAllocation == null)
            {
                item.Quantity = soItem.Quantity;
            }
            else
            {
                item.ProductAllocation = new TProductAllocation();
                item.ProductAllocation.Add();
                item.ProductAllocation.ParentObject = item;
                item.ProductAllocation.ControlsStock = false;
                if (soItem.ProductAllocation.ControlsStock)
                {
                    item.ProductAllocation.StockControllerID = this.ID;
                    item.ProductAllocation.StockControllerTable = DatabaseTableName;
                    item.ProductAllocation.StockControllerItemID = soItem.ID;
                }
                else
                {
                    //pointing to the controller of the item.ProductAllocation
                    item.ProductAllocation.StockControllerID = soItem.ProductAllocation.StockControllerID;
                    item.ProductAllocation.StockControllerTable = soItem.ProductAllocation.StockControllerTable;
                    item.ProductAllocation.StockControllerItemID = soItem.ProductAllocation.StockControllerItemID;
                }
                item.ProductAllocation.ProductID = soItem.ProductAllocation.ProductID;
                item.ProductAllocation.Quantity = soItem.ProductAllocation.Quantity;
                // The allocation is saved straight away, so its ID can be stored on the invoice
                // line.
                item.ProductAllocation.Update();
                item.ProductAllocationID = item.ProductAllocation.ID;
            }

            item.Price = soItem.Price;
            item.AccountsDepartment = soItem.AccountsDepartment;

            // Groups are matched on the invoice by description; a new group is created only when
            // none matches.
            if(Settings.Grouping.RetainGrouping_SO_INV)
            {
                if (soItem.ItemGroup != null && soItem.ItemGroup.Description != null)
                {
                    // Groups are matched by equal description, so two order groups with the same
                    // description end up in one invoice group.
                    TItemGroup g = inv.ItemGroups.Find(o => o.Description != null && o.Description == soItem.ItemGroup.Description);
                    if (g == null)
                    {
                        g = inv.AddItemGroup(false);
                        g.Description = soItem.ItemGroup.Description;
                        g.Qty = soItem.ItemGroup.Qty;
                        g.Order = soItem.ItemGroup.Order;
                    }
                    item.GroupID = g.ID;
                }
            }
            else
            {
                //if retain linker is off, it will be normalised to 'no group', but if it remains on we need to restore the quantities as grouping is incorporated
                if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                {
                    if (soItem.ItemGroup != null && soItem.ItemGroup.Description != null)
                    {
                        // Without retained grouping, the group quantity is folded into the line.
                        // For example, qty 2 in a group of 3 becomes 6.
                        item.Quantity = item.Quantity * soItem.ItemGroupQty.Value;
                    }
                }
            }

            // Each order line is linked to the invoice line made from it.
            new TLinker(soItem, item, TLinker.eLinkReason.CreateInvFromSO);
        }

        private void AddSOItemToJob(TSalesOrderItem soItem, TJob job)
        {
            TJobItem item = new TJobItem();
            job.AddItem(item, eItemType.Material, null, null, false, true);
            item.ItemOrder = soItem.ItemOrder;
            item.TaxCodeID = soItem.TaxCodeID;
            item.Description = soItem.Description;
            item.Description_Formatted = soItem.Description_Formatted;
            item.PartRef = soItem.PartRef;
            // Unlike the invoice copy, commission rate, nominal codes and accounts department are
            // not copied onto job lines.
            item.CostEach = soItem.CostEach;
            item.Markup = soItem.Markup;
            item.UnitOfSale = soItem.UnitOfSale;
            item.ItemDate = soItem.ItemDate;

            if (soItem.ProductAllocation == null)
            {
                item.Quantity = soItem.Quantity;
            }
            else
            {
                item.ProductAllocation = new TProductAllocation();
                item.ProductAllocation.Add();
                item.ProductAllocation.ParentObject = item;
                item.ProductAllocation.ControlsStock = false;
                if (soItem.ProductAllocation.ControlsStock == true)
                {
                    item.ProductAllocation.StockControllerID = this.ID;
                    item.ProductAllocation.StockControllerTable = DatabaseTableName;
                    item.ProductAllocation.StockControllerItemID = soItem.ID;
                }
                else
                {
                    item.ProductAllocation.StockControllerID = soItem.ProductAllocation.StockControllerID;
                    item.ProductAllocation.StockControllerTable = soItem.ProductAllocation.StockControllerTable;
                    item.ProductAllocation.StockControllerItemID = soItem.ProductAllocation.StockControllerItemID;
                }
                item.ProductAllocation.ProductID = soItem.ProductAllocation.ProductID;
                item.ProductAllocation.Quantity = soItem.ProductAllocation.Quantity;
                item.ProductAllocation.Update();
                item.ProductAllocationID = item.ProductAllocation.ID;
            }

            item.Price = soItem.Price;

            if (Settings.Grouping.RetainGrouping_SO_JOB)
            {
                if (soItem.ItemGroup != null && soItem.ItemGroup.Description != null)
                {
                    TItemGroup g = job.ItemGroups.Find(o => o.Description != null && o.Description == soItem.ItemGroup.Description);
                    if (g == null)
                    {
                        g = job.AddItemGroup(false);
                        g.Description = soItem.ItemGroup.Description;
                        g.Qty = soItem.ItemGroup.Qty;
                        g.Order = soItem.ItemGroup.Order;
                    }
                    item.GroupID = g.ID;
                }
            }
            else
            {
                //if retain linker is off, it will be normalised to 'no group', but if it remains on we need to restore the quantities as grouping is incorporated
                if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                {
                    if (soItem.ItemGroup != null && soItem.ItemGroup.Description != null)
                    {
                        // The same quantity folding as for invoices: quantity 2 in a group of 3
                        // becomes 6.
                        item.Quantity = item.Quantity * soItem.ItemGroupQty.Value;
                    }
                }

            }

            // Each order line is linked to the job line made from it.
            new TLinker(soItem, item, TLinker.eLinkReason.CreateJobFromSO);
        }

        public void AddItemsAsSingleItemToExistingInvoice(List<TSalesOrderItem> soItems, TInvoice invoice, string itemText)
        {
            // The short form saves the invoice and leaves out carriage.
            AddItemsAsSingleItemToExistingInvoice(soItems, invoice, itemText, true, false);
        }
        /// <summary>
        /// Collapses the lines, and optionally the carriage, into one invoice line priced at their
        /// sum. The line uses the provider's general sales nominal, and each order line is linked
        /// to it.
        /// </summary>
        public void AddItemsAsSingleItemToExistingInvoice(List<TSalesOrderItem> soItems, TInvoice invoice, string itemText, bool updateInvoice, bool includeCarriage)
        {

            invoice.Lock(true);

            invoice.SomethingChanged = true;

            decimal total = 0;
            // For example, lines of 40 and 60 plus carriage of 10 give one line priced at 110.
            foreach (TSalesOrderItem i in soItems)
            {
                total += i.Total;
            }

            if (includeCarriage)
            {
                total += this.Carriage;
            }

            TInvoiceItem item = new TInvoiceItem();
            invoice.AddItem(item);
            item.Markup = 0;
            item.Quantity = 1;
            item.Price = total;
            item.Description = itemText;
            item.Description_Formatted = itemText;
            item.PartRef = "SO " + this.FullSONumber;

            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
            {
                item.SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
                item.Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
                item.Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
            }
            else if (Settings.Accounts.Provider == AccountsProvider.Xero)
            {
                item.SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
            }
            else
            {
                item.SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
            }

            // With updateInvoice true, the invoice is saved before the lines are linked to the
            // single line.
            if (updateInvoice == true)
            {
                invoice.Update();
            }

            foreach (TSalesOrderItem i in soItems)
            {
                new TLinker(i, item, TLinker.eLinkReason.CreateInvFromSO);
            }

            new TLinker(this, invoice, TLinker.eLinkReason.CreateInvFromSO);
        }

        public void AddItemsAsSingleItemToExistingJob(List<TSalesOrderItem> soItems, TJob job, string itemText, bool updateJob, bool includeCarriage)
        {
            job.Lock(true);
            job.SomethingChanged = true;


            // Sums the lines in the same way as the invoice version. The job line gets no nominal
            // code.
            decimal total = 0;
            foreach (TSalesOrderItem i in soItems)
            {
                total += i.Total;
            }

            if (includeCarriage)
            {
                total += this.Carriage;
            }

            TJobItem item = new TJobItem();
            job.AddItem(item, eItemType.Material);
            item.Markup = 0;
            // The job line is dated with the order date.
            item.ItemDate = SODate;
            item.Quantity = 1;
            item.Price = total;
            item.Description = itemText;
            item.Description_Formatted = itemText;
            item.PartRef = "SO " + this.FullSONumber;

            if (updateJob == true)
            {
                job.Update();
            }

            foreach (TSalesOrderItem i in soItems)
            {
                new TLinker(i, item, TLinker.eLinkReason.CreateJobFromSO);
            }

            new TLinker(this, job, TLinker.eLinkReason.CreateJobFromSO);
        }

        #endregion

        #region Generic Creates
        public TSalesOrder CreateCopy()
        {
            // A copy that is not linked to anything and is not a template.
            return CreateCopy(null, TLinker.eLinkReason.UNKNOWN);
        }

        public static TSalesOrder CreateTemplateFromSalesOrder(TSalesOrder so)
        {
            // Makes a template from an order without linking the two.
            return so.CreateCopy(null, TLinker.eLinkReason.UNKNOWN, true);
        }

        public static TSalesOrder CreateSalesOrderFromTemplate(TSalesOrder so)
        {
            // Makes a new order from a template without linking the two.
            return so.CreateCopy(null, TLinker.eLinkReason.UNKNOWN, false);
        }

        /// <summary>
        /// Copies the order as a new order, or as a template when createAsTemplate is true. Dates
        /// become today and exchange rates are taken from the currency now, rather than copied.
        /// Stock is controlled only when the copy is not a template. Documents are copied only when
        /// the source is a template.
        /// </summary>
        public TSalesOrder CreateCopy(TBase foreignObject, TLinker.eLinkReason linkReason, bool createAsTemplate = false)
        {
            TSalesOrder copy = new TSalesOrder();

            if (createAsTemplate)
            {
                copy.AddAsTemplate();
            }
            else
            {
                copy.Add();
            }

            copy.SomethingChanged = true;
            // The copy is dated today rather than with the source's date.
            copy.SODate = DateTime.Today;
            copy.CompanyID = this.CompanyID;
            // The setter clears the copy's free-text invoice address. The source's free text is
            // not copied.
            copy.SOInvoiceAddressID = this.SOInvoiceAddressID;

            // An order-owned delivery address is duplicated, so the two orders do not share one
            // address record.
            if (this.UseUserDeliveryAddress == true)
            {
                TAddress add = new TAddress();
                add.Add_WithoutSiteRef(true);
                // The fields are copied one by one from the source's current DeliveryAddress.
                add.Description = this.DeliveryAddress.Description;
                add.Line1 = this.DeliveryAddress.Line1;
                add.Line2 = this.DeliveryAddress.Line2;
                add.Line3 = this.DeliveryAddress.Line3;
                add.Town = this.DeliveryAddress.Town;
                add.Postcode = this.DeliveryAddress.Postcode;
                add.Notes = this.DeliveryAddress.Notes;
                add.CountryCode = this.DeliveryAddress.CountryCode;
                add.County = this.DeliveryAddress.County;
                add.Update();
                copy.DeliveryAddressID = add.ID;
            }
            else
            {
                // A company address is shared by ID.
                copy.DeliveryAddressID = this.DeliveryAddressID;
            }

            copy.Prefix = this.Prefix;
            copy.CustomerRef = this.CustomerRef;
            copy.Currency = this.Currency;
            copy.ExchangeRate = this.Currency.ExchangeRate;
            copy.ExchangeRateDate = this.Currency.RateDate;
            copy.Carriage = this.Carriage;
            copy.Notes = this.Notes;
            copy.CarriageTaxCodeID = this.CarriageTaxCodeID;
            copy.CarriageTaxRate = this.CarriageTaxRate;
            copy.CategoryClassificationID = this.CategoryClassificationID;
            copy.OurRef = this.OurRef;
            copy.Commissioned = this.Commissioned;
            copy.OrderCancelled = this.OrderCancelled;
            copy.ResponsibleContactID = this.ResponsibleContactID;
            copy.Terms = this.Terms;
            copy.NettMonthly = this.NettMonthly;
            copy.GroupedView = this.GroupedView;

            // Maps old group IDs to new ones so copied lines join the matching new group.
            Dictionary<int, int> itemGroupIDMapping = new Dictionary<int, int>();
            // Each new group comes from AddItemGroup and is mapped from the source group's ID.
            foreach (TItemGroup g in this.ItemGroups)
            {
                TItemGroup newGroup = copy.AddItemGroup();
                newGroup.Qty = g.Qty;
                newGroup.Description = g.Description;
                itemGroupIDMapping.Add(g.ID, newGroup.ID);
            }

            // Lines are copied in ItemOrder. Each AddItem call appends with the next whole order
            // and renumbers.
            foreach (TSalesOrderItem si in Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted).OrderBy(i => i.ItemOrder).ToList())
            {
                TSalesOrderItem newSI = new TSalesOrderItem();
                // A line is skipped when AddItem refuses it for lack of privileges.
                if (copy.AddItem(newSI))
                {
                    if (si.GroupID > 0 && itemGroupIDMapping.ContainsKey(si.GroupID))
                    {
                        newSI.GroupID = itemGroupIDMapping[si.GroupID];
                    }
                
                    newSI.ItemDate = DateTime.Today;
                    newSI.TaxCodeID = si.TaxCodeID;

                    // With CopyLatestFromProductOrCopyFromItem, the product's current sales
                    // nominal is used when it has one, and the item's code otherwise. With
                    // CopyFromItem the item's code is always copied. Any other mode leaves the new
                    // line's default.
                    if (Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem && si.Product != null && !string.IsNullOrEmpty(si.Product.SalesNominalCode))
                    {
                        newSI.SageNominalCode = si.Product.SalesNominalCode;
                    }
                    else if (Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyFromItem || Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem)
                    {
                        newSI.SageNominalCode = si.SageNominalCode;
                    }

                    newSI.ItemDate = DateTime.Today.Date;
                    newSI.Price = si.Price;
                    newSI.CostEach = si.CostEach;
                    newSI.Markup = si.Markup;
                    newSI.PartRef = si.PartRef;
                    //don't copy or link StatusID as SO's will get knocked over, rely on SO's not being section edit anyway
                    newSI.TaxAmount = si.TaxAmount;
                    newSI.TaxAmountNotRounded = si.TaxAmountNotRounded;
                    newSI.Description = si.Description;
                    newSI.Description_Formatted = si.Description_Formatted;
                    newSI.UnitOfSale = si.UnitOfSale;
                    newSI.CostFromPOItems = si.CostFromPOItems;

                    // As in the job and invoice copies, the quantity goes onto the allocation when
                    // there is one.
                    if (si.ProductAllocation == null)
                    {
                        newSI.Quantity = si.Quantity;
                    }
                    else
                    {
                        newSI.ProductAllocation = new TProductAllocation();
                        newSI.ProductAllocation.Add();
                        newSI.ProductAllocation.ParentObject = newSI;
                        if (!copy.IsTemplate)
                        {
                            newSI.ProductAllocation.ControlsStock = true;
                        }
                        else
                        {
                            newSI.ProductAllocation.ControlsStock = false;
                        }

                        newSI.ProductAllocation.ProductID = si.ProductAllocation.ProductID;
                        newSI.ProductAllocation.Quantity = si.ProductAllocation.Quantity;
                        newSI.ProductAllocation.Update();
                        newSI.ProductAllocationID = newSI.ProductAllocation.ID;
                    }
                    newSI.CommissionRate = si.CommissionRate;
                }
            }

            foreach (TClassificationLink templatelink in this.ClassificationContainer.Classifications) //Not IncludingDefaults, as there is nobody to prompt it.
            {
                // An existing default link on the copy is reused, so the same classification is
                // not added twice.
                TClassificationLink newLink = copy.ClassificationContainer.ClassificationsIncludingDefaults.Find(l => l.ClassificationID == templatelink.ClassificationID);
                if (newLink == null)
                {
                    newLink = new TClassificationLink();
                    newLink.Add();
                    newLink.ClassificationID = templatelink.ClassificationID;
                    newLink.ForeignTable = templatelink.ForeignTable;
                    newLink.ForeignID = copy.ID;
                }

                // Only free-type classifications carry a user value, and the free type decides
                // which value field is copied.
                if (newLink.ParentClassification.ClassificationType == eClassificationType.Free ||
                    newLink.ParentClassification.ClassificationType == eClassificationType.FreeMulti)
                {
                    if (newLink.ParentClassification.FreeType == eClassificationFreeType.DateTime)
                    {
                        newLink.UserValueDateTime = templatelink.UserValueDateTime;
                    }
                    else if (newLink.ParentClassification.FreeType == eClassificationFreeType.MemoText)
                    {
                        newLink.UserValueMemo = templatelink.UserValueMemo;
                    }
                    else if (newLink.ParentClassification.FreeType == eClassificationFreeType.Number)
                    {
                        newLink.UserValueNumber = templatelink.UserValueNumber;
                    }
                    else if (newLink.ParentClassification.FreeType == eClassificationFreeType.Text)
                    {
                        newLink.UserValueText = templatelink.UserValueText;
                    }
                    else if (newLink.ParentClassification.FreeType == eClassificationFreeType.YesNo)
                    {
                        newLink.UserValueYesNo = templatelink.UserValueYesNo;
                    }
                }

                newLink.Update();
                // Added to the copy's list only if it was not already there, so reused default
                // links are not listed twice.
                if (!copy.ClassificationContainer.ClassificationsIncludingDefaults.Contains(newLink))
                {
                    copy.ClassificationContainer.ClassificationsIncludingDefaults.Add(newLink);
                }
            }

            if (this.IsTemplate)
            {
                //Document Linkers
                foreach (TDocument t in Documents)
                {
                    TDocument newdoc = new TDocument();

                    newdoc.Add();
                    newdoc.ForeignTable = t.ForeignTable;
                    newdoc.ForeignID = copy.ID;
                    newdoc.Filename = t.Filename;
                    newdoc.FileLocation = t.FileLocation;
                    newdoc.Description = t.Description;
                    // The document data is copied along with its file details.
                    newdoc.Data = t.Data;
                    newdoc.EmbeddedFileSize = t.EmbeddedFileSize;
                    newdoc.IsDefault = t.IsDefault;
                    newdoc.IsFolder = t.IsFolder;
                    newdoc.Update();

                    copy.DocumentsIncludingDeleted.Add(newdoc);
                }
            }

            // The copy is saved once at the end, together with its items, groups and documents
            // list.
            copy.Update();
            if (foreignObject != null)
            {
                // Linked only when a foreign object is given, with the reason the caller passed.
                new TLinker(foreignObject, copy, linkReason);
            }
            return copy;
        }
        #endregion

        #region Interfaces

        #region IObjectLinkDescription

        public TBase ObjectLinkItem
        {
            get { return this; }
        }

        public string Title
        {
            // For example, prefix SO- and number 105 give SO SO-105.
            get { return "SO " + this.FullSONumber; }
        }

        public DateTime? StartDate
        {
            get { return SODate; }
        }

        public string Reference
        {
            // The word SO followed by the order's own reference.
            get { return "SO " + this.OurRef; }
        }

        public DateTime LinkDate
        {
            get { return this.DateAdded; }
        }

        public string ObjectType
        {
            get { return _objectFriendlyName; }
        }

        public string ObjectTotal
        {
            // The net is recomputed from the items plus carriage, and formatted with decimal
            // ToString.
            get { return this.TotalNettCalculated.ToString(); }
        }

        public string LinkTitle
        {
            get { return this.Title; }
        }

        #endregion

        #region IHasProjects

        public void ClearProjectsCachedFlag()
        {
            Projects_CACHED = false;
        }

        public List<TProject> Projects
        {
            get
            {
                if (!Projects_CACHED)
                {
                    // Linked projects in either direction and for any reason.
                    List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this);
                    _Projects = new List<TProject>();
                    foreach (TBase item in linkedObjects)
                    {
                        _Projects.Add((TProject)item);
                    }
                    Projects_CACHED = true;
                }
                return _Projects;
            }
        }

        #endregion

        #region IIsGenericSearchable

        public string SearchTitle
        {
            // Returns an empty string when the company ID is not set or the company cannot be
            // found.
            get { return this.CompanyName; }
        }

        public DateTime? SearchDateCreated
        {
            get { return this.DateAdded; }
        }

        public string SearchRef
        {
            get { return this.FullSONumber; }
        }

        #endregion

        #region IHasCalls
        public List<TCall> Calls
        {
            get
            {
                if (Calls_CACHED == false)
                {
                    // Calls are loaded by table name and this order's ID, not through the linker.
                    _Calls = TCall.GetList(DatabaseTableName, ID);
                    Calls_CACHED = true;
                }
                return _Calls;
            }
        }

        public void ClearCallCachedFlag()
        {
            Calls_CACHED = false;
        }

        /// <summary>Creates a call of this kind stamped now, for this record and its company, and adds it.</summary>
        public TCall CreateCall(TCall.eCallType callType)
        {
            // The flag is cleared first, so the next read of Calls queries again.
            Calls_CACHED = false;
            var call = new TCall(callType);
            call.CallDateAndTime = DateTime.Now;
            call.CompanyID = CompanyID;
            call.ForeignID = ID;
            call.ForeignTable = DatabaseTableName;
            // Add is called after the foreign keys and company are set.
            call.Add();
            return call;
        }
        #endregion

        #region IHasMaterialItems

        public bool AddItem(IItem item, eItemType itemType)
        {
            // The item is cast with as, so any other IItem type reaches AddItem as null.
            return this.AddItem(item as TSalesOrderItem);
        }

        public bool AddItemWithoutDefaults(IItem item, eItemType itemType)
        {
            // Takes the same path as AddItem, so the company markup and line ordering still apply.
            return AddItem(item as TSalesOrderItem);
        }

        #endregion

        #region IHasPCNCalculatedFields
        /// <summary>
        /// Gets a friendly description of the Item Implementing this Interface
        /// </summary>
        public string FriendlyDescription
        {
            get
            {
                // The word Sales Order followed by the bare number, without the prefix.
                return "Sales Order " + this.SONumber.ToString();
            }
        }
        #endregion
        #endregion

        #region Others
        /// <summary>
        /// In CreateInvoice only seperately and singleItem add lines. The other values add none.
        /// </summary>
        public enum eCreateInvoiceGrouping
        {
            unknown,
            seperately,
            singleItem,
            noItems //labour and carriage
        }
        /// <summary>
        /// In CreateJob only seperately and singleItem add lines. The other values add none.
        /// </summary>
        public enum eCreateJobGrouping
        {
            unknown,
            seperately,
            singleItem,
            noItems, //labour and carriage
            splitTimeMatMisc
        }
        #endregion

    }
}
