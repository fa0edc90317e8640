/*
 * Describes a read-only goods-inward record for reporting. It covers dates, quantity, bin, batch,
 * carrier and serial details, the purchase order line and supplier, the location, the receiving
 * user and the product type. Every member except ID carries GarroraReportOptions with a caption
 * such as Expiry Date or PO Qty.
 */
using System;

namespace Garrora.Interfaces
{
    public interface IGoodsInward
    {
        #region Properties

        int ID { get; }

        /// <summary>
        /// The nullable dates and quantities can be empty, for example an item with no expiry date
        /// or no PO quantity.
        /// </summary>
        [GarroraReportOptions(true, true, "Expiry Date")]
        Nullable<DateTime> ExpiryDate { get; }

        [GarroraReportOptions(true, true, "Received Date")]
        Nullable<DateTime> ReceivedDate { get; }

        [GarroraReportOptions(true, true, "Qty")]
        decimal DisplayQuantity { get; }

        [GarroraReportOptions(true, true, "Bin Ref")]
        string BINRef { get; }

        [GarroraReportOptions(true, true, "Batch Ref")]
        string BatchRef { get; }

        [GarroraReportOptions(true, true, "Carrier")]
        string Carrier { get; }

        [GarroraReportOptions(true, true, "Serial")]
        string Serial { get; }

        /// <summary>
        /// UnitOfPurchase, IsStockAllocation and ProductTypeText pass false as the second attribute
        /// flag, where every other captioned member passes true.
        /// </summary>
        [GarroraReportOptions(true, false, "Unit of Purchase")]
        int UnitOfPurchase { get; }

        [GarroraReportOptions(true, true, "Description")]
        string POItemDescription { get; }

        [GarroraReportOptions(true, true, "Part Ref")]
        string POItemPartReference { get; }

        [GarroraReportOptions(true, true, "Location")]
        string LocationText { get; }

        [GarroraReportOptions(true, true, "Received By")]
        string AddedByUserText { get; }

        [GarroraReportOptions(true, true, "PO Number")]
        string FullPONumber { get; }

        [GarroraReportOptions(true, true, "Supplier")]
        string SupplierName { get; }

        [GarroraReportOptions(true, true, "PO Order Date")]
        Nullable<DateTime> POOrderDate { get; }

        [GarroraReportOptions(true, true, "PO Qty")]
        Nullable<decimal> POItemQty { get; }

        [GarroraReportOptions(true, false, "Stock Control")]
        bool IsStockAllocation { get; }

        [GarroraReportOptions(true, false, "Product Type")]
        string ProductTypeText { get; }

        #endregion Properties
    }
}
