/*
 * Models one stock movement against a batch location link, where negative quantities count as
 * incoming stock and positive ones as outgoing, for a data-access framework built on TBase. Rows
 * are read through the private GetList overloads, which create an instance per reader row and fill
 * its fields in LoadDataSpecific. UpdateSpecific writes those fields back and then flags the
 * product's stock level when the dispatched quantity differs. Linked purchase, job, invoice and
 * sales records are loaded lazily from the ForeignParent and ForeignItem table and ID pairs, and
 * each is held behind a public _CACHED flag. Report columns such as LinkObjectText, POLinkInfo and
 * LocationText are built from those cached links.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using Core.Exceptions;
using System.Web.UI.WebControls;
using Garrora.Interfaces;
using System.Windows.Forms;
using System.Threading;
using System.Linq;





namespace Garrora.Data {
    /// <summary>
    /// Implements IGoodsInward, so goods-inward code can treat these rows alongside other inward
    /// types; IsStockAllocation always returns true to tell them apart.
    /// </summary>
    public class TStockAllocation : TBase, IGoodsInward {


        #region Fields


        /// <summary>
        /// Id of the TBatchLocationLink row; BatchLocationLink loads that link, and the product,
        /// location and batch are reached through it.
        /// </summary>
        private int                     _BatchLocationLinkID;
        /// <summary>
        /// Signed movement amount: below zero is incoming (IncommingStock, "IN"), above zero is
        /// outgoing, and zero shows as "-" in DisplayDirection.
        /// </summary>
        private decimal                 _Quantity;
        /// <summary>
        /// Dispatched amount as read from the database; the value that gets written back comes from
        /// _NewDispatchedQuantity.
        /// </summary>
        private decimal                 _DispatchedQuantity;
        private string                  _Reason;
        private int                     _UnitOfPurchase;
        private decimal                 _CostPerUnitOfPurchase;
        private int                     _PurchaseCurrencyID;
        /// <summary>
        /// The ForeignParent pair names a parent table and row id; the Job, Invoice and SalesOrder
        /// getters only load a record when the table name matches their own DatabaseTableName.
        /// </summary>
        private string                  _ForeignParentTable;
        private int                     _ForeignParentID;
        /// <summary>
        /// The ForeignItem pair works the same way for the PurchaseOrderItem, JobItem, InvoiceItem
        /// and SalesOrderItem getters.
        /// </summary>
        private string                  _ForeignItemTable;
        private int                     _ForeignItemID;
        private bool                    _GoodsInward;
        private bool                    _Return;
        private bool                    _Adjustment;
        /// <summary>
        /// Batch marker: Finalize clears it on every row that shares a value, and Cancel deletes
        /// those rows instead.
        /// </summary>
        private string                  _GUID;
        private int                     _ProductAllocationID;
        private int                     _StockTakeID;


        /// <summary>
        /// Resolved once, when the type is initialised, from TConst.ObjectMetadata; every query in
        /// this class that uses {0} for the table name depends on it.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TStockAllocation)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TStockAllocation)].FriendlyName;



        /// <summary>
        /// Each public _CACHED flag pairs with a private field. Once a getter sets the flag, the
        /// stored value is returned, including a cached null, until the flag is set back to false.
        /// </summary>
        [GarroraCacheFlag]
        public bool PurchaseOrderItem_CACHED = false;
        private TPurchaseOrderItem _PurchaseOrderItem;



        [GarroraCacheFlag]
        public bool JobItem_CACHED = false;
        private TJobItem _JobItem;



        [GarroraCacheFlag]
        public bool InvoiceItem_CACHED = false;
        private TInvoiceItem _InvoiceItem;



        [GarroraCacheFlag]
        public bool SalesOrderItem_CACHED = false;
        private TSalesOrderItem _SalesOrderItem;



        [GarroraCacheFlag]
        public bool Job_CACHED = false;
        private TJob _Job;



        [GarroraCacheFlag]
        public bool Invoice_CACHED = false;
        private TInvoice _Invoice;



        [GarroraCacheFlag]
        public bool SalesOrder_CACHED = false;
        private TSalesOrder _SalesOrder;



        [GarroraCacheFlag]
        public bool LinkObject_CACHED = false;
        private TBase _LinkObject;




        /// <summary>
        /// Audits are loaded once per instance by StockCheckFormAudits and reused until this flag
        /// is reset.
        /// </summary>
        [GarroraCacheFlag]
        public bool StockCheckFormAudits_CACHED = false;
        private List<TAudit> _StockCheckFormAudits;
        /// <summary>
        /// Pending dispatched amount. LoadDataSpecific starts it equal to _DispatchedQuantity,
        /// UpdateSpecific saves it into the DispatchedQuantity column, and a difference between the
        /// two triggers the stock-level flag.
        /// </summary>
        private decimal                 _NewDispatchedQuantity;



        [GarroraCacheFlag]
        public bool ProductAllocation_CACHED = false;
        private TProductAllocation _ProductAllocation;




        [GarroraCacheFlag]
        public bool LocationVanOwner_CACHED = false;
        private string _LocationVanOwner;



        [GarroraCacheFlag]
        public bool BatchLocationLink_CACHED = false;
        private TBatchLocationLink _BatchLocationLink;



        [GarroraCacheFlag]
        public bool ModifiedByUser_CACHED = false;
        private TUser _ModifiedByUser;



        [GarroraCacheFlag]
        public bool AddedByUser_CACHED = false;
        private TUser _AddedByUser;


        #endregion


        #region Clone
        /// <summary>
        /// MemberwiseClone copies the fields one by one, so the clone shares any cached link
        /// objects and audit list with the original and keeps the same _CACHED flags.
        /// </summary>
        public TStockAllocation CloneShallow() {
            return (TStockAllocation)this.MemberwiseClone();
        }
        #endregion


        protected override string GetObjectFriendlyName {
            get {
                return FriendlyName;
            }
        }


        protected override string GetDatabaseTableName {
            get {
                return DatabaseTableName;
            }
        }


        #region Stock Reporting Fields WITH Link Objects



        /// <summary>
        /// A nullable holder with no backing logic in this class; it stays null unless callers
        /// assign it.
        /// </summary>
        public decimal? AnalysisQty { get; set; }


        /// <summary>
        /// Every persisted setter follows the same pattern: it stores the value and calls
        /// afterPropertyChanged only when propertyChangeChecks returns true for the old and new
        /// values.
        /// </summary>
        public bool Adjustment {
            get { return _Adjustment; }
            set {
                if (propertyChangeChecks(this, _Adjustment, value, nameof(Adjustment))) {
                    _Adjustment = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public bool GoodsInward {
            get { return _GoodsInward; }
            set {
                if (propertyChangeChecks(this, _GoodsInward, value, nameof(GoodsInward))) {
                    _GoodsInward = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public bool Return {
            get { return _Return; }
            set {
                if (propertyChangeChecks(this, _Return, value, nameof(Return))) {
                    _Return = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public int BatchLocationLinkID {
            get { return _BatchLocationLinkID; }
            set {
                if (propertyChangeChecks(this, _BatchLocationLinkID, value, nameof(BatchLocationLinkID))) {
                    _BatchLocationLinkID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public decimal Quantity {
            get { return _Quantity; }
            set {
                if (propertyChangeChecks(this, _Quantity, value, nameof(Quantity))) {
                    _Quantity = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public int StockTakeID {
            get { return _StockTakeID; }
            set {
                if (propertyChangeChecks(this, _StockTakeID, value, nameof(StockTakeID))) {
                    _StockTakeID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public bool IsStockAllocation {
            get {
                return true;
            }
        }


        /// <summary>
        /// Walks PurchaseOrderItem to its PurchaseOrder and Company. Returns an empty string when
        /// any step is null, so report rows without a purchase link show a blank supplier.
        /// </summary>
        public string SupplierName
        {
            get
            {
                if ( PurchaseOrderItem != null && PurchaseOrderItem.PurchaseOrder != null && PurchaseOrderItem.PurchaseOrder.Company != null )
                {
                    return PurchaseOrderItem.PurchaseOrder.Company.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }


        /// <summary>
        /// Comes from the batch behind the link. Null means either no link object or no batch, and
        /// is not a missing date on the batch itself.
        /// </summary>
        public DateTime? ReceivedDate
        {
            get
            {
                if (BatchLocationLink != null && BatchLocationLink.Batch != null)
                {
                    return BatchLocationLink.Batch.ReceivedDate;
                }
                else
                {
                    return null;
                }
            }
        }


        public DateTime? ExpiryDate
        {
            get
            {
                if (BatchLocationLink != null && BatchLocationLink.Batch != null)
                {
                    return BatchLocationLink.Batch.ExpiryDate;
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Read from the purchase order's OrderDate. Returns null when there is no purchase order
        /// item, or when that item has no order.
        /// </summary>
        public DateTime? POOrderDate
        {
            get
            {
                if( PurchaseOrderItem != null && PurchaseOrderItem.PurchaseOrder != null)
                {
                    return PurchaseOrderItem.PurchaseOrder.OrderDate;
                }
                else
                {
                    return null;
                }
            }
        }


        /// <summary>
        /// Returns the ordered quantity of the linked purchase order item, not this movement's
        /// Quantity. The value is null when the row is not tied to a purchase order item.
        /// </summary>
        public decimal? POItemQty
        {
            get
            {
                if (PurchaseOrderItem == null)
                {
                    return null;
                }
                else
                {
                    return PurchaseOrderItem.Quantity;
                }
            }
        }


        public string POItemPartReference
        {
            get
            {
                if (PurchaseOrderItem == null)
                {
                    return "";
                }
                else
                {
                    return PurchaseOrderItem.PartReference;
                }
            }
        }


        public string POItemDescription
        {
            get
            {
                if (PurchaseOrderItem == null)
                {
                    return "";
                }
                else
                {
                    return PurchaseOrderItem.Description_PlainText;
                }
            }
        }


        /// <summary>
        /// Both the item and its order are null-checked here, unlike POLinkInfo, so this getter
        /// returns an empty string where that one builds text.
        /// </summary>
        public string FullPONumber {
            get {
                if (PurchaseOrderItem == null || PurchaseOrderItem.PurchaseOrder == null) {
                    return "";
                } else {
                    return PurchaseOrderItem.PurchaseOrder.FullPONumber;
                }
            }
        }


        public string Carrier {
            get {
                if (BatchLocationLink != null && BatchLocationLink.Batch != null) {
                    return BatchLocationLink.Batch.Carrier;
                } else {
                    return "";
                }
            }
        }


        /// <summary>
        /// The report attributes mark which properties appear as report columns and supply their
        /// caption and display format.
        /// </summary>
        [GarroraReportOptions(true, false, "Batch Ref", GarroraReportOptions.eDisplayFormat.None)]
        public string BatchRef {
            get {
                if (BatchLocationLink == null || BatchLocationLink.Batch == null) {
                    return "";
                } else {
                    return BatchLocationLink.Batch.BatchRef;
                }
            }
        }


        /// <summary>
        /// Reads SerialNo from the batch behind BatchLocationLink. Returns an empty string when the
        /// link object or its batch is null.
        /// </summary>
        [GarroraReportOptions(true, false, "Serial No", GarroraReportOptions.eDisplayFormat.None)]
        public string Serial {
            get {
                if (BatchLocationLink == null || BatchLocationLink.Batch == null) {
                    return "";
                } else {
                    return BatchLocationLink.Batch.SerialNo;
                }
            }
        }


        /// <summary>
        /// Only the link object is null-checked here, because BINRef belongs to the link itself and
        /// not to its batch.
        /// </summary>
        [GarroraReportOptions(true, false, "BIN Ref", GarroraReportOptions.eDisplayFormat.None)]
        public string BINRef {
            get {
                if (BatchLocationLink == null) {
                    return "";
                }
                return BatchLocationLink.BINRef;
            }
        }


        /// <summary>
        /// Absolute value of Quantity, so the sign is left to DisplayDirection. For example, -5 and
        /// 5 both show as 5.
        /// </summary>
        [GarroraReportOptions(true, true, "Quantity", GarroraReportOptions.eDisplayFormat.None)]
        public decimal DisplayQuantity {
            get {
                if (Quantity < 0) {
                    return Quantity * -1;
                } else {
                    return Quantity;
                }

            }
        }



        /// <summary>
        /// Flips the sign for display: a Quantity of 5 gives "-5", -3 gives "+3", and 0 gives "0".
        /// The "+" for negative quantities is added by hand, because decimal.ToString only writes a
        /// minus sign.
        /// </summary>
        public string QuantityNegative {
            get {                 
                if (Quantity > 0)
                {
                    return "-" + Quantity.ToString();
                }
                else if (Quantity < 0)
                {
                    return "+" + (Quantity * -1).ToString();                   
                }
                else
                {
                    return Quantity.ToString();
                }
                
            }
        }



        /// <summary>
        /// Derives direction from the sign of Quantity alone. A Quantity of -2 shows "IN", 2 shows
        /// "OUT", and 0 shows "-".
        /// </summary>
        [GarroraReportOptions(true, true, "Direction", GarroraReportOptions.eDisplayFormat.None)]
        public string DisplayDirection {
            get {
                if ( Quantity == 0) {
                    return "-";
                } else {
                    if (Quantity < 0) {
                        return "IN";
                    } else {
                        return "OUT";
                    }
                }
            }
        }


        [GarroraReportOptions(true, false, "Cost Per Unit of Purchase", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal CostPerUnitOfPurchase {
            get { return _CostPerUnitOfPurchase; }
            set {
                if (propertyChangeChecks(this, _CostPerUnitOfPurchase, value, nameof(CostPerUnitOfPurchase))) {
                    _CostPerUnitOfPurchase = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        [GarroraReportOptions(true, false, "Unit of Purchase")]
        public int UnitOfPurchase {
            get { return _UnitOfPurchase; }
            set {
                if (propertyChangeChecks(this, _UnitOfPurchase, value, nameof(UnitOfPurchase))) {
                    _UnitOfPurchase = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public int PurchaseCurrencyID {
            get { return _PurchaseCurrencyID; }
            set {
                if (propertyChangeChecks(this, _PurchaseCurrencyID, value, nameof(PurchaseCurrencyID))) {
                    _PurchaseCurrencyID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public string ForeignParentTable {
            get { return _ForeignParentTable; }
            set {
                if (propertyChangeChecks(this, _ForeignParentTable, value, nameof(ForeignParentTable))) {
                    _ForeignParentTable = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public int ForeignParentID {
            get { return _ForeignParentID; }
            set {
                if (propertyChangeChecks(this, _ForeignParentID, value, nameof(ForeignParentID))) {
                    _ForeignParentID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public string ForeignItemTable {
            get { return _ForeignItemTable; }
            set {
                if (propertyChangeChecks(this, _ForeignItemTable, value, nameof(ForeignItemTable))) {
                    _ForeignItemTable = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        public int ForeignItemID {
            get { return _ForeignItemID; }
            set {
                if (propertyChangeChecks(this, _ForeignItemID, value, nameof(ForeignItemID))) {
                    _ForeignItemID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        /// <summary>
        /// Only tries a load when ForeignItemTable matches the purchase order item table and
        /// ForeignItemID is positive. A missing record is swallowed and cached as null, so later
        /// calls do not hit the database again until the flag is cleared.
        /// </summary>
        public TPurchaseOrderItem PurchaseOrderItem {
            get {
                if (PurchaseOrderItem_CACHED == false){
                    // Clearing first means a reload after the flag is reset cannot return the
                    // stale object when the new lookup fails or does not apply.
                    _PurchaseOrderItem = null;
                    if (_ForeignItemTable == TPurchaseOrderItem.DatabaseTableName) {
                        try {
                            if (ForeignItemID > 0) {
                                // Reads with eReadOptions.Archived, the same option the job,
                                // invoice and sales order getters use, and ProductAllocation uses
                                // Any_USE_WITH_CARE instead.
                                _PurchaseOrderItem = new TPurchaseOrderItem(ForeignItemID, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException) {
                        }
                    }
                }
                PurchaseOrderItem_CACHED = true;
                return _PurchaseOrderItem;
            }
        }


        /// <summary>
        /// Same lazy pattern as PurchaseOrderItem, keyed on the job item table name.
        /// </summary>
        public TJobItem JobItem {
            get {
                if (JobItem_CACHED == false){
                    _JobItem = null;
                    if (_ForeignItemTable == TJobItem.DatabaseTableName) {
                        try {
                            if (ForeignItemID > 0) {
                                _JobItem = new TJobItem(ForeignItemID, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException) {
                        }
                    }
                }
                JobItem_CACHED = true;
                return _JobItem;
            }
        }


        /// <summary>
        /// Same lazy pattern, keyed on the invoice item table name. A row holds only one
        /// ForeignItemTable, so at most one of these item getters can be non-null.
        /// </summary>
        public TInvoiceItem InvoiceItem {
            get {
                if (InvoiceItem_CACHED == false){
                    _InvoiceItem = null;
                    if (_ForeignItemTable == TInvoiceItem.DatabaseTableName) {
                        try {
                            if (ForeignItemID > 0) {
                                _InvoiceItem = new TInvoiceItem(ForeignItemID, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException) {
                        }
                    }
                }
                InvoiceItem_CACHED = true;
                return _InvoiceItem;
            }
        }


        /// <summary>
        /// Same lazy pattern, keyed on the sales order item table name.
        /// </summary>
        public TSalesOrderItem SalesOrderItem {
            get {
                if (SalesOrderItem_CACHED == false){
                    _SalesOrderItem = null;
                    if (_ForeignItemTable == TSalesOrderItem.DatabaseTableName) {
                        try {
                            if (ForeignItemID > 0) {
                                _SalesOrderItem = new TSalesOrderItem(ForeignItemID, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException) {
                        }
                    }
                }
                SalesOrderItem_CACHED = true;
                return _SalesOrderItem;
            }
        }


        /// <summary>
        /// Parent-side counterpart of the item getters. It matches ForeignParentTable against the
        /// job table, loads by ForeignParentID, and caches a null result too.
        /// </summary>
        public TJob Job {
            get {
                if (Job_CACHED == false){
                    _Job = null;
                    if (_ForeignParentTable == TJob.DatabaseTableName) {
                        try {
                            if (ForeignParentID > 0) {
                                _Job = new TJob(ForeignParentID, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException) {
                        }
                    }
                }
                Job_CACHED = true;
                return _Job;
            }
        }


        /// <summary>
        /// Loads the invoice only when ForeignParentTable names the invoice table and
        /// ForeignParentID is positive. A missing record is caught and cached as null.
        /// </summary>
        public TInvoice Invoice {
            get {
                if (Invoice_CACHED == false){
                    _Invoice = null;
                    if (_ForeignParentTable == TInvoice.DatabaseTableName) {
                        try {
                            if (ForeignParentID > 0) {
                                _Invoice = new TInvoice(ForeignParentID, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException) {
                        }
                    }
                }
                Invoice_CACHED = true;
                return _Invoice;
            }
        }


        /// <summary>
        /// Loads the sales order only when ForeignParentTable names the sales order table and
        /// ForeignParentID is positive. A missing record is caught and cached as null.
        /// </summary>
        public TSalesOrder SalesOrder {
            get {
                if (SalesOrder_CACHED == false){
                    _SalesOrder = null;
                    if (_ForeignParentTable == TSalesOrder.DatabaseTableName) {
                        try {
                            if (ForeignParentID > 0) {
                                _SalesOrder = new TSalesOrder(ForeignParentID, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException) {
                        }
                    }
                }
                SalesOrder_CACHED = true;
                return _SalesOrder;
            }
        }




        /// <summary>
        /// Reports the archived or deleted state of whichever item object LinkItemObject picks. It
        /// returns false when there is no linked item.
        /// </summary>
        public bool LinkItemObjectDeletedOrArchived {
            get {
                bool result = false;
                if (LinkItemObject != null) {
                    result = LinkItemObject.ArchivedOrDeleted;
                }
                return result;
            }
        }


        /// <summary>
        /// Returns false when there is no parent link. Otherwise it reports the ArchivedOrDeleted
        /// state of the Job, Invoice or SalesOrder that LinkObject chose.
        /// </summary>
        public bool LinkObjectDeletedOrArchived {
            get {
                bool result = false;
                if (LinkObject != null) {
                    result = (LinkObject.ArchivedOrDeleted);
                }
                return result;
            }
        }


        /// <summary>
        /// Null unless the parent link resolves to an invoice; for job or sales order parents this
        /// column is blank.
        /// </summary>
        [GarroraReportOptions(true, false, "Invoice Date", GarroraReportOptions.eDisplayFormat.None)]
        public DateTime? InvoiceDate {
            get {
                if (Invoice != null)
                {
                    return Invoice.InvoiceDate;
                }
                return null;
            }
        }


        /// <summary>
        /// Null unless the parent link resolves to a sales order.
        /// </summary>
        [GarroraReportOptions(true, false, "Salse Order Date", GarroraReportOptions.eDisplayFormat.None)]
        public DateTime? SODate {
            get {
                if (SalesOrder != null)
                {
                    return SalesOrder.SODate;
                }
                return null;
            }
        }


        /// <summary>
        /// Prefixes the full number with the parent type, such as "Job " plus FullJobNumber. It
        /// returns an empty string when there is no link, or when the link is of another type.
        /// </summary>
        [GarroraReportOptions(true, true, "Job/Inv/SO", GarroraReportOptions.eDisplayFormat.None)]
        public string LinkObjectText {
            get {
                if (LinkObject == null) {
                    return "";
                } else {
                    if (LinkObject is TJob) {
                        return "Job " + ((TJob)LinkObject).FullJobNumber;
                    }
                    if (LinkObject is TInvoice) {
                        return "Invoice " + ((TInvoice)LinkObject).FullInvoiceNumber;
                    }
                    if (LinkObject is TSalesOrder) {
                        return "Sales Order " + ((TSalesOrder)LinkObject).FullSONumber;
                    } else {
                        return "";
                    }
                }
            }
        }


        /// <summary>
        /// Chooses the parent in the order Job, then Invoice, then SalesOrder, and takes the first
        /// one that is not null. Each of those getters caches its own result, so repeated calls
        /// reuse the loaded records.
        /// </summary>
        public TBase LinkObject {
            get {
                if (LinkObject_CACHED == false ) {
                    _LinkObject = null;
                    if (Job != null) {
                        _LinkObject = Job;
                    } else {
                        if (Invoice != null) {
                            _LinkObject = Invoice;
                        } else {
                            if (SalesOrder != null) {
                                _LinkObject = SalesOrder;
                            }
                        }
                    }
                }
                return _LinkObject;
            }
        }


        /// <summary>
        /// Relies on the chosen parent's ToString for the text, and returns an empty string when
        /// there is no parent.
        /// </summary>
        public string LinkObjectString {
            get {
                if (LinkObject != null) {
                    return LinkObject.ToString();
                } else {
                    return "";
                }
            }
        }


        /// <summary>
        /// Item-side counterpart of LinkObject, with the order JobItem, then InvoiceItem, then
        /// SalesOrderItem. The result itself is not stored; each underlying getter caches its own
        /// value.
        /// </summary>
        public TBase LinkItemObject {
            get {
                TBase result = null;
                if (JobItem != null) {
                    result = JobItem;
                } else {
                    if (InvoiceItem != null) {
                        result = InvoiceItem;
                    } else {
                        if (SalesOrderItem != null) {
                            result = SalesOrderItem;
                        }
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// Produces "PO " plus the order's full number, with " (Deleted)" appended when that order
        /// is archived or deleted. Rows with no purchase order item give an empty string.
        /// </summary>
        [GarroraReportOptions(true, true, "PO", GarroraReportOptions.eDisplayFormat.None)]
        public string POLinkInfo {
            get {
                string poText = "";
                if (PurchaseOrderItem != null) {

                    poText = "PO " + PurchaseOrderItem.PurchaseOrder.FullPONumber;
                    if (PurchaseOrderItem.PurchaseOrder.Archived == true || PurchaseOrderItem.PurchaseOrder.Deleted == true) {
                        poText = poText + " (Deleted)";
                    }
                }
                return poText;
            }
        }


        /// <summary>
        /// Clamps from above: with Quantity 10, setting 12 stores 10. There is no lower bound, so
        /// with a negative Quantity such as -4, setting 0 also stores -4.
        /// </summary>
        public decimal DispatchedQuantity {
            get { return _DispatchedQuantity; }
            set {
                if (propertyChangeChecks(this, _DispatchedQuantity, value, nameof(DispatchedQuantity))) {
                    if(value > Quantity) {
                        _DispatchedQuantity = Quantity;
                    } else {
                         _DispatchedQuantity = value;
                    }

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Writes the pending dispatched amount directly. It skips the Quantity clamp and the
        /// propertyChangeChecks and afterPropertyChanged steps that the NewDispatchedQuantity
        /// setter performs.
        /// </summary>
        public void AdjustDispatchedQuantity_USE_ONLY_IN_STOCK_CHECKER_TOOL(decimal value) {
            _NewDispatchedQuantity = value;
        }

        /// <summary>
        /// Reading this triggers the audit query the first time it is used on an instance.
        /// </summary>
        public bool HasStockCheckFormAudits {
            get {
                return StockCheckFormAudits.Count > 0;
            }
        }

        public List<TAudit> StockCheckFormAudits {
            get {
                if (StockCheckFormAudits_CACHED == false) {
                    // Audits are looked up by this class's table name and record ID, using the
                    // "Stock Check Form%" text pattern.
                    _StockCheckFormAudits = TAudit.GetList(DatabaseTableName, ID, "Stock Check Form%");
                    StockCheckFormAudits_CACHED = true;
                }
                return _StockCheckFormAudits;
            }
        }


        /// <summary>
        /// Clamps to Quantity in the same way as DispatchedQuantity. This is the value
        /// UpdateSpecific saves to the DispatchedQuantity column.
        /// </summary>
        public decimal NewDispatchedQuantity {
            get { return _NewDispatchedQuantity; }
            set {
                if (propertyChangeChecks(this, _NewDispatchedQuantity, value, nameof(NewDispatchedQuantity))) {
                    if (value > Quantity) {
                        _NewDispatchedQuantity = Quantity;
                    } else {
                        _NewDispatchedQuantity = value;
                    }

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        [GarroraReportOptions(true, true, "Reason", GarroraReportOptions.eDisplayFormat.None)]
        [DatabaseFieldName("Reason")]
        public string Reason {
            get { return _Reason; }
            set {
                if (propertyChangeChecks(this, _Reason, value, nameof(Reason))) {
                    _Reason = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        /// <summary>
        /// Typically null once Finalize has run; rows that still carry a value belong to a batch
        /// that has not yet been finalised or cancelled.
        /// </summary>
        public string GUID {
            get { return this._GUID; }
            set {
                if (propertyChangeChecks(this, this._GUID, value, nameof(GUID))) {
                    this._GUID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    }
                
            }
        }


        public int ProductAllocationID {
            get { return _ProductAllocationID; }
            set {
                if (propertyChangeChecks(this, _ProductAllocationID, value, nameof(ProductAllocationID))) {
                    _ProductAllocationID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                } 
            }
        }


        /// <summary>
        /// Returns true only when all of these hold: this row's allocation exists and is not
        /// archived or deleted, and the linked item implements IHasStockAllocation and has its own
        /// ProductAllocation.
        /// </summary>
        public bool ProductAllocationIsLive {
            get {
                bool result = false;
                if ((ProductAllocation != null) &&
                    (LinkItemObject != null) &&
                    (LinkItemObject is IHasStockAllocation) &&
                    ((IHasStockAllocation)LinkItemObject).ProductAllocation != null &&
                    ProductAllocation.ArchivedOrDeleted == false) {

                        result = true;
                    }
                return result;
            }
        }


        /// <summary>
        /// Loads only for a positive ProductAllocationID. The Any_USE_WITH_CARE read option is
        /// passed, and a missing record is caught and cached as null.
        /// </summary>
        public TProductAllocation ProductAllocation {
            get {
                if (ProductAllocation_CACHED == false) {
                    _ProductAllocation = null;
                    if (ProductAllocationID > 0) {
                        try {
                            _ProductAllocation = new TProductAllocation(ProductAllocationID, eReadOptions.Any_USE_WITH_CARE);
                        } catch(RecordNotFoundException) {
                            
                        }
                    }
                }
                ProductAllocation_CACHED = true;
                return _ProductAllocation;
            }
        }


        /// <summary>
        /// A Quantity of zero counts as not incoming, so OutgoingStock returns true for it even
        /// though DisplayDirection shows "-".
        /// </summary>
        public bool IncommingStock {
            get {
                return (Quantity < 0);
            }
        }


        public bool OutgoingStock {
            get {
                return !(IncommingStock);
            }
        }


        [GarroraReportOptions(true, true, "Product Code", GarroraReportOptions.eDisplayFormat.None)]
        public string ProductCode {
            get {
                if (Product == null) {
                    return "";
                } else {
                    return Product.ProductCode;
                }
            }
        }


        /// <summary>
        /// Returns 0 when there is no product, so a total over this column treats rows with no
        /// product as zero, not as missing.
        /// </summary>
        [GarroraReportOptions(true, true, "Product Base Price", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal ProductBasePrice
        {
            get
            {
                if (Product == null)
                {
                    return 0;
                }
                else
                {
                    return Product.BasePrice;
                }
            }
        }


        [GarroraReportOptions(true, true, "Product Sell Price", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal ProductSellPrice
        {
            get
            {
                if (Product == null)
                {
                    return 0;
                }
                else
                {
                    return Product.SellPrice;
                }
            }
        }


        [GarroraReportOptions(true, true, "Product Description", GarroraReportOptions.eDisplayFormat.None)]
        public string ProductDescription {
            get {
                if (Product == null) {
                    return "";
                } else {
                    return Product.Description;
                }
            }
        }


        /// <summary>
        /// Not cached here; each call goes through the cached BatchLocationLink and reads that
        /// link's own Product.
        /// </summary>
        public TProduct Product {
            get {
                if (BatchLocationLink == null) {
                    return null;
                } else {
                return BatchLocationLink.Product;
                }
            }
        }


        public string ProductTypeText {
            get {
                if (Product == null) {
                    return "";
                }
                return Product.ProductTypeAsString;
            }
        }


        /// <summary>
        /// Uses the record's DateAdded, so the shown time is when the row was created, not a batch
        /// or order date.
        /// </summary>
        [GarroraReportOptions(true, true, "Date & Time", GarroraReportOptions.eDisplayFormat.DateAndTimeSeconds)]
        public DateTime TransactionDateTime {
            get {
                return DateAdded;
            }
        }


        /// <summary>
        /// Resolves a name only for a vehicle location whose vehicle has a positive ContactID.
        /// Every other case, including a missing contact, caches an empty string so the lookups run
        /// once per instance.
        /// </summary>
        [GarroraReportOptions(true, false, "Location Van Owner", GarroraReportOptions.eDisplayFormat.None)]
        public string LocationVanOwner {
            get {
                if (LocationVanOwner_CACHED == false) {
                    _LocationVanOwner = "";

                    if (ProductLocation != null &&
                        ProductLocation.LocationType == TProductLocation.eProductLocationType.Vehicle &&
                        ProductLocation.Vehicle != null &&
                        ProductLocation.Vehicle.ContactID > 0) {
                        try {
                            TContact contact = new TContact(ProductLocation.Vehicle.ContactID, eReadOptions.Archived);
                            _LocationVanOwner = contact.DisplayName;
                        } catch (RecordNotFoundException) {
                        }
                    }

                    LocationVanOwner_CACHED = true;
                }

                return _LocationVanOwner;
            }
        }


        [GarroraReportOptions(true, true, "Location", GarroraReportOptions.eDisplayFormat.None)]
        public string LocationText {
            get {
                if (ProductLocation == null) {
                    return "";
                }
                return ProductLocation.Description;
            }
        }


        /// <summary>
        /// Returns null when there is no link object. Otherwise it returns the location held by
        /// BatchLocationLink, and LocationText and LocationVanOwner build on it.
        /// </summary>
        public TProductLocation ProductLocation {
            get {
                if (BatchLocationLink == null) {
                    return null;
                }
                return BatchLocationLink.ProductLocation;
            }
        }


        /// <summary>
        /// Always constructs a link object from BatchLocationLinkID, with no ID check and no catch.
        /// A read failure therefore reaches the caller and leaves the flag unset, so the next call
        /// tries again.
        /// </summary>
        public TBatchLocationLink BatchLocationLink {
            get {
                if (BatchLocationLink_CACHED == false) {
                    _BatchLocationLink = new TBatchLocationLink(BatchLocationLinkID, eReadOptions.Any_USE_WITH_CARE);
                    BatchLocationLink_CACHED = true;
                }

                return _BatchLocationLink;
            }
        }


        /// <summary>
        /// Loads the user from ModifiedUserID on first use. The flag is set only after the
        /// constructor returns, so a failed read is retried on the next call.
        /// </summary>
        public TUser ModifiedByUser {
            get {
                if (ModifiedByUser_CACHED == false) {
                    _ModifiedByUser = new TUser(ModifiedUserID, eReadOptions.Any_USE_WITH_CARE);
                    ModifiedByUser_CACHED = true;
                }
                return _ModifiedByUser;
            }
        }


        /// <summary>
        /// Same lazy pattern as ModifiedByUser, driven by AddedUserID; AddedByUserText reads
        /// DisplayName from it.
        /// </summary>
        public TUser AddedByUser {
            get {
                if (AddedByUser_CACHED == false) {
                    _AddedByUser = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    AddedByUser_CACHED = true;
                }
                return _AddedByUser;
            }
        }


        public string AddedByUserText {
            get {
                if (AddedByUser == null) {
                    return "";
                }
                return AddedByUser.DisplayName;
            }
        }



        #endregion

        #region Constructor

        /// <summary>
        /// Passes -1 and eReadOptions.none, so the ItemID check in the main constructor skips
        /// ReadDatabase and gives an empty, unsaved instance.
        /// </summary>
        public TStockAllocation() : this(-1, eReadOptions.none) {
        }

        /// <summary>
        /// Turns off object locking and history keeping for this type before any read. The database
        /// is read only for a positive ItemID.
        /// </summary>
        public TStockAllocation(int ItemID, eReadOptions opt) : base(ItemID, opt) {
            UseLockingForThisObject = false;
            _keepHistory = false;


            if (ItemID > 0) {
                ReadDatabase();
            }
        }

        public override bool Lock() {
            return Lock(false);
        }

        /// <summary>
        /// When the list loader set a ParentObject, locking is handed to that parent, so locking a
        /// stock row locks the owning record instead.
        /// </summary>
        public override bool Lock(bool raiseExceptionOnLockError) {

            if (ParentObject == null) {
                return base.Lock(raiseExceptionOnLockError);
            } else {
                return ParentObject.Lock(raiseExceptionOnLockError);
            }
            
        }

        #endregion



        /// <summary>
        /// Clears GUID and saves each row that shares the given marker. After this, GetListByGUID
        /// no longer finds them by that value.
        /// </summary>
        public static void Finalize(string guid) {
            foreach (TStockAllocation sa in GetListByGUID(guid)) {
                sa.GUID = null;
                sa.Update();
            }
        }


        /// <summary>
        /// Calls Delete on each row in the batch; the delete method this class reports is Archive.
        /// </summary>
        public static void Cancel(string guid) {
            foreach (TStockAllocation sa in GetListByGUID(guid)) {
                sa.Delete();
            }
        }


       


        /// <summary>
        /// The guid is placed inside quotes in the SQL text as given.
        /// </summary>
        public static List<TStockAllocation> GetListByGUID(string guid) {
            return GetList(Sql.Format("select * from {0} where guid = '{1}'  {!dad}", DatabaseTableName, guid));
        }



        /// <summary>
        /// The extra ProductAllocationID &gt; 0 test means an ID of 0 or less returns nothing. Each
        /// loaded row gets parentObject as its ParentObject, which Lock then uses.
        /// </summary>
        public static List<TStockAllocation> GetListByItem(int productAllocationID, TBase parentObject) {
            return GetList(Sql.Format("select StockAllocation.* from StockAllocation WHERE ProductAllocationID = {0} AND ProductAllocationID > 0 {!dad}", productAllocationID), parentObject);
        }


        /// <summary>
        /// Format argument {0} is the purchase order item ID and {1} is its table name, so the
        /// order of the arguments matters.
        /// </summary>
        public static List<TStockAllocation> GetGoodsInwardListForPOItem(int POItemID) {
            return GetList(Sql.Format("select StockAllocation.* from StockAllocation WHERE [ForeignItemTable]='{1}' AND [ForeignItemID] = {0} {!dad}", POItemID, TPurchaseOrderItem.DatabaseTableName));
        }


        /// <summary>
        /// Loads every goods-inward row tied to a purchase order for the product, then filters by
        /// date in memory with inclusive bounds. PODate selects the order date over the batch
        /// received date, and is ignored when useDates is false.
        /// </summary>
        public static List<TStockAllocation> GetGoodsInwardListByProductID(bool useDates, bool PODate, DateTime startDate, DateTime endDate, int productID) {
            
            string sql = "select StockAllocation.* from StockAllocation INNER JOIN BatchLocationLink ON BatchLocationLink.ID = StockAllocation.BatchLocationLinkID";
            // The purchase order table name is joined into the string before formatting. The {0}
            // token then takes productID, placed after the true and table-name arguments as in
            // GetListByProduct.
            sql = sql + " WHERE BatchLocationLink.[ProductID] = {0} AND [StockAllocation].[ForeignParentTable] = '" + TPurchaseOrder.DatabaseTableName + "' AND [StockAllocation].[ForeignParentID] > 0 AND [GoodsInward] = {true} {!dad}";
            sql = Sql.Format(sql, true, DatabaseTableName, productID);

            if(useDates && PODate) { 

                // Rows with no purchase order item or order are dropped. For a range of 1 to 31
                // March, an order dated 31 March at exactly endDate is kept.
                return GetList(sql).FindAll(o => o.PurchaseOrderItem != null && o.PurchaseOrderItem.PurchaseOrder != null  &&
                    o.PurchaseOrderItem.PurchaseOrder.OrderDate >= startDate && o.PurchaseOrderItem.PurchaseOrder.OrderDate <= endDate);

            }

            else if(useDates) {

                // Filters on the batch received date instead. Rows whose link or batch is null are
                // dropped, and so are rows with a null ReceivedDate, because any comparison with
                // null is false.
                return GetList(sql).FindAll(o => o.BatchLocationLink != null && o.BatchLocationLink.Batch != null  &&
                    o.BatchLocationLink.Batch.ReceivedDate >= startDate && o.BatchLocationLink.Batch.ReceivedDate <= endDate );
            }


            return GetList(sql);

        }


        /// <summary>
        /// Same filtering rules as GetGoodsInwardListByProductID, without the product join, so it
        /// spans every product.
        /// </summary>
        public static List<TStockAllocation> GetGoodsInwardList(bool useDates, bool PODate, DateTime startDate, DateTime endDate) {
            string sql = "select StockAllocation.* from StockAllocation WHERE [StockAllocation].[ForeignParentTable] = '" + TPurchaseOrder.DatabaseTableName + "' AND [StockAllocation].[ForeignParentID] > 0 AND [GoodsInward] = {true} {!dad}";
            sql = Sql.Format(sql);

            if ( useDates && PODate) {

                return GetList(sql).FindAll(o => o.PurchaseOrderItem != null && o.PurchaseOrderItem.PurchaseOrder != null &&
                    o.PurchaseOrderItem.PurchaseOrder.OrderDate >= startDate && o.PurchaseOrderItem.PurchaseOrder.OrderDate <= endDate);

            } 

            else if (useDates) {

               return GetList(sql).FindAll(o => o.BatchLocationLink != null && o.BatchLocationLink.Batch != null &&
                                o.BatchLocationLink.Batch.ReceivedDate >= startDate && o.BatchLocationLink.Batch.ReceivedDate <= endDate);
            }

        

            return GetList(sql);
        }

        /// <summary>
        /// Unlike the date-filtered lists, this matches one purchase order exactly by
        /// ForeignParentID, along with the GoodsInward flag and the purchase order table name.
        /// </summary>
        public static List<TStockAllocation> GetGoodsInwardListByPO(int POID) {

            return GetList(Sql.Format("select StockAllocation.* from StockAllocation WHERE GoodsInward = {true} AND [StockAllocation].[ForeignParentTable] = '" + TPurchaseOrder.DatabaseTableName + "' AND[StockAllocation].[ForeignParentID] = {0} {!dad}", POID));
        }


        /// <summary>
        /// The flag swaps the {!dad} token for {!draft}, and Sql.Format expands whichever token is
        /// chosen.
        /// </summary>
        public static List<TStockAllocation> GetListByProduct(int productID, bool includeDeletedAndArchived = false) {
            string sql = "select StockAllocation.* FROM (StockAllocation INNER JOIN BatchLocationLink ON (BatchLocationLink.[ID]=StockAllocation.BatchLocationLinkID)) ";

            if (includeDeletedAndArchived) {
                sql = sql + "WHERE BatchLocationLink.[ProductID] = {0} {!draft}";
            } else {
                sql = sql + "WHERE BatchLocationLink.[ProductID] = {0} {!dad}";
            }

            sql = Sql.Format(sql, true, DatabaseTableName, productID);

            return GetList(sql);
        }


        /// <summary>
        /// The match is on the StockTakeID column, so callers pass a stock take ID despite the
        /// parameter's name.
        /// </summary>
        public static List<TStockAllocation> GetListByStockAllocationID(int stockAllocationID) {
            return GetList(Sql.Format("select * from [StockAllocation] WHERE [StockTakeID] = " + stockAllocationID.ToString() + " {!dad}"));
        }


        /// <summary>
        /// Declared with new to hide the base static of the same name. It loads typed rows, then
        /// copies them into a TSuperBase list for the shared search code.
        /// </summary>
        new public static List<TSuperBase> GetSearchListSQL(string SQL) {
            List<TSuperBase> list = new List<TSuperBase>();

            foreach (TStockAllocation userAction in GetList(SQL)) {
                list.Add(userAction);
            }

            return list;
        }


        /// <summary>
        /// DISTINCT runs in SQL, and then null or DBNull reasons become "". A table holding both a
        /// null reason and an empty reason therefore gives two "" entries before the sort.
        /// </summary>
        public static List<string> GetListOfUniqueReasons() {
            List<string> list = new List<string>();

            string sql = Sql.Format("select DISTINCT(Reason) from {0} where 1=1 {!dad}", DatabaseTableName);
            TSuperBase.DbContainer dc = new TSuperBase.DbContainer();
            try {
                dc = TSuperBase.GetListStart(sql);
                while (dc.dataReader.Read()) {
                    string reason = "";
                    if (dc.dataReader["Reason"] != DBNull.Value && dc.dataReader["Reason"] != null) {
                        reason = (string)dc.dataReader["Reason"];
                    }
                    list.Add(reason);
                }
            } finally {
                // Runs in finally so the reader is released even when a cast or read throws
                // partway through.
                TSuperBase.GetListEnd(dc);
            }
            list.Sort();
            return list;
        }



        /// <summary>
        /// Has no {!dad} token, so only the archived or deleted test decides which rows come back.
        /// </summary>
        public static List<TStockAllocation> GetArchivedAndDeleted() {
            return GetList(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName));
        }


        public static List<TStockAllocation> GetList() {
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Sql.Format gets true and the table name first, then the table name again for {0} and the
        /// link ID for {1}.
        /// </summary>
        public static List<TStockAllocation> GetList(int batchLocationLinkID) {
            return GetList(Sql.Format("select {0}.* from {0} " +
                                              "WHERE {0}.[BatchLocationLinkID] = {1} " +
                                              "{!dad}",
                                              true, DatabaseTableName,
                                              DatabaseTableName, batchLocationLinkID));
        }

        /// <summary>
        /// Each table's {!dad} filter is expanded on its own before the outer query is built. {{0}}
        /// in the interpolated string becomes {0}, which the outer Sql.Format fills with productID.
        /// </summary>
        public static List<TStockAllocation> GetListForProduct(int productID) {

            string saDad = Sql.Format("{!dad}", true, DatabaseTableName);
            string bllDad = Sql.Format("{!dad}", true, TBatchLocationLink.DatabaseTableName);
            
            //get the list of batch link locations for the given product (that is not deleted)
           return GetList(Sql.Format($"SELECT [SA].* from " +
                $"(select * from [StockAllocation] where 1=1 {saDad}) as SA" +
                $" INNER JOIN (SELECT * FROM [BatchLocationLink] where ProductID = {{0}} {bllDad}) as BLL" +
                $" ON SA.BatchLocationLinkID = BLL.ID", productID));
        }


        private static List<TStockAllocation> GetList(string sqlText) {
            return GetList(sqlText, null);
        }

        /// <summary>
        /// Common loader for every query above: one new instance per reader row, each carrying
        /// parentObject. When a join or query returns the same ID twice, only the first row is
        /// kept, so callers get unique records in reader order.
        /// </summary>
        private static List<TStockAllocation> GetList(string sqlText, TBase parentObject) {

            List<int> existingIDs = new List<int>();

            TStockAllocation objTemp = new TStockAllocation();
            List<TStockAllocation> objList = new List<TStockAllocation>();
            TSuperBase.DbContainer dc = new TSuperBase.DbContainer();
            int maxRecordsCount = -1;

            try {
                dc = TSuperBase.GetListStart(sqlText);

                // A null reader returns an empty list, not null, so callers can loop over the
                // result without a check.
                if (dc.dataReader == null) {
                    return objList;
                }

                //Load Data
                int i = 0;

                while (dc.dataReader.Read()) {
                    i += 1;
                    objTemp = new TStockAllocation();
                    objTemp.ParentObject = parentObject;
                    objTemp.LoadData(dc.dataReader);

                    if (!(existingIDs.Contains(objTemp.ID))) {
                        objList.Add(objTemp);
                    }

                    existingIDs.Add(objTemp.ID);

                    // A non-negative maxRecordsCount would stop reading after that many rows; at
                    // -1 every row is read.
                    if (maxRecordsCount >= 0 && i >= maxRecordsCount) {
                        break;
                    }
                }

            } finally {
                TSuperBase.GetListEnd(dc);
            }
            return objList;
        }




        #region Update
        protected override eDeleteMethod DeleteMethod() {
            return eDeleteMethod.Archive;
        }


        /// <summary>
        /// Builds the column list only when something changed or a draft is being saved. DoUpdate
        /// returns the ID, which may be new for an insert, and the new version number is written
        /// back.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID) {
            ArrayList values = new ArrayList();
            int newVersionNumber = VersionNumber;

            if (this.SomethingChanged || isDraft) {
                values.Add(new columnInfo("BatchLocationLinkID", this.BatchLocationLinkID));
                values.Add(new columnInfo("Quantity", this.Quantity));
                // The persisted dispatched value is the pending one, so changes made through
                // NewDispatchedQuantity or the stock checker method are what reach the database.
                values.Add(new columnInfo("DispatchedQuantity", this.NewDispatchedQuantity));
                values.Add(new columnInfo("Reason", this.Reason));
                values.Add(new columnInfo("GUID", this.GUID));
                values.Add(new columnInfo("ProductAllocationID", this.ProductAllocationID));
                values.Add(new columnInfo("UnitOfPurchase", this.UnitOfPurchase));
                values.Add(new columnInfo("CostPerUnitOfPurchase", this.CostPerUnitOfPurchase));
                values.Add(new columnInfo("ForeignParentTable", this.ForeignParentTable));
                values.Add(new columnInfo("ForeignParentID", this.ForeignParentID));
                values.Add(new columnInfo("ForeignItemTable", this.ForeignItemTable));
                values.Add(new columnInfo("ForeignItemID", this.ForeignItemID));
                values.Add(new columnInfo("PurchaseCurrencyID", this.PurchaseCurrencyID));
                values.Add(new columnInfo("GoodsInward", this.GoodsInward));
                values.Add(new columnInfo("Return", this.Return));
                values.Add(new columnInfo("Adjustment", this.Adjustment));
                values.Add(new columnInfo("StockTakeID", this.StockTakeID));

                ID = DoUpdate(values, ref newVersionNumber, isDraft);
                VersionNumber = newVersionNumber;
            }

            // Compares the pending and loaded dispatched values, then reloads the link by ID to
            // find its product and marks that product's stock level through
            // ProductStockLevelDirtywrite.
            if(NewDispatchedQuantity != DispatchedQuantity) {
                TBatchLocationLink batchLocationLink = new TBatchLocationLink(BatchLocationLink.ID, eReadOptions.Any_USE_WITH_CARE);
                if(batchLocationLink.ID > 0) {
                    TBatchLocationLink.ProductStockLevelDirtywrite(batchLocationLink.ProductID);
                }                
            }
        }
        #endregion

        #region Data Loading


        /// <summary>
        /// Copies each column into its backing field directly, so the setters' change checks and
        /// clamps do not run during a load.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr) {

            try {
                _BatchLocationLinkID = AssignValue(_BatchLocationLinkID, dr["BatchLocationLinkID"]);
                _Quantity = AssignValue(_Quantity, dr["Quantity"]);
                _DispatchedQuantity = AssignValue(_DispatchedQuantity, dr["DispatchedQuantity"]);
                // Starting the pending value equal to the loaded one means an untouched record
                // shows no dispatched change in UpdateSpecific.
                _NewDispatchedQuantity = _DispatchedQuantity;
                _Reason = AssignValue(_Reason, dr["Reason"]);
                this._GUID = AssignValue(this._GUID, dr["GUID"]);
                _ProductAllocationID = AssignValue(_ProductAllocationID, dr["ProductAllocationID"]);
                _UnitOfPurchase = AssignValue(_UnitOfPurchase, dr["UnitOfPurchase"]);
                _CostPerUnitOfPurchase = AssignValue(_CostPerUnitOfPurchase, dr["CostPerUnitOfPurchase"]);
                _ForeignParentTable = AssignValue(_ForeignParentTable, dr["ForeignParentTable"]);
                _ForeignParentID = AssignValue(_ForeignParentID, dr["ForeignParentID"]);
                _ForeignItemTable = AssignValue(_ForeignItemTable, dr["ForeignItemTable"]);
                _ForeignItemID = AssignValue(_ForeignItemID, dr["ForeignItemID"]);
                _PurchaseCurrencyID = AssignValue(_PurchaseCurrencyID, dr["PurchaseCurrencyID"]);
                _GoodsInward = AssignValue(_GoodsInward, dr["GoodsInward"]);
                _Return = AssignValue(_Return, dr["Return"]);
                _Adjustment = AssignValue(_Adjustment, dr["Adjustment"]);
                _StockTakeID = AssignValue(_StockTakeID, dr["StockTakeID"]);
            } catch (IndexOutOfRangeException ex) {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }
        #endregion
    }
}
