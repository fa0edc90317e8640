/*
 * Posts invoices and credits to a QuickBooks desktop company through QBFC and checks the customer
 * balance read back, then checks that the QuickBooks Online accounts cache finds a stored item.
 * Each QuickBooksInvoiceTests test gets a new instance. Its constructor opens a connection, begins
 * a session and creates the one request set that the invoices and every query in that test share.
 * Because that set is shared, ClearExistingRequests runs before a customer add is appended.
 * Customer names end in a fresh GUID so the customer query can pick out this test's record.
 */
using System;
using Garrora.Accounting;
using Garrora.Accounting.Caching;
using Garrora.Accounting.Providers.QuickBooks;
using Garrora.Accounting.Providers.QuickBooks.Helpers;
using Garrora.Accounting.Providers.QuickBooksOnline;
using Garrora.Tests;
using Intuit.Ipp.Core;
using Intuit.Ipp.Data;
using QBFC11Lib;
using Xunit;

namespace Accounting.Tests
{
    /// <summary>
    /// Invoices posted to QuickBooks desktop through one session (the stand-in keeps the company
    /// file in memory).
    /// </summary>
    public class QuickBooksInvoiceTests
    {
        private readonly QBSessionManager _session = new QBSessionManager();
        private readonly IMsgSetRequest _requests;

        public QuickBooksInvoiceTests()
        {
            _session.OpenConnection("", "GARRORA4");
            _session.BeginSession("", ENOpenMode.omDontCare);
            // US request set at qbXML 8.0; the connection must be open and the session begun
            // before it is created.
            _requests = _session.CreateMsgSetRequest("US", 8, 0);
        }

        private QBInvoice NewInvoice(string accountRef, double net)
        {
            // Each invoice posts through this test's session and request set and has one labour
            // line, so its net amount is the whole balance it adds.
            QBInvoice invoice = new QBInvoice { SessionManager = _session, RequestMsgSet = _requests, AccountRef = accountRef, InvoiceNumber = "0", InvoiceDate = DateTime.Today };
            invoice.Items.Add(new InvoiceItem { StockCode = "LABOUR", Description = "Call-out", OrderQuantity = 1, NetAmount = net });
            return invoice;
        }

        [Fact]
        public void PostedInvoiceCountsTowardsTheCustomersBalance()
        {
            string name = "Acme " + Guid.NewGuid().ToString("N");
            QBFCHelper.ClearExistingRequests(_requests);
            _requests.AppendCustomerAddRq().Name.SetValue(name);
            // The add's single response carries the new customer's ListID, which the invoices then
            // use as their account reference.
            string listID = QBFCHelper.GetValue<string>(((ICustomerRet)QBQueryUtils.GetSingleRs(_session.DoRequests(_requests)).Detail).ListID);

            Assert.True(NewInvoice(listID, 120.5).Post(PostType.InvoiceAndLedger));

            new CustomerQueryHelper().BuildQueryRq(_requests);
            // The query lists customers; Find keeps the one with this test's unique name.
            QBCustomerAddress customer = (QBCustomerAddress)CustomerQueryHelper.GetFromRetList(QBQueryUtils.GetSingleRs(_session.DoRequests(_requests)).Detail as ICustomerRetList).Find(c => c.Name == name);
            Assert.Equal(listID, customer.CustomerRef);
            Assert.Equal(120.5, customer.TotalBalance);
        }

        [Fact]
        public void PostedCreditReducesTheCustomersBalance()
        {
            string name = "Acme " + Guid.NewGuid().ToString("N");
            QBFCHelper.ClearExistingRequests(_requests);
            _requests.AppendCustomerAddRq().Name.SetValue(name);
            string listID = QBFCHelper.GetValue<string>(((ICustomerRet)QBQueryUtils.GetSingleRs(_session.DoRequests(_requests)).Detail).ListID);

            Assert.True(NewInvoice(listID, 100).Post(PostType.InvoiceAndLedger));
            QBInvoice credit = NewInvoice(listID, 30);
            // Marked as a service credit, the 30 is taken off the 100 invoice, leaving the 70
            // asserted below.
            credit.InvoiceType = InvoiceType.ServiceCredit;
            Assert.True(credit.Post(PostType.InvoiceAndLedger));

            new CustomerQueryHelper().BuildQueryRq(_requests);
            QBCustomerAddress customer = (QBCustomerAddress)CustomerQueryHelper.GetFromRetList(QBQueryUtils.GetSingleRs(_session.DoRequests(_requests)).Detail as ICustomerRetList).Find(c => c.Name == name);
            Assert.Equal(70, customer.TotalBalance);
        }

        [Fact]
        public void InvoiceForAnUnknownCustomerIsRefused()
        {
            // An account reference with no matching customer makes Post throw rather than return
            // false.
            Assert.ThrowsAny<AccountingProviderException>(() => NewInvoice("NOSUCH", 10).Post(PostType.InvoiceAndLedger));
        }
    }

    /// <summary>
    /// QuickBooks Online connected through the accounts settings; the stand-in keeps the company
    /// of the realm in memory.
    /// </summary>
    [Collection("Database")]
    public class QuickBooksOnlineCacheTests
    {
        public QuickBooksOnlineCacheTests(NewDatabase db)
        {
        }

        [Fact]
        public void CachedStockRecordIsFoundByItsMixedCaseCodeAndName()
        {
            // A new realm per run gives a company holding just this item, with a mixed-case SKU
            // and name.
            string realm = Guid.NewGuid().ToString("N");
            QboCompany.Setup(realm, "Sparks Ltd", "GB").Store(new Item { Name = "Cable 2.5mm", Sku = "Cable-2.5", Type = ItemTypeEnum.Service, TypeSpecified = true });
            // The provider takes its token and realm from these settings, so they are set before
            // it is created.
            Garrora.Settings.Accounts.QBO.Connection.OAuth2_AccessToken = "access";
            Garrora.Settings.Accounts.QBO.Connection.OAuth2_RealmID = realm;

            AccountsCache cache = new AccountsCache();
            QBOAccountsProvider ap = new QBOAccountsProvider();
            Assert.NotNull(cache.GetStockRecordByCode(ap, "Cable-2.5"));
            Assert.NotNull(cache.GetStockRecordByName(ap, "Cable 2.5mm"));
        }
    }
}
