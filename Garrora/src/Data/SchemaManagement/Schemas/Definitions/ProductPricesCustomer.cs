/*
 * Defines the ProductPricesCustomer table for TProductPricesCustomer: eight nullable pricing
 * columns and a C_PRODUCT_PRICES_CUSTOMER constraint over CustomerID then ProductID. Its columns
 * match ProductPricesTrade except for the first key column.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductPricesCustomer : TableSchemaBase
    {
        #region Constructors
        public ProductPricesCustomer() : base(typeof(TProductPricesCustomer))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// A fresh IndexInfo is returned on each read; CustomerID comes before ProductID in the
        /// constraint text, the same order as in Columns.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get 
            {
                return new Sql.IndexInfo("C_PRODUCT_PRICES_CUSTOMER", "[CustomerID], [ProductID]", "", DatabaseTable, new List<string>() { "c85f3378-d6fe-4c0b-a736-c47196eebfc8" });
            }
        }
        /// <summary>
        /// SellPrice keeps four decimals while Markup and Discount keep two, so 9.87654 is stored
        /// as 9.8765 in SellPrice and 9.876 as 9.88 in Markup.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            { 
                return new string[,] {
                    { "[CustomerID]", "[int] NULL" }, 
                    { "[ProductID]", "[int] NULL" }, 
                    { "[FixedSellingPrice]", "[bit] NULL" }, 
                    { "[UseBasePrice]", "[bit] NULL" }, 
                    { "[SellPrice]", "[decimal](20,4) NULL" }, 
                    { "[Markup]", "[decimal](18,2) NULL" }, 
                    { "[Discount]", "[decimal](18,2) NULL" }, 
                    { "[CurrencyID]", "[int] NULL" }
                }; 
            }
        }
        #endregion
    }
}
