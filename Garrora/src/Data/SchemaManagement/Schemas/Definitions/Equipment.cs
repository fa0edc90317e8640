
/*
 * Describes the equipment table for TEquipment, with 30 nullable columns, a true IsUsedBySync flag
 * and no index overrides.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Equipment : TableSchemaBase
    {
        public override bool IsUsedBySync => true;

        public Equipment() : base(typeof(TEquipment))
        {

        }

        /// <summary>
        /// The charge and capacity columns (ActualCharge, DesignCharge, InitialSystemCharge and
        /// RefrigerantCapacity) are decimal(18,2), so 3.456 is kept as 3.46. PlantLocation and
        /// CoolingLoadsServed stop at 55 characters. EnableWarrantyReminders is an int, while Call
        /// stores its EnableReminders as a bit, so this column can hold values other than 0 and 1.
        /// Every bit column here, such as Decommissioned and IsSystem, also allows NULL, which a
        /// filter on = 0 does not match.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[AddressID]", "[int] NULL" },
                { "[SupplierCompanyID]", "[int] NULL" },
                { "[Description]", "[nvarchar](200) NULL" },
                { "[Make]", "[nvarchar](100) NULL" },
                { "[Model]", "[nvarchar](100) NULL" },
                { "[Serial]", "[nvarchar](100) NULL" },
                { "[RefNo]", "[nvarchar](100) NULL" },
                { "[InstallDate]", "[datetime] NULL" },
                { "[Decommissioned]", "[bit] NULL" },
                { "[DecommissionedDate]", "[datetime] NULL" },
                { "[WarrantyExpiry]", "[datetime] NULL" },
                { "[NextServiceDue]", "[datetime] NULL" },
                { "[IsSystem]", "[bit] NULL" },//The below columns are new columns to support this table becoming a equipment & system item at the same time
                { "[ActualCharge]", "[decimal](18,2) NULL" },
                { "[DesignCharge]", "[decimal](18,2) NULL" },
                { "[InitialSystemCharge]", "[decimal](18,2) NULL" },
                { "[RefrigerantClassificationID]", "[int] NULL" },
                { "[RefrigerantCapacity]", "[decimal](18,2) NULL" },
                { "[PlantLocation]", "[nvarchar](55) NULL" },
                { "[CoolingLoadsServed]", "[nvarchar](55) NULL" },
                { "[FGasReferenceNo]", "[nvarchar](100) NULL" },
                { "[UnknownInstallDate]", "[bit] NULL" },
                { "[AddressGrouping]", "[int] NULL" },
                { "[CategoryClassificationID]", "[int] NULL" },
                { "[EnableWarrantyReminders]", "[int] NULL" },
                { "[WarrantyReminderDays]", "[int] NULL" },
                { "[WarrantyReminderTime]", "[datetime] NULL" },
                { "[WarrantyReminderStartDateTime]", "[datetime] NULL" },
                { "[WarrantyUserObjectInterestLinkContainerID]", "[int] NULL" },
                { "[RefrigerentSystemID]", "[int] NULL" }
        };
    }
}
