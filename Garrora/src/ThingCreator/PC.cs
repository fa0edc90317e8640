/*
 * Turns purchase documents into follow-on documents: a purchase invoice into a new purchase
 * credit, and a purchase order into a new or an existing purchase invoice. Each entry point can
 * call a selector delegate supplied by the caller. Its event args carry the chosen items, a
 * carriage flag and a Cancel flag, and a cancel makes the method return null or do nothing. After
 * a document is created from a source, the source's cached-list flag is cleared so its next read
 * is rebuilt.
 */
using Garrora.Data;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Garrora.ThingCreator {
    public class PC : CreatorBase {

        
        /// <summary>
        /// Returns null only when the selector is used and cancels. When selectedItems is false or
        /// no selector is given, every invoice item is credited and the includeCarriage argument
        /// decides carriage. Otherwise the selector's own item list and IncludeCarriage flag are
        /// used.
        /// </summary>
        public static TPurchaseCredit AddPIToNewPC(TPurchaseInvoice PI, bool selectedItems, bool includeCarriage, PIItemSelectorDelegate itemSelector) {

            bool MergeCarriage = Settings.PurchaseOrders.PICreation.MergeCarriage;

            if (selectedItems && itemSelector != null) {
                PIItemSelectorEventArgs args = new PIItemSelectorEventArgs(PI);
                itemSelector(args);
                if (!args.Cancel) {
                    TPurchaseCredit retVal = PI.CreatePurchaseCredit(args.IncludeCarriage, args.PIItems);
                    // Clearing the flag means the invoice's next read of its credits does not
                    // return the list cached before this credit existed.
                    PI.PurchaseCredits_CACHED = false;
                    return retVal;
                }
            } else {
                TPurchaseCredit retVal = PI.CreatePurchaseCredit(includeCarriage, PI.Items);
                PI.PurchaseCredits_CACHED = false;
                return retVal;
            }

            return null;
        }

    }


    public class PI : CreatorBase {

        public static TPurchaseInvoice AddPOToNewPI(TPurchaseOrder PO, bool selectedItems, TPurchaseOrder.eCreatePIGrouping grouping,  POItemSelectorDelegate itemSelector) {
            bool MergeCarriage = Settings.PurchaseOrders.PICreation.MergeCarriage;

            // The noItems grouping skips everything else: an invoice is created from an empty item
            // list with grouping unknown, and the selector is never called.
            if (grouping == TPurchaseOrder.eCreatePIGrouping.noItems) {
                TPurchaseInvoice retVal2 = PO.CreatePI(new List<TPurchaseOrderItem>(), TPurchaseOrder.eCreatePIGrouping.unknown, true, false, MergeCarriage);
                PO.PurchaseInvoices_CACHED = false;
                return retVal2;
            }

            if (selectedItems && itemSelector != null) {
                POItemSelectorEventArgs args = new POItemSelectorEventArgs(PO);
                itemSelector(args);
                if (!args.Cancel) {
                    TPurchaseInvoice retVal = PO.CreatePI(args.POItems, grouping, selectedItems, args.IncludeCarriage, MergeCarriage);
                    PO.PurchaseInvoices_CACHED = false;
                    return retVal;
                }
            } else {
                TPurchaseInvoice retVal = PO.CreatePI(grouping, selectedItems, true, MergeCarriage);
                PO.PurchaseInvoices_CACHED = false;
                return retVal;
            }
            return null;
        }

        /// <summary>
        /// Either the order or the invoice may be null, and the missing one is asked for through
        /// poSelector or piSelector, filtered by the other one's company. Nothing is added when
        /// both are null, when a needed selector is missing or cancels, or when the item selector
        /// cancels.
        /// </summary>
        public static void AddPOToExistingPI(TPurchaseOrder PO, TPurchaseInvoice PI, bool onlySelected, TPurchaseOrder.eCreatePIGrouping grouping, bool groupTravel, POItemSelectorDelegate itemSelector, PISelectorDelegate piSelector, POSelectorDelegate poSelector, MultiTaxSelectorDelegate multiTaxSelector) {
            if (PO == null && PI == null) {
            } else {

                bool mergeCarriage = Settings.PurchaseOrders.PICreation.MergeCarriage;
                bool includeCarriage = true;

                if (PO == null) {
                    if (poSelector != null) {
                        POSelectorEventArgs poArgs = new POSelectorEventArgs(PI.CompanyID);
                        poSelector(poArgs);
                        if (!poArgs.Cancel) {
                            PO = poArgs.SelectedPO;
                        }
                    }
                }

                if (PO != null) {
                    List<TPurchaseOrderItem> POItemsList = PO.Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o) { return !o.InMemoryDeleted; });
                    bool goForIt = true;

                    if (onlySelected && itemSelector != null) {
                        goForIt = false; // use itemSelector callback to determine if we proceed implies a mass select type find.
                        // Carriage stays excluded unless the selector is accepted with
                        // IncludeCarriage set; a cancel also leaves goForIt false, so nothing is
                        // added.
                        includeCarriage = false;

                        POItemSelectorEventArgs args = new POItemSelectorEventArgs(PO);
                        itemSelector(args);
                        if (!args.Cancel) {
                            POItemsList = args.POItems;
                            includeCarriage = args.IncludeCarriage;
                            goForIt = true;
                        }
                    }


                    if (PI == null) {
                        if (piSelector != null) {
                            PISelectorEventArgs PIArgs = new PISelectorEventArgs(PO.CompanyID);
                            piSelector(PIArgs);
                            if (!PIArgs.Cancel) {
                                PI = PIArgs.SelectedPI;
                            }
                        }
                    }


                    if (goForIt && PI != null) {
                        PI.Lock(false);

                        // With merging on, the order's carriage is added to the invoice header
                        // carriage, e.g. 12.50 + 7.50 = 20.00, and no separate carriage line is
                        // added further down.
                        if (mergeCarriage && includeCarriage) {
                            PI.Carriage = PI.Carriage + PO.Carriage;
                        }

                        if (PI.SomethingChanged) {
                            PI.Update();
                        }

                        // singleItem collapses the chosen items into one invoice line using the
                        // single-item text setting, and seperately copies each item. Any other
                        // grouping adds no items here, though a merged carriage is already saved.
                        if (grouping == TPurchaseOrder.eCreatePIGrouping.singleItem) {
                            PO.AddItemsAsSingleItemToExistingPI(POItemsList, PI, Settings.Quotes.SOCreation.SingleItemText, true, !mergeCarriage&& includeCarriage);
                        } else if (grouping == TPurchaseOrder.eCreatePIGrouping.seperately) {
                            PO.AddItemsToExistingPI(POItemsList, PI);

                            if (!mergeCarriage && includeCarriage) {
                                PO.AddCarriageItemToExistingPI(PI, false);
                            }
                        }
                    }
                }
            }

        }
    }

}
