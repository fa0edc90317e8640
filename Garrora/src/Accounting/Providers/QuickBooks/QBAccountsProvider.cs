/*
 * Connects to QuickBooks through one QBFC session and reads its customers, suppliers, accounts,
 * items, sales tax items, currencies and invoices, converting each result into the accounting
 * interfaces. Each query has a helper write its request into the one shared RequestMsgSet.
 * GetResponseFromHelper then sends it and returns the first response, and the calling method
 * checks the response type before the helper turns the list into objects. Invoices and stock
 * records receive the same session and request set, and purchase records receive the provider
 * itself, so every post goes through that shared state. Construction opens the connection and
 * session, and Dispose ends and closes them, so any use must come between the two.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.QuickBooks;
using Garrora.Accounting.Interfaces.Test;
using Garrora.Accounting.Providers.QuickBooks.Helpers;
using Garrora.Accounting.Providers.QuickBooks.Test;
using Core.Exceptions;
using QBFC11Lib;
using QBInvoice = Garrora.Accounting.Providers.QuickBooks.QBInvoice;
using QBPurchaseRecord = Garrora.Accounting.Providers.QuickBooks.QBPurchaseRecord;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Garrora.Accounting.Providers.QuickBooks
{
    public class QBAccountsProvider : IAccountsProvider, IDisposable
    {
        /// <summary>
        /// Shared with every invoice and stock record this provider creates. SelectiveDispose sets
        /// it to null, after which any query fails at DoRequests.
        /// </summary>
        public QBSessionManager SessionManager;
        /// <summary>
        /// The single request set that all queries and posts reuse. QBInvoice and QBPurchaseRecord
        /// clear it before appending their own request, so only one request goes out at a time.
        /// </summary>
        public IMsgSetRequest RequestMsgSet;
        /// <summary>
        /// Reports no caching: each lookup, including every CustomerExists or NominalExists call,
        /// fetches the full list from QuickBooks again.
        /// </summary>
        public bool UsesInMemoryCaching
        {
            get
            {
                return false;
            }
        }

        public QBAccountsProvider()
        {
            try
            {
                SessionManager = new QBSessionManager();
                // The connection must be open before BeginSession is called; the empty first
                // argument leaves the application ID unset.
                SessionManager.OpenConnection("", "GARRORA4");

                try
                {
                    // An empty file path uses the company file currently open in QuickBooks, and
                    // omDontCare accepts either single-user or multi-user mode.
                    SessionManager.BeginSession("", ENOpenMode.omDontCare);

                    //Get the RequestMsgSet based on the supported environment/version
                    RequestMsgSet = SessionManager.CreateMsgSetRequest("US", 8, 0);
                    // With roeContinue, QuickBooks goes on with later requests in the set after
                    // one fails, so errors have to be read from each response's status instead of
                    // stopping the batch.
                    RequestMsgSet.Attributes.OnError = ENRqOnError.roeContinue;
                }
                catch (Exception ex)
                {
                    // The outer catch also runs SelectiveDispose; by then SessionManager is null,
                    // so the second call does nothing.
                    SelectiveDispose();
                    // The outer handler catches this QBException and wraps it in the connection
                    // error, so callers find this permission message as the InnerException.
                    throw new QBException("Error establishing QuickBooks session. Has the user granted permission for this application to access accounts when QB is not open?", ex);
                }
            }
            catch (Exception ex)
            {
                // Ends any session that was begun and closes the connection before rethrowing, so
                // a failed constructor leaves no connection open.
                SelectiveDispose();
                throw new QBException("Error while connecting to QuickBooks", ex);
            }
        }

        #region IAccountsProvider Members

        /// <summary>
        /// Each sales factory gives the invoice this provider's session and shared request set.
        /// InvoiceType, LedgerType and PaymentType choose between a product sale, a service sale
        /// and a service credit.
        /// </summary>
        public IInvoice CreateSalesProductInvoice()
        {
            QBInvoice invoice = new QBInvoice()
            {
                SessionManager = SessionManager,
                RequestMsgSet = RequestMsgSet,
                InvoiceType = InvoiceType.ProductInvoice,
                LedgerType = LedgerType.Product,
                PaymentType = TransactionType.SalesInvoice
            };

            return invoice;
        }

        public IInvoice CreateSalesServiceInvoice()
        {
            QBInvoice invoice = new QBInvoice()
            {
                SessionManager = SessionManager,
                RequestMsgSet = RequestMsgSet,
                InvoiceType = InvoiceType.ServiceInvoice,
                LedgerType = LedgerType.Service,
                PaymentType = TransactionType.SalesInvoice
            };

            return invoice;
        }

        /// <summary>
        /// InvoiceType ServiceCredit makes QBInvoice negate each line's net amount when it posts.
        /// </summary>
        public IInvoice CreateSalesServiceCredit()
        {
            QBInvoice invoice = new QBInvoice()
            {
                SessionManager = SessionManager,
                RequestMsgSet = RequestMsgSet,
                InvoiceType = InvoiceType.ServiceCredit,
                LedgerType = LedgerType.ServiceCredit,
                PaymentType = TransactionType.SalesCredit
            };

            return invoice;
        }

        public IInvoice CreatePurchaseProductInvoice()
        {
            throw new NotImplementedException();
        }

        public IInvoice CreatePurchaseServiceInvoice()
        {
            throw new NotImplementedException();
        }

        public IPurchaseOrder CreatePurchaseOrder()
        {
            throw new NotImplementedException();
        }

        public ISalesOrder CreateSalesOrder()
        {
            throw new NotImplementedException();
        }

        public ISalesReceipt CreateSalesReceipt()
        {
            throw new NotImplementedException();
        }

        public IInvoice CreatePurchaseCredit()
        {
            throw new NotImplementedException();
        }

        public ISalesRecord CreateSalesRecord()
        {
            QBSalesRecord salesRecord = new QBSalesRecord();
            salesRecord.AccountsProvider = this;

            return salesRecord;
        }

        /// <summary>
        /// The purchase record gets the provider itself, and it reaches QuickBooks through this
        /// provider's RequestMsgSet and GetResponseFromHelper.
        /// </summary>
        public IPurchaseRecord CreatePurchaseRecord()
        {
            QBPurchaseRecord purchaseRecord = new QBPurchaseRecord();
            purchaseRecord.AccountsProvider = this;

            return purchaseRecord;
        }

        /// <summary>
        /// Returns an empty list when there is no response, or when the response has no Detail, as
        /// with an error status or no matching records. It throws QBException when the response is
        /// of another type. The other list readers below follow the same pattern.
        /// </summary>
        public List<ICustomerAddress> GetCustomerAddresses()
        {
            List<ICustomerAddress> rtn = new List<ICustomerAddress>();

            IResponse response = GetResponseFromHelper(new CustomerQueryHelper());

            if (response != null)
            {
                if (response.Detail != null)
                {
                    ENResponseType resp_type = (ENResponseType)response.Type.GetValue();

                    if (resp_type == ENResponseType.rtCustomerQueryRs)
                    {
                        rtn = CustomerQueryHelper.GetFromRetList(response.Detail as ICustomerRetList);
                    }
                    else
                    {
                        throw new QBException("Incorrect response type supplied. Expecting \"rtCustomerQueryRs\" but got " + Enum.GetName(typeof(ENResponseType), resp_type));
                    }
                }
            }

            return rtn;
        }

        public List<ICustomerAddress> GetCustomerAddresses(bool registeredOnly)
        {
            throw new NotImplementedException();
        }

        public List<AgedBalance> GetAgedBalances()
        {
            List<AgedBalance> rtn = new List<AgedBalance>();

            // Customers are ordered by name and fetched fresh on each call. The cast requires
            // every address to be a QBCustomerAddress; any other type throws InvalidCastException.
            foreach (var customer in GetCustomerAddresses().OrderBy(o => o.Name).ToList())
            {
                AgedBalance ab = new AgedBalance();
                ab.Name = customer.Name;
                ab.CustomerRef = customer.CustomerRef;
                ab.TotalBalance = ((QBCustomerAddress)customer).TotalBalance;

                rtn.Add(ab);
            }
            return rtn;
        }

        public List<ISupplierAddress> GetSupplierAddresses()
        {
            List<ISupplierAddress> rtn = new List<ISupplierAddress>();

            QBFC11Lib.IResponse response = GetResponseFromHelper(new SupplierQueryHelper());

            if (response != null)
            {
                if (response.Detail != null)
                {
                    ENResponseType resp_type = (ENResponseType)response.Type.GetValue();

                    if (resp_type == ENResponseType.rtVendorQueryRs)
                    {
                        rtn = SupplierQueryHelper.GetFromRetList(response.Detail as QBFC11Lib.IVendorRetList);
                    }
                    else
                    {
                        throw new QBException("Incorrect response type supplied. Expecting \"rtVendorQueryRs\" but got " + Enum.GetName(typeof(ENResponseType), resp_type));
                    }
                }
            }

            return rtn;
        }

        public List<INominalRecord> GetNominalRecords()
        {
            List<INominalRecord> rtn = new List<INominalRecord>();

            QBFC11Lib.IResponse response = GetResponseFromHelper(new NominalQueryHelper());

            if (response != null)
            {
                if (response.Detail != null)
                {
                    ENResponseType resp_type = (ENResponseType)response.Type.GetValue();

                    if (resp_type == ENResponseType.rtAccountQueryRs)
                    {
                        // The helper's conversion decides how accounts map to nominal records;
                        // this method only checks the response type.
                        rtn = NominalQueryHelper.GetFromRetList(response.Detail as IAccountRetList);
                    }
                    else
                    {
                        throw new QBException("Incorrect response type supplied. Expecting \"rtAccountQueryRs\" but got " + Enum.GetName(typeof(ENResponseType), resp_type));
                    }

                }
            }
            return rtn;
        }

        public List<StockRecord> GetStockRecords()
        {
            List<StockRecord> rtn = new List<StockRecord>();

            QBFC11Lib.IResponse response = GetResponseFromHelper(new StockQueryHelper());

            if (response != null)
            {
                if (response.Detail != null)
                {
                    ENResponseType resp_type = (ENResponseType)response.Type.GetValue();

                    if (resp_type == ENResponseType.rtItemQueryRs)
                    {
                        // Items come back as IORItemRetList, because one item query can return
                        // items of several kinds.
                        rtn = StockQueryHelper.GetFromRetList(response.Detail as IORItemRetList);
                    }
                    else
                    {
                        throw new QBException("Incorrect response type supplied. Expecting \"rtItemQueryRs\" but got " + Enum.GetName(typeof(ENResponseType), resp_type));
                    }
                }
            }

            return rtn;
        }

        public List<TaxCode> GetTaxCodes()
        {
            List<TaxCode> rtn = new List<TaxCode>();

            QBFC11Lib.IResponse response = GetResponseFromHelper(new ItemSalesTaxQueryHelper());

            if (response != null)
            {
                if (response.Detail != null)
                {
                    ENResponseType resp_type = (ENResponseType)response.Type.GetValue();

                    if (resp_type == ENResponseType.rtItemSalesTaxQueryRs)
                    {
                        rtn = ItemSalesTaxQueryHelper.GetFromRetList(response.Detail as IItemSalesTaxRetList);
                    }
                    else
                    {
                        throw new QBException("Incorrect response type supplied. Expecting \"rtSalesTaxCodeQueryRs\" but got " + Enum.GetName(typeof(ENResponseType), resp_type));
                    }
                }
            }
            return rtn;
        }

        public List<Currency> GetCurrencies()
        {
            List<Currency> rtn = new List<Currency>();

            QBFC11Lib.IResponse response = GetResponseFromHelper(new CurrencyQueryHelper());

            if (response != null)
            {
                if (response.Detail != null)
                {
                    ENResponseType resp_type = (ENResponseType)response.Type.GetValue();

                    if (resp_type == ENResponseType.rtCurrencyQueryRs)
                    {
                        rtn = CurrencyQueryHelper.GetFromRetList(response.Detail as ICurrencyRetList);
                    }
                    else
                    {
                        throw new QBException("Incorrect response type supplied. Expecting \"rtCurrencyQueryRs\" but got " + Enum.GetName(typeof(ENResponseType), resp_type));
                    }
                }
                else if (response.StatusSeverity.ToLower() == "error")
                {
                    // Here Detail is null and the severity is error. Unlike the other readers,
                    // currencies treat this as a failure rather than returning an empty list.
                    throw new QBException("No currencies found. Quickbooks says: \"" + response.StatusMessage + "\". Most likely cause is not having turned on multi-currency in QuickBooks.");
                }
            }

            return rtn;
        }

        public bool CustomerExists(string accountRef)
        {
            // The tax list ID is discarded; only the existence test is returned.
            string taxcode = "";

            return CustomerExists(accountRef, out taxcode);
        }

        public bool CustomerExists(string accountRef, out string TaxListID)
        {
            bool exists = false;
            TaxListID = "";

            // The match on CustomerRef ignores case, so "abc01" matches "ABC01". accountRef must
            // not be null, or ToLower throws NullReferenceException.
            var rtnList = (from a in GetCustomerAddresses()
                           where a.CustomerRef.ToLower() == accountRef.ToLower()
                           select a).ToList();

            if (rtnList.Count > 0)
            {
                exists = true;
                // If several customers match, the first one in the returned list supplies the tax
                // code; with no match TaxListID stays "".
                TaxListID = rtnList[0].TaxCode;
            }

            return exists;
        }

        public bool SupplierExists(string accountRef)
        {
            // Supplier addresses expose their reference through CustomerRef, and the comparison
            // ignores case as for customers.
            return GetSupplierAddresses().Where(x => x.CustomerRef.ToLower() == accountRef.ToLower()).Count() > 0 ? true : false;
        }

        public bool NominalExists(string accountRef)
        {
            // Accounts without an AccountRef are skipped, so ToLower is never called on null.
            return GetNominalRecords().Where(nomnomnom => nomnomnom.AccountRef != null && nomnomnom.AccountRef.ToLower() == accountRef.ToLower()).Count() > 0 ? true : false;
        }

        public IStockRecords CreateStockRecords()
        {
            // Stock records get the session and request set directly, as invoices do, rather than
            // the provider.
            QBStockRecords stockRecord = new QBStockRecords();

            stockRecord.SessionManager = this.SessionManager;
            stockRecord.RequestMsgSet = this.RequestMsgSet;

            return stockRecord;
        }

        public List<IInvoice> GetInvoiceHeaders()
        {
            List<IInvoice> rtn = new List<IInvoice>();

            QBFC11Lib.IResponse response = GetResponseFromHelper(new InvoiceQueryHelper());

            if (response != null)
            {
                if (response.Detail != null)
                {
                    ENResponseType resp_type = (ENResponseType)response.Type.GetValue();

                    if (resp_type == ENResponseType.rtInvoiceQueryRs)
                    {
                        rtn = InvoiceQueryHelper.GetFromRetList(response.Detail as IInvoiceRetList);
                    }
                    else
                    {
                        throw new QBException("Incorrect response type supplied. Expecting \"rtCustomerQueryRs\" but got " + Enum.GetName(typeof(ENResponseType), resp_type));
                    }
                }
            }
            return rtn;
        }

        public string GetNextPORef()
        {
            throw new NotImplementedException();
        }

        public string GetNextInvoiceRef()
        {
            throw new GarroraDeveloperException("DO NOT USE THIS METHOD");
        }

        private string BuildNextNumber(string recent)
        {
            string rtn = string.Empty;
            // The lazy prefix lets the digit group take every trailing digit. "INV009" splits into
            // "INV" and "009", giving "INV10", so leading zeros are dropped.
            Regex pattern = new Regex("^(.*?)(\\d+)$");
            Match m = pattern.Match(recent);

            // A failed match has a single unsuccessful group, so a reference with no trailing
            // digits such as "INV" becomes "INV1".
            if (m.Groups.Count == 1)
            {
                rtn = recent + "1";
            }

            if (m.Groups.Count == 3)
            {
                int result;

                // Trailing digits beyond int range, such as "2147483648", fail TryParse and raise
                // ArgumentException.
                if (int.TryParse(m.Groups[2].Value, out result))
                {
                    rtn = m.Groups[1].Value + (result + 1).ToString();
                }
                else
                {
                    throw new ArgumentException("Something mad happened");
                }
            }

            return rtn;

        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// The null check makes repeated calls harmless, since both constructor catches and Dispose
        /// may run it.
        /// </summary>
        private void SelectiveDispose()
        {
            if (SessionManager != null)
            {
                try
                {
                    // EndSession throws when no session was begun, as when BeginSession failed in
                    // the constructor.
                    SessionManager.EndSession();
                }
                catch (Exception)
                {
                    // No session was begun, so there is nothing to end.
                }
                SessionManager.CloseConnection();
                // Clearing the field marks the provider as closed; later queries fail at
                // SessionManager.DoRequests.
                SessionManager = null;
            }
        }

        /// <summary>
        /// With a helper, the query is first written into the shared RequestMsgSet. With null,
        /// whatever the caller already appended is sent as is, as QBPurchaseRecord.SaveAsNew does.
        /// Only the first response is returned, or null when its status code is negative.
        /// </summary>
        public QBFC11Lib.IResponse GetResponseFromHelper(IQBQueryHelper helper)
        {
            SupplierQueryHelper query = new SupplierQueryHelper();

            if (helper != null)
            {
                helper.BuildQueryRq(RequestMsgSet);
            }

            // DoRequests sends every request currently in the set in one round trip and blocks
            // until QuickBooks answers.
            IMsgSetResponse responseMsgSet = SessionManager.DoRequests(RequestMsgSet);

            return QBQueryUtils.GetSingleRs(responseMsgSet);
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Ends the session and closes the connection; the provider and the objects it created
        /// cannot reach QuickBooks afterwards.
        /// </summary>
        public void Dispose()
        {
            SelectiveDispose();
        }

        #endregion

    }
}
