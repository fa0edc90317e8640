/*
 * An internal contract that exposes a snapshot list of StockDifferenceProcessor's
 * DifferenceContainer entries and a settable AutoAllocateStock flag.
 */
using Garrora.Data;
using Garrora.Stock;
using static Garrora.Stock.StockDifferenceProcessor;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    internal interface IHasItemsWithStockAllocation
    {
        #region Properties

        List<DifferenceContainer> ProductAllocationsSnapshot { get; }

        bool AutoAllocateStock { get; set; }
        #endregion Properties
    }
}
