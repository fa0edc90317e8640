/*
 * Holds one purchase credit as a report row with read-only properties. LoadDataSpecific copies
 * plain columns from a DbDataReader by column name, and BuildResultSpecific fills the joined
 * supplier, user, addresses, print records, notes, classification links, items and the three
 * families of job, purchase order and purchase invoice linkers. Most derived properties compute
 * their value on first read and keep it in a private value field paired with a boolean flag, so
 * later changes to the inputs are not seen. Money totals are converted into the default currency
 * through Utils.ConvertBetweenExchangeRates. Linker lists are merged before their numbers are
 * joined with MULTIPLE_SEPARATOR.
 */
using Garrora.Accounting;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;
using Garrora.Data.X.Interfaces;
using static Garrora.Printing.PrintEngine;

namespace Garrora.Data.X
{
	/// <summary>
	/// The interfaces listed below are served by the classification region near the top, the notes
	/// members further down and the print record flags.
	/// </summary>
	[System.ComponentModel.TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XPurchaseCredit>))]
	public class XPurchaseCredit : XBase, Garrora.Interfaces.IPrintable, IXPreloadNotes, IXClassifications
	{
		#region XBase automatically built Implementations
		/// <summary>
		/// The table name comes from the metadata registered for TPurchaseCredit, so this row type
		/// and that type share one table.
		/// </summary>
		protected override string GetDatabaseTableName
		{
			get
			{
				return TConst.ObjectMetadata[typeof(TPurchaseCredit)].DatabaseTable;
			}
		}
		public override string GetSearchIDFieldName
		{
			get
			{
				return "ID|(int)|PurchaseCredit|ID";
			}
		}
		/// <summary>
		/// GetSearchObject and GetTBaseType both pair this row type with its purchase credit
		/// counterparts.
		/// </summary>
		public override Search.TSearch GetSearchObject()
		{
			return new Search.TPurchaseCreditSearch();
		}
		public override Type GetTBaseType()
		{
			return typeof(TPurchaseCredit);
		}
		/// <summary>
		/// Forwards to the generic RunReport with this class as the type argument, so each returned
		/// list entry is an XPurchaseCredit.
		/// </summary>
		public override System.Collections.IList RunReport(Garrora.ReportClasses.TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
		{
			return RunReport<XPurchaseCredit>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
		}
		#endregion
		#region IClassifications Implementations
		public eClassificationTableName ClassificationTable
		{
			get
			{
				return eClassificationTableName.PurchaseCredit;
			}
		}
		/// <summary>
		/// The dependency list names the classification link columns that have to be loaded for the
		/// container to be built.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.PurchaseCredit, "")]
		[XPropertyDependency("ClassificationLinks", new string[] { "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText"})]
		public TClassificationContainer ClassificationContainer
		{
			get;
			set;
		}
		/// <summary>
		/// Links are matched on ForeignID to this ID and on ForeignTable to a fixed literal;
		/// BuildResultSpecific fills the list.
		/// </summary>
		[XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#PurchaseCredit")]
		public List<XClassificationLink> ClassificationLinks
		{
			get;
			set;
		}
		#endregion
		/// <summary>
		/// Like the other XField properties, this is assigned only by LoadDataSpecific, because the
		/// setter is private.
		/// </summary>
		[XField("RoundItemTax")]
		[GarroraReportOptions(true, false, "Round tax per item")]
		public bool RoundItemTax
		{
			get;
			private set;
		}
		[GarroraReportOptions(true, false, "Accounts Description")]
		[XField("AccountsDescription")]
		public string AccountsDescription { get; private set; }

		[GarroraReportOptions(true, false, "Title")]
		[XField("Title")]
		public string Title { get; private set; }

		[GarroraReportOptions(true, true, "Ref")]
		[XField("CreditRef")]
		public string CreditRef { get; private set; }

		[GarroraReportOptions(true, true, "Our Ref")]
		[XField("OurRef")]
		public string OurRef { get; private set; }

		[GarroraReportOptions(true, true, "Date")]
		[XField("CreditDate")]
		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX)]
		[XGroupable]
		public DateTime? CreditDate { get; private set; }

		[XField("CurrencyID")]
		public int CurrencyID { get; private set; }

		[XField("ExchangeRate")]
		public decimal ExchangeRate { get; private set; }

		#region Total
        
        /// <summary>
        /// The column is TotalNett but the property is Total; LoadDataSpecific maps the one to the
        /// other.
        /// </summary>
        [XField("TotalNett")]
        public decimal Total { get; private set;}
        #endregion
        #region TotalTax
        
        [XField("TotalTax")]
        public decimal TotalTax { get; private set;}
        #endregion

        [XField("Carriage")]
		public decimal Carriage { get; private set; }

		[XField("CarriageTaxAmount")]
		public decimal CarriageTaxAmount { get; private set; }

		/// <summary>
		/// Resolved from CurrencyID rather than by a join.
		/// </summary>
		[XPrecachedObjectProperty("CurrencyID", "")]
		public XCurrency Currency { get; private set; }

		[XField("CarriageTaxCodeID")]
		public int CarriageTaxCodeID { get; private set; }

		/// <summary>
		/// The target currency for every *NativeCurrency property; while it is null those
		/// properties stay at 0.
		/// </summary>
		[XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
		public TCurrency DefaultCurrency { get; private set; }

		/// <summary>
		/// Raw integer flag from the database; PostedAccounts turns it into a bool.
		/// </summary>
		[XField("PostedAccounts")]
		public int PostedAccounts_int { get; private set; }

		[GarroraReportOptions(true, false, "Posted Date")]
		[XField("PostedAccountsDate")]
		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX)]
		public DateTime? PostedAccountsDate { get; private set; }
		#region PostedAccounts

		[GarroraReportOptions(true, false, "Posted")]
		[XPropertyDependency("this", "PostedAccounts_int")]
		[XGroupable]
		public bool PostedAccounts
		{
			get
			{
				// Any nonzero value counts as posted, so 1 and -1 both give true and only 0 gives
				// false.
				return PostedAccounts_int != 0;
			}
		}
        #endregion
        #region TotalNett_NativeCurrency variables

        /// <summary>
        /// Converts Total into the default currency the first time it is read, then returns the
        /// stored result.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [XPropertyDependency("this", "DefaultCurrency", "Total", "CurrencyID", "ExchangeRate")]
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalNettNativeCurrency
        {
            get
            {
                if (!TotalNettNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        // Passes the credit's own currency ID and rate together with the default
                        // currency's ID and rate, so the conversion runs from the first pair to
                        // the second.
                        _TotalNettNativeCurrency = Utils.ConvertBetweenExchangeRates(Total, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    // The flag is set even when DefaultCurrency is null, so in that case the
                    // result is fixed at 0 for the life of the object.
                    TotalNettNativeCurrency_CACHED = true;
                }
                return _TotalNettNativeCurrency;
            }
        }
        private decimal _TotalNettNativeCurrency;
        private bool TotalNettNativeCurrency_CACHED;
        #endregion
        #region TotalTax_NativeCurrency variables

        [GarroraReportOptions(true, true, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [XPropertyDependency("this", "DefaultCurrency", "TotalTax", "CurrencyID", "ExchangeRate")]
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalTaxNativeCurrency
        {
            get
            {
                if (!TotalTaxNativeCurrency_CACHED)
                {
                    if (DefaultCurrency != null)
                    {
                        _TotalTaxNativeCurrency = Utils.ConvertBetweenExchangeRates(TotalTax, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                    }
                    TotalTaxNativeCurrency_CACHED = true;
                }
                return _TotalTaxNativeCurrency;
            }
        }
        private decimal _TotalTaxNativeCurrency;
        private bool TotalTaxNativeCurrency_CACHED;
        #endregion
        #region TotalGross_NativeCurrency variables

        /// <summary>
        /// Adds the two native values, each cached on its own; a nett of 100 and a tax of 20 give
        /// 120. It is 0 when DefaultCurrency is null.
        /// </summary>
        [GarroraReportOptions(true, true, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [XPropertyDependency("this", "TotalTaxNativeCurrency", "TotalNettNativeCurrency")]
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
        public decimal TotalGrossNativeCurrency
        {
            get
            {
                return TotalNettNativeCurrency + TotalTaxNativeCurrency;
            }
        }
        #endregion

        /// <summary>
        /// These two attributes sit above the #region directive but still apply to
        /// CarriageNativeCurrency, because #region is ignored when attributes are attached.
        /// </summary>
        [GarroraReportOptions(true, false, "Carriage", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
		#region Carriage_NativeCurrency variables
		[XPropertyDependency("this", "DefaultCurrency", "Carriage", "CurrencyID", "ExchangeRate")]
		public decimal CarriageNativeCurrency
		{
			get
			{
				if (!CarriageNativeCurrency_CACHED)
				{
                    if (DefaultCurrency != null)
					{
						// Same conversion as the totals, applied to Carriage.
						_CarriageNativeCurrency = Utils.ConvertBetweenExchangeRates(Carriage, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					CarriageNativeCurrency_CACHED = true;
				}
				return _CarriageNativeCurrency;
			}
		}
		private decimal _CarriageNativeCurrency;
		private bool CarriageNativeCurrency_CACHED;
		#endregion
		/// <summary>
		/// As with carriage, these attributes attach to CarriageTaxNativeCurrency despite the
		/// #region line between them.
		/// </summary>
		[GarroraReportOptions(true, false, "Carriage Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
		[XAggregateFuntion(Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.AVG, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MIN, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.MAX, Garrora.ReportClasses.PropertyContainer.eAggregateFunctionType.SUM)]
		#region CarriageTaxAmount_NativeCurrency variables
		[XPropertyDependency("this", "DefaultCurrency", "CarriageTaxAmount", "CurrencyID", "ExchangeRate")]
		public decimal CarriageTaxNativeCurrency
		{
			get
			{
				if (!CarriageTaxNativeCurrency_CACHED)
				{
                    if (DefaultCurrency != null)
					{
						// Converts CarriageTaxAmount, not the tax code's rate.
						_CarriageTaxNativeCurrency = Utils.ConvertBetweenExchangeRates(CarriageTaxAmount, CurrencyID, ExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
					}
					CarriageTaxNativeCurrency_CACHED = true;
				}
				return _CarriageTaxNativeCurrency;
			}
		}
		private decimal _CarriageTaxNativeCurrency;
		private bool CarriageTaxNativeCurrency_CACHED;
		#endregion

		/// <summary>
		/// Looked up from CarriageTaxCodeID; it is null when no matching tax code is loaded.
		/// </summary>
		[XPrecachedObjectProperty("CarriageTaxCodeID", "")]
		public XTaxCode CarriageTaxCode { get; private set; }
		[XPropertyDependency("this", "CarriageTaxCode")]
		[GarroraReportOptions(true, false, "Carriage Tax Code")]
		public int? CarriageTaxCode_Code
		{
			// Returns null rather than 0 when there is no tax code, so the report can tell a
			// missing code from code 0.
			get
			{
				if (CarriageTaxCode != null)
				{
					return CarriageTaxCode.Code;
				}
				return null;
			}
		}
		[XPropertyDependency("this", "CarriageTaxCode")]
		[GarroraReportOptions(true, false, "Carriage Tax Rate", GarroraReportOptions.eDisplayFormat.Percent)]
		public decimal? CarriageTaxCode_Rate
		{
			get
			{
				if (CarriageTaxCode != null)
				{
					// The stored rate is a whole percentage; dividing by 100 turns 20 into 0.20,
					// which the Percent display format then shows as a percentage.
					return CarriageTaxCode.TaxRate / 100;
				}
				return null;
			}
		}
		#region IsPrinted Implementations
		#region IsPrinted_CACHE
		private bool _IsPrinted;
		private bool IsPrinted_CACHED = false;
		#endregion
		[XPropertyDependency("PrintRecords", "PrintRecordType")]
		[GarroraReportOptions(true, false, "Printed")]
		public bool IsPrinted
		{
			// True when at least one print record has type Printed; it stays false when
			// PrintRecords is null. It is cached after the first read.
			get
			{
				if (!IsPrinted_CACHED)
				{
					if (PrintRecords != null)
					{
						// Find returns the first match or null, so the test only checks that a
						// match exists.
						_IsPrinted = PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.Printed) != null;
					}
					IsPrinted_CACHED = true;
				}
				return _IsPrinted;
			}
		}
		#endregion
		#region IsEmailed Implementations
		#region IsEmailed_CACHE
		private bool _IsEmailed;
		private bool IsEmailed_CACHED = false;
		#endregion
		[XPropertyDependency("PrintRecords", "PrintRecordType")]
		[GarroraReportOptions(true, false, "Emailed")]
		public bool IsEmailed
		{
			get
			{
				if (!IsEmailed_CACHED)
				{
					if (PrintRecords != null)
					{
						// Only PdfAndEmailed records count here; a credit with nothing but Printed
						// records reads as not emailed.
						_IsEmailed = PrintRecords.Find(o => o.PrintRecordType == TPrintRecordType.PdfAndEmailed) != null;
					}
					IsEmailed_CACHED = true;
				}
				return _IsEmailed;
			}
		}
		#endregion
		/// <summary>
		/// Print records are matched on ForeignID and on a ForeignTable literal written with square
		/// brackets.
		/// </summary>
		[XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[PurchaseCredit]")]
		public List<XPrintRecord> PrintRecords { get; private set; }
		#region PCNotes_PlainText Implementations
		#region PCNotes_CACHE
		private string _PCNotes;
		private bool PCNotes_CACHED = false;
		#endregion
		[GarroraReportOptions(true, false, "Notes")]
		[XPropertyDependency("this", "Notes")]
		public string PCNotes_PlainText
		{
			get
			{
				if (!PCNotes_CACHED)
				{
					// Builds the plain-text notes once from Notes. Notes_Sorted is passed by
					// reference, so whatever value BuildNote leaves in it is shared with later
					// calls.
					_PCNotes = BuildNote(Notes, false, "", ref Notes_Sorted, null);
					PCNotes_CACHED = true;
				}
				return _PCNotes;
			}
		}
		#endregion
		#region Notes
		private List<XNote> _Notes;
		private bool Notes_Sorted = false;

		/// <summary>
		/// Filled as a precached list keyed by this ID, not by BuildResultSpecific;
		/// Notes_FORPRELOAD is the list read there.
		/// </summary>
		[XPrecachedListProperty("ID", "[PurchaseCredit]")]
		public List<XNote> Notes {		
			get
			{
				return _Notes;
			}
			private set {
				_Notes = value;
			}
		}
		[XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[PurchaseCredit]")]
		public List<XNote> Notes_FORPRELOAD { get; private set; }
		[XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName")]
		public bool Notes_FORPRELOAD_Thing
		{
			// Always returns false; only its dependency attribute, which lists the note columns,
			// carries information.
			get
			{
				return false;
			}
		}
		#endregion

		/// <summary>
		/// A left join on CompanyID that also accepts archived companies, so a credit with an
		/// archived supplier still has Supplier set.
		/// </summary>
		[XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XCompany Supplier { get; private set; }
		[XGroupable]
		[GarroraReportOptions(true, true, "Supplier")]
		[XPropertyDependency("Supplier", "DisplayName")]
		public string SupplierName
		{
			get
			{
				// Gives an empty string, not null, when there is no supplier.
				if (Supplier != null) return Supplier.DisplayName;
				else return "";
			}
		}
		[XSpecialPrecachedObject(eXPrecachedSpecialType.AccountsProvider)]
		public AccountsProvider AccountsProvider { get; private set; }
		[GarroraReportOptions(true, true, "Supplier Account Code")]
		[XPropertyDependency("Supplier", "SupplierAccountCode", "CustomerAccountCode")]
		[XPropertyDependency("this", "AccountsProvider")]
		public string SupplierAccountCode
		{
			// The account code field depends on the accounts provider.
			get
			{
				// Under Xero the supplier's CustomerAccountCode is used; every other provider
				// reads SupplierAccountCode. An empty string is returned when there is no
				// supplier.
				if (AccountsProvider == AccountsProvider.Xero)
				{
					if (Supplier != null)
					{
						return Supplier.CustomerAccountCode;
					}
					return string.Empty;
				}
				else
				{
					if (Supplier != null)
					{
						return Supplier.SupplierAccountCode;
					}
					return string.Empty;
				}
			}
		}
		[XPropertyDependency("Supplier", "AccountsDepartment")]
		[GarroraReportOptions(true, false, "Supplier Accounts Dept")]
		public int? SupplierAccountsDept
		{
			// Null when there is no supplier, otherwise the supplier's AccountsDepartment.
			get
			{
				if (Supplier != null)
				{
					return Supplier.AccountsDepartment;
				}
				return null;
			}
		}
		[GarroraReportOptions(true, false, "Supplier Nominal Code")]
		[XPropertyDependency("Supplier", "SupplierNominalCode")]
		public string SupplierNominalCode
		{
			get
			{
				if (Supplier != null)
				{
					return Supplier.SupplierNominalCode;
				}
				return string.Empty;
			}
		}
		[GarroraReportOptions(true, false, "Supplier Address")]
		[XPropertyDependency("Supplier", "InvoiceAddressOneLine")]
		public string SupplierAddress
		{
			get
			{
				if (Supplier != null)
				{
					return Supplier.InvoiceAddressOneLine;
				}
				return string.Empty;
			}
		}
		/// <summary>
		/// Exposes the supplier's classification container under the Company classification table,
		/// and null when there is no supplier.
		/// </summary>
		[XFoxyClassificationContainer(eClassificationTableName.Company, "Supplier")]
		[XPropertyDependency("Supplier", "ClassificationContainer")]
		public TClassificationContainer CompanyClassificationContainer 
		{
			get
			{
				if (Supplier != null)
				{
					return Supplier.ClassificationContainer;
				}
				return null;
			}
		}
		[GarroraReportOptions(true, false, "Created By")]
		[XPropertyDependency("CreatedByUser", "DisplayName")]
		[XGroupable]
		public string CreatedByUserText
		{
			get
			{
				// Gives an empty string when no user matches AddedUserID.
				if (CreatedByUser != null) return CreatedByUser.DisplayName;
				else return "";
			}
		}
		/// <summary>
		/// A left join on AddedUserID that includes archived users.
		/// </summary>
		[XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XUser CreatedByUser { get; private set; }
		[XField("CategoryClassificationID")]
		public int CategoryClassificationID { get; private set; }

		[XPrecachedObjectProperty("CategoryClassificationID", "")]
		public XClassification CategoryClassification { get; private set; }
		[XGroupable]
		[GarroraReportOptions(true, false, "Category")]
		[XPropertyDependency("this", "CategoryClassificationID", "CategoryClassification")]
		public string CategoryString
		{
			get
			{
				if (CategoryClassification != null) return CategoryClassification.Description;
				return "";
			}
		}
		/// <summary>
		/// Joined through AddressGrouping rather than an address ID, which is why AddressString
		/// reads the current version of that address.
		/// </summary>
		[XForeignKey("Address", "ID", "AddressGrouping", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XAddress Address { get; private set; }

		[GarroraReportOptions(true, true, "Address")]
		[XPropertyDependency("Address", "CurrentVersionOfAddress_OneLine")]
		public string AddressString
		{
			get
			{
				// Uses CurrentVersionOfAddress_OneLine, while the delivery address below uses
				// AddressOneLine directly.
				if (Address != null) return Address.CurrentVersionOfAddress_OneLine;
				return string.Empty;
			}
		}
		/// <summary>
		/// Joined directly on DeliveryAddressID.
		/// </summary>
		[XForeignKey("Address", "ID", "DeliveryAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
		public XAddress DeliveryAddress { get; private set; }
		[GarroraReportOptions(true, true, "Delivery Address")]
		[XPropertyDependency("DeliveryAddress", "AddressOneLine")]
		public string DeliveryAddressString
		{
			get
			{
				if (DeliveryAddress != null) return DeliveryAddress.AddressOneLine;
				return string.Empty;
			}
		}
		#region EffectivePurchaseInvoiceLinkers variables
		/// <summary>
		/// Merges the three purchase invoice linker lists in fixed order (plain, then 1, then 2).
		/// It is null only when all three are null, and duplicates are kept.
		/// </summary>
		public List<XVPILinker> EffectivePurchaseInvoiceLinkers
		{
			get
			{
				if (!EffectivePurchaseInvoiceLinkers_CACHED)
				{
					// Reset to null so that the result stays null when none of the three lists was
					// loaded.
					_EffectivePurchaseInvoiceLinkers = null;
					if (PurchaseInvoiceLinkers != null ||
						PurchaseInvoiceLinkers1 != null ||
						PurchaseInvoiceLinkers2 != null)
					{
						_EffectivePurchaseInvoiceLinkers = new List<XVPILinker>();
						if (PurchaseInvoiceLinkers != null) _EffectivePurchaseInvoiceLinkers.AddRange(PurchaseInvoiceLinkers);
						if (PurchaseInvoiceLinkers1 != null) _EffectivePurchaseInvoiceLinkers.AddRange(PurchaseInvoiceLinkers1);
						if (PurchaseInvoiceLinkers2 != null) _EffectivePurchaseInvoiceLinkers.AddRange(PurchaseInvoiceLinkers2);
					}
					EffectivePurchaseInvoiceLinkers_CACHED = true;
				}
				return _EffectivePurchaseInvoiceLinkers;
			}
		}
		private List<XVPILinker> _EffectivePurchaseInvoiceLinkers = null;
		private bool EffectivePurchaseInvoiceLinkers_CACHED = false;
		#endregion
		[XForeignKey("VPILinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVPILinker> PurchaseInvoiceLinkers { get; private set; }
		[XForeignKey("VPILinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVPILinker> PurchaseInvoiceLinkers1 { get; private set; }
		[XForeignKey("VPILinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVPILinker> PurchaseInvoiceLinkers2 { get; private set; }
		#region ProjectNumber variables
		/// <summary>
		/// SQL Server reads project numbers from the first linker list and Access from lists 1 and
		/// 2; the merged list covers either case.
		/// </summary>
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "PurchaseInvoiceLinkers", "PIProjectNumber")]
		[XPropertyDependency(Core.eDatabaseType.Access, "PurchaseInvoiceLinkers1", "PIProjectNumber")]
		[XPropertyDependency(Core.eDatabaseType.Access, "PurchaseInvoiceLinkers2", "PIProjectNumber")]
		[GarroraReportOptions(true, true, "Project No")]
		public string ProjectNumber
		{
			get
			{
				if (!ProjectNumber_CACHED)
				{
					StringBuilder projectNumber = new StringBuilder();
					if (EffectivePurchaseInvoiceLinkers != null)
					{
						foreach (XVPILinker vplLinker in EffectivePurchaseInvoiceLinkers)
						{
                            // Linkers with a null or empty project number are skipped, so they add
                            // no stray separator.
                            if (!string.IsNullOrEmpty(vplLinker.PIProjectNumber))
                            {
                                // The separator goes before every number except the first; "P1",
                                // "" and "P2" give "P1" + MULTIPLE_SEPARATOR + "P2". Repeated
                                // numbers are not removed.
                                projectNumber.Append(projectNumber.Length == 0 ? vplLinker.PIProjectNumber.ToString() : MULTIPLE_SEPARATOR + vplLinker.PIProjectNumber.ToString());
                            }
						}
					}
					// The result is an empty string, not null, when there are no linkers or no
					// numbers.
					_ProjectNumber = projectNumber.ToString();
					ProjectNumber_CACHED = true;
				}
				return _ProjectNumber;
			}
		}

		private string _ProjectNumber;
		private bool ProjectNumber_CACHED = false;
		#endregion
		/// <summary>
		/// Same merge rule as the purchase invoice linkers: lists are taken in order, the result is
		/// null only when all three are null, and duplicates are kept.
		/// </summary>
		public List<XVJobLinker> EffectiveJobLinkers
		{
			get
			{
				if (!EffectiveJobLinkers_CACHED)
				{
					_EffectiveJobLinkers = null;
					if (JobLinkers != null ||
						JobLinkers1 != null ||
						JobLinkers2 != null)
					{
						_EffectiveJobLinkers = new List<XVJobLinker>();
						if (JobLinkers != null) _EffectiveJobLinkers.AddRange(JobLinkers);
						if (JobLinkers1 != null) _EffectiveJobLinkers.AddRange(JobLinkers1);
						if (JobLinkers2 != null) _EffectiveJobLinkers.AddRange(JobLinkers2);
					}
					EffectiveJobLinkers_CACHED = true;
				}
				return _EffectiveJobLinkers;
			}
		}
		private List<XVJobLinker> _EffectiveJobLinkers = null;
		private bool EffectiveJobLinkers_CACHED = false;
		[XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVJobLinker> JobLinkers { get; private set; }
		[XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVJobLinker> JobLinkers1 { get; private set; }
		[XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVJobLinker> JobLinkers2 { get; private set; }
		#region JobNumber variables
		/// <summary>
		/// Dependencies are split by database type in the same way as ProjectNumber.
		/// </summary>
		[GarroraReportOptions(true, false, "Job Number/s")]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "JobLinkers", "JobNumber", "JobID")]
		[XPropertyDependency(Core.eDatabaseType.Access, "JobLinkers1", "JobNumber", "JobID")]
		[XPropertyDependency(Core.eDatabaseType.Access, "JobLinkers2", "JobNumber", "JobID")]
		public string JobNumber
		{
			get
			{
				if (!JobNumber_CACHED)
				{
					if (EffectiveJobLinkers != null)
					{
						// Records each JobID already handled, so a job reached through several
						// linkers is listed once.
						Dictionary<int, bool> dict = new Dictionary<int, bool>();
						StringBuilder jobNumber = new StringBuilder();
						for (int i = 0; i < EffectiveJobLinkers.Count; i++)
						{
							XVJobLinker vjLinker = EffectiveJobLinkers[i];
							// Linkers for JobIDs 5, 5 and 7 with numbers "A", "A" and "B" give "A"
							// + MULTIPLE_SEPARATOR + "B".
							if (!dict.ContainsKey(vjLinker.JobID))
							{
								if (vjLinker.JobNumber != null)
								{
									jobNumber.Append(jobNumber.Length == 0 ? vjLinker.JobNumber.ToString() : MULTIPLE_SEPARATOR + vjLinker.JobNumber.ToString());
								}
								// The JobID is recorded even when its JobNumber is null, so a
								// later linker with the same JobID is skipped whatever number it
								// carries.
								dict.Add(vjLinker.JobID, true);
							}
						}
						// Assigned only when the merged list exists; without linkers the property
						// returns null rather than an empty string.
						_JobNumber = jobNumber.ToString();
					}
					JobNumber_CACHED = true;
				}
				return _JobNumber;
			}
		}

		private string _JobNumber;
		private bool JobNumber_CACHED = false;
		#endregion
		#region PONumber variables
		[GarroraReportOptions(true, false, "PO No/s")]
		[XGroupable]
		[XPropertyDependency(Core.eDatabaseType.SQLServer, "POLinkers.PurchaseOrder", "PONumber")]
		[XPropertyDependency(Core.eDatabaseType.Access, "POLinkers1.PurchaseOrder", "PONumber")]
		[XPropertyDependency(Core.eDatabaseType.Access, "POLinkers2.PurchaseOrder", "PONumber")]
		public string PONumber
		{
			get
			{
				if (!PONumber_CACHED)
				{
					StringBuilder poNumber = new StringBuilder();
					if (EffectivePOLinkers != null)
					{

						foreach (XVPOLinker vpoLinker in EffectivePOLinkers)
						{
							// Linkers without a loaded PurchaseOrder are skipped. Order numbers
							// are not de-duplicated, so a purchase order linked twice appears
							// twice.
							if (vpoLinker.PurchaseOrder != null)
							{
								poNumber.Append(poNumber.Length == 0 ? vpoLinker.PurchaseOrder.PONumber.ToString() : MULTIPLE_SEPARATOR + vpoLinker.PurchaseOrder.PONumber.ToString());
							}
						}
					}
					// Empty string when nothing was appended.
					_PONumber = poNumber.ToString();
					PONumber_CACHED = true;
				}
				return _PONumber;
			}
		}

		private string _PONumber;
		private bool PONumber_CACHED = false;
		#endregion

		/// <summary>
		/// Same merge rule as the other linker families: lists in order, null only when all three
		/// are null.
		/// </summary>
		public List<XVPOLinker> EffectivePOLinkers
		{
			get
			{
				if (!EffectivePOLinkers_CACHED)
				{
					_EffectivePOLinkers = null;
					if (POLinkers != null ||
						POLinkers1 != null ||
						POLinkers2 != null)
					{
						_EffectivePOLinkers = new List<XVPOLinker>();
						if (POLinkers != null) _EffectivePOLinkers.AddRange(POLinkers);
						if (POLinkers1 != null) _EffectivePOLinkers.AddRange(POLinkers1);
						if (POLinkers2 != null) _EffectivePOLinkers.AddRange(POLinkers2);
					}
					EffectivePOLinkers_CACHED = true;
				}
				return _EffectivePOLinkers;
			}
		}
		private List<XVPOLinker> _EffectivePOLinkers = null;
		private bool EffectivePOLinkers_CACHED = false;
		[XForeignKey("VPOLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVPOLinker> POLinkers { get; private set; }
		[XForeignKey("VPOLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVPOLinker> POLinkers1 { get; private set; }
		[XForeignKey("VPOLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[PurchaseCredit]|ID", eXReadOption.NONE_UseWithCare)]
		public List<XVPOLinker> POLinkers2 { get; private set; }
		#region Accepted variables
		/// <summary>
		/// True only when there is at least one item and every item is accepted.
		/// </summary>
		[GarroraReportOptions(true, false)]
		[XPropertyDependency("Items", "Accepted")]
		public bool Accepted
		{
			get
			{
				if (!Accepted_CACHED)
				{
					_Accepted = false;
					// A credit with a null or empty item list counts as not accepted, so an empty
					// credit never reads as accepted.
					if (Items != null && Items.Count > 0)
					{
						_Accepted = true;
						foreach (XPurchaseCreditItem pcItem in Items)
						{
							if (!pcItem.Accepted)
							{
								_Accepted = false;
								break;
							}
						}
					}
					Accepted_CACHED = true;
				}
				return _Accepted;
			}
		}
		private bool _Accepted;
		private bool Accepted_CACHED = false;
		#endregion

		/// <summary>
		/// Items are joined on their PurchaseCreditID column to this ID and are filled by
		/// BuildResultSpecific.
		/// </summary>
		[XForeignKey("PurchaseCreditItem", "PurchaseCreditID", "ID")]
		public List<XPurchaseCreditItem> Items { get; private set; }

		#region ItemsTaxCode variables
		[GarroraReportOptions(true, false, "Item Tax Code/s")]
		[XPropertyDependency("Items", "TaxCode_Code")]
		public string ItemsTaxCode
		{
			get
			{
				if (!ItemsTaxCode_CACHED)
				{
					// Keeps the distinct tax codes in the order first seen. Items with codes 1, 2
					// and 1 give "1" + MULTIPLE_SEPARATOR + "2".
					List<string> taxCodes = new List<string>();
					if (Items != null)
					{
						foreach (XPurchaseCreditItem pcItem in Items)
						{
							// The check is on TaxCode, while the text comes from TaxCode_Code;
							// items without a tax code add nothing.
							if (pcItem.TaxCode != null)
							{
								if (!taxCodes.Contains(pcItem.TaxCode_Code.ToString()))
								{
									taxCodes.Add(pcItem.TaxCode_Code.ToString());
								}
							}
						}
					}
					// Empty string when no item has a tax code.
					StringBuilder taxCodeSB = new StringBuilder();
					if (taxCodes.Count > 0)
					{
						bool first = true;
						foreach (string taxCode in taxCodes)
						{
							if (first)
							{
								taxCodeSB.Append(taxCode);
							}
							else
							{
								taxCodeSB.Append(MULTIPLE_SEPARATOR);
								taxCodeSB.Append(taxCode);
							}
							first = false;
						}
					}
					_ItemsTaxCode = taxCodeSB.ToString();
					ItemsTaxCode_CACHED = true;
				}
				return _ItemsTaxCode;
			}
		}

		private string _ItemsTaxCode;
		private bool ItemsTaxCode_CACHED = false;
		#endregion
		#region ItemsNominalCode variables
		[GarroraReportOptions(true, false, "Item Nominal/s")]
		[XPropertyDependency("Items", "SageNominalCode")]
		public string ItemsNominalCode
		{
			get
			{
				if (!ItemsNominalCode_CACHED)
				{
					// Collects the distinct non-empty nominal codes in the order first seen and
					// joins them with MULTIPLE_SEPARATOR.
					List<string> nominalCodes = new List<string>();
					if (Items != null)
					{
						foreach (XPurchaseCreditItem pcItem in Items)
						{
							if (!string.IsNullOrEmpty(pcItem.SageNominalCode) && !nominalCodes.Contains(pcItem.SageNominalCode))
							{
								nominalCodes.Add(pcItem.SageNominalCode);
							}
						}
					}
					// The backing field is assigned only when a code exists, so a new object with
					// no nominal codes returns null rather than an empty string.
					if (nominalCodes.Count > 0)
					{
						StringBuilder nominalCodeSB = new StringBuilder();
						bool first = true;
						foreach (string nominalCode in nominalCodes)
						{
							if (first)
							{
								nominalCodeSB.Append(nominalCode);
							}
							else
							{
								nominalCodeSB.Append(MULTIPLE_SEPARATOR);
								nominalCodeSB.Append(nominalCode);
							}
							first = false;
						}
						_ItemsNominalCode = nominalCodeSB.ToString();
					}
				}
				return _ItemsNominalCode;
			}
		}

		private string _ItemsNominalCode;
		private bool ItemsNominalCode_CACHED = false;
		#endregion
		#region ItemsDeptCode variables
		[GarroraReportOptions(true, false, "Item Dept/s")]
		[XPropertyDependency("Items", "AccountsDepartment")]
		public string ItemsDeptCode
		{
			get
			{
				if (!ItemsDeptCode_CACHED)
				{
					// Every item's department is included, 0 among them, so items with departments
					// 1, 0 and 1 give "1" + MULTIPLE_SEPARATOR + "0".
					List<int> deptCodes = new List<int>();
					if (Items != null)
					{
						foreach (XPurchaseCreditItem pcItem in Items)
						{
							if (!deptCodes.Contains(pcItem.AccountsDepartment))
							{
								deptCodes.Add(pcItem.AccountsDepartment);
							}
						}
					}
					// As with nominal codes, the backing field is assigned only when there is at
					// least one item, so a missing or empty item list leaves it null.
					if (deptCodes.Count > 0)
					{
						StringBuilder deptCodeSB = new StringBuilder();
						bool first = true;
						foreach (int deptCode in deptCodes)
						{
							if (first)
							{
								deptCodeSB.Append(deptCode);
							}
							else
							{
								deptCodeSB.Append(MULTIPLE_SEPARATOR);
								deptCodeSB.Append(deptCode);
							}
							first = false;
						}
						_ItemsDeptCode = deptCodeSB.ToString();
					}
				}
				return _ItemsDeptCode;
			}
		}

		private string _ItemsDeptCode;
		private bool ItemsDeptCode_CACHED = false;
		#endregion
		#region Privates
		/// <summary>
		/// Fills the joined singletons and lists for the given path. The third argument of each
		/// call is one of the property names declared above. Notes is not read here, because it
		/// comes through its precached-list attribute; Notes_FORPRELOAD is read instead.
		/// </summary>
		internal override void BuildResultSpecific(string path, XStuff stuff)
		{
			ReadSingleton<XPurchaseCredit, XCompany>(path, stuff, "Supplier");
			ReadSingleton<XPurchaseCredit, XUser>(path, stuff, "CreatedByUser");
			ReadSingleton<XPurchaseCredit, XAddress>(path, stuff, "Address");
			ReadSingleton<XPurchaseCredit, XAddress>(path, stuff, "DeliveryAddress");
			ReadList<XPurchaseCredit, XPrintRecord>(path, stuff, "PrintRecords");
			ReadList<XPurchaseCredit, XNote>(path, stuff, "Notes_FORPRELOAD");
			ReadList<XPurchaseCredit, XClassificationLink>(path, stuff, "ClassificationLinks");
            ReadList<XPurchaseCredit, XPurchaseCreditItem>(path, stuff, "Items");
            // All three variants of each linker family are read, so the Effective* merges find
            // whichever lists the database type supplies.
            ReadList<XPurchaseCredit, XVJobLinker>(path, stuff, "JobLinkers");
			ReadList<XPurchaseCredit, XVJobLinker>(path, stuff, "JobLinkers1");
			ReadList<XPurchaseCredit, XVJobLinker>(path, stuff, "JobLinkers2");
			ReadList<XPurchaseCredit, XVPOLinker>(path, stuff, "POLinkers");
			ReadList<XPurchaseCredit, XVPOLinker>(path, stuff, "POLinkers1");
			ReadList<XPurchaseCredit, XVPOLinker>(path, stuff, "POLinkers2");
			ReadList<XPurchaseCredit, XVPILinker>(path, stuff, "PurchaseInvoiceLinkers");
			ReadList<XPurchaseCredit, XVPILinker>(path, stuff, "PurchaseInvoiceLinkers1");
			ReadList<XPurchaseCredit, XVPILinker>(path, stuff, "PurchaseInvoiceLinkers2");
		}
		/// <summary>
		/// Copies plain columns into properties by matching each field's FieldName, reading the
		/// value at that field's Ordinal in the reader.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
		{
			foreach (var field in nonXBaseFieldItems)
			{
				// Field names with no case are ignored, so a column added to the query without a
				// case here is not stored.
				switch (field.FieldName)
				{
					case "CreditRef":
						// Each call gets the property's current value together with the raw column
						// value, and the result replaces the property.
						CreditRef = XAssignValue(CreditRef, dr[field.Ordinal]); 
						break;
					case "CurrencyID":
						CurrencyID = XAssignValue(CurrencyID, dr[field.Ordinal]); 
						break;
					case "ExchangeRate":
						ExchangeRate = XAssignValue(ExchangeRate, dr[field.Ordinal]); 
						break;
					case "TotalNett":
						// The TotalNett column feeds Total, which the native nett and gross totals
						// then read.
						Total = XAssignValue(Total, dr[field.Ordinal]); 
						break;
					case "TotalTax":
						TotalTax = XAssignValue(TotalTax, dr[field.Ordinal]); 
						break;
					case "CreditDate":
						CreditDate = XAssignValue(CreditDate, dr[field.Ordinal]); 
						break;
					case "PostedAccounts":
						// Stored as an int; the PostedAccounts bool is derived from it.
						PostedAccounts_int = XAssignValue(PostedAccounts_int, dr[field.Ordinal]); 
						break;
					case "PostedAccountsDate":
						PostedAccountsDate = XAssignValue(PostedAccountsDate, dr[field.Ordinal]); 
						break;
					case "Title":
						Title = XAssignValue(Title, dr[field.Ordinal]); 
						break;
					case "CategoryClassificationID":
						CategoryClassificationID = XAssignValue(CategoryClassificationID, dr[field.Ordinal]); 
						break;
					case "Carriage":
						Carriage = XAssignValue(Carriage, dr[field.Ordinal]); 
						break;
					case "CarriageTaxCodeID":
						CarriageTaxCodeID = XAssignValue(CarriageTaxCodeID, dr[field.Ordinal]); 
						break;
					case "CarriageTaxAmount":
						CarriageTaxAmount = XAssignValue(CarriageTaxAmount, dr[field.Ordinal]); 
						break;
					case "AccountsDescription":
						AccountsDescription = XAssignValue(AccountsDescription, dr[field.Ordinal]);
						break;
					case "OurRef":
						OurRef = XAssignValue(OurRef, dr[field.Ordinal]);
						break;
					case "RoundItemTax":
						RoundItemTax = XAssignValue(RoundItemTax, dr[field.Ordinal]);
						break;
				}
			}
		}
		#endregion
	}
}
