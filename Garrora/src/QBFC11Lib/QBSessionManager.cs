// Stand-in for the QuickBooks desktop host behind the QBFC session manager. QuickBooks desktop can't
// be had here, so the session manager keeps a small company file in memory for the life of the
// process: the customers, vendors and invoices that requests add are kept, and queries are answered
// from them. Lists that nothing in the program adds to (accounts, items, sales tax items and codes,
// currencies) are empty, and their queries answer that nothing matched.
using System;
using System.Collections.Generic;
using System.Linq;

namespace QBFC11Lib
{
  /// <summary>
  /// Opens a connection and a session, builds request sets and processes them against the company
  /// file.
  /// </summary>
  public class QBSessionManager
  {
    private const int StatusNoMatch = 1;
    private const int StatusRejected = 2;

    private static readonly List<LedgerCustomer> customers = new List<LedgerCustomer>();
    private static readonly List<LedgerVendor> vendors = new List<LedgerVendor>();
    private static readonly List<LedgerInvoice> invoices = new List<LedgerInvoice>();
    private static int lastListID;

    private bool connected;
    private bool sessionOpen;

    public void OpenConnection(string appID, string appName)
    {
      connected = true;
    }

    /// <summary>
    /// An empty file name means the company file that is open.
    /// </summary>
    public void BeginSession(string qbFile, ENOpenMode openMode)
    {
      if (!connected)
      {
        throw new InvalidOperationException("OpenConnection must be called before BeginSession.");
      }
      sessionOpen = true;
    }

    public IMsgSetRequest CreateMsgSetRequest(string country, short qbXMLMajorVersion, short qbXMLMinorVersion)
    {
      return new MsgSetRequest();
    }

    /// <summary>
    /// Processes the requests in the order they were appended. With roeStop, the requests after
    /// the first one rejected are not processed.
    /// </summary>
    public IMsgSetResponse DoRequests(IMsgSetRequest request)
    {
      if (!sessionOpen)
      {
        throw new InvalidOperationException("BeginSession must be called before DoRequests.");
      }
      MsgSetRequest set = (MsgSetRequest)request;
      ResponseList responses = new ResponseList();
      lock (customers)
      {
        foreach (object rq in set.Requests)
        {
          Response rs = Process(rq);
          responses.Items.Add(rs);
          if (rs.StatusSeverity == "Error" && set.Attributes.OnError == ENRqOnError.roeStop)
          {
            break;
          }
        }
      }
      return new MsgSetResponse { ResponseList = responses };
    }

    public void EndSession()
    {
      sessionOpen = false;
    }

    public void CloseConnection()
    {
      sessionOpen = false;
      connected = false;
    }

    private static Response Process(object rq)
    {
      if (rq is LedgerCustomer customer)
      {
        if (string.IsNullOrEmpty(customer.Name.GetValue()) || customers.Any(c => c.Name.GetValue() == customer.Name.GetValue()))
        {
          return Rejected(ENResponseType.rtCustomerAddRs, "The name \"" + customer.Name.GetValue() + "\" is empty or already in use.");
        }
        customer.ListID.SetValue(NextListID());
        customers.Add(customer);
        return Answer(ENResponseType.rtCustomerAddRs, customer);
      }
      if (rq is LedgerVendor vendor)
      {
        if (string.IsNullOrEmpty(vendor.Name.GetValue()) || vendors.Any(v => v.Name.GetValue() == vendor.Name.GetValue()))
        {
          return Rejected(ENResponseType.rtVendorAddRs, "The name \"" + vendor.Name.GetValue() + "\" is empty or already in use.");
        }
        vendor.ListID.SetValue(NextListID());
        vendors.Add(vendor);
        return Answer(ENResponseType.rtVendorAddRs, vendor);
      }
      if (rq is LedgerInvoice invoice)
      {
        LedgerCustomer owner = customers.FirstOrDefault(c => c.ListID.GetValue() == invoice.CustomerRef.ListID.GetValue());
        if (owner == null)
        {
          return Rejected(ENResponseType.rtInvoiceAddRs, "There is no customer with the ListID \"" + invoice.CustomerRef.ListID.GetValue() + "\".");
        }
        if (invoice.RefNumber.GetValue() == null)
        {
          invoice.RefNumber.SetValue((invoices.Count + 1).ToString());
        }
        invoice.TimeCreated.SetValue(DateTime.Now);
        invoices.Add(invoice);
        // A pending invoice is not yet posted, so it does not count towards the balance.
        if (!invoice.IsPending.GetValue())
        {
          owner.TotalBalance.SetValue(owner.TotalBalance.GetValue() + invoice.Lines.Items.Sum(l => l.Amount.GetValue()));
        }
        return Answer(ENResponseType.rtInvoiceAddRs, invoice);
      }
      if (rq is InvoiceQueryRq query)
      {
        DateTime to = query.ToTxnDate.IsSet ? query.ToTxnDate.GetValue() : DateTime.MaxValue;
        return List(ENResponseType.rtInvoiceQueryRs, invoices.Where(i => i.TxnDate.GetValue() <= to).Cast<IInvoiceRet>());
      }
      ENResponseType kind = ((ListQuery)rq).Kind;
      if (kind == ENResponseType.rtCustomerQueryRs)
      {
        return List(kind, customers.Cast<ICustomerRet>());
      }
      if (kind == ENResponseType.rtVendorQueryRs)
      {
        return List(kind, vendors.Cast<IVendorRet>());
      }
      return List(kind, new object[0]);
    }

    private static string NextListID()
    {
      return (++lastListID).ToString("X8") + "-" + DateTime.UtcNow.Ticks.ToString("X");
    }

    private static Response Answer(ENResponseType type, object detail)
    {
      return new Response(type) { Detail = detail, StatusSeverity = "Info", StatusMessage = "Status OK" };
    }

    private static Response Rejected(ENResponseType type, string message)
    {
      return new Response(type) { StatusCode = StatusRejected, StatusSeverity = "Error", StatusMessage = message };
    }

    private static Response List<T>(ENResponseType type, IEnumerable<T> items)
    {
      RetList<T> list = new RetList<T>(items);
      if (list.Count == 0)
      {
        return new Response(type) { StatusCode = StatusNoMatch, StatusSeverity = "Info", StatusMessage = "A query request did not find a matching object." };
      }
      return Answer(type, list);
    }
  }

  /// <summary>
  /// The requests appended to a set, kept until they are cleared.
  /// </summary>
  internal class MsgSetRequest : IMsgSetRequest, IAttributesRqSet
  {
    internal readonly List<object> Requests = new List<object>();

    public IAttributesRqSet Attributes { get { return this; } }
    public ENRqOnError OnError { get; set; }

    public void ClearRequests() { Requests.Clear(); }

    private T Append<T>(T rq) { Requests.Add(rq); return rq; }

    public IVendorQuery AppendVendorQueryRq() { return Append(new ListQuery(ENResponseType.rtVendorQueryRs)); }
    public ICurrencyQuery AppendCurrencyQueryRq() { return Append(new ListQuery(ENResponseType.rtCurrencyQueryRs)); }
    public IInvoiceAdd AppendInvoiceAddRq() { return Append(new LedgerInvoice()); }
    public IAccountQuery AppendAccountQueryRq() { return Append(new ListQuery(ENResponseType.rtAccountQueryRs)); }
    public IInvoiceQuery AppendInvoiceQueryRq() { return Append(new InvoiceQueryRq()); }
    public IItemSalesTaxQuery AppendItemSalesTaxQueryRq() { return Append(new ListQuery(ENResponseType.rtItemSalesTaxQueryRs)); }
    public ICustomerQuery AppendCustomerQueryRq() { return Append(new ListQuery(ENResponseType.rtCustomerQueryRs)); }
    public ISalesTaxCodeQuery AppendSalesTaxCodeQueryRq() { return Append(new ListQuery(ENResponseType.rtSalesTaxCodeQueryRs)); }
    public ICustomerAdd AppendCustomerAddRq() { return Append(new LedgerCustomer()); }
    public IItemQuery AppendItemQueryRq() { return Append(new ListQuery(ENResponseType.rtItemQueryRs)); }
    public IVendorAdd AppendVendorAddRq() { return Append(new LedgerVendor()); }
  }

  internal class MsgSetResponse : IMsgSetResponse
  {
    public IResponseList ResponseList { get; set; }
  }

  internal class ResponseList : IResponseList
  {
    internal readonly List<IResponse> Items = new List<IResponse>();

    public IResponse GetAt(int index) { return Items[index]; }
    public int Count { get { return Items.Count; } }
  }

  internal class Response : IResponse
  {
    private readonly QBInt type = new QBInt();

    public Response(ENResponseType type) { this.type.SetValue((int)type); }

    public object Detail { get; set; }
    public IQBIntType Type { get { return type; } }
    public int StatusCode { get; set; }
    public string StatusSeverity { get; set; }
    public string StatusMessage { get; set; }
  }

  /// <summary>
  /// A returned list. It implements each typed list interface; a caller reads it through the one
  /// that its request asked for.
  /// </summary>
  internal class RetList<T> : ICustomerRetList, IVendorRetList, IInvoiceRetList
  {
    private readonly List<T> items;

    public RetList(IEnumerable<T> items) { this.items = items.ToList(); }

    public int Count { get { return items.Count; } }
    public T GetAt(int index) { return items[index]; }

    ICustomerRet ICustomerRetList.GetAt(int index) { return (ICustomerRet)items[index]; }
    IVendorRet IVendorRetList.GetAt(int index) { return (IVendorRet)items[index]; }
    IInvoiceRet IInvoiceRetList.GetAt(int index) { return (IInvoiceRet)items[index]; }
  }

  /// <summary>
  /// A query of a whole list, with no filters.
  /// </summary>
  internal class ListQuery : IVendorQuery, ICurrencyQuery, IAccountQuery, IItemSalesTaxQuery, ICustomerQuery, ISalesTaxCodeQuery, IItemQuery
  {
    public ListQuery(ENResponseType kind) { Kind = kind; }

    public ENResponseType Kind { get; }
  }

  /// <summary>
  /// An invoice query. The filter chain down to the date filter is this one object.
  /// </summary>
  internal class InvoiceQueryRq : IInvoiceQuery, IORInvoiceQuery, IInvoiceFilter, IORDateRangeFilter, ITxnDateRangeFilter, IORTxnDateRangeFilter, ITxnDateFilter
  {
    public IQBBoolType IncludeLineItems { get; } = new QBBool();
    public IQBBoolType IncludeLinkedTxns { get; } = new QBBool();
    public IBSTRList IncludeRetElementList { get; } = new BSTRList();
    public IORInvoiceQuery ORInvoiceQuery { get { return this; } }
    public IInvoiceFilter InvoiceFilter { get { return this; } }
    public IORDateRangeFilter ORDateRangeFilter { get { return this; } }
    public ITxnDateRangeFilter TxnDateRangeFilter { get { return this; } }
    public IORTxnDateRangeFilter ORTxnDateRangeFilter { get { return this; } }
    public ITxnDateFilter TxnDateFilter { get { return this; } }
    public QBDate ToTxnDate { get; } = new QBDate();
    IQBDateType ITxnDateFilter.ToTxnDate { get { return ToTxnDate; } }
  }

  internal class BSTRList : IBSTRList
  {
    internal readonly List<string> Items = new List<string>();

    public void Add(string val) { Items.Add(val); }
  }

  /// <summary>
  /// A customer: the add request, and once added, the customer kept in the company file.
  /// </summary>
  internal class LedgerCustomer : ICustomerAdd, ICustomerRet
  {
    public IQBIDType ListID { get; } = new QBText();
    public IQBStringType Name { get; } = new QBText();
    public LedgerAddress BillAddress { get; } = new LedgerAddress();
    public IAddress ShipAddress { get; } = new LedgerAddress();
    public IQBStringType Phone { get; } = new QBText();
    public IQBStringType Fax { get; } = new QBText();
    public IQBStringType Contact { get; } = new QBText();
    public IQBBoolType IsActive { get; } = new QBBool();
    public IQBStringType TaxRegistrationNumber { get; } = new QBText();
    public QBNumber TotalBalance { get; } = new QBNumber();
    public IQBIntType Sublevel { get; } = new QBInt();

    IAddress ICustomerAdd.BillAddress { get { return BillAddress; } }
    IAddressBlock ICustomerRet.BillAddressBlock { get { return BillAddress; } }
    IQBAmountType ICustomerRet.TotalBalance { get { return TotalBalance; } }

    // Nothing that adds a customer sets these, so the company file holds none of them.
    public IQBBaseRef ParentRef { get { return null; } }
    public IQBStringType Salutation { get { return null; } }
    public IQBStringType FirstName { get { return null; } }
    public IQBStringType LastName { get { return null; } }
    public IQBStringType AltPhone { get { return null; } }
    public IQBStringType Email { get { return null; } }
    public IQBBaseRef SalesTaxCodeRef { get { return null; } }
    public IQBBaseRef ItemSalesTaxRef { get { return null; } }
    public IQBStringType Notes { get { return null; } }
  }

  /// <summary>
  /// A vendor: the add request, and once added, the vendor kept in the company file.
  /// </summary>
  internal class LedgerVendor : IVendorAdd, IVendorRet
  {
    public IQBIDType ListID { get; } = new QBText();
    public IQBStringType Name { get; } = new QBText();
    public LedgerAddress VendorAddress { get; } = new LedgerAddress();
    public IQBStringType Phone { get; } = new QBText();
    public IQBStringType Fax { get; } = new QBText();
    public IQBStringType Contact { get; } = new QBText();
    public IQBBoolType IsActive { get; } = new QBBool();
    public IQBStringType TaxRegistrationNumber { get; } = new QBText();

    IAddress IVendorAdd.VendorAddress { get { return VendorAddress; } }
    IAddressBlock IVendorRet.VendorAddressBlock { get { return VendorAddress; } }
  }

  /// <summary>
  /// An invoice: the add request, and once added, the invoice kept in the company file.
  /// </summary>
  internal class LedgerInvoice : IInvoiceAdd, IInvoiceRet
  {
    public IQBBaseRef CustomerRef { get; } = new LedgerRef();
    public QBDate TxnDate { get; } = new QBDate();
    public IQBStringType RefNumber { get; } = new QBText();
    public IAddress BillAddress { get; } = new LedgerAddress();
    public IAddress ShipAddress { get; } = new LedgerAddress();
    public QBBool IsPending { get; } = new QBBool();
    public IQBStringType PONumber { get; } = new QBText();
    public IQBStringType Memo { get; } = new QBText();
    public IQBFloatType ExchangeRate { get; } = new QBFloat();
    public InvoiceLines Lines { get; } = new InvoiceLines();
    public QBDate TimeCreated { get; } = new QBDate();

    IQBDateType IInvoiceAdd.TxnDate { get { return TxnDate; } }
    IQBBoolType IInvoiceAdd.IsPending { get { return IsPending; } }
    IORInvoiceLineAddList IInvoiceAdd.ORInvoiceLineAddList { get { return Lines; } }
    IQBDateType IInvoiceRet.TimeCreated { get { return TimeCreated; } }
  }

  internal class InvoiceLines : IORInvoiceLineAddList
  {
    internal readonly List<InvoiceLine> Items = new List<InvoiceLine>();

    public IORInvoiceLineAdd Append()
    {
      InvoiceLine line = new InvoiceLine();
      Items.Add(line);
      return line;
    }
  }

  internal class InvoiceLine : IORInvoiceLineAdd, IInvoiceLineAdd
  {
    public IInvoiceLineAdd InvoiceLineAdd { get { return this; } }
    public IQBBaseRef ItemRef { get; } = new LedgerRef();
    public IQBStringType Desc { get; } = new QBText();
    public QBNumber Quantity { get; } = new QBNumber();
    public QBNumber Amount { get; } = new QBNumber();
    public IQBStringType Other1 { get; } = new QBText();
    public IQBStringType Other2 { get; } = new QBText();

    IQBQuanType IInvoiceLineAdd.Quantity { get { return Quantity; } }
    IQBAmountType IInvoiceLineAdd.Amount { get { return Amount; } }
  }

  /// <summary>
  /// An address, set as four lines and a postal code and returned as five lines.
  /// </summary>
  internal class LedgerAddress : IAddress, IAddressBlock
  {
    public IQBStringType Addr1 { get; } = new QBText();
    public IQBStringType Addr2 { get; } = new QBText();
    public IQBStringType Addr3 { get; } = new QBText();
    public IQBStringType Addr4 { get; } = new QBText();
    public IQBStringType PostalCode { get; } = new QBText();
    public IQBStringType Addr5 { get { return PostalCode; } }
  }

  internal class LedgerRef : IQBBaseRef
  {
    public IQBIDType ListID { get; } = new QBText();
    public IQBStringType FullName { get; } = new QBText();
  }

  /// <summary>
  /// One value; GetValue is public so that a caller may read it late-bound.
  /// </summary>
  internal class QBValue<T>
  {
    private T value;

    public bool IsSet { get; private set; }

    public void SetValue(T val)
    {
      value = val;
      IsSet = true;
    }

    public T GetValue()
    {
      return value;
    }
  }

  internal class QBText : QBValue<string>, IQBStringType, IQBIDType { }
  internal class QBBool : QBValue<bool>, IQBBoolType { }
  internal class QBDate : QBValue<DateTime>, IQBDateType { }
  internal class QBNumber : QBValue<double>, IQBAmountType, IQBQuanType, IQBPriceType, IQBPercentType { }
  internal class QBFloat : QBValue<float>, IQBFloatType { }
  internal class QBInt : QBValue<int>, IQBIntType { }
}
