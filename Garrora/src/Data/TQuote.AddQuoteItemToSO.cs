/*
 * Turns one quote line into sales order lines on the given sales order, branching on the quote
 * line's item type. A material or misc line becomes one sales order line. A time line becomes a
 * labour line, plus a travel line and a mileage line when their totals are positive. Each new line
 * is added to the sales order, filled in, given nominal codes for the configured accounts
 * provider, and either joined to an item group matched by description or has its quantity
 * multiplied by the group quantity. It is then linked back to the quote line with a TLinker. Item
 * types other than Material, Time and Misc add nothing.
 */
using System.Windows.Forms;
using Garrora.Accounting;
using Garrora.Email;
using Garrora.Interfaces;
using Core.Exceptions;

namespace Garrora.Data
{
#pragma warning disable 1591

    public partial class TQuote : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasActionLists, Interfaces.IBase, IHasSalesProcess, IHasRates, IHasCostRates, IHasItems, IHasMaterialItems, IHasTimeItems, IHasMiscItems, IHasCurrency, IHasCompany, IHasUserLocationAddress, IHasSalesOrders, IHasJobSheets, IHasInvoices, IObjectLinkDescription, IHasProjects, IHasCalloutCharge, IHasDefaultDate, IHasPurchaseOrders, IHasGroupedItems, IIsGenericSearchable, IPrintable, IHasSalesEnquiries, IHasCalls, IRemoteCustomerIsolation, IRemoteSiteIsolation, IHasItemNumber, IHasEquipmentLinks, IHasEquipment, IHasHistory, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields, IHasTemplates


    {
        /// <summary>
        /// Reads from quoteItem and writes only to new lines and groups on so. For each line it
        /// creates, the order of work is: add the line, copy values, pick nominal codes, handle
        /// grouping, then link it to the quote line.
        /// </summary>
        void AddQuoteItemToSO(TQuoteItem quoteItem, TSalesOrder so)
        {
            // The material line keeps the quote's part reference, commission rate, cost and
            // markup, so one quote line maps to exactly one sales order line.
            if (quoteItem.ItemType == eItemType.Material)
            {
                TSalesOrderItem oItem = new TSalesOrderItem();

                // The line is attached to the sales order before any of its fields are set; every
                // branch below follows the same order.
                so.AddItem(oItem);

                oItem.TaxCodeID = quoteItem.TaxCodeID;

                oItem.Description = quoteItem.Description;
                oItem.Description_Formatted = quoteItem.Description_Formatted;
                oItem.PartRef = quoteItem.PartRef;
                oItem.CommissionRate = quoteItem.CommissionRate;

                // Sage 200 values are chosen only when accounts integration is enabled. Xero is
                // chosen by provider alone. Any other case uses the SageL50 materials nominal.
                // Only the Sage 200 path sets cost centre and department.
                if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
                {
                    oItem.SageNominalCode = Settings.Accounts.Sage200.MaterialsSalesNominal;
                    oItem.Sage200CostCentre = Settings.Accounts.Sage200.MaterialsSalesNominalCC;
                    oItem.Sage200Dept = Settings.Accounts.Sage200.MaterialsSalesNominalDept;
                }
                else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                {
                    oItem.SageNominalCode = Settings.Accounts.Xero.MaterialsSalesNominal;
                }
                else
                {
                    oItem.SageNominalCode = Settings.Accounts.SageL50.MaterialsSalesNominal;
                }

                oItem.CostEach = quoteItem.CostEach;
                oItem.Markup = quoteItem.Markup;
                oItem.UnitOfSale = quoteItem.UnitOfSale;
                oItem.ItemDate = quoteItem.ItemDate;
                
                // Without a product, the quote quantity goes straight onto the line. With a
                // product, the quantity is held on a stock-controlling product allocation instead,
                // and this branch does not set oItem.Quantity.
                if (quoteItem.Product == null)
                {
                    oItem.Quantity = quoteItem.Quantity;
                }
                else
                {
                    // The allocation is added, given its parent, product and quantity, and
                    // updated; only after Update is its ID copied onto the line.
                    // quoteItem.ProductID.Value requires ProductID to have a value whenever
                    // Product is non-null.
                    oItem.ProductAllocation = new TProductAllocation();
                    oItem.ProductAllocation.Add();
                    oItem.ProductAllocation.ParentObject = oItem;
                    oItem.ProductAllocation.ControlsStock = true;
                    oItem.ProductAllocation.ProductID = quoteItem.ProductID.Value;
                    oItem.ProductAllocation.Quantity = quoteItem.Quantity;
                    oItem.ProductAllocation.Update();
                    oItem.ProductAllocationID = oItem.ProductAllocation.ID;
                    // A product with a non-empty sales nominal code overrides the provider
                    // defaults set above, including cost centre and department, whatever the
                    // provider. This step must therefore stay after the provider block.
                    if (oItem.Product != null && oItem.Product.SalesNominalCode != null && oItem.Product.SalesNominalCode != "")
                    {
                        oItem.SageNominalCode = oItem.Product.SalesNominalCode;
                        oItem.Sage200CostCentre = oItem.Product.Sage200SalesCostCentre;
                        oItem.Sage200Dept = oItem.Product.Sage200SalesDept;
                    }

                    //get the product department
                    if (oItem.Product != null) oItem.AccountsDepartment = oItem.Product.AccountsDepartment;
                }

                //check if the quote item is attached to a group
                if (Settings.Grouping.RetainGrouping_Q_SO && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                {
                    // Grouping is retained only when the setting is on and the quote line belongs
                    // to a group with a non-null description. Otherwise, if
                    // IncorporateGroupQtyWhenDeletingGroups is set, the line quantity is
                    // multiplied by ItemGroupQty instead, which requires ItemGroupQty to have a
                    // value.
                    TItemGroup oItemGroup;

                    // Groups are matched by exact description, and sales order groups with a null
                    // description never match. When several quote lines share a group, the first
                    // call creates it and later calls reuse it, so all those lines end up in one
                    // sales order group.
                    oItemGroup = so.ItemGroups.Find(o =>
                    {
                        return ((o.Description != null) && (o.Description == quoteItem.ItemGroup.Description));
                    });

                    // A new group takes its description, quantity and order from the quote's
                    // group. A group found by description is reused without changing its quantity
                    // or order.
                    if (oItemGroup == null)
                    {
                        //group doesnt exist
                        oItemGroup = so.AddItemGroup();
                        oItemGroup.Description = quoteItem.ItemGroup.Description;
                        oItemGroup.Qty = quoteItem.ItemGroup.Qty;
                        oItemGroup.Order = quoteItem.ItemGroup.Order;
                    }

                    oItem.GroupID = oItemGroup.ID;
                }
                else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                {
                    //since we're not linking it into an item group, we need to sort the qty out here
                    oItem.Quantity = oItem.Quantity * quoteItem.ItemGroupQty.Value;
                }

                // Price is only ever copied here, never multiplied. For example, item quantity 2
                // with group quantity 3 under the incorporate setting gives quantity 6 at the
                // original unit price.
                oItem.Price = quoteItem.Price; //need to be below the group qty code saves it being affected by quantity

                //link the quote to the sales order
                TLinker linker = new TLinker(quoteItem, oItem, TLinker.eLinkReason.CreateSOFromQuote);
            }
            else if (quoteItem.ItemType == eItemType.Time)
            {
                // The time branch produces the labour line first. Travel and mileage lines follow
                // only when their totals are positive.
                TSalesOrderItem oItem = new TSalesOrderItem();

                so.AddItem(oItem);

                oItem.ItemDate = quoteItem.ItemDate;

                // For labour, the engineer's own sales nominal code is used only when the
                // provider's labour option is Engineer and the contact has a non-empty code.
                // Otherwise the provider's labour default applies. Sage 200 again requires
                // integration to be enabled.
                if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
                {
                    if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer)
                    {
                        oItem.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                        oItem.Sage200CostCentre = quoteItem.Contact.Sage200_CC;
                        oItem.Sage200Dept = quoteItem.Contact.Sage200_Dept;
                    }
                    else
                    {
                        oItem.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
                        oItem.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
                        oItem.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
                    }
                }
                else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                {
                    // This is the same engineer-or-default rule for Xero, with only the nominal
                    // code set.
                    if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer)
                    {
                        oItem.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                    }
                    else
                    {
                        oItem.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                    }
                }
                else
                {
                    // This is the fallback provider path, using the SageL50 labour option and
                    // default.
                    if ((quoteItem.Contact != null) && (quoteItem.Contact.SalesNominalCode != null) && (quoteItem.Contact.SalesNominalCode != "") && Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer)
                    {
                        oItem.SageNominalCode = quoteItem.Contact.SalesNominalCode;
                    }
                    else
                    {
                        oItem.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
                    }
                }

                // Both flags must be false for the hours-based layout to be used.
                bool first = quoteItem.ChargeOutRate_FirstX != 0;
                bool second = quoteItem.CostRate_FirstX != 0;

                // With the setting on and both FirstX values zero, the line shows hours times
                // rate, for example 2.5 hours at 40 gives quantity 2.5 and price 40. Otherwise the
                // line is one unit priced at the work totals, for example quantity 1 and price
                // 100.
                if (Settings.Quotes.SOCreation.SetSOItemQtytoHrs && !first && !second)
                {
                    oItem.Quantity = quoteItem.HoursDurationDecimal;
                    oItem.Price = quoteItem.ChargeOutRate_Rate;
                    oItem.CostEach = quoteItem.CostRate_Rate;
                }
                else
                {
                    oItem.Quantity = 1;
                    oItem.Price = quoteItem.WorkTotal;
                    oItem.CostEach = quoteItem.WorkCostTotal;
                }

                oItem.TaxCodeID = quoteItem.TaxCodeID;
                // Both description fields get the same CalcWorkText result, so the formatted and
                // plain descriptions match.
                oItem.Description = CalcWorkText(quoteItem);
                oItem.Description_Formatted = CalcWorkText(quoteItem);

                // This value is captured before any group multiplication below. The product
                // allocation therefore keeps the unmultiplied quantity: hours 2.5 with group
                // quantity 3 gives an allocation of 2.5, while the line quantity under the
                // incorporate setting becomes 7.5.
                decimal adjustedQty = oItem.Quantity;

                // set product if required
                string sPartRef = "TIME";
                // Without a positive default labour product, the line keeps the part reference
                // "TIME" and gets no product allocation.
                if (Settings.Quotes.SOCreation.DefaultLabourProduct > 0)
                {
                    // If the product constructor throws RecordNotFoundException, the exception is
                    // discarded before anything is assigned, so sPartRef stays "TIME" and no
                    // allocation is made.
                    try
                    {
                        // try to assign the product
                        TProduct oProduct = new TProduct(Settings.Quotes.SOCreation.DefaultLabourProduct);
                        sPartRef = oProduct.ProductCode;

                        // The allocation quantity comes from adjustedQty, so it matches the line
                        // quantity chosen above.
                        oItem.ProductAllocation = new TProductAllocation();
                        oItem.ProductAllocation.ParentObject = oItem;
                        oItem.ProductAllocation.Add();
                        oItem.ProductAllocation.ControlsStock = true;
                        oItem.ProductAllocation.ProductID = Settings.Quotes.SOCreation.DefaultLabourProduct;
                        oItem.ProductAllocation.Quantity = adjustedQty;

                        // The labour product's non-empty sales nominal code replaces the engineer
                        // or default labour codes chosen earlier.
                        if (oProduct.SalesNominalCode != null && oProduct.SalesNominalCode != "")
                        {
                            oItem.SageNominalCode = oProduct.SalesNominalCode;
                            oItem.Sage200CostCentre = oProduct.Sage200SalesCostCentre;
                            oItem.Sage200Dept = oProduct.Sage200SalesDept;
                        }
                    }
                    catch (RecordNotFoundException) { }
                }
                // PartRef is assigned after the try block so it holds either the product code or
                // "TIME".
                oItem.PartRef = sPartRef;

                //check if the quote item is attached to a group
                if (Settings.Grouping.RetainGrouping_Q_SO && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                {
                    // This is the same description-based grouping as the material branch.
                    TItemGroup oItemGroup;

                    // Because the match is by description, the labour, travel and mileage lines
                    // from one quote line all land in the same sales order group.
                    oItemGroup = so.ItemGroups.Find(o =>
                    {
                        return (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description);
                    });

                    if (oItemGroup == null)
                    {
                        //group doesnt exist
                        oItemGroup = so.AddItemGroup();
                        oItemGroup.Description = quoteItem.ItemGroup.Description;
                        oItemGroup.Qty = quoteItem.ItemGroup.Qty;
                        oItemGroup.Order = quoteItem.ItemGroup.Order;
                    }

                    // The group ID is read after a possible AddItemGroup, so a newly created group
                    // must already have its ID at this point.
                    oItem.GroupID = oItemGroup.ID;
                }
                else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                {
                    //since we're not linking it into an item group, we need to sort the qty out here
                    oItem.Quantity = oItem.Quantity * quoteItem.ItemGroupQty.Value; //quote item qty will have been set to 1 by time
                }

                //link the quote to the sales order
                TLinker linker = new TLinker(quoteItem, oItem, TLinker.eLinkReason.CreateSOFromQuote);

                // create sales order items for travel time and mileage
                if (quoteItem.TravelTotal > 0 || quoteItem.TravelCostTotal > 0)
                {
                    // A travel line is created when either the charge total or the cost total is
                    // positive. A travel cost with no charge still produces a line.
                    TSalesOrderItem oTravelItem = new TSalesOrderItem();

                    so.AddItem(oTravelItem);

                    // Travel lines always carry the fixed part reference "TRAVEL" and never get a
                    // product allocation.
                    oTravelItem.PartRef = "TRAVEL";

                    oTravelItem.ItemDate = quoteItem.ItemDate;

                    // Travel nominal codes come only from the provider settings; no engineer or
                    // product override applies.
                    if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
                    {
                        oTravelItem.SageNominalCode = Settings.Accounts.Sage200.TravelSalesNominal;
                        oTravelItem.Sage200CostCentre = Settings.Accounts.Sage200.TravelSalesNominalCC;
                        oTravelItem.Sage200Dept = Settings.Accounts.Sage200.TravelSalesNominalDept;
                    }
                    else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                    {
                        oTravelItem.SageNominalCode = Settings.Accounts.Xero.TravelSalesNominal;
                    }
                    else
                    {
                        oTravelItem.SageNominalCode = Settings.Accounts.SageL50.TravelSalesNominal;
                    }

                    // This applies the same hours-based test to the travel FirstX values. It
                    // reuses SetSOItemQtytoHrs, so travel quantity becomes TravelTimeDecimal at
                    // the travel rate, or 1 at the travel totals.
                    bool first2 = quoteItem.TravelChargeOutRate_FirstX != 0;
                    bool second2 = quoteItem.TravelCostRate_FirstX != 0;

                    if (Settings.Quotes.SOCreation.SetSOItemQtytoHrs && !first2 && !second2)
                    {
                        oTravelItem.Quantity = quoteItem.TravelTimeDecimal;
                        oTravelItem.Price = quoteItem.TravelChargeOutRate_Rate;
                        oTravelItem.CostEach = quoteItem.TravelCostRate_Rate;
                    }
                    else
                    {
                        oTravelItem.Quantity = 1;
                        oTravelItem.Price = quoteItem.TravelTotal;
                        oTravelItem.CostEach = quoteItem.TravelCostTotal;
                    }

                    // Travel uses the same tax code as the quote line.
                    oTravelItem.TaxCodeID = quoteItem.TaxCodeID;

                    // CalcTravelText is called once for each description field.
                    oTravelItem.Description = CalcTravelText(quoteItem);
                    oTravelItem.Description_Formatted = CalcTravelText(quoteItem);

                    //check if the quote item is attached to a group
                    if (Settings.Grouping.RetainGrouping_Q_SO && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                    {
                        // Travel joins, or creates, the same group as the labour line from this
                        // quote line.
                        TItemGroup oItemGroup;

                        oItemGroup = so.ItemGroups.Find(o =>
                        {
                            return (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description);
                        });

                        if (oItemGroup == null)
                        {
                            //group doesnt exist
                            oItemGroup = so.AddItemGroup();
                            oItemGroup.Description = quoteItem.ItemGroup.Description;
                            oItemGroup.Qty = quoteItem.ItemGroup.Qty;
                            oItemGroup.Order = quoteItem.ItemGroup.Order;
                        }

                        // The travel line's group ID is set here; the quote link is made
                        // afterwards.
                        oTravelItem.GroupID = oItemGroup.ID;
                    }
                    else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                    {
                        //since we're not linking it into an item group, we need to sort the qty out here
                        oTravelItem.Quantity = oTravelItem.Quantity * quoteItem.ItemGroupQty.Value;
                    }

                    //link the quote to the sales order
                    TLinker travelLinker = new TLinker(quoteItem, oTravelItem, TLinker.eLinkReason.CreateSOFromQuote);
                }

                // Mileage follows the same pattern as travel: it is created when either the charge
                // or cost total is positive.
                if (quoteItem.MileageTotal > 0 || quoteItem.MileageCostTotal > 0)
                {
                    TSalesOrderItem oMileageItem = new TSalesOrderItem();

                    so.AddItem(oMileageItem);

                    // Mileage lines carry the fixed part reference "MILEAGE".
                    oMileageItem.PartRef = "MILEAGE";

                    oMileageItem.ItemDate = quoteItem.ItemDate;

                    // Mileage nominal codes come only from the provider settings.
                    if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
                    {
                        oMileageItem.SageNominalCode = Settings.Accounts.Sage200.MileageSalesNominal;
                        oMileageItem.Sage200CostCentre = Settings.Accounts.Sage200.MileageSalesNominalCC;
                        oMileageItem.Sage200Dept = Settings.Accounts.Sage200.MileageSalesNominalDept;
                    }
                    else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                    {
                        oMileageItem.SageNominalCode = Settings.Accounts.Xero.MileageSalesNominal;
                    }
                    else
                    {
                        oMileageItem.SageNominalCode = Settings.Accounts.SageL50.MileageSalesNominal;
                    }

                    // These are the mileage FirstX flags for the same test as labour and travel.
                    bool first3 = quoteItem.MileageChargeOutRate_FirstX != 0;
                    bool second3 = quoteItem.MileageCostRate_FirstX != 0;

                    // The hours setting also governs mileage, where the quantity is the distance
                    // in Mileage rather than hours. For example, 30 at a rate of 0.45 gives
                    // quantity 30 and price 0.45.
                    if (Settings.Quotes.SOCreation.SetSOItemQtytoHrs && !first3 && !second3)
                    {
                        oMileageItem.Quantity = quoteItem.Mileage;
                        oMileageItem.Price = quoteItem.MileageChargeOutRate_Rate;
                        oMileageItem.CostEach = quoteItem.MileageCostRate_Rate;
                    }
                    else
                    {
                        oMileageItem.Quantity = 1;
                        oMileageItem.Price = quoteItem.MileageTotal;
                        oMileageItem.CostEach = quoteItem.MileageCostTotal;
                    }

                    // Mileage uses the quote line's tax code.
                    oMileageItem.TaxCodeID = quoteItem.TaxCodeID;

                    // CalcMileageText supplies both description fields.
                    oMileageItem.Description = CalcMileageText(quoteItem);
                    oMileageItem.Description_Formatted = CalcMileageText(quoteItem);

                    //check if the quote item is attached to a group
                    if (Settings.Grouping.RetainGrouping_Q_SO && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                    {
                        // Mileage also shares the group matched by the quote line's group
                        // description.
                        TItemGroup oItemGroup;

                        oItemGroup = so.ItemGroups.Find(o =>
                        {
                            return (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description);
                        });

                        if (oItemGroup == null)
                        {
                            //group doesnt exist
                            oItemGroup = so.AddItemGroup();
                            oItemGroup.Description = quoteItem.ItemGroup.Description;
                            oItemGroup.Qty = quoteItem.ItemGroup.Qty;
                            oItemGroup.Order = quoteItem.ItemGroup.Order;
                        }

                        // The mileage line's group ID is set before the mileage link is made.
                        oMileageItem.GroupID = oItemGroup.ID;
                    }
                    else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                    {
                        //since we're not linking it into an item group, we need to sort the qty out here
                        oMileageItem.Quantity = oMileageItem.Quantity * quoteItem.ItemGroupQty.Value;
                    }

                    //link the quote to the sales order
                    TLinker mileageLinker = new TLinker(quoteItem, oMileageItem, TLinker.eLinkReason.CreateSOFromQuote);
                }
            }
            else if (quoteItem.ItemType == eItemType.Misc)
            {
                // A misc line copies description, quantity, price and cost directly. It gets no
                // part reference, no product allocation and no product-based nominal override.
                TSalesOrderItem oItem = new TSalesOrderItem();

                so.AddItem(oItem);

                oItem.TaxCodeID = quoteItem.TaxCodeID;

                // Misc nominal codes follow the same provider selection as materials, using the
                // misc settings.
                if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
                {
                    oItem.SageNominalCode = Settings.Accounts.Sage200.MiscSalesNominal;
                    oItem.Sage200CostCentre = Settings.Accounts.Sage200.MiscSalesNominalCC;
                    oItem.Sage200Dept = Settings.Accounts.Sage200.MiscSalesNominalDept;
                }
                else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                {
                    oItem.SageNominalCode = Settings.Accounts.Xero.MiscSalesNominal;
                }
                else
                {
                    oItem.SageNominalCode = Settings.Accounts.SageL50.MiscSalesNominal;
                }

                oItem.Description = quoteItem.Description;
                oItem.Description_Formatted = quoteItem.Description_Formatted;
                // Under the incorporate setting this quantity is later multiplied by the group
                // quantity, while Price copied below stays per unit.
                oItem.Quantity = quoteItem.Quantity;
                oItem.ItemDate = quoteItem.ItemDate;
                oItem.Price = quoteItem.Price;
                oItem.CostEach = quoteItem.CostEach;

                //check if the quote item is attached to a group
                if (Settings.Grouping.RetainGrouping_Q_SO && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                {
                    // This is the same description-based group lookup and creation as the other
                    // branches.
                    TItemGroup oItemGroup;

                    oItemGroup = so.ItemGroups.Find(o =>
                    {
                        return (o.Description != null) && (o.Description == quoteItem.ItemGroup.Description);
                    });

                    if (oItemGroup == null)
                    {
                        //group doesnt exist
                        oItemGroup = so.AddItemGroup();
                        oItemGroup.Description = quoteItem.ItemGroup.Description;
                        oItemGroup.Qty = quoteItem.ItemGroup.Qty;
                        oItemGroup.Order = quoteItem.ItemGroup.Order;
                    }
                    
                    // Grouping and quantity multiplication are mutually exclusive, so a grouped
                    // misc line keeps its quote quantity.
                    oItem.GroupID = oItemGroup.ID;
                }
                else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && (quoteItem.ItemGroup != null) && (quoteItem.ItemGroup.Description != null))
                {
                    //since we're not linking it into an item group, we need to sort the qty out here
                    oItem.Quantity = oItem.Quantity * quoteItem.ItemGroupQty.Value;
                }

                //link the quote to the sales order
                TLinker linker = new TLinker(quoteItem, oItem, TLinker.eLinkReason.CreateSOFromQuote);
            }
        }
    }

#pragma warning restore 1591
}
