/*
 * Represents one stock movement row and exposes values from the records it links to for reporting.
 * LoadDataSpecific fills the plain columns from a data reader and BuildResultSpecific attaches the
 * related objects, after which the getters derive their values on every read, with no caching.
 * Purchase order data is reached in two steps: a relation joined on the raw foreign ID, then a
 * gate property that returns it only when the matching table-name column holds the expected
 * literal. Getters fall back to empty text, null, 0 or 1 when a relation is absent, and the sign
 * of Quantity sets the direction flags.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Data.X
{
    /// <summary>
    /// Stock movement record. The polymorphic ForeignItemTable/ForeignParentTable columns decide
    /// whether the linked rows count as a purchase order and PO item.
    /// </summary>
    public class XStockAllocation : XBase, Garrora.Interfaces.IGoodsInward
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TStockAllocation)].DatabaseTable;
            }
        }
        public override Garrora.Search.TSearch GetSearchObject() { return new Garrora.Search.TStockAllocationSearch(); }

        /// <summary>
        /// Returns true for every instance; nothing read from the row affects it.
        /// </summary>
        public bool IsStockAllocation => true;

        [XField("Adjustment")]
        public System.Boolean Adjustment { get; private set; }
        [XField("ForeignItemTable")]
        public System.String ForeignItemTable { get; private set; }
        [XField("ForeignParentTable")]
        public System.String ForeignParentTable { get; private set; }
        [XField("Quantity")]
        public System.Decimal Quantity { get; private set; }
        [XField("ProductAllocationID")]
        public System.Int32 ProductAllocationID { get; private set; }

        /// <summary>
        /// Falls back to empty text rather than null when no batch location link was attached, so
        /// the value can be used directly as a string.
        /// </summary>
        [XPropertyDependency("BatchLocationLink", "ProductType")]
        public string ProductTypeText
        {
            get
            {
                if (this.BatchLocationLink != null)
                {
                    return this.BatchLocationLink.ProductType;
                }
                return "";
            }
        }
        


        /// <summary>
        /// This is joined on ForeignItemID whatever the foreign table is, so it may hold an
        /// unrelated row. Use PurchaseOrderItem, which checks the table name first.
        /// </summary>
        [XForeignKey("PurchaseOrderItem", "ID", "ForeignItemID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public Garrora.Data.X.XPurchaseOrderItem PurchaseOrderItemMaybe { get; private set; }
        
        /// <summary>
        /// Depends on ForeignItemTable because the value is non-null only when the item table is
        /// the purchase order item table.
        /// </summary>
        [XPropertyDependency("PurchaseOrderItemMaybe", "Quantity")]
        [XPropertyDependency("this", "ForeignItemTable")]
        public decimal? POItemQty
        {
            get
            {
                // This goes through the gated PurchaseOrderItem, so a row whose ForeignItemTable
                // names another table yields null even when PurchaseOrderItemMaybe was joined to
                // some row with the same ID.
                if (this.PurchaseOrderItem != null)
                {
                    return this.PurchaseOrderItem.Quantity;
                }
                return null;
            }
        }
        
        /// <summary>
        /// Like the other PO item getters, the dependency points at PurchaseOrderItemMaybe, the
        /// property that carries the XForeignKey relation, plus ForeignItemTable, which the gate
        /// reads.
        /// </summary>
        [XPropertyDependency("PurchaseOrderItemMaybe", "UnitOfPurchase")]
        [XPropertyDependency("this", "ForeignItemTable")]
        public int UnitOfPurchase
        {
            get
            {
                if (this.PurchaseOrderItem != null)
                {
                    return this.PurchaseOrderItem.UnitOfPurchase;
                }
                // With no PO item, 1 is returned so callers dividing by the unit of purchase do
                // not get zero.
                return 1;
            }
        }
        
        /// <summary>
        /// Uses the plain-text form of the PO item description, and empty text when the row is not
        /// a PO item.
        /// </summary>
        [XPropertyDependency("PurchaseOrderItemMaybe", "Description_PlainText")]
        [XPropertyDependency("this", "ForeignItemTable")]
        public string POItemDescription
        {
            get
            {
                if (this.PurchaseOrderItem != null)
                {
                    return this.PurchaseOrderItem.Description_PlainText;
                }

                return "";
            }
        }

        /// <summary>
        /// Empty text covers both a non-PO row and a PO item with no part reference loaded, so the
        /// result does not say which case applied.
        /// </summary>
        [XPropertyDependency("PurchaseOrderItemMaybe", "PartReference")]
        [XPropertyDependency("this", "ForeignItemTable")]
        public string POItemPartReference
        {
            get
            {
                if (this.PurchaseOrderItem != null)
                {
                    return this.PurchaseOrderItem.PartReference;
                }

                return "";
            }
        }

        /// <summary>
        /// Computed on every read with no cache and no relation of its own; it only filters
        /// PurchaseOrderItemMaybe, which BuildResultSpecific must have attached for this to return
        /// anything.
        /// </summary>
        public XPurchaseOrderItem PurchaseOrderItem
        {
            // The comparison below is C#'s ordinal, case-sensitive string equality, so for example
            // "PurchaseOrderItem" without brackets or "[purchaseorderitem]" both give null.
            get
            {
                // The exact bracketed string written in ForeignItemTable must match here. Any
                // other value, including null, yields no PO item.
                if (this.ForeignItemTable == "[PurchaseOrderItem]")
                {
                    return this.PurchaseOrderItemMaybe;
                }
                return null;
            }
        }



        /// <summary>
        /// The properties that read from the purchase order give empty text or null unless
        /// ForeignParentTable names the purchase order table.
        /// </summary>
        [GarroraReportOptions(true, true, "Supplier")]
        [XPropertyDependency("PurchaseOrderMaybe", "SupplierName")]
        [XPropertyDependency("this", "ForeignParentTable")]
        public string SupplierName
        {
            // Reads through the gated PurchaseOrder, so an allocation whose parent is some other
            // table reports empty text even if PurchaseOrderMaybe joined a row.
            get
            {
                if (this.PurchaseOrder != null)
                {
                    return this.PurchaseOrder.SupplierName;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Order Date")]
        [XPropertyDependency("PurchaseOrderMaybe", "OrderDate")]
        [XPropertyDependency("this", "ForeignParentTable")]
        public DateTime? POOrderDate
        {
            // Stays nullable so that a non-PO row shows no date instead of a default DateTime
            // value.
            get
            {
                if (this.PurchaseOrder != null)
                {
                    return this.PurchaseOrder.OrderDate;
                }
                return null;
            }
        }

        [GarroraReportOptions(true, true, "PO Number")]
        [XPropertyDependency("PurchaseOrderMaybe", "FullPONumber")]
        [XPropertyDependency("this", "ForeignParentTable")]
        public string FullPONumber
        {
            get
            {
                if (this.PurchaseOrder != null)
                {
                    return this.PurchaseOrder.FullPONumber;
                }
                return "";
            }
        }
        
        /// <summary>
        /// This is joined on ForeignParentID regardless of the parent table. Use PurchaseOrder,
        /// which checks the table name first.
        /// </summary>
        [XForeignKey("PurchaseOrder", "ID", "ForeignParentID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public Garrora.Data.X.XPurchaseOrder PurchaseOrderMaybe { get; private set; }
        
        /// <summary>
        /// Gated separately from PurchaseOrderItem, so a row can have a purchase order parent while
        /// its item table names something else, or the reverse; each gate checks only its own
        /// column.
        /// </summary>
        public XPurchaseOrder PurchaseOrder
        {
            get
            {
                // The same literal table-name check as for the PO item, applied to
                // ForeignParentTable.
                if (this.ForeignParentTable == "[PurchaseOrder]")
                {
                    return this.PurchaseOrderMaybe;
                }
                return null;
            }
        }

        /// <summary>
        /// These flags are null when no purchase order applies, which keeps "not a PO" apart from
        /// "not deleted" or "not archived".
        /// </summary>
        [XPropertyDependency("PurchaseOrder", "Deleted")]
        public bool? PODeleted
        {
            get
            {
                if (this.PurchaseOrder != null)
                {
                    return this.PurchaseOrder.Deleted;
                }
                return null;
            }
        }

        [XPropertyDependency("PurchaseOrder", "Archived")]
        public bool? POArchived
        {
            get
            {
                if (this.PurchaseOrder != null)
                {
                    return this.PurchaseOrder.Archived;
                }
                return null;
            }
        }
        
        [XPropertyDependency("PurchaseOrderItem", "Deleted")]
        public bool? POItemDeleted
        {
            get
            {
                if (this.PurchaseOrderItem != null)
                {
                    return this.PurchaseOrderItem.Deleted;
                }
                return null;
            }
        }

        [XPropertyDependency("PurchaseOrderItem", "Archived")]
        public bool? POItemArchived
        {
            get
            {
                if (this.PurchaseOrderItem != null)
                {
                    return this.PurchaseOrderItem.Archived;
                }
                return null;
            }
        }
        

        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XUser AddedByUser { get; private set; }


        /// <summary>
        /// Empty text when no user was attached, for example when the AddedByUser relation was not
        /// read into the results.
        /// </summary>
        [GarroraReportOptions(true, true, "Received By")]
        [XPropertyDependency("AddedByUser", "DisplayName")]
        public string AddedByUserText
        {
            get
            {
                if (this.AddedByUser != null)
                {
                    return this.AddedByUser.DisplayName;
                }
                return "";
            }
        }



        /// <summary>
        /// Returns 0 when no batch location link is attached, so 0 here cannot be told apart from a
        /// stored product ID of 0.
        /// </summary>
        [XPropertyDependency("BatchLocationLink", "ProductID")]
        public int BatchLocationLink_ProductID
        {
            get
            {
                if (this.BatchLocationLink != null)
                {
                    return this.BatchLocationLink.ProductID;
                }
                return 0;
            }
        }

        /// <summary>
        /// The raw link ID read from the row; BatchLocationLink below is the object joined on this
        /// column and attached in BuildResultSpecific.
        /// </summary>
        [XField("BatchLocationLinkID")]
        public System.Int32 BatchLocationLinkID { get; private set; }
        [XForeignKey("BatchLocationLink", "ID", "BatchLocationLinkID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public Garrora.Data.X.XBatchLocationLink BatchLocationLink { get; private set; }

        /// <summary>
        /// This and the batch getters that follow each return empty text when BatchLocationLink is
        /// null, so a missing link and a blank stored value look the same in reports.
        /// </summary>
        [GarroraReportOptions(true, true, "Location")]
        [XPropertyDependency("BatchLocationLink", "LocationDescription")]
        public string LocationText
        {
            get
            {
                if (this.BatchLocationLink != null)
                {
                    return this.BatchLocationLink.LocationDescription;
                }
                return "";
            }
        }

        [XPropertyDependency("BatchLocationLink", "Carrier")]
        public string Carrier
        {
            get
            {
                if (this.BatchLocationLink != null)
                {
                    return this.BatchLocationLink.Carrier;
                }
                return "";
            }
        }
        

        [GarroraReportOptions(true, false, "Batch Ref")]
        [XPropertyDependency("BatchLocationLink", "BatchRef")]
        public string BatchRef
        {
            get
            {
                if (this.BatchLocationLink != null)
                {
                    return this.BatchLocationLink.BatchRef;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Serial No")]
        [XPropertyDependency("BatchLocationLink", "SerialNo")]
        public string Serial
        {
            get
            {
                if (this.BatchLocationLink != null)
                {
                    return this.BatchLocationLink.SerialNo;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "BIN Ref")]
        [XPropertyDependency("BatchLocationLink", "BINRef")]
        public string BINRef
        {
            get
            {
                if (this.BatchLocationLink != null)
                {
                    return this.BatchLocationLink.BINRef;
                }
                return "";
            }
        }
        
        /// <summary>
        /// Unlike ExpiryDate below, this passes the stored date through unchanged, so a year-1
        /// value is reported as it is.
        /// </summary>
        [GarroraReportOptions(true, false, "Received Date")]
        [XPropertyDependency("BatchLocationLink", "ReceivedDate")]
        public DateTime? ReceivedDate
        {
            get
            {
                if (this.BatchLocationLink != null)
                {
                    return this.BatchLocationLink.ReceivedDate;
                }
                return null;
            }
        }
        
        [GarroraReportOptions(true, false, "Expiry Date")]
        [XPropertyDependency("BatchLocationLink", "ExpiryDate")]
        public DateTime? ExpiryDate
        {
            // DateTime.MinValue falls in year 1, so a stored minimum date is reported as null
            // here, the same as no date.
            get
            {
                // A year of 1 is treated as no expiry date and reported as null, the same as a
                // missing date.
                if (this.BatchLocationLink != null && this.BatchLocationLink.ExpiryDate.HasValue && this.BatchLocationLink.ExpiryDate.Value.Year != 1)
                {
                    return this.BatchLocationLink.ExpiryDate;
                }
                return null;
            }
        }

        [GarroraReportOptions(true, true, "Quantity")]
        [XPropertyDependency("this", "Quantity")]
        public decimal DisplayQuantity
        {
            get
            {
                // Reports the size of the movement without its sign. For example, -5 is shown as
                // 5. The direction is in IncommingStock and OutgoingStock.
                if (Quantity < decimal.Zero)
                {
                    return -Quantity;
                }
                return Quantity;
            }
        }

        /// <summary>
        /// IncommingStock and OutgoingStock are exact complements, so every record is exactly one
        /// of them; for example -3 is incoming, while 0 and 3 are outgoing.
        /// </summary>
        [XPropertyDependency("this", "Quantity")]
        public bool IncommingStock
        {
            get
            {
                // A negative quantity means stock coming in.
                return Quantity < decimal.Zero;
            }
        }

        [XPropertyDependency("this", "Quantity")]
        public bool OutgoingStock
        {
            get
            {
                // A zero quantity counts as outgoing.
                return !IncommingStock;
            }
        }

        /// <summary>
        /// Filled from its own column in LoadDataSpecific; no getter in this class derives anything
        /// from it.
        /// </summary>
        [XField("DispatchedQuantity")]
        public System.Decimal DispatchedQuantity { get; private set; }



        [XForeignKey("ProductAllocation", "ID", "ProductAllocationID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XProductAllocation ProductAllocation { get; private set; }

        /// <summary>
        /// Null when no allocation was attached, which keeps that case apart from an allocation
        /// whose quantity is 0.
        /// </summary>
        [XPropertyDependency("ProductAllocation", "Quantity")]
        public decimal? ProductAllocationQty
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
        /// Loads "Product" even though this class declares no matching property. The names must
        /// match the relations the base class knows.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XStockAllocation, XProduct>(path, stuff, "Product", true);

            // The raw Maybe relations are attached here rather than the gated properties, which
            // are computed and have no relation to load; each name must match its XForeignKey
            // property.
            this.ReadSingleton<XStockAllocation, XPurchaseOrderItem>(path, stuff, "PurchaseOrderItemMaybe", true);
            this.ReadSingleton<XStockAllocation, XPurchaseOrder>(path, stuff, "PurchaseOrderMaybe", true);

            this.ReadSingleton<XStockAllocation, XUser>(path, stuff, "AddedByUser", true);

            this.ReadSingleton<XStockAllocation, XBatchLocationLink>(path, stuff, "BatchLocationLink", true);
            this.ReadSingleton<XStockAllocation, XProductAllocation>(path, stuff, "ProductAllocation", true);
        }

        /// <summary>
        /// Handles only the fields in nonXBaseFieldItems, matching each by its XField name and
        /// reading the reader column at its Ordinal. A field left out of the list keeps its
        /// default, so a missing Quantity stays 0, which DisplayQuantity shows as 0 and
        /// OutgoingStock treats as outgoing.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                // Names with no case fall through the switch and are ignored, so a new XField
                // property needs its own case here before it is ever filled.
                switch (item.FieldName)
                {
                    case "ForeignItemTable": ForeignItemTable = XAssignValue(ForeignItemTable, dr[item.Ordinal]); break;
                    case "ForeignParentTable": ForeignParentTable = XAssignValue(ForeignParentTable, dr[item.Ordinal]); break;
                    case "Quantity": Quantity = XAssignValue(Quantity, dr[item.Ordinal]); break;
                    case "ProductAllocationID": ProductAllocationID = XAssignValue(ProductAllocationID, dr[item.Ordinal]); break;
                    case "Adjustment": this.Adjustment = XAssignValue(this.Adjustment, dr[item.Ordinal]); break;
                    case "DispatchedQuantity": this.DispatchedQuantity = XAssignValue(this.DispatchedQuantity, dr[item.Ordinal]); break;
                    case "BatchLocationLinkID": this.BatchLocationLinkID = XAssignValue(this.BatchLocationLinkID, dr[item.Ordinal]); break;
                }
            }
        }
    }
}
