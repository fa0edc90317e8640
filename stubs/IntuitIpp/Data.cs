// Stand-in for the Intuit IPP .NET SDK v3: the QuickBooks Online entities the QBO provider reads
// and writes (see Services.cs). Plain data holders with the SDK's "...Specified" flags.
using System;

namespace Intuit.Ipp.Data
{
    /// <summary>
    /// The SDK's LineDetailTypeEnum has more members than these, such as JournalEntryLineDetail and
    /// DepositLineDetail, so lines of those kinds can't be built against this stub.
    /// </summary>
    public enum LineDetailTypeEnum { PaymentLineDetail, DiscountLineDetail, TaxLineDetail, SalesItemLineDetail, SubTotalLineDetail, ItemBasedExpenseLineDetail, AccountBasedExpenseLineDetail, GroupLineDetail, DescriptionOnly }
    public enum ItemTypeEnum { Assembly, Fixed, Group, Inventory, NonInventory, Other, Payment, Service, Subtotal, Discount, Tax, TaxGroup, Category }
    public enum ItemChoiceType { UnitPrice, RatePercent, MarkupInfo, PriceLevelRef }
    public enum ItemsChoiceType { DayOfMonthDue, DiscountDayOfMonth, DiscountDays, DiscountPercent, DueDays, DueNextMonthDays }
    public enum GlobalTaxCalculationEnum { TaxExcluded, TaxInclusive, NotApplicable }
    public enum CustomFieldTypeEnum { BooleanType, DateType, NumberType, StringType }
    /// <summary>
    /// This enum lacks the SDK's NonPosting account type, so an account of that type can't be
    /// stored or queried here.
    /// </summary>
    public enum AccountTypeEnum { Bank, OtherCurrentAsset, FixedAsset, OtherAsset, AccountsReceivable, Equity, Expense, OtherExpense, CostofGoodsSold, AccountsPayable, CreditCard, LongTermLiability, OtherCurrentLiability, Income, OtherIncome }
    public enum AccountClassificationEnum { Asset, Equity, Expense, Liability, Revenue }
    public enum TaxRateDisplayTypeEnum { ReadOnly, HideInTransactionForms, HideInPrintForms, HideInAll }
    public enum TaxTypeApplicablityEnum { Sales, Purchase, Adjustment, InputAdjustment, OutputAdjustment, Other }
    public enum EntityStatusEnum { Pending, InProgress, SyncError, Synchronized, Deleted, Voided }

    public class ModificationMetaData
    {
        public DateTime CreateTime { get; set; }
        public DateTime LastUpdatedTime { get; set; }
    }

    public class IntuitEntity
    {
        public string Id { get; set; }
        public string SyncToken { get; set; }
        public ModificationMetaData MetaData { get; set; }
        public string domain { get; set; }
        public EntityStatusEnum status { get; set; }
        public bool statusSpecified { get; set; }
        public bool sparse { get; set; }
        public bool sparseSpecified { get; set; }
        public CustomField[] CustomField { get; set; }
    }

    public class ReferenceType
    {
        public string Value { get; set; }
        public string name { get; set; }
        public string type { get; set; }
    }

    public class PhysicalAddress
    {
        public string Id { get; set; }
        public string Line1 { get; set; }
        public string Line2 { get; set; }
        public string Line3 { get; set; }
        public string Line4 { get; set; }
        public string Line5 { get; set; }
        public string City { get; set; }
        public string Country { get; set; }
        public string CountryCode { get; set; }
        public string CountrySubDivisionCode { get; set; }
        public string PostalCode { get; set; }
    }

    public class TelephoneNumber
    {
        public string FreeFormNumber { get; set; }
    }

    public class EmailAddress
    {
        public string Address { get; set; }
    }

    public class WebSiteAddress
    {
        public string URI { get; set; }
    }

    public class CustomField
    {
        public string DefinitionId { get; set; }
        public string Name { get; set; }
        public CustomFieldTypeEnum Type { get; set; }
        public object AnyIntuitObject { get; set; }
        public string StringValue { get { return AnyIntuitObject as string; } set { AnyIntuitObject = value; } }
    }

    /// <summary>
    /// Customer here carries only part of the SDK's Customer: members such as Job, BillWithParent
    /// and PaymentMethodRef are absent, so code that sets them won't compile against this stub.
    /// </summary>
    public class Customer : IntuitEntity
    {
        public string DisplayName { get; set; }
        public string CompanyName { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Title { get; set; }
        public string PrintOnCheckName { get; set; }
        public bool Active { get; set; } = true;
        public bool ActiveSpecified { get; set; } = true;
        public TelephoneNumber PrimaryPhone { get; set; }
        public TelephoneNumber AlternatePhone { get; set; }
        public TelephoneNumber Mobile { get; set; }
        public TelephoneNumber Fax { get; set; }
        public EmailAddress PrimaryEmailAddr { get; set; }
        public WebSiteAddress WebAddr { get; set; }
        public PhysicalAddress BillAddr { get; set; }
        public PhysicalAddress ShipAddr { get; set; }
        public PhysicalAddress[] OtherAddr { get; set; }
        public ReferenceType ParentRef { get; set; }
        public int Level { get; set; }
        public bool LevelSpecified { get; set; }
        public string Notes { get; set; }
        public string ResaleNum { get; set; }
        public string PrimaryTaxIdentifier { get; set; }
        public ReferenceType SalesTermRef { get; set; }
        public ReferenceType DefaultTaxCodeRef { get; set; }
        public ReferenceType CurrencyRef { get; set; }
        public bool Taxable { get; set; }
        public bool TaxableSpecified { get; set; }
        public decimal Balance { get; set; }
        public bool BalanceSpecified { get; set; }
    }

    public class Vendor : IntuitEntity
    {
        public string DisplayName { get; set; }
        public string CompanyName { get; set; }
        public string GivenName { get; set; }
        public string FamilyName { get; set; }
        public string Title { get; set; }
        public string PrintOnCheckName { get; set; }
        public bool Active { get; set; } = true;
        public bool ActiveSpecified { get; set; } = true;
        public TelephoneNumber PrimaryPhone { get; set; }
        public TelephoneNumber AlternatePhone { get; set; }
        public TelephoneNumber Mobile { get; set; }
        public TelephoneNumber Fax { get; set; }
        public EmailAddress PrimaryEmailAddr { get; set; }
        public WebSiteAddress WebAddr { get; set; }
        public PhysicalAddress BillAddr { get; set; }
        public PhysicalAddress ShipAddr { get; set; }
        public PhysicalAddress[] OtherAddr { get; set; }
        public string TaxIdentifier { get; set; }
        public string AcctNum { get; set; }
        public ReferenceType TermRef { get; set; }
        public ReferenceType CurrencyRef { get; set; }
        public decimal Balance { get; set; }
        public bool BalanceSpecified { get; set; }
    }

    public class Item : IntuitEntity
    {
        public string Name { get; set; }
        public string Sku { get; set; }
        public string Description { get; set; }
        public string PurchaseDesc { get; set; }
        public bool Active { get; set; } = true;
        public bool ActiveSpecified { get; set; } = true;
        public ItemTypeEnum Type { get; set; }
        public bool TypeSpecified { get; set; }
        public decimal UnitPrice { get; set; }
        public bool UnitPriceSpecified { get; set; }
        public decimal PurchaseCost { get; set; }
        public bool PurchaseCostSpecified { get; set; }
        public decimal QtyOnHand { get; set; }
        public bool QtyOnHandSpecified { get; set; }
        public decimal ReorderPoint { get; set; }
        public bool ReorderPointSpecified { get; set; }
        public bool TrackQtyOnHand { get; set; }
        public bool TrackQtyOnHandSpecified { get; set; }
        public bool Taxable { get; set; }
        public bool TaxableSpecified { get; set; }
        public ReferenceType IncomeAccountRef { get; set; }
        public ReferenceType ExpenseAccountRef { get; set; }
        public ReferenceType AssetAccountRef { get; set; }
        public ReferenceType SalesTaxCodeRef { get; set; }
        public ReferenceType PurchaseTaxCodeRef { get; set; }
    }

    public class Account : IntuitEntity
    {
        public string Name { get; set; }
        public string AcctNum { get; set; }
        public string FullyQualifiedName { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; } = true;
        public bool ActiveSpecified { get; set; } = true;
        public AccountTypeEnum AccountType { get; set; }
        public bool AccountTypeSpecified { get; set; }
        public string AccountSubType { get; set; }
        public AccountClassificationEnum Classification { get; set; }
        public bool ClassificationSpecified { get; set; }
    }

    public class TaxRateDetail
    {
        public ReferenceType TaxRateRef { get; set; }
        public TaxTypeApplicablityEnum TaxTypeApplicable { get; set; }
        public bool TaxTypeApplicableSpecified { get; set; }
        public int TaxOrder { get; set; }
        public bool TaxOrderSpecified { get; set; }
    }

    public class TaxRateList
    {
        public TaxRateDetail[] TaxRateDetail { get; set; }
    }

    public class TaxCode : IntuitEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; } = true;
        public bool ActiveSpecified { get; set; } = true;
        public bool Taxable { get; set; }
        public bool TaxableSpecified { get; set; }
        public bool TaxGroup { get; set; }
        public bool TaxGroupSpecified { get; set; }
        public TaxRateList SalesTaxRateList { get; set; }
        public TaxRateList PurchaseTaxRateList { get; set; }
    }

    public class TaxRate : IntuitEntity
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public bool Active { get; set; } = true;
        public bool ActiveSpecified { get; set; } = true;
        public decimal RateValue { get; set; }
        public bool RateValueSpecified { get; set; }
        public ReferenceType AgencyRef { get; set; }
        public ReferenceType TaxReturnLineRef { get; set; }
        public TaxRateDisplayTypeEnum DisplayType { get; set; }
        public bool DisplayTypeSpecified { get; set; }
    }

    public class Term : IntuitEntity
    {
        public string Name { get; set; }
        public bool Active { get; set; } = true;
        public bool ActiveSpecified { get; set; } = true;
        public object[] AnyIntuitObjects { get; set; }
        public ItemsChoiceType[] ItemsElementName { get; set; }
    }

    public class CompanyInfo : IntuitEntity
    {
        public string CompanyName { get; set; }
        public string LegalName { get; set; }
        public string Country { get; set; }
        public PhysicalAddress CompanyAddr { get; set; }
        public EmailAddress Email { get; set; }
        public TelephoneNumber PrimaryPhone { get; set; }
        public NameValue[] NameValue { get; set; }
        public MonthEnum TaxYearStartMonth { get; set; }
        public bool TaxYearStartMonthSpecified { get; set; }
    }

    public class NameValue
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }

    public class SalesItemLineDetail
    {
        public ReferenceType ItemRef { get; set; }
        public ReferenceType ClassRef { get; set; }
        public ReferenceType TaxCodeRef { get; set; }
        public decimal Qty { get; set; }
        public bool QtySpecified { get; set; }
        public object AnyIntuitObject { get; set; }
        public ItemChoiceType ItemElementName { get; set; }
        public DateTime ServiceDate { get; set; }
        public bool ServiceDateSpecified { get; set; }
        public decimal TaxInclusiveAmt { get; set; }
        public bool TaxInclusiveAmtSpecified { get; set; }
    }

    public class ItemBasedExpenseLineDetail
    {
        public ReferenceType ItemRef { get; set; }
        public ReferenceType CustomerRef { get; set; }
        public ReferenceType ClassRef { get; set; }
        public ReferenceType TaxCodeRef { get; set; }
        public decimal Qty { get; set; }
        public bool QtySpecified { get; set; }
        public object AnyIntuitObject { get; set; }
        public ItemChoiceType ItemElementName { get; set; }
        public decimal TaxInclusiveAmt { get; set; }
        public bool TaxInclusiveAmtSpecified { get; set; }
    }

    public class AccountBasedExpenseLineDetail
    {
        public ReferenceType AccountRef { get; set; }
        public ReferenceType CustomerRef { get; set; }
        public ReferenceType ClassRef { get; set; }
        public ReferenceType TaxCodeRef { get; set; }
        public decimal TaxAmount { get; set; }
        public bool TaxAmountSpecified { get; set; }
        public decimal TaxInclusiveAmt { get; set; }
        public bool TaxInclusiveAmtSpecified { get; set; }
    }

    public class TaxLineDetail
    {
        public ReferenceType TaxRateRef { get; set; }
        public bool PercentBased { get; set; }
        public bool PercentBasedSpecified { get; set; }
        public decimal TaxPercent { get; set; }
        public bool TaxPercentSpecified { get; set; }
        public decimal NetAmountTaxable { get; set; }
        public bool NetAmountTaxableSpecified { get; set; }
        public bool TaxInclusiveAmount { get; set; }
        public bool TaxInclusiveAmountSpecified { get; set; }
    }

    /// <summary>
    /// The SDK's Line also has LinkedTxn, which ties a line to another transaction, for example a
    /// payment line to the invoice it pays; this stub has no such member.
    /// </summary>
    public class Line
    {
        public string Id { get; set; }
        public string LineNum { get; set; }
        public string Description { get; set; }
        public decimal Amount { get; set; }
        public bool AmountSpecified { get; set; }
        public LineDetailTypeEnum DetailType { get; set; }
        public bool DetailTypeSpecified { get; set; }
        public object AnyIntuitObject { get; set; }
    }

    public class TxnTaxDetail
    {
        public ReferenceType TxnTaxCodeRef { get; set; }
        public decimal TotalTax { get; set; }
        public bool TotalTaxSpecified { get; set; }
        public Line[] TaxLine { get; set; }
    }

    public class Transaction : IntuitEntity
    {
        public string DocNumber { get; set; }
        public DateTime TxnDate { get; set; }
        public bool TxnDateSpecified { get; set; }
        public string PrivateNote { get; set; }
        public Line[] Line { get; set; }
        public TxnTaxDetail TxnTaxDetail { get; set; }
        public ReferenceType CurrencyRef { get; set; }
        public decimal ExchangeRate { get; set; }
        public bool ExchangeRateSpecified { get; set; }
        public GlobalTaxCalculationEnum GlobalTaxCalculation { get; set; }
        public bool GlobalTaxCalculationSpecified { get; set; }
        public decimal TotalAmt { get; set; }
        public bool TotalAmtSpecified { get; set; }
        public ReferenceType DepartmentRef { get; set; }
    }

    public class SalesTransaction : Transaction
    {
        public ReferenceType CustomerRef { get; set; }
        public MemoRef CustomerMemo { get; set; }
        public PhysicalAddress BillAddr { get; set; }
        public PhysicalAddress ShipAddr { get; set; }
        public EmailAddress BillEmail { get; set; }
        public ReferenceType SalesTermRef { get; set; }
        public DateTime DueDate { get; set; }
        public bool DueDateSpecified { get; set; }
        public decimal Balance { get; set; }
        public bool BalanceSpecified { get; set; }
        public bool AutoDocNumber { get; set; }
        public bool AutoDocNumberSpecified { get; set; }
        public bool ApplyTaxAfterDiscount { get; set; }
        public bool ApplyTaxAfterDiscountSpecified { get; set; }
    }

    public class MemoRef
    {
        public string Value { get; set; }
    }

    public class Invoice : SalesTransaction
    {
    }

    public class CreditMemo : SalesTransaction
    {
        public decimal RemainingCredit { get; set; }
        public bool RemainingCreditSpecified { get; set; }
    }

    public class PurchaseByVendor : Transaction
    {
        public ReferenceType VendorRef { get; set; }
        public ReferenceType APAccountRef { get; set; }
        public PhysicalAddress VendorAddr { get; set; }
        public PhysicalAddress ShipAddr { get; set; }
        public string Memo { get; set; }
    }

    public class Bill : PurchaseByVendor
    {
        public ReferenceType SalesTermRef { get; set; }
        public DateTime DueDate { get; set; }
        public bool DueDateSpecified { get; set; }
        public decimal Balance { get; set; }
        public bool BalanceSpecified { get; set; }
    }

    public class VendorCredit : PurchaseByVendor
    {
    }

    public class PurchaseOrder : PurchaseByVendor
    {
        public string POEmail { get; set; }
        public DateTime DueDate { get; set; }
        public bool DueDateSpecified { get; set; }
        public PurchaseOrderStatusEnum POStatus { get; set; }
        public bool POStatusSpecified { get; set; }
    }

    public enum MonthEnum { January, February, March, April, May, June, July, August, September, October, November, December }

    public enum PurchaseOrderStatusEnum { Open, Closed }
}
