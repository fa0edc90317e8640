/*
 * Declares the eleven nullable columns of the TNonStockGI schema, pairing each bracketed name with
 * its SQL type.
 */
namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class NonStockGI : Schemas.TableSchemaBase
    {
        public NonStockGI()
            : base(typeof(TNonStockGI))
        {
        }

        public override string[,] Columns
        {
            get
            {
                // Quantity is decimal(18,2), so it keeps two decimal places and up to sixteen
                // digits before the point. For example, 12.345 would be stored as 12.35.
                return new string[,]
                {
                    { "[ProductID]", "[int] NULL" },
                    { "[Quantity]", "[decimal](18,2) NULL"},
                    { "[BINRef]", "[nvarchar](50) NULL"},
                    { "[ExpiryDate]", "[datetime] NULL"},
                    { "[BatchRef]", "[nvarchar](200) NULL"},
                    { "[Serial]", "[nvarchar](200) NULL"},
                    { "[Carrier]", "[nvarchar](100) NULL"},
                    { "[ReceivedDate]", "[datetime] NULL"},
                    { "[POItemID]", "[int] NULL"},
                    { "[POID]", "[int] NULL"},
                    { "[CylinderID]", "[int] NULL"}
                };
            }
        }
    }
}
