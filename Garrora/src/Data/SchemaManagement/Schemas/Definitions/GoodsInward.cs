
/*
 * Describes the table for TGoodsInward with no index overrides. It holds POID, PORef and POItemID
 * beside DateReceived, a decimal(18,2) QtyReceived, ReceivedBy, Carrier, ProductLocationID and
 * ProductID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class GoodsInward : TableSchemaBase
    {
        public GoodsInward() : base(typeof(TGoodsInward))
        {

        }

        public override string[,] Columns => new string[,]
        {
                { "[POID]", "[int] NULL" },
                { "[PORef]", "[nvarchar](50) NULL" },
                { "[POItemID]", "[int] NULL" },
                { "[DateReceived]", "[datetime] NULL" },
                { "[QtyReceived]", "[decimal](18,2) NULL" },
                { "[ReceivedBy]", "[nvarchar](100) NULL" },
                { "[Carrier]", "[nvarchar](100) NULL" },
                { "[ProductLocationID]", "[int] NULL" },
                { "[ProductID]", "[int] NULL" }
        };
    }
}
