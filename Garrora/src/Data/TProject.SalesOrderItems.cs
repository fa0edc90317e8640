using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using Garrora.Accounting;

using Garrora.Documents;
using Core.Exceptions;
using Garrora.Interfaces;


namespace Garrora.Data
{
    public partial class TProject : TBase, Interfaces.IHasRates, Interfaces.IHasCostRates, IHasNotes, IIsLinkable, Interfaces.IHasTimeItems, Interfaces.IHasMaterialItems, Interfaces.IHasMiscItems, Interfaces.IHasCurrency, IHasDocuments, Interfaces.IHasEngineerPlanning, Interfaces.IHasUserObjectInterestLinks, Interfaces.IHasCompany, Interfaces.IHasUserLocationAddress, Interfaces.IObjectLinkDescription, Garrora.Interfaces.IHasHistory, Garrora.Interfaces.IIsGenericSearchable, IHasActionLists, Interfaces.IBase, Interfaces.IHasJobSheets, Interfaces.IHasInvoices, Interfaces.IHasSalesOrders, Interfaces.IHasPurchaseOrders, Interfaces.IHasGroupedItems, Interfaces.IPrintable, Interfaces.ISiteHistoryItem, IHasClassifications, Interfaces.IHasQuotes, Interfaces.IHasCalls, Interfaces.ICalculateReminders, SLA.IObjectWithSLA, SLA.IObjectWithSLAInstance, Interfaces.ISupportsPropertyChangeNotificationsV2, Interfaces.ISupportsOldPCN
    {
        /// <summary>
        /// Add a job costing item to a sales order
        /// This will also create the link between the JCs and Sales Items
        /// </summary>
        /// <param name="jcItem">The Job Costing item to link</param>
        /// <param name="salesOrder">The Sales Order to link and add items to</param>
        /// <param name="groupTravel">Whether travel and mileage are combined into the time line</param>
        private void AddJCItemToSalesOrder(TJobCostingItem jcItem, TSalesOrder salesOrder, bool groupTravel)
        {
            // Are we a material item?
            if (jcItem.ItemType == eItemType.Material)
            {
                // Create a new salesOrder line
                TSalesOrderItem orderItem = new TSalesOrderItem();
                // The line is added to the order before its fields are set, because orderItem.ID
                // is read further down for the stock allocation and TLinker needs the line to
                // belong to the order.
                salesOrder.AddItem(orderItem, null, null, false);

                // Add Tax code from the product code
                orderItem.TaxCodeID = jcItem.TaxCodeID;

                // Sage 200 nominal, cost centre and department are used only when accounts
                // integration is enabled. Otherwise Xero is picked by provider alone, and any
                // other provider falls back to the Sage Line 50 nominal.
                if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
                {
                    orderItem.SageNominalCode = Settings.Accounts.Sage200.MaterialsSalesNominal;
                    orderItem.Sage200CostCentre = Settings.Accounts.Sage200.MaterialsSalesNominalCC;
                    orderItem.Sage200Dept = Settings.Accounts.Sage200.MaterialsSalesNominalDept;
                }
                else
                {
                    if (Settings.Accounts.Provider == AccountsProvider.Xero)
                    {
                        orderItem.SageNominalCode = Settings.Accounts.Xero.MaterialsSalesNominal;
                    }
                    else
                    {
                        orderItem.SageNominalCode = Settings.Accounts.SageL50.MaterialsSalesNominal;
                    }
                }

                if (Company != null)
                {
                    orderItem.Markup = Company.MarkupDiscount;
                }

                orderItem.Description = jcItem.Description;
                orderItem.PartRef = jcItem.PartRef;
                if (jcItem.Product != null)
                {
                    orderItem.CommissionRate = jcItem.Product.CommissionRate;
                }
                orderItem.Price = jcItem.Price;
                orderItem.CostEach = jcItem.CostEach;
                orderItem.Markup = jcItem.Markup;
                orderItem.UnitOfSale = jcItem.UnitOfSale;
                orderItem.ItemDate = jcItem.ItemDate;

                if (jcItem.Product == null)
                {
                    orderItem.Quantity = jcItem.Quantity;
                }
                else
                {
                    // Create a new allocation and initialise
                    orderItem.ProductAllocation = new TProductAllocation();
                    // Add() is called before the allocation fields are filled, and its ID is only
                    // read after Update(), so ProductAllocationID points at the saved allocation
                    // record.
                    orderItem.ProductAllocation.Add();
                    // Set parent object
                    orderItem.ProductAllocation.ParentObject = orderItem;

                    // Set up associated stock
                    orderItem.ProductAllocation.ControlsStock = true;
                    orderItem.ProductAllocation.StockControllerID = salesOrder.ID;
                    orderItem.ProductAllocation.StockControllerTable = TSalesOrder.DatabaseTableName;
                    // The allocation is tied to this order line by ID, which is why the line had
                    // to be added to the order first.
                    orderItem.ProductAllocation.StockControllerItemID = orderItem.ID;
                    orderItem.ProductAllocation.ProductID = jcItem.Product.ID;
                    orderItem.ProductAllocation.Quantity = jcItem.Quantity;
                    orderItem.ProductAllocation.Update();
                    orderItem.ProductAllocationID = orderItem.ProductAllocation.ID;

                    // Set nominal code from product - if blank use what we have from the company
                    if (orderItem.Product != null && orderItem.Product.SalesNominalCode != null && orderItem.Product.SalesNominalCode != "")
                    {
                        orderItem.SageNominalCode = orderItem.Product.SalesNominalCode;
                        orderItem.Sage200CostCentre = orderItem.Product.Sage200SalesCostCentre;
                        orderItem.Sage200Dept = orderItem.Product.Sage200SalesDept;
                    }
                }

                // 1.0.973.0 - retain grouping Project JC to Sales Order
                if (Settings.Grouping.RetainGrouping_JC_SO && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                {
                    //search for item groups based off description to match the custom
                    TItemGroup g = salesOrder.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                    // Groups are matched only by description, so every job costing item with the
                    // same group description lands in one order group. The group's Qty and Order
                    // come from the first item that creates it; later items with the same
                    // description do not change them.
                    if (g == null)
                    {
                        g = salesOrder.AddItemGroup(false); // 1.0.682.0
                        g.Description = jcItem.ItemGroup.Description;
                        g.Qty = jcItem.ItemGroup.Qty;
                        g.Order = jcItem.ItemGroup.Order;
                    }
                    //assign
                    orderItem.GroupID = g.ID;
                }
                else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                {
                    //1.2.753.0 - if general grouping is turned off, incorporate the item group qty when copying to sales/POs etc.
                    if (jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)//rememeber that, internally, the default group is now empty '#NoGroup#''
                    {
                        // ItemGroupQty.Value throws if ItemGroupQty has no value, so a grouped job
                        // costing item must carry a group quantity for this setting to work.
                        orderItem.Quantity = orderItem.Quantity * jcItem.ItemGroupQty.Value;
                    }
                }

                //new link
                new TLinker(jcItem, orderItem, TLinker.eLinkReason.ProjectSO);
            }
            else if (jcItem.ItemType == eItemType.Time)
            {
                //Are we grouping travel?
                if (groupTravel)
                {
                    //Create a new salesOrder line
                    TSalesOrderItem orderItem = new TSalesOrderItem();
                    salesOrder.AddItem(orderItem, null, null, false);
                    orderItem.ItemOrder = jcItem.ItemOrder;

                    if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
                    {
                        // The contact's sales nominal is used only when it is non-empty and the
                        // Sage 200 labour option is FromContact. Otherwise the configured labour
                        // nominal, cost centre and department are used.
                        if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer)
                        {
                            orderItem.SageNominalCode = jcItem.Contact.SalesNominalCode;
                            orderItem.Sage200CostCentre = jcItem.Contact.Sage200_CC;
                            orderItem.Sage200Dept = jcItem.Contact.Sage200_Dept;

                        }
                        else
                        {
                            // Grab labour nominal from settings
                            orderItem.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
                            orderItem.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
                            orderItem.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
                        }
                    }
                    else
                    {
                        if (Settings.Accounts.Provider == AccountsProvider.Xero)
                        {
                            // Same rule for Xero, which carries no cost centre or department.
                            if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer)
                            {
                                orderItem.SageNominalCode = jcItem.Contact.SalesNominalCode;
                            }
                            else
                            {
                                // Grab labour nominal from settings
                                orderItem.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                            }
                        }
                        else
                        {
                            // Same rule for Sage Line 50.
                            if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer)
                            {
                                orderItem.SageNominalCode = jcItem.Contact.SalesNominalCode;
                            }
                            else
                            {
                                // Grab labour nominal from settings
                                orderItem.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
                            }
                        }
                    }

                    orderItem.TaxCodeID = jcItem.TaxCodeID;

                    orderItem.ItemDate = jcItem.ItemDate;

                    //build the description
                    string workText = "";

                    workText = CalcWorkText(jcItem);                   

                    string travelText = "";
                    // Travel text is added when either the charge total or the cost total is above
                    // zero, so travel with cost but no charge still shows on the line.
                    if (jcItem.TravelTotal > 0 || jcItem.TravelCostTotal > 0)
                    {
                        travelText = CalcTravelText(jcItem);
                    }

                    string mileageText = "";
                    // Mileage follows the same rule: either the mileage charge or the mileage cost
                    // must be above zero.
                    if (jcItem.MileageTotal > 0 || jcItem.MileageCostTotal > 0)
                    {
                        mileageText = CalcMileageText(jcItem);
                    }

                    // The description parts are joined with "<BR>" and empty parts are skipped.
                    // Work, travel and mileage give "work<BR>travel<BR>mileage"; with empty work
                    // text the description starts with the travel text.
                    orderItem.Description = workText;
                    if (travelText != "")
                    {
                        if (orderItem.Description == "")
                        {
                            orderItem.Description = travelText;
                        }
                        else
                        {
                            orderItem.Description = orderItem.Description + "<BR>" + travelText;
                        }
                    }
                    if (mileageText != "")
                    {
                        if (orderItem.Description == "")
                        {
                            orderItem.Description = mileageText;
                        }
                        else
                        {
                            orderItem.Description = orderItem.Description + "<BR>" + mileageText;
                        }
                    }

                    // Use the item total and products total to use for the part reference 
                    decimal qty = orderItem.Quantity;
                    // "TIME" is the part reference unless a default labour product is configured
                    // and can be read.
                    string partRef = "TIME";
                    if (Settings.Projects.InvoiceCreation.DefaultLabourProduct > 0)
                    {
                        try
                        {
                            // AnyButDraft means a product that exists only as a draft is not
                            // returned. A missing product raises RecordNotFoundException, which is
                            // caught below, leaving "TIME" and the nominal chosen above.
                            TProduct timeProd = new TProduct(Settings.Projects.InvoiceCreation.DefaultLabourProduct, TBase.eReadOptions.AnyButDraft);
                            partRef = timeProd.ProductCode;
                            orderItem.ProductAllocation = new TProductAllocation();
                            // Set parent object
                            orderItem.ProductAllocation.ParentObject = orderItem;
                            orderItem.ProductAllocation.Add();
                            orderItem.ProductAllocation.ControlsStock = true;
                            orderItem.ProductAllocation.ProductID = Settings.Projects.InvoiceCreation.DefaultLabourProduct;
                            orderItem.ProductAllocation.Quantity = qty;

                            // Set nominal code from product - if blank use what we have from the company
                            if (timeProd.SalesNominalCode != null && timeProd.SalesNominalCode != "")
                            {
                                orderItem.SageNominalCode = timeProd.SalesNominalCode;
                                orderItem.Sage200CostCentre = timeProd.Sage200SalesCostCentre;
                                orderItem.Sage200Dept = timeProd.Sage200SalesDept;
                            }

                        }
                        catch (RecordNotFoundException)
                        {
                            // Don't mind about this
                        }
                    }

                    orderItem.PartRef = partRef;
                    // The grouped line is always quantity 1 before any group quantity is applied,
                    // since Price holds the whole job costing Total.
                    orderItem.Quantity = 1;

                    //set the price and the cost;
                    orderItem.Price = jcItem.Total;
                    orderItem.CostEach = jcItem.CostTotal;

                    if (Settings.Grouping.RetainGrouping_JC_SO && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                    {
                        //search for item groups based off description to match the custom
                        TItemGroup g = salesOrder.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                        if (g == null)
                        {
                            g = salesOrder.AddItemGroup(false); // 1.0.682.0
                            g.Description = jcItem.ItemGroup.Description;
                            g.Qty = jcItem.ItemGroup.Qty;
                            g.Order = jcItem.ItemGroup.Order;
                        }
                        //assign
                        orderItem.GroupID = g.ID;
                    }
                    else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                    {
                        //1.2.753.0 - if general grouping is turned off, incorporate the item group qty when copying to sales/POs etc.
                        if (jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)//rememeber that, internally, the default group is now empty '#NoGroup#''
                        {
                            orderItem.Quantity = orderItem.Quantity * jcItem.ItemGroupQty.Value;
                        }
                    }

                    //new link
                    new TLinker(jcItem, orderItem, TLinker.eLinkReason.ProjectSO);
                }
                else
                {
                    //Create a new salesOrder line
                    TSalesOrderItem orderItem = new TSalesOrderItem();
                    salesOrder.AddItem(orderItem, null, null, false);
                    orderItem.ItemOrder = jcItem.ItemOrder;
                    orderItem.ItemDate = jcItem.ItemDate;

                    if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
                    {
                        if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer)
                        {
                            orderItem.SageNominalCode = jcItem.Contact.SalesNominalCode;
                            orderItem.Sage200CostCentre = jcItem.Contact.Sage200_CC;
                            orderItem.Sage200Dept = jcItem.Contact.Sage200_Dept;
                        }
                        else
                        {
                            // Grab labour nominal from settings
                            orderItem.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
                            orderItem.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
                            orderItem.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
                        }
                    }
                    else
                    {
                        if (Settings.Accounts.Provider == AccountsProvider.Xero)
                        {
                            if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer)
                            {
                                orderItem.SageNominalCode = jcItem.Contact.SalesNominalCode;
                            }
                            else
                            {
                                // Grab labour nominal from settings
                                orderItem.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                            }
                        }
                        else
                        {
                            if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer)
                            {
                                orderItem.SageNominalCode = jcItem.Contact.SalesNominalCode;
                            }
                            else
                            {
                                // Grab labour nominal from settings
                                orderItem.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
                            }
                        }
                    }

                    // A non-zero FirstX rate means a first-period charge or cost applies. Quantity
                    // times hourly rate would then not reproduce the total, so those items fall
                    // back to quantity 1 at WorkTotal.
                    bool useChargeouts = jcItem.ChargeOutRate_FirstX != 0;
                    bool useCostRates = jcItem.CostRate_FirstX != 0;

                    // With hours as quantity, 2.5 hours at a charge rate of 40 gives quantity 2.5
                    // and price 40, so the line comes to 100.
                    if (Settings.Projects.InvoiceCreation.SetInvoiceItemQtytoHrs && !useChargeouts && !useCostRates)
                    {
                        orderItem.Quantity = jcItem.HoursDurationDecimal;
                        orderItem.Price = jcItem.ChargeOutRate_Rate;
                        orderItem.CostEach = jcItem.CostRate_Rate;
                    }
                    else
                    {
                        orderItem.Quantity = 1;
                        orderItem.Price = jcItem.WorkTotal;
                        orderItem.CostEach = jcItem.WorkCostTotal;
                    }
                    orderItem.TaxCodeID = jcItem.TaxCodeID;
                    orderItem.Description = CalcWorkText(jcItem);

                    // Use the item total and products total to use for the part reference 
                    decimal qty = orderItem.Quantity;
                    string partRef = "TIME";
                    if (Settings.Projects.InvoiceCreation.DefaultLabourProduct > 0)
                    {
                        try
                        {
                            TProduct timeProd = new TProduct(Settings.Projects.InvoiceCreation.DefaultLabourProduct, TBase.eReadOptions.AnyButDraft);
                            partRef = timeProd.ProductCode;
                            orderItem.ProductAllocation = new TProductAllocation();
                            // Set parent object
                            orderItem.ProductAllocation.ParentObject = orderItem;
                            orderItem.ProductAllocation.Add();
                            orderItem.ProductAllocation.ControlsStock = true;
                            orderItem.ProductAllocation.ProductID = Settings.Projects.InvoiceCreation.DefaultLabourProduct;
                            orderItem.ProductAllocation.Quantity = qty;

                            // Set nominal code from product - if blank use what we have from the company
                            if (timeProd.SalesNominalCode != null && timeProd.SalesNominalCode != "")
                            {
                                orderItem.SageNominalCode = timeProd.SalesNominalCode;
                                orderItem.Sage200CostCentre = timeProd.Sage200SalesCostCentre;
                                orderItem.Sage200Dept = timeProd.Sage200SalesDept;
                            }

                        }
                        catch (RecordNotFoundException)
                        {
                            // Don't mind about this
                        }
                    }

                    // The part reference is set after the product lookup, so it holds either the
                    // product code or "TIME".
                    orderItem.PartRef = partRef;

                    if (Settings.Grouping.RetainGrouping_JC_SO && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                    {
                        //search for item groups based off description to match the custom
                        TItemGroup g = salesOrder.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                        if (g == null)
                        {
                            g = salesOrder.AddItemGroup(false); // 1.0.682.0
                            g.Description = jcItem.ItemGroup.Description;
                            g.Qty = jcItem.ItemGroup.Qty;
                            g.Order = jcItem.ItemGroup.Order;
                        }
                        //assign
                        orderItem.GroupID = g.ID;
                    }
                    else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                    {
                        //1.2.753.0 - if general grouping is turned off, incorporate the item group qty when copying to sales/POs etc.
                        if (jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)//rememeber that, internally, the default group is now empty '#NoGroup#''
                        {
                            orderItem.Quantity = orderItem.Quantity * jcItem.ItemGroupQty.Value;
                        }
                    }

                    //new link
                    new TLinker(jcItem, orderItem, TLinker.eLinkReason.ProjectSO);

                    //now create their travel item if they have it and the item isn't empty
                    if (jcItem.TravelTotal > 0 || jcItem.TravelCostTotal > 0)
                    {
                        orderItem = new TSalesOrderItem();
                        salesOrder.AddItem(orderItem, null, null, false);
                        // Travel and mileage lines reuse the work line's ItemOrder, so they sort
                        // alongside the work line they came from.
                        orderItem.ItemOrder = jcItem.ItemOrder;
                        orderItem.PartRef = "TRAVEL";

                        orderItem.ItemDate = jcItem.ItemDate;

                        // Grab travel nominal from settings
                        if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
                        {
                            orderItem.SageNominalCode = Settings.Accounts.Sage200.TravelSalesNominal;
                            orderItem.Sage200CostCentre = Settings.Accounts.Sage200.TravelSalesNominalCC;
                            orderItem.Sage200Dept = Settings.Accounts.Sage200.TravelSalesNominalDept;
                        }
                        else
                        {
                            if (Settings.Accounts.Provider == AccountsProvider.Xero)
                            {
                                orderItem.SageNominalCode = Settings.Accounts.Xero.TravelSalesNominal;
                            }
                            else
                            {
                                orderItem.SageNominalCode = Settings.Accounts.SageL50.TravelSalesNominal;
                            }
                        }

                        // Travel uses its own FirstX rates to decide between hours times rate and
                        // a single line at TravelTotal.
                        bool useChargeouts_Travel = jcItem.TravelChargeOutRate_FirstX != 0;
                        bool useCostRates_Travel = jcItem.TravelCostRate_FirstX != 0;

                        if (Settings.Projects.InvoiceCreation.SetInvoiceItemQtytoHrs && !useChargeouts_Travel && !useCostRates_Travel)
                        {
                            // The hours-based travel line uses travel time as the quantity and the
                            // travel rates as price and cost.
                            orderItem.Quantity = jcItem.TravelTimeDecimal;
                            orderItem.Price = jcItem.TravelChargeOutRate_Rate;
                            orderItem.CostEach = jcItem.TravelCostRate_Rate;
                        }
                        else
                        {
                            orderItem.Quantity = 1;
                            orderItem.Price = jcItem.TravelTotal;
                            orderItem.CostEach = jcItem.TravelCostTotal;
                        }

                        orderItem.TaxCodeID = jcItem.TaxCodeID;
                        orderItem.Description = CalcTravelText(jcItem);

                        if (Settings.Grouping.RetainGrouping_JC_SO && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                        {
                            //search for item groups based off description to match the custom
                            TItemGroup g = salesOrder.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                            if (g == null)
                            {
                                g = salesOrder.AddItemGroup(false); // 1.0.682.0
                                g.Description = jcItem.ItemGroup.Description;
                                g.Qty = jcItem.ItemGroup.Qty;
                                g.Order = jcItem.ItemGroup.Order;
                            }
                            //assign
                            orderItem.GroupID = g.ID;
                        }
                        else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                        {
                            //1.2.753.0 - if general grouping is turned off, incorporate the item group qty when copying to sales/POs etc.
                            if (jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)//rememeber that, internally, the default group is now empty '#NoGroup#''
                            {
                                orderItem.Quantity = orderItem.Quantity * jcItem.ItemGroupQty.Value;
                            }
                        }

                        //new link
                        new TLinker(jcItem, orderItem, TLinker.eLinkReason.ProjectSO);
                    }

                    //now create their mileage item if they have it and the item isn't empty
                    if (jcItem.MileageTotal > 0 || jcItem.MileageCostTotal > 0)
                    {
                        orderItem = new TSalesOrderItem();
                        salesOrder.AddItem(orderItem, null, null, false);
                        orderItem.ItemOrder = jcItem.ItemOrder;
                        orderItem.PartRef = "MILEAGE";

                        orderItem.ItemDate = jcItem.ItemDate;

                        // Grab mileage nominal from settings
                        if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
                        {
                            orderItem.SageNominalCode = Settings.Accounts.Sage200.MileageSalesNominal;
                            orderItem.Sage200CostCentre = Settings.Accounts.Sage200.MileageSalesNominalCC;
                            orderItem.Sage200Dept = Settings.Accounts.Sage200.MileageSalesNominalDept;
                        }
                        else
                        {
                            if (Settings.Accounts.Provider == AccountsProvider.Xero)
                            {
                                orderItem.SageNominalCode = Settings.Accounts.Xero.MileageSalesNominal;
                            }
                            else
                            {
                                orderItem.SageNominalCode = Settings.Accounts.SageL50.MileageSalesNominal;
                            }
                        }

                        // Mileage uses its own FirstX rates to choose between the per-unit form
                        // and a single line at MileageTotal.
                        bool useChargeouts_Mileage = jcItem.MileageChargeOutRate_FirstX != 0;
                        bool useCostRates_Mileage = jcItem.MileageCostRate_FirstX != 0;

                        if (Settings.Projects.InvoiceCreation.SetInvoiceItemQtytoHrs && !useChargeouts_Mileage && !useCostRates_Mileage)
                        {
                            orderItem.Quantity = jcItem.Mileage;
                            orderItem.Price = jcItem.MileageChargeOutRate_Rate;
                            orderItem.CostEach = jcItem.MileageCostRate_Rate;
                        }
                        else
                        {
                            orderItem.Quantity = 1;
                            orderItem.Price = jcItem.MileageTotal;
                            orderItem.CostEach = jcItem.MileageCostTotal;
                        }

                        orderItem.TaxCodeID = jcItem.TaxCodeID;
                        orderItem.Description = CalcMileageText(jcItem);

                        if (Settings.Grouping.RetainGrouping_JC_SO && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                        {
                            //search for item groups based off description to match the custom
                            TItemGroup g = salesOrder.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                            if (g == null)
                            {
                                g = salesOrder.AddItemGroup(false); // 1.0.682.0
                                g.Description = jcItem.ItemGroup.Description;
                                g.Qty = jcItem.ItemGroup.Qty;
                                g.Order = jcItem.ItemGroup.Order;
                            }
                            //assign
                            orderItem.GroupID = g.ID;
                        }
                        else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                        {
                            //1.2.753.0 - if general grouping is turned off, incorporate the item group qty when copying to sales/POs etc.
                            if (jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)//rememeber that, internally, the default group is now empty '#NoGroup#''
                            {
                                orderItem.Quantity = orderItem.Quantity * jcItem.ItemGroupQty.Value;
                            }
                        }

                        //new link
                        new TLinker(jcItem, orderItem, TLinker.eLinkReason.ProjectSO);
                    }
                }
            }
            else if (jcItem.ItemType == eItemType.Misc)
            {
                //Create a new salesOrder line
                TSalesOrderItem orderItem = new TSalesOrderItem();
                // Misc lines copy quantity, price and cost from the job costing item unchanged,
                // apart from any group quantity applied below.
                salesOrder.AddItem(orderItem, null, null, false);
                orderItem.ItemOrder = jcItem.ItemOrder;

                orderItem.TaxCodeID = jcItem.TaxCodeID;
                // Grab misc nominal code from settings
                if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
                {
                    orderItem.SageNominalCode = Settings.Accounts.Sage200.MiscSalesNominal;
                    orderItem.Sage200CostCentre = Settings.Accounts.Sage200.MiscSalesNominalCC;
                    orderItem.Sage200Dept = Settings.Accounts.Sage200.MiscSalesNominalDept;
                }
                else
                {
                    if (Settings.Accounts.Provider == AccountsProvider.Xero)
                    {
                        orderItem.SageNominalCode = Settings.Accounts.Xero.MiscSalesNominal;
                    }
                    else
                    {
                        orderItem.SageNominalCode = Settings.Accounts.SageL50.MiscSalesNominal;
                    }
                }
                orderItem.Description = jcItem.Description;
                orderItem.Quantity = jcItem.Quantity;
                orderItem.ItemDate = jcItem.ItemDate;
                orderItem.Price = jcItem.Price;
                orderItem.CostEach = jcItem.CostEach;

                if (Settings.Grouping.RetainGrouping_JC_SO && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                {
                    //search for item groups based off description to match the custom
                    TItemGroup g = salesOrder.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                    if (g == null)
                    {
                        g = salesOrder.AddItemGroup(false); // 1.0.682.0
                        g.Description = jcItem.ItemGroup.Description;
                        g.Qty = jcItem.ItemGroup.Qty;
                        g.Order = jcItem.ItemGroup.Order;
                    }
                    //assign
                    orderItem.GroupID = g.ID;
                }
                else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                {
                    //1.2.753.0 - if general grouping is turned off, incorporate the item group qty when copying to sales/POs etc.
                    if (jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)//rememeber that, internally, the default group is now empty '#NoGroup#''
                    {
                        orderItem.Quantity = orderItem.Quantity * jcItem.ItemGroupQty.Value;
                    }
                }

                //new link
                new TLinker(jcItem, orderItem, TLinker.eLinkReason.ProjectSO);
            }
        }

        /// <summary>
        /// Used to add job costing items to an existing sales order as a single line.
        /// This creates a new item on the order of all of the summed values;
        /// </summary>
        /// <param name="jobItems">The job costingitems to add</param>
        /// <param name="salesOrder">The sales order to add to</param>
        /// <param name="itemText">The description for the order item</param>
        /// <param name="taxCodeID">The tax code for the order item, if any</param>
        public void AddItemsAsSingleItemToExistingSalesOrder(List<TJobCostingItem> jobItems, TSalesOrder salesOrder, string itemText, int? taxCodeID)
        {
            // This overload always saves the order before the links are created.
            AddItemsAsSingleItemToExistingSalesOrder(jobItems, salesOrder, itemText, true, taxCodeID);
        }

        /// <summary>
        /// Used to add job costing items to an existing sales order as a single line.
        /// This creates a new item on the order of all of the summed values;
        /// </summary>
        /// <param name="jobItems">The job costingitems to add</param>
        /// <param name="salesOrder">The sales order to add to</param>
        /// <param name="itemText">The description for the order item</param>
        /// <param name="updateInvoice">Whether to update the invoice ready</param>
        public void AddItemsAsSingleItemToExistingSalesOrder(List<TJobCostingItem> jobItems, TSalesOrder salesOrder, string itemText, bool updateInvoice, int? taxCodeID)
        {
            // The order is locked and flagged as changed before any line is added, so the new
            // estimate line and its links are made against an order marked as edited.
            salesOrder.Lock(true);
            salesOrder.SomethingChanged = true;


            //calculate the total of the items
            decimal total = 0;
            // Only the charge Total is summed; an empty list gives a single line priced at 0.
            foreach (TJobCostingItem jcItem in jobItems)
            {
                total += jcItem.Total;
            }

            //create the item on the sales order to be matched
            TSalesOrderItem orderItem = new TSalesOrderItem();
            salesOrder.AddItem(orderItem);
            orderItem.Quantity = 1;
            orderItem.Price = total;
            orderItem.Description = itemText;
            // For project 1042 the part reference is "ESTIMATE 1042".
            orderItem.PartRef = "ESTIMATE " + this.ProjectNumber.ToString();

            // A null tax code leaves the line with whatever tax code AddItem gave it.
            if (taxCodeID != null)
            {
                orderItem.TaxCodeID = (int)taxCodeID;
            }
            // Grab general sales nominal code from settings
            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == AccountsProvider.Sage200)
            {
                orderItem.SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
                orderItem.Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
                orderItem.Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
            }
            else
            {
                if (Settings.Accounts.Provider == AccountsProvider.Xero)
                {
                    orderItem.SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
                }
                else
                {
                    orderItem.SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
                }
            }

            //save it so the job costing items can link to a save object
            if (updateInvoice)
            {
                salesOrder.Update();
            }

            //now set up the link
            foreach (TJobCostingItem jcItem in jobItems)
            {
                // Every summed job costing item links to the same single line, so each source
                // entry can be traced to it.
                new TLinker(jcItem, orderItem, TLinker.eLinkReason.ProjectSO);
            }

            //finally, link the sales order and the job costing
            new TLinker(this, salesOrder, TLinker.eLinkReason.ProjectSO);
        }

        /// <summary>
        /// Creates an invoice from a list of job costing items
        /// </summary>
        /// <param name="groupTravel">Whether to add Qty to the invoice item qty based on quantitty of hours</param>
        public TInvoice CreateInvoice(List<TJobCostingItem> jcItems, eCreateInvoiceGrouping grouping, bool onlySelected, bool groupTravel)
        {
            // Without a company or an address no invoice is created, and callers receive null.
            if (this.CompanyID < 0 || this.Address == null)
            {
                // Can't create an invoice without the required company and address info
                return null;
            }

            TInvoice invoice = new TInvoice();
            // Add() runs before any fields are set, so the invoice exists as a new record before
            // the lines are attached.
            invoice.Add();
            invoice.SomethingChanged = true;

            invoice.CompanyID = this.CompanyID;

            // Copy the notes from the project to the invoice
            if (Settings.Invoices.Creation.CopyNotesFromProjects && !string.IsNullOrEmpty(this.Notes))
            {
                invoice.Notes = this.Notes;
            }

            // Grab the grouping too - 1.4.883.0 - We only want to grab material items, because stock is exclusively for them, presumably
            if (Settings.Grouping.RetainGrouping_JC_INV)
            {
                // The grouped view is copied only for materialsOnly and separately, because only
                // those paths add individual lines that can keep their groups. Single-item and
                // summary invoices do not get it.
                if (grouping == eCreateInvoiceGrouping.materialsOnly || grouping == eCreateInvoiceGrouping.seperately)
                {
                    invoice.GroupedView = this.GroupedView;
                }
            }

            // Invoice address, commission, nett monthly and terms come from the company only when
            // it resolves. Otherwise the invoice keeps its own defaults.
            if (invoice.Company != null)
            {
                if (invoice.Company.InvoiceAddress != null)
                {
                    invoice.InvoiceAddressID = invoice.Company.InvoiceAddress.ID;
                }

                // Copy across the default settings

                invoice.Commissioned = invoice.Company.Commissioned;
                invoice.NettMonthly = invoice.Company.NettMonthly;
                invoice.Terms = invoice.Company.Terms;
            }

            // The company's carriage VAT code overrides the global setting. It is matched against
            // the tax code's Code, not its ID, and if nothing matches, CarriageTaxCodeID is left
            // unset.
            int taxCodeToUse = Settings.Tax.CarriageTaxCode;
            if (invoice.Company != null)
            {
                taxCodeToUse = invoice.Company.CarriageVATCode;
            }
            TTaxCode codeToUse = TTaxCode.GetList().Find(o => o.Code == taxCodeToUse);
            if (codeToUse != null)
            {
                invoice.CarriageTaxCodeID = codeToUse.ID;
            }

            if (this.LocationAddress != null)
            {
                // With UseUserDeliveryAddress, the project's location address fields are copied
                // into a separate address record. Otherwise the invoice points directly at the
                // project's location address.
                if (invoice.UseUserDeliveryAddress)
                {
                    // Copy the address and link to a separate record.
                    TAddress delAddress = new TAddress();
                    delAddress.Add_WithoutSiteRef(true);
                    delAddress.Description = this.LocationAddress.Description;
                    delAddress.Line1 = this.LocationAddress.Line1;
                    delAddress.Line2 = this.LocationAddress.Line2;
                    delAddress.Line3 = this.LocationAddress.Line3;
                    delAddress.Town = this.LocationAddress.Town;
                    delAddress.Postcode = this.LocationAddress.Postcode;
                    delAddress.County = this.LocationAddress.County;
                    delAddress.CountryCode = this.LocationAddress.CountryCode;
                    delAddress.Notes = this.LocationAddress.Notes;
                    delAddress.Update();

                    invoice.DeliveryAddressID = delAddress.ID;
                }
                else
                {
                    invoice.DeliveryAddressID = this.LocationAddressID;
                }
            }


            // Currency and exchange rate are taken from the project, so the invoice lines are
            // priced in the project's currency.
            invoice.Currency = this.Currency;
            invoice.ExchangeRate = this.ExchangeRate;
            invoice.ExchangeRateDate = this.ExchangeRateDate;

            //Are we adding as a single item?
            if (grouping == eCreateInvoiceGrouping.singleItem)
            {
                //Use the default invoice text
                AddItemsAsSingleItemToExistingInvoice(jcItems, invoice, Settings.Projects.InvoiceCreation.SingleItemText, true, null);
            }
            else if (grouping == eCreateInvoiceGrouping.TimeMaterialsMisc)
            {
                // Null tax codes leave each summary line on its default tax code.
                int? timeTaxCode = null;
                int? miscTaxCode = null;
                int? materialTaxCode = null;

                //Add the totals for each
                if (jcItems.FindAll(o => o.ItemType == eItemType.Time).Count > 0)
                {
                    // Only the last summary call passes true for the update flag, so the earlier
                    // ones do not save. A category with no items is skipped, so an invoice may
                    // have from zero to three summary lines.
                    AddItemsAsSingleItemToExistingInvoice(jcItems.FindAll(o => o.ItemType == eItemType.Time), invoice, "Total labour for estimate", false, timeTaxCode);
                }

                if (jcItems.FindAll(o => o.ItemType == eItemType.Material).Count > 0)
                {
                    AddItemsAsSingleItemToExistingInvoice(jcItems.FindAll(o => o.ItemType == eItemType.Material), invoice, "Total materials for estimate", false, materialTaxCode);
                }

                if (jcItems.FindAll(o => o.ItemType == eItemType.Misc).Count > 0)
                {
                    AddItemsAsSingleItemToExistingInvoice(jcItems.FindAll(o => o.ItemType == eItemType.Misc), invoice, "Total misc for estimate", true, miscTaxCode);
                }
            }
            else if (grouping == eCreateInvoiceGrouping.seperately || grouping == eCreateInvoiceGrouping.materialsOnly)
            {
                //Are we only adding materials?
                if (grouping == eCreateInvoiceGrouping.materialsOnly)
                {
                    // The list is copied before sorting, so the caller's list keeps its order.
                    // GroupAndItemOrder keeps items in group order, then item order.
                    List<TJobCostingItem> materials = new List<TJobCostingItem>(jcItems.FindAll(o => o.ItemType == eItemType.Material));
                    materials.Sort((a, b) => a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder));
                    //add each item into the new one
                    foreach (TJobCostingItem jcItem in materials)
                    {
                        AddJCItemToInvoice(jcItem, invoice, groupTravel);
                    }
                }
                else
                {
                    //add each item into the new one
                    List<TJobCostingItem> allItems = new List<TJobCostingItem>(jcItems);
                    // All item types are added one by one, in group and item order.
                    allItems.Sort((a, b) => a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder));
                    foreach (TJobCostingItem jcItem in allItems)
                    {
                        AddJCItemToInvoice(jcItem, invoice, groupTravel);
                    }
                }
            }

            // The invoice is saved before the project link is made, so the link refers to a saved
            // record.
            invoice.Update();

            //link - create the link between the order and this job costing
            //this will use the update location on the JCs to link to the correct JC item (if updating was used)
            new TLinker(this, invoice, TLinker.eLinkReason.ProjectINV);

            //and add
            return invoice;
        }
    }
}
