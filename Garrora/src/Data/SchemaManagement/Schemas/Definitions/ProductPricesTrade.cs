/*
 * Defines the ProductPricesTrade table for TProductPricesTrade, with a C_PRODUCT_PRICES_TRADE
 * constraint over DescriptionID and ProductID. Its pricing columns match those of
 * ProductPricesCustomer, with DescriptionID in place of CustomerID.
 */
using System.Collections.Generic;

namespace Garrora.Data.SchemaManagement.Schemas.Definitions
{
    public class ProductPricesTrade : TableSchemaBase
    {
        #region Constructors
        public ProductPricesTrade() : base(typeof(TProductPricesTrade))
        { }
        #endregion

        #region Public methods
        /// <summary>
        /// Both constraint columns appear in Columns; renaming either one requires the same change
        /// in this text.
        /// </summary>
        public override Sql.IndexInfo Constraint
        {
            get 
            {
                return new Sql.IndexInfo("C_PRODUCT_PRICES_TRADE", "[DescriptionID], [ProductID]", "", DatabaseTable, new List<string>() { "bf91ffed-b91a-4d9d-a420-653f07f92f22" });
            }
        }
        /// <summary>
        /// FixedSellingPrice and UseBasePrice are nullable bits with three possible values, 0, 1
        /// and NULL, and SellPrice keeps four decimals.
        /// </summary>
        public override string[,] Columns 
        { 
            get
            {
                return new string[,] {
                    { "[DescriptionID]", "[int] NULL" }, 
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
