/*
 * Overwrites a local equipment record with the imported item's data and saves it.
 * JobMerge.MergeEquipment calls Merge after ItemForSkynet has found or created the local record
 * and set its SyncGUID, Deleted and Archived flags, which Merge itself does not copy.
 */
namespace Garrora.Skynet_Import
{
    public class EquipmentMerge
    {
        public static void Merge(Data.TEquipment skyNetItem, Data.TEquipment garroraEquipment)
        {
            // The changed flag is set whether or not any copied value differs from the current
            // one.
            garroraEquipment.SomethingChanged = true;

            // The ID is not copied, so the local record keeps its own identity.
            garroraEquipment.AddressID = skyNetItem.AddressID;
            garroraEquipment.SupplierCompanyID = skyNetItem.SupplierCompanyID;
            garroraEquipment.Description = skyNetItem.Description;
            garroraEquipment.Make = skyNetItem.Make;
            garroraEquipment.Model = skyNetItem.Model;
            garroraEquipment.Serial = skyNetItem.Serial;
            garroraEquipment.RefNo = skyNetItem.RefNo;
            garroraEquipment.InstallDate = skyNetItem.InstallDate;
            garroraEquipment.Decommissioned = skyNetItem.Decommissioned;
            garroraEquipment.DecommissionedDate = skyNetItem.DecommissionedDate;
            garroraEquipment.WarrantyExpiry = skyNetItem.WarrantyExpiry;
            garroraEquipment.NextServiceDue = skyNetItem.NextServiceDue;
            garroraEquipment.IsSystem = skyNetItem.IsSystem;
            garroraEquipment.ActualCharge = skyNetItem.ActualCharge;
            garroraEquipment.DesignCharge = skyNetItem.DesignCharge;
            garroraEquipment.InitialSystemCharge = skyNetItem.InitialSystemCharge;
            garroraEquipment.RefrigerantClassificationID = skyNetItem.RefrigerantClassificationID;
            garroraEquipment.RefrigerantCapacity = skyNetItem.RefrigerantCapacity;
            garroraEquipment.PlantLocation = skyNetItem.PlantLocation;
            garroraEquipment.CoolingLoadsServed = skyNetItem.CoolingLoadsServed;
            garroraEquipment.FGasReferenceNo = skyNetItem.FGasReferenceNo;
            garroraEquipment.UnknownInstallDate = skyNetItem.UnknownInstallDate;
            garroraEquipment.AddressGrouping = skyNetItem.AddressGrouping;
            garroraEquipment.CategoryClassificationID = skyNetItem.CategoryClassificationID;

            // Update runs once, after every field is copied. New equipment has already been added
            // by the caller, so this call saves onto an existing row.
            garroraEquipment.Update();
        }
    }
}
