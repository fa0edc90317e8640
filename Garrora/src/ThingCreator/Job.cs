/*
 * Copies sales orders and quotes into jobs, either into an existing job or into a new one, through
 * static helpers on a CreatorBase subclass. The existing-job methods fill in a missing order,
 * quote or job through caller-supplied selector delegates and can let the caller pick items.
 * Carriage (and, for quotes, callout) is added to the job's own totals when the merge settings say
 * so, and otherwise goes in as separate lines. The new-job methods turn the DefaultCreateMethod
 * setting into a grouping, call the source's CreateJob and reset its Jobs_CACHED flag. The using
 * aliases let the nested CreatorBase delegate and event-args types be named without their outer
 * class.
 */
using Garrora.Data;
using System.Collections.Generic;

using JobSelectorDelegate = Garrora.ThingCreator.CreatorBase.JobSelectorDelegate;
using JobSelectorEventArgs = Garrora.ThingCreator.CreatorBase.JobSelectorEventArgs;
using MultiTaxSelectorDelegate = Garrora.ThingCreator.CreatorBase.MultiTaxSelectorDelegate;
using SOSelectorDelegate = Garrora.ThingCreator.CreatorBase.SOSelectorDelegate;
using SOSelectorEventArgs = Garrora.ThingCreator.CreatorBase.SOSelectorEventArgs;

namespace Garrora.ThingCreator
{
    public class Job : CreatorBase
    {
        #region Adding TSalesOrder (To Existing)
        /// <summary>
        /// Steps run in a fixed order: find the sales order, pick items, find the job, then change
        /// the job. soSelector is asked only when SO is null. The job selector is still shown after
        /// a cancelled item selection, but nothing is then written.
        /// </summary>
        public static void AddSOToExistingJob(TSalesOrder SO, TJob job, bool onlySelected,
                                                TSalesOrder.eCreateJobGrouping grouping,
                                                CreatorBase.SOItemSelectorDelegate itemSelector,
                                                JobSelectorDelegate jobSeletor, SOSelectorDelegate soSelector)
        {
            // When MergeCarriage is set, the order's carriage is added to the job's Carriage
            // total. When it is clear, carriage goes in as its own item.
            bool mergeTravel = Settings.SalesOrders.JobCreation.MergeCarriage;

            // Carriage counts by default; only the item selector can turn it off.
            bool includeMilage = true;

            if (SO == null && soSelector != null)
            {
                var args2 = new SOSelectorEventArgs(job.CompanyID);

                soSelector(args2);

                if (!args2.Cancel)
                    SO = args2.SelectedSO;
            }

            if (SO != null)
            {
                // Default item set: every entry in Items_IncludingDeleted whose InMemoryDeleted
                // flag is false.
                List<TSalesOrderItem> soItems = SO.Items_IncludingDeleted.FindAll(o=>!o.InMemoryDeleted);
                bool doit = true;

                if (onlySelected && itemSelector != null)
                {
                    // doit and includeMilage stay false unless the selector answers without
                    // cancelling, so a cancelled selection adds neither items nor carriage.
                    doit = false;
                    includeMilage = false;

                    var e = new CreatorBase.SOItemSelectorEventArgs(SO);
                    
                    itemSelector(e);

                    if (!e.Cancel)
                    {
                        soItems = e.SOItems;
                        includeMilage = e.IncludeCarriage;

                        doit = true;
                    }
                }

                if (job == null && jobSeletor != null)
                {
                    var args2 = new JobSelectorEventArgs(SO.CompanyID);

                    jobSeletor(args2);

                    if (!args2.Cancel)
                        job = args2.SelectedJob;
                }

                if (doit && job != null)
                {
                    // Lock(false) runs before any job field is set, and Update is called only when
                    // SomethingChanged reports a change.
                    job.Lock(false);

                    // Example: MergeCarriage on, carriage included, job.Carriage 10 and
                    // SO.Carriage 5 gives 15, and no separate carriage item is added below because
                    // !mergeTravel is false.
                    if ((mergeTravel && includeMilage))
                        job.Carriage = job.Carriage + SO.Carriage;


                    if (job.SomethingChanged)
                        job.Update();

                    // Any grouping other than singleItem or seperately, such as unknown or
                    // noItems, keeps the carriage merge and Update but adds no items.
                    if (grouping == TSalesOrder.eCreateJobGrouping.singleItem)
                    {
                        // The items go in under the SingleItemText setting. The last argument asks
                        // for a carriage line only when carriage is included but not merged; & on
                        // two bools is a logical AND that evaluates both sides.
                        SO.AddItemsAsSingleItemToExistingJob(soItems, job,
                                                                    Settings.SalesOrders.JobCreation.SingleItemText, true, 
                                                                    !mergeTravel & includeMilage);
                    }

                    else if (grouping == TSalesOrder.eCreateJobGrouping.seperately)
                    {
                        SO.AddItemsToExistingJob(soItems, job);

                        if (!mergeTravel & includeMilage)
                        {
                            SO.AddCarriageItemToExistingJob(job);
                        }
                    }
                }
            }
        }
        #endregion

        #region Adding TQuote (To Existing)
        /// <summary>
        /// Same flow as AddSOToExistingJob, with callout handled like carriage. MergeCallout
        /// decides whether quote.Callout is added to job.Callout or added as its own item, and the
        /// item selector can exclude it.
        /// </summary>
        public static void AddQuoteToExistingJob(TQuote quote, TJob job, bool onlySelected,
                                                TQuote.eCreateJobGrouping grouping, bool groupTravel,
                                                CreatorBase.QuoteItemSelectorDelegate itemSelector,
                                                JobSelectorDelegate jobSeletor, 
                                                CreatorBase.QuoteSelectorDelegate quoteSelector,
                                                MultiTaxSelectorDelegate multiTaxSelector)
        {
            bool mergeTravel = Settings.Quotes.JobCreation.MergeCarriage;
            bool mergeCallout = Settings.Quotes.JobCreation.MergeCallout;

            bool includeMilage = true;

            bool includeCallOut = true;

            if (quote == null && quoteSelector != null)
            {
                var args = new CreatorBase.QuoteSelectorEventArgs(job.CompanyID);

                quoteSelector(args);

                if (!args.Cancel)
                    quote = args.SelectedQuote;
            }

            if (quote != null)
            {
                List<TQuoteItem> quoteItems = quote.Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
                bool doit = true;

                if (onlySelected && itemSelector != null)
                {
                    // On cancel doit stays false, so none of the inclusion flags are used.
                    doit = false;
                    includeMilage = false;

                    var e = new CreatorBase.QuoteItemSelectorEventArgs(quote);

                    itemSelector(e);

                    if (!e.Cancel)
                    {
                        quoteItems = e.QuoteItems;
                        includeMilage = e.IncludeCarriage;
                        includeCallOut = e.IncludeCallout;


                        doit = true;
                    }
                }

                if (job == null && jobSeletor != null)
                {
                    var args2 = new JobSelectorEventArgs(quote.CompanyID);

                    jobSeletor(args2);

                    if (!args2.Cancel)
                        job = args2.SelectedJob;
                }

                if (doit && job != null)
                {
                    job.Lock(false);


                    if ((mergeTravel && includeMilage))
                        job.Carriage = job.Carriage + quote.Carriage;

                    // Example: with MergeCallout off and callout included, job.Callout is left
                    // unchanged and a callout item is added further down instead.
                    if ((mergeCallout && includeCallOut))
                        job.Callout = job.Callout + quote.Callout;

                    if (job.SomethingChanged)
                        job.Update();


                    if (grouping == TQuote.eCreateJobGrouping.singleItem)
                    {
                        quote.AddItemsAsSingleItemToExistingJob(quoteItems, job,
                                                                    Settings.Quotes.JobCreation.SingleItemText, true, 
                                                                    !mergeTravel & includeMilage, !mergeCallout & includeCallOut);
                    }

                    else if (grouping == TQuote.eCreateJobGrouping.seperately)
                    {
                        quote.AddItemsToExistingJob(quoteItems, job);

                        if (!mergeTravel & includeMilage)
                        {
                            quote.AddCarriageItemToExistingJob(job);
                        }

                        if (!mergeCallout & includeCallOut)
                        {
                            quote.AddCalloutItemToExistingJob(job);
                        }
                    }
                }
            }
        }

        #endregion


        #region Create TJob
        /// <summary>
        /// Maps the DefaultCreateMethod setting: "SingleItem" gives singleItem, "Separately" gives
        /// seperately, and any other value, null included, falls back to seperately. This overload
        /// therefore never asks for noItems.
        /// </summary>
        public static TJob AddSOToNewJob(TSalesOrder so, bool selectedItems, CreatorBase.SOItemSelectorDelegate itemSelector)
        {
            TSalesOrder.eCreateJobGrouping grouping = TSalesOrder.eCreateJobGrouping.unknown;

            string defaultCreateMethod = Settings.SalesOrders.JobCreation.DefaultCreateMethod;

            if (defaultCreateMethod == "SingleItem") grouping = TSalesOrder.eCreateJobGrouping.singleItem;
            else if (defaultCreateMethod == "Separately") grouping = TSalesOrder.eCreateJobGrouping.seperately;

            if (grouping != TSalesOrder.eCreateJobGrouping.unknown)
                return AddSOToNewJob(so, selectedItems, grouping, itemSelector);
            else
                return AddSOToNewJob(so, selectedItems, TSalesOrder.eCreateJobGrouping.seperately, itemSelector);
        }

        /// <summary>
        /// Returns the new job, or null when the item selector is cancelled. When selectedItems is
        /// true, itemSelector is called without a null check, so the caller must supply one.
        /// </summary>
        public static TJob AddSOToNewJob(TSalesOrder so, bool selectedItems, TSalesOrder.eCreateJobGrouping grouping, CreatorBase.SOItemSelectorDelegate itemSelector)
        {
            bool mergeTravel = Settings.SalesOrders.JobCreation.MergeCarriage;

            // noItems builds a job from an empty item list with grouping unknown and carriage
            // excluded; only mergeTravel is passed through.
            if (grouping == TSalesOrder.eCreateJobGrouping.noItems)
            {
                var newJob = so.CreateJob(new List<TSalesOrderItem>(),TSalesOrder.eCreateJobGrouping.unknown, true, false, mergeTravel);
                // Jobs_CACHED is cleared on every path that returns a new job.
                so.Jobs_CACHED = false;

                return newJob;
            }

            if (selectedItems)
            {
                var e = new CreatorBase.SOItemSelectorEventArgs(so);

                itemSelector(e);

                if (!e.Cancel)
                {
                    // Carriage inclusion comes from the selector's answer.
                    var newJob = so.CreateJob(e.SOItems, grouping, selectedItems, e.IncludeCarriage, mergeTravel);
                    so.Jobs_CACHED = false;

                    return newJob;
                }
            }
            else
            {
                // Without a selection the whole order is used, and carriage is included subject to
                // mergeTravel.
                var newJob = so.CreateJob(grouping, selectedItems, true, mergeTravel);
                so.Jobs_CACHED = false;

                return newJob;
            }

            return null;
        }

        /// <summary>
        /// Same settings mapping as the sales-order overload, but it reads the Quotes settings.
        /// </summary>
        public static TJob AddQuoteToNewJob(TQuote quote, bool selectedItems, CreatorBase.QuoteItemSelectorDelegate itemSelector)
        {
            TQuote.eCreateJobGrouping grouping = TQuote.eCreateJobGrouping.unknown;

            string defaultCreateMethod = Settings.Quotes.JobCreation.DefaultCreateMethod;

            if (defaultCreateMethod == "SingleItem") grouping = TQuote.eCreateJobGrouping.singleItem;
            else if (defaultCreateMethod == "Separately") grouping = TQuote.eCreateJobGrouping.seperately;

            if (grouping != TQuote.eCreateJobGrouping.unknown)
                return AddQuoteToNewJob(quote, selectedItems, grouping, itemSelector);
            else
                return AddQuoteToNewJob(quote, selectedItems, TQuote.eCreateJobGrouping.seperately, itemSelector);
        }

        /// <summary>
        /// Works like the sales-order version but also passes callout inclusion and MergeCallout to
        /// CreateJob. When no selection is made, both carriage and callout are included.
        /// </summary>
        public static TJob AddQuoteToNewJob(TQuote quote, bool selectedItems, TQuote.eCreateJobGrouping grouping, CreatorBase.QuoteItemSelectorDelegate itemSelector)
        {
            bool mergeTravel = Settings.Quotes.JobCreation.MergeCarriage;
            bool mergeCallout = Settings.Quotes.JobCreation.MergeCallout;

            if (grouping == TQuote.eCreateJobGrouping.noItems)
            {
                var newJob = quote.CreateJob(new List<TQuoteItem>(), TQuote.eCreateJobGrouping.unknown, true, false, mergeTravel, false, mergeCallout);
                quote.Jobs_CACHED = false;

                return newJob;
            }

            if (selectedItems)
            {
                var e = new CreatorBase.QuoteItemSelectorEventArgs(quote);

                itemSelector(e);

                if (!e.Cancel)
                {
                    var newJob = quote.CreateJob(e.QuoteItems, grouping, selectedItems, e.IncludeCarriage, mergeTravel, e.IncludeCallout, mergeCallout);
                    quote.Jobs_CACHED = false;

                    return newJob;
                }
            }
            else
            {
                var newJob = quote.CreateJob(grouping, selectedItems, true, mergeTravel, true, mergeCallout);
                quote.Jobs_CACHED = false;

                return newJob;
            }

            return null;
        }

        /// <summary>
        /// For callers that already hold the chosen items: no selector is shown, and the list and
        /// the carriage and callout flags are passed straight through.
        /// </summary>
        public static TJob AddQuoteToNewJob(TQuote quote, bool selectedItems, List<TQuoteItem> selectedItemsList, bool carraige, bool callout)
        {
            TQuote.eCreateJobGrouping grouping = TQuote.eCreateJobGrouping.unknown;

            string defaultCreateMethod = Settings.Quotes.JobCreation.DefaultCreateMethod;

            if (defaultCreateMethod == "SingleItem") grouping = TQuote.eCreateJobGrouping.singleItem;
            else if (defaultCreateMethod == "Separately") grouping = TQuote.eCreateJobGrouping.seperately;

            if (grouping != TQuote.eCreateJobGrouping.unknown)
                return AddQuoteToNewJob(quote, selectedItems, grouping, selectedItemsList, carraige, callout);
            else
                return AddQuoteToNewJob(quote, selectedItems, TQuote.eCreateJobGrouping.seperately, selectedItemsList, carraige, callout);
        }

        public static TJob AddQuoteToNewJob(TQuote quote, bool selectedItems, TQuote.eCreateJobGrouping grouping, List<TQuoteItem> selectedItemsList, bool carraige, bool callout)
        {
            bool mergeTravel = Settings.Quotes.JobCreation.MergeCarriage;
            bool mergeCallout = Settings.Quotes.JobCreation.MergeCallout;

            if (grouping == TQuote.eCreateJobGrouping.noItems)
            {
                var newJob = quote.CreateJob(new List<TQuoteItem>(), TQuote.eCreateJobGrouping.unknown, true, false, mergeTravel, false, mergeCallout);
                quote.Jobs_CACHED = false;

                return newJob;
            }

            // Unlike the selector overloads, this method can't return null. With selectedItems
            // true it uses the given list and flags; otherwise it uses the whole quote with
            // carriage and callout included.
            if (selectedItems)
            {
                var newJob = quote.CreateJob(selectedItemsList, grouping, selectedItems, carraige, mergeTravel, callout, mergeCallout);
                quote.Jobs_CACHED = false;

                return newJob;

            }

            var newJob2 = quote.CreateJob(grouping, selectedItems, true, mergeTravel, true, mergeCallout);
            quote.Jobs_CACHED = false;

            return newJob2;
        }

        #endregion
    }

}
