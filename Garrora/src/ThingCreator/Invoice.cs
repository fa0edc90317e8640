/*
 * Builds sales invoices from sales orders, quotes, jobs and contracts, either by adding a source's
 * items to an existing invoice or by creating a new invoice. The existing-invoice methods can ask
 * caller-supplied selector delegates for a missing source, a missing invoice or a subset of items,
 * and a cancelled item selection stops any change. They then lock the invoice, optionally merge
 * the source's carriage into the invoice's carriage amount, save pending changes with Update, and
 * add lines according to the grouping mode. The new-invoice methods hand creation to the source
 * object's CreateInvoice and then clear its Invoices_CACHED flag. The string-taking overloads map
 * a settings value to a grouping and call the grouping overload.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.ThingCreator
{
    /// <summary>
    /// Holds only static methods and keeps no instance state, so each call works from its arguments
    /// and the Settings values it reads.
    /// </summary>
    public class Invoice : CreatorBase
    {
        #region "Invoice Creation Methods"

        /// <summary>
        /// Adds a sales order's items to an existing invoice. Either the order or the invoice may
        /// be null but not both, and the missing one is requested through soSelector or
        /// invoiceSeletor. Grouping singleItem collapses the items into one line and seperately
        /// adds one line per item. Any other grouping adds no lines, although merged carriage is
        /// still added and saved.
        /// </summary>
        public static void AddSOToExistingInvoice(TSalesOrder SO, TInvoice invoice, bool onlySelected, TSalesOrder.eCreateInvoiceGrouping grouping, SOItemSelectorDelegate itemSelector, InvoiceSelectorDelegate invoiceSeletor, SOSelectorDelegate soSelector)
        {
            // Returning here also means that whenever SO is null below, invoice is not null, so
            // invoice.CompanyID can be read when the order selector is built.
            if (SO == null && invoice == null)
            {
                return;
            }
            // Read once so that every carriage decision in this call uses the same setting value.
            bool mergeCarriage = Settings.SalesOrders.InvoiceCreation.MergeCarriage;
            // Carriage is included by default and can be turned off only by an item selection
            // dialog.
            bool includeCarriage = true;

            // The selector is given the invoice's company to pick an order. A cancelled selection
            // leaves SO null, and the method then ends without changes.
            if (SO == null && soSelector != null)
            {
                SOSelectorEventArgs e = new SOSelectorEventArgs(invoice.CompanyID);
                soSelector(e);
                if (!e.Cancel)
                {
                    SO = e.SelectedSO;
                }
            }

            if (SO != null)
            {
                // Items_IncludingDeleted still holds items marked as deleted in memory, so those
                // are filtered out and only live items are invoiced.
                List<TSalesOrderItem> items = SO.Items_IncludingDeleted.FindAll(delegate (TSalesOrderItem o) { return !o.InMemoryDeleted; });
                bool continueCreation = true;

                // When a dialog is used, creation and carriage both start as off. A cancelled
                // dialog therefore leaves continueCreation false, and nothing is written to the
                // invoice.
                if (onlySelected && itemSelector != null)
                {
                    continueCreation = false;
                    includeCarriage = false;
                    // get items using the item selector dialog
                    SOItemSelectorEventArgs e = new SOItemSelectorEventArgs(SO);
                    itemSelector(e);

                    // make sure the dialog returns the correct items (in case code is changed)
                    if (!e.Cancel)
                    {
                        items = e.SOItems;
                        includeCarriage = e.IncludeCarriage;
                        continueCreation = true;
                    }
                }

                // The invoice selector is filtered by the order's company. It still runs after a
                // cancelled item dialog, but nothing is added to the chosen invoice in that case.
                if (invoice == null && invoiceSeletor != null)
                {
                    InvoiceSelectorEventArgs e = new InvoiceSelectorEventArgs(SO.CompanyID);
                    invoiceSeletor(e);
                    if (!e.Cancel)
                    {
                        invoice = e.SelectedInvoice;
                    }
                }

                // createa a Sales Invoice 
                if (continueCreation && invoice != null)
                {
                    // The invoice is locked before its carriage or items are changed.
                    invoice.Lock(false);

                    // With merging on, the order's carriage is added to the invoice's own carriage
                    // amount instead of becoming a line. For example, an invoice carriage of 10
                    // plus an order carriage of 5 gives 15.
                    if (mergeCarriage && includeCarriage)
                    {
                        invoice.Carriage += SO.Carriage;
                    }

                    // Saves the merged carriage before any items are added, and skips the save
                    // when nothing changed.
                    if (invoice.SomethingChanged)
                    {
                        invoice.Update();
                    }

                    if (grouping == TSalesOrder.eCreateInvoiceGrouping.singleItem)
                    {
                        // The last argument asks for a separate carriage line only when carriage
                        // is wanted and was not merged above, so carriage is counted once. With
                        // merging on it is false, and with merging off and carriage included it is
                        // true.
                        SO.AddItemsAsSingleItemToExistingInvoice(items, invoice, Settings.SalesOrders.InvoiceCreation.SingleItemText, true, (!mergeCarriage && (includeCarriage)));
                    }
                    else if (grouping == TSalesOrder.eCreateInvoiceGrouping.seperately)
                    {
                        // Each chosen item becomes its own invoice line. Unmerged carriage is then
                        // added as one more line after them.
                        SO.AddItemsToExistingInvoice(items, invoice);
                        if (!mergeCarriage && includeCarriage)
                        {
                            SO.AddCarriageItemToExistingInvoice(invoice);
                        }
                    }                    
                }
            }
        }

        /// <summary>
        /// Quote counterpart of the sales order method, with the same null and selector rules. It
        /// adds call-out handling, travel grouping, tax codes for summary lines and two more
        /// groupings. TimeMaterialsMisc produces up to three summary lines, and materialsOnly adds
        /// only material items.
        /// </summary>
        public static void AddQuoteToExistingInvoice(TQuote quote, TInvoice invoice, bool onlySelected, TQuote.eCreateInvoiceGrouping grouping, bool groupTravel, QuoteItemSelectorDelegate itemSelector, InvoiceSelectorDelegate invoiceSeletor, QuoteSelectorDelegate quoteSelector, MultiTaxSelectorDelegate multiTaxSelector)
        {
            if (quote == null && invoice == null)
            {
                return;
            }
            bool mergeCarriage = Settings.Quotes.InvoiceCreation.MergeCarriage;
            bool includeCarriage = true;
            // Call-out is included by default, like carriage.
            bool includeCallOut = true;

            if (quote == null && quoteSelector != null)
            {
                // Because of the early return, invoice cannot be null when no quote was passed.
                QuoteSelectorEventArgs e = new QuoteSelectorEventArgs(invoice.CompanyID);
                quoteSelector(e);
                if (!e.Cancel)
                {
                    quote = e.SelectedQuote;
                }
            }

            if (quote != null)
            {
                // Only items not marked as deleted in memory are considered.
                List<TQuoteItem> items = quote.Items_IncludingDeleted.FindAll(delegate (TQuoteItem o) { return !o.InMemoryDeleted; });
                bool continueCreation = true;

                if (onlySelected && itemSelector != null)
                {
                    continueCreation = false;
                    includeCarriage = false;
                    // Carriage and call-out both start as off when the dialog is used, so only the
                    // dialog's choices can turn them back on.
                    includeCallOut = false;
                    // get items using the item selector dialog
                    QuoteItemSelectorEventArgs e = new QuoteItemSelectorEventArgs(quote);
                    itemSelector(e);

                    // make sure the dialog returns the correct items (in case code is changed)
                    if (!e.Cancel)
                    {
                        items = e.QuoteItems;
                        includeCallOut = e.IncludeCallout;
                        includeCarriage = e.IncludeCarriage;
                        continueCreation = true;
                    }
                }

                if (invoice == null && invoiceSeletor != null)
                {
                    InvoiceSelectorEventArgs e = new InvoiceSelectorEventArgs(quote.CompanyID);
                    invoiceSeletor(e);
                    if (!e.Cancel)
                    {
                        invoice = e.SelectedInvoice;
                    }
                }

                // createa a Sales Invoice 
                if (continueCreation && invoice != null)
                {
                    invoice.Lock(false);

                    // Merging adds the quote's carriage to the invoice's carriage amount, so no
                    // separate carriage line is wanted later in this call.
                    if (mergeCarriage && includeCarriage)
                    {
                        invoice.Carriage += quote.Carriage;
                    }

                    // Saves merged carriage before lines are added. If nothing changed, no update
                    // is made.
                    if (invoice.SomethingChanged)
                    {
                        invoice.Update();
                    }

                    // now create invoice items from these chosen items
                    if (grouping == TQuote.eCreateInvoiceGrouping.singleItem)
                    {
                        // The single summary line's tax code is the one whose Code matches the
                        // invoice company's GeneralVATCode. When the invoice has no company or
                        // that code is null, Settings.Tax.GeneralTaxCode is used instead, and when
                        // no tax code matches, tcID stays null.
                        Nullable<int> tcID = null;
                        TTaxCode taxModel = TTaxCode.GetList().Find(
                                delegate (TTaxCode o)
                                {
                                    return (o.Code == (invoice?.Company?.GeneralVATCode ?? Settings.Tax.GeneralTaxCode));
                                });
                        tcID = null;
                        if (taxModel != null)
                        {
                            tcID = taxModel.ID;
                        }
                        // The arguments after the description are the call-out flag, a fixed true,
                        // the carriage-line flag (true only when carriage is included but not
                        // merged) and the tax code id found above.
                        quote.AddItemsAsSingleItemToExistingInvoice(items, invoice, Settings.Quotes.InvoiceCreation.SingleItemText, (includeCallOut && !(grouping == TQuote.eCreateInvoiceGrouping.materialsOnly)), true, (!mergeCarriage && (includeCarriage)), tcID);
                    }
                    else if (grouping == TQuote.eCreateInvoiceGrouping.TimeMaterialsMisc)
                    {
                        TQuote.TQuoteInvoiceCreationTaxWrapper taxWrapper = null;
                        if (grouping == TQuote.eCreateInvoiceGrouping.TimeMaterialsMisc)
                        {
                            // The tax wrapper is built from the quote and the multiTaxSelector
                            // delegate. It supplies one optional tax code for each of time,
                            // materials and misc.
                            taxWrapper = ProcessQuoteItemsForTaxWrapper(quote, multiTaxSelector);
                        }
                        Nullable<int> tcID = null;
                        Nullable<int> tjID = null;
                        Nullable<int> tmatID = null;
                        // A missing wrapper, or a missing code within it, leaves that line's id
                        // null. The misc code goes into tjID.
                        if (taxWrapper != null)
                        {
                            if (taxWrapper.MatCode != null) { tmatID = taxWrapper.MatCode.ID; }
                            if (taxWrapper.MiscCode != null) { tjID = taxWrapper.MiscCode.ID; }
                            if (taxWrapper.TimeCode != null) { tcID = taxWrapper.TimeCode.ID; }
                        }

                        // One summary line is added per item type, each with its own tax code id
                        // and only when at least one item of that type exists. For example, two
                        // time items and no misc items give a "Total labour for quote" line and no
                        // misc line.
                        if (items.FindAll(delegate (TQuoteItem x) { return x.ItemType == eItemType.Time; }).Count > 0)
                        {
                            quote.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TQuoteItem x) { return x.ItemType == eItemType.Time; }), invoice, "Total labour for quote", false, tcID);
                        }

                        if (items.FindAll(delegate (TQuoteItem x) { return x.ItemType == eItemType.Material; }).Count > 0)
                        {
                            quote.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TQuoteItem x) { return x.ItemType == eItemType.Material; }), invoice, "Total materials for quote", false, tmatID);
                        }

                        if (items.FindAll(delegate (TQuoteItem x) { return x.ItemType == eItemType.Misc; }).Count > 0)
                        {
                            quote.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TQuoteItem x) { return x.ItemType == eItemType.Misc; }), invoice, "Total misc for quote", false, tjID);
                        }

                        // Call-out and unmerged carriage follow the summary lines as lines of
                        // their own.
                        if (includeCallOut && (grouping != TQuote.eCreateInvoiceGrouping.materialsOnly))
                        {
                            quote.AddCalloutItemToExistingInvoice(invoice);
                        }

                        if (!mergeCarriage && (includeCarriage) && (grouping != TQuote.eCreateInvoiceGrouping.materialsOnly))
                        {
                            quote.AddCarriageItemToExistingInvoice(invoice);
                        }
                    }
                    else if (grouping == TQuote.eCreateInvoiceGrouping.seperately || grouping == TQuote.eCreateInvoiceGrouping.materialsOnly)
                    {
                        // materialsOnly shares this path but first keeps only Material items, so
                        // time and misc items never reach the invoice. Call-out is then skipped
                        // for it, while unmerged carriage is still added.
                        if (grouping == TQuote.eCreateInvoiceGrouping.materialsOnly)
                        {
                            items = items.FindAll(delegate (TQuoteItem o) { return o.ItemType == eItemType.Material; });
                        }
                        // groupTravel is passed through unchanged to the quote's own item-adding
                        // method.
                        quote.AddItemsToExistingInvoice(items, invoice, groupTravel);
                        if (includeCallOut && (grouping != TQuote.eCreateInvoiceGrouping.materialsOnly))
                        {
                            quote.AddCalloutItemToExistingInvoice(invoice);
                        }
                        if (!mergeCarriage && (includeCarriage))
                        {
                            quote.AddCarriageItemToExistingInvoice(invoice);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Job counterpart, with the same null and selector rules. It also records whether the
        /// caller supplied the invoice, and that flag switches on copying job text into the invoice
        /// notes. The same flag picks different overloads and arguments for adding lines, and it
        /// skips the tax wrapper lookup for the three summary lines.
        /// </summary>
        public static void AddJobToExistingInvoice(TJob job, TInvoice invoice, bool onlySelected, TJob.eCreateInvoiceGrouping grouping, bool groupTravel, JobItemSelectorDelegate itemSelector, InvoiceSelectorDelegate invoiceSeletor, JobSelectorDelegate jobSelector, MultiTaxSelectorDelegate multiTaxSelector)
        {
            if (job == null && invoice == null)
            {
                return;
            }
            // Captured before the invoice selector can fill in the invoice, so it is true only for
            // an invoice passed in by the caller and not for one picked in the selector.
            bool jobInvoice = (invoice != null);
            bool mergeCarriage = Settings.JobSheets.InvoiceCreation.MergeCarriage;
            bool includeCarriage = true;
            bool includeCallOut = true;

            if (job == null && jobSelector != null)
            {
                // When no job was passed, invoice is not null here, so its company can filter the
                // job selector.
                JobSelectorEventArgs e = new JobSelectorEventArgs(invoice.CompanyID);
                jobSelector(e);
                if (!e.Cancel)
                {
                    job = e.SelectedJob;
                }
            }

            if (job != null)
            {
                // Only job items not marked as deleted in memory are invoiced.
                List<TJobItem> items = job.JobItems_IncludingDeleted.FindAll(delegate (TJobItem o) { return !o.InMemoryDeleted; });
                bool continueCreation = true;

                // Only carriage is reset to off here, so call-out keeps its default unless the
                // dialog returns a value for it.
                if (onlySelected && itemSelector != null)
                {
                    continueCreation = false;
                    includeCarriage = false;
                    // get items using the item selector dialog
                    JobItemSelectorEventArgs e = new JobItemSelectorEventArgs(job);
                    itemSelector(e);

                    // make sure the dialog returns the correct items (in case code is changed)
                    if (!e.Cancel)
                    {
                        items = e.JobItems;
                        includeCallOut = e.IncludeCallout;
                        includeCarriage = e.IncludeCarriage;
                        continueCreation = true;
                    }
                }

                if (invoice == null && invoiceSeletor != null)
                {
                    InvoiceSelectorEventArgs e = new InvoiceSelectorEventArgs(job.CompanyID);
                    invoiceSeletor(e);
                    if (!e.Cancel)
                    {
                        invoice = e.SelectedInvoice;
                    }
                }

                // createa a Sales Invoice 
                if (continueCreation && invoice != null)
                {
                    invoice.Lock(false);

                    // Each of the three job texts is copied only when its setting is on and its
                    // plain text has non-whitespace content. Empty invoice notes are replaced, and
                    // otherwise the text is appended, so with all three settings on the notes gain
                    // the description, then the actual work done, then the job notes. The
                    // emptiness checks use the plain-text fields, while StripEDITCommand is
                    // applied to the formatted fields that are stored.
                    if (jobInvoice)
                    {
                        if (Settings.JobSheets.InvoiceCreation.AddJobDescripitonToInvoiceNotes && job.Description_PlainText != null && job.Description_PlainText.Trim() != "")
                        {
                            if (invoice.Notes_PlainText == "")
                            {
                                invoice.Notes = TJob.StripEDITCommand(job.Description);
                            }
                            else
                            {
                                invoice.Notes += TJob.StripEDITCommand(job.Description);
                            }
                        }
                        if (Settings.JobSheets.InvoiceCreation.AddJobActualWorkToInvoiceNotes && job.ActualWorkDone_PlainText != null && job.ActualWorkDone_PlainText.Trim() != "")
                        {
                            if (invoice.Notes_PlainText == "")
                            {
                                invoice.Notes = TJob.StripEDITCommand(job.ActualWorkDone);
                            }
                            else
                            {
                                invoice.Notes += TJob.StripEDITCommand(job.ActualWorkDone);
                            }
                        }
                        if (Settings.JobSheets.InvoiceCreation.AddJobNotesToInvoiceNotes && job.Notes_PlainText != null && job.Notes_PlainText.Trim() != "")
                        {
                            if (invoice.Notes_PlainText == "")
                            {
                                invoice.Notes = TJob.StripEDITCommand(job.Notes);
                            }
                            else
                            {
                                invoice.Notes += TJob.StripEDITCommand(job.Notes);
                            }
                        }
                    }

                    // The job's carriage is not merged into the invoice when only materials are
                    // being invoiced.
                    if (mergeCarriage && includeCarriage && grouping != TJob.eCreateInvoiceGrouping.materialsOnly)
                    {
                        invoice.Carriage += job.Carriage;
                    }

                    // Saves the notes and the merged carriage before any lines are added.
                    if (invoice.SomethingChanged)
                    {
                        invoice.Update();
                    }

                    // now create invoice items from these chosen items
                    if (grouping == TJob.eCreateInvoiceGrouping.singleItem)
                    {
                        // The tax code is looked up the same way as for quotes: the company's
                        // GeneralVATCode first, then the settings default, leaving the id null if
                        // no code matches.
                        Nullable<int> tcID = null;
                        TTaxCode taxModel = TTaxCode.GetList().Find(
                                delegate (TTaxCode o)
                                {
                                    return (o.Code == (invoice?.Company?.GeneralVATCode ?? Settings.Tax.GeneralTaxCode));
                                });
                        tcID = null;
                        if (taxModel != null)
                        {
                            tcID = taxModel.ID;
                        }
                        // For a caller-supplied invoice, the call-out and carriage flags skip the
                        // materialsOnly checks, and false is passed where the selector path passes
                        // true.
                        if (jobInvoice)
                        {
                            job.AddItemsAsSingleItemToExistingInvoice(items, invoice, Settings.JobSheets.InvoiceCreation.SingleItemText, includeCallOut, false, (!mergeCarriage && (includeCarriage)), tcID);
                        }
                        else
                        {
                            job.AddItemsAsSingleItemToExistingInvoice(items, invoice, Settings.JobSheets.InvoiceCreation.SingleItemText, (includeCallOut && !(grouping == TJob.eCreateInvoiceGrouping.materialsOnly)), true, (!mergeCarriage && (includeCarriage) && !(grouping == TJob.eCreateInvoiceGrouping.materialsOnly)), tcID);
                        }

                    }
                    else if (grouping == TJob.eCreateInvoiceGrouping.TimeMaterialsMisc)
                    {
                        Nullable<int> tcID = null;
                        Nullable<int> tjID = null;
                        Nullable<int> tmatID = null;
                        // The tax wrapper is looked up only when the invoice came from the
                        // selector. For a caller-supplied invoice all three ids stay null.
                        if (!jobInvoice)
                        {
                            TJob.TJobInvoiceCreationTaxWrapper taxWrapper = null;
                            if (grouping == TJob.eCreateInvoiceGrouping.TimeMaterialsMisc)
                            {
                                taxWrapper = ProcessJobItemsForTaxWrapper(job, multiTaxSelector);
                            }
                            if (taxWrapper != null)
                            {
                                if (taxWrapper.MatCode != null) { tmatID = taxWrapper.MatCode.ID; }
                                if (taxWrapper.MiscCode != null) { tjID = taxWrapper.MiscCode.ID; }
                                if (taxWrapper.TimeCode != null) { tcID = taxWrapper.TimeCode.ID; }
                            }
                        }

                        // As with quotes, a summary line per item type is added only when that
                        // type is present. The caller-supplied path uses the longer overload with
                        // extra false arguments and a null tax code.
                        if (items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Time; }).Count > 0)
                        {
                            if (jobInvoice)
                            {
                                job.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Time; }), invoice, "Total labour for job", false, false, false, null, false);
                            }
                            else
                            {
                                job.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Time; }), invoice, "Total labour for job", false, tcID);
                            }
                        }

                        if (items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Material; }).Count > 0)
                        {
                            if (jobInvoice)
                            {
                                job.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Material; }), invoice, "Total materials for job", false, false, false, null, false);
                            }
                            else
                            {
                                job.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Material; }), invoice, "Total materials for job", false, tmatID);
                            }
                        }

                        if (items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Misc; }).Count > 0)
                        {
                            if (jobInvoice)
                            {
                                job.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Misc; }), invoice, "Total misc for job", false, false, false, null, false);
                            }
                            else
                            {
                                job.AddItemsAsSingleItemToExistingInvoice(items.FindAll(delegate (TJobItem x) { return x.ItemType == eItemType.Misc; }), invoice, "Total misc for job", false, tjID);
                            }
                        }

                        // For a caller-supplied invoice, call-out and carriage use overloads that
                        // take an extra false argument and ignore materialsOnly. Call-out is dated
                        // with job.CallDate in both paths.
                        if (jobInvoice)
                        {
                            if (includeCallOut)
                            {
                                job.AddCalloutItemToExistingInvoice(invoice, false, job.CallDate);
                            }

                            if (!mergeCarriage && (includeCarriage))
                            {
                                job.AddCarriageItemToExistingInvoice(invoice, false);
                            }
                        }
                        else
                        {
                            if (includeCallOut && (grouping != TJob.eCreateInvoiceGrouping.materialsOnly))
                            {
                                job.AddCalloutItemToExistingInvoice(invoice, job.CallDate);
                            }
                            if (!mergeCarriage && (includeCarriage) && (grouping != TJob.eCreateInvoiceGrouping.materialsOnly))
                            {
                                job.AddCarriageItemToExistingInvoice(invoice);
                            }
                        }
                    }
                    else if (grouping == TJob.eCreateInvoiceGrouping.seperately || grouping == TJob.eCreateInvoiceGrouping.materialsOnly)
                    {
                        // For a caller-supplied invoice the items are not filtered for
                        // materialsOnly, call-out and carriage do not check the grouping, and
                        // AddItemsToExistingInvoice gets a trailing false.
                        if (jobInvoice)
                        {
                            job.AddItemsToExistingInvoice(false, items, invoice, groupTravel, false);
                            if (includeCallOut)
                            {
                                job.AddCalloutItemToExistingInvoice(invoice, false, job.CallDate);
                            }
                            if (!mergeCarriage && (includeCarriage))
                            {
                                job.AddCarriageItemToExistingInvoice(invoice, false);
                            }
                        }
                        else
                        {
                            // On the selector path, materialsOnly keeps only Material items and
                            // suppresses both call-out and unmerged carriage.
                            if (grouping == TJob.eCreateInvoiceGrouping.materialsOnly)
                            {
                                items = items.FindAll(delegate (TJobItem o) { return o.ItemType == eItemType.Material; });
                            }
                            job.AddItemsToExistingInvoice(false, items, invoice, groupTravel);
                            if (includeCallOut && (grouping != TJob.eCreateInvoiceGrouping.materialsOnly))
                            {
                                job.AddCalloutItemToExistingInvoice(invoice, job.CallDate);
                            }
                            if (!mergeCarriage && (includeCarriage) && (grouping != TJob.eCreateInvoiceGrouping.materialsOnly))
                            {
                                job.AddCarriageItemToExistingInvoice(invoice);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a new invoice from a sales order and returns it. so is dereferenced on every
        /// path, so it must not be null. The method returns null only when the item dialog is
        /// cancelled, in which case no invoice is created.
        /// </summary>
        public static TInvoice AddSOToNewInvoice(TSalesOrder so, bool selectedItems, TSalesOrder.eCreateInvoiceGrouping grouping, SOItemSelectorDelegate itemSelector)
        {
            bool mergeCarriage = Settings.SalesOrders.InvoiceCreation.MergeCarriage;

            if (grouping == TSalesOrder.eCreateInvoiceGrouping.noItems)
            {
                // Grouping unknown with an empty item list gives an invoice with no order lines.
                // The false in the fourth position, where the dialog path passes
                // e.IncludeCarriage, means no carriage is requested.
                TInvoice retVal = so.CreateInvoice(new List<TSalesOrderItem>(), TSalesOrder.eCreateInvoiceGrouping.unknown, true, false, mergeCarriage);

                // make sure the SO refreshes the list of invoices if we were to create another invoice
                so.Invoices_CACHED = false;

                return retVal;
            }
            else if (selectedItems && itemSelector != null)
            {
                // get items using the item selector dialog
                SOItemSelectorEventArgs e = new SOItemSelectorEventArgs(so);
                itemSelector(e);

                // make sure the dialog returns the correct items (in case code is changed)
                if (!e.Cancel)
                {
                    // The dialog's item list and carriage choice are used with the requested
                    // grouping.
                    TInvoice retVal = so.CreateInvoice(e.SOItems, grouping, selectedItems, e.IncludeCarriage, mergeCarriage);

                    // make sure the SO refreshes the list of invoices if we were to create another invoice
                    so.Invoices_CACHED = false;

                    return retVal;
                }
            }
            else
            {
                // Without a dialog, the overload with no item list is used. This branch also
                // covers selectedItems being true when no item selector was supplied.
                TInvoice retVal = so.CreateInvoice(grouping, selectedItems, true, mergeCarriage);

                // make sure the SO refreshes the list of invoices if we were to create another invoice
                so.Invoices_CACHED = false;

                return retVal;
            }
            // Reached only after a cancelled item dialog.
            return null;
        }

        /// <summary>
        /// Maps the quote DefaultCreateMethod setting to a grouping. For example,
        /// "SeparatelyGroupedTravel" gives seperately with groupTravel set to true, and
        /// "OnlyMaterials" gives materialsOnly.
        /// </summary>
        public static TInvoice AddQuoteToNewInvoice(TQuote quote, bool selectedItems, QuoteItemSelectorDelegate itemSelector, MultiTaxSelectorDelegate multiTaxSelector)
        {
            TQuote.eCreateInvoiceGrouping group = TQuote.eCreateInvoiceGrouping.unknown;
            string groupType = Settings.Quotes.InvoiceCreation.DefaultCreateMethod;
            bool groupTravel = false;
            if (groupType == "SingleItem") { group = TQuote.eCreateInvoiceGrouping.singleItem; }
            else if (groupType == "TotalLabourMaterialsMisc") { group = TQuote.eCreateInvoiceGrouping.TimeMaterialsMisc; }
            else if (groupType == "Separately") { group = TQuote.eCreateInvoiceGrouping.seperately; }
            else if (groupType == "OnlyMaterials") { group = TQuote.eCreateInvoiceGrouping.materialsOnly; }
            else if (groupType == "SeparatelyGroupedTravel")
            {
                group = TQuote.eCreateInvoiceGrouping.seperately;
                groupTravel = true;
            }

            // A setting that matches none of the five strings, including an empty one, leaves
            // group unknown. The grouping overload is then called with TimeMaterialsMisc and
            // groupTravel false.
            if (group != TQuote.eCreateInvoiceGrouping.unknown)
            {
                return AddQuoteToNewInvoice(quote, selectedItems, group, groupTravel, itemSelector, multiTaxSelector);
            }

            // set a sensible default in case the setting is not one of the eCreateInvoiceGrouping types from TQuote.
            return AddQuoteToNewInvoice(quote, selectedItems, TQuote.eCreateInvoiceGrouping.TimeMaterialsMisc, groupTravel, itemSelector, multiTaxSelector);
        }

        /// <summary>
        /// Creates a new invoice from a quote with an explicit grouping and returns it, or returns
        /// null if the item dialog is cancelled. Only the path without a dialog looks up tax codes,
        /// and only for TimeMaterialsMisc.
        /// </summary>
        public static TInvoice AddQuoteToNewInvoice(TQuote quote, bool selectedItems, TQuote.eCreateInvoiceGrouping grouping, bool groupTravel, QuoteItemSelectorDelegate itemSelector, MultiTaxSelectorDelegate multiTaxSelector)
        {
            bool mergeCarriage = Settings.Quotes.InvoiceCreation.MergeCarriage;

            if (grouping == TQuote.eCreateInvoiceGrouping.noItems)
            {
                // Compared with the dialog call, the false values sit in the carriage and call-out
                // positions, so the empty invoice gets neither.
                TInvoice retVal = quote.CreateInvoice(new List<TQuoteItem>(), TQuote.eCreateInvoiceGrouping.unknown, true, false, mergeCarriage, groupTravel, false, null);

                // make sure the quote refreshes the list of invoices if we were to create another invoice
                quote.Invoices_CACHED = false;

                return retVal;
            }
            else if (selectedItems && itemSelector != null)
            {
                // get items using the item selector dialog
                QuoteItemSelectorEventArgs e = new QuoteItemSelectorEventArgs(quote);
                itemSelector(e);

                // make sure the dialog returns the correct items (in case code is changed)
                if (!e.Cancel)
                {
                    // The dialog's items, carriage and call-out choices are passed on, with no tax
                    // wrapper.
                    TInvoice retVal = quote.CreateInvoice(e.QuoteItems, grouping, selectedItems, e.IncludeCarriage, mergeCarriage, groupTravel, e.IncludeCallout, null);

                    // make sure the quote refreshes the list of invoices if we were to create another invoice
                    quote.Invoices_CACHED = false;

                    return retVal;
                }
            }
            else
            {
                // The tax wrapper stays null for groupings other than TimeMaterialsMisc. For
                // TimeMaterialsMisc it is built from the quote and multiTaxSelector before the
                // invoice is created.
                TQuote.TQuoteInvoiceCreationTaxWrapper taxWrapper = null;
                if (grouping == TQuote.eCreateInvoiceGrouping.TimeMaterialsMisc)
                {
                    taxWrapper = ProcessQuoteItemsForTaxWrapper(quote, multiTaxSelector);
                }
                TInvoice retVal = quote.CreateInvoice(grouping, selectedItems, true, mergeCarriage, groupTravel, true, taxWrapper);

                // make sure the quote refreshes the list of invoices if we were to create another invoice
                quote.Invoices_CACHED = false;

                return retVal;
            }
            // Reached only after a cancelled item dialog.
            return null;
        }

        /// <summary>
        /// Maps the job DefaultCreateMethod setting to a grouping with the same five strings as for
        /// quotes. An unrecognised value falls back to TimeMaterialsMisc.
        /// </summary>
        public static TInvoice AddJobToNewInvoice(TJob job, bool selectedItems, JobItemSelectorDelegate itemSelector, MultiTaxSelectorDelegate multiTaxSelector)
        {
            TJob.eCreateInvoiceGrouping group = TJob.eCreateInvoiceGrouping.unknown;
            string groupType = Settings.JobSheets.InvoiceCreation.DefaultCreateMethod;
            bool groupTravel = false;

            if (groupType == "SingleItem") { group = TJob.eCreateInvoiceGrouping.singleItem; }
            else if (groupType == "TotalLabourMaterialsMisc") { group = TJob.eCreateInvoiceGrouping.TimeMaterialsMisc; }
            else if (groupType == "Separately") { group = TJob.eCreateInvoiceGrouping.seperately; }
            else if (groupType == "OnlyMaterials") { group = TJob.eCreateInvoiceGrouping.materialsOnly; }
            else if (groupType == "SeparatelyGroupedTravel")
            {
                group = TJob.eCreateInvoiceGrouping.seperately;
                groupTravel = true;
            }

            if (group != TJob.eCreateInvoiceGrouping.unknown)
            {
                return AddJobToNewInvoice(job, selectedItems, group, groupTravel, itemSelector, multiTaxSelector);
            }

            // set a sensible default in case the setting is not one of the eCreateInvoiceGrouping types from TJob.
            return AddJobToNewInvoice(job, selectedItems, TJob.eCreateInvoiceGrouping.TimeMaterialsMisc, groupTravel, itemSelector, multiTaxSelector);
        }

        /// <summary>
        /// Creates a new invoice from a job with an explicit grouping and returns it, or returns
        /// null if the item dialog is cancelled. The job CreateInvoice overloads take groupTravel
        /// before the carriage flag, unlike the quote overloads.
        /// </summary>
        public static TInvoice AddJobToNewInvoice(TJob job, bool selectedItems, TJob.eCreateInvoiceGrouping grouping, bool groupTravel, JobItemSelectorDelegate itemSelector, MultiTaxSelectorDelegate multiTaxSelector)
        {
            bool mergeCarriage = Settings.JobSheets.InvoiceCreation.MergeCarriage;

            if (grouping == TJob.eCreateInvoiceGrouping.noItems)
            {
                // Compared with the dialog call, the fourth and sixth arguments are false, which
                // are the call-out and carriage positions, so the empty invoice gets neither.
                TInvoice retVal = job.CreateInvoice(new List<TJobItem>(), TJob.eCreateInvoiceGrouping.unknown, true, false, groupTravel, false, mergeCarriage, null);

                // make sure the TJS refreshes the list of invoices if we were to create another invoice
                job.Invoices_CACHED = false;

                return retVal;
            }
            else if (selectedItems && itemSelector != null)
            {
                // get items using the item selector dialog
                JobItemSelectorEventArgs e = new JobItemSelectorEventArgs(job);
                itemSelector(e);

                // make sure the dialog returns the correct items (in case code is changed)
                if (!e.Cancel)
                {
                    TInvoice retVal = job.CreateInvoice(e.JobItems, grouping, selectedItems, e.IncludeCallout, groupTravel, e.IncludeCarriage, mergeCarriage, null);

                    // make sure the TJS refreshes the list of invoices if we were to create another invoice
                    job.Invoices_CACHED = false;

                    return retVal;
                }
            }
            else
            {
                // As for quotes, the tax wrapper is built only for TimeMaterialsMisc when no
                // dialog is used.
                TJob.TJobInvoiceCreationTaxWrapper taxWrapper = null;
                if (grouping == TJob.eCreateInvoiceGrouping.TimeMaterialsMisc)
                {
                    taxWrapper = ProcessJobItemsForTaxWrapper(job, multiTaxSelector);
                }
                TInvoice retVal = job.CreateInvoice(grouping, selectedItems, true, groupTravel, true, mergeCarriage, taxWrapper);

                // make sure the TJS refreshes the list of invoices if we were to create another invoice
                job.Invoices_CACHED = false;

                return retVal;
            }
            // Reached only after a cancelled item dialog.
            return null;
        }

        /// <summary>
        /// Creates an invoice for a contract, either blank or copied from a template, fills its
        /// header from the contract, and returns it. An invoice is returned even when Lock fails,
        /// and in every case the finally block saves pending changes and links the invoice to the
        /// contract.
        /// </summary>
        public static TInvoice CreateInvoiceFromContract(TContract contract, TInvoice invoiceTemplate, bool addContractValue, DateTime? invoiceDate)
        {
            TInvoice retVal;
            if (invoiceTemplate == null)
            {
                retVal = new TInvoice();
            }
            else
            {
                // The template copy receives the contract and DateTime.Now along with fixed values
                // for its other arguments.
                retVal = TInvoice.CreateInvoiceFromTemplate(invoiceTemplate, 0, DateTime.Now, null, contract, null);
            }
            try
            {
                // Add is called only for the blank invoice, and the template copy is not added
                // here.
                if (invoiceTemplate == null)
                {
                    retVal.Add();
                }
                // Header fields and items are set only when Lock succeeds. Otherwise the invoice
                // goes on to the finally block as it is.
                if (retVal.Lock())
                {
                    // A company already set by the template is kept. Only a missing company is
                    // taken from the contract.
                    if (retVal.Company == null)
                    {
                        retVal.CompanyID = contract.CompanyID;
                    }

                    // The invoice date is the given date or, when none is given, the current time.
                    if (invoiceDate != null)
                    {
                        retVal.InvoiceDate = invoiceDate.Value;
                    }
                    else
                    {
                        retVal.InvoiceDate = DateTime.Now;
                    }
                    retVal.InvoiceReference = contract.FullRef;
                    // An address id above zero, such as one copied from the template, is kept.
                    // Otherwise the contract company's invoice address is used.
                    if (retVal.InvoiceAddressID <= 0)
                    {
                        retVal.InvoiceAddressID = contract.Company.InvoiceAddress.ID;
                    }
                    retVal.OrderReference = contract.CustomerReference;
                    if (Settings.Invoices.Creation.CopyNotesFromContracts && !string.IsNullOrEmpty(contract.Notes))
                    {
                        retVal.Notes = contract.Notes;
                    }

                    // A template copy with no items gets one line with quantity 1, described from
                    // the contract's full reference and its start and end date strings and priced
                    // only when addContractValue is set. A template copy with items has only its
                    // first item's price replaced, and a blank invoice gets no line at all.
                    if (invoiceTemplate != null && retVal.Items.Count == 0)
                    {
                        TInvoiceItem item = new TInvoiceItem();
                        retVal.AddItem(item);
                        item.Quantity = 1;
                        item.Description = "Contract " + contract.FullRef + " for " + contract.StartDateString + " to " + contract.EndDateString;
                        if (addContractValue)
                        {
                            item.Price = contract.ContractValue;
                        }
                    }
                    else if (invoiceTemplate != null)
                    {
                        if (addContractValue)
                        {
                            retVal.Items[0].Price = contract.ContractValue;
                        }
                    }
                }
            }
            finally
            {
                // The finally block runs even if a step above throws, so changes are saved and the
                // link is made before the exception propagates.
                if (retVal.SomethingChanged)
                {
                    retVal.Update();
                }
                // The TLinker is created only to link the contract and the invoice, and the new
                // object is not stored.
                new TLinker(contract, retVal, TLinker.eLinkReason.CreateInvFromContract);
            }
            return retVal;
        }

        #endregion
    }
}
