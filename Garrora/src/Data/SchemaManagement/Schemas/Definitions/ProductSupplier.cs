/*
 * Defines the ProductSupplier table for TProductSupplier: eight nullable columns and a
 * C_PRODUCT_SUPPLIER constraint over ProductID and SupplierID.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductSupplier : TableSchemaBase
    {
        #region Constructors
        public ProductSupplier() : base(typeof(TProductSupplier))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// The constraint names ProductID first, though Columns declares SupplierID first; this
        /// text fixes the key order passed to IndexInfo, whatever the column order.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get 
            {
                return new Sql.IndexInfo("C_PRODUCT_SUPPLIER", "[ProductID], [SupplierID]", "", DatabaseTable, new List<string>() { "cfc31fdf-9434-4055-946b-880f5592b281" });
            }
        }
        /// <summary>
        /// BasePrice and CostPrice keep four decimals and Discount keeps two; PartRef takes at most
        /// 100 characters.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                    { "[SupplierID]", "[int] NULL" }, 
                    { "[ProductID]", "[int] NULL" }, 
                    { "[UnitOfPurchase]", "[int] NULL" }, 
                    { "[PartRef]", "[nvarchar](100) NULL" }, 
                    { "[Discount]", "[decimal](18,2) NULL" }, 
                    { "[BasePrice]", "[decimal](20,4) NULL" }, 
                    { "[CostPrice]", "[decimal](20,4) NULL" }, 
                    { "[IsDefault]", "[bit] NULL" } 
                }; 
            }
        }
        #endregion
    }
}
