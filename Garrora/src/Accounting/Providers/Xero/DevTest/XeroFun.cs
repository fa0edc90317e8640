/*
    Name:      XeroFun
    Purpose:   To test Xero Api from a Console app
    Dev Notes: NOT AN INTEGRATION TEST
*/
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Garrora.Accounting.Providers.Xero.Core;
using Garrora.Accounting.Providers.Xero.Models;
using Garrora.Settings;
using Xero.Api.Common;
using Xero.Api.Core;
using Xero.Api.Core.Converters;
using Xero.Api.Core.Endpoints;
using Xero.Api.Core.Endpoints.Base;
using Xero.Api.Core.Model;
using Xero.Api.Serialization;
using PurchaseOrder = Garrora.Accounting.Providers.Xero.Models.XeroPurchaseOrder;

namespace Garrora.Accounting.Providers.Xero.DevTest
{

    /// <summary>
    /// Console harness that reads from and writes to a Xero organisation through one client, which
    /// is created the first time Api is read; each public method can be called on its own.
    /// </summary>
    public class XeroFun
    {

        /// <summary>
        /// The base64 constant is decoded into a MemoryStream, and ToArray copies the bytes out
        /// before the stream is disposed; the client is built without a rate limiter.
        /// </summary>
        private static IXeroCoreApi CreateCoreApi()
        {
            using (var cert = new MemoryStream(Convert.FromBase64String(TConst.Accounting.Xero.PublicPrivateCertBase64_v2)))
            {
                return new XCore(cert.ToArray(), false) { UserAgent = "Xero Api - Integration tests" };
            }
        }

        /// <summary>
        /// Contact id used by PostInvoice, PostPo and UpdateBob; CreateBob keeps its new contact's
        /// id only in a local, so this value stays fixed.
        /// </summary>
        private Guid _BobGuid = new Guid("1b98ee66-7563-4728-8933-7f4908fb71ff");

        /// <summary>Retrieves basic info and calls QueryXeroInvoices</summary>
        public IEnumerable<string> QueryDemoStuffYield()
        {
            // As an iterator, nothing runs until the caller enumerates, and each API call happens
            // only when the line that needs it is pulled. Reading Api here creates the client, so
            // the later direct uses of _api are non-null.
            yield return $"Your organisation is called {Api.Organisation.LegalName}\r\n";

            var accounts = Api.Accounts.Find();
            yield return $"There are {accounts.Count()} accounts, which are:\r\n";

            foreach (var account in accounts)
            {
                yield return $"    {account.Id} : {account.Name} : {account.ReportingCode} : {account.ReportingCodeName} : {account.Code} : {account.BankAccountNumber}\r\n";
            }

            yield return $"There are {Api.BankTransactions.Find().Count()} bank transactions\r\n";

            yield return $"There are {Api.BankTransfers.Find().Count()} bank transfers\r\n";

            yield return $"There are {Api.BrandingThemes.Find().Count()} branding themes\r\n";

            var contacts = Api.Contacts.Find();
            yield return $"There are {contacts.Count()} contacts, which are:\r\n";

            foreach (var contact in contacts)
            {
                // GetValueOrDefault treats a missing flag as false, so the CUST or SUPP tag is
                // left out.
                yield return $"    {contact.Id} : {contact.Name} : {contact.FirstName} : {contact.LastName} : {contact.AccountNumber} :{(contact.IsCustomer.GetValueOrDefault() ? " CUST" : string.Empty)}{(contact.IsSupplier.GetValueOrDefault() ? " SUPP" : string.Empty)}\r\n";
            }

            yield return $"There are {Api.CreditNotes.Find().Count()} credit notes\r\n";

            yield return $"There are {Api.Currencies.Find().Count()} currencies\r\n";

            yield return $"There are {Api.Employees.Find().Count()} employees\r\n";

            yield return $"There are {Api.ExpenseClaims.Find().Count()} expense claims\r\n";

            var items = Api.Items.Find();
            yield return $"There are {items.Count()} defined items, which are:\r\n";

            foreach (var item in items)
            {
                yield return $"    {item.Code} : {item.Description}\r\n";
            }

            // Only invoices are paged in full here; each other count comes from one Find call.
            yield return $"There are {GetTotalInvoiceCount()} invoices\r\n";

            yield return $"There are {_api.Journals.Find().Count()} journal entries BUT THIS IS A LIE. Max 100 are returned so you have to use ModifiedAfter and offset. Weird.\r\n";

            yield return $"There are {Api.ManualJournals.Find().Count()} manual journal entries\r\n";

            yield return $"There are {Api.Payments.Find().Count()} payments\r\n";

            yield return $"There are {Api.Receipts.Find().Count()} receipts\r\n";

            yield return $"There are {Api.RepeatingInvoices.Find().Count()} repeating invoices\r\n";

            var taxRates = Api.TaxRates.Find();
            yield return $"There are {taxRates.Count()} tax rates, which are:\r\n";

            foreach (var taxRate in taxRates)
            {
                yield return $"    {taxRate.Name} : {taxRate.TaxType} : {taxRate.DisplayTaxRate}\r\n";
            }

            yield return $"There are {Api.TrackingCategories.Find().Count()} tracking categories\r\n";

            yield return $"There are {Api.Users.Find().Count()} users\r\n";

            // ListReports turns each report list into one block of text.
            yield return string.Format(ListReports(_api.Reports.Named, "named"));
            yield return string.Format(ListReports(_api.Reports.Published, "published"));

            yield return $"Done!\r\n";
        }

        public string PostInvoice(bool final)
        {
            var inv = new XeroInvoice(Api);

            inv.ContactId = _BobGuid;
            inv.InvoiceDate = DateTime.Now;

            // One line item: quantity 1 at 6.99 gives a net amount of 6.99, posted to nominal code
            // 200.
            inv.Items.Add(new Garrora.Printing.DisplayDocument.DocumentHeading.Items.InvoiceItem
            {
                StockCode = "TSM - Black",
                Description = "Company Branded T-Shirt Medium Black",
                NominalCode = "200",

                OrderQuantity = 1,
                UnitPrice = 6.99,
                NetAmount = 6.99
            });

            // A true final posts the invoice as Authorised, a false final as Draft; each post gets
            // a new provider instance.
            var res = inv.Post(new XeroAccountsProvider(), final ? XeroInvoiceStatus.Authorised : XeroInvoiceStatus.Draft);

            // Only an OK status returns the invoice number; every other status returns the fixed
            // text.
            return res.PostStatus == PostResultStatus.OK ? inv.InvoiceNumber : "POST ERROR";
        }

        public string PostPo()
        {
            var po = new PurchaseOrder(Api);

            po.ContactId = _BobGuid;
            po.OrderDate = DateTime.Now;
            po.Items.Add(new Garrora.Printing.DisplayDocument.DocumentHeading.Items.InvoiceItem
            {
                StockCode = "TSM - Black",
                Description = "Company Branded T-Shirt Medium Black",
                NominalCode = "300",

                OrderQuantity = 1,
                UnitPrice = 6.99,
                NetAmount = 6.99
            });

            // Purchase orders are always posted as Draft, and the line item uses nominal code 300
            // instead of the invoice's 200.
            var res = po.Post(new XeroAccountsProvider(), XeroPurchaseOrderStatus.Draft);

            return res.PostStatus == PostResultStatus.OK ? po.OrderNumber : "POST ERROR";
        }

        public void CreateBob()
        {
            var bob = new Contact
            {
                Name = "CarolCorp",
                FirstName = "Bob",
                LastName = "Carolgees"
            };

            var created = Api.Contacts.Create(bob);

            // The new contact's id is read from the object that Create returns.
            var bobId = created.Id;
        }

        public void UpdateBob(string newAcRef)
        {
            try
            {
                // The contact is fetched by id, and only its account number is changed before
                // Update sends it back.
                var bill = Api.Contacts.Find(_BobGuid);
                if (bill != null) bill.AccountNumber = newAcRef;

                Api.Update(bill);
            }
            catch (global::Xero.Api.Infrastructure.Exceptions.UnauthorizedException ex)
            {
                // An authorisation failure is caught here, so the method returns normally; other
                // exceptions propagate to the caller.
                var x = ex.Message;
            }

        }

        /// <summary>
        /// Counts invoices by fetching pages until one is short. For example, pages of 100, 100 and
        /// 37 make three requests and return 237. When the total is an exact multiple of 100, one
        /// extra request comes back with 0 items.
        /// </summary>
        private int GetTotalInvoiceCount()
        {
            var pageSize = 100; // See https://github.com/XeroAPI/Xero-Net/blob/master/source/Xero.Api/Core/Endpoints/Base/GetEndpoint.cs => Function Order<T>(...)
            // Page 1 is the unpaged Find below, so the loop starts at page 2.
            var page = 2;

            // This is loads better as we can see what needs to paginate
            //
            var count = _api.Invoices.Find().Count(); // Fetch first page..
            var totCount = count;

            while (count == pageSize) // .. then keep fetching pages until we don't get a full one
            {
                // Post-increment requests the current page number and then moves it on for the
                // next pass.
                count = _api.Invoices.Page(page++).Find().Count();
                totCount += count;
            }

            return totCount;
        }

        private string ListReports(IEnumerable<string> reports, string name)
        {
            var data = new StringBuilder();
            var reportList = reports as IList<string> ?? reports.ToList(); // PErform enumeration now, to avoid repeating

            // Count and Any run on the list, not the source. With no reports the text has no
            // trailing line break, so the next line is appended straight after it.
            data.AppendFormat("There are {0} {1} reports", reportList.Count(), name);

            if (reportList.Any())
            {
                data.AppendFormat(" named:\r\n");
                foreach (var r in reportList)
                {
                    data.AppendFormat("    {0}\r\n", r);
                }
            }
            return data.ToString();
        }

        #region Private varaiables

        /// <summary>
        /// Stays null until the Api getter first runs.
        /// </summary>
        IXeroCoreApi _api;
        /// <summary>
        /// Creates the client on first access and reuses it for the lifetime of this object.
        /// </summary>
        protected IXeroCoreApi Api => _api ?? (_api = CreateCoreApi());

        #endregion

    }
}
