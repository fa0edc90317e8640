
/*
 * Defines the ProductAllocation table as a TableSchemaBase subclass bound to TProductAllocation,
 * returning seven nullable columns and true for IsUsedBySync.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductAllocation : TableSchemaBase
    {
        #region Constructors
        public override bool IsUsedBySync
        {
            get { return true; }
        }
        public ProductAllocation() : base(typeof(TProductAllocation))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// A new array is built on each read; the GUID column is text of up to 100 characters, and
        /// Quantity keeps two decimals, so 3.456 is stored as 3.46.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                    { "[GUID]", "[nvarchar](100) NULL" }, 
                    { "[Quantity]", "[decimal](18,2) NULL" }, 
                    { "[ProductID]", "[int] NULL" }, 
                    { "[ControlsStock]", "[bit] NULL" }, 
                    { "[StockControllerID]", "[int] NULL" }, 
                    { "[StockControllerTable]", "[nvarchar](50) NULL" }, 
                    { "[StockControllerItemID]", "[int] NULL" } 
                }; 
            }
        }
        #endregion
    }
}
