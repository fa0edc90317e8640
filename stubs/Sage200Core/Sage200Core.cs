// Stand-in for the Sage 200 wrapper assemblies (Sage200Core_Common and Sage200Core16 ... 20),
// which drive Sage 200 itself and can't be had here. Only the members the Sage 200 provider calls.
// A Sage200Site holds the companies of a Sage 200 installation in memory (set up through
// Sage200Site.AddCompany, as Sage 200's own system administration does); an app connects to the
// site, selects a company, and reads and posts against it: customers and suppliers are fetched and
// saved, sales and purchase instruments are posted with their nominal and tax analysis, and lists
// are answered from what the company holds.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Sage200Core_Common
{
    public interface ISage200CoreTaxCode { string Code { get; } string Description { get; } double Rate { get; } }
    public interface ISage200CoreCurrency { string Code { get; } string Name { get; } string CurrencyCode { get; } }
    public interface ISage200CoreStockRecordPriceListItem { string PriceListName { get; } decimal Price { get; } string CurrencyCode { get; } }

    public interface ISage200CoreStockRecord
    {
        string ProductCode { get; }
        string Description { get; }
        decimal SalesPrice { get; }
        string CurrencyCode { get; }
        List<ISage200CoreStockRecordPriceListItem> PriceListItems { get; }
        string SalesNominal { get; }
        string SalesNominalCC { get; }
        string SalesNominalDept { get; }
        string PurchaseNominal { get; }
        string PurchaseNominalCC { get; }
        string PurchaseNominalDept { get; }
    }

    public interface ISage200CoreAddress
    {
        string Name { get; }
        string Line1 { get; }
        string Line2 { get; }
        string Line3 { get; }
        string Line4 { get; }
        string PostCode { get; }
        string CountryCode { get; }
        string ContactName { get; }
        string Telephone { get; }
        string Fax { get; }
        List<string> Emails { get; }
        string VatNumber { get; }
        string DefaultNominal { get; }
        string DefaultTaxCode { get; }
    }

    public interface ISage200CoreCustomerAddress : ISage200CoreAddress { string CustomerRef { get; } }
    public interface ISage200CoreSupplierAddress : ISage200CoreAddress { string SupplierRef { get; } }

    public interface ISage200CoreAccount
    {
        string Name { get; set; }
        bool ThisIsBaseCurrency { get; }
        bool ThisIsEuroCurrency { get; }
        void Update();
    }

    public interface ISage200CoreCustomer : ISage200CoreAccount
    {
        void SaveAsNew(ref string generatedAccountNumber, string accountReference, string name, string currency, string line1, string line2, string line3, string line4, string line5, string countryCode, string telephone, string fax, string contactFirstName, string contactMiddleName, string contactSurname, string contactSalutation);
    }

    public interface ISage200CoreSupplier : ISage200CoreAccount
    {
        void SaveAsNew(ref string generatedAccountNumber, string accountReference, string name, string currency, string countryCode);
    }

    public interface ISage200CoreNominalAnalysisItem
    {
        void SetNominalSpecification(string nominal, string costCentre, string department);
        decimal Amount { get; set; }
    }

    public interface ISage200CoreCurrencyCoordinator
    {
        decimal DefinedCurrencyToRate { get; set; }
        decimal DefinedCurrencyFromRate { get; set; }
    }

    public interface ISage200CoreInstrument
    {
        string InstrumentNo { get; set; }
        DateTime InstrumentDate { get; set; }
        DateTime PostedDate { get; set; }
        decimal NetValue { get; set; }
        decimal TaxValue { get; set; }
        void DocumentToBaseCurrencyRateCopy(ISage200CoreCurrencyCoordinator coordinator);
        void ClearNominalAnalysis();
        ISage200CoreNominalAnalysisItem AddNominalAnalysisItem();
        void ClearTaxAnalysisItems();
        void AddTaxAnalysisItem(int taxCode, decimal net, decimal tax);
        void Update();
    }

    public interface ISage200CoreInvoice : ISage200CoreInstrument { ISage200CoreCustomer Customer { get; set; } }
    public interface ISage200CoreCredit : ISage200CoreInstrument { ISage200CoreCustomer Customer { get; set; } }
    public interface ISage200CorePI : ISage200CoreInstrument { ISage200CoreSupplier Supplier { get; set; } }

    public interface ISage200CoreApp
    {
        void Connect(string username, string password);
        void Disconnect();
        int CompanyCount { get; }
        void SelectCompany(string companyName);
        bool ActiveCompanyNull { get; }
        bool IsAutoGenerateAccountNumbersSet_SALES { get; }
        bool IsAutoGenerateAccountNumbersSet_PURCHASE { get; }
        bool NominalExists(string accountRef, string costCentre, string department);
        bool CustomerExists(string accountRef);
        bool SupplierExists(string accountRef);
        List<ISage200CoreTaxCode> GetTaxCodes();
        List<ISage200CoreStockRecord> GetStockRecords();
        List<ISage200CoreCustomerAddress> GetCustomerAddresses();
        List<ISage200CoreSupplierAddress> GetSupplierAddresses();
        List<ISage200CoreCurrency> GetCurrencies();
    }

    public class Sage200TaxCode : ISage200CoreTaxCode { public string Code { get; set; } public string Description { get; set; } public double Rate { get; set; } }
    public class Sage200Currency : ISage200CoreCurrency { public string Code { get; set; } public string Name { get; set; } public string CurrencyCode { get; set; } }
    public class Sage200PriceListItem : ISage200CoreStockRecordPriceListItem { public string PriceListName { get; set; } public decimal Price { get; set; } public string CurrencyCode { get; set; } }

    public class Sage200StockItem : ISage200CoreStockRecord
    {
        public string ProductCode { get; set; }
        public string Description { get; set; }
        public decimal SalesPrice { get; set; }
        public string CurrencyCode { get; set; }
        public List<ISage200CoreStockRecordPriceListItem> PriceListItems { get; set; } = new List<ISage200CoreStockRecordPriceListItem>();
        public string SalesNominal { get; set; }
        public string SalesNominalCC { get; set; }
        public string SalesNominalDept { get; set; }
        public string PurchaseNominal { get; set; }
        public string PurchaseNominalCC { get; set; }
        public string PurchaseNominalDept { get; set; }
    }

    /// <summary>A customer or supplier account of a company.</summary>
    public class Sage200AccountRecord : ISage200CoreCustomerAddress, ISage200CoreSupplierAddress
    {
        public string Reference { get; set; }
        public string Name { get; set; }
        public string Currency { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Line4 { get; set; }
        public string PostCode { get; set; }
        public string CountryCode { get; set; }
        public string ContactName { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public List<string> Emails { get; set; } = new List<string>();
        public string VatNumber { get; set; }
        public string DefaultNominal { get; set; }
        public string DefaultTaxCode { get; set; }
        public decimal Balance { get; set; }
        public string CustomerRef => Reference;
        public string SupplierRef => Reference;
    }

    /// <summary>A posted instrument as the company keeps it.</summary>
    public class Sage200PostedInstrument
    {
        public string Kind { get; set; }
        public string AccountReference { get; set; }
        public string InstrumentNo { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime PostedDate { get; set; }
        public decimal NetValue { get; set; }
        public decimal TaxValue { get; set; }
        public decimal ExchangeRate { get; set; } = 1;
        public List<Tuple<string, string, string, decimal>> NominalAnalysis { get; set; } = new List<Tuple<string, string, string, decimal>>();
        public List<Tuple<int, decimal, decimal>> TaxAnalysis { get; set; } = new List<Tuple<int, decimal, decimal>>();
    }

    public class Sage200Company
    {
        public string Name { get; set; }
        public string BaseCurrency { get; set; } = "GBP";
        public bool AutoGenerateSalesAccountNumbers { get; set; }
        public bool AutoGeneratePurchaseAccountNumbers { get; set; }
        public List<Sage200AccountRecord> Customers { get; } = new List<Sage200AccountRecord>();
        public List<Sage200AccountRecord> Suppliers { get; } = new List<Sage200AccountRecord>();
        public List<Tuple<string, string, string>> Nominals { get; } = new List<Tuple<string, string, string>>();
        public List<Sage200TaxCode> TaxCodes { get; } = new List<Sage200TaxCode>();
        public List<Sage200Currency> Currencies { get; } = new List<Sage200Currency>();
        public List<Sage200StockItem> StockItems { get; } = new List<Sage200StockItem>();
        public List<Sage200PostedInstrument> Instruments { get; } = new List<Sage200PostedInstrument>();
    }

    /// <summary>The companies of the Sage 200 installation; the active one is the one the app selected.</summary>
    public static class Sage200Site
    {
        private static readonly List<Sage200Company> _companies = new List<Sage200Company>();

        public static Sage200Company AddCompany(string name)
        {
            lock (_companies)
            {
                Sage200Company company = _companies.FirstOrDefault(c => c.Name == name);
                if (company == null)
                    _companies.Add(company = new Sage200Company { Name = name });
                return company;
            }
        }

        internal static int Count { get { lock (_companies) return _companies.Count; } }

        internal static Sage200Company Find(string name) { lock (_companies) return _companies.FirstOrDefault(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)); }

        internal static Sage200Company Active { get; set; }

        internal static Sage200Company RequireActive()
        {
            return Active ?? throw new InvalidOperationException("No Sage 200 company is selected");
        }
    }

    public abstract class Sage200AppBase : ISage200CoreApp
    {
        private bool _connected;

        public void Connect(string username, string password)
        {
            if (string.IsNullOrEmpty(username))
                throw new UnauthorizedAccessException("The Sage 200 user name is required");
            _connected = true;
        }

        public void Disconnect()
        {
            _connected = false;
            Sage200Site.Active = null;
        }

        private void Require()
        {
            if (!_connected)
                throw new InvalidOperationException("Not connected to Sage 200");
        }

        public int CompanyCount { get { Require(); return Sage200Site.Count; } }

        public void SelectCompany(string companyName)
        {
            Require();
            Sage200Site.Active = Sage200Site.Find(companyName);
        }

        public bool ActiveCompanyNull => Sage200Site.Active == null;
        public bool IsAutoGenerateAccountNumbersSet_SALES => Sage200Site.RequireActive().AutoGenerateSalesAccountNumbers;
        public bool IsAutoGenerateAccountNumbersSet_PURCHASE => Sage200Site.RequireActive().AutoGeneratePurchaseAccountNumbers;

        public bool NominalExists(string accountRef, string costCentre, string department)
        {
            return Sage200Site.RequireActive().Nominals.Any(n => n.Item1 == accountRef && n.Item2 == (costCentre ?? "") && n.Item3 == (department ?? ""));
        }

        public bool CustomerExists(string accountRef) => Sage200Site.RequireActive().Customers.Any(c => string.Equals(c.Reference, accountRef, StringComparison.OrdinalIgnoreCase));
        public bool SupplierExists(string accountRef) => Sage200Site.RequireActive().Suppliers.Any(c => string.Equals(c.Reference, accountRef, StringComparison.OrdinalIgnoreCase));
        public List<ISage200CoreTaxCode> GetTaxCodes() => Sage200Site.RequireActive().TaxCodes.Cast<ISage200CoreTaxCode>().ToList();
        public List<ISage200CoreStockRecord> GetStockRecords() => Sage200Site.RequireActive().StockItems.Cast<ISage200CoreStockRecord>().ToList();
        public List<ISage200CoreCustomerAddress> GetCustomerAddresses() => Sage200Site.RequireActive().Customers.Cast<ISage200CoreCustomerAddress>().ToList();
        public List<ISage200CoreSupplierAddress> GetSupplierAddresses() => Sage200Site.RequireActive().Suppliers.Cast<ISage200CoreSupplierAddress>().ToList();
        public List<ISage200CoreCurrency> GetCurrencies() => Sage200Site.RequireActive().Currencies.Cast<ISage200CoreCurrency>().ToList();
    }

    /// <summary>A customer or supplier account as the wrappers hand it out: fetched from, or saved to, the active company.</summary>
    public abstract class Sage200AccountBase : ISage200CoreCustomer, ISage200CoreSupplier
    {
        protected internal Sage200AccountRecord Record;
        private readonly bool _customer;

        protected Sage200AccountBase(bool customer)
        {
            _customer = customer;
        }

        public static T Fetch<T>(string reference, bool customer) where T : Sage200AccountBase, new()
        {
            Sage200Company company = Sage200Site.RequireActive();
            Sage200AccountRecord record = (customer ? company.Customers : company.Suppliers).FirstOrDefault(c => string.Equals(c.Reference, reference, StringComparison.OrdinalIgnoreCase));
            return record == null ? null : new T { Record = record };
        }

        public string Name { get; set; }
        public bool ThisIsBaseCurrency => string.IsNullOrEmpty(Record?.Currency) || Record.Currency == Sage200Site.RequireActive().BaseCurrency;
        public bool ThisIsEuroCurrency => Record?.Currency == "EUR";

        public void Update()
        {
            if (Record == null)
                throw new InvalidOperationException("The account has not been saved");
            if (Name != null)
                Record.Name = Name;
        }

        private List<Sage200AccountRecord> Ledger => _customer ? Sage200Site.RequireActive().Customers : Sage200Site.RequireActive().Suppliers;

        private string NewReference(string reference, string name, bool autoGenerate)
        {
            if (autoGenerate || string.IsNullOrWhiteSpace(reference))
            {
                string stem = new string((name ?? "ACC").ToUpperInvariant().Where(char.IsLetterOrDigit).Take(4).ToArray()).PadRight(3, 'X');
                for (int n = 1; ; n++)
                {
                    string candidate = stem + n.ToString("000");
                    if (!Ledger.Any(c => c.Reference == candidate))
                        return candidate;
                }
            }
            if (Ledger.Any(c => string.Equals(c.Reference, reference, StringComparison.OrdinalIgnoreCase)))
                throw new InvalidOperationException("An account with reference " + reference + " already exists");
            return reference;
        }

        public void SaveAsNew(ref string generatedAccountNumber, string accountReference, string name, string currency, string line1, string line2, string line3, string line4, string line5, string countryCode, string telephone, string fax, string contactFirstName, string contactMiddleName, string contactSurname, string contactSalutation)
        {
            Sage200Company company = Sage200Site.RequireActive();
            Record = new Sage200AccountRecord
            {
                Reference = NewReference(accountReference, name, company.AutoGenerateSalesAccountNumbers),
                Name = name,
                Currency = currency,
                Line1 = line1,
                Line2 = line2,
                Line3 = line3,
                Line4 = line4,
                PostCode = line5,
                CountryCode = countryCode,
                Telephone = telephone,
                Fax = fax,
                ContactName = string.Join(" ", new[] { contactSalutation, contactFirstName, contactMiddleName, contactSurname }.Where(s => !string.IsNullOrWhiteSpace(s)))
            };
            Ledger.Add(Record);
            generatedAccountNumber = Record.Reference;
        }

        public void SaveAsNew(ref string generatedAccountNumber, string accountReference, string name, string currency, string countryCode)
        {
            Sage200Company company = Sage200Site.RequireActive();
            Record = new Sage200AccountRecord { Reference = NewReference(accountReference, name, company.AutoGeneratePurchaseAccountNumbers), Name = name, Currency = currency, CountryCode = countryCode };
            Ledger.Add(Record);
            generatedAccountNumber = Record.Reference;
        }
    }

    public class Sage200NominalAnalysisItem : ISage200CoreNominalAnalysisItem
    {
        internal string Nominal, CostCentre, Department;

        public void SetNominalSpecification(string nominal, string costCentre, string department)
        {
            if (!Sage200Site.RequireActive().Nominals.Any(n => n.Item1 == nominal && n.Item2 == (costCentre ?? "") && n.Item3 == (department ?? "")))
                throw new InvalidOperationException($"Nominal {nominal}/{costCentre}/{department} does not exist");
            Nominal = nominal;
            CostCentre = costCentre ?? "";
            Department = department ?? "";
        }

        public decimal Amount { get; set; }
    }

    public class Sage200CurrencyCoordinatorBase : ISage200CoreCurrencyCoordinator
    {
        public decimal DefinedCurrencyToRate { get; set; }
        public decimal DefinedCurrencyFromRate { get; set; }
    }

    /// <summary>A sales or purchase instrument; Update checks that the analysis balances, then posts it and moves the account balance.</summary>
    public abstract class Sage200InstrumentBase : ISage200CoreInvoice, ISage200CoreCredit, ISage200CorePI
    {
        private readonly string _kind;
        private readonly int _sign;
        private readonly List<Sage200NominalAnalysisItem> _nominal = new List<Sage200NominalAnalysisItem>();
        private readonly List<Tuple<int, decimal, decimal>> _tax = new List<Tuple<int, decimal, decimal>>();
        private decimal _rate = 1;

        protected Sage200InstrumentBase(string kind, int sign)
        {
            _kind = kind;
            _sign = sign;
            InstrumentDate = DateTime.Today;
            PostedDate = DateTime.Today;
        }

        public ISage200CoreCustomer Customer { get; set; }
        public ISage200CoreSupplier Supplier { get; set; }
        public string InstrumentNo { get; set; }
        public DateTime InstrumentDate { get; set; }
        public DateTime PostedDate { get; set; }
        public decimal NetValue { get; set; }
        public decimal TaxValue { get; set; }

        public void DocumentToBaseCurrencyRateCopy(ISage200CoreCurrencyCoordinator coordinator)
        {
            _rate = coordinator.DefinedCurrencyFromRate != 0 ? coordinator.DefinedCurrencyFromRate
                  : coordinator.DefinedCurrencyToRate != 0 ? 1 / coordinator.DefinedCurrencyToRate : 1;
        }

        public void ClearNominalAnalysis() => _nominal.Clear();

        public ISage200CoreNominalAnalysisItem AddNominalAnalysisItem()
        {
            Sage200NominalAnalysisItem item = new Sage200NominalAnalysisItem();
            _nominal.Add(item);
            return item;
        }

        public void ClearTaxAnalysisItems() => _tax.Clear();

        public void AddTaxAnalysisItem(int taxCode, decimal net, decimal tax)
        {
            if (!Sage200Site.RequireActive().TaxCodes.Any(t => t.Code == taxCode.ToString()))
                throw new InvalidOperationException("Tax code " + taxCode + " does not exist");
            _tax.Add(Tuple.Create(taxCode, net, tax));
        }

        public void Update()
        {
            Sage200Company company = Sage200Site.RequireActive();
            Sage200AccountBase account = (Sage200AccountBase)Customer ?? (Sage200AccountBase)Supplier;
            if (account?.Record == null)
                throw new InvalidOperationException("The instrument has no account");
            if (_nominal.Any(n => n.Nominal == null))
                throw new InvalidOperationException("A nominal analysis line has no nominal");
            if (_nominal.Sum(n => n.Amount) != NetValue)
                throw new InvalidOperationException($"The nominal analysis ({_nominal.Sum(n => n.Amount)}) does not equal the net value ({NetValue})");
            if (_tax.Sum(t => t.Item3) != TaxValue)
                throw new InvalidOperationException($"The tax analysis ({_tax.Sum(t => t.Item3)}) does not equal the tax value ({TaxValue})");
            company.Instruments.Add(new Sage200PostedInstrument
            {
                Kind = _kind,
                AccountReference = account.Record.Reference,
                InstrumentNo = InstrumentNo,
                InstrumentDate = InstrumentDate,
                PostedDate = PostedDate,
                NetValue = NetValue,
                TaxValue = TaxValue,
                ExchangeRate = _rate,
                NominalAnalysis = _nominal.Select(n => Tuple.Create(n.Nominal, n.CostCentre, n.Department, n.Amount)).ToList(),
                TaxAnalysis = _tax.ToList()
            });
            account.Record.Balance += _sign * (NetValue + TaxValue);
        }
    }
}
