/*
 * Represents one sales order line stored in a database table, holding quantity, price, markup,
 * tax, cost and accounting fields, and saving and loading them through UpdateSpecific and
 * LoadDataSpecific. Related records such as the sales order, item group, product allocation, tax
 * code and linked invoice, job and purchase order items are loaded on first read and kept behind
 * *_CACHED flags, which setters clear when the ID they depend on changes. Quantity and dispatched
 * quantity come from the product allocation when one exists; for stock products the dispatched
 * figure is summed from BatchSummary. BatchSummary groups stock allocations by batch location link
 * and wires each group to DispatchedQtyChanged, so edits flow back into the individual
 * allocations. Changes to price, markup, quantity, unit of sale, tax rate or group call RecalcTax,
 * so TaxAmount follows Total.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlTypes;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Text;
using Garrora.Interfaces;
using static Garrora.SpellChecker.SpellcheckAttribute;

namespace Garrora.Data
{
	/// <summary>
	/// Sales order line business object built on TBase. ItemType always reports Material, and
	/// deletion archives the row rather than removing it.
	/// </summary>
	public class TSalesOrderItem : TBase, IHasStockAllocation, ISortableItem, IHasProduct, IIsLinkable, IMaterialItem, IItem, IAmAListType, IHasCommissionRate, IHasAccountsDepartment,
		IHasNominalCode, IHasTaxCode, IHasTaxRate, IHasSage200Nominal, IHasItemGroup
	{
		/// <summary>
		/// Both names are read once from TConst.ObjectMetadata when the type initialises, and the
		/// two overridden getters below return these static values.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TSalesOrderItem)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TSalesOrderItem)].FriendlyName;
		protected override string GetObjectFriendlyName
		{
			get { return TSalesOrderItem.FriendlyName; }
		}
		protected override string GetDatabaseTableName
		{
			get { return TSalesOrderItem.DatabaseTableName; }
		}
		public bool PerformAllocationDeallocationOnSave { get; set; }
		public Garrora.Stock.BatchInfoContainer PreferredBatchInfo { get; set; }

		/// <summary>
		/// These are the raw backing fields for the persisted columns. _UnitOfSale can hold zero or
		/// a negative number before normalisation, which is why the UnitOfSale getter maps those
		/// values to 1.
		/// </summary>
		private int _SOID;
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
		private decimal _TaxAmountNotRounded;
		private bool _CostFromPOItem;
		private decimal _CostEach;
		private DateTime _ItemDate;
		private decimal _CommissionRate;
		private int _AccountsDepartment;
		private string _SageNominalCode;
		private int _LocationID;
		private int _ProductAllocationID;

		private string _Sage200CostCentre;
		[DatabaseFieldName("Sage200CostCentre")]
		public string Sage200CostCentre
		{
			get { return _Sage200CostCentre; }
			set
			{
				// The value is stored only when propertyChangeChecks allows it. UpdateSpecific
				// saves the backing field directly rather than going through this property.
				if (propertyChangeChecks(this, _Sage200CostCentre, value, "Sage200CostCentre"))
				{
					_Sage200CostCentre = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private string _Sage200Dept;
		[DatabaseFieldName("Sage200Dept")]
		public string Sage200Dept
		{
			get { return _Sage200Dept; }
			set
			{
				if (propertyChangeChecks(this, _Sage200Dept, value, "Sage200Dept"))
				{
					_Sage200Dept = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private int _StatusClassificationID;

		public int StatusClassificationID
		{
			get { return _StatusClassificationID; }
			set
			{
				// Clearing StatusClassification_CACHED makes the next read of StatusClassification
				// load the classification for the new ID.
				if (propertyChangeChecks(this, _StatusClassificationID, value, "StatusClassificationID"))
				{
					_StatusClassificationID = value;
					StatusClassification_CACHED = false;
				}

				afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
			}
		}

		/// <summary>
		/// Zero means no group. ItemGroup only reads from the database for an ID above zero, and
		/// Total and CostTotal then find no matching group.
		/// </summary>
		private int _GroupID = 0;

		public string GroupedItemType
		{
			// A fixed label that identifies this kind of grouped item.
			get { return "SO Item"; }
		}

		/// <summary>
		/// This was added to help us order material/non-material items in the list control
		/// </summary>
		public decimal GroupOrder
		{
			get
			{
				// Items with no group sort as group order 0.
				if (ItemGroup == null) return 0;

				return ItemGroup.Order;
			}
		}

		public int GroupID
		{
			get
			{
				return _GroupID;
			}
			set
			{
				// The group can multiply Total by its Qty, so the cached group is dropped and tax
				// is recalculated before listeners are told of the change.
				if (propertyChangeChecks(this, _GroupID, value, "GroupID"))
				{
					_GroupID = value;
					ItemGroup_CACHED = false;
					RecalcTax();
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraCacheFlag]
		public bool ItemGroup_CACHED = false;
		private TItemGroup _ItemGroup = null;

		public TItemGroup ItemGroup
		{
			get
			{
				// With a parent that has grouped items, the group is found by ID in the parent's
				// ItemGroups list and may be null. Otherwise it is read from the database,
				// including archived groups, when GroupID is above zero. A null result is cached
				// as well, so it is not looked up again until GroupID changes or the flag is
				// reset.
				if (!ItemGroup_CACHED)
				{
					//if the ParentObject if not null, get the ItemGroup from the parents object list
					if (this.ParentObject != null && this.ParentObject is Interfaces.IHasGroupedItems)
					{
						IHasGroupedItems parentWithItemGroups = ((IHasGroupedItems)this.ParentObject);

						TItemGroup itemGroup = parentWithItemGroups.ItemGroups.Find(delegate(TItemGroup o) { return o.ID == this.GroupID; });
						_ItemGroup = itemGroup;

					}
					else
					{
						_ItemGroup = null;
						try 
						{
							if (this.GroupID > 0) _ItemGroup = new TItemGroup(this.GroupID, eReadOptions.Archived);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{
							//Let's let it go and return null - it shouldn't happen though!
						}
					}

					ItemGroup_CACHED = true;
				}

				return _ItemGroup;
			}
		}

		/// <summary>
		/// Coloured marker for statuses - e.g. Chargeable, Warranty
		/// </summary>
		[GarroraCacheFlag]
		private bool StatusClassification_CACHED = false;
		private TClassification _StatusClassification;
		public TClassification StatusClassification
		{
			get
			{
				// Loads the classification only for an ID above zero, including archived records.
				// A missing record leaves null, and the result stays cached until
				// StatusClassificationID changes.
				if (!StatusClassification_CACHED)
				{
					_StatusClassification = null;

					try
					{
						if (_StatusClassificationID > 0)
						{
							_StatusClassification = new TClassification(_StatusClassificationID, eReadOptions.Archived);
						}
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
						//Let's let it go and return null - it shouldn't happen though!
					}

					StatusClassification_CACHED = true;
				}

				return _StatusClassification;
			}
		}





		[GarroraReportOptions(true, false, "Accounts Department")]
		public int AccountsDepartment
		{
			get { return _AccountsDepartment; }
			set
			{
				if (propertyChangeChecks(this, _AccountsDepartment, value, "AccountsDepartment"))
				{
					_AccountsDepartment = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, false, "Commission Rate", GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal CommissionRateForReporting { get { return this.CommissionRate / 100; } }
		public decimal CommissionRate
		{
			get { return _CommissionRate; }
			set
			{
				if (propertyChangeChecks(this, _CommissionRate, value, "CommissionRate"))
				{
					_CommissionRate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int SOID
		{
			get { return _SOID; }
			set
			{
				if (propertyChangeChecks(this, _SOID, value, "SOID"))
				{
					_SOID = value;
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
				if (propertyChangeChecks(this, _PartReference, value, "PartRef"))
				{
					_PartReference = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// We read the bin refs from the Products locations and return them against the sales order item (this prop).
		/// </summary>
		[GarroraReportOptions(true, true, "BIN Ref")]
		public string BINRef
		{
			// Collects the distinct BINRef_ForProductContext values of the batch locations in
			// BatchSummary, in the order first seen. One value is returned as it is, and several
			// are joined with ", ". For example, A1, B2, A1 gives "A1, B2". No batches gives "".
			get 
			{
				string res = "";
				List<string> binRefs = new List<string>();

				foreach (Garrora.Stock.BatchDispatchedQty bdq in BatchSummary)
				{
					if (bdq.ProductLocation != null)
					{
						if(!binRefs.Contains(bdq.ProductLocation.BINRef_ForProductContext))
							binRefs.Add(bdq.ProductLocation.BINRef_ForProductContext);
					}
				}

				if (binRefs.Count == 1)
				{
					res = binRefs[0];
				}
				else
				{
					for (int x = 0; x < binRefs.Count; x++)
					{
						if (x == 0)
						{
							res += binRefs[x];
						}
						else
							res = res + ", " + binRefs[x];
					}
				}

				return res;
			}
		}

		public int LocationID
		{
			get { return _LocationID; }
			set
			{
				if (propertyChangeChecks(this, _LocationID, value, "LocationID"))
				{
					// Clearing PreferredLocation_CACHED makes PreferredLocation read the new
					// location.
					_LocationID = value;
					PreferredLocation_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraCacheFlag]
		public bool PreferredLocation_CACHED = false;
		private TProductLocation _PreferredLocation = null;

		public TProductLocation PreferredLocation
		{
			get
			{
				// Reads the location with Any_USE_WITH_CARE only when LocationID is above zero. A
				// missing record gives null.
				if (!PreferredLocation_CACHED)
				{
					_PreferredLocation = null;

					if (LocationID > 0)
					{
						try 
						{
							_PreferredLocation = new TProductLocation(LocationID, eReadOptions.Any_USE_WITH_CARE);
						}
						catch(Core.Exceptions.RecordNotFoundException)
						{
							//Let's let it go and return null - it shouldn't happen though!
						}
					}
				}

				return _PreferredLocation;
			}
		}

		[Garrora.SpellChecker.Spellcheck(eTextFieldType.HTML, true)]
		public string Description
		{
			get
			{
				// A null description reads as "". The GetList sorts rely on this when they call
				// Description.CompareTo on every item.
				if (_Description is null)
				{
					return "";
				}
				return _Description;
			}
			set
			{
				if (propertyChangeChecks(this, _Description, value, "Description"))
				{
					_Description = value;
					// Marks the plain-text copy stale, so Description_PlainText rebuilds it from
					// the new HTML on its next read.
					Description_PlainText_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, false, "Nominal Code")]
		[DatabaseFieldName("SageNominalCode2")]
		public string SageNominalCode
		{
			get { return _SageNominalCode; }
			set
			{
				if (propertyChangeChecks(this, _SageNominalCode, value, "SageNominalCode"))
				{
					_SageNominalCode = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, true, "Description")]
		public string Description_PlainText
		{
			get
			{
				// GetPlainText gets Description and Description_Formatted, with the cached text
				// and its flag passed by ref, so the helper can fill and mark the cache.
				return GetPlainText(Description, Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED);
			}
			set
			{
				// Writes the same text to the HTML, formatted and plain-text fields and marks the
				// cache valid, so the next read returns this text without converting it.
				if (propertyChangeChecks(this, _Description, value, "Description_PlainText"))
				{
					_Description = value;
					_Description_Formatted = value;
					_Description_PlainText = value;
					Description_PlainText_CACHED = true;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		private string _Description_PlainText = "";
		[GarroraCacheFlag]
		private bool Description_PlainText_CACHED = false;

		private string _Description_Formatted = "";
		public string Description_Formatted
		{
			get
			{
				return _Description_Formatted;
			}
			set
			{
				if (propertyChangeChecks(this, _Description_Formatted, value, "Description_Formatted"))
				{
					_Description_Formatted = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public bool CostFromPOItems
		{
			get { return _CostFromPOItem; }
			set
			{
				if (propertyChangeChecks(this, _CostFromPOItem, value, "CostFromPOItems"))
				{
					_CostFromPOItem = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, false, "Cost Each")]
		public string CostEachFormatted
		{
			get
			{
				// Gives "" when the sales order or its currency cannot be found.
				if(SalesOrder != null && SalesOrder.Currency != null)
					return this.CostEach.ToString(SalesOrder.Currency.DisplayFormat);

				return "";
			}
		}

		public decimal CostEach
		{
			get { return _CostEach; }
			set
			{
				if (propertyChangeChecks(this, _CostEach, value, "CostEach"))
				{
					_CostEach = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, false, "Item Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		[GarroraDemoDate]
		public DateTime ItemDate
		{
			get { return _ItemDate; }
			set
			{
				if (propertyChangeChecks(this, _ItemDate, value, "ItemDate"))
				{
					_ItemDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, false, "Prefixed SO No")]
		public string FullSONumber
		{
			get
			{
				// Gives "<not found>" without a sales order, while SONumber gives "" for the same
				// case.
				if (this.SalesOrder == null) return "<not found>";

				return this.SalesOrder.FullSONumber;
			}
		}

		[GarroraReportOptions(true, true, "Customer")]
		public string CompanyName
		{
			get
			{
				if (Company == null) return "";

				return Company.DisplayName;
			}
		}

		public TCompany Company
		{
			get
			{
				TCompany company = null;

				if (SalesOrder != null)
					company = SalesOrder.Company;

				return company;
			}
		}

		[GarroraReportOptions(true, true, "SO No")]
		public string SONumber
		{
			get
			{
				string soNo = "";

				if(this.SalesOrder != null)
					soNo = this.SalesOrder.FullSONumber;

				return soNo;
			}
		}

		[GarroraReportOptions(true, true, "SO Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? SODate
		{
			get
			{
				if (SalesOrder != null)
					return SalesOrder.SODate;

				return null;
			}
		}

		public string FullPONumber
		{
			get
			{
				List<string> fullPONumber = new List<string>();

				// For each PO item, the PO number is added only when that purchase order is in the
				// sales order's PurchaseOrders list, and each number is added once. A
				// RecordNotFoundException raised while checking one item skips only that item.
				foreach (TPurchaseOrderItem poi in this.POItems)
				{
					try
					{
						if (this.SalesOrder != null)
						{
							if (this.SalesOrder.PurchaseOrders.Exists(delegate(TPurchaseOrder o) { return o.ID == poi.PurchaseOrderID; }))
							{
								if (poi.PurchaseOrder != null && !fullPONumber.Contains(poi.PurchaseOrder.FullPONumber))
									fullPONumber.Add(poi.PurchaseOrder.FullPONumber);
							}
						}
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
						//Let's let it go - it shouldn't happen though!
					}
				}

				// No numbers gives "", one gives that number, and several are joined with ", ".
				if (fullPONumber.Count == 0) return "";
				else if (fullPONumber.Count == 1) return fullPONumber[0];
				else
				{
					string result = "";

					foreach (string str in fullPONumber)
					{
						if (result == "")
							result = str;
						else
							result = result + ", " + str;
					}

					return result;
				}
			}
		}

		[GarroraCacheFlag]
		public bool SalesOrder_CACHED = false;
		private TSalesOrder _SalesOrder;

		public TSalesOrder SalesOrder
		{
			get
			{
				// The parent object is used when it is a TSalesOrder. Otherwise the order is read
				// by SOID when SOID is positive. A missing order is cached as null too.
				if (!SalesOrder_CACHED)
				{
					if (ParentObject != null && ParentObject is TSalesOrder)
					{
						_SalesOrder = (TSalesOrder)ParentObject;
					}
					else if (SOID > 0)
					{
						try 
						{
							_SalesOrder = new TSalesOrder(SOID, TBase.eReadOptions.Any_USE_WITH_CARE);
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{
							_SalesOrder = null;
						}
					}
					else
						_SalesOrder = null;

					SalesOrder_CACHED = true;
				}

				return _SalesOrder;
			}
		}

		public string POItemTotalFormatted
		{
			get
			{
				// The PO total is formatted with the display format of the sales order's currency.
				string formatString = SalesOrder.Currency.DisplayFormat;
				return POItemsTotalInSOCurrency.ToString(formatString);
			}
		}

		public decimal POItemsTotalInSOCurrency
		{
			get
			{
				decimal POTotal;
				POTotal = 0;

				// A sales order exchange rate of 0 is treated as 1, so the conversion below still
				// gives a number.
				decimal soXchRate = SalesOrder.ExchangeRate;

				// Catch the divide by 0 Exceptions
				if (soXchRate == 0)
				{
					soXchRate = 1;
				}

				// Each PO item total is converted from its purchase order's rate into the sales
				// order's rate. For example, a TotalStored of 100 at PO rate 2 with an SO rate of
				// 1.5 gives 100 / 2 * 1.5 = 75. Items whose purchase order rate is 0 add nothing.
				foreach (TPurchaseOrderItem poItem in POItems)
				{

					if (poItem.PurchaseOrder.ExchangeRate != 0)
					{
						POTotal += poItem.TotalStored / poItem.PurchaseOrder.ExchangeRate * soXchRate;
					}
					else
					{
						POTotal += 0;
					}
				}

				// Rounding to 2 places happens once on the sum, not on each item.
				POTotal = Garrora.Utilities.Rounding.Round(POTotal, 2);
				return POTotal;
			}
		}

		[GarroraReportOptions(true, false, "Cost Total")]
		public string CostTotalFormatted
		{
			get
			{
				if (SalesOrder != null && SalesOrder.Currency != null)
					return CostTotal.ToString(SalesOrder.Currency.DisplayFormat);

				return "";
			}
		}

		public decimal CostTotal
		{
			get
			{
				// When costing from PO items is on and at least one PO item exists, the converted
				// PO total is used instead of CostEach.
				if (CostFromPOItems && POItems.Count > 0)
				{
					return POItemsTotalInSOCurrency;
				}

				// UnitOfSale is never below 1, so this division is safe. For example, Quantity 10,
				// UnitOfSale 4 and CostEach 3 give 7.5.
				decimal res = (this.Quantity / this.UnitOfSale) * this._CostEach;

				TItemGroup itemGroup = null;

				// The group is looked up in the parent's list on each call. If a parent exists, it
				// is cast to IHasGroupedItems. With no parent, no group multiplier applies.
				if (this.ParentObject != null)
					itemGroup = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate(TItemGroup o) { return o.ID == this.GroupID; });

				if (itemGroup != null)
				{
					// Continuing the example above, a group Qty of 2 turns 7.5 into 15 before
					// rounding.
					return Garrora.Utilities.Rounding.Round(res * itemGroup.Qty);
				}
				else return Garrora.Utilities.Rounding.Round(res);
			}
		}

		public List<TStockAllocation> Returns
		{
			get
			{
				// Null without a product allocation. Otherwise this is the allocation's stock
				// allocations whose Return flag is set.
				if (ProductAllocation == null) return null;
				else return ProductAllocation.StockAllocations.FindAll(delegate(TStockAllocation o) { return o.Return; });
			}
		}

		[GarroraReportOptions(true, true)]
		public bool Invoiced
		{
			// Reading this loads the linked invoice items if they are not cached yet.
			get { return InvoiceItems.Count > 0; }
		}

		[GarroraCacheFlag]
		public bool InvoiceItems_CACHED = false;
		private List<TInvoiceItem> _InvoiceItems = null;
		/// <summary>
		/// Returns a list of invoices that are linked to this sales order item.
		/// </summary>
		public List<TInvoiceItem> InvoiceItems
		{
			get
			{
				if (!InvoiceItems_CACHED)
				{
					// Every object linked in either direction as a TInvoiceItem is cast and kept
					// until InvoiceItems_CACHED is cleared.
					_InvoiceItems = new List<TInvoiceItem>();

					foreach (TBase link in TLinker.GetListOfLinkedObjects(typeof(TInvoiceItem), TLinker.eLinkDirection.ANY, this))
					{
						_InvoiceItems.Add((TInvoiceItem)link);
					}

					InvoiceItems_CACHED = true;
				}
				return _InvoiceItems;
			}
		}

		[GarroraCacheFlag]
		private bool JobItems_CACHED = false;
		private List<TJobItem> _JobItems = null;
		public List<TJobItem> JobItems
		{
			get
			{
				if (!JobItems_CACHED)
				{
					_JobItems = new List<TJobItem>();

					foreach (TBase link in TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, this))
					{
						// Links can repeat the same job item, so an item is added only if its ID
						// is not already in the list.
						if (link is TJobItem && _JobItems.Find(delegate(TJobItem o) { return o.ID == ((TJobItem)link).ID; }) is null)
							_JobItems.Add((TJobItem)link);
					}

					JobItems_CACHED = true;
				}
				return _JobItems;
			}
		}

		/// <summary>
		/// Clears the POItems CACHE - there again it might better as public access to the var itself
		/// </summary>
		public void ClearPOItemsCACHEDFlag()
		{
			// Only the POItems cache is reset. PurchaseOrderItems and PurchaseOrders keep their
			// own flags.
			POItems_CACHED = false;
		}

		/// <summary>
		/// The purchase order item associated with this SO Item.
		/// </summary>
		[GarroraCacheFlag]
		public bool POItems_CACHED = false;
		private List<TPurchaseOrderItem> _POItems = null;
		public List<TPurchaseOrderItem> POItems
		{
			get
			{
				if (!POItems_CACHED)
				{
					_POItems = new List<TPurchaseOrderItem>();

					foreach (TBase link in TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, this))
					{
						// A linked PO item is kept only when its purchase order exists, is neither
						// archived nor deleted, is listed on this item's sales order, and its ID
						// has not already been added. Without a sales order, the list stays empty.
						if (link is TPurchaseOrderItem && ((TPurchaseOrderItem)link).PurchaseOrder != null && !((TPurchaseOrderItem)link).PurchaseOrder.ArchivedOrDeleted && SalesOrder != null && SalesOrder.PurchaseOrders.Exists(delegate(TPurchaseOrder o) { return o.ID == ((TPurchaseOrderItem)link).PurchaseOrderID; }) && _POItems.Find(delegate(TPurchaseOrderItem o) { return o.ID == ((TPurchaseOrderItem)link).ID; }) is null)
						{
							_POItems.Add((TPurchaseOrderItem)link);
						}
					}

					POItems_CACHED = true;
				}

				return _POItems;
			}
		}

		[GarroraCacheFlag]
		public bool TaxCode_CACHED = false;
		private TTaxCode _TaxCode;
		public TTaxCode TaxCode
		{
			get
			{
				// The tax code is built from TaxCodeID even when the ID is 0. Unlike the other
				// loaders in this class, there is no RecordNotFoundException handler here.
				if (TaxCode_CACHED == false)
				{
					_TaxCode = new TTaxCode(TaxCodeID, TBase.eReadOptions.Any_USE_WITH_CARE);

					TaxCode_CACHED = true;
				}
				return _TaxCode;
			}
		}

		public int TaxCodeID
		{

			get { return _TaxCodeID; }
			set
			{
				if (propertyChangeChecks(this, _TaxCodeID, value, "TaxCodeID"))
				{
					// The new ID is compared with the old one before it is overwritten, so the tax
					// rate is re-read only when the code really changes.
					bool taxCodeChanged = (_TaxCodeID != value);

					_TaxCodeID = value;

					TaxCode_CACHED = false;

					if (taxCodeChanged)
					{
						//jump to the newly selected tax code and read the Tax Rate
						try
						{
							// Setting TaxRate through its property also runs RecalcTax. If the
							// code is not found, the previous rate stays.
							TaxRate = new TTaxCode(value, TBase.eReadOptions.Any_USE_WITH_CARE).TaxRate;
						}
						catch (Core.Exceptions.RecordNotFoundException)
						{
							//Let's let it go - it shouldn't happen though!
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

				// A negative markup acts as a per-unit discount. With Price 80 and Markup -25, the
				// discount is 80 * 25 / 100 = 20.
				if (this.Markup < 0)
				{
					return Garrora.Utilities.Rounding.Round((this.Price * -1 * this.Markup) / 100);
				}

				return 0;
			}
		}
		public decimal MarkupAmount
		{
			get
			{
				if (this.Markup > 0)
				{
					// With Price 80 and Markup 10, the per-unit markup is 8. A zero or negative
					// markup gives 0.
					return Garrora.Utilities.Rounding.Round((this.Price) * this.Markup / 100);
				}

				return 0;
			}
		}

		[GarroraReportOptions(true, false, "Markup", GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal MarkupForReporting { get { return this.Markup / 100; } }
		public decimal Markup
		{
			get { return _Markup; }
			set
			{
				if (propertyChangeChecks(this, _Markup, value, "Markup"))
				{
					_Markup = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					// Total includes the markup, so tax is recalculated after the change is
					// stored.
					this.RecalcTax();
				}
			}
		}

		[GarroraReportOptions(true, false, "Tax Rate", GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal TaxRateForReporting { get { return this.TaxRate / 100; } }
		public decimal TaxRate
		{
			get
			{
				return _TaxRate;
			}
			set
			{
				if (propertyChangeChecks(this, _TaxRate, value, "TaxRate"))
				{
					_TaxRate = value;
					// TaxAmount is recalculated right away from Total at the new rate.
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
				if (propertyChangeChecks(this, _TaxAmount, value, "TaxAmount"))
				{
					// RecalcTax writes through this setter, so a value set here by hand is
					// replaced the next time a price-affecting property changes.
					_TaxAmount = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		public decimal TaxAmountNotRounded
		{
			get { return _TaxAmountNotRounded; }
			set
			{
				if (propertyChangeChecks(this, _TaxAmountNotRounded, value, "TaxAmountNotRounded"))
				{
					// RecalcTax writes _TaxAmountNotRounded directly and skips this setter and its
					// checks.
					_TaxAmountNotRounded = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Returns/Sets the quantity of Dispatched
		/// </summary>
		public decimal DispatchedStockQty
		{
			get
			{
				//If you have no parent link it's a grerenric product so just return teh quantity as the customer service reps can "reconsile" against their stock.
				if (ProductAllocation == null || ProductAllocation.Product == null || ProductAllocation.Product.ProductType != TProduct.eProductType.Stock || (this.V3ID > 0 && this.ProductAllocation.ControlsStock == false))
					return _QuantityDispatched;
				else
				{
					//Get the items using FIFO.
					decimal res = 0;

					foreach (Garrora.Stock.BatchDispatchedQty bdq in BatchSummary)
					{
						res += bdq.DispatchedQty;
					}

					return res;
				}
			}

			set
			{
				if (ProductAllocation == null || ProductAllocation.Product == null || ProductAllocation.Product.ProductType != TProduct.eProductType.Stock || (this.V3ID > 0 && this.ProductAllocation.ControlsStock == false))
				{
					if (propertyChangeChecks(this, _QuantityDispatched, value, "DispatchedStockQty"))
					{
						//Ensure the value never gets greater than quantity.
						if (value > this.Quantity)
							value = this.Quantity;

						_QuantityDispatched = value;
						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					}
				}
				else
				{
					// For stock items the new value is compared with the current derived total,
					// and only the difference is spread over the batches. BatchSummary builds a
					// new list on each access. Each write to a batch's DispatchedQty is carried
					// into the stock allocations through the OnDispatchedQtyChanged callback wired
					// in BatchSummary.
					if (propertyChangeChecks(this, this.DispatchedStockQty, value, "DispatchedStockQty"))
					{
						decimal currentDispatchedStockQty = this.DispatchedStockQty;

						decimal change = value - currentDispatchedStockQty;
						decimal changeState = 0;
						//update the batch dispatched qtys appropriately
						if (change > 0)
						{
							//hasn't been dispatched so we're just setting up more with respect to the qty fields as we increment.
							for (int x = 0; x < BatchSummary.Count; x++)
							{
								// Moving forward, each batch is filled up to its Qty. For example,
								// batches (Qty 3, dispatched 3), (4, 1) and (2, 0) raised from 4
								// to 7 give a change of 3. The first batch is full, so the second
								// takes min(3, 3) and the loop stops. Any part of the change
								// beyond the batches' free quantity is not applied.
								Garrora.Stock.BatchDispatchedQty bdq = BatchSummary[x];

								if (bdq.DispatchedQty < bdq.Qty)
								{
									decimal setDispatchedQty;

									if ((bdq.Qty - bdq.DispatchedQty) < (change - changeState))
									{
										setDispatchedQty = bdq.Qty - bdq.DispatchedQty;
									}
									else
									{
										setDispatchedQty = (change - changeState);
									}

									bdq.DispatchedQty = bdq.DispatchedQty + setDispatchedQty;

									changeState = changeState + setDispatchedQty;
								}

								if ((change - changeState) <= 0) break;
							}
						}
						else
						{
							// When reducing, the change is turned positive, and batches are
							// emptied from the last one backwards. For example, dispatched 3, 4
							// and 0 reduced by 5: the last is skipped, the second drops to 0 and
							// the first drops to 2.
							change = change * -1;

							//has been dispatched, so we will take off in reverse as stock dispatched LIFO.
							for (int x = this.BatchSummary.Count - 1; x >= 0; x--)
							{
								Garrora.Stock.BatchDispatchedQty bdq = BatchSummary[x];

								if (bdq.DispatchedQty > 0)
								{
									decimal setDispatchedQty;

									if (bdq.DispatchedQty < (change - changeState))
									{
										setDispatchedQty = bdq.DispatchedQty;
									}
									else
									{
										setDispatchedQty = (change - changeState);
									}

									bdq.DispatchedQty = bdq.DispatchedQty - setDispatchedQty;

									changeState = changeState + setDispatchedQty;
								}

								if ((change - changeState) <= 0) break;
							}
						}
					}
				}
			}
		}

		public int UnitOfSale
		{
			get
			{
				// This getter never returns less than 1, so the divisions in Total and CostTotal
				// cannot divide by zero. The setter below also raises any value under 1 to 1.
				if (_UnitOfSale <= 0)
					return 1;
				else return _UnitOfSale;
			}
			set
			{
				if (value < 1)
					value = 1;

				if (propertyChangeChecks(this, _UnitOfSale, value, "UnitOfSale"))
				{
					_UnitOfSale = value;
					// Total divides by UnitOfSale, so tax is recalculated.
					this.RecalcTax();
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public bool ControlsStock
		{
			get
			{
				// Without a product allocation, the item is treated as not controlling stock.
				if (ProductAllocation is null)
					return false;

				return ProductAllocation.ControlsStock;
			}
		}

		public List<TBase> Links
		{
			get
			{
				// Returns all objects linked to this item, for any link reason.
				return TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.ANY);
			}
		}
		public decimal ReturnedQty
		{
			get
			{
				// Negates the sum of Quantity over allocations flagged Return. For example, return
				// quantities -2 and -3 give 5.
				decimal reted = 0;
				if (ProductAllocation != null)
				{
					foreach (TStockAllocation sa in ProductAllocation.StockAllocations.FindAll(delegate(TStockAllocation o) { return o.Return; }))
					{
						reted -= sa.Quantity;
					}
				}
				return reted;
			}
		}

		[GarroraReportOptions(true, true, "Qty", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal Quantity
		{
			get
			{
				// When a product allocation exists, it owns the quantity and _Quantity is ignored.
				if (ProductAllocation == null)
					return _Quantity;

				return ProductAllocation.Quantity;
			}

			set
			{
				if (ProductAllocation == null)
				{
					if (propertyChangeChecks(this, _Quantity, value, "Quantity"))
					{
						_Quantity = value;

						// Without an allocation, DispatchedStockQty here is the stored dispatched
						// value, and it is cut down to the new quantity when it is larger.
						if (this.DispatchedStockQty > value)
							_QuantityDispatched = value;

						afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
						RecalcTax();
					}
				}
				else
				{
					// With an allocation, the quantity cannot drop below what has already been
					// dispatched. For example, with 4 dispatched, setting 2 stores 4. This branch
					// calls neither propertyChangeChecks nor afterPropertyChanged on this item.
					if (this.DispatchedStockQty > value)
						value = this.DispatchedStockQty;

					ProductAllocation.Quantity = value;
					RecalcTax();
				}
			}
		}

		/// <summary>
		/// As a tax calc on total will fail to add up to the rows individual taxes calcs, the commint can be done quick at the row level to be correct at the document level.
		/// </summary>
		public void RecalcTax()
		{
			// Tax is kept to 6 places as well as rounded to 2. For example, Total 10.33 at 17.5
			// gives 1.80775, stored as TaxAmountNotRounded, and a TaxAmount of 1.81.
			_TaxAmountNotRounded = Garrora.Utilities.Rounding.Round(this.Total * this.TaxRate / 100, 6);

			TaxAmount = Garrora.Utilities.Rounding.Round(_TaxAmountNotRounded, 2);
		}
		public decimal TotalGross
		{
			// The gross total adds the rounded TaxAmount, not the 6-place value.
			get { return Total + TaxAmount; }
		}

		[GarroraReportOptions(true, false, "Total")]
		public string TotalFormatted
		{
			get
			{
				if (SalesOrder != null && SalesOrder.Currency != null)
					return Total.ToString(SalesOrder.Currency.DisplayFormat);

				return "";
			}
		}

		public decimal Total
		{
			get
			{
				// The line value is Quantity / UnitOfSale * Price plus Markup percent, rounded to
				// 2 places. For example, Qty 3, UnitOfSale 1, Price 9.99 and Markup 10 give 29.97
				// + 2.997 = 32.967, which rounds to 32.97.
				decimal chargeValue = this.Quantity / this.UnitOfSale * this._Price;

				decimal chargedMarkUp = chargeValue / 100 * this._Markup;
				chargeValue = Garrora.Utilities.Rounding.Round(chargeValue + chargedMarkUp, 2);

				//Change the total if there is a parent object - it will currently be an item group. This is named amibiguous but will port to the extra/price trigger on the doc lines if finilised.
				TItemGroup itemGroup = null;

				// As in CostTotal, the group comes from the parent's ItemGroups on each call, not
				// from the cached ItemGroup. No parent means no group multiplier.
				if (this.ParentObject != null)
					itemGroup = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate(TItemGroup o) { return o.ID == this.GroupID; });

				if (itemGroup != null)
				{
					// Continuing the example above, a group Qty of 2 gives 65.94.
					return Utilities.Rounding.Round(chargeValue * itemGroup.Qty);
				}

				return chargeValue;
			}
		}

		[GarroraReportOptions(true, true, "Total (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalNativeCurrency
		{
			get
			{
				if (this.SalesOrder != null && this.SalesOrder.Currency != null)
				{
					// Converts from the sales order's currency and stored rate into the default
					// currency. Without an order or currency, the unconverted Total is returned.
					return Utils.ConvertBetweenExchangeRates(this.Total, this.SalesOrder.CurrencyID, this.SalesOrder.ExchangeRate, Garrora.Data.TCurrency.DefaultCurrency.ID, Garrora.Data.TCurrency.DefaultCurrency.ExchangeRate);
				}

				return this.Total;
			}
		}

		[GarroraReportOptions(true, true, "Price Each")]
		public string SellEachPriceFormatted
		{
			get
			{
				if (SalesOrder != null && SalesOrder.Currency != null)
					return SellEachPrice.ToString(SalesOrder.Currency.DisplayFormat);

				return "";
			}
		}

		public decimal SellEachPrice
		{
			get
			{
				// The unrounded unit price after markup or discount. For example, Price 80 with
				// Markup -25 gives 60.
				decimal chargedMarkUp = (this._Price + this._Price * this._Markup / 100);

				return chargedMarkUp;
			}
		}

		[GarroraReportOptions(true, false, "Price Each (before markup)")]
		public string PriceFormatted
		{
			get
			{
				decimal val = this.Price;

				// With no sales order or currency, the format is null, so decimal.ToString uses
				// its general format.
				return val.ToString(SalesOrder?.Currency?.DisplayFormat);
			}
		}

		public decimal Price
		{
			get { return _Price; }
			set
			{
				if (propertyChangeChecks(this, _Price, value, "Price"))
				{
					_Price = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					this.RecalcTax();
				}
			}
		}

		public eItemType ItemType
		{
			// Always Material. Assigned values are ignored.
			get { return eItemType.Material; }
			set { }
		}

		public decimal ItemOrder
		{
			get { return _ItemOrder; }
			set
			{
				if (propertyChangeChecks(this, _ItemOrder, value, "ItemOrder"))
				{
					_ItemOrder = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// This is not ideal behaviour and it is not used as a general rule, however it is used internally by Garrora such 
		/// that we can de-duplicate SO Items when we do a generator.
		/// </summary>
		public void SetItemOrder(decimal value)
		{
			// Writes the field without propertyChangeChecks or change notification, so the item is
			// not marked as changed by this call.
			this._ItemOrder = value;
		}

		[GarroraReportOptions(true, false, "Group")]
		public string ItemGroupName
		{
			get
			{
				if (ItemGroup == null) return "";

				return ItemGroup.Description;
			}
		}


		public decimal? ItemGroupQty
		{
			get
			{
				// Null rather than 0 when there is no group, so callers can tell "no group" from a
				// zero quantity.
				if (ItemGroup == null) return (Nullable<decimal>)null;

				return ItemGroup.Qty;
			}
		}

		public decimal ItemGroupOrder
		{
			get
			{
				if (ItemGroup == null) return 0;

				return ItemGroup.Order;
			}
		}

		/// <summary>
		/// This is used for item ordering in the list control. The combination of the Item Order and Group Order need to be factored in to provide an overall
		/// ordering. this property provides that
		/// </summary>
		public decimal GroupAndItemOrder
		{
			get
			{
				// The group order is weighted by 10000 so that all items in a group sort together.
				// For example, group order 2 with item order 15 gives 20015. This only keeps
				// groups apart while ItemOrder stays below 10000.
				return ItemGroupOrder * 10000 + ItemOrder;
			}
		}

		[GarroraReportOptions(true, false, "Location (Allocated)")]
		public string AllocationLocationInfo
		{
			get
			{
				// Distinct batch locations are gathered by ID. One gives its Description, several
				// give a count such as "(x3)", and none gives "".
				List<TProductLocation> prdLocs = new List<TProductLocation>();
				foreach (Garrora.Stock.BatchDispatchedQty bdq in BatchSummary)
				{
					if (bdq.ProductLocation != null && prdLocs.Find(delegate(TProductLocation o) { return o.ID == bdq.ProductLocation.ID; }) == null)
						prdLocs.Add(bdq.ProductLocation);
				}

				if (prdLocs.Count == 0) return "";
				else if (prdLocs.Count == 1) return prdLocs[0].Description; //Just return the description of the Product Location
				else return "(x" + prdLocs.Count.ToString() + ")";
			}
		}

		[GarroraReportOptions(true, false, "Serial No/s")]
		public string SerialNos
		{
			get
			{
				// For stock-controlled lines, or lines with no allocation (where BatchSummary is
				// empty and the result is ""), serial numbers come from the batch links. Empty
				// serial numbers are skipped, duplicates are removed, and the rest are joined with
				// ", ". Otherwise the allocation's own serial number text is used.
				if (ControlsStock || ProductAllocation == null)
				{
					List<string> res = BatchSummary.FindAll(delegate(Garrora.Stock.BatchDispatchedQty o) { return o.BatchLocationLink != null && !string.IsNullOrEmpty(o.BatchLocationLink.SerialNo); }).Select(o => o.BatchLocationLink.SerialNo).Distinct().ToList();
					
					StringBuilder sb = new StringBuilder();

					foreach (string s in res)
					{
						if (sb.Length == 0)
							sb.Append(s);
						else
							sb.Append(", " + s);
					}

					return sb.ToString();
				}
				else
				{
					return ProductAllocation.StockControllerItemSerialNumbers;
				}
			}
		}

		/// <summary>
		/// Returns a list of transactions (based on the BatchLocationLink) and qty for this SalesOrderItem
		/// </summary>
		public List<Garrora.Stock.BatchDispatchedQty> BatchSummary
		{
			get
			{
				// A new list is built on every read, so changes made to one returned list do not
				// appear in the next one except through the callback. Without allocations, the
				// list is empty.
				List<Garrora.Stock.BatchDispatchedQty> list = new List<Garrora.Stock.BatchDispatchedQty>();

				if (this.StockAllocations != null)
				{
					// Only allocations whose batch link is for this item's ProductID are counted.
					// Allocations that share a batch location link are merged. For example, Qty 2
					// and 3 with dispatched 1 and 0 become one entry of Qty 5 with 1 dispatched.
					foreach (TStockAllocation sa in StockAllocations.FindAll(delegate(TStockAllocation o) { return o.BatchLocationLink.ProductID == this.ProductID; }))
					{
						Garrora.Stock.BatchDispatchedQty bdq = list.Find(delegate(Garrora.Stock.BatchDispatchedQty o) { return o.BatchLocationLink.ID == sa.BatchLocationLink.ID; });
						if (bdq == null)
						{
							bdq = new Garrora.Stock.BatchDispatchedQty(sa.BatchLocationLink, sa.NewDispatchedQuantity, sa.Quantity);
							list.Add(bdq);
						}
						else
						{
							bdq.Qty = bdq.Qty + sa.Quantity;
							bdq.DispatchedQty = bdq.DispatchedQty + sa.NewDispatchedQuantity;
						}
					}
				}

				//Remove redundant records
				list.RemoveAll(delegate(Garrora.Stock.BatchDispatchedQty o) { return o.Qty == 0; });

				//wire-up the callback event so we can monitor changes to the dispatched qty
				foreach (Garrora.Stock.BatchDispatchedQty bdq in list)
				{
					// Each entry reports dispatched changes back to DispatchedQtyChanged with
					// limits enforced. This is how edits from the DispatchedStockQty setter reach
					// the stock allocations.
					bdq.OnDispatchedQtyChanged = DispatchedQtyChanged;
					bdq.EnforceLimits = true;
				}

				return list;
			}
		}

		/// <summary>
		/// Performs the Disparched Qty change handling for the dispatching component with respect to the underlying BatchSummary
		/// </summary>
		/// <param name="sender">A reference to the BDQ record being changed</param>
		/// <param name="oldValue">The old value (used to calculate if change is an increment or decrement)</param>
		private void DispatchedQtyChanged(Garrora.Stock.BatchDispatchedQty sender, decimal oldValue)
		{
			// The direction is found first and the change is made positive, so both branches can
			// count the amount still to apply against changeState.
			bool inc = (sender.DispatchedQty > oldValue);

			decimal change = sender.DispatchedQty - oldValue;

			if (!inc)
				change = change * -1;

			decimal changeState = 0;

			//update the stockallocation (for transparency)
			foreach (TStockAllocation sa in this.StockAllocations)
			{
				// Only allocations on the sender's batch location link are touched. Both branches
				// walk StockAllocations in list order.
				if (sa.BatchLocationLinkID == sender.BatchLocationLink.ID)
				{
					//incremental ones go in order (so we can work our way through the stock allocations)
					if (inc)
					{
						// On an increase, each allocation is filled up to its Quantity. For
						// example, with allocations (3, dispatched 3) and (4, dispatched 1), a
						// change of +2 leaves the first as it is and raises the second to 3.
						if (sa.NewDispatchedQuantity < sa.Quantity)
						{
							decimal actualIncrement = sa.Quantity - sa.NewDispatchedQuantity;

							if ((change - changeState) < actualIncrement)
							{
								sa.NewDispatchedQuantity = sa.NewDispatchedQuantity + (change - changeState);

								changeState = changeState + (change - changeState);
							}
							else
							{
								sa.NewDispatchedQuantity = sa.NewDispatchedQuantity + actualIncrement;

								changeState = changeState + actualIncrement;
							}
						}

						if ((change - changeState) <= 0) break;
					}
					//decremental ones go in reverse.
					else
					{
						// On a decrease, each allocation gives up as much of its dispatched amount
						// as needed. For example, dispatched 3 and 1 with a change of -2 lowers
						// the first to 1 and leaves the second.
						if (sa.NewDispatchedQuantity > 0) //then this is one we can decrease, but first of all..
						{
							if (sa.NewDispatchedQuantity > (change - changeState)) //then no second Sale Order Item will need to be affected 
							{
								sa.NewDispatchedQuantity = sa.NewDispatchedQuantity - (change - changeState); //set the Allocation to old - dif

								changeState = changeState + (change - changeState); //This will stop the loop at the end. stops earth exploding and stuff)
							}
							else
							{
								changeState = changeState + sa.NewDispatchedQuantity; //incriment the states, so we can modify the next Sale order Item

								sa.NewDispatchedQuantity = 0; //set this one to zero
							}
						}

						if ((change - changeState) <= 0) break;
					}
				}
			}

			// The pseudo property name tells listeners that the dispatched totals changed even
			// though no setter on this item ran.
			firePropertyChangeEvent(this, new TPropertyDescriptor("__DISPATCHEDQTYFROMBATCH"));
		}

		public List<TStockAllocation> StockAllocations
		{
			get
			{
				// Null, not an empty list, when there is no allocation. BatchSummary checks for
				// this.
				if (ProductAllocation == null)
					return null;

				return ProductAllocation.StockAllocations;
			}
		}

		public List<TStockAllocation> StockAllocationsONLY_THIS_PRODUCTID
		{
			get
			{
				if (ProductAllocation == null)
					return null;

				return ProductAllocation.StockAllocationsONLY_THIS_PRODUCTID;
			}
		}

		/// <summary>
		/// Created new in the constructor, so it is never null on a fresh instance.
		/// </summary>
		public Garrora.Stock.Items.StockLocationDetails StockAllocationDetails { get; set; }

		/// <summary>
		/// The ID of the product allocation being used for this item. May not have an ID
		/// until the parent object is saved
		/// </summary>
		public int ProductAllocationID
		{
			get
			{
				return _ProductAllocationID;
			}
			set
			{
				if (propertyChangeChecks(this, _ProductAllocationID, value, "ProductAllocationID"))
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
				if (ProductAllocation == null)
					return 0;

				return ProductAllocation.AllocatedQuantity;
			}
		}

		[GarroraCacheFlag]
		public bool ProductAllocation_CACHED = false;
		private TProductAllocation _ProductAllocation = null;
		/// <summary>
		/// The product allocation linked to this Sales Order item.
		/// </summary>
		public TProductAllocation ProductAllocation
		{
			set
			{
				// Assigning keeps _ProductAllocationID in step (0 for null) and marks the cache
				// valid, so the getter will not replace the assigned object with a database read.
				_ProductAllocation = value;

				if (value == null)
					_ProductAllocationID = 0;
				else
					_ProductAllocationID = value.ID;

				ProductAllocation_CACHED = true;
			}

			get
			{
				// Reads the allocation in AnyButDraft mode when the ID is positive and sets this
				// item as its parent. A missing record caches null.
				if (ProductAllocation_CACHED == false)
				{
					try
					{
						if (_ProductAllocationID > 0)
						{
							_ProductAllocation = new TProductAllocation(_ProductAllocationID, eReadOptions.AnyButDraft);

							//link to the parent object, this appears to sometimes be not set, is it safe to set it here?
							_ProductAllocation.ParentObject = this;
						}
						else
							_ProductAllocation = null;
					}
					catch (Core.Exceptions.RecordNotFoundException)
					{
						_ProductAllocation = null;
					}

					ProductAllocation_CACHED = true;
				}

				return _ProductAllocation;
			}
		}

		[GarroraReportOptions(true, false, "Package Description")]
		public string ProductPackageDescription
		{
			get
			{
				if (this.Product != null)
					return this.Product.PackageDescription;

				return "";
			}
		}

		public TProduct Product
		{
			get
			{
				if (ProductAllocation is null)
					return null;

				return ProductAllocation.Product;
			}
		}

		[GarroraReportOptions(true, false, "Product Code")]
		public string ProductCode
		{
			get
			{
				if (Product == null) return "";

				return Product.ProductCode;
			}
		}

		[GarroraReportOptions(true, false, "Product Description")]
		public string ProductDescription
		{
			get
			{
				if (Product is null)
				{
					return "";
				}
				return Product.Description;
			}
		}

		public string ProductCodeAndType
		{
			get
			{
				if (Product == null)
					return "";

				return Product.ProductCodeAndType;
			}
		}

		/// <summary>
		/// Shortcut to the Product ID of the Product Allocation
		/// </summary>
		public int? ProductID
		{
			get
			{
				if (this.ProductAllocation == null)
					return null;

				// Null when there is no allocation. Otherwise this is the ID of the allocation's
				// product.
				return this.ProductAllocation.Product.ID;
			}
			set
			{
				// Ignored when there is no allocation or the value is null. Otherwise the product
				// is changed on the allocation.
				if (this.ProductAllocation != null && value != null)
				{
					this.ProductAllocation.ProductID = (int)value;
				}
			}
		}

		/// <summary>
		/// An ID of -1 creates an unsaved item without a database read.
		/// </summary>
		public TSalesOrderItem() : this(-1, eReadOptions.none) { }

		public TSalesOrderItem(int ItemID, eReadOptions opt)
		   : base(ItemID, opt)
		{
			StockAllocationDetails = new Garrora.Stock.Items.StockLocationDetails();

			_databaseTableName = TSalesOrderItem.DatabaseTableName;
			// Only positive IDs are read from the database.
			if (ItemID > 0) { ReadDatabase(); }
		}

		public override TBase Root
		{
			get
			{
				TBase res = null;

				// Passes TSalesOrder to FindRoot as the root type for this item.
				res = FindRoot(typeof(TSalesOrder));

				return res;
			}
		}

		public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
		{
			try
			{
				// The CanEditSalesOrder privilege is checked only when the item has a parent that
				// is not a draft, so items on draft orders can always be edited. On NoRights, the
				// parent's HandlePrivilgeError handles the error and false is returned.
				if (this.ParentObject != null && !this.ParentObject.IsDraft && !this.ParentObject.HasPrivs(TConst.ePriv.CanEditSalesOrder))
				{
					throw new Core.Exceptions.NoRights("Cannot edit Sales Orders, you do not have the correct privileges");
				}

				return true;
			}
			catch (Core.Exceptions.NoRights norex)
			{
				// Handles priviliges - no rights should have been raised by the Parent already though
				this.ParentObject.HandlePrivilgeError(norex);
				return false;
			}
		}

		public override void Add()
		{
			Add(true);
		}
		public override void Add(bool CreateDraft)
		{
			// After the base add, the quantity is set straight to 1 without notification, and the
			// default nominal code is chosen by accounts provider.
			base.Add(CreateDraft);

			_Quantity = 1;

			//Get the default nominal code//Sage200
			if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
			{
				this.SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
				this.Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
				this.Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
			}
			else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
			{
				this.SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
			}
			else
			{
				this.SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
			}

			// The default for costing from PO items comes from the purchasing settings.
			this.CostFromPOItems = Settings.Purchasing.UsePOCost;
		}

		public TSalesOrderItem CloneShallow()
		{
			// MemberwiseClone copies the field values, so cached lists and related objects are
			// shared with the original.
			TSalesOrderItem shallow = (TSalesOrderItem)this.MemberwiseClone();

			//don't forget the object linked to a prop
			if (shallow.ProductAllocation != null)
			{
				// The product allocation gets its own shallow copy, parented to the clone, so
				// quantity changes on one item do not change the other's allocation object.
				shallow.ProductAllocation = shallow.ProductAllocation.CloneShallow();
				shallow.ProductAllocation.ParentObject = shallow;
			}

			return shallow;

		}

		/// <summary>
		/// Returns a list of [Sales Order Item] records which have outstanding stock allocations.
		/// </summary>
		/// <returns></returns>
		public static List<TSalesOrderItem> GetListWithOutstandingAllocations()
		{
			TSalesOrderItem _Item = new TSalesOrderItem();
			List<TSalesOrderItem> _List = new List<TSalesOrderItem>();
			TSuperBase.DbContainer dbContainer = null;

			int recordLimit = -1;

			#region Generate the select statement
			try
			{
				// These {!dad} fragments are expanded by Sql.Format and then appended as one text
				// before GROUP BY.
				string SOITemTableName = Sql.Format(" {!dad} ", true, TSalesOrder.DatabaseTableName);
				string SOItemTableName = Sql.Format(" {!dad} ", true, TSalesOrderItem.DatabaseTableName);
				string PATableName = Sql.Format(" {!dad} ", true, TProductAllocation.DatabaseTableName);

				// Selects stock-controlling allocations of Stock-type products whose allocated
				// total is less than the required quantity, or which have no stock allocations at
				// all and a positive quantity. For example, Quantity 5 with allocations 2 and 1
				// gives 3 < 5, so it is included. Quantity 5 with no allocations gives a null SUM,
				// so it is included. Quantity 0 with no allocations is left out.
				string SQL = @"SELECT * FROM SalesOrderItem WHERE ID IN (";
				SQL += @"SELECT SalesOrderItem.ID ";
				SQL += @"FROM (SalesOrder INNER JOIN (SalesOrderItem INNER JOIN (ProductAllocation INNER JOIN Product ON Product.ID=ProductAllocation.ProductID) ";
				SQL += @"ON ProductAllocation.ID = SalesOrderItem.ProductAllocationID) ON SalesOrderItem.SOID = SalesOrder.ID) ";
				SQL += @"LEFT JOIN StockAllocation ON StockAllocation.ProductAllocationID = ProductAllocation.ID ";
				SQL += @"WHERE ProductAllocation.ControlsStock = {true} ";
				SQL += @"AND Product.ProductType = 'Stock' ";

				SQL += SOITemTableName + SOItemTableName + PATableName + " ";

				//no item group - this was previously probably conistent with what you're trying to acheive here, where we group by the SOITem.ID, but to 
				//get around the annoying sqlserver error I'm doing this
				SQL += @"GROUP BY SalesOrderItem.ID, ProductAllocation.Quantity ";

				SQL += @"HAVING (SUM(StockAllocation.Quantity) < ProductAllocation.Quantity) OR ((SUM(StockAllocation.Quantity) IS NULL) AND (ProductAllocation.Quantity > 0)) ";
				SQL += ")";

				// A final Sql.Format pass expands the remaining placeholders, such as {true}, in
				// the assembled query.
				SQL = Sql.Format(SQL);
				#endregion

				// GetListEnd in the finally block releases the container even if reading fails
				// part-way.
				dbContainer = TSuperBase.GetListStart(SQL);

				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;

					_Item = new TSalesOrderItem();
					_Item.LoadData(dbContainer.dataReader, false);
					_List.Add(_Item);

					// Check to see if the record limit is going to be exceeded
					if ((recordCount >= recordLimit) && (recordLimit >= 0))
					{
						break;
					}

				}
			}
			finally
			{
				TSuperBase.GetListEnd(dbContainer);
			}

			return _List;
		}

		public static List<TSalesOrderItem> GetListForPA(int productAllocationID)
		{
			TSalesOrderItem item = new TSalesOrderItem();
			List<TSalesOrderItem> list = new List<TSalesOrderItem>();
			TSuperBase.DbContainer dbContainer = null;

			int recordLimit = -1;

			try
			{
				// Loads every row that uses the given product allocation, unsorted and without a
				// parent.
				dbContainer = TSuperBase.GetListStart(Sql.Format("select * from {0} where productallocationID = {1} {!dad} ", DatabaseTableName, productAllocationID));

				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;

					item = new TSalesOrderItem();
					item.LoadData(dbContainer.dataReader, false);
					list.Add(item);

					// Check to see if the record limit is going to be exceeded
					if ((recordCount >= recordLimit) && (recordLimit >= 0))
					{
						break;
					}

				}
			}
			finally
			{
				TSuperBase.GetListEnd(dbContainer);
			}

			return list;
		}

		// Returns a list of Sales Order Item records using a provided SQL string.
		private static List<TSalesOrderItem> GetListSQL(String SQL)
		{
			TSalesOrderItem _Item = new TSalesOrderItem();
			List<TSalesOrderItem> _List = new List<TSalesOrderItem>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();

			int recordLimit = -1;

			try
			{
				dbContainer = TSuperBase.GetListStart(SQL);

				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;

					_Item = new TSalesOrderItem();
					_Item.LoadData(dbContainer.dataReader, false);
					_List.Add(_Item);

					// Check to see if the record limit is going to be exceeded
					if ((recordLimit >= 0) && (recordCount >= recordLimit))
					{
						break;
					}
				}
			}
			finally
			{
				TSuperBase.GetListEnd(dbContainer);
			}

			return _List;
		}

		public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
			// Returns the same items as GetListSQL, typed as TSuperBase for search callers.
			List<TSuperBase> searchList = new List<TSuperBase>();

			foreach (TSalesOrderItem item in GetListSQL(SQL))
			{
				searchList.Add(item);
			}
			return searchList;
		}

		/// <summary>
		/// Finds all SalesOrderItems that use the specified POItem. Useful when working out the Qty dispatched for a POItem.
		/// </summary>
		/// <param name="POItemID">ID of the PO item for which to find the Sales Order Items.</param>
		/// <returns>list of TSalesOrderItems</returns>
		public static List<TSalesOrderItem> GetListForPOItem(int POItemID)
		{
			TSalesOrderItem _Item = new TSalesOrderItem();
			List<TSalesOrderItem> _List = new List<TSalesOrderItem>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();

			int recordLimit = -1;

			try
			{
				// Finds rows by their POItemID column and sorts them by Description.
				dbContainer = TSuperBase.GetListStart(Sql.Format("select * from {0} where [POItemID]={1} {!dad}", DatabaseTableName, POItemID));

				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;

					_Item = new TSalesOrderItem();
					_Item.LoadData(dbContainer.dataReader, false);
					_List.Add(_Item);

					// Check to see if the record limit is going to be exceeded
					if ((recordLimit >= 0) && (recordCount >= recordLimit))
					{
						break;
					}
				}

				//sort the list
				_List.Sort(delegate(TSalesOrderItem a, TSalesOrderItem b)
				{
					return a.Description.CompareTo(b.Description);
				});
			}
			finally
			{
				TSuperBase.GetListEnd(dbContainer);
			}

			return _List;
		}

		public static List<TSalesOrderItem> GetList()
		{
			return GetList(null);
		}

		public static List<TSalesOrderItem> GetList(TBase parentObject)
		{
			TSalesOrderItem _Item = new TSalesOrderItem();
			List<TSalesOrderItem> _List = new List<TSalesOrderItem>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();

			int recordLimit = -1;

			try
			{
				string SQL;

				// With no parent, every row that matches the {!dad} filter is read. Otherwise only
				// rows whose SOID equals the parent's ID are read.
				if (parentObject == null)
				{
					SQL = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
				}
				else
				{
					SQL = Sql.Format("select * from {0} where [SOID]={1} {!dad}", DatabaseTableName, parentObject.ID);
				}

				dbContainer = TSuperBase.GetListStart(SQL);

				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;

					_Item = new TSalesOrderItem();
					_Item.LoadData(dbContainer.dataReader, false);

					_List.Add(_Item);

					// Setting the parent lets SalesOrder, ItemGroup, Total and CostTotal resolve
					// through the parent's objects instead of reading from the database.
					_Item.ParentObject = parentObject;

					// Check to see if the record limit is going to be exceeded
					if ((recordLimit >= 0) && (recordCount >= recordLimit))
					{
						break;
					}
				}

				//sort the list
				_List.Sort(delegate(TSalesOrderItem a, TSalesOrderItem b)
				{
					// Sorted by Description using string.CompareTo, which is a culture-sensitive
					// comparison.
					return a.Description.CompareTo(b.Description);
				});

			}
			finally
			{
				TSuperBase.GetListEnd(dbContainer);
			}

			return _List;
		}

		public static List<TSalesOrderItem> GetListBySOID(int SOID)
		{
			TSalesOrderItem _Item = new TSalesOrderItem();
			List<TSalesOrderItem> _List = new List<TSalesOrderItem>();
			TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();

			int recordLimit = -1;

			try
			{
				// Unlike GetList with a parent, no ParentObject is set here, so SalesOrder is read
				// by SOID and Total applies no group multiplier.
				dbContainer = TSuperBase.GetListStart(Sql.Format("select * from {0} where [SOID]={1} {!dad}", DatabaseTableName, SOID));

				int recordCount = 0;
				while (dbContainer.dataReader.Read())
				{
					recordCount++;

					_Item = new TSalesOrderItem();
					_Item.LoadData(dbContainer.dataReader, false);

					_List.Add(_Item);

					// Check to see if the record limit is going to be exceeded
					if ((recordLimit >= 0) && (recordCount >= recordLimit))
					{
						break;
					}
				}

				//sort the list
				_List.Sort(delegate(TSalesOrderItem a, TSalesOrderItem b)
				{
					return a.Description.CompareTo(b.Description);
				});

			}
			finally
			{
				TSuperBase.GetListEnd(dbContainer);
			}

			return _List;
		}

		public string POLinkInfo
		{
			get
			{
				string res = "";

				// One purchase order gives its full number, several give a count such as "(x2)",
				// and none gives "".
				if (PurchaseOrders.Count == 1)
				{
					res = PurchaseOrders[0].FullPONumber;
				}
				else if (PurchaseOrders.Count > 1)
				{
					res = "(x" + PurchaseOrders.Count.ToString() + ")";
				}

				return res;
			}
		}

		[GarroraCacheFlag]
		public bool PurchaseOrders_CACHED = false;
		private List<TPurchaseOrder> _PurchaseOrders = null;
		/// <summary>
		/// Returns a list of POs that are linked to this sales order item.
		/// </summary>
		public List<TPurchaseOrder> PurchaseOrders
		{
			get
			{
				if (!PurchaseOrders_CACHED)
				{
					_PurchaseOrders = new List<TPurchaseOrder>();

					// Purchase orders are taken from PurchaseOrderItems, each one added once by ID
					// and skipped when it cannot be found.
					List<TPurchaseOrderItem> temPOItms = PurchaseOrderItems;

					foreach (TPurchaseOrderItem poi in temPOItms)
					{
						if (poi.PurchaseOrder != null && _PurchaseOrders.Find(delegate(TPurchaseOrder o) { return o.ID == poi.PurchaseOrder.ID; }) == null)
						{
							_PurchaseOrders.Add(poi.PurchaseOrder);
						}
					}

					PurchaseOrders_CACHED = true;
				}

				return _PurchaseOrders;
			}
		}

		[GarroraCacheFlag]
		public bool PurchaseOrderItems_CACHED = false;
		private List<TPurchaseOrderItem> _PurchaseOrderItems = null;
		/// <summary>
		/// Returns a list of POItems that are linked to this sales order item.
		/// </summary>
		public List<TPurchaseOrderItem> PurchaseOrderItems
		{
			get
			{
				if (!PurchaseOrderItems_CACHED)
				{
					// Linked PO items are kept only when their purchase order exists, is neither
					// deleted nor archived, and is on the parent sales order's PurchaseOrders
					// list. The parent object is cast to TSalesOrder for that check. An item whose
					// lookup throws RecordNotFoundException is left out.
					List<TBase> poItems = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
					_PurchaseOrderItems = new List<TPurchaseOrderItem>();

					//check to see if this sales order is linked to these PO's, if not it's probably a new link and is stale, the linker is lagging
					TSalesOrder so = (TSalesOrder)this.ParentObject;
					foreach (TBase item in poItems)
					{
						if (item is TPurchaseOrderItem)
						{
							TPurchaseOrderItem poi = (TPurchaseOrderItem)item;
							try
							{
								if (poi.PurchaseOrder != null && !poi.PurchaseOrder.Deleted && !poi.PurchaseOrder.Archived && so.PurchaseOrders.Find(delegate(TPurchaseOrder z) { return z.ID == poi.PurchaseOrder.ID; }) != null)
								{
									_PurchaseOrderItems.Add(poi);
								}

							}
							catch (Core.Exceptions.RecordNotFoundException)
							{
								//let this go
							}
						}
					}

					PurchaseOrderItems_CACHED = true;
				}
				return _PurchaseOrderItems;
			}
		}

		protected override TBase.eDeleteMethod DeleteMethod()
		{
			// Deleting an item archives it rather than removing the row.
			return TBase.eDeleteMethod.Archive;
		}

		public override bool SomethingChangedDeep
		{
			get
			{
				// Reports a change when this item or its product allocation has unsaved changes.
				// Reading ProductAllocation here can load it from the database.
				bool somethingChanged = false;

				//if this has something changed
				if (SomethingChanged)
					somethingChanged = true;

				//or the product allocation has something changed
				if (ProductAllocation != null && ProductAllocation.SomethingChangedDeep)
					somethingChanged = true;

				return somethingChanged;
			}

		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList Fields = new ArrayList();
			int oldVersionNumber = VersionNumber;

			//this should be the first thing we do:
			if (_ProductAllocation != null)
			{
				if (_ProductAllocation.SomethingChangedDeep && !_ProductAllocation.InMemoryDeleted)
				{
					//if it hasn't been added/updated, do so now (probably new item added to draft object)
					if (_ProductAllocation.ID <= 0)
					{
						_ProductAllocation.Add();
					}

					_ProductAllocation.Update();
				}

				//Reset the cache flag if the object was updated or just used.
				_ProductAllocation.StockAllocations_CACHED = false;

				if (_ProductAllocation.ID > 0 && _ProductAllocation.InMemoryDeleted)
				{
					_ProductAllocation.Delete();
				}
			}

			// Rows are written only when something changed or when saving a draft.
			if ((SomethingChanged) || (isDraft))
			{
				// Reading ProductAllocation here can load the allocation. When there is none, 0 is
				// stored.
				if (ProductAllocation == null)
					Fields.Add(new TBase.columnInfo("ProductAllocationID", 0));
				else
					Fields.Add(new TBase.columnInfo("ProductAllocationID", ProductAllocation.ID));

				Fields.Add(new TBase.columnInfo("SOID", SOID));
				Fields.Add(new TBase.columnInfo("LocationID", LocationID));
				Fields.Add(new TBase.columnInfo("ItemOrder", ItemOrder));
				Fields.Add(new TBase.columnInfo("ItemDate", ItemDate));
				Fields.Add(new TBase.columnInfo("PartReference", PartRef));

				//description related updates
				Fields.Add(new TBase.columnInfo("Description_HTML", Description));
				// Stored through the getter, so a stale plain-text cache is rebuilt before saving.
				Fields.Add(new TBase.columnInfo("Description_PlainText", Description_PlainText));
				Fields.Add(new TBase.columnInfo("Description_Formatted", Description_Formatted));

				// Quantity and QuantityDispatched are saved from their getters, so
				// allocation-backed lines store the allocation quantity and the batch-derived
				// dispatched total.
				Fields.Add(new TBase.columnInfo("Quantity", Quantity));
				Fields.Add(new TBase.columnInfo("QuantityDispatched", DispatchedStockQty));
				Fields.Add(new TBase.columnInfo("UnitOfSale", UnitOfSale));
				Fields.Add(new TBase.columnInfo("Price", Price));
				Fields.Add(new TBase.columnInfo("Markup", Markup));
				Fields.Add(new TBase.columnInfo("TaxCodeID", TaxCodeID));
				Fields.Add(new TBase.columnInfo("TaxRate", TaxRate));
				Fields.Add(new TBase.columnInfo("TaxAmount", TaxAmount));
				Fields.Add(new TBase.columnInfo("TaxAmountNotRounded", TaxAmountNotRounded));
				Fields.Add(new TBase.columnInfo("CostFromPOItem", CostFromPOItems));
				Fields.Add(new TBase.columnInfo("CostEach", CostEach));
				Fields.Add(new TBase.columnInfo("CommissionRate", CommissionRate));
				Fields.Add(new TBase.columnInfo("AccountsDepartment", AccountsDepartment));
				Fields.Add(new TBase.columnInfo("SageNominalCode2", SageNominalCode));
				Fields.Add(new TBase.columnInfo("StatusClassificationID", StatusClassificationID));
				// The Sage200 values are saved from their backing fields.
				Fields.Add(new TBase.columnInfo("Sage200CostCentre", this._Sage200CostCentre));
				Fields.Add(new TBase.columnInfo("Sage200Dept", this._Sage200Dept));
				Fields.Add(new TBase.columnInfo("GroupID", GroupID));

				// DoUpdate returns the row ID and updates the version number through the ref
				// argument, and the version is then stored back on the object.
				this.ID = DoUpdate(Fields, ref oldVersionNumber, isDraft);
				VersionNumber = oldVersionNumber;
			}
		}

		protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr)
		{
			try
			{
				// Each column is read through TBase.AssignValue, with the field's current value
				// passed as the first argument.
				this._SOID = TBase.AssignValue(this._SOID, dr["SOID"]);
				this._LocationID = TBase.AssignValue(this._LocationID, dr["LocationID"]);
				this._ItemOrder = TBase.AssignValue(this._ItemOrder, dr["ItemOrder"]);
				this._ItemDate = TBase.AssignValue(this._ItemDate, dr["ItemDate"]);
				this._PartReference = TBase.AssignValue(this._PartReference, dr["PartReference"]);
				this._Description = TBase.AssignValue(this._Description, dr["Description_HTML"]);
				this._Description_Formatted = TBase.AssignValue(this._Description_Formatted, dr["Description_Formatted"]);
				this._Quantity = TBase.AssignValue(this._Quantity, dr["Quantity"]);
				this._QuantityDispatched = TBase.AssignValue(this._QuantityDispatched, dr["QuantityDispatched"]);
				this._UnitOfSale = TBase.AssignValue(this._UnitOfSale, dr["UnitOfSale"]);

				// Stored unit-of-sale values of zero or below are normalised to 1 when loaded.
				if (this._UnitOfSale <= 0)
					this._UnitOfSale = 1;

				this._Price = TBase.AssignValue(this._Price, dr["Price"]);
				this._Markup = TBase.AssignValue(this._Markup, dr["Markup"]);
				this._ProductAllocationID = TBase.AssignValue(this._ProductAllocationID, dr["ProductAllocationID"]);
				this._TaxCodeID = TBase.AssignValue(this._TaxCodeID, dr["TaxCodeID"]);
				this._TaxRate = TBase.AssignValue(this._TaxRate, dr["TaxRate"]);
				this._TaxAmount = TBase.AssignValue(this._TaxAmount, dr["TaxAmount"]);
				this._TaxAmountNotRounded = TBase.AssignValue(this._TaxAmountNotRounded, dr["TaxAmountNotRounded"]);
				this._CostFromPOItem = TBase.AssignValue(this._CostFromPOItem, dr["CostFromPOItem"]);
				this._CostEach = TBase.AssignValue(this._CostEach, dr["CostEach"]);
				this._CommissionRate = TBase.AssignValue(this._CommissionRate, dr["CommissionRate"]);
				this._AccountsDepartment = TBase.AssignValue(this._AccountsDepartment, dr["AccountsDepartment"]);
				this._SageNominalCode = TBase.AssignValue(this._SageNominalCode, dr["SageNominalCode2"]);
				this._StatusClassificationID = TBase.AssignValue(this._StatusClassificationID, dr["StatusClassificationID"]);
				this._Sage200CostCentre = TBase.AssignValue(this._Sage200CostCentre, dr["Sage200CostCentre"]);
				this._Sage200Dept = TBase.AssignValue(this._Sage200Dept, dr["Sage200Dept"]);
				this._GroupID = TBase.AssignValue(this._GroupID, dr["GroupID"]);
			}
			catch (IndexOutOfRangeException iore)
			{
				TBase.MissingColumnError(TSalesOrderItem.DatabaseTableName, iore.Message);
			}
		}

		public override string ToString()
		{
			// Always returns this fixed label, whatever the item's data.
			return "Sales Order Item";
		}

		public static void CreateIndexes()
		{
			// Builds a single index named SOIDIndex over the order ID and the state columns that
			// the list queries filter on.
			string[] Columns = {
				 "[SOID]",
				 "[Archived]",
				 "[Deleted]",
				 "[__Draft]",
				 "[Queued]"
				};

			Sql.Execute(TSQLBuild.BuildIndexSQL(DatabaseTableName, "SOIDIndex", Columns));
		}
	}
}
