/*
 * Returns a new empty list on each call. The provider's own GetStockRecords is the method that
 * reads stock from Sage.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.Test;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.Sage200
{
    public class Sage200StockRecords : IStockRecords
    {
        public List<StockRecord> GetStockRecords()
        {
            return new List<StockRecord>();
        }
    }
}
