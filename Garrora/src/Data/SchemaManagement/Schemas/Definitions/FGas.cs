
/*
 * Describes the table for TFGas, with 20 nullable columns covering refrigerant amounts, test
 * pressures, cylinder references and several flags. It overrides no index member.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class FGas : TableSchemaBase
    {
        public FGas() : base(typeof(TFGas))
        {

        }

        /// <summary>
        /// All six decimal columns use (18,2), so 0.125 is stored as 0.13, and a value with more
        /// than 16 digits before the point overflows. The int CylinderID sits beside a text
        /// CylinderNo of up to 255 characters. FGasCylinder separately pairs FGasID with
        /// CylinderID.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[EquipID]",  "[int] NULL" },
                { "[JobID]",  "[int] NULL" },
                { "[AddressID]",  "[int] NULL" },
                { "[ActionTypeClassificationID]",  "[int] NULL" },
                { "[CompanyID]",  "[int] NULL" },
                { "[Date]",  "[datetime] NULL" },
                { "[EngineerID]",  "[int] NULL" },
                { "[RefrigerantAdded]",  "[decimal](18,2) NULL" },
                { "[RefrigerantRemoved]",  "[decimal](18,2) NULL" },
                { "[CylinderID]",  "[int] NULL" },
                { "[FirstTimeInstallation]",  "[bit] NULL" },
                { "[Disposal]",  "[bit] NULL" },//Always add new columns to the end to prevent issues with existing columns
                { "[CylinderNo]",  "[nvarchar](255) NULL" },
                { "[TransferNoteRef]",  "[nvarchar](255) NULL" },
                { "[UseJobWorkDoneNotes]",  "[bit] NULL" },
                { "[LastSystemCharge]",  "[decimal](18,2) NULL" },
                { "[LeakageAmount]",  "[decimal](18,2) NULL" },
                { "[SuctionTestPressure]",  "[decimal](18,2) NULL" },
                { "[DischargeTestPressure]",  "[decimal](18,2) NULL" },
                { "[PressureTypeClassificationID]",  "[int] NULL" }

        };
    }
}
