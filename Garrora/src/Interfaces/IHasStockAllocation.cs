using Garrora.Data;
using System.Collections.Generic;
using Garrora.Stock;
using static Garrora.Stock.Items;

namespace Garrora.Interfaces
{
    /// <summary>
    /// Has an allocation
    /// </summary>
    public interface IHasStockAllocation
    {
        #region Properties

        /// <summary>
        /// Parent to the allocation (not the product that has the allocation)
        /// </summary>
        TBase ParentObject { get; set; }

        /// <summary>
        /// This field can contain information determined from an external source (e.g. barcode) so that
        /// a batch/bin can be picked from a larger collection
        /// </summary>
        BatchInfoContainer PreferredBatchInfo { get; set; }
        
        /// <summary>
        /// Work around to support the MOB different rules for dispatch allocation
        /// This stops dispatched qty reverted back to 0.
        /// </summary>
        bool PerformAllocationDeallocationOnSave { get; set; }

        StockLocationDetails StockAllocationDetails { get; }

        #endregion Properties

        #region Public Methods

        /// <summary>
        /// Allows the user to set the whole of an entity to something changed. this is used in accounts integration
        /// </summary>
        void SetSomethingChanged();

        #endregion Public Methods

        #region Allocation Properties

        /// <summary>
        /// An allocation can be marked deleted in memory before it is saved.
        /// </summary>
        bool InMemoryDeleted { get; set; }

        decimal Quantity { get; set; }

        bool ControlsStock { get; }

        List<BatchDispatchedQty> BatchSummary { get; }

        int ID { get; }

        string BINRef { get; }

        TProductAllocation ProductAllocation { get; set; }

        /// <summary>
        /// Allocations limited to this item's product ID, as opposed to the StockAllocations list
        /// below.
        /// </summary>
        List<TStockAllocation> StockAllocationsONLY_THIS_PRODUCTID { get; }

        List<TStockAllocation> StockAllocations { get; }

        decimal AllocatedQuantity { get; }

        TProduct Product { get; }

        string ProductCodeAndType { get; }

        /// <summary>
        /// Dispatched and returned quantities, kept separate from Quantity and AllocatedQuantity.
        /// </summary>
        decimal DispatchedStockQty { get; set; }

        decimal ReturnedQty { get; }

        #endregion Allocation Properties
    }
}
