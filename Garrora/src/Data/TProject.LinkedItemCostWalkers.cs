/*
 * Walks a project's linked cost chain from job items down to purchase order items, purchase
 * invoice items and purchase credit items. The walkers share caller-owned visited lists keyed by
 * ID, so an item reached by several paths is handled once. On any pass other than Two they only
 * fill those lists. On pass Two the project's CostSetting picks one level to count: each item
 * there goes through ItemLinkedToItemOutsideOfThisProject into violators, and its value is
 * converted to the project currency and added to tot, with credits under a counted invoice item
 * subtracted. Descent stops at the counted level, and the caller reuses the same lists and tot
 * across walkers, so what one records the others skip.
 */
namespace Garrora.Data
{
    using System;
    using System.Collections.Generic;
    using Garrora.Interfaces;
    using Garrora.Utilities;
    using Garrora.SLA;
    using System.Linq.Expressions;
    using static Garrora.Data.TBase;
    using static Garrora.Data.TProject;
    using static Garrora.Data.TJob;

    public partial class TProject : TBase, IHasRates, IHasCostRates, IHasNotes, IIsLinkable, IHasTimeItems, IHasMaterialItems, IHasMiscItems, IHasCurrency, IHasDocuments, IHasEngineerPlanning, IHasUserObjectInterestLinks, IHasCompany, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory, IIsGenericSearchable, IHasActionLists, IBase, IHasJobSheets, IHasInvoices, IHasSalesOrders, IHasPurchaseOrders, IHasGroupedItems, IPrintable, ISiteHistoryItem, IHasClassifications, IHasQuotes, IHasCalls, ICalculateReminders, IObjectWithSLA, IObjectWithSLAInstance, ISupportsPropertyChangeNotificationsV2, ISupportsOldPCN
    {
        /// <summary>
        /// Entry walker for job items. The foreach casts every element of tmpList to TJobItem, so a
        /// non-null element of another type throws InvalidCastException. Because tot is a nullable
        /// decimal, a null tot stays null through every += and -=, so the caller must start it at a
        /// value such as 0.
        /// </summary>
        void _GetLinkedItemsOrCalcCost_JobItems(List<TBase> tmpList, List<TBase> violators, List<TJobItem> jobitems, List<TPurchaseOrderItem> poitems, List<TPurchaseInvoiceItem> piitems, List<TPurchaseCreditItem> pcitems, eLinkedItemCostPass pass, List<TBase> linkedItems, List<CostViolatorContainer> costViolaterInfoList, bool containerListOnlyContainsViolations, ref decimal? tot)
        {
            // An item is skipped when it is null, archived or deleted, when its job is missing,
            // archived or deleted, or when its ID is already in jobitems from an earlier walker or
            // path.
            foreach (TJobItem ji in tmpList)
                if (ji != null && !ji.ArchivedOrDeleted && ji.Job != null && !ji.Job.ArchivedOrDeleted && jobitems.Find(o => o.ID == ji.ID) == null)
                {
                    // WHEN LOOPING THROUGH JOB ITEMS (WHOLE RAID), WE ALSO CHECK THE LINKED PO AND PI ITEMS
                    if (pass == eLinkedItemCostPass.Two && this.CostSetting == Settings.Projects.eProjectCostMode.JC_JobItems)
                    {
                        //Simply count the jobmtg items and stop
                        //No linked POs, PIs or PCs are counted up
                        violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, ji, costViolaterInfoList, containerListOnlyContainsViolations));

                        //Convert all to the project currency and exchange rate
                        if (ji.Job.CurrencyID == this._CurrencyID)
                            tot += Utils.ConvertBetweenExchangeRates(ji.CostTotal, ji.Job.CurrencyID, ji.Job.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                        else
                            tot += Utils.ConvertBetweenExchangeRates(ji.CostTotal, ji.Job.CurrencyID, ji.Job.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);
                    }
                    else
                    {
                        // Reached on any pass other than Two, or on pass Two when job items are
                        // not the costed level. On these paths the walk descends into the item's
                        // purchase order items, and the job item's own cost is never added.
                        foreach (TPurchaseOrderItem poi in ji.POItems)
                            if (!poi.ArchivedOrDeleted && poi.PurchaseOrder != null && !poi.PurchaseOrder.ArchivedOrDeleted && poitems.Find(z => z.ID == poi.ID) == null)
                            {
                                // Purchase order items are the costed level only for the two
                                // PO-based cost modes. In every other case the walk goes one level
                                // deeper into invoice items instead of counting the order item.
                                if (pass == eLinkedItemCostPass.Two &&
                                    (this.CostSetting == Settings.Projects.eProjectCostMode.JC_POItems || this.CostSetting == Settings.Projects.eProjectCostMode.POItems_LinkedToProjectJob))
                                {
                                    // The violator check runs only for items that are actually
                                    // counted, so violators reflects exactly what contributed to
                                    // tot.
                                    violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, poi, costViolaterInfoList, containerListOnlyContainsViolations));

                                    //Convert all to the project currency and exchange rate
                                    if (poi.PurchaseOrder.CurrencyID == this._CurrencyID)
                                        tot += Utils.ConvertBetweenExchangeRates(poi.TotalNett, poi.PurchaseOrder.CurrencyID, poi.PurchaseOrder.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                                    else
                                        tot += Utils.ConvertBetweenExchangeRates(poi.TotalNett, poi.PurchaseOrder.CurrencyID, poi.PurchaseOrder.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);
                                }
                                else
                                {
                                    // Invoice items pass the same archived, deleted,
                                    // missing-parent and already-visited filters as the order
                                    // items above them.
                                    foreach (TPurchaseInvoiceItem pii in poi.PurchaseInvoiceItems)
                                        if (!pii.ArchivedOrDeleted && pii.PurchaseInvoice != null && !pii.PurchaseInvoice.ArchivedOrDeleted && piitems.Find(z => z.ID == pii.ID) == null)
                                        {
                                            // When invoice items are costed, each one is added and
                                            // its credit items are subtracted. For example, an
                                            // invoice item converting to 100 with one credit item
                                            // converting to 30 raises tot by 70.
                                            if (pass == eLinkedItemCostPass.Two && (this.CostSetting == Settings.Projects.eProjectCostMode.JC_PIItems || this.CostSetting == Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob))
                                            {
                                                // The invoice item is checked against the project
                                                // before its value and its credits are applied.
                                                violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, pii, costViolaterInfoList, containerListOnlyContainsViolations));

                                                //Convert all to the project currency and exchange rate
                                                if (pii.PurchaseInvoice.CurrencyID == this._CurrencyID)
                                                    tot += Utils.ConvertBetweenExchangeRates(pii.TotalNett, pii.PurchaseInvoice.CurrencyID, pii.PurchaseInvoice.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                                                else
                                                    tot += Utils.ConvertBetweenExchangeRates(pii.TotalNett, pii.PurchaseInvoice.CurrencyID, pii.PurchaseInvoice.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);

                                                // Credit items are visited only inside this counted
                                                // branch. On other passes or cost modes, pcitems
                                                // therefore gains nothing from this walker.
                                                foreach (TPurchaseCreditItem pci in pii.PurchaseCreditItems)
                                                {
                                                    // Each credit item gets its own violator check,
                                                    // because it can be linked outside the project
                                                    // independently of its invoice item.
                                                    violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, pci, costViolaterInfoList, containerListOnlyContainsViolations));

                                                    //Convert all to the project currency and exchange rate
                                                    if (pci.PurchaseCredit.CurrencyID == this._CurrencyID)
                                                        tot -= Utils.ConvertBetweenExchangeRates(pci.TotalNett, pci.PurchaseCredit.CurrencyID, pci.PurchaseCredit.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                                                    else
                                                        tot -= Utils.ConvertBetweenExchangeRates(pci.TotalNett, pci.PurchaseCredit.CurrencyID, pci.PurchaseCredit.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);

                                                    // Records the credit item as seen for the caller
                                                    // once its value has been taken off tot.
                                                    pcitems.Add(pci);
                                                }
                                            }

                                            // The invoice item is marked visited on every pass,
                                            // whether or not it was counted. A later walker then
                                            // skips it, so it can never be added twice.
                                            piitems.Add(pii);
                                        }
                                }

                                // Order items are recorded only after their invoice items have
                                // been walked. The ID check at entry still blocks a second visit
                                // from another job item.
                                poitems.Add(poi);
                            }
                    }

                    // The job item is appended last, after its whole chain below has been
                    // processed.
                    jobitems.Add(ji);
                }
        }

        /// <summary>
        /// Variant for additional labour job items. It never descends into order, invoice or credit
        /// items, and on pass Two it counts every qualifying job item whatever CostSetting is.
        /// </summary>
        void _GetLinkedItemsOrCalcCost_JobItems_ADDITIONAL_LABOUR(List<TBase> tmpList, List<TBase> violators, List<TJobItem> jobitems, List<TPurchaseOrderItem> poitems, List<TPurchaseInvoiceItem> piitems, eLinkedItemCostPass pass, List<TBase> linkedItems, List<CostViolatorContainer> costViolaterInfoList, bool containerListOnlyContainsViolations, ref decimal? tot)
        {
            // Uses the same validity filter as the main job-item walker, except that the jobitems
            // ID check is not part of the entry condition.
            foreach (TJobItem ji in tmpList)
                if (ji != null && !ji.ArchivedOrDeleted && ji.Job != null && !ji.Job.ArchivedOrDeleted)
                {
                    // WHEN LOOPING THROUGH JOB ITEMS (WHOLE RAID) IN THIS SCENARIO (WE ARE LOOPING THOURGH ADDITIONAL LABOUR), WE *DONT* LOOK AT OTHER LINKED ITEMS

                    if (pass == eLinkedItemCostPass.Two)
                    {
                        //Simply count the jobmtg items and stop
                        //No linked POs, PIs or PCs are counted up
                        violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, ji, costViolaterInfoList, containerListOnlyContainsViolations));

                        //Convert all to the project currency and exchange rate
                        if (ji.Job.CurrencyID == this._CurrencyID)
                            tot += Utils.ConvertBetweenExchangeRates(ji.CostTotal, ji.Job.CurrencyID, ji.Job.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                        else
                            tot += Utils.ConvertBetweenExchangeRates(ji.CostTotal, ji.Job.CurrencyID, ji.Job.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);
                    }

                    // Here the ID check guards only the append to jobitems, not the cost above it.
                    // A job item already in jobitems is still counted on pass Two.
                    if (jobitems.Find(o => o.ID == ji.ID) == null)
                        jobitems.Add(ji);
                }
        }

        /// <summary>
        /// Walks purchase order items given directly by the caller, with the same counting rules as
        /// the order-item level reached from job items. The jobitems parameter is not read here.
        /// </summary>
        void _GetLinkedItemsOrCalcCost_POItems(List<TPurchaseOrderItem> poitemstoloopthrough, List<TBase> violators, List<TJobItem> jobitems, List<TPurchaseOrderItem> poitems, List<TPurchaseInvoiceItem> piitems, List<TPurchaseCreditItem> pcitems, eLinkedItemCostPass pass, List<TBase> linkedItems, List<CostViolatorContainer> costViolaterInfoList, bool containerListOnlyContainsViolations, ref decimal? tot)
        {
            // An order item is skipped when it is archived or deleted, already in poitems, or its
            // purchase order is missing, archived or deleted.
            foreach (TPurchaseOrderItem poi in poitemstoloopthrough)
                if (!poi.ArchivedOrDeleted && poitems.Find(o => o.ID == poi.ID) == null && poi.PurchaseOrder != null && !poi.PurchaseOrder.ArchivedOrDeleted)
                {
                    // In the PO-based cost modes on pass Two, the order item's net total is
                    // counted and its invoice items are not visited.
                    if (pass == eLinkedItemCostPass.Two &&
                        (this.CostSetting == Settings.Projects.eProjectCostMode.JC_POItems || this.CostSetting == Settings.Projects.eProjectCostMode.POItems_LinkedToProjectJob))
                    {
                        // The violator check runs before the value is added, mirroring every other
                        // counted level.
                        violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, poi, costViolaterInfoList, containerListOnlyContainsViolations));

                        //Convert all to the project currency and exchange rate
                        if (poi.PurchaseOrder.CurrencyID == this._CurrencyID)
                            tot += Utils.ConvertBetweenExchangeRates(poi.TotalNett, poi.PurchaseOrder.CurrencyID, poi.PurchaseOrder.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                        else
                            tot += Utils.ConvertBetweenExchangeRates(poi.TotalNett, poi.PurchaseOrder.CurrencyID, poi.PurchaseOrder.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);
                    }
                    else
                    {
                        // Reached on earlier passes, or on pass Two outside the PO-based modes.
                        // The walk goes down to invoice items, which are counted only in the
                        // PI-based modes.
                        foreach (TPurchaseInvoiceItem pii in poi.PurchaseInvoiceItems)
                            if (!pii.ArchivedOrDeleted && pii.PurchaseInvoice != null && !pii.PurchaseInvoice.ArchivedOrDeleted && piitems.Find(z => z.ID == pii.ID) == null)
                            {
                                // Same decision as at the invoice level of the job-item walker. In
                                // the PI-based modes on pass Two, the invoice item is added and
                                // its credits are subtracted.
                                if (pass == eLinkedItemCostPass.Two && (this.CostSetting == Settings.Projects.eProjectCostMode.JC_PIItems || this.CostSetting == Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob))
                                {
                                    // Checks whether the invoice item is linked to something
                                    // outside this project before it contributes to tot.
                                    violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, pii, costViolaterInfoList, containerListOnlyContainsViolations));

                                    //Convert all to the project currency and exchange rate
                                    if (pii.PurchaseInvoice.CurrencyID == this._CurrencyID)
                                        tot += Utils.ConvertBetweenExchangeRates(pii.TotalNett, pii.PurchaseInvoice.CurrencyID, pii.PurchaseInvoice.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                                    else
                                        tot += Utils.ConvertBetweenExchangeRates(pii.TotalNett, pii.PurchaseInvoice.CurrencyID, pii.PurchaseInvoice.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);

                                    // Every credit item under a counted invoice item reduces tot
                                    // by its converted net total.
                                    foreach (TPurchaseCreditItem pci in pii.PurchaseCreditItems)
                                    {
                                        // Credit items are checked against the project one by one,
                                        // as at the other levels.
                                        violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, pci, costViolaterInfoList, containerListOnlyContainsViolations));

                                        //Convert all to the project currency and exchange rate
                                        if (pci.PurchaseCredit.CurrencyID == this._CurrencyID)
                                            tot -= Utils.ConvertBetweenExchangeRates(pci.TotalNett, pci.PurchaseCredit.CurrencyID, pci.PurchaseCredit.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                                        else
                                            tot -= Utils.ConvertBetweenExchangeRates(pci.TotalNett, pci.PurchaseCredit.CurrencyID, pci.PurchaseCredit.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);

                                        // Adds the credit item to the caller's credit list after
                                        // its subtraction.
                                        pcitems.Add(pci);
                                    }
                                }

                                // The invoice item is marked visited whether or not it was
                                // counted, so later walkers sharing piitems skip it.
                                piitems.Add(pii);
                            }
                    }

                    // The order item is recorded after its invoice items, so one pass over it
                    // covers its whole subtree.
                    poitems.Add(poi);
                }
        }

        /// <summary>
        /// Walks invoice items given directly by the caller, the lowest entry point. Only invoice
        /// and credit items are touched; jobitems and poitems are not read here.
        /// </summary>
        void _GetLinkedItemsOrCalcCost_PIItems(List<TPurchaseInvoiceItem> piitemstoloopthrough, List<TBase> violators, List<TJobItem> jobitems, List<TPurchaseOrderItem> poitems, List<TPurchaseInvoiceItem> piitems, List<TPurchaseCreditItem> pcItems, eLinkedItemCostPass pass, List<TBase> linkedItems, List<CostViolatorContainer> costViolaterInfoList, bool containerListOnlyContainsViolations, ref decimal? tot)
        {
            // Applies the same filter as the invoice level elsewhere: not archived or deleted, not
            // already in piitems, and with a live purchase invoice.
            foreach (TPurchaseInvoiceItem pii in piitemstoloopthrough)
                if (!pii.ArchivedOrDeleted && piitems.Find(o => o.ID == pii.ID) == null && pii.PurchaseInvoice != null && !pii.PurchaseInvoice.ArchivedOrDeleted)
                {
                    // Outside the PI-based cost modes, or on any pass but Two, the item is only
                    // recorded and nothing is added to tot.
                    if (pass == eLinkedItemCostPass.Two && (this.CostSetting == Settings.Projects.eProjectCostMode.JC_PIItems || this.CostSetting == Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob))
                    {
                        // The violator check comes first, so a counted invoice item always appears
                        // in the violator evaluation.
                        violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, pii, costViolaterInfoList, containerListOnlyContainsViolations));

                        //Convert all to the project currency and exchange rate
                        if (pii.PurchaseInvoice.CurrencyID == this._CurrencyID)
                            tot += Utils.ConvertBetweenExchangeRates(pii.TotalNett, pii.PurchaseInvoice.CurrencyID, pii.PurchaseInvoice.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                        else
                            tot += Utils.ConvertBetweenExchangeRates(pii.TotalNett, pii.PurchaseInvoice.CurrencyID, pii.PurchaseInvoice.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);

                        // Subtracts each linked credit item's converted net total, so the invoice
                        // item contributes its amount net of credits.
                        foreach (TPurchaseCreditItem pci in pii.PurchaseCreditItems)
                        {
                            // Each credit item can independently link outside the project, so it
                            // gets its own check.
                            violators.AddRange(ItemLinkedToItemOutsideOfThisProject(linkedItems, pci, costViolaterInfoList, containerListOnlyContainsViolations));

                            //Convert all to the project currency and exchange rate
                            if (pci.PurchaseCredit.CurrencyID == this._CurrencyID)
                                tot -= Utils.ConvertBetweenExchangeRates(pci.TotalNett, pci.PurchaseCredit.CurrencyID, pci.PurchaseCredit.ExchangeRate, this._CurrencyID, this.ExchangeRate, 2);
                            else
                                tot -= Utils.ConvertBetweenExchangeRates(pci.TotalNett, pci.PurchaseCredit.CurrencyID, pci.PurchaseCredit.ExchangeRate, this._CurrencyID, this.ExchangeRate, 3);

                            // Adds the credit item to pcItems, the caller's shared credit list.
                            pcItems.Add(pci);
                        }
                    }

                    // Marks the invoice item visited in the shared list regardless of pass or cost
                    // mode.
                    piitems.Add(pii);
                }
        }
    }
}
