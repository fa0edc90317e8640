/*
 * Turns a sales invoice into the provider-neutral accounting invoice object that an accounts
 * provider receives. Field values are chosen by provider type and by the configured settings.
 * AsAccountingInvoice sends QBOAccountsProvider to a separate method. For every other provider it
 * fills the header first: customer reference, tax code, addresses, currency, carriage, numbering
 * and notes. It then adds the lines: either one summary item, or one item per live invoice item,
 * plus a separate carriage line for IXeroAccountsProvider and QBAccountsProvider. Some branches
 * test the runtime type of the passed provider and others test Settings.Accounts.Provider, so the
 * configured provider and the object passed in should match. The stockRecords list is passed by
 * ref, so the stock table is fetched only while it is still null and stays in the caller's
 * variable for reuse. The rest of the file supplies the friendly name, the output filename and a
 * change-notifying carriage cost centre property.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using Garrora.Interfaces;

namespace Garrora.Data
{
	public partial class TInvoice : TBase, Garrora.Accounting.Interfaces.IAccountingInvoiceObject, IHasItemsWithStockAllocation, IIsLinkable, IHasItems, IHasMaterialItems, IHasCurrency, IHasNotes, IHasCredits, IHasCompany, IHasJobSheets, IPrintable, IHasContact, IHasUserDeliveryAddress, IHasProjects, IObjectLinkDescription, IHasClassifications, IHasSalesOrders, IHasQuotes, INetworkNotifyOnDelete, IHasPurchaseOrders, IIsGenericSearchable, ISalesInvoiceOrCredit, IHasGroupedItems, IHasUserInvoiceAddress, IHasContracts, IHasCalls, IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasDocuments, IHasItemNumber, ISupportsPropertyChangeNotificationsV2, IHasTemplates, ISupportsOldPCN
	{
		#region Accounting

		/// <summary>
		/// Builds and returns the invoice for the given provider. stockRecords may be null on
		/// entry; it is loaded from the provider only when a Sage product-invoice line needs a
		/// stock lookup, and the loaded list is left in the caller's variable for later calls.
		/// </summary>
		public Garrora.Accounting.Interfaces.IInvoice AsAccountingInvoice(Garrora.Accounting.Interfaces.IAccountsProvider provider, ref List<Garrora.Accounting.StockRecord> stockRecords)
		{
			// QBOAccountsProvider takes an entirely separate path, so none of the settings or line
			// logic below, and not stockRecords, applies to it.
			if (provider is Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider)
			{
				return AsQBOAccountingInvoice(provider);
			}

			// SAGE L50
			bool postAsProductInvoice = Settings.Accounts.SageL50.PostAsProductInvoice;
			// The tax code list is loaded once and used twice: for the QuickBooks global tax code
			// lookup, and as input to the single-item builder.
			List<TTaxCode> taxCodes = TTaxCode.GetList();
			Garrora.Accounting.Interfaces.IInvoice accountingInvoice;

			// Only SageAccountsProvider honours PostAsProductInvoice; every other provider gets a
			// service invoice even when the setting is on.
			if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
			{
				if (postAsProductInvoice)
				{
					accountingInvoice = provider.CreateSalesProductInvoice();
				}
				else
				{
					accountingInvoice = provider.CreateSalesServiceInvoice();
				}
			}
			else
			{
				accountingInvoice = provider.CreateSalesServiceInvoice();
			}

			// This is only a default. The Sage and QuickBooks company branches below may overwrite
			// it with the company's own code.
			accountingInvoice.GlobalTaxCode = "1";  // this is 'standard bottom up'
			accountingInvoice.InvoiceDate = InvoiceDate;
			// DueDate exists only on IXeroInvoice. The cast throws InvalidCastException if the
			// provider's invoice object does not implement that interface.
			if (provider is Garrora.Accounting.Providers.Xero.XeroAccountsProvider || provider is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
			{
				((Garrora.Accounting.Providers.XeroShared.IXeroInvoice)accountingInvoice).DueDate = DueByDate;
			}

			#region Invoice Level Stuff

			// Without a Company, no name, account ref or company tax code is set; AccountRef is
			// then normalised to an empty string further down.
			if (Company != null)
			{
				accountingInvoice.Name = Company.DisplayName;
				if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
				{
					// The setting picks how the contact is identified. When on, the customer
					// account code goes into AccountRef; when off, the display name goes into
					// ContactName. In both cases the contact GUID is looked up in the
					// per-connection cache only when caching is not switched off.
					if (Settings.Accounts.Xero.MatchContactByAccountNumber)
					{
						if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
						{
							((Garrora.Accounting.Providers.XeroShared.IXeroInvoice)accountingInvoice).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForAccountRef(provider, Company.CustomerAccountCode);
						}
						accountingInvoice.AccountRef = Company.CustomerAccountCode;
					}
					else
					{
						if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
						{
							((Garrora.Accounting.Providers.XeroShared.IXeroInvoice)accountingInvoice).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForContactName(provider, Company.DisplayName);
						}
						accountingInvoice.ContactName = Company.DisplayName;
					}
				}
				else if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider || provider is Garrora.Accounting.Providers.Sage200.Sage200Provider)
				{
					accountingInvoice.AccountRef = Company.CustomerAccountCode;
					// The company's GeneralVATCode replaces the invoice-wide default for both Sage
					// provider types.
					accountingInvoice.GlobalTaxCode = Company.GeneralVATCode.ToString();
				}
				else if (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider)
				{
					accountingInvoice.AccountRef = Company.QBCustomerListID;
					// A non-empty delivery address list ID overrides the company's list ID, but
					// only when UseDeliveryAddressListID is on; a null or empty ID keeps the
					// company value.
					if (Settings.Accounts.QuickBooks.UseDeliveryAddressListID && DeliveryAddress != null && DeliveryAddress.QBCustomerListID != null && DeliveryAddress.QBCustomerListID != "")
					{
						accountingInvoice.AccountRef = DeliveryAddress.QBCustomerListID;
					}
					// The company's GeneralVATCode is matched against TTaxCode.Code. If no code
					// matches, GlobalTaxCode keeps its earlier value.
					TTaxCode taxRate = taxCodes.Find(delegate (TTaxCode o) { return o.Code == Company.GeneralVATCode; });
					if (taxRate != null)
					{
						accountingInvoice.GlobalTaxCode = taxRate.QBListID;
					}
				}
			}

			// Later code sees an empty string rather than null whenever no branch set an account
			// ref, for example when there is no Company or the provider matched none of the
			// branches.
			if (accountingInvoice.AccountRef == null)
			{
				accountingInvoice.AccountRef = "";
			}

			accountingInvoice.GlobalDetails = this.AccountsDescription;

			// A null order reference is sent as an empty string, not null.
			if (OrderReference == null)
			{
				accountingInvoice.CustomerOrderNumber = "";
			}
			else
			{
				accountingInvoice.CustomerOrderNumber = OrderReference;
			}

			// Each address block starts its own counter at 1, which AddIInvoiceAddressLine
			// advances through the ref parameter. The final argument is false for invoice-address
			// lines and true for delivery-address lines. For Sage, the AddressMapping settings
			// choose which source field fills each of the five lines.
			if (InvoiceAddress != null)
			{
				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
				{
					int no = 1;
					AddIInvoiceAddressLine(accountingInvoice, populateSage50InvoiceAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1), ref no, false);
					AddIInvoiceAddressLine(accountingInvoice, populateSage50InvoiceAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2), ref no, false);
					AddIInvoiceAddressLine(accountingInvoice, populateSage50InvoiceAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3), ref no, false);
					AddIInvoiceAddressLine(accountingInvoice, populateSage50InvoiceAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4), ref no, false);
					AddIInvoiceAddressLine(accountingInvoice, populateSage50InvoiceAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5), ref no, false);
				}
				else
				{
					int no = 1;
					AddIInvoiceAddressLine(accountingInvoice, InvoiceAddress.Line1, ref no, false);
					AddIInvoiceAddressLine(accountingInvoice, InvoiceAddress.Line2, ref no, false);
					AddIInvoiceAddressLine(accountingInvoice, InvoiceAddress.Line3, ref no, false);
					AddIInvoiceAddressLine(accountingInvoice, InvoiceAddress.Town, ref no, false);
					AddIInvoiceAddressLine(accountingInvoice, InvoiceAddress.Postcode, ref no, false);
				}
			}
			if (DeliveryAddress != null)
			{
				// The delivery counter restarts at 1. When the description is posted it is passed
				// before the five address lines, so it receives the first number.
				int no = 1;

				// This test uses the configured provider setting, not the type of the provider
				// object.
				if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.SageL50 && Settings.Accounts.SageL50.PostDeliveryAddressDescription)
				{
					AddIInvoiceAddressLine(accountingInvoice, DeliveryAddress.Description, ref no, true);
				}

				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
				{
					AddIInvoiceAddressLine(accountingInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1), ref no, true);
					AddIInvoiceAddressLine(accountingInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2), ref no, true);
					AddIInvoiceAddressLine(accountingInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3), ref no, true);
					AddIInvoiceAddressLine(accountingInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4), ref no, true);
					AddIInvoiceAddressLine(accountingInvoice, populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5), ref no, true);
				}
				else
				{
					AddIInvoiceAddressLine(accountingInvoice, DeliveryAddress.Line1, ref no, true);
					AddIInvoiceAddressLine(accountingInvoice, DeliveryAddress.Line2, ref no, true);
					AddIInvoiceAddressLine(accountingInvoice, DeliveryAddress.Line3, ref no, true);
					AddIInvoiceAddressLine(accountingInvoice, DeliveryAddress.Town, ref no, true);
					AddIInvoiceAddressLine(accountingInvoice, DeliveryAddress.Postcode, ref no, true);
				}
			}

			// Sage always receives its currency ID, even for the default currency; the other
			// providers get a foreign currency code only in the non-default branch below.
			if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
			{
				accountingInvoice.ForeignCurrencyCode = Currency.SageID.ToString();
			}

			// For a non-default currency, the currency code comes from the field each provider
			// type uses. The invoice's ExchangeRate is copied to ForeignRate unless the Xero-rate
			// setting applies.
			if (CurrencyID != TCurrency.DefaultCurrency.ID)
			{
				if (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider)
				{
					if (Currency.QBListID != null)
					{
						accountingInvoice.ForeignCurrencyCode = Currency.QBListID.ToString();
					}
				}
				else if (provider is Garrora.Accounting.Providers.Sage200.Sage200Provider)
				{
					accountingInvoice.ForeignCurrencyCode = Currency.ISOCODEA;
				}
				else if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
				{
					accountingInvoice.ForeignCurrencyCode = Currency.ISOCODEA;
				}

				// This checks the configured enum value AccountsProvider.Xero, not the provider
				// object, so the Xero exchange-rate option only takes effect when that value is
				// configured.
				if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero && Settings.Accounts.Xero.UseXeroExchangeRates)
				{
					// leave exchange rate to the provider to look up
				}
				else
				{
					accountingInvoice.ForeignRate = Convert.ToDouble(ExchangeRate);
				}
			}

			// Carriage is sent as header fields only for the two Sage provider types; Xero and
			// QuickBooks providers get carriage as a separate item line near the end of the
			// method.
			if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider || provider is Garrora.Accounting.Providers.Sage200.Sage200Provider)
			{
				accountingInvoice.CarriageNet = Convert.ToDouble(Carriage);
				// UseCompanyNominal makes the company's customer nominal code win over the
				// invoice's own carriage nominal code; it applies to SageAccountsProvider only.
				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyNominal && Company != null)
				{
					accountingInvoice.CarriageNominalCode = Company.CustomerNominalCode;
				}
				else
				{
					accountingInvoice.CarriageNominalCode = this.CarriageNominalCode;
				}
				// Cost centre and department are attached only for Sage200Provider, and only when
				// a carriage nominal code was actually set.
				if (provider is Garrora.Accounting.Providers.Sage200.Sage200Provider && accountingInvoice.CarriageNominalCode!=null && accountingInvoice.CarriageNominalCode!="")
				{
					accountingInvoice.CarriageNominalCode_CC = this.Sage200CarriageCostCentre;
					accountingInvoice.CarriageNominalCode_Dept = this.Sage200CarriageDept;
				}
				accountingInvoice.CarriageTax = Convert.ToDouble(CarriageTaxAmount);

				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider || provider is Garrora.Accounting.Providers.Sage200.Sage200Provider)
				{
					if (CarriageTaxCode != null)
					{
						accountingInvoice.CarriageTaxCode = CarriageTaxCode == null ? string.Empty : CarriageTaxCode.Code.ToString();
					}
				}

				// The foreign carriage amounts are copies of the base amounts. No conversion
				// through ExchangeRate happens here.
				if (CurrencyID != TCurrency.DefaultCurrency.ID)
				{
					accountingInvoice.CarriageForeignNetAmount = accountingInvoice.CarriageNet;
					accountingInvoice.CarriageForeignTaxAmount = accountingInvoice.CarriageTax;
				}
			}

#endregion

#region Items

			// "0" stays for three cases: configured Sage L50 in non-ledger mode without
			// UseGarroraNumbers, QuickBooks without UseGarroraNumbers, and any other configured
			// provider. Sage200 always gets the invoice's own number. Xero gets either null or a
			// zero-padded number.
			accountingInvoice.InvoiceNumber = "0";
			if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.SageL50)
			{
				if (Settings.Accounts.SageL50.PostMethod == Settings.Accounts.SageL50.ePostMethod.Ledger)
				{
					accountingInvoice.InvoiceNumber = InvoiceNumber.ToString();
				}
				else if (Settings.Accounts.SageL50.UseGarroraNumbers)
				{
					accountingInvoice.InvoiceNumber = InvoiceNumber.ToString();
				}
			}
			else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.QuickBooks)
			{
				if (Settings.Accounts.QuickBooks.UseGarroraNumbers)
				{
					accountingInvoice.InvoiceNumber = InvoiceNumber.ToString();
				}
			}
			else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
			{
				accountingInvoice.InvoiceNumber = InvoiceNumber.ToString();
			}
			else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
			{
				if (Settings.Accounts.Xero.UseXeroDocumentNumbers)
				{
					accountingInvoice.InvoiceNumber = null;
				}
				else
				{
					string zeroFormat = "";
					// The loop builds a custom format of N zeros. With XeroSIFormatNumDigits = 5
					// and InvoiceNumber 42 the result is "00042", or "INV00042" when the prefix is
					// "INV" and the prefix setting is on. With 0 digits the format is empty and
					// the number prints in its default form.
					for (int i = 1; i <= Settings.Accounts.Xero.XeroSIFormatNumDigits; i++)
					{
						zeroFormat = zeroFormat + "0";
					}
					if (Settings.Accounts.Xero.XeroSIFormatIncludePrefix)
					{
						accountingInvoice.InvoiceNumber = Prefix + InvoiceNumber.ToString(zeroFormat);
					}
					else
					{
						accountingInvoice.InvoiceNumber = InvoiceNumber.ToString(zeroFormat);
					}
				}
			}

			// OrderNumber takes InvoiceReference when OurRefToOrderNo is set for configured Sage
			// L50 or QuickBooks; otherwise it takes OrderReference. A null in either case becomes
			// an empty string.
			if ((Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.SageL50 && Settings.Accounts.SageL50.OurRefToOrderNo) ||
				 (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.QuickBooks && Settings.Accounts.QuickBooks.OurRefToOrderNo))
			{
				if (InvoiceReference == null)
				{
					accountingInvoice.OrderNumber = "";
				}
				else
				{
					accountingInvoice.OrderNumber = InvoiceReference;
				}
			}
			else
			{
				if (OrderReference == null)
				{
					accountingInvoice.OrderNumber = "";
				}
				else
				{
					accountingInvoice.OrderNumber = OrderReference;
				}
			}

			// A prefix is posted only by SageAccountsProvider with PostPrefixWithInvoiceNo on;
			// every other case sends an empty prefix.
			if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.PostPrefixWithInvoiceNo)
			{
				if (Prefix == null)
				{
					accountingInvoice.Prefix = "";
				}
				else
				{
					accountingInvoice.Prefix = Prefix;
				}
			}
			else
			{
				accountingInvoice.Prefix = "";
			}

			// When set, the single job's actual work done is placed in front of the first posted
			// line's description in the per-item loop.
			bool isFirstInvoiceLine = false;

			if ((provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.AppendJobActualWorkDoneToFirstLine) ||
			   (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider && Settings.Accounts.QuickBooks.AppendJobActualWorkDoneToFirstLine))
			{
				isFirstInvoiceLine = true;
			}

            if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.SendInvoiceNotes)
            {
                // Carriage returns are stripped before splitting, so "a\r\nb" gives ["a","b"]:
                // Notes1 is "a", Notes2 is "b", and Notes3 keeps whatever value it had. Each of
                // the first three lines is passed to LimitChars with 60; any later lines are not
                // sent.
                string[] lines = Notes_PlainText.Replace("\r", "").Split('\n');

                if (lines.Length > 0)
                {
                    accountingInvoice.Notes1 = Garrora.Accounting.Utils.LimitChars(lines[0], 60);
                }

                if (lines.Length > 1)
                {
                    accountingInvoice.Notes2 = Garrora.Accounting.Utils.LimitChars(lines[1], 60);
                }

                if (lines.Length > 2)
                {
                    accountingInvoice.Notes3 = Garrora.Accounting.Utils.LimitChars(lines[2], 60);
                }
            }

            // In the single-item path, one item built by _AsAccountingInvoice_SingleItem is added.
            // None of the per-item, stock-code or carriage-line logic below runs in that path.
            if ((Settings.Accounts.SageL50.PostInvoiceCreditAsSingleItem && provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider) ||
						(Settings.Accounts.Xero.PostInvoiceAsSingleItem && provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider))
			{
				// SINGLE ITEM INVOICE
				accountingInvoice.Items.Add(_AsAccountingInvoice_SingleItem(provider, isFirstInvoiceLine, taxCodes, postAsProductInvoice));
			}
			else
			{
				// NORMAL INVOICE - Outputs items as they appear on the invoice
				string itemsDetailAdditions = "";
				// The job number is added only when exactly one job is linked. A JobNoPrefix of a
				// single space means "no prefix text". For example, prefix "Job" and number "J100"
				// give "Job J100" followed by two line breaks.
				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.IncludeJobNumberInItemDetail)
				{
					if (Jobs.Count == 1)
					{
						if (Settings.Accounts.SageL50.JobNoPrefix == " ")
						{
							itemsDetailAdditions = Jobs[0].FullJobNumber + "\r\n\r\n";
						}
						else
						{
							itemsDetailAdditions = Settings.Accounts.SageL50.JobNoPrefix + " " + Jobs[0].FullJobNumber + "\r\n\r\n";
						}
					}
				}


				if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.SageL50 && Settings.Accounts.SageL50.IncludeOrderNumberInItemDetail)
				{
					// This starts from InvoiceReference and switches to OrderReference when the
					// UseOurRef option is off. CustOrderNoPrefix uses the same single-space
					// convention as the job prefix.
					string frefString = InvoiceReference;

					if (Settings.Accounts.SageL50.IncludeOrderNumberInItemDetail_UseOurRef == false)
					{
						frefString = OrderReference;
					}

					if (Settings.Accounts.SageL50.CustOrderNoPrefix == " ")
					{
						itemsDetailAdditions = itemsDetailAdditions + frefString + "\r\n\r\n";
					}
					else
					{
						itemsDetailAdditions = itemsDetailAdditions + Settings.Accounts.SageL50.CustOrderNoPrefix + " " + frefString + "\r\n\r\n";
					}
				}
				else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.QuickBooks && Settings.Accounts.QuickBooks.IncludeOrderNumberInItemDetail)
				{
					// The QuickBooks text always uses InvoiceReference, whatever the Sage
					// UseOurRef option says.
					itemsDetailAdditions = itemsDetailAdditions + "Customer Order Number: " + InvoiceReference + "\r\n\r\n";
				}

				// The site address takes precedence. The job location description is used only
				// when the site address is not included and exactly one job with a location is
				// linked.
				if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.IncludeSiteAddressInItemDetail && DeliveryAddress != null)
				{
					if (Settings.Accounts.SageL50.SiteAddressPrefix == " ")
					{
						itemsDetailAdditions = itemsDetailAdditions + DeliveryAddress.DescriptionAndAddress + "\r\n\r\n";
					}
					else
					{
						itemsDetailAdditions = itemsDetailAdditions + Settings.Accounts.SageL50.SiteAddressPrefix + " \r\n" + DeliveryAddress.DescriptionAndAddress + "\r\n\r\n";
					}
				}
				else if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Jobs.Count == 1 && Settings.Accounts.SageL50.InvoiceUseSiteDesc && Jobs[0].LocationAddress != null)
				{
					itemsDetailAdditions = itemsDetailAdditions + Jobs[0].LocationAddress.Description + "\r\n\r\n";
				}

				// Items flagged InMemoryDeleted are dropped so that only live items are posted;
				// the rest are then sorted by ItemOrder.
				List<TInvoiceItem> sortedInvoiceItems = new List<TInvoiceItem>(
					this.Items_IncludingDeleted.FindAll(
						delegate (TInvoiceItem o)
						{
							return !o.InMemoryDeleted;
						}));

				// List.Sort is not stable, so items sharing the same ItemOrder may be posted in
				// either order.
				sortedInvoiceItems.Sort(
					delegate (TInvoiceItem a, TInvoiceItem b)
					{
						return a.ItemOrder.CompareTo(b.ItemOrder);
					});

				int invoiceLineNumber = 1;
				// The trap skips any item whose Total is not above zero. It is switched off only
				// for a SageAccountsProvider when AllowZeroValueItemsForSalesInvoice is on and
				// DataVersion parses to 26 or more; a version that does not parse leaves the trap
				// on.
				bool sage50ZeroValueItemsTrap = true;
				Garrora.Accounting.Providers.Sage50.SageAccountsProvider sage50Provider = (provider as Garrora.Accounting.Providers.Sage50.SageAccountsProvider);
				int v26sage50MCSAsInt;
				if (sage50Provider != null)
				{
					if (Settings.Accounts.SageL50.AllowZeroValueItemsForSalesInvoice)
					{
						if (int.TryParse(sage50Provider.DataVersion.ToString(), out v26sage50MCSAsInt))
						{
							if (v26sage50MCSAsInt >= 26)
							{
								// MCS is v26 or later, do not bother with trap
								sage50ZeroValueItemsTrap = false;
							}
						}
					}
				}
				foreach (TInvoiceItem invoiceItem in sortedInvoiceItems)
				{
					// An item is posted if any of these holds: Sage product invoice, trap off,
					// positive Total, or configured Xero. So a 0.00 or negative line is skipped
					// for QuickBooks, Sage200 and service-mode Sage below the trap version; with
					// the trap on, a Total of 5.00 is posted and one of -5.00 is not.
					if ((postAsProductInvoice && provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider) || !sage50ZeroValueItemsTrap || invoiceItem.Total > 0m || Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
					{
						Garrora.Accounting.InvoiceItem aci = new Garrora.Accounting.InvoiceItem();

						// The part ref is prepended as "PartRef - description" only when the
						// configured provider's option is on and the item has a part ref. The
						// accumulated detail text, when present, goes in front followed by an
						// extra pair of line breaks.
						if (((Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.SageL50 && Settings.Accounts.SageL50.IncludePartRefInInvoiceCreditItemDescription) ||
							 (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.QuickBooks && Settings.Accounts.QuickBooks.IncludePartRefInInvoiceDescription))
							&& invoiceItem.PartRef != null && invoiceItem.PartRef != "")
						{
							if (itemsDetailAdditions != "")
							{
								aci.Description = itemsDetailAdditions + "\r\n\r\n" + invoiceItem.PartRef + " - " + invoiceItem.Description_PlainText;
							}
							else
							{
								aci.Description = invoiceItem.PartRef + " - " + invoiceItem.Description_PlainText;
							}
						}
						else if (itemsDetailAdditions != "")
						{
							aci.Description = itemsDetailAdditions + "\r\n\r\n" + invoiceItem.Description_PlainText;
						}
						else
						{
							aci.Description = invoiceItem.Description_PlainText;
						}

						// invoiceLineNumber counts posted items only, so "first" means the first
						// item that passed the filter, not the item with the lowest ItemOrder.
						if (isFirstInvoiceLine && invoiceLineNumber == 1 && Jobs.Count == 1)
						{
							// only append actual work done to first line if there is only one job on the invoice, because we cannot display the many job numbers that relate to each item
							aci.Description = Jobs[0].ActualWorkDone_PlainText + "\r\n\r\n" + aci.Description;
						}

						// Text and Description are equal at this point. The later Xero
						// unknown-part-ref step changes only Description.
						aci.Text = aci.Description;

                        if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
						{
							// Each InternalRefOption fills ExtOrderRef from a different source.
							// Any other option value leaves ExtOrderRef unset.
							if (Settings.Accounts.SageL50.InternalRefOption == Settings.Accounts.SageL50.eInternalRefOption.ItemNumber)
							{
								aci.ExtOrderRef = invoiceItem.ItemOrder.ToString();
							}
							else if (Settings.Accounts.SageL50.InternalRefOption == Settings.Accounts.SageL50.eInternalRefOption.CustomerRef)
							{
								aci.ExtOrderRef = OrderReference ?? "";
							}
							else if (Settings.Accounts.SageL50.InternalRefOption == Settings.Accounts.SageL50.eInternalRefOption.OurRef)
							{
								aci.ExtOrderRef = InvoiceReference ?? "";
							}
						}

						if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider || provider is Garrora.Accounting.Providers.Sage200.Sage200Provider)
						{
							// The nominal code follows the same company-over-item rule as
							// carriage. Null becomes an empty string, and cost centre and
							// department are added only for Sage200Provider with a non-empty code.
							if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyNominal && Company != null)
							{
								aci.NominalCode = Company.CustomerNominalCode;
							}
							else
							{
								aci.NominalCode = invoiceItem.SageNominalCode;
							}

							if (aci.NominalCode == null)
							{
								aci.NominalCode = "";
							}
							if (provider is Garrora.Accounting.Providers.Sage200.Sage200Provider && aci.NominalCode != "")
							{
								aci.NominalCode_CC = invoiceItem.Sage200CostCentre;
								aci.NominalCode_Dept = invoiceItem.Sage200Dept;
							}
						}
						else if (provider is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
						{
							Garrora.Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, invoiceItem.AccountsDepartment, aci);
						}
						else if (provider is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
						{
							Garrora.Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider, invoiceItem.AccountsDepartment, aci);
						}

						if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && postAsProductInvoice)
						{
							bool foundInStockTable = false;

							// A stock lookup happens only for a positive Total with a part ref.
							// The stock table is fetched on the first such line and then reused
							// for the rest of this call and for later calls through the ref
							// parameter.
							if (invoiceItem.Total > 0m && string.IsNullOrEmpty(invoiceItem.PartRef) == false)
							{
								if (stockRecords == null)
								{
									stockRecords = provider.GetStockRecords();
								}
								if (stockRecords.Exists(delegate (Garrora.Accounting.StockRecord o) { return o.ProductCode == invoiceItem.PartRef; }))
								{
									foundInStockTable = true;
								}
							}

							// A line whose part ref is found in the stock table takes that code.
							// Otherwise the fallback code depends on the total, whether a product
							// is linked and whether the tax rate is above zero. A line with no
							// product and no TaxCode counts as zero rated.
							if (foundInStockTable)
							{
								aci.StockCode = invoiceItem.PartRef;
							}
							else if (invoiceItem.Total == 0m)
							{
								aci.StockCode = "M";
							}
							else if (invoiceItem.Product == null)
							{
								if (invoiceItem.TaxCode != null && invoiceItem.TaxCode.TaxRate > 0M)
								{
									aci.StockCode = "S1";
								}
								else
								{
									aci.StockCode = "S2";
								}
							}
							else
							{
								aci.StockCode = "S3";
							}
						}

						if (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider)
						{
							if (invoiceItem.Product != null)
							{
								aci.StockCode = invoiceItem.Product.QBListID;
							}
						}

						if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
						{
							// An IXeroAccountsProvider line uses the part ref as its stock code
							// only when the per-connection inventory cache knows it. Otherwise,
							// when the option is on, the part ref and a space are added in front
							// of Description.
							if (string.IsNullOrEmpty(invoiceItem.PartRef) == false)
							{
								if (TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, invoiceItem.PartRef))
								{
									aci.StockCode = invoiceItem.PartRef;
								}
								else if (Settings.Accounts.Xero.IncludeUnknownPartRefInDescription)
								{
									aci.Description = invoiceItem.PartRef + " " + aci.Description;
								}
							}
						}

						if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
						{
							bool foundInventory = false;
							// For IXeroAccountsProvider, the inventory item's sales nominal code
							// wins when that option is on and a code is found. Otherwise the
							// nominal code falls back to the company or item code, which replaces
							// any value set earlier.
							if (Settings.Accounts.Xero.UseInventoryNominalCode)
							{
								String inventoryNominalCode = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventorySalesNominalCode(provider, invoiceItem.PartRef);
								if (!string.IsNullOrEmpty(inventoryNominalCode))
								{
									foundInventory = true;
									aci.NominalCode = inventoryNominalCode;
								}
							}
							if (!foundInventory)
							{
								if (Settings.Accounts.Xero.UseCompanyNominal && Company != null)
								{
									aci.NominalCode = Company.CustomerNominalCode;
								}
								else
								{
									aci.NominalCode = invoiceItem.SageNominalCode;
								}
							}
						}

						// The project link needs all of these: a positive project id,
						// SageAccountsProvider in service mode, a data version of 24 or more read
						// from the configured path, linking not disabled, and project module
						// support. If any one fails, no project is sent.
						if (invoiceItem.Sage50ProjectId > 0 && provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && !Settings.Accounts.SageL50.PostAsProductInvoice && Garrora.Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && !Settings.Accounts.SageL50.DisableProjectLink && ((Garrora.Accounting.Providers.Sage50.SageAccountsProvider)provider).ProjectModuleSupported())
						{
							// only set the sage project id for these conditions
							aci.SageProjectId = invoiceItem.Sage50ProjectId;
							aci.SageProjectRef = invoiceItem.Sage50ProjectRef;
						}

						if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider || provider is Garrora.Accounting.Providers.Sage200.Sage200Provider)
						{
							// Sage providers send the numeric tax code, and QuickBooks sends its
							// list ID; both skip items without a TaxCode.
							if (invoiceItem.TaxCode != null)
							{
								aci.TaxCode = invoiceItem.TaxCode.Code.ToString();
							}
						}
						else if (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider)
						{
							if (invoiceItem.TaxCode != null)
							{
								aci.TaxCode = invoiceItem.TaxCode.QBListID;
							}
						}
						else if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider)
						{
							bool foundInventory = false;
							// For IXeroAccountsProvider, the inventory's sales tax type wins when
							// enabled and found. Otherwise the item's Xero sales tax type is used,
							// or nothing if the item has no TaxCode.
							if (Settings.Accounts.Xero.UseInventoryTaxCode)
							{
								String inventoryTaxType = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventorySalesTaxType(provider, invoiceItem.PartRef);
								if (!string.IsNullOrEmpty(inventoryTaxType))
								{
									foundInventory = true;
									aci.TaxCode = inventoryTaxType;
								}
							}
							if (!foundInventory && invoiceItem.TaxCode != null)
							{
								aci.TaxCode = invoiceItem.TaxCode.XeroTaxTypeSales;
							}
						}

						aci.OrderQuantity = (double)invoiceItem.Quantity;
						aci.UnitPrice = Convert.ToDouble(invoiceItem.SellEachPrice);

						// NetAmount and TaxAmount come straight from the item's totals and are not
						// recomputed from quantity times price.
						aci.NetAmount = Convert.ToDouble(invoiceItem.Total);
						aci.TaxAmount = Convert.ToDouble(invoiceItem.TaxAmount);

						// if uos>1 then have to adjust either the quantity or unit price to ensure Xero does not reject it
						if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider && invoiceItem.UnitOfSale > 1)
						{
							// Example: Quantity 10, UnitOfSale 5, SellEachPrice 2.00. Quantity
							// mode sends quantity 2 at 2.00; the other mode sends quantity 10 at
							// 0.40. NetAmount keeps the item Total in both cases.
							if (Settings.Accounts.Xero.UnitOfSaleMode == Settings.Accounts.Xero.eUnitOfSalePurchaseMode.Quantity)
							{
								aci.OrderQuantity = (double)invoiceItem.Quantity / invoiceItem.UnitOfSale;
							}
							else
							{
								aci.UnitPrice = Convert.ToDouble(invoiceItem.SellEachPrice) / invoiceItem.UnitOfSale;
							}
						}

						aci.UnitOfSale = invoiceItem.UnitOfSale.ToString();
						aci.FullNetAmount = Convert.ToDouble(invoiceItem.Total);
						aci.TaxRate = Convert.ToDouble(invoiceItem.TaxRate);
						aci.DiscountAmount = Convert.ToDouble(invoiceItem.DiscountAmount);

						// UseCompanyDept makes the company's department win over the item's, for
						// SageAccountsProvider only.
						if (provider is Garrora.Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyDept && Company != null)
						{
							aci.Department = Company.AccountsDepartment.ToString();
						}
						else
						{
							aci.Department = invoiceItem.AccountsDepartment.ToString();
						}

						// As with carriage, the foreign amounts are copies of the base net and tax
						// amounts.
						if (CurrencyID != TCurrency.DefaultCurrency.ID)
						{
							// the following is only provided for other currency transactions
							aci.ForeignNetAmount = aci.FullNetAmount;
							aci.ForeignTaxAmount = aci.TaxAmount;
						}

						invoiceLineNumber++;

						accountingInvoice.Items.Add(aci);
						// Clearing the text here means the job, order and site details appear only
						// on the first posted item.
						itemsDetailAdditions = "";
					}
				}

				// add carriage as another item
				if (provider is Garrora.Accounting.Providers.Xero.IXeroAccountsProvider && Carriage > 0)
				{
					// The carriage line is added only when Carriage is positive. Its description
					// comes from a setting, and its nominal code is always the invoice's carriage
					// nominal code.
					Garrora.Accounting.InvoiceItem aci = new Garrora.Accounting.InvoiceItem();
					if (CarriageTaxCode != null)
					{
						aci.TaxCode = CarriageTaxCode.XeroTaxTypeSales;
					}
					aci.NominalCode = this.CarriageNominalCode;

					// A carriage stock code is sent only when one is configured and the inventory
					// cache recognises it.
					if (string.IsNullOrEmpty(Settings.Accounts.Xero.CarriageInventoryStockCode) == false && TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, Settings.Accounts.Xero.CarriageInventoryStockCode))
					{
						aci.StockCode = Settings.Accounts.Xero.CarriageInventoryStockCode;
					}
					aci.OrderQuantity = 1;
					aci.UnitPrice = Convert.ToDouble(Carriage);
					aci.NetAmount = Convert.ToDouble(Carriage);
					// Only this Xero carriage line sets TaxAmountNotRounded; item lines leave it
					// unset.
					aci.TaxAmountNotRounded = Convert.ToDouble(CarriageTaxAmountNotRounded);
					aci.TaxAmount = Convert.ToDouble(CarriageTaxAmount);
					aci.UnitOfSale = "1";
					aci.FullNetAmount = Convert.ToDouble(Carriage);
					aci.TaxRate = Convert.ToDouble(CarriageTaxRate);
					aci.Text = Settings.Accounts.Xero.CarriageDescription;
					aci.Description = aci.Text;

					if (CurrencyID != TCurrency.DefaultCurrency.ID)
					{
						// the following is only provided for other currency transactions
						aci.ForeignNetAmount = aci.FullNetAmount;
						aci.ForeignTaxAmount = aci.TaxAmount;
					}

					accountingInvoice.Items.Add(aci);
				}
				if (provider is Garrora.Accounting.Providers.QuickBooks.QBAccountsProvider && Carriage > 0)
				{
					TProduct productRef = null;
					// Any exception while loading the carriage product is swallowed. In that case,
					// or when CarriageProduct is not positive or the product has no list ID, the
					// invoice goes out without a carriage line.
					try
					{
						if (Settings.Accounts.QuickBooks.CarriageProduct > 0)
						{
							productRef = new TProduct(Settings.Accounts.QuickBooks.CarriageProduct, eReadOptions.AnyButDraft);
						}
					}
					catch
					{
					}
					if (productRef != null && productRef.QBListID != null && productRef.QBListID != "")
					{
						Garrora.Accounting.InvoiceItem aci = new Garrora.Accounting.InvoiceItem();
						aci.StockCode = productRef.QBListID;
						if (CarriageTaxCode != null)
						{
							aci.TaxCode = CarriageTaxCode.QBListID;
						}
						aci.OrderQuantity = 1;
						aci.UnitPrice = Convert.ToDouble(Carriage);
						aci.NetAmount = Convert.ToDouble(Carriage);
						aci.TaxAmount = Convert.ToDouble(CarriageTaxAmount);
						aci.UnitOfSale = "1";
						aci.FullNetAmount = Convert.ToDouble(Carriage);
						aci.TaxRate = Convert.ToDouble(CarriageTaxRate);
						aci.Text = "CARRIAGE";
						aci.Description = "CARRIAGE";

						if (CurrencyID != TCurrency.DefaultCurrency.ID)
						{
							// the following is only provided for other currency transactions
							aci.ForeignNetAmount = aci.FullNetAmount;
							aci.ForeignTaxAmount = aci.TaxAmount;
						}

						accountingInvoice.Items.Add(aci);
					}
				}
			}

			#endregion

			return accountingInvoice;

		}

		#endregion

		#region Friendly Name and Output Filename

		/// <summary>
		/// Supplies the base class's friendly name from this invoice's FriendlyName.
		/// </summary>
		protected override string GetObjectFriendlyName
		{
			get
			{
				return FriendlyName;
			}
		}

		public override string OutputFilename
		{
			get
			{
				// Produces names such as "Invoice 1234" from the invoice number.
				return string.Format("{0} {1}", "Invoice", InvoiceNumber);
			}
		}
		#endregion

		/// <summary>
		/// Maps to the Sage200CarriageCostCentre column. It is attached to the carriage header
		/// fields only when posting through Sage200Provider with a carriage nominal code.
		/// </summary>
		[DatabaseFieldName("Sage200CarriageCostCentre")]
		public string Sage200CarriageCostCentre
		{
			get
			{
				return _Sage200CarriageCostCentre;
			}
			set
			{
				// The new value is stored only when propertyChangeChecks allows it. Inside a
				// setter, GetCurrentMethod().Name is "set_Sage200CarriageCostCentre", and that
				// name is what afterPropertyChanged receives.
				if (propertyChangeChecks(this, _Sage200CarriageCostCentre, value, "Sage200CarriageCostCentre"))
				{
					_Sage200CarriageCostCentre = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}
	}
}
