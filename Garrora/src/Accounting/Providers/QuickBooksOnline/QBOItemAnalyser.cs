/*
 * Decides how each line item in an AnalysisContainer links to QuickBooks data and writes the
 * result into the item's ProductLinkStatus, plus StockID for stock matches. Sales and purchase
 * passes share one routine. Each tries the product code and then, if allowed, the description
 * against stock records, using either the connection's accounts cache or direct provider calls
 * depending on a setting. Purchase items still unmatched fall back to a nominal check, and
 * unmatched sales items may be accepted with a blank-code status. AnalysisContainer then counts
 * distinct identifiers from the results.
 */
using Garrora.Accounting.Interfaces;
using System.Collections.Generic;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    public static class QBOItemAnalyser
    {
        public static void ProcessItems_SALES(QBOAccountsProvider ap, AnalysisContainer con)
        {
            ProcessItems(ap, con, true);
        }
        public static void ProcessItems_PURCHASE(QBOAccountsProvider ap, AnalysisContainer con)
        {
            ProcessItems(ap, con, false);
        }

        private static void ProcessItems(QBOAccountsProvider ap, AnalysisContainer con, bool isSales)
        {
            // Settings are copied into locals once per call, so a change made during a pass only
            // takes effect on the next call.
            bool allowMatchingOnDescription = Garrora.Settings.Accounts.QBO.AllowMatchingOnDescription;
            // When this is true on a purchase pass, stock matching is skipped and only the nominal
            // check below can link an item.
            bool expenseItemsOnlyByAccount = !isSales && Garrora.Settings.Accounts.QBO.ExpenseItemOptionOnlyByAccount;
            bool cacheEnabled = Garrora.Settings.Accounts.QBO.EnableCache;

            // Only ever true for sales, so no purchase item can end up as SalesBlankProductCode.
            var allowMissingProductCodeSales = isSales && Garrora.Settings.Accounts.QBO.AllowMissingProductCodeSales;
            
            foreach (Item item in con.Items)
            {
                //Default to not found, in case the item status has been preserved
                item.ProductLinkStatus = eProductLinkStatus.NotFound;
                if (isSales || !expenseItemsOnlyByAccount)
                {
                    if (cacheEnabled)
                    {
                        // The as cast turns a record that is not a QBOStockRecord into null, which
                        // then counts as not found.
                        StockRecord sr = TContext.Current.ConnectionSpecificData.AccountsCache.GetStockRecordByCode(ap, item.ProductCode) as QBOStockRecord;
                        if (sr != null)
                        {
                            item.ProductLinkStatus = eProductLinkStatus.FoundByProductCode;
                            item.StockID = ((QBOStockRecord)sr).Id;
                        }

                        // The non-short-circuit & gives the same result as && here, because both
                        // sides are plain bools. Description matching runs only when the code
                        // lookup missed.
                        if (sr == null & allowMatchingOnDescription)
                        {
                            sr = TContext.Current.ConnectionSpecificData.AccountsCache.GetStockRecordByName(ap, item.Description) as QBOStockRecord;
                            if (sr != null)
                            {
                                item.ProductLinkStatus = eProductLinkStatus.FoundByDescription;
                                item.StockID = ((QBOStockRecord)sr).Id;
                            }
                        }
                        
                        // This applies whenever neither lookup matched, whether or not ProductCode
                        // is actually empty. It replaces NotFound, so the item is accepted on a
                        // sales pass.
                        if (sr == null & allowMissingProductCodeSales)
                        {
                            item.ProductLinkStatus = eProductLinkStatus.SalesBlankProductCode;
                        }
                    }
                    else
                    {
                        var stockId = ap.GetStockID(item.ProductCode);
                        if (!string.IsNullOrEmpty(stockId))
                        {
                            item.ProductLinkStatus = eProductLinkStatus.FoundByProductCode;
                            item.StockID = stockId;
                        }

                        if (string.IsNullOrEmpty(stockId) & allowMatchingOnDescription)
                        {
                            // Unlike the cache path, this path trims the description before the
                            // lookup. Description must be non-null here, because Trim is called on
                            // it.
                            stockId = ap.GetStockID_ByName(item.Description.Trim());

                            if (!string.IsNullOrEmpty(stockId))
                            {
                                item.ProductLinkStatus = eProductLinkStatus.FoundByDescription;
                                item.StockID = stockId;
                            }
                        }
                        
                        // Tests the lookup result, so a StockID already set on the item before
                        // this pass does not block the blank-code status.
                        if (string.IsNullOrEmpty(stockId) & allowMissingProductCodeSales)
                        {
                            item.ProductLinkStatus = eProductLinkStatus.SalesBlankProductCode;
                        }
                    }
                }

                // Purchase items with no stock match are tried as nominal codes. Items skipped by
                // expenseItemsOnlyByAccount always arrive here as NotFound.
                if (!isSales && item.ProductLinkStatus == eProductLinkStatus.NotFound)
                {
                    if (cacheEnabled)
                    {
                        if (TContext.Current.ConnectionSpecificData.AccountsCache.NominalExists(ap, item.Nominal))
                        {
                            item.ProductLinkStatus = eProductLinkStatus.FoundByNominal;
                        }
                    }
                    else
                    {
                        if (ap.NominalExists(item.Nominal))
                        {
                            item.ProductLinkStatus = eProductLinkStatus.FoundByNominal;
                        }
                    }
                }
            }
        }
        public class AnalysisContainer
        {
            public List<Item> Items { get; private set; }
            public AnalysisContainer()
            {
                Items = new List<Item>();
            }
            /// <summary>
            /// Counts distinct EffectiveIdentifier values among non-carriage items. All unmatched
            /// items share the empty-string key, so items found by product codes A, A and B plus
            /// one NotFound item give 3.
            /// </summary>
            public int EffectiveIdentifierCount_ExcludingCarriage
            {
                get
                {
                    Dictionary<string, int> counter = new Dictionary<string, int>();
                    foreach (Item item in Items)
                    {
                        if (!item.IsCarriageItem)
                        {
                            if (counter.ContainsKey(item.EffectiveIdentifier))
                            {
                                counter[item.EffectiveIdentifier] = counter[item.EffectiveIdentifier] + 1;
                            }
                            else
                            {
                                counter.Add(item.EffectiveIdentifier, 1);
                            }
                        }
                    }
                    return counter.Values.Count;
                }
            }
        }
        public class Item
        {
            public int ItemID { get; set; }
            public bool IsCarriageItem { get; set; }
            public string ProductCode { get; set; }
            public string Description { get; set; }
            public string Nominal { get; set; }
            public eProductLinkStatus ProductLinkStatus { get; set; }
            public string StockID { get; set; }
            /// <summary>
            /// Returns the field that produced the match, so items linked the same way through the
            /// same value share an identifier. Any other status gives an empty string.
            /// </summary>
            public string EffectiveIdentifier
            {
                get
                {
                    switch (this.ProductLinkStatus)
                    {
                        case eProductLinkStatus.FoundByDescription:
                            return this.Description;

                        case eProductLinkStatus.FoundByNominal:
                            return this.Nominal;

                        case eProductLinkStatus.FoundByProductCode:
                            return this.ProductCode;

                        default:
                            return string.Empty;
                    }
                }
            }
            public Item(int id, bool carriage)
            {
                this.ItemID = id;
                this.IsCarriageItem = carriage;
            }
        }
        public enum eProductLinkStatus
        {
            /// <summary>
            /// This is value 0, so a newly built Item reads Unknown until ProcessItems resets it to
            /// NotFound.
            /// </summary>
            Unknown,
            NotFound,

            //Accepted only in sales lines - because on next pass we assume purchases are nominals not stock and need to be found
            SalesBlankProductCode,

            //Accepted in sales and purchase lines
            FoundByProductCode,
            FoundByDescription,
            FoundByNominal,
        }
    }
}
