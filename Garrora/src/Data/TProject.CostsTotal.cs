/*
 * Works out a project's actual cost and sell totals, and exposes its linked quotes, purchase
 * orders, purchase invoices and job costing items as filtered and sorted views. CostSetting picks
 * how cost is found. The Job, PO and PI modes sum the stored totals of linked documents, converted
 * into the project's currency. The item-level modes walk job costing items or job items through
 * GetLinkedItemsOrCalcCost in two passes. The Job, PO and PI modes return null when
 * HasAdditionalProjects finds a counted record that is also linked to another live project. The
 * cost result and the quote, PO and PI lists are each loaded once and reused until their _CACHED
 * flag is cleared.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.SLA;


namespace Garrora.Data
{
    public partial class TProject : TBase, IHasRates, IHasCostRates,
             IHasNotes, IIsLinkable, IHasTimeItems, IHasMaterialItems,
             IHasMiscItems, ISupportsPropertyChangeNotificationsV2, IHasCurrency, IHasDocuments, IHasEngineerPlanning, IHasUserObjectInterestLinks,
             IHasCompany, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory, IIsGenericSearchable, IHasActionLists,
             IHasJobSheets, IHasInvoices, IHasSalesOrders, IHasPurchaseOrders, IHasGroupedItems, IPrintable, ISiteHistoryItem, IHasClassifications, IHasQuotes, IHasCalls,
             ICalculateReminders, IObjectWithSLA, IObjectWithSLAInstance, ISupportsOldPCN
    {
        /// <summary>
        /// Walks the cost sources that CostSetting selects and hands them to the
        /// _GetLinkedItemsOrCalcCost_* helpers. The helpers all receive the same four typed lists,
        /// finalPassItems and the running total by reference. The result lists job items, then PO
        /// items, then PI items, then credit items. tot carries the accumulated total, or null on
        /// pass Two when any item was still put into finalPassItems. pass, linkedItems and the
        /// violator list go to the helpers unchanged, so the helpers decide what is totalled or
        /// recorded for each item.
        /// </summary>
        public List<TBase> GetLinkedItemsOrCalcCost(List<TBase> linkedItems, out decimal? tot, eLinkedItemCostPass pass
            , List<CostViolatorContainer> costViolaterInfoList
            , bool containerListOnlyContainsViolations
            )
        {
            // Filled by the helpers; on pass Two a non-empty list turns the total into null.
            List<TBase> finalPassItems = new List<TBase>();

            // These four lists collect items across every source and loop below, and they become
            // the returned list in this order.
            List<TJobItem> jobItemList = new List<TJobItem>();
            List<TPurchaseOrderItem> poItemList = new List<TPurchaseOrderItem>();
            List<TPurchaseInvoiceItem> piItemList = new List<TPurchaseInvoiceItem>();
            List<TPurchaseCreditItem> pcItemList = new List<TPurchaseCreditItem>();

            // Starts at zero so the helpers can add to it by reference; if no branch below
            // matches, zero is what comes back.
            tot = 0.0m;

            // Job-costing modes: each live job costing item adds its linked job items, then its PO
            // items, then its PI items.
            if ((CostSetting == Settings.Projects.eProjectCostMode.JC_JobItems) || (CostSetting == Settings.Projects.eProjectCostMode.JC_POItems) || (CostSetting == Settings.Projects.eProjectCostMode.JC_PIItems))
            {
                foreach (TJobCostingItem tjci in JobCostingItems)
                {
                    // Clears the cache flags of this item's POItems and PIItems before those lists
                    // are read below.
                    tjci.POItems_CACHED = false;
                    tjci.PIItems_CACHED = false;

                    // Asks the linker for TJobItem objects linked to this costing item in either
                    // direction.
                    List<TBase> linkedJobItemsAndPIItems = TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, tjci);

                    _GetLinkedItemsOrCalcCost_JobItems(linkedJobItemsAndPIItems, finalPassItems, jobItemList, poItemList, piItemList, pcItemList, pass, linkedItems, costViolaterInfoList, containerListOnlyContainsViolations, ref tot);
                    _GetLinkedItemsOrCalcCost_POItems(tjci.POItems, finalPassItems, jobItemList, poItemList, piItemList, pcItemList, pass, linkedItems, costViolaterInfoList, containerListOnlyContainsViolations, ref tot);
                    _GetLinkedItemsOrCalcCost_PIItems(tjci.PIItems, finalPassItems, jobItemList, poItemList, piItemList, pcItemList, pass, linkedItems, costViolaterInfoList, containerListOnlyContainsViolations, ref tot);
                }
            }

            // In both job-linked modes, each job first sends its job items through the job item
            // helper, skipping items deleted in memory. A job that is archived or deleted still
            // calls the helper, but with an empty list.
            if ((CostSetting == Settings.Projects.eProjectCostMode.POItems_LinkedToProjectJob) || (CostSetting == Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob))
            {
                foreach (TJob j in Jobs)
                {
                    // Rebuilt for each job, so the helper sees one job's items at a time.
                    List<TBase> linkedJobItemsAndPIItems = new List<TBase>();

                    if (!j.ArchivedOrDeleted)
                        foreach (TJobItem ji in j.JobItems_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                            linkedJobItemsAndPIItems.Add(ji);

                    _GetLinkedItemsOrCalcCost_JobItems(linkedJobItemsAndPIItems, finalPassItems, jobItemList, poItemList, piItemList, pcItemList, pass, linkedItems, costViolaterInfoList, containerListOnlyContainsViolations, ref tot);
                }
            }

            // PO mode then adds each job item's purchase order items. It keeps only PO items that
            // are not archived or deleted and whose parent purchase order exists and is not
            // archived or deleted.
            if (CostSetting == Settings.Projects.eProjectCostMode.POItems_LinkedToProjectJob)
            {
                foreach (TJob j in Jobs)
                {
                    if (!j.ArchivedOrDeleted)
                    {
                        foreach (TJobItem ji in j.JobItems_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                        {
                            // A fresh list for each job item, so the helper sees only that item's
                            // filtered PO items.
                            List<TPurchaseOrderItem> newpoi = new List<TPurchaseOrderItem>();

                            foreach (TPurchaseOrderItem poi in ji.POItems)
                            {
                                if ((!poi.ArchivedOrDeleted) && (poi.PurchaseOrder != null) && (!poi.PurchaseOrder.ArchivedOrDeleted))
                                    newpoi.Add(poi);
                            }

                            _GetLinkedItemsOrCalcCost_POItems(newpoi, finalPassItems, jobItemList, poItemList, piItemList, pcItemList, pass, linkedItems, costViolaterInfoList, containerListOnlyContainsViolations, ref tot);
                        }
                    }
                }
            }
            else if (CostSetting == Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob)
            {
                foreach (TJob j in Jobs)
                {
                    if (!j.ArchivedOrDeleted)
                    {
                        foreach (TJobItem ji in j.JobItems_IncludingDeleted.FindAll(o => !o.InMemoryDeleted))
                        {
                            List<TPurchaseOrderItem> newpoi = new List<TPurchaseOrderItem>();

                            foreach (TPurchaseOrderItem poi in ji.POItems)
                            {
                                if ((!poi.ArchivedOrDeleted) && (poi.PurchaseOrder != null) && (!poi.PurchaseOrder.ArchivedOrDeleted))
                                    newpoi.Add(poi);
                            }

                            foreach (TPurchaseOrderItem poi in newpoi)
                            {
                                // One list for each PO item, keeping invoice items that are not
                                // archived or deleted and whose parent purchase invoice exists and
                                // is not archived or deleted.
                                List<TPurchaseInvoiceItem> newpii = new List<TPurchaseInvoiceItem>();

                                foreach (TPurchaseInvoiceItem pii in poi.PurchaseInvoiceItems)
                                {
                                    if ((!pii.ArchivedOrDeleted) && (pii.PurchaseInvoice != null) && (!pii.PurchaseInvoice.ArchivedOrDeleted))
                                        newpii.Add(pii);
                                }

                                _GetLinkedItemsOrCalcCost_PIItems(newpii, finalPassItems, jobItemList, poItemList, piItemList, pcItemList, pass, linkedItems, costViolaterInfoList, containerListOnlyContainsViolations, ref tot);
                            }

                        }
                    }
                }

            }

            // With AlwaysAddJobLabourToCost set, time items also go through the labour helper.
            // Unlike the other helpers, that one is not given the credit item list.
            if (Settings.Projects.AlwaysAddJobLabourToCost)
            {
                if ((CostSetting == Settings.Projects.eProjectCostMode.POItems_LinkedToProjectJob) || (CostSetting == Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob))
                {
                    foreach (TJob j in Jobs)
                    {
                        List<TBase> linkedJobItemsAndPIItems = new List<TBase>();

                        // In the job-linked modes, labour comes from the Times of each job that is
                        // not archived or deleted, skipping items deleted in memory.
                        if (!j.ArchivedOrDeleted)
                            foreach (TJobItem ji in j.Times.FindAll(o => !o.InMemoryDeleted))
                                linkedJobItemsAndPIItems.Add(ji);

                        _GetLinkedItemsOrCalcCost_JobItems_ADDITIONAL_LABOUR(linkedJobItemsAndPIItems, finalPassItems, jobItemList, poItemList, piItemList, pass, linkedItems, costViolaterInfoList, containerListOnlyContainsViolations, ref tot);

                    }
                }
                else if ((CostSetting == Settings.Projects.eProjectCostMode.JC_JobItems) || (CostSetting == Settings.Projects.eProjectCostMode.JC_POItems) || (CostSetting == Settings.Projects.eProjectCostMode.JC_PIItems))
                {
                    // In the job-costing modes, labour comes from the job items linked to each
                    // costing item, keeping only those whose ItemType is Time.
                    foreach (TJobCostingItem tjci in JobCostingItems)
                    {
                        List<TBase> linkedJobItemsAndPIItems = TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, tjci);

                        List<TBase> linkedLabour = new List<TBase>();

                        foreach (TBase tb in linkedJobItemsAndPIItems)
                        {
                            // The cast relies on the linker having been asked for TJobItem, so
                            // every returned object is expected to be one.
                            if ((((TJobItem)tb).ItemType == eItemType.Time))
                                linkedLabour.Add(tb);
                        }

                        _GetLinkedItemsOrCalcCost_JobItems_ADDITIONAL_LABOUR(linkedLabour, finalPassItems, jobItemList, poItemList, piItemList, pass, linkedItems, costViolaterInfoList, containerListOnlyContainsViolations, ref tot);

                    }

                }

            }


            // Orders the result by type, not by discovery order: all job items, then PO items,
            // then PI items, then credit items.
            List<TBase> orderedLinkedItems = new List<TBase>();
            orderedLinkedItems.AddRange(jobItemList);
            orderedLinkedItems.AddRange(poItemList);
            orderedLinkedItems.AddRange(piItemList);
            orderedLinkedItems.AddRange(pcItemList);



            // final check, if we are calculating cost on the second pass and there are items in the finalpass list, the total can't be relied on

            if (pass == eLinkedItemCostPass.Two)
            {
                if (finalPassItems.Count > 0)
                {
                    tot = null; // invalidate it
                }

            }

            // The ordered list is returned on both passes; __CostsTotal feeds the pass One result
            // back in as linkedItems for pass Two.
            return (orderedLinkedItems);

        }


        /// <summary>
        /// Converts the cached cost from the project's currency and exchange rate into the default
        /// currency and its rate. A null cost stays null rather than becoming zero.
        /// </summary>
        [CalculatedProperty]
        [ObjectTree("Actual Cost (Native)", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, false, "Actual Cost", GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Actual Cost (Native)", "CostsTotalCachedForSpeed_NativeCurrency")]
        public decimal? CostsTotalCachedForSpeed_NativeCurrency
        {
            get
            {
                if (CostsTotalCachedForSpeed != null)
                    return Utils.ConvertBetweenExchangeRates(CostsTotalCachedForSpeed.Value, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);

                return null;
            }
        }


        /// <summary>
        /// Computes __CostsTotal on the first read, then returns the stored value while
        /// CostsTotalCachedForSpeed_CACHED stays true. A null result is cached the same way, so a
        /// total blocked by a shared record, or invalidated on pass Two, is not recomputed on later
        /// reads.
        /// </summary>
        public decimal? CostsTotalCachedForSpeed
        {
            get
            {
                if (!CostsTotalCachedForSpeed_CACHED)
                {
                    _CostsTotalCachedForSpeed = __CostsTotal;
                    CostsTotalCachedForSpeed_CACHED = true;
                }

                return _CostsTotalCachedForSpeed;
            }
        }


        /// <summary>
        /// Public name for the cached total; reading it goes through the cache.
        /// </summary>
        public decimal? CostsTotal { get { return CostsTotalCachedForSpeed; } }


        /// <summary>
        /// Reports whether any object in listToCheckAgainst is also linked to a live project other
        /// than this one, matching on the column named by linkerPropertyName. An empty list returns
        /// false with No. On an Access database no query runs: the method returns false with
        /// IsAccessDB, and the callers check each object through TLinker themselves.
        /// </summary>
        private bool HasAdditionalProjects<T, U>(List<T> listToCheckAgainst, string linkerPropertyName, out eHasAdditionalProjects hasAdditionalProjects) where T : TBase where U : X.XBase
        {
            hasAdditionalProjects = eHasAdditionalProjects.No;

            if (listToCheckAgainst.Count > 0)
            {

                if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.Access)
                {
                    hasAdditionalProjects = eHasAdditionalProjects.IsAccessDB;
                    return false;
                }

                T t = Activator.CreateInstance<T>();
                X.XBase x = Activator.CreateInstance<U>();


                // Selects rows of the table named by the U instance's GetDBTableName that point at
                // this project's table with a different project ID and whose linker column holds
                // one of the listed IDs. It then joins them to projects that are not archived,
                // deleted or draft. For jobs with IDs 5 and 9 the filter reads JobID in (5,9), and
                // any matching row means a job is shared.
                string query = string.Format("select projectlinkers.ID From" +
                    "(select * from {0} Where ForeignID <> {1} AND ForeignTable = '{2}' and {3} in ({4}))" +
                    " projectlinkers "
                    , x.GetDBTableName, this.ID, this.DatabaseTable, linkerPropertyName, string.Join(",", listToCheckAgainst.Select(p => p.ID).ToList())) +
                    "inner Join(select * from " + DatabaseTable + " where archived=0 and deleted=0 and __Draft = 0) liveProjects ON projectlinkers.ForeignID = liveProjects.ID";


                // A null result and an empty result both mean no other live project shares the
                // objects.
                List<int> linkerIds = Sql.ExecuteSQLGetIntList(query, false);

                if ((linkerIds != null) && (linkerIds.Count > 0))
                {
                    hasAdditionalProjects = eHasAdditionalProjects.Yes;
                    return true;
                }
                else
                {
                    hasAdditionalProjects = eHasAdditionalProjects.No;
                    return false;
                }
            }

            return false;
        }



        /// <summary>
        /// Computes the uncached cost total in the project's currency according to CostSetting. The
        /// Job, PO and PI branches return null as soon as a counted record is also linked to
        /// another live project. Modes not listed give zero.
        /// </summary>
        private decimal? __CostsTotal
        {
            get
            {
                List<TJobItem> jobItemList = new List<TJobItem>();
                List<TPurchaseOrderItem> poItemList = new List<TPurchaseOrderItem>();
                List<TPurchaseInvoiceItem> piItemList = new List<TPurchaseInvoiceItem>();

                eHasAdditionalProjects hap;

                switch (CostSetting)
                {

                    // Original mode hands the whole calculation to originalCostCalcMethod.
                    case Settings.Projects.eProjectCostMode.Original: return originalCostCalcMethod();

                    case Settings.Projects.eProjectCostMode.Job:

                        // One job shared with another live project makes the whole job-mode cost
                        // unknown.
                        if (HasAdditionalProjects<TJob, X.XVJobLinker>(Jobs, "JobID", out hap))
                        {
                            return null;
                        }

                        decimal jobCostifiedTotal = 0.0m;
                        foreach (TJob job in Jobs)
                        {
                            // On Access, HasAdditionalProjects returned without checking. So each
                            // job's active linked projects are read through TLinker, and any
                            // project other than this one makes the result null.
                            if (hap == eHasAdditionalProjects.IsAccessDB)
                            {
                                List<TBase> linkedProjects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, job, TLinker.eLinkReason.ANY, TBase.eReadOptions.Active);
                                var x = linkedProjects.Find(o => o.ID != this.ID);
                                if (x != null)
                                    return null;
                                // Each job's TotalCost is converted from the job's currency and
                                // rate into this project's currency and rate before it is added.
                                jobCostifiedTotal += Utils.ConvertBetweenExchangeRates(job.TotalCost, job.CurrencyID, job.ExchangeRate, _CurrencyID, this.ExchangeRate);
                            }
                            else
                            {
                                jobCostifiedTotal += Utils.ConvertBetweenExchangeRates(job.TotalCost, job.CurrencyID, job.ExchangeRate, _CurrencyID, this.ExchangeRate);
                            }
                        }

                        return jobCostifiedTotal;
                    case Settings.Projects.eProjectCostMode.PO:

                        // PO mode sums the stored totals of the purchase orders in PurchaseOrders,
                        // which already leaves out deleted, archived and draft orders.
                        if (HasAdditionalProjects<TPurchaseOrder, X.XVPOLinker>(PurchaseOrders, "POID", out hap))
                        {
                            return null;
                        }

                        decimal nettCostifiedPOTotal = 0.0m;
                        foreach (TPurchaseOrder po in PurchaseOrders)
                        {
                            if (hap == eHasAdditionalProjects.IsAccessDB)
                            {
                                List<TProject> linkedProjects = TLinker.GetListOfLinkedObjects<TProject>(typeof(TProject), TLinker.eLinkDirection.ANY, po, TLinker.eLinkReason.ANY, TBase.eReadOptions.Active);
                                var x = linkedProjects.Find(o => o.ID != this.ID);
                                if (x != null)
                                    return null;
                                nettCostifiedPOTotal += Utils.ConvertBetweenExchangeRates(po.TotalStored, po.CurrencyID, po.ExchangeRate, _CurrencyID, this.ExchangeRate);
                            }
                            else
                            {
                                nettCostifiedPOTotal += Utils.ConvertBetweenExchangeRates(po.TotalStored, po.CurrencyID, po.ExchangeRate, _CurrencyID, this.ExchangeRate);
                            }
                           
                        }

                        // Labour from each job's TotalCostTimes is added, with the same shared-job
                        // check, which can still turn the PO total into null.
                        if (Settings.Projects.AlwaysAddJobLabourToCost)
                        {
                            if (HasAdditionalProjects<TJob, X.XVJobLinker>(Jobs, "JobID", out hap))
                            {
                                return null;
                            }
                            foreach (TJob job in Jobs)
                            {
                                if (hap == eHasAdditionalProjects.IsAccessDB)
                                {
                                    List<TProject> linkedProjects = TLinker.GetListOfLinkedObjects<TProject>(typeof(TProject), TLinker.eLinkDirection.ANY, job, TLinker.eLinkReason.ANY, TBase.eReadOptions.Active);
                                    var x = linkedProjects.Find(o => o.ID != this.ID);
                                    if (x != null)
                                        return null;
                                    nettCostifiedPOTotal += Utils.ConvertBetweenExchangeRates(job.TotalCostTimes, job.CurrencyID, job.ExchangeRate, _CurrencyID, this.ExchangeRate);
                                }
                                else
                                {
                                    nettCostifiedPOTotal += Utils.ConvertBetweenExchangeRates(job.TotalCostTimes, job.CurrencyID, job.ExchangeRate, _CurrencyID, this.ExchangeRate);
                                }
                            }
                        }

                        return nettCostifiedPOTotal;
                    case Settings.Projects.eProjectCostMode.PI:

                        // PI mode sums the stored totals of the purchase invoices in
                        // PurchaseInvoices, after the same shared-record check on those invoices.
                        if (HasAdditionalProjects<TPurchaseInvoice, X.XVPILinker>(PurchaseInvoices, "PIID", out hap))
                        {
                            return null;
                        }
                        decimal nettCostifiedPITotal = 0.0m;
                        foreach (TPurchaseInvoice pi in PurchaseInvoices)
                        {
                            if (hap == eHasAdditionalProjects.IsAccessDB)
                            {
                                List<TBase> linkedProjects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, pi, TLinker.eLinkReason.ANY, TBase.eReadOptions.Active);
                                var x = linkedProjects.Find(o => o.ID != this.ID);
                                if (x != null)
                                    return null;
                                nettCostifiedPITotal += Utils.ConvertBetweenExchangeRates(pi.TotalStored, pi.CurrencyID, pi.ExchangeRate, _CurrencyID, this.ExchangeRate);
                            }
                            else
                            {
                                nettCostifiedPITotal += Utils.ConvertBetweenExchangeRates(pi.TotalStored, pi.CurrencyID, pi.ExchangeRate, _CurrencyID, this.ExchangeRate);
                                // Each credit raised against the invoice is subtracted after
                                // conversion from its own currency and rate.
                                foreach (TPurchaseCredit pc in pi.PurchaseCredits)
                                {
                                    nettCostifiedPITotal -= Utils.ConvertBetweenExchangeRates(pc.TotalStored, pc.CurrencyID, pc.ExchangeRate, _CurrencyID, this.ExchangeRate);
                                }
                            }

                        }

                        // As in PO mode, labour from each job's TotalCostTimes is added, and a job
                        // shared with another live project makes the whole total null.
                        if (Settings.Projects.AlwaysAddJobLabourToCost)
                        {

                            foreach (TJob job in Jobs)
                            {
                                if (HasAdditionalProjects<TJob, X.XVJobLinker>(Jobs, "JobID", out hap))
                                {
                                    return null;
                                }

                                if (hap == eHasAdditionalProjects.IsAccessDB)
                                {
                                    List<TBase> linkedProjects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, job, TLinker.eLinkReason.ANY, TBase.eReadOptions.Active);
                                    var x = linkedProjects.Find(o => o.ID != this.ID);
                                    if (x != null)
                                        return null;
                                    nettCostifiedPITotal += Utils.ConvertBetweenExchangeRates(job.TotalCostTimes, job.CurrencyID, job.ExchangeRate, _CurrencyID, this.ExchangeRate);
                                }
                                else
                                {
                                    nettCostifiedPITotal += Utils.ConvertBetweenExchangeRates(job.TotalCostTimes, job.CurrencyID, job.ExchangeRate, _CurrencyID, this.ExchangeRate);
                                }
                            }
                        }

                        return nettCostifiedPITotal;

                    // The item-level modes all total through two calls of
                    // GetLinkedItemsOrCalcCost, with no violator list.
                    case Settings.Projects.eProjectCostMode.JC_JobItems:
                    case Settings.Projects.eProjectCostMode.JC_POItems:
                    case Settings.Projects.eProjectCostMode.JC_PIItems:
                    case Settings.Projects.eProjectCostMode.POItems_LinkedToProjectJob:
                    case Settings.Projects.eProjectCostMode.PIItems_LinkedToProjectJob:

                        // tot only seeds firstPassTot, and the out argument below replaces that
                        // value.
                        decimal tot = 0.0m;

                        // PASS ONE )calcs everything else

                        decimal? firstPassTot = new decimal?(tot);

                        // Pass One returns the ordered list of collected job, PO, PI and credit
                        // items, not the helpers' finalPassItems list. Its total is overwritten by
                        // the next call.
                        List<TBase> finalPassItems = GetLinkedItemsOrCalcCost(null, out firstPassTot, eLinkedItemCostPass.One, null, true);

                        // Pass Two receives that list as linkedItems, and its total replaces
                        // firstPassTot. The total is null when pass Two still left items for a
                        // final pass.
                        GetLinkedItemsOrCalcCost(finalPassItems, out firstPassTot, eLinkedItemCostPass.Two, null, true);




                        // order matters ^^


                        return firstPassTot;


                    // Any CostSetting not handled above costs zero rather than null.
                    default: decimal xx = 0.0m; return xx;
                }
            }
        }

        /// <summary>
        /// Sums the nett stored totals of the project's invoices, each less the nett totals of its
        /// credits, all converted into the project's currency. With no invoices it is zero, never
        /// null.
        /// </summary>
        [ObjectTree("Actual Sell Total", "", ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Actual Sell Total", GarroraReportOptions.eDisplayFormat.Money)]
        public decimal InvoicesTotal
        {
            get
            {
                decimal x = 0.0m;

                foreach (TInvoice ti in Invoices)
                {
                    x += Utils.ConvertBetweenExchangeRates(ti.TotalNettStored, ti.CurrencyID, ti.ExchangeRate, _CurrencyID, this.ExchangeRate);
                    foreach (TCredit tc in ti.Credits)
                    {
                        x -= Utils.ConvertBetweenExchangeRates(tc.TotalNettStored, tc.CurrencyID, tc.ExchangeRate, _CurrencyID, this.ExchangeRate);
                    }
                }

                return x;
            }
        }

        /// <summary>
        /// Sums the nett stored sales order totals converted into the project's currency; no
        /// credits are subtracted, and an empty list gives zero.
        /// </summary>
        public decimal SalesOrdersTotal
        {
            get
            {
                decimal x = 0.0m;

                foreach (TSalesOrder tso in SalesOrders)
                {
                    x += Utils.ConvertBetweenExchangeRates(tso.TotalNettStored, tso.CurrencyID, tso.ExchangeRate, _CurrencyID, this.ExchangeRate);
                }

                return x;
            }
        }

        /// <summary>
        /// The next read of QuotesIncludingDeleted then asks the linker again instead of reusing
        /// the stored list.
        /// </summary>
        public void ClearQuotesCachedFlag()
        {
            QuotedIncludingDeleted_CACHED = false;
        }

        /// <summary>
        /// On the first read after the flag is cleared, asks the linker for TQuote objects linked
        /// in either direction, keeps only objects that are TQuote, and stores that list for later
        /// reads. Deleted, archived and draft quotes stay in this list.
        /// </summary>
        public List<TQuote> QuotesIncludingDeleted
        {
            get
            {
                if (!QuotedIncludingDeleted_CACHED)
                {
                    List<TBase> tmp = TLinker.GetListOfLinkedObjects(typeof(TQuote), TLinker.eLinkDirection.ANY, this);

                    _QuotesIncludingDeleted = new List<TQuote>();
                    foreach (TBase tb in tmp)
                    {
                        if (tb is TQuote)
                            _QuotesIncludingDeleted.Add((TQuote)tb);
                    }

                    QuotedIncludingDeleted_CACHED = true;

                }

                return _QuotesIncludingDeleted;
            }
        }

        /// <summary>
        /// Builds a new filtered list on every read, leaving out deleted, archived and draft
        /// quotes, so changes to it do not touch the cached list.
        /// </summary>
        public List<TQuote> Quotes { get { return QuotesIncludingDeleted.FindAll(o => o.Deleted == false && o.Archived == false && o.IsDraft == false); } }

        /// <summary>
        /// Always UNKNOWN for projects.
        /// </summary>
        public TLinker.eLinkReason LinkToPOReason
        {
            get
            {
                return TLinker.eLinkReason.UNKNOWN;
            }
        }

        public void ClearPurchaseOrdersCachedFlag()
        {
            PO_CACHED = false;
        }

        /// <summary>
        /// Loaded once until PO_CACHED is cleared, keeping only purchase orders that are not
        /// deleted, archived or draft. The cast expects the linker to return only TPurchaseOrder
        /// objects when asked for that type.
        /// </summary>
        public List<TPurchaseOrder> PurchaseOrders
        {
            get
            {
                if (!PO_CACHED)
                {
                    List<TBase> tmp = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrder), TLinker.eLinkDirection.ANY, this);
                    _PurchaseOrders = new List<TPurchaseOrder>();
                    foreach (TBase tb in tmp)
                    {
                        if ((!((TPurchaseOrder)tb).Deleted) && (!((TPurchaseOrder)tb).Archived) && (!((TPurchaseOrder)tb).IsDraft))
                            _PurchaseOrders.Add((TPurchaseOrder)tb);
                    }

                    PO_CACHED = true;
                }

                return _PurchaseOrders;

            }
        }

        /// <summary>
        /// Works like PurchaseOrders, gated by PI_CACHED and keeping only purchase invoices that
        /// are not deleted, archived or draft.
        /// </summary>
        public List<TPurchaseInvoice> PurchaseInvoices
        {
            get
            {
                if (!PI_CACHED)
                {
                    List<TBase> tmp = TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoice), TLinker.eLinkDirection.ANY, this);
                    _PurchaseInvoices = new List<TPurchaseInvoice>();
                    foreach (TBase tb in tmp)
                    {
                        if ((!((TPurchaseInvoice)tb).Deleted) && (!((TPurchaseInvoice)tb).Archived) && (!((TPurchaseInvoice)tb).IsDraft))
                            _PurchaseInvoices.Add((TPurchaseInvoice)tb);
                    }

                    PI_CACHED = true;
                }

                return _PurchaseInvoices;
            }
        }


        /// <summary>
        /// Type filters over JobCostingItems, so items deleted in memory are left out and each read
        /// builds a new list.
        /// </summary>
        public List<TJobCostingItem> TimeItems { get { return JobCostingItems.FindAll(o => o.ItemType == eItemType.Time); } }
        public List<TJobCostingItem> MaterialItems { get { return JobCostingItems.FindAll(o => o.ItemType == eItemType.Material); } }
        /// <summary>
        /// Casts each material costing item to IMaterialItem, building a new list on each read.
        /// </summary>
        public List<IMaterialItem> Materials_As_IMaterialItem { get { return MaterialItems.Cast<IMaterialItem>().ToList(); } }

        public List<TJobCostingItem> MiscItems { get { return JobCostingItems.FindAll(o => o.ItemType == eItemType.Misc); } }
        /// <summary>
        /// The base list for the item views in this file; items flagged InMemoryDeleted are dropped
        /// here.
        /// </summary>
        public List<TJobCostingItem> JobCostingItems { get { return JobCostingItemsIncludingDeleted.FindAll(o => (o.InMemoryDeleted == false)); } }
        /// <summary>
        /// The same items as JobCostingItems, in the same order, typed as IHasItemGroup.
        /// </summary>
        public List<IHasItemGroup> ItemsWithGroup
        {
            get
            {
                List<IHasItemGroup> itemsWithGroup = new List<IHasItemGroup>();
                foreach (TJobCostingItem i in JobCostingItems)
                {
                    itemsWithGroup.Add(i);
                }
                return itemsWithGroup;
            }
        }

        /// <summary>
        /// Times first, then materials, then misc, each sorted by GroupAndItemOrder within its own
        /// type. A group that spans types therefore appears once per type.
        /// </summary>
        public List<TJobCostingItem> Items_OrderedByGroup
        {
            get
            {
                List<TJobCostingItem> items = new List<TJobCostingItem>();
                items.AddRange(Times_OrderedByGroup);
                items.AddRange(Materials_OrderedByGroup);
                items.AddRange(Misc_OrderedByGroup);
                return items;
            }
        }
        /// <summary>
        /// Same type order as Items_OrderedByGroup, but each type is sorted by ItemOrder.
        /// </summary>
        public List<TJobCostingItem> Items_OrderedByItemOrder
        {
            get
            {
                List<TJobCostingItem> items = new List<TJobCostingItem>();
                items.AddRange(Times_OrderedByItemOrder);
                items.AddRange(Materials_OrderedByItemOrder);
                items.AddRange(Misc_OrderedByItemOrder);
                return items;
            }
        }

        /// <summary>
        /// List.Sort is not stable, so material items with equal GroupAndItemOrder can come out in
        /// any order.
        /// </summary>
        public List<TJobCostingItem> Materials_OrderedByGroup
        {
            get
            {
                List<TJobCostingItem> list = new List<TJobCostingItem>(JobCostingItems.FindAll(
                    delegate(TJobCostingItem o) { return o.ItemType == eItemType.Material; }
                ));
                list.Sort(
                    delegate(TJobCostingItem a, TJobCostingItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); }
                );
                return list;
            }
        }
        /// <summary>
        /// Material items sorted by ItemOrder alone, ignoring groups; equal values have no fixed
        /// order.
        /// </summary>
        public List<TJobCostingItem> Materials_OrderedByItemOrder
        {
            get
            {
                List<TJobCostingItem> list = new List<TJobCostingItem>(JobCostingItems.FindAll(
                    delegate(TJobCostingItem o) { return o.ItemType == eItemType.Material; }
                ));
                list.Sort(
                    delegate(TJobCostingItem a, TJobCostingItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); }
                );
                return list;
            }
        }

        /// <summary>
        /// Misc items sorted by GroupAndItemOrder; ties have no fixed order.
        /// </summary>
        public List<TJobCostingItem> Misc_OrderedByGroup
        {
            get
            {
                List<TJobCostingItem> list = new List<TJobCostingItem>(JobCostingItems.FindAll(
                    delegate(TJobCostingItem o) { return o.ItemType == eItemType.Misc; }
                ));
                list.Sort(
                    delegate(TJobCostingItem a, TJobCostingItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); }
                );
                return list;
            }
        }
        /// <summary>
        /// Misc items sorted by ItemOrder alone.
        /// </summary>
        public List<TJobCostingItem> Misc_OrderedByItemOrder
        {
            get
            {
                List<TJobCostingItem> list = new List<TJobCostingItem>(JobCostingItems.FindAll(
                    delegate(TJobCostingItem o) { return o.ItemType == eItemType.Misc; }
                ));
                list.Sort(
                    delegate(TJobCostingItem a, TJobCostingItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); }
                );
                return list;
            }
        }

        /// <summary>
        /// Time items sorted by GroupAndItemOrder; ties have no fixed order.
        /// </summary>
        public List<TJobCostingItem> Times_OrderedByGroup
        {
            get
            {
                List<TJobCostingItem> list = new List<TJobCostingItem>(JobCostingItems.FindAll(
                    delegate(TJobCostingItem o) { return o.ItemType == eItemType.Time; }
                ));
                list.Sort(
                    delegate(TJobCostingItem a, TJobCostingItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); }
                );
                return list;
            }
        }
        /// <summary>
        /// Time items sorted by ItemOrder alone.
        /// </summary>
        public List<TJobCostingItem> Times_OrderedByItemOrder
        {
            get
            {
                List<TJobCostingItem> list = new List<TJobCostingItem>(JobCostingItems.FindAll(
                    delegate(TJobCostingItem o) { return o.ItemType == eItemType.Time; }
                ));
                list.Sort(
                    delegate(TJobCostingItem a, TJobCostingItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); }
                );
                return list;
            }
        }


    }

}
