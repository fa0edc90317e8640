
/*
 * Declares the vehicle record table bound to TVehicleRecord: a vehicle ID, record and action
 * dates, an action type classification ID, a done flag and a mileage.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class VehicleRecord : TableSchemaBase
    {        
        public VehicleRecord()
            : base(typeof(TVehicleRecord))
        {

        }

        public override string[,] Columns => new string[,]
                {
					{ "[VehicleID]" ,"[int] NULL"},
					{ "[RecordDate]" ,"[datetime] NULL"},
					{ "[ActionTypeClassificationID]" ,"[int] NULL"},
					{ "[ActionDate]" ,"[datetime] NULL"},
					{ "[Done]" ,"[bit] NULL"},
					{ "[Mileage]" ,"[int] NULL"},
                };
    }
}
