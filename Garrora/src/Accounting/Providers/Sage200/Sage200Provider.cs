/*
 * Connects to a locally installed Sage 200 through a version-specific core app object chosen by
 * the configured Sage200.Version. It then serves account data and creates document objects for the
 * rest of the accounting layer. The constructor checks the activation key, connects, and selects
 * the named company. The methods that read Sage then go through the single sageApp field and copy
 * the core objects' fields into the application's own TaxCode, StockRecord, address and Currency
 * types. The service invoice and credit factories pass that same connection to the Sage200Invoice
 * they return, and Dispose disconnects while ignoring any error.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.Test;
using static Garrora.Settings.Accounts;
using Sage200Core_Common;
using System;
using System.Collections.Generic;


namespace Garrora.Accounting.Providers.Sage200
{
    using Sage200 = global::Garrora.Settings.Accounts.Sage200;

    public class Sage200Provider : IAccountsProvider, IDisposable
    {
        /// <summary>
        /// Assigned only in the constructor. Once the constructor returns normally, this holds a
        /// connected app with an active company, because every other path out of the constructor
        /// throws.
        /// </summary>
        ISage200CoreApp sageApp = null;

        /// <summary>
        /// Reported as false: the address, stock, tax code and currency lists are rebuilt from Sage
        /// on every call.
        /// </summary>
        public bool UsesInMemoryCaching => false;      

        /// <summary>
        /// The order matters: connect with the given credentials, confirm there is at least one
        /// company, then select companyName and check that a company became active.
        /// </summary>
        public Sage200Provider(string companyName, string username, string password)
        {
            // The activation flag is checked first. When it is false, the constructor throws
            // Sage200FeatureNotPermittedException without connecting.
            if (TContext.Current.ActivationInfo.Sage200)
            {
                try
                {

                    // Picks the core implementation that matches the configured version; for
                    // example, Version 18 creates Sage200_18_App. Any other value leaves sageApp
                    // null, so Connect throws NullReferenceException, which the general catch
                    // turns into a Sage200Exception.
                    if (Sage200.Version == 16)
                        sageApp = new Sage200Core16.Sage200_16_App();
                    else if (Sage200.Version == 17)
                        sageApp = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App();
                    else if (Sage200.Version == 18)
                        sageApp = new Sage200Core18.Sage200_18_App();
                    else if (Sage200.Version == 19)
                        sageApp = new Sage200Core19.Sage200_19_App();
                    else if (Sage200.Version == 20)
                        sageApp = new Sage200Core20.Sage200_20_App();

                    sageApp.Connect(username, password);
                    // Both Sage200Exceptions thrown in this block are caught by the general catch
                    // below. They are rethrown with the "Error returned from Sage 200" prefix in
                    // front of their own message.
                    if (sageApp.CompanyCount == 0)
                        throw new Sage200Exception("Sage 200 is installed but has no companies set up.  Please check your Sage 200 configuration");
                    sageApp.SelectCompany(companyName);
                    // ActiveCompanyNull is checked right after SelectCompany, so a name that
                    // selects nothing becomes an error that quotes the company name.
                    if (sageApp.ActiveCompanyNull)
                        throw new Sage200Exception("Company \"" + companyName + "\" was not found in Sage 200, please check your settings");
                }
                catch (System.TypeInitializationException ex)
                {
                    // A TypeInitializationException raised while creating or using the core types
                    // is reported as Sage 200 not being installed, with the runtime's message
                    // appended. This catch must stay above the general one, because C# rejects a
                    // catch clause that an earlier, more general clause already covers.
                    throw new Sage200Exception("Sage 200 does not appear to be installed on this computer\n\n" + ex.Message);
                }
                catch (Exception ex)
                {
                    // Every other failure is rewrapped using only its message text, including the
                    // null sageApp case and the two checks above; the original exception object is
                    // not attached.
                    throw new Sage200Exception("Error returned from Sage 200 :-\n\n" + ex.Message);
                }
            }
            else
                throw new Sage200FeatureNotPermittedException("Sage200 link feature not permitted by this key");
        }

        /// <summary>
        /// Passes straight through to the connected app on each call. The purchase version below
        /// does the same for the purchase ledger.
        /// </summary>
        public bool IsAutoGenerateAccountNumbersSet_SALES()
        {
            return sageApp.IsAutoGenerateAccountNumbersSet_SALES;
        }

        public bool IsAutoGenerateAccountNumbersSet_PURCHASE()
        {
            return sageApp.IsAutoGenerateAccountNumbersSet_PURCHASE;
        }

        public bool NominalExists(string accountRef)
        {
            // Lookups here need CC and Dept as well, so this overload always throws a developer
            // exception that points to the three-argument one.
            throw new Core.Exceptions.GarroraDeveloperException("Use overload taking Nominal, CC & Dept");
        }

        public bool NominalExists(string accountRef, string CC, string Dept)
        {
            // A null CC or Dept becomes an empty string before the call. For example,
            // NominalExists("4000", null, null) asks the app about ("4000", "", "").
            if (CC == null)
                CC = "";
            if (Dept == null)
                Dept = "";

            return sageApp.NominalExists(accountRef, CC, Dept);
        }

        public List<TaxCode> GetTaxCodes()
        {
            // Builds a new list on every call by copying Description, Rate and Code from each core
            // tax code, so callers may change the result freely.
            List<TaxCode> codes = new List<TaxCode>();
            foreach (ISage200CoreTaxCode code in sageApp.GetTaxCodes())
            {
                TaxCode theCode = new TaxCode();
                theCode.Description = code.Description;
                theCode.Rate = code.Rate;
                theCode.Code = code.Code;
                codes.Add(theCode);
            }

            return codes;
        }
        public List<StockRecord> GetStockRecords()
        {
            List<StockRecord> records = new List<StockRecord>();
            foreach (ISage200CoreStockRecord rec in sageApp.GetStockRecords())
            {
                StockRecord record = new StockRecord();
                record.ProductCode = rec.ProductCode;
                record.Description = rec.Description;
                record.SalesPrice = Convert.ToDouble(rec.SalesPrice);
                record.CurrencyCode = rec.CurrencyCode;
                foreach (ISage200CoreStockRecordPriceListItem price in rec.PriceListItems)
                {
                    StockRecord_PriceListItem plItem = new StockRecord_PriceListItem();
                    plItem.Price = Convert.ToDouble(price.Price);
                    plItem.PriceListName = price.PriceListName;
                    plItem.CurrencyCode = price.CurrencyCode;
                    record.PriceListItems.Add(plItem);
                }
                record.SalesNominalCode = rec.SalesNominal;
                record.SalesNominalCode_CC = rec.SalesNominalCC;
                record.SalesNominalCode_Dept = rec.SalesNominalDept;
                record.PurchaseNominalCode = rec.PurchaseNominal;
                record.PurchaseNominalCode_CC = rec.PurchaseNominalCC;
                record.PurchaseNominalCode_Dept = rec.PurchaseNominalDept;
                records.Add(record);
            }

            return records;
        }

        public List<INominalRecord> GetNominalRecords()
        {
            List<INominalRecord> nominal = new List<INominalRecord>();

            return nominal;
        }

        public string GetNextInvoiceRef()
        {
            return "";
        }

        public string GetNextPORef()
        {
            return "";
        }

        public List<ISupplierAddress> GetSupplierAddresses()
        {
            List<ISupplierAddress> suppliers = new List<ISupplierAddress>();
            // Every supplier is mapped as a RegisteredAddress. The post code goes into
            // Address.Line5, and only the first email is kept, or none when the list is empty. The
            // supplier's reference is stored in CustomerRef.
            foreach (ISage200CoreSupplierAddress addr in sageApp.GetSupplierAddresses())
            {
                Sage200SupplierAddress newAddr = new Sage200SupplierAddress();
                newAddr.AddressType = Address.AddressType.RegisteredAddress;
                newAddr.Name = addr.Name;
                newAddr.Address.Line1 = addr.Line1;
                newAddr.Address.Line2 = addr.Line2;
                newAddr.Address.Line3 = addr.Line3;
                newAddr.Address.Line4 = addr.Line4;
                newAddr.CountryCode = addr.CountryCode;
                newAddr.Address.Line5 = addr.PostCode;
                newAddr.ContactName = addr.ContactName;
                newAddr.Telephone = addr.Telephone;
                newAddr.Fax = addr.Fax;
                if (addr.Emails.Count > 0)
                    newAddr.Email = addr.Emails[0];
                newAddr.VatNumber = addr.VatNumber;
                newAddr.CustomerRef = addr.SupplierRef;
                newAddr.DefaultNominal = addr.DefaultNominal;
                newAddr.DefaultTaxCode = addr.DefaultTaxCode;
                suppliers.Add(newAddr);
            }

            return suppliers;
        }

        public List<ICustomerAddress> GetCustomerAddresses()
        {
            // Delegates with registeredOnly set to false.
            return GetCustomerAddresses(false);
        }
        public List<ICustomerAddress> GetCustomerAddresses(bool registeredOnly)
        {
            List<ICustomerAddress> customers = new List<ICustomerAddress>();

            // Uses the same mapping as the supplier addresses, but CustomerRef takes the
            // customer's own reference.
            foreach (ISage200CoreCustomerAddress addr in sageApp.GetCustomerAddresses())
            {
                Sage200CustomerAddress newAddr = new Sage200CustomerAddress();
                newAddr.AddressType = Address.AddressType.RegisteredAddress;
                newAddr.Name = addr.Name;
                newAddr.Address.Line1 = addr.Line1;
                newAddr.Address.Line2 = addr.Line2;
                newAddr.Address.Line3 = addr.Line3;
                newAddr.Address.Line4 = addr.Line4;
                newAddr.CountryCode = addr.CountryCode;
                newAddr.Address.Line5 = addr.PostCode;
                newAddr.ContactName = addr.ContactName;
                newAddr.Telephone = addr.Telephone;
                newAddr.Fax = addr.Fax;
                if (addr.Emails.Count > 0)
                    newAddr.Email = addr.Emails[0];
                newAddr.VatNumber = addr.VatNumber;
                newAddr.CustomerRef = addr.CustomerRef;
                newAddr.DefaultNominal = addr.DefaultNominal;
                newAddr.DefaultTaxCode = addr.DefaultTaxCode;
                customers.Add(newAddr);
            }


            return customers;
        }

        /// <summary>
        /// Both existence checks pass the reference unchanged to the connected app.
        /// </summary>
        public bool CustomerExists(string s)
        {
            return sageApp.CustomerExists(s);
        }

        public bool SupplierExists(string s)
        {
            return sageApp.SupplierExists(s);
        }

        public List<AgedBalance> GetAgedBalances()
        {
            return new List<AgedBalance>();
        }

        public List<Currency> GetCurrencies()
        {
            List<Currency> currencies = new List<Currency>();
            // Copies Code, Name and CurrencyCode from each core currency into a new list.
            foreach (ISage200CoreCurrency cur in sageApp.GetCurrencies())
            {
                Currency record = new Currency();
                record.Code = cur.Code;
                record.Name = cur.Name;
                record.CurrencyCode = cur.CurrencyCode;
                currencies.Add(record);
            }
            return currencies;
        }

        public IInvoice CreateSalesProductInvoice()
        {
            return new Sage200Invoice();
        }
        public IInvoice CreateSalesServiceInvoice()
        {
            // A service invoice is built with InvoiceType.ProductInvoice and the Service ledger.
            return new Sage200Invoice() { sageApp = sageApp, InvoiceType = InvoiceType.ProductInvoice, LedgerType = LedgerType.Service, PaymentType = TransactionType.SalesInvoice };
        }

        public IInvoice CreateSalesServiceCredit()
        {
            // Service credits get the ServiceCredit invoice and ledger types and the SalesCredit
            // payment type. Like the service invoice, they share this provider's connection.
            return new Sage200Invoice() { sageApp = sageApp, InvoiceType = InvoiceType.ServiceCredit, LedgerType = LedgerType.ServiceCredit, PaymentType = TransactionType.SalesCredit };
        }

        public IInvoice CreatePurchaseProductInvoice()
        {
            return new Sage200Invoice();
        }
        public IInvoice CreatePurchaseServiceInvoice()
        {
            // Matches the sales service invoice, except that the payment type is PurchaseInvoice.
            return new Sage200Invoice() { sageApp = sageApp, InvoiceType = InvoiceType.ProductInvoice, LedgerType = LedgerType.Service, PaymentType = TransactionType.PurchaseInvoice };
        }
        public IInvoice CreatePurchaseCredit()
        {
            // Purchase credits use InvoiceType.ProductCredit, with PurchaseCredit as both the
            // ledger type and the payment type.
            return new Sage200Invoice() { sageApp = sageApp, InvoiceType = InvoiceType.ProductCredit, LedgerType = LedgerType.PurchaseCredit, PaymentType = TransactionType.PurchaseCredit };
        }
        public IPurchaseOrder CreatePurchaseOrder()
        {
            return new Sage200PurchaseOrder();
        }
        public ISalesOrder CreateSalesOrder()
        {
            return new Sage200SalesOrder();
        }

        public IPurchaseRecord CreatePurchaseRecord()
        {
            return new Sage200PurchaseRecord();
        }

        public ISalesRecord CreateSalesRecord()
        {
            return new Sage200SalesRecord();
        }

        public ISalesReceipt CreateSalesReceipt()
        {
            return new Sage200SalesReceipt();
        }
        public IStockRecords CreateStockRecords()
        {
            return new Sage200StockRecords();
        }
        /// <summary>
        /// Errors from Disconnect are swallowed, so disposal never throws. sageApp is not cleared,
        /// so a second Dispose calls Disconnect again.
        /// </summary>
        public void Dispose()
        {
            if (sageApp != null)
            {
                try
                {
                    sageApp.Disconnect();
                }
                catch { }
            }
        }
    }
}
