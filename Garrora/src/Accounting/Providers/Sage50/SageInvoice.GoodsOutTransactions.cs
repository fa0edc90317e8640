/*
 * Calls CreateGoodsOutTransaction for each invoice item with a positive order quantity and a
 * non-empty stock code, except a fixed set of codes, and adds a message to the caller's list for
 * each call that fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Accounting.Providers.Sage50
{
    public partial class SageInvoice : Interfaces.IInvoice, Interfaces.IStringNumbered
    {
        private bool PostGoodOutTransactions(string reference, List<string> stockAdjustmentErrors)
        {
            bool ok = false;

            // Items with exactly these stock codes get no transaction, since Contains compares
            // case-sensitively.
            List<String> noAdjustStocks = new List<string> { "S1", "S2", "S3", "M" };

            foreach (var item in Items.FindAll(o => o.OrderQuantity > 0 && !string.IsNullOrEmpty(o.StockCode)))
            {
                if (noAdjustStocks.Contains(item.StockCode))
                {
                    // skip create
                }
                else
                {
                    var ret = CreateGoodsOutTransaction(item.StockCode, reference, "Garrora Service Goods Out", Convert.ToDouble(item.OrderQuantity));

                    ok |= ret;
                    if (!ret)
                    {
                        // The caller's list is only appended to, so messages already in it stay.
                        stockAdjustmentErrors.Add(string.Format("Stock level adjustment product={0}, qty={1} failed", item.StockCode, item.OrderQuantity));
                    }
                }
            }

            return true;
        }

    }
}
