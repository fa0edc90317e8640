
/*
 * Describes a table for TEquipmentLink with IsUsedBySync set true. It holds EquipmentID beside a
 * ForeignID and ForeignTable pair.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class EquipmentLink : TableSchemaBase
    {
        public override bool IsUsedBySync => true;

        public EquipmentLink() : base(typeof(TEquipmentLink))
        {

        }


        public override string[,] Columns => new string[,]
        {
                { "[ForeignID]", "[int] NULL" },
                { "[ForeignTable]", "[nvarchar](100) NULL" },
                { "[EquipmentID]", "[int] NULL" },
        };
    }
}
