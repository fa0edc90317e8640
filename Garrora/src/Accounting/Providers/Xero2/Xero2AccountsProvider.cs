using Garrora;
using Garrora.Accounting;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Interfaces.Test;
using Garrora.Accounting.Providers.Xero;
using Garrora.Accounting.Providers.Xero2;
using Garrora.Accounting.Providers.Xero2.Enums;
using Garrora.Accounting.Providers.Xero2.Extensions;
using Garrora.Accounting.Providers.Xero2.Helpers;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using Garrora.Accounting.Providers.Xero2.Models;
using Garrora.Accounting.Providers.XeroShared;
using Garrora.Utilities;
using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Model.Accounting;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Garrora.Accounting.Providers.Xero.Exceptions;
using Garrora.Data;

namespace Garrora.Accounting.Providers.Xero2
{
    /// <summary>
    /// Xero2AccountsProvider helps establish and maintain a connection with a single Xero Company. 
    /// It requires that you follow the OAuth2 authentication process provided by Xero.
    /// Keep calls to a minimum: this class supports In-Memory caching of certain frequently 
    /// used values and must be therefore be kept as a singleton. *** PLEASE DO NOT INSTANTIATE MULTIPLE CLASSES ***
    /// 
    /// 
    /// Terminology: 
    /// companies/contacts: 
    ///     Xero uses a general term 'contacts' that covers Garrora Companies and Garrora Customers. We 
    ///     created methods that reflect our use of the terminology in most cases. I.e. a method asking
    ///     for all customer addresses will actually use the Xero contact API.
    /// addresses and line numbers: 
    ///     strings in Garrora would have been seperate lines, i.e. 1,2,3, so rather than seperating them in
    ///     Xero of where they came from, we have deiced to just concatonate into one string for Garrora.
    /// purchaseOrder numbers:
    ///     https://developer.xero.com/documentation/api/purchase-orders
    ///     Please note that numbers PONumber are NOT automatically generated, they
    ///     can be provided by export, or you might need to implement you're own sequence
    /// </summary>
    public class Xero2AccountsProvider : IXeroAccountsProvider, IAccountsProvider, IDisposable, IApiQueryClient, INotifyPropertyChanged
    {
        private IAccountingApi _Api;
        private Api2QueryHelpers _QueryHelp;

        // for UI binding
        private Exception _LastApiException;
        private Xero2.Enums.ErrorReason _LastErrorReason = ErrorReason.None;
        private List<string> _LastValidationErrors;
        private List<string> _LastWarnings;

        /// <summary>
        /// For the UI
        /// </summary>
        public bool UsesInMemoryCaching => true;
        /// <summary>
        /// This keeps the first two and last two characters and masks the rest. "ABCDEFGH" becomes
        /// "AB****GH", and strings of four characters or fewer come back unchanged. The argument
        /// must not be null.
        /// </summary>
        public static string FormatClientID(string clientID) // utility function
        {
            string result = "";
            for (int L = 0; L < clientID.Length; L++)
            {
                if (L < 2 || L >= clientID.Length - 2)
                {
                    result += clientID[L];
                }
                else
                {
                    result += "*";
                }
            }

            return result;
        }

        public IAccountingApi Api
        {
            get => _Api;
            set => _Api = value;
        }

        public Xero2Helper XeroHelp { get; private set; }
        public string ClientId { get; private set; }
        public string ClientSecret { get; private set; }
        public string AccessToken { get; set; }
        public string TenantID { get; private set; }
        public bool WriteRefreshTokenToSettings { get; private set; }
        public bool TokenWasRefreshed { get; set; }
        public string RefreshToken { get; set; }
        public DateTime? AccessTokenExpires { get; set; }

        /// <summary>
        /// UI support
        /// </summary>
        public bool ApiError => LastErrorReason != ErrorReason.None;
        public Exception LastApiException
        {
            get => _LastApiException;
            set
            {
                _LastApiException = value;
                OnPropertyChanged();
            }
        }
        public Xero2.Enums.ErrorReason LastErrorReason
        {
            get => _LastErrorReason;
            set
            {
                _LastErrorReason = value;
                OnPropertyChanged();
                // ApiError is computed from LastErrorReason, so its change is raised here too,
                // otherwise bindings to ApiError would not refresh.
                OnPropertyChanged(nameof(ApiError));
            }
        }
        public List<string> LastValidationErrors
        {
            get => _LastValidationErrors;
            set
            {
                _LastValidationErrors = value;
                OnPropertyChanged();
            }
        }
        public List<string> LastWarnings
        {
            get => _LastWarnings;
            set
            {
                _LastWarnings = value;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// support for binding
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// These are the same five values the constructor requires. True means the parameterless
        /// constructor will not throw XPNotSetUpException.
        /// </summary>
        public static bool AppearsToBeSetUp()
        {
            if (string.IsNullOrEmpty(global::Garrora.Settings.Accounts.Xero.ClientId)) return false;
            if (string.IsNullOrEmpty(global::Garrora.Settings.Accounts.Xero.ClientSecret)) return false;
            if (string.IsNullOrEmpty(global::Garrora.Settings.Accounts.Xero.AccessToken)) return false;
            if (string.IsNullOrEmpty(global::Garrora.Settings.Accounts.Xero.Tenant_TenantId)) return false;
            if (string.IsNullOrEmpty(global::Garrora.Settings.Accounts.Xero.RefreshToken)) return false;
            return true;
        }

        /// <summary>
        /// Production construction reads every credential from settings and allows refreshed tokens
        /// to be written back.
        /// </summary>
        public Xero2AccountsProvider() : this(global::Garrora.Settings.Accounts.Xero.ClientId, global::Garrora.Settings.Accounts.Xero.ClientSecret,  global::Garrora.Settings.Accounts.Xero.AccessToken, global::Garrora.Settings.Accounts.Xero.Tenant_TenantId, global::Garrora.Settings.Accounts.Xero.RefreshToken, true)
        { }

        private Xero2AccountsProvider(
            string clientId
            , string clientSecret
            , string accessToken
            , string tenantID
            , string refreshToken
            , bool writeRefreshTokenToSettings) // generally, production code will write the token to settings but some debugging code will not 
        {
            if (string.IsNullOrEmpty(clientId)
                || string.IsNullOrEmpty(clientSecret)
                || string.IsNullOrEmpty(accessToken)
                || string.IsNullOrEmpty(tenantID)
                || string.IsNullOrEmpty(refreshToken)
                )
            {
                // Every missing value is listed in a fixed order, so a missing clientId and
                // refreshToken give "missing: clientId refreshToken".
                var m = "";
                if (string.IsNullOrEmpty(clientId)) m += " clientId";
                if (string.IsNullOrEmpty(clientSecret)) m += " clientSecret";
                if (string.IsNullOrEmpty(accessToken)) m += " accessToken";
                if (string.IsNullOrEmpty(tenantID)) m += " tenantId";
                if (string.IsNullOrEmpty(refreshToken)) m += " refreshToken";

                throw new XPNotSetUpException($"Xero connection not set up, missing:{m}");
            }

            WriteRefreshTokenToSettings = writeRefreshTokenToSettings;
            ClientId = clientId;
            ClientSecret = clientSecret;
            AccessToken = accessToken;
            TenantID = tenantID;
            RefreshToken = refreshToken;
            // The query helper is given this instance and is created before Api and XeroHelp.
            _QueryHelp = new Api2QueryHelpers(this);

            // These setters raise PropertyChanged, but nothing can have subscribed yet at
            // construction time.
            LastErrorReason = ErrorReason.None;
            LastApiException = null;
            LastValidationErrors = new List<string>();
            LastWarnings = new List<string>();

            // creating these ref objects doesn't raise an error even if the setup isn't right
            try
            {
                Api = new AccountingApi();
                XeroHelp = new Xero2Helper(Api, this);
            }
            catch (Exception e)
            {
                var m = e.Message;
            }
        }

        public T ManagedGetCreatedDocuments<T>(
            Func<string, string, T, System.Threading.Tasks.Task<T>> thingFunc,
            T documents)
        {
            return _QueryHelp.GetManagedResult(() =>
            {
                return XeroHelp._GetCreatedDocuments(thingFunc, documents);
            });
        }

        public XeroOrganisation GetOrganisation()
        {
            // ToList forces the lazy iterator to run inside the managed call, so errors from the
            // API are handled there and not later when the caller enumerates. The null-conditional
            // covers a null list coming back from the managed call.
            return _QueryHelp.GetManagedResult(() => GetOrganisation_Yield().ToList())?.FirstOrDefault();
        }

        public IEnumerable<XeroOrganisation> GetOrganisation_Yield()
        {
            var organisations = XeroHelp.ReSync(
                                                (at, tid) => Api.GetOrganisationsAsync(at, tid)
                                                , false)._Organisations;

            
            XeroOrganisation o;
            // An empty result still yields one placeholder organisation, so a successful call
            // never returns an empty list.
            if (organisations.Count < 1)
            {
                o = new XeroOrganisation
                {
                    Name = "MISSING ORGANISATION DATA",
                };
            }
            else
            {

                #region define company
                // Only the first organisation returned is used.
                o = new XeroOrganisation
                {
                    Name = organisations[0].Name,
                    LegalName = organisations[0].LegalName,
                    ShortCode = organisations[0].ShortCode,
                    PaysTax = organisations[0].PaysTax,
                    OrganisationType = organisations[0].OrganisationType.ToString(),
                    IsDemoCompany = organisations[0].IsDemoCompany,
                    BaseCurrency = organisations[0].BaseCurrency.ToString(),
                    ApiKey = organisations[0].APIKey,
                    CountryCode = organisations[0].CountryCode.ToString(),
                    TaxNumber = organisations[0].TaxNumber,
                    FinancialYearEndDay = organisations[0].FinancialYearEndDay,
                    FinancialYearEndMonth = organisations[0].FinancialYearEndMonth,
                    PeriodLockDate = organisations[0].PeriodLockDate,
                    EndOfYearLockDate = organisations[0].EndOfYearLockDate,
                    CreatedDateUtc = organisations[0].CreatedDateUTC,
                    Timezone = organisations[0].Timezone.ToString(),
                    LineOfBusiness = organisations[0].LineOfBusiness,
                    RegistrationNumber = organisations[0].RegistrationNumber,
                    Addresses = new List<XeroAddress>((organisations[0].Addresses ?? new List<AddressForOrganisation>())
                                                        .ConvertAll(a =>
                                                        {
                                                            // An entry that is null or of another type maps to a
                                                            // null element rather than being dropped, so the
                                                            // list keeps its original length.
                                                            if (a is AddressForOrganisation a0)
                                                            {
                                                                return new XeroAddress
                                                                {
                                                                    AddressLine1 = a0.AddressLine1,
                                                                    AddressLine2 = a0.AddressLine2,
                                                                    AddressLine3 = a0.AddressLine3,
                                                                    AddressLine4 = a0.AddressLine4,
                                                                    City = a0.City,
                                                                    Region = a0.Region,
                                                                    Country = a0.Country,
                                                                    PostalCode = a0.PostalCode,
                                                                    AttentionTo = a0.AttentionTo,
                                                                };
                                                            }
                                                            else return null;
                                                        })),
                    Phones = new List<string>((organisations[0].Phones ?? new List<Phone>())
                                                .ConvertAll(p =>
                                                {
                                                    // For country code 64, area code 9 and number
                                                    // 1234567 this gives "(64) 9 1234567".
                                                    return p is Phone p0 ? $"({p0.PhoneCountryCode}) {p0.PhoneAreaCode} {p0.PhoneNumber}" : null;
                                                })),
                };
                #endregion
            }

            yield return o;
        }

        public Guid? ManagedGetXeroContactIDFromGarroraCompany(string search, Xero2Helper.eCompanySearchMode searchMode)
        {
            return _QueryHelp.GetManagedResult(() => XeroHelp.GetXeroContactIDFromGarroraCompany(search, searchMode));
        }

        /// <summary>
        /// This attempts to Create the contact, it will fail if a company exists
        /// already in Xero for either the AccountNumber or the Name
        /// </summary>
        /// <param name="garroraCompany"></param>
        /// <returns>Feedback holding the Guid of the Xero Contact</returns>
        public XeroPostFeedback CreateCompanyAndPost(TCompany garroraCompany, ContactLookupMode lookupMode)
        {
            var result = _QueryHelp.GetManagedResult(() =>
                {
                    var xc = XeroHelp.GetXeroContactFromGarroraCompany(garroraCompany, lookupMode, false);
                    if (xc == null) return null;

                    var contacts = new Contacts
                    {
                        _Contacts = new List<Contact> { xc }
                    };

                    return XeroHelp.ReSync((at, tid) => Api.CreateContactsAsync(at, tid, contacts))?._Contacts?.FirstOrDefault()?.ContactID;
                });

            // ApiError reflects the error state left by the managed call above. On error, the
            // feedback carries the reason, message, validation errors and warnings instead of an
            // id.
            return ApiError
                ? new XeroPostFeedback(LastErrorReason.ToXeroPostStatus(), LastApiException.Message, LastValidationErrors, LastWarnings, false)
                : new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success) { PostedItemId = result };
        }

        /// <summary>
        /// This attempts to create the contact or update it when it exists
        /// already in Xero
        /// </summary>
        /// <param name="garroraCompany"></param>
        /// <returns>Feedback holding the Guid of the Xero Contact</returns>
        public XeroPostFeedback CreateOrUpdateCompanyAndPost(TCompany garroraCompany, ContactLookupMode lookupMode)
        {
            var result = _QueryHelp.GetManagedResult(() =>
                {
                    var xcToAdd = XeroHelp.GetXeroContactFromGarroraCompany(garroraCompany, lookupMode, true);

                    Contacts contacts = new Contacts
                    {
                        _Contacts = new List<Contact> { xcToAdd }
                    };
                    // A contact that has no ContactID is sent against Guid.Empty.
                    var newXC = XeroHelp.ReSync((at, tid) => Api.UpdateContactAsync(at, tid, xcToAdd.ContactID ?? Guid.Empty, contacts), false);

                    // response could be null
                    return newXC == null
                        ? xcToAdd.ContactID
                        : newXC._Contacts[0].ContactID;
                });

            return ApiError
                ? new XeroPostFeedback(LastErrorReason.ToXeroPostStatus(), LastApiException.Message, LastValidationErrors, LastWarnings, false)
                : new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success) { PostedItemId = result };
        }

        /// <inheritdoc />
        public IPurchaseOrder CreatePurchaseOrder()
        {
            return new XeroPurchaseOrder(Api);
        }

        /// <inheritdoc />
        public IInvoice CreatePurchaseServiceInvoice()
        {
            return new XeroInvoice(Api)
            {
                InvoiceType = InvoiceType.PurchaseInvoice,
                LedgerType = LedgerType.Service,
                PaymentType = TransactionType.PurchaseInvoice
            };
        }

        /// <inheritdoc />
        public IInvoice CreateSalesProductInvoice()
        {
            // Xero doesn't need both InvoiceType and LedgerType but they sync up. We set them both here.
            return new XeroInvoice(Api) { InvoiceType = InvoiceType.ProductInvoice, LedgerType = LedgerType.Product, PaymentType = TransactionType.SalesInvoice };
        }

        public IInvoice CreateSalesServiceCredit()
        {
            return new XeroCreditNote(Api) { Type = CreditNote.TypeEnum.ACCRECCREDIT };
        }

        public XeroCreditNote CreateCreditNote(bool accountsPayable)
        {
            // True gives a payable credit note, and false gives a receivable one.
            return new XeroCreditNote(Api) { Type = accountsPayable ? CreditNote.TypeEnum.ACCPAYCREDIT : CreditNote.TypeEnum.ACCRECCREDIT };
        }

        public IInvoice CreateSalesServiceInvoice()
        {
            // Xero doesn't need both InvoiceType and LedgerType but they sync up. We set them both here.
            return new XeroInvoice(Api) { InvoiceType = InvoiceType.ServiceInvoice, LedgerType = LedgerType.Service, PaymentType = TransactionType.SalesInvoice };
        }

        public IInvoice CreatePurchaseCredit()
        {
            return new XeroCreditNote(Api) { Type = CreditNote.TypeEnum.ACCPAYCREDIT };
        }

        /// <inheritdoc />
        public IInvoice CreatePurchaseProductInvoice()
        {
            return new XeroInvoice(Api)
            {
                InvoiceType = InvoiceType.PurchaseInvoice,
                LedgerType = LedgerType.Product,
                PaymentType = TransactionType.PurchaseInvoice
            };
        }

        // Xero keeps no sales orders, receipts, ledger records or stock records of its own, and
        // numbers its documents itself, so these are not supported (as for QuickBooks Online).
        public ISalesOrder CreateSalesOrder()
        {
            throw new NotSupportedException();
        }

        public ISalesReceipt CreateSalesReceipt()
        {
            throw new NotSupportedException();
        }

        public ISalesRecord CreateSalesRecord()
        {
            throw new NotSupportedException();
        }

        public IPurchaseRecord CreatePurchaseRecord()
        {
            throw new NotSupportedException();
        }

        public IStockRecords CreateStockRecords()
        {
            throw new NotSupportedException();
        }

        public string GetNextInvoiceRef()
        {
            throw new NotSupportedException();
        }

        public string GetNextPORef()
        {
            throw new NotSupportedException();
        }

        public bool CustomerExists(string accountRef)
        {
            return CustomerExists(accountRef, null);
        }

        public bool CustomerExists(string accountRef, List<string> existingAccountRefs)
        {
            return ContactExists(accountRef, existingAccountRefs);
        }

        /// <summary>
        /// Customers and suppliers share Xero's contact ledger, so the customer and supplier name
        /// checks run the same query.
        /// </summary>
        public bool CustomerNameExists(string name)
        {
            return _ContactExists(nameof(Contact.Name), name);
        }


        public bool SupplierNameExists(string name)
        {
            return _ContactExists(nameof(Contact.Name), name);
        }

        public bool ContactExists(string accountRef, List<string> existingAccountRefs = null)
        {
            // A blank or whitespace reference is reported as absent without querying Xero.
            if (string.IsNullOrWhiteSpace(accountRef)) return false;
            // When a list is supplied, the answer comes from the list alone with no API call. The
            // comparison is exact and case-sensitive.
            if (existingAccountRefs != null)
            {
                return existingAccountRefs.Contains(accountRef);
            }

            return _ContactExists(nameof(Contact.AccountNumber), accountRef);
        }

        private bool _ContactExists(string xeroField, string testValue)
        {
            return _QueryHelp.GetManagedResult(() =>
            {
                // The filter has the form Field == "value" and matches contacts of any type. The
                // second ReSync argument is false, the same as in the other lookups.
                var cs = XeroHelp.ReSync((at, tid) =>
                        Api.GetContactsAsync(at, tid, null, $"{xeroField} == \"{testValue}\"")
                        , false)._Contacts;
                // One matching contact is enough to return true.
                return cs.Any();
            });
        }


        public void Dispose()
        {
            // After Dispose, Api is null, so methods that call Xero can no longer be used on this
            // instance.
            Api = null;
        }

        /// <summary>
        /// This balance only accounts for balances in the Sales Ledgers (could include payables where there is a combined ledger?)
        /// </summary>
        /// <param name="cheatWithPayablesInstead_FOR_TESTING_ONLY">This is used to test Payables (since Receivables will be empty in demo org)</param>
        /// <returns></returns>
        public List<AgedBalance> GetAgedBalances()
        {
            return GetAgedBalances(false);
        }

        /// <summary>
        /// This balance only accounts for balances in the Sales Ledgers (could include payables where there is a combined ledger?)
        /// </summary>
        /// <param name="cheatWithPayablesInstead_FOR_TESTING_ONLY">This is used to test Payables (since Receivables will be empty in demo org)</param>
        /// <returns></returns>
        public List<AgedBalance> GetAgedBalances(bool cheatWithPayablesInstead_FOR_TESTING_ONLY = false)
        {
            return _QueryHelp.GetManagedListResult(() =>
            {
                var results = new List<AgedBalance>();

                // The iterator is enumerated inside the managed lambda on purpose. A lazy yield
                // would otherwise defer every API call and its errors until after the wrapper had
                // returned.
                foreach (var result in GetAgedBalances_Yield(cheatWithPayablesInstead_FOR_TESTING_ONLY))
                {
                    results.Add(result);
                }

                return results;
            });
        }

        /// <summary>
        /// This balance only accounts for balances in the Sales Ledgers (could include payables where there is a combined ledger?)
        /// </summary>
        /// <param name="cheatWithPayablesInstead_FOR_TESTING_ONLY">This is used to test Payables (since Receivables will be empty in demo org)</param>
        /// <returns></returns>
        public IEnumerable<AgedBalance> GetAgedBalances_Yield(bool cheatWithPayablesInstead_FOR_TESTING_ONLY = false)
        {
            // XERO recomends looping though known contacts.  DO NOT try and use contactsGuids as an argument for the API AgedPayablesByContact
            // https://developer.xero.com/documentation/api/reports-aged-payables#remarks
            // BillsAndCredits - // This report could contain contacts of the type Bills and Credits. Bills and Credits are the redundant form in which creditors are stored before the introduction of Suppliers. There is no way to add Bills and Credits, but one can still display and edit them

            var contacts = XeroHelp.ReSync((at,tid) => Api.GetContactsAsync(at, tid, order: nameof(Contact.Name)))._Contacts;

            foreach (var contact in contacts)
            {
                ReportWithRows report = null;
                if (cheatWithPayablesInstead_FOR_TESTING_ONLY)
                {
                    report = XeroHelp.ReSync((at, tid) => Api.GetReportAgedPayablesByContactAsync(at, tid, contact.ContactID ?? Guid.Empty));
                }
                else
                {
                    report = XeroHelp.ReSync((at, tid) => Api.GetReportAgedReceivablesByContactAsync(at, tid, contact.ContactID ?? Guid.Empty));
                }

                // The index is declared per contact but not reset between reports of the same
                // contact. A report with no Total header reuses the index found in an earlier
                // report.
                int? totalColIndex = null;

                foreach (var reportsItem in report.Reports)
                {
                    // search the headers (row type = header) for the column that is named Total
                    var headers = reportsItem.Rows.Where(r => r.RowType == RowType.Header).FirstOrDefault();
                    if (headers != null)
                    {
                        for (int L = 0; L < headers.Cells.Count; L++)
                        {
                            // The match is exact and case-sensitive, and the first column named
                            // Total wins.
                            if (headers.Cells[L].Value == "Total")
                            {
                                totalColIndex = L;
                                break;
                            }
                        }
                    }

                    // More than one row is needed because the header row alone carries no
                    // balances.
                    if (totalColIndex != null && reportsItem.Rows.Count > 1)
                    {
                        // find the rows with data (rowtype = section) 
                        var sections = reportsItem.Rows.Where(r => r.RowType == RowType.Section);
                        if (sections != null && sections.Any())
                        {
                            foreach (var section in sections)
                            {
                                // find the row with the total
                                var row = section.Rows.Where(r => r.RowType == RowType.SummaryRow).FirstOrDefault();
                                if (row != null)
                                {
                                    // Parsing uses the current culture, and a total that does not
                                    // parse is skipped silently. Each section with a parseable
                                    // total gives one AgedBalance, so a contact can appear several
                                    // times or not at all. CustomerRef holds the Xero ContactID,
                                    // not the account number.
                                    if (double.TryParse(row.Cells[(int)totalColIndex].Value, out double b))
                                    {
                                        yield return new AgedBalance { CustomerRef = contact.ContactID.ToString(), Name = contact.Name, TotalBalance = b };
                                    }
                                }
                            }
                        }
                    }
                }

                totalColIndex = null;
            }
        }

        /// <summary>
        /// Get all ISO Currencies in the system
        /// </summary>
        /// <returns></returns>
        public List<Currency> GetCurrencies()
        {
            return _QueryHelp.GetManagedListResult(() =>
            {
                var results = new List<Currency>();

                foreach (var result in GetCurrencies_Yield())
                {
                    results.Add(result);
                }

                return results;
            });
        }

        /// <summary>
        /// Get a list of currencies for the organisation.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<Currency> GetCurrencies_Yield()
        {
            var xc = XeroHelp.ReSync((at, tid) => _Api.GetCurrenciesAsync(at, tid))._Currencies;

            foreach (var currency in xc)
            {
                yield return new Currency
                {
                    Code = currency.Code.ToString(),
                    CurrencyCode = currency.Code.ToString(),
                    Name = currency.Description,
                    BaseCurrency = currency.Code.ToString() == Garrora.Data.TCurrency.DefaultCurrency.ISOCODEA,
                };
            }
        }

        /// <summary>
        /// Return all Xero Contacts and the types of accounts they are set to (as per their isCustomer and IsSupplier flags)
        /// </summary>
        /// <returns></returns>
        public List<IBusinessAddress> GetALLAddresses()
        {
            /*
             Contacts and Suppliers are stored in the same ledger in Xero. It is possible for 
             a Supplier to not have the IsSupplier flag set yet still be in that ledger.
             We need to ask in bulk to be sure for all of them
             
             */
            return _QueryHelp.GetManagedListResult(pageNo =>
            {
                var results = new List<IBusinessAddress>();

                foreach (var result in GetContactAddresses_Yield<XeroBusinessAddress>(false, string.Empty, pageNo, false))
                {
                    results.Add(result);
                }

                return results;
            });
        }

        /// <summary>
        /// Get customer addresses.  
        /// At the Xero API level both Customers and Suppliers are returned from the Contact ledger
        /// Because Xero let's a supliler act as a customer. The way we filter witch form they are is by
        /// asking for Contact that have 'IsCustomer == true'. 
        /// </summary>
        /// <param name="registeredOnly"></param>
        /// <returns></returns>
        public List<ICustomerAddress> GetCustomerAddresses()
        {
            return GetCustomerAddresses(false);
        }

        /// <summary>
        /// Get customer addresses.  
        /// At the Xero API level both Customers and Suppliers are returned from the Contact ledger
        /// Because Xero let's a supliler act as a customer. The way we filter witch form they are is by
        /// asking for Contact that have 'IsCustomer == true'. 
        /// </summary>
        /// <param name="registeredOnly"></param>
        /// <returns></returns>
        public List<ICustomerAddress> GetCustomerAddresses(bool registeredOnly)
        {
            return _QueryHelp.GetManagedListResult(pageNo =>
            {
                var results = new List<ICustomerAddress>();

                foreach (var result in GetContactAddresses_Yield<XeroCustomerAddress>(registeredOnly, string.Empty, pageNo, false))
                {
                    results.Add(result);
                }

                return results;
            });
        }

        /// <summary>
        /// Core logic for fetching both customers and suppliers from the Xero 'Contacts' ledger.
        /// 
        /// Results are filtered by the 'IsCustomer' and 'IsSupplier' fields in Xero 
        /// using the QueryAttribute object
        /// </summary>
        /// <typeparam name="T">Addresses are returned as whatever T is specified here</typeparam>
        /// <param name="registeredOnly">For the UI</param>
        /// <param name="nastyStringQuery">A free form string that will be combined with the query that filters IsCustomer or IsSupplier</param>
        /// <returns></returns>
        public IEnumerable<T> GetContactAddresses_Yield<T>(bool registeredOnly, string nastyStringQuery, int pageNo, bool includeArchived) where T : IBusinessAddress, new()
        {
            // we need an autonomous query for the filter fields
            string filter = null;
            // The test compares exact types. A subclass of XeroCustomerAddress or
            // XeroSupplierAddress gets no filter and receives all contacts.
            if (typeof(T) == typeof(XeroCustomerAddress))
            {
                // all Addresseses are returned from xero if we make no filter, we need to 
                // filter for just contacts or suppliers based on what T object is being asked for
                filter = $"{nameof(Contact.IsCustomer)} == true"; // note that in the dummy Xero account, there aren't any contactts where IsCustomer == true
            }
            else if (typeof(T) == typeof(XeroSupplierAddress))
            {
                // all Addresseses are returned from xero if we make no filter, we need to 
                // filter for just contacts or suppliers based on what T object is being asked for
                filter = $"{nameof(Contact.IsSupplier)} == true"; // note that in the dummy Xero account, there are  suppier listed as isCustomer == true
            }


            // combine the autonomous query and any nasty string query together
            string compositeQuery;
            // A whitespace-only query counts as none. With both parts present, "IsCustomer ==
            // true" and "Name == \"A\" OR Name == \"B\"" become "IsCustomer == true && (Name ==
            // \"A\" OR Name == \"B\")". The parentheses stop an OR in the free query from escaping
            // the filter.
            if (string.IsNullOrWhiteSpace(nastyStringQuery)) compositeQuery = filter;
            else if (filter != null)
            {
                compositeQuery = $"{filter} && ({nastyStringQuery})";
            }
            else compositeQuery = nastyStringQuery;


            // The where clause goes in the fourth argument and the page number in the seventh.
            // Each call returns a single page of contacts.
            var contacts = XeroHelp.ReSync((at, tid) => Api.GetContactsAsync(at, tid, null, compositeQuery, null, null, pageNo, includeArchived))._Contacts;


            // Act on results. Archived Xero contacts are exceptiosn and need separating for Archived Garrora customers. Frustatingly only seems to be in Corp account.
            foreach (var contact in contacts.FindAll(o => includeArchived || o.ContactStatus == Contact.ContactStatusEnum.ACTIVE)) // active in this case is actaully the opposite of 'Archived' in Xero terms, considered they have no status here..
            {
                // Only the first POBOX address is used. A contact without one yields no record at
                // all, so address lists leave out such contacts even when they are active.
                var possibleRegAddress = contact.Addresses.Find(a => a.AddressType == global::Xero.NetStandard.OAuth2.Model.Accounting.Address.AddressTypeEnum.POBOX); // in dummy account, xero exports indifferent address types in the pobox type :? So look at all for POBOX
                if (possibleRegAddress != null)
                {
                    // AttentionTo becomes the first line. AddressLine3 and AddressLine4 are not
                    // carried over, and Country goes into its own field.
                    var address = new Address
                    {
                        Line1 = possibleRegAddress.AttentionTo,
                        Line2 = possibleRegAddress.AddressLine1,
                        Line3 = possibleRegAddress.AddressLine2,
                        Line4 = possibleRegAddress.City,
                        Line5 = possibleRegAddress.Region,
                        Line6 = possibleRegAddress.PostalCode
                    };

                    // FAX
                    var fax = string.Empty;
                    // The first FAX phone fills Fax, formatted as "CC AREA NUMBER" without the
                    // brackets used for organisation phones.
                    if (contact.Phones.Exists(o => o.PhoneType == Phone.PhoneTypeEnum.FAX))
                    {
                        var p = contact.Phones.Find(o => o.PhoneType == Phone.PhoneTypeEnum.FAX);
                        fax = $"{p.PhoneCountryCode} {p.PhoneAreaCode} {p.PhoneNumber}";
                    }

                    // Tel1
                    var t1 = string.Empty;
                    if (contact.Phones.Exists(o => o.PhoneType == Phone.PhoneTypeEnum.DEFAULT))
                    {
                        var p = contact.Phones.Find(o => o.PhoneType == Phone.PhoneTypeEnum.DEFAULT);
                        t1 = $"{p.PhoneCountryCode} {p.PhoneAreaCode} {p.PhoneNumber}";
                    }

                    // Tel2
                    var t2 = string.Empty;
                    // The second DEFAULT phone, if there is one, becomes Telephone2. The first
                    // DEFAULT phone is always Telephone.
                    if (contact.Phones.FindAll(o => o.PhoneType == Phone.PhoneTypeEnum.DEFAULT).Count > 1)
                    {
                        var p = contact.Phones.FindAll(o => o.PhoneType == Phone.PhoneTypeEnum.DEFAULT)[1];
                        t2 = $"{p.PhoneCountryCode} {p.PhoneAreaCode} {p.PhoneNumber}";
                    }


                    var records = new T
                    {
                        Guid = contact.ContactID,
                        Address = address,
                        ContactName = $"{contact.FirstName} {contact.LastName}".TrimEnd(),
                        AddressType = Garrora.Accounting.Address.AddressType.RegisteredAddress,
                        Country = possibleRegAddress.Country,
                        CustomerRef = contact.AccountNumber,
                        Description = contact.Name, // contact.Name is what appear when you do a search for  that thing begind the per-quote searchbox thing for Xero,
                        Fax = fax,
                        Telephone = t1,
                        Telephone2 = t2,
                        Email = contact.EmailAddress,
                    };

                    yield return records;
                }
            }
        }

        /// <summary>
        /// Fetch a list of Nominal accounts found in the Xero Chart of Accounts
        /// </summary>
        /// <returns></returns>
        public List<INominalRecord> GetNominalRecords()
        {
            return _QueryHelp.GetManagedListResult(() => GetNominalRecords_Yield().ToList());
        }

        /// <summary>
        /// Fetch a list of Nominal accounts found in the Xero Chart of Accounts
        /// </summary>
        /// <returns></returns>
        public IEnumerable<INominalRecord> GetNominalRecords_Yield()
        {
            var accounts = XeroHelp.ReSync((at, tid) => Api.GetAccountsAsync(at, tid))._Accounts;

            
            foreach (var account in accounts)
            {
                // Only BANK accounts map to Bank, and every other Xero type maps to Nominal. The
                // raw Xero type is kept in NominalType.
                var type = account.Type == AccountType.BANK ? Garrora.Accounting.Account.AccountType.Bank : Garrora.Accounting.Account.AccountType.Nominal;

                yield return new NominalRecord
                {
                    AccountRef = account.Code,
                    Name = account.Name,
                    Type = type,
                    NominalType = account.Type.ToString()
                };
            }
        }

        /// <summary>
        /// Gets Stock Codes.
        /// Xero refers to them as products
        /// </summary>
        /// <returns></returns>
        public List<StockRecord> GetStockRecords()
        {
            return _QueryHelp.GetManagedListResult(() => GetStockRecords_Yield().ToList());
        }

        public IEnumerable<StockRecord> GetStockRecords_Yield()
        {
            var stockrecords = XeroHelp.ReSync((at, tid) => Api.GetItemsAsync(at, tid))._Items;

            foreach (var item in stockrecords)
            {
                var xro = new StockRecord
                {
                    Description = item.Description,
                    ProductCode = item.Code,
                    SalesNominalCode = item.SalesDetails.AccountCode,
                    PurchaseNominalCode = item.IsTrackedAsInventory == true ? item.PurchaseDetails.COGSAccountCode : item.PurchaseDetails.AccountCode,
                    TaxCode = item.SalesDetails.TaxType,
                    PurchaseTaxCode = item.PurchaseDetails.TaxType,
                    // this UnitPrice is available for both UnitPrice and PurchasePrice
                    SalesPrice = Convert.ToDouble(item.SalesDetails.UnitPrice),
                    CostPrice = Convert.ToDouble(item.PurchaseDetails.UnitPrice),

                    // default these logically
                    QuantityFree = item.QuantityOnHand != null
                                        ? (double)item.QuantityOnHand
                                        : (double)0,
                };

                yield return xro;
            }
        }

        /// <summary>
        /// Gets Tracking Category Codes
        /// </summary>
        /// <returns></returns>
        public List<IXeroTracking> GetTracking()
        {
            return _QueryHelp.GetManagedListResult(() =>
            {
                var results = new List<IXeroTracking>();

                foreach (var xro in GetTracking_Yield())
                {
                    results.Add(xro);
                }

                return results;
            });
        }

        public IEnumerable<IXeroTracking> GetTracking_Yield()
        {
            var xc = XeroHelp.ReSync((at, tid) => Api.GetTrackingCategoriesAsync(at, tid))._TrackingCategories;

            foreach (var x in xc)
            {
                yield return new XeroTracking
                {
                    Id = x.TrackingCategoryID,
                    Name = x.Name,
                    Status = x.Status.ToString(),
                    Option = x.Option,
                    Options = x.Options.ConvertAll<IXeroTrackingOption>(o => new XeroTrackingOption
                    {
                        Id = o.TrackingOptionID,
                        Name = o.Name,
                        Status = o.Status.ToString()
                    })
                };
            }
        }

        /// <summary>
        /// Gets the addresses for suppliers in the Xero Chart of Accounts ledger.
        /// 
        /// </summary>
        /// <returns></returns>
        public List<ISupplierAddress> GetSupplierAddresses()
        {
            return GetSupplierAddresses(false);
        }

        /// <summary>
        ///  Gets the addresses for suppliers in the Xero Chart of Accounts ledger.
        /// </summary>
        /// <param name="registeredOnly">For the UI</param>
        /// <returns></returns>
        public List<ISupplierAddress> GetSupplierAddresses(bool registeredOnly)
        {
            return _QueryHelp.GetManagedListResult(pageNo =>
            {
                var results = new List<ISupplierAddress>();

                foreach (var result in GetContactAddresses_Yield<XeroSupplierAddress>(registeredOnly, string.Empty, pageNo, false))
                {
                    results.Add(result);
                }

                return results;
            });
        }

        /// <summary>
        /// Gets all Tax codes used in the Xero Chart of Accounts
        /// These can be used in both quotes and invoices - the API calls TaxRates (otherwise known as tax codes)
        /// </summary>
        /// <returns></returns>
        public List<TaxCode> GetTaxCodes()
        {
            return _QueryHelp.GetManagedListResult(() => GetTaxCodes_Yield().ToList());
        }

        /// <summary>
        /// Gets all Tax codes used in the Xero Chart of Accounts
        /// These can be used in both quotes and invoices - the API calls TaxRates (otherwise known as tax codes)
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TaxCode> GetTaxCodes_Yield()
        {
            var taxRates = XeroHelp.ReSync((at, tid) => Api.GetTaxRatesAsync(at, tid))._TaxRates;

            foreach (var taxRate in taxRates)
            {
                // Only ACTIVE rates are offered, and DisplayTaxRate is passed through as a double.
                if (taxRate.Status != TaxRate.StatusEnum.ACTIVE) continue;  // There are things like 'TaxRate.StatusEnum.DELETED' which we can exclude with this statement

                yield return new TaxCode
                {
                    Code = taxRate.TaxType,
                    Description = taxRate.Name,
                    Rate = (double)taxRate.DisplayTaxRate,
                };
            }
        }

        /// <summary>
        /// Gets SALES only Tax codes used in the Xero Sales Ledger.
        /// Used in Quotes and Sales Invoices - the API calls TaxRates (otherwise known as tax codes)
        /// </summary>
        /// <returns></returns>
        public List<TaxCode> GetSalesTaxCodes()
        {
            return _QueryHelp.GetManagedListResult(() => GetSalesTaxCodes_Yield().ToList());
        }

        /// <summary>
        /// This is how the BLL should populate the drop-downs for 'Sales Lines' with tax codes
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TaxCode> GetSalesTaxCodes_Yield()
        {
            var taxRates = XeroHelp.ReSync((at, tid) => Api.GetTaxRatesAsync(at, tid))._TaxRates;
            foreach (var taxRate in taxRates)
            {
                // These statements are for future scalability, the TaxRate object already exposes methods to return the 
                // list I feel.
                if (taxRate.Status != TaxRate.StatusEnum.ACTIVE) continue; // There are things like 'TaxRate.StatusEnum.DELETED' which we can exclude with this statement
                // A null CanApplyToRevenue is treated the same as false.
                if (!taxRate.CanApplyToRevenue.HasValue || !taxRate.CanApplyToRevenue.Value) continue; // not valid for revenue (i.e. 'Sales only'?)

                yield return new TaxCode
                {
                    Code = taxRate.TaxType,
                    Description = taxRate.Name,
                    Rate = (double)taxRate.DisplayTaxRate,
                };
            }
        }

        /// <summary>
        /// This method is used for from the BLL to populate tax code drop-downs for the Purchases side of the
        /// chart of accounts and includes only Purchase type taxCodes
        /// </summary>
        /// <returns></returns>
        public List<TaxCode> GetPurchaseTaxCodes()
        {
            return _QueryHelp.GetManagedListResult(() => GetPurchaseTaxCodes_Yield().ToList());
        }

        /// <summary>
        /// This is how the BLL should populate the drop-downs for 'Purchase Lines' with tax codes
        /// </summary>
        /// <returns></returns>
        public IEnumerable<TaxCode> GetPurchaseTaxCodes_Yield()
        {
            var taxRates = XeroHelp.ReSync((at, tid) => Api.GetTaxRatesAsync(at, tid))._TaxRates;
            foreach (var taxRate in taxRates)
            {
                // These statements are for future scalability, the TaxRate object already exposes methods to return the 
                // list I feel.
                if (taxRate.Status != TaxRate.StatusEnum.ACTIVE) continue; // There are things like 'TaxRate.StatusEnum.DELETED' which we can exclude with this statement
                // A null CanApplyToExpenses is treated the same as false.
                if (!taxRate.CanApplyToExpenses.HasValue || !taxRate.CanApplyToExpenses.Value) continue; // can be applied to purchases also return 'false'

                yield return new TaxCode
                {
                    Code = taxRate.TaxType,
                    Description = taxRate.Name,
                    Rate = (double)taxRate.DisplayTaxRate,
                };
            }
        }

        public bool NominalExists(string accountRef)
        {
            return _QueryHelp.GetManagedResult(() =>
            {
                var accounts = XeroHelp.ReSync((at,tid) =>
                    Api.GetAccountsAsync(at, tid, null, $"Code == \"{accountRef}\"")
                    , false)._Accounts;

                return accounts.Any();
            });
        }

        public List<global::Xero.NetStandard.OAuth2.Model.Accounting.Account> GetAccounts()
        {
            // This call is not wrapped by the query helper, so errors reach the caller directly.
            return XeroHelp.ReSync((at,tid) => Api.GetAccountsAsync(at, tid), false)._Accounts;
        }

        public bool SupplierExists(string accountRef)
        {
            return ContactExists(accountRef);
        }

        public IEnumerable<string> GetContacts()
        {
            // The contacts are fetched on first enumeration, outside the query helper.
            var contacts = XeroHelp.ReSync((at,tid) => Api.GetContactsAsync(at, tid, order: nameof(Contact.Name))
            , false)._Contacts;

            foreach (var contact in contacts)
            {
                // Each line ends in CRLF. The flags append " CUST" and/or " SUPP", and a null flag
                // counts as false.
                yield return $"{contact.ContactID} : {contact.Name} : {contact.FirstName} : {contact.LastName} : {contact.AccountNumber} :" +
                        $"{(contact.IsCustomer.GetValueOrDefault() ? " CUST" : string.Empty)}" +
                        $"{(contact.IsSupplier.GetValueOrDefault() ? " SUPP" : string.Empty)}\r\n";
            }
        }

        public async System.Threading.Tasks.Task<Invoices> GetInvoicesAsync()
        {
            // This calls the API directly with the current token and tenant, without going through
            // ReSync.
            return await this._Api.GetInvoicesAsync(AccessToken, TenantID);
        }

        /// <summary>
        /// CallerMemberName fills in the name of the property whose setter called this.
        /// </summary>
        public void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
