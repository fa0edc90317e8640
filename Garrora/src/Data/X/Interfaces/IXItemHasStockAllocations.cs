/*
 * Exposes optional stock and product allocation quantities; either can be null and hold no value.
 */
using System;

namespace Garrora.Data.X.Interfaces
{
    public interface IXItemHasStockAllocations
    {
        Nullable<decimal> StockAllocationQuantity { get; }

        Nullable<decimal> ProductAllocationQuantity { get; }
    }
}
