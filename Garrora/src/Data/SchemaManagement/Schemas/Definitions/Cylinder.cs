
/*
 * Defines the cylinder table's schema. The base is bound to TCylinder and IsUsedBySync reports
 * true. Columns lists capacity and contents weights, location by site grouping or vehicle, supply
 * and return dates, refrigerant, supplier and rental fields.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Cylinder : TableSchemaBase
    {
        public override bool IsUsedBySync { get { return true; } }
        public Cylinder() : base(typeof(TCylinder)) { }


        /// <summary>
        /// Each read builds a new array. Nothing else is overridden here, so the base class's
        /// constraint and index behaviour applies.
        /// </summary>
        public override string[,] Columns
        {
            get
            {
                // CapacityKG, ContentsKG, Tare and InitialCharge are decimal(18,2), so 13.605 kg
                // is stored as 13.61. Refrigerant is free text, while RefrigerantClassificationID
                // and RefrigerantID are int columns beside it. CylinderNotes uses ntext rather
                // than nvarchar.
                return new string[,]
                {
                    {"[Description]", "[nvarchar](255) NULL"},
                    {"[Type]", "[nvarchar](100) NULL"},
                    {"[Refrigerant]", "[nvarchar](255) NULL"},
                    {"[CapacityKG]", "[decimal](18,2) NULL"},
                    {"[ContentsKG]", "[decimal](18,2) NULL"},
                    {"[SiteGroupingID]", "[int] NULL"},
                    {"[VehicleID]", "[int] NULL"},
                    {"[SupplyDate]", "[datetime] NULL"},
                    {"[ReturnDate]", "[datetime] NULL"},
                    {"[SerialNumber]", "[nvarchar](100) NULL"},
                    {"[Colour]", "[nvarchar](100) NULL"},
                    {"[RefrigerantClassificationID]", "[int] NULL"},
                    {"[Tare]", "[decimal](18,2) NULL"},
                    {"[InitialCharge]", "[decimal](18,2) NULL"},
                    {"[RefrigerantID]", "[int] NULL"},
                    {"[CylinderNotes]", "[ntext] NULL"},
                    {"[CylinderType]", "[int] NULL" },
                    {"[SupplierID]", "[int] NULL" },
                    {"[RecycledCertificateNumber]", "[nvarchar](200) NULL" },
                    {"[ConsignmentNoteID]", "[int] NULL" },
                    {"[RentalStartDate]", "[datetime] NULL" },
                    {"[RentalEndDate]", "[datetime] NULL" },
                    {"[RentalUserObjectInterestLinkID]", "[int] NULL" },
                    {"[EnableRentalReminders]", "[bit] NULL" },
                    {"[RentalReminderDays]", "[int] NULL" },
                    {"[CylinderStatusClassification]", "[int] NULL" }
                };
            }
        }
    }
}
