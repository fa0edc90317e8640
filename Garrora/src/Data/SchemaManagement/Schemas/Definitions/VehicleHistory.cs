
/*
 * Declares the vehicle history table, bound to TVehicleHistory, as a vehicle ID, a contact ID and
 * the datetime of the change.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class VehicleHistory : TableSchemaBase
    {        
        public VehicleHistory()
            : base(typeof(TVehicleHistory))
        {

        }

        public override string[,] Columns => new string[,]
                {
					{ "[VehicleID]" ,"[int] NULL"},
					{ "[ContactID]" ,"[int] NULL"},
					{ "[DateOfChange]" ,"[datetime] NULL"},
                };
    }
}
