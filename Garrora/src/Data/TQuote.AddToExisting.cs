/*
 * Turns a quote's items into lines on invoices, sales orders and jobs, and fills in defaults and
 * checks privileges when a quote record is added. CreateInvoice builds a new invoice from the
 * quote and its company, then adds lines in one of three ways: one combined line, one combined
 * line per item type, or each item on its own line in GroupAndItemOrder order. Callout and
 * carriage can be added as separate lines. The AddXToExisting methods do the same line-level work
 * on an invoice, sales order or job the caller already holds, and each overload without a save
 * flag forwards with that flag set to true. After lines are added, TLinker records tie the quote,
 * and sometimes each source item, to the target.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Garrora.Interfaces;
using Garrora.Print;
using Core.Exceptions;
using TConst = Garrora.TConst;

namespace Garrora.Data {
	/// <summary>
	/// TQuote represents a Quote in the database
	/// </summary>
	public partial class TQuote:
		TBase,
		IHasNotes,
		IHasDocuments,
		IHasClassifications,
		IIsLinkable,
		IHasActionLists,
		IHasSalesProcess,
		IHasRates,
		IHasCostRates,
		IHasItems,
		IHasMaterialItems,
		IHasTimeItems,
		IHasMiscItems,
		IHasCurrency,
		IHasCompany,
		IHasUserLocationAddress,
		IHasSalesOrders,
		IHasJobSheets,
		IHasInvoices,
		IObjectLinkDescription,
		IHasProjects,
		IHasCalloutCharge,
		IHasDefaultDate,
		IHasPurchaseOrders,
		IHasGroupedItems,
		IIsGenericSearchable,
		IPrintable,
	    Interfaces.IHasSalesEnquiries,
	    IHasCalls,
	    IRemoteCustomerIsolation,
	    IRemoteSiteIsolation,
		IHasItemNumber,
		IHasEquipmentLinks,
		IHasEquipment,
		IHasHistory,
		ISupportsPropertyChangeNotificationsV2,
		IHasPCNCalculatedFields,
		IHasTemplates {

		#region TInvoice CreateInvoice(List<TQuoteItem> qItems)

		/// <summary>
		/// The onlySelected argument is not read here; qItems is used as given. Header fields are
		/// copied first, then lines are added according to grouping, then the invoice is updated
		/// and linked. A grouping value outside the four handled branches produces an invoice with
		/// header fields only.
		/// </summary>
		public TInvoice CreateInvoice( List<TQuoteItem> qItems, eCreateInvoiceGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage, bool groupTravel, bool includeCallout, TQuoteInvoiceCreationTaxWrapper taxWrapper ) {
            var inv = new TInvoice();
            // Add is called before any field is set. The matching Update comes only after all
            // header fields and lines are in place.
            inv.Add();
            inv.SomethingChanged = true;
            inv.Commissioned = Commissioned;
            inv.InvoiceDate = DateTime.Today;
            inv.OrderReference = CustRef;
            inv.InvoiceReference = OurRef;
            inv.Terms = Terms;
		    inv.NettMonthly = NettMonthly;
            // Notes are copied only when the setting is on and the quote has text, so an empty
            // quote note leaves the invoice's notes as Add left them.
            if ( Settings.Invoices.Creation.CopyNotesFromQuotes && !string.IsNullOrEmpty( Notes ) ) {
                inv.Notes = Notes;
            }
            // The grouped view is carried over only for the two groupings that keep individual
            // item lines. Single-item and per-type groupings produce combined lines instead.
            if ( Settings.Grouping.RetainGrouping_Q_INV ) {
                if ( grouping == eCreateInvoiceGrouping.seperately || grouping == eCreateInvoiceGrouping.materialsOnly ) {
        		    inv.GroupedView = GroupedView;
                }
            }
            // When there is a company, its Terms and NettMonthly replace the quote values copied
            // above. The invoice address prefers InvoiceAddress, then MainAddress, and is left
            // unset if both are null. With no company, the quote's terms remain.
            var inv_Company = Company;
            if ( inv_Company != null ) {
                inv.CompanyID = inv_Company.ID;
                if ( inv_Company.InvoiceAddress != null ) {
                    inv.InvoiceAddressID = inv_Company.InvoiceAddress.ID;
                } else if ( inv_Company.MainAddress != null ) {
                    inv.InvoiceAddressID = inv_Company.MainAddress.ID;
                }
                inv.Terms = inv_Company.Terms;
                inv.NettMonthly = inv_Company.NettMonthly;
            }
            inv.DeliveryAddressID = LocationAddressID;
            inv.Currency = Currency;
            inv.ExchangeRate = ExchangeRate;
            inv.ExchangeRateDate = ExchangeRateDate;
            // Carriage goes on the invoice header only when both mergeCarriage and includeCarriage
            // are true. When includeCarriage is true and mergeCarriage false, it becomes a
            // separate line further down. The non-short-circuit & gives the same result as && for
            // these bools.
            if ( mergeCarriage & includeCarriage ) {
                inv.Carriage = Carriage;
                // The first provider's nominal, cost centre and department are used only when
                // accounts integration is enabled. The second provider is matched whatever the
                // integration flag says, and every other case uses the third provider's nominal.
                // Every line-adding method in this file repeats this choice with its own nominals.
                if ( Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200 ) {
                    inv.CarriageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
                    inv.Sage200CarriageCostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
                    inv.Sage200CarriageDept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
                } else if ( Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero ) {
                    inv.CarriageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
                } else {
                    inv.CarriageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
                }
            }
            inv.CarriageTaxCodeID = CarriageTaxCodeID;
            inv.CarriageTaxRate = CarriageTaxRate;
            // The tax code is found by matching its code string: the company's GeneralVATCode, or
            // the global general code when there is no company or that code is null. If nothing
            // matches, taxCodeID stays null.
            if ( grouping == eCreateInvoiceGrouping.singleItem ) {
                var taxCode = TTaxCode.GetList().Find( o => o.Code == ( Company?.GeneralVATCode ?? Settings.Tax.GeneralTaxCode ) );
                int? taxCodeID = null;
                if ( taxCode != null ) {
                    taxCodeID = taxCode.ID;
                }
                // The materialsOnly test is always true inside this branch, so callout follows
                // includeCallout alone. Carriage is folded in only when it was not merged onto the
                // header. Smart selection is on, so when every summed part shares one tax code,
                // that code is used instead of taxCodeID.
                AddItemsAsSingleItemToExistingInvoice( qItems, inv, Settings.Quotes.InvoiceCreation.SingleItemText, includeCallout && ( grouping != eCreateInvoiceGrouping.materialsOnly ), true, !mergeCarriage & includeCarriage, taxCodeID, true );
            } else if ( grouping == eCreateInvoiceGrouping.TimeMaterialsMisc ) {
                int? taxCodeTime = null;
                int? taxCodeMisc = null;
                int? taxCodeMat = null;
                if ( taxWrapper != null ) {
                    if ( taxWrapper.MatCode != null ) {
                        taxCodeMat = taxWrapper.MatCode.ID;
                    }
                    if ( taxWrapper.MiscCode != null ) {
                        taxCodeMisc = taxWrapper.MiscCode.ID;
                    }
                    if ( taxWrapper.TimeCode != null ) {
                        taxCodeTime = taxWrapper.TimeCode.ID;
                    }
                }
                if ( qItems.FindAll( o => o.ItemType == eItemType.Time ).Count > 0 ) {
                    // The five-argument overload saves the invoice after each combined line and
                    // does no smart tax selection.
                    AddItemsAsSingleItemToExistingInvoice( qItems.FindAll( o => o.ItemType == eItemType.Time ), inv, "Total labour for quote", false, taxCodeTime );
                }
                if ( qItems.FindAll( o => o.ItemType == eItemType.Material ).Count > 0 ) {
                    AddItemsAsSingleItemToExistingInvoice( qItems.FindAll( o => o.ItemType == eItemType.Material ), inv, "Total materials for quote", false, taxCodeMat );
                }
                if ( qItems.FindAll( o => o.ItemType == eItemType.Misc ).Count > 0 ) {
                    AddItemsAsSingleItemToExistingInvoice( qItems.FindAll( o => o.ItemType == eItemType.Misc ), inv, "Total misc for quote", false, taxCodeMisc );
                }
                // Callout and carriage become their own lines here, added only when positive. Each
                // call also saves the invoice.
                if ( includeCallout && Callout > 0 ) {
                    AddCalloutItemToExistingInvoice(inv);
                }
                if ( !mergeCarriage & includeCarriage && Carriage > 0 ) {
                    AddCarriageItemToExistingInvoice(inv);
                }
            } else if ( grouping == eCreateInvoiceGrouping.seperately || grouping == eCreateInvoiceGrouping.materialsOnly ) {
                if ( grouping == eCreateInvoiceGrouping.materialsOnly ) {
                    // Items are copied into a new list before sorting so the caller's list keeps
                    // its order. List.Sort is not stable, so items with equal GroupAndItemOrder
                    // may swap.
                    var copyQI = new List<TQuoteItem>( qItems.FindAll( o => o.ItemType == eItemType.Material ) );
                    copyQI.Sort(delegate(TQuoteItem a, TQuoteItem b) {
                                    return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
                                });
                    foreach (var o in copyQI) {
                        AddQuoteItemToInvoice(o, inv, groupTravel);
                    }
                } else {
                    var copyQI = new List<TQuoteItem>(qItems);
                    copyQI.Sort(delegate(TQuoteItem a, TQuoteItem b) {
                                    return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
                                });
                    foreach (var o in copyQI) {
                        AddQuoteItemToInvoice(o, inv, groupTravel);
                    }
                }
                // For materialsOnly, callout is left off even when includeCallout is true.
                if ( includeCallout && ( grouping != eCreateInvoiceGrouping.materialsOnly ) && Callout > 0 ) {
                    AddCalloutItemToExistingInvoice( inv );
                }
                if ( !mergeCarriage & includeCarriage && Carriage > 0 ) {
                    AddCarriageItemToExistingInvoice( inv );
                }
            }
            inv.Update();

            // Links the quote to the invoice. Then every project linked to this quote with
            // ProjectQuote is also linked to the new invoice with ProjectINV.
            new TLinker( this, inv, TLinker.eLinkReason.CreateInvFromQuote );

            var linkedProjects = TLinker.GetListOfLinkedObjects( typeof(TProject), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ProjectQuote );
            foreach (TBase project in linkedProjects ) {
                new TLinker( project, inv, TLinker.eLinkReason.ProjectINV );
            }

            return inv;
		}

		#endregion

		#region AddCalloutItemToExistingInvoice(TInvoice invoice) / AddCalloutItemToExistingInvoice(TInvoice invoice, bool updateInvoice)

		/// <summary>
		/// Forwards with updateInvoice true, so the invoice is saved after the line is added.
		/// </summary>
		public void AddCalloutItemToExistingInvoice(TInvoice invoice) {
			AddCalloutItemToExistingInvoice(invoice,true);
		}

		/// <summary>
		/// When Callout is zero or negative, nothing happens: no lock, line, save or link.
		/// Otherwise one line is added with quantity 1, markup 0, price equal to Callout, the
		/// callout tax code and the quote number in PartRef. With updateInvoice false, the caller
		/// must save the invoice, though the link is still created.
		/// </summary>
		public void AddCalloutItemToExistingInvoice(TInvoice invoice, bool updateInvoice) {
			if (Callout>0) {
				invoice.Lock(false);
				invoice.SomethingChanged = true;
				var invItem = new TInvoiceItem();
				invoice.AddItem(invItem);
				invItem.ItemDate = DateTime.Now;
				invItem.Markup = 0;
				invItem.Quantity = 1;
				invItem.Price = this.Callout;
				invItem.Description = "Callout charge";
				invItem.PartRef = "QUOTE " + FullQuoteNumber;
				invItem.TaxCodeID = CalloutTaxCodeID;
                if ( Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200 ) {
                    invItem.SageNominalCode = Settings.Accounts.Sage200.CalloutSalesNominal;
                    invItem.Sage200CostCentre = Settings.Accounts.Sage200.CalloutSalesNominalCC;
                    invItem.Sage200Dept = Settings.Accounts.Sage200.CalloutSalesNominalDept;
                } else if ( Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero ) {
                    invItem.SageNominalCode = Settings.Accounts.Xero.CalloutSalesNominal;
                } else {
                    invItem.SageNominalCode = Settings.Accounts.SageL50.CalloutSalesNominal;
                }
                if (updateInvoice) {
					invoice.Update();
				}
				new TLinker(this,invoice,TLinker.eLinkReason.CreateInvFromQuote);
			}
		}

		#endregion

		#region AddItemsAsSingleItemToExistingInvoice(List<TQuoteItem> qItems, TInvoice invoice, string itemText, bool includeCallout, int? taxCodeID = null)

		/// <summary>
		/// Saves the invoice, leaves carriage out and turns smart tax selection off.
		/// </summary>
		public void AddItemsAsSingleItemToExistingInvoice(List<TQuoteItem> qItems, TInvoice invoice, string itemText,
		                                                  bool includeCallout, int? taxCodeID) {

		    AddItemsAsSingleItemToExistingInvoice( qItems, invoice, itemText, includeCallout, true, false, taxCodeID, false );
		}

	    /// <summary>
	    /// Sums each item's Total, plus Callout and Carriage when asked, into one line with
	    /// quantity 1. It also collects the distinct tax codes seen. Example: items of 100 and 50
	    /// with code 1, plus an included callout of 20 with code 2, give price 170 and codes {1,2}.
	    /// Smart selection then falls back to taxCodeID. Without the callout, code 1 is used
	    /// whatever taxCodeID is.
	    /// </summary>
	    public void AddItemsAsSingleItemToExistingInvoice(List<TQuoteItem> qItems, TInvoice invoice, string itemText,
		                                                  bool includeCallout, bool updateInvoice,
		                                                  bool includeCarriage, int? taxCodeID, bool smartTaxCodeSelection = false) {
			invoice.Lock(true);
			invoice.SomethingChanged = true;
			decimal total = 0;
			var taxCodes = new List<int>();
			foreach (var qItem in qItems) {
				total += qItem.Total;
				if (!taxCodes.Contains(qItem.TaxCodeID)) {
					taxCodes.Add(qItem.TaxCodeID);
				}
			}
			if (includeCallout) {
				total += Callout;
				// Callout joins the total whatever its value, but its tax code is counted only
				// when positive. So a zero callout does not stop smart selection from finding a
				// single code. Carriage below follows the same rule.
				if ((Callout > 0) && !taxCodes.Contains(this.CalloutTaxCodeID)) {
					taxCodes.Add(this.CalloutTaxCodeID);
				}
			}
			if (includeCarriage) {
				if ((Carriage > 0) && !taxCodes.Contains(this.CarriageTaxCodeID)) {
					taxCodes.Add(this.CarriageTaxCodeID);
				}
				total += Carriage;
			}
			// An empty qItems list with no callout or carriage still adds a line priced at 0. In
			// that case taxCodes is empty, so only taxCodeID can set the tax code.
			var invItem = new TInvoiceItem();
			invoice.AddItem(invItem);
			invItem.ItemDate = DateTime.Now;
			invItem.Markup = 0;
			invItem.Quantity = 1;
			invItem.Price = total;
			invItem.Description = itemText;
			invItem.PartRef = "QUOTE " + FullQuoteNumber;
		    // If smart selection is on but the codes differ and taxCodeID is null, the line's tax
		    // code is not set here.
		    if (smartTaxCodeSelection && (taxCodes.Count == 1)) {
		        invItem.TaxCodeID = taxCodes[0];
		    } else if (taxCodeID != null) {
		        invItem.TaxCodeID = (int) taxCodeID;
		    }
		    if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200) {
		        invItem.SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
                invItem.Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
                invItem.Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
            } else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero) {
                invItem.SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
		    } else {
                invItem.SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
            }
		    if (updateInvoice) {
				invoice.Update();
			}

			// Each source item is linked to the single combined line, then the quote to the
			// invoice. These links are made even when updateInvoice is false and the invoice has
			// not been saved.
			foreach (var qItem in qItems) {
				new TLinker(qItem,invItem,TLinker.eLinkReason.CreateInvFromQuote);
			}
	        new TLinker(this,invoice,TLinker.eLinkReason.CreateInvFromQuote);
		}

		#endregion

		#region SetDefaultValues()

		/// <summary>
		/// Fills in blank fields and overwrites several others. Active, RoundItemTax and
		/// GroupedView are always reset from settings. With a company, currency, NettMonthly, Terms
		/// and Commissioned always come from it, while the tax codes are set only when still 0.
		/// Without a company, both tax codes are always replaced and Commissioned is left alone.
		/// </summary>
		public void SetDefaultValues() {

			if( string.IsNullOrWhiteSpace(Prefix) ) {
				Prefix = Settings.Quotes.Defaults.DefaultPrefix;
			}
			// default(DateTime) has Year 1, so this detects a quote date that was never assigned.
			if (QuoteDate.Year == 1) {
				QuoteDate = DateTime.Today;
			}
			Active = true;

			RoundItemTax = Settings.Tax.RoundVATPerItem;

			// The test is on the classification object, but the ID is what gets set.
			if (QuoteCategoryClassification == null) {
				QuoteCategoryClassificationID = Settings.Quotes.Defaults.DefaultCategoryID;
			}
			if (QuoteStatusClassification == null) {
				QuoteStatusClassificationID = Settings.Quotes.Defaults.DefaultStatusID;
			}

			if (Company != null) {
				Currency = Company.Currency;
				if (this.CalloutTaxCodeID == 0) {
					CalloutTaxCodeID = TTaxCode.GetIDFromCode(Company.CalloutVATCode);
				}
				if (this.CarriageTaxCodeID == 0) {
					CarriageTaxCodeID = TTaxCode.GetIDFromCode(Company.CarriageVATCode);
				}
				NettMonthly = Company.NettMonthly;
				Terms = Company.Terms;
				Commissioned = Company.Commissioned;
			} else {
				Currency = TCurrency.DefaultCurrency;
				CarriageTaxCodeID = TTaxCode.GetIDFromCode( Settings.Tax.CarriageTaxCode );
				CalloutTaxCodeID = TTaxCode.GetIDFromCode( Settings.Tax.CalloutTaxCode );
				NettMonthly = Settings.CRM.CompanyNettMonthly;
				Terms = Settings.CRM.CompanyPaymentTerms;
			}
			if (string.IsNullOrEmpty(Title)) {
				Title = "<New Quote>";
			}
			this.GroupedView = Settings.Grouping.Defaults.GroupingQuotes;
		}

		#endregion

		#region Add() overrides

		/// <summary>
		/// Checks the privilege, sets defaults, then calls base.Add. Defaults are set before the
		/// base add here, while Add(bool, bool) sets them after.
		/// </summary>
		public override void Add() {
			if (!HasPrivs(TConst.ePriv.CanCreateQuote)) {
				throw new Core.Exceptions.NoRights("Cannot create a Quote, you do not have the correct privileges");
			}
			SetDefaultValues();
			base.Add();
		}

		/// <summary>
		/// Checks the privilege, then forwards with setDefaultValues true, which checks it again.
		/// </summary>
		public override void Add(bool CreateDraft) {
			if (!HasPrivs(TConst.ePriv.CanCreateQuote)) {
				throw new Core.Exceptions.NoRights("Cannot create a Quote, you do not have the correct privileges");
			}
			Add(CreateDraft, true);
		}

		/// <summary>
		/// The template flag and a new GUID string are set before Add(true), so the draft is
		/// created already marked as a template.
		/// </summary>
		public void AddAsTemplate()
		{
			_IsTemplate = true;
			_TemplateGUID = Guid.NewGuid().ToString();
			Add(true);
		}

	    /// <summary>
	    /// Runs base.Add(CreateDraft) first, then sets defaults only when asked, so passing false
	    /// keeps whatever values the caller has set.
	    /// </summary>
	    public void Add(bool CreateDraft, bool setDefaultValues) {
			if (!HasPrivs(TConst.ePriv.CanCreateQuote)) {
				throw new Core.Exceptions.NoRights("Cannot create a Quote, you do not have the correct privileges");
			}
			base.Add(CreateDraft);
			if (setDefaultValues) {
				SetDefaultValues();
			}
		}

		#endregion

		#region AddCalloutItemToExistingSO(TSalesOrder so) / AddCalloutItemToExistingSO(TSalesOrder so, bool updateSO)

		public void AddCalloutItemToExistingSO(TSalesOrder so) {
			AddCalloutItemToExistingSO(so,true);
		}

		/// <summary>
		/// Adds the line whatever Callout is. The price is Callout and the item date is the quote
		/// date. With updateSO false, the caller must save the order, and the link is created
		/// either way.
		/// </summary>
		public void AddCalloutItemToExistingSO(TSalesOrder so, bool updateSO) {
			so.Lock(false);
			so.SomethingChanged = true;
			var soItem = new TSalesOrderItem();
			so.AddItem(soItem);
			soItem.Markup = 0;
			soItem.ItemDate = QuoteDate;
			soItem.Quantity = 1;
			soItem.Price = Callout;
			soItem.Description = "Callout";
			soItem.PartRef = "Quote " + FullQuoteNumber;
			soItem.TaxCodeID = CalloutTaxCodeID;
            if ( Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200 ) {
                soItem.SageNominalCode = Settings.Accounts.Sage200.CalloutSalesNominal;
                soItem.Sage200CostCentre = Settings.Accounts.Sage200.CalloutSalesNominalCC;
                soItem.Sage200Dept = Settings.Accounts.Sage200.CalloutSalesNominalDept;
            } else if ( Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero ) {
                soItem.SageNominalCode = Settings.Accounts.Xero.CalloutSalesNominal;
            } else {
                soItem.SageNominalCode = Settings.Accounts.SageL50.CalloutSalesNominal;
            }
            if (updateSO) {
				so.Update();
			}
			new TLinker(this, so, TLinker.eLinkReason.CreateSOFromQuote);
		}

		#endregion

		#region AddCarriageItemToExistingSO(TSalesOrder so) / AddCarriageItemToExistingSO(TSalesOrder so, bool updateSO)

		public void AddCarriageItemToExistingSO(TSalesOrder so) {
			AddCarriageItemToExistingSO(so, true);
		}

		/// <summary>
		/// The tax code comes from the sales order's CarriageTaxCodeID, not the quote's. The line
		/// is added whatever Carriage is.
		/// </summary>
		public void AddCarriageItemToExistingSO(TSalesOrder so, bool updateSO) {
			so.Lock(false);
			so.SomethingChanged = true;
			var soItem = new TSalesOrderItem();
			so.AddItem(soItem);
			soItem.Markup = 0;
			soItem.ItemDate = this.QuoteDate;
			soItem.Quantity = 1;
			soItem.Price = Carriage;
			soItem.Description = "Carriage";
			soItem.PartRef = "Quote " + FullQuoteNumber;
			soItem.TaxCodeID = so.CarriageTaxCodeID;
            if ( Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200 ) {
                soItem.SageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
                soItem.Sage200CostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
                soItem.Sage200Dept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
            } else if ( Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero ) {
                soItem.SageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
            } else {
                soItem.SageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
            }
            if (updateSO) {
				so.Update();
			}
			new TLinker(this, so, TLinker.eLinkReason.CreateSOFromQuote);
		}

		#endregion

		#region AddCarriageItemToExistingInvoice(TInvoice inv) / AddCarriageItemToExistingInvoice(TInvoice inv, bool updateInv)

		public void AddCarriageItemToExistingInvoice(TInvoice inv) {
			AddCarriageItemToExistingInvoice(inv, true);
		}

		/// <summary>
		/// The line is dated with the quote date and uses the quote's carriage tax code.
		/// CreateInvoice calls this only when Carriage is positive, but this method does not check
		/// Carriage itself.
		/// </summary>
		public void AddCarriageItemToExistingInvoice(TInvoice inv, bool updateInv) {
			inv.Lock(false);
			inv.SomethingChanged = true;
			var invItem = new TInvoiceItem();
			inv.AddItem(invItem);
			invItem.ItemDate = DateTime.Now;
			invItem.Markup = 0;
			invItem.ItemDate = QuoteDate;
			invItem.Quantity = 1;
			invItem.Price = Carriage;
			invItem.Description = "Carriage";
			invItem.PartRef = "Quote " + FullQuoteNumber;
			invItem.TaxCodeID = CarriageTaxCodeID;
            if ( Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200 ) {
                invItem.SageNominalCode = Settings.Accounts.Sage200.CarriageSalesNominal;
                invItem.Sage200CostCentre = Settings.Accounts.Sage200.CarriageSalesNominalCC;
                invItem.Sage200Dept = Settings.Accounts.Sage200.CarriageSalesNominalDept;
            } else if ( Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero ) {
                invItem.SageNominalCode = Settings.Accounts.Xero.CarriageSalesNominal;
            } else {
                invItem.SageNominalCode = Settings.Accounts.SageL50.CarriageSalesNominal;
            }
            if (updateInv) {
				inv.Update();
			}
			new TLinker(this, inv, TLinker.eLinkReason.CreateInvFromQuote);
		}

		#endregion

		#region AddItemsToExistingSO(List<TQuoteItem> quoteItems, TSalesOrder so) / AddItemsToExistingSO(List<TQuoteItem> quoteItems, TSalesOrder so, bool updateSO)

		public void AddItemsToExistingSO(List<TQuoteItem> quoteItems, TSalesOrder so) {
			AddItemsToExistingSO(quoteItems, so, true);
		}

		/// <summary>
		/// With updateSO true, the order is reloaded before lines are added and updated afterwards.
		/// With false, neither happens and saving is left to the caller. Items are added in
		/// GroupAndItemOrder order from a sorted copy.
		/// </summary>
		public void AddItemsToExistingSO(List<TQuoteItem> quoteItems, TSalesOrder so, bool updateSO) {
			if (updateSO) {
				so.Reload();
			}
			so.Lock(true);
			so.SomethingChanged = true;
			var copyQI = new List<TQuoteItem>(quoteItems);
			copyQI.Sort(delegate(TQuoteItem a, TQuoteItem b) {
				            	return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
			            	});
            foreach (var o in copyQI) {
				AddQuoteItemToSO(o, so);
			}
			if (updateSO) {
				so.Update();
			}
			new TLinker(this, so, TLinker.eLinkReason.CreateSOFromQuote);
		}

		#endregion

		#region AddItemsToExistingInvoice(List<TQuoteItem> quoteItems, TInvoice inv) / AddItemsToExistingInvoice(List<TQuoteItem> quoteItems, TInvoice inv, bool updateInv)

		public void AddItemsToExistingInvoice(List<TQuoteItem> quoteItems, TInvoice inv, bool groupTravel) {
			AddItemsToExistingInvoice(quoteItems, inv, groupTravel, true);
		}

		/// <summary>
		/// Follows the same reload, lock, sort, add and update sequence as the sales order version.
		/// groupTravel is passed through to AddQuoteItemToInvoice for each item.
		/// </summary>
		public void AddItemsToExistingInvoice(List<TQuoteItem> quoteItems, TInvoice inv, bool groupTravel, bool updateInv) {
			if (updateInv) {
				inv.Reload();
			}
			inv.Lock(true);
			inv.SomethingChanged = true;
			var copyQI = new List<TQuoteItem>(quoteItems);
			copyQI.Sort(delegate(TQuoteItem a, TQuoteItem b) {
				return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
				});
			foreach (var o in copyQI) {
				AddQuoteItemToInvoice(o, inv, groupTravel);
			}
			if (updateInv) {
				inv.Update();
			}
			new TLinker(this, inv, TLinker.eLinkReason.CreateInvFromQuote);
		}

		#endregion

		#region AddItemsToExistingJob(List<TQuoteItem> quoteItems, TJob job) / AddItemsToExistingJob(List<TQuoteItem> quoteItems, TJob job, bool updateJob)

		public void AddItemsToExistingJob(List<TQuoteItem> quoteItems, TJob job) {
			AddItemsToExistingJob(quoteItems, job, true);
		}

		/// <summary>
		/// Follows the same reload, lock, sort, add and update sequence, adding each item through
		/// AddQuoteItemToJob. The job is then linked to the quote with CreateJobFromQuote, even
		/// when it was not saved here.
		/// </summary>
		public void AddItemsToExistingJob(List<TQuoteItem> quoteItems, TJob job, bool updateJob) {
			if (updateJob) {
				job.Reload();
			}
			job.Lock(true);
			job.SomethingChanged = true;
			var copyQI = new List<TQuoteItem>(quoteItems);
			copyQI.Sort(delegate(TQuoteItem a, TQuoteItem b) {
				            	return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
			            	});
			foreach (var o in copyQI) {
				AddQuoteItemToJob(o, job);
			}
			if (updateJob) {
				job.Update();
			}
			new TLinker(this, job, TLinker.eLinkReason.CreateJobFromQuote);
		}

		#endregion
	}
}
