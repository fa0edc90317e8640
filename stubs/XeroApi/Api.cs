// Stand-in for Xero.Api (the Xero API SDK for private OAuth1 applications); see Model.cs. Each
// call is signed by the application's authenticator as the SDK does, then carried out against an
// in-memory Xero organisation per consumer key that validates, numbers and totals what is posted
// and answers finds, where filters and aged balances from what it holds. Accounts, tax rates,
// items, currencies and tracking categories are what the organisation was set up with
// (OrganisationStore.Setup), as in Xero's own settings screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xero.Api.Common;
using Xero.Api.Core.Model;
using Xero.Api.Core.Model.Reports;
using Xero.Api.Core.Model.Status;
using Xero.Api.Core.Model.Types;
using Xero.Api.Infrastructure.Exceptions;
using Xero.Api.Infrastructure.Interfaces;
using Xero.Api.Infrastructure;
using Xero.Api.Infrastructure.Model;

namespace Xero.Api.Infrastructure.Interfaces
{
    public interface IConsumer
    {
        string ConsumerKey { get; }
        string ConsumerSecret { get; }
    }

    public interface IUser
    {
        string Name { get; }
    }

    public interface IToken
    {
        string ConsumerKey { get; set; }
        string TokenKey { get; set; }
    }

    public interface IAuthenticator
    {
        string GetSignature(IConsumer consumer, IUser user, Uri uri, string verb, IConsumer consumer1);
        X509Certificate Certificate { get; }
        IToken GetToken(IConsumer consumer, IUser user);
        IUser User { get; set; }
    }

    public interface IJsonObjectMapper
    {
    }

    public interface IXmlObjectMapper
    {
    }

    public interface IRateLimiter
    {
        void WaitUntilLimit();
    }
}

namespace Xero.Api.Infrastructure.OAuth
{
    using System.Collections.Generic;

    public class Token : IToken
    {
        public string ConsumerKey { get; set; }
        public string TokenKey { get; set; }
    }

    /// <summary>Keeps an application within Xero's limit of 60 calls a minute, waiting when it would go over.</summary>
    public class RateLimiter : IRateLimiter
    {
        private readonly Queue<DateTime> _calls = new Queue<DateTime>();

        public void WaitUntilLimit()
        {
            lock (_calls)
            {
                while (_calls.Count > 0 && DateTime.UtcNow - _calls.Peek() > TimeSpan.FromMinutes(1))
                    _calls.Dequeue();
                if (_calls.Count >= 60)
                    System.Threading.Thread.Sleep(TimeSpan.FromMinutes(1) - (DateTime.UtcNow - _calls.Peek()));
                _calls.Enqueue(DateTime.UtcNow);
            }
        }
    }

    public class Consumer : IConsumer
    {
        public Consumer(string consumerKey, string consumerSecret)
        {
            ConsumerKey = consumerKey;
            ConsumerSecret = consumerSecret;
        }

        public string ConsumerKey { get; private set; }
        public string ConsumerSecret { get; private set; }
    }
}

namespace Xero.Api.Infrastructure.OAuth.Signing
{
    /// <summary>OAuth1 RSA-SHA1: the request's base string signed with the application's private key.</summary>
    public class RsaSha1Signer
    {
        public string CreateSignature(X509Certificate2 certificate, IToken token, Uri uri, string verb)
        {
            string nonce = Guid.NewGuid().ToString("N");
            string timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
            string parameters = string.Join("&", new[]
            {
                "oauth_consumer_key=" + Uri.EscapeDataString(token.ConsumerKey ?? ""),
                "oauth_nonce=" + nonce,
                "oauth_signature_method=RSA-SHA1",
                "oauth_timestamp=" + timestamp,
                "oauth_token=" + Uri.EscapeDataString(token.TokenKey ?? ""),
                "oauth_version=1.0"
            });
            string baseString = verb.ToUpperInvariant() + "&" + Uri.EscapeDataString(uri.GetLeftPart(UriPartial.Path)) + "&" + Uri.EscapeDataString(parameters);
            RSA key = certificate.GetRSAPrivateKey();
            if (key == null)
                throw new CryptographicException("The certificate has no private key");
            byte[] signature = key.SignData(Encoding.ASCII.GetBytes(baseString), HashAlgorithmName.SHA1, RSASignaturePadding.Pkcs1);
            return Convert.ToBase64String(signature);
        }
    }
}

namespace Xero.Api.Infrastructure.Exceptions
{
    public class XeroApiException : Exception
    {
        public XeroApiException(string message) : base(message) { }
    }

    public class UnauthorizedException : XeroApiException
    {
        public UnauthorizedException(string message) : base(message) { }
    }

    public class NotFoundException : XeroApiException
    {
        public NotFoundException(string message) : base(message) { }
    }

    public class NotAvailableException : XeroApiException
    {
        public NotAvailableException(string message) : base(message) { }
    }

    public class RateExceededException : XeroApiException
    {
        public RateExceededException(string message) : base(message) { }
    }

    public class ValidationException : XeroApiException
    {
        public ValidationException(List<ValidationError> errors) : base("A validation exception occurred")
        {
            ValidationErrors = errors;
        }

        public List<ValidationError> ValidationErrors { get; private set; }
    }
}

namespace Xero.Api.Serialization
{
    public class DefaultMapper : IJsonObjectMapper, IXmlObjectMapper
    {
    }
}

namespace Xero.Api.Core
{
    using Xero.Api.Core.Endpoints;
    using Xero.Api.Core.Endpoints.Base;

    public interface IXeroCoreApi
    {
        string UserAgent { get; set; }
        Organisation Organisation { get; }
        ContactsEndpoint Contacts { get; }
        InvoicesEndpoint Invoices { get; }
        CreditNotesEndpoint CreditNotes { get; }
        PurchaseOrdersEndpoint PurchaseOrders { get; }
        ItemsEndpoint Items { get; }
        AccountsEndpoint Accounts { get; }
        TaxRatesEndpoint TaxRates { get; }
        CurrenciesEndpoint Currencies { get; }
        TrackingCategoriesEndpoint TrackingCategories { get; }
        ReportsEndpoint Reports { get; }
        Contact Create(Contact contact);
        Contact Update(Contact contact);
        Item Create(Item item);
        Item Update(Item item);
        void SummarizeErrors(bool summarize);
    }

    public class XeroCoreApi : IXeroCoreApi
    {
        public const string DefaultBaseUri = "https://api.xero.com";

        /// <summary>
        /// readMapper and writeMapper are ignored because no request or response body is ever
        /// written or read; the SDK uses them to serialize what it sends to Xero and what comes
        /// back.
        /// </summary>
        public XeroCoreApi(string baseUri, IAuthenticator auth, IConsumer consumer, IUser user, IJsonObjectMapper readMapper, IXmlObjectMapper writeMapper, IRateLimiter rateLimiter = null)
        {
            BaseUri = baseUri ?? DefaultBaseUri;
            Authenticator = auth;
            Consumer = consumer;
            User = user;
            RateLimiter = rateLimiter;
        }

        public IRateLimiter RateLimiter { get; private set; }
        public string BaseUri { get; private set; }
        public IAuthenticator Authenticator { get; private set; }
        public IConsumer Consumer { get; private set; }
        public IUser User { get; private set; }
        public string UserAgent { get; set; }

        /// <summary>Signs a call as the SDK does; an application whose signature can't be made is refused.</summary>
        internal OrganisationStore Call(string endpoint, string verb)
        {
            RateLimiter?.WaitUntilLimit();
            string signature;
            try
            {
                signature = Authenticator?.GetSignature(Consumer, User, new Uri(BaseUri.TrimEnd('/') + "/api.xro/2.0/" + endpoint), verb, Consumer);
            }
            catch (CryptographicException e)
            {
                throw new UnauthorizedException("signature_invalid: " + e.Message);
            }
            if (string.IsNullOrEmpty(signature))
                throw new UnauthorizedException("signature_invalid");
            // Nothing goes over the network: the signed call is answered from the in-memory
            // organisation kept for this consumer key, where the SDK would send the request to
            // Xero and report its HTTP errors.
            OrganisationStore org = OrganisationStore.Find(Consumer?.ConsumerKey);
            if (org == null)
                throw new UnauthorizedException("consumer_key_unknown");
            return org;
        }

        public Organisation Organisation => Copy(Call("Organisation", "GET").Organisation);
        public ContactsEndpoint Contacts => Endpoint(new ContactsEndpoint(this, "Contacts", o => o.Contacts, (o, c) => o.AddContact(c)));
        public InvoicesEndpoint Invoices => Endpoint(new InvoicesEndpoint(this, "Invoices", o => o.Invoices, (o, i) => o.AddInvoice(i)));
        public CreditNotesEndpoint CreditNotes => Endpoint(new CreditNotesEndpoint(this, "CreditNotes", o => o.CreditNotes, (o, c) => o.AddCreditNote(c)));
        public PurchaseOrdersEndpoint PurchaseOrders => Endpoint(new PurchaseOrdersEndpoint(this, "PurchaseOrders", o => o.PurchaseOrders, (o, p) => o.AddPurchaseOrder(p)));
        public ItemsEndpoint Items => Endpoint(new ItemsEndpoint(this, "Items", o => o.Items, (o, i) => o.AddItem(i)));
        public AccountsEndpoint Accounts => Endpoint(new AccountsEndpoint(this, "Accounts", o => o.Accounts, null));
        public TaxRatesEndpoint TaxRates => Endpoint(new TaxRatesEndpoint(this, "TaxRates", o => o.TaxRates, null));
        public CurrenciesEndpoint Currencies => Endpoint(new CurrenciesEndpoint(this, "Currencies", o => o.Currencies, null));
        public TrackingCategoriesEndpoint TrackingCategories => Endpoint(new TrackingCategoriesEndpoint(this, "TrackingCategories", o => o.TrackingCategories, null));

        private bool _summarizeErrors = true;

        /// <summary>With summarizing off, a batch carries on past an invalid document, which comes back flagged.</summary>
        public void SummarizeErrors(bool summarize)
        {
            _summarizeErrors = summarize;
        }

        private T Endpoint<T>(T endpoint) where T : Xero.Api.Infrastructure.IEndpointSettings
        {
            endpoint.SummarizeErrors = _summarizeErrors;
            return endpoint;
        }
        public ReportsEndpoint Reports => new ReportsEndpoint(this);

        public Contact Create(Contact contact) => Contacts.Create(contact);
        public Contact Update(Contact contact) => Contacts.Update(contact);
        public Item Create(Item item) => Items.Create(item);
        public Item Update(Item item) => Items.Update(item);

        internal static T Copy<T>(T value) => value == null ? value : JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(value));
    }

    /// <summary>One organisation: what was set up and what was posted, by consumer key.</summary>
    public class OrganisationStore
    {
        private static readonly Dictionary<string, OrganisationStore> _orgs = new Dictionary<string, OrganisationStore>();

        public Organisation Organisation { get; private set; }
        public List<Contact> Contacts { get; } = new List<Contact>();
        public List<Invoice> Invoices { get; } = new List<Invoice>();
        public List<CreditNote> CreditNotes { get; } = new List<CreditNote>();
        public List<PurchaseOrder> PurchaseOrders { get; } = new List<PurchaseOrder>();
        public List<Item> Items { get; } = new List<Item>();
        public List<Account> Accounts { get; } = new List<Account>();
        public List<TaxRate> TaxRates { get; } = new List<TaxRate>();
        public List<Currency> Currencies { get; } = new List<Currency>();
        public List<TrackingCategory> TrackingCategories { get; } = new List<TrackingCategory>();

        public static OrganisationStore Setup(string consumerKey, string name, string baseCurrency)
        {
            lock (_orgs)
            {
                if (!_orgs.TryGetValue(consumerKey, out OrganisationStore org))
                {
                    org = new OrganisationStore { Organisation = new Organisation { Name = name, LegalName = name, BaseCurrency = baseCurrency, PaysTax = true, IsDemoCompany = false, CreatedDateUtc = DateTime.UtcNow, ApiKey = consumerKey } };
                    org.Currencies.Add(new Currency { Code = baseCurrency, Description = baseCurrency });
                    _orgs[consumerKey] = org;
                }
                return org;
            }
        }

        internal static OrganisationStore Find(string consumerKey)
        {
            lock (_orgs)
                return consumerKey != null && _orgs.TryGetValue(consumerKey, out OrganisationStore org) ? org : null;
        }

        private void Check(IOrderDocument doc, List<string> errors)
        {
            if (doc.Contact == null || (doc.Contact.Id == Guid.Empty && string.IsNullOrWhiteSpace(doc.Contact.Name)))
                errors.Add("A Contact must be specified for this type of transaction");
            else if (doc.Contact.Id != Guid.Empty && !Contacts.Any(c => c.Id == doc.Contact.Id))
                errors.Add("The Contact was not found.");
            if (!string.IsNullOrEmpty(doc.CurrencyCode) && !Currencies.Any(c => c.Code == doc.CurrencyCode))
                errors.Add($"The currency code {doc.CurrencyCode} is not enabled for this organisation.");
            foreach (LineItem line in doc.LineItems ?? new List<LineItem>())
            {
                if (!string.IsNullOrEmpty(line.AccountCode) && !Accounts.Any(a => a.Code == line.AccountCode))
                    errors.Add($"Account code '{line.AccountCode}' is not a valid code for this document.");
                if (!string.IsNullOrEmpty(line.TaxType) && !TaxRates.Any(t => t.TaxType == line.TaxType))
                    errors.Add($"The TaxType code '{line.TaxType}' does not exist or cannot be used for this type of transaction.");
                if (!string.IsNullOrEmpty(line.ItemCode) && !Items.Any(i => i.Code == line.ItemCode))
                    errors.Add($"Item code '{line.ItemCode}' is not valid");
            }
        }

        private static void Fail(List<string> errors)
        {
            if (errors.Count > 0)
                throw new ValidationException(errors.ConvertAll(e => new ValidationError { Message = e }));
        }

        private Contact Resolve(Contact contact, bool customer)
        {
            Contact stored = contact.Id != Guid.Empty ? Contacts.First(c => c.Id == contact.Id)
                : Contacts.FirstOrDefault(c => string.Equals(c.Name, contact.Name, StringComparison.OrdinalIgnoreCase));
            if (stored == null)
                stored = AddContact(XeroCoreApi.Copy(contact));
            if (customer) stored.IsCustomer = true; else stored.IsSupplier = true;
            return stored;
        }

        private void Total(IOrderDocument doc, out decimal sub, out decimal tax)
        {
            sub = 0;
            tax = 0;
            foreach (LineItem line in doc.LineItems ?? new List<LineItem>())
            {
                line.LineItemId = line.LineItemId == Guid.Empty ? Guid.NewGuid() : line.LineItemId;
                decimal amount = line.LineAmount ?? Math.Round((line.Quantity ?? 1) * (line.UnitAmount ?? 0) * (1 - (line.DiscountRate ?? 0) / 100m), 2);
                decimal rate = (TaxRates.FirstOrDefault(t => t.TaxType == line.TaxType)?.EffectiveRate ?? 0) / 100m;
                decimal lineTax = doc.LineAmountTypes == LineAmountType.NoTax ? 0 : doc.LineAmountTypes == LineAmountType.Inclusive ? Math.Round(amount - amount / (1 + rate), 2) : Math.Round(amount * rate, 2);
                line.LineAmount = amount;
                line.TaxAmount = line.TaxAmount ?? lineTax;
                sub += doc.LineAmountTypes == LineAmountType.Inclusive ? amount - line.TaxAmount.Value : amount;
                tax += line.TaxAmount.Value;
            }
        }

        private static string Next(IEnumerable<string> used, string prefix)
        {
            int max = used.Where(n => n != null && n.StartsWith(prefix)).Select(n => int.TryParse(n.Substring(prefix.Length), out int v) ? v : 0).DefaultIfEmpty(0).Max();
            return prefix + (max + 1).ToString("0000", CultureInfo.InvariantCulture);
        }

        internal Contact AddContact(Contact contact)
        {
            List<string> errors = new List<string>();
            if (string.IsNullOrWhiteSpace(contact.Name))
                errors.Add("The contact name must be specified.");
            else if (Contacts.Any(c => string.Equals(c.Name, contact.Name, StringComparison.OrdinalIgnoreCase) && c.Id != contact.Id))
                errors.Add($"The contact name {contact.Name} is already assigned to another contact.");
            Fail(errors);
            Contact existing = Contacts.FirstOrDefault(c => c.Id == contact.Id && contact.Id != Guid.Empty);
            if (existing != null)
            {
                // The stored contact is replaced whole, so any field the update leaves out becomes
                // empty; Xero changes only the fields an update carries.
                Contacts[Contacts.IndexOf(existing)] = contact;
            }
            else
            {
                contact.Id = Guid.NewGuid();
                contact.ContactStatus = contact.ContactStatus ?? ContactStatus.Active;
                Contacts.Add(contact);
            }
            contact.UpdatedDateUtc = DateTime.UtcNow;
            contact.ValidationStatus = ValidationStatus.Ok;
            return contact;
        }

        internal Item AddItem(Item item)
        {
            List<string> errors = new List<string>();
            if (string.IsNullOrWhiteSpace(item.Code))
                errors.Add("Item code must be specified");
            Fail(errors);
            Item existing = Items.FirstOrDefault(i => (item.Id != Guid.Empty && i.Id == item.Id) || i.Code == item.Code);
            if (existing != null)
            {
                item.Id = existing.Id;
                // As with contacts, the stored item is replaced whole, so fields missing from the
                // update are lost, unlike Xero, which keeps fields the update does not mention.
                Items[Items.IndexOf(existing)] = item;
            }
            else
            {
                item.Id = Guid.NewGuid();
                Items.Add(item);
            }
            item.UpdatedDateUtc = DateTime.UtcNow;
            item.ValidationStatus = ValidationStatus.Ok;
            return item;
        }

        internal Invoice AddInvoice(Invoice invoice)
        {
            List<string> errors = new List<string>();
            Check(invoice, errors);
            if (invoice.Type == InvoiceType.AccountsReceivable && !string.IsNullOrEmpty(invoice.Number) && Invoices.Any(i => i.Type == InvoiceType.AccountsReceivable && i.Number == invoice.Number))
                errors.Add("Invoice # must be unique.");
            Fail(errors);
            invoice.Contact = XeroCoreApi.Copy(Resolve(invoice.Contact, invoice.Type == InvoiceType.AccountsReceivable));
            // Status is kept as sent, so an invoice posted without one has no status and is left
            // out of aged reports; Xero makes such an invoice a draft.
            invoice.Id = Guid.NewGuid();
            invoice.Date = invoice.Date ?? DateTime.Today;
            invoice.CurrencyCode = invoice.CurrencyCode ?? Organisation.BaseCurrency;
            if (string.IsNullOrEmpty(invoice.Number) && invoice.Type == InvoiceType.AccountsReceivable)
                invoice.Number = Next(Invoices.Select(i => i.Number), "INV-");
            Total(invoice, out decimal sub, out decimal tax);
            invoice.SubTotal = sub;
            invoice.TotalTax = tax;
            invoice.Total = sub + tax;
            invoice.AmountPaid = 0;
            invoice.AmountDue = invoice.Total;
            invoice.UpdatedDateUtc = DateTime.UtcNow;
            invoice.ValidationStatus = ValidationStatus.Ok;
            Invoices.Add(invoice);
            return invoice;
        }

        internal CreditNote AddCreditNote(CreditNote note)
        {
            List<string> errors = new List<string>();
            Check(note, errors);
            Fail(errors);
            note.Contact = XeroCoreApi.Copy(Resolve(note.Contact, note.Type == CreditNoteType.AccountsReceivable));
            note.Id = Guid.NewGuid();
            note.Date = note.Date ?? DateTime.Today;
            note.CurrencyCode = note.CurrencyCode ?? Organisation.BaseCurrency;
            if (string.IsNullOrEmpty(note.Number) && note.Type == CreditNoteType.AccountsReceivable)
                note.Number = Next(CreditNotes.Select(c => c.Number), "CN-");
            Total(note, out decimal sub, out decimal tax);
            note.SubTotal = sub;
            note.TotalTax = tax;
            note.Total = sub + tax;
            note.RemainingCredit = note.Total;
            note.UpdatedDateUtc = DateTime.UtcNow;
            note.ValidationStatus = ValidationStatus.Ok;
            CreditNotes.Add(note);
            return note;
        }

        internal PurchaseOrder AddPurchaseOrder(PurchaseOrder order)
        {
            List<string> errors = new List<string>();
            Check(order, errors);
            if (!string.IsNullOrEmpty(order.Number) && PurchaseOrders.Any(p => p.Number == order.Number))
                errors.Add("Order number must be unique.");
            Fail(errors);
            order.Contact = XeroCoreApi.Copy(Resolve(order.Contact, false));
            order.Id = Guid.NewGuid();
            order.Date = order.Date ?? DateTime.Today;
            order.CurrencyCode = order.CurrencyCode ?? Organisation.BaseCurrency;
            if (string.IsNullOrEmpty(order.Number))
                order.Number = Next(PurchaseOrders.Select(p => p.Number), "PO-");
            Total(order, out decimal sub, out decimal tax);
            order.SubTotal = sub;
            order.TotalTax = tax;
            order.Total = sub + tax;
            order.UpdatedDateUtc = DateTime.UtcNow;
            order.ValidationStatus = ValidationStatus.Ok;
            PurchaseOrders.Add(order);
            return order;
        }

        /// <summary>Aged receivables or payables of a contact: header, a section of owing documents, a total row.</summary>
        internal Report AgedReport(Guid contactId, bool receivables, DateTime date)
        {
            Contact contact = Contacts.FirstOrDefault(c => c.Id == contactId) ?? throw new NotFoundException("The contact was not found");
            var documents = Invoices.Where(i => i.Contact.Id == contactId && i.Type == (receivables ? InvoiceType.AccountsReceivable : InvoiceType.AccountsPayable)
                                                && (i.Status == InvoiceStatus.Authorised || i.Status == InvoiceStatus.Submitted) && (i.AmountDue ?? 0) != 0 && i.Date <= date)
                .Select(i => new { i.Date, i.Number, Due = i.DueDate ?? i.Date, Amount = i.AmountDue ?? 0 })
                .Concat(CreditNotes.Where(n => n.Contact.Id == contactId && n.Type == (receivables ? CreditNoteType.AccountsReceivable : CreditNoteType.AccountsPayable)
                                                && (n.Status == InvoiceStatus.Authorised || n.Status == InvoiceStatus.Submitted) && (n.RemainingCredit ?? 0) != 0 && n.Date <= date)
                .Select(n => new { n.Date, n.Number, Due = n.Date, Amount = -(n.RemainingCredit ?? 0) }))
                .OrderBy(d => d.Date).ToList();
            Row section = new Row { RowType = "Section" };
            decimal[] sums = new decimal[7];
            foreach (var d in documents)
            {
                int months = (date.Year - d.Due.Value.Year) * 12 + date.Month - d.Due.Value.Month;
                int column = d.Due.Value >= date ? 0 : Math.Min(months + 1, 5);
                decimal[] cells = new decimal[7];
                cells[column] = d.Amount;
                cells[6] = d.Amount;
                for (int c = 0; c < 7; c++) sums[c] += cells[c];
                section.Rows.Add(new Row { RowType = "Row", Cells = new[] { d.Date.Value.ToString("yyyy-MM-dd"), d.Number, d.Due.Value.ToString("yyyy-MM-dd") }.Concat(cells.Select(v => v.ToString("0.00", CultureInfo.InvariantCulture))).Select(v => new Cell { Value = v }).ToList() });
            }
            section.Rows.Add(new Row { RowType = "SummaryRow", Cells = new[] { "Total", "", "" }.Concat(sums.Select(v => v.ToString("0.00", CultureInfo.InvariantCulture))).Select(v => new Cell { Value = v }).ToList() });
            Report report = new Report { ReportName = receivables ? "Aged Receivables By Contact" : "Aged Payables By Contact", ReportDate = date, ReportTitles = new List<string> { contact.Name, Organisation.Name } };
            report.Rows.Add(new Row { RowType = "Header", Cells = new[] { "Date", "Reference", "Due Date", "Current", "< 1 Month", "1 Month", "2 Months", "3 Months", "Older", "Total" }.Select(v => new Cell { Value = v }).ToList() });
            report.Rows.Add(section);
            return report;
        }
    }
}

namespace Xero.Api.Infrastructure.Interfaces
{
    public interface IXeroResponse<T>
    {
        List<T> Values { get; set; }
    }
}

namespace Xero.Api.Core.Response
{

    public class XeroResponse<T> : IXeroResponse<T>
    {
        public List<T> Values { get; set; } = new List<T>();
    }

    public class ContactsResponse : XeroResponse<Contact> { }
    public class InvoicesResponse : XeroResponse<Invoice> { }
    public class CreditNotesResponse : XeroResponse<CreditNote> { }
    public class PurchaseOrdersResponse : XeroResponse<PurchaseOrder> { }
    public class ItemsResponse : XeroResponse<Item> { }
    public class AccountsResponse : XeroResponse<Account> { }
    public class TaxRatesResponse : XeroResponse<TaxRate> { }
    public class CurrenciesResponse : XeroResponse<Currency> { }
    public class TrackingCategoriesResponse : XeroResponse<TrackingCategory> { }
}

namespace Xero.Api.Infrastructure
{
    using Xero.Api.Core;
    using Xero.Api.Infrastructure.Interfaces;

    public enum ValidationStatus { Ok, Error, Warning }

    public interface IEndpointSettings
    {
        bool SummarizeErrors { get; set; }
    }

    public interface IXeroReadEndpoint<T, TResult, TResponse>
        where T : XeroReadEndpoint<T, TResult, TResponse>
        where TResponse : IXeroResponse<TResult>, new()
    {
        T Where(string where);
        T OrderBy(string order);
        T Page(int page);
        IEnumerable<TResult> Find();
        TResult Find(Guid id);
    }

    /// <summary>An endpoint with the SDK's fluent query: Where, OrderBy, Page, IncludeArchived, then Find.</summary>
    public abstract class XeroReadEndpoint<T, TResult, TResponse> : IXeroReadEndpoint<T, TResult, TResponse>, IEndpointSettings
        where T : XeroReadEndpoint<T, TResult, TResponse>
        where TResponse : IXeroResponse<TResult>, new()
    {
        private readonly XeroCoreApi _api;
        private readonly string _name;
        private readonly Func<OrganisationStore, List<TResult>> _list;
        private readonly Func<OrganisationStore, TResult, TResult> _add;
        private string _where;
        private string _order;
        private int? _page;
        private bool _includeArchived;

        internal XeroReadEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<TResult>> list, Func<OrganisationStore, TResult, TResult> add)
        {
            _api = api;
            _name = name;
            _list = list;
            _add = add;
        }

        public bool SummarizeErrors { get; set; } = true;

        public T Where(string where) { _where = string.IsNullOrWhiteSpace(_where) ? where : $"({_where}) AND ({where})"; return (T)this; }
        public T OrderBy(string order) { _order = order; return (T)this; }
        public T Page(int page) { _page = page; return (T)this; }
        public T IncludeArchived(bool include) { _includeArchived = include; return (T)this; }

        public IEnumerable<TResult> Find()
        {
            OrganisationStore org = _api.Call(_name, "GET");
            lock (org)
            {
                IEnumerable<TResult> items = _list(org);
                if (!_includeArchived)
                    items = items.Where(i => !(i is Contact c) || c.ContactStatus != ContactStatus.Archived);
                items = Xero.Api.Core.Endpoints.Query.Apply(items, _where, _order);
                if (_page.HasValue)
                    items = items.Skip((Math.Max(_page.Value, 1) - 1) * 100).Take(100);
                return items.Select(XeroCoreApi.Copy).ToList();
            }
        }

        public TResult Find(Guid id)
        {
            TResult found = Find().FirstOrDefault(i => i is IHasId h && h.Id == id);
            if (found == null)
                throw new NotFoundException($"The {_name} item {id} was not found");
            return found;
        }

        protected TResult Post(TResult item, string verb)
        {
            if (_add == null)
                throw new NotAvailableException($"{_name} can't be written through the API");
            OrganisationStore org = _api.Call(_name, verb);
            lock (org)
            {
                if (verb == "POST" && item is IHasId h && h.Id != Guid.Empty && !_list(org).Any(i => ((IHasId)i).Id == h.Id))
                    throw new NotFoundException($"The {_name} item {h.Id} was not found");
                try
                {
                    return XeroCoreApi.Copy(_add(org, XeroCoreApi.Copy(item)));
                }
                catch (ValidationException e) when (!SummarizeErrors && item is CoreData)
                {
                    // With summarizing off the document comes back flagged instead of failing the call.
                    CoreData flagged = (CoreData)(object)XeroCoreApi.Copy(item);
                    flagged.ValidationStatus = ValidationStatus.Error;
                    flagged.ValidationErrors = e.ValidationErrors;
                    flagged.Errors = e.ValidationErrors;
                    return (TResult)(object)flagged;
                }
            }
        }
    }

}

namespace Xero.Api.Core.Endpoints.Base
{
    using Xero.Api.Infrastructure;

    using Xero.Api.Core;
    using Xero.Api.Core.Endpoints;
    using Xero.Api.Core.Response;


    public abstract class XeroCreateEndpoint<T, TResult, TResponse> : XeroReadEndpoint<T, TResult, TResponse>
        where T : XeroReadEndpoint<T, TResult, TResponse>
        where TResponse : IXeroResponse<TResult>, new()
    {
        internal XeroCreateEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<TResult>> list, Func<OrganisationStore, TResult, TResult> add) : base(api, name, list, add) { }

        public TResult Create(TResult item) => Post(item, "PUT");
        /// <summary>
        /// Each item is posted as its own call, so with summarizing on, items before an invalid one
        /// are already stored when it throws; the SDK sends the batch as one request, and Xero
        /// stores none of it when one element fails.
        /// </summary>
        public IEnumerable<TResult> Create(IEnumerable<TResult> items) => items.Select(Create).ToList();
        public TResult Update(TResult item) => Post(item, "POST");
    }
}

namespace Xero.Api.Core.Endpoints
{
    using Xero.Api.Core;
    using Xero.Api.Core.Endpoints.Base;
    using Xero.Api.Core.Response;
    using Xero.Api.Infrastructure;

    public class ContactsEndpoint : XeroCreateEndpoint<ContactsEndpoint, Contact, ContactsResponse>
    {
        internal ContactsEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<Contact>> list, Func<OrganisationStore, Contact, Contact> add) : base(api, name, list, add) { }
    }

    public class InvoicesEndpoint : XeroCreateEndpoint<InvoicesEndpoint, Invoice, InvoicesResponse>
    {
        internal InvoicesEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<Invoice>> list, Func<OrganisationStore, Invoice, Invoice> add) : base(api, name, list, add) { }
    }

    public class CreditNotesEndpoint : XeroCreateEndpoint<CreditNotesEndpoint, CreditNote, CreditNotesResponse>
    {
        internal CreditNotesEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<CreditNote>> list, Func<OrganisationStore, CreditNote, CreditNote> add) : base(api, name, list, add) { }
    }

    public class PurchaseOrdersEndpoint : XeroCreateEndpoint<PurchaseOrdersEndpoint, PurchaseOrder, PurchaseOrdersResponse>
    {
        internal PurchaseOrdersEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<PurchaseOrder>> list, Func<OrganisationStore, PurchaseOrder, PurchaseOrder> add) : base(api, name, list, add) { }
    }

    public class ItemsEndpoint : XeroCreateEndpoint<ItemsEndpoint, Item, ItemsResponse>
    {
        internal ItemsEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<Item>> list, Func<OrganisationStore, Item, Item> add) : base(api, name, list, add) { }
    }

    public class AccountsEndpoint : XeroReadEndpoint<AccountsEndpoint, Account, AccountsResponse>
    {
        internal AccountsEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<Account>> list, Func<OrganisationStore, Account, Account> add) : base(api, name, list, add) { }
    }

    public class TaxRatesEndpoint : XeroReadEndpoint<TaxRatesEndpoint, TaxRate, TaxRatesResponse>
    {
        internal TaxRatesEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<TaxRate>> list, Func<OrganisationStore, TaxRate, TaxRate> add) : base(api, name, list, add) { }
    }

    public class CurrenciesEndpoint : XeroReadEndpoint<CurrenciesEndpoint, Currency, CurrenciesResponse>
    {
        internal CurrenciesEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<Currency>> list, Func<OrganisationStore, Currency, Currency> add) : base(api, name, list, add) { }
    }

    public class TrackingCategoriesEndpoint : XeroReadEndpoint<TrackingCategoriesEndpoint, TrackingCategory, TrackingCategoriesResponse>
    {
        internal TrackingCategoriesEndpoint(XeroCoreApi api, string name, Func<OrganisationStore, List<TrackingCategory>> list, Func<OrganisationStore, TrackingCategory, TrackingCategory> add) : base(api, name, list, add) { }
    }

    public class ReportsEndpoint
    {
        private readonly XeroCoreApi _api;

        internal ReportsEndpoint(XeroCoreApi api)
        {
            _api = api;
        }

        public Report AgedReceivables(Guid contact, DateTime? date = null, DateTime? from = null, DateTime? to = null)
        {
            OrganisationStore org = _api.Call("Reports/AgedReceivablesByContact", "GET");
            lock (org)
                return org.AgedReport(contact, true, date ?? DateTime.Today);
        }

        public Report AgedPayables(Guid contact, DateTime? date = null, DateTime? from = null, DateTime? to = null)
        {
            OrganisationStore org = _api.Call("Reports/AgedPayablesByContact", "GET");
            lock (org)
                return org.AgedReport(contact, false, date ?? DateTime.Today);
        }
    }

    /// <summary>Xero's where and order clauses: Field == "text" or Field == true, joined by AND/OR (&amp;&amp; ||), in parentheses.</summary>
    internal static class Query
    {
        public static IEnumerable<T> Apply<T>(IEnumerable<T> items, string where, string order)
        {
            IEnumerable<T> result = items;
            if (!string.IsNullOrWhiteSpace(where))
            {
                List<string> tokens = Regex.Matches(where, "\"(?:[^\"\\\\]|\\\\.)*\"|==|!=|&&|\\|\\||\\(|\\)|[^\\s()=!&|]+").Cast<Match>().Select(m => m.Value).ToList();
                result = result.Where(i => { int pos = 0; return Or(i, tokens, ref pos); }).ToList();
            }
            if (!string.IsNullOrWhiteSpace(order))
            {
                string[] parts = order.Trim().Split(' ');
                Func<T, string> key = i => Convert.ToString(Get(i, parts[0]), CultureInfo.InvariantCulture);
                result = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) ? result.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : result.OrderBy(key, StringComparer.OrdinalIgnoreCase);
            }
            return result;
        }

        private static object Get(object item, string path)
        {
            object current = item;
            foreach (string name in path.Split('.'))
            {
                if (current == null) return null;
                PropertyInfo p = current.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (p == null)
                    throw new ValidationException(new List<ValidationError> { new ValidationError { Message = "No property or field '" + name + "' exists" } });
                current = p.GetValue(current);
            }
            return current;
        }

        private static bool Or<T>(T item, List<string> t, ref int pos)
        {
            bool value = And(item, t, ref pos);
            while (pos < t.Count && (t[pos] == "||" || t[pos].Equals("OR", StringComparison.OrdinalIgnoreCase)))
            {
                pos++;
                bool right = And(item, t, ref pos);
                value = value || right;
            }
            return value;
        }

        private static bool And<T>(T item, List<string> t, ref int pos)
        {
            bool value = Term(item, t, ref pos);
            while (pos < t.Count && (t[pos] == "&&" || t[pos].Equals("AND", StringComparison.OrdinalIgnoreCase)))
            {
                pos++;
                bool right = Term(item, t, ref pos);
                value = value && right;
            }
            return value;
        }

        /// <summary>
        /// Only == and != between a property path and a literal are understood, always compared as
        /// case-insensitive text; Xero's where clause also takes comparisons such as &lt; and &gt;,
        /// and methods such as Contains and StartsWith.
        /// </summary>
        private static bool Term<T>(T item, List<string> t, ref int pos)
        {
            if (t[pos] == "(")
            {
                pos++;
                bool inner = Or(item, t, ref pos);
                pos++;
                return inner;
            }
            object left = Get(item, t[pos++]);
            string op = t[pos++];
            string literal = t[pos++];
            string right = literal.StartsWith("\"") ? Regex.Unescape(literal.Substring(1, literal.Length - 2)) : literal;
            string leftText = left is bool b ? (b ? "true" : "false") : Convert.ToString(left, CultureInfo.InvariantCulture);
            bool equal = string.Equals(leftText ?? "", right, StringComparison.OrdinalIgnoreCase);
            return op == "!=" ? !equal : equal;
        }
    }
}
