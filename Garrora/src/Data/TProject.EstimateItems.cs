/*
 * Fills a project from a database row, maintains the order numbers of its time, material and misc
 * costing items, writes rate-split descriptions for labour, travel and mileage, and turns chosen
 * costing items into a new sales order. AddEstimateItem locks the project and gives the new item a
 * provisional order from GetNextItemOrder or GetNextItemOrderAboveItem. NormaliseItemOrder then
 * rewrites every live item's order to whole numbers. CreateSalesOrder copies company, tax, address
 * and currency details onto a new order, adds lines according to the grouping asked for, saves the
 * order and creates a TLinker between it and the project.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Interfaces;

namespace Garrora.Data
{
    /// <summary>
    /// Estimate self
    /// </summary>
    public partial class TProject : TBase, IHasRates, IHasCostRates, IHasNotes, IIsLinkable, IHasTimeItems,
        IHasMaterialItems, IHasMiscItems, IHasCurrency, IHasDocuments, IHasEngineerPlanning, 
        IHasUserObjectInterestLinks, IHasCompany, IHasUserLocationAddress, IObjectLinkDescription, IHasHistory,
        IIsGenericSearchable, IHasActionLists, IBase, IHasJobSheets, IHasInvoices, IHasSalesOrders, IHasPurchaseOrders,
        IHasGroupedItems, IPrintable, ISiteHistoryItem, IHasClassifications, IHasQuotes, IHasCalls, ICalculateReminders,
        SLA.IObjectWithSLA, SLA.IObjectWithSLAInstance, ISupportsPropertyChangeNotificationsV2, Garrora.Interfaces.ISupportsOldPCN
    {
        #region " Protected methods "
        /// <summary>
        /// Initialse the variables for the business object with data fromDB
        /// </summary>
        /// <param name="dr"></param>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Remember to subclass this method when adding additional members.
            // The inherits keyword is necessary
            try
            {
                // The first argument of each AssignValue call fixes the result type and the named
                // reader column supplies the value. If a column is absent the reader throws, and
                // every field after it in this list keeps its previous value.
                _ProjectNumber = AssignValue(_ProjectNumber, dr["ProjectNumber"]);
                _Revision = AssignValue(_Revision, dr["Revision"]);
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _AddressGrouping = AssignValue(_AddressGrouping, dr["AddressGrouping"]);
                _LocationAddressID = AssignValue(_LocationAddressID, dr["LocationAddressID"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _Ref = AssignValue(_Ref, dr["Ref"]);
                _CustomerRef = AssignValue(_CustomerRef, dr["CustomerRef"]);
                _StartDate = AssignValue(_StartDate, dr["StartDate"]);
                _EndDate = AssignValue(_EndDate, dr["EndDate"]);
                _ProjectDate = AssignValue(_ProjectDate, dr["ProjectDate"]);
                _TenderDate = AssignValue(_TenderDate, dr["TenderDate"]);
                _ActiveProject = AssignValue(_ActiveProject, dr["ActiveProject"]);
                _Direct = AssignValue(_Direct, dr["Direct"]);
                _ProjectTypeClassificationID = AssignValue(_ProjectTypeClassificationID, dr["ProjectTypeClassificationID"]);
                _ProjectStatusClassificationID = AssignValue(_ProjectStatusClassificationID, dr["ProjectStatusClassificationID"]);
                _CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
                _ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);
                _ExchangeRateDate = AssignValue(_ExchangeRateDate, dr["ExchangeRateDate"]);
                _TravelAtWorkRates = AssignValue(_TravelAtWorkRates, dr["TravelAtWorkRates"]);
                _Contribution = AssignValue(_Contribution, dr["Contribution"]);
                _DefaultLabourMarkup = AssignValue(_DefaultLabourMarkup, dr["DefaultLabourMarkup"]);
                _DefaultMaterialsMarkup = AssignValue(_DefaultMaterialsMarkup, dr["DefaultMaterialsMarkup"]);
                _DefaultMiscMarkup = AssignValue(_DefaultMiscMarkup, dr["DefaultMiscMarkup"]);
                // Field and column names differ here and for ActionListsCompleteStored below: the
                // stored totals come from the TotalEstimatedCharge and TotalEstimatedCost columns.
                _TotalEstimatedChargeStored = AssignValue(_TotalEstimatedChargeStored, dr["TotalEstimatedCharge"]);
                _TotalEstimatedCostStored = AssignValue(_TotalEstimatedCostStored, dr["TotalEstimatedCost"]);
                _OverallMarkup = AssignValue(_OverallMarkup, dr["OverallMarkup"]);
                _EnableReminders = AssignValue(_EnableReminders, dr["EnableReminders"]);
                _RemindAllUsers = AssignValue(_RemindAllUsers, dr["RemindAllUsers"]);
                _ReminderDays = AssignValue(_ReminderDays, dr["ReminderDays"]);
                _ReminderTime = AssignValue(_ReminderTime, dr["ReminderTime"]);
                _v3Address = AssignValue(_v3Address, dr["v3Address"]);
                _v3LocationAddress = AssignValue(_v3LocationAddress, dr["v3LocationAddress"]);
                _GroupedView = AssignValue(_GroupedView, dr["GroupedView"]);
                _EstimatedTotalCost_INVALIDATED = AssignValue(_EstimatedTotalCost_INVALIDATED, dr["EstimatedTotalCost_INVALIDATED"]);
                _ActionListCompleteStored = AssignValue(_ActionListCompleteStored, dr["ActionListsCompleteStored"]);
                _Complete = AssignValue(_Complete, dr["Complete"]);
                _ResponsibleUserID = AssignValue(_ResponsibleUserID, dr["ResponsibleUserID"]);
                // The default is set first and the text is then normalised, so a null or empty
                // CostSetting column becomes the name Original before it is parsed.
                _CostSetting = Settings.Projects.eProjectCostMode.Original;
                string tempString = "";
                tempString = AssignValue(tempString, dr["CostSetting"]);
                if (string.IsNullOrEmpty(tempString)) tempString = Settings.Projects.eProjectCostMode.Original.ToString();
                // TryParse always writes _CostSetting: the named member on success, or the enum's
                // zero value on failure, for example when the column holds a name that is not a
                // member.
                Enum.TryParse(tempString, out _CostSetting);
                _CompleteDate = AssignValue(_CompleteDate, dr["CompleteDate"]);
            }
            catch (System.IndexOutOfRangeException ioex)
            {
                // Reports the column this table's reader could not find instead of letting the
                // exception escape; fields not yet reached in the list stay as they were.
                MissingColumnError(DatabaseTableName, ioex.Message);
            }
        }
        #endregion

        /// <summary>
        /// Renumbers all items not flagged InMemoryDeleted to 1, 2, 3 and so on in blocks: time
        /// items first, then materials, then misc, each block keeping its existing relative order.
        /// Example: time at 2 and 5, material at 1.5 and misc at 3 become time 1 and 2, material 3
        /// and misc 4, so an item never lands before items of an earlier type, whatever its
        /// provisional order was.
        /// </summary>
        private void NormaliseItemOrder()
        {
            // FindAll returns new lists, so sorting them does not change the order of TimeItems,
            // MaterialItems or MiscItems themselves.
            List<TJobCostingItem> time = TimeItems.FindAll(delegate (TJobCostingItem o) { return !o.InMemoryDeleted; });
            time.Sort(delegate (TJobCostingItem a, TJobCostingItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });
            List<TJobCostingItem> materials = MaterialItems.FindAll(delegate (TJobCostingItem o) { return !o.InMemoryDeleted; });
            materials.Sort(delegate (TJobCostingItem a, TJobCostingItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });
            List<TJobCostingItem> misc = MiscItems.FindAll(delegate (TJobCostingItem o) { return !o.InMemoryDeleted; });
            misc.Sort(delegate (TJobCostingItem a, TJobCostingItem b) { return a.ItemOrder.CompareTo(b.ItemOrder); });

            // One counter runs across all three blocks, so each live item gets a distinct whole
            // number and the highest equals the live item count.
            decimal lastItemOrder = 1;
            foreach (TJobCostingItem item in time)
            {
                item.SetItemOrder(lastItemOrder);
                lastItemOrder++;
            }
            foreach (TJobCostingItem item in materials)
            {
                item.SetItemOrder(lastItemOrder);
                lastItemOrder++;
            }
            foreach (TJobCostingItem item in misc)
            {
                item.SetItemOrder(lastItemOrder);
                lastItemOrder++;
            }
        }

        #region " Group methods "
        /// <summary>
        /// Add new item group to this estimate
        /// </summary>
        /// <returns>The newly added item group</returns>
        public TItemGroup AddItemGroup()
        {
            return AddItemGroup(true);
        }

        /// <summary>
        /// Add new item group to this estimate
        /// </summary>
        /// <param name="normaliseGroupOrder">Call the normalise groups function</param>
        /// <returns>The newly added item group</returns>
        public TItemGroup AddItemGroup(bool normaliseGroupOrder)
        {
            TItemGroup itemGroup = new TItemGroup();
            itemGroup.Add();
            itemGroup.ParentObject = this;
            itemGroup.Qty = 1;
            itemGroup.ForeignID = ID;
            itemGroup.ForeignTable = DatabaseTableName;
            ItemGroups_IncludingDeleted.Add(itemGroup);
            // Passing false leaves the group order as it is until NormaliseGroupOrder runs, for
            // example when several groups are added in a row.
            if (normaliseGroupOrder)
                NormaliseGroupOrder();
            return itemGroup;
        }
        #endregion
        /// <summary>
        /// Add new estimate item
        /// </summary>
        /// <param name="item">The item to add</param>
        /// <param name="itemType">The type of item</param>
        /// <returns>True if the item as been added</returns>
        public bool AddEstimateItem(TJobCostingItem item, eItemType itemType)
        {
            return AddEstimateItem(item, itemType, null, null);
        }
        /// <summary>
        /// Add new estimate item
        /// </summary>
        /// <param name="item">The item to add</param>
        /// <param name="itemType">The type of item</param>
        /// <param name="insertAboveItem">Specify an item to insert the new item above, all items after that item
        /// will be re-ordered to accomodate the new item</param>
        /// <returns>True if the item as been added</returns>
        public bool AddEstimateItem(TJobCostingItem item, eItemType itemType, TJobCostingItem insertAboveItem, List<TJobCostingItem> items)
        {
            bool added = false;
            // When Lock(false) does not succeed, the item is left untouched, is not added to any
            // list, and the method returns false.
            if (Lock(false))
            {
                item.ParentObject = this;
                item.Add();
                item.SomethingChanged = true;
                item.ItemType = itemType;
                // Markup is copied from MarkupValue only when the project has a company; otherwise
                // the item keeps whatever markup it already had.
                if (Company != null)
                {
                    item.Markup = MarkupValue;
                }
                // you have to add this next line so the GetNextItemOrder() function will work
                JobCostingItemsIncludingDeleted.Add(item);
                // With insertAboveItem the provisional order is a fraction just below that item;
                // without it the order is one past the highest whole order. The items argument is
                // passed through unchanged.
                if (insertAboveItem != null)
                {
                    item.ItemOrder = GetNextItemOrderAboveItem(insertAboveItem, item, items);
                }
                else
                {
                    item.ItemOrder = GetNextItemOrder(item);
                }
                added = true;

                // Runs after the provisional order is set, so a fractional order such as 2.5 is
                // resolved to its whole position, within the new item's own type block, and later
                // items move down by one.
                NormaliseItemOrder();
            }
            return added;
        }
        /// <summary>
        /// Returns the midpoint between the target item's order and the highest order below it
        /// among JobCostingItems. Example: orders 1, 2 and 3 with the target at 3 give 2 + (3 - 2)
        /// / 2 = 2.5. A target at 1 with nothing below gives 0 + 1 / 2 = 0.5.
        /// </summary>
        private decimal GetNextItemOrderAboveItem(TJobCostingItem item, TJobCostingItem ignoreItem, List<TJobCostingItem> items)
        {
            decimal highestItemOrder = 0;
            foreach (TJobCostingItem eItem in JobCostingItems)
            {
                if (eItem.ItemOrder < item.ItemOrder)
                {
                    // ignoreItem is the item being placed; excluding it stops its own current
                    // order from becoming the lower bound of the midpoint.
                    if (ignoreItem != null && ignoreItem == eItem)
                    {
                        continue;
                    }
                    else if (eItem.ItemOrder > highestItemOrder)
                    {
                        highestItemOrder = eItem.ItemOrder;
                    }
                }
            }

            return highestItemOrder + ((item.ItemOrder - highestItemOrder) / 2);
        }

        /// <summary>
        /// Returns one more than the ceiling of the highest order among JobCostingItems other than
        /// ignoreItem, giving a whole number above every other item. Examples: a highest order of 4
        /// gives 5, 2.5 gives 4, and no other items gives 1.
        /// </summary>
        public int GetNextItemOrder(TJobCostingItem ignoreItem)
        {
            decimal highestItemOrder = 0;
            foreach (TJobCostingItem item in JobCostingItems)
            {
                if (ignoreItem != null && ignoreItem == item)
                {
                    continue;
                }
                else if (item.ItemOrder > highestItemOrder)
                {
                    highestItemOrder = item.ItemOrder;
                }
            }
            return Convert.ToInt32(Math.Ceiling(highestItemOrder)) + 1;
        }

        /// <summary>
        /// Describes how work hours split between the first-X rate and the normal rate. Each part
        /// shows the hours and minutes of its Hrs duration and a rate formatted with the project
        /// currency's DisplayFormat. Returns an empty string when neither duration is positive.
        /// </summary>
        public string CalcWorkText(TJobCostingItem jobItem)
        {
            string text = "";

            string rates1 = "";
            // A part is built only for a positive duration, and only the first-rate part starts
            // with the word first.
            if (jobItem.WorkDurationAtFirstRate > 0)
            {
                rates1 = "first " + jobItem.WorkDurationAtFirstRateHrs.Hours.ToString("00") + ":" + jobItem.WorkDurationAtFirstRateHrs.Minutes.ToString("00") + " hrs @ " + jobItem.ChargeOutRate_FirstXRate.ToString(Currency.DisplayFormat);
            }

            string rates2 = "";
            if (jobItem.WorkDurationAtNormalRate > 0)
            {
                rates2 = jobItem.WorkDurationAtNormalRateHrs.Hours.ToString("00") + ":" + jobItem.WorkDurationAtNormalRateHrs.Minutes.ToString("00") + " hrs @ " + jobItem.ChargeOutRate_Rate.ToString(Currency.DisplayFormat);
            }
            // The date and start-to-end times are always built, but they are used only when the
            // invoice setting below is on and at least one rate part exists.
            string timeText = "Work time: " + jobItem.ItemDate.ToString("dd/MM/yyyy") + ": " + jobItem.StartTime.ToString("HH:mm") + " to " + jobItem.EndTime.ToString("HH:mm");

            // Example with both parts: Work time, date, 08:00 to 11:30, then in brackets the first
            // 01:00 hrs at one rate, then 02:30 hrs at another; with no first-rate part the
            // brackets hold the normal part alone.
            if (Settings.JobSheets.InvoiceCreation.AddStartAndEndTimesToInvoiceDescription)
            {
                if (rates1 != "" || rates2 != "")
                {
                    if (rates1 == "")
                    {
                        text = timeText + " (" + rates2 + ")";
                    }
                    else
                    {
                        text = timeText + " (" + rates1 + " then " + rates2 + ")";
                    }
                }
            }
            else
            {
                // Makes the same choice without the time prefix or brackets: rates2 alone when
                // there is no first-rate part, otherwise both parts joined by then.
                if (rates1 != "" || rates2 != "")
                {
                    if (rates1 == "")
                    {
                        text = rates2;
                    }
                    else
                    {
                        text = rates1 + " then " + rates2;
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Follows the same pattern as CalcWorkText for travel durations and travel charge-out
        /// rates, but the travel time prefix is always added and no setting is checked.
        /// </summary>
        public string CalcTravelText(TJobCostingItem jobItem)
        {
            string text = "";

            string rates1 = "";
            if (jobItem.TravelDurationAtFirstRate > 0)
            {
                rates1 = "first " + jobItem.TravelDurationAtFirstRateHrs.Hours.ToString("00") + ":" + jobItem.TravelDurationAtFirstRateHrs.Minutes.ToString("00") + " hrs @ " + jobItem.TravelChargeOutRate_FirstXRate.ToString(Currency.DisplayFormat);
            }

            string rates2 = "";
            if (jobItem.TravelDurationAtNormalRate > 0)
            {
                rates2 = jobItem.TravelDurationAtNormalRateHrs.Hours.ToString("00") + ":" + jobItem.TravelDurationAtNormalRateHrs.Minutes.ToString("00") + " hrs @ " + jobItem.TravelChargeOutRate_Rate.ToString(Currency.DisplayFormat);
            }
            // TravelTimeDateTime is shown as HH:mm, and the space before the opening bracket comes
            // from this prefix.
            string timeText = "Travel time: " + jobItem.TravelTimeDateTime.ToString("HH:mm") + " hrs ";
            if (rates1 != "" || rates2 != "")
            {
                if (rates1 == "")
                {
                    text = timeText + "(" + rates2 + ")";
                }
                else
                {
                    text = timeText + "(" + rates1 + " then " + rates2 + ")";
                }
            }
            return text;
        }

        /// <summary>
        /// Follows the same pattern for miles, written with the default ToString instead of hours
        /// and minutes; for example, 40 miles total splits into a first 10 miles at one rate, then
        /// 30 miles at another.
        /// </summary>
        public string CalcMileageText(TJobCostingItem jobItem)
        {
            string text = "";

            string rates1 = "";
            if (jobItem.MilesAtFirstRate > 0)
            {
                rates1 = "first " + jobItem.MilesAtFirstRate.ToString() + " miles @ " + jobItem.MileageChargeOutRate_FirstXRate.ToString(Currency.DisplayFormat);
            }

            string rates2 = "";
            if (jobItem.MilesAtNormalRate > 0)
            {
                rates2 = jobItem.MilesAtNormalRate.ToString() + " miles @ " + jobItem.MileageChargeOutRate_Rate.ToString(Currency.DisplayFormat);
            }
            string timeText = "Mileage: " + jobItem.Mileage.ToString() + " miles ";
            if (rates1 != "" || rates2 != "")
            {
                if (rates1 == "")
                {
                    text = timeText + "(" + rates2 + ")";
                }
                else
                {
                    text = timeText + "(" + rates1 + " then " + rates2 + ")";
                }
            }
            return text;
        }

        /// <summary>
        /// Builds and saves a sales order for this project's company from the given costing items,
        /// laid out by grouping; groupTravel matters only to the per-item layouts.
        /// </summary>
        public TSalesOrder CreateSalesOrder(List<TJobCostingItem> jcItems, eCreateInvoiceGrouping grouping, bool onlySelected,
            bool groupTravel)
        {
            // Returns null and creates nothing when there is no company, meaning CompanyID is
            // below zero, or when there is no address.
            if (CompanyID < 0 || Address == null)
            {
                return null;
            }
            else
            {
                TSalesOrder newSalesOrder = new TSalesOrder();
                newSalesOrder.Add();
                newSalesOrder.SomethingChanged = true;


                newSalesOrder.CompanyID = CompanyID;
                // The project's grouped view is carried over only when the setting is on and lines
                // are added per item, that is, for seperately or materialsOnly.
                if (Settings.Grouping.RetainGrouping_JC_SO)
                {
                    if (grouping == eCreateInvoiceGrouping.materialsOnly || grouping == eCreateInvoiceGrouping.seperately)
                    {
                        newSalesOrder.GroupedView = GroupedView;
                    }
                }
                // Commission, nett monthly and terms values are read through
                // newSalesOrder.Company, after CompanyID has been set above.
                if (newSalesOrder.Company != null)
                {
                    // Additional invoice information
                    newSalesOrder.Commissioned = newSalesOrder.Company.Commissioned;
                    newSalesOrder.NettMonthly = newSalesOrder.Company.NettMonthly;
                    newSalesOrder.Terms = newSalesOrder.Company.Terms;
                }
                // The setting gives the fallback carriage tax code, and the order company's
                // CarriageVATCode replaces it when a company is present. The code is matched by
                // Code in TTaxCode.GetList(); if nothing matches, CarriageTaxCodeID is not set
                // here.
                int taxCodeToUse = Settings.Tax.CarriageTaxCode;
                if (newSalesOrder.Company != null)
                {
                    taxCodeToUse = newSalesOrder.Company.CarriageVATCode;
                }
                TTaxCode taxCode = TTaxCode.GetList().Find(delegate (TTaxCode o) { return o.Code == taxCodeToUse; });
                if (taxCode != null)
                {
                    newSalesOrder.CarriageTaxCodeID = taxCode.ID;
                }

                if (LocationAddress != null)
                {
                    // With UseUserDeliveryAddress, the location address is copied field by field
                    // into a new address, which is saved with Update before its ID is used.
                    // Otherwise the order points straight at LocationAddressID. With no location
                    // address, the delivery address is not set here.
                    if (newSalesOrder.UseUserDeliveryAddress)
                    {
                        // User added address, so create a new address, instead of directly
                        // linking to it.
                        TAddress address = new TAddress();
                        address.Add_WithoutSiteRef(true);
                        address.Description = LocationAddress.Description;
                        address.Line1 = LocationAddress.Line1;
                        address.Line2 = LocationAddress.Line2;
                        address.Line3 = LocationAddress.Line3;
                        address.Town = LocationAddress.Town;
                        address.Postcode = LocationAddress.Postcode;
                        address.County = LocationAddress.County;
                        address.CountryCode = LocationAddress.CountryCode;
                        address.Notes = LocationAddress.Notes;
                        address.Update();
                        // This uses the ID of the copy, which is set up and saved here.
                        newSalesOrder.DeliveryAddressID = address.ID;
                    }
                    else
                    {
                        // Customer added address, just link to it
                        newSalesOrder.DeliveryAddressID = LocationAddressID;
                    }
                }

                newSalesOrder.Currency = Currency;
                newSalesOrder.ExchangeRate = ExchangeRate;
                newSalesOrder.ExchangeRateDate = ExchangeRateDate;

                // TimeMaterialsMisc adds up to three summary lines, one for each item type
                // present. singleItem puts every item into one line captioned by
                // Settings.Projects.InvoiceCreation.SingleItemText. Any grouping value not handled
                // below adds no lines, but the order is still saved and linked.
                if (grouping == eCreateInvoiceGrouping.TimeMaterialsMisc)
                {
                    int? timesalesorderid = null;
                    int? miscsalesorderid = null;
                    int? materialsalesorderid = null;
                    // A type with no matching items gets no summary line, so an estimate with only
                    // materials produces just the materials line.
                    if (jcItems.FindAll(delegate (TJobCostingItem o) { return o.ItemType == eItemType.Time; }).Count > 0)
                    {
                        AddItemsAsSingleItemToExistingSalesOrder(
                            jcItems.FindAll(delegate (TJobCostingItem o) { return o.ItemType == eItemType.Time; }),
                            newSalesOrder, "Total labour for estimate", false, timesalesorderid);
                    }
                    if (jcItems.FindAll(delegate (TJobCostingItem o) { return o.ItemType == eItemType.Material; }).Count > 0)
                    {
                        AddItemsAsSingleItemToExistingSalesOrder(
                            jcItems.FindAll(delegate (TJobCostingItem o) { return o.ItemType == eItemType.Material; }),
                            newSalesOrder, "Total materials for estimate", false, materialsalesorderid);
                    }
                    if (jcItems.FindAll(delegate (TJobCostingItem o) { return o.ItemType == eItemType.Misc; }).Count > 0)
                    {
                        AddItemsAsSingleItemToExistingSalesOrder(
                            jcItems.FindAll(delegate (TJobCostingItem o) { return o.ItemType == eItemType.Misc; }),
                            newSalesOrder, "Total misc for estimate", true, miscsalesorderid);
                    }
                }
                else if (grouping == eCreateInvoiceGrouping.singleItem)
                {
                    // combine all into a single item
                    AddItemsAsSingleItemToExistingSalesOrder(jcItems, newSalesOrder, Settings.Projects.InvoiceCreation.SingleItemText, true, null);
                }
                else if (grouping == eCreateInvoiceGrouping.seperately || grouping == eCreateInvoiceGrouping.materialsOnly)
                {
                    // materialsOnly keeps only Material items and drops time and misc; seperately
                    // keeps every item. Both sort a copy by GroupAndItemOrder, so the caller's
                    // jcItems list keeps its order, and then add one line per item in that sorted
                    // order.
                    if (grouping == eCreateInvoiceGrouping.materialsOnly)
                    {
                        List<TJobCostingItem> newJcItems = new List<TJobCostingItem>(jcItems.FindAll(delegate (TJobCostingItem o) { return o.ItemType == eItemType.Material; }));
                        newJcItems.Sort(delegate (TJobCostingItem a, TJobCostingItem b) { return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder); });
                        foreach (TJobCostingItem jciItem in newJcItems)
                        {
                            AddJCItemToSalesOrder(jciItem, newSalesOrder, groupTravel);
                        }
                    }
                    else
                    {
                        List<TJobCostingItem> newJcItems = new List<TJobCostingItem>(jcItems);
                        newJcItems.Sort(delegate (TJobCostingItem a, TJobCostingItem b)
                        {
                            return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
                        });
                        foreach (TJobCostingItem jciItem in newJcItems)
                        {
                            AddJCItemToSalesOrder(jciItem, newSalesOrder, groupTravel);
                        }
                    }
                }

                // The order is saved once, after all lines are added, and only then is the TLinker
                // for the project and order created with reason ProjectINV.
                newSalesOrder.Update();
                TLinker jcinv = new TLinker(this, newSalesOrder, TLinker.eLinkReason.ProjectINV);
                return newSalesOrder;
            }
        }
    }
}
