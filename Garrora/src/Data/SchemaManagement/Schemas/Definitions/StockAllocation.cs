/*
 * Declares the stock allocation table bound to TStockAllocation, listing nullable columns with
 * their SQL types. Rows carry two table-and-ID pairs, ForeignParentTable with ForeignParentID and
 * ForeignItemTable with ForeignItemID.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class StockAllocation : TableSchemaBase
    {
        public StockAllocation()
            : base(typeof(TStockAllocation))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // GoodsInward, Return and Adjustment are three separate nullable bits, so the
                // schema does not limit a row to one of them. The brackets around Return matter
                // because RETURN is a reserved word in T-SQL.
                return new string[,] {
                    { "[BatchLocationLinkID]", "[int] NULL" },
                    { "[StockTakeID]", "[int] NULL" },
                    { "[Quantity]", "[decimal](18,2) NULL" },
                    { "[DispatchedQuantity]", "[decimal](18,2) NULL" },
                    { "[Reason]", "[nvarchar](200) NULL" }, 
                    { "[GUID]", "[nvarchar](100) NULL" },
                    { "[ProductAllocationID]", "[int] NULL" },
                    { "[UnitOfPurchase]", "[int] NULL" },
                    { "[CostPerUnitOfPurchase]", "[decimal](18,2) NULL" },  
                    { "[ForeignParentTable]", "[nvarchar](50) NULL" }, 
                    { "[ForeignParentID]", "[int] NULL" },
                    { "[ForeignItemTable]", "[nvarchar](50) NULL" },
                    { "[ForeignItemID]", "[int] NULL" },
                    { "[PurchaseCurrencyID]", "[int] NULL" },
                    { "[GoodsInward]", "[bit] NULL" },
                    { "[Return]", "[bit] NULL" }, 
                    { "[Adjustment]", "[bit] NULL" }, 
                };
            }
        }
    }
}
