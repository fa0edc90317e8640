using System.Collections.Generic;

namespace Garrora.Accounting.Interfaces.Test
{
    /// <summary>
    /// Provides a generic interface to the stock records
    /// </summary>
    public interface IStockRecords
    {
        /// <summary>
        /// Returns the stock records as a List.
        /// </summary>
        List<StockRecord> GetStockRecords();
    }
}
