/*
 * Creates sales orders from quotes, either as a new order or by adding a quote's items to an
 * existing one. The new-order path turns a default-method setting into a grouping, calls the
 * quote's CreateSO and then resets Invoices_CACHED. The existing-order path fills in a missing
 * quote or order through selector delegates and lets the caller choose items. It then merges
 * carriage into the order when MergeCarriage is set and adds the items according to the chosen
 * grouping.
 */
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.ThingCreator
{
    public class SO : CreatorBase
    {
        /// <summary>
        /// The grouping comes from Settings.SalesOrders.InvoiceCreation.DefaultCreateMethod:
        /// "SingleItem" and "Separately" map directly, and anything else falls back to seperately.
        /// </summary>
        public static TSalesOrder AddQuoteToNewSO(TQuote quote, bool selectedItems, 
                                                    CreatorBase.QuoteItemSelectorDelegate itemSelector)
        {
            TQuote.eCreateSOGrouping grouping = TQuote.eCreateSOGrouping.unknown;

            string defaultCreateMethod = Settings.SalesOrders.InvoiceCreation.DefaultCreateMethod;

            if (defaultCreateMethod == "SingleItem") grouping = TQuote.eCreateSOGrouping.singleItem;
            else if (defaultCreateMethod == "Separately") grouping = TQuote.eCreateSOGrouping.seperately;

            if (grouping != TQuote.eCreateSOGrouping.unknown)
                return AddQuoteToNewSO(quote, selectedItems, grouping, itemSelector);
            else
                return AddQuoteToNewSO(quote, selectedItems, TQuote.eCreateSOGrouping.seperately, itemSelector);
        }

        /// <summary>
        /// Returns null only when the item selector is cancelled. If selectedItems is true but
        /// there is no selector, the else branch runs: the whole quote is used, and selectedItems
        /// is still passed on as true.
        /// </summary>
        public static TSalesOrder AddQuoteToNewSO(TQuote quote, bool selectedItems,
                                                    TQuote.eCreateSOGrouping grouping, CreatorBase.QuoteItemSelectorDelegate itemSelector)
        {
            bool mergeTracavel = Settings.Quotes.SOCreation.MergeCarriage;

            // noItems builds an order from an empty item list with carriage and callout excluded.
            if (grouping == TQuote.eCreateSOGrouping.noItems)
            {
                var newSO = quote.CreateSO(new List<TQuoteItem>(), TQuote.eCreateSOGrouping.unknown, true, false, mergeTracavel, false);
                quote.Invoices_CACHED = false;

                return newSO;
            }

            if (selectedItems && itemSelector != null)
            {
                var e = new CreatorBase.QuoteItemSelectorEventArgs(quote);

                itemSelector(e);

                if (!e.Cancel)
                {
                    var newSO = quote.CreateSO(e.QuoteItems, grouping, selectedItems, e.IncludeCarriage, mergeTracavel, e.IncludeCallout);
                    quote.Invoices_CACHED = false;

                    return newSO;
                }
            }
            else
            {
                var newSO = quote.CreateSO(grouping, selectedItems, true, mergeTracavel, true);
                quote.Invoices_CACHED = false;

                return newSO;
            }

            return null;
        }

        public static void AddQuoteToExistingSO(TQuote quote, TSalesOrder so, bool onlySelected,
                                                TQuote.eCreateSOGrouping grouping, bool groupTravel,
                                                CreatorBase.QuoteItemSelectorDelegate itemSelector,
                                                CreatorBase.SOSelectorDelegate soSeletor,
                                                CreatorBase.QuoteSelectorDelegate quoteSelector,
                                                CreatorBase.MultiTaxSelectorDelegate multiTaxSelector)
        {
            // Returns at once when neither a quote nor an order is given, because the quote
            // selector below needs so.CompanyID.
            if (quote == null && so == null) return;

            // Only carriage has a merge setting here. Callout is never added to the order's
            // totals, so includeCallout alone decides whether a callout line is added.
            bool mergeTravel = Settings.Quotes.SOCreation.MergeCarriage;

            bool includeMilage = true;
            bool includeCallout = true;

            if (quote == null && quoteSelector != null)
            {
                var args = new CreatorBase.QuoteSelectorEventArgs(so.CompanyID);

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
                    // All three flags stay false unless the selector answers without cancelling,
                    // so a cancelled selection adds nothing to the order.
                    doit = false;
                    includeMilage = false;
                    includeCallout = false;

                    var e = new CreatorBase.QuoteItemSelectorEventArgs(quote);

                    itemSelector(e);

                    if (!e.Cancel)
                    {
                        quoteItems = e.QuoteItems;
                        includeCallout = e.IncludeCallout;
                        includeMilage = e.IncludeCarriage;

                        doit = true;
                    }
                }

                if (so == null && soSeletor != null)
                {
                    var args2 = new CreatorBase.SOSelectorEventArgs(quote.CompanyID);


                    soSeletor(args2);

                    if (!args2.Cancel)
                        so = args2.SelectedSO;
                }

                if (doit && so != null)
                {
                    so.Lock(false);


                    // Example: MergeCarriage on, so.Carriage 20 and quote.Carriage 8 gives 28, and
                    // no carriage line is added below.
                    if ((mergeTravel && includeMilage))
                        so.Carriage = so.Carriage + quote.Carriage;

                    if (so.SomethingChanged)
                        so.Update();

                    // Groupings other than singleItem and seperately add no items, although a
                    // merged carriage has already been saved by Update.
                    if (grouping == TQuote.eCreateSOGrouping.singleItem)
                    {
                        quote.AddItemsAsSingleItemToExistingSO(quoteItems, so,
                                                                    Settings.Quotes.SOCreation.SingleItemText, true,
                                                                    !mergeTravel & includeMilage, includeCallout);
                    }
                    else if (grouping == TQuote.eCreateSOGrouping.seperately)
                    {
                        quote.AddItemsToExistingSO(quoteItems, so);

                        if (!mergeTravel & includeMilage)
                        {
                            quote.AddCarriageItemToExistingSO(so);
                        }

                        if (includeCallout)
                        {
                            quote.AddCalloutItemToExistingSO(so);
                        }
                    }
                }
            }
        }

    }

}
