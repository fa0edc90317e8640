/*
 * Wraps a Xero core API client so the rest of the program can post contacts and items, build
 * invoice and credit-note objects, and read contacts, addresses, aged balances, currencies,
 * accounts, items, tracking categories and tax rates. The constructor builds the client once from
 * a Base64 certificate and an optional consumer key, then gives it to a XeroHelper that does the
 * contact and product lookups. Most public list and existence methods pass a lambda to the
 * ApiQueryHelpers instance built around this provider, while the matching _Yield methods make the
 * API calls lazily as they are enumerated. The posting methods decide success by reading ApiError,
 * which is derived from LastErrorReason, after the managed call returns.
 */
using System;
using System.IO;
using Xero.Api;
using Xero.Api.Core;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Status;
using Xero.Api.Core.Model.Types;
using Xero.Api.Infrastructure.Model;
using System.Collections.Generic;
using Xero.Api.Core.Endpoints;
using Garrora.Accounting.Providers.Xero.Helpers;
using Garrora.Accounting.Providers.Xero.Enums;
using System.Linq;
using System.Web.Hosting;
using Garrora.Accounting.Providers.Xero.Core;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.Xero.Models;
using Garrora.Accounting.Providers.Xero.Extensions;
using Garrora.Accounting.Interfaces.Test;
using Xero.Api.Infrastructure.OAuth;
using Garrora.Data;
using Garrora.Accounting.Providers.Xero.Interfaces;
using System.ComponentModel;
using Garrora.Utilities;
using System.Linq.Expressions;
using Garrora.Accounting.Providers.XeroShared;
namespace Garrora.Accounting.Providers.Xero
{
    public class XeroAccountsProvider : IXeroAccountsProvider, IApiQueryClient
    {
        
        #region ENUMS
        public enum ContactType
        { Customer, Supplier }
        
        #endregion
        #region FIELDS
        /// <summary>
        /// The single client that every query and posted object in this class uses; it stays null
        /// if construction failed, and Dispose sets it back to null.
        /// </summary>
        IXeroCoreApi _Api;
        public IXeroCoreApi Api
        {
            get { return _Api; }
            set { _Api = value; }
        }

        Helpers.ApiQueryHelpers _QueryHelp;
        /// <summary>
        /// Built from Api in the constructor, so it is only set when client creation succeeded.
        /// </summary>
        public XeroHelper _XeroHelp;
        Exception _LastApiException;
        ErrorReason _LastErrorReason;

        List<string> _LastValidationErrors;
        List<string> _LastWarnings;
        
        #endregion
        #region PROPS
        public bool UsesInMemoryCaching => true;

        /// <summary>
        /// Derived purely from LastErrorReason, so any reason other than None counts as an error;
        /// the LastErrorReason setter also raises a change for this property.
        /// </summary>
        public bool ApiError => !(LastErrorReason == ErrorReason.None);
        
        public Exception LastApiException { get { return _LastApiException; } set { _LastApiException = value; OnPropertyChanged(C.Prop(() => LastApiException));}}
        /// <summary>
        /// Raises change notifications for both LastErrorReason and ApiError, because ApiError has
        /// no setter of its own and would otherwise never notify.
        /// </summary>
        public ErrorReason LastErrorReason { get { return _LastErrorReason; } set { _LastErrorReason = value; OnPropertyChanged(C.Prop(() => LastErrorReason)); OnPropertyChanged(C.Prop(() => ApiError));}}

        public List<string> LastValidationErrors { get => _LastValidationErrors; set { _LastValidationErrors = value; OnPropertyChanged(C.Prop(() => LastValidationErrors));}}
        public List<string> LastWarnings { get => _LastWarnings; set { _LastWarnings = value; OnPropertyChanged(C.Prop(() => LastWarnings)); }}

        #endregion
        #region CTOR      
        /// <summary>
        /// Passing null for both arguments makes CreateCoreApi fall back to the built-in
        /// certificate constant and the constructor without a consumer key.
        /// </summary>
        public XeroAccountsProvider() : this(null, null) { }

        public XeroAccountsProvider(string consumerKey, string certificate, bool TLS_TEST = false)
        {
            // The query helper is created before the try block, so it exists even when building
            // the API client throws.
            _QueryHelp = new ApiQueryHelpers(this);
            LastErrorReason = ErrorReason.None;
            LastApiException = null;

            // The lists start empty rather than null, so the feedback objects built from them
            // always get a list.
            LastValidationErrors = new List<string>();
            LastWarnings = new List<string>();

            // A bad certificate, such as a string that is not valid Base64, throws here; the
            // exception is stored and the reason set to Unknown instead of escaping the
            // constructor, which leaves Api and _XeroHelp null.
            try
            {
                if (TLS_TEST)
                {
                    Api = CreateCoreApi_TLS_TEST(consumerKey, certificate);
                }
                else
                {
                    Api = CreateCoreApi(consumerKey, certificate);
                }               
                  
                _XeroHelp = new XeroHelper(this.Api);
            }
            catch (Exception ex)
            {
                LastApiException = ex;
                LastErrorReason = ErrorReason.Unknown;
            }
        }
        #endregion

        #region METHODS

        void Debug(string message)
        {
            Console.WriteLine(message);
        }        

        /// <summary>
        /// Backslashes are doubled before quotes are escaped, so the backslash added in front of
        /// each quote is not doubled again. For a"b\c the result is a\"b\\c. A null value stays
        /// null, because the null-conditional operator skips the whole chain.
        /// </summary>
        static string EscapeQueryValue(string value)
        {
            return value?.Replace("\\", "\\\\").Replace("\"", "\\\"");
        }
        
        public Guid GetXeroContactIDFromGarroraCompany(string search, XeroHelper.eCompanySearchMode searchMode)
        {
            return _XeroHelp.GetXeroContactIDFromGarroraCompany(search, searchMode);
        }
                
        #region CORE API CREATION
        /// <summary>
        /// An empty certificate is replaced by the stored Base64 constant before decoding. A blank
        /// or whitespace consumer key selects the XCore constructor without a key; otherwise the
        /// key is passed through. Both branches set the same user agent.
        /// </summary>
        IXeroCoreApi CreateCoreApi(string consumerKey, string certificate)
        {
            if (string.IsNullOrEmpty(certificate))
                certificate = TConst.Accounting.Xero.PublicPrivateCertBase64_v2;

            var certBytes = Convert.FromBase64String(certificate);

            if (string.IsNullOrWhiteSpace(consumerKey))
            {
                var xc = new XCore(certBytes, false);
                xc.UserAgent = "Garrora Service - Xero C# API";
                return xc;
            }
            else
            {
                var xc = new XCore(certBytes, consumerKey, false);
                xc.UserAgent = "Garrora Service - Xero C# API";
                return xc;
            }

        }

        /// <summary>
        /// Same decision as CreateCoreApi, but each XCore is pointed at the TLS test base URL and
        /// gets a user agent ending in TLS TEST, so that traffic can be told apart.
        /// </summary>
        IXeroCoreApi CreateCoreApi_TLS_TEST(string consumerKey, string certificate)
        {
            if (string.IsNullOrEmpty(certificate))
                certificate = TConst.Accounting.Xero.PublicPrivateCertBase64_v2;

            var certBytes = Convert.FromBase64String(certificate);

            if (string.IsNullOrWhiteSpace(consumerKey))
            {
                var xc = new XCore(TConst.Accounting.Xero.TLS_TEST_BaseUrl, certBytes, false);
                xc.UserAgent = "Garrora Service - Xero C# API - TLS TEST";
                return xc;
            }
            else
            {
                var xc = new XCore(TConst.Accounting.Xero.TLS_TEST_BaseUrl, certBytes, consumerKey, false);
                xc.UserAgent = "Garrora Service - Xero C# API - TLS TEST";
                return xc;
            }

        }
        #endregion

        #region IAccountsProvider IMPLEMENTATION
        #region IAccountsProvider IMPLEMENTATION - POSTING
        /// <summary>
        /// Each factory below only builds an unsaved object bound to the shared Api; none of them
        /// calls the service.
        /// </summary>
        public IPurchaseOrder CreatePurchaseOrder()
        {
            return new XeroPurchaseOrder(this.Api);               
        }
        
        /// <summary>
        /// Purchase invoices pair a service ledger with the PurchaseInvoice transaction type, while
        /// the sales factories below use SalesInvoice with either a product or a service ledger.
        /// </summary>
        public IInvoice CreatePurchaseServiceInvoice()
        {
            var newInvoice = new XeroInvoice(this.Api)
            {
                InvoiceType = InvoiceType.PurchaseInvoice,
                LedgerType = LedgerType.Service,
                PaymentType = TransactionType.PurchaseInvoice
            };
            return newInvoice;           
        }
                
        public IInvoice CreateSalesProductInvoice()
        {
            var newInvoice = new XeroInvoice(this.Api)
            {
                InvoiceType = InvoiceType.ProductInvoice,
                LedgerType = LedgerType.Product,
                PaymentType = TransactionType.SalesInvoice
            };
            return newInvoice;        
        }

        public IInvoice CreateSalesServiceCredit()
        {
            return new XeroCreditNote(this.Api)
            {
                Type = CreditNoteType.AccountsReceivable
            };
        }
        /// <summary>
        /// true gives an AccountsPayable note, the same as CreatePurchaseCredit; false gives
        /// AccountsReceivable, the same as CreateSalesServiceCredit.
        /// </summary>
        public XeroCreditNote CreateCreditNote(bool accountsPayable)
        {
            return new XeroCreditNote(this.Api)
            {
                Type = accountsPayable ? CreditNoteType.AccountsPayable : CreditNoteType.AccountsReceivable
            };
        }

            public IInvoice CreateSalesServiceInvoice()
        {
            var newInvoice = new XeroInvoice(this.Api)
            {
                InvoiceType = InvoiceType.ServiceInvoice,
                LedgerType = LedgerType.Service,
                PaymentType = TransactionType.SalesInvoice
            };
            return newInvoice;            
        }

        public IInvoice CreatePurchaseCredit()
        {
            return new XeroCreditNote(this.Api)
            {
                Type = CreditNoteType.AccountsPayable
            };
        }
        #endregion
        #region IAccountsProvider IMPLEMENTATION - OTHER
        
        
       

        /// <summary>
        /// The lookup runs with its last argument false, unlike CreateOrUpdateCompanyAndPost. When
        /// the helper returns no contact, the lambda returns null and nothing is created. The
        /// returned feedback carries either the recorded error reason and exception message, or
        /// success with the new contact Id.
        /// </summary>
        public XeroPostFeedback CreateCompanyAndPost(TCompany garroraCompany, ContactLookupMode lookupMode)
        {
            // All service work runs inside the managed lambda, so the outcome is judged afterwards
            // from ApiError, not from an exception.
            var xeroContactID = _QueryHelp.GetManagedResult<Guid?>(() =>
                {
                    var item = _XeroHelp.GetXeroContactFromGarroraCompany(garroraCompany, lookupMode, false);
                    if (item == null)
                        return null;
                    return Api.Create(item).Id;
                }
            );

            // On failure the message comes from LastApiException, so this branch relies on the
            // exception having been recorded with the error reason.
            if (ApiError)
            {
                return new XeroPostFeedback(LastErrorReason.ToXeroPostStatus(), LastApiException.Message, LastValidationErrors, LastWarnings, false);
            }
            else
            {
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success) { PostedItemId = xeroContactID.Value };
            }

            
        }

        /// <summary>
        /// Uses Api.Update with the lookup's last argument true, so an existing matching contact is
        /// updated and a missing one is posted. The error branch matches CreateCompanyAndPost.
        /// </summary>
        public XeroPostFeedback CreateOrUpdateCompanyAndPost(TCompany garroraCompany, ContactLookupMode lookupMode)
        {

            var xeroContactID = _QueryHelp.GetManagedResult<Guid>(() =>
                {
                    var item = _XeroHelp.GetXeroContactFromGarroraCompany(garroraCompany, lookupMode, true);
                    return Api.Update(item).Id;
                }
            );

            if (ApiError)
            {
                return new XeroPostFeedback(LastErrorReason.ToXeroPostStatus(), LastApiException.Message, LastValidationErrors, LastWarnings, false);
            }
            else
            {
                return new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success) { PostedItemId = xeroContactID };
            }
        }

        /// <summary>
        /// Builds a default TOwnerCompany and appends num to its name and account code, so num 3
        /// turns a name X into X3, then posts it by name lookup. It is not wrapped by the query
        /// helper, so any exception reaches the caller.
        /// </summary>
        public Guid SpamAContact(int num)
        {
            var garroraCompany = new TOwnerCompany();
            garroraCompany.CompanyName += num.ToString();
            garroraCompany.CustomerAccountCode += num.ToString();
            
            var item = _XeroHelp.GetXeroContactFromGarroraCompany(garroraCompany, ContactLookupMode.ByName, true);
            return Api.Update(item).Id;
        }

        /// <summary>
        /// Only the Guid is returned, so callers must read ApiError or LastErrorReason to tell a
        /// failed post from a real result.
        /// </summary>
        public Guid CreateOrUpdateProductAndPost(TProduct garroraProduct)
        {
            var xeroItemID = _QueryHelp.GetManagedResult<Guid>(() =>
            {
                var xeroItem = _XeroHelp.GetXeroItemFromGarroraProduct(garroraProduct);
                return Api.Update(xeroItem).Id;               
            }
            );
    
            return xeroItemID;
        }
        
        #endregion       
        #region ICustomerAccountsProvider IMPLEMENTATION
        #region ICustomerAccountsProvider IMPLEMENTATION - INTERROGATION

        /// <summary>
        /// Passing null for the list forces ContactExists to query the service.
        /// </summary>
        public bool CustomerExists(string accountRef)
        {
            return this.CustomerExists(accountRef, null);
        }

        public bool CustomerExists(string accountRef, List<string> existingAccountRefs)
        {
            return this.ContactExists(accountRef, existingAccountRefs);
        }

        /// <summary>
        /// Both this and SupplierNameExists filter on the contact Name only, so a match on either
        /// kind of contact, customer or supplier, counts.
        /// </summary>
        public bool CustomerNameExists(string name)
        {
            return this._ContactExists<string>(() => new Contact().Name, name);
        }
        public bool SupplierNameExists(string name)
        {
            return this._ContactExists<string>(() => new Contact().Name, name);
        }

        /// <summary>
        /// A blank or whitespace reference returns false without any lookup. When a list from
        /// GetContactAccountRefs is supplied, the answer comes from that list alone with a
        /// case-sensitive Contains, which avoids one service query per check.
        /// </summary>
        public bool ContactExists(string accountRef, List<string> existingAccountRefs = null)
        {
            if (!string.IsNullOrWhiteSpace(accountRef))
            {
                if (existingAccountRefs != null)
                    return existingAccountRefs.Contains(accountRef);
                else
                    return this._ContactExists<string>(() => new Contact().AccountNumber, accountRef);
            }
            return false;
        }

        /// <summary>
        /// The test value is escaped and wrapped in quotes, so Smith "B" becomes "Smith \"B\""
        /// inside the filter. Any() on the results then reports whether at least one contact
        /// matched.
        /// </summary>
        bool _ContactExists<T>(Expression<Func<T>> xeroField, string testValue)
        {
            return _QueryHelp.GetManagedResult(() => 
                Api.Contacts                  
                .Where($"{ C.Prop<T>(xeroField)} == \"{EscapeQueryValue(testValue)}\"")
                .Find().Any()
            );
        }
        #endregion
        #region IDisposable IMPLEMENTATION

        /// <summary>
        /// Only clears the client reference; the helper objects are left as they are.
        /// </summary>
        public void Dispose()
        {
            Api = null;
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - RETRIEVAL
        public List<AgedBalance> GetAgedBalances()
        {
            return GetAgedBalances(false);
        }

        /// <summary>
        /// The flag swaps the aged receivables report for aged payables, per contact. The whole
        /// enumeration runs inside the managed list call, so an exception from any contact's report
        /// ends the list call.
        /// </summary>
        public List<AgedBalance> GetAgedBalances(bool cheatWithPayablesInstead_FOR_TESTING_ONLY = false)
        {
            return _QueryHelp.GetManagedListResult<AgedBalance>(() =>
            {
                var ret = new List<AgedBalance>();
                foreach (var r in this.GetAgedBalances_Yield(cheatWithPayablesInstead_FOR_TESTING_ONLY))                
                    ret.Add(r);                
                return ret;
            });
        }

        /// <summary>
        /// Makes one report request per contact, in name order, so the cost grows with the number
        /// of contacts. A contact yields nothing when its report has no Total header, has only one
        /// row, or has no parsable summary total; a report with several sections yields one balance
        /// per section.
        /// </summary>
        public IEnumerable<AgedBalance> GetAgedBalances_Yield(bool cheatWithPayablesInstead_FOR_TESTING_ONLY = false) 
        {
            foreach (var ctt in Api.Contacts.OrderBy("Name").Find())
            {
                global::Xero.Api.Core.Model.Reports.Report rep = null;
                if (cheatWithPayablesInstead_FOR_TESTING_ONLY)
                    rep = Api.Reports.AgedPayables(ctt.Id, null, null, null);
                else
                    rep = Api.Reports.AgedReceivables(ctt.Id, null, null, null);

                // I only want column headed "Total"

                int? totalColIndex = null;
                // The report's header row names the columns, and the index of the Total cell is
                // reused to read the same cell position in each section's summary row.
                var headerRow = rep.Rows.Where(r => r.RowType == "Header").FirstOrDefault();

                if (headerRow != null)
                {
                    // Search for the "Total" column index
                    for (int i = 0; i < headerRow.Cells.Count; i++)
                    {
                        if (headerRow.Cells[i].Value == "Total")
                        {
                            totalColIndex = i;
                            break;
                        }
                    }
                }

                // A report with only the header row has no sections to read, so it is skipped.
                if (totalColIndex.HasValue && (rep.Rows.Count > 1))
                {
                    var sectionRows = rep.Rows.Where(r => r.RowType == "Section");

                    foreach (var sr in sectionRows)
                    {
                        // Only the first SummaryRow of each section is read; rows of other types
                        // are ignored.
                        var dataRow = sr.Rows.Where(r => r.RowType == "SummaryRow").FirstOrDefault();                        
                        double amount;
                        // TryParse uses the current culture, and a text that fails to parse skips
                        // that section instead of throwing.
                        if (dataRow != null && Double.TryParse(dataRow.Cells[totalColIndex.Value].Value, out amount))
                        {
                            {
                                yield return new AgedBalance()
                                {
                                    CustomerRef = ctt.Id.ToString(),
                                    Name = ctt.Name,
                                    TotalBalance = amount,
                                };
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Not routed through the query helper, so errors are thrown during enumeration to the
        /// caller. Each line reads Id : Name : First : Last : AccountNumber : followed by CUST
        /// and/or SUPP flags and a CRLF; a contact that is both ends with " CUST SUPP".
        /// </summary>
        public IEnumerable<string> GetContacts()
        {
            foreach (var item in this.Api.Contacts.OrderBy("Name").Find())
            {
                // GetValueOrDefault treats a missing IsCustomer or IsSupplier as false, so no flag
                // is printed for it.
                yield return $"{item.Id} : {item.Name} : {item.FirstName} : {item.LastName} : {item.AccountNumber} :{(item.IsCustomer.GetValueOrDefault() ? " CUST" : string.Empty)}{(item.IsSupplier.GetValueOrDefault() ? " SUPP" : string.Empty)}\r\n";
            }
        }

        /// <summary>
        /// Copies each currency from GetCurrencies_Yield, where Name already holds the Xero
        /// description and BaseCurrency is already set.
        /// </summary>
        public List<Currency> GetCurrencies()
        {
            return _QueryHelp.GetManagedListResult<Currency>(() => {
                var ret = new List<Currency>();
                var enumerable = GetCurrencies_Yield();
               
                foreach (var cu in enumerable)
                {
                    ret.Add(new Currency()
                    {
                        Code = cu.Code,
                        CurrencyCode = cu.Code,
                        Name = cu.Name,
                        BaseCurrency = cu.BaseCurrency
                    });
                }

                return ret;               
            });
           

        }

        public IEnumerable<Currency> GetCurrencies_Yield()
        {
            foreach (var cur in Api.Currencies.Find())
            {
                // BaseCurrency is true only when the code equals the default currency's ISO code;
                // the organisation's own base currency is not consulted here.
                yield return new Currency()
                {
                    Code = cur.Code,
                    CurrencyCode = cur.Code,
                    Name = cur.Description,
                    BaseCurrency = cur.Code == TCurrency.DefaultCurrency.ISOCODEA
                };
            }
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - ADDRESSES
        /// <summary>
        /// The lambda gets a page number from the query helper and returns only that page's
        /// contacts. XeroBusinessAddress adds no customer or supplier filter, so every contact with
        /// a PO box address is included.
        /// </summary>
        public List<IBusinessAddress> GetALLAddresses()
        {
            return _QueryHelp.GetManagedListResult<IBusinessAddress>((pageNo) =>
            {
                var ret = new List<IBusinessAddress>();
                foreach (var val in GetContactAddresses_Yield<XeroBusinessAddress>(false, string.Empty, pageNo, false))
                {
                    ret.Add(val);
                }
                return ret;
            });
        }

        public List<ICustomerAddress> GetCustomerAddresses()
        {
            return GetCustomerAddresses(false);
        }

        /// <summary>
        /// Pages through contacts filtered to customers by the XeroCustomerAddress type argument.
        /// </summary>
        public List<ICustomerAddress> GetCustomerAddresses(bool registeredOnly)
        {
            return _QueryHelp.GetManagedListResult<ICustomerAddress>((pageNo) =>
            {
                var ret = new List<ICustomerAddress>();
                foreach (var val in GetContactAddresses_Yield<XeroCustomerAddress>(registeredOnly, string.Empty, pageNo, false))
                {
                    ret.Add(val);
                }
                return ret;
            });
        }

        /// <summary>
        /// The type argument picks the base filter: IsCustomer == true for XeroCustomerAddress,
        /// IsSupplier == true for XeroSupplierAddress, and none for other types. Only one page is
        /// fetched per call, and a contact yields an address only if it has a PO box address.
        /// </summary>
        public IEnumerable<T> GetContactAddresses_Yield<T>(bool registeredOnly, string nastyStringQuery, int pageNo, bool includeArchived) where T : IBusinessAddress, new()
        {
            string queryString = null;

            if (typeof(T) == typeof(XeroCustomerAddress))
                queryString = $"IsCustomer == true";
            else if (typeof(T) == typeof(XeroSupplierAddress))
                queryString = $"IsSupplier == true";
            
            // With a customer filter and an extra query Name == "X", the result is IsCustomer ==
            // true && (Name == "X"). The parentheses keep any || inside the extra query from
            // escaping the &&. With no base filter the extra query is used alone, and with no
            // extra query the base filter is used alone.
            var appendedNastyString = string.IsNullOrWhiteSpace(nastyStringQuery) ? queryString : (queryString != null ? $"{queryString} && ({nastyStringQuery})" : nastyStringQuery);          

            foreach (var contact in Api.Contacts.IncludeArchived(includeArchived).Where(appendedNastyString).Page(pageNo).Find())
            {                
                // Only the PO box address is mapped; a contact without one is skipped entirely,
                // even if it has other addresses.
                var addr = contact.Addresses.Find(a => a.AddressType == AddressType.PoBox);

                if (addr != null)
                {
                    // The lines are shifted down one place: attention-to fills Line1, so the two
                    // address lines become Line2 and Line3, followed by city, region and postal
                    // code.
                    Address physAddress = new Address()
                    {
                        Line1 = addr.AttentionTo,
                        Line2 = addr.AddressLine1,
                        Line3 = addr.AddressLine2,
                        Line4 = addr.City,
                        Line5 = addr.Region,
                        Line6 = addr.PostalCode,
                    };

                    var fax = String.Empty;
                    // Fax and the first telephone come from the first phone of each type. Parts
                    // are joined with single spaces whatever their content, so country 44, area 20
                    // and number 1234 become "44 20 1234".
                    if (contact.Phones.Exists(o => o.PhoneType == PhoneType.Fax))
                    {
                        var p = contact.Phones.Find(o => o.PhoneType == PhoneType.Fax);
                        fax = p.PhoneCountryCode + " " + p.PhoneAreaCode + " " + p.PhoneNumber;
                    }

                    var tel = String.Empty;
                    if (contact.Phones.Exists(o => o.PhoneType == PhoneType.Default))
                    {
                        var p = contact.Phones.Find(o => o.PhoneType == PhoneType.Default);
                        tel = p.PhoneCountryCode + " " + p.PhoneAreaCode + " " + p.PhoneNumber;
                    }

                    var tel2 = String.Empty;
                    // The second Default phone, if any, becomes Telephone2.
                    if (contact.Phones.FindAll(o => o.PhoneType == PhoneType.Default).Count > 1)
                    {
                        var p = contact.Phones.FindAll(o => o.PhoneType == PhoneType.Default)[1];
                        tel2 = p.PhoneCountryCode + " " + p.PhoneAreaCode + " " + p.PhoneNumber;
                    }


                    // TrimEnd removes the trailing space when there is no last name, so Jane with
                    // no surname becomes Jane. Every result is marked as a registered address,
                    // whatever type was matched.
                    var ret = new T()
                    {
                        Guid = contact.Id,
                        Address = physAddress,
                        ContactName = $"{contact.FirstName} {contact.LastName}".TrimEnd(),
                        AddressType = Address.AddressType.RegisteredAddress,
                        Country = addr.Country,
                        CustomerRef = contact.AccountNumber,
                        Description = contact.Name,
                        Fax = fax,
                        Telephone = tel,
                        Telephone2 = tel2,
                        Email = contact.EmailAddress
                    };

                    yield return ret;
                }
                   
            }
        }
                
        /// <summary>
        /// The yield method produces exactly one organisation, so the list is materialised inside
        /// the managed call and its first item is returned.
        /// </summary>
        public XeroOrganisation GetOrganisation()
        {
            return _QueryHelp.GetManagedResult<List<XeroOrganisation>>(() =>
            {
                var enumerable = GetOrganisation_Yield();
                return enumerable.ToList();
            }).FirstOrDefault(); 
       }

        /// <summary>
        /// Reads the organisation once from Api and yields a single flattened copy.
        /// </summary>
        public IEnumerable<XeroOrganisation> GetOrganisation_Yield()
        {
            var xo = this.Api.Organisation;

            // Null address or phone collections become empty lists, and null entries inside them
            // stay null instead of being dropped. Phones are formatted with the country code in
            // brackets, e.g. (44) 20 1234.
            var ret = new XeroOrganisation()
            {
                Name = xo.Name,
                LegalName = xo.LegalName,
                ShortCode = xo.ShortCode,
                PaysTax = xo.PaysTax,
                OrganisationType = xo.OrganisationType.ToString(),
                IsDemoCompany = xo.IsDemoCompany,
                BaseCurrency = xo.BaseCurrency,
                ApiKey = xo.ApiKey,
                CountryCode = xo.CountryCode,
                TaxNumber = xo.TaxNumber,
                FinancialYearEndDay = xo.FinancialYearEndDay,
                FinancialYearEndMonth = xo.FinancialYearEndMonth,
                PeriodLockDate = xo.PeriodLockDate,
                EndOfYearLockDate = xo.EndOfYearLockDate,
                CreatedDateUtc = xo.CreatedDateUtc,
                Timezone = xo.Timezone,
                LineOfBusiness = xo.LineOfBusiness,
                RegistrationNumber = xo.RegistrationNumber,
                Addresses = new List<XeroAddress>((xo.Addresses?? new List<IAddress>()).ConvertAll(a => (a!=null)?new XeroAddress()
                {
                    AddressLine1 = a.AddressLine1,
                    AddressLine2 = a.AddressLine2,
                    AddressLine3 = a.AddressLine3,
                    AddressLine4 = a.AddressLine4,
                    City = a.City,
                    Region = a.Region,
                    Country = a.Country,
                    PostalCode = a.PostalCode,
                    AttentionTo = a.AttentionTo
                } : null)),
                Phones = new List<string>((xo.Phones?? new List<Phone>()).ConvertAll(p => (p!=null)?$"({p.PhoneCountryCode}) {p.PhoneAreaCode} {p.PhoneNumber}":null))
            };

            yield return ret;
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - NOMINALS
        /// <summary>
        /// The lazy sequence is materialised inside the managed call, so enumeration errors happen
        /// within it.
        /// </summary>
        public List<INominalRecord> GetNominalRecords()
        {
            return _QueryHelp.GetManagedListResult<INominalRecord>(() => GetNominalRecords_Yield().ToList());
        }

        public IEnumerable<INominalRecord> GetNominalRecords_Yield()
        {
            var accounts = Api.Accounts.Find();

            foreach (var a in accounts)
            {
                // Only Xero bank accounts map to Bank; every other account type becomes Nominal,
                // and the original type name is kept in NominalType.
                var radType = (a.Type == AccountType.Bank) ? Account.AccountType.Bank : Account.AccountType.Nominal;

                yield return new NominalRecord()
                {
                    AccountRef = a.Code,
                    Name = a.Name,
                    Type = radType,
                    NominalType = a.Type.ToString()
                };
            }
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - STOCK

        /// <summary>
        /// Gets the available stock records
        /// </summary>
        /// <returns>List of data records containing stock data.</returns>
        public List<StockRecord> GetStockRecords()
        {
            return _QueryHelp.GetManagedListResult<StockRecord>(() =>
            {
                var ret = new List<StockRecord>();
                foreach (var val in GetStockRecords_Yield())
                {
                    ret.Add(val);
                }
                return ret;
            });
        }

        /// <summary>
        /// Assumes every item has both sales and purchase details, as both are read without a null
        /// check.
        /// </summary>
        public IEnumerable<StockRecord> GetStockRecords_Yield()
        {            
            foreach (var i in this.Api.Items.Find())
            {
                // Inventory-tracked items report their cost-of-goods-sold account as the purchase
                // nominal, and other items report their plain purchase account. A missing quantity
                // on hand becomes 0.
                yield return new StockRecord()
                {
                    Description = i.Description,
                    ProductCode = i.Code,
                    SalesNominalCode = i.SalesDetails.AccountCode,
                    PurchaseNominalCode = i.IsTrackedAsInventory ? i.PurchaseDetails.COGSAccountCode :  i.PurchaseDetails.AccountCode,
                    TaxCode = i.SalesDetails.TaxType,
                    PurchaseTaxCode = i.PurchaseDetails.TaxType,
                    SalesPrice = Convert.ToDouble(i.SalesDetails.UnitPrice),
                    CostPrice = Convert.ToDouble(i.PurchaseDetails.UnitPrice),
                    QuantityFree = (double)(i.QuantityOnHand ??0.0M)
                };
            }
        }

        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - TRACKING
        public List<IXeroTracking> GetTracking()
        {
            return _QueryHelp.GetManagedListResult<Providers.XeroShared.IXeroTracking>(() =>
            {
                var ret = new List<IXeroTracking>();
                foreach (var val in GetTracking_Yield())
                {
                    ret.Add(val);
                }
                return ret;
            });
        }

        /// <summary>
        /// Statuses are turned into their enum names, and each option is copied into a
        /// XeroTrackingOption in the same order.
        /// </summary>
        public IEnumerable<IXeroTracking> GetTracking_Yield()
        {
            foreach (var t in this.Api.TrackingCategories.Find())
            {                               
                    yield return new XeroTracking()
                    {
                        Id = t.Id,
                        Name = t.Name,
                        Status = t.Status.ToString(),                        
                        Option = t.Option,
                        Options = t.Options.ConvertAll<IXeroTrackingOption>(o => new XeroTrackingOption()
                        {
                            Id = o.Id,
                            Name = o.Name,
                            Status = o.Status.ToString()
                        })
                    };
            }
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - SUPPLIERS

        public List<ISupplierAddress> GetSupplierAddresses()
        {
            return GetSupplierAddresses(false);
        }

        /// <summary>
        /// Same paging as GetCustomerAddresses, with the XeroSupplierAddress type argument
        /// selecting the supplier filter.
        /// </summary>
        public List<ISupplierAddress> GetSupplierAddresses(bool registeredOnly)
        {
            return _QueryHelp.GetManagedListResult<ISupplierAddress>((pageNo) =>
            {
                var ret = new List<ISupplierAddress>();
                foreach (var val in GetContactAddresses_Yield<XeroSupplierAddress>(registeredOnly, string.Empty, pageNo, false))
                {
                    ret.Add(val);
                }
                return ret;
            });
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - TAXCODES

        /// <summary>
        /// Gets a list of all contacts (customers and suppliers) by their AccountNumber / AccountRef (same thing).
        /// Useful for CSV Contact Imports.
        /// </summary>
        /// <param name="includeArchived">Whether to equip the query with ".IncludeArchived()" (as opposed to ".AddParameter("includeArchived", "true")"  )</param>
        /// <returns>Account Refs</returns>
        public List<string> GetContactAccountRefs(bool includeArchived)
        {

            // Each page's references are returned as they are, so contacts without an account
            // number add null or empty entries. The list suits the existingAccountRefs argument of
            // CustomerExists and ContactExists.
            return _QueryHelp.GetManagedListResult<string>((pageNo) =>
            {
                var ret = new List<string>();
                // Account refs come from every contact on the page, with or without an address.
                foreach (var contact in Api.Contacts.IncludeArchived(includeArchived).Page(pageNo).Find())
                {
                    ret.Add(contact.AccountNumber);
                }
                return ret;
            });
        }

        /// <summary>
        /// Returns a list of matching items rather than one value, so an unknown code gives an
        /// empty list.
        /// </summary>
        public List<StockRecord> GetInventoryTaxType(string productCode, bool sales)
        {
            return _QueryHelp.GetManagedListResult<StockRecord>(() => GetInventoryTaxType_Yield(productCode, sales).ToList());
        }

        public bool InventoryStockCodeExists(string stockCode)
        {
            return _XeroHelp.InventoryStockCodeExists(stockCode);
        }

        /// <summary>
        /// The sales flag picks the item's sales tax type; otherwise its purchase tax type is used.
        /// The code is escaped before being quoted into the filter.
        /// </summary>
        public IEnumerable<StockRecord> GetInventoryTaxType_Yield(string productCode, bool sales)
        {
            foreach (var i in this.Api.Items.Where($"Code == \"{EscapeQueryValue(productCode)}\"").Find())
            {

                yield return new StockRecord()
                {
                    ProductCode = i.Code,
                    TaxCode = sales ? i.SalesDetails.TaxType : i.PurchaseDetails.TaxType,
                };
            }
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - STOCK
        public List<StockRecord> GetInventoryNominals(string productCode)
        {
            return _QueryHelp.GetManagedListResult<StockRecord>(() => GetInventoryNominals_Yield(productCode).ToList());
        }

        /// <summary>
        /// Unlike GetStockRecords_Yield, the purchase nominal here is always the plain purchase
        /// account, even for inventory-tracked items.
        /// </summary>
        public IEnumerable<StockRecord> GetInventoryNominals_Yield(string productCode)
        {
            foreach (var i in this.Api.Items.Where($"Code == \"{EscapeQueryValue(productCode)}\"").Find())
            {
                yield return new StockRecord()
                {
                    ProductCode = i.Code,
                    SalesNominalCode = i.SalesDetails.AccountCode,
                    PurchaseNominalCode = i.PurchaseDetails.AccountCode                    
                };
            }
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - TAXCODES
        public List<TaxCode> GetTaxCodes()
        {
            return _QueryHelp.GetManagedListResult<TaxCode>(() => GetTaxCodes_Yield().ToList());
        }

        /// <summary>
        /// Inactive tax rates are dropped, and the display rate is converted to double as the
        /// code's Rate.
        /// </summary>
        public IEnumerable<TaxCode> GetTaxCodes_Yield()
        {
            foreach (var trt in Api.TaxRates.Find())
            {
                if (trt.Status == TaxRateStatus.Active)
                    yield return new TaxCode()
                    {
                        Code = trt.TaxType,
                        Description = trt.Name,
                        Rate = (double)trt.DisplayTaxRate
                    };                
            }              
        }

        public List<TaxCode> GetSalesTaxCodes()
        {
            return _QueryHelp.GetManagedListResult<TaxCode>(() => GetSalesTaxCodes_Yield().ToList());
        }
        /// <summary>
        /// Active rates are kept only when CanApplyToRevenue is set and true; a rate with no value
        /// for it is left out.
        /// </summary>
        public IEnumerable<TaxCode> GetSalesTaxCodes_Yield()
        {
            foreach (var trt in Api.TaxRates.Find())
            {
                if (trt.Status == TaxRateStatus.Active)
                {
                    if (trt.CanApplyToRevenue.HasValue)
                    {
                        if (trt.CanApplyToRevenue.Value)
                        {
                            yield return new TaxCode()
                            {
                                Code = trt.TaxType,
                                Description = trt.Name,
                                Rate = (double)trt.DisplayTaxRate
                            };
                        }
                    }
                }
            }
        }

        public List<TaxCode> GetPurchaseTaxCodes()
        {
            return _QueryHelp.GetManagedListResult<TaxCode>(() => GetPurchaseTaxCodes_Yield().ToList());
        }
        /// <summary>
        /// Mirrors the sales filter using CanApplyToExpenses, so a rate can appear in both lists
        /// when it applies to both.
        /// </summary>
        public IEnumerable<TaxCode> GetPurchaseTaxCodes_Yield()
        {
            foreach (var trt in Api.TaxRates.Find())
            {
                if (trt.Status == TaxRateStatus.Active)
                {
                    if (trt.CanApplyToExpenses.HasValue)
                    {
                        if (trt.CanApplyToExpenses.Value)
                        {
                            yield return new TaxCode()
                            {
                                Code = trt.TaxType,
                                Description = trt.Name,
                                Rate = (double)trt.DisplayTaxRate
                            };
                        }
                    }
                }
            }          
        }
        #endregion
        #region ICustomerAccountsProvider IMPLEMENTATION - EXISTENCE
        /// <summary>
        /// Unlike ContactExists there is no blank check, so an empty reference still queries
        /// accounts for Code == "".
        /// </summary>
        public bool NominalExists(string accountRef)
        {
            return _QueryHelp.GetManagedResult(() =>
                    this.Api.Accounts
                    .Where($"Code == \"{EscapeQueryValue(accountRef)}\"")
                    .Find().Any());                
        }

        /// <summary>
        /// No list is passed, so a non-blank reference is always checked against the service by
        /// AccountNumber, the same test used for customers.
        /// </summary>
        public bool SupplierExists(string accountRef)
        {
            return this.ContactExists(accountRef);            
        }
        #endregion

        #endregion

        #region NOT YET IMPLEMENTED
        public string GetNextInvoiceRef()
        {
            throw new NotImplementedException();
        }

        public string GetNextPORef()
        {
            throw new NotImplementedException();
        }

        public IInvoice CreatePurchaseProductInvoice()
        {
            throw new NotImplementedException();
        }

        public IPurchaseRecord CreatePurchaseRecord()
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

        public ISalesRecord CreateSalesRecord()
        {
            throw new NotImplementedException();
        }

        public IStockRecords CreateStockRecords()
        {
            throw new NotImplementedException();
        }
        #endregion
        #endregion
        #endregion
        /// <summary>
        /// The handler is copied to a local before the null check so the check and the call see the
        /// same delegate.
        /// </summary>
        public void OnPropertyChanged(string propertyName = null)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public event PropertyChangedEventHandler PropertyChanged;
       
    }
}
