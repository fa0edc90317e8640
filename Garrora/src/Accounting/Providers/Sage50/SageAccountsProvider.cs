/*
 * Connects to one Sage 50 company through the Data Objects release that matches its data, and
 * reads and creates accounting records through it. The constructor finds the data version at the
 * stored path, may ask the user for another company, creates that release's engine, adds a
 * workspace and connects. WorkSpace and SDOEngine are then handed to every invoice, order, receipt
 * and record object the Create methods return. Readers walk a record set first to last through
 * ReadAll. Coded values are looked up by name in the workspace's own release, so one build serves
 * every release from 16 to 28. Dispose disconnects and removes the workspace.
 */
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.Test;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Garrora.Accounting.Providers.Sage50
{
    /// <summary>
    /// Implements the accounting provider on one Sage 50 Data Objects workspace, connected to the
    /// company data at Garrora.Settings.Accounts.SageL50.Path. Each Sage release has its own Data Objects,
    /// so the engine is the one matching the company's data version, and coded values (transaction,
    /// ledger and invoice types) are taken from that release.
    /// </summary>
    public class SageAccountsProvider : IAccountsProvider, IStockRecords, IDisposable
    {
        /// <summary>
        /// Asks the user for the company to use when the stored path holds none; returns the data
        /// path chosen, or null when the user cancels.
        /// </summary>
        public delegate string CompanySelectDelegate(string currentPath);

        /// <summary>The transaction types Garrora posts itself (receipts and discounts).</summary>
        public enum garroraTransType { SI, SC, SR, SA, SD, PI, PC, PP, PA, PD, BR, BP, JD, JC }

        /// <summary>The oldest and newest Data Objects releases this provider can use.</summary>
        private const int _firstVersion = 16;
        /// <summary>
        /// GetDataVersion scans this range from the newest release down to the oldest.
        /// </summary>
        private const int _lastVersion = 28;

        /// <summary>
        /// The same name is used to add the workspace, to connect it and to remove it in Dispose,
        /// so these must stay in step.
        /// </summary>
        private const string _workspaceName = "Garrora";

        /// <summary>The Data Objects engine; its LastError explains a failed post.</summary>
        public dynamic SDOEngine { get; private set; }

        /// <summary>The connected workspace, handed to every record and post this provider creates.</summary>
        public dynamic WorkSpace { get; private set; }

        /// <summary>The Sage release the company data was made with.</summary>
        public int DataVersion { get; private set; }

        /// <summary>
        /// Nothing is cached: every Get method queries Data Objects again and builds a fresh list
        /// on each call.
        /// </summary>
        public bool UsesInMemoryCaching
        {
            get
            {
                return false;
            }
        }

        public SageAccountsProvider()
            : this(null)
        {
        }

        /// <summary>
        /// Connects to the company at the stored path. When no company is found there and a
        /// selector is given, the user picks one and the choice is stored.
        /// </summary>
        public SageAccountsProvider(CompanySelectDelegate companySelector)
        {
            // A stored path with no company data, or an empty one, gives version 0, and only then
            // is the selector asked.
            string path = Garrora.Settings.Accounts.SageL50.Path;
            DataVersion = GetDataVersion(path);
            if (DataVersion == 0 && companySelector != null)
            {
                string chosen = companySelector(path);
                if (string.IsNullOrEmpty(chosen))
                {
                    // An empty or null answer means the user cancelled, which stops construction
                    // rather than falling back to the stored path.
                    throw new SageException("No Sage 50 company was selected.");
                }
                path = chosen;
                DataVersion = GetDataVersion(path);
                // The choice is stored only when company data is found there, so a bad pick never
                // overwrites a working setting.
                if (DataVersion != 0)
                {
                    Garrora.Settings.Accounts.SageL50.Path = path;
                }
            }
            // This covers both cases: no selector was given, or the chosen path holds no company
            // either.
            if (DataVersion == 0)
            {
                throw new SageException("No Sage 50 company data was found at \"" + path + "\".");
            }

            // The engine is picked by the company's data version, not by the newest release
            // installed, so a company made with release 26 is opened by the release 26 engine.
            Type engineType = EngineType(DataVersion);
            if (engineType == null)
            {
                throw new SageException("Sage 50 data version " + DataVersion + " is not supported.");
            }

            SDOEngine = Activator.CreateInstance(engineType);
            WorkSpace = SDOEngine.Workspaces.Add(_workspaceName);
            if (!WorkSpace.Connect(path, Garrora.Settings.Accounts.SageL50.Username, Garrora.Settings.Accounts.SageL50.Password, _workspaceName))
            {
                // LastError is read from the engine before Dispose removes the workspace, so the
                // message still describes the failed Connect.
                string reason = SDOEngine.LastError != null ? SDOEngine.LastError.Code.ToString() + " - " + SDOEngine.LastError.Text : "";
                // Removes the workspace added above from the engine before the exception leaves
                // the constructor.
                Dispose();
                throw new SageException("Unable to connect to Sage 50.\n\n" + reason);
            }
        }

        #region Versions and coded values

        private static Type EngineType(int version)
        {
            // Looks the engine type up by name in the assembly that holds the release 28 engine;
            // version 16 looks for SageDataObject160.SDOEngine. The result is null when that
            // release's type is absent.
            return typeof(SageDataObject280.SDOEngine).Assembly.GetType("SageDataObject" + version + "0.SDOEngine");
        }

        /// <summary>
        /// The Sage release the company data at this path was made with, or 0 when there is no
        /// company there. Asked of the newest Data Objects installed.
        /// </summary>
        public static int GetDataVersion(string path)
        {
            // Returns 0 without creating any engine.
            if (string.IsNullOrEmpty(path))
            {
                return 0;
            }
            // Only the first engine type found is asked; its answer is returned even when it is 0,
            // and older releases are not tried after it.
            for (int version = _lastVersion; version >= _firstVersion; version--)
            {
                Type engineType = EngineType(version);
                if (engineType != null)
                {
                    dynamic engine = Activator.CreateInstance(engineType);
                    return (int)engine.GetDataVersion(path);
                }
            }
            return 0;
        }

        /// <summary>A coded value of the workspace's own Data Objects release, by its name.</summary>
        private static dynamic Coded(dynamic workSpace, string enumName, string valueName)
        {
            // The enum is looked up in the assembly and namespace of the workspace's runtime type,
            // so the value belongs to the release that is actually connected.
            Type workSpaceType = ((object)workSpace).GetType();
            Type enumType = workSpaceType.Assembly.GetType(workSpaceType.Namespace + "." + enumName);
            // Enum.IsDefined with a string matches names exactly, including case; a name missing
            // from this release becomes a SageException rather than a parse failure.
            if (enumType == null || !Enum.IsDefined(enumType, valueName))
            {
                throw new SageException("The Sage 50 value \"" + valueName + "\" is not available in this version of Sage.");
            }
            return Enum.Parse(enumType, valueName);
        }

        public static dynamic GetTransType(dynamic workSpace, garroraTransType type)
        {
            // The enum member's name builds the Sage name, so SR becomes sdoSR; renaming a member
            // of garroraTransType changes the value looked up.
            return Coded(workSpace, "TransType", "sdo" + type.ToString());
        }

        public static dynamic ConvertToSageTransactionType(dynamic workSpace, TransactionType type)
        {
            // Each posting type maps to one member of garroraTransType; any type not listed here
            // cannot be posted and throws.
            switch (type)
            {
                case TransactionType.SalesInvoice: return GetTransType(workSpace, garroraTransType.SI);
                case TransactionType.SalesCredit: return GetTransType(workSpace, garroraTransType.SC);
                case TransactionType.SalesReceipt: return GetTransType(workSpace, garroraTransType.SR);
                case TransactionType.SalesReceiptOnAccount: return GetTransType(workSpace, garroraTransType.SA);
                case TransactionType.SalesDiscount: return GetTransType(workSpace, garroraTransType.SD);
                case TransactionType.PurchaseInvoice: return GetTransType(workSpace, garroraTransType.PI);
                case TransactionType.PurchaseCredit: return GetTransType(workSpace, garroraTransType.PC);
                case TransactionType.PurchasePayment: return GetTransType(workSpace, garroraTransType.PP);
                case TransactionType.PurchasePaymentOnAccount: return GetTransType(workSpace, garroraTransType.PA);
                case TransactionType.PurchaseDiscount: return GetTransType(workSpace, garroraTransType.PD);
                case TransactionType.BankReceipt: return GetTransType(workSpace, garroraTransType.BR);
                case TransactionType.BankPayment: return GetTransType(workSpace, garroraTransType.BP);
                case TransactionType.JournalDebit: return GetTransType(workSpace, garroraTransType.JD);
                case TransactionType.JournalCredit: return GetTransType(workSpace, garroraTransType.JC);
                default:
                    throw new SageException("The transaction type " + type.ToString() + " cannot be posted to Sage 50.");
            }
        }

        public static dynamic ConvertToSageLedgerType(dynamic workSpace, LedgerType type)
        {
            switch (type)
            {
                // Product and service invoices use different Sage ledger names; Product maps to
                // sdoLedgerInvoice rather than to a name built from the member.
                case LedgerType.Product: return Coded(workSpace, "LedgerType", "sdoLedgerInvoice");
                case LedgerType.Service: return Coded(workSpace, "LedgerType", "sdoLedgerService");
                case LedgerType.ServiceCredit: return Coded(workSpace, "LedgerType", "sdoLedgerServiceCredit");
                case LedgerType.PurchaseCredit: return Coded(workSpace, "LedgerType", "sdoLedgerPurchaseCredit");
                default:
                    throw new SageException("The ledger type " + type.ToString() + " cannot be posted as a Sage 50 invoice.");
            }
        }

        public static dynamic ConvertToSageInvoiceType(dynamic workSpace, InvoiceType type)
        {
            // The name is built from the member, so ProductInvoice looks up sdoProductInvoice in
            // the release's InvoiceType enum.
            return Coded(workSpace, "InvoiceType", "sdo" + type.ToString());
        }

        /// <summary>Balances are aged by transaction date.</summary>
        public static dynamic GetAgedMode(dynamic workSpace)
        {
            return Coded(workSpace, "AgedMode", "sdoAgedByTransactionDate");
        }

        /// <summary>Maps an address type read from the accounts package to Garrora's.</summary>
        public static Address.AddressType GetAddressType(object sageAddressType)
        {
            // A null value from the package becomes an empty string and so ends as Unknown.
            string name = Convert.ToString(sageAddressType) ?? "";
            // A numeric value is cast only when Garrora's enum defines that number; any other
            // number gives Unknown.
            if (int.TryParse(name, out int code))
            {
                return Enum.IsDefined(typeof(Address.AddressType), code) ? (Address.AddressType)code : Address.AddressType.Unknown;
            }
            // Text is matched by substring, ignoring case, in this order, so a name holding both
            // Delivery and Contact maps to DeliveryAddress.
            if (name.IndexOf("Delivery", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Address.AddressType.DeliveryAddress;
            }
            if (name.IndexOf("Contact", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Address.AddressType.ContactAddress;
            }
            if (name.IndexOf("Registered", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                return Address.AddressType.RegisteredAddress;
            }
            return Address.AddressType.Unknown;
        }

        /// <summary>Projects exist in Sage 50 from release 24.</summary>
        public bool ProjectModuleSupported()
        {
            // Uses the company's data version, not the installed engine's.
            return DataVersion >= 24;
        }

        #endregion

        #region IAccountsProvider Members

        /// <summary>
        /// Every invoice gets the connected workspace and the engine, whose LastError explains a
        /// failed post; the three types pick the Sage invoice, ledger and payment kind.
        /// </summary>
        private SageInvoice NewInvoice(InvoiceType invoiceType, LedgerType ledgerType, TransactionType paymentType)
        {
            return new SageInvoice()
            {
                WorkSpace = WorkSpace,
                SDOEngine = SDOEngine,
                InvoiceType = invoiceType,
                LedgerType = ledgerType,
                PaymentType = paymentType
            };
        }

        public IInvoice CreateSalesProductInvoice()
        {
            return NewInvoice(InvoiceType.ProductInvoice, LedgerType.Product, TransactionType.SalesInvoice);
        }

        public IInvoice CreateSalesServiceInvoice()
        {
            return NewInvoice(InvoiceType.ServiceInvoice, LedgerType.Service, TransactionType.SalesInvoice);
        }

        public IInvoice CreateSalesServiceCredit()
        {
            return NewInvoice(InvoiceType.ServiceCredit, LedgerType.ServiceCredit, TransactionType.SalesCredit);
        }

        public IInvoice CreatePurchaseProductInvoice()
        {
            // All three purchase creators share the PurchaseInvoice invoice type and differ only
            // in ledger type and payment type.
            return NewInvoice(InvoiceType.PurchaseInvoice, LedgerType.Product, TransactionType.PurchaseInvoice);
        }

        public IInvoice CreatePurchaseServiceInvoice()
        {
            return NewInvoice(InvoiceType.PurchaseInvoice, LedgerType.Service, TransactionType.PurchaseInvoice);
        }

        public IInvoice CreatePurchaseCredit()
        {
            return NewInvoice(InvoiceType.PurchaseInvoice, LedgerType.PurchaseCredit, TransactionType.PurchaseCredit);
        }

        public IPurchaseOrder CreatePurchaseOrder()
        {
            // Only invoices and purchase orders get the engine; the other created objects get the
            // workspace alone.
            return new SagePurchaseOrder() { WorkSpace = WorkSpace, SDOEngine = SDOEngine };
        }

        public ISalesOrder CreateSalesOrder()
        {
            return new SageSalesOrder() { WorkSpace = WorkSpace };
        }

        public ISalesReceipt CreateSalesReceipt()
        {
            return new SageSalesReceipt() { WorkSpace = WorkSpace };
        }

        public ISalesRecord CreateSalesRecord()
        {
            return new SageSalesRecord() { WorkSpace = WorkSpace };
        }

        public IPurchaseRecord CreatePurchaseRecord()
        {
            return new SagePurchaseRecord() { WorkSpace = WorkSpace };
        }

        /// <summary>Calls read for every record of a Data Objects record set, first to last.</summary>
        private List<T> ReadAll<T>(string objectName, Func<dynamic, T> read)
        {
            // An empty record set makes MoveFirst return false, so an empty list is returned
            // rather than null.
            List<T> rtn = new List<T>();
            dynamic records = WorkSpace.CreateObject(objectName);
            if (records.MoveFirst())
            {
                do
                {
                    // read is given the record set itself at its current row, so it must copy
                    // values out and not keep the object.
                    rtn.Add(read(records));
                }
                while (records.MoveNext());
            }
            return rtn;
        }

        private static string Text(dynamic record, string field)
        {
            // Converts whatever value Data Objects returns for the field to a string.
            return Convert.ToString(SDOHelper.Read(record, field));
        }

        private static void ReadAddress(SageBusinessAddress address, dynamic record)
        {
            address.CustomerRef = Text(record, "ACCOUNT_REF");
            // The account reference doubles as the address Id.
            address.Id = address.CustomerRef;
            address.Name = Text(record, "NAME");
            address.Address.Line1 = Text(record, "ADDRESS_1");
            address.Address.Line2 = Text(record, "ADDRESS_2");
            address.Address.Line3 = Text(record, "ADDRESS_3");
            address.Address.Line4 = Text(record, "ADDRESS_4");
            address.Address.Line5 = Text(record, "ADDRESS_5");
            // Always RegisteredAddress, since each account record holds one address.
            address.AddressType = Address.AddressType.RegisteredAddress;
            address.ContactName = Text(record, "CONTACT_NAME");
            address.Telephone = Text(record, "TELEPHONE");
            address.Fax = Text(record, "FAX");
            address.Email = Text(record, "E_MAIL");
            address.VatNumber = Text(record, "VAT_REG_NUMBER");
            address.CountryCode = Text(record, "COUNTRY_CODE");
            address.TaxCode = Text(record, "DEF_TAX_CODE");
            address.DefaultNominal = Text(record, "DEF_NOM_CODE");
        }

        public List<ICustomerAddress> GetCustomerAddresses()
        {
            return ReadAll<ICustomerAddress>("SalesRecord", record =>
            {
                SageCustomerAddress address = new SageCustomerAddress();
                ReadAddress(address, record);
                return address;
            });
        }

        /// <summary>A Sage 50 account holds one address, its registered one, so both lists are the same.</summary>
        public List<ICustomerAddress> GetCustomerAddresses(bool registeredOnly)
        {
            // registeredOnly has no effect here: there is only the registered address to return.
            return GetCustomerAddresses();
        }

        public List<AgedBalance> GetAgedBalances()
        {
            // One aged balance reader serves all customers; it is asked once per customer, after
            // the full customer list has been read.
            SageAgedBalances aged = new SageAgedBalances() { WorkSpace = WorkSpace };
            return GetCustomerAddresses().ConvertAll(c => new AgedBalance()
            {
                Name = c.Name,
                CustomerRef = c.CustomerRef,
                TotalBalance = aged.GetTotalBalance(c.CustomerRef)
            });
        }

        public List<ISupplierAddress> GetSupplierAddresses()
        {
            return ReadAll<ISupplierAddress>("PurchaseRecord", record =>
            {
                SageSupplierAddress address = new SageSupplierAddress();
                ReadAddress(address, record);
                // Supplier holds the same account reference as CustomerRef.
                address.Supplier = address.CustomerRef;
                return address;
            });
        }

        public List<INominalRecord> GetNominalRecords()
        {
            // The same ACCOUNT_TYPE field gives both the Garrora account type, from its byte
            // value, and NominalType as its text.
            return ReadAll<INominalRecord>("NominalData", record => new NominalRecord()
            {
                AccountRef = Text(record, "ACCOUNT_REF"),
                Name = Text(record, "NAME"),
                Type = Account.GetTypeFromByte((byte)SDOHelper.Read(record, "ACCOUNT_TYPE")),
                NominalType = Text(record, "ACCOUNT_TYPE")
            });
        }

        public List<StockRecord> GetStockRecords()
        {
            // Name and Description both come from DESCRIPTION, and every item is reported as a
            // StockItem.
            return ReadAll("StockRecord", record => new StockRecord()
            {
                ProductCode = Text(record, "STOCK_CODE"),
                Name = Text(record, "DESCRIPTION"),
                Description = Text(record, "DESCRIPTION"),
                SalesPrice = (double)SDOHelper.Read(record, "SALES_PRICE"),
                CostPrice = (double)SDOHelper.Read(record, "COST_PRICE"),
                QuantityInStock = (double)SDOHelper.Read(record, "QTY_IN_STOCK"),
                QuantityFree = (double)SDOHelper.Read(record, "QTY_IN_STOCK") - (double)SDOHelper.Read(record, "QTY_ALLOCATED"),
                ReorderLevel = (double)SDOHelper.Read(record, "QTY_REORDER_LEVEL"),
                ReorderQuantity = (double)SDOHelper.Read(record, "QTY_REORDER"),
                SalesNominalCode = Text(record, "NOMINAL_CODE"),
                PurchaseNominalCode = Text(record, "PURCHASE_NOMINAL_CODE"),
                TaxCode = Text(record, "TAX_CODE"),
                UnitOfSale = Text(record, "UNIT_OF_SALE"),
                Department = (short)SDOHelper.Read(record, "DEPT_NUMBER"),
                Type = StockItemType.StockItem
            });
        }

        public List<TaxCode> GetTaxCodes()
        {
            return ReadAll("TaxCodeData", record => new TaxCode()
            {
                Code = "T" + Text(record, "TAX_CODE"),
                Rate = (double)SDOHelper.Read(record, "RATE"),
                Description = Text(record, "DESCRIPTION")
            });
        }

        /// <summary>Sage 50 numbers its currencies; number 1 is the base currency.</summary>
        public List<Currency> GetCurrencies()
        {
            return ReadAll("CurrencyData", record => new Currency()
            {
                Code = Text(record, "CODE"),
                CurrencyCode = Text(record, "SYMBOL"),
                Name = Text(record, "NAME"),
                BaseCurrency = Text(record, "CODE") == "1"
            });
        }

        public string GetNextInvoiceRef()
        {
            // Asks a fresh posting object for its next number and returns it as text.
            return WorkSpace.CreateObject("InvoicePost").GetNextNumber().ToString();
        }

        public string GetNextPORef()
        {
            return WorkSpace.CreateObject("PopPost").GetNextNumber().ToString();
        }

        public IStockRecords CreateStockRecords()
        {
            // The provider itself implements IStockRecords, so the stock list comes from
            // GetStockRecords above.
            return this;
        }

        private bool Exists(string objectName, string keyField, string key)
        {
            // An empty or null key answers false without touching Data Objects.
            if (string.IsNullOrEmpty(key))
            {
                return false;
            }
            dynamic record = WorkSpace.CreateObject(objectName);
            // The key is written into the record's key field first, so Find searches for that
            // value.
            SDOHelper.Write(record, keyField, key);
            return record.Find(false);
        }

        public bool CustomerExists(string accountRef)
        {
            return Exists("SalesRecord", "ACCOUNT_REF", accountRef);
        }

        public bool SupplierExists(string accountRef)
        {
            return Exists("PurchaseRecord", "ACCOUNT_REF", accountRef);
        }

        public bool NominalExists(string accountRef)
        {
            return Exists("NominalData", "ACCOUNT_REF", accountRef);
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            // The null check makes a second call do nothing; SDOEngine is left set.
            if (WorkSpace != null)
            {
                WorkSpace.Disconnect();
                SDOEngine.Workspaces.Remove(_workspaceName);
                WorkSpace = null;
            }
        }

        #endregion
    }
}
