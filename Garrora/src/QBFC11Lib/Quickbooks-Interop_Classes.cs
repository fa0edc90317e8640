using System;
using System.Runtime.InteropServices;

namespace QBFC11Lib
{
  /// <summary>
  /// An item non-inventory return.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0882-9FE4-4569-9181-A9D7E0155907")]
  public interface IItemNonInventoryRet : IQBBase
  {
    /// <summary>
    /// The ListID identifies the item in later requests and references.
    /// </summary>
    [DispId(4)]
    IQBIDType ListID { [return: MarshalAs(UnmanagedType.Interface)] [DispId(4)] get; }
    [DispId(8)]
    IQBStringType Name { [return: MarshalAs(UnmanagedType.Interface)] [DispId(8)] get; }
    [DispId(14)]
    IQBBaseRef UnitOfMeasureSetRef { [return: MarshalAs(UnmanagedType.Interface)] [DispId(14)] get; }
    [DispId(16)]
    IQBBaseRef SalesTaxCodeRef { [return: MarshalAs(UnmanagedType.Interface)] [DispId(16)] get; }
    /// <summary>
    /// This property tells which of the sales or purchase forms applies to the item.
    /// </summary>
    [DispId(17)]
    IORSalesPurchase ORSalesPurchase { [return: MarshalAs(UnmanagedType.Interface)] [DispId(17)] get; }
  }
  /// <summary>
  /// An item sales tax return.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0492-9FE4-4569-9181-A9D7E0155907")]
  public interface IItemSalesTaxRet : IQBBase
  {
    [DispId(4)]
    IQBIDType ListID { [return: MarshalAs(UnmanagedType.Interface)] [DispId(4)] get; }
    [DispId(10)]
    IQBStringType ItemDesc { [return: MarshalAs(UnmanagedType.Interface)] [DispId(10)] get; }
    [DispId(11)]
    IQBPercentType TaxRate { [return: MarshalAs(UnmanagedType.Interface)] [DispId(11)] get; }
  }
  /// <summary>
  /// A list of item sales tax returns.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D1081-9FE4-4569-9181-A9D7E0155907")]
  public interface IItemSalesTaxRetList : IQBBase
  {
    /// <summary>
    /// Read entries with GetAt only for an index below Count. An empty result list reports a Count
    /// of zero.
    /// </summary>
    [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] IItemSalesTaxRet GetAt ([In] int index);
    [DispId(5)]
    int Count { get; }
  }
  /// <summary>
  /// The request MsgSet, holding the requests to be sent to QuickBooks.
  /// </summary>
  [ComImport]
  [GuidAttribute("8A1EDEA1-0825-45D5-A1C3-FB633E29F20E")]
  public interface IMsgSetRequest
  {
    /// <summary>
    /// Each member is bound by its DispId, so these numbers must match the type library for the
    /// GUID above. A changed number calls a different request or fails at run time.
    /// </summary>
    [DispId(1)]
    IAttributesRqSet Attributes { [return: MarshalAs(UnmanagedType.Interface)] [DispId(1)] get; }
    /// <summary>
    /// Clears the requests held in the request MsgSet.
    /// </summary>
    [DispId(2)]
    void ClearRequests();
    /// <summary>
    /// Each Append call adds one new request to this set and returns that request's builder. The
    /// caller fills in the builder before the set is sent. The DispIds are not contiguous, so keep
    /// each one exactly as the type library gives it.
    /// </summary>
    [DispId(29)] [return: MarshalAs(UnmanagedType.Interface)] IVendorQuery AppendVendorQueryRq();
    [DispId(32)] [return: MarshalAs(UnmanagedType.Interface)] ICurrencyQuery AppendCurrencyQueryRq();
    [DispId(66)] [return: MarshalAs(UnmanagedType.Interface)] IInvoiceAdd AppendInvoiceAddRq();
    [DispId(77)] [return: MarshalAs(UnmanagedType.Interface)] IAccountQuery AppendAccountQueryRq();
    [DispId(85)] [return: MarshalAs(UnmanagedType.Interface)] IInvoiceQuery AppendInvoiceQueryRq();
    [DispId(123)] [return: MarshalAs(UnmanagedType.Interface)] IItemSalesTaxQuery AppendItemSalesTaxQueryRq();
    [DispId(124)] [return: MarshalAs(UnmanagedType.Interface)] ICustomerQuery AppendCustomerQueryRq();
    [DispId(158)] [return: MarshalAs(UnmanagedType.Interface)] ISalesTaxCodeQuery AppendSalesTaxCodeQueryRq();
    [DispId(184)] [return: MarshalAs(UnmanagedType.Interface)] ICustomerAdd AppendCustomerAddRq();
    [DispId(202)] [return: MarshalAs(UnmanagedType.Interface)] IItemQuery AppendItemQueryRq();
    [DispId(226)] [return: MarshalAs(UnmanagedType.Interface)] IVendorAdd AppendVendorAddRq();
  }
  /// <summary>
  /// The response MsgSet, holding the responses returned by QuickBooks.
  /// </summary>
  [ComImport]
  [GuidAttribute("1E546C0B-6351-4DCA-9BCC-87334D8B9563")]
  public interface IMsgSetResponse
  {
    /// <summary>
    /// Responses are read through this list after the request set is processed.
    /// </summary>
    [DispId(2)]
    IResponseList ResponseList { [return: MarshalAs(UnmanagedType.Interface)] [DispId(2)] get; }
  }
  /// <summary>
  /// An OR DateRange filter.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0213-9FE4-4569-9181-A9D7E0155907")]
  public interface IORDateRangeFilter : IQBBase
  {
    /// <summary>
    /// The transaction date range is reached through this OR wrapper rather than set on the query
    /// directly.
    /// </summary>
    [DispId(5)]
    ITxnDateRangeFilter TxnDateRangeFilter { [return: MarshalAs(UnmanagedType.Interface)] [DispId(5)] get; }
  }
  /// <summary>
  /// An OR type of add invoice line function.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0202-9FE4-4569-9181-A9D7E0155907")]
  public interface IORInvoiceLineAdd : IQBBase
  {
    [DispId(4)]
    IInvoiceLineAdd InvoiceLineAdd { [return: MarshalAs(UnmanagedType.Interface)] [DispId(4)] get; }
  }
  /// <summary>
  /// An OR type of list of add invoice line functions.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D1019-9FE4-4569-9181-A9D7E0155907")]
  public interface IORInvoiceLineAddList : IQBBase
  {
    /// <summary>
    /// Append adds one OR line to the invoice and returns it, so calling it twice adds two lines.
    /// Fill in the returned line's InvoiceLineAdd before adding the next line.
    /// </summary>
    [DispId(6)] [return: MarshalAs(UnmanagedType.Interface)] IORInvoiceLineAdd Append();
  }
  /// <summary>
  /// An OR indicating which type of invoice query filter is used in the search.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0217-9FE4-4569-9181-A9D7E0155907")]
  public interface IORInvoiceQuery : IQBBase
  {
    /// <summary>
    /// An invoice query narrows its search through this filter property.
    /// </summary>
    [DispId(7)]
    IInvoiceFilter InvoiceFilter { [return: MarshalAs(UnmanagedType.Interface)] [DispId(7)] get; }
  }
  /// <summary>
  /// A list of item search returns.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0969-9FE4-4569-9181-A9D7E0155907")]
  public interface IORItemRetList : IQBBase
  {
    /// <summary>
    /// Same access rule as the sales tax list: keep the index below Count.
    /// </summary>
    [DispId(4)] [return: MarshalAs(UnmanagedType.Interface)] IORItemRet GetAt ([In] int index);
    [DispId(5)]
    int Count { get; }
  }
  /// <summary>
  /// An OR type of price return.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0149-9FE4-4569-9181-A9D7E0155907")]
  public interface IORPrice : IQBBase
  {
    /// <summary>
    /// The price is reached through this OR wrapper.
    /// </summary>
    [DispId(4)]
    IQBPriceType Price { [return: MarshalAs(UnmanagedType.Interface)] [DispId(4)] get; }
  }
  /// <summary>
  /// An OR indicating if the item is used for sales or purchase, or both.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0148-9FE4-4569-9181-A9D7E0155907")]
  public interface IORSalesPurchase : IQBBase
  {
    /// <summary>
    /// This is an OR element, so the item carries either SalesOrPurchase or SalesAndPurchase. Check
    /// which one applies before reading its fields.
    /// </summary>
    [DispId(4)]
    ISalesOrPurchase SalesOrPurchase { [return: MarshalAs(UnmanagedType.Interface)] [DispId(4)] get; }
    [DispId(5)]
    ISalesAndPurchase SalesAndPurchase { [return: MarshalAs(UnmanagedType.Interface)] [DispId(5)] get; }
  }
  /// <summary>
  /// An OR TxnDateRangeFilter filter.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0209-9FE4-4569-9181-A9D7E0155907")]
  public interface IORTxnDateRangeFilter : IQBBase
  {
    /// <summary>
    /// This OR branch picks a date filter for the transaction date range.
    /// </summary>
    [DispId(4)]
    ITxnDateFilter TxnDateFilter { [return: MarshalAs(UnmanagedType.Interface)] [DispId(4)] get; }
  }
  /// <summary>
  /// A datatype representing an amount.
  /// </summary>
  [ComImport]
  [GuidAttribute("DEFD7754-3AC3-4675-9B26-96461514BD6A")]
  public interface IQBAmountType : IBasicPropertyType
  {
    /// <summary>
    /// The amount is passed as a double, unlike IQBFloatType, which takes a float.
    /// </summary>
    [DispId(5)] void SetValue ([In] double val);
  }
  /// <summary>
  /// This is an interface for representing reference objects.
  /// </summary>
  [ComImport]
  [GuidAttribute("9E437AB1-7B32-48B0-B8C3-287D4AE5103C")]
  public interface IQBBaseRef : IQBBase
  {
    /// <summary>
    /// The list ID of the referenced object.
    /// </summary>
    [DispId(4)]
    IQBIDType ListID { [return: MarshalAs(UnmanagedType.Interface)] [DispId(4)] get; }
    /// <summary>
    /// The full name of the referenced object.
    /// </summary>
    [DispId(5)]
    IQBStringType FullName { [return: MarshalAs(UnmanagedType.Interface)] [DispId(5)] get; }
  }
  /// <summary>
  /// A datatype representing a boolean.
  /// </summary>
  [ComImport]
  [GuidAttribute("E277BA4A-B575-4455-81A4-9A1F61700133")]
  public interface IQBBoolType : IBasicPropertyType
  {
    /// <summary>
    /// Sets a bool property value.
    /// </summary>
    [DispId(5)]
    void SetValue([In] bool val);
  }
  /// <summary>
  /// QuickBooks can also handle date-times.  Use this interface to<br></br> handle this datatype.
  /// </summary>
  [ComImport]
  [GuidAttribute("485CCCCA-9772-48A8-89A1-8BFFB22018DA")]
  public interface IQBDateType : IBasicPropertyType
  {
    /// <summary>
    /// The DateTime is marshalled to a COM date value when this setter is called.
    /// </summary>
    [DispId(5)] void SetValue ([In] System.DateTime val);
  }
  /// <summary>
  /// A datatype representing an account type enumeration.
  /// </summary>
  [ComImport]
  [GuidAttribute("C53D0109-9FE4-4569-9181-A9D7E0155907")]
  public interface IQBENAccountTypeType : IBasicPropertyType
  {
    /// <summary>
    /// This returns the enum value itself, not a wrapper, so compare it against ENAccountType
    /// members.
    /// </summary>
    [DispId(6)] ENAccountType GetValue ();
  }
  /// <summary>
  /// QuickBooks can handle float datatypes, represented by instances of this interface.
  /// </summary>
  [ComImport]
  [GuidAttribute("5D4B1621-9472-488E-961A-99CCD6794230")]
  public interface IQBFloatType : IBasicPropertyType
  {
    /// <summary>
    /// Only single precision is accepted here, so a double must be narrowed by the caller before
    /// this call.
    /// </summary>
    [DispId(5)] void SetValue ([In] float val);
  }
  /// <summary>
  /// A datatype representing an ID.
  /// </summary>
  [ComImport]
  [GuidAttribute("688B5C87-CD69-4F0A-842B-BFB310AF12DC")]
  public interface IQBIDType : IBasicPropertyType
  {
    /// <summary>
    /// The ID is marshalled as a COM BSTR in both directions, and the getter returns a managed
    /// string.
    /// </summary>
    [DispId(5)] void SetValue ([In, MarshalAs(UnmanagedType.BStr)] string val);
    [DispId(6)] [return: MarshalAs(UnmanagedType.BStr)] string GetValue ();
  }
  /// <summary>
  /// A datatype to represent an int.
  /// </summary>
  [ComImport]
  [GuidAttribute("108CE9A1-F1B4-4D2C-8C9E-034AD54710A7")]
  public interface IQBIntType : IBasicPropertyType
  {
    /// <summary>
    /// This returns a plain int, and this interface declares no setter.
    /// </summary>
    [DispId(6)] int GetValue ();
  }

  // The declarations below complete the interop with the members that the accounts provider calls.
  // They carry no COM identity: the session manager beside this file is a local stand-in for the
  // QuickBooks desktop host, and these are answered by its managed objects.

  /// <summary>
  /// The base of every QBFC object.
  /// </summary>
  public interface IQBBase
  {
  }
  /// <summary>
  /// The base of every single-value datatype.
  /// </summary>
  public interface IBasicPropertyType : IQBBase
  {
  }
  /// <summary>
  /// A datatype representing a string.
  /// </summary>
  public interface IQBStringType : IBasicPropertyType
  {
    void SetValue(string val);
    string GetValue();
  }
  /// <summary>
  /// A datatype representing a quantity.
  /// </summary>
  public interface IQBQuanType : IBasicPropertyType
  {
    void SetValue(double val);
  }
  /// <summary>
  /// A datatype representing a price, read through GetValue on the value itself.
  /// </summary>
  public interface IQBPriceType : IBasicPropertyType
  {
  }
  /// <summary>
  /// A datatype representing a percentage, read through GetValue on the value itself.
  /// </summary>
  public interface IQBPercentType : IBasicPropertyType
  {
  }
  /// <summary>
  /// A list of strings, such as the elements a query asks to be returned.
  /// </summary>
  public interface IBSTRList
  {
    void Add(string val);
  }
  /// <summary>
  /// What happens to the rest of a request set when one request fails.
  /// </summary>
  public enum ENRqOnError
  {
    roeStop,
    roeContinue
  }
  /// <summary>
  /// How a session opens the company file.
  /// </summary>
  public enum ENOpenMode
  {
    omDontCare
  }
  /// <summary>
  /// The kind of a response, one for each kind of request.
  /// </summary>
  public enum ENResponseType
  {
    rtAccountQueryRs,
    rtCurrencyQueryRs,
    rtCustomerAddRs,
    rtCustomerQueryRs,
    rtInvoiceAddRs,
    rtInvoiceQueryRs,
    rtItemQueryRs,
    rtItemSalesTaxQueryRs,
    rtSalesTaxCodeQueryRs,
    rtVendorAddRs,
    rtVendorQueryRs
  }
  /// <summary>
  /// The type of an account.
  /// </summary>
  public enum ENAccountType
  {
    atBank
  }
  /// <summary>
  /// The attributes of a request set.
  /// </summary>
  public interface IAttributesRqSet
  {
    ENRqOnError OnError { get; set; }
  }
  /// <summary>
  /// The list of responses of a request set, one for each request, in the order sent.
  /// </summary>
  public interface IResponseList
  {
    IResponse GetAt(int index);
    int Count { get; }
  }
  /// <summary>
  /// One response. Detail holds the returned object or list (null when nothing is returned); a
  /// status code of 0 is success, a positive one a warning or error named by StatusSeverity.
  /// </summary>
  public interface IResponse
  {
    object Detail { get; }
    IQBIntType Type { get; }
    int StatusCode { get; }
    string StatusSeverity { get; }
    string StatusMessage { get; }
  }
  /// <summary>
  /// A postal address as sent in an add request.
  /// </summary>
  public interface IAddress : IQBBase
  {
    IQBStringType Addr1 { get; }
    IQBStringType Addr2 { get; }
    IQBStringType Addr3 { get; }
    IQBStringType Addr4 { get; }
    IQBStringType PostalCode { get; }
  }
  /// <summary>
  /// A postal address as returned, formatted as five lines.
  /// </summary>
  public interface IAddressBlock : IQBBase
  {
    IQBStringType Addr1 { get; }
    IQBStringType Addr2 { get; }
    IQBStringType Addr3 { get; }
    IQBStringType Addr4 { get; }
    IQBStringType Addr5 { get; }
  }
  public interface IVendorQuery : IQBBase
  {
  }
  public interface ICurrencyQuery : IQBBase
  {
  }
  public interface IAccountQuery : IQBBase
  {
  }
  public interface IItemSalesTaxQuery : IQBBase
  {
  }
  public interface ICustomerQuery : IQBBase
  {
  }
  public interface ISalesTaxCodeQuery : IQBBase
  {
  }
  public interface IItemQuery : IQBBase
  {
  }
  /// <summary>
  /// An invoice query request.
  /// </summary>
  public interface IInvoiceQuery : IQBBase
  {
    IQBBoolType IncludeLineItems { get; }
    IQBBoolType IncludeLinkedTxns { get; }
    IBSTRList IncludeRetElementList { get; }
    IORInvoiceQuery ORInvoiceQuery { get; }
  }
  public interface IInvoiceFilter : IQBBase
  {
    IORDateRangeFilter ORDateRangeFilter { get; }
  }
  public interface ITxnDateRangeFilter : IQBBase
  {
    IORTxnDateRangeFilter ORTxnDateRangeFilter { get; }
  }
  /// <summary>
  /// Transactions dated up to ToTxnDate.
  /// </summary>
  public interface ITxnDateFilter : IQBBase
  {
    IQBDateType ToTxnDate { get; }
  }
  /// <summary>
  /// An invoice add request.
  /// </summary>
  public interface IInvoiceAdd : IQBBase
  {
    IQBBaseRef CustomerRef { get; }
    IQBDateType TxnDate { get; }
    IQBStringType RefNumber { get; }
    IAddress BillAddress { get; }
    IAddress ShipAddress { get; }
    IQBBoolType IsPending { get; }
    IQBStringType PONumber { get; }
    IQBStringType Memo { get; }
    IQBFloatType ExchangeRate { get; }
    IORInvoiceLineAddList ORInvoiceLineAddList { get; }
  }
  public interface IInvoiceLineAdd : IQBBase
  {
    IQBBaseRef ItemRef { get; }
    IQBStringType Desc { get; }
    IQBQuanType Quantity { get; }
    IQBAmountType Amount { get; }
    IQBStringType Other1 { get; }
    IQBStringType Other2 { get; }
  }
  public interface IInvoiceRet : IQBBase
  {
    IQBStringType RefNumber { get; }
    IQBDateType TimeCreated { get; }
  }
  public interface IInvoiceRetList : IQBBase
  {
    IInvoiceRet GetAt(int index);
    int Count { get; }
  }
  /// <summary>
  /// A customer add request.
  /// </summary>
  public interface ICustomerAdd : IQBBase
  {
    IQBStringType Name { get; }
    IAddress BillAddress { get; }
    IAddress ShipAddress { get; }
    IQBStringType Phone { get; }
    IQBStringType Fax { get; }
    IQBStringType Contact { get; }
    IQBBoolType IsActive { get; }
    IQBStringType TaxRegistrationNumber { get; }
  }
  /// <summary>
  /// A customer return. Fields the company file does not hold are null.
  /// </summary>
  public interface ICustomerRet : IQBBase
  {
    IQBIDType ListID { get; }
    IQBStringType Name { get; }
    IQBBaseRef ParentRef { get; }
    IQBIntType Sublevel { get; }
    IQBStringType Salutation { get; }
    IQBStringType FirstName { get; }
    IQBStringType LastName { get; }
    IAddressBlock BillAddressBlock { get; }
    IQBStringType Phone { get; }
    IQBStringType AltPhone { get; }
    IQBStringType Fax { get; }
    IQBStringType Email { get; }
    IQBStringType Contact { get; }
    IQBAmountType TotalBalance { get; }
    IQBBaseRef SalesTaxCodeRef { get; }
    IQBBaseRef ItemSalesTaxRef { get; }
    IQBStringType Notes { get; }
  }
  public interface ICustomerRetList : IQBBase
  {
    ICustomerRet GetAt(int index);
    int Count { get; }
  }
  /// <summary>
  /// A vendor (supplier) add request.
  /// </summary>
  public interface IVendorAdd : IQBBase
  {
    IQBStringType Name { get; }
    IAddress VendorAddress { get; }
    IQBStringType Phone { get; }
    IQBStringType Fax { get; }
    IQBStringType Contact { get; }
    IQBBoolType IsActive { get; }
    IQBStringType TaxRegistrationNumber { get; }
  }
  public interface IVendorRet : IQBBase
  {
    IQBIDType ListID { get; }
    IQBStringType Name { get; }
    IAddressBlock VendorAddressBlock { get; }
    IQBStringType Phone { get; }
    IQBStringType Fax { get; }
    IQBStringType Contact { get; }
    IQBStringType TaxRegistrationNumber { get; }
  }
  public interface IVendorRetList : IQBBase
  {
    IVendorRet GetAt(int index);
    int Count { get; }
  }
  public interface IAccountRet : IQBBase
  {
    IQBStringType Name { get; }
    IQBStringType AccountNumber { get; }
    IQBENAccountTypeType AccountType { get; }
  }
  public interface IAccountRetList : IQBBase
  {
    IAccountRet GetAt(int index);
    int Count { get; }
  }
  public interface ICurrencyRet : IQBBase
  {
    IQBIDType ListID { get; }
    IQBStringType Name { get; }
    IQBStringType CurrencyCode { get; }
  }
  public interface ICurrencyRetList : IQBBase
  {
    ICurrencyRet GetAt(int index);
    int Count { get; }
  }
  /// <summary>
  /// One item of an item query; only the member for the item's own type is set.
  /// </summary>
  public interface IORItemRet : IQBBase
  {
    IItemServiceRet ItemServiceRet { get; }
    IItemInventoryRet ItemInventoryRet { get; }
  }
  public interface IItemServiceRet : IQBBase
  {
    IQBIDType ListID { get; }
    IQBStringType Name { get; }
    IQBStringType FullName { get; }
    IQBBoolType IsActive { get; }
    IQBBaseRef UnitOfMeasureSetRef { get; }
    IQBBaseRef SalesTaxCodeRef { get; }
    IORSalesPurchase ORSalesPurchase { get; }
  }
  public interface IItemInventoryRet : IQBBase
  {
    IQBIDType ListID { get; }
    IQBStringType Name { get; }
    IQBBaseRef UnitOfMeasureSetRef { get; }
    IQBBaseRef SalesTaxCodeRef { get; }
    IQBPriceType SalesPrice { get; }
    IQBBaseRef IncomeAccountRef { get; }
    IQBQuanType QuantityOnHand { get; }
    IQBQuanType QuantityOnSalesOrder { get; }
  }
  public interface ISalesOrPurchase : IQBBase
  {
    IQBStringType Desc { get; }
    IORPrice ORPrice { get; }
    IQBBaseRef AccountRef { get; }
  }
  public interface ISalesAndPurchase : IQBBase
  {
  }
}
