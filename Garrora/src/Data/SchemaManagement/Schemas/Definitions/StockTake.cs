/*
 * Declares the stock take table bound to TStockTake, whose only column is StockTakeDate as a
 * nullable datetime.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class StockTake : TableSchemaBase
    {
        public StockTake()
            : base(typeof(TStockTake))
        {
        }


        public override string[,] Columns
        {
            get
            {
                return new string[,] {
                    { "[StockTakeDate]", "[datetime] NULL" } 
                };
            }
        }
    }
}
