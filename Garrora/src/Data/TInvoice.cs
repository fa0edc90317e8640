/*
 * Checks a sales invoice before it is posted to an accounting package. There is one private check
 * each for Sage 200, Sage 50, QuickBooks and Xero, and a shared public Sage 50 project check. Each
 * check takes an AccountingCheckInfo, the provider and the provider-side invoice, and writes
 * problems to info.ErrorCode and info.AdditionalInfo; most later steps run only while info.OK
 * still holds. When the customer account is missing and the package's auto-create setting is on, a
 * check can create the account from Company and may write the new account code back to Company
 * with Update. Most related-record caches below are paired with a public boolean flag marked
 * GarroraCacheFlag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using Garrora.Utilities;
using System.Windows.Forms;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public partial class TInvoice : Garrora.Data.TBase, Garrora.Accounting.Interfaces.IAccountingInvoiceObject, Garrora.Accounting.Interfaces.IAccountingObject, Garrora.Accounting.Interfaces.INumberedAccountingObject, Garrora.Interfaces.IHasItemsWithStockAllocation, IIsLinkable, Garrora.Interfaces.IHasItems, Garrora.Interfaces.IHasMaterialItems, Garrora.Interfaces.IHasCurrency, IHasNotes, Garrora.Interfaces.IHasCredits, Garrora.Interfaces.IHasCompany, Garrora.Interfaces.IHasJobSheets, Garrora.Interfaces.IPrintable, Garrora.Interfaces.IHasContact, Garrora.Interfaces.IHasUserDeliveryAddress, Garrora.Interfaces.IHasProjects, Garrora.Interfaces.IObjectLinkDescription, IHasClassifications, Garrora.Interfaces.IHasSalesOrders, Garrora.Interfaces.IHasQuotes, INetworkNotifyOnDelete, Garrora.Interfaces.IHasPurchaseOrders, Garrora.Interfaces.IIsGenericSearchable, Garrora.Interfaces.ISalesInvoiceOrCredit, Garrora.Interfaces.IHasGroupedItems, Garrora.Interfaces.IHasUserInvoiceAddress, Garrora.Interfaces.IHasContracts, Garrora.Interfaces.IHasCalls, Garrora.Interfaces.IRemoteCustomerIsolation, Garrora.Interfaces.IRemoteSiteIsolation, IHasDocuments, Garrora.Interfaces.IHasItemNumber, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2, Garrora.Interfaces.IHasTemplates, Garrora.Interfaces.ISupportsOldPCN
	{
		/// <summary>The names of this table's columns, for SQL built from them.</summary>
		public static class TableColumns
		{
			public const string InvoiceNumber = "InvoiceNumber";
		}

		/// <summary>
		/// These are the backing fields for the invoice's stored columns. ID fields such as
		/// _CompanyID and _CurrencyID sit apart from the cached record objects declared further
		/// down.
		/// </summary>
		private int _CompanyID;
		private int _InvoiceAddressID;
		private int _DeliveryAddressID;
		private bool _IsTemplate;
		private string _TemplateDescription;
		private string _TemplateGUID;
		private int _JobID;
		private int _InvoiceNumber;
		private System.DateTime _InvoiceDate;
		private System.DateTime _DueByDate;
		private bool _Paid;
		private System.Nullable<System.DateTime> _PaidDate;
		private string _InvoiceReference;
		private string _OrderReference;
		private int _CurrencyID;
		private System.DateTime _ExchangeRateDate;
		private decimal _ExchangeRate;
		private decimal _Carriage;
		private bool _RoundItemTax;
		private int _CarriageTaxCodeID;
		private decimal _CarriageTaxRate;
		private decimal _CarriageTaxAmount;
		/// <summary>
		/// The NotRounded fields sit beside the rounded carriage tax and DRC amounts, so each of
		/// those carriage figures is held in both forms.
		/// </summary>
		private decimal _CarriageTaxAmountNotRounded;
		private decimal _CarriageDRCRate;
		private decimal _CarriageDRCAmount;
		private decimal _CarriageDRCAmountNotRounded;
		private string _Prefix;
		private int _Terms;
		private bool _NettMonthly;
		private System.Nullable<System.DateTime> _DespatchDate;
		private int _InvoiceCategoryClassificationID;
		private bool _Commissioned;
		private string _CarriageNominalCode;
		private bool _PostedAccounts;
		private System.Nullable<System.DateTime> _PostedAccountsDate;
		private string _AccountsDescription;
		private int _CreatedFromRecurringItemID;
		private System.DateTime _RecurringOccurrenceDate;
		private bool _AutoAllocateStock;
		private string _Sage200CarriageCostCentre;
		private string _Sage200CarriageDept;
		private bool _AutoDespatch;
		private string _v3InvoiceAddress;
		private string _v3DeliveryAddress;
		private bool _GroupedView;

		/// <summary>
		/// Both document lists have their own cache flag, so one can be loaded or cleared without
		/// touching the other.
		/// </summary>
		private List<TDocument> _DocumentsNoDataIncludingDeleted;
		
		/// <summary>
		/// Each _CACHED flag is public, starts false and sits next to the backing field it
		/// describes.
		/// </summary>
		[GarroraCacheFlag]
		public bool Documents_No_Data_CACHED = false;
		private List<TDocument> _DocumentsIncludingDeleted;
		
		[GarroraCacheFlag]
		public bool Documents_CACHED = false;

		/// <summary>
		/// This group list is public, unlike the other related-record caches here.
		/// </summary>
		public List<TItemGroup> _ItemGroups_IncludingDeleted;
		
		[GarroraCacheFlag]
		public bool ItemGroups_IncludingDeleted_CACHED = false;

		[GarroraCacheFlag]
		public bool ItemsGroups_IncludingNONE_CACHED = false;

		/// <summary>
		/// _NoneGroup starts null and has no cache flag of its own.
		/// </summary>
		private TItemGroup _NoneGroup = null;

		private List<TItemGroup> _ItemsGroups_IncludingNONE;

		private TClassificationContainer _ClassificationContainer;
		
		[GarroraCacheFlag]
		public bool ClassificationContainer_CACHED = false;
		private TClassification _InvoiceCategoryClassification;
		
		[GarroraCacheFlag]
		public bool InvoiceCategoryClassification_CACHED = false;
		private TUser _CreatedByUser;
		
		[GarroraCacheFlag]
		public bool CreatedByUser_CACHED = false;
		/// <summary>
		/// One calculated nett total is kept apart from the stored nett, tax and DRC totals. The
		/// Xero check compares a recomputed tax sum against TotalTaxStored.
		/// </summary>
		private decimal _TotalNettCalculated;
		private decimal _TotalNettStored;
		private decimal _TotalTaxStored;
		private decimal _TotalDRCStored;
		private TTaxCode _CarriageTaxCode;
		
		[GarroraCacheFlag]
		public bool CarriageTaxCode_CACHED = false;
		private List<TPurchaseOrder> _PurchaseOrders;
		
		[GarroraCacheFlag]
		public bool PurchaseOrders_CACHED = false;
		private List<TJob> _Jobs;
		
		[GarroraCacheFlag]
		public bool Jobs_CACHED = false;
		private List<TSalesOrder> _SalesOrders;
		
		[GarroraCacheFlag]
		public bool SalesOrders_CACHED = false;
		private List<TQuote> _Quotes;
		
		[GarroraCacheFlag]
		public bool Quotes_CACHED = false;
		private List<TProject> _Projects;
		
		[GarroraCacheFlag]
		public bool Projects_CACHED = false;
		private List<TCredit> _Credits;
		
		[GarroraCacheFlag]
		public bool Credits_CACHED = false;
		private TCompany _Company;
		
		[GarroraCacheFlag]
		public bool Company_CACHED = false;
		private TAddress _v3InvoiceAddressObject;
		
		[GarroraCacheFlag]
		public bool v3InvoiceAddressObject_CACHED = false;
		private TAddress _InvoiceAddress;
		
		[GarroraCacheFlag]
		public bool InvoiceAddress_CACHED = false;
		private TAddress _v3DeliveryAddressObject;
		
		[GarroraCacheFlag]
		public bool v3DeliveryAddressObject_CACHED = false;
		private TAddress _DeliveryAddress;
		
		[GarroraCacheFlag]
		public bool DeliveryAddress_CACHED = false;
		private List<TInvoiceItem> _Items_IncludingDeleted;
		
		[GarroraCacheFlag]
		public bool Items_IncludingDeleted_CACHED = false;
		
		[GarroraCacheFlag]
		public bool TaxLabel_CACHED = false;
		
		private string _CompanyAccountManager;
		
		private System.Collections.Generic.List<Garrora.Stock.StockDifferenceProcessor.DifferenceContainer> _productAllocations;

		[GarroraCacheFlag]
		public bool Contract_CACHED = false;
		private List<TContract> _Contracts;
		
		[GarroraCacheFlag]
		public bool Calls_CACHED = false;
		private List<TCall> _Calls;

		private void CheckForAccountsSage200(AccountingCheckInfo info, Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice)
		{
            // Tax codes are fetched once and matched by Code against the plain string form of each
            // tax code, with no prefix, unlike the Sage 50 check.
            var taxCodes = ap.GetTaxCodes();
            
            bool autogen = false;

            if (Settings.Accounts.Sage200.Version == 16)
            {
                var sage200app = new Sage200Core16.Sage200_16_App();
                autogen = sage200app.IsAutoGenerateAccountNumbersSet_SALES;
            }
            else if (Settings.Accounts.Sage200.Version == 17)
            {
                var sage200app = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App();
                autogen = sage200app.IsAutoGenerateAccountNumbersSet_SALES;
            }
            else if (Settings.Accounts.Sage200.Version == 18)
            {
                var sage200app = new Sage200Core18.Sage200_18_App();
                autogen = sage200app.IsAutoGenerateAccountNumbersSet_SALES;
            }
            else if (Settings.Accounts.Sage200.Version == 19)
            {
                var sage200app = new Sage200Core19.Sage200_19_App();
                autogen = sage200app.IsAutoGenerateAccountNumbersSet_SALES;
            }
            else if (Settings.Accounts.Sage200.Version == 20)
            {
                var sage200app = new Sage200Core20.Sage200_20_App();
                autogen = sage200app.IsAutoGenerateAccountNumbersSet_SALES;
            }


            // With autogen off, the reference must be present and at most 8 characters. With
            // autogen on, a blank reference is allowed, because the create step below can adopt
            // the new code. The else binds to the inner if, so the length test runs only for a
            // non-blank reference.
            if (!autogen)
				if ((info.OK) && ((accountsInvoice.AccountRef == null) || (accountsInvoice.AccountRef == "")))
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.blankAccountRef;
				}
				else if ((info.OK) && (accountsInvoice.AccountRef.Length > 8))
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.sage200accountCodeLength;
					info.AdditionalInfo = accountsInvoice.AccountRef;
				}

			// A missing customer is recorded as accountDoesntExist. If AutoCreateNewAccounts is on
			// and there is a Company, a Sage 200 sales record is built from it and saved.
			if ((info.OK) && (!ap.CustomerExists(accountsInvoice.AccountRef)))
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
				info.AdditionalInfo = accountsInvoice.AccountRef;
				if ((Company != null) && (Settings.Accounts.Sage200.AutoCreateNewAccounts))
				{
					var acm = Company.AsAccountingSalesRecord(ap);
					string accountToSave = "";
					// SaveAsNew hands back the account code it saved through accountToSave.
					if (((Accounting.Providers.Sage200.Sage200SalesRecord)acm).SaveAsNew(out accountToSave))
					{
                        // Only a blank reference under autogen adopts the new code. It goes to
                        // Company first, and the invoice's AccountRef changes only after
                        // Company.Update succeeds.
                        if (String.IsNullOrEmpty(accountsInvoice.AccountRef) && autogen)
                        {
                            try
                            {
                                Company.CustomerAccountCode = accountToSave;
                                Company.Update();
                                accountsInvoice.AccountRef = accountToSave;
                            }
                            catch(Core.Exceptions.GarroraLockException) 
                            {
                                // On a lock conflict the company is reloaded and the write is
                                // tried once more. A second lock failure ends the whole check with
                                // companyLocked.
                                Company.Reload();
                                try
                                {
                                    Company.CustomerAccountCode = accountToSave;
                                    Company.Update();
                                    accountsInvoice.AccountRef = accountToSave;
                                }
                                catch(Core.Exceptions.GarroraLockException ex2)
                                {
                                    info.ErrorCode = AccountingCheckInfo.eErrorCode.companyLocked;
                                    // The lock holder's name falls back to "Unknown" when the user
                                    // in the exception is not found. The lock's age in whole
                                    // seconds goes to FriendlyTimePeriod.
                                    var username = "Unknown";
                                    try
                                    {
                                        var u = new TUser(ex2.Data1, eReadOptions.AnyButDraft);
                                        username = u.ToString();
                                    }
                                    catch (Core.Exceptions.RecordNotFoundException)
                                    {
                                    }
                                    var l = new TLock(ex2.Data2, TLock.eReadOptions.Active);
                                    var iTimeDifferenceSeconds = DateTime.Now.Subtract(l.DateAdded).TotalSeconds;
                                    info.AdditionalInfo = username + " " + Utils.FriendlyTimePeriod((int)iTimeDifferenceSeconds);
                                    return;
                                }
                            }
                        }

                        // Only this re-check clears the earlier accountDoesntExist: ErrorCode goes
                        // back to unknown and OK back to true.
                        if (ap.CustomerExists(accountsInvoice.AccountRef))
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.unknown;
							info.OK = true;
						}
					}
				}
			}

			// Carriage and every item's full net amount are summed as a double. An exact total of
			// 0 fails with zeroValue; for example, carriage 0 with items of 5 and -5 sums to 0.
			if (info.OK)
			{
				double fInvoiceTotal = accountsInvoice.CarriageNet;
				foreach (var itm in accountsInvoice.Items)
					fInvoiceTotal += itm.FullNetAmount;
				if (fInvoiceTotal == 0)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.zeroValue;
				}
			}

			// Carriage is checked only when it is positive and has a nominal code, so a blank
			// carriage nominal is not an error here. The nominal is looked up with its cost centre
			// and department, and the carriage tax code is checked only if that nominal exists.
			if ((info.OK)
				&& (accountsInvoice.CarriageNet > 0)
				&& (accountsInvoice.CarriageNominalCode != null)
				&& (accountsInvoice.CarriageNominalCode != ""))
			{
				if (!((Accounting.Providers.Sage200.Sage200Provider)ap).NominalExists(accountsInvoice.CarriageNominalCode, accountsInvoice.CarriageNominalCode_CC, accountsInvoice.CarriageNominalCode_Dept))
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
					info.AdditionalInfo = accountsInvoice.CarriageNominalCode + " " + accountsInvoice.CarriageNominalCode_CC + " " + accountsInvoice.CarriageNominalCode_Dept;
				}
				else
					{
						string tc = accountsInvoice.CarriageTaxCode.ToString();
						if (taxCodes.Find(o => o.Code == tc) == null)
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
							info.AdditionalInfo = tc;
						}
					}
			}

			if (info.OK)
			{
				// Items with no nominal code are skipped entirely, tax code included. The first
				// failing item returns at once, so its details stay in AdditionalInfo.
				foreach (var itm in accountsInvoice.Items)
				{
					if ((itm.NominalCode != null) && (itm.NominalCode != ""))
					{
						if (!((Accounting.Providers.Sage200.Sage200Provider)ap).NominalExists(itm.NominalCode, itm.NominalCode_CC, itm.NominalCode_Dept))
						{

							info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
							info.AdditionalInfo = itm.NominalCode + " " + itm.NominalCode_CC + " " + itm.NominalCode_Dept;
							return;
						}

						if (itm.TaxCode == null)
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
							return;
						}
						else
						{
							string tc = itm.TaxCode.ToString();
							if (taxCodes.Find(o => o.Code == tc) == null)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeNotFound;
								info.AdditionalInfo = tc;
								return;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks an invoice for Sage 50 in this order: reference present and at most 8 characters,
		/// customer exists (optionally auto-created), non-zero total, carriage nominal and tax,
		/// each item, and finally the project checks. Unlike the Sage 200 check, positive carriage
		/// and every item must carry a nominal code.
		/// </summary>
		private void CheckForAccountsSageL50(AccountingCheckInfo info, Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice, Accounting.CheckStuff checkStuff)
		{
            var taxCodes = ap.GetTaxCodes();

			// A blank reference fails here. The length test below repeats the null guard before
			// reading Length.
			if (info.OK) if ((accountsInvoice.AccountRef == null) || (accountsInvoice.AccountRef == ""))
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.blankAccountRef;
			}

			if ((info.OK)
				&& (accountsInvoice.AccountRef != null)
				&& (accountsInvoice.AccountRef.Length > 8))
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.accountRefTooLong;
			}

			// Auto-create saves a new sales record built from Company but leaves AccountRef
			// unchanged. The re-check therefore passes only if the invoice's existing reference
			// now exists.
			if ((info.OK) && (!ap.CustomerExists(accountsInvoice.AccountRef)))
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
				info.AdditionalInfo = accountsInvoice.AccountRef;
				if ((Company != null) && (Settings.Accounts.SageL50.AutoCreateNewAccounts))
				{
					if (Company.AsAccountingSalesRecord(ap).SaveAsNew())
					{
						if (ap.CustomerExists(accountsInvoice.AccountRef))
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.unknown;
							info.OK = true;
						}
					}
				}
			}

			if (info.OK)
			{
				double fInvoiceTotal = accountsInvoice.CarriageNet;
				foreach (var itm in accountsInvoice.Items)
					fInvoiceTotal += itm.FullNetAmount;
				if (fInvoiceTotal == 0)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.zeroValue;
				}
			}

			// Positive carriage needs an existing nominal and a tax code. The tax code is searched
			// with a "T" prefix, so a CarriageTaxCode of 1 is looked up as "T1".
			if ((info.OK) && (accountsInvoice.CarriageNet > 0))
			{
				if ((accountsInvoice.CarriageNominalCode == null) || (accountsInvoice.CarriageNominalCode == ""))
					info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCarriageNominal;
				else if (!ap.NominalExists(accountsInvoice.CarriageNominalCode))
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
					info.AdditionalInfo = accountsInvoice.CarriageNominalCode;
				}
				else if (accountsInvoice.CarriageTaxCode == null)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCarriageVatCode;
				}
				else
				{
					string tc = "T" + accountsInvoice.CarriageTaxCode.ToString();
					if (taxCodes.Find(o => o.Code == tc) == null)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
						info.AdditionalInfo = tc;
					}
				}
			}

			if (info.OK)
			{
				// The loop stops at the first failing item. Each item is tested in this order:
				// nominal present, nominal exists, tax code present, tax code found with the "T"
				// prefix.
				foreach (var itm in accountsInvoice.Items)
				{
					if ((itm.NominalCode == null) || (itm.NominalCode == ""))
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.missingItemNominal;
						break;
					}
					else
					{
						if (!ap.NominalExists(itm.NominalCode))
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.nominalNotFound;
							info.AdditionalInfo = itm.NominalCode;
							break;
						}
					}
					if (itm.TaxCode == null)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
						break;
					}
					else
					{
						string tc = "T" + itm.TaxCode.ToString();
						if (taxCodes.Find(o => o.Code == tc) == null)
						{
							info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeNotFound;
							info.AdditionalInfo = tc;
							break;
						}
					}
				}
			}
			// This call is made even after an earlier failure, but DoSage50ProjectSISCChecks does
			// nothing once info.OK is false.
			DoSage50ProjectSISCChecks(ref info, accountsInvoice, ap, checkStuff);
		}

		/// <summary>
		/// Checks every item's Sage project ID against checkStuff.ProjectIDs. It runs only if all
		/// of these hold: info.OK is true, the Sage 50 data at Settings.Accounts.SageL50.Path
		/// reports version 24 or later, the project link is not disabled, the provider supports the
		/// project module, and at least one item has a project ID or project cost code. The first
		/// unknown ID sets OK to false itself, records invalidProjectID with the ID and reference,
		/// and returns.
		/// </summary>
		public static void DoSage50ProjectSISCChecks(ref AccountingCheckInfo info, Accounting.Interfaces.IInvoice accountsInvoice, Accounting.Interfaces.IAccountsProvider ap, Accounting.CheckStuff checkStuff)
		{
			if (info.OK)
			{
				var dataVersion = Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path);
				if (dataVersion >= 24)
				{
					if (!Settings.Accounts.SageL50.DisableProjectLink)
					{
						if (((Accounting.Providers.Sage50.SageAccountsProvider)ap).ProjectModuleSupported())
						{
							// An item with only a cost code lets the loop run, but only items with
							// an ID are compared.
							if (accountsInvoice.Items.Exists(o => o.SageProjectId.HasValue || !String.IsNullOrEmpty(o.SageProjectCostCode)))
							{
								foreach (var itm in accountsInvoice.Items)
								{
									if (itm.SageProjectId != null)
									{
                                        if (!checkStuff.ProjectIDs.Contains(itm.SageProjectId.Value))
                                        {
                                            info.OK = false;
                                            info.ErrorCode = AccountingCheckInfo.eErrorCode.invalidProjectID;
                                            info.AdditionalInfo = "projectId=" + itm.SageProjectId.Value.ToString() + " ref='" + itm.SageProjectRef + "'";
                                            return;
                                        }
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Checks that the customer exists in QuickBooks, with optional auto-create, and that no
		/// item description is longer than 4000 characters. taxListID stays empty if info.OK is
		/// already false, because the provider lookup that fills it is then skipped.
		/// </summary>
		private void CheckForAccountsQB(AccountingCheckInfo info, Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice, out string taxListID)
		{
			taxListID = "";
            var taxCodes = ap.GetTaxCodes();

            if ((info.OK) && (!((Accounting.Providers.QuickBooks.QBAccountsProvider)ap).CustomerExists(accountsInvoice.AccountRef, out taxListID)))
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
				info.AdditionalInfo = accountsInvoice.AccountRef;
				if ((Company != null) && (Settings.Accounts.QuickBooks.AutoCreateNewAccounts))
				{
					// The new customer's AccountReference is stored in Company.QBCustomerListID
					// and copied to AccountRef. Failures in this write are ignored, so the
					// re-check uses whatever AccountRef then holds.
					var acm = Company.AsAccountingSalesRecord(ap);
					try
					{
						if (acm.SaveAsNew())
						{
							try
							{
								Company.QBCustomerListID = acm.AccountReference;
								Company.Update();
								accountsInvoice.AccountRef = acm.AccountReference;
							}
							catch
							{

							}

							if (ap.CustomerExists(accountsInvoice.AccountRef))
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.unknown;
								info.OK = true;
							}

						}
					}
					catch (Exception ex)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
						info.AdditionalInfo = ex.Message;
					}
				}
			}

			if (info.OK)
			{
				// There is no break, so every item is tested and a later over-long item's stock
				// code replaces an earlier one in AdditionalInfo.
				foreach (var itm in accountsInvoice.Items)
				{
					if (itm.Description.Length > 4000)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.itemTextLength;
						info.AdditionalInfo = itm.StockCode;
					}
				}
			}
		}

		/// <summary>
		/// Checks an invoice for Xero: tax totals (unless it is posted as a single item), currency,
		/// customer and account number, contact lookup or creation, and item text length. Unlike
		/// the other checks it also reads this invoice's own Items, Company and Currency. Several
		/// early exits return without looking at info.OK.
		/// </summary>
		private void CheckForAccountsXero(AccountingCheckInfo info, Accounting.Providers.Xero.IXeroAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice)
		{

			// Tax is recomputed as carriage tax plus each item's TaxAmount, rounded to 2 places
			// and compared with TotalTaxStored. For example, 2.004 + 10.003 = 12.007, which rounds
			// to 12.01 and fails against a stored 12.00. The message mentions carriage only when
			// carriage tax is positive.
			if (!Settings.Accounts.Xero.PostInvoiceAsSingleItem)
			{
				decimal calculatedInvoiceTax = CarriageTaxAmount;

				foreach (var itm in Items)
					calculatedInvoiceTax += itm.TaxAmount;

				if (Garrora.Utilities.Rounding.Round(calculatedInvoiceTax, 2) != TotalTaxStored)
				{
					info.ErrorCode = AccountingCheckInfo.eErrorCode.xeroInvoiceTaxTotalDifferentToItems;
					if (CarriageTaxAmount > 0)
						info.AdditionalInfo = "Invoice Tax : " + TotalTaxStoredFormatted + ",   Total of Item/Carriage Tax " + Garrora.Utilities.Rounding.Round(calculatedInvoiceTax, 2).ToString(Currency.DisplayFormat);
					else
						info.AdditionalInfo = "Invoice Tax : " + TotalTaxStoredFormatted + ",   Total of Item Tax " + Garrora.Utilities.Rounding.Round(calculatedInvoiceTax, 2).ToString(Currency.DisplayFormat);
					return;
				}
			}

			// Currencies come from the connection's accounts cache. If Xero flags a base currency,
			// its code must equal the ISO code of Garrora's default currency; if none is flagged,
			// this test is skipped.
			var currencies = TContext.Current.ConnectionSpecificData.AccountsCache.GetCurrencies(ap);

			if (Currency == null)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCurrency;
				return;
			}
			else
			{
				if (currencies.Exists(o => o.BaseCurrency))
				{
					if (currencies.Find(o => o.BaseCurrency).Code != Data.TCurrency.DefaultCurrency.ISOCODEA)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.systemBaseCurrenciesMismatch;

						info.AdditionalInfo = "Garrora and Xero base currencies must match.  " +
							"Garrora:" + Data.TCurrency.DefaultCurrency.ISOCODEA + "  " +
							"Xero:" + currencies.Find(o => o.BaseCurrency).Code;

						return;
					}
				}
			}


			// Company must be present from here on, because contact matching uses its account code
			// or its display name.
			if (Company == null)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCustomer;
				info.AdditionalInfo = "Invoice has no customer.";
				return;
			}


			// When contacts are matched by account number, a company with no account code fails
			// unless new contacts get generated numbers.
			if ((Settings.Accounts.Xero.MatchContactByAccountNumber) && (String.IsNullOrEmpty(Company.CustomerAccountCode)) && (!Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts))
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
				info.AdditionalInfo = "The account number for '" + Company.DisplayName + "' is missing";
				return;
			}

			bool contactExists;

			// With caching off, the contact ID is looked up live through whichever of the two Xero
			// provider types ap is. The key is AccountRef or the company's display name, according
			// to MatchContactByAccountNumber.
			if (Settings.Accounts.Xero.ContactCacheMode == Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
			{
				if (Settings.Accounts.Xero.MatchContactByAccountNumber)
				{
					if (ap is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
					{
						((Accounting.Providers.XeroShared.IXeroInvoice)accountsInvoice).ContactId = ((Garrora.Accounting.Providers.Xero.XeroAccountsProvider)ap).GetXeroContactIDFromGarroraCompany(accountsInvoice.AccountRef, Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.eCompanySearchMode.AccountNumber);
					}
					else if (ap is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
					{
						((Accounting.Providers.XeroShared.IXeroInvoice)accountsInvoice).ContactId = ((Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)ap).ManagedGetXeroContactIDFromGarroraCompany(accountsInvoice.AccountRef, Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.eCompanySearchMode.AccountNumber);
					}
				}
				else
				{
					if (ap is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
					{
						((Accounting.Providers.XeroShared.IXeroInvoice)accountsInvoice).ContactId = ((Garrora.Accounting.Providers.Xero.XeroAccountsProvider)ap).GetXeroContactIDFromGarroraCompany(Company.DisplayName, Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.eCompanySearchMode.ContactName);
					}
					else if (ap is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
					{
						((Accounting.Providers.XeroShared.IXeroInvoice)accountsInvoice).ContactId = ((Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)ap).ManagedGetXeroContactIDFromGarroraCompany(Company.DisplayName, Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.eCompanySearchMode.ContactName);
					}
				}
				// A lookup result equal to new Guid() counts as not found, and ContactId is then
				// cleared to null.
				contactExists = ((Accounting.Providers.XeroShared.IXeroInvoice)accountsInvoice).ContactId != new Guid();
				if (!contactExists)
					((Accounting.Providers.XeroShared.IXeroInvoice)accountsInvoice).ContactId = null;
			}
			else
			{
				// With caching on, existence is read from the accounts cache instead, by account
				// reference or by display name.
				contactExists = ((Settings.Accounts.Xero.MatchContactByAccountNumber) && (TContext.Current.ConnectionSpecificData.AccountsCache.ContactExists(ap, accountsInvoice.AccountRef)))
					|| ((!Settings.Accounts.Xero.MatchContactByAccountNumber) && (TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, Company.DisplayName)));
			}

			if (info.OK && !contactExists)
			{
				info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
				// AdditionalInfo names whichever key was used for matching.
				if (Settings.Accounts.Xero.MatchContactByAccountNumber)
					info.AdditionalInfo = accountsInvoice.AccountRef;
				else
					info.AdditionalInfo = Company.DisplayName;
				if ((Company != null) && (Settings.Accounts.Xero.AutomaticallyCreateNewAccounts))
				{
					try
					{
						bool contactPendingValidation = false;
						// With generated numbers on, GenerateCompanyAccountCode may assign a code
						// and sets contactPendingValidation. The company is saved and AccountRef
						// updated only if something changed.
						if (Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts)
						{
							Company.GenerateCompanyAccountCode(true, false, ref contactPendingValidation, false);
							
							if (Company.SomethingChanged)
							{
								Company.Update();
								accountsInvoice.AccountRef = Company.CustomerAccountCode;
							}
						}
						// A pending contact is not created now. OK is set back to true, and under
						// any cache mode except DoNotCache the code becomes
						// xeroDelayedContactExistenceCheck.
						if (contactPendingValidation)
						{
							if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
							{
								info.ErrorCode = AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
							}
							info.OK = true;
						}
						else
						{
							// Otherwise the provider creates the company, looking it up by account
							// reference or by name as set above. A non-null result re-opens the
							// check in the same way as for a pending contact.
							if ((ap is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
								&& (((Garrora.Accounting.Providers.Xero.XeroAccountsProvider)ap).CreateCompanyAndPost(Company, Settings.Accounts.Xero.MatchContactByAccountNumber ? Garrora.Accounting.Providers.Xero.Enums.ContactLookupMode.ByAccountRef : Garrora.Accounting.Providers.Xero.Enums.ContactLookupMode.ByName) != null))
							{
								if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
								{
									info.ErrorCode = AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
								}
								info.OK = true;
							}
							else if ((ap is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
								&& (((Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)ap).CreateCompanyAndPost(Company, Settings.Accounts.Xero.MatchContactByAccountNumber ? Garrora.Accounting.Providers.Xero2.Enums.ContactLookupMode.ByAccountRef : Garrora.Accounting.Providers.Xero2.Enums.ContactLookupMode.ByName) != null))
							{
								if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
								{
									info.ErrorCode = AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
								}
								info.OK = true;
							}
							else
							{
								// When neither provider type creates the contact,
								// accountCreationFailed is recorded but OK is still set to true.
								info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
								info.OK = true;
							}
						}
					}
					catch (Accounting.Providers.Xero.Exceptions.XPValidationException xml)
					{
						// Xero validation messages are joined one per line into AdditionalInfo.
						// This path leaves OK as the failure set it.
						StringBuilder sb = new StringBuilder();
						foreach (var msg in xml.ValidationErrors)
						{
							sb.AppendLine(msg);
						}
						info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
						info.AdditionalInfo = sb.ToString();
					}
					catch (Exception ex)
					{
						// Any other exception appends its message after a blank line to the
						// existing detail, and OK is set to true.
						info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
						info.AdditionalInfo = info.AdditionalInfo + "\n\n" + ex.Message;
						info.OK = true;
					}
				}
			}

			if (info.OK)
			{
				// The same 4000-character description limit applies as in the QuickBooks check,
				// again without a break, so the last over-long item is the one reported.
				foreach (var itm in accountsInvoice.Items)
				{
					if (itm.Description.Length > 4000)
					{
						info.ErrorCode = AccountingCheckInfo.eErrorCode.itemTextLength;
						info.AdditionalInfo = itm.StockCode;
					}
				}
			}
		}
	}
}
