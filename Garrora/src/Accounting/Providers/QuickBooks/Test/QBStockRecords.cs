/*
 * Reads all QuickBooks items and turns service and inventory items into StockRecord objects.
 * GetStockRecords checks that a session manager and a message set were supplied, builds one
 * unfiltered item query into the message set, sends it with DoRequests and hands the response to
 * WalkItemQueryRs. That method picks out item query responses and passes their item lists to
 * WalkOR. WalkOR builds one record per service or inventory item and skips every other item kind.
 * The session manager is used as given, and nothing here opens or closes it.
 */
using System.Collections.Generic;
using QBFC11Lib;

namespace Garrora.Accounting.Providers.QuickBooks.Test
{
    public class QBStockRecords : Garrora.Accounting.Interfaces.Test.IStockRecords
    {
        public QBSessionManager SessionManager { get; set; }

        public IMsgSetRequest RequestMsgSet { get; set; }

        /// <summary>
        /// Both properties must be set first; a missing one raises NullReferenceException naming
        /// it, before any request is built.
        /// </summary>
        public List<StockRecord> GetStockRecords()
        {
            if (SessionManager == null)
            {
                throw new System.NullReferenceException("SessionManager cannot be null.");
            }

            if (RequestMsgSet == null)
            {
                throw new System.NullReferenceException("RequestMsgSet cannot be null.");
            }

            // The message set is cleared and refilled here, so any requests already in it are
            // lost.
            BuildItemQueryRq(RequestMsgSet);
            IMsgSetResponse responseMsgSet = SessionManager.DoRequests(RequestMsgSet);
            return WalkItemQueryRs(responseMsgSet);
            
        }

        private void BuildItemQueryRq(IMsgSetRequest requestMsgSet)
        {
            Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.ClearExistingRequests(requestMsgSet);
            // Just make one request without any of the optional filters
            requestMsgSet.AppendItemQueryRq();
        }

        /// <summary>
        /// A null response set or a null response list yields an empty list rather than an error.
        /// </summary>
        private List<StockRecord> WalkItemQueryRs(IMsgSetResponse responseMsgSet)
        {
            List<StockRecord> results = new List<StockRecord>();

            if (responseMsgSet == null)
            {
                return results;
            }

            IResponseList responseList = responseMsgSet.ResponseList;

            if (responseList == null)
            {
                return results;
            }

            // Every response in the set is examined, not only the first one.
            for (int i = 0; i < responseList.Count; i++)
            {
                IResponse response = responseList.GetAt(i);
                
                // Responses with a negative status code or no Detail are skipped. Of the rest,
                // only item query responses are read, so other response types in the set add
                // nothing.
                if (response.StatusCode >= 0 && response.Detail != null)
                {
                    ENResponseType responseType = (ENResponseType)response.Type.GetValue();

                    if (responseType == ENResponseType.rtItemQueryRs)
                    {
                        IORItemRetList itemRetList = (IORItemRetList)response.Detail;
                        results.AddRange(WalkOR(itemRetList));
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Each entry of the item list holds one item kind. Only the service and inventory branches
        /// below produce records, so entries of any other kind add nothing.
        /// </summary>
        internal static List<StockRecord> WalkOR(IORItemRetList ORList)
        {
            List<StockRecord> results = new List<StockRecord>();

            if (ORList == null)
            {
                return results;
            }

            for (int i = 0; i < ORList.Count ; i++)
            {
                IORItemRet orIR = ORList.GetAt(i);

                #region ItemService
                if (orIR.ItemServiceRet != null)
                {
                    // These defaults stay in place when a reference is missing: empty text for tax
                    // code, unit and nominal code, and 0 for price.
                    string taxCode = string.Empty;
                    string unitOfSale = string.Empty;
                    double salesPrice = 0;
                    string salesNominalCode = string.Empty;

                    // ProductCode takes the ListID and Description takes the item's short Name,
                    // not its full name.
                    string qbProductCode = orIR.ItemServiceRet.ListID.GetValue();
                    string qbDescription = orIR.ItemServiceRet.Name.GetValue();
                    string qbFullName = orIR.ItemServiceRet.FullName.GetValue();
                    bool isActive = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<bool>(orIR.ItemServiceRet.IsActive);

                    if (orIR.ItemServiceRet.UnitOfMeasureSetRef != null)
                    {
                        string unitOfSaleListId = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(orIR.ItemServiceRet.UnitOfMeasureSetRef.ListID);
                        unitOfSale = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(orIR.ItemServiceRet.UnitOfMeasureSetRef.FullName);
                    }
                    
                    if (orIR.ItemServiceRet.SalesTaxCodeRef != null)
                    {
                        taxCode = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(orIR.ItemServiceRet.SalesTaxCodeRef.ListID);
                    }

                    // The price and income account sit inside the sales-or-purchase block; if that
                    // block or its price is absent, the price stays 0.
                    if (orIR.ItemServiceRet.ORSalesPurchase != null)
                    {
                        if (orIR.ItemServiceRet.ORSalesPurchase.SalesOrPurchase != null)
                        {
                            string description = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(orIR.ItemServiceRet.ORSalesPurchase.SalesOrPurchase.Desc);

                            if (orIR.ItemServiceRet.ORSalesPurchase.SalesOrPurchase.ORPrice != null)
                            {
                                salesPrice = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<double>(orIR.ItemServiceRet.ORSalesPurchase.SalesOrPurchase.ORPrice.Price);
                            }

                            if (orIR.ItemServiceRet.ORSalesPurchase.SalesOrPurchase.AccountRef != null)
                            {
                                // The nominal code is the account's full name, while the tax code
                                // above is a ListID.
                                salesNominalCode = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(orIR.ItemServiceRet.ORSalesPurchase.SalesOrPurchase.AccountRef.FullName);
                            }
                        }
                    }
                    // Service records leave QuantityFree and QuantityInStock unset.
                    results.Add(new StockRecord()
                    {
                        Description = qbDescription,
                        SalesNominalCode = salesNominalCode,
                        ProductCode = qbProductCode,
                        SalesPrice = salesPrice,
                        TaxCode = taxCode,
                        Type = StockItemType.ServiceItem,
                        UnitOfSale = unitOfSale
                    });
                }

                #endregion
                #region ItemInventory
                if (orIR.ItemInventoryRet != null)
                {
                    
                    string unitOfSale = string.Empty;
                    string taxCode = string.Empty;
                    double salesPrice = 0;
                    string salesNominalCode = string.Empty;
                    int freeQty = 0;
                    
                    // As with services, the ListID becomes the product code and the Name becomes
                    // the description.
                    string productCode = orIR.ItemInventoryRet.ListID.GetValue();
                    string description = orIR.ItemInventoryRet.Name.GetValue();
                    
                    if (orIR.ItemInventoryRet.UnitOfMeasureSetRef != null)
                    {
                        unitOfSale = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(orIR.ItemInventoryRet.UnitOfMeasureSetRef.FullName);
                    }
                    if (orIR.ItemInventoryRet.SalesTaxCodeRef != null)
                    {
                        taxCode = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(orIR.ItemInventoryRet.SalesTaxCodeRef.ListID);
                    }

                    // Inventory items carry the sales price directly, so no sales-or-purchase
                    // block is read; an absent price reads as 0.
                    salesPrice = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<double>(orIR.ItemInventoryRet.SalesPrice);

                   
                    // The income account's full name serves as the sales nominal code.
                    if (orIR.ItemInventoryRet.IncomeAccountRef != null)
                    {
                        salesNominalCode = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<string>(orIR.ItemInventoryRet.IncomeAccountRef.FullName);
                    }

                    int qtyOnSalesOrder = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<int>(orIR.ItemInventoryRet.QuantityOnSalesOrder);
                    // Free quantity is on hand minus on sales order, and stock is rebuilt by
                    // adding the sales-order quantity back. For example, 10 on hand and 3 on order
                    // give QuantityFree 7 and QuantityInStock 10. A quantity that GetValue cannot
                    // read as an int counts as 0.
                    freeQty = Garrora.Accounting.Providers.QuickBooks.Helpers.QBFCHelper.GetValue<int>(orIR.ItemInventoryRet.QuantityOnHand) - qtyOnSalesOrder;
                    results.Add(new StockRecord()
                    {
                        Description = description,
                        SalesNominalCode = salesNominalCode,
                        ProductCode = productCode,
                        SalesPrice = salesPrice,
                        TaxCode = taxCode,
                        Type = StockItemType.StockItem,
                        UnitOfSale = unitOfSale,
                        QuantityFree = freeQty,
                        QuantityInStock = freeQty + qtyOnSalesOrder
                    });

                }
                #endregion
            }

            return results;
        }
    }
}
