/*
 * Builds invoice lines from job items and provides the entry points that copy a job, turn it into
 * a template, or create a job or an invoice from it. AddJobItemToInvoice maps one job item onto
 * the given invoice according to its item type. Each new line is attached to the invoice first. It
 * is then filled with description, quantity, price, cost and nominal codes taken from the global
 * account settings, optionally placed in an invoice group, and finally linked back to its job
 * item. The two CreateInvoice overloads only narrow the job item list and forward to a longer
 * overload with a merge flag of false. CreateCopy and CreateTemplateFromJob share one path of Add
 * or AddAsTemplate, then CopyJobData, then Update; CreateJobFromTemplate cancels a job left in
 * Edit state, and StripFormattedCommands drops command blocks from parsed formatted text.
 */
#region Using


using System;
using System.Linq;
using System.Collections.Generic;

using Garrora.Utilities;

using Core.Exceptions;

using Garrora.Interfaces;
using Garrora.SLA;
using Garrora.MSGraph;
using Garrora.Printing.Parse;


#endregion
namespace Garrora.Data
{
    #region Classes

    public partial class TJob : TBase,
                        IHasNotes,
                        IHasDocuments,
                        IHasClassifications,
                        IIsLinkable,
                        IHasCompulsoryActionLists,
                        IHasBackgroundImage,
                        Interfaces.IHasItemsWithStockAllocation,
                        Interfaces.IHasRates,
                        Interfaces.IHasCostRates,
                        IHasItems,
                        IHasMaterialItems,
                        IHasTimeItems,
                        IHasMiscItems,
                        IHasCurrency,
                        IHasEngineerPlanning,
                        IHasSignatures,
                        IHasProjects,
                        IHasCompany,
                        IHasInvoices,
                        IPrintable,
                        IHasEquipmentLinks,
                        IHasEquipment, IHasSLA,
                        IHasLocationAddress,
                        IHasUserLocationAddress,
                        IObjectLinkDescription,
                        IHasHistory,
                        IHasSalesOrders,
                        IHasPurchaseOrders,
                        IHasQuotes,
                        INetworkNotifyOnChange,
                        INetworkNotifyOnCreate,
                        INetworkNotifyOnDelete,
                        Interfaces.IHasCalloutCharge,
                        IIsGenericSearchable,
                        IHasOutlookEntries,
                        IHasDefaultDate,
                        IHasServiceIncidents,
                        IHasJobSheets,
                        IHasGroupedItems,
                        ISiteHistoryItem,
                        ISignatureUseItem,
                        IHasPurchaseInvoices,
                        IHasCalls,
                        IGenericReferenceNumber,
                        ILinkedContractVisit,
                        IHasRefrigerantSystems,
                        IRemoteCustomerIsolation,
                        IObjectWithSLA,
                        IObjectWithSLAInstance, 
		                IQueuedJobList,
                        IChksum,
                        IHasItemNumber,
                        IIsSyncable,
                        IHasEquipmentActionLists,
                        IHasEquipmentActionListTemplateLinks,
                        IMSGraphExportable,
                        ISupportsPropertyChangeNotificationsV2,
                        IHasPCNCalculatedFields,
                        IAudit, 
                        IHasTemplates,
                        IHasCertificates,
                        IHasPrintTemplateFromTemplate,
                        ISupportsOldPCN, 
                        IMergeableParentObject
    {
        #region Methods

        // Adds the invoice lines for one job item to inv, choosing their shape by ItemType. A
        // material or misc item gives one line. A time item gives one combined line when
        // groupTravel is true; otherwise it gives a labour line, plus a travel line and a mileage
        // line when those have positive totals. Item types other than Material, Time and Misc add
        // nothing. prefixWithJobNo puts "JOB", the full job number and a space before each
        // description. inv must already accept new items, since every line is passed to
        // inv.AddItem before its fields are set.
        public void AddJobItemToInvoice(
            bool prefixWithJobNo,
            TJobItem jobItem,
            TInvoice inv,
            bool groupTravel)
        {
            if (jobItem.ItemType == eItemType.Material)
            {
                TInvoiceItem invItem = new TInvoiceItem();
                // The line joins the invoice before any field is filled in. Every branch below
                // keeps this order: AddItem first, then the field assignments, then the TLinker.
                inv.AddItem(invItem, null, null, false);
                
                // The tax code is copied unchanged from the job item, and every other branch in
                // this method does the same.
                invItem.TaxCodeID = jobItem.TaxCodeID;

                #region NominalCode
                // Sage200 is used only when accounts integration is enabled, while the Xero test
                // does not look at that flag. Any other case, including Sage200 with integration
                // off, falls through to the SageL50 setting. Only the Sage200 route fills the cost
                // centre and department as well as the nominal code.
                if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
                {
                    invItem.SageNominalCode = Settings.Accounts.Sage200.MaterialsSalesNominal;
                    invItem.Sage200CostCentre = Settings.Accounts.Sage200.MaterialsSalesNominalCC;
                    invItem.Sage200Dept = Settings.Accounts.Sage200.MaterialsSalesNominalDept;
                }
                else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                {
                    invItem.SageNominalCode = Settings.Accounts.Xero.MaterialsSalesNominal;
                }
                else
                {
                    invItem.SageNominalCode = Settings.Accounts.SageL50.MaterialsSalesNominal;
                }
				#endregion



				// Example: with FullJobNumber "J100" and description "Filter" the line reads "JOB
				// J100 Filter". The formatted description gets the same prefix in front of the job
				// item's formatted text.
				if (prefixWithJobNo)
                {
                    invItem.Description = "JOB " + jobItem.FullJobNumber + " " + jobItem.Description;
                    invItem.Description_Formatted = "JOB " + jobItem.FullJobNumber + " " + jobItem.Description_Formatted;
                }
                else
                {
                    invItem.Description = jobItem.Description;
                    invItem.Description_Formatted = jobItem.Description_Formatted;
                }

                invItem.PartRef = jobItem.PartRef;
                // The commission rate comes from the job item's product only when one is linked;
                // otherwise the line keeps the value it was created with.
                if (jobItem.Product != null)
                {
                    invItem.CommissionRate = jobItem.Product.CommissionRate;
                }

                // Material lines keep the job item's cost and markup. Time, travel, mileage and
                // misc lines instead set Markup to 0.
                invItem.CostEach = jobItem.CostEach;

                invItem.Markup = jobItem.Markup;
                invItem.UnitOfSale = jobItem.UnitOfSale;
                invItem.ItemDate = jobItem.ItemDate;
                

                

                // Without an allocation the quantity is copied straight across. With one, the
                // line's Quantity is not assigned in this method, and the count is carried on the
                // new allocation's Quantity instead.
                if (jobItem.ProductAllocation == null)
                {
                    invItem.Quantity = jobItem.Quantity;
                }
                else
                {
                        // The invoice line gets its own allocation record, tied to the line
                        // through ParentObject, rather than reusing the job item's allocation.
                        invItem.ProductAllocation = new TProductAllocation();
                        invItem.ProductAllocation.Add();

                        invItem.ProductAllocation.ParentObject = invItem;
                        

                        // The invoice's allocation does not control stock itself. If the job
                        // item's allocation controlled stock, the controller becomes this job (its
                        // ID and DatabaseTableName) together with the job item's ID. Otherwise the
                        // controller fields are passed on unchanged from the job item's
                        // allocation, so stock stays tied to whichever record held it before.
                        invItem.ProductAllocation.ControlsStock = false;
                        if ( jobItem.ProductAllocation.ControlsStock )
                        {
                            invItem.ProductAllocation.StockControllerID             = this.ID;
                            invItem.ProductAllocation.StockControllerTable          = DatabaseTableName;
                            invItem.ProductAllocation.StockControllerItemID         = jobItem.ID;   
                        }
                        else
	                    {
                            invItem.ProductAllocation.StockControllerID             = jobItem.ProductAllocation.StockControllerID;
                            invItem.ProductAllocation.StockControllerTable          = jobItem.ProductAllocation.StockControllerTable;
                            invItem.ProductAllocation.StockControllerItemID         = jobItem.ProductAllocation.StockControllerItemID;   
	                    }


                        invItem.ProductAllocation.ProductID                         = jobItem.ProductAllocation.ProductID;
                        invItem.ProductAllocation.Quantity                          = jobItem.ProductAllocation.Quantity;

                        // ProductAllocationID is read from the allocation only after Update has
                        // run on it.
                        invItem.ProductAllocation.Update();
                        invItem.ProductAllocationID = invItem.ProductAllocation.ID;



                        // If there is a product link for that item then the sales nom from the product
                        // will be used instead of the default set in the account settings
                        if (invItem.Product != null)
                        {
                            // A product sales nominal code replaces the settings-based one only
                            // when it is neither null nor empty. In that case the product's
                            // Sage200 cost centre and department replace the earlier values too.
                            // This override, like the AccountsDepartment copy below, happens only
                            // on the allocation path.
                            if (
                                (invItem.Product.SalesNominalCode != null)
                                && (invItem.Product.SalesNominalCode != ""))
                            {
                                invItem.SageNominalCode = invItem.Product.SalesNominalCode;
                                invItem.Sage200CostCentre = invItem.Product.Sage200SalesCostCentre;
                                invItem.Sage200Dept = invItem.Product.Sage200SalesDept;
                            }
                        }

                        if (invItem.Product != null)
                        {
                            // The accounts department is copied whenever a product is present,
                            // even when the product's sales nominal code is empty.
                            invItem.AccountsDepartment = invItem.Product.AccountsDepartment;
                        }
                }


                // Price is copied after any product-based nominal override. The group step below
                // does not change it.
                invItem.Price = jobItem.Price;

                // Groups for Invoice.
                if (((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null)) && Settings.Grouping.RetainGrouping_JOB_INV)
                {
                    // Groups are matched on an exact, case-sensitive description, and the first
                    // match is used. So every job item whose group has the same description lands
                    // in one invoice group. A new group takes Qty and Order from the first job
                    // item whose group description is seen; later items do not change them.
                    TItemGroup invGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jobItem.ItemGroup.Description);
                    if (invGroup == null)
                    {
                        invGroup = inv.AddItemGroup(false);
                        invGroup.Description = jobItem.ItemGroup.Description;
                        invGroup.Qty = jobItem.ItemGroup.Qty;
                        invGroup.Order = jobItem.ItemGroup.Order;
                    }

                    // Grouping is skipped when the job item has no group or its group has no
                    // description. When retention is off but IncorporateGroupQtyWhenDeletingGroups
                    // is on, the quantity is multiplied by ItemGroupQty instead, e.g. 3 × 2 = 6.
                    // ItemGroupQty must then hold a value, or .Value throws
                    // InvalidOperationException.
                    invItem.GroupID = invGroup.ID;
                }
                else if ((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null) && Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                {
                    // Groups when group items get removed and converted to standard job. Multiply item qty by group qty.
                    invItem.Quantity = invItem.Quantity * jobItem.ItemGroupQty.Value;
                }
                // The TLinker is constructed only for the link it records, with reason
                // CreateInvFromJob, between the job item and the new line; the instance itself is
                // not kept.
                new TLinker(jobItem, invItem, TLinker.eLinkReason.CreateInvFromJob);
            }
            else if (jobItem.ItemType == eItemType.Time)
            {
                // With groupTravel, work, travel and mileage are charged on one line priced at the
                // job item's whole Total. The travel and mileage wording is stacked into that
                // line's description.
                if (groupTravel)
                {
                    #region TIME

                    TInvoiceItem timeInvItem = new TInvoiceItem();
                    inv.AddItem(timeInvItem, null, null, false);

                    // Markup is 0 on labour lines; price and cost are taken from the job item's
                    // totals further down.
                    timeInvItem.Markup = 0;
                    

					#region TIME

					#region Get from Job Contact
					// The engineer's own sales nominal is used only when three things hold: the
					// job item has a contact, that contact's code is non-empty, and the provider's
					// LabourNominalOption is Engineer. Otherwise the provider's labour sales
					// nominal applies. Only Sage200 also takes a cost centre and department, from
					// the contact or from the settings to match.
					if (Settings.Accounts.EnableAccountsIntegration 
						&& Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
					{
						if (jobItem.Contact != null
							&& jobItem.Contact.SalesNominalCode != null
							&& jobItem.Contact.SalesNominalCode != "" 
							&& Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer)
						{
							timeInvItem.SageNominalCode = jobItem.Contact.SalesNominalCode;
							timeInvItem.Sage200CostCentre = jobItem.Contact.Sage200_CC;
							timeInvItem.Sage200Dept = jobItem.Contact.Sage200_Dept;
						}
						else
						{
							timeInvItem.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
							timeInvItem.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
							timeInvItem.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
						}
					}
                    else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                    {
                        if (jobItem.Contact != null
                                && jobItem.Contact.SalesNominalCode != null
                                && jobItem.Contact.SalesNominalCode != ""
                                && Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer)
                        {
                            timeInvItem.SageNominalCode = jobItem.Contact.SalesNominalCode;
                        }
                        else
                        {
                            timeInvItem.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                        }
                    }
                    else
					{
						if (jobItem.Contact != null
							&& jobItem.Contact.SalesNominalCode != null
							&& jobItem.Contact.SalesNominalCode != "" 
							&& Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer)
						{
							timeInvItem.SageNominalCode = jobItem.Contact.SalesNominalCode;
						}
						else
						{
							timeInvItem.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
						}
					}
					#endregion

					timeInvItem.TaxCodeID = jobItem.TaxCodeID;
                    
                    timeInvItem.ItemDate = jobItem.ItemDate;
                    string commaJoin_Company_Placement_Person;
                    commaJoin_Company_Placement_Person = "";
                    
                    // The work text always comes from CalcWorkText. The travel and mileage texts
                    // stay empty unless the job item has a positive charge or cost total for them.
                    commaJoin_Company_Placement_Person = CalcWorkText(jobItem);
                    string time_Travel_TimeText;
                    time_Travel_TimeText = "";

                    if (jobItem.TravelTotal > 0 || jobItem.TravelCostTotal > 0)
                            time_Travel_TimeText = CalcTravelText(jobItem);

                    string time_Mileage_TimeText;
                    time_Mileage_TimeText = "";

                    if (jobItem.MileageTotal > 0 || jobItem.MileageCostTotal > 0)
                        time_Mileage_TimeText = CalcMileageText(jobItem);

					// Here Description_Formatted receives the same plain text as Description, not
					// a formatted variant.
					if (prefixWithJobNo)
					{
						timeInvItem.Description = "JOB " + jobItem.FullJobNumber + " " + commaJoin_Company_Placement_Person; 
						timeInvItem.Description_Formatted = "JOB " + jobItem.FullJobNumber + " " + commaJoin_Company_Placement_Person; 
					}
					else
					{
						timeInvItem.Description = commaJoin_Company_Placement_Person;
						timeInvItem.Description_Formatted = commaJoin_Company_Placement_Person;
					}

                    // Travel and mileage texts go in front of what is already there, joined by
                    // "<BR>" in Description and by Environment.NewLine in Description_Formatted.
                    // Mileage is handled after travel, so work "W", travel "T" and mileage "M" end
                    // as "M<BR>T<BR>W". A text stands alone only when nothing precedes it, which
                    // needs no job-number prefix and an empty work text.
                    if (time_Travel_TimeText != "")
                    {
                        if (timeInvItem.Description == "")
                        {
                            timeInvItem.Description = time_Travel_TimeText;
                            timeInvItem.Description_Formatted = time_Travel_TimeText;
                        }
                        else
                        {
                            timeInvItem.Description = time_Travel_TimeText + "<BR>" + timeInvItem.Description;
                            timeInvItem.Description_Formatted = time_Travel_TimeText + Environment.NewLine + timeInvItem.Description_Formatted;
                        }
                    }

                    // The mileage text follows the same rule as the travel text. Because it is
                    // applied second, it ends up first in both descriptions.
                    if (time_Mileage_TimeText != "")
                    {
                        if (timeInvItem.Description == "")
                        {
                            timeInvItem.Description = time_Mileage_TimeText;
                            timeInvItem.Description_Formatted = time_Mileage_TimeText;
                        }
                        else
                        {
                            timeInvItem.Description = time_Mileage_TimeText + "<BR>" + timeInvItem.Description;
                            timeInvItem.Description_Formatted = time_Mileage_TimeText + Environment.NewLine + timeInvItem.Description_Formatted;
                        }
                    }

                    // The line's quantity is set to 1 further down, so the labour allocation takes
                    // the job's hours directly.
                    decimal workHoursTotal = jobItem.HoursDurationDecimal;
                    // PartRef defaults to "TIME". When a default labour product ID above 0 is set,
                    // that product is read with eReadOptions.Archived and its code replaces
                    // "TIME". The line also gets a stock-controlling allocation for that product,
                    // with the job item's hours as its quantity.
                    string productcode = "TIME";
                    if (Settings.JobSheets.InvoiceCreation.DefaultLabourProduct > 0)
                    {
                        try
                        {
                            TProduct labour = new TProduct(Settings.JobSheets.InvoiceCreation.DefaultLabourProduct, eReadOptions.Archived);
                            productcode = labour.ProductCode;

                            timeInvItem.ProductAllocation                        = new TProductAllocation();
                            timeInvItem.ProductAllocation.ParentObject           = timeInvItem;
                            timeInvItem.ProductAllocation.Add();
                            timeInvItem.ProductAllocation.ControlsStock          = true;
                            timeInvItem.ProductAllocation.ProductID              = Settings.JobSheets.InvoiceCreation.DefaultLabourProduct;
                            timeInvItem.ProductAllocation.Quantity               = workHoursTotal;

                            // The labour product's nominal code, cost centre and department
                            // replace the labour nominal chosen above only when its code is
                            // non-empty. Its accounts department is copied regardless.
                            if (labour.SalesNominalCode != null && labour.SalesNominalCode != "")
                            {
                                timeInvItem.SageNominalCode = labour.SalesNominalCode;
                                timeInvItem.Sage200CostCentre = labour.Sage200SalesCostCentre;
                                timeInvItem.Sage200Dept = labour.Sage200SalesDept;
                            }
                            timeInvItem.AccountsDepartment = labour.AccountsDepartment;
                        }
                        catch (RecordNotFoundException)
                        {
                        }                        
                    }

                    // If reading the labour product raises RecordNotFoundException, the exception
                    // is swallowed. The line then keeps PartRef "TIME" and the nominal codes
                    // chosen from the contact or the settings.
                    timeInvItem.PartRef = productcode;
                    // Example: a job item with Total 150 and CostTotal 90 becomes one unit priced
                    // 150 costing 90, whatever its split between hours, travel and mileage.
                    timeInvItem.Quantity = 1;
                    
                    timeInvItem.Price = jobItem.Total;
                    timeInvItem.CostEach = jobItem.CostTotal;

                    // Groups for Invoice.
                    if (((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null)) && Settings.Grouping.RetainGrouping_JOB_INV)
                    {
                        // Same grouping rule as for materials. With
                        // IncorporateGroupQtyWhenDeletingGroups on, the quantity of 1 simply
                        // becomes the group quantity.
                        TItemGroup invGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jobItem.ItemGroup.Description);
                        if (invGroup == null)
                        {
                            invGroup = inv.AddItemGroup(false);
                            invGroup.Description = jobItem.ItemGroup.Description;
                            invGroup.Qty = jobItem.ItemGroup.Qty;
                            invGroup.Order = jobItem.ItemGroup.Order;
                        }

                        timeInvItem.GroupID = invGroup.ID;
                    }
                    else if ((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null) && Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                    {
                        // Groups when group items get removed and converted to standard job. Multiply item qty by group qty.
                        timeInvItem.Quantity = timeInvItem.Quantity * jobItem.ItemGroupQty.Value;
                    }
                    #endregion 

                    // The single combined line is the only one linked to this job item on this
                    // path.
                    new TLinker(jobItem, timeInvItem, TLinker.eLinkReason.CreateInvFromJob);
                    #endregion
                }
                else
                {
                    #region TIME
                    // Without groupTravel the work part always gets its own line. Travel and
                    // mileage follow as separate lines further down, each added only when it has a
                    // positive charge or cost total.
                    TInvoiceItem timeInvItem = new TInvoiceItem();
                    inv.AddItem(timeInvItem, null, null, false);
                    timeInvItem.ItemDate = jobItem.ItemDate;
                    timeInvItem.Markup = 0;

					#region Get from Job Contact
					// The labour nominal is chosen by the same contact-or-settings rules as on the
					// combined line.
					if (Settings.Accounts.EnableAccountsIntegration 
						&& Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
					{
                        if (jobItem.Contact != null
                            && jobItem.Contact.SalesNominalCode != null
                            && jobItem.Contact.SalesNominalCode != ""
                            && Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer)
						{
							timeInvItem.SageNominalCode = jobItem.Contact.SalesNominalCode;
							timeInvItem.Sage200CostCentre = jobItem.Contact.Sage200_CC;
							timeInvItem.Sage200Dept = jobItem.Contact.Sage200_Dept;
						}
						else
						{
							timeInvItem.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
							timeInvItem.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
							timeInvItem.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
						}
					}
                    else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                    {
                        if (jobItem.Contact != null
                                && jobItem.Contact.SalesNominalCode != null
                                && jobItem.Contact.SalesNominalCode != ""
                                && Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer)
                        {
                            timeInvItem.SageNominalCode = jobItem.Contact.SalesNominalCode;
                        }
                        else
                        {
                            timeInvItem.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                        }
                    }
					else
					{
                        if (jobItem.Contact != null
                            && jobItem.Contact.SalesNominalCode != null
                            && jobItem.Contact.SalesNominalCode != ""
                            && Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer)
						{
							timeInvItem.SageNominalCode = jobItem.Contact.SalesNominalCode;
						}
						else
						{
							timeInvItem.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
						}
					}
					#endregion

					// These flags are true when the FirstX value of the charge-out rate or of the
					// cost rate is nonzero.
					bool base2_ChargeOutRate = jobItem.ChargeOutRate_FirstX != 0;
                    bool base2_CostRate = jobItem.CostRate_FirstX != 0;
                

					// Hours mode applies only when SetInvoiceItemQtytoHrs is on and both flags are
					// false. The quantity is then the hours, with price and cost at the hourly
					// rates, so 2.5 hours at rate 40 gives 2.5 × 40. Otherwise the line is one
					// unit at WorkTotal with WorkCostTotal as cost, e.g. 1 × 100.
					if (Settings.JobSheets.InvoiceCreation.SetInvoiceItemQtytoHrs
						&& !base2_ChargeOutRate
						&& !base2_CostRate
						)
					{
						timeInvItem.Quantity = jobItem.HoursDurationDecimal;
                        
						timeInvItem.Price = jobItem.ChargeOutRate_Rate;
						timeInvItem.CostEach = jobItem.CostRate_Rate;
					}
					else
					{
						timeInvItem.Quantity = 1;
						
						timeInvItem.Price = jobItem.WorkTotal;
						timeInvItem.CostEach = jobItem.WorkCostTotal;
					}

					timeInvItem.TaxCodeID = jobItem.TaxCodeID;

					// CalcWorkText is called once for each description, and Description_Formatted
					// gets the same text as Description.
					if (prefixWithJobNo)
					{
						timeInvItem.Description = "JOB " + jobItem.FullJobNumber + " " + CalcWorkText(jobItem);
						timeInvItem.Description_Formatted = "JOB " + jobItem.FullJobNumber + " " + CalcWorkText(jobItem);
					}
					else
					{
						timeInvItem.Description = CalcWorkText(jobItem);
						timeInvItem.Description_Formatted = CalcWorkText(jobItem);
					}

                    // The allocation quantity follows the line quantity set above: the hours in
                    // hours mode, but 1 in total mode. It is read before any group multiplication
                    // below, so the allocation does not include the group quantity.
                    decimal workHoursTotal = timeInvItem.Quantity;
                    string productcode = "TIME";
                    if (Settings.JobSheets.InvoiceCreation.DefaultLabourProduct > 0)
                    {
                        try
                        {
                            // The labour product is handled as on the combined line, except that
                            // it is read with eReadOptions.AnyButDraft. A RecordNotFoundException
                            // is swallowed, and the line keeps "TIME" and the earlier nominal
                            // codes.
                            TProduct labour = new TProduct(Settings.JobSheets.InvoiceCreation.DefaultLabourProduct, eReadOptions.AnyButDraft);
                            productcode = labour.ProductCode;

                            timeInvItem.ProductAllocation = new TProductAllocation();
                            timeInvItem.ProductAllocation.ParentObject = timeInvItem;
                            timeInvItem.ProductAllocation.Add();
                            timeInvItem.ProductAllocation.ControlsStock = true;
                            timeInvItem.ProductAllocation.ProductID = Settings.JobSheets.InvoiceCreation.DefaultLabourProduct;
                            timeInvItem.ProductAllocation.Quantity = workHoursTotal;

                            if (labour.SalesNominalCode != null && labour.SalesNominalCode != "")
                            {
                                timeInvItem.SageNominalCode = labour.SalesNominalCode;
                                timeInvItem.Sage200CostCentre = labour.Sage200SalesCostCentre;
                                timeInvItem.Sage200Dept = labour.Sage200SalesDept;
                            }

                            timeInvItem.AccountsDepartment = labour.AccountsDepartment;
                        }catch(RecordNotFoundException) { }
                        
                    }
                    
                    // PartRef holds either the labour product's code or "TIME".
                    timeInvItem.PartRef = productcode;

                    // Groups for Invoice.
                    if (((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null)) && Settings.Grouping.RetainGrouping_JOB_INV)
                    {
                        // Every line made from one job item looks up the same group description,
                        // so they all join the same invoice group.
                        TItemGroup invGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jobItem.ItemGroup.Description);
                        if (invGroup == null)
                        {
                            invGroup = inv.AddItemGroup(false);
                            invGroup.Description = jobItem.ItemGroup.Description;
                            invGroup.Qty = jobItem.ItemGroup.Qty;
                            invGroup.Order = jobItem.ItemGroup.Order;
                        }

                        timeInvItem.GroupID = invGroup.ID;
                    }
                    else if ((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null) && Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                    {
                        // Groups when group items get removed and converted to standard job. Multiply item qty by group qty.
                        timeInvItem.Quantity = timeInvItem.Quantity * jobItem.ItemGroupQty.Value;
                    }
                    // The work line is linked before the travel and mileage lines exist, so each
                    // line gets its own link to the same job item.
                    new TLinker(jobItem, timeInvItem, TLinker.eLinkReason.CreateInvFromJob);
                    #endregion

                    #region TRAVEL

                    // A travel line is added only when TravelTotal or TravelCostTotal is positive.
                    // It is tagged "TRAVEL" and always uses the travel nominal from the settings,
                    // with no contact or product override.
                    if (jobItem.TravelTotal > 0 || jobItem.TravelCostTotal > 0)
                    {
                        TInvoiceItem travelInvItem = new TInvoiceItem();
                        inv.AddItem(travelInvItem, null, null, false);

                        travelInvItem.PartRef = "TRAVEL";
                        travelInvItem.ItemDate = jobItem.ItemDate;
                        travelInvItem.Markup = 0;

						if (Settings.Accounts.EnableAccountsIntegration 
							&& Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
						{
							travelInvItem.SageNominalCode = Settings.Accounts.Sage200.TravelSalesNominal;
							travelInvItem.Sage200CostCentre = Settings.Accounts.Sage200.TravelSalesNominalCC;
							travelInvItem.Sage200Dept = Settings.Accounts.Sage200.TravelSalesNominalDept;
						}
                        else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                        {
                            travelInvItem.SageNominalCode = Settings.Accounts.Xero.TravelSalesNominal;
                        }
						else
						{
							travelInvItem.SageNominalCode = Settings.Accounts.SageL50.TravelSalesNominal;
						}

                        // Nonzero travel FirstX values force the one-unit form, just as on the
                        // work line.
                        bool travel_ChargeOutRate = jobItem.TravelChargeOutRate_FirstX != 0;
                        bool travel_CostRate = jobItem.TravelCostRate_FirstX != 0;

						// In hours mode the quantity is TravelTimeDecimal at the travel rates,
						// e.g. 1.5 × 30. Otherwise the line is 1 × TravelTotal, with
						// TravelCostTotal as its cost.
						if (Settings.JobSheets.InvoiceCreation.SetInvoiceItemQtytoHrs 
							&& !travel_ChargeOutRate
							&& !travel_CostRate
							)
						{
							travelInvItem.Quantity = jobItem.TravelTimeDecimal;
							travelInvItem.Price = jobItem.TravelChargeOutRate_Rate;
							travelInvItem.CostEach = jobItem.TravelCostRate_Rate;
						}
						else
						{
							travelInvItem.Quantity = 1;
							travelInvItem.Price = jobItem.TravelTotal;
							travelInvItem.CostEach = jobItem.TravelCostTotal;
						}

						travelInvItem.TaxCodeID = jobItem.TaxCodeID;
					
						// The description comes from CalcTravelText, which is called once per
						// description field.
						if (prefixWithJobNo)
						{
							travelInvItem.Description = "JOB " + jobItem.FullJobNumber + " " + CalcTravelText(jobItem);
							travelInvItem.Description_Formatted = "JOB " + jobItem.FullJobNumber + " " + CalcTravelText(jobItem);
						}
						else
						{
							travelInvItem.Description = CalcTravelText(jobItem);
							travelInvItem.Description_Formatted = CalcTravelText(jobItem);
						}

                        // Groups for Invoice.
                        if (((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null)) && Settings.Grouping.RetainGrouping_JOB_INV)
                        {
                            // Travel joins the same invoice group as the work line, or has its
                            // quantity multiplied by the group quantity.
                            TItemGroup invGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jobItem.ItemGroup.Description);
                            if (invGroup == null)
                            {
                                invGroup = inv.AddItemGroup(false);
                                invGroup.Description = jobItem.ItemGroup.Description;
                                invGroup.Qty = jobItem.ItemGroup.Qty;
                                invGroup.Order = jobItem.ItemGroup.Order;
                            }

                            travelInvItem.GroupID = invGroup.ID;
                        }
                        else if ((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null) && Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                        {
                            // Groups when group items get removed and converted to standard job. Multiply item qty by group qty.
                            travelInvItem.Quantity = travelInvItem.Quantity * jobItem.ItemGroupQty.Value;
                        }

                        new TLinker(jobItem, travelInvItem, TLinker.eLinkReason.CreateInvFromJob);
                    }
                    #endregion

                    #region MILEAGE
                                                                                                                                        
                    // A mileage line is added only when MileageTotal or MileageCostTotal is
                    // positive. It is tagged "MILEAGE" and coded from the mileage nominal settings
                    // only.
                    if (jobItem.MileageTotal > 0 || jobItem.MileageCostTotal > 0)
                    {
                        TInvoiceItem milageInvItem = new TInvoiceItem();
                        inv.AddItem(milageInvItem, null, null, false);

                        milageInvItem.PartRef = "MILEAGE";
                        milageInvItem.ItemDate = jobItem.ItemDate;

                        milageInvItem.Markup = 0;

						if (Settings.Accounts.EnableAccountsIntegration 
							&& Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
						{
							milageInvItem.SageNominalCode = Settings.Accounts.Sage200.MileageSalesNominal;
							milageInvItem.Sage200CostCentre = Settings.Accounts.Sage200.MileageSalesNominalCC;
							milageInvItem.Sage200Dept = Settings.Accounts.Sage200.MileageSalesNominalDept;
						}
                        else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                        {
                            milageInvItem.SageNominalCode = Settings.Accounts.Xero.MileageSalesNominal;
                        }
						else
						{
							milageInvItem.SageNominalCode = Settings.Accounts.SageL50.MileageSalesNominal;
						}

                        bool mileage_ChargeOutRate = jobItem.MileageChargeOutRate_FirstX != 0;
                        bool mileage_CostRate = jobItem.MileageCostRate_FirstX != 0;

						// In per-unit mode the quantity is the Mileage figure, priced at the
						// mileage rates, e.g. 40 × 0.45. Nonzero mileage FirstX values, or the
						// setting being off, give 1 × MileageTotal instead.
						if (Settings.JobSheets.InvoiceCreation.SetInvoiceItemQtytoHrs 
							&& !mileage_ChargeOutRate
							&& !mileage_CostRate
							)
						{
							milageInvItem.Quantity = jobItem.Mileage;
							milageInvItem.Price = jobItem.MileageChargeOutRate_Rate;
							milageInvItem.CostEach = jobItem.MileageCostRate_Rate;
						}
						else
						{
							milageInvItem.Quantity = 1;
							milageInvItem.Price = jobItem.MileageTotal;
							milageInvItem.CostEach = jobItem.MileageCostTotal;
						}
					
						milageInvItem.TaxCodeID = jobItem.TaxCodeID;

						if (prefixWithJobNo)
						{
							milageInvItem.Description = "JOB " + jobItem.FullJobNumber + " " + CalcMileageText(jobItem);
							milageInvItem.Description_Formatted = "JOB " + jobItem.FullJobNumber + " " + CalcMileageText(jobItem);
						}
						else
						{
							milageInvItem.Description = CalcMileageText(jobItem);
							milageInvItem.Description_Formatted = CalcMileageText(jobItem);
						}

                        // Groups for Invoice.
                        if (((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null)) && Settings.Grouping.RetainGrouping_JOB_INV)
                        {
                            TItemGroup invGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jobItem.ItemGroup.Description);
                            if (invGroup == null)
                            {
                                invGroup = inv.AddItemGroup(false);
                                invGroup.Description = jobItem.ItemGroup.Description;
                                invGroup.Qty = jobItem.ItemGroup.Qty;
                                invGroup.Order = jobItem.ItemGroup.Order;
                            }

                            milageInvItem.GroupID = invGroup.ID;
                        }
                        else if ((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null) && Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                        {
                            // Groups when group items get removed and converted to standard job. Multiply item qty by group qty.
                            milageInvItem.Quantity = milageInvItem.Quantity * jobItem.ItemGroupQty.Value;
                        }

                        // The mileage line is linked last, after the work and travel lines.
                        new TLinker(jobItem, milageInvItem, TLinker.eLinkReason.CreateInvFromJob);
                    }

                    #endregion 
                }
            }
            else if (jobItem.ItemType == eItemType.Misc)
            {
                // A misc item gives one line copying description, quantity, price and cost. It has
                // markup 0 and misc nominal codes, but no PartRef and no allocation.
                TInvoiceItem invItem = new TInvoiceItem();
                inv.AddItem(invItem, null, null, false);

                invItem.Markup = 0;
                invItem.TaxCodeID = jobItem.TaxCodeID;
                
				if (Settings.Accounts.EnableAccountsIntegration 
					&& Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
				{
					invItem.SageNominalCode = Settings.Accounts.Sage200.MiscSalesNominal;
					invItem.Sage200CostCentre = Settings.Accounts.Sage200.MiscSalesNominalCC;
					invItem.Sage200Dept = Settings.Accounts.Sage200.MiscSalesNominalDept;
				}
                else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                {
                    invItem.SageNominalCode = Settings.Accounts.Xero.MiscSalesNominal;
                }
				else
				{
					invItem.SageNominalCode = Settings.Accounts.SageL50.MiscSalesNominal;
				}

				if (prefixWithJobNo)
				{
					invItem.Description = "JOB " + jobItem.FullJobNumber + " " + jobItem.Description;
					invItem.Description_Formatted = "JOB " + jobItem.FullJobNumber + " " + jobItem.Description_Formatted;
				}
				else
				{
					invItem.Description = jobItem.Description;
					invItem.Description_Formatted = jobItem.Description_Formatted;
				}
				// The quantity is copied as is, though the group multiplication below may still
				// change it.
				invItem.Quantity = jobItem.Quantity;
                invItem.ItemDate = jobItem.ItemDate;
				invItem.Price = jobItem.Price;
                invItem.CostEach = jobItem.CostEach;

                // Groups for Invoice.
                if (((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null)) && Settings.Grouping.RetainGrouping_JOB_INV)
                {
                    TItemGroup invGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jobItem.ItemGroup.Description);
                    if (invGroup == null)
                    {
                        invGroup = inv.AddItemGroup(false);
                        invGroup.Description = jobItem.ItemGroup.Description;
                        invGroup.Qty = jobItem.ItemGroup.Qty;
                        invGroup.Order = jobItem.ItemGroup.Order;
                    }

                    invItem.GroupID = invGroup.ID;
                }
                else if ((jobItem.ItemGroup != null) && (jobItem.ItemGroup.Description != null) && Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups)
                {
                    // Groups when group items get removed and converted to standard job. Multiply item qty by group qty.
                    invItem.Quantity = invItem.Quantity * jobItem.ItemGroupQty.Value;
                }
                new TLinker(jobItem, invItem, TLinker.eLinkReason.CreateInvFromJob);
            }
        }

        // Makes a non-template copy in the given mode, carrying all additional data.
        public TJob CreateCopy(TJob.eJobCopyMode mode)
        {
            return CreateCopy(false, mode, eJobCopyAdditionalData.All);
		}

        // Always copies in WithItems mode; copyAdditionalData defaults to All.
        public static TJob CreateTemplateFromJob(TJob sourceJob, eJobCopyAdditionalData copyAdditionalData = eJobCopyAdditionalData.All)
        {
            return sourceJob.CreateCopy(true, eJobCopyMode.WithItems, copyAdditionalData);
        }

        // Returns a new job built from this one, already updated.
        public TJob CreateCopy(
            bool createAsTemplate,
            TJob.eJobCopyMode mode,
            eJobCopyAdditionalData copyAdditionalData = eJobCopyAdditionalData.All)
        {
            TJob job = new TJob();
            // The new job enters add state, as a template or as an ordinary job, before any data
            // is copied into it.
            if (createAsTemplate)
            {
                job.AddAsTemplate();
            }
            else
            {
                job.Add();
            }

            // This job is the source and the new job the target; the false argument is the
            // custom-number flag marked inline.
            CopyJobData(
                this,
                job,
                mode,
                createAsTemplate,
                false,      /*bCustomNumber*/
                copyAdditionalData);

            // Update runs once, after copying. If CopyJobData throws, Update is not reached and
            // the exception reaches the caller.
            job.Update();

            return job;
		}

        // Creates a new job, applies the template to it through ApplyJobsheetTemplate with both
        // flags false, and updates it.
        public static TJob CreateJobFromTemplate(TJob template)
        {
            TJob retval = null;

            TJob job = null;
            try
            {
                job = new TJob();
                job.Add();
                job.ApplyJobsheetTemplate(template, false, false);
                job.Update();
                retval = job;
            }
            finally
            {
                // If the job is still in Edit state on the way out, its edit is cancelled. An
                // exception from any step still propagates, so retval is returned only after
                // Update has returned.
                if (job != null && job.State == eState.Edit)
                {
                    job.Cancel();
                }
            }

            return retval;
        }
        // Parses the formatted text and rebuilds it without any command blocks.
        private string StripFormattedCommands(string formmatedText)
        {
            
            MarkdownParser markdownParser = new MarkdownParser();
            markdownParser.Parse(formmatedText);
            List<Block> listBlocks = new List<Block>(markdownParser.GetBlocks());
            // The loop walks from the end so that removing a block does not shift the indices
            // still to be visited.
            for (int i = listBlocks.Count - 1; i >= 0; i--)
            {
                // Do not add CommandBlocks to markdown
                CommandBlock commandBlock = listBlocks[i] as CommandBlock;
                if (commandBlock != null)
                    listBlocks.Remove(commandBlock);
                
            }

            // The text is built by MarkdownParser.GetFlipperText from the blocks that remain.
            return MarkdownParser.GetFlipperText(listBlocks);
        }

        // Uses every item from JobItems_IncludingDeleted that is not marked InMemoryDeleted, then
        // forwards with the other arguments unchanged.
        public TInvoice CreateInvoice(
            TJob.eCreateInvoiceGrouping grouping,
            bool onlySelected,
            bool includeCallout,
            bool groupTravel,
            bool includeCarriage,
            bool mergeCarriage,
            TJob.TJobInvoiceCreationTaxWrapper taxWrapper)
        {
            List<TJobItem> jobItems = JobItems_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            return CreateInvoice(jobItems, grouping, onlySelected, includeCallout, groupTravel, includeCarriage, mergeCarriage, taxWrapper);
         }

        // Forwards to the nine-argument overload, adding false as its final argument.
        public TInvoice CreateInvoice(
            List<TJobItem> jobItems,
            TJob.eCreateInvoiceGrouping grouping,
            bool onlySelected,
            bool includeCallout,
            bool groupTravel,
            bool includeCarriage,
            bool mergeCarriage,
            TJob.TJobInvoiceCreationTaxWrapper taxWrapper)
        {
            // Passing no merge flag as for original merge logic
            return CreateInvoice(jobItems, grouping, onlySelected, includeCallout, groupTravel,
                includeCarriage, mergeCarriage, taxWrapper, false);

        }
		#endregion

	}
	#endregion
}
