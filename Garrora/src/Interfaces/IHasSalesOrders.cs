/*
 * Exposes a read-only TSalesOrder list, with a parameterless ClearSalesOrdersCachedFlag call
 * declared alongside it.
 */
using Garrora.Data;
using System.Collections.Generic;

namespace Garrora.Interfaces
{
    public interface IHasSalesOrders
    {
        #region Properties

        List<TSalesOrder> SalesOrders { get; }

        #endregion Properties

        #region Public Methods

        void ClearSalesOrdersCachedFlag();

        #endregion Public Methods
    }
}
