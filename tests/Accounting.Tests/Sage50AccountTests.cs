/*
 * Writes customer accounts and invoices to a Sage 50 company through the Sage Data Objects COM
 * engine. Each test instance creates an empty temporary folder, connects a workspace to it in the
 * constructor and deletes the folder in Dispose, so no company data carries from one test to
 * another. NewCustomer builds records on that workspace. The invoice tests also point the Sage
 * path setting at the folder so SageAccountsProvider opens the same company. Two of them turn the
 * program's own invoice records into accounting invoices through AsAccountingInvoice.
 */
using System;
using System.IO;
using Garrora.Accounting;
using Garrora.Accounting.Providers.Sage50;
using Garrora.Tests;
using Xunit;

namespace Accounting.Tests
{
    /// <summary>
    /// Customer accounts written to a Sage 50 company through Data Objects (the stand-in keeps
    /// the company in a temporary data folder).
    /// </summary>
    [Collection("Database")]
    public class Sage50AccountTests : IDisposable
    {
        private readonly string _company = Path.Combine(Path.GetTempPath(), "sage50-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Late-bound COM workspace, so calls on it are resolved at run time.
        /// </summary>
        private readonly dynamic _workSpace;

        public Sage50AccountTests(NewDatabase db)
        {
            Directory.CreateDirectory(_company);
            dynamic engine = new SageDataObject280.SDOEngine();
            _workSpace = engine.Workspaces.Add("test");
            // Connect returns a bool; asserting it stops each test in this class at setup if the
            // folder can't be opened.
            Assert.True((bool)_workSpace.Connect(_company, "manager", "", "test"));
        }

        public void Dispose()
        {
            // Recursive, so files written into the folder are removed with it.
            Directory.Delete(_company, true);
        }

        private SageSalesRecord NewCustomer(string reference, string name)
        {
            // Department, tax code and currency all use the code "1"; the test that sets
            // Department to "sales" shows that a code outside those accepted throws.
            return new SageSalesRecord { WorkSpace = _workSpace, AccountReference = reference, Name = name, Department = "1", DefaultTaxCode = "1", Currency = "1" };
        }

        [Fact]
        public void NewCustomerIsSavedOnceAndUpdatedByReference()
        {
            Assert.True(NewCustomer("ACME001", "Acme").SaveAsNew());
            // A second SaveAsNew for the same reference returns false instead of replacing the
            // record.
            Assert.False(NewCustomer("ACME001", "Acme again").SaveAsNew());

            SageSalesRecord renamed = NewCustomer("ACME001", "Acme Ltd");
            renamed.Address.Line1 = "1 High Street";
            Assert.True(renamed.Update());
            // Update matches by account reference and returns false when none exists.
            Assert.False(NewCustomer("NOSUCH", "Nobody").Update());

            dynamic record = _workSpace.CreateObject("SalesRecord");
            SDOHelper.Write(record, "ACCOUNT_REF", "ACME001");
            // A raw SalesRecord is located by writing ACCOUNT_REF and calling Find, to check what
            // Update actually stored.
            Assert.True((bool)record.Find(false));
            SageSalesRecord read = new SageSalesRecord(record);
            Assert.Equal("Acme Ltd", read.Name);
            Assert.Equal("1 High Street", read.Address.Line1);
            Assert.Equal("1", read.DefaultTaxCode);
            // A record built from a found SDO record has no workspace, so one is set before
            // Update.
            read.WorkSpace = _workSpace;
            Assert.True(read.Update());
        }

        [Fact]
        public void UnrecognisedCodesAreRefusedBeforeAnythingIsWritten()
        {
            SageSalesRecord customer = NewCustomer("BAD001", "Bad codes");
            customer.Department = "sales";
            Assert.Throws<SageException>(() => customer.SaveAsNew());
            // False here shows that the refused SaveAsNew left no BAD001 account behind.
            Assert.False(NewCustomer("BAD001", "Bad codes").Update());
        }

        [Fact]
        public void InvoiceWithATextOrderReferenceIsPosted()
        {
            Assert.True(NewCustomer("ACME001", "Acme").SaveAsNew());
            Garrora.Settings.Accounts.SageL50.Path = _company;
            using (SageAccountsProvider ap = new SageAccountsProvider())
            {
                SageInvoice invoice = (SageInvoice)ap.CreateSalesServiceInvoice();
                invoice.AccountRef = "ACME001";
                // The chained assignment sets all three codes to "1".
                invoice.ForeignCurrencyCode = invoice.GlobalTaxCode = invoice.CarriageTaxCode = "1";
                invoice.InvoiceDate = DateTime.Today;
                invoice.OrderNumber = "PO-771";
                // One unit at 150 gives net 150, with 30 tax.
                invoice.Items.Add(new InvoiceItem { Description = "Periodic inspection", NominalCode = "4000", TaxCode = "1", Department = "1", OrderQuantity = 1, UnitPrice = 150, NetAmount = 150, TaxAmount = 30 });
                Assert.True(invoice.Post(PostType.InvoiceOnly));
            }
        }

        [Fact]
        public void ForeignInvoiceLinesCarryTheirAmountsAndTheChosenReference()
        {
            Assert.True(NewCustomer("ACME001", "Acme").SaveAsNew());
            Garrora.Settings.Accounts.SageL50.Path = _company;
            Garrora.Settings.Accounts.SageL50.InternalRefOption = Garrora.Settings.Accounts.SageL50.eInternalRefOption.CustomerRef;
            Garrora.Data.TInvoice inv = new Garrora.Data.TInvoice();
            inv.Add();
            // The first currency other than the default makes the invoice foreign.
            inv.Currency = Garrora.Data.TCurrency.GetList().Find(c => c.ID != Garrora.Data.TCurrency.DefaultCurrency.ID);
            inv.InvoiceReference = "OUR-1";
            inv.OrderReference = "PO-771";
            Garrora.Data.TInvoiceItem item = new Garrora.Data.TInvoiceItem();
            inv.AddItem(item);
            item.Quantity = 2;
            // 2 × 75 gives the 150 foreign net amount asserted for the line.
            item.Price = 75;
            using (SageAccountsProvider ap = new SageAccountsProvider())
            {
                // With the single-item switch either off or on, the invoice must give exactly one
                // line carrying the same amount and the order reference.
                foreach (bool single in new[] { false, true })
                {
                    Garrora.Settings.Accounts.SageL50.PostInvoiceCreditAsSingleItem = single;
                    InvoiceItem line = Assert.Single(inv.AsAccountingInvoice(ap).Items);
                    Assert.Equal(150, line.ForeignNetAmount);
                    Assert.Equal("PO-771", line.ExtOrderRef);
                }
            }
            // These settings are static, so the switch is put back to false for later tests.
            Garrora.Settings.Accounts.SageL50.PostInvoiceCreditAsSingleItem = false;
        }

        [Fact]
        public void ProductInvoiceLineWithNoProductAndNoTaxCodeTakesTheZeroRatedStockCode()
        {
            Assert.True(NewCustomer("ACME001", "Acme").SaveAsNew());
            Garrora.Settings.Accounts.SageL50.Path = _company;
            Garrora.Settings.Accounts.SageL50.PostAsProductInvoice = true;
            Garrora.Data.TInvoice inv = new Garrora.Data.TInvoice();
            inv.Add();
            Garrora.Data.TInvoiceItem item = new Garrora.Data.TInvoiceItem();
            inv.AddItem(item);
            item.Quantity = 1;
            item.Price = 75;
            using (SageAccountsProvider ap = new SageAccountsProvider())
            {
                try
                {
                    Assert.Equal("S2", Assert.Single(inv.AsAccountingInvoice(ap).Items).StockCode);
                }
                finally
                {
                    // The finally puts the switch back even when the assertion fails.
                    Garrora.Settings.Accounts.SageL50.PostAsProductInvoice = false;
                }
            }
        }
    }
}
