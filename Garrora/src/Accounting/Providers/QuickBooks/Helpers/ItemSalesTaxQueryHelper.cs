/*
 * Requests every sales tax item from QuickBooks and converts the returned list into TaxCode
 * records. BuildQueryRq clears the message set before appending the query. GetFromRetList maps
 * each returned item and gives an empty list when the response list is null.
 */
using System.Collections.Generic;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.QuickBooks;
using QBFC11Lib;

namespace Garrora.Accounting.Providers.QuickBooks.Helpers
{
    public class ItemSalesTaxQueryHelper : IQBQueryHelper
    {
        #region IQBHelper Members

        public static List<TaxCode> GetFromRetList(IItemSalesTaxRetList taxCodeRetList)
        {
            List<TaxCode> results = new List<TaxCode>();

            if (taxCodeRetList == null)
            {
                return results;
            }

            for (int i = 0; i < taxCodeRetList.Count; i++)
            {
                TaxCode tc = new TaxCode();
                IItemSalesTaxRet taxCode = taxCodeRetList.GetAt(i);
                tc.Code = QBFCHelper.GetValue<string>(taxCode.ListID);
                tc.Description = QBFCHelper.GetValue<string>(taxCode.ItemDesc);
                // Code is the ListID and Description the item description; through GetValue an
                // absent tax rate reads as 0.
                tc.Rate = QBFCHelper.GetValue<double>(taxCode.TaxRate);
                results.Add(tc);
            }

            return results;
        }

        public void BuildQueryRq(IMsgSetRequest requestMsgSet)
        {
            QBFCHelper.ClearExistingRequests(requestMsgSet);

            //Set up the request
            requestMsgSet.AppendItemSalesTaxQueryRq();
        }

        #endregion
    }
}
