/*
 * Turns one quote item into invoice lines, and rolls several quote items into a single sales order
 * line. AddQuoteItemToInvoice branches on the item type. Material and misc items each give one
 * invoice line. Time items give either one combined line or separate work, travel and mileage
 * lines. Every branch picks nominal codes from the accounting provider settings, applies the same
 * item-group rule, and links each new line back to the quote item. The static CalcWorkText,
 * CalcTravelText and CalcMileageText build the rate breakdown text those time lines use as
 * descriptions. AddItemsAsSingleItemToExistingSO locks an existing sales order, totals the chosen
 * quote items plus optional carriage and callout into one order line, and links that line to each
 * quote item and the order to the quote.
 */
using Garrora.Interfaces;
using Core;
using Core.Exceptions;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace Garrora.Data
{
    public partial class TQuote : TBase, 
        IHasNotes, 
        IHasDocuments,
        IIsLinkable,
        IHasActionLists,
        IHasClassifications,
        IBase,
        IHasCurrency,
        IHasSalesProcess,
        IHasItems,
        IHasRates,
        IHasCostRates,
        IHasMaterialItems,
        IHasTimeItems,
        IHasMiscItems,
        IHasCompany,
        IHasUserLocationAddress,
        IHasDefaultDate, 
        IHasSalesOrders,
        IHasJobSheets, 
        IHasInvoices, 
        IObjectLinkDescription,
        IHasProjects,
        IIsGenericSearchable,
        IPrintable,
        IHasSalesEnquiries,
        IHasCalls,
        IRemoteCustomerIsolation,
        IRemoteSiteIsolation,
        IHasItemNumber,
        IHasEquipmentLinks,
        IHasCalloutCharge,
        IHasEquipment,
        IHasPurchaseOrders,
        IHasHistory,
        IHasGroupedItems,
        ISupportsPropertyChangeNotificationsV2,
        IHasPCNCalculatedFields,
        IHasTemplates
    {
        /// <summary>
        /// Creates invoice lines on inv from one quote item, chosen by ItemType; an item whose type
        /// is none of Material, Time or Misc adds nothing. groupTravel only affects Time items:
        /// true gives one combined labour line, false gives a work line plus optional travel and
        /// mileage lines. In every branch the new line is added to the invoice first, then its
        /// fields are filled, and a link to quoteItem is made last.
        /// </summary>
        private void AddQuoteItemToInvoice(TQuoteItem quoteItem, TInvoice inv, bool groupTravel)
        {
            if (quoteItem.ItemType == eItemType.Material)
            {
                TInvoiceItem invitemNEW = new TInvoiceItem();
                inv.AddItem(invitemNEW);
                invitemNEW.TaxCodeID = quoteItem.TaxCodeID;
                invitemNEW.Description = quoteItem.Description;
                invitemNEW.Description_Formatted = quoteItem.Description_Formatted;
                invitemNEW.PartRef = quoteItem.PartRef;
                invitemNEW.CommissionRate = quoteItem.CommissionRate;
                // Provider choice: only the Sage 200 branch also requires
                // EnableAccountsIntegration; Xero is chosen by provider alone, and any other case
                // uses the SageL50 materials nominal. Sage 200 is the only provider whose cost
                // centre and department are filled.
                if (Settings.Accounts.EnableAccountsIntegration && (Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200))
                {
                    invitemNEW.SageNominalCode = Settings.Accounts.Sage200.MaterialsSalesNominal;
                    invitemNEW.Sage200CostCentre = Settings.Accounts.Sage200.MaterialsSalesNominalCC;
                    invitemNEW.Sage200Dept = Settings.Accounts.Sage200.MaterialsSalesNominalDept;
                }
                else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                {
                    invitemNEW.SageNominalCode = Settings.Accounts.Xero.MaterialsSalesNominal;
                }
                else
                {
                    invitemNEW.SageNominalCode = Settings.Accounts.SageL50.MaterialsSalesNominal;
                }
                // Cost, markup, unit of sale and date are copied as they stand; the price is
                // copied last, after grouping.
                invitemNEW.CostEach = quoteItem.CostEach;
                invitemNEW.Markup = quoteItem.Markup;
                invitemNEW.UnitOfSale = quoteItem.UnitOfSale;
                invitemNEW.ItemDate = quoteItem.ItemDate;
                // Without a product the quote quantity is copied straight onto the line; with one,
                // the quantity goes into a new stock-controlling product allocation instead of
                // being set on the line here.
                if (quoteItem.Product == null)
                {
                    invitemNEW.Quantity = quoteItem.Quantity;
                }
                else
                {
                    invitemNEW.ProductAllocation = new TProductAllocation();
                    invitemNEW.ProductAllocation.Add();
                    invitemNEW.ProductAllocation.ParentObject = invitemNEW;
                    invitemNEW.ProductAllocation.ControlsStock = true;
                    invitemNEW.ProductAllocation.ProductID = quoteItem.ProductID.Value;
                    invitemNEW.ProductAllocation.Quantity = quoteItem.Quantity;
                    // The allocation is saved with Update before its ID is copied into
                    // ProductAllocationID, so the line refers to the saved allocation record.
                    invitemNEW.ProductAllocation.Update();
                    invitemNEW.ProductAllocationID = invitemNEW.ProductAllocation.ID;
                    // A product with a non-empty sales nominal code overrides the settings-based
                    // codes chosen above, whatever the accounts provider; the accounts department
                    // is copied whenever the line has a product, even if the nominal code is
                    // empty.
                    if (invitemNEW.Product != null && invitemNEW.Product.SalesNominalCode != null && invitemNEW.Product.SalesNominalCode != "")
                    {
                        invitemNEW.SageNominalCode = invitemNEW.Product.SalesNominalCode;
                        invitemNEW.Sage200CostCentre = invitemNEW.Product.Sage200SalesCostCentre;
                        invitemNEW.Sage200Dept = invitemNEW.Product.Sage200SalesDept;
                    }
                    if (invitemNEW.Product != null)
                    {
                        invitemNEW.AccountsDepartment = invitemNEW.Product.AccountsDepartment;
                    }
                }
                // With RetainGrouping_Q_INV the invoice group is looked up by description, not by
                // ID, and created on first use with the quote group's description, Qty and Order.
                // As a result, all quote items of one group, and any quote groups sharing a
                // description, end up in one invoice group. This rule is repeated for every
                // invoice line this method creates.
                if (Settings.Grouping.RetainGrouping_Q_INV && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                {
                    // The null check on o.Description keeps invoice groups without a description
                    // from ever matching.
                    TItemGroup g = inv.ItemGroups.Find(o => (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description));
                    if (g == null)
                    {
                        g = inv.AddItemGroup(false);
                        g.Description = quoteItem.ItemGroup.Description;
                        g.Qty = quoteItem.ItemGroup.Qty;
                        g.Order = quoteItem.ItemGroup.Order;
                    }
                    invitemNEW.GroupID = g.ID;
                }
                else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                {
                    // When groups are not retained but IncorporateGroupQtyWhenDeletingGroups is
                    // on, the group multiplier is folded into the line quantity instead, e.g.
                    // quantity 3 in a group of Qty 2 becomes 6.
                    invitemNEW.Quantity = invitemNEW.Quantity * quoteItem.ItemGroupQty.Value;
                }
                // Price is copied per unit from the quote item, so line value follows quantity
                // times price on the invoice side.
                invitemNEW.Price = quoteItem.Price;
                // The TLinker is built only for what its constructor does, linking the quote item
                // to the new invoice line with reason CreateInvFromQuote; the instance is not
                // kept.
                new TLinker(quoteItem, invitemNEW, TLinker.eLinkReason.CreateInvFromQuote);
            }
            else
            {
                if (quoteItem.ItemType == eItemType.Time)
                {
                    // Combined mode: one invoice line carries work, travel and mileage together,
                    // priced at the quote item's overall Total.
                    if (groupTravel)
                    {
                        TInvoiceItem invitemNEW = new TInvoiceItem();
                        inv.AddItem(invitemNEW);

                        // Labour nominal: when the provider's LabourNominalOption is Engineer and
                        // the quote item's contact has a non-empty sales nominal code, the
                        // contact's codes are used; otherwise the provider's labour settings are
                        // used. As with materials, only Sage 200 needs EnableAccountsIntegration
                        // and only it gets cost centre and department.
                        if (Settings.Accounts.EnableAccountsIntegration && (Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200))
                        {
                            if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && (Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer))
                            {
                                invitemNEW.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                                invitemNEW.Sage200CostCentre = quoteItem.Contact.Sage200_CC;
                                invitemNEW.Sage200Dept = quoteItem.Contact.Sage200_Dept;
                            }
                            else
                            {
                                invitemNEW.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
                                invitemNEW.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
                                invitemNEW.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
                            }
                        }
                        else
                            if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                        {
                            if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && (Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer))
                            {
                                invitemNEW.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                            }
                            else
                            {
                                invitemNEW.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                            }

                        }
                        else
                        {
                            if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && (Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer))
                            {
                                invitemNEW.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                            }
                            else
                            {
                                invitemNEW.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
                            }
                        }



                        // Tax code and date come from the quote item; the description is built
                        // from the three rate texts below.
                        invitemNEW.TaxCodeID = quoteItem.TaxCodeID;
                        invitemNEW.ItemDate = quoteItem.ItemDate;
                        // The work text always leads; travel and mileage text are only computed
                        // when that part's charge or cost total is positive, otherwise they stay
                        // empty and are left out.
                        string workText = "";
                        workText = CalcWorkText(quoteItem);
                        string travelText = "";
                        if ((quoteItem.TravelTotal > 0) || (quoteItem.TravelCostTotal > 0))
                        {
                            travelText = CalcTravelText(quoteItem);
                        }
                        string mileageText = "";
                        if ((quoteItem.MileageTotal > 0) || (quoteItem.MileageCostTotal > 0))
                        {
                            mileageText = CalcMileageText(quoteItem);
                        }
                        // Parts are joined with a <BR> separator and empty parts are skipped, e.g.
                        // work text plus travel text gives "work<BR>travel", while empty work text
                        // leaves the travel text first with no separator.
                        invitemNEW.Description = workText;
                        if (travelText != "")
                        {
                            if (invitemNEW.Description == "")
                            {
                                invitemNEW.Description = travelText;
                            }
                            else
                            {
                                invitemNEW.Description = invitemNEW.Description + "<BR>" + travelText;
                            }
                        }
                        if (mileageText != "")
                        {
                            if (invitemNEW.Description == "")
                            {
                                invitemNEW.Description = mileageText;
                            }
                            else
                            {
                                invitemNEW.Description = invitemNEW.Description + "<BR>" + mileageText;
                            }
                        }

                        decimal qty = invitemNEW.Quantity;
                        string partRef = "TIME";
                        // When a default labour product ID is configured, its product code
                        // replaces the TIME part reference and a stock-controlling allocation for
                        // that product is attached; a non-empty product sales nominal code
                        // overrides the contact or settings codes chosen above.
                        if (Settings.JobSheets.InvoiceCreation.DefaultLabourProduct > 0)
                        {
                            try
                            {
                                // If loading the product raises RecordNotFoundException it is
                                // caught below and nothing after this call runs, so the line keeps
                                // the TIME reference and the nominal codes chosen above.
                                TProduct prod = new TProduct(Settings.JobSheets.InvoiceCreation.DefaultLabourProduct, TBase.eReadOptions.AnyButDraft);
                                partRef = prod.ProductCode;
                                invitemNEW.ProductAllocation = new TProductAllocation();
                                invitemNEW.ProductAllocation.ParentObject = invitemNEW;
                                invitemNEW.ProductAllocation.Add();
                                invitemNEW.ProductAllocation.ControlsStock = true;
                                invitemNEW.ProductAllocation.ProductID = Settings.JobSheets.InvoiceCreation.DefaultLabourProduct;
                                invitemNEW.ProductAllocation.Quantity = qty;
                                if (prod.SalesNominalCode != null && prod.SalesNominalCode != "")
                                {
                                    invitemNEW.SageNominalCode = prod.SalesNominalCode;
                                    invitemNEW.Sage200CostCentre = prod.Sage200SalesCostCentre;
                                    invitemNEW.Sage200Dept = prod.Sage200SalesDept;
                                }
                                invitemNEW.AccountsDepartment = prod.AccountsDepartment;
                            }
                            catch (Core.Exceptions.RecordNotFoundException)
                            {
                            }
                        }
                        invitemNEW.PartRef = partRef;
                        // Quantity 1 with Price = Total and CostEach = CostTotal makes this single
                        // line carry the full sell and cost of work, travel and mileage together.
                        invitemNEW.Quantity = 1;
                        invitemNEW.Price = quoteItem.Total;
                        invitemNEW.CostEach = quoteItem.CostTotal;
                        // Same grouping rule as the material line; with group quantities folded
                        // in, the quantity becomes the group multiplier times 1.
                        if (Settings.Grouping.RetainGrouping_Q_INV && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                        {
                            TItemGroup g = inv.ItemGroups.Find(o => (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description));
                            if (g == null)
                            {
                                g = inv.AddItemGroup(false);
                                g.Description = quoteItem.ItemGroup.Description;
                                g.Qty = quoteItem.ItemGroup.Qty;
                                g.Order = quoteItem.ItemGroup.Order;
                            }
                            invitemNEW.GroupID = g.ID;
                        }
                        else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                        {
                            invitemNEW.Quantity = invitemNEW.Quantity * quoteItem.ItemGroupQty.Value;
                        }

                        new TLinker(quoteItem, invitemNEW, TLinker.eLinkReason.CreateInvFromQuote);
                    }
                    else
                    {
                        // Separate mode: a work line is always added, then a travel line and a
                        // mileage line only when that part has a positive charge or cost total.
                        TInvoiceItem invitemNEW = new TInvoiceItem();
                        inv.AddItem(invitemNEW);
                        invitemNEW.ItemDate = quoteItem.ItemDate;

                        // Same labour nominal choice as the combined line, from the engineer
                        // contact or the provider's labour settings.
                        if (Settings.Accounts.EnableAccountsIntegration && (Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200))
                        {
                            if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && (Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer))
                            {
                                invitemNEW.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                                invitemNEW.Sage200CostCentre = quoteItem.Contact.Sage200_CC;
                                invitemNEW.Sage200Dept = quoteItem.Contact.Sage200_Dept;
                            }
                            else
                            {
                                invitemNEW.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
                                invitemNEW.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
                                invitemNEW.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
                            }
                        }
                        else
                            if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                        {
                            if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && (Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer))
                            {
                                invitemNEW.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                            }
                            else
                            {
                                invitemNEW.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                            }

                        }
                        else
                        {
                            if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && (Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer))
                            {
                                invitemNEW.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                            }
                            else
                            {
                                invitemNEW.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
                            }
                        }

                        // A non-zero first-X charge or cost rate means the hours are split across
                        // two rates, which one quantity times one rate cannot show, so such lines
                        // fall back to quantity 1 at the work totals.
                        bool overridesAreSet = (quoteItem.ChargeOutRate_FirstX != 0) || (quoteItem.CostRate_FirstX != 0);
                        if (Settings.JobSheets.InvoiceCreation.SetInvoiceItemQtytoHrs && overridesAreSet == false)
                        {
                            // E.g. 2.5 hours at a rate of 40 gives quantity 2.5 and price 40; with
                            // a first-X override or the setting off, quantity is 1 and price is
                            // WorkTotal.
                            invitemNEW.Quantity = quoteItem.HoursDurationDecimal;
                            invitemNEW.Price = quoteItem.ChargeOutRate_Rate;
                            invitemNEW.CostEach = quoteItem.CostRate_Rate;
                        }
                        else
                        {
                            invitemNEW.Quantity = 1;
                            invitemNEW.Price = quoteItem.WorkTotal;
                            invitemNEW.CostEach = quoteItem.WorkCostTotal;
                        }

                        invitemNEW.TaxCodeID = quoteItem.TaxCodeID;
                        // Description and Description_Formatted both get the same plain work text
                        // from CalcWorkText.
                        invitemNEW.Description = CalcWorkText(quoteItem);
                        invitemNEW.Description_Formatted = CalcWorkText(quoteItem);
                        // qty is read after the quantity above is set, so the labour product
                        // allocation gets the line's hours or 1, before any group multiplier below
                        // is applied.
                        decimal qty = invitemNEW.Quantity;
                        string partRef = "TIME";
                        if (Settings.JobSheets.InvoiceCreation.DefaultLabourProduct > 0)
                        {
                            try
                            {
                                TProduct prod = new TProduct(Settings.JobSheets.InvoiceCreation.DefaultLabourProduct, TBase.eReadOptions.AnyButDraft);
                                partRef = prod.ProductCode;
                                invitemNEW.ProductAllocation = new TProductAllocation();
                                invitemNEW.ProductAllocation.ParentObject = invitemNEW;
                                invitemNEW.ProductAllocation.Add();
                                invitemNEW.ProductAllocation.ControlsStock = true;
                                invitemNEW.ProductAllocation.ProductID = Settings.JobSheets.InvoiceCreation.DefaultLabourProduct;
                                invitemNEW.ProductAllocation.Quantity = qty;
                                if (prod.SalesNominalCode != null && prod.SalesNominalCode != "")
                                {
                                    invitemNEW.SageNominalCode = prod.SalesNominalCode;
                                    invitemNEW.Sage200CostCentre = prod.Sage200SalesCostCentre;
                                    invitemNEW.Sage200Dept = prod.Sage200SalesDept;
                                }
                                invitemNEW.AccountsDepartment = prod.AccountsDepartment;
                            }
                            catch (Core.Exceptions.RecordNotFoundException)
                            {
                            }
                        }
                        invitemNEW.PartRef = partRef;
                        if (Settings.Grouping.RetainGrouping_Q_INV && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                        {
                            TItemGroup g = inv.ItemGroups.Find(o => (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description));
                            if (g == null)
                            {
                                g = inv.AddItemGroup(false);
                                g.Description = quoteItem.ItemGroup.Description;
                                g.Qty = quoteItem.ItemGroup.Qty;
                                g.Order = quoteItem.ItemGroup.Order;
                            }
                            invitemNEW.GroupID = g.ID;
                        }
                        else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                        {
                            invitemNEW.Quantity = invitemNEW.Quantity * quoteItem.ItemGroupQty.Value;
                        }

                        // Each line made here gets its own link, so one time quote item can link
                        // to up to three invoice lines.
                        new TLinker(quoteItem, invitemNEW, TLinker.eLinkReason.CreateInvFromQuote);

                        // Travel line: part reference TRAVEL and the travel nominal settings;
                        // unlike labour there is no engineer-based nominal option and no labour
                        // product.
                        if ((quoteItem.TravelTotal > 0) || (quoteItem.TravelCostTotal > 0))
                        {
                            TInvoiceItem invitemNEW_Travel = new TInvoiceItem();
                            inv.AddItem(invitemNEW_Travel);
                            invitemNEW_Travel.PartRef = "TRAVEL";
                            invitemNEW_Travel.ItemDate = quoteItem.ItemDate;

                            if (Settings.Accounts.EnableAccountsIntegration && (Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200))
                            {
                                invitemNEW_Travel.SageNominalCode = Settings.Accounts.Sage200.TravelSalesNominal;
                                invitemNEW_Travel.Sage200CostCentre = Settings.Accounts.Sage200.TravelSalesNominalCC;
                                invitemNEW_Travel.Sage200Dept = Settings.Accounts.Sage200.TravelSalesNominalDept;
                            }
                            else
                                if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                            {
                                invitemNEW_Travel.SageNominalCode = Settings.Accounts.Xero.TravelSalesNominal;
                            }
                            else
                            {
                                invitemNEW_Travel.SageNominalCode = Settings.Accounts.SageL50.TravelSalesNominal;
                            }

                            // Same quantity rule as the work line, using travel-time hours and the
                            // travel hourly rate unless a travel first-X rate is set.
                            bool overridesAreSet_Travel = (quoteItem.TravelChargeOutRate_FirstX != 0) || (quoteItem.TravelCostRate_FirstX != 0);
                            if (Settings.JobSheets.InvoiceCreation.SetInvoiceItemQtytoHrs && overridesAreSet_Travel == false)
                            {
                                invitemNEW_Travel.Quantity = quoteItem.TravelTimeDecimal;
                                invitemNEW_Travel.Price = quoteItem.TravelChargeOutRate_Rate;
                                invitemNEW_Travel.CostEach = quoteItem.TravelCostRate_Rate;
                            }
                            else
                            {
                                invitemNEW_Travel.Quantity = 1;
                                invitemNEW_Travel.Price = quoteItem.TravelTotal;
                                invitemNEW_Travel.CostEach = quoteItem.TravelCostTotal;
                            }


                            invitemNEW_Travel.TaxCodeID = quoteItem.TaxCodeID;
                            // The travel description comes from CalcTravelText, which includes
                            // both the total travel time and the rate split.
                            invitemNEW_Travel.Description = CalcTravelText(quoteItem);
                            invitemNEW_Travel.Description_Formatted = CalcTravelText(quoteItem);
                            if (Settings.Grouping.RetainGrouping_Q_INV && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                            {
                                TItemGroup g = inv.ItemGroups.Find(o => (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description));
                                if (g == null)
                                {
                                    g = inv.AddItemGroup(false);
                                    g.Description = quoteItem.ItemGroup.Description;
                                    g.Qty = quoteItem.ItemGroup.Qty;
                                    g.Order = quoteItem.ItemGroup.Order;
                                }
                                invitemNEW_Travel.GroupID = g.ID;
                            }
                            else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                            {
                                invitemNEW_Travel.Quantity = invitemNEW_Travel.Quantity * quoteItem.ItemGroupQty.Value;
                            }
                            new TLinker(quoteItem, invitemNEW_Travel, TLinker.eLinkReason.CreateInvFromQuote);
                        }
                        // Mileage line: same pattern as travel, with part reference MILEAGE and
                        // the mileage nominal settings.
                        if ((quoteItem.MileageTotal > 0) || (quoteItem.MileageCostTotal > 0))
                        {
                            TInvoiceItem invitemNEW_Mileage = new TInvoiceItem();
                            inv.AddItem(invitemNEW_Mileage);
                            invitemNEW_Mileage.PartRef = "MILEAGE";
                            invitemNEW_Mileage.ItemDate = quoteItem.ItemDate;

                            if (Settings.Accounts.EnableAccountsIntegration && (Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200))
                            {
                                invitemNEW_Mileage.SageNominalCode = Settings.Accounts.Sage200.MileageSalesNominal;
                                invitemNEW_Mileage.Sage200CostCentre = Settings.Accounts.Sage200.MileageSalesNominalCC;
                                invitemNEW_Mileage.Sage200Dept = Settings.Accounts.Sage200.MileageSalesNominalDept;
                            }
                            else
                                if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                            {
                                invitemNEW_Mileage.SageNominalCode = Settings.Accounts.Xero.MileageSalesNominal;
                            }
                            else
                            {
                                invitemNEW_Mileage.SageNominalCode = Settings.Accounts.SageL50.MileageSalesNominal;
                            }

                            bool overridesAreSet_Mileage = (quoteItem.MileageChargeOutRate_FirstX != 0) || (quoteItem.MileageCostRate_FirstX != 0);
                            if (Settings.JobSheets.InvoiceCreation.SetInvoiceItemQtytoHrs && overridesAreSet_Mileage == false)
                            {
                                // Under SetInvoiceItemQtytoHrs the mileage quantity is the mile
                                // count and the price the per-mile rate, e.g. 25 miles at the
                                // mileage rate, since mileage has no hours.
                                invitemNEW_Mileage.Quantity = quoteItem.Mileage;
                                invitemNEW_Mileage.Price = quoteItem.MileageChargeOutRate_Rate;
                                invitemNEW_Mileage.CostEach = quoteItem.MileageCostRate_Rate;
                            }
                            else
                            {
                                invitemNEW_Mileage.Quantity = 1;
                                invitemNEW_Mileage.Price = quoteItem.MileageTotal;
                                invitemNEW_Mileage.CostEach = quoteItem.MileageCostTotal;
                            }

                            invitemNEW_Mileage.TaxCodeID = quoteItem.TaxCodeID;
                            invitemNEW_Mileage.Description = CalcMileageText(quoteItem);
                            invitemNEW_Mileage.Description_Formatted = CalcMileageText(quoteItem);
                            if (Settings.Grouping.RetainGrouping_Q_INV && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                            {
                                TItemGroup g = inv.ItemGroups.Find(o => (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description));
                                if (g == null)
                                {
                                    g = inv.AddItemGroup(false);
                                    g.Description = quoteItem.ItemGroup.Description;
                                    g.Qty = quoteItem.ItemGroup.Qty;
                                    g.Order = quoteItem.ItemGroup.Order;
                                }
                                invitemNEW_Mileage.GroupID = g.ID;
                            }
                            else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                            {
                                invitemNEW_Mileage.Quantity = invitemNEW_Mileage.Quantity * quoteItem.ItemGroupQty.Value;
                            }

                            new TLinker(quoteItem, invitemNEW_Mileage, TLinker.eLinkReason.CreateInvFromQuote);
                        }
                    }
                }
                else
                {
                    // Misc items copy description, quantity, date, price and cost straight across,
                    // with the misc nominal settings and no product allocation.
                    if (quoteItem.ItemType == eItemType.Misc)
                    {
                        TInvoiceItem invitemNEW = new TInvoiceItem();
                        inv.AddItem(invitemNEW);
                        invitemNEW.TaxCodeID = quoteItem.TaxCodeID;

                        if (Settings.Accounts.EnableAccountsIntegration && (Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200))
                        {
                            invitemNEW.SageNominalCode = Settings.Accounts.Sage200.MiscSalesNominal;
                            invitemNEW.Sage200CostCentre = Settings.Accounts.Sage200.MiscSalesNominalCC;
                            invitemNEW.Sage200Dept = Settings.Accounts.Sage200.MiscSalesNominalDept;
                        }
                        else
                            if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                        {
                            invitemNEW.SageNominalCode = Settings.Accounts.Xero.MiscSalesNominal;
                        }
                        else
                        {
                            invitemNEW.SageNominalCode = Settings.Accounts.SageL50.MiscSalesNominal;
                        }




                        invitemNEW.Description = quoteItem.Description;
                        invitemNEW.Description_Formatted = quoteItem.Description_Formatted;
                        invitemNEW.Quantity = quoteItem.Quantity;
                        invitemNEW.ItemDate = quoteItem.ItemDate;
                        invitemNEW.Price = quoteItem.Price;
                        invitemNEW.CostEach = quoteItem.CostEach;
                        if (Settings.Grouping.RetainGrouping_Q_INV && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                        {
                            TItemGroup g = inv.ItemGroups.Find(o => (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description));
                            if (g == null)
                            {
                                g = inv.AddItemGroup(false);
                                g.Description = quoteItem.ItemGroup.Description;
                                g.Qty = quoteItem.ItemGroup.Qty;
                                g.Order = quoteItem.ItemGroup.Order;
                            }
                            invitemNEW.GroupID = g.ID;
                        }
                        else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && quoteItem.ItemGroup != null && quoteItem.ItemGroup.Description != null)
                        {
                            invitemNEW.Quantity = invitemNEW.Quantity * quoteItem.ItemGroupQty.Value;
                        }

                        new TLinker(quoteItem, invitemNEW, TLinker.eLinkReason.CreateInvFromQuote);
                    }
                }
            }
        }
        /// <summary>
        /// Builds "Travel time: HH:mm hrs (...)" with a breakdown of hours at the first-X rate and
        /// at the normal rate, each rate written with the quote currency's DisplayFormat. Returns
        /// an empty string when neither duration is positive, which lets the combined invoice line
        /// skip the travel part.
        /// </summary>
        public static string CalcTravelText(TQuoteItem quoteItem)
        {
            string returnText = "";
            string firstText = "";
            if (quoteItem.TravelDurationAtFirstRate > 0)
            {
                // Hours and minutes are padded to two digits, e.g. 1 hour 30 minutes gives "first
                // 01:30 hrs @ " followed by the formatted first-X rate.
                firstText = "first " + quoteItem.TravelDurationAtFirstRateHrs.Hours.ToString("00") + ":" + quoteItem.TravelDurationAtFirstRateHrs.Minutes.ToString("00") + " hrs" + " @ " + quoteItem.TravelChargeOutRate_FirstXRate.ToString(quoteItem.Quote.Currency.DisplayFormat);
            }
            string normalText = "";
            if (quoteItem.TravelDurationAtNormalRate > 0)
            {
                normalText = quoteItem.TravelDurationAtNormalRateHrs.Hours.ToString("00") + ":" + quoteItem.TravelDurationAtNormalRateHrs.Minutes.ToString("00") + " hrs" + " @ " + quoteItem.TravelChargeOutRate_Rate.ToString(quoteItem.Quote.Currency.DisplayFormat);
            }

            // The header shows the total travel time, not the sum of the two rate parts shown in
            // brackets.
            string headerText = "Travel time: " + quoteItem.TravelTimeDateTime.ToString("HH:mm") + " hrs ";

            // With only normal-rate time the brackets hold just the normal part; with first-rate
            // time the two parts are joined by " then ".
            if ((firstText != "") || (normalText != ""))
            {
                if (firstText == "")
                {
                    returnText = headerText + "(" + normalText + ")";
                }
                else
                {
                    returnText = headerText + "(" + firstText + " then " + normalText + ")";
                }
            }
            return returnText;
        }
        /// <summary>
        /// Same shape as CalcTravelText, but counts miles instead of hours. E.g. Mileage 25, split
        /// as 10 miles at the first rate and 15 at the normal rate, gives "Mileage: 25 miles (first
        /// 10 miles @ r1 then 15 miles @ r2)", with both rates written in the quote currency's
        /// DisplayFormat.
        /// </summary>
        public static string CalcMileageText(TQuoteItem quoteItem)
        {
            string returnText = "";
            string firstText = "";
            if (quoteItem.MilesAtFirstRate > 0)
            {
                firstText = "first " + quoteItem.MilesAtFirstRate.ToString() + " miles" + " @ " + quoteItem.MileageChargeOutRate_FirstXRate.ToString(quoteItem.Quote.Currency.DisplayFormat);
            }
            string normalText = "";
            if (quoteItem.MilesAtNormalRate > 0)
            {
                normalText = quoteItem.MilesAtNormalRate.ToString() + " miles" + " @ " + quoteItem.MileageChargeOutRate_Rate.ToString(quoteItem.Quote.Currency.DisplayFormat);
            }

            // The header uses the total Mileage, and the text stays empty unless at least one rate
            // part has miles.
            string headerText = "Mileage: " + quoteItem.Mileage.ToString() + " miles ";
            if ((firstText != "") || (normalText != ""))
            {
                if (firstText == "")
                {
                    returnText = headerText + "(" + normalText + ")";
                }
                else
                {
                    returnText = headerText + "(" + firstText + " then " + normalText + ")";
                }
            }
            return returnText;
        }
        /// <summary>
        /// Builds the labour rate breakdown. AddStartAndEndTimesToInvoiceDescription decides
        /// whether the text gets a date-and-time header with the breakdown in brackets, or is the
        /// bare breakdown alone.
        /// </summary>
        public static string CalcWorkText(TQuoteItem quoteItem)
        {
            string returnText = "";
            string firstText = "";
            if (quoteItem.WorkDurationAtFirstRate > 0)
            {
                // Like travel, the first-X part shows hours and minutes padded to two digits at
                // ChargeOutRate_FirstXRate, and the normal part at ChargeOutRate_Rate.
                firstText = "first " + quoteItem.WorkDurationAtFirstRateHrs.Hours.ToString("00") + ":" + quoteItem.WorkDurationAtFirstRateHrs.Minutes.ToString("00") + " hrs" + " @ " + quoteItem.ChargeOutRate_FirstXRate.ToString(quoteItem.Quote.Currency.DisplayFormat);
            }
            string normalText = "";
            if (quoteItem.WorkDurationAtNormalRate > 0)
            {
                normalText = quoteItem.WorkDurationAtNormalRateHrs.Hours.ToString("00") + ":" + quoteItem.WorkDurationAtNormalRateHrs.Minutes.ToString("00") + " hrs" + " @ " + quoteItem.ChargeOutRate_Rate.ToString(quoteItem.Quote.Currency.DisplayFormat);
            }

            // The header is "Work time: " followed by ItemDate as dd/MM/yyyy, then StartTime and
            // EndTime as HH:mm, e.g. ending ": 09:00 to 11:30".
            string headerText = "Work time: " + quoteItem.ItemDate.ToString("dd/MM/yyyy") + ": " + quoteItem.StartTime.ToString("HH:mm") + " to " + quoteItem.EndTime.ToString("HH:mm");
            if (Settings.JobSheets.InvoiceCreation.AddStartAndEndTimesToInvoiceDescription)
            {
                if ((firstText != "") || (normalText != ""))
                {
                    if (firstText == "")
                    {
                        returnText = headerText + " (" + normalText + ")";
                    }
                    else
                    {
                        returnText = headerText + " (" + firstText + " then " + normalText + ")";
                    }
                }
            }
            else
            {
                // Without the setting only the rate text is returned, e.g. "02:30 hrs @ " plus the
                // formatted rate, with no header or brackets.
                if ((firstText != "") || (normalText != ""))
                {
                    if (firstText == "")
                    {
                        returnText = normalText;
                    }
                    else
                    {
                        returnText = firstText + " then " + normalText;
                    }
                }

            }

            // The result is empty when neither work duration is positive, in both modes, so a
            // separate work line then has an empty description.
            return returnText;
        }

        /// <summary>
        /// Adds one sales order line standing for the given quote items. itemText becomes its
        /// description, and includeCarriage and includeCallout add this quote's Carriage and
        /// Callout to the price. updateSO decides whether the order is saved here before the links
        /// are made.
        /// </summary>
        public void AddItemsAsSingleItemToExistingSO(List<TQuoteItem> quoteItems, TSalesOrder so, string itemText, bool updateSO, bool includeCarriage, bool includeCallout)
        {
            //so scharge & lock
            so.Lock(true);
            so.SomethingChanged = true;

            //build up parent
            decimal finalQuoteAmount = 0;
            // Price is the sum of each item's Total, plus the quote's Carriage and Callout when
            // asked for, e.g. totals 100 and 50 with carriage 10 give 160; an empty list gives 0
            // before extras.
            foreach (TQuoteItem quoteItem in quoteItems)
            {
                finalQuoteAmount = finalQuoteAmount + quoteItem.Total;
            }

            if (includeCarriage)
            {
                finalQuoteAmount = finalQuoteAmount + this.Carriage;
            }
            if (includeCallout)
            {
                finalQuoteAmount = finalQuoteAmount + this.Callout;
            }
            TSalesOrderItem soitemNEW = new TSalesOrderItem();

            //so add soItem etc.
            so.AddItem(soitemNEW);
            // The line is quantity 1 at the combined price with zero markup, dated with the quote
            // date and referenced as "Quote " plus the full quote number.
            soitemNEW.Markup = 0;
            soitemNEW.ItemDate = this.QuoteDate;
            soitemNEW.Quantity = 1;
            soitemNEW.Price = finalQuoteAmount;
            soitemNEW.Description = itemText;
            soitemNEW.PartRef = "Quote " + this.FullQuoteNumber;


            // Grouping by TaxCodeID: when every item shares one code, that code is used. Mixed
            // codes, or an empty list, fall back to the order company's MaterialsVATCode, or to
            // the materials tax code setting when the company or that code is null.
            var taxCodeGroups = from taxCode in quoteItems group taxCode by taxCode.TaxCodeID;
            if (taxCodeGroups.ToList().Count == 1)
            {
                soitemNEW.TaxCodeID = taxCodeGroups.ToList()[0].Key;
            }
            else
            {
                int taxCodeToUse = so?.Company?.MaterialsVATCode ?? Garrora.Settings.Tax.MaterialsTaxCode;
                // The fallback is a tax code value matched against each TTaxCode's Code to find
                // its ID; when none matches, TaxCodeID is left as the new order line had it.
                TTaxCode defaultTaxCode = TTaxCode.GetList().Find(o => o.Code == taxCodeToUse);
                if (defaultTaxCode != null)
                {
                    soitemNEW.TaxCodeID = defaultTaxCode.ID;
                }
            }
            // Nominal selection follows the same provider rule as the invoice lines, but uses the
            // general sales settings.
            if (Settings.Accounts.EnableAccountsIntegration && (Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200))
            {
                soitemNEW.SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
                soitemNEW.Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
                soitemNEW.Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
            }
            else
                if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
            {
                soitemNEW.SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
            }
            else
            {
                soitemNEW.SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
            }

            // Saving is optional; the links below are created whether or not the order was updated
            // here.
            if (updateSO)
            {
                so.Update();
            }

            //then link so+qi
            foreach (TQuoteItem quoteItem in quoteItems)
            {
                // Every quote item is linked to the one new order line, and then the quote itself
                // is linked to the order, all with reason CreateSOFromQuote.
                new TLinker(quoteItem, soitemNEW, TLinker.eLinkReason.CreateSOFromQuote);
            }

            //link q+so
            new TLinker(this, so, TLinker.eLinkReason.CreateSOFromQuote);
        }
    }
}
