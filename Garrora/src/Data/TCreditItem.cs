/*
 * Holds one line of a credit: its price, markup, quantity, tax and DRC figures, accounting codes,
 * grouping and ordering, and it reads and writes them against its own database table. When a
 * product allocation is linked, that allocation supplies the quantity, the product and the stock
 * allocations, and dispatch figures are derived from them. Setters go through propertyChangeChecks
 * and afterPropertyChanged, and the price, markup, quantity, group and rate setters call RecalcTax
 * so the stored tax and DRC amounts follow Total. The parent credit, item group, tax code, job
 * items and product allocation are loaded lazily and kept until their cache flag is cleared.
 * UpdateSpecific saves the product allocation before the item's own row so that the allocation's
 * ID can be written with it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Data.Common;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Data.SqlClient;
using Garrora;
using Garrora.Data;
using Garrora.Interfaces;
using System.Collections;
using Garrora.Stock;
using static Garrora.Stock.Items;
using Core.Exceptions;

namespace Garrora.Data
{
    /// <summary>
    /// Several members exist only to satisfy the implemented interfaces and carry no data of their
    /// own: ItemType, LocationID, StatusClassificationID and the zero or null IMaterialItem values
    /// near the end.
    /// </summary>
    public class TCreditItem : TBase, Garrora.Interfaces.ISortableItem, Garrora.Interfaces.IHasProduct, Garrora.Interfaces.IIsLinkable, Garrora.Interfaces.IHasTaxCode, Garrora.Interfaces.IHasTaxRate, Garrora.Interfaces.IMaterialItem, Garrora.Interfaces.IItem, Garrora.Interfaces.IAmAListType, Garrora.Interfaces.IHasLinks, Garrora.Interfaces.IHasNominalCode, Garrora.Interfaces.IHasAccountsDepartment, Garrora.Interfaces.IHasItemGroup, Garrora.Interfaces.IHasSage50Project
    {
        #region Declarations

        // Variables
        #region Variables

        private int _CreditID;
        private string _PartReference;
        private string _Description;
        private decimal _Quantity;
        /// <summary>
        /// Used only when there is no product allocation; otherwise the dispatched figure is summed
        /// from BatchSummary and this field is ignored on read.
        /// </summary>
        private decimal _QuantityDispatched;
        /// <summary>
        /// Zero or negative values are turned into 1 on load, on read and on write, so Total never
        /// divides by zero.
        /// </summary>
        private int _UnitOfSale;
        private decimal _Price;
        private decimal _ItemOrder;
        private decimal _Markup;
        private int _TaxCodeID;
        private decimal _TaxRate;
        private decimal _TaxAmount;
        /// <summary>
        /// The NotRounded fields hold the six-decimal results that RecalcTax computes; the matching
        /// two-decimal amounts are derived from them, and all four are saved as separate columns.
        /// </summary>
        private decimal _TaxAmountNotRounded;
        private bool _CostFromPOItem;
        private decimal _CostEach;
        private DateTime _ItemDate;
        private string _SageNominalCode;
        /// <summary>
        /// Kept in the range 0 to 999 by the AccountsDepartment setter.
        /// </summary>
        private int _AccountsDepartment;
        private string _Sage200CostCentre;
        private string _Sage200Dept;
        private int _Sage50ProjectId;
        private string _Sage50ProjectRef;
        private decimal _DRCRate;
        private decimal _DRCAmount;
        private decimal _DRCAmountNotRounded;
        private int _GroupID;

		// Cached objects
		private TItemGroup _ItemGroup;
		/// <summary>
		/// Each lazily loaded value below is paired with a flag carrying the cache-flag attribute.
		/// The getter loads the value once and sets the flag, even when the result is null, and
		/// setters that change the underlying key clear the flag again.
		/// </summary>
		[Garrora.GarroraCacheFlag]
		public bool ItemGroup_CACHED;

		private TTaxCode _TaxCode;
        [Garrora.GarroraCacheFlag]
        public bool TaxCode_CACHED = false;

        /// <summary>
        /// Derived by TBase.GetPlainText from the HTML and formatted descriptions and cached; the
        /// Description setter clears its flag so the text is derived again on the next read.
        /// </summary>
        private string _Description_PlainText;
        [Garrora.GarroraCacheFlag]
        private bool Description_PlainText_CACHED = false;

        private string _Description_Formatted;


        private TCredit _Credit;
        [Garrora.GarroraCacheFlag]
        public bool Credit_CACHED = false;

        private List<TJobItem> _JobItems;
        [Garrora.GarroraCacheFlag]
        private bool JobItems_CACHED = false;

        /// <summary>
        /// Stored key of the linked allocation; the ProductAllocation getter loads from it only
        /// when it is above zero, and the ProductAllocation setter keeps it in step with the
        /// assigned object.
        /// </summary>
        private int _ProductAllocationID;
        private TProductAllocation _ProductAllocation;
        [Garrora.GarroraCacheFlag]
        public bool ProductAllocation_CACHED = false;

        #endregion

        #endregion
        #region Constructors
        //
		// Constructors
		//
		public TCreditItem() : this(-1, eReadOptions.none) { }
        /// <summary>
        /// An ID above zero reads the row immediately, while the parameterless constructor passes
        /// -1 so a new, unsaved item is built without touching the database. StockAllocationDetails
        /// is created before any read, so it is never null after construction.
        /// </summary>
        public TCreditItem(int ItemID, Garrora.Data.TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            StockAllocationDetails = new StockLocationDetails();
            _databaseTableName = DatabaseTableName;
            if (ItemID > 0) { ReadDatabase(); }
        }
        #endregion

        #region Constants
        /// <summary>
        /// Both names come from the shared object metadata keyed by this type and are resolved once
        /// when the type is first used; the constructor copies the table name into
        /// _databaseTableName for the base class.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCreditItem)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TCreditItem)].FriendlyName;
        
        #region Overriden protected properties
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }

        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }

        #endregion
        #endregion

		// Properties (readonly)
		#region Properties interface

		public bool PerformAllocationDeallocationOnSave { get; set; } = false;
        public BatchInfoContainer PreferredBatchInfo { get; set; } = null;

        /// <summary>
        /// Always zero for credit items; no cost is summed here even though CostEach is stored.
        /// </summary>
        public decimal CostTotal
        {
            get
            {
                return decimal.Zero;
            }
        }
        #endregion

        #region Properties - Grouping

        public string GroupedItemType
        {
            get
            {
                return "Credit Item";
            }
        }

        public decimal GroupOrder
        {
            get
            {
                // A missing group gives an order of 0, so ungrouped items sort ahead of any group
                // with a positive order.
                if (ItemGroup == null)
                    return 0;
                else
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
				// Clearing ItemGroup_CACHED makes the next ItemGroup read look the group up again,
				// and RecalcTax runs because Total multiplies by the group's quantity when the
				// parent holds that group.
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
				// The group is resolved in one of two ways: from the parent's in-memory ItemGroups
				// when the parent has grouped items, otherwise by loading it from the database by
				// GroupID. Either way the result, including null, is cached until GroupID changes.
				if (!ItemGroup_CACHED)
				{
					// If we're part of a Order/Draft etc. then we must expect to find the parent within a List<T> of T...
					if (ParentObject != null && ParentObject is IHasGroupedItems)
					{
						// Find returns null when the parent has no group with this ID; no database
						// lookup is attempted in that case.
						TItemGroup tmp = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate(TItemGroup o) { return o.ID == GroupID; });
						_ItemGroup = tmp;
					}
					else
					{
						// ...otherwise this item has been created manually (probably no parent) so we should be able to just pop out and query a linked item group using the GroupID...
						_ItemGroup = null;
						// A GroupID of 0 or below leaves the group null, and
						// RecordNotFoundException is swallowed so a missing group is cached as
						// null rather than failing every read.
						try
						{
							if (GroupID > 0)
								_ItemGroup = new TItemGroup(GroupID, eReadOptions.Archived);
						}
						catch (RecordNotFoundException) { }
					}
					ItemGroup_CACHED = true;
				}

				return _ItemGroup;
			}
		}

		public decimal? ItemGroupQty
		{
			get
			{
				// Null rather than zero when there is no group, so lists can tell "no group" apart
				// from a group quantity of 0.
				return ItemGroup == null ? (decimal?)null : ItemGroup.Qty; 
			}
		}
		#endregion

		#region Properties which call TCredit - Sage 50 Project Code Manager
		
		public int Sage50ProjectId
		{
			get
			{
				return _Sage50ProjectId;
			}
			set
			{
				// Project fields are stored as given with no lookup or validation; only the change
				// checks and notification apply.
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

		#endregion
		#region Properties which call TCredit - Sage 200 Cost Centre
		/// <summary>
		/// The attribute ties the property to its database column name for the base class's field
		/// handling.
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
				if (propertyChangeChecks(this, _Sage200CostCentre, value))
				{
					_Sage200CostCentre = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		#endregion
		#region Properties which call TCredit - Sage 200 Dept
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

		#endregion
		#region Properties which call TCredit - Credit Company Name

		/// <summary>
		/// Returns the display name of the header TCredit.Company 
		/// </summary>
		[GarroraReportOptions(true, true, "Customer")]
        public string CreditCompanyName
        {
            get
            {
                // Empty string when the credit cannot be resolved or has no company, so reports
                // never receive null.
                return CreditCompany == null ? "" : CreditCompany.DisplayName;
            }
        }

        public TCompany CreditCompany
        {
            get
            {
                TCompany o = null;
                // Reading Credit may load the credit from the database the first time, so this
                // otherwise simple property can cost a query.
                if (Credit != null)
                    o = Credit.Company;
                return o;
            }
        }

        /// <summary>
        /// For display in reports
        /// </summary>
		[GarroraReportOptions(true, true, "Credit No")]
        public string CreditNumber
        {
            get
            {
                string res = "";
                if (Credit != null)
                    res = Credit.FullCreditNumber;
                return res;
            }
        }

        /// <summary>
        /// For display in reports
        /// </summary>
		[GarroraReportOptions(true, true, "Credit Date")]
        public DateTime? CreditDate
        {
            get
            {
                if (Credit != null)
                    return Credit.CreditDate;
                else
                    return null;
            }
        }

        /// <summary>
        /// For display in reports
        /// </summary>
		[GarroraReportOptions(true, false, "Account Manager")]
        public string CustomerAccountManager
        {
            get
            {
                // Each link in the chain is checked in turn; any missing credit, company or
                // account manager yields an empty string.
                return Credit == null || Credit.Company == null || Credit.Company.AccountManager == null ? "" : Credit.Company.AccountManager.DisplayName;
            }
        }

        /// <summary>
        /// For display in reports
        /// </summary>
		[GarroraReportOptions(true, false, "Customer Account Code")]
        public string CustomerAccountCode
        {
            get
            {
                // Empty when the credit or its company is missing; otherwise the company's stored
                // customer account code is returned unchanged.
                return Credit == null || Credit.Company == null ? "" : Credit.Company.CustomerAccountCode;
            }
        }
		#endregion
		#region Properties which call TCredit - Accounts Department
		[GarroraReportOptions(true, false, "Accounts Department")]
		public int AccountsDepartment
		{
			get
			{
				return _AccountsDepartment;
			}
			set
			{
				// The range check runs after propertyChangeChecks has seen the raw value. For
				// example -5 is stored as 0 and 1500 as 999.
				if (propertyChangeChecks(this, _AccountsDepartment, value))
				{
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

		#endregion
		#region Properties which call TCredit - TaxCode

		[GarroraReportOptions(true, false, "Tax Code")]
        public int? TaxCodeCode
        {
            get
            {
                // Null when the item has no tax code, otherwise the code value of the loaded tax
                // code.
                return TaxCode == null ? null : (int?)TaxCode.Code;
            }
        }

        public TTaxCode TaxCode
        {
            get
            {
                // Loads the tax code by TaxCodeID only when the ID is above zero, using the
                // archived read option; a missing record is swallowed so null is cached until
                // TaxCodeID changes.
                if (!TaxCode_CACHED)
                {
                    _TaxCode = null;
                    try
                    {
                        if (TaxCodeID > 0)
                            _TaxCode = new TTaxCode(TaxCodeID, eReadOptions.Archived);
                    }
                    catch (RecordNotFoundException) { }
                    TaxCode_CACHED = true;
                }
                return _TaxCode;
            }
        }

		#endregion
		#region Properties which call TCredit - Sage Nominal Codes
		/// <summary>
		/// The property is mapped to a column whose name differs from the property's;
		/// UpdateSpecific and LoadDataSpecific use that same column name.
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
                if (propertyChangeChecks(this, _SageNominalCode, value))
                {
                    _SageNominalCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

		#endregion
		#region Properties

        public int CreditID
        {
            get
            {
                return _CreditID;
            }
            set
            {
                if (propertyChangeChecks(this, _CreditID, value))
                {
                    _CreditID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("PartReference")]
        [GarroraReportOptions(true, true, "Part Ref")]
        public string PartRef
        {
            get
            {
                return _PartReference;
            }
            set
            {
                if (propertyChangeChecks(this, _PartReference, value))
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
                // A null description reads as an empty string, which also keeps the Description
                // sort in the list methods from failing on null.
                if (_Description == null)
                    return "";
                else
                    return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value))
                {
                    _Description = value;
                    // Only the plain-text cache is cleared; the formatted description is left as
                    // it was.
                    Description_PlainText_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Description (Plain Text)")]
        public string Description_PlainText
        {
            get
            {
                // The HTML and formatted descriptions are passed with the cached field and its
                // flag by reference, so GetPlainText can fill the cache on first use and return it
                // afterwards.
                return TBase.GetPlainText(Description, Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED);
            }
            set
            {
                // Setting plain text writes the same string into the HTML, formatted and
                // plain-text fields and marks the cache valid, so later reads return exactly this
                // text without deriving it again.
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

        public string Description_Formatted
        {
            get
            {
                return _Description_Formatted;
            }
            set
            {
                if (propertyChangeChecks(this, _Description_Formatted, value))
                {
                    _Description_Formatted = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool CostFromPOItems
        {
            get
            {
                return _CostFromPOItem;
            }
            set
            {
                if (propertyChangeChecks(this, _CostFromPOItem, value))
                {
                    _CostFromPOItem = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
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

        /// <summary>
        /// Display the CostEach formatted for viewing values as TXT in reports.
        /// </summary>
        [GarroraReportOptions(true, false, "Cost Each")]
        public string CostEachFormatted
        {
            get
            {
                // Formatting needs the credit's currency display format; without a credit or
                // currency an empty string is returned rather than an unformatted number.
                if (Credit != null && Credit.Currency != null)
                    return CostEach.ToString(Credit.Currency.DisplayFormat);
                else
                    return "";
            }
        }

        /// <summary>
        /// For display in reports
        /// </summary>
		[GarroraReportOptions(true, false, "Prefixed Credit No")]
        public string FullCreditNumber
        {
            get
            {
                // Unlike CreditNumber, which returns an empty string, this returns a visible
                // placeholder when the credit cannot be found.
                if (Credit == null)
                    return "<not found>";
                return Credit.FullCreditNumber;
            }
        }

        public TCredit Credit
        {
            get
            {
                // The parent credit is used directly when this item belongs to one; otherwise it
                // is loaded by CreditID with a read option that takes whichever version exists. An
                // ID of 0 or below gives null, and the result is cached either way.
                if (!Credit_CACHED)
                {
                    if (ParentObject != null && ParentObject is TCredit)
                    {
                        _Credit = (TCredit)ParentObject;
                    }
                    else if (CreditID > 0)
                    {
                        // We want a precise object not the root object                        
                        _Credit = new TCredit(CreditID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    else
                    {
                        _Credit = null;
                    }

                    Credit_CACHED = true;
                }
                return _Credit;
            }
        }


        public List<TStockAllocation> Returns
        {
            get
            {
                // Filters the allocation's stock allocations down to those flagged as returns;
                // null rather than an empty list when there is no product allocation.
                if (ProductAllocation == null)
                    return null;
                else
                    return ProductAllocation.StockAllocations.FindAll(delegate(TStockAllocation o) { return o.Return == true; });
            }
        }


        #region Job Items

        public List<TJobItem> JobItems
        {
            get
            {
                // Built once from every linked object of the job-item type in any link direction
                // and then cached; later links are not picked up until JobItems_CACHED is cleared.
                if (!JobItems_CACHED)
                {
                    _JobItems = new List<TJobItem>();
                    foreach (TBase o in TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, this))
                    {
                        if (o is TJobItem)
                        {
                            // The same job item can be reached by more than one link, so entries
                            // are de-duplicated by ID before being added.
                            if (_JobItems.Find(delegate(TJobItem i) { return i.ID == ((TJobItem)o).ID; }) == null)
                            { _JobItems.Add((TJobItem)o); }
                        }
                    }
                    JobItems_CACHED = true;
                }
                return _JobItems;
            }
        }
        
        #endregion

        public int TaxCodeID
        {
            get
            {
                return _TaxCodeID;
            }
            set
            {
                if (propertyChangeChecks(this, _TaxCodeID, value))
                {
                    // Captured before the field is overwritten, because the default-rate lookup
                    // below should run only for a real change of code.
                    bool tcChanged = (_TaxCodeID != value);

                    _TaxCodeID = value;
                    TaxCode_CACHED = false;

                    // When we pick a new tax code, check out the default tax rate and update the TaxRate property
                    if (tcChanged)
                    {
                        // Selecting a code copies its default tax rate into TaxRate, whose setter
                        // runs RecalcTax. A code that cannot be found leaves both rates as they
                        // were.
                        try
                        {
                            TTaxCode tc = new TTaxCode(value, TBase.eReadOptions.Any_USE_WITH_CARE);
                            TaxRate = tc.TaxRate;
                            // A code not flagged for DRC sets the DRC rate to zero, which also
                            // zeroes the DRC amounts through RecalcTax.
                            DRCRate = tc.DRC ? tc.DRCRate : 0m;
                        }
                        catch (RecordNotFoundException) { }
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

		[GarroraReportOptions(true, false, "Markup", GarroraReportOptions.eDisplayFormat.Percent)]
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

					// Markup feeds Total, so the tax and DRC amounts are recalculated before the
					// change is announced.
					RecalcTax();

					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
            }
        }
		
		[GarroraReportOptions(true, false, "Tax Rate", GarroraReportOptions.eDisplayFormat.Percent)]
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
					RecalcTax();
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
            }
        }

        public string DRCRatePrint 
        {
            get
            {
                // The rate is printed as stored with a percent sign appended, so a rate of 5
                // prints as "5%".
                return this.DRCRate.ToString() + "%";
            }          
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
                if (propertyChangeChecks(this, _TaxAmount, value))
                {                    
					// No recalculation happens here; RecalcTax assigns this property itself, and a
					// value set directly is replaced the next time a price, quantity or rate
					// changes.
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
                // Null when the DRC amount is zero or below, so list columns stay blank for items
                // that carry no DRC.
                return DRCAmount > 0 ? DRCAmount : (decimal?)null;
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
                // With an allocation, the dispatched quantity is the sum of DispatchedQty over the
                // batch summary. An allocation with no stock allocations therefore reports 0 even
                // if the legacy field holds a value.
                if (ProductAllocation == null)
                    // Legacy path for chemical inventory
                    return _QuantityDispatched;
                else
                {
                    decimal sum = 0;
                    foreach (BatchDispatchedQty bdq in BatchSummary)
                    {
                        sum = sum + (bdq.DispatchedQty);
                    }
                    return sum;
                }
			}
			
			set
            {
                if (ProductAllocation == null)
                {
                    // Legacy path for chemical inventory
                    if (propertyChangeChecks(this, _QuantityDispatched, value))
                    {
                        _QuantityDispatched = value;
                        afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    }
                }
                else
                {
                    // The setter works on the difference from the current total. Example: batches
                    // with Qty 5 and 3 and dispatched 2 and 0 (total 2), set to 6: delta 4, the
                    // first batch takes its remaining room of 3 and the second takes 1.
                    decimal originalValue = DispatchedStockQty;
                    decimal delta = value - originalValue;
                    decimal stepAsLoop = 0;

					// BatchSummary builds a new list on every read, so each index reads fresh
					// entries and each change reaches the stock allocations through the
					// DispatchedQtyChanged handler attached to the entry.
					if (delta > 0)
					{
						for (int i = 0; i < BatchSummary.Count; i++)
						{
							BatchDispatchedQty bdq = BatchSummary[i];
							
							if (bdq.DispatchedQty < bdq.Qty)
							{
								decimal deltaToApply;
								// A batch takes the smaller of its remaining room and the delta
								// still to place; any delta beyond the total room of all batches
								// is not applied anywhere.
								if (bdq.Qty - bdq.DispatchedQty < delta - stepAsLoop)
								{
									deltaToApply = bdq.Qty - bdq.DispatchedQty;
								}
								else
								{
									deltaToApply = delta - stepAsLoop;
								}

								bdq.DispatchedQty += deltaToApply;
								stepAsLoop += deltaToApply;
							}
							// Stops as soon as the whole delta has been placed, so later batches
							// are left untouched.
							if (delta - stepAsLoop <= 0) break;
						}
					}
					else
					{
						// A decrease, or a zero delta, is turned positive and taken from the last
						// batch backwards. Example: dispatched 5 and 1 set to a total of 1: delta
						// 5, the second batch gives up 1 and the first gives up 4, ending at 1 and
						// 0.
						delta = -delta;

						// Iterate in reverse to knock out the allocations in the order of the system, not the customer
						for (int i = BatchSummary.Count - 1; i >= 0; i--)
						{
							BatchDispatchedQty bdq = BatchSummary[i];

							// Batches already at zero are skipped; a zero delta subtracts nothing
							// and stops at the first batch that has a dispatched quantity.
							if (bdq.DispatchedQty > 0)
							{
								decimal deltaToApply;
								if (bdq.DispatchedQty < delta - stepAsLoop)
								{
									deltaToApply = bdq.DispatchedQty;
								}
								else
								{
									deltaToApply = delta - stepAsLoop;
								}
								bdq.DispatchedQty -= deltaToApply;
								stepAsLoop += deltaToApply;
							}
							if (delta - stepAsLoop <= 0) break;
						}
					}
				}
			}
        }

        public int UnitOfSale 
		{
            get
            {
                // Zero or negative values read as 1 so Total's division is always defined.
                if (_UnitOfSale <= 0)
                    return 1;
                else
                    return _UnitOfSale;
            }
            set
            {
                // The value is corrected before propertyChangeChecks sees it, so setting 0 on an
                // item already at 1 counts as no change.
                if (value <= 0)
                    value = 1;
                if (propertyChangeChecks(this, _UnitOfSale, value))
                {
                    _UnitOfSale = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool ControlsStock 
		{
            get
            {
                // False when there is no product allocation; otherwise the allocation decides
                // whether this line controls stock.
                if (ProductAllocation == null)
                    return false;
                else
                    return ProductAllocation.ControlsStock;
            }
        }

        /// <summary>
        /// Returns a list of all related objects.
        /// </summary>
        public List<TBase> Links
        {
            get
            {
                // Fetched from the linker on every read with no caching, unlike JobItems.
                return TLinker.GetListOfLinkedObjects(this, TLinker.eLinkReason.ANY);
            }
        }

        /// <summary>
        /// Quantity of non-serialised or serialised product
        /// </summary>
		[GarroraReportOptions(true, true, "Qty", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal Quantity
        {
            get
            {
                // With a product allocation the quantity lives on the allocation, and the item's
                // own _Quantity is ignored on read.
                if (ProductAllocation == null)
                    return _Quantity;
                else
                    return ProductAllocation.Quantity;
            }
            set
            {
                if (ProductAllocation == null)
                {
                    if (propertyChangeChecks(this, _Quantity, value))
                    {
                        _Quantity = value;
                        RecalcTax();
                        afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    }
                }
                else
                {
					// The allocation takes the quantity and RecalcTax runs, but this item sends no
					// change notification of its own on this path.
					ProductAllocation.Quantity = value;
					RecalcTax();
				}
            }
        }

        /// <summary>
        /// Recalculates the tax and DRC amounts from the current total and rates.
        /// </summary>
        public void RecalcTax()
        {
			// Tax and DRC come from the same Total. Example: Total 16.50 at 20% tax gives
			// 3.300000, saved as 3.30; at a 10% DRC rate it gives 1.650000, saved as 1.65.
			_TaxAmountNotRounded = Utilities.Rounding.Round(((Total * TaxRate) / 100), 6);
			_DRCAmountNotRounded = Utilities.Rounding.Round(((Total * DRCRate) / 100), 6);

			// The rounded amounts go through their property setters so change checks and
			// notification run, while the six-decimal fields are written directly.
			TaxAmount = Utilities.Rounding.Round(_TaxAmountNotRounded, 2);
			DRCAmount = Utilities.Rounding.Round(_DRCAmountNotRounded, 2);
        }
		
		public decimal TotalGross
        {
            get
            {
                // Adds only the rounded tax amount; the DRC amount is not part of the gross total.
                return Total + TaxAmount;
            }    
        }

		public decimal TotalInNativeCurrency
		{
			get
			{
				// Converts only when the immediate parent object is a credit, using that credit's
				// currency and rate against the default currency. Any other case returns 0;
				// TotalNativeCurrency instead resolves Credit and falls back to Total.
				return ParentObject is TCredit
					? Utils.ConvertBetweenExchangeRates(Total, ((TCredit)ParentObject).CurrencyID, ((TCredit)ParentObject).ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate)
					: 0;
			}
		}

        /// <summary>
		/// The following things affect the total: Qty, Price, Markup and the item group quantity
		/// Total: (Quantity / UnitOfSale * Price) + Markup %
		/// </summary>
		[GarroraReportOptions(true, true, "Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports)]
		public decimal Total
        {
            get
            {
				// Example: Quantity 10, UnitOfSale 2, price 3 gives 15; a markup of 10 adds 1.50,
				// so the line total is 16.50 after rounding to two places.
				decimal total = (Quantity / UnitOfSale) * _Price;
				decimal co = (total / 100) * _Markup;
				total = Utilities.Rounding.Round(total + co, 2);

				TItemGroup itemGroup = null;
				// The group is taken only from the parent's in-memory groups, never loaded by
				// GroupID, so an item without a grouping parent is not multiplied by any group
				// quantity.
				if(ParentObject != null && ParentObject is IHasGroupedItems)
				{
					itemGroup = ((IHasGroupedItems)ParentObject).ItemGroups.Find(delegate (TItemGroup o) { return o.ID == GroupID; });
				}

				if (itemGroup != null)
				{
					// Continuing the example, a group quantity of 2 gives 33.00; this result goes
					// through the one-argument rounding overload.
					return Utilities.Rounding.Round(total * itemGroup.Qty);
				}

				return total;
            }
        }

        /// <summary>
        /// Display the Total formatted for viewing values as TXT in reports.
        /// </summary>
		[GarroraReportOptions(true, false, "Total")]
		public string TotalFormatted
        {
            get
            {
                if (Credit != null && Credit.Currency != null)
				{
					return Total.ToString(Credit.Currency.DisplayFormat);
				}
				else
				{
					return "";
				}
            }
        }
		
		[GarroraReportOptions(true, true, "Total (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal TotalNativeCurrency
        {
            get
            {
				// Without a resolvable credit or currency the unconverted Total is returned,
				// whereas TotalInNativeCurrency returns 0 in its fallback case.
				if (Credit != null && Credit.Currency != null)
				{
					return Utils.ConvertBetweenExchangeRates(Total, Credit.CurrencyID, Credit.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
				}
				else
				{
					return Total;
				}
            }
        }

        /// <summary>
        /// Price (Each) + markup
        /// </summary>
        public decimal SellEachPrice 
		{
            get
            {
                // Example: price 3 with a 10% markup gives 3.30. Unlike Total, no rounding is
                // applied here.
                return this.Price + ((this.Price * this.Markup) / 100);
            }
        }

		[GarroraReportOptions(true, true, "Price Each")]
		public string SellEachPriceFormatted 
        {
            get
            {
                if (Credit != null && Credit.Currency != null)
                    return this.SellEachPrice.ToString(Credit.Currency.DisplayFormat);
                else
                    return "";
            }
        }

        /// <summary>
        /// Display the Price formatted for viewing values as TXT in reports.
        /// </summary>
		[GarroraReportOptions(true, false, "Price Each (before markup)")]
		public string PriceFormatted
        {
            get
            {
                if (Credit != null && Credit.Currency != null)
                    return Price.ToString(Credit.Currency.DisplayFormat);
                else
                    return "";
            }
        }

        /// <summary>
        /// Price
        /// </summary>
		public decimal Price 
		{
            get
            {
                return _Price;
            }
            set
            {
                if (propertyChangeChecks(this, _Price, value))
                {
                    _Price = value;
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
                if (propertyChangeChecks(this, _ItemOrder, value))
                {
                    _ItemOrder = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Sets the item order without change tracking.
        /// </summary>
        /// <param name="value"></param>
        public void SetItemOrder(decimal value)
        {
            // Writes the field directly with no change checks or notification, so the new order is
            // not counted as a change by itself.
            _ItemOrder = value;
        }

		[GarroraReportOptions(true, false, "Group")]
		public string ItemGroupName
		{
			get
			{
				if (ItemGroup == null)
					return "";
				else
					return ItemGroup.Description;
			}
		}

		public decimal ItemGroupOrder
		{
			get
			{
				if (ItemGroup == null)
					return 0;
				else
					return ItemGroup.Order;
			}
		}

		public decimal GroupAndItemOrder
		{
			get
			{
				// Combines group and item order into one sort key: group order 3 and item order 12
				// give 30012, so items sort by group first and then by position within it.
				return ItemGroupOrder * 10000 + ItemOrder;
			}
		}
		#endregion

		#region Properties - PA

		public List<BatchDispatchedQty> BatchSummary
        {
            get
            {
                // Recalculate StockUsage for BatchControlled products
                List<BatchDispatchedQty> tt = new List<BatchDispatchedQty>();
                // Stock allocations are merged per batch location link, summing Quantity and
                // NewDispatchedQuantity. Example: two allocations on one link with quantities 4
                // and 2 and dispatched 1 and 0 give one entry with Qty 6 and dispatched 1. No
                // stock allocations give an empty list.
                if (StockAllocations != null)
                {
                    foreach (TStockAllocation sa in StockAllocations)
                    {
                        BatchDispatchedQty btRef = tt.Find(delegate (BatchDispatchedQty o) { return o.BatchLocationLink.ID == sa.BatchLocationLink.ID; });
                        if (btRef == null)
                        {
                            btRef = new BatchDispatchedQty(sa.BatchLocationLink, sa.NewDispatchedQuantity, sa.Quantity);
                            tt.Add(btRef);
                        }
                        else
                        {
                            btRef.Qty = btRef.Qty + sa.Quantity;
                            btRef.DispatchedQty = btRef.DispatchedQty + sa.NewDispatchedQuantity;
                        }
                    }
                }
                // Entries whose merged quantity is zero are dropped, so the dispatch loops only
                // walk batches that can hold stock.
                tt.RemoveAll(delegate (BatchDispatchedQty o) { return o.Qty == 0; });
                // Use this to intercept changes to batch usage 
				foreach (BatchDispatchedQty bdq in tt)
				{
					// Attaches DispatchedQtyChanged as the change handler on every entry and sets
					// EnforceLimits; the entries are rebuilt on each read, so the handler is the
					// path by which a change reaches the stock allocations.
					bdq.OnDispatchedQtyChanged = new BatchDispatchedQty.BatchDispatchedQtyChangedDelegate(DispatchedQtyChanged);
					bdq.EnforceLimits = true;
				}

                return tt;
            }
        }

        private void DispatchedQtyChanged(BatchDispatchedQty sender, decimal oldValue)
        {
			// The change is split into a direction and a positive delta, which is then spread over
			// the stock allocations that share the sender's batch location link.
			bool increasingAlloc = sender.DispatchedQty > oldValue;
			decimal delta = sender.DispatchedQty - oldValue;
			if (!increasingAlloc)
			{
				delta = delta * -1;
			}

			decimal stepAsLoop = 0;

			foreach (TStockAllocation allocStep in StockAllocations)
			{
				// Allocations on other batch links are skipped, so only the batch whose summary
				// entry changed is affected.
				if (allocStep.BatchLocationLinkID == sender.BatchLocationLink.ID)
				{
					if (increasingAlloc)
					{
						// Step forward to the full consumption of each alloc, giving it all of delta if it fits
						if (allocStep.NewDispatchedQuantity < allocStep.Quantity)
						{
							// Each allocation is filled up to its Quantity in list order. Example:
							// allocations of 4 and 4 dispatched 4 and 1, raised by 2: the first is
							// full and skipped, the second goes to 3.
							decimal deltaToApply = allocStep.Quantity - allocStep.NewDispatchedQuantity;
							if (delta - stepAsLoop < deltaToApply)
							{
								allocStep.NewDispatchedQuantity += delta - stepAsLoop;
								stepAsLoop += (delta - stepAsLoop);
							}
							else
							{
								allocStep.NewDispatchedQuantity += deltaToApply;
								stepAsLoop += deltaToApply;
							}
						}
						if (delta - stepAsLoop <= 0) break;
					}
					else // Reverse deallocation
					{
						// Step forward the full length of the allocations, striping away delta. Do not use descending, it opposes the deallocation plan as the customer sees it!
						if (allocStep.NewDispatchedQuantity > 0)
						{
							// Decreases also walk the list forwards, emptying earlier allocations
							// first. Example: dispatched 4 and 3 lowered by 5: the first drops to
							// 0 and the second to 2.
							if (allocStep.NewDispatchedQuantity > delta - stepAsLoop)
							{
								allocStep.NewDispatchedQuantity -= (delta - stepAsLoop);
								stepAsLoop += (delta - stepAsLoop);
							}
							else
							{
								stepAsLoop += allocStep.NewDispatchedQuantity;
								allocStep.NewDispatchedQuantity = 0;
							}
						}
						if (delta - stepAsLoop <= 0) break;
					}
				}
			}
		}

        #endregion

        #region Stock Parameters

        public List<TStockAllocation> StockAllocations
        {
            get
            {
                // Null rather than an empty list when there is no product allocation; BatchSummary
                // checks for that null.
                if (ProductAllocation == null)
                    return null;
                else
                    return ProductAllocation.StockAllocations;
            }
        }

		/// <summary>
		/// Created by the constructor so it is never null on a constructed item; it is not saved by
		/// UpdateSpecific.
		/// </summary>
		public StockLocationDetails StockAllocationDetails { get; set; }

        public int ProductAllocationID
        {
            get
            {
                return _ProductAllocationID;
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
                // Zero without a product allocation, otherwise the allocation's own allocated
                // quantity.
                if (ProductAllocation == null)
                    return 0;
                else
                    return ProductAllocation.AllocatedQuantity;
            }
        }

        public TProductAllocation ProductAllocation
        {
            get
            {
                // Loads the allocation only when the stored ID is above zero, using a read option
                // that excludes drafts, and makes this item its parent. A missing record is cached
                // as null.
                if (!ProductAllocation_CACHED)
                {
                    try
                    {
                        if (_ProductAllocationID > 0)
                        {
                            _ProductAllocation = new TProductAllocation(_ProductAllocationID, eReadOptions.AnyButDraft);
                            // Setting the parent lets the allocation reach back to this item, for
                            // example for Root lookups and privilege checks through ParentObject.
                            _ProductAllocation.ParentObject = this;
                        }
                        else
                            _ProductAllocation = null;
                    }
                    catch (RecordNotFoundException)
                    {
                        _ProductAllocation = null;
                    }
                    ProductAllocation_CACHED = true;
                }
                return _ProductAllocation;
            }
            set
            {
                // Keeps _ProductAllocationID in step with the assigned object, using 0 for null,
                // and marks the cache valid so the getter does not reload over it. No change
                // notification is sent.
                _ProductAllocation = value;
                if (value == null)
                    _ProductAllocationID = 0;
                else
                    _ProductAllocationID = value.ID;
                ProductAllocation_CACHED = true;
            }
        }
		#endregion

		#region Product

		/// <summary>
		/// for reports
		/// </summary>
		[GarroraReportOptions(true, false, "Package Description")]
		public string ProductPackageDescription
		{
			get
			{
				// Empty string when the item has no product; the product is reached through the
				// product allocation.
				if (Product != null)
					return Product.PackageDescription;
				else
					return "";
			}
		}

		/// <summary>
		/// for reports
		/// </summary>
		[GarroraReportOptions(true, false, "Product Weight")]
		public decimal ProductWeight
		{
			get
			{
				// Zero when the item has no product, so weight totals in reports treat such lines
				// as weightless.
				if (Product != null)
					return Product.WeightValue;
				else
					return 0;
			}
		}

		public TProduct Product
        {
            get
            {
                // The product is reached only through the product allocation; items without one
                // have no product.
                if (ProductAllocation == null)
                    return null;
                else
                    return ProductAllocation.Product;
            }
        }

		/// <summary>
		/// for in sage sync process
		/// </summary>
		public string ProductCodeAndType
		{
			get
			{
				// Empty string when the item has no product, otherwise the product's combined
				// code-and-type text.
				if (Product == null)
					return "";
				else
					return Product.ProductCodeAndType;
			}
		}

        public int? ProductID
        {
            get
            {
                // Null without a product allocation; otherwise the ID of the allocation's product.
                if (ProductAllocation == null)
                    return null;
                else
                    return ProductAllocation.Product.ID;
            }
            set
            {
                // A null value or a missing allocation is ignored; the product is changed on the
                // allocation, not on this item.
                if (ProductAllocation != null && value != null)
                    ProductAllocation.ProductID = (int)value;
            }
        }
        #endregion

		#region Interface IMaterialItem
		public decimal DiscountAmount 
		{
			get
			{
				return 0;
			}
		}


		public eItemType ItemType 
		{
			get
			{
                // Always reports a material item, and values written to it are discarded.
                return eItemType.Material;
            }
            set
            {
                // Ignore since column no longer supported but we need to implement the set property
            }
		}

        public int LocationID
        {
            get
            {
                // Always -1, and assigned locations are discarded.
                return -1;
            }
            set
            {
                // Ignore location from credits
            }
        }

        public decimal MarkupAmount 
		{
			get
			{
				return 0;
			}
		}

		public string POItemTotalFormatted
		{
			get
			{
				return null;
			}
		}

		public TProductLocation PreferredLocation 
		{
			get
			{
				return null;
			}
		}

		public int StatusClassificationID 
		{
			get
			{
				return -1;
			}
            set
			{
			}
		}

		public TClassification StatusClassification
		{
			get
			{
				return null;
            }
		}
		#endregion

		#region Base Methods
		public override TBase Root
        {
            get
            {
                // Looks up the nearest ancestor that is a credit, so privilege and ownership
                // checks work from the credit rather than from this line.
                return FindRoot(typeof(TCredit));
            }
        }

        #region Add
        public override void Add()
        {
            Add(true);
        }

        public override void Add(bool CreateDraft)
        {
            // After the base add, the quantity is set directly to 1 and the accounting fields are
            // filled through their setters, so change checks and notification run. The first
            // provider branch requires accounts integration to be enabled and also sets the cost
            // centre and department; the second sets only the nominal code; any other case uses
            // the remaining settings group's nominal code.
            base.Add(CreateDraft);
            _Quantity = 1;
            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
            {
                SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
                Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
                Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
            }
            else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
            {
                SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
            }
            else
            {
                SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
            }

            // Going through the TaxCodeID setter also copies that code's default tax and DRC rates
            // and recalculates the amounts.
            TaxCodeID = Garrora.Data.TTaxCode.GetIDFromCode(Settings.Tax.GeneralTaxCode);
            CostFromPOItems = Settings.Purchasing.UsePOCost;
        }
        #endregion

        #region Checks Privileges

        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            //********************************************************************
            // IMPORTANT: KEEP THIS IN PLACE WHEN MODIFYING THE CLASS
            //********************************************************************
            try
            {
                // Privileges are needed only when the item belongs to a parent that is not a
                // draft; a missing parent or a draft parent allows the change.
                if (ParentObject != null && ParentObject.IsDraft == false)
                {
                    // if it's formal, then it's our responsibility to ensure we've got the correct privileges
                    if (!ParentObject.HasPrivs(TConst.ePriv.CanEditCredits))
                    {
                        throw new Core.Exceptions.NoRights("Cannot edit Credit, you do not have the correct privileges");
                    }
                }
                return true;
            }
            catch (Core.Exceptions.NoRights ex)
            {
                // A refused change is handed to the parent's privilege error handling and reported
                // as false instead of throwing to the caller.
                ParentObject.HandlePrivilgeError(ex);
                return false;
            }
        }
        #endregion

        #region Delete / Undelete

        /// <summary>
        /// Will delete the object immediately from the database, note this does not archive the item.
        /// </summary>
        public override void Delete()
        {
            // Unlike the property-change check, deletion always requires the credit editing
            // privilege, whether or not the parent is a draft.
            if (!HasPrivs(TConst.ePriv.CanEditCredits))
                throw new Core.Exceptions.NoRights("Cannot edit Credit, you do not have the correct privileges");
            base.Delete();
        }
        #endregion

        #region OnSomethingActionDelegate
        public TCreditItem CloneShallow()
        {
            // MemberwiseClone shares every reference with the original, so the product allocation
            // is replaced by its own shallow clone with its parent set to the clone. Reading
            // ProductAllocation here may load the allocation first.
            TCreditItem clone = (TCreditItem)base.MemberwiseClone();
            if (clone.ProductAllocation != null)
            {
                clone.ProductAllocation = clone.ProductAllocation.CloneShallow();
                clone.ProductAllocation.ParentObject = clone;
            }
            return clone;
        }
        #endregion

        #region GetListForPA

        static public List<TCreditItem> GetListForPA(int productAllocationID)
        {
            TCreditItem creditItem = new TCreditItem();
            List<TCreditItem> itemList = new List<TCreditItem>();
            TBase.DbContainer dbContainer = null;

            // A maxCount of -1 means no limit, so the break inside the loop never fires.
            int maxCount = -1;

            try
            {
                // Selects every row linked to the given product allocation; the token placed after
                // the condition is passed through to Sql.Format as written.
                dbContainer = TSuperBase.GetListStart(Sql.Format(
                "select * from {0} where productallocationID = {1} {!dad} ",
				DatabaseTableName, productAllocationID), null, null, false);

                int workingCount = 0;
                while (dbContainer.dataReader.Read())
                {
                    workingCount++;
                    creditItem = new TCreditItem();
                    creditItem.LoadData(dbContainer.dataReader, false);
                    itemList.Add(creditItem);
                    // Stops only when a non-negative maxCount has been reached; with -1 all rows
                    // are read.
                    if (workingCount >= maxCount && maxCount >= 0) break;
                }
            }
            finally
            {
                // Runs even when reading fails, so the container from GetListStart is always
                // handed back to GetListEnd.
                TSuperBase.GetListEnd(dbContainer, null);
            }

            return itemList;
        }
		#endregion

		#region GetListForPOItem 
		/// <summary>
		/// Returns a list of CreditItems based upon the POItemID, basically this returns a list of all
		/// object that the Credit item has been allocated to, which can be anything from one Credit/POItem
		/// to many Bills/POItems.
		/// </summary>
		static public List<TCreditItem> GetListForPOItem(int POItemID)
        {
            TCreditItem credItem = new TCreditItem();
            List<TCreditItem> itemList = new List<TCreditItem>();
            TBase.DbContainer dbContainer = new TBase.DbContainer();

            int maxCount = -1;
            try
            {
                dbContainer = TSuperBase.GetListStart(Sql.Format(
                    "select * from {0} where [POItemID]={1} {!dad}", 
					DatabaseTableName, POItemID), null, null, false);

				int workingCount = 0;
                while (dbContainer.dataReader.Read())
                {
                    workingCount++;
                    credItem = new TCreditItem();
                    credItem.LoadData(dbContainer.dataReader, false);
                    itemList.Add(credItem);
                    if (maxCount >= 0 && workingCount >= maxCount) break;
                }

                // Sorted by description with string.CompareTo, so the order follows the current
                // culture's comparison.
                itemList.Sort(delegate(TCreditItem a, TCreditItem b) { return a.Description.CompareTo(b.Description); });
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer, null);
            }

            return itemList;
        }
        #endregion

        #region GetList

        /// <summary>
        /// The SQL string is used exactly as given; callers are responsible for building it.
        /// </summary>
        static private List<TCreditItem> GetListSQL(string SQL)
        {
            TCreditItem o = new TCreditItem();
            List<TCreditItem> itemList = new List<TCreditItem>();
            TBase.DbContainer dbContainer = new TBase.DbContainer();

            try
            {
                dbContainer = TSuperBase.GetListStart(SQL, null, null, false);

                int maxCount = -1;
                int workingCount = 0;
                while (dbContainer.dataReader.Read())
                {
                    workingCount++;
                    o = new TCreditItem();
                    o.LoadData(dbContainer.dataReader, false);
                    itemList.Add(o);
                    if (maxCount >= 0 && workingCount >= maxCount) break;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer, null);
            }

            return itemList;
        }
        #endregion

        #region GetSearchListSQL
        static public List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> itemList = new List<TSuperBase>();
            // Copies the typed list into a list of the base type for search callers; the order is
            // that of the query's rows.
            foreach (TCreditItem gp in GetListSQL(SQL))
            {
                itemList.Add(gp);
            }
            return itemList;
        }
        #endregion

        #region GetList

        static public List<TCreditItem> GetList()
        {
            return GetList(null);
        }

        static public List<TCreditItem> GetList(TBase parentObject)
        {
            TCreditItem o = new TCreditItem();
            List<TCreditItem> itemList = new List<TCreditItem>();
            TBase.DbContainer dbContainer = new TBase.DbContainer();

            int maxCount = -1;

            try
            {
                string sql;
                // With no parent every credit item is selected; with a parent only the rows for
                // that parent's ID are selected.
                if (parentObject == null)
                    sql = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
                else
                    sql = Sql.Format("select * from {0} where [CreditID]={1} {!dad}", DatabaseTableName, parentObject.ID);

                dbContainer = TSuperBase.GetListStart(sql, null, null, false);

                int workingCount = 0;
                while (dbContainer.dataReader.Read())
                {
                    workingCount++;
                    o = new TCreditItem();
                    o.LoadData(dbContainer.dataReader, false);
                    itemList.Add(o);
                    // Each loaded item is given the parent, so Credit, ItemGroup and Total resolve
                    // against the parent's in-memory data rather than loading their own.
                    o.ParentObject = parentObject;
                    if ((maxCount >= 0 && workingCount >= maxCount)) break;
                }

                itemList.Sort(delegate(TCreditItem a, TCreditItem b) { return a.Description.CompareTo(b.Description); });
            }
            finally
            {
                TSuperBase.GetListEnd(dbContainer, null);
            }

            return itemList;
        }

        #endregion



        #region DeleteMethod
        protected override eDeleteMethod DeleteMethod()
        {
            // The base class is told to archive rather than remove the row when deleting by this
            // method.
            return eDeleteMethod.Archive;
        }
        #endregion

        public override bool SomethingChangedDeep
        {
            get
            {
                // Counts as changed when the item itself changed or when its product allocation
                // reports a deep change, so an edit made only to the allocation still triggers a
                // save.
                bool result = false;
                if (SomethingChanged == true)
                {
                    result = true;
                }
                else if (ProductAllocation != null && ProductAllocation.SomethingChangedDeep) 
                {
                    result = true;
                }
                return result;
            }
        }

        #region UpdateSpecific
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            var cols = new ArrayList();
            // DoUpdate takes the version number by reference and the updated value is stored back
            // on the item afterwards.
            int previousVersionNumber = this.VersionNumber;

			// Update linked PA data 
			if (_ProductAllocation != null)
			{
				// The allocation is saved first so that a newly added allocation has an ID to
				// write into ProductAllocationID below; one marked deleted in memory is skipped
				// here and deleted only if it already exists in the database.
				if (_ProductAllocation.SomethingChanged && !_ProductAllocation.InMemoryDeleted)
				{
					if (_ProductAllocation.ID <= 0)
						_ProductAllocation.Add();
					_ProductAllocation.Update();
				}
				if (_ProductAllocation.ID > 0 && _ProductAllocation.InMemoryDeleted)
				{
					_ProductAllocation.Delete();
				}
			}

			// Drafts are always written, even when nothing reports a change; otherwise the row is
			// rewritten only after a change.
			if (this.SomethingChanged || isDraft == true)
			{
				// Reading ProductAllocation here may load it from the stored ID; with no
				// allocation the column is written as 0.
				if (this.ProductAllocation == null)
				{
					cols.Add(new TBase.columnInfo("ProductAllocationID", 0));
				}
				else
				{
					cols.Add(new TBase.columnInfo("ProductAllocationID", this.ProductAllocation.ID));
				}

                cols.Add(new TBase.columnInfo("CreditID", CreditID));
                cols.Add(new TBase.columnInfo("ItemOrder", ItemOrder));
                cols.Add(new TBase.columnInfo("ItemDate", ItemDate));

				cols.Add(new TBase.columnInfo("PartReference", PartRef));
                cols.Add(new TBase.columnInfo("Description_HTML", Description));
                cols.Add(new TBase.columnInfo("Description_PlainText", Description_PlainText));
                cols.Add(new TBase.columnInfo("Description_Formatted", Description_Formatted));

                // Quantity and QuantityDispatched are written from their properties, so with an
                // allocation they hold the allocation's quantity and the batch dispatch sum rather
                // than the item's own fields.
                cols.Add(new TBase.columnInfo("Quantity", Quantity));				
				cols.Add(new TBase.columnInfo("QuantityDispatched", DispatchedStockQty));
				cols.Add(new TBase.columnInfo("UnitOfSale", UnitOfSale));
                cols.Add(new TBase.columnInfo("Price", Price));
                cols.Add(new TBase.columnInfo("Markup", Markup));

                cols.Add(new TBase.columnInfo("TaxCodeID", TaxCodeID));
                cols.Add(new TBase.columnInfo("TaxRate", TaxRate));
                cols.Add(new TBase.columnInfo("TaxAmount", TaxAmount));
                cols.Add(new TBase.columnInfo("TaxAmountNotRounded", TaxAmountNotRounded));

				cols.Add(new TBase.columnInfo("CostFromPOItem", CostFromPOItems));
				cols.Add(new TBase.columnInfo("CostEach", CostEach));

				cols.Add(new TBase.columnInfo("SageNominalCode2", SageNominalCode));
				cols.Add(new TBase.columnInfo("AccountsDepartment", AccountsDepartment));
				cols.Add(new TBase.columnInfo("Sage200CostCentre", _Sage200CostCentre));
				cols.Add(new TBase.columnInfo("Sage200Dept", _Sage200Dept));

				cols.Add(new TBase.columnInfo("GroupID", GroupID));

				cols.Add(new TBase.columnInfo("Sage50ProjectId", Sage50ProjectId));
				cols.Add(new TBase.columnInfo("Sage50ProjectRef", Sage50ProjectRef));

				cols.Add(new TBase.columnInfo("DRCRate", DRCRate));
                cols.Add(new TBase.columnInfo("DRCAmount", DRCAmount));
                cols.Add(new TBase.columnInfo("DRCAmountNotRounded", DRCAmountNotRounded));
                // DoUpdate returns the ID the row was saved under, which replaces this item's ID.
                this.ID = this.DoUpdate(cols, ref previousVersionNumber, isDraft);

                this.VersionNumber = previousVersionNumber;
                
            }
        }
        #endregion

        #region LoadDataSpecific
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // Each field is passed its current value together with the column value; the
                // plain-text description is not read here and is derived again on first use.
                _CreditID = TBase.AssignValue(_CreditID, dr["CreditID"]);
                _ItemOrder = TBase.AssignValue(_ItemOrder, dr["ItemOrder"]);
                _ItemDate = TBase.AssignValue(_ItemDate, dr["ItemDate"]);

                _PartReference = TBase.AssignValue(_PartReference, dr["PartReference"]);

                _Description = TBase.AssignValue(_Description, dr["Description_HTML"]);
                _Description_Formatted = TBase.AssignValue(_Description_Formatted, dr["Description_Formatted"]);
				
			    _Quantity = TBase.AssignValue(_Quantity, dr["Quantity"]);
                _QuantityDispatched = TBase.AssignValue(_QuantityDispatched, dr["QuantityDispatched"]);
                _UnitOfSale = TBase.AssignValue(_UnitOfSale, dr["UnitOfSale"]);
                // A stored unit of sale of zero or below is corrected to 1 at load time, matching
                // the property's rule.
                if (_UnitOfSale <= 0)
                {
                    _UnitOfSale = 1;
                }
                _Price = TBase.AssignValue(_Price, dr["Price"]);
                _Markup = TBase.AssignValue(_Markup, dr["Markup"]);

                _ProductAllocationID = TBase.AssignValue(_ProductAllocationID, dr["ProductAllocationID"]);
                _TaxCodeID = TBase.AssignValue(_TaxCodeID, dr["TaxCodeID"]);
                _TaxRate = TBase.AssignValue(_TaxRate, dr["TaxRate"]);
                _TaxAmount = TBase.AssignValue(_TaxAmount, dr["TaxAmount"]);
                _TaxAmountNotRounded = TBase.AssignValue(_TaxAmountNotRounded, dr["TaxAmountNotRounded"]);

				_CostFromPOItem = TBase.AssignValue(_CostFromPOItem, dr["CostFromPOItem"]);
				_CostEach = TBase.AssignValue(_CostEach, dr["CostEach"]);

				_SageNominalCode = TBase.AssignValue(_SageNominalCode, dr["SageNominalCode2"]);
				_AccountsDepartment = TBase.AssignValue(_AccountsDepartment, dr["AccountsDepartment"]);
				_Sage200CostCentre = TBase.AssignValue(_Sage200CostCentre, dr["Sage200CostCentre"]);
				_Sage200Dept = TBase.AssignValue(_Sage200Dept, dr["Sage200Dept"]);

				_Sage50ProjectId = TBase.AssignValue(_Sage50ProjectId, dr["Sage50ProjectId"]);
				_Sage50ProjectRef = TBase.AssignValue(_Sage50ProjectRef, dr["Sage50ProjectRef"]);

				_GroupID = TBase.AssignValue(_GroupID, dr["GroupID"]);

				_DRCRate = TBase.AssignValue(_DRCRate, dr["DRCRate"]);
                _DRCAmount = TBase.AssignValue(_DRCAmount, dr["DRCAmount"]);
                _DRCAmountNotRounded = TBase.AssignValue(_DRCAmountNotRounded, dr["DRCAmountNotRounded"]);
            }
            catch (IndexOutOfRangeException e)
            {
                // A column missing from the reader raises IndexOutOfRangeException, which is
                // reported through MissingColumnError with the table name; fields read before the
                // missing column keep their loaded values.
                TBase.MissingColumnError(DatabaseTableName, e.Message);
            }
        }
        #endregion

        #endregion
    }
}
