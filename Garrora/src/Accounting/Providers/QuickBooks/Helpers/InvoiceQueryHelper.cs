#region namespaces

using System;
using System.Collections.Generic;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.QuickBooks;
using QBFC11Lib;

#endregion

namespace Garrora.Accounting.Providers.QuickBooks.Helpers
{
    // Utility functions for invoice query requests and responses
    public class InvoiceQueryHelper : IQBQueryHelper
    {
        #region IQBHelper Members

        /// <summary>
        /// Only RefNumber and TimeCreated are mapped, which matches the element list the query asks
        /// for.
        /// </summary>
        public static List<IInvoice> GetFromRetList(IInvoiceRetList invoiceRetList)
        {
            List<IInvoice> results = new List<IInvoice>();
            if (invoiceRetList == null)
            {
                return results;
            }
            for (int i = 0; i < invoiceRetList.Count; i++)
            {
                QBInvoice inv = new QBInvoice();
                IInvoiceRet invoice = invoiceRetList.GetAt(i);
                inv.QBInvoiceRef = QBFCHelper.GetValue<string>(invoice.RefNumber);
                // A missing TimeCreated gives DateTime.MinValue.
                DateTime createdDate = QBFCHelper.GetValue<DateTime>(invoice.TimeCreated);
                inv.CreatedDate = createdDate;
                results.Add(inv);
            }
            return results;
        }

        public void BuildQueryRq(IMsgSetRequest requestMsgSet)
        {
            QBFCHelper.ClearExistingRequests(requestMsgSet);

            IInvoiceQuery iQuery = requestMsgSet.AppendInvoiceQueryRq();

            //Set the request parameters that will be sent to QuickBooks 
            iQuery.IncludeLineItems.SetValue(false);
            //The value is set to true if and only if we want a list of all IDs 
            //of the transactions in this transaction chain.
            iQuery.IncludeLinkedTxns.SetValue(false);

            // Limits the returned elements to the two fields that are mapped, which keeps the
            // response small.
            iQuery.IncludeRetElementList.Add("RefNumber");
            iQuery.IncludeRetElementList.Add("TimeCreated");

            // Caps transaction dates at the local time now and sets no start date, so every
            // invoice dated up to today is returned.
            iQuery.ORInvoiceQuery.InvoiceFilter.ORDateRangeFilter.TxnDateRangeFilter.ORTxnDateRangeFilter.TxnDateFilter.ToTxnDate.SetValue(DateTime.Now);
        }

        #endregion
    }
}
