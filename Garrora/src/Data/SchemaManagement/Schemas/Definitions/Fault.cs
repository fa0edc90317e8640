
/*
 * Describes the table for TFault: a ForeignID and ForeignTable pair, FaultCodeClassificationID,
 * EquipmentID, and FaultNotes capped at 100 characters.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class Fault : TableSchemaBase
    {
        public Fault() : base(typeof(TFault))
        {

        }

        public override string[,] Columns => new string[,]
        {
                { "[ForeignID]", "[int] NULL" },
                { "[ForeignTable]", "[nvarchar](100) NULL" },
                { "[FaultCodeClassificationID]", "[int] NULL" },
                { "[FaultNotes]", "[nvarchar](100) NULL" },
                { "[EquipmentID]", "[int] NULL" }
        };
    }
}
