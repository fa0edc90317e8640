// Stand-in for Xero.Api (the Xero API SDK for private OAuth1 applications), which can't be
// restored here. Only the members Garrora's Xero providers call: the organisation and address
// contracts, and their coded values.
using System;

namespace Xero.Api.Core.Model.Types
{
    public enum AddressType { PoBox, Street, Delivery }
    public enum PhoneType { Default, DDI, Mobile, Fax, Office }
    public enum InvoiceType { AccountsPayable, AccountsReceivable }
    public enum CreditNoteType { AccountsPayable, AccountsReceivable }
    public enum LineAmountType { Exclusive, Inclusive, NoTax }
    public enum AccountType { Bank, Current, CurrentLiability, Depreciation, DirectCosts, Equity, Expense, Fixed, Inventory, Liability, NonCurrent, OtherIncome, Overheads, Prepayment, Revenue, Sales, TermLiability, PayAsYouGo }
}

namespace Xero.Api.Core.Model
{
    using Xero.Api.Core.Model.Types;

    public interface IAddress
    {
        AddressType AddressType { get; set; }
        string AddressLine1 { get; set; }
        string AddressLine2 { get; set; }
        string AddressLine3 { get; set; }
        string AddressLine4 { get; set; }
        string City { get; set; }
        string Region { get; set; }
        string PostalCode { get; set; }
        string Country { get; set; }
        string AttentionTo { get; set; }
    }

    public interface IOrganisation
    {
        string Name { get; set; }
        string LegalName { get; set; }
        string ShortCode { get; set; }
        bool? PaysTax { get; set; }
        string OrganisationType { get; set; }
        bool? IsDemoCompany { get; set; }
        string BaseCurrency { get; set; }
        string ApiKey { get; set; }
        string CountryCode { get; set; }
        string TaxNumber { get; set; }
        int? FinancialYearEndDay { get; set; }
        int? FinancialYearEndMonth { get; set; }
        DateTime? PeriodLockDate { get; set; }
        DateTime? EndOfYearLockDate { get; set; }
        DateTime? CreatedDateUtc { get; set; }
        string Timezone { get; set; }
        string LineOfBusiness { get; set; }
        string RegistrationNumber { get; set; }
    }
}

namespace Xero.Api.Core.Model.Status
{
    public enum InvoiceStatus { Draft, Submitted, Deleted, Authorised, Paid, Voided }
    public enum PurchaseOrderStatus { Draft, Submitted, Authorised, Billed, Deleted }
    public enum ContactStatus { Active, Archived }
    public enum TaxRateStatus { Active, Deleted, Archived, Pending }
    public enum AccountStatus { Active, Archived }
}

namespace Xero.Api.Infrastructure.Model
{
    using System.Collections.Generic;
    using Xero.Api.Infrastructure;

    public class ValidationError
    {
        public string Message { get; set; }
    }

    public class Warning
    {
        public string Message { get; set; }
    }

    /// <summary>A document the API validates: its outcome, errors and warnings come back on it.</summary>
    public abstract class HasUpdatedDate
    {
        public DateTime UpdatedDateUtc { get; set; }
    }

    public abstract class CoreData : HasUpdatedDate
    {
        public ValidationStatus? ValidationStatus { get; set; }
        public List<ValidationError> Errors { get; set; }
        public List<ValidationError> ValidationErrors { get; set; }
        public List<Warning> Warnings { get; set; }
    }
}

namespace Xero.Api.Common
{
    public interface IHasId
    {
        Guid Id { get; set; }
    }
}

namespace Xero.Api.Core.Model
{
    using System.Collections.Generic;
    using Xero.Api.Common;
    using Xero.Api.Core.Model.Status;
    using Xero.Api.Core.Model.Types;
    using Xero.Api.Infrastructure;
    using Xero.Api.Infrastructure.Model;

    public class Address : IAddress
    {
        public AddressType AddressType { get; set; }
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
        public PhoneType PhoneType { get; set; }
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

    public class Contact : CoreData, IHasId
    {
        public Guid Id { get; set; }
        public string ContactNumber { get; set; }
        public string AccountNumber { get; set; }
        public ContactStatus? ContactStatus { get; set; }
        public string Name { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string EmailAddress { get; set; }
        public List<ContactPerson> ContactPersons { get; set; }
        public string TaxNumber { get; set; }
        public string DefaultCurrency { get; set; }
        public List<Address> Addresses { get; set; }
        public List<Phone> Phones { get; set; }
        public bool? IsSupplier { get; set; }
        public bool? IsCustomer { get; set; }
        public bool? IsArchived => ContactStatus == Status.ContactStatus.Archived;
    }

    public class ItemTrackingCategory
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Option { get; set; }
    }

    public class ItemTracking : List<ItemTrackingCategory>
    {
    }

    public class LineItem
    {
        public Guid LineItemId { get; set; }
        public string Description { get; set; }
        public decimal? Quantity { get; set; }
        public decimal? UnitAmount { get; set; }
        public string ItemCode { get; set; }
        public string AccountCode { get; set; }
        public string TaxType { get; set; }
        public decimal? TaxAmount { get; set; }
        public decimal? LineAmount { get; set; }
        public decimal? DiscountRate { get; set; }
        public ItemTracking Tracking { get; set; }
    }

    public interface IOrderDocument
    {
        string Number { get; set; }
        DateTime? Date { get; set; }
        Contact Contact { get; set; }
        string CurrencyCode { get; set; }
        decimal? CurrencyRate { get; set; }
        List<LineItem> LineItems { get; set; }
        LineAmountType LineAmountTypes { get; set; }
        string Reference { get; set; }
        ValidationStatus? ValidationStatus { get; set; }
        List<ValidationError> Errors { get; set; }
        List<Warning> Warnings { get; set; }
    }

    public class Invoice : CoreData, IHasId, IOrderDocument
    {
        public Guid Id { get; set; }
        public InvoiceType Type { get; set; }
        public Contact Contact { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DueDate { get; set; }
        public InvoiceStatus Status { get; set; }
        public LineAmountType LineAmountTypes { get; set; }
        public List<LineItem> LineItems { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? TotalTax { get; set; }
        public decimal? Total { get; set; }
        public string CurrencyCode { get; set; }
        public decimal? CurrencyRate { get; set; }
        public string Number { get; set; }
        public string Reference { get; set; }
        public decimal? AmountDue { get; set; }
        public decimal? AmountPaid { get; set; }
        public bool? SentToContact { get; set; }
    }

    public class CreditNote : CoreData, IHasId, IOrderDocument
    {
        public Guid Id { get; set; }
        public CreditNoteType Type { get; set; }
        public Contact Contact { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DueDate { get; set; }
        public InvoiceStatus Status { get; set; }
        public LineAmountType LineAmountTypes { get; set; }
        public List<LineItem> LineItems { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? TotalTax { get; set; }
        public decimal? Total { get; set; }
        public string CurrencyCode { get; set; }
        public decimal? CurrencyRate { get; set; }
        public string Number { get; set; }
        public string Reference { get; set; }
        public decimal? RemainingCredit { get; set; }
    }

    public class PurchaseOrder : CoreData, IHasId, IOrderDocument
    {
        public Guid Id { get; set; }
        public Contact Contact { get; set; }
        public DateTime? Date { get; set; }
        public DateTime? DeliveryDate { get; set; }
        public PurchaseOrderStatus Status { get; set; }
        public LineAmountType LineAmountTypes { get; set; }
        public List<LineItem> LineItems { get; set; }
        public decimal? SubTotal { get; set; }
        public decimal? TotalTax { get; set; }
        public decimal? Total { get; set; }
        public string CurrencyCode { get; set; }
        public decimal? CurrencyRate { get; set; }
        public string Number { get; set; }
        public string Reference { get; set; }
        public string DeliveryAddress { get; set; }
        public string AttentionTo { get; set; }
        public string Telephone { get; set; }
        public string DeliveryInstructions { get; set; }
    }

    public class ItemDetails
    {
        public decimal? UnitPrice { get; set; }
        public string AccountCode { get; set; }
        public string TaxType { get; set; }
        public string COGSAccountCode { get; set; }
    }

    public class Item : CoreData, IHasId
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string PurchaseDescription { get; set; }
        public ItemDetails SalesDetails { get; set; }
        public ItemDetails PurchaseDetails { get; set; }
        public bool IsTrackedAsInventory { get; set; }
        public decimal? QuantityOnHand { get; set; }
        public bool? IsSold { get; set; }
        public bool? IsPurchased { get; set; }
    }

    public class Account : CoreData, IHasId
    {
        public Guid Id { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public AccountType Type { get; set; }
        public AccountStatus? Status { get; set; }
        public string BankAccountNumber { get; set; }
        public string Description { get; set; }
        public string TaxType { get; set; }
        public string ReportingCode { get; set; }
        public string ReportingCodeName { get; set; }
    }

    public class TaxComponent
    {
        public string Name { get; set; }
        public decimal? Rate { get; set; }
    }

    public class TaxRate : CoreData
    {
        public string Name { get; set; }
        public string TaxType { get; set; }
        public TaxRateStatus Status { get; set; }
        public decimal? DisplayTaxRate { get; set; }
        public decimal? EffectiveRate { get; set; }
        public bool? CanApplyToAssets { get; set; }
        public bool? CanApplyToEquity { get; set; }
        public bool? CanApplyToExpenses { get; set; }
        public bool? CanApplyToLiabilities { get; set; }
        public bool? CanApplyToRevenue { get; set; }
        public List<TaxComponent> TaxComponents { get; set; }
    }

    public class Currency
    {
        public string Code { get; set; }
        public string Description { get; set; }
    }

    public class Option
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
    }

    public class TrackingCategory : IHasId
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Status { get; set; }
        public string Option { get; set; }
        public List<Option> Options { get; set; }
    }

    public class Organisation : IOrganisation
    {
        public string Name { get; set; }
        public string LegalName { get; set; }
        public string ShortCode { get; set; }
        public bool? PaysTax { get; set; }
        public string OrganisationType { get; set; }
        public bool? IsDemoCompany { get; set; }
        public string BaseCurrency { get; set; }
        public string ApiKey { get; set; }
        public string CountryCode { get; set; }
        public string TaxNumber { get; set; }
        public int? FinancialYearEndDay { get; set; }
        public int? FinancialYearEndMonth { get; set; }
        public DateTime? PeriodLockDate { get; set; }
        public DateTime? EndOfYearLockDate { get; set; }
        public DateTime? CreatedDateUtc { get; set; }
        public string Timezone { get; set; }
        public string LineOfBusiness { get; set; }
        public string RegistrationNumber { get; set; }
        public List<IAddress> Addresses { get; set; }
        public List<Phone> Phones { get; set; }
    }
}

namespace Xero.Api.Core.Model.Reports
{
    using System.Collections.Generic;

    public class Cell
    {
        public string Value { get; set; }
    }

    public class Row
    {
        public string RowType { get; set; }
        public string Title { get; set; }
        public List<Cell> Cells { get; set; } = new List<Cell>();
        public List<Row> Rows { get; set; } = new List<Row>();
    }

    public class Report
    {
        public string ReportName { get; set; }
        public List<string> ReportTitles { get; set; }
        public DateTime ReportDate { get; set; }
        public List<Row> Rows { get; set; } = new List<Row>();
    }
}
