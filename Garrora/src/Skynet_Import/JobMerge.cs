/*
 * Merges an imported job, with its equipment and job lines, into the matching local job. Each
 * imported item is matched to a local record by SyncGUID through ItemForSkynet, or created when no
 * match exists. New equipment is added and linked to the job. New lines are attached through
 * TJob.AddItem. Field values are then copied over, and the job is saved last. ItemForSkynet also
 * turns off record locking on every item it returns.
 */
using System;
using Core;
using Garrora.Data;

namespace Garrora.Skynet_Import
{
    public class JobMerge
    {
        /// <summary>
        /// Returns the local counterpart of an imported item. A positive ID for its SyncGUID loads
        /// that record and copies Deleted and Archived. Otherwise a fresh object takes SyncGUID,
        /// Deleted and Archived. If the ID exists but the read raises RecordNotFoundException, the
        /// fresh object gets none of those three values.
        /// </summary>
        private static T ItemForSkynet<T>(T skyNetItem) where T : TBase, new()
        {
            int itemID = ItemIDforSkynetItem(skyNetItem);

            T result;
            if (itemID > 0)
            {
                try
                {
                    result = ExistingItem<T>(itemID);
                    result.Deleted = skyNetItem.Deleted;
                    result.Archived = skyNetItem.Archived;
                }
                catch (Core.Exceptions.RecordNotFoundException)
                {
                    result = NewItem<T>();
                }
            }
            else
            {
                result = NewItem<T>();
                result.SyncGUID = skyNetItem.SyncGUID;
                result.Deleted = skyNetItem.Deleted;
                result.Archived = skyNetItem.Archived;
            }

            // Record locking is disabled so that several people can open a Job form
            // that is being synchronised without record locking errors.
            result.UseLockingForThisObject = false;

            return result;
        }

        private static int ItemIDforSkynetItem<T>(T skynetItem) where T : TBase, new()
        {
            return TBase.GetIDForSyncGUID<T>(skynetItem.SyncGUID);
        }

        /// <summary>
        /// T must have a public constructor taking (int, eReadOptions); without one,
        /// Activator.CreateInstance throws MissingMethodException.
        /// </summary>
        private static T ExistingItem<T>(int id) where T : TBase, new()
        {
            object[] args = {id, TBase.eReadOptions.Any_USE_WITH_CARE};
            return (T)Activator.CreateInstance(typeof(T), args);
        }

        private static T NewItem<T>() where T : TBase, new()
        {
            return Activator.CreateInstance<T>();
        }

        /// <summary>
        /// Any ID of zero or below is treated as not yet saved; ItemForSkynet relies on this to
        /// decide whether Add or AddItem is needed.
        /// </summary>
        private static bool ItemIsNew<T>(T item) where T : TBase
        {
            return item.ID <= 0;
        }

        /// <summary>
        /// Copies header fields, then equipment, then lines, then saves the job. garroraJob.ID
        /// becomes each new equipment link's ForeignID, so the job should already have its ID when
        /// this is called.
        /// </summary>
        public static void Merge(TJob skyNetJob, TJob garroraJob)
        {
            // Only the header fields below are copied; the job's own ID and SyncGUID are left as
            // they are.
            garroraJob.SomethingChanged = true;

            garroraJob.CompanyID = skyNetJob.CompanyID;
            garroraJob.StartDate = skyNetJob.StartDate;
            garroraJob.EndDate = skyNetJob.EndDate;
            garroraJob.AllDay = skyNetJob.AllDay;
            garroraJob.Title = skyNetJob.Title;
            garroraJob.JobRef = skyNetJob.JobRef;
            garroraJob.OrderRef = skyNetJob.OrderRef;
            garroraJob.Prefix = skyNetJob.Prefix;
            garroraJob.CallDate = skyNetJob.CallDate;
            garroraJob.StatusClassificationID = skyNetJob.StatusClassificationID;
            garroraJob.CategoryClassificationID = skyNetJob.CategoryClassificationID;
            garroraJob.FaultCodeClassificationID = skyNetJob.FaultCodeClassificationID;
            garroraJob.AddedUserID = skyNetJob.AddedUserID;
            garroraJob.InvoiceCompanyID = skyNetJob.InvoiceCompanyID;
            garroraJob.LocationAddressID = skyNetJob.LocationAddressID;
            garroraJob.CarriageTaxCodeID = skyNetJob.CarriageTaxCodeID;
            garroraJob.CalloutTaxCodeID = skyNetJob.CalloutTaxCodeID;
            garroraJob.CreatedByContactID = skyNetJob.CreatedByContactID;

            // Equipment and lines are merged before the job's Update, so new links and lines are
            // added to the job before it is saved.
            MergeEquipment(skyNetJob, garroraJob);
            MergeJobItems(skyNetJob, garroraJob);

            garroraJob.Update();
        }

        /// <summary>
        /// Takes the source as IHasEquipmentLinks, so only its Equipment list is read here.
        /// </summary>
        private static void MergeEquipment(Interfaces.IHasEquipmentLinks skyNetJob, TJob garroraJob)
        {
            foreach (TEquipment skyNetItem in skyNetJob.Equipment)
            {
                TEquipment equipment = ItemForSkynet(skyNetItem);
                if (ItemIsNew(equipment))
                {
                    // Add must run before the link is built, so equipment.ID is assigned in time
                    // to become the link's EquipmentID.
                    equipment.Add();
                    TEquipmentLink link = new TEquipmentLink()
                    {
                        EquipmentID = equipment.ID,
                        ForeignID = garroraJob.ID,
                        ForeignTable = garroraJob._databaseTableName
                    };
                    // Only newly created equipment gets a link. Equipment that already exists
                    // locally is updated without adding another link.
                    garroraJob.EquipmentLinksIncludingdeleted.Add(link);
                }

                EquipmentMerge.Merge(skyNetItem, equipment);
            }
        }

        private static void MergeJobItems(TJob skynetJob, TJob garroraJob)
        {
            // Deleted lines are included, so a deletion on the imported side reaches the local
            // line through the Deleted flag set in ItemForSkynet.
            foreach (TJobItem skyNetItem in skynetJob.JobItems_IncludingDeleted)
            {
                TJobItem jobItem = ItemForSkynet(skyNetItem);
                if (ItemIsNew(jobItem))
                {
                    // New lines are attached with the imported ItemType; existing lines keep
                    // theirs.
                    garroraJob.AddItem(jobItem, skyNetItem.ItemType);
                }

                jobItem.ItemOrder = skyNetItem.ItemOrder;
                jobItem.ItemDate = skyNetItem.ItemDate;
                jobItem.Description = skyNetItem.Description;
                jobItem.Quantity = skyNetItem.Quantity;
                jobItem.ItemDate = skyNetItem.ItemDate;
                jobItem.StartTime = skyNetItem.StartTime;
                jobItem.EndTime = skyNetItem.EndTime;
                jobItem.ContactID = skyNetItem.ContactID;
                jobItem.ContactCompanyID = skyNetItem.ContactCompanyID;
                jobItem.ChargeOutRate_Description = skyNetItem.ChargeOutRate_Description;
                jobItem.ChargeOutRate_FirstX = skyNetItem.ChargeOutRate_FirstX;
                jobItem.ChargeOutRate_FirstXAsHours = skyNetItem.ChargeOutRate_FirstXAsHours;
                jobItem.ChargeOutRate_FirstXRate = skyNetItem.ChargeOutRate_FirstXRate;
                jobItem.ChargeOutRate_Rate = skyNetItem.ChargeOutRate_Rate;
                jobItem.CostEach = skyNetItem.CostEach;
                jobItem.CostFromPOItems = skyNetItem.CostFromPOItems;
                jobItem.CostRate = skyNetItem.CostRate;
                jobItem.CostRate_Description = skyNetItem.CostRate_Description;
                jobItem.CostRate_FirstX = skyNetItem.CostRate_FirstX;
                jobItem.CostRate_FirstXAsHours = skyNetItem.CostRate_FirstXAsHours;
                jobItem.CostRate_FirstXRate = skyNetItem.CostRate_FirstXRate;
                jobItem.CostRate_Rate = skyNetItem.CostRate_Rate;
                jobItem.Markup = skyNetItem.Markup;
                jobItem.Mileage = skyNetItem.Mileage;
                jobItem.MileageChargeOutRate_Description = skyNetItem.MileageChargeOutRate_Description;
                jobItem.MileageChargeOutRate_FirstX = skyNetItem.MileageChargeOutRate_FirstX;
                jobItem.MileageChargeOutRate_FirstXRate = skyNetItem.MileageChargeOutRate_FirstXRate;
                jobItem.MileageChargeOutRate_Rate = skyNetItem.MileageChargeOutRate_Rate;
                jobItem.MileageCostRate_Description = skyNetItem.MileageCostRate_Description;
                jobItem.MileageCostRate_FirstX = skyNetItem.MileageCostRate_FirstX;
                jobItem.MileageCostRate_FirstXRate = skyNetItem.MileageCostRate_FirstXRate;
                jobItem.MileageCostRate_Rate = skyNetItem.MileageCostRate_Rate;
                jobItem.PartRef = skyNetItem.PartRef;
                jobItem.Price = skyNetItem.Price;
                jobItem.TaxAmount = skyNetItem.TaxAmount;
                jobItem.TaxAmountNotRounded = skyNetItem.TaxAmountNotRounded;
                jobItem.TaxCodeID = skyNetItem.TaxCodeID;
                jobItem.TaxRate = skyNetItem.TaxRate;
                jobItem.TravelAtWorkRates = skyNetItem.TravelAtWorkRates;
                jobItem.TravelChargeOutRate_Description = skyNetItem.TravelChargeOutRate_Description;
                jobItem.TravelChargeOutRate_FirstX = skyNetItem.TravelChargeOutRate_FirstX;
                jobItem.TravelChargeOutRate_FirstXAsHours = skyNetItem.TravelChargeOutRate_FirstXAsHours;
                jobItem.TravelChargeOutRate_FirstXRate = skyNetItem.TravelChargeOutRate_FirstXRate;
                jobItem.TravelChargeOutRate_Rate = skyNetItem.TravelChargeOutRate_Rate;
                jobItem.TravelCostRate_Description = skyNetItem.TravelCostRate_Description;
                jobItem.TravelCostRate_FirstX = skyNetItem.TravelCostRate_FirstX;
                jobItem.TravelCostRate_FirstXAsHours = skyNetItem.TravelCostRate_FirstXAsHours;
                jobItem.TravelCostRate_FirstXRate = skyNetItem.TravelCostRate_FirstXRate;
                jobItem.TravelCostRate_Rate = skyNetItem.TravelCostRate_Rate;
                jobItem.TravelTimeDateTime = skyNetItem.TravelTimeDateTime;
                jobItem.TravelTimeDecimal = skyNetItem.TravelTimeDecimal;
                jobItem.UnitOfSale = skyNetItem.UnitOfSale;
                // A line that has a remote allocation gets a local allocation record, created on
                // first merge and reused afterwards, and the line points at it.
                if (skyNetItem.ProductAllocation == null)
                {
                    jobItem.Quantity = skyNetItem.Quantity;
                }
                else
                {
                    if (jobItem.ProductAllocation == null)
                    {
                        jobItem.ProductAllocation = new TProductAllocation();
                        // A new allocation is added first, so it has an ID to store on the line at
                        // the end of this block.
                        jobItem.ProductAllocation.Add();
                    }
                    jobItem.ProductAllocation.ParentObject = jobItem;
                    // Imported allocations are always marked as controlling stock, whatever the
                    // source value.
                    jobItem.ProductAllocation.ControlsStock = true;
                    jobItem.ProductAllocation.ProductID = skyNetItem.ProductAllocation.ProductID;
                    jobItem.ProductAllocation.Quantity = skyNetItem.ProductAllocation.Quantity;
                    jobItem.ProductAllocation.Update();
                    // Runs after Update, so the line points at the saved allocation's ID.
                    jobItem.ProductAllocationID = jobItem.ProductAllocation.ID;
                }
            }
        }
    }
}
