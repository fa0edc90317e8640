/*
 * Maps Garrora companies, products and order documents onto Xero API models, and posts batches of
 * Garrora accounting objects to Xero. A batch post starts in PostMultipleAccountingItems.
 * _PrepareMultipleForPostToAccounts reloads, locks and checks each object, and sorts it into
 * confirmed, delayed-contact or cancelled lists. Delayed items are rechecked against a freshly
 * invalidated contact cache, and the confirmed list goes to Xero in one create call through
 * _PostMultipleAccountItems. Each result is then passed to post-processing. Lookups by account
 * number, name or product code go through _GetXeroGuid, and every instance method shares the
 * IXeroCoreApi given to the constructor.
 */
using Garrora.Accounting.Providers.Xero.Models;
using Garrora.Containers;
using Garrora.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Xero.Api.Common;
using Xero.Api.Core;
using IInternationalCore = Xero.Api.Core.IXeroCoreApi;
using modelTypes = Xero.Api.Core.Model;

namespace Garrora.Accounting.Providers.Xero.Helpers
{
    using Garrora.Accounting.Helpers;
    using Garrora.Accounting.Interfaces;
    using Garrora.Interfaces;
    using Garrora.Accounting.Providers.Xero;
    using Garrora.Accounting.Providers.Xero.Enums;
    using Garrora.Accounting.Providers.Xero.Extensions;
    using Garrora.Accounting.Providers.Xero.Interfaces;
    using Garrora.Accounting.Providers.Xero.Models;
    using Garrora.Accounting.Providers.XeroShared;
    using Garrora.Containers;
    using Garrora.Data;
    using static Garrora.Settings.Accounts;
    using global::Core.Exceptions;
    using System.Web;
    using global::Xero.Api.Core.Model;
    using global::Xero.Api.Core.Model.Status;
    using global::Xero.Api.Core.Model.Types;
    using global::Xero.Api.Infrastructure;
    using global::Xero.Api.Infrastructure.Interfaces;
    using Address = global::Xero.Api.Core.Model.Address;
    using Contact = global::Xero.Api.Core.Model.Contact;
    using ContactPerson = global::Xero.Api.Core.Model.ContactPerson;
    using Item = global::Xero.Api.Core.Model.Item;
    using Phone = global::Xero.Api.Core.Model.Phone;

    /// <summary>
    /// Wraps one Xero core API client. Every instance method that queries or creates Xero records
    /// goes through that client, so the helper must be built with a connected API. The static
    /// SetDeptTracking needs no instance.
    /// </summary>
    public class XeroHelper
    {

        /// <summary>
        /// Assigned only by the constructor. All contact and item lookups query it, and it is the
        /// client that PostMultipleAccountingItems posts through.
        /// </summary>
        IXeroCoreApi _Api = null;

        public XeroHelper(IXeroCoreApi api)
        {
            _Api = api;
        }


        /// <summary>
        /// This method checks the global settings before setting the Dept tracking
        /// </summary>
        public static void SetDeptTracking(IAccountsProvider provider, int dept, InvoiceItem item)
        {
            // When the department mapping setting is off, the item is left untouched. It is also
            // left untouched when no matching category or option is found, so callers can call
            // this unconditionally.
            if (Garrora.Settings.Accounts.Xero.EnableDeptToTrackingMapping == true)
            {
                // The category Id is compared as Guid.ToString() text, so the DeptTrackingId
                // setting must hold the Guid in that lowercase, hyphenated form.
                var trackingcategory = TContext.Current.ConnectionSpecificData.AccountsCache.GetTracking(provider as IXeroAccountsProvider)
                    .Find(o => o.Id.ToString() == Garrora.Settings.Accounts.Xero.DeptTrackingId);

                if (trackingcategory != null)
                {
                    // The trailing space stops prefix collisions. For dept 12, "12 Sales" matches
                    // but "120 Admin" does not. The first matching option wins.
                    var trackingoption = trackingcategory.Options.Find(o => o.Name.StartsWith(dept + " "));

                    if (trackingoption != null)
                    {
                        // Both names are set together, which PopulateCommonFields relies on when
                        // it adds tracking only if both are non-null.
                        item.TrackingName = trackingcategory.Name;
                        item.TrackingOptionName = trackingoption.Name;
                    }
                }
            }
        }

        /// <summary>
        /// Mutates and returns the same apiOrderDoc it was given. It copies the header fields,
        /// resolves the Xero contact, sets the currency fields and rebuilds the line items. The
        /// contact is chosen by priority: an explicit non-empty ContactId, then AccountRef, then
        /// ContactName.
        /// </summary>
        public IOrderDocument PopulateCommonFields<T>(XeroAccountsProvider xap, IOrderDocument apiOrderDoc, T garroraXeroOrderDoc)
             where T : IXeroOrderDoc
            {
            // A blank number leaves whatever number apiOrderDoc already carries, for example one
            // assigned later by Xero.
            if (!String.IsNullOrWhiteSpace(garroraXeroOrderDoc.Number))
            {
                apiOrderDoc.Number = garroraXeroOrderDoc.Number;
            }

            // DateTime.MinValue, the default for an unset date, is treated as no date, so the API
            // document keeps its own value.
            if (garroraXeroOrderDoc.Date > DateTime.MinValue)
            {
                apiOrderDoc.Date = garroraXeroOrderDoc.Date;
            }

            //Contact...
            modelTypes.Contact thisContact = new modelTypes.Contact();

            if (garroraXeroOrderDoc.ContactId.HasValue && garroraXeroOrderDoc.ContactId.Value != Guid.Empty)
            {
                thisContact.Id = garroraXeroOrderDoc.ContactId.Value;
            }
            else if (!String.IsNullOrEmpty(garroraXeroOrderDoc.AccountRef))
            {
                // With DoNotCache, each document runs a live Xero query. That query throws when
                // more than one contact matches and returns Guid.Empty when none does. Otherwise
                // the connection-specific accounts cache answers the lookup.
                if (Garrora.Settings.Accounts.Xero.ContactCacheMode == Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                {
                    thisContact.Id = GetXeroContactIDFromGarroraCompany(garroraXeroOrderDoc.AccountRef, XeroHelper.eCompanySearchMode.AccountNumber);
                }
                else
                {
                    thisContact.Id = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForAccountRef(xap, garroraXeroOrderDoc.AccountRef);
                }
            }
            else if (!String.IsNullOrEmpty(garroraXeroOrderDoc.ContactName))
            {
                if (Garrora.Settings.Accounts.Xero.ContactCacheMode == Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                {
                    thisContact.Id = GetXeroContactIDFromGarroraCompany(garroraXeroOrderDoc.ContactName, XeroHelper.eCompanySearchMode.ContactName);
                }
                else
                {
                    thisContact.Id = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForContactName(xap, garroraXeroOrderDoc.ContactName);
                }
            }

            // If none of the three identifiers is present, the contact is sent with no Id.
            apiOrderDoc.Contact = thisContact;

            //Add other common fields...
            apiOrderDoc.CurrencyCode = garroraXeroOrderDoc.ForeignCurrencyCode;
            // When ForeignRate is null, CurrencyRate is not touched. When a rate exists but no
            // currency code is set, the rate is cleared to null rather than sent for the base
            // currency.
            if (garroraXeroOrderDoc.ForeignRate != null)
            {
                apiOrderDoc.CurrencyRate = !String.IsNullOrEmpty(garroraXeroOrderDoc.ForeignCurrencyCode)
                    ? Convert.ToDecimal(garroraXeroOrderDoc.ForeignRate.Value)
                    : (decimal?)null;
            }

            // Line Items
            apiOrderDoc.LineItems = new List<LineItem>();
            // LineItems is replaced, not appended to. Each Garrora item becomes exactly one Xero
            // line in the same order.
            foreach (var itm in garroraXeroOrderDoc.Items)
            {
                // A DiscountRate of zero or below becomes null, so no discount field is sent. For
                // example, 0 becomes null and 5 becomes 5m.
                modelTypes.LineItem thisItem = new modelTypes.LineItem
                {
                    ItemCode = itm.StockCode,
                    Description = itm.Description,
                    AccountCode = itm.NominalCode,
                    TaxType = itm.TaxCode,
                    Quantity = (decimal)itm.OrderQuantity,
                    UnitAmount = (decimal)itm.UnitPrice,
                    LineAmount = (decimal)itm.NetAmount,
                    TaxAmount = (decimal)itm.TaxAmount,
                    DiscountRate = (itm.DiscountRate > 0) ? Convert.ToDecimal(itm.DiscountRate) : (decimal?)null
                };

                // A tracking category is added only when both names are present, such as after
                // SetDeptTracking found a match.
                if (itm.TrackingName != null && itm.TrackingOptionName != null)
                {
                    thisItem.Tracking = new modelTypes.ItemTracking();
                    thisItem.Tracking.Add(new modelTypes.ItemTrackingCategory() { Name = itm.TrackingName, Option = itm.TrackingOptionName });
                }

                apiOrderDoc.LineItems.Add(thisItem);
            }

            return apiOrderDoc;
        }


        /// <summary>
        /// Builds a Xero contact from a Garrora company. It returns null when a matching contact
        /// already exists and allowUpdateExisting is false. When updates are allowed, the existing
        /// Id is set so Xero updates that record; otherwise there is no Id and a new contact is
        /// created. With ByAccountRef, a blank CustomerAccountCode makes _GetXeroGuid throw, and
        /// the same happens with a blank DisplayName in name mode.
        /// </summary>
        public modelTypes.Contact GetXeroContactFromGarroraCompany(TCompany garroraCompany, ContactLookupMode lookupMode, bool allowUpdateExisting)
        {
            modelTypes.Contact resultantContact = new modelTypes.Contact();

            Guid newContactGuid;
            if (lookupMode == ContactLookupMode.ByAccountRef)
            {
                //Check to see if a contact with this account number already exists...
                newContactGuid = _GetXeroGuid(_Api.Contacts, "AccountNumber", garroraCompany.CustomerAccountCode);
            }
            else
            {
                //Check to see if a contact with this name already exists...
                newContactGuid = _GetXeroGuid(_Api.Contacts, "Name", garroraCompany.DisplayName);
            }

            if (newContactGuid != Guid.Empty)
            {
                //A Xero contact with the specified criteria already exists...
                if (allowUpdateExisting)
                {
                    //Save the new contact, passing in the existing Guid...
                    resultantContact.Id = newContactGuid;
                }
                else
                {
                    //Stop now...
                    return null;
                }
            }

            // These fields are written in both the create and the update case, so an update
            // overwrites the account number, name and status in Xero.
            resultantContact.AccountNumber = garroraCompany.CustomerAccountCode;
            resultantContact.ContactStatus = modelTypes.Status.ContactStatus.Active;
            resultantContact.Name = garroraCompany.DisplayName;

            resultantContact.ContactPersons = new List<modelTypes.ContactPerson>();

            // The invoice contact takes priority over the main contact for the person name and
            // email. If both are null, these fields stay unset.
            if (garroraCompany.InvoiceContact != null)
            {
                resultantContact.FirstName = garroraCompany.InvoiceContact.FirstName;
                resultantContact.LastName = garroraCompany.InvoiceContact.Surname;
                resultantContact.EmailAddress = garroraCompany.InvoiceContact.EmailAddress;
            }
            else if (garroraCompany.Contact != null)
            {
                resultantContact.FirstName = garroraCompany.Contact.FirstName;
                resultantContact.LastName = garroraCompany.Contact.Surname;
                resultantContact.EmailAddress = garroraCompany.Contact.EmailAddress;
            }

            // The address and phone lists always exist, even when empty.
            resultantContact.Addresses = new List<modelTypes.Address>();
            resultantContact.Phones = new List<modelTypes.Phone>();

            if (garroraCompany.MainAddress != null)
            {
                Address xAddress = _GetXeroAddressFromGarroraAddress(garroraCompany.MainAddress);
                xAddress.AddressType = AddressType.Street;
                resultantContact.Addresses.Add(xAddress);

                // The default phone is added whenever a main address exists, even if its Telephone
                // is empty.
                modelTypes.Phone xPhone = new modelTypes.Phone();
                xPhone.PhoneType = PhoneType.Default;
                xPhone.PhoneNumber = garroraCompany.MainAddress.Telephone;
                resultantContact.Phones.Add(xPhone);
            }
            // The invoice address is sent as the PO box address type, next to the main address
            // sent as the street address type.
            if (garroraCompany.InvoiceAddress != null)
            {
                Address xAddress = _GetXeroAddressFromGarroraAddress(garroraCompany.InvoiceAddress);
                xAddress.AddressType = AddressType.PoBox;
                resultantContact.Addresses.Add(xAddress);
            }

            return resultantContact;
        }

        /// <summary>
        /// Copies the address lines field by field. Country is set from the country's description
        /// only when a country is attached.
        /// </summary>
        private Address _GetXeroAddressFromGarroraAddress(TAddress garroraAddress)
        {
            Address resultantAddress = new Address();

            resultantAddress.AddressLine1 = garroraAddress.Line1;
            resultantAddress.AddressLine2 = garroraAddress.Line2;
            resultantAddress.AddressLine3 = garroraAddress.Line3;
            resultantAddress.City = garroraAddress.Town;
            resultantAddress.Region = garroraAddress.County;
            resultantAddress.PostalCode = garroraAddress.Postcode;

            if (garroraAddress.Country != null)
            {
                resultantAddress.Country = garroraAddress.Country.Description;
            }

            return resultantAddress;
        }

        /// <summary>
        /// When a Xero item with the same Code already exists, its Id is set so posting updates it
        /// instead of creating a duplicate. A blank ProductCode makes the lookup throw.
        /// </summary>
        internal Item GetXeroItemFromGarroraProduct(TProduct garroraProduct)
        {

            Item resultantItem = new Item();

            Guid newItemGuid = _GetXeroGuid(_Api.Items, "Code", garroraProduct.ProductCode);
            if (newItemGuid != Guid.Empty)
            {
                resultantItem.Id = newItemGuid;
            }

            resultantItem.Code = garroraProduct.ProductCode;
            resultantItem.Description = garroraProduct.Description;

            return resultantItem;

        }

        /// <summary>
        /// True only when exactly one Xero item has this code. The lookup throws on a blank code or
        /// on several matches, and never returns false for those cases.
        /// </summary>
        public bool InventoryStockCodeExists(string stockCode)
        {
            Item tItem = new Item();
            return (_GetXeroGuid(_Api.Items, "Code", stockCode) != Guid.Empty);
        }

        public enum eCompanySearchMode
        {
            ContactName,
            AccountNumber,
        }

        /// <summary>
        /// Returns Guid.Empty when no contact matches, and throws on a blank search value or on
        /// more than one match.
        /// </summary>
        internal Guid GetXeroContactIDFromGarroraCompany(string search, eCompanySearchMode searchMode)
        {
            modelTypes.Contact resultantContact = new modelTypes.Contact();

            if (searchMode == eCompanySearchMode.AccountNumber)
            {
                return _GetXeroGuid(_Api.Contacts, "AccountNumber", search);
            }
            else
                return _GetXeroGuid(_Api.Contacts, "Name", search);
        }


        /// <summary>
        /// Attempts to add items using the standard approach (trying to create them all in a single call).
        /// </summary>
        public void PostMultipleAccountingItems(XeroAccountsProvider xap, List<PostFeedbackContainer> items)
        {
            // Sort out the items...
            var preparedItems = _PrepareMultipleForPostToAccounts(xap, items);

            // Item1 holds objects ready to post, Item2 holds objects whose new contact must be
            // confirmed in Xero first, and Item3 holds objects already rejected, each with a
            // comment.
            List<PostedAccountsItemContainer> confirmedPosts = preparedItems.Item1;
            List<PostedAccountsItemContainer> delayedContactExistencePosts = preparedItems.Item2;
            List<PostFeedbackContainer> cancelledItems = preparedItems.Item3;

            if (delayedContactExistencePosts.Count > 0)
            {
                // The cache is cleared once, before any recheck, so contacts created while the
                // items were prepared become visible to the existence checks below.
                TContext.Current.ConnectionSpecificData.AccountsCache.InvalidateContactCache();
                foreach (var iaco in delayedContactExistencePosts)
                {
                    // Delayed items are taken to wrap an object with a company. The cast throws if
                    // one does not.
                    string contactName = ((IHasCompany)iaco.PostFeedbackContainer.BaseObject).Company.DisplayName;
                    string accountRef = ((IHasCompany)iaco.PostFeedbackContainer.BaseObject).Company.CustomerAccountCode;

                    // The MatchContactByAccountNumber setting picks the check. It looks up the
                    // account reference in the cache when true and the display name when false.
                    if (((Garrora.Settings.Accounts.Xero.MatchContactByAccountNumber == true)
                            && TContext.Current.ConnectionSpecificData.AccountsCache.ContactExists(xap, accountRef)) ||
                        ((Garrora.Settings.Accounts.Xero.MatchContactByAccountNumber == false)
                            && TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(xap, contactName)))
                    {
                        confirmedPosts.Add(iaco);
                    }
                    else
                    {
                        // The item is marked failed and cancelled. The comment names the contact,
                        // with the account reference appended when matching by account number, for
                        // example "Acme Ltd (AC001)".
                        iaco.PostFeedbackContainer.Success = false;
                        iaco.IAccountingObject.Cancel();
                        string extendedError = contactName;
                        if (Garrora.Settings.Accounts.Xero.MatchContactByAccountNumber == true)
                        {
                            extendedError += " (" + accountRef + ")";
                        }
                        iaco.PostFeedbackContainer.Comment = "Contact '" + extendedError + "' appeared to have been created successfully in Xero, but cannot be found!";
                        cancelledItems.Add(iaco.PostFeedbackContainer);
                    }
                }
            }

            // Post...
            List<Tuple<XeroPostFeedback, PostedAccountsItemContainer>> results = _PostMultipleAccountItems(xap, _Api, confirmedPosts);

            //Process the results from posting...
            AccountingObjectHelpers aoh = new AccountingObjectHelpers();
            // Each result goes to shared post-processing. The success flag comes from PostStatus,
            // so items that only had Xero warnings count as successes.
            foreach (var result in results)
            {
                var posted = result.Item2;
                aoh.DoInvoicePostPostProcessing(posted.IAccountingObject, posted.IStringNumbered, posted.PostFeedbackContainer, new List<string>(), result.Item1
                    , null, null, (result.Item1.PostStatus == XeroPostFeedback.eXeroPostStatus.Success));
            }
        }

        /// <summary>
        /// Posts a list of accounts items on the same call to the Accounts API.  Shouldn't do any contact checkinng this point, 
        /// this should have been done earlier in the process (see _PrepareMultipleForPostToAccounts).
        /// </summary>
        private List<Tuple<XeroPostFeedback, PostedAccountsItemContainer>> _PostMultipleAccountItems(XeroAccountsProvider xap, IInternationalCore api, List<PostedAccountsItemContainer> postedInvoiceContainers)
        {
            // One entry is produced per container on failure. On success there is one entry per
            // document Xero returned.
            List<Tuple<XeroPostFeedback, PostedAccountsItemContainer>> results = new List<Tuple<XeroPostFeedback, PostedAccountsItemContainer>>();

            // Turns off error summarising, so Xero reports validation per document instead of
            // rejecting the whole batch.
            api.SummarizeErrors(false);

            // An empty list makes no API call and returns an empty result list.
            if (postedInvoiceContainers.Count > 0)
            {
                // The invoice status comes from the first object's type only, so the whole batch
                // is expected to be one kind of document. Purchase credits use the purchase
                // invoice status.
                XeroInvoiceStatus xeroStatus;
                if (postedInvoiceContainers[0].IAccountingObject is TInvoice)
                {
                    xeroStatus = Garrora.Settings.Accounts.Xero.SIStatus;
                }
                else if (postedInvoiceContainers[0].IAccountingObject is TPurchaseInvoice)
                {
                    xeroStatus = Garrora.Settings.Accounts.Xero.PIStatus;
                }
                else if (postedInvoiceContainers[0].IAccountingObject is TPurchaseCredit)
                {
                    xeroStatus = Garrora.Settings.Accounts.Xero.PIStatus;
                }
                else if (postedInvoiceContainers[0].IAccountingObject is TCredit)
                {
                    xeroStatus = Garrora.Settings.Accounts.Xero.SCStatus;
                }
                else
                {
                    xeroStatus = XeroInvoiceStatus.Draft;
                }

                List<IOrderDocument> resultsDoc = null;

                Exception capturedException = null;
                try
                {
                    // The first object again decides the endpoint, and every container is cast to
                    // the matching Xero wrapper. In a mixed batch the cast throws inside this try,
                    // and every item is failed. Purchase orders use POStatus, not the status
                    // chosen above.
                    if (postedInvoiceContainers[0].IAccountingObject is TInvoice
                        || postedInvoiceContainers[0].IAccountingObject is TPurchaseInvoice)
                    {
                        List<modelTypes.Invoice> tInvoices = postedInvoiceContainers.ConvertAll<modelTypes.Invoice>(
                                                                                            t => ((XeroInvoice)t.IStringNumbered).GetAsPopulatedApiInvoice(xap, xeroStatus));
                        resultsDoc = api.Invoices.Create(tInvoices).ToList().ConvertAll(i => (IOrderDocument)i);
                    }
                    else if ((postedInvoiceContainers[0].IAccountingObject is TCredit)
                        || (postedInvoiceContainers[0].IAccountingObject is TPurchaseCredit))
                    {
                        // Credit Note
                        List<modelTypes.CreditNote> tInvoices = postedInvoiceContainers.ConvertAll<modelTypes.CreditNote>(
                                                                                t => ((XeroCreditNote)t.IStringNumbered).GetAsPopulatedApiCreditNote(xap, xeroStatus));
                        resultsDoc = api.CreditNotes.Create(tInvoices).ToList().ConvertAll(i => (IOrderDocument)i);
                    }
                    else if (postedInvoiceContainers[0].IAccountingObject is TPurchaseOrder)
                    {
                        // Purchase Order
                        List<modelTypes.PurchaseOrder> tInvoices = postedInvoiceContainers.ConvertAll<modelTypes.PurchaseOrder>(
                                                                                t => ((XeroPurchaseOrder)t.IStringNumbered).GetAsPopulatedApiPurchaseOrder(xap, Garrora.Settings.Accounts.Xero.POStatus));
                        resultsDoc = api.PurchaseOrders.Create(tInvoices).ToList().ConvertAll(i => (IOrderDocument)i);
                    }
                }
                catch (Exception e)
                {
                    // Any failure is caught here, including network, rate-limit or cast errors, so
                    // the batch is reported as failed instead of throwing to the caller.
                    capturedException = e;
                }

                // Every container in the batch gets the same exception feedback. The message is
                // the outer text with any inner message in brackets, URL-decoded for display.
                if (capturedException != null)
                {
                    // Treat each item as failed.
                    foreach (var container in postedInvoiceContainers)
                    {
                        var ex = capturedException.Message;
                        if (capturedException.InnerException != null)
                        {
                            ex += " (" + capturedException.InnerException.Message + ")";
                        }
                        ex = HttpUtility.UrlDecode(ex);
                        // A rate-limit error replaces the raw message with advice to wait and try
                        // again.
                        if (capturedException is global::Xero.Api.Infrastructure.Exceptions.RateExceededException)
                        {
                            ex = "You have exceeded the number of connections allowed by Xero.  Please wait a few minutes before trying again.";
                        }
                        results.Add(new Tuple<XeroPostFeedback, PostedAccountsItemContainer>(new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Exception, ex), container));
                    }
                }
                else
                {
                    // Results are matched back to containers by position, so Xero must return the
                    // documents in the order they were sent. Extra returned documents get a
                    // default, all-null container.
                    for (int i = 0; i < resultsDoc.Count; i++)
                    {
                        var invoice = resultsDoc[i];

                        PostedAccountsItemContainer finalItem = default(PostedAccountsItemContainer);
                        if (postedInvoiceContainers.Count > i)
                        {
                            finalItem = postedInvoiceContainers[i];

                            if (finalItem.IStringNumbered != null)
                            {
                                // The number Xero assigned is written back to the Garrora document
                                // wrapper, even when validation failed.
                                finalItem.IStringNumbered.Number = invoice.Number;
                            }
                        }

                        // Ok maps to Success, Error maps to ValidationErrors with Xero's errors,
                        // and Warning maps to Success carrying the warnings. Any other status adds
                        // no result for that document.
                        if (invoice.ValidationStatus == ValidationStatus.Ok)
                        {
                            results.Add(new Tuple<XeroPostFeedback, PostedAccountsItemContainer>(new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success), finalItem));
                        }
                        else if (invoice.ValidationStatus == ValidationStatus.Error)
                        {
                            results.Add(new Tuple<XeroPostFeedback, PostedAccountsItemContainer>(new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.ValidationErrors, string.Empty, invoice.Errors), finalItem));
                        }
                        else if (invoice.ValidationStatus == ValidationStatus.Warning)
                        {
                            results.Add(new Tuple<XeroPostFeedback, PostedAccountsItemContainer>(new XeroPostFeedback(XeroPostFeedback.eXeroPostStatus.Success, string.Empty, invoice.Warnings), finalItem));
                        }

                    }
                }
            }

            return results;
        }


        /// <summary>
        /// Every input item's Success is first set to false. Items that are not accounting objects
        /// are skipped and appear in none of the three lists. Exceptions other than
        /// RecordNotFoundException propagate out and stop the rest of the batch.
        /// </summary>
        private Tuple<List<PostedAccountsItemContainer>, List<PostedAccountsItemContainer>, List<PostFeedbackContainer>> _PrepareMultipleForPostToAccounts(XeroAccountsProvider ap, List<PostFeedbackContainer> _items)
        {
            List<PostedAccountsItemContainer> confirmedPosts = new List<PostedAccountsItemContainer>();
            List<PostedAccountsItemContainer> delayedExistenceContactPosts = new List<PostedAccountsItemContainer>();
            List<PostFeedbackContainer> cancelledItems = new List<PostFeedbackContainer>();

            AccountingObjectHelpers aoh = new AccountingObjectHelpers();

            // Every container built here is tagged as an invoice-only post.
            const PostType pt = PostType.InvoiceOnly;

            foreach (var _item in _items)
            {
                _item.Success = false;

                if (_item.BaseObject is IAccountingObject)
                {
                    IAccountingObject iaco = (IAccountingObject)_item.BaseObject;

                    try
                    {
                        // Reload brings in the current stored state, so the posted flag and lock
                        // checks below do not use stale data.
                        iaco.Reload();

                        // The object proceeds if it is not yet posted, or if re-posting is enabled
                        // for the configured provider: Sage L50, QuickBooks or Sage 200.
                        if (iaco.PostedAccounts == false
                        || (Garrora.Settings.Accounts.Provider == AccountsProvider.SageL50 && Garrora.Settings.Accounts.SageL50.AllowRePost == true)
                        || (Garrora.Settings.Accounts.Provider == AccountsProvider.QuickBooks && Garrora.Settings.Accounts.QuickBooks.AllowRePost == true)
                        || (Garrora.Settings.Accounts.Provider == AccountsProvider.Sage200 && Garrora.Settings.Accounts.Sage200.AllowRePost == true))
                        {
                            // If the lock cannot be taken, the item is rejected with the locking
                            // user's name instead of waiting.
                            if (iaco.Lock(false))
                            {
                                iaco.SetSomethingChanged();

                                // Every accounting object is cast to the invoice interface,
                                // including purchase-order objects, so all of them must implement
                                // it.
                                IAccountingInvoiceObject iaio = (IAccountingInvoiceObject)iaco;

                                Garrora.Accounting.Interfaces.IStringNumbered inb;
                                TInvoice.AccountingCheckInfo aci;

                                // Purchase-order objects are converted and checked through their
                                // own interface. Everything else goes through the invoice path.
                                if (_item.BaseObject is IAccountingPoObject)
                                {
                                    var iapo = (IAccountingPoObject)iaco;

                                    var po = iapo.AsAccountingPO(ap);

                                    inb = po;
                                    aci = iapo.CheckForAccounts(ap, po, null);
                                }
                                else
                                {
                                    var item = iaio.AsAccountingInvoice(ap);

                                    inb = item;
                                    aci = iaio.CheckForAccounts(ap, item, null);
                                }

                                // An OK check with the delayed-contact code means the contact was
                                // just created and must be confirmed before posting. Any other OK
                                // result can be posted straight away.
                                if (aci.OK)
                                {
                                    if (aci.ErrorCode == TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck)
                                    {
                                        delayedExistenceContactPosts.Add(new PostedAccountsItemContainer(iaco, inb, _item, pt));
                                    }
                                    else
                                    {
                                        confirmedPosts.Add(new PostedAccountsItemContainer(iaco, inb, _item, pt));
                                    }
                                }
                                else
                                {
                                    // A failed check cancels the object, and the check's error
                                    // text becomes the item's feedback comment.
                                    iaco.Cancel();

                                    _item.Comment = aci.ErrorText;
                                    cancelledItems.Add(_item);
                                }
                            }
                            else
                            {
                                // The lock holder is read with the Any_USE_WITH_CARE read option
                                // so the display name can be shown.
                                _item.Comment = "Locked by " + new TUser(_item.BaseObject.LockedBy, TBase.eReadOptions.Any_USE_WITH_CARE).DisplayName;
                                cancelledItems.Add(_item);
                            }
                        }
                        else
                        {
                            _item.Comment = string.Format("Already posted.  Either enable re-posts in settings, or unpost the {0}", aoh.GetAccountingObjectDescription(iaco, true));
                            cancelledItems.Add(_item);
                        }
                    }
                    catch (RecordNotFoundException e)
                    {
                        // A record deleted since the batch was chosen fails Reload and is reported
                        // as not found.
                        _item.Comment = string.Format("Not found.  {0} appears to have been deleted", aoh.GetAccountingObjectDescription(iaco, false));
                        cancelledItems.Add(_item);
                    }
                }
            }

            return new Tuple<List<PostedAccountsItemContainer>, List<PostedAccountsItemContainer>, List<PostFeedbackContainer>>(confirmedPosts, delayedExistenceContactPosts, cancelledItems);
        }

        /// <summary>
        /// Returns the Id of the single record whose property equals idValue, or Guid.Empty when
        /// none match. It throws on blank arguments, on more than one match, or when the query
        /// client recorded an API error.
        /// </summary>
        private Guid _GetXeroGuid<T, TResult, TResponse>(IXeroReadEndpoint<T, TResult, TResponse> endpoint, string queryProperty, string idValue)
            where T : XeroReadEndpoint<T, TResult, TResponse>
            where TResult : IHasId
            where TResponse : IXeroResponse<TResult>, new()
        {
            var apiQueryClient = new SimpleApiQueryClient();
            ApiQueryHelpers api = new ApiQueryHelpers(apiQueryClient);

            if (String.IsNullOrWhiteSpace(queryProperty) || String.IsNullOrWhiteSpace(idValue))
            {
                throw new Exception("queryProperty and idValue must be non-empty");
            }

            var id = api.GetManagedResult(() =>
                                {
                                    // Backslashes are escaped before quotes so the backslashes
                                    // added for quotes are not doubled. For example, O"Brien
                                    // becomes the query Name == "O\"Brien".
                                    var escapedValue = idValue.Replace("\\", "\\\\").Replace("\"", "\\\"");
                                    var qry = String.Format("{0} == \"{1}\"", queryProperty, escapedValue);

                                    var dbCustomers = endpoint.Where(qry).Find();

                                    var found = dbCustomers.Count();
                                    // If the single match is null, the code falls through to
                                    // Guid.Empty.
                                    if (found == 1)
                                    {
                                        var first = dbCustomers.FirstOrDefault();
                                        if (first != null)
                                        {
                                            return first.Id;
                                        }
                                    }
                                    else
                                    {
                                        if (found > 1)
                                        {
                                            throw new Exception(String.Format("More than one matching record for query: {0}", qry));
                                        }
                                    }

                                    return Guid.Empty;

                                });

            // After the managed call returns, an error recorded on the query client is rethrown,
            // so failures do not come back as Guid.Empty.
            if (apiQueryClient.ApiError)
            {
                throw apiQueryClient.LastApiException;
            }

            return id;
        }

        /// <summary>
        /// Copies a Garrora contact's first name, surname and email onto a new Xero contact person.
        /// </summary>
        private ContactPerson _GetXeroContactPersonFromGarroraContact(TContact garroraContact)
        {
            ContactPerson resultantContactPerson = new ContactPerson()
            {
                FirstName = garroraContact.FirstName,
                LastName = garroraContact.Surname,
                EmailAddress = garroraContact.EmailAddress
            };

            return resultantContactPerson;
        }
    }

    /// <summary>
    /// Carries one object through the whole post: the Garrora accounting object, its Xero document
    /// wrapper, its feedback container and its post type. Properties can only be set by the
    /// constructor. A default instance has every member null.
    /// </summary>
    public struct PostedAccountsItemContainer
    {
        /// <summary>
        /// The IAccountingObject
        /// </summary>
        public IAccountingObject IAccountingObject { get; private set; }

        /// <summary>
        /// The Xero document wrapper. It is cast to the concrete Xero type when posting and
        /// receives the number Xero assigns.
        /// </summary>
        public IStringNumbered IStringNumbered { get; private set; }

        /// <summary>
        /// The feedback entry whose Success and Comment fields report the outcome for this object.
        /// </summary>
        public PostFeedbackContainer PostFeedbackContainer { get; private set; }

        public PostType PostType { get; private set; }


        public PostedAccountsItemContainer(IAccountingObject IAco, IStringNumbered iSn, PostFeedbackContainer pfc, PostType pt)
        {
            this.IAccountingObject = IAco;
            this.IStringNumbered = iSn;
            this.PostFeedbackContainer = pfc;
            this.PostType = pt;
        }
    }

}
