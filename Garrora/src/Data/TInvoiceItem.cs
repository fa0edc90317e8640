/*
 * Models one invoice line stored in a database table: LoadDataSpecific fills the backing fields
 * from a row, and UpdateSpecific writes them back through DoUpdate, saving any attached product
 * allocation first. Related objects (invoice, item group, tax code, status classification, product
 * allocation, linked job and purchase order items) are read lazily and held behind *_CACHED flags,
 * which the matching key setters reset. Setters for Price, Quantity, UnitOfSale, Markup, TaxRate,
 * DRCRate and GroupID call RecalcTax, so the stored tax and DRC amounts follow Total. When a
 * product allocation is attached, quantities come from it and its stock allocations, summarised
 * per batch location by BatchSummary; edits to that summary flow back through
 * DispatchedQtyChanged. Static list methods run SQL and build one item per row with LoadData.
 */
using System;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Data;
using System.Data.SqlClient;
using System.Data.Common;
using Garrora.Stock;
using Core;
using Garrora.Data;
using Garrora.Interfaces;
using static Garrora.Stock.Items;
using Garrora.SpellChecker;

namespace Garrora.Data
{
	public class TInvoiceItem : TBase, IItem, IHasStockAllocation, ISortableItem, IHasProduct, IIsLinkable, IHasTaxCode, IHasTaxRate, IMaterialItem, IAmAListType, IHasLinks, IHasLinkedPOItems, IHasCommissionRate, IHasNominalCode, IHasAccountsDepartment, IHasSage200Nominal, IHasItemGroup, IHasSage50Project 
	{
		/// <summary>
		/// Both names are looked up in TConst.ObjectMetadata by this type once, at type
		/// initialisation, and are used for SQL table names and user-facing messages.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TInvoiceItem)].DatabaseTable;

		public static string FriendlyName = TConst.ObjectMetadata[typeof(TInvoiceItem)].FriendlyName;

		#region PropertyDeclarations
		private int _InvoiceID;
		private string _PartReference;
		private string _Description;
		private decimal _Quantity;
		private decimal _QuantityDispatched;
		private int _UnitOfSale;
		private decimal _Price;
		private decimal _ItemOrder;
		private decimal _Markup;
		private int _TaxCodeID;
		private decimal _TaxRate;
		private decimal _TaxAmount;
		/// <summary>
		/// Tax is held twice: this field keeps Total × TaxRate / 100 to 6 decimal places, and
		/// _TaxAmount keeps that value rounded to 2; RecalcTax sets both, and the DRC pair below
		/// works the same way.
		/// </summary>
		private decimal _TaxAmountNotRounded;
		private bool _CostFromPOItem;
		private decimal _CostEach;
		private DateTime _ItemDate;
		private decimal _CommissionRate;
		private string _SageNominalCode;
		private int _AccountsDepartment;
		private int _LocationID;
		private string _Sage200CostCentre;
		private string _Sage200Dept;
		private int _Sage50ProjectId;
		private string _Sage50ProjectRef;
		private decimal _DRCRate;
		private decimal _DRCAmount;
		private decimal _DRCAmountNotRounded;
		private int _GroupID;
		private TItemGroup _ItemGroup;
		/// <summary>
		/// Each [GarroraCacheFlag] boolean belongs to the lazily loaded field above it; false means
		/// the next read of the property loads it again.
		/// </summary>
		[GarroraCacheFlag]
		public bool ItemGroup_CACHED = false;
		private int _StatusClassificationID;
		[GarroraCacheFlag]
		private bool StatusClassification_CACHED = false;
		private TClassification _StatusClassification;
		private TProductLocation _PreferredLocation;
		[GarroraCacheFlag]
		public bool PreferredLocation_CACHED = false;
		#region Description_PlainText
		private string _Description_PlainText;
		[GarroraCacheFlag]
		private bool Description_PlainText_CACHED = false;
		#endregion Description_PlainText
		#region Description_Formatted
		private string _Description_Formatted;
		#endregion Description_Formatted
		private TInvoice _Invoice;
		[GarroraCacheFlag]
		public bool Invoice_CACHED = false;
		private List<TJobItem> _JobItems;
		[GarroraCacheFlag]
		private bool JobItems_CACHED = false;
		private List<TPurchaseOrderItem> _POItems;
		[GarroraCacheFlag]
		public bool POItems_CACHED = false;
		private TTaxCode _TaxCode;
		[GarroraCacheFlag]
		public bool TaxCode_CACHED = false;
		private int _ProductAllocationID;
		private TProductAllocation _ProductAllocation;
		[GarroraCacheFlag]
		public bool ProductAllocation_CACHED = false;
		#endregion

		#region ObjectBaseStuff
		protected override string GetObjectFriendlyName { get { return FriendlyName; } }
		protected override string GetDatabaseTableName { get { return DatabaseTableName; } }
		#endregion ObjectBaseStuff

		//------------------------------------------------------------------------------------------------------------

		public bool PerformAllocationDeallocationOnSave { get; set; }

		public BatchInfoContainer PreferredBatchInfo { get; set; }

		//------------------------------------------------------------------------------------------------------------

		[GarroraReportOptions(true, false, "Serial No/s")]
		public string SerialNos
		{
			get
			{
				// Without a product allocation, StockAllocations is null and BatchSummary is
				// empty, so this branch returns "". With an allocation that does not control
				// stock, the allocation supplies the serial numbers itself.
				if (ControlsStock || ProductAllocation == null)
				{
					// Keeps only batch links that have a serial number and drops repeats, so
					// batches A, B, A give "A, B" after the join below.
					List<string> l = BatchSummary.FindAll(delegate (BatchDispatchedQty o) { return o.BatchLocationLink != null && !String.IsNullOrEmpty(o.BatchLocationLink.SerialNo); }).Select(o => o.BatchLocationLink.SerialNo).Distinct().ToList();
					StringBuilder result = new StringBuilder();
					foreach (var item in l)
					{
						if (result.Length == 0)
						{
							result.Append(item);
						}
						else
						{
							result.Append(", " + item);
						}
					}
					return result.ToString();
				}
				else
				{
					return ProductAllocation.StockControllerItemSerialNumbers;
				}
			}
		}

		[GarroraReportOptions(true, true, "BIN Ref")]
		public string BINRef
		{
			get
			{
				// Collects each distinct BIN reference of the batches' product locations in batch
				// order and joins them with ", ". No batches with a location gives "".
				string ar = "";
				List<string> l = new List<string>();
				foreach (BatchDispatchedQty item in BatchSummary)
				{
					if (item.ProductLocation != null && !l.Contains(item.ProductLocation.BINRef_ForProductContext))
					{
						l.Add(item.ProductLocation.BINRef_ForProductContext);
					}
				}
				if (l.Count == 1)
				{
					ar = l[0];
				}
				else
				{
					for (int i = 0; i < l.Count; i++)
					{
						if (i == 0)
						{
							ar += l[i];
						}
						else
						{
							ar = ar + ", " + l[i];
						}
					}
				}
				return ar;
			}
		}

		public string GroupedItemType
		{
			get { return "Invoice Item"; }
		}

		public decimal GroupOrder
		{
			get
			{
				if (ItemGroup == null) return 0;
				return ItemGroup.Order;
			}
		}

		public int GroupID
		{
			get { return _GroupID; }
			// Total multiplies by the quantity of the group found through GroupID, so the group
			// cache is cleared and tax is recalculated before the change is announced.
			set
			{
				if (propertyChangeChecks(this, _GroupID, value))
				{
					_GroupID = value;
					ItemGroup_CACHED = false;
					RecalcTax();
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public TItemGroup ItemGroup
		{
			get
			{
				if (!ItemGroup_CACHED)
				{
					// When the parent holds grouped items, the group is taken from the parent's
					// in-memory ItemGroups list, so unsaved groups are found and no read is made.
					// No match leaves null.
					if (ParentObject != null && ParentObject as IHasGroupedItems != null)
					{
						TItemGroup rv = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate(TItemGroup o) { return o.ID == GroupID; });
						_ItemGroup = rv;
					}
					else
					{
						_ItemGroup = null;
						try
						{
							// Group 0 means no group. A group that cannot be read is treated as
							// none rather than raising the error.
							if (GroupID > 0)
							{
								_ItemGroup = new TItemGroup(GroupID, eReadOptions.Archived);
							}
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{
						}
					}
					ItemGroup_CACHED = true;
				}
				return _ItemGroup;
			}
		}

		[DatabaseFieldName("Sage200CostCentre")]
		public string Sage200CostCentre
		{
			get
			{
				return _Sage200CostCentre;
			}
			set
			{
				// This is the pattern used by every setter here: propertyChangeChecks decides
				// whether the change goes ahead, and only then is the field stored and
				// afterPropertyChanged called. The name passed is the setter method's own name,
				// e.g. "set_Sage200CostCentre".
				if (propertyChangeChecks(this, _Sage200CostCentre, value))
				{
					_Sage200CostCentre = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("Sage200Dept")]
		public string Sage200Dept
		{
			get
			{
				return _Sage200Dept;
			}
			set
			{
				if (propertyChangeChecks(this, _Sage200Dept, value))
				{
					_Sage200Dept = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int Sage50ProjectId
		{
			get
			{
				return _Sage50ProjectId;
			}
			set
			{
				if (propertyChangeChecks(this, _Sage50ProjectId, value))
				{
					_Sage50ProjectId = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public string Sage50ProjectRef
		{
			get
			{
				return _Sage50ProjectRef;
			}
			set
			{
				if (propertyChangeChecks(this, _Sage50ProjectRef, value))
				{
					_Sage50ProjectRef = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}


		public int StatusClassificationID
		{
			get { return _StatusClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _StatusClassificationID, value))
				{
					_StatusClassificationID = value;
					StatusClassification_CACHED = false;
				}
				afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
			}
		}
		
		public TClassification StatusClassification
		{
			get
			{
				if (StatusClassification_CACHED == false)
				{
					// There is no ID > 0 guard, so an ID of 0 still makes a read; the not-found
					// result leaves the value null.
					_StatusClassification = null;
					try
					{
						_StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
						// Accept if not found as records stored with 0
					}
					StatusClassification_CACHED = true;
				}
				return _StatusClassification;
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
				if (propertyChangeChecks(this, _AccountsDepartment, value))
				{
					// The value is clamped after the change check, so the check compares the
					// unclamped value. For example, -5 is stored as 0 and 1500 as 999.
					if (value < 0)
					{
						value = 0;
					}
					else if (value > 999)
					{
						value = 999;
					}
					_AccountsDepartment = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("SageNominalCode2")]
		[GarroraReportOptions(true, false, "Nominal Code")]
		public string SageNominalCode
		{
			get
			{
				return _SageNominalCode;
			}
			set
			{
				if (propertyChangeChecks(this, _SageNominalCode, value))
				{
					_SageNominalCode = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, false, "Commission Rate", displayFormat: GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal CommissionRateForReporting
		{
			// CommissionRate holds a percentage such as 12.5. Dividing by 100 gives 0.125, which
			// the Percent display format shows as 12.5%.
			get { return CommissionRate / 100; }
		}

		public decimal CommissionRate
		{
			get
			{
				return _CommissionRate;
			}
			set
			{
				if (propertyChangeChecks(this, _CommissionRate, value))
				{
					_CommissionRate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int LocationID
		{
			get { return _LocationID; }
			set
			{
				if (propertyChangeChecks(this, _LocationID, value))
				{
					_LocationID = value;
					PreferredLocation_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public TProductLocation PreferredLocation
		{
			get
			{
				// The location is read only when LocationID > 0. A missing record leaves null.
				if (!PreferredLocation_CACHED)
				{
					_PreferredLocation = null;
					if (LocationID > 0)
					{
						try
						{
							_PreferredLocation = new TProductLocation(LocationID, eReadOptions.Any_USE_WITH_CARE);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{
							//No need to throw an exception
						}
					}
				}
				return _PreferredLocation;
			}
		}

		public int InvoiceID
		{
			get { return _InvoiceID; }
			set
			{
				if (propertyChangeChecks(this, _InvoiceID, value))
				{
					_InvoiceID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("PartReference")]
		[GarroraReportOptions(true, true, "Part Ref")]
		public string PartRef
		{
			get { return _PartReference; }
			set
			{
				if (propertyChangeChecks(this, _PartReference, value))
				{
					_PartReference = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[Spellcheck(SpellcheckAttribute.eTextFieldType.HTML)]
		public string Description
		{
			get 
			{
				// Never returns null, so callers such as the list sorts, which call
				// Description.CompareTo, can rely on a string.
				if (_Description == null)
				{
					return "";
				}
				else
				{
					return _Description;
				}
			}
			set
			{
				if (propertyChangeChecks(this, _Description, value))
				{
					_Description = value;
					// Clearing the flag makes Description_PlainText derive its text again from the
					// new HTML on the next read.
					Description_PlainText_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public override string DisplayName
		{
			get {
				// Gives "PartRef - plain description", e.g. "AB1 - Widget", or only the
				// description when there is no part reference.
				string s = "";
				if (!String.IsNullOrEmpty(PartRef))
				{
					s += PartRef + " - ";
				}
				s += Description_PlainText;
				return s; 
			}
		}

		#region Description_PlainText
		[GarroraReportOptions(true, true, "Description")]
		public string Description_PlainText
		{
			get
			{
				// The backing field and cache flag are passed by reference so GetPlainText can
				// fill and mark them; the HTML and formatted descriptions are its sources.
				return GetPlainText(Description, Description_Formatted, ref this._Description_PlainText, ref this.Description_PlainText_CACHED);
			}
			set
			{
				// Plain text set here is used as the HTML, formatted and plain forms all at once,
				// and the cache is marked valid so it is not derived again. The change check
				// compares against the HTML field.
				if (propertyChangeChecks(this, _Description, value))
				{
					_Description = value;
					_Description_Formatted = value;
					_Description_PlainText = value;
					Description_PlainText_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion Description_PlainText

		#region Description_Formatted
		public string Description_Formatted
		{
			get { return _Description_Formatted; }
			set
			{
				if (propertyChangeChecks(this, _Description_Formatted, value))
				{
					_Description_Formatted = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		#endregion Description_Formatted

		public bool CostFromPOItems
		{
			// Decides in CostTotal whether cost comes from the linked purchase order items or from
			// Quantity × CostEach.
			get { return _CostFromPOItem; }
			set { if (propertyChangeChecks(this, _CostFromPOItem, value)) { _CostFromPOItem = value; afterPropertyChanged(MethodBase.GetCurrentMethod().Name); } }
		}

		[GarroraReportOptions(true, false, "Cost Each")]
		public string CostEachFormatted
		{
			// Formatted only in the invoice's currency format; with no invoice or currency the
			// text is empty rather than unformatted.
			get { if (Invoice != null && Invoice.Currency != null) { return CostEach.ToString(Invoice.Currency.DisplayFormat); } else { return ""; } }
		}

		public decimal CostEach
		{
			get
			{
				return _CostEach;
			}
			set
			{
				if (propertyChangeChecks(this, _CostEach, value))
				{
					_CostEach = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, false, "Item Date", displayFormat: GarroraReportOptions.eDisplayFormat.DateOnly)]
		[GarroraDemoDate]
		public DateTime ItemDate
		{
			get
			{
				return _ItemDate;
			}
			set
			{
				if (propertyChangeChecks(this, _ItemDate, value))
				{
					_ItemDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true,false,"Prefixed Invoice No" )]
		public string FullInvoiceNumber
		{
			// Reports show "<not found>" instead of an empty cell when the invoice cannot be
			// loaded.
			get { if (this.Invoice == null) return "<not found>"; else return this.Invoice.FullInvoiceNumber; }
		}

		[GarroraReportOptions(true, false, "Account Manager")]
		public string CustomerAccountManager
		{
			get
			{
				// Each link in the chain may be missing, and any gap gives an empty string.
				if (this.Invoice == null || this.Invoice.Company == null || this.Invoice.Company.AccountManager == null)
					return "";
				return this.Invoice.Company.AccountManager.DisplayName;
			}
		}

        [GarroraReportOptions(true, false, "Customer Account Code")]
        public string CustomerAccountCode
        {
            get
            {
                if (this.Invoice == null || this.Invoice.Company == null)
                    return "";
                return this.Invoice.Company.CustomerAccountCode;
            }
        }

		[GarroraReportOptions(true, false, "Customer Main Contact")]
		public string InvoiceCompanyMainContact
		{
			get
			{
				string result = "";
				if (InvoiceCompany != null)
				{
					// List.Find returns the first contact flagged as the main contact, so when
					// several are flagged the earliest in the company's list wins. The same rule
					// applies in the two properties below.
					TContact c = InvoiceCompany.Contacts.Find(delegate(TContact o) { return o.MainCompanyContact; });
					if (c != null)
						result = c.DisplayName;
				}
				return result;
			}
		}

		[GarroraReportOptions(true, false, "Customer Main Contact Email")]
        public string InvoiceCompanyMainContactEmail
        {
            get
            {
                string result = "";
                if (InvoiceCompany != null)
                {
                    TContact c = InvoiceCompany.Contacts.Find(delegate(TContact o) { return o.MainCompanyContact; });
                    if (c != null)
                        result = c.EmailAddress;
                }
                return result;
            }
        }

		[GarroraReportOptions(true, false, "Customer Main Contact Tel No")]
		public string InvoiceCompanyMainContactTel
		{
			get
			{
				string result = "";
				if (InvoiceCompany != null)
				{
					TContact c = InvoiceCompany.Contacts.Find(delegate(TContact o) { return o.MainCompanyContact; });
					if (c != null)
						result = c.Telephone;
				}
				return result;
			}
		}

		[GarroraReportOptions(true, false, "Customer Invoice Contact")]
		public string InvoiceCompanyInvoiceContact
		{
			get
			{
				string result = "";
				if (InvoiceCompany != null)
				{
					// Same lookup as the main contact properties, but using the invoice-contact
					// flag.
					TContact c = InvoiceCompany.Contacts.Find(delegate(TContact o) { return o.InvoiceCompanyContact; });
					if (c != null)
						result = c.DisplayName;
				}
				return result;
			}
		}

		[GarroraReportOptions(true, false, "Customer Invoice Contact Email")]
        public string InvoiceCompanyInvoiceContactEmail
        {
            get
            {
                string result = "";
                if (InvoiceCompany != null)
                {
                    TContact c = InvoiceCompany.Contacts.Find(delegate(TContact o) { return o.InvoiceCompanyContact; });
                    if (c != null)
                        result = c.EmailAddress;
                }
                return result;
            }
        }

		[GarroraReportOptions(true, false, "Customer Invoice Contact Tel No")]
		public string InvoiceCompanyInvoiceContactTel
		{
			get
			{
				string result = "";
				if (InvoiceCompany != null)
				{
					TContact c = InvoiceCompany.Contacts.Find(delegate(TContact o) { return o.InvoiceCompanyContact; });
					if (c != null)
						result = c.Telephone;
				}
				return result;
			}
		}

		[GarroraReportOptions(true, true, "Customer")]
		public string InvoiceCompanyName
		{
			get
			{
				if (InvoiceCompany == null)
					return "";
				return InvoiceCompany.DisplayName;
			}
		}

		public TCompany InvoiceCompany
		{
			get
			{
				// Returns null when the invoice is missing. The company itself may also be null,
				// which callers here check.
				TCompany r = null;
				if (this.Invoice != null)
				{
					r = Invoice.Company;
				}
				return r;
			}
		}

		[GarroraReportOptions(true, true, "Invoice No")]
		public string InvoiceNumber
		{
			get
			{
				string r = "";
				if (Invoice != null)
				{
					r = Invoice.FullInvoiceNumber;
				}
				return r;
			}
		}

		[GarroraReportOptions(true, true, "Invoice Date")]
		public DateTime? InvoiceDate
		{
			get
			{
				if (this.Invoice != null)
					return Invoice.InvoiceDate;
				else
					return null;
			}
		}

		[GarroraReportOptions(true, false, "Invoice Category")]
		public string InvoiceCategory
		{
			get
			{
				if (this.Invoice == null)
					return "";
				else
					return Invoice.InvoiceCategoryText;
			}
		}

		public TInvoice Invoice
		{
			get
			{
				if (!Invoice_CACHED)
				{
					// A TInvoice parent is used directly, so unsaved invoice changes are seen and
					// no database read is made.
					if (ParentObject != null && ParentObject as TInvoice != null)
					{
						_Invoice = (TInvoice)ParentObject;
					}
					else
					{
						// Without a parent invoice, the record is read only for a positive
						// InvoiceID. Not found, or no ID, caches null; the result stays cached
						// until the public flag is cleared.
						if (InvoiceID > 0)
						{
							try
							{
								_Invoice = new TInvoice(InvoiceID, TBase.eReadOptions.Any_USE_WITH_CARE);
							}
							catch (Core.Exceptions.RecordNotFoundException)
							{
								// do not throw an exception
								_Invoice = null;
							}
						}
						else
						{
							_Invoice = null;
						}
					}
					Invoice_CACHED = true;
				}
				return _Invoice;
			}
		}

		public string FullPONumber
		{
			get
			{
				// Collects the distinct numbers of the purchase orders behind the linked PO items
				// and joins them, e.g. "PO1, PO2". No linked orders gives "".
				List<string> l = new List<string>();
				foreach (var item in POItems)
				{
					if (item.PurchaseOrder != null && !l.Contains(item.PurchaseOrder.FullPONumber))
					{
						l.Add(item.PurchaseOrder.FullPONumber);
					}
				}
				if (l.Count == 0)
				{
					return "";
				}
				else if (l.Count == 1)
				{
					return l[0];
				}
				else
				{
					string r = "";
					foreach (var item in l)
					{
						if (r == "")
						{
							r = item;
						}
						else
						{
							r = r + ", " + item;
						}
					}
					return r;
				}
			}
		}

		public bool IsFromProduct
		{
			// ProductID is null without an allocation, so only a product ID above 0 counts as
			// coming from a product.
			get { return (ProductID != null && ProductID > 0); }
		}

		public string POItemTotalFormatted
		{
			get { string f = ""; if (Invoice != null && Invoice.Currency != null) { f = Invoice.Currency.DisplayFormat; } return POItemsTotalInInvoiceCurrency.ToString(f); }
		}

		public decimal POItemsTotalInInvoiceCurrency
		{
			get
			{
				decimal total = new decimal(0);
				// Invoice must be loaded here because its rate is read without a null check. A
				// rate of 0 is treated as 1 so the total is not zeroed.
				decimal currencyExchangeRate = Invoice.ExchangeRate;
				if (currencyExchangeRate == 0)
				{
					currencyExchangeRate = 1;
				}
				foreach (TPurchaseOrderItem pi in this.POItems)
				{
					if (pi.PurchaseOrder.ExchangeRate != 0)
					{
						// Each PO total is taken out of its order's rate and into the invoice's
						// rate. For example, 100 at PO rate 1.25 with invoice rate 1.10 gives 100
						// / 1.25 × 1.10 = 88.00. Orders with rate 0 add nothing.
						total += pi.TotalStored / pi.PurchaseOrder.ExchangeRate * currencyExchangeRate;
					}
					else
					{
						total += 0;
					}
				}
				total = Garrora.Utilities.Rounding.Round(total, 2);
				return total;
			}
		}

		[GarroraReportOptions(true, false, "Cost Total")]
		public string CostTotalFormatted
		{
			get { if (Invoice != null && Invoice.Currency != null) { return CostTotal.ToString(Invoice.Currency.DisplayFormat); } else { return ""; } }
		}

		public decimal CostTotal
		{
			get
			{
				// The PO cost is used only when the flag is set and at least one linked PO item
				// survives the filters in POItems. Otherwise the cost is computed from CostEach.
				if (CostFromPOItems && POItems.Count > 0)
				{
					return POItemsTotalInInvoiceCurrency;
				}
				else
				{
				    // For example, quantity 10 with unit of sale 5 and cost 3 gives 6, and a group
				    // quantity of 2 makes it 12. UnitOfSale never returns 0, so the division is
				    // safe.
				    decimal result = Quantity / UnitOfSale * _CostEach;
                    TItemGroup i = null;
                    // The parent must implement IHasGroupedItems whenever it is set, because the
                    // explicit cast throws InvalidCastException otherwise.
                    if (ParentObject != null)
						i = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate (TItemGroup o) { return o.ID == GroupID; });
                    if (i != null)
                    {
                        return Garrora.Utilities.Rounding.Round(result * i.Qty);
                    }
                    else
                    {
                        return Garrora.Utilities.Rounding.Round(result);
                    }
				}
			}
		}

		public List<TStockAllocation> Returns
		{
			get
			{
				// Returns null, not an empty list, when there is no allocation.
				if (ProductAllocation == null) return null;
				return ProductAllocation.StockAllocations.FindAll(delegate (TStockAllocation o) { return o.Return; });
			}
		}

		public List<TJobItem> JobItems
		{
			get 
			{
				if (JobItems_CACHED == false)
				{
					_JobItems = new List<TJobItem>();
					// Links are followed in both directions. An object reached more than once is
					// kept only once, matched by ID.
					List<TBase> l = TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, this);
					foreach (TBase b in l)
					{
						if (b as TJobItem != null && _JobItems.Find(delegate(TJobItem o) { return o.ID == ((TJobItem)b).ID; }) == null)
						{
							_JobItems.Add((TJobItem)b);
						}
					}
					JobItems_CACHED = true;
				}
				return _JobItems;
			}
		}

		public void ClearPOItemsCACHEDFlag()
		{
			// Forces POItems to read the links again on its next use, e.g. after purchase orders
			// are linked or unlinked.
			this.POItems_CACHED = false;
		}

		public List<TPurchaseOrderItem> POItems
		{
			get 
			{
				if (POItems_CACHED == false)
				{
					_POItems = new List<TPurchaseOrderItem>();
					List<TBase> l = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, this);
					foreach (TBase b in l)
					{
						// A linked PO item is kept only if its order exists, is neither archived
						// nor deleted, is one of this invoice's purchase orders, and has not
						// already been added by ID. Without an invoice the list is always empty.
						if (b as TPurchaseOrderItem != null
							&& ((TPurchaseOrderItem)b).PurchaseOrder != null
							&& ((TPurchaseOrderItem)b).PurchaseOrder.ArchivedOrDeleted == false
							&& Invoice != null
							&& Invoice.PurchaseOrders.Exists(delegate (TPurchaseOrder o) { return o.ID == ((TPurchaseOrderItem)b).PurchaseOrderID; })
							&& _POItems.Find(delegate(TPurchaseOrderItem o) { return o.ID == ((TPurchaseOrderItem)b).ID; }) == null)
						{
							_POItems.Add((TPurchaseOrderItem)b);
						}
					}
					POItems_CACHED = true;
				}
				return _POItems;
			}
		}

		[GarroraReportOptions(true, false, "Tax Code")]
		public int? TaxCodeCode
		{
			get
			{
				if (this.TaxCode != null)
					return this.TaxCode.Code;
				else
					return null;
			}
		}

		public TTaxCode TaxCode
		{
			get
			{
				if (TaxCode_CACHED == false)
				{
					_TaxCode = null;
					try
					{
						// A tax code is optional. ID 0 or a missing record both give null.
						if (TaxCodeID > 0)
							_TaxCode = new TTaxCode(TaxCodeID, eReadOptions.Archived);
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
						// invoice items need not have tax codes
					}
					TaxCode_CACHED = true;
				}
				return _TaxCode;
			}
		}

		public int TaxCodeID
		{
			get
			{
				return this._TaxCodeID;
			}
			set
			{
				if (propertyChangeChecks(this, _TaxCodeID, value))
				{
					// propertyChangeChecks may pass even when the value is equal, so the tax rates
					// are copied only on a real change.
					bool taxCodeChanged = (_TaxCodeID != value);
					_TaxCodeID = value;
					TaxCode_CACHED = false;

					if (taxCodeChanged)
					{
						try
						{
							// Copies the code's rate, and its DRC rate when the code is DRC
							// (otherwise 0). Both setters call RecalcTax. If the code is missing,
							// the existing rates stay as they are.
							TTaxCode tc = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE);
							this.TaxRate = tc.TaxRate;
							DRCRate = (tc.DRC ? tc.DRCRate : 0);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{
							// invoice items need not have tax codes
						}
					}

					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal DiscountAmount
		{
			get
			{
				// A negative markup is a discount on one unit's price. For example, price 50 with
				// markup -10 gives 5.00; a positive markup gives 0 here.
				if (Markup < 0)
				{
					return Garrora.Utilities.Rounding.Round(Price * -1 * Markup / 100);
				}
				return 0;
			}
		}

		public decimal MarkupAmount
		{
			get
			{
				// Price 50 with markup 20 gives 10.00 per unit. A zero or negative markup gives 0.
				if (Markup > 0)
				{
					return Garrora.Utilities.Rounding.Round(Price * Markup / 100);
				}
				return 0;
			}
		}

		[GarroraReportOptions(true, false, "Markup", displayFormat: GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal MarkupForReporting
		{
			get { return Markup / 100; }
		}

		public decimal Markup
		{
			get
			{
				return _Markup;
			}
			set
			{
				if (propertyChangeChecks(this, _Markup, value))
				{
					_Markup = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

					// RecalcTax runs after this notification. It assigns TaxAmount and DRCAmount
					// through their setters, which send their own notifications.
					RecalcTax();
				}
			}
		}

		[GarroraReportOptions(true, false, "Tax Rate", displayFormat: GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal TaxRateForReporting
		{
			get { return TaxRate / 100; }
		}

		public decimal TaxRate
		{
			get
			{
				return _TaxRate;
			}
			set
			{
				if (propertyChangeChecks(this, _TaxRate, value))
				{
					_TaxRate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

					RecalcTax();
				}
			}
		}

		public string DRCRatePrint
		{ 
			// Appends "%" to the rate's default decimal text, e.g. 20 gives "20%".
			get { return DRCRate.ToString() + "%";} 
		}

		public decimal DRCRate
		{
			get
			{
				return _DRCRate;
			}
			set
			{
				if (propertyChangeChecks(this, _DRCRate, value))
				{
					_DRCRate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

					RecalcTax();
				}
			}
		}

		public decimal TaxAmount
		{
			get
			{
				return _TaxAmount;
			}
			set
			{
				// Public setter, but any later RecalcTax overwrites the value from Total and
				// TaxRate.
				if (propertyChangeChecks(this, _TaxAmount, value))
				{
					_TaxAmount = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal TaxAmountNotRounded
		{
			get
			{
				return _TaxAmountNotRounded;
			}
			set
			{
				if (propertyChangeChecks(this, _TaxAmountNotRounded, value))
				{
					_TaxAmountNotRounded = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal? DRCAmountForLists
		{
			get 
			{
				// Returns null unless positive, so lists show a blank instead of 0 for items
				// without DRC.
				if (DRCAmount > 0) return DRCAmount;
				return null;
			}
		}

		public decimal DRCAmount
		{
			get
			{
				return _DRCAmount;
			}
			set
			{
				if (propertyChangeChecks(this, _DRCAmount, value))
				{
					_DRCAmount = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal DRCAmountNotRounded
		{
			get
			{
				return _DRCAmountNotRounded;
			}
			set
			{
				if (propertyChangeChecks(this, _DRCAmountNotRounded, value))
				{
					_DRCAmountNotRounded = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal DispatchedStockQty
		{
			get
			{
				// The stored dispatched quantity is used unless the item has a stock product whose
				// allocation is stock-controlled (checked only when V3ID > 0). In that case the
				// quantity is the sum of the per-batch dispatched quantities.
				if (ProductAllocation == null || ProductAllocation.Product == null || ProductAllocation.Product.ProductType != TProduct.eProductType.Stock || (V3ID > 0 && ProductAllocation.ControlsStock == false))
				{
					return this._QuantityDispatched;
				}

				decimal total = 0;
				foreach (BatchDispatchedQty bdq in this.BatchSummary)
				{
					total += bdq.DispatchedQty;
				}
				return total;
			}
			set
			{
				if (ProductAllocation == null || ProductAllocation.Product == null || ProductAllocation.Product.ProductType != TProduct.eProductType.Stock || (V3ID > 0 && ProductAllocation.ControlsStock == false))
				{
					if (propertyChangeChecks(this, _QuantityDispatched, value))
					{
						// The stored value is clamped to Quantity. For example, with quantity 5,
						// setting 7 stores 5.
						if (value > Quantity)
							value = Quantity;
						_QuantityDispatched = value;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
				else
				{
					// Each access to BatchSummary builds a new list from the stock allocations.
					// Every DispatchedQty assignment fires DispatchedQtyChanged, which updates
					// those allocations, so the next BatchSummary[i] already reflects earlier
					// steps.
					if (propertyChangeChecks(this, DispatchedStockQty, value))
					{
						decimal origVal = DispatchedStockQty;
						decimal difference = value - origVal;
						decimal total = 0;
						// An increase fills batches from first to last, each up to its Qty. For
						// example, with batches (Qty 3, dispatched 3) and (Qty 4, dispatched 1),
						// raising 4 to 6 puts 2 on the second batch. Any amount beyond total batch
						// capacity is not placed.
						if (difference > 0)
						{
							for (int i = 0; i < BatchSummary.Count; i++)
							{
								BatchDispatchedQty bdq = BatchSummary[i];
								if (bdq.DispatchedQty < bdq.Qty)
								{
									decimal diff = 0;
									if (bdq.Qty - bdq.DispatchedQty < difference - total)
									{
										diff = bdq.Qty - bdq.DispatchedQty;
									}
									else
									{
										diff = difference - total;
									}
									bdq.DispatchedQty = bdq.DispatchedQty + diff;
									total += diff;
									
								}

								if ((difference - total) <= 0)
								{
									break;
								}
							}
						}
						else
						{
							// A decrease takes quantity back from the last batch first, down to 0.
							// With the batches above at 3 and 1, lowering 4 to 1 empties the
							// second batch, then reduces the first from 3 to 1.
							difference = -difference;
							for (int i = BatchSummary.Count -1 ; i >= 0; i--)
							{
								BatchDispatchedQty bdq = BatchSummary[i];
								if (bdq.DispatchedQty > 0)
								{
									decimal diff = 0;
									if (bdq.DispatchedQty < difference - total)
									{
										diff = bdq.DispatchedQty;
									}
									else
									{
										diff = difference - total;
									}
									bdq.DispatchedQty = bdq.DispatchedQty - diff;
									total += diff;
								}

								if ((difference - total) <= 0)
								{
									break;
								}
							}
						}
					}
				}
			}
		}

		public int UnitOfSale
		{
			// Values of 0 or below read as 1, and the setter stores 1 for them. This keeps the
			// divisions in Total and CostTotal from dividing by zero.
			get { if (this._UnitOfSale <= 0) { return 1; } else { return this._UnitOfSale; } }
			set
			{
				if (value <= 0)
				{
					value = 1;
				}
				if (propertyChangeChecks(this, _UnitOfSale, value))
				{
					_UnitOfSale = value;
					RecalcTax();
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public bool ControlsStock
		{
			get
			{
				// Returns false without an allocation. Otherwise the allocation's own flag
				// decides.
				if (ProductAllocation == null) return false;
				return ProductAllocation.ControlsStock;
			}
		}

		public List<TBase> Links
		{
			// Read from the linker on each access, with no cache.
			get { return TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.ANY); }
		}

		public decimal ReturnedQty
		{
			get
			{
				decimal result = 0;
				if (ProductAllocation != null)
				{
					// Return allocations are stored as negative quantities, so -2 and -1 add up to
					// a returned quantity of 3.
					List<TStockAllocation> returns = ProductAllocation.StockAllocations.FindAll(delegate (TStockAllocation o) { return o.Return; });
					foreach (TStockAllocation sa in returns)
					{
						// these are stored in negatives
						result += (sa.Quantity * -1);
					}
				}
				return result;
			}
		}

		[GarroraReportOptions(true, true, "Qty", displayFormat: GarroraReportOptions.eDisplayFormat.None, summaryType: GarroraReportOptions.eSummaryType.Sum, usage: GarroraReportOptions.eUsage.ListsAndReports)]
		public decimal Quantity
		{
			get
			{
				// With an allocation, the allocation's quantity is the source of truth and
				// _Quantity is ignored.
				if (ProductAllocation == null)
				{
					return this._Quantity;
				}
				return ProductAllocation.Quantity;
			}
			set
			{
				if (ProductAllocation == null)
				{
					if (propertyChangeChecks(this, _Quantity, value))
					{
						_Quantity = value;
						// Without an allocation, DispatchedStockQty reads _QuantityDispatched.
						// Lowering the quantity below it pulls the dispatched figure down to
						// match.
						if (DispatchedStockQty > value)
						{
							_QuantityDispatched = value;
						}
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

						RecalcTax();
					}
				}
				else
				{
					// With an allocation, the quantity cannot go below what is already dispatched.
					// For example, with 4 dispatched, setting 2 stores 4. No property-change
					// notification is raised for this item on this path.
					if (DispatchedStockQty > value)
					{
						value = DispatchedStockQty;
					}
					ProductAllocation.Quantity = value;

					RecalcTax();
				}
			}
		}

		public void RecalcTax()
		{
			// Tax is worked from the rounded Total. For example, Total 99.99 at 20% gives 19.998
			// unrounded and 20.00 rounded. The unrounded fields are written directly, with no
			// notification, and the rounded ones go through their setters.
			_TaxAmountNotRounded = Garrora.Utilities.Rounding.Round(Total * TaxRate / 100, 6);
			_DRCAmountNotRounded = Garrora.Utilities.Rounding.Round(Total * DRCRate / 100, 6);

			TaxAmount = Garrora.Utilities.Rounding.Round(_TaxAmountNotRounded, 2);
			DRCAmount = Garrora.Utilities.Rounding.Round(_DRCAmountNotRounded, 2);
		}

		public decimal TotalGross
		{
			get
			{
				// Adds only the normal tax. DRCAmount is not part of the gross.
				return Total + TaxAmount;
			}
		}

		public decimal TotalInNativeCurrency
		{
			get
			{
				// Converts only when the parent object is the invoice and returns 0 otherwise.
				// TotalNativeCurrency below uses the lazily loaded Invoice and falls back to Total
				// instead.
				if (ParentObject as TInvoice != null)
				{
					return Utils.ConvertBetweenExchangeRates(Total, ((TInvoice)ParentObject).CurrencyID, ((TInvoice)ParentObject).ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
				}
				else
				{
					return 0;
				}
			}
		}

		[GarroraReportOptions(true, false, "Total")]
		public string TotalFormatted
		{
			get { if (Invoice != null && Invoice.Currency != null) { return Total.ToString(Invoice.Currency.DisplayFormat); } else { return ""; } }
		}

		public decimal Total
		{
			get
			{
				// For example, quantity 3, unit of sale 1, price 10 and markup 15 give 30 + 4.50 =
				// 34.50. That is rounded to 2 places before any group multiplier.
				decimal result = Quantity / UnitOfSale * _Price;
				decimal markup = (result / 100) * _Markup;
				result = result + markup;
				result = Garrora.Utilities.Rounding.Round(result, 2);
				TItemGroup i = null;
				// A group found in the parent's ItemGroups multiplies the line. With a group
				// quantity of 2, 34.50 becomes 69.00. As in CostTotal, a set parent must implement
				// IHasGroupedItems.
				if (ParentObject != null)
					i = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate (TItemGroup o) { return o.ID == GroupID; });
				if (i != null)
				{
					return Garrora.Utilities.Rounding.Round(result * i.Qty);
				}
				else
				{
					return result;
				}
			}
		}

		[GarroraReportOptions(true, true, "Total (Native)", displayFormat: GarroraReportOptions.eDisplayFormat.Money, summaryType: GarroraReportOptions.eSummaryType.Sum, usage: GarroraReportOptions.eUsage.ListsAndReports)]
		public decimal TotalNativeCurrency
		{
			get
			{
				// Converts from the invoice's currency and rate to the default currency's. Without
				// an invoice or currency, the unconverted Total is returned.
				if (Invoice != null && Invoice.Currency != null)
				{
					return Utils.ConvertBetweenExchangeRates(Total, Invoice.CurrencyID, Invoice.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
				}
				else
				{
					return Total;
				}
			}
		}

		[GarroraReportOptions(true, true, "Price Each")]
		public string SellEachPriceFormatted
		{
			get { if (Invoice != null && Invoice.Currency != null) { return SellEachPrice.ToString(Invoice.Currency.DisplayFormat); } else { return ""; } }
		}

		public decimal SellEachPrice
		{
			get
			{
				// Unrounded and per unit: price 10 with markup 15 gives 11.5.
				decimal markup = Price * Markup / 100;
				return Price + markup;
			}
		}

		[GarroraReportOptions(true, false, "Price Each (before markup)")]
		public string PriceFormatted
		{
			get
			{
				decimal value = Price;
				// With no invoice or currency the format is null, and decimal.ToString then uses
				// its general format.
				return	value.ToString(Invoice?.Currency?.DisplayFormat);
			}
		}

		public decimal Price
		{
			get
			{
				return this._Price;
			}
			set
			{
				if (propertyChangeChecks(this, _Price, value))
				{
					_Price = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				
					RecalcTax();
				}
			}
		}

		public eItemType ItemType
		{
			get
			{
				// Invoice items always report Material. Assignments are ignored.
				return eItemType.Material;
			}
			set
			{
				// n/a
			}
		}

		public decimal ItemOrder
		{
			get { return this._ItemOrder; }
			set
			{
				if (propertyChangeChecks(this, _ItemOrder, value))
				{
					_ItemOrder = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public void SetItemOrder(decimal value)
		{
			// Sets the order without change checks or notification, unlike the ItemOrder setter.
			_ItemOrder = value;
		}

		[GarroraReportOptions(true, false, "Group")]
		public string ItemGroupName
		{
			get
			{
				if (ItemGroup == null)
					return "";
				return this.ItemGroup.Description;
			}
		}

		public decimal? ItemGroupQty
		{
			get
			{
				if (ItemGroup == null)
					return null;
				return ItemGroup.Qty;
			}
		}

		public decimal ItemGroupOrder
		{
			get
			{
				if (ItemGroup == null) return (decimal)0.00;
				return ItemGroup.Order;
			}
		}

		public decimal GroupAndItemOrder
		{
			get
			{
				// Group order is weighted by 10000, so group 2 with item order 5 gives 20005.
				// Items sort within their group as long as item orders stay below 10000.
				return ((ItemGroupOrder * 10000) + ItemOrder );
			}
		}

		#region StockAllocation
		public string AllocationLocationInfo
		{
			get
			{
				List<TProductLocation> pls = new List<TProductLocation>();
				foreach (Garrora.Stock.BatchDispatchedQty bdq in BatchSummary)
				{
					// Locations are taken in batch order and counted once by ID. One location
					// shows its description; several show a count such as "(x3)".
					if (bdq.ProductLocation != null && pls.Find(delegate(TProductLocation o) { return o.ID == bdq.ProductLocation.ID; }) == null)
					{
						pls.Add(bdq.ProductLocation);
					}
				}

				if (pls.Count == 0)
				{
					return "";
				}
				else
					if (pls.Count == 1)
					{
						return pls[0].Description;
					}
				return "(x" + pls.Count.ToString() + ")";
			}
		}

		public List<Garrora.Stock.BatchDispatchedQty> BatchSummary
		{
			get
			{
				// A new list is built on every read, so changes to its entries last only through
				// the DispatchedQtyChanged callback wired below.
				List<Garrora.Stock.BatchDispatchedQty> batchSummary = new List<Garrora.Stock.BatchDispatchedQty>();

				if (StockAllocations != null)
				{
					// Only allocations for this item's product are summarised. Those sharing a
					// batch location link are merged, adding up their quantities and dispatched
					// quantities.
					foreach (TStockAllocation sa in StockAllocations.FindAll(delegate (TStockAllocation o) { return o.BatchLocationLink.ProductID == ProductID; }))
					{
						Garrora.Stock.BatchDispatchedQty existingBDQ = batchSummary.Find(delegate(Garrora.Stock.BatchDispatchedQty o) { return o.BatchLocationLink.ID == sa.BatchLocationLink.ID; });
						if (existingBDQ == null)
						{
							existingBDQ = new Garrora.Stock.BatchDispatchedQty(sa.BatchLocationLink, sa.NewDispatchedQuantity, sa.Quantity);

							batchSummary.Add(existingBDQ);
						}
						else
						{
							existingBDQ.Qty = existingBDQ.Qty + sa.Quantity;
							existingBDQ.DispatchedQty = existingBDQ.DispatchedQty + sa.NewDispatchedQuantity;
						}
					}
				}
				// Remove any none issue batches
				batchSummary.RemoveAll(delegate (Garrora.Stock.BatchDispatchedQty o) { return o.Qty == 0; });

				foreach (Garrora.Stock.BatchDispatchedQty bdq in batchSummary)
				{
					// Each entry reports dispatched-quantity edits back to this item, which
					// spreads them over the underlying stock allocations.
					bdq.OnDispatchedQtyChanged = DispatchedQtyChanged;
					bdq.EnforceLimits = true;
				}
				return batchSummary;
			}
		}

		private void DispatchedQtyChanged(Garrora.Stock.BatchDispatchedQty sender, decimal oldValue)
		{
			// The change is handled as a positive amount with a direction, and is spread over the
			// allocations for the batch's link in list order.
			bool increase = (sender.DispatchedQty > oldValue);
			decimal diff = sender.DispatchedQty - oldValue;
			if (increase == false)
			{
				diff *= -1;
			}
			decimal done = 0;
			foreach (TStockAllocation sa in StockAllocationsONLY_THIS_PRODUCTID)
			{
				if (sa.BatchLocationLinkID == sender.BatchLocationLink.ID)
				{
					if (increase)
					{

						// Raising fills each allocation up to its own quantity. For example, with
						// A (qty 2, dispatched 2) and B (qty 3, dispatched 0), raising the batch
						// by 2 skips A and sets B to 2.
						if (sa.NewDispatchedQuantity < sa.Quantity)
						{
							decimal remaining = sa.Quantity - sa.NewDispatchedQuantity;
							if (diff - done < remaining)
							{
								sa.NewDispatchedQuantity += (diff - done);
								done += (diff - done);
							}
							else
							{
								sa.NewDispatchedQuantity += remaining;
								done += remaining;
							}
						}

						if ((diff - done) <= 0)
						{
							break;
						}
					}
					else
					{
						// Lowering takes from each allocation in turn until the amount is used up
						// or the allocation reaches 0.
						if (sa.NewDispatchedQuantity > 0)
						{
							if (sa.NewDispatchedQuantity > diff - done)
							{
								sa.NewDispatchedQuantity -= (diff - done);
								done += (diff - done);
							}
							else
							{
								done += sa.NewDispatchedQuantity;
								sa.NewDispatchedQuantity = 0;
							}
						}

						if ((diff - done) <= 0)
						{
							break;
						}
					}
				}
			}

			// Raised after the allocations are updated, so listeners see the new batch totals.
			this.firePropertyChangeEvent(this, new TPropertyDescriptor("__DISPATCHEDQTYFROMBATCH"));
		}

		public List<TStockAllocation> StockAllocations
		{
			get
			{
				// Returns null when there is no allocation. BatchSummary checks for this and
				// returns an empty summary.
				if (ProductAllocation == null) return null;
				return ProductAllocation.StockAllocations;
			}
		}

		public List<TStockAllocation> StockAllocationsONLY_THIS_PRODUCTID
		{
			get
			{
				if (ProductAllocation == null) return null;
				return ProductAllocation.StockAllocationsONLY_THIS_PRODUCTID;
			}
		}

		public StockLocationDetails StockAllocationDetails
		{
			// Created empty in the constructor before any database read.
			get;
			set;
		}
		#endregion StockAllocation

		public int ProductAllocationID
		{
			get
			{
				return this._ProductAllocationID;
			}
			set
			{
				if (propertyChangeChecks(this, _ProductAllocationID, value))
				{
					_ProductAllocationID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal AllocatedQuantity
		{
			get
			{
				if (ProductAllocation == null) return 0;
				return ProductAllocation.AllocatedQuantity;
			}
		}

		public TProductAllocation ProductAllocation
		{
			get
			{
				if (ProductAllocation_CACHED == false)
				{
					try
					{
						// The allocation is loaded only for a positive ID, using AnyButDraft, and
						// its parent is set to this item. A missing record caches null.
						if (_ProductAllocationID > 0)
						{
							_ProductAllocation = new TProductAllocation(_ProductAllocationID, eReadOptions.AnyButDraft);
							_ProductAllocation.ParentObject = this;
						}
						else
						{
							_ProductAllocation = null;
						}
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
						_ProductAllocation = null;
					}
					ProductAllocation_CACHED = true;
				}
				return _ProductAllocation;
			}

			set
			{
				// Assigning an allocation keeps the ID in step and marks the cache valid, with no
				// change checks or notification. The ID reaches the database on the next
				// UpdateSpecific.
				_ProductAllocation = value;
				if (value == null)
				{
					_ProductAllocationID = 0;
				}
				else
				{
					_ProductAllocationID = value.ID;
				}
				ProductAllocation_CACHED = true;
			}
		}

		[GarroraReportOptions(true, false, "Package Description")]
		public string ProductPackageDescription
		{
			get
			{
				if (Product != null)
				{
					return Product.PackageDescription;
				}
				else
				{
					return "";
				}
			}
		}

		public TProduct Product
		{
			get
			{
				if (ProductAllocation == null)
				{
					return null;
				}
				return ProductAllocation.Product;
			}
		}

		public string ProductCode
		{
			get
			{
				if (Product == null) return "";
				return Product.ProductCode;
			}
		}

		public string ProductCodeAndType
		{
			get
			{
				if (Product == null) return "";
				return Product.ProductCodeAndType;
			}
		}

		[GarroraReportOptions(true, false, "Product Weight")]
		public decimal ProductWeight
		{
			get 
			{
				if (Product != null)
				{
					return this.Product.WeightValue;
				}
				else
				{
					return 0;
				}
			}
		}

		public int? ProductID
		{
			get
			{
				if (ProductAllocation == null)
				{
					return null;
				}
				// With an allocation present, its Product is read without a null check, so an
				// allocation always needs a product here.
				return ProductAllocation.Product.ID;
			}
			set
			{
				// Ignored when there is no allocation or the value is null. Otherwise the product
				// is changed on the allocation.
				if (ProductAllocation != null && value != null)
				{
					ProductAllocation.ProductID = (int)value;
				}
			}
		}
		
		#region Constructors
		public TInvoiceItem()
			:this(-1, eReadOptions.none)
		{}
	
		public TInvoiceItem(int ItemID, TBase.eReadOptions opt)
			:base(ItemID, opt)
		{
			StockAllocationDetails = new StockLocationDetails();
			this._databaseTableName = DatabaseTableName;
			// The database is read only for a positive ID. Row values reach the fields through
			// LoadDataSpecific.
			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}
		#endregion Constructors

		public override TBase Root
		{
			get
			{
				// The root is the nearest TInvoice found by FindRoot.
				return this.FindRoot(typeof(TInvoice));
			}
		}

		#region Public methods

		public override void Add()
		{
			Add(true);
		}
	
		public override void Add(bool CreateDraft)
		{
			base.Add(CreateDraft);
			// The backing field is set directly, so a new item starts at quantity 1 without a
			// notification or a tax recalculation. Its cost source comes from the purchasing
			// setting.
			this._Quantity = 1;
			CostFromPOItems = Settings.Purchasing.UsePOCost;
		}

		public TInvoiceItem CloneShallow()
		{
			// MemberwiseClone shares every reference field with the source. The product allocation
			// is cloned as well and given the clone as parent, so changes to quantities on the
			// clone do not reach the source's allocation.
			var result = (TInvoiceItem)MemberwiseClone();
			if (result.ProductAllocation != null)
			{
				result.ProductAllocation = result.ProductAllocation.CloneShallow();
				result.ProductAllocation.ParentObject = result;
			}
			return result;
		}

		#endregion

		#region Static methods
		///<Summary>Gets a list of objects with their associated StockAllocation objects of a chosen type up to a selected customer</Summary>
		public static List<TInvoiceItem> GetInvoiceItemWithProductAllicationsForCustomer(int customerID, bool JustProducts)
		{
			TInvoiceItem temp = new TInvoiceItem();
			List<TInvoiceItem> itemarray = new List<TInvoiceItem>();
			TSuperBase.DbContainer dbContainer = null;
			int maxResults = -1;
			try
			{
				String getListSql;

				if (JustProducts)
				{
					// Joins each item to its invoice to filter by customer company. This branch
					// also requires an allocation, i.e. items that came from a product.
					getListSql = "select invoiceItem.*, invoice.CompanyID from (InvoiceItem ";
					getListSql += "inner join ";
					getListSql += "invoice on invoice.ID = InvoiceItem.InvoiceID) ";
					getListSql += "where ";
					getListSql += "InvoiceItem.ProductAllocationID > 0 and invoice.CompanyID = {0} ";
					// Sql.Format is given true and the invoice table name to expand the "{!dad}"
					// token, and the customer ID for {0}.
					getListSql += "{!dad}";

					getListSql = Sql.Format(getListSql, true, TInvoice.DatabaseTableName, customerID);
				}
				else
				{
					getListSql = "select invoiceItem.*, invoice.CompanyID from (InvoiceItem ";
					getListSql += "inner join ";
					getListSql += "invoice on invoice.ID = InvoiceItem.InvoiceID ) ";
					getListSql += "where ";
					getListSql += "invoice.CompanyID = {0} ";
					getListSql += "{!dad}";

					getListSql = Sql.Format(getListSql, true, TInvoice.DatabaseTableName, customerID);
				}

				dbContainer = GetListStart(getListSql);
				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					temp = new TInvoiceItem();
					temp.LoadData(dbContainer.dataReader, false);
					itemarray.Add(temp);
					
					// maxResults is -1, so this break never fires and every row is read. The
					// finally block below releases the reader even if a row fails to load.
					if (count >= maxResults && maxResults >= 0) break;
				}
			}
			finally
			{
				// MUST clean up
				GetListEnd(dbContainer);
			}
			return itemarray;
		}

		public static List<TInvoiceItem> GetListWithOutstandingAllocations()
		{
			TInvoiceItem temp = new TInvoiceItem();
			List<TInvoiceItem> itemarray = new List<TInvoiceItem>();
			TSuperBase.DbContainer dbContainer = null;
			int maxResults = -1;

			try
			{
				string inv = Sql.Format(" {!dad} ", true, TInvoice.DatabaseTableName);
				string ii = Sql.Format(" {!dad} ", true, DatabaseTableName);
				string pa = Sql.Format(" {!dad} ", true, TProductAllocation.DatabaseTableName);
				
				string SQL = "SELECT * FROM InvoiceItem WHERE ID IN (";
				SQL += "SELECT InvoiceItem.ID ";
				// Items are joined to their invoice, allocation and product. The LEFT JOIN keeps
				// allocations with no stock allocations, whose SUM is then NULL.
				SQL += "FROM (Invoice INNER JOIN (InvoiceItem INNER JOIN (ProductAllocation INNER JOIN Product ON Product.ID=ProductAllocation.ProductID) " +
					"ON ProductAllocation.ID = InvoiceItem.ProductAllocationID) ON InvoiceItem.InvoiceID = Invoice.ID) " +
					"LEFT JOIN StockAllocation ON StockAllocation.ProductAllocationID = ProductAllocation.ID ";
				SQL += "WHERE ProductAllocation.ControlsStock = {true} ";
				SQL += "AND Product.ProductType = 'Stock' ";
				SQL += inv + ii + pa + " ";
				SQL += "GROUP BY InvoiceItem.ID, ProductAllocation.Quantity ";
				// An item is outstanding when less stock is allocated than its allocation
				// quantity, or when nothing is allocated and the quantity is above 0. For example,
				// quantity 5 with allocations 2 and 1 is included.
				SQL += "HAVING (SUM(StockAllocation.Quantity) < ProductAllocation.Quantity) OR ((SUM(StockAllocation.Quantity) IS NULL) AND (ProductAllocation.Quantity > 0)) ";
				SQL += ")";

				SQL = Sql.Format(SQL);
				dbContainer = GetListStart(SQL);
				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					temp = new TInvoiceItem();
					temp.LoadData(dbContainer.dataReader, false);
					itemarray.Add(temp);
					if (count >= maxResults && maxResults >= 0) break;
				}
			}
			finally
			{
				// MUST clean up
				GetListEnd(dbContainer);
			}
			return itemarray;
		}
		public static List<TInvoiceItem> GetListForPA(int productAllocationID)
		{
			TInvoiceItem temp = new TInvoiceItem();
			List<TInvoiceItem> itemarray = new List<TInvoiceItem>();
			TSuperBase.DbContainer dbContainer = null;
			int maxResults = -1; // unlimited

			try
			{
				// Finds every item that refers to the given product allocation. Sql.Format fills
				// the table name and ID.
				dbContainer = GetListStart(Sql.Format("select * from {0} where productallocationID = {1} {!dad} ", DatabaseTableName, productAllocationID));
				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					temp = new TInvoiceItem();
					temp.LoadData(dbContainer.dataReader, false);
					itemarray.Add(temp);

					if (count >= maxResults && maxResults >= 0) break;
				}
			}
			finally
			{
				// MUST clean up
				GetListEnd(dbContainer);
			}
			return itemarray;
		}

		/// <summary>
		/// Note the invoices might be draft
		/// </summary>
		/// <param name="POItemID"></param>
		/// <returns></returns>
		public static List<TInvoiceItem> GetListForPOItem(int POItemID)
		{
			TInvoiceItem temp = new TInvoiceItem();
			List<TInvoiceItem> itemarray = new List<TInvoiceItem>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			int maxResults = -1; // unlimited
			try
			{
				// The rows come back sorted by description for display, using a culture-aware
				// CompareTo.
				dbContainer = GetListStart(Sql.Format("select * from {0} where [POItemID]={1} {!dad}", DatabaseTableName, POItemID));
				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					temp = new TInvoiceItem();
					temp.LoadData(dbContainer.dataReader, false);
					itemarray.Add(temp);
					if (maxResults >= 0 && count >= maxResults) break;
				}

				itemarray.Sort(delegate (TInvoiceItem a, TInvoiceItem b) { return a.Description.CompareTo(b.Description); });
			}
			finally
			{
				GetListEnd(dbContainer);
			}
			return itemarray;
		}

		public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
			List<TSuperBase> results = new List<TSuperBase>();
			// The caller's SQL is run as given. Each row is loaded as an invoice item and returned
			// as its base type.
			List<TInvoiceItem> itemList = GetListSQL(SQL);
			foreach (TInvoiceItem x in itemList)
			{
				results.Add(x);
			}
			return results;
		}

		private static List<TInvoiceItem> GetListSQL(string SQL)
		{
			TInvoiceItem temp = new TInvoiceItem();
			List<TInvoiceItem> itemarray = new List<TInvoiceItem>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			int maxResults = -1; // unlimited
			try
			{
				dbContainer = GetListStart(SQL);
				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					temp = new TInvoiceItem();
					temp.LoadData(dbContainer.dataReader, false);
					itemarray.Add(temp);
					if (maxResults >= 0 && count >= maxResults) break;
				}
			}
			finally
			{
				// MUST clean up
				GetListEnd(dbContainer);
			}
			return itemarray;
		}

		///<Summary>Returns a list containing TInvoiceItem objects</Summary>
		public static List<TInvoiceItem> GetList()
		{
			// A null parent means every invoice item in the table.
			return GetList(null);
		}		
		
		public static List<TInvoiceItem> GetListByInvoiceID(int invoiceID)
		{
			TInvoiceItem temp = new TInvoiceItem();
			List<TInvoiceItem> itemarray = new List<TInvoiceItem>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			int maxResults = -1; // unlimited
			try
			{
				// Unlike GetList(parent), the items get no parent object. Invoice, ItemGroup and
				// Total therefore read from the database rather than an in-memory invoice.
				dbContainer = GetListStart(Sql.Format("select * from {0} where [InvoiceID]={1} {!dad}", DatabaseTableName, invoiceID));
				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					temp = new TInvoiceItem();
					temp.LoadData(dbContainer.dataReader, false);
					itemarray.Add(temp);
					if (maxResults >= 0 && count >= maxResults) break;
				}

				itemarray.Sort(delegate (TInvoiceItem a, TInvoiceItem b) { return a.Description.CompareTo(b.Description); });
			}
			finally
			{
				GetListEnd(dbContainer);
			}
			return itemarray;
		}

		///<Summary>Returns a list containing TInvoiceItem objects for a matching parent object or all records if parent object is null</Summary>
		public static List<TInvoiceItem> GetList(TBase parentObject)
		{
			TInvoiceItem temp = new TInvoiceItem();
			List<TInvoiceItem> itemarray = new List<TInvoiceItem>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
			int maxResults = -1; // unlimited
			try
			{
				string mySQL;
				if (parentObject == null)
				{
					// "where 1=1" lets the "{!dad}" expansion follow a WHERE clause even without a
					// real filter.
					mySQL = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
				}
				else
				{
					mySQL = Sql.Format("select * from {0} where [InvoiceID]={1} {!dad}", DatabaseTableName, parentObject.ID);
				}

				dbContainer = GetListStart(mySQL);
				int count = 0;
				while (dbContainer.dataReader.Read())
				{
					count++;
					temp = new TInvoiceItem();
					temp.LoadData(dbContainer.dataReader, false);
					itemarray.Add(temp);
					// Setting the parent lets Invoice, ItemGroup, Total and CostTotal use the
					// in-memory invoice. That parent must implement IHasGroupedItems for the
					// totals to work.
					temp.ParentObject = parentObject;
					if (maxResults >= 0 && count >= maxResults) break;
				}

				itemarray.Sort(delegate (TInvoiceItem a, TInvoiceItem b) { return a.Description.CompareTo(b.Description); });
			}
			finally
			{
				GetListEnd(dbContainer);
			}
			return itemarray;
		}
		#endregion

		#region Basic functions

		public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
		{
			try
			{
				// Edits are allowed with no parent or a draft parent. A saved invoice needs the
				// edit-invoices privilege; otherwise the raised NoRights is reported through the
				// parent and the change is refused by returning false.
				if (ParentObject != null && ParentObject.IsDraft == false && ParentObject.HasPrivs(TConst.ePriv.CanEditInvoices) == false)
					throw new Core.Exceptions.NoRights("Cannot edit Invoices, you do not have the correct privileges");
				return true;
			}
			catch (Core.Exceptions.NoRights ex)
			{
				ParentObject.HandlePrivilgeError(ex);
				return false;
			}
		}

		public override void Delete()
		{
			// Deletion needs the same privilege. DeleteMethod below makes the base delete an
			// archive.
			if (HasPrivs(TConst.ePriv.CanEditInvoices) == false) throw new Core.Exceptions.NoRights("Cannot edit Invoice, you do not have the correct privileges");
			base.Delete();
		}

		#endregion

		#region Special methods

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		public override bool SomethingChangedDeep
		{
			get
			{
				bool changed = false;
				// Changes to the allocation or its stock allocations also count, so saving an item
				// whose only change is in its allocation still reaches UpdateSpecific.
				if (SomethingChanged)
				{
					changed = true;
				}
				else if (ProductAllocation != null && ProductAllocation.SomethingChangedDeep)
				{
					changed = true;
				}
				return changed;
			}
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList c = new ArrayList();
			int newVersion = VersionNumber;
			// The backing field is used so a save does not trigger a lazy load. The allocation is
			// saved first so its ID exists for the ProductAllocationID column written below.
			if (_ProductAllocation != null)
			{
				if (_ProductAllocation.SomethingChangedDeep && _ProductAllocation.InMemoryDeleted == false)
				{
					if (_ProductAllocation.ID <= 0)
					{
						_ProductAllocation.Add();
					}
					_ProductAllocation.Update();
				}
				// Clearing the allocation's stock-allocation cache makes later reads pick up what
				// was just saved.
				_ProductAllocation.StockAllocations_CACHED = false;
				// An allocation marked deleted in memory is removed from the database only if it
				// was ever saved.
				if (_ProductAllocation.ID > 0 && _ProductAllocation.InMemoryDeleted == true)
				{
					_ProductAllocation.Delete();
				}
			}
			// Drafts always write their columns. Saved items write them only when something
			// changed.
			if (SomethingChanged || isDraft)
			{
				if (ProductAllocation == null)
				{
					c.Add(new columnInfo("ProductAllocationID", 0));
				}
				else
				{
					c.Add(new columnInfo("ProductAllocationID", ProductAllocation.ID));
				}
				c.Add(new columnInfo("LocationID", LocationID));
				c.Add(new columnInfo("InvoiceID", InvoiceID));
				c.Add(new columnInfo("ItemOrder", ItemOrder));
				c.Add(new columnInfo("ItemDate", ItemDate));
				c.Add(new columnInfo("PartReference", PartRef));
				c.Add(new columnInfo("Description_HTML", Description));
				c.Add(new columnInfo("Description_PlainText", Description_PlainText));
				c.Add(new columnInfo("Description_Formatted", Description_Formatted));
				c.Add(new columnInfo("Quantity", Quantity));
				// The dispatched quantity written is whatever DispatchedStockQty returns, so for
				// stock-controlled items it is the batch total rather than _QuantityDispatched.
				c.Add(new columnInfo("QuantityDispatched", DispatchedStockQty));
				c.Add(new columnInfo("UnitOfSale", UnitOfSale));
				c.Add(new columnInfo("Price", Price));
				c.Add(new columnInfo("Markup", Markup));
				c.Add(new columnInfo("TaxCodeID", TaxCodeID));
				c.Add(new columnInfo("TaxRate", TaxRate));
				c.Add(new columnInfo("TaxAmount", TaxAmount));
				c.Add(new columnInfo("TaxAmountNotRounded", TaxAmountNotRounded));
				c.Add(new columnInfo("CostFromPOItem", CostFromPOItems));
				c.Add(new columnInfo("CostEach", CostEach));
				c.Add(new columnInfo("CommissionRate", CommissionRate));
				c.Add(new columnInfo("SageNominalCode2", SageNominalCode));
				c.Add(new columnInfo("AccountsDepartment", AccountsDepartment));
				c.Add(new columnInfo("StatusClassificationID", StatusClassificationID));
				c.Add(new columnInfo("Sage200CostCentre", _Sage200CostCentre));
				c.Add(new columnInfo("Sage200Dept", _Sage200Dept));
				c.Add(new columnInfo("GroupID", GroupID));
                c.Add(new columnInfo("Sage50ProjectId", Sage50ProjectId));
                c.Add(new columnInfo("Sage50ProjectRef", Sage50ProjectRef));
                c.Add(new columnInfo("DRCRate", DRCRate));
				c.Add(new columnInfo("DRCAmount", DRCAmount));
				c.Add(new columnInfo("DRCAmountNotRounded", DRCAmountNotRounded));
				// DoUpdate returns the record's ID, which may be new for an added item, and moves
				// the version number forward through the ref argument.
				ID = DoUpdate(c, ref newVersion, isDraft);
				VersionNumber = newVersion;
			}
		}
		#endregion

		// 
		// This special method will load additional data when called
		//
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// Values go straight into the backing fields, skipping setters, so loading runs no
				// change checks, notifications or tax recalculation. Stored tax amounts are used
				// as they are.
				this._InvoiceID              = AssignValue(this._InvoiceID, dr["InvoiceID"]);
				this._LocationID             = AssignValue(this._LocationID, dr["LocationID"]);
				this._ItemOrder              = AssignValue(this._ItemOrder, dr["ItemOrder"]);
				this._ItemDate               = AssignValue(this._ItemDate, dr["ItemDate"]);
				this._PartReference          = AssignValue(this._PartReference, dr["PartReference"]);
				this._Description            = AssignValue(this._Description, dr["Description_HTML"]);
				this._Description_Formatted  = AssignValue(this._Description_Formatted, dr["Description_Formatted"]);
				this._Quantity               = AssignValue(this._Quantity, dr["Quantity"]);
				this._QuantityDispatched     = AssignValue(this._QuantityDispatched, dr["QuantityDispatched"]);
				this._UnitOfSale             = AssignValue(this._UnitOfSale, dr["UnitOfSale"]);
				// A stored unit of sale of 0 or below is read as 1, the same rule the UnitOfSale
				// property keeps.
				if (this._UnitOfSale <= 0) { this._UnitOfSale = 1; }
				this._Price                  = AssignValue(this._Price, dr["Price"]);
				this._Markup                 = AssignValue(this._Markup, dr["Markup"]);
				this._ProductAllocationID    = AssignValue(this._ProductAllocationID, dr["ProductAllocationID"]);
				this._TaxCodeID              = AssignValue(this._TaxCodeID, dr["TaxCodeID"]);
				this._TaxRate                = AssignValue(this._TaxRate, dr["TaxRate"]);
				this._TaxAmount              = AssignValue(this._TaxAmount, dr["TaxAmount"]);
				this._TaxAmountNotRounded    = AssignValue(this._TaxAmountNotRounded, dr["TaxAmountNotRounded"]);
				this._CostFromPOItem		 = AssignValue(this._CostFromPOItem, dr["CostFromPOItem"]);
				this._CostEach				 = AssignValue(this._CostEach, dr["CostEach"]);
				this._CommissionRate		 = AssignValue(this._CommissionRate, dr["CommissionRate"]);
				this._SageNominalCode		 = AssignValue(this._SageNominalCode, dr["SageNominalCode2"]);
				this._AccountsDepartment	 = AssignValue(this._AccountsDepartment, dr["AccountsDepartment"]);
				this._StatusClassificationID = AssignValue(this._StatusClassificationID, dr["StatusClassificationID"]);
				this._Sage200CostCentre		 = AssignValue(this._Sage200CostCentre, dr["Sage200CostCentre"]);
				this._Sage200Dept			 = AssignValue(this._Sage200Dept, dr["Sage200Dept"]);
				this._GroupID				 = AssignValue(this._GroupID, dr["GroupID"]);
				this._Sage50ProjectId		 = AssignValue(this._Sage50ProjectId, dr["Sage50ProjectId"]);
				this._Sage50ProjectRef		 = AssignValue(this._Sage50ProjectRef, dr["Sage50ProjectRef"]);
				this._DRCRate				 = AssignValue(this._DRCRate, dr["DRCRate"]);
				this._DRCAmount				 = AssignValue(this._DRCAmount, dr["DRCAmount"]);
				this._DRCAmountNotRounded	 = AssignValue(this._DRCAmountNotRounded, dr["DRCAmountNotRounded"]);
			}
			catch (System.IndexOutOfRangeException exc)
			{
				// A column missing from the reader raises IndexOutOfRangeException. It is reported
				// with the table name through MissingColumnError, and the fields after it keep
				// their previous values.
				TBase.MissingColumnError(DatabaseTableName, exc.Message);
			}
		}

		public static void CreateIndexes()
		{
			// The index leads with InvoiceID, the column that GetList and GetListByInvoiceID
			// filter on, followed by the archive, delete, draft and queue status columns.
			string[] indexColumns = new string[] { "[InvoiceID]", "[Archived]", "[Deleted]", "[__Draft]", "[Queued]" };
			Sql.Execute(TSQLBuild.BuildIndexSQL(DatabaseTableName, "InvoiceIDIndex", indexColumns));
		}
	}

}
