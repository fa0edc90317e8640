/*
 * Holds one line of a purchase credit: its quantity, price, discount, tax and accounts-integration
 * codes. LoadDataSpecific reads these from a database row and UpdateSpecific writes them back. The
 * setters for Quantity, PriceEach, Discount, UnitOfPurchase and TaxRate run RecalcTax, which
 * derives the tax from TotalNett and asks the owning TPurchaseCredit to refresh its totals when
 * that credit is the ParentObject. The credit, product, tax code and linked purchase order items
 * are loaded lazily and kept until their _CACHED flag is cleared. The static GetList overloads
 * build items from SQL, attach an optional parent and sort the result by description.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using Garrora.Interfaces;
using Garrora.Utilities;
using Core.Licensing;

namespace Garrora.Data
{
	/// <summary>
	/// A purchase-credit line: PurchaseCreditID is the stored link to its credit, while
	/// ParentObject, which GetList sets, is what the tax refresh and the privilege check use.
	/// </summary>
	public class TPurchaseCreditItem : TBase, ISortableItem, IIsLinkable, IHasSage200Nominal, IPurchaseItem, IHasTaxCode, IHasSage50Project
	{
		/// <summary>
		/// Looked up once from this type's metadata entry; the constructor copies the table name
		/// into _databaseTableName.
		/// </summary>
		public static string DatabaseTableName     = TConst.ObjectMetadata[typeof(TPurchaseCreditItem)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TPurchaseCreditItem)].FriendlyName;
	
		private int                _PurchaseCreditID;
		/// <summary>
		/// Public cache flag: clearing it makes the next PurchaseCredit read reload the credit from
		/// PurchaseCreditID.
		/// </summary>
		[GarroraCacheFlag] public bool PurchaseCredit_CACHED;
		private TPurchaseCredit    _PurchaseCredit;
		private string             _PartReference;
		private string             _Description;
		/// <summary>
		/// The Description setter clears this flag so the plain text is rebuilt; the
		/// Description_PlainText setter sets it, because that setter supplies the plain text
		/// itself.
		/// </summary>
		[GarroraCacheFlag] private bool _Description_PlainText_CACHED;
		private string             _Description_PlainText;
		private string             _Description_Formatted;
		private decimal            _Quantity;
		/// <summary>
		/// Stored as read or set, but the UnitOfPurchase getter never reports a value below 1.
		/// </summary>
		private int                _UnitOfPurchase;
		private decimal				_PriceEach;
		private decimal            _ItemOrder;
		private decimal            _Discount;

		private int                _TaxCodeID;
		private decimal            _TaxRate;
		private decimal			 _TaxAmount; 
		private decimal			 _TaxAmountNotRounded;
		[GarroraCacheFlag] public bool TaxCode_CACHED;
		private TTaxCode           _TaxCode;

		private int				_ProductID;
		/// <summary>
		/// The ProductID setter clears this flag, and the Product setter sets it again after it
		/// changes ProductID.
		/// </summary>
		[GarroraCacheFlag] public bool Product_CACHED;
		private TProduct			_Product;

		private decimal			_TotalStored;  // the Total column as stored in the db
		private decimal            _QuantityReceived;

		private string                          _SageNominalCode;
 		private int                             _AccountsDepartment;
		private string _Sage200CostCentre;
		private string _Sage200Dept;
		private int _Sage50ProjectId;                                 // these are used when projectRef tracking for Sage50 is enabled
		private string _Sage50ProjectRef;
		private string _Sage50ProjectCostCode;
		private int _GroupID;
		private bool _Accepted;

		/// <summary>
		/// Built from PurchaseOrderItems, but its flag is separate from PurchaseOrderItems_CACHED,
		/// so clearing only the items flag leaves this list as it was.
		/// </summary>
		private List<TPurchaseOrder> _PurchaseOrders;
		[GarroraCacheFlag] public bool PurchaseOrders_CACHED;

		private List<TPurchaseOrderItem> _PurchaseOrderItems;
		[GarroraCacheFlag] public bool PurchaseOrderItems_CACHED;

        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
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
                // For this setter the method name is "set_Sage50ProjectId", so Substring(4) gives
                // "Sage50ProjectId" for the check, while afterPropertyChanged receives the full
                // accessor name; every setter here follows this pattern and assigns only when the
                // check returns true.
                if (propertyChangeChecks(this, _Sage50ProjectId, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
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
                if (propertyChangeChecks(this, _Sage50ProjectRef, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _Sage50ProjectRef = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Sage50ProjectCostCode
        {
            get
            {
                return _Sage50ProjectCostCode;
            }
            set
            {
                if (propertyChangeChecks(this, _Sage50ProjectCostCode, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _Sage50ProjectCostCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The attribute names the same column that UpdateSpecific writes and LoadDataSpecific
        /// reads; Sage200Dept below follows the same pattern.
        /// </summary>
        [DatabaseFieldName("Sage200CostCentre")]
        public string Sage200CostCentre
        {
			get
			{
				return _Sage200CostCentre;
			}
			set
			{
				if (propertyChangeChecks(this, _Sage200CostCentre, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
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
				if (propertyChangeChecks(this, _Sage200Dept, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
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
                // The clamp runs after the change check, so the check sees the raw value: setting
                // 1200 passes 1200 to propertyChangeChecks and stores 999, and setting -5 stores
                // 0.
                if (propertyChangeChecks(this, _AccountsDepartment, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    if (value < 0) { value = 0; }
                    else if (value > 999) { value = 999; }
                    _AccountsDepartment = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }



        /// <summary>
        /// Maps to the SageNominalCode2 column rather than a column named after the property; Add
        /// fills it with the materials purchase nominal of the accounts provider in use.
        /// </summary>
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
                if (propertyChangeChecks(this, _SageNominalCode, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _SageNominalCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Discount is a percentage: with TotalNett 90.00 and Discount 10 this returns
        /// Rounding.Round(9.00) = 9.00, and a zero or negative discount returns 0 without reading
        /// TotalNett.
        /// </summary>
        public decimal DiscountAmount
        {
            get
            {
                if (Discount > 0)
                    return Rounding.Round(TotalNett * Discount / 100);
                else
                    return 0;

            }
        }

        /// <summary>
        /// Holds the Total column as loaded; UpdateSpecific writes the freshly computed TotalNett
        /// to that column instead, so the two can differ until the row is read again.
        /// </summary>
        public decimal TotalStored
        {
            get
            {
                return _TotalStored;
            }
            set
            {
                if (propertyChangeChecks(this, _TotalStored, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _TotalStored = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Read by the PurchaseCredit getter to load the owning credit, and the column that GetList
        /// filters on.
        /// </summary>
        public int PurchaseCreditID
        {
            get
            {
                return _PurchaseCreditID;
            }
            set
            {
                if (propertyChangeChecks(this, _PurchaseCreditID, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _PurchaseCreditID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("PartReference")]
        [GarroraReportOptions(true, true, "Part Ref")]
        public string PartReference
        {
            get
            {
                return _PartReference;
            }
            set
            {
                if (propertyChangeChecks(this, _PartReference, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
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
                // Null is reported as an empty string, and GetList's sort relies on that when it
                // calls CompareTo on each Description.
                return _Description ?? "";
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
					_Description = value;
					// Makes Description_PlainText rebuild from the new text the next time it is
					// read.
					_Description_PlainText_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Description (Plain Text)")]
        public string Description_PlainText
        {
            get
            {
                // The cache field and its flag are passed by ref, so GetPlainText can store its
                // result and mark it cached; both description forms are given as its sources.
                return GetPlainText(Description, _Description_Formatted, ref _Description_PlainText, ref _Description_PlainText_CACHED);
            }
            set
            {
                // Assigning plain text also replaces Description and marks the cache valid, so
                // both read back as the same string until Description is set again.
                if (propertyChangeChecks(this, _Description, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _Description = value;
                    _Description_PlainText = value;
                    _Description_PlainText_CACHED = true;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Description_Formatted
        {
            get
            {
                return _Description_Formatted;
            }
            set
            {
                if (propertyChangeChecks(this, _Description_Formatted, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _Description_Formatted = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ProductID
        {
            get
            {
                return _ProductID;
            }
            set
            {
                if (propertyChangeChecks(this, _ProductID, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _ProductID = value;
                    // Makes the next Product read load the record for the new ID.
                    Product_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool Accepted
        {
            get
            {
                return _Accepted;
            }
            set
            {
                if (propertyChangeChecks(this, _Accepted, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _Accepted = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        public TPurchaseCredit PurchaseCredit
        {
            get
            {
                // Loaded on first read with Any_USE_WITH_CARE and kept until PurchaseCredit_CACHED
                // is cleared; there is no try block here, so any exception from the
                // TPurchaseCredit constructor reaches the caller.
                if (!PurchaseCredit_CACHED)
                {
                    _PurchaseCredit = new TPurchaseCredit(PurchaseCreditID, TBase.eReadOptions.Any_USE_WITH_CARE);
                    PurchaseCredit_CACHED = true;
                }
                return _PurchaseCredit;
            }
        }

        public string PCRef
        {
            get
            {
                if (this.PurchaseCredit == null)
                {
                    // Falls back to this literal label when no credit object is present.
                    return "Purchase Credit";
                }
                else
                {
                    return this.PurchaseCredit.Reference;
                }
            }
        }

        [GarroraReportOptions(true, true, "Supplier")]
        public string CompanyName
        {
            get
            {
                if (this.Company == null)
                {
                    return "";
                }
                else
                {
                    return this.Company.DisplayName;
                }
            }
        }
        public TCompany Company
        {
            get
            {
                // Null when there is no credit, otherwise the credit's Company; CompanyName maps
                // null to an empty string.
                TCompany lReturn = null;
                if (PurchaseCredit != null)
                    lReturn = PurchaseCredit.Company;
                return lReturn;
            }
        }

        [GarroraReportOptions(true, false, "Supplier")]
        public string SupplierName
        {
            get
            {
                if (PurchaseCredit == null)
                    return "";
                return PurchaseCredit.CompanyName;
            }
        }

        [GarroraReportOptions(true, false, "Supplier Account Code")]
        public string SupplierAccountCode
        {
            get
            {
                // A missing credit or a missing company both give an empty string before the
                // credit's account code is read.
                if (PurchaseCredit == null || PurchaseCredit.Company == null)
                    return "";
                return PurchaseCredit.CompanyAccountCode;
            }
        }


        [GarroraReportOptions(true, false, "PC Credit Ref")]
        public string FullPCCreditRef
        {
            get
            {
                if (PurchaseCredit == null)
                    return "";
                return PurchaseCredit.CreditRef;
            }
        }


        [GarroraReportOptions(true, false, "PC Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? PCDate
        {
            get
            {
                // With no credit, reports get an empty date rather than a default DateTime.
                if (PurchaseCredit == null)
                    return null;
                return PurchaseCredit.CreditDate;
            }
        }

        public TProduct Product
        {
            get
            {
                // An ID of 0 or below yields null without a read, and a missing record is caught
                // and also yields null; the flag is set in both cases, so the lookup is not
                // retried until ProductID changes.
                if (!Product_CACHED)
                {
                    _Product = null;
                    try
                    {
                        if (ProductID > 0)
                        {
                            _Product = new TProduct(ProductID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException ex)
                    {
                        // Swallow, just let the User nned to sort it out 
                    }
                    Product_CACHED = true;
                }
                return _Product;
            }
            set
            {
                // Order matters: the ProductID setter clears Product_CACHED, so the flag must be
                // set after it or the assigned object would be dropped on the next read; a null
                // value stores ProductID 0.
                _Product = value;
                ProductID = value == null ? 0 : value.ID;
                Product_CACHED = true;
            }
        }

        public int TaxCodeID
        {
            get
            {
                return _TaxCodeID;
            }
            set
            {
                if (propertyChangeChecks(this, _TaxCodeID, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    // The rate lookup runs only when the new ID really differs from the stored
                    // one.
                    bool valueChanged = _TaxCodeID != value;
                    _TaxCodeID = value;
                    // Cleared before the lookup so that the next TaxCode read loads the new code.
                    TaxCode_CACHED = false;
                    if (valueChanged)
                    {
                        try
                        {
                            // Setting TaxRate runs RecalcTax, so a new tax code updates TaxAmount
                            // and the credit's totals; if the code's record is missing, the old
                            // rate stays.
                            TaxRate = new TTaxCode(value, TBase.eReadOptions.Any_USE_WITH_CARE).TaxRate;
                        }
                        catch (Core.Exceptions.RecordNotFoundException ex)
                        {
                            // swallow, this just means no tax code found in db
                        }
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TTaxCode TaxCode
        {
            get
            {
                // Need to return not just the current ones, but also the ones that are currently 
                if (!TaxCode_CACHED)
                {
                    _TaxCode = null;
                    try
                    {
                        if (TaxCodeID > 0)
                        {
                            // Read with the Archived option, while the TaxCodeID setter reads with
                            // Any_USE_WITH_CARE; an ID of 0 or a missing record leaves null, and
                            // the flag is set either way.
                            _TaxCode = new TTaxCode(TaxCodeID, TBase.eReadOptions.Archived);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException ex)
                    {
                        // swallow, this just means no tax code found in db
                    }
                    TaxCode_CACHED = true;
                }
                return _TaxCode;
            }
        }


        public decimal Discount
        {
            get
            {
                return _Discount;
            }
            set
            {

                if (propertyChangeChecks(this, _Discount, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    // Discount is a percentage off the line total, so it changes TotalNett, and
                    // the tax is recomputed before the change is announced.
                    _Discount = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal TaxRate
        {
            get
            {
                return _TaxRate;
            }
            set
            {
                if (propertyChangeChecks(this, _TaxRate, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _TaxRate = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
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
                if (propertyChangeChecks(this, _TaxAmount, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    // A directly assigned amount overwrites both the rounded and the unrounded
                    // fields with the same value, then asks the parent credit to refresh its tax
                    // total.
                    _TaxAmount = value;
                    _TaxAmountNotRounded = value;
                    RefreshPurchaseCreditTax();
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
                if (propertyChangeChecks(this, _TaxAmountNotRounded, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _TaxAmountNotRounded = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int UnitOfPurchase
        {
            get
            {
                // Values of 0 or below read as 1, so TotalNett never divides by zero.
                if (_UnitOfPurchase <= 0)
                {
                    return 1;
                }
                return _UnitOfPurchase;
            }
            set
            {
                // Clamped before the change check, so the check compares against 1 rather than
                // against the raw input.
                if (value <= 0)
                {
                    value = 1;
                }
                if (propertyChangeChecks(this, _UnitOfPurchase, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _UnitOfPurchase = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Qty", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum)]
        public decimal Quantity
        {
            get
            {
                return _Quantity;
            }
            set
            {

                if (propertyChangeChecks(this, _Quantity, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _Quantity = value;
                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        private void RefreshPurchaseCreditTax()
        {
            // Only a TPurchaseCredit parent is told to refresh; items loaded without a parent,
            // such as those from GetList(int) or GetSearchListSQL, change their own tax without
            // updating any credit total.
            if (ParentObject != null && ParentObject is TPurchaseCredit)
            {
                ((TPurchaseCredit)ParentObject).RefreshTotalTax();
            }
        }
        /// <summary>
        /// Takes the tax from TotalNett at six decimal places, then rounds it to two and writes it
        /// through the TaxAmount setter, which also refreshes the parent when its check passes; for
        /// example, TotalNett 6.75 at TaxRate 17.5 gives 1.181250 at six places and a TaxAmount of
        /// 1.18.
        /// </summary>
        public void RecalcTax()
        {
            _TaxAmountNotRounded = Rounding.Round(TotalNett * TaxRate / 100, 6);

            TaxAmount = Rounding.Round(_TaxAmountNotRounded, 2);
            RefreshPurchaseCreditTax();
        }

        public decimal TotalGross
        {
            get
            {
                // Adds the stored TaxAmount rather than recomputing tax, so it reflects the last
                // RecalcTax or the last direct TaxAmount assignment.
                return TotalNett + TaxAmount;
            }
        }

        // Tax Amount is now recorded as a seperate column from this and reported on seperatly 

        [GarroraReportOptions(true, true, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalNettNativeCurrency
        {
            get
            {
                // Converts from the credit's currency and exchange rate to those of the default
                // currency; with no credit or no currency the value is returned unconverted, and
                // the report attribute sums this converted figure.
                if (PurchaseCredit != null && PurchaseCredit.Currency != null)
                    return Utils.ConvertBetweenExchangeRates(TotalNett, PurchaseCredit.CurrencyID, PurchaseCredit.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                else
                    return TotalNett;
            }
        }

        public string TotalNettFormatted
        {
            get
            {
                // Uses the default decimal formatting unless the credit has a currency, in which
                // case that currency's DisplayFormat applies.
                string lReturn = TotalNett.ToString();
                if (PurchaseCredit != null && PurchaseCredit.Currency != null)
                    lReturn = TotalNett.ToString(PurchaseCredit.Currency.DisplayFormat);
                return lReturn;
            }
        }

        public decimal TotalNett
        {
            get
            {
				// Quantity is divided by the pack size before the unit price is applied, then the
				// discount percentage comes off: Quantity 10, UnitOfPurchase 4 and PriceEach 3.00
				// give 2.5 × 3.00 = 7.50, Discount 10 removes 0.75 to leave 6.75, and rounding to
				// two places happens only at the end.
				decimal lTotal = Quantity / UnitOfPurchase * _PriceEach;
				decimal discountConvertedToCurrency = lTotal / 100 * _Discount;
				decimal lReturn = Rounding.Round(lTotal - discountConvertedToCurrency, 2);

                return lReturn;
            }
        }

        public decimal PriceEach
        {
            get
            {
                return _PriceEach;
            }
            set
            {
                if (propertyChangeChecks(this, _PriceEach, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _PriceEach = value;

                    RecalcTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        public decimal ItemOrder
        {
            get
            {
                return _ItemOrder;
            }
            set
            {
                if (propertyChangeChecks(this, _ItemOrder, value, MethodBase.GetCurrentMethod().Name.Substring(4)))
                {
                    _ItemOrder = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }



        /// <summary>
        /// Writes the field directly, skipping the propertyChangeChecks and afterPropertyChanged
        /// calls that the ItemOrder setter makes.
        /// </summary>
        public void SetItemOrder(decimal value)
        {
            _ItemOrder = value;
        }

        /// <summary>
        /// Items are not grouped here, so the group name is always empty and GroupAndItemOrder is
        /// just ItemOrder.
        /// </summary>
        public string ItemGroupName
        {
            get
            {
                return "";
            }
        }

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
                // Joins the IDs of linked purchase order items with commas, so IDs 12 and 15 give
                // "12, 15", and no links give an empty string.
                string lReturn = "";
                if (PurchaseOrderItems != null)
                {
                    foreach (TPurchaseOrderItem poi in PurchaseOrderItems)
                    {
                        if (lReturn == "")
                            lReturn = poi.ID.ToString();
                        else
                            lReturn += ", " + poi.ID.ToString();
                    }
                }
                return lReturn;
            }
        }

        public List<TPurchaseOrder> PurchaseOrders
        {
            get
            {
                if (!PurchaseOrders_CACHED)
                {
                    _PurchaseOrders = new List<TPurchaseOrder>();
                    foreach (TPurchaseOrderItem poi in PurchaseOrderItems)
                    {
                        // Keeps one entry per purchase order ID, in the order first seen, and
                        // skips items with no order; for example, three items on orders 5, 5 and 7
                        // yield two orders.
                        if (poi.PurchaseOrder != null && _PurchaseOrders.Find(o => o.ID == poi.PurchaseOrder.ID) == null)
                        {
                            _PurchaseOrders.Add(poi.PurchaseOrder);
                        }
                    }
                    PurchaseOrders_CACHED = true;
                }
                return _PurchaseOrders;
            }
        }

        public List<TPurchaseOrderItem> PurchaseOrderItems
        {
            get
            {
                if (!PurchaseOrderItems_CACHED)
                {
                    // Links are looked up in either direction and for any reason, and only
                    // TPurchaseOrderItem results are kept.
                    List<TBase> rList = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    _PurchaseOrderItems = new List<TPurchaseOrderItem>();
                    foreach(TBase tb in rList)
                    {
                        if (tb is TPurchaseOrderItem)
                            _PurchaseOrderItems.Add((TPurchaseOrderItem)tb);
                    }
                    PurchaseOrderItems_CACHED = true;
                }
                return _PurchaseOrderItems;
            }
        }


        /// <summary>
        /// Uses ID -1 with no read options, so nothing is read from the database; GetList fills
        /// such instances through LoadData.
        /// </summary>
        public TPurchaseCreditItem()
            : this(-1, TBase.eReadOptions.none)
        {
        }


        public TPurchaseCreditItem(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            // The table name is set before any ReadDatabase call, and an ID of 0 or below skips
            // the read and leaves a blank item.
            _databaseTableName = DatabaseTableName;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }


        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                // Edits are refused only when there is a parent that is not a draft and lacks
                // CanEditPurchaseCredit; with no parent or a draft parent, every change is
                // allowed.
                if (this.ParentObject != null && ParentObject.IsDraft == false && !ParentObject.HasPrivs(TConst.ePriv.CanEditPurchaseCredit))
                    throw new Core.Exceptions.NoRights("Cannot edit this Purchase Credit, you do not have the correct privileges");
                return true;
            }
            catch (Core.Exceptions.NoRights e)
            {
                // The exception is thrown only when ParentObject is non-null, so the parent is
                // there to handle it; false is then returned to the caller.
                this.ParentObject.HandlePrivilgeError(e);
                return false; // Can't edit as don't have privs
            }
        }

        public override TBase Root
        {
            get
            {
                return this.FindRoot(typeof(TPurchaseCredit));
            }
        }

        public override void Add()
        {
            // Adds as a draft by default.
            Add(true);
        }

        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft);

            // Set on the field, so no RecalcTax or change notification runs for this default
            // quantity.
            this._Quantity = 1;
            // Sage 200 defaults require integration to be enabled, while the Xero branch does not
            // check that flag; every other case, including Sage 200 with integration off, gets the
            // Sage 50 materials nominal.
            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
            {
                this.SageNominalCode = Settings.Accounts.Sage200.MaterialsPurchaseNominal;
                this.Sage200CostCentre = Settings.Accounts.Sage200.MaterialsPurchaseNominalCC;
                this.Sage200Dept = Settings.Accounts.Sage200.MaterialsPurchaseNominalDept;
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
            {
                this.SageNominalCode = Settings.Accounts.Xero.MaterialsPurchaseNominal;
            }
            else
            {
                this.SageNominalCode = Settings.Accounts.SageL50.MaterialsPurchaseNominal;
            }
        }

        public TPurchaseCreditItem CloneShallow()
        {
            // MemberwiseClone copies field values only, so the clone keeps the same ID and shares
            // the cached PurchaseCredit, Product, TaxCode and linked lists with the original.
            return (TPurchaseCreditItem)this.MemberwiseClone();
        }


        #region Get List Stuff


        public static List<TPurchaseCreditItem> GetList()
        {
            // Loads every row of the table with no parent attached; the {!dad} token is left for
            // Sql.Format to expand.
            string sql = Sql.Format(@"select * from {0} where 1=1 {!dad}",
                                DatabaseTableName);

            return GetList(null, sql);
        }

        public static List<TPurchaseCreditItem> GetList(int parentObjectID)
        {
            // Filters by credit ID but attaches no parent, so these items do not refresh credit
            // tax or run the parent privilege check.
            string sql = Sql.Format(@"select * from {0} where [PurchaseCreditID]={1} {!dad}",
                                DatabaseTableName, parentObjectID);

            return GetList(null, sql);
        }

        public static List<TPurchaseCreditItem> GetList(TBase parentObject)
        {
            // parentObject must be non-null because its ID is read here; each returned item gets
            // it as its ParentObject.
            string sql = Sql.Format(@"select * from {0} where [PurchaseCreditID]={1} {!dad}",
                                DatabaseTableName, parentObject.ID);


            return GetList(parentObject, sql);
        }

        public static List<TPurchaseCreditItem> GetList(TBase parentObject, string SQL)
        {
            TPurchaseCreditItem lPO = new TPurchaseCreditItem();
            List<TPurchaseCreditItem> lPOList = new List<TPurchaseCreditItem>();
            TSuperBase.DbContainer lGetListContainer = new TSuperBase.DbContainer();

            int NumRecordsToGet = -1;

            try
            {
                lGetListContainer = GetListStart(SQL);

                int lCount = 0;

                while (lGetListContainer.dataReader.Read())
                {
                    lCount++;

                    lPO = new TPurchaseCreditItem();
                    // ParentObject is assigned after LoadData, so nothing inside LoadData sees a
                    // parent.
                    lPO.LoadData(lGetListContainer.dataReader, false);
                    lPOList.Add(lPO);
                    lPO.ParentObject = parentObject;

                    if (NumRecordsToGet >= 0 && lCount >= NumRecordsToGet)
                        break;
                }

                // Sorts by Description using string.CompareTo, which is culture-sensitive, rather
                // than by ItemOrder.
                lPOList.Sort(delegate(TPurchaseCreditItem a, TPurchaseCreditItem b)
                {
                    return a.Description.CompareTo(b.Description);
                });

            }
            finally
            {
                // Sits in a finally block, so GetListEnd runs however reading or sorting ends.
                GetListEnd(lGetListContainer);
            }

            return lPOList;
        }


        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> returnObjects = new List<TSuperBase>();

            // Items come back without a parent and are upcast to TSuperBase for search results.
            List<TPurchaseCreditItem> itemList = GetList(null, SQL);

            foreach (TPurchaseCreditItem objectLoaded in itemList)
                returnObjects.Add(objectLoaded);

            return returnObjects;
        }
        #endregion

        #region Sql Update Stuff
        protected override eDeleteMethod DeleteMethod()
        {
            // Tells the base class to delete these rows by the Archive method.
            return TBase.eDeleteMethod.Archive;
        }


        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList cols = new ArrayList();
            int lVersionNumber = VersionNumber;
            // Nothing is written unless a property changed or the row is saved as a draft; when
            // either holds, every column is sent, not only the changed ones.
            if (SomethingChanged || isDraft)
            {
                cols.Add(new columnInfo("PurchaseCreditID", PurchaseCreditID));
                cols.Add(new columnInfo("ItemOrder", ItemOrder));
                cols.Add(new columnInfo("PartReference", PartReference));
                // Description goes to the Description_HTML column, and reading
                // Description_PlainText on the next line may build and cache the plain text before
                // it is written.
                cols.Add(new columnInfo("Description_HTML", Description));
                cols.Add(new columnInfo("Description_PlainText", this.Description_PlainText));
                cols.Add(new columnInfo("Description_Formatted", Description_Formatted));
                cols.Add(new columnInfo("Quantity", Quantity));
                cols.Add(new columnInfo("UnitOfPurchase", UnitOfPurchase));
                cols.Add(new columnInfo("PriceEach", PriceEach));
                cols.Add(new columnInfo("Discount", Discount));
                cols.Add(new columnInfo("ProductID", ProductID));
                // The Total column receives the freshly computed TotalNett, not _TotalStored.
                cols.Add(new columnInfo("Total", TotalNett));

                cols.Add(new columnInfo("TaxCodeID", TaxCodeID));
                cols.Add(new columnInfo("TaxRate", TaxRate));
                cols.Add(new columnInfo("TaxAmount", TaxAmount));
                cols.Add(new columnInfo("TaxAmountNotRounded", TaxAmountNotRounded));

                // Accounts Integration
                cols.Add(new columnInfo("SageNominalCode2", this.SageNominalCode));
                cols.Add(new columnInfo("AccountsDepartment", this.AccountsDepartment));
                // The Sage 200 codes are read from their fields directly; their getters return the
                // same values.
                cols.Add(new columnInfo("Sage200CostCentre", this._Sage200CostCentre));
                cols.Add(new columnInfo("Sage200Dept", this._Sage200Dept));
                cols.Add(new columnInfo("Sage50ProjectId", this.Sage50ProjectId));
                cols.Add(new columnInfo("Sage50ProjectRef", this.Sage50ProjectRef));
                cols.Add(new columnInfo("Sage50ProjectCostCode", this.Sage50ProjectCostCode));
                cols.Add(new columnInfo("Accepted", Accepted));

                


                // DoUpdate returns the row ID and updates the version number through the ref
                // argument, which is then copied back to VersionNumber.
                ID = DoUpdate(cols, ref lVersionNumber, isDraft);
                VersionNumber = lVersionNumber;
            }
        }

        #endregion

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Assigns the backing fields directly, so no setter, RecalcTax or change
                // notification runs, and the stored tax amounts are kept exactly as saved rather
                // than recomputed.
                this._PurchaseCreditID = AssignValue(_PurchaseCreditID, dr["PurchaseCreditID"]);

                this._ItemOrder = AssignValue(_ItemOrder, dr["ItemOrder"]);
                this._PartReference = AssignValue(_PartReference, dr["PartReference"]);
                this._Description = AssignValue(_Description, dr["Description_HTML"]);
                this._Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
                this._Quantity = AssignValue(_Quantity, dr["Quantity"]);
                this._UnitOfPurchase = AssignValue(_UnitOfPurchase, dr["UnitOfPurchase"]);
                // A pack size of 0 or below is normalised to 1 on load, matching the getter and
                // the setter.
                if (_UnitOfPurchase <= 0)
                {
                    _UnitOfPurchase = 1;
                }
                this._PriceEach = AssignValue(_PriceEach, dr["PriceEach"]);
                this._Discount = AssignValue(_Discount, dr["Discount"]);

                this._ProductID = AssignValue(_ProductID, dr["ProductID"]);


                this._TaxCodeID = AssignValue(_TaxCodeID, dr["TaxCodeID"]);
                this._TaxRate = AssignValue(_TaxRate, dr["TaxRate"]);
                this._TaxAmount = AssignValue(_TaxAmount, dr["TaxAmount"]);
                this._TaxAmountNotRounded = AssignValue(_TaxAmountNotRounded, dr["TaxAmountNotRounded"]);

                // The stored total goes only into _TotalStored; TotalNett is still computed from
                // quantity, price and discount.
                this._TotalStored = AssignValue(_TotalStored, dr["Total"]);

                // Accounts Integration
                this._SageNominalCode = AssignValue(_SageNominalCode, dr["SageNominalCode2"]);
                this._AccountsDepartment = AssignValue(_AccountsDepartment, dr["AccountsDepartment"]);
                this._Sage200CostCentre = AssignValue(_Sage200CostCentre, dr["Sage200CostCentre"]);
                this._Sage200Dept = AssignValue(_Sage200Dept, dr["Sage200Dept"]);
                this._Accepted = AssignValue(_Accepted, dr["Accepted"]);
                this._Sage50ProjectId = AssignValue(_Sage50ProjectId, dr["Sage50ProjectId"]);
                this._Sage50ProjectRef = AssignValue(_Sage50ProjectRef, dr["Sage50ProjectRef"]);
                this._Sage50ProjectCostCode = AssignValue(_Sage50ProjectCostCode, dr["Sage50ProjectCostCode"]);

            }
            catch (IndexOutOfRangeException e)
            {
                // A missing column surfaces as IndexOutOfRangeException from the reader; fields
                // assigned before that column keep their new values, later fields keep their old
                // ones, and the table name and message go to MissingColumnError.
                TBase.MissingColumnError(DatabaseTableName, e.Message);
            }
        }
    }
}
