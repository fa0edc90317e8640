// Stand-in for Xero.NetStandard.OAuth2 (the Xero accounting API client), which can't be restored
// here, and for the Garrora namespace of it that the code uses (Garrora.cs). Only the members the
// Xero2 provider calls. AccountingApi (AccountingApi.cs) carries each call out against an
// in-memory Xero organisation per tenant that keeps what is posted and answers queries from it.
using System;
using System.Collections.Generic;

namespace Xero.NetStandard.OAuth2.Model.Accounting
{
    /// <summary>
    /// Only these twenty codes exist in this stub, while the library's CurrencyCode lists many
    /// more, so a code not named here cannot be parsed or assigned.
    /// </summary>
    public enum CurrencyCode { AED, AUD, CAD, CHF, CNY, CZK, DKK, EUR, GBP, HKD, HUF, INR, JPY, NOK, NZD, PLN, SEK, SGD, USD, ZAR }
    public enum LineAmountTypes { Exclusive, Inclusive, NoTax }
    public enum RowType { Header, Section, Row, SummaryRow }

    public class ValidationError
    {
        public string Message { get; set; }
    }

    public class Address
    {
        public enum AddressTypeEnum { POBOX, STREET, DELIVERY }

        public AddressTypeEnum? AddressType { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string AttentionTo { get; set; }
    }

    public class AddressForOrganisation
    {
        public enum AddressTypeEnum { POBOX, STREET, DELIVERY }

        public AddressTypeEnum? AddressType { get; set; }
        public string AddressLine1 { get; set; }
        public string AddressLine2 { get; set; }
        public string AddressLine3 { get; set; }
        public string AddressLine4 { get; set; }
        public string City { get; set; }
        public string Region { get; set; }
        public string PostalCode { get; set; }
        public string Country { get; set; }
        public string AttentionTo { get; set; }
    }

    public class Phone
    {
        public enum PhoneTypeEnum { DEFAULT, DDI, MOBILE, FAX, OFFICE }

        public PhoneTypeEnum? PhoneType { get; set; }
        public string PhoneNumber { get; set; }
        public string PhoneAreaCode { get; set; }
        public string PhoneCountryCode { get; set; }
    }

    public class ContactPerson
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public bool? IncludeInEmails { get; set; }
    }

    public class Balances
    {
        public AccountsBalance AccountsReceivable { get; set; }
        public AccountsBalance AccountsPayable { get; set; }
    }

    public class AccountsBalance
    {
        public decimal? Outstanding { get; set; }
        public decimal? Overdue { get; set; }
    }

    public class Contact
    {
        public enum ContactStatusEnum { ACTIVE, ARCHIVED, GDPRREQUEST }

        public Guid? ContactID { get; set; }
        public string ContactNumber { get; set; }
        public string AccountNumber { get; set; }
        public ContactStatusEnum? ContactStatus { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public string SkypeUserName { get; set; }
        public List<ContactPerson> ContactPersons { get; set; }
        public string BankAccountDetails { get; set; }
        public string TaxNumber { get; set; }
        public string AccountsReceivableTaxType { get; set; }
        public string AccountsPayableTaxType { get; set; }
        public List<Address> Addresses { get; set; }
        public List<Phone> Phones { get; set; }
        public bool? IsSupplier { get; set; }
        public bool? IsCustomer { get; set; }
        public CurrencyCode? DefaultCurrency { get; set; }
        public DateTime? UpdatedDateUTC { get; set; }
        public string Website { get; set; }
        public Balances Balances { get; set; }
        public bool? HasValidationErrors { get; set; }
        public List<ValidationError> ValidationErrors { get; set; }
    }

    public class Contacts
    {
        public List<Contact> _Contacts { get; set; }
    }

    public class LineItemTracking
    {
        public Guid? TrackingCategoryID { get; set; }
        public Guid? TrackingOptionID { get; set; }
        public string Name { get; set; }
        public string Option { get; set; }
    }

    public class LineItem
    {
        public Guid? LineItemID { get; set; }
        public string Description { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? UnitAmount { get; set; }
        public string ItemCode { get; set; }
        public string AccountCode { get; set; }
        public string TaxType { get; set; }
        public decimal? TaxAmount { get; set; }
        public decimal? LineAmount { get; set; }
        public decimal? DiscountRate { get; set; }
        public List<LineItemTracking> Tracking { get; set; }
    }

    public class Allocation
    {
        public Invoice Invoice { get; set; }
        public decimal Amount { get; set; }
        public DateTime Date { get; set; }
    }

    public class Invoice
    {
        public enum TypeEnum { ACCPAY, ACCPAYCREDIT, APOVERPAYMENT, APPREPAYMENT, ACCREC, ACCRECCREDIT, AROVERPAYMENT, ARPREPAYMENT }
        public enum StatusEnum { DRAFT, SUBMITTED, DELETED, AUTHORISED, PAID, VOIDED }

        public TypeEnum? Type { get; set; }
        public Contact Contact { get; set; }
        public List<LineItem> LineItems { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DueDate { get; set; }
        public LineAmountTypes? LineAmountTypes { get; set; }
        public string InvoiceNumber { get; set; }
        public string Reference { get; set; }
        public Guid? BrandingThemeID { get; set; }
        public string Url { get; set; }
        public CurrencyCode? CurrencyCode { get; set; }
        public decimal? CurrencyRate { get; set; }
        public StatusEnum? Status { get; set; }
        public bool? SentToContact { get; set; }
        public DateTime? ExpectedPaymentDate { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? TotalTax { get; set; }
        public decimal? Total { get; set; }
        public Guid? InvoiceID { get; set; }
        public decimal? AmountDue { get; set; }
        public decimal? AmountPaid { get; set; }
        public decimal? AmountCredited { get; set; }
        public DateTime? UpdatedDateUTC { get; set; }
        public bool? HasErrors { get; set; }
        public List<ValidationError> ValidationErrors { get; set; }
        public List<ValidationError> Warnings { get; set; }
    }

    public class Invoices
    {
        public List<Invoice> _Invoices { get; set; }
    }

    public class CreditNote
    {
        public enum TypeEnum { ACCPAYCREDIT, ACCRECCREDIT }
        public enum StatusEnum { DRAFT, SUBMITTED, DELETED, AUTHORISED, PAID, VOIDED }

        public TypeEnum? Type { get; set; }
        public Contact Contact { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DueDate { get; set; }
        public StatusEnum? Status { get; set; }
        public LineAmountTypes? LineAmountTypes { get; set; }
        public List<LineItem> LineItems { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? TotalTax { get; set; }
        public decimal? Total { get; set; }
        public CurrencyCode? CurrencyCode { get; set; }
        public decimal? CurrencyRate { get; set; }
        public Guid? CreditNoteID { get; set; }
        public string CreditNoteNumber { get; set; }
        public string Reference { get; set; }
        public bool? SentToContact { get; set; }
        public decimal? RemainingCredit { get; set; }
        public List<Allocation> Allocations { get; set; }
        public Guid? BrandingThemeID { get; set; }
        public DateTime? UpdatedDateUTC { get; set; }
        public bool? HasErrors { get; set; }
        public List<ValidationError> ValidationErrors { get; set; }
        public List<ValidationError> Warnings { get; set; }
    }

    public class CreditNotes
    {
        public List<CreditNote> _CreditNotes { get; set; }
    }

    public class PurchaseOrder
    {
        public enum StatusEnum { DRAFT, SUBMITTED, AUTHORISED, BILLED, DELETED }

        public Contact Contact { get; set; }
        public List<LineItem> LineItems { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public LineAmountTypes? LineAmountTypes { get; set; }
        public string PurchaseOrderNumber { get; set; }
        public string Reference { get; set; }
        public Guid? BrandingThemeID { get; set; }
        public CurrencyCode? CurrencyCode { get; set; }
        public StatusEnum? Status { get; set; }
        public bool? SentToContact { get; set; }
        public string DeliveryAddress { get; set; }
        public string AttentionTo { get; set; }
        public string Telephone { get; set; }
        public string DeliveryInstructions { get; set; }
        public DateTime? ExpectedArrivalDate { get; set; }
        public Guid? PurchaseOrderID { get; set; }
        public decimal? CurrencyRate { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? TotalTax { get; set; }
        public decimal? Total { get; set; }
        public DateTime? UpdatedDateUTC { get; set; }
        public bool? HasErrors { get; set; }
        public List<ValidationError> ValidationErrors { get; set; }
        public List<ValidationError> Warnings { get; set; }
    }

    public class PurchaseOrders
    {
        public List<PurchaseOrder> _PurchaseOrders { get; set; }
    }

    public enum AccountType { BANK, CURRENT, CURRLIAB, DEPRECIATN, DIRECTCOSTS, EQUITY, EXPENSE, FIXED, INVENTORY, LIABILITY, NONCURRENT, OTHERINCOME, OVERHEADS, PREPAYMENT, REVENUE, SALES, TERMLIAB, PAYG }

    public class Account
    {
        public enum StatusEnum { ACTIVE, ARCHIVED, DELETED }
        public enum ClassEnum { ASSET, EQUITY, EXPENSE, LIABILITY, REVENUE }

        public string Code { get; set; }
        public string Name { get; set; }
        public Guid? AccountID { get; set; }
        public AccountType? Type { get; set; }
        public string BankAccountNumber { get; set; }
        public StatusEnum? Status { get; set; }
        public string Description { get; set; }
        public string TaxType { get; set; }
        public bool? EnablePaymentsToAccount { get; set; }
        public ClassEnum? Class { get; set; }
    }

    public class Accounts
    {
        public List<Account> _Accounts { get; set; }
    }

    public class Currency
    {
        public CurrencyCode? Code { get; set; }
        public string Description { get; set; }
    }

    public class Currencies
    {
        public List<Currency> _Currencies { get; set; }
    }

    public class Purchase
    {
        public decimal? UnitPrice { get; set; }
        public string AccountCode { get; set; }
        public string COGSAccountCode { get; set; }
        public string TaxType { get; set; }
    }

    public class Item
    {
        public string Code { get; set; }
        public string InventoryAssetAccountCode { get; set; }
        public string Name { get; set; }
        public bool? IsSold { get; set; }
        public bool? IsPurchased { get; set; }
        public string Description { get; set; }
        public string PurchaseDescription { get; set; }
        public Purchase PurchaseDetails { get; set; }
        public Purchase SalesDetails { get; set; }
        public bool? IsTrackedAsInventory { get; set; }
        public decimal? TotalCostPool { get; set; }
        public decimal? QuantityOnHand { get; set; }
        public DateTime? UpdatedDateUTC { get; set; }
        public Guid? ItemID { get; set; }
    }

    public class Items
    {
        public List<Item> _Items { get; set; }
    }

    public class TaxComponent
    {
        public string Name { get; set; }
        public decimal? Rate { get; set; }
    }

    public class TaxRate
    {
        public enum StatusEnum { ACTIVE, DELETED, ARCHIVED, PENDING }

        public string Name { get; set; }
        public string TaxType { get; set; }
        public List<TaxComponent> TaxComponents { get; set; }
        public StatusEnum? Status { get; set; }
        public string ReportTaxType { get; set; }
        public decimal? DisplayTaxRate { get; set; }
        public decimal? EffectiveRate { get; set; }
        public bool? CanApplyToAssets { get; set; }
        public bool? CanApplyToEquity { get; set; }
        public bool? CanApplyToExpenses { get; set; }
        public bool? CanApplyToLiabilities { get; set; }
        public bool? CanApplyToRevenue { get; set; }
    }

    public class TaxRates
    {
        public List<TaxRate> _TaxRates { get; set; }
    }

    public class TrackingOption
    {
        public enum StatusEnum { ACTIVE, ARCHIVED, DELETED }

        public Guid? TrackingOptionID { get; set; }
        public string Name { get; set; }
        public StatusEnum? Status { get; set; }
        public Guid? TrackingCategoryID { get; set; }
    }

    public class TrackingCategory
    {
        public enum StatusEnum { ACTIVE, ARCHIVED, DELETED }

        public Guid? TrackingCategoryID { get; set; }
        public Guid? TrackingOptionID { get; set; }
        public string Name { get; set; }
        public string Option { get; set; }
        public StatusEnum? Status { get; set; }
        public List<TrackingOption> Options { get; set; }
    }

    public class TrackingCategories
    {
        public List<TrackingCategory> _TrackingCategories { get; set; }
    }

    public class Organisation
    {
        public Guid? OrganisationID { get; set; }
        public string APIKey { get; set; }
        public string Name { get; set; }
        public string LegalName { get; set; }
        public bool? PaysTax { get; set; }
        public CurrencyCode? BaseCurrency { get; set; }
        public string CountryCode { get; set; }
        public string ShortCode { get; set; }
        public string TaxNumber { get; set; }
        public string Timezone { get; set; }
        public string RegistrationNumber { get; set; }
        public string LineOfBusiness { get; set; }
        public string OrganisationType { get; set; }
        public bool? IsDemoCompany { get; set; }
        public int? FinancialYearEndDay { get; set; }
        public int? FinancialYearEndMonth { get; set; }
        public DateTime? PeriodLockDate { get; set; }
        public DateTime? EndOfYearLockDate { get; set; }
        public DateTime? CreatedDateUTC { get; set; }
        public List<AddressForOrganisation> Addresses { get; set; }
        public List<Phone> Phones { get; set; }
    }

    public class Organisations
    {
        public List<Organisation> _Organisations { get; set; }
    }

    public class ReportAttribute
    {
        public string Id { get; set; }
        public string Value { get; set; }
    }

    public class ReportCell
    {
        public string Value { get; set; }
        public List<ReportAttribute> Attributes { get; set; }
    }

    public class ReportRow
    {
        public RowType? RowType { get; set; }
        public string Title { get; set; }
        public List<ReportCell> Cells { get; set; }
    }

    public class ReportRows
    {
        public RowType? RowType { get; set; }
        public string Title { get; set; }
        public List<ReportCell> Cells { get; set; }
        public List<ReportRow> Rows { get; set; }
    }

    public class ReportWithRow
    {
        public string ReportID { get; set; }
        public string ReportName { get; set; }
        public string ReportTitle { get; set; }
        public string ReportType { get; set; }
        public List<string> ReportTitles { get; set; }
        public string ReportDate { get; set; }
        public List<ReportRows> Rows { get; set; }
        public DateTime? UpdatedDateUTC { get; set; }
    }

    public class ReportWithRows
    {
        public List<ReportWithRow> Reports { get; set; }
    }
}

namespace Xero.NetStandard.OAuth2.Client
{
    /// <summary>An API call that failed: the HTTP status and the response body.</summary>
    public class ApiException : Exception
    {
        public ApiException(int errorCode, string message, object errorContent = null) : base(message)
        {
            ErrorCode = errorCode;
            // Any non-string error content is stored as its JSON text here, and null becomes the
            // text "null". The library's ApiException stores the content exactly as it was passed.
            ErrorContent = errorContent as string ?? Newtonsoft.Json.JsonConvert.SerializeObject(errorContent);
        }

        public int ErrorCode { get; set; }
        public dynamic ErrorContent { get; private set; }
    }
}
