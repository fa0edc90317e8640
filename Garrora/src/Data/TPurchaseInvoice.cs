/*
 * Models one purchase invoice: it loads a PurchaseInvoice row into private fields and exposes them
 * through properties that call propertyChangeChecks first and afterPropertyChanged after. Lines,
 * documents, action lists, classifications, linked orders, credits and jobs load on first read and
 * stay in fields guarded by *_CACHED flags, and UpdateSpecific writes the header and then every
 * loaded child list. Setters for carriage, carriage tax code and rate, rounding mode and line
 * changes keep the stored tax total in step through RecalcCarriageTax and RefreshTotalTax. Posting
 * to an accounts package takes two steps: AsAccountingInvoice (or AsQBOAccountingInvoice) maps the
 * header, addresses, currency, carriage and lines into an IInvoice for the provider, and
 * CheckForAccounts then validates that IInvoice against the provider selected in settings,
 * creating a missing supplier when settings allow. The static GetList overloads build SQL text and
 * read it through GetListSQL, which drops repeated IDs.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data.Common;
using System.Linq;
using System.Text;
using System.Xml;

using Core;
using Core.Exceptions;

using Garrora.Accounting;
using Garrora.Accounting.Interfaces;
using Garrora.Accounting.Providers.Sage50;
using Garrora.Accounting.Providers.Sage200;
using Garrora.Accounting.Providers.Xero;
using Garrora.Accounting.Providers.XeroShared;
using Garrora.Accounting.Providers.Xero.Helpers;
using Garrora.Accounting.Providers.Xero.Enums;
using Garrora.Accounting.Providers.Xero.Exceptions;
using Garrora.Accounting.Providers.Xero2;
using Garrora.Accounting.Providers.Xero2.Helpers;
using Garrora.Accounting.Providers.QuickBooksOnline;
using Garrora.Interfaces;
using Garrora.Utilities;
using AccountingCheckInfo = Garrora.Data.TInvoice.AccountingCheckInfo;

namespace Garrora.Data
{
	/// <summary>
	/// Each Has* interface gives shared code a way into this invoice's notes, documents, links,
	/// calls, signatures and purchase credits; most of those members are lazy loaders lower down
	/// that share the cache-flag pattern.
	/// </summary>
	public class TPurchaseInvoice : TBase, IAccountingInvoiceObject, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasActionLists, IHasCurrency, IHasCompany, IHasUserDeliveryAddress, IHasPurchaseOrders, IObjectLinkDescription, IIsGenericSearchable, IPrintable, IHasJobSheets, IHasCalls, IHasSignatures, IHasPurchaseCredits, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields
	{
		// Column names of the PurchaseInvoice table, for SQL built from them.
		public const string DBFIELDNAME_AccountsDescription = "AccountsDescription";
		public const string DBFIELDNAME_AddedUserID = "AddedUserID";
		public const string DBFIELDNAME_AddressGrouping = "AddressGrouping";
		public const string DBFIELDNAME_Carriage = "Carriage";
		public const string DBFIELDNAME_CarriageTaxAmount = "CarriageTaxAmount";
		public const string DBFIELDNAME_CarriageTaxCodeID = "CarriageTaxCodeID";
		public const string DBFIELDNAME_CategoryClassificationID = "CategoryClassificationID";
		public const string DBFIELDNAME_CompanyID = "CompanyID";
		public const string DBFIELDNAME_CurrencyID = "CurrencyID";
		public const string DBFIELDNAME_DeliveryAddressID = "DeliveryAddressID";
		public const string DBFIELDNAME_DueDate = "DueDate";
		public const string DBFIELDNAME_ExchangeRate = "ExchangeRate";
		public const string DBFIELDNAME_ID = "ID";
		public const string DBFIELDNAME_InvoiceDate = "InvoiceDate";
		public const string DBFIELDNAME_InvoiceRef = "InvoiceRef";
		public const string DBFIELDNAME_OurRef = "OurRef";
		public const string DBFIELDNAME_PostedAccounts = "PostedAccounts";
		public const string DBFIELDNAME_PostedAccountsDate = "PostedAccountsDate";
		public const string DBFIELDNAME_RoundItemTax = "RoundItemTax";
		public const string DBFIELDNAME_Title = "Title";
		public const string DBFIELDNAME_TotalNett = "TotalNett";
		public const string DBFIELDNAME_TotalTax = "TotalTax";

		#region Fields

		/// <summary>
		/// ID of the delivery address row. The DeliveryAddress getter loads only when this is above
		/// zero, and assigning a null DeliveryAddress stores -1 here.
		/// </summary>
		private int _DeliveryAddressID;
		/// <summary>
		/// Only the UseUserDeliveryAddress setter writes this field. The second address pass in
		/// UpdateSpecific tests it, while the property getter works out its answer from the
		/// address's ForeignTable.
		/// </summary>
		private bool _UseUserDeliveryAddress;
		/// <summary>
		/// Grouping key of the supplier's address; Address loads the most recent TAddress for it,
		/// and UpdateSpecific stores it in the AddressGrouping column.
		/// </summary>
		private int _AddressGrouping;
		private int _CompanyID;
		private string _Title;
		private string _Description;
		private DateTime? _InvoiceDate;
		private string _InvoiceRef;
		private string _OurRef;
		private int _CurrencyID;
		private decimal _ExchangeRate;
		private DateTime _ExchangeRateDate;
		/// <summary>
		/// Last net total worked out by TotalNettCalculated (live lines plus carriage).
		/// UpdateSpecific copies it into _TotalStored once the header row has been built, so the
		/// two match after a save.
		/// </summary>
		private decimal _TotalCalculated;
		/// <summary>
		/// Net total as read from the TotalNett column. Reports and the native-currency conversions
		/// read this saved figure, not a fresh sum, so it trails unsaved edits.
		/// </summary>
		private decimal _TotalStored;
		/// <summary>
		/// Tax total loaded from TotalTax. RefreshTotalTax rebuilds it, and TotalTaxStored and
		/// TotalTaxCalculated both read and write this one field.
		/// </summary>
		private decimal _TotalTaxStored;
		private decimal _Carriage;
		private int _CarriageTaxCodeID;
		private decimal _CarriageTaxRate;
		/// <summary>
		/// Carriage tax to 2 places, paired with the field below, which RecalcCarriageTax fills to
		/// 6 places; a direct CarriageTaxAmount assignment puts the same value in both.
		/// </summary>
		private decimal _CarriageTax;
		private decimal _CarriageTaxNotRounded;
		private int _CategoryClassificationID;
		/// <summary>
		/// Read from and written to the database column CarriageNominalCode2, not a column named
		/// after the property.
		/// </summary>
		private string _CarriageNominalCode;
		private bool _PostedAccounts;
		private DateTime? _PostedAccountsDate;
		private DateTime? _DueDate;
		private string _AccountsDescription;
		private string _Sage200CarriageCostCentre;
		private string _Sage200CarriageDept;
		/// <summary>
		/// Document list loaded with the extra false argument to TDocument.GetList. It is kept
		/// apart from _DocumentsIncludingDeleted, and UpdateSpecific saves it in a loop of its own.
		/// </summary>
		private List<TDocument> _DocumentsNoDataIncludingDeleted;
		/// <summary>
		/// Each *_CACHED flag says whether the field beside it holds a loaded value. A getter loads
		/// when its flag is false and then sets it, and code elsewhere clears a flag to force a
		/// reload on the next read.
		/// </summary>
		[GarroraCacheFlag]
		public bool Documents_No_Data_CACHED;
		private TClassification _CategoryClassification;
		[GarroraCacheFlag]
		public bool CategoryClassification_CACHED;
		private TTaxCode _CarriageTaxCode;
		[GarroraCacheFlag]
		public bool CarriageTaxCode_CACHED;
		private TUser _CreatedByUser;
		[GarroraCacheFlag]
		public bool CreatedByUser_CACHED;
		private List<TActionList> _ActionLists;
		[GarroraCacheFlag]
		public bool ActionLists_CACHED;
		private TClassificationContainer _ClassificationContainer;
		[GarroraCacheFlag]
		public bool ClassificationContainer_CACHED;
		private bool _RoundItemTax_Set;
		/// <summary>
		/// When true, tax totals add each line's 2-place TaxAmount. When false they add the
		/// unrounded amounts and round only the final sum, which can differ by a penny or more.
		/// </summary>
		private bool _RoundItemTax;
		private string _CompanyAccountCode;
		[GarroraCacheFlag]
		public bool CompanyAccountCode_CACHED;
		private TCompany _Company;
		[GarroraCacheFlag]
		public bool Company_CACHED;
		private TAddress _Address;
		[GarroraCacheFlag]
		public bool Address_CACHED;
		private TAddress _DeliveryAddress;
		[GarroraCacheFlag]
		public bool DeliveryAddress_CACHED;
		private List<TPurchaseOrder> _PurchaseOrders;
		[GarroraCacheFlag]
		public bool PurchaseOrders_CACHED;
		private List<TPurchaseCredit> _PurchaseCredits;
		[GarroraCacheFlag]
		public bool PurchaseCredits_CACHED;
		private List<TJob> _Jobs;
		[GarroraCacheFlag]
		public bool Jobs_CACHED;
		private List<TDocument> _DocumentsIncludingDeleted;
		[GarroraCacheFlag]
		public bool Documents_CACHED;
		/// <summary>
		/// Every line, including those marked InMemoryDeleted. Items and the totals filter those
		/// out, while UpdateSpecific walks this whole list so that marked lines which were saved
		/// before get deleted.
		/// </summary>
		private List<TPurchaseInvoiceItem> _Items_IncludingDeleted;
		[GarroraCacheFlag]
		public bool Items_IncludingDeleted_CACHED;
		[GarroraCacheFlag]
		public bool Calls_CACHED;
		private List<TCall> _Calls;

		#endregion

		#region Constructors

		/// <summary>
		/// An ID of -1 builds an empty object without any database read; callers then call Add, as
		/// CreateCopy does, to turn it into a new record.
		/// </summary>
		public TPurchaseInvoice() : this(-1) { }

		public TPurchaseInvoice(int ItemID)
			: this(ItemID, eReadOptions.Archived)
		{
		}

		/// <summary>
		/// Sets the table name on the instance before the read, so ReadDatabase and later saves use
		/// this type's table.
		/// </summary>
		public TPurchaseInvoice(int ItemID, eReadOptions opt)
			: base(ItemID, opt)
		{
			_databaseTableName = DatabaseTableName;
			// IDs of zero or below skip the read and leave every field at its default value.
			if (ItemID > 0)
			{
				ReadDatabase();
			}
		}
		#endregion

		#region "Standard Stuff"

		/// <summary>
		/// Both names come from the shared metadata map keyed by this type, so the table name is
		/// not written out in this class; the SQL in GetList(companyID, ...) and GetNextPINumber
		/// still names PurchaseInvoice literally.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPurchaseInvoice)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TPurchaseInvoice)].FriendlyName;

		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		/// <summary>
		/// Shows the supplier's invoice reference as the display name; the setter ignores any value
		/// assigned.
		/// </summary>
		public override string DisplayName
		{
			get { return InvoiceRef; }
			set { }
		}

		#endregion

		#region "Methods"

		/// <summary>
		/// Builds and saves a new invoice dated today for the same supplier, addresses, carriage,
		/// currency, notes, category and live lines. Add runs first, so the create-privilege check
		/// and SetDefaultValues apply, and the copied values then replace those defaults.
		/// </summary>
		public TPurchaseInvoice CreateCopy()
		{
			TPurchaseInvoice retInv = new TPurchaseInvoice();
			retInv.Add();
			retInv.SomethingChanged = true;
			retInv.InvoiceDate = DateTime.Today;
			retInv.CompanyID = CompanyID;
			retInv.DeliveryAddressID = DeliveryAddressID;
			retInv.AddressGrouping = AddressGrouping;
			
			retInv.Carriage = Carriage;
			retInv.CarriageTaxCodeID = CarriageTaxCodeID;
			retInv.CarriageNominalCode = CarriageNominalCode;

			// Assigning Currency also takes that currency's current exchange rate and rate date,
			// so the copy gets today's rate rather than the source invoice's rate.
			retInv.Currency = Currency;
			retInv.AccountsDescription = AccountsDescription;

			retInv.Notes = Notes;
			retInv.CategoryClassificationID = CategoryClassificationID;

			// Lines marked InMemoryDeleted are skipped. Each copy goes through AddItem, which sets
			// its parent, gives it the next ItemOrder and refreshes the tax total; line tax
			// amounts are not copied.
			foreach (TPurchaseInvoiceItem item in Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
			{
				TPurchaseInvoiceItem newItem = new TPurchaseInvoiceItem();
				retInv.AddItem(newItem);

				newItem.Description = item.Description;
				newItem.TaxCodeID = item.TaxCodeID;

				newItem.PartReference = item.PartReference;
				newItem.PriceEach = item.PriceEach;
				newItem.UnitOfPurchase = item.UnitOfPurchase;
				newItem.Quantity = item.Quantity;
				newItem.Discount = item.Discount;

				// Nominal code by CopyNominalMode: CopyLatestFromProductOrCopyFromItem takes the
				// product's current purchase nominal when there is one and otherwise the line's
				// own code; CopyFromItem always takes the line's code; any other mode leaves the
				// new line's code unset.
				if (Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem && item.Product != null && !String.IsNullOrEmpty(item.Product.PurchaseNominalCode))
				{
					newItem.SageNominalCode = item.Product.PurchaseNominalCode;
				}
				else if (Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem || Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyFromItem)
				{
					newItem.SageNominalCode = item.SageNominalCode;
				}
			}

			// One Update saves the header and the new lines; UpdateSpecific writes the lines after
			// the header, so they are saved with the new invoice ID.
			retInv.Update();
			return retInv;
		}

		/// <summary>
		/// Returns the highest PINumber among rows that are not deleted or archived, plus one. An
		/// empty result gives 0 + 1 = 1, and any exception also falls back to 1.
		/// </summary>
		public int GetNextPINumber()
		{
			int i;
			try
			{
				int? result = Sql.ExecuteGetFirstValue(Sql.Format("select max(PINumber) from PurchaseInvoice where 1=1 {!deleted} {!archived} "));
				i = (int)(result!=null ? result : 0);
			}
			catch { i = 0; }

			return ++i;
		}

		/// <summary>
		/// Same rows as GetListSQL, copied into a TSuperBase list for callers that search across
		/// types.
		/// </summary>
		public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
			List<TSuperBase> retItems = new List<TSuperBase>();

			List<TPurchaseInvoice> results = GetListSQL(SQL);
			foreach (TPurchaseInvoice item in results)
			{
				retItems.Add(item);
			}

			return retItems;
		}

		/// <summary>
		/// Returns a list of all items in the table that have the same parent company and address grouping as defined
		/// </summary>
		public static List<TPurchaseInvoice> GetList()
		{
			return TPurchaseInvoice.GetList(null, null,eReadOptions.Active);
		}

		/// <summary>
		/// Returns a list of all items in the table that have the same parent company and address grouping as defined
		/// </summary>
		public static List<TPurchaseInvoice> GetList(eReadOptions readOptions)
		{
			return TPurchaseInvoice.GetList(null, null, readOptions);
		}

		/// <summary>
		/// Returns only the rows flagged archived or deleted, which the active lists leave out.
		/// </summary>
		public static List<TPurchaseInvoice> GetArchivedAndDeleted()
		{
			return GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}",DatabaseTableName));
		}

		/// <summary>
		/// Returns a list of all items in the table that have the same parent company and address grouping as defined
		/// </summary>
		public static List<TPurchaseInvoice> GetList(int? companyID, int? addressGrouping)
		{
			return GetList(companyID, addressGrouping, eReadOptions.Active);
		}

		/// <summary>
		/// Both bounds are inclusive and are formatted as date-and-time literals for the current
		/// database, then joined into the SQL text.
		/// </summary>
		public static List<TPurchaseInvoice> GetList(DateTime startDate, DateTime endDate)
		{		
			string sqlStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
			string sqlEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
			
			// The comparison uses the full timestamp, so an end bound at midnight leaves out rows
			// stamped later that same day.
			string sql = "select * FROM {0} WHERE [InvoiceDate]>="+sqlStartDate+" AND [InvoiceDate]<="+sqlEndDate+"{!dad} ";
			return GetListSQL(Sql.Format(sql,DatabaseTableName));
		}

		/// <summary>
		/// Unposted means PostedAccounts is false or NULL, so rows never marked either way count as
		/// unposted.
		/// </summary>
		public static List<TPurchaseInvoice> GetList(bool onlyUnposted)
		{
			string sql;
			if (onlyUnposted)
			{
				sql = Sql.Format("select * from {0} where ([PostedAccounts] IS NULL OR [PostedAccounts]={false}) {!dad} ", DatabaseTableName);
			}
			else
			{
				sql = Sql.Format("select * from {0} where 1=1 {!dad} ", DatabaseTableName);
			}
			return GetListSQL(sql);
		}

		/// <summary>
		/// Combines the unposted filter and the inclusive date range from the overloads above; both
		/// bounds are full timestamps.
		/// </summary>
		public static List<TPurchaseInvoice> GetList(DateTime startDate, DateTime endDate, bool onlyUnposted)
		{
			string sqlStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
			string sqlEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);


			string sql;
			if (onlyUnposted)
			{
				sql = Sql.Format("select * from {0} where ([PostedAccounts] IS NULL OR [PostedAccounts]={false}) AND [InvoiceDate]>=" + sqlStartDate + " AND [InvoiceDate]<=" + sqlEndDate + " {!dad}", DatabaseTableName);
			}
			else
			{
				sql = Sql.Format("select * from {0} where [InvoiceDate]>=" + sqlStartDate + " AND [InvoiceDate]<=" + sqlEndDate + " {!dad}", DatabaseTableName);
			}
			return GetListSQL(sql);
		}

		/// <summary>
		/// With neither filter given, every row is listed; each filter that has a value adds one
		/// AND clause. Only eReadOptions.Active appends the {!dad} token for Sql.Format, so other
		/// read options add no further clause.
		/// </summary>
		public static List<TPurchaseInvoice> GetList(int? companyID, int? addressGrouping, eReadOptions readOptions)
		{
			string SQL = "";
			if ((companyID.HasValue) || (addressGrouping.HasValue))
			{
				SQL = "select PurchaseInvoice.* from PurchaseInvoice ";
				SQL += "where 1=1 ";

				if (companyID.HasValue)
				{
					SQL += "and CompanyID = " + companyID.ToString() + " ";
				}

				if (addressGrouping.HasValue)
				{
					SQL += "and AddressGrouping = " + addressGrouping.ToString() + " ";
				}

				if (readOptions == eReadOptions.Active)
				{
					SQL += " {!dad} ";
				}

				SQL = Sql.Format(SQL,true, "[PurchaseInvoice]");
			}
			else
			{
				SQL = "select * FROM PurchaseInvoice WHERE 1=1 ";
				if (readOptions == eReadOptions.Active)
				{
					SQL += "{!dad} ";
				}
				SQL = Sql.Format(SQL,true, "[PurchaseInvoice]");
			}
			return GetListSQL(SQL);
		}

		public static List<TPurchaseInvoice> GetListByLocation(int addressID)
		{
			return
				GetListSQL(Sql.Format("select PurchaseInvoice.* from AddressLink, TPurchaseInvoice " + 
										   "where AddressLink.ForeignTable = '[PurchaseInvoice]' " +
										   "and AddressLink.AddressID = " + addressID.ToString() + " " +
										   "and TPurchaseInvoice.ID = AddressLink.ForeignID " +
										   " {!deleted} {!archived} {!draft} ",true,"[TPurchaseInvoice]"));
		}

		/// <summary>
		/// DISTINCT keeps one row per invoice when several of its lines use the product. The {!dad}
		/// token is expanded once for the invoice table and once for the item table, and both are
		/// appended after the WHERE clause.
		/// </summary>
		public static List<TPurchaseInvoice> GetListByProduct(int productID)
		{
			string SQL = "";
			SQL = "select DISTINCT PurchaseInvoice.* FROM PurchaseInvoice INNER JOIN PurchaseInvoiceItem ON PurchaseInvoice.ID = PurchaseInvoiceItem.PurchaseInvoiceID";
			SQL += " WHERE PurchaseInvoiceItem.ProductID = {0} ";
			string draftText = Sql.Format("{!dad}",true, DatabaseTableName);
			string draftItemText = Sql.Format("{!dad}",true, TPurchaseInvoiceItem.DatabaseTableName);

			SQL = Sql.Format(SQL,true, DatabaseTableName,productID) + " " + draftText + " " + draftItemText;
			return GetListSQL(SQL);
		}

		/// <summary>
		/// Reads every row into a new object, skipping any row whose ID was already seen so join
		/// queries do not yield duplicates. GetListEnd runs in finally, so the reader is released
		/// even when loading throws.
		/// </summary>
		private static List<TPurchaseInvoice> GetListSQL(string SQL)
		{
			#region "Do SQL"
		
			List<int> retIDs = new List<int>();
			TPurchaseInvoice temp = new TPurchaseInvoice();

			List<TPurchaseInvoice> retItems = new List<TPurchaseInvoice>();


			DbContainer dbc = null;
			// -1 means no limit; a value of 0 or above would stop reading once that many invoices
			// were loaded.
			int Max = -1;
			try
			{
				dbc = GetListStart(SQL);
				int count = 0;
				while (dbc.dataReader.Read())
				{
					// The ID check runs before LoadData, so a repeated row costs only one lookup
					// in retIDs.
					if (!retIDs.Contains((int)dbc.dataReader["ID"]))
					{
						count++;
						temp = new TPurchaseInvoice();
						temp.LoadData(dbc.dataReader, false);
						retItems.Add(temp);
						if (count >= Max && Max >= 0)
						{
							break;
						}
						retIDs.Add((int)dbc.dataReader["ID"]);
					}
				}
			}
			finally
			{
				GetListEnd(dbc);
			}
			#endregion
			return retItems;
		}

		/// <summary>
		/// Cancels edited lines and deletes draft lines before the base cancel runs.
		/// </summary>
		public override void Cancel()
		{
			if (_Items_IncludingDeleted != null)
			{
				foreach (TPurchaseInvoiceItem item in _Items_IncludingDeleted)
				{
					if (item.SomethingChanged && !item.InMemoryDeleted)
					{
						item.Cancel();
					}
					if (item.IsDraft)
					{
						item.Delete( true, "Garrora.Data.TPurchaseInvoice.Cancel");
					}
				}
			}

			// A saved invoice drops its line cache so the next read reloads lines from the
			// database; a new record keeps its in-memory list.
			if (!_newRecord)
			{
				Items_IncludingDeleted_CACHED = false;
			}
			base.Cancel();
		}

		/// <summary>
		/// Draft invoices can always be edited; otherwise the user needs CanEditPurchaseInvoice.
		/// The NoRights error is passed to HandlePrivilgeError and reported as false, so callers
		/// such as AddItem can stop without an exception.
		/// </summary>
		public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
		{
			try
			{
				if (!IsDraft && !HasPrivs(TConst.ePriv.CanEditPurchaseInvoice))
				{
					throw new Core.Exceptions.NoRights("Cannot edit this Purchase Invoice, you do not have the correct privileges");
				}
				return true;
			}
			catch (NoRights ex)
			{
				HandlePrivilgeError(ex);
				return false;
			}
		}

		/// <summary>
		/// Throws NoRights before anything is deleted when the user lacks CanDeletePurchaseInvoice;
		/// DeleteMethod below tells the base class to use Archive for this type.
		/// </summary>
		public override void Delete()
		{
			if (!HasPrivs(TConst.ePriv.CanDeletePurchaseInvoice))
			{
				throw new Core.Exceptions.NoRights("Cannot delete this Purchase Invoice, you do not have the correct privileges");
			}
			base.Delete();
		}

		protected override eDeleteMethod DeleteMethod()
		{
			return eDeleteMethod.Archive;
		}

		/// <summary>
		/// The privilege check runs first, so nothing is created when it fails; defaults are
		/// applied after base.Add so they land on the new record.
		/// </summary>
		public override void Add()
		{
			if (!HasPrivs(TConst.ePriv.CanCreatePurchaseInvoice))
			{
				throw new Core.Exceptions.NoRights("Cannot create Purchase Invoice, you do not have the correct privileges");
			}
			base.Add();
			SetDefaultValues();
		}

		public override void Add(bool CreateDraft)
		{
			if (!HasPrivs(TConst.ePriv.CanCreatePurchaseInvoice))
			{
				throw new Core.Exceptions.NoRights("Cannot create Purchase Invoice, you do not have the correct privileges");
			}
			base.Add(CreateDraft);
			SetDefaultValues();
		}

		/// <summary>
		/// Fills rounding mode, accounts text, category, currency, carriage tax code and carriage
		/// nominal from settings. Called straight after Add, usually before a supplier is chosen.
		/// </summary>
		private void SetDefaultValues()
		{
			RoundItemTax = Settings.Tax.RoundVATPerItem;
			AccountsDescription = Settings.Accounts.SageL50.PIText;
			CategoryClassificationID = Settings.PurchaseInvoices.Defaults.DefaultCategoryID;
			// A supplier that loads supplies its currency and carriage VAT code; with no supplier
			// (CompanyID 0 or not found) the default currency and the system carriage tax code are
			// used.
			if (Company != null)
			{
				Currency = Company.Currency;
				CarriageTaxCodeID = TTaxCode.GetIDFromCode(Company.CarriageVATCode);
			}
			else
			{
				Currency = TCurrency.DefaultCurrency;
				CarriageTaxCodeID = TTaxCode.GetIDFromCode(Settings.Tax.CarriageTaxCode);
			}

			// Sage200 also requires integration to be enabled and sets cost centre and department;
			// the Xero branch tests only the provider setting, and every other provider falls back
			// to the SageL50 carriage nominal.
			if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
			{
				CarriageNominalCode = Settings.Accounts.Sage200.CarriagePurchaseNominal;
				Sage200CarriageCostCentre = Settings.Accounts.Sage200.CarriagePurchaseNominalCC;
				Sage200CarriageDept = Settings.Accounts.Sage200.CarriagePurchaseNominalDept;
			}
			else if (Settings.Accounts.Provider == AccountsProvider.Xero)
			{
				CarriageNominalCode = Settings.Accounts.Xero.CarriagePurchaseNominal;
			}
			else
			{
				CarriageNominalCode = Settings.Accounts.SageL50.CarriagePurchaseNominal;
			}
		}

		/// <summary>
		/// Saves the delivery address, then the header row, then lines, documents, action lists and
		/// classifications, in that order. The header stores the recomputed net total and the tax
		/// value returned by TotalTaxCalculated, which is the stored tax total.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			int versionNumber = VersionNumber;

			ArrayList info = new ArrayList();
			int recordID = 0;

			//Update Deliver Address if needed
			if (_DeliveryAddress != null)
			{
				// A separate delivery address owned by this invoice is saved before the header, so
				// the header can write its ID to DeliveryAddressID.
				if (UseUserDeliveryAddress)
				{
					if (_DeliveryAddress.SomethingChanged || _DeliveryAddress.InMemoryDeleted)
					{
						if (_DeliveryAddress.SomethingChanged && !_DeliveryAddress.InMemoryDeleted)
						{
							if (_DeliveryAddress.ID <= 0)
							{
								// A new address is added first to get an ID, then Update writes
								// its fields; an address marked deleted is only deleted if it was
								// saved before.
								_DeliveryAddress.Add_WithoutSiteRef(false);
							}
							_DeliveryAddress.Update();
						}
						if (_DeliveryAddress.ID > 0 && _DeliveryAddress.InMemoryDeleted)
						{
							_DeliveryAddress.Delete();
						}
					}
				}
			}

			//Update the main database  (need to make sure we return a pub value if we're drafting
			if (SomethingChanged || isDraft)
			{
				// The column list is rebuilt on each pass; if DoUpdate returns 0 the whole write
				// is tried again, and the loop ends only once a nonzero record ID comes back.
				do
				{
					info.Clear();

					info.Add(new TBase.columnInfo("CompanyID", _CompanyID));
					info.Add(new TBase.columnInfo("AddressGrouping", _AddressGrouping));
					// No delivery address is stored as 0.
					if (DeliveryAddress == null)
					{
						info.Add(new TBase.columnInfo("DeliveryAddressID", 0));
					}
					else
					{
						info.Add(new TBase.columnInfo("DeliveryAddressID", DeliveryAddress.ID));
					}

					info.Add(new TBase.columnInfo("Title", Title));
					info.Add(new TBase.columnInfo("InvoiceDate", InvoiceDate));
					info.Add(new TBase.columnInfo("InvoiceRef", InvoiceRef));
					info.Add(new TBase.columnInfo("ExchangeRate", ExchangeRate));
					info.Add(new TBase.columnInfo("ExchangeRateDate", ExchangeRateDate));
					info.Add(new TBase.columnInfo("CurrencyID", Currency.ID)); 

					// Reading TotalNettCalculated also refreshes _TotalCalculated, which is copied
					// into _TotalStored below.
					info.Add(new TBase.columnInfo("TotalNett", this.TotalNettCalculated));
					info.Add(new TBase.columnInfo("TotalTax", this.TotalTaxCalculated));

					info.Add(new TBase.columnInfo("Carriage", Carriage));
					info.Add(new TBase.columnInfo("CarriageTaxCodeID", CarriageTaxCodeID));
					info.Add(new TBase.columnInfo("CarriageTaxRate", CarriageTaxRate));
					info.Add(new TBase.columnInfo("CarriageTaxAmount", CarriageTaxAmount));
					info.Add(new TBase.columnInfo("CarriageTaxAmountNotRounded", CarriageTaxAmountNotRounded));

					info.Add(new TBase.columnInfo("RoundItemTax", RoundItemTax));

					info.Add(new TBase.columnInfo("CategoryClassificationID", CategoryClassificationID));
					info.Add(new TBase.columnInfo("CarriageNominalCode2", CarriageNominalCode));

					info.Add(new TBase.columnInfo("PostedAccounts", PostedAccounts));
					info.Add(new TBase.columnInfo("PostedAccountsDate", PostedAccountsDate));
					info.Add(new TBase.columnInfo("AccountsDescription", AccountsDescription));
					info.Add(new TBase.columnInfo("Sage200CarriageCostCentre", _Sage200CarriageCostCentre));
					info.Add(new TBase.columnInfo("Sage200CarriageDept", _Sage200CarriageDept));
					info.Add(new TBase.columnInfo("DueDate", _DueDate));
					info.Add(new TBase.columnInfo("OurRef", _OurRef));

					// The in-memory saved total now matches the TotalNett value being written, so
					// reports read the same figure without a reload.
					_TotalStored = _TotalCalculated;

					recordID = DoUpdate(info, ref versionNumber, isDraft);
					// The version number comes back through the ref argument and is kept on the
					// object for the next save; ID is then set from the returned record ID.
					VersionNumber = versionNumber;
					ID = recordID;
				}
				while (recordID == 0);
			}
			// A second pass over the delivery address, this time tested with the
			// _UseUserDeliveryAddress field, saves or deletes any address change still pending
			// after the header write.
			if (_DeliveryAddress != null )
			{
				if (_UseUserDeliveryAddress)
				{
					if (_DeliveryAddress.SomethingChanged || _DeliveryAddress.InMemoryDeleted)
					{
						if (_DeliveryAddress.SomethingChanged && !_DeliveryAddress.InMemoryDeleted)
						{
							if (_DeliveryAddress.ID <= 0)
							{
								_DeliveryAddress.Add_WithoutSiteRef(false);
							}
							_DeliveryAddress.Update();
						}
						if (_DeliveryAddress.ID > 0 && _DeliveryAddress.InMemoryDeleted)
						{
							_DeliveryAddress.Delete();
						}
					}
				}
			}
			NormaliseItemOrder();
			//update the child Items
			if (_Items_IncludingDeleted != null)
			{
				// Changed live lines are added when new, given this invoice's ID and updated,
				// which covers lines added before the invoice had a saved ID. Lines marked deleted
				// reach the database only if they were saved before.
				foreach (TPurchaseInvoiceItem item in _Items_IncludingDeleted)
				{
					if (item.SomethingChangedDeep && !item.InMemoryDeleted)
					{
						if (item.ID <= 0)
						{
							item.Add( false);
						}
						item.PurchaseInvoiceID = ID;
						item.Update();
					}
					if (item.ID > 0 && item.InMemoryDeleted)
					{
						item.Delete();
					}
				}
			}

			//update the child Documents
			if (_DocumentsIncludingDeleted != null)
			{
				// Same pattern as the lines; setting ForeignObject to this invoice ties each
				// changed document to it before Update.
				foreach (TDocument ic in _DocumentsIncludingDeleted)
				{
					if (ic.SomethingChangedDeep && !ic.InMemoryDeleted)
					{
						if (ic.ID <= 0)
						{
							ic.Add(false);
						}
						ic.ForeignObject = this;
						ic.Update();
					}
					if (ic.ID > 0 && ic.InMemoryDeleted)
					{
						ic.Delete();
					}
				}
			}

			//update the child DocumentsNoData
			if (_DocumentsNoDataIncludingDeleted != null)
			{
				// Mirrors the documents loop above for the no-data list, which is loaded and saved
				// independently.
				foreach (TDocument ic in _DocumentsNoDataIncludingDeleted)
				{
					if (ic.SomethingChangedDeep && !ic.InMemoryDeleted)
					{
						if (ic.ID <= 0)
						{
							ic.Add(false);
						}
						ic.ForeignObject = this;
						ic.Update();
					}
					if (ic.ID > 0 && ic.InMemoryDeleted)
					{
						ic.Delete();
					}
				}
			}
			
			// Reads the ActionLists property, so the lists load from the database if they were not
			// cached. Each live list is pointed at this table and ID before saving, which covers
			// lists attached before the invoice had an ID.
			foreach (TActionList ic in ActionLists)
			{
				if (!ic.InMemoryDeleted && ic.ForeignTable != DatabaseTableName)
				{
					ic.ForeignTable = DatabaseTableName;
				}
				if (!ic.InMemoryDeleted && ic.ForeignID != ID)
				{
					ic.ForeignID = ID;
				}
				if (ic.SomethingChangedDeep && !ic.InMemoryDeleted)
				{
					if (ic.ID <= 0)
					{
						ic.Add(false);
					}
					ic.Update();
				}
				if (ic.ID > 0 && ic.InMemoryDeleted)
				{
					ic.Delete();
				}
			}


			// Classifications are saved only if the container was ever created; both the plain
			// list and the list that includes defaults are saved.
			if (_ClassificationContainer != null)
			{
				TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
				TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
			}

		}
		private void NormaliseItemOrder()
		{
		}

		public bool AddItem(TPurchaseInvoiceItem item)
		{
			return AddItem(item, null, null);
		}

		/// <summary>
		/// Returns false and changes nothing if the edit check fails or Lock(false) returns false.
		/// Otherwise the line gets this invoice as parent, is appended to the list, and is ordered
		/// either halfway below insertAboveItem or after the current last line; the tax total is
		/// then refreshed.
		/// </summary>
		public bool AddItem(TPurchaseInvoiceItem item, TPurchaseInvoiceItem insertAboveItem, List<TPurchaseInvoiceItem> items)
		{
			if (!CheckPrivilgesOnPropertyChange(this, "AddItem", item))
			{
				return false;
			}

			bool ret = false;
			if (Lock(false))
			{
				item.ParentObject = this;
				item.Add();
				item.SomethingChanged = true;
				item.PurchaseInvoiceID = ID;
				Items_IncludingDeleted.Add(item);
				// The new line is already in the list, so both ordering helpers are given it to
				// ignore when they scan.
				if (insertAboveItem != null)
				{
					item.ItemOrder = GetNextItemOrderAboveItem(insertAboveItem, item, items);
				}
				else
				{
					item.ItemOrder = GetNextItemOrder(item);
				}
				ret = true;
				NormaliseItemOrder();
				RefreshTotalTax();
			}
			return ret;
		}

		public void RemoveItem(TPurchaseInvoiceItem item)
		{
			item.InMemoryDeleted = true;
			RefreshTotalTax();
		}

		/// <summary>
		/// Returns the midpoint between item's order and the nearest lower order among the other
		/// lines, deleted ones included, so the new line sorts just above item with no renumbering.
		/// Lines at 1, 2, 3 and inserting above 3 give 2 + (3 - 2) / 2 = 2.5; above 1 gives 0 + 1 /
		/// 2 = 0.5, since the lower bound starts at 0.
		/// </summary>
		private decimal GetNextItemOrderAboveItem(TPurchaseInvoiceItem item, TPurchaseInvoiceItem ignoreItem, List<TPurchaseInvoiceItem> items)
		{
			decimal previousOrder = default(decimal);
			foreach (TPurchaseInvoiceItem pii in _Items_IncludingDeleted)
			{
				if (pii.ItemOrder < item.ItemOrder && (ignoreItem == null || ignoreItem != pii))
				{
					if (pii.ItemOrder > previousOrder)
					{
						previousOrder = pii.ItemOrder;
					}
				}
			}
			return (previousOrder + ((item.ItemOrder - previousOrder) / 2));
		}

		/// <summary>
		/// Takes the highest order among the other lines, deleted ones included, rounds it up and
		/// adds 1. Orders 1, 2 and 2.5 give ceil(2.5) + 1 = 4; an empty list gives 1.
		/// </summary>
		private int GetNextItemOrder(TPurchaseInvoiceItem ignoreItem)
		{
			decimal greatest = decimal.Zero;
			foreach (TPurchaseInvoiceItem pii in _Items_IncludingDeleted)
			{
				if (ignoreItem == null || pii != ignoreItem)
				{
					if (pii.ItemOrder > greatest)
					{
						greatest = pii.ItemOrder;
					}
				}
			}
			return (Convert.ToInt32(Math.Ceiling(greatest)) + 1);
		}
		
		private decimal GetNextItemOrderAboveItem(TJobItem item, TJobItem ignoreItem, List<TJobItem> items)
		{
			decimal previousOrder = default(decimal);
			return (previousOrder + ((item.ItemOrder - previousOrder) / 2));
		}

		private int GetNextItemOrder(TJobItem ignoreItem)
		{
			return (Convert.ToInt32(Math.Ceiling(decimal.Zero))+1);
		}

		/// <summary>
		/// Copies one reader row into fields without using property setters, so no change flags,
		/// privilege checks or tax recalculation fire.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			try
			{
				// A missing column throws IndexOutOfRangeException and is reported through
				// MissingColumnError; fields after that column keep the values they had before.
				_CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
				_AddressGrouping = AssignValue(_AddressGrouping, dr["AddressGrouping"]);
				_DeliveryAddressID = AssignValue(_DeliveryAddressID, dr["DeliveryAddressID"]);

				_Title = AssignValue(_Title, dr["Title"]);
				_InvoiceDate = AssignValue(_InvoiceDate, dr["InvoiceDate"]);
				_InvoiceRef = AssignValue(_InvoiceRef, dr["InvoiceRef"]);

				_CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
				_ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);
				_ExchangeRateDate = AssignValue(_ExchangeRateDate, dr["ExchangeRateDate"]);

				// TotalNett goes into _TotalStored, not _TotalCalculated; the calculated total
				// exists only once TotalNettCalculated is read.
				_TotalStored = AssignValue(_TotalStored, dr["TotalNett"]);
				_TotalTaxStored = AssignValue(_TotalTaxStored, dr["TotalTax"]);

				_Carriage = AssignValue(_Carriage, dr["Carriage"]);
				_CarriageTaxCodeID = AssignValue(_CarriageTaxCodeID, dr["CarriageTaxCodeID"]);
				_CarriageTaxRate = AssignValue(_CarriageTaxRate, dr["CarriageTaxRate"]);
				// Carriage tax and its unrounded form are loaded as saved rather than recomputed
				// from carriage and rate, so a carriage tax typed in by hand survives a reload.
				_CarriageTax = AssignValue(_CarriageTax, dr["CarriageTaxAmount"]);
				_CarriageTaxNotRounded = AssignValue(_CarriageTaxNotRounded, dr["CarriageTaxAmountNotRounded"]);

				_RoundItemTax = AssignValue(_RoundItemTax, dr["RoundItemTax"]);

				_CategoryClassificationID = AssignValue(_CategoryClassificationID, dr["CategoryClassificationID"]);
				// The column name differs from the property name; UpdateSpecific writes the same
				// CarriageNominalCode2 column.
				_CarriageNominalCode = AssignValue(_CarriageNominalCode, dr["CarriageNominalCode2"]);

				_PostedAccounts = AssignValue(_PostedAccounts, dr["PostedAccounts"]);
				_PostedAccountsDate = AssignValue(_PostedAccountsDate, dr["PostedAccountsDate"]);
				_AccountsDescription = AssignValue(_AccountsDescription, dr["AccountsDescription"]);
				_Sage200CarriageCostCentre = AssignValue(_Sage200CarriageCostCentre, dr["Sage200CarriageCostCentre"]);
				_Sage200CarriageDept = AssignValue(_Sage200CarriageDept, dr["Sage200CarriageDept"]);
				_DueDate = AssignValue(_DueDate, dr["DueDate"]);
				_OurRef = AssignValue(_OurRef, dr["OurRef"]);
			}
			catch (System.IndexOutOfRangeException indoor)
			{
				MissingColumnError(DatabaseTableName, indoor.Message);
			}

		}

		#endregion

		#region "ToString"
		public override string ToString()
		{
			return "Purchase Invoice";
		}
		#endregion

		#region Interface -- IAccountingInvoiceObject

		/// <summary>
		/// Chooses the check from Settings.Accounts.Provider, not from the type of ap, and returns
		/// the result; accountsInvoice should come from AsAccountingInvoice for the same provider.
		/// </summary>
		public AccountingCheckInfo CheckForAccounts(IAccountsProvider ap, IInvoice accountsInvoice, CheckStuff checkStuff)
		{
			AccountingCheckInfo info = new AccountingCheckInfo();
			if (Settings.Accounts.EnableAccountsIntegration == false)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.integrationNotEnabled;
			}
			else if (Settings.Accounts.Provider == AccountsProvider.SageL50)
			{
				CheckForAccountsSageL50(info, ap, accountsInvoice, checkStuff);
			}
			else if (Settings.Accounts.Provider == AccountsProvider.Sage200)
			{
				CheckForAccountsSage200(info, ap, accountsInvoice);
			}
			else if (Settings.Accounts.Provider == AccountsProvider.Xero)
			{
				// The as-cast leaves IXeroProvider null when ap is not a Xero provider.
				IXeroAccountsProvider IXeroProvider = ap as IXeroAccountsProvider;
				CheckForAccountsXero(info, IXeroProvider, accountsInvoice);
			}
			else if (Settings.Accounts.Provider == AccountsProvider.QBO)
			{
				// The QBO branch casts ap and accountsInvoice directly, so other types throw
				// InvalidCastException. The static check gets the live lines widened to TBase,
				// along with supplier, carriage and carriage tax code, and it also accepts credit
				// and order lines.
				CheckForAccountsQBO(info, (QBOAccountsProvider)ap, (QBOPurchaseInvoice)accountsInvoice, Items.ConvertAll<TBase>(o => o), Company, Carriage, CarriageTaxCode, Settings.Accounts.QBO.PostPurchaseInvoiceAsSingleItem, checkStuff);
			}
			else
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.unknownProvider;
			}

			return info;
		}

		/// <summary>
		/// Gets record to send to accounts depending on the provider
		/// </summary>
		public IInvoice AsAccountingInvoice(IAccountsProvider provider)
		{
			// Most mapping is chosen by the runtime type of provider, but some choices read
			// Settings.Accounts.Provider, so the two should agree. QBO providers take their own
			// path; all others get a purchase service invoice filled with header, supplier,
			// addresses, currency, carriage and either one summary line or one line per live item.
			if (provider is QBOAccountsProvider)
			{
				return AsQBOAccountingInvoice(provider);
			}

			List<TTaxCode> taxCodes = TTaxCode.GetList();
			IInvoice inv = provider.CreatePurchaseServiceInvoice();
			inv.InvoiceNumber = InvoiceRef;
			// "1" is only the starting value; the Sage provider branch below replaces it with the
			// supplier's general VAT code.
			inv.GlobalTaxCode = "1";
			if (InvoiceDate != null) inv.InvoiceDate = (DateTime)InvoiceDate;
			// Only the two Xero provider classes receive the due date; no other provider gets one.
			if( (provider is XeroAccountsProvider) || (provider is Xero2AccountsProvider))
			{
                ((Garrora.Accounting.Providers.XeroShared.IXeroInvoice)inv).DueDate = DueDate;
			}
			inv.GlobalDetails = AccountsDescription;

			if (Company != null)
			{
				inv.Name = Company.DisplayName;
				// Xero matches the contact either by account number, sending the supplier's
				// CustomerAccountCode as the ref, or by display name. When a contact cache is in
				// use, the contact GUID is also filled in from the cache here.
				if ((provider is IXeroAccountsProvider))
				{
					if (Settings.Accounts.Xero.MatchContactByAccountNumber)
					{
						if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
						{
							((IXeroInvoice)inv).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForAccountRef(provider, Company.CustomerAccountCode);
						}
						inv.AccountRef = Company.CustomerAccountCode;
					}
					else
					{
						if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
						{
							((IXeroInvoice)inv).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForContactName(provider, Company.DisplayName);
						}
						inv.ContactName = Company.DisplayName;
					}
				}
				else if ((provider is SageAccountsProvider) || (provider is Sage200Provider))
				{
					// Sage providers send the supplier account code as the account ref, with the
					// supplier's VAT code as the invoice-wide tax code.
					inv.AccountRef = Company.SupplierAccountCode;
					inv.GlobalTaxCode = Company.GeneralVATCode.ToString();
				}
				else
				{
					//Unknown!
				}
			}

			// A null ref becomes an empty string, so the checks that follow can compare it and
			// read its Length.
			if (inv.AccountRef == null) inv.AccountRef = "";

			if (Address != null)
			{
				// SageL50 lets settings map each of its five address lines to any local address
				// field; other providers get Line1, Line2, Line3, Town and Postcode in order.
				// lineNumber is passed by ref so the helper can carry the position from call to
				// call.
				if (provider is SageAccountsProvider)
				{
					int lineNumber = 1;
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1), ref lineNumber, false);
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2), ref lineNumber, false);
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3), ref lineNumber, false);
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4), ref lineNumber, false);
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5), ref lineNumber, false);
				}
				else
				{
					int lineNumber = 1;
					TInvoice.AddIInvoiceAddressLine(inv, Address.Line1, ref lineNumber, false);
					TInvoice.AddIInvoiceAddressLine(inv, Address.Line2, ref lineNumber, false);
					TInvoice.AddIInvoiceAddressLine(inv, Address.Line3, ref lineNumber, false);
					TInvoice.AddIInvoiceAddressLine(inv, Address.Town, ref lineNumber, false);
					TInvoice.AddIInvoiceAddressLine(inv, Address.Postcode, ref lineNumber, false);
				}
			}

			// Delivery lines follow the same mapping as the supplier address, with the final true
			// marking them as delivery lines.
			if (DeliveryAddress != null)
			{
				if (provider is SageAccountsProvider)
				{
					int lineNumber = 1;
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1), ref lineNumber, true);
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2), ref lineNumber, true);
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3), ref lineNumber, true);
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4), ref lineNumber, true);
					TInvoice.AddIInvoiceAddressLine(inv, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5), ref lineNumber, true);
				}
				else
				{
					int lineNumber = 1;
					TInvoice.AddIInvoiceAddressLine(inv, DeliveryAddress.Line1, ref lineNumber, true);
					TInvoice.AddIInvoiceAddressLine(inv, DeliveryAddress.Line2, ref lineNumber, true);
					TInvoice.AddIInvoiceAddressLine(inv, DeliveryAddress.Line3, ref lineNumber, true);
					TInvoice.AddIInvoiceAddressLine(inv, DeliveryAddress.Town, ref lineNumber, true);
					TInvoice.AddIInvoiceAddressLine(inv, DeliveryAddress.Postcode, ref lineNumber, true);
				}

			}

			// SageL50 always gets the currency's own SageID as its code, even in the base
			// currency.
			if (provider is SageAccountsProvider)
			{
				inv.ForeignCurrencyCode = Currency.SageID.ToString();
			}

			// Foreign currency only: Sage200 and Xero get the ISO code. The exchange rate is sent
			// to every provider except Xero when UseXeroExchangeRates is on, and in that case no
			// rate is sent.
			if (CurrencyID != TCurrency.DefaultCurrency.ID)
			{
				if (provider is Sage200Provider)
				{
					inv.ForeignCurrencyCode = Currency.ISOCODEA;
				}
				else if (provider is IXeroAccountsProvider)
				{
					inv.ForeignCurrencyCode = Currency.ISOCODEA;
				}

				if (Settings.Accounts.Provider == AccountsProvider.Xero)
				{
					if (!Settings.Accounts.Xero.UseXeroExchangeRates)
					{
						inv.ForeignRate = Convert.ToDouble(ExchangeRate);
					}
				}
				else
				{
					inv.ForeignRate = Convert.ToDouble(ExchangeRate);
				}

			}

			//CARRIAGE
			if (provider is SageAccountsProvider || provider is Sage200Provider)
			{
				// Header carriage fields are filled only for the Sage providers; Xero and
				// QuickBooks get carriage as an extra line further down, and Xero's single summary
				// line already includes it.
				inv.CarriageNet = Convert.ToDouble(Carriage);
				// SageL50 with UseCompanyNominal posts carriage to the supplier's nominal instead
				// of the invoice's carriage nominal.
				if ((provider is SageAccountsProvider) && Settings.Accounts.SageL50.UseCompanyNominal && (Company != null))
				{
					inv.CarriageNominalCode = Company.SupplierNominalCode;
				}
				else
				{
					inv.CarriageNominalCode = CarriageNominalCode;
				}

				// Cost centre and department are sent only alongside a non-empty carriage nominal.
				if (provider is Sage200Provider && inv.CarriageNominalCode != null && inv.CarriageNominalCode != "")
				{
					inv.CarriageNominalCode_CC = Sage200CarriageCostCentre;
					inv.CarriageNominalCode_Dept = Sage200CarriageDept;
				}


				inv.CarriageTax = Convert.ToDouble(CarriageTaxAmount);
				// An empty string is sent when no carriage tax code resolves.
				inv.CarriageTaxCode = "" + ((CarriageTaxCode != null) ? CarriageTaxCode.Code.ToString() : string.Empty);
				// In a foreign currency the foreign carriage fields receive the same
				// invoice-currency figures; nothing is converted here.
				if (CurrencyID != TCurrency.DefaultCurrency.ID)
				{
					inv.CarriageForeignNetAmount = inv.CarriageNet;
					inv.CarriageForeignTaxAmount = inv.CarriageTax;
				}
			}

			// Sage200 gets the invoice reference set again here.
			if (Settings.Accounts.Provider == AccountsProvider.Sage200)
			{
				inv.InvoiceNumber = InvoiceRef.ToString();
			}

			// Single-line mode: one quantity-1 line carries the whole invoice. Xero's line
			// includes carriage, while SageL50's leaves it out because carriage goes in the
			// header. Lines of 100 net and 20 tax with carriage of 10 and 2 tax give Xero 110 and
			// 22, and SageL50 100 and 20.
			if ((Settings.Accounts.SageL50.PostPIAsSingleItem && (provider is SageAccountsProvider)) || (Settings.Accounts.Xero.PostPIAsSingleItem && (provider is IXeroAccountsProvider)))
			{
				InvoiceItem item = new InvoiceItem();
				item.OrderQuantity = 1;
				if ((provider is IXeroAccountsProvider))
				{
					item.UnitPrice = Convert.ToDouble(this.TotalNettCalculated);
					item.FullNetAmount = Convert.ToDouble(this.TotalNettCalculated);
					item.NetAmount = Convert.ToDouble(this.TotalNettCalculated);
					item.TaxAmount = Convert.ToDouble(this.TotalTaxCalculated);
				}
				else
				{
					item.UnitPrice = Convert.ToDouble(this.TotalNettCalculated - Carriage);
					item.FullNetAmount = Convert.ToDouble(this.TotalNettCalculated - Carriage);
					item.NetAmount = Convert.ToDouble(this.TotalNettCalculated - Carriage);
					item.TaxAmount = Convert.ToDouble(this.TotalTaxCalculated - CarriageTaxAmount);
				}
				item.UnitOfSale = "1";
				if (CurrencyID != TCurrency.DefaultCurrency.ID)
				{
					item.ForeignNetAmount = item.FullNetAmount;
					item.ForeignTaxAmount = item.TaxAmount;
				}
				item.Description = AccountsDescription;
				item.Text = item.Description;
				item.ExtOrderRef = OurRef;

				// Supplier defaults fill nominal, department, cost centre and tax code; the blocks
				// below may replace the nominal and department when the lines agree on one value.
				if (Company != null)
				{
					item.Department = Company.AccountsDepartment.ToString();
					if (provider is XeroAccountsProvider)
					{
						XeroHelper.SetDeptTracking(provider, Company.AccountsDepartment, item);
					}
					else if (provider is Xero2AccountsProvider)
					{
						Xero2Helper.SetDeptTracking((provider as Xero2AccountsProvider), Company.AccountsDepartment, item);
					}

					item.NominalCode = Company.SupplierNominalCode;
					item.NominalCode_CC = Company.Sage200PurchaseCostCentre;
					item.NominalCode_Dept = Company.Sage200PurchaseDept;

					// The tax code follows the provider: SageL50 takes the number as text,
					// QuickBooks and Xero look up the matching local code and send its QBListID or
					// Xero purchase tax type, and no match leaves it unset.
					if (provider is SageAccountsProvider)
					{
						item.TaxCode = Company.GeneralVATCode.ToString();
					}
					else if (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider)
					{
						TTaxCode tc = taxCodes.Find(o => o.Code == Company.GeneralVATCode);
						if (tc != null)
						{
							item.TaxCode = tc.QBListID;
						}
					}
					else if (provider is IXeroAccountsProvider)
					{
						TTaxCode tc = taxCodes.Find(o => o.Code == Company.GeneralVATCode);
						if (tc != null)
						{
							item.TaxCode = tc.XeroTaxTypePurchases;
						}
					}
				}



				// && binds before ||, so this reads (SageL50 without company nominal) or (Xero
				// without company nominal). A nominal shared by every line that has one replaces
				// the supplier's; blank codes are ignored, so A, A and blank give A, while A and B
				// keep the supplier's.
				if (Settings.Accounts.Provider == AccountsProvider.SageL50 && Settings.Accounts.SageL50.UseCompanyNominal == false ||
					Settings.Accounts.Provider == AccountsProvider.Xero && Settings.Accounts.Xero.UseCompanyNominal == false)
				{
					//NominalCode is blank from Company so try to work it out from Items
					List<string> nominals = new List<string>();
					foreach (TPurchaseInvoiceItem ii in Items)
					{
						if (ii.SageNominalCode != null && ii.SageNominalCode != "")
						{
							if (!nominals.Contains(ii.SageNominalCode))
							{
								nominals.Add(ii.SageNominalCode);
							}
						}
					}
					if (nominals.Count == 1)
					{
						item.NominalCode = nominals[0];
					}
				}



				// Departments are counted over every live line, 0 included, and only a single
				// distinct value replaces the supplier's. For Xero this always runs, whatever the
				// department setting; departments 3, 3 and 0 give two values and no change.
				if (Settings.Accounts.Provider == AccountsProvider.SageL50 && Settings.Accounts.SageL50.UseCompanyDept == false ||
					Settings.Accounts.Provider == AccountsProvider.Xero)
				{
					//AccountsDepartment is 0 from Company so try to work it out from Items

					List<int> depts = new List<int>();
					foreach (TPurchaseInvoiceItem ii in Items)
					{
						if (!depts.Contains(ii.AccountsDepartment))
						{
							depts.Add(ii.AccountsDepartment);
						}
					}
					if (depts.Count == 1)
					{
						if (provider is SageAccountsProvider)
						{
							item.Department = depts[0].ToString();
						}
						else if (provider is XeroAccountsProvider)
						{
							XeroHelper.SetDeptTracking(provider, depts[0], item);
						}
						else if (provider is Xero2AccountsProvider)
						{
							Xero2Helper.SetDeptTracking((provider as Xero2AccountsProvider), depts[0], item);
						}

					}
				}


				// Project data needs the SageL50 setting, data version 24 or later and the project
				// link not disabled. The cast then takes provider to be the SageL50 class.
				if (Settings.Accounts.Provider == AccountsProvider.SageL50 && SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && !Settings.Accounts.SageL50.DisableProjectLink)
				{
					// A project shared by every line that has one is copied to the summary line.
					// Entries are keyed by project ID and cost code, so one ID used with two cost
					// codes counts twice and nothing is copied.
					if (((SageAccountsProvider)provider).ProjectModuleSupported())
					{
						//See if all items have same projectid
						List<Tuple<int, string, string>> projects = new List<Tuple<int, string, string>>();
						foreach (TPurchaseInvoiceItem ii in Items)
						{
							if (ii.Sage50ProjectId > 0 || !string.IsNullOrEmpty(ii.Sage50ProjectRef))
							{
								if (!projects.Exists(o => o.Item1 == ii.Sage50ProjectId && o.Item2 == ii.Sage50ProjectCostCode))
								{
									projects.Add(new Tuple<int, string, string>(ii.Sage50ProjectId, ii.Sage50ProjectCostCode, ii.Sage50ProjectRef));
								}
							}
						}
						if (projects.Count == 1)
						{
							item.SageProjectId = projects[0].Item1;
							item.SageProjectRef = projects[0].Item3;
							item.SageProjectCostCode = projects[0].Item2;
						}
					}
				}

				inv.Items.Add(item);
			}
			else
			{
				//Itemised
				List<TPurchaseInvoiceItem> itms = new List<TPurchaseInvoiceItem>(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted));
				// Live lines are sent in ItemOrder order, the same order the screens use.
				itms.Sort(new Comparison<TPurchaseInvoiceItem>(delegate(TPurchaseInvoiceItem a, TPurchaseInvoiceItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); }));
				foreach (TPurchaseInvoiceItem item in itms)
				{
					// Lines with a net of zero or below are left out, except under the Xero
					// setting, which sends every line.
					if (item.TotalNett > decimal.Zero || Settings.Accounts.Provider == AccountsProvider.Xero)
					{
						InvoiceItem cItem = new InvoiceItem();
						cItem.ExtOrderRef = OurRef;
						// With the SageL50 option on, a part reference is put before the
						// description, as in "ABC-1 - Widget".
						if (provider is SageAccountsProvider && Settings.Accounts.SageL50.IncludePartRefInInvoiceCreditItemDescription && item.PartReference != null && item.PartReference != "")
						{
							cItem.Description = item.PartReference + " - " + item.Description_PlainText;
						}
						else
						{
							cItem.Description = item.Description_PlainText;
						}

						cItem.Text = cItem.Description;

						if (provider is SageAccountsProvider || provider is Sage200Provider)
						{
							// SageL50 with UseCompanyNominal posts every line to the supplier's
							// nominal; a null nominal becomes an empty string so the checks can
							// test it.
							if (provider is SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyNominal && (Company != null))
							{
								cItem.NominalCode = Company.SupplierNominalCode;
							}
							else
							{
								cItem.NominalCode = item.SageNominalCode;
							}

							if (cItem.NominalCode == null) cItem.NominalCode = "";

							if (provider is Sage200Provider && cItem.NominalCode != "")
							{
								cItem.NominalCode_CC = item.Sage200CostCentre;
								cItem.NominalCode_Dept = item.Sage200Dept;
							}
						}

						//Department
						if (provider is XeroAccountsProvider)
						{
							// Xero departments travel as tracking data set by the helper for each
							// provider class, using the line's own department.
							XeroHelper.SetDeptTracking(provider, item.AccountsDepartment, cItem);
						}
						else if (provider is Xero2AccountsProvider)
						{
							Xero2Helper.SetDeptTracking((provider as Xero2AccountsProvider), item.AccountsDepartment, cItem);
						}

						//Xero specific stuff
						if (provider is IXeroAccountsProvider && String.IsNullOrEmpty(item.PartReference) == false)
						{
							// The cache decides whether the part reference is a known inventory
							// code. If it is, it becomes the stock code; if not, it can be put at
							// the front of the description, depending on a setting.
							if (TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, item.PartReference))
							{
								cItem.StockCode = item.PartReference;
							}
							else if (Settings.Accounts.Xero.IncludeUnknownPartRefInDescription)
							{
								//  No match so just add the part ref into the description
								cItem.Description = item.PartReference + " " + cItem.Description;
							}
						}


						// Xero nominal order of choice: the inventory item's purchase nominal when
						// that option is on and one is found, then the supplier's nominal when
						// UseCompanyNominal is on, and otherwise the line's own code.
						if (provider is IXeroAccountsProvider)
						{
							bool haveDetailedNominalCode = false;
							if (Settings.Accounts.Xero.UseInventoryNominalCode)
							{
								string invNC = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventoryPurchaseNominalCode(provider, item.PartReference);
								if (!string.IsNullOrEmpty(invNC))
								{
									haveDetailedNominalCode = true;
									cItem.NominalCode = invNC;
								}
							}
							if (haveDetailedNominalCode == false)
							{
								if (Settings.Accounts.Xero.UseCompanyNominal && (Company != null))
								{
									cItem.NominalCode = Company.SupplierNominalCode;
								}
								else
								{
									cItem.NominalCode = item.SageNominalCode;
								}
							}
						}
						// Sage providers send the local tax code number as text; a line without a
						// tax code sends none.
						if (provider is SageAccountsProvider || provider is Sage200Provider)
						{
							if (item.TaxCode != null)
							{
								cItem.TaxCode = item.TaxCode.Code.ToString();
							}
						}

						//Xero
						if (provider is IXeroAccountsProvider)
						{
							// Xero tax order of choice: the inventory item's purchase tax type
							// when enabled and found, otherwise the line tax code's Xero purchase
							// tax type.
							bool haveDetailedTaxCode = false;
							if (Settings.Accounts.Xero.UseInventoryTaxCode)
							{
								string invTaxCode = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventoryPurchaseTaxType(provider, item.PartReference);
								if (!string.IsNullOrEmpty(invTaxCode))
								{
									haveDetailedTaxCode = true;
									cItem.TaxCode = invTaxCode;
								}
							}
							if (haveDetailedTaxCode == false)
							{
								if (item.TaxCode != null)
								{
									cItem.TaxCode = item.TaxCode.XeroTaxTypePurchases;
								}
							}
						}


						cItem.OrderQuantity = (double)item.Quantity;
						if ((provider is IXeroAccountsProvider))
						{
							// Price 50 with discount 10 sends 50 × (1 − 10 / 100) = 45; other
							// providers get the undiscounted price plus DiscountAmount below.
							cItem.UnitPrice = Convert.ToDouble(item.PriceEach * (decimal.One - (item.Discount / new decimal(100))));			//Need the discount factored otherwise the total wont match in accounts
						}
						else
						{
							cItem.UnitPrice = Convert.ToDouble(item.PriceEach);
						}

						cItem.NetAmount = Convert.ToDouble(item.TotalNett);
						cItem.TaxAmount = Convert.ToDouble(item.TaxAmount);
						// For Xero with a pack size above 1, either the quantity or the unit price
						// is divided by UnitOfPurchase, depending on the setting. Quantity 20 in
						// packs of 10 at 45 gives quantity 2 at 45 in Quantity mode, or quantity
						// 20 at 4.5 otherwise.
						if ((provider is IXeroAccountsProvider) && item.UnitOfPurchase > 1)
						{
							if (Settings.Accounts.Xero.UnitOfPurchaseMode == Settings.Accounts.Xero.eUnitOfSalePurchaseMode.Quantity)
							{
								cItem.OrderQuantity = (double)item.Quantity / item.UnitOfPurchase;
							}
							else
							{
								cItem.UnitPrice = Convert.ToDouble(cItem.UnitPrice) / item.UnitOfPurchase;
							}
						}
						cItem.UnitOfSale = item.UnitOfPurchase.ToString();
						cItem.FullNetAmount = Convert.ToDouble(item.TotalNett);
						cItem.TaxRate = Convert.ToDouble(item.TaxRate);
						cItem.DiscountAmount = Convert.ToDouble(item.DiscountAmount);

						// SageL50 with UseCompanyDept takes the supplier's department; all other
						// cases take the line's department.
						if (provider is SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyDept && (Company != null))
						{
							cItem.Department = Company.AccountsDepartment.ToString();
						}
						else
						{
							cItem.Department = item.AccountsDepartment.ToString();
						}


						// The foreign amounts hold the same invoice-currency figures as the full
						// net and tax.
						if (CurrencyID != TCurrency.DefaultCurrency.ID)
						{
							cItem.ForeignNetAmount = cItem.FullNetAmount;
							cItem.ForeignTaxAmount = cItem.TaxAmount;
						}

						// Project ID and ref are sent only when the ID is above zero, but the cost
						// code is always copied; DoSage50ProjectPIPCChecks later requires the two
						// to come as a pair.
						if (provider is SageAccountsProvider && SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && !Settings.Accounts.SageL50.DisableProjectLink)
						{
							if (((SageAccountsProvider)provider).ProjectModuleSupported())
							{
								if (item.Sage50ProjectId > 0)
								{
									cItem.SageProjectId = item.Sage50ProjectId;
									cItem.SageProjectRef = item.Sage50ProjectRef;
								}
								cItem.SageProjectCostCode = item.Sage50ProjectCostCode;
							}
						}

						inv.Items.Add(cItem);
					}
				}

				// In itemised mode Xero gets carriage as its own line, with the carriage nominal
				// and tax type, and with the configured stock code only when the cache knows that
				// code.
				if (provider is IXeroAccountsProvider && Carriage > decimal.Zero)
				{
					InvoiceItem cItem = new InvoiceItem();
					if (CarriageTaxCode != null)
					{
						cItem.TaxCode = CarriageTaxCode.XeroTaxTypePurchases;
					}
					cItem.NominalCode = CarriageNominalCode;
					if (!string.IsNullOrEmpty(Settings.Accounts.Xero.CarriageInventoryStockCode))
					{
						if (TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, Settings.Accounts.Xero.CarriageInventoryStockCode))
						{
							cItem.StockCode = Settings.Accounts.Xero.CarriageInventoryStockCode;
						}
					}
					cItem.OrderQuantity = 1;
					cItem.UnitPrice = Convert.ToDouble(Carriage);
					cItem.NetAmount = Convert.ToDouble(Carriage);
					// The unrounded carriage tax goes with the rounded one, so the provider can
					// work with either.
					cItem.TaxAmountNotRounded = System.Convert.ToDouble(CarriageTaxAmountNotRounded);
					cItem.TaxAmount = Convert.ToDouble(CarriageTaxAmount);
					cItem.UnitOfSale = "1";
					cItem.FullNetAmount = Convert.ToDouble(Carriage);
					cItem.TaxRate = Convert.ToDouble(CarriageTaxRate);
					cItem.Text = Settings.Accounts.Xero.CarriageDescription;
					cItem.Description = cItem.Text;
					if (CurrencyID != TCurrency.DefaultCurrency.ID)
					{
						cItem.ForeignNetAmount = cItem.FullNetAmount;
						cItem.ForeignTaxAmount = cItem.TaxAmount;
					}
					inv.Items.Add(cItem);
				}

				// QuickBooks needs a configured carriage product that loads and has a QBListID. A
				// failed load is caught and ignored, and carriage is then not sent as a line.
				if (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider && Carriage > decimal.Zero)
				{
					TProduct carriageProduct = null;
					try
					{
						if (Settings.Accounts.QuickBooks.CarriageProduct > 0)
						{
							carriageProduct = new TProduct(Settings.Accounts.QuickBooks.CarriageProduct, eReadOptions.AnyButDraft);
						}
					}
					catch
					{
						//product not found
					}
					if (carriageProduct != null && carriageProduct.QBListID != null && carriageProduct.QBListID != "")
					{
						InvoiceItem cItem = new InvoiceItem();
						cItem.StockCode = carriageProduct.QBListID;
						if (CarriageTaxCode != null)
						{
							cItem.TaxCode = CarriageTaxCode.QBListID;
						}
						cItem.OrderQuantity = 1;
						cItem.UnitPrice = Convert.ToDouble(Carriage);
						cItem.NetAmount = Convert.ToDouble(Carriage);
						cItem.TaxAmount = Convert.ToDouble(CarriageTaxAmount);
						cItem.UnitOfSale = "1";
						cItem.FullNetAmount = Convert.ToDouble(Carriage);
						cItem.TaxRate = Convert.ToDouble(CarriageTaxRate);
						cItem.Text = "CARRIAGE";
						cItem.Description = "CARRIAGE";
						if (CurrencyID != TCurrency.DefaultCurrency.ID)
						{
							cItem.ForeignNetAmount = cItem.FullNetAmount;
							cItem.ForeignTaxAmount = cItem.TaxAmount;
						}
						inv.Items.Add(cItem);
					}

				}
			}

			return inv;
		}

		/// <summary>
		/// Specific handling for QuickBooks Online...but not hugely different from default one above
		/// </summary>
		public IInvoice AsQBOAccountingInvoice(IAccountsProvider ap)
		{
			// The QBO invoice is built as a product invoice whose lines are chosen by the item
			// analyser, not by the settings used on the other path.
			QBOAccountsProvider qboap = ap as QBOAccountsProvider;
			List<TTaxCode> taxCodes = TTaxCode.GetList();
			IInvoice inv = qboap.CreatePurchaseProductInvoice();

			//Dates
			if (InvoiceDate != null) inv.InvoiceDate = (DateTime)InvoiceDate;
			if (DueDate != null) ((QBOPurchaseInvoice)inv).DueDate = DueDate;

			// The exchange rate is always sent, in the base currency too.
			inv.ForeignRate = System.Convert.ToDouble(ExchangeRate);

			if (Company != null)
			{
				inv.Name = Company.DisplayName;
				if (qboap != null)
				{
					//This can be slow if the account isnt found as because the cache is invalidated, a connection to QBO is made and all supps are read again!
					String msg = QBOAccountsProvider.GetCompanyName(Company);
					// QBOAccountsProvider.GetCompanyName supplies the name, replacing the display
					// name set above. SupplierId then comes from the cache or a live lookup, and
					// an empty result from the live lookup leaves it unset.
					inv.Name = msg;
					if (Settings.Accounts.QBO.EnableCache)
					{
						((QBOPurchaseTransaction)inv).SupplierId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactIdForContactName(qboap, msg);
					}
					else
					{
						String id = qboap.GetSupplierID(msg);
						if (!String.IsNullOrEmpty(id))
						{
							((QBOPurchaseTransaction)inv).SupplierId = Convert.ToInt32(id);
						}
					}
				}
			}


			// The ISO code is always sent, in the base currency too.
			inv.ForeignCurrencyCode = Currency.ISOCODEA;

			inv.OrderNumber = InvoiceRef.ToString();

			// Each live line goes to the analyser in ItemOrder order with its ID, part reference,
			// trimmed description and nominal; carriage is added after them as a flagged entry
			// with ID -1.
			List<TPurchaseInvoiceItem> itms = new List<TPurchaseInvoiceItem>(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted));
			itms.Sort(new Comparison<TPurchaseInvoiceItem>(delegate(TPurchaseInvoiceItem a, TPurchaseInvoiceItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); }));


			((QBOPurchaseTransaction)inv).Analysis = new QBOItemAnalyser.AnalysisContainer();
			foreach (TPurchaseInvoiceItem item in itms)
			{
				QBOItemAnalyser.Item it = new QBOItemAnalyser.Item(item.ID, false);
				it.ProductCode = item.PartReference;
				it.Description = item.Description_PlainText.Trim();
				it.Nominal = item.SageNominalCode;

				//Because this is made as a property of the inv, it's immediately available to the ProcessItems function below
				((QBOPurchaseTransaction)inv).Analysis.Items.Add(it);
			}
			if (Carriage > decimal.Zero)
			{
				QBOItemAnalyser.Item carrItem = new QBOItemAnalyser.Item(-1, true);
				// Carriage is matched either through the configured product code and description
				// or through the invoice's carriage nominal, depending on the setting.
				if (Settings.Accounts.QBO.ExpenseUseSalesProductCodeForCarriage)
				{
					carrItem.ProductCode = Settings.Accounts.QBO.CarriageProductOrService_ProductCode;
					carrItem.Description = Settings.Accounts.QBO.CarriageProductOrService_Desc;
				}
				else
				{
					carrItem.Nominal = CarriageNominalCode;
				}
				((QBOPurchaseTransaction)inv).Analysis.Items.Add(carrItem);
			}
			// ProcessItems_PURCHASE sets each analysis entry's link status and stock ID; both
			// posting modes below read those results.
			QBOItemAnalyser.ProcessItems_PURCHASE(ap as QBOAccountsProvider, ((QBOPurchaseTransaction)inv).Analysis);

			bool includePartRefInDesc = Settings.Accounts.QBO.IncludePartRefInDesc;


			// Single mode builds one line from the first analysis entry; itemised mode builds one
			// line per live item and one for carriage.
			if (Settings.Accounts.QBO.PostPurchaseInvoiceAsSingleItem)
			{
				inv.Items.Add(_AsQBOAccountingPI_SingleItem(qboap, inv, taxCodes));
			}
			else
			{
				//Itemised
				int itemNumber = 1;
				foreach (var item in itms)
				{
					// Each line finds its analysis entry by item ID. FoundByNominal gives an
					// account-based line on the nominal; any other status gives an item-based line
					// on the stock ID.
					QBOItemAnalyser.Item anItem = ((QBOPurchaseTransaction)inv).Analysis.Items.Find(o => o.ItemID == item.ID);

					QBOPurchaseItem purchaseItem;
					if (anItem.ProductLinkStatus == QBOItemAnalyser.eProductLinkStatus.FoundByNominal)
					{
						purchaseItem = new QBOAccountBasedPurchaseItem();
						((QBOAccountBasedPurchaseItem)purchaseItem).Account = anItem.Nominal;
					}
					else
					{
						purchaseItem = new QBOItemBasedPurchaseItem();
						purchaseItem.StockId = Convert.ToInt32(anItem.StockID);
					}

					// With the option on, a part reference is put before the description with " -
					// " between them.
					if (includePartRefInDesc && !string.IsNullOrEmpty(item.PartReference))
					{
						purchaseItem.Description = item.PartReference + " - " + item.Description_PlainText;
					}
					else
					{
						purchaseItem.Description = item.Description_PlainText;
					}
					// QBO purchase tax code and rate IDs come from the line's tax code; codes
					// flagged DRC mark the line so the DRC check can add the extra rates.
					if (item.TaxCode != null)
					{
						purchaseItem.TaxCode = item.TaxCode.QBOPurchaseTaxCodeID;
						purchaseItem.TaxRateID = item.TaxCode.QBOPurchaseTaxRateID;
						if (item.TaxCode.DRC)
						{
							purchaseItem.IsDRC = true;
						}
					}
					purchaseItem.OrderQuantity = (double)item.Quantity;

					// Unlike the Xero path, the unit price here is PriceEach without the line
					// discount.
					purchaseItem.UnitPrice = Convert.ToDouble(item.PriceEach);
					purchaseItem.NetAmount = Convert.ToDouble(item.TotalNett);
					purchaseItem.TaxAmount = Convert.ToDouble(item.TaxAmount);
					// Pack sizes above 1 divide either the quantity or the price, chosen by the
					// QBO setting; quantity 20 in packs of 10 at 45 gives 2 at 45, or 20 at 4.5.
					if (item.UnitOfPurchase > 1)
					{
						if (Settings.Accounts.QBO.UnitOfPurchaseMode == Settings.Accounts.QBO.eUnitOfSalePurchaseMode.Quantity)
						{
							purchaseItem.OrderQuantity = (double)item.Quantity / item.UnitOfPurchase;
						}
						else
						{
							purchaseItem.UnitPrice = Convert.ToDouble(item.PriceEach) / item.UnitOfPurchase;
						}
					}
					purchaseItem.UnitOfSale = item.UnitOfPurchase.ToString();
					purchaseItem.FullNetAmount = Convert.ToDouble(item.TotalNett);
					purchaseItem.TaxRate = Convert.ToDouble(item.TaxRate);

					itemNumber += 1;
					inv.Items.Add(purchaseItem);
				}

				// The carriage entry is found by its flag rather than an ID, and its tax comes
				// from the carriage tax code.
				if (Carriage > decimal.Zero)
				{
					QBOItemAnalyser.Item anItem = ((QBOPurchaseTransaction)inv).Analysis.Items.Find(o => o.IsCarriageItem);

					QBOPurchaseItem purchaseItem;
					if (anItem.ProductLinkStatus == QBOItemAnalyser.eProductLinkStatus.FoundByNominal)
					{
						purchaseItem = new QBOAccountBasedPurchaseItem();
						((QBOAccountBasedPurchaseItem)purchaseItem).Account = anItem.Nominal;
					}
					else
					{
						purchaseItem = new QBOItemBasedPurchaseItem();
						purchaseItem.StockId = Convert.ToInt32(anItem.StockID);

					}
					if (CarriageTaxCode != null)
					{
						purchaseItem.TaxCode = CarriageTaxCode.QBOPurchaseTaxCodeID;
						purchaseItem.TaxRateID = CarriageTaxCode.QBOPurchaseTaxRateID;
						if (CarriageTaxCode.DRC)
						{
							purchaseItem.IsDRC = true;
						}
					}
					purchaseItem.OrderQuantity = 1;
					purchaseItem.UnitPrice = Convert.ToDouble(Carriage);
					purchaseItem.NetAmount = Convert.ToDouble(Carriage);
					purchaseItem.TaxAmount = Convert.ToDouble(CarriageTaxAmount);
					purchaseItem.UnitOfSale = "1";
					purchaseItem.FullNetAmount = Convert.ToDouble(Carriage);
					purchaseItem.TaxRate = Convert.ToDouble(CarriageTaxRate);
					purchaseItem.Description = Settings.Accounts.QBO.CarriageText;
					inv.Items.Add(purchaseItem);
				}
			}

			return inv;
		}

		/// <summary>
		/// Builds the one-line QBO posting from the first analysis result. The tax code is the
		/// single code shared by all lines and carriage if there is one, else the company's general
		/// VAT code, else the system general code. Any line with no tax code throws here; carriage
		/// without a tax code adds no code.
		/// </summary>
		private InvoiceItem _AsQBOAccountingPI_SingleItem(IAccountsProvider provider, IInvoice inv, List<TTaxCode> taxCodes)
		{
			InvoiceItem invItem;

			// The first analysis entry is the first line in ItemOrder order, or the carriage entry
			// when there are no lines.
			QBOItemAnalyser.Item anItem = ((QBOPurchaseTransaction)inv).Analysis.Items[0];
			if (anItem.ProductLinkStatus == QBOItemAnalyser.eProductLinkStatus.FoundByNominal)
			{
				invItem = new QBOAccountBasedPurchaseItem();
				((QBOAccountBasedPurchaseItem)invItem).Account = anItem.Nominal;
			}
			else
			{
				invItem = new QBOItemBasedPurchaseItem();
				invItem.StockId = Convert.ToInt32(anItem.StockID);
			}

			// The whole net goes in as a single unit at the net total, carriage included.
			invItem.OrderQuantity = 1;
			invItem.UnitPrice = Convert.ToDouble(TotalNettCalculated);
			invItem.UnitOfSale = "1";
			invItem.Description = AccountsDescription;

			int taxCodeToUse = Settings.Tax.GeneralTaxCode;
			if (Company != null)
			{
				taxCodeToUse = Company.GeneralVATCode;
			}

			List<int> taxCodes_used = new List<int>();
			foreach (TPurchaseInvoiceItem ii in Items)
			{
				if (!taxCodes_used.Contains(ii.TaxCode.Code))
				{
					taxCodes_used.Add(ii.TaxCode.Code);
				}
			}
			if (Carriage > decimal.Zero && CarriageTaxCode != null && !taxCodes_used.Contains(CarriageTaxCode.Code))
			{
				taxCodes_used.Add(CarriageTaxCode.Code);
			}

			if (((QBOPurchaseTransaction)inv).Analysis.Items.Count > 0)
			{
				invItem.StockId = Convert.ToInt32(((QBOPurchaseTransaction)inv).Analysis.Items[0].StockID);
			}

			// Lines and carriage coded 5, 5 and 5 give the single code 5; codes 5 and 7 leave the
			// supplier's or the system's general code in use.
			if (taxCodes_used.Count == 1)
			{
				taxCodeToUse = taxCodes_used[0];
			}

			TTaxCode tc = taxCodes.Find(o => o.Code == taxCodeToUse);
			if (tc != null)
			{
				invItem.TaxCode = tc.QBOPurchaseTaxCodeID;
				((QBOPurchaseItem)invItem).TaxRateID = tc.QBOPurchaseTaxRateID;
				if (tc.DRC)
				{
					((QBOPurchaseItem)invItem).IsDRC = true;
				}
			}

			// Net and tax are the invoice totals, with carriage included.
			invItem.FullNetAmount = Convert.ToDouble(TotalNettCalculated);
			invItem.NetAmount = Convert.ToDouble(TotalNettCalculated);
			invItem.TaxAmount = Convert.ToDouble(TotalTaxCalculated);

			return invItem;
		}

		#endregion

		#region Offline Calcs
		/// <summary>
		/// The figure saved with the row, not a fresh sum of the lines.
		/// </summary>
		public decimal TotalStored
		{
			get { return _TotalStored; }
		}

		/// <summary>
		/// Formatted with the currency's display format, or plain ToString when no currency
		/// resolves.
		/// </summary>
		[GarroraReportOptions(true, false, "Total")]
		public string TotalStoredText
		{
			get
			{
				if (Currency == null)
				{
					return TotalStored.ToString();
				}
				return TotalStored.ToString(Currency.DisplayFormat);
			}
		}

		[GarroraReportOptions(true, true, "Total (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[Garrora.Attributes.ObjectTree("Total (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total (Native)", "TotalStoredNativeCurrency")]
		public decimal TotalStoredNativeCurrency
		{
			// Passes the saved net total with this invoice's currency and rate, plus the default
			// currency and its current rate, to ConvertBetweenExchangeRates.
			get { return Garrora.Utils.ConvertBetweenExchangeRates(_TotalStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		/// <summary>
		/// Adds up TotalNett over the live lines and adds carriage, storing the result in
		/// _TotalCalculated along the way. Lines of 40 and 60 with carriage 10 give 110. Reading it
		/// loads the lines if they were not cached.
		/// </summary>
		public decimal TotalNettCalculated
		{
			get
			{
				List<TPurchaseInvoiceItem> itms = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
				decimal calc = 0;
				foreach (TPurchaseInvoiceItem item in itms)
				{
					calc += item.TotalNett;
				}
				//Add Carriage
				_TotalCalculated = calc + Carriage;

				return _TotalCalculated;
			}
		}
		public bool RoundItemTax
		{
			get { return _RoundItemTax; }
			set
			{
				// Changing the mode rebuilds the tax total, because the mode decides which
				// per-line amounts are added.
				if (propertyChangeChecks(this,_RoundItemTax,value))
				{
					_RoundItemTax = value;
					RefreshTotalTax();
					afterPropertyChanged();
				}
			}
		}

		[GarroraReportOptions(true, false, "Total Gross (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[Garrora.Attributes.ObjectTree("Total Gross (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Gross (Native)", "TotalGrossNativeCurrency")]
		public decimal TotalGrossNativeCurrency
		{
			// Converts the saved gross, which is saved net plus saved tax, the same way as the
			// native net total.
			get { return Garrora.Utils.ConvertBetweenExchangeRates(TotalGrossStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		[GarroraReportOptions(true, false, "Total Gross")]
		public string TotalGrossStoredText
		{
			get
			{
				if (Currency == null)
				{
					return TotalGrossStored.ToString();
				}
				return TotalGrossStored.ToString(Currency.DisplayFormat);
			}
		}

		/// <summary>
		/// Saved net plus saved tax; neither part is recomputed.
		/// </summary>
		public decimal TotalGrossStored
		{
			get { return _TotalStored + _TotalTaxStored; }
		}

		/// <summary>
		/// Fresh net total plus the tax total, which TotalTaxCalculated takes from the stored
		/// field.
		/// </summary>
		public decimal TotalGrossCalculated
		{
			get { return TotalNettCalculated + TotalTaxCalculated; }
		}

		[GarroraReportOptions(true, false, "Total Tax (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[Garrora.Attributes.ObjectTree("Total Tax (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Tax (Native)", "TotalTaxStoredNativeCurrency")]
		public decimal TotalTaxStoredNativeCurrency
		{
			get { return Garrora.Utils.ConvertBetweenExchangeRates(_TotalTaxStored, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		[GarroraReportOptions(true, false, "Total Tax")]
		public string TotalTaxStoredText
		{
			get
			{
				if (Currency == null)
				{
					return TotalTaxStored.ToString();
				}
				return TotalTaxStored.ToString(Currency.DisplayFormat);
			}
		}

		/// <summary>
		/// TotalTaxStored and TotalTaxCalculated share one field. A tax total typed in by hand
		/// stays until the next RefreshTotalTax, which runs after a line is added or removed, after
		/// a carriage tax change and after a rounding mode change.
		/// </summary>
		public decimal TotalTaxStored
		{
			get { return _TotalTaxStored; }
			set
			{
				if (propertyChangeChecks(this,_TotalTaxStored,value))
				{
					_TotalTaxStored = value;
					afterPropertyChanged();
				}
			}
		}

		public decimal TotalTaxCalculated
		{
			get { return _TotalTaxStored; }
			set
			{
				if (propertyChangeChecks(this,_TotalTaxStored,value))
				{
					_TotalTaxStored = value;
					afterPropertyChanged();
				}
			}
		}

		public decimal calculatedTax
		{
			get
			{
				decimal tax = new decimal();

				if (RoundItemTax)
				{
					tax += CarriageTaxAmount;
				}
				else
				{
					tax += CarriageTaxAmountNotRounded;
				}

				foreach (TPurchaseInvoiceItem item in Items)
				{
					if (RoundItemTax)
					{
						tax += item.TaxAmount;
					}
					else
					{
						tax += item.TaxAmountNotRounded;
					}
				}

				//Round it only when we're returning ie: never keep it rounded!
				return Rounding.Round(tax,2);
			}
		}

		/// <summary>
		/// True when the stored tax total no longer matches the lines; the SageL50 check refuses
		/// invoices where this is true.
		/// </summary>
		public bool CalculatedTaxDiffersFromEnteredTax
		{
			get { return calculatedTax != TotalTaxStored; }
		}

		/// <summary>
		/// Compares the stored carriage tax with carriage × rate / 100 to 2 places. Carriage 12.50
		/// at 20 expects 2.50, so a hand-entered 2.40 reads as different.
		/// </summary>
		public bool CalculatedCarriageTaxDiffersFromEnteredCarriageTax
		{
			get { return (Rounding.Round(Carriage * CarriageTaxRate / 100,2) != CarriageTaxAmount); }
		}

		/// <summary>
		/// Rebuilds the stored tax total from carriage and the live lines according to the rounding
		/// mode, rounds it to 2 places and returns it. It writes the field directly, so no
		/// privilege check or change notification fires.
		/// </summary>
		public decimal RefreshTotalTax()
		{
			List<TPurchaseInvoiceItem> itms = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);

			_TotalTaxStored = 0;

			//CARRIAGE
			if (RoundItemTax)
			{
				_TotalTaxStored += CarriageTaxAmount;
			}
			else
			{
				_TotalTaxStored += CarriageTaxAmountNotRounded;
			}

			foreach (TPurchaseInvoiceItem item in itms)
			{
				if (RoundItemTax)
				{
					_TotalTaxStored += item.TaxAmount;
				}
				else
				{
					_TotalTaxStored += item.TaxAmountNotRounded;
				}
			}


			// Rounding the sum rather than the parts is what keeps the unrounded mode accurate.
			_TotalTaxStored = Rounding.Round(_TotalTaxStored,2);

			return _TotalTaxStored;
		}

		#endregion

		#region "Currency Stuff"

		/// <summary>
		/// Read-only; the Currency setter is the only code that changes it after load.
		/// </summary>
		public int CurrencyID
		{
			get { return _CurrencyID; }
		}

		[GarroraReportOptions(true, false, "Currency")]
		public TCurrency Currency
		{
			get { return TCurrency.GetCurrencyOrDefault(_CurrencyID); }
			// Setting a currency copies its current exchange rate and rate date onto the invoice,
			// replacing any rate entered earlier.
			set
			{
				if (propertyChangeChecks(this,_CurrencyID, -999))
				{
					_CurrencyID = value.ID;
					_ExchangeRate = value.ExchangeRate;
					_ExchangeRateDate = value.RateDate;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Stamped with today's date whenever ExchangeRate changes, and with the currency's own
		/// rate date when Currency is set.
		/// </summary>
		[GarroraReportOptions(true, false, "Exchange Rate Date")]
		public DateTime ExchangeRateDate
		{
			get { return _ExchangeRateDate; }
			set
			{
				if (propertyChangeChecks(this, _ExchangeRateDate, value))
				{
					_ExchangeRateDate = value;
					afterPropertyChanged();
				}
			}
		}

		[GarroraReportOptions(true, false, "Exchange Rate")]
		public decimal ExchangeRate
		{
			get { return _ExchangeRate; }
			set
			{
				// A new rate also sets ExchangeRateDate to today, going through that property so
				// it gets its own checks and notification.
				if (propertyChangeChecks(this, _ExchangeRate, value))
				{
					_ExchangeRate = value;
					ExchangeRateDate = DateTime.Today;
					afterPropertyChanged();
				}
			}
		}

		#endregion

		#region "Company IHasCompany"

		/// <summary>
		/// Changing supplier drops the cached company so Company reloads it; addresses, currency
		/// and carriage tax code are not changed here.
		/// </summary>
		[Garrora.Attributes.PCNProperty(typeof(int), "Supplier", "CompanyID", DropDownSpec = "SUPPLIER_SELECT_BUTTON")]
		[Garrora.Attributes.PCNLookUpValue(typeof(TCompany), "DisplayName")]
		public int CompanyID
		{
			get { return _CompanyID; }
			set
			{
				if (propertyChangeChecks(this, _CompanyID, value))
				{
					_CompanyID = value;
					_Company = null;
					Company_CACHED = false;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Empty when no supplier loads, so reports never see null.
		/// </summary>
		[GarroraReportOptions(true, true, "Supplier")]
		public string CompanyName
		{
			get 
			{
				if (Company == null)
				{
					return "";
				}
				return Company.DisplayName;
			}
		}
		
		/// <summary>
		/// Empty when no supplier loads; otherwise the supplier's nominal code.
		/// </summary>
		[GarroraReportOptions(true, true, "Supplier Nominal Code")]
		public string CompanyNominalCode
		{
			get 
			{
				if (Company == null)
				{
					return "";
				}
				return Company.SupplierNominalCode;
			}
		}

		/// <summary>
		/// Empty when no supplier loads; otherwise the supplier's department number as text.
		/// </summary>
		[GarroraReportOptions(true, true, "Supplier Account Dept")]
		public string CompanyAccountDept
		{
			get 
			{
				if (Company == null)
				{
					return "";
				}
				return Company.AccountsDepartment.ToString();
			}
		}

		/// <summary>
		/// Under the Xero setting the customer account code is shown, the same ref
		/// AsAccountingInvoice sends to Xero; other providers show the supplier code. Computed once
		/// per cache flag.
		/// </summary>
		[GarroraReportOptions(true, true, "Supplier Account Code")]
		public string CompanyAccountCode
		{
			get
			{
				if (CompanyAccountCode_CACHED == false)
				{
					_CompanyAccountCode = string.Empty;
					if (Company != null)
					{
						if (Settings.Accounts.Provider == AccountsProvider.Xero)
						{
							_CompanyAccountCode = Company.CustomerAccountCode;
						}
						else
						{
							_CompanyAccountCode = Company.SupplierAccountCode;
						}
					}
					CompanyAccountCode_CACHED = true;
				}
				return _CompanyAccountCode;
			}
		}

		[ActionRecipient("Company (Main Contact)")]
		[Garrora.Attributes.ObjectTree("Supplier", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TCompany Company
		{
			// Loads with Any_USE_WITH_CARE on first read. A zero ID or a missing record caches
			// null, and null stays cached until CompanyID changes.
			get 
			{
				if (Company_CACHED == false)
				{
					_Company = null;
					try
					{
						if (CompanyID > 0)
						{
							_Company = new TCompany(CompanyID, eReadOptions.Any_USE_WITH_CARE);
						}
					}
					catch (RecordNotFoundException)
					{
					}
					Company_CACHED = true;
				}
				return _Company;
			}
		}

		#endregion

		#region "Address IHasUserDeliveryAddress"

		/// <summary>
		/// Changing the grouping drops the cached address so Address reloads the latest one.
		/// </summary>
		[Garrora.Attributes.PCNProperty(typeof(int), "Address", "AddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
		[Garrora.Attributes.PCNLookUpValue(typeof(TAddress), "DescriptionAndAddressOneLine")]
		public int AddressGrouping
		{
			get { return _AddressGrouping; }
			set
			{
				if (propertyChangeChecks(this,_AddressGrouping, value))
				{
					_AddressGrouping = value;
					_Address = null;
					Address_CACHED = false;
					afterPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Loads the most recent address in the grouping; zero or a missing record gives null,
		/// which is also cached.
		/// </summary>
		[GarroraReportOptions(true, true, "Address (owner)")]
		[Garrora.Attributes.ObjectTree("Address", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TAddress Address
		{
			get 
			{
				if (Address_CACHED == false)
				{
					_Address = null;
					try
					{
						if (_AddressGrouping > 0)
						{
							_Address = new TAddress(_AddressGrouping, eReadOptions.MostRecent);
						}
					}
					catch (RecordNotFoundException)
					{
					}
					Address_CACHED = true;
				}
				return _Address;
			}
		}

		/// <summary>
		/// True only when a delivery address exists whose ForeignTable is empty, that is, one not
		/// attached to another table.
		/// </summary>
		public bool UseUserDeliveryAddress
		{
			get
			{
				bool ret = false;
				if (this.DeliveryAddress != null)
				{
					if (this.DeliveryAddress.ForeignTable == null || this.DeliveryAddress.ForeignTable == "")
					{
						ret = true;
					}
				}
				return ret;
			}
			// Turning it on creates a new placeholder address straight away and points the invoice
			// at it; turning it off only resets the cache and keeps the current address ID.
			set
			{
				if (propertyChangeChecks(this, UseUserDeliveryAddress, value))
				{
					_UseUserDeliveryAddress = value;
					if (value)
					{
						//ADD A NEW ONLY: no copying yet
						TAddress item = new TAddress();
						item.Add_WithoutSiteRef(true);
						item.AddressText = "NEW ADDRESS";
						_DeliveryAddressID = item.ID;
					}
					DeliveryAddress_CACHED = false;
					afterPropertyChanged();
				}
			}
		}
		/// <summary>
		/// 0 when there is no delivery address, otherwise that address's grouping.
		/// </summary>
		[Garrora.Attributes.PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, " Delivery Address", "DeliveryAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
		[Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
		public int DeliveryAddressGrouping
		{
			get { return (this.DeliveryAddress == null ? 0 : this.DeliveryAddress.Grouping); }
		}
		/// <summary>
		/// Setting a new ID drops the loaded address so the getter reloads it.
		/// </summary>
		public int DeliveryAddressID
		{
			get { return _DeliveryAddressID; }
			set
			{
				if (propertyChangeChecks(this, _DeliveryAddressID, value))
				{
					_DeliveryAddressID = value;
					_DeliveryAddress = null;
					DeliveryAddress_CACHED = false;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Loaded addresses get this invoice as ParentObject; an ID of zero or below caches null.
		/// </summary>
		[GarroraReportOptions(true, true, "Address (delivery)")]
		[ActionRecipient("Delivery Address Contact")]
		[Garrora.Attributes.ObjectTree("Delivery Address", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TAddress DeliveryAddress
		{
			get 
			{
				if (DeliveryAddress_CACHED == false)
				{
					if (_DeliveryAddressID > 0)
					{
						try
						{
							_DeliveryAddress = new TAddress(_DeliveryAddressID, eReadOptions.Any_USE_WITH_CARE);
							_DeliveryAddress.ParentObject = this;
						}
						catch (RecordNotFoundException)
						{
						}
					}
					else
					{
						_DeliveryAddress = null;
					}
					DeliveryAddress_CACHED = true;
				}
				return _DeliveryAddress;
			}
			// The setter skips change checks and notification, marks the cache loaded and keeps
			// the ID in step, storing -1 for null.
			set
			{
				DeliveryAddress_CACHED = true;
				_DeliveryAddress = value;
				if (value == null)
				{
					_DeliveryAddressID = -1;
				}
				else
				{
					_DeliveryAddressID = value.ID;
				}
			}
		}


		#endregion

		#region "IHasPurchaseOrders"
		/// <summary>
		/// Forces PurchaseOrders to reload from the links on the next read.
		/// </summary>
		public void ClearPurchaseOrdersCachedFlag()
		{
			PurchaseOrders_CACHED = false;
		}

		/// <summary>
		/// One linked order shows its full number, several show a count such as "(x3)", and none
		/// gives an empty string.
		/// </summary>
		[GarroraReportOptions(true, false, "PO No")]
		public string PONumber
		{
			get
			{
				string poNumber = "";
				if (PurchaseOrders.Count == 1)
				{
					poNumber = PurchaseOrders[0].FullPONumber;
				}
				else if (PurchaseOrders.Count > 1)
				{
					poNumber = "(x" + PurchaseOrders.Count.ToString() + ")";
				}

				return poNumber;
			}
		}


		public TLinker.eLinkReason LinkToPOReason
		{
			get { return TLinker.eLinkReason.UNKNOWN; }
		}
		/// <summary>
		/// Linked orders come from TLinker in either link direction; each linked object of this
		/// type is cast to TPurchaseOrder.
		/// </summary>
		public List<TPurchaseOrder> PurchaseOrders
		{
			get
			{
				Utils.DebugGetter(PurchaseOrders_CACHED, _ID, "TPurchaseInvoice.PurchaseOrders");
				if (PurchaseOrders_CACHED == true)
				{
					return _PurchaseOrders;
				}

				if (PurchaseOrders_CACHED == false)
				{
					List<TBase> itms = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrder), TLinker.eLinkDirection.ANY, this);
					_PurchaseOrders = new List<TPurchaseOrder>();
					foreach (TBase item in itms)
					{
						_PurchaseOrders.Add((TPurchaseOrder)item);
					}

					foreach (TPurchaseInvoiceItem item in Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
					{
					}
					PurchaseOrders_CACHED = true;
				}
				return _PurchaseOrders;
			}
		}

        /// <summary>
        /// Creates and saves a purchase credit from this invoice: header values copied, carriage
        /// only when asked, then the chosen lines, each linked back to its source line. Finally the
        /// credit itself is linked to this invoice.
        /// </summary>
        public TPurchaseCredit CreatePurchaseCredit(bool includeCarriage, List<TPurchaseInvoiceItem> selectedItems)
        {
            TPurchaseCredit newItem = new TPurchaseCredit();
            newItem.Add();
            newItem.CompanyID = this.CompanyID;
            newItem.AddressGrouping = this.AddressGrouping;
            newItem.DeliveryAddressID = this.DeliveryAddressID;
            newItem.Title = this.Title;
            newItem.CreditDate = DateTime.Today;
            newItem.Currency = this.Currency;
            newItem.CategoryClassificationID = this.CategoryClassificationID;
            newItem.Notes = this.Notes;
            newItem.OurRef = this.OurRef;

            // Carriage, its tax code, rate, tax amount, nominal, cost centre and department are
            // copied together, so the credit keeps the invoice's carriage tax as entered.
            if (includeCarriage)
            {
                newItem.Carriage = this.Carriage;
                newItem.CarriageTaxCodeID = this.CarriageTaxCodeID;
                newItem.CarriageTaxRate = this.CarriageTaxRate;
                newItem.CarriageTaxAmount = this.CarriageTaxAmount;
                newItem.CarriageNominalCode = this.CarriageNominalCode;
                newItem.Sage200CarriageCostCentre = this.Sage200CarriageCostCentre;
                newItem.Sage200CarriageDept = this.Sage200CarriageDept;
            }
            // Null means every live line of the invoice.
            if (selectedItems == null)
            {
                selectedItems = this.Items.FindAll(o => o.InMemoryDeleted == false);
            }
            foreach (TPurchaseInvoiceItem item in selectedItems)
            {
                TPurchaseCreditItem newCreditItem = new TPurchaseCreditItem();
                newCreditItem.Add();
                newCreditItem.ParentObject = newItem;
                newCreditItem.PurchaseCreditID = newItem.ID;
                newCreditItem.PartReference = item.PartReference;
                newCreditItem.Quantity = item.Quantity;
                newCreditItem.ProductID = item.ProductID;
                newCreditItem.PriceEach = item.PriceEach;
                newCreditItem.Discount = item.Discount;
                newCreditItem.UnitOfPurchase = item.UnitOfPurchase;
                newCreditItem.SageNominalCode = item.SageNominalCode;
                newCreditItem.TaxCodeID = item.TaxCodeID;
                newCreditItem.TaxRate = item.TaxRate;
                newCreditItem.AccountsDepartment = item.AccountsDepartment;
                newCreditItem.Description = item.Description;
                newCreditItem.Description_Formatted = item.Description_Formatted;

                newCreditItem.Sage50ProjectId = item.Sage50ProjectId;
                newCreditItem.Sage50ProjectRef = item.Sage50ProjectRef;
                newCreditItem.Sage50ProjectCostCode = item.Sage50ProjectCostCode;

                // Line tax is copied, not recalculated, so each credit line keeps the invoice
                // line's figure.
                newCreditItem.TaxAmount = item.TaxAmount;

                // Links each credit line to its invoice line with reason CreatePCFromPI.
                new TLinker(item,newCreditItem,TLinker.eLinkReason.CreatePCFromPI);
                newItem.Items_IncludingDeleted.Add(newCreditItem);
            }
            
            // With carriage included the invoice's stored tax total is copied as is; without it
            // the total is worked out from the credit's copied lines.
            if (includeCarriage)
            {
                newItem.TotalTaxStored = this.TotalTaxStored;
            }
            else
            {
                newItem.TotalTaxStored = newItem.calculatedTax;
            }

            // The credit is saved before the header link is made, so the link is created after the
            // credit's save.
            newItem.Update();

			TLinker l = new TLinker(this, newItem, TLinker.eLinkReason.CreatePCFromPI);


            return newItem;
        }
		#endregion

		#region "IHasPurchaseCredits"
		public void ClearPurchaseCreditsCachedFlag()
		{
			PurchaseCredits_CACHED = false;
		}
		/// <summary>
		/// Linked credits come from TLinker in either direction, cached until
		/// ClearPurchaseCreditsCachedFlag runs.
		/// </summary>
		public List<TPurchaseCredit> PurchaseCredits
		{
			get
			{
				Utils.DebugGetter(PurchaseCredits_CACHED, _ID, "TPurchaseInvoice.PurchaseCredits");

				if (PurchaseCredits_CACHED == false)
				{
					List<TBase> itms = TLinker.GetListOfLinkedObjects(typeof(TPurchaseCredit), TLinker.eLinkDirection.ANY, this);
					_PurchaseCredits = new List<TPurchaseCredit>();
					foreach (TBase item in itms)
					{
						_PurchaseCredits.Add((TPurchaseCredit)item);
					}
					PurchaseCredits_CACHED = true;
				}
				return _PurchaseCredits;
			}
		}
		#endregion

		#region "IHasJobSheets"
		public void ClearJobsheetsFlag()
		{
			Jobs_CACHED = false;
		}
		/// <summary>
		/// Linked jobs come from TLinker in either direction, cached until ClearJobsheetsFlag runs.
		/// </summary>
		public List<TJob> Jobs
		{
			get
			{
				if (Jobs_CACHED == false)
				{
					List<TBase> itms = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);
					_Jobs = new List<TJob>();
					foreach (TBase item in itms)
					{
						_Jobs.Add((TJob)item);
					}
					Jobs_CACHED = true;
				}
				return _Jobs;
			}
		}
		/// <summary>
		/// Job numbers joined by commas without spaces, e.g. "101,102,103"; a single job shows its
		/// number alone, and none gives an empty string.
		/// </summary>
		[GarroraReportOptions(true, false, "Job Number/s")]
		public string JobNumber
		{
			get
			{
				if (Jobs.Count > 1)
				{
					string ret = "";
					int i;
					for (i = 0; i < Jobs.Count; i++)
					{
						if (i < Jobs.Count - 1)
						{
							ret += Jobs[i].JobNumber.ToString() + ",";
						}
						else
						{
							ret += Jobs[i].JobNumber.ToString();
						}
					}
					return ret;
				}
				else if (Jobs.Count == 1)
				{
					return Jobs[0].JobNumber.ToString();
				}
				return "";
			}
		}

		#endregion

		#region "IHasCalls"

		/// <summary>
		/// Calls are found by this table's name and this invoice's ID.
		/// </summary>
		public List<TCall> Calls
		{
			get
			{
				if (Calls_CACHED == false)
				{
					_Calls = TCall.GetList(DatabaseTableName, ID);
					Calls_CACHED = true;
				}
				return _Calls;
			}
		}

		public void ClearCallCachedFlag()
		{
			Calls_CACHED = false;
		}

		/// <summary>Creates a call of this kind stamped now, for this record and its company, and adds it.</summary>
		public TCall CreateCall(TCall.eCallType callType)
		{
			// The cache is cleared first so the new call shows on the next read of Calls.
			Calls_CACHED = false;
			var call = new TCall(callType);
			call.CallDateAndTime = DateTime.Now;
			call.CompanyID = CompanyID;
			call.ForeignID = ID;
			call.ForeignTable = DatabaseTableName;
			call.Add();
			return call;
		}

		#endregion

		#region IHasSignatures

		/// <summary>
		/// Not cached: every read of Signatures queries again.
		/// </summary>
		public List<TSignatureInstance> GetSignatures()
		{
			return TSignatureInstance.GetList(_databaseTableName, _ID);
		}

		public List<TSignatureInstance> Signatures
		{
			get { return this.GetSignatures(); }
		}

		/// <summary>
		/// Saves a signature instance for this invoice, then notifies the signature's owning
		/// contact.
		/// </summary>
		public void AddSignature(TSignature SignatureToAdd)
		{
			TSignatureInstance i = new TSignatureInstance();
			i.Add();
			i.SignatureID = SignatureToAdd.ID;
			i.OwnerID = SignatureToAdd.ForeignID;
			i.ForeignID = ID;
			i.ForeignTable = DatabaseTableName;
			i.InstanceDate = DateTime.Now;
			i.Update();

			//Notify the contact if necessary
			try
			{
				// The contact is notified only when loaded, when it is not the current user's own
				// contact and when it asked to be notified.
				TContact c = new TContact(SignatureToAdd.ForeignID, eReadOptions.Active);
				if (c.ID > 0 && TContext.Current.UserInfo.User.ContactID != c.ID && c.NotifyOnSignautreUse == true)
				{
					Garrora.eMessageTransport e = eMessageTransport.Unknown;
					// A transport name that does not parse leaves Unknown, which sends nothing.
					Enum.TryParse<Garrora.eMessageTransport>(c.NotifyOnSignatureUseTrasportation, out e);
					switch (e)
					{
						case Garrora.eMessageTransport.Unknown:
							break;
						case Garrora.eMessageTransport.SMTP:
							// Email goes through MSGraph when that setting is on; otherwise it
							// goes by SMTP from the configured sender.
							if (Settings.MSGraph.SendAutomatedEmailsViaMSGraph)
							{
								new Garrora.Data.TMessageQueue(eMessageTransport.MSGraph, c.EmailAddress, string.Empty, "Your signature has just been applied to PI " + InvoiceRef + " by " + TContext.Current.UserInfo.User.DisplayName);
							}
							else
							{
								new Garrora.Data.TMessageQueue(e, c.EmailAddress, Settings.SMTP.FromAddress, "Your signature has just been applied to PI " + InvoiceRef + " by " + TContext.Current.UserInfo.User.DisplayName);
							}
							break;
						case Garrora.eMessageTransport.SMS:
							new Garrora.Data.TMessageQueue(eMessageTransport.SMS, c.Mobile, Settings.TextMessage.FromNumber, "Your signature has just been applied to PI " + InvoiceRef + " by " + TContext.Current.UserInfo.User.DisplayName);
							break;
						case Garrora.eMessageTransport.Internal:
							// Internal messages need a user linked to the contact; without one
							// nothing is sent.
							if (c.User != null)
							{
								new Garrora.Data.TMessageQueue(eInternalMessageType.Message, "", c.User.ID, "Your signature has just been applied to PI " + InvoiceRef + " by " + TContext.Current.UserInfo.User.DisplayName, false);
							}
							break;
						default:
							break;
					}
				}
			}
			catch (Exception ex) { throw ex; }
		}
		#endregion

		#region "Linking and Searching"

		public TBase ObjectLinkItem
		{
			get { return this; }
		}

		/// <summary>
		/// LinkTitle and Reference both read "PI " followed by the invoice reference.
		/// </summary>
		public string LinkTitle
		{
			get { return "PI " + InvoiceRef; }
		}

		public DateTime? StartDate
		{
			get { return InvoiceDate; }
		}

		public string Reference
		{
			get { return "PI " + InvoiceRef; }
		}

		/// <summary>
		/// Links are dated by when the record was added, not by the invoice date.
		/// </summary>
		public DateTime LinkDate
		{
			get { return DateAdded; }
		}

		public string ObjectType
		{
			get { return _objectFriendlyName; }
		}

		/// <summary>
		/// Net total including carriage, as unformatted text.
		/// </summary>
		public string ObjectTotal
		{
			get { return TotalNettCalculated.ToString(); }
		}

		public string SearchTitle
		{
			get { return Title; }
		}

		public DateTime? SearchDateCreated
		{
			get { return DateTime.Now; }
		}

		public string SearchRef
		{
			get { return Reference; }
		}

		public string FriendlyDescription
		{
			get { return "Purchase Invoice"; }
		}

		#endregion

		#region "documents"


		/// <summary>
		/// Leaves out documents that are InMemoryDeleted and those that are archived or deleted;
		/// Documents below only leaves out the in-memory deletions.
		/// </summary>
		public List<TDocument> DocumentsNoData
		{
			get { return DocumentsNoDataIncludingDeleted.FindAll(o => {return !o.InMemoryDeleted && !o.ArchivedOrDeleted;}); }
        }

        [GarroraReportOptions(true, false, "Documents")]
        public List<TDocument> Documents
        {
            get { return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted); }
        }

        /// <summary>
        /// Loaded once per cache flag. The setter does not set the flag, so a list assigned before
        /// the first read is replaced when the getter loads.
        /// </summary>
        public List<TDocument> DocumentsNoDataIncludingDeleted
		{
			get
			{
				if (Documents_No_Data_CACHED == true)
				{
					return _DocumentsNoDataIncludingDeleted;
				}

				_DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, this._databaseTableName, this, false);
				Documents_No_Data_CACHED = true;

				return _DocumentsNoDataIncludingDeleted;
			}
			set
			{
				//NO PROPERTY CHANGE CHECKS!!!
				_DocumentsNoDataIncludingDeleted = value;
			}
		}

		/// <summary>
		/// Same pattern as the no-data list: a list assigned before the first read is replaced by
		/// the load.
		/// </summary>
		public List<TDocument> DocumentsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(Documents_CACHED, _ID, "TPurchaseInvoice.DocumentsIncludingDeleted");
				if (Documents_CACHED == true)
				{
					return _DocumentsIncludingDeleted;
				}

				_DocumentsIncludingDeleted = TDocument.GetList(_ID, this._databaseTableName, this);
				Documents_CACHED = true;

				return _DocumentsIncludingDeleted;
			}
			set
			{
				//NO PROPERTY CHANGE CHECKS!!!
				_DocumentsIncludingDeleted = value;
			}
		}

		/// <summary>
		/// Reference 123 and ID 45 give PurchaseInvoice\PurchaseInvoice PI 123 (45)\, since
		/// Reference adds the "PI " prefix.
		/// </summary>
		public string CloudStorageFolderPath
		{
			get
			{
				return $"PurchaseInvoice\\PurchaseInvoice {Reference} ({ID})\\";
			}
		}

		#endregion

		#region "Items"

		/// <summary>
		/// A new filtered list on every read, so adding to it does not add a line; use AddItem,
		/// which updates the real list.
		/// </summary>
		public List<TPurchaseInvoiceItem> Items
		{
			get { return Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted); }
		}

		/// <summary>
		/// A sorted copy of the live lines, so sorting it leaves the underlying list in its own
		/// order.
		/// </summary>
		public List<TPurchaseInvoiceItem> Items_OrderedByItemOrder
		{
			get
			{
				List<TPurchaseInvoiceItem> itms = new List<TPurchaseInvoiceItem>(Items);
				itms.Sort(new Comparison<TPurchaseInvoiceItem>(delegate(TPurchaseInvoiceItem a, TPurchaseInvoiceItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); }));
				return itms;
			}
		}

		/// <summary>
		/// Loads every line of this invoice once per cache flag.
		/// </summary>
		public List<TPurchaseInvoiceItem> Items_IncludingDeleted
		{
			get
			{
				Utils.DebugGetter(Items_IncludingDeleted_CACHED, _ID, "TPurchaseInvoice.Items_IncludingDeleted");
				if (Items_IncludingDeleted_CACHED == true)
				{
					return _Items_IncludingDeleted;
				}

				_Items_IncludingDeleted = TPurchaseInvoiceItem.GetList(this);
				Items_IncludingDeleted_CACHED = true;

				return _Items_IncludingDeleted;
			}
			// The setter runs the no-argument privilege check; as with documents, a list assigned
			// before the first read is replaced by the load.
			set
			{
				propertyChangeChecks();
				_Items_IncludingDeleted = value;
			}
		}

		/// <summary>
		/// True only when there is at least one live line and every live line is accepted; an
		/// invoice with no lines reads as not accepted.
		/// </summary>
		[Garrora.Attributes.ObjectTree("Accepted", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(bool), "Accepted", "Accepted", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		[GarroraReportOptions(true, false)]
		public bool Accepted
		{
			get
			{
				bool ret = true;
				if (Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted).Count == 0)
				{
					ret = false;
				}
				else
				{
					foreach (TPurchaseInvoiceItem item in Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
					{
						if (!item.Accepted)
						{
							ret = false;
							break;
						}
					}
				}
				return ret;
			}
			// Setting it writes the value to each live line, and nothing on the header.
			set
			{
				foreach (TPurchaseInvoiceItem item in Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
				{
					item.Accepted = value;
				}
			}
		}

		#endregion

		#region "Classifications and Action Lists"

		/// <summary>
		/// Empty when no category loads; otherwise the category's description.
		/// </summary>
		[Garrora.Attributes.ObjectTree("Category", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[GarroraReportOptions(true, false, "Category")]
		public string CategoryClassificationText
		{
			get
			{
				if (CategoryClassification == null)
				{
					return "";
				}
				return CategoryClassification.Description;
			}
		}

		/// <summary>
		/// Loads the category on first read; an ID of zero or below, or a missing record, caches
		/// null.
		/// </summary>
		public TClassification CategoryClassification
		{
			get
			{
				if (CategoryClassification_CACHED == false)
				{
					_CategoryClassification = null;
					try
					{
						if (_CategoryClassificationID > 0)
						{
							_CategoryClassification = new TClassification(_CategoryClassificationID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException)
					{
					}
					CategoryClassification_CACHED = true;
				}
				return _CategoryClassification;
			}
			// The setter changes the ID directly, with no change checks or notification.
			set
			{
				_CategoryClassification = value;
				_CategoryClassificationID = value.ID;
				CategoryClassification_CACHED = true;
			}
		}

		[Garrora.Attributes.PCNProperty(typeof(int), "Category", "CategoryClassificationID", DropDownSpec = "PURCHASEINVOICE_CATEGORY_DROPDOWN")]
		[Garrora.Attributes.PCNLookUpValue(typeof(TClassification), "Description")]
		public int CategoryClassificationID
		{
			get { return _CategoryClassificationID; }
			set
			{
				if (propertyChangeChecks(this, _CategoryClassificationID, value))
				{
					_CategoryClassificationID = value;
					CategoryClassification_CACHED = false;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Created on first read; UpdateSpecific saves classifications only if it was created.
		/// </summary>
		public TClassificationContainer ClassificationContainer
		{
			get
			{
				Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TPurchaseInvoice.ClassificationContainer");
				if (ClassificationContainer_CACHED == true)
				{
					return _ClassificationContainer;
				}

				_ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.PurchaseInvoice, _ID);
				ClassificationContainer_CACHED = true;
				return _ClassificationContainer;
			}
		}

		public eClassificationTableName ClassificationTable
		{
			get { return eClassificationTableName.PurchaseInvoice; }
		}

		public List<eClassificationTableName> ExtraClassificationTables
		{
			get { return new List<eClassificationTableName>(); }
		}

		/// <summary>
		/// Loads the user who added the record with Any_USE_WITH_CARE and caches it.
		/// </summary>
		public TUser CreatedByUser
		{
			get
			{
				if (CreatedByUser_CACHED == false)
				{
					_CreatedByUser = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE);
					CreatedByUser_CACHED = true;
				}
				return _CreatedByUser;
			}
		}

		/// <summary>
		/// Loaded on first use, and UpdateSpecific always reads this property, so every save loads
		/// the lists.
		/// </summary>
		public List<TActionList> ActionLists
		{
			get
			{
				if (ActionLists_CACHED == false)
				{
					_ActionLists = TActionList.GetList(DatabaseTableName, ID, this, false);
					ActionLists_CACHED = true;
				}
				return _ActionLists;
			}
		}

		public int? ActionListsCompletePercent
		{
			get { return TActionList.CalcCompletePercent(ActionLists); }
		}

		#endregion

		#region "Carriage"

		/// <summary>
		/// Carriage converted to the default currency the same way as the totals.
		/// </summary>
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Carriage (Native)", "CarriageNativeCurrency")]
		[Garrora.Attributes.ObjectTree("Carriage (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[GarroraReportOptions(true, true, "Carriage", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		public decimal CarriageNativeCurrency
		{
			get { return Utils.ConvertBetweenExchangeRates(Carriage, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate); }
		}

		/// <summary>
		/// Changing carriage recalculates carriage tax, which by way of CarriageTaxAmount refreshes
		/// the invoice tax total.
		/// </summary>
		public decimal Carriage
		{
			get { return _Carriage; }
			set
			{
				if (propertyChangeChecks(this, _Carriage, value))
				{
					_Carriage = value;
					RecalcCarriageTax();
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Changing the rate recalculates carriage tax and so the invoice tax total.
		/// </summary>
		[GarroraReportOptions(true, true, "Carriage Tax Rate")]
		public decimal CarriageTaxRate
		{
			get { return _CarriageTaxRate; }
			set
			{
				if (propertyChangeChecks(this, _CarriageTaxRate, value))
				{
					_CarriageTaxRate = value;
					RecalcCarriageTax();
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// A real change loads the new tax code and copies its rate into CarriageTaxRate, which
		/// recalculates carriage tax; assigning the same ID only resets the cached code.
		/// </summary>
		public int CarriageTaxCodeID
		{
			get { return _CarriageTaxCodeID; }
			set
			{
				if (propertyChangeChecks(this, _CarriageTaxCodeID, value))
				{
					bool changed = _CarriageTaxCodeID != value;
					_CarriageTaxCodeID = value;
					CarriageTaxCode_CACHED = false;
					if (changed)
					{
						CarriageTaxRate = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE).TaxRate;
					}
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Carriage × rate / 100 is kept to 6 places, then the 2-place figure is set through the
		/// CarriageTaxAmount property. When that setter accepts the value it also writes it over
		/// the unrounded field, so carriage 3.33 at 20 gives 0.666 and then 0.67 in both.
		/// </summary>
		private void RecalcCarriageTax()
		{
			_CarriageTaxNotRounded = Rounding.Round(Carriage * CarriageTaxRate / 100, 6);
			CarriageTaxAmount = Rounding.Round(_CarriageTaxNotRounded, 2);
		}

		/// <summary>
		/// CarriageTaxCode_Code and CarriageTaxCodeText return the same text, empty when no
		/// carriage tax code loads.
		/// </summary>
		[GarroraReportOptions(true, false, "Carriage Tax Code")]
		public string CarriageTaxCode_Code
		{
			get
			{
				if (CarriageTaxCode == null)
				{
					return "";
				}
				return CarriageTaxCode.Code.ToString();
			}
		}

		[GarroraReportOptions(true, false, "Carriage Tax Code")]
		public string CarriageTaxCodeText
		{
			get
			{
				if (CarriageTaxCode == null)
				{
					return "";
				}
				return CarriageTaxCode.Code.ToString();
			}
		}

		/// <summary>
		/// Loads the tax code for CarriageTaxCodeID on first read; an ID of zero or below, or a
		/// missing record, caches null.
		/// </summary>
		public TTaxCode CarriageTaxCode
		{
			get
			{
				if (CarriageTaxCode_CACHED == false)
				{
					_CarriageTaxCode = null;
					if (CarriageTaxCodeID > 0)
					{
						try
						{
							_CarriageTaxCode = new TTaxCode(CarriageTaxCodeID, eReadOptions.Any_USE_WITH_CARE);
						}
						catch (RecordNotFoundException)
						{
						}
					}
					CarriageTaxCode_CACHED = true;
				}
				return _CarriageTaxCode;
			}
		}

		/// <summary>
		/// Only RecalcCarriageTax, the CarriageTaxAmount setter and the loader change this field.
		/// </summary>
		public decimal CarriageTaxAmountNotRounded
		{
			get { return _CarriageTaxNotRounded; }
		}

		/// <summary>
		/// A direct assignment counts as exact: it replaces the unrounded figure too and refreshes
		/// the invoice tax total.
		/// </summary>
		public decimal CarriageTaxAmount
		{
			get { return _CarriageTax; }
			set
			{
				if (propertyChangeChecks(this, _CarriageTax, value))
				{
					_CarriageTax = value;
					_CarriageTaxNotRounded = value;
					RefreshTotalTax();
					afterPropertyChanged();
				}
			}
		}

		#endregion

		#region propertyChangeChecks

		/// <summary>
		/// Null is shown as an empty string.
		/// </summary>
		[DatabaseFieldName("Title")]
		[GarroraReportOptions(true, true, "Title")]
		[Garrora.Attributes.ObjectTree("Title", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string Title
		{
			get
			{
				if (_Title == null)
				{
					return "";
				}
				return _Title;
			}
			set
			{
				if (propertyChangeChecks(this, _Title, value))
				{
					_Title = value;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// May be null; AsAccountingInvoice sets a date on the posted invoice only when one is
		/// present.
		/// </summary>
		[Garrora.Attributes.ObjectTree("Invoice Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[Garrora.Attributes.PCNProperty(typeof(DateTime), "Invoice Date", "InvoiceDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[GarroraReportOptions(true, true, "Invoice Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		[GarroraDemoDate]
		public DateTime? InvoiceDate
		{
			get { return _InvoiceDate; }
			set
			{
				if (propertyChangeChecks(this, _InvoiceDate, value))
				{
					_InvoiceDate = value;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Null is shown as an empty string, so posting and DisplayName never get null.
		/// </summary>
		[DatabaseFieldName("InvoiceRef")]
		[GarroraReportOptions(true, true, "Invoice Ref")]
		[Garrora.Attributes.ObjectTree("Invoice Ref", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(string), "Invoice Ref", "InvoiceRef")]
		public string InvoiceRef
		{
			get
			{
				if (_InvoiceRef == null)
				{
					return "";
				}
				return _InvoiceRef;
			}
			set
			{
				if (propertyChangeChecks(this, _InvoiceRef, value))
				{
					_InvoiceRef = value;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Null is shown as an empty string; posted lines carry it as ExtOrderRef.
		/// </summary>
		[Garrora.Attributes.ObjectTree("Our Ref", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(string), "Our Ref", "OurRef")]
		[DatabaseFieldName("OurRef")]
		[GarroraReportOptions(true, true, "Our Ref")]
		public string OurRef
		{
			get
			{
				if (_OurRef == null)
				{
					return "";
				}
				return _OurRef;
			}
			set
			{
				if (propertyChangeChecks(this, _OurRef, value))
				{
					_OurRef = value;
					afterPropertyChanged();
				}
			}
		}

		[DatabaseFieldName("Sage200CarriageCostCentre")]
		public string Sage200CarriageCostCentre
		{
			get { return _Sage200CarriageCostCentre; }
			set
			{
				if (propertyChangeChecks(this, _Sage200CarriageCostCentre, value))
				{
					_Sage200CarriageCostCentre = value;
					afterPropertyChanged();
				}
			}
		}

		[DatabaseFieldName("Sage200CarriageDept")]
		public string Sage200CarriageDept
		{
			get { return _Sage200CarriageDept; }
			set
			{
				if (propertyChangeChecks(this, _Sage200CarriageDept, value))
				{
					_Sage200CarriageDept = value;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// GetList(onlyUnposted) selects rows where this flag is false or NULL.
		/// </summary>
		public bool PostedAccounts
		{
			get { return _PostedAccounts; }
			set
			{
				if (propertyChangeChecks(this, _PostedAccounts, value))
				{
					_PostedAccounts = value;
					afterPropertyChanged();
				}
			}
		}
		public DateTime? PostedAccountsDate
		{
			get { return _PostedAccountsDate; }
			set
			{
				if (propertyChangeChecks(this, _PostedAccountsDate, value))
				{
					_PostedAccountsDate = value;
					afterPropertyChanged();
				}
			}
		}

		[GarroraReportOptions(true, false, "Due Date")]
		[GarroraDemoDate]
		[Garrora.Attributes.ObjectTree("Due Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[Garrora.Attributes.PCNProperty(typeof(DateTime),"Due Date", "DueDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? DueDate
		{
			get { return _DueDate; }
			set
			{
				if (propertyChangeChecks(this, _DueDate, value))
				{
					_DueDate = value;
					afterPropertyChanged();
				}
			}
		}

		[GarroraReportOptions(true, false, "Accounts Description")]
		public string AccountsDescription
		{
			get { return _AccountsDescription; }
			set
			{
				if (propertyChangeChecks(this, _AccountsDescription, value))
				{
					_AccountsDescription = value;
					afterPropertyChanged();
				}
			}
		}
		/// <summary>
		/// Saved to and loaded from the CarriageNominalCode2 column.
		/// </summary>
		[GarroraReportOptions(true, false, "Carriage Nominal")]
		[DatabaseFieldName("CarriageNominalCode2")]
		public string CarriageNominalCode
		{
			get { return _CarriageNominalCode; }
			set
			{
				if (propertyChangeChecks(this, _CarriageNominalCode, value))
				{
					_CarriageNominalCode = value;
					afterPropertyChanged();
				}
			}
		}

		/// <summary>
		/// Distinct tax codes of the live lines in the order first seen, joined with ", "; lines
		/// coded 1, 2 and 1 give "1, 2", and lines without a code are skipped.
		/// </summary>
		[GarroraReportOptions(true, false, "Item Tax Code/s")]
		public string ItemsTaxCode
		{
			get
			{
				List<string> ret = new List<string>();

				foreach (TPurchaseInvoiceItem item in this.Items)
				{
					if (item.TaxCode != null)
					{
						if (!ret.Contains("" + item.TaxCode.Code)) ret.Add("" + item.TaxCode.Code);
					}
				}

				if (ret.Count == 0) { return ""; }

				StringBuilder sb = new StringBuilder();

				bool first = true;
				foreach (string tc in ret)
				{
					if (first)
					{
						sb.Append(tc);
					}
					else
					{
						sb.Append(", ");
						sb.Append(tc);
					}
					first = false;
				}

				return sb.ToString();
			}
		}

		/// <summary>
		/// Distinct non-empty nominals of the live lines, joined the same way.
		/// </summary>
		[GarroraReportOptions(true, false, "Item Nominal/s")]
		public string ItemsNominalCode
		{
			get
			{
				List<string> ret = new List<string>();

				foreach (TPurchaseInvoiceItem item in this.Items)
				{
					if (!String.IsNullOrEmpty(item.SageNominalCode))
					{
						if (!ret.Contains(item.SageNominalCode)) ret.Add(item.SageNominalCode);
					}
				}

				if (ret.Count == 0) { return ""; }

				StringBuilder sb = new StringBuilder();

				bool first = true;
				foreach (string tc in ret)
				{
					if (first)
					{
						sb.Append(tc);
					}
					else
					{
						sb.Append(", ");
						sb.Append(tc);
					}
					first = false;
				}

				return sb.ToString();
			}
		}
		/// <summary>
		/// Distinct departments above zero, joined the same way.
		/// </summary>
		[GarroraReportOptions(true, false, "Item Dept/s")]
		public string ItemsDeptCode
		{
			get
			{
				List<int> ret = new List<int>();

				foreach (TPurchaseInvoiceItem item in this.Items)
				{
					if (item.AccountsDepartment > 0)
					{
						if (!ret.Contains(item.AccountsDepartment)) ret.Add(item.AccountsDepartment);
					}
				}

				if (ret.Count == 0) { return ""; }

				StringBuilder sb = new StringBuilder();

				bool first = true;
				foreach (int tc in ret)
				{
					if (first)
					{
						sb.Append(tc);
					}
					else
					{
						sb.Append(", ");
						sb.Append(tc);
					}
					first = false;
				}

				return sb.ToString();
			}
		}

		#endregion

		#region Internal Accounting

		/// <summary>
		/// Maps a settings choice to a field of the supplier address; values with no case give an
		/// empty string. Called only after Address is known not to be null.
		/// </summary>
		private string populateSage50AddressField(Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField)
		{
			switch (garroraAddressField)
			{
				case Settings.Accounts.SageL50.eGarroraAddressField.Line1:
					return Address.Line1;
				case Settings.Accounts.SageL50.eGarroraAddressField.Line2:
					return Address.Line2;
				case Settings.Accounts.SageL50.eGarroraAddressField.Line3:
					return Address.Line3;
				case Settings.Accounts.SageL50.eGarroraAddressField.County:
					return Address.County;
				case Settings.Accounts.SageL50.eGarroraAddressField.Town:
					return Address.Town;
				case Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
					return Address.Postcode;
				default:
					return "";
			}
		}

		/// <summary>
		/// The same mapping applied to the delivery address.
		/// </summary>
		private string populateSage50DeliveryAddressField(Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField)
		{
			switch (garroraAddressField)
			{
				case Settings.Accounts.SageL50.eGarroraAddressField.Line1:
					return DeliveryAddress.Line1;
				case Settings.Accounts.SageL50.eGarroraAddressField.Line2:
					return DeliveryAddress.Line2;
				case Settings.Accounts.SageL50.eGarroraAddressField.Line3:
					return DeliveryAddress.Line3;
				case Settings.Accounts.SageL50.eGarroraAddressField.County:
					return DeliveryAddress.County;
				case Settings.Accounts.SageL50.eGarroraAddressField.Town:
					return DeliveryAddress.Town;
				case Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
					return DeliveryAddress.Postcode;
				default:
					return "";
			}
		}

		/// <summary>
		/// Checks a QBO transaction in stages: the supplier exists or can be created, DRC lines
		/// have a negative purchase rate, every line and carriage has a tax code, the single-item
		/// rules hold, the analysis found every entry, and each tax code is set up both locally and
		/// in QBO. Each later stage runs only while info.OK is true.
		/// </summary>
		internal static void CheckForAccountsQBO(AccountingCheckInfo info, QBOAccountsProvider ap
										, QBOPurchaseTransaction accountsInvoice
										, List<TBase> items 
										, TCompany company 
										, decimal carriage 
										, TTaxCode carriageTaxCode
										, bool postAsSingleItem, CheckStuff checkStuff)
		{
			// A missing supplier fails at once and none of the other stages run.
			if (company == null)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCustomer;
				info.AdditionalInfo = "Missing supplier";
				info.OK = false;
			}
			else
			{
				bool contains;
				//Because the contact may be created using a different (so passed) provider we need to make sure it exists
				string supplierName = QBOAccountsProvider.GetCompanyName(company);
				// With the cache on, supplier existence is read from the cache; otherwise the
				// provider is asked directly.
				bool useCache = Settings.Accounts.QBO.EnableCache;
				if (useCache)
				{
					contains = TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, supplierName);
				}
				else
				{
					contains = ap.SupplierExists(supplierName);
				}

				if (!contains)
				{
					if (Settings.Accounts.QBO.AutomaticallyCreateNewAccounts)
					{
						// Creates the vendor, clears the contact cache so the new name can be
						// found, and checks again; with the cache on, the new supplier's ID is
						// copied onto the transaction.
						var feedback = ap.CreateVendorAndPost(company, false);
						if (feedback.PostStatus == QBOPostFeedback.eQBOPostStatus.Success)
						{
							TContext.Current.ConnectionSpecificData.AccountsCache.InvalidateContactCache();
							if (useCache)
							{
								contains = TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, supplierName);
							}
							else
							{
								contains = ap.SupplierExists(supplierName);
							}
							if (contains)
							{
								if (useCache)
								{
									accountsInvoice.SupplierId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactIdForContactName(ap, supplierName);
								}
							}
							else
							{
								info.AdditionalInfo = "'" + supplierName + "'";
								info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
								info.OK = false;
								return;
							}
						}
						else
						{
							// Creation failure reports the provider's feedback message.
							info.AdditionalInfo = feedback.Message;
							info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
							info.OK = false;
						}
					}
					else
					{
						info.OK = false;
						info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
						info.AdditionalInfo = "'" + supplierName + "'";
					}

				}



				//Check DRC!
				if (info.OK)
				{
					// For each DRC line, the rate is found by TaxRateID in checkStuff.QBOtaxCodes
					// and sets DRCTaxRate and DRCTaxAmount = net × rate / 100 to 2 places; a net
					// of 200 at 20 gives 40.00.
					foreach (var item in accountsInvoice.Items)
					{
						QBOPurchaseItem qboItem = (QBOPurchaseItem)item;
						if (qboItem.IsDRC)
						{
							QBOAccountsProvider.QBOTaxRate qboTR = checkStuff.QBOtaxCodes.Find(o => o.RateID == qboItem.TaxRateID);
							QBOAccountsProvider.QBOTaxRate qboTRN = null;
							if (qboTR != null)
							{
								qboItem.DRCTaxRate = Convert.ToDecimal(qboTR.Rate);
								qboItem.DRCTaxAmount = Rounding.Round(Convert.ToDecimal(qboItem.NetAmount) * Convert.ToDecimal(qboTR.Rate) / 100, 2);

								// The first purchase rate with the same code and a rate below zero
								// supplies DRCNegativeTaxRateID; without one the check fails,
								// naming the rate.
								List<QBOAccountsProvider.QBOTaxRate> qboTRs = checkStuff.QBOtaxCodes.FindAll(o => (o.Code == qboTR.Code && !o.IsSales && o.Rate < 0));
								if (qboTRs.Count > 0)
								{
									qboTRN = qboTRs[0];
								}
								if (qboTRN != null)
								{
									qboItem.DRCNegativeTaxRateID = qboTRN.RateID;
								}
								else
								{
									info.AdditionalInfo = qboTR.Description + " (code " + qboTR.Code + ")";
									info.ErrorCode = AccountingCheckInfo.eErrorCode.qboCannotFindMatchingDRCPurchaseRate;
									info.OK = false;
								}
							}
							else
							{
								info.AdditionalInfo = "RATE NOT FOUND!";
								info.ErrorCode = AccountingCheckInfo.eErrorCode.qboCannotFindMatchingDRCPurchaseRate;
								info.OK = false;
							}
						}
					}
				}


				if (info.OK)
				{
					// Gathers the distinct tax codes of the given lines, which may be invoice,
					// credit or order lines; a line with no code sets vatCodeMissing, but the loop
					// carries on.
					List<int> taxCodes = new List<int>();
					foreach (TBase ti in items)
					{
						if (ti is TPurchaseInvoiceItem)
						{
							if (((TPurchaseInvoiceItem)ti).TaxCode == null)
							{
								info.OK = false;
								info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
							}
							else if (!taxCodes.Contains(((TPurchaseInvoiceItem)ti).TaxCode.Code))
							{
								taxCodes.Add(((TPurchaseInvoiceItem)ti).TaxCode.Code);
							}
						}
						else if (ti is TPurchaseCreditItem)
						{
							if (((TPurchaseCreditItem)ti).TaxCode == null)
							{
								info.OK = false;
								info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
							}
							else if (!taxCodes.Contains(((TPurchaseCreditItem)ti).TaxCode.Code))
							{
								taxCodes.Add(((TPurchaseCreditItem)ti).TaxCode.Code);
							}
						}
						else if (ti is TPurchaseOrderItem)
						{
							if (((TPurchaseOrderItem)ti).TaxCode == null)
							{
								info.OK = false;
								info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
							}
							else if (!taxCodes.Contains(((TPurchaseOrderItem)ti).TaxCode.Code))
							{
								taxCodes.Add(((TPurchaseOrderItem)ti).TaxCode.Code);
							}
						}
					}
					//as carriage is a line in itemised mode, its taxcode also has to be validated
					if (carriage > decimal.Zero)
					{
						if (carriageTaxCode == null)
						{
							info.OK = false;
							info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCarriageVatCode;
						}
						else if (!taxCodes.Contains(carriageTaxCode.Code))
						{
							taxCodes.Add(carriageTaxCode.Code);
						}
					}

					// Single-item posting needs exactly one tax code over lines and carriage,
					// exactly one effective identifier among the non-carriage entries, and no
					// entry left NotFound; the first rule that fails sets the error.
					if (postAsSingleItem)
					{
						if (taxCodes.Count != 1)
						{
							info.OK = false;
							info.ErrorCode = AccountingCheckInfo.eErrorCode.qboTaxSingleItem;
						}
						else if (accountsInvoice.Analysis.EffectiveIdentifierCount_ExcludingCarriage != 1)
						{
							info.OK = false;
							info.ErrorCode = AccountingCheckInfo.eErrorCode.qboPartRefDescSingleItem;
						}
						else if (accountsInvoice.Analysis.Items.Exists(o => o.ProductLinkStatus == QBOItemAnalyser.eProductLinkStatus.NotFound))
						{
							info.OK = false;
							info.ErrorCode = AccountingCheckInfo.eErrorCode.qboExpenseProductServiceNotFound;
							QBOItemAnalyser.Item nfItem = accountsInvoice.Analysis.Items.Find(o => o.ProductLinkStatus == QBOItemAnalyser.eProductLinkStatus.NotFound);
							if (Settings.Accounts.QBO.ExpenseItemOptionOnlyByAccount)
							{
								info.AdditionalInfo = "Account: '" + nfItem.Nominal + "'";
							}
							else
							{
								info.AdditionalInfo = "Product: '" + nfItem.ProductCode + "' Account: '" + nfItem.Nominal + "' Desc: '" + nfItem.Description + "'";
							}
						}
					}
					else
					{
						// Itemised posting reports the first NotFound entry, giving just its
						// account or its product, account and description, depending on the
						// setting.
						foreach (QBOItemAnalyser.Item item in accountsInvoice.Analysis.Items)
						{
							if (item.ProductLinkStatus == QBOItemAnalyser.eProductLinkStatus.NotFound)
							{
								info.OK = false;
								info.ErrorCode = AccountingCheckInfo.eErrorCode.qboExpenseProductServiceNotFound;
								if (Settings.Accounts.QBO.ExpenseItemOptionOnlyByAccount)
								{
									info.AdditionalInfo = "Account: '" + item.Nominal + "'";
									break;
								}
								else
								{
									info.AdditionalInfo = "Product: '" + item.ProductCode + "' Account: '" + item.Nominal + "' Desc: '" + item.Description + "'";
									break;
								}
							}
						}
					}


					if (info.OK)
					{
						//Check Tax Codes
						List<QBOAccountsProvider.QBOTaxRate> taxRates = checkStuff.QBOtaxCodes;
						// Each collected code must exist locally, must carry both
						// QBOSalesTaxCodeID and QBOSalesTaxRateID, and that pair must appear in
						// the QBO rate list; a later failing code overwrites the details of an
						// earlier one.
						List<TTaxCode> garroraTaxCodes = TTaxCode.GetList();
						foreach (int code in taxCodes)
						{
							if (!garroraTaxCodes.Exists(o => o.Code == code))
							{
								info.OK = false;
								info.ErrorCode = AccountingCheckInfo.eErrorCode.qboTaxCodeMissingFromGarrora;
								info.AdditionalInfo = code.ToString();
							}
							else
							{
								TTaxCode tc = garroraTaxCodes.Find(o => o.Code == code);
								String qbtaxcoderef = tc.QBOSalesTaxCodeID;
								String qbtaxrateid = tc.QBOSalesTaxRateID;
								if (String.IsNullOrEmpty(qbtaxcoderef) || String.IsNullOrEmpty(qbtaxrateid))
								{
									info.OK = false;
									info.ErrorCode = AccountingCheckInfo.eErrorCode.qboTaxCodeSetupBlank;
									info.AdditionalInfo = code.ToString();
								}
								else
								{
									if (!taxRates.Exists(o => o.Code == qbtaxcoderef && o.RateID == qbtaxrateid))
									{
										info.OK = false;
										info.ErrorCode = AccountingCheckInfo.eErrorCode.qboTaxCodeSetupNotFoundInQBO;
										info.AdditionalInfo = code.ToString();
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks in stages against the Sage200 provider; each later stage runs only while info.OK
		/// is still true.
		/// </summary>
		private void CheckForAccountsSage200(AccountingCheckInfo info, IAccountsProvider ap, IInvoice accountsInvoice)
		{
			List<TaxCode> taxCodes = ap.GetTaxCodes();

			// aagans is read from IsAutoGenerateAccountNumbersSet_PURCHASE of the library for the
			// configured version, 16 to 20; any other version leaves it false.
			bool aagans = false;
			if (Settings.Accounts.Sage200.Version == 16)
			{
				aagans = new Sage200Core16.Sage200_16_App().IsAutoGenerateAccountNumbersSet_PURCHASE;
			}
			else if (Settings.Accounts.Sage200.Version == 17)
			{
				aagans = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App().IsAutoGenerateAccountNumbersSet_PURCHASE;
			}
			else if (Settings.Accounts.Sage200.Version == 18)
			{
				aagans = new Sage200Core18.Sage200_18_App().IsAutoGenerateAccountNumbersSet_PURCHASE;
			}
			else if (Settings.Accounts.Sage200.Version == 19)
			{
				aagans = new Sage200Core19.Sage200_19_App().IsAutoGenerateAccountNumbersSet_PURCHASE;
			}
			else if (Settings.Accounts.Sage200.Version == 20)
			{
				aagans = new Sage200Core20.Sage200_20_App().IsAutoGenerateAccountNumbersSet_PURCHASE;
			}

			// When aagans is false, a blank ref or one longer than 8 characters is rejected before
			// the supplier lookup.
			if (!aagans)
			{
				if (info.OK)
				{
					if (accountsInvoice.AccountRef == null || accountsInvoice.AccountRef == "")
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.blankAccountRef;
					}
				}

				if (info.OK)
				{
					if (accountsInvoice.AccountRef.Length > 8)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.sage200accountCodeLength;
						info.AdditionalInfo = accountsInvoice.AccountRef;
					}
				}
			}

			if (info.OK)
			{
				// When the supplier is missing and auto-create is on, the supplier is saved as a
				// new purchase record; the check passes again only if the supplier then exists.
				if (ap.SupplierExists(accountsInvoice.AccountRef) == false)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
					info.AdditionalInfo = accountsInvoice.AccountRef;
					if (Company != null && Settings.Accounts.Sage200.AutoCreateNewAccounts)
					{

						IPurchaseRecord cs = Company.AsAccountingPurchaseRecord(ap);
						String resultAccountRef = "";
						if (((Sage200PurchaseRecord)cs).SaveAsNew(out resultAccountRef))
						{
							// A blank ref with aagans set takes the generated ref: it is saved to
							// the company, with one retry after Reload on a lock error, and then
							// used on the invoice.
							if (accountsInvoice.AccountRef == "" & aagans)
							{
								//Update the account
								try
								{
									Company.SupplierAccountCode = resultAccountRef;
									Company.Update();
								}
								catch (GarroraLockException)
								{
									Company.Reload();
									try
									{
										Company.SupplierAccountCode = resultAccountRef;
										Company.Update();
									}
									catch (GarroraLockException cle2)
									{
										info.ErrorCode = AccountingCheckInfo.eErrorCode.companyLocked;
										string userName = "Unknown";
										try
										{
											// A second lock error reports who holds the lock and
											// for how long, then stops the check.
											userName = new TUser(cle2.Data1, eReadOptions.AnyButDraft).ToString();
										}
										catch (RecordNotFoundException)
										{
										}
										TLock il = new TLock(cle2.Data2, eReadOptions.Active);
										// Lock age in seconds, cut to whole seconds: 125.7 becomes
										// 125 before it is turned into friendly text.
										double pass = DateTime.Now.Subtract(il.DateAdded).TotalSeconds;
										info.AdditionalInfo = userName + " " + Utils.FriendlyTimePeriod((int)pass);
										return;
									}
								}
								accountsInvoice.AccountRef = resultAccountRef;
							}
							if (ap.SupplierExists(accountsInvoice.AccountRef))
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.unknown;
								info.OK = true;
							}
						}
					}
				}
			}

			if (info.OK)
			{
				// Adds carriage net to each line's full net; a total of exactly 0 is rejected, so
				// lines of +50 and −50 also fail.
				double total = accountsInvoice.CarriageNet;
				foreach (InvoiceItem item in accountsInvoice.Items)
				{
					total += item.FullNetAmount;
				}
				if (total == 0)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.zeroValue;
				}
			}

			if (info.OK)
			{
				// Positive carriage with a nominal must exist as nominal, cost centre and
				// department together, and its tax code must appear in the provider's list exactly
				// as sent.
				if (accountsInvoice.CarriageNet > 0)
				{
					if (!String.IsNullOrEmpty(accountsInvoice.CarriageNominalCode))
					{
						if (((Sage200Provider)ap).NominalExists(accountsInvoice.CarriageNominalCode, accountsInvoice.CarriageNominalCode_CC, accountsInvoice.CarriageNominalCode_Dept) == false)
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
							info.AdditionalInfo = accountsInvoice.CarriageNominalCode + " " + accountsInvoice.CarriageNominalCode_CC + " " + accountsInvoice.CarriageNominalCode_Dept;
						}
						else
						{
							if (taxCodes.Find(o => o.Code == accountsInvoice.CarriageTaxCode) == null)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
								info.AdditionalInfo = accountsInvoice.CarriageTaxCode;
							}
						}
					}
				}
			}

			if (info.OK)
			{
				// Line checks stop at the first failing line; lines with an empty nominal are not
				// checked.
				foreach (InvoiceItem item in accountsInvoice.Items)
				{
					if (!String.IsNullOrEmpty(item.NominalCode))
					{
						if (((Sage200Provider)ap).NominalExists(item.NominalCode, item.NominalCode_CC, item.NominalCode_Dept) == false)
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
							info.AdditionalInfo = item.NominalCode + " " + item.NominalCode_CC + " " + item.NominalCode_Dept;
							break;
						}
						else
						{
							if (item.TaxCode == null)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
								break;
							}
							if (taxCodes.Find(o => o.Code == item.TaxCode) == null)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeNotFound;
								info.AdditionalInfo = item.TaxCode;
								break;
							}
						}
					}

				}

			}


		}

		/// <summary>
		/// Checks in stages like the Sage200 check, with some differences: the ref is always
		/// required and limited to 8 characters, carriage needs a nominal, the entered tax must
		/// match the recomputed tax, and every line needs a nominal. Project checks run last.
		/// </summary>
		private void CheckForAccountsSageL50(AccountingCheckInfo info, IAccountsProvider ap, IInvoice accountsInvoice, CheckStuff checkStuff)
		{
			List<TaxCode> taxCodes = ap.GetTaxCodes();

			if (info.OK)
			{
				if (accountsInvoice.AccountRef == null || accountsInvoice.AccountRef == "")
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.blankAccountRef;
				}
			}

			if (info.OK)
			{
				if (accountsInvoice.AccountRef != null && accountsInvoice.AccountRef.Length > 8)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.accountRefTooLong;
				}
			}

			if (info.OK)
			{
				if (ap.SupplierExists(accountsInvoice.AccountRef) == false)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
					info.AdditionalInfo = accountsInvoice.AccountRef;
					if (Company != null && Settings.Accounts.SageL50.AutoCreateNewAccounts)
					{
						IPurchaseRecord pr = Company.AsAccountingPurchaseRecord(ap);
						// Auto-create saves the supplier and passes only if the same ref is then
						// found.
						if (pr.SaveAsNew() == true)
						{
							if (ap.SupplierExists(accountsInvoice.AccountRef) == true)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.unknown;
								info.OK = true;
							}
						}
					}
				}
			}

			if (info.OK)
			{
				double total = accountsInvoice.CarriageNet;
				foreach (InvoiceItem item in accountsInvoice.Items)
				{
					total += item.FullNetAmount;
				}
				if (total == 0)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.zeroValue;
				}
			}


			if (info.OK)
			{
				if (accountsInvoice.CarriageNet > 0)
				{
					if (String.IsNullOrEmpty(accountsInvoice.CarriageNominalCode))
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCarriageNominal;
					}
					else
					{
						if (ap.NominalExists(accountsInvoice.CarriageNominalCode) == false)
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
							info.AdditionalInfo = accountsInvoice.CarriageNominalCode;
						}
						else
						{
							// Tax codes are looked up as "T" followed by the code, so code 1 is
							// looked up as "T1".
							if (taxCodes.Find(o => o.Code == ("T" + accountsInvoice.CarriageTaxCode)) == null)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
								info.AdditionalInfo = "T" + accountsInvoice.CarriageTaxCode;
							}
						}
					}
				}
			}

			// Refuses an invoice whose stored tax total differs from the recomputed one.
			if (info.OK)
			{
				if (CalculatedTaxDiffersFromEnteredTax)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.overallCustomTaxNotAllowed;
				}
			}

			if (info.OK)
			{
				foreach (InvoiceItem item in accountsInvoice.Items)
				{
					if (String.IsNullOrEmpty(item.NominalCode))
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.missingItemNominal;
						break;
					}

					if (ap.NominalExists(item.NominalCode) == false)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.nominalNotFound;
						info.AdditionalInfo = item.NominalCode;
						break;
					}

					if (item.TaxCode == null)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
						break;
					}
					if (taxCodes.Find(o => o.Code == ("T" + item.TaxCode)) == null)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeNotFound;
						info.AdditionalInfo = "T" + item.TaxCode;
						break;
					}

				}

			}

			// Project checks run whatever the earlier outcome, but they do nothing unless info.OK
			// is still true.
			DoSage50ProjectPIPCChecks(ref info, accountsInvoice, ap, checkStuff);
		}

		/// <summary>
		/// Runs only when the earlier checks passed, the data version is 24 or later, the project
		/// link is enabled, the module reports support, and at least one line has a project ID or
		/// cost code.
		/// </summary>
		public static void DoSage50ProjectPIPCChecks(ref AccountingCheckInfo info, IInvoice accountsInvoice, IAccountsProvider ap, CheckStuff checkStuff)
        {
            if (info.OK && Garrora.Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && !Settings.Accounts.SageL50.DisableProjectLink)
            {
                if (((SageAccountsProvider)ap).ProjectModuleSupported())
                {
                    if (accountsInvoice.Items.Exists(o => o.SageProjectId.HasValue || (string.IsNullOrEmpty(o.SageProjectCostCode) == false)))
                    {
                        // First, each line must carry a project ID and a cost code together; a
                        // line with only one of them fails with that value named.
                        foreach (var item in accountsInvoice.Items)
                        {
                            if (item.SageProjectId.HasValue && string.IsNullOrEmpty(item.SageProjectCostCode))
                            {
                                info.OK = false;
                                info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCostCode;
                                info.AdditionalInfo = item.SageProjectRef;
                                break;
                            }
                            else if (item.SageProjectId.HasValue == false && string.IsNullOrEmpty(item.SageProjectCostCode) == false)
                            {
                                info.OK = false;
                                info.ErrorCode = AccountingCheckInfo.eErrorCode.missingProjectID;
                                info.AdditionalInfo = item.SageProjectCostCode;
                                break;
                            }
                        }

                        // Then every project ID must be in checkStuff.ProjectIDs, and after that
                        // every cost code in checkStuff.ProjectCostCodes; each stage stops at its
                        // first failing line.
                        if (info.OK)
                        {
                            foreach (var item in accountsInvoice.Items)
                            {
                                if (item.SageProjectId.HasValue)
                                {
                                    if (checkStuff.ProjectIDs.Contains(item.SageProjectId.Value) == false)
                                    {
                                        info.OK = false;
                                        info.ErrorCode = AccountingCheckInfo.eErrorCode.invalidProjectID;
                                        info.AdditionalInfo = "projectId=" + item.SageProjectId.Value.ToString() + " ref='" + item.SageProjectRef + "'";
                                        break;
                                    }
                                }
                            }
                        }

                        if (info.OK)
                        {
                            foreach (var item in accountsInvoice.Items)
                            {
                                if (string.IsNullOrEmpty(item.SageProjectCostCode) == false)
                                {
                                    if (checkStuff.ProjectCostCodes.Contains(item.SageProjectCostCode) == false)
                                    {
                                        info.OK = false;
                                        info.ErrorCode = AccountingCheckInfo.eErrorCode.invalidCostCode;
                                        info.AdditionalInfo = "cost code = '" + item.SageProjectCostCode + "'";
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
		/// <summary>
		/// Note that these checks mostly rely on the 'refresh' function being called and the cache being reliable later on.
		/// </summary>
		/// <param name="info"></param>
		/// <param name="accountsPI"></param>
		private void CheckForAccountsXero(AccountingCheckInfo info, Garrora.Accounting.Providers.Xero.IXeroAccountsProvider ap, IInvoice accountsPI)
		{
			// In itemised mode the stored tax must equal carriage tax plus each line's rounded
			// TaxAmount, whatever RoundItemTax says. Carriage tax 2.00 with lines of 10.00 and
			// 5.00 needs a stored 17.00.
			if (Settings.Accounts.Xero.PostPIAsSingleItem == false)
			{
				//Check tax matches!
				decimal generatedTax = this.CarriageTaxAmount;
				foreach (TPurchaseInvoiceItem item in this.Items)
				{
					generatedTax += item.TaxAmount;
				}
				if (Garrora.Utilities.Rounding.Round(generatedTax,2) != TotalTaxStored)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.xeroPOTaxTotalDifferentToItems;
					if (this.CarriageTaxAmount > decimal.Zero)
					{
						info.AdditionalInfo = "PI Tax : " + TotalTaxStored.ToString(Currency.DisplayFormat) + ",   Total of Item/Carriage Tax " + Rounding.Round(generatedTax,2).ToString(Currency.DisplayFormat);
					}
					else
					{
						info.AdditionalInfo = "PI Tax : " + TotalTaxStored.ToString(Currency.DisplayFormat) + ",   Total of Item Tax " + Rounding.Round(generatedTax,2).ToString(Currency.DisplayFormat);
					}
					// A mismatch ends the check at once, without the contact checks.
					return;
				}
			}


			//Check currencies
			List<Garrora.Accounting.Currency> currencies = TContext.Current.ConnectionSpecificData.AccountsCache.GetCurrencies(ap);
			if (Currency == null)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCurrency;
				return;
			}
			else
			{
				// Base currencies are compared only when Xero reports one; a mismatch stops the
				// check.
				if (currencies.Exists(o => o.BaseCurrency == true))
				{
					if (currencies.Find(o => o.BaseCurrency == true).Code != TCurrency.DefaultCurrency.ISOCODEA)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.systemBaseCurrenciesMismatch;
						info.AdditionalInfo = "Garrora and Xero base currencies must match.  Garrora:" + TCurrency.DefaultCurrency.ISOCODEA + "  Xero:" + currencies.Find(o => o.BaseCurrency == true).Code;
						return;
					}
				}
			}



			// A missing supplier stops the check, since the contact checks below read Company.
			if (Company == null)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.missingSupplier;
				info.AdditionalInfo = "Purchase invoice has no supplier.";
				return;
			}


			// Matching by number needs an account code unless new numbers are generated.
			if (Settings.Accounts.Xero.MatchContactByAccountNumber == true && String.IsNullOrEmpty(Company.CustomerAccountCode) && Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts == false)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
				info.AdditionalInfo = "The account number for '" + Company.DisplayName + "' is missing";
				return;
			}


			bool contactExists;
			// Without a cache the contact ID is fetched live, by account ref or by display name;
			// an empty GUID means not found and is replaced by null on the invoice.
			if (Settings.Accounts.Xero.ContactCacheMode == Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
			{
				if (Settings.Accounts.Xero.MatchContactByAccountNumber)
				{
					if (ap is XeroAccountsProvider)
					{
						((IXeroInvoice)accountsPI).ContactId = ((XeroAccountsProvider)ap).GetXeroContactIDFromGarroraCompany(accountsPI.AccountRef, XeroHelper.eCompanySearchMode.AccountNumber);
					}
					else if (ap is Xero2AccountsProvider)
					{
						((IXeroInvoice)accountsPI).ContactId = ((Xero2AccountsProvider)ap).ManagedGetXeroContactIDFromGarroraCompany(accountsPI.AccountRef, Xero2Helper.eCompanySearchMode.AccountNumber);
					}
				}
				else
				{
					if (ap is XeroAccountsProvider)
					{
						((IXeroInvoice)accountsPI).ContactId = ((XeroAccountsProvider)ap).GetXeroContactIDFromGarroraCompany(Company.DisplayName, XeroHelper.eCompanySearchMode.ContactName);
					}
					else if (ap is Xero2AccountsProvider)
					{
						((IXeroInvoice)accountsPI).ContactId = ((Xero2AccountsProvider)ap).ManagedGetXeroContactIDFromGarroraCompany(Company.DisplayName, Xero2Helper.eCompanySearchMode.ContactName);
					}
				}
				contactExists = ((IXeroInvoice)accountsPI).ContactId != Guid.Empty;
				if (!contactExists)
				{
					((IXeroInvoice)accountsPI).ContactId = null;
				}
			}
			else
			{
				// With a cache, existence is read from the cache, by account ref or by name to
				// match the setting.
				contactExists =
					(Settings.Accounts.Xero.MatchContactByAccountNumber && TContext.Current.ConnectionSpecificData.AccountsCache.ContactExists(ap, accountsPI.AccountRef)) ||
					(!Settings.Accounts.Xero.MatchContactByAccountNumber && TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, Company.DisplayName));
			}
			if (info.OK && !contactExists)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
				if (Settings.Accounts.Xero.MatchContactByAccountNumber)
				{
					info.AdditionalInfo = accountsPI.AccountRef;
				}
				else
				{
					info.AdditionalInfo = Company.DisplayName;
				}
				// Creation is tried only when allowed; with a cache, success is reported as
				// xeroDelayedContactExistenceCheck while OK stays true.
				if (Company != null && Settings.Accounts.Xero.AutomaticallyCreateNewAccounts)
				{
					try
					{
						bool changed = false;
						if (Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts)
						{
							// When numbers are generated, a newly generated code is saved on the
							// supplier and copied to the invoice ref; a change returns OK straight
							// away without creating the contact here.
							Company.GenerateCompanyAccountCode(true, false, ref changed, false);
							if (Company.SomethingChanged)
							{
								Company.Update();
								//because the we've generated a account code, we need to check it can be onward fed
								accountsPI.AccountRef = Company.CustomerAccountCode;
							}
						}
						if (changed == true)
						{
							if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
							}
							info.OK = true;
							return;
						}

						// Otherwise the contact is created through whichever provider class ap is,
						// using the lookup mode that matches the setting.
						if (ap is XeroAccountsProvider && ((XeroAccountsProvider)ap).CreateCompanyAndPost(Company, ((Settings.Accounts.Xero.MatchContactByAccountNumber == true) ? ContactLookupMode.ByAccountRef : ContactLookupMode.ByName)) != null)
						{
							if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
							}
							info.OK = true;	//This ensures we do post
						}
						else if (ap is Xero2AccountsProvider && ((Xero2AccountsProvider)ap).CreateCompanyAndPost(Company, ((Settings.Accounts.Xero.MatchContactByAccountNumber == true) ? Garrora.Accounting.Providers.Xero2.Enums.ContactLookupMode.ByAccountRef : Garrora.Accounting.Providers.Xero2.Enums.ContactLookupMode.ByName)) != null)
						{
							if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
							}
							info.OK = true;	//This ensures we do post
						}
						else
						{
							// When no contact is created the error is recorded but OK stays true.
							info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
							info.OK = true;
						}

					}
					catch (XPValidationException ex)
					{
						// A validation failure lists each message on its own line and leaves OK as
						// it was.
						StringBuilder eKeyValues = new StringBuilder();
						foreach (var eKeyValue in ex.ValidationErrors)
						{
							eKeyValues.AppendLine(eKeyValue);
						}
						info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
						info.AdditionalInfo = eKeyValues.ToString();
					}
					catch (Exception ex)
					{
						//Error trying to create
						info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
						// Any other exception adds its message to the existing detail and leaves
						// OK true.
						info.AdditionalInfo = info.AdditionalInfo + "\n\n" + ex.Message;
						info.OK = true;
					}
				}
			}
		}

		#endregion
	}
}
