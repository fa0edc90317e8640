/*
 * Defines what every accounts back end supplies. Factory methods return provider-specific
 * invoices, credits, orders, receipts and customer or supplier records for the caller to fill.
 * List methods read addresses, aged balances, nominals, stock, tax codes and currencies. The
 * provider also hands out the next invoice and purchase order references and answers whether a
 * customer, supplier or nominal reference exists. It is IDisposable, so callers release it when
 * done.
 */
using System;
using System.Collections.Generic;

using Garrora.Accounting.Interfaces.Test;

namespace Garrora.Accounting.Interfaces
{
    public interface IAccountsProvider : IDisposable
    {
        IInvoice CreateSalesProductInvoice();
        IInvoice CreateSalesServiceInvoice();
        IInvoice CreateSalesServiceCredit();
        IInvoice CreatePurchaseProductInvoice();
        IInvoice CreatePurchaseServiceInvoice();
        IInvoice CreatePurchaseCredit();

        IPurchaseOrder CreatePurchaseOrder();

        ISalesOrder CreateSalesOrder();

        ISalesReceipt CreateSalesReceipt();

        ISalesRecord CreateSalesRecord();
        IPurchaseRecord CreatePurchaseRecord();

        List<ICustomerAddress> GetCustomerAddresses();
        /// <summary>
        /// The flag narrows the list when true; the parameterless overload takes no such filter.
        /// </summary>
        List<ICustomerAddress> GetCustomerAddresses(bool registeredOnly);

        List<AgedBalance> GetAgedBalances();

        List<ISupplierAddress> GetSupplierAddresses();
        List<INominalRecord> GetNominalRecords();
        List<StockRecord> GetStockRecords();
        List<TaxCode> GetTaxCodes();
        List<Currency> GetCurrencies();
        
        string GetNextInvoiceRef();
        string GetNextPORef();
        bool UsesInMemoryCaching { get; }
        IStockRecords CreateStockRecords();
        bool CustomerExists(string accountRef);
        bool SupplierExists(string accountRef);
        bool NominalExists(string accountRef);
    }
}
