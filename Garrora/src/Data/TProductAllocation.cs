/*
 * Represents one product allocation row: a quantity of a product tied to an invoice, job or sales
 * order item, with that item's header recorded as the stock controller by table name and IDs. The
 * related product, controller, controller item and stock allocations are loaded lazily by getters
 * and kept until a paired _CACHED flag is cleared, which the ID and table setters do. Setters go
 * through propertyChangeChecks and afterPropertyChanged, and the Quantity setter also refuses
 * values below the parent item's dispatched quantity and asks the parent to recalculate tax.
 * Static GetList methods build SQL and turn rows into instances via GetListSQL and
 * LoadDataSpecific, while UpdateSpecific writes the row and then any changed stock allocations
 * that are already loaded.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Reflection;
using System.Data.Common;
using Core.Exceptions;
using Garrora.Interfaces;
using System.Linq;
using System.Runtime.Serialization;

namespace Garrora.Data
{
    /// <summary>
    /// Only members marked DataMember take part in data contract serialisation; the cached related
    /// objects and the _CACHED flags do not.
    /// </summary>
    [DataContract]
    public class TProductAllocation : TBase, IIsSyncable
    {
        /// <summary>The names of this table's columns, for SQL built from them.</summary>
        public static class TableColumns
        {
            public const string ControlsStock = "ControlsStock";
            public const string ID = "ID";
            public const string ProductID = "ProductID";
        }

        private string _GUID;
        private decimal _Quantity;
        private int _ProductID;
        private bool _ControlsStock;
        private int _StockControllerID;
        private string _StockControllerTable;
        private int _StockControllerItemID;
        private TBase _StockController;
        /// <summary>
        /// Public flag telling the StockController getter whether _StockController is current;
        /// false makes the next read reload it from the database.
        /// </summary>
        [GarroraCacheFlag]
        public bool StockController_CACHED;
        private TBase _StockControllerItem;
        [GarroraCacheFlag]
        public bool StockControllerItem_CACHED;
        private TProduct _Product;
        [GarroraCacheFlag]
        public bool Product_CACHED;
        private List<TStockAllocation> _StockAllocations;
        [GarroraCacheFlag]
        public bool StockAllocations_CACHED;

        /// <summary>
        /// MemberwiseClone copies field values, so the clone shares reference-typed members such as
        /// the cached product, controller objects and the _StockAllocations list with the original;
        /// changing one of those through the clone changes it for both.
        /// </summary>
        public TProductAllocation CloneShallow()
        {
            return (TProductAllocation)this.MemberwiseClone();
        }

        /// <summary>
        /// Both names come from the metadata entry registered for this type in
        /// TConst.ObjectMetadata and are fixed when the class is first initialised.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TProductAllocation)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TProductAllocation)].FriendlyName;

        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        /// <summary>
        /// Plain in-memory flag: it has no DataMember attribute and UpdateSpecific does not write
        /// it, so it is neither serialised nor saved.
        /// </summary>
        public bool IsSendToAll { get; set; }

        [DataMember]
        public int StockControllerItemID
        {
            get { return this._StockControllerItemID; }
            set
            {
                // The new value is stored only when propertyChangeChecks returns true; clearing
                // StockControllerItem_CACHED makes the next StockControllerItem read load the row
                // for the new ID.
                if (this.propertyChangeChecks(this, this._StockControllerItemID, value, "StockControllerItemID"))
                {
                    this._StockControllerItemID = value;
                    this.StockControllerItem_CACHED = false;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int StockControllerID
        {
            get { return this._StockControllerID; }
            set
            {
                // Only the controller cache is reset here; the item cache is left as it is because
                // the item is looked up by StockControllerItemID instead.
                if (this.propertyChangeChecks(this, this._StockControllerID, value, "StockControllerID"))
                {
                    this._StockControllerID = value;
                    this.StockController_CACHED = false;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string StockControllerTable
        {
            get { return this._StockControllerTable; }
            set
            {
                // The table name decides which classes both lazy getters construct, so both caches
                // are reset.
                if (this.propertyChangeChecks(this, this._StockControllerTable, value, "StockControllerTable"))
                {
                    this._StockControllerTable = value;
                    this.StockController_CACHED = false;
                    this.StockControllerItem_CACHED = false;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns 0 unless the controller and its item both load and the item implements
        /// IHasStockAllocation with a non-null ProductAllocation; for example, an invoice item
        /// whose allocation sums to 4 yields 4. Each read may trigger the database loads of
        /// StockController and StockControllerItem.
        /// </summary>
        public decimal StockControllerAllocatedQty
        {
            get
            {
                decimal qty = 0;
                if (this.StockController != null)
                {
                    if (this.StockControllerItem != null)
                    {
                        if (this.StockControllerItem is IHasStockAllocation)
                        {
                            if (((IHasStockAllocation)this.StockControllerItem).ProductAllocation != null)
                            {
                                qty = ((IHasStockAllocation)this.StockControllerItem).ProductAllocation.AllocatedQuantity;
                            }
                        }
                    }
                }
                return qty;
            }
        }

        /// <summary>
        /// Returns the item's DispatchedStockQty when both controller and item load and the item
        /// implements IMaterialItem, otherwise 0.
        /// </summary>
        public decimal StockControllerDispatchedQty
        {
            get
            {
                decimal qty = 0;
                if (this.StockController != null)
                {
                    if (this.StockControllerItem != null)
                    {
                        if (this.StockControllerItem is IMaterialItem)
                        {
                            qty = ((IMaterialItem)this.StockControllerItem).DispatchedStockQty;
                        }
                    }
                }
                return qty;
            }
        }

        public TBase StockController
        {
            get
            {
                // The table name is matched against the invoice, job and sales order table names,
                // and any other value leaves the result null. A missing record is swallowed and
                // the flag is set either way, so an unmatched or failed lookup is not retried
                // until a setter clears the flag.
                if ((!this.StockController_CACHED))
                {
                    this._StockController = null;
                    try
                    {
                        if (this._StockControllerTable == TInvoice.DatabaseTableName)
                            this._StockController = new TInvoice(this._StockControllerID, TBase.eReadOptions.Active);
                        else if (this._StockControllerTable == TJob.DatabaseTableName)
                            this._StockController = new TJob(this._StockControllerID, TBase.eReadOptions.Active);
                        else if (this._StockControllerTable == TSalesOrder.DatabaseTableName)
                            this._StockController = new TSalesOrder(this._StockControllerID, TBase.eReadOptions.Active);

                    }
                    catch (RecordNotFoundException) { }

                    this.StockController_CACHED = true;
                }
                return this._StockController;
            }
        }

        public TBase StockControllerItem
        {
            get
            {
                // Same dispatch as StockController, but builds the line-item class for the table
                // from StockControllerItemID; only active records are read.
                if ((!this.StockControllerItem_CACHED))
                {
                    this._StockControllerItem = null;
                    try
                    {
                        if (this._StockControllerTable == TInvoice.DatabaseTableName)
                            this._StockControllerItem = new TInvoiceItem(this._StockControllerItemID, TBase.eReadOptions.Active);
                        else if (this._StockControllerTable == TJob.DatabaseTableName)
                            this._StockControllerItem = new TJobItem(this._StockControllerItemID, TBase.eReadOptions.Active);
                        else if (this._StockControllerTable == TSalesOrder.DatabaseTableName)
                            this._StockControllerItem = new TSalesOrderItem(this._StockControllerItemID, TBase.eReadOptions.Active);

                    }
                    catch (RecordNotFoundException) { }

                    this.StockControllerItem_CACHED = true;
                }
                return this._StockControllerItem;
            }
        }

        /// <summary>
        /// Returns an empty string when the item is null or is not one of the three item types.
        /// </summary>
        public string StockControllerItemSerialNumbers
        {
            get
            {
                string serialNos = "";
                if (this.StockControllerItem != null)
                {
                    if (this.StockControllerItem is TInvoiceItem)
                    {
                        serialNos = ((TInvoiceItem)this.StockControllerItem).SerialNos;
                    }
                    else if (this.StockControllerItem is TSalesOrderItem)
                    {
                        serialNos = ((TSalesOrderItem)this.StockControllerItem).SerialNos;
                    }
                    else if (this.StockControllerItem is TJobItem)
                    {
                        serialNos = serialNos = ((TJobItem)this.StockControllerItem).SerialNos;
                    }
                }
                return serialNos;
            }
        }

        /// <summary>
        /// Builds a label from the controller's type and full number, such as "Invoice " followed
        /// by FullInvoiceNumber; empty when no controller loads.
        /// </summary>
        public string StockControllerDescription
        {
            get
            {
                string str = "";
                if (this.StockController != null)
                {
                    if (this.StockController is TInvoice)
                    {
                        str = "Invoice " + ((TInvoice)this.StockController).FullInvoiceNumber;
                    }
                    else if (this.StockController is TSalesOrder)
                    {
                        str = "Sales Order " + ((TSalesOrder)this.StockController).FullSONumber;
                    }
                    else if (this.StockController is TJob)
                    {
                        str = "Job Sheet " + ((TJob)this.StockController).FullJobNumber;
                    }
                }
                return str;
            }
        }

        /// <summary>
        /// Selects which header and item tables GetListForTable joins.
        /// </summary>
        public enum eForeignTable
        {
            Jobsheet,
            Invoice,
            SalesOrder
        }

        [DataMember]
        public bool ControlsStock
        {
            get { return this._ControlsStock; }
            set
            {
                if (this.propertyChangeChecks(this, this._ControlsStock, value, "ControlsStock"))
                {
                    this._ControlsStock = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string GUID
        {
            get { return this._GUID; }
            set
            {
                if (this.propertyChangeChecks(this, this._GUID, value, "GUID"))
                {
                    this._GUID = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Sums Quantity over cached stock allocations whose batch location link has the given
        /// product ID. Because StockAllocations keeps only allocations matching ProductID when it
        /// was loaded, a pid other than that value finds nothing and returns 0.
        /// </summary>
        public decimal StockControl_GetAllocatedQtyForProductID(int pid)
        {
            decimal qty = 0;
            List<TStockAllocation> lstStockAllocations = this.StockAllocations.FindAll(delegate (TStockAllocation o) { return o.BatchLocationLink.ProductID == pid; });
            if (lstStockAllocations != null && lstStockAllocations.Count > 0)
            {
                foreach (TStockAllocation stockAllocation in lstStockAllocations)
                {
                    qty = qty + stockAllocation.Quantity;
                }
            }
            return qty;
        }

        /// <summary>
        /// Same sum as StockControl_GetAllocatedQtyForProductID for the current ProductID; for
        /// example, two allocations of 3 and 2 for product 7 give 5.
        /// </summary>
        public decimal AllocatedQuantity
        {
            get
            {
                decimal qty = 0;
                List<TStockAllocation> lstStockAllocations = this.StockAllocations.FindAll(delegate (TStockAllocation o) { return o.BatchLocationLink.ProductID == this.ProductID; });
                if (lstStockAllocations != null && lstStockAllocations.Count > 0)
                {
                    foreach (TStockAllocation stockAllocation in lstStockAllocations)
                    {
                        qty = qty + stockAllocation.Quantity;
                    }
                }
                return qty;
            }
        }

        [DataMember]
        public decimal Quantity
        {
            get { return this._Quantity; }
            set
            {
                if (this.propertyChangeChecks(this, this._Quantity, value, "Quantity"))
                {
                    // Only sales order, job and invoice item parents are checked, and only when
                    // Product loads; a value below the parent's DispatchedStockQty fails, so with
                    // 5 dispatched, 4 is rejected and 5 is accepted.
                    bool passedDispatchedCheck = true;
                    if (this.ParentObject is TSalesOrderItem || this.ParentObject is TJobItem || this.ParentObject is TInvoiceItem)
                    {
                        if (this.Product != null && this.ParentObject is TJobItem)
                        {
                            passedDispatchedCheck = value >= ((TJobItem)this.ParentObject).DispatchedStockQty;
                        }
                        else if (this.Product != null && this.ParentObject is TSalesOrderItem)
                        {
                            passedDispatchedCheck = value >= ((TSalesOrderItem)this.ParentObject).DispatchedStockQty;
                        }
                        else if (this.Product != null && this.ParentObject is TInvoiceItem)
                        {
                            passedDispatchedCheck = value >= ((TInvoiceItem)this.ParentObject).DispatchedStockQty;
                        }
                    }

                    // A rejected value is not stored and no tax recalculation runs, yet
                    // afterPropertyChanged below is still called. Credit item parents skip the
                    // dispatched check but still get RecalcTax.
                    if (passedDispatchedCheck)
                    {
                        this._Quantity = value;
                        if (this.ParentObject != null)
                        {
                            if (this.ParentObject is TInvoiceItem)
                            {
                                ((TInvoiceItem)this.ParentObject).RecalcTax();
                            }
                            else if (this.ParentObject is TSalesOrderItem)
                            {
                                ((TSalesOrderItem)this.ParentObject).RecalcTax();
                            }
                            else if (this.ParentObject is TJobItem)
                            {
                                ((TJobItem)this.ParentObject).RecalcTax();
                            }
                            else if (this.ParentObject is TCreditItem)
                            {
                                ((TCreditItem)this.ParentObject).RecalcTax();
                            }
                        }
                    }
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int ProductID
        {
            get { return this._ProductID; }
            set
            {
                // Clears only the Product cache; StockAllocations, which was filtered by the old
                // ProductID when loaded, keeps its cached list.
                if (this.propertyChangeChecks(this, this._ProductID, value, "ProductID"))
                {
                    this._ProductID = value;
                    this.Product_CACHED = false;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TProduct Product
        {
            get
            {
                if ((!this.Product_CACHED))
                {
                    this._Product = null;
                    try
                    {
                        // IDs of zero or less leave Product null without a database read;
                        // Any_USE_WITH_CARE is passed here, unlike the Active option the
                        // controller getters use.
                        if (this.ProductID > 0)
                        {
                            this._Product = new TProduct(this.ProductID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                    }
                    catch (RecordNotFoundException) { }

                    this.Product_CACHED = true;
                }
                return this._Product;
            }
        }

        /// <summary>
        /// Filters the cached list a second time, here also skipping allocations that have no batch
        /// location link.
        /// </summary>
        public List<TStockAllocation> StockAllocationsONLY_THIS_PRODUCTID
        {
            get
            {
                return this.StockAllocations.FindAll(delegate (TStockAllocation o) { return o.BatchLocationLink != null && o.BatchLocationLink.ProductID == this.ProductID; });
            }
        }

        public List<TStockAllocation> StockAllocations
        {
            get
            {
                // Loads allocations for this row's ID via GetListByItem and keeps only those whose
                // link matches ProductID at that moment; the list then stays until Cancel or a
                // direct reset of StockAllocations_CACHED.
                if ((!this.StockAllocations_CACHED))
                {
                    this._StockAllocations = TStockAllocation.GetListByItem(this.ID, this).FindAll(delegate (TStockAllocation o) { return o.BatchLocationLink.ProductID == this.ProductID; });
                    this.StockAllocations_CACHED = true;
                }
                return this._StockAllocations;
            }
        }

        /// <summary>
        /// New, unsaved instances use ID -1 with no read options, so the constructor below does no
        /// database read.
        /// </summary>
        public TProductAllocation()
            : this(-1, TBase.eReadOptions.none)
        {
        }

        public TProductAllocation(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // Set before ReadDatabase, so loading an existing row already runs with history turned
            // off.
            _keepHistory = false;
            if ((ItemID > 0))
            {
                this.ReadDatabase();
            }
        }

        public override TBase Root
        {
            get
            {
                // Looks up the parent chain for the nearest job, invoice, sales order or credit.
                return this.FindRoot(typeof(TJob), typeof(TInvoice), typeof(TSalesOrder), typeof(TCredit));
            }
        }

        #region "Static"

        public static List<TProductAllocation> GetListByGUID(string guid)
        {
            // Single quotes are doubled before the value is placed inside the quoted SQL literal;
            // a null guid is passed on as null.
            string safeGuid = guid == null ? null : guid.Replace("'", "''");
            return TProductAllocation.GetListSQL(Sql.Format("select * from {0} where guid = '{1}'  {!dad}", DatabaseTableName, safeGuid));
        }

        public static List<TProductAllocation> GetList(string foreignTable, int foreignID)
        {
            // The table name gets the same quote doubling; foreignID is an int and is formatted
            // directly.
            string safeForeignTable = foreignTable == null ? null : foreignTable.Replace("'", "''");
            return TProductAllocation.GetListSQL(Sql.Format("select * from {0} where [ForeignTable]='{1}' AND [ForeignID]={2} {!dad}", DatabaseTableName, safeForeignTable, foreignID));
        }

        public static List<TProductAllocation> GetListForTable(TProductAllocation.eForeignTable foreignTable, int productID)
        {
            string foreignTableName = "";
            string grandparentTableName = "";
            string parentKeyColumn = "";

            // Each enum value supplies the header table, its item table and the item column
            // holding the header's ID; a value matching none of the three leaves all three names
            // empty.
            if (foreignTable == TProductAllocation.eForeignTable.Jobsheet)
            {
                foreignTableName = TJob.DatabaseTableName;
                grandparentTableName = TJobItem.DatabaseTableName;
                parentKeyColumn = "[JobID]";
            }
            else if (foreignTable == TProductAllocation.eForeignTable.Invoice)
            {
                foreignTableName = TInvoice.DatabaseTableName;
                grandparentTableName = TInvoiceItem.DatabaseTableName;
                parentKeyColumn = "[InvoiceID]";
            }
            else if (foreignTable == TProductAllocation.eForeignTable.SalesOrder)
            {
                foreignTableName = TSalesOrder.DatabaseTableName;
                grandparentTableName = TSalesOrderItem.DatabaseTableName;
                parentKeyColumn = "[SOID]";
            }

            // The main query and two " {!dad}" fragments, formatted for the item table and for
            // this table, are concatenated into one SQL string; DISTINCT keeps one row per
            // allocation even when several item rows join to it.
            return TProductAllocation.GetListSQL(Sql.Format("select DISTINCT {0}.* FROM ({0} INNER JOIN {1} ON {0}.[ID] = {1}.[ProductAllocationID]) INNER JOIN {2} ON {2}.[ID] = {1}.{3}" +
                                                            " WHERE {0}.[ProductID]={4} {!dad}", true, foreignTableName, DatabaseTableName, grandparentTableName, foreignTableName,
                                                                                                                                             parentKeyColumn, productID) +
                                                                                                 Sql.Format(" {!dad}", true, grandparentTableName) +
                                                                                                 Sql.Format(" {!dad}", true, DatabaseTableName));
        }

        public static List<TProductAllocation> GetList()
        {
            // "where 1=1" gives the appended fragment a condition to follow.
            return TProductAllocation.GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName));
        }

        /// <summary>
        /// Runs any SQL and turns each returned row into a new instance through LoadData, in reader
        /// order.
        /// </summary>
        public static List<TProductAllocation> GetListSQL(string sqlText)
        {
            TProductAllocation tmpObj = new TProductAllocation();
            List<TProductAllocation> tmpLst = new List<TProductAllocation>();
            DbContainer dbc = new DbContainer();
            int Count = -1;
            try
            {
                // A null reader yields an empty list; GetListEnd sits in finally, so it is reached
                // after a normal finish, that early return or an exception.
                dbc = TProductAllocation.GetListStart(sqlText);
                if ((dbc.dataReader == null)) return tmpLst;
                int curCount = 0;
                while (dbc.dataReader.Read())
                {
                    curCount += 1;
                    tmpObj = new TProductAllocation();
                    tmpObj.LoadData(dbc.dataReader);
                    tmpLst.Add(tmpObj);
                    if ((Count >= 0) && curCount >= Count)
                        break;
                }
            }
            finally { TProductAllocation.GetListEnd(dbc); }
            return tmpLst;
        }

        #endregion "Static"

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting archives the row instead of removing it.
            return eDeleteMethod.Archive;
        }

        #region " YOU CAN PUT LOCALISED FUNCTIONS IN HERE"

        /// <summary>
        /// True when this row changed or any stock allocation reports a deep change; reading
        /// StockAllocations here can first load them from the database.
        /// </summary>
        public override bool SomethingChangedDeep
        {
            get
            {
                bool ch = false;
                if (this.SomethingChanged)
                {
                    ch = true;
                }
                else
                {
                    foreach (TStockAllocation obj in this.StockAllocations)
                    {
                        if (obj.SomethingChangedDeep)
                        {
                            ch = true;
                        }
                    }
                }
                return ch;
            }
        }

        public override void Cancel()
        {
            // Resetting the flag before base.Cancel makes the next StockAllocations read reload
            // from the database instead of returning the edited in-memory objects.
            this.StockAllocations_CACHED = false;
            base.Cancel();
        }

        /// <summary>
        /// Holds information required to recieve and process returns from Remote server for Dispatched Qty.
        /// </summary>
        public class NewDispatchedQtyInfo
        {
            public int StockAllocationID { get; set; }
            public decimal NewDispatchedQty { get; set; }
        }

        #endregion " YOU CAN PUT LOCALISED FUNCTIONS IN HERE"

        #region " Update etc, Not to be modified"

        /// <summary>
        /// The row is written only when something changed or a draft save is requested; DoUpdate
        /// returns the ID, which is stored, and sets the new version through the ref argument.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            System.Collections.ArrayList values = new System.Collections.ArrayList();
            int NewVersionNumber = this.VersionNumber;

            if ((this.SomethingChanged || isDraft))
            {
                values.Add(new columnInfo("GUID", this.GUID));
                values.Add(new columnInfo("ProductID", this.ProductID));
                values.Add(new columnInfo("Quantity", this.Quantity));
                values.Add(new columnInfo("ControlsStock", this.ControlsStock));
                values.Add(new columnInfo("StockControllerID", this.StockControllerID));
                values.Add(new columnInfo("StockControllerTable", this.StockControllerTable));
                values.Add(new columnInfo("StockControllerItemID", this.StockControllerItemID));
                this.ID = this.DoUpdate(values, ref NewVersionNumber, isDraft);
                this.VersionNumber = NewVersionNumber;
            }

            // Uses the field rather than the property, so allocations that were never loaded are
            // not fetched just to save them; only changed ones are updated, after this row's own
            // write.
            if ((this._StockAllocations != null))
            {
                foreach (TStockAllocation obj in this._StockAllocations)
                {
                    if (obj.SomethingChanged)
                    {
                        obj.Update();
                    }
                }
            }
        }

        /// <summary>
        /// Fields are set directly, so the setters' change checks, cache resets and tax
        /// recalculation do not run. A missing column makes the reader throw
        /// IndexOutOfRangeException, which goes to MissingColumnError; fields read before that
        /// column keep their new values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                this._GUID = AssignValue(this._GUID, dr["GUID"]);
                this._ProductID = AssignValue(this._ProductID, dr["ProductID"]);
                this._Quantity = AssignValue(this._Quantity, dr["Quantity"]);
                this._ControlsStock = AssignValue(this._ControlsStock, dr["ControlsStock"]);
                this._StockControllerID = AssignValue(this._StockControllerID, dr["StockControllerID"]);
                this._StockControllerTable = AssignValue(this._StockControllerTable, dr["StockControllerTable"]);
                this._StockControllerItemID = AssignValue(this._StockControllerItemID, dr["StockControllerItemID"]);
            }
            catch (System.IndexOutOfRangeException ex)
            {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        #endregion " Update etc, Not to be modified"
    }
}
