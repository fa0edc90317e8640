/*
 * Works out a project's money figures and the cost total from the objects linked to it. Quote
 * figures come from active quotes converted into the project currency, and the estimated and
 * actual margins build on one another. Linked invoices, jobs, sales orders and their linker
 * records are loaded on first read and kept behind *_CACHED flags until a Clear method lowers the
 * flag. CreatePurchaseOrder turns the live material items into a new linked purchase order. The
 * cost total walks jobsheet items first, then purchase order items, passing lists of processed
 * items between the two phases so nothing is costed twice, and
 * ItemLinkedToItemOutsideOfThisProject records links to items missing from a project list into
 * CostViolatorContainer entries.
 */
namespace Garrora.Data {
    using Garrora.Attributes;
    using Garrora.Interfaces;
    using Garrora.SLA;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Serialization;

    public partial class TProject : TBase, IHasRates, IHasCostRates, IHasNotes, IIsLinkable, IHasTimeItems, IHasMaterialItems, IHasMiscItems, IHasCurrency, IHasDocuments, IHasEngineerPlanning, IHasUserObjectInterestLinks, IHasCompany, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory, IIsGenericSearchable, IHasActionLists, IBase, IHasJobSheets, IHasInvoices, IHasSalesOrders, IHasPurchaseOrders, IHasGroupedItems, IPrintable, ISiteHistoryItem, IHasClassifications, IHasQuotes, IHasCalls, ICalculateReminders, IObjectWithSLA, IObjectWithSLAInstance, ISupportsPropertyChangeNotificationsV2, ISupportsOldPCN {

        /// <summary>
        /// True only when a LocationAddress exists and its ForeignTable is null or empty; with no
        /// address at all the result is false.
        /// </summary>
        public bool UseUserLocationAddress {
            get {
                bool temp = false;
                if (LocationAddress != null) {
                    if (LocationAddress.ForeignTable == null || LocationAddress.ForeignTable == "") {
                        temp = true;
                    }
                }
                return temp;
            }
            set {
                // The body runs only when propertyChangeChecks accepts the change from the current
                // value. Setting false neither creates an address nor clears _LocationAddressID;
                // it only resets the cached address state below.
                if (propertyChangeChecks(this, this.UseUserLocationAddress, value)) {
                    if (value == true) {
                        //create a new address and link it to this project
                        TAddress newAddress = new TAddress();
                        // Add_WithoutSiteRef runs before the ID is read, so _LocationAddressID
                        // takes the ID of the new address once it has been added.
                        newAddress.Add_WithoutSiteRef(true);
                        newAddress.AddressText = "NEW ADDRESS";
                        newAddress.ParentObject = this;
                        _LocationAddressID = newAddress.ID;
                    }

                    // Lowers the cache flag and empties v3LocationAddress so a later read of
                    // LocationAddress is not answered from the value held before the change.
                    LocationAddress_CACHED = false;
                    v3LocationAddress = "";
                    // GetCurrentMethod inside a setter yields the accessor name
                    // "set_UseUserLocationAddress", and that string is what afterPropertyChanged
                    // receives.
                    afterPropertyChanged(System.Reflection.MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Each of the three getters walks the Quotes list again, so one read makes three passes.
        /// Example: materials 100, labour 250 and misc 30 give 380.
        /// </summary>
        public decimal MainQuoteTotal {
            get {
                return MainQuoteMaterials + MainQuoteLabour + MainQuoteMisc;
            }
        }

        public decimal MainQuoteTotalCost {
            get {
                return MainQuoteMaterialsCost + MainQuoteLabourCost + MainQuoteMiscCost;
            }
        }

        /// <summary>
        /// Only quotes with Active set are summed. Each quote's figure is converted from that
        /// quote's CurrencyID and ExchangeRate into the project's _CurrencyID and ExchangeRate
        /// before it is added. With no active quotes the result is 0.
        /// </summary>
        public decimal MainQuoteMaterials {
            get {
                decimal result = 0;
                foreach (TQuote quote in Quotes.FindAll((o) => o.Active)) {
                    result += Utils.ConvertBetweenExchangeRates(quote.TotalMaterials, quote.CurrencyID, quote.ExchangeRate, _CurrencyID, ExchangeRate);
                }
                return result;
            }
        }

        /// <summary>
        /// Same filter and conversion as MainQuoteMaterials, applied to each quote's
        /// TotalMaterialsCost.
        /// </summary>
        public decimal MainQuoteMaterialsCost {
            get {
                decimal result = 0;
                foreach (TQuote quote in Quotes.FindAll((o) => o.Active)) {
                    result += Utils.ConvertBetweenExchangeRates(quote.TotalMaterialsCost, quote.CurrencyID, quote.ExchangeRate, _CurrencyID, ExchangeRate);
                }
                return result;
            }
        }

        /// <summary>
        /// Labour is taken from each active quote's TotalTimes, converted into the project
        /// currency.
        /// </summary>
        public decimal MainQuoteLabour {
            get {
                decimal result = 0;
                foreach (TQuote quote in Quotes.FindAll((o) => o.Active)) {
                    result += Utils.ConvertBetweenExchangeRates(quote.TotalTimes, quote.CurrencyID, quote.ExchangeRate, _CurrencyID, ExchangeRate);
                }
                return result;
            }
        }

        /// <summary>
        /// Labour cost is taken from each active quote's TotalTimesCost, converted into the project
        /// currency.
        /// </summary>
        public decimal MainQuoteLabourCost {
            get {
                decimal result = 0;
                foreach (TQuote quote in Quotes.FindAll((o) => o.Active)) {
                    result += Utils.ConvertBetweenExchangeRates(quote.TotalTimesCost, quote.CurrencyID, quote.ExchangeRate, _CurrencyID, ExchangeRate);
                }
                return result;
            }
        }

        /// <summary>
        /// Misc is taken from each active quote's TotalMisc, converted into the project currency.
        /// </summary>
        public decimal MainQuoteMisc {
            get {
                decimal result = 0;
                foreach (TQuote quote in Quotes.FindAll((o) => o.Active)) {
                    result += Utils.ConvertBetweenExchangeRates(quote.TotalMisc, quote.CurrencyID, quote.ExchangeRate, _CurrencyID, ExchangeRate);
                }
                return result;
            }
        }

        /// <summary>
        /// Misc cost is taken from each active quote's TotalMiscCost, converted into the project
        /// currency.
        /// </summary>
        public decimal MainQuoteMiscCost {
            get {
                decimal result = 0;
                foreach (TQuote quote in Quotes.FindAll((o) => o.Active)) {
                    result += Utils.ConvertBetweenExchangeRates(quote.TotalMiscCost, quote.CurrencyID, quote.ExchangeRate, _CurrencyID, ExchangeRate);
                }
                return result;
            }
        }

        /// <summary>
        /// Copies one costing item onto a new purchase order line. Sale-side fields map to
        /// purchase-side ones: UnitOfSale goes to UnitOfPurchase, Price to PriceEach and
        /// DiscountAmount to Discount. Update at the end persists the line.
        /// </summary>
        private void AddPurchaseOrderItem(TJobCostingItem item, int purchaseOrderID) {
            TPurchaseOrderItem poItem = new TPurchaseOrderItem();
            poItem.Add();
            poItem.SomethingChanged = true;
            poItem.PurchaseOrderID = purchaseOrderID;
            poItem.Quantity = item.Quantity;
            poItem.ItemOrder = item.ItemOrder;
            poItem.Description = item.Description;
            poItem.Description_PlainText = item.Description_PlainText;
            poItem.UnitOfPurchase = item.UnitOfSale;
            poItem.PriceEach = item.Price;
            poItem.Discount = item.DiscountAmount;
            poItem.PartReference = item.PartRef;
            // ProductID is left unset when the costing item has no Product.
            if (item.Product != null) {
                poItem.ProductID = item.Product.ID;
            }
            poItem.TaxAmount = item.TaxAmount;
            poItem.TaxCodeID = item.TaxCodeID;
            poItem.Update();
        }

        /// <summary>
        /// Add runs first so po.ID can be handed to each new line. The creator is taken from the
        /// current user's contact, and Company, Address and AddressGrouping are copied only when
        /// present. Lines come from MaterialItems not flagged InMemoryDeleted. Finally the order is
        /// updated and linked to this project with the ProjectPO reason.
        /// </summary>
        public TPurchaseOrder CreatePurchaseOrder() {
            TPurchaseOrder po = new TPurchaseOrder();
            po.Add();
            po.SomethingChanged = true;
            po.CreatedByContactID = Utils.GetContactIDFromUser(TBase.GetUserInfo().User);
            po.Lock(false);
            if (Company != null) {
                po.Company = Company;
            }
            if (Address != null) {
                po.Address = Address;
                // AddressGrouping is copied only together with Address, never on its own.
                po.AddressGrouping = AddressGrouping;
            }
            foreach (TJobCostingItem item in MaterialItems.FindAll((o) => !o.InMemoryDeleted)) {
                AddPurchaseOrderItem(item, po.ID);
            }
            po.Update();
            // The TLinker is built only for the effect of its constructor; no reference to it is
            // kept.
            new TLinker(this, po, TLinker.eLinkReason.ProjectPO);
            return po;
        }

        public decimal ContributionValue {
            get {
                // Contribution is a percentage. Example: EstimatedTotalChargeBeforeMarkup 2000 and
                // Contribution 15 give 2000 * 15 / 100 = 300.00, rounded to 2 places.
                return Garrora.Utilities.Rounding.Round(EstimatedTotalChargeBeforeMarkup * Contribution / 100, 2);
            }
        }

        /// <summary>
        /// OverallMarkup is a percentage of the charge before markup. Example: 2000 with a markup
        /// of 12.5 gives 250.00.
        /// </summary>
        [GarroraReportOptions(true, false, "Markup")]
        public decimal MarkupValue {
            get {
                return Garrora.Utilities.Rounding.Round(EstimatedTotalChargeBeforeMarkup * OverallMarkup / 100, 2);
            }
        }

        /// <summary>
        /// Can be negative when the estimated cost exceeds the estimated charge.
        /// </summary>
        [GarroraReportOptions(true, true, "Estimated Margin")]
        public decimal EstimatedMargin {
            get {
                return EstimatedTotalCharge - EstimatedTotalCost;
            }
        }

        /// <summary>
        /// Returns a fraction, not a value multiplied by 100, rounded to 4 places. Example: margin
        /// 300 on a charge of 1200 gives 0.25. A zero charge gives null instead of dividing by
        /// zero.
        /// </summary>
        [GarroraReportOptions(true, false, "Estimated Margin (Percent)", GarroraReportOptions.eDisplayFormat.Percent)]
        public System.Nullable<decimal> EstimatedMarginPercent {
            get {
                if (EstimatedTotalCharge == 0) {
                    return null;
                }
                return Garrora.Utilities.Rounding.Round(EstimatedMargin / EstimatedTotalCharge, 4);
            }
        }


        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Actual Margin (NAtive)", "ActualMarginNativeCurrency")]
        [ObjectTree("Actual Margin (Native)", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public System.Nullable<decimal> ActualMarginNativeCurrency {
            get {
                // This returns null when CostsTotal is null, because ActualMargin is null
                // then. Here the margin is converted from the project currency into the default
                // currency.
                if (ActualMargin == null) {
                    return null;
                }
                return Utils.ConvertBetweenExchangeRates(ActualMargin.Value, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }



        /// <summary>
        /// InvoicesTotal is checked first, so the division never runs on zero. Example: margin 150
        /// on invoices of 1000 gives 0.15, rounded to 4 places. Also null when ActualMargin is
        /// null.
        /// </summary>
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Actual Margin (Percent)", "ActualMarginPercent")]
        [GarroraReportOptions(true, true, "Actual Margin (Percent)", GarroraReportOptions.eDisplayFormat.Percent)]
        [ObjectTree("Actual Margin (Percent)", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        public System.Nullable<decimal> ActualMarginPercent {
            get {
                if (this.InvoicesTotal == 0) {
                    return null;
                }
                if (this.ActualMargin != null) {
                    return Garrora.Utilities.Rounding.Round(this.ActualMargin.Value / this.InvoicesTotal, 4);
                }
                return null;
            }
        }

        /// <summary>
        /// Null only when CostsTotal is null; otherwise InvoicesTotal minus CostsTotal, which may
        /// be negative.
        /// </summary>
        [GarroraReportOptions(true, true, "Actual Margin", GarroraReportOptions.eDisplayFormat.Money)]
        public System.Nullable<decimal> ActualMargin {
            get {
                if (CostsTotal != null) {
                    return this.InvoicesTotal - this.CostsTotal;
                }
                return null;
            }
        }

        /// <summary>
        /// Lowers the flag only; the Invoices list is rebuilt on its next read.
        /// </summary>
        public void ClearInvoicesCachedFlag() {
            this.Invoices_CACHED = false;
        }
        /// <summary>
        /// On first read, or after the flag is lowered, the linked TInvoice objects are fetched in
        /// any link direction and each result is cast directly. Later reads return the same list
        /// instance, so changes a caller makes to it change the cached copy.
        /// </summary>
        public List<TInvoice> Invoices {
            get {
                if (this.Invoices_CACHED == false) {
                    List<TBase> defaultTypeResults = TLinker.GetListOfLinkedObjects(typeof(TInvoice), TLinker.eLinkDirection.ANY, this);
                    this._Invoices = new List<TInvoice>();
                    foreach (TBase res in defaultTypeResults) {
                        this._Invoices.Add((TInvoice)res);
                    }
                    Invoices_CACHED = true;
                }
                return _Invoices;
            }
        }

        /// <summary>
        /// Jobs, and every figure here that reads it (labour hours, material cost, job times and
        /// the cost total), picks up new links only after this flag is lowered.
        /// </summary>
        public void ClearJobsheetsFlag() {
            this.Jobs_CACHED = false;
        }

        /// <summary>
        /// Hours are added as they are, with no currency conversion; with no jobs the result is 0.
        /// </summary>
        [GarroraReportOptions(true, false, "Jobsheet Labour (Hours)", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal JobLabourHours {
            get {
                decimal result = 0;
                foreach (TJob job in Jobs) {
                    result += job.JobHoursUsedTotal;
                }
                return result;
            }
        }

        /// <summary>
        /// When the project has no Currency the default ToString is used; otherwise the currency's
        /// DisplayFormat is the format string. JobMaterialCost is worked out again on every read.
        /// </summary>
        [GarroraReportOptions(true, false, "Jobsheet Material Cost")]
        public string JobMaterialCostFormatted {
            get {
                if (Currency == null) {
                    return JobMaterialCost.ToString();
                } else {
                    return JobMaterialCost.ToString(Currency.DisplayFormat);
                }
            }
        }

        public decimal JobMaterialCost {
            get {
                decimal result = 0;
                foreach (TJob job in Jobs) {
                    // Every job's material cost goes through the exchange conversion into the
                    // project's currency.
                    result += Utils.ConvertBetweenExchangeRates(job.TotalMaterialCostCalculated, job.CurrencyID, job.ExchangeRate, _CurrencyID, ExchangeRate);
                }
                return result;
            }
        }

        /// <summary>
        /// Two conversion steps: each job into the project currency inside JobMaterialCost, then
        /// that sum from the project currency into the default currency.
        /// </summary>
        [GarroraReportOptions(true, false, "Jobsheet Material Cost (Native Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal JobMaterialCostNativeCurrency {
            get {
                return Utils.ConvertBetweenExchangeRates(JobMaterialCost, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }


        /// <summary>
        /// Same lazy pattern as Invoices, for linked TJob objects; ClearJobsheetsFlag forces a
        /// reload.
        /// </summary>
        public List<TJob> Jobs {
            get {
                if (this.Jobs_CACHED == false) {
                    List<TBase> defaultTypeResults = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);
                    this._Jobs = new List<TJob>();
                    foreach (TBase res in defaultTypeResults) {
                        this._Jobs.Add((TJob)res);
                    }
                    Jobs_CACHED = true;
                }
                return _Jobs;
            }
        }

        /// <summary>
        /// Lowers the flag only; SalesOrders is rebuilt on its next read.
        /// </summary>
        public void ClearSalesOrdersCachedFlag() {
            this.SalesOrders_CACHED = false;
        }

        /// <summary>
        /// Same lazy pattern as Invoices, for linked TSalesOrder objects.
        /// </summary>
        public List<TSalesOrder> SalesOrders {
            get {
                if (this.SalesOrders_CACHED == false) {
                    List<TBase> defaultTypeResults = TLinker.GetListOfLinkedObjects(typeof(TSalesOrder), TLinker.eLinkDirection.ANY, this);
                    this._SalesOrders = new List<TSalesOrder>();
                    foreach (TBase res in defaultTypeResults) {
                        this._SalesOrders.Add((TSalesOrder)res);
                    }
                    SalesOrders_CACHED = true;
                }
                return _SalesOrders;
            }
        }

        /// <summary>
        /// Caches the linker records themselves rather than the invoices, for any direction and any
        /// reason, behind a flag separate from Invoices_CACHED.
        /// </summary>
        public List<TLinker> InvoiceLinkersIncludingDeleted {
            get {
                if (this.InvoiceLinkersIncludingDeleted_CACHED == false) {
                    this._InvoiceLinkersIncludingDeleted = TLinker.GetList(typeof(TInvoice), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    InvoiceLinkersIncludingDeleted_CACHED = true;
                }
                return _InvoiceLinkersIncludingDeleted;
            }
        }
        /// <summary>
        /// Linker records to jobs, cached behind their own flag in the same way.
        /// </summary>
        public List<TLinker> JobLinkersIncludingDeleted {
            get {
                if (this.JobLinkersIncludingDeleted_CACHED == false) {
                    this._JobLinkersIncludingDeleted = TLinker.GetList(typeof(TJob), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    JobLinkersIncludingDeleted_CACHED = true;
                }
                return _JobLinkersIncludingDeleted;
            }
        }
        /// <summary>
        /// FindAll builds a new list on each read, leaving out linkers flagged InMemoryDeleted;
        /// editing the returned list does not touch the cache.
        /// </summary>
        public List<TLinker> InvoiceLinkers {
            get {
                return InvoiceLinkersIncludingDeleted.FindAll((o) => !o.InMemoryDeleted);
            }
        }
        /// <summary>
        /// Job linkers without those flagged InMemoryDeleted, as a new list on each read.
        /// </summary>
        public List<TLinker> JobLinkers {
            get {
                return JobLinkersIncludingDeleted.FindAll((o) => !o.InMemoryDeleted);
            }
        }

        /// <summary>
        /// Linker records to sales orders, any direction and reason, cached behind their own flag.
        /// </summary>
        public List<TLinker> SalesOrderLinkersIncludingDeleted {
            get {
                if (this.SalesOrderLinkersIncludingDeleted_CACHED == false) {
                    this._SalesOrderLinkersIncludingDeleted = TLinker.GetList(typeof(TSalesOrder), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    SalesOrderLinkersIncludingDeleted_CACHED = true;
                }
                return _SalesOrderLinkersIncludingDeleted;
            }
        }

        /// <summary>
        /// Sales order linkers without those flagged InMemoryDeleted.
        /// </summary>
        public List<TLinker> SalesOrderLinkers {
            get {
                return SalesOrderLinkersIncludingDeleted.FindAll((o) => !o.InMemoryDeleted);
            }
        }

        /// <summary>
        /// Sums each job's TotalTimes converted from the job's currency into the project's; with no
        /// jobs the result is 0.
        /// </summary>
        public decimal TotalJobTimesCosts {
            get {
                decimal total_material_cost = 0;
                foreach (TJob job in this.Jobs) {
                    total_material_cost += Utils.ConvertBetweenExchangeRates(job.TotalTimes, job.CurrencyID, job.ExchangeRate, _CurrencyID, ExchangeRate);
                }
                return total_material_cost;
            }
        }

        #region new cost calc method that does not use linker directions

        private decimal originalCostCalcMethod() {
            // Passing null means no CostViolatorContainer entries are built; only the total is
            // returned.
            return originalCostCalcMethod(null);
        }

        /// <summary>
        /// Jobsheet items are costed first, then purchase order lines not yet reached. The three
        /// processed lists carry over between the phases so each item is costed at most once. When
        /// containers is given, each costed item gets one entry with ProjectItem set. Example,
        /// taking each conversion to leave figures unchanged: a cost-from-PO material item linked
        /// to a PO line invoiced at 95 adds 95 in phase one, and an unlinked, uninvoiced PO line of
        /// 40 adds 40 in phase two, for 135.
        /// </summary>
        public decimal originalCostCalcMethod(List<CostViolatorContainer> containers) {
            List<TJobItem> all_jitem_processed = new List<TJobItem>();
            List<TPurchaseInvoiceItem> all_pitem_processed = new List<TPurchaseInvoiceItem>();
            List<TPurchaseOrderItem> all_poitem_processed = new List<TPurchaseOrderItem>();
            decimal total = 0;
            #region by Jobsheets first

            foreach (TJob job in Jobs) {
                // Items are read from the including-deleted list and filtered here, so archived or
                // deleted job items never count.
                foreach (TJobItem jitem in job.JobItems_IncludingDeleted.FindAll((o) => !o.ArchivedOrDeleted)) {
                    // The linked PO lines are fetched for every job item. They are needed both to
                    // cost from purchasing and to mark lines handled in the final else branch.
                    List<TBase> lnkd_poitems = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, jitem);
                    // Only material items flagged CostFromPOItems take their cost from purchasing;
                    // every other item uses its own CostTotal.
                    if (jitem.ItemType == eItemType.Material && jitem.CostFromPOItems == true) {
                        //check for linked purchase order items, if they have purchase invoice items then use those [costtotal]'s, else use the [jobitem cost total]
                        if (lnkd_poitems.Count > 0) {
                            foreach (TPurchaseOrderItem poitem in lnkd_poitems) {
                                // A PO line that is archived or deleted, or whose order is missing
                                // or archived, is skipped. If every linked line is skipped, this
                                // job item adds nothing to the total.
                                if (poitem.ArchivedOrDeleted == false && poitem.PurchaseOrder != null && poitem.PurchaseOrder.ArchivedOrDeleted == false) {
                                    // Marked as processed before costing, so phase two never costs
                                    // this line again whichever branch follows.
                                    all_poitem_processed.Add(poitem);
                                    List<TBase> lnkd_piitems = TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoiceItem), TLinker.eLinkDirection.ANY, poitem);
                                    if (lnkd_piitems.Count > 0) {
                                        //we have PI items
                                        foreach (TPurchaseInvoiceItem piItem in lnkd_piitems) {
                                            if (piItem.ArchivedOrDeleted == false && piItem.PurchaseInvoice != null && piItem.PurchaseInvoice.ArchivedOrDeleted == false) {
                                                // The ID check stops one purchase invoice line
                                                // reached through two PO lines from being added
                                                // twice.
                                                if (all_pitem_processed.Find((o) => o.ID == piItem.ID) == null) {
                                                    // The invoice line's TotalNett is converted from its
                                                    // purchase invoice's currency and rate.
                                                    total = total + Utils.ConvertBetweenExchangeRates(piItem.TotalNett, piItem.PurchaseInvoice.CurrencyID, piItem.PurchaseInvoice.ExchangeRate, _CurrencyID, ExchangeRate);
                                                    if (containers != null) {
                                                        CostViolatorContainer c = new CostViolatorContainer(this);
                                                        c.ProjectItem = piItem;
                                                        containers.Add(c);
                                                    }
                                                    all_pitem_processed.Add(piItem);
                                                }
                                            }
                                        }

                                    } else {
                                        // With no invoice lines, the job item's own CostTotal is
                                        // used instead. The processed check makes this happen once
                                        // even when the item links to several uninvoiced PO lines:
                                        // a cost of 80 linked to two such lines adds 80, not 160.
                                        if (all_jitem_processed.Find((o) => o.ID == jitem.ID) == null) {
                                            // The job item's cost is converted using its job's
                                            // currency and exchange rate.
                                            total = total + Utils.ConvertBetweenExchangeRates(jitem.CostTotal, job.CurrencyID, job.ExchangeRate, _CurrencyID, ExchangeRate);
                                            if (containers != null) {
                                                CostViolatorContainer c = new CostViolatorContainer(this);
                                                c.ProjectItem = jitem;
                                                containers.Add(c);
                                            }
                                            all_jitem_processed.Add(jitem);
                                        }
                                    }
                                }
                            }
                        } else {
                            // A cost-from-PO item with no linked PO lines falls back to its own
                            // CostTotal.
                            if (all_jitem_processed.Find((o) => o.ID == jitem.ID) == null) {
                                total = total + Utils.ConvertBetweenExchangeRates(jitem.CostTotal, job.CurrencyID, job.ExchangeRate, _CurrencyID, ExchangeRate);
                                if (containers != null) {
                                    CostViolatorContainer c = new CostViolatorContainer(this);
                                    c.ProjectItem = jitem;
                                    containers.Add(c);
                                }
                                all_jitem_processed.Add(jitem);
                            }
                        }
                    } else {
                        // For items costed directly, every linked PO line is marked processed
                        // without any archive check, so phase two cannot add the purchase cost on
                        // top of the job item's cost.
                        if (all_jitem_processed.Find((o) => o.ID == jitem.ID) == null) {
                            foreach (TBase a in lnkd_poitems) {
                                all_poitem_processed.Add((TPurchaseOrderItem)a);
                            }
                            total = total + Utils.ConvertBetweenExchangeRates(jitem.CostTotal, job.CurrencyID, job.ExchangeRate, _CurrencyID, ExchangeRate);
                            if (containers != null) {
                                CostViolatorContainer c = new CostViolatorContainer(this);
                                c.ProjectItem = jitem;
                                containers.Add(c);
                            }
                            all_jitem_processed.Add(jitem);
                        }
                    }
                }

            }
            #endregion

            #region by PO's next


            // Phase two covers PO lines on the project's purchase orders that phase one did not
            // mark.
            foreach (TPurchaseOrder po in PurchaseOrders) {

                foreach (TPurchaseOrderItem poi in po.Items) {
                    if (poi.ArchivedOrDeleted == false && poi.PurchaseOrder.ArchivedOrDeleted == false && all_poitem_processed.Find((o) => o.ID == poi.ID) == null) {
                        // Marked before costing, so a line met twice in this loop is costed once.
                        all_poitem_processed.Add(poi);
                        List<TBase> lnkd_piitems = TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoiceItem), TLinker.eLinkDirection.ANY, poi);
                        if (lnkd_piitems.Count > 0) {
                            foreach (TBase b in lnkd_piitems) {
                                // Invoice lines already costed in phase one are skipped by ID.
                                if (all_pitem_processed.Find((o) => o.ID == b.ID) == null) {
                                    TPurchaseInvoiceItem piItem = (TPurchaseInvoiceItem)b;
                                    if (piItem.ArchivedOrDeleted == false && piItem.PurchaseInvoice != null && piItem.PurchaseInvoice.ArchivedOrDeleted == false) {
                                        total = total + Utils.ConvertBetweenExchangeRates(piItem.TotalNett, piItem.PurchaseInvoice.CurrencyID, piItem.PurchaseInvoice.ExchangeRate, _CurrencyID, ExchangeRate);
                                        if (containers != null) {
                                            CostViolatorContainer c = new CostViolatorContainer(this);
                                            c.ProjectItem = piItem;
                                            containers.Add(c);
                                        }
                                        all_pitem_processed.Add(piItem);
                                    }
                                }
                            }
                        } else {
                            //this has not been picked up for costing in the job's code above therefore it no other costs should have been captured
                            total = total + Utils.ConvertBetweenExchangeRates(poi.TotalNett, po.CurrencyID, po.ExchangeRate, _CurrencyID, ExchangeRate);
                            // Lines costed from their own TotalNett get a container entry like
                            // every other costed item.
                            if (containers != null) {
                                CostViolatorContainer c = new CostViolatorContainer(this);
                                c.ProjectItem = poi;
                                containers.Add(c);
                            }
                        }
                    }
                }

            }
            #endregion

            // The total is in the project's currency.
            return total;
        }

        //this method returns a List of items which ARE linked to items that are not contained withing the master project, and they will be the master most likely item in each tree.
        private List<TBase> ItemLinkedToItemOutsideOfThisProject(List<TBase> project_ALL_linked_items, TBase itemToCheck, List<CostViolatorContainer> costViolaterInfoList, bool containerListOnlyContainsViolations) {
            List<TBase> result = new List<TBase>();
            //fetch items linked to this item and check whether they are in the project.

            //Jobitems > POitems > PIitems      checks
            for (int i = 3; i >= 1; i--) {
                List<TBase> linkedToAnotherItem = null;
                if (i == 3) {
                    linkedToAnotherItem = TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, itemToCheck);
                } else if (i == 2) {
                    linkedToAnotherItem = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrderItem), TLinker.eLinkDirection.ANY, itemToCheck);
                } else if (i == 1) {
                    linkedToAnotherItem = TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoiceItem), TLinker.eLinkDirection.ANY, itemToCheck);
                }

                // Each of the three values of i assigns a list, so this check only guards against
                // a null from the lookup.
                if (linkedToAnotherItem != null) {

                    foreach (TBase linkedItem in linkedToAnotherItem) {
                        // Archived or deleted linked items are skipped before their parent is
                        // examined.
                        if (linkedItem.ArchivedOrDeleted == false) {
                            // shouldReview becomes true when the linked item's job, order or
                            // invoice is missing or archived, and such items are then ignored.
                            bool shouldReview = false;
                            if (linkedItem is TJobItem) {
                                if (((TJobItem)linkedItem).Job == null || ((TJobItem)linkedItem).Job.ArchivedOrDeleted == true) {
                                    shouldReview = true;
                                }
                            } else if (linkedItem is TPurchaseOrderItem) {
                                if (((TPurchaseOrderItem)linkedItem).PurchaseOrder == null || ((TPurchaseOrderItem)linkedItem).PurchaseOrder.ArchivedOrDeleted == true) {
                                    shouldReview = true;
                                }
                            } else if (linkedItem is TPurchaseInvoiceItem) {
                                if (((TPurchaseInvoiceItem)linkedItem).PurchaseInvoice == null || ((TPurchaseInvoiceItem)linkedItem).PurchaseInvoice.ArchivedOrDeleted == true) {
                                    shouldReview = true;
                                }
                            }
                            if (shouldReview == false) {
                                bool linkedItemExistsInThisProject = false;
                                // Being absent from the project's list is what makes an item a
                                // violation. linkedItemExistsInThisProject is set to true on
                                // every violation found for itemToCheck. It is passed on
                                // inverted into the sub item.
                                if (project_ALL_linked_items.Find((o) => o._databaseTableName == linkedItem._databaseTableName && o.ID == linkedItem.ID) == null) {
                                    linkedItemExistsInThisProject = true;
                                    if (result.Contains(itemToCheck) == false) {
                                        result.Add(itemToCheck);
                                    }
                                    // In violations-only mode, each outside link is stored as a
                                    // sub item with false.
                                    if (containerListOnlyContainsViolations && costViolaterInfoList != null) {
                                        // The container is found by table name and ID, so repeated
                                        // findings for one item collect in a single entry.
                                        CostViolatorContainer c = costViolaterInfoList.Find((o) => o.ProjectItem._databaseTableName == itemToCheck._databaseTableName && o.ProjectItem.ID == itemToCheck.ID);
                                        if (c == null) {
                                            c = new CostViolatorContainer(this);
                                            costViolaterInfoList.Add(c);
                                            c.ProjectItem = itemToCheck;
                                        }
                                        c.LinkedItems.Add(new CostViolatorContainer_SubItem(linkedItem, false, this));
                                    }
                                }
                                // In full mode every live link is recorded with
                                // !linkedItemExistsInThisProject: false for items outside the
                                // project, true for items inside it, which matches what
                                // violations-only mode stores.
                                if (containerListOnlyContainsViolations == false && costViolaterInfoList != null) {
                                    CostViolatorContainer c = costViolaterInfoList.Find((o) => o.ProjectItem._databaseTableName == itemToCheck._databaseTableName && o.ProjectItem.ID == itemToCheck.ID);
                                    if (c == null) {
                                        c = new CostViolatorContainer(this);
                                        costViolaterInfoList.Add(c);
                                        c.ProjectItem = itemToCheck;
                                    }
                                    c.LinkedItems.Add(new CostViolatorContainer_SubItem(linkedItem, !linkedItemExistsInThisProject, this));
                                }

                            }
                        }
                    }
                }
            }

            // In full mode this makes sure itemToCheck has a container even when it has no live
            // links.
            if (containerListOnlyContainsViolations == false && costViolaterInfoList != null) {
                CostViolatorContainer c = costViolaterInfoList.Find((o) => o.ProjectItem._databaseTableName == itemToCheck._databaseTableName && o.ProjectItem.ID == itemToCheck.ID);
                if (c == null) {
                    c = new CostViolatorContainer(this);
                    costViolaterInfoList.Add(c);
                    c.ProjectItem = itemToCheck;
                }
            }

            // Callers can test Count to learn whether itemToCheck links to anything outside the
            // project list.
            return result;
        }



        #endregion
    }
}
