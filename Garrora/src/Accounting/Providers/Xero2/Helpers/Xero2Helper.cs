using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Garrora.Accounting.Providers.Xero2.Enums;
using Xero.NetStandard.OAuth2.Api;
using Xero.NetStandard.OAuth2.Client;
using Xero.NetStandard.OAuth2.Garrora;
using Xero.NetStandard.OAuth2.Garrora.GarroraCustomisations;
using Xero.NetStandard.OAuth2.Model.Accounting;
using System.Web;
using Newtonsoft.Json;
using static Garrora.Data.TInvoice;
using System.Security.Cryptography;
using static Garrora.Settings.Accounts;
using Garrora.Accounting.Providers.Xero2.Interfaces;
using Garrora.Accounting.Providers.Xero2.Models;
using Garrora.Accounting.Providers.XeroShared;
using Garrora.Accounting.Helpers;
using Garrora.Accounting.Interfaces;
using Garrora.Containers;
using Garrora.Interfaces;
using Garrora.Data;
using Core.Exceptions;
using XeroSettings = Garrora.Settings.Accounts.Xero;

namespace Garrora.Accounting.Providers.Xero2.Helpers
{
    using Address = global::Xero.NetStandard.OAuth2.Model.Accounting.Address;
    using ValidationError = global::Xero.NetStandard.OAuth2.Model.Accounting.ValidationError;

    public class Xero2Helper
    {
        private readonly IAccountingApi _Api;
        private Xero2AccountsProvider _Xap;

        public Xero2Helper(IAccountingApi api, Xero2AccountsProvider xap)
        {
            _Api = api;
            _Xap = xap;
        }

        /// <summary>
        /// If config setting EnableDeptToTrackingMapping is on, we'll want to set up the InvoiceItem
        /// so we get the relevant tracking and tracking option assigned to it.  
        /// 
        /// Unfortunately, by the time we call this, the item that's been passed in is a GarroraInvoice
        /// or CreditNote, *NOT* an InvoiceItem, so we can't create the InvoiceItem to pass into this and
        /// it's down to Xero2Helper to figure out what tracking option should be used, which it does so
        /// by comparing the properties in the relevant interface (IXeroInvoice for instance) with
        /// what's got cached by this point.  The latter grossness could be stopped by moving some of the
        /// dept resolution logic up out of Xero2Helper into Xero2AccountsProvider, which would then 
        /// make relevant tracking and option available to be stored against the GarroraInvoice/CreditNote
        /// objects into something which could then be passed down to Xero2Helper via PopulateCommonFields.
        /// </summary>
        public static void SetDeptTracking(Xero2AccountsProvider xap, int dept, InvoiceItem item)
        {
            // This has no effect unless the mapping setting is on and a matching tracking category
            // and option are found. Otherwise the item is left unchanged.
            if (XeroSettings.EnableDeptToTrackingMapping)
            {
                // See if we can find the tracking we're looking for in the cache...
                XeroShared.IXeroTracking xeroTracking = TContext.Current.ConnectionSpecificData.AccountsCache.GetTracking(xap).Find(o => o.Id.ToString() == XeroSettings.DeptTrackingId);
                if (xeroTracking != null)
                {
                    // Options are matched on the department number followed by a space. For
                    // example, dept 12 matches "12 Sales" but not "120 Ops".
                    XeroShared.IXeroTrackingOption xeroTrackingOption = xeroTracking.Options.Find(o => o.Name.StartsWith(dept.ToString() + " "));
                    if (xeroTrackingOption != null)
                    {
                        // Found it!  Now can set it in the InvoiceItem so Xero 2 will pick it up later
                        item.TrackingName = xeroTracking.Name;
                        item.TrackingOptionName = xeroTrackingOption.Name;
                    }
                }
            }
        }

        /// <summary>
        /// We need to use our new interface IXeroOrderDoc and a generic type since TInvoice, TPurchaseInvoice, TCredit, TPurchaseCredit
        /// and TPurchaseOrder all have some common properties - like Number, Date, Company stuff etc - so we can at least
        /// reduce the amount of code that needs to get called to populate common stuff all in one place...!
        /// </summary>
        public IOrderDocument PopulateCommonFields<T>(Xero2AccountsProvider xap, IOrderDocument apiOrderDoc, T garroraXeroOrderDoc) where T : IXeroOrderDoc
        {
            if (!string.IsNullOrWhiteSpace(garroraXeroOrderDoc.Number))
            {
                apiOrderDoc.Number = garroraXeroOrderDoc.Number;
            }

            if (garroraXeroOrderDoc.Date > DateTime.MinValue)
            {
                apiOrderDoc.Date = garroraXeroOrderDoc.Date;
            }

            // Locate the right contact by contact id first, if available, otherwise AccountRef and then name, if they're available...
            Contact contact = new Contact();
            // The contact is resolved from the first available value, in this order: contact id,
            // then account ref, then name. If none of them is set, the document gets a Contact
            // with no ContactID.
            if (garroraXeroOrderDoc.ContactId.HasValue && garroraXeroOrderDoc.ContactId.Value != Guid.Empty)
            {
                contact.ContactID = garroraXeroOrderDoc.ContactId.Value;
            }
            else if (!string.IsNullOrEmpty(garroraXeroOrderDoc.AccountRef))
            {
                // We want to look up the proper Xero CompanyAuthCode field from what we've got cached or found via the Xero API...
                if (XeroSettings.ContactCacheMode == XeroSettings.eContactCacheMode.DoNotCache)
                {
                    contact.ContactID = this.GetXeroContactIDFromGarroraCompany(garroraXeroOrderDoc.AccountRef, eCompanySearchMode.AccountNumber);
                }
                else
                {
                    contact.ContactID = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForAccountRef(xap, garroraXeroOrderDoc.AccountRef);
                }
            }
            else if (!string.IsNullOrEmpty(garroraXeroOrderDoc.ContactName))
            {
                // We want to look up the proper Xero CompanyAuthCode field from what we've got cached or found via the Xero API...
                if (XeroSettings.ContactCacheMode == XeroSettings.eContactCacheMode.DoNotCache)
                {
                    contact.ContactID = this.GetXeroContactIDFromGarroraCompany(garroraXeroOrderDoc.ContactName, eCompanySearchMode.ContactName);
                }
                else
                {
                    contact.ContactID = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForContactName(xap, garroraXeroOrderDoc.ContactName);
                }
            }

            apiOrderDoc.Contact = contact;

            // An unknown currency string throws an exception rather than leaving the currency
            // unset.
            if (!string.IsNullOrEmpty(garroraXeroOrderDoc.ForeignCurrencyCode))
            {
                apiOrderDoc.CurrencyCode = _GetCurrencyCodeFromString(garroraXeroOrderDoc.ForeignCurrencyCode);
            }

            if (garroraXeroOrderDoc.ForeignRate != null)
            {
                // A rate is sent only together with a currency code. If the code is empty, any
                // existing rate is cleared to null.
                apiOrderDoc.CurrencyRate = (string.IsNullOrEmpty(garroraXeroOrderDoc.ForeignCurrencyCode) ? (decimal?)null : (decimal)garroraXeroOrderDoc.ForeignRate.Value);
            }

            // But now the items need converting across manually...
            apiOrderDoc.LineItems = new List<LineItem>();

            foreach (InvoiceItem item in garroraXeroOrderDoc.Items)
            {
                LineItem li = new LineItem
                {
                    ItemCode = item.StockCode,
                    Description = item.Description,
                    AccountCode = item.NominalCode,
                    TaxType = item.TaxCode,
                    Quantity = (decimal)item.OrderQuantity,
                    UnitAmount = (decimal)item.UnitPrice,
                    LineAmount = (decimal)item.NetAmount,
                    TaxAmount = (decimal)item.TaxAmount,
                    DiscountRate = (item.DiscountRate > 0.0 ? (decimal?)item.DiscountRate : null)
                };

                // Tracking is attached only when both the tracking name and the option name are
                // present, as set by SetDeptTracking.
                if (item.TrackingName != null && item.TrackingOptionName != null)
                {
                    li.Tracking = new List<LineItemTracking>();
                    li.Tracking.Add(new LineItemTracking()
                    {
                        Name = item.TrackingName,
                        Option = item.TrackingOptionName
                    });
                }

                apiOrderDoc.LineItems.Add(li);
            }

            return apiOrderDoc;
        }

        private CurrencyCode _GetCurrencyCodeFromString(string currencyCode)
        {
            CurrencyCode result;
            // Enum.TryParse is case-sensitive here. It also accepts numeric strings, which parse
            // to whatever enum value they happen to map to.
            bool success = Enum.TryParse(currencyCode, out result);
            if (success)
            {
                return result;
            }
            else
            {
                throw new Exception("Couldn't find matching CurrencyCode for string '" + currencyCode + "'.");
            }
        }

        public Contact GetXeroContactFromGarroraCompany(Garrora.Data.TCompany garroraCompany, ContactLookupMode lookupMode, bool allowUpdateExisting)
        {
            Contact result = new Contact();

            // When nothing is found this returns Guid.Empty, not null. That is why the check below
            // compares against Guid.Empty.
            Guid? contactId = (lookupMode == ContactLookupMode.ByAccountRef) ? _SearchContactId("AccountNumber", garroraCompany.CustomerAccountCode) : _SearchContactId("Name", garroraCompany.DisplayName);

            // If an existing contact is found and updates are not allowed, this returns null so
            // that the caller does not touch the record. If the contact is not found, a new
            // contact without an id is built.
            if (contactId != Guid.Empty)
            {
                if (allowUpdateExisting)
                {
                    result.ContactID = contactId;
                }
                else
                {
                    return null;
                }
            }

            result.AccountNumber = garroraCompany.CustomerAccountCode;
            result.ContactStatus = Contact.ContactStatusEnum.ACTIVE;

            result.Name = garroraCompany.DisplayName;

            // ContactPersons always starts out empty. The invoice contact, if there is one, takes
            // priority over the main contact for the name and email.
            result.ContactPersons = new List<ContactPerson>();
            if (garroraCompany.InvoiceContact != null)
            {
                result.FirstName = garroraCompany.InvoiceContact.FirstName;
                result.LastName = garroraCompany.InvoiceContact.Surname;
                result.EmailAddress = garroraCompany.InvoiceContact.EmailAddress;
            }
            else if (garroraCompany.Contact != null)
            {
                result.FirstName = garroraCompany.Contact.FirstName;
                result.LastName = garroraCompany.Contact.Surname;
                result.EmailAddress = garroraCompany.Contact.EmailAddress;
            }

            result.Addresses = new List<Address>();

            result.Phones = new List<Phone>();

            if (garroraCompany.MainAddress != null)
            {
                Address address = _GetXeroAddressFromGarroraAddress(garroraCompany.MainAddress);
                address.AddressType = Address.AddressTypeEnum.STREET;
                result.Addresses.Add(address);

                Phone phone = new Phone();
                // This phone entry is added even when Telephone is empty.
                phone.PhoneType = Phone.PhoneTypeEnum.DEFAULT; // If you don't specify one Xero will explode next time you call .UpdateContacts()...!
                phone.PhoneNumber = garroraCompany.MainAddress.Telephone;
                result.Phones.Add(phone);
            }

            if (garroraCompany.InvoiceAddress != null)
            {
                Address address = _GetXeroAddressFromGarroraAddress(garroraCompany.InvoiceAddress);
                // The invoice address is sent as the POBOX address type, and the main address as
                // STREET.
                address.AddressType = Address.AddressTypeEnum.POBOX;
                result.Addresses.Add(address);
            }

            return result;
        }

        private Address _GetXeroAddressFromGarroraAddress(TAddress garroraAddress)
        {
            Address result = new Address();

            result.AddressLine1 = garroraAddress.Line1;
            result.AddressLine2 = garroraAddress.Line2;
            result.AddressLine3 = garroraAddress.Line3;

            result.City = garroraAddress.Town;

            result.Region = garroraAddress.County;

            result.PostalCode = garroraAddress.Postcode;
            // A missing country becomes an empty string rather than null.
            result.Country = (garroraAddress.Country == null) ? "" : garroraAddress.Country.Description;

            return result;
        }

        internal Item GetXeroItemFromGarroraProduct(TProduct garroraProduct)
        {
            Item result = new Item();

            Guid? itemId = _SearchInventoryItemId("Code", garroraProduct.ProductCode);

            // A known code sets ItemID so the existing item is targeted. An unknown code leaves
            // ItemID unset.
            if (itemId != Guid.Empty)
            {
                result.ItemID = itemId;
            }

            result.Code = garroraProduct.ProductCode;
            result.Description = garroraProduct.Description;

            return result;
        }

        public bool InventoryStockCodeExists(string stockCode)
        {
            Guid? itemId = _SearchInventoryItemId("Code", stockCode);

            // A null id counts as existing. Only Guid.Empty, meaning no match, returns false.
            return (itemId.HasValue) ? itemId != Guid.Empty : true;
        }

        internal Guid? GetXeroContactIDFromGarroraCompany(string search, eCompanySearchMode searchMode)
        {
            return (searchMode == eCompanySearchMode.AccountNumber) ? _SearchContactId("AccountNumber", search) : _SearchContactId("Name", search);
        }

        public struct QueryContainer
        {
            public QueryContainer(string where, string searchText) : this()
            {
                Where = where;
                SearchText = searchText;
            }
            public string Where { get; private set; }
            public string SearchText { get; private set; }
        }

        public enum eCompanySearchMode
        {
            ContactName = 0,
            AccountNumber = 1,
        }

        private Guid? _SearchContactId(string propertyName, string search)
        {
            // The search text is inserted between quotes in the where clause without any escaping,
            // so a value that contains a quote changes the filter.
            return _FindEntityId<Contacts, Contact>(
                (at, tid, sb) => _Api.GetContactsAsync(at, tid, null, sb.Where + "=\"" + sb.SearchText+"\""),
                c => c._Contacts,
                c => c.ContactID,
                propertyName,
                search);
        }

        private Guid? _SearchInventoryItemId(string propertyName, string search)
        {
            return _FindEntityId<Items, Item>(
                (at, tid, sb) => _Api.GetItemsAsync(at, tid, null, sb.Where + "=\"" + sb.SearchText + "\""),
                c => c._Items,
                c => c.ItemID,
                propertyName,
                search);
        }

        private Guid? _FindEntityId<T, U>(Func<string, string, QueryContainer, Task<T>> thingFunc, Func<T, List<U>> listFunc, Func<U, Guid?> guidFunc, string propertyName, string search)
        {
            T collection = ReSync<T>(
                (at, tid) => thingFunc.Invoke(at, tid, new QueryContainer(propertyName, search))
                );
            List<U> results = listFunc.Invoke(collection);

            // Exactly one match returns its id, and no match returns Guid.Empty. Two or more
            // matches throw an exception rather than picking one.
            if (results.Count() == 1)
            {
                return guidFunc.Invoke(results.First());
            }
            else if (results.Count() > 1)
            {
                throw new Exception("More than one matching record for query: " + typeof(T).ToString() + ", " + propertyName + "=\"" + search + "\""); ;
            }
            else
            {
                return Guid.Empty;
            }
        }

        #region multiple post

        /// <summary>
        /// The value in doing multiple post is to prevent multiple calls to Xero when posting one at a time.
        /// Instead we call it for a bunch of objects in one hit (assuming we don't get any exceptions along the way).
        /// </summary>
        public void PostMultipleAccountingItems(Xero2AccountsProvider xap, List<Containers.PostFeedbackContainer> items)
        {
            Tuple<List<PostedAccountsItemContainer>, List<PostedAccountsItemContainer>, List<PostFeedbackContainer>>  preparedContainers = new Tuple<List<PostedAccountsItemContainer>, List<PostedAccountsItemContainer>, List<PostFeedbackContainer>>(new List<PostedAccountsItemContainer>(), new List<PostedAccountsItemContainer>(), new List<PostFeedbackContainer>());
            // The three lists hold, in order: items ready to post, items waiting on a delayed
            // contact check, and items that have already failed with feedback.
            preparedContainers = _PrepareMultipleForPostToAccounts(xap, items);

            Tuple<List<PostedAccountsItemContainer>, List<PostedAccountsItemContainer>, List<PostFeedbackContainer>> planAContainers = preparedContainers;
            List<PostedAccountsItemContainer> planBContainers = preparedContainers.Item2;
            List<PostFeedbackContainer> otherStuff = preparedContainers.Item3;

            if (planBContainers.Count > 0)
            {
                // We've stashed some for "plan B" processing, where we need a new Api connection to see if any
                // new contacts (or tracking items) might have been created to allow us to make our integrity
                // checks succeed which we postponed at an earlier stage....
                TContext.Current.ConnectionSpecificData.AccountsCache.InvalidateContactCache();

                foreach (PostedAccountsItemContainer item in planBContainers)
                {
                    string companyToFind = (((IHasCompany)(item.PostFeedbackContainer.BaseObject)).Company).DisplayName;
                    string accountNumberToFind = (((IHasCompany)(item.PostFeedbackContainer.BaseObject)).Company).CustomerAccountCode;

                    // The contact is matched on the same field that the setting picks, either the
                    // account number or the display name.
                    bool found = (XeroSettings.MatchContactByAccountNumber && TContext.Current.ConnectionSpecificData.AccountsCache.ContactExists(xap, accountNumberToFind)) || (!XeroSettings.MatchContactByAccountNumber && TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(xap, companyToFind));
                        
                    if (found)
                    {
                        planAContainers.Item1.Add(item);
                    }
                    else
                    {
                        // We've postponed the account number check since we've identified that the contact doesn't already exist.
                        // However, we've tried to create them in Xero and our new cache fetch still doesn't have it in it so
                        // something must have gone wrong...
                        item.PostFeedbackContainer.Success = false;
                        item.IAccountingObject.Cancel();
                        string additionalText = companyToFind;
                        if (XeroSettings.MatchContactByAccountNumber)
                        {
                            additionalText += " (" + accountNumberToFind + ")";
                        }
                        item.PostFeedbackContainer.Comment = "Contact '" + additionalText + "' appeared to have been created successfully in Xero, but cannot be found!";
                        preparedContainers.Item3.Add(item.PostFeedbackContainer);
                    }
                }
            }

            // Plan A items go first, then any plan B items whose contact turned up after the
            // contact cache was invalidated. Both go out in a single batch call.
            List<Tuple<XeroPostFeedback, PostedAccountsItemContainer>> postResults = _PostMultipleAccountItems(xap, _Api, planAContainers.Item1);

            var helpers = new AccountingObjectHelpers();
            
            // Post-processing gets every result, whether it is Success, ValidationErrors or
            // Exception. The final argument tells it whether this item counts as a success.
            foreach (Tuple<XeroPostFeedback, PostedAccountsItemContainer> postResult in postResults)
            {
                PostedAccountsItemContainer container = postResult.Item2;
                helpers.DoInvoicePostPostProcessing(container.IAccountingObject, container.IStringNumbered, container.PostFeedbackContainer, new List<String>(), null, postResult.Item1, null, (postResult.Item1.PostStatus == XeroPostFeedback.eXeroPostStatus.Success));
            }
        }

        internal T _GetCreatedDocuments<T>(Func<string, string, T, Task<T>> thingFunc, T documents)
        {
            return ReSync<T>((at, tid) => thingFunc.Invoke(at, tid, documents));
        }

        /// <summary>
        /// If we're posting lots of customer credits or invoices all in one go, it makes sense to batch them up rather
        /// than just sending them off to the Api one at a time, so we pass on a container of all the full orders and credits
        /// to post and their accompanying Garrora counterparts so we can do any post-processing on the database for example.
        /// </summary>
        private List<Tuple<XeroPostFeedback, PostedAccountsItemContainer>> _PostMultipleAccountItems(Xero2AccountsProvider xap, IAccountingApi api, List<PostedAccountsItemContainer> postedInvoiceContainers)
        {
            // To return
            List<Tuple<XeroPostFeedback, PostedAccountsItemContainer>> postResults = new List<Tuple<XeroPostFeedback, PostedAccountsItemContainer>>();
            
            // An empty list makes no call to the service and returns an empty list. That is why
            // the code can read index 0 below without a guard.
            if (postedInvoiceContainers.Count > 0)
            {
                // Hang on...!  How do we know what Xero status to use here, when they're all in one list together?

                // .... Easy, they're all the same Type by design:-

                XeroInvoiceStatus lookupXeroStatus;
                // Only the first object's type sets both the status and the endpoint for the whole
                // batch. Every later item is cast to the same wrapper type, so a mixed list would
                // throw an invalid cast inside the try and mark every item as an exception.
                IAccountingObject accountingObject = postedInvoiceContainers[0].IAccountingObject;
                if (accountingObject is TInvoice)
                {
                    lookupXeroStatus = XeroSettings.SIStatus;
                }
                else if (accountingObject is TPurchaseInvoice)
                {
                    lookupXeroStatus = XeroSettings.PIStatus;
                }
                else if (accountingObject is TPurchaseCredit)
                {
                    lookupXeroStatus = XeroSettings.PIStatus;
                }
                else if (accountingObject is TCredit)
                {
                    lookupXeroStatus = XeroSettings.SCStatus;
                }
                else
                {
                    lookupXeroStatus = XeroInvoiceStatus.Draft;
                }

                List<object> done = null;   // List of Invoice, CreditNote, PurchaseOrder, Payment, Contact, Account, etc.

                Exception caughtException = null;

                try
                {   // Somewhat ugly, but without moving past C#5 we have no use for anonymous objects to convert the returned lists into something
                    // which can be returned nicely and which can then be passed down into the end of this function to sort the returned results
                    // out one by one.  We'll have one loop per type to get the job done rather than a loop with awkward switching within it.
                    if (accountingObject is TInvoice || accountingObject is TPurchaseInvoice)
                    {
                        List<GarroraInvoice> garroraInvoices = postedInvoiceContainers.ConvertAll(t => ((XeroInvoice)t.IStringNumbered).GetAsPopulatedApiInvoice(xap, lookupXeroStatus));

                        Invoices invoices = new Invoices() { _Invoices = garroraInvoices.ConvertAll(o => o as Invoice) };

                        done = xap.ManagedGetCreatedDocuments<Invoices>((at, tid, inv) => _Api.CreateInvoicesAsync(at, tid, inv, false), invoices)._Invoices.ConvertAll(o => o as Object);
                    }
                    else if (accountingObject is TCredit || accountingObject is TPurchaseCredit)
                    {
                        List<GarroraCreditNote> garroraCredits = postedInvoiceContainers.ConvertAll(t => ((XeroCreditNote)t.IStringNumbered).GetAsPopulatedApiCreditNote(xap, lookupXeroStatus));

                        CreditNotes credits = new CreditNotes() { _CreditNotes = garroraCredits.ConvertAll(o => o as CreditNote) };

                        done = xap.ManagedGetCreatedDocuments<CreditNotes>((at, tid, cred) => _Api.CreateCreditNotesAsync(at, tid, cred, false), credits)._CreditNotes.ConvertAll(o => o as Object);
                    }
                    else if (accountingObject is TPurchaseOrder)
                    {
                        List<PurchaseOrder> garroraPOs = postedInvoiceContainers.ConvertAll(t => ((XeroPurchaseOrder)t.IStringNumbered).GetAsPopulatedApiPurchaseOrder(xap, Garrora.Settings.Accounts.Xero.POStatus));

                        PurchaseOrders pos = new PurchaseOrders() { _PurchaseOrders = garroraPOs };

                        done = xap.ManagedGetCreatedDocuments<PurchaseOrders>((at, tid, po) => _Api.CreatePurchaseOrdersAsync(at, tid, po, false), pos)._PurchaseOrders.ConvertAll(o => o as Object);
                    }
                }
                catch (Exception e)
                {
                    caughtException = e;
                }

                // A single failure anywhere in the batch, whether while building documents or
                // during the call, gives every item in the batch the same exception feedback. None
                // of them is reported as posted.
                if (caughtException != null)
                {
                    // We've got an exception from somewhere along the line which is usually down either to something
                    // unexpected in the call we made, or quite likely something we traced in advance which we ended up
                    // leaving alone!
                    foreach (PostedAccountsItemContainer item in postedInvoiceContainers)
                    {
                        string errorString = caughtException.Message;

                        if (caughtException.InnerException != null)
                        {
                            // e.g. "There has been a violation of the integrity rules protecting the accuracy of the Sage 200 Database (AccountCode doesn't exist)"
                            // which is the unhandled problem that comes back for a contact problem (contact doesn't exist or has been inactivated) ...
                            errorString += " (" + caughtException.InnerException.Message + ")";
                        }

                        // Xero errors can be URL-encoded when they come back...
                        errorString = HttpUtility.UrlDecode(errorString);

                        postResults.Add(new Tuple<XeroPostFeedback, PostedAccountsItemContainer>(new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, errorString), item));
                    }
                }
                else
                {
                    // Non-exception results, only questions about success and / or validation errors from Xero.
                    for (int index = 0; index < done.Count; index++)
                    {
                        // We need to go through each item we've got back from Xero and sort out the posting feedback distinctly.
                        // We also need to know which object each one was meant to be for, if the transaction encountered validation errors...
                        Object aIcremental = done[index];

                        PostedAccountsItemContainer container = new PostedAccountsItemContainer();
                        bool hasErrors = false;
                        List<ValidationError> validationErrors = new List<ValidationError>();

                        // If more results come back than were sent, the extra results get an empty
                        // container. They are still reported as a success, because hasErrors stays
                        // false.
                        if (postedInvoiceContainers.Count > index)
                        {
                            container = postedInvoiceContainers[index];
                            IStringNumbered stringNumberedItem = container.IStringNumbered;

                            if (stringNumberedItem != null)
                            {
                                if (aIcremental is Invoice)
                                {
                                    // The document number assigned by the service is written back
                                    // onto the local object before post-processing runs.
                                    stringNumberedItem.Number = (aIcremental as Invoice).InvoiceNumber;

                                    hasErrors = (aIcremental as Invoice).HasErrors.GetValueOrDefault();
                                    if ((aIcremental as Invoice).ValidationErrors != null)
                                    {
                                        validationErrors = (aIcremental as Invoice).ValidationErrors;
                                    }
                                }
                                else if (aIcremental is CreditNote)
                                {
                                    stringNumberedItem.Number = (aIcremental as CreditNote).CreditNoteNumber;

                                    hasErrors = (aIcremental as CreditNote).HasErrors.GetValueOrDefault();
                                    if ((aIcremental as CreditNote).ValidationErrors != null)
                                    {
                                        validationErrors = (aIcremental as CreditNote).ValidationErrors;
                                    }
                                }
                                else if (aIcremental is PurchaseOrder)
                                {
                                    stringNumberedItem.Number = (aIcremental as PurchaseOrder).PurchaseOrderNumber;

                                    // PurchaseOrder has no indication for HasErrors, so just infer that if any ValidationErrors
                                    // are listed on the returned object...
                                    hasErrors = ((aIcremental as PurchaseOrder).ValidationErrors != null && (aIcremental as PurchaseOrder).ValidationErrors.Count > 0);
                                    if ((aIcremental as PurchaseOrder).ValidationErrors != null)
                                    {
                                        validationErrors = (aIcremental as PurchaseOrder).ValidationErrors;
                                    }
                                }
                            }
                        }

                        if (!hasErrors)
                        {
                            postResults.Add(new Tuple<XeroPostFeedback, PostedAccountsItemContainer>(new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success), container));
                        }
                        else
                        {
                            postResults.Add(new Tuple<XeroPostFeedback, PostedAccountsItemContainer>(new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.ValidationErrors, String.Empty, validationErrors), container));
                        }
                    }
                }
            }
            return postResults;
        }

        private Tuple<List<PostedAccountsItemContainer>, List<PostedAccountsItemContainer>, List<PostFeedbackContainer>> _PrepareMultipleForPostToAccounts(Xero2AccountsProvider ap, List<Containers.PostFeedbackContainer> _items)
        {
            AccountingObjectHelpers accountingObjectHelpers = new AccountingObjectHelpers();

            List<PostedAccountsItemContainer> primaryContainers = new List<PostedAccountsItemContainer>();
            List<PostedAccountsItemContainer> secondaryContainers = new List<PostedAccountsItemContainer>();
            List<PostFeedbackContainer> postFeedbackContainers = new List<PostFeedbackContainer>();

            foreach (PostFeedbackContainer postFeedbackItem in _items)
            {
                // Every item starts out as failed. Only a later successful post changes this.
                postFeedbackItem.Success = false;
                if (postFeedbackItem.BaseObject is IAccountingObject)
                {
                    IAccountingObject accountingObject = (IAccountingObject)postFeedbackItem.BaseObject;
                    bool locked = false;

                    try
                    {
                        // The object is reloaded first so that the posted flag and the lock are
                        // read from current data and not from a stale copy. A record deleted in
                        // the meantime throws RecordNotFoundException, which is reported below.
                        accountingObject.Reload();

                        if (!accountingObject.PostedAccounts)
                        {
                            // If the lock cannot be taken, the item is skipped and the current
                            // lock holder is named in the feedback.
                            locked = accountingObject.Lock(false);
                            if (locked)
                            {
                                accountingObject.SetSomethingChanged();

                                AccountingCheckInfo info;
                                IStringNumbered stringNumberedAccountingObject;
                                if (postFeedbackItem.BaseObject is IAccountingPoObject)
                                {
                                    IAccountingPoObject accountingPoObject = (IAccountingPoObject)accountingObject;
                                    IPurchaseOrder apo = accountingPoObject.AsAccountingPO(ap);
                                    stringNumberedAccountingObject = apo;
                                    info = accountingPoObject.CheckForAccounts(ap, apo, null);
                                }
                                else
                                {
                                    IAccountingInvoiceObject accountingInvoiceObject = (IAccountingInvoiceObject)accountingObject;
                                    IInvoice ainvObject = accountingInvoiceObject.AsAccountingInvoice(ap);
                                    stringNumberedAccountingObject = ainvObject;
                                    info = accountingInvoiceObject.CheckForAccounts(ap, ainvObject, null);
                                }

                                if (info.OK)
                                {
                                    // When the check passes with this code, the contact is not
                                    // known yet. The item is held back so that
                                    // PostMultipleAccountingItems can look for it again once the
                                    // contact cache has been refreshed.
                                    if (info.ErrorCode == AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck)
                                    {
                                        secondaryContainers.Add(new PostedAccountsItemContainer(accountingObject, stringNumberedAccountingObject, postFeedbackItem));
                                    }
                                    else
                                    {
                                        primaryContainers.Add(new PostedAccountsItemContainer(accountingObject, stringNumberedAccountingObject, postFeedbackItem));
                                    }
                                }
                                else
                                {
                                    // The lock taken above is released through Cancel, because
                                    // this item will not be posted.
                                    accountingObject.Cancel();
                                    postFeedbackItem.Comment = info.ErrorText;
                                    postFeedbackContainers.Add(postFeedbackItem);
                                }
                            }
                            else
                            {
                                postFeedbackItem.Comment = "Locked by " + (new TUser(postFeedbackItem.BaseObject.LockedBy, TBase.eReadOptions.Any_USE_WITH_CARE)).DisplayName;
                                postFeedbackContainers.Add(postFeedbackItem);
                            }
                        }
                        else
                        {
                            postFeedbackItem.Comment = string.Format("Already posted.  Either enable re-posts in settings, or unpost the {0}", accountingObjectHelpers.GetAccountingObjectDescription(accountingObject, true, false));
                            postFeedbackContainers.Add(postFeedbackItem);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                        postFeedbackItem.Comment = string.Format("Not found.  {0} appears to have been deleted", accountingObjectHelpers.GetAccountingObjectDescription(accountingObject, false, false));
                        postFeedbackContainers.Add(postFeedbackItem);
                    }
                    catch (AccountingProviderException ape)
                    {
                        if (locked)
                        {
                            accountingObject.Cancel();
                        }
                        postFeedbackItem.Comment = ape.Message;
                        postFeedbackContainers.Add(postFeedbackItem);
                    }
                }
            }
            return new Tuple<List<PostedAccountsItemContainer>, List<PostedAccountsItemContainer>, List<PostFeedbackContainer>>(primaryContainers, secondaryContainers, postFeedbackContainers);
        }
        #endregion multiple

        private ContactPerson _GetXeroContactPersonFromGarroraContact(TContact garroraContact)
        {
            return new ContactPerson
            {
                FirstName = garroraContact.FirstName,
                LastName = garroraContact.Surname,
                EmailAddress = garroraContact.EmailAddress
            };
        }

        public T ReSync<T>(Func<string /* At */, string /* Tid */, Task<T>> asyncFunc, bool isRefreshTokenRetry = false)
        {
            T result = default(T);

            try
            {
                // Task.Run keeps the awaited call off the caller's synchronization context, so
                // blocking on GetResult here does not deadlock. The token and tenant are read
                // again on every call, so a retry picks up a refreshed token.
                result = Task.Run(() => asyncFunc.Invoke(_Xap.AccessToken, _Xap.TenantID)).GetAwaiter().GetResult();
            }
            catch (ApiException e)
            {
                // Only a 401 triggers a token refresh. Every other API error is rethrown
                // unchanged.
                if (e.ErrorCode==401)
                {
                    // We've got an expired token exception, so try a refresh...?
                    if (!isRefreshTokenRetry)
                    {
                        // The refresh updates _Xap.AccessToken, which the recursive call then
                        // reads. isRefreshTokenRetry limits this to one refresh per call, so a
                        // second 401 is rethrown instead of looping forever.
                        Task.Run(() => RefreshAccessTokenAsync()).GetAwaiter().GetResult();

                        // Retry only once...
                        return ReSync(asyncFunc, isRefreshTokenRetry: true);
                    }
                    else
                    {
                        // We've done the refreshtoken retry once and still got another token exception..!
                        throw e;
                    }
                }
                else
                {
                    throw e;
                }
            }

            return result;
        }

        /// <summary>
        /// One shared HttpClient serves all instances, so that each token call does not open a new
        /// connection.
        /// </summary>
        private static readonly HttpClient _httpClient = new HttpClient();

        public async Task RevokeAccessTokenASync(string connectionId, string accesstoken)
        {
            var request = new HttpRequestMessage(HttpMethod.Delete, "https://api.xero.com/connections/" + connectionId);
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", accesstoken);
            var httpResult = await _httpClient.SendAsync(request);
            if (!httpResult.IsSuccessStatusCode)
            {
                throw new Exception(httpResult.StatusCode.ToString());
            }
        }

        public async Task RefreshAccessTokenAsync()
        {
            // The client credentials are sent as HTTP Basic auth, built as base64 of
            // "clientId:clientSecret".
            var c = System.Text.Encoding.ASCII.GetBytes(_Xap.ClientId + ":" + _Xap.ClientSecret);
            var base64 = Convert.ToBase64String(c);

            var formContent = new FormUrlEncodedContent(
                new[] {
                    new KeyValuePair<string, string>("grant_type", "refresh_token"),
                    new KeyValuePair<string, string>("refresh_token",_Xap.RefreshToken ) });

            var request = new HttpRequestMessage(HttpMethod.Post, "https://identity.xero.com/connect/token");
            request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", base64);
            request.Content = formContent;

            var httpResult = await _httpClient.SendAsync(request);
            if (!httpResult.IsSuccessStatusCode)
            {
                throw new Exception("Refresh token call failed, http result code: " + httpResult.StatusCode.ToString());
            }

            Dictionary<string, object> data = null;
            try
            {
                data = JsonConvert.DeserializeObject<Dictionary<string, object>>(await httpResult.Content.ReadAsStringAsync());
            }
            catch (Exception e)
            {
                throw new Exception("Refresh token http result is OK (" + httpResult.StatusCode.ToString() + "), but failed to deserialise the reply.  " + e.Message);
            }

            // All three fields must be present. Otherwise nothing is updated and the existing
            // tokens are kept. The new refresh token replaces the old one, so it has to be stored
            // every time.
            if (data != null && data.ContainsKey("expires_in") && data.ContainsKey("access_token") && data.ContainsKey("refresh_token"))
            {
                int expiresInSeconds = Convert.ToInt32(data["expires_in"].ToString());
                // The expiry is absolute UTC time. For example, expires_in 1800 returned at 10:00
                // UTC gives 10:30 UTC.
                DateTime expiryTime = (DateTime.UtcNow).AddSeconds(expiresInSeconds);

                // Global settings are written only when the provider asks for it. The instance
                // fields below are always updated.
                if (_Xap.WriteRefreshTokenToSettings)
                {
                    // Global app settings
                    XeroSettings.AccessToken = data["access_token"] as string;
                    XeroSettings.RefreshToken = data["refresh_token"] as string;
                    XeroSettings.TokenExpiresAtUtc = expiryTime;
                }

                // Instance-specific variables
                _Xap.TokenWasRefreshed = true;
                _Xap.AccessToken = data["access_token"] as string;
                _Xap.RefreshToken = data["refresh_token"] as string;
                _Xap.AccessTokenExpires = expiryTime;
            }
            else
            {
                throw new Exception("Refresh token - http result is missing token data");
            }
        }
    }
}
