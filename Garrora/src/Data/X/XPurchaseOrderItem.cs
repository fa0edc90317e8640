/*
 * Represents one purchase order item row and exposes it as a report and list source.
 * LoadDataSpecific copies the item's own columns from a data reader into properties by field name.
 * BuildResultSpecific then attaches the related purchase order, the product and three linker
 * lists. Most derived properties read through that purchase order or product and return null or an
 * empty string when it is absent. Several derived values are computed once into a backing field
 * guarded by a _CACHED flag. Nothing shown resets those flags, so the related objects must be
 * attached before these values are first read.
 */
namespace Garrora.Data.X
{
	using System;
	using System.Collections.Generic;
	using System.Data.Common;
	
	using Garrora.Search;
	using Garrora.ReportClasses;
	

	public class XPurchaseOrderItem : XBase
	{
		/// <summary>
		/// The table name comes from the shared metadata entry for the TPurchaseOrderItem type
		/// rather than from a literal here, so both classes always resolve to the same table.
		/// </summary>
		protected override string GetDatabaseTableName
		{
			get
			{
				return TConst.ObjectMetadata[typeof(Garrora.Data.TPurchaseOrderItem)].DatabaseTable;
			}
		}

		/// <summary>
		/// Each call returns a new search object, so callers never share search state.
		/// </summary>
		public override TSearch GetSearchObject()
		{
			return new TPurchaseOrderItemSearch();
		}
		
		//Run Report Call
		public override System.Collections.IList RunReport( TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings )
		{
			// Forwards every argument unchanged to the generic RunReport with this class as the
			// type argument, which picks the row type the report is built from.
			return RunReport<XPurchaseOrderItem>( report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings );
		}
	

	

		#region Derived Properties

		/// <summary>
		/// Returns the same value as PONumber below; without a purchase order it gives null rather
		/// than zero.
		/// </summary>
		[XPropertyDependency( "PurchaseOrder", "PONumber" )]
		public int? PurchaseOrderNumber
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.PONumber;
				return null;
			}
		}
		
		/// <summary>
		/// Matches PONumberPrefixed; an empty string, not null, stands for a missing purchase
		/// order.
		/// </summary>
		[XPropertyDependency( "PurchaseOrder", "FullPONumber" )]
		public string FullPurchaseOrderNumber
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.FullPONumber;
				return string.Empty;
			}
		}

		/// <summary>
		/// Filled from the AccountsDepartment column in LoadDataSpecific; the private setter means
		/// only loading code assigns it.
		/// </summary>
		[GarroraReportOptions(true, false, "Accounts Department")]
		[XGroupable]
		[XField("AccountsDepartment")]
		 public int AccountsDepartment { get; private set; }

		/// <summary>
		/// The column is SageNominalCode2 while the property is SageNominalCode, so
		/// LoadDataSpecific switches on the column name, not the property name.
		/// </summary>
		[GarroraReportOptions(true, false, "Nominal Code")]
		[XField("SageNominalCode2"), XGroupable]
		 public string SageNominalCode { get; private set; }

		[XField("PurchaseOrderID")]
		public int PurchaseOrderID { get; private set; }
		
		[XField("PriceEach")]
		public decimal PriceEach { get; private set; }
		
		/// <summary>
		/// These two fields back PriceEachMaterialFormatted.
		/// </summary>
		string _PriceEachFormatted = default(string);
		bool PriceEachFormatted_CACHED;

		[GarroraReportOptions(true, false, "Price Each", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("this", "PriceEach")]
		[XPropertyDependency("PurchaseOrder", "Currency")]
		public string PriceEachMaterialFormatted
		{
			get
			{
				if( !PriceEachFormatted_CACHED )
				{
					// Without a purchase order or its currency, the plain decimal ToString is
					// used, which follows the current culture. Otherwise the currency's
					// DisplayFormat is passed as the .NET format string, so a price of 12.5 comes
					// out in that currency's format.
					if( PurchaseOrder == null || PurchaseOrder.Currency == null )
						_PriceEachFormatted = PriceEach.ToString();
					else
						_PriceEachFormatted = PriceEach.ToString(PurchaseOrder.Currency.DisplayFormat);
				}
				return _PriceEachFormatted;
			}
		}
		
		[XField("Discount")]
		public decimal Discount { get; private set; }
		
		/// <summary>
		/// Discount is stored as a whole percentage and divided by 100 for the Percent display
		/// format; a stored 15 becomes 0.15, which that format shows as fifteen per cent.
		/// </summary>
		[XPropertyDependency("this", "Discount" )]
		[GarroraReportOptions(true, false, "Discount", GarroraReportOptions.eDisplayFormat.Percent )]
		public decimal DiscountForDisplay { get { return this.Discount / 100; } }
		
		[XField("Total")]
		public decimal Total { get; private set; }
		
		/// <summary>
		/// These two fields back TotalMaterialFormatted.
		/// </summary>
		string _TotalFormatted = default(string);
		bool TotalFormatted_CACHED;

		[GarroraReportOptions(true, false, "Total (PO Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
		[XPropertyDependency("this", "Total")]
		[XPropertyDependency("PurchaseOrder", "Currency")]
		public string TotalMaterialFormatted
		{
			get
			{
				if( !TotalFormatted_CACHED )
				{
					// This uses the same fallback as the price: the culture default without a
					// currency, and the currency's DisplayFormat otherwise.
					if( PurchaseOrder == null || PurchaseOrder.Currency == null )
						_TotalFormatted = Total.ToString();
					else
						_TotalFormatted = Total.ToString(PurchaseOrder.Currency.DisplayFormat);
				}
				return _TotalFormatted;
			}
		}

		/// <summary>
		/// Joined on this item's PurchaseOrderID to the order's ID, reading only active orders;
		/// BuildResultSpecific attaches it under the name "PurchaseOrder".
		/// </summary>
		[XForeignKey("PurchaseOrder", "ID", "PurchaseOrderID", eXReadOption.Active)]
		public XPurchaseOrder PurchaseOrder { get; private set; }


		/// <summary>
		/// This getter and the five below dereference PurchaseOrder with no null check, so the
		/// precondition is that an order is attached before these report-only columns are read.
		/// </summary>
		[GarroraReportOptions(true, false, "PO Total Net (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right )]
		[XPropertyDependency("PurchaseOrder","TotalNettNativeCurrency")]
		public decimal? PurchaseOrderTotalNetNativeCurrency
		{
			get
			{
				// The native-currency totals are returned unchanged from the order, with no
				// conversion done at item level.
				return PurchaseOrder.TotalNettNativeCurrency;
			}
		}

		[GarroraReportOptions(true, false, "PO Total Net (PO Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right )]
		[XPropertyDependency("PurchaseOrder","Currency","TotalNetPOCurrencyFormatted")]
		public string PurchaseOrderTotalNetPOCurrencyFormatted
		{
			get
			{
				return PurchaseOrder.TotalNetPOCurrencyFormatted;
			}
		}

		[GarroraReportOptions(true, false, "PO Total Tax (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right )]
		[XPropertyDependency("PurchaseOrder","TotalTaxNativeCurrency")]
		public decimal? PurchaseOrderTaxTotal
		{
			get
			{
				return PurchaseOrder.TotalTaxNativeCurrency;
			}
		}

		[GarroraReportOptions(true, false, "PO Total Tax (PO Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right )]
		[XPropertyDependency("PurchaseOrder","Currency","TotalNetPOCurrencyFormatted")]
		public string PurchaseOrderTotalTaxPOCurrencyFormatted
		{
			get
			{
				return PurchaseOrder.TotalTaxPOCurrencyFormatted;
			}
		}

		[GarroraReportOptions(true, false, "PO Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right )]
		[XPropertyDependency("PurchaseOrder","TotalGrossNativeCurrency")]
		public decimal? PurchaseOrderTotal
		{
			get
			{
				return PurchaseOrder.TotalGrossNativeCurrency;
			}
		}

		[GarroraReportOptions(true, false, "PO Total (PO Currency)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right )]
		[XPropertyDependency("PurchaseOrder","Currency","TotalGrossPOCurrencyFormatted")]
		public string PurchaseOrderTotalPOCurrencyFormatted
		{
			get
			{
				return PurchaseOrder.TotalGrossPOCurrencyFormatted;
			}
		}
		
		/// <summary>
		/// The string passthroughs from here to POOurRef fall back to an empty string without an
		/// order, while the date and number passthroughs fall back to null.
		/// </summary>
		[GarroraReportOptions(true, false, "Supplier Nominal Code")]
		[XPropertyDependency("PurchaseOrder", "SupplierNominalCode" )]
		public string SupplierNominalCode
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.SupplierNominalCode;
				else 
					return string.Empty;
			}
		}
		
		[GarroraReportOptions(true, true, "Supplier")]
		[XPropertyDependency("PurchaseOrder", "SupplierName" )]
		public string Supplier
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.SupplierName;
				else 
					return string.Empty;
			}
		}

		[GarroraReportOptions(true, false, "Supplier Account Code")]
		[XPropertyDependency("PurchaseOrder", "SupplierAccountCode" )]
		public string SupplierAccountCode
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.SupplierAccountCode;
				else 
					return string.Empty;
			}
		}
		
		[GarroraReportOptions(true, false, "Required By")]
		[XPropertyDependency("PurchaseOrder", "RequiredBy" )]
		public string RequiredBy
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.RequiredBy;
				else 
					return string.Empty;
			}
		}
		
		/// <summary>
		/// Nullable dates let a missing order show as a blank cell rather than DateTime.MinValue.
		/// </summary>
		[GarroraReportOptions(true, false, "Required By Date")]
		[XPropertyDependency("PurchaseOrder", "RequiredByDate" )]
		public DateTime? RequiredByDate
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.RequiredByDate;
				else 
					return null;
			}
		}
		
		[GarroraReportOptions(true, false, "PO Date")]
		[XPropertyDependency("PurchaseOrder", "OrderDate" )]
		public DateTime? PODate
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.OrderDate;
				else 
					return null;
			}
		}
		
		[GarroraReportOptions(true, false, "PO Number")]
		[XPropertyDependency("PurchaseOrder", "PONumber" )]
		public int? PONumber
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.PONumber;
				else 
					return null;
			}
		}
		
		[GarroraReportOptions(true, true, "PO Number (Prefixed)")]
		[XPropertyDependency("PurchaseOrder", "FullPONumber" )]
		public string PONumberPrefixed
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.FullPONumber;
				else 
					return string.Empty;
			}
		}
		
		[GarroraReportOptions(true, false, "PO Prefix")]
		[XPropertyDependency("PurchaseOrder", "Prefix" )]
		public string POPrefix
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.Prefix;
				else 
					return string.Empty;
			}
		}
		
		[GarroraReportOptions(true, false, "PO Our Ref")]
		[XPropertyDependency("PurchaseOrder", "OurRef" )]
		public string POOurRef
		{
			get
			{
				if( PurchaseOrder != null )
					return PurchaseOrder.OurRef;
				else 
					return string.Empty;
			}
		}

		/// <summary>
		/// Exposes the order's currency and exchange rate to report code; both are null when no
		/// order is attached.
		/// </summary>
		[XPropertyDependency("PurchaseOrder","CurrencyID")]
		public int? POCurrencyID
		{
			get
			{
				if (PurchaseOrder != null )
				{
					return PurchaseOrder.CurrencyID;
				}
				return null;
			}
		}

		[XPropertyDependency("PurchaseOrder","ExchangeRate")]
		public decimal? POExchangeRate 
		{
			get
			{
				if (PurchaseOrder != null)
				{
					return PurchaseOrder.ExchangeRate;
				}
				return null;
			}
		}
		
		/// <summary>
		/// A computed column that the AVG, MIN, MAX and SUM aggregates can still be applied to.
		/// Ordering 10 and receiving 4 gives 6. Nothing clamps the result, so receiving 12 against
		/// 10 gives -2.
		/// </summary>
		[XAggregateFuntion( PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM )]
		[GarroraReportOptions(true, false, "Quantity Not Received")]
		[XPropertyDependency("this", "Quantity", "QuantityReceived")]
		public decimal QuantityNotReceived
		{
			get
			{
				// Both operands are loaded columns, so this value is not cached and always
				// reflects the current Quantity and QuantityReceived.
				return Quantity - QuantityReceived;
			}
		}

		[XField("Quantity")]
		[XAggregateFuntion( PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM )]
		[GarroraReportOptions(true, true, "Quantity")]
		public decimal Quantity { get; private set; }

		[XField("QuantityReceived")]
		[XAggregateFuntion( PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM )]
		[GarroraReportOptions(true, false, "Quantity Received")]
		public decimal QuantityReceived { get; private set; }

		[XField("UnitOfPurchase")]
		public int UnitOfPurchase { get; private set; }

		[GarroraReportOptions(true, true, "Description")]
		[XField("Description_PlainText"), XGroupable]
		public string Description_PlainText { get; private set; }

		[GarroraReportOptions(true, true, "Part Ref")]
		[XField("PartReference"), XGroupable]
		public string PartReference { get; private set; }

		/// <summary>
		/// Filled as a special precached object rather than from a column; it is the target
		/// currency for every native-currency conversion below.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
		public TCurrency DefaultCurrency { get; private set; }

		/// <summary>
		/// These two fields back TotalNativeCurrency; once the flag is set, the stored value is
		/// returned on every later read.
		/// </summary>
		decimal? _TotalNativeCurrency = default(decimal?);
		bool TotalNativeCurrency_CACHED;
		
		[XPropertyDependency("this", "Total", "DefaultCurrency")]
		[XPropertyDependency("PurchaseOrder", "ExchangeRate","CurrencyID")]
		[XAggregateFuntion( PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM )]
		[GarroraReportOptions(true, true, "Total (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default )]
		public decimal? TotalNativeCurrency 
		{	
			get
			{
				if( !TotalNativeCurrency_CACHED )
				{
					// An exchange rate of 0 on the order is treated as 1, so a missing rate
					// converts at parity instead of passing zero to the conversion. A rate of 1.25
					// is passed through as 1.25.
					decimal potExchangeToUse = 1;
					if( this.PurchaseOrder != null && this.PurchaseOrder.ExchangeRate != 0 )
					{
						potExchangeToUse = this.PurchaseOrder.ExchangeRate;
					}

					// Without an order the result is null, and the flag still caches that null.
					if( PurchaseOrder != null )
						_TotalNativeCurrency = Utils.ConvertBetweenExchangeRates( Total, PurchaseOrder.CurrencyID, potExchangeToUse, DefaultCurrency.ID, DefaultCurrency.ExchangeRate );
					else 
						_TotalNativeCurrency = null;
					TotalNativeCurrency_CACHED = true;
				}
				return _TotalNativeCurrency;
			}
		}

		[XField("TaxAmountNotRounded")]
		public decimal TaxAmountNotRounded { get; private set; }

		/// <summary>
		/// These two fields back TaxAmountNotRoundedNativeCurrency.
		/// </summary>
		decimal? _TaxAmountNotRoundedNativeCurrency = default(decimal?);
		bool TaxAmountNotRoundedNativeCurrency_CACHED;
		
		[XAggregateFuntion( PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM )]
		[GarroraReportOptions(true, false, "Tax Amount Not Rounded (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right )]
		[XPropertyDependency("this", "TaxAmountNotRounded", "DefaultCurrency")]
		[XPropertyDependency("PurchaseOrder", "ExchangeRate", "CurrencyID")]
		public decimal? TaxAmountNotRoundedNativeCurrency 
		{	
			get
			{
				if( !TaxAmountNotRoundedNativeCurrency_CACHED )
				{
					// A null result is cached when either the order or the default currency is
					// missing.
					if( PurchaseOrder != null && DefaultCurrency != null )
					{
						// No conversion happens when the order is already in the default currency,
						// or when its currency ID is 0. For example, an order with CurrencyID 0
						// returns TaxAmountNotRounded as it is.
						if( PurchaseOrder.CurrencyID == DefaultCurrency.ID || PurchaseOrder.CurrencyID == 0 )
						{
							this._TaxAmountNotRoundedNativeCurrency = TaxAmountNotRounded;
							TaxAmountNotRoundedNativeCurrency_CACHED = true;
						}
						else
						{
							// This uses the order's raw exchange rate, with no zero-to-one
							// substitution as in TotalNativeCurrency.
							_TaxAmountNotRoundedNativeCurrency = Utils.ConvertBetweenExchangeRates( TaxAmountNotRounded, PurchaseOrder.CurrencyID, PurchaseOrder.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate );
							TaxAmountNotRoundedNativeCurrency_CACHED = true;
						}
					}
					else 
					{
						_TaxAmountNotRoundedNativeCurrency = null;
						TaxAmountNotRoundedNativeCurrency_CACHED = true;
					}
				}
				return _TaxAmountNotRoundedNativeCurrency;
			}
		}

		/// <summary>
		/// The TaxAmount column loads into TaxAmountRounded, as the "TaxAmount" case in
		/// LoadDataSpecific shows.
		/// </summary>
		[XField("TaxAmount")]
		public decimal TaxAmountRounded { get; private set; }


		/// <summary>
		/// These fields back TaxAmountRoundedNativeCurrency.
		/// </summary>
		decimal? _TaxAmountRoundedNativeCurrency = default(decimal?);
		bool TaxAmountRoundedNativeCurrency_CACHED;
		
		[XAggregateFuntion( PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM )]
		[GarroraReportOptions(true, false, "Tax Amount Rounded (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ReportsOnly, GarroraReportOptions.eAlignment.Right )]
		[XPropertyDependency("this", "TaxAmountRounded", "DefaultCurrency")]
		[XPropertyDependency("PurchaseOrder", "ExchangeRate", "CurrencyID")]
		public decimal? TaxAmountRoundedNativeCurrency 
		{	
			get
			{
				// The same three cases as the unrounded tax apply here (no order or default
				// currency, same or zero currency, and conversion), applied to TaxAmountRounded.
				if( !TaxAmountRoundedNativeCurrency_CACHED )
				{
					if( PurchaseOrder != null && DefaultCurrency != null )
					{
						if( PurchaseOrder.CurrencyID == DefaultCurrency.ID || PurchaseOrder.CurrencyID == 0 )
						{
							this._TaxAmountRoundedNativeCurrency = TaxAmountRounded;
							TaxAmountRoundedNativeCurrency_CACHED = true;
						}
						else
						{
							_TaxAmountRoundedNativeCurrency = Utils.ConvertBetweenExchangeRates( TaxAmountRounded, PurchaseOrder.CurrencyID, PurchaseOrder.ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate );
							TaxAmountRoundedNativeCurrency_CACHED = true;
						}
					}
					else 
					{
						_TaxAmountRoundedNativeCurrency = null;
						TaxAmountRoundedNativeCurrency_CACHED = true;
					}
				}
				return _TaxAmountRoundedNativeCurrency;
			}
		}

		[XField("TaxCodeID")]
		public int TaxCodeID { get; private set; }

		/// <summary>
		/// This is resolved from the precache using TaxCodeID, not through a join.
		/// </summary>
		[XPrecachedObjectProperty("TaxCodeID")]
		public XTaxCode TaxCode { get; private set; }

		int? _TaxCode_Code = default(int?);
		bool TaxCode_Code_CACHED;

		[GarroraReportOptions(true, false, "Tax Code")]
		[XPropertyDependency("this", "TaxCode" )]
		public int? TaxCode_Code 
		{
			get
			{
				if( !TaxCode_Code_CACHED )
				{
					// A missing tax code gives null rather than a zero code.
					this._TaxCode_Code = ( TaxCode != null ? TaxCode.Code : (int?) null);
					TaxCode_Code_CACHED = true;
				}
				return _TaxCode_Code;
			}
		}

		/// <summary>
		/// These fields back EffectivePIItemLinkers. The property carries no report or foreign-key
		/// attribute, so it is only a convenience merge for code.
		/// </summary>
		List<XVPIItemLinker> _EffectivePIItemLinkers = default(List<XVPIItemLinker>);
		bool EffectivePIItemLinkers_CACHED;
		public List<XVPIItemLinker> EffectivePIItemLinkers
		{
			get
			{
				if( !EffectivePIItemLinkers_CACHED )
				{
					this._EffectivePIItemLinkers = null;
					// The result stays null only when all three lists are null. If any one exists,
					// a new list is built, so an empty list means every list that exists is empty.
					if( this.PIItemLinkers != null || this.PIItemLinkers1 != null || this.PIItemLinkers2 != null )
					{
						// Items are appended in the order PIItemLinkers, then PIItemLinkers1, then
						// PIItemLinkers2, with no de-duplication. Lists of 2, null and 3 give 5
						// entries.
						this._EffectivePIItemLinkers = new List<XVPIItemLinker>();
						if( this.PIItemLinkers != null )
						{
							this._EffectivePIItemLinkers.AddRange( this.PIItemLinkers );
						}
						if( this.PIItemLinkers1 != null )
						{
							this._EffectivePIItemLinkers.AddRange( this.PIItemLinkers1 );
						}
						if( this.PIItemLinkers2 != null )
						{
							this._EffectivePIItemLinkers.AddRange( this.PIItemLinkers2 );
						}
					}
					EffectivePIItemLinkers_CACHED = true;
				}
				return _EffectivePIItemLinkers;
			}
		}

		/// <summary>
		/// The three linker relations use identical key arguments and differ only in the relation
		/// name. They are left joins read with NONE_UseWithCare, and each is filled by its own
		/// ReadList call in BuildResultSpecific.
		/// </summary>
		[XForeignKey("VPIItemLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrderItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT )]
		public List<XVPIItemLinker> PIItemLinkers{ get; private set; }
		public Dictionary<int, XVPIItemLinker> PIItemLinkersDictionary = new Dictionary<int, XVPIItemLinker>();

[XForeignKey("VPIItemLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrderItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT )]
		public List<XVPIItemLinker> PIItemLinkers1{ get; private set; }
		public Dictionary<int, XVPIItemLinker> PIItemLinkers1Dictionary = new Dictionary<int, XVPIItemLinker>();

[XForeignKey("VPIItemLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseOrderItem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT )]
		public List<XVPIItemLinker> PIItemLinkers2{ get; private set; }
		public Dictionary<int, XVPIItemLinker> PIItemLinkers2Dictionary = new Dictionary<int, XVPIItemLinker>();

		//XProduct
		[XForeignKey("Product", "ID", "ProductID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT )]
		public XProduct Product{ get; private set; }
		
		/// <summary>
		/// The product join is a left join over active and archived products, so an item may have
		/// no product; both product columns then fall back to an empty string.
		/// </summary>
		[GarroraReportOptions(true, false, "Product Code")]
		[XPropertyDependency("Product", "ProductCode" ) ]
		[XGroupable]
		public string ProductCode
		{
			get
			{
				if( Product != null )
				{
					return Product.ProductCode;
				}
				return string.Empty;
			}
		}
		
		[GarroraReportOptions(true, false, "Product Description")]
		[XPropertyDependency("Product", "Description" ) ]
		[XGroupable]
		public string ProductDescription
		{
			get
			{
				if( Product != null )
				{
					return Product.Description;
				}
				return string.Empty;
			}
		}
		#endregion 
		#region X Methods
		
		/// <summary>
		/// The string names must match the relation property names exactly, so renaming
		/// PurchaseOrder, Product or a linker list property also means changing its string here.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			// The singletons are read first, then the three linker lists, one ReadList call each.
			base.ReadSingleton<XPurchaseOrderItem, XPurchaseOrder>( path, stuff, "PurchaseOrder" );
			base.ReadSingleton<XPurchaseOrderItem, XProduct>( path, stuff, "Product" );
			base.ReadList<XPurchaseOrderItem, XVPIItemLinker>( path, stuff, "PIItemLinkers" );
			base.ReadList<XPurchaseOrderItem, XVPIItemLinker>( path, stuff, "PIItemLinkers1" );
			base.ReadList<XPurchaseOrderItem, XVPIItemLinker>( path, stuff, "PIItemLinkers2" );
		}

		/// <summary>
		/// Only fields not handled by the base class arrive here. Each is matched by its column
		/// name and written through XAssignValue, which receives the property's current value along
		/// with the raw reader value at the field's ordinal.
		/// </summary>
		protected override void LoadDataSpecific( DbDataReader dr, List<FieldItem> nonXBaseFieldItems )
		{
			foreach( FieldItem fieldItem in nonXBaseFieldItems )
			{
				// A field name with no case falls through silently and leaves its property at its
				// default.
				switch( fieldItem.FieldName )
				{

					case "PurchaseOrderID": this.PurchaseOrderID = XAssignValue( this.PurchaseOrderID , dr[fieldItem.Ordinal] );break;
					case "Total": this.Total = XAssignValue( this.Total , dr[fieldItem.Ordinal] );break;
					case "Quantity": this.Quantity = XAssignValue( this.Quantity , dr[fieldItem.Ordinal] );break;
					case "UnitOfPurchase": this.UnitOfPurchase = XAssignValue( this.UnitOfPurchase , dr[fieldItem.Ordinal] );break;
					case "Description_PlainText": this.Description_PlainText = XAssignValue( this.Description_PlainText , dr[fieldItem.Ordinal] );break;
					case "PartReference": this.PartReference = XAssignValue( this.PartReference , dr[fieldItem.Ordinal] );break;
					// The column name and property name differ here: "TaxAmount" fills
					// TaxAmountRounded.
					case "TaxAmount": this.TaxAmountRounded = XAssignValue( this.TaxAmountRounded , dr[fieldItem.Ordinal] );break;
					case "TaxAmountNotRounded": this.TaxAmountNotRounded = XAssignValue( this.TaxAmountNotRounded , dr[fieldItem.Ordinal] );break;

					case "TaxCodeID": this.TaxCodeID = XAssignValue( this.TaxCodeID , dr[fieldItem.Ordinal] );break;
					case "QuantityReceived": this.QuantityReceived = XAssignValue( this.QuantityReceived , dr[fieldItem.Ordinal] );break;
					case "Discount": this.Discount = XAssignValue( this.Discount , dr[fieldItem.Ordinal] );break;
					case "PriceEach": this.PriceEach = XAssignValue( this.PriceEach , dr[fieldItem.Ordinal] );break;
					case "AccountsDepartment":
						this.AccountsDepartment = XAssignValue( this.AccountsDepartment, dr[fieldItem.Ordinal] );
						break;

					// The column name and property name differ here too: "SageNominalCode2" fills
					// SageNominalCode.
					case "SageNominalCode2":
						this.SageNominalCode = XAssignValue( this.SageNominalCode, dr[fieldItem.Ordinal] );
						break;

				}
			}
		}
		#endregion
	}
}
