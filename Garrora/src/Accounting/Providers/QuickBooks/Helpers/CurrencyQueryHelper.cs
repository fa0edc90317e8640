/*
 * Builds a bare currency query into a QBFC message set and turns the returned currency list into
 * Currency objects. BuildQueryRq first clears the set through QBFCHelper so the currency query is
 * the only request, and GetFromRetList then reads each returned entry in order.
 */
#region namespaces

using System.Collections.Generic;
using Garrora.Accounting.Interfaces.QuickBooks;
using QBFC11Lib;

#endregion

namespace Garrora.Accounting.Providers.QuickBooks.Helpers
{
    public class CurrencyQueryHelper : IQBQueryHelper
    {
        #region IQBHelper Members

        public static List<Currency> GetFromRetList(ICurrencyRetList currencyRetList)
        {
            List<Currency> results = new List<Currency>();

            if (currencyRetList == null) 
            {
                return results;
            }
            
            for (int i = 0; i < currencyRetList.Count; i++)
            {
                Currency c = new Currency();
                ICurrencyRet currency = currencyRetList.GetAt(i);
                c.Name = QBFCHelper.GetValue<string>(currency.Name);
                // Code takes the QuickBooks ListID, while CurrencyCode takes the currency's own
                // code; a missing field stays null through GetValue.
                c.Code = QBFCHelper.GetValue<string>(currency.ListID);
                c.CurrencyCode = QBFCHelper.GetValue<string>(currency.CurrencyCode);
                results.Add(c);
            }

            return results;
        }

        public void BuildQueryRq(IMsgSetRequest requestMsgSet)
        {
            QBFCHelper.ClearExistingRequests(requestMsgSet);

            //Set up the request
            requestMsgSet.AppendCurrencyQueryRq();
        }

        #endregion
    }
}
