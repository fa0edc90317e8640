/*
 * Models a sales credit note. It reads its row through LoadDataSpecific, lazily loads and caches
 * its company, addresses, items, item groups, documents and linked invoices, keeps carriage tax
 * and totals in step as values change, and writes itself and its changed children back in
 * UpdateSpecific. Most setters call propertyChangeChecks before storing and afterPropertyChanged
 * after, and key setters clear the matching *_CACHED flag so the related object is reloaded on the
 * next read. For accounts posting, AsAccountingInvoice first builds a provider-specific IInvoice
 * from these values. CheckForAccounts then validates that built invoice for the configured
 * provider, sometimes creating a missing customer account along the way.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data.SqlClient;
using System.Data.Common;
using System.Collections;
using Garrora.Data;
using System.Reflection;
using Garrora.Utilities;
using Garrora.Attributes;
using System.ComponentModel;
using Garrora.Accounting;
using Garrora.Accounting.Interfaces;
using Garrora.Search;
using Garrora.Printing;
using System.Drawing;
using Garrora.Interfaces;
using System.Reflection.Emit;
using Garrora.Accounting.Providers.QuickBooksOnline;
using Core.Exceptions;
using Core.Licensing;

namespace Garrora.Data
{
	/// <summary>
	/// A credit note with items, groups, documents and carriage; the interfaces let shared
	/// invoice/credit, printing, search, grouping and notification code work with it. Each *_CACHED
	/// flag below pairs with a backing field: while the flag is false the matching getter reloads
	/// from the database, and once it is true the getter returns the object it holds.
	/// </summary>
	public class TCredit : TBase, IAccountingInvoiceObject, IIsLinkable , IHasCurrency, IHasNotes, IHasInvoices, IHasCompany, IPrintable , IHasUserDeliveryAddress , IIsGenericSearchable , ISalesInvoiceOrCredit, IHasClassifications, IHasGroupedItems, IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasDocuments, IHasItemNumber, IHasItems, IHasMaterialItems, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields
    {

		#region Database columns

		/// <summary>
		/// Raw column values. LoadDataSpecific fills them from the reader and UpdateSpecific writes
		/// them back. Most are exposed through properties whose setters run the change checks, but
		/// the Currency, Company and RecalcCarriageTax code writes some of these fields directly
		/// and so skips those checks.
		/// </summary>
		private int _CompanyID;
		/// <summary>
		/// An ID of zero or less means no credit address, and CreditAddress then returns null
		/// without querying.
		/// </summary>
		private int _CreditAddressID;
		/// <summary>
		/// Zero or less means no delivery address, and the DeliveryAddress setter stores -1 when
		/// given null. A non-empty _v3DeliveryAddress takes priority over this ID whenever
		/// DeliveryAddress is read.
		/// </summary>
		private int _DeliveryAddressID;
		/// <summary>
		/// Zero means no number has been given yet; UpdateSpecific allocates one through
		/// GetNextCreditNumber on the first save.
		/// </summary>
		private int _CreditNumber;
		private DateTime _CreditDate;
		private string _InvoiceReference;
		private string _OrderReference;
		private int _CurrencyID;
		private DateTime _ExchangeRateDate;
		/// <summary>
		/// Rate between this credit's currency and the default currency, used by every
		/// *NativeCurrency property and sent as ForeignRate when posting a foreign-currency credit.
		/// </summary>
		private decimal _ExchangeRate;
		private decimal _Carriage;
		/// <summary>
		/// Chooses whether TotalTaxCalculated and TotalDRCCalculated add up the 2-decimal amounts
		/// or the unrounded amounts before their final rounding.
		/// </summary>
		private bool _RoundItemTax;
		private int _CarriageTaxCodeID;
		/// <summary>
		/// Carriage tax and DRC figures. The rates are percentages, and RecalcCarriageTax derives
		/// the NotRounded amounts at 6 decimal places and the plain amounts at 2 from Carriage and
		/// these rates.
		/// </summary>
		private decimal _CarriageTaxRate;
		private decimal _CarriageTaxAmount;
		private decimal _CarriageTaxAmountNotRounded;
		private decimal _CarriageDRCRate;
		private decimal _CarriageDRCAmount;
		private decimal _CarriageDRCAmountNotRounded;
		private string _Prefix;
		private int _InvoiceCategoryClassificationID;
		private bool _PostedAccounts;
		private DateTime? _PostedAccountsDate;
		private string _AccountsDescription;
		private string _CarriageNominalCode;
		private bool _Commissioned;
		private string _Sage200CarriageCostCentre;
		private string _Sage200CarriageDept;
		private bool _Paid;
		private DateTime? _PaidDate;
		/// <summary>
		/// Free-text delivery address with one address line per text line. When non-empty it
		/// overrides the ID-based delivery address and is parsed into v3DeliveryAddressObject.
		/// </summary>
		private string _v3DeliveryAddress;
		private bool _GroupedView;

		#endregion


		#region Garrora object cache variables

		private TClassificationContainer _ClassificationContainer;
		[GarroraCacheFlag]
		public bool ClassificationContainer_CACHED = false;

		/// <summary>
		/// Every item group of this credit, including those flagged InMemoryDeleted, so that
		/// UpdateSpecific can still delete them from the database; ItemGroups gives the filtered
		/// and sorted view.
		/// </summary>
		public List<TItemGroup> _ItemGroups_IncludingDeleted;
		[GarroraCacheFlag]
		public bool ItemGroups_IncludingDeleted_CACHED = false;

		[GarroraCacheFlag]
		public bool ItemsGroups_IncludingNONE_CACHED = false;

        /// <summary>
        /// Placeholder group with ID 0 that stands for items outside any group. It is kept between
        /// reads of ItemsGroups_IncludingNONE, so callers keep seeing the same instance until that
        /// cache flag is cleared.
        /// </summary>
        private TItemGroup _NoneGroup;
		private List<TItemGroup> _ItemsGroups_IncludingNONE;


		/// <summary>
		/// Documents loaded without their data, including deleted ones; kept apart from
		/// _DocumentsIncludingDeleted and saved separately in UpdateSpecific.
		/// </summary>
		private List<TDocument> _DocumentsNoDataIncludingDeleted;
		[GarroraCacheFlag]
		public bool Documents_No_Data_CACHED = false;

		private List<TDocument> _DocumentsIncludingDeleted;
		[GarroraCacheFlag]
		public bool Documents_CACHED = false;
		


		private TUser _CreatedByUser;
		[GarroraCacheFlag]
		public bool CreatedByUser_CACHED = false;

		private TCompany _Company;
		[GarroraCacheFlag]
		public bool Company_CACHED = false;

		private TAddress _CreditAddress;
		[GarroraCacheFlag]
		public bool CreditAddress_CACHED = false;



		/// <summary>
		/// Parsed form of _v3DeliveryAddress. The v3DeliveryAddress setter clears its flag so the
		/// text is parsed again on the next read.
		/// </summary>
		private TAddress _v3DeliveryAddressObject;
		[GarroraCacheFlag]
		public bool v3DeliveryAddressObject_CACHED = false;
		// V3 Version is just stored in the database as a string


		private TAddress _DeliveryAddress;
		[GarroraCacheFlag]
		public bool DeliveryAddress_CACHED = false;

		/// <summary>
		/// Invoices linked to this credit through TLinker. They are reloaded only after
		/// ClearInvoicesCachedFlag resets the flag.
		/// </summary>
		private List<TInvoice> _Invoices;
		[GarroraCacheFlag]
		public bool Invoices_CACHED = false;

		/// <summary>
		/// Items as loaded, including those flagged InMemoryDeleted, so that UpdateSpecific can
		/// delete them; Items filters those out for everyday use.
		/// </summary>
		private List<TCreditItem> _Items_NotDeleted;
		[GarroraCacheFlag]
		public bool Items_NotDeleted_CACHED = false;
		
		private TCurrency _Currency;

		private TTaxCode _CarriageTaxCode;
		[GarroraCacheFlag]
		public bool CarriageTaxCode_CACHED = false;

		/// <summary>
		/// Account manager name. Only a list query that joins the manager columns and asks for
		/// preloading fills it; otherwise it stays null.
		/// </summary>
		private string _CompanyAccountManager;
		
		private TClassification _InvoiceCategoryClassification;
		[GarroraCacheFlag]
		public bool InvoiceCategoryClassification_CACHED = false;
		#endregion
		/// <summary>
		/// Last value computed by TotalNettCalculated, overwritten on every read of that property.
		/// </summary>
		private decimal _TotalNettCalculated;
		/// <summary>
		/// Totals as last saved, read from the TotalNett, TotalTax and TotalDRC columns. They
		/// change only on reload, while the *Calculated properties work from the current items and
		/// carriage.
		/// </summary>
		private decimal _TotalNettStored;
		private decimal _TotalTaxStored;
		private decimal _TotalDRCStored;
		#region Accounting

		/// <summary>
		/// Validates a credit already built by AsAccountingInvoice and returns the findings in a
		/// new AccountingCheckInfo. The branch is chosen by Settings.Accounts.Provider, not by the
		/// runtime type of ap. When integration is off or the provider is not recognised, an error
		/// code is set and no check runs.
		/// </summary>
		public TInvoice.AccountingCheckInfo CheckForAccounts(IAccountsProvider ap, IInvoice accountsInvoice, Garrora.Accounting.CheckStuff checkStuff)
		{
			TInvoice.AccountingCheckInfo info = new TInvoice.AccountingCheckInfo();

			if (Settings.Accounts.EnableAccountsIntegration == false)
				info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.integrationNotEnabled;
			else if (Settings.Accounts.Provider == AccountsProvider.SageL50) { CheckForAccountsSageL50(info, ap, accountsInvoice, checkStuff); }
			else if (Settings.Accounts.Provider == AccountsProvider.Sage200) { CheckForAccountsSage200(info, ap, accountsInvoice); }
			else if (Settings.Accounts.Provider == AccountsProvider.QuickBooks) { CheckForAccountsQB(info, ap, accountsInvoice); }
			else if (Settings.Accounts.Provider == AccountsProvider.Xero)
			{
				// The provider is cast with as, so a provider that does not implement
				// IXeroAccountsProvider arrives as null.
				CheckForAccountsXero(info, ap as Garrora.Accounting.Providers.Xero.IXeroAccountsProvider, accountsInvoice);
			}
			else if (Settings.Accounts.Provider == AccountsProvider.QBO)
			{
				// The QBO checks are shared with sales invoices: the items go in as a TBase list
				// together with this credit's company, carriage and carriage tax code. ap must be
				// a QBOAccountsProvider here, since the direct cast throws otherwise.
				TInvoice.CheckForAccountsQBO(info, (Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider)ap, accountsInvoice, Items.ConvertAll<TBase>(o => { return o; }), Company, Carriage, CarriageTaxCode, Settings.Accounts.QBO.PostSalesCreditAsSingleItem, checkStuff);
			}
			else
				info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.unknownProvider;

			return info;
		}

		/// <summary>
		/// Maps one Sage 50 address-mapping setting to the matching CreditAddress field. Nothing
		/// and any value not listed give an empty string. CreditAddress must be non-null, which the
		/// calls in AsAccountingInvoice check first.
		/// </summary>
		private string populateSage50CreditAddressField(Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField)
		{
			switch (garroraAddressField)
			{
				case Settings.Accounts.SageL50.eGarroraAddressField.Line1:
					return CreditAddress.Line1;
				case Settings.Accounts.SageL50.eGarroraAddressField.Line2:
					return CreditAddress.Line2;
				case Settings.Accounts.SageL50.eGarroraAddressField.Line3:
					return CreditAddress.Line3;
				case Settings.Accounts.SageL50.eGarroraAddressField.County:
					return CreditAddress.County;
				case Settings.Accounts.SageL50.eGarroraAddressField.Town:
					return CreditAddress.Town;
				case Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
					return CreditAddress.Postcode;
				case Settings.Accounts.SageL50.eGarroraAddressField.Nothing:
					return "";
				
			}
			return "";
		}

        /// <summary>
        /// Same mapping as populateSage50CreditAddressField but reading DeliveryAddress, which may
        /// be the parsed v3 object. The calling block checks DeliveryAddress for null first.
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
                case Settings.Accounts.SageL50.eGarroraAddressField.Nothing:
                    return "";

            }
            return "";
        }


        /// <summary>
        /// Builds the provider's credit-note object from this credit: header, customer reference,
        /// addresses, currency, carriage, numbering and notes, then either one summary line or one
        /// line per item. QBO providers take the separate AsQBOAccountingCredit path. Nothing is
        /// saved here; CheckForAccounts inspects the result afterwards.
        /// </summary>
        public IInvoice AsAccountingInvoice(IAccountsProvider provider)
		{
			if (provider is QBOAccountsProvider)
			{
				return AsQBOAccountingCredit(provider);
			}
			else
			{
				// Get the Tax Code List
				List<TTaxCode> taxCodes = TTaxCode.GetList();

				// Create a new invoice on the correct account provider
				IInvoice accountsInvoice = provider.CreateSalesServiceCredit();

				// Default global tax code. When a company is set, non-Xero providers replace it
				// with the company's general VAT code.
				accountsInvoice.GlobalTaxCode = "1";

				accountsInvoice.InvoiceDate = CreditDate;

				if (Company != null)
				{
					accountsInvoice.Name = Company.DisplayName;

					// Xero matches the contact either by account number or by display name,
					// depending on MatchContactByAccountNumber. When contact caching is on, the
					// cached contact GUID is also put on the credit note so no lookup is needed at
					// post time.
					if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
					{
						/// The Account Reference / Account Number is matched during invoice create on XP
						/// Account name is only used to create if no match is found
						/// To change this behaviour remove the below code
						if (Settings.Accounts.Xero.MatchContactByAccountNumber)
						{
							if (Settings.Accounts.Xero.ContactCacheMode != Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
							{
								(accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForAccountRef(provider, Company.CustomerAccountCode);
							}
							accountsInvoice.AccountRef = Company.CustomerAccountCode;
						}
						else
						{
							if (Settings.Accounts.Xero.ContactCacheMode != Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
							{
								(accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForContactName(provider, Company.DisplayName);
							}
							accountsInvoice.ContactName = Company.DisplayName;
						}
					}
					else
					{
						// For every non-Xero provider the customer is identified by account code
						// alone; Name is informational.
						accountsInvoice.AccountRef = Company.CustomerAccountCode;
						accountsInvoice.GlobalTaxCode = Company.GeneralVATCode.ToString();
					}
				}

				// Later checks read AccountRef.Length and compare it with "", so a credit without
				// a company gets an empty string rather than null.
				if (accountsInvoice.AccountRef == null) { accountsInvoice.AccountRef = ""; }

				// Description for accounts about the invoice - this is stored at top of invoiceentry screen in sage50 (defaulted to 'Sales Credit Note')
				accountsInvoice.GlobalDetails = AccountsDescription;

				// OrderNumber (Customer Order Number) stored against the invoice in accounts
				accountsInvoice.CustomerOrderNumber = OrderReference;

                // Company Address for Credit
                if ((provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider) == false && CreditAddress != null)
				{
					
                    // Sage 50 lets settings decide which address field fills each of its five
                    // lines. Other non-Xero providers get Line1, Line2, Line3, Town and Postcode
                    // in that order, so County is not sent.
                    if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
                    {
                        // The same ref counter goes through all five calls so that
                        // AddIInvoiceAddressLine can advance it. The false argument marks these as
                        // credit-address lines, unlike the true used in the delivery block below.
                        int iICAddressLineIndex = 1; // If 'mapping' allows the company line to not be used, we need a variable to track what index the next line must be populated at
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50CreditAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1), ref iICAddressLineIndex, false);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50CreditAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2), ref iICAddressLineIndex, false);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50CreditAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3), ref iICAddressLineIndex, false);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50CreditAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4), ref iICAddressLineIndex, false);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50CreditAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5), ref iICAddressLineIndex, false);
                    }
                    else
                    {
                        int iICAddressLineIndex = 1; // If 'mapping' allows the company line to not be used, we need a variable to track what index the next line must be populated at
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, CreditAddress.Line1, ref iICAddressLineIndex, false);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, CreditAddress.Line2, ref iICAddressLineIndex, false);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, CreditAddress.Line3, ref iICAddressLineIndex, false);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, CreditAddress.Town, ref iICAddressLineIndex, false);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, CreditAddress.Postcode, ref iICAddressLineIndex, false);
                    }
				}


				// Delivery Address
				// Build up our credit delivery address into 2 tables for the accounting invoice (if we have one of course!)
				if ((provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider) == false && DeliveryAddress != null)
				{
					// The delivery lines use their own counter starting at 1. When the Sage 50
					// description option is on, the description takes the first slot and the
					// address fields follow it through the shared counter.
					int iDAddressLineIndex = 1;  // Start the delivery address at the first line

					// Only include delivery description in sage
					if (Settings.Accounts.Provider == AccountsProvider.SageL50 && Settings.Accounts.SageL50.PostDeliveryAddressDescription == true)
					{
						TInvoice.AddIInvoiceAddressLine(accountsInvoice, DeliveryAddress.Description, ref iDAddressLineIndex, true);
					}

                    // As with the credit address, Sage 50 uses the configured field mapping and
                    // the other non-Xero providers get a fixed five-field order.
                    if ((provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider) == true)
                    {
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1), ref iDAddressLineIndex, true);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2), ref iDAddressLineIndex, true);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3), ref iDAddressLineIndex, true);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4), ref iDAddressLineIndex, true);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5), ref iDAddressLineIndex, true);
                    }
                    else
                    {
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, DeliveryAddress.Line1, ref iDAddressLineIndex, true);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, DeliveryAddress.Line2, ref iDAddressLineIndex, true);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, DeliveryAddress.Line3, ref iDAddressLineIndex, true);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, DeliveryAddress.Town, ref iDAddressLineIndex, true);
                        TInvoice.AddIInvoiceAddressLine(accountsInvoice, DeliveryAddress.Postcode, ref iDAddressLineIndex, true);
                    }
				}

				// Currency
				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider) { accountsInvoice.ForeignCurrencyCode = Currency.SageID.ToString(); }

				// Foreign-currency fields are set only when the credit is not in the default
				// currency; a default-currency credit sends no rate.
				if (CurrencyID != TCurrency.DefaultCurrency.ID)
				{
					// Sage will round each foreign currency item to 2dp....
					// If we are in a foreign currency (or using ios with ExchRates ) we dont need to do any
					// going back and forward with exchange rates, as we can just pass through the currency amount as it is in Garrora
					
                    if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
                    {
                        // Xero is given the ISO code, while Sage 50 was given its own currency ID
                        // just above. Currency never returns null because it falls back to the
                        // default currency.
                        accountsInvoice.ForeignCurrencyCode = Currency.ISOCODEA;  
                    }

					// With UseXeroExchangeRates on, Xero gets no ForeignRate. Every other case
					// sends this credit's stored ExchangeRate.
					if (Settings.Accounts.Provider == AccountsProvider.Xero)
					{
						if (Settings.Accounts.Xero.UseXeroExchangeRates == false)
						{
							accountsInvoice.ForeignRate = Convert.ToDouble(ExchangeRate);
						}
					}
					else
					{
						accountsInvoice.ForeignRate = Convert.ToDouble(ExchangeRate);
					}
				}

				// Carriage
				accountsInvoice.CarriageNet = Convert.ToDouble(Carriage);
                // Sage 50 with UseCompanyNominal posts carriage to the customer's nominal code.
                // Otherwise the credit's own CarriageNominalCode is used, which SetDefaultValues
                // set from the provider's settings.
                if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyNominal && Company != null)
				{
					accountsInvoice.CarriageNominalCode = Company.CustomerNominalCode;
				}
				else
				{
					accountsInvoice.CarriageNominalCode = CarriageNominalCode;
				}
				
				// Sage 200 needs a cost centre and department alongside a non-empty carriage
				// nominal code; with no code both stay unset.
				if (provider is Garrora.Accounting.Providers.Sage200.Sage200Provider && accountsInvoice.CarriageNominalCode != null && accountsInvoice.CarriageNominalCode != "")
				{
					accountsInvoice.CarriageNominalCode_CC = Sage200CarriageCostCentre;
					accountsInvoice.CarriageNominalCode_Dept = Sage200CarriageDept;
				}
				// The 2-decimal carriage tax is sent; the unrounded figure is used only on the
				// Xero carriage line further down.
				accountsInvoice.CarriageTax = Convert.ToDouble(CarriageTaxAmount);
				if (CarriageTaxCode != null) { accountsInvoice.CarriageTaxCode = (CarriageTaxCode == null ? string.Empty : CarriageTaxCode.Code.ToString()); }

				// Defaults to "0". Sage 50 replaces it with the credit number when posting to the
				// ledger or when UseGarroraNumbers is on, Sage 200 always does, and Xero puts its
				// number on the IXeroCreditNote Number field instead.
				accountsInvoice.InvoiceNumber = "0";
				// Invoice Number and Reference
                if (Settings.Accounts.Provider == AccountsProvider.SageL50)
                {
                    if (Settings.Accounts.SageL50.PostMethod == Garrora.Settings.Accounts.SageL50.ePostMethod.Ledger)
                    {
                        accountsInvoice.InvoiceNumber = CreditNumber.ToString();
                    }
					else if (Settings.Accounts.SageL50.UseGarroraNumbers)
                    {
                        accountsInvoice.InvoiceNumber = CreditNumber.ToString();
                    }
                }
                else if (Settings.Accounts.Provider == AccountsProvider.Sage200)
                {
                    accountsInvoice.InvoiceNumber = CreditNumber.ToString();
                }
				else if (Settings.Accounts.Provider == AccountsProvider.Xero)
				{
					if (Settings.Accounts.Xero.UseXeroDocumentNumbers)
					{
						(accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).Number = null;
					}
					else
					{
						// Builds a zero-padding format with XeroSCFormatNumDigits zeros. Example:
						// 5 digits give "00000", so credit 42 becomes "00042", or "CR00042" with
						// prefix "CR" when XeroSCFormatIncludePrefix is on. With 0 digits the
						// format is empty and the plain number is used.
						String strFormatString = "";
						for (int iIndex = 1; iIndex <= Settings.Accounts.Xero.XeroSCFormatNumDigits; iIndex++)
						{
							strFormatString += "0";
						}

                        if (Settings.Accounts.Xero.XeroSCFormatIncludePrefix)
                        {
                            (accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).Number = Prefix + CreditNumber.ToString(strFormatString);
                        }
                        else
                        {
                            (accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).Number = CreditNumber.ToString(strFormatString);
                        }
					}

				}

				
				// With OurRefToOrderNo, Sage 50 gets the customer reference (InvoiceReference) as
				// its order number. Every other case sends OrderReference. A null reference
				// becomes "".
				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.OurRefToOrderNo == true)
				{
					if (InvoiceReference == null) { accountsInvoice.OrderNumber = ""; } else { accountsInvoice.OrderNumber = InvoiceReference; }
				}
				else
				{
					if (OrderReference == null) { accountsInvoice.OrderNumber = ""; } else { accountsInvoice.OrderNumber = OrderReference; }
				}
				
				// This SageL50 setting is read whichever provider is in use, and the prefix is
				// sent only when it is on.
				if (Settings.Accounts.SageL50.PostPrefixWithCreditNo == true)
				{
					accountsInvoice.Prefix = Prefix;
				}
				else
				{
					accountsInvoice.Prefix = "";
				}


				// Invoice 'notes' are being sent as the invoice 'header' text (not xero)
				// This text is locked in Sage for invoices, so cant be user changed
				// As all invoices are typically created in Garrora only, this hopefully will not be a massive issue
				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.SendInvoiceNotes == true)
				{
					// Only the first three lines of the plain-text notes are used, each cut to 60
					// characters. Carriage returns are removed before splitting so that "\r\n" and
					// "\n" breaks give the same lines.
					string[] columnText = this.Notes_PlainText.Replace("\r","").Split('\n');

					if (columnText.Length > 0) { accountsInvoice.Notes1 = Garrora.Accounting.Utils.LimitChars(columnText[0], 60); }
					if (columnText.Length > 1) { accountsInvoice.Notes2 = Garrora.Accounting.Utils.LimitChars(columnText[1], 60); }
					if (columnText.Length > 2) { accountsInvoice.Notes3 = Garrora.Accounting.Utils.LimitChars(columnText[2], 60); }
				}


				// Items and Single Item Post
				if ((provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.PostInvoiceCreditAsSingleItem == true) ||
					(provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider && Settings.Accounts.Xero.PostCreditAsSingleItem == true))
				{
					// Single-line posting: the whole credit becomes one line of quantity 1 at the
					// net total, with the tax total beside it.
					Garrora.Accounting.InvoiceItem accountsInvoiceItem = new Garrora.Accounting.InvoiceItem();
					accountsInvoiceItem.OrderQuantity = 1;
					if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
					{
						// Xero's single line includes carriage, because TotalNettCalculated
						// already adds Carriage and no separate carriage line is built in this
						// branch.
						accountsInvoiceItem.UnitPrice = Convert.ToDouble(this.TotalNettCalculated);
						accountsInvoiceItem.FullNetAmount = Convert.ToDouble(this.TotalNettCalculated);
						accountsInvoiceItem.NetAmount = Convert.ToDouble(this.TotalNettCalculated);
						accountsInvoiceItem.TaxAmount = Convert.ToDouble(TotalTaxCalculated);
					}
					else
					{
						// Other providers receive carriage through CarriageNet, so it is taken off
						// here to avoid counting it twice. Example: items 100 and carriage 10 give
						// a net total of 110, so the line carries 100 and carriage stays at 10.
						accountsInvoiceItem.UnitPrice = Convert.ToDouble(this.TotalNettCalculated - Carriage);
						accountsInvoiceItem.FullNetAmount = Convert.ToDouble(this.TotalNettCalculated - Carriage);
						accountsInvoiceItem.NetAmount = Convert.ToDouble(this.TotalNettCalculated - Carriage);
						accountsInvoiceItem.TaxAmount = Convert.ToDouble(TotalTaxCalculated - CarriageTaxAmount);
					}
					accountsInvoiceItem.UnitOfSale = "1";
					// In a foreign currency the line values are already in that currency, so the
					// foreign fields copy them unchanged.
					if (CurrencyID != TCurrency.DefaultCurrency.ID)
					{
						// Sage will round each foreign currency item to 2dp....
						// If we are in a foreign currency (or using ios with ExchRates ) we dont need to do any
						// going back and forward with exchange rates, as we can just pass through the currency amount as it is in Garrora
						accountsInvoiceItem.ForeignNetAmount = accountsInvoiceItem.FullNetAmount;
						accountsInvoiceItem.ForeignTaxAmount = accountsInvoiceItem.TaxAmount;
					}

					accountsInvoiceItem.Description = AccountsDescription;
					accountsInvoiceItem.Text = accountsInvoiceItem.Description;

					if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
					{
						// For the ItemNumber option the single line is numbered "1"; the other
						// options use the customer or our reference, with null treated as "".
						if (Settings.Accounts.SageL50.InternalRefOption == Garrora.Settings.Accounts.SageL50.eInternalRefOption.ItemNumber) { accountsInvoiceItem.ExtOrderRef = "1"; }
						else if (Settings.Accounts.SageL50.InternalRefOption == Garrora.Settings.Accounts.SageL50.eInternalRefOption.CustomerRef) { if(InvoiceReference == null) { accountsInvoiceItem.ExtOrderRef = ""; } else { accountsInvoiceItem.ExtOrderRef = InvoiceReference.ToString(); } }
						else if (Settings.Accounts.SageL50.InternalRefOption == Garrora.Settings.Accounts.SageL50.eInternalRefOption.OurRef) { if (OrderReference == null) { accountsInvoiceItem.ExtOrderRef = ""; } else { accountsInvoiceItem.ExtOrderRef = OrderReference.ToString(); } }
					}

					// Company defaults first: department, nominal code, Sage 200 cost centre and
					// department, and tax code. Single-code overrides below may replace the
					// nominal and department.
					if (Company != null)
					{
						accountsInvoiceItem.Department = Company.AccountsDepartment.ToString();
                        if (provider is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
                        {
                            Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, Company.AccountsDepartment, accountsInvoiceItem);
                        }
						else if (provider is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
                        {
                            Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider, Company.AccountsDepartment, accountsInvoiceItem);
                        }

                        accountsInvoiceItem.NominalCode = Company.CustomerNominalCode;
						accountsInvoiceItem.NominalCode_CC = Company.Sage200SalesCostCentre;
						accountsInvoiceItem.NominalCode_Dept = Company.Sage200SalesDept;
						if (Settings.Accounts.Provider == AccountsProvider.SageL50)
                        {
							accountsInvoiceItem.TaxCode = Company.GeneralVATCode.ToString();

							// Sage 50 also needs the tax rate, taken from the local tax-code list;
							// if the company's code is not found the rate is left unset.
							TTaxCode opTaxCode = taxCodes.Find(o => o.Code == Company.GeneralVATCode);
							if (opTaxCode != null)
							{
								accountsInvoiceItem.TaxRate = Convert.ToDouble(opTaxCode.TaxRate);
							}
						}
						else if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
						{
							// Xero takes the tax type stored on the matching local tax code rather
							// than the numeric code.
							TTaxCode opTaxCode = taxCodes.Find(o => o.Code == Company.GeneralVATCode);
							if (opTaxCode != null)
							{
								accountsInvoiceItem.TaxCode = opTaxCode.XeroTaxTypeSales;
							}
						}
                    }

					// IF we are not posting a single items nominalcode, then post the nominalcode of one of our items...
                    if ((Settings.Accounts.Provider == AccountsProvider.SageL50 && Settings.Accounts.SageL50.UseCompanyNominal == false) ||
					    (Settings.Accounts.Provider == AccountsProvider.Xero && Settings.Accounts.Xero.UseCompanyNominal == false))
						{
							// Collects the distinct non-empty item nominal codes, and only when
							// exactly one is found does it replace the company nominal. Example:
							// codes 4000, 4000 and "" give one code, 4000; codes 4000 and 4010
							// leave the company nominal in place.
							List<string> lsNominals = new List<string>();
							foreach (TCreditItem item in Items_NotDeleted)
							{
								if(item.SageNominalCode != null && item.SageNominalCode != "" && !lsNominals.Contains(item.SageNominalCode))
									{ lsNominals.Add(item.SageNominalCode); }
							}
							
							if(lsNominals.Count == 1) { accountsInvoiceItem.NominalCode = lsNominals[0]; }
						}

					// IF we are not posting a single items department, then post the department of one of our items...
                    if ((Settings.Accounts.Provider == AccountsProvider.SageL50 && Settings.Accounts.SageL50.UseCompanyDept == false) ||
                        Settings.Accounts.Provider == AccountsProvider.Xero)
                    {
						// Gathers the distinct item departments, zero included. Only a single
						// department overrides the company one, set as a plain value for Sage 50
						// or as tracking for the two Xero providers. For Xero this happens
						// regardless of UseCompanyDept.
						List<int> lsDepts = new List<int>();
						foreach (TCreditItem item in Items)
						{
							if(!lsDepts.Contains(item.AccountsDepartment))
							{
								{ lsDepts.Add(item.AccountsDepartment); }
							}

						}
						
                        if (lsDepts.Count == 1)
                        {
                            if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
                            {
                                accountsInvoiceItem.Department = lsDepts[0].ToString();
                            }
                            else if (provider is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
                            {
                                Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, lsDepts[0], accountsInvoiceItem);
                            }
							else if (provider is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
							{
								Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider, lsDepts[0], accountsInvoiceItem);
							}

						}
					}

                    // Project links need Sage 50 data version 24 or above, project links not
                    // disabled and the project module supported by the provider.
                    if (Settings.Accounts.Provider == AccountsProvider.SageL50 && Garrora.Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && Settings.Accounts.SageL50.DisableProjectLink == false && ((Garrora.Accounting.Providers.Sage50.SageAccountsProvider)provider).ProjectModuleSupported() == true)
					{
						// The single line gets a project only when every item shares one project
						// ID above zero. Its reference is the first non-empty item reference.
						List<int> items = (from o in Items select o.Sage50ProjectId).Distinct().ToList();
						if (items.Count == 1 && items[0] > 0)
						{
							accountsInvoiceItem.SageProjectId = items[0];
							if (Items.Exists(o => string.IsNullOrEmpty(o.Sage50ProjectRef) == false))
                            {
								accountsInvoiceItem.SageProjectRef = (from o in Items where string.IsNullOrEmpty(o.Sage50ProjectRef) == false select o.Sage50ProjectRef).First();
                            }
                        }
					}

					accountsInvoice.Items.Add(accountsInvoiceItem);
				}
				// Individual Item Post
				else
				{
					// Get any job details we need for batch use with Sage....
					string strJobDetails = "";

					// When this flag is false every item is posted. When it is true, only items
					// with a Total above zero are posted, unless the provider setting is Xero.
					// Only Sage 50 with AllowZeroValueItemsForInvoiceCredits and a data version of
					// 26 or above sets it false.
					bool includeZeroValueItems;  // Flag for Sage and whether it includes zero value items
					Garrora.Accounting.Providers.Sage50.SageAccountsProvider _sageProvider = provider as Garrora.Accounting.Providers.Sage50.SageAccountsProvider;
					if (_sageProvider != null && Settings.Accounts.SageL50.AllowZeroValueItemsForInvoiceCredits == true)
					{
						int nDataVersion = 0;
						if (int.TryParse(_sageProvider.DataVersion.ToString(), out nDataVersion) && nDataVersion >= 26)
						{
							includeZeroValueItems = false;
						}
						else
						{
							includeZeroValueItems = true;
						}
					}
					else
					{
						includeZeroValueItems = true;
					}

				
					// Optional job-detail header for Sage 50, holding the customer order number
					// and/or site address. It is put in front of every item description below.
					if ((provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider))
					{
						if (Settings.Accounts.SageL50.IncludeOrderNumberInItemDetail)
						{
							string ourRef = InvoiceReference;
							// The "customer order number" text uses InvoiceReference unless
							// IncludeOrderNumberInItemDetail_UseOurRef is off, in which case it
							// uses OrderReference.
							if (Settings.Accounts.SageL50.IncludeOrderNumberInItemDetail_UseOurRef == false)
							{
								ourRef = OrderReference;
							}
							strJobDetails += "Customer Order Number: " + ourRef + "\r\n\r\n";
						}
						if (Settings.Accounts.SageL50.IncludeSiteAddressInItemDetail && DeliveryAddress != null) 
						{
							strJobDetails += "Site Address: \n" + DeliveryAddress.DescriptionAndAddress + "\r\n\r\n";

						}
					}

					// Items not flagged InMemoryDeleted, in ItemOrder so that lines post in
					// on-screen order.
					List<TCreditItem> TheseItems = new List<TCreditItem>(this.Items.FindAll(o => { return (o.InMemoryDeleted == false); }));
					TheseItems.Sort(delegate (TCreditItem a, TCreditItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });
					foreach (TCreditItem item in TheseItems)
					{
						// The first item only gets a StockCode and description. Xero may clear the
						// stock code again below if the part is unknown to it.
						if (includeZeroValueItems == false || item.Total > 0.0m || Settings.Accounts.Provider == AccountsProvider.Xero)
						{

							Garrora.Accounting.InvoiceItem accountsInvoiceItem = new Garrora.Accounting.InvoiceItem();
						accountsInvoiceItem.StockCode = item.PartRef;
						// Description is job details (if any), a blank line, then "PartRef -
						// description" when Sage 50 includes part refs and the item has one.
						// Example: "P1 - Widget".
						if((provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.IncludePartRefInInvoiceCreditItemDescription == true && item.PartRef != null && item.PartRef != ""))
						{
							if (strJobDetails != "")
							{
								accountsInvoiceItem.Description = strJobDetails + "\r\n\r\n" + item.PartRef + " - " + item.Description_PlainText;
							}
							else
							{
								accountsInvoiceItem.Description = item.PartRef + " - " + item.Description_PlainText;
							}
						}
						else
						{
							if (strJobDetails != "")
							{
								accountsInvoiceItem.Description = strJobDetails + "\r\n\r\n" + item.Description_PlainText;
							}
							else
							{
								accountsInvoiceItem.Description = item.Description_PlainText;
							}
						}

						accountsInvoiceItem.Text = accountsInvoiceItem.Description;

						if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
						{
							// With the ItemNumber option each Sage 50 line carries its ItemOrder,
							// so lines can be traced back to item positions.
							if (Settings.Accounts.SageL50.InternalRefOption == Garrora.Settings.Accounts.SageL50.eInternalRefOption.ItemNumber) { accountsInvoiceItem.ExtOrderRef = item.ItemOrder.ToString(); }
							else if (Settings.Accounts.SageL50.InternalRefOption == Garrora.Settings.Accounts.SageL50.eInternalRefOption.CustomerRef) { accountsInvoiceItem.ExtOrderRef = InvoiceReference == null ? "" : InvoiceReference.ToString(); }
							else if (Settings.Accounts.SageL50.InternalRefOption == Garrora.Settings.Accounts.SageL50.eInternalRefOption.OurRef) { accountsInvoiceItem.ExtOrderRef = OrderReference == null ? "" : OrderReference.ToString(); }
						}

						// Sage 50 with UseCompanyNominal posts every line to the customer's
						// nominal. Otherwise the item's own nominal is used, and null becomes ""
						// so later checks can compare with "".
						if ((provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyNominal == true && Company != null))
						{
							accountsInvoiceItem.NominalCode = Company.CustomerNominalCode;
						}
						else
						{
							accountsInvoiceItem.NominalCode = item.SageNominalCode;
						}

						if(accountsInvoiceItem.NominalCode == null) { accountsInvoiceItem.NominalCode = ""; }
						
						// Sage 200 cost centre and department are sent only when there is a
						// nominal code to attach them to.
						if(provider is Garrora.Accounting.Providers.Sage200.Sage200Provider && accountsInvoiceItem.NominalCode != "")
						{
							accountsInvoiceItem.NominalCode_CC = item.Sage200CostCentre;
							accountsInvoiceItem.NominalCode_Dept = item.Sage200Dept;
						}

                        // Xero Item Department Tracking
                        if (provider is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
                        {
                            // Item departments go to Xero as tracking categories, with separate
                            // helpers for the two Xero provider types.
                            Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, item.AccountsDepartment, accountsInvoiceItem);
                        }
						else if (provider is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
						{
							Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider, item.AccountsDepartment, accountsInvoiceItem);
						}

						// A part ref is sent as the Xero stock code only if the cached inventory
						// has it. Otherwise the stock code is blanked and, if configured, the part
						// ref is put in front of the description instead.
						if ((provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider && string.IsNullOrEmpty(item.PartRef) == false))
						{
							if (TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, item.PartRef))
							{
								accountsInvoiceItem.StockCode = item.PartRef;
							}
							else
							{
								if (Settings.Accounts.Xero.IncludeUnknownPartRefInDescription == true)
								{
									accountsInvoiceItem.StockCode = "";
									accountsInvoiceItem.Description = item.PartRef + " " + accountsInvoiceItem.Description;
								}
								else
								{
									// Just Post the item without the part ref...
									accountsInvoiceItem.StockCode = "";
								}
							}
						}


						// Xero nominal precedence: inventory sales nominal (when enabled and
						// found), then the company nominal (when UseCompanyNominal), then the
						// item's nominal. This replaces the value chosen a few lines above.
						if ((provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider))
						{
							bool nominalSet = false;

							if (Settings.Accounts.Xero.UseInventoryNominalCode)
							{
								string nominalCode = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventorySalesNominalCode(provider, item.PartRef);
								if (string.IsNullOrEmpty(nominalCode) == false)
								{
									nominalSet = true;
									accountsInvoiceItem.NominalCode = nominalCode;
								}
							}

							if (nominalSet == false)
							{
								if ((Settings.Accounts.Xero.UseCompanyNominal == true && Company != null))
								{
									accountsInvoiceItem.NominalCode = Company.CustomerNominalCode;
								}
								else
								{
									accountsInvoiceItem.NominalCode = item.SageNominalCode;
								}
							}
						}

						// Both Sage providers take the numeric tax code. An item without a tax
						// code leaves it unset, which the Sage checks later report.
						if ((provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider || provider is Garrora.Accounting.Providers.Sage200.Sage200Provider))
						{
							if (item.TaxCode != null)
							{ accountsInvoiceItem.TaxCode = item.TaxCode.Code.ToString(); }
						}
						else if ((provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider))
						{
							bool taxSet = false;

							// Xero prefers the inventory item's sales tax type when enabled and
							// found, and otherwise falls back to the item tax code's Xero sales
							// type.
							if (Settings.Accounts.Xero.UseInventoryTaxCode)
							{
								string taxCode = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventorySalesTaxType(provider, item.PartRef);
								if (string.IsNullOrEmpty(taxCode) == false)
								{
									taxSet = true;
									accountsInvoiceItem.TaxCode = taxCode;
								}
							}
							
							if (taxSet == false && item.TaxCode != null)
							{
								accountsInvoiceItem.TaxCode = item.TaxCode.XeroTaxTypeSales;
							}
						}

						// Sage50 Place Project...
						if (item.Sage50ProjectId > 0 && provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Garrora.Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && Settings.Accounts.SageL50.DisableProjectLink == false && ((Garrora.Accounting.Providers.Sage50.SageAccountsProvider)provider).ProjectModuleSupported() == true)
						{
							// Per-item project link, under the same version and module conditions
							// as in the single-line branch.
							accountsInvoiceItem.SageProjectId = item.Sage50ProjectId;
							accountsInvoiceItem.SageProjectRef = item.Sage50ProjectRef;
						}

						// Amounts are sent as doubles. NetAmount and FullNetAmount both carry
						// item.Total, whatever the unit-of-sale changes below do to quantity or
						// price.
						accountsInvoiceItem.OrderQuantity = Convert.ToDouble(item.Quantity);
						accountsInvoiceItem.UnitPrice = Convert.ToDouble(item.SellEachPrice);
						accountsInvoiceItem.NetAmount = Convert.ToDouble(item.Total);
						accountsInvoiceItem.TaxAmount = Convert.ToDouble(item.TaxAmount);  

						// For Xero with a unit of sale above 1, either quantity or price is
						// divided by it. Example: quantity 10, price 2, unit of sale 5 give
						// quantity 2 at price 2 in Quantity mode, or quantity 10 at price 0.4
						// otherwise.
						if ((provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider) && item.UnitOfSale > 1)
						{
							if (Settings.Accounts.Xero.UnitOfSaleMode == Garrora.Settings.Accounts.Xero.eUnitOfSalePurchaseMode.Quantity)
							{
								accountsInvoiceItem.OrderQuantity = Convert.ToDouble(item.Quantity) / Convert.ToDouble(item.UnitOfSale);
							}
							else
							{
								accountsInvoiceItem.UnitPrice = Convert.ToDouble(item.SellEachPrice) / Convert.ToDouble(item.UnitOfSale);
							}
						}

						accountsInvoiceItem.UnitOfSale = item.UnitOfSale.ToString();
						accountsInvoiceItem.FullNetAmount = Convert.ToDouble(item.Total);
						accountsInvoiceItem.TaxRate = Convert.ToDouble(item.TaxRate);
						// Sage 50 with UseCompanyDept uses the customer's department; every other
						// case uses the item's.
						if ((provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyDept == true && Company != null))
						{
							accountsInvoiceItem.Department = Company.AccountsDepartment.ToString();
						}
						else
						{
							accountsInvoiceItem.Department = item.AccountsDepartment.ToString();
						}

						// Foreign fields copy the line values, which are already in the credit's
						// currency.
						if (CurrencyID != TCurrency.DefaultCurrency.ID)
						{
							// Sage will round each foreign currency item to 2dp....
							// If we are in a foreign currency (or using ios with ExchRates ) we dont need to do any
							// going back and forward with exchange rates, as we can just pass through the currency amount as it is in Garrora
							accountsInvoiceItem.ForeignNetAmount = accountsInvoiceItem.FullNetAmount;
							accountsInvoiceItem.ForeignTaxAmount = accountsInvoiceItem.TaxAmount;
						}

						accountsInvoice.Items.Add(accountsInvoiceItem);
					}
				}

					// Xero Carriage - If it is there
					if((provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider) && Carriage > 0)
					{
						// Xero gets carriage as its own line, only when Carriage is above zero and
						// only in this per-item branch.
						Garrora.Accounting.InvoiceItem accountsInvoiceItem = new Garrora.Accounting.InvoiceItem();
						if(CarriageTaxCode != null)
						{
							accountsInvoiceItem.TaxCode = CarriageTaxCode.XeroTaxTypeSales;
						}
						
						accountsInvoiceItem.NominalCode = CarriageNominalCode;

						// The carriage stock code is used only when it is configured and present
						// in the cached Xero inventory.
						if(string.IsNullOrEmpty(Garrora.Settings.Accounts.Xero.CarriageInventoryStockCode) == false && TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, Settings.Accounts.Xero.CarriageInventoryStockCode) == true)
						{
							accountsInvoiceItem.StockCode = Settings.Accounts.Xero.CarriageInventoryStockCode;
						}
						
						accountsInvoiceItem.OrderQuantity = 1.0d;
						accountsInvoiceItem.UnitPrice = Convert.ToDouble(Carriage);
						accountsInvoiceItem.NetAmount = Convert.ToDouble(Carriage);
						// Xero is given both the rounded and the unrounded carriage tax.
						accountsInvoiceItem.TaxAmountNotRounded = Convert.ToDouble(CarriageTaxAmountNotRounded);
						accountsInvoiceItem.TaxAmount = Convert.ToDouble(CarriageTaxAmount);

						accountsInvoiceItem.UnitOfSale = "1";
						accountsInvoiceItem.FullNetAmount = Convert.ToDouble(Carriage);
						accountsInvoiceItem.TaxRate = Convert.ToDouble(CarriageTaxRate);
						accountsInvoiceItem.Text = Garrora.Settings.Accounts.Xero.CarriageDescription;
						accountsInvoiceItem.Description = accountsInvoiceItem.Text;

						if (CurrencyID != TCurrency.DefaultCurrency.ID)
						{
							// Sage will round each foreign currency item to 2dp....
							// If we are in a foreign currency (or using ios with ExchRates ) we dont need to do any
							// going back and forward with exchange rates, as we can just pass through the currency amount as it is in Garrora
							accountsInvoiceItem.ForeignNetAmount = accountsInvoiceItem.FullNetAmount;
							accountsInvoiceItem.ForeignTaxAmount = accountsInvoiceItem.TaxAmount;
						}

						accountsInvoice.Items.Add(accountsInvoiceItem);
					}
				}
				
				return accountsInvoice;
			}
		}

		private void CheckForAccountsQB(TInvoice.AccountingCheckInfo info, IAccountsProvider ap, IInvoice accountsInvoice)
		{
		}

		/// <summary>
		/// QBO version of AsAccountingInvoice. It sets header and customer, runs every item (plus a
		/// carriage entry) through QBOItemAnalyser to resolve stock IDs, then adds one summary line
		/// or one line per item with a separate carriage line. The analysis must be built before
		/// any line reads a StockID from it.
		/// </summary>
		private IInvoice AsQBOAccountingCredit(IAccountsProvider ap)
		{
			// Cast with as, so the later null check on qbo covers callers that pass another
			// provider type; CreateSalesServiceCredit is still called on it first.
			QBOAccountsProvider qbo = ap as QBOAccountsProvider;

			// Get the Tax Code List
			List<TTaxCode> taxCodes = TTaxCode.GetList();

			// Create a new invoice on the correct account provider
			IInvoice accountsInvoice = qbo.CreateSalesServiceCredit();
			accountsInvoice.InvoiceDate = CreditDate;
			accountsInvoice.ForeignRate = Convert.ToDouble(ExchangeRate);

			if (Company != null)
			{
				accountsInvoice.Name = Company.DisplayName;

                if (qbo != null)
				{
					// The QBO customer is found by the name GetCompanyName builds for the company,
					// which also replaces Name. The lookup goes through the accounts cache when
					// EnableCache is on, and directly to the provider otherwise.
					string companyName = QBOAccountsProvider.GetCompanyName(Company);
					
					accountsInvoice.Name = companyName;
					if (Settings.Accounts.QBO.EnableCache == true)
					{
						(accountsInvoice as Garrora.Accounting.Providers.QuickBooksOnline.QBOSalesCredit).CustomerId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactIdForContactName(qbo, companyName);
					}
					else
					{
						// A direct lookup that finds nothing leaves CustomerId unset.
						string qboCustomerID = qbo.GetCustomerID(companyName);
						if (string.IsNullOrEmpty(qboCustomerID) == false)
						{
							(accountsInvoice as Garrora.Accounting.Providers.QuickBooksOnline.QBOSalesCredit).CustomerId = Convert.ToInt32(qboCustomerID);
						}
					}
				}
				
			}

			// Set ISO Code appropriately
			accountsInvoice.ForeignCurrencyCode = Currency.ISOCODEA;

			// Invoice Number
			accountsInvoice.InvoiceNumber = "0";
			// With UseQuickbooksDocumentNumbers the number is set to null. Otherwise it is prefix
			// plus zero-padded number; for example, 4 digits and prefix "CR" turn credit 42 into
			// "CR0042".
			if (Settings.Accounts.QBO.UseQuickbooksDocumentNumbers)
			{
				accountsInvoice.InvoiceNumber = null;
			}
			else
			{
				String strFormatString = "";
				for (int iIndex = 1; iIndex <= Settings.Accounts.QBO.QBOSCFormatNumDigits; iIndex++)
				{
					strFormatString += "0";
				}

				accountsInvoice.InvoiceNumber = Prefix + CreditNumber.ToString(strFormatString);
			}

            // Items and Single Item Post
            List<TCreditItem> TheseItems = new List<TCreditItem>(this.Items.FindAll(o => { return (o.InMemoryDeleted == false); }));
            // Items not flagged InMemoryDeleted, in ItemOrder; the same list feeds both the
            // analysis and the per-item lines.
            TheseItems.Sort(delegate (TCreditItem a, TCreditItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });

			(accountsInvoice as QBOSalesTransaction).Analysis = new QBOItemAnalyser.AnalysisContainer();
			// Each item gets an analysis entry keyed by its ID, so each line below can find its
			// resolved StockID.
			foreach (TCreditItem item in TheseItems)
			{
				QBOItemAnalyser.Item analysis_item = new QBOItemAnalyser.Item(item.ID, false)
				{
					ProductCode = item.PartRef,
					Description = item.Description_PlainText.Trim()
				};
				(accountsInvoice as QBOSalesTransaction).Analysis.Items.Add(analysis_item);
			}
			if (Carriage > 0)
			{
				// Carriage is added as a pseudo-item with ID -1 and the carriage flag, described
				// by the configured carriage product code and text.
				QBOItemAnalyser.Item carriage_item = new QBOItemAnalyser.Item(-1, true)
				{
					ProductCode = Garrora.Settings.Accounts.QBO.CarriageProductOrService_ProductCode,
					Description = Garrora.Settings.Accounts.QBO.CarriageProductOrService_Desc
				};
				(accountsInvoice as QBOSalesTransaction).Analysis.Items.Add(carriage_item);
			}
			// Resolves the analysis entries against QBO; the StockID values read below come from
			// this step.
			QBOItemAnalyser.ProcessItems_SALES(ap as QBOAccountsProvider, (accountsInvoice as QBOSalesTransaction).Analysis);

			bool includepartrefindesc = Settings.Accounts.QBO.IncludePartRefInDesc;

			if (Settings.Accounts.QBO.PostSalesCreditAsSingleItem)
			{
				// Single-line mode adds just one line and no separate carriage line; the carriage
				// is inside TotalNettCalculated.
				accountsInvoice.Items.Add(_AsQBOAccountingCredit_SingleItem(qbo, accountsInvoice, taxCodes));
			}
			else
			{
				string jobDetails = "";
				int item_index = 1;
				foreach (TCreditItem item in TheseItems)
				{
					InvoiceItem invoiceItem = new QBOInvoiceItem();
					if (includepartrefindesc == true && item.PartRef != null && item.PartRef != "")
					{
						if (jobDetails != "")
						{
							invoiceItem.Description = jobDetails + "\r\n\r\n" + item.PartRef + " - " + item.Description_PlainText;
						}
						else
						{
							invoiceItem.Description = item.PartRef + " - " + item.Description_PlainText;
						}
					}
					else
					{
						if (jobDetails != "")
						{
							invoiceItem.Description = jobDetails + "\r\n\r\n" + item.Description_PlainText;
						}
						else
						{
							invoiceItem.Description = item.Description_PlainText;
						}
					}

					// Looks up this item's analysis entry by item ID, as added above.
					QBOItemAnalyser.Item analysis_item = (accountsInvoice as QBOSalesTransaction).Analysis.Items.Find(o => o.ItemID == item.ID);
					invoiceItem.StockId = Convert.ToInt32(analysis_item.StockID);

                    if (item.TaxCode != null)
					{
						invoiceItem.TaxCode = item.TaxCode.QBOSalesTaxCodeID;
						(invoiceItem as QBOInvoiceItem).TaxRateID = item.TaxCode.QBOSalesTaxRateID;
					}
					invoiceItem.OrderQuantity = Convert.ToDouble(item.Quantity);

					invoiceItem.UnitPrice = Convert.ToDouble(item.SellEachPrice);
					invoiceItem.NetAmount = Convert.ToDouble(item.Total);
					invoiceItem.TaxAmount = Convert.ToDouble(item.TaxAmount);

					// Same unit-of-sale handling as for Xero. Example: quantity 12, unit of sale 4
					// give quantity 3 in Quantity mode; otherwise the price is divided by 4.
					if (item.UnitOfSale > 1)
					{
						if (Settings.Accounts.QBO.UnitOfSaleMode == Garrora.Settings.Accounts.QBO.eUnitOfSalePurchaseMode.Quantity)
						{
							invoiceItem.OrderQuantity = Convert.ToDouble(item.Quantity) / Convert.ToDouble(item.UnitOfSale);
						}
						else
						{
							invoiceItem.UnitPrice = Convert.ToDouble(item.SellEachPrice) / Convert.ToDouble(item.UnitOfSale);
						}
					}

					invoiceItem.UnitOfSale = item.UnitOfSale.ToString();
					invoiceItem.FullNetAmount = Convert.ToDouble(item.Total);
					invoiceItem.TaxRate = Convert.ToDouble(item.TaxRate);


					item_index++;
					accountsInvoice.Items.Add(invoiceItem);
					jobDetails = "";
				}
				// QBO Carriage
				if (Carriage > 0)
				{
					QBOInvoiceItem qboItem = new QBOInvoiceItem();
					// Uses the carriage pseudo-item's resolved StockID for the carriage line.
					QBOItemAnalyser.Item analysis_item = (accountsInvoice as QBOSalesTransaction).Analysis.Items.Find(o => o.IsCarriageItem == true);
					qboItem.StockId = Convert.ToInt32(analysis_item.StockID);
					if (CarriageTaxCode != null)
					{
						qboItem.TaxCode = CarriageTaxCode.QBOSalesTaxCodeID;
						qboItem.TaxRateID = CarriageTaxCode.QBOSalesTaxRateID;
					}
					qboItem.OrderQuantity = 1;

					qboItem.UnitPrice = Convert.ToDouble(Carriage);
					qboItem.NetAmount = Convert.ToDouble(Carriage);
					qboItem.TaxAmount = Convert.ToDouble(CarriageTaxAmount);

					qboItem.UnitOfSale = "1";
					qboItem.FullNetAmount = Convert.ToDouble(Carriage);
					qboItem.TaxRate = Convert.ToDouble(CarriageTaxRate);
					qboItem.Description = Settings.Accounts.QBO.CarriageText;
					accountsInvoice.Items.Add(qboItem);
				}
			}
			return accountsInvoice;
		}

		/// <summary>
		/// Builds the single QBO summary line at the net total, including carriage, with the tax
		/// total. Its stock ID comes from the first analysis entry, and its tax code is picked as
		/// explained below.
		/// </summary>
		private InvoiceItem _AsQBOAccountingCredit_SingleItem(IAccountsProvider provider, IInvoice credit, List<TTaxCode> taxCodes)
		{
			InvoiceItem item = new QBOInvoiceItem();
			item.OrderQuantity = 1;
			item.UnitPrice = Convert.ToDouble(TotalNettCalculated);
			item.UnitOfSale = "1";
			item.Description = AccountsDescription;

			// The tax code starts as the general setting, is replaced by the company's general VAT
			// code if there is a company, and is replaced again only if all items (and carriage
			// above zero) share exactly one code. Example: item codes 1 and 1 plus carriage code 2
			// make two codes, so the company code stays.
			int taxCodeToUse = Settings.Tax.GeneralTaxCode;
			if (Company != null) { taxCodeToUse = Company.GeneralVATCode; }

			List<int> taxCodesUsed = new List<int>();
			foreach (TCreditItem creditItem in Items)
			{
				if (creditItem.TaxCode != null && taxCodesUsed.Contains(creditItem.TaxCode.Code) == false)
				{
					taxCodesUsed.Add(creditItem.TaxCode.Code);
				}
			}
			if (Carriage > 0 && CarriageTaxCode != null && taxCodesUsed.Contains(CarriageTaxCode.Code) == false)
			{
				taxCodesUsed.Add(CarriageTaxCode.Code);
			}

			// Uses the first analysis entry, which is the first item, or the carriage entry when
			// there are no items.
			if ((credit as QBOSalesTransaction).Analysis.Items.Count > 0)
			{
				item.StockId = Convert.ToInt32((credit as QBOSalesTransaction).Analysis.Items[0].StockID);
			}

			if (taxCodesUsed.Count == 1) { taxCodeToUse = taxCodesUsed[0]; }

			// If the chosen code is missing from the local list, the line goes out without a tax
			// code.
			TTaxCode opTaxCode = taxCodes.Find(o => o.Code == taxCodeToUse);
			if (opTaxCode != null)
			{
				item.TaxCode = opTaxCode.QBOSalesTaxCodeID;
				(item as QBOInvoiceItem).TaxRateID = opTaxCode.QBOSalesTaxRateID;
			}

			item.FullNetAmount = Convert.ToDouble(TotalNettCalculated);

			item.NetAmount = Convert.ToDouble(TotalNettCalculated);
			item.TaxAmount = Convert.ToDouble(TotalTaxCalculated);

			return item;
		}

		/// <summary>
		/// Sage 200 checks on a built credit: account reference, customer existence (optionally
		/// creating the customer), non-zero total, then carriage and item nominals and tax codes.
		/// Each step runs only while info.OK is true.
		/// </summary>
		private void CheckForAccountsSage200(TInvoice.AccountingCheckInfo info, IAccountsProvider ap, IInvoice accountsInvoice)
		{
            List<Garrora.Accounting.TaxCode> taxCodes = ap.GetTaxCodes();

			bool autoGenOn = false;

			// Reads the sales auto-generate-account-numbers flag from the matching Sage 200
			// library version. A version not listed leaves it false.
			switch (Settings.Accounts.Sage200.Version)
			{
				case 16:
					autoGenOn = new Sage200Core16.Sage200_16_App().IsAutoGenerateAccountNumbersSet_SALES;
					break;
				case 17:
					autoGenOn = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App().IsAutoGenerateAccountNumbersSet_SALES;
					break;
				case 18:
					autoGenOn = new Sage200Core18.Sage200_18_App().IsAutoGenerateAccountNumbersSet_SALES;
					break;
				case 19:
					autoGenOn = new Sage200Core19.Sage200_19_App().IsAutoGenerateAccountNumbersSet_SALES;
					break;
				case 20:
					autoGenOn = new Sage200Core20.Sage200_20_App().IsAutoGenerateAccountNumbersSet_SALES;
					break;
			}

			// Only when Sage 200 does not generate account numbers itself must the credit carry a
			// reference of at most 8 characters.
			if(autoGenOn == false)
			{
				if (info.OK && (accountsInvoice.AccountRef == null || accountsInvoice.AccountRef == ""))
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.blankAccountRef;

				// Sage 200 Specific Checks (other more general ones are done below this)
				if (info.OK && accountsInvoice.AccountRef.Length > 8)
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.sage200accountCodeLength;
					info.AdditionalInfo = accountsInvoice.AccountRef;
				}
			}


			// When the customer does not exist the error is recorded first, then cleared again if
			// auto-creation succeeds and the account can then be found.
			if (info.OK && ap.CustomerExists(accountsInvoice.AccountRef) == false)
			{
				info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountDoesntExist;
				info.AdditionalInfo = accountsInvoice.AccountRef;

				if(Company != null && Settings.Accounts.Sage200.AutoCreateNewAccounts)
								{
					ISalesRecord accountsCompany = this.Company.AsAccountingSalesRecord(ap);
					string newAccRef = "";
					// SaveAsNew reports the account reference Sage 200 gave the new customer.
					if (((Garrora.Accounting.Providers.Sage200.Sage200SalesRecord)accountsCompany).SaveAsNew(out newAccRef))
					{

						// With auto-generation and no reference on the credit, the new reference
						// is written back to the company and onto the credit so the existence
						// check below can find it.
						if (String.IsNullOrEmpty(accountsInvoice.AccountRef) & autoGenOn)
						{
							// A lock on the company is retried once after reloading it. A second
							// lock failure reports who holds the lock and for how long, then stops
							// all further checks.
							try
							{
								Company.CustomerAccountCode = newAccRef;
								Company.Update();
							}
							catch (GarroraLockException)
							{
								Company.Reload();

								try
								{
									Company.CustomerAccountCode = newAccRef;
									Company.Update();
								}
								catch (GarroraLockException exLock2)
								{
									info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.companyLocked;
									string byUser = "Unknown";
									// The lock holder is shown as "Unknown" when their user record
									// cannot be read.
									try { byUser = new TUser(exLock2.Data1, TBase.eReadOptions.AnyButDraft).ToString(); }
									catch (RecordNotFoundException) { }

									TLock qLock = new TLock(exLock2.Data2, TBase.eReadOptions.Active);
									// Time since the lock was taken, in whole seconds once cast,
									// turned into friendly text.
									double sinceSecs = (DateTime.Now.Subtract(qLock.DateAdded)).TotalSeconds;

									info.AdditionalInfo = byUser + " " + Utils.FriendlyTimePeriod((int)sinceSecs);
									return;
								}
							}

							accountsInvoice.AccountRef = newAccRef;
						}

						if (ap.CustomerExists(accountsInvoice.AccountRef))
						{
							info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.unknown;
							info.OK = true;
						}
					}
				}
			}

			// Check Total Value is greater than zero after all the items have been added
			if (info.OK == true)
			{
				double nLineTotalAmount = accountsInvoice.CarriageNet;

				foreach (Garrora.Accounting.InvoiceItem item in accountsInvoice.Items)
				{ nLineTotalAmount += item.FullNetAmount; }

				if (nLineTotalAmount == 0)
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.zeroValue;
				}
			}

			// General Checks

			if ((info.OK) && (accountsInvoice.CarriageNet > 0) && (accountsInvoice.CarriageNominalCode != null) && (accountsInvoice.CarriageNominalCode != ""))
			{
				// Sage 200 nominals are checked together with their cost centre and department,
				// and only when there is carriage and a carriage nominal.
				if (((Garrora.Accounting.Providers.Sage200.Sage200Provider)ap).NominalExists(accountsInvoice.CarriageNominalCode, accountsInvoice.CarriageNominalCode_CC, accountsInvoice.CarriageNominalCode_Dept) == false)
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
					info.AdditionalInfo = accountsInvoice.CarriageNominalCode + " " + accountsInvoice.CarriageNominalCode_CC + " " + accountsInvoice.CarriageNominalCode_Dept;
				}
				else if ((accountsInvoice.CarriageTaxCode != null) && (taxCodes.Find(o => o.Code == accountsInvoice.CarriageTaxCode.ToString()) == null))
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
					info.AdditionalInfo = accountsInvoice.CarriageTaxCode.ToString();
				}
			}

			if (info.OK)
			{
				// Each line with a nominal code must have a known nominal, cost centre and
				// department, a tax code, and a tax code present in the provider's list. The first
				// failure stops the loop.
				foreach (Garrora.Accounting.InvoiceItem invoiceItem in accountsInvoice.Items)
				{
					if ((invoiceItem.NominalCode != null) && (invoiceItem.NominalCode != "") && ((Garrora.Accounting.Providers.Sage200.Sage200Provider)ap).NominalExists(invoiceItem.NominalCode, invoiceItem.NominalCode_CC, invoiceItem.NominalCode_Dept) == false)
						{
							info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
						info.AdditionalInfo = invoiceItem.NominalCode + " " + invoiceItem.NominalCode_CC + " " + invoiceItem.NominalCode_Dept;
						break;
					}

					if ((invoiceItem.NominalCode != null) &&  (invoiceItem.NominalCode != ""))
                    {
						if (invoiceItem.TaxCode == null)
						{
							info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeMissing;
							break;
						}

						if (taxCodes.Find(o => o.Code == invoiceItem.TaxCode.ToString()) == null)
						{
							info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeNotFound;
							info.AdditionalInfo = invoiceItem.TaxCode.ToString();
							break;
						}
					}
				}
			}
		}
		
		/// <summary>
		/// Sage 50 checks on a built credit: account reference present, at most 8 characters and
		/// existing (optionally creating the customer), then a non-zero total, carriage nominal and
		/// tax, and per-line nominal and tax. Each step runs only while info.OK is true, and the
		/// project checks always run last.
		/// </summary>
		private void CheckForAccountsSageL50(TInvoice.AccountingCheckInfo info, IAccountsProvider ap, IInvoice accountsInvoice, CheckStuff checkStuff)
		{
			List<Garrora.Accounting.TaxCode> taxCodes = ap.GetTaxCodes();

			if (info.OK == true)
			{ if (accountsInvoice.AccountRef == null || accountsInvoice.AccountRef == "") { info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.blankAccountRef; } }

			// References longer than 8 characters are rejected before any lookup.
			if (info.OK == true && accountsInvoice.AccountRef != null && accountsInvoice.AccountRef.Length > 8)
			{ info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountRefTooLong; }

			if (info.OK == true && ap.CustomerExists(accountsInvoice.AccountRef) == false)
			{
				info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountDoesntExist;
				info.AdditionalInfo = accountsInvoice.AccountRef;

				if (Company != null && Settings.Accounts.SageL50.AutoCreateNewAccounts)
				{
					ISalesRecord accountsCompany = this.Company.AsAccountingSalesRecord(ap);
					// If the new customer was saved and the reference now exists, the error is
					// cleared by resetting the code and OK.
					if (accountsCompany.SaveAsNew())
					{
						if (ap.CustomerExists(accountsInvoice.AccountRef))
						{
							info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.unknown;
							info.OK = true;
						}
					}
				}
			}

			// Check Total Value is greater than zero after all the items have been added
			if (info.OK == true)
			{
				// Same zero-total rule as for Sage 200: carriage net plus every line's full net
				// amount must not add up to exactly 0.
				double nLineTotalAmount = accountsInvoice.CarriageNet;

				foreach (Garrora.Accounting.InvoiceItem item in accountsInvoice.Items)
				{ nLineTotalAmount += item.FullNetAmount; }

				if (nLineTotalAmount == 0)
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.zeroValue;
				}
			}

			if (info.OK == true && accountsInvoice.CarriageNet > 0) // We only need the carriage nominal if there is carriage
			{
				// Carriage needs a nominal code that exists and a tax code that is in the
				// provider's list.
				if (accountsInvoice.CarriageNominalCode == null || accountsInvoice.CarriageNominalCode == "")
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingCarriageNominal;
				}
				else if (ap.NominalExists(accountsInvoice.CarriageNominalCode) == false)
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
					info.AdditionalInfo = accountsInvoice.CarriageNominalCode;
				}
				else if (accountsInvoice.CarriageTaxCode == null)
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingCarriageVatCode;
				}
				else
				{
					// Sage appends T to the VAT code
					string t_taxCode = "T" + accountsInvoice.CarriageTaxCode.ToString();

					// The lookup uses "T" plus the code. Example: carriage tax code 1 is looked up
					// as "T1", and "T1" is what the error reports.
					if ((taxCodes.Find(o => o.Code == t_taxCode) == null))
					{
						info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
						info.AdditionalInfo = t_taxCode;
					}
				}
			}

			if (info.OK == true)
			{
				// Every line must have a nominal code that exists and a tax code whose "T" form is
				// in the list. The first failure stops the loop and is the one reported.
				foreach (Garrora.Accounting.InvoiceItem invoiceItem in accountsInvoice.Items)
				{
					if(invoiceItem.NominalCode == null || invoiceItem.NominalCode == "")
					{
						info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingItemNominal;
						break;
					}

					if (ap.NominalExists(invoiceItem.NominalCode) == false)
					{
						info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.nominalNotFound;
						info.AdditionalInfo = invoiceItem.NominalCode;
						break;
					}
					if (invoiceItem.TaxCode == null)
					{
						info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeMissing;
						break;
					}

					// Sage appends T to the VAT code
					string t_taxCode = "T" + invoiceItem.TaxCode.ToString();

					if (taxCodes.Find(o => o.Code == t_taxCode) == null)
					{
						info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeNotFound;
						info.AdditionalInfo = t_taxCode;
						break;
					}
				}
			}

			// Shared project checks; they run even if an earlier check failed, with info passed by
			// reference.
			TInvoice.DoSage50ProjectSISCChecks(ref info, accountsInvoice, ap, checkStuff);
		}

		/// <summary>
		/// Xero checks on a built credit: item tax totals against the stored total, base currency,
		/// customer presence and account number, then contact lookup with optional contact
		/// creation. Most failures return immediately with their own error code.
		/// </summary>
		private void CheckForAccountsXero(TInvoice.AccountingCheckInfo info, Garrora.Accounting.Providers.Xero.IXeroAccountsProvider ap, IInvoice accountsInvoice)
		{
			// Check that Garrora tax total matches item tax total
			if (Settings.Accounts.Xero.PostCreditAsSingleItem == false)
			{
				// Carriage tax plus each item's tax, rounded to 2 places, must equal the stored
				// TotalTax. Example: items 3.33, 3.33 and 3.34 with no carriage give 10.00, which
				// matches a stored 10.00.
				decimal ourTaxTotal = CarriageTaxAmount;
				foreach (TCreditItem it in this.Items)
				{
					ourTaxTotal += it.TaxAmount;
				}

				if (Rounding.Round(ourTaxTotal, 2) != TotalTaxStored)
				{
					info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroCreditTaxTotalDifferentToItems;
					if (CarriageTaxAmount > 0)
					{
						info.AdditionalInfo = "Credit Tax : " + TotalTaxStored.ToString(Currency.DisplayFormat) + ",   Total of Item/Carriage Tax " + Rounding.Round(ourTaxTotal, 2).ToString(Currency.DisplayFormat);
					}
					else
					{
						info.AdditionalInfo = "Credit Tax : " + TotalTaxStored.ToString(Currency.DisplayFormat) + ",   Total of Item Tax " + Rounding.Round(ourTaxTotal, 2).ToString(Currency.DisplayFormat);
					}
					return;
				}
			}
			
			// Check the currency matches what is in the organisation
			List<Garrora.Accounting.Currency> currencies = TContext.Current.ConnectionSpecificData.AccountsCache.GetCurrencies(ap);
			// A credit without a currency is rejected. Otherwise, if Xero reports a base currency,
			// it must have the same ISO code as Garrora's default currency.
			if (Currency == null)
			{
				info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingCurrency;
				return;
			}
			else
			{
                if (currencies.Exists(o => o.BaseCurrency == true) == true)
                {
					if (currencies.Find(o => o.BaseCurrency == true).Code != TCurrency.DefaultCurrency.ISOCODEA)
					{
						info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.systemBaseCurrenciesMismatch;
						info.AdditionalInfo = "Garrora and Xero base currencies must match.  Garrora:" + TCurrency.DefaultCurrency.ISOCODEA + "  Xero:" + currencies.Find(o => o.BaseCurrency == true).Code;
						return;
					}
                }
            }

			if (Company == null)
			{
				info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingCustomer;
				info.AdditionalInfo = "Sales credit has no customer.";
				return;
			}

			// Matching by account number needs an account code, unless Xero is set to generate
			// numbers for new contacts.
			if (Settings.Accounts.Xero.MatchContactByAccountNumber && string.IsNullOrEmpty(Company.CustomerAccountCode) && Garrora.Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts == false)
			{
				info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
				info.AdditionalInfo = "The account number for '" + Company.DisplayName + "' is missing";
				return;
			}

			bool companyFound = false;
			// Without contact caching, the contact is looked up live by account ref or by display
			// name, using the method of the matching Xero provider type.
			if (Settings.Accounts.Xero.ContactCacheMode == Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
			{
				if (Settings.Accounts.Xero.MatchContactByAccountNumber)
				{
					if (ap is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
					{
						(accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId = (ap as Garrora.Accounting.Providers.Xero.XeroAccountsProvider).GetXeroContactIDFromGarroraCompany(accountsInvoice.AccountRef, Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.eCompanySearchMode.AccountNumber);
					}
					else if (ap is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
					{
						(accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId = (ap as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider).ManagedGetXeroContactIDFromGarroraCompany(accountsInvoice.AccountRef, Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.eCompanySearchMode.AccountNumber);
					}
				}
				else
				{
					if (ap is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
					{
						(accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId = (ap as Garrora.Accounting.Providers.Xero.XeroAccountsProvider).GetXeroContactIDFromGarroraCompany(Company.DisplayName, Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.eCompanySearchMode.ContactName);
					}
					else if (ap is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
					{
						(accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId = (ap as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider).ManagedGetXeroContactIDFromGarroraCompany(Company.DisplayName, Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.eCompanySearchMode.ContactName);
					}
				}

                // A missing or empty GUID counts as not found and leaves ContactId null.
                if((accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId == null || (accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId == new Guid())
                {
					(accountsInvoice as Garrora.Accounting.Providers.XeroShared.IXeroCreditNote).ContactId = null;
				}
				else
				{
					companyFound = true;
				}
			}
			else
			{
				// Check that customer exists in cache
				if (
				   (Settings.Accounts.Xero.MatchContactByAccountNumber && TContext.Current.ConnectionSpecificData.AccountsCache.ContactExists(ap, accountsInvoice.AccountRef))
				   ||
				   (Settings.Accounts.Xero.MatchContactByAccountNumber == false && TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, Company.DisplayName))
				   )
				{
					// With caching, existence is answered from the accounts cache by account ref
					// or by name, depending on the matching mode.
					companyFound = true;
				}
			}

			// A contact that is not found is an error, unless automatic creation below succeeds or
			// is deferred.
			if (info.OK == true && companyFound == false)
			{
				info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountDoesntExist;
				if (Settings.Accounts.Xero.MatchContactByAccountNumber)
				{
					info.AdditionalInfo = accountsInvoice.AccountRef;
				}
				else
				{
					info.AdditionalInfo = Company.DisplayName;
				}

				if (Company != null && Settings.Accounts.Xero.AutomaticallyCreateNewAccounts)
				{
					try
					{
						// Generating an account number may be deferred. In that case, or after a
						// successful create-and-post, the credit passes, and with caching on it is
						// marked for a delayed contact-existence check.
						bool delayedRequest = false;
						if (Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts)
						{
							// A newly generated account code is saved to the company and copied
							// onto the credit before the contact is created.
							Company.GenerateCompanyAccountCode(true, false, ref delayedRequest, false);
							if (Company.SomethingChanged == true)
							{
								Company.Update();
								accountsInvoice.AccountRef = Company.CustomerAccountCode;
							}
						}

						if (delayedRequest == true)
						{
							if (Settings.Accounts.Xero.ContactCacheMode != Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
							{
								info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
							}
							info.OK = true;
						}
						else
						{
							// CreateCompanyAndPost runs on whichever Xero provider type is in use,
							// looking the contact up by account ref or by name to match the
							// setting.
							if (ap is Garrora.Accounting.Providers.Xero.XeroAccountsProvider && (ap as Garrora.Accounting.Providers.Xero.XeroAccountsProvider).CreateCompanyAndPost(Company, Settings.Accounts.Xero.MatchContactByAccountNumber ? Garrora.Accounting.Providers.Xero.Enums.ContactLookupMode.ByAccountRef : Garrora.Accounting.Providers.Xero.Enums.ContactLookupMode.ByName) != null)
							{
								if (Settings.Accounts.Xero.ContactCacheMode != Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
								{
									info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
								}
								info.OK = true;
							}
							else if (ap is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider && (ap as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider).CreateCompanyAndPost(Company, Settings.Accounts.Xero.MatchContactByAccountNumber ? Garrora.Accounting.Providers.Xero2.Enums.ContactLookupMode.ByAccountRef : Garrora.Accounting.Providers.Xero2.Enums.ContactLookupMode.ByName) != null)
							{
								if (Settings.Accounts.Xero.ContactCacheMode != Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
								{
									info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
								}
								info.OK = true;
							}
							else
							{
								// A failed creation records accountCreationFailed but still sets
								// OK to true.
								info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
								info.OK = true;
							}
						}
					}
					catch (Garrora.Accounting.Providers.Xero.Exceptions.XPValidationException ex)
					{
						// Validation failures from Xero are joined one per line into
						// AdditionalInfo; this path does not set OK back to true.
						StringBuilder err = new StringBuilder();
						foreach (string e in ex.ValidationErrors)
						{
							err.AppendLine(e);
						}

						info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
						info.AdditionalInfo = err.ToString();
					}
					catch (Exception ex)
					{
						// Any other exception records the failure, appends its message to the
						// existing AdditionalInfo and sets OK to true.
						info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
						info.AdditionalInfo = info.AdditionalInfo + "\n\n" + ex.Message;
						info.OK = true;
					}
				}
			}
		}

		#endregion


		/// <summary>
		/// Uses the friendly name taken from the type's metadata.
		/// </summary>
		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}


		#region Properties

		[DatabaseFieldName("Sage200CarriageCostCentre")]
		public string Sage200CarriageCostCentre
		{
			get { return _Sage200CarriageCostCentre; }
			// Shared setter pattern: propertyChangeChecks decides whether the change goes ahead.
			// When it returns false the field keeps its old value and afterPropertyChanged is not
			// called.
			set
			{
				if (propertyChangeChecks(this, _Sage200CarriageCostCentre, value, "Sage200CarriageCostCentre"))
				{
					_Sage200CarriageCostCentre = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		

		[DatabaseFieldName("Sage200CarriageDept")]
		public string Sage200CarriageDept
		{
			get { return _Sage200CarriageDept; }
			set
			{
				if (propertyChangeChecks(this, _Sage200CarriageDept, value, "Sage200CarriageDept"))
				{
					_Sage200CarriageDept = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		

		

		[GarroraReportOptions(true, false)]
		[ObjectTree("Paid", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(bool), "Paid", "Paid", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		public bool Paid
		{
			get { return _Paid; }
			set
			{
				if (propertyChangeChecks(this, _Paid, value, "Paid"))
				{
					_Paid = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, true, "Paid Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
		[GarroraDemoDate]
		[ObjectTree("Paid Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[Garrora.Attributes.PCNProperty(typeof(DateTime), "Paid Date", "PaidDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? PaidDate
		{
			get
			{
				return _PaidDate;
			}
			set
			{
				if (propertyChangeChecks(this, _PaidDate, value, "PaidDate"))
				{
					_PaidDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[ObjectTree("Posted To Account", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(bool), "PostedAccounts", "PostedAccounts", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		public bool PostedAccounts
		{
			get { return _PostedAccounts; }
			set
			{
				if (propertyChangeChecks(this, _PostedAccounts, value, "PostedAccounts"))
				{
					_PostedAccounts = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[ObjectTree("Posted to Accounts Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[Garrora.Attributes.PCNProperty(typeof(DateTime), "Posted to Accounts Date", "PostedAccountsDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime? PostedAccountsDate
		{
			get { return _PostedAccountsDate; }
			set
			{
				if (propertyChangeChecks(this, _PostedAccountsDate, value, "PostedAccountsDate"))
				{
					_PostedAccountsDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[ObjectTree("Accounts Description", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string AccountsDescription
		{
			get { return _AccountsDescription; }
			set
			{
				if (propertyChangeChecks(this, _AccountsDescription, value, "AccountsDescription"))
				{
					_AccountsDescription = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
		/// <summary>
		/// Backed by the CarriageNominalCode2 column, which LoadDataSpecific and UpdateSpecific
		/// also use.
		/// </summary>
		[DatabaseFieldName("CarriageNominalCode2")]
		public string CarriageNominalCode
		{
			get { return _CarriageNominalCode; }
			set
			{
				if (propertyChangeChecks(this, _CarriageNominalCode, value, "CarriageNominalCode"))
				{
					_CarriageNominalCode = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[ObjectTree("Commissioned", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(bool), "Commissioned", "Commissioned", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
		public bool Commissioned
		{
			get { return _Commissioned; }
			set
			{
				if (propertyChangeChecks(this, _Commissioned, value, "Commissioned"))
				{
					_Commissioned = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Loaded once from CarriageTaxCodeID with archived records allowed. An ID of zero or less,
		/// or a missing record, gives null, and null is then held until CarriageTaxCodeID changes.
		/// </summary>
		public TTaxCode CarriageTaxCode
		{
			get
			{
				if (CarriageTaxCode_CACHED == false)
				{
					_CarriageTaxCode = null;
					try
					{
						if (CarriageTaxCodeID > 0)
						{
							_CarriageTaxCode = new TTaxCode(CarriageTaxCodeID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException) { }

					CarriageTaxCode_CACHED = true;
				}
				return _CarriageTaxCode;
			}
		}

		public string v3DeliveryAddress
		{
			get
			{
				return _v3DeliveryAddress;
			}
			set
			{
				// Clearing the parsed-address flag makes DeliveryAddress parse the new text on its
				// next read.
				if (propertyChangeChecks(this, _v3DeliveryAddress, value, "v3DeliveryAddress"))
				{
					_v3DeliveryAddress = value;
					v3DeliveryAddressObject_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public bool GroupedView
        {
			get
            {
				return _GroupedView;
            }
			set
            {
				if (propertyChangeChecks(this, _GroupedView, value, "GroupedView"))
				{
					_GroupedView = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
        }

		public int GetID(int invoiceNo)
		{
			int? id = Sql.ExecuteGetFirstValue(Sql.Format("select ID from [Invoice] where [InvoiceNumber] = {0} {!deleted} {!archived}", invoiceNo));
			if (id == null) { return 0; }
			return id.Value;
		}

		[Garrora.Attributes.PCNProperty(typeof(int), "Category", "InvoiceCategoryClassificationID", DropDownSpec = "INVOICE_CATEGORY_DROPDOWN")]
		[Garrora.Attributes.PCNLookUpValue(typeof(TClassification), "Description")]
		public int InvoiceCategoryClassificationID
		{
			get { return _InvoiceCategoryClassificationID; }
			set
			{
				// Changing the ID clears the cached classification, so InvoiceCategoryText and
				// CategoryColour follow the new category.
				if (propertyChangeChecks(this, _InvoiceCategoryClassificationID, value, "InvoiceCategoryClassificationID"))
				{
					_InvoiceCategoryClassificationID = value;
					InvoiceCategoryClassification_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[ObjectTree("Category", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string InvoiceCategoryText
		{
			get
			{
				// No category gives an empty string rather than null.
				if (InvoiceCategoryClassification == null) { return ""; }

				return InvoiceCategoryClassification.Description;
			}
		}

		/// <summary>
		/// Null when there is no category.
		/// </summary>
		public Color? CategoryColour
		{
			get
			{
				if (InvoiceCategoryClassification != null)
				{
					return InvoiceCategoryClassification.DisplayColour;
				}
				return null;
			}
		}

		[GarroraReportOptions(true, false, "Category")]
		public TClassification InvoiceCategoryClassification
		{
			// Loaded once with archived classifications allowed; an ID of zero or less, or a
			// missing record, gives null.
			get
			{
				if (InvoiceCategoryClassification_CACHED == false)
				{
					_InvoiceCategoryClassification = null;
					try
					{
						if (_InvoiceCategoryClassificationID > 0)
						{
							_InvoiceCategoryClassification = new TClassification(_InvoiceCategoryClassificationID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException) { }

					InvoiceCategoryClassification_CACHED = true;
				}
				return _InvoiceCategoryClassification;
			}
		}

		/// <summary>
		/// Alias of CreditNumber for the shared interfaces; setting it goes through CreditNumber's
		/// change checks.
		/// </summary>
		public int Number
		{
			get { return CreditNumber; }
			set { CreditNumber = value; }
		}

		public string NumberAndPrefix
		{
			get { return FullCreditNumber; }
		}

		public DateTime InvoiceCreditDate
		{
			get { return CreditDate; }
		}

		/// <summary>
		/// Credits contribute nothing to commission totals.
		/// </summary>
		public decimal TotalSubjectToCommissionNativeCurrency
		{
			get { return 0; }
		}

		[GarroraObjectNumber]
		[ObjectTree("Credit Number", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public int CreditNumber
		{
			get { return _CreditNumber; }
			set
			{
				if (propertyChangeChecks(this, _CreditNumber, value, "CreditNumber"))
				{
					_CreditNumber = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraDemoDate]
		[ObjectTree("Credit Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		[Garrora.Attributes.PCNProperty(typeof(DateTime), "Credit Date", "CreditDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
		public DateTime CreditDate
		{
			get { return _CreditDate; }
			set
			{
				if (propertyChangeChecks(this, _CreditDate, value, "CreditDate"))
				{
					_CreditDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public string Reference
		{
			get { return InvoiceReference; }
		}

		[DatabaseFieldName("InvoiceReference")]
		[GarroraReportOptions(true, true, "Cust Ref")]
		[ObjectTree("Cust Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(string), "Cust Ref", "InvoiceReference")]
		public string InvoiceReference
		{
			get { return _InvoiceReference; }
			set
			{
				if (propertyChangeChecks(this, _InvoiceReference, value, "InvoiceReference"))
				{
					_InvoiceReference = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("OrderReference")]
		[GarroraReportOptions(true, true, "Our Ref")]
		[ObjectTree("Our Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(string), "Our Ref", "OrderReference")]
		public string OrderReference
		{
			get { return _OrderReference; }
			set
			{
				if (propertyChangeChecks(this, _OrderReference, value, "OrderReference"))
				{
					_OrderReference = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public DateTime ExchangeRateDate
		{
			get { return _ExchangeRateDate; }
			set
			{
				if (propertyChangeChecks(this, _ExchangeRateDate, value, "ExchangeRateDate"))
				{
					_ExchangeRateDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public bool RoundItemTax
		{
			get { return _RoundItemTax; }
			set
			{
				if (propertyChangeChecks(this, _RoundItemTax, value, "RoundItemTax"))
				{
					_RoundItemTax = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("Prefix")]
		[ObjectTree("Prefix", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[Garrora.Attributes.PCNProperty(typeof(string), "Prefix", "Prefix")]
		public string Prefix
		{
			get { return _Prefix; }
			set
			{
				if (propertyChangeChecks(this, _Prefix, value, "Prefix"))
				{
					_Prefix = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public string FullNumber
		{
			get { return FullCreditNumber; }
		}

		[GarroraReportOptions(true, true, "Credit No (full)")]
		[ObjectTree("Credit No (full)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public string FullCreditNumber
		{
			// Prefix followed by the number, read from the fields. Example: "CR" and 42 give
			// "CR42"; a null prefix gives "42".
			get { return _Prefix + _CreditNumber.ToString(); }
		}
		#endregion


		#region IHas Classifications

		public TClassificationContainer ClassificationContainer
		{
			get
			{
				// Built once for this credit's ID with the UNKNOWN classification table.
				Utils.DebugGetter(ClassificationContainer_CACHED, this._ID, "TCredit.ClassificationContainer");
				if (ClassificationContainer_CACHED == true)
				{
					return _ClassificationContainer;
				}

				_ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.UNKNOWN, _ID);
				ClassificationContainer_CACHED = true;

				return _ClassificationContainer;
			}
		}

		public eClassificationTableName ClassificationTable
		{
			get
			{ return eClassificationTableName.UNKNOWN; }
		}

		public List<eClassificationTableName> ExtraClassificationTables
		{
			get
			{ return new List<eClassificationTableName>(); }
		}

		#endregion

		#region IHasGroupedItems

		public string SalesInvoiceOrCredit_Type { get { return "Credit"; } }

		/// <summary>
		/// Renumbers saved groups (ID above 0) that are not flagged InMemoryDeleted to 1, 2, 3… in
		/// their current order. Example: orders 1, 2.5 and 4 become 1, 2 and 3. Unsaved groups keep
		/// their own order.
		/// </summary>
		private void NormaliseGroupOrder()
		{
			List<TItemGroup> gList = ItemGroups_IncludingDeleted.FindAll(o => { return !(o.InMemoryDeleted) && o.ID > 0; });
			gList.Sort(delegate (TItemGroup a, TItemGroup b) { return a.Order.CompareTo(b.Order); });

			decimal gOrder = 1;
			foreach (TItemGroup g in gList)
			{
				g.Order = gOrder;
				gOrder++;
			}
		}

		public TItemGroup AddItemGroup()
		{
			return AddItemGroup(true);
		}

		/// <summary>
		/// Creates a group with quantity 1 linked to this credit. ForeignID is the current ID,
		/// which UpdateSpecific corrects once the credit is saved. Pass false to skip renumbering
		/// when adding several groups in a row.
		/// </summary>
		public TItemGroup AddItemGroup(bool normaliseOrder)
		{
			TItemGroup newgroup = new TItemGroup(); ;
			newgroup.Add();
			newgroup.ParentObject = this;
			newgroup.Qty = 1;
			newgroup.ForeignID = ID;
			newgroup.ForeignTable = DatabaseTableName;
			ItemGroups_IncludingDeleted.Add(newgroup);

			if (normaliseOrder == false)
				return newgroup;

			NormaliseGroupOrder();

			return newgroup;
		}

		/// <summary>
		/// Moves the group's items out of the group. With IncorporateGroupQtyWhenDeletingGroups the
		/// group quantity is folded into each item. Example: item quantity 2 in a group of quantity
		/// 3 becomes 6.
		/// </summary>
		public void ClearGroup(TItemGroup g)
		{
			foreach (TCreditItem Item in Items)
			{
				if (Item.GroupID == g.ID)
				{
					Item.GroupID = 0;
					if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
						Item.Quantity = Item.Quantity * g.Qty;
				}
			}
		}

		/// <summary>
		/// New sorted list on every read, leaving out groups flagged InMemoryDeleted.
		/// </summary>
		public List<TItemGroup> ItemGroups
		{
			get
			{
				List<TItemGroup> glist = new List<TItemGroup>(ItemGroups_IncludingDeleted.FindAll(o => { return !(o.InMemoryDeleted); }));
				glist.Sort(delegate (TItemGroup a, TItemGroup b) { return a.Order.CompareTo(b.Order); });
				return glist;
			}
		}

		/// <summary>
		/// Loaded once and then shared, so groups added by AddItemGroup live in this list until
		/// saved.
		/// </summary>
		public List<TItemGroup> ItemGroups_IncludingDeleted
		{
			get
			{
				if (ItemGroups_IncludingDeleted_CACHED == false)
				{
					_ItemGroups_IncludingDeleted = TItemGroup.GetList(ID, DatabaseTableName, this);
					ItemGroups_IncludingDeleted_CACHED = true;
				}
				return _ItemGroups_IncludingDeleted;
			}
		}

		public List<TItemGroup> ItemsGroups_IncludingNONE
		{
			get
			{
				if (_ItemsGroups_IncludingNONE == null || ItemsGroups_IncludingNONE_CACHED == false)
				{
					_ItemsGroups_IncludingNONE = new List<TItemGroup>();
				}

				foreach (TItemGroup ig in this.ItemGroups)
				{
					if (_ItemsGroups_IncludingNONE.Find(o => o.ID == ig.ID) == null)
						_ItemsGroups_IncludingNONE.Add(ig);
				}

				List<TItemGroup> removeList = new List<TItemGroup>();
				foreach (TItemGroup ig in _ItemsGroups_IncludingNONE)
				{
					if (ig.ID > 0 && this.ItemGroups.Find(o => o.ID == ig.ID) == null)
						removeList.Add(ig);
				}
				foreach (TItemGroup ig in removeList)
				{
					_ItemsGroups_IncludingNONE.Remove(ig);
				}

				if (_NoneGroup == null || ItemsGroups_IncludingNONE_CACHED == false)
				{
					_NoneGroup = new TItemGroup();
					_NoneGroup.ID = 0;
					_NoneGroup.Description = "<none>";
					_NoneGroup.ParentObject = this;
				}

				// The placeholder's items come from its ParentObject, this credit; the placeholder
				// is shown only when some items are ungrouped.
				if (_NoneGroup.Items.Count > 0)
				{
					if (_ItemsGroups_IncludingNONE.Find(o => o.ID == 0) == null)
						_ItemsGroups_IncludingNONE.Insert(0, _NoneGroup);
				}
				else
				{
					_ItemsGroups_IncludingNONE.RemoveAll(o => o.ID == 0);
				}

				ItemsGroups_IncludingNONE_CACHED = true;

				return _ItemsGroups_IncludingNONE;
			}
		}

		/// <summary>
		/// Exposes the current items through their group interface, in Items order.
		/// </summary>
		public List<IHasItemGroup> ItemsWithGroup
		{
			get
			{
				List<IHasItemGroup> list = new List<IHasItemGroup>();
				foreach (TCreditItem i in Items)
				{
					list.Add(i);
				}
				return list;
			}
		}

		#endregion

		#region IHasDocuments

		/// <summary>
		/// Filters out documents flagged InMemoryDeleted and those archived or deleted in the
		/// database.
		/// </summary>
		public List<TDocument> DocumentsNoData
		{
			get
			{
				return this.DocumentsNoDataIncludingDeleted.FindAll(o => { return (o.InMemoryDeleted == false && o.ArchivedOrDeleted == false); });
			}
		}

		public List<TDocument> DocumentsNoDataIncludingDeleted
		{
			get
			{
				if (Documents_No_Data_CACHED == true)
				{
					return _DocumentsNoDataIncludingDeleted;
				}

				// Loaded once with the false flag, which is what separates this list from
				// DocumentsIncludingDeleted.
				_DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, _databaseTableName, this, false);
				Documents_No_Data_CACHED = true;

				return _DocumentsNoDataIncludingDeleted;
			}
			set
			{
				_DocumentsNoDataIncludingDeleted = value;
			}
		}

		public List<TDocument> Documents
		{
			get
			{
				return this.DocumentsIncludingDeleted.FindAll(o => { return !(o.InMemoryDeleted); });
			}
		}

		public List<TDocument> DocumentsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(this.Documents_CACHED, this._ID, "TCredit.DocumentsIncludingDeleted");
				if (this.Documents_CACHED == true)
				{
					return _DocumentsIncludingDeleted;
				}

				// Loaded once; documents added to it later are saved by UpdateSpecific.
				_DocumentsIncludingDeleted = TDocument.GetList(_ID, this._databaseTableName, this);
				Documents_CACHED = true;

				return _DocumentsIncludingDeleted;
			}
			set
			{
				_DocumentsIncludingDeleted = value;
			}
		}

		public string CloudStorageFolderPath
		{
			get
			{
				// Example: credit "CR42" with ID 17 gives "Credit\Credit CR42 (17)\".
				return string.Format(@"Credit\Credit {0} ({1})\", FullCreditNumber, ID);
			}
		}

		#endregion

		#region IHasAssetTagging

		public DateTime? DespatchDate
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region IHasInvoiceCredit

		public int? TermsForInvoiceCreditList
		{
			get
			{
				return null;
			}
		}

		#endregion

		#region IPrintable

		public TUser CreatedByUser
		{
			get
			{
				if (this.CreatedByUser_CACHED == false)
				{
					// Loaded once from the adding user's ID with any read state allowed.
					this._CreatedByUser = new TUser(this.AddedUserID, eReadOptions.Any_USE_WITH_CARE);
					this.CreatedByUser_CACHED = true;
				}
				return this._CreatedByUser;
			}
		}

		[GarroraReportOptions(true, false, "Created By")]
		public string CreatedByUserName
		{
			get
			{
				if (CreatedByUser == null) { return ""; }

				return CreatedByUser.DisplayName;
			}
		}

		/// <summary>
		/// Filled only by lists loaded with preloadAccountManager set; otherwise null.
		/// </summary>
		public string CompanyAccountManager_PRELOAD
		{
			get
			{
				return _CompanyAccountManager;
			}
		}

		/// <summary>
		/// Empty string when the credit has no company.
		/// </summary>
		public string CustomerAccountCode
		{
			get
			{
				string CustAccCode = "";

				if (Company != null)
				{
					CustAccCode = Company.CustomerAccountCode;
				}

				return CustAccCode;
			}
		}

		#endregion

		#region Searchable Credit

		public bool RemoteCustomerIsolationAllow(int companyID)
		{
			// Allowed only for the company the credit belongs to.
			return companyID == CompanyID;
		}

		public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
		{
			// No site groupings or no credit address means access is refused.
			if (siteGroupings == null || CreditAddress == null) { return false; }

			return siteGroupings.Contains(CreditAddress.Grouping);
		}

		/// <summary>
		/// Table and friendly names from the type's metadata; they hide the base class statics of
		/// the same name.
		/// </summary>
		public static new string DatabaseTableName = TConst.ObjectMetadata[typeof(TCredit)].DatabaseTable;
		public static new string FriendlyName = TConst.ObjectMetadata[typeof(TCredit)].FriendlyName;

		#endregion 

		#region IHasAccountingInvoice

		/// <summary>
		/// Copies the company markup to every item. With OnlyOverrideNonZeroMarkup a company markup
		/// of 0 leaves the items unchanged.
		/// </summary>
		private void UpdateAllMarkups()
		{
			if (Company != null)
			{
				if (Settings.CRM.OnlyOverrideNonZeroMarkup == false || Company.MarkupDiscount != 0)
				{
					foreach (TCreditItem item in Items)
					{
						item.Markup = Company.MarkupDiscount;
					}
				}
			}
		}

		[Garrora.Attributes.PCNProperty(typeof(int), "Company", "CompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
		[Garrora.Attributes.PCNLookUpValue(typeof(TCompany), "DisplayName")]
		public int CompanyID
		{
			get { return this._CompanyID; }
			set
			{
				if (propertyChangeChecks(this, this._CompanyID, value, "CompanyID"))
				{
					// The cached company is dropped before markups are reapplied, so
					// UpdateAllMarkups reads the new company.
					_CompanyID = value;
					this._Company = null;
					this.Company_CACHED = false;

					if (Settings.CRM.OverrideExistingMarkups == true)
					{ this.UpdateAllMarkups(); }

					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}

			}
		}

		[Garrora.Attributes.PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Credit Address", "CreditAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
		[Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
		public int CreditAddressGrouping
		{
			get
			{
				// 0 when there is no credit address.
				return CreditAddress?.Grouping ?? 0;
			}
		}

		public int CreditAddressID
		{
			get { return _CreditAddressID; }
			set
			{
				if (propertyChangeChecks(this, _CreditAddressID, value, "CreditAddressID"))
				{
					// Dropping the cached address makes CreditAddress reload from the new ID.
					_CreditAddressID = value;
					_CreditAddress = null;
					CreditAddress_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[Garrora.Attributes.PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Delivery Address", "DeliveryAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
		[Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
		public int DeliveryAddressGrouping
		{
			get
			{
				return DeliveryAddress?.Grouping ?? 0;
			}
		}

		public int DeliveryAddressID
		{
			get { return _DeliveryAddressID; }
			set
			{
				if (propertyChangeChecks(this, _DeliveryAddressID, value, "DeliveryAddressID"))
				{
					// Choosing an address by ID also clears any free-text delivery address, which
					// would otherwise take priority.
					_DeliveryAddressID = value;
					_DeliveryAddress = null;
					DeliveryAddress_CACHED = false;
					v3DeliveryAddress = "";
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[GarroraReportOptions(true, true, "Carriage", GarroraReportOptions.eSummaryType.Sum)]
		public decimal Carriage
		{
			get { return _Carriage; }
			set
			{
				if (propertyChangeChecks(this, _Carriage, value, "Carriage"))
				{
					// Carriage tax follows every accepted change of carriage.
					_Carriage = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					RecalcCarriageTax();
				}
			}
		}

		public int CarriageTaxCodeID
		{
			get { return _CarriageTaxCodeID; }
			set
			{
				if (propertyChangeChecks(this, _CarriageTaxCodeID, value, "CarriageTaxCodeID"))
				{
					// The tax code is read only when the ID really differs. Its rate and DRC rate
					// (0 when the code is not DRC) then go through their setters, which
					// recalculate the carriage tax.
					bool codeChanged = _CarriageTaxCodeID != value;
					_CarriageTaxCodeID = value;
					if (codeChanged)
					{
						TTaxCode taxCode = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE);
						CarriageTaxRate = taxCode.TaxRate;
						CarriageDRCRate = taxCode.DRC ? taxCode.DRCRate : 0;
					}
					CarriageTaxCode_CACHED = false;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal CarriageTaxRate
		{
			get { return _CarriageTaxRate; }
			set
			{
				if (propertyChangeChecks(this, _CarriageTaxRate, value, "CarriageTaxRate"))
				{
					_CarriageTaxRate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					RecalcCarriageTax();
				}
			}
		}

		public decimal CarriageDRCRate
		{
			get { return _CarriageDRCRate; }
			set
			{
				if (propertyChangeChecks(this, _CarriageDRCRate, value, "CarriageDRCRate"))
				{
					_CarriageDRCRate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
					RecalcCarriageTax();
				}
			}
		}

		public decimal CarriageTaxAmount
		{
			get { return _CarriageTaxAmount; }
			set
			{
				if (propertyChangeChecks(this, _CarriageTaxAmount, value, "CarriageTaxAmount"))
				{
					_CarriageTaxAmount = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal CarriageTaxAmountNotRounded
		{
			get { return _CarriageTaxAmountNotRounded; }
			set
			{
				if (propertyChangeChecks(this, _CarriageTaxAmountNotRounded, value, "CarriageTaxAmountNotRounded"))
				{
					_CarriageTaxAmountNotRounded = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal CarriageDRCAmount
		{
			get { return _CarriageDRCAmount; }
			set
			{
				if (propertyChangeChecks(this, _CarriageDRCAmount, value, "CarriageDRCAmount"))
				{
					_CarriageDRCAmount = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public decimal CarriageDRCAmountNotRounded
		{
			get { return _CarriageDRCAmountNotRounded; }
			set
			{
				if (propertyChangeChecks(this, _CarriageDRCAmountNotRounded, value, "CarriageDRCAmountNotRounded"))
				{
					_CarriageDRCAmountNotRounded = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public string CompanyName
		{
			get
			{
				// Empty string when there is no company.
				if (Company == null) { return ""; }

				return Company.DisplayName;
			}
		}

		[GarroraReportOptions(true, true, "Company")]
		[ActionRecipient("Company (Invoice Contact)")]
		[ObjectTree("Company", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TCompany Company
		{
			get
			{
				// Loaded once with any read state allowed. A missing record leaves null and is not
				// retried until CompanyID changes.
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
					catch (RecordNotFoundException) { }

					Company_CACHED = true;
				}
				return _Company;
			}
			set
			{
				// Skips the change checks and markup updates that the CompanyID setter runs. value
				// must not be null, since its ID is read.
				_Company = value;
				Company_CACHED = true;
				_CompanyID = value.ID;
			}
		}

		[GarroraReportOptions(true, true, "Credit Address")]
		[ObjectTree("Credit Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TAddress CreditAddress
		{
			get
			{
				// Loaded once when the ID is above 0; otherwise null.
				if (CreditAddress_CACHED == false)
				{
					_CreditAddress = null;
					if (CreditAddressID > 0)
					{
						_CreditAddress = new TAddress(CreditAddressID, eReadOptions.Any_USE_WITH_CARE);
					}
					CreditAddress_CACHED = true;
				}
				return _CreditAddress;
			}
			set
			{
				// Skips the change checks; value must not be null, since its ID is read.
				CreditAddress_CACHED = true;
				_CreditAddress = value;
				_CreditAddressID = value.ID;
			}
		}

		[GarroraReportOptions(true, true, "Credit/Invoice Address")]
		public string InvoiceCreditCommonAddress
		{
			get
			{
				if (CreditAddress != null)
				{
					return CreditAddress.DescriptionAndAddressOneLine;
				}
				else { return ""; }
			}
		}

		public bool UseUserDeliveryAddress
		{
			get
			{
				// True only when the delivery address has no ForeignTable. A free-text address
				// returns v3DeliveryAddressObject, whose ForeignTable is the company table, so it
				// reads as false.
				bool returnBool = false;
				if (DeliveryAddress != null)
				{
					if (DeliveryAddress.ForeignTable == null || DeliveryAddress.ForeignTable == "")
					{ returnBool = true; }
				}
				return returnBool;
			}
			set
			{
				if (propertyChangeChecks(this, this.UseUserDeliveryAddress, value, "UseUserDeliveryAddress"))
				{
					// True creates a new "NEW ADDRESS" record owned by this credit and points the
					// delivery ID at it. False only clears the cache and the free text, leaving
					// the ID as it was.
					if (value == true)
					{
						TAddress address = new TAddress();
						address.Add_WithoutSiteRef(true);
						address.AddressText = "NEW ADDRESS";
						address.ParentObject = this;

						_DeliveryAddressID = address.ID;
					}
					DeliveryAddress_CACHED = false;
					v3DeliveryAddress = "";
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public TAddress v3DeliveryAddressObject
		{
			get
			{
				// Turns the free text into an address object. The company table is set as
				// ForeignTable, and the description is copied from the loaded delivery record if
				// there is one.
				if (v3DeliveryAddressObject_CACHED == false)
				{
					_v3DeliveryAddressObject = new TAddress();
					_v3DeliveryAddressObject.ForeignTable = TCompany.DatabaseTableName;

					_v3DeliveryAddressObject.Description = "";
					if (_DeliveryAddress != null)
					{
						_v3DeliveryAddressObject.Description = _DeliveryAddress.Description;
					}

					string[] adLines = v3DeliveryAddress.Replace("\r", "").Split('\n');

					// A postcode found on any line after the first is taken as the postcode. A
					// failed index read leaves it empty.
					int pcIdx = Garrora.Data.AddressValidation.ValidUkPostCodeIndex(adLines);
					string pc = "";
					try
					{
						if (pcIdx > 0)
						{ pc = adLines[pcIdx]; }
					}
					catch { }
					_v3DeliveryAddressObject.Postcode = pc;

					// Lines other than the postcode fill Line1, Line2, Line3, Town and County in
					// order, and a sixth such line becomes the postcode only if none was found.
					// Example: "1 High St\nTown\nPC" with PC recognised gives Line1 "1 High St",
					// Line2 "Town", Postcode "PC".
					int idx = 0;
					foreach (string adLine in adLines)
					{
						if (pc == "" || adLine != pc)
						{
							if (idx == 0) { _v3DeliveryAddressObject.Line1 = adLine; }
							else if (idx == 1) { _v3DeliveryAddressObject.Line2 = adLine; }
							else if (idx == 2) { _v3DeliveryAddressObject.Line3 = adLine; }
							else if (idx == 3) { _v3DeliveryAddressObject.Town = adLine; }
							else if (idx == 4) { _v3DeliveryAddressObject.County = adLine; }
							else if (idx == 5) { if (pc == null || pc == "") { _v3DeliveryAddressObject.Postcode = adLine; } }
							idx++;
						}
					}
					v3DeliveryAddressObject_CACHED = true;
				}
				return _v3DeliveryAddressObject;
			}
		}

		public string JobLocationAddressText
		{
			get
			{
				return "";
			}
		}

		public string JobLocationAddressAndDesc
		{
			get
			{
				return "";
			}
		}

		public string JobLocationAddressDesc
		{
			get
			{
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Delivery Address (including description)")]
		public string DeliveryAddressAndDesc
		{
			get
			{
				if (DeliveryAddress != null)
				{
					return DeliveryAddress.ToString(eAddressFormat.SingleLine, true);
				}
				else { return ""; }
			}
		}

		[GarroraReportOptions(true, false, "Delivery Address Description")]
		public string DeliveryAddressDesc
		{
			get
			{
				if (DeliveryAddress != null)
				{
					return DeliveryAddress.Description;
				}
				else { return ""; }
			}
		}

		[GarroraReportOptions(true, true, "Delivery Address")]
		[ActionRecipient("Delivery Address (Invoice Contact)")]
		[ObjectTree("Delivery Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public TAddress DeliveryAddress
		{
			get
			{
				if (DeliveryAddress_CACHED == false)
				{
					// The delivery record is loaded once and given this credit as parent; an ID of
					// zero or less gives null.
					if (_DeliveryAddressID > 0)
					{
						_DeliveryAddress = new TAddress(_DeliveryAddressID, eReadOptions.Any_USE_WITH_CARE);
						_DeliveryAddress.ParentObject = this;
					}
					else
					{
						_DeliveryAddress = null;
					}
					DeliveryAddress_CACHED = true;
				}

				// Non-empty free text overrides the record even though the record stays cached.
				if (v3DeliveryAddress != null && v3DeliveryAddress != "")
				{ return v3DeliveryAddressObject; }

				return _DeliveryAddress;
			}
			set
			{
				// Skips the change checks; null stores -1 as the ID. Clearing the free text goes
				// through its own setter.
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

				v3DeliveryAddress = "";
			}
		}

		public decimal ExchangeRate
		{
			get
			{
				return _ExchangeRate;
			}
			set
			{
				if (propertyChangeChecks(this, _ExchangeRate, value, "ExchangeRate"))
				{
					_ExchangeRate = value;
					// Every accepted rate change stamps today's date through the ExchangeRateDate
					// setter.
					ExchangeRateDate = DateTime.Today;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public int CurrencyID
		{
			get
			{
				return _CurrencyID;
			}
		}

		public TCurrency Currency
		{
			get
			{
				// Falls back to the default currency, so callers get a currency object even when
				// the ID is unset or unknown.
				return TCurrency.GetCurrencyOrDefault(_CurrencyID);
			}
			set
			{
				// ID, rate and rate date are copied straight from the currency into the fields, so
				// the rate date is the currency's and not today.
				if (propertyChangeChecks(this, _CurrencyID, -1, "Currency"))
				{
					_CurrencyID = value.ID;
					_ExchangeRate = value.ExchangeRate;
					_ExchangeRateDate = value.RateDate;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public string InvoiceNumber
		{
			get
			{
				// Example: no invoices give "", one gives its full number, and three give "<3x
				// invoices>".
				if (Invoices.Count == 0) { return ""; }
				if (Invoices.Count == 1) { return Invoices[0].FullInvoiceNumber; }
				return "<" + Invoices.Count.ToString() + "x invoices>";
			}
		}

		public void ClearInvoicesCachedFlag()
        {
			Invoices_CACHED = false;
        }

		public List<TInvoice> Invoices
		{
			get
			{
				if (Invoices_CACHED == false)
				{
					// Collects the TInvoice objects linked in either direction for any reason.
					List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TInvoice), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);

					_Invoices = new List<TInvoice>();
					foreach (TBase o in linkedObjects)
					{
						if (o is TInvoice)
						{
							_Invoices.Add((TInvoice)o);
						}
					}
					Invoices_CACHED = true;
				}
				return _Invoices;
			}
		}

		/// <summary>
		/// Returns a value halfway between the item and the highest ItemOrder below it, skipping
		/// ignoreItem. Example: orders 1, 2 and 3 with insertion above 3 give 2 + (3 - 2) / 2 =
		/// 2.5.
		/// </summary>
		private decimal GetNextItemOrderAboveItem(TCreditItem item, TCreditItem ignoreItem, List<TCreditItem> items)
		{
			decimal highestItemAboveGiven = 0;
			foreach (TCreditItem currentItem in Items)
			{
				if (currentItem.ItemOrder < item.ItemOrder)
				{
					if (ignoreItem != null)
					{
						if (ignoreItem == currentItem)
						{
							continue;
						}
					}

					if (currentItem.ItemOrder > highestItemAboveGiven) { highestItemAboveGiven = currentItem.ItemOrder; }
				}
			}

			return highestItemAboveGiven + ((item.ItemOrder - highestItemAboveGiven) / 2);
		}

		/// <summary>
		/// Rounds the highest ItemOrder up and adds 1, skipping ignoreItem. Example: a highest
		/// order of 4.5 gives 6, and an empty list gives 1.
		/// </summary>
		private int GetNextItemOrder(TCreditItem ignoreItem)
		{
			decimal highestItem = 0;
			foreach (TCreditItem currentItem in Items)
			{
				if (ignoreItem != null)
				{
					if (currentItem == ignoreItem)
					{
						continue;
					}
				}

				if (currentItem.ItemOrder > highestItem) { highestItem = currentItem.ItemOrder; }
			}
			return Convert.ToInt32(Math.Ceiling(highestItem)) + 1;
		}

		public bool AddItem(IItem item, eItemType itemType)
		{
			return this.AddItem(item as TCreditItem);
		}

		public bool AddItemWithoutDefaults(IItem item, eItemType itemType)
		{
			return this.AddItem(item as TCreditItem);
		}

		public bool AddItem(TCreditItem item)
		{
			return AddItem(item, null, null);
		}

		public bool AddItem(TCreditItem item, TCreditItem insertAboveItem, List<TCreditItem> items)
		{
			return this.AddItem(item, insertAboveItem, items, true);
		}

		/// <summary>
		/// Returns false and leaves the item untouched if the credit cannot be locked. Otherwise it
		/// parents and adds the item, applies the company markup, places it at the end or above
		/// insertAboveItem, and by default renumbers all items.
		/// </summary>
		public bool AddItem(TCreditItem item, TCreditItem insertAboveItem, List<TCreditItem> items, bool normaliseItemOrder)
		{
			bool returnBool = false;

			// Some attrubutes have to be set before we lock as they influence the lockID (ie. the Credit number)
			// HOWEVER for consistency we do all actions after the lock so if it fails we dont add a 'silly object'
			// Add attributes
			if (Lock(false) == true)
			{
				item.ParentObject = this;
				item.Add();
				item.SomethingChanged = true;
				if (Company != null)
				{
					item.Markup = Company.MarkupDiscount;
				}
				// Reading Items_NotDeleted loads the saved items first, so the new item joins the
				// full list used for ordering.
				Items_NotDeleted.Add(item);
				
				// Rejigger the order
				if (insertAboveItem != null)
				{
					item.ItemOrder = GetNextItemOrderAboveItem(insertAboveItem, item, items);
				}
				else
				{
					item.ItemOrder = GetNextItemOrder(item);
				}
				

				returnBool = true;
				
				// Normalise the item order
				if(normaliseItemOrder == true)
                {
					this.NormaliseItemOrder();
                }
			}

			return returnBool;
		}

		private void NormaliseItemOrder()
		{
			// Renumbers items not flagged InMemoryDeleted to 1, 2, 3… in their current order.
			// Example: 1, 2.5 and 3 become 1, 2 and 3, which closes the gap left by inserting
			// above an item.
			List<TCreditItem> iList = Items.FindAll(o => { return !(o.InMemoryDeleted); });
			iList.Sort(delegate (TCreditItem a, TCreditItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });

			decimal newOrder = 1;
			foreach (TCreditItem i in iList)
			{
				i.SetItemOrder(newOrder);
				newOrder++;
			}
		}

		public decimal TotalTaxStored { get { return _TotalTaxStored; } }
		public decimal TotalDRCStored { get { return _TotalDRCStored; } }

		private void RecalcCarriageTax()
		{
			// Unrounded amounts are stored to 6 places directly in the fields. The 2-place amounts
			// then go through their setters. Example: carriage 10.03 at 17.5 gives 1.755250, then
			// 1.76.
			_CarriageTaxAmountNotRounded = Rounding.Round(Carriage * CarriageTaxRate / 100, 6);
			_CarriageDRCAmountNotRounded = Rounding.Round(Carriage * CarriageDRCRate / 100, 6);

			CarriageTaxAmount = Rounding.Round(_CarriageTaxAmountNotRounded, 2);
			CarriageDRCAmount = Rounding.Round(_CarriageDRCAmountNotRounded, 2);
		}

		public decimal TotalTaxCalculated
		{
			get
			{
				
				// Adds carriage tax and each item's tax, rounded or unrounded according to
				// RoundItemTax, then rounds once. Example: two items of 0.333 give 0.66 when
				// rounded per item and 0.67 otherwise.
				List<TCreditItem> InvoiceItemList = Items.FindAll(o => { return !(o.InMemoryDeleted); });

				decimal tottax = new decimal();

				if (RoundItemTax == true)
				{ tottax += CarriageTaxAmount; }
				else
				{ tottax += CarriageTaxAmountNotRounded; }

				foreach (TCreditItem item in InvoiceItemList)
				{
					if (RoundItemTax == true)
					{ tottax += item.TaxAmount; }
					else
					{ tottax += item.TaxAmountNotRounded; }
				}
				return Rounding.Round(tottax, 2);
			}
		}

		public decimal TotalDRCCalculated
		{
			get
			{
				// Same summing rule as TotalTaxCalculated, applied to DRC amounts.
				List<TCreditItem> InvoiceItemList = Items_NotDeleted.FindAll(o => { return !(o.InMemoryDeleted); });
				decimal totDRC = new decimal();

				if (RoundItemTax == true)
				{ totDRC += CarriageDRCAmount; }
				else
				{ totDRC += CarriageDRCAmountNotRounded; }

				foreach (TCreditItem item in InvoiceItemList)
				{
					if (RoundItemTax == true)
					{ totDRC += item.DRCAmount; }
					else
					{ totDRC += item.DRCAmountNotRounded; }
				}
				return Rounding.Round(totDRC, 2);
			}
		}

		[GarroraReportOptions(true, false, "Carriage (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[ObjectTree("Carriage (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Carriage (Native)", "CarriageNativeCurrency")]
		public decimal CarriageNativeCurrency
		{
			get
			{
				// Converts from this credit's currency and rate to the default currency and its
				// rate.
				return Utils.ConvertBetweenExchangeRates(this.Carriage, this.CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
			}
		}

		[ObjectTree("Total Nett (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Nett (Native)", "TotalNettStoredNativeCurrency")]
		public decimal TotalNettStoredNativeCurrency
		{
			get
			{
				return Utils.ConvertBetweenExchangeRates(this.TotalNettStored, this.CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
			}
		}
        /// <summary>
        /// Negative of the native net, as the combined invoice/credit list needs; the tax and gross
        /// versions below do the same.
        /// </summary>
        public decimal TotalNettStoredNativeCurrency_ForInvoiceCreditList
        {
            get
            {
                return -TotalNettStoredNativeCurrency; ;
            }
        }

		[ObjectTree("Total Tax (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Tax (Native)", "TotalTaxStoredNativeCurrency")]
		public decimal TotalTaxStoredNativeCurrency
		{
			get
			{
				return Utils.ConvertBetweenExchangeRates(this.TotalTaxStored, this.CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
			}
		}
		[GarroraReportOptions(true, false, "Domestic Reverse Charge (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
		[ObjectTree("Domestic Reverse Charge (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Domestic Reverse Charge (Native)", "TotalDRCStoredNativeCurrency")]
		public decimal TotalDRCStoredNativeCurrency
		{
			get
			{
				return Utils.ConvertBetweenExchangeRates(this.TotalDRCStored, this.CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
			}
		}

		public decimal TotalTaxStoredNativeCurrency_ForInvoiceCreditList
		{
			get
			{
				return -TotalTaxStoredNativeCurrency;
			}
		}

		[ObjectTree("Total Gross (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
		[Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Gross (Native)", "TotalGrossStoredNativeCurrency")]
		public decimal TotalGrossStoredNativeCurrency
		{
			get
			{
				return Utils.ConvertBetweenExchangeRates(this.TotalGrossStored, this.CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
			}
		}

        public decimal TotalGrossStoredNativeCurrency_ForInvoiceCreditList
        {
            get
            {
                return -TotalGrossStoredNativeCurrency;
            }
        }

        public decimal TotalGrossStored
		{
			get
			{
				// Stored nett plus stored tax; it does not change until the credit is saved and
				// reloaded.
				return this._TotalNettStored + this._TotalTaxStored;
			}
		}

		public decimal TotalNettStored
		{
			get
			{
				return this._TotalNettStored;
			}
		}

		public decimal TotalGrossCalculated
		{
			get
			{
				return TotalNettCalculated + TotalTaxCalculated;
			}
		}

		public decimal TotalNettCalculated
		{
			get
			{
				// Sum of item totals for items not flagged InMemoryDeleted, plus carriage.
				// UpdateSpecific saves this as TotalNett.
				List<TCreditItem> InvoiceItemList = Items.FindAll(o => { return (o.InMemoryDeleted == false); });

				decimal totcost = new decimal();
				foreach (TCreditItem item in InvoiceItemList)
				{
					totcost += item.Total;
				}
				_TotalNettCalculated = totcost + Carriage;
				return _TotalNettCalculated;
			}
		}

		public string TotalGrossStoredFormatted
		{
			get
			{
				return TotalGrossStored.ToString(Currency.DisplayFormat);
			}
		}

		public string TotalNettStoredFormatted
		{
			get
			{
				return TotalNettStored.ToString(Currency.DisplayFormat);
			}
		}

		public string TotalTaxStoredFormatted
		{
			get
			{
                return TotalTaxStored.ToString(Currency.DisplayFormat);
			}
		}

		[GarroraReportOptions(true, false, "Domestic Reverse Charge")]
		public string TotalDRCStoredFormatted
		{
			get
			{
				return TotalDRCStored.ToString(Currency.DisplayFormat);
			}
		}

		#endregion

		#region Item Access

		public List<TCreditItem> Items_NotDeleted
		{
			get
			{
				// Loaded once through TCreditItem.GetList; later additions and deletion flags live
				// in this list until saved.
				Utils.DebugGetter(Items_NotDeleted_CACHED, this._ID, "TCredit.Items_NotDeleted");
				if (Items_NotDeleted_CACHED == true)
				{
					return _Items_NotDeleted;
				}

				_Items_NotDeleted = TCreditItem.GetList(this);
				Items_NotDeleted_CACHED = true;

				return _Items_NotDeleted;
			}
			set
			{
				// The change check runs before the list is replaced; its result is not used to
				// block the change.
				propertyChangeChecks();
				_Items_NotDeleted = value;
			}
		}

		public List<TCreditItem> Items_OrderedByGroup
		{
			get
			{
				List<TCreditItem> g = new List<TCreditItem>(this.Items);
				// Copies the items and sorts them by combined group-and-item order, leaving the
				// underlying list unchanged.
				g.Sort(delegate (TCreditItem a, TCreditItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); });

				return g;
			}
		}

		public List<TCreditItem> Items_OrderedByItemOrder
		{
			get
			{
				List<TCreditItem> g = new List<TCreditItem>(this.Items);
				g.Sort(delegate (TCreditItem a, TCreditItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });

				return g;
			}
		}

		[Garrora.Attributes.PCNProperty(typeof(List<int>), "Products", "ProductIDs", DropDownSpec = "PRODUCT_SELECT_BUTTON", IsTriggerProperty = false)]
		public List<int> ProductIDs
		{
			get
			{
				// Only IDs above 0 are returned, so items without a product are left out.
				return Items.Select(i => i.ProductID).Where(id => id > 0).Cast<int>().ToList();
			}
		}

		[ObjectTree("Items", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		public List<TCreditItem> Items
		{
			get
			{
				// New filtered list on each read, so adding to it does not add items to the
				// credit; use AddItem instead.
				return Items_NotDeleted.FindAll(o => { return (o.InMemoryDeleted == false); });
			}
		}

		#endregion

		#region IHasMaterialItems
		public List<IMaterialItem> Materials_As_IMaterialItem
		{ get { return this.Items.Cast<IMaterialItem>().ToList(); } }
		#endregion

		#region Constructors

		public TCredit() : this(-1, eReadOptions.none) { }
		/// <summary>
		/// An ID above 0 reads the row at once; the default constructor passes -1 for a new, unread
		/// credit.
		/// </summary>
		public TCredit(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_databaseTableName = DatabaseTableName;
			if (ItemID > 0)
			{
				this.ReadDatabase();
			}
		}

		#endregion

		#region From Object Collection - IHasItemNumber

		public int ItemNumber
		{
			get { return CreditNumber; }
		}

		#endregion
		
		public override string ToString()
		{
			return "Credit " + CreditNumber.ToString();
		}

		#region Calculated Properties 

		[GarroraReportOptions(true, false, "Job Number(s)")]
		public string JobNumbers
		{
			get
			{
				return "";
			}
		}

		#endregion

		public int GetNextCreditNumber()
		{
			int intMaxInvNumber = 0;

			try
			{
				// Takes the highest number among credits that are not deleted or archived; a null
				// result or any error counts as 0. Example: a maximum of 41 with a starting number
				// of 100 gives 100, and a maximum of 150 gives 151.
				int? oMax = Sql.ExecuteGetFirstValue(Sql.Format("select max(CreditNumber) from Credit WHERE 1=1 {!deleted} {!archived} "));
				if (oMax != null) { intMaxInvNumber = (int)oMax; }
				else { intMaxInvNumber = 0; }
			}
			catch
			{ intMaxInvNumber = 0; }

			if (Settings.Credits.Numbering.StartingNumber > intMaxInvNumber + 1)
			{
				return Settings.Credits.Numbering.StartingNumber;
			}
			else
			{
				intMaxInvNumber = intMaxInvNumber + 1;
				return intMaxInvNumber;
			}
		}

        #region Search

        public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
			return GetSearchListSQL(SQL, TSearch.ePreloadMode.NONE);
		}

		/// <summary>
		/// Wraps GetListSQL and returns the credits as TSuperBase; preloadMode is not passed on.
		/// </summary>
		public static List<TSuperBase> GetSearchListSQL(string SQL, TSearch.ePreloadMode preloadMode)
		{
			List<TSuperBase> returnlist = new List<TSuperBase>();
			List<TCredit> creditlist = GetListSQL(SQL);
			foreach (TCredit c in creditlist)
			{
				returnlist.Add(c);
			}
			return returnlist;
		}

		public string SearchTitle
		{
			get
			{
				// Example: prefix "CR" and number 42 give "Credit: CR42".
				return string.Format("Credit: {0}{1}", Prefix, CreditNumber);
			}
		}

		public DateTime? SearchDateCreated
		{
			get
			{
				return DateTime.Now;
			}
		}

		public string SearchRef
		{
			get { return CreditNumber.ToString(); }
		}

		#endregion
		
		#region Get midnight / weekly / monthly / annual list (used for audit log)

		public static List<TCredit> GetList(DateTime startDate, DateTime endDate)
		{
			string startd = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
			string endd = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

			// Dates are formatted for the current database and both ends are inclusive. The query
			// joins company and contact so that each credit's account manager name is preloaded.
			return GetListSQL(Sql.Format("select {0}.*, Contact.Firstname as [ACC_MAN_FIRST], Contact.Surname as [ACC_MAN_SUR] from (({0} left join Company on Credit.CompanyID = Company.ID) left join Contact on company.AccountManagerID = Contact.ID) where [CreditDate]>=" + startd + " AND [CreditDate]<=" + endd + " {!dad}", true, DatabaseTableName, DatabaseTableName), true);
		}
		public static List<TCredit> GetListForAccountManager(int accountManagerID, DateTime startDate, DateTime endDate)
		{
			string startd = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
			string endd = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

			// Only credits whose company has the given account manager are returned, within the
			// inclusive date range.
			return GetListSQL(Sql.Format("select {0}.* from {0} INNER JOIN [Company] ON ([Company].[ID] = {0}.[CompanyID] AND [Company].[AccountManagerID]={1}) where [CreditDate]>=" + startd + " AND [CreditDate]<=" + endd + " {!dad}", true, DatabaseTableName, DatabaseTableName, accountManagerID));
		}

		#endregion

		#region GetList specific to this class

		public static List<TCredit> GetArchivedAndDeleted()
		{
			// Returns only archived or deleted credits.
			return GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName), false);
		}

		public static List<TCredit> GetList()
		{
			return GetList(false);
		}

		public static List<TCredit> GetList(bool preloadAccountManager)
		{
			if(preloadAccountManager == true)
			{
				// The joined form adds the manager name columns that PreloadAccountManager reads;
				// the plain form does not select them.
				return GetListSQL(Sql.Format("select {0}.*, Contact.Firstname as [ACC_MAN_FIRST], Contact.Surname as [ACC_MAN_SUR] from (({0} left join Company on Credit.CompanyID = Company.ID) left join Contact on company.AccountManagerID = Contact.ID) where 1=1 {!dad} ", true, DatabaseTableName, DatabaseTableName), true);
			}
			else
			{
				return GetListSQL(Sql.Format("select * from {0} where 1=1 {!dad} ", DatabaseTableName));
			}
		}
		
		private static List<TCredit> GetListSQL(string SQL)
		{
			return GetListSQL(SQL, false);
		}

		private void PreloadAccountManager(DbDataReader dr)
		{
			// Needs the ACC_MAN_FIRST and ACC_MAN_SUR columns from the joined queries and joins
			// them with a space.
			this._CompanyAccountManager = dr["ACC_MAN_FIRST"].ToString() + " " + dr["ACC_MAN_SUR"].ToString(); 
		}


		/// <summary>
		/// Reads every row into a new TCredit, preloading the manager name when asked. The reader
		/// is closed in finally even if loading fails.
		/// </summary>
		private static List<TCredit> GetListSQL(string SQL, bool preloadAccountManager)
		{
			TCredit tc = new TCredit();
			List<TCredit> resultList = new List<TCredit>();
			int Counter;

			TSuperBase.DbContainer dbConnection = new TSuperBase.DbContainer();

			int stopAt = -1;

			try
			{
				dbConnection = GetListStart(SQL);
				Counter = 0;

				while (dbConnection.dataReader.Read())
				{
					Counter++;
					tc = new TCredit();
					tc.LoadData(dbConnection.dataReader);
					resultList.Add(tc);
					
					if(preloadAccountManager == true) { tc.PreloadAccountManager(dbConnection.dataReader); }
					
					if (stopAt >= 0 && Counter >= stopAt)
					{
						break;
					}
				}
			}
			finally { GetListEnd(dbConnection); }

			return resultList;
		}

        public static List<TCredit> GetList(int? companyID, eReadOptions readOptions)
        {
            string SQL = "";

            // With a company, the active-only filter is added only for Active. Without one, the
            // same rule applies to all credits.
            if (companyID != null)
            {
                SQL = "select Credit.* from Credit ";
                SQL += "where Credit.CompanyID = {0} ";
                if (readOptions == eReadOptions.Active) { SQL += " {!dad} "; }
                SQL = Sql.Format(SQL, companyID);
            }
            else
            {
                SQL = "select * FROM Credit WHERE 1=1 ";
                if (readOptions == eReadOptions.Active) { SQL += "{!dad} "; }
                SQL = Sql.Format(SQL, "[Credit]");
            }

            return GetListSQL(SQL);
        }

        #endregion

        #region Base TObject Implementations

        /// <summary>
        /// Defaults for a new credit: today's date, rounding, accounts text, category, prefix and
        /// grouping from settings. Currency and carriage tax code come from the company if there is
        /// one, and the carriage nominal comes from the provider in use.
        /// </summary>
        private void SetDefaultValues()
		{
			CreditDate = DateTime.Today;
			RoundItemTax = Settings.Tax.RoundVATPerItem;
			AccountsDescription = Settings.Accounts.SageL50.CreditText;
			InvoiceCategoryClassificationID = Settings.Credits.Defaults.DefaultCategoryID;
			Prefix = Settings.Credits.Defaults.DefaultPrefix;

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
			// Sage 200 defaults apply only with integration enabled. Xero is picked by provider
			// alone, and every other case uses the Sage 50 carriage nominal.
			if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
			{
				CarriageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
				Sage200CarriageCostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
				Sage200CarriageDept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
			}
			else if (Settings.Accounts.Provider == AccountsProvider.Xero)
			{
				CarriageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
            }
			else
			{
				CarriageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
			}

			GroupedView = Garrora.Settings.Grouping.Defaults.GroupingCredits;
		}

		public override void Add()
		{
			// Privileges are checked before the base class adds the record, so a refused add
			// leaves nothing half-created.
			if (HasPrivs(TConst.ePriv.CanCreateCredits) == false)
				throw new Core.Exceptions.NoRights("Cannot create Credit, you do not have the correct privileges");

			base.Add();
			SetDefaultValues();
		}

		// Depreciated - Create Draft now just removed from GUI and does nothing
		// but required for Swagger Component at the moment.
		public override void Add(bool CreateDraft)
		{
			if (HasPrivs(TConst.ePriv.CanCreateCredits) == false)
				throw new Core.Exceptions.NoRights("Cannot create Credit, you do not have the correct privileges");

			base.Add(CreateDraft);
			SetDefaultValues();
		}


		/// <summary>
		/// Drafts can be edited without CanEditCredits. A refusal is passed to HandlePrivilgeError
		/// and the change is blocked by returning false.
		/// </summary>
		public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
		{
			try
			{
				if(IsDraft == false && HasPrivs(TConst.ePriv.CanEditCredits) == false)
                    {
					throw new Core.Exceptions.NoRights("Cannot edit Credit, you do not have the correct privileges");
				}

				return true;
			}
			catch (Core.Exceptions.NoRights ex)
			{
				HandlePrivilgeError(ex);
				return false;
			}
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		public override void Delete()
		{
			if (HasPrivs(TConst.ePriv.CanDeleteCredits) == false)
				throw new Core.Exceptions.NoRights("Cannot delete Credit, you do not have the correct privileges");

			base.Delete();
		}

		protected override eDeleteMethod DeleteMethod()
		{
			// Tells the base class to use the Archive delete method for credits.
			return eDeleteMethod.Archive;
		}


		/// <summary>
		/// Saves a changed user-entered delivery address first, then this credit's columns when it
		/// changed or is a draft, then items, groups and documents. This order gives children the
		/// credit's ID and lets the credit point at the address.
		/// </summary>
		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			int versionNumber = VersionNumber;
			ArrayList colList = new ArrayList();

			int cID = 0;

			// Only a user-entered address is saved or deleted here; company addresses are left
			// alone.
			if (_DeliveryAddress != null && UseUserDeliveryAddress)
			{
				if (_DeliveryAddress.SomethingChanged || _DeliveryAddress.InMemoryDeleted)
				{
					if (_DeliveryAddress.SomethingChanged && _DeliveryAddress.InMemoryDeleted == false)
					{
						if (_DeliveryAddress.ID <= 0) { _DeliveryAddress.Add_WithoutSiteRef(false); }
						_DeliveryAddress.Update();
					}
					if (_DeliveryAddress.ID > 0 && _DeliveryAddress.InMemoryDeleted)
					{ _DeliveryAddress.Delete(); }
				}
			}

			if (SomethingChanged || isDraft)
			{
				// A credit number is allocated only for the first save.
				if (CreditNumber == 0)
				{
					CreditNumber = GetNextCreditNumber();
				}

				// Repeats until DoUpdate gives a non-zero ID. For a draft, a duplicate credit
				// number makes it take the next number and try again; otherwise the key violation
				// is rethrown.
				do
				{
					colList.Clear();
					colList.Add(new columnInfo("CompanyID", _CompanyID));
					colList.Add(new columnInfo("CreditAddressID", _CreditAddressID));
					// With free text present the DeliveryAddressID column is left out of the
					// update.
					if (String.IsNullOrEmpty(v3DeliveryAddress))
					{
						if (DeliveryAddress == null)
						{
							colList.Add(new columnInfo("DeliveryAddressID", 0));
						}
						else
						{
							colList.Add(new columnInfo("DeliveryAddressID", DeliveryAddress.ID));
						}
					}

					colList.Add(new columnInfo("CreditNumber", CreditNumber));
					colList.Add(new columnInfo("Prefix", Prefix));
					colList.Add(new columnInfo("CreditDate", _CreditDate));
					colList.Add(new columnInfo("InvoiceReference", InvoiceReference));
					colList.Add(new columnInfo("OrderReference", OrderReference));
					colList.Add(new columnInfo("CurrencyID", _CurrencyID));
					colList.Add(new columnInfo("ExchangeRate", _ExchangeRate));
					colList.Add(new columnInfo("ExchangeRateDate", _ExchangeRateDate));
					colList.Add(new columnInfo("Carriage", _Carriage));
					// Totals are saved from the calculated values, so the stored totals follow the
					// items at every save.
					colList.Add(new columnInfo("TotalNett", TotalNettCalculated));
                    colList.Add(new columnInfo("TotalTax", TotalTaxCalculated));
					colList.Add(new columnInfo("RoundItemTax", RoundItemTax));
					colList.Add(new columnInfo("CarriageTaxCodeID", CarriageTaxCodeID));
					colList.Add(new columnInfo("CarriageTaxRate", CarriageTaxRate));
					colList.Add(new columnInfo("CarriageTaxAmount", CarriageTaxAmount));
					colList.Add(new columnInfo("CarriageTaxAmountNotRounded", CarriageTaxAmountNotRounded));
					colList.Add(new columnInfo("InvoiceCategoryClassificationID", InvoiceCategoryClassificationID));
					colList.Add(new columnInfo("PostedAccounts", PostedAccounts));
					colList.Add(new columnInfo("PostedAccountsDate", PostedAccountsDate));
					colList.Add(new columnInfo("AccountsDescription", AccountsDescription));
					colList.Add(new columnInfo("CarriageNominalCode2", CarriageNominalCode));
					colList.Add(new columnInfo("Commissioned", Commissioned));
					colList.Add(new columnInfo("v3DeliveryAddress", v3DeliveryAddress));
					colList.Add(new columnInfo("Sage200CarriageCostCentre", _Sage200CarriageCostCentre));
					colList.Add(new columnInfo("Sage200CarriageDept", _Sage200CarriageDept));
					colList.Add(new columnInfo("GroupedView", GroupedView));
					colList.Add(new columnInfo("Paid", Paid));
					colList.Add(new columnInfo("PaidDate", PaidDate));
					colList.Add(new columnInfo("CarriageDRCRate", CarriageDRCRate));
					colList.Add(new columnInfo("CarriageDRCAmount", CarriageDRCAmount));
					colList.Add(new columnInfo("CarriageDRCAmountNotRounded", CarriageDRCAmountNotRounded));
					colList.Add(new columnInfo("TotalDRC", TotalDRCCalculated));
					

					try
					{
						cID = DoUpdate(colList, ref versionNumber, isDraft);
						VersionNumber = versionNumber;
						ID = cID;
					}
					catch (Core.Exceptions.GarroraKeyViolation ex)
					{
						if (!isDraft) { throw ex; }

						string oldNum = CreditNumber.ToString();
						CreditNumber = GetNextCreditNumber();

						TDebug.Write("Non-unique CreditNumber Exception");
						TDebug.Write("   CreditNumber was: [" + oldNum + "], trying [" + CreditNumber.ToString() + "].");
					}
				} while (cID == 0);
			}

			// Items are renumbered before saving so stored orders run 1, 2, 3…
			NormaliseItemOrder();
			if (_Items_NotDeleted != null)
			{
				foreach (TCreditItem i in _Items_NotDeleted)
				{
					if (i.SomethingChangedDeep && i.InMemoryDeleted == false)
					{
						if (i.ID <= 0)
						{ i.Add(false); }
						// Each changed item is linked to this credit's ID, which is known now that
						// the credit has been saved.
						i.CreditID = ID;
						i.Update();
					}

					if (i.ID > 0 && i.InMemoryDeleted)
					{ i.Delete(); }
				}
			}

			if (_ItemGroups_IncludingDeleted != null)
			{
				// Groups are renumbered and pointed at this table and ID, which fixes groups added
				// before the credit had an ID.
				NormaliseGroupOrder();
				foreach (TItemGroup ig in _ItemGroups_IncludingDeleted)
				{
					if (ig.InMemoryDeleted == false && ig.ForeignTable != DatabaseTableName) { ig.ForeignTable = DatabaseTableName; }
					if (ig.InMemoryDeleted == false && ig.ForeignID != ID) { ig.ForeignID = ID; }

					if (ig.SomethingChangedDeep && ig.InMemoryDeleted == false)
					{
						if (ig.ID <= 0)
						{ ig.Add(false); }
						ig.Update();
					}

					if (ig.ID > 0 && ig.InMemoryDeleted)
					{ ig.Delete(); }
				}
			}

			if (_DocumentsIncludingDeleted != null)
			{
				// Changed documents are added if new, linked to this credit and saved; documents
				// flagged InMemoryDeleted that were already saved are deleted.
				foreach (TDocument d in _DocumentsIncludingDeleted)
				{
					if (d.SomethingChangedDeep && d.InMemoryDeleted == false)
					{
						if (d.ID <= 0) { d.Add(false); }
						d.ForeignObject = this;
						d.Update();
					}

					if (d.ID > 0 && d.InMemoryDeleted)
					{ d.Delete(); }
				}
			}

			if (_DocumentsNoDataIncludingDeleted != null)
			{
				// The no-data document list is saved the same way, on its own.
				foreach (TDocument dnd in _DocumentsNoDataIncludingDeleted)
				{
					if (dnd.SomethingChangedDeep && dnd.InMemoryDeleted == false)
					{
						if (dnd.ID <= 0) { dnd.Add(false); }
						dnd.ForeignObject = this;
						dnd.Update();
					}

					if (dnd.ID > 0 && dnd.InMemoryDeleted)
					{ dnd.Delete(); }
				}
			}
		}

		#endregion

		#region Base Common Implementations

		protected override void LoadDataSpecific(DbDataReader dr)
		{
			// Columns are read by name. A missing column raises IndexOutOfRangeException, which
			// ends the loading and is reported through MissingColumnError.
			try
			{
				_CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
				_CreditAddressID = AssignValue(_CreditAddressID, dr["CreditAddressID"]);
				_DeliveryAddressID = AssignValue(_DeliveryAddressID, dr["DeliveryAddressID"]);
				_CreditNumber = AssignValue(_CreditNumber, dr["CreditNumber"]);
				_Prefix = AssignValue(_Prefix, dr["Prefix"]);
				_CreditDate = AssignValue(_CreditDate, dr["CreditDate"]);
				_InvoiceReference = AssignValue(_InvoiceReference, dr["InvoiceReference"]);
				_OrderReference = AssignValue(_OrderReference, dr["OrderReference"]);
				_CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
				_ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);
				_ExchangeRateDate = AssignValue(_ExchangeRateDate, dr["ExchangeRateDate"]);
				_Carriage = AssignValue(_Carriage, dr["Carriage"]);
				_TotalNettStored = AssignValue(_TotalNettStored, dr["TotalNett"]);
				_TotalTaxStored = AssignValue(_TotalTaxStored, dr["TotalTax"]);
				_RoundItemTax = AssignValue(_RoundItemTax, dr["RoundItemTax"]);
				_CarriageTaxCodeID = AssignValue(_CarriageTaxCodeID, dr["CarriageTaxCodeID"]);
				_CarriageTaxRate = AssignValue(_CarriageTaxRate, dr["CarriageTaxRate"]);
				_CarriageTaxAmount = AssignValue(_CarriageTaxAmount, dr["CarriageTaxAmount"]);
                _CarriageTaxAmountNotRounded = AssignValue(_CarriageTaxAmountNotRounded, dr["CarriageTaxAmountNotRounded"]);
                _InvoiceCategoryClassificationID = AssignValue(_InvoiceCategoryClassificationID, dr["InvoiceCategoryClassificationID"]);
				_PostedAccounts = AssignValue(_PostedAccounts, dr["PostedAccounts"]);
				_PostedAccountsDate = AssignValue(_PostedAccountsDate, dr["PostedAccountsDate"]);
				_AccountsDescription = AssignValue(_AccountsDescription, dr["AccountsDescription"]);
				_CarriageNominalCode = AssignValue(_CarriageNominalCode, dr["CarriageNominalCode2"]);
				_Commissioned = AssignValue(_Commissioned, dr["Commissioned"]);
				_v3DeliveryAddress = AssignValue(_v3DeliveryAddress, dr["v3DeliveryAddress"]);
				_Sage200CarriageCostCentre = AssignValue(_Sage200CarriageCostCentre, dr["Sage200CarriageCostCentre"]);
				_Sage200CarriageDept = AssignValue(_Sage200CarriageDept, dr["Sage200CarriageDept"]);
				_GroupedView = AssignValue(_GroupedView, dr["GroupedView"]);
				_Paid = AssignValue(_Paid, dr["Paid"]);
				_PaidDate = AssignValue(_PaidDate, dr["PaidDate"]);
				_CarriageDRCRate = AssignValue(_CarriageDRCRate, dr["CarriageDRCRate"]);
				_CarriageDRCAmount = AssignValue(_CarriageDRCAmount, dr["CarriageDRCAmount"]);
				_CarriageDRCAmountNotRounded = AssignValue(_CarriageDRCAmountNotRounded, dr["CarriageDRCAmountNotRounded"]);
				_TotalDRCStored = AssignValue(_TotalDRCStored, dr["TotalDRC"]);
			}
			catch (IndexOutOfRangeException e1)
			{ MissingColumnError(DatabaseTableName, e1.Message); }
		}

		#endregion
	}
}
