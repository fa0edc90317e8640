// Stand-in for Xero.NetStandard.OAuth2: the accounting API (see Models.cs). Each call checks its
// access token and tenant, then reads or writes the tenant's organisation: contacts, invoices,
// bills, credit notes and purchase orders are validated, numbered and totalled as Xero does, and
// lists, where filters and aged balances are answered from what was posted. Chart of accounts,
// tax rates, items, currencies and tracking categories are what the organisation was set up with
// (OrganisationStore.Setup), as in Xero's own settings screens.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xero.NetStandard.OAuth2.Client;
using Xero.NetStandard.OAuth2.Model.Accounting;

namespace Xero.NetStandard.OAuth2.Api
{
    public interface IAccountingApi
    {
        Task<Contacts> GetContactsAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null, string order = null, List<Guid> iDs = null, int? page = null, bool? includeArchived = null, bool? summaryOnly = null, string searchTerm = null);
        Task<Contacts> CreateContactsAsync(string accessToken, string xeroTenantId, Contacts contacts, bool? summarizeErrors = null, string idempotencyKey = null);
        Task<Contacts> UpdateContactAsync(string accessToken, string xeroTenantId, Guid contactID, Contacts contacts, string idempotencyKey = null);
        Task<Invoices> GetInvoicesAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null, string order = null, List<Guid> iDs = null, List<string> invoiceNumbers = null, List<Guid> contactIDs = null, List<string> statuses = null, int? page = null, bool? includeArchived = null, bool? createdByMyApp = null, int? unitdp = null, bool? summaryOnly = null);
        Task<Invoices> CreateInvoicesAsync(string accessToken, string xeroTenantId, Invoices invoices, bool? summarizeErrors = null, int? unitdp = null, string idempotencyKey = null);
        Task<CreditNotes> CreateCreditNotesAsync(string accessToken, string xeroTenantId, CreditNotes creditNotes, bool? summarizeErrors = null, int? unitdp = null, string idempotencyKey = null);
        Task<PurchaseOrders> CreatePurchaseOrdersAsync(string accessToken, string xeroTenantId, PurchaseOrders purchaseOrders, bool? summarizeErrors = null, string idempotencyKey = null);
        Task<Accounts> GetAccountsAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null, string order = null);
        Task<Currencies> GetCurrenciesAsync(string accessToken, string xeroTenantId, string where = null, string order = null);
        Task<Items> GetItemsAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null, string order = null, int? unitdp = null);
        Task<Organisations> GetOrganisationsAsync(string accessToken, string xeroTenantId);
        Task<TaxRates> GetTaxRatesAsync(string accessToken, string xeroTenantId, string where = null, string order = null);
        Task<TrackingCategories> GetTrackingCategoriesAsync(string accessToken, string xeroTenantId, string where = null, string order = null, bool? includeArchived = null);
        Task<ReportWithRows> GetReportAgedReceivablesByContactAsync(string accessToken, string xeroTenantId, Guid contactId, DateTime? date = null, DateTime? fromDate = null, DateTime? toDate = null);
        Task<ReportWithRows> GetReportAgedPayablesByContactAsync(string accessToken, string xeroTenantId, Guid contactId, DateTime? date = null, DateTime? fromDate = null, DateTime? toDate = null);
    }

    public class AccountingApi : IAccountingApi
    {
        private static OrganisationStore Org(string accessToken, string tenantId)
        {
            if (string.IsNullOrEmpty(accessToken))
                throw new ApiException(401, "Error calling Xero: Unauthorized", "{\"Title\":\"Unauthorized\",\"Status\":401,\"Detail\":\"AuthenticationUnsuccessful\"}");
            OrganisationStore org = OrganisationStore.Find(tenantId);
            if (org == null)
                throw new ApiException(403, "Error calling Xero: Forbidden", "{\"Title\":\"Forbidden\",\"Status\":403,\"Detail\":\"AuthorizationUnsuccessful\"}");
            return org;
        }

        /// <summary>Carries a call out; a refused call comes back as a faulted task, as an HTTP call would.</summary>
        private static Task<T> Run<T>(string accessToken, string tenantId, Func<OrganisationStore, T> work)
        {
            try
            {
                OrganisationStore org = Org(accessToken, tenantId);
                lock (org)
                {
                    return Task.FromResult(OrganisationStore.Copy(work(org)));
                }
            }
            catch (ApiException e)
            {
                TaskCompletionSource<T> failed = new TaskCompletionSource<T>();
                failed.SetException(e);
                return failed.Task;
            }
        }

        public Task<Contacts> GetContactsAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null, string order = null, List<Guid> iDs = null, int? page = null, bool? includeArchived = null, bool? summaryOnly = null, string searchTerm = null)
        {
            return Run(accessToken, xeroTenantId, org =>
            {
                IEnumerable<Contact> list = org.Contacts.Where(c => includeArchived == true || c.ContactStatus != Contact.ContactStatusEnum.ARCHIVED);
                if (iDs != null && iDs.Count > 0)
                    list = list.Where(c => iDs.Contains(c.ContactID.Value));
                if (!string.IsNullOrEmpty(searchTerm))
                    list = list.Where(c => (c.Name ?? "").IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0 || (c.AccountNumber ?? "").IndexOf(searchTerm, StringComparison.OrdinalIgnoreCase) >= 0);
                list = XeroQuery.Apply(list, where, order ?? "Name", ifModifiedSince);
                if (page.HasValue)
                    list = list.Skip((Math.Max(page.Value, 1) - 1) * 100).Take(100);
                return new Contacts { _Contacts = list.ToList() };
            });
        }

        /// <summary>
        /// The idempotencyKey argument is ignored in this stub, so posting the same batch twice
        /// creates it twice; the real SDK sends it as the Idempotency-Key header, and Xero uses it
        /// to spot a repeated request.
        /// </summary>
        public Task<Contacts> CreateContactsAsync(string accessToken, string xeroTenantId, Contacts contacts, bool? summarizeErrors = null, string idempotencyKey = null)
        {
            return Run(accessToken, xeroTenantId, org => new Contacts { _Contacts = org.Post(contacts._Contacts, c => org.AddContact(c), summarizeErrors) });
        }

        public Task<Contacts> UpdateContactAsync(string accessToken, string xeroTenantId, Guid contactID, Contacts contacts, string idempotencyKey = null)
        {
            return Run(accessToken, xeroTenantId, org => new Contacts { _Contacts = org.Post(contacts._Contacts, c => org.UpdateContact(contactID, c), true) });
        }

        /// <summary>
        /// This stub ignores includeArchived, createdByMyApp, unitdp and summaryOnly, while the
        /// real SDK sends them as query parameters and Xero applies them to the invoice list.
        /// </summary>
        public Task<Invoices> GetInvoicesAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null, string order = null, List<Guid> iDs = null, List<string> invoiceNumbers = null, List<Guid> contactIDs = null, List<string> statuses = null, int? page = null, bool? includeArchived = null, bool? createdByMyApp = null, int? unitdp = null, bool? summaryOnly = null)
        {
            return Run(accessToken, xeroTenantId, org =>
            {
                IEnumerable<Invoice> list = org.Invoices;
                if (iDs != null && iDs.Count > 0) list = list.Where(i => iDs.Contains(i.InvoiceID.Value));
                if (invoiceNumbers != null && invoiceNumbers.Count > 0) list = list.Where(i => invoiceNumbers.Contains(i.InvoiceNumber));
                if (contactIDs != null && contactIDs.Count > 0) list = list.Where(i => contactIDs.Contains(i.Contact.ContactID.Value));
                if (statuses != null && statuses.Count > 0) list = list.Where(i => statuses.Contains(i.Status.ToString()));
                list = XeroQuery.Apply(list, where, order, ifModifiedSince);
                if (page.HasValue)
                    list = list.Skip((Math.Max(page.Value, 1) - 1) * 100).Take(100);
                return new Invoices { _Invoices = list.ToList() };
            });
        }

        /// <summary>
        /// The unitdp argument is ignored here; in Xero it sets how many decimal places unit
        /// amounts keep.
        /// </summary>
        public Task<Invoices> CreateInvoicesAsync(string accessToken, string xeroTenantId, Invoices invoices, bool? summarizeErrors = null, int? unitdp = null, string idempotencyKey = null)
        {
            return Run(accessToken, xeroTenantId, org => new Invoices { _Invoices = org.Post(invoices._Invoices, i => org.AddInvoice(i), summarizeErrors) });
        }

        public Task<CreditNotes> CreateCreditNotesAsync(string accessToken, string xeroTenantId, CreditNotes creditNotes, bool? summarizeErrors = null, int? unitdp = null, string idempotencyKey = null)
        {
            return Run(accessToken, xeroTenantId, org => new CreditNotes { _CreditNotes = org.Post(creditNotes._CreditNotes, c => org.AddCreditNote(c), summarizeErrors) });
        }

        public Task<PurchaseOrders> CreatePurchaseOrdersAsync(string accessToken, string xeroTenantId, PurchaseOrders purchaseOrders, bool? summarizeErrors = null, string idempotencyKey = null)
        {
            return Run(accessToken, xeroTenantId, org => new PurchaseOrders { _PurchaseOrders = org.Post(purchaseOrders._PurchaseOrders, p => org.AddPurchaseOrder(p), summarizeErrors) });
        }

        /// <summary>
        /// The ifModifiedSince argument is dropped for accounts, since null goes to the filter; the
        /// real SDK sends it as the If-Modified-Since header, and Xero then returns only accounts
        /// changed since then.
        /// </summary>
        public Task<Accounts> GetAccountsAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null, string order = null)
        {
            return Run(accessToken, xeroTenantId, org => new Accounts { _Accounts = XeroQuery.Apply(org.Accounts, where, order ?? "Code", null).ToList() });
        }

        public Task<Currencies> GetCurrenciesAsync(string accessToken, string xeroTenantId, string where = null, string order = null)
        {
            return Run(accessToken, xeroTenantId, org => new Currencies { _Currencies = XeroQuery.Apply(org.Currencies, where, order, null).ToList() });
        }

        public Task<Items> GetItemsAsync(string accessToken, string xeroTenantId, DateTime? ifModifiedSince = null, string where = null, string order = null, int? unitdp = null)
        {
            return Run(accessToken, xeroTenantId, org => new Items { _Items = XeroQuery.Apply(org.Items, where, order ?? "Code", ifModifiedSince).ToList() });
        }

        public Task<Organisations> GetOrganisationsAsync(string accessToken, string xeroTenantId)
        {
            return Run(accessToken, xeroTenantId, org => new Organisations { _Organisations = new List<Organisation> { org.Organisation } });
        }

        public Task<TaxRates> GetTaxRatesAsync(string accessToken, string xeroTenantId, string where = null, string order = null)
        {
            return Run(accessToken, xeroTenantId, org => new TaxRates { _TaxRates = XeroQuery.Apply(org.TaxRates, where, order, null).ToList() });
        }

        public Task<TrackingCategories> GetTrackingCategoriesAsync(string accessToken, string xeroTenantId, string where = null, string order = null, bool? includeArchived = null)
        {
            return Run(accessToken, xeroTenantId, org => new TrackingCategories { _TrackingCategories = XeroQuery.Apply(org.TrackingCategories.Where(t => includeArchived == true || t.Status != TrackingCategory.StatusEnum.ARCHIVED), where, order, null).ToList() });
        }

        /// <summary>
        /// The fromDate and toDate arguments are ignored in this stub, unlike Xero, which uses them
        /// to bound the transactions the aged report covers.
        /// </summary>
        public Task<ReportWithRows> GetReportAgedReceivablesByContactAsync(string accessToken, string xeroTenantId, Guid contactId, DateTime? date = null, DateTime? fromDate = null, DateTime? toDate = null)
        {
            return Run(accessToken, xeroTenantId, org => org.AgedReport(contactId, true, date ?? DateTime.Today));
        }

        public Task<ReportWithRows> GetReportAgedPayablesByContactAsync(string accessToken, string xeroTenantId, Guid contactId, DateTime? date = null, DateTime? fromDate = null, DateTime? toDate = null)
        {
            return Run(accessToken, xeroTenantId, org => org.AgedReport(contactId, false, date ?? DateTime.Today));
        }
    }

    /// <summary>Xero's where and order clauses: Field == "text" (or Field = "text"), Field == true, joined by AND/OR (&& ||), with parentheses.</summary>
    internal static class XeroQuery
    {
        public static IEnumerable<T> Apply<T>(IEnumerable<T> items, string where, string order, DateTime? modifiedSince)
        {
            IEnumerable<T> result = items;
            if (modifiedSince.HasValue)
                result = result.Where(i => !(Get(i, "UpdatedDateUTC") is DateTime d) || d >= modifiedSince.Value);
            if (!string.IsNullOrWhiteSpace(where))
            {
                List<string> tokens = Regex.Matches(where, "\"(?:[^\"\\\\]|\\\\.)*\"|==?|!=|&&|\\|\\||\\(|\\)|[^\\s()=!&|]+").Cast<Match>().Select(m => m.Value).ToList();
                result = result.Where(i => { int pos = 0; return Or(i, tokens, ref pos); }).ToList();
            }
            if (!string.IsNullOrWhiteSpace(order))
            {
                string[] parts = order.Trim().Split(' ');
                Func<T, string> key = i => Convert.ToString(Get(i, parts[0]), CultureInfo.InvariantCulture);
                result = parts.Length > 1 && parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase)
                    ? result.OrderByDescending(key, StringComparer.OrdinalIgnoreCase)
                    : result.OrderBy(key, StringComparer.OrdinalIgnoreCase);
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
                    throw new ApiException(400, "Error calling Xero: unknown field " + path, "{\"Message\":\"No property or field '" + name + "' exists\"}");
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
        /// Only ==, = and != are evaluated, and both sides are compared as text without regard to
        /// case; Xero's where clauses also accept ordering comparisons such as &lt; and &gt;, and
        /// string methods such as Contains and StartsWith, which this parser does not handle.
        /// </summary>
        private static bool Term<T>(T item, List<string> t, ref int pos)
        {
            if (t[pos] == "(")
            {
                pos++;
                bool inner = Or(item, t, ref pos);
                pos++; // ")"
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
