// Stand-in for Xero.NetStandard.OAuth2: one Xero organisation (tenant) held in memory; see
// AccountingApi.cs. Posting validates, numbers and totals documents the way Xero does.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Newtonsoft.Json;
using Xero.NetStandard.OAuth2.Client;
using Xero.NetStandard.OAuth2.Model.Accounting;

namespace Xero.NetStandard.OAuth2.Api
{
    /// <summary>
    /// Holds each tenant's organisation in process memory as lists of contacts, documents,
    /// accounts, tax rates, items, currencies and tracking categories, reached through Setup or
    /// Find by tenant id. Post copies the incoming elements and checks them against those lists,
    /// then passes each valid one to an add method that resolves its contact, gives it an id,
    /// defaults and a number, works out its totals and stores it. Callers get JSON copies back, not
    /// the stored objects. The real library keeps none of this; it sends each call over HTTP to the
    /// Xero API, whose servers do the validating, numbering and totalling.
    /// </summary>
    public class OrganisationStore
    {
        /// <summary>
        /// Tenants last only as long as the process and are shared by everything running in it,
        /// keyed by tenant id with case ignored. With the real library, the data stays in Xero and
        /// outlasts the process.
        /// </summary>
        private static readonly Dictionary<string, OrganisationStore> _tenants = new Dictionary<string, OrganisationStore>(StringComparer.OrdinalIgnoreCase);

        public Organisation Organisation { get; private set; }
        public List<Contact> Contacts { get; } = new List<Contact>();
        public List<Invoice> Invoices { get; } = new List<Invoice>();
        public List<CreditNote> CreditNotes { get; } = new List<CreditNote>();
        public List<PurchaseOrder> PurchaseOrders { get; } = new List<PurchaseOrder>();
        public List<Account> Accounts { get; } = new List<Account>();
        public List<TaxRate> TaxRates { get; } = new List<TaxRate>();
        public List<Item> Items { get; } = new List<Item>();
        public List<Currency> Currencies { get; } = new List<Currency>();
        public List<TrackingCategory> TrackingCategories { get; } = new List<TrackingCategory>();

        /// <summary>Makes (or returns) the organisation a tenant id connects to, with its base currency.</summary>
        public static OrganisationStore Setup(string tenantId, string name, CurrencyCode baseCurrency)
        {
            lock (_tenants)
            {
                if (!_tenants.TryGetValue(tenantId, out OrganisationStore org))
                {
                    org = new OrganisationStore
                    {
                        Organisation = new Organisation { OrganisationID = Guid.NewGuid(), Name = name, LegalName = name, BaseCurrency = baseCurrency, PaysTax = true, IsDemoCompany = false, CreatedDateUTC = DateTime.UtcNow }
                    };
                    org.Currencies.Add(new Currency { Code = baseCurrency, Description = baseCurrency.ToString() });
                    _tenants[tenantId] = org;
                }
                return org;
            }
        }

        public static OrganisationStore Find(string tenantId)
        {
            lock (_tenants)
            {
                return tenantId != null && _tenants.TryGetValue(tenantId, out OrganisationStore org) ? org : null;
            }
        }

        private static readonly JsonSerializerSettings _json = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto };

        /// <summary>Callers get copies, so what they change is not posted until they send it.</summary>
        internal static T Copy<T>(T value)
        {
            return value == null ? value : (T)JsonConvert.DeserializeObject(JsonConvert.SerializeObject(value, typeof(T), _json), typeof(T), _json);
        }

        private class Invalid : Exception
        {
            public Invalid(List<string> messages) : base(string.Join("; ", messages)) { Messages = messages; }
            public List<string> Messages { get; private set; }
        }

        /// <summary>
        /// Posts each element. With summarizeErrors (the default) one invalid element fails the
        /// whole call with a 400 whose body lists the element's validation errors; without it the
        /// invalid elements come back flagged and the valid ones are kept.
        /// </summary>
        internal List<T> Post<T>(List<T> elements, Func<T, T> add, bool? summarizeErrors)
        {
            List<T> result = new List<T>();
            List<T> candidates = (elements ?? new List<T>()).Select(Copy).ToList();
            if (summarizeErrors != false)
            {
                foreach (T element in candidates)
                {
                    List<string> errors = Check(element);
                    if (errors.Count > 0)
                        throw Rejected(element, errors);
                }
            }
            foreach (T element in candidates)
            {
                List<string> errors = Check(element);
                if (errors.Count > 0)
                {
                    Flag(element, errors);
                    result.Add(element);
                    continue;
                }
                result.Add(add(element));
            }
            return result;
        }

        private static ApiException Rejected(object element, List<string> errors)
        {
            Flag(element, errors);
            string body = JsonConvert.SerializeObject(new
            {
                ErrorNumber = 10,
                Type = "ValidationException",
                Message = "A validation exception occurred",
                Elements = new[] { element }
            });
            return new ApiException(400, "Error calling Xero: A validation exception occurred", body);
        }

        private static void Flag(object element, List<string> errors)
        {
            List<ValidationError> list = errors.Select(e => new ValidationError { Message = e }).ToList();
            switch (element)
            {
                case Contact c: c.HasValidationErrors = true; c.ValidationErrors = list; break;
                case Invoice i: i.HasErrors = true; i.ValidationErrors = list; break;
                case CreditNote n: n.HasErrors = true; n.ValidationErrors = list; break;
                case PurchaseOrder p: p.HasErrors = true; p.ValidationErrors = list; break;
            }
        }

        private List<string> Check(object element)
        {
            List<string> errors = new List<string>();
            switch (element)
            {
                case Contact c:
                    if (string.IsNullOrWhiteSpace(c.Name))
                        errors.Add("The contact name must be specified.");
                    else if (Contacts.Any(o => o.ContactID != c.ContactID && string.Equals(o.Name, c.Name, StringComparison.OrdinalIgnoreCase)) && c.ContactID == null)
                        errors.Add($"The contact name {c.Name} is already assigned to another contact. The contact name must be unique across all active contacts.");
                    if (!string.IsNullOrEmpty(c.AccountNumber) && Contacts.Any(o => o.ContactID != c.ContactID && string.Equals(o.AccountNumber, c.AccountNumber, StringComparison.OrdinalIgnoreCase)) && c.ContactID == null)
                        errors.Add("Account Number already exists. Please enter a different Account Number.");
                    break;
                case Invoice i:
                    CheckDocument(errors, i.Contact, i.LineItems, i.CurrencyCode, i.Date);
                    if (i.Type == null)
                        errors.Add("Invoice Type must be specified");
                    if (i.Type == Invoice.TypeEnum.ACCREC && !string.IsNullOrEmpty(i.InvoiceNumber) && Invoices.Any(o => o.Type == Invoice.TypeEnum.ACCREC && o.InvoiceNumber == i.InvoiceNumber))
                        errors.Add("Invoice # must be unique.");
                    break;
                case CreditNote n:
                    CheckDocument(errors, n.Contact, n.LineItems, n.CurrencyCode, n.Date);
                    if (n.Type == null)
                        errors.Add("Credit Note Type must be specified");
                    if (!string.IsNullOrEmpty(n.CreditNoteNumber) && CreditNotes.Any(o => o.Type == n.Type && o.CreditNoteNumber == n.CreditNoteNumber))
                        errors.Add("Credit Note # must be unique.");
                    break;
                case PurchaseOrder p:
                    CheckDocument(errors, p.Contact, p.LineItems, p.CurrencyCode, p.Date);
                    if (!string.IsNullOrEmpty(p.PurchaseOrderNumber) && PurchaseOrders.Any(o => o.PurchaseOrderNumber == p.PurchaseOrderNumber))
                        errors.Add("Order number must be unique.");
                    break;
            }
            return errors;
        }

        private void CheckDocument(List<string> errors, Contact contact, List<LineItem> lines, CurrencyCode? currency, DateTime? date)
        {
            if (contact == null || (contact.ContactID == null && string.IsNullOrWhiteSpace(contact.Name) && string.IsNullOrWhiteSpace(contact.ContactNumber)))
                errors.Add("A Contact must be specified for this type of transaction");
            else if (contact.ContactID != null && !Contacts.Any(c => c.ContactID == contact.ContactID))
                errors.Add("The Contact was not found.");
            if (currency.HasValue && !Currencies.Any(c => c.Code == currency))
                errors.Add($"The currency code {currency} is not enabled for this organisation.");
            foreach (LineItem line in lines ?? new List<LineItem>())
            {
                if (!string.IsNullOrEmpty(line.AccountCode) && !Accounts.Any(a => a.Code == line.AccountCode && a.Status != Account.StatusEnum.ARCHIVED))
                    errors.Add($"Account code '{line.AccountCode}' is not a valid code for this document.");
                if (!string.IsNullOrEmpty(line.TaxType) && !TaxRates.Any(t => t.TaxType == line.TaxType))
                    errors.Add($"The TaxType code '{line.TaxType}' does not exist or cannot be used for this type of transaction.");
                if (!string.IsNullOrEmpty(line.ItemCode) && !Items.Any(it => it.Code == line.ItemCode))
                    errors.Add($"Item code '{line.ItemCode}' is not valid");
                if (string.IsNullOrWhiteSpace(line.Description) && string.IsNullOrEmpty(line.ItemCode))
                    errors.Add("Description cannot be empty");
            }
        }

        internal Contact AddContact(Contact contact)
        {
            contact.ContactID = Guid.NewGuid();
            contact.ContactStatus = contact.ContactStatus ?? Contact.ContactStatusEnum.ACTIVE;
            contact.UpdatedDateUTC = DateTime.UtcNow;
            contact.IsCustomer = contact.IsCustomer ?? false;
            contact.IsSupplier = contact.IsSupplier ?? false;
            Contacts.Add(contact);
            return Copy(contact);
        }

        internal Contact UpdateContact(Guid contactID, Contact changes)
        {
            Contact stored = Contacts.FirstOrDefault(c => c.ContactID == contactID);
            if (stored == null)
                throw new ApiException(404, "Error calling Xero: The resource you're looking for cannot be found", "{\"Message\":\"The resource you're looking for cannot be found\"}");
            foreach (var property in typeof(Contact).GetProperties())
            {
                object value = property.GetValue(changes);
                if (value != null && property.Name != nameof(Contact.ContactID))
                    property.SetValue(stored, value);
            }
            stored.UpdatedDateUTC = DateTime.UtcNow;
            return Copy(stored);
        }

        /// <summary>The contact a document names: by id, else by contact number, else by name (made when new, as Xero does).</summary>
        private Contact Resolve(Contact contact, bool customer)
        {
            Contact stored = contact.ContactID != null ? Contacts.First(c => c.ContactID == contact.ContactID)
                : Contacts.FirstOrDefault(c => !string.IsNullOrEmpty(contact.ContactNumber) && c.ContactNumber == contact.ContactNumber)
                  ?? Contacts.FirstOrDefault(c => string.Equals(c.Name, contact.Name, StringComparison.OrdinalIgnoreCase));
            if (stored == null)
            {
                stored = Copy(contact);
                AddContact(stored);
            }
            if (customer) stored.IsCustomer = true; else stored.IsSupplier = true;
            return stored;
        }

        private void Total(List<LineItem> lines, LineAmountTypes? amountTypes, out decimal subTotal, out decimal tax)
        {
            subTotal = 0;
            tax = 0;
            foreach (LineItem line in lines ?? new List<LineItem>())
            {
                line.LineItemID = line.LineItemID ?? Guid.NewGuid();
                decimal amount = line.LineAmount ?? Math.Round((line.Quantity ?? 1) * (line.UnitAmount ?? 0) * (1 - (line.DiscountRate ?? 0) / 100m), 2);
                decimal rate = (TaxRates.FirstOrDefault(t => t.TaxType == line.TaxType)?.EffectiveRate ?? 0) / 100m;
                decimal lineTax;
                if (amountTypes == LineAmountTypes.NoTax)
                    lineTax = 0;
                else if (amountTypes == LineAmountTypes.Inclusive)
                    lineTax = Math.Round(amount - amount / (1 + rate), 2);
                else
                    lineTax = Math.Round(amount * rate, 2);
                line.LineAmount = amount;
                line.TaxAmount = line.TaxAmount ?? lineTax;
                subTotal += amountTypes == LineAmountTypes.Inclusive ? amount - line.TaxAmount.Value : amount;
                tax += line.TaxAmount.Value;
            }
        }

        private static string NextNumber(IEnumerable<string> used, string prefix)
        {
            int max = used.Where(n => n != null && n.StartsWith(prefix)).Select(n => int.TryParse(n.Substring(prefix.Length), out int v) ? v : 0).DefaultIfEmpty(0).Max();
            return prefix + (max + 1).ToString("0000", CultureInfo.InvariantCulture);
        }

        internal Invoice AddInvoice(Invoice invoice)
        {
            invoice.Contact = Copy(Resolve(invoice.Contact, invoice.Type == Invoice.TypeEnum.ACCREC));
            invoice.InvoiceID = Guid.NewGuid();
            invoice.Status = invoice.Status ?? Invoice.StatusEnum.DRAFT;
            invoice.Date = invoice.Date ?? DateTime.Today;
            invoice.CurrencyCode = invoice.CurrencyCode ?? Organisation.BaseCurrency;
            invoice.LineAmountTypes = invoice.LineAmountTypes ?? LineAmountTypes.Exclusive;
            if (string.IsNullOrEmpty(invoice.InvoiceNumber) && invoice.Type == Invoice.TypeEnum.ACCREC)
                invoice.InvoiceNumber = NextNumber(Invoices.Where(i => i.Type == Invoice.TypeEnum.ACCREC).Select(i => i.InvoiceNumber), "INV-");
            Total(invoice.LineItems, invoice.LineAmountTypes, out decimal sub, out decimal tax);
            invoice.SubTotal = sub;
            invoice.TotalTax = tax;
            invoice.Total = sub + tax;
            invoice.AmountPaid = 0;
            invoice.AmountCredited = 0;
            invoice.AmountDue = invoice.Total;
            invoice.UpdatedDateUTC = DateTime.UtcNow;
            Invoices.Add(invoice);
            return Copy(invoice);
        }

        internal CreditNote AddCreditNote(CreditNote note)
        {
            note.Contact = Copy(Resolve(note.Contact, note.Type == CreditNote.TypeEnum.ACCRECCREDIT));
            note.CreditNoteID = Guid.NewGuid();
            note.Status = note.Status ?? CreditNote.StatusEnum.DRAFT;
            note.Date = note.Date ?? DateTime.Today;
            note.CurrencyCode = note.CurrencyCode ?? Organisation.BaseCurrency;
            note.LineAmountTypes = note.LineAmountTypes ?? LineAmountTypes.Exclusive;
            if (string.IsNullOrEmpty(note.CreditNoteNumber) && note.Type == CreditNote.TypeEnum.ACCRECCREDIT)
                note.CreditNoteNumber = NextNumber(CreditNotes.Select(c => c.CreditNoteNumber), "CN-");
            Total(note.LineItems, note.LineAmountTypes, out decimal sub, out decimal tax);
            note.SubTotal = sub;
            note.TotalTax = tax;
            note.Total = sub + tax;
            note.RemainingCredit = note.Total;
            note.UpdatedDateUTC = DateTime.UtcNow;
            CreditNotes.Add(note);
            return Copy(note);
        }

        internal PurchaseOrder AddPurchaseOrder(PurchaseOrder order)
        {
            order.Contact = Copy(Resolve(order.Contact, false));
            order.PurchaseOrderID = Guid.NewGuid();
            order.Status = order.Status ?? PurchaseOrder.StatusEnum.DRAFT;
            order.Date = order.Date ?? DateTime.Today;
            order.CurrencyCode = order.CurrencyCode ?? Organisation.BaseCurrency;
            order.LineAmountTypes = order.LineAmountTypes ?? LineAmountTypes.Exclusive;
            if (string.IsNullOrEmpty(order.PurchaseOrderNumber))
                order.PurchaseOrderNumber = NextNumber(PurchaseOrders.Select(p => p.PurchaseOrderNumber), "PO-");
            Total(order.LineItems, order.LineAmountTypes, out decimal sub, out decimal tax);
            order.SubTotal = sub;
            order.TotalTax = tax;
            order.Total = sub + tax;
            order.UpdatedDateUTC = DateTime.UtcNow;
            PurchaseOrders.Add(order);
            return Copy(order);
        }

        /// <summary>
        /// Aged receivables (or payables) of one contact: a header row, a section with a row per
        /// approved document still owing and a summary row of totals.
        /// </summary>
        internal ReportWithRows AgedReport(Guid contactId, bool receivables, DateTime date)
        {
            Contact contact = Contacts.FirstOrDefault(c => c.ContactID == contactId);
            if (contact == null)
                throw new ApiException(404, "Error calling Xero: The resource you're looking for cannot be found", "{\"Message\":\"Contact not found\"}");
            Invoice.TypeEnum invoiceType = receivables ? Invoice.TypeEnum.ACCREC : Invoice.TypeEnum.ACCPAY;
            CreditNote.TypeEnum creditType = receivables ? CreditNote.TypeEnum.ACCRECCREDIT : CreditNote.TypeEnum.ACCPAYCREDIT;
            bool Approved(string status) => status == "AUTHORISED" || status == "SUBMITTED";
            var documents = Invoices.Where(i => i.Contact.ContactID == contactId && i.Type == invoiceType && Approved(i.Status.ToString()) && (i.AmountDue ?? 0) != 0 && i.Date <= date)
                .Select(i => new { i.Date, Number = i.InvoiceNumber, Due = i.DueDate ?? i.Date, Amount = i.AmountDue ?? 0 })
                .Concat(CreditNotes.Where(n => n.Contact.ContactID == contactId && n.Type == creditType && Approved(n.Status.ToString()) && (n.RemainingCredit ?? 0) != 0 && n.Date <= date)
                .Select(n => new { n.Date, Number = n.CreditNoteNumber, Due = n.Date, Amount = -(n.RemainingCredit ?? 0) }))
                .OrderBy(d => d.Date).ToList();
            string[] titles = { "Date", "Reference", "Due Date", "Current", "< 1 Month", "1 Month", "2 Months", "3 Months", "Older", "Total" };
            List<ReportRow> rows = new List<ReportRow>();
            decimal[] sums = new decimal[7];
            foreach (var d in documents)
            {
                int months = ((date.Year - d.Due.Value.Year) * 12) + date.Month - d.Due.Value.Month;
                int column = d.Due.Value >= date ? 0 : Math.Min(months + 1, 5);
                decimal[] cells = new decimal[7];
                cells[column] = d.Amount;
                cells[6] = d.Amount;
                for (int c = 0; c < 7; c++) sums[c] += cells[c];
                rows.Add(new ReportRow
                {
                    RowType = RowType.Row,
                    Cells = new[] { d.Date.Value.ToString("yyyy-MM-dd"), d.Number, d.Due.Value.ToString("yyyy-MM-dd") }.Concat(cells.Select(v => v.ToString("0.00", CultureInfo.InvariantCulture))).Select(v => new ReportCell { Value = v }).ToList()
                });
            }
            rows.Add(new ReportRow
            {
                RowType = RowType.SummaryRow,
                Cells = new[] { "Total", "", "" }.Concat(sums.Select(v => v.ToString("0.00", CultureInfo.InvariantCulture))).Select(v => new ReportCell { Value = v }).ToList()
            });
            return new ReportWithRows
            {
                Reports = new List<ReportWithRow>
                {
                    new ReportWithRow
                    {
                        ReportID = receivables ? "AgedReceivablesByContact" : "AgedPayablesByContact",
                        ReportName = receivables ? "Aged Receivables By Contact" : "Aged Payables By Contact",
                        ReportType = receivables ? "AgedReceivablesByContact" : "AgedPayablesByContact",
                        ReportTitles = new List<string> { receivables ? "Invoices" : "Bills", contact.Name, Organisation.Name, "As at " + date.ToString("d MMMM yyyy", CultureInfo.InvariantCulture) },
                        ReportDate = date.ToString("d MMMM yyyy", CultureInfo.InvariantCulture),
                        UpdatedDateUTC = DateTime.UtcNow,
                        Rows = new List<ReportRows>
                        {
                            new ReportRows { RowType = RowType.Header, Cells = titles.Select(t => new ReportCell { Value = t }).ToList() },
                            new ReportRows { RowType = RowType.Section, Title = "", Rows = rows }
                        }
                    }
                }
            };
        }
    }
}
