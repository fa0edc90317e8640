/*
 * Represents a sales order item row whose plain fields are copied from a data reader by
 * LoadDataSpecific, while BuildResultSpecific attaches the linked sales order, product allocation
 * and three lists of purchase order item linkers. Derived values are computed on first read and
 * kept in a private field with a matching _CACHED flag, so later changes to linked objects are not
 * seen by a value already read. The central value is CostTotal. It sums the totals of linked
 * purchase order items converted into the sales order's currency, or else takes quantity over unit
 * of sale times cost each, scaled by the item group quantity and rounded. The attributes on each
 * property name the fields and relations that value reads.
 */
using System;
using System.Collections.Generic;
using Core;

namespace Garrora.Data.X
{
    public class XSalesOrderItem : XBase, Garrora.Data.X.Interfaces.IXItemHasStockAllocations
    {
        /// <summary>
        /// The table name comes from the metadata entry for TSalesOrderItem, not for this class.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TSalesOrderItem)].DatabaseTable;
            }
        }

        public override Garrora.Search.TSearch GetSearchObject() { return new Garrora.Search.TSalesOrderItemSearch(); }

        [XForeignKey("SalesOrder", "ID", "SOID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public Garrora.Data.X.XSalesOrder SalesOrder { get; private set; }
        [XField("CostFromPOItem")]
        public System.Boolean CostFromPOItem { get; private set; }
        [XField("UnitOfSale")]
        [GarroraReportOptions(true, false, "Unit Of Sale")]
        public System.Int32 UnitOfSale { get; private set; }
        [XField("CostEach")]
        public System.Decimal CostEach { get; private set; }
        [XField("Quantity")]
        public System.Decimal Quantity { get; private set; }
        [XField("GroupID")]
        public System.Int32 GroupID { get; private set; }
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency { get; private set; }

        /// <summary>
        /// Returns zero for a null or empty list. A linker with no TotalNativeCurrency counts as
        /// zero. Each total is converted from the default currency into the sales order's currency
        /// only when both SalesOrder and DefaultCurrency are loaded; otherwise it is added
        /// unconverted.
        /// </summary>
        private decimal CalcPOItemsInSalesOrderCurrency(List<XVPOItemLinker> validPOItemLinkers)
        {
            decimal result = new decimal();
            if (validPOItemLinkers != null)
            {
                foreach (XVPOItemLinker poItem in validPOItemLinkers)
                {
                    decimal total = poItem.TotalNativeCurrency.HasValue ? poItem.TotalNativeCurrency.Value : 0;
                    if (SalesOrder != null && DefaultCurrency != null)
                    {
                        // Need to compensate for the fact that this cost is always recorded in the default currency...
                        total = Garrora.Utils.ConvertBetweenExchangeRates(total, DefaultCurrency.ID, DefaultCurrency.ExchangeRate, SalesOrder.CurrencyID, SalesOrder.ExchangeRate);
                    }
                    result += total;
                }
            }
            return result;
        }

        /// <summary>
        /// Always returns 0. Its attribute ties it to SalesOrder's POLinkers_POID, and CostTotal
        /// lists it among its dependencies.
        /// </summary>
        [XPropertyDependency("SalesOrder", "POLinkers_POID")]
        public System.Int32 SalesOrderPOLinkers_POID
        {
            get
            {
                return 0;
            }
        }

        /// <summary>
        /// Backing value for ItemGroupQty, valid only once ItemGroupQty_CACHED is true.
        /// </summary>
        private System.Nullable<System.Decimal> _ItemGroupQty;
        private bool ItemGroupQty_CACHED = false;
        [XPropertyDependency("this", "GroupID")]
        [XPropertyDependency("SalesOrder", "ItemGroups_Qty")]
        public Nullable<System.Decimal> ItemGroupQty
        {
            get
            {
                // The first read fixes the result, including null, for the lifetime of this
                // object.
                if (!ItemGroupQty_CACHED)
                {
                    _ItemGroupQty = null;
                    XItemGroup itemGroup = null;
                    if (SalesOrder != null && SalesOrder.ItemGroups != null)
                    {
                        // Find returns the first group whose ID equals GroupID, or null if no
                        // group matches.
                        itemGroup = SalesOrder.ItemGroups.Find(o => o.ID == this.GroupID);
                    }
                    // A null here makes CostTotal skip the group multiplication.
                    _ItemGroupQty = (itemGroup != null) ? itemGroup.Qty : (System.Decimal?)null;
                    ItemGroupQty_CACHED = true;
                }
                return _ItemGroupQty;
            }
        }

        [XAggregateFuntion(new Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType[] { Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM })]
        [XPropertyDependency("this", "Quantity")]
        [XPropertyDependency("ProductAllocation", "Quantity")]
        [GarroraReportOptions(true, true, "Qty")]
        public System.Decimal EffectiveQuantity
        {
            get
            {
                // A linked product allocation overrides the item's own Quantity.
                if (this.ProductAllocation == null)
                {
                    return this.Quantity;
                }
                return this.ProductAllocation.Quantity;
            }
        }
        
        [XPropertyDependency(eDatabaseType.SQLServer, "POItemLinkers", "ID", "POID")]
        [XPropertyDependency(eDatabaseType.Access, "POItemLinkers1", "ID", "POID")]
        [XPropertyDependency(eDatabaseType.Access, "POItemLinkers2", "ID", "POID")]
        public int POItemCount
        {
            get
            {
                // The count covers every combined linker, including those without a POID that
                // CostTotal later ignores.
                if (EffectivePOItemLinkers != null)
                {
                    return EffectivePOItemLinkers.Count;
                }
                return 0;
            }
        }

        private System.Decimal _CostTotal;
        private bool CostTotal_CACHED = false;
        [XPropertyDependency("this", "CostFromPOItem")]
        [XPropertyDependency("this", "POItemCount")]
        [XPropertyDependency("this", "EffectiveQuantity")]
        [XPropertyDependency("this", "UnitOfSale")]
        [XPropertyDependency("this", "CostEach")]
        [XPropertyDependency("this", "ItemGroupQty")]
        [XPropertyDependency("this", "SalesOrderPOLinkers_POID")]
        [XPropertyDependency("this", "CurrencyID")]
        [XPropertyDependency("this", "ExchangeRate")]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency("SalesOrder", "ExchangeRate")]
        [XPropertyDependency("SalesOrder", "CurrencyID")]
        [XPropertyDependency(eDatabaseType.SQLServer, "POItemLinkers", "TotalNativeCurrency")]
        [XPropertyDependency(eDatabaseType.Access, "POItemLinkers1", "TotalNativeCurrency")]
        [XPropertyDependency(eDatabaseType.Access, "POItemLinkers2", "TotalNativeCurrency")]
        public Decimal CostTotal
        {
            get
            {
                if (!CostTotal_CACHED)
                {
                    // A linker is valid when it has a POID that also appears among the sales
                    // order's effective PO linkers. If the item's linkers, the sales order or its
                    // linkers are missing, the list stays empty and the quantity-based formula
                    // applies.
                    List<XVPOItemLinker> validPOItemLinkers = new List<XVPOItemLinker>();
                    if (EffectivePOItemLinkers != null && SalesOrder != null && SalesOrder.EffectivePOLinkers != null)
                    {
                        foreach (XVPOItemLinker poi in EffectivePOItemLinkers.FindAll(o => o.POID.HasValue))
                        {
                            // Exists scans the whole sales order list for each linker, so the cost
                            // grows with the product of both list sizes.
                            if (SalesOrder.EffectivePOLinkers.Exists(o => o.POID == poi.POID.Value))
                            {
                                validPOItemLinkers.Add(poi);
                            }
                        }
                    }

                    // When CostFromPOItem is true but no linker qualifies, the cost still falls
                    // back to the formula below.
                    if (this.CostFromPOItem && validPOItemLinkers.Count > 0)
                    {
                        _CostTotal = CalcPOItemsInSalesOrderCurrency(validPOItemLinkers);
                    }
                    else
                    {
                        decimal unitOfSale = (decimal)this.UnitOfSale;
                        // A UnitOfSale of 0 is treated as 1, because decimal division by zero
                        // throws. Example: Quantity 12, UnitOfSale 6 and CostEach 3.50 give 12 / 6
                        // * 3.50 = 7.00.
                        if (unitOfSale == 0)
                        {
                            unitOfSale = decimal.One;
                        }

                        decimal lineCost = (this.EffectiveQuantity / unitOfSale) * this.CostEach;
                        if (ItemGroupQty.HasValue)
                        {
                            // The group quantity is applied before rounding, so rounding happens
                            // once on the group total. For example, 7.00 with ItemGroupQty 4 gives
                            // 28.00.
                            _CostTotal = Garrora.Utilities.Rounding.Round(lineCost * ItemGroupQty.Value);
                        }
                        else
                        {
                            _CostTotal = Garrora.Utilities.Rounding.Round(lineCost);
                        }
                    }

                    // The PO path is not rounded here, only the formula path.
                    CostTotal_CACHED = true;
                }
                return _CostTotal;
            }
        }

        [XForeignKey("ProductAllocation", "ID", "ProductAllocationID", eXReadOption.Active, eXJoinType.LEFT)]
        public XProductAllocation ProductAllocation { get; private set; }

        /// <summary>
        /// Unlike EffectiveQuantity, this gives null rather than the item's Quantity when no
        /// allocation is linked.
        /// </summary>
        [XPropertyDependency("ProductAllocation", "Quantity")]
        public decimal? ProductAllocationQuantity
        {
            get
            {
                if (this.ProductAllocation != null)
                {
                    return this.ProductAllocation.Quantity;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Passes through the allocation's stock quantity, and is null when no allocation is
        /// linked.
        /// </summary>
        [XPropertyDependency("ProductAllocation", "StockAllocationQuantity")]
        public decimal? StockAllocationQuantity
        {
            get
            {
                if (this.ProductAllocation != null)
                {
                    return this.ProductAllocation.StockAllocationQuantity;
                }
                return null;
            }
        }

        private System.Collections.Generic.List<XVPOItemLinker> _EffectivePOItemLinkers;
        private bool EffectivePOItemLinkers_CACHED = false;
        public List<XVPOItemLinker> EffectivePOItemLinkers
        {
            get
            {
                // Concatenates the three linker lists in order and keeps duplicates. The result is
                // null only when all three lists are null; empty lists give an empty list.
                if (!EffectivePOItemLinkers_CACHED)
                {
                    _EffectivePOItemLinkers = null;
                    if (this.POItemLinkers != null || this.POItemLinkers1 != null || this.POItemLinkers2 != null)
                    {
                        _EffectivePOItemLinkers = new List<XVPOItemLinker>();
                        if (this.POItemLinkers != null)
                        {
                            _EffectivePOItemLinkers.AddRange(this.POItemLinkers);
                        }
                        if (this.POItemLinkers1 != null)
                        {
                            _EffectivePOItemLinkers.AddRange(this.POItemLinkers1);
                        }
                        if (this.POItemLinkers2 != null)
                        {
                            _EffectivePOItemLinkers.AddRange(this.POItemLinkers2);
                        }
                    }
                    EffectivePOItemLinkers_CACHED = true;
                }
                return _EffectivePOItemLinkers;
            }
        }

        /// <summary>
        /// Matches ForeignTable against a literal table name and ForeignID against this item's ID.
        /// Each of the three linker lists uses its own source.
        /// </summary>
        [XForeignKey("VPOItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrderItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public System.Collections.Generic.List<XVPOItemLinker> POItemLinkers { get; private set; }
        [XForeignKey("VPOItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrderItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public System.Collections.Generic.List<XVPOItemLinker> POItemLinkers1 { get; private set; }
        [XForeignKey("VPOItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[SalesOrderItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public System.Collections.Generic.List<XVPOItemLinker> POItemLinkers2 { get; private set; }
        
        /// <summary>
        /// Each string names one of the relation properties declared above, for the single objects
        /// and the linker lists.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XSalesOrderItem, XProductAllocation>(path, stuff, "ProductAllocation", true);
            this.ReadSingleton<XSalesOrderItem, XSalesOrder>(path, stuff, "SalesOrder", true);
            this.ReadList<XSalesOrderItem, XVPOItemLinker>(path, stuff, "POItemLinkers", true);
            this.ReadList<XSalesOrderItem, XVPOItemLinker>(path, stuff, "POItemLinkers1", true);
            this.ReadList<XSalesOrderItem, XVPOItemLinker>(path, stuff, "POItemLinkers2", true);
        }

        /// <summary>
        /// Only the columns passed in are copied, read by ordinal. Fields not listed keep their
        /// current values, and unrecognised field names are ignored.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                    case "CostFromPOItem": CostFromPOItem = XAssignValue(CostFromPOItem, dr[item.Ordinal]); break;
                    case "UnitOfSale": UnitOfSale = XAssignValue(UnitOfSale, dr[item.Ordinal]); break;
                    case "CostEach": CostEach = XAssignValue(CostEach, dr[item.Ordinal]); break;
                    case "Quantity": Quantity = XAssignValue(Quantity, dr[item.Ordinal]); break;
                    case "GroupID": GroupID = XAssignValue(GroupID, dr[item.Ordinal]); break;
                }
            }
        }
    }
}
