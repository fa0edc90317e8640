/*
 * Represents a supplier purchase credit. It loads and saves the header row, the item lines,
 * documents, the delivery address and classifications, and it keeps carriage tax and total tax in
 * step as properties change. AsAccountingInvoice and AsQBOAccountingInvoice turn the record into a
 * provider-specific IInvoice, either as one summary line or as one line per item plus, for some
 * providers, a separate carriage line. CheckForAccounts then runs the configured provider's
 * pre-posting checks against that built IInvoice and reports the outcome in an
 * AccountingCheckInfo. Setting Carriage, CarriageTaxRate, CarriageTaxCodeID or RoundItemTax
 * cascades through RecalcCarriageTax and RefreshTotalTax into the stored tax total. UpdateSpecific
 * writes the header before the child rows so that they can carry its ID, and related objects are
 * read lazily and cached behind public *_CACHED flags that setters and Clear* methods reset.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Reflection;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Garrora.Accounting;


namespace Garrora.Data {
    /// <summary>
    /// Most persisted setters follow one pattern: propertyChangeChecks decides whether the change
    /// is accepted, then afterPropertyChanged runs. LoadDataSpecific fills the backing fields
    /// directly instead, so loading a row never triggers recalculation.
    /// </summary>
    public class TPurchaseCredit : TBase,
        Accounting.Interfaces.IAccountingInvoiceObject,
        Accounting.Interfaces.IAccountingObject,
        Garrora.IHasNotes,
        Garrora.IHasDocuments,
        Garrora.Interfaces.IHasClassifications,
        Garrora.Interfaces.IIsLinkable,
        Garrora.Interfaces.IHasCurrency,
        Garrora.Interfaces.IHasCompany,
        Garrora.Interfaces.IHasUserDeliveryAddress,
        Garrora.Interfaces.IObjectLinkDescription,
        Garrora.Interfaces.IIsGenericSearchable,
        Garrora.Interfaces.IPrintable,
        Garrora.Interfaces.IHasJobSheets,
        Garrora.Interfaces.IHasCalls,
        Garrora.Interfaces.IHasPurchaseInvoices,
        Garrora.Interfaces.IHasPurchaseOrders,
        Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2,
        Garrora.Interfaces.IHasPCNCalculatedFields {
        #region IAccountingObject membership

        /// <summary>
        /// QBOAccountsProvider instances go straight to AsQBOAccountingInvoice. For every other
        /// provider the header is filled first, then the invoice and delivery addresses, then
        /// currency and carriage, and finally either one summary line or one line per live item.
        /// Some branches test the type of the provider object and others test the configured
        /// Garrora.Settings.Accounts.Provider, so both are in play when tracing which branch runs.
        /// </summary>
        public Garrora.Accounting.Interfaces.IInvoice AsAccountingInvoice(Garrora.Accounting.Interfaces.IAccountsProvider provider) {
            if (provider is Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider)
                return this.AsQBOAccountingInvoice(provider);
            // Loaded once here so the summary-line branch can map the supplier's numeric
            // GeneralVATCode to QBListID or XeroTaxTypePurchases without re-reading the list for
            // each provider test.
            List<TTaxCode> taxCodes = TTaxCode.GetList();
            Accounting.Interfaces.IInvoice ai_pc = provider.CreatePurchaseCredit();

            ai_pc.InvoiceNumber = this.CreditRef;
            // This is a starting value only. Just the Sage50/Sage200 branch below replaces it,
            // using the supplier's GeneralVATCode.
            ai_pc.GlobalTaxCode = "1";
            // CreditDate is nullable. When it is null, InvoiceDate keeps whatever value the
            // provider object was created with.
            if (this.CreditDate != null) ai_pc.InvoiceDate = (DateTime)this.CreditDate;
            ai_pc.GlobalDetails = this.AccountsDescription;
            // Without a Company, no name, account reference or contact ID is set, and AccountRef
            // is normalised to an empty string further down.
            if (this.Company != null) {
                ai_pc.Name = this.Company.DisplayName;
                // For Xero the contact is matched either by account number or by display name, as
                // chosen by MatchContactByAccountNumber. The number used is the company's
                // CustomerAccountCode, the same field CompanyAccountCode returns under the Xero
                // setting, not SupplierAccountCode.
                if (provider is Accounting.Providers.Xero.IXeroAccountsProvider) {
                    if (Garrora.Settings.Accounts.Xero.MatchContactByAccountNumber) {
                        // The contact GUID is resolved from the AccountsCache here only when
                        // contact caching is on. With DoNotCache, CheckForAccountsXero fetches the
                        // contact ID live instead.
                        if (Garrora.Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                            ((Accounting.Providers.XeroShared.IXeroCreditNote)ai_pc).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForAccountRef(provider, this.Company.CustomerAccountCode);
                        ai_pc.AccountRef = this.Company.CustomerAccountCode;
                    } else {
                        if (Garrora.Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                            ((Accounting.Providers.XeroShared.IXeroCreditNote)ai_pc).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForContactName(provider, this.Company.DisplayName);
                        ai_pc.ContactName = this.Company.DisplayName;
                    }
                } else if (provider is Accounting.Providers.Sage50.SageAccountsProvider
                    || provider is Accounting.Providers.Sage200.Sage200Provider) { //??? Is this sensible to do here?  This is a specific provider matter...???
                    // Sage providers identify the supplier by SupplierAccountCode. This is the
                    // value that the Sage50 and Sage200 checks test for being blank or longer than
                    // eight characters.
                    ai_pc.AccountRef = this.Company.SupplierAccountCode;
                    ai_pc.GlobalTaxCode = this.Company.GeneralVATCode.ToString();
                }
            }
            // Normalised to an empty string so later checks can compare it with "" and read its
            // Length. A company with no account code also ends up here.
            if (ai_pc.AccountRef == null) ai_pc.AccountRef = "";

            // The invoice address goes in with the final flag false, and the delivery block below
            // repeats the pattern with true. One addressLinesCounter variable is passed by ref
            // through all five calls of a block, so the helper can advance it from line to line.
            if (this.Address != null) {
                // The Sage50 provider takes its five lines through the AddressMapping_SageLine1..5
                // settings, so any of Line1-3, County, Town or Postcode can land in any slot.
                // Other providers get Line1, Line2, Line3, Town and Postcode in that fixed order
                // and never receive County.
                if (provider is Accounting.Providers.Sage50.SageAccountsProvider) {
                    int addressLinesCounter = 1;
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50AddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine1), ref addressLinesCounter, false);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50AddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine2), ref addressLinesCounter, false);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50AddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine3), ref addressLinesCounter, false);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50AddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine4), ref addressLinesCounter, false);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50AddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine5), ref addressLinesCounter, false);
                } else {
                    int addressLinesCounter = 1;
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.Address.Line1, ref addressLinesCounter, false);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.Address.Line2, ref addressLinesCounter, false);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.Address.Line3, ref addressLinesCounter, false);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.Address.Town, ref addressLinesCounter, false);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.Address.Postcode, ref addressLinesCounter, false);
                }
            }

            // Same layout as the invoice address. For Sage50 the values are read from
            // DeliveryAddress through populateSage50DeliveryAddressField.
            if (this.DeliveryAddress != null) {
                if (provider is Accounting.Providers.Sage50.SageAccountsProvider) {
                    int addressLinesCounter = 1;
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50DeliveryAddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine1), ref addressLinesCounter, true);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50DeliveryAddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine2), ref addressLinesCounter, true);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50DeliveryAddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine3), ref addressLinesCounter, true);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50DeliveryAddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine4), ref addressLinesCounter, true);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, populateSage50DeliveryAddressField(Garrora.Settings.Accounts.SageL50.AddressMapping_SageLine5), ref addressLinesCounter, true);
                } else {
                    int addressLinesCounter = 1;
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.DeliveryAddress.Line1, ref addressLinesCounter, true);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.DeliveryAddress.Line2, ref addressLinesCounter, true);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.DeliveryAddress.Line3, ref addressLinesCounter, true);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.DeliveryAddress.Town, ref addressLinesCounter, true);
                    Garrora.Data.TInvoice.AddIInvoiceAddressLine(ai_pc, this.DeliveryAddress.Postcode, ref addressLinesCounter, true);
                }
            }

            // The Sage50 provider always receives the currency's SageID, even for the default
            // currency. The ISO code below is set only for Sage200 and Xero, and only when the
            // credit is in a non-default currency.
            if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                ai_pc.ForeignCurrencyCode = this.Currency.SageID.ToString();
            if (this.CurrencyID != TCurrency.DefaultCurrency.ID) {
                if (provider is Accounting.Providers.Sage200.Sage200Provider)
                    ai_pc.ForeignCurrencyCode = this.Currency.ISOCODEA;
                else if (provider is Accounting.Providers.Xero.IXeroAccountsProvider)
                    ai_pc.ForeignCurrencyCode = this.Currency.ISOCODEA;
                // ForeignRate comes from the record's own ExchangeRate. The one exception is the
                // Xero setting with UseXeroExchangeRates on, where the rate is left unset.
                if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Xero) {
                    if (!Garrora.Settings.Accounts.Xero.UseXeroExchangeRates) ai_pc.ForeignRate = Convert.ToDouble(this.ExchangeRate);
                } else ai_pc.ForeignRate = Convert.ToDouble(this.ExchangeRate);
            }

            // Carriage travels as header fields only for the Sage providers. Xero gets its own
            // carriage line after the item loop, and QBO builds one in AsQBOAccountingInvoice.
            if (provider is Accounting.Providers.Sage50.SageAccountsProvider || provider is Accounting.Providers.Sage200.Sage200Provider) {
                ai_pc.CarriageNet = Convert.ToDouble(this.Carriage);
                // With Sage50's UseCompanyNominal on and a supplier present, the supplier's
                // nominal replaces the credit's CarriageNominalCode, so carriage posts to the same
                // nominal the item lines use under that setting.
                if (provider is Accounting.Providers.Sage50.SageAccountsProvider && Garrora.Settings.Accounts.SageL50.UseCompanyNominal && this.Company != null) {
                    ai_pc.CarriageNominalCode = this.Company.SupplierNominalCode;
                } else {
                    ai_pc.CarriageNominalCode = this.CarriageNominalCode;
                }

                // The Sage200 cost centre and department are attached only when a carriage nominal
                // is present. CheckForAccountsSage200 passes all three values together to
                // NominalExists.
                if (provider is Accounting.Providers.Sage200.Sage200Provider
                    && ai_pc.CarriageNominalCode != null && ai_pc.CarriageNominalCode != "") {
                    ai_pc.CarriageNominalCode_CC = this.Sage200CarriageCostCentre;
                    ai_pc.CarriageNominalCode_Dept = this.Sage200CarriageDept;
                }

                ai_pc.CarriageTax = Convert.ToDouble(this.CarriageTaxAmount);
                // Empty when no carriage tax code is set or none could be read. Both Sage checks
                // look this value up and report carriageVatCodeNotFound on a miss; the Sage50
                // check adds a "T" prefix first.
                ai_pc.CarriageTaxCode = this.CarriageTaxCode == null ? string.Empty : this.CarriageTaxCode.Code.ToString();
                // The foreign amounts are plain copies of the base figures, because the record
                // holds a single set of amounts, all in its own currency.
                if (this.CurrencyID != TCurrency.DefaultCurrency.ID) {
                    ai_pc.CarriageForeignNetAmount = ai_pc.CarriageNet;
                    ai_pc.CarriageForeignTaxAmount = ai_pc.CarriageTax;
                }
            }
            if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200) {
                ai_pc.InvoiceNumber = this.CreditRef.ToString();
            }
            // Summary mode posts the whole credit as one line when the provider's
            // PostPCAsSingleItem setting is on. Only the Sage50 and Xero providers are tested
            // here; every other provider falls through to per-item lines.
            if (
                (Garrora.Settings.Accounts.SageL50.PostPCAsSingleItem && provider is Accounting.Providers.Sage50.SageAccountsProvider) ||
                (Garrora.Settings.Accounts.Xero.PostPCAsSingleItem && provider is Accounting.Providers.Xero.IXeroAccountsProvider)
            ) {
                Accounting.InvoiceItem invItem = new Accounting.InvoiceItem();
                invItem.OrderQuantity = 1;

                if (provider is Accounting.Providers.Xero.IXeroAccountsProvider) {
                    // For Xero the line carries the full net total including carriage, since Xero
                    // gets no carriage header fields. Example: items netting 100 with carriage 10
                    // give Xero a unit price of 110, while Sage50 gets 100 here plus CarriageNet
                    // 10 from the header.
                    invItem.UnitPrice = Convert.ToDouble(this.TotalNettCalculated);//must be net
                    invItem.FullNetAmount = Convert.ToDouble(this.TotalNettCalculated);
                    invItem.NetAmount = Convert.ToDouble(this.TotalNettCalculated);
                    invItem.TaxAmount = Convert.ToDouble(TotalTaxCalculated);//in Xero mode, the carriage tax must still show up in the tax amount
                } else {
                    // TotalNettCalculated already includes Carriage. It is taken off here so that
                    // carriage is not counted twice against the CarriageNet header field, and the
                    // tax is reduced by CarriageTaxAmount in the same way.
                    invItem.UnitPrice = Convert.ToDouble(this.TotalNettCalculated - this.Carriage);//must be net
                    invItem.FullNetAmount = Convert.ToDouble(this.TotalNettCalculated - this.Carriage);//must be net
                    invItem.NetAmount = Convert.ToDouble(this.TotalNettCalculated - this.Carriage);
                    invItem.TaxAmount = Convert.ToDouble(this.TotalTaxCalculated - this.CarriageTaxAmount);
                }

                invItem.UnitOfSale = "1";
                if (this.CurrencyID != TCurrency.DefaultCurrency.ID) {
                    invItem.ForeignNetAmount = invItem.FullNetAmount;
                    invItem.ForeignTaxAmount = invItem.TaxAmount;
                }
                invItem.Description = this.AccountsDescription;
                invItem.Text = invItem.Description;
                invItem.ExtOrderRef = this.OurRef;

                // The supplier's department, nominal and tax code act as defaults for the summary
                // line. The item-based blocks below may replace the nominal and the department
                // when all items agree on a single value.
                if (this.Company != null) {
                    invItem.Department = this.Company.AccountsDepartment.ToString();
                    if (provider is Accounting.Providers.Xero.XeroAccountsProvider) {
                        Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, this.Company.AccountsDepartment, invItem);
                    } else if (provider is Accounting.Providers.Xero2.Xero2AccountsProvider) {
                        Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Accounting.Providers.Xero2.Xero2AccountsProvider, this.Company.AccountsDepartment, invItem);
                    }
                    invItem.NominalCode = this.Company.SupplierNominalCode;
                    invItem.NominalCode_CC = this.Company.Sage200PurchaseCostCentre;
                    invItem.NominalCode_Dept = this.Company.Sage200PurchaseDept;
                    if (provider is Accounting.Providers.Sage50.SageAccountsProvider) {
                        invItem.TaxCode = this.Company.GeneralVATCode.ToString();
                    } else if (provider is Accounting.Providers.QuickBooks.QBAccountsProvider) {
                        // Maps the supplier's numeric GeneralVATCode to the provider's own tax
                        // identifier. If no TTaxCode has that code, TaxCode stays unset.
                        TTaxCode tc = taxCodes.Find(delegate(TTaxCode o) {
                            return o.Code == Company.GeneralVATCode;
                        });
                        if (tc != null) invItem.TaxCode = tc.QBListID;
                    } else if (provider is Accounting.Providers.Xero.IXeroAccountsProvider) {
                        TTaxCode tc = taxCodes.Find(delegate(TTaxCode o) {
                            return o.Code == Company.GeneralVATCode;
                        });
                        if (tc != null) invItem.TaxCode = tc.XeroTaxTypePurchases;
                    }
                }

                // When the supplier nominal is not forced, the summary line takes the item nominal
                // only if exactly one distinct non-empty SageNominalCode exists across the live
                // items. Example: items with 5000, 5000 and an empty code give 5000, while 5000
                // and 5010 leave the supplier nominal set above.
                if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50 && !Garrora.Settings.Accounts.SageL50.UseCompanyNominal
                    || (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Xero && !Garrora.Settings.Accounts.Xero.UseCompanyNominal)) {
                    List<string> uniqueNominals = new List<string>();
                    foreach (TPurchaseCreditItem item in this.Items) {
                        if (item.SageNominalCode != null && item.SageNominalCode != "" &&
                            !uniqueNominals.Contains(item.SageNominalCode)) uniqueNominals.Add(item.SageNominalCode);
                    }
                    if (uniqueNominals.Count == 1) {
                        invItem.NominalCode = uniqueNominals[0];
                    }
                }

                // Departments follow the same single-value rule, but here zero counts as a
                // department. Items with departments 0 and 3 therefore count as two values and
                // keep the supplier department. Under the Xero setting this block runs with no
                // department option consulted.
                if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50 && !Garrora.Settings.Accounts.SageL50.UseCompanyDept
                    || Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Xero) {
                    List<int> uniqueDepts = new List<int>();
                    foreach (TPurchaseCreditItem item in this.Items) {
                        if (!uniqueDepts.Contains(item.AccountsDepartment)) uniqueDepts.Add(item.AccountsDepartment);
                    }
                    if (uniqueDepts.Count == 1) {
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider) {
                            invItem.Department = uniqueDepts[0].ToString();
                        } else if (provider is Accounting.Providers.Xero.XeroAccountsProvider) {
                            Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, uniqueDepts[0], invItem);
                        } else if (provider is Accounting.Providers.Xero2.Xero2AccountsProvider) {
                            Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Accounting.Providers.Xero2.Xero2AccountsProvider, uniqueDepts[0], invItem);
                        }
                    }
                }

                // Project links need Sage50 data version 24 or later, the project link not
                // disabled, and the project module supported. The cast relies on the provider
                // object being a SageAccountsProvider whenever the configured provider is SageL50.
                if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50 && Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Garrora.Settings.Accounts.SageL50.Path) >= 24
                        && !Garrora.Settings.Accounts.SageL50.DisableProjectLink
                        && ((Accounting.Providers.Sage50.SageAccountsProvider)provider).ProjectModuleSupported()) {
                    // Distinct projects are keyed on the pair of project ID and cost code, and the
                    // ref is taken from the first item with that pair. Only when exactly one pair
                    // exists is it copied to the summary line. Items with neither a positive ID
                    // nor a ref are ignored.
                    List<Tuple<int, string, string>> uniqueProjs = new List<Tuple<int, string, string>>();
                    foreach (var ii in Items) {
                        if (ii.Sage50ProjectId > 0 || !string.IsNullOrEmpty(ii.Sage50ProjectRef)) {
                            if (!uniqueProjs.Exists(o => o.Item1 == ii.Sage50ProjectId && o.Item2 == ii.Sage50ProjectCostCode))
                                uniqueProjs.Add(new Tuple<int, string, string>(ii.Sage50ProjectId, ii.Sage50ProjectCostCode, ii.Sage50ProjectRef));
                        }
                    }
                    if (uniqueProjs.Count == 1) {
                        invItem.SageProjectId = uniqueProjs[0].Item1;
                        invItem.SageProjectRef = uniqueProjs[0].Item3;
                        invItem.SageProjectCostCode = uniqueProjs[0].Item2;
                    }
                }

                ai_pc.Items.Add(invItem);
            } else { //normal mode LINE ITEMS (TA work straight out, CARRIAGE ITEM for Xero)
                //!!! ITEM LINES

                //Applying list sorting by item order...
                List<TPurchaseCreditItem> sortedList = new List<TPurchaseCreditItem>(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted));
                // Live items are sorted by ItemOrder so that the posted lines follow the on-screen
                // order. List.Sort is not stable, so items with equal ItemOrder may come out in
                // either order.
                sortedList.Sort(delegate(TPurchaseCreditItem a, TPurchaseCreditItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });

                foreach (TPurchaseCreditItem item in sortedList) {
                    // Lines with zero or negative net are skipped, except when the configured
                    // provider is Xero, in which case every live line is posted.
                    if (item.TotalNett > 0 || Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Xero) {
                        Accounting.InvoiceItem invItem = new Accounting.InvoiceItem();

                        invItem.ExtOrderRef = this.OurRef;

                        // Sage50 can prefix the part reference. For example, part "AB12" with
                        // description "Bolt" becomes "AB12 - Bolt".
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider
                            && Garrora.Settings.Accounts.SageL50.IncludePartRefInInvoiceCreditItemDescription
                            && item.PartReference != null && item.PartReference != "")
                            invItem.Description = item.PartReference + " - " + item.Description_PlainText;
                        else
                            invItem.Description = item.Description_PlainText;

                        invItem.Text = invItem.Description;
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider
                            || provider is Accounting.Providers.Sage200.Sage200Provider) {
                            // Nominal order for the Sage providers: the supplier nominal when
                            // Sage50 UseCompanyNominal is on and a supplier exists, otherwise the
                            // item's own. A null nominal becomes "" so the Sage200 test below and
                            // the later checks can compare with an empty string.
                            if (provider is Accounting.Providers.Sage50.SageAccountsProvider
                                && Garrora.Settings.Accounts.SageL50.UseCompanyNominal && this.Company != null)
                                invItem.NominalCode = this.Company.SupplierNominalCode;
                            else
                                invItem.NominalCode = item.SageNominalCode;
                            if (invItem.NominalCode == null) invItem.NominalCode = "";

                            if (provider is Accounting.Providers.Sage200.Sage200Provider && invItem.NominalCode != "") {
                                invItem.NominalCode_CC = item.Sage200CostCentre;
                                invItem.NominalCode_Dept = item.Sage200Dept;
                            }
                        }
                        // Xero tracking carries the item's department through a helper specific to
                        // each Xero provider class. The same calls are used for the summary line
                        // above.
                        if (provider is Accounting.Providers.Xero.XeroAccountsProvider) {
                            Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, item.AccountsDepartment, invItem);
                        } else if (provider is Accounting.Providers.Xero2.Xero2AccountsProvider) {
                            Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Accounting.Providers.Xero2.Xero2AccountsProvider, item.AccountsDepartment, invItem);
                        }
                        // A part reference becomes the Xero stock code only if the cached
                        // inventory already knows it. Otherwise, when
                        // IncludeUnknownPartRefInDescription is on, the reference is put in front
                        // of the description with a space, e.g. "AB12 Bolt".
                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider && !String.IsNullOrEmpty(item.PartReference)) {
                            if (TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, item.PartReference)) {
                                invItem.StockCode = item.PartReference;
                            } else if (Garrora.Settings.Accounts.Xero.IncludeUnknownPartRefInDescription) {
                                invItem.Description = item.PartReference + " " + invItem.Description;
                            }
                        }

                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider) { //not sure if this is appropriate in other providers...
                            // Xero nominal order: first the inventory purchase nominal for the
                            // part, when UseInventoryNominalCode is on and a non-empty code is
                            // found. Next comes the supplier nominal when UseCompanyNominal is on,
                            // and last the item's SageNominalCode.
                            bool done = false;
                            if (Garrora.Settings.Accounts.Xero.UseInventoryNominalCode) {
                                string nc = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventoryPurchaseNominalCode(provider, item.PartReference);
                                if (!String.IsNullOrEmpty(nc)) {
                                    done = true;
                                    invItem.NominalCode = nc;
                                }
                            }
                            if (!done) {
                                if (Garrora.Settings.Accounts.Xero.UseCompanyNominal && this.Company != null)
                                    invItem.NominalCode = this.Company.SupplierNominalCode;
                                else
                                    invItem.NominalCode = item.SageNominalCode;
                            }
                        }

                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider || provider is Accounting.Providers.Sage200.Sage200Provider) {
                            if (item.TaxCode != null)
                                invItem.TaxCode = item.TaxCode.Code.ToString();
                        }
                        // The Xero tax type follows the same order: the inventory purchase tax
                        // type first when enabled and found, otherwise the item tax code's
                        // XeroTaxTypePurchases. With neither, TaxCode stays unset.
                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider) {
                            bool done = false;
                            if (Garrora.Settings.Accounts.Xero.UseInventoryTaxCode) {
                                string tc = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventoryPurchaseTaxType(provider, item.PartReference);
                                if (!String.IsNullOrEmpty(tc)) {
                                    done = true;
                                    invItem.TaxCode = tc;
                                }
                            }
                            if (!done) {
                                if (item.TaxCode != null)
                                    invItem.TaxCode = item.TaxCode.XeroTaxTypePurchases;
                            }
                        }

                        invItem.OrderQuantity = (double)item.Quantity;
                        // Xero receives a unit price net of the line discount. For example,
                        // PriceEach 10 with Discount 15 gives 10 × 0.85 = 8.5. Other providers get
                        // the undiscounted price together with DiscountAmount.
                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider) {
                            invItem.UnitPrice = Convert.ToDouble(item.PriceEach * (1 - item.Discount / 100));
                        }
                        else {
                            invItem.UnitPrice = Convert.ToDouble(item.PriceEach);
                        }
                        invItem.NetAmount = Convert.ToDouble(item.TotalNett);
                        invItem.TaxAmount = Convert.ToDouble(item.TaxAmount);
                        // For Xero with a UnitOfPurchase above 1, either the quantity or the unit
                        // price is divided by it, depending on UnitOfPurchaseMode. Example:
                        // Quantity 12 with UnitOfPurchase 6 becomes quantity 2 in Quantity mode;
                        // in the other mode the quantity stays 12 and the unit price is divided by
                        // 6.
                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider && item.UnitOfPurchase > 1) {
                            if (Garrora.Settings.Accounts.Xero.UnitOfPurchaseMode == Settings.Accounts.Xero.eUnitOfSalePurchaseMode.Quantity)
                                invItem.OrderQuantity = (double)item.Quantity / item.UnitOfPurchase;
                            else
                                invItem.UnitPrice = Convert.ToDouble(invItem.UnitPrice) / item.UnitOfPurchase;
                        }
                        invItem.UnitOfSale = item.UnitOfPurchase.ToString();
                        invItem.FullNetAmount = Convert.ToDouble(item.TotalNett);
                        invItem.TaxRate = Convert.ToDouble(item.TaxRate);
                        invItem.DiscountAmount = Convert.ToDouble(item.DiscountAmount);
                        // Department is the supplier's when Sage50 UseCompanyDept is on and a
                        // supplier exists, otherwise the item's. It is written as a number string
                        // for every provider.
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider && Garrora.Settings.Accounts.SageL50.UseCompanyDept && this.Company != null)
                            invItem.Department = this.Company.AccountsDepartment.ToString();
                        else {
                            invItem.Department = item.AccountsDepartment.ToString();
                        }
                        if (CurrencyID != TCurrency.DefaultCurrency.ID) {
                            invItem.ForeignNetAmount = invItem.FullNetAmount;
                            invItem.ForeignTaxAmount = invItem.TaxAmount;
                        }
                        // When the item has a positive project ID, that ID and the project ref are
                        // copied to the line. The project cost code is copied whenever project
                        // linking is active, even without a project ID.
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider && Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Garrora.Settings.Accounts.SageL50.Path) >= 24
                            && !Garrora.Settings.Accounts.SageL50.DisableProjectLink
                            && ((Accounting.Providers.Sage50.SageAccountsProvider)provider).ProjectModuleSupported()) {
                            if (item.Sage50ProjectId > 0) {
                                invItem.SageProjectId = item.Sage50ProjectId;
                                invItem.SageProjectRef = item.Sage50ProjectRef;
                            }
                            invItem.SageProjectCostCode = item.Sage50ProjectCostCode;
                        }

                        ai_pc.Items.Add(invItem);
                    }

                }

                //xero carriage tax
                if (provider is Accounting.Providers.Xero.IXeroAccountsProvider && Carriage > 0) {
                    // Xero gets carriage as its own final line, built only when Carriage is above
                    // zero. The line uses the credit's CarriageNominalCode, and it uses the
                    // configured CarriageInventoryStockCode only when the cached inventory
                    // contains that code.
                    Accounting.InvoiceItem invItem = new Accounting.InvoiceItem();
                    if (CarriageTaxCode != null)
                        invItem.TaxCode = CarriageTaxCode.XeroTaxTypePurchases;
                    invItem.NominalCode = this.CarriageNominalCode;
                    if (!String.IsNullOrEmpty(Garrora.Settings.Accounts.Xero.CarriageInventoryStockCode)) {
                        if (TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, Garrora.Settings.Accounts.Xero.CarriageInventoryStockCode)) {
                            invItem.StockCode = Garrora.Settings.Accounts.Xero.CarriageInventoryStockCode;
                        }
                    }
                    invItem.OrderQuantity = 1;
                    invItem.UnitPrice = Convert.ToDouble(this.Carriage);
                    invItem.NetAmount = Convert.ToDouble(this.Carriage);
                    invItem.TaxAmountNotRounded = Convert.ToDouble(this.CarriageTaxAmountNotRounded);
                    invItem.TaxAmount = Convert.ToDouble(this.CarriageTaxAmount);
                    invItem.UnitOfSale = "1";
                    invItem.FullNetAmount = Convert.ToDouble(this.Carriage);
                    invItem.TaxRate = Convert.ToDouble(this.CarriageTaxRate);
                    invItem.Text = Garrora.Settings.Accounts.Xero.CarriageDescription;
                    invItem.Description = invItem.Text;
                    if (CurrencyID != TCurrency.DefaultCurrency.ID) {
                        invItem.ForeignNetAmount = invItem.FullNetAmount;
                        invItem.ForeignTaxAmount = invItem.TaxAmount;
                    }
                    ai_pc.Items.Add(invItem);
                }
            }
            return ai_pc;
        }


        /// <summary>
        /// Maps a configured address-field choice to the matching value of the invoice address. An
        /// enum value without a case gives an empty string. The caller has already checked Address
        /// for null.
        /// </summary>
        private string populateSage50AddressField(Garrora.Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField) {
            switch (garroraAddressField) {
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Line1:
                    return this.Address.Line1;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Line2:
                    return this.Address.Line2;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Line3:
                    return this.Address.Line3;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.County:
                    return this.Address.County;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Town:
                    return this.Address.Town;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
                    return this.Address.Postcode;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Works like populateSage50AddressField but reads DeliveryAddress, which its caller has
        /// already checked for null.
        /// </summary>
        private string populateSage50DeliveryAddressField(Garrora.Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField) {
            switch (garroraAddressField) {
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Line1:
                    return this.DeliveryAddress.Line1;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Line2:
                    return this.DeliveryAddress.Line2;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Line3:
                    return this.DeliveryAddress.Line3;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.County:
                    return this.DeliveryAddress.County;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Town:
                    return this.DeliveryAddress.Town;
                case Garrora.Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
                    return this.DeliveryAddress.Postcode;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Dispatches on the configured Settings provider rather than on the type of ap. It returns
        /// a new AccountingCheckInfo whose ErrorCode is integrationNotEnabled, unknownProvider, or
        /// whatever the provider-specific check set. Some checks write back into accountsInvoice,
        /// such as AccountRef or ContactId, so callers see those changes on the object they passed
        /// in.
        /// </summary>
        public TInvoice.AccountingCheckInfo CheckForAccounts(Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice, Accounting.CheckStuff checkStuff) {
            TInvoice.AccountingCheckInfo retAcctCheckInfo = new TInvoice.AccountingCheckInfo();
            if (!Garrora.Settings.Accounts.EnableAccountsIntegration) {
                retAcctCheckInfo.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.integrationNotEnabled;
            } else if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50) {
                CheckForAccountsSageL50(retAcctCheckInfo, ap, accountsInvoice, checkStuff);
            } else if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200) {
                CheckForAccountsSage200(retAcctCheckInfo, ap, accountsInvoice);
            } else if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Xero) {
                // ap is converted with as, so a provider object that is not an
                // IXeroAccountsProvider reaches CheckForAccountsXero as null.
                CheckForAccountsXero(retAcctCheckInfo, ap as Accounting.Providers.Xero.IXeroAccountsProvider, accountsInvoice);
            } else if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.QBO) {
                // The QBO checks live on TPurchaseInvoice and are shared with purchase invoices.
                // Items are passed as TBase, and the single-item choice comes from
                // PostPurchaseCreditAsSingleItem.
                TPurchaseInvoice.CheckForAccountsQBO(retAcctCheckInfo, (Accounting.Providers.QuickBooksOnline.QBOAccountsProvider)ap,
                    (Accounting.Providers.QuickBooksOnline.QBOPurchaseCredit)accountsInvoice, this.Items.ConvertAll(o => (TBase)o), this.Company, this.Carriage,
                    this.CarriageTaxCode, Garrora.Settings.Accounts.QBO.PostPurchaseCreditAsSingleItem, checkStuff);
            } else {
                retAcctCheckInfo.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.unknownProvider;
            }
            return retAcctCheckInfo;
        }

        /// <summary>
        /// First names the supplier and finds its QBO ID. It then builds an analysis container with
        /// one entry per live item plus one for carriage, and lets
        /// QBOItemAnalyser.ProcessItems_PURCHASE work through that container. Lines are created
        /// from the analysis only afterwards, because building them reads each entry's
        /// ProductLinkStatus, Nominal and StockID back.
        /// </summary>
        public Accounting.Interfaces.IInvoice AsQBOAccountingInvoice(Accounting.Interfaces.IAccountsProvider ap) {
            Accounting.Providers.QuickBooksOnline.QBOAccountsProvider pr = ap as Accounting.Providers.QuickBooksOnline.QBOAccountsProvider;


            List<TTaxCode> taxCodes = TTaxCode.GetList();
            Accounting.Interfaces.IInvoice ai_pc = pr.CreatePurchaseCredit();


            if (this.CreditDate != null) ai_pc.InvoiceDate = (DateTime)this.CreditDate;

            // Unlike the general path, the rate and the ISO currency code are always set here,
            // even for the default currency.
            ai_pc.ForeignRate = Convert.ToDouble(this.ExchangeRate);
            if (this.Company != null) {
                ai_pc.Name = this.Company.DisplayName;
                if (pr != null) {
                    // The name sent to QBO comes from QBOAccountsProvider.GetCompanyName and
                    // replaces the DisplayName set just before. The supplier ID comes from the
                    // cache when EnableCache is on; otherwise it is fetched and converted only
                    // when the fetch returns a non-empty string.
                    string comName = Accounting.Providers.QuickBooksOnline.QBOAccountsProvider.GetCompanyName(this.Company);
                    ai_pc.Name = comName;
                    if (Garrora.Settings.Accounts.QBO.EnableCache) {
                        ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)ai_pc).SupplierId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactIdForContactName(pr, comName);
                    } else {
                        string supID = pr.GetSupplierID(comName);
                        if (!string.IsNullOrEmpty(supID)) {
                            ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)ai_pc).SupplierId = Convert.ToInt32(supID);
                        }
                    }
                }
            }

            ai_pc.ForeignCurrencyCode = this.Currency.ISOCODEA;

            // Here the credit reference goes into OrderNumber, while the general path puts it into
            // InvoiceNumber.
            ai_pc.OrderNumber = this.CreditRef;

            //Applying list sorting by item order...
            List<TPurchaseCreditItem> sortedList = new List<TPurchaseCreditItem>(this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted));
            // Sorted by ItemOrder, like the general path. The same sorted list drives both the
            // analysis entries and the lines below.
            sortedList.Sort(delegate(TPurchaseCreditItem a, TPurchaseCreditItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });

            ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)ai_pc).Analysis = new Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.AnalysisContainer();
            foreach (TPurchaseCreditItem item in sortedList) {
                // Each analysis entry is keyed by the item's database ID with the carriage flag
                // false. The line loop uses that ID to find the entry again.
                Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item analItem = new Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item(item.ID, false);

                analItem.ProductCode = item.PartReference;
                analItem.Description = item.Description_PlainText.Trim();
                analItem.Nominal = item.SageNominalCode;
                ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)ai_pc).Analysis.Items.Add(analItem);
            }
            if (Carriage > 0) {
                // Carriage is represented by an entry with ID -1 and the carriage flag set.
                // Depending on ExpenseUseSalesProductCodeForCarriage, it carries either the
                // configured product code and description or the credit's carriage nominal.
                Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item carriageItem = new Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item(-1, true);
                if (Garrora.Settings.Accounts.QBO.ExpenseUseSalesProductCodeForCarriage) {
                    carriageItem.ProductCode = Garrora.Settings.Accounts.QBO.CarriageProductOrService_ProductCode;
                    carriageItem.Description = Garrora.Settings.Accounts.QBO.CarriageProductOrService_Desc;
                } else {
                    carriageItem.Nominal = this.CarriageNominalCode;
                }
                ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)ai_pc).Analysis.Items.Add(carriageItem);
            }
            Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.ProcessItems_PURCHASE(ap as Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider, ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)ai_pc).Analysis);

            bool includePartRefInInvoiceCreditPostedPurchaseCreditItems = Garrora.Settings.Accounts.QBO.IncludePartRefInDesc; //decide if we will include PartRef or not

            // Single-item mode hands over to _AsQBOAccountingPC_SingleItem, which reads the first
            // analysis entry and the same tax-code list.
            if (Garrora.Settings.Accounts.QBO.PostPurchaseCreditAsSingleItem) {
                ai_pc.Items.Add(this._AsQBOAccountingPC_SingleItem(pr, ai_pc, taxCodes));
            } else {
                //!!! normal mode ITEM LINES
                int nominalLineNumber = 1;
                foreach (TPurchaseCreditItem item in sortedList) //this is an ordered list!!!
                {
                    // Looks up this item's processed analysis entry by the item's ID.
                    Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item analItem = ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)ai_pc).Analysis.Items.Find(delegate(Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item o) { return o.ItemID == item.ID; });


                    Accounting.InvoiceItem ii;
                    // A FoundByNominal status gives an account-based line posting to
                    // analItem.Nominal. Any other status gives an item-based line that references
                    // the resolved StockID.
                    if (analItem.ProductLinkStatus == Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.eProductLinkStatus.FoundByNominal) {
                        ii = new Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem();
                        ((Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem)ii).Account = analItem.Nominal;
                    } else {
                        ii = new Accounting.Providers.QuickBooksOnline.QBOItemBasedPurchaseItem();
                        ii.StockId = Convert.ToInt32(analItem.StockID);
                    }

                    if (includePartRefInInvoiceCreditPostedPurchaseCreditItems && !String.IsNullOrEmpty(item.PartReference))
                        ii.Description = item.PartReference + " - " + item.Description_PlainText;
                    else
                        ii.Description = item.Description_PlainText;
                    if (item.TaxCode != null) {
                        ii.TaxCode = item.TaxCode.QBOPurchaseTaxCodeID;
                        ((Accounting.Providers.QuickBooksOnline.QBOPurchaseItem)ii).TaxRateID = item.TaxCode.QBOPurchaseTaxRateID;
                        // Besides the QBO purchase tax code and tax-rate IDs, a tax code flagged
                        // DRC marks the line IsDRC.
                        if (item.TaxCode.DRC) {
                            ((Accounting.Providers.QuickBooksOnline.QBOPurchaseItem)ii).IsDRC = true;
                        }
                    }

                    ii.OrderQuantity = (double)item.Quantity;
                    ii.UnitPrice = Convert.ToDouble(item.PriceEach);
                    ii.NetAmount = Convert.ToDouble(item.TotalNett);
                    ii.TaxAmount = Convert.ToDouble(item.TaxAmount);
                    // The same unit-of-purchase split as the Xero path, driven by the QBO setting.
                    // For example, Quantity 12 with UnitOfPurchase 6 becomes 2 in Quantity mode;
                    // otherwise the unit price is PriceEach / 6.
                    if (item.UnitOfPurchase > 1) {
                        if (Garrora.Settings.Accounts.QBO.UnitOfPurchaseMode == Settings.Accounts.QBO.eUnitOfSalePurchaseMode.Quantity)
                            ii.OrderQuantity = (double)item.Quantity / item.UnitOfPurchase;
                        else
                            ii.UnitPrice = Convert.ToDouble(item.PriceEach) / item.UnitOfPurchase;
                    }
                    ii.UnitOfSale = item.UnitOfPurchase.ToString();
                    ii.FullNetAmount = Convert.ToDouble(item.TotalNett);
                    ii.TaxRate = Convert.ToDouble(item.TaxRate);

                    nominalLineNumber++;
                    ai_pc.Items.Add(ii);
                }
                //QBO - carriage item

                if (this.Carriage > 0) {
                    // Reuses the analysis entry flagged IsCarriageItem. That entry is created
                    // above under the same Carriage > 0 condition as this block.
                    Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item analItem = ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)ai_pc).Analysis.Items.Find(delegate(Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item o) { return o.IsCarriageItem; });

                    Accounting.Providers.QuickBooksOnline.QBOPurchaseItem ii;
                    if (analItem.ProductLinkStatus == Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.eProductLinkStatus.FoundByNominal) {
                        ii = new Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem();
                        ((Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem)ii).Account = analItem.Nominal;
                    } else {
                        ii = new Accounting.Providers.QuickBooksOnline.QBOItemBasedPurchaseItem();
                        ii.StockId = Convert.ToInt32(analItem.StockID);
                    }

                    if (this.CarriageTaxCode != null) {
                        ii.TaxCode = this.CarriageTaxCode.QBOPurchaseTaxCodeID;
                        ii.TaxRateID = this.CarriageTaxCode.QBOPurchaseTaxRateID;
                        if (this.CarriageTaxCode.DRC) {
                            ii.IsDRC = true;
                        }
                    }
                    ii.OrderQuantity = 1;
                    ii.UnitPrice = Convert.ToDouble(this.Carriage);
                    ii.NetAmount = Convert.ToDouble(this.Carriage);
                    ii.TaxAmount = Convert.ToDouble(this.CarriageTaxAmount);
                    ii.UnitOfSale = "1";
                    ii.FullNetAmount = Convert.ToDouble(this.Carriage);
                    ii.TaxRate = Convert.ToDouble(this.CarriageTaxRate);
                    // The line's description comes from the CarriageText setting, not from the
                    // analysis entry.
                    ii.Description = Garrora.Settings.Accounts.QBO.CarriageText;
                    ai_pc.Items.Add(ii);
                }
            }
            return ai_pc;
        }

        /// <summary>
        /// Builds the single QBO line from the first analysis entry, priced at TotalNettCalculated
        /// (which includes carriage) with tax from TotalTaxCalculated. The tax code is chosen in
        /// three steps: the Settings.Tax default, then the supplier's GeneralVATCode, then the one
        /// shared code when all items and the carriage use the same code. Example: items coded 1
        /// and 1 with carriage coded 1 give 1, while items coded 1 and 2 fall back to the
        /// supplier's code.
        /// </summary>
        private Accounting.InvoiceItem _AsQBOAccountingPC_SingleItem(Accounting.Interfaces.IAccountsProvider provider, Accounting.Interfaces.IInvoice inv, List<TTaxCode> taxCodes) {
            Accounting.InvoiceItem ret;
            Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item analItem = ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)inv).Analysis.Items[0];
            if (analItem.ProductLinkStatus == Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.eProductLinkStatus.FoundByNominal) {
                ret = new Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem();
                ((Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem)ret).Account = analItem.Nominal;
            } else {
                ret = new Accounting.Providers.QuickBooksOnline.QBOItemBasedPurchaseItem();
                ret.StockId = Convert.ToInt32(analItem.StockID);
            }


            ret.OrderQuantity = 1;
            ret.UnitPrice = Convert.ToDouble(this.TotalNettCalculated);
            ret.UnitOfSale = "1";
            ret.Description = this.AccountsDescription;

            int taxCodeToUse = Garrora.Settings.Tax.GeneralTaxCode; //use this if there's nothing in items...
            if (this.Company != null)
                taxCodeToUse = this.Company.GeneralVATCode;

            List<int> usedTaxCodes = new List<int>();

            // Collects the distinct numeric tax codes of the live items, and adds the carriage
            // code only when carriage is above zero.
            foreach (TPurchaseCreditItem item in this.Items) {
                if (!usedTaxCodes.Contains(item.TaxCode.Code))
                    usedTaxCodes.Add(item.TaxCode.Code);
            }
            if (Carriage > 0 && !usedTaxCodes.Contains(this.CarriageTaxCode.Code))
                usedTaxCodes.Add(this.CarriageTaxCode.Code);

            if (((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)inv).Analysis.Items.Count > 0)
                ret.StockId = Convert.ToInt32(((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)inv).Analysis.Items[0].StockID);

            if (usedTaxCodes.Count == 1)
                taxCodeToUse = usedTaxCodes[0];
            // If no TTaxCode in the list has the chosen code, the line goes out without a tax
            // code, a rate ID or the DRC flag.
            TTaxCode tc = taxCodes.Find(delegate(TTaxCode o) { return o.Code == taxCodeToUse; });

            if (tc != null) {
                ret.TaxCode = tc.QBOPurchaseTaxCodeID;
                ((Accounting.Providers.QuickBooksOnline.QBOPurchaseItem)ret).TaxRateID = tc.QBOPurchaseTaxRateID;
                if (tc.DRC) {
                    ((Accounting.Providers.QuickBooksOnline.QBOPurchaseItem)ret).IsDRC = true;
                }
            }
            ret.FullNetAmount = Convert.ToDouble(this.TotalNettCalculated);
            ret.NetAmount = Convert.ToDouble(this.TotalNettCalculated);
            ret.TaxAmount = Convert.ToDouble(this.TotalTaxCalculated);

            return ret;
        }

        /// <summary>
        /// Sage200 checks run in this order: account reference present and at most eight
        /// characters, supplier exists (created if allowed), non-zero total, carriage nominal and
        /// tax code, then each line's nominal and tax code. The reference checks are skipped when
        /// the Sage200 application auto-generates purchase account numbers. Each stage is guarded
        /// by info.OK.
        /// </summary>
        private void CheckForAccountsSage200(TInvoice.AccountingCheckInfo info, Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice) {
            // Pre-checks...
            List<Accounting.TaxCode> taxCodes = ap.GetTaxCodes();

            bool isAutoGenerateAccountNumbersSet = false;
            // The auto-numbering flag is read through the Sage200 application wrapper for the
            // configured Version. Versions 16 to 20 are handled; any other version leaves the flag
            // false, so the reference checks still run.
            if (Garrora.Settings.Accounts.Sage200.Version == 16) {
                Sage200Core16.Sage200_16_App a = new Sage200Core16.Sage200_16_App();
                isAutoGenerateAccountNumbersSet = a.IsAutoGenerateAccountNumbersSet_PURCHASE;
            } else if (Garrora.Settings.Accounts.Sage200.Version == 17) {
                Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App a = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App();
                isAutoGenerateAccountNumbersSet = a.IsAutoGenerateAccountNumbersSet_PURCHASE;
            } else if (Garrora.Settings.Accounts.Sage200.Version == 18) {
                Sage200Core18.Sage200_18_App a = new Sage200Core18.Sage200_18_App();
                isAutoGenerateAccountNumbersSet = a.IsAutoGenerateAccountNumbersSet_PURCHASE;
            }
            else if (Garrora.Settings.Accounts.Sage200.Version == 19) {
                Sage200Core19.Sage200_19_App a = new Sage200Core19.Sage200_19_App();
                isAutoGenerateAccountNumbersSet = a.IsAutoGenerateAccountNumbersSet_PURCHASE;
            }
            else if (Garrora.Settings.Accounts.Sage200.Version == 20)
            {
                Sage200Core20.Sage200_20_App a = new Sage200Core20.Sage200_20_App();
                isAutoGenerateAccountNumbersSet = a.IsAutoGenerateAccountNumbersSet_PURCHASE;
            }

            if (!isAutoGenerateAccountNumbersSet) {
                if (info.OK) {
                    if (accountsInvoice.AccountRef == null ||
                        accountsInvoice.AccountRef == "") {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.blankAccountRef;
                    }
                }
                if (info.OK) {
                    // Example: an AccountRef of "SUPPLIER01", which is ten characters, is rejected
                    // with sage200accountCodeLength, and the reference is placed in
                    // AdditionalInfo.
                    if (accountsInvoice.AccountRef.Length > 8) {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.sage200accountCodeLength;
                        info.AdditionalInfo = accountsInvoice.AccountRef;
                    }
                }
            }
            if (info.OK) {
                if (!ap.SupplierExists(accountsInvoice.AccountRef)) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountDoesntExist;
                    info.AdditionalInfo = accountsInvoice.AccountRef;
                    // Auto-creation needs both a Company and AutoCreateNewAccounts. SaveAsNew
                    // returns the account code that Sage200 assigned through its out parameter.
                    if (this.Company != null && Garrora.Settings.Accounts.Sage200.AutoCreateNewAccounts) {
                        Accounting.Interfaces.IPurchaseRecord pr = this.Company.AsAccountingPurchaseRecord(ap);
                        string accountCode = "";
                        if ((pr as Accounting.Providers.Sage200.Sage200PurchaseRecord).SaveAsNew(out accountCode)) {
                            // With auto-numbering and a blank reference, the new code is saved to
                            // the supplier so that later credits post against it. A lock conflict
                            // gets one retry after Reload. A second conflict reports companyLocked
                            // with the lock holder's name (or "Unknown") and the lock's age, and
                            // ends the checks.
                            if (accountsInvoice.AccountRef == "" && isAutoGenerateAccountNumbersSet) {
                                try {
                                    this.Company.SupplierAccountCode = accountCode;
                                    this.Company.Update();
                                } catch (Core.Exceptions.GarroraLockException) {
                                    this.Company.Reload();
                                    try {
                                        this.Company.SupplierAccountCode = accountCode;
                                        this.Company.Update();
                                    } catch (Core.Exceptions.GarroraLockException ex2) {
                                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.companyLocked;
                                        string lockedBy = "Unknown";
                                        try {
                                            lockedBy = new TUser(ex2.Data1, TBase.eReadOptions.AnyButDraft).ToString();
                                        } catch (Core.Exceptions.RecordNotFoundException) { }
                                        TLock theLock = new TLock(ex2.Data2, TBase.eReadOptions.Active);
                                        // Seconds since the lock was added, passed to
                                        // Utils.FriendlyTimePeriod after the int cast truncates
                                        // them. For example, 125.7 seconds is passed as 125.
                                        double fploSec = (DateTime.Now.Subtract(theLock.DateAdded)).TotalSeconds;
                                        info.AdditionalInfo = lockedBy + " " + Utils.FriendlyTimePeriod((int)fploSec);
                                        return;
                                    }
                                }

                                accountsInvoice.AccountRef = accountCode;
                            }
                            // The reference is checked again, possibly with the new code. Only
                            // when the supplier now exists is the error cleared to unknown and OK
                            // set back to true, which lets the remaining stages run.
                            if (ap.SupplierExists(accountsInvoice.AccountRef)) { //Need to redo check as a NEW record was added...
                                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.unknown;
                                info.OK = true;
                            }
                        }
                    }
                }
            }
            if (info.OK) {
                // The total is CarriageNet plus every line's FullNetAmount, and a total of exactly
                // zero fails with zeroValue. Example: lines of 40 and -40 with no carriage sum to
                // 0 and fail.
                double totalInvoice = accountsInvoice.CarriageNet;
                foreach (Accounting.InvoiceItem ii in accountsInvoice.Items) {
                    totalInvoice += ii.FullNetAmount;
                }
                if (totalInvoice == 0) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.zeroValue;
                }
            }

            // Carriage checks apply only when carriage is positive and has a nominal. The nominal
            // is tested together with its cost centre and department, and the carriage tax code is
            // looked up only when the nominal exists.
            if (info.OK && accountsInvoice.CarriageNet > 0 && accountsInvoice.CarriageNominalCode != null && accountsInvoice.CarriageNominalCode != "") {
                if (!((Accounting.Providers.Sage200.Sage200Provider)ap).NominalExists(accountsInvoice.CarriageNominalCode, accountsInvoice.CarriageNominalCode_CC, accountsInvoice.CarriageNominalCode_Dept)) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
                    info.AdditionalInfo = accountsInvoice.CarriageNominalCode + " " + accountsInvoice.CarriageNominalCode_CC + " " + accountsInvoice.CarriageNominalCode_Dept;
                } else {
                    string tc = accountsInvoice.CarriageTaxCode.ToString();
                    if (taxCodes.Find(delegate(Accounting.TaxCode o) { return o.Code == tc; }) == null) {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
                        info.AdditionalInfo = tc;
                    }
                }
            }

            if (info.OK) {
                foreach (Accounting.InvoiceItem ii in accountsInvoice.Items) {
                    // Lines without a nominal skip all per-line checks. For the other lines, the
                    // first failure stops the loop and puts the nominal triple or the tax code
                    // into AdditionalInfo.
                    if (ii.NominalCode != null && ii.NominalCode != "") {
                        if (!((Accounting.Providers.Sage200.Sage200Provider)ap).NominalExists(ii.NominalCode, ii.NominalCode_CC, ii.NominalCode_Dept)) {
                            {
                                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.nominalNotFound;
                                info.AdditionalInfo = ii.NominalCode + " " + ii.NominalCode_CC + " " + ii.NominalCode_Dept;
                                break;
                            }
                        }
                        if (ii.TaxCode == null) {
                            info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeMissing;
                            break; ;
                        }
                        {
                            string tc = ii.TaxCode.ToString();
                            if (taxCodes.Find(delegate(Accounting.TaxCode o) { return o.Code == tc; }) == null) {
                                {
                                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeNotFound;
                                    info.AdditionalInfo = tc;
                                    break;
                                }
                            }
                        }
                    }
                }
            }




        }

        /// <summary>
        /// Sage50 checks run in this order: account reference present and at most eight characters,
        /// supplier exists (created if allowed), non-zero total, carriage nominal and tax code when
        /// carriage is positive, the stored tax matching the recomputed tax, and each line's
        /// nominal and tax code. The project checks run last, outside the info.OK guards.
        /// </summary>
        private void CheckForAccountsSageL50(TInvoice.AccountingCheckInfo info, Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice, Garrora.Accounting.CheckStuff checkStuff) {
            // Pre-checks...
            List<Accounting.TaxCode> taxCodes = ap.GetTaxCodes();


            if (info.OK) {
                if (accountsInvoice.AccountRef == null ||
                    accountsInvoice.AccountRef == "") {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.blankAccountRef;
                }
            }
            if (info.OK) {
                if (accountsInvoice.AccountRef != null && accountsInvoice.AccountRef.Length > 8) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountRefTooLong;
                }
            }
            if (info.OK) {
                if (!ap.SupplierExists(accountsInvoice.AccountRef)) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountDoesntExist;
                    info.AdditionalInfo = accountsInvoice.AccountRef;

                    // SaveAsNew is attempted only with a Company and AutoCreateNewAccounts on. The
                    // re-check uses the unchanged AccountRef, so it passes only if the new record
                    // carries that same reference.
                    if (this.Company != null && Garrora.Settings.Accounts.SageL50.AutoCreateNewAccounts
                        && this.Company.AsAccountingPurchaseRecord(ap).SaveAsNew()) {
                        if (ap.SupplierExists(accountsInvoice.AccountRef)) {
                            info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.unknown;
                            info.OK = true;
                        }
                    }
                }
            }
            if (info.OK) {
                double totalInvoice = accountsInvoice.CarriageNet;
                foreach (Accounting.InvoiceItem ii in accountsInvoice.Items) {
                    totalInvoice += ii.FullNetAmount;
                }
                if (totalInvoice == 0) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.zeroValue;
                }
            }
            if (info.OK && accountsInvoice.CarriageNet > 0) {
                if (accountsInvoice.CarriageNominalCode == null ||
                    accountsInvoice.CarriageNominalCode == "") {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingCarriageNominal;
                } else if (!ap.NominalExists(accountsInvoice.CarriageNominalCode)) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
                    info.AdditionalInfo = accountsInvoice.CarriageNominalCode;
                } else {
                    // Sage50 tax codes are looked up with a "T" prefix. For example, code 1 is
                    // searched as "T1" among the provider's tax codes.
                    string tc = "T" + accountsInvoice.CarriageTaxCode.ToString();
                    if (taxCodes.Find(delegate(Accounting.TaxCode o) { return o.Code == tc; }) == null) {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
                        info.AdditionalInfo = tc;
                    }
                }
            }
            if (info.OK) {
                // Fails when calculatedTax, recomputed from the carriage and item taxes under the
                // RoundItemTax rule, differs from TotalTaxStored, for example after the total tax
                // was entered by hand.
                if (this.CalculatedTaxDiffersFromEnteredTax) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.overallCustomTaxNotAllowed;
                }
            }
            if (info.OK) {
                foreach (Accounting.InvoiceItem ii in accountsInvoice.Items) {
                    // Unlike the Sage200 check, every line must carry a nominal here. The first
                    // failing line ends the loop.
                    if (ii.NominalCode == null || ii.NominalCode == "") {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingItemNominal; break;
                    }
                    if (!ap.NominalExists(ii.NominalCode)) {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.nominalNotFound;
                        info.AdditionalInfo = ii.NominalCode;
                        break;
                    }
                    if (ii.TaxCode == null) {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeMissing; break;
                    }
                    {
                        string tc = "T" + ii.TaxCode.ToString();
                        if (taxCodes.Find(delegate(Accounting.TaxCode o) { return o.Code == tc; }) == null) {
                            info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeNotFound;
                            info.AdditionalInfo = tc;
                            break;
                        }
                    }

                }
            }

            //Sage 50 project link...
            TPurchaseInvoice.DoSage50ProjectPIPCChecks(ref info, accountsInvoice, ap, checkStuff);

        }

        /// <summary>
        /// Xero checks, in this order: item and carriage tax must add up to the stored total, a
        /// currency must be present, the Xero base currency must match the default currency, a
        /// supplier must exist, and the Xero contact must exist or be created. Each early failure
        /// returns at once.
        /// </summary>
        private void CheckForAccountsXero(TInvoice.AccountingCheckInfo info, Accounting.Providers.Xero.IXeroAccountsProvider ap, Accounting.Interfaces.IInvoice accountsPI) {
            // Runs unless the PostPIAsSingleItem setting is on. Example: item taxes of 2.50 and
            // 1.25 with carriage tax of 2.00 sum to 5.75; a stored total of 5.76 fails, and both
            // figures are shown in the currency's DisplayFormat.
            if (!Garrora.Settings.Accounts.Xero.PostPIAsSingleItem) {
                decimal total = this.CarriageTaxAmount;
                foreach (TPurchaseCreditItem item in this.Items)
                    total += item.TaxAmount;
                total = Utilities.Rounding.Round(total, 2);
                if (total != this.TotalTaxStored) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroPOTaxTotalDifferentToItems;
                    if (this.CarriageTaxAmount > 0)
                        info.AdditionalInfo = "PI Tax : " + this.TotalTaxStored.ToString(Currency.DisplayFormat) + ",   Total of Item/Carriage Tax " + Utilities.Rounding.Round(total, 2).ToString(Currency.DisplayFormat);
                    else
                        info.AdditionalInfo = "PI Tax : " + this.TotalTaxStored.ToString(Currency.DisplayFormat) + ",   Total of Item Tax " + Utilities.Rounding.Round(total, 2).ToString(Currency.DisplayFormat);
                    return;
                }
            }


            List<Accounting.Currency> cList = TContext.Current.ConnectionSpecificData.AccountsCache.GetCurrencies(ap);
            if (this.Currency == null) {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingCurrency;
                return;
            }
            // The comparison happens only when Xero reports a base currency, and it uses the ISO
            // code of TCurrency.DefaultCurrency.
            if (cList.Exists(o => o.BaseCurrency == true)) {
                //Xero has a non-blank base currency... check against ours.
                if (cList.Find(o => o.BaseCurrency == true).Code != TCurrency.DefaultCurrency.ISOCODEA) {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.systemBaseCurrenciesMismatch;
                    info.AdditionalInfo = "Garrora and Xero base currencies must match.  Garrora:" + TCurrency.DefaultCurrency.ISOCODEA + "  Xero:" + cList.Find(o => o.BaseCurrency == true).Code;
                    return;
                }
            }


            if (this.Company == null) {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingSupplier;
                info.AdditionalInfo = "Purchase credit has no supplier.";
                return;
            }


            // Matching by account number requires a CustomerAccountCode, unless new contacts get
            // generated account numbers.
            if (Garrora.Settings.Accounts.Xero.MatchContactByAccountNumber && string.IsNullOrEmpty(this.Company.CustomerAccountCode) && !Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts) {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
                info.AdditionalInfo = "The account number for '" + this.Company.DisplayName + "' is missing";
                return;
            }

            bool companyExists;

            // Without caching, the contact ID is fetched live through whichever Xero provider
            // class is in use and written onto the credit note; Guid.Empty means not found and is
            // replaced with null. With caching, only existence is tested, through the
            // AccountsCache.
            if (Garrora.Settings.Accounts.Xero.ContactCacheMode == Garrora.Settings.Accounts.Xero.eContactCacheMode.DoNotCache) {
                if (Garrora.Settings.Accounts.Xero.MatchContactByAccountNumber) {
                    if (ap is Accounting.Providers.Xero.XeroAccountsProvider) {
                        ((Accounting.Providers.XeroShared.IXeroCreditNote)accountsPI).ContactId = (ap as Accounting.Providers.Xero.XeroAccountsProvider).GetXeroContactIDFromGarroraCompany(accountsPI.AccountRef, Accounting.Providers.Xero.Helpers.XeroHelper.eCompanySearchMode.AccountNumber);
                    } else if (ap is Accounting.Providers.Xero2.Xero2AccountsProvider) {
                        ((Accounting.Providers.XeroShared.IXeroCreditNote)accountsPI).ContactId = (ap as Accounting.Providers.Xero2.Xero2AccountsProvider).ManagedGetXeroContactIDFromGarroraCompany(accountsPI.AccountRef, Accounting.Providers.Xero2.Helpers.Xero2Helper.eCompanySearchMode.AccountNumber);
                    }
                } else {
                    if (ap is Accounting.Providers.Xero.XeroAccountsProvider) {
                        ((Accounting.Providers.XeroShared.IXeroCreditNote)accountsPI).ContactId = (ap as Accounting.Providers.Xero.XeroAccountsProvider).GetXeroContactIDFromGarroraCompany(this.Company.DisplayName, Accounting.Providers.Xero.Helpers.XeroHelper.eCompanySearchMode.ContactName);
                    } else if (ap is Accounting.Providers.Xero2.Xero2AccountsProvider) {
                        ((Accounting.Providers.XeroShared.IXeroCreditNote)accountsPI).ContactId = (ap as Accounting.Providers.Xero2.Xero2AccountsProvider).ManagedGetXeroContactIDFromGarroraCompany(this.Company.DisplayName, Accounting.Providers.Xero2.Helpers.Xero2Helper.eCompanySearchMode.ContactName);
                    }
                }
                companyExists = (((Accounting.Providers.XeroShared.IXeroCreditNote)accountsPI).ContactId != Guid.Empty);
                if (!companyExists) ((Accounting.Providers.XeroShared.IXeroCreditNote)accountsPI).ContactId = null;
            } else {
                if (Garrora.Settings.Accounts.Xero.MatchContactByAccountNumber)
                    companyExists = TContext.Current.ConnectionSpecificData.AccountsCache.ContactExists(ap, accountsPI.AccountRef);
                else
                    companyExists = TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, this.Company.DisplayName);
            }

            // For a missing contact, AdditionalInfo gets the account reference or the display
            // name, depending on the lookup mode, before any auto-creation is tried.
            if (info.OK && !companyExists) {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountDoesntExist;
                if (Garrora.Settings.Accounts.Xero.MatchContactByAccountNumber)
                    info.AdditionalInfo = accountsPI.AccountRef;
                else
                    info.AdditionalInfo = this.Company.DisplayName;

                if (this.Company != null && Garrora.Settings.Accounts.Xero.AutomaticallyCreateNewAccounts) {
                    try {
                        bool missingRequiredAddressFields = false;
                        // A generated account code is saved to the supplier and copied into
                        // AccountRef only when generation actually changed the company.
                        if (Garrora.Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts) {
                            this.Company.GenerateCompanyAccountCode(true, false, ref missingRequiredAddressFields, false);
                            if (this.Company.SomethingChanged) {
                                this.Company.Update();
                                accountsPI.AccountRef = this.Company.CustomerAccountCode;
                            }
                        }

                        // When required address fields are missing, creation is skipped and OK is
                        // set back to true. If caching is on, xeroDelayedContactExistenceCheck is
                        // also recorded.
                        if (missingRequiredAddressFields) {
                            if (Garrora.Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
                            info.OK = true;

                        } else {
                            // A non-null result from CreateCompanyAndPost counts as success and
                            // ends the check with OK true. If neither provider class returns a
                            // result, accountCreationFailed is recorded and OK is still set to
                            // true.
                            if (ap is Accounting.Providers.Xero.XeroAccountsProvider) {
                                if ((ap as Accounting.Providers.Xero.XeroAccountsProvider).CreateCompanyAndPost(this.Company, 
                                        Settings.Accounts.Xero.MatchContactByAccountNumber ? Garrora.Accounting.Providers.Xero.Enums.ContactLookupMode.ByAccountRef : Garrora.Accounting.Providers.Xero.Enums.ContactLookupMode.ByName)
                                        != null) {
                                    if (Garrora.Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
                                    info.OK = true;
                                    return;
                                }
                            }
                            if (ap is Accounting.Providers.Xero2.Xero2AccountsProvider) {
                                if ((ap as Accounting.Providers.Xero2.Xero2AccountsProvider).CreateCompanyAndPost(this.Company,
                                            Settings.Accounts.Xero.MatchContactByAccountNumber ? Garrora.Accounting.Providers.Xero2.Enums.ContactLookupMode.ByAccountRef : Garrora.Accounting.Providers.Xero2.Enums.ContactLookupMode.ByName)
                                            != null) {
                                    if (Garrora.Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
                                    info.OK = true;
                                    return;
                                }
                            }

                            info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
                            info.OK = true;
                        }
                    } catch (Accounting.Providers.Xero.Exceptions.XPValidationException ex) {
                        // Validation failures put every message on its own line in AdditionalInfo
                        // and do not set OK back to true. The general catch below behaves
                        // differently: it appends the exception message after a blank line and
                        // does set OK to true.
                        System.Text.StringBuilder sb = new System.Text.StringBuilder();
                        foreach (string s in ex.ValidationErrors) {
                            sb.AppendLine(s);
                        }
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
                        info.AdditionalInfo = sb.ToString();
                    } catch (Exception ex) {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
                        info.AdditionalInfo += "\n\n" + ex.Message;
                        info.OK = true;
                    }
                }
            }
        }

        #endregion

        #region convenience functions for special object (rather than TPurchaseCredit StandardObject) functions

        /// <summary>
        /// Give TBase the metadata-driven friendly name and table name held in the static fields
        /// further down.
        /// </summary>
        protected override string GetObjectFriendlyName {
            get {
                return FriendlyName;
            }
        }

        protected override string GetDatabaseTableName {
            get {
                return DatabaseTableName;
            }
        }
        #endregion


        /// <summary>
        /// Backing ID for DeliveryAddress. It becomes -1 when DeliveryAddress is set to null, and
        /// that case is saved as 0.
        /// </summary>
        private int _DeliveryAddressID = 0;
        /// <summary>
        /// Set by the UseUserDeliveryAddress setter. The getter of that property works its answer
        /// out from DeliveryAddress instead, while the second address-save block in UpdateSpecific
        /// reads this field.
        /// </summary>
        private bool _UseUserDeliveryAddress = false; //custom property
        private string _Description;
        /// <summary>
        /// Live documents loaded without file data, excluding items deleted in memory and those
        /// that are archived or deleted.
        /// </summary>
        public List<TDocument> DocumentsNoData {
            get { return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted); }
        }

        [NonSerialized]
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        [NonSerialized]
        [GarroraCacheFlag]
        public bool Documents_No_Data_CACHED = false;
        /// <summary>
        /// Loaded once through TDocument.GetList with data files excluded, and cached until
        /// Documents_No_Data_CACHED is reset. UpdateSpecific saves any changes made to this list.
        /// </summary>
        public List<TDocument> DocumentsNoDataIncludingDeleted {
            get {
                if (Documents_No_Data_CACHED) return _DocumentsNoDataIncludingDeleted;


                _DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, this._databaseTableName, this, false); //exclude data files!
                Documents_No_Data_CACHED = true;

                return _DocumentsNoDataIncludingDeleted;
            }
            set { _DocumentsNoDataIncludingDeleted = value; }
        }

        /// <summary>
        /// Example: CreditRef "123" and ID 45 give PurchaseCredit\PurchaseCredit PC 123 (45)\,
        /// because Reference adds the "PC " prefix.
        /// </summary>
        public string CloudStorageFolderPath { get { return string.Format("PurchaseCredit\\PurchaseCredit {0} ({1})\\", this.Reference, this.ID); } }



        /// <summary>
        /// The Sage200 carriage cost centre is posted only alongside a non-empty carriage nominal.
        /// SetDefaultValues fills it under the Sage200 provider setting.
        /// </summary>
        [DatabaseFieldName("Sage200CarriageCostCentre")]
        public string Sage200CarriageCostCentre {
            get { return _Sage200CarriageCostCentre; }
            set {
                // The name passed is the accessor's name from reflection, e.g.
                // set_Sage200CarriageCostCentre, and the backing field changes only when
                // propertyChangeChecks accepts the new value.
                if (propertyChangeChecks(this, _Sage200CarriageCostCentre, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _Sage200CarriageCostCentre = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private string _Sage200CarriageCostCentre;
        [DatabaseFieldName("Sage200CarriageDept")]
        public string Sage200CarriageDept {
            get { return _Sage200CarriageDept; }
            set {
                if (propertyChangeChecks(this, _Sage200CarriageDept, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _Sage200CarriageDept = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private string _Sage200CarriageDept;


        #region IObjectLinkDescription

        public TBase ObjectLinkItem { //only applies to linker objects
            get {
                return this;
            }
        }

        /// <summary>
        /// For example, CreditRef "123" gives "PC 123"; an unset ref gives "PC " because CreditRef
        /// returns an empty string.
        /// </summary>
        public string LinkTitle {
            get {
                return "PC " + CreditRef;
            }
        }






        #endregion


        /// <summary>
        /// Persisted by UpdateSpecific. GetList(onlyUnposted) treats both NULL and false as
        /// unposted.
        /// </summary>
        [Garrora.Attributes.PCNProperty(typeof(bool), "PostedAccounts", "PostedAccounts", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [Garrora.Attributes.ObjectTree("Posted To Account", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool PostedAccounts {
            get { return _PostedAccounts; }
            set {//!!autogenerated code
                if (propertyChangeChecks(this, _PostedAccounts, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _PostedAccounts = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private bool _PostedAccounts;

        [Garrora.Attributes.PCNProperty(typeof(DateTime), "Posted to Accounts Date", "PostedAccountsDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Garrora.Attributes.ObjectTree("Posted to Accounts Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public Nullable<System.DateTime> PostedAccountsDate {
            get { return _PostedAccountsDate; }
            set {
                if (propertyChangeChecks(this, _PostedAccountsDate, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _PostedAccountsDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private Nullable<System.DateTime> _PostedAccountsDate;

        /// <summary>
        /// Used as the header details and as the description of the summary line in both
        /// single-item modes. SetDefaultValues fills it from the PCText setting.
        /// </summary>
        [GarroraReportOptions(true, false, "Accounts Description")]
        [Garrora.Attributes.ObjectTree("Accounts Description", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string AccountsDescription {
            get { return _AccountsDescription; }
            set {//!!autogenerated code
                if (propertyChangeChecks(this, _AccountsDescription, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _AccountsDescription = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private string _AccountsDescription;
        /// <summary>
        /// Stored in the CarriageNominalCode2 column, and both LoadDataSpecific and UpdateSpecific
        /// use that column name.
        /// </summary>
        [DatabaseFieldName("CarriageNominalCode2")]
        [GarroraReportOptions(true, false, "Carriage Nominal")]
        public string CarriageNominalCode {
            get { return _CarriageNominalCode; }
            set {
                if (propertyChangeChecks(this, _CarriageNominalCode, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _CarriageNominalCode = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private string _CarriageNominalCode;

        /// <summary>
        /// Distinct tax codes of the live items, in first-seen order and separated by a comma and a
        /// space. For example, items coded 1, 1 and 2 give "1, 2"; with no coded items the result
        /// is an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Item Tax Code/s")]
        public string ItemsTaxCode {
            get {
                List<string> s = new List<string>();
                foreach (TPurchaseCreditItem poi in this.Items) {
                    if (poi.TaxCode != null) {
                        if (!s.Contains("" + poi.TaxCode.Code))
                            s.Add("" + poi.TaxCode.Code);
                    }
                }
                if (s.Count == 0)
                    return "";
                else {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    bool first = true;
                    foreach (string t in s) {
                        if (first) sb.Append(t);
                        else {
                            sb.Append(", ");
                            sb.Append(t);
                        }
                        first = false;
                    }
                    return sb.ToString();
                }
            }
        }


        /// <summary>
        /// Same joining rule for the distinct non-empty item nominals. For example, 5000, 5010 and
        /// 5000 give "5000, 5010".
        /// </summary>
        [GarroraReportOptions(true, false, "Item Nominal/s")]
        public string ItemsNominalCode {
            get {
                List<string> s = new List<string>();
                foreach (TPurchaseCreditItem item in this.Items) {
                    if (!String.IsNullOrEmpty(item.SageNominalCode))
                        if (!s.Contains(item.SageNominalCode))
                            s.Add(item.SageNominalCode);
                }
                if (s.Count == 0)
                    return "";
                else {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    bool first = true;
                    foreach (string t in s) {
                        if (first) sb.Append(t);
                        else {
                            sb.Append(", ");
                            sb.Append(t);
                        }
                        first = false;
                    }
                    return sb.ToString();
                }
            }
        }

        /// <summary>
        /// Distinct positive item departments joined the same way. Department 0 is left out, so
        /// items with departments 0 and 4 give "4".
        /// </summary>
        [GarroraReportOptions(true, false, "Item Dept/s")]
        public string ItemsDeptCode {
            get {
                List<int> s = new List<int>();
                foreach (TPurchaseCreditItem item in this.Items) {
                    if (item.AccountsDepartment > 0)
                        if (!s.Contains(item.AccountsDepartment))
                            s.Add(item.AccountsDepartment);
                }
                if (s.Count == 0)
                    return "";
                else {
                    System.Text.StringBuilder sb = new System.Text.StringBuilder();
                    bool first = true;
                    foreach (int t in s) {
                        if (first) sb.Append(t);
                        else {
                            sb.Append(", ");
                            sb.Append(t);
                        }
                        first = false;
                    }
                    return sb.ToString();
                }
            }
        }














        [GarroraReportOptions(true, false, "Category")]
        [Garrora.Attributes.ObjectTree("Category", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string CategoryClassificationText {
            get {
                if (this.CategoryClassification == null) return "";
                else return this.CategoryClassification.Description;
            }
        }

        private TClassification _CategoryClassification;
        [NonSerialized]
        [GarroraCacheFlag]
        public bool CategoryClassification_CACHED = false;
        /// <summary>
        /// Read once per cache cycle, archived classifications included. A zero ID or a missing
        /// record caches null. The setter stores the object and its ID together and marks the cache
        /// valid, without change tracking.
        /// </summary>
        public TClassification CategoryClassification {
            get {
                if (!CategoryClassification_CACHED) {
                    _CategoryClassification = null;
                    try {
                        if (_CategoryClassificationID > 0)
                            _CategoryClassification = new TClassification(_CategoryClassificationID, TBase.eReadOptions.Archived);
                    } catch (Core.Exceptions.RecordNotFoundException) {
                    }
                    CategoryClassification_CACHED = true;
                }
                return _CategoryClassification;
            }
            set {
                _CategoryClassification = value;
                _CategoryClassificationID = value.ID;
                CategoryClassification_CACHED = true;
            }
        }

        [Garrora.Attributes.PCNProperty(typeof(int), "Category", "CategoryClassificationID", DropDownSpec = "PURCHASEINVOICE_CATEGORY_DROPDOWN")]
        [Garrora.Attributes.PCNLookUpValue(typeof(Garrora.Data.TClassification), "Description")]
        public int CategoryClassificationID {
            get { return _CategoryClassificationID; }
            set {
                if (propertyChangeChecks(this, _CategoryClassificationID, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _CategoryClassificationID = value;
                    CategoryClassification_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [Garrora.Attributes.PCNProperty(typeof(bool), "Accepted", "Accepted", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [Garrora.Attributes.ObjectTree("Accepted", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false)]
        public bool Accepted {
            // False when there are no live items; otherwise true only when every live item is
            // accepted. The setter pushes the value to every live item, so the header keeps no
            // flag of its own.
            get {
                bool a = true;
                if (this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted).Count == 0) a = false;
                else foreach (TPurchaseCreditItem ii in this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                        if (!ii.Accepted) {
                            a = false;
                            break;
                        }

                return a;
            }
            set {
                foreach (TPurchaseCreditItem ii in this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                    ii.Accepted = value;
            }
        }
        [Garrora.Attributes.PCNProperty(typeof(int), "Supplier", "CompanyID", DropDownSpec = "SUPPLIER_SELECT_BUTTON")]
        [Garrora.Attributes.PCNLookUpValue(typeof(Garrora.Data.TCompany), "DisplayName")]
        public int CompanyID {
            get { return _CompanyID; }
            set {

                // A new supplier drops the cached Company and CompanyAccountCode, so both are read
                // again on next use.
                if (propertyChangeChecks(this, _CompanyID, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _CompanyID = value;
                    _Company = null;
                    Company_CACHED = false;
                    CompanyAccountCode_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private int _CompanyID;
        /// <summary>
        /// Converts Carriage from the credit's currency and rate to the default currency's rate
        /// through Utils.ConvertBetweenExchangeRates.
        /// </summary>
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Carriage (Native)", "CarriageNativeCurrency")]
        [Garrora.Attributes.ObjectTree("Carriage (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, true, "Carriage", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal CarriageNativeCurrency {
            get {
                return Utils.ConvertBetweenExchangeRates(this.Carriage, _CurrencyID, this.ExchangeRate,
                    TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }
        /// <summary>
        /// Each accepted change recomputes carriage tax straight away, and that in turn refreshes
        /// the stored total tax.
        /// </summary>
        public decimal Carriage {
            get { return _Carriage; }
            set {
                if (propertyChangeChecks(this, _Carriage, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _Carriage = value;
                    RecalcCarriageTax();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private decimal _Carriage;
        [GarroraReportOptions(true, true, "Carriage Tax Rate")]
        public decimal CarriageTaxRate {
            get { return _CarriageTaxRate; }
            set {
                if (propertyChangeChecks(this, _CarriageTaxRate, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _CarriageTaxRate = value;
                    RecalcCarriageTax();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// When the ID really changes, the code's TaxRate is copied into CarriageTaxRate, whose
        /// setter recomputes the carriage tax and the total tax. The cached CarriageTaxCode is
        /// cleared in either case.
        /// </summary>
        public int CarriageTaxCodeID {
            get { return _CarriageTaxCodeID; }
            set {

                if (propertyChangeChecks(this, _CarriageTaxCodeID, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    bool diff = (this._CarriageTaxCodeID != value);
                    _CarriageTaxCodeID = value;
                    CarriageTaxCode_CACHED = false;
                    if (diff) CarriageTaxRate = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE).TaxRate;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private int _CarriageTaxCodeID;
        private decimal _CarriageTaxRate;
        private decimal _CarriageTaxNotRounded;
        private int _CategoryClassificationID;

        /// <summary>
        /// Computes carriage × rate / 100 to six places, then sends the two-place rounding through
        /// the CarriageTaxAmount setter, which also refreshes the total tax. Example: carriage
        /// 10.33 at 17.5 gives 1.80775 before rounding and 1.81 as the amount.
        /// </summary>
        private void RecalcCarriageTax() {
            _CarriageTaxNotRounded = Utilities.Rounding.Round((this.Carriage * this.CarriageTaxRate / 100), 6);
            this.CarriageTaxAmount = Utilities.Rounding.Round(_CarriageTaxNotRounded, 2);
        }





        /// <summary>
        /// This resolves the property into a string without the description.  This can be used in searches.
        /// </summary>
        /// <value></value>
        [GarroraReportOptions(true, false, "Carriage Tax Code")]
        public string CarriageTaxCode_Code {
            get {//!!autogenerated code
                if (this.CarriageTaxCode == null) return "";
                return this.CarriageTaxCode.Code.ToString();
            }
        }
        [GarroraReportOptions(true, false, "Carriage Tax Code")]
        public string CarriageTaxCodeText {
            get {
                if (this.CarriageTaxCode == null) return "";
                return this.CarriageTaxCode.Code.ToString();
            }
        }
        [NonSerialized]
        [GarroraCacheFlag]
        public bool CarriageTaxCode_CACHED = false;
        /// <summary>
        /// Read lazily from CarriageTaxCodeID. A zero ID or a missing record caches null, so
        /// callers test for null before reading Code.
        /// </summary>
        public TTaxCode CarriageTaxCode {
            get {
                if (!CarriageTaxCode_CACHED) {
                    this._CarriageTaxCode = null;
                    if (this.CarriageTaxCodeID > 0) {
                        try {
                            this._CarriageTaxCode = new TTaxCode(this.CarriageTaxCodeID, eReadOptions.Any_USE_WITH_CARE);
                        } catch (Core.Exceptions.RecordNotFoundException) { }
                    }
                    CarriageTaxCode_CACHED = true;
                }
                return _CarriageTaxCode;
            }
        }
        private TTaxCode _CarriageTaxCode;

        /// <summary>
        /// Read-only. It is written by RecalcCarriageTax, by the CarriageTaxAmount setter and on
        /// load.
        /// </summary>
        public decimal CarriageTaxAmountNotRounded {
            get { return _CarriageTaxNotRounded; }
        }
        /// <summary>
        /// A direct assignment also sets the unrounded figure to the entered amount.
        /// RefreshTotalTax, which picks the rounded or unrounded carriage tax according to
        /// RoundItemTax, therefore uses the entered value either way.
        /// </summary>
        public decimal CarriageTaxAmount {
            get { return _CarriageTax; }
            set {//!!autogenerated code
                if (propertyChangeChecks(this, _CarriageTax, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _CarriageTax = value;
                    this._CarriageTaxNotRounded = value;
                    RefreshTotalTax();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private decimal _CarriageTax;
        private TUser _CreatedByUser;
        [NonSerialized]
        [GarroraCacheFlag]
        public bool CreatedByUser_CACHED = false;
        /// <summary>
        /// Reads the user who added the record once and caches it. Unlike the other lookups in this
        /// class, it has no catch for a missing record.
        /// </summary>
        public TUser CreatedByUser {
            get {
                if (!CreatedByUser_CACHED) {

                    _CreatedByUser = new TUser(this.AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    CreatedByUser_CACHED = true;
                }
                return _CreatedByUser;
            }
        }

        [GarroraReportOptions(true, true, "Title")]
        [DatabaseFieldName("Title")]
        [Garrora.Attributes.ObjectTree("Title", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Title {
            // Never returns null; an unset title reads as an empty string.
            get { 
                if (_Title == null) return "";
                return _Title; 
            }
            set {
                if (propertyChangeChecks(this, _Title, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _Title = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private string _Title;

        
        [GarroraReportOptions(true, true, "Credit Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraDemoDate()]
        [Garrora.Attributes.PCNProperty(typeof(DateTime), "Credit Date", "CreditDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Garrora.Attributes.ObjectTree("Credit Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public Nullable<System.DateTime> CreditDate {
            get {//!!autogenerated code
                return _CreditDate;
            }
            set {//!!autogenerated code
                if (propertyChangeChecks(this, _CreditDate, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _CreditDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private Nullable<System.DateTime> _CreditDate;
        [DatabaseFieldName("CreditRef")]
        [GarroraReportOptions(true, true, "Credit Ref")]
        [Garrora.Attributes.PCNProperty(typeof(string), "Credit Ref", "CreditRef")]
        [Garrora.Attributes.ObjectTree("Credit Ref", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string CreditRef {
            // Empty when unset, so LinkTitle, Reference and the Sage200 InvoiceNumber always get a
            // string.
            get { 
                if (_CreditRef == null) return "";
                return _CreditRef; 
            }
            set {
                if (propertyChangeChecks(this, _CreditRef, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _CreditRef = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private string _CreditRef;
        [DatabaseFieldName("OurRef")]
        [GarroraReportOptions(true, true, "Our Ref")]
        [Garrora.Attributes.PCNProperty(typeof(string), "Our Ref", "OurRef")]
        [Garrora.Attributes.ObjectTree("Our Ref", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string OurRef {
            get { 
                if (_OurRef == null) return "";
                return _OurRef; 
            }
            set {
                if (propertyChangeChecks(this, _OurRef, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _OurRef = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private string _OurRef;
        [GarroraReportOptions(true, false, "Exchange Rate Date")]
        public System.DateTime ExchangeRateDate {
            get {//!!autogenerated code
                return _ExchangeRateDate;
            }
            set {//!!autogenerated code
                if (propertyChangeChecks(this, _ExchangeRateDate, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _ExchangeRateDate = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private System.DateTime _ExchangeRateDate;

        #region IHasClassifications Members

        [NonSerialized]
        [GarroraCacheFlag]
        public bool ClassificationContainer_CACHED = false;
        private TClassificationContainer _ClassificationContainer;
        /// <summary>
        /// Created once per cache cycle for this record's ID. UpdateSpecific saves it only if it
        /// has been created.
        /// </summary>
        public TClassificationContainer ClassificationContainer {
            get {
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TPurchaseCredit.ClassificationContainer");
                if (ClassificationContainer_CACHED) return _ClassificationContainer;
                _ClassificationContainer = new TClassificationContainer(this, Garrora.Data.eClassificationTableName.PurchaseCredit, this._ID);
                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
        }
        public eClassificationTableName ClassificationTable { get { return eClassificationTableName.PurchaseCredit; } }
        public List<eClassificationTableName> ExtraClassificationTables { get { return new List<eClassificationTableName>(); } }
        #endregion

        /// <summary>
        /// Each accepted change stamps ExchangeRateDate with today's date. The Currency setter
        /// writes the rate and date fields directly instead, taking both from the currency.
        /// </summary>
        [GarroraReportOptions(true, false, "Exchange Rate")]
        public decimal ExchangeRate {
            get { return _ExchangeRate; }
            set {

                if (propertyChangeChecks(this, _ExchangeRate, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _ExchangeRate = value;
                    this.ExchangeRateDate = System.DateTime.Today;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        private decimal _ExchangeRate;
        /// <summary>
        /// Net total as last loaded or saved. UpdateSpecific copies the freshly computed net into
        /// it.
        /// </summary>
        public decimal TotalStored {
            get { return _TotalStored; }
        }
        [GarroraReportOptions(true, false, "Total")]
        public string TotalStoredText { //!!autogenerated code
            get {
                if (this.Currency == null) return this.TotalStored.ToString();
                return this.TotalStored.ToString(this.Currency.DisplayFormat);
            }
        }
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total (Native)", "TotalStoredNativeCurrency")]
        [Garrora.Attributes.ObjectTree("Total (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, true, "Total (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalStoredNativeCurrency {
            get {
                return Utils.ConvertBetweenExchangeRates(_TotalStored, _CurrencyID, this.ExchangeRate,
                    TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }


        /// <summary>
        /// Sums TotalNett over the items not deleted in memory and adds Carriage. As a side effect
        /// it caches the result in _TotalCalculated, which UpdateSpecific relies on. Example: items
        /// of 40 and 60 with carriage 5 give 105.
        /// </summary>
        public decimal TotalNettCalculated {
            get {
                List<TPurchaseCreditItem> items = this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
                decimal tempTotal = 0;
                foreach (TPurchaseCreditItem ii in items) {
                    tempTotal += ii.TotalNett;
                }
                _TotalCalculated = tempTotal + Carriage;
                return _TotalCalculated;
            }
        }

        private bool _RoundItemTax_Set = false;
        private bool _RoundItemTax;

        /// <summary>
        /// Switching the rounding rule recomputes the stored total tax straight away.
        /// </summary>
        public bool RoundItemTax {
            get { return _RoundItemTax; }
            set {
                if (propertyChangeChecks(this, _RoundItemTax, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _RoundItemTax = value;
                    RefreshTotalTax();

                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Gross (Native)", "TotalGrossNativeCurrency")]
        [Garrora.Attributes.ObjectTree("Total Gross (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, false, "Total Gross (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalGrossNativeCurrency {
            get {
                return Utils.ConvertBetweenExchangeRates(this.TotalGrossStored, _CurrencyID, this.ExchangeRate,
                    TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        /// <summary>
        /// Returns a human readable ,for display in grids, string that is the GrossTotal>  ie, 12.36 becomes 12.36 GBF ( or any other currency symbol)  gets formatted according to the current currency.  Note that the underlying property value is not changed
        /// </summary>
        /// <value></value>
        [GarroraReportOptions(true, false, "Total Gross")]
        public string TotalGrossStoredText {
            get {//!!autogenerated code
                if (this.Currency == null) return this.TotalGrossStored.ToString();
                return this.TotalGrossStored.ToString(this.Currency.DisplayFormat);
            }
        }
        /// <summary>
        /// Stored net plus stored tax. For example, 105 and 21 give 126.
        /// </summary>
        public decimal TotalGrossStored {
            get { return _TotalStored + _TotalTaxStored; }
        }
        /// <summary>
        /// Live net including carriage, plus the stored tax total, because TotalTaxCalculated reads
        /// the stored value.
        /// </summary>
        public decimal TotalGrossCalculated {
            get {
                return this.TotalNettCalculated + this.TotalTaxCalculated;
            }
        }
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Tax (Native)", "TotalTaxStoredNativeCurrency")]
        [Garrora.Attributes.ObjectTree("Total Tax (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, false, "Total Tax (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum,
            GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalTaxStoredNativeCurrency {
            get {
                return Utils.ConvertBetweenExchangeRates(this._TotalTaxStored, _CurrencyID, this.ExchangeRate,
                    TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }
        /// <summary>
        /// Returns a human readable ,for display in grids, string that is the <see cref="TotalTaxStored"/>. with currency symbol.  ie, 12.36 becomes 12.36 GBF ( or any other currency symbol)  gets formatted according to the current currency.  Note that the underlying property value is not changed
        /// </summary>
        /// <value></value>
        [GarroraReportOptions(true, false, "Total Tax")]
        public string TotalTaxStoredText {
            get {
                if (this.Currency == null) return this.TotalTaxStored.ToString();
                return this.TotalTaxStored.ToString(this.Currency.DisplayFormat);
            }
        }
        public decimal TotalTaxStored {
            get { return _TotalTaxStored; }
            set {
                if (propertyChangeChecks(this, _TotalTaxStored, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _TotalTaxStored = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Reads and writes the same _TotalTaxStored field as TotalTaxStored. RefreshTotalTax keeps
        /// that field current whenever items, carriage tax or RoundItemTax change through this
        /// class.
        /// </summary>
        public decimal TotalTaxCalculated {
            get {
                return _TotalTaxStored;
            }
            set {
                if (propertyChangeChecks(this, _TotalTaxStored, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _TotalTaxStored = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Recomputes the total tax without storing it. It adds the carriage tax and each live
        /// item's tax, taking rounded figures when RoundItemTax is on and unrounded ones otherwise,
        /// then rounds the sum to two places. Example: unrounded item taxes of 1.004 and 1.004 give
        /// 2.008, which becomes 2.01; rounded taxes of 1.00 and 1.00 give 2.00.
        /// </summary>
        public decimal calculatedTax {
            get {
                decimal retV = 0;
                if (RoundItemTax) retV += this.CarriageTaxAmount;
                else retV += this.CarriageTaxAmountNotRounded;

                foreach (TPurchaseCreditItem ii in this.Items) {
                    if (RoundItemTax) retV += ii.TaxAmount;
                    else retV += ii.TaxAmountNotRounded;
                }
                return Utilities.Rounding.Round(retV, 2);
            }
        }

        /// <summary>
        /// Use with invoices if rounding on item tax is used, this is provided to determine if calculated tax differs from what's stored in the database
        /// </summary>
        public bool CalculatedTaxDiffersFromEnteredTax {
            get { return calculatedTax != TotalTaxStored; }
        }

        /// <summary>
        /// Use with invoices if rounding on carriage tax is used, this is provided to determine if calculated carriage tax differs from what's stored in the database
        /// </summary>
        public bool CalculatedCarriageTaxDiffersFromEnteredCarriageTax {
            // Example: carriage 10.33 at 17.5 rounds to 1.81, so a stored carriage tax of 1.80
            // makes this true.
            get { return Garrora.Utilities.Rounding.Round((this.Carriage * this.CarriageTaxRate / 100), 2) != this.CarriageTaxAmount; }
        }

        private decimal _TotalStored = 0;
        private decimal _TotalCalculated = 0;
        private decimal _TotalTaxStored = 0;

        /// <summary>
        /// Same arithmetic as calculatedTax, but the result is written into _TotalTaxStored without
        /// change checks or notifications, and also returned. It is called after items are added or
        /// removed and after changes to carriage tax or to RoundItemTax.
        /// </summary>
        public decimal RefreshTotalTax() {

            List<TPurchaseCreditItem> items = this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            _TotalTaxStored = 0;
            if (RoundItemTax) _TotalTaxStored += this.CarriageTaxAmount;
            else _TotalTaxStored += this.CarriageTaxAmountNotRounded;
            foreach (TPurchaseCreditItem item in items) {
                if (RoundItemTax) _TotalTaxStored += item.TaxAmount;
                else _TotalTaxStored += item.TaxAmountNotRounded;
            }
            _TotalTaxStored = Garrora.Utilities.Rounding.Round(_TotalTaxStored, 2);
            return _TotalTaxStored;
        }

        private int _CurrencyID;
        /// <summary>
        /// Sets the ID without change tracking and only invalidates the cached Currency. The
        /// exchange rate and rate date are left as they are.
        /// </summary>
        public int CurrencyID {
            get { return _CurrencyID; }
            set {
                _CurrencyID = value;
                Currency_CACHED = false;
            }
        }


        public string CurrencyISOCODEA {
            get { if (Currency == null) return ""; else return Currency.ISOCODEA; }
        }


        [NonSerialized]
        [GarroraCacheFlag]
        public bool Currency_CACHED = false;

        /// <summary>
        /// Changes the Currency of this purchase credit... does not recalculate values etc...
        /// </summary>
        [GarroraReportOptions(true, false, "Currency")]
        public Garrora.Data.TCurrency Currency {//!!autogenerated code
            // Resolved once per cache cycle through TCurrency.GetCurrencyOrDefault.
            get {
                if (!this.Currency_CACHED) {
                    _Currency = TCurrency.GetCurrencyOrDefault(this._CurrencyID);
                    this.Currency_CACHED = true;
                }
                return _Currency;
            }
            // Takes the ID, exchange rate and rate date from the given currency in one step.
            // Because the backing fields are written directly, ExchangeRateDate becomes the
            // currency's RateDate rather than today.
            set {
                if (propertyChangeChecks(this, _CurrencyID, -999, System.Reflection.MethodBase.GetCurrentMethod().Name))
                {
                    _CurrencyID = value.ID;
                    this.Currency_CACHED = false;
                    _ExchangeRate = value.ExchangeRate;
                    _ExchangeRateDate = value.RateDate;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private Garrora.Data.TCurrency _Currency;


        [GarroraReportOptions(true, true, "Supplier")]
        public string CompanyName {
            get {
                if (Company == null) return "";
                return Company.DisplayName;
            }
        }

        [GarroraReportOptions(true, true, "Supplier Nominal Code")]
        public string CompanyNominalCode {
            get {
                if (Company == null) return "";
                return Company.SupplierNominalCode;
            }
        }
        [GarroraReportOptions(true, true, "Supplier Account Dept")]
        public string CompanyAccountDept {
            get {
                if (this.Company == null) return "";
                return this.Company.AccountsDepartment.ToString();
            }
        }
        /// <summary>
        /// Cached supplier account code: CustomerAccountCode under the Xero provider setting and
        /// SupplierAccountCode otherwise, matching the reference that AsAccountingInvoice posts. It
        /// is empty when there is no supplier.
        /// </summary>
        [GarroraReportOptions(true, true, "Supplier Account Code")]
        public string CompanyAccountCode {
            get {
                if (!CompanyAccountCode_CACHED) {
                    this._CompanyAccountCode = string.Empty;
                    if (this.Company != null)
                        if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                            this._CompanyAccountCode = this.Company.CustomerAccountCode;
                        else
                            this._CompanyAccountCode = this.Company.SupplierAccountCode;
                    CompanyAccountCode_CACHED = true;
                }
                return _CompanyAccountCode;
            }
        }
        [NonSerialized]
        private string _CompanyAccountCode;
        [NonSerialized]
        [GarroraCacheFlag]
        public bool CompanyAccountCode_CACHED = false;

        private TCompany _Company;
        [NonSerialized]
        [GarroraCacheFlag]
        public bool Company_CACHED = false;
        [Garrora.ActionRecipient("Company (Main Contact)")]
        [Garrora.Attributes.ObjectTree("Supplier", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany Company {
            // Read once per cache cycle with Any_USE_WITH_CARE. A zero ID or a missing record
            // caches null, which is why the accounting code tests Company for null before every
            // use.
            get {


                if (!Company_CACHED) {
                    _Company = null;
                    try {
                        if (_CompanyID > 0)
                            _Company = new TCompany(_CompanyID, TBase.eReadOptions.Any_USE_WITH_CARE); //for invoices, allow editing!
                    } catch (Core.Exceptions.RecordNotFoundException) {
                    }
                    Company_CACHED = true;
                }
                return _Company;
            }
        }


        /// <summary>
        /// Changing the grouping drops the cached Address. The getter then reads the most recent
        /// address version for the new grouping.
        /// </summary>
        [Garrora.Attributes.PCNProperty(typeof(int), "Address", "AddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [Garrora.Attributes.PCNLookUpValue(typeof(Garrora.Data.TAddress), "DescriptionAndAddressOneLine")]
        public int AddressGrouping {
            get { return _AddressGrouping; }
            set {
                if (propertyChangeChecks(this, _AddressGrouping, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _AddressGrouping = value;
                    _Address = null;
                    Address_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private int _AddressGrouping;
        private TAddress _Address;
        [NonSerialized]
        [GarroraCacheFlag]
        public bool Address_CACHED = false;
        [GarroraReportOptions(true, true, "Address (owner)")]
        public TAddress Address {
            get {

                if (!this.Address_CACHED) {
                    this._Address = null;
                    try {
                        if (this._AddressGrouping > 0)
                            _Address = new TAddress(this._AddressGrouping, TBase.eReadOptions.MostRecent);
                    } catch (Core.Exceptions.RecordNotFoundException) {
                    }
                    this.Address_CACHED = true;
                }
                return this._Address;
            }
        }



        /// <summary>
        /// If this is true, then the delivery address is 'user selectable', otherwise the delivery address comes from a Company.
        /// </summary>
        public bool UseUserDeliveryAddress {
            // Ignores the stored flag and answers from DeliveryAddress: true only when a delivery
            // address exists and its ForeignTable is null or empty.
            get {
                bool retV = false;
                if (this.DeliveryAddress != null) {
                    if (this.DeliveryAddress.ForeignTable == null || this.DeliveryAddress.ForeignTable == "")
                        retV = true;
                }
                return retV;
            }
            // Turning it on adds a new standalone address with placeholder text and points the
            // delivery ID at it. Turning it off leaves the ID alone, so the current address stays
            // until DeliveryAddressID changes.
            set {
                if (propertyChangeChecks(this, this.UseUserDeliveryAddress, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _UseUserDeliveryAddress = value;
                    if (value) {
                        TAddress ta = new TAddress();
                        ta.Add_WithoutSiteRef(true);
                        ta.AddressText = "NEW ADDRESS";
                        _DeliveryAddressID = ta.ID;
                    }

                    DeliveryAddress_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }

        [Garrora.Attributes.PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Delivery Address", "DeliveryAddressGrouping",
            DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int DeliveryAddressGrouping {
            // Zero when there is no delivery address.
            get { return this.DeliveryAddress == null ? 0 : this.DeliveryAddress.Grouping; }
        }


        /// <summary>
        /// ID of the <see cref="DeliveryAddress"/> if UseUserDeliveryAddress Is true, otherwise it's the same DeliveryAddress as the Company.
        /// </summary>
        public int DeliveryAddressID {
            get { return _DeliveryAddressID; }
            set {
                if (propertyChangeChecks(this, _DeliveryAddressID, value, System.Reflection.MethodBase.GetCurrentMethod().Name)) {
                    _DeliveryAddressID = value; //may not be used depending on... UseUserDeliveryAddress...
                    _DeliveryAddress = null;
                    DeliveryAddress_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); //!!autogenerated code
                }
            }
        }
        private TAddress _DeliveryAddress;
        [NonSerialized]
        [GarroraCacheFlag]
        public bool DeliveryAddress_CACHED = false;
        [GarroraReportOptions(true, true, "Address (delivery)")]
        [Garrora.ActionRecipient("Delivery Address Contact")]
        [Garrora.Attributes.ObjectTree("Delivery Address", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TAddress DeliveryAddress {
            // Loads the address by ID and sets this credit as the address's ParentObject. A zero
            // or negative ID gives null.
            get {
                if (!DeliveryAddress_CACHED) {
                    if (_DeliveryAddressID > 0) {
                        try {
                            _DeliveryAddress = new TAddress(_DeliveryAddressID, eReadOptions.Any_USE_WITH_CARE);
                            _DeliveryAddress.ParentObject = this;
                        } catch (Core.Exceptions.RecordNotFoundException) {
                        }
                    } else _DeliveryAddress = null;
                    DeliveryAddress_CACHED = true;
                }
                return _DeliveryAddress;
            }
            // Assigning null stores -1 as the ID. UpdateSpecific then writes 0, because it tests
            // the object rather than the ID.
            set {
                DeliveryAddress_CACHED = true;
                _DeliveryAddress = value;
                if (value == null) _DeliveryAddressID = -1;
                else _DeliveryAddressID = value.ID;
            }
        }

        [NonSerialized]
        [GarroraCacheFlag]
        public bool PurchaseInvoices_CACHED = false;

        public void ClearPurchaseInvoicesCachedFlag() {
            this.PurchaseInvoices_CACHED = false;
        }

        [NonSerialized]
        private List<Garrora.Data.TPurchaseInvoice> _PurchaseInvoices = null;
        /// <summary>
        /// Linked purchase invoices in any link direction, de-duplicated by ID so that an invoice
        /// reached through several links appears once.
        /// </summary>
        public List<Garrora.Data.TPurchaseInvoice> PurchaseInvoices {
            get {
                Utils.DebugGetter(PurchaseInvoices_CACHED, _ID, "TPurchaseCredit.PurchaseInvoices");
                if (PurchaseInvoices_CACHED) return _PurchaseInvoices;
                if (!this.PurchaseInvoices_CACHED) {
                    List<TBase> linkSearchList = TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoice), TLinker.eLinkDirection.ANY, this);
                    _PurchaseInvoices = new List<TPurchaseInvoice>();
                    foreach (TBase aBase in linkSearchList) {
                        if (_PurchaseInvoices.Find(delegate(TPurchaseInvoice o) { return o.ID == ((TPurchaseInvoice)aBase).ID; }) == null)
                            _PurchaseInvoices.Add((TPurchaseInvoice)aBase);
                    }
                    this.PurchaseInvoices_CACHED = true;
                }
                return this._PurchaseInvoices;
            }
        }

        public TLinker.eLinkReason LinkToPOReason { get { return TLinker.eLinkReason.UNKNOWN; } } //default link reason TO PO?
        [NonSerialized]
        [GarroraCacheFlag]
        public bool PurchaseOrders_CACHED = false;
        [NonSerialized]
        private List<Garrora.Data.TPurchaseOrder> _PurchaseOrders;
        /// <summary>
        /// Linked purchase orders in any direction and for any link reason. Non-order objects in
        /// the result are skipped, and duplicates are kept.
        /// </summary>
        public List<Garrora.Data.TPurchaseOrder> PurchaseOrders {
            get {
                if (!this.PurchaseOrders_CACHED) {
                    List<TBase> linkSearchList = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrder), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    _PurchaseOrders = new List<TPurchaseOrder>();
                    foreach (TBase aBase in linkSearchList) {
                        if (aBase is TPurchaseOrder)
                            _PurchaseOrders.Add((TPurchaseOrder)aBase);
                    }
                    this.PurchaseOrders_CACHED = true;
                }
                return _PurchaseOrders;
            }
        }

        public void ClearPurchaseOrdersCachedFlag() {
            this.PurchaseOrders_CACHED = false;
        }

        #region IHasJobSheets Members

        [GarroraCacheFlag]
        public bool Jobs_CACHED = false;

        public void ClearJobsheetsFlag() {
            Jobs_CACHED = false;
        }

        [NonSerialized]
        private List<TJob> _Jobs;
        /// <summary>
        /// Linked jobs in any direction, cached until ClearJobsheetsFlag is called. Each linked
        /// object is cast straight to TJob.
        /// </summary>
        public List<TJob> Jobs {
            get {
                if (!Jobs_CACHED) {
                    List<TBase> t = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);

                    _Jobs = new List<TJob>();
                    foreach (TBase t2 in t) _Jobs.Add((TJob)t2);

                    Jobs_CACHED = true;
                }
                return _Jobs;
            }
        }

        /// <summary>
        /// Example: jobs 101 and 102 give "101,102" with no space; a single job gives just its
        /// number, and no jobs give an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Job Number/s")]
        public string JobNumber {
            get {
                if (Jobs.Count > 1) {
                    string data = "";
                    for (int ia = 0; ia < Jobs.Count; ia++) {
                        if (ia < Jobs.Count - 1) {
                            data += (Jobs[ia]).JobNumber.ToString() + ",";
                        } else {
                            data += (Jobs[ia]).JobNumber.ToString();
                        }
                    }
                    return data;
                } else if (Jobs.Count == 1)
                    return (Jobs[0]).JobNumber.ToString();
                else
                    return "";
            }
        }

        #endregion

        #region IHasDocuments Members (mostly auto generated code)

        [GarroraReportOptions(true, false, "Documents")]
        public List<TDocument> Documents { get { return this.DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted); } }

        [NonSerialized]
        private List<TDocument> _DocumentsIncludingDeleted;
        [NonSerialized]
        [GarroraCacheFlag]
        public bool Documents_CACHED = false;
        /// <summary>
        /// Loaded with file data, unlike DocumentsNoDataIncludingDeleted, and then cached.
        /// UpdateSpecific saves this list as well.
        /// </summary>
        public List<TDocument> DocumentsIncludingDeleted {
            get {
                Utils.DebugGetter(Documents_CACHED, _ID, "TPurchaseCredit.DocumentsIncludingDeleted");
                if (Documents_CACHED) return _DocumentsIncludingDeleted;


                _DocumentsIncludingDeleted = TDocument.GetList(this._ID, this._databaseTableName, this);
                Documents_CACHED = true;

                return _DocumentsIncludingDeleted;
            }
            set { _DocumentsIncludingDeleted = value; }
        }
        #endregion

        #region ADD UPDATE DELETE

        /// <summary>
        /// Privileges are checked before anything is created. Defaults are applied after base.Add,
        /// so they land on the newly added record.
        /// </summary>
        public override void Add() {
            if (!HasPrivs(TConst.ePriv.CanCreatePurchaseCredit))
                throw new Core.Exceptions.NoRights("Cannot create Purchase Credit, you do not have the correct privileges");
            base.Add();
            SetDefaultValues();
        }

        /// <summary>
        /// Same privilege check and defaults as Add, with the draft flag passed to the base.
        /// </summary>
        public override void Add(bool CreateDraft) {
            if (!HasPrivs(TConst.ePriv.CanCreatePurchaseCredit))
                throw new Core.Exceptions.NoRights("Cannot create Purchase Credit, you do not have the correct privileges");
            base.Add(CreateDraft);
            SetDefaultValues();
        }

        /// <summary>
        /// Defaults come from settings and, when a supplier is already set, from that supplier's
        /// currency and carriage VAT code. Setting CarriageTaxCodeID here also pulls in the tax
        /// rate and recalculates the carriage tax. The carriage nominal follows the configured
        /// provider: the Sage200 values apply only when accounts integration is enabled, and every
        /// other case except Xero uses the SageL50 setting.
        /// </summary>
        private void SetDefaultValues() {
            this.RoundItemTax = Settings.Tax.RoundVATPerItem;
            this.AccountsDescription = Settings.Accounts.SageL50.PCText;
            this.CategoryClassificationID = Settings.PurchaseCredits.Defaults.DefaultCategoryID;
            if (this.Company != null) {
                this.Currency = this.Company.Currency;
                this.CarriageTaxCodeID = TTaxCode.GetIDFromCode(this.Company.CarriageVATCode);
            } else {
                this.Currency = TCurrency.DefaultCurrency;
                this.CarriageTaxCodeID = TTaxCode.GetIDFromCode(Settings.Tax.CarriageTaxCode);
            }
            if (Garrora.Settings.Accounts.EnableAccountsIntegration
                && Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200) {
                this.CarriageNominalCode = Garrora.Settings.Accounts.Sage200.CarriagePurchaseNominal;
                this.Sage200CarriageCostCentre = Garrora.Settings.Accounts.Sage200.CarriagePurchaseNominalCC;
                this.Sage200CarriageDept = Garrora.Settings.Accounts.Sage200.CarriagePurchaseNominalDept;
            } else if (Garrora.Settings.Accounts.Provider == Accounting.AccountsProvider.Xero) {
                this.CarriageNominalCode = Garrora.Settings.Accounts.Xero.CarriagePurchaseNominal;
            } else {
                this.CarriageNominalCode = Garrora.Settings.Accounts.SageL50.CarriagePurchaseNominal;
            }
        }

        public bool AddItem(TPurchaseCreditItem item) {
            return AddItem(item, null, null);
        }

        /// <summary>
        /// Returns false without changing anything when the privilege check fails or the lock
        /// cannot be taken. The item joins the list before its ItemOrder is computed, which is why
        /// both order helpers take it as the item to ignore. The total tax is refreshed last so
        /// that it includes the new line.
        /// </summary>
        public bool AddItem(TPurchaseCreditItem item, TPurchaseCreditItem insertAboveItem, List<TPurchaseCreditItem> items) {
            if (!CheckPrivilgesOnPropertyChange(this, "AddItem", item)) {
                return false;
            }

            bool retValue = false;
            if (this.Lock(false)) {
                item.ParentObject = this;
                item.Add();
                item.SomethingChanged = true; //necessary for adding
                item.PurchaseCreditID = this.ID;
                this.Items_IncludingDeleted.Add(item);
                if (insertAboveItem != null) {
                    item.ItemOrder = GetNextItemOrderAboveItem(insertAboveItem, item, items);
                } else
                    item.ItemOrder = this.GetNextItemOrder(item);

                retValue = true;

                this.NormaliseItemOrder();

                this.RefreshTotalTax();
            }
            return retValue;
        }

        /// <summary>
        /// Only marks the item as deleted in memory. Items, the totals and the tax sums skip it at
        /// once, and UpdateSpecific deletes its row if it has one.
        /// </summary>
        public void RemoveItem(TPurchaseCreditItem item) {
            item.InMemoryDeleted = true;
            this.RefreshTotalTax();
        }
        #endregion

        #region SPECIFIC functions & properties

        /// <summary>
        /// Returns the midpoint between the target item's ItemOrder and the highest order below it,
        /// ignoring the new item. Example: with orders 1, 2 and 3, inserting above the item at 3
        /// gives 2 + (3 − 2) / 2 = 2.5, and inserting above the item at 1 gives 0.5.
        /// </summary>
        private decimal GetNextItemOrderAboveItem(TPurchaseCreditItem item, TPurchaseCreditItem ignoreItem, List<TPurchaseCreditItem> items) {
            decimal maxBelowValue = 0;
            foreach (TPurchaseCreditItem i in _Items_IncludingDeleted) {
                if (i.ItemOrder < item.ItemOrder) {
                    if (ignoreItem == null || ignoreItem != i) {
                        if (i.ItemOrder > maxBelowValue)
                            maxBelowValue = i.ItemOrder;
                    }
                }
            }
            return maxBelowValue + ((item.ItemOrder - maxBelowValue) / 2);
        }

        /// <summary>
        /// Places the item after all the others: the ceiling of the highest other order, plus one.
        /// Example: a highest order of 2.5 gives 4, and an empty list gives 1.
        /// </summary>
        private int GetNextItemOrder(TPurchaseCreditItem ignoreItem) {
            decimal maxValue = 0;
            foreach (TPurchaseCreditItem i in _Items_IncludingDeleted) {
                if (ignoreItem == null || i != ignoreItem) {
                    if (i.ItemOrder > maxValue) maxValue = i.ItemOrder;
                }
            }
            return Convert.ToInt32(Math.Ceiling(maxValue)) + 1;
        }
        [Garrora.Attributes.PCNProperty(typeof(List<int>), "Products", "ProductIDs", DropDownSpec = "PRODUCT_SELECT_BUTTON", IsTriggerProperty = false)]
        public List<int> ProductIDs {
            // IDs of the products on live items, keeping only those above zero.
            get { return Items.Select(i => i.ProductID).Where(id => id > 0).Cast<int>().ToList(); }
        }

        [Garrora.Attributes.ObjectTree("Items", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<TPurchaseCreditItem> Items {
            get {
                return this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }
        /// <summary>
        /// Returns a sorted copy; the underlying list keeps its own order.
        /// </summary>
        public List<TPurchaseCreditItem> Items_OrderedByItemOrder {
            get {
                List<TPurchaseCreditItem> items = new List<TPurchaseCreditItem>(this.Items);
                items.Sort(delegate(TPurchaseCreditItem a, TPurchaseCreditItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });
                return items;
            }
        }


        [NonSerialized]
        [GarroraCacheFlag]
        public bool Items_IncludingDeleted_CACHED = false;
        [NonSerialized]
        private List<TPurchaseCreditItem> _Items_IncludingDeleted;
        /// <summary>
        /// Every item view reads from this list. It is loaded once through
        /// TPurchaseCreditItem.GetList and cached, and it still holds items deleted in memory so
        /// that UpdateSpecific can delete their rows.
        /// </summary>
        public List<TPurchaseCreditItem> Items_IncludingDeleted {
            get {
                Utils.DebugGetter(Items_IncludingDeleted_CACHED, _ID, "TPurchaseCredit.Items_IncludingDeleted");
                if (Items_IncludingDeleted_CACHED) return _Items_IncludingDeleted;


                _Items_IncludingDeleted = TPurchaseCreditItem.GetList(this);
                Items_IncludingDeleted_CACHED = true;

                return _Items_IncludingDeleted;
            }
            set {
                propertyChangeChecks();
                _Items_IncludingDeleted = value;
            }
        }
        #endregion

        #region main and √utility constructors

        /// <summary>
        /// Table and friendly names are taken from TConst.ObjectMetadata when the class is first
        /// used.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPurchaseCredit)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TPurchaseCredit)].FriendlyName;

        /// <summary>
        /// An ID of -1 builds an empty unsaved object. A positive ID is read at once, by default
        /// with Archived read options.
        /// </summary>
        public TPurchaseCredit()
            : this(-1) {
        }
        public TPurchaseCredit(int ItemID)
            : this(ItemID, eReadOptions.Archived) {
        }
        public TPurchaseCredit(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt) {
            _databaseTableName = DatabaseTableName;

            if (ItemID > 0) ReadDatabase();
        }
        #endregion

        /// <summary>
        /// Creates and saves a new credit dated today, with the same supplier, addresses, carriage,
        /// currency, description, notes and category, and then copies each live item. Add applies
        /// defaults first, and the copied values overwrite them afterwards.
        /// </summary>
        public TPurchaseCredit CreateCopy() {
            TPurchaseCredit returnPC = new TPurchaseCredit();
            returnPC.Add();
            returnPC.SomethingChanged = true;
            returnPC.CreditDate = System.DateTime.Today;
            returnPC.CompanyID = this.CompanyID;
            returnPC.DeliveryAddressID = this.DeliveryAddressID;
            returnPC.AddressGrouping = this.AddressGrouping;
            returnPC.Carriage = this.Carriage;
            returnPC.CarriageTaxCodeID = this.CarriageTaxCodeID;
            returnPC.CarriageNominalCode = this.CarriageNominalCode;
            returnPC.Currency = this.Currency;
            returnPC.AccountsDescription = this.AccountsDescription;
            returnPC.Notes = this.Notes;
            returnPC.CategoryClassificationID = this.CategoryClassificationID;
            foreach (TPurchaseCreditItem poi in this.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted)) {
                TPurchaseCreditItem poiTo = new TPurchaseCreditItem();

                // The item is added before its fields are filled, so its ItemOrder follows the
                // order of copying.
                returnPC.AddItem(poiTo);
                poiTo.Description = poi.Description;
                poiTo.TaxCodeID = poi.TaxCodeID;
                poiTo.PartReference = poi.PartReference;
                poiTo.PriceEach = poi.PriceEach;
                poiTo.UnitOfPurchase = poi.UnitOfPurchase;
                poiTo.Quantity = poi.Quantity;
                poiTo.Discount = poi.Discount;


                // In CopyLatestFromProductOrCopyFromItem mode, the product's current purchase
                // nominal wins when it is set, and the source item's nominal is used otherwise.
                // CopyFromItem copies the item's nominal, and any other mode leaves the new item's
                // nominal untouched.
                if (Garrora.Settings.Products.CopyNominalMode == Garrora.Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem
                    && poi.Product != null && !String.IsNullOrEmpty(poi.Product.PurchaseNominalCode)) {
                    poiTo.SageNominalCode = poi.Product.PurchaseNominalCode;
                }
                else if (Settings.Products.CopyNominalMode == Garrora.Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem
                    || Settings.Products.CopyNominalMode == Garrora.Settings.Products.eCopyNominalMode.CopyFromItem) {
                    poiTo.SageNominalCode = poi.SageNominalCode;
                }
            }
            returnPC.Update();
            return returnPC;
        }

        /// <summary>
        /// Returns the highest PCNumber among live records plus one. A null maximum or any
        /// exception counts as 0, so the first credit gets 1.
        /// </summary>
        public int GetNextPCNumber() {
            int retV;
            try {
                retV =
                    Sql.ExecuteGetFirstValue(Sql.Format("select max(PCNumber) from PurchaseCredit where 1=1 {!deleted} {!archived} ")) ?? 0;
            } catch {
                retV = 0;
            }

            retV++;

            return retV;
        }

        /// <summary>
        /// Gets a list of TSearchBase objects, for use with the generic search function.
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>'TSearch' results</returns>
        public static List<TSuperBase> GetSearchListSQL(string SQL) {
            // Wraps the GetListSQL results as TSuperBase for use by the generic search.
            List<TSuperBase> returnList = new List<TSuperBase>();
            foreach (TPurchaseCredit t in GetListSQL(SQL)) returnList.Add(t);
            return returnList;
        }

        public static List<TPurchaseCredit> GetList() {
            return GetList(null, null, eReadOptions.Active);
        }

        public static List<TPurchaseCredit> GetList(eReadOptions readOptions) {
            return GetList(null, null, readOptions);
        }

        /// <summary>
        /// Returns only records that are archived or deleted.
        /// </summary>
        public static List<TPurchaseCredit> GetArchivedAndDeleted() {
            return GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName));
        }

        public static List<TPurchaseCredit> GetList(int? companyID, int? addressGrouping) {
            return GetList(companyID, addressGrouping, eReadOptions.Active);
        }

        /// <summary>
        /// Both ends of the range are inclusive, and the dates are formatted by the current
        /// database's FormatDateAndTime.
        /// </summary>
        public static List<TPurchaseCredit> GetList(System.DateTime startDate, System.DateTime endDate) {
            string FDASD = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string FDAED = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            return GetListSQL(Sql.Format("select * FROM {0} WHERE [CreditDate]>=" + FDASD +
                " AND [CreditDate]<=" + FDAED + "{!dad} ", DatabaseTableName));
        }


        /// <summary>
        /// Unposted means PostedAccounts is NULL or false.
        /// </summary>
        public static List<TPurchaseCredit> GetList(bool onlyUnposted) {
            string sql;
            if (onlyUnposted)
                sql = Sql.Format("select * from {0} where ([PostedAccounts] IS NULL OR [PostedAccounts]={false}) {!dad} ", DatabaseTableName);
            else
                sql = Sql.Format("select * from {0} where 1=1 {!dad} ", DatabaseTableName);

            return GetListSQL(sql);
        }

        public static List<TPurchaseCredit> GetList(System.DateTime startDate, System.DateTime endDate, bool onlyUnposted) {
            string FDASD = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string FDAED = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            string sql;
            if (onlyUnposted) {
                 sql = Sql.Format("select * from {0} where ([PostedAccounts] IS NULL OR [PostedAccounts]={false}) AND [CreditDate]>=" + FDASD +
                    " AND [CreditDate]<=" + FDAED + " {!dad}", DatabaseTableName);
            }
            else {
                 sql = Sql.Format("select * from {0} where [CreditDate]>=" + FDASD +
                    " AND [CreditDate]<=" + FDAED + " {!dad}", DatabaseTableName);
            }

            return GetListSQL(sql);
        }

        /// <summary>
        /// Company and address filters are added only when a value is given. The {!dad} filter is
        /// added only for eReadOptions.Active, so other read options return rows without it.
        /// </summary>
        public static List<TPurchaseCredit> GetList(int? companyID, int? addressGrouping, eReadOptions readOptions) {
            string sql = "";
            if (companyID.HasValue || addressGrouping.HasValue) {
                sql = "select PurchaseCredit.* from PurchaseCredit ";
                sql += "where 1=1 ";
                if (companyID.HasValue) {
                    sql += "and CompanyID = " + companyID.ToString() + " ";
                }
                if (addressGrouping.HasValue) {
                    sql += "and AddressGrouping = " + addressGrouping.ToString() + " ";
                }
                if (readOptions == eReadOptions.Active) {
                    sql += " {!dad} ";
                }
                sql = Sql.Format(sql, true, "[PurchaseCredit]");
            } else {
                sql = "select * FROM PurchaseCredit WHERE 1=1 ";
                if (readOptions == eReadOptions.Active) {
                    sql += "{!dad} ";
                }
                sql = Sql.Format(sql, true, "[PurchaseCredit]");
            }

            return GetListSQL(sql);
        }


        public static List<TPurchaseCredit> GetListByLocation(int addressID) {
            return GetListSQL(Sql.Format("select PurchaseCredit.* from AddressLink, TPurchaseCredit " +
                "where AddressLink.ForeignTable = '[PurchaseCredit]' " +
                "and AddressLink.AddressID = " + addressID.ToString() + " " +
                "and TPurchaseCredit.ID = AddressLink.ForeignID " +
                " {!deleted} {!archived} {!draft} ",
                true, "[TPurchaseCredit]"));
        }

        /// <summary>
        /// Pulls a list of TPurchaseCredit objects associated with a specified productID, active records only, not for date ranges etc.
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        public static List<TPurchaseCredit> GetListByProduct(int productID) {
            // Joins the items on the product ID and applies {!dad} to both the credit table and
            // the item table. DISTINCT reduces a credit with several matching items to a single
            // row.
            string sql = "";
            sql = "select DISTINCT PurchaseCredit.* FROM PurchaseCredit INNER JOIN PurchaseCreditItem ON PurchaseCredit.ID = PurchaseCreditItem.PurchaseCreditID";
            sql += " WHERE PurchaseCreditItem.ProductID = {0} ";
            string s1 = Sql.Format("{!dad}", true, DatabaseTableName);
            string s2 = Sql.Format("{!dad}", true, TPurchaseCreditItem.DatabaseTableName);
            sql = Sql.Format(sql, true, DatabaseTableName, productID) + " " + s1 + " " + s2;
            return GetListSQL(sql);
        }

        /// <summary>
        /// Returns  a list of TPurchaseCredit objects based on SQL input.
        /// </summary>
        /// <param name="SQL">SQL to execute</param>
        /// <returns>'TPurchaseCredit' results</returns>
        private static List<TPurchaseCredit> GetListSQL(string SQL) {
            // Reads each row into a fresh object and skips any ID already seen, so a query that
            // repeats a credit yields it only once. With rowCount at -1 there is no row limit.
            // GetListEnd runs in finally, so the reader is released even if loading throws.
            List<int> doneIds = new List<int>();
            TPurchaseCredit t = new TPurchaseCredit();
            List<TPurchaseCredit> retValue = new List<TPurchaseCredit>();

            TSuperBase.DbContainer db = null;
            int rowCount = -1;
            try {
                db = TSuperBase.GetListStart(SQL, null, null, false);

                int rCount = 0;
                while (db.dataReader.Read()) {
                    if (!doneIds.Contains((int)(db.dataReader["ID"]))) {
                        rCount++;

                        t = new TPurchaseCredit();
                        t.LoadData(db.dataReader, false);
                        retValue.Add(t);


                        if (rCount >= rowCount && rowCount >= 0) { break; }
                        doneIds.Add((int)(db.dataReader["ID"]));
                    }
                }
            } finally {
                TSuperBase.GetListEnd(db, null);
            }
            return retValue;
        }

        /// <summary>
        /// Reverts changed items and deletes items still in draft. For saved records it then clears
        /// the item cache so that the next read reloads from the database, and finally base.Cancel
        /// runs.
        /// </summary>
        public override void Cancel() {
            if (this._Items_IncludingDeleted != null) {
                foreach (TPurchaseCreditItem item in this._Items_IncludingDeleted) {
                    if (item.SomethingChanged && !item.InMemoryDeleted) item.Cancel();
                    if (item.IsDraft) item.Delete(true, "Garrora.Data.TPurchaseCredit.Cancel");
                }
            }
            if (!_newRecord)
                this.Items_IncludingDeleted_CACHED = false;
            base.Cancel();
        }

        /// <summary>
        /// Drafts can always be edited; otherwise CanEditPurchaseCredit is required. A refusal goes
        /// to HandlePrivilgeError and returns false instead of throwing.
        /// </summary>
        public override bool CheckPrivilgesOnPropertyChange(Object sender, String propertyName, Object newValue) {

            try {
                if (!IsDraft && !this.HasPrivs(TConst.ePriv.CanEditPurchaseCredit)) {
                    throw new Core.Exceptions.NoRights("Cannot edit this Purchase Credit, you do not have the correct privileges");
                }
                return true;
            } catch (Core.Exceptions.NoRights ex) {
                this.HandlePrivilgeError(ex);
                return false;
            }
        }

        /// <summary>
        /// Deleting requires CanDeletePurchaseCredit, and DeleteMethod selects
        /// eDeleteMethod.Archive.
        /// </summary>
        public override void Delete() {
            if (!HasPrivs(TConst.ePriv.CanDeletePurchaseCredit))
                throw new Core.Exceptions.NoRights("Cannot delete this Purchase Credit, you do not have the correct privileges");
            base.Delete();
        }

        protected override eDeleteMethod DeleteMethod() {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// First saves a user-owned delivery address so that its ID is known. It then writes the
        /// header row, repeating until DoUpdate returns a non-zero ID. Items, both document lists
        /// and the classifications are saved only after that, because they need this credit's ID.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID) {

            int origVersionNumber = this.VersionNumber; //integer for locking
            ArrayList data = new ArrayList();
            int returnV = 0;

            //this is separated so RecalculateTotalCosts in subObjects does not overwrite.....
            if (this._DeliveryAddress != null
                && this.UseUserDeliveryAddress)
                if (this._DeliveryAddress.SomethingChanged || this._DeliveryAddress.InMemoryDeleted) {
                    if (_DeliveryAddress.SomethingChanged && !_DeliveryAddress.InMemoryDeleted) {
                        if (this._DeliveryAddress.ID <= 0) this._DeliveryAddress.Add_WithoutSiteRef(false);
                        this._DeliveryAddress.Update();
                    }
                    if (this._DeliveryAddress.ID > 0 && this._DeliveryAddress.InMemoryDeleted) this._DeliveryAddress.Delete();
                }

            if (SomethingChanged | isDraft) do { //isdraft added so us holding Ctrl & focus issues of CU mode don't mess us up

                    // The column list is rebuilt on every pass of the loop, so each attempt writes
                    // the current values.
                    data.Clear();
                    data.Add(new TBase.columnInfo("CompanyID", this._CompanyID));

                    data.Add(new TBase.columnInfo("AddressGrouping", this._AddressGrouping));
                    if (this.DeliveryAddress == null) data.Add(new TBase.columnInfo("DeliveryAddressID", 0));
                    else data.Add(new TBase.columnInfo("DeliveryAddressID", this.DeliveryAddress.ID));

                    data.Add(new TBase.columnInfo("Title", Title));
                    data.Add(new TBase.columnInfo("CreditDate", CreditDate));
                    data.Add(new TBase.columnInfo("CreditRef", CreditRef));
                    data.Add(new TBase.columnInfo("ExchangeRate", this.ExchangeRate));
                    data.Add(new TBase.columnInfo("ExchangeRateDate", this.ExchangeRateDate));
                    data.Add(new TBase.columnInfo("CurrencyID", this.Currency.ID));
                    data.Add(new TBase.columnInfo("TotalNett", this.TotalNettCalculated)); //comment out this line if you want to ignore total costs calculations.
                    data.Add(new TBase.columnInfo("TotalTax", this.TotalTaxCalculated)); //comment out this line if you want to ignore total costs calculations.
                    data.Add(new TBase.columnInfo("Carriage", this.Carriage));
                    data.Add(new TBase.columnInfo("CarriageTaxCodeID", this.CarriageTaxCodeID));
                    data.Add(new TBase.columnInfo("CarriageTaxRate", this.CarriageTaxRate));
                    data.Add(new TBase.columnInfo("CarriageTaxAmount", this.CarriageTaxAmount));
                    data.Add(new TBase.columnInfo("CarriageTaxAmountNotRounded", this.CarriageTaxAmountNotRounded));
                    data.Add(new TBase.columnInfo("RoundItemTax", this.RoundItemTax));
                    data.Add(new TBase.columnInfo("CategoryClassificationID", this.CategoryClassificationID));
                    data.Add(new TBase.columnInfo("CarriageNominalCode2", this.CarriageNominalCode));
                    data.Add(new TBase.columnInfo("PostedAccounts", this.PostedAccounts));
                    data.Add(new TBase.columnInfo("PostedAccountsDate", this.PostedAccountsDate));
                    data.Add(new TBase.columnInfo("AccountsDescription", this.AccountsDescription));
                    data.Add(new TBase.columnInfo("Sage200CarriageCostCentre", this._Sage200CarriageCostCentre));
                    data.Add(new TBase.columnInfo("Sage200CarriageDept", this._Sage200CarriageDept));
                    data.Add(new TBase.columnInfo("OurRef", this._OurRef));

                    // This has to come after the TotalNett column is built, because reading
                    // TotalNettCalculated there refreshes _TotalCalculated, which becomes the
                    // stored net.
                    _TotalStored = _TotalCalculated;

                    returnV = DoUpdate(data, ref origVersionNumber, isDraft);

                    // DoUpdate hands back the version number by ref and returns the saved row's
                    // ID. A zero ID sends the loop round again.
                    this.VersionNumber = origVersionNumber;
                    this.ID = returnV;
                } while (returnV == 0);
            if (this._DeliveryAddress != null && _UseUserDeliveryAddress) //seperated because of Calcs issues...
                if (this._DeliveryAddress.SomethingChanged || this._DeliveryAddress.InMemoryDeleted) {
                    if (_DeliveryAddress.SomethingChanged && !_DeliveryAddress.InMemoryDeleted) {
                        if (this._DeliveryAddress.ID <= 0) this._DeliveryAddress.Add_WithoutSiteRef(false);
                        this._DeliveryAddress.Update();
                    }
                    if (this._DeliveryAddress.ID > 0 && this._DeliveryAddress.InMemoryDeleted) this._DeliveryAddress.Delete();
                }

            NormaliseItemOrder();

            if (this._Items_IncludingDeleted != null) {
                foreach (TPurchaseCreditItem item in this._Items_IncludingDeleted) {
                    // New items are added first. Every changed live item then gets this credit's
                    // ID and is saved, and items deleted in memory that already have rows are
                    // deleted.
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted) {
                        if (item.ID <= 0) item.Add(false);
                        item.PurchaseCreditID = this.ID;
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted) item.Delete();
                }
            }
            if (this._DocumentsIncludingDeleted != null) {
                foreach (TDocument document in this._DocumentsIncludingDeleted) {
                    if (document.SomethingChangedDeep && !document.InMemoryDeleted) {
                        if (document.ID <= 0) document.Add(false);
                        document.ForeignObject = this;
                        document.Update();
                    }
                    if (document.ID > 0 && document.InMemoryDeleted) { document.Delete(); }
                }
            }
            if (this._DocumentsNoDataIncludingDeleted != null) {
                foreach (TDocument document in this._DocumentsNoDataIncludingDeleted) {
                    if (document.SomethingChangedDeep && !document.InMemoryDeleted) {
                        if (document.ID <= 0) document.Add(false);
                        document.ForeignObject = this;
                        document.Update();
                    }
                    if (document.ID > 0 && document.InMemoryDeleted) { document.Delete(); }
                }
            }
            if (this._ClassificationContainer != null) {
                // Saves both the explicit classifications and the list that includes defaults, and
                // only when the container has been loaded.
                TClassificationLink.SaveMethod(this.ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(this.ClassificationContainer.ClassificationsIncludingDefaults);
            }
        }

        private void NormaliseItemOrder() {
        }
        private decimal GetNextItemOrderAboveItem(TJobItem item, TJobItem ignoreItem, List<TJobItem> items) {
            decimal maxBelowValue = 0;
            return maxBelowValue + ((item.ItemOrder - maxBelowValue) / 2);
        }

        private int GetNextItemOrder(TJobItem ignoreItem) {
            return Convert.ToInt32(Math.Ceiling(0m)) + 1;
        }

        /// <summary>
        /// Fills the backing fields straight from the row, bypassing the setters, so loading does
        /// no change checks, no tax recalculation and no exchange-date stamping. A missing column
        /// is reported through MissingColumnError.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr) {
            try {
                _CompanyID = AssignValue(this._CompanyID, dr["CompanyID"]);

                _AddressGrouping = AssignValue(this._AddressGrouping, dr["AddressGrouping"]);
                _DeliveryAddressID = AssignValue(this._DeliveryAddressID, dr["DeliveryAddressID"]);
                _Title = AssignValue(this._Title, dr["Title"]);
                _CreditDate = AssignValue(this._CreditDate, dr["CreditDate"]);
                _CreditRef = AssignValue(this._CreditRef, dr["CreditRef"]);
                _CurrencyID = AssignValue(this._CurrencyID, dr["CurrencyID"]);

                _ExchangeRate = AssignValue(this._ExchangeRate, dr["ExchangeRate"]);
                _ExchangeRateDate = AssignValue(this._ExchangeRateDate, dr["ExchangeRateDate"]);

                _TotalStored = AssignValue(this._TotalStored, dr["TotalNett"]);
                _TotalTaxStored = AssignValue(this._TotalTaxStored, dr["TotalTax"]);
                _Carriage = AssignValue(this._Carriage, dr["Carriage"]);
                _CarriageTaxCodeID = AssignValue(this._CarriageTaxCodeID, dr["CarriageTaxCodeID"]);
                _CarriageTaxRate = AssignValue(this._CarriageTaxRate, dr["CarriageTaxRate"]);
                _CarriageTax = AssignValue(this._CarriageTax, dr["CarriageTaxAmount"]);
                _CarriageTaxNotRounded = AssignValue(this._CarriageTaxNotRounded, dr["CarriageTaxAmountNotRounded"]);
                _RoundItemTax = AssignValue(this._RoundItemTax, dr["RoundItemTax"]);
                _CategoryClassificationID = AssignValue(this._CategoryClassificationID, dr["CategoryClassificationID"]);
                _CarriageNominalCode = AssignValue(this._CarriageNominalCode, dr["CarriageNominalCode2"]);
                _PostedAccounts = AssignValue(this._PostedAccounts, dr["PostedAccounts"]);
                _PostedAccountsDate = AssignValue(this._PostedAccountsDate, dr["PostedAccountsDate"]);
                _AccountsDescription = AssignValue(this._AccountsDescription, dr["AccountsDescription"]);
                _Sage200CarriageCostCentre = AssignValue(this._Sage200CarriageCostCentre, dr["Sage200CarriageCostCentre"]);
                _Sage200CarriageDept = AssignValue(this._Sage200CarriageDept, dr["Sage200CarriageDept"]);
                _OurRef = AssignValue(this._OurRef, dr["OurRef"]);

            } catch (IndexOutOfRangeException ex) {
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        #region overrides

        /// <summary>
        /// Returns a string that identifies this object (Title).
        /// </summary>
        /// <returns>Object title</returns>
        public override string ToString() {
            return "Purchase Credit";
        }
        #endregion

        #region IIsGenericSearchable Members and IObjectLinkDescription

        public System.DateTime? StartDate {
            get { return this.CreditDate; }
        }

        /// <summary>
        /// Same format as LinkTitle, e.g. "PC 123". It is also used in CloudStorageFolderPath and
        /// returned as SearchRef.
        /// </summary>
        public string Reference {
            get { return "PC " + this.CreditRef; }
        }
        public System.DateTime LinkDate {
            get { return DateAdded; }
        }

        public string ObjectType { //moved to TSuperBase from TSearchBase
            get { return this._objectFriendlyName; }
        }
        /// <summary>
        /// Live net total including carriage, as plain decimal text with no currency format.
        /// </summary>
        public string ObjectTotal {
            get { return this.TotalNettCalculated.ToString(); }
        }

        public string SearchTitle {
            get { return Title; }
        }
        public DateTime? SearchDateCreated {
            get { return DateTime.Now; }
        }

        public string SearchRef {
            get { return Reference; }
        }
        #endregion

        #region IHasCalls Members
        [NonSerialized]
        [GarroraCacheFlag]
        public bool Calls_CACHED = false;
        [NonSerialized]
        private List<TCall> _Calls;
        /// <summary>
        /// Calls attached by table name and this record's ID, cached until ClearCallCachedFlag or
        /// CreateCall resets the flag.
        /// </summary>
        public List<TCall> Calls {
            get {
                if (!Calls_CACHED) {
                    _Calls = TCall.GetList(DatabaseTableName, this.ID);
                    Calls_CACHED = true;
                }
                return _Calls;
            }
        }
        public void ClearCallCachedFlag() {
            Calls_CACHED = false;
        }

        /// <summary>Creates a call of this kind stamped now, for this record and its company, and adds it.</summary>
        public TCall CreateCall(TCall.eCallType callType)
        {
            // The cache is invalidated first so that the new call appears on the next read of
            // Calls.
            Calls_CACHED = false;
            var call = new TCall(callType);
            call.CallDateAndTime = DateTime.Now;
            call.CompanyID = CompanyID;
            call.ForeignID = ID;
            call.ForeignTable = DatabaseTableName;
            call.Add();
            return call;
        }

        public string FriendlyDescription {
            get {
                return "Purchase Credit";
            }
        }

        #endregion
    }
}
