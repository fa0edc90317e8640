/*
 * Posts contacts and an invoice through the OAuth2 Xero provider and reads the invoice back, and
 * checks how the older Xero connector reports a bad certificate. The first test sets up an
 * organisation for a fresh tenant ID. It writes the credentials, tokens and tenant into the
 * accounts settings before asking AccountsProviderFactory for a provider, which it then casts to
 * Xero2AccountsProvider. Customers come from the program's own company records, which Customer
 * saves before they are posted.
 */
using System;
using System.Collections.Generic;
using Garrora.Accounting;
using Garrora.Accounting.Factories;
using Garrora.Accounting.Providers.Xero2;
using Garrora.Accounting.Providers.Xero2.Enums;
using Garrora.Accounting.Providers.Xero2.Models;
using Garrora.Data;
using Garrora.Tests;
using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Model.Accounting;
using Xunit;

namespace Accounting.Tests
{
    /// <summary>
    /// Xero (OAuth2) connected through the accounts settings; the stand-in keeps the organisation
    /// of the tenant in memory.
    /// </summary>
    [Collection("Database")]
    public class XeroInvoiceTests
    {
        public XeroInvoiceTests(NewDatabase db)
        {
        }

        /// <summary>
        /// Add starts a new record and Update saves it once it is marked as a customer with its
        /// account code.
        /// </summary>
        private static TCompany Customer(string name, string accountCode)
        {
            TCompany company = new TCompany();
            company.Add();
            company.CompanyName = name;
            company.CustomerAccountCode = accountCode;
            company.Customer = true;
            company.Update();
            return company;
        }

        [Fact]
        public void InvoiceForTheSecondOfTwoNewCustomersIsPostedAndReadBack()
        {
            string tenant = Guid.NewGuid().ToString();
            OrganisationStore.Setup(tenant, "Sparks Ltd", CurrencyCode.GBP);
            Garrora.Settings.Accounts.Provider = AccountsProvider.Xero;
            Garrora.Settings.Accounts.Xero.ClientId = "client";
            Garrora.Settings.Accounts.Xero.ClientSecret = "secret";
            Garrora.Settings.Accounts.Xero.AccessToken = "access";
            Garrora.Settings.Accounts.Xero.RefreshToken = "refresh";
            Garrora.Settings.Accounts.Xero.Tenant_TenantId = tenant;
            Garrora.Settings.Accounts.Xero.ContactCacheMode = Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache;
            Xero2AccountsProvider ap = (Xero2AccountsProvider)AccountsProviderFactory.Create(AccountsProviderFactory.eApplicationType.NonVisual, null);

            // A short random tag keeps names and account codes unique across runs.
            string tag = Guid.NewGuid().ToString("N").Substring(0, 6);
            foreach (TCompany customer in new[] { Customer("Acme " + tag, "ACME" + tag), Customer("Brick " + tag, "BRICK" + tag) })
                Assert.Equal(XeroPostFeedback.eXeroPostStatus.Success, ap.CreateCompanyAndPost(customer, ContactLookupMode.ByAccountRef).PostStatus);
            // ContactExists looks contacts up by account code: the posted BRICK code is found and
            // a code never posted is not.
            Assert.True(ap.ContactExists("BRICK" + tag));
            Assert.False(ap.ContactExists("NONE" + tag));

            XeroInvoice invoice = (XeroInvoice)ap.CreateSalesServiceInvoice();
            invoice.AccountRef = "BRICK" + tag;
            invoice.InvoiceDate = DateTime.Today;
            invoice.Items.Add(new InvoiceItem { Description = "Periodic inspection", OrderQuantity = 1, UnitPrice = 150, NetAmount = 150, TaxAmount = 30 });
            XeroPostFeedback posted = invoice.Post(ap, XeroInvoiceStatus.Authorised);
            // The feedback message is shown if the post fails.
            Assert.True(posted.PostStatus == XeroPostFeedback.eXeroPostStatus.Success, posted.Message);

            // The invoice is read back by its OrderNumber, and its contact name confirms it went
            // to the second customer, not the first.
            Invoice read = Assert.Single(ap.Api.GetInvoicesAsync(ap.AccessToken, ap.TenantID, invoiceNumbers: new List<string> { invoice.OrderNumber }).Result._Invoices);
            Assert.Equal("Brick " + tag, read.Contact.Name);
            Assert.Equal(150m, read.SubTotal);
            Assert.Equal(Invoice.StatusEnum.AUTHORISED, read.Status);
        }

        [Fact]
        public void CertificateThatIsNotBase64LeavesTheFirstXeroConnectorInError()
        {
            // A certificate string that isn't base64 doesn't throw from the constructor; the
            // provider keeps the FormatException and sets ApiError.
            Garrora.Accounting.Providers.Xero.XeroAccountsProvider ap = new Garrora.Accounting.Providers.Xero.XeroAccountsProvider("key", "not base64!");
            Assert.True(ap.ApiError);
            Assert.IsType<FormatException>(ap.LastApiException);
        }
    }
}
