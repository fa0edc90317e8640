using System.Collections.Generic;
#if OP
using Core.Exceptions;
#elif GARRORA
using eReadOptions = Garrora.Data.TBase.eReadOptions;
using LinkReasons = Garrora.Data.TLinker.eLinkReason;
using Garrora.Interfaces;
using Garrora.SLA;
#endif

using Core.Exceptions;

namespace Garrora.Data
{
    public partial class TProject : TBase, IHasRates, IHasCostRates, IHasNotes, IIsLinkable, IHasTimeItems, IHasMaterialItems, IHasMiscItems, IHasCurrency, IHasDocuments, IHasEngineerPlanning, IHasUserObjectInterestLinks, IHasCompany, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory, IIsGenericSearchable, IHasActionLists, IBase, IHasJobSheets, IHasInvoices, IHasSalesOrders, IHasPurchaseOrders, IHasGroupedItems, IPrintable, ISiteHistoryItem, IHasClassifications, IHasQuotes, IHasCalls, ICalculateReminders, IObjectWithSLA, IObjectWithSLAInstance, ISupportsPropertyChangeNotificationsV2, ISupportsOldPCN
    {
        void AddJCItemToInvoice(TJobCostingItem jcItem, TInvoice inv, bool groupTravel)
        {
            if (jcItem.ItemType == Garrora.eItemType.Material)
            {
                TInvoiceItem _invItem1;
                _invItem1 = new TInvoiceItem();
                inv.AddItem(_invItem1, null, null, false);
                _invItem1.TaxCodeID = jcItem.TaxCodeID;

                if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
                {
                    _invItem1.SageNominalCode = Settings.Accounts.Sage200.MaterialsSalesNominal;
                    _invItem1.Sage200CostCentre = Settings.Accounts.Sage200.MaterialsSalesNominalCC;
                    _invItem1.Sage200Dept = Settings.Accounts.Sage200.MaterialsSalesNominalDept;
                }
                else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                {
                    _invItem1.SageNominalCode = Settings.Accounts.Xero.MaterialsSalesNominal;
                }
                else
                {
                    _invItem1.SageNominalCode = Settings.Accounts.SageL50.MaterialsSalesNominal;
                }

                if (this.Company != null)
                {
                    _invItem1.Markup = this.Company.MarkupDiscount;
                }

                _invItem1.Description = jcItem.Description;
                _invItem1.PartRef = jcItem.PartRef;

                if (jcItem.Product != null)
                {
                    _invItem1.CommissionRate = jcItem.Product.CommissionRate;
                }

                _invItem1.Price = jcItem.Price;
                _invItem1.CostEach = jcItem.CostEach;
                _invItem1.Markup = jcItem.Markup;
                _invItem1.UnitOfSale = jcItem.UnitOfSale;
                _invItem1.ItemDate = jcItem.ItemDate;

                if (jcItem.Product == null)
                {
                    _invItem1.Quantity = jcItem.Quantity;
                }
                else
                {
                    _invItem1.ProductAllocation = new TProductAllocation();
                    _invItem1.ProductAllocation.Add();
                    _invItem1.ProductAllocation.ParentObject = _invItem1;

                    _invItem1.ProductAllocation.ControlsStock = true;
                    _invItem1.ProductAllocation.StockControllerID = inv.ID;
                    _invItem1.ProductAllocation.StockControllerTable = TInvoice.DatabaseTableName;
                    _invItem1.ProductAllocation.StockControllerItemID = _invItem1.ID;
                    _invItem1.ProductAllocation.ProductID = jcItem.Product.ID;
                    _invItem1.ProductAllocation.Quantity = jcItem.Quantity;
                    _invItem1.ProductAllocation.Update();

                    _invItem1.ProductAllocationID = _invItem1.ProductAllocation.ID;

                    if (_invItem1.Product != null && _invItem1.Product.SalesNominalCode != null && _invItem1.Product.SalesNominalCode != "")
                    {
                        _invItem1.SageNominalCode = _invItem1.Product.SalesNominalCode;
                        _invItem1.Sage200CostCentre = _invItem1.Product.Sage200SalesCostCentre;
                        _invItem1.Sage200Dept = _invItem1.Product.Sage200SalesDept;
                    }
                }

                if (Settings.Grouping.RetainGrouping_JC_INV && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                {
                    TItemGroup _invItemGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                    if (_invItemGroup == null)
                    {
                        _invItemGroup = inv.AddItemGroup(false);
                        _invItemGroup.Description = jcItem.ItemGroup.Description;
                        _invItemGroup.Qty = jcItem.ItemGroup.Qty;
                        _invItemGroup.Order = jcItem.ItemGroup.Order;
                    }
                    _invItem1.GroupID = _invItemGroup.ID;
                }
                else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                {
                    _invItem1.Quantity = _invItem1.Quantity * jcItem.ItemGroupQty.Value;
                }

                new TLinker(jcItem, _invItem1, TLinker.eLinkReason.ProjectINV);
            }
            else if (jcItem.ItemType == Garrora.eItemType.Time)
            {
                if (groupTravel)
                {
                    TInvoiceItem _invItem2 = new TInvoiceItem();
                    inv.AddItem(_invItem2, null, null, false);
                    _invItem2.ItemOrder = jcItem.ItemOrder;

                    if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
                    {
                        if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer)
                        {
                            _invItem2.SageNominalCode = jcItem.Contact.SalesNominalCode;
                            _invItem2.Sage200CostCentre = jcItem.Contact.Sage200_CC;
                            _invItem2.Sage200Dept = jcItem.Contact.Sage200_Dept;
                        }
                        else
                        {
                            _invItem2.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
                            _invItem2.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
                            _invItem2.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
                        }
                    }
                    else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                    {
                        if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != ""  && Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer)
                        {
                            _invItem2.SageNominalCode = jcItem.Contact.SalesNominalCode;
                        }
                        else
                        {
                            _invItem2.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                        }
                    }
                    else
                    {
                        if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer)
                        {
                            _invItem2.SageNominalCode = jcItem.Contact.SalesNominalCode;
                        }
                        else
                        {
                            _invItem2.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
                        }
                    }

                    _invItem2.TaxCodeID = jcItem.TaxCodeID;
                    _invItem2.ItemDate = jcItem.ItemDate;

                    string _workText = "";
                    _workText = CalcWorkText(jcItem);

                    string _travelText = "";
                    if (jcItem.TravelTotal > 0 || jcItem.TravelCostTotal > 0)
                    {
                        _travelText = CalcTravelText(jcItem);
                    }

                    string _mileageText = "";
                    if (jcItem.MileageTotal > 0 || jcItem.MileageCostTotal > 0)
                    {
                        _mileageText = CalcMileageText(jcItem);
                    }

                    _invItem2.Description = _workText;
                    if (_travelText != "")
                    {
                        if (_invItem2.Description == "")
                        {
                            _invItem2.Description = _travelText;
                        }
                        else
                        {
                            _invItem2.Description = _invItem2.Description + "<BR>" + _travelText;
                        }
                    }
                    if (_mileageText != "")
                    {
                        if (_invItem2.Description == "")
                        {
                            _invItem2.Description = _mileageText;
                        }
                        else
                        {
                            _invItem2.Description = _invItem2.Description + "<BR>" + _mileageText;
                        }
                    }

                    decimal qty = _invItem2.Quantity;

                    string _partRef = "TIME";

                    if (Settings.Projects.InvoiceCreation.DefaultLabourProduct > 0)
                    {
                        try
                        {
                            TProduct product = new TProduct(Settings.Projects.InvoiceCreation.DefaultLabourProduct, eReadOptions.AnyButDraft);
                            _partRef = product.ProductCode;
                            _invItem2.ProductAllocation = new TProductAllocation();
                            _invItem2.ProductAllocation.ParentObject = _invItem2;
                            _invItem2.ProductAllocation.Add();
                            _invItem2.ProductAllocation.ControlsStock = true;
                            _invItem2.ProductAllocation.ProductID = Settings.Projects.InvoiceCreation.DefaultLabourProduct;
                            _invItem2.ProductAllocation.Quantity = qty;

                            if (product.SalesNominalCode != null && product.SalesNominalCode != "")
                            {
                                _invItem2.SageNominalCode = product.SalesNominalCode;
                                _invItem2.Sage200CostCentre = product.Sage200SalesCostCentre;
                                _invItem2.Sage200Dept = product.Sage200SalesDept;
                            }
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }

                    _invItem2.PartRef = _partRef;

                    _invItem2.Quantity = 1;

                    _invItem2.Price = jcItem.Total;
                    _invItem2.CostEach = jcItem.CostTotal;

                    // Copy Group
                    if (Settings.Grouping.RetainGrouping_JC_INV && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                    {
                        TItemGroup _invItemGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                        if (_invItemGroup == null)
                        {
                            _invItemGroup = inv.AddItemGroup(false);
                            _invItemGroup.Description = jcItem.ItemGroup.Description;
                            _invItemGroup.Qty = jcItem.ItemGroup.Qty;
                            _invItemGroup.Order = jcItem.ItemGroup.Order;
                        }
                        _invItem2.GroupID = _invItemGroup.ID;
                    }
                    else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                    {
                        _invItem2.Quantity = _invItem2.Quantity * jcItem.ItemGroupQty.Value;
                    }

                    new TLinker(jcItem, _invItem2, TLinker.eLinkReason.ProjectINV);
                }
                else
                {
                    TInvoiceItem _invItemTime = new TInvoiceItem();
                    inv.AddItem(_invItemTime, null, null, false);
                    _invItemTime.ItemOrder = jcItem.ItemOrder;
                    _invItemTime.ItemDate = jcItem.ItemDate;

                    if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
                    {
                        if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.Sage200.LabourNominalOption == Settings.Accounts.Sage200.eLabourNominalOption.Engineer)
                        {
                            _invItemTime.SageNominalCode = jcItem.Contact.SalesNominalCode;
                            _invItemTime.Sage200CostCentre = jcItem.Contact.Sage200_CC;
                            _invItemTime.Sage200Dept = jcItem.Contact.Sage200_Dept;
                        }
                        else
                        {
                            _invItemTime.SageNominalCode = Settings.Accounts.Sage200.LabourSalesNominal;
                            _invItemTime.Sage200CostCentre = Settings.Accounts.Sage200.LabourSalesNominalCC;
                            _invItemTime.Sage200Dept = Settings.Accounts.Sage200.LabourSalesNominalDept;
                        }
                    }
                    else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                    {
                        if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.Xero.LabourNominalOption == Settings.Accounts.Xero.eLabourNominalOption.Engineer)
                        {
                            _invItemTime.SageNominalCode = jcItem.Contact.SalesNominalCode;
                        }
                        else
                        {
                            _invItemTime.SageNominalCode = Settings.Accounts.Xero.LabourSalesNominal;
                        }
                    }
                    else
                    {
                        if (jcItem.Contact != null && jcItem.Contact.SalesNominalCode != null && jcItem.Contact.SalesNominalCode != "" && Settings.Accounts.SageL50.LabourNominalOption == Settings.Accounts.SageL50.eLabourNominalOption.Engineer)
                        {
                            _invItemTime.SageNominalCode = jcItem.Contact.SalesNominalCode;
                        }
                        else
                        {
                            _invItemTime.SageNominalCode = Settings.Accounts.SageL50.LabourSalesNominal;
                        }
                    }

                    // Set Quantity to Hours if option on and rates are not tiered
                    bool _chargeTiered = jcItem.ChargeOutRate_FirstX != 0;
                    bool _costTiered = jcItem.CostRate_FirstX != 0;

                    if (Settings.Projects.InvoiceCreation.SetInvoiceItemQtytoHrs && !_chargeTiered && !_costTiered)
                    {
                        _invItemTime.Quantity = jcItem.HoursDurationDecimal;
                        _invItemTime.Price = jcItem.ChargeOutRate_Rate;
                        _invItemTime.CostEach = jcItem.CostRate_Rate;
                    }
                    else
                    {
                        _invItemTime.Quantity = 1;
                        _invItemTime.Price = jcItem.WorkTotal;
                        _invItemTime.CostEach = jcItem.WorkCostTotal;
                    }

                    _invItemTime.TaxCodeID = jcItem.TaxCodeID;
                    _invItemTime.Description = CalcWorkText(jcItem);
                    decimal qty = _invItemTime.Quantity;

                    string _partRef = "TIME";

                    if (Settings.Projects.InvoiceCreation.DefaultLabourProduct > 0)
                    {
                        try
                        {
                            TProduct product = new TProduct(Settings.Projects.InvoiceCreation.DefaultLabourProduct, eReadOptions.AnyButDraft);
                            _partRef = product.ProductCode;
                            _invItemTime.ProductAllocation = new TProductAllocation();
                            _invItemTime.ProductAllocation.ParentObject = _invItemTime;
                            _invItemTime.ProductAllocation.Add();
                            _invItemTime.ProductAllocation.ControlsStock = true;
                            _invItemTime.ProductAllocation.ProductID = Settings.Projects.InvoiceCreation.DefaultLabourProduct;
                            _invItemTime.ProductAllocation.Quantity = qty;

                            if (product.SalesNominalCode != null && product.SalesNominalCode != "")
                            {
                                _invItemTime.SageNominalCode = product.SalesNominalCode;
                                _invItemTime.Sage200CostCentre = product.Sage200SalesCostCentre;
                                _invItemTime.Sage200Dept = product.Sage200SalesDept;
                            }
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }

                    _invItemTime.PartRef = _partRef;

                    // Copy Group
                    if (Settings.Grouping.RetainGrouping_JC_INV && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                    {
                        TItemGroup _invItemGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                        if (_invItemGroup == null)
                        {
                            _invItemGroup = inv.AddItemGroup(false);
                            _invItemGroup.Description = jcItem.ItemGroup.Description;
                            _invItemGroup.Qty = jcItem.ItemGroup.Qty;
                            _invItemGroup.Order = jcItem.ItemGroup.Order;
                        }
                        _invItemTime.GroupID = _invItemGroup.ID;
                    }
                    else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                    {
                        _invItemTime.Quantity = _invItemTime.Quantity * jcItem.ItemGroupQty.Value;
                    }

                    new TLinker(jcItem, _invItemTime, TLinker.eLinkReason.ProjectINV);

                    //Travel
                    if (jcItem.TravelTotal > 0 || jcItem.TravelCostTotal > 0)
                    {
                        TInvoiceItem _invItemTravel = new TInvoiceItem();
                        inv.AddItem(_invItemTravel, null, null, false);
                        _invItemTravel.ItemOrder = jcItem.ItemOrder;
                        _invItemTravel.PartRef = "TRAVEL";
                        _invItemTravel.ItemDate = jcItem.ItemDate;

                        if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
                        {
                            _invItemTravel.SageNominalCode = Settings.Accounts.Sage200.TravelSalesNominal;
                            _invItemTravel.Sage200CostCentre = Settings.Accounts.Sage200.TravelSalesNominalCC;
                            _invItemTravel.Sage200Dept = Settings.Accounts.Sage200.TravelSalesNominalDept;
                        }
                        else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                        {
                            _invItemTravel.SageNominalCode = Settings.Accounts.Xero.TravelSalesNominal;
                        }
                        else
                        {
                            _invItemTravel.SageNominalCode = Settings.Accounts.SageL50.TravelSalesNominal;
                        }

                        // Set Quantity to Hours if option on and rates are not tiered
                        _chargeTiered = jcItem.TravelChargeOutRate_FirstX != 0;
                        _costTiered = jcItem.TravelCostRate_FirstX != 0;

                        if (Settings.Projects.InvoiceCreation.SetInvoiceItemQtytoHrs && !_chargeTiered && !_costTiered)
                        {
                            _invItemTravel.Quantity = jcItem.TravelTimeDecimal;
                            _invItemTravel.Price = jcItem.TravelChargeOutRate_Rate;
                            _invItemTravel.CostEach = jcItem.TravelCostRate_Rate;
                        }
                        else
                        {
                            _invItemTravel.Quantity = 1;
                            _invItemTravel.Price = jcItem.TravelTotal;
                            _invItemTravel.CostEach = jcItem.TravelCostTotal;
                        }

                        _invItemTravel.TaxCodeID = jcItem.TaxCodeID;

                        _invItemTravel.Description = CalcTravelText(jcItem);

                        // Copy Group
                        if (Settings.Grouping.RetainGrouping_JC_INV && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                        {
                            TItemGroup _invItemGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                            if (_invItemGroup == null)
                            {
                                _invItemGroup = inv.AddItemGroup(false);
                                _invItemGroup.Description = jcItem.ItemGroup.Description;
                                _invItemGroup.Qty = jcItem.ItemGroup.Qty;
                                _invItemGroup.Order = jcItem.ItemGroup.Order;
                            }
                            _invItemTravel.GroupID = _invItemGroup.ID;
                        }
                        else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                        {
                            _invItemTravel.Quantity = _invItemTravel.Quantity * jcItem.ItemGroupQty.Value;
                        }

                        new TLinker(jcItem, _invItemTravel, TLinker.eLinkReason.ProjectINV);
                    }

                    //Mileage
                    if (jcItem.MileageTotal > 0 || jcItem.MileageCostTotal > 0)
                    {
                        TInvoiceItem _invItemMileage = new TInvoiceItem();
                        inv.AddItem(_invItemMileage, null, null, false);
                        _invItemMileage.ItemOrder = jcItem.ItemOrder;
                        _invItemMileage.PartRef = "MILEAGE";
                        _invItemMileage.ItemDate = jcItem.ItemDate;

                        if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
                        {
                            _invItemMileage.SageNominalCode = Settings.Accounts.Sage200.MileageSalesNominal;
                            _invItemMileage.Sage200CostCentre = Settings.Accounts.Sage200.MileageSalesNominalCC;
                            _invItemMileage.Sage200Dept = Settings.Accounts.Sage200.MileageSalesNominalDept;
                        }
                        else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                        {
                            _invItemMileage.SageNominalCode = Settings.Accounts.Xero.MileageSalesNominal;
                        }
                        else
                        {
                            _invItemMileage.SageNominalCode = Settings.Accounts.SageL50.MileageSalesNominal;
                        }

                        // Set Quantity if option on and rates are not tiered
                        _chargeTiered = jcItem.MileageChargeOutRate_FirstX != 0;
                        _costTiered = jcItem.MileageCostRate_FirstX != 0;

                        if (Settings.Projects.InvoiceCreation.SetInvoiceItemQtytoHrs && !_chargeTiered && !_costTiered)
                        {
                            _invItemMileage.Quantity = jcItem.Mileage;
                            _invItemMileage.Price = jcItem.MileageChargeOutRate_Rate;
                            _invItemMileage.CostEach = jcItem.MileageCostRate_Rate;
                        }
                        else
                        {
                            _invItemMileage.Quantity = 1;
                            _invItemMileage.Price = jcItem.MileageTotal;
                            _invItemMileage.CostEach = jcItem.MileageCostTotal;
                        }

                        _invItemMileage.TaxCodeID = jcItem.TaxCodeID;

                        _invItemMileage.Description = CalcMileageText(jcItem);

                        // Copy Group
                        if (Settings.Grouping.RetainGrouping_JC_INV && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                        {
                            TItemGroup _invItemGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                            if (_invItemGroup == null)
                            {
                                _invItemGroup = inv.AddItemGroup(false);
                                _invItemGroup.Description = jcItem.ItemGroup.Description;
                                _invItemGroup.Qty = jcItem.ItemGroup.Qty;
                                _invItemGroup.Order = jcItem.ItemGroup.Order;
                            }
                            _invItemMileage.GroupID = _invItemGroup.ID;
                        }
                        else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                        {
                            _invItemMileage.Quantity = _invItemMileage.Quantity * jcItem.ItemGroupQty.Value;
                        }

                        new TLinker(jcItem, _invItemMileage, TLinker.eLinkReason.ProjectINV);
                    }
                }
            }
            else if (jcItem.ItemType == Garrora.eItemType.Misc)
            {
                TInvoiceItem _invItemMisc = new TInvoiceItem();
                inv.AddItem(_invItemMisc, null, null, false);
                _invItemMisc.ItemOrder = jcItem.ItemOrder;
                _invItemMisc.TaxCodeID = jcItem.TaxCodeID;

                if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
                {
                    _invItemMisc.SageNominalCode = Settings.Accounts.Sage200.MiscSalesNominal;
                    _invItemMisc.Sage200CostCentre = Settings.Accounts.Sage200.MiscSalesNominalCC;
                    _invItemMisc.Sage200Dept = Settings.Accounts.Sage200.MiscSalesNominalDept;
                }
                else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                {
                    _invItemMisc.SageNominalCode = Settings.Accounts.Xero.MiscSalesNominal;
                }
                else
                {
                    _invItemMisc.SageNominalCode = Settings.Accounts.SageL50.MiscSalesNominal;
                }

                _invItemMisc.Description = jcItem.Description;
                _invItemMisc.Quantity = jcItem.Quantity;
                _invItemMisc.ItemDate = jcItem.ItemDate;
                _invItemMisc.Price = jcItem.Price;
                _invItemMisc.CostEach = jcItem.CostEach;

                // Copy Group
                if (Settings.Grouping.RetainGrouping_JC_INV && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                {
                    TItemGroup _invItemGroup = inv.ItemGroups.Find(o => o.Description != null && o.Description == jcItem.ItemGroup.Description);
                    if (_invItemGroup == null)
                    {
                        _invItemGroup = inv.AddItemGroup(false);
                        _invItemGroup.Description = jcItem.ItemGroup.Description;
                        _invItemGroup.Qty = jcItem.ItemGroup.Qty;
                        _invItemGroup.Order = jcItem.ItemGroup.Order;
                    }
                    _invItemMisc.GroupID = _invItemGroup.ID;
                }
                else if (Settings.Grouping.IncorporateGroupQtyWhenDeletingGroups && jcItem.ItemGroup != null && jcItem.ItemGroup.Description != null)
                {
                    _invItemMisc.Quantity = _invItemMisc.Quantity * jcItem.ItemGroupQty.Value;
                }

                new TLinker(jcItem, _invItemMisc, TLinker.eLinkReason.ProjectINV);
            }
        }

        /// <summary>
        /// This version of AddItemsAsSingleItemToExistingInvoice always updates the invoice
        /// </summary>
        public void AddItemsAsSingleItemToExistingInvoice(List<TJobCostingItem> jobItems, TInvoice invoice, string itemText, int? taxCodeID)
        {
            AddItemsAsSingleItemToExistingInvoice(jobItems, invoice, itemText, true, taxCodeID);
        }

        /// <summary>
        /// In this version of AddItemsAsSingleItemToExistingInvoice you specify whether to update the invoice or not
        /// </summary>
        public void AddItemsAsSingleItemToExistingInvoice(List<TJobCostingItem> jobItems, TInvoice invoice, string itemText, bool updateInvoice, int? taxCodeID)
        {
            invoice.Lock(true);
            invoice.SomethingChanged = true;

            decimal _invTotals;
            _invTotals = 0;

            foreach (TJobCostingItem _jcItem in jobItems)
            {
                _invTotals += _jcItem.Total;
            }

            TInvoiceItem _invItem = new TInvoiceItem();
            invoice.AddItem(_invItem);

            _invItem.Quantity = 1;
            _invItem.Price = _invTotals;
            _invItem.Description = itemText;

            _invItem.PartRef = "ESTIMATE " + ProjectNumber.ToString();

            if (taxCodeID.HasValue)
            {
                _invItem.TaxCodeID = taxCodeID.Value;
            }

            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
            {
                _invItem.SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
                _invItem.Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
                _invItem.Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
            {
                _invItem.SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
            }
            else
            {
                _invItem.SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
            }

            if (updateInvoice)
            {
                invoice.Update();
            }

            foreach (TJobCostingItem _jcItem in jobItems)
            {
                new TLinker(_jcItem, _invItem, LinkReasons.ProjectINV);
            }

            // we still need to link the Project to the Invoice to avoid unexpected
            // behaviour when trying to show Linked Closed in the GUI
            new TLinker(this, invoice, LinkReasons.ProjectINV);
        }
    
    }
}
