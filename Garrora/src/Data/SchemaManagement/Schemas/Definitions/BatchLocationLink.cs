
/*
 * Describes a table of eight nullable columns for TBatchLocationLink. It overrides no index
 * member.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class BatchLocationLink : TableSchemaBase
    {
        public BatchLocationLink() : base(typeof(TBatchLocationLink))
        {

        }

        /// <summary>
        /// The four quantity columns are decimal(18,2): two places after the point and up to 16
        /// before it, so 12.345 is stored rounded to 12.35.
        /// </summary>
        public override string[,] Columns => new string[,]
        {
                { "[ProductID]",  "[int] NULL" },
                { "[ProductLocationID]",  "[int] NULL" },
                { "[OriginalQuantity]",  "[decimal](18,2) NULL" },
                { "[AvailableQuantity]",  "[decimal](18,2) NULL" },
                { "[DispatchedQuantity]",  "[decimal](18,2) NULL" },
                { "[AdjustmentQuantity]",  "[decimal](18,2) NULL" },
                { "[BatchID]",  "[int] NULL" },
                { "[BINRef]",  "[nvarchar](50) NULL" }
        };
    }
}
