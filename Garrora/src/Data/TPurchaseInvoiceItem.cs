/*
 * Represents one line of a purchase invoice. It holds the quantity, unit price, discount, tax and
 * accounts coding, reads and writes its database row, and lazily loads the objects it relates to.
 * Persisted setters run propertyChangeChecks before storing and call afterPropertyChanged after.
 * The pricing setters also call RecalcTax, which sets TaxAmount, and that asks the parent
 * TPurchaseInvoice to refresh its total tax. Each lazily loaded reference is paired with a flag
 * marked GarroraCacheFlag, and that flag must be cleared before the reference is looked up again.
 * The static GetList overloads build SQL, load one object per row, attach the given parent and
 * sort the items by Description.
 */
using System;
using System.Data.Common;
using System.Data.SqlClient;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Garrora.Interfaces;
using Garrora.Accounting;

namespace Garrora.Data
{
  /// <summary>
  /// One line of a purchase invoice. Through the implemented interfaces it can be sorted, linked to
  /// other records, and carry nominal, tax-code and project coding.
  /// </summary>
  public class TPurchaseInvoiceItem : TBase, ISortableItem, IIsLinkable, IHasSage200Nominal, IPurchaseItem, IHasTaxCode, IHasSage50Project
  {
    #region Property Values
    private int _PurchaseInvoiceID;
    private string _PartReference;
    private string _Description;
    private decimal _Quantity;
    /// <summary>
    /// A stored value of zero or less is treated as 1 on read, on write and on load, so TotalNett
    /// never divides by zero.
    /// </summary>
    private int _UnitOfPurchase;
    private decimal _PriceEach;
    private decimal _ItemOrder;
    private decimal _Discount;
    private int _TaxCodeID;
    private decimal _TaxRate;
    private decimal _TaxAmount;
    /// <summary>
    /// Six-decimal tax figure set by RecalcTax before TaxAmount is rounded to two places.
    /// </summary>
    private decimal _TaxAmountNotRounded;
    private int _ProductID;
    /// <summary>
    /// Holds the Total column as last loaded. UpdateSpecific writes the freshly computed TotalNett
    /// to that column, not this field.
    /// </summary>
    private decimal _TotalStored;
    private decimal _QuantityReceived;
    private bool _Accepted;
    private String _SageNominalCode;
    private int _AccountsDepartment;
    private string _Sage200CostCentre;
    private string _Sage200Dept;
    private int _Sage50ProjectId;
    private string _Sage50ProjectRef;
    private string _Sage50ProjectCostCode;
    private int _GroupID;
    private string _Description_PlainText;
    /// <summary>
    /// Cleared whenever Description changes, so the next Description_PlainText read rebuilds the
    /// cached text.
    /// </summary>
    [GarroraCacheFlag]
    private bool Description_PlainText_CACHED;
    private string _Description_Formatted;
    #endregion
    #region Property Definitions
    protected override string GetObjectFriendlyName { get { return FriendlyName; } }
    protected override string GetDatabaseTableName { get { return DatabaseTableName; } }

    public int Sage50ProjectId
    {
      get { return _Sage50ProjectId; }
      set
      {
        // Most persisted setters follow this pattern: the value is stored and afterPropertyChanged
        // is raised only when propertyChangeChecks returns true.
        if (propertyChangeChecks(this, _Sage50ProjectId, value, MethodBase.GetCurrentMethod().Name))
        {
          _Sage50ProjectId = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string Sage50ProjectRef
    {
      get { return _Sage50ProjectRef; }
      set
      {
        if (propertyChangeChecks(this, _Sage50ProjectRef, value, MethodBase.GetCurrentMethod().Name))
        {
          _Sage50ProjectRef = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string Sage50ProjectCostCode
    {
      get { return _Sage50ProjectCostCode; }
      set
      {
        if (propertyChangeChecks(this, _Sage50ProjectCostCode, value, MethodBase.GetCurrentMethod().Name))
        {
          _Sage50ProjectCostCode = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [DatabaseFieldName("Sage200CostCentre")]
    public string Sage200CostCentre
    {
      get { return _Sage200CostCentre; }
      set
      {
        if (propertyChangeChecks(this, _Sage200CostCentre, value, MethodBase.GetCurrentMethod().Name))
        {
          _Sage200CostCentre = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [DatabaseFieldName("Sage200Dept")]
    public string Sage200Dept
    {
      get { return _Sage200Dept; }
      set
      {
        if (propertyChangeChecks(this, _Sage200Dept, value, MethodBase.GetCurrentMethod().Name))
        {
          _Sage200Dept = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [GarroraReportOptions(true, false, "Accounts Department")]
    public int AccountsDepartment
    {
      get
      {
        return _AccountsDepartment;
      }
      set
      {
        // The value is clamped after the change check, so it always ends up in the range 0 to 999.
        // For example, -5 is stored as 0 and 1200 is stored as 999.
        if (propertyChangeChecks(this, _AccountsDepartment, value, MethodBase.GetCurrentMethod().Name))
        {
          if (value < 0)
          {
            value = 0;
          }
          else
            if (value > 999)
          {
            value = 999;
          }
          _AccountsDepartment = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Maps to the SageNominalCode2 column, the same name used by UpdateSpecific and
    /// LoadDataSpecific.
    /// </summary>
    [DatabaseFieldName("SageNominalCode2")]
    [GarroraReportOptions(true, false, "Nominal Code")]
    public string SageNominalCode
    {
      get { return _SageNominalCode; }
      set
      {
        if (propertyChangeChecks(this, _SageNominalCode, value, MethodBase.GetCurrentMethod().Name))
        {
          _SageNominalCode = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Returns the Discount percentage of TotalNett, rounded, or 0 when Discount is zero or
    /// negative. TotalNett is the figure after the discount has been taken off.
    /// </summary>
    public decimal DiscountAmount
    {
      get
      {
        if (Discount > 0)
        {
          return Utilities.Rounding.Round((TotalNett * Discount / 100));
        }
        return 0;
      }
    }

    public decimal QuantityReceived
    {
      get { return _QuantityReceived; }
      set
      {
        if (propertyChangeChecks(this, _QuantityReceived, value, MethodBase.GetCurrentMethod().Name))
        {
          _QuantityReceived = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    /// <summary>
    /// Kept only in memory. It is not written by UpdateSpecific and has no change tracking.
    /// </summary>
    private Nullable<decimal> _ReceivedToday;
    public Nullable<decimal> ReceivedToday
    {
      get { return _ReceivedToday; }
      set
      {
        // Negative values are stored as 0. A null value fails the comparison and is kept as null.
        if (value < 0)
          _ReceivedToday = 0;
        else
          _ReceivedToday = value;
      }
    }

    public decimal QtyNotReceived
    {
      get
      {
        // For example, Quantity 10 with 4 received gives 6. The result goes negative if more was
        // received than ordered.
        return Quantity - QuantityReceived;
      }
    }

    public decimal TotalStored
    {
      get { return _TotalStored; }
      set
      {
        if (propertyChangeChecks(this, _TotalStored, value, MethodBase.GetCurrentMethod().Name))
        {
          _TotalStored = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }

    }

    public int PurchaseInvoiceID
    {
      get { return _PurchaseInvoiceID; }
      set
      {
        if (propertyChangeChecks(this, _PurchaseInvoiceID, value, MethodBase.GetCurrentMethod().Name))
        {
          _PurchaseInvoiceID = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [DatabaseFieldName("PartReference")]
    [GarroraReportOptions(true, true, "Part Ref")]
    public string PartReference
    {
      get { return _PartReference; }
      set
      {
        if (propertyChangeChecks(this, _PartReference, value, MethodBase.GetCurrentMethod().Name))
        {
          _PartReference = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string Description
    {
      get
      {
        // Callers never see null; a missing description reads as an empty string.
        if (_Description == null)
          return "";
        else
          return _Description;
      }
      set
      {
        if (propertyChangeChecks(this, _Description, value, MethodBase.GetCurrentMethod().Name))
        {
          _Description = value;
          Description_PlainText_CACHED = false;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [GarroraReportOptions(true, true, "Description (Plain Text)")]
    public string Description_PlainText
    {
      // GetPlainText gets the cache field and flag by ref, so it can fill both the first time and
      // reuse them on later reads.
      get { return GetPlainText(Description, Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED); }
      set
      {
        if (propertyChangeChecks(this, _Description, value, MethodBase.GetCurrentMethod().Name))
        {
          // The given text is stored both as the description and as the cached plain text, and the
          // flag is set. A later read therefore returns it without any conversion.
          _Description = value;
          _Description_PlainText = value;
          Description_PlainText_CACHED = true;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public string Description_Formatted
    {
      get { return _Description_Formatted; }
      set
      {
        if (propertyChangeChecks(this, _Description_Formatted, value, MethodBase.GetCurrentMethod().Name))
        {
          _Description_Formatted = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public bool Accepted
    {
      get { return _Accepted; }
      set
      {
        if (propertyChangeChecks(this, _Accepted, value, MethodBase.GetCurrentMethod().Name))
        {
          _Accepted = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    #endregion

    #region Reference Values
    private TPurchaseInvoice _PurchaseInvoice;
    [GarroraCacheFlag]
    public bool PurchaseInvoice_CACHED;
    /// <summary>
    /// The invoice is loaded once from PurchaseInvoiceID. Changing PurchaseInvoiceID does not clear
    /// PurchaseInvoice_CACHED, so the flag must be reset for a new invoice to be read.
    /// </summary>
    public TPurchaseInvoice PurchaseInvoice
    {
      get
      {
        if (!PurchaseInvoice_CACHED)
        {
          _PurchaseInvoice = new TPurchaseInvoice(PurchaseInvoiceID, eReadOptions.Any_USE_WITH_CARE);
          PurchaseInvoice_CACHED = true;
        }
        return _PurchaseInvoice;
      }
    }

    public int ProductID
    {
      get { return _ProductID; }
      set
      {
        if (propertyChangeChecks(this, _ProductID, value, MethodBase.GetCurrentMethod().Name))
        {
          _ProductID = value;
          Product_CACHED = false;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private TProduct _Product;
    [GarroraCacheFlag]
    public bool Product_CACHED;
    public TProduct Product
    {
      get
      {
        // A ProductID of zero or less, or a product that no longer exists, caches null. Setting
        // the flag stops the lookup from being repeated on every read.
        if (!Product_CACHED)
        {
          _Product = null;
          try
          {
            if(ProductID > 0)
              _Product = new TProduct(ProductID, eReadOptions.Any_USE_WITH_CARE);
          }
          catch (Core.Exceptions.RecordNotFoundException)
          {
            //we are ok here
          }

          Product_CACHED = true;
        }
        return (_Product);
      }
      set
      {
        _Product = value;
        // The ProductID setter clears Product_CACHED. The flag is therefore set again on the next
        // line, so the assigned object is kept rather than reloaded.
        this.ProductID = (value != null) ? value.ID : 0;
        Product_CACHED = true;
      }
    }

    #endregion

    #region Tax
    public int TaxCodeID
    {
      get { return _TaxCodeID; }
      set
      {
        if (propertyChangeChecks(this, _TaxCodeID, value, MethodBase.GetCurrentMethod().Name))
        {
          // Worked out before the field is overwritten, so the tax rate is only replaced when the
          // code really differs.
          bool changingTaxCode = _TaxCodeID != value;
          _TaxCodeID = value;
          TaxCode_CACHED = false;

          if (changingTaxCode)
          {
            try
            {
              // The new rate goes through the TaxRate setter, so RecalcTax and the invoice tax
              // refresh run as well.
              TaxRate = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE).TaxRate; //if user has changed TaxCode then recorded TaxRate and Reference must change as well to reflect it

            }
            catch (Core.Exceptions.RecordNotFoundException) //Tax Code was deleted, keep the current tax rate
            {
            }
          }


          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private TTaxCode _TaxCode;
    [GarroraCacheFlag]
    public bool TaxCode_CACHED;
    public TTaxCode TaxCode
    {
      get
      {
        if (!TaxCode_CACHED)
        {
          _TaxCode = null;
          try
          {
            // Read with eReadOptions.Archived, unlike the Any_USE_WITH_CARE read used for the
            // product and invoice. As with Product, a missing code caches null.
            if (TaxCodeID > 0)
              _TaxCode = new TTaxCode(TaxCodeID, eReadOptions.Archived);
          }
          catch (Core.Exceptions.RecordNotFoundException)
          {
            //ok here
          }
          TaxCode_CACHED = true;
        }
        return (_TaxCode);
      }
    }

    public decimal Discount
    {
      get { return _Discount; }
      set
      {
        if (propertyChangeChecks(this, _Discount, value, MethodBase.GetCurrentMethod().Name))
        {
          _Discount = value;
          // Tax is recalculated before afterPropertyChanged, so listeners already see the updated
          // TaxAmount.
          RecalcTax();
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public decimal TaxRate
    {
      get { return _TaxRate; }
      set
      {
        if (propertyChangeChecks(this, _TaxRate, value, MethodBase.GetCurrentMethod().Name))
        {
          _TaxRate = value;
          RecalcTax();
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public decimal TaxAmount
    {
      get { return _TaxAmount; }
      set
      {
        if (propertyChangeChecks(this, _TaxAmount, value, MethodBase.GetCurrentMethod().Name))
        {
          // A directly entered tax amount also becomes the unrounded figure, and the parent
          // invoice total is refreshed straight away.
          _TaxAmount = value;
          _TaxAmountNotRounded = value;
          RefreshPurchaseInvoiceTax();
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    public decimal TaxAmountNotRounded
    {
      get { return _TaxAmountNotRounded; }
      set
      {
        if (propertyChangeChecks(this, _TaxAmountNotRounded, value, MethodBase.GetCurrentMethod().Name))
        {
          _TaxAmountNotRounded = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    #endregion

    public int UnitOfPurchase
    {
      get
      {
        if (this._UnitOfPurchase <= 0)
          return 1;
        return _UnitOfPurchase;
      }
      set
      {
        // Zero or negative input is turned into 1 before the change check, so the check compares
        // against the normalised value.
        if (value <= 0)
          value = 1;

        if (propertyChangeChecks(this, _UnitOfPurchase, value, MethodBase.GetCurrentMethod().Name))
        {
          _UnitOfPurchase = value;
          RecalcTax();
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    [GarroraReportOptions(true, true, "Qty", summaryType: GarroraReportOptions.eSummaryType.Sum)]
    public decimal Quantity
    {
      get { return _Quantity; }
      set
      {
        if (propertyChangeChecks(this, _Quantity, value, MethodBase.GetCurrentMethod().Name))
        {
          _Quantity = value;
          RecalcTax();
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    private void RefreshPurchaseInvoiceTax()
    {
      // Items loaded without a parent, or under a parent of another type, do not push tax totals
      // anywhere.
      if (ParentObject != null && ParentObject is TPurchaseInvoice)
        ((TPurchaseInvoice)ParentObject).RefreshTotalTax();
    }

    /// <summary>
    /// For example, TotalNett 33.33 at TaxRate 20 gives 6.666 unrounded, and TaxAmount becomes
    /// 6.67. TaxAmount goes through its setter, so change checks and notifications apply.
    /// </summary>
    public void RecalcTax()
    {
      _TaxAmountNotRounded = Utilities.Rounding.Round((TotalNett * TaxRate / 100), 6);
      TaxAmount = Utilities.Rounding.Round(_TaxAmountNotRounded, 2);
      RefreshPurchaseInvoiceTax();
    }

    public decimal TotalGross
    {
      // Uses the rounded TaxAmount, so the gross matches what is stored per line.
      get { return TotalNett + TaxAmount; }
    }

    [GarroraReportOptions(true, true, "Total Nett", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum)]
    public decimal TotalNettNativeCurrency
    {
      get
      {
        // Converts from the invoice's currency and rate to the default currency's rate. Without an
        // invoice or currency the nett amount is returned unchanged.
        if (PurchaseInvoice != null && PurchaseInvoice.Currency != null)
          return Utils.ConvertBetweenExchangeRates(TotalNett, PurchaseInvoice.CurrencyID, PurchaseInvoice.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
        else
          return TotalNett;
      }
    }

    public string TotalNettFormatted
    {
      get
      {
        string tnf = TotalNett.ToString();
        // Without an invoice currency the default decimal ToString format is used.
        if (PurchaseInvoice != null && PurchaseInvoice.Currency != null)
        {
          tnf = TotalNett.ToString(PurchaseInvoice.Currency.DisplayFormat);
        }
        return tnf;
      }
    }

    public decimal TotalNett
    {
      get
      {
        // Reads the backing fields directly. For example, Quantity 30, UnitOfPurchase 12 and
        // PriceEach 10 give 25. A 10 percent discount takes off 2.5, giving 22.50.
        decimal total = Quantity / (decimal)UnitOfPurchase * _PriceEach;
        decimal discount = (total / 100) * _Discount;
        return Utilities.Rounding.Round(total - discount, 2);
      }
    }

    public decimal PriceEach
    {
      get { return _PriceEach; }
      set
      {
        if (propertyChangeChecks(this, _PriceEach, value, MethodBase.GetCurrentMethod().Name))
        {
          _PriceEach = value;
          RecalcTax();
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }

    #region Group & Order
    public decimal ItemOrder
    {
      get
      {
        return _ItemOrder;
      }
      set
      {
        if (propertyChangeChecks(this, _ItemOrder, value, MethodBase.GetCurrentMethod().Name))
        {
          _ItemOrder = value;
          afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
        }
      }
    }
    /// <summary>
    /// Writes the field without propertyChangeChecks or afterPropertyChanged, unlike the ItemOrder
    /// setter.
    /// </summary>
    public void SetItemOrder(decimal value)
    {
      _ItemOrder = value;
    }
    /// <summary>
    /// Items are never grouped, so the group name is always empty and the combined sort key is just
    /// ItemOrder.
    /// </summary>
    public string ItemGroupName { get { return ""; } }
    public decimal GroupAndItemOrder
    {
      get
      {
        return ItemOrder;
      }
    }

    public string PurchaseOrderItemsText
    {
      get
      {
        // Builds a comma-separated list of linked purchase order item IDs, such as "12, 15", or an
        // empty string when there are none.
        string text = "";
        if (PurchaseOrderItems != null)
        {
          foreach (TPurchaseOrderItem poi in PurchaseOrderItems)
          {
            if (text == "")
              text = poi.ID.ToString();
            else
              text = text + ", " + poi.ID.ToString();
          }
        }
        return text;
      }
    }

    private List<TPurchaseOrder> _PurchaseOrders;
    [GarroraCacheFlag]
    public bool PurchaseOrders_CACHED;
    public List<TPurchaseOrder> PurchaseOrders
    {
      get
      {
        // look up purchase orders through the linked purchase order items
        if (!PurchaseOrders_CACHED)
        {
          _PurchaseOrders = new List<TPurchaseOrder>();
          foreach (TPurchaseOrderItem poi in PurchaseOrderItems)
          {
            // Items with no purchase order are skipped, and each order is added once by ID even if
            // several linked items share it.
            if (poi.PurchaseOrder != null && _PurchaseOrders.Find((o) => { return o.ID == poi.PurchaseOrder.ID; }) == null)
              _PurchaseOrders.Add(poi.PurchaseOrder);    
          }
          PurchaseOrders_CACHED = true;
        }
        return _PurchaseOrders;
      }
    }

    private List<TPurchaseOrderItem> _PurchaseOrderItems;
    [GarroraCacheFlag]
    public bool PurchaseOrderItems_CACHED;
    public List<TPurchaseOrderItem> PurchaseOrderItems
    {
      get
      {
        if (!PurchaseOrderItems_CACHED)
        {
          // Takes links in either direction and for any reason, then keeps only the
          // TPurchaseOrderItem instances.
          List<TBase> objlist = (TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY));
          _PurchaseOrderItems = new List<TPurchaseOrderItem>();
          foreach (TBase item in objlist)
            if (item is TPurchaseOrderItem)
              _PurchaseOrderItems.Add((TPurchaseOrderItem)item);
          PurchaseOrderItems_CACHED = true;
        }
        return _PurchaseOrderItems;
      }
    }

    private List<TPurchaseCreditItem> _PurchaseCreditItems;
    [GarroraCacheFlag]
    public bool PurchaseCreditItems_CACHED;
    public List<TPurchaseCreditItem> PurchaseCreditItems
    {
      get
      {
        if (!PurchaseCreditItems_CACHED)
        {
          // The same lookup as PurchaseOrderItems, but for linked credit items. It is cached
          // separately under its own flag.
          List<TBase> objlist = (TLinker.GetListOfLinkedObjects(typeof(TPurchaseCreditItem), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY));
          _PurchaseCreditItems = new List<TPurchaseCreditItem>();
          foreach (TBase item in objlist)
            if (item is TPurchaseCreditItem)
              _PurchaseCreditItems.Add((TPurchaseCreditItem)item);
          PurchaseCreditItems_CACHED = true;
        }
        return _PurchaseCreditItems;
      }
    }


    public List<TStockAllocation> GoodsInwardTransactions
    {
      get
      {
        // Not cached. It gathers goods-inward allocations from every linked order item each time
        // it is read.
        List<TStockAllocation> inwards = new List<TStockAllocation>();
        foreach (TPurchaseOrderItem poi in PurchaseOrderItems)
        {
          inwards.AddRange(poi.GoodsInwardsTransactions);
        }
        return inwards;
      }
    }

    public string FullJobNumber
    {
      get
      {
        // Job numbers are compared as strings. For example, jobs 101, 101 and 205 give "101, 205",
        // and a single job returns its number alone.
        List<string> jobNumStrings = new List<string>(); //remove dupes
        foreach (TJobItem job in JobItems)
        {
          if (job.Job != null
              && !jobNumStrings.Contains(job.Job.JobNumber.ToString())
              )
            jobNumStrings.Add(job.Job.JobNumber.ToString());
        }
        if (jobNumStrings.Count == 0) return "";
        if (jobNumStrings.Count == 1) return jobNumStrings[0];
        string str = "";
        foreach (string jobStr in jobNumStrings)
        {
          if (str == "")
            str = jobStr;
          else
            str = str + ", " + jobStr;
        }
        return str;
      }
    }

    private List<TJobItem> _JobItems;
    [GarroraCacheFlag]
    private bool JobItems_CACHED;
    public List<TJobItem> JobItems
    {
      get
      {
        if (!JobItems_CACHED)
        {
          _JobItems = new List<TJobItem>();
          // This overload passes no link reason, unlike the order and credit item lookups.
          List<TBase> objlist = (TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, this));
          foreach (TBase item in objlist)
            if (item is TJobItem && _JobItems.Find((o) => { return o.ID == ((TJobItem)item).ID; }) == null)
            {
              _JobItems.Add((TJobItem)item);
            }
          JobItems_CACHED = true;
        }
        return _JobItems;
      }
    }

    [GarroraReportOptions(true, true, "Supplier")]
    public string CompanyName
    {
      get
      {
        // Uses the company's DisplayName. SupplierName, below, takes the invoice's own CompanyName
        // instead.
        if (Company == null)
          return "";
        return Company.DisplayName;
         }
    }

    public TCompany Company
    {
      get
      {
        TCompany val = null;
        if (PurchaseInvoice != null)
          val = PurchaseInvoice.Company;
        return val;
      }
    }
    [GarroraReportOptions(true, false, "Supplier")]
    public string SupplierName
    {
      get
      {
        if (PurchaseInvoice == null)
          return "";
        return PurchaseInvoice.CompanyName;
      }
    }

    [GarroraReportOptions(true, false, "Supplier Account Code")]
    public string SupplierAccountCode
    {
      get
      {
        // Returns an empty string unless both the invoice and its company exist.
        if (PurchaseInvoice == null || PurchaseInvoice.Company == null)
        {
          return "";
        }
        return PurchaseInvoice.CompanyAccountCode;
      }
    }

    [GarroraReportOptions(true, false, "PI Invoice Ref")]
    public string FullPIInvoiceRef
    {
      get
      {
        if (PurchaseInvoice == null)
        {
          return "";
        }
        return PurchaseInvoice.InvoiceRef;
      }
    }

    [GarroraReportOptions(true, false, "PI Date", displayFormat: GarroraReportOptions.eDisplayFormat.DateOnly)]
    public DateTime? PIDate
    {
      get
      {
        if (PurchaseInvoice == null)
        {
          return null;
        }
        return PurchaseInvoice.InvoiceDate;
      }
    }

    public string PIRef
    {
      get
      {
        // Falls back to a generic label when the invoice cannot be loaded.
        if (PurchaseInvoice == null) return "Purchase Invoice";
        return PurchaseInvoice.Reference;
      }
    }

    #endregion

    #region Constructors
    /// <summary>
    /// ID -1 means the constructor below skips the database read.
    /// </summary>
    public TPurchaseInvoiceItem()
      : this(-1, eReadOptions.none)
    {
    }

    public TPurchaseInvoiceItem(int ItemID, eReadOptions opt)
      : base(ItemID, opt)
    {
      _databaseTableName = DatabaseTableName;
      // Only a positive ID reads an existing row. Any other ID leaves the fields at their
      // defaults.
      if (ItemID > 0)
        ReadDatabase();
    }
    #endregion
    #region Other Functions ///////
    public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
    {
      try
      {
        // Edits are allowed when there is no parent, when the parent is a draft, or when the user
        // has CanEditPurchaseInvoice. Otherwise NoRights is thrown and handled below.
        if (ParentObject != null && !ParentObject.IsDraft && !ParentObject.HasPrivs(TConst.ePriv.CanEditPurchaseInvoice)) //draft can be changed by whatever object is owner of this draft
          throw new Core.Exceptions.NoRights("Cannot edit this Purchase Invoice, you do not have the correct privileges");
        return true;
      }
      catch (Core.Exceptions.NoRights nr)
      {
        // The parent reports the error and false is returned, which marks the change as refused.
        ParentObject.HandlePrivilgeError(nr);
        return false;
      }
    }

    public override TBase Root
    {
      // The root is the nearest enclosing TPurchaseInvoice, not the top of the parent chain.
      get { return this.FindRoot(typeof(TPurchaseInvoice)); }
    }


    public override void Add()
    {
      Add(true);
    }
    public override void Add(bool CreateDraft)
    {
      base.Add(CreateDraft);
      // Quantity is set through the field, so no tax recalculation or change notification happens
      // here.
      _Quantity = 1;

      // Only this first branch requires integration to be enabled. With integration off, any
      // provider other than Xero falls through to the SageL50 default.
      if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
      {
        SageNominalCode = Settings.Accounts.Sage200.MaterialsPurchaseNominal;
        Sage200CostCentre = Settings.Accounts.Sage200.MaterialsPurchaseNominalCC;
        Sage200Dept = Settings.Accounts.Sage200.MaterialsPurchaseNominalDept;
      }
      else if (Settings.Accounts.Provider == AccountsProvider.Xero)
      {
        SageNominalCode = Settings.Accounts.Xero.MaterialsPurchaseNominal;
      }
      else
      {
        SageNominalCode = Settings.Accounts.SageL50.MaterialsPurchaseNominal;
      }
    }

    public TPurchaseInvoiceItem CloneShallow()
    {
      // MemberwiseClone copies field values only. The clone shares the original's cached product,
      // invoice and linked lists.
      return (TPurchaseInvoiceItem) this.MemberwiseClone();
    }

    public static List<TPurchaseInvoiceItem> GetList()
    {
     // Selects every item row with no filter on invoice.
     string SQL = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
      return GetList(null, SQL);
    }

    public static List<TPurchaseInvoiceItem> GetList(int parentObjectID)
    {
      string SQL = Sql.Format("select * from {0} where [PurchaseInvoiceID]={1} {!dad}", DatabaseTableName, parentObjectID);
      return GetList(null, SQL);
    }

    //May be used by other functions
    public static List<TPurchaseInvoiceItem> GetList(TBase parentObject)
    {
      // Limits the rows to the given invoice's ID and attaches that invoice as the parent of each
      // loaded item.
      string SQL = Sql.Format("select * from {0} where [PurchaseInvoiceID]={1} {!dad}", DatabaseTableName, parentObject.ID);

      return GetList(parentObject, SQL);
    }
    //When you need more than just parent
    public static List<TPurchaseInvoiceItem> GetList(TBase parentObject, string SQL)
    {
      TPurchaseInvoiceItem obj = new TPurchaseInvoiceItem();
      List<TPurchaseInvoiceItem> list = new List<TPurchaseInvoiceItem>();
      TBase.DbContainer dbc = new TBase.DbContainer();
      // -1 means no row limit; any non-negative value would stop reading after that many rows.
      int MaxRows = -1;
      try
      {
        dbc = TBase.GetListStart(SQL);
        int count = 0;
        while (dbc.dataReader.Read())
        {
          count++;
          obj = new TPurchaseInvoiceItem();
          obj.LoadData(dbc.dataReader);
          list.Add(obj);
          // The parent is set after LoadData, so setters or checks run during loading do not see
          // it.
          obj.ParentObject = parentObject;
          if (MaxRows >= 0 && count >= MaxRows)
            break;
        }

        // Any ordering in the SQL is replaced by a sort on Description.
        list.Sort(delegate(TPurchaseInvoiceItem a, TPurchaseInvoiceItem b) { return a.Description.CompareTo(b.Description); });
      }
      finally
      {
        // The reader is released through GetListEnd even when reading or sorting throws.
        TBase.GetListEnd(dbc);
      }
      return list;
    }

    public static List<TSuperBase> GetSearchListSQL(string SQL)
    {
      List<TSuperBase> result = new List<TSuperBase>();
      // Wraps the typed list as TSuperBase for generic search callers.
      foreach (TPurchaseInvoiceItem obj in TPurchaseInvoiceItem.GetList(null, SQL))
      {
        result.Add(obj);
      }
      return result;
    }

    protected override eDeleteMethod DeleteMethod()
    {
      // Deleting an item archives it instead of removing the row.
      return eDeleteMethod.Archive;
    }

    protected override void UpdateSpecific(bool isDraft, int previousID)
    {
      ArrayList values = new ArrayList();
      int SubClassVersionNumber = VersionNumber;
      // Nothing is written unless a value changed or the item is a draft.
      if (SomethingChanged || isDraft)
      {
        values.Add(new TBase.columnInfo("PurchaseInvoiceID", PurchaseInvoiceID));
        values.Add(new TBase.columnInfo("ItemOrder", ItemOrder));
        values.Add(new TBase.columnInfo("PartReference", PartReference));
        // The Description text is stored in the Description_HTML column. Reading
        // Description_PlainText here may trigger the plain-text conversion.
        values.Add(new TBase.columnInfo("Description_HTML", Description));
        values.Add(new TBase.columnInfo("Description_PlainText", Description_PlainText));
        values.Add(new TBase.columnInfo("Description_Formatted", Description_Formatted));
        values.Add(new TBase.columnInfo("Quantity", Quantity));
        values.Add(new TBase.columnInfo("UnitOfPurchase", UnitOfPurchase));
        values.Add(new TBase.columnInfo("PriceEach", PriceEach));
        values.Add(new TBase.columnInfo("Discount", Discount));
        values.Add(new TBase.columnInfo("ProductID", ProductID));
        // The Total column receives the freshly computed TotalNett.
        values.Add(new TBase.columnInfo("Total", TotalNett));
        values.Add(new TBase.columnInfo("TaxCodeID", TaxCodeID));
        values.Add(new TBase.columnInfo("TaxRate", TaxRate));
        values.Add(new TBase.columnInfo("TaxAmount", TaxAmount));
        values.Add(new TBase.columnInfo("TaxAmountNotRounded", TaxAmountNotRounded));
        values.Add(new TBase.columnInfo("Accepted", Accepted));
        values.Add(new TBase.columnInfo("SageNominalCode2", SageNominalCode));
        values.Add(new TBase.columnInfo("AccountsDepartment", AccountsDepartment));
        values.Add(new TBase.columnInfo("Sage200CostCentre", this._Sage200CostCentre));
        values.Add(new TBase.columnInfo("Sage200Dept", this._Sage200Dept));
        values.Add(new TBase.columnInfo("Sage50ProjectId", this.Sage50ProjectId));
        values.Add(new TBase.columnInfo("Sage50ProjectRef", this.Sage50ProjectRef));
        values.Add(new TBase.columnInfo("Sage50ProjectCostCode", this.Sage50ProjectCostCode));

        // DoUpdate returns the row ID and updates the version number through the ref parameter,
        // and that number is copied back afterwards.
        ID = DoUpdate(values, ref SubClassVersionNumber, isDraft);
        VersionNumber = SubClassVersionNumber;
      }
    }

    protected override void LoadDataSpecific(DbDataReader dr)
    {
      // Values go straight into the backing fields, bypassing the setters, so loading triggers no
      // change checks and no tax recalculation.
      try
      {
        this._PurchaseInvoiceID = AssignValue(this._PurchaseInvoiceID, dr["PurchaseInvoiceID"]);
        this._ItemOrder = AssignValue(this._ItemOrder, dr["ItemOrder"]);
        this._PartReference = AssignValue(this._PartReference, dr["PartReference"]);

        // The Description_PlainText column is not read; the plain text is rebuilt lazily from this
        // value when requested.
        this._Description = AssignValue(this._Description, dr["Description_HTML"]);  //we don't use Plain text here out of speed

        this._Description_Formatted = AssignValue(this._Description_Formatted, dr["Description_Formatted"]);
        this._Quantity = AssignValue(this._Quantity, dr["Quantity"]);
        this._UnitOfPurchase = AssignValue(this._UnitOfPurchase, dr["UnitOfPurchase"]);
        if (this._UnitOfPurchase <= 0)
          this._UnitOfPurchase = 1;
        this._PriceEach = AssignValue(this._PriceEach, dr["PriceEach"]);
        this._Discount = AssignValue(this._Discount, dr["Discount"]);
        this._ProductID = AssignValue(this._ProductID, dr["ProductID"]);
        this._TaxCodeID = AssignValue(this._TaxCodeID, dr["TaxCodeID"]);
        this._TaxRate = AssignValue(this._TaxRate, dr["TaxRate"]);
        this._TaxAmount = AssignValue(this._TaxAmount, dr["TaxAmount"]);
        this._TaxAmountNotRounded = AssignValue(this._TaxAmountNotRounded, dr["TaxAmountNotRounded"]);
        this._TotalStored = AssignValue(this._TotalStored, dr["Total"]);
        this._Accepted = AssignValue(this._Accepted, dr["Accepted"]);
        this._SageNominalCode = AssignValue(this._SageNominalCode, dr["SageNominalCode2"]);
        this._AccountsDepartment = AssignValue(this._AccountsDepartment, dr["AccountsDepartment"]);
        this._Sage200CostCentre = AssignValue(this._Sage200CostCentre, dr["Sage200CostCentre"]);
        this._Sage200Dept = AssignValue(this._Sage200Dept, dr["Sage200Dept"]);
        this._Sage50ProjectId = AssignValue(this._Sage50ProjectId, dr["Sage50ProjectId"]);
        this._Sage50ProjectRef = AssignValue(this._Sage50ProjectRef, dr["Sage50ProjectRef"]);
        this._Sage50ProjectCostCode = AssignValue(this._Sage50ProjectCostCode, dr["Sage50ProjectCostCode"]);
      }
      catch (IndexOutOfRangeException e)
      {
        // A column missing from the reader raises IndexOutOfRangeException, which is reported
        // through MissingColumnError with the table name.
        MissingColumnError(DatabaseTableName, e.Message);
      }
    }

    public static void CreateIndexes()
    {
      // Indexes the invoice link together with the status columns used by the list queries.
      string[] columns = new string[] { "[PurchaseInvoiceID]", "[Archived]", "[Deleted]", "[__Draft]", "[Queued]" };
      Sql.Execute(TSQLBuild.BuildIndexSQL(DatabaseTableName, "PurchaseInvoiceIDIndex", columns), false);
    }

  
    #endregion
    /// <summary>
    /// Both names come from the shared object metadata when the type is first used.
    /// </summary>
    public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPurchaseInvoiceItem)].DatabaseTable;
    public static string FriendlyName = TConst.ObjectMetadata[typeof(TPurchaseInvoiceItem)].FriendlyName;
  }
}
