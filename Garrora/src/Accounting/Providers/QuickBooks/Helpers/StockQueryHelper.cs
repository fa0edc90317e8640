#region namespaces

using System.Collections.Generic;
using Garrora.Accounting.Interfaces.QuickBooks;
using Garrora.Accounting.Providers.QuickBooks.Test;
using QBFC11Lib;

#endregion

namespace Garrora.Accounting.Providers.QuickBooks.Helpers
{
    // Utility functions for item (stock) query requests and responses
    public class StockQueryHelper : IQBQueryHelper
    {
        #region IQBHelper Members

        /// <summary>
        /// Maps service and inventory items as QBStockRecords does.
        /// </summary>
        public static List<StockRecord> GetFromRetList(IORItemRetList itemRetList)
        {
            return QBStockRecords.WalkOR(itemRetList);
        }

        public void BuildQueryRq(IMsgSetRequest requestMsgSet)
        {
            QBFCHelper.ClearExistingRequests(requestMsgSet);

            //Set up the request
            requestMsgSet.AppendItemQueryRq();
        }

        #endregion
    }
}
